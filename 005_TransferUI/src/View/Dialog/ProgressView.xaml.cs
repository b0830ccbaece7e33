/*
 * Progress dialog that strengthens its panel shadow when focused and weakens it when not, lets the
 * header drag the window, minimizes the owner from its button, and recenters itself vertically in
 * the screen working area whenever its size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.Utilities;
using TransferUI.Controls;
using TransferUI;
using System.Windows.Forms;
using System.Windows.Media.Effects;


namespace TransferUI.View.Dialog
{
    /// <summary>
    /// ProgressView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProgressView : System.Windows.Window
    {
        public ProgressView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each focus change builds a new shadow, and the two handlers differ only in blur radius:
        /// 5 when inactive, 8 when active.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect tmpShadow = new DropShadowEffect();
            tmpShadow.Color = Colors.Black;
            tmpShadow.BlurRadius = 5;
            tmpShadow.ShadowDepth = 0;
            tmpShadow.Opacity = 0.4;
            this.MainPanel.Effect = tmpShadow;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect tmpShadow = new DropShadowEffect();
            tmpShadow.Color = Colors.Black;
            tmpShadow.BlurRadius = 8;
            tmpShadow.ShadowDepth = 0;
            tmpShadow.Opacity = 0.4;
            this.MainPanel.Effect = tmpShadow;
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // This minimizes the Owner rather than the dialog, so Owner must be set before the
            // button is clicked.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();            
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double tmpWindowsHeight = SystemInformation.WorkingArea.Height ;
            MainWindow tmpView = MainViewManager.getInstence().MainWindowObject;
            if (tmpView != null)
            {
                // The window is moved only when a main window is registered. Example: a working
                // area of 1040 and a new height of 300 give Top = 520 - 150 = 370. The horizontal
                // position stays unchanged.
                this.Top = tmpWindowsHeight / 2 - e.NewSize.Height / 2 ;
            }
        }
    }
}
