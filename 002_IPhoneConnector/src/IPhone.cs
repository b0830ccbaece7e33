using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    /// <summary>
    /// One connected device: its lockdown values, its file system through AFC (the media partition, or the
    /// root file system for <see cref="JailbreakIPhone"/>), and the services started on it.
    /// </summary>
    public class IPhone
    {
        public delegate void AppProxyProgreeHandler(string plist);
        /// <summary>Each status reply of the installation service, as an XML plist (PercentComplete, Status).</summary>
        public event AppProxyProgreeHandler AppProxyProgreeEvent;

        private const string InstallProxyService = "com.apple.mobile.installation_proxy";
        private const string HouseArrestService = "com.apple.mobile.house_arrest";
        private const string WirelessDomain = "com.apple.mobile.wireless_lockdown";
        private const string WirelessKey = "EnableWifiConnections";

        /// <summary>Lockdown values of the default domain and the disk usage values, as text.</summary>
        public Dictionary<string, string> _dic = new Dictionary<string, string>();

        private readonly FileSystemAccess _access;
        private IntPtr _afc;
        private int _afcService;
        private IntPtr _mediaAfc;
        private int _appService;

        internal IPhone(IntPtr device) : this(device, FileSystemAccess.Standard)
        {
            if (DeviceId != null)
            {
                IPhone root = new IPhone(device, FileSystemAccess.RootIfAvailable);
                JailbreakIPhone = root._afc != IntPtr.Zero ? root : null;
            }
        }

        private IPhone(IntPtr device, FileSystemAccess access)
        {
            DeviceHandle = device;
            _access = access;
            if (AppleMobileDeviceAPI.AMDeviceConnect(device) != 0)
            {
                return;
            }
            if (AppleMobileDeviceAPI.AMDeviceValidatePairing(device) == 0)
            {
                IntPtr id = AppleMobileDeviceAPI.AMDeviceCopyDeviceIdentifier(device);
                DeviceId = AppleMobileDeviceAPI.CFStringToString(id);
                AppleMobileDeviceAPI.CFRelease(id);
            }
            AppleMobileDeviceAPI.AMDeviceDisconnect(device);
            if (DeviceId == null)
            {
                return;
            }
            int type = AppleMobileDeviceAPI.AMDeviceGetInterfaceType(device);
            ConnectType = type == 1 ? ConnetTypeEnum.USBConnect : type == 2 ? ConnetTypeEnum.WifiConnect : ConnetTypeEnum.Unknown;
            Dictionary<string, object> values = CopyValue(null, null) as Dictionary<string, object>;
            if (values != null)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (!(pair.Value is Dictionary<string, object>) && !(pair.Value is List<object>))
                    {
                        _dic[pair.Key] = Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            RefreshAppUsage();
            object wifi = CopyValue(WirelessDomain, WirelessKey);
            SupportWifi = wifi is bool;
            WifiState = wifi is bool && (bool)wifi;
            SetHandle();
        }

        public IntPtr DeviceHandle { get; private set; }
        /// <summary>The device's UDID; null when the device could not be connected.</summary>
        public string DeviceId { get; private set; }
        public ConnetTypeEnum ConnectType { get; private set; }
        /// <summary>The same device on its root file system; null when the device offers none.</summary>
        public IPhone JailbreakIPhone { get; private set; }
        public bool SupportWifi { get; private set; }
        public bool WifiState { get; private set; }
        internal IntPtr AFCHandle
        {
            get { return _afc; }
        }

        #region lockdown
        /// <summary>Runs action inside a lockdown session; failed when no session can be had.</summary>
        private T InSession<T>(Func<T> action, T failed)
        {
            if (AppleMobileDeviceAPI.AMDeviceConnect(DeviceHandle) != 0)
            {
                return failed;
            }
            try
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(DeviceHandle) != 0)
                {
                    return failed;
                }
                try
                {
                    return action();
                }
                finally
                {
                    AppleMobileDeviceAPI.AMDeviceStopSession(DeviceHandle);
                }
            }
            finally
            {
                AppleMobileDeviceAPI.AMDeviceDisconnect(DeviceHandle);
            }
        }

        private object CopyValue(string domain, string key)
        {
            byte[] xml = CopyValueXML(domain, key);
            return xml == null ? null : AppleMobileDeviceAPI.PlistToObject(PropertyListParser.Parse(xml));
        }

        private byte[] CopyValueXML(string domain, string key)
        {
            return InSession(() =>
            {
                IntPtr value = AppleMobileDeviceAPI.AMDeviceCopyValue(DeviceHandle, domain, key);
                if (value == IntPtr.Zero)
                {
                    return null;
                }
                byte[] xml = AppleMobileDeviceAPI.CFPropertyListToXML(value);
                AppleMobileDeviceAPI.CFRelease(value);
                return xml;
            }, null);
        }

        /// <summary>A lockdown value (key null: the whole domain) as an XML plist; null when the device has none.</summary>
        public string CopyValueForStr(string key, string domain)
        {
            byte[] xml = CopyValueXML(domain, key);
            return xml == null ? null : Encoding.UTF8.GetString(xml);
        }

        /// <summary>Reads the disk usage values (com.apple.disk_usage) into _dic again.</summary>
        public void RefreshAppUsage()
        {
            Dictionary<string, object> usage = CopyValue("com.apple.disk_usage", null) as Dictionary<string, object>;
            if (usage != null)
            {
                foreach (KeyValuePair<string, object> pair in usage)
                {
                    _dic[pair.Key] = Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>Turns Wi-Fi sync on or off.</summary>
        public void EnableWifi(bool state)
        {
            IntPtr value = AppleMobileDeviceAPI.ObjectToCFType(state);
            int ret = InSession(() => AppleMobileDeviceAPI.AMDeviceSetValue(DeviceHandle, WirelessDomain, WirelessKey, value), -1);
            AppleMobileDeviceAPI.CFRelease(value);
            if (ret == 0)
            {
                WifiState = state;
            }
        }

        /// <summary>Starts a lockdown service; false when the device refuses it.</summary>
        internal bool StartService(string name, ref int service)
        {
            int started = 0;
            bool ok = InSession(() => AppleMobileDeviceAPI.AMDeviceSecureStartService(DeviceHandle, name, 0, ref started) == 0, false);
            service = started;
            return ok;
        }

        public MobileSyncService CreateMobileSync()
        {
            MobileSyncService sync = new MobileSyncService(this);
            return sync.MobileSyncStatus ? sync : null;
        }

        public FileRelayService CreateFileRelay()
        {
            FileRelayService relay = new FileRelayService(this);
            return relay.RelayStatus ? relay : null;
        }
        #endregion

        #region AFC
        /// <summary>(Re)opens the AFC connection: the media partition, or the root file system for RootIfAvailable.</summary>
        public void SetHandle()
        {
            CloseAppConnection();
            if (_afc != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AFCConnectionClose(_afc);
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_afcService));
                _afc = IntPtr.Zero;
            }
            string service = _access == FileSystemAccess.RootIfAvailable ? "com.apple.afc2" : "com.apple.afc";
            if (StartService(service, ref _afcService))
            {
                AppleMobileDeviceAPI.AFCConnectionOpen(new IntPtr(AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(_afcService)), 0, ref _afc);
            }
        }

        private static byte[] P(string path)
        {
            return AppleMobileDeviceAPI.ToUtf8(path);
        }

        private static void Check(int result, string what, string path)
        {
            if (result != 0)
            {
                throw new IOException(string.Format("{0} {1} failed (AFC error {2})", what, path, result));
            }
        }

        public List<IPhoneFileInfo> GetItemsInDirectory(string path)
        {
            return GetItemsInDirectory(path, DirectoryItems.All);
        }

        /// <summary>The items of one folder (not its subfolders); empty when the folder cannot be read.</summary>
        public List<IPhoneFileInfo> GetItemsInDirectory(string path, DirectoryItems items)
        {
            List<IPhoneFileInfo> list = new List<IPhoneFileInfo>();
            IntPtr dir = IntPtr.Zero;
            if (AppleMobileDeviceAPI.AFCDirectoryOpen(_afc, P(path), ref dir) != 0)
            {
                return list;
            }
            IntPtr entry = IntPtr.Zero;
            while (AppleMobileDeviceAPI.AFCDirectoryRead(_afc, dir, ref entry) == 0 && entry != IntPtr.Zero)
            {
                string name = PtrToUtf8(entry);
                if (name == "." || name == "..")
                {
                    continue;
                }
                IPhoneFileInfo info = GetFileInfo(path.TrimEnd('/') + "/" + name);
                if (items == DirectoryItems.All || (items == DirectoryItems.Files) == (info.Type == FileType.File)
                    && (items == DirectoryItems.Folders) == (info.Type == FileType.Directory))
                {
                    list.Add(info);
                }
            }
            AppleMobileDeviceAPI.AFCDirectoryClose(_afc, dir);
            return list;
        }

        private static string PtrToUtf8(IntPtr str)
        {
            int length = 0;
            while (Marshal.ReadByte(str, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(str, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>The item's figures; for a missing item Type is None, Size and LastEdited 0.</summary>
        public IPhoneFileInfo GetFileInfo(string path)
        {
            IPhoneFileInfo info = new IPhoneFileInfo { Path = path, Name = path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1) };
            IntPtr dict = IntPtr.Zero;
            if (AppleMobileDeviceAPI.AFCFileInfoOpen(_afc, P(path), ref dict) != 0)
            {
                return info;
            }
            IntPtr key, value;
            while (AppleMobileDeviceAPI.AFCKeyValueRead(dict, out key, out value) == 0 && key != IntPtr.Zero)
            {
                string text = Marshal.PtrToStringAnsi(value);
                switch (Marshal.PtrToStringAnsi(key))
                {
                    case "st_size":
                        info.Size = long.Parse(text);
                        break;
                    case "st_mtime":
                        info.LastEdited = long.Parse(text);
                        break;
                    case "st_ifmt":
                        info.Type = text == "S_IFDIR" ? FileType.Directory : text == "S_IFREG" ? FileType.File : FileType.None;
                        break;
                }
            }
            AppleMobileDeviceAPI.AFCKeyValueClose(dict);
            return info;
        }

        public bool ItemExists(string path)
        {
            IntPtr dict = IntPtr.Zero;
            if (AppleMobileDeviceAPI.AFCFileInfoOpen(_afc, P(path), ref dict) != 0)
            {
                return false;
            }
            AppleMobileDeviceAPI.AFCKeyValueClose(dict);
            return true;
        }

        public void CreateDirectory(string path)
        {
            Check(AppleMobileDeviceAPI.AFCDirectoryCreate(_afc, P(path)), "Create", path);
        }

        public void DeleteFile(string path)
        {
            Check(AppleMobileDeviceAPI.AFCRemovePath(_afc, P(path)), "Delete", path);
        }

        /// <summary>Deletes a file, or a folder with everything in it.</summary>
        public void DeleteItem(string path)
        {
            if (GetFileInfo(path).Type == FileType.Directory)
            {
                DeleteAllSubDirAndFiles(path);
            }
            else
            {
                DeleteFile(path);
            }
        }

        /// <summary>Deletes the folder's files and subfolders, then the folder.</summary>
        public void DeleteAllSubDirAndFiles(string path)
        {
            foreach (IPhoneFileInfo item in GetItemsInDirectory(path, DirectoryItems.All))
            {
                DeleteItem(item.Path);
            }
            DeleteFile(path);
        }

        public void Rename(string sourcePath, string destPath)
        {
            Check(AppleMobileDeviceAPI.AFCRenamePath(_afc, P(sourcePath), P(destPath)), "Rename", sourcePath);
        }

        private static void CopyStream(Func<byte[], int> read, Action<byte[], int> write)
        {
            byte[] buffer = new byte[65536];
            int count;
            while ((count = read(buffer)) > 0)
            {
                write(buffer, count);
            }
        }

        private IPhoneFile Open(string path, OpenMode mode)
        {
            IPhoneFile file = new IPhoneFile(this, path, mode);
            if (file._openState != 0)
            {
                throw new IOException(string.Format("Open {0} failed (AFC error {1})", path, file._openState));
            }
            return file;
        }

        /// <summary>Copies a file within the device.</summary>
        public void CopyFile(string sourcePath, string destPath)
        {
            using (IPhoneFile source = Open(sourcePath, OpenMode.Read))
            using (IPhoneFile dest = Open(destPath, OpenMode.WriteNew))
            {
                CopyStream(b => source.Read(b, 0, b.Length), (b, n) => dest.Write(b, 0, n));
            }
        }

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            using (IPhoneFile source = Open(devicePath, OpenMode.Read))
            using (FileStream dest = File.Create(localPath))
            {
                CopyStream(b => source.Read(b, 0, b.Length), (b, n) => dest.Write(b, 0, n));
            }
        }

        public void CopyFileToDevice(string localPath, string devicePath)
        {
            using (FileStream source = File.OpenRead(localPath))
            using (IPhoneFile dest = Open(devicePath, OpenMode.WriteNew))
            {
                CopyStream(b => source.Read(b, 0, b.Length), (b, n) => dest.Write(b, 0, n));
            }
        }

        /// <summary>Copies sourcePath of the other device to destPath of this one, through a file on the PC.
        /// Each path may start with its device's drive letter.</summary>
        public void CopyFileDeviceBetween(string sourcePath, string destPath, string sourceDrive, string destDrive, IPhone sourcePhone)
        {
            string temp = Path.GetTempFileName();
            try
            {
                sourcePhone.CopyFileFromDevice(WithoutDrive(sourcePath, sourceDrive), temp);
                CopyFileToDevice(temp, WithoutDrive(destPath, destDrive));
            }
            finally
            {
                File.Delete(temp);
            }
        }

        private static string WithoutDrive(string path, string drive)
        {
            if (!string.IsNullOrEmpty(drive) && path.StartsWith(drive))
            {
                path = "/" + path.Substring(drive.Length).TrimStart('/');
            }
            return path;
        }

        private byte[] ReadDeviceFile(string path)
        {
            using (IPhoneFile file = new IPhoneFile(this, path, OpenMode.Read))
            {
                if (file._openState != 0)
                {
                    return null;
                }
                byte[] bytes = new byte[file.Length];
                return bytes.Length == file.Read(bytes, 0, bytes.Length) ? bytes : null;
            }
        }
        #endregion

        #region applications (installation_proxy)
        public bool AppStartInstallProxy(ref int socket_fd, ref int service)
        {
            if (!StartService(InstallProxyService, ref service))
            {
                return false;
            }
            socket_fd = service;
            return true;
        }

        public void AppStopInstallProxy(int service)
        {
            AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(service));
        }

        private static string ToXml(object value)
        {
            return NSObject.Wrap(value).ToXmlPropertyList();
        }

        /// <summary>Sends one command and reads status replies until Complete (true) or an Error (false); each reply goes to AppProxyProgreeEvent.</summary>
        private bool ProxyCommand(int socket_fd, Dictionary<string, object> command, Action<Dictionary<string, object>> onReply)
        {
            BaseService connection = new BaseService(socket_fd);
            if (!connection.SendXMLReques(ToXml(command)))
            {
                return false;
            }
            while (true)
            {
                byte[] reply = connection.ReadXMLReply();
                if (reply == null)
                {
                    return false;
                }
                NSObject plist = PropertyListParser.Parse(reply);
                Dictionary<string, object> status = AppleMobileDeviceAPI.PlistToObject(plist) as Dictionary<string, object>;
                if (status == null || status.ContainsKey("Error"))
                {
                    return false;
                }
                if (onReply != null)
                {
                    onReply(status);
                }
                if (AppProxyProgreeEvent != null)
                {
                    AppProxyProgreeEvent(plist.ToXmlPropertyList());
                }
                if (Equals(status.ContainsKey("Status") ? status["Status"] : null, "Complete"))
                {
                    return true;
                }
            }
        }

        private static Dictionary<string, object> Command(string name, string key, object value, Dictionary<string, object> options)
        {
            Dictionary<string, object> command = new Dictionary<string, object> { { "Command", name }, { key, value } };
            if (options != null)
            {
                command["ClientOptions"] = options;
            }
            return command;
        }

        /// <summary>Installs the package at stagingPath (e.g. /PublicStaging/&lt;id&gt;.zip); false when the device refuses it.</summary>
        public bool ApplicationInstall(string stagingPath, int socket_fd)
        {
            return ProxyCommand(socket_fd, Command("Install", "PackagePath", stagingPath, new Dictionary<string, object> { { "PackageType", "Customer" } }), null);
        }

        public bool ApplicationUninstall(string bundleId, int socket_fd)
        {
            return ProxyCommand(socket_fd, Command("Uninstall", "ApplicationIdentifier", bundleId, null), null);
        }

        /// <summary>Archives the application to /ApplicationArchives/&lt;id&gt;.zip; All, ApplicationOnly and DocumentsOnly
        /// are the ArchiveType values, any other member leaves the device's default.</summary>
        public bool CompressApplication(ArchiveTypeEnum archiveType, string bundleId, int socket_fd)
        {
            Dictionary<string, object> options = new Dictionary<string, object>();
            if (archiveType <= ArchiveTypeEnum.DocumentsOnly)
            {
                options["ArchiveType"] = archiveType.ToString();
            }
            return ProxyCommand(socket_fd, Command("Archive", "ApplicationIdentifier", bundleId, options), null);
        }

        public bool RemoveApplicationArchive(string bundleId, int socket_fd)
        {
            return ProxyCommand(socket_fd, Command("RemoveArchive", "ApplicationIdentifier", bundleId, null), null);
        }

        /// <summary>The user applications by bundle id, each a dictionary with StaticDiskUsage, DynamicDiskUsage (long),
        /// CFBundleDisplayName and CFBundleVersion; null when the installation service is refused.</summary>
        public Dictionary<string, dynamic> AgentReadAppsInfo()
        {
            int socket_fd = 0, service = 0;
            if (!AppStartInstallProxy(ref socket_fd, ref service))
            {
                return null;
            }
            Dictionary<string, dynamic> apps = new Dictionary<string, dynamic>();
            Dictionary<string, object> options = new Dictionary<string, object>
            {
                { "ApplicationType", "User" },
                { "ReturnAttributes", new object[] { "CFBundleIdentifier", "CFBundleDisplayName", "CFBundleVersion", "StaticDiskUsage", "DynamicDiskUsage" } },
            };
            ProxyCommand(socket_fd, new Dictionary<string, object> { { "Command", "Browse" }, { "ClientOptions", options } }, reply =>
            {
                if (reply.ContainsKey("CurrentList"))
                {
                    foreach (object item in (List<object>)reply["CurrentList"])
                    {
                        Dictionary<string, object> app = item as Dictionary<string, object>;
                        if (app != null && app.ContainsKey("CFBundleIdentifier"))
                        {
                            apps[(string)app["CFBundleIdentifier"]] = app;
                        }
                    }
                }
            });
            AppStopInstallProxy(service);
            return apps;
        }

        /// <summary>A binary (or XML) plist as XML plist bytes.</summary>
        public byte[] FormatPlistToXMLData(byte[] plistBytes)
        {
            return Encoding.UTF8.GetBytes(PropertyListParser.Parse(plistBytes).ToXmlPropertyList());
        }
        #endregion

        #region application containers (house_arrest)
        /// <summary>Opens the application's container: until CloseAppConnection the file members act inside it.</summary>
        public bool AppConnection(string bundleId)
        {
            CloseAppConnection();
            int service = 0;
            if (!StartService(HouseArrestService, ref service))
            {
                return false;
            }
            BaseService connection = new BaseService(service);
            Dictionary<string, object> reply = null;
            if (connection.SendXMLReques(ToXml(new Dictionary<string, object> { { "Command", "VendContainer" }, { "Identifier", bundleId } })))
            {
                byte[] bytes = connection.ReadXMLReply();
                reply = bytes == null ? null : AppleMobileDeviceAPI.PlistToObject(PropertyListParser.Parse(bytes)) as Dictionary<string, object>;
            }
            IntPtr afc = IntPtr.Zero;
            if (reply == null || !Equals(reply.ContainsKey("Status") ? reply["Status"] : null, "Complete")
                || AppleMobileDeviceAPI.AFCConnectionOpen(new IntPtr(AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(service)), 0, ref afc) != 0)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(service));
                return false;
            }
            _mediaAfc = _afc;
            _afc = afc;
            _appService = service;
            return true;
        }

        public void CloseAppConnection()
        {
            if (_appService != 0)
            {
                AppleMobileDeviceAPI.AFCConnectionClose(_afc);
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_appService));
                _afc = _mediaAfc;
                _appService = 0;
            }
        }

        private T InContainer<T>(string bundleId, Func<T> action, T failed)
        {
            if (!AppConnection(bundleId))
            {
                return failed;
            }
            try
            {
                return action();
            }
            finally
            {
                CloseAppConnection();
            }
        }

        /// <summary>Whether path exists in the application's container; null when the container cannot be opened.</summary>
        public bool? CheckAppDirExsit(string bundleId, string path)
        {
            return InContainer<bool?>(bundleId, () => ItemExists(path), null);
        }

        public void CreateAppDir(string bundleId, string path)
        {
            InContainer(bundleId, () => { CreateDirectory(path); return true; }, false);
        }

        public List<IPhoneFileInfo> GetAppDirectory(string bundleId, string path)
        {
            return InContainer(bundleId, () => GetItemsInDirectory(path, DirectoryItems.All), null);
        }

        public void ExportAppFileToPc(string bundleId, string pathInContainer, string localPath)
        {
            InContainer(bundleId, () => { CopyFileFromDevice(pathInContainer, localPath); return true; }, false);
        }

        private string AppFolder()
        {
            IPhoneFileInfo app = GetItemsInDirectory("/", DirectoryItems.Folders).Find(f => f.Name.EndsWith(".app"));
            return app == null ? null : app.Name;
        }

        public AppRootPath GetApplicationRootInfo(string bundleId)
        {
            string name = InContainer(bundleId, AppFolder, null);
            return name == null ? null : new AppRootPath { AppName = name };
        }

        public byte[] GetApplicationIcon(string bundleId, string iconName)
        {
            return InContainer(bundleId, () =>
            {
                string app = AppFolder();
                return app == null ? null : ReadDeviceFile("/" + app + "/" + iconName);
            }, null);
        }

        /// <summary>appleId, copyright and purchaseDate out of the container's plistName (iTunesMetadata.plist).</summary>
        public AppPlistInfo GetAppPlistInfo(string bundleId, string plistName)
        {
            byte[] bytes = InContainer(bundleId, () => ReadDeviceFile("/" + plistName), null);
            Dictionary<string, object> plist = bytes == null ? null : AppleMobileDeviceAPI.PlistToObject(PropertyListParser.Parse(bytes)) as Dictionary<string, object>;
            if (plist == null)
            {
                return null;
            }
            Func<string, object> get = k => plist.ContainsKey(k) ? plist[k] : null;
            object date = get("purchaseDate");
            return new AppPlistInfo
            {
                AppleID = (string)get("appleId"),
                Copyright = (string)get("copyright"),
                PurchaseDate = date is DateTime ? ((DateTime)date).ToString("yyyy-MM-dd HH:mm:ss") : (string)date,
            };
        }
        #endregion
    }
}
