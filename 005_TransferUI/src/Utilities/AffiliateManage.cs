/*
 * Loads an affiliate channel plist named Channel.data from a calriVioConfig folder under app data,
 * checks it, and exposes its texts and links. AffiliateInit does all the work and only runs when
 * IsLoadAffiliation is true. It reads the file through ReadChannelFileData. If the file is missing
 * or can't be parsed, CreateChannelToiMobieConfig first copies it from the startup folder. It then
 * checks GenerateStr and ProductTypeStr and hands the dictionary to VerifyAffiliateData, which
 * joins the ordered "index,,text" fragments, encrypts them and compares the result with the Data
 * entry. On success it fills the static AffiliationItem, which GetAffiliateReplaceURL later reads,
 * with GetChannelRealText stripping each value's order prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ToolsHelper.Plist;
using System.Windows;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    public static class AffiliateManage
    {
        //Init Affiliate Data at the start of tansphone program 
        public static bool IsLoadAffiliation = false;//if load affiliation file        

        /// <summary>
        /// Stays null until AffiliateInit verifies a channel file. GetAffiliateReplaceURL treats
        /// null as a failed initialisation, logs it and returns an empty string.
        /// </summary>
        private static AffiliationModel _affiliationItem;

        public static AffiliationModel AffiliationItem
        {
            get { return _affiliationItem; }
            set { _affiliationItem = value; }
        }

        /// <summary>
        /// Result of the last verification. It is set to false on each rejection path in
        /// AffiliateInit and to true only when VerifyAffiliateData matches.
        /// </summary>
        public static bool IsAffiliate = false;
        
        #region  Key
        private static string Key
        {
            get
            {
                return "YOUR_AES_KEY";                
            }
        }
        private static string IV
        {
            get
            {
                return "YOUR_AES_IV";                
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// check data and read value from channedl.data
        /// </summary>
        public static void AffiliateInit()
        {
            if (IsLoadAffiliation)
            {
                //Get Default Setting
                string appDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                // Without an app-data root there is nowhere to keep the config copy, so
                // initialisation stops and IsAffiliate stays unchanged.
                if (string.IsNullOrEmpty(appDataPath))
                {
                    return;
                }
                string calriVioPath = Path.Combine(appDataPath, "calriVioConfig");
                // The folder is created up front so that the later File.Copy into it can succeed
                // on first run.
                if (!Directory.Exists(calriVioPath))
                {
                    Directory.CreateDirectory(calriVioPath);
                }
                string calriVioFile = Path.Combine(calriVioPath, "Channel.data");
                object objectValue = null;
                // An existing copy is read first. If the plist can't be parsed, it is overwritten
                // with the copy shipped beside the executable and read once more.
                if (File.Exists(calriVioFile))
                {
                    //get data from file
                    objectValue = ReadChannelFileData(calriVioFile);
                    if (objectValue == null)
                    {
                        //report log
                        LogMessager.WriteInfo("History File Damage!");
                        //copy channel.data to history channel.data
                        if (CreateChannelToiMobieConfig(calriVioFile))
                        {
                            //read data from history channel.data
                            objectValue = ReadChannelFileData(calriVioFile);
                        }
                    }
                }
                else
                {
                    // With no copy yet, one is seeded from the startup folder's Channel.data. If
                    // that file is absent, the copy fails and objectValue stays null, which ends
                    // in the invalid-file branch.
                    LogMessager.WriteInfo("Create calriVio Config File!");
                    //write Channel Data
                    if (CreateChannelToiMobieConfig(calriVioFile))
                    {
                        //get data from file
                        objectValue = ReadChannelFileData(calriVioFile);
                    }
                }
                //check data
                if (objectValue != null && objectValue is Dictionary<string, Object>)
                {
                    Dictionary<string, Object> dictionaryValue = objectValue as Dictionary<string, Object>;
                    //check GenerateStr
                    if (dictionaryValue.ContainsKey("GenerateStr"))
                    {
                        string generateStr = dictionaryValue["GenerateStr"] != null ? dictionaryValue["GenerateStr"].ToString() : "";
                        // The comparison is exact and case-sensitive, and a null value becomes ""
                        // and fails.
                        if (generateStr != "Windows")
                        {
                            IsAffiliate = false; //verify channel.data fail
                            objectValue = null;
                            return;
                        }
                    }

                    //check ProductTypeStr
                    if (dictionaryValue.ContainsKey("ProductTypeStr"))
                    {
                        string productStr = dictionaryValue["ProductTypeStr"] != null ? dictionaryValue["ProductTypeStr"].ToString() : "";
                        // The product match ignores case, so "ABC" in the file matches an app name
                        // of "abc".
                        if (productStr.ToLower() != ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName.ToLower())
                        {
                            IsAffiliate = false; //verify channel.data fail
                            objectValue = null;
                            return;
                        }
                    }                    

                    //get value by key and verify data                    
                    //check verify data
                    if (dictionaryValue.ContainsKey("Data"))
                    {
                        object keyValue = dictionaryValue["Data"];
                        // The whole dictionary is passed, so every value holding ",," feeds the
                        // check, not just Data.
                        IsAffiliate = VerifyAffiliateData(keyValue, dictionaryValue);
                    }
                    else
                    {
                        IsAffiliate = false;
                    }
                    LogMessager.WriteInfo("Affiliate Verify Result:" + IsAffiliate);                    

                    if (IsAffiliate)
                    {
                        LogMessager.WriteInfo("------------------------Affiliate Log Message---------------------------");
                        // Each known key is copied only if it is present and non-null; the other
                        // properties keep the model's "" default. Values are stored as read,
                        // ordering prefix included, and GetAffiliateReplaceURL strips that prefix
                        // later.
                        AffiliationModel item = new AffiliationModel();
                        if (dictionaryValue.ContainsKey("ProductTypeStr"))
                        {
                            item.ProductName = dictionaryValue["ProductTypeStr"] != null ? dictionaryValue["ProductTypeStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("VersionStr"))
                        {
                            item.ProductVersion = dictionaryValue["VersionStr"] != null ? dictionaryValue["VersionStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("CreateTimeStr"))
                        {
                            item.CreateTimeText = dictionaryValue["CreateTimeStr"] != null ? dictionaryValue["CreateTimeStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("UpgradeURL"))
                        {
                            item.UpgradeURL = dictionaryValue["UpgradeURL"] != null ? dictionaryValue["UpgradeURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("BuyURL"))
                        {
                            item.BuyURL = dictionaryValue["BuyURL"] != null ? dictionaryValue["BuyURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("ContactStr"))
                        {
                            item.ContactText = dictionaryValue["ContactStr"] != null ? dictionaryValue["ContactStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("ContactURL"))
                        {
                            item.ContactURL = dictionaryValue["ContactURL"] != null ? dictionaryValue["ContactURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("ProductPageURL"))
                        {
                            item.ProductPageURL = dictionaryValue["ProductPageURL"] != null ? dictionaryValue["ProductPageURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("HomePageStr"))
                        {
                            item.HomePageText = dictionaryValue["HomePageStr"] != null ? dictionaryValue["HomePageStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("HomePageURL"))
                        {
                            item.HomePageURL = dictionaryValue["HomePageURL"] != null ? dictionaryValue["HomePageURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("SupportStr"))
                        {
                            item.SupportText = dictionaryValue["SupportStr"] != null ? dictionaryValue["SupportStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("SupportURL"))
                        {
                            item.SupportURL = dictionaryValue["SupportURL"] != null ? dictionaryValue["SupportURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("ReviewURL"))
                        {
                            item.ReviewURL = dictionaryValue["ReviewURL"] != null ? dictionaryValue["ReviewURL"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("GuideStr"))
                        {
                            // The GuideStr and GuideURL keys fill the GuidText and GuidURL
                            // properties.
                            item.GuidText = dictionaryValue["GuideStr"] != null ? dictionaryValue["GuideStr"].ToString() : "";
                        }
                        if (dictionaryValue.ContainsKey("GuideURL"))
                        {
                            item.GuidURL = dictionaryValue["GuideURL"] != null ? dictionaryValue["GuideURL"].ToString() : "";
                        }
                        
                        //Init Affiliation Data
                        AffiliationItem = item;
                    }
                    else
                    {
                        //clear data
                        dictionaryValue.Clear();
                        objectValue = null;
                        GC.Collect();
                    }
                }
                else
                {
                    // Reached when the read failed, the startup copy was missing, or the root
                    // wasn't a dictionary.
                    LogMessager.WriteInfo("Invalid Channel File!");
                    IsAffiliate = false;//default value
                }   
            }            
        }
        /// <summary>
        /// Read Data From Channel.data File
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static object ReadChannelFileData(string filePath)
        {
            object objectValue = null;
            try
            {
                // Any exception from readPlist is caught and turned into null, which AffiliateInit
                // treats as a damaged or unreadable file.
                objectValue = PListReadWrite.readPlist(filePath);
            }
            catch
            {
                LogMessager.WriteInfo("Read Channel.data File Is Error.");
                objectValue = null;
            }
            return objectValue;
        }
        /// <summary>
        /// Create Channel.data Files
        /// </summary>
        /// <param name="mobiePath"></param>
        private static bool CreateChannelToiMobieConfig(string mobiePath)
        {
            bool isSuccess = false;
            // The shipped Channel.data is looked for beside the executable. With no startup path,
            // the copy is reported as failed.
            string startupPath = GetStartupPath();
            if (string.IsNullOrEmpty(startupPath))
            {
                return isSuccess;
            }
            string startupFile = Path.Combine(startupPath, "Channel.data");            
            try
            {
                //Copy Channel File
                if (File.Exists(startupFile))
                {
                    // File.Copy without the overwrite flag throws when the target exists, so the
                    // old copy is deleted first.
                    if (File.Exists(mobiePath))
                    {
                        //remove 已经存在的文档
                        File.Delete(mobiePath);
                    }
                    File.Copy(startupFile, mobiePath);
                    isSuccess = true;
                }
                else
                {
                    // With nothing to copy, the caller keeps its null result.
                    isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // IO errors while deleting or copying are logged with their stack trace and
                // reported as false.
                isSuccess = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return isSuccess;
        }
        #endregion
        #region Verify Data
        /// <summary>
        /// Verify Data
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="dictElement"></param>
        /// <returns></returns>
        public static bool VerifyAffiliateData(object Data, Dictionary<string, object> dictElement)
        {
            // Rebuilds a string from the dictionary's ordered fragments and compares its
            // encryption with Data. It returns false for a null dictionary, a null or empty Data,
            // or a mismatch.
            bool isSuccess = false;
            //validate parmars
            if (dictElement == null) { return false; }
            if (Data == null) { return false; }
            if (!string.IsNullOrEmpty(Data.ToString()))
            {
                int numCount = dictElement.Count;
                // There is one slot per dictionary entry, so valid indexes run from 0 to Count-1.
                // An index outside that range throws inside the try, and that fragment is logged
                // and skipped.
                string[] arrEncryText = new string[numCount];

                foreach (KeyValuePair<string, object> item in dictElement)
                {
                    if (item.Value != null)
                    {
                        string strValueItem = item.Value.ToString();
                        // Only values containing ",," count, in the form "index,,text". For
                        // example, "1,,def" becomes "1|def", giving index 1 and fragment "def".
                        // Dictionary order doesn't matter because each fragment lands in its own
                        // slot, and a repeated index keeps the last one seen.
                        if (strValueItem.Contains(",,"))
                        {
                            string tempStr = strValueItem.Replace(",,", "|");
                            try
                            {
                                // Only the second part is kept, so "0,,a,,b" yields "a", and a "|"
                                // already in the text cuts it short the same way.
                                string[] arrSub = tempStr.Split('|');
                                // A non-numeric index throws a FormatException, which the catch
                                // logs, and that entry is skipped.
                                int sortIndex = Convert.ToInt32(arrSub[0]);
                                arrEncryText[sortIndex] = arrSub[1];
                            }
                            catch(Exception ex) {                                
                                LogMessager.WriteInfo("unkonw Exception:" + ex.Message);
                            }
                        }
                    }
                }

                // Slots that were never filled are skipped when joining. For example, "0,,abc" and
                // "1,,def" join to "abcdef", whose encryption must equal Data's string exactly.
                if (arrEncryText != null && arrEncryText.Count() > 0)
                {
                    StringBuilder ConnectText = new StringBuilder();
                    foreach (string item in arrEncryText)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            ConnectText.Append(item);
                        }
                    }
                    // An empty join makes CreateEncryptData return null, which can't equal the
                    // non-empty Data, so verification fails.
                    string VerifyResult = CreateEncryptData(ConnectText.ToString());
                    if (VerifyResult == Data.ToString())
                    {
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
                LogMessager.WriteInfo("Verify Result:" + isSuccess);
            }
            else
            {
                LogMessager.WriteInfo("Channel File Missing Verify Data");
                isSuccess = false;
            }
            return isSuccess;
        }
        /// <summary>
        /// Wraps AESManage.AESEncrypt with its second argument set to true. An empty or null input
        /// returns null instead of being encrypted.
        /// </summary>
        private static string CreateEncryptData(string EnterData)
        {
            string Retext = "";
            if (!string.IsNullOrEmpty(EnterData))
            {
                //AES Encrypt
                Retext = AESManage.AESEncrypt(EnterData, true);
            }
            else
            {
                Retext = null;
            }
            return Retext;
        }

        #endregion

        #region Affiliate Others
        /// <summary>
        /// Get Affiliate Replace Url
        /// </summary>
        /// <param name="replaceEnum"></param>
        /// <returns></returns>
        public static string GetAffiliateReplaceURL(ReplaceEnum replaceEnum)
        {
            string tempText = "";
            // Picks the model field for the requested item. A null model, or an enum value with no
            // case below, gives "".
            if (AffiliationItem != null)
            {
                switch (replaceEnum)
                {
                    case ReplaceEnum.Buy:
                        tempText = AffiliationItem.BuyURL;
                        break;
                    case ReplaceEnum.Upgrade:
                        tempText = AffiliationItem.UpgradeURL;
                        break;
                    case ReplaceEnum.ContactT:
                        tempText = AffiliationItem.ContactText;
                        break;
                    case ReplaceEnum.ContactU:
                        tempText = AffiliationItem.ContactURL;
                        break;
                    case ReplaceEnum.ProductPageU:
                        tempText = AffiliationItem.ProductPageURL;
                        break;
                    case ReplaceEnum.HomePageT:
                        tempText = AffiliationItem.HomePageText;
                        break;
                    case ReplaceEnum.HomePageU:
                        tempText = AffiliationItem.HomePageURL;
                        break;
                    case ReplaceEnum.SupportT:
                        tempText = AffiliationItem.SupportText;
                        break;
                    case ReplaceEnum.SupportU:
                        tempText = AffiliationItem.SupportURL;
                        break;
                    case ReplaceEnum.GuideT:
                        tempText = AffiliationItem.GuidText;
                        break;
                    case ReplaceEnum.GuideU:
                        tempText = AffiliationItem.GuidURL;
                        break;
                    case ReplaceEnum.ReviewU:
                        tempText = AffiliationItem.ReviewURL;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                LogMessager.WriteInfo("Init Affiliate File Is Error!");
                tempText = "";
            }
            // Null or empty values skip prefix stripping and are returned as they are.
            if (!string.IsNullOrEmpty(tempText))
            {
                //GetRealText
                tempText = GetChannelRealText(tempText);
            }
            return tempText;
        }
        /// <summary>
        /// Get Text
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string GetChannelRealText(string text)
        {
            // Strips an "index,,text" prefix. "3,,Support" returns "Support", "3,,Support,,x" also
            // returns "Support", "3,," returns "", and text without ",," comes back unchanged.
            if (text.Contains(",,"))
            {
                string tempStr = text.Replace(",,", "|");
                string[] temparr = tempStr.Split('|');
                if (temparr != null && temparr.Length > 1)
                {
                    return temparr[1];
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return text;
            }
        }
        /// <summary>
        /// Get Application Startup Path
        /// </summary>
        /// <returns></returns>
        private static string GetStartupPath()
        {
            // Prefers the Windows Forms startup folder and falls back to the AppDomain base
            // directory when that throws or is empty. If both fail it returns "", which
            // CreateChannelToiMobieConfig treats as failure.
            string startupPath = "";
            try
            {
                startupPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            if (string.IsNullOrEmpty(startupPath))
            {
                try
                {
                    startupPath = System.AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            return startupPath;
        }
        #endregion
    }
    /// <summary>
    /// Affiliate Text Info
    /// </summary>
    public class AffiliationModel
    {
        /// <summary>
        /// Every backing field starts as "", so any key AffiliateInit doesn't copy reads as empty
        /// rather than null.
        /// </summary>
        private string _productName = "";
        /// <summary>
        /// Product Name
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        private string _productVersion = "";
        /// <summary>
        /// Product Version
        /// </summary>
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        private string _createTimeText = "";
        /// <summary>
        /// Create Time
        /// </summary>
        public string CreateTimeText
        {
            get { return _createTimeText; }
            set { _createTimeText = value; }
        }


        private string _buyText = "";
        /// <summary>
        /// Buy Text
        /// calriVio_btn_buy
        /// </summary>
        public string BuyText
        {
            get { return _buyText; }
            set { _buyText = value; }
        }

        private string _buyURL = "";
        /// <summary>
        /// Buy URL
        /// </summary>
        public string BuyURL
        {
            get { return _buyURL; }
            set { _buyURL = value; }
        }

        private string _upgradeURL = "";
        /// <summary>
        /// Upgrade URL
        /// </summary>
        public string UpgradeURL
        {
            get { return _upgradeURL; }
            set { _upgradeURL = value; }
        }

        //***  HomePage  ***

        private string _homePageText = "";
        /// <summary>
        /// HomePage Text
        /// calriVio_HomePage
        /// </summary>
        public string HomePageText
        {
            get { return _homePageText; }
            set { _homePageText = value; }
        }

        private string _homePageURL = "";
        /// <summary>
        /// HomePage URL
        /// </summary>
        public string HomePageURL
        {
            get { return _homePageURL; }
            set { _homePageURL = value; }
        }

        private string _productPageURL = "";
        /// <summary>
        /// Productpage URL
        /// </summary>
        public string ProductPageURL
        {
            get { return _productPageURL; }
            set { _productPageURL = value; }
        }

        //***  Contact ***
        private string _contactText = "";
        /// <summary>
        /// Contact Text
        /// calriVio_Contact
        /// </summary>
        public string ContactText
        {
            get { return _contactText; }
            set { _contactText = value; }
        }

        private string _contactURL = "";
        /// <summary>
        /// Contact URL
        /// </summary>
        public string ContactURL
        {
            get { return _contactURL; }
            set { _contactURL = value; }
        }
        //***  Support ***

        private string _supportText = "";
        /// <summary>
        /// Support Text
        /// calriVio_SupportCenter
        /// </summary>
        public string SupportText
        {
            get { return _supportText; }
            set { _supportText = value; }
        }

        private string _supportURL = "";
        /// <summary>
        /// Support URL
        /// </summary>
        public string SupportURL
        {
            get { return _supportURL; }
            set { _supportURL = value; }
        }
        //***  Guid ***

        private string _guidText = "";
        /// <summary>
        /// Guid Text
        /// calriVio_GuidCenter
        /// </summary>
        public string GuidText
        {
            get { return _guidText; }
            set { _guidText = value; }
        }

        private string _guidURL = "";
        /// <summary>
        /// Guid URL
        /// </summary>
        public string GuidURL
        {
            get { return _guidURL; }
            set { _guidURL = value; }
        }

        private string _reviewURL = "";
        /// <summary>
        /// Review Action URL
        /// </summary>
        public string ReviewURL
        {
            get { return _reviewURL; }
            set { _reviewURL = value; }
        }
    }
}
