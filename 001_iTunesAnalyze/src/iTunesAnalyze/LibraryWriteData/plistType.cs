namespace iTunesAnalyze.LibraryWriteData
{
    /// <summary>
    /// * plist类型
    /// </summary>
    public enum plistType
    {
        //
        // 摘要:
        //     自动选择格式
        Auto,
        //
        // 摘要:
        //     二进制文件
        Binary,
        //
        // 摘要:
        //     词条文件（xml）
        Xml
    }
}
