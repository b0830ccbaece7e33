/*
 * Extends the device-to-device transfer so that the source's playlists are rebuilt on the
 * destination. CreateTrack lets the base class handle each track, then adds the result to every
 * destination playlist whose source counterpart contains the track, creating playlists the first
 * time they are needed. AddPlaylist creates the playlists themselves and records each one in
 * ResultList as created or existing. Both follow the same name rule: an existing playlist that
 * isn't user-defined is not reused, and the name with "1" appended is used instead.
 */
using System.Collections.Generic;
using GarviVo.CommonEnum;
using ToolsHelper.SysLog;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Exceptions;
using ToolsHelper.RegisterInfo;

namespace GarviVo.Transfer.MediaTrans
{
    public class BetweenDevicesWithPlaylist : BetweenDevices
    {
        #region Construction
        /// <summary>
        /// Both constructors pass the all-media category to the base. The second one also forwards
        /// the rating and play-count flag.
        /// </summary>
        public BetweenDevicesWithPlaylist(string sidentify, string didentify, List<Track> copyData, List<Playlist> playlists)
            : base(sidentify, didentify, copyData, Nodes.Category_AllMedia)
        {
            _sourcePlaylists = playlists;
        }
         public BetweenDevicesWithPlaylist(string sidentify, string didentify, List<Track> copyData, List<Playlist> playlists, bool containRatingAndPlayCount)
            : base(sidentify, didentify, copyData, Nodes.Category_AllMedia, containRatingAndPlayCount)
        {
            _sourcePlaylists = playlists;
        }
        #endregion

        #region Protected function

        /// <summary>
        /// Returns the base result unchanged. Playlists are touched only when the base succeeds,
        /// and the playlist steps never change the return value.
        /// </summary>
        protected override bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, Track item, ref bool IsOutofSpace, out Track DesTrack)
        {
            if (base.CreateTrack(ref TotalCount, ref SuccessAnalyCount, ref CompletedTrackList, CurrentIndex, item, ref IsOutofSpace, out DesTrack))
            {
                if (_sourcePlaylists != null && _sourcePlaylists.Count > 0)
                {
                    // Source playlists that hold this item. A track that is in none of them gets
                    // no playlist work.
                    List<Playlist> find = _sourcePlaylists.FindAll(p => p.ContainsTrack(item));
                    foreach (var play in find)
                    {
                        Playlist playlist = pod.Playlists.GetPlaylistByName(play.Name);
                        if (playlist == null)
                        {
                            playlist = pod.Playlists.Add(play.Name);
                            ResultList.PlaylistSuccessCount+=1;
                            ResultList.RecordPlaylistReult(play.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                        }
                        else if (!playlist.IsUserDefinedPlaylist)
                        {
                            // For example, a source "Music" goes to "Music1" when the
                            // destination's "Music" is not user-defined. An existing "Music1" is
                            // reused without checking its kind.
                            playlist = pod.Playlists.GetPlaylistByName(play.Name + "1");
                            if (playlist == null)
                            {
                                playlist = pod.Playlists.Add(play.Name + "1");
                                ResultList.PlaylistSuccessCount += 1;
                                // The result is recorded under the source name even though the
                                // playlist was created under the suffixed name.
                                ResultList.RecordPlaylistReult(play.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                            }
                        }
                        // DesTrack comes from the base's out parameter. When it is null, the add
                        // is skipped.
                        if (DesTrack != null)
                        {
                            playlist.AddTrack(DesTrack);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        protected override void AddPlaylist()
        {
            // Unlike CreateTrack, an existing target is counted and recorded as Exist instead of
            // being reused silently. A source name that appears twice finds the first one's
            // playlist and is reported as existing.
            foreach (var sp in _sourcePlaylists)
            {
                Playlist playlist = pod.Playlists.GetPlaylistByName(sp.Name);
                if (playlist == null)
                {
                    playlist = pod.Playlists.Add(sp.Name);
                    ResultList.PlaylistSuccessCount += 1;
                    ResultList.RecordPlaylistReult(sp.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                }
                else if (!playlist.IsUserDefinedPlaylist)
                {
                    playlist = pod.Playlists.GetPlaylistByName(sp.Name + "1");
                    if (playlist != null)
                    {
                        ResultList.PlaylistExsitCount+=1;
                        ResultList.RecordPlaylistReult(sp.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                    }
                    else
                    {
                        playlist = pod.Playlists.Add(sp.Name + "1");
                        ResultList.PlaylistSuccessCount += 1;
                        ResultList.RecordPlaylistReult(sp.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                    }
                }
                else
                {
                    ResultList.PlaylistExsitCount += 1;
                    ResultList.RecordPlaylistReult(sp.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                }
            }
        }

        #endregion
    }
}
