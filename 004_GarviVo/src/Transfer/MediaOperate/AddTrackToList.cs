/*
 * Adds tracks to one playlist on a device and then saves the change. InitProcedure finds the
 * device by its key and starts a sync, or raises a completion message and returns false when no
 * device is found. An empty list or a playlist id of 0 sets threadBreak, so DoProcedure only
 * saves. DoProcedure looks up each given track in the device's track list by DBId and adds the
 * device's own track object to the playlist.
 */
using System;
using System.Collections.Generic;
using GarviVo.CPod;

using GarviVo.Parsers.iTunesSD;

using System.Data.SQLite;
using System.Security.Cryptography;
using ToolsHelper.SysLog;
using GarviVo.Parsers;
using GarviVo.Parsers.iTunesDB;
using System.Linq;



namespace GarviVo.Transfer.MediaOperate
{
    /// <summary>
    /// add tracks to a playlist
    /// </summary>
    public class AddTrackToList: AbstractProcedure
    {

        List<Track> TrackList;
        //待添加到的播放列表
        long PlaylistID;
        public AddTrackToList(string identify, List<Track> trackList,long playlistID)
         
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            TrackList=trackList;
            PlaylistID=playlistID;
        }

   
        

        protected override bool InitProcedure()
        {
            if (this.pod != null)
            {
                this.pod.StartSync();
            }
            else
            {
                this.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }
            // Any one of these three conditions skips the adding step, but the method still
            // returns true.
            if ((TrackList == null) || TrackList.Count() == 0 || this.PlaylistID == 0)
            {
                threadBreak = true;
            }
           
            return true;
        }


        protected override void DoProcedure()
        {  
         
            if (!threadBreak)
            {
                
                int trackCount = TrackList.Count;
                //Analyze
                base.OnProcedureMessageEvent("MSG_AddPlaylistLoad");
                //获取到的播放列表
                Playlist toPlayList = this.pod.Playlists.GetPlaylistById(this.PlaylistID);
                LogMessager.WriteInfo(string.Format("Ready to add {0} tracks to playlist, playlist's id is {1}", trackCount, PlaylistID));

                // A missing playlist is only logged; no track is added, but the save below still
                // runs.
                if (toPlayList != null)
                {
                    foreach (Track trackInfo in TrackList)
                    {
                        // The progress message is raised before the threadBreak check, so the
                        // track at which the loop stops still gets one.
                        base.OnProcedureMessageEvent("MSG_AddPlayList", trackInfo.Title);
                        if (threadBreak)
                        {
                            break;
                        }
                        string mediaName = trackInfo.Title;
                        //添加的曲目的查找,主要根据是trackInfo的DBID
                        //再找到附加数据库中MHIT的位置,附置到播放列表
                        Track additionalTrack = this.pod.Tracks.FindByDBId(trackInfo.DBId);
                        // A track with no DBId match on the device is skipped without any message
                        // or result entry.
                        if (additionalTrack != null)
                        {
                                toPlayList.AddTrack(additionalTrack);  
                        }
                    }

                }
                else
                {
                    
                    LogMessager.WriteInfo(string.Format("Playlist is not exist,the id is {0}", PlaylistID.ToString()));
                }
            }

            // Called on every path, including when threadBreak was set in InitProcedure.
            SaveDataChange(SyncCtrType.Other);
            
        }
    }
}
