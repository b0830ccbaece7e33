/*
 * The message box of the program. Its DataContext is a MessageViewModel: the box hands itself to it
 * (MessageViewObject) so that the buttons close it, and when the view model waits for work
 * (IsRefreshDate) the box starts that work (RefreshDate) once it is shown; the work closes the box.
 * A box made with centerOwner true opens centred on its owner, otherwise centred on the screen.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TransferUI.ViewModel;

namespace TransferUI.View.Dialog
{
    public partial class MessageView : Window
    {
        public MessageView()
            : this(true)
        {
        }

        public MessageView(bool centerOwner)
        {
            InitializeComponent();
            WindowStartupLocation = centerOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MessageViewModel messageViewModel = DataContext as MessageViewModel;
            if (messageViewModel != null)
            {
                messageViewModel.MessageViewObject = this;
                if (messageViewModel.IsRefreshDate)
                {
                    messageViewModel.RefreshDate();
                }
            }
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.Owner != null)
            {
                this.Owner.WindowState = WindowState.Minimized;
            }
        }
    }
}
