/*
 * Static helpers that the UI calls for the start-up folder, product version and build,
 * file-signature and registration checks, device presence checks and modal tip dialogs. A second
 * static class reads per-product purchase entries from the registry into a shared static list, and
 * that list is read back to get a buy URL. ReadMyCommerceRegistry must run first, with
 * IsLoadMycommerce set, because it fills _currVersion and CommerceList. GetProductBuyUrl only
 * reads what that call left behind. Registry and file-system failures are logged and turned into
 * empty or false results rather than thrown.
 */
using GarviVo;
using GarviVo.CPod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using TransferUI.View;
using TransferUI.View.Windows;
using ToolsHelper.Tool;

namespace TransferUI.Utilities
{
    public static class ToolsHelperView
    {
        /// <summary>
        /// 获取启动路径
        /// </summary>
        /// <returns></returns>
        public static string GetStartupPath()
        {
            // Each source is tried in turn. If the WinForms start-up path throws or comes back
            // empty, the AppDomain base directory is used. If both fail, the caller gets "".
            string startPath = "";
            try
            {
                startPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            if (string.IsNullOrEmpty(startPath))
            {
                try
                {
                    startPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            return startPath;
        }


        /// <summary>
        /// 获取操作版本
        /// </summary>
        /// <param name="version"></param>
        /// <param name="build"></param>
        public static void LoadProductVersionInfo(ref string version, ref string build)
        {
            // Both ref arguments are always overwritten from the shared software-info singleton,
            // whatever the caller passed in.
            ToolsHelper.RegisterInfo.SoftwareInfo soft = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            version = soft.ProgramBaseInfo.AppVersion;
            build = soft.ReleaseTime;
        }

        /// <summary>
        /// 验证启动文件数字签名 是否正确
        /// </summary>
        public static bool VerifyRegisterDllSigner()
        {
            bool result = false;
            // Expected signer name, passed with the file path to CommonTools.GetNameOfSigner.
            string signer = "Jordan Sample";
            string startPath = GetStartupPath();
            // Returns false without touching the file system when no start-up folder could be
            // found, and also when the DLL is absent. Only the signer check itself can return
            // true.
            if (string.IsNullOrEmpty(startPath))
            {
                return result;
            }
            string filePath = Path.Combine(startPath, "JadActivate.dll");
            if (File.Exists(filePath))
            {
                result = CommonTools.GetNameOfSigner(filePath, signer);
            }
            return result;
        }


        /// <summary>
        /// 重置search文本框
        /// </summary>
        public static void ResetSearchText()
        {
            MainViewManager vm = MainViewManager.getInstence();
            MainWindow mw = vm.MainWindowObject;
            if (mw != null)
            {
                // The box is emptied, so currIndex below always works out to 0 and the caret lands
                // at the start of the empty box after it takes focus.
                mw.txtSearch.Text = "";
                mw.txtSearch.Focus();
                int currIndex = !string.IsNullOrEmpty(mw.txtSearch.Text) ? mw.txtSearch.Text.Length : 0;
                mw.txtSearch.SelectionStart = currIndex;
            }
        }

        /// <summary>
        /// 获取注册信息文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetSoftwareConfigFile()
        {
            string fileFolder = CommonTools.GetRegisterIniFolderPath();
            // The ini file name is joined onto the folder supplied by CommonTools, so the result
            // depends entirely on that folder path.
            string configPath = Path.Combine(fileFolder, "ConfigReg.ini");            
            return configPath;
        }

        /// <summary>
        /// 验证软件是否已经注册
        /// </summary>
        /// <returns></returns>
        public static bool VerifyIsRegister()
        {
            bool result = false;
            char codeP = 'M';
            char codeI = 'T';
            ToolsHelper.RegisterInfo.ActivateManager manager = ToolsHelper.RegisterInfo.ActivateManager.CreateInstence();
            // The two characters are handed unchanged to the activation manager, and its boolean
            // answer is returned as is.
            result = manager.VerifySoftwareRegister(codeP, codeI);
            return result;
        }

        public static void OpenSearchFoundData() 
        {
        }

        /// <summary>
        /// 判断启动时的设备是否被移除
        /// </summary>
        /// <param name="identityKey"></param>
        /// <returns></returns>
        public static bool IsDeviceExist(string identityKey)
        {
            // A device counts as present only if a device object is still registered under the key
            // and its root directory "/" can be queried. A missing object gives false, and an
            // exception during the query is logged and also gives false.
            GarviVo.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(identityKey);
            bool result = false;
            try
            {
                result = ipod!=null? ipod.FileSystem.DirectoryExists("/"):false;
            }
            catch
            {
                LogMessager.WriteInfo("-----------disconnect iphoneObject not exist------------");
            }
            return result;
        }

        /// <summary>
        /// 打开提示窗口
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public static void OpenTipsWindows(TipType tipType, string message)
        {
            // Dispatcher.Invoke runs the body synchronously on the UI thread, so this can be
            // called from worker threads. The caller then blocks until the user closes the modal
            // dialog.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string title = LanguageResManager.GetResourceValue("Not_SearchContent");
                TipWindow tip = new TipWindow(tipType, message);

                MainViewManager vm = MainViewManager.getInstence();
                if (vm.MainWindowObject != null)
                {
                    // The dialog is owned by the main window only when one exists. Otherwise it is
                    // shown unowned.
                    tip.Owner = vm.MainWindowObject;
                }
                tip.ShowDialog();
            }));
        }
    }


