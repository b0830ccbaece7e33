/*
 * Runs application startup behind the splash screen. The constructor prepares logging and product
 * settings, builds the hidden MainWindow with its view model, and registers both with
 * MainViewManager. MonitorMethod inspects installed components, DLL signatures and version support
 * to choose a DowniTunesType, and only when that state allows it does it subscribe to device
 * events and start listening. Device handlers push splash progress (5, 25, 60) and pass each
 * loaded device to MainWindowViewModel; errors that arrive before the main window loads are stored
 * as flags on MainViewManager. A one-second timer stops once a device serial is recorded, or on
 * its fifth tick without one fades the splash and shows the main window.
 */
namespace TransferUI.ViewModel
{
using FolderType = ToolsHelper.Tool.CommonTools.FolderType;
using Register = ToolsHelper.Tool.Register;
using RegDomain = ToolsHelper.Tool.RegDomain;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommonTools = ToolsHelper.Tool.CommonTools;
using GarviVo;
using GarviVo.CPod;
using GarviVo.Exceptions;
using GarviVo.Util;
using IPhoneConnector;
using Microsoft.Win32;
using Path = System.IO.Path;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;

/// <summary>
/// The view model for the splash stage, which also owns the MainWindow and MainWindowViewModel it
/// later shows. ViewModelBase supplies the OnPropertyChanged calls used by the bound
/// ProgressVisible and SplashImagePath.
/// </summary>
public class SplashWindowViewModel:ViewModelBase
{
    #region Property
    private MainWindow _mainwindow;
    private MainWindowViewModel _mainWindowViewModel;

    /// <summary>
    /// This shared connection object raises the connect, disconnect, finish and create-XML events
    /// that MonitorMethod subscribes to, and MonitorMethod also starts its listening.
    /// </summary>
    private CIPodConnect _conn = CIPodConnect.GetInstance();
    private CIPodManager _maneger = CIPodManager.getInstence();
    /// <summary>
    /// MonitorMethod passes this handle to ListenForDeviceChanges; it stays IntPtr.Zero unless the
    /// caller sets it before that call.
    /// </summary>
    public IntPtr WindowIntPtr = IntPtr.Zero;

    /// <summary>
    /// OnTick counts its ticks here; once the count exceeds 3 with no device recorded, the splash
    /// closes by time.
    /// </summary>
    private int ListenCount = 0;
    /// <summary>
    /// Holds the serial number of the last device that began connecting. Any non-empty value makes
    /// OnTick stop the timer without closing the splash.
    /// </summary>
    private string _identity = "";
    private DispatcherTimer _timer = new DispatcherTimer();

    /// <summary>
    /// Stays None until MonitorMethod runs, so the MainWindowViewModel built in the constructor
    /// receives None. MonitorMethod copies the chosen state over only when listening starts.
    /// </summary>
    private DowniTunesType downiTunes = DowniTunesType.None;

    /// <summary>
    /// SetProgressVisible refreshes this from MainWindow.IsLoaded; once it is true, NoticeProgress
    /// returns without doing anything.
    /// </summary>
    private bool _isLoadedWindow = false;   //true: When loading completed   false: When loading did not complete

    /// <summary>
    /// Once set it is never cleared, so the 5 percent notice in OnMonitorConnected is sent at most
    /// once per view model.
    /// </summary>
    private bool _isProgress = false;

    #region Visibility ProgressVisible

    /// <summary>
    /// Starts collapsed; SetProgressVisible shows it when a device connects before the main window
    /// has loaded.
    /// </summary>
    private Visibility _progressVisible = Visibility.Collapsed;

    public Visibility ProgressVisible
    {
        get { return _progressVisible; }
        set
        {
            _progressVisible = value;
            OnPropertyChanged("ProgressVisible");
        }
    }

    #endregion

    #region string SplashImagePath

    private string _splashImagePath = "";

    public string SplashImagePath
    {
        get { return _splashImagePath; }
        set
        {
            _splashImagePath = value;
            OnPropertyChanged("SplashImagePath");
        }
    }

    #endregion

    #region Reference

    #region SplashWindow SplashWindow

    /// <summary>
    /// The caller must assign this: CloseSplashWindow animates its SplashBorder and OpenMainWindow
    /// hides it, both without a null check.
    /// </summary>
    public SplashWindow SplashWindow { get; set; }

    #endregion

    #endregion

    #endregion

