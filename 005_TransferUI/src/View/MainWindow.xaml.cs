/*
 * Code-behind for the main window. It draws its own title bar, which handles dragging, minimize,
 * the maximize toggle, close and a shadow that changes with activation. When the window loads it
 * runs a fixed startup sequence, and it passes search text and menu commands to the bound
 * MainWindowViewModel or to the child view currently shown. The constructor prepares the custom
 * cursor, the shared shadow effect and the search placeholder. Window_Loaded then shows a series
 * of modal prompts, may schedule a first-run welcome page, and finally kills a helper process on a
 * background thread. Most handlers read DataContext as MainWindowViewModel and skip their work
 * when it is not one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using TransferUI.Controls;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ShareViewModel;
using TransferUI.ViewModel.WindowViewModel;
using ToolsHelper.Plist;
using System.Windows.Interop;
using System.ComponentModel;
using System.Diagnostics;
using ToolsHelper.SysLog;
using SystemInformation = System.Windows.Forms.SystemInformation;
using GarviVo;
using GarviVo.CPod;
using ToolsHelper.RegisterInfo;
using System.Text;
using ToolsHelper.Tool;

namespace TransferUI.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 界面变量

        /// <summary>
        /// Set to true in Window_Loaded. MenuListView_SelectionChanged and Window_SizeChanged
        /// ignore events until then, so selection and size events raised while the window is being
        /// built do not reach the view model or the layout code.
        /// </summary>
        public bool IsLoadWindow = false;

        /// <summary>
        /// One shadow effect shared by the activation, deactivation and resize handlers. Its blur
        /// radius is 8 while the window is inactive and 13 while it is active or restored to normal
        /// size.
        /// </summary>
        DropShadowEffect shadowEffect;

        /// <summary>
        /// Must be set before the window loads. OpeniTunesWindow shows the download dialog only for
        /// NeedUpdate, Phishing, UpgradeSoftWare or NoneiTunes, so None and any other value show
        /// nothing.
        /// </summary>
        public DowniTunesType DowniTunesValue = DowniTunesType.None;

        /// <summary>
        /// Hand cursor loaded from "hand.cur" in the startup directory. It stays null when the path
        /// or the file is missing, and the drag code then keeps the default cursor.
        /// </summary>
        Cursor cursor = null;

        /// <summary>
        /// When true at load time and a MainWindowViewModel is bound, Window_Loaded opens the
        /// service failure prompt through the view model.
        /// </summary>
        public bool IsTipsServiceFaild = false;

        /// <summary>
        /// Welcome window built by InitRaldavoWindow. OnTickWebWindow shows it once the two-second
        /// timer fires.
        /// </summary>
        private WebWindow _webWindow;

        public bool isLoadiTunes = true;

        /// <summary>
        /// Set to true when the search box gets focus. Clearing the placeholder there raises
        /// TextChanged, and this flag stops that event from moving focus away.
        /// txtSearch_TextChanged resets it to false afterwards.
        /// </summary>
        private bool isGotFocus = false;
        /// <summary>
        /// Localized placeholder text. Any search text containing it is treated as "no search yet".
        /// </summary>
        private string searchDefault = "";
        //搜索类型
        private LeftTreeNodesEnum _searchType = LeftTreeNodesEnum.Category_Music;

        #endregion

        #region 全局变量

        /// <summary>
        /// Caps MaxHeight at the screen working area, so the borderless window stops at the taskbar
        /// when maximized. It then loads the hand cursor, builds the shadow and fills the search
        /// box with the placeholder.
        /// </summary>
        public MainWindow()
        {
            // Must run first, because the lines below use txtSearch and other elements created
            // from the XAML.
            this.InitializeComponent();
            //设置最大高度
            this.MaxHeight = SystemInformation.WorkingArea.Height;

            // 注册鼠标样式
            LoadedHandCursor();

            //窗口阴影
            shadowEffect = new DropShadowEffect();
            shadowEffect.Color = System.Windows.Media.Colors.Black;
            shadowEffect.BlurRadius = 8;
            // A depth of 0 centres the shadow under the panel, so it shows evenly on all four
            // sides.
            shadowEffect.ShadowDepth = 0;

            //搜索框
            searchDefault = LanguageResManager.GetResourceValue("mainview_txt_search");
            txtSearch.Text = searchDefault;
        }
        #endregion

        #region 窗口事件
        /// <summary>
        /// Every prompt below uses ShowDialog and blocks until it is closed, so the prompts appear
        /// one at a time in this order. The welcome check and the registration dialog come only
        /// after them, and the helper kill runs last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsLoadWindow = true;
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                // This flag and MainViewManager.IsServiceError both end in vm.OpenServiceFaild.
                if (IsTipsServiceFaild)
                {
                    vm.OpenServiceFaild();
                }
            }

            OpeniTunesWindow();

            MainViewManager mainView = MainViewManager.getInstence();
            // A damaged library first shows a tips window. The damaged-file window opens only when
            // that tips window returns true.
            if (mainView.IsItlDamage)
            {
                if (RepairiTunesLibrary.OpeniTunesLibraryTipsWindow())
                {
                    RepairiTunesLibrary.OpenItlDamageFileWindows();
                }
            }

            if (mainView.IsLoadedError)
            {
                // Each manager flag is cleared before its prompt is shown, so the prompt is
                // reported once per flag being set.
                mainView.IsLoadedError = false;
                OpenLoadedMessage(mainView.LoadedMsg);
            }

            if (mainView.IsServiceError)
            {
                mainView.IsServiceError = false;
                OpenServiceErrorMessage();
            }

            if (mainView.IsCreateXMLError)
            {
                mainView.IsCreateXMLError = false;
                this.OpenCreateXMLErrorMessage();
            }

            // The first-run welcome check runs only when VerifyInternet reports a connection,
            // because the welcome window is given a web address.
            VerifyInternet verify = VerifyInternet.CreateInstence();

            //打开首页
            if (verify.IsConnected())
            {
                //判断是否为第一次启动，是则打开欢迎页面
                this.CheckIsOpenPageWindow();
            }

            //注册界面
            OpenRegisterWindow();

            //杀iTunes助手进程
            KilliTunesHepler();
            LogMessager.WriteInfo("Main window loaded successfully!");
        }

        /// <summary>
        /// 判断是否为第一次启动，是则打开欢迎页面
        /// </summary>
        private void CheckIsOpenPageWindow()
        {
            // A null or empty config path ends the check without showing the welcome page.
            string configPath = ToolsHelperView.GetSoftwareConfigFile();
            if (string.IsNullOrEmpty(configPath))
            {
                return;
            }

            if (File.Exists(configPath))
            {
                StringBuilder sb = new StringBuilder(100);
                // Reads the UsingTimesCount key from the TransPhone section of the INI file into a
                // 100-character buffer. When the key is missing, the null default gives an empty
                // string.
                ToolsHelper.Tool.Win32API.GetPrivateProfileString("TransPhone", "UsingTimesCount", null, sb, 100, configPath);

                int timeValue = 0;
                try
                {
                    // An empty or non-numeric value makes Convert throw, and timeValue stays 0. So
                    // a missing key, the value "abc" or "0" all open the welcome page, while "1"
                    // skips it.
                    timeValue = Convert.ToInt32(sb.ToString());
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Load Welcome Page Convert Exception.");
                    timeValue = 0;
                }

                if (timeValue == 0)
                {
                    //启动欢迎界面
                    InitRaldavoWindow();
                }
            }
            else
            {
                LogMessager.WriteInfo("Config file doesn't exist");
            }
        }


        /// <summary>
        /// Reads welcome.plist from the startup directory. It expects a root dictionary holding a
        /// "windows" dictionary with url, width and height entries. If the plist is missing or
        /// unreadable, or has no "windows" key, the built-in address and a 720x422 size are used
        /// instead. Every path writes UsingTimesCount=1, so CheckIsOpenPageWindow does not show the
        /// page again, and then starts the two-second timer.
        /// </summary>
        public void InitRaldavoWindow()
        {
            Dictionary<string, Object> drcPlist = new Dictionary<string, Object>();
            string IniFilePath = ToolsHelperView.GetSoftwareConfigFile();
            string defaultWebUrl = "http://www.vendor.example/transphone/welcome-wins.html";

            String dir = ToolsHelperView.GetStartupPath();
            bool isToUseDefault = false;
            DispatcherTimer t=null;

            if (string.IsNullOrEmpty(dir))
            {
                isToUseDefault = true;
            }
            else
            {
                dir = Path.Combine(dir, "welcome.plist");
            }

            // isToUseDefault is already true here when the startup path was empty, so the plist is
            // never looked up.
            if (!isToUseDefault && File.Exists(dir))
            {
                Object a = null;
                try
                {
                    a = ToolsHelper.Plist.PListReadWrite.readPlist(dir);
                }
                catch (Exception)
                {
                    a = null;
                }

                if (a != null)
                {
                    drcPlist = (Dictionary<string, Object>)a;

                    if (drcPlist.ContainsKey("windows"))
                    {
                        Dictionary<string, Object> drSubItemPlist = (Dictionary<string, Object>)drcPlist["windows"];
                        string url = "";

                        int wid = 0;
                        int hei = 0;
                        try
                        {
                            url = drSubItemPlist["url"].ToString();
                            // Adds 20 to each size from the plist. For example, width 700 and
                            // height 402 become 720 and 422, the same as the fallback size.
                            wid = int.Parse(drSubItemPlist["width"].ToString()) + 20;
                            hei = int.Parse(drSubItemPlist["height"].ToString()) + 20;
                        }
                        catch
                        {
                            // If any of the three entries is missing or fails to parse, all three
                            // fall back together.
                            url = defaultWebUrl;
                            wid = 720;
                            hei = 422;
                        }

                        // WebWindow takes the height before the width.
                        _webWindow = new WebWindow(url, hei, wid);
                        ToolsHelper.Tool.Win32API.WritePrivateProfileString("TransPhone", "UsingTimesCount", "1", IniFilePath);
                        t = new DispatcherTimer();
                        isToUseDefault = false;
                    }
                    else
                    {
                        isToUseDefault = true;
                        LogMessager.WriteInfo("Check Plist Damage, No Windows Key.");
                    }
                }
                else
                {
                    isToUseDefault = true;
                    LogMessager.WriteInfo("Check Plist Damage!");
                }
            }
            else
            {
                isToUseDefault = true;
                LogMessager.WriteInfo("Config file doesn't exist");
            }

            if (isToUseDefault)
            {
                _webWindow = new WebWindow(defaultWebUrl, 422, 720);
                ToolsHelper.Tool.Win32API.WritePrivateProfileString("TransPhone", "UsingTimesCount", "1", IniFilePath);
                t = new DispatcherTimer();
            }

            if (t != null)
            {
                t.Tick += OnTickWebWindow;
                // Shows the window after a two-second delay through a DispatcherTimer on the UI
                // thread, rather than immediately.
                t.Interval = TimeSpan.FromSeconds(2);
                t.Start();
            }
        }

        private void OnTickWebWindow(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            // Stopping the timer first makes it fire only once.
            timer.Stop();
            if (_webWindow != null)
            {
                // Setting Owner keeps the welcome window above the main window.
                _webWindow.Owner = this;
                _webWindow.Show();
            }
        }

        /// <summary>
        /// 安装iTunes界面
        /// </summary>
        private void OpeniTunesWindow()
        {
            bool isShow = false;
            switch (DowniTunesValue)
            {
                case DowniTunesType.NeedUpdate:
                case DowniTunesType.Phishing:
                case DowniTunesType.UpgradeSoftWare:
                case DowniTunesType.NoneiTunes:
                    isShow = true; break;
            }

            if (isShow)
            {
                // Shown modally. Window_Loaded continues only after the user closes it.
                DownloadiTunesView diTunes = new DownloadiTunesView(DowniTunesValue);
                diTunes.Owner = this;
                diTunes.ShowDialog();
            }
        }

        /// <summary>
        /// 打开加载时信息提示
        /// </summary>
        /// <param name="errorMsg"></param>
        private void OpenLoadedMessage(string errorMsg)
        {
            // Modal message with only an OK button, showing the text collected while loading.
            MessageViewModel messageVM = new MessageViewModel(errorMsg, ButtonType.Ok);
            MessageView messageView = new MessageView();
            messageView.DataContext = messageVM;
            messageView.Owner = this;
            messageView.ShowDialog();
        }

        /// <summary>
        /// 打开服务器错误提示
        /// </summary>
        private void OpenServiceErrorMessage()
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                vm.OpenServiceFaild();
            }
        }

        /// <summary>
        /// 打开创建XML失败
        /// </summary>
        private void OpenCreateXMLErrorMessage()
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                // Only the view model handles the XML creation failure. Nothing happens when no
                // MainWindowViewModel is bound.
                vm.OnNeedCreateXMLEvent();
            }
        }

        /// <summary>
        /// 打开注册窗体
        /// </summary>
        private void OpenRegisterWindow()
        {

            // The dialog opens only when registration is required, the build is not marked
            // IsProSplitFree and the software is not yet registered.
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();

            if (softwareInfo.IsNeedRegister && !softwareInfo.IsProSplitFree && !softwareInfo.IsRegister)
            {
                MainViewManager mainview = MainViewManager.getInstence();
                // Marks on the shared manager that the registration dialog is open.
                mainview.IsOpenReg = true;

                RegisterWindow registerView = new RegisterWindow();
                RegisterViewModel registerVM = new RegisterViewModel(registerView);

                // The owner is the main window stored in MainViewManager, not necessarily this
                // instance. When none is stored the owner is left unset.
                MainWindow windows = MainViewManager.getInstence().MainWindowObject;
                if (windows != null)
                {
                    registerView.Owner = windows;
                }
                registerView.DataContext = registerVM;

                registerView.ShowDialog();
            }
        }


        /// <summary>
        /// 加载手型
        /// </summary>
        private void LoadedHandCursor()
        {
            // Loads the cursor only once. Later calls do nothing while a cursor is already held.
            if (cursor == null)
            {
                string dir = ToolsHelperView.GetStartupPath();
                if (string.IsNullOrEmpty(dir))
                {
                    return;
                }
                string filepath = Path.Combine(dir, "hand.cur");
                if (File.Exists(filepath))
                {
                    cursor = new Cursor(filepath);
                }

            }
        }

        /// <summary>
        /// Kills every running process named "iTunesHelper" on a new thread, so that listing and
        /// killing processes does not block the UI.
        /// </summary>
        private void KilliTunesHepler()
        {
            try
            {
                //异步线程
                ThreadStart killhelper = delegate()
                {

                    try
                    {
                        System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName("iTunesHelper");
                        foreach (System.Diagnostics.Process proc in procs)
                        {
                            // One try block wraps the whole loop, so the first failing Kill stops
                            // the remaining ones and is logged from the thread.
                            proc.Kill();
                        }
                    }
                    catch (Exception threadEx)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", threadEx.StackTrace, threadEx.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                };

                Thread LoadHelper = new Thread(killhelper);
                // The outer catch only covers creating and starting the thread. Errors inside the
                // thread are handled by the inner catch.
                LoadHelper.Start();
            }
            catch (Exception ex)
            {
                //记录日志
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }
        #endregion

        #region 标题栏
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Every title-bar action closes the device popup first.
            SetMenuPopupClose();

            //最小化
            this.WindowState = WindowState.Minimized;
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            //是否窗口最大化
            SetMenuPopupClose();
            // Tag "0" means normal size. Tag is set to the ints 0 and 1 both here and in
            // Window_SizeChanged, and ToString lets either form compare correctly.
            if (MaxBtn.Tag.ToString() == "0")
            {
                MaxBtn.Tag = 1;
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                MaxBtn.Tag = 0;
                this.WindowState = WindowState.Normal;
            }

        }

        /// <summary>
        /// Clears the shared device dictionaries, stops device-change listening, destroys all CIPod
        /// objects and kills child processes, then kills its own process. Because the process is
        /// killed outright, Window_Closing does not run on this path.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            SetMenuPopupClose();

            //release
            TransferUI.ViewModel.DeviceViewModel device = TransferUI.ViewModel.DeviceViewModel.getInstence();
            if (device.DictionaryDeviceControl != null)
            {
                device.DictionaryDeviceControl.Clear();
            }
            if (device.DictionaryLeftMenu != null)
            {
                device.DictionaryLeftMenu.Clear();
            }

            GarviVo.Device.StopListeningForDeviceChanges();
            GarviVo.CPod.CIPodManager vm = GarviVo.CPod.CIPodManager.getInstence();
            vm.DestoryAllCIPod();

            // Children are killed while the current process is still alive, because killing the
            // current process on the next line ends execution there.
            ToolsHelper.Tool.WinProcessHelper.KillAllChildProcess(Process.GetCurrentProcess().Id);
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 窗口失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {

            // Uses a softer shadow than Window_Activated (blur 8 against 13), which shows that the
            // window is inactive. It also closes the popup and unchecks the menu button.
            shadowEffect.Opacity = 0.8;
            shadowEffect.BlurRadius = 8;
            shadowEffect.Color = System.Windows.Media.Colors.Black;
            MainPanel.Effect = shadowEffect;
            SetMenuPopupClose();
            MenuBtn.IsChecked = false;
        }

        /// <summary>
        /// 窗口获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            shadowEffect.BlurRadius = 13;
            shadowEffect.Opacity = 0.8;
            shadowEffect.Color = System.Windows.Media.Colors.Black;
            MainPanel.Effect = shadowEffect;
            SetMenuPopupClose();
        }

        /// <summary>
        /// Closes the splash window if the view model still holds one. It then kills every process
        /// whose lowercased name equals a fixed name, and shuts the application down. The close is
        /// never cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
           
            try
            {
                MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                if (vm != null && vm.splashwindow != null)
                {
                    vm.splashwindow.Close();
                }

                foreach (Process proc in Process.GetProcesses())
                {
                    if (proc.ProcessName.ToString().ToLower() == "imobietrans")
                    {
                        proc.Kill();
                    }
                }

                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                // Shuts down in the error path too, so an exception cannot keep the application
                // running after its window closes.
                System.Windows.Application.Current.Shutdown();
            }
        }

        #endregion

        #region Menu事件
        private void menu_about_Click(object sender, RoutedEventArgs e)
        {

            AboutWindowViewModel CVM = new AboutWindowViewModel();

            AboutWindow window = new AboutWindow();
            window.DataContext = CVM;
            window.Owner = this;
            // Every dialog opened from the menu is modal and owned by this window.
            window.ShowDialog();
        }

        private void menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Close, so Window_Closing runs. The title-bar close button kills the
            // process instead.
            this.Close();
        }

        private void menu_home_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Home_Url");
            // Link-type menu items read a localized address and open it through the shell.
            CommonTool.OpenURL_shellMethod(url);
        }

        private void menu_support_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Guid_Url");
            CommonTool.OpenURL_shellMethod(url);
        }

        private void MenuItem_contentUs_Click(object sender, RoutedEventArgs e)
        {
            SupportWindowViewModel CVM = new SupportWindowViewModel();

            SupportWindow window = new SupportWindow();
            window.DataContext = CVM;
            window.Owner = this;
            window.ShowDialog();
        }

        private void menu_facebook_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Facebook_Url");
            CommonTool.OpenURL_shellMethod(url);
        }

        private void menu_twitter_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Twitter_Url");
            CommonTool.OpenURL_shellMethod(url);
        }

        private void menu_Email_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel vmodel = this.DataContext as MainWindowViewModel;

            if (vmodel != null)
            {
                SendEmailWindow window = new SendEmailWindow();

                // EnsureHandle creates the Win32 handle before the window is shown, so the view
                // model receives a valid hwnd when it is built.
                IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();

                SendEmailViewModel vm = new SendEmailViewModel(hwnd, vmodel, window.DevicePanel);

                window.DataContext = vm;
                window.Owner = this;
                window.ShowDialog();
            }
        }
        #endregion


        /// <summary>
        /// Returns 1 if any tab button is neither the library tab nor a no-connect tab. Otherwise
        /// it returns 0, which is also the result when no view model is bound or the query throws.
        /// </summary>
        private int CheckExistDevices()
        {
            int state = 0;
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {

                try
                {

                    //显示当前界面
                    var devices = from t in vm.TabButtonControlList
                                  where t.IsiTunesLib == false && t.IsNoConnect == false
                                  select t;
                    if (devices != null && devices.Count() > 0)
                    {

                        if (devices != null && devices.Count() > 0)
                        {
                            state = 1;
                        }
                        else
                        {
                            state = -1;
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                catch (Exception ex)
                {
                    state = 0;
                }
            }
            else
            {
                state = 0;
            }


            return state;
        }
        /// <summary>
        /// Starts a drag only when the click comes from a StackPanel or from the Border named
        /// HeadBottomPanel. Clicks on buttons and other controls in the header therefore keep their
        /// own behaviour.
        /// </summary>
        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetMenuPopupClose();

            //拖动窗体
            if (e.OriginalSource is StackPanel)
            {
                if (cursor != null)
                {
                    HeadTopPanel.Cursor = cursor;
                }
                // DragMove blocks until the mouse button is released, and the arrow cursor is
                // restored afterwards.
                DragMove();
                HeadTopPanel.Cursor = Cursors.Arrow;
                return;
            }

            if (e.OriginalSource is Border)
            {
                Border border = e.OriginalSource as Border;
                if (border.Name == "HeadBottomPanel")
                {
                    if (cursor != null)
                    {
                        HeadBottomPanel.Cursor = cursor;
                    }
                    DragMove();
                    HeadBottomPanel.Cursor = Cursors.Arrow;
                    return;
                }
            }



        }

        /// <summary>
        /// 菜单切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (IsLoadWindow)
            {
                SetMenuPopupClose();

                MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                if (vm != null)
                {
                    object selectItem = MenuListView.SelectedItem;
                    if (selectItem != null)
                    {
                        LeftMenuDetailViewModel detailVM = selectItem as LeftMenuDetailViewModel;
                        // If the selected item is not a LeftMenuDetailViewModel, null is passed to
                        // the view model.
                        vm.OnSelectChangedLeftMenu(detailVM);
                    }
                }
            }


        }


        private void DevicesButton_Click(object sender, RoutedEventArgs e)
        {
            // Only opens the popup. Closing is left to SetMenuPopupClose and the window-level
            // handlers.
            if (!popupMenu.IsOpen)
            {
                popupMenu.IsOpen = true;
            }
        }

        public void SetMenuPopupClose()
        {
            popupMenu.IsOpen = false;
        }

        /// <summary>
        /// 窗体焦点，关闭标题栏的菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs as a tunnelling event before child controls handle the click. It keeps the
            // popup open when the click is on a DevicesButton or a HeaderedItemsControl, and
            // closes it for any other click.
            object obj = e.Source;
            if (!(obj is TransferUI.Controls.DevicesButton) && !(obj is HeaderedItemsControl))
            {
                SetMenuPopupClose();
            }

            // The menu button is unchecked on every click in the window, including clicks on the
            // button itself.
            MenuBtn.IsChecked = false;
        }


        /// <summary>
        /// 窗体大小发生改变时重置样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // Only the window's own size change is handled. Maximized fills the whole window with
            // no margin. Normal restores the fixed 1000x656 panel with a 10-pixel margin that
            // leaves room for the shadow. Tag is updated so that MaxBtn_Click stays in step when
            // the state changes some other way.
            if (!IsLoadWindow)
            {
                return;
            }
            object obj = e.OriginalSource;
            if (obj is Window)
            {
                Window window = obj as Window;
                double width = e.NewSize.Width; double heigth = e.NewSize.Height;
                if (window.WindowState == WindowState.Maximized)
                {
                    MainPanel.Height = heigth;
                    MainPanel.Width = width;
                    MainPanel.Margin = new Thickness(0);
                    NoticeViewUpdateLayout(width, heigth);
                    MaxBtn.SetResourceReference(Button.StyleProperty, "WindowNormal");
                    MaxBtn.Tag = 1;
                }
                else if (window.WindowState == WindowState.Normal)
                {
                    shadowEffect.BlurRadius = 13;
                    MainPanel.Effect = shadowEffect;
                    MainPanel.Height = 656;
                    MainPanel.Width = 1000;
                    MainPanel.Margin = new Thickness(10);
                    NoticeViewUpdateLayout(1000, 656);
                    MaxBtn.SetResourceReference(Button.StyleProperty, "WindowNormal");
                    MaxBtn.Tag = 0;
                }
            }

        }



        /// <summary>
        /// Assumes a MainWindowViewModel is bound. The content height is MainPanel.Height minus
        /// both header panels and BottomBorder. For example, if that leaves 556 and NavPanel is 40
        /// high, ControlView gets 516 and iTunesLibControl gets the full 556.
        /// </summary>
        private void NoticeViewUpdateLayout(double width, double heigth)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            NoConnectView noConnectView = vm.NoConnectViewControl;
            if (noConnectView != null)
            {
                noConnectView.Width = width;
                noConnectView.Height = heigth;
            }

            double height = MainPanel.Height - HeadTopPanel.Height - HeadBottomPanel.Height - BottomBorder.Height;
            MediaBorder.Height = height;
            // FullControlPanel sets NavPanel to Hidden, not Collapsed, and this check treats
            // Hidden as absent.
            if (NavPanel.Visibility == Visibility.Visible)
            {
                ControlView.Height = height - NavPanel.Height;
                iTunesLibControl.Height = ControlView.Height + NavPanel.Height;
            }
            else
            {
                ControlView.Height = height;
                iTunesLibControl.Height = height;
            }



            // Errors here are swallowed so that resizing never fails. One example is ControlView
            // holding content that is not a UserControl.
            try
            {
                UserControl subView = ControlView.Content as UserControl;
                subView.Width = ControlView.Width;
                subView.Height = ControlView.Height;
                if (iTunesLibControl.Content != null)
                {
                    UserControl iTunesSubView = iTunesLibControl.Content as UserControl;
                    iTunesSubView.Height = iTunesLibControl.Height;

                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Hides the navigation strip and gives ControlView the whole media height.
        /// </summary>
        public void FullControlPanel()
        {
            NavPanel.Visibility = Visibility.Hidden;
            ControlView.Height = MediaBorder.Height;
        }

        /// <summary>
        /// Shows the navigation strip. For photos, applications and voice memos it also hides
        /// switchImgBtn, while every other category shows it.
        /// </summary>
        public void MediaControlPanel(LeftTreeNodesEnum treeNode)
        {
            NavPanel.Visibility = Visibility.Visible;
            ControlView.Height = MediaBorder.Height - NavPanel.Height;
            switch (treeNode)
            {
                case LeftTreeNodesEnum.Category_Photos:
                case LeftTreeNodesEnum.Category_Applications:
                case LeftTreeNodesEnum.Category_VoiceMemos:
                    switchImgBtn.Visibility = Visibility.Hidden;
                    break;
                default:
                    switchImgBtn.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// An empty box gets the placeholder. A box containing the placeholder is cleared so the
        /// user types into an empty field, and any other text is kept.
        /// </summary>
        private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            isGotFocus = true;
            TextBox tb = sender as TextBox;
            if (string.IsNullOrEmpty(tb.Text))
            {
                tb.Text = searchDefault;
            }
            else if (tb.Text.Contains(searchDefault))
            {
                tb.Text = "";
            }
        }

        /// <summary>
        /// Puts the placeholder back when the user leaves the box empty.
        /// </summary>
        private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (string.IsNullOrEmpty(tb.Text))
            {
                tb.Text = searchDefault;
            }
            isGotFocus = false;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {

            string searchText = "";
            TextBox tb = sender as TextBox;
            searchText = tb.Text;
            // Returns early while the placeholder is shown, so setting the placeholder never
            // starts a search.
            if (searchText.Contains(searchDefault))
            {
                return;
            }
            searchText = searchText.ToLower();

            //iTunesLib搜寻选项
            if (iTunesLibBorder.Visibility == Visibility.Visible)
            {
                UserControl uc = iTunesLibControl.Content as UserControl;
                SearchiTunesLibContent(uc, searchText);
            }
            else
            {
                //其他搜索选项
                MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
                if (vm == null)
                {
                    return;
                }

                UserControl uc = vm.LoadControl;
                if (searchText == searchDefault)
                {
                    searchText = "";
                }
                if (uc is MediaListView)
                {
                    SearchMediaContent(uc, searchText);
                }
                else if (uc is PlayListView)
                {
                    SearchPlaylistContent(uc, searchText);
                }
                else if (uc is ApplicationView)
                {
                    SearchApplicationContent(uc, searchText);
                }
                else if (uc is PhotosView)
                {
                    SearchPhotosContent(uc, searchText);
                }
                else if (uc is iBooksView)
                {
                    SearchiBooksContent(uc, searchText);
                }
                else if (uc is VoiceMemosView)
                {
                    SearchVoiceMemosContent(uc, searchText);
                }
            }

            // When the box is emptied while it is not freshly focused, focus moves to MinBtn. The
            // search box then loses focus and its LostFocus handler restores the placeholder.
            if (!isGotFocus && string.IsNullOrEmpty(tb.Text))
            {
                MinBtn.Focus();
            }
            isGotFocus = false;
        }

        private void SearchMediaContent(UserControl userControl, string searchText)
        {
            bool isNeedRefresh = false;
            MediaListView view = userControl as MediaListView;
            MediaListViewModel vm = view.DataContext as MediaListViewModel;

            // Refreshes only when the category differs from the previous search. For example,
            // after a search under Category_Music, a view with another _selectType gets true once
            // and false on later keystrokes.
            if (_searchType != vm._selectType)
            {
                isNeedRefresh = true;
            }
            _searchType = vm._selectType;
            if (vm != null)
            {
                vm.SearchMediaList(searchText, isNeedRefresh);
            }
        }

        /// <summary>
        /// iBooksView also uses a MediaListViewModel, and it shares _searchType with the media
        /// search.
        /// </summary>
        private void SearchiBooksContent(UserControl userControl, string searchText)
        {
            bool isNeedRefresh = false;
            iBooksView view = userControl as iBooksView;
            MediaListViewModel vm = view.DataContext as MediaListViewModel;

            if (_searchType != vm._selectType)
            {
                isNeedRefresh = true;
            }
            _searchType = vm._selectType;
            if (vm != null)
            {
                vm.SearchMediaList(searchText, isNeedRefresh);
            }
        }

        private void SearchPlaylistContent(UserControl userControl, string searchText)
        {
            PlayListView view = userControl as PlayListView;
            PlayListViewModel vm = view.DataContext as PlayListViewModel;
            if (vm != null)
            {
                vm.SearchPlaylistMediaList(searchText);
            }
        }

        private void SearchApplicationContent(UserControl userControl, string searchText)
        {
            ApplicationView view = userControl as ApplicationView;
            ApplicationViewModel appvm = view.DataContext as ApplicationViewModel;
            if (appvm != null)
            {
                ThreadStart threadStart = delegate()
                    {
                        appvm.SearchApplicationList(searchText);
                    };

                //异步执行
                Thread searchThread = new Thread(threadStart);
                // Each keystroke starts a new thread, so SearchApplicationList runs off the UI
                // thread, and several searches can be running at once.
                searchThread.Start();
            }
        }

        private void SearchPhotosContent(UserControl userControl, string searchText)
        {
            PhotosView view = userControl as PhotosView;
            PhotosViewModel vm = view.DataContext as PhotosViewModel;
            if (vm != null)
            {
                vm.SearchPhotosList(searchText);
            }
        }

        private void SearchVoiceMemosContent(UserControl userControl, string searchText)
        {
            VoiceMemosView view = userControl as VoiceMemosView;
            VoiceMemosViewModel vm = view.DataContext as VoiceMemosViewModel;
            if (vm != null)
            {
                vm.SearchVoiceMemosList(searchText);
            }
        }

        private void SearchiTunesLibContent(UserControl userControl, string searchText)
        {
            if (userControl == null)
            {
                return;
            }
            iTunesLibViewModel view = userControl.DataContext as iTunesLibViewModel;
            if (view != null)
            {
                // Text containing "search" in any case is treated as empty and shows the full
                // list. For example, "Search music" becomes "".
                if (!string.IsNullOrEmpty(searchText) && searchText.ToLower().Contains("search"))
                {
                    searchText = "";
                }
                view.SearchiTunesMediaContent(searchText);
            }
        }

        private void MenuBtn_Click(object sender, RoutedEventArgs e)
        {

            // Opens the menu directly below MenuBtn at a fixed width of 186.
            MenuItmes.IsOpen = true;
            MenuItmes.PlacementTarget = MenuBtn;
            MenuItmes.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            MenuItmes.Width = 186;
        }

        /// <summary>
        /// PC files dropped on the view go to the selected category's import
        /// </summary>
        private void ControlView_Drop(object sender, DragEventArgs e)
        {
            // Passes the raw drag data object to the view model's DropCommand. Nothing happens
            // when no view model or no command is bound.
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.DropCommand != null)
            {
                vm.DropCommand.Execute(e.Data);
            }
        }
    }
}
