/*
 * Creates playlists in the iTunes library and adds files to them through the COM object held by
 * the base class. The constructor starts iTunes at once, so helpers that skip InitiTunesInstence
 * still find itApp set. Playlists are found by name in the library source's playlist collection.
 * AddTrackToPlaylist keeps the last playlist it found and reuses it while calls keep naming the
 * same one, so adding many tracks to one list needs only one lookup.
 */
using System;
using iTunesAnalyze.iTunesLibCom.Model;
using iTunesLib;
using iTunesAnalyze.Util;

namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    ///  iTunes软件Playlist对象操作控制
    /// </summary>
    public class PlaylistCOM : iTunesLibCOM
    {
        /// <summary>
        /// Cache for AddTrackToPlaylist; its Name is compared with the requested model's Name to
        /// decide whether to search again.
        /// </summary>
        private IITPlaylist _currPlaylist = null;

        /// <summary>
        /// 初始化
        /// </summary>
        public PlaylistCOM()
        {
            InitiTunesInstence();
        }

        /// <summary>
        /// 检查Playlist是否存在
        /// </summary>
        /// <param name="playlistName">播放列表名称</param>
        /// <returns>　true：存在　false:不存在</returns>
        public bool CheckPlayListIsExist(string playlistName)
        {
            bool isexist = false;
            InitiTunesInstence();
            IITPlaylistCollection iplc = itApp.LibrarySource.Playlists;
            if (iplc == null)
            {
                return false;
            }
            // The collection indexer finds the playlist by name, and a null result means no
            // playlist has that name.
            IITPlaylist currPlaylist = iplc[playlistName];
            if (currPlaylist != null)
            {
                isexist = true;
            }
            else
            {
                isexist = false;
            }
            return isexist;
        }

        /// <summary>
        /// 创建一个指定名称的播放列表
        /// </summary>
        /// <param name="playlistName">播放列表名称</param>
        /// <returns></returns>
        public PlaylistModel CreatePlayList(string playlistName)
        {
            PlaylistModel pm = null;
            InitiTunesInstence();
            // A null COM result yields a null model; otherwise only index, name and id are copied
            // into the model.
            IITPlaylist currPlaylist = itApp.CreatePlaylist(playlistName);
            if (currPlaylist != null)
            {
                pm = new PlaylistModel();
                pm.Index = currPlaylist.Index;
                pm.Name = currPlaylist.Name;
                pm.PlaylistID = currPlaylist.playlistID;
            }
            return pm;
        }

        /// <summary>
        /// Relies on itApp already being set, which the constructor ensures.
        /// </summary>
        private IITPlaylist SearchPlaylist(string playlistName)
        {
            IITPlaylistCollection iplc = itApp.LibrarySource.Playlists;
            if (iplc == null)
            {
                return null;
            }
            return iplc[playlistName];
        }

        /// <summary>
        /// 添加单曲到指定Playlist
        /// </summary>
        /// <param name="filePath">文件目录</param>
        /// <param name="playlistItem">Itunes播放列表对象</param>
        /// <returns></returns>
        public bool AddTrackToPlaylist(string filePath, PlaylistModel playlistItem)
        {
            if (playlistItem == null)
            {
                return false;
            }
            if (_currPlaylist == null)
            {
                _currPlaylist = SearchPlaylist(playlistItem.Name);
            }
            else
            {
                // A different name replaces the cache, while a second track for the same name
                // reuses it without another lookup.
                if (_currPlaylist.Name != playlistItem.Name)
                {
                    _currPlaylist = SearchPlaylist(playlistItem.Name);
                }
            }
            if (_currPlaylist == null)
            {
                return false;
            }

            // Only a user playlist accepts files, and any other playlist kind yields false.
            // A non-null status from AddFile is taken as success.
            IITUserPlaylist userPlaylist = _currPlaylist as IITUserPlaylist;
            if (userPlaylist == null)
            {
                return false;
            }
            IITOperationStatus operationStatus = userPlaylist.AddFile(filePath);
            if (operationStatus != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 控制itunes窗口最小化
        /// </summary>
        /// <returns></returns>
        public override bool SetiTunesWindowMinmized()
        {
            // Passes true so the window is minimized; the result is false when iTunes has no
            // browser window or setting the flag fails.
            return ControliTunesBrowserWindow(WindowType.Minimized, true);
        }
    }
}
