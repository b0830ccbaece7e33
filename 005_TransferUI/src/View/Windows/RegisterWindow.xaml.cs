/*
 * Runs a borderless registration dialog: the activation handlers redraw a black drop shadow around
 * MainPanel, the title bar drags the window, and buttons close it, minimize its owner or open a
 * registration address. The code text box uses a grey "xxxx-xxxx-xxxx-xxxx-xxxx" placeholder that
 * the focus handlers swap in and out. Deactivating the window or clicking on it calls
 * CheckRegCodeText, which moves focus away from an emptied box so the placeholder comes back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropshadowEffect =
                   new System.Windows.Media.Effects.DropShadowEffect();

            dropshadowEffect.Color = Colors.Black;
            // A blur of 5 when inactive against 8 when active makes the shadow visibly shrink as
            // the dialog loses focus.
            dropshadowEffect.BlurRadius = 5;
            dropshadowEffect.ShadowDepth = 0;
            dropshadowEffect.Opacity = 0.4;

            MainPanel.Effect = dropshadowEffect;
            // If the user cleared the box and switched away, this pulls focus out of it so
            // LostFocus can restore the placeholder.
            CheckRegCodeText();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropshadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

            dropshadowEffect.Color = Colors.Black;
            dropshadowEffect.BlurRadius = 8;
            dropshadowEffect.ShadowDepth = 0;
            dropshadowEffect.Opacity = 0.4;

            MainPanel.Effect = dropshadowEffect;
        }

        /// <summary>
        /// CloseBtn按钮的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 最小化按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owning window rather than this dialog, so the dialog is expected to
            // have an Owner.
            this.Owner.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 标题栏鼠标左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Register:注册服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Register_Btn_Click(object sender, RoutedEventArgs e)
        {
            string registerUrl = Utilities.RaldavoUrlManage.RaldavoUrl;
            // Nothing is opened when the address is null or empty.
            if (!string.IsNullOrEmpty(registerUrl))
            {
                Utilities.CommonTool.OpenURL_shellMethod(registerUrl);
            }
        }

        /// <summary>
        /// 获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCode_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox thisText = sender as TextBox;
            // An empty box gets the grey placeholder on focus; a box holding the placeholder is
            // cleared to black text so typing starts fresh.
            if (string.IsNullOrEmpty(thisText.Text))
            {
                SolidColorBrush scb = new SolidColorBrush(Color.FromArgb(255, 226, 226, 226));
                thisText.Foreground = scb;
                thisText.Text = "xxxx-xxxx-xxxx-xxxx-xxxx";
            }
            else if (thisText.Text.Contains("xxxx-xxxx"))
            {
                SolidColorBrush scb = new SolidColorBrush(Colors.Black);
                thisText.Foreground = scb;
                thisText.Text = "";
            }
        }

        /// <summary>
        /// 失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCode_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox thisText = sender as TextBox;
            // Only an empty box is refilled, so typed text keeps its black foreground.
            if (string.IsNullOrEmpty(thisText.Text))
            {
                SolidColorBrush scb = new SolidColorBrush(Color.FromArgb(255, 226, 226, 226));
                thisText.Foreground = scb;
                thisText.Text = "xxxx-xxxx-xxxx-xxxx-xxxx";
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckRegCodeText();
        }

        private void CheckRegCodeText()
        {
            string regCode = this.txtCode.Text;
            // Text is empty only after the user deletes everything while focused; focusing
            // licecnce_Btn then fires txtCode_LostFocus, which puts the placeholder back.
            if (string.IsNullOrEmpty(regCode))
            {
                this.licecnce_Btn.Focus();
            }
        }
    }
}
