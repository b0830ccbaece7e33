/*
 * The track list of a media category (its DataContext is the category's MediaListViewModel). The
 * header check box selects or clears every track; made for a left-menu category, the name column
 * carries the category's title.
 */
using System.Windows;
using System.Windows.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    public partial class MediaListView : UserControl
    {
        public MediaListView()
        {
            InitializeComponent();
        }

        public MediaListView(LeftMenuDetailViewModel selLeftMenu)
            : this()
        {
            string title = LanguageResManager.GetResourceValue(selLeftMenu.MenuTitle);
            if (!string.IsNullOrEmpty(title))
            {
                namecolumn.Header = title;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            MediaListViewModel dataList = this.DataContext as MediaListViewModel;
            if (checkbox == null || dataList == null)
            {
                return;
            }
            bool isChecked = checkbox.IsChecked == true;
            checkbox.ToolTip = LanguageResManager.GetResourceValue(isChecked ? "DataList_CheckBox_UnCheckAll" : "DataList_CheckBox_CheckAll");
            foreach (TrackViewModel item in dataList.AllSelectTracks)
            {
                item.IsSelected = isChecked;
            }
        }
    }
}
