/*
 * Code-behind for a borderless email window whose title comes from CommonTool. Activation changes
 * the drop shadow on MainPanel to a blur of 8 when the window is active and 5 when it is not.
 * Dragging the header moves the window. The buttons close this window or minimize its owner.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Controls;
using TransferUI.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// Interaction logic for SendEmailWindow.xaml
    /// </summary>
    public partial class SendEmailWindow 
    {
        public SendEmailWindow()
        {
            InitializeComponent();
            string title = CommonTool.SetWindowTitle();
            this.Title = title;
            
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A new effect is built on each event, and only BlurRadius differs from
            // Window_Activated.
            DropShadowEffect mope = new DropShadowEffect();
            mope.Color = Colors.Black;
            mope.BlurRadius = 5;
            mope.ShadowDepth = 0;
            mope.Opacity = 0.4;
            MainPanel.Effect = mope;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect mope = new DropShadowEffect();
            mope.Color = Colors.Black;
            mope.BlurRadius = 8;
            mope.ShadowDepth = 0;
            mope.Opacity = 0.4;
            MainPanel.Effect = mope;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner rather than this window, so Owner must be set before the window
            // is shown.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which this event guarantees.
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {    
        }
    }
}
