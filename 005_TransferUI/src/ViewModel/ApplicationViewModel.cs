/*
 * View model for one connected device's application list. The constructor looks up the device by
 * its identity key, loads its backup and export settings, and synchronously builds
 * ApplicationCollection from the parsed and verified app entries. The filled rows are marshalled
 * onto the UI thread, each with its icon. The full entry list is kept in AppEntryList. Search and
 * refresh both clear the bound collection and then rebuild it from that list or from a fresh parse
 * through the same LoadAppData path. Import, export, delete, iTunes and to-device actions are not
 * handled here; they are forwarded to the left-menu detail object for this device's Applications
 * category.
 */
using GarviVo.Applications;
using GarviVo.CPod;
using GarviVo.ConfigerPlists;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Windows.Input;
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View;

namespace TransferUI.ViewModel
{
    public class AppTempEntity
    {
        /// <summary>
        /// 应用程序详情
        /// </summary>
        public ApplicationDetailViewModel AppDetailItem { get; set; }

        /// <summary>
        /// 自定义应用程序ID
        /// </summary>
        public string AppStoreID { get; set; }

        /// <summary>
        /// 应用程序版权信息
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// 购买日期
        /// </summary>
        public string PurchaseDate { get; set; }
    }

    public class ApplicationViewModel : ViewModelBase
	{
        #region 全局变量部分
        
	    /// <summary>
	    /// Set from the device in the constructor. GetApplicationList calls ParseAppList on it, so
	    /// it must be assigned whenever _ipod is non-null.
	    /// </summary>
	    public ApplicationManager appManager;

        /// <summary>
        /// Null when the identity key was empty or no device is registered under it.
        /// GetApplicationList then returns early, and GetAllAppSize returns 0.
        /// </summary>
        private GarviVo.IPod _ipod;

        public AppProgressView _appProgress;

        /// <summary>
        /// 是否加载了数据
        /// </summary>
        public bool IsLoadDate = false;

        /// <summary>
        /// 备份到iTunes的类型(Phone/Backup)
        /// </summary>
        public ArchiveTypeEnum ExportToiTunesType;

        /// <summary>
        /// 备份到PC上的类型(Phone/Backup)
        /// </summary>
        public ArchiveTypeEnum ExportToPCType;

        /// <summary>
        /// 备份到Device上的类型(Phone)
        /// </summary>
        public ArchiveTypeEnum ExportToDeviceType;

        /// <summary>
        /// 是否强制覆盖
        /// </summary>
        public bool IsDowngrade = false;

        /// <summary>
        /// 验证App对象
        /// </summary>
        private VerifyAppInfo _verifyApp = null;

        /// <summary>
        /// 搜索文本
        /// </summary>
        private string _identify = "";

        /// <summary>
        /// 是否启用搜索功能
        /// </summary>
        private bool _isSearch = false;

        private System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// App 
        /// </summary>
        private List<ApplicationEntry> _appEntryList = null;

        /// <summary>
        /// 加载次数
        /// </summary>
        private int loadingCount = 1;

        /// <summary>
        /// These defaults, together with the three export-type fields and IsDowngrade, are
        /// overwritten by GetAppConfigInfo only when the device is found.
        /// </summary>
        public bool IsImportJustData = true;
        public bool IsUpgrade = true;
        #endregion

        #region 属性部分

        public bool IsSearch
        {
            get { return _isSearch; }
            set { _isSearch = value; }
        }

        private DeviceViewModel _devicesViewModel = DeviceViewModel.getInstence();
        public DeviceViewModel DevicesViewModel
        {
            get { return _devicesViewModel; }
            set { _devicesViewModel = value; }
        }

        public List<ApplicationEntry> AppEntryList
        {
            get { return _appEntryList; }
            set { _appEntryList = value; }
        }

        private double _progressWidth;
        public double ProgressWidth
        {
            get { return _progressWidth; }
            set
            {
                _progressWidth = value;
                OnPropertyChanged("ProgressWidth");
            }
        }

        private uint _refreshTimer = 2000;
        /// <summary>
        /// 刷新列表定时器
        /// </summary>
        public uint RefreshTimer
        {
            get { return _refreshTimer; }
            set { _refreshTimer = value; }
        }

        /// <summary>
        /// 应用程序列表
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ApplicationDetailViewModel> _applicationCollection;
        public System.Collections.ObjectModel.ObservableCollection<ApplicationDetailViewModel> ApplicationCollection
        {
            get
            {
                return _applicationCollection;
            }
            set
            {
                // Re-assigning the same instance is ignored, so bindings receive no change
                // notification for it.
                if (_applicationCollection == value)
                    return;

                _applicationCollection = value;
                OnPropertyChanged("ApplicationCollection");
            }
        }

