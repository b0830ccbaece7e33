/*
 * Decodes a licence key offline into a LicenseInfoEntity. The key, without its dashes, is a row of
 * 20 characters, each of which must stand in the main key table; its position there, modulo 10,
 * gives one digit. The digits in order are: product name, verify mode, product type, usage period,
 * the two-digit code of the highest iTunes version (iTunesVersionDictionary), the highest iOS major
 * version, the allowed device count, the last activation date (yyMMdd, 000000 for none), two
 * reserved digits and two check digits: the sum of the first 18 digits, each weighted by the
 * position in the main table of the key1, key2 and key3 characters in turn, modulo 100. A key that breaks any of these rules or
 * names an unknown value is refused.
 */
using System;
using System.Globalization;
using ToolsHelper.Entity;
using ToolsHelper.Enum;
using ToolsHelper.KeygenKey;

namespace ToolsHelper.RegisterInfo
{
    public class AnalyzeLincense
    {
        private const int LicenseLength = 20;

        private static AnalyzeLincense _instence;

        private LicenseInfoEntity _licenseInfo;

        private AnalyzeLincense()
        {
        }

        public static AnalyzeLincense getInstence()
        {
            if (_instence == null)
            {
                _instence = new AnalyzeLincense();
            }
            return _instence;
        }

        /// <summary>
        /// 最近一次解析成功的证书信息
        /// </summary>
        public LicenseInfoEntity GetLicenseInfo()
        {
            return _licenseInfo;
        }

        /// <summary>
        /// 解析证书
        /// </summary>
        /// <param name="license">序列号</param>
        /// <returns>序列号是否有效</returns>
        public bool AnalyzeLicenseInfo(string license)
        {
            _licenseInfo = null;
            if (string.IsNullOrEmpty(license))
            {
                return false;
            }
            string key = license.Replace("-", "").Trim().ToUpper();
            if (key.Length != LicenseLength)
            {
                return false;
            }

            int[] digits = new int[LicenseLength];
            for (int i = 0; i < LicenseLength; i++)
            {
                int index = Array.IndexOf(SecretKey.main, key[i]);
                if (index < 0)
                {
                    return false;
                }
                digits[i] = index % 10;
            }

            char[][] weights = { SecretKey.key1, SecretKey.key2, SecretKey.key3 };
            int sum = 0;
            for (int i = 0; i < LicenseLength - 2; i++)
            {
                char[] table = weights[i % weights.Length];
                sum += digits[i] * (Array.IndexOf(SecretKey.main, table[i % table.Length]) + 1);
            }
            if (sum % 100 != digits[18] * 10 + digits[19])
            {
                return false;
            }

            LicenseInfoEntity info = new LicenseInfoEntity();
            info.ProductName = (ProductNameEnum)digits[0];
            info.VerifyMode = (VerifyEnum)digits[1];
            info.ProductType = (ProductTypeEnum)digits[2];
            info.ProductUsedTimeLimit = (ProductUsedTimeLimitEnum)digits[3];
            if (!System.Enum.IsDefined(typeof(ProductNameEnum), info.ProductName) || info.ProductName == ProductNameEnum.Unknown
                || !System.Enum.IsDefined(typeof(VerifyEnum), info.VerifyMode) || info.VerifyMode == VerifyEnum.Unknown
                || !System.Enum.IsDefined(typeof(ProductTypeEnum), info.ProductType) || info.ProductType == ProductTypeEnum.Unknown
                || !System.Enum.IsDefined(typeof(ProductUsedTimeLimitEnum), info.ProductUsedTimeLimit) || info.ProductUsedTimeLimit == ProductUsedTimeLimitEnum.Unknown)
            {
                return false;
            }

            string iTunesCode = string.Concat(digits[4], digits[5]);
            if (iTunesCode != "00")
            {
                info.MaximumiTunesVersion = iTunesVersionDictionary.getInstence().GetiTunesVerByValue(iTunesCode);
                if (info.MaximumiTunesVersion == null)
                {
                    return false;
                }
            }
            int iosMajor = digits[6] * 10 + digits[7];
            if (iosMajor > 0)
            {
                info.MaximumIOSVersion = iosMajor + ".9.9.0";
            }
            info.AllowActivateDeviceNum = digits[8] * 10 + digits[9];

            string date = string.Concat(digits[10], digits[11], digits[12], digits[13], digits[14], digits[15]);
            DateTime lastDate;
            if (date == "000000")
            {
                info.CheckiTunesIOSTimeLimit = false;
            }
            else if (DateTime.TryParseExact(date, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDate))
            {
                info.FinallyActivationTimeLimit = lastDate.ToString("yyyy-MM-dd");
            }
            else
            {
                return false;
            }
            // digits 16 and 17 are reserved

            _licenseInfo = info;
            return true;
        }
    }
}
