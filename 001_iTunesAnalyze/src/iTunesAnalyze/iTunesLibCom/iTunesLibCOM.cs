/*
 * Base for classes that drive the installed iTunes application through its COM interface.
 * InitiTunesInstence creates the shared itApp object on first use. While the media or app folder
 * is still unknown, it also derives the save folders from the library file's location and creates
 * any that are missing. Public operations call it first, so subclasses can rely on itApp being set
 * before they use it. ControliTunesBrowserWindow applies one browser window flag and reports
 * whether it took effect, and each subclass supplies SetiTunesWindowMinmized on top of it.
 */
using System;

namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// 对象控制类
    /// </summary>
    public abstract class iTunesLibCOM
    {
        private string _saveMediaPath;
        private string _saveAppPath;
        /// <summary>
        /// Only this path starts as an empty string, while the other two start null;
        /// InitiTunesInstence checks only those two when deciding whether to resolve the folders.
        /// </summary>
        private string _saveBookPath = "";

        /// <summary>
        /// iTunes COM对象
        /// </summary>
        public iTunesLib.iTunesApp itApp;

        /// <summary>
        /// iTunes保存媒体文件目录
        /// </summary>
        public string SaveMediaPath
        {
            get { return _saveMediaPath; }
            set { _saveMediaPath = value; }
        }

        /// <summary>
        /// iTunes保存APP应用文件目录
        /// </summary>
        public string SaveAppPath
        {
            get { return _saveAppPath; }
            set { _saveAppPath = value; }
        }

        /// <summary>
        /// iTunes保存Book文件目录
        /// </summary>
        public string SaveBookPath
        {
            get { return _saveBookPath; }
            set { _saveBookPath = value; }
        }

        /// <summary>
        /// 实例化iTunes COM对象
        /// </summary>
        public void InitiTunesInstence()
        {
            // The COM object is created once and reused by every later call on the same instance.
            if (itApp == null)
            {
                itApp = new iTunesLib.iTunesApp();
            }
            // Resolution runs again on each call while either path is still empty, for example
            // after the library folder was missing and only a log line was written.
            if (string.IsNullOrEmpty(SaveMediaPath) || string.IsNullOrEmpty(SaveAppPath))
            {
                GetiTunesFileSavePath();
            }
        }

        /// <summary>
        /// 设置iTunes App窗口最小化
        /// </summary>
        public abstract bool SetiTunesWindowMinmized();

        /// <summary>
        /// 设置iTunes App窗口状态
        /// </summary>
        /// <param name="windowType">类型</param>
        /// <returns>成功执行返回true</returns>
        public bool ControliTunesBrowserWindow(WindowType windowType, bool SetVal)
        {
            bool IsRst = false;
            InitiTunesInstence();
            // Only the four listed flags are handled; any other WindowType value leaves IsRst
            // false.
            if (itApp.BrowserWindow != null)
            {
                try
                {
                    switch (windowType)
                    {
                        case WindowType.Maximized:
                            itApp.BrowserWindow.Maximized = SetVal;
                            IsRst = true;
                            break;
                        case WindowType.Minimized:
                            itApp.BrowserWindow.Minimized = SetVal;
                            IsRst = true;
                            break;
                        case WindowType.Visible:
                            itApp.BrowserWindow.Visible = SetVal;
                            IsRst = true;
                            break;
                        case WindowType.Zoomed:
                            itApp.BrowserWindow.Zoomed = SetVal;
                            IsRst = true;
                            break;
                    }
                }
                catch (Exception)
                {
                    // A COM error while setting the flag is reported as false instead of reaching
                    // the caller.
                    IsRst = false;
                }
            }
            return IsRst;
        }

        /// <summary>
        /// 获取iTunes媒体、APP应用及Book文件保存目录
        /// </summary>
        private void GetiTunesFileSavePath()
        {
            // iTunes is asked for its library XML path first; the UtilTool fallback is used only
            // when that comes back null or empty.
            string strFilePath = itApp.LibraryXMLPath;
            if (string.IsNullOrEmpty(strFilePath))
            {
                strFilePath = Util.UtilTool.GetiTunesLibraryItlFilePath();
            }
            // If no library file path is found at all, the save paths stay unset and nothing is
            // logged.
            if (!string.IsNullOrEmpty(strFilePath))
            {
                string strDirectoryPth = System.IO.Path.GetDirectoryName(strFilePath);
                if ((!string.IsNullOrEmpty(strDirectoryPth))
                    && System.IO.Directory.Exists(strDirectoryPth))
                {
                    // Example: a library file at <dir>\iTunes Library.xml gives <dir>\iTunes
                    // Media\Music, <dir>\iTunes Media\Mobile Applications and <dir>\iTunes
                    // Media\Books, each created when absent.
                    string savePath = System.IO.Path.Combine(strDirectoryPth, "iTunes Media");
                    if (!System.IO.Directory.Exists(savePath))
                    {
                        System.IO.Directory.CreateDirectory(savePath);
                    }
                    SaveMediaPath = System.IO.Path.Combine(savePath, "Music");
                    if (!System.IO.Directory.Exists(SaveMediaPath))
                    {
                        System.IO.Directory.CreateDirectory(SaveMediaPath);
                    }
                    SaveAppPath = System.IO.Path.Combine(savePath, "Mobile Applications");
                    if (!System.IO.Directory.Exists(SaveAppPath))
                    {
                        System.IO.Directory.CreateDirectory(SaveAppPath);
                    }
                    SaveBookPath = System.IO.Path.Combine(savePath, "Books");
                    if (!System.IO.Directory.Exists(SaveBookPath))
                    {
                        System.IO.Directory.CreateDirectory(SaveBookPath);
                    }
                }
                else
                {
                    // The save paths keep whatever values they had before in this case.
                    ToolsHelper.SysLog.LogMessager.WriteInfo("iTunesLirary iTunes Directory Not Exist.");
                }
            }
        }
    }
}
