/*
 * View model for the support window. It sets the window's display name from the common title
 * helper and exposes two commands: one opens the email client through CommonTool, and the other
 * opens the FAQ page.
 */
using System.Windows.Input;
using TransferUI.Utilities;
using System.Windows;


namespace TransferUI.ViewModel
{
    public class SupportWindowViewModel : ViewModelBase
    {
        private ICommand _sendEmailCommand;
        private ICommand _guideCommand;

        public SupportWindowViewModel()
        {
            base.DisplayName = CommonTool.SetWindowTitle();
        }
      
        public ICommand SendEmailCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand that ignores its parameter.
                return new RelayCommand((param) =>
                {
                    SendEmailMethod();
                });
            }
            set
            {
                _sendEmailCommand = value;
            }
        }

        public ICommand GuideCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    OpenGuidePage();
                });
            }
            set
            {
                _guideCommand = value;
            }
        }

        #region Methods
        /// <summary>
        /// 打开邮箱的方法
        /// </summary>
        private void SendEmailMethod()
        {
            CommonTool.OpenEmailBox();
        }

        /// <summary>
        /// 打开新手引导方法
        /// </summary>
        private void OpenGuidePage()
        {
            // The FAQ address comes from the language resources under Trans_SupportFaq_Url and is
            // opened through the shell helper.
            string url = LanguageResManager.GetResourceValue("Trans_SupportFaq_Url");
            CommonTool.OpenURL_shellMethod(url);
        }
        #endregion
    }
}
