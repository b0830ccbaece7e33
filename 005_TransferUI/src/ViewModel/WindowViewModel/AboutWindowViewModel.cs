/*
 * View model for an About window. The constructor builds Version from the application version and
 * release time of the SoftwareInfo singleton. Two commands open the support mail through
 * CommonTool and the localized home page address through a shell call, and the home page call
 * writes any exception to the log.
 */
using System;
using System.Windows.Input;
using System.Diagnostics;
using TransferUI.Model.Entity;
using TransferUI.Utilities;
using System.Windows.Media.Animation;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using System.Windows.Media.Effects;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class AboutWindowViewModel : ViewModelBase
    {

        /// <summary>
        /// È«¾ÖÓ¦ÓÃ³ÌÐò°æ±¾
        /// </summary>
        private string _version;
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        public AboutWindowViewModel()
        {
            SetAboutWindow();
        }

        /// <summary>
        /// Set the Version
        /// </summary>
        private void SetAboutWindow()
        {
            SoftwareInfo _softInfo = SoftwareInfo.getInstence();
            // The result is the version, a dot and the release time; for example, version "2.1"
            // with release time "17" shows "2.1.17".
            Version = _softInfo.ProgramBaseInfo.AppVersion+"."+_softInfo.ReleaseTime;            
        }

        private ICommand _supportCommand;
        public ICommand SupportCommand
        {
            get
            {
                // Each read builds a new RelayCommand wrapping OpenSupportEmail.
                return new RelayCommand(param => OpenSupportEmail());
            }

            set { _supportCommand = value; }
        }

        /// <summary>
        /// »ñÈ¡Èí¼þÖ§³ÖÓÊÏäµØÖ·
        /// </summary>
        private void OpenSupportEmail()
        {
            CommonTool.OpenEmailBox();
        }


        private ICommand _homePageCommand;
        public ICommand HomePageCommand
        {
            get
            {
                // Each read builds a new RelayCommand wrapping OpenHomePage.
                return new RelayCommand(param => OpenHomePage());
            }

            set { _homePageCommand = value; }
        }

        private void OpenHomePage()
        {
            try
            {
                UrlEntity _urlEntity = new UrlEntity();
                string _homePage = TransferUI.Utilities.LanguageResManager.GetResourceValue("About_Home_Url");
                // If the resource is missing or empty, nothing is opened.
                if (!string.IsNullOrEmpty(_homePage))
                {
                    CommonTool.OpenURL_shellMethod(_homePage);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as errors with stack trace and message and are not rethrown,
                // so the About window stays usable.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }


        }
    }
}
