/*
 * Shows a web page in a borderless, transparent window with a 32-unit title bar that drags the
 * window and a close button. The constructor works out the sizes of the window, the white panel
 * and the browser area from the requested size. It then navigates a Windows Forms WebBrowser,
 * which it gets from an overlay tied to the placement border. Focus changes alter the panel's drop
 * shadow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

using TransferUI.Controls;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// WebWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WebWindow : Window
    {
        public WebWindow(string webUri, int winHeight, int winWidth)
        {
            InitializeComponent();
            this.Width = winWidth;
            this.Height = winHeight;
            //初始化webBrowser并添加到Winform控件 
            WebBrowserOnTransparentWindow.WebBrowserOverlayWF webOverlay = new WebBrowserOnTransparentWindow.WebBrowserOverlayWF(_webBrowserPlacementTarget);

            System.Windows.Forms.WebBrowser browser = webOverlay.WebBrowser;
            browser.ScrollBarsEnabled = false;

            // The 20 subtracted matches the 10-unit margin on each side of MainPanel. For a 600 by
            // 400 request the panel is 580 by 380, the placement area is 580 by 348 after the
            // 32-unit title bar, and the browser is 568 by 333.
            MainPanel.Width = winWidth - 20;
            MainPanel.Height = winHeight - 20;

            _webBrowserPlacementTarget.Width = MainPanel.Width;
            _webBrowserPlacementTarget.Height = MainPanel.Height - 32;

            browser.Width = (int)_webBrowserPlacementTarget.Width - 12;
            browser.Height = (int)_webBrowserPlacementTarget.Height - 15;
            //打开连接
            browser.Navigate(new Uri(webUri));
        }

        /// <summary>
        /// 窗体拖出外面
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //获取鼠标点击对象
                VisualTreeHelper.HitTest(this.HeadStackPanel, e.GetPosition(this.HeadStackPanel));
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 窗体拖动
        /// </summary>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left button is down, and this handler runs on
            // exactly that press.
            this.DragMove();
        }

        /// <summary>
        /// 窗体激活状态时 获得焦点 失去焦点时 状态效果
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // A focused window gets blur radius 8 and an unfocused one gets 5; zero depth makes
            // the shadow surround the panel evenly.
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 8;
            dse.ShadowDepth = 0;
            dse.Opacity = 0.4;
            this.MainPanel.Effect = dse;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 5;
            dse.ShadowDepth = 0;
            dse.Opacity = 0.4;
            this.MainPanel.Effect = dse;
        }
    }
}
