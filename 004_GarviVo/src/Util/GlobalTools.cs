/*
 * Host facts the library and the UI ask for: the installed iTunes version, a file's version and
 * the program's temp folder under the user's application data.
 */
using System.Diagnostics;
using System.IO;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;

namespace GarviVo.Util
{
    public static class GlobalTools
    {
        /// <summary>Version of the installed iTunes; empty when none is found.</summary>
        public static string GetiTunesVersion()
        {
            return SoftwareInfo.getInstence().SystemiTunesVersion;
        }

        public static string GetFileVersion(string path)
        {
            return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion : "";
        }

        /// <summary>The TempFiles folder under the application data folder, created when missing.</summary>
        public static string GetAppDataTempPath()
        {
            string path = Path.Combine(CommonTools.GetAPPDATAPath(), "TempFiles");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
