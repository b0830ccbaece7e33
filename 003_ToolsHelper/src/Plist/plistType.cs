namespace ToolsHelper.Plist
{
    /// <summary>
    /// 文本类型.
    /// </summary>
    public enum plistType
    {
        /// <summary>
        /// 自动.
        /// </summary>
        Auto,

        /// <summary>
        /// 二进制.
        /// </summary>
        Binary,

        /// <summary>
        /// Xml格式.
        /// </summary>
        Xml,
    }
}
