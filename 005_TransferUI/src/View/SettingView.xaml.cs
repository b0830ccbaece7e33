/*
 * Code-behind for a settings panel that keeps its numeric text boxes holding numbers and switches
 * between two sections. Each text box's Tag holds its last accepted value. Text that parses as a
 * double replaces the Tag, and any other text is replaced by it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TransferUI.Utilities;
using TransferUI.ViewModel;
using TransferUI.View;

namespace TransferUI.View
{
    /// <summary>
    /// SettingView.xaml 的交互逻辑
    /// </summary>
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 只能输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextchangeEvent(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Whitespace-only text is left alone while typing; it is corrected only when the box
            // loses focus.
            if (!string.IsNullOrEmpty(textbox.Text.Trim()))
            {
                CheckTextContent(textbox);
            }
        }

        private void TxtStartTime_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            CheckTextContent(txtBox);
        }

        /// <summary>
        /// Tag must already hold a value before invalid text arrives, because it is read with
        /// ToString. After "12" is accepted, typing "12a" fails to parse and puts "12" back. If
        /// TextchangeEvent is attached to the box, setting Text here runs the check again on the
        /// new value, so an emptied box becomes "0" and that "0" is then stored in Tag.
        /// </summary>
        private void CheckTextContent(TextBox textbox)
        {
            if (!string.IsNullOrEmpty(textbox.Text.ToString()))
            {
                bool isNum = false;
                try
                {
                    Convert.ToDouble(textbox.Text.ToString());
                    isNum = true;
                }
                catch (Exception)
                {
                    isNum = false;
                }
                if (!isNum)
                {
                    textbox.Text = textbox.Tag.ToString();
                }
                else
                {

                    textbox.Tag = textbox.Text;
                }
            }
            else
            {
                textbox.Text = "0";
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radiobtn = sender as RadioButton;
            // A Tag of "0" shows genaralBorder and hides transBorder; any other Tag does the
            // reverse.
            if (radiobtn.Tag.ToString() == "0")
            {
                this.genaralBorder.Visibility = Visibility.Visible;
                this.transBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.genaralBorder.Visibility = Visibility.Collapsed;
                this.transBorder.Visibility = Visibility.Visible;
            }
        }





    }
}
