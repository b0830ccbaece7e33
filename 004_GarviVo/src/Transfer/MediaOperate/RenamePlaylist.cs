/*
 * Renames one playlist in the device's playlist database, identified by its id. The device sync
 * starts in InitProcedure, and the change is saved at the end of DoProcedure.
 */
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Exceptions;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaOperate
{
    /// <summary>
    /// Renames a playlist on the device.
    /// </summary>
    public class RenamePlaylist : AbstractProcedure
    {
        private string PlaylistName = "";
        private long PlaylistID;

        public RenamePlaylist(string identify,string playlistName, long playlistID)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.PlaylistName = playlistName;
            this.PlaylistID = playlistID;
        }

        protected override bool InitProcedure()
        {
            if (this.pod != null)
            {
                // The sync starts before the arguments are checked, so even an invalid request
                // still reaches SaveDataChange.
                this.pod.StartSync();
            }
            else
            {
                this.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                return false;
            }
            // An id of 0 or an empty name skips the rename but still returns true, so DoProcedure
            // runs and only saves.
            if(this.PlaylistID == 0 || string.IsNullOrEmpty(this.PlaylistName))
            {
                this.threadBreak = true;
            }
            return true;
        }

        protected override void DoProcedure()
        {
            if (!this.threadBreak)
            {
                try
                {
                    LogMessager.WriteInfo(string.Format("Ready to rename playlist,new name is {0},playlist's id is {1}",this.PlaylistName,this.PlaylistID));
                    OnProcedureMessageEvent("MSG_Rename", null);
                    // An unknown id is only logged, and no error is raised to the caller.
                    Playlist temp = this.pod.Playlists.GetPlaylistById(this.PlaylistID);
                    if (temp != null)
                        temp.Name = this.PlaylistName;
                    else
                        LogMessager.WriteInfo(string.Format("Playlist is not exist,the id is {0}", this.PlaylistID.ToString()));
                }
                catch (OperationNotAllowedException ex)
                {
                    LogMessager.WriteDebug(string.Format("Rename playlist error_____ex Message:{0},StackTrace:{1}", ex.Message, ex.StackTrace));
                    // A disallowed change is reported with the exception's own message id and
                    // parameters.
                    base.OnProcedureErrorEvent(ex.MessageId, ex.MsgParas);
                }
            }
            // Runs whether the rename happened, was skipped or failed.
            this.SaveDataChange(SyncCtrType.Other);
        }
    }
}
