/*
 * The UI's own enums: left-menu categories (their names are also the string-resource keys of the
 * menu titles), dialog buttons, the iTunes check done at start, job directions, the list layout,
 * filter columns, affiliate URL slots and the no-device panel states.
 */
namespace TransferUI.Utilities
{
    /// <summary>
    /// 左侧菜单的分类；名称即菜单标题的资源键
    /// </summary>
    public enum LeftTreeNodesEnum
    {
        Default,
        Category_Summary,
        Category_Playlist,
        Category_AllMedia,
        Category_Music,
        Category_Movies,
        Category_TVShow,
        Category_MusicVideo,
        Category_PodCasts,
        Category_iTunesU,
        Category_Audiobook,
        Category_Ringtone,
        Category_iBooks,
        Category_Photos,
        Category_VoiceMemos,
        Category_Applications,
        Category_FileSystem,
        Category_Storage,
        Category_iTunesAllLib,
        Category_iTunesLib,
        Category_iTunesLibPlayList,
    }

    /// <summary>
    /// 消息框的按钮
    /// </summary>
    public enum ButtonType
    {
        NoButton,
        Ok,
        OkCancel,
        Yes,
        YesNO,
    }

    /// <summary>
    /// 启动时iTunes检查的结果
    /// </summary>
    public enum DowniTunesType
    {
        None,
        NoneiTunes,
        NeedUpdate,
        Phishing,
        UpgradeSoftWare,
        InstallDriver,
        InstalliTunes,
    }

    /// <summary>
    /// 传输操作：导入设备、导出到电脑、导出到iTunes、设备到设备
    /// </summary>
    public enum OperatingType
    {
        Import,
        toPC,
        toiTunes,
        toDevice,
    }

    /// <summary>
    /// 免费版提示窗口针对的功能
    /// </summary>
    public enum UseTypeEnum
    {
        None,
        toDevice,
        toiTunes,
        iWizard,
    }

    /// <summary>
    /// 媒体列表的布局：普通列表或按分类筛选
    /// </summary>
    public enum ViewLayout
    {
        Routine,
        Filter,
    }

    public enum FilterType
    {
        genre,
        artist,
    }

    /// <summary>
    /// 渠道文件中可替换的链接
    /// </summary>
    public enum ReplaceEnum
    {
        Buy,
        Upgrade,
        ContactT,
        ContactU,
        ProductPageU,
        HomePageT,
        HomePageU,
        SupportT,
        SupportU,
        GuideT,
        GuideU,
        ReviewU,
    }

    /// <summary>
    /// 无设备面板显示的状态
    /// </summary>
    public enum DeviceConnectType
    {
        noconnect,
        connecting,
        preparedate,
        loadingview,
    }

    /// <summary>
    /// 关闭启动窗口的原因
    /// </summary>
    public enum ConnectOrder
    {
        Time,
    }

    /// <summary>
    /// 删除操作针对的列表
    /// </summary>
    public enum Operation
    {
        Media,
        PlayList,
        Filter,
    }
}
