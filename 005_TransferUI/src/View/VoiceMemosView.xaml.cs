/*
 * The voice memo list of a device (its DataContext is the VoiceMemosViewModel). The header check box
 * selects or clears every memo.
 */
using System.Windows;
using System.Windows.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    public partial class VoiceMemosView : UserControl
    {
        public VoiceMemosView()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            VoiceMemosViewModel dataList = this.DataContext as VoiceMemosViewModel;
            if (checkbox == null || dataList == null)
            {
                return;
            }
            bool isChecked = checkbox.IsChecked == true;
            checkbox.ToolTip = LanguageResManager.GetResourceValue(isChecked ? "DataList_CheckBox_UnCheckAll" : "DataList_CheckBox_CheckAll");
            foreach (VoiceMemosDetailViewModel item in dataList.VoiceMemosDetailCollection)
            {
                item.IsSelected = isChecked;
            }
        }
    }
}
