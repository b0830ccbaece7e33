/*
 * Search-scope and window-state choices for driving the player.
 */
namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// Members follow the order of ITPlaylistSearchField, so an integer cast maps each one to its
    /// counterpart.
    /// </summary>
    public enum SearechEnum
    {
        SearchFieldAll, //ITPlaylistSearchFieldAll 搜索播放列表中的所有字段
        SearchFieldVisible,	//搜索可见字段
        SearchFieldArtists,	//搜索艺术家
        SearchFieldAlbums,	//搜索唱片集名称
        SearchFieldComposers,//搜索作曲家名称
        SearchFieldSongNames //搜索歌曲名称
    }

    public enum WindowType
    {
        Minimized,//最小化
        Maximized,//最大化
        Zoomed,//中等大小
        Visible//可见
    }
}