    /// <summary>
    /// Holds one registry product entry: the subkey name, the matched version and the buy URL. All
    /// three start as "" rather than null.
    /// </summary>
    public class MyCommerceModel
    {
        private string _productName = "";
        private string _productVersion = "";
        private string _buyPath = "";

        //产品名称
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        //产品版本
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        //购买地址
        public string BuyPath
        {
            get { return _buyPath; }
            set { _buyPath = value; }
        }
    }

    /// <summary>
    /// All state is static and shared process-wide. Every read repopulates the same CommerceList,
    /// and IsMycommerce reflects only the latest read.
    /// </summary>
    public static class MycommerceManage
    {
        #region private variant
        /// <summary>
        /// Gate for ReadMyCommerceRegistry. While false, that method does nothing, and IsMycommerce
        /// and CommerceList keep whatever they held before.
        /// </summary>
        public static bool IsLoadMycommerce = false;
        private static string _publisher = "calriVio Inc.";
        /// <summary>
        /// Filled from the current app version in ReadMyCommerceRegistry. ReadSubKeyNamesAndValues
        /// compares version subkey names against it, so a version is only recorded after that
        /// assignment.
        /// </summary>
        private static string _currVersion="";
        private static bool _isMycommerce = false;
        private static List<MyCommerceModel> _commerceList = new List<MyCommerceModel>();
        #endregion

        #region Properety
        //是否属Mycommerce
        public static bool IsMycommerce
        {
            get { return _isMycommerce; }
            set { _isMycommerce = value; }
        }

        //Mycommerce产品列表
        public static List<MyCommerceModel> CommerceList
        {
            get { return _commerceList; }
            set { _commerceList = value; }
        }
        #endregion

        /// <summary>
        /// 查询MyCommerce注册表信息
        /// </summary>
        public static void ReadMyCommerceRegistry()
        {
            if (IsLoadMycommerce)
            {
                LogMessager.WriteInfo("----------------Transfer MyCommerce Start------------------");
                ToolsHelper.RegisterInfo.SoftwareInfo soft = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                _currVersion = soft.ProgramBaseInfo.AppVersion;
                //注册表路径
                string RegeditPath = "{0}\\Digital River\\SoftwarePassport\\";
                StringBuilder _sb = new StringBuilder();
                _sb.Append(string.Format(RegeditPath, "Software"));
                _sb.Append(_publisher);
                // Lookups fall back in a fixed order: current user, then local machine, then local
                // machine again with an upper-case root name. Each later step runs only if the
                // earlier ones left CommerceList empty.
                ReadRegisterKeyValues(_sb.ToString(), Microsoft.Win32.Registry.CurrentUser);
                if (CommerceList.Count == 0)
                {
                    LogMessager.WriteInfo("Registry CurrentUser Not Query Mycommerce Info.");
                    ReadRegisterKeyValues(_sb.ToString(), Microsoft.Win32.Registry.LocalMachine);
                    if (CommerceList.Count == 0)
                    {
                        LogMessager.WriteInfo("Registry LocalMachine Not Query Mycommerce Info.[Lower case]");
                        _sb.Clear();
                        _sb.Append(string.Format(RegeditPath, "SOFTWARE"));
                        _sb.Append(_publisher);
                        ReadRegisterKeyValues(_sb.ToString(), Microsoft.Win32.Registry.LocalMachine);
                    }
                }

                // The flag is true as soon as any one of the three lookups added at least one
                // entry.
                if (CommerceList.Count > 0)
                {
                    IsMycommerce = true;
                }
                else
                {
                    IsMycommerce = false;
                }
                LogMessager.WriteInfo("Transfer Mycommerce Result:" + IsMycommerce);
                LogMessager.WriteInfo("----------------Transfer MyCommerce End------------------");
            }
        }

