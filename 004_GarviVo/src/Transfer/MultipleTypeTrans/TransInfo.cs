using System.Collections.Generic;
using GarviVo.Applications;
using GarviVo.Parsers.iTunesDB;
using IPhoneConnector;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// 批量传输中一个类别要传输的内容
    /// </summary>
    public class TransInfo
    {
        /// <summary>
        /// 设备上的歌曲
        /// </summary>
        public List<Track> Tracklist { get; set; }

        /// <summary>
        /// iTunes资料库中的歌曲
        /// </summary>
        public List<iTunesAnalyze.Entity.Track> iTunesTracklist { get; set; }

        public List<ApplicationEntry> Applist { get; set; }

        public ArchiveTypeEnum AppArchiveType { get; set; }

        /// <summary>
        /// 是否同时传输评级和播放次数
        /// </summary>
        public bool RatingAndPlaycounts { get; set; }
    }
}
