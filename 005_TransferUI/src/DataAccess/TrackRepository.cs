/*
 * Loads the tracks and playlists of a connected iPod, found by key through CIPodManager, and turns
 * them into entity lists for the UI. QueryMediaOrPlayList and ReloadTrackWithAirSync refresh the
 * device's music, build the list through GetTrackListByMediaType, store it in TrackEnittyList and
 * then call EndSync. GetTrackListByMediaType joins normal and purchased tracks and filters them by
 * the selected category. The playlist category fills PlayEntityList instead, and
 * GetPlayListMediaData later reads that list, so a playlist query must run before playlist
 * contents can be looked up. CreateInstence hands every caller one shared repository, so all of
 * them see the same lists.
 */
using GarviVo;
using GarviVo.CPod;
using GarviVo.Databinding;
using GarviVo.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.Linq;
using TransferUI.Model.Entity;
using TransferUI.Utilities;

namespace TransferUI.DataAccess
{
    public class TrackRepository
    {
        /// <summary>
        /// Replaced by each query's result, so it becomes null after a playlist-category query, an
        /// unmatched category, or a device with no track list.
        /// </summary>
        private List<TrackEntity> _trackEnittyList;

        public List<TrackEntity> TrackEnittyList
        {
            get { return _trackEnittyList; }
        }

        public IPod pod;

        #region 播放列表

        /// <summary>
        /// Rebuilt only by the playlist branch of GetTrackListByMediaType and read by
        /// GetPlayListMediaData to find a playlist by Id.
        /// </summary>
        private List<PlayListEntity> _playEntityList;

        public List<PlayListEntity> PlayEntityList
        {
            get { return _playEntityList; }
            set { _playEntityList = value;}
        }
        #endregion

        #region 初始化仓储
        private static TrackRepository _instence;
        /// <summary>
        /// The first call creates the instance and later calls return that same object.
        /// </summary>
        public static TrackRepository CreateInstence()
        {
            if(_instence == null)
            {
                _instence = new TrackRepository();
            }
            return _instence;
        }
        #endregion

        #region 查询媒体列表
        /// <summary>
        /// 查询媒体列表
        /// </summary>
        /// <param name="IdentifyKey"></param>
        /// <param name="SelectType"></param>
        /// <param name="IsRefresh"></param>
        public void QueryMediaOrPlayList(string IdentifyKey, LeftTreeNodesEnum SelectType, bool IsRefresh)
        {
            // If no iPod matches the key, nothing is refreshed and TrackEnittyList keeps its
            // previous value.
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(IdentifyKey);
            if(ipod != null)
            {
                // With IsRefresh false the lists are rebuilt from the data the device object
                // already holds.
                if(IsRefresh)
                {
                    ipod.RefreshMusic();
                }
                LeftTreeNodesEnum type = SelectType;
                _trackEnittyList = GetTrackListByMediaType(ipod, type);
                ipod.EndSync();
            }

        }

        /// <summary>
        /// 查询媒体列表
        /// </summary>
        /// <param name="IdentifyKey"></param>
        /// <param name="SelectType"></param>
        public void ReloadTrackWithAirSync(string IdentifyKey, LeftTreeNodesEnum SelectType)
        {
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(IdentifyKey);
            if (ipod != null)
            {
                // Unlike QueryMediaOrPlayList, this method always refreshes, and it uses the
                // AirSync variant of the refresh.
                ipod.RefreshMusicWithAirSync();
                LeftTreeNodesEnum type = SelectType;
                _trackEnittyList = GetTrackListByMediaType(ipod, type);
                ipod.EndSync();
            }

        }

