/*
 * Code-behind for an iTunes library view with a menu list, a playlist list and a track list.
 * Loaded hands this view to the iTunesLibViewModel and sets isLoaded; until then, the menu
 * selection handler does not pass the chosen menu entry to the view model. A select-all checkbox
 * sets IsSelected on every library track, and playlist selections are copied into each playlist's
 * IsSelected. Clicks on the playlist header cycle the Name sort, and size handlers split the
 * available width and height between the three lists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    /// <summary>
    /// iTunesLibView.xaml 的交互逻辑
    /// </summary>
    public partial class iTunesLibView : UserControl
    {

        /// <summary>
        /// Starts as Ascending, the enum's default, so the first header click sorts descending.
        /// </summary>
        private ListSortDirection _listSortDirection;
        CheckBox checkbox;
        private bool isLoaded = false;

        /// <summary>
        /// Counts header clicks through the three-step sort cycle: values 1 and 2 apply a sort, and
        /// any other value resets to unsorted.
        /// </summary>
        int mousedowncount = 1;

        public iTunesLibView()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PlayListGrid.Width = e.NewSize.Width;
            PlayListGrid.Height = e.NewSize.Height;
            MenuListView.Height = e.NewSize.Height;

            PlayListDateView.Height = e.NewSize.Height;
            // Clamped at zero because WPF rejects a negative Height, which a control under 28 tall
            // would otherwise produce.
            listbg.Height = Math.Max(0, e.NewSize.Height - 28);
            listbg1.Height = Math.Max(0, e.NewSize.Height - 28);
                        
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            iTunesLibViewModel model = this.DataContext as iTunesLibViewModel;
            model.iTuneslibvm = this;
            isLoaded = true;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                iTunesLibViewModel model = this.DataContext as iTunesLibViewModel;
                if (checkbox.IsChecked.Value)
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_UnCheckAll");
                    // With no track list, neither the tracks nor IsChecked are touched, so the box
                    // keeps the state WPF already toggled it to.
                    if (model.ITunesLibMediaTracks != null)
                    {
                        foreach (iTunesLibTrackViewModel track in model.ITunesLibMediaTracks)
                        {
                            track.IsSelected = true;
                        }
                        checkbox.IsChecked = true;
                    }
                }
                else
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    if (model.ITunesLibMediaTracks != null)
                    {
                        foreach (iTunesLibTrackViewModel track in model.ITunesLibMediaTracks)
                        {
                            track.IsSelected = false;
                        }
                        checkbox.IsChecked = false;
                    }
                }
            }
        }
        
        private void listDateView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (checkbox != null)
            {
                // Unchecks only when the selection stops covering every item, and selecting all
                // rows by hand does not check it.
                if (PlayListDateView.SelectedItems.Count != PlayListDateView.Items.Count)
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    checkbox.IsChecked = false;
                }
            }
        }

        private void playListViewData_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ActualWidth is 0 before layout, and skipping that case keeps the column from being
            // set to a width of -5.
            if (playListViewData.ActualWidth != 0.0)
            {
                nameColumn.Width = playListViewData.ActualWidth - 5;
            }
            // The track list takes the width that is left. For example, an 800 wide grid with a
            // 150 menu and a 200 playlist list gives 800 - 150 - 200 - 2 = 448.
            PlayListDateView.Width = PlayListGrid.Width - MenuListView.ActualWidth - playListViewData.ActualWidth - 2;
        }

        private void playListViewData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Added items are marked before removed ones are cleared, and items that are not
            // playlist view models are skipped.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object addItem in e.AddedItems)
                {
                    iTunesLibPlayListViewModel model = addItem as iTunesLibPlayListViewModel;
                    if (model != null)
                    {
                        model.IsSelected = true;
                    }
                }
            }
            
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object removedItem in e.RemovedItems)
                {
                    iTunesLibPlayListViewModel model = removedItem as iTunesLibPlayListViewModel;
                    if (model != null)
                    {
                        model.IsSelected = false;
                    }
                }
            }
        }

        
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (playListViewData.Items != null && playListViewData.Items.Count > 0)
            {
                if (playListViewData.Items.SortDescriptions != null)
                {
                    // Clearing first keeps at most one sort description active, and the reset step
                    // leaves none, so Refresh restores the source order.
                    playListViewData.Items.SortDescriptions.Clear();
                }
                // From a fresh start, click 1 sorts Name descending (count 2), click 2 sorts
                // ascending (count 3), click 3 resets to unsorted (count 1), and click 4 starts
                // over with descending.
                if (mousedowncount == 2 || mousedowncount == 1)
                {
                    if (_listSortDirection == ListSortDirection.Ascending)
                    {
                        mousedowncount++;
                        _listSortDirection = ListSortDirection.Descending;
                        playListViewData.Items.SortDescriptions.Add(new SortDescription("Name", _listSortDirection));
                    }
                    else if (_listSortDirection == ListSortDirection.Descending)
                    {
                        mousedowncount++;
                        _listSortDirection = ListSortDirection.Ascending;  //切换方向～
                        playListViewData.Items.SortDescriptions.Add(new SortDescription("Name", _listSortDirection));
                    }
                }
                else
                {
                    mousedowncount = 1;
                    playListViewData.Items.Refresh();

                }
            }
        }



        private void MenuListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before Loaded are ignored, because until then the view
            // model has not been handed this view.
            if (!isLoaded)
            {
                return;
            }
            iTunesLibViewModel viewModel = this.DataContext as iTunesLibViewModel;
            if (viewModel != null)
            {
                object item = MenuListView.SelectedItem;
                if (item != null)
                {
                    // An item of another type becomes null here and is still passed on.
                    LeftMenuDetailViewModel detailModel = item as LeftMenuDetailViewModel;
                    viewModel.OnLeftiTunesMenuClick(detailModel);
                }
            }
        }

    }
}
