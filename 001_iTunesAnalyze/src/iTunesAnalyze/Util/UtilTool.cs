/*
 * Finds where the desktop player keeps its library file and media folder, and checks or kills
 * running processes by name. Each locator tries several sources in a fixed order: the player's
 * preferences file, then the shell's My Music folder or its registry value, then the user
 * profile's Music folder. Each failed step is logged and the next one is tried. The locators
 * return a path even when every step fails, so existence checks are left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace iTunesAnalyze.Util
{
    public static class UtilTool
    {
        /// <summary>
        /// Takes milliseconds and formats them as [hh:]mm:ss, leaving out the hour part when it is
        /// zero. For example, 3,725,000 gives 01:02:05, 45,000 gives 00:45, 3,600,000 gives
        /// 01:00:00, and anything under one second gives an empty string.
        /// </summary>
        public static string GetTimeString(long seconds)
        {
            // Integer division drops any leftover milliseconds before the split into hours,
            // minutes and seconds.
            seconds = seconds / 1000;
            int minute = (int)(seconds / 60);
            int hour = minute / 60;
            minute = minute - hour * 60;
            seconds = seconds - minute * 60 - hour * 3600;
            string result = "";
            if (hour != 0)
            {
                // The colon in this custom numeric format is a literal, so hour 1 becomes "01:".
                result += hour.ToString("00:");
            }
            if (minute != 0)
            {
                result += minute.ToString("00:");
            }
            // A zero minute still writes "00:", so the seconds always follow a minutes field.
            if (minute == 0)
            {
                result += "00:";
            }

            result += seconds.ToString("00");

            if (result == "00:00")
            {
                result = "";
            }

            return result;
        }

        /// <summary>
        /// Uses the shell's My Music folder. Only when that is empty does it fall back to the My
        /// Music value under the current user's Shell Folders registry key; any registry failure,
        /// including a missing key, yields an empty string.
        /// </summary>
        public static string ReadiTunesMuiscFolder()
        {
            string musicFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);

            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} from Environment.SpecialFolder.MyMusic", musicFolder));
            if (string.IsNullOrEmpty(musicFolder))
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("Get music folder failed by Environment.SpecialFolder.MyMusic.");
                try
                {
                    RegistryKey bKey = OpenRegistryPath(Registry.CurrentUser, @"\software\microsoft\windows\currentversion\explorer\shell folders");
                    musicFolder = bKey.GetValue("My Music").ToString();
                }
                catch
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug("Get music folder failed by Registry.");
                    musicFolder = "";
                }
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} from Registry", musicFolder));

            }
            return musicFolder;
        }

        /// <summary>
        /// Tries, in order, the location named in the player's preferences, My Music\iTunes, then
        /// UserProfile\Music\iTunes, and the first file that exists wins. When none exists it logs
        /// the system's user names and still returns the last candidate.
        /// </summary>
        public static String GetiTunesLibraryItlFilePath()
        {
            String itlFilePath = "";
            itlFilePath = LastGetiTunesLibraryItlFilePath();
            // LastGetiTunesLibraryItlFilePath returns a fixed default when the preferences give
            // nothing, so this File.Exists check decides whether to fall through.
            if (string.IsNullOrEmpty(itlFilePath) || !File.Exists(itlFilePath))
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("Failed to get iTunesLibrary.itl!");
            }
            else
            {
                return itlFilePath;
            }

            string musicFolder = ReadiTunesMuiscFolder();
            if (!string.IsNullOrEmpty(musicFolder))
            {
                itlFilePath = Path.Combine(ReadiTunesMuiscFolder(), @"iTunes\iTunes Library.itl");
            }
            if (!File.Exists(itlFilePath))
            {
                string userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                itlFilePath = Path.Combine(userProfile, "Music\\iTunes\\iTunes Library.itl");
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} from Environment.SpecialFolder.UserProfile", userProfile));
                if (!File.Exists(itlFilePath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug("Get iTunes Library.itl folder failed by Environment.SpecialFolder.UserProfile.");
                    // The user names are gathered and joined with commas only for the log line
                    // below.
                    List<string> users = ToolsHelper.Tool.CommonTools.GetAllUsersOfSystem();
                    string userString = "";
                    if (users != null && users.Count > 0)
                    {
                        foreach (string user in users)
                        {
                            if (string.IsNullOrEmpty(userString))
                            {
                                userString += user;
                            }
                            else
                            {
                                userString = userString + "," + user;
                            }
                        }
                    }

                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("System contant user is {0}, Current users iss {1}", userString, ToolsHelper.Tool.CommonTools.GetCurrentUserOfSystemByAPI()));
                }

            }

            return itlFilePath;
        }

        /// <summary>
        /// Reads iTunesPrefs.xml in the Apple Computer folder and takes the "iTunes Library
        /// Location:1" entry under "User Preferences". It decodes those bytes as UTF-16
        /// little-endian text. When that text names an existing directory, it returns that
        /// directory plus the library file name.
        /// </summary>
        static string LastGetiTunesLibraryItlFilePath()
        {
            string itlLibraryPath = "";
            string userAppleConpaterPath = GetUserAppleComputerPath();
            if (!string.IsNullOrEmpty(userAppleConpaterPath))
            {
                string iTunesPrefsPath = Path.Combine(userAppleConpaterPath, @"iTunes\iTunesPrefs.xml");
                if (File.Exists(iTunesPrefsPath))
                {
                    object data = ToolsHelper.Plist.PListReadWrite.readPlist(iTunesPrefsPath);
                    if (data != null)
                    {
                        Dictionary<String, object> root = data as Dictionary<String, object>;
                        if (root.ContainsKey("User Preferences"))
                        {
                            Dictionary<String, object> preference = root["User Preferences"] as Dictionary<String, object>;
                            if (preference.ContainsKey("iTunes Library Location:1"))
                            {
                                byte[] bytes = (byte[])preference["iTunes Library Location:1"];
                                string path = Encoding.Unicode.GetString(bytes);
                                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                                {
                                    itlLibraryPath = Path.Combine(path, "iTunes Library.itl");
                                }
                            }
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(itlLibraryPath))
            {
                // Any step that finds nothing ends at this fixed drive-root default, which is only
                // a candidate for the caller to check.
                itlLibraryPath = "C:\\iTunes Library.itl";
            }
            return itlLibraryPath;
        }

        /// <summary>
        /// Finds the roaming application data folder from three sources in turn: the environment,
        /// then the machine-wide Shell Folders AppData registry value, then an AppData folder
        /// inside Documents. The result gets "Apple Computer" appended only when the base folder
        /// exists; otherwise an empty string is returned.
        /// </summary>
        static string GetUserAppleComputerPath()
        {
            string appDataPath = "";
            try
            {
                appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + e.Message);
                appDataPath = "";
            }
            if (string.IsNullOrEmpty(appDataPath))
            {
                try
                {
                    ToolsHelper.Tool.Register regedit = new ToolsHelper.Tool.Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\", ToolsHelper.Tool.RegDomain.LocalMachine);
                    if (regedit.IsSubKeyExist())
                    {
                        object _path = regedit.ReadRegeditKey("AppData");
                        appDataPath = _path.ToString();
                    }
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Register FolderPath Error," + e.Message);
                    appDataPath = "";
                }
            }

            if (string.IsNullOrEmpty(appDataPath))
            {
                string sfolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (Directory.Exists(sfolder))
                {
                    string wellPath = Path.Combine(sfolder, "AppData");
                    if (!Directory.Exists(wellPath))
                    {
                        // This last fallback creates a directory on disk as a side effect.
                        Directory.CreateDirectory(wellPath);
                    }
                    appDataPath = wellPath;
                }
            }
            if (!string.IsNullOrEmpty(appDataPath) && Directory.Exists(appDataPath))
            {
                appDataPath = Path.Combine(appDataPath, "Apple Computer");
            }
            else
            {
                appDataPath = "";
            }
            return appDataPath;

        }

        /// <summary>
        /// Same order as the library search, without the preferences step: My Music\iTunes\iTunes
        /// Media, then UserProfile\Music\iTunes\iTunes Media. The second candidate is returned even
        /// when it does not exist.
        /// </summary>
        public static string GetiTunesMediaFolder()
        {
            string mediaFolder = "";
            string musicFolder = ReadiTunesMuiscFolder();
            if (!string.IsNullOrEmpty(musicFolder))
            {
                mediaFolder = Path.Combine(ReadiTunesMuiscFolder(), @"iTunes\iTunes Media");
            }

            if (!Directory.Exists(mediaFolder))
            {
                string userProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                mediaFolder = Path.Combine(userProfile, "Music\\iTunes\\iTunes Media");
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} from Environment.SpecialFolder.UserProfile", userProfile));
                if (!Directory.Exists(mediaFolder))
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug("Get iTunes Media folder failed by Environment.SpecialFolder.UserProfile.");
                    List<string> users = ToolsHelper.Tool.CommonTools.GetAllUsersOfSystem();
                    string userString = "";
                    if (users != null && users.Count > 0)
                    {
                        foreach (string user in users)
                        {
                            if (string.IsNullOrEmpty(userString))
                            {
                                userString += user;
                            }
                            else
                            {
                                userString = userString + "," + user;
                            }
                        }
                    }

                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("System contant user is {0}, Current users iss {1}", userString, ToolsHelper.Tool.CommonTools.GetCurrentUserOfSystemByAPI()));
                }
            }
            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Last get iTunes Media folder  path is {0}", mediaFolder));
            return mediaFolder;
        }

        /// <summary>
        /// Returns the current user's Shell Folders key by walking the path below.
        /// </summary>
        public static RegistryKey ReadExplorerRegistryKey()
        {
            return OpenRegistryPath(Registry.CurrentUser, @"\software\microsoft\windows\currentversion\explorer\shell folders");
        }

        /// <summary>
        /// Expects a path that starts with a backslash. The first character is dropped and a
        /// trailing backslash is added so that every segment ends in a separator, then each segment
        /// is opened beneath the previous key. For \software\microsoft this opens software, then
        /// microsoft under it; a missing segment gives null, and any further step then throws.
        /// </summary>
        private static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            s = s.Remove(0, 1) + @"\";

            while (s.IndexOf(@"\") != -1)
            {
                root = root.OpenSubKey(s.Substring(0, s.IndexOf(@"\")));
                s = s.Remove(0, s.IndexOf(@"\") + 1);
            }
            return root;
        }

        /// <summary>
        /// Compares names case-insensitively against Process.ProcessName, which has no .exe
        /// extension, and kills every match, not just the first.
        /// </summary>
        public static void KillProc(string ProcesssName)
        {
            System.Diagnostics.Process[] p = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process pp in p)
            {
                try
                {
                    if (pp.ProcessName.ToString().ToLower() == ProcesssName.ToLower())
                    {
                        pp.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                    // a process that ends while the list is read has no name any more: it is not the one sought
                }
            }
        }
        /// <summary>
        /// True when at least one running process has the given name, compared case-insensitively
        /// and without an extension.
        /// </summary>
        public static bool ProcExsit(string ProcesssName)
        {
            bool hasExsit = false;
            IEnumerable<System.Diagnostics.Process> items = System.Diagnostics.Process.GetProcessesByName(ProcesssName).Where(p => p.ProcessName.ToString().ToLower() == ProcesssName.ToLower());
            if (items != null)
            {
                List<System.Diagnostics.Process> itemlist = items.ToList<System.Diagnostics.Process>();

                hasExsit = itemlist.Count() > 0;
            }
            return hasExsit;
        }

    }
}
