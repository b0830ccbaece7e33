/*
 * Dialog for a ringtone's start time and tone type, with three grouped radio buttons and a check
 * box. The start-time box is validated on every edit and again when it loses focus. Its Tag keeps
 * the last accepted text, starting from the "0" set in markup, and invalid input is replaced with
 * that text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

using TransferUI.Model.Entity;
using TransferUI.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// RingtoneConfigWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RingToneConfigWindow : Window
    {
        public RingToneConfigWindow()
        {
            InitializeComponent();
            string settitle = CommonTool.SetWindowTitle();
            this.Title = settitle;
            // TextChanged skips blank text so the user can clear the box while typing; LostFocus
            // then turns an empty box into "0".
            this.TxtStartTime.TextChanged += new TextChangedEventHandler(TextchangeEvent);
            this.TxtStartTime.LostFocus += new RoutedEventHandler(TxtStartTime_LostFocus);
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

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dse = new DropShadowEffect();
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

        /// <summary>
        /// 窗体拖动
        /// </summary>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void TextchangeEvent(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (!string.IsNullOrEmpty(txt.Text.Trim()))
            {
                CheckTextContent(txt);
            }
        }

        private void TxtStartTime_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            CheckTextContent(txt);
        }

        /// <summary>
        /// 检测文本框内容是否有效
        /// </summary>
        private void CheckTextContent(TextBox textbox)
        {
            if (!string.IsNullOrEmpty(textbox.Text.ToString()))
            {
                bool isInput = false;
                try
                {
                    double text = Convert.ToDouble(textbox.Text.ToString());
                    isInput = true;
                }
                catch (Exception)
                {
                    isInput = false;
                }
                if (!isInput)
                {
                    // Setting Text here raises TextChanged again, but the restored text was
                    // accepted before, so the second check passes and the cycle stops. For
                    // example, typing "12a" after "12" puts "12" back.
                    textbox.Text = textbox.Tag.ToString();
                    return;
                }
                else
                {
                    textbox.Tag = textbox.Text;
                }
            }
            else
            {
                // Only an empty string reaches this branch; text made only of spaces is not empty,
                // so it fails the parse and is reset from Tag instead.
                textbox.Text = "0";

            }
        }
    }
}