    #region Contructor
    /// <summary>
    /// Initializes a new instance of the <see cref="SplashWindowViewModel"/> class.
    /// </summary>
    public SplashWindowViewModel()
    {
        SoftwareInfo registerinfo = SoftwareInfo.getInstence();
        // Cleared at startup. Nothing in this class sets it back to true; the installed state is
        // tracked through downiTunes and MainViewManager.IsLoadediTunes instead.
        registerinfo.IsInstalliTunes = false;

        // The device log path is set only when an app data path is found, for example
        // appdata\ErrorLog\imobiledevice.log; otherwise CalrivioDevicePath keeps its earlier
        // value.
        string appdatascfPath = CommonTools.GetAPPDATAPath();
        if (!string.IsNullOrEmpty(appdatascfPath))
        {
            LogMessager.WriteDebug("imobiledevice.log Path: " + appdatascfPath);
            string errorLogFilePath = Path.Combine(appdatascfPath, "ErrorLog");
            SoftwareInfo.CalrivioDevicePath = Path.Combine(errorLogFilePath, "imobiledevice.log");
        }

        // An unregistered copy of a build where IsProSplitFree holds runs as
        // ProgramType.ITransShare.
        if (registerinfo.IsProSplitFree && registerinfo.IsRegister == false)
        {
            registerinfo.ProgramBaseInfo.AppType = ProgramType.ITransShare;
        }

        RaldavoUrlManage.NyjadBuyURLInit();

        LogMessager.WriteInfo(string.Format("{0}( version: {1}, releasetime{2} ) is opened.",
            registerinfo.ProgramBaseInfo.AppName,
            registerinfo.ProgramBaseInfo.AppVersion,
            registerinfo.ReleaseTime
            ));

        SoftwareInfo registerInfo = SoftwareInfo.getInstence();

        SplashImagePath = LanguageResManager.GetResourceValue("SplashWindow_Image");

        // The main window and its view model are built now but not shown, so MainViewManager can
        // reach them during startup and OpenMainWindow can show them later.
        _mainwindow = new MainWindow();
        _mainWindowViewModel = new MainWindowViewModel(downiTunes, this, _mainwindow);

        // Registers the same window and view model with the shared MainViewManager; OpenMainWindow
        // sets MainWindowObject again just before showing the window.
        var mainviewmanager = MainViewManager.getInstence();
        mainviewmanager.MainWindowObject = _mainwindow;
        mainviewmanager.MainWindowVm = _mainWindowViewModel;
    }
    #endregion

