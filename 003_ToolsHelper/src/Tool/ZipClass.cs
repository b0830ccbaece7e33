/*
 * Zip archives: MakeZipFile packs files (at the archive's root, an EPUB's mimetype first and stored)
 * and folders (under their own names), the UnMakeZip methods extract the whole archive, one entry or
 * one folder. The int results are 0 on success and -1 on failure; a null or empty password means none.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ionic.Zlib;
using ToolsHelper.SysLog;

namespace ToolsHelper
{
    public static class ZipClass
    {
        /// <summary>
        /// 获取文件夹下的所有文件和子文件夹
        /// </summary>
        public static string[] GetFiles(string folderPath)
        {
            return Directory.GetFiles(folderPath).Concat(Directory.GetDirectories(folderPath)).ToArray();
        }

        /// <summary>
        /// 压缩文件和文件夹
        /// </summary>
        /// <param name="filesPath">文件或文件夹路径</param>
        /// <param name="zipPath">压缩文件路径</param>
        /// <param name="level">压缩等级(0-9)</param>
        /// <param name="comment">注释</param>
        /// <param name="password">密码</param>
        public static void MakeZipFile(string[] filesPath, string zipPath, int level, string comment, string password)
        {
            using (ZipFile zip = new ZipFile(System.Text.Encoding.UTF8))
            {
                zip.CompressionLevel = (CompressionLevel)Math.Max(0, Math.Min(9, level));
                zip.Comment = comment;
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                // An EPUB's "mimetype" file must come first, stored, with no extra field, or readers
                // refuse the book; entries are written in the order they are added.
                foreach (string path in filesPath.OrderBy(p => Path.GetFileName(p) == "mimetype" && File.Exists(p) ? 0 : 1))
                {
                    if (Directory.Exists(path))
                    {
                        zip.AddDirectory(path, Path.GetFileName(path.TrimEnd('\\', '/')));
                    }
                    else if (File.Exists(path))
                    {
                        ZipEntry entry = zip.AddFile(path, "");
                        if (entry.FileName == "mimetype")
                        {
                            entry.CompressionMethod = CompressionMethod.None;
                            entry.EmitTimesInWindowsFormatWhenSaving = false;
                            entry.EmitTimesInUnixFormatWhenSaving = false;
                        }
                    }
                }
                zip.Save(zipPath);
            }
        }

        /// <summary>
        /// 解压全部文件
        /// </summary>
        public static int UnMakeZipFile(string zipPath, string outFolder, string password)
        {
            return UnZip(zipPath, outFolder, password, entry => true);
        }

        /// <summary>
        /// 解压单个文件（按文件名匹配，不区分所在文件夹）
        /// </summary>
        public static int UnMakeZipSingleFile(string zipPath, string fileName, string outFolder, string password)
        {
            return UnZip(zipPath, outFolder, password, entry => !entry.IsDirectory
                && string.Equals(Path.GetFileName(entry.FileName.TrimEnd('/')), fileName, StringComparison.OrdinalIgnoreCase), true);
        }

        /// <summary>
        /// 解压压缩包里的一个文件夹
        /// </summary>
        public static int UnMakeZipFolder(string zipPath, string folderName, string outFolder, string password)
        {
            string prefix = folderName.Replace('\\', '/').Trim('/') + "/";
            return UnZip(zipPath, outFolder, password, entry => entry.FileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        private static int UnZip(string zipPath, string outFolder, string password, Func<ZipEntry, bool> match, bool first = false)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }
                    int count = 0;
                    foreach (ZipEntry entry in zip.Entries.Where(match).ToList())
                    {
                        count++;
                        if (first)
                        {
                            Directory.CreateDirectory(outFolder);
                            using (FileStream fs = File.Create(Path.Combine(outFolder, Path.GetFileName(entry.FileName))))
                            {
                                entry.Extract(fs);
                            }
                            break;
                        }
                        entry.Extract(outFolder, ExtractExistingFileAction.OverwriteSilently);
                    }
                    return count > 0 ? 0 : -1;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write("UnZip Error:" + ex.Message, LogMessager.LogMessageType.Error);
                return -1;
            }
        }
    }
}
