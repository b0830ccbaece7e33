/*
 * Holds license settings as plain read-write properties: product name, verify mode, product type,
 * usage time limit, the highest supported iTunes and iOS versions, how many devices may activate,
 * and a final activation time limit. Every property stores and returns its backing field
 * unchanged, with no checks. A new instance has empty version and time-limit strings, the
 * iTunes/iOS check flag set to true, zero for the device count and the zero value of each enum.
 */
using ToolsHelper.Enum;

namespace ToolsHelper.Entity
{
    /// <summary>
    /// 证书信息实体类
    /// </summary>
    public class LicenseInfoEntity
    {
        #region 字段
        private ProductNameEnum _productName;
        private VerifyEnum _verifyMode;
        private ProductTypeEnum _productType;
        private ProductUsedTimeLimitEnum _productUsedTimeLimit;
        /// <summary>
        /// Defaults to 0, and the setter accepts any int, negative values included.
        /// </summary>
        private int _allowActivateDeviceNum;
        #endregion

        #region 属性
        public ProductNameEnum ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public VerifyEnum VerifyMode
        {
            get { return _verifyMode; }
            set { _verifyMode = value; }
        }

        public ProductTypeEnum ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }

        public ProductUsedTimeLimitEnum ProductUsedTimeLimit
        {
            get { return _productUsedTimeLimit; }
            set { _productUsedTimeLimit = value; }
        }
        /// <summary>
        /// 产品支持的最大iTunes版本
        /// </summary>
        public string MaximumiTunesVersion
        {
            get { return _maximumiTunesVersion; }
            set { _maximumiTunesVersion = value; }
        }
        /// <summary>
        /// 产品支持的最大IOS版本
        /// </summary>
        public string MaximumIOSVersion
        {
            get { return _maximumIOSVersion; }
            set { _maximumIOSVersion = value; }
        }
        /// <summary>
        /// 允许激活的设备号
        /// </summary>
        public int AllowActivateDeviceNum
        {
            get { return _allowActivateDeviceNum; }
            set { _allowActivateDeviceNum = value; }
        }
        /// <summary>
        /// 最终激活时间限制
        /// </summary>
        public string FinallyActivationTimeLimit
        {
            get { return _finallyActivationTimeLimit; }
            set { _finallyActivationTimeLimit = value; }
        }
        /// <summary>
        /// 此许可密钥如果需要使用iTunes或者iOS的时候是否检测iTunes和iOS
        /// 版本能否被此许可密钥所控制。
        /// </summary>
        public bool CheckiTunesIOSTimeLimit
        {
            get { return _checkiTunesIOSTimeLimit; }
            set { _checkiTunesIOSTimeLimit = value; }
        } 
        #endregion

        #region 私有字段
        /// <summary>
        /// These initializers run on construction even though they sit after the properties, so the
        /// getters return an empty string rather than null until a value is set.
        /// </summary>
        private string _maximumiTunesVersion = "";
        private string _maximumIOSVersion = "";

        private string _finallyActivationTimeLimit = "";
        private bool _checkiTunesIOSTimeLimit = true;
        #endregion
    }
}
