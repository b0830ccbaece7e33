/*
 * Code-behind for a list of application entries bound to an ApplicationViewModel. On load it
 * clears an active search flag and resets the shared search text. A header check box sets
 * IsSelected on every item in ApplicationCollection and swaps its tooltip between localized
 * check-all and uncheck-all hints. A list selection change unticks that box whenever not all items
 * are selected. Resizing stretches the list to fill the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel;
using TransferUI.Utilities;

namespace TransferUI.View
{
    public partial class ApplicationView : UserControl
    {
        /// <summary>
        /// Set only by CheckBox_Click, so it stays null until the header box is first clicked, and
        /// listDateView_SelectionChanged does nothing before then.
        /// </summary>
        private CheckBox checkbox;
        public ApplicationView()
        {
            InitializeComponent();
        }

        #region 处理删除后考虑搜索有数据的情况
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationViewModel appModel = this.DataContext as ApplicationViewModel;
            if (appModel != null && appModel.IsSearch == true)
            {
                // Clearing the flag first means the search-text reset happens once, not on every
                // later load of the control.
                appModel.IsSearch = false;
                ToolsHelperView.ResetSearchText();
            }
        }
        #endregion

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
            if (checkbox == null)
                return;
            ApplicationViewModel appModel = this.DataContext as ApplicationViewModel;
            // The click has already toggled IsChecked, so a checked box here means select all, and
            // its tooltip becomes the uncheck-all hint.
            if ((bool)checkbox.IsChecked == true)
            {
                checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_UnCheckAll");
                foreach (ApplicationDetailViewModel appDetailModel in appModel.ApplicationCollection)
                {
                    appDetailModel.IsSelected = true;
                }
                checkbox.IsChecked = true;
            }
            else
            {
                checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                foreach (ApplicationDetailViewModel appDetailModel in appModel.ApplicationCollection)
                {
                    appDetailModel.IsSelected = false;
                }
                checkbox.IsChecked = false;
            }
        }

        private void listDateView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (checkbox != null)
            {
                // Only a partial selection unticks the box; selecting every item by hand does not
                // tick it.
                if (listDateView.SelectedItems.Count != listDateView.Items.Count)
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    checkbox.IsChecked = false;
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            listDateView.Width = e.NewSize.Width;
            listDateView.Height = e.NewSize.Height;

            // Keeps the background 28 units shorter than the control, clamped at zero so a small
            // control never gives a negative Height, which WPF rejects.
            listbg.Height = Math.Max(0, e.NewSize.Height - 28);
        }
    }
}