        /// <summary>
        /// 根据媒体类型筛选媒体列表
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="selectType"></param>
        /// <returns></returns>
        public List<TrackEntity> GetTrackListByMediaType(IPod ipod, LeftTreeNodesEnum selectType)
        {
            List<TrackEntity> TrackEntityList = null;
            if (ipod != null)
            {
                 List<Track> TrackList = null;
                if(ipod.Tracks != null)
                {
                    // ToList copies the binding list, so appending purchases below does not add
                    // them to ipod.Tracks itself.
                    TrackList = ipod.Tracks.BindingList.ToList();
                }
                if(ipod.Purchase != null)
                {
                    AddPurchaseInlist(TrackList, ipod.Purchase.PurchasesTracks);
                }
                if(TrackList != null)
                {
                    switch (selectType)
                    {
                            //音乐
                        case LeftTreeNodesEnum.Category_Music:

                            // AudioAndVideo tracks count as music here, while TVAndMusic tracks
                            // appear only under TV shows.
                            TrackEntityList = TrackList.Where(t=>t.MediaType == MediaType.Audio || t.MediaType == MediaType.AudioAndVideo).Select(t=>new TrackEntity(t)).ToList();
                            break;
                            //电影
                        case LeftTreeNodesEnum.Category_Movies:

                            TrackEntityList = TrackList.Where(t=>t.MediaType == MediaType.Video).Select(t=>new TrackEntity(t)).ToList();
                            break;
                            //电视节目
                        case LeftTreeNodesEnum.Category_TVShow:
                            TrackEntityList = TrackList.Where(t => t.MediaType == MediaType.TVShow || t.MediaType == MediaType.TVAndMusic).Select(t => new TrackEntity(t)).ToList();
                            break;
                            //MV
                        case LeftTreeNodesEnum.Category_MusicVideo:
                            TrackEntityList = TrackList.Where(t=>t.MediaType == MediaType.MusicVideo).Select(t=>new TrackEntity(t)).ToList();
                            break;
                            //播客
                        case LeftTreeNodesEnum.Category_PodCasts:
                            TrackEntityList = TrackList.Where(t=>t.MediaType == MediaType.Podcast || t.MediaType == MediaType.VideoPodcast).Select(t=>new TrackEntity(t)).ToList();
                            break;
                            //itunesu
                        case LeftTreeNodesEnum.Category_iTunesU:
                            // All three iTunes U media types, including the group type, are shown
                            // together in one category.
                            TrackEntityList = TrackList.Where(t=>t.MediaType == MediaType.iTunesUGroup 
                                || t.MediaType == MediaType.iTunesU 
                                || t.MediaType == MediaType.iTunesUVideo).Select(t=>new TrackEntity(t)).ToList();
                            break;
                            //有声读物
                        case LeftTreeNodesEnum.Category_Audiobook:
                            TrackEntityList = TrackList.Where(t=>t.MediaType == MediaType.Audiobook).Select(t=>new TrackEntity(t)).ToList();
                            break;
                            //铃声
                        case LeftTreeNodesEnum.Category_Ringtone:
                            TrackEntityList = TrackList.Where(t => t.MediaType == MediaType.Ringtone).Select(t => new TrackEntity(t)).ToList(); 
                            break;
                            //ibooks
                        case LeftTreeNodesEnum.Category_iBooks:
                            TrackEntityList = TrackList.Where(t => t.MediaType == MediaType.Books 
                                || t.MediaType == MediaType.PDFBooks).Select(t => new TrackEntity(t)).ToList();
                            break;
                            //播放列表
                        case LeftTreeNodesEnum.Category_Playlist:
                            // This branch leaves TrackEntityList null and returns it, so callers
                            // get no track list for the playlist category. If the device has no
                            // playlists, PlayEntityList keeps its old contents.
                            if (ipod.Playlists.BindingList != null && ipod.Playlists.BindingList.Count > 0)
                            {
                                if(PlayEntityList != null)
                                {
                                    // Emptied first so that if every playlist is filtered out
                                    // below, PlayEntityList stays empty rather than showing
                                    // another query's playlists.
                                    PlayEntityList.Clear();
                                }
                                 #region 找标准播放列表
                                 // Audiobook, iTunes U and voice memo playlists are left out. Only
                                 // the remaining playlists are listed.
                                 List<Playlist> playerList = ipod.Playlists.BindingList.FindAll(p => p.IsAudiobookPlaylist == false
                                     && p.IsiTunesUPlaylist == false && p.IsVoiceMemoPlaylist == false).ToList();

                                 if (playerList != null && playerList.Count > 0)
                                 {

                                     #region 以标准播放列表开头
                                     Playlist list = playerList.Find((p => p.IsMaster == true));
                                     playerList.Remove(list);
                                     // OrderByDescending on a bool puts true first and is stable.
                                     // For example, [A, Master, S(smart), B] becomes [S, A, B]
                                     // after the master is removed, and then [Master, S, A, B]
                                     // after the insert below.
                                     playerList = playerList.OrderByDescending(p => p.IsSmartPlaylist).ToList();
                                        

                                     playerList.Insert(0, list);
                                     PlayEntityList = playerList.Select(p => new PlayListEntity(p)).ToList();
                                        #endregion
                                 }
                                 #endregion
                            }
                            break;

                            

                        default:
                            break;
                    }
                }
                
            }
            return TrackEntityList;
        }

