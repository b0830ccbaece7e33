/*
 * The box that asks for a playlist name, new or renamed; its AddOrEditWindowViewModel checks the
 * name, shows what is wrong with it and closes the box.
 */
using System.Windows;
using System.Windows.Input;

namespace TransferUI.View.Windows
{
    public partial class AddOrEditWindow : Window
    {
        public AddOrEditWindow()
        {
            InitializeComponent();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
