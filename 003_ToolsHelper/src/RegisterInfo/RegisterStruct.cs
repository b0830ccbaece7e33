/*
 * Registration types: the application name, the key state record, upgrade levels, the registry
 * value names and the program billing type. KeyState is a plain value type, so a new instance has
 * every field 0 and valid set to false.
 */
namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// 应用程序名类型
    /// </summary>
    public enum AppNameEnum
    {
        TransPhone,
    }



    public struct KeyState
    {
        public int activiate;
        public int license;
        public int quota;
        public int duration;
        public int timelimitation;
        public int versiolimitation;
        public int version1;
        public int version2;
        public int version3;
        public int year;
        public int month;
        public int day;
        public bool valid;
        public int reserved1;
        public int reserved2;
        public int reserved3;
    }

    /// <summary>
    /// 升级标志
    /// </summary>
    public enum ProgramUpgradeEnum
    {
        /// <summary>
        /// 完全升级
        /// </summary>
        FullyUpgraded = 0,

        /// <summary>
        /// 半升级
        /// </summary>
        SemiUpgrade = 1,

        /// <summary>
        /// 不升级
        /// </summary>
        DoNotUpgrade = 2
   
    }

    /// <summary>
    /// 注册表健
    /// </summary>
    public enum RegKeyEnum:int
    {
        /// <summary>
        /// The numbers are fixed explicitly from 0 to 11, so reordering the members keeps their
        /// values.
        /// </summary>
        calriVio = 0,
        Profile=1,
        SerialNumber=2,
        AppName=3,
        VersionNumber=4,
        RegDateTime=5,
        ImportNum=6,
        ExportNum=7,
        DeleteNum=8,

        ImportAppNum=9,
        ExportAppNum=10,

        /// <summary>
        /// 这个参数是用来向注册表中写入软件的其它信息的
        /// </summary>
        SoftData=11
    }

    /// <summary>
    /// The numbering here differs from ProductTypeEnum: Charge is 0 here but 1 there, so a value
    /// cannot be cast from one enum to the other.
    /// </summary>
    public enum ProgramType
    {
        /// <summary>
        /// 收费
        /// </summary>
        Charge = 0,

        /// <summary>
        /// 赠送
        /// </summary>
        Gifts = 1,

        /// <summary>
        /// 活动赠送
        /// </summary>
        Giveaway = 2,

        /// <summary>
        /// 免费
        /// </summary>
        Free = 3,

        /// <summary>
        /// Editions of other builds of the program that the shared transfer code and the UI check for; numbered
        /// from 4, so no edition of this build equals them.
        /// </summary>
        TheFree = 4,
        FREE_Version = 5,
        Trial = 6,
        Lite = 7,
        PodLite = 8,
        Limit = 9,
        Online = 10,
        Single_Version = 11,
        SoftwareUpdate = 12,
        SyncTunesBasic = 13,
        JailBreakExportApp = 14,
        IAP_STD = 15,
        iBackupper = 16,
        ITransShare = 17,
        Express = 18,
        AppPro = 19,
        TransAnyCopy = 20,
        ADBFlashTool = 21,
        TransferPicker = 22,
        PSAll = 23,
        Full = 24
    }
}
