/*
 * Backs the per-device settings page. On construction it reads the device's transcoding, ringtone
 * and app config plists, putting the values into radio buttons on the SettingView and into bool
 * properties. When the user goes back, it writes all three plists from those same controls and
 * properties. The device is looked up again through CIPodManager by serial number at each load and
 * save step, and a step does nothing when no device is returned. While the page is open, the
 * Summary menu entry's command buttons are collapsed; BackMethod shows them again and swaps the
 * main window content back to a DeviceInfoView.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GarviVo;
using GarviVo.CPod;
using TransferUI.Utilities;
using System.Windows;
using System.Collections.ObjectModel;
using IPhoneConnector;
using GarviVo.ConfigerPlists;
using GarviVo.Converter.DeviceConfig;
using GarviVo.Converter.MediaEntity;
using TransferUI.View;

namespace TransferUI.ViewModel
{
    public class SettingViewModel:ViewModelBase
    {
        /// <summary>
        /// The view itself rather than a binding source. Transcoding choices are read from and
        /// written to its radio buttons directly, so those controls must already exist when this
        /// view model is constructed.
        /// </summary>
        public SettingView _settingvm;

        #region 控制显示隐藏

        #region ringtone的visibility
        /// <summary>
        /// Made Visible for iOS devices and collapsed again when ringtones are unsupported. When
        /// never set, it keeps the enum default, which is Visible.
        /// </summary>
        private Visibility _ringtoneContentVisibility;
        /// <summary>
        /// ringtone的visibility
        /// </summary>
        public Visibility RingtoneContentVisibility
        {
            get { return _ringtoneContentVisibility; }
            set { _ringtoneContentVisibility = value; OnPropertyChanged("RingtoneContentVisibility"); }
        }
        #endregion

        /// <summary>
        /// Visible for iOS devices and Collapsed for any other device found by serial.
        /// </summary>
        private Visibility _generalRidioBtVisibility;
        public Visibility GeneralRidioBtVisibility
        {
            get { return _generalRidioBtVisibility; }
            set { _generalRidioBtVisibility = value; OnPropertyChanged("GeneralRidioBtVisibility"); }
        }
        #endregion

        #region BackCommand
        private ICommand _backCommand;
        /// <summary>
        /// Each read builds a new, always executable RelayCommand that calls BackMethod; the
        /// _backCommand field is not consulted.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand(param => this.BackMethod());
            }
            set
            {
                _backCommand = value;
            }
        }
        #endregion

        #region 开始时间
        /// <summary>
        /// Start offset read from RingtoneConfigPlist.StartSecond on load and passed unchanged to
        /// CreateConfigFile on save.
        /// </summary>
        private double _startTime;
        /// <summary>
        /// 开始时间
        /// </summary>
        public double StartTime
        {
            get { return _startTime; }
            set { _startTime = value; OnPropertyChanged("StartTime"); }
        }
        #endregion

        #region textone
        /// <summary>
        /// TexttoneTime, RingtoneTime and RingtoneRemainTime act as one three-way choice.
        /// GetRingTones sets exactly one of them true, and SetRingToneConfig maps them to Sec25,
        /// Sec40 or SecRest, in that priority order.
        /// </summary>
        private bool _texttoneTime;

        public bool TexttoneTime
        {
            get { return _texttoneTime; }
            set { _texttoneTime = value; OnPropertyChanged("TexttoneTime"); }
        }
        #endregion

        #region ringtone
        /// <summary>
        /// True by default, so a device whose ringtone config is never loaded is saved as Sec40
        /// with a start time of 0.
        /// </summary>
        private bool _ringtoneTime = true;

        public bool RingtoneTime
        {
            get { return _ringtoneTime; }
            set { _ringtoneTime = value; OnPropertyChanged("RingtoneTime"); }
        }
        #endregion

        #region remain
        private bool _ringtoneRemainTime;

        public bool RingtoneRemainTime
        {
            get { return _ringtoneRemainTime; }
            set { _ringtoneRemainTime = value; OnPropertyChanged("RingtoneRemainTime"); }
        }
        #endregion

        #region
        /// <summary>
        /// Paired with ExportAllToiTunesChecked. GetApp sets exactly one of the two, but
        /// SetAppConfig reads only this flag and chooses All whenever it is false.
        /// </summary>
        private bool _exportAppToiTunesChecked;

        public bool ExportAppToiTunesChecked
        {
            get { return _exportAppToiTunesChecked; }
            set { _exportAppToiTunesChecked = value; OnPropertyChanged("ExportAppToiTunesChecked"); }
        }
        #endregion

        #region
        /// <summary>
        /// The true defaults on the ExportAll, ExistApp and UpgradeApp flags are what SetAppConfig
        /// writes when GetApp did not run, as for a device that is not iOS.
        /// </summary>
        private bool _exportAllToiTunesChecked=true;

        public bool ExportAllToiTunesChecked
        {
            get { return _exportAllToiTunesChecked; }
            set { _exportAllToiTunesChecked = value; OnPropertyChanged("ExportAllToiTunesChecked"); }
        }
        #endregion

        #region
        /// <summary>
        /// Same pairing as the iTunes flags: only this flag is read when saving, and false means
        /// All.
        /// </summary>
        private bool _exportAppToPCChecked;

        public bool ExportAppToPCChecked
        {
            get { return _exportAppToPCChecked; }
            set { _exportAppToPCChecked = value; OnPropertyChanged("ExportAppToPCChecked"); }
        }
        #endregion

        #region
        private bool _exportAllToPCChecked=true;

        public bool ExportAllToPCChecked
        {
            get { return _exportAllToPCChecked; }
            set { _exportAllToPCChecked = value; OnPropertyChanged("ExportAllToPCChecked"); }
        }
        #endregion

        #region
        /// <summary>
        /// Forms a three-way choice with ExportDataToDeviceChecked and ExportAllToDeviceChecked.
        /// When saving, the app-only flag wins over the data-only flag, and All is used when
        /// neither is set.
        /// </summary>
        private bool _exportAppToDeviceChecked;

        public bool ExportAppToDeviceChecked
        {
            get { return _exportAppToDeviceChecked; }
            set { _exportAppToDeviceChecked = value; OnPropertyChanged("ExportAppToDeviceChecked"); }
        }
        #endregion

        #region
        private bool _exportDataToDeviceChecked;

        public bool ExportDataToDeviceChecked
        {
            get { return _exportDataToDeviceChecked; }
            set { _exportDataToDeviceChecked = value; OnPropertyChanged("ExportDataToDeviceChecked"); }
        }
        #endregion

        #region
        private bool _exportAllToDeviceChecked=true;

        public bool ExportAllToDeviceChecked
        {
            get { return _exportAllToDeviceChecked; }
            set { _exportAllToDeviceChecked = value; OnPropertyChanged("ExportAllToDeviceChecked"); }
        }
        #endregion

        #region
        /// <summary>
        /// ExistApp, UpgradeApp and DowngradeApp map one-to-one to IsAppImportJustData,
        /// IsAppUpgrade and IsAppDowngrade, both on load and on save.
        /// </summary>
        private bool _existAppChecked = true;

        public bool ExistAppChecked
        {
            get { return _existAppChecked; }
            set { _existAppChecked = value; OnPropertyChanged("ExistAppChecked");}
        }
        #endregion

        #region
        private bool _upgradeAppChecked = true;

        public bool UpgradeAppChecked
        {
            get { return _upgradeAppChecked; }
            set { _upgradeAppChecked = value; OnPropertyChanged("UpgradeAppChecked"); }
        }
        #endregion

        #region
        private bool _downgradeAppChecked;

        public bool DowngradeAppChecked
        {
            get { return _downgradeAppChecked; }
            set { _downgradeAppChecked = value; OnPropertyChanged("DowngradeAppChecked"); }
        }
        #endregion

        /// <summary>
        /// Key into CIPodManager and into the device dictionaries of the main and device view
        /// models. An empty value makes the load, the Summary button toggling and most save steps
        /// do nothing.
        /// </summary>
        private string _serialnumber = "";
        /// <summary>
        /// 初始化方法
        /// </summary>
        public SettingViewModel(string serialnumber,SettingView settingvm)
        {
            // Both fields must be set before SetDevicesOptionVisibility runs, because it looks the
            // device up by serial and fills radio buttons on the view.
            _serialnumber = serialnumber;
            _settingvm = settingvm;
            SetDevicesOptionVisibility();//设置隐藏显示
        }

        /// <summary>
        /// 把设备隐藏的选项设置对应的值
        /// </summary>
        public void SetDevicesOptionVisibility()
        {
            // The Summary buttons are collapsed before the device lookup, so they stay hidden even
            // if CIPodManager returns no device.
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                //1. 设置转码、回铃图、app的Visibility
                HideSummaryReLoad(Visibility.Collapsed);
                //2. 判断手机是否支持图铃声和app的选项
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);

                if (ipod != null)
                {
                    //1. 获取本机信息
                    ToolsHelper.RegisterInfo.SoftwareInfo softinfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();

                    // Only iOS devices get the app and ringtone sections. Other devices keep just
                    // the transcoding options, which are loaded for any device found.
                    if (ipod.DeviceInfo.IsIosDevice)
                    {
                        GeneralRidioBtVisibility = Visibility.Visible;
                        RingtoneContentVisibility = Visibility.Visible;
                        GetApp();//获取app info
                       
                        // Ringtone content is first made visible and then collapsed again when
                        // unsupported, so its final state follows IsSupportRingtone.
                        if (ipod.DeviceInfo.IsSupportRingtone)
                        {
                            GetRingTones();
                        }
                        else
                        {
                            RingtoneContentVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        GeneralRidioBtVisibility = Visibility.Collapsed;
                    }
                    // Runs for iOS and non-iOS devices alike, after the app and ringtone values
                    // have been loaded.
                    GetTransCodingConfig();
                }
            }
        }

        /// <summary>
        /// Writes all three plists first, then returns to the Summary page. It finds the
        /// DeviceInfoViewModel stored under "Category_Summary" for this serial, shows the Summary
        /// buttons again and sets a new DeviceInfoView as the main window content.
        /// </summary>
        public void BackMethod()
        {
            SetConfigInfo();

            // Stays null when the serial or the Category_Summary entry is missing, in which case
            // the new view gets a null DataContext.
            DeviceInfoViewModel deviceInfobvm = null;
            #region 取得DeviceISummaryViewModel
            MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVm;
            if (mainVM.DevicesViewModel.DictionaryDeviceControl.ContainsKey(_serialnumber))
            {
                Dictionary<string, ViewModelBase> valuepair = mainVM.DevicesViewModel.DictionaryDeviceControl[_serialnumber];
                string str = "Category_Summary";
                // The per-device dictionary maps category keys to view models; the entry is used
                // only if it is a DeviceInfoViewModel, otherwise the as-cast yields null.
                if (valuepair.ContainsKey(str))
                {
                    deviceInfobvm = valuepair[str] as DeviceInfoViewModel;
                }
            }
            #endregion

            // Undoes the Collapsed set in SetDevicesOptionVisibility before the Summary page is
            // shown again.
            HideSummaryReLoad(Visibility.Visible);
            DeviceInfoView view =  new DeviceInfoView();
            view.DataContext = deviceInfobvm;
            mainVM.LoadControl = view;
        }

        /// <summary>
        /// 隐藏和显示summary里面的ReLoad命令
        /// </summary>
        public void HideSummaryReLoad(Visibility ReloadVisibility)
        {
            // Sets ButtonVisibility on every command of this device's Summary left-menu entry. The
            // entry is found by serial in DeviceViewModel.DictionaryLeftMenu and then by
            // MenuResKey Category_Summary. Nothing changes when the serial has no menu list or the
            // list is empty.
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                DeviceViewModel devicevm = DeviceViewModel.getInstence();
                if (devicevm != null)
                {
                    LeftMenuDetailViewModel menuViewModel = null;
                    if (devicevm.DictionaryLeftMenu.ContainsKey(_serialnumber))
                    {
                        ObservableCollection<LeftMenuDetailViewModel> _leftMenuDetailVMs = devicevm.DictionaryLeftMenu[_serialnumber];
                        if (_leftMenuDetailVMs != null && _leftMenuDetailVMs.Count > 0)
                        {
                            //获取是不是summary的LeftMenuDetailViewModel 
                            IEnumerable<LeftMenuDetailViewModel> leftDetailVMs = _leftMenuDetailVMs.Where(l => l.MenuResKey == LeftTreeNodesEnum.Category_Summary);
                            if (leftDetailVMs != null)
                            {
                                menuViewModel = leftDetailVMs.First();
                            }
                        }
                    }

                    if (menuViewModel != null)
                    {
                        var commands = menuViewModel.Commands;
                        foreach (var c in commands)
                        {
                            // Applies the same visibility to every command of the entry, not just
                            // a single reload button.
                            c.ButtonVisibility = ReloadVisibility;
                        }
                    }
                }
            }
           
        }

        /// <summary>
        /// 手机连接线 设置转码默认设置
        /// </summary>
        private void GetTransCodingConfig()
        {
            // Loads the transcoding plist into the view's radio buttons. Video maps to MPEG4, H264
            // or otherwise no conversion; size to auto or original; audio to AAC, MP or otherwise
            // no conversion; quality to high or otherwise low. Only the radio for the stored value
            // is set to true.
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this._serialnumber);
                if (ipod != null)
                {
                    // A new ConfigPlist is built from the device on each load and each save, so
                    // values come from the device's config, not from a cached copy.
                    ConfigPlist configPlist = new ConfigPlist(ipod);

                    //mpmg4 h264 none 按照mpeg 优化  按照h264 优化 无视频
                    if (configPlist.MediaFormat == MediaFormatEnum.MPEG4)
                    {
                        _settingvm.MpegRadio.IsChecked = true;
                    }
                    else if (configPlist.MediaFormat == MediaFormatEnum.H264)
                    {
                        _settingvm.H264Radio.IsChecked = true;
                    }
                    else
                    {
                        _settingvm.NoneConvertRadio.IsChecked = true;
                    }


                    if (configPlist.AutoSize)
                    {
                        _settingvm.AutoSizeRadio.IsChecked = true;
                    }
                    else
                    {
                        _settingvm.OriginalSizeRadio.IsChecked = true;
                    }


                    // Any audio format other than AAC or MP, including noAudiaConvert, lands on
                    // noneAudioRadio.
                    if (configPlist.AudioFormat == MediaFormatEnum.AAC)
                    {
                        _settingvm.AccRadio.IsChecked = true;
                    }
                    else if (configPlist.AudioFormat == MediaFormatEnum.MP)
                    {
                        _settingvm.Mp3Radio.IsChecked = true;
                    }
                    else
                    {
                        _settingvm.noneAudioRadio.IsChecked = true;
                    }

                    if (configPlist.Quality == QualityTypeEnum.HighQuality)
                    {
                        _settingvm.HighQualityRadio.IsChecked = true;
                    }
                    else
                    {
                        _settingvm.LowQualityRadio.IsChecked = true;
                    }
                }

            }
        }


        /// <summary>
        /// 手机连接线 设置回铃音默认设置
        /// </summary>
        private void GetRingTones()
        {
            // Copies the ringtone start time and length into the view model. Sec25 selects
            // TexttoneTime, Sec40 selects RingtoneTime and any other size selects
            // RingtoneRemainTime, with the other two set false.
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);

                if (ipod != null)
                {
                    RingtoneConfigPlist ringConfigPlist = new RingtoneConfigPlist(ipod);
                    this.StartTime = ringConfigPlist.StartSecond;
                    if (ringConfigPlist.ConvertSize == RingtoneSizeEnum.Sec25)
                    {
                        TexttoneTime = true;
                        RingtoneTime = false;
                        RingtoneRemainTime = false;
                    }
                    else if (ringConfigPlist.ConvertSize == RingtoneSizeEnum.Sec40)
                    {
                        TexttoneTime = false;
                        RingtoneTime = true;
                        RingtoneRemainTime = false;
                    }
                    else
                    {
                        TexttoneTime = false;
                        RingtoneTime = false;
                        RingtoneRemainTime = true;
                    }
                }

            }
        }

        /// <summary>
        /// 获取App的配置信息
        /// </summary>
        private void GetApp()
        {
            // Sets every app flag explicitly, so the field defaults are replaced whenever the
            // device is found. For example, AppExportToDeviceType DocumentsOnly leaves only
            // ExportDataToDeviceChecked true.
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
            if (ipod != null)
            {
                AppConfigPlist appConfigPlist = new AppConfigPlist(ipod);
                if (appConfigPlist.AppExportToiTunesType == ArchiveTypeEnum.ApplicationOnly)
                {
                    ExportAppToiTunesChecked = true;
                    ExportAllToiTunesChecked = false;
                }
                else
                {
                    ExportAppToiTunesChecked = false;
                    ExportAllToiTunesChecked = true;
                }


                if (appConfigPlist.AppExportToPCType == ArchiveTypeEnum.ApplicationOnly)
                {
                    ExportAppToPCChecked = true;
                    ExportAllToPCChecked = false;
                }
                else
                {
                    ExportAppToPCChecked = false;
                    ExportAllToPCChecked = true;
                }

                if (appConfigPlist.AppExportToDeviceType == ArchiveTypeEnum.ApplicationOnly)
                {
                    ExportAppToDeviceChecked = true;
                    ExportDataToDeviceChecked = false;
                    ExportAllToDeviceChecked = false;
                }
                else if (appConfigPlist.AppExportToDeviceType == ArchiveTypeEnum.DocumentsOnly)
                {
                    ExportAppToDeviceChecked = false;
                    ExportDataToDeviceChecked = true;
                    ExportAllToDeviceChecked = false;
                }
                else
                {
                    ExportAppToDeviceChecked = false;
                    ExportDataToDeviceChecked = false;
                    ExportAllToDeviceChecked = true;
                }

                // Each of the three import flags copies its plist value directly: true checks the
                // option and false clears it.
                if (appConfigPlist.IsAppImportJustData)
                {
                    ExistAppChecked = true;
                }
                else
                {
                    ExistAppChecked = false;
                }
                if (appConfigPlist.IsAppUpgrade)
                {
                    UpgradeAppChecked = true;
                }
                else
                {
                    UpgradeAppChecked = false;
                }
                if (appConfigPlist.IsAppDowngrade)
                {
                    DowngradeAppChecked = true;
                }
                else
                {
                    DowngradeAppChecked = false;
                }
            }
        }

        #region 设置配置信息
        /// <summary>
        /// 设置配置信息
        /// </summary>
        public void SetConfigInfo()
        {
            // Runs transcoding, then ringtone, then app. Each step builds its own plist object
            // from the device found by serial and calls CreateConfigFile on it.
            SetTransCodingConfig();
            SetRingToneConfig();
            SetAppConfig();
        }

        /// <summary>
        /// 设置转码信息
        /// </summary>
        private void SetTransCodingConfig()
        {
            // Starts from MPEG4, no auto size, AAC and high quality, then replaces each with the
            // first checked radio in its group. IsChecked is a nullable bool read through Value,
            // so every radio tested here must be plainly checked or unchecked.
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
                if (ipod != null)
                {
                    ConfigPlist configPlist = new ConfigPlist(ipod);

                    MediaFormatEnum videoType = MediaFormatEnum.MPEG4;
                    bool IsAutoSize = false;
                    MediaFormatEnum auidoType = MediaFormatEnum.AAC;
                    QualityTypeEnum qualityType = QualityTypeEnum.HighQuality;


                    // Radios are tested in order; if none of the three video radios is checked,
                    // the MPEG4 starting value is saved.
                    if (_settingvm.MpegRadio.IsChecked.Value)
                    {
                        videoType = MediaFormatEnum.MPEG4;
                    }
                    else if (_settingvm.H264Radio.IsChecked.Value)
                    {
                        videoType = MediaFormatEnum.H264;
                    }
                    else if (_settingvm.NoneConvertRadio.IsChecked.Value)
                    {
                        videoType = MediaFormatEnum.noMediaConvert;
                    }

                    // Auto size is saved only when its radio is checked; every other state,
                    // including OriginalSizeRadio checked, saves false.
                    if (_settingvm.AutoSizeRadio.IsChecked.Value)
                    {
                        IsAutoSize = true;
                    }
                    else
                    {
                        IsAutoSize = false;
                    }

                    if (_settingvm.AccRadio.IsChecked.Value)
                    {
                        auidoType = MediaFormatEnum.AAC;
                    }
                    else if (_settingvm.Mp3Radio.IsChecked.Value)
                    {
                        auidoType = MediaFormatEnum.MP;
                    }
                    else if (_settingvm.noneAudioRadio.IsChecked.Value)
                    {
                        auidoType = MediaFormatEnum.noAudiaConvert;
                    }


                    // If neither quality radio is checked, HighQuality is kept.
                    if (_settingvm.HighQualityRadio.IsChecked.Value)
                    {
                        qualityType = QualityTypeEnum.HighQuality;
                    }
                    else if (_settingvm.LowQualityRadio.IsChecked.Value)
                    {
                        qualityType = QualityTypeEnum.LowQuality;

                    }

                    // The four values are passed in the order video format, auto size, audio
                    // format, quality.
                    configPlist.CreateConfigFile(videoType, IsAutoSize, auidoType, qualityType);
                }
            }
        }

        /// <summary>
        /// 设置回铃音信息
        /// </summary>
        private void SetRingToneConfig()
        {
            IPod ipod = null;
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
                if (ipod != null)
                {
                    RingtoneConfigPlist ringConfigPlist = new RingtoneConfigPlist(ipod);

                    // The branches below always replace this value. For example, TexttoneTime
                    // false and RingtoneTime false with RingtoneRemainTime false still saves
                    // SecRest.
                    RingtoneSizeEnum toneSizeEnum = RingtoneSizeEnum.Sec40;
                    if (TexttoneTime)
                    {
                        toneSizeEnum = RingtoneSizeEnum.Sec25;
                    }
                    else if (RingtoneTime)
                    {
                        toneSizeEnum = RingtoneSizeEnum.Sec40;
                    }
                    else
                    {
                        toneSizeEnum = RingtoneSizeEnum.SecRest;
                    }

                    ringConfigPlist.CreateConfigFile(StartTime, toneSizeEnum,false);
                }

            }
        }

        /// <summary>
        /// 设置软件配置信息
        /// </summary>
        private void SetAppConfig()
        {
            // Writes the app plist from the bool properties. For iTunes and PC, an app-only flag
            // gives ApplicationOnly and its absence gives All. For the device,
            // ExportAppToDeviceChecked beats ExportDataToDeviceChecked (DocumentsOnly), and All is
            // used when neither is set.
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this._serialnumber);
            if (ipod != null)
            {
                AppConfigPlist appConfigPlist = new AppConfigPlist(ipod);

                IPhoneConnector.ArchiveTypeEnum appExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.All;
                IPhoneConnector.ArchiveTypeEnum appExportToPCType = IPhoneConnector.ArchiveTypeEnum.All;
                IPhoneConnector.ArchiveTypeEnum appExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.All;
                bool isAppImportJustData = true;
                bool isAppUpgrade = true;
                bool isAppDowngrade = false;



                if (this.ExportAppToiTunesChecked)
                {
                    appExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                }
                else
                {
                    appExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.All;
                }

                if (this.ExportAppToPCChecked)
                {
                    appExportToPCType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                }
                else
                {
                    appExportToPCType = IPhoneConnector.ArchiveTypeEnum.All;
                }

                // With both device flags true, ApplicationOnly is saved, because the app-only test
                // comes first.
                if (this.ExportAppToDeviceChecked)
                {
                    appExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                }
                else if (this.ExportDataToDeviceChecked)
                {
                    appExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                }
                else
                {
                    appExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.All;
                }

                if (this.ExistAppChecked)
                {
                    isAppImportJustData = true;
                }
                else
                {
                    isAppImportJustData = false;
                }

                if (this.UpgradeAppChecked)
                {
                    isAppUpgrade = true;
                }
                else
                {
                    isAppUpgrade = false;
                }

                if (this.DowngradeAppChecked)
                {
                    isAppDowngrade = true;
                }
                else
                {
                    isAppDowngrade = false;
                }



                // Arguments go in the order iTunes type, PC type, device type, import-just-data,
                // upgrade, downgrade.
                appConfigPlist.CreateConfigFile(appExportToiTunesType, appExportToPCType, appExportToDeviceType, isAppImportJustData, isAppUpgrade, isAppDowngrade);
            }
        }
        #endregion
    }
}
