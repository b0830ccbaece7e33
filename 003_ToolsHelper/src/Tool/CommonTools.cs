/*
 * Static helpers for a Windows desktop tool. They find a media application's install, data and
 * support-DLL folders through the registry, WMI service queries and fixed fallback paths. They
 * also build and create a per-program folder under the user's application data, pick file-filter
 * pattern strings for each media category, format byte counts, pick unused file names, map the OS
 * version to an enum, read INI values, check a file's signer and list local user accounts. The
 * class keeps no state. Shared work goes through calls: GetAPPDATAPath is the base for the config
 * and Backup folders, and iTunesFolderPath(ProgramFolder) feeds the install check, the version
 * check and the DLL path lookup. Many path getters create the directories they return as a side
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Management;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Serialization;

using System.Security.Cryptography.X509Certificates;

using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// Declares no fields, so every method works only from its arguments, the registry, the file
    /// system, WMI and the assemblies loaded in the current AppDomain.
    /// </summary>
    public static class CommonTools
    {
        /// <summary>
        /// Returns the version of the first loaded assembly whose simple name equals
        /// SoftwareInfo.ProgramAppName. That assembly must already be loaded in the current
        /// AppDomain, because First throws InvalidOperationException when nothing matches.
        /// </summary>
        public static System.Version GetLocalAppVersion()
        {
            System.Version version = null;
            Assembly[] curAss = AppDomain.CurrentDomain.GetAssemblies();
            var ver = curAss.Where(ass => ass.GetName().Name == SoftwareInfo.ProgramAppName)
                .Select(ass => ass.GetName().Version);
            if (null != ver)
            {
                version = ver.First();
            }
            return version;
        }

        /// <summary>
        /// Returns a path in the same directory as DestFilePath that does not exist yet. It adds or
        /// rewrites a trailing "(n)" serial until File.Exists is false. If the path does not exist,
        /// it comes back unchanged apart from being rebuilt with Path.Combine.
        /// </summary>
        public static string GetAvailablePath(string DestFilePath)
        {
            string desPath = DestFilePath;
            int curSerial = 0;
            string destDir = Path.GetDirectoryName(DestFilePath);
            string destFileName = Path.GetFileNameWithoutExtension(DestFilePath);
            string destExtension = Path.GetExtension(DestFilePath);
            // Matches a parenthesised run of digits at the very end of the name without extension,
            // such as the "(2)" in "report(2)".
            Regex ser = new Regex(@"\(\d*\)$");
            while (true)
            {
                // The candidate is rebuilt here on every pass from the directory, the current name
                // and the extension. The break right after this test means the returned value
                // always comes from this line.
                desPath = Path.Combine(destDir, String.Format("{0}{1}", destFileName, destExtension));
                if (File.Exists(desPath) == false)
                    break;

                curSerial++;
                // A failed Match reports Index 0. A name that is nothing but "(n)" also matches at
                // Index 0. Both cases take the else branch and get a new "(n)" appended.
                Match m = ser.Match(destFileName);
                if (m.Index > 0)
                {
                    // The lookbehind and lookahead replace only the digits inside the final
                    // parentheses. Trace for "a.txt": if it exists, the name becomes "a(1)"; if
                    // "a(1).txt" exists too, curSerial is 2 and the name becomes "a(2)". The
                    // counter starts at 0 whatever serial the input had, so an existing "a(5).txt"
                    // is first retried as "a(1).txt".
                    destFileName = Regex.Replace(destFileName, @"(?<=\()(\d*)(?=\)$)", curSerial.ToString());
                    // This value is replaced at the top of the next pass, which recombines it with
                    // the directory.
                    desPath = String.Format("{0}{1}", destFileName, destExtension);
                }
                else
                {
                    // First collision on a name without a trailing serial, such as "a" becoming
                    // "a(1)".
                    destFileName = String.Format("{0}({1})", destFileName, curSerial);
                    desPath = String.Format("{0}{1}", destFileName, destExtension);
                }
            }
            return desPath;
        }

        /// <summary>
        /// Formats a byte count with binary (1024-based) units. Below 1024 bytes it prints the raw
        /// count with "B". Each branch tests the next larger unit with a strict greater-than, so
        /// exactly 1048576 bytes gives "1024 KB", not "1 MB". The number text comes from
        /// double.ToString, so the decimal separator follows the current culture.
        /// </summary>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {
            double Kbytes = ((double)fileSizeBytes) / 1024.0;
            double MBytes = ((double)fileSizeBytes) / (1024.0 * 1024.0);

            if (fileSizeBytes < 1024)
            {
                return string.Format(@"{0}B", fileSizeBytes);
            }
            else if (MBytes > 1024)
            {
                // The GB branch always rounds to one decimal with banker's rounding and ignores
                // decimalPoints. For example, 1610612736 bytes gives 1.5 GB.
                double dblGBMeasure = ((double)fileSizeBytes) / (1024.0 * 1024.0 * 1024.0);
                dblGBMeasure = Math.Round(dblGBMeasure, 1, MidpointRounding.ToEven);
                return (dblGBMeasure.ToString() + " GB");
            }
            else if (Kbytes > 1024)
            {
                double dblMBMeasure = ((double)fileSizeBytes) / (1024.0 * 1024.0);
                // Trace with decimalPoints 2: 1572864 bytes is 1.5 MB, shown as "1.5 MB". Trailing
                // zeros are not padded, because only Math.Round is applied.
                dblMBMeasure = Math.Round(dblMBMeasure, decimalPoints, MidpointRounding.AwayFromZero);
                return (dblMBMeasure.ToString() + " MB");
            }
            else
            {
                double dblKBMeasure = ((double)fileSizeBytes) / 1024.0;
                // Trace with decimalPoints 1: 1536 bytes is 1.5 KB, shown as "1.5 KB". The value
                // 1024 bytes itself lands here as "1 KB".
                dblKBMeasure = Math.Round(dblKBMeasure, decimalPoints, MidpointRounding.AwayFromZero);
                return (dblKBMeasure.ToString() + " KB");
            }
        }

        /// <summary>
        /// Picks which folder iTunesFolderPath resolves. The first two are found through registry
        /// values plus directory checks. The last two are raw registry strings.
        /// </summary>
        public enum FolderType
        {
            MusicFolder,
            ProgramFolder,
            AppSupportFolder,
            DeviceSupportFolder,
        }
        /// <summary>
        /// Returns the requested folder as a string, or an empty string when the lookup finds
        /// nothing. Only the ProgramFolder branch catches registry errors. The other branches let
        /// exceptions from the registry reads reach the caller.
        /// </summary>
        public static string iTunesFolderPath(FolderType foldertype)
        {
            StringBuilder itunesfolder = new StringBuilder();

            if (foldertype == FolderType.MusicFolder)
            {
                // Reads the current user's Documents location ("Personal") from the Explorer
                // shell-folders key, using the segment-by-segment opener below.
                RegistryKey reg = OpenRegistryPath(Microsoft.Win32.Registry.CurrentUser, "\\software\\microsoft\\windows\\currentversion\\explorer\\shell folders");
                string regtext = reg.GetValue("Personal").ToString();

                if (!String.IsNullOrEmpty(regtext))
                {
                    // Derives a sibling Music folder by replacing every case-sensitive "Documents"
                    // in the path. If that folder exists, "\iTunes" is added to it; otherwise "\My
                    // Music\iTunes" is added under the Documents path.
                    string path = regtext.Replace("Documents", "Music");
                    if (Directory.Exists(path))
                    {
                        regtext = path;
                        itunesfolder.Append(regtext + "\\iTunes");
                    }
                    else
                    {
                        itunesfolder.Append(regtext);
                        itunesfolder.Append(@"\My Music\iTunes");
                    }

                    // Whichever candidate was built, the result is cleared to empty when that
                    // directory does not exist.
                    if (!Directory.Exists(itunesfolder.ToString()))
                    {
                        itunesfolder = new StringBuilder();
                    }
                }
            }
            else if (foldertype == FolderType.ProgramFolder)
            {
                string tempPath = "";
                try
                {
                    // Reads the default value of the shell open command registered for the
                    // executable under HKEY_CLASSES_ROOT. Any failure on the way, including a
                    // missing key, is logged and leaves tempPath empty.
                    RegistryKey reg = OpenRegistryPath(Microsoft.Win32.Registry.ClassesRoot, "\\applications\\iTunes.exe\\shell\\open\\command");
                    tempPath = (string)reg.GetValue("");

                    LogMessager.WriteInfo(String.Format("iTunesFolderPath tempPath:{0}", tempPath));
                }
                catch(Exception ex)
                {
                    tempPath = "";
                    LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                
                if (!string.IsNullOrEmpty(tempPath))
                {
                    LogMessager.WriteInfo(String.Format("iTunesFolderPath tempPath1:{0}", tempPath));
                    // Quotes are removed and the text is cut at the last backslash to get the
                    // executable's folder. For example, "\"C:\Apps\X\app.exe\" \"%1\"" becomes
                    // C:\Apps\X\app.exe %1, and then C:\Apps\X.
                    tempPath = tempPath.Replace("\"", "");
                    if (tempPath.Contains(@"\"))
                    {
                        tempPath = tempPath.Substring(0, tempPath.LastIndexOf(@"\"));
                        LogMessager.WriteInfo(String.Format("iTunesFolderPath tempPath2:{0}", tempPath));
                    }
                }

                // The folder is returned only if it exists on disk. Otherwise the builder is
                // reset, so the caller gets an empty string.
                if (Directory.Exists(tempPath))
                {
                    itunesfolder.Append(tempPath);
                    LogMessager.WriteInfo(String.Format("iTunesFolderPath tempPath3:{0}", tempPath));
                }
                else
                {
                    itunesfolder = new StringBuilder();
                    LogMessager.WriteInfo(String.Format("iTunesFolderPath !Directory.Exists(tempPath)", tempPath));
                }
            }
            else if (foldertype == FolderType.AppSupportFolder)
            {
                // Registry.GetValue returns null when the key is absent. With a null default, a
                // missing value also yields null, and appending null adds nothing, so the result
                // is empty.
                itunesfolder.Append(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir", null) as string);
            }
            else if (foldertype == FolderType.DeviceSupportFolder)
            {
                itunesfolder.Append(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL", null) as string);
            }
            return itunesfolder.ToString();
        }
        /// <summary>
        /// Opens a nested registry key one segment at a time under root and returns the deepest
        /// key. The path s must begin with a single separator character, which is dropped.
        /// </summary>
        internal static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            // Appending a trailing backslash makes every segment, including the last, end in a
            // separator. For "\\a\\b" the loop then sees "a\b\", opens "a", then "b", and stops
            // when no backslash is left.
            s = s.Remove(0, 1) + "\\";
            while (s.IndexOf(@"\") != -1)
            {
                // OpenSubKey with only a name opens the key read-only. Each step replaces root
                // with the child key.
                root = root.OpenSubKey(s.Substring(0, s.IndexOf(@"\")));
                s = s.Remove(0, s.IndexOf(@"\") + 1);
            }
            return root;
        }

        /// <summary>
        /// Returns a semicolon-separated list of wildcard patterns for a file-open filter in the
        /// given category. When the converter feature is on, the list also includes formats that
        /// need conversion; otherwise it uses the narrower native list from GetSupportFile. Unknown
        /// categories give an empty string.
        /// </summary>
        public static string GetSupportFilterFile(string category,bool DeviceSupportVideo)
        {
            SoftwareInfo si = SoftwareInfo.getInstence();
            string supportFile = "";
            bool sptVideo = false;
            bool sptAudio = false;
            // DeviceSupportVideo only changes the result for the all-media and podcast categories;
            // every other category ignores it.
            if (si.IsSupportConverter)
            {
                switch (category)
                {
                    case "SummaryShow": // files added from the summary page or into a playlist: all media
                    case "Category_AllMedia":
                        if (DeviceSupportVideo)
                        {
                            supportFile = "*.mp3;*.m4a;*.wma;*.wav;*.rm;*.mdi;"
                            + "*.mp4;*.m4v;*.mov;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        }
                        else
                        {
                            supportFile = "*.mp3;*.m4a;*.wma;*.wav;*.rm;*.mdi;";
                        }
                        break;
                    case "Category_Music":
                        supportFile = "*.mp3;*.m4a;*.wma;*.wav;*.rm;*.mdi;";
                        break;
                    case "Category_Movies":
                        supportFile = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;"; 
                        break;
                    case "Category_MusicVideo":
                        supportFile = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;"; 
                        break;
                    case "Category_PodCasts":
                        if (DeviceSupportVideo)
                        {
                            supportFile = "*.mp3;*.m4a;*.rm;*.wma;*.wav;*mdi;*.m4v;*.wmv;*.mkv;*.flv;";
                        }
                        else
                        {
                            supportFile = "*.mp3;*.m4a;*.wma;*.wav;*.rm;*mdi;";
                        }
                        break;
                    case "Category_Ringtone":
                        supportFile = "*.mp3;*.m4a;*.m4r;*.wma;*.wav;*.rm;*.mdi;";
                        break;
                    case "Category_TVShow":
                        supportFile = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        break;
                    case "Category_Audiobook":
                        supportFile = "*.mp3;*.m4a;*.m4b;*.m4r;*.wma;*.wav;*.rm;*mdi;";
                        break;
                    case "Category_iTunesU":
                        supportFile = "*.mp3;*.m4a;*.m4r;*.wma;*.wav;*mdi;*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        break;
                    case "Category_iBooks":
                        supportFile = "*.epub;*pdf;";
                        break;
                    case "Category_Applications":
                        supportFile = "*.ipa;*.pxl;";
                        break;
                    case "Category_VoiceMemos":
                        supportFile = "*.m4a;";
                        break;
                    default:
                        supportFile = "";
                        break;
                }
            }
            else
            {
                // The audio and video flags from GetSupportFile are not used here; only the
                // pattern string is returned.
                supportFile = GetSupportFile(category, out sptVideo, out sptAudio,DeviceSupportVideo);
            }
            return supportFile;
        }
        /// <summary>
        /// Same category lookup as the converter list, but limited to formats used without
        /// conversion. It also reports through SupportVideo and SupportAudio whether the category
        /// takes video or audio files. Every case, including default, assigns both out flags. An
        /// unknown category gives "", false, false.
        /// </summary>
        public static string GetSupportFile(string category, out bool SupportVideo, out bool SupportAudio, bool DeviceSupportVideo)
        {
            string supportFile = "";
            switch (category)
            {
                case "SummaryShow": // files added from the summary page or into a playlist: all media
                case "Category_AllMedia":
                    if (DeviceSupportVideo)
                    {
                        supportFile = "*.mp3;*.m4a;*.m4b;*.m4r;*.mp4;*.m4v;*.mov;";
                        SupportVideo = true;
                        SupportAudio = true;
                    }
                    else
                    {
                        supportFile = "*.mp3;*.m4a;*.m4b;";
                        SupportVideo = false;
                        SupportAudio = true;
                    }
                    break;

                case "Category_Music":
                    supportFile = "*.mp3;*.m4a;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_Movies":
                    supportFile = "*.mp4;*.m4v;";
                    SupportVideo = true;
                    SupportAudio = false;
                    break;
                case "Category_MusicVideo":
                    supportFile = "*.mp4;*.m4v;";
                    SupportVideo = true;
                    SupportAudio = false;
                    break;
                case "Category_PodCasts":
                    if (DeviceSupportVideo)
                    {
                        supportFile = "*.mp3;*.m4a;*.m4v;";
                        SupportVideo = true;
                        SupportAudio = true;
                    }
                    else
                    {
                        supportFile = "*.mp3;";
                        SupportVideo = false;
                        SupportAudio = true;
                    }
                    break;
                case "Category_Ringtone":
                    supportFile = "*.m4r;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_TVShow":
                    supportFile = "*.mp4;*.m4v;";
                    SupportVideo = true;
                    SupportAudio = false;
                    break;
                case "Category_Audiobook":
                    supportFile = "*.mp3;*.m4b;*.m4a;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_iTunesU":
                    supportFile = "*.mp3;*.m4v;*.mp4;";
                    SupportVideo = true;
                    SupportAudio = true;
                    break;
                case "Category_iBooks":
                    supportFile = "*.epub;*pdf;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                case "Category_Applications":
                    supportFile = "*.ipa;*.pxl;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                case "Category_VoiceMemos":
                    supportFile = "*.m4a;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                default:
                    supportFile = "";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
            }
            return supportFile;
        }

        /// <summary>
        /// Alias that returns the per-program application-data folder, which GetAPPDATAPath creates
        /// when it is missing.
        /// </summary>
        public static string GetAppDateFolderPath()
        {
            return GetAPPDATAPath();
        }

        /// <summary>
        /// Returns the config folder and makes sure it exists before the caller writes into it.
        /// </summary>
        public static string GetRegisterFolderPath()
        {
            string path = GetRegisterIniFolderPath();

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Builds a fixed config subfolder under the per-program application-data folder and
        /// creates it when missing. If no application-data path can be found, the result is an
        /// empty string and nothing is created.
        /// </summary>
        public static string GetRegisterIniFolderPath()
        {
            string strTop = GetAPPDATAPath();
            string folder = "";
            if (!string.IsNullOrEmpty(strTop))
            {
                folder = Path.Combine(strTop, "RaldavoConfig");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            return folder;
        }

        /// <summary>
        /// Values that GetSystemVersion can report. Windows7_64bit is never produced by
        /// GetSystemVersion.
        /// </summary>
        public enum SystemOSEnum
        {
            Unknown,
            WinXP,
            WinVista,
            Win7,
            Win2000,
            Win2003,
            WinNT351,
            WinNT40,
            Win95,
            Win98_2,
            Win98,
            WinMe,
            /// <summary>
            /// 64位Windows 7
            /// </summary>
            Windows7_64bit
        }


        /// <summary>
        /// Maps Environment.OSVersion to SystemOSEnum using the platform ID and then the major and
        /// minor version numbers. Any NT version not listed here, such as major 6 with minor 2 or
        /// higher, or major 10, gives Unknown.
        /// </summary>
        public static SystemOSEnum GetSystemVersion()
        {
            OperatingSystem osInfo = System.Environment.OSVersion;
            System.Version osVersion = osInfo.Version;
            SystemOSEnum sysType = SystemOSEnum.Unknown;

            switch (osInfo.Platform)
            {
                // NT family cases: 5.1 is XP, 6.0 is Vista, 6.1 is Win7, 5.0 is Win2000, 5.2 is
                // Win2003, any 4.x is NT 4.0 and any 3.x is NT 3.51.
                case PlatformID.Win32NT:
                    if (osVersion.Major == 5 && osVersion.Minor == 1)
                    {
                        sysType = SystemOSEnum.WinXP;
                    }
                    else if (osVersion.Major == 6 && osVersion.Minor == 0)
                    {
                        sysType = SystemOSEnum.WinVista;
                    }
                    else if (osVersion.Major == 6 && osVersion.Minor == 1)
                    {
                        sysType = SystemOSEnum.Win7;
                    }
                    else if (osVersion.Major == 5 && osVersion.Minor == 0)
                    {
                        sysType = SystemOSEnum.Win2000;
                    }
                    else if (osVersion.Major == 5 && osVersion.Minor == 2)
                    {
                        sysType = SystemOSEnum.Win2003;
                    }
                    else if (osVersion.Major == 4)
                    {
                        sysType = SystemOSEnum.WinNT40;
                    }
                    else if (osVersion.Major == 3)
                    {
                        sysType = SystemOSEnum.WinNT351;
                    }
                    else
                    {
                        sysType = SystemOSEnum.Unknown;
                    }
                    break;

                case PlatformID.Win32Windows:
                    // The 9x family is told apart only by the minor version: 0 is Win95, and 10 is
                    // split further by comparing the revision text.
                    if (osVersion.Minor == 0)
                    {
                        sysType = SystemOSEnum.Win95;
                    }
                    else if (osVersion.Minor == 10)
                    {
                        //windows 98.windows 98 se没有更多的系统信息 
                        if (osInfo.Version.Revision.ToString() == "2222A ")
                        {
                            sysType = SystemOSEnum.Win98_2;
                        }
                        else
                        {
                            sysType = SystemOSEnum.Win98;
                        }
                    }
                    else if (osVersion.Minor == 10)
                    {
                        sysType = SystemOSEnum.WinMe;
                    }
                    else
                    {
                        sysType = SystemOSEnum.Unknown;
                    }
                    break;
                default:
                    sysType = SystemOSEnum.Unknown;
                    break;

            }
            return sysType;

        }

        /// <summary>
        /// Returns a Backup folder under the per-program application-data folder, creating it when
        /// missing. The result is empty when no base folder can be found.
        /// </summary>
        public static string GetAppDataTempPath()
        {
            string strTop = GetAPPDATAPath();
            if (!string.IsNullOrEmpty(strTop))
            {
                strTop = Path.Combine(strTop, "Backup");
                if (!Directory.Exists(strTop))
                {
                    Directory.CreateDirectory(strTop);
                }
            }

            return strTop;
        }

        /// <summary>
        /// Reports whether the media application is installed. It first checks the executable path
        /// in a registered-apps key under HKEY_LOCAL_MACHINE, then falls back to the program folder
        /// from the shell open command. The outcome is logged on every call.
        /// </summary>
        public static bool CheckiTunesInstall()
        {
            bool Result = false;
            LogMessager.WriteInfo("CheckiTunesInstall start");

            // The "path" value is read only when the key and its "name" value both exist;
            // otherwise iTunePath stays null and the fallback runs.
            Register itunes = new Register(@"SOFTWARE\Apple Computer, Inc.\iPod\RegisteredApps\4", RegDomain.LocalMachine);
            string iTunePath = null;

            if (itunes.IsSubKeyExist()
                && itunes.IsRegeditKeyExist("name"))
            {
                string name = (string)itunes.ReadRegeditKey("name");
                iTunePath = (string)itunes.ReadRegeditKey("path");
            }
            // A registry entry alone is not enough: the file it points to must exist for the first
            // check to succeed.
            if (!string.IsNullOrEmpty(iTunePath)
                &&File.Exists(iTunePath))
            {
                Result = true;
            }
            else
            {
                LogMessager.WriteInfo("Get iTunes failed bu normal and tring to get iTunes by iTunesFolderPath method.");
                // Fallback: the folder from the open-command registration must contain the
                // executable.
                iTunePath = iTunesFolderPath(FolderType.ProgramFolder);
                if(!string.IsNullOrEmpty(iTunePath)
                   && File.Exists(Path.Combine(iTunePath, "iTunes.exe")))
                {
                    Result = true;
                }
            }

            LogMessager.WriteInfo(string.Format("CheckiTunesInstall end Result:{0}",Result));
            return Result;
        }

        //判断iTunesMobileDevice.dll监听服务是否安装且启动
        public static bool? CheckiTunesService()
        {
            // Three-state result: true when the service exists and is running, false when it
            // exists but is stopped, null when the service is not found or the device DLL is not
            // next to its binary.
            bool? Result = null;
            string serviceName = "Apple Mobile Device";
            bool serviceExsit, serviceRunning;
            string PathName = GetServiceDetail(serviceName, out serviceExsit, out serviceRunning);
            // The DLL is looked for in the directory of the service binary. For example, a
            // PathName of C:\Svc\bin\svc.exe gives C:\Svc\bin plus the DLL file name. An empty
            // PathName leaves dllPath empty, and File.Exists returns false for it.
            string dllPath = string.IsNullOrEmpty(PathName) ? "" : Path.Combine(Path.GetDirectoryName(PathName), "iTunesMobileDevice.dll");
            if (File.Exists(dllPath))
            {
                if (serviceExsit && serviceRunning == true)
                {
                    Result = true;
                }
                else if (serviceExsit && serviceRunning == false)
                {
                    Result = false;
                }
                else
                {
                    Result = null;
                }
            }
            else
            {
                Result = null;
            }
            return Result;
        }

        /// <summary>
        /// Looks up a Windows service by display name through WMI. It returns the executable path
        /// with surrounding quotes removed and sets ServiceExsit and RunStatus. On any failure it
        /// returns an empty string and both flags stay false.
        /// </summary>
        public static string GetServiceDetail(string ServiceName, out bool ServiceExsit, out bool RunStatus)
        {
            string pathName = "";
            // Escapes backslashes and single quotes so the name fits inside the single-quoted WQL
            // string literal. A null name becomes an empty match.
            string safeServiceName = (ServiceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string queryStr = string.Format(@"Select StartName,Name,Description,PathName,StartMode,Started from Win32_Service where DisplayName='{0}'", safeServiceName);
            ManagementObjectSearcher searcher;
            try
            {
                searcher = new ManagementObjectSearcher(queryStr);
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),LogMessager.LogMessageType.Error);
                // If the searcher cannot be built, the null searcher skips the query, so the
                // method returns "" with both flags false.
                searcher = null;
            }
            LogMessager.WriteInfo("ManagementObjectSearcher instantiation success!");
            string serviceName = "";
            // Both out parameters are assigned before any early return, which C# requires for out
            // parameters.
            ServiceExsit = false;
            RunStatus = false;
            if (searcher != null)
            {
                ManagementObjectCollection searchCols=null;
                try
                {
                    searchCols = searcher.Get();
                }
                catch(Exception ex)
                {
                    LogMessager.WriteDebug(string.Format("call searcher.Get() exception, resion is {0}", ex.Message));
                    // Returns early with the flags already false when the WMI query fails to run.
                    return pathName;
                }
                

                LogMessager.WriteInfo("Searcher Get - ManagementObjectCollection Count:" + searchCols.Count);

                if (searchCols != null && searchCols.Count > 0)
                {
                    // Walks the matches until the first one with a non-empty PathName. That entry
                    // sets the flags and ends the loop through one of the breaks. Entries with an
                    // empty path are logged and skipped.
                    foreach (ManagementObject searchObject in searchCols)
                    {
                        LogMessager.WriteInfo("Is to traverse the collection-searchObject");
                        try
                        {
                            if (searchObject["Name"] != null)
                            {
                                serviceName = searchObject["Name"].ToString();
                            }
                            else { serviceName = ""; }
                        }
                        catch
                        {
                            serviceName = "";
                        }
                        LogMessager.WriteInfo("ManagementObject Name:" + serviceName);

                        try
                        {
                            if (searchObject["PathName"] != null)
                            {
                                pathName = searchObject["PathName"].ToString();
                            }
                            else { pathName = ""; }
                        }
                        catch
                        {
                            pathName = "";
                        }
                        LogMessager.WriteInfo("ManagementObject PathName:" + pathName);

                        if (!string.IsNullOrEmpty(pathName))
                        {
                            ServiceExsit = true;
                            // Only one leading and one trailing quote are removed. For example,
                            // "\"C:\Dir\svc.exe\"" becomes C:\Dir\svc.exe. Arguments after a
                            // quoted path leave the closing quote in the middle.
                            if (pathName.StartsWith("\""))
                            {
                                pathName = pathName.Remove(0, 1);
                            }
                            if (pathName.EndsWith("\""))
                            {
                                pathName = pathName.Remove(pathName.LastIndexOf("\""), 1);
                            }
                            LogMessager.WriteInfo("New PathName:" + pathName);
                            if (searchObject["Started"] != null)
                            {
                                try
                                {
                                    // Started is converted to bool. A null Started means not
                                    // running, and a failed conversion is logged with RunStatus
                                    // left false.
                                    RunStatus = Convert.ToBoolean(searchObject["Started"]);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),LogMessager.LogMessageType.Error);
                                    break;
                                }
                            }
                            else
                            {
                                RunStatus = false;
                                break;
                            }
                        }
                    }
                }
            }
            return pathName;
        }

        //检查iTunes是否支持iOS
        public static bool CheckIOS5iTunesSupport()
        {
            // Reads the file version of the DLL in the program folder from the open-command
            // lookup. It returns false when that folder or the DLL is missing.
            string itunesPath = iTunesFolderPath(FolderType.ProgramFolder);
            FileVersionInfo iTunesversion = null;
            if (!String.IsNullOrEmpty(itunesPath) && Directory.Exists(itunesPath))
            {
                string itunesDllFile = "";
                itunesDllFile = Path.Combine(itunesPath, "iTunes.dll");
                if (!String.IsNullOrEmpty(itunesDllFile) && File.Exists(itunesDllFile))
                {
                    iTunesversion = FileVersionInfo.GetVersionInfo(itunesDllFile);
                }
            }

            if (iTunesversion == null)
            {
                return false;
            }
            // new Version throws when FileVersion is not dotted numeric text, so such a file makes
            // this method throw instead of returning false.
            var ver = new System.Version(iTunesversion.FileVersion);
            return (ver > new Version("10.5.0.1"));
        }

        /// <summary>
        /// Reads one key from a Windows INI file through GetPrivateProfileString. It returns an
        /// empty string when the file does not exist. keyStr must not be null, because Equals is
        /// called on it.
        /// </summary>
        public static string GetIniValue(string filePath, string Section, string keyStr)
        {
            string result = "";
            if (File.Exists(filePath))
            {
                StringBuilder temp = null;
                int size = 0;
                // The key named after RegKeyEnum.SoftData gets a 1000-character buffer and every
                // other key gets 250. The API cuts longer values to fit the buffer.
                if (keyStr.Equals(RegKeyEnum.SoftData.ToString()))
                {
                    size = 1000;
                }
                else
                {
                    size = 250;
                }
                temp = new StringBuilder(size);

                // A null default makes a missing section or key come back as an empty buffer, so
                // the result is "".
                Win32API.GetPrivateProfileString(Section, keyStr, null, temp, size, filePath);
                result = temp.ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns true when the Subject of the certificate that signed filePath contains
        /// SignerName as an ordinal, case-sensitive substring. An unsigned or unreadable file
        /// throws inside the try, the error is logged, and the result is false.
        /// </summary>
        public static bool GetNameOfSigner(string filePath,string SignerName)
        {
            bool result = false;
            try
            {
                X509Certificate cert = X509Certificate.CreateFromSignedFile(filePath);
                string certContent = cert.Subject;
                LogMessager.WriteInfo(string.Format("GetNameOfSigner. certContent: {0} SignerName: {1}", certContent, SignerName));
                // Substring test on the whole Subject text. For example, "CN=Foo Ltd, O=Foo Ltd"
                // contains "Foo", so it returns true.
                if(certContent.Contains(SignerName))
                {
                    LogMessager.WriteInfo("certContent.Contains(SignerName) true");
                    result = true;
                }
                else
                {
                    LogMessager.WriteInfo("certContent.Contains(SignerName) false");
                    result = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),LogMessager.LogMessageType.Error);
            }

            return result;
        }

        /// <summary> 
        /// 获取数字签名有效数据 
        /// </summary> 
        /// <param name="filePath">需要获取数字签名的文件全路径</param> 
        /// <returns>数字签名信息</returns> 
        private static Dictionary<string, string> GetDigitalSignature(string filePath)
        {
            // Stays null when the file does not exist. An unsigned file makes CreateFromSignedFile
            // throw, and nothing here catches it.
            Dictionary<string, string> result = null;
            if (File.Exists(filePath))
            {
                result = new Dictionary<string, string>();
                X509Certificate cert = X509Certificate.CreateFromSignedFile(filePath);
                string certContent = cert.Subject;
                // Splits the Subject into attribute=value parts at every comma. The pieces keep
                // their leading spaces, so for "CN=A, O=B" the keys are "CN" and " O".
                string[] certKeyValues = certContent.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string[] certKeyValue = null;

                foreach (string s in certKeyValues)
                {
                    // The limit of 2 splits only at the first '=', so a value that itself contains
                    // '=' stays whole. Parts without '=' are skipped.
                    certKeyValue = s.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (certKeyValue.Length == 2)
                    {
                        // Dictionary.Add throws ArgumentException if the Subject repeats an
                        // attribute name, such as two OU entries.
                        result.Add(certKeyValue[0], certKeyValue[1]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the paths of two device-support DLLs and the program folder's main DLL. It tries a
        /// registry value first, then the Common Files folder, then the application's own
        /// directory. All three outputs start as "", and iTunesDllPath stays "" unless the program
        /// folder resolves.
        /// </summary>
        public static void GetDigitalSignatureDllPath(out string iTunesMobileDeviceDllPath, out string AirTrafficHostDllPath, out string iTunesDllPath)
        {
            LogMessager.WriteInfo(string.Format("GetDigitalSignatureDllPath start"));

            iTunesMobileDeviceDllPath = "";
            AirTrafficHostDllPath = "";
            iTunesDllPath = "";

            // The registry value read below may hold either the folder that contains the DLLs or
            // the full path of the device DLL itself.
            Register dllReg = new Register(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", RegDomain.LocalMachine);
            Register airReg = new Register(@"SOFTWARE\Apple Inc.\Apple Application Support", RegDomain.LocalMachine);

            bool isGetDllpath = false;
            if (dllReg.IsSubKeyExist())
            {
                LogMessager.WriteInfo(string.Format("dllReg.IsSubKeyExist() true"));
                //获取注册表中dll位置
                string dllFolder = "";
                if (dllReg.IsRegeditKeyExist("iTunesMobileDeviceDLL"))
                {
                    LogMessager.WriteInfo(string.Format("dllReg.IsRegeditKeyExist(iTunesMobileDeviceDLL) true"));
                    dllFolder = (string)dllReg.ReadRegeditKey("iTunesMobileDeviceDLL");
                }
                LogMessager.WriteInfo(string.Format("dllFolder {0}", dllFolder));
                if (!string.IsNullOrEmpty(dllFolder))
                {
                    // Folder case: both DLL paths are built inside it without checking that the
                    // files exist.
                    if (Directory.Exists(dllFolder))
                    {
                        LogMessager.WriteInfo(string.Format("Directory.Exists(dllFolder) true"));
                        iTunesMobileDeviceDllPath = Path.Combine(dllFolder, "iTunesMobileDevice.dll");
                        AirTrafficHostDllPath = Path.Combine(dllFolder, "AirTrafficHost.dll");
                        isGetDllpath = true;
                    }
                    else if (File.Exists(dllFolder))
                    {
                        LogMessager.WriteInfo(string.Format("File.Exists(dllFolder) true"));
                        // File case: the value must end with the device DLL's file name. The
                        // companion DLL is taken from the same folder. For example, D:\Lib\<name>
                        // gives D:\Lib as the folder, via the cut at the last backslash.
                        if (dllFolder.EndsWith("iTunesMobileDevice.dll"))
                        {
                            LogMessager.WriteInfo(string.Format("dllFolder.EndsWith(iTunesMobileDevice.dll) true"));
                            iTunesMobileDeviceDllPath = dllFolder;
                            AirTrafficHostDllPath = Path.Combine(dllFolder.Remove(dllFolder.LastIndexOf("\\")), "AirTrafficHost.dll");
                            isGetDllpath = true;
                        }
                        else
                        {
                            isGetDllpath = false;
                        }
                    }
                    else
                    {
                        isGetDllpath = false;
                    }
                }
            }
            // Fallback when the registry gave nothing usable: a fixed subfolder under Common
            // Files.
            if (isGetDllpath==false)
            {
                LogMessager.WriteInfo(string.Format("isGetDllpath false"));
                string pFiles = null;
                if (Win32API.Is64Bit())
                {
                    // On 64-bit Windows the x86 Common Files folder is used. The literal path is
                    // used only when the environment variable is not set.
                    pFiles = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                    if (pFiles == null)
                    {
                        pFiles = @"C:\Program Files (x86)\Common Files";
                    }
                }
                else
                {
                    pFiles = Environment.GetEnvironmentVariable(@"CommonProgramFiles");
                    if (pFiles == null)
                    {
                        pFiles = @"C:\Program Files\Common Files";
                    }
                }
                iTunesMobileDeviceDllPath = Path.Combine(pFiles, @"Apple\Mobile Device Support\bin\iTunesMobileDevice.dll");
                AirTrafficHostDllPath = Path.Combine(pFiles, @"Apple\Mobile Device Support\bin\AirTrafficHost.dll");

                if (File.Exists(iTunesMobileDeviceDllPath))
                {
                    isGetDllpath = true;
                }
                if (!isGetDllpath)
                {
                    // When the device DLL is not under Common Files either, the application's base
                    // directory is used for it. The companion DLL path still points under Common
                    // Files.
                    iTunesMobileDeviceDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");
                    AirTrafficHostDllPath = Path.Combine(pFiles, @"Apple\Mobile Device Support\bin\AirTrafficHost.dll");
                }
            }

            // The main DLL path comes from the open-command program folder and is set only when
            // that folder exists. The file itself is not checked.
            string item = iTunesFolderPath(FolderType.ProgramFolder);
            if (!string.IsNullOrEmpty(item) && Directory.Exists(item))
            {
                iTunesDllPath = Path.Combine(item, "iTunes.dll");
            }
        }


        /// <summary>
        /// Builds the per-program data folder and creates it. The base is the roaming
        /// ApplicationData folder; if that is empty, the Explorer shell-folders "AppData" registry
        /// value is used; if that is empty too, Documents\AppData is used and created. A fixed
        /// vendor folder and a program-name folder are then added. The result is empty only when
        /// all three sources fail.
        /// </summary>
        public static string GetAPPDATAPath()
        {
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(@"SHGetSpecialFolderPath Error," + ex.Message);
                path = "";
            }

            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    // A missing "AppData" value makes ToString throw inside this try. The error is
                    // logged and the path stays empty, so the next fallback runs.
                    Register dllReg = new Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\", RegDomain.CurrentUser);
                    if (dllReg.IsSubKeyExist())
                    {
                        object regvalue = dllReg.ReadRegeditKey("AppData");
                        path = regvalue.ToString();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(@"Register FolderPath Error," + ex.Message);
                    path = "";
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(folder))
                {
                    // Last fallback: an AppData folder under the user's Documents, created on
                    // demand.
                    folder = Path.Combine(folder, "AppData");
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    path = folder;
                }
            }

            if (!string.IsNullOrEmpty(path))
            {
                // The subfolders are added only when a base was found, so an empty result never
                // turns into a relative path.
                path = Path.Combine(path, "Raldavo");
                string projectname = "";
                try
                {
                    if (AppDomain.CurrentDomain != null && !String.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
                    {
                        // The program name is the AppDomain friendly name up to its first dot. For
                        // example, "Tool.exe" gives "Tool".
                        string[] temp = AppDomain.CurrentDomain.FriendlyName.Split('.');
                        if (temp != null && temp.Length > 0)
                        {
                            projectname = temp[0];
                        }
                        else
                        {
                            projectname = Assembly.GetExecutingAssembly().ManifestModule.Name;
                            
                            if (!String.IsNullOrEmpty(projectname))
                            {
                                projectname = projectname.Replace(@".", "").Replace("exe", "").Replace("EXE", "");
                            }
                        }
                    }
                    else
                    {
                        projectname = Assembly.GetExecutingAssembly().ManifestModule.Name;
                        if (!String.IsNullOrEmpty(projectname))
                        {
                            projectname = projectname.Replace(@".", "").Replace("exe", "");
                        }
                    }
                }
                catch (Exception)
                {
                    // If reading the name throws, a timestamp such as 20240101120000 is used as
                    // the folder name, so each such run gets a new folder.
                    projectname = DateTime.Now.ToString("yyyyMMddHHmmss");
                }

                // Normalised before use, so the plain and "_pro" variants of a name share one
                // folder.
                projectname = MacthProjectName(projectname);
                path = Path.Combine(path, projectname);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            return path;
        }
        
        /// <summary>
        /// Compares the trimmed, lowercased name with fixed names, and their "_pro" forms, and
        /// returns one fixed spelling for each pair. Any other input is returned unchanged, without
        /// trimming. For example, " PhoneTrans_PRO " becomes "PhoneTrans".
        /// </summary>
        private static string MacthProjectName(string proName)
        {
            string lowPro = proName.Trim().ToLower();
            switch (lowPro)
            {
                case "phonetrans":
                case "phonetrans_pro":
                    lowPro = "PhoneTrans";
                    break;
                case "podtrans":
                case "podtrans_pro":
                    lowPro = "PodTrans";
                    break;
                default:
                    lowPro = proName;
                    break;
            }
            return lowPro;
        }

        /// <summary>
        /// Lists the user names of the normal local accounts through NetUserEnum at level 0. It
        /// returns an empty list when no entries are read.
        /// </summary>
        public static List<string> GetAllUsersOfSystem()
        {
            List<string> psUsers = new List<string>();
            int EntriesRead, TotalEntries, ResumeHandle;
            IntPtr BufPtr;
            // A preferred maximum length of -1 asks the API to return all entries in one buffer,
            // so no resume loop is needed. The API's return code is not checked.
            Win32API.NetUserEnum(null, 0, Win32API.FILTER_NORMAL_ACCOUNT, out BufPtr, -1, out EntriesRead, out TotalEntries,out ResumeHandle);
            
            if (EntriesRead > 0)
            {
                Win32API.USER_INFO_0[] DSUsrInfo = new Win32API.USER_INFO_0[EntriesRead];
                IntPtr iter = BufPtr;
                for (int i = 0; i < EntriesRead; i++)
                {
                    DSUsrInfo[i] = (Win32API.USER_INFO_0)System.Runtime.InteropServices.Marshal.PtrToStructure(iter, typeof(Win32API.USER_INFO_0));
                    // Moves the pointer by the marshalled size of USER_INFO_0 to reach the next
                    // structure in the returned array. ToInt64 keeps the arithmetic correct on
                    // 64-bit processes.
                    iter = new IntPtr(iter.ToInt64() + System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32API.USER_INFO_0)));
                    psUsers.Add(DSUsrInfo[i].UserName);
                }
                // The buffer that NetUserEnum allocated is released after all entries have been
                // copied into managed strings.
                Win32API.NetApiBufferFree(BufPtr);
            }

            return psUsers;
        }

        /// <summary>
        /// Gets the current user name through GetUserName into a 256-byte buffer. The buffer is
        /// decoded as ASCII with the trailing NULs trimmed, so non-ASCII characters come back as
        /// '?'. This gives the bare account name.
        /// </summary>
        public static string GetCurrentUserOfSystemByAPI()
        {
            byte[] buf = new byte[256];
            int[] i = { 256 };
            Win32API.GetUserName(buf, i);
            return System.Text.Encoding.ASCII.GetString(buf).Trim(new char[] { '\0' });
        }

        //获取本机用户
        public static string GetCurrentUserOfSystem()
        {
            return System.Security.Principal.WindowsIdentity.GetCurrent().Name;
        }
    }

}
