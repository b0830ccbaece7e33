/*
 * Drives the 7-Zip command-line program to extract nested archives and to pack a folder into an
 * archive of a chosen type. Both public methods first call WinProcessHelper.KillProc with "7z".
 * They then pass a built argument string to RunProcess, which launches the executable, waits for
 * it and reports exit code zero as success. DeCompress extracts layer by layer through a temporary
 * folder, and only the last layer goes to the target folder. Callers reach the class through
 * getInstence, which creates one shared object on its first call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ToolsHelper.Tool
{
    public class Com7zHelpers
    {
        /// <summary>
        /// Each Format_ value is a 7-Zip -t type switch, which CompressDirectory inserts into the
        /// command line as given.
        /// </summary>
        public const String Format_7Z = "-t7z";
        public const String Format_GZIP = "-tgzip";
        public const String Format_ZIP = "-tzip";
        public const String Format_BZIP2 = "-tbzip2 ";
        public const String Format_TAR = "-ttar";
        public const String Format_ISO = "-tiso";
        public const String Format_UDF = "-tudf";

        private static Com7zHelpers _instence;

        private Com7zHelpers() { }

        /// <summary>
        /// Returns the single shared instance and creates it on the first call; with the
        /// constructor private, this is the only way to get one.
        /// </summary>
        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
                return _instence;
            }
            return _instence;
        }
        /// <summary>
        /// 7z解压
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="tagDirPath">目标文件夹</param>
        /// <param name="time">解压次数</param>
        public bool DeCompress(string filePath, string tagDirPath, int time)
        {
            bool bl = false;

            // Intermediate layers go to a folder under the system temp path, named after the
            // archive minus its last extension, e.g. a.tar.gz gives %TEMP%\a.tar. Any leftover
            // copy is removed first so older files aren't taken for this run's output.
            string tempDecompresssPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filePath));

            WinProcessHelper.KillProc("7z");

            if (Directory.Exists(tempDecompresssPath))
            {
                Directory.Delete(tempDecompresssPath, true);
            }

            Directory.CreateDirectory(tempDecompresssPath);

            try
            {
            // time is the number of extraction passes. With time 2 and a.tar.gz, pass 0 extracts
            // into the temp folder and pass 1 extracts a.tar into tagDirPath. With time 0 or less
            // the loop never runs and false is returned.
            for (int j = 0; j < time; j++)
            {

                if (j != (time - 1))
                {
                    string arguments = string.Format(" x \"{0}\" -o\"{1}\" -r", filePath, tempDecompresssPath);
                    if (!RunProcess(arguments))
                    {
                        bl = false;
                        break;
                    }
                    // The next pass expects the inner archive to be named as the current file
                    // minus its last extension.
                    filePath = Path.Combine(tempDecompresssPath, Path.GetFileNameWithoutExtension(filePath));
                    Thread.Sleep(200);
                }
                else
                {
                    string arguments = string.Format(" x \"{0}\" -o\"{1}\" -r", filePath, tagDirPath);
                    if (!RunProcess(arguments))
                    {
                        bl = false;
                        break;
                    }

                    DirectoryInfo dirInfo = new DirectoryInfo(tagDirPath);
                    // Success means the target folder holds any file or subfolder, and this also
                    // counts entries that were there before the call.
                    if (dirInfo.GetFiles().Length + dirInfo.GetDirectories().Length == 0)
                    {
                        bl = false;
                    }
                    else
                    {
                        bl = true;
                    }

                    Thread.Sleep(100);

                }
            }

            }
            finally
            {
                // The temp folder is deleted whether extraction succeeded, failed or threw.
                Directory.Delete(tempDecompresssPath, true);
            }

            return bl;
        }
        /// <summary>
        /// 7z压缩文件夹到对应格式的文件(仅仅支持已有的支持的格式类型)
        /// </summary>
        /// <param name="strInDirectoryPath">输入文件夹</param>
        /// <param name="strOutFilePath">输出文件</param>
        /// <param name="format">压缩包格式</param>
        public bool CompressDirectory(string strInDirectoryPath, string strOutFilePath, string format)
        {
            bool blResult = false;

            WinProcessHelper.KillProc("7z");

            // The a command adds to the archive at strOutFilePath; format is the -t switch,
            // normally one of the Format_ constants, and -r recurses into subfolders.
            string arguments = string.Format(" a {0} \"{1}\" \"{2}\" -r", format, strOutFilePath, strInDirectoryPath);

            if (RunProcess(arguments))
            {
                // A zero exit code alone isn't taken as success; the archive file must also exist.
                if (File.Exists(strOutFilePath))
                {
                    blResult = true;
                }
                else
                {
                    blResult = false;
                }
            }
            else
            {
                blResult = false;
            }

            return blResult;
        }
        /// <summary>
        /// 执行压缩或者解压缩命令
        /// </summary>
        private bool RunProcess(string arguments)
        {
            bool flag = false;
            string command = "7z.exe";
            // A 7z.exe in the application's base folder is preferred over any on the search path.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, command);
            if (!File.Exists(path))
            {
                // no 7z.exe beside the program: the 7z found on PATH (Debian's p7zip-full)
                path = "7z";
            }

            ProcessStartInfo info = new ProcessStartInfo();

            info.FileName = path;
            info.Arguments = arguments;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            try
            {
                Process demoProcess = Process.Start(info);
                // Both redirected streams are read asynchronously so the child can't stall on a
                // full output pipe while WaitForExit blocks.
                demoProcess.BeginOutputReadLine();
                demoProcess.BeginErrorReadLine();
                demoProcess.WaitForExit();
                flag = demoProcess.ExitCode == 0;
                demoProcess.Close();
            }
            catch
            {
                // Any failure to start, such as no 7z executable being found, returns false
                // instead of throwing.
                flag = false;
            }

            return flag;
        }
    }
}
