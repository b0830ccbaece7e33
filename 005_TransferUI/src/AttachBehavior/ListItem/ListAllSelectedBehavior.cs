/*
 * Attached behavior that, once DisableAllSelect is set true on a ListView, keeps the view's
 * selection and each item's IsSelected flag in step, and collapses a near-complete selection onto
 * the item flagged IsAllSelect. The selection handler chooses between collapsing and updating
 * flags. UpdateFilterListViewModel sets the flag on added items, and CancelListItemSelect clears
 * it on removed ones. Shift and Ctrl are recorded in static fields that every attached list view
 * shares, so a Shift press seen on one list changes how the next selection change on any of them
 * is handled.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel;
using System.Windows.Input;

namespace TransferUI.AttachBehavior.ListItem
{
    public class ListAllSelectedBehavior
    {
        static bool IsKeyDownShift = false;
        public static readonly DependencyProperty DisableAllSelectProperty =
           DependencyProperty.RegisterAttached("DisableAllSelect", typeof(bool), typeof(ListAllSelectedBehavior), new FrameworkPropertyMetadata(PropertyChanged));

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a true value hooks the handlers, and d is cast to ListView, so the property is
            // meant for list views alone. A false value does nothing here.
            if ((bool)e.NewValue)
            {
                ListView listview = (ListView)d;
                listview.SelectionChanged += listView_SelectionChanged;

                listview.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent));
                listview.AddHandler(Keyboard.KeyUpEvent, new KeyEventHandler(HandleKeyUpEvent));
            }
        }

        private static void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception is swallowed, for example a selected item that is not a
            // FilterListDataViewModel, and the flags then stay as they were.
            try
            {
                // Collapse test: with 5 items, 4 or 5 selected counts as all, and the selection is
                // replaced by the All item; with exactly 2 items it never collapses. Otherwise a
                // selected All item whose IsSelected is already true blocks the flag update.
                ListView listview = sender as ListView;
                // 判断是否全选
                if ((listview.Items.Count == listview.SelectedItems.Count
                       || listview.Items.Count == listview.SelectedItems.Count + 1) && listview.Items.Count != 2) // Playlists,默认有两条，全选的时候。
                {
                    //如果全选则将‘ALL’选中状态改为true
                    SelectFirstListItem(listview);
                }
                else //部分选中
                {
                    // Playlists,默认有两条，第一条为默认的，全选表示所有列表选中除默认外，第二个播放的全部播放
                    var alllist = listview.SelectedItems.Cast<FilterListDataViewModel>().Where(p => p.IsAllSelect == true);
                    // 防止alllist为空的 IsSelected没有改变造成程序异常
                    if (alllist != null && alllist.Count() > 0)
                    {
                        // 如果Playlists默认 列表全选状态下
                        // e.AddedItems:存储当前被选中了哪几条记录
                        // 如果当前没有标题为“All”，因为这种情况(该标题没有被选中状态)已经保存，不需要在处理  
                        if (!alllist.First().IsSelected)
                        {
                            UpdateFilterListViewModel(e, listview);
                        }
                    }
                    else// 一般情况
                    {
                        UpdateFilterListViewModel(e, listview);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies one selection change to the item view models, along a Shift path or a plain
        /// path.
        /// </summary>
        private static void UpdateFilterListViewModel(SelectionChangedEventArgs e, ListView listview)
        {
            // Shift path: the full current selection is copied into a new collection and passed to
            // OnShiftDown with the list view's Tag text, so Tag must be set. Then added items get
            // their flag set and removed ones cleared.
            if (IsKeyDownShift)
            {
                var context = listview.DataContext;
                if (context is MediaListViewModel)
                {
                    MediaListViewModel model = context as MediaListViewModel;
                    var selectedItems = listview.SelectedItems;
                    ObservableCollection<FilterListDataViewModel> collection = new ObservableCollection<FilterListDataViewModel>();
                    foreach (var item in selectedItems)
                    {
                        FilterListDataViewModel itemModel = item as FilterListDataViewModel;
                        collection.Add(itemModel);
                    }
                    
                    // KeyDown++Shift的时候 executeMutiple（listItem）
                    model.OnShiftDown(collection, listview.Tag.ToString());
                    if (e.AddedItems != null && e.AddedItems.Count > 0) //不执行方法，只是赋值IsSelected值
                    {
                        foreach (ListItemViewModelBase item in e.AddedItems)
                        {
                            item.IsSelected = true;
                        }
                    }
                    CancelListItemSelect(e);
                    model.isShiftDown = false;
                }
                // Cleared even when the data context is not a MediaListViewModel, so one Shift
                // press affects a single selection change.
                IsKeyDownShift = false;
            }
            else
            {
                // Without Shift, added items are flagged selected. When nothing was added and the
                // removals leave exactly one item (e.g. 3 items with 2 removed), the remaining
                // selected item keeps its flag set.
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    // add IsSelected
                    foreach (ListItemViewModelBase item in e.AddedItems)
                    {
                        item.IsSelected = true;
                    }
                }
                else if (listview.Items.Count - e.RemovedItems.Count == 1)
                {
                    // 全部取消后，最后要保留一个选中状态
                    FilterListDataViewModel model = listview.SelectedItem as FilterListDataViewModel;
                    if (model != null)
                    {
                        model.IsSelected = true;
                    }
                }
                CancelListItemSelect(e);
            }
        }

        /// <summary>
        ///  Remove IsSelected
        /// </summary>
        /// <param name="e"></param>
        private static void CancelListItemSelect(SelectionChangedEventArgs e)
        {
            // Each removed item is cast to ListItemViewModelBase, so every list item must derive
            // from it.
            if (e.RemovedItems != null)
            {
                foreach (ListItemViewModelBase item in e.RemovedItems)
                {
                    item.IsSelected = false;//通知触发SetAllSelectFlag()方法;
                }
            }
        }

        private static void SelectFirstListItem(ListView listview)
        {
            ItemCollection itemCollection = listview.Items;
            foreach (object item in itemCollection)
            {
                FilterListDataViewModel model = item as FilterListDataViewModel;
                if (model.IsAllSelect)
                {
                    IsKeyDownShift = false;
                    // Setting SelectedItem replaces the whole selection with the first item whose
                    // IsAllSelect is true and raises SelectionChanged again. If no item has that
                    // flag, the selection is left as it is.
                    listview.SelectedItem = model;
                    break;
                }
            }
        }

        #region Ctrl+A
        static string keyDownCtrlA = "";
        static int downcount = 0;
        private static void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            // 上, or 下
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // Left or right Shift arms the Shift path for the next selection change.
                IsKeyDownShift = true;
            }
            // Keyboard.Modifiers is read rather than e.Key, so any key pressed while Ctrl is held
            // records the marker.
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                keyDownCtrlA = "ctrl";
            }
        }

        private static void HandleKeyUpEvent(object sender, KeyEventArgs e)
        {
            // Ctrl+A
            if (keyDownCtrlA == "ctrl" && e.Key == Key.A)// keyup A
            {
                // When Ctrl was recorded and A is released, a selected All item leaves the
                // selection untouched, and downcount counts each such release.
                ListView listview = sender as ListView;
                if (listview.SelectedItems != null)
                {
                    var alllist = listview.SelectedItems.Cast<FilterListDataViewModel>().Where(p => p.IsAllSelect == true);
                    if (alllist != null && alllist.Count() > 0 && alllist.First().IsSelected)
                    {
                        // 全选状态下,保留全选状态，不做任何操作
                    }
                }
                downcount++;

            }
        }
        #endregion

        /// <summary>
        /// Accessors through which XAML sets and reads DisableAllSelect.
        /// </summary>
        public static void SetDisableAllSelect(UIElement element, bool value)
        {
            element.SetValue(DisableAllSelectProperty, value);
        }

        public static bool GetDisableAllSelect(UIElement element)
        {
            return (bool)element.GetValue(DisableAllSelectProperty);
        }

    }
}
