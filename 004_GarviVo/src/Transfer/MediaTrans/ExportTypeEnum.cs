namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// iTunes资料库导出方式
    /// </summary>
    public enum ExportTypeEnum
    {
        /// <summary>
        /// 导出选中的歌曲
        /// </summary>
        Tracks,
        /// <summary>
        /// 导出一个播放列表
        /// </summary>
        SinglePlaylist,
        /// <summary>
        /// 重建整个资料库
        /// </summary>
        Rebuild
    }
}
