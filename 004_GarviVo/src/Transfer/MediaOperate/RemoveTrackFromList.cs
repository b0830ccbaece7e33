/*
 * Removes a given set of tracks from one playlist on a device and then saves the change.
 * InitProcedure looks up the device by its key and starts a sync; if no device is found, it raises
 * a completion message and returns false. DoProcedure removes each track, raises a removal event
 * with the track's id and a progress message, then calls SaveDataChange. The threadBreak flag set
 * in InitProcedure tells DoProcedure to skip the removal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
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
    /// remove tracks from a playlist
    /// </summary>
    public class RemoveTrackFromList:AbstractProcedure
    {
        
        List<Track> DeleteTrackList;
       
        long PlaylistID;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identify"></param>
        public RemoveTrackFromList(string identify, List<Track> deleteTrackList, long playlistID)
         
        {
            // A null result is accepted here; InitProcedure is where it is checked.
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DeleteTrackList=deleteTrackList;
            PlaylistID=playlistID;
        }

     
        
        /// <summary>
        /// Initialization before delete
        /// </summary>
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
             // An empty or null list is not treated as a failure. The method still returns true,
             // but threadBreak makes DoProcedure skip the removal and only save.
             if ((DeleteTrackList == null) || DeleteTrackList.Count() == 0)
             {
                 threadBreak = true;
             }
            
            return true;
        }

        /// <summary>
        /// remove tracks from the playlist
        /// </summary>
        protected override void DoProcedure()
        {  
         
            if (!threadBreak)
            {
                 int loopCount = 0;
                // A playlist id of 0 is taken to mean no playlist, so nothing is removed.
                if (this.PlaylistID == 0)
                {
                    threadBreak = true;
                }

                if (!threadBreak)
                {
                    int delCount = DeleteTrackList.Count;
                    LogMessager.WriteInfo(string.Format("Ready to remove {0} tracks from playlist whose id is {1}", delCount, PlaylistID));

                    //获取到的播放列表
                    Playlist toPlayList = this.pod.Playlists.GetPlaylistById(this.PlaylistID);

                    if (toPlayList == null)
                    {
                        LogMessager.WriteInfo(string.Format("Playlist is not exist,the id is {0}", PlaylistID));
                        threadBreak = true;
                    }

                    // When the playlist was not found, threadBreak is already set. The first pass
                    // then breaks before RemoveTrack, so the null playlist is never used.
                    foreach (Track del in DeleteTrackList)
                    {
                        loopCount++;
                        if (threadBreak)
                        {
                            break;
                        }


                        string fileName = del.Title;

                        toPlayList.RemoveTrack(del);
                        // Raised once per removed track, after the playlist has dropped it.
                        base.OnRemoveCollectionEvent(del.Id);

                        this.OnProcedureMessageEvent("MSG_Deleting");
                        //因为从删除到添加一句话进度消息至少会相隔1ms，所以这里需要等待一下，等消息都发完了再退出
                        Thread.Sleep(100);
                    }

                }
            }
            // Runs on every path, including an empty list, a zero id or a missing playlist.
            SaveDataChange(SyncCtrType.Other);
        }
    }
}
