/*
 * A small tip box: a plain tip or an error (OK only), or a question (Yes and No). IsConfirmed tells
 * whether OK or Yes closed it. The box made with showInTaskbar true shows in the task bar, for
 * prompts that may open before the main window.
 */
using System.Windows;
using System.Windows.Input;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// 提示框的类型
    /// </summary>
    public enum TipType
    {
        Tip,
        ask,
        error,
    }

    public partial class TipWindow : Window
    {
        public TipWindow(TipType tip, string tipsText)
            : this(tip, tipsText, false)
        {
        }

        public TipWindow(TipType tip, string tipsText, bool showInTaskbar)
        {
            InitializeComponent();
            this.Title = CommonTool.SetWindowTitle();
            this.ShowInTaskbar = showInTaskbar;
            lblTitle.Text = this.Title;
            txtTips.Text = tipsText;
            if (tip == TipType.ask)
            {
                BtnOk.Content = LanguageResManager.GetResourceValue("MessageView_Button_Yes");
                BtnCancel.Content = LanguageResManager.GetResourceValue("MessageView_Button_No");
            }
            else
            {
                BtnOk.Content = LanguageResManager.GetResourceValue("MessageView_Button_Ok");
                BtnCancel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 用户是否确认
        /// </summary>
        public bool IsConfirmed { get; set; }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = false;
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
