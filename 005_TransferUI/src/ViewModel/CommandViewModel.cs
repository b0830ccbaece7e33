/*
 * One toolbar button of a left-menu category: its caption, its name (reload, add, delete, topc,
 * toitunes, toDevice, setting; the toolbar template picks the button's look by it), the command it
 * runs, and whether it is enabled and shown.
 */
using System.Windows;
using System.Windows.Input;

namespace TransferUI.ViewModel
{
    public class CommandViewModel : ViewModelBase
    {
        private bool _isBtnEnabled = true;
        private Visibility _buttonVisibility = Visibility.Visible;

        public CommandViewModel(string displayName, string commandName, ICommand command)
        {
            base.DisplayName = displayName;
            this.CommandName = commandName;
            this.Command = command;
        }

        public string CommandName { get; private set; }

        public ICommand Command { get; private set; }

        public bool IsBtnEnabled
        {
            get { return _isBtnEnabled; }
            set
            {
                _isBtnEnabled = value;
                OnPropertyChanged("IsBtnEnabled");
            }
        }

        public Visibility ButtonVisibility
        {
            get { return _buttonVisibility; }
            set
            {
                _buttonVisibility = value;
                OnPropertyChanged("ButtonVisibility");
            }
        }
    }
}
