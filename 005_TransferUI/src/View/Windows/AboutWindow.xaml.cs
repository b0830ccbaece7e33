/*
 * Code-behind for an about window: the constructor loads the XAML and puts the string from
 * CommonTool.SetWindowTitle in the caption, and the handlers supply dragging, closing and
 * minimizing. Activation and deactivation both give MainPanel the same shadow, so its look does
 * not change with focus: black, blur 8, opacity 0.4, no offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using TransferUI.Utilities;
using ToolsHelper.RegisterInfo;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            string title = CommonTool.SetWindowTitle();
            this.Title = title;
        }

        /// <summary>
        /// 窗口失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A new effect object is built on every focus change and replaces whatever effect
            // MainPanel had before.
            DropShadowEffect dropShadow = new DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 8;
            dropShadow.ShadowDepth = 0;
            dropShadow.Opacity = 0.4;
            MainPanel.Effect = dropShadow;
        }

        /// <summary>
        /// 窗口获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dropShadow = new DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 8;
            dropShadow.ShadowDepth = 0;
            dropShadow.Opacity = 0.4;
            MainPanel.Effect = dropShadow;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window rather than this one, so Owner must be set before this
            // button is used; with no owner this line throws a NullReferenceException.
            Owner.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗体拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            // DragMove is only valid while the left mouse button is down, which this
            // left-button-down handler ensures.
            DragMove();
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {       
        }

    }
}
