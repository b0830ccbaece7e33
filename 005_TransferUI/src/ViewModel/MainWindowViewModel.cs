/*
 * Drives the main window of a device transfer tool: for each connected device it builds a tab, a
 * left menu and cached per-category view models, and it swaps the control shown on the right as
 * the user picks tabs and menu entries. Device data arrives through IPodLoadFinish, which can run
 * off the UI thread, so changes to collections and views go through the application dispatcher.
 * Per-device state lives in the shared DeviceViewModel's DictionaryLeftMenu (serial number to menu
 * items) and DictionaryDeviceControl (serial number to menu title to view model). Each view switch
 * reuses a cached view model from there when one exists. CreateSoftWareMainMenu must store a
 * device's menu before the photo, voice memo, application and file-count steps look it up.
 * Disconnecting the last device clears this state and fades the no-connection overlay back in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using System.Text;
using System.Windows.Media.Animation;

using System.Windows.Input;
using System.Windows.Threading;
using TransferUI.Model.Entity;
using GarviVo.Parsers;
using GarviVo.Parsers.iTunesDB;
using GarviVo;

using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Windows;
using GarviVo.CPod;
using GarviVo.Databinding;


namespace TransferUI.ViewModel
{
    /// <summary>
    /// ViewModel of Main Window
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
       /// <summary>
       /// Storyboard last started by NoConnectOpacityAnimation; each call of that method replaces
       /// it with a new instance.
       /// </summary>
       private Storyboard storyboard; 
       
       /// <summary>
       /// Starts true so the list layout toggle is selected; OnSelectChangedLeftMenu sets it true
       /// again whenever a media category opens.
       /// </summary>
       private bool _isSelList = true;
       private bool _isSelFilter;
       public bool IsSelFilter { get { return _isSelFilter; } set { _isSelFilter = value; OnPropertyChanged("IsSelFilter"); } }
       public bool IsSelList { get { return _isSelList; } set { _isSelList = value; OnPropertyChanged("IsSelList"); } }
       /// <summary>
       /// Within this class it is only written, never read: false when Summary opens, true when a
       /// media list or voice memo category opens.
       /// </summary>
       private bool IsLoadMedia;
       /// <summary>
       /// When true, selecting the iTunes library tab makes OnMenuButtonClick refresh the library
       /// data for the selected library menu entry before the totals are shown.
       /// </summary>
       public bool IsToiTunesData = false;
       private string _windowTitle = "";
       /// <summary>
       /// Window caption, filled from CommonTool in SetWindowTitleAndMenuName when the view model
       /// is constructed.
       /// </summary>
       public string WindowTitle { get { return _windowTitle; } set { _windowTitle = value; OnPropertyChanged("WindowTitle"); } }

       private double _leftMenuWidth = 198;
       public double LeftMenuWidth { get { return _leftMenuWidth; } set { _leftMenuWidth = value; OnPropertyChanged("LeftMenuWidth"); } }

       private string _windowIcon = "";
       public string WindowIcon { get { return _windowIcon; } set { _windowIcon = value; OnPropertyChanged("WindowIcon"); } }

       /// <summary>
       /// Compared with DowniTunesType.InstalliTunes in IPodLoadFinish to decide whether an AirSync
       /// device must pass the iOS 5 iTunes support check.
       /// </summary>
       internal DowniTunesType _downiTunes;
       /// <summary>
       /// Main window passed to the constructor; IPodLoadFinish reads its IsLoadWindow flag to
       /// choose between fading out the overlay and opening the main window from the splash screen.
       /// </summary>
       public MainWindow _mainWinObj;

       #region choose control event
        /// <summary>
        /// Raised from the LoadControl setter, before the property change notification, each time a
        /// right-hand control is assigned, null included.
        /// </summary>
        public delegate void NotifyChanageControlHandler(UserControl control);
        public event NotifyChanageControlHandler NotifyChanageControlEvent;
       #endregion

        /// <summary>
        /// Splash screen model that receives progress values and opens the main window after the
        /// first device finishes loading.
        /// </summary>
        private SplashWindowViewModel _splashWindow;
        public SplashWindow splashwindow;
        /// <summary>
        /// Tab that counts as current. It is set by the first device tab added, by
        /// OnMenuButtonClick and by DisconnetionDevice, and cleared by LogoutValues;
        /// UpdateDeviceMenuInfo derives the selected-tab flags and the device header from it.
        /// </summary>
        private TabHeaderViewModel _currTab;

        /// <summary>
        ///  iTunes Library viewmodel
        /// </summary>
        public iTunesLibViewModel iTunesLibVm;

        /// <summary>
        /// Assigned from DeviceViewModel.getInstence() in CreateSoftWareMainMenu; it stays null
        /// until the first device menu is built, and most menu and view methods dereference it.
        /// </summary>
        private DeviceViewModel _devicesViewModel;
        public DeviceViewModel DevicesViewModel { get { return _devicesViewModel; } set { _devicesViewModel = value; } }

        /// <summary>
        /// Overlay border shown while no device is connected; NoConnectOpacityAnimation animates
        /// its opacity, and IPodLoadFinish reads its Visibility to tell whether the overlay is up.
        /// </summary>
        private Border _opacityNoConnectBorder;
        public Border OpacityNoConnectBorder { get { return _opacityNoConnectBorder; } set { _opacityNoConnectBorder = value; } }

        private Visibility _noConnectPanelVisibility = System.Windows.Visibility.Visible;
        public Visibility NoConnectPanelVisibility { get { return _noConnectPanelVisibility; } set { _noConnectPanelVisibility = value; OnPropertyChanged("NoConnectPanelVisibility"); } }

        private UserControl _loadControl;
        /// <summary>
        /// Right-hand content control. Setting it collapses the search box for the device info,
        /// settings and filter views and shows it for any other control, null included. It then
        /// notifies NotifyChanageControlEvent subscribers and finally raises the property change.
        /// </summary>
        public UserControl LoadControl { get { return _loadControl; } set { 
            _loadControl = value;

            /*
             * DeviceInfoView: DeviceInfo
             * SettingView: Settings
             * FilterMediaView: Filter Panale
             */
            if (_loadControl is DeviceInfoView || _loadControl is SettingView || _loadControl is FilterMediaView)
            {
                SearchVisible = Visibility.Collapsed;
            }
            else
            {
                SearchVisible = Visibility.Visible;
            }

            // The event fires before OnPropertyChanged, so subscribers see the new control before
            // bindings update.
            if (this.NotifyChanageControlEvent != null)
                this.NotifyChanageControlEvent(_loadControl);
            OnPropertyChanged("LoadControl"); } }
         
        /// <summary>
        /// Navigation header visibility: collapsed on the Summary page and while the no-connection
        /// overlay fades in, and made visible again by ChangeLeftMenu for non-Summary entries.
        /// </summary>
        private Visibility _navVisible=System.Windows.Visibility.Visible;
        public Visibility NavVisible { get { return _navVisible; } set { _navVisible = value; OnPropertyChanged("NavVisible"); } }
        
        /// <summary>
        /// Filled by MatchNavTitle with fixed English category names; Summary leaves the previous
        /// value in place.
        /// </summary>
        private string _navTitle="";
        public string NavTitle { get { return _navTitle; } set { _navTitle = value; OnPropertyChanged("NavTitle"); } }
        
        private ContentControl _controlControl;
        public ContentControl ControlControl { get { return _controlControl; } set { _controlControl = value; } }

        /// <summary>
        /// Records whether media are shown in the routine list or the filter view; the category
        /// handlers and SwitchoverList update it.
        /// </summary>
        private ViewLayout currViewlayout;
        public ViewLayout CurrViewlayout { get { return currViewlayout; } set { currViewlayout = value; } }

        /// <summary>
        /// RoutineEnabled and FilterEnabled gate the two layout toggles. They are turned off for
        /// iBooks, voice memos, applications and photos, and back on when another media category
        /// opens.
        /// </summary>
        private bool _routineEnabled = true;
        public bool RoutineEnabled { get { return _routineEnabled; } set { _routineEnabled = value; OnPropertyChanged("RoutineEnabled"); } }

        private bool _filterEnabled =true;
        public bool FilterEnabled { get { return _filterEnabled; } set { _filterEnabled = value; OnPropertyChanged("FilterEnabled");}}

        private bool _artistEnabled=false;
        public bool ArtistEnabled { get { return _artistEnabled; } set { _artistEnabled = value; OnPropertyChanged("ArtistEnabled"); } }

        private bool _detailEnabled=false;
        public bool DetailEnabled { get { return _detailEnabled; } set { _detailEnabled = value; OnPropertyChanged("DetailEnabled"); } }

        /// <summary>
        /// Footer text built by ShowTotalMedia; an empty string means there is nothing to show.
        /// </summary>
        private string _totalTextInfo = "";
        public string TotalTextInfo { get { return _totalTextInfo; } set { _totalTextInfo = value; OnPropertyChanged("TotalTextInfo"); } }

        /// <summary>
        /// Hidden until a playlist, media or voice memo category opens; nothing in this class hides
        /// it again.
        /// </summary>
        private Visibility _totalVisibility = System.Windows.Visibility.Hidden;
        public Visibility TotalVisibility { get { return _totalVisibility; } set { _totalVisibility = value; OnPropertyChanged("TotalVisibility"); } }

        private Visibility _iTunesLibPanel = System.Windows.Visibility.Hidden;
        public Visibility iTunesLibPanel
        {
            get { return _iTunesLibPanel; }
            // Any assignment, Hidden included, also sets SearchVisible to Visible, which undoes a
            // collapse made by the LoadControl setter.
            set
            {
                SearchVisible = Visibility.Visible;
                _iTunesLibPanel = value;
                OnPropertyChanged("iTunesLibPanel");
            }
        }

        /// <summary>
        /// Created once in the constructor with a NoConnectViewModel as DataContext;
        /// SetNoConnectMessage switches the prompt through that DataContext.
        /// </summary>
        private NoConnectView _noConnectViewControl;
        public NoConnectView NoConnectViewControl { get { return _noConnectViewControl; } set { _noConnectViewControl = value; } }

        /// <summary>
        /// Null until InitiTunesLibTab's background thread has built the library view model and the
        /// view has been created on the UI thread; OnMenuButtonClick returns early while it is
        /// null.
        /// </summary>
        private iTunesLibView _iTuneslibViewControl;
        public iTunesLibView iTuneslibViewControl { get { return _iTuneslibViewControl; } set { _iTuneslibViewControl = value; OnPropertyChanged("iTuneslibViewControl"); } }

        /// <summary>
        /// MenuAboutTitle and MenuHomeTitle are formatted from resource templates by
        /// SetWindowTitleAndMenuName and reflect the edition and registration state.
        /// </summary>
        private string _menuAboutTitle;
        public string MenuAboutTitle { get { return _menuAboutTitle; } set { _menuAboutTitle = value; OnPropertyChanged("MenuAboutTitle"); } }

        private string _menuHomeTitle;
        public string MenuHomeTitle { get { return _menuHomeTitle; } set { _menuHomeTitle = value; OnPropertyChanged("MenuHomeTitle"); } }
        
        /// <summary>
        /// Collapsed by default; CheckRegister shows the register entry when the software is not
        /// registered.
        /// </summary>
        private Visibility _registerVisibility = System.Windows.Visibility.Collapsed;
        public Visibility RegisterVisibility { get { return _registerVisibility; } set { _registerVisibility = value; OnPropertyChanged("RegisterVisibility"); } }

        /// <summary>
        /// Toggled by the LoadControl and iTunesLibPanel setters rather than directly by the
        /// category handlers.
        /// </summary>
        private Visibility _searchVisible = System.Windows.Visibility.Visible;
        public Visibility SearchVisible { get { return _searchVisible; }
            set { _searchVisible = value; OnPropertyChanged("SearchVisible"); }
        }

        /// <summary>
        /// LeftMenuDetailViewModel ViewModel
        /// </summary>
        private ObservableCollection<LeftMenuDetailViewModel> _leftMenuDetailViewList = new ObservableCollection<LeftMenuDetailViewModel>();
        /// <summary>
        /// Points at the selected device's collection in DictionaryLeftMenu, so changes to items
        /// here change the cached menu itself.
        /// </summary>
        public ObservableCollection<LeftMenuDetailViewModel> LeftMenuDetailViewList { get { return _leftMenuDetailViewList; } set { _leftMenuDetailViewList = value; OnPropertyChanged("LeftMenuDetailViewList"); } }

        /// <summary>
        /// TabHeadViewModel ViewModel
        /// </summary>
        private ObservableCollection<TabHeaderViewModel> _tabButtonControlList = new ObservableCollection<TabHeaderViewModel>();
        /// <summary>
        /// Holds the iTunes library tab, inserted at index 0, and one tab per connected device.
        /// Tabs are matched by DeviceIdentity, which for a device is its serial number.
        /// </summary>
        public ObservableCollection<TabHeaderViewModel> TabButtonControlList { get { return _tabButtonControlList; } set { _tabButtonControlList = value; OnPropertyChanged("TabButtonControlList"); } }

 
       /// <summary>
       /// Toolbar commands of the active menu entry; replaced on every menu or tab switch and
       /// cleared and nulled by LogoutValues.
       /// </summary>
       private ObservableCollection<CommandViewModel> _commands;
       public ObservableCollection<CommandViewModel> Commands
       {
           get
           { return _commands; }
           set
           {
               _commands = value;
               OnPropertyChanged("Commands");
           }
       }
        
        
       /// <summary>
       /// Stores the collaborators, sets register visibility and menu titles, and prepares the
       /// no-connection view. No device state is created here, so DevicesViewModel stays null until
       /// the first device menu is built.
       /// </summary>
       public MainWindowViewModel(DowniTunesType downiTunes, SplashWindowViewModel SplashWindow, MainWindow mainWindow)
       {
            ToolsHelper.SysLog.LogMessager.WriteInfo("MainWindowViewModel start");
           this._downiTunes = downiTunes;
           this._splashWindow = SplashWindow;

           this._mainWinObj = mainWindow;
           CheckRegister();
           SetWindowTitleAndMenuName();
           // Add no connected message
           NoConnectViewModel noConnVM = new NoConnectViewModel();
           // The view is kept in NoConnectViewControl so that SetNoConnectMessage can later switch
           // its prompt between the loading and no-connection states.
           NoConnectView noConnView = new NoConnectView();
           noConnView.DataContext = noConnVM;
           this.NoConnectViewControl = noConnView;

            ToolsHelper.SysLog.LogMessager.WriteInfo("MainWindowViewModel end");
       }

       /// <summary>
       ///  Set the window title and menu name
       /// </summary>
       public void SetWindowTitleAndMenuName()
       {
           // The menu texts below come from resource templates whose placeholder receives the
           // product name, optionally with an edition suffix.
           this.WindowTitle = CommonTool.SetWindowTitle();

           SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
           string aboutTemplate = LanguageResManager.GetResourceValue("MainWindow_Menu_About");
           string homeTemplate = LanguageResManager.GetResourceValue("MainWindow_Menu_Home");
           // When the product is split into Pro and Free editions, registration picks the suffix:
           // a registered copy of product X gives "X Pro" and an unregistered one "X Free", and
           // the result fills the About template. Without the split the bare product name is used.
           if (softwareInfo.IsProSplitFree)
           {
               if (softwareInfo.IsRegister)
               {
                   string aboutText = softwareInfo.ProductName + " Pro";
                   this.MenuAboutTitle = string.Format(aboutTemplate, aboutText);
               }
               else//Free
               {
                   string aboutText = softwareInfo.ProductName + " Free";
                   this.MenuAboutTitle = string.Format(aboutTemplate, aboutText);
               }
           }
           else
           {
               this.MenuAboutTitle = string.Format(aboutTemplate, softwareInfo.ProductName);
           }

           // The Home title follows the same edition rule as the About title, using its own
           // template.
           if (softwareInfo.IsProSplitFree)
           {
               if (softwareInfo.IsRegister)
               {
                   string homeText = softwareInfo.ProductName + " Pro";
                    this.MenuHomeTitle = string.Format(homeTemplate, homeText);
               }
                else//Free
               {
                   string homeText = softwareInfo.ProductName + " Free";
                   this.MenuHomeTitle = string.Format(homeTemplate, homeText);
               }
           }
           else	
           {
               this.MenuHomeTitle = string.Format(homeTemplate, softwareInfo.ProductName);
           }

       }

       /// <summary>
       /// Load iTunes Library
       /// </summary>
       public void LoadiTunesLib(MainWindow mainwindow)
       {

           // Loads the library tab only when the view manager reports that iTunes data was loaded;
           // otherwise the call does nothing.
           MainViewManager mainManager = MainViewManager.getInstence();
           if (mainManager.IsLoadediTunes)
           {
               InitiTunesLibTab(mainwindow);
           }
       }

       /// <summary>
       /// Check is register
       /// </summary>
       public void CheckRegister()
       {
           // Shows the register entry for unregistered copies and hides it once registered; call
           // it again after the registration state changes.
           SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
           if (!softwareInfo.IsRegister)
           {
               this.RegisterVisibility = System.Windows.Visibility.Visible;
           }
           else
           {
               this.RegisterVisibility = System.Windows.Visibility.Collapsed;
           }
       }

       /// <summary>
       /// Register Software
       /// </summary>
       public void RegisterSoftware()
       {
            // Opens the register dialog modally, owned by the main window, so the call returns
            // only after the dialog closes.
            View.Windows.RegisterWindow registeWindow = new View.Windows.RegisterWindow();
            ShareViewModel.RegisterViewModel registeViewModel = new ShareViewModel.RegisterViewModel(registeWindow);
            registeWindow.Owner = MainViewManager.getInstence().MainWindowObject;
            registeWindow.DataContext = registeViewModel;
            registeWindow.ShowDialog();
       }

       /// <summary>
       /// Upgrade software
       /// </summary>
       private void UpgradeSoftwareCommand()
       {
           // Three cases. A split edition that is unregistered opens the buy-now dialog with
           // upgrade content. A split edition that is registered does nothing. A non-split edition
           // opens the upgrade information window. Both dialogs are modal and owned by the main
           // window.
           SoftwareInfo soft = SoftwareInfo.getInstence();
           if (soft.IsProSplitFree)
           {
               if (!soft.IsRegister)
               {
                   View.Windows.FreeHarassWindow harassWin = new View.Windows.FreeHarassWindow();
                   ShareViewModel.FreeHarassViewModel harassViewModel = new ShareViewModel.FreeHarassViewModel(harassWin, UseTypeEnum.None, ShareViewModel.HarassButtonType.Buynow,true);
                   harassViewModel.LoadHarassContentThisUpgrade();
                   harassWin.DataContext = harassViewModel;
                   harassWin.Owner = MainViewManager.getInstence().MainWindowObject;
                   harassWin.ShowDialog();
               }
           }
           else
           {
               View.Windows.InformationWindow informationWindow = new View.Windows.InformationWindow();
               ShareViewModel.InformationViewModel informationModel = new ShareViewModel.InformationViewModel(informationWindow, ShareViewModel.InformationType.upgrade);
               informationWindow.DataContext = informationModel;
               informationWindow.Owner = MainViewManager.getInstence().MainWindowObject;
               informationWindow.ShowDialog();
           }
       }


       /// <summary>
       /// Creates the library tab synchronously, then builds the library view model on a new thread
       /// and hands view creation back to the UI thread. The tab is inserted into a bound
       /// ObservableCollection, so the method must be entered on the UI thread, as IPodLoadFinish
       /// does through the dispatcher.
       /// </summary>
       private void InitiTunesLibTab(MainWindow mainwindow)
       {
           SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
           if (softwareInfo.IsSupportiTunesLib)
           {
               // The tab exists before its view model. Until the thread finishes, selecting it
               // makes OnMenuButtonClick return early because iTuneslibViewControl is still null.
               TabHeaderViewModel iTunesLibTabVM = CreateiTunesLibTabInfo();
               Thread iTunesLibLoadThread = new Thread(new ThreadStart(()=>
               {
                   try
                   {
                    // The view model is constructed off the UI thread; only the WPF view is
                    // created inside the Dispatcher.Invoke below, because WPF controls belong to
                    // the thread that creates them.
                    this.iTunesLibVm = new iTunesLibViewModel(iTunesLibTabVM, mainwindow);
                    Application.Current.Dispatcher.Invoke(new Action(()
                    => {
                        iTunesLibView iTuneslibView = new iTunesLibView();
                        iTuneslibView.DataContext = this.iTunesLibVm;
                        this.iTuneslibViewControl = iTuneslibView;
                    }));
                   }
                   catch (Exception ex)
                   {
                        // Failures are only logged; the tab then stays without a view, so
                        // OnMenuButtonClick keeps returning early for it.
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Init iTunes Library is Exception." + ex.Message);
                   }
               }));
               iTunesLibLoadThread.Start();
           }
           else
           {
               ToolsHelper.SysLog.LogMessager.WriteInfo("Software set not support iTunes.");
           }
       }

        #region  NoConnectOpacityAnimation

       /// <summary>
        ///opacity animation no connection
       /// </summary>
       /// <param name="IsThinShow">is true,from thin to deep,other else</param>
       private void NoConnectOpacityAnimation(bool IsThinShow)
       {

           // Fades the no-connection overlay in (IsThinShow true: opacity 0 to 1 over 0.7 s) or
           // out (false: 1 to 0 over 1.2 s) on the UI thread. Nothing happens when
           // OpacityNoConnectBorder is null. The fade-in also collapses the navigation header.
           Application.Current.Dispatcher.Invoke(new Action(() =>
           {
               if (OpacityNoConnectBorder != null)
               {
                   // The border is made visible before either animation, so a fade-out starts from
                   // a shown overlay; storyboard_Completed hides it afterwards.
                   OpacityNoConnectBorder.Visibility = Visibility.Visible;
                   // Storyboard.SetTargetName below resolves against this name in the border's
                   // name scope, so registration must happen before Begin.
                   OpacityNoConnectBorder.RegisterName("opacitynoconnect", OpacityNoConnectBorder);

                   DoubleAnimation opacity = null;
                   if (IsThinShow)
                   {
                       //since NoConnection control is shown, need to hide the Navigation header.
                       NavVisible = System.Windows.Visibility.Collapsed;
                       opacity = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.7)));
                   }
                   else
                   {
                       opacity = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1.2)));
                   }
                   if (storyboard != null && storyboard.Name == "special")
                   {
                       storyboard.Stop(OpacityNoConnectBorder);
                       OpacityNoConnectBorder.UnregisterName("Specialopacity");
                   }

                   Storyboard.SetTargetName(opacity, "opacitynoconnect");
                   Storyboard.SetTargetProperty(opacity, new System.Windows.PropertyPath(UIElement.OpacityProperty));

                   // A new Storyboard is created on each call, so the single Completed handler
                   // attached below is the only one it carries, and handlers do not pile up across
                   // calls.
                   storyboard = new Storyboard();
                   storyboard.Name = "opacity";
                   storyboard.Children.Add(opacity);
                   if (IsThinShow)
                       storyboard.Completed += new EventHandler(storyboardShow_Completed);
                   else
                       storyboard.Completed += new EventHandler(storyboard_Completed);

                   // Passing true makes the storyboard controllable, which Storyboard.Stop with
                   // the same containing element requires.
                   storyboard.Begin(OpacityNoConnectBorder, true);
               }
           }));
       }

        
        /// <summary>
        /// Keeps the overlay visible once the fade-in has ended.
        /// </summary>
        private void storyboardShow_Completed(object sender, EventArgs e)
       {
           OpacityNoConnectBorder.Visibility = System.Windows.Visibility.Visible;

       }
        
       /// <summary>
       /// Hides the overlay after the fade-out finishes; Hidden keeps its layout slot, unlike
       /// Collapsed.
       /// </summary>
       private void storyboard_Completed(object sender, EventArgs e)
       {
           OpacityNoConnectBorder.Visibility = System.Windows.Visibility.Hidden;
       }




        #endregion
       
        #region  Load Device
       /// <summary>
       /// Sets up the UI for a device that finished loading, in a fixed order. It records the
       /// serial, builds the tab, registers the device and builds the left menu. It fills the
       /// photo, voice memo and application view models, adds the tab on the UI thread and counts
       /// files. Finally it either fades out the overlay or opens the main window from the splash
       /// screen. Keys containing the WIFI marker are only logged. When isProgress is true, the
       /// splash bar jumps to 100 and waits half a second before the main window opens.
       /// </summary>
       public void IPodLoadFinish(IPod ipod, bool isProgress)
       {
           //Load IPod Device Infomation
           string identifyKey = ipod.DeviceInfo.SerialNumber;
           // The serial is recorded as connected before the WIFI check, so Wi-Fi keys that are
           // skipped below are recorded too.
           ConnDevicesManager.getInstence().AddConnDevicesSerialnumber(identifyKey);

           // The serial number is the key for the tab, DictionaryLeftMenu and
           // DictionaryDeviceControl alike.
           if (!identifyKey.Contains(DeviceBaseInfo.WIFI))
           {
               // UIDisplay is set only for devices that go on to get a tab.
               ipod.UIDisplay = true;
               // The iOS 5 iTunes check applies only when iTunes is installed and the device
               // reports AirSync. If it fails, the device is disconnected again through
               // DisconnetionDevice and no tab is created.
               if (_downiTunes == DowniTunesType.InstalliTunes)
               {
                   //Add iTunes requiement checks
                   if (ipod.DeviceInfo.IsAirSync)
                   {
                       if (!ToolsHelper.Tool.CommonTools.CheckIOS5iTunesSupport())
                       {
                           //Remove wifi devices item
                           this.DisconnetionDevice(identifyKey);
                           GC.Collect();
                           return;
                       }

                   }
               }
               //Add TabHeaderView
               TabHeaderViewModel tabHeaderView = new TabHeaderViewModel();
               // The tab identity is the serial number; ClickMenuDevice, ExitDeviceConnection and
               // DisconnetionDevice use it to find this tab again.
               tabHeaderView.DeviceName = ipod.DeviceInfo.DeviceName;
               tabHeaderView.DeviceIdentity = ipod.DeviceInfo.SerialNumber;
               //Create CreateIPodTypeImg
               if (ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPhone
                   || ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPodTouch
                   )
               {
                   // iPhone and iPod touch share the phone icons, iPad has its own, and every
                   // other device type falls back to the iPod icons; each pair gives the normal
                   // and the selected image.
                   tabHeaderView.DeviceImgPath = "/Resources/Image/Common/iphone1.png";
                   tabHeaderView.DeviceSelImgPath = "/Resources/Image/Common/iphone2.png";
               }
               else if (ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPad)
               {
                   tabHeaderView.DeviceImgPath = "/Resources/Image/Common/ipad1.png";
                   tabHeaderView.DeviceSelImgPath = "/Resources/Image/Common/ipad2.png";
               }
               else
               {
                   //iPod
                   tabHeaderView.DeviceImgPath = "/Resources/Image/Common/ipod1.png";
                   tabHeaderView.DeviceSelImgPath = "/Resources/Image/Common/ipod2.png";
               }

               
               tabHeaderView.IsExitVisible = Visibility.Visible;
               // Both commands capture the tab and read its DeviceIdentity when they run, so they
               // act on the device this tab represents.
               tabHeaderView.ClickTabCommand = new RelayCommand(param => this.ClickMenuDevice(tabHeaderView.DeviceIdentity));
               tabHeaderView.CloseTabCommand = new RelayCommand(param => this.ExitDeviceConnection(tabHeaderView.DeviceIdentity));
               // Registration info is looked up through CIPodManager by the same key, so the
               // device must already be known there or the step is skipped.
               RegisterDevice(identifyKey);
               //Show WaitMessage the No Connection
               SetNoConnectMessage(DeviceConnectType.loadingview);
               // Builds and stores this device's menu in DictionaryLeftMenu; LoadPhotoInfo,
               // LoadVoiceMemosData and LoadAppInfo below index that dictionary by the key and
               // rely on this having run first.
               CreateSoftWareMainMenu(ipod,true);
               SoftwareInfo software = SoftwareInfo.getInstence();
               // Photo counts load only for iOS devices when photos are supported. LoadPhotoInfo
               // returns quietly when no Photos entry exists, for example on a device below
               // version 4.0.0.
               if (software.IsSupportPhoto && ipod.DeviceInfo.IsIosDevice)
               {
                   LoadPhotoInfo(identifyKey);
               }
               if (ipod.DeviceInfo.IsIosDevice)
               {
                   LoadVoiceMemosData(identifyKey);
               }
               // Splash progress reaches 80 after the photo and voice memo steps and before
               // applications load.
               _splashWindow.NoticeProgress(80);
               //Load Application Info
               if (software.IsSupportApp && ipod.DeviceInfo.IsIosDevice)
               {
                   LoadAppInfo(identifyKey);
               }
               // Tab collection changes and iTunes library loading run on the UI thread because
               // the tab list is bound to the window; Invoke makes this thread wait until they are
               // done.
               Application.Current.Dispatcher.Invoke(new Action(() =>
               {
                   // A tab becomes current here only when the list is empty; later devices are
                   // added without changing the selection.
                   if (this.TabButtonControlList.Count == 0)
                   {
                       this._currTab = tabHeaderView;
                   }
                   this.TabButtonControlList.Add(tabHeaderView);
                   MainViewManager mainManager = MainViewManager.getInstence();
                   MainWindow mainwindow = mainManager.MainWindowObject;
                   // The library tab is built once: only when the main window asks for it and no
                   // library view model exists yet. DisconnetionDevice restores both conditions
                   // when the last device leaves.
                   if (mainwindow.isLoadiTunes && iTunesLibVm == null)
                   {
                       LoadiTunesLib(mainwindow);
                   }
                   
                   // Refreshes the device count, the selected flags and the header name and image
                   // from _currTab.
                   UpdateDeviceMenuInfo();

               }));
               //Load Calculate count of file menu
               CalculateFileCount(ipod,identifyKey);
               // With the main window up and the overlay visible (checked on the UI thread), this
               // device replaces the no-connection state: its tab is selected and the overlay
               // fades out. With the window up and the overlay hidden, the tab is only added.
               // Before the window is shown, the splash screen opens it.
               if (_mainWinObj.IsLoadWindow && (bool)Application.Current.Dispatcher.Invoke(new Func<bool>(() => OpacityNoConnectBorder.Visibility == System.Windows.Visibility.Visible)))
               {
                   SetTabSelect(_currTab);
                   this.NoConnectOpacityAnimation(false);
               }
               else
               {
                   if (!_mainWinObj.IsLoadWindow)
                   {
                       SetTabSelect(_currTab);
                       if (isProgress)
                       {
                           _splashWindow.NoticeProgress(100);
                           // Waits 500 ms after reporting 100 percent, then opens the main window
                           // on the UI thread.
                           System.Threading.Thread.Sleep(500);
                       }
                       Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           _splashWindow.OpenMainWindow(true, false);
                       }));
                   }
               }
           }
           else
           {
               // Wi-Fi keys get no tab, menu or view models; only this log entry is written.
               ToolsHelper.SysLog.LogMessager.WriteInfo("Device WIFI Connection!");
           }
       }

        #region  Internal Function Methods
       
     


       /// <summary>
       /// Event of Click Device mene popup.
       /// </summary>
       /// <param name="param"></param>
       private void ClickMenuDevice(string identify)
       {
           // Switches to the tab with this identity unless it is already current, closing the
           // device menu popup first. First throws InvalidOperationException when no tab has the
           // identity, and _currTab must be set for the comparison.
           TabHeaderViewModel devicetab = this.TabButtonControlList.First(t => t.DeviceIdentity == identify);
           if (devicetab != null && devicetab.DeviceIdentity != this._currTab.DeviceIdentity)
           {
               MainViewManager mainmanager = MainViewManager.getInstence();
               if (mainmanager.MainWindowObject != null)
               {
                   mainmanager.MainWindowObject.SetMenuPopupClose();
               }
               OnMenuButtonClick(devicetab);

           }

       }

        /// <summary>
        ///  Remove tab&left menu&device controls
        /// </summary>
       private void ExitDeviceConnection(string identify)
       {
           // Null or empty identities are ignored; otherwise the tab's close command disconnects
           // that device.
           if (!string.IsNullOrEmpty(identify))
           {
               DisconnetionDevice(identify);
           }
       }

       /// <summary>
       /// Disconnetion current device
       /// </summary>
       /// <param name="identify">current selected</param>
       public void DisconnetionDevice(string identify)
        {
            // Disconnects one device. It forgets the serial, ejects and destroys the device
            // object, then on the UI thread removes its tab and its cached menu and view models.
            // If no device tab remains, all shared state is cleared and the overlay fades in;
            // otherwise the first remaining device tab becomes current. Every window other than
            // the main and splash windows is then closed.
            ConnDevicesManager.getInstence().RemoveConnDevicesSerialnumber(identify);
            try
            {
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(identify);
                if (ipod != null)
                {
                    // Eject device
                    ipod.Eject();
                    // The device object is destroyed only after Eject returns; an exception from
                    // either is logged, and the UI cleanup below still runs.
                    CIPodManager.getInstence().DestoryCIPodByKey(identify);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }


            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                List<TabHeaderViewModel> tempTabHeadList = null;
                try
                {
                    // A failed query is treated like no match.
                    tempTabHeadList = this.TabButtonControlList.Where(t => t.DeviceIdentity == identify).ToList();
                }
                catch (Exception)
                {
                    tempTabHeadList = null;
                }
                TabHeaderViewModel exitTabHeadVM = null;
                if (tempTabHeadList != null && tempTabHeadList.Count() > 0)
                {
                    exitTabHeadVM = tempTabHeadList.First();
                }
                try
                {
                    if (exitTabHeadVM != null)
                    {
                        //Delete left menu and device control
                        this.TabButtonControlList.Remove(exitTabHeadVM);
                        // Dictionary.Remove is a no-op for an absent key, so a device without
                        // cached view models is handled; a null dictionary throws and is logged by
                        // the catch below.
                        this.DevicesViewModel.DictionaryLeftMenu.Remove(identify);
                        this.DevicesViewModel.DictionaryDeviceControl.Remove(identify);
                    }
                }
                catch (Exception ec)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ec.StackTrace, ec.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                }
                // Counts the remaining real device tabs. The iTunes library tab is excluded, so a
                // lone library tab still counts as no device connected.
                IEnumerable<TabHeaderViewModel> tabHeadVMs = this.TabButtonControlList.Where(t => t.IsiTunesLib == false && t.DeviceIdentity != identify);
                if (tabHeadVMs == null || tabHeadVMs.Count() == 0)
                {
                    SetNoConnectMessage(DeviceConnectType.noconnect);
                    // The dictionaries are cleared and then set to null; CreateSoftWareMainMenu
                    // recreates them when the next device connects.
                    DevicesViewModel.DictionaryLeftMenu.Clear();
                    DevicesViewModel.DictionaryDeviceControl.Clear();
                    DevicesViewModel.DictionaryLeftMenu = null;
                    DevicesViewModel.DictionaryDeviceControl = null;
                    try
                    {
                        MainViewManager mainManager = MainViewManager.getInstence();
                        // Setting isLoadiTunes and then nulling iTunesLibVm lets IPodLoadFinish
                        // rebuild the library tab for the next device.
                        mainManager.MainWindowObject.isLoadiTunes = true;
                        // Any failure in this block, such as a NullReferenceException when no
                        // library view model was created, is swallowed so the rest of the reset
                        // still runs.
                        this.iTunesLibVm.ITunesLibMediaTracks.Clear();
                        this.iTunesLibVm.ITunesLibPlaylistTracks.Clear();
                        LeftMenuDetailViewList.Clear();
                        TabButtonControlList.Clear();
                        Commands.Clear();
                    }
                    catch (Exception)
                    {
                    }
                    this.iTunesLibVm = null;
                    // This code already runs on the UI thread, so the nested Invoke runs
                    // LogoutValues at once. Afterwards Commands and LeftMenuDetailViewList are
                    // null until a menu switch sets them again.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        LogoutValues();
                    }));
                    // The fade-in starts after the reset, once the views behind the overlay have
                    // been emptied.
                    this.NoConnectOpacityAnimation(true);
                   
                }
                else
                {
                    // The first remaining device tab, in tab-list order, becomes current, and its
                    // menu is shown.
                    TabHeaderViewModel tabHead = tabHeadVMs.First();
                    _currTab = tabHead;
                    this.OnMenuButtonClick(tabHead);
                }
                //Close folder child window.
                foreach (System.Windows.Window win in System.Windows.Application.Current.Windows)
                {
                    // Closes every other open window, whichever device it belonged to; only the
                    // main and splash windows stay.
                    if (!(win is MainWindow) && !(win is SplashWindow))
                    {
                        win.Close();
                        GC.Collect();
                    }
                }
            }));
            GC.Collect();

        }

       /// <summary>
       /// Update Device menu popup info.
       /// </summary>
       public void UpdateDeviceMenuInfo()
       {
           // DeviceCount counts tabs that are not the iTunes library; one library tab plus two
           // device tabs gives 2. With a current tab, it alone gets IsSelectTab, and the header
           // shows its name and selected icon. With no current tab only the count changes.
           IEnumerable<TabHeaderViewModel> tabHeadVMs = this.TabButtonControlList.Where(t => t.IsiTunesLib == false);
           this.DeviceCount = tabHeadVMs != null ? tabHeadVMs.Count() : 0;
           if (this._currTab != null)
           {
               foreach (TabHeaderViewModel tab in this.TabButtonControlList) tab.IsSelectTab = tab == this._currTab;
               this.DeviceName = this._currTab.DeviceName;
               this.DeviceImage = this._currTab.DeviceSelImgPath;
           }
           

       }

       /// <summary>
       /// Call service token account failed.
       /// </summary>
       public void OpenServiceFaild()
       {
           // Shows an error tip after the device listening service fails. Both branches use
           // BeginInvoke, so the method returns at once and the dialogs run later on the UI
           // thread. For builds with SelfDll set, or not full, confirming the tip starts the
           // full-version download link through Process.Start; other builds show a plain error.
           bool? result = false;
           SoftwareInfo softInfo = SoftwareInfo.getInstence();
           if (softInfo.SelfDll || !softInfo.IsFull)
           {
               Application.Current.Dispatcher.BeginInvoke(new Action(() =>
               {
                   string msgError = string.Format(LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_Failed"), "Raldavo TransPhone");
                   View.Windows.TipWindow failWindow = new View.Windows.TipWindow(TransferUI.View.Windows.TipType.error, msgError);
                   failWindow.Owner = MainViewManager.getInstence().MainWindowObject;

                   failWindow.ShowDialog();
                   result = failWindow.IsConfirmed;
                   if (result.GetValueOrDefault())
                       if (result.HasValue)
                       {
                           UrlEntity urlEntity = new UrlEntity();
                           Process.Start(urlEntity.DownFullVersionUrl);
                       }
               }));
           }
           else
           {
               Application.Current.Dispatcher.BeginInvoke(new Action(() =>
               {
                   string dataVersion = LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_FailedA");
                   View.Windows.TipWindow TipWindow = new View.Windows.TipWindow(View.Windows.TipType.error, dataVersion);
                   TipWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                   TipWindow.ShowDialog();

               }));

           }
       }

       /// <summary>
       /// At double click left menu, close the player detail page.
       /// </summary>
       /// <param name="serialnumber"></param>
        public void ChangeToDevicePage(string identify)
        {
            // Does nothing when the identity is already current; otherwise it selects the matching
            // tab and shows its menu. SetTabSelect leaves _currTab unchanged, and First throws
            // when no tab matches.
            if (_currTab.DeviceIdentity == identify)
            {
                return;
            }
            TabHeaderViewModel selTabHeader = this.TabButtonControlList.First(t => t.DeviceIdentity == identify);
            SetTabSelect(selTabHeader);
        }

       /// <summary>
       /// Raised when software reset.
       /// </summary>
        public void OnNeedCreateXMLEvent()
        {
            // Invoke blocks the calling thread until the modal tip on the UI thread is closed.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                 string msg = string.Format(LanguageResManager.GetResourceValue("MSG_DeviceInfo_Restore_DeviceInfo"), SoftwareInfo.getInstence().ProductName);
                View.Windows.TipWindow requeryWindow = new View.Windows.TipWindow(TransferUI.View.Windows.TipType.Tip, msg);
                requeryWindow.Owner = MainViewManager.getInstence().MainWindowObject;

                requeryWindow.ShowDialog();
            }));
        }
        #endregion
        #region Load Device Resource Info
        /// <summary>
        /// Display application size on left menu.
        /// </summary>
        /// <param name="IdentifyKey"></param>
        private void LoadAppInfo(string IdentifyKey)
        {
            // Ensures an ApplicationViewModel is cached for the device's Applications entry.
            // Without a control dictionary, one is created holding a new view model under the
            // entry's title; a dictionary lacking that title gets a view model added; an existing
            // entry is left alone. The loop stops at the first Applications item, and any
            // exception, such as a missing menu key, is only logged.
            try
            {
                ObservableCollection<LeftMenuDetailViewModel> leftmenuCollection = this.DevicesViewModel.DictionaryLeftMenu[IdentifyKey];
                foreach (LeftMenuDetailViewModel item in leftmenuCollection)
                {
                    if (item.MenuResKey == LeftTreeNodesEnum.Category_Applications)
                    {
                        Dictionary<string, ViewModelBase> ctls = null;
                        if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(IdentifyKey))
                        {
                            ctls = this.DevicesViewModel.DictionaryDeviceControl[IdentifyKey];
                        }
                        else
                        {
                            ctls = new Dictionary<string, ViewModelBase>();
                            var tempApp = new ApplicationViewModel(IdentifyKey);
                            ctls.Add(item.MenuTitle, tempApp);
                            this.DevicesViewModel.DictionaryDeviceControl.Add(IdentifyKey, ctls);
                        }
                        
                        // When the dictionary was created just above, it already holds the title,
                        // so this exits without adding a second view model.
                        if (ctls == null || ctls.ContainsKey(item.MenuTitle)) break;

                        ApplicationViewModel appViewModel = new ApplicationViewModel(item.IdentifyKey);
                        if (ctls.ContainsKey(item.MenuTitle)) break;
                            ctls.Add(item.MenuTitle, appViewModel);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }
        }

        /// <summary>
        /// Load Photo
        /// </summary>
        /// <param name="IdentifyKey"></param>
        private void LoadPhotoInfo(string IdentifyKey)
        {
            // Shows the photo count badge on the device's Photos entry. It creates and caches a
            // PhotosViewModel (constructed with false) when none exists, or clears selections on
            // the cached one. It returns without change when the key, the device model, the menu
            // dictionary or the Photos item is missing. A key absent from DictionaryLeftMenu
            // throws from the indexer to the caller.
            if (string.IsNullOrEmpty(IdentifyKey))
                return;
            if (this.DevicesViewModel == null)
                return;
            if (this.DevicesViewModel.DictionaryLeftMenu == null)
                return;
            ObservableCollection<LeftMenuDetailViewModel> leftmenuCollection = this.DevicesViewModel.DictionaryLeftMenu[IdentifyKey];
            if (leftmenuCollection == null)
                return;
            IEnumerable<LeftMenuDetailViewModel> mediaItem =
                        leftmenuCollection.Where(m => m.MenuResKey == LeftTreeNodesEnum.Category_Photos);
            LeftMenuDetailViewModel photolestmenu = (mediaItem != null) ? mediaItem.FirstOrDefault() : null;
            if (photolestmenu == null)
                return;
            int categoryTotalCount = 0;

            PhotosViewModel photoControl = null;
            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(IdentifyKey))
            {
                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[IdentifyKey];
                if (ctls.ContainsKey(photolestmenu.MenuTitle))
                {
                    photoControl = ctls[photolestmenu.MenuTitle] as PhotosViewModel;
                    photoControl.ClearSelectItems();

                }
                else
                {
                    photoControl = new PhotosViewModel(IdentifyKey,false);
                    if (!ctls.ContainsKey(photolestmenu.MenuTitle))
                        ctls.Add(photolestmenu.MenuTitle, photoControl);
                }
            }
            else
            {
                Dictionary<string, ViewModelBase> ctls = new Dictionary<string, ViewModelBase>();
                photoControl = new PhotosViewModel(IdentifyKey,false);
                ctls.Add(photolestmenu.MenuTitle, photoControl);
                this.DevicesViewModel.DictionaryDeviceControl.Add(IdentifyKey, ctls);
            }
            if (photoControl != null)
            {
                // A count of 0 hides the badge; a count of 12 shows it with the text "12".
                categoryTotalCount = photoControl.photoCount;
                if (categoryTotalCount == 0)
                {
                    photolestmenu.VisibilityContentCount = System.Windows.Visibility.Hidden;
                }
                else
                {
                    photolestmenu.VisibilityContentCount = System.Windows.Visibility.Visible;
                    photolestmenu.ContentCount = categoryTotalCount.ToString();
                }
            }
        }

        /// <summary>
        /// Load VoiceMemos data
        /// </summary>
        /// <param name="IdentifyKey">Serialnumber for Ipod</param>
        private void LoadVoiceMemosData(string IdentifyKey)
        {
            // Applies the same badge rule as LoadPhotoInfo to the Voice Memos entry. A view model
            // is created only when the device already has a control dictionary; otherwise nothing
            // is cached or shown. In IPodLoadFinish the dictionary exists here when LoadPhotoInfo
            // has just run for the same device.
            if (string.IsNullOrEmpty(IdentifyKey))
                return;
            if (this.DevicesViewModel == null)
                return;
            if (this.DevicesViewModel.DictionaryLeftMenu == null)
                return;
            ObservableCollection<LeftMenuDetailViewModel> leftmenuCollection = this.DevicesViewModel.DictionaryLeftMenu[IdentifyKey];
            if (leftmenuCollection == null)
                return;
            IEnumerable<LeftMenuDetailViewModel> voicememosItem =
                        leftmenuCollection.Where(m => m.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos);
            LeftMenuDetailViewModel melestmenu = (voicememosItem != null) ? voicememosItem.FirstOrDefault() : null;
            if (melestmenu == null)
                return;
            int categoryTotalCount = 0;

            VoiceMemosViewModel voicememosControl = null;
            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(IdentifyKey))
            {
                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[IdentifyKey];
                if (ctls != null)
                {
                    if (ctls.ContainsKey(melestmenu.MenuTitle))
                    {
                        voicememosControl = ctls[melestmenu.MenuTitle] as VoiceMemosViewModel;
                    }
                    else
                    {
                        voicememosControl = new VoiceMemosViewModel(IdentifyKey);
                        if (!ctls.ContainsKey(melestmenu.MenuTitle))
                            ctls.Add(melestmenu.MenuTitle, voicememosControl);
                    }
                }
                if (voicememosControl != null)
                {
                    categoryTotalCount = voicememosControl.VoiceMemosCount;
                    if (categoryTotalCount == 0)
                    {
                        melestmenu.VisibilityContentCount = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        melestmenu.VisibilityContentCount = System.Windows.Visibility.Visible;
                        melestmenu.ContentCount = categoryTotalCount.ToString();
                    }
                }

            }
        }

        /// <summary>
        /// add no connected message
        /// </summary>
        public void SetNoConnectMessage(DeviceConnectType ConnectType)
        {
            // Changes the overlay prompt on the UI thread and does nothing if the view or its
            // NoConnectViewModel DataContext is missing. IPodLoadFinish passes loadingview while a
            // device loads, and DisconnetionDevice passes noconnect.
            if (NoConnectViewControl != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NoConnectViewModel connView = NoConnectViewControl.DataContext as NoConnectViewModel;
                    if (connView != null)
                    {

                        connView.updateConnectPrompt(ConnectType);

                    }
                }));
            }
        }
        #endregion

        #region Instence LeftMenu and Add Device Info.
        /// <summary>
        /// Create LeftMenu button and device media controls
        /// </summary>
        /// <param name="ipod"></param>
        public void CreateSoftWareMainMenu(IPod pod,bool IsFirst)
        {
            // Builds a device's left menu once per serial; if DictionaryLeftMenu already has the
            // serial, nothing changes. Entries are added in a fixed order, each gated by software
            // feature flags and device capabilities, and the finished collection is stored under
            // the serial. Any exception is logged and leaves the device without a stored menu.
            try
            {
                // Shared singleton; this is where DevicesViewModel, used by most other methods,
                // first gets a value.
                DevicesViewModel = DeviceViewModel.getInstence();

                SoftwareInfo software = SoftwareInfo.getInstence();
                ObservableCollection<LeftMenuDetailViewModel> MenuCollection = new ObservableCollection<LeftMenuDetailViewModel>();
                //Load MenuInfo of Current selected device

                if (DevicesViewModel.DictionaryLeftMenu == null)
                    DevicesViewModel.DictionaryLeftMenu = new Dictionary<string, ObservableCollection<LeftMenuDetailViewModel>>();
                // The dictionaries may have been nulled by DisconnetionDevice after the last
                // device left, so they are recreated here.
                if (DevicesViewModel.DictionaryDeviceControl == null)
                    DevicesViewModel.DictionaryDeviceControl = new Dictionary<string, Dictionary<string, ViewModelBase>>();

                //Load Left LeftMenu
                string IdentifyKey = pod.DeviceInfo.SerialNumber;

                if (!DevicesViewModel.DictionaryLeftMenu.ContainsKey(IdentifyKey))
                {
                    string Image_Summary = "Image_Summary";
                    // Summary comes first and is the only entry created selected (see
                    // CreateMenuItem); it shows no file count.
                    CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Summary, Image_Summary, false);

                    if (software.IsSupportMedia)
                    {
                        // Express builds get no Playlist entry; Music is added for every
                        // media-capable build.
                        if (software.ProgramBaseInfo.AppType != ToolsHelper.RegisterInfo.ProgramType.Express)
                        {
                            CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Playlist, "Image_Playlist", true);
                        }
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Music, "Image_Music", true);
                    }
                    if (software.IsSupportMedia && pod.DeviceInfo.IsSupportVideo)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Movies, "Image_Movies", true);
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_TVShow, "Image_TVShow", true);
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_MusicVideo, "Image_MusicVideo", true);
                    }

                    if (software.IsSupportMedia && pod.DeviceInfo.IsSupportiPodcast)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_PodCasts, "Image_PodCasts", true);
                    }

                    if (software.IsSupportMedia && pod.DeviceInfo.IsSupportiTunesU)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_iTunesU, "Image_iTunesU", true);

                    }
                    // Applications appear only for iOS devices that are not on a Wi-Fi connection.
                    if (pod.DeviceInfo.IsIosDevice && software.IsSupportApp && pod.PodConnectType != IPhoneConnector.ConnetTypeEnum.WifiConnect)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Applications, "Image_Applications", true);
                    }
                    if (software.IsSupportMedia && pod.DeviceInfo.IsIosDevice)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_iBooks, "Image_iBooks", true);

                    }
                    if (software.IsSupportPhoto)
                    {
                         // Photos need device version 4.0.0 or later: "3.1.3" compares lower and
                         // gets no entry, while "5.0" qualifies. A version string that Version
                         // cannot parse throws, the outer catch logs it, and the device gets no
                         // stored menu.
                         Version enumVersion = new Version("4.0.0");
                         Version recogVersion = new Version(pod.DeviceInfo.Version);
                         if (recogVersion >= enumVersion)  // iOS4.0 or later
                         {
                             CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Photos, "Image_Photos", true);
                         }
                    }
                    if (software.IsSupportMedia)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Audiobook, "Image_Audiobook", true);
                        if (pod.DeviceInfo.IsSupportRingtone)
                        {
                            CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Ringtone, "Image_Ringtone", true);
                        }
                    }

                    if (pod.DeviceInfo.IsIosDevice)
                    {
                        if (software.IsSupportMedia)
                        {
                            CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_VoiceMemos, "Image_VoiceMemos", true);
                        }
                        if (software.IsSupportFileSystem)
                        {
                            // File system and storage entries pass false, so their file counts
                            // stay hidden.
                            CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_FileSystem, "Image_FileSystem", false);
                        }
                    }
                    if (software.IsSupportStorage && pod.DeviceInfo.IsIosDevice)
                    {
                        CreateMenuItem(ref MenuCollection, IdentifyKey, LeftTreeNodesEnum.Category_Storage, "Image_Storage", false);
                    }
                    // Stores the finished collection under the serial; later lookups,
                    // ChangeLeftMenu and CalculateFileCount all read it from here.
                    if (DevicesViewModel.DictionaryLeftMenu != null && !DevicesViewModel.DictionaryLeftMenu.ContainsKey(IdentifyKey))
                    {
                        DevicesViewModel.DictionaryLeftMenu.Add(IdentifyKey, MenuCollection);
                    }
                    
                    if (DevicesViewModel.DictionaryLeftMenu == null)
                        DevicesViewModel.DictionaryLeftMenu = new Dictionary<string, ObservableCollection<LeftMenuDetailViewModel>>();
                    if (DevicesViewModel.DictionaryLeftMenu != null && !DevicesViewModel.DictionaryLeftMenu.ContainsKey(IdentifyKey))
                    {
                        DevicesViewModel.DictionaryLeftMenu.Add(IdentifyKey, MenuCollection);
                    }
                }


            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }
        }

        private void RegisterDevice(string identify)
        {
            // Looks up the device by key and loads its registration info by serial number; an
            // unknown key is ignored.
            IPod pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            if (pod != null)
            {
                string serialnumber = pod.DeviceInfo.SerialNumber;
                DeviceRegInfo device = DeviceRegInfo.getInstence();
                device.GetDeviceRegIniInfoByKey(serialnumber,true);
            }
        }

        #region Create menu methods

        /// <summary>
        /// Create Left Menu.
        /// </summary>
        /// <param name="MenuCollection"></param>
        /// <param name="IdentifyKey"></param>
        /// <param name="TextKey"></param>
        /// <param name="IcoKey"></param>
        private void CreateMenuItem(ref ObservableCollection<LeftMenuDetailViewModel> MenuCollection, string IdentifyKey, TransferUI.Utilities.LeftTreeNodesEnum TextKey, string IcoKey, bool IsCalculate)
        {
            try
            {
                // Builds one left-menu entry. The title is the resource named after the enum value
                // (for example Category_Music), the icon comes from IcoKey, and the hover icon
                // from IcoKey plus "2" ("Image_Music" gives "Image_Music2"). The count starts at
                // "0" and is hidden when IsCalculate is false. Failures are logged and the entry
                // is skipped.
                MainMenuEntity mainMenu = new MainMenuEntity();
                if (!IsCalculate)
                {
                    mainMenu.VisibilityFileCount = System.Windows.Visibility.Hidden;
                }
                mainMenu.IsCalculate = IsCalculate;
                mainMenu.IdentifyKey = IdentifyKey;
                mainMenu.TitleName = LanguageResManager.GetResourceValue(TextKey.ToString());
                // Summary starts selected, which is how ChangeLeftMenu finds a default entry for a
                // new device.
                if (TextKey == LeftTreeNodesEnum.Category_Summary)
                {
                    mainMenu.SelectMenu = true;
                }
                mainMenu.ResKeyName = TextKey;
                mainMenu.MenuIcon = LanguageResManager.GetResourceValue(IcoKey);
                mainMenu.MenuHoveIcon = LanguageResManager.GetResourceValue(IcoKey + "2");
                mainMenu.FilesCount = "0";

                LeftMenuDetailViewModel detailViewModel = new LeftMenuDetailViewModel(mainMenu);
                if (TextKey == LeftTreeNodesEnum.Category_Summary)
                {


                    // If the currently selected tab belongs to this device, the toolbar switches
                    // to the Summary entry's commands at once.
                    var headTab = this.TabButtonControlList.Where(t => t.IsSelectTab == true);
                    if (headTab != null && headTab.Count() > 0)
                    {
                        TabHeaderViewModel tabheader = headTab.First();
                        if (tabheader.DeviceIdentity == IdentifyKey)
                        {
                            //Load default Summary view.
                            Commands = detailViewModel.Commands;
                            
                        }
                    }
                }
                MenuCollection.Add(detailViewModel);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }
        }

        /// <summary>
        /// Left menu Click event.
        /// </summary>
        /// <param name="SelLeftMenu">Current selected menu</param>
        public void OnSelectChangedLeftMenu(LeftMenuDetailViewModel SelLeftMenu)
        {
            //show control
            if (SelLeftMenu.IsSelected)
            {
                // Runs only for the entry that became selected. If the settings view is showing,
                // the device's cached settings view model reloads its config and shows its summary
                // reload control first.
                if (LoadControl is SettingView)
                {
                    SettingViewModel settingVM = GetSettingViewModel(SelLeftMenu.IdentifyKey);
                    if (settingVM != null)
                    {
                        settingVM.SetConfigInfo();
                        settingVM.HideSummaryReLoad(System.Windows.Visibility.Visible);
                    }
                }

                // Each case below reuses the view model cached in DictionaryDeviceControl under
                // the device serial and the entry title when there is one, and otherwise creates
                // and caches one. It then puts a new view on LoadControl and updates commands and
                // the footer. After the switch, Summary and Playlist use the full control panel
                // and every other entry the media panel.
                MainViewManager mainManager = MainViewManager.getInstence();
                MainWindow mainwidow = mainManager.MainWindowObject;

                #region Calculator Total number of the current category
                //Calculator Total information
                long TotalSizes = 0;
                int TotalItems = 0;
                long TotalTimes = 0;
                // NavTitle changes before the view does; Summary keeps the old title, but its
                // navigation header is collapsed below.
                MatchNavTitle(SelLeftMenu.MenuResKey);
                switch (SelLeftMenu.MenuResKey)
                {
                    // 摘要
                    case LeftTreeNodesEnum.Category_Summary:
                        {
                            DeviceInfoViewModel devInfoVm = null;
                            IsLoadMedia = false;
                            CurrViewlayout = ViewLayout.Routine;
                            DeviceInfoView deviceInfoView = new DeviceInfoView();
                            // Summary only reuses a DeviceInfoViewModel cached by
                            // LoadDeviceInfoControl; without one the view gets a null DataContext.
                            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                            {
                                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                if (ctls != null && ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                {
                                    devInfoVm = ctls[SelLeftMenu.MenuTitle] as DeviceInfoViewModel;
                                }
                            }

                            NavVisible = System.Windows.Visibility.Collapsed;
                            deviceInfoView.DataContext = devInfoVm;
                            LoadControl = deviceInfoView;
                            Commands = SelLeftMenu.Commands;
                            DropCommand = SelLeftMenu.DropCommand;
                            TotalTextInfo = "";
                        }
                        break;
                    //播放列表 
                    case LeftTreeNodesEnum.Category_Playlist:
                        {
                            CurrViewlayout = ViewLayout.Routine;
                            TotalVisibility = System.Windows.Visibility.Visible;
                            PlayListViewModel playListVm = null;
                            PlayListView playListView = new PlayListView();
                            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                            {
                                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                if (ctls != null)
                                {
                                    if (ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                    {
                                        playListVm = ctls[SelLeftMenu.MenuTitle] as PlayListViewModel;
                                        // A reused playlist model is refreshed on every visit; a
                                        // new one is tied to the new view's grid, so mediaListview
                                        // keeps pointing at the view from the first selection.
                                        playListVm.RefreshMasterplayListvm();
                                    }
                                    else
                                    {
                                        playListVm = new PlayListViewModel(SelLeftMenu.IdentifyKey);
                                        playListVm.mediaListview = playListView.PlayListDateView;
                                        ctls.Add(SelLeftMenu.MenuTitle, playListVm);
                                    }
                                }
                            }
                            else
                            {
                                playListVm = new PlayListViewModel(SelLeftMenu.IdentifyKey);
                                playListVm.mediaListview = playListView.PlayListDateView;
                                Dictionary<string, ViewModelBase> ctls = new Dictionary<string, ViewModelBase>();
                                ctls.Add(SelLeftMenu.MenuTitle, playListVm);
                                this.DevicesViewModel.DictionaryDeviceControl.Add(SelLeftMenu.IdentifyKey, ctls);
                            }
                            
                            playListView.DataContext = playListVm;
                            LoadControl = playListView;
                            // A pending search is cancelled and the shared search box reset when
                            // the category is reopened.
                            if (playListVm.IsSearch)
                            {
                                playListVm.IsSearch = false;
                                ToolsHelperView.ResetSearchText();
                            }
                            Commands = SelLeftMenu.Commands;
                            DropCommand = SelLeftMenu.DropCommand;
                            // Totals sum byte counts and play seconds; two tracks of 3 MB and 200
                            // s each give 2 items, 400 s and 6 MB. An empty playlist yields zeros
                            // and thus an empty footer.
                            if(playListVm.PlaylistMediaTracks != null && playListVm.PlaylistMediaTracks.Count >0)
                            {
                                TotalItems = playListVm.PlaylistMediaTracks.Count;
                                TotalSizes = playListVm.PlaylistMediaTracks.Sum(s => s.ByteCount);
                                TotalTimes = playListVm.PlaylistMediaTracks.Sum(s => s.TimeSeconds);
                            }
                            TotalMediaInfo(TotalItems, TotalTimes, TotalSizes);
                        }
                        break;
                    //Music
                    case LeftTreeNodesEnum.Category_Music:
                    //Movies
                    case LeftTreeNodesEnum.Category_Movies:
                    //TvShow
                    case LeftTreeNodesEnum.Category_TVShow:
                    //MusicVideo
                    case LeftTreeNodesEnum.Category_MusicVideo:
                    //PodCast
                    case LeftTreeNodesEnum.Category_PodCasts:
                    //iTunesU
                    case LeftTreeNodesEnum.Category_iTunesU:
                    //iBook
                    case LeftTreeNodesEnum.Category_iBooks:
                    //Audiobook
                    case LeftTreeNodesEnum.Category_Audiobook:
                    //Ringtone
                    case LeftTreeNodesEnum.Category_Ringtone:
                        {
                            CurrViewlayout = ViewLayout.Routine;
                            //iBook not funtion routine&filter 

                            if (SelLeftMenu.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                            {
                                // iBooks cannot use the routine or filter layouts, so both toggles
                                // are off; the other media categories turn them on.
                                this.RoutineEnabled = false;
                                this.FilterEnabled = false;
                            }
                            else
                            {
                                this.RoutineEnabled = true;
                                this.FilterEnabled = true;
                                IsLoadMedia = true;
                            }
                            
                            this.IsSelList = true;
                            MediaListViewModel deviceViewModel = null;
                            TotalVisibility = System.Windows.Visibility.Visible;
                            // iBooks get their own view below; the MediaListView built here is
                            // used for every other media category.
                            MediaListView mediaListview = new MediaListView(SelLeftMenu);
                            iBooksView iBooksListView = null;
                            if (SelLeftMenu.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                            {
                                iBooksListView = new iBooksView();
                            }
                            try
                            {
                                if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                                {
                                    Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                    if (ctls != null)
                                    {
                                        if (ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                        {
                                            deviceViewModel = ctls[SelLeftMenu.MenuTitle] as MediaListViewModel;
                                        }
                                        else
                                        {
                                            // A newly created model is cached further down, once
                                            // the view's DataContext has been set.
                                            deviceViewModel = new MediaListViewModel(SelLeftMenu.IdentifyKey, SelLeftMenu.MenuResKey);
                                        }
                                    }
                                    else
                                    {
                                        deviceViewModel = new MediaListViewModel(SelLeftMenu.IdentifyKey, SelLeftMenu.MenuResKey);
                                    }

                                }
                                else
                                {
                                    deviceViewModel = new MediaListViewModel(SelLeftMenu.IdentifyKey, SelLeftMenu.MenuResKey);
                                }
                                // Selections from the previous visit are cleared on every open,
                                // for new and reused models alike.
                                deviceViewModel.CleanSelectItems();
                            }
                            catch (Exception ex)
                            {
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                            }


                            if (deviceViewModel != null)
                            {
                                if (SelLeftMenu.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                                {
                                    iBooksListView.DataContext = deviceViewModel;
                                }
                                else
                                {
                                    mediaListview.DataContext = deviceViewModel;
                                }
                                if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                                {
                                    Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                    if (null != ctls)
                                    {
                                        if (!ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                        {
                                            ctls.Add(SelLeftMenu.MenuTitle, deviceViewModel);
                                        }
                                            
                                    }
                                    else
                                    {
                                        ctls = new Dictionary<string, ViewModelBase>();
                                        ctls.Add(SelLeftMenu.MenuTitle, deviceViewModel);
                                        this.DevicesViewModel.DictionaryDeviceControl.Add(SelLeftMenu.IdentifyKey, ctls);
                                    }

                                }
                                else
                                {
                                    Dictionary<string, ViewModelBase> ctls = new Dictionary<string, ViewModelBase>();
                                    ctls.Add(SelLeftMenu.MenuTitle, deviceViewModel);
                                    this.DevicesViewModel.DictionaryDeviceControl.Add(SelLeftMenu.IdentifyKey, ctls);

                                }
                                if (SelLeftMenu.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                                {
                                    try
                                    {
                                        LoadControl = iBooksListView;
                                        bool IsExistBooks = false;
                                        // The iBooks flag comes from the applications view model
                                        // cached under the enum name Category_Applications;
                                        // without one, IsExistBooks keeps its earlier value.
                                        Dictionary<string, ViewModelBase> ctlsApp = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                        if (ctlsApp != null)
                                        {
                                            string categoryTitle = LeftTreeNodesEnum.Category_Applications.ToString();
                                            if (ctlsApp.ContainsKey(categoryTitle))
                                            {
                                                ApplicationViewModel appViewModel = ctlsApp[categoryTitle] as ApplicationViewModel;
                                                if (appViewModel != null)
                                                {
                                                    IsExistBooks = CheckIsExistiBooks(appViewModel);
                                                    deviceViewModel.IsExistBooks = IsExistBooks;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                                    }

                                }
                                else
                                {
                                    LoadControl = mediaListview;
                                }
                                    
                            }

                            if (deviceViewModel.IsSearch)
                            {
                                deviceViewModel.IsSearch = false;
                                ToolsHelperView.ResetSearchText();
                            }
                            Commands = SelLeftMenu.Commands;
                            DropCommand = SelLeftMenu.DropCommand;
                            // The media model receives the entry's drop command as well as the
                            // window.
                            deviceViewModel.DropCommand = SelLeftMenu.DropCommand;
                            // Calculator Total information
                            if (deviceViewModel.AllSelectTracks != null && deviceViewModel.AllSelectTracks.Count > 0)
                            {
                                TotalItems = deviceViewModel.AllSelectTracks.Count;
                                TotalSizes = deviceViewModel.AllSelectTracks.Sum(s => s.ByteCount);
                                TotalTimes = deviceViewModel.AllSelectTracks.Sum(s => s.TimeSeconds);
                            }
                            TotalMediaInfo(TotalItems, TotalTimes, TotalSizes);
                        }
                        break;
                    // VoiceMemos
                    case LeftTreeNodesEnum.Category_VoiceMemos:
                        {
                            CurrViewlayout = ViewLayout.Routine;
                            FilterEnabled = false;
                            RoutineEnabled = false;
                            TotalVisibility = System.Windows.Visibility.Visible;
                            // Voice memos disable both layout toggles and mark media as loaded.
                            if (!IsLoadMedia)
                            {
                                IsLoadMedia = true;
                            }
                            VoiceMemosViewModel voiceMemosViewModel = null;
                            VoiceMemosView voiceMemosView = new VoiceMemosView();
                            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                            {
                                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                if (ctls != null)
                                {
                                    if (ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                    {
                                        voiceMemosViewModel = ctls[SelLeftMenu.MenuTitle] as VoiceMemosViewModel;
                                        voiceMemosViewModel.CleanSelectItems();
                                    }
                                    else
                                    {
                                        voiceMemosViewModel = new VoiceMemosViewModel(SelLeftMenu.IdentifyKey);
                                        ctls.Add(SelLeftMenu.MenuTitle, voiceMemosViewModel);

                                    }
                                }
                            }
                            else
                            {
                                voiceMemosViewModel = new VoiceMemosViewModel(SelLeftMenu.IdentifyKey);
                                Dictionary<string, ViewModelBase> ctls = new Dictionary<string, ViewModelBase>();
                                ctls.Add(SelLeftMenu.MenuTitle, voiceMemosViewModel);
                                this.DevicesViewModel.DictionaryDeviceControl.Add(SelLeftMenu.IdentifyKey, ctls);
                            }
                            voiceMemosView.DataContext = voiceMemosViewModel;
                            LoadControl = voiceMemosView;
                            Commands = SelLeftMenu.Commands;
                            DropCommand = SelLeftMenu.DropCommand;
                            voiceMemosViewModel.DropCommand = SelLeftMenu.DropCommand;
                            //Calculator Total information
                            if (voiceMemosViewModel.VoiceMemosDetailCollection != null)
                            {
                                TotalItems = voiceMemosViewModel.VoiceMemosDetailCollection.Count;
                                // TotalSizes here holds the summed Time values and TotalTimes the
                                // summed Size values; passed in this order, they fill
                                // TotalMediaInfo's times and sizes parameters respectively.
                                TotalSizes = voiceMemosViewModel.VoiceMemosDetailCollection.Sum(v => v.Time);
                                TotalTimes = voiceMemosViewModel.VoiceMemosDetailCollection.Sum(v => v.Size);
                            }
                            TotalMediaInfo(TotalItems, TotalSizes, TotalTimes);
                        }
                        break;
                    //Applications
                    case LeftTreeNodesEnum.Category_Applications:
                        {
                            FilterEnabled = false;
                            CurrViewlayout = ViewLayout.Routine;
                            RoutineEnabled = false;
                            ApplicationView appView = new ApplicationView();
                            ApplicationViewModel appViewModel = null;
                            // Applications open only when the device already has a control
                            // dictionary; otherwise the right-hand view stays as it was.
                            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                            {
                                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                if (ctls != null)
                                {
                                    if (ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                    {
                                        appViewModel = ctls[SelLeftMenu.MenuTitle] as ApplicationViewModel;
                                        appViewModel.CleanSelectItems();
                                    }
                                    else
                                    {
                                        appViewModel = new ApplicationViewModel(SelLeftMenu.IdentifyKey);
                                        ctls.Add(SelLeftMenu.MenuTitle, appViewModel);
                                    }
                                }
                                appView.DataContext = appViewModel;
                                LoadControl = appView;
                                Commands = SelLeftMenu.Commands;
                                DropCommand = SelLeftMenu.DropCommand;
                                appViewModel.DropCommand = SelLeftMenu.DropCommand;
                                //Calculator Total information
                                appViewModel.SetAppTotalSize(false);
                            }
                        }
                        break;
                    //photos
                    case LeftTreeNodesEnum.Category_Photos:
                        {
                            FilterEnabled = false;
                            CurrViewlayout = ViewLayout.Routine;
                            RoutineEnabled = false;
                            PhotosViewModel photosViewModel = null;
                            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(SelLeftMenu.IdentifyKey))
                            {
                                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[SelLeftMenu.IdentifyKey];
                                if (ctls != null)
                                {
                                    if (ctls.ContainsKey(SelLeftMenu.MenuTitle))
                                    {
                                        photosViewModel = ctls[SelLeftMenu.MenuTitle] as PhotosViewModel;
                                        photosViewModel.TotalCollection();
                                        photosViewModel.ClearSelectItems();
                                    }
                                    else
                                    {
                                        photosViewModel = new PhotosViewModel(SelLeftMenu.IdentifyKey, true);
                                        ctls.Add(SelLeftMenu.MenuTitle, photosViewModel);
                                    }
                                }

                                PhotosView photoView = new PhotosView();
                                photoView.DataContext = photosViewModel;
                                LoadControl = photoView;
                                Commands = SelLeftMenu.Commands;
                                // Photos clear the window-level drop command while they are shown.
                                DropCommand = null;
                            }
                        }
                        break;

                    // Entries without a case, such as file system and storage, only swap the
                    // toolbar and drop commands; the right-hand control stays unchanged.
                    default:
                        Commands = SelLeftMenu.Commands;
                        DropCommand = SelLeftMenu.DropCommand;
                        break;
                }
                #endregion

                // Summary and Playlist get the full control panel; every other entry passes its
                // key to MediaControlPanel.
                if (SelLeftMenu.MenuResKey == LeftTreeNodesEnum.Category_Summary || SelLeftMenu.MenuResKey == LeftTreeNodesEnum.Category_Playlist)
                {
                    mainwidow.FullControlPanel();
                }
                else
                {
                    mainwidow.MediaControlPanel(SelLeftMenu.MenuResKey);
                }
               
            }

        }


       //Match right title.
        private void MatchNavTitle(LeftTreeNodesEnum treeNode)
        {
            // Maps the entry key to a fixed English navigation title; Summary and unlisted keys
            // leave NavTitle as it was.
            switch (treeNode)
            {
               case LeftTreeNodesEnum.Category_Summary:
                    break;
                case LeftTreeNodesEnum.Category_Playlist:
                    this.NavTitle = "Playlist";
                    break;
                case LeftTreeNodesEnum.Category_Music:
                    this.NavTitle = "Music";
                    break;
                case LeftTreeNodesEnum.Category_Movies:
                    this.NavTitle = "Movies";
                    break;
                case LeftTreeNodesEnum.Category_TVShow:
                    this.NavTitle = "TV Shows";
                    break;
                case LeftTreeNodesEnum.Category_MusicVideo:
                    this.NavTitle = "Music Videos ";
                    break;
                case LeftTreeNodesEnum.Category_PodCasts:
                    this.NavTitle = "Podcasts";
                    break;
                case LeftTreeNodesEnum.Category_iTunesU:
                    this.NavTitle = "iTunes U";
                    break;
                case LeftTreeNodesEnum.Category_Audiobook:
                    this.NavTitle = "Audiobooks";
                    break;
                case LeftTreeNodesEnum.Category_Ringtone:
                    this.NavTitle = "Ringtones";
                    break;
                case LeftTreeNodesEnum.Category_iBooks:
                    this.NavTitle = "iBooks";
                    break;
                case LeftTreeNodesEnum.Category_VoiceMemos:
                    this.NavTitle = "Voice Memos";
                    break;
                case LeftTreeNodesEnum.Category_Applications:
                    this.NavTitle = "Applications";
                    break;
                case LeftTreeNodesEnum.Category_Photos:
                    this.NavTitle = "Photos";
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Get SettingViewModel
        /// </summary>
        /// <param name="IdentifyKey"></param>
        /// <returns></returns>
        private SettingViewModel GetSettingViewModel(string IdentifyKey)
        {
            // Returns the settings view model cached under the literal key "setting" for the
            // device, or null for an empty key, a device without cached controls, or no such
            // entry.
            SettingViewModel setViewModel = null;
            if (!string.IsNullOrEmpty(IdentifyKey))
            {
                if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(IdentifyKey))
                {
                    Dictionary<string, ViewModelBase> ctls = DevicesViewModel.DictionaryDeviceControl[IdentifyKey];
                    if (ctls.ContainsKey("setting"))
                    {
                        setViewModel = ctls["setting"] as SettingViewModel;
                    }
                }
            }
            return setViewModel;
        }


       #endregion

        #endregion  LeftMenu 

        #endregion 
        #region Methods
        /// <summary>
        /// Showing the total information of display
        /// </summary>
        /// <param name="items">Total Items</param>
        /// <param name="times">TotalTimes</param>
        /// <param name="sizes">TotalSizes</param>
        public void TotalMediaInfo(int items, long times, long sizes)
        {
            // Uses two decimal places for the size; ChangeLeftMenu calls the four-argument
            // overload with 1 for playlists and media lists.
            ShowTotalMedia(items, times, sizes,2);
        }

        public void TotalMediaInfo(int items, long times, long sizes, int decimalPoints)
        {
            ShowTotalMedia(items, times, sizes, decimalPoints);
        }


        /// <summary>
        /// Showing the total information of display
        /// </summary>
        /// <param name="items"></param>
        /// <param name="times"></param>
        /// <param name="sizes"></param>
        private void ShowTotalMedia(int items, long times, long sizes,int decimalPoints)
        {
            // Builds the footer from an item count with a singular or plural suffix, then the
            // duration text and the size text with the given decimals. Zero items and zero bytes
            // give an empty footer; zero items with some bytes skip the count part. With items 3,
            // the footer starts with 3 followed by the plural resource.
            if (items == 0 && sizes == 0)
            {
                TotalTextInfo = "";
            }
            else
            {
                StringBuilder stbTotal = new StringBuilder();
                if (items > 1)
                {
                    stbTotal.Append(items + LanguageResManager.GetResourceValue("Message_MainWindowCount_Items"));
                }
                else if (items == 1)
                {
                    stbTotal.Append(items + LanguageResManager.GetResourceValue("Message_MainWindowCount_Item"));
                }
                stbTotal.Append(GarviVo.Parsers.Helpers.GetTimeString(times, false) + " " + CommonTool.GetFileSizeString(sizes,decimalPoints,true));

                string totalText = stbTotal.ToString();
                // The helper's English unit words are replaced with localized text after the whole
                // string is built, so every occurrence of each unit is covered.
                totalText = totalText.Replace("seconds", LanguageResManager.GetResourceValue("Message_MainWindowCount_Seconds"));
                totalText = totalText.Replace("minutes", LanguageResManager.GetResourceValue("Message_MainWindowCount_Minutes"));
                totalText = totalText.Replace("hours", LanguageResManager.GetResourceValue("Message_MainWindowCount_Hours"));

                TotalTextInfo = totalText;
            }
        }

        /// <summary>
        ///  Show tab on main window
        /// </summary>
        /// <param name="?"></param>
        private TabHeaderViewModel CreateiTunesLibTabInfo()
        {
            // Builds the iTunes library tab: no close button, marked IsiTunesLib, with an identity
            // taken from the current time formatted as text. It is inserted at index 0, ahead of
            // device tabs, and clicking it goes through ClickMenuDevice with that identity.
            TabHeaderViewModel TabHeaderView = new TabHeaderViewModel();
            TabHeaderView.DeviceImgPath = "/Resources/Image/Common/itunes1.png";
            TabHeaderView.DeviceSelImgPath = "/Resources/Image/Common/itunes2.png";
            TabHeaderView.DeviceName = LanguageResManager.GetResourceValue("iTunesLibrary_ConnTips_tabTitle");
            TabHeaderView.IsExitVisible = Visibility.Collapsed;
            TabHeaderView.IsNoConnect = false;
            TabHeaderView.IsiTunesLib = true;
            TabHeaderView.DeviceIdentity = DateTime.Now.ToString("yyyyMMddHHMMss");
            TabHeaderView.ClickTabCommand = new RelayCommand(param => ClickMenuDevice(TabHeaderView.DeviceIdentity));
            this.TabButtonControlList.Insert(0, TabHeaderView);

            return TabHeaderView;
        }

        private void LoadDeviceInfoControl(string Serialnumber, LeftMenuDetailViewModel menuviewmodel)
        {
            try
            {
                
                // Shows the Summary page for a device. It reuses the cached DeviceInfoViewModel,
                // or creates one from the device's tab, loads its info and caches it under the
                // menu title. When no tab matches the serial, the view is shown without a
                // DataContext. An inner failure is logged and the view still shows; an outer
                // failure skips showing it.
                DeviceInfoView devinfoControl = new DeviceInfoView();
                if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(Serialnumber))
                {
                    Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[Serialnumber];
                    if (ctls.ContainsKey(menuviewmodel.MenuTitle))
                    {
                        DeviceInfoViewModel devInfoVm = ctls[menuviewmodel.MenuTitle] as DeviceInfoViewModel;
                        devinfoControl.DataContext = devInfoVm;
                    }
                    else
                    {
                        //Add SeriesName of Ipod
                        IEnumerable<TabHeaderViewModel> ieTabHead = this.TabButtonControlList.Where(t => t.DeviceIdentity == Serialnumber);
                        if (ieTabHead != null && ieTabHead.Count() > 0)
                        {
                            TabHeaderViewModel tabHeadVM = ieTabHead.First();
                            DeviceInfoViewModel devInfoVm = new DeviceInfoViewModel(Serialnumber, tabHeadVM);
                            //Load Device Information
                            devInfoVm.LoadDeviceInfo();
                            devinfoControl.DataContext = devInfoVm;
                            ctls.Add(menuviewmodel.MenuTitle, devInfoVm);
                        }


                    }
                }
                else
                {
                    IEnumerable<TabHeaderViewModel> ieTabHead = this.TabButtonControlList.Where(t => t.DeviceIdentity == Serialnumber);
                    if (ieTabHead != null && ieTabHead.Count() > 0)
                    {
                        TabHeaderViewModel tabHeadVM = ieTabHead.First();
                        try
                        {
                            DeviceInfoViewModel devInfoVm = new DeviceInfoViewModel(Serialnumber, tabHeadVM);
                            //Load Device Information.
                            devInfoVm.LoadDeviceInfo();
                            devinfoControl.DataContext = devInfoVm;
                            Dictionary<string, ViewModelBase> ctls = new Dictionary<string, ViewModelBase>();
                            ctls.Add(menuviewmodel.MenuTitle, devInfoVm);
                            this.DevicesViewModel.DictionaryDeviceControl.Add(Serialnumber, ctls);
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                        }

                    }

                }
                LoadControl = devinfoControl;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }
        }

       /// <summary>
       /// Refresh and load left menu info.
       /// </summary>
        public void OnMenuButtonClick(TabHeaderViewModel tabheadViewmodel)
        {
            try
            {
                // Makes the tab current and updates the header first. For the iTunes library tab
                // it shows the library panel once its view model exists and the library file is
                // not marked damaged. For a device tab it hides the panel and shows that device's
                // left menu.
                _currTab = tabheadViewmodel;
                this.UpdateDeviceMenuInfo();
                if (tabheadViewmodel.IsiTunesLib == true)
                {
                    if (this.iTuneslibViewControl == null)
                    {
                        return;
                    }
                    if (this.iTuneslibViewControl.DataContext == null)
                    {
                        return;
                    }
                    MainViewManager mainManager = MainViewManager.getInstence();
                    // A damaged library file shows a repair prompt instead; the repair window
                    // opens only when the prompt returns true, and the panel is not shown in
                    // either case.
                    if (mainManager.IsItlDamage)
                    {
                        if (RepairiTunesLibrary.OpeniTunesLibraryTipsWindow())
                        {
                            RepairiTunesLibrary.OpenItlDamageFileWindows();
                        }
                        return;
                    }
                    iTunesLibViewModel iTuneslibVM = this.iTuneslibViewControl.DataContext as iTunesLibViewModel;

                    IEnumerable<LeftMenuDetailViewModel> tempLeftMenuVM = iTuneslibVM.LeftMenuCollection.Where(l => l.IsSelected == true);
                    if (tempLeftMenuVM != null && tempLeftMenuVM.Count() > 0)
                    {
                        this.Commands = tempLeftMenuVM.First().Commands;
                        if (IsToiTunesData)
                        {
                            bool IsSelAudiobookType = false;
                            // The audiobook flag comes from comparing the selected entry's display
                            // title with the localized audiobook title, so both must come from the
                            // same language resources.
                            string audiobookCategoryTitle = LanguageResManager.GetResourceValue("iTunesLibrary_Menu_Audiobook");
                            //Load Selected Title
                            var selLeftMenuVMs = iTuneslibVM.LeftMenuCollection.Where(p => p.IsSelected == true);
                            if (selLeftMenuVMs != null)
                            {
                                var selLeftMenuVM = selLeftMenuVMs.First();
                                if (selLeftMenuVM.MenuDisplayTitle == audiobookCategoryTitle) IsSelAudiobookType = true;
                                iTuneslibVM.RefreshiTunesLibInfo(selLeftMenuVM.IdentifyKey, IsSelAudiobookType, IsToiTunesData);
                            }


                        }
                        iTuneslibVM.TotalMediaInfo(iTuneslibVM.ITunesLibMediaTracks);
                    }
                    // Setting this property also makes the search box visible.
                    this.iTunesLibPanel = System.Windows.Visibility.Visible;
                    return;


                }
                else
                {
                    //Close iTunesLibrary
                    this.iTunesLibPanel = System.Windows.Visibility.Hidden;
                    ChangeLeftMenu(tabheadViewmodel.DeviceIdentity);
                }


            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }

        }
        
       #region method
       
        /// <summary>
        /// Clear current viewmodel when device disconnetion.
        /// </summary>
       private void LogoutValues()
       {
           // Resets the window after the last device leaves. It clears the right-hand control,
           // footer, tabs, menu list and commands, nulls the menu list and commands, and forgets
           // the current tab. Commands is cleared before it is nulled, so it must not be null on
           // entry.
           LoadControl = null;
           TotalTextInfo = "";
           TabButtonControlList.Clear();
           LeftMenuDetailViewList.Clear();
           LeftMenuDetailViewList = null;
          
           Commands.Clear();
           Commands = null;
           _currTab = null;
           GC.Collect();
       }

       /// <summary>
       /// Set the device select status.
       /// </summary>
       /// <param name="tabHeadViewmodel"></param>
       private void SetTabSelect(TabHeaderViewModel TabHeadViewModel)
       {
            // Marks only the given tab as selected and shows its device menu; setting _currTab is
            // left to the caller.
            foreach (TabHeaderViewModel tab in this.TabButtonControlList) tab.IsSelectTab = tab == TabHeadViewModel;
            this.ChangeLeftMenu(TabHeadViewModel.DeviceIdentity);
       }

        /// <summary>
        /// Changed left MenuControl.
        /// </summary>
       private void ChangeLeftMenu(string DeviceIdentity)
       {
           #region other
           // Shows a device's left menu and rebuilds the right-hand view for its selected entry
           // from cached view models, on the UI thread. Nothing happens when no menus exist or the
           // device has none. Summary goes through LoadDeviceInfoControl; other entries need a
           // view model cached under their title, otherwise only the commands and the navigation
           // header change.
           if (this.DevicesViewModel.DictionaryLeftMenu == null || this.DevicesViewModel.DictionaryLeftMenu.Count == 0)
           {
               return;
           }

           if (this.DevicesViewModel.DictionaryLeftMenu.ContainsKey(DeviceIdentity))
           {
               Application.Current.Dispatcher.Invoke(new Action(() =>
               {
                   try
                   {
                       // Takes the cached collection itself, so each device's selection state
                       // survives tab switches.
                       this.LeftMenuDetailViewList = this.DevicesViewModel.DictionaryLeftMenu[DeviceIdentity.Trim()];
                   }
                   catch
                   {
                       this.LeftMenuDetailViewList = null;
                   }
                   if (this.LeftMenuDetailViewList != null)
                   {
                       foreach (LeftMenuDetailViewModel item in this.LeftMenuDetailViewList)
                       {
                           // Titles are read from resources again on every switch, so the menu
                           // follows the current language.
                           item.MenuDisplayTitle = LanguageResManager.GetResourceValue(item.MenuResKey.ToString());

                       }
                   }
                   if (this.LeftMenuDetailViewList == null)
                   {
                       return;
                   }
                   //Show selected loadControl 
                   this.LeftMenuDetailViewList = this.LeftMenuDetailViewList;
                   // The self-assignment just above raises the property change again so bindings
                   // re-read the list after its titles changed. The entry marked selected, Summary
                   // by default, then decides the view.
                   var leftMenuVM = this.LeftMenuDetailViewList.Where(m => m.IsSelected == true);
                   if (leftMenuVM != null && leftMenuVM.Count() > 0)
                   {
                       //Get defalut view
                       var tempMenuVM = leftMenuVM.First();

                       //Update commond toolbar
                       this.Commands = tempMenuVM.Commands;
                       this.DropCommand = tempMenuVM.DropCommand;
                       //Set Navigate Title
                       if (tempMenuVM.MenuResKey != LeftTreeNodesEnum.Category_Summary)
                       {
                           //Set NavigationColume visibility
                           this.NavVisible = System.Windows.Visibility.Visible;
                           if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(DeviceIdentity.Trim()))
                           {
                               Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[DeviceIdentity.Trim()];
                               if (ctls.ContainsKey(tempMenuVM.MenuTitle))
                               {
                                    if (tempMenuVM.MenuResKey == Utilities.LeftTreeNodesEnum.Category_VoiceMemos)
                                    {
                                        //Load voicememos view
                                        VoiceMemosView voiceMemosView = new VoiceMemosView();
                                        VoiceMemosViewModel voiceVM = ctls[tempMenuVM.MenuTitle] as VoiceMemosViewModel;
                                        // Selections are cleared when returning to voice memos;
                                        // the totals pass summed Time as times and summed Size as
                                        // sizes, the same order as in OnSelectChangedLeftMenu.
                                        voiceVM.ClearSelectVoiceMemos();
                                        voiceMemosView.DataContext = voiceVM;
                                        this.LoadControl = voiceMemosView;

                                        if (voiceVM.VoiceMemosDetailCollection != null && voiceVM.VoiceMemosDetailCollection.Count() > 0)
                                        {
                                            //Calculator Total information
                                            int TotalItems = voiceVM.VoiceMemosDetailCollection.Count();
                                            long TotalSizes = voiceVM.VoiceMemosDetailCollection.Sum(v => v.Time);
                                            long TotalTimes = voiceVM.VoiceMemosDetailCollection.Sum(v => v.Size);

                                            this.TotalMediaInfo(TotalItems, TotalSizes, TotalTimes);
                                        }
                                        else
                                        {
                                            this.TotalMediaInfo(0, 0, 0);
                                        }
                                    }
                                   else if (tempMenuVM.MenuResKey == Utilities.LeftTreeNodesEnum.Category_Applications)
                                    {
                                        //Load Applications views.
                                        ApplicationView appView = new ApplicationView();
                                        ApplicationViewModel appViewModel = ctls[tempMenuVM.MenuTitle] as ApplicationViewModel;
                                        appViewModel.ClearAppListSelect();
                                        appView.DataContext = appViewModel;
                                        this.LoadControl = appView;
                                        if (appViewModel.ApplicationCollection != null && appViewModel.ApplicationCollection.Count() > 0)
                                        {
                                            int TotalItems = appViewModel.ApplicationCollection.Count();
                                            // Application totals pass 0 seconds, so only the count
                                            // and the size carry information.
                                            long TotalSizes = appViewModel.GetAllAppSize(false);
                                            this.TotalMediaInfo(TotalItems, 0, TotalSizes);
                                        }
                                        else
                                        {
                                            this.TotalMediaInfo(0, 0, 0);
                                        }

                                         

                                    }
                                    else if (tempMenuVM.MenuResKey == Utilities.LeftTreeNodesEnum.Category_Playlist)
                                    {
                                        //Load Playlist.
                                        PlayListView playlistView = new PlayListView();
                                        PlayListViewModel playListVM = ctls[tempMenuVM.MenuTitle] as PlayListViewModel;
                                        playListVM.ClearSelectPlayList();
                                        playListVM.RefreshMasterplayListvm();
                                        playlistView.DataContext = playListVM;
                                        this.LoadControl = playlistView;

                                        if (playListVM.PlaylistMediaTracks != null && playListVM.PlaylistMediaTracks.Count() > 0)
                                        {
                                            int TotalItems = playListVM.PlaylistMediaTracks.Count();
                                            long TotalSizes = playListVM.PlaylistMediaTracks.Sum(s => s.ByteCount);
                                            long TotalTimes = playListVM.PlaylistMediaTracks.Sum(s => s.TimeSeconds);
                                            // Playlists, and the media lists below, show sizes
                                            // with one decimal place here.
                                            this.TotalMediaInfo(TotalItems, TotalTimes, TotalSizes, 1);
                                        }
                                        else
                                        {
                                            this.TotalMediaInfo(0, 0, 0);
                                        }

                                    }
                                   else if (tempMenuVM.MenuResKey == Utilities.LeftTreeNodesEnum.Category_Photos)
                                    {
                                        //Load Photos View.
                                        PhotosView phoView = new PhotosView();
                                        PhotosViewModel photosVM = ctls[tempMenuVM.MenuTitle] as PhotosViewModel;
                                        if (photosVM != null)
                                        {
                                            photosVM.ClearSelectItems();
                                            photosVM.TotalCollection();
                                            phoView.DataContext = photosVM;
                                            this.LoadControl = phoView;
                                        }
                                        
                                    }
                                    else
                                    {
                                        MediaListViewModel deviceVM = null;
                                        if (tempMenuVM.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                                        {
                                            iBooksView ibookView = new iBooksView();
                                            deviceVM = ctls[tempMenuVM.MenuTitle] as MediaListViewModel;
                                            if (deviceVM != null)
                                            {
                                                deviceVM.CleanSelectItems();
                                                ibookView.DataContext = deviceVM;
                                                LoadControl = ibookView;
                                            }
                                        }
                                        else
                                        {
                                            MediaListView mvView = new MediaListView();
                                            if (mvView != null)
                                            {
                                                deviceVM = ctls[tempMenuVM.MenuTitle] as MediaListViewModel;
                                                if (deviceVM != null)
                                                {
                                                    deviceVM.CleanSelectItems();
                                                    mvView.DataContext = deviceVM;
                                                    this.LoadControl = mvView;
                                                }
                                            }
                                        }
                                        
                                        
                                        
                                        // The totals read deviceVM after the view branches, so
                                        // this path expects a MediaListViewModel cached under the
                                        // entry title.
                                        if (deviceVM.AllSelectTracks != null && deviceVM.AllSelectTracks.Count > 0)
                                        {
                                            int TotalItems = deviceVM.AllSelectTracks.Count;
                                            long TotalSizes = deviceVM.AllSelectTracks.Sum(s => s.ByteCount);
                                            long TotalTimes = deviceVM.AllSelectTracks.Sum(s => s.TimeSeconds);
                                            this.TotalMediaInfo(TotalItems, TotalTimes, TotalSizes, 1);
                                        }
                                        else
                                        {
                                            this.TotalMediaInfo(0, 0, 0);
                                        }



                                    }

                               }

                           }

                       }
                       else
                       {
                           this.TotalTextInfo = "";
                           this.NavVisible = System.Windows.Visibility.Collapsed;
                           // Summary clears the footer, hides the navigation header and loads the
                           // device info page.
                           this.LoadDeviceInfoControl(DeviceIdentity, tempMenuVM);
                       }
                   }
               }));

           }
            #endregion
       }


        /// <summary>
        ///  Calculate file count of left menu.
        /// </summary>
        private void CalculateFileCount(IPod ipod,string identify)
        {
            // Sets the count badge on each menu entry that counts files. Voice memos and photos
            // are skipped because LoadVoiceMemosData and LoadPhotoInfo set their badges. Playlists
            // count ordinary playlists plus one for purchases, applications count the apps of the
            // cached or new ApplicationViewModel, and other media entries count matching tracks. A
            // count of 0 hides the badge. An error is logged and stops the remaining entries.
            try
            {
                if (this.DevicesViewModel.DictionaryLeftMenu == null) return;
                ObservableCollection<LeftMenuDetailViewModel> leftmoveicontrol = null;
                if (this.DevicesViewModel.DictionaryLeftMenu.ContainsKey(identify))
                {
                    leftmoveicontrol = this.DevicesViewModel.DictionaryLeftMenu[identify];
                }
                if (leftmoveicontrol != null && leftmoveicontrol.Count > 0)
                {
                    foreach (LeftMenuDetailViewModel item in leftmoveicontrol)
                    {
                        if (!item.IsCalculateFileCount) continue;

                        int count = 0;
                        if (item.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos)
                        {
                            continue;
                        }
                        else if (item.MenuResKey == LeftTreeNodesEnum.Category_Playlist)
                        {
                            if (ipod.Playlists != null)
                            {
                                DataBoundList<Playlist> iePlayList = ipod.Playlists.BindingList;
                                if (iePlayList != null && iePlayList.Count > 0)
                                {
                                    // Podcast, audiobook, iTunes U and voice memo playlists are
                                    // excluded. Three ordinary playlists plus purchased tracks
                                    // give 4; purchases with no ordinary playlists give 1, as long
                                    // as the device has some playlist at all.
                                    List<Playlist> playLists = iePlayList.FindAll(p => p.IsPodcastPlaylist == false
                                                                                    && p.IsAudiobookPlaylist == false
                                                                                    && p.IsiTunesUPlaylist == false
                                                                                    && p.IsVoiceMemoPlaylist == false).ToList();
                                    int PurchaseCount = 0;

                                    if (ipod != null && ipod.Purchase != null && ipod.Purchase.PurchasesTracks != null && ipod.Purchase.PurchasesTracks.Count() > 0)
                                    {
                                        PurchaseCount = 1;
                                    }

                                    if (playLists != null && playLists.Count > 0)
                                    {
                                        count = playLists.Count + PurchaseCount;
                                    }
                                    else
                                    {
                                        count = PurchaseCount;
                                    }
                                }
                            }
                        }
                        else if (item.MenuResKey == LeftTreeNodesEnum.Category_Photos)
                        {
                            continue;
                        }
                        else if (item.MenuResKey == LeftTreeNodesEnum.Category_Applications)
                        {
                            ApplicationViewModel appViewModel = null;
                            if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(identify))
                            {
                                Dictionary<string, ViewModelBase> ctls = this.DevicesViewModel.DictionaryDeviceControl[identify];
                                if (ctls != null)
                                {
                                    if (ctls.ContainsKey(item.MenuTitle))
                                    {
                                        appViewModel = ctls[item.MenuTitle] as ApplicationViewModel;
                                    }
                                    else
                                    {
                                        appViewModel = new ApplicationViewModel(identify);
                                        if(!ctls.ContainsKey(item.MenuTitle))
                                             ctls.Add(item.MenuTitle, appViewModel);
                                    }
                                    count = appViewModel.ApplicationCollection.Count();
                                }
                            }
                        }
                        else if (item.MenuResKey != LeftTreeNodesEnum.Category_Summary)
                        {
                            if (ipod.Tracks != null)
                            {
                                // Purchased tracks are appended to a copy of the device track
                                // list, so they count in their media categories without changing
                                // the device's own list.
                                List<Track> trackList = ipod.Tracks.BindingList.ToList();
                                //iBooks&Purchases display count
                                if (ipod.Purchase != null && ipod.Purchase.PurchasesTracks != null && ipod.Purchase.PurchasesTracks.Count() > 0)
                                {
                                    foreach (var purchase in ipod.Purchase.PurchasesTracks)
                                    {
                                        trackList.Add(purchase);
                                    }
                                }
                                
                                if (trackList != null && trackList.Count > 0)
                                {
                                    count = QueryMediaTypeTrack(trackList, item);
                                }
                            }
                        }
                        if (count == 0)
                        {
                            item.VisibilityContentCount = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            item.VisibilityContentCount = System.Windows.Visibility.Visible;
                            item.ContentCount = count.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }

        }

        /// <summary>
        /// Check iBooks exit?
        /// </summary>
        /// <param name="AppViewModel"></param>
        /// <returns></returns>
        private static bool CheckIsExistiBooks(ApplicationViewModel AppViewModel)
        {
            // Returns true when any installed app name contains "ibooks" in any letter case, for
            // example "iBooks", and false for a missing or empty list.
            if (AppViewModel.ApplicationCollection != null && AppViewModel.ApplicationCollection.Count > 0)
            {
                var appnames = AppViewModel.ApplicationCollection.Where(m => m.AppName.ToLower().Contains("ibooks"));
                if (appnames != null && appnames.Count() > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Quer count by type of MediaControl
        /// </summary>
        /// <param name="trackList"></param>
        /// <param name="menutype"></param>
        /// <returns></returns>
        private int QueryMediaTypeTrack(List<Track> trackList, LeftMenuDetailViewModel menuitem)
        {
            // Counts tracks per category by MediaType. Music takes plain audio and audio flagged
            // as voice, but leaves out books, PDF books and video. TV shows also match the TV show
            // and music video combination, podcasts match audio and video podcasts, and iTunes U
            // matches three types. Keys without a case return 0.
            IEnumerable<Track> iTrack = null;
            LeftTreeNodesEnum menutype = menuitem.MenuResKey;
            switch (menutype)
            {
                    //音乐
                case LeftTreeNodesEnum.Category_Music:
                    // The single | between comparisons evaluates both sides, but the result is the
                    // same as with ||.
                    iTrack = trackList.Where(me => me.MediaType != MediaType.Books && me.MediaType != MediaType.PDFBooks && !me.IsVideo && (me.MediaType == MediaType.Audio | me.MediaType == (MediaType.Audio | MediaType.Voice)));
                    break;
                    //电影
                case LeftTreeNodesEnum.Category_Movies:
                    iTrack = trackList.Where(me => (me.MediaType == MediaType.Video));
                    break;
                    //电视节目
                case LeftTreeNodesEnum.Category_TVShow:
                    iTrack = trackList.Where(me => (me.MediaType == MediaType.TVShow || me.MediaType == (MediaType.TVShow | MediaType.MusicVideo)));
                    break;
                    //音乐视频
                case LeftTreeNodesEnum.Category_MusicVideo:
                    iTrack = trackList.Where(me => me.MediaType == MediaType.MusicVideo);
                    break;
                    //播客
                case LeftTreeNodesEnum.Category_PodCasts:
                    iTrack = trackList.Where(me => me.MediaType == MediaType.Podcast || me.MediaType == MediaType.VideoPodcast);
                    break;
                    //iTunesU
                case LeftTreeNodesEnum.Category_iTunesU:
                    iTrack = trackList.Where(me => (me.MediaType == MediaType.iTunesUVideo | me.MediaType == MediaType.iTunesU | me.MediaType == MediaType.iTunesUGroup));
                    break;
                    //iBooks
                case LeftTreeNodesEnum.Category_iBooks:
                    iTrack = trackList.Where(me => me.MediaType == MediaType.Books || me.MediaType == MediaType.PDFBooks);
                    break;
                    //Audiobook
                case LeftTreeNodesEnum.Category_Audiobook:
                    iTrack = trackList.Where(me => me.MediaType == MediaType.Audiobook);
                    break;
                    //Ringtone
                case LeftTreeNodesEnum.Category_Ringtone:
                    iTrack = trackList.Where(me => me.MediaType == MediaType.Ringtone);
                    break;
                default:
                    break;
            }

            if (iTrack == null) return 0;

            return iTrack.Count();
        }

        /// <summary>
        /// Switch over another tab view
        /// </summary>
        /// <param name="viewlayout"></param>
        private void SwitchoverList(ViewLayout viewlayout)
        {
            // Switches the selected media category between the routine list and the filter view,
            // using the cached MediaListViewModel of the selected tab's selected entry, then
            // refreshes the totals. Any exception, including no selected tab, no selected entry or
            // no cached media model, is logged and leaves the view unchanged.
            try
            {
                TabHeaderViewModel tempTabHeader = this.TabButtonControlList.Where(t => t.IsSelectTab == true).First();
                string Serialnumber = tempTabHeader.DeviceIdentity;
                MediaListViewModel mediaViewModel = null;
                if (this.DevicesViewModel.DictionaryLeftMenu.ContainsKey(Serialnumber))
                {
                     Dictionary<string, ViewModelBase> ctl = this.DevicesViewModel.DictionaryDeviceControl[Serialnumber];
                    LeftMenuDetailViewModel selMenuItem = this.DevicesViewModel.DictionaryLeftMenu[Serialnumber].Where(m=>m.IsSelected==true).First();
                    if (ctl != null && ctl.ContainsKey(selMenuItem.MenuTitle))
                    {
                        mediaViewModel = ctl[selMenuItem.MenuTitle] as MediaListViewModel;
                    }
                }
                // The layout is matched by its enum name, "Routine" or "Filter"; any other value
                // does nothing.
                switch (viewlayout.ToString())
                {
                    case "Routine":
                        MediaListView mlView = new MediaListView();
                        mlView.DataContext = mediaViewModel;
                        mediaViewModel.ClearFilterListInfo();
                        LoadControl = mlView;
                        CurrViewlayout = ViewLayout.Routine;
                        if (mediaViewModel != null)
                        {
                            int TotalItems = mediaViewModel.AllSelectTracks.Count();
                            // As elsewhere, TotalSizes holds summed seconds and TotalTimes summed
                            // bytes; in this order they fill TotalMediaInfo's times and sizes
                            // parameters.
                            long TotalSizes = mediaViewModel.AllSelectTracks.Sum(t => t.TimeSeconds);
                            long TotalTimes = mediaViewModel.AllSelectTracks.Sum(t => t.FileSize.ByteCount);
                            this.TotalMediaInfo(TotalItems, TotalSizes, TotalTimes);
                        }
                        break;
                    case "Filter":
                        FilterMediaView fmView = new FilterMediaView();
                        // Filter tracks are loaded before the view is bound, and the totals then
                        // cover only the filtered tracks.
                        mediaViewModel.LoadFilterMeadiaTrachs();
                        fmView.DataContext = mediaViewModel;
                        LoadControl = fmView;
                        CurrViewlayout = ViewLayout.Filter;
                        if (mediaViewModel != null)
                        {
                            int TotalItems = mediaViewModel.FilterMediaTracks.Count();
                            long TotalSizes = mediaViewModel.FilterMediaTracks.Sum(t => t.TimeSeconds);
                            long TotalTimes = mediaViewModel.FilterMediaTracks.Sum(t => t.FileSize.ByteCount);
                            this.TotalMediaInfo(TotalItems, TotalSizes, TotalTimes);
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
            }

        }

        #endregion
        #endregion



        #region Commond Methods

        #region MediaListViewCommand
        ICommand _mediaViewListCommand;
        /// <summary>
        /// Each read returns a new RelayCommand that switches to the routine list; the filter
        /// command below does the same for the filter view.
        /// </summary>
        public ICommand MediaViewListCommand { get {
            return new RelayCommand(param => this.SwitchoverList(ViewLayout.Routine)); } set { this._mediaViewListCommand = value; } }

        ICommand _mediaFilterListCommand;
        public ICommand MediaFilterListCommand { get { return new RelayCommand(param => this.SwitchoverList(ViewLayout.Filter)); } set { this._mediaFilterListCommand = value; } }

        ICommand _dropCommand;
        /// <summary>
        /// Drop handler of the active menu entry; set per category and nulled while photos are
        /// shown.
        /// </summary>
        public ICommand DropCommand { get { return _dropCommand; } set { _dropCommand = value; OnPropertyChanged("DropCommand"); } }

        #endregion

        #region Device Menu
        /// <summary>
        /// Header image and name show the current tab's selected icon and device name once
        /// UpdateDeviceMenuInfo has run.
        /// </summary>
        private string _deviceImage = "";
        public string DeviceImage { get { return _deviceImage; } set { _deviceImage = value; OnPropertyChanged("DeviceImage"); } }
        private string _deviceName = "Jordan iPhone";
        public string DeviceName { get { return _deviceName; } set { _deviceName = value; OnPropertyChanged("DeviceName"); } }
        /// <summary>
        /// Replaced by the count of non-library tabs in UpdateDeviceMenuInfo.
        /// </summary>
        private int _deviceCount = 2;
        public int DeviceCount { get { return _deviceCount; } set { _deviceCount = value; OnPropertyChanged("DeviceCount"); } }
        #endregion
        #region Register Software
        ICommand _registerCommand;
        /// <summary>
        /// Each read returns a new command that opens the modal register dialog.
        /// </summary>
        public ICommand RegisterCommand { get { return new RelayCommand(param => this.RegisterSoftware()); } set { this._registerCommand = value; } }
        #endregion
        #region Upgrade Software
        ICommand _upgradeCommand;
        /// <summary>
        /// Runs UpgradeSoftwareCommand, whose dialog depends on the edition and registration state.
        /// </summary>
        public ICommand UpgradeCommand { get { return new RelayCommand(param => this.UpgradeSoftwareCommand()); } set { this._upgradeCommand = value; } }
        #endregion
        #endregion
    }
    
}
