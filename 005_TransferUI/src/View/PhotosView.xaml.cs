/*
 * Code-behind for the photo list. A header check box selects or clears every photo by setting each
 * view-model item's IsSelected, and the row containers and row check boxes follow that through
 * two-way bindings. The header box is remembered on its first click, so that later selection
 * changes can uncheck it once not every row is selected. On load, a pending search state resets
 * the shared search text. On resize, the list's border follows the control's height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Interop;

using System.Windows.Threading;

using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    /// <summary>
    /// PhotosView.xaml 的交互逻辑
    /// </summary>
    public partial class PhotosView : UserControl
    {
        /// <summary>
        /// Stays null until the header box is first clicked, so the selection handler does nothing
        /// before then.
        /// </summary>
        CheckBox checkbox = null;
        int loadCount = 0;
        public PhotosView()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                PhotosViewModel dataList = this.DataContext as PhotosViewModel;

                if (checkbox.IsChecked.Value)
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_UnCheckAll");
                    foreach (PhotosDetailViewModel item in dataList.PhotoCollection)
                    {
                        item.IsSelected = true;
                    }

                    // Set again after the loop because each item change can raise
                    // SelectionChanged, and that handler unchecks the header while only some rows
                    // are selected.
                    checkbox.IsChecked = true;
                }
                else
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    foreach (PhotosDetailViewModel item in dataList.PhotoCollection)
                    {
                        item.IsSelected = false;
                    }
                    checkbox.IsChecked = false;
                }

            }
        }

        private void listDateView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (checkbox != null && listDateView.SelectedItems.Count != listDateView.Items.Count)
            {
                checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                checkbox.IsChecked = false;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PhotosViewModel viewmodel = this.DataContext as PhotosViewModel;
            if (viewmodel != null && viewmodel.IsSearch)
            {
                viewmodel.IsSearch = false;
                ToolsHelperView.ResetSearchText();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the list border 28 units shorter than the control; for example, a height of
            // 400 gives 372.
            listbg.Height = Math.Max(0, e.NewSize.Height - 28);//28
        }
    }
}
