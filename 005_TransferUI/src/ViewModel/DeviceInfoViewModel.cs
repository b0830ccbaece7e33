/*
 * Backs the information page for one connected device, found by serial number, and exposes its
 * name, model, color, battery, phone number, capacity and a storage usage bar as bindable
 * properties. The constructor resolves the device and puts the page into a loading state.
 * LoadDeviceInfo fills the basic fields on the caller's thread, then starts a worker that waits
 * for the device's music data (or reloads it on refresh) and marshals back to the UI dispatcher.
 * There StatisticsMusicSize sums track bytes per category into private totals, and LoadRectImage
 * turns those totals into display sizes and bar widths, so that order must hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarviVo.IPodDevice.FileSystems;
using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using GarviVo.Exceptions;
using iTunesDB = GarviVo.Parsers.iTunesDB;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// View model bound to the device information view. Nearly every setter passes its property's
    /// name as a string to OnPropertyChanged, so a renamed property must keep that string in step
    /// or its binding stops refreshing.
    /// </summary>
    public class DeviceInfoViewModel : ViewModelBase
    {
        #region Param


        /// <summary>
        /// Ipod对象
        /// </summary>
        private GarviVo.IPod ipod;

        /// <summary>
        /// 磁盘总大小
        /// </summary>
        private long DiskTotalCapacity;

        /// <summary>
        /// Byte totals per media category. StatisticsMusicSize writes the music, movie, books and
        /// ringtone totals, and LoadRectImage reads all nine to set the size texts, panel widths
        /// and bar widths. Nothing here resets them, so a total that StatisticsMusicSize skips
        /// keeps its earlier value.
        /// </summary>
        private long MusicTotalSize;
        private long MovieTotalSize;
        private long MusicVideoSize;
        private long PodCastSize;
        private long RingTonesSize;
        private long ITunesUSize;
        private long TvShowSize;
        private long AudioBookSize;
        private long BooksTotalSize;

        //返回到主页的tabviewModel模型
        TabHeaderViewModel _tabViewModel;

        /// <summary>
        /// 序列号
        /// </summary>
        string _serialnumber = "";

        #endregion

        #region Property


        /// <summary>
        /// 设备名称
        /// </summary>
        private string _deviceName;

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// 设备图片
        /// </summary>
        private string _deviceImg;

        /// <summary>
        /// Holds the resource value that LoadDeviceImage picks for the device family, or the
        /// default image resource when that family has none.
        /// </summary>
        public string DeviceImg
        {
            get { return _deviceImg; }
            set
            {
                _deviceImg = value;
                OnPropertyChanged("DeviceImg");
            }
        }


        /// <summary>
        /// 家族名称
        /// </summary>
        private string _familyName;

        /// <summary>
        /// Filled from DeviceInfo.DeviceType, while DeviceType below is filled from
        /// DeviceInfo.Family. The property names are crossed relative to their sources.
        /// </summary>
        public string FamilyName
        {
            get { return _familyName; }
            set
            {
                _familyName = value;
                OnPropertyChanged("FamilyName");
            }
        }

        /// <summary>
        /// 设备类型  例如iphone、ipad
        /// </summary>
        private string _deviceType;

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType
		{
			// Holds the Family text with underscores replaced by spaces, as set in
			// LoadDeviceBaseInfo.
			get { return _deviceType; }
			set { _deviceType = value;
			OnPropertyChanged("DeviceType");
			}
		}

        /// <summary>
        /// 设备颜色是否可见
        /// </summary>
        private Visibility _deviceColorVisible;

        /// <summary>
        /// LoadDeviceBaseInfo makes the color row visible only for iOS devices.
        /// </summary>
        public Visibility DeviceColorVisible
        {
            get { return _deviceColorVisible; }
            set
            {
                _deviceColorVisible = value;
                OnPropertyChanged("DeviceColorVisible");
            }
        }

        /// <summary>
        /// 设备颜色panel的margin
        /// </summary>
        private Thickness _deviceColorPanelMargin = new Thickness(0, 19, 0, 0);

        /// <summary>
        /// The top margin of 19 spaces the color row from the row above. For non-iOS devices
        /// LoadDeviceBaseInfo sets it to 0 while collapsing the row, so no gap remains.
        /// </summary>
        public Thickness DeviceColorPanelMargin
        {
            get { return _deviceColorPanelMargin; }
            set
            {
                _deviceColorPanelMargin = value;
                OnPropertyChanged("DeviceColorPanelMargin");
            }
        }

        /// <summary>
        /// 设备颜色
        /// </summary>
        private string _deviceColor;

        public string DeviceColor
        {
            get { return _deviceColor; }
            set
            {
                _deviceColor = value;
                OnPropertyChanged("DeviceColor");
            }
        }

        /// <summary>
        /// 电池图标是否可见
        /// </summary>
        private Visibility _batteryVisible;

        /// <summary>
        /// Visible only for iOS devices; the battery text is filled by LoadBattery.
        /// </summary>
        public Visibility BatteryVisible
        {
            get { return _batteryVisible; }
            set
            {
                _batteryVisible = value;
                OnPropertyChanged("BatteryVisible");
            }
        }

        /// <summary>
        /// 电池panelMargin
        /// </summary>
        private Thickness _batteryPanelMargin = new Thickness(0, 19, 0, 0);

        /// <summary>
        /// Same rule as the color row: a top margin of 19, cleared to 0 when the battery row is
        /// collapsed for non-iOS devices.
        /// </summary>
        public Thickness BatteryPanelMargin
        {
            get { return _batteryPanelMargin; }
            set
            {
                _batteryPanelMargin = value;
                OnPropertyChanged("BatteryPanelMargin");
            }
        }

        /// <summary>
        /// 电池
        /// </summary>
        private string _battery;

        /// <summary>
        /// Text such as "80%" or "Charging 80%" from LoadBattery, or "loading..." while a refresh
        /// runs.
        /// </summary>
        public string Battery
        {
            get { return _battery; }
            set
            {
                _battery = value;
                OnPropertyChanged("Battery");
            }
        }

        private string _serialNumber;

        /// <summary>
        /// The serial reported in the device info, shown on the page; lookups use _serialnumber
        /// instead.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        private string _version;

        /// <summary>
        /// Set once by LoadDeviceBaseInfo. Unlike most properties here, its setter raises no change
        /// notification, so the view only sees the value when it reads the property.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        /// <summary>
        /// 电话号码是否可见
        /// </summary>
        private Visibility _phoneNumberVisible;

        /// <summary>
        /// Visible only for iOS devices whose DeviceType is neither iPad nor iPod.
        /// </summary>
        public Visibility PhoneNumberVisible
        {
            get { return _phoneNumberVisible; }
            set
            {
                _phoneNumberVisible = value;
                OnPropertyChanged("PhoneNumberVisible");
            }
        }

        /// <summary>
        /// 电话号码panelMargin
        /// </summary>
        private Thickness _phoneNumberPanelMargin = new Thickness(0, 19, 0, 0);

        /// <summary>
        /// A top margin of 19 that LoadDeviceBaseInfo sets to 0 together with collapsing the row on
        /// non-iOS devices.
        /// </summary>
        public Thickness PhoneNumberPanelMargin
        {
            get { return _phoneNumberPanelMargin; }
            set
            {
                _phoneNumberPanelMargin = value;
                OnPropertyChanged("PhoneNumberPanelMargin");
            }
        }

        /// <summary>
        /// 电话号码
        /// </summary>
        private string _phoneNumber;

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged("PhoneNumber");
            }
        }

        /// <summary>
        /// wifi连接panel高度
        /// </summary>
        private double _wifiConnectionPanelHeight;

        public double WifiConnectionPanelHeight
        {
            get { return _wifiConnectionPanelHeight; }
            set {
                _wifiConnectionPanelHeight = value;
                OnPropertyChanged("WifiConnectionPanelHeight");
            }
        }

        /// <summary>
        /// wifiPanelMargin
        /// </summary>
        private Thickness _wifiConnectionPanelMargin = new Thickness(0, 19, 0, 0);
        public Thickness WifiConnectionPanelMargin
        {
            get { return _wifiConnectionPanelMargin; }
            set
            {
                _wifiConnectionPanelMargin = value;
                OnPropertyChanged("WifiConnectionPanelMargin");
            }
        }

        /// <summary>
        /// 无线连接
        /// </summary>
        private bool _wifiConnection;

        public bool WifiConnection
        {
            get { return _wifiConnection; }
            set
            {
                _wifiConnection = value;
                OnPropertyChanged("WifiConnection");
            }
        }

        /// <summary>
        /// 总容量
        /// </summary>
        private long _capacity;

        /// <summary>
        /// Total disk bytes. SetInitializedSize sets it to -1 to mean not yet known, and
        /// LoadCapacityInfo later copies the device value over it.
        /// </summary>
        public long Capacity
        {
            get { return _capacity; }
            set
            {
                _capacity = value;
                OnPropertyChanged("Capacity");
            }
        }

        /// <summary>
        /// 已使用
        /// </summary>
        private long _used;

        /// <summary>
        /// Derived as Capacity minus Free, so it is meaningful only after both are loaded; it reads
        /// -1 in the loading state.
        /// </summary>
        public long Used
        {
            get { return _used; }
            set
            {
                _used = value;
                OnPropertyChanged("Used");
            }
        }

        /// <summary>
        /// 可用空间
        /// </summary>
        private long _free;

        /// <summary>
        /// Bytes available on the data area as reported by the device; -1 while loading.
        /// </summary>
        public long Free
        {
            get { return _free; }
            set
            {
                _free = value;
                OnPropertyChanged("Free");
            }
        }

        /// <summary>
        /// 系统所占磁盘大小
        /// </summary>
        private long _systemSize;

        /// <summary>
        /// System bytes on iOS devices. LoadRectImage forces it to 0 for other devices, which also
        /// gives the system legend panel a width of 0.
        /// </summary>
        public long SystemSize
        {
            get { return _systemSize; }
            set
            {
                _systemSize = value;
                OnPropertyChanged("SystemSize");
            }
        }

        /// <summary>
        /// 音乐大小
        /// </summary>
        private long _musicCapacity;

        /// <summary>
        /// LoadRectImage writes _musicCapacity and the other category capacity fields directly, so
        /// these properties raise no change notification for those writes.
        /// </summary>
        public long MusicCapacity
        {
            get { return _musicCapacity; }
            set
            {
                _musicCapacity = value;
                OnPropertyChanged("MusicCapacity");
            }
        }

        /// <summary>
        /// 视频总大小
        /// </summary>
        private long _moveCapacity;

        public long MoveCapacity
        {
            get { return _moveCapacity; }
            set
            {
                _moveCapacity = value;
                OnPropertyChanged("MoveCapacity");
            }
        }

        /// <summary>
        /// 音乐视频大小
        /// </summary>
        private long _musicVideoCapacity;

        public long MusicVideoCapacity
        {
            get { return _musicVideoCapacity; }
            set
            {
                _musicVideoCapacity = value;
                OnPropertyChanged("MusicVideoCapacity");
            }
        }

        /// <summary>
        /// 播客大小
        /// </summary>
        private long _podCastCapacity;

        public long PodCastCapacity
        {
            get { return _podCastCapacity; }
            set
            {
                _podCastCapacity = value;
                OnPropertyChanged("PodCastCapacity");
            }
        }

        /// <summary>
        /// iTunesU大小
        /// </summary>
        private long _iTunesUCapacity;

        public long ITunesUCapacity
        {
            get { return _iTunesUCapacity; }
            set
            {
                _iTunesUCapacity = value;
                OnPropertyChanged("ITunesUCapacity");
            }
        }

        /// <summary>
        /// 电视节目大小
        /// </summary>
        private long _tvShowCapacity;

        public long TvShowCapacity
        {
            get { return _tvShowCapacity; }
            set
            {
                _tvShowCapacity = value;
                OnPropertyChanged("TvShowCapacity");
            }
        }

        /// <summary>
        /// 有声读物大小
        /// </summary>
        private long _audiobookCapacity;

        public long AudiobookCapacity
        {
            get { return _audiobookCapacity; }
            set
            {
                _audiobookCapacity = value;
                OnPropertyChanged("AudiobookCapacity");
            }
        }

        /// <summary>
        /// app 大小
        /// </summary>
        private long _applicationCapacity;

        public long ApplicationCapacity
        {
            get { return _applicationCapacity; }
            set
            {
                _applicationCapacity = value;
                OnPropertyChanged("ApplicationCapacity");
            }
        }

        /// <summary>
        /// iBook大小
        /// </summary>
        private long _iBookCapacity;

        public long IBookCapacity
        {
            get { return _iBookCapacity; }
            set
            {
                _iBookCapacity = value;
                OnPropertyChanged("IBookCapacity");
            }
        }

        /// <summary>
        /// 铃声视频大小
        /// </summary>
        private long _ringtoneCapacity;

        public long RingtoneCapacity
        {
            get { return _ringtoneCapacity; }
            set
            {
                _ringtoneCapacity = value;
                OnPropertyChanged("RingtoneCapacity");
            }
        }

        /// <summary>
        /// 音乐大小
        /// </summary>
        private long _audioSize;

        /// <summary>
        /// The display copy of the music byte total, set by LoadRectImage. A nonzero value gives
        /// the audio legend panel its width of 160.
        /// </summary>
        public long AudioSize
        {
            get { return _audioSize; }
            set
            {
                _audioSize = value;
                OnPropertyChanged("AudioSize");
            }
        }

        /// <summary>
        /// 视频大小
        /// </summary>
        private long _videoSize;

        public long VideoSize
        {
            get { return _videoSize; }
            set
            {
                _videoSize = value;
                OnPropertyChanged("VideoSize");
            }
        }

        /// <summary>
        /// 铃声文件大小
        /// </summary>
        private long _ringtoneSize;

        /// <summary>
        /// The display copy of the ringtone total. It is not part of the Others remainder in
        /// LoadRectImage.
        /// </summary>
        public long RingtoneSize
        {
            get { return _ringtoneSize; }
            set
            {
                _ringtoneSize = value;
                OnPropertyChanged("RingtoneSize");
            }
        }

        /// <summary>
        /// 所有电子书的总大小
        /// </summary>
        private long _booksSize;

        /// <summary>
        /// Podcasts plus audiobooks on iOS devices; LoadRectImage sets it to 0 for other devices.
        /// </summary>
        public long BooksSize
        {
            get { return _booksSize; }
            set
            {
                _booksSize = value;
                OnPropertyChanged("BooksSize");
            }
        }

        /// <summary>
        /// app使用空间
        /// </summary>
        private long _appsSize;

        /// <summary>
        /// MobileApplicationUsage on iOS devices and 0 otherwise. A value of 0 also clears the apps
        /// panel's right margin.
        /// </summary>
        public long AppsSize
        {
            get { return _appsSize; }
            set
            {
                _appsSize = value;
                OnPropertyChanged("AppsSize");
            }
        }

        /// <summary>
        /// 其他存储的空间
        /// </summary>
        private long _othersSize;

        /// <summary>
        /// The disk bytes left over after the listed categories and free space are taken away; see
        /// LoadRectImage for the formula. It can come out negative.
        /// </summary>
        public long OthersSize
        {
            get { return _othersSize; }
            set
            {
                _othersSize = value;
                OnPropertyChanged("OthersSize");
            }
        }


        /// <summary>
        /// Pixel width of the system segment in the usage bar, as a share of a 698-pixel area. The
        /// other bar widths below follow the same rule, and ClearRectWidth zeroes them all.
        /// </summary>
        private double _systemWidth;

        /// <summary>
        /// 系统区域宽度
        /// </summary>
        public double SystemWidth
        {
            get { return _systemWidth; }
            set
            {
                _systemWidth = value;
                OnPropertyChanged("SystemWidth");
            }
        }

        private double _ringtonesWidth;

        /// <summary>
        /// 铃声文件区域宽度
        /// </summary>
        public double RingtonesWidth
        {
            get { return _ringtonesWidth; }
            set
            {
                _ringtonesWidth = value;
                OnPropertyChanged("RingtonesWidth");
            }
        }

        private double _booksWidth;

        /// <summary>
        /// 电子图书区域宽度
        /// </summary>
        public double BooksWidth
        {
            get { return _booksWidth; }
            set
            {
                _booksWidth = value;
                OnPropertyChanged("BooksWidth");
            }
        }

        private double _appsWidth;

        /// <summary>
        /// 应用程序区域宽度
        /// </summary>
        public double AppsWidth
        {
            get { return _appsWidth; }
            set
            {
                _appsWidth = value;
                OnPropertyChanged("AppsWidth");
            }
        }

        private double _othersWidth;

        /// <summary>
        /// 其他文件区域宽度
        /// </summary>
        public double OthersWidth
        {
            get { return _othersWidth; }
            set
            {
                _othersWidth = value;
                OnPropertyChanged("OthersWidth");
            }
        }

        private double _musicWidth;

        /// <summary>
        /// 音乐区域宽度
        /// </summary>
        public double MusicWidth
        {
            get { return _musicWidth; }
            set
            {
                _musicWidth = value;
                OnPropertyChanged("MusicWidth");
            }
        }

        private double _movieWidth;

        /// <summary>
        /// 视频区域宽度
        /// </summary>
        public double MovieWidth
        {
            get { return _movieWidth; }
            set
            {
                _movieWidth = value;
                OnPropertyChanged("MovieWidth");
            }
        }

        private double _musicVideoWidth;

        /// <summary>
        /// 音乐视频区域宽度
        /// </summary>
        public double MusicVideoWith
        {
            get { return _musicVideoWidth; }
            set
            {
                _musicVideoWidth = value;
                OnPropertyChanged("MusicVideoWith");
            }
        }

        private double _podcastWidth;

        /// <summary>
        /// 播客区域宽度
        /// </summary>
        public double PodcastWidth
        {
            get { return _podcastWidth; }
            set
            {
                _podcastWidth = value;
                OnPropertyChanged("PodcastWidth");
            }
        }

        private double _iTunesUWidth;

        /// <summary>
        /// iTunesU区域宽度
        /// </summary>
        public double ITunesUWidth
        {
            get { return _iTunesUWidth; }
            set
            {
                _iTunesUWidth = value;
                OnPropertyChanged("ITunesUWidth");
            }
        }

        private double _tvShowWidth;

        /// <summary>
        /// TV区域宽度
        /// </summary>
        public double TvShowWidth
        {
            get { return _tvShowWidth; }
            set
            {
                _tvShowWidth = value;
                OnPropertyChanged("TvShowWidth");
            }
        }

        private double _audioBookWidth;

        /// <summary>
        /// 有声读物区域宽度
        /// </summary>
        public double AudioBookWidth
        {
            get { return _audioBookWidth; }
            set
            {
                _audioBookWidth = value;
                OnPropertyChanged("AudioBookWidth");
            }
        }

        /// <summary>
        /// Starts hidden. SetInitializedSize shows it, and the worker in LoadDeviceCapacityDetail
        /// hides it again as it makes SizePanel visible, so after either step only one of the two
        /// is shown.
        /// </summary>
        private Visibility _loadingPanel = Visibility.Hidden;

        /// <summary>
        /// 正在加载panel
        /// </summary>
        public Visibility LoadingPanel
        {
            get { return _loadingPanel; }
            set
            {
                _loadingPanel = value;
                OnPropertyChanged("LoadingPanel");
            }
        }

        /// <summary>
        /// The counterpart of LoadingPanel: hidden in the loading state and made visible once the
        /// worker has loaded the data.
        /// </summary>
        private Visibility _sizePanel;

        /// <summary>
        /// 大小panel
        /// </summary>
        public Visibility SizePanel
        {
            get { return _sizePanel; }
            set
            {
                _sizePanel = value;
                OnPropertyChanged("SizePanel");
            }
        }


        /// <summary>
        /// The version label resource formatted with "iOS" for iOS devices and with an empty string
        /// otherwise.
        /// </summary>
        private string _versionTitle = "";

        /// <summary>
        /// 版本标题
        /// </summary>
        public string VersionTitle
        {
            get { return _versionTitle; }
            set
            {
                _versionTitle = value;
                OnPropertyChanged("VersionTitle");
            }
        }

        /// <summary>
        /// Decided once in the constructor from the running program's type.
        /// </summary>
        private Visibility _preferencesVisibility = Visibility.Collapsed;

        /// <summary>
        /// 设备选项是否可见，border面板
        /// </summary>
        public Visibility PreferencesVisibility
        {
            get { return _preferencesVisibility; }
            set
            {
                _preferencesVisibility = value;
                OnPropertyChanged("PreferencesVisibility");
            }
        }

        /// <summary>
        /// Keeps a right gap of 7 after the books legend panel. LoadRectImage sets it to 0 for
        /// non-iOS devices, where the panel has no width.
        /// </summary>
        private Thickness _booksPanelMargin = new Thickness(0, 5, 7, 0);

        /// <summary>
        /// 电子书panel的边距
        /// </summary>
        public Thickness BooksPanelMargin
        {
            get { return _booksPanelMargin; }
            set
            {
                _booksPanelMargin = value;
                OnPropertyChanged("BooksPanelMargin");
            }
        }

        /// <summary>
        /// Keeps a right gap of 7 only while apps use space; otherwise LoadRectImage sets it to 0.
        /// </summary>
        private Thickness _appsPanelMargin = new Thickness(0, 5, 7, 0);

        /// <summary>
        /// app面板的边距
        /// </summary>
        public Thickness AppsPanelMargin
        {
            get { return _appsPanelMargin; }
            set
            {
                _appsPanelMargin = value;
                OnPropertyChanged("AppsPanelMargin");
            }
        }
        
        /// <summary>
        /// Legend panel width, set in LoadRectImage to 160 when the ringtone total is nonzero and
        /// to 0 otherwise. The other legend panel widths below follow the same 160-or-0 rule.
        /// </summary>
        private double _ringtonePanelWidth;

        /// <summary>
        /// 铃声宽度
        /// </summary>
        public double RingtonePanelWidth
        {
            get { return _ringtonePanelWidth; }
            set
            {
                _ringtonePanelWidth = value;
                OnPropertyChanged("RingtonePanelWidth");
            }
        }

        private double _booksPanelWidth;

        /// <summary>
        /// 电子图书面板宽度
        /// </summary>
        public double BooksPanelWidth
        {
            get { return _booksPanelWidth; }
            set {
                _booksPanelWidth = value;
                OnPropertyChanged("BooksPanelWidth");
            }
        }

        private double _appsPanelWidth;

        /// <summary>
        /// app面板宽度
        /// </summary>
        public double AppsPanelWidth
        {
            get { return _appsPanelWidth; }
            set
            {
                _appsPanelWidth = value;
                OnPropertyChanged("AppsPanelWidth");
            }
        }

        private double _systemPanelWidth;

        /// <summary>
        /// 系统面板宽度
        /// </summary>
        public double SystemPanelWidth
        {
            get { return _systemPanelWidth; }
            set
            {
                _systemPanelWidth = value;
                OnPropertyChanged("SystemPanelWidth");
            }
        }

        private double _audioPanelWidth;

        /// <summary>
        /// 音乐面板宽度
        /// </summary>
        public double AudioPanelWidth
        {
            get { return _audioPanelWidth; }
            set {
                _audioPanelWidth = value;
                OnPropertyChanged("AudioPanelWidth");
            }
        }

        private double _videoPanelWidth;

        /// <summary>
        /// 视频面板宽度
        /// </summary>
        public double VideoPanelWidth
        {
            get { return _videoPanelWidth; }
            set
            {
                _videoPanelWidth = value;
                OnPropertyChanged("VideoPanelWidth");
            }
        }

        private double _othersPanelWidth;

        /// <summary>
        /// 其他面板宽度
        /// </summary>
        public double OthersPanelWidth
        {
            get { return _othersPanelWidth; }
            set
            {
                _othersPanelWidth = value;
                OnPropertyChanged("OthersPanelWidth");
            }
        }

        private double _musicVideoPanelWidth;

        /// <summary>
        /// 音乐视频宽度
        /// </summary>
        public double MusicVideoPanelWidth
        {
            get { return _musicVideoPanelWidth; }
            set
            {
                _musicVideoPanelWidth = value;
                OnPropertyChanged("MusicVideoPanelWidth");
            }
        }

        private double _podCastPanelWidth;

        /// <summary>
        /// ipodCast宽度
        /// </summary>
        public double PodCastPanelWidth
        {
            get { return _podCastPanelWidth; }
            set
            {
                _podCastPanelWidth = value;
                OnPropertyChanged("PodCastPanelWidth");
            }
        }

        private double _iTunesUPanelWidth;

        /// <summary>
        /// ITunesU宽度
        /// </summary>
        public double ITunesUPanelWidth
        {
            get { return _iTunesUPanelWidth; }
            set {
                _iTunesUPanelWidth = value;
                OnPropertyChanged("ITunesUPanelWidth");
            }
        }

        private double _tvShowPanelWidth;

        /// <summary>
        /// tv电视宽度
        /// </summary>
        public double TvShowPanelWidth
        {
            get { return _tvShowPanelWidth; }
            set {
                _tvShowPanelWidth = value;
                OnPropertyChanged("TvShowPanelWidth");
            }
        }

        private double _audioBookPanelWidth;

        /// <summary>
        /// 有声书面板宽度
        /// </summary>
        public double AudioBookPanelWidth
        {
            get { return _audioBookPanelWidth; }
            set {
                _audioBookPanelWidth = value;
                OnPropertyChanged("AudioBookPanelWidth");
            }
        }

        /// <summary>
        /// Shown at the start of a refresh and hidden by LoadRectImage just before the bar widths
        /// are set.
        /// </summary>
        private Visibility _isProgressShowLoadTips;

        public Visibility IsProgressShowLoadTips
        {
            get { return _isProgressShowLoadTips; }
            set
            {
                _isProgressShowLoadTips = value;
                OnPropertyChanged("IsProgressShowLoadTips");
            }
        }

        /// <summary>
        /// 设置命令
        /// </summary>
        private System.Windows.Input.ICommand _settingCommand;

        /// <summary>
        /// The getter builds a new RelayCommand on every read, and each command opens the settings
        /// page. A value passed to the setter is only stored in the field.
        /// </summary>
        public System.Windows.Input.ICommand SettingCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    SettingTransInfo();
                }
                    );
            }
            set
            {
                _settingCommand = value;
            }
        }


        private System.Windows.Input.ICommand _ejectDeviceCommand;

        /// <summary>
        /// Likewise a fresh command on every read, running EjectDeviceConnection.
        /// </summary>
        public System.Windows.Input.ICommand EjectDeviceCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    EjectDeviceConnection();
                });
            }
            set
            {
                _ejectDeviceCommand = value; 
                OnPropertyChanged("EjectDeviceCommand");
            }
        }



        #endregion

        #region Constructor
        /// <summary>
        /// 设备信息模型构造函数
        /// </summary>
        /// <param name="Serialnumber">序列号</param>
        public DeviceInfoViewModel(string Serialnumber, TabHeaderViewModel tabViewModel)
        {
            // The program type decides whether the preferences border shows: only the
            // TransferPicker type hides it.
            ToolsHelper.RegisterInfo.SoftwareInfo si = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            if (si.ProgramBaseInfo.AppType != ProgramType.TransferPicker)
            {
                PreferencesVisibility = Visibility.Visible;
            }
            else
            {
                PreferencesVisibility = Visibility.Collapsed;
            }
            // With an empty serial nothing else is set up: ipod stays null and the page never
            // enters its loading state.
            if (!string.IsNullOrEmpty(Serialnumber))
            {
                _serialnumber = Serialnumber;
                // The device is looked up in the shared manager by serial. The result may be null,
                // which LoadDeviceInfo checks before using it.
                ipod = GarviVo.CPod.CIPodManager.getInstence().GetCIPodByKey(Serialnumber);
                _tabViewModel = tabViewModel;
                // Puts the page into its loading state (capacities -1, loading panel shown) until
                // LoadDeviceCapacityDetail finishes.
                SetInitializedSize();
            }
        }

        #endregion

        #region Command

        /// <summary>
        /// 断开设备的连接
        /// </summary>
        private void EjectDeviceConnection()
        {
            // Asks for confirmation with a modal tip centered on the main window; nothing happens
            // unless the user confirms.
            TipWindow tipWindow = new TipWindow(TipType.Tip, LanguageResManager.GetResourceValue("DeviceInfo_EjectDeviceTipMsg"));
            tipWindow.Owner = Application.Current.MainWindow;
            tipWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            tipWindow.ShowDialog();
            if (tipWindow.IsConfirmed)
            {
                // Without a serial there is no device key to hand on, so after the dialog the
                // method just returns.
                if (string.IsNullOrEmpty(_serialnumber))
                {
                    return;
                }
                //无线连接推出连接
                MainViewManager manager = MainViewManager.getInstence();
                // Disconnection is handed to the main window view model by serial, and skipped
                // when that view model does not exist yet.
                if (manager.MainWindowVm != null)
                {
                    manager.MainWindowVm.DisconnetionDevice(_serialnumber);
                }
            }
        }

        /// <summary>
        /// 加载设备相关信息
        /// </summary>
        public void LoadDeviceInfo()
        {
            // The first three loads run synchronously on the caller's thread and read DeviceInfo
            // directly. The last one starts a worker thread, so this method returns before track
            // sizes and bar widths are known.
            if (ipod != null)
            {
                LoadDeviceImage();
                LoadDeviceBaseInfo();
                LoadCapacityInfo();
                // Passing false makes the worker wait for the music database instead of reloading
                // it. The null sender means there is no message window to close.
                LoadDeviceCapacityDetail(false, null);
            }
        }

        /// <summary>
        /// 刷新设备的信息
        /// </summary>
        public void RefreshDeviceInfo()
        {
            // Shows a modal loading window whose model has IsRefreshDate set and raises
            // RefreshEvent. The handler below reloads the data and closes that window when done,
            // and ShowDialog blocks this call until the window closes.
            MessageView view = new MessageView();
            view.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
            string MsgTitle = LanguageResManager.GetResourceValue("MSG_Loading");
            MessageViewModel messageviewmodel = new MessageViewModel(MsgTitle);
            messageviewmodel.IsRefreshDate = true;
            // The handler must be attached before ShowDialog, because the dialog blocks this
            // thread from the moment it opens.
            messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            view.DataContext = messageviewmodel;
            view.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
            view.ShowDialog();
        }

        /// <summary>
        /// Resets the page to its loading state first, so stale bar widths and battery text are not
        /// shown during the reload. It then passes the message model on as sender so the worker can
        /// close its window.
        /// </summary>
        private void messageviewmodel_RefreshEvent(object sender)
        {
            #region 初始化解析状态
            SetInitializedSize();
            ClearRectWidth();
            Battery = "loading...";
            IsProgressShowLoadTips = Visibility.Visible;
            #endregion
            LoadDeviceCapacityDetail(true, sender);
        }

        #endregion

        #region UI Method


        /// <summary>
        /// 加载设备详细容量信息
        /// </summary>
        public void LoadDeviceCapacityDetail(bool IsReLoad, object sender)
        {
            // Device work runs on a new thread so the UI stays responsive. Every property update
            // and dialog goes through Dispatcher.Invoke, which blocks the worker until the UI
            // thread has run it.
            System.Threading.Thread th = new System.Threading.Thread(() =>
            {
                //如果刷新
                if (IsReLoad)
                {
                    //IPod对象开始同步
                    try
                    {

                        // Refresh path: reloads the device info, then the music. If the first call
                        // throws a library exception, the second is skipped and an error tip is
                        // shown.
                        ipod.RefreshDeviceInfo();
                        ipod.RefreshMusic();
                    }
                    catch (BaseCalrivioTransLibException ex)
                    {
                        // The tip is shown modally through Invoke, so the worker waits for the
                        // user to close it before calling EndSync and updating the page.
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            string Msg = string.Format(LanguageResManager.GetResourceValue(ex.MessageId), ex.MsgParas);
                            TipWindow tipWindow = new TipWindow(TipType.error, Msg);
                            tipWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                            tipWindow.ShowDialog();
                        }));
                    }
                }
                else
                {

                    try
                    {
                        // First load: waits until the music database is ready. A library exception
                        // here is shown as a plain tip rather than an error.
                        ipod.WaitForMusicDBReady();
                    }
                    catch (BaseCalrivioTransLibException ex)
                    {

                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            string Msg = string.Format(LanguageResManager.GetResourceValue(ex.MessageId), ex.MsgParas);
                            TipWindow tipWindow = new TipWindow(TipType.Tip, Msg);
                            tipWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                            tipWindow.ShowDialog();
                        }));
                    }
                }

                //IPod对象终止同步
                ipod.EndSync();

                // This UI update runs after EndSync on both paths, even when a handled library
                // exception cut loading short, so the page still leaves its loading state with
                // whatever data the device has.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    
                    SizePanel = Visibility.Visible;
                    LoadingPanel = Visibility.Hidden;
                    // Order matters here: capacities are reloaded first, StatisticsMusicSize then
                    // fills the byte totals, and LoadRectImage turns those totals into sizes and
                    // widths.
                    LoadCapacityInfo();
                    LoadBattery();
                    //统计均衡歌曲大小
                    StatisticsMusicSize();
                    //加载图像显示
                    LoadRectImage();

                    // Only a refresh passes a MessageViewModel. Closing its window here ends the
                    // modal dialog opened by RefreshDeviceInfo.
                    if (sender != null
                        && sender is MessageViewModel)
                    {
                        MessageViewModel model = sender as MessageViewModel;
                        if (model.MessageViewObject != null)
                        {
                            model.MessageViewObject.Close();
                        }
                    }
                }));
            });
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // it finishes.
            th.Start();
        }

        /// <summary>
        /// 设置初始状态
        /// </summary>
        private void SetInitializedSize()
        {
            // -1 marks the capacities as not yet known until LoadCapacityInfo writes the device
            // values.
            Capacity = -1;
            Free = -1;
            Used = -1;
            SizePanel = Visibility.Hidden;
            LoadingPanel = Visibility.Visible;
            #region 设置panel宽度为0
            // Legend panel widths go to 0 so no legend entry shows until LoadRectImage sets 160
            // for each nonzero category.
            SystemPanelWidth = 0;
            AudioPanelWidth = 0;
            VideoPanelWidth = 0;
            BooksPanelWidth = 0;
            AppsPanelWidth = 0;
            OthersPanelWidth = 0;
            MusicVideoPanelWidth = 0;
            PodCastPanelWidth = 0;
            ITunesUPanelWidth = 0;
            TvShowPanelWidth = 0;
            AudioBookPanelWidth = 0;
            #endregion
        }

        /// <summary>
        /// 清除宽度
        /// </summary>
        private void ClearRectWidth()
        {
            //将设置宽度值为0
            SystemWidth = 0;
            // Called at the start of a refresh, so the usage bar shows empty while the data
            // reloads.
            MusicWidth = 0;
            MovieWidth = 0;
            RingtonesWidth = 0;
            BooksWidth = 0;
            AppsWidth = 0;
            OthersWidth = 0;
            MusicVideoWith = 0;
            PodcastWidth = 0;
            ITunesUWidth = 0;
            TvShowWidth = 0;
            AudioBookWidth = 0;
        }

        /// <summary>
        /// 加载设备图片
        /// </summary>
        private void LoadDeviceImage()
        {
            // Builds the resource key from the device family: a Family value named X looks up
            // Image_X. A missing or empty resource falls back to Image_default.
            string tag = string.Format("Image_{0}", ipod.DeviceInfo.Family.ToString());
            string value = LanguageResManager.GetResourceValue(tag);
            if (!String.IsNullOrEmpty(value))
            {
                DeviceImg = value;
            }
            else
            {
                DeviceImg = LanguageResManager.GetResourceValue("Image_default");
            }
        }

        /// <summary>
        /// 加载设备的基本信息
        /// </summary>
        private void LoadDeviceBaseInfo()
        {
            // Fills the name, model and serial, then branches on IsIosDevice. iOS devices also get
            // their color, phone number and battery; other devices have those rows collapsed and
            // their margins cleared.
            DeviceName = ipod.DeviceInfo.DeviceName;//设备名称
            FamilyName = ipod.DeviceInfo.DeviceType.ToString();//家族类型
            SerialNumber = ipod.DeviceInfo.SerialNumber;
            string devceType = ipod.DeviceInfo.Family.ToString();
            // Underscores in the family text become spaces for display, so a value written
            // iPod_touch shows as iPod touch.
            if (!String.IsNullOrEmpty(devceType))
            {
                devceType = devceType.Replace("_", " ");
            }
            DeviceType = devceType;
            // The version label resource is a format string; its placeholder gets "iOS" for iOS
            // devices and an empty string for others.
            string statictag = LanguageResManager.GetResourceValue("DeviceInfo_Text_Version");
            if (ipod.DeviceInfo.IsIosDevice)
            {
                VersionTitle = string.Format(statictag, "iOS");
            }
            else
            {
                VersionTitle = string.Format(statictag, "");
            }
            Version = ipod.DeviceInfo.Version;

            if (ipod.DeviceInfo.IsIosDevice)
            {
                string deviceColor = ipod.DeviceInfo.DeviceColor;
                // A color the device does not report falls back to a default color resource,
                // because the Substring below needs at least one character.
                if (String.IsNullOrEmpty(deviceColor))
                {
                    deviceColor = LanguageResManager.GetResourceValue("DeviceInfo_DeviceDefualtColor");
                }
                // The first letter is capitalized unless it is i or I: "black" becomes "Black",
                // while a color starting with i keeps its case.
                string firstWord = deviceColor.Substring(0, 1);
                if (firstWord.ToLower() != "i")
                {
                    firstWord = firstWord.ToUpper();
                    deviceColor = deviceColor.Remove(0, 1);
                    deviceColor = firstWord + deviceColor;
                }
                DeviceColor = deviceColor;
                PhoneNumber = ipod.DeviceInfo.PhoneNumber;
                DeviceColorVisible = Visibility.Visible;
                BatteryVisible = Visibility.Visible;
                // The battery is loaded here only for iOS devices. The worker in
                // LoadDeviceCapacityDetail loads it again after its sync.
                LoadBattery();

                // The phone number row is hidden for the iPad and iPod types and shown for every
                // other iOS type.
                if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad
                    || ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPod)
                {
                    PhoneNumberVisible = Visibility.Collapsed;
                }
                else
                {
                    PhoneNumberVisible = Visibility.Visible;
                }
            }
            else
            {
                DeviceColorVisible = Visibility.Collapsed;
                BatteryVisible = Visibility.Collapsed;
                PhoneNumberVisible = Visibility.Collapsed;
                // Zero margins let the collapsed rows take no space; otherwise each row would
                // still carry its top margin of 19.
                DeviceColorPanelMargin = new Thickness(0);
                BatteryPanelMargin = new Thickness(0);
                PhoneNumberPanelMargin = new Thickness(0);
            }
        }

        /// <summary>
        /// 加载电池状态
        /// </summary>
        private void LoadBattery()
        {
            int capacity = (int)ipod.DeviceInfo.CurrentCapacity;
            // The text is the current capacity plus a percent sign, with "Charging " in front
            // while the battery charges: a value of 80 gives "80%" or "Charging 80%".
            if (ipod.DeviceInfo.BarreyCharging)
            {
                Battery = "Charging " + ipod.DeviceInfo.CurrentCapacity + "%";
            }
            else
            {
                Battery = ipod.DeviceInfo.CurrentCapacity + "%";
            }
        }

        /// <summary>
        /// 加载设备的容量信息
        /// </summary>
        private void LoadCapacityInfo()
        {
            // Used is derived, not read: a total of 64,000,000,000 bytes with 15,000,000,000
            // available gives 49,000,000,000 used. The total is also kept in DiskTotalCapacity for
            // the ratios in LoadRectImage.
            DiskTotalCapacity = ipod.DeviceInfo.TotalDiskCapacity;
            Capacity = DiskTotalCapacity;
            Free = ipod.DeviceInfo.TotalDataAvailable;
            Used = Capacity - Free;
        }

        /// <summary>
        /// 统计音乐、视频大小
        /// </summary>
        private void StatisticsMusicSize()
        {
            // Runs only when the track list exists; otherwise every total keeps its previous
            // value.
            if (ipod.Tracks != null)
            {
                // ToList copies the bound list, so purchased tracks can be added for counting
                // without changing the device's own track collection. Only tracks whose
                // FileIsExist is true count toward any total below.
                List<iTunesDB.Track> tracks = ipod.Tracks.BindingList.ToList();
                if (ipod.Purchase != null
                    && ipod.Purchase.PurchasesTracks != null
                    && ipod.Purchase.PurchasesTracks.Count() > 0)
                {
                    // Purchased tracks join the same list, so every filter below counts them too.
                    // The music filter excludes only podcasts, audiobooks and videos, so ringtone
                    // tracks also add to the music total.
                    foreach (var item in ipod.Purchase.PurchasesTracks)
                    {
                        tracks.Add(item);
                    }
                }
                //声音容量
                MusicTotalSize = tracks.Where(me => (me.MediaType != iTunesDB.MediaType.Podcast)
                    && (me.MediaType != iTunesDB.MediaType.Audiobook)
                    && (me.IsVideo == false) && me.FileIsExist).Sum(p => p.FileSize.ByteCount);
                //视频容量
                MovieTotalSize = tracks.Where(me => me.IsVideo && me.FileIsExist).Sum(p => p.FileSize.ByteCount);

                // Only iOS devices get a books total (podcasts plus audiobooks) and a ringtone
                // total. On other devices both keep whatever value they had before.
                if (ipod.DeviceInfo.IsIosDevice)
                {
                    //电子书
                    BooksTotalSize = tracks.Where(me => ((me.MediaType == iTunesDB.MediaType.Podcast)
                        || (me.MediaType == iTunesDB.MediaType.Audiobook)) && me.FileIsExist).Sum(p => p.FileSize.ByteCount);
                    //铃声
                    RingTonesSize = tracks.Where(me => (me.MediaType == iTunesDB.MediaType.Ringtone) && me.FileIsExist).Sum(r => r.FileSize.ByteCount);
                }
            }
        }

        /// <summary>
        /// 设置图形的宽度
        /// </summary>
        private void LoadRectImage()
        {
            // Copies the byte totals into display properties, decides which legend panels show,
            // and sizes each bar segment as its share of the disk times 698 pixels. Any exception
            // inside is caught, leaving the properties as they were set up to that point.
            try
            {

                //系统空间大小
                long SystemSpaceSize = ipod.DeviceInfo.TotalSystemCapacity;
                //应用程序大小
                long AppsBackupSize = 0;

                #region 设置空间大小，可用空间

                //可用空间
                long FreeSize = ipod.DeviceInfo.TotalDataAvailable;

                //系统大小
                SystemSize = SystemSpaceSize;
                // The display sizes take the totals computed by StatisticsMusicSize; the
                // device-specific branch below may change some of them.
                AudioSize = MusicTotalSize;
                VideoSize = MovieTotalSize;
                RingtoneSize = RingTonesSize;

                BooksSize = BooksTotalSize;
                

                // These writes go to the backing fields, so MusicCapacity and the other category
                // capacities raise no change notification here.
                _musicCapacity = MusicTotalSize;//音乐方块，大小
                _moveCapacity = MovieTotalSize;//视频方块，大小

                _musicVideoCapacity = MusicVideoSize;
                _podCastCapacity = PodCastSize;
                _ringtoneCapacity = RingTonesSize;
                _iTunesUCapacity = ITunesUSize;
                _tvShowCapacity = TvShowSize;

                _audiobookCapacity = AudioBookSize;
                _iBookCapacity = BooksTotalSize;
                #endregion

                #region 设置panel宽度
                if (ipod.DeviceInfo.IsIosDevice)
                {
                    // On iOS devices app usage comes from the device, and Others is the remainder.
                    // For example, 64e9 total − 8e9 system − 20e9 apps − 12e9 music − 5e9 movies −
                    // 1e9 books − 15e9 free = 3e9. Ringtone bytes are not subtracted.
                    AppsBackupSize = ipod.DeviceInfo.MobileApplicationUsage;
                    OthersSize = DiskTotalCapacity  - SystemSpaceSize - AppsBackupSize - MusicTotalSize - MovieTotalSize - BooksTotalSize - FreeSize;
                    AppsSize = AppsBackupSize;

                    BooksPanelMargin = new Thickness(0, 5, 7, 0);
                    // The apps legend panel keeps its right gap of 7 only when apps use space.
                    if (AppsSize > 0)
                    {
                        AppsPanelMargin = new Thickness(0, 5, 7, 0);
                    }
                    else
                    {
                        AppsPanelMargin = new Thickness(0);
                    }
                }
                else
                {
                    // On other devices Others subtracts system, music, movie and free space. The
                    // system, books and apps display sizes are then set to 0, which gives their
                    // legend panels a width of 0.
                    OthersSize = DiskTotalCapacity - SystemSpaceSize - MusicTotalSize - MovieTotalSize - FreeSize;

                    SystemSize = 0;
                    BooksSize = 0;
                    AppsSize = 0;
                    BooksPanelMargin = new Thickness(0);
                    AppsPanelMargin = new Thickness(0);
                }

                // Each legend panel is 160 wide when its size is nonzero and 0 otherwise; a
                // negative size still counts as nonzero.
                SystemPanelWidth = SystemSize == 0 ? 0 : 160;
                AppsPanelWidth = AppsSize == 0 ? 0 : 160;
                AudioPanelWidth = AudioSize == 0 ? 0 : 160;
                VideoPanelWidth = VideoSize == 0 ? 0 : 160;
                RingtonePanelWidth = RingtoneSize == 0 ? 0 : 160; ;
                BooksPanelWidth = BooksSize == 0 ? 0 : 160;
                OthersPanelWidth = OthersSize == 0 ? 0 : 160;
                MusicVideoPanelWidth = MusicVideoSize == 0 ? 0 : 160;
                PodCastPanelWidth = PodCastSize == 0 ? 0 : 160;
                ITunesUPanelWidth = ITunesUSize == 0 ? 0 : 160;
                TvShowPanelWidth = TvShowSize == 0 ? 0 : 160;
                AudioBookPanelWidth = AudioBookSize == 0 ? 0 : 160;
                #endregion

                #region 计算宽度
                //计算比率
                double SystemRect = Math.Round(((double)SystemSpaceSize / (double)DiskTotalCapacity), 4);
                // Each share is the category size divided by the disk total, rounded to 4
                // decimals: 12e9 of 64e9 gives 0.1875. The system and apps shares use the raw
                // device values, so on non-iOS devices the system segment gets a width even though
                // SystemSize was set to 0.
                double AppsRect = Math.Round(((double)AppsBackupSize / (double)DiskTotalCapacity), 4);
                double MusicRect = Math.Round(((double)MusicTotalSize / (double)DiskTotalCapacity), 4);
                double MovieRect = Math.Round(((double)MovieTotalSize / (double)DiskTotalCapacity), 4);
                double RingtoneRect = Math.Round(((double)RingTonesSize / (double)DiskTotalCapacity), 4);
                double BooksRect = Math.Round(((double)BooksTotalSize / (double)DiskTotalCapacity), 4);
                double FreeRect = Math.Round(((double)FreeSize / (double)DiskTotalCapacity), 4);
                double OthersRect = Math.Round(((double)OthersSize / (double)DiskTotalCapacity), 4);
                double MusicVideoRect = Math.Round(((double)MusicVideoSize / (double)DiskTotalCapacity), 4);
                double PodCastRect = Math.Round(((double)PodCastSize / (double)DiskTotalCapacity), 4);
                double ITunesURect = Math.Round(((double)ITunesUSize / (double)DiskTotalCapacity), 4);
                double TvShowRect = Math.Round(((double)TvShowSize / (double)DiskTotalCapacity), 4);
                double AudioBookRect = Math.Round(((double)AudioBookSize / (double)DiskTotalCapacity), 4);

                // The load tip is hidden just before the bar widths are assigned.
                IsProgressShowLoadTips = Visibility.Hidden;
                //计算一下宽度,可视区域是698
                double DeviceInfoMemoryWidth = 698;

                // 698 × 0.1875 gives 130.875 pixels for that segment; ConvertsWidth then lifts
                // very small nonzero segments to a minimum width.
                SystemWidth = ConvertsWidth(DeviceInfoMemoryWidth * SystemRect);
                MusicWidth = ConvertsWidth(DeviceInfoMemoryWidth * MusicRect);
                MovieWidth = ConvertsWidth(DeviceInfoMemoryWidth * MovieRect);
                RingtonesWidth = ConvertsWidth(DeviceInfoMemoryWidth * RingtoneRect);
                BooksWidth = ConvertsWidth(DeviceInfoMemoryWidth * BooksRect);
                AppsWidth = ConvertsWidth(DeviceInfoMemoryWidth * AppsRect);
                OthersWidth = ConvertsWidth(DeviceInfoMemoryWidth * OthersRect);
                MusicVideoWith = ConvertsWidth(DeviceInfoMemoryWidth * MusicVideoRect);
                PodcastWidth = ConvertsWidth(DeviceInfoMemoryWidth * PodCastRect);
                ITunesUWidth = ConvertsWidth(DeviceInfoMemoryWidth * ITunesURect);
                TvShowWidth = ConvertsWidth(DeviceInfoMemoryWidth * TvShowRect);
                AudioBookWidth = ConvertsWidth(DeviceInfoMemoryWidth * AudioBookRect);
            }
            #endregion
            catch (Exception ex)
            { 
            
            }
        }

        /// <summary>
        /// 转换宽度
        /// </summary>
        /// <param name="RectWidth"></param>
        /// <returns></returns>
        private double ConvertsWidth(double RectWidth)
        {
            // Lifts widths strictly between 0 and 5 up to 5 so small categories stay visible: a
            // share of 0.003 gives 2.094 pixels and becomes 5. Zero and negative widths pass
            // through unchanged.
            if (RectWidth > 0 && RectWidth < 5)
            {
                return 5;
            }
            else
            {
                return RectWidth;
            }
        }

        /// <summary>
        /// 交换传输选项
        /// </summary>
        private void SettingTransInfo()
        {
            // Opens the settings page for this device, reusing a cached settings view model when
            // one exists.
            SettingViewModel settingViewModel = null;
            MainWindowViewModel MainwindowModel = TransferUI.Utilities.MainViewManager.getInstence().MainWindowVm;
            // The main window keeps, per serial, a dictionary of that device's view models. If
            // this serial has no entry, nothing happens.
            if (MainwindowModel.DevicesViewModel.DictionaryDeviceControl.ContainsKey(_serialnumber))
            {
                Dictionary<string, ViewModelBase> controlviewmodel = MainwindowModel.DevicesViewModel.DictionaryDeviceControl[_serialnumber];
                if (controlviewmodel.ContainsKey("setting"))
                {
                    // Cached path: updates which device options are visible, then shows the view
                    // kept in the view model's _settingvm field.
                    settingViewModel = controlviewmodel["setting"] as SettingViewModel;
                    settingViewModel.SetDevicesOptionVisibility();
                    MainwindowModel.LoadControl = settingViewModel._settingvm;
                }
                else
                {
                    // First visit: creates the view and its model and caches the model under
                    // "setting" so later calls reuse it. It then binds the model to the view and
                    // shows the view.
                    View.SettingView view = new View.SettingView();
                    settingViewModel = new SettingViewModel(_serialnumber, view);
                    controlviewmodel.Add("setting", settingViewModel);
                    view.DataContext = settingViewModel;
                    MainwindowModel.LoadControl = view;
                }
            }
        }

        #endregion

    }
}