        /// <summary>
        /// Appends purchased tracks to the end of TrackList in their own order. A null or empty
        /// purchase list leaves TrackList unchanged.
        /// </summary>
        private void AddPurchaseInlist(List<Track> TrackList, List<Track> PurchasesTrackList)
        {
            if (null != PurchasesTrackList && PurchasesTrackList.Count() > 0)
            {
                foreach (Track track in PurchasesTrackList)
                { 
                    TrackList.Add(track);
                }
            }
        }
        #endregion

        #region 根据列表筛选媒体
        /// <summary>
        /// 根据列表筛选媒体
        /// </summary>
        /// <param name="id"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public List<TrackEntity> GetPlayListMediaData(long id, string searchText)
        {
           // Returns null when there are no playlists, when no playlist has the given id, or when
           // the playlist has no media. Otherwise it returns a list, which may be empty if every
           // track is filtered out.
           List<TrackEntity> TrackEntityList = null;


           if(PlayEntityList == null || PlayEntityList.Count == 0)
           {
               return null;
           }
           PlayListEntity _playEntity = PlayEntityList.Find(p => p.Id == id);
           if(_playEntity == null)
           {
               return null;
           }

           DataBoundList<Track> _playListMediaList = _playEntity.PlayListMediaList;
           if (_playListMediaList == null || _playListMediaList.Count == 0)
           {
               return null;

           }
           TrackEntityList = new List<TrackEntity>();

           List<Track> SelectedList = null;

           // A null searchText skips the title filter. An empty string keeps every title, because
           // Contains("") is true.
           if (searchText == null)
           {
               SelectedList = _playListMediaList.FindAll(t =>
                                       t.MediaType != MediaType.Books
                                       && t.MediaType != MediaType.Ringtone
                                       && t.MediaType != MediaType.PDFBooks);
           }

           else
           {
               // Both sides are lowercased, so the match is a case-insensitive substring. For
               // example, "love" matches "Lovesong".
               searchText = searchText.ToLower();
               // Books, PDF books and ringtones are always dropped from playlist contents, whether
               // or not there is a search.
               SelectedList = _playListMediaList.FindAll(t => t.MediaType != MediaType.Books
                                      && t.MediaType != MediaType.Ringtone
                                      && t.MediaType != MediaType.PDFBooks
                                      &&t.Title.ToLower().Contains(searchText));
           }
           if (SelectedList != null && SelectedList.Count > 0)
           {

               foreach (Track track in SelectedList)
               {
                   TrackEntity te = new TrackEntity(track);
                   TrackEntityList.Add(te);
               }
           }

                return TrackEntityList;
        }
        #endregion
    }
}
