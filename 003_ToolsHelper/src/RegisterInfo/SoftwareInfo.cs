/*
 * Keeps a program's registration state, usage counters, feature flags and supported version limits
 * in static fields, and exposes them through one lazily created instance. The first getInstence
 * call does all the setup. InitProgramInfo builds the product record from ProgramAppName, sets the
 * feature flags, then reads or creates ConfigReg.ini and decides whether the program is
 * registered. GetSystemiTunesVersion then reads the installed player version, and finally the
 * signers of two DLLs beside the executable set SelfDll and IsFull. The counters in the INI pass
 * through CustomDESEncode under a key from OperatingRegister.GetHardDiskID. The Check methods
 * compare the discovered versions with the limits through System.Version, and TransRegToIniDB
 * copies registry values into INI sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Resources;
using Microsoft.Win32;
using ToolsHelper.Tool;
using ToolsHelper.KeygenKey;
using ToolsHelper.SysLog;
using ToolsHelper.Entity;


namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Every field is static, so all instances and the static members share one state; the private
    /// constructor forces callers through getInstence.
    /// </summary>
    public class SoftwareInfo
    {
        /// <summary>
        /// Cached instance; it stays null until the first getInstence call, which also runs the
        /// whole initialisation.
        /// </summary>
        static SoftwareInfo _instence = null;
        private static LicenseInfoEntity licenseInfo = null;
        /// <summary>
        /// Maps product name to program type name to a list of known registration codes;
        /// SearchAndReplaceLicense loads it on first use and keeps it for later calls.
        /// </summary>
        static Dictionary<string, Dictionary<string, List<string>>> serialNumberDic;
        /// <summary>
        /// Keygen license strings per application and program type; InitProgramInfo fills it once
        /// and GetKeygenLicense reads it.
        /// </summary>
        static Dictionary<AppNameEnum, Dictionary<ProgramType, string>> serialKeygenDic;
        private SoftwareInfo()
        {
        }
        /// <summary>
        /// Returns the shared instance and runs initialisation only on the first call, when the
        /// instance is still null. ProgramAppName must be set before that call, because
        /// InitProgramInfo builds the product record from it.
        /// </summary>
        public static SoftwareInfo getInstence()
        {
            if (_instence == null)
            {
                _instence = new SoftwareInfo();
                LogMessager.WriteInfo("Code:InitProgramInfo");
                // InitProgramInfo reads nothing set by the version lookup or the DLL check, so it
                // can run before them.
                InitProgramInfo();
                LogMessager.WriteInfo("Code:GetSystemiTunesVersion");
                GetSystemiTunesVersion();
                try
                {
                    LogMessager.WriteInfo("Code:GetDigitalSignatureDllPath");
                    // The out parameters fill the three DLL path fields. An exception here skips
                    // the registry read and the signer check below, so those fields keep their
                    // earlier values.
                    CommonTools.GetDigitalSignatureDllPath(out itunesMobileDeviceDllPath,out airTrafficHostDllPath,out itunesDllPath);
                    LogMessager.WriteInfo("Code:Get iTunesMobileDevice.dll");
                    // The default passed is null, so coreFoundationDevicePath becomes null when
                    // the key or the InstallDir value is absent.
                    string Path = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir", null);
                    coreFoundationDevicePath = Path;
                    string dllFileNameMD = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");
                    string dllFileNameAR = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AirTrafficHost.dll");
                    // The signer check needs both DLLs in the base directory. If either is
                    // missing, selfDll becomes false and isFull keeps its current value, which
                    // starts as true.
                    if (System.IO.File.Exists(dllFileNameMD) && System.IO.File.Exists(dllFileNameAR))
                    {
                        // Both files must report the expected signer for selfDll to be true, and
                        // isFull is then its opposite. For example, if one file has another
                        // signer, selfDll is false and isFull is true.
                        selfDll = CommonTools.GetNameOfSigner(dllFileNameMD, "Example Signer") 
                            && CommonTools.GetNameOfSigner(dllFileNameAR, "Example Signer");
                        if(!selfDll)
                        {
                            isFull = true;
                        }
                        else
                        {
                            isFull = false;
                        }
                    }
                    else
                    {
                        selfDll = false;
                    }
                    
                }
                catch (Exception ex)
                { LogMessager.WriteInfo("Get iTunesMobileDevice.dll Error:" + ex.Message); }
                // Errors in the DLL block are only logged, so the instance is still returned with
                // whatever fields were set before the exception.
                return _instence;
            }
            else
            {
                return _instence; 
            }
            
        }
        
        private static string _calrivioDevicePath = "";
        public static string CalrivioDevicePath
        {
            get { return SoftwareInfo._calrivioDevicePath; }
            set { SoftwareInfo._calrivioDevicePath = value; }
        }
        /// <summary>
        /// Full path of ConfigReg.ini, set by InitProgramInfo. CreateDefaultConfigFile and
        /// WriteDeviceRegInfo write to this path, so it must be set before they run.
        /// </summary>
        public static string RegFilePath = "";

        private static int itunesCigOffset=0;
        public static int iTunesCigOffset
        {
            get { return SoftwareInfo.itunesCigOffset; }
            set { SoftwareInfo.itunesCigOffset = value; }
        }
        /// <summary>
        /// Must be assigned before the first getInstence call; CreateProductInfo builds a record
        /// only for the name "TransPhone".
        /// </summary>
        public static string ProgramAppName { get; set; }

        /// <summary>
        /// Built by CreateProductInfo. It holds the per-product default limits that
        /// CreateDefaultConfigFile encrypts into the INI and SetInitRegisterInfo copies into the
        /// live counters.
        /// </summary>
        private static ProgramInfo _programBaseInfo = null;
        public ProgramInfo ProgramBaseInfo
        {
            get { return _programBaseInfo; }
        }
        static bool _isRegister = false;
        /// <summary>
        /// True:Has been Registered False:Non-Registered 
        /// </summary>
        public bool IsRegister
        {
            get { return _isRegister; }
            set { _isRegister = value; }
        }
        static string _regCode = "";
        public string RegCode
        {
            get { return _regCode; }
        }
        private static ProgramUpgradeEnum _updateState;
        public ProgramUpgradeEnum UpdateState
        {
            get { return _updateState; }
        }

        static string _regDateTime = "";
        public string RegDateTime
        {
            get { return _regDateTime; }
        }
        static string _releaseTime = "";
        public string ReleaseTime
        {
            get { return _releaseTime; }
        }
        static string _appName = "";
        public string AppName
        {
            get { return _appName; }
        }
        static string _productName = "";
        public string ProductName
        {
            get { return _productName; }
        }
        static string _versionNumber = "";
        public string VersionNumber
        {
            get { return _versionNumber; }
        }
        /// <summary>
        /// These counters come from the INI section. InitProgramInfo decrypts them when
        /// registration applies, or SetInitRegisterInfo copies them from the product defaults when
        /// the file is absent.
        /// </summary>
        static int _importNum = 0;
        /// <summary>
        /// 共导入数
        /// </summary>
        public int ImportNum
        {
            get { return _importNum; }
        }
        static int _deleteNum = 0;
        /// <summary>
        /// 共删除数
        /// </summary>
        public int DeleteNum
        {
            get { return _deleteNum; }
        }
        static int _exportNum = 0;
        /// <summary>
        /// 共导出数
        /// </summary>
        public int ExportNum
        {
            get { return _exportNum; }
        }
        static int _importAppNum = 0;
        /// <summary>
        /// 共导入App数
        /// </summary>
        public int ImportAppNum
        {
            get { return _importAppNum; }
        }
        static int _exportAppNum = 0;
        /// <summary>
        /// 共导出App数
        /// </summary>
        public int ExportAppNum
        {
            get { return _exportAppNum; }
            set { _exportAppNum = value; }
        }
        static bool _isSupportMedia = false;
        public bool IsSupportMedia
        {
            get { return _isSupportMedia; }
        }
        static bool _isProSplitFree = false;

        /// <summary>
        /// 注册用户为否，非注册用户判断
        /// </summary>
        public bool IsProSplitFree
        {
            // Registered users always get false here; for anyone else the stored flag is returned
            // as it is.
            get 
            {
                
                if (this.IsRegister)
                {
                    return false;
                }
                else
                {
                    return _isProSplitFree;
                }
            }
        }

        static bool _isFreeProduct = false;
        public bool IsFreeProduct
        {
            get { return _isFreeProduct; }
            set { _isFreeProduct = value; }
        }
        static bool _isSupportFileSystem = false;

        public bool IsSupportFileSystem
        {
            get { return _isSupportFileSystem; }
        }
        static bool _isSupportApp = false;

        public bool IsSupportApp
        {
            get { return _isSupportApp; }
        }

        static bool _isSupportPhoto = false;
        public bool IsSupportPhoto
        {
            get { return _isSupportPhoto; }
        }

        static bool _isSupportIPod = false;
        public bool IsSupportIPod
        {
            get { return _isSupportIPod; }
        }

        static bool _isSupportIOS = false;
        public bool IsSupportIOS
        {
            get { return _isSupportIOS; }
        }

        static bool _isSupportJailbreak = false;
        public bool IsSupportJailbreak
        {
            get { return _isSupportJailbreak; }
            set { _isSupportJailbreak = value; }
        }

        static bool _isSupportWifi = false;
        public bool IsSupportWifi
        {
            get { return _isSupportWifi; }
        }

        static bool _isSupportMultiDevice = false;
        public bool IsSupportMultiDevice
        {
            get { return _isSupportMultiDevice; }
        }
        static bool _isSupportiTunesLib = false;

        public bool IsSupportiTunesLib
        {
            get { return _isSupportiTunesLib; }
        }

        static bool _isSupportStorage = false;
        public bool IsSupportStorage
        {
            get { return _isSupportStorage; }
        }
        static bool _isSupportAth = false;
        /// <summary>
        /// 是否支持AirPlay功能
        /// </summary>
        public bool IsSupportAth
        {
            get { return _isSupportAth; }
            set { _isSupportAth = value; }
        }
        static bool _isSupportApplication = false;
        /// <summary>
        /// 是否支持地址薄Facebook、Twitter
        /// </summary>
        public bool IsSupportApplication
        {
            get { return _isSupportApplication; }
            set { _isSupportApplication = value; }
        }

        static bool _isSupportConverter = false;

        public bool IsSupportConverter
        {
            get { return _isSupportConverter; }
            set { _isSupportConverter = value; }
        }
        static string _iTunesSupportMaxVersion = "";
        public string ITunesSupportMaxVersion
        {
            get { return _iTunesSupportMaxVersion; }
        }

        static string _iTunesSupportMinVersion = "";
        public string ITunesSupportMinVersion
        {
            get { return _iTunesSupportMinVersion; }
        }

        /// <summary>
        /// Stays empty until GetSystemiTunesVersion finds a versioned file. The Check methods treat
        /// an empty value as not supported.
        /// </summary>
        static string _systemiTunesVersion = "";
        public string SystemiTunesVersion
        {
            get { return _systemiTunesVersion; }
        }

        /// <summary>
        /// Upper iOS bound used by CheckSoftwareSupportIOS; while it is empty, no iOS version is
        /// accepted.
        /// </summary>
        private static string _iosSupportMaxVersion = "";
        public static string IosSupportMaxVersion
        {
            get { return _iosSupportMaxVersion; }
        }

        /// <summary>
        /// InitSoftwareFunc sets this true for the known product. While it is false,
        /// InitProgramInfo skips the license checks and the counter decryption and types the
        /// program as Free.
        /// </summary>
        private static bool _isNeedRegister = false;
        public bool IsNeedRegister
        {
            get { return SoftwareInfo._isNeedRegister; }
            set { SoftwareInfo._isNeedRegister = value; }
        }

        private static bool _isNeedUpgrade = false;
        public bool IsNeedUpgrade
        {
            get { return SoftwareInfo._isNeedUpgrade; }
            set { SoftwareInfo._isNeedUpgrade = value; }
        }

        /// <summary>
        /// Filled through the out parameters of CommonTools.GetDigitalSignatureDllPath in
        /// getInstence.
        /// </summary>
        private static string itunesMobileDeviceDllPath = "";
        public string iTunesMobileDeviceDllPath
        {
            get { return itunesMobileDeviceDllPath; }
            set { itunesMobileDeviceDllPath = value; }
        }

        private static string coreFoundationDevicePath = "";
        public string CoreFoundationDevicePath
        {
            get { return coreFoundationDevicePath; }
            set { coreFoundationDevicePath = value; }
        }

        private static string airTrafficHostDllPath = "";
        public string AirTrafficHostDllPath
        {
            get { return airTrafficHostDllPath; }
            set { airTrafficHostDllPath = value; }
        }

        private static string itunesDllPath = "";
        public string iTunesDllPath
        {
            get { return itunesDllPath; }
            set { itunesDllPath = value; }
        }

        /// <summary>
        /// True only when both DLLs beside the executable report the expected signer.
        /// </summary>
        private static bool selfDll = false;

        public bool SelfDll
        {
            get { return selfDll; }
            set { selfDll = value; }
        }

        /// <summary>
        /// Starts true and becomes the opposite of selfDll once both DLLs are found.
        /// </summary>
        private static bool isFull = true;

        public bool IsFull
        {
            get { return isFull; }
            set { isFull = value; }
        }
        private static bool isInstalliTunes = false;

        public bool IsInstalliTunes
        {
            get { return isInstalliTunes; }
            set { isInstalliTunes = value; }
        }

        private static bool isNotWork = true;

        public bool IsNotWork
        {
            get { return isNotWork; }
            set { isNotWork = value; }
        }

        public string GetRegPlistFilePath()
        {
            return Path.Combine(CommonTools.GetRegisterFolderPath(), "ConfigReg.plist");
        }
        /// <summary>
        /// Same file that InitProgramInfo stores in RegFilePath, rebuilt from CommonTools on every
        /// call.
        /// </summary>
        public string GetRegIniFilePath()
        {
            return Path.Combine(CommonTools.GetRegisterIniFolderPath(), "ConfigReg.ini");
        }
        /// <summary>
        /// Runs the full initialisation again: it re-reads the INI and recomputes registration and
        /// counters. serialKeygenDic is not rebuilt, because it is already non-null by then.
        /// </summary>
        public void GetRegisterInfo()
        {
            InitProgramInfo();
        }
        /// <summary>
        /// Looks in the player's program folder for iTunes.dll first and iTunes.exe second, and
        /// stores the file version of the first one that exists.
        /// </summary>
        private static void GetSystemiTunesVersion()
        {
            LogMessager.WriteInfo("GetSystemiTunesVersion in:");
            string iTunesPath = ToolsHelper.Tool.CommonTools.iTunesFolderPath(CommonTools.FolderType.ProgramFolder);
            LogMessager.WriteInfo(string.Format("iTunes folder path is {0}", iTunesPath));
            FileVersionInfo fileVer = null;
            try
            {
                // A null, empty or missing folder skips both lookups and leaves fileVer null.
                if (!string.IsNullOrEmpty(iTunesPath) && Directory.Exists(iTunesPath))
                {
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists iTunes Path:{0}", iTunesPath));
                    string fileName = "";
                    fileName = Path.Combine(iTunesPath, "iTunes.dll");
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    {
                        fileVer = FileVersionInfo.GetVersionInfo(fileName);
                        LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists fileVer1"));
                    }
                    else
                    {
                        fileName = Path.Combine(iTunesPath, "iTunes.exe");
                        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        {
                            fileVer = FileVersionInfo.GetVersionInfo(fileName);
                            LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists fileVer2"));
                        }
                    }
                }
                // When neither file is found the version is reset to empty, which later makes
                // CheckSoftwareIsNotSupportiTunesNew return true. FileVersion itself can be null
                // for a file with no version resource.
                if (fileVer != null)
                {
                    _systemiTunesVersion = fileVer.FileVersion;

                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists fileVer;{0}", fileVer.FileVersion));
                }
                else
                {
                    _systemiTunesVersion = "";

                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion !Exists fileVer;"));
                }
            }
            catch (Exception ex)
            {
                // On an exception the previous version string stays in place.
                LogMessager.WriteInfo("GetSystemiTunesVersion Error:" + ex.Message);
            }
        }

        public bool CheckSoftwareIsNotSupportiTunes()
        {
            bool isNotSupport = false;

            return isNotSupport;
        }

        public bool CheckSoftwareIsNotSupportiTunesNew()
        {
            bool isNotSupport = false;

            if (!string.IsNullOrEmpty(SystemiTunesVersion))
            {
                isNotSupport = CompareVersion(SystemiTunesVersion, ITunesSupportMaxVersion);//大于 iTunes 不支持最大版本号

                // A registered copy is let through even above the maximum, but only when
                // iTunes.dll is present in the app-data temp folder.
                if (isNotSupport && IsRegister)
                {
                    //检测iTunes配置文件是否被写入
                    string sourcepath = Path.Combine(CommonTools.GetAppDataTempPath(), "iTunes.dll");
                    if (System.IO.File.Exists(sourcepath))
                    {
                        isNotSupport = false;
                    }
                }
            }
            else
            {
                isNotSupport = true;
            }

            return isNotSupport;
        }

        public bool CheckiTunesIsSupportedBySoftware() //iTunes 是否支持本软件 true:支持,false 不支持
        {
            LogMessager.WriteInfo(string.Format("CheckiTunesIsSupportedBySoftware start"));
            bool isSupported = false;
            LogMessager.WriteInfo(string.Format("SystemiTunesVersion{0}", SystemiTunesVersion));
            if (!string.IsNullOrEmpty(SystemiTunesVersion))
            {
                LogMessager.WriteInfo(string.Format("SystemiTunesVersion1 {0}", SystemiTunesVersion));
                isSupported = CompareVersion(SystemiTunesVersion, ITunesSupportMinVersion);
            }
            else
            {
                LogMessager.WriteInfo(string.Format("SystemiTunesVersion null"));
                isSupported = false; 
            }
                
            LogMessager.WriteInfo(string.Format("CheckiTunesIsSupportedBySoftware end"));
            return isSupported;
        }

        public bool CheckSoftwareSupportIOS(string iosVersion)
        {
            bool isSupported = false;

            if (!string.IsNullOrEmpty(IosSupportMaxVersion))
            {
                isSupported = !CompareVersion(iosVersion, IosSupportMaxVersion);
            }
            else
            {
                isSupported = false;
            }
            return isSupported;
        }

        /// <summary>
        /// A strict greater-than on System.Version values. If either string is null, has a single
        /// part or holds non-numeric text, the Version constructor throws, and no caller here
        /// catches it.
        /// </summary>
        private bool CompareVersion(string iTunesVer, string SoftwareSupportVer)
        {
            bool isHigher = false;
            Version current = new Version(iTunesVer);
            Version supported = new Version(SoftwareSupportVer);

            isHigher = current > supported;

            return isHigher;
        }
        /// <summary>
        /// 获取本地信息
        /// </summary>
        private static void InitProgramInfo()
        {
            _releaseTime = "20140417";
            // CreateProductInfo must run first, because InitSoftwareFunc, CreateDefaultConfigFile
            // and the section name below all read _programBaseInfo.
            CreateProductInfo(ProgramAppName);
            _productName = ProgramAppName;

            LogMessager.WriteInfo("productName:" + _productName);
            // InitSoftwareFunc also sets _isNeedRegister, which decides the registration branch
            // taken below.
            InitSoftwareFunc();

            // The dictionary is built only once, so later calls through GetRegisterInfo keep the
            // existing one.
            if (serialKeygenDic == null)
            {
                serialKeygenDic = new Dictionary<AppNameEnum, Dictionary<ProgramType, string>>();

                Dictionary<ProgramType, string> transphoneDic = new Dictionary<ProgramType, string>();
                transphoneDic.Add(ProgramType.Charge, "CHARGE-LICENSE-KEY-PLACEHOLDER");
                transphoneDic.Add(ProgramType.Gifts, "GIFTS-LICENSE-KEY-PLACEHOLDER");
                transphoneDic.Add(ProgramType.Giveaway, "GIVEAWAY-LICENSE-KEY-PLACEHOLDER");

                serialKeygenDic.Add(AppNameEnum.TransPhone, transphoneDic);
            }

            // RegFilePath is set before CreateDefaultConfigFile, which writes to this path.
            string regFilePath = ToolsHelper.Tool.CommonTools.GetRegisterIniFolderPath();
            RegFilePath = System.IO.Path.Combine(regFilePath, "ConfigReg.ini");
            // A missing file is created with default encrypted counters, so the reads below
            // normally find it.
            if (!System.IO.File.Exists(RegFilePath))
            {
                LogMessager.WriteInfo("ConfigReg.ini File Not Exist.");
                CreateDefaultConfigFile();
            }

            // Each product keeps its values in an INI section named after its AppNameEnum value,
            // e.g. TransPhone.
            string iniSectionName = _programBaseInfo.AppName.ToString();

            #region 检测是否注册
            // When the product needs no registration, _isRegister takes the false flag and the
            // program is typed Free.
            if (!SoftwareInfo._isNeedRegister)
            {
                _isRegister = SoftwareInfo._isNeedRegister;
                _programBaseInfo.AppType = ProgramType.Free;
            }
            else
            {
                try
                {
                    if (System.IO.File.Exists(RegFilePath))
                    {
                        string appname = "";
                        appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.AppName.ToString());
                        // The stored AppName must match the product. On a mismatch, _isRegister
                        // keeps whatever value it already had.
                        if (appname.Equals(_programBaseInfo.AppName.ToString()))
                        {
                            string serialnumber = CommonTools.GetIniValue(RegFilePath, iniSectionName, "RegCode");
                            // An empty RegCode means unregistered, with no verification call.
                            if (string.IsNullOrEmpty(serialnumber))
                            {
                                _isRegister = false;
                            }
                            else
                            {
                                // ActivateTools is tried first, and AnalyzeLincense parses the
                                // code only when that call says no, so either one accepting the
                                // code is enough.
                                _isRegister = ActivateTools.VerifyIsRegister();
                                if (!_isRegister)
                                {
                                    AnalyzeLincense analyzeLincense = AnalyzeLincense.getInstence();
                                    _isRegister = analyzeLincense.AnalyzeLicenseInfo(serialnumber);
                                    LogMessager.WriteInfo("Verify SerialNumber 2:" + _isRegister);
                                }
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Verify Product Name Not Empty.");
                        }
                    }
                    else
                    {
                        // Reached only if the file is gone after the earlier existence check; it
                        // is written again with defaults.
                        _isRegister = false;
                        CreateDefaultConfigFile();
                    }
                }
                catch (Exception ex)
                {
                    // A failed read is logged, and _isRegister keeps its earlier value.
                    LogMessager.WriteInfo("Error ConfigReg.ini:" + ex.Message);
                }
            }
            #endregion

            // Reads the display values back. Underscores in AppName become spaces, so Trans_Phone
            // becomes Trans Phone.
            if (System.IO.File.Exists(RegFilePath))
            {
                string appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.AppName.ToString()).Trim();
                _appName = string.IsNullOrEmpty(appname) ? "" : appname.Replace('_', ' ');
                _versionNumber = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.VersionNumber.ToString()).Trim();
                // An empty VersionNumber falls back to the product's AppVersion, 3.0.0 for
                // TransPhone.
                if (string.IsNullOrEmpty(_versionNumber))
                {
                    _versionNumber = _programBaseInfo.AppVersion;
                }
                _regDateTime = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.RegDateTime.ToString()).Trim();

                #region 如果软件已经被注册
                // Counters are decrypted only when registration applies; otherwise they keep their
                // earlier values.
                if (SoftwareInfo._isNeedRegister)
                {
                    appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.ImportNum.ToString()).Trim();
                    // The key must be set before any DesDecrypt call. It comes from the same
                    // source CreateDefaultConfigFile uses when it encrypts these values.
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    if (!string.IsNullOrEmpty(appname))
                    {
                        // If a value fails to decrypt or is not an integer, the counter falls to 0
                        // instead of stopping initialisation; each counter below follows the same
                        // pattern.
                        try
                        {
                            _importNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(appname));
                        }
                        catch
                        {
                            _importNum = 0;
                        }
                    }
                    else
                    {
                        _importNum = 0;
                    }
                    // Export counter: an empty value gives 0, otherwise it is decrypted and
                    // parsed.
                    appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.ExportNum.ToString()).Trim();
                    if (!string.IsNullOrEmpty(appname))
                    {
                        try
                        {
                            _exportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(appname));
                        }
                        catch
                        {
                            _exportNum = 0;
                        }
                        
                    }
                    else
                    {
                        _exportNum = 0;
                    }
                    appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.DeleteNum.ToString()).Trim();
                    if (!string.IsNullOrEmpty(appname))
                    {
                        try
                        {
                            _deleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(appname));
                        }
                        catch
                        {
                            _deleteNum = 0;
                        }
                    }
                    else
                    {
                        _deleteNum = 0;
                    }
                    // Imported-app counter, read with the same decrypt-or-zero rule.
                    appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.ImportAppNum.ToString()).Trim();
                    if (!string.IsNullOrEmpty(appname))
                    {
                        try
                        {
                            _importAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(appname));
                        }
                        catch
                        {
                            _importAppNum = 0;
                        }
                    }
                    else
                    {
                        _importAppNum = 0;
                    }
                    appname = CommonTools.GetIniValue(RegFilePath, iniSectionName, RegKeyEnum.ExportAppNum.ToString()).Trim();
                    if (!string.IsNullOrEmpty(appname))
                    {
                        try
                        {
                            _exportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(appname));
                        }
                        catch
                        {
                            _exportAppNum = 0;
                        }
                    }
                    else
                    {
                        _exportAppNum = 0;
                    }
                }
                #endregion
            }
            else
            {
                // With no INI file at all, the counters take the product defaults from
                // _programBaseInfo.
                _isRegister = false;
                SetInitRegisterInfo();
            }
        }
        /// <summary>
        /// 创建产品信息
        /// </summary>
        private static void CreateProductInfo(string productname)
        {
            // Each default limit is 50. Only the name TransPhone creates a record; any other name
            // leaves _programBaseInfo as it was, which is null on the first call.
            int importNum = 50;
            int deleteNum = 50;
            int exportNum = 50;
            int importAppNum = 50;
            switch (productname)
            {
                
                case "TransPhone":
                    _programBaseInfo = new ProgramInfo()
                        {
                            AppName = AppNameEnum.TransPhone,
                            AppVersion = "3.0.0",
                            ImportNum = deleteNum,
                            ExportNum = importNum,
                            ImportAppNum = importAppNum,
                            ExportAppNum = exportNum,
                        };
                    break;
            }
        }
        /// <summary>
        /// 初始程序信息
        /// </summary>
        private static void SetInitRegisterInfo()
        {
            // Types the program as Free and copies the default limits into the live counters, so
            // for TransPhone _importNum becomes 50.
            _programBaseInfo.AppType = ProgramType.Free;
            _importNum = _programBaseInfo.ImportNum;
            _exportNum = _programBaseInfo.ExportNum;
            _deleteNum = _programBaseInfo.DeleteNum;
            _importAppNum = _programBaseInfo.ImportAppNum;
            _exportAppNum = _programBaseInfo.ExportAppNum;
        }
        /// <summary>
        /// 创建初始配置文件
        /// </summary>
        static void CreateDefaultConfigFile()
        {
            // Writes a fresh section. AppName and the timestamp are stored plainly; SoftData holds
            // the same timestamp encrypted; each limit is stored encrypted; UsingTimesCount is
            // zero. RegFilePath and _programBaseInfo must already be set.
            _isRegister = false;
            // The key is set before any DesEncrypt call, so the values match what InitProgramInfo
            // later decrypts.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string datetime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
            string appSectionName = _programBaseInfo.AppName.ToString();
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.AppName.ToString(), _programBaseInfo.AppName.ToString(), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.RegDateTime.ToString(), datetime, RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(datetime), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(_programBaseInfo.ImportNum.ToString()), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(_programBaseInfo.ExportNum.ToString()), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(_programBaseInfo.DeleteNum.ToString()), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(_programBaseInfo.ImportAppNum.ToString()), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(_programBaseInfo.ExportAppNum.ToString()), RegFilePath);
            Win32API.WritePrivateProfileString(appSectionName, "UsingTimesCount", "0", RegFilePath);
        }

        /// <summary>
        /// 把注册表信息转移到ini文件中
        /// </summary>
        static void TransRegToIniDB(string RegFilePath)
        {
            // Copies registry values into the product's INI section. Most values are written only
            // when they exist and are non-empty; RegDateTime falls back to the current time.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string iniSectionName = _programBaseInfo.AppName.ToString();
            // Current time in the default culture format, used when the registry holds no
            // registration date.
            string datetime = System.DateTime.Now.ToString();
            string date = "";
            string s="";

            Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.AppName.ToString(), _programBaseInfo.AppName.ToString(), RegFilePath);
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.VersionNumber.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.VersionNumber.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.VersionNumber.ToString()).ToString() : "";
            }
            if (!string.IsNullOrEmpty(s))
            {
                Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.VersionNumber.ToString(), s, RegFilePath);
            }
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.SerialNumber.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.SerialNumber.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.SerialNumber.ToString()).ToString().Trim() : "";
            }
            if (!string.IsNullOrEmpty(s))
            {
                // A serial with exactly five dash-separated groups, such as
                // AAAA-BBBB-CCCC-DDDD-EEEE, is kept as it is. Any other shape is looked up in the
                // known code lists and replaced, and an empty lookup result writes nothing.
                int splitNum = s.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).Length;
                string myStr = "";
                if (splitNum != 5)
                {
                    myStr = SearchAndReplaceLicense(_programBaseInfo.AppName, s);
                }
                else
                {
                    myStr = s;
                }
                if (!string.IsNullOrEmpty(myStr))
                {
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.SerialNumber.ToString(), myStr, RegFilePath);
                }
            }
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.RegDateTime.ToString()))
            {
                date = OperatingRegister.ReadReg("", RegKeyEnum.RegDateTime.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.RegDateTime.ToString()).ToString() : "";
            }
            if(!string.IsNullOrEmpty(date))
            {
                Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.RegDateTime.ToString(), date, RegFilePath);
            }
            else
            {
                Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.RegDateTime.ToString(), datetime, RegFilePath);
            }

            // Counters are copied exactly as stored in the registry, without decrypting or
            // re-encrypting them.
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.ImportNum.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.ImportNum.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.ImportNum.ToString()).ToString() : "";
                if (!string.IsNullOrEmpty(s))
                {
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.ImportNum.ToString(), s, RegFilePath);
                }
            }
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.ExportNum.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.ExportNum.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.ExportNum.ToString()).ToString() : "";
                if (!string.IsNullOrEmpty(s))
                {
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.ExportNum.ToString(), s, RegFilePath);
                }
            }
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.DeleteNum.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.DeleteNum.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.DeleteNum.ToString()).ToString() : "";
                if (!string.IsNullOrEmpty(s))
                {
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.DeleteNum.ToString(), s, RegFilePath);
                }
            }
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.ImportAppNum.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.ImportAppNum.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.ImportAppNum.ToString()).ToString() : "";
                if (!string.IsNullOrEmpty(s))
                {
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.ImportAppNum.ToString(), s, RegFilePath);
                }
            }
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.ExportAppNum.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.ExportAppNum.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.ExportAppNum.ToString()).ToString() : "";
                if (!string.IsNullOrEmpty(s))
                {
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.ExportAppNum.ToString(), s, RegFilePath);
                }
            }
            // SoftData decrypts to a date followed by $$-separated serials. The serials go to
            // WriteDeviceRegInfo only when the first element equals the registry date; it appends
            // each serial whose registry subkey exists to tempDate.
            if (OperatingRegister.IsRegKeyExist("", RegKeyEnum.SoftData.ToString()))
            {
                s = OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()) != null ? OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()).ToString() : "";
                if (!string.IsNullOrEmpty(s))
                {
                    string tempDate = string.IsNullOrEmpty(date) ? datetime : date;
                    string[] myDate = CustomDESEncode.DesDecrypt(s).Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
                    if (myDate.Length > 0 && !string.IsNullOrEmpty(date) && date == myDate[0])
                    {
                        Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.SoftData.ToString(), s, RegFilePath);
                        for (int i = 1; i < myDate.Length; i++)
                        {
                            WriteDeviceRegInfo(myDate[i], ref tempDate);
                        }
                    }
                    // Replaces the copy written just above with the rebuilt list, encrypted again.
                    // For example, D$$S1$$S2 with only S1's subkey present becomes D$$S1. When the
                    // date does not match, only the date (or the current time) is stored.
                    Win32API.WritePrivateProfileString(iniSectionName, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(tempDate), RegFilePath);
                }

            }

        }


        /// <summary>
        /// Finds the first list under productName that contains registerCode exactly. A hit in the
        /// Charge list is swapped for the keygen license when one exists; a hit in any other list
        /// returns the code itself; no hit returns an empty string.
        /// </summary>
        public static string SearchAndReplaceLicense(AppNameEnum productName, string registerCode)
        {
            string returnStr = "";
            if (serialNumberDic == null)
            {
                // Loaded on first use and reused on later calls.
                serialNumberDic = AppLicenseKey.GetAppLicenseKey();
            }
            foreach (KeyValuePair<string, Dictionary<string, List<string>>> kvp1 in serialNumberDic)
            {
                if (kvp1.Key == productName.ToString())
                {
                    foreach (KeyValuePair<string, List<string>> kvp2 in kvp1.Value)
                    {
                        List<string> tempList = kvp2.Value;
                        string tempStr = tempList.Find(p => p == registerCode);
                        if (!string.IsNullOrEmpty(tempStr))
                        {
                            if (kvp2.Key.Equals(ProgramType.Charge.ToString()))
                            {
                                returnStr = GetKeygenLicense(kvp1.Key, kvp2.Key);
                            }
                            if (string.IsNullOrEmpty(returnStr))
                            {
                                returnStr = tempStr;
                            }

                            return returnStr;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Matches the app and type by their enum names and returns the stored string, or an empty
        /// string when nothing matches. serialKeygenDic must already be filled by InitProgramInfo,
        /// because looping over a null dictionary throws.
        /// </summary>
        public static string GetKeygenLicense(string AppName, string AppType)
        {
            string retStr = "";
            foreach (KeyValuePair<AppNameEnum, Dictionary<ProgramType, string>> kvp1 in serialKeygenDic)
            {
                if (kvp1.Key.ToString().Equals(AppName))
                {
                    foreach (KeyValuePair<ProgramType, string> kvp2 in kvp1.Value) 
                    {
                        if (kvp2.Key.ToString().Equals(AppType))
                        {
                            retStr = kvp2.Value;
                            return retStr;
                        }
                    }
                }
            }
            return retStr;
        }
        /// <summary>
        /// 获取详细设备信息
        /// </summary>
        static void WriteDeviceRegInfo(string SerialNumber,ref string AllRegDeviceStr)
        {
            // The INI section and the registry subkey are both named by the encrypted serial.
            string tempStr = CustomDESEncode.DesEncrypt(SerialNumber);
            string appSectionName = tempStr;
            string strUniID = "";
            // Only when that subkey exists is the serial appended to AllRegDeviceStr as $$serial
            // and copied into the INI together with its counters.
            if (OperatingRegister.IsSubKeyExist(appSectionName))
            {
                AllRegDeviceStr += string.Format("$${0}", SerialNumber);
                Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.SerialNumber.ToString(), SerialNumber, RegFilePath);

                if (OperatingRegister.IsRegKeyExist(appSectionName, RegKeyEnum.ImportNum.ToString()))
                {
                    // If the value exists but reads back null, the encrypted product default is
                    // written in its place.
                    strUniID = OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ImportNum.ToString()) != null ? OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ImportNum.ToString()).ToString() : CustomDESEncode.DesEncrypt(_programBaseInfo.ImportNum.ToString());
                    if (!string.IsNullOrEmpty(strUniID))
                    {
                        Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ImportNum.ToString(), strUniID, RegFilePath);
                    }
                }
                if (OperatingRegister.IsRegKeyExist(appSectionName, RegKeyEnum.ExportNum.ToString()))
                {
                    strUniID = OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ExportNum.ToString()) != null ? OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ExportNum.ToString()).ToString() : CustomDESEncode.DesEncrypt(_programBaseInfo.ExportNum.ToString());
                    if (!string.IsNullOrEmpty(strUniID))
                    {
                    Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ExportNum.ToString(), strUniID, RegFilePath);
                    }
                }
                if (OperatingRegister.IsRegKeyExist(appSectionName, RegKeyEnum.DeleteNum.ToString()))
                {
                    strUniID = OperatingRegister.ReadReg(appSectionName, RegKeyEnum.DeleteNum.ToString()) != null ? OperatingRegister.ReadReg(appSectionName, RegKeyEnum.DeleteNum.ToString()).ToString() : CustomDESEncode.DesEncrypt(_programBaseInfo.DeleteNum.ToString());
                    if (!string.IsNullOrEmpty(strUniID))
                    {
                        Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.DeleteNum.ToString(), strUniID, RegFilePath);
                    }
                }
                if (OperatingRegister.IsRegKeyExist(appSectionName, RegKeyEnum.ImportAppNum.ToString()))
                {
                    strUniID = OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ImportAppNum.ToString()) != null ? OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ImportAppNum.ToString()).ToString() : CustomDESEncode.DesEncrypt(_programBaseInfo.ImportAppNum.ToString());
                    if (!string.IsNullOrEmpty(strUniID))
                    {
                        Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ImportAppNum.ToString(), strUniID, RegFilePath);
                    }
                }
                if (OperatingRegister.IsRegKeyExist(appSectionName, RegKeyEnum.ExportAppNum.ToString()))
                {
                    strUniID = OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ExportAppNum.ToString()) != null ? OperatingRegister.ReadReg(appSectionName, RegKeyEnum.ExportAppNum.ToString()).ToString() : CustomDESEncode.DesEncrypt(_programBaseInfo.ExportAppNum.ToString());
                    if (!string.IsNullOrEmpty(strUniID))
                    {
                        Win32API.WritePrivateProfileString(appSectionName, RegKeyEnum.ExportAppNum.ToString(), strUniID, RegFilePath);
                    }
                }
            }
        }
        /// <summary>
        /// 初始化软件功能
        /// </summary>
        private static void InitSoftwareFunc()
        {
            // Only TransPhone has settings here. For any other name, the flags, limits and
            // _isNeedRegister keep their earlier values.
            switch (_programBaseInfo.AppName)
            {
                case AppNameEnum.TransPhone:
                    _isSupportFileSystem = false;
                    _isSupportWifi = false;
                    _isSupportStorage = false;

                    _isSupportApp = true;
                    _isSupportPhoto = true;
                    _isSupportIOS = true;
                    _isSupportIPod = true;
                    _isSupportJailbreak = true;
                    _isSupportMedia = true;
                    _isSupportMultiDevice = true;
                    _isSupportiTunesLib = true;
                    _isSupportAth = true;//是否支持Airplay
                    _isSupportApplication = true;
                    _isSupportConverter = true;

                    _iTunesSupportMaxVersion = "11.1.9.0";
                    _iTunesSupportMinVersion = "9.0.0.0";
                    _iosSupportMaxVersion = "7.1.9.0";

                    // Turns on the license check and the counter decryption in InitProgramInfo.
                    SoftwareInfo._isNeedRegister = true;

                    break;

            }
        }
    }
}
