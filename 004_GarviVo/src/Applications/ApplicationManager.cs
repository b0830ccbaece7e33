/*
 * Manages apps on a connected iOS device through the IPhone handle of the pod's file-system
 * provider. It lists installed apps with their sizes, reads icons, plists and folders, and backs
 * up, installs, reinstalls, removes or copies apps between two devices. Each proxy-based app
 * operation is bracketed by setting IsFinish to false, which opens the install proxy and fills
 * socket_fd, and then back to true, which stops the proxy, so socket_fd only holds a live
 * descriptor in between. Packages pass through the device folders /ApplicationArchives and
 * /PublicStaging and a local temp folder, where Info.plist, the metadata plist and the Container
 * data are extracted. Proxy and file-copy progress become AppProgressMessageEvent calls, while
 * outcomes go to the shared ResultSingleton counters and to the completion, success and error
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPhoneConnector;
using GarviVo.Transfer.MediaTrans;
using System.IO;
using GarviVo.CommonEnum;
using System.Threading;
using System.Drawing;
using ToolsHelper.Plist;
namespace GarviVo.Applications
{
    /// <summary>
    /// Holds per-device state for one IPod: the connection handle, the cached app lists, the
    /// install-proxy socket and the progress counters. Operations on one instance share socket_fd,
    /// progressStatus and the size counters through fields rather than locals, so overlapping calls
    /// on one instance would overwrite each other's socket and counters. InstallAppBetweenIPod also
    /// drives the source device's instance, toggling its IsFinish and passing its socket_fd.
    /// </summary>
    public class ApplicationManager
    {
        #region Progress: The Download_Progress business
        /// <summary>
        /// Is Using IPhone Util Finish
        /// </summary>
        private bool _isFinish = true;
        /// <summary>
        /// Setting this property is what opens and closes the install proxy, so it must bracket
        /// every proxy call: set it to false, pass socket_fd to the call, then set it to true. The
        /// setter acts on every assignment, not only on a change, and the backing value is stored
        /// only after the proxy side effect has run.
        /// </summary>
        public bool IsFinish
        {
            get { return _isFinish; }
            set
            {
                // Closing: socket_fd is zeroed, and the proxy is stopped only if the last open
                // succeeded, so closing a proxy that never opened just resets the flags.
                if (value)
                {
                    socket_fd = 0;
                    if (StartServiceStatus)
                    {
                        _iPhone.AppStopInstallProxy(service);
                    }
                    StartServiceStatus = false;
                }
                else
                {
                    // Opening: the proxy call fills socket_fd and service through ref. A true
                    // return still leaves StartServiceStatus false unless the descriptor is above
                    // 0, for example socket_fd 7 gives true and socket_fd 0 gives false, and a
                    // false StartServiceStatus makes the later close skip AppStopInstallProxy.
                    if (_iPhone.AppStartInstallProxy(ref socket_fd, ref service))
                    {
                        StartServiceStatus = socket_fd > 0 ? true : false;
                    }
                    else
                    {
                        // On a failed open both values are reset, so nothing the failed call may
                        // have written into socket_fd is passed to the next proxy call.
                        socket_fd = 0;
                        StartServiceStatus = false;
                    }
                }
                _isFinish = value;
            }
        }
        /// <summary>
        /// Starts unsignaled; as an AutoResetEvent, each Set releases a single waiter and then
        /// resets by itself.
        /// </summary>
        public AutoResetEvent _EventSemaphore = new AutoResetEvent(false);
        #endregion
        /// <summary>
        /// progressChangedEvent
        /// </summary>
        public delegate void AppProgressMessageHandle(int percentComplete, string status);
        /// <summary>
        /// Raised with an integer percentage and a status text, both from install-proxy messages
        /// (OnAppProxyProgressEvent) and from file copies (OnFileCopyProgress), so one listener
        /// sees every step of an operation.
        /// </summary>
        public event AppProgressMessageHandle AppProgressMessageEvent;
        public delegate void InstallSuccessEventHandle(bool param);
        /// <summary>
        /// The methods here raise this only with true, right after an operation's final check has
        /// passed.
        /// </summary>
        public event InstallSuccessEventHandle InstallSuccesEvent;
        /// <summary>
        /// confirmEvent
        /// </summary>
        public delegate void AppCofirmMessageHandle(string MessID, params object[] parms);
        public event AppCofirmMessageHandle AppCofirmMessageEvent;
        /// <summary>
        /// ErrorEvent
        /// </summary>
        public delegate void AppErrorMessageHandle(string MessID, params object[] parms);
        /// <summary>
        /// Raised with a message id and one argument: the app key or name when an app is missing,
        /// or the device type when the device family check fails; the minimum OS failure passes
        /// null.
        /// </summary>
        public event AppErrorMessageHandle AppErrorMessageEvent;
        /// <summary>
        /// CompleteEvent
        /// </summary>
        public delegate void AppCompleteHandle(string MessID, ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms);
        /// <summary>
        /// Raised at the end of backup, install, reinstall and remove with a message id telling how
        /// the operation ended, the mode, the app key, the caller's isLastDate flag passed through
        /// unchanged, and the app name as the one extra argument. ReinstallAppplication and
        /// InstallAppBetweenIPod pass false for the flag.
        /// </summary>
        public event AppCompleteHandle AppCompleteEvent;
        /// <summary>
        /// UpdateSingAppStepEvent
        /// </summary>
        public delegate void UpdateSingleAppStepHandle();
        /// <summary>
        /// Raised with no arguments before each major step of an operation; the count differs per
        /// path, for example a backup that packs, copies and cleans up raises it three times.
        /// </summary>
        public event UpdateSingleAppStepHandle UpdateSingleAppStepEvent;

        private String _iconPath = "";

        protected IPod pod;
        protected IPhoneConnector.IPhone _iPhone;
        /// <summary>
        /// Status text that OnFileCopyProgress sends with each percentage; each copy step sets it
        /// before starting, so listeners see the text of the most recent step.
        /// </summary>
        private string progressStatus = "";
        /// <summary>
        /// Shared result collector from the singleton: backup, install and remove add to its
        /// success or failure count and record a line with the app name and a message id, so
        /// results from many calls and instances accumulate in one place.
        /// </summary>
        protected ResultSingleton ResultList = ResultSingleton.getInstence();
        /// <summary>
        /// Public and kept between calls: the install methods set it from the version and
        /// configuration checks and then act on it. On a path that leaves it unset, including a
        /// version string that fails to parse, the value from an earlier call or one set by the
        /// caller decides whether the package is transferred.
        /// </summary>
        public bool ConfirmResult;
        /// <summary>
        /// Divisor for OnFileCopyProgress; each progress callback replaces it with that file's
        /// total, and RecCalcuSize also adds into it before a document copy.
        /// </summary>
        private long totalSize;
        /// <summary>
        /// Running sum of the chunk sizes reported by copy callbacks; each public operation resets
        /// it to 0 at its start, so percentages restart for every app.
        /// </summary>
        private long copiedSize;
        /// <summary>
        /// Bytes still left in the file being copied, the callback's total minus its copied count;
        /// for example a total of 2048 with 512 copied leaves 1536.
        /// </summary>
        private long singleFileSurplusSize;
        /// <summary>
        /// Outcome of the last operation, returned by each of them and also left in the field for
        /// callers that read it afterwards.
        /// </summary>
        public bool SuccessResult;
        /// <summary>
        /// True only while a proxy opened through IsFinish holds a descriptor above 0; it decides
        /// whether closing calls AppStopInstallProxy.
        /// </summary>
        public bool StartServiceStatus;
        /// <summary>
        /// Service handle filled by AppStartInstallProxy and handed back to AppStopInstallProxy;
        /// closing does not reset it.
        /// </summary>
        private int service;
        /// <summary>
        /// Descriptor of the open install proxy, passed to archive, install and uninstall calls; it
        /// is 0 after IsFinish is set to true and after a failed open.
        /// </summary>
        public int socket_fd;
        /// <summary>
        /// 用于记录设备中的应用列表
        /// </summary>
        private List<ApplicationEntry> _deviceApplist;
        /// <summary>
        /// 用于存储用户选择导出的应用软件信息列表
        /// </summary>
        private List<ApplicationEntry> _sourceAppList;
        /// <summary>
        /// Apps found on this device by the constructor; backup, remove, reinstall and the
        /// existence checks match against it by AppKey. It is a snapshot: none of the installs or
        /// removals here change it, so a caller must reassign it, for example from ParseAppList, to
        /// see their effect.
        /// </summary>
        public List<ApplicationEntry> DeviceApplist
        {
            get { return _deviceApplist; }
            set
            {
                _deviceApplist = value;
            }
        }
        /// <summary>
        /// Filled by the caller for InstallAppBetweenIPod; on the target device's manager it must
        /// hold the source device's apps, because an app missing from it is reported as not
        /// existing and nothing is copied.
        /// </summary>
        public List<ApplicationEntry> SourceAppList
        {
            get { return _sourceAppList; }
            set
            {
                _sourceAppList = value;
            }
        }

        public IPhoneConnector.IPhone IPhoneHandle
        {
            get { return _iPhone; }
        }

        /// <summary>
        /// For a device that is not iOS, _iPhone and DeviceApplist both stay null; methods that
        /// call _iPhone without a null check then need an iOS device to work.
        /// </summary>
        public ApplicationManager(IPod iPod)
        {
            pod = iPod;

            if (pod.DeviceInfo.IsIosDevice)
            {
                // The handle must be fetched before parsing, because ParseAppList returns null
                // while _iPhone is null.
                GetiPhoneObject();
                DeviceApplist = ParseAppList();
            }
        }

        private void GetiPhoneObject()
        {
            object obj = pod.FileSystem.GetProvider();
            // The provider is cast directly, so a provider object that is not an IPhone throws
            // InvalidCastException here; only a null provider yields a null handle.
            _iPhone = (obj != null) ? (IPhoneConnector.IPhone)obj : null;
        }
        /// <summary>
        /// 获取设备中的软件列表
        /// </summary>
        /// <returns></returns>
        public List<ApplicationEntry> ParseAppList()
        {
            // Read AppSize Info
            List<ApplicationEntry> listAppEntry = null;
            // Returns null, not an empty list, when there is no handle, while a handle whose agent
            // returns no data gives an empty list; RemoveApplication treats a null list as a
            // parsing failure.
            if (this._iPhone != null)
            {
                Dictionary<string, object> AppDataSize = ReadAppDataSize();
                if (AppDataSize == null)
                {
                    AppDataSize = new Dictionary<string, object>();
                }

                // Parse Application List
                listAppEntry = new List<ApplicationEntry>();
                // One entry per key of the agent's app dictionary, with the key as AppKey; an
                // entry whose value is not a nested dictionary is still added with only its key
                // set.
                foreach (var dic in AppDataSize)
                {
                    ApplicationEntry _app = new ApplicationEntry();
                    _app.AppKey = dic.Key;
                    object subDic = dic.Value;
                    if (subDic != null && subDic is Dictionary<string, object>)
                    {
                        Dictionary<string, object> _subDic = subDic as Dictionary<string, object>;
                        if (_subDic.ContainsKey("StaticDiskUsage"))
                        {
                            // The disk usage values must be boxed Int64, since unboxing a value of
                            // another numeric type throws InvalidCastException; a null value
                            // stores 0. Static usage becomes AppSize and dynamic usage
                            // DocumentSize.
                            _app.AppSize = (_subDic["StaticDiskUsage"] != null) ? (Int64)_subDic["StaticDiskUsage"] : 0;
                        }
                        if (_subDic.ContainsKey("DynamicDiskUsage"))
                        {
                            _app.DocumentSize = (_subDic["DynamicDiskUsage"] != null) ? (Int64)_subDic["DynamicDiskUsage"] : 0;
                        }
                        if (_subDic.ContainsKey("CFBundleDisplayName"))
                        {
                            // A null name or version becomes an empty string, while a missing key
                            // leaves the entry's default value.
                            _app.AppName = (_subDic["CFBundleDisplayName"] != null) ? _subDic["CFBundleDisplayName"].ToString() : "";
                        }
                        if (_subDic.ContainsKey("CFBundleVersion"))
                        {
                            _app.Version = (_subDic["CFBundleVersion"] != null) ? _subDic["CFBundleVersion"].ToString() : "";
                        }
                    }
                    listAppEntry.Add(_app);
                }
            }
            return listAppEntry;
        }

        /// <summary>
        /// Writes the given bytes to TempFiles\appInfo under the application data folder, replacing
        /// any earlier file, but only when the program name contains the marker tested below and
        /// the data folder already exists; TempFiles is created if needed. Otherwise nothing is
        /// written and nothing is reported.
        /// </summary>
        private void writeFileToAppData(byte[] AppBytes)
        {
            if (!String.IsNullOrEmpty(ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName))
            {
                if (ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName.Contains("PhoneClean"))
                {
                    string AppDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                    if (Directory.Exists(AppDataPath))
                    {
                        string TempFilesPath = Path.Combine(AppDataPath, "TempFiles");
                        if (!Directory.Exists(TempFilesPath))
                        {
                            Directory.CreateDirectory(TempFilesPath);
                        }
                        string AppInfoPath = Path.Combine(TempFilesPath, "appInfo");
                        if (File.Exists(AppInfoPath))
                        {
                            File.Delete(AppInfoPath);
                        }
                        FileStream file = File.Create(AppInfoPath);
                        BinaryWriter binSource = new BinaryWriter(file);
                        binSource.Write(AppBytes);
                        binSource.Close();
                        file.Close();
                    }
                }
            }
        }
        /// <summary>
        /// 暂时走不到这个方法 
        /// </summary>
        /// <param name="XmlBytes"></param>
        /// <returns></returns>
        private List<ApplicationEntry> PraseAppXml(byte[] XmlBytes)
        {
            // Converts the device's binary app plist to XML bytes, parses it, and builds one entry
            // per top-level key, after first saving the raw bytes through writeFileToAppData. A
            // failure in any of these steps is logged and yields an empty list rather than null.
            List<ApplicationEntry> listAppEntry = new List<ApplicationEntry>();
            Dictionary<string, dynamic> dicPrasedAppInfo = null;
            try
            {
                writeFileToAppData(XmlBytes);
                byte[] applicationBytes = _iPhone.FormatPlistToXMLData(XmlBytes);
                if (applicationBytes != null && applicationBytes.Length > 0)
                {
                    dicPrasedAppInfo = PListReadWrite.readPlist(applicationBytes);
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            if (dicPrasedAppInfo != null && dicPrasedAppInfo.Count > 0)
            {
                foreach (var dic in dicPrasedAppInfo)
                {
                    ApplicationEntry _app = new ApplicationEntry();
                    _app.AppKey = dic.Key;
                    // A value that is not a dictionary gives an entry with only AppKey set.
                    Dictionary<string, dynamic> subDic = dic.Value as Dictionary<string, dynamic>;
                    if (subDic != null && subDic.Count > 0)
                    {
                        // CFBundleDisplayName wins over CFBundleName when both are present.
                        if (subDic.ContainsKey("CFBundleDisplayName"))
                        {
                            _app.AppName = subDic["CFBundleDisplayName"].ToString();
                        }
                        else if (subDic.ContainsKey("CFBundleName"))
                        {
                            _app.AppName = subDic["CFBundleName"].ToString();
                        }
                        if (subDic.ContainsKey("CFBundleShortVersionString"))
                        {
                            _app.Version = subDic["CFBundleShortVersionString"].ToString();
                            // The short version is kept only if System.Version can parse it;
                            // otherwise CFBundleVersion replaces it. For example "2.3" is kept,
                            // while "2.3 beta" throws and is replaced by the bundle version, or
                            // stays as it is when there is no bundle version.
                            try
                            {
                                Version ver = new Version(_app.Version);
                            }
                            catch
                            {
                                if (subDic.ContainsKey("CFBundleVersion"))
                                {
                                    _app.Version = subDic["CFBundleVersion"].ToString();
                                }
                            }
                        }
                        else if (subDic.ContainsKey("CFBundleVersion"))
                        {
                            _app.Version = subDic["CFBundleVersion"].ToString();
                        }
                        if (subDic.ContainsKey("MinimumOSVersion"))
                        {
                            _app.MinimumOSVersion = subDic["MinimumOSVersion"].ToString();
                        }
                        if (subDic.ContainsKey("DTPlatformName"))
                        {
                            _app.DTPlatformName = subDic["DTPlatformName"].ToString();
                        }
                    }
                    listAppEntry.Add(_app);
                }
            }
            return listAppEntry;
        }
        /// <summary>
        /// Read Application Size 
        /// </summary>
        public Dictionary<string, dynamic> ReadAppDataSize()
        {
            // Tries once to fetch a missing handle and then calls it without a second check, so
            // the pod's provider must exist here. The dictionary returned, possibly null, is what
            // ParseAppList turns into entries.
            if (_iPhone == null)
            {
                GetiPhoneObject();
            }
            return _iPhone.AgentReadAppsInfo();
        }

        /// <summary>
        /// 获取应用跟路径信息
        /// </summary>
        /// <param name="Phone"></param>
        /// <param name="Appkey"></param>
        /// <returns></returns>
        public AppRootPath GetAppRootInfo(IPhoneConnector.IPhone Phone, string Appkey)
        {
            // The guard checks this manager's own handle while the lookup runs on the passed
            // handle, which lets InstallAppBetweenIPod query the source device through the
            // target's manager. Null comes back for an empty key or a missing own handle.
            AppRootPath rootPathInfo = null;
            if (_iPhone != null)
            {
                if (!string.IsNullOrEmpty(Appkey))
                {
                    rootPathInfo = Phone.GetApplicationRootInfo(Appkey);
                }
            }
            return rootPathInfo;
        }
        /// <summary>
        /// 获取应用跟路径信息
        /// </summary>
        /// <param name="Appkey"></param>
        /// <returns></returns>
        public AppRootPath GetAppRootInfo(string Appkey)
        {
            // Same lookup on this device's own handle; null when there is no handle or the key is
            // null or empty.
            AppRootPath rootPathInfo = null;
            if (_iPhone != null)
            {
                if (!string.IsNullOrEmpty(Appkey))
                {
                    rootPathInfo = _iPhone.GetApplicationRootInfo(Appkey);
                }
            }
            return rootPathInfo;
        }
        /// <summary>
        /// 获取应用的Plist信息 Stoket id  apple id info
        /// </summary>
        /// <param name="Appkey"></param>
        /// <param name="plist"></param>
        /// <param name="AppItem"></param>
        /// <returns></returns>
        public ApplicationEntry getAppPlist(string Appkey, string plist, ApplicationEntry AppItem)
        {
            AppPlistInfo appPlistInfo = null;
            if (_iPhone != null)
            {
                appPlistInfo = _iPhone.GetAppPlistInfo(Appkey, plist);
                if (appPlistInfo != null)
                {
                    AppItem.AppStoreID = appPlistInfo.AppleID;
                    AppItem.Copyright = appPlistInfo.Copyright;
                    AppItem.PurchaseDate = appPlistInfo.PurchaseDate != null ? Convert.ToDateTime(appPlistInfo.PurchaseDate).ToString("yyyy-MM-dd HH:MM:ss") : "";
                }
            }
            return AppItem;
        }
        /// <summary>
        /// set icp dll handle 
        /// </summary>
        public void SetHandleInfo()
        {
            // Passes straight to the handle's SetHandle with no null check, so it needs an iOS
            // device.
            _iPhone.SetHandle();
        }
        /// <summary>
        /// 获取应用的Icon
        /// </summary>
        /// <param name="Appkey"></param>
        /// <param name="AppIcon"></param>
        /// <param name="AppItem"></param>
        /// <returns></returns>
        public ApplicationEntry GetApplicationIcon(string Appkey, string AppIcon, ApplicationEntry AppItem)
        {
            // The entry's icon is overwritten only when bytes come back, so a failed or skipped
            // read leaves any earlier icon in place; the same entry object is returned.
            byte[] IconBytes = null;
            if (_iPhone != null)
            {
                if (!string.IsNullOrEmpty(Appkey))
                {
                    IconBytes = _iPhone.GetApplicationIcon(Appkey, AppIcon);
                }
            }
            if (IconBytes != null)
            {
                AppItem.AppIcon = IconBytes;
            }
            return AppItem;
        }

        /// <summary>
        /// Success is judged only from the local file: the old target is deleted first so a
        /// leftover copy cannot pass the check, then the export runs, and the result is true only
        /// if the target now exists with at least one byte. A failed delete is ignored.
        /// </summary>
        public bool ExportAppFileToPc(IPhoneConnector.IPhone Phone, string AppKey, string sourceFileName, string targetFileName)
        {
            if (File.Exists(targetFileName))
            {
                try
                {
                    File.Delete(targetFileName);
                }
                catch
                {
                }
            }
            Phone.ExportAppFileToPc(AppKey, sourceFileName, targetFileName);
            FileInfo fileInfo = new FileInfo(targetFileName);
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取应用目录信息
        /// </summary>
        /// <param name="AppKey"></param>
        /// <param name="AppPath"></param>
        /// <returns></returns>
        public List<IPhoneFileInfo> GetAppDirectory(string AppKey, string AppPath)
        {
            // Returns the handle's listing of the given app folder, or null when there is no
            // handle.
            List<IPhoneFileInfo> listAppDirectoryInfo = null;
            if (_iPhone != null)
            {
                listAppDirectoryInfo = _iPhone.GetAppDirectory(AppKey, AppPath);
            }
            return listAppDirectoryInfo;
        }



        /// <summary>
        /// Opens the per-app connection used by file calls such as CopyFileToDevice, ItemExists and
        /// CreateDirectory; the methods here pair each successful open with CloseAppConnection.
        /// </summary>
        public bool OpenAppConnection(string AppKey)
        {
            if (_iPhone.AppConnection(AppKey))
            {
                return true;
            }
            return false;
        }
        public void CloseAppConnection()
        {
            _iPhone.CloseAppConnection();
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="DeletePath"></param>
        /// <returns></returns>
        public bool DeleteFolder(string DeletePath)
        {
            // Any exception from the recursive delete becomes false; true means only that the call
            // returned.
            bool result = false;
            try
            {
                _iPhone.DeleteAllSubDirAndFiles(DeletePath);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="DeletePath"></param>
        public bool DeleteFiles(string DeletePath)
        {
            // Single-item delete with the same rule: a thrown exception gives false, any return
            // gives true.
            bool result = false;
            try
            {
                _iPhone.DeleteItem(DeletePath);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="DeletePathList"></param>
        /// <returns></returns>
        public bool DeleteFile(List<string> DeletePathList)
        {
            // Deletes each path in order and stops at the first one that throws, returning false
            // while the earlier deletions stay done. A null or empty list deletes nothing and
            // returns true.
            bool result = false;
            try
            {
                if (DeletePathList != null && DeletePathList.Count > 0)
                {
                    foreach (string DeletePath in DeletePathList)
                    {
                        _iPhone.DeleteFile(DeletePath);
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 重装应用程序
        /// </summary>
        /// <param name="AppKey">应用程序key</param>
        /// <returns></returns>
        public bool ReinstallAppplication(string AppKey)
        {
            // Reinstalls an app from itself: the installed app is packed without documents on the
            // device, the archive is copied to the staging folder, the app is uninstalled and then
            // installed again from the staged copy, and both archive files are deleted at the end.
            // SuccessResult becomes true only when the app root exists after that install; every
            // other path, including an app missing from DeviceApplist, returns false.
            copiedSize = 0;
            totalSize = 0;
            singleFileSurplusSize = 0;
            SuccessResult = false;
            ApplicationEntry existAppInfo = null;
            if (DeviceApplist != null)
            {
                // Lookup by AppKey in the cached list; with duplicate keys the first match is
                // used.
                var existAppList = DeviceApplist.Where(p => p.AppKey == AppKey);
                if (existAppList != null && existAppList.ToList().Count() > 0)
                {
                    existAppInfo = existAppList.First();
                }
                else
                {
                    existAppInfo = null;
                }
            }
            else
            {
                existAppInfo = null;
            }
            if (existAppInfo != null)
            {
                // Both folders are ensured up front: the packing step's archive is looked for in
                // /ApplicationArchives and the staged copy goes to /PublicStaging.
                if (!pod.FileSystem.DirectoryExists("/ApplicationArchives"))
                {
                    pod.FileSystem.CreateDirectory("/ApplicationArchives");
                }
                if (!pod.FileSystem.DirectoryExists("/PublicStaging"))
                {
                    pod.FileSystem.CreateDirectory("/PublicStaging");
                }
                // Example: key com.example.notes gives /ApplicationArchives/com.example.notes.zip
                // as the archive and /PublicStaging/com.example.notes.zip as the staged copy.
                string appSourceZipPath = string.Format("/ApplicationArchives/{0}.zip", AppKey);
                string appDistZipPath = string.Format("/PublicStaging/{0}.zip", AppKey);

                if (UpdateSingleAppStepEvent != null)
                {
                    UpdateSingleAppStepEvent();
                }
                // The progress handler is attached only around the packing step; removing a new
                // delegate for the same method on the same instance detaches the earlier one,
                // because delegates compare by target and method.
                _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                bool result = false;
                // A leftover archive is removed through the proxy before packing, so the existence
                // check after packing sees only the archive made now; the removal's result is
                // overwritten by the packing result.
                if (pod.FileSystem.FileExists(appSourceZipPath))
                {
                    IsFinish = false;
                    result = _iPhone.RemoveApplicationArchive(AppKey, socket_fd);
                    IsFinish = true;
                }
                if (pod.FileSystem.FileExists(appDistZipPath))
                {
                    IsFinish = false;
                    _iPhone.DeleteFile(appDistZipPath);
                    IsFinish = true;
                }
                IsFinish = false;
                // Packing always uses ApplicationOnly here, so the reinstall carries no documents;
                // the archive is then expected at appSourceZipPath and checked for before copying.
                if (!_iPhone.CompressApplication(ArchiveTypeEnum.ApplicationOnly, AppKey, socket_fd))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                IsFinish = true;
                _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);

                if (result && pod.FileSystem.FileExists(appSourceZipPath))
                {
                    IsFinish = false;

                    // The copy runs on the device, and the presence of the staged file, not a
                    // return value, decides whether the uninstall happens, so the app is
                    // uninstalled only when a copy to install from exists.
                    _iPhone.CopyFile(appSourceZipPath, appDistZipPath);

                    IsFinish = true;
                    if (pod.FileSystem.FileExists(appDistZipPath))
                    {
                        if (UpdateSingleAppStepEvent != null)
                        {
                            UpdateSingleAppStepEvent();
                        }
                        IsFinish = false;
                        _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                        _iPhone.ApplicationUninstall(AppKey, socket_fd);
                        _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                        IsFinish = true;

                        // The install runs only if the root check after uninstalling gives false
                        // or null; a definite true means the app is still there and the install is
                        // skipped.
                        bool? installCheckRet = _iPhone.CheckAppDirExsit(AppKey, "/");
                        if (!(installCheckRet.GetValueOrDefault() && installCheckRet.HasValue))
                        {
                            if (UpdateSingleAppStepEvent != null)
                            {
                                UpdateSingleAppStepEvent();
                            }
                            IsFinish = false;
                            _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                            _iPhone.ApplicationInstall(appDistZipPath, socket_fd);
                            _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                            IsFinish = true;
                            // The check uses GetValueOrDefault together with HasValue, so only a
                            // definite true counts as installed.
                            bool? installCheckRetB = _iPhone.CheckAppDirExsit(AppKey, "/");
                            if (installCheckRetB.GetValueOrDefault() && installCheckRetB.HasValue)
                            {
                                SuccessResult = true;
                                if (InstallSuccesEvent != null)
                                {
                                    InstallSuccesEvent(SuccessResult);
                                }
                            }
                        }
                    }
                }
                // Cleanup runs whatever the outcome, removing the archive through the proxy and
                // the staged copy directly, so neither package stays on the device.
                if (pod.FileSystem.FileExists(appSourceZipPath))
                {
                    IsFinish = false;
                    _iPhone.RemoveApplicationArchive(AppKey, socket_fd);
                    IsFinish = true;
                }
                if (pod.FileSystem.FileExists(appDistZipPath))
                {
                    IsFinish = false;
                    _iPhone.DeleteFile(appDistZipPath);
                    IsFinish = true;
                }
            }
            // The completion event fires even when the app was not found, using the key as the
            // name in that case, and passes false for isLastDate.
            if (AppCompleteEvent != null)
            {
                AppCompleteEvent("MSG_App_Uninstall_Complete", ApplicationMode.Install, AppKey, false, existAppInfo != null ? existAppInfo.AppName : AppKey);
            }
            return SuccessResult;
        }

        /// <summary>
        /// Backs up one app to a local .ipa: ensures the app's Documents, Library and tmp folders
        /// exist, has the device pack the app into /ApplicationArchives with the requested archive
        /// type, copies that archive to localPath if the drive has room, then removes the device
        /// archive. CurrAppExportPath receives the local file name, staying empty when the app is
        /// not in DeviceApplist, and success requires that file to exist afterwards.
        /// </summary>
        public bool BackupApplication(ArchiveTypeEnum archiveType, string AppKey, string AppName, string localPath, out string CurrAppExportPath, bool isLastDate)
        {
            copiedSize = 0;
            totalSize = 0;
            singleFileSurplusSize = 0;
            CurrAppExportPath = "";
            ApplicationEntry existAppInfo = null;
            if (DeviceApplist != null)
            {
                var existAppList = DeviceApplist.Where(p => p.AppKey == AppKey);
                if (existAppList != null && existAppList.ToList().Count() > 0)
                {
                    existAppInfo = existAppList.First();
                }
                else
                {
                    existAppInfo = null;
                }
            }
            else
            {
                existAppInfo = null;
            }
            // The drive comes from the root of localPath, so localPath must be rooted even for an
            // app that turns out to be missing; the drive's free space is compared with the
            // archive length before copying.
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(localPath).ToString());
            if (existAppInfo != null)
            {
                // A folder is created only when the check gives a definite false; a null result
                // leaves it alone. The same rule applies to Library and tmp below.
                bool? documentDirCheckResult = _iPhone.CheckAppDirExsit(AppKey, "/Documents");
                if (!documentDirCheckResult.GetValueOrDefault() && documentDirCheckResult.HasValue)
                {
                    _iPhone.CreateAppDir(AppKey, "/Documents");
                }
                bool? libraryDirCheckResult = _iPhone.CheckAppDirExsit(AppKey, "/Library");
                if (!libraryDirCheckResult.GetValueOrDefault() && libraryDirCheckResult.HasValue)
                {
                    _iPhone.CreateAppDir(AppKey, "/Library");
                }
                bool? tempDirCheckResult = _iPhone.CheckAppDirExsit(AppKey, "/tmp");
                if (!tempDirCheckResult.GetValueOrDefault() && tempDirCheckResult.HasValue)
                {
                    _iPhone.CreateAppDir(AppKey, "/tmp");
                }
                if (!pod.FileSystem.DirectoryExists("/ApplicationArchives"))
                {
                    pod.FileSystem.CreateDirectory("/ApplicationArchives");
                }
                string appZipPath = string.Format("/ApplicationArchives/{0}.zip", AppKey);
                // This repeats the lookup above on the same list and key, so appInfo is the same
                // entry as existAppInfo and the versioned file name is the one used.
                var existAppInfoList = DeviceApplist.Where(p => p.AppKey == AppKey);
                ApplicationEntry appInfo = null;
                if (existAppInfoList != null && existAppInfoList.ToList().Count() > 0)
                {
                    appInfo = existAppInfoList.First();
                }
                // All and DocumentsOnly are labelled as including documents, every other archive
                // type as app only.
                string fileNamePostfix = "";
                if (archiveType == ArchiveTypeEnum.All || archiveType == ArchiveTypeEnum.DocumentsOnly)
                {
                    fileNamePostfix = "including docs";
                }
                else
                {
                    fileNamePostfix = "app only";
                }
                if (appInfo != null)
                {
                    // Example: AppName "Notes", version 2.1 and archive type All give
                    // localPath\Notes(v2.1-including docs).ipa, after the name passes through
                    // ReplaceSpecialChar.
                    CurrAppExportPath = Path.Combine(localPath, string.Format("{0}(v{1}-{2}).ipa", ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(AppName), appInfo.Version, fileNamePostfix));
                }
                else
                {
                    CurrAppExportPath = Path.Combine(localPath, string.Format("{0}({1}).ipa", ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(AppName), fileNamePostfix));
                }

                _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);

                if (UpdateSingleAppStepEvent != null)
                {
                    UpdateSingleAppStepEvent();
                }

                bool result = false;
                // A leftover archive for this key is removed before packing, so the length and
                // copy below use only the archive made now.
                if (pod.FileSystem.FileExists(appZipPath))
                {
                    IsFinish = false;
                    result = _iPhone.RemoveApplicationArchive(AppKey, socket_fd);
                    IsFinish = true;
                }
                IsFinish = false;

                if (!_iPhone.CompressApplication(archiveType, AppKey, socket_fd))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                IsFinish = true;
                _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                // Here result is the packing outcome; a failed packing skips the copy and records
                // an archive error.
                if (result)
                {
                    if (pod.FileSystem.FileExists(appZipPath))
                    {
                        // The archive length must be strictly below the drive's free space; an
                        // archive of exactly the free size is refused and recorded as out of space
                        // with the drive name.
                        if (pod.FileSystem.GetFileLength(appZipPath) < drive.AvailableFreeSpace)
                        {
                            if (UpdateSingleAppStepEvent != null)
                            {
                                UpdateSingleAppStepEvent();
                            }
                            progressStatus = "Copy application file";
                            // The copy reports through OnFileCopyProgress with progressStatus as
                            // its text, and the handler is detached right after the copy.
                            pod.FileSystem.FileCopyProgress += new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                            pod.FileSystem.CopyFileFromDevice(appZipPath, CurrAppExportPath);
                            pod.FileSystem.FileCopyProgress -= new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                            if (UpdateSingleAppStepEvent != null)
                            {
                                UpdateSingleAppStepEvent();
                            }
                            IsFinish = false;
                            _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                            // The device archive is removed after every copy attempt; result takes
                            // this removal's value, but success is decided only by the local file
                            // check below.
                            result = _iPhone.RemoveApplicationArchive(AppKey, socket_fd);
                            _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                            IsFinish = true;
                            Thread.Sleep(1000);
                            if (File.Exists(CurrAppExportPath))
                            {
                                SuccessResult = true;
                                if (InstallSuccesEvent != null)
                                {
                                    InstallSuccesEvent(SuccessResult);
                                }
                                // Success increments the shared success count; each failure branch
                                // of this method increments the failure count instead, once per
                                // call.
                                ResultList.MediaSuccessCount++;
                                ResultList.RecordReult(AppName, ResultTypeEnum.Success, "MSG_App_Backup", null);
                            }
                            else
                            {
                                SuccessResult = false;
                                ResultList.MediaFaildCount++;
                                ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Error", null);
                            }
                        }
                        else
                        {
                            SuccessResult = false;
                            ResultList.MediaFaildCount++;
                            ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", drive.Name);
                        }
                    }
                    else
                    {
                        SuccessResult = false;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Error", null);
                    }
                    // Completion is reported as MSG_App_Backup_Complete whenever packing
                    // succeeded, even when the space check or copy then failed; the name comes
                    // from the device list entry, not from the AppName argument.
                    if (AppCompleteEvent != null)
                    {
                        AppCompleteEvent("MSG_App_Backup_Complete", ApplicationMode.Backup, AppKey, isLastDate, existAppInfo.AppName);
                    }
                }
                else
                {
                    SuccessResult = false;
                    ResultList.MediaFaildCount++;
                    ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Archive_Error", null);
                    _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);

                    if (AppCompleteEvent != null)
                    {
                        AppCompleteEvent("MSG_App_Backup_Failed", ApplicationMode.Backup, AppKey, isLastDate, existAppInfo.AppName);
                    }
                }
            }
            else
            {
                // An app missing from DeviceApplist records NotExist and raises the error event,
                // but no completion event.
                SuccessResult = false;
                ResultList.MediaFaildCount++;
                ResultList.RecordReult(AppName, ResultTypeEnum.NotExist, "MSG_App_NotExist", null);
                if (AppErrorMessageEvent != null)
                {
                    AppErrorMessageEvent("MSG_App_Not_Exist", AppKey);
                }
            }
            return SuccessResult;
        }

        /// <summary>
        /// install Application
        /// </summary>
        /// <param name="appLocalPath">installation package path</param>
        /// <returns></returns>
        public bool InstallApplication(ArchiveTypeEnum archiveType, string appLocalPath, bool isLastDate)
        {
            // Installs a local package on this device or, with DocumentsOnly, copies only its
            // saved data into an app already installed. The package's metadata plist supplies
            // bundle id, name and version; its Info.plist decides whether the device can run it; a
            // comparison with the installed version, gated by the app configuration, sets
            // ConfirmResult; only then is the package copied to /PublicStaging and installed
            // through the proxy, followed by its data when archiveType is All.
            copiedSize = 0;
            totalSize = 0;
            singleFileSurplusSize = 0;
            // The file name with extension, not the name from the metadata, is what results and
            // events report.
            string AppName = new FileInfo(appLocalPath).Name;
            string AppKey = "";
            ApplicationEntry currAppInfo = null;
            ApplicationEntry existAppInfo = null;
            // Fills currAppInfo from the package's metadata, null when it has no bundle id, and
            // existAppInfo from DeviceApplist by that id; without a bundle id AppKey becomes
            // "unknown".
            CheckAppExist(appLocalPath, out currAppInfo, out existAppInfo);
            if (currAppInfo != null)
            {
                AppKey = currAppInfo.AppKey;
            }
            else
            {
                AppKey = "unknown";
            }
            // DocumentsOnly never installs: the app must already be in DeviceApplist and its root
            // folder must exist, and the Container folder extracted from the package is copied
            // into it.
            if (archiveType == ArchiveTypeEnum.DocumentsOnly)
            {
                if (UpdateSingleAppStepEvent != null)
                {
                    UpdateSingleAppStepEvent();
                }
                if (existAppInfo != null)
                {
                    string ducumentPath = "";
                    GetAppDocument(appLocalPath, ref currAppInfo, out ducumentPath);
                    progressStatus = "Copying App data to target device";
                    bool? AppDirExistRet = _iPhone.CheckAppDirExsit(AppKey, "/");
                    if (AppDirExistRet.GetValueOrDefault() && AppDirExistRet.HasValue)
                    {
                        // Sends a first progress report with zero sizes; 0 of 0 gives a NaN ratio,
                        // its text fails Convert.ToInt32, and OnFileCopyProgress reports 0 percent
                        // with the current status.
                        OnFileCopyProgress(0, 0, 0);
                        // Success is recorded whether or not the package held a Container folder
                        // to copy.
                        if (!string.IsNullOrEmpty(ducumentPath))
                        {
                            CopyDocumentToDevice(ducumentPath, AppKey);
                        }
                        SuccessResult = true;
                        if (InstallSuccesEvent != null)
                        {
                            InstallSuccesEvent(SuccessResult);
                        }
                        SuccessResult = true;
                        if (InstallSuccesEvent != null)
                        {
                            InstallSuccesEvent(SuccessResult);
                        }
                        ResultList.MediaSuccessCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Success, "MSG_App_Install", null);
                    }
                    else
                    {
                        SuccessResult = false;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Install2", null);
                    }
                }
                else
                {
                    SuccessResult = false;
                    ResultList.MediaFaildCount++;
                    ResultList.RecordReult(AppName, ResultTypeEnum.NotExist, "MSG_App_NotExist", null);
                    if (AppErrorMessageEvent != null)
                    {
                        AppErrorMessageEvent("MSG_App_Not_Exist", AppKey);
                    }
                    if (AppCompleteEvent != null)
                    {
                        AppCompleteEvent("MSG_App_Install_Complete", ApplicationMode.Install, AppKey, false, AppName);
                    }
                }
            }
            else
            {
                // For a full install the device check runs first; it records its own failure and
                // error event, so its else branch below only clears the flags.
                if (CheckDeviceAllowInstall(appLocalPath, AppName))
                {
                    if (currAppInfo != null)
                    {
                        if (existAppInfo != null)
                        {
                            var appConfigPlistWrt = new ConfigerPlists.AppConfigPlist(pod);
                            // Both versions must be non-empty to compare. System.Version compares
                            // numerically by component, so 1.10 is newer than 1.9; a newer package
                            // needs IsAppUpgrade and an older one IsAppDowngrade in the app
                            // configuration, otherwise the install is cancelled with a recorded
                            // failure.
                            if (!string.IsNullOrEmpty(currAppInfo.Version) && !string.IsNullOrEmpty(existAppInfo.Version))
                            {
                                try
                                {
                                    if (new Version(currAppInfo.Version) > new Version(existAppInfo.Version))
                                    {
                                        if (appConfigPlistWrt.IsAppUpgrade)
                                        {
                                            ConfirmResult = true;
                                        }
                                        else
                                        {
                                            ConfirmResult = false;
                                            SuccessResult = false;
                                            ResultList.MediaFaildCount++;
                                            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_CancelsUpgrade", null);
                                        }
                                    }
                                    else if (new Version(currAppInfo.Version) < new Version(existAppInfo.Version))
                                    {
                                        if (appConfigPlistWrt.IsAppDowngrade)
                                        {
                                            ConfirmResult = true;
                                        }
                                        else
                                        {
                                            ConfirmResult = false;
                                            SuccessResult = false;
                                            ResultList.MediaFaildCount++;
                                            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_CancelsDowngrade", null);
                                        }
                                    }
                                    else
                                    {
                                        // Same version: unless the configuration allows importing
                                        // data only, an All request is reduced to ApplicationOnly,
                                        // so the package is installed again but its data is not
                                        // copied.
                                        if ((!appConfigPlistWrt.IsAppImportJustData) && archiveType == ArchiveTypeEnum.All)
                                        {
                                            archiveType = ArchiveTypeEnum.ApplicationOnly;
                                        }
                                        ConfirmResult = true;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (existAppInfo.AppKey != null)
                            {
                                // When a version is missing but the installed entry has a key, the
                                // package is accepted as for equal versions, with the same
                                // reduction of All to ApplicationOnly.
                                if ((!appConfigPlistWrt.IsAppImportJustData) && archiveType == ArchiveTypeEnum.All)
                                {
                                    archiveType = ArchiveTypeEnum.ApplicationOnly;
                                }
                                ConfirmResult = true;
                            }
                            else
                            {
                                // Nothing sets ConfirmResult here, so a false value left from
                                // before cancels the install with a recorded failure, and a true
                                // one lets it proceed.
                                if (!ConfirmResult)
                                {
                                    SuccessResult = false;
                                    ResultList.MediaFaildCount++;
                                    ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                                }
                            }
                        }
                        else
                        {
                            // An app not yet on the device needs no version confirmation.
                            ConfirmResult = true;
                        }
                    }
                    else
                    {
                        // A package without a bundle id is rejected even after passing the device
                        // check.
                        SuccessResult = false;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                    }
                }
                else
                {
                    SuccessResult = false;
                    ConfirmResult = false;
                }
                if (ConfirmResult)
                {
                    string ducumentPath = "";
                    if (currAppInfo != null)
                    {
                        // Extracts the package's Container folder to a temp folder named after the
                        // app before the package is copied; the data is only written to the device
                        // after the install below.
                        GetAppDocument(appLocalPath, ref currAppInfo, out ducumentPath);
                        if (currAppInfo != null)
                        {
                            if (UpdateSingleAppStepEvent != null)
                            {
                                UpdateSingleAppStepEvent();
                            }
                            progressStatus = "Transfer Application to the device.";

                            if (!pod.FileSystem.DirectoryExists("/PublicStaging"))
                            {
                                pod.FileSystem.CreateDirectory("/PublicStaging");
                            }
                            // The package is staged under its bundle id with an .app name, for
                            // example /PublicStaging/com.example.notes.app, and installed from
                            // that path.
                            string appLocalPathB = "/PublicStaging/" + AppKey + ".app";

                            pod.FileSystem.FileCopyProgress += new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                            pod.FileSystem.CopyFileToDevice(appLocalPath, appLocalPathB);
                            pod.FileSystem.FileCopyProgress -= new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);

                            // The presence of the staged file, not the copy call, decides whether
                            // the install is attempted.
                            if (pod.FileSystem.FileExists(appLocalPathB))
                            {
                                if (UpdateSingleAppStepEvent != null)
                                {
                                    UpdateSingleAppStepEvent();
                                }
                                IsFinish = false;
                                _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                                bool installed = _iPhone.ApplicationInstall(appLocalPathB, socket_fd);

                                _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                                IsFinish = true;

                                if (UpdateSingleAppStepEvent != null)
                                {
                                    UpdateSingleAppStepEvent();
                                }
                                // Data goes into the app only after installing and only for All;
                                // with ApplicationOnly, including an All request reduced above,
                                // the extracted folder stays in the temp path.
                                if (archiveType == ArchiveTypeEnum.All)
                                {
                                    if (!string.IsNullOrEmpty(ducumentPath))
                                    {
                                        CopyDocumentToDevice(ducumentPath, AppKey);
                                    }
                                }
                                bool? installCheckRet = _iPhone.CheckAppDirExsit(AppKey, "/");
                                // Success needs both the proxy's true return and a definite true
                                // from the root folder check.
                                if (installed && installCheckRet.GetValueOrDefault() && installCheckRet.HasValue)
                                {
                                    SuccessResult = true;
                                    if (InstallSuccesEvent != null)
                                    {
                                        InstallSuccesEvent(SuccessResult);
                                    }
                                    ResultList.MediaSuccessCount++;
                                    ResultList.RecordReult(AppName, ResultTypeEnum.Success, "MSG_App_Install", null);
                                }
                                else
                                {
                                    SuccessResult = false;
                                    ResultList.MediaFaildCount++;
                                    ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Install2", null);
                                }
                            }
                            else
                            {
                                SuccessResult = false;
                                ResultList.MediaFaildCount++;
                                ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Error", null);
                            }
                        }
                    }
                    // Once confirmed, completion is reported as MSG_App_Install_Complete whatever
                    // the install gave; an unconfirmed install reports MSG_App_Install_Faild.
                    if (AppCompleteEvent != null)
                    {
                        AppCompleteEvent("MSG_App_Install_Complete", ApplicationMode.Install, AppKey, isLastDate, AppName);
                    }
                }
                else
                {
                    if (AppCompleteEvent != null)
                    {
                        AppCompleteEvent("MSG_App_Install_Faild", ApplicationMode.Install, AppKey, isLastDate, AppName);
                    }
                }
            }
            // Logs the time the call ended.
            ToolsHelper.SysLog.LogMessager.WriteInfo(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
            return SuccessResult;
        }
        /// <summary>
        /// remove application
        /// </summary>
        /// <param name="AppKey"></param>
        /// <param name="AppName"></param>
        /// <param name="isLastDate"></param>
        /// <returns></returns>
        public bool RemoveApplication(string AppKey, string AppName, bool isLastDate)
        {
            // Uninstalls an app found in DeviceApplist through the install proxy and then verifies
            // the removal by checking the app root folder on the device.
            copiedSize = 0;
            totalSize = 0;
            singleFileSurplusSize = 0;
            ApplicationEntry existAppInfo = null;
            if (DeviceApplist != null)
            {
                var existAppList = DeviceApplist.Where(p => p.AppKey == AppKey);
                if (existAppList != null && existAppList.ToList().Count() > 0)
                {
                    existAppInfo = existAppList.First();
                }
                else
                {
                    existAppInfo = null;
                }
                if (existAppInfo != null)
                {
                    if (UpdateSingleAppStepEvent != null)
                    {
                        UpdateSingleAppStepEvent();
                    }
                    IsFinish = false;
                    _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                    bool uninstalled = _iPhone.ApplicationUninstall(AppKey, socket_fd);
                    _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                    IsFinish = true;

                    bool? checkResult = _iPhone.CheckAppDirExsit(AppKey, "/");
                    // Removal counts as failed if the proxy returned false or the root check still
                    // gives a definite true; && binds tighter than ||, so uninstalled true with a
                    // null check result counts as success.
                    if (!uninstalled || checkResult.GetValueOrDefault() && checkResult.HasValue)
                    {
                        SuccessResult = false;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Remove2", null);
                    }
                    else
                    {
                        SuccessResult = true;
                        ResultList.MediaSuccessCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Success, "MSG_App_Remove", null);
                    }
                    if (AppCompleteEvent != null)
                    {
                        AppCompleteEvent("MSG_App_Uninstall_Complete", ApplicationMode.Uninstall, AppKey, isLastDate, existAppInfo.AppName);
                    }
                }
                else
                {
                    // A key not in the list records NotExist and raises the error event with the
                    // app name, without a completion event.
                    SuccessResult = false;
                    ResultList.MediaFaildCount++;
                    ResultList.RecordReult(AppName, ResultTypeEnum.NotExist, "MSG_App_NotExist", null);
                    if (AppErrorMessageEvent != null)
                    {
                        AppErrorMessageEvent("MSG_App_Not_Exist", AppName);
                    }
                }
            }
            else
            {
                // A null DeviceApplist is recorded as a parsing failure, while the error event
                // still uses the not-exist message id.
                SuccessResult = false;
                ResultList.MediaFaildCount++;
                ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Parsing", null);
                if (AppErrorMessageEvent != null)
                {
                    AppErrorMessageEvent("MSG_App_Not_Exist", AppName);
                }
            }
            return SuccessResult;
        }


        /// <summary>
        /// install Application
        /// </summary>
        /// <param name="archiveType"></param>
        /// <param name="AppEntry"></param>
        /// <param name="SourceIPod"></param>
        /// <returns></returns>
        public bool InstallAppBetweenIPod(ArchiveTypeEnum archiveType, ApplicationEntry AppEntry, IPod SourceIPod)
        {
            // Copies an app from SourceIPod to this device. This manager is the target; the source
            // device's manager supplies its handle, socket_fd and IsFinish, so packing and archive
            // removal run on the source's proxy while the install runs on this one. The app must
            // be listed in SourceAppList, the device check uses the Info.plist exported from the
            // app bundle on the source, and versions are compared against this device's
            // DeviceApplist.
            copiedSize = 0;
            totalSize = 0;
            singleFileSurplusSize = 0;
            ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("InstallAppBetweenIPod Enter, App name is {0}, App key is {1}", AppEntry.AppName, AppEntry.AppKey));
            string AppName = AppEntry.AppName;
            string AppKey = AppEntry.AppKey;
            ApplicationEntry existAppInfo = null;
            // The source manager is reached through the source pod, and its private _iPhone is
            // read directly, which C# allows because both objects are of this class.
            ApplicationManager sourceAppManager = SourceIPod.ApplicationManager;
            if (SourceAppList != null)
            {
                var existAppList = SourceAppList.Where(p => p.AppKey == AppKey);
                if (existAppList != null && existAppList.ToList().Count() > 0)
                {
                    existAppInfo = existAppList.First();
                    ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("App name is {0}, App key is {1} -- is exsit in source ipod.", AppEntry.AppName, AppEntry.AppKey));
                }
                else
                {
                    existAppInfo = null;
                    ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("App name is {0}, App key is {1} -- is not exsit in source ipod.", AppEntry.AppName, AppEntry.AppKey));
                }
            }
            else
            {
                existAppInfo = null;
                ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("App name is {0}, App key is {1} -- is not exsit in source ipod.", AppEntry.AppName, AppEntry.AppKey));
            }
            // AppEntry as passed in stands for the incoming app: its Version is what gets compared
            // with the installed one.
            ApplicationEntry currAppInfo = AppEntry;
            ApplicationEntry existAppInfoB = null;
            if (existAppInfo != null)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("install type is {0}", archiveType));
                // DocumentsOnly needs no package: if the app root exists on the target, the
                // container folders are copied straight from the source app.
                if (archiveType == ArchiveTypeEnum.DocumentsOnly)
                {
                    if (UpdateSingleAppStepEvent != null)
                    {
                        UpdateSingleAppStepEvent();
                    }
                    // The lookup on the target's list runs, but its result does not gate this
                    // branch; only the target's app root must exist.
                    CheckAppExist(currAppInfo, out existAppInfoB);
                    if (currAppInfo != null)
                    {
                        progressStatus = "Copying App data to target device";
                        bool? AppDirExistRet = _iPhone.CheckAppDirExsit(AppKey, "/");
                        if (AppDirExistRet.GetValueOrDefault() && AppDirExistRet.HasValue)
                        {
                            OnFileCopyProgress(0, 0, 0);
                            // Both devices need an open app connection for the recursive copy; the
                            // source's open result is not checked, and both connections are closed
                            // only when the target's open succeeded.
                            sourceAppManager._iPhone.AppConnection(AppKey);
                            if (_iPhone.AppConnection(AppKey))
                            {
                                // The three container folders are copied in turn from the source
                                // to the same paths on the target.
                                CopyDocumentToDevice("/Documents", SourceIPod);
                                CopyDocumentToDevice("/Library", SourceIPod);
                                CopyDocumentToDevice("/tmp", SourceIPod);
                                ToolsHelper.SysLog.LogMessager.WriteInfo("before1 closeAppConnection");
                                sourceAppManager._iPhone.CloseAppConnection();
                                _iPhone.CloseAppConnection();
                            }
                            ToolsHelper.SysLog.LogMessager.WriteInfo("before2 closeAppConnection");
                            SuccessResult = true;
                            if (InstallSuccesEvent != null)
                            {
                                InstallSuccesEvent(SuccessResult);
                            }
                            SuccessResult = true;
                            if (InstallSuccesEvent != null)
                            {
                                InstallSuccesEvent(SuccessResult);
                            }
                            ResultList.MediaSuccessCount++;
                            ResultList.RecordReult(AppName, ResultTypeEnum.Success, "MSG_App_Install", null);
                        }
                        else
                        {
                            SuccessResult = false;
                            ResultList.MediaFaildCount++;
                            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Install2", null);
                        }
                    }
                    else
                    {
                        SuccessResult = false;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.NotExist, "MSG_App_NotExist", null);
                        if (AppErrorMessageEvent != null)
                        {
                            AppErrorMessageEvent("MSG_App_Not_Exist", AppKey);
                        }
                        if (AppCompleteEvent != null)
                        {
                            AppCompleteEvent("MSG_App_Install_Complete", ApplicationMode.Install, AppKey, false, AppName);
                        }
                    }
                }
                else
                {
                    CheckAppExist(currAppInfo, out existAppInfoB);
                    // The source app's root supplies the bundle folder name, so the plist path
                    // becomes /<bundle folder>/Info.plist, for example /Notes.app/Info.plist,
                    // exported to Info.plist in this pod's temp folder.
                    AppRootPath appRootPath = GetAppRootInfo(sourceAppManager._iPhone, AppKey);
                    string plistLocalPath = Path.Combine(pod.Session.TempFilesPath, "Info.plist");
                    string pcPlistPath = Path.Combine("/", appRootPath.AppName);
                    pcPlistPath = Path.Combine(pcPlistPath, "Info.plist");
                    // The exported plist lands at the same temp path that CheckDeviceAllowInstall
                    // reads, which is why passing its path there works without unzipping.
                    if (ExportAppFileToPc(sourceAppManager._iPhone, AppKey, pcPlistPath, plistLocalPath))
                    {
                        if (CheckDeviceAllowInstall(plistLocalPath, AppName))
                        {
                            ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("AppName:{0}", AppName));
                            if (existAppInfoB != null)
                            {
                                // Upgrade, downgrade and data-only settings come from this pod's
                                // app configuration, and the comparison follows the same rules as
                                // InstallApplication.
                                var appConfigPlistWrt = new ConfigerPlists.AppConfigPlist(pod);
                                if (!string.IsNullOrEmpty(currAppInfo.Version) && !string.IsNullOrEmpty(existAppInfoB.Version))
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("currAppInfo version is {0}, existAppInfo version is {1}.", currAppInfo.Version, existAppInfoB.Version));
                                    try
                                    {
                                        if (new Version(currAppInfo.Version) > new Version(existAppInfoB.Version))
                                        {
                                            if (appConfigPlistWrt.IsAppUpgrade)
                                            {
                                                ConfirmResult = true;
                                            }
                                            else
                                            {
                                                ConfirmResult = false;
                                                SuccessResult = false;
                                                ResultList.MediaFaildCount++;
                                                ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_CancelsUpgrade", null);
                                            }
                                        }
                                        else if (new Version(currAppInfo.Version) < new Version(existAppInfoB.Version))
                                        {
                                            if (appConfigPlistWrt.IsAppDowngrade)
                                            {
                                                ConfirmResult = true;
                                            }
                                            else
                                            {
                                                ConfirmResult = false;
                                                SuccessResult = false;
                                                ResultList.MediaFaildCount++;
                                                ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_CancelsDowngrade", null);
                                            }
                                        }
                                        else
                                        {
                                            if ((!appConfigPlistWrt.IsAppImportJustData) && archiveType == ArchiveTypeEnum.All)
                                            {
                                                archiveType = ArchiveTypeEnum.ApplicationOnly;
                                            }
                                            ConfirmResult = true;
                                        }
                                    }
                                    catch
                                    {
                                        // A version that fails to parse is only logged;
                                        // ConfirmResult keeps its earlier value.
                                        ToolsHelper.SysLog.LogMessager.WriteDebug("App version compare exception.");
                                    }
                                }
                                else if (existAppInfoB.AppKey != null)
                                {
                                    if ((!appConfigPlistWrt.IsAppImportJustData) && archiveType == ArchiveTypeEnum.All)
                                    {
                                        archiveType = ArchiveTypeEnum.ApplicationOnly;
                                    }
                                    ConfirmResult = true;
                                }
                                else
                                {
                                    if (!ConfirmResult)
                                    {
                                        SuccessResult = false;
                                        ResultList.MediaFaildCount++;
                                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                                    }
                                }
                            }
                            else
                            {
                                ConfirmResult = true;
                            }
                        }
                        else
                        {
                            SuccessResult = false;
                            ResultList.MediaFaildCount++;
                            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                        }
                    }
                    else
                    {
                        // An export that produced no file or an empty one is recorded as a parsing
                        // failure, and ConfirmResult again keeps its earlier value.
                        SuccessResult = false;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Parsing", null);
                    }
                    if (ConfirmResult)
                    {
                        // This manager's handler is attached to the source handle, so packing
                        // progress on the source appears through this manager's
                        // AppProgressMessageEvent.
                        sourceAppManager._iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                        bool? documentDirCheckResult = sourceAppManager._iPhone.CheckAppDirExsit(AppKey, "/Documents");
                        if (!documentDirCheckResult.GetValueOrDefault() && documentDirCheckResult.HasValue)
                        {
                            sourceAppManager._iPhone.CreateAppDir(AppKey, "/Documents");
                        }
                        bool? libraryDirCheckResult = sourceAppManager._iPhone.CheckAppDirExsit(AppKey, "/Library");
                        if (!libraryDirCheckResult.GetValueOrDefault() && libraryDirCheckResult.HasValue)
                        {
                            sourceAppManager._iPhone.CreateAppDir(AppKey, "/Library");
                        }
                        bool? tempDirCheckResult = sourceAppManager._iPhone.CheckAppDirExsit(AppKey, "/tmp");
                        if (!tempDirCheckResult.GetValueOrDefault() && tempDirCheckResult.HasValue)
                        {
                            sourceAppManager._iPhone.CreateAppDir(AppKey, "/tmp");
                        }
                        // The archive folder is ensured on the source and the staging folder on
                        // the target, since packing happens on one device and installing on the
                        // other.
                        if (!SourceIPod.FileSystem.DirectoryExists("/ApplicationArchives"))
                        {
                            SourceIPod.FileSystem.CreateDirectory("/ApplicationArchives");
                        }
                        // Example: key com.example.notes is packed to
                        // /ApplicationArchives/com.example.notes.zip on the source and staged as
                        // /PublicStaging/com.example.notes.app on the target.
                        string appZipPath = string.Format("/ApplicationArchives/{0}.zip", AppKey);
                        if (!pod.FileSystem.DirectoryExists("/PublicStaging"))
                        {
                            pod.FileSystem.CreateDirectory("/PublicStaging");
                        }
                        string appLocalPathB = "/PublicStaging/" + AppKey + ".app";

                        if (UpdateSingleAppStepEvent != null)
                        {
                            UpdateSingleAppStepEvent();
                        }
                        if (SourceIPod.FileSystem.FileExists(appZipPath))
                        {
                            ToolsHelper.SysLog.LogMessager.WriteDebug("remove exsit zip file");
                            // The source manager's IsFinish opens and closes the source's proxy
                            // around each source call, and the source's socket_fd is the one
                            // passed.
                            sourceAppManager.IsFinish = false;
                            sourceAppManager._iPhone.RemoveApplicationArchive(AppKey, sourceAppManager.socket_fd);
                            sourceAppManager.IsFinish = true;
                        }
                        bool result = false;
                        sourceAppManager.IsFinish = false;
                        if (!sourceAppManager._iPhone.CompressApplication(archiveType, AppKey, sourceAppManager.socket_fd))
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                        sourceAppManager.IsFinish = true;
                        sourceAppManager._iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                        if (result)
                        {
                            if (UpdateSingleAppStepEvent != null)
                            {
                                UpdateSingleAppStepEvent();
                            }
                            progressStatus = "Transfer Application to the device.";
                            pod.FileSystem.FileCopyProgress += new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                            // Copies the source archive directly to the target's staging path,
                            // given both drive letters and the source provider; progress goes
                            // through OnFileCopyProgress.
                            pod.FileSystem.CopyFileDeviceBetween(appZipPath, appLocalPathB, SourceIPod.DriveLetter, pod.DriveLetter, SourceIPod.FileSystem.GetProvider());
                            pod.FileSystem.FileCopyProgress -= new IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                            if (pod.FileSystem.FileExists(appLocalPathB))
                            {
                                ToolsHelper.SysLog.LogMessager.WriteDebug(String.Format("file {0} is exsit in target device", appLocalPathB));
                                if (UpdateSingleAppStepEvent != null)
                                {
                                    UpdateSingleAppStepEvent();
                                }
                                IsFinish = false;
                                _iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                                // Installs from the staged file through this manager's own proxy
                                // and socket_fd.
                                bool installed = _iPhone.ApplicationInstall(appLocalPathB, socket_fd);
                                _iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                                IsFinish = true;
                                bool? installCheckRet = _iPhone.CheckAppDirExsit(AppKey, "/");
                                if (installed && installCheckRet.GetValueOrDefault() && installCheckRet.HasValue)
                                {
                                    if (UpdateSingleAppStepEvent != null)
                                    {
                                        UpdateSingleAppStepEvent();
                                    }
                                    progressStatus = "Copying App data to target device";
                                    // Data is copied only for All and only after a successful
                                    // install; an All request reduced to ApplicationOnly by the
                                    // same-version rule copies nothing.
                                    if (archiveType == ArchiveTypeEnum.All)
                                    {
                                        OnFileCopyProgress(0, 0, 0);
                                        sourceAppManager._iPhone.AppConnection(AppKey);
                                        if (_iPhone.AppConnection(AppKey))
                                        {
                                            CopyDocumentToDevice("/Documents", SourceIPod);
                                            CopyDocumentToDevice("/Library", SourceIPod);
                                            CopyDocumentToDevice("/tmp", SourceIPod);
                                            sourceAppManager._iPhone.CloseAppConnection();
                                        }
                                        // The target connection is closed even if opening it
                                        // failed, while the source connection is closed only after
                                        // a successful target open.
                                        _iPhone.CloseAppConnection();
                                    }
                                    SuccessResult = true;
                                    if (InstallSuccesEvent != null)
                                    {
                                        InstallSuccesEvent(SuccessResult);
                                    }
                                    ResultList.MediaSuccessCount++;
                                    ResultList.RecordReult(AppName, ResultTypeEnum.Success, "MSG_App_Install", null);
                                }
                                else
                                {
                                    SuccessResult = false;
                                    ResultList.MediaFaildCount++;
                                    ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Install2", null);
                                }
                            }
                            else
                            {
                                SuccessResult = false;
                                ResultList.MediaFaildCount++;
                                ResultList.RecordReult(AppName, ResultTypeEnum.Error, "MSG_App_Error", null);
                            }
                            // The source archive is removed after every successful packing,
                            // whatever the transfer or install gave.
                            sourceAppManager.IsFinish = false;
                            sourceAppManager._iPhone.AppProxyProgreeEvent += new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                            result = sourceAppManager._iPhone.RemoveApplicationArchive(AppKey, sourceAppManager.socket_fd);
                            sourceAppManager._iPhone.AppProxyProgreeEvent -= new IPhoneConnector.IPhone.AppProxyProgreeHandler(OnAppProxyProgressEvent);
                            sourceAppManager.IsFinish = true;
                        }
                        // Completion is reported as complete whenever confirmed, with isLastDate
                        // false.
                        if (AppCompleteEvent != null)
                        {
                            AppCompleteEvent("MSG_App_Install_Complete", ApplicationMode.Install, AppKey, false, AppName);
                        }
                    }
                    else
                    {
                        if (AppCompleteEvent != null)
                        {
                            AppCompleteEvent("MSG_App_Install_Faild", ApplicationMode.Install, AppKey, false, AppName);
                        }
                    }
                }
            }
            else
            {
                // An app missing from SourceAppList is recorded as not existing and reported both
                // as an error and as a completed install.
                SuccessResult = false;
                ResultList.MediaFaildCount++;
                ResultList.RecordReult(AppName, ResultTypeEnum.NotExist, "MSG_App_NotExist", null);
                if (AppErrorMessageEvent != null)
                {
                    AppErrorMessageEvent("MSG_App_Not_Exist", AppKey);
                }
                if (AppCompleteEvent != null)
                {
                    AppCompleteEvent("MSG_App_Install_Complete", ApplicationMode.Install, AppKey, false, AppName);
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"));
            return SuccessResult;
        }

        /// <summary>
        /// Decides from a package's Info.plist whether this device can run it. The file is
        /// extracted from the package into the temp folder unless the given path already ends with
        /// Info.plist, and in both cases the copy at TempFilesPath\Info.plist is what gets read.
        /// The device family must cover this device's type and MinimumOSVersion must not exceed the
        /// device's version.
        /// </summary>
        private bool CheckDeviceAllowInstall(string appLocalPath, string AppName)
        {
            string infoPath = Path.Combine(pod.Session.TempFilesPath, "Info.plist");
            int retCode = 0;
            if (File.Exists(appLocalPath))
            {
                if (!appLocalPath.EndsWith("Info.plist"))
                {
                    try
                    {
                        // Only a return of 0 counts as a successful extraction; an exception
                        // counts as 1, as does a missing input file.
                        retCode = ToolsHelper.ZipClass.UnMakeZipSingleFile(appLocalPath, "Info.plist", pod.Session.TempFilesPath, "");
                    }
                    catch
                    {
                        retCode = 1;
                    }
                }
                else
                {
                    retCode = 0;
                }
            }
            else
            {
                retCode = 1;
            }
            // A missing or unreadable plist, or one with no entries, returns false without
            // recording a result or raising an event.
            if (retCode == 0 && File.Exists(infoPath))
            {
                Dictionary<string, dynamic> dicPrasedAppInfo = null;
                List<int> iosDeviceTypeList = null;
                try
                {
                    dicPrasedAppInfo = PListReadWrite.readPlist(infoPath);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
                if (dicPrasedAppInfo != null && dicPrasedAppInfo.Count > 0)
                {
                    String minVerSupported = "";
                    if (dicPrasedAppInfo.ContainsKey("MinimumOSVersion"))
                    {
                        minVerSupported = dicPrasedAppInfo["MinimumOSVersion"].ToString();
                    }
                    if (dicPrasedAppInfo.ContainsKey("UIDeviceFamily"))
                    {
                        // UIDeviceFamily must be a list, each element converted to int, so [1, 2]
                        // gives 1 and 2. A missing key leaves the list null, which
                        // CheckAppAvailable treats as allowed.
                        iosDeviceTypeList = (dicPrasedAppInfo["UIDeviceFamily"] as List<object>).Select(i => Convert.ToInt32(i)).ToList();
                    }
                    bool flagDeviceTypeAvailable = CheckAppAvailable(iosDeviceTypeList);
                    bool flagMinVersionSupport = false;
                    // A missing MinimumOSVersion leaves an empty string that fails to parse, as
                    // does any non-numeric version, and the flag then stays false. Example:
                    // minimum 9.0 on a device at 10.3.1 passes; minimum 11.0 on 10.3.1 fails.
                    try
                    {
                        flagMinVersionSupport = new Version(minVerSupported) <= new Version(pod.DeviceInfo.Version);
                    }
                    catch
                    {
                        ToolsHelper.SysLog.LogMessager.WriteDebug("CheckDeviceAllowInstall version compare exception");
                    }
                    // The device family test comes first, so a package failing both tests records
                    // only the device message; each refusal increments the failure count and
                    // records the device type.
                    if (!flagDeviceTypeAvailable)
                    {
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Not_Support_The_Device", pod.DeviceInfo.DeviceType.ToString());
                        if (AppErrorMessageEvent != null)
                        {
                            AppErrorMessageEvent("MSG_App_Not_Support_The_Device", pod.DeviceInfo.DeviceType.ToString());
                        }
                        return false;
                    }
                    else if (!flagMinVersionSupport)
                    {
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_DeviceVersion", pod.DeviceInfo.DeviceType.ToString());
                        if (AppErrorMessageEvent != null)
                        {
                            AppErrorMessageEvent("MSG_IOS_Not_Support_The_App", null);
                        }
                        return false;
                    }
                    else
                    {
                        if (flagDeviceTypeAvailable && flagMinVersionSupport)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the same decision as CheckDeviceAllowInstall but reads an already extracted plist
        /// at the given path, and a missing MinimumOSVersion counts as supported; a version that
        /// fails to parse still fails.
        /// </summary>
        private bool CheckDeviceAllowInstallA(string appinfopath, string AppName)
        {
            if (File.Exists(appinfopath))
            {
                Dictionary<string, dynamic> dicPrasedAppInfo = null;
                List<int> iosDeviceTypeList = null;
                try
                {
                    dicPrasedAppInfo = PListReadWrite.readPlist(appinfopath);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }
                if (dicPrasedAppInfo != null && dicPrasedAppInfo.Count > 0)
                {
                    String minVerSupported = "";
                    if (dicPrasedAppInfo.ContainsKey("MinimumOSVersion"))
                    {
                        minVerSupported = dicPrasedAppInfo["MinimumOSVersion"].ToString();
                    }
                    if (dicPrasedAppInfo.ContainsKey("UIDeviceFamily"))
                    {
                        iosDeviceTypeList = (dicPrasedAppInfo["UIDeviceFamily"] as List<object>).Select(i => Convert.ToInt32(i)).ToList();
                    }
                    bool flagDeviceTypeAvailable = CheckAppAvailable(iosDeviceTypeList);
                    bool flagMinVersionSupport = false;
                    if (String.IsNullOrEmpty(minVerSupported))
                    {
                        flagMinVersionSupport = true;
                    }
                    else
                    {
                        try
                        {
                            flagMinVersionSupport = new Version(minVerSupported) <= new Version(pod.DeviceInfo.Version);
                        }
                        catch
                        {
                            flagMinVersionSupport = false;
                        }
                    }
                    if (!flagDeviceTypeAvailable)
                    {
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_Not_Support_The_Device", pod.DeviceInfo.DeviceType.ToString());
                        if (AppErrorMessageEvent != null)
                        {
                            AppErrorMessageEvent("MSG_App_Not_Support_The_Device", pod.DeviceInfo.DeviceType.ToString());
                        }
                        return false;
                    }
                    else if (!flagMinVersionSupport)
                    {
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_DeviceVersion", pod.DeviceInfo.DeviceType.ToString());
                        if (AppErrorMessageEvent != null)
                        {
                            AppErrorMessageEvent("MSG_IOS_Not_Support_The_App", null);
                        }
                        return false;
                    }
                    else
                    {
                        if (flagDeviceTypeAvailable && flagMinVersionSupport)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check Is Application Avalible for DeivceType
        /// </summary>
        /// <param name="DeviceFamilyList"></param>
        /// <returns></returns>
        private bool CheckAppAvailable(List<int> DeviceFamilyList)
        {
            // Maps UIDeviceFamily values onto the device type: 1 enables phone-type and pad
            // devices, 2 enables pad devices only, other values enable nothing. iPhone and iPod
            // touch need phone-type support, iPad needs pad support, and other device types are
            // refused. Examples: [2] on an iPhone gives false, [1] on an iPad gives true, and a
            // null or empty list gives true on any of those three types.
            bool isAppEnabledOniPhone = false;
            bool isAppEnabledPhoneModel = false;
            bool isAppEnabledPadModel = false;
            if (DeviceFamilyList == null || DeviceFamilyList.Count() <= 0)
            {
                isAppEnabledPhoneModel = true;
                isAppEnabledPadModel = true;
                isAppEnabledOniPhone = true;
            }
            else
            {
                foreach (int iosDeviceType in DeviceFamilyList)
                {
                    if (iosDeviceType == 1)
                    {
                        isAppEnabledPhoneModel = true;
                        isAppEnabledPadModel = true;
                    }
                    else if (iosDeviceType == 2)
                    {
                        isAppEnabledPadModel = true;
                    }
                }
            }
            if (pod.DeviceInfo.DeviceType == IPodDevice.FileSystems.DeviceTypeEnum.iPhone || pod.DeviceInfo.DeviceType == IPodDevice.FileSystems.DeviceTypeEnum.iPodTouch)
            {
                isAppEnabledOniPhone = isAppEnabledPhoneModel;
            }
            else if (pod.DeviceInfo.DeviceType == IPodDevice.FileSystems.DeviceTypeEnum.iPad)
            {
                isAppEnabledOniPhone = isAppEnabledPadModel;
            }
            else
            {
                isAppEnabledOniPhone = false;
            }
            return isAppEnabledOniPhone;
        }

        /// <summary>
        /// Copies the Container folder extracted under ducumentPath into the app's container root
        /// on the device. The local byte count is added to totalSize before copying and totalSize
        /// is reset to 0 afterwards; the whole extracted folder is deleted even if the connection
        /// could not be opened, so each extraction serves a single copy.
        /// </summary>
        private void CopyDocumentToDevice(string ducumentPath, string AppKey)
        {
            string rootDir = Path.Combine(ducumentPath, "Container");

            if (Directory.Exists(rootDir))
            {
                RecCalcuSize(rootDir, ref totalSize);
                progressStatus = "Copy document file";
                DirectoryInfo dInfo = new DirectoryInfo(rootDir);
                if (_iPhone.AppConnection(AppKey))
                {
                    // Any exception from the recursive copy is swallowed so the connection is
                    // still closed.
                    try
                    {
                        CopyAllFiles(dInfo, "/");
                    }
                    catch
                    {

                    }
                    _iPhone.CloseAppConnection();
                }
                try
                {
                    Directory.Delete(ducumentPath, true);
                }
                catch
                {

                }
                totalSize = 0;
            }
        }
        /// <summary>
        /// Recursively mirrors a folder of the source app's container to the same path on this
        /// device; both app connections must already be open, as InstallAppBetweenIPod arranges.
        /// Missing subfolders are created on the target, and files go through CopyFileDeviceBetween
        /// with both drive letters and the source provider.
        /// </summary>
        private void CopyDocumentToDevice(string ducumentPath, IPod SIPod)
        {
            IPhoneConnector.IPhone SrcPhone = SIPod.ApplicationManager._iPhone;
            List<IPhoneFileInfo> FileList = SrcPhone.GetItemsInDirectory(ducumentPath, DirectoryItems.All);
            foreach (IPhoneFileInfo fInfo in FileList)
            {
                if (fInfo.Type == FileType.Directory)
                {
                    if (!_iPhone.ItemExists(fInfo.Path))
                    {
                        _iPhone.CreateDirectory(fInfo.Path);
                    }
                    CopyDocumentToDevice(fInfo.Path, SIPod);
                }
                else
                {
                    _iPhone.CopyFileDeviceBetween(fInfo.Path, fInfo.Path, SIPod.DriveLetter, pod.DriveLetter, SIPod.FileSystem.GetProvider());
                }
            }
        }
        /// <summary>
        /// Copies the files of rootDir first, then recurses into each subfolder, creating it on the
        /// device when missing. A file that fails to copy is skipped, while an exception from
        /// ItemExists or CreateDirectory ends the whole walk and reaches the caller's catch.
        /// </summary>
        private void CopyAllFiles(DirectoryInfo rootDir, string devicePath)
        {
            DirectoryInfo[] dirs = rootDir.GetDirectories();
            FileInfo[] fiels = rootDir.GetFiles();
            string DestPath = "";
            string DestDir = "";
            if (fiels != null && fiels.Count() > 0)
            {
                foreach (FileInfo fInfo in fiels)
                {
                    try
                    {
                        // Starting from "/", Path.Combine gives device paths such as "/a.txt" for
                        // a file and "/Library" for a subfolder.
                        DestPath = Path.Combine(devicePath, fInfo.Name);
                        _iPhone.CopyFileToDevice(fInfo.FullName, DestPath);
                    }
                    catch
                    {
                    }
                }
            }
            if (dirs != null && dirs.Count() > 0)
            {
                foreach (DirectoryInfo dInfo in dirs)
                {
                    DestDir = Path.Combine(devicePath, dInfo.Name);
                    if (!_iPhone.ItemExists(DestDir))
                    {
                        _iPhone.CreateDirectory(DestDir);
                    }
                    CopyAllFiles(dInfo, DestDir);
                }
            }
        }

        /// <summary>
        /// Parses the proxy's XML plist text as UTF-8 and forwards PercentComplete and Status. A
        /// message without PercentComplete, or one that fails to parse (the error is logged),
        /// raises nothing, so a status alone is dropped. PercentComplete must be integer text, for
        /// example "40" gives 40.
        /// </summary>
        private void OnAppProxyProgressEvent(string plist)
        {
            string percentComplete = "";
            string status = "";
            Dictionary<string, dynamic> plistInfo = null;
            try
            {
                plistInfo = PListReadWrite.readPlist(System.Text.Encoding.UTF8.GetBytes(plist));
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            if (plistInfo != null && plistInfo.Count() > 0)
            {
                if (plistInfo.ContainsKey("PercentComplete"))
                {
                    percentComplete = plistInfo["PercentComplete"].ToString();
                }
                if (plistInfo.ContainsKey("Status"))
                {
                    status = plistInfo["Status"].ToString();
                }
            }
            if (!string.IsNullOrEmpty(percentComplete) && AppProgressMessageEvent != null)
            {
                AppProgressMessageEvent(Convert.ToInt32(percentComplete), status);
            }
        }
        /// <summary>
        /// Called per chunk with the file's total, the bytes copied so far and this chunk's size.
        /// copiedSize sums chunks while totalSize is replaced by the file total, and the percentage
        /// is copiedSize over totalSize rounded to two places times 100: 512 of 2048 gives 0.25, so
        /// 25, and 0.256 rounds to 0.26, so 26.
        /// </summary>
        private void OnFileCopyProgress(long totalsize, long copiedsize, int byteCopy)
        {
            copiedSize += byteCopy;
            totalSize = totalsize;
            singleFileSurplusSize = totalsize - copiedsize;

            string percentComplete = ((Math.Round((double)copiedSize / totalSize, 2)) * 100).ToString();
            string status = progressStatus;
            if (!string.IsNullOrEmpty(percentComplete) && AppProgressMessageEvent != null)
            {
                int percentCompleteInt = 0;
                try
                {
                    // Text that is not an integer, such as the NaN from 0 of 0, falls back to 0
                    // percent.
                    percentCompleteInt = Convert.ToInt32(percentComplete);
                }
                catch
                {
                    percentCompleteInt = 0;
                }
                AppProgressMessageEvent(percentCompleteInt, status);
            }
        }


        /// <summary>
        /// Reads the bundle id, name and version from the metadata plist inside the package and
        /// looks the id up in DeviceApplist. The plist is extracted to the temp folder and deleted
        /// after reading; an empty or unreadable file leaves currAppInfo without a key.
        /// </summary>
        private bool CheckAppExist(string appLocalPath, out ApplicationEntry currAppInfo, out ApplicationEntry existAppInfo)
        {
            currAppInfo = new ApplicationEntry();
            string musicMetadata = Path.Combine(pod.Session.TempFilesPath, "iTunesMetadata.plist");
            int retCode = 0;
            try
            {
                // An extraction exception is ignored; retCode stays 0 and the File.Exists test
                // below decides.
                retCode = ToolsHelper.ZipClass.UnMakeZipSingleFile(appLocalPath, "iTunesMetadata.plist", pod.Session.TempFilesPath, "");
            }
            catch
            {

            }
            if (retCode == 0 && File.Exists(musicMetadata))
            {
                FileInfo mMdFileInfo = new FileInfo(musicMetadata);
                if (mMdFileInfo.Length > 0)
                {
                    Dictionary<string, dynamic> dicMetadataInfo = null;
                    try
                    {
                        dicMetadataInfo = PListReadWrite.readPlist(musicMetadata);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                    if (dicMetadataInfo != null && dicMetadataInfo.Count() > 0)
                    {
                        if (dicMetadataInfo.ContainsKey("softwareVersionBundleId"))
                        {
                            currAppInfo.AppKey = dicMetadataInfo["softwareVersionBundleId"].ToString();
                        }
                        // playlistName is preferred over itemName for the app name.
                        if (dicMetadataInfo.ContainsKey("playlistName"))
                        {
                            currAppInfo.AppName = dicMetadataInfo["playlistName"].ToString();
                        }
                        else if (dicMetadataInfo.ContainsKey("itemName"))
                        {
                            currAppInfo.AppName = dicMetadataInfo["itemName"].ToString();
                        }
                        // bundleShortVersionString is kept only when System.Version parses it;
                        // otherwise bundleVersion replaces it when present. For example "4.0" is
                        // kept and "4.0 (build 7)" is replaced.
                        if (dicMetadataInfo.ContainsKey("bundleShortVersionString"))
                        {
                            currAppInfo.Version = dicMetadataInfo["bundleShortVersionString"].ToString();
                            try
                            {
                                Version ver = new Version(currAppInfo.Version);
                            }
                            catch
                            {
                                if (dicMetadataInfo.ContainsKey("bundleVersion"))
                                {
                                    currAppInfo.Version = dicMetadataInfo["bundleVersion"].ToString();
                                }
                            }
                        }
                        else if (dicMetadataInfo.ContainsKey("bundleVersion"))
                        {
                            currAppInfo.Version = dicMetadataInfo["bundleVersion"].ToString();
                        }
                    }
                    try
                    {
                        File.Delete(musicMetadata);
                    }
                    catch
                    {

                    }
                }
            }
            String currAppKey = currAppInfo.AppKey;
            if (DeviceApplist != null)
            {
                var existAppList = DeviceApplist.Where(p => p.AppKey == currAppKey);
                if (existAppList != null && existAppList.ToList().Count() > 0)
                {
                    existAppInfo = existAppList.First();
                }
                else
                {
                    existAppInfo = null;
                }
            }
            else
            {
                existAppInfo = null;
            }
            // A package without iTunesMetadata.plist has no bundle id: it is not an app to install.
            if (currAppKey == null)
            {
                currAppInfo = null;
            }
            // The return value only mirrors whether existAppInfo was found; InstallApplication
            // ignores it and reads the out values.
            if (existAppInfo != null)
            {

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up an entry, here from another device, by AppKey in this device's list;
        /// currAppInfo must not be null.
        /// </summary>
        private bool CheckAppExist(ApplicationEntry currAppInfo, out ApplicationEntry existAppInfo)
        {
            String currAppKey = currAppInfo.AppKey;
            if (DeviceApplist != null)
            {
                var existAppList = DeviceApplist.Where(p => p.AppKey == currAppKey);
                if (existAppList != null && existAppList.ToList().Count() > 0)
                {
                    existAppInfo = existAppList.First();
                }
                else
                {
                    existAppInfo = null;
                }
            }
            else
            {
                existAppInfo = null;
            }
            if (existAppInfo != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Prepares a temp folder named after the app, or four random capital letters when the name
        /// is null, and extracts the package's Container entries into it, returning its path with a
        /// trailing backslash. Random.Next(65, 90) excludes 90, so the letters run from A to Y, for
        /// example "KQAD". An extraction error is swallowed, leaving no Container subfolder, which
        /// CopyDocumentToDevice then skips.
        /// </summary>
        private void GetAppDocument(string appLocalPath, ref ApplicationEntry currAppInfo, out string ducumentPath)
        {
            string tempFileName = "";
            if (currAppInfo.AppName != null)
            {
                tempFileName = currAppInfo.AppName;
            }
            else
            {
                Random random = new Random();
                for (int i = 0; i < 4; i++)
                {
                    char charTmp = (char)random.Next(65, 90);
                    String strTmp = Convert.ToString(charTmp);
                    tempFileName += strTmp;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("FolderName is {0}", tempFileName));
            }
            ducumentPath = Path.Combine(pod.Session.TempFilesPath, ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(tempFileName));
            // A leftover folder of that name is deleted with its contents rather than reused, and
            // only a missing folder is created here.
            if (Directory.Exists(ducumentPath))
            {
                Directory.Delete(ducumentPath, true);
            }
            else
            {
                Directory.CreateDirectory(ducumentPath);
            }
            // The trailing separator is added before extraction, so C:\Temp\Notes becomes
            // C:\Temp\Notes\.
            ducumentPath = ducumentPath.EndsWith(@"\") ? ducumentPath : ducumentPath + @"\";
            try
            {
                ToolsHelper.ZipClass.UnMakeZipFolder(appLocalPath, "Container", ducumentPath, "");
            }
            catch
            {

            }
        }
        /// <summary>
        /// Adds the sizes of all files under FolderPath, recursively, to the referenced total
        /// instead of replacing it, so the caller must start from the value it wants; a file whose
        /// length can't be read adds 0. Example: files of 100 and 250 bytes plus a subfolder
        /// holding one 50-byte file add 400.
        /// </summary>
        private void RecCalcuSize(string FolderPath, ref long totalSize)
        {
            string[] fileInfo = Directory.GetFiles(FolderPath);
            long fileSize = 0;
            if (fileInfo != null)
            {
                foreach (string file in fileInfo)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            fileSize = new FileInfo(file).Length;
                        }
                        catch
                        {
                            fileSize = 0;
                        }
                        totalSize += fileSize;
                    }
                }
            }
            string[] dirList = Directory.GetDirectories(FolderPath);
            if (dirList != null)
            {
                foreach (string dir in dirList)
                {
                    RecCalcuSize(dir, ref totalSize);
                }
            }
        }
    }
}
