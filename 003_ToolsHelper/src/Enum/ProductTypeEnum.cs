/*
 * Product billing categories. Unknown=0 is the default value.
 */
using System;

namespace ToolsHelper.Enum
{
    /// <summary>
    /// 产品类型
    /// </summary>
    public enum ProductTypeEnum
    {
        Unknown = 0,
        Charge = 1,
        Gifts =2,
        Giveaway = 3
    }
}
