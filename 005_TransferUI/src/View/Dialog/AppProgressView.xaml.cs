/*
 * Code-behind for a progress dialog with four progress areas. It sets the window title through
 * CommonTool after the XAML has loaded, and it swaps a lighter or stronger drop shadow on the main
 * panel as the window loses or gains focus. The header lets the user drag the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.Utilities;

namespace TransferUI.View.Dialog
{
    /// <summary>
    /// AppProgressView.xaml 的交互逻辑
    /// </summary>
    public partial class AppProgressView : Window
    {
        public AppProgressView()
        {
            InitializeComponent();
            CommonTool.SetWindowTitle();
        }

        /// <summary>
        /// 窗体失去活动焦点时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Blur 5 when inactive and 8 when active, at 0.4 opacity, slightly fainter than the
            // result window's shadow.
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 5;
            effect.ShadowDepth = 0;
            effect.Opacity = 0.4;
            MainPanel.Effect = effect;
        }
        /// <summary>
        /// 窗体激活时候触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 8;
            effect.ShadowDepth = 0;
            effect.Opacity = 0.4;
            MainPanel.Effect = effect;
        }


        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // a running job is cancelled by its view model, which asks first and then closes this window
            TransferUI.ViewModel.AppProgressViewModel progressViewModel = this.DataContext as TransferUI.ViewModel.AppProgressViewModel;
            if (progressViewModel != null)
            {
                progressViewModel.CloseCommand.Execute(null);
                return;
            }
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner rather than this dialog, so Owner must be set before the dialog
            // is shown. An owned window is hidden along with its minimized owner.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
