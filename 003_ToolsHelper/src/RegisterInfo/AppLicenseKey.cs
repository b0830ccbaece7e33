/*
 * Builds a fixed three-level lookup of accepted serial numbers: application name, then program
 * type, then that type's serial list. GetAppLicenseKey rebuilds the whole table on every call, and
 * CreateDictionary pairs each type name with the serial array at the same index.
 */
using System.Collections.Generic;

namespace ToolsHelper.RegisterInfo
{
    public class AppLicenseKey
    {
        private static Dictionary<string, Dictionary<string, List<string>>> _serialNumberDic;
        public static Dictionary<string, Dictionary<string, List<string>>> GetAppLicenseKey()
        {
            // Reassigned on each call, so every caller gets a freshly built table.
            _serialNumberDic = new Dictionary<string, Dictionary<string, List<string>>>();

            _serialNumberDic.Add(AppNameEnum.TransPhone.ToString(), CreateDictionary(
                new string[] { ProgramType.Charge.ToString(), ProgramType.Gifts.ToString(), ProgramType.Giveaway.ToString() },
                new string[][] 
                { 
                    new string[] { "7GXS-NL4Y-BJMM-R5CQ","7GXS-NL4Y-BJMM-R5CQ-9PL2","7ZTV-WT4C-VYRR-ONRD-B8LN" },
                    new string[] { "1VR4-BHWQ-YH7J-BQP1-9PL2" },
                    new string[] {  "XTN9-W3C6-GK66-7HYX-XKN9" } } ));

            return _serialNumberDic;
        }

        /// <summary>
        /// key and value are parallel arrays: key[i] maps to a new list copied from value[i]. value
        /// needs at least key.Length rows, and a repeated key makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, List<string>> CreateDictionary(string[] key, string[][] value)
        {

            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();

            List<string> licenseList = null;

            for (int i = 0; i < key.Length; i++)
            {
                licenseList = new List<string>();
                foreach (string s in value[i])
                {
                    licenseList.Add(s);
                }
                dic.Add(key[i], licenseList);
            }

            return dic;

        }
    }
}