        /// <summary>
        /// 读取注册表存储的值(不包含产品版本号)
        /// </summary>
        /// <param name="regPath"></param>
        private static void ReadRegisterKeyValues(string regPath, Microsoft.Win32.RegistryKey regKey)
        {
            Microsoft.Win32.RegistryKey Regedit = null;
            try
            {
                // A failure to open the key is logged, and the method then takes the "not exist"
                // branch below.
                Regedit = regKey.OpenSubKey(regPath);
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("RegistryKey OpenSubKey Is Error.");
            }
            if (Regedit != null)
            {
                //遍历注册表
                if (CommerceList.Count > 0)
                {
                    // The list is cleared only when the publisher key actually opens. When it
                    // cannot be opened, the entries from an earlier read stay in place.
                    CommerceList.Clear();
                }
                string RegeditKeyName = GetMycommerceRegAppName();
                LogMessager.WriteInfo("Read Mycommerces Application Name:" + RegeditKeyName);

                string[] RegeditKeyNames = null;
                // Subkey names are read only when the running app maps to a known registry name.
                // Otherwise RegeditKeyNames stays null, nothing is added, and the "Is Null" branch
                // logs.
                if (!string.IsNullOrEmpty(RegeditKeyName))
                {
                    try
                    {
                        RegeditKeyNames = Regedit.GetSubKeyNames();
                    }
                    catch (Exception)
                    {
                        RegeditKeyNames = null;
                        LogMessager.WriteInfo("GetSubKey Names Is Error.");
                    }
                }
                if (RegeditKeyNames != null && RegeditKeyNames.Count() > 0)
                {
                    foreach (string item in RegeditKeyNames)
                    {
                        // This is a case-sensitive substring match. For example, a mapped name "X
                        // Pro" would match a subkey called "X Pro 2" as well. The full subkey name
                        // becomes ProductName.
                        if (!string.IsNullOrEmpty(item) && item.Contains(RegeditKeyName))
                        {
                            MyCommerceModel myItem = new MyCommerceModel();
                            myItem.ProductName = item;

                            //读取产品版本注册表
                            Microsoft.Win32.RegistryKey soft = null;
                            try
                            {
                                soft = Regedit.OpenSubKey(item);
                            }
                            catch (Exception)
                            {
                                soft = null;
                            }
                            // The entry is added only if its product subkey opens. ProductVersion
                            // and BuyPath stay "" when no version subkey matches.
                            if (soft != null)
                            {
                                //读取具体版本下面存储的值
                                ReadSubKeyNamesAndValues(soft, myItem);

                                CommerceList.Add(myItem);
                            }
                        }
                    }
                    Regedit.Close();
                }
                else
                {
                    LogMessager.WriteInfo("RegeditKeyNames Is Null.");
                }
            }
            else
            {
                LogMessager.WriteInfo("RegistryKey Not Exist. (" + regPath + ")");
            }
            regKey.Close();
        }

        /// <summary>
        /// 根据当前软件名称定义注册表名称
        /// </summary>
        /// <returns></returns>
        private static string GetMycommerceRegAppName()
        {
            string keyName = "";
            // The program name is lower-cased before the switch, so the comparison ignores case. A
            // missing or unrecognised name yields "".
            string appName = !string.IsNullOrEmpty(ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName) ? ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName.ToLower() : "";

            //根据产品名称获取注册表KeyName
            switch (appName)
            {
                // Each of the three recognised app names maps to the exact text its product subkey
                // names must contain.
                case "anytrans":
                    keyName = "AnyTrans for Windows";
                    break;
                case "podtrans":
                    keyName = "PodTrans Pro";
                    break;
                case "phonetrans":
                    keyName = "PhoneTrans Pro";
                    break;
                default:
                    break;
            }
            return keyName;
        }

        //读取子值
        private static void ReadSubKeyNamesAndValues(Microsoft.Win32.RegistryKey registry, MyCommerceModel commerceItem)
        {
            string[] soft = null;
            try
            {
                soft = registry.GetSubKeyNames();
            }
            catch (Exception)
            {
                soft = null;
                LogMessager.WriteInfo("GetSubKey Names Error.");
            }
            if (soft != null && soft.Count() > 0)
            {
                foreach (string item in soft)
                {
                    if (item == _currVersion)
                    {
                        commerceItem.ProductVersion = item;
                        //读取产品版本地址
                        Microsoft.Win32.RegistryKey version = null;
                        try
                        {
                            version = registry.OpenSubKey(item);
                        }
                        catch (Exception)
                        {
                            version = null;
                        }
                        if (version != null)
                        {
                            // If the BuyURL value is missing or reading it throws, buyPath ends up
                            // null and BuyPath keeps its earlier value.
                            object buyPath = "";
                            try
                            {
                                buyPath = version.GetValue("BuyURL");
                            }
                            catch (Exception)
                            {
                                buyPath = null;
                            }
                            if (buyPath !=null)
                            {
                                commerceItem.BuyPath = buyPath.ToString();
                            }
                            version.Close();
                        }
                    }
                }
                registry.Close();
            }
        }

        /// <summary>
        /// 获取对应满足条件的产品说明地址
        /// </summary>
        /// <returns></returns>
        public static string GetProductBuyUrl()
        {
            // Returns the BuyPath of the first entry that has a non-empty one. An empty list gives
            // "". First throws when no entry qualifies, and that exception is caught and mapped to
            // "" as well.
            if (CommerceList.Count > 0)
            {
                MyCommerceModel item = null;
                try
                {
                    item = CommerceList.First(c => !string.IsNullOrEmpty(c.BuyPath));
                }
                catch (Exception)
                {
                    item = null;
                }
                if (item != null)
                {
                    return item.BuyPath;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
    }
}
