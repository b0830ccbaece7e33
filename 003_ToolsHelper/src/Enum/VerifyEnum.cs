using System;

namespace ToolsHelper.Enum
{
    /// <summary>
    /// 验证类型
    /// </summary>
    public enum VerifyEnum
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 本地验证.
        /// </summary>
        LocalVerify=1,

        /// <summary>
        /// 在线验证。
        /// </summary>
        OnLineVerify=2
    }
}
