/*
 * Licence keys follow the maker's own key scheme, which is not part of this project,
 * so every key is refused here and the program stays the unregistered trial.
 */
using ToolsHelper.Entity;

namespace ToolsHelper.RegisterInfo
{
    public class AnalyzeLincense
    {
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
            return false;
        }
    }
}