        /// <summary>
        /// 标题名称
        /// </summary>
        private string _columnsName;
        public string ColumnsName
        {
            get { return _columnsName; }
            set
            {
                _columnsName = value;
                OnPropertyChanged("ColumnsName");
            }
        }


        /// <summary>
        /// 标题名称
        /// </summary>
        private string _columnsTwoName;
        public string ColumnsTwoName
        {
            get { return _columnsTwoName; }
            set
            {
                _columnsTwoName = value;
                OnPropertyChanged("ColumnsTwoName");
            }
        }

        /// <summary>
        /// 拖拽文件命令
        /// </summary>
        private ICommand _dropCommand;
        public ICommand DropCommand
        {
            get { return _dropCommand; }
            set
            {
                _dropCommand = value;
                OnPropertyChanged("DropCommand");
            }
        }

        private ICommand _importCommand;
        public ICommand ImportCommand
        {
            get
            {
                // Each read creates a new RelayCommand that calls ImportDate. The setter writes
                // _importCommand, which this getter does not read. The delete, export and iTunes
                // commands below are built the same way.
                return new RelayCommand(param =>
                {
                    ImportDate();
                });
            }
            set
            {
                _importCommand = value;
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    DeletingDate();
                });
            }
            set
            {
                _deleteCommand = value;
            }
        }

        private ICommand _exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    ExportDate();
                });
            }
            set
            {
                _exportCommand = value;
            }
        }

        private ICommand _toiTunesLibCommand;
        public ICommand ToiTunesLibCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    ToiTunesLibDate();
                });
            }
            set
            {
                _toiTunesLibCommand = value;
            }
        }
        #endregion

		public ApplicationViewModel(string Identify )
		{
            // The collection exists before any loading, so bindings and later Clear and Add calls
            // always find a non-null collection.
            if (this.ApplicationCollection == null)
                this.ApplicationCollection = new System.Collections.ObjectModel.ObservableCollection<ApplicationDetailViewModel>();

            if (!string.IsNullOrEmpty(Identify))
            {
                _identify = Identify;
                // Settings are read before the device lookup. Both look the device up by the same
                // key.
                this.GetAppConfigInfo(_identify);

                _ipod = CIPodManager.getInstence().GetCIPodByKey(Identify);
                if (_ipod != null)
                {
                    appManager = _ipod.ApplicationManager;
                    // The list loads inside the constructor. LoadAppData uses Dispatcher.Invoke,
                    // so constructing this on a worker thread blocks until the UI thread has added
                    // all rows.
                    this.GetApplicationList();
                }
            }
		}

         /// <summary>
        /// 清除选择项
        /// </summary>
        public void CleanSelectItems()
        {
            // The query is deferred. Count() enumerates it once and the foreach enumerates it
            // again, and only IsSelected flags change, not the collection itself.
            var selectedFiles = from a in ApplicationCollection
                                where (a.IsSelected)
                                select a;
            if (selectedFiles != null && selectedFiles.Count() > 0)
            {
                foreach (var item in selectedFiles)
                {
                    item.IsSelected = false;
                }
            }
        }
      
        /// <summary>
        /// 更新应用程序的个数
        /// </summary>
        private bool UpdateLeftMenuViewModel()
        {
            // Writes the current row count into the Applications entry of this device's left menu.
            // For example, 0 apps gives "0" with the count hidden, and 5 apps gives "5" shown.
            // Returns true only when that entry was updated.
            bool isSetting = false;
            if (DevicesViewModel != null)
            {
                if (DevicesViewModel.DictionaryLeftMenu.ContainsKey(_identify))
                {
                    var collect = DevicesViewModel.DictionaryLeftMenu[_identify];
                    var menus = from m in collect
                                where m.MenuResKey == LeftTreeNodesEnum.Category_Applications
                                select m;
                    //修改menu Content
                    if (menus != null)
                    {
                        double iCount = ApplicationCollection.Count();
                        var info = menus.First();
                        if (info.MenuResKey == LeftTreeNodesEnum.Category_Applications)
                        {
                            isSetting = true;
                            info.ContentCount = iCount.ToString();
                            if (iCount == 0)
                                info.VisibilityContentCount = System.Windows.Visibility.Hidden;
                            else
                                info.VisibilityContentCount = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }
            return isSetting;
        }
        
        /// <summary>
        /// 获取应用程序可用大小
        /// </summary>
        public long GetAllAppSize( bool isReload)
        {
            try
            {
                // The refresh happens only on request. Any exception it throws, including one from
                // a null device, is swallowed, and the cached usage value is used instead.
                if (isReload)
                {
                    _ipod.RefreshAppUsage();
                }
            }
            catch { }

            if (_ipod != null && _ipod.DeviceInfo != null)
            {
                // Returns the device's reported application usage, or 0 when the device or its
                // info is missing.
                return _ipod.DeviceInfo.MobileApplicationUsage;
            }
            return 0;
        }

        /// <summary>
        /// 获取App列表
        /// </summary>
        public void GetApplicationList()
        {
            if (_ipod == null)
            {
                LogMessager.WriteInfo("ipod object is null.");
                return;
            }

            if (this.ApplicationCollection == null)
            {
                this.ApplicationCollection = new System.Collections.ObjectModel.ObservableCollection<ApplicationDetailViewModel>();
            }

            // The parsed list is passed through VerifyAppInfo, and the verified result replaces
            // AppEntryList. Search and reload therefore work from the verified entries.
            AppEntryList = appManager.ParseAppList();
            if (AppEntryList != null)
            {
                _verifyApp = new VerifyAppInfo(_ipod);
                AppEntryList = _verifyApp.StartVerifyApp(AppEntryList);
                LoadAppData(AppEntryList);
            }
            else
            {
                LogMessager.WriteInfo("Read Application Data Is Null.");
            }
        }

        private void LoadAppData(List<ApplicationEntry> AppList)
        {
            // The whole loop runs on the UI thread. Rows are only appended, so callers clear
            // ApplicationCollection first. The method relies on _verifyApp, so GetApplicationList
            // must have run before it.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Nothing is added unless the SpringBoard session opens. Icons are fetched through
                // that session, which is closed after the last app.
                if (_verifyApp.OpenAppSpringBoard())
                {
                    foreach (var item in AppList)
                    {
                        //添加App
                        ApplicationDetailViewModel app = new ApplicationDetailViewModel(item);
                        app.AppKey = item.AppKey;
                        app.AppName = item.AppName;
                        app.AppSize = item.AppSize;
                        app.DocumentSize = item.DocumentSize;
                        app.Version = item.Version;

                        byte[] arrIcon = _verifyApp.GetAppIconData(item.AppKey);
                        if (arrIcon != null && arrIcon.Count() > 0)
                        {
                            app.AppIcon = ImageHelper.GetIconBitMapSource(arrIcon);
                        }
                        else
                        {
                            // Apps with no icon data, or with empty icon data, get the bundled
                            // default image.
                            app.AppIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/default_app.png"));
                        }
                        this.ApplicationCollection.Add(app);
                    }

                    //关闭sprinboard线程
                    _verifyApp.CloseAppSpringBoard();
                }
            }));
        }

        private AppRootPath GetApplicationRootInfo(string AppKey)
        {
            //所有应用文件详情
            return _ipod.ApplicationManager.GetAppRootInfo(AppKey);
        }
        

        /// <summary>
        /// 刷新Apps列表数据
        /// </summary>
        public void RefreshApp()
        {
            // Shows a modal loading dialog. The actual reload happens in
            // messageviewmodel_RefreshEvent, which closes this dialog once the list has been
            // rebuilt.
            string messagerContent = LanguageResManager.GetResourceValue("MSG_Loading");
            MessageView refresh = new MessageView(true);
            refresh.Owner = MainViewManager.getInstence().MainWindowObject;
            MessageViewModel msgViewModel = new MessageViewModel(messagerContent);
            msgViewModel.IsRefreshDate = true;
            msgViewModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            refresh.DataContext = msgViewModel;
            refresh.ShowDialog();
        }

        private void messageviewmodel_RefreshEvent(object sender)
        {
            // Load state is reset and the rows are cleared before the reload. The new thread only
            // appends rows through LoadAppData.
            this.loadingCount = 1;
            IsLoadDate = false;

            //上文读取App数据
            ApplicationCollection.Clear();
            // The parse runs on a background thread. Row creation and closing the dialog are both
            // marshalled back to the UI thread.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    GetApplicationList();

                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The sender is expected to be the dialog's MessageViewModel. Any other
                        // sender leaves the dialog open.
                        MessageViewModel messageViewModel = sender as MessageViewModel;
                        if (messageViewModel != null && messageViewModel.MessageViewObject != null)
                        {
                            messageViewModel.MessageViewObject.Close();
                        }                     
                    }));
                });
            thread.Start();
        }

        /// <summary>
        /// 设置App总存储大小
        /// </summary>
        public void SetAppTotalSize(bool isReadLoadApp)
        {
            // During a search the left-menu count is left alone, so the filtered row count does
            // not replace the device total. The totals passed below still use the current,
            // possibly filtered, row count.
            if (!IsSearch)
                UpdateLeftMenuViewModel();

            MainWindowViewModel vm = MainViewManager.getInstence().MainWindowVm;
            if (vm != null)
            {
                int count = ApplicationCollection.Count;
                long size = GetAllAppSize(isReadLoadApp); ;
                vm.TotalMediaInfo(count, 0, size);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void DeletingDate()
        {
            if (DevicesViewModel != null)
            {
                //根据当前名称获取到LeftMenuDetailViewModel
                var v = CommonTool.GetLeftMenuDetail(_identify, LeftTreeNodesEnum.Category_Applications);
                if (v != null)
                {
                    v.Delete();
                }
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        private void ExportDate()
        {
            if (DevicesViewModel != null)
            {
                //根据当前名称获取到LeftMenuDetailViewModel
                var v = CommonTool.GetLeftMenuDetail(_identify, LeftTreeNodesEnum.Category_Applications);
                if (v != null)
                {
                    v.Export();
                }
            }
        }

        /// <summary>
        /// 导入
        /// </summary>
        private void ImportDate()
        {
            if (DevicesViewModel != null)
            {
                //根据当前名称获取到LeftMenuDetailViewModel
                var v = CommonTool.GetLeftMenuDetail(_identify, LeftTreeNodesEnum.Category_Applications);
                if (v != null)
                {
                    v.Import();
                }
            }
        }

        /// <summary>
        /// iTunes Library
        /// </summary>
        private void ToiTunesLibDate()
        {
            if (DevicesViewModel != null)
            {
                //根据当前名称获取到LeftMenuDetailViewModel
                var v = CommonTool.GetLeftMenuDetail(_identify, LeftTreeNodesEnum.Category_Applications);
                if (v != null)
                {
                    v.ImportToiTunes();
                }
            }
        }

        /// <summary>
        /// 发送到设备
        /// </summary>
        public void ToDeviceDate()
        {
            if (DevicesViewModel != null)
            {
                //根据当前名称获取到LeftMenuDetailViewModel
                var v = CommonTool.GetLeftMenuDetail(_identify, LeftTreeNodesEnum.Category_Applications);
                if (v != null)
                {
                    v.ToDevice();
                }
            }
        }

        /// <summary>
        /// 清除App列表选择项
        /// </summary>
        public void ClearAppListSelect()
        {
            // Same effect as CleanSelectItems, but guarded against a null or empty collection.
            if (this.ApplicationCollection != null && ApplicationCollection.Count > 0)
            {
                var selectedFiles = from a in ApplicationCollection
                                        where (a.IsSelected)
                                        select a;
                if (selectedFiles != null && selectedFiles.Count() > 0)
                {
                    foreach (var item in selectedFiles)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 读取当前设备AppStore备份选项
        /// </summary>
        /// <param name="_serialnumber"></param>
        private void GetAppConfigInfo(string _serialnumber)
        {
            var obj = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
            
            // When the device is not found, the export types and flags keep their field defaults.
            if (obj != null)
            {
                AppConfigPlist _device = new AppConfigPlist(obj);

                ExportToiTunesType = _device.AppExportToiTunesType;
                ExportToPCType = _device.AppExportToPCType;
                ExportToDeviceType = _device.AppExportToDeviceType;
                IsImportJustData = _device.IsAppImportJustData;
                IsUpgrade = _device.IsAppUpgrade;
                IsDowngrade = _device.IsAppDowngrade;
            }
        }

        /// <summary>
        /// 查找
        /// </summary>
        public void SearchApplicationList(string searchText)
        {
            // Does nothing until an entry list has loaded. IsSearch is set to true here and is not
            // reset anywhere in this class.
            if (AppEntryList != null)
            {
                IsSearch = true;
                searchText = searchText.Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    // For empty text, the full list is reloaded only when the row count differs
                    // from the entry count. This restores the list after a filtered search without
                    // reloading an already complete one.
                    if (ApplicationCollection.Count != AppEntryList.Count)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ApplicationCollection.Clear();
                        }));
                        LoadAppData(AppEntryList);
                    }
                }
                else
                {
                    // The filter is a case-insensitive substring match on the app name. For
                    // example, "mail" matches "Gmail" and "Mail".
                    var result = AppEntryList.FindAll(t => t.AppName.ToLower().Contains(searchText.ToLower()));
                    if (result != null && result.Count() > 0)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The clear and the reload run as two separate dispatcher calls, so
                            // the list is briefly empty between them.
                            ApplicationCollection.Clear();
                        }));
                        LoadAppData(result);
                    }
                    else
                    {
                        // With no match, the rows are cleared and the list stays empty.
                        ToolsHelperView.OpenSearchFoundData();
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ApplicationCollection.Clear();
                        }));
                    }
                }
            }
        }
	}
}
