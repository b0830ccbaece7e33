/*
 * Code-behind for a dialog frame with its own header. The shadow around MainPanel grows when the
 * window gains focus; when focus leaves, the shadow shrinks and the title turns grey. The header
 * drags the window, and the close and minimize buttons are wired here.
 */
using TransferUI.Utilities;
using TransferUI.View.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TransferUI.View.Dialog
{
    /// <summary>
    /// DialogFrameView.xaml 的交互逻辑
    /// </summary>
    public partial class DialogFrameView : Window
    {
        public DialogFrameView()
        {
            this.InitializeComponent();
            CommonTool.SetWindowTitle();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing focus uses a 5-pixel blur and a grey title; Window_Activated sets an 8-pixel
            // blur again but does not touch the title colour.
            System.Windows.Media.Effects.DropShadowEffect dse = new System.Windows.Media.Effects.DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 5;
            dse.ShadowDepth = 0;
            dse.Opacity = 0.4;
            this.MainPanel.Effect = dse;
            this.lblTitle.Foreground = new SolidColorBrush(Color.FromRgb(190, 177, 177));
        }
       
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dse = new System.Windows.Media.Effects.DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 8;
            dse.ShadowDepth = 0;
            dse.Opacity = 0.4;
            this.MainPanel.Effect = dse;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // This minimizes the owner, not the dialog, so Owner must be set before this button is
            // used.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which this handler's event guarantees.
            this.DragMove();
        }
    }
}
