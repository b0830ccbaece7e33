/*
 * Chooses the purchase link from UrlConfig.plist in the startup folder. It follows the windows,
 * raldavo and buyurl keys, parses that value as an index and maps it to one of six localized
 * resource strings. A missing file, a parse failure or a missing key leaves the shared RaldavoUrl
 * unchanged. If RaldavoUrl is still empty afterwards, the Buy_Url_0 resource is used. RaldavoUrl
 * holds an empty string until NyjadBuyURLInit has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;

namespace TransferUI.Utilities
{
    public static class RaldavoUrlManage
    {
        public static string RaldavoUrl = "";

        public static void NyjadBuyURLInit()
        {
            string path = ToolsHelperView.GetStartupPath();
            string configurationFile = Path.Combine(path, "UrlConfig.plist");
            if (!String.IsNullOrEmpty(configurationFile) && File.Exists(configurationFile))
            {
                object obj = null;
                // A malformed plist is logged and handled like an absent file instead of being
                // thrown to the caller.
                try
                {
                    obj = PListReadWrite.readPlist(configurationFile);
                }
                catch
                {
                    obj = null;
                    ToolsHelper.SysLog.LogMessager.WriteDebug("parse urlconfig file error.");
                }


                if (obj != null)
                {

                    #region 
                    // Each level is checked with as-casts and ContainsKey, so a wrong type or a
                    // missing key at any depth silently skips the assignment.
                    Dictionary<string, object> plistDict = obj as Dictionary<string, object>;
                    if (plistDict != null && plistDict.ContainsKey("windows"))
                    {
                        Dictionary<string, object> dict = plistDict["windows"] as Dictionary<string, object>;
                        if (dict != null && dict.ContainsKey("raldavo"))
                        {
                            Dictionary<string, object> buyurlDict = dict["raldavo"] as Dictionary<string, object>;
                            if (buyurlDict != null && buyurlDict.ContainsKey("buyurl"))
                            {
                                int whethernew = 0;
                                // A non-numeric value falls back to index 0; for example, "3"
                                // picks Buy_Url_3 while "abc" picks Buy_Url_0.
                                try
                                {
                                    whethernew = int.Parse(buyurlDict["buyurl"].ToString());
                                }
                                catch
                                {
                                    whethernew = 0;
                                }
                                RaldavoUrl = MatchBuyUrlPath(whethernew);
                            }
                        }
                    }
                    #endregion
                }
            }

            // This branch also runs when the file exists but lacks the keys, so the message is
            // logged in that case too. A value left from an earlier call is kept, because only an
            // empty value is replaced.
            if (string.IsNullOrEmpty(RaldavoUrl))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("UrlConfig file Not exist.");
                RaldavoUrl = LanguageResManager.GetResourceValue("Buy_Url_0");
            }
        }
        private static string MatchBuyUrlPath(int index)
        {
            string strUrl = "";
            // Indexes 0 through 5 map to the matching Buy_Url_ resource key; any other value, such
            // as 7 or -1, falls back to Buy_Url_0.
            switch (index)
            {
                case 0:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_0"));
                    break;
                case 1:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_1"));
                    break;
                case 2:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_2"));
                    break;
                case 3:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_3"));
                    break;
                case 4:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_4"));
                    break;
                case 5:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_5"));
                    break;
                default:
                    strUrl = (LanguageResManager.GetResourceValue("Buy_Url_0"));
                    break;
            }
            return strUrl;
        }
    }
}
