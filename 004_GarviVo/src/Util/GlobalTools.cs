/*
 * Host facts the library and the UI ask for: the installed iTunes version, a file's version and
 * the program's temp folder under the user's application data. The code-signature offset is kept
 * in a hidden resource that this project neither holds nor reads, so GetCigOffset gives 0 and no
 * iTunes.dll copy is made for it.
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

        public static int GetCigOffset()
        {
            return 0;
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
