/*
 * Collects diagnostic data for a support email, packs it into a zip and sends it on a worker
 * thread, falling back to opening a mail link and the zip folder if sending fails. The constructor
 * fills the shared devices panel with checkboxes, and that panel holds the per-device and
 * library-file choices that later steps read back. A send first appends software and system text
 * to a shared StringBuilder. Next it stages device data, the report text, the optional library
 * file and the log files in a folder under the application data path. It then zips that folder
 * into a temp location and deletes the staging folder. GetSendInfo drives this order, and the
 * report text must be complete before WriteInFile runs inside CreateFileAndCopyToFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using GarviVo;
using GarviVo.Entity;
using GarviVo.CPod;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// View model for the send-email window, bound through OnPropertyChanged, with the device
    /// choices kept as CheckBox controls in an injected panel rather than as properties.
    /// </summary>
    public class SendEmailViewModel : ViewModelBase
    {

        public bool IsSendLogFile { get { return this._isSendLogFile; } set { this._isSendLogFile = value; this.OnPropertyChanged("IsSendLogFile"); } }
        public bool IsSendSystemInfo { get { return this._isSendSystemInfo; } set { this._isSendSystemInfo = value; this.OnPropertyChanged("IsSendSystemInfo"); } }
        /// <summary>
        /// Raises no change notification; GetDeviceInfo overwrites it from the library-file
        /// checkbox during each send, so its value before that point comes from CreateItlItem or
        /// the previous send.
        /// </summary>
        public bool IsSendiITLFile { get { return this._isSendiITLFile; } set { this._isSendiITLFile = value; } }
        public bool IsEnabledDevicesList { get { return this._isEnabledDevicesList; } set { this._isEnabledDevicesList = value; this.OnPropertyChanged("IsEnabledDevicesList"); } }

        /// <summary>
        /// Folder that holds logfile.zip; CreateFileAndCopyToFolder sets it, and GetSendInfo's
        /// worker thread uses it for the attachment path and for opening the folder.
        /// </summary>
        public string ZipFileOutPut { get { return this._zipFileOutPut; } set { this._zipFileOutPut = value; } }

        public string CbRunningContent { get { return _cbRunningContent; } set { _cbRunningContent = value; this.OnPropertyChanged("CbRunningContent"); } }
        public string CbSystemContent { get { return _cbSystemContent; } set { _cbSystemContent = value; this.OnPropertyChanged("CbSystemContent"); } }
        public string CbDeviceContent { get { return _cbDeviceContent; } set { _cbDeviceContent = value; this.OnPropertyChanged("CbDeviceContent"); } }

        /// <summary>
        /// Each read builds a new RelayCommand whose action runs SendEmailToCalrivio, so the
        /// setter's stored value is not what the getter returns.
        /// </summary>
        public ICommand SendEmailCommand { get { return new RelayCommand((param) => this.SendEmailToCalrivio()); } set { this._sendEmailCommand = value; } }


        /// <summary>
        /// Win32 shell call used to open the fallback mail URL and the zip folder; an nShowCmd of 1
        /// is the standard SW_SHOWNORMAL value.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Native mail routine taking address, subject, body and attachment path with the cdecl
        /// convention; a true result is treated as sent and false triggers the ShellExecute
        /// fallback.
        /// </summary>
        [DllImport("JadSM.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SendMail(string address, string subject, string head, string attach);

        #region private Field
        /// <summary>
        /// Container shared with the window; its CheckBox children carry the selection state, where
        /// Tag holds a device identity or the "itlfile" marker.
        /// </summary>
        private StackPanel _devicesPanel = null;
        private MainWindowViewModel _mainwindowvm = null;
        private SendEmailInfo _sendEmailInfo = null;
        /// <summary>
        /// Set to the created zip path after a successful zip build.
        /// </summary>
        public string ZipPath = "";
        private IntPtr _windowIntPtr = IntPtr.Zero;
        /// <summary>
        /// Set true only when no temp folder path could be obtained for the zip, which suppresses
        /// the mail step for that send.
        /// </summary>
        bool IsCancel = false;
        /// <summary>
        /// Accumulates the plain-text report across the Get* methods; cleared at the start of each
        /// send and written out by WriteInFile.
        /// </summary>
        private StringBuilder fileBuilder = new StringBuilder();
        /// <summary>
        /// Paths of files written into the staging folder; a non-empty list is the condition for
        /// building the zip, though the zip contents come from the folder itself.
        /// </summary>
        List<string> ZipList = new List<string>();
        private bool _isSendLogFile = true;
        private bool _isSendSystemInfo = true;
        private bool _isSendiITLFile = true;
        private bool _isEnabledDevicesList = true;
        private ICommand _sendEmailCommand = null;
        private string _zipFileOutPut = "";
        private string _cbRunningContent = "";
        private string _cbSystemContent = "";
        private string _cbDeviceContent = "";
        /// <summary>
        /// Map from backup-file category name to the list of file names to pull from a device,
        /// refreshed for every device in ReadDBToFolder.
        /// </summary>
        private Dictionary<string, List<string>> BDFileDictionary = null;

        #endregion


        #region constructor
        /// <summary>
        /// The panel must be non-null because CreateItlItem adds to it unconditionally. The
        /// library-file box is created before the device boxes, so it appears first in the panel.
        /// </summary>
        public SendEmailViewModel(IntPtr windowIntPtr, MainWindowViewModel mainwindowvm, StackPanel DevicesPanel)
        {
            this._sendEmailInfo = new SendEmailInfo();
            this._windowIntPtr = windowIntPtr;
            this._devicesPanel = DevicesPanel;
            this._mainwindowvm = mainwindowvm;
            // The window title resource is substituted as {0} into two of the checkbox captions.
            string browserName = Utilities.LanguageResManager.GetResourceValue("window_title");
            this.CbRunningContent = string.Format(Utilities.LanguageResManager.GetResourceValue("SendEmail_CheckBox_RunningInfo"), browserName);
            this.CbSystemContent = Utilities.LanguageResManager.GetResourceValue("SendEmail_CheckBox_OperationSystem");
            this.CbDeviceContent = string.Format(Utilities.LanguageResManager.GetResourceValue("SendEmail_CheckBox_DeviceSystem"), browserName);
            this.CreateItlItem();
            this.CreateDeviesList();
        }
        #endregion

        #region private Method

        /// <summary>
        /// 创建设备列表
        /// </summary>
        private void CreateDeviesList()
        {
            // Library tabs are excluded, so only device tabs are considered; the query is deferred
            // and runs again on Count and on foreach.
            IEnumerable<TabHeaderViewModel> queryResult = (from t in this._mainwindowvm.TabButtonControlList
                                                           where !t.IsiTunesLib
                                                           select t);
            if (queryResult != null && queryResult.Count() > 0 && this._devicesPanel != null)
            {
                IPod ipod;
                CheckBox checkbox;
                foreach (TabHeaderViewModel tabItem in queryResult)
                {
                    // Tabs whose device can no longer be resolved get no checkbox.
                    ipod = CIPodManager.getInstence().GetCIPodByKey(tabItem.DeviceIdentity);
                    if (ipod != null)
                    {
                        checkbox = new CheckBox();
                        checkbox.Margin = new Thickness(15, 10, 5, 0);
                        checkbox.Content = string.Format(Utilities.LanguageResManager.GetResourceValue("SendEmail_CheckBox_DeviceSystem"), ipod.DeviceInfo.DeviceName);
                        // The device of the currently selected tab starts checked and all others
                        // start unchecked.
                        if (tabItem.IsSelectTab)
                        {
                            checkbox.IsChecked = true;
                        }
                        else
                        {

                            checkbox.IsChecked = false;
                        }
                        // The identity is stored so GetDeviceInfo can look the device up again
                        // from the checked box.
                        checkbox.Tag = tabItem.DeviceIdentity;
                        this._devicesPanel.Children.Add(checkbox);
                    }
                }
            }
        }

        /// <summary>
        /// 创建Itl文件选项,文件小于3M时默认选中
        /// </summary>
        private void CreateItlItem()
        {
            SoftwareInfo SysSoft = SoftwareInfo.getInstence();
            // The library-file option exists only for the TransPhone application variant.
            if (SysSoft.ProgramBaseInfo.AppName == AppNameEnum.TransPhone)
            {
                CheckBox checkbox = new CheckBox();
                checkbox.Margin = new Thickness(15, 10, 5, 0);
                checkbox.Content = string.Format(Utilities.LanguageResManager.GetResourceValue("SendEmail_CheckBox_ItlFile"));
                // Fixed location of the library file under the user's My Music folder;
                // CreateFileAndCopyToFolder copies from the same path.
                string ItlPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic) + "\\iTunes\\iTunes Library.itl";
                if (File.Exists(ItlPath))
                {
                    long m = (new FileInfo(ItlPath)).Length;
                    // The threshold is 3 * 1024 * 1024 = 3,145,728 bytes, so a 2,000,000-byte file
                    // starts checked and a 4,000,000-byte file starts unchecked.
                    if (m < 3 * 1024 * 1024)
                    {
                        this._isSendiITLFile = true;
                    }
                    else
                    {
                        this._isSendiITLFile = false;
                    }
                    // When the file does not exist, the box is still added but keeps its default
                    // check state and gets no Tag.
                    checkbox.IsChecked = this._isSendiITLFile;
                    checkbox.Tag = "itlfile";
                }
                // The box is added even when the file is missing, in which case it shows the
                // caption without a file behind it.
                this._devicesPanel.Children.Add(checkbox);
            }

        }

        /// <summary>
        /// [方法]- 请求发送邮件.
        /// </summary>
        private void SendEmailToCalrivio()
        {
            // Clearing first keeps text from an earlier send out of this report.
            if (this.fileBuilder != null)
            {
                this.fileBuilder.Clear();
            }
            this.IsCancel = false;
            // All the work, including file copying and zipping, runs synchronously on the calling
            // thread; only the mail call moves to a worker thread.
            this.GetSendInfo();
        }

        /// <summary>
        /// 获取所有信息
        /// </summary>
        private void GetSendInfo()
        {
            if (IsSendLogFile)
            {
                // Software-info failures are swallowed so the system info and staging steps still
                // run, keeping any text already appended.
                try
                {
                    this.GetSoftWareInfo();  //获取软件信息
                    this.GetiTunesLibInfo(); //获取iTunes的信息
                }
                catch (Exception) { }
            }
            if (IsSendSystemInfo)
            {
                // System and disk info depend only on the system checkbox, not on any device
                // choice.
                this.GetWindowInfo();    //获取系统信息
                this.GetDriveLetterFreeSpace();  //获取硬盘空间大小
            }
            // CheckDevices counts every checked box in the panel, including the library-file box,
            // so checking that box alone also triggers staging.
            if (IsSendLogFile || IsSendSystemInfo || IsSendiITLFile || CheckDevices())
            {
                // This call appends device text, writes the report file, copies the optional files
                // and builds the zip, so every report text must already be in fileBuilder.
                this.CreateFileAndCopyToFolder();//获取设备的信息
            }

            // IsSendiITLFile is left out here, but a checked library box still passes through
            // CheckDevices.
            if (IsSendLogFile || IsSendSystemInfo || CheckDevices())
            {
                if (!IsCancel)
                {
                    try
                    {
                        SoftwareInfo SysSoft = SoftwareInfo.getInstence();
                        string browserName = Utilities.LanguageResManager.GetResourceValue("window_title");//浏览器的名称
                        string subject = browserName + " LogFile[" + SysSoft.ProgramBaseInfo.AppVersion + "]";
                        // Uses the folder set during zipping; if no zip was built this send, the
                        // path points at whatever ZipFileOutPut held before.
                        string pathzip = Path.Combine(this.ZipFileOutPut, "logfile.zip");//压缩邮箱文件
                        // The resource text receives a CRLF as {0}, giving a line break in the
                        // mail body.
                        string bodyContent = String.Format(TransferUI.Utilities.LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Success_body"), "\r\n");
                        // The mail attempt runs on a separate thread so the UI is not blocked; the
                        // lambda captures subject, bodyContent and pathzip, and reassigns
                        // bodyContent on failure.
                        Thread newThread = new Thread(() =>
                        {
                            try
                            {
                                if (SendMail(@"logs@support.example", subject, bodyContent, pathzip))
                                {
                                    return;
                                }
                                else
                                {
                                    // On failure the body switches to the failure text before it
                                    // is built into the fallback link.
                                    bodyContent = string.Format(TransferUI.Utilities.LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Fail_body"), "\r\n");
                                    // Subject and body are percent-encoded so spaces and line
                                    // breaks survive in the URL; for example the CRLF from the
                                    // format becomes %0D%0A.
                                    string url = TransferUI.Utilities.LanguageResManager.GetResourceValue("Logfile_Email_Url") + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(bodyContent);
                                    // Opens the mail link with the default handler, passing the
                                    // zip path as the parameter string.
                                    ShellExecute(this._windowIntPtr, "open", url, pathzip, null, 1);
                                    if (!string.IsNullOrEmpty(ZipFileOutPut))
                                    {
                                        // Also opens the zip folder so the file can be attached by
                                        // hand.
                                        ShellExecute(this._windowIntPtr, "open", ZipFileOutPut, null, null, 1);

                                    }
                                    return;
                                }
                            }
                            catch (Exception threadEx)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", threadEx.StackTrace, threadEx.Message), LogMessager.LogMessageType.Error);
                                // The dialog must be created on the UI thread, so it is posted
                                // through the dispatcher instead of being shown from the worker
                                // thread.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.ShowDialogMessage(Utilities.LanguageResManager.GetResourceValue("Message_About_NoEmail"))));
                            }
                        });
                        newThread.Start();
                    }
                    catch (Exception ex)
                    {
                        // Covers failures while preparing or starting the thread; this runs on the
                        // UI thread, so the dialog is shown directly.
                        string msg = Utilities.LanguageResManager.GetResourceValue("Message_About_NoEmail");
                        this.ShowDialogMessage(msg);
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
            else
            {
                // Reached when the log and system options are off and no box in the panel is
                // checked.
                this.ShowDialogMessage(TransferUI.Utilities.LanguageResManager.GetResourceValue("SupportWindow_LeastItem"));
            }
        }

        /// <summary>
        /// [方法]- 显示对话框信息.
        /// </summary>
        private void ShowDialogMessage(string TipsText)
        {
            // Scans the main window's owned windows and uses the first SendEmailWindow as owner so
            // the tip stays above it; with no match the tip has no owner. ShowDialog blocks until
            // it is closed.
            TransferUI.View.Windows.TipWindow tipWindow = new TransferUI.View.Windows.TipWindow(View.Windows.TipType.Tip, TipsText);
            System.Windows.WindowCollection ownedWindows = Utilities.MainViewManager.getInstence().MainWindowObject.OwnedWindows;
            if (ownedWindows != null && ownedWindows.Count > 0)
            {
                foreach (object mywin in ownedWindows)
                {
                    if (mywin is TransferUI.View.Windows.SendEmailWindow)
                    {
                        tipWindow.Owner = mywin as TransferUI.View.Windows.SendEmailWindow;
                        break;
                    }
                }
            }
            tipWindow.ShowDialog();
        }

        /// <summary>
        /// [方法]- 检测设备的状态.
        /// </summary>
        /// <returns></returns>
        private bool CheckDevices()
        {
            // Returns true when at least one CheckBox in the panel is checked, whether a device
            // box or the library-file box, and false when the panel is null or nothing is checked.
            List<CheckBox> DevicesList = new List<CheckBox>();
            if (this._devicesPanel != null)
            {
                UIElementCollection UiElementList = this._devicesPanel.Children;
                if (UiElementList != null && UiElementList.Count > 0)
                {
                    foreach (object UiElementObject in UiElementList)
                    {
                        if (UiElementObject is CheckBox)
                        {
                            CheckBox UiElementItem = UiElementObject as CheckBox;
                            // Reads IsChecked.Value, so it relies on the boxes never being left in
                            // the indeterminate null state.
                            if (UiElementItem.IsChecked.Value)
                            {
                                DevicesList.Add(UiElementItem);
                            }
                        }
                    }
                }
                if (DevicesList != null && DevicesList.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        #endregion

        #region file Method

        /// <summary>
        /// 复制文件夹的内容
        /// </summary>
        /// <param name="sPath">原目录</param>
        /// <param name="dPath">目标目录</param>
        public bool CopyFolder(string sPath, string dPath)
        {
            // Copies only the top-level files of sPath into dPath, overwriting existing ones, with
            // no subfolders. Any exception yields false, and files already copied stay in place.
            bool result = true;
            try
            {
                //如果目标文件夹不存在,则创建该文件夹
                if (!Directory.Exists(dPath))
                {
                    Directory.CreateDirectory(dPath);
                }
                DirectoryInfo source = new DirectoryInfo(sPath);//源始文件夹对象
                FileInfo[] files = source.GetFiles();
                foreach (FileInfo file in files)//复制数组中的文件
                {
                    file.CopyTo(dPath + "\\" + file.Name, true);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// 将文件移动到指定目录中
        /// </summary>
        private void CreateFileAndCopyToFolder()
        {
            // An empty log path, meaning the application data path was not found, skips staging
            // and zipping entirely.
            string FolderPath = this.getErrorLogPath();
            string zipFolderpath = "";
            if (!string.IsNullOrEmpty(FolderPath))
            {
                // The staging folder is ErrorLog\LogFile under application data; CreateFolder
                // empties it first so leftovers from an earlier send are not zipped.
                zipFolderpath = Path.Combine(FolderPath, "LogFile");
                this.CreateFolder(zipFolderpath);
                // Device data is gathered first because GetDeviceInfo both appends to the report
                // and copies device files into the staging folder.
                this.GetDeviceInfo(zipFolderpath);
                string writePath = Path.Combine(zipFolderpath, "writeFile.txt");
                // Writing the report here is what adds writeFile.txt to ZipList, which normally
                // makes the zip step run.
                this.WriteInFile(writePath);
                // IsSendiITLFile has just been reset by GetDeviceInfo to mirror the library
                // checkbox, so the copy follows the box's current state.
                if (IsSendiITLFile)
                {
                    string ITLLIBPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic) + "\\iTunes\\iTunes Library.itl";
                    string OutITLFilePath = Path.Combine(zipFolderpath, "iTunes Library.itl");
                    // No overwrite flag is passed, so the target must not exist; CreateFolder's
                    // emptying provides that.
                    File.Copy(ITLLIBPath, OutITLFilePath);
                }
                if (this.IsSendLogFile)
                {
                    this.GetLogFile(zipFolderpath);
                }
                try
                {
                    if (this.ZipList != null && this.ZipList.Count > 0)
                    {
                        // The zip is placed under TEMP rather than in the staging folder, because
                        // the staging folder is deleted afterwards.
                        this.ZipFileOutPut = this.GetTempFolderPath();
                        if (!string.IsNullOrEmpty(this.ZipFileOutPut))
                        {
                            string ErrLogPath = Path.Combine(ZipFileOutPut, "LogFile");
                            if (!Directory.Exists(ErrLogPath))
                            {
                                Directory.CreateDirectory(ErrLogPath);
                            }
                            this.ZipFileOutPut = ErrLogPath;
                            string Zippath = Path.Combine(ErrLogPath, "logfile.zip");
                            // An older zip is deleted so the new archive does not build on a
                            // previous one.
                            if (File.Exists(Zippath))
                            {
                                File.Delete(Zippath);
                            }
                            // The archive takes the file list ZipClass returns for the whole
                            // staging folder, which also covers the copied library file and device
                            // folders.
                            string[] ZipFileList = ToolsHelper.ZipClass.GetFiles(zipFolderpath);
                            ToolsHelper.ZipClass.MakeZipFile(ZipFileList, Zippath, 6, null, null);
                            this.ZipPath = Zippath;
                            this.IsCancel = false;
                        }
                        else
                        {
                            this.IsCancel = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
                // Staging is removed depth-first: top files, then subfolders recursively, then the
                // emptied folder itself, since Directory.Delete without the recursive flag needs
                // an empty directory; failures are ignored.
                try
                {
                    string[] files = Directory.GetFiles(zipFolderpath);
                    string[] folders = Directory.GetDirectories(zipFolderpath);
                    this.CleanFiles(files);
                    this.CleanFolder(folders);
                    if (Directory.Exists(zipFolderpath))
                    {
                        Directory.Delete(zipFolderpath);
                    }
                }
                catch (Exception) { }
            }
        }


        /// <summary>
        /// 搜索临时文件夹的地址
        /// </summary>
        /// <returns></returns>
        private string GetTempFolderPath()
        {
            // Builds a fixed subfolder under the TEMP environment variable and creates it on
            // demand.
            string RootPath = Path.Combine(Environment.GetEnvironmentVariables()["TEMP"].ToString(), "Raldavo");
            if (!string.IsNullOrEmpty(RootPath))
            {
                if (!System.IO.Directory.Exists(RootPath))
                {
                    System.IO.Directory.CreateDirectory(RootPath);
                }
                return RootPath;
            }
            return "";
        }

        /// <summary>
        /// [方法]- 清理文件夹里面的文件(只清理文件夹内的文件).
        /// </summary>
        /// <param name="files">清理文件的数组</param>
        private void CleanFiles(string[] files)
        {
            // Null or empty input does nothing, and paths that no longer exist are skipped.
            if (files != null && files.Length > 0)
            {
                foreach (string s in files)
                {
                    if (File.Exists(s))
                    {
                        File.Delete(s);
                    }
                }
            }
        }

        /// <summary>
        /// [方法]- 清理文件夹里面的文件夹.
        /// </summary>
        /// <param name="folders">文件夹目录</param>
        private void CleanFolder(string[] folders)
        {
            // Recursion clears each folder's files and subfolders before deleting it, because the
            // non-recursive Directory.Delete fails on a non-empty folder.
            if (folders != null && folders.Length > 0)
            {
                foreach (string f in folders)
                {
                    string[] Files = Directory.GetFiles(f);
                    string[] Folders = Directory.GetDirectories(f);
                    if (Files != null && Files.Length > 0)
                    {
                        this.CleanFiles(Files);
                    }
                    if (Folders != null && Folders.Length > 0)
                    {
                        this.CleanFolder(Folders);
                    }
                    Directory.Delete(f);
                }
            }
        }

        /// <summary>
        /// [方法]- 获取系统信息.
        /// </summary>
        private void GetWindowInfo()
        {
            try
            {
                // Reads product name, version, build, system root and registered owner from the
                // local-machine Windows NT key. A missing value concatenates as empty, while a
                // missing key throws and is logged, possibly after the header was appended.
                Microsoft.Win32.RegistryKey Registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                this.fileBuilder.Append("--------------------------------------System Info--------------------------------------\r\n");
                this.fileBuilder.Append("System Name：" + Registry.GetValue("ProductName") + "\r\n");
                this.fileBuilder.Append("System Version：" + Registry.GetValue("CurrentVersion") + "   " + Registry.GetValue("CurrentBuildNumber") + "\r\n");
                this.fileBuilder.Append("System Path：" + Registry.GetValue("SystemRoot") + "\r\n");
                this.fileBuilder.Append("System User：" + Registry.GetValue("RegisteredOwner") + "\r\n");
                // For example an AddressWidth of 64 produces the line "Windows 64".
                this.fileBuilder.Append("Windows " + this.Distinguish64or32System() + "\r\n");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 检测系统是32位还是64位
        /// </summary>
        /// <returns></returns>
        public string Distinguish64or32System()
        {
            try
            {
                string vsDataWidth = string.Empty;

                // Queries WMI for each processor's AddressWidth and keeps the last one enumerated;
                // no processors or any failure yields an empty string.
                System.Management.ConnectionOptions theConnection = new System.Management.ConnectionOptions();
                System.Management.ManagementScope theScope = new System.Management.ManagementScope(@"\\localhost", theConnection);
                System.Management.ObjectQuery theObjectQuery = new System.Management.ObjectQuery("select AddressWidth from Win32_Processor");
                using (System.Management.ManagementObjectSearcher theSearcher = new System.Management.ManagementObjectSearcher(theScope, theObjectQuery))
                using (System.Management.ManagementObjectCollection theCollectionOfResults = theSearcher.Get())
                {
                    foreach (System.Management.ManagementObject theCurrentObject in theCollectionOfResults)
                    {
                        using (theCurrentObject)
                        {
                            vsDataWidth = theCurrentObject["AddressWidth"].ToString();
                        }
                    }
                }

                return vsDataWidth;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// [方法]- 获取磁盘空间大小.
        /// </summary>
        private void GetDriveLetterFreeSpace()
        {
            try
            {
                // Disk space is reported only when the current user is in the Administrators role,
                // so other users get no drive section at all.
                if (this.IsAdministrator())
                {
                    DriveInfo[] driveList = System.IO.DriveInfo.GetDrives();
                    if (driveList != null)
                    {
                        this.fileBuilder.Append("--------------------------------------User DriveLetter--------------------------------------\r\n");
                        foreach (DriveInfo drive in driveList)
                        {
                            // Drives that are not ready, such as empty removable drives, are
                            // skipped because reading their free space would throw.
                            if (drive.IsReady)
                            {
                                this.fileBuilder.Append(drive + " FreeSpace:" + TransferUI.Utilities.CommonTool.GetFileSizeString(drive.AvailableFreeSpace, 2, false) + "\r\n");
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 查询当前用户是否为 Administrator
        /// </summary>
        /// <returns>True ：表示当前用户是Administrator False：表示当前用户不是Administrator</returns>
        public bool IsAdministrator()
        {
            bool result = false;
            try
            {
                // Returns false both for non-administrators and when the identity check throws.
                System.Security.Principal.WindowsIdentity wi = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal wp = new System.Security.Principal.WindowsPrincipal(wi);
                result = wp.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// [方法]- 获取软件信息.
        /// </summary>
        private void GetSoftWareInfo()
        {
            this.fileBuilder.Append("--------------------------------------SoftWare Info--------------------------------------\r\n");
            SoftwareInfo sysSoft = SoftwareInfo.getInstence();
            // Appends product, version, release time, install folder and registration state from
            // the SoftwareInfo singleton.
            this.fileBuilder.Append("Product Name:" + sysSoft.ProgramBaseInfo.AppName.ToString() + "\r\n");
            this.fileBuilder.Append("Product Version:" + sysSoft.ProgramBaseInfo.AppVersion + "\r\n");
            this.fileBuilder.Append("Release Time:" + sysSoft.ReleaseTime + "\r\n");
            this.fileBuilder.Append("Install Path:" + System.AppDomain.CurrentDomain.BaseDirectory + "\r\n");
            this.fileBuilder.Append("IsRegister:" + sysSoft.IsRegister + "\r\n");
        }

        /// <summary>
        /// [方法]- 获取iTunes的相关信息.
        /// </summary>
        private void GetiTunesLibInfo()
        {
            SoftwareInfo sysSoft = SoftwareInfo.getInstence();
            // Appended under the software section because GetSendInfo calls this right after
            // GetSoftWareInfo.
            this.fileBuilder.Append("iTunes Version:" + sysSoft.SystemiTunesVersion + "\r\n");
        }

        /// <summary>
        /// [方法]- 获取设备信息.
        /// </summary>
        private void GetDeviceInfo(string FolderPath)
        {
            try
            {
                // The device header is appended whenever staging runs, even with no device
                // selected.
                this.fileBuilder.Append("--------------------------------------Devices Info--------------------------------------\r\n");
                List<CheckBox> Selectaleitem = new List<CheckBox>();
                {
                    UIElementCollection UiElementList = this._devicesPanel.Children;
                    if (UiElementList != null && UiElementList.Count > 0)
                    {
                        foreach (object UiElementObject in UiElementList)
                        {
                            if (UiElementObject is CheckBox)
                            {
                                CheckBox UiElementItem = UiElementObject as CheckBox;
                                if (UiElementItem.IsChecked.Value)
                                {
                                    Selectaleitem.Add(UiElementItem);
                                }
                            }
                        }
                    }
                }
                // Reset before the scan so the flag ends up true only when the library-file box is
                // among the checked boxes.
                this.IsSendiITLFile = false;
                if (Selectaleitem != null && Selectaleitem.Count() > 0)
                {
                    foreach (CheckBox item in Selectaleitem)
                    {
                        // Tag is either the "itlfile" marker or a device identity set in
                        // CreateDeviesList.
                        string checkBoxTag = item.Tag.ToString();
                        if (checkBoxTag == "itlfile")
                        {
                            // Only checked boxes were collected, so a library box seen here sets
                            // the flag true.
                            if (item.IsChecked == true)
                            {
                                this.IsSendiITLFile = true;
                            }
                            else { this.IsSendiITLFile = false; }
                        }
                        else
                        {
                            // Each checked device is resolved again by identity; a device that has
                            // since been removed adds only a blank line.
                            IPod ipod = GarviVo.CPod.CIPodManager.getInstence().GetCIPodByKey(item.Tag.ToString());
                            if (ipod != null)
                            {
                                this.fileBuilder.Append("Device Name:" + ipod.DeviceInfo.DeviceName);
                                this.fileBuilder.Append("\r\n");
                                this.fileBuilder.Append("SerialNumber:" + ipod.DeviceInfo.SerialNumber);
                                this.fileBuilder.Append("\r\n");
                                this.fileBuilder.Append("SerialNumberForHashing:" + ipod.DeviceInfo.SerialNumberForHashing);
                                this.fileBuilder.Append("\r\n");
                                this.fileBuilder.Append("Family:" + ipod.DeviceInfo.Family);
                                this.fileBuilder.Append("\r\n");
                                // Version and AirSync lines are written only for iOS devices.
                                if (ipod.DeviceInfo.IsIosDevice)
                                {
                                    this.fileBuilder.Append("Ios Version:" + ipod.DeviceInfo.Version);
                                    this.fileBuilder.Append("\r\n");
                                    this.fileBuilder.Append("AirSync:" + ipod.DeviceInfo.IsAirSync);
                                    this.fileBuilder.Append("\r\n");
                                }
                                this.fileBuilder.Append("Jailbreaked:" + ipod.IsJailbreaked);
                                this.fileBuilder.Append("\r\n");
                                // Copies this device's database files into a subfolder of the
                                // staging folder named after the device.
                                this.ReadDBToFolder(ipod, ipod.DeviceInfo.DeviceName, FolderPath);
                            }

                            // Blank line separating device blocks in the report.
                            this.fileBuilder.Append("\r\n");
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
        /// [方法] - 搜索iPod数据库文件，将文件copy到指定目录内.
        /// </summary>
        private void ReadDBToFolder(IPod ipod, string DeviceName, string dPath)
        {
            //在指定目录创建文件夹
            string DeviceToFile = Path.Combine(dPath, DeviceName);
            // An existing device folder has only its files deleted here; its subfolders remain,
            // and CreateFolder has usually emptied the parent already.
            if (!Directory.Exists(DeviceToFile))
            {
                Directory.CreateDirectory(DeviceToFile);
            }
            else
            {
                string[] Files = Directory.GetFiles(DeviceToFile);
                if (Files != null && Files.Length > 0)
                {
                    foreach (string file in Files)
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                }
            }
            // The name lists are fetched from DBFileBackUp and keyed by BackUpFileEnum names,
            // which each Read method below looks up.
            this.BDFileDictionary = DBFileBackUp.getInstence().CreateFileNameDirectory();
            this.ReadiTunesCDBFile(ipod, DeviceToFile);
            this.ReadiTunesDB(ipod, DeviceToFile);
            this.ReadIOS5SqliteDB(ipod, DeviceToFile);
            this.ReadArtworkDB(ipod, DeviceToFile);
            this.ReadRingtone(ipod, DeviceToFile);
            this.ReadiTunesSD(ipod, DeviceToFile);
            // ReadSqliteDB and ReadiBooks have no local catch, so a failure in them reaches
            // GetDeviceInfo's handler and ends processing of the remaining selected boxes.
            this.ReadSqliteDB(ipod, DeviceToFile);
            this.ReadiBooks(ipod, DeviceToFile);

            {
                // Starts the play-count scan at the device folder and passes the same path as the
                // folder name, so the device layout is mirrored below the device's staging folder.
                string controlFile = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                this.ReadPlayCountsAndContainPlaylistFile(ipod, controlFile, controlFile, DeviceToFile);
            }
        }

        /// <summary>
        /// [方法] - 搜索Purchases文件copy到指定目录.
        /// </summary>
        private void ReadPurchasesFile(IPod ipod, string deviceFolderPath, string folderName, string DirectoryFolderPath)
        {
            // Mirrors a device folder tree on the PC, copying every file and recursing into each
            // subfolder, with the PC folder created only when files exist at that level.
            string purchasesFileToPath = Path.Combine(DirectoryFolderPath, folderName);
            string fileTargetPath = "";
            if (ipod.FileSystem.DirectoryExists(deviceFolderPath))
            {
                List<FileInfoEntity> fileList = ipod.FileSystem.GetAllFiles(deviceFolderPath);
                if (fileList != null && fileList.Count > 0)
                {
                    if (!Directory.Exists(purchasesFileToPath))
                    {
                        Directory.CreateDirectory(purchasesFileToPath);
                    }
                    foreach (FileInfoEntity fileItem in fileList)
                    {
                        fileTargetPath = Path.Combine(purchasesFileToPath, fileItem.FileName);
                        ipod.FileSystem.CopyFileFromDevice(fileItem.FilePath, fileTargetPath);
                    }
                }
                List<FileInfoEntity> folderList = ipod.FileSystem.GetAllFolders(deviceFolderPath);
                if (folderList != null && folderList.Count > 0)
                {
                    foreach (FileInfoEntity folderItem in folderList)
                    {
                        // Each subfolder's copy is nested under this level's PC folder, so depth
                        // on the device equals depth on the PC.
                        this.ReadPurchasesFile(ipod, folderItem.FilePath, folderItem.FileName, purchasesFileToPath);
                    }
                }
            }
        }


        private void ReadPlayCountsAndContainPlaylistFile(IPod ipod, string deviceFolderPath, string folderName, string DirectoryFolderPath)
        {
            // Device paths use forward slashes, and a leading separator would make Path.Combine
            // treat the name as rooted and discard the target folder; for example "/A/B" becomes
            // "A\B" and lands under the device's staging folder.
            folderName = folderName.Replace("/", "\\");
            if (folderName.StartsWith("\\"))
            {
                folderName = folderName.Substring(1);
            }
            string purchasesFileToPath = Path.Combine(DirectoryFolderPath, folderName);
            string fileTargetPath = "";
            if (ipod.FileSystem.DirectoryExists(deviceFolderPath))
            {
                List<FileInfoEntity> fileList = ipod.FileSystem.GetAllFiles(deviceFolderPath);
                if (fileList != null && fileList.Count > 0)
                {
                    foreach (FileInfoEntity fileItem in fileList)
                    {
                        // Case-insensitive filter: names starting with "playcounts" or containing
                        // "playlist" are copied, except those ending in "cig".
                        if (fileItem.FileName.ToLower().StartsWith("playcounts") || fileItem.FileName.ToLower().Contains("playlist"))
                        {
                            if (!fileItem.FileName.ToLower().EndsWith("cig"))
                            {
                                // The PC folder is created only when a matching file is found, so
                                // levels without matches leave no empty folders.
                                if (!Directory.Exists(purchasesFileToPath))
                                {
                                    Directory.CreateDirectory(purchasesFileToPath);
                                }
                                fileTargetPath = Path.Combine(purchasesFileToPath, fileItem.FileName);
                                ipod.FileSystem.CopyFileFromDevice(fileItem.FilePath, fileTargetPath);
                            }
                        }
                    }
                }
                List<FileInfoEntity> folderList = ipod.FileSystem.GetAllFolders(deviceFolderPath);
                if (folderList != null && folderList.Count > 0)
                {
                    foreach (FileInfoEntity folderItem in folderList)
                    {
                        // Folders named backup or artwork, in any case, are not searched.
                        if (folderItem.FileName.ToLower() != "backup" && folderItem.FileName.ToLower() != "artwork")
                        {
                            this.ReadPlayCountsAndContainPlaylistFile(ipod, folderItem.FilePath, folderItem.FileName, purchasesFileToPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取iTunesCDB文件到临时文件夹
        /// </summary>
        private void ReadiTunesCDBFile(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                // A missing dictionary key throws and is logged here, so this category is skipped
                // without stopping the other Read methods.
                List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunesCDB.ToString()];
                string itunesControlFilePath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(itunesControlFilePath))
                {
                    this.CopyFileToPcFolder(FileItem, itunesControlFilePath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取Ios5.0sqlite数据文件到临时文件夹
        /// </summary>
        private void ReadIOS5SqliteDB(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                // Looks up its own category name list and copies those names from the device's
                // iTunes folder into the device staging folder.
                List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.IOS5SqliteDB.ToString()];
                string itunesControlFilePath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(itunesControlFilePath))
                {
                    this.CopyFileToPcFolder(FileItem, itunesControlFilePath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取ArtworkDB数据文件到临时文件夹
        /// </summary>
        private void ReadArtworkDB(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                // Same pattern for artwork database names; the device folder is checked first so a
                // device without it copies nothing.
                List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.ArtworkDB.ToString()];
                string itunesControlFilePath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(itunesControlFilePath))
                {
                    this.CopyFileToPcFolder(FileItem, itunesControlFilePath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取iTunesDB数据文件到临时文件夹
        /// </summary>
        private void ReadiTunesDB(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                // Same pattern for the main database names from the device's iTunes folder.
                List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunesDB.ToString()];
                string itunesControlFilePath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(itunesControlFilePath))
                {
                    this.CopyFileToPcFolder(FileItem, itunesControlFilePath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取音频铃声数据文件到临时文件夹
        /// </summary>
        private void ReadRingtone(IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                // Copies the ringtone-category file names from the same device iTunes folder,
                // logging any failure.
                List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.Ringtone.ToString()];
                string itunesControlFilePath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(itunesControlFilePath))
                {
                    this.CopyFileToPcFolder(FileItem, itunesControlFilePath, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取iTunesSD数据文件到临时文件夹
        /// </summary>
        private void ReadiTunesSD(IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                // Copies the iTunesSD-category file names; names missing on the device are skipped
                // inside CopyFileToPcFolder.
                List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunesSD.ToString()];
                string itunesControlFilePath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(itunesControlFilePath))
                {
                    this.CopyFileToPcFolder(FileItem, itunesControlFilePath, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取itlp文件到临时文件夹
        /// </summary>
        private void ReadSqliteDB(IPod iPod, string DirectoryFolderPath)
        {
            // The lookup sits outside any try, so a missing key propagates to the caller.
            List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.SqliteDB.ToString()];
            string itlpFileFolder = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(itlpFileFolder))
            {
                // The sqlite files live in an "iTunes Library.itlp" folder on the device, mirrored
                // as a same-named folder in staging.
                string itlpFolderPath = Path.Combine(itlpFileFolder, "iTunes Library.itlp");
                if (iPod.FileSystem.DirectoryExists(itlpFolderPath))
                {
                    string DirectoryFolderPath2 = Path.Combine(DirectoryFolderPath, "iTunes Library.itlp");
                    if (!Directory.Exists(DirectoryFolderPath2))
                    {
                        Directory.CreateDirectory(DirectoryFolderPath2);
                    }
                    this.CopyFileToPcFolder(FileItem, itlpFolderPath, DirectoryFolderPath2, iPod);
                }
            }
        }

        /// <summary>
        /// 读取iBooks的相关文件到指定文件夹
        /// </summary>
        private void ReadiBooks(IPod iPod, string DirectoryFolderPath)
        {
            List<string> FileItem = this.BDFileDictionary[DBFileBackUp.BackUpFileEnum.iBooks.ToString()];
            // Books are read from a "Books" folder at the device root rather than from the iTunes
            // folder.
            string iBooksFilePath = Path.Combine(iPod.FileSystem.DriveLetter, "Books"); //IBook存储目录
            if (iPod.FileSystem.DirectoryExists(iBooksFilePath))
            {
                string iBooksToPcFilePath = Path.Combine(DirectoryFolderPath, "Books");
                if (!Directory.Exists(iBooksToPcFilePath))
                {
                    Directory.CreateDirectory(iBooksToPcFilePath);
                }
                this.CopyFileToPcFolder(FileItem, iBooksFilePath, iBooksToPcFilePath, iPod);
            }
        }

        /// <summary>
        /// 将设备文件搬移到指定文件夹
        /// </summary>
        private void CopyFileToPcFolder(List<string> fileNameList, string folderPath, string PcFolderPath, IPod iPod)
        {
            try
            {
                // Copies only the listed names that exist in the device folder. Because the try
                // surrounds the whole loop, one failed copy stops the remaining names in that
                // list.
                if (!string.IsNullOrEmpty(folderPath) && !string.IsNullOrEmpty(PcFolderPath))
                {
                    string folderToFilePath = "";
                    string targetToFilePath = "";
                    foreach (string fileName in fileNameList)
                    {
                        folderToFilePath = Path.Combine(folderPath, fileName);    //读取设备文件时的文件路径
                        targetToFilePath = Path.Combine(PcFolderPath, fileName);  //搬移设备文件到PC目录下
                        if (iPod.FileSystem.FileExists(folderToFilePath))
                        {
                            iPod.FileSystem.CopyFileFromDevice(folderToFilePath, targetToFilePath);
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
        /// 将程序生成的日志文件copy到指定目录.
        /// </summary>
        private void GetLogFile(string FolderPath)
        {
            try
            {
                // Copies the two application log files from the ErrorLog folder into staging,
                // overwriting, and records each copied path in ZipList; a missing log is skipped.
                string SystemLog = Path.Combine(getErrorLogPath(), "log_system.log");
                string FolderOfSystemLog = Path.Combine(FolderPath, "log_system.log");
                if (File.Exists(SystemLog))
                {
                    File.Copy(SystemLog, FolderOfSystemLog, true);
                    this.ZipList.Add(FolderOfSystemLog);
                }
                string ImobileSystemLog = Path.Combine(getErrorLogPath(), "imobiledevice.log");
                string FolderOfImobileSystemLog = Path.Combine(FolderPath, "imobiledevice.log");
                if (File.Exists(ImobileSystemLog))
                {
                    File.Copy(ImobileSystemLog, FolderOfImobileSystemLog, true);
                    ZipList.Add(FolderOfImobileSystemLog);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 创建压缩文件的字符串
        /// </summary>
        private string[] CreateZipArray()
        {
            // Returns null when ZipList is empty, otherwise an array copy of its paths.
            string[] ZipSourceList = null;
            if (this.ZipList != null && ZipList.Count > 0)
            {
                ZipSourceList = ZipList.ToArray();
            }
            return ZipSourceList;
        }

        /// <summary>
        /// [方法]- 搜索存储临时文件地址.
        /// </summary>
        /// <returns></returns>
        private string getErrorLogPath()
        {
            // Returns application data path plus "ErrorLog", or an empty string when that path is
            // empty or looking it up throws.
            string RootPath = "";
            try
            {
                RootPath = GetRoamingCatalogue();
                if (!string.IsNullOrEmpty(RootPath))
                {
                    RootPath = Path.Combine(RootPath, "ErrorLog");
                }
            }
            catch (Exception)
            {
                RootPath = "";
            }
            return RootPath;
        }

        /// <summary>
        /// 获取数据文件存储目录
        /// </summary>
        private string GetRoamingCatalogue()
        {
            return CommonTools.GetAPPDATAPath();
        }

        /// <summary>
        /// 创建文件夹，如果已经存在文件夹则首清理全部文件然后保存文件路径.
        /// </summary>
        /// <param name="FolderPath"></param>
        private void CreateFolder(string FolderPath)
        {
            // An existing folder is emptied of files and subfolders; the CreateDirectory call
            // afterwards does nothing for a folder that still exists.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            else
            {
                string[] Files = Directory.GetFiles(FolderPath);
                string[] Folders = Directory.GetDirectories(FolderPath);
                this.CleanFiles(Files);
                this.CleanFolder(Folders);
                Directory.CreateDirectory(FolderPath);
            }
        }

        /// <summary>
        /// [方法]- 写入文件内容.
        /// </summary>
        /// <param name="writePath">写入路径及文件</param>
        private void WriteInFile(string writePath)
        {
            try
            {
                // Replaces any existing file with the full report text plus a trailing line break,
                // then records the path in ZipList; a failure is logged and adds nothing to the
                // list.
                if (this.fileBuilder != null && !string.IsNullOrEmpty(writePath))
                {
                    if (File.Exists(writePath))
                    {
                        File.Delete(writePath);
                    }
                    string WriteContent = this.fileBuilder.ToString();
                    StreamWriter sWriter = new StreamWriter(writePath, false);
                    sWriter.WriteLine(WriteContent);
                    sWriter.Close();
                    this.ZipList.Add(writePath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        #endregion
    }
}
