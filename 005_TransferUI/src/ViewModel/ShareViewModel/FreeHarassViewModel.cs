/*
 * Backs a modal dialog that stops the user at a limited feature and offers one of three actions:
 * buy, try or upgrade. The constructor picks which action button and which banner style are
 * visible. A Load method is called next to build the message template key and to add a
 * product-name entry to the description list. The command handlers record the outcome in
 * IsExecute, and the dialog is closed on a successful registration, Try or Close. Registration
 * writes the license key, shows a modal result box, refreshes the main window title, menu and
 * language resources, and then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using TransferUI.Utilities;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ShareViewModel
{
    public class FreeHarassViewModel : ViewModelBase
    {
        /// <summary>
        /// Dialog this view model drives: it owns the result message boxes and is closed by the
        /// handlers. Every use checks it for null first.
        /// </summary>
        FreeHarassWindow _freeHarassWindow;
        UseTypeEnum _useType;
        HarassButtonType _buttonType;
        List<InformationDescribe> _describeList;
        /// <summary>
        /// Holds the dialog outcome: true after a successful registration or Try, false after
        /// Close.
        /// </summary>
        bool _isExecute = false;
        Visibility _buyNowVisible;
        Visibility _sliderBorder;
        ICommand _registerCommand;
        ICommand _tryFeatureCommand;
        ICommand _closeCommand;
        ICommand _buyNowCommand;
        ICommand _upGradenowCommand;

        /// <summary>
        /// Each Load method adds one entry and never clears the list, so calling Load twice leaves
        /// two entries.
        /// </summary>
        public List<InformationDescribe> DescribeList
        {
            get
            {
                return _describeList;
            }

            set
            {
                _describeList = value;
                base.OnPropertyChanged("DescribeList");
            }
        }

        string _titleTips = "";
        public string TitleTips
        {
            get
            {
                return _titleTips;
            }
            set
            {
                _titleTips = value;
                base.OnPropertyChanged("TitleTips");
            }
        }

        /// <summary>
        /// Message template key built by the Load methods; it is empty until one of them runs.
        /// </summary>
        string _msgTempleateName = "";
        public string MsgTempleateName
        {
            get
            {
                return _msgTempleateName;
            }
            set
            {
                _msgTempleateName = value;
                base.OnPropertyChanged("MsgTempleateName");
            }
        }

        /// <summary>
        /// Text of the license-key field; RegisterCodeVal replaces this empty start value with
        /// sample text.
        /// </summary>
        string _registerCode = "";
        /// <summary>
        /// e.g:xxxx-xxxx-xxxx-xxxx-xxxx 
        /// </summary>
        public string RegisterCode
        {
            get
            {
                return _registerCode;
            }
            set
            {
                _registerCode = value;
                base.OnPropertyChanged("RegisterCode");
            }
        }

        /// <summary>
        /// Foreground of the key field; the constructor changes it from black to the grey used for
        /// the sample text.
        /// </summary>
        string _registerColor = "#000000";
        public string RegisterColor
        {
            get
            {
                return _registerColor;
            }
            set
            {
                _registerColor = value;
                base.OnPropertyChanged("RegisterColor");
            }
        }

        /// <summary>
        /// Setting this raises no change notification, so a bound view is not refreshed when it
        /// changes.
        /// </summary>
        public bool IsExecute
        {
            get
            {
                return _isExecute;
            }
            set
            {
                _isExecute = value;
            }
        }

        public Visibility BuyNowVisible
        {
            get
            {
                return _buyNowVisible;
            }

            set
            {
                _buyNowVisible = value;
                base.OnPropertyChanged("BuyNowVisible");
            }
        }

        /// <summary>
        /// Try and Upgrade start collapsed, but _buyNowVisible has no initializer and starts at
        /// Visibility.Visible, the enum's zero value.
        /// </summary>
        Visibility _tryFeatureVisible = Visibility.Collapsed;
        public Visibility TryFeatureVisible
        {
            get
            {
                return _tryFeatureVisible;
            }
            set
            {
                _tryFeatureVisible = value;
                base.OnPropertyChanged("TryFeatureVisible");
            }
        }

        Visibility _upgradeVisible = Visibility.Collapsed;
        public Visibility UpgradeVisible
        {
            get
            {
                return _upgradeVisible;
            }
            set
            {
                _upgradeVisible = value;
                base.OnPropertyChanged("UpgradeVisible");
            }
        }

        /// <summary>
        /// Shows the sliding banner; the constructor keeps it and BannerImage mutually exclusive.
        /// </summary>
        public Visibility SliderBorder
        {
            get
            {
                return _sliderBorder;
            }
            set
            {
                _sliderBorder = value;
                base.OnPropertyChanged("SliderBorder");
            }
        }

        Visibility _bannerImage = Visibility.Collapsed;
        public Visibility BannerImage
        {
            get
            {
                return _bannerImage;
            }
            set
            {
                _bannerImage = value;
                base.OnPropertyChanged("BannerImage");
            }
        }

        bool _isPlayAnimation = true;
        public bool IsPlayAnimation
        {
            get
            {
                return _isPlayAnimation;
            }

            set
            {
                _isPlayAnimation = value;
                base.OnPropertyChanged("IsPlayAnimation");
            }
        }

        string _bannerPath = "";
        public string BannerPath
        {
            get
            {
                return _bannerPath;
            }

            set
            {
                _bannerPath = value;
                base.OnPropertyChanged("BannerPath");
            }
        }

        /// <summary>
        /// Order matters: the list must exist before any Load method adds to it, and the key field
        /// gets its sample text before the visibility flags are set.
        /// </summary>
        public FreeHarassViewModel(FreeHarassWindow freeHarass, UseTypeEnum useType, HarassButtonType buttonType, bool isSildeBanner)
        {
            _freeHarassWindow = freeHarass;
            _useType = useType;
            _buttonType = buttonType;
            // The field is never set before this point, so the list is always created here.
            if (DescribeList == null)
            {
                DescribeList = new List<InformationDescribe>();
            }
            RegisterCodeVal();

            //通过按钮类型来确定UI的显示
            switch (_buttonType)
            {
                // Exactly one of the three action buttons ends up visible for each known button
                // type.
                case HarassButtonType.Buynow:
                    BuyNowVisible = System.Windows.Visibility.Visible;
                    TryFeatureVisible = System.Windows.Visibility.Collapsed;
                    UpgradeVisible = System.Windows.Visibility.Collapsed;
                    break;
                case HarassButtonType.TryThisFeature:
                    TryFeatureVisible = System.Windows.Visibility.Visible;
                    BuyNowVisible = System.Windows.Visibility.Collapsed;
                    UpgradeVisible = System.Windows.Visibility.Collapsed;
                    break;
                case HarassButtonType.Upgrade:
                    UpgradeVisible = System.Windows.Visibility.Visible;
                    TryFeatureVisible = System.Windows.Visibility.Collapsed;
                    BuyNowVisible = System.Windows.Visibility.Collapsed;
                    break;
                // An unlisted button type changes nothing, so Buy Now stays visible through its
                // default and the other two stay collapsed.
                default:
                    break;
            }

            //是滑动banner还是图片banner
            if (isSildeBanner)
            {
                // A sliding banner plays its animation and hides the static image; BannerPath
                // stays empty.
                IsPlayAnimation = true;
                SliderBorder = System.Windows.Visibility.Visible;
                BannerImage = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // A use type not listed here leaves BannerPath empty while the image element is
                // still shown.
                switch (_useType )
                {
                    case UseTypeEnum.toDevice:
                        BannerPath = "/Resources/Image/HarassImage/todevice_banner.png";
                        break;
                    case UseTypeEnum.toiTunes:
                        BannerPath = "/Resources/Image/HarassImage/toitunes_banner.png";
                        break;
                    case UseTypeEnum.iWizard:
                        BannerPath = "/Resources/Image/HarassImage/iwizard_banner.png";
                        break;
                    default:
                        break;
                }
                IsPlayAnimation = false;
                SliderBorder = System.Windows.Visibility.Collapsed;
                BannerImage = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 加载Harass页面的内容
        /// </summary>
        public void LoadHarassContent()
        {
            // Builds the key with a fixed "Q" segment; the overload below lets the caller choose
            // "H" instead.
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string productName = softwareInfo.ProductName;
            //格式Information_ProductName_Q____Information_WM_TODEVICE_Q_Button_Limited :ProductName_UseType_ButtonLimited
            AppNameEnum appName = softwareInfo.ProgramBaseInfo.AppName;
            // For example, with _useType toDevice the key becomes "Information_<app
            // name>_toDevice_Q_Button_Limited", where each enum contributes its member name.
            MsgTempleateName = string.Format("Information_{0}_{1}_{2}_Button_Limited", appName.ToString(), _useType.ToString(), "Q");

            // The entry carries the trimmed product name for the view; a null ProductName would
            // throw here.
            InformationDescribe infoDe = new InformationDescribe();
            infoDe.ProductName = productName.Trim();
            DescribeList.Add(infoDe);
        }

        /// <summary>
        /// 加载Harass页面的内容
        /// </summary>
        /// <param name="IsNoUse">True为Never Used过前缀为Q的替换成H</param>
        public void LoadHarassContent(bool IsNoUse)
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string productName = softwareInfo.ProductName;
            //格式Information_ProductName_Q____Information_WM_TODEVICE_Q_Button_Limited :ProductName_UseType_ButtonLimited
            AppNameEnum appName = softwareInfo.ProgramBaseInfo.AppName;

            // true selects "H" and false selects "Q"; only this one segment of the key differs.
            string fix = "";
            if (IsNoUse)
            {
                fix = "H";
            }
            else
            {
                fix = "Q";
            }
            // For example, with _useType toiTunes and IsNoUse true the key becomes
            // "Information_<app name>_toiTunes_H_Button_Limited".
            MsgTempleateName = string.Format("Information_{0}_{1}_{2}_Button_Limited", appName.ToString(), _useType.ToString(), fix);

            InformationDescribe infoDe = new InformationDescribe();
            infoDe.ProductName = productName.Trim();
            DescribeList.Add(infoDe);
        }

        /// <summary>
        /// 加载Harass页面的内容
        /// </summary>
        public void LoadHarassContentThisUpgrade()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string productName = softwareInfo.ProductName;
            AppNameEnum appName = softwareInfo.ProgramBaseInfo.AppName;

            // The key has no Q/H segment, so toDevice gives "Information_<app
            // name>_toDevice_Button_Limited".
            MsgTempleateName = string.Format("Information_{0}_{1}_Button_Limited", appName.ToString(), _useType.ToString());

            InformationDescribe infoDe = new InformationDescribe();
            infoDe.ProductName = productName.Trim();
            DescribeList.Add(infoDe);
        }

        /// <summary>
        /// Puts the sample key and grey colour into the field. Because this is real text, the empty
        /// check during registration passes unless the user clears the box.
        /// </summary>
        void RegisterCodeVal()
        {
            RegisterColor = "#FFCECECE";
            RegisterCode = "e.g:xxxx-xxxx-xxxx-xxxx-xxxx";
           
        }

        /// <summary>
        /// 注册
        /// </summary>
        public ICommand RegisterCommand
        {
            get
            {
                // Each read builds a new RelayCommand around the handler; the stored
                // _registerCommand is not what this getter returns.
                return new RelayCommand((param) => RegisterSoftWareCommand()); ;
            }

            set
            {
                _registerCommand = value;
                base.OnPropertyChanged("RegisterCommand");
            }
        }

        /// <summary>
        /// TryThis功能
        /// </summary>
        public ICommand TryFeatureCommand
        {
            get
            {
                return new RelayCommand((param) => TryThisFeatureCommand()); ;
            }

            set
            {
                _tryFeatureCommand = value;
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand((param) => CloseWindow()); ;
            }

            set
            {
                _closeCommand = value;
            }
        }

        /// <summary>
        /// Buy Now功能
        /// </summary>
        public ICommand BuyNowCommand
        {
            get
            {
                return new RelayCommand((param) => buyNowCommand()); ;
            }

            set
            {
                _buyNowCommand = value;
            }
        }


        /// <summary>
        /// UpGradenow功能
        /// </summary>
        public ICommand UpGradenowCommand
        {
            get
            {
                return new RelayCommand((param) => upgradenowCommand()); ;
            }

            set
            {
                _upGradenowCommand = value;
            }
        }

        /// <summary>
        /// Flow: check the key, write it, show the result, refresh the registration info and the
        /// main window, mark the outcome, and close. A failed write shows a message and leaves the
        /// dialog open.
        /// </summary>
        private void RegisterSoftWareCommand()
        {
            RegisterClass registerClass = RegisterClass.getInstence();
            try
            {
                // An empty or null key skips the write and shows the prompt message instead.
                if (!string.IsNullOrEmpty(RegisterCode))
                {
                    // The key is trimmed before writing, so pasted surrounding spaces do not reach
                    // the license store.
                    if (registerClass.WriteRegIniLicence(RegisterCode.Trim()))
                    {
                        RegisterWindow(LanguageResManager.GetResourceValue("MSG_Register_Successful"));
                        //重新主窗体和左右两边的软件标题名
                        SoftwareInfo.getInstence().GetRegisterInfo();
                        MainWindowViewModel vm = MainViewManager.getInstence().MainWindowVm;
                        if (vm != null)
                        {
                            vm.SetWindowTitleAndMenuName();
                            //注意还要重新加载语言（因为路径及其语言结点都变了）
                            LanguageResManager.LoadProductLangResource(SoftwareInfo.ProgramAppName);
                        }
                        //设置返回结果
                        IsExecute = true;//重置属性
                        //设置关闭主对话框
                        if (_freeHarassWindow != null)
                        {
                            _freeHarassWindow.Close();
                        }
                    }
                    else
                    {
                        RegisterWindow(LanguageResManager.GetResourceValue("MSG_Register_Failed"));
                    }
                }
                else
                {
                    RegisterWindow(LanguageResManager.GetResourceValue("MSG_Register_registerCode"));
                }
            }
            catch (Exception ex)
            {
                // Only this exact exception message, after trimming, is shown to the user as an
                // invalid license; every other exception is logged only, and the dialog stays
                // open.
                if (ex.Message.Trim() == "ITIP022")
                {
                    RegisterWindow(LanguageResManager.GetResourceValue("MSG_Register_License_Invalid"));
                }
                else
                {
                    // The log entry is tagged with the stack trace followed by the message.
                    LogMessager.Write(string.Format("RegisterViewModel:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }

        #region 注册框
        /// <summary>
        /// Shows a modal OK-only message box without a minimize button. It blocks until the box is
        /// dismissed and then returns the box's dialog result.
        /// </summary>
        public bool RegisterWindow(string TipsMessage)
        {
            MessageViewModel msgVM = new MessageViewModel(TipsMessage, ButtonType.Ok);
            msgVM.MinBtnVisibility = Visibility.Hidden;
            MessageView msgView = new MessageView(false);
            msgView.DataContext = msgVM;
            //设置所属关系
            if (_freeHarassWindow != null)
            {
                // Owning the box keeps it above this dialog; without an owner window it is shown
                // unowned.
                msgView.Owner = _freeHarassWindow;
            }
            msgView.ShowDialog();
            return msgVM.DiaResult.Value;
        }
        #endregion

        #region TryThis & Close Function
        /// <summary>
        /// Try counts as a positive outcome just like a successful registration, but writes nothing
        /// to the license store.
        /// </summary>
        private void TryThisFeatureCommand()
        {
            //设置返回结果
            IsExecute = true;//重置属性
            //设置关闭主对话框
            if (_freeHarassWindow != null)
            {
                _freeHarassWindow.Close();
            }
        }

        /// <summary>
        /// Closing records a negative outcome before the window is closed.
        /// </summary>
        private void CloseWindow()
        {
            IsExecute = false;
            if (_freeHarassWindow != null)
            {
                _freeHarassWindow.Close();
            }
        }
        #endregion

        #region Purchase Related Actions

        /// <summary>
        /// Opens the purchase page taken from the language resources; when the resource is missing
        /// or empty, nothing happens.
        /// </summary>
        private void buyNowCommand()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string url = LanguageResManager.GetResourceValue("Buy_Url");
            if (!string.IsNullOrEmpty(url))
            {
                // The resource is a format string with the app version in place of {0}; text
                // without {0} passes through unchanged, while stray braces would make
                // string.Format throw.
                url = string.Format(url, softwareInfo.ProgramBaseInfo.AppVersion);
                CommonTool.OpenURL_shellMethod(url);
            }
        }

        /// <summary>
        /// Same steps as buyNowCommand but with the upgrade URL resource.
        /// </summary>
        private void upgradenowCommand()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string url = LanguageResManager.GetResourceValue("Upgrade_Url");
            if (!string.IsNullOrEmpty(url))
            {
                url = string.Format(url, softwareInfo.ProgramBaseInfo.AppVersion);
                CommonTool.OpenURL_shellMethod(url);
            }
        }
        #endregion
    }
}