    #region Moniter Device
    #region Moniter Device Start Up Method
    /// <summary>
    /// Chooses the environment state, starts device listening when that state permits, then
    /// recomputes IsLoadediTunes, starts the splash timer and logs whether the process runs as
    /// administrator.
    /// </summary>
    public void MonitorMethod()
    {
        SoftwareInfo registerinfo = SoftwareInfo.getInstence();
        // Runs first, so on 64-bit Windows 7 a local iTunesMobileDevice.dll is removed before
        // CheckAnglingDLL looks for it.
        CheckIPhoneEnvironment();


        MainViewManager mainviewmanager = MainViewManager.getInstence();
        //If iTunes Registe Exception, will not install iTunes
        if (CommonTools.CheckiTunesInstall() == false)
        {
            mainviewmanager.IsLoadediTunes = false;  // Judge whether to load the iTunes Library
            LogMessager.WriteInfo("iTunes Not Install!");
            if (!VerifyIsiTunesDriverInstall())
            {
                LogMessager.WriteInfo("Not iTunes Driver Install!");
            }
            else
            {
                downiTunes = DowniTunesType.InstallDriver;
            }
        }
        else
        {
            downiTunes = DowniTunesType.InstalliTunes;
            mainviewmanager.IsLoadediTunes = true;  // Judge whether to load the iTunes Library
        }

        if (downiTunes == DowniTunesType.InstalliTunes || downiTunes == DowniTunesType.InstallDriver) //has iTunes || has iTunes Driver
        {
            //Judge Dll Is invalid
            if (!CheckAnglingDLL())
            {
                LogMessager.WriteInfo("Error. Dll Invalid!");
                downiTunes = DowniTunesType.Phishing;
            }
            else
            {
                // Verify whether the connection supports the CodeSignature

                _conn.VerifyCigSupport();
                // running decides whether handlers are attached. For example, InstalliTunes with a
                // supported version, an unregistered copy and CheckSoftwareIsNotSupportiTunesNew
                // false gives true. An unsupported installed version gives NeedUpdate and false.
                bool running = false;
                if (downiTunes == DowniTunesType.InstalliTunes)
                {
                    if (!registerinfo.CheckiTunesIsSupportedBySoftware())
                    {
                        if (_mainwindow != null)
                        {
                            _mainwindow.isLoadiTunes = false;
                        }
                        downiTunes = DowniTunesType.NeedUpdate;
                        running = false;
                        LogMessager.WriteInfo("iTunes need to update.");
                    }
                    else if (!registerinfo.IsRegister)
                    {
                        if (!registerinfo.CheckSoftwareIsNotSupportiTunesNew())
                        {
                            running = true;
                        }
                        else
                        {
                            if (_mainwindow != null)
                            {
                                _mainwindow.isLoadiTunes = false;
                            }
                            downiTunes = DowniTunesType.UpgradeSoftWare;
                            running = false;
                            LogMessager.WriteInfo("Software need to Upgrade.");
                        }
                    }
                    else
                    {
                        running = true;
                    }
                }
                else if (downiTunes == DowniTunesType.InstallDriver)
                {
                    running = true;
                }

                // Handlers are attached before StartListen and ConnectedAllIPod, so events raised
                // while those calls process devices reach this view model.
                if (running)
                {
                    CheckiTunesBackup();
                    // Gives the main view model the final state, replacing the None it received at
                    // construction.
                    _mainWindowViewModel._downiTunes = downiTunes;

                    _conn.OnIPodConnected += OnMonitorConnected;
                    _conn.OnIPodDisconnected += OnMonitorCloseConnected;
                    _conn.OnIPodCreatedFinished += OnIpodFinished;

                    //Need to create xml verify
                    _conn.NeedCreateXMLEvent += OnNeedCreateXMLEvent;

                    //Connect Fail
                    IPhoneConnectionListener.FailToConnect += OnFailToConnect;

                    //Open Service failed
                    IPhoneConnectionListener.OpenServiceFaildEvent += OnOpenServiceFaild;

                    // Passes WindowIntPtr as the caller left it, which is IntPtr.Zero if it was
                    // never set.
                    _conn.ListenForDeviceChanges(WindowIntPtr);
                    _conn.StartListen();
                    _conn.ConnectedAllIPod(IPodLoadAction.WaitJudgeIsLoad);
                }
                else
                {
                    LogMessager.WriteInfo("Not Listener Device Connection!");
                }
            }
        }
        else
        {
            downiTunes = DowniTunesType.NoneiTunes;
        }

        CheckIsLoadiTunesLibraryContent();

        //Analysis Connection complete, then show MainWindow
        CheckIsConnectAndOpenWindow();

        LogMessager.WriteInfo(string.Format("Administrator privileges to run the state is {0}", IsAdministrator()));
    }
    #endregion
    /// <summary>
    /// Judge whether to load the iTunes Library
    /// </summary>
    private void CheckIsLoadiTunesLibraryContent()
    {
        var mainviewmanager = MainViewManager.getInstence();
        // Only InstalliTunes turns library loading on; every other state, including the default
        // branch, turns it off. For example, a state that moved from InstalliTunes to NeedUpdate
        // now yields false even though MonitorMethod set true earlier.
        switch (downiTunes)
        {
            case DowniTunesType.NeedUpdate:
            case DowniTunesType.Phishing:
            case DowniTunesType.UpgradeSoftWare:
            case DowniTunesType.InstallDriver:
            case DowniTunesType.NoneiTunes:
            case DowniTunesType.None:
                mainviewmanager.IsLoadediTunes = false;
                break;

            case DowniTunesType.InstalliTunes:
                mainviewmanager.IsLoadediTunes = true;
                break;

            default:
                mainviewmanager.IsLoadediTunes = false;
                break;
        }

        LogMessager.WriteInfo("Is Load iTunes Library:" + mainviewmanager.IsLoadediTunes);
    }
    /// <summary>
    /// iPod Connect Event
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private int connnum;
    private void OnMonitorConnected(object sender, EventArgs e)
    {
        if (sender == null)
        {
            LogMessager.WriteInfo("Connect Device Sender Is Null.");
            return;
        }

        // The first caller takes the count from 0 to 1, shows the progress bar and sends the
        // one-time 5 percent notice. A second caller arriving meanwhile sees 2 and waits until the
        // first resets the count to 0 at the end.
        if (Interlocked.Increment(ref connnum) == 1)
        {
            SetProgressVisible();
            if (!_isProgress)
            {
                _isProgress = true;
                NoticeProgress(5);
            }
        }
        else
        {
            SpinWait.SpinUntil(() => Thread.VolatileRead(ref connnum) == 0);
        }

        // The connect event sender is cast to DeviceBaseInfo; any other type makes this cast throw
        // InvalidCastException.
        var deviceBaseInfo = (DeviceBaseInfo)sender;

        LogMessager.WriteInfo(string.Format("Begin to connect device: {0}", deviceBaseInfo.Serialnumber));
        // Recording the serial makes OnTick stop the splash timer on its next tick, so the timed
        // close does not run.
        _identity = deviceBaseInfo.Serialnumber;
        _mainWindowViewModel.SetNoConnectMessage(DeviceConnectType.connecting);

        Interlocked.Exchange(ref connnum, 0);
    }

