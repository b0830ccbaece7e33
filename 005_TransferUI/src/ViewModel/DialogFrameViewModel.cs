/*
 * Holds two visibility flags for a dialog frame, and each raises a change notification when set.
 * MinimizedVisibility starts Hidden, and ShowTipsCheckBox starts at the default Visibility value,
 * Visible.
 */
using System.Windows;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using System.Windows.Resources;
using TransferUI.View.Windows;
namespace TransferUI.ViewModel
{
    public class DialogFrameViewModel : ViewModelBase
    {
        private Visibility _minimizedVisibility = Visibility.Hidden;
        private Visibility _showTipsCheckBox;

        #region property
        public Visibility MinimizedVisibility
        {
            set { _minimizedVisibility = value; OnPropertyChanged("MinimizedVisibility"); }
            get { return _minimizedVisibility; }
        }
        public Visibility ShowTipsCheckBox
        {
            set { _showTipsCheckBox = value; OnPropertyChanged("ShowTipsCheckBox"); }
            get { return _showTipsCheckBox; }
        }
        #endregion
    }
}
