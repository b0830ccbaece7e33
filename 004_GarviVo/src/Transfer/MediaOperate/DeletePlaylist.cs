/*
 * Removes a chosen set of playlists from a connected device's database as one procedure. The
 * constructor looks up the device by key and keeps the IDs, InitProcedure starts a sync session or
 * reports a missing device, and DoProcedure removes each playlist and then saves. The shared
 * threadBreak flag skips the removal work when the list is empty or a removal fails, but the save
 * step still runs either way.
 */
using System.Collections.Generic;
using GarviVo.Exceptions;

namespace GarviVo.Transfer.MediaOperate
{
    public class DeletePlaylist : AbstractProcedure
    {
        private long PlaylistID;
        private List<long> _playListIDS = new List<long>();
        public DeletePlaylist(string identify, List<long> playlistIDs)
        {
            // The lookup can return null; InitProcedure turns that case into a completion message
            // and returns false.
            pod = GarviVo.CPod.CIPodManager.getInstence().GetCIPodByKey(identify);           
            _playListIDS = playlistIDs;
        }

        protected override bool InitProcedure()
        {
            if (pod != null)
            {
                pod.StartSync();
            }
            else
            {
                OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }
            // An empty list is not a failure: InitProcedure still returns true, but DoProcedure
            // will skip straight to saving.
            if (_playListIDS.Count == 0)
            {
                threadBreak = true;
            }
            return true;
        }

        protected override void DoProcedure()
        {
            if (!threadBreak)
            {
                OnProcedureMessageEvent("MSG_Deleting", null);
                if (_playListIDS != null && _playListIDS.Count > 0)
                {
                    try
                    {
                        GarviVo.Parsers.iTunesDB.Playlist playlist;
                        foreach (long id in _playListIDS)
                        {
                            playlist = pod.Playlists.GetPlaylistById(id);
                            pod.Playlists.Remove(playlist, false);

                        }
                    }
                    catch (OperationNotAllowedException ex)
                    {
                        // An exception ends the loop, so later IDs are not processed while
                        // playlists already removed stay removed.
                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("delete playlist error_____ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                        threadBreak = true;
                        OnProcedureErrorEvent(ex.MessageId, ex.MsgParas);
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Playlist is not exist,the id is {0}", PlaylistID.ToString()));
                    threadBreak = true;
                }

            }
            // Runs whether or not threadBreak is set, so removals made before an exception are
            // still saved.
            SaveDataChange(SyncCtrType.Other);
        }
    }
}
