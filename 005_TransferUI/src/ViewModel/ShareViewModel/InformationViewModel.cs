/*
 * Drives a dialog shown when trial transfers are limited. Init picks one of two layouts from the
 * InformationType: an upgrade prompt that can close at once, or a buy prompt.
 * GetInformationTipsMessage builds the buy prompt's text from per-device transfer counts, which
 * GetTransCount reads by looking a device up by its identity key and then by serial number. Unless
 * the build is Free, StartTiming runs a one-second DispatcherTimer whose OnTick counts the button
 * label down and then lets CloseWindow close the window through isCloseWindow. The bound commands
 * either close the window or open the upgrade or purchase URL.
 */
using System;
using System.Collections.Generic;
using ToolsHelper.RegisterInfo;
using System.Windows;
using System.Windows.Input;
using GarviVo.CPod;
using GarviVo;
using TransferUI.View.Windows;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ShareViewModel
{
    public class InformationViewModel : ViewModelBase
    {
        /// <summary>
        /// Created only in StartTiming for non-Free builds, and stopped by OnTick once the
        /// countdown ends; it stays null in Free builds.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        private InformationWindow _informationWindow;
        private InformationType _informationType;
        /// <summary>
        /// Gate checked by CloseWindow: true from the start for IsFreeLimited, otherwise set only
        /// on the last countdown tick.
        /// </summary>
        private bool isCloseWindow = false;
        /// <summary>
        /// When true, GetInformationTipsMessage picks an About_Limited template and skips reading
        /// transfer counts.
        /// </summary>
        private bool _IsWillLimit = false;
        /// <summary>
        /// Identity keys passed to CIPodManager to find the source and destination devices; only
        /// the constructors that take desIdentity set the destination key.
        /// </summary>
        private string _srcIdentity;
        private string _desIdentity;
        /// <summary>
        /// Selects which limit applies: ToDevice uses both import and export counts, FromDevice
        /// only the import count, any other value only the export count.
        /// </summary>
        private TransferType _transType;
        private bool _isButtonLimit;
        public bool IsExecute;

        private List<InformationDescribe> _describeList;
        public string TitleTips
        {
            get { return _titleTips; }
            set
            {
                _titleTips = value;
                OnPropertyChanged("TitleTips");
            }
        }

        //开始运行时提示文案
        public List<InformationDescribe> DescribeList
        {
            get
            {
                return _describeList;
            }
            set
            {
                _describeList = value;
                OnPropertyChanged("DescribeList");
            }
        }

        /// <summary>
        /// 提示模板
        /// </summary>
        public string MsgTempleateName
        {
            // Holds the resource key chosen by GetInformationTipsMessage; unlike the other
            // properties, its setter raises no PropertyChanged.
            get { return _msgTempleateName; }
            set { _msgTempleateName = value; }
        }

        /// <summary>
        /// Countdown seconds shown in the button label; OnTick decrements it each second and resets
        /// it to 5 when it reaches 1.
        /// </summary>
        private double _timeCount = 5;
        /// <summary>
        /// Format string from Information_Button_Tips, filled with _timeCount on each label update.
        /// </summary>
        private string _buttonText = "";

        //倒计时结束是否允许显示注册窗口按钮
        private bool _isEnableCloseBtn = false;
        /// <summary>
        /// Bound enabled state of the close button; it stays false until the IsFreeLimited branch
        /// of Init or the last countdown tick sets it.
        /// </summary>
        public bool IsEnableCloseBtn
        {
            get { return this._isEnableCloseBtn; }
            set
            {
                this._isEnableCloseBtn = value;
                OnPropertyChanged("IsEnableCloseBtn");
            }
        }

        
        

        public string BtnTextTips
        {
            get { return _btnTextTips; }
            set
            {
                _btnTextTips = value;
                OnPropertyChanged("BtnTextTips");
            }
        }


        public string LinkTipsText
        {
            get { return _linkTipsText; }
            set
            {
                _linkTipsText = value;
                OnPropertyChanged("LinkTipsText");
            }
        }

        #region private vaariable

        private string _titleTips = "";
        private string _msgTempleateName = "";
        private string _btnTextTips = "";
        private string _linkTipsText = "";

        #endregion private vaariable

        #region public varibale

        public Visibility BuyNowVisibility
        {
            get { return _buyNowVisibility; }
            set
            {
                _buyNowVisibility = value;
                OnPropertyChanged("BuyNowVisibility");
            }
        }

        public Visibility UpgradeNowVisibility
        {
            get { return _upgradeNowVisibility; }
            set
            {
                _upgradeNowVisibility = value;
                OnPropertyChanged("UpgradeNowVisibility");
            }
        }
        public Visibility TryFeatureVisible
        {
            get { return _tryFeatureVisible; }
            set
            {
                _tryFeatureVisible = value;
                OnPropertyChanged("TryFeatureVisible");
            }
        }

        //链接提示信息
        public string LinkTips
        {
            get { return _linkTips; }
            set
            {
                _linkTips = value;
                OnPropertyChanged("LinkTips");
            }
        }

        #endregion public varibale

        #region private Attribute

        private Visibility _buyNowVisibility = Visibility.Collapsed;
        private Visibility _upgradeNowVisibility = Visibility.Collapsed;
        private Visibility _tryFeatureVisible = Visibility.Collapsed;
        private string _linkTips = "";
        private string _registerCode = "";

        /// <summary>
        /// 注册码
        /// </summary>
        public string RegisterCode
        {
            get { return _registerCode; }
            set { _registerCode = value;
            OnPropertyChanged("RegisterCode");
            }
 }

        #endregion private Attribute

        #region 依赖属性 方发


        #region CloseCommand

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                // Each read returns a new RelayCommand that wraps CloseWindow and ignores its
                // parameter.
                return new RelayCommand((param) => CloseWindow());
            }

            set
            {
                _closeCommand = value;
            }
        }


        #endregion CloseCommand

        #region UpGradenowCommand

        private ICommand _upGradenowCommand;
        public ICommand UpGradenowCommand
        {
            get
            {
                return new RelayCommand((param) => upgradenowCommand());
            }

            set
            {
                _upGradenowCommand = value;
            }
        }


        #endregion UpGradenowCommand

        #region BuyNowCommand

        private ICommand _buyNowCommand;
        public ICommand BuyNowCommand
        {
            get
            {
                return new RelayCommand((param) => buyNowCommand());
            }

            set
            {
                _buyNowCommand = value;
            }
        }

        #endregion BuyNowCommand
     
        #region LinkCommand

        public ICommand _linkCommand;
        public ICommand LinkCommand
        {
            get
            {
                // Routes through linkWebPageCommand, so one link serves both the upgrade layout
                // and the buy layout.
                return new RelayCommand((param) => linkWebPageCommand());
            }

            set
            {
                _linkCommand = value;
            }
        }
        #endregion LinkCommand

        #endregion 依赖属性 方发

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public InformationViewModel(InformationWindow informationWindow, InformationType informationType,TransferType transType,string srcIdentity)
        {
            // Leaves _desIdentity null and _IsWillLimit false; the transfer type picks the limit
            // branch later.
            _transType = transType;
            _srcIdentity = srcIdentity;
            Init(informationWindow, informationType);
        }

        public InformationViewModel(InformationWindow informationWindow, InformationType informationType, TransferType transType, string srcIdentity,bool isWillLimit)
        {
            _IsWillLimit = isWillLimit;
            _transType = transType;
            _srcIdentity = srcIdentity;
            Init(informationWindow, informationType);
        }
        public InformationViewModel(InformationWindow informationWindow, InformationType informationType, string srcIdentity,string desIdentity)
        {
            // Both device-pair constructors force ToDevice, the only branch that reads counts from
            // both the source and the destination.
            _transType = TransferType.ToDevice;
            _srcIdentity = srcIdentity;
            _desIdentity = desIdentity;
            Init(informationWindow,informationType);
        }


        public InformationViewModel(InformationWindow informationWindow, InformationType informationType, string srcIdentity, string desIdentity,bool isWillLimit)
        {
            _IsWillLimit = isWillLimit;
            _transType = TransferType.ToDevice;
            _srcIdentity = srcIdentity;
            _desIdentity = desIdentity;
            Init(informationWindow, informationType);
        }



        /// <summary>
        /// 无参数传入的版本
        /// </summary>
        public InformationViewModel(InformationWindow informationWindow, InformationType informationType)
        {
            // Leaves the transfer type at its default value and both identity keys null.
            Init(informationWindow, informationType);
            
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init(InformationWindow informationWindow, InformationType informationType)
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();

            // Reset first, so the close button starts disabled unless the IsFreeLimited branch
            // below enables it.
            IsEnableCloseBtn = false;
            _informationType = informationType;
            _informationWindow = informationWindow;
            //根据提示状态显示不同的内容
            if (_informationType == InformationType.IsFreeLimited)
            {
                UpgradeNowVisibility = Visibility.Visible;
                BuyNowVisibility = Visibility.Collapsed;
                IsEnableCloseBtn = true;
                // The free-limited layout can close without waiting for the countdown; if the
                // timer runs, it still rewrites the button label.
                isCloseWindow = true;
                LinkTips = LanguageResManager.GetResourceValue("Information_Free_Link_Content");

                // The title joins two formatted resource strings with a space, each given the
                // product name.
                TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_LableTitle"),
                    softwareInfo.ProductName) + " " + string.Format(LanguageResManager.GetResourceValue("Information_LableTitle_Two"), softwareInfo.ProductName);
            }
        else
            {
                LinkTips = LanguageResManager.GetResourceValue("Information_Link_Content");
                UpgradeNowVisibility = Visibility.Collapsed;
                BuyNowVisibility = Visibility.Visible;
                // Fills TitleTips, DescribeList and MsgTempleateName for the buy layout.
                GetInformationTipsMessage();
            }
            _buttonText = LanguageResManager.GetResourceValue("Information_Button_Tips");
            // Shows the first countdown value, 5, before any tick.
            BtnTextTips = string.Format(_buttonText, _timeCount);
            // Started last, so the first tick finds _buttonText already loaded.
            StartTiming();
        }

        /// <summary>
        /// 获取提示信息
        /// </summary>
        private void GetInformationTipsMessage()
        {
           
               SoftwareInfo softwareInfo = SoftwareInfo.getInstence();

            // Created only once; each call appends one more InformationDescribe.
            if (DescribeList == null)
            {
                DescribeList = new List<InformationDescribe>();
            }
            string proName = softwareInfo.ProductName;
            InformationDescribe describe = new InformationDescribe();
                // Trimmed for display, while the title below uses the untrimmed name.
                describe.ProductName = proName.Trim();
                // LimitNum always carries the import quota, even in the export branch.
                describe.LimitNum = softwareInfo.ImportNum;


                if (_informationType == InformationType.IsFreeLimited)
                {
                    TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_Title_Tips"), proName);
                    
                }
                else  //表示限制达到边界
                {
                    TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_Title_Tips"), proName);
                    //获取设备的名称

                    IPod srciPod = CIPodManager.getInstence().GetCIPodByKey(_srcIdentity);
                    // Device names are filled only when the key resolves to a device; otherwise
                    // they stay null.
                    if (srciPod != null)
                    {
                        describe.SrcDeviceName = srciPod.DeviceInfo.DeviceName;
                    }
                    IPod desiPod = CIPodManager.getInstence().GetCIPodByKey(_desIdentity);
                    if (desiPod != null)
                    {
                        describe.DesDeviceName = desiPod.DeviceInfo.DeviceName;
                    }

                    if (_transType == TransferType.ToDevice)
                    {
                        if (_IsWillLimit)
                        {
                            MsgTempleateName = "Information_Msg_ToDev_About_Limited";
                        }
                        else
                        {
                            int srcTransCount = 0;
                            int desTransCount = 0;
                            srcTransCount = GetTransCount(_srcIdentity, RegKeyEnum.ExportNum);
                            desTransCount = GetTransCount(_desIdentity, RegKeyEnum.ImportNum);
                            int leftTransCount = 0;

                            // Remaining transfers to a device are the smaller of the destination's
                            // import allowance and the source's export allowance. With ImportNum
                            // 10 and 7 imports used, and ExportNum 10 and 4 exports used, the
                            // result is min(3, 6) = 3.
                            leftTransCount = softwareInfo.ImportNum - desTransCount <=  softwareInfo.ExportNum - srcTransCount ? softwareInfo.ImportNum - desTransCount : softwareInfo.ExportNum - srcTransCount;
                            // A negative result after overuse is clamped to 0, which selects the
                            // Limited template below.
                            leftTransCount = leftTransCount >= 0 ? leftTransCount : 0;

                            if (leftTransCount <= 0)
                            {
                                MsgTempleateName = "Information_Msg_ToDev_Limited";
                                TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_Title_Tips"), proName);
                            }
                            else
                            {
                                // RemainNum is set only when transfers remain, so the Limited
                                // templates see its default of 0.
                                describe.RemainNum = leftTransCount;
                                MsgTempleateName = "Information_Msg_ToDev_Info_Limit";
                            }
                        }
                    }
                    else if (_transType == TransferType.Import)
                    {
                        if (_IsWillLimit)
                        {
                            MsgTempleateName = "Information_Msg_Imp_About_Limited";
                        }
                        else
                        {
                            int desTransCount = 0;
                            // Here the source device is the one receiving imports, so its count is
                            // read as ImportCount. With ImportNum 10 and 10 used, leftTransCount
                            // is 0 and Imp_Limited is chosen.
                            desTransCount = GetTransCount(_srcIdentity, RegKeyEnum.ImportNum);
                            int leftTransCount = softwareInfo.ImportNum  - desTransCount;
                            leftTransCount = leftTransCount >= 0 ? leftTransCount : 0;
                            if (leftTransCount <= 0)
                            {
                                MsgTempleateName = "Information_Msg_Imp_Limited";
                            }
                            else
                            {
                                describe.RemainNum = leftTransCount;
                                MsgTempleateName = "Information_Msg_Imp_Info_Limit";
                            }
                        }
                    }
                    else
                    {
                        if (_IsWillLimit)
                        {
                            MsgTempleateName = "Information_Msg_Exp_About_Limited";
                        }
                        else
                        {
                            int srcTransCount = 0;
                            srcTransCount = GetTransCount(_srcIdentity, RegKeyEnum.ExportNum);
                            // Any transfer type other than ToDevice or FromDevice counts as an
                            // export from the source; ExportNum 5 with 2 used leaves 3.
                            int leftTransCount = softwareInfo.ExportNum - srcTransCount;
                            leftTransCount = leftTransCount >= 0 ? leftTransCount : 0;
                            if (leftTransCount <= 0)
                            {
                                MsgTempleateName = "Information_Msg_Exp_Limited";
                            }
                            else
                            {
                                describe.RemainNum = leftTransCount;
                                MsgTempleateName = "Information_Msg_Exp_Info_Limit";
                            }
                        }
                    }
                }
            // Added even when device lookups fail, so each call adds exactly one entry.
            DescribeList.Add(describe);
           
        }
        /// <summary>
        /// 获取设备传输次数
        /// </summary>
        /// <param name="Identity"></param>
        /// <param name="transEnum"></param>
        /// <returns></returns>
        private int GetTransCount(string Identity, RegKeyEnum transEnum)
        {
            //根据Key获取设备
            IPod iPod = CIPodManager.getInstence().GetCIPodByKey(Identity);
            if (iPod != null)
            {
                //获取设备传输总次数
                DeviceRegInfo deviceInfo = DeviceRegInfo.getInstence();
                // Usage is read by the device's serial number and the given counter kind; a
                // negative result is reported as 0.
                int transCount = deviceInfo.CheckIniUsedTime(iPod.DeviceInfo.SerialNumber, transEnum);
                if (transCount < 0)
                {
                    return 0;
                }
                else
                {
                    return transCount;
                }
            }
            // A key with no matching device counts as zero uses, which leaves the full quota
            // available.
            return 0;
        }

        /// <summary>
        /// 开始计时
        /// </summary>
        private void StartTiming()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            // Free builds get no countdown, so closing depends only on Init: allowed for
            // IsFreeLimited, blocked otherwise.
            if (softwareInfo.ProgramBaseInfo.AppType != ProgramType.Free)
            {
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Tick += new EventHandler(OnTick);
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Start();
            }
           
        }

        #endregion 构造函数

        #region 方法

        /// <summary>
        /// 逐秒计时
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // The label is written before the decrement. After Init shows 5, ticks one to four
            // show 5, 4, 3 and 2. On the fifth tick the count is 1, and the register text below
            // replaces the label.
            BtnTextTips = string.Format(_buttonText, _timeCount);
            // The last tick allows closing, swaps in the register text and stops the timer; the
            // count is reset for any later run.
            if (_timeCount == 1)
            {
                isCloseWindow = true;
                IsEnableCloseBtn = true;
                _timeCount = 5;
                BtnTextTips = LanguageResManager.GetResourceValue("Information_Button_RegisterTips");
                timer.Stop();
            }
            _timeCount--;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseWindow()
        {
            // Clicks do nothing until closing is allowed, so the dialog cannot be dismissed during
            // the countdown.
            if (isCloseWindow)
            {
                if (_isButtonLimit)
                {
                    IsExecute = false;
                }
                // The window reference comes from the constructor; if it is null, closing does
                // nothing.
                if (_informationWindow != null)
                {
                    _informationWindow.Close();
                }
            }
        }

        /// <summary>
        /// 升级到最新版本按钮
        /// </summary>
        private void upgradenowCommand()
        {

            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            // The resource holds a format string whose placeholder receives the running version;
            // an empty resource opens nothing.
            string strUrl = LanguageResManager.GetResourceValue(@"Upgrade_Url");
            if (!string.IsNullOrEmpty(strUrl))
            {
                strUrl = string.Format(strUrl, softwareInfo.ProgramBaseInfo.AppVersion);
                CommonTool.OpenURL_shellMethod(strUrl);
            }
        }

        /// <summary>
        /// 点击购买按钮
        /// </summary>
        private void buyNowCommand()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            // The purchase link comes from RaldavoUrlManage rather than from the language
            // resources; an empty value opens nothing.
            string strUrl = RaldavoUrlManage.RaldavoUrl;
                        if (!string.IsNullOrEmpty(strUrl))
            {
                CommonTool.OpenURL_shellMethod(strUrl);
            }
        }

        /// <summary>
        /// 跳转链接地址
        /// </summary>
        private void linkWebPageCommand()
        {
            // Mirrors the layout chosen in Init: the free-limited dialog shows the upgrade button,
            // and every other type shows the buy button.
            if (_informationType == InformationType.IsFreeLimited)
            {
                upgradenowCommand();
            }
            else
            {
                buyNowCommand();
            }
        }

        #endregion 方法
    }

    /// <summary>
    /// Data for one DescribeList entry; GetInformationTipsMessage sets all its fields, and none of
    /// them raises change notification.
    /// </summary>
    public class InformationDescribe
    {
        private string _productName;

        /// <summary>
        /// 产品名
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        private int _remainNum;

        /// <summary>
        /// 剩余次数
        /// </summary>
        public int RemainNum
        {
            // Stays 0 unless transfers remain under the limit that applies.
            get { return _remainNum; }
            set { _remainNum = value; }
        }
        private string _srcDeviceName;

        /// <summary>
        /// 源设备名称
        /// </summary>
        public string SrcDeviceName
        {
            get { return _srcDeviceName; }
            set { _srcDeviceName = value; }
        }
        private string _desDeviceName;

        /// <summary>
        /// 目的设备名称
        /// </summary>
        public string DesDeviceName
        {
            get { return _desDeviceName; }
            set { _desDeviceName = value; }
        }
        private int _limitNum;

        /// <summary>
        /// 限定次数
        /// </summary>
        public int LimitNum
        {
            get { return _limitNum; }
            set { _limitNum = value; }
        }
    }
}
