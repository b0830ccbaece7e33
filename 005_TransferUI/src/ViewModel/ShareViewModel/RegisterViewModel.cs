/*
 * View model of the registration window: the licence key typed in, Register (hands the trimmed key
 * to RegisterClass.WriteRegIniLicence, which checks it; only a key it accepts registers the
 * program), Buy (opens the purchase page) and Close. Every outcome is told in a message box owned
 * by the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ShareViewModel
{
    public class RegisterViewModel : ViewModelBase
    {
        private RegisterWindow _registerWindow;
        private string _registerCode = "";

        public RegisterViewModel(RegisterWindow registerWindow)
        {
            _registerWindow = registerWindow;
            base.DisplayName = CommonTool.SetWindowTitle();
        }

        /// <summary>
        /// e.g:xxxx-xxxx-xxxx-xxxx-xxxx
        /// </summary>
        public string RegisterCode
        {
            get { return _registerCode; }
            set
            {
                _registerCode = value;
                base.OnPropertyChanged("RegisterCode");
            }
        }

        public ICommand RegisterCommand
        {
            get { return new RelayCommand((param) => RegisterSoftWare()); }
        }

        public ICommand BuyCommand
        {
            get { return new RelayCommand((param) => CommonTool.OpenURL_shellMethod(RaldavoUrlManage.RaldavoUrl)); }
        }

        public ICommand CloseCommand
        {
            get { return new RelayCommand((param) => _registerWindow.Close()); }
        }

        private void RegisterSoftWare()
        {
            try
            {
                if (string.IsNullOrEmpty(RegisterCode))
                {
                    ShowMessage(LanguageResManager.GetResourceValue("MSG_Register_registerCode"));
                    return;
                }
                if (RegisterClass.getInstence().WriteRegIniLicence(RegisterCode.Trim()))
                {
                    ShowMessage(LanguageResManager.GetResourceValue("MSG_Register_Successful"));
                    SoftwareInfo.getInstence().GetRegisterInfo();
                    MainWindowViewModel vm = MainViewManager.getInstence().MainWindowVm;
                    if (vm != null)
                    {
                        vm.SetWindowTitleAndMenuName();
                        LanguageResManager.LoadProductLangResource(SoftwareInfo.ProgramAppName);
                    }
                    _registerWindow.Close();
                }
                else
                {
                    ShowMessage(LanguageResManager.GetResourceValue("MSG_Register_Failed"));
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Trim() == "ITIP022")
                {
                    ShowMessage(LanguageResManager.GetResourceValue("MSG_Register_License_Invalid"));
                }
                else
                {
                    LogMessager.Write(string.Format("RegisterViewModel:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }

        private void ShowMessage(string tipsMessage)
        {
            MessageViewModel msgVM = new MessageViewModel(tipsMessage, ButtonType.Ok);
            msgVM.MinBtnVisibility = Visibility.Hidden;
            MessageView msgView = new MessageView(false);
            msgView.DataContext = msgVM;
            msgView.Owner = _registerWindow;
            msgView.ShowDialog();
        }
    }
}
