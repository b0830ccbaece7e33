/*
 * Usage periods for a product. Values 1 to 6 rise with the length of the period, Unlimited is 7
 * and Unknown is 0.
 */
using System;

namespace ToolsHelper.Enum
{
    /// <summary>
    /// 产品使用期限
    /// </summary>
    public enum ProductUsedTimeLimitEnum
    {
        Unknown = 0,
        /// <summary>
        /// 半个月
        /// </summary>
        HalfMonth = 1,

        /// <summary>
        /// 1个月
        /// </summary>
        OneMonth = 2,

        /// <summary>
        /// 半年
        /// </summary>
        HalfYear = 3,
        /// <summary>
        /// 1年
        /// </summary>
        OneYear = 4,
        /// <summary>
        /// 2年
        /// </summary>
        TwoYears = 5,
        /// <summary>
        /// 3年
        /// </summary>
        ThreeYears = 6,

        /// <summary>
        /// 永久不限制
        /// </summary>
        Unlimited = 7
    }
}
