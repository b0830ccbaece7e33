/*
 * Code-behind for a track list with a select-all checkbox. Clicking the checkbox stores it in a
 * field, sets its new checked state on every track in the view model's AllSelectTracks, and swaps
 * the tooltip. When the list's selection later stops covering all items, the checkbox is unchecked
 * again. Other handlers match the background's height to the control and call
 * SoftwareInfo.getInstence() when the context menu opens.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TransferUI.ViewModel;
using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;

namespace TransferUI.View
{
    /// <summary>
    /// iBooksView.xaml 的交互逻辑
    /// </summary>
    public partial class iBooksView : UserControl
    {
        /// <summary>
        /// Set by the first checkbox click and null until then, so the selection handler below does
        /// nothing before the user has used the checkbox.
        /// </summary>
        CheckBox checkbox;

        public iBooksView()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                MediaListViewModel model = this.DataContext as MediaListViewModel;
                // WPF toggles the checkbox before raising Click, so IsChecked already holds the
                // state the user just chose.
                if (checkbox.IsChecked.Value)
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_UnCheckAll");
                    foreach (TrackViewModel track in model.AllSelectTracks)
                    {
                        track.IsSelected = true;
                    }
                    checkbox.IsChecked = true;
                }
                else
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    foreach (TrackViewModel track in model.AllSelectTracks)
                    {
                        track.IsSelected = false;
                    }
                    checkbox.IsChecked = false;
                }

            }
        }

        private void listDateView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (checkbox != null)
            {
                // For example, 10 items with 9 selected unchecks the box, while equal counts leave
                // it as it is.
                if (listDateView.SelectedItems.Count != listDateView.Items.Count)
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    checkbox.IsChecked = false;
                }
            }
        }
        
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            SoftwareInfo.getInstence();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            listbg.Height = e.NewSize.Height;
        }

    }
}
