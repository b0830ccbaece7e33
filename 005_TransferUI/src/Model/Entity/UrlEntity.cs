/*
 * Links of the program that come from the string resource; DownFullVersionUrl is the download page
 * of the full version (resource Download_Url).
 */
using TransferUI.Utilities;

namespace TransferUI.Model.Entity
{
    public class UrlEntity
    {
        /// <summary>
        /// 完整版下载地址
        /// </summary>
        public string DownFullVersionUrl
        {
            get { return LanguageResManager.GetResourceValue("Download_Url"); }
        }
    }
}
