/*
 * The support window (main menu, Contact Us): writes an e-mail to support or opens the FAQ page,
 * through its SupportWindowViewModel.
 */
using System.Windows;
using System.Windows.Input;

namespace TransferUI.View.Windows
{
    public partial class SupportWindow : Window
    {
        public SupportWindow()
        {
            InitializeComponent();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
