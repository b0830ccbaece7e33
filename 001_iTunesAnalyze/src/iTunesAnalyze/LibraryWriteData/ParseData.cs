/*
 * Plain data holders with no behaviour beyond property access. PlaylistTrack pairs a playlist name
 * with a music file path, ImportFileDiscrible describes one file being brought into the library,
 * and PlaylistDiscrible describes a playlist with its item numbers and match state.
 */
using System;
using System.Collections.Generic;

namespace iTunesAnalyze.LibraryWriteData
{
    public class PlaylistTrack
    {
        /// <summary>
        /// Both fields start as empty strings, so the properties return an empty string rather than
        /// null until assigned.
        /// </summary>
        private string _playlistname = "";
        private string _musicpath = "";

        public string Playlistname
        {
            get
            {
                return _playlistname;
            }
            set
            {
                _playlistname = value;
            }
        }

        public string Musicpath
        {
            get
            {
                return _musicpath;
            }
            set
            {
                _musicpath = value;
            }
        }

    }
    /// <summary>
    /// 导入资料包含
    /// </summary>
    public class ImportFileDiscrible
    {
        //当前文件路径
        public string FilePath { get; set; }
        //拷贝后的目标路径
        public string DestFilePath { get; set; }
        //是否需要拷贝到库中
        public bool IsCopy { get; set; }
        //如果在资料库中查到此歌曲需要增加曲目ID
        public int TrackID { get; set; }
        //库中是否已存在此歌曲
        public bool IsExsit { get; set; }
        public string TrackName { get; set; }
        public string TrackAlbum { get; set; }
        public string TrackArtist { get; set; }
        public int PlayedCount { get; set; }
        public int Rating { get; set; }
        /// <summary>
        /// Left unset, this holds default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime PlayedDate { get; set; }
        public string FileMd5 { get; set; }
        
        //系统中匹配库中已存在歌曲的路径
        public string MatchediTunesTrackPath { get; set; }
    }
    public class PlaylistDiscrible
    {
        public string PlaylistName { get; set; }
        public long PlaylistID { get; set; }
        public bool IsSystemPlaylist { get; set; }
        /// <summary>
        /// There is no initializer, so Items is null until a caller assigns a list.
        /// </summary>
        public List<int> Items { get; set; }
        //0：未匹配 -1：不匹配 1：匹配
        public int IsSuccess { get; set; }
    }
}
