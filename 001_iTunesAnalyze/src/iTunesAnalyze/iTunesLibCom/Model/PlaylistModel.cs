/*
 * Plain data holder describing one iTunes playlist: its COM object, position, name, id, track
 * count and kind. PlaylistCOM.CreatePlayList fills only Index, Name and PlaylistID, so in the
 * models it returns, ItPlayList stays null and TrackCount and PlayKind stay 0. Name is also the
 * key PlaylistCOM uses to find the live playlist again when it adds tracks.
 */
using System;
using iTunesLib;

namespace iTunesAnalyze.iTunesLibCom.Model
{
    /// <summary>
    /// Itunes播放列表对象
    /// </summary>
    public class PlaylistModel
    {
        private IITPlaylist _itPlayList;

        private int _index;
        /// <summary>
        /// Starts empty so comparing it with a COM playlist name never meets null unless a caller
        /// sets it.
        /// </summary>
        private string _name = "";
        private int _playlistID;
        private int _trackCount;
        private int _playKind;

        /// <summary>
        /// COM对象
        /// </summary>
        public IITPlaylist ItPlayList
        {
            get { return _itPlayList; }
            set { _itPlayList = value; }
        }

        /// <summary>
        /// 索引
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// playlist名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 播放列表ID
        /// </summary>
        public int PlaylistID
        {
            get { return _playlistID; }
            set { _playlistID = value; }
        }

        /// <summary>
        /// 曲目数量
        /// </summary>
        public int TrackCount
        {
            get { return _trackCount; }
            set { _trackCount = value; }
        }

        /// <summary>
        /// 播放列表类型
        /// </summary>
        public int PlayKind
        {
            get { return _playKind; }
            set { _playKind = value; }
        }
    }
}
