/*
 * Lists the product names with fixed numbers. Unknown is 0, so a default or unset value of this
 * enum reads as Unknown.
 */
using System;


namespace ToolsHelper.Enum
{
    /// <summary>
    /// 产品名类型
    /// </summary>
    public enum ProductNameEnum
    {
        Unknown = 0,
        /// <summary>
        /// AnyTrans.
        /// </summary>
        AnyTrans = 1,

        /// <summary>
        /// PodTrans.
        /// </summary>
        PodTrans=2,

        /// <summary>
        /// PhoneTrans.
        /// </summary>
        PhoneTrans=3,

        /// <summary>
        /// PhoneClean.
        /// </summary>
        PhoneClean=4,

        /// <summary>
        /// AppTrans.
        /// </summary>
        AppTrans=5
    }
}
