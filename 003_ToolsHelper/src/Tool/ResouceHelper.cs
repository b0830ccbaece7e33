/*
 * Copies a resource embedded in the executing assembly to a file, writing only when the file is
 * missing or its length differs from the resource's, and closes the resource stream whether or not
 * the copy succeeds.
 */
using System.IO;
using System.Reflection;

namespace ToolsHelper.Tool
{
    public static class ResouceHelper
    {
        /// <summary>
        /// 释放资源文件
        /// </summary>
        /// <param name="resouece">资源文件位置</param>
        /// <param name="destPath">目标文件位置</param>
        public static void GetResourceFile(string resouece, string destPath)
        {

            Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resouece);
            try
            {

            // Only length is compared, so an existing file of the same size but different content
            // is kept.
            if (!File.Exists(destPath) || new FileInfo(destPath).Length != fileStream.Length)//不存在或者文件大小不一致
            {
                using (FileStream toStream = new FileStream(destPath, FileMode.Create))
                {
                    byte[] bytes = new byte[64 * 1024];
                    int size;
                    while ((size = fileStream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        toStream.Write(bytes, 0, size);
                    }
                }
            }

            }
            finally
            {
                fileStream.Close();
            }

        }

    }
}
