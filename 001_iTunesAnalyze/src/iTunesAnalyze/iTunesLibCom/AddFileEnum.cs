/*
 * Selects which kind of content an add-file operation targets, numbered 0 to 2.
 */
namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// iTunes增加文件类型
    /// </summary>
    public enum AddFileEnum
    {
        Media = 0,//-&&--增加视频--音乐文件
        App = 1,//--增加App应用--iTunes 11.1版本以后
        iBooks = 2//--增加iBooks--iTunes 11.1以后新增功能
    }
}