    /// <summary>
    /// Sets the progress visible.
    /// </summary>
    private void SetProgressVisible()
    {
        // Runs synchronously on the UI thread because it reads MainWindow.IsLoaded and sets a
        // bound property. The refreshed _isLoadedWindow also decides whether later NoticeProgress
        // calls do anything.
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            _isLoadedWindow = _mainwindow.IsLoaded;
            if (_isLoadedWindow == false && ProgressVisible == Visibility.Collapsed)
            {
                ProgressVisible = Visibility.Visible;
            }
        }));

    }
    /// <summary>
    /// iPod Connected Event
    /// </summary>
    /// <param name="serialnumber"></param>
    private int finishnum;
    private void OnIpodFinished(string serialnumber)
    {
        try
        {

            bool isfirst = false;
            // Only the caller that takes the count from 0 to 1 reports the 25 and 60 percent steps
            // and passes isfirst true. Others wait until it returns to 0, then load silently with
            // isfirst false.
            if (Interlocked.Increment(ref finishnum) == 1)
            {
                isfirst = true;
            }
            else
            {
                SpinWait.SpinUntil(() => Thread.VolatileRead(ref finishnum) == 0);
                isfirst = false;
            }

            LogMessager.WriteInfo(String.Format("Begin to Load deviceInfo: {0}", serialnumber));
            SoftwareInfo registerinfo = SoftwareInfo.getInstence();
            IPod ipod;
            // An empty serial skips all loading; the finally block still clears the gate.
            if (!string.IsNullOrEmpty(serialnumber))
            {
                // When the manager has no device for this serial, the method logs and returns, and
                // finally still resets the gate.
                ipod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);

                if (ipod == null)
                {
                    LogMessager.WriteInfo("Ipod Object Is Null");
                    return;
                }

                _mainWindowViewModel.SetNoConnectMessage(DeviceConnectType.preparedate);

                if (isfirst)
                {
                    NoticeProgress(25);
                }

                // For an unsupported OS version this blocks on an upgrade dialog and ejects the
                // device, after which loading continues.
                CheckSupportDeviceIosVersion(registerinfo, ipod);

                // Only iOS devices get the media database check and backup.
                if (ipod.DeviceInfo.IsIosDevice)
                {
                    CheckDeviceDBIsExist(ipod);
                }

                if (isfirst)
                {
                    NoticeProgress(60);
                }

                // Passes the loaded device to the main view model; isfirst tells it whether this
                // caller held the gate.
                _mainWindowViewModel.IPodLoadFinish(ipod, isfirst);
                finishnum = 0;
            }
        }
        catch (Exception ex)
        {
            // Any failure during loading is logged with its stack trace and not rethrown.
            LogMessager.WriteInfo(string.Format("Failed to Loading deviceInfo: {0}", serialnumber));
            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
        }
        finally
        {
            // Releases the gate on every path, so callers waiting in the else branch can go on.
            Interlocked.Exchange(ref finishnum, 0);
        }
    }

    /// <summary>
    /// iPod Disconnect Event
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private int disconnum;
    private void OnMonitorCloseConnected(object sender, EventArgs e)
    {
        if (sender == null)
        {
            LogMessager.WriteInfo("Disconnection device failed. sender is null.");
            return;
        }
        // CompareExchange turns 0 into 1 for a single caller. The others spin until it is 0 and
        // try again, so disconnections run one after another.
        while (Interlocked.CompareExchange(ref disconnum, 1, 0) != 0)
        {
            SpinWait.SpinUntil(() => Thread.VolatileRead(ref disconnum) == 0);
        }
        // Here the sender is a serial-number string, unlike the DeviceBaseInfo sent on connect; a
        // sender of any other type gives null.
        var serialnumber = sender as string;

        LogMessager.WriteInfo(string.Format("remove device: {0}", serialnumber));

        if (_mainWindowViewModel == null)
        {
            LogMessager.WriteInfo("Disconnection device failed. main window viewmodel is null.");
            // The gate is released on this early return too; otherwise later disconnections would
            // spin forever.
            Interlocked.Exchange(ref disconnum, 0);
            return;
        }
        _mainWindowViewModel.DisconnetionDevice(serialnumber);
        Interlocked.Exchange(ref disconnum, 0);

    }
    #endregion

    #region Load Device Database

    /// <summary>
    /// Loads the media data base.
    /// </summary>
    /// <param name="ipod">The ipod.</param>
    private void LoadMediaDataBase(IPod ipod)
    {
        //Wait for read music database from device success
        try
        {
            // Blocks until the device's music database is ready, then hands the device to the
            // DBFileBackUp singleton's BackupDBFile.
            ipod.WaitForMusicDBReady();
            var dbFileBackupClass = DBFileBackUp.getInstence();
            dbFileBackupClass.BackupDBFile(ipod);
        }
        catch (BaseCalrivioTransLibException ex)
        {
            // Only BaseCalrivioTransLibException is caught here. Its MessageId picks a localized
            // format string filled with MsgParas, shown as a topmost modal tip on the UI thread;
            // other exceptions reach the catch in OnIpodFinished.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var message = string.Format(LanguageResManager.GetResourceValue(ex.MessageId), ex.MsgParas);

                TipWindow tip = new TipWindow(TipType.error, message)
                {
                    Topmost = true
                };
                tip.ShowDialog();
            }));
        }
    }

    /// <summary>
    /// Check device database exist
    /// If device or computer database broken, then show error message box.
    /// </summary>
    /// <param name="ipod">The ipod.</param>
    private void CheckDeviceDBIsExist(IPod ipod)
    {
        // VerifyMediaDBIsExist returns true when the file is missing. So true here marks the
        // database as damaged and skips loading, and false leads on to loading and backup.
        if (VerifyMediaDBIsExist(ipod))
        {
            MainViewManager.getInstence().IsCDBDamage = true;
            return;
        }
        LoadMediaDataBase(ipod);
    }
    #endregion
    /// <summary>
    /// To determine whether or not a program running in the current administrator privileges
    /// </summary>
    /// <returns></returns>
    public bool IsAdministrator()
    {
        // Checks the current process identity against the built-in Administrators role;
        // MonitorMethod logs the result.
        WindowsIdentity identity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Check device support ios driver version
    /// </summary>
    /// <param name="softwareinfo"></param>
    /// <param name="ipod"></param>
    private void CheckSupportDeviceIosVersion(SoftwareInfo softwareinfo, IPod ipod)
    {
        // For an unsupported OS version, shows the UpgradeSoftWare dialog on the UI thread. It is
        // owned by the main window when that window is active and made topmost otherwise, and the
        // device is ejected after the dialog closes.
        if (!softwareinfo.CheckSoftwareSupportIOS(ipod.DeviceInfo.Version))
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DownloadiTunesView window = new DownloadiTunesView(DowniTunesType.UpgradeSoftWare);
                if (_mainwindow != null && _mainwindow.IsActive)
                {
                    window.Owner = _mainwindow;
                }
                else
                {
                    window.Topmost = true;
                }
                window.ShowDialog();
                ipod.Eject();
            }));
        }
    }

    /// <summary>
    /// Verifies whether device media database exist.
    /// </summary>
    /// <param name="ipod">The ipod.</param>
    /// <returns></returns>
    private bool VerifyMediaDBIsExist(IPod ipod)
    {
        // Returns true when /iTunes_Control/iTunes/iTunesCDB is absent on the device and logs the
        // localized damage text. A device that has the file gives false.
        var result = false;
        //IsFileExist dose not work in ios 7. so use the FileExists method.
        if (!ipod.FileSystem.FileExists("/iTunes_Control/iTunes/iTunesCDB"))
        {
            result = true;
            LogMessager.WriteInfo(LanguageResManager.GetResourceValue("iTunesCDB_Damage"));
        }
        return result;
    }

    /// <summary>
    /// Create XML extention
    /// </summary>
    private void OnNeedCreateXMLEvent(ref Boolean RunHelperExe)
    {
        try
        {
            // With the main window loaded, the main view model handles the request now. Otherwise
            // it is stored as MainViewManager.IsCreateXMLError for later. The ref RunHelperExe
            // flag is not changed here and is only logged on failure.
            if (_mainwindow != null && _mainwindow.IsLoaded)
            {
                _mainWindowViewModel.OnNeedCreateXMLEvent();
            }
            else
            {
                var mainviewmanager = MainViewManager.getInstence();
                mainviewmanager.IsCreateXMLError = true;
            }
        }
        catch (Exception ex)
        {
            LogMessager.WriteInfo(string.Format("OnNeedCreateXMLEvent RunHelperExe: {0}", RunHelperExe));
            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
        }
    }

    /// <summary>
    /// Open Service failed
    /// </summary>
    private void OnOpenServiceFaild()
    {
        // Uses the same pattern as the XML event: handled at once by a loaded main window,
        // otherwise stored as MainViewManager.IsServiceError.
        if (_mainwindow != null && _mainwindow.IsLoaded)
        {
            _mainWindowViewModel.OpenServiceFaild();
        }
        else
        {
            var manager = MainViewManager.getInstence();
            manager.IsServiceError = true;
        }

        LogMessager.WriteInfo("Failed to Open Service.");

    }

    /// <summary>
    /// Fails to connect.
    /// </summary>
    /// <param name="errorMsgKey">The error MSG key.</param>
    private void OnFailToConnect(String errorMsgKey)
    {
        // Posted asynchronously to the UI thread. The key is translated, with the raw key as
        // fallback when no text exists. With the main window loaded only IsCDBDamage is set;
        // otherwise the text and IsLoadedError are stored on MainViewManager.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            var errorMsg = LanguageResManager.GetResourceValue(errorMsgKey);
            if (string.IsNullOrEmpty(errorMsg))
            {
                errorMsg = errorMsgKey;
            }
            if (_mainwindow != null && _mainwindow.IsLoaded)
            {
                var manager = MainViewManager.getInstence();
                manager.IsCDBDamage = true;
            }
            else
            {
                var manager = MainViewManager.getInstence();
                manager.LoadedMsg = errorMsg;
                manager.IsLoadedError = true;
            }
        }));
    }
    #region JudgeConnectAndOpenWindow

    /// <summary>
    /// To determine whether there is a device connection
    /// </summary>
    public void CheckIsConnectAndOpenWindow()
    {
        // Starts the one-second poll handled by OnTick; MonitorMethod calls this as its last step
        // before logging.
        _timer.Tick += OnTick;
        _timer.Interval = TimeSpan.FromSeconds(1);
        _timer.Start();
    }

    /// <summary>
    /// Called when [tick].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnTick(object sender, EventArgs e)
    {
        // Once a device has begun connecting, the timer just stops. With no device, ListenCount is
        // 0, 1, 2 and 3 on the first four ticks and 4 on the fifth, so the timed close starts
        // about five seconds in.
        if (!string.IsNullOrEmpty(_identity))
        {
            _timer.Stop();
        }
        else
        {
            if (ListenCount > 3)
            {
                _timer.Stop();

                ListenCount = 0;
                CloseSplashWindow(ConnectOrder.Time);
            }
        }
        // This also runs after the reset above, so ListenCount ends at 1 after a timed close.
        ListenCount++;
    }

    /// <summary>
    /// Close Splash Window
    /// </summary>
    /// 
    private void CloseSplashWindow(ConnectOrder connectorder)
    {
        // Fades SplashBorder from opacity 1 to 0 over one second on the UI thread. The completion
        // handler then opens the main window, as not connected for ConnectOrder.Time and as
        // connected for any other order.
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1)));
            if (connectorder == ConnectOrder.Time)
            {
                animation.Completed += TimerOpacityAnimation_Completed;
            }
            else
            {
                animation.Completed += ConnectionAnimation_Completed;
            }
            SplashWindow.SplashBorder.BeginAnimation(UIElement.OpacityProperty, animation);
        }));

    }


    /// <summary>
    /// Time Opacity Animation complete
    /// Open MainWindow
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TimerOpacityAnimation_Completed(object sender, EventArgs e)
    {
        // IsConnected is false, so the main window shows its no-connection panel.
        OpenMainWindow(false, true);
    }
    /// <summary>
    /// Connection Opacity Animation complete
    /// Open MainWindow
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ConnectionAnimation_Completed(object sender, EventArgs e)
    {
        OpenMainWindow(true, false);
    }

    /// <summary>
    /// Open MainWindow
    /// </summary>
    /// <param name="IsConnected"></param>
    /// <param name="IsTimer"></param>
    public void OpenMainWindow(bool IsConnected, bool IsTimer)
    {
        LogMessager.WriteInfo("OpenMainWindow start");
        // Hides rather than closes the splash; a reference to it is passed to the main view model
        // below.
        SplashWindow.Hide();
        LogMessager.WriteInfo("OpenMainWindow _mainwindow exist1");
        // The view model receives the window's NoConnectBorder and ControlView and the splash
        // itself before DataContext is set at the end of this setup.
        _mainWindowViewModel.OpacityNoConnectBorder = _mainwindow.NoConnectBorder;
        if (IsConnected)
        {
            _mainWindowViewModel.NoConnectPanelVisibility = Visibility.Collapsed;
        }
        else
        {
            _mainWindowViewModel.NoConnectPanelVisibility = Visibility.Visible;
        }

        // Gives the window the final environment state chosen by MonitorMethod.
        _mainwindow.DowniTunesValue = downiTunes;
        _mainWindowViewModel.splashwindow = SplashWindow;
        _mainWindowViewModel.ControlControl = _mainwindow.ControlView;
        _mainwindow.DataContext = _mainWindowViewModel;
        LogMessager.WriteInfo("OpenMainWindow _mainwindow exist2");

        MainViewManager.getInstence().MainWindowObject = _mainwindow;
        LogMessager.WriteInfo("Before OpenMainWindow start");

        _mainwindow.Show();
    }

    #endregion

    #region check environment

    /// <summary>
    /// Check Anglingger Dll
    /// </summary>
    /// <returns></returns>
    private bool CheckAnglingDLL()
    {
        // True only when every required path is non-empty and its file passes GetNameOfSigner with
        // the signer held in namespaces, and any local copies in the app folder pass with the
        // second signer name. Any failure or exception gives false.
        bool result = false;
        try
        {
            string namespaces = "Apple Inc.";
            SoftwareInfo softwareinfo = SoftwareInfo.getInstence();

            if (string.IsNullOrEmpty(softwareinfo.iTunesMobileDeviceDllPath))
            {
                return false;
            }
            if (string.IsNullOrEmpty(softwareinfo.AirTrafficHostDllPath))
            {
                return false;
            }

            // The third DLL path is required only in the InstalliTunes state; InstallDriver skips
            // this check and its signature check below.
            if (downiTunes == DowniTunesType.InstalliTunes && string.IsNullOrEmpty(softwareinfo.iTunesDllPath))
            {
                return false;
            }

            if (!CommonTools.GetNameOfSigner(softwareinfo.iTunesMobileDeviceDllPath, namespaces))
            {
                return false;
            }

            if (!CommonTools.GetNameOfSigner(softwareinfo.AirTrafficHostDllPath, namespaces))
            {
                return false;
            }

            if (downiTunes == DowniTunesType.InstalliTunes && !CommonTools.GetNameOfSigner(softwareinfo.iTunesDllPath, namespaces))
            {
                return false;
            }

            // Local copies in the application folder are optional: each one is checked only if it
            // exists.
            string CurrentPath = AppDomain.CurrentDomain.BaseDirectory;
            string pt3_iTunesMobileDeviceDll = System.IO.Path.Combine(CurrentPath, "iTunesMobileDevice.dll");
            string pt3_AirTrafficHostDll = System.IO.Path.Combine(CurrentPath, "AirTrafficHost.dll");
            if (File.Exists(pt3_iTunesMobileDeviceDll))
            {
                if (!CommonTools.GetNameOfSigner(pt3_iTunesMobileDeviceDll, "Sample Signer")) return false;
            }

            if (File.Exists(pt3_AirTrafficHostDll))
            {
                if (!CommonTools.GetNameOfSigner(pt3_AirTrafficHostDll, "Sample Signer")) return false;
            }
            result = true;
        }
        catch (Exception ex)
        {
            // Any exception during the checks counts as a failed check.
            result = false;
        }

        return result;
    }

    private void CheckiTunesBackup()
    {
        try
        {
            // Nothing happens unless GetCigOffset is positive. Then a copy of iTunes.dll is kept
            // in the app-data temp folder, copied when missing, when its version cannot be read,
            // or when the installed version is newer. For example, installed 12.5 against a copy
            // of 12.4 replaces the copy, and equal versions keep it.
            int offset = GlobalTools.GetCigOffset();
            if (offset > 0)
            {
                string dirpath = GlobalTools.GetAppDataTempPath();
                if (!string.IsNullOrEmpty(dirpath))
                {
                    string pt3_iTunesAppDll = Path.Combine(dirpath, "iTunes.dll");
                    string itunesappdllpath = Path.Combine(CommonTools.iTunesFolderPath(FolderType.ProgramFolder), "iTunes.dll");

                    if (File.Exists(pt3_iTunesAppDll))
                    {
                        string itunesversion = GlobalTools.GetiTunesVersion();
                        string version = GlobalTools.GetFileVersion(pt3_iTunesAppDll);
                        if (!string.IsNullOrEmpty(version))
                        {
                            // new Version throws on an empty or malformed string; the catch below
                            // logs that and leaves the copy as it was.
                            if (new Version(itunesversion) > new Version(version))
                            {
                                File.Copy(itunesappdllpath, pt3_iTunesAppDll, true);
                            }
                        }
                        else
                        {
                            File.Copy(itunesappdllpath, pt3_iTunesAppDll, true);
                        }
                    }
                    else
                    {
                        File.Copy(itunesappdllpath, pt3_iTunesAppDll, true);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
        }
    }

    /// <summary>
    /// Check iPhone Environment, on a matching system version delete the local iTunesMobileDevice.dll;
    /// </summary>
    private static void CheckIPhoneEnvironment()
    {
        try
        {
            // Only on 64-bit Windows 7 is a local iTunesMobileDevice.dll deleted from the app
            // folder. If the file still exists afterwards, a topmost modal tip shows its path, and
            // exceptions such as a denied delete are logged.
            ToolsHelper.Tool.CommonTools.SystemOSEnum version = ToolsHelper.Tool.CommonTools.GetSystemVersion();
            string CurrentPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string pt3_iTunesMobileDevice = System.IO.Path.Combine(CurrentPath, "iTunesMobileDevice.dll");
            if (version == ToolsHelper.Tool.CommonTools.SystemOSEnum.Windows7_64bit && File.Exists(pt3_iTunesMobileDevice))
            {
                File.Delete(pt3_iTunesMobileDevice);
                if (File.Exists(pt3_iTunesMobileDevice))
                {
                    string message = string.Format(LanguageResManager.GetResourceValue("Message_Delete_File_Failed"), pt3_iTunesMobileDevice);
                    TipWindow tip = new TipWindow(TipType.Tip, message)
                    {
                        Topmost = true
                    };
                    tip.ShowDialog();
                }
            }
        }
        catch (Exception ex)
        {
            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
        }
    }

    #endregion

    #region IPod attribute Change Event

    /// <summary>
    /// Notice Current Loading progress 
    /// </summary>
    public void NoticeProgress(double value)
    {
        // Does nothing once the main window is known to be loaded. Otherwise it waits 100 ms, then
        // sets the splash progress synchronously on the UI thread, but only while the splash
        // exists and is active. Callers here pass 5, 25 and 60.
        if (_isLoadedWindow)
        {
            return;
        }

        Thread.Sleep(100);
        Application.Current.Dispatcher.Invoke(new Action(() =>
        {
            if (SplashWindow != null && SplashWindow.IsActive)
            {
                try
                {
                    SplashWindow.ControlProgressRect(value);
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }));
    }
    #endregion

    #region verify iTunes driver

    /// <summary>
    /// Verifies whether device driver install.
    /// </summary>
    /// <returns></returns>
    private bool VerifyIsiTunesDriverInstall()
    {
        LogMessager.WriteInfo("-------Verify Is iTunes Driver Install--------");
        // Each step runs only if all earlier ones passed: CoreFoundation.dll exists in the
        // registered install folder, then the registered mobile device and air traffic DLLs exist,
        // then all three pass the signer check. Any empty registry value or missing file gives
        // false.
        var result = false;
        string coreFoundation = "";
        string airTraffic = "";
        string iTunesMobileDevice = "";
        // This registry value is a folder that gets CoreFoundation.dll appended; the two values
        // read below are used as full file paths.
        var corePath = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir");
        if (!string.IsNullOrEmpty(corePath))
        {
            coreFoundation = Path.Combine(corePath, "CoreFoundation.dll");
            if (File.Exists(coreFoundation))
            {
                result = true;
            }
        }

        if (result)
        {
            iTunesMobileDevice = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "iTunesMobileDeviceDLL");
            if (!string.IsNullOrEmpty(iTunesMobileDevice))
            {
                if (File.Exists(iTunesMobileDevice))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }


                if (result)
                {
                    airTraffic = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "AirTrafficHostDLL");
                    if (!string.IsNullOrEmpty(airTraffic))
                    {
                        if (File.Exists(airTraffic))
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
        }


        if (result)
        {
            // Signatures are checked in a fixed order: CoreFoundation, then the air traffic DLL,
            // then the mobile device DLL. The first failure keeps result false.
            string namespaces = "Apple Inc.";
            if (CommonTools.GetNameOfSigner(coreFoundation, namespaces))
            {
                result = true;
            }
            else
            {
                result = false;
            }
            if (result)
            {
                if (CommonTools.GetNameOfSigner(airTraffic, namespaces))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            if (result)
            {
                if (CommonTools.GetNameOfSigner(iTunesMobileDevice, namespaces))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
        }

        LogMessager.WriteInfo("Verify Result:" + result);
        return result;
    }

    private string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
    {
        // Returns an empty string when the subkey or value is missing or the value is null, so
        // callers only need IsNullOrEmpty.
        string path = "";
        Register register = new Register(RegisterPath, RegDomain.LocalMachine);
        if (register.IsSubKeyExist() && register.IsRegeditKeyExist(KeyName))
        {
            var regedit = register.ReadRegeditKey(KeyName);
            path = regedit != null ? regedit.ToString() : "";
        }
        return path;
    }
    #endregion
}
}
