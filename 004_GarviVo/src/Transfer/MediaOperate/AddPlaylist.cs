/*
 * Creates a user playlist on a device and then saves the change. InitProcedure finds the device by
 * its key and starts a sync, or raises a completion message and returns false when no device is
 * found. An empty name sets threadBreak, so DoProcedure only saves.
 */
using GarviVo.CPod;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaOperate
{
    /// <summary>
    /// Adds a playlist to the device.
    /// </summary>
    public class AddPlaylist : AbstractProcedure
    {
        private string PlaylistName = "";

        public AddPlaylist(string identify, string playlistName)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.PlaylistName = playlistName;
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
            if (string.IsNullOrEmpty(this.PlaylistName))
            {
                this.threadBreak = true;
            }
            return true;
        }

        protected override void DoProcedure()
        {
            if (!this.threadBreak)
            {
                LogMessager.WriteInfo(string.Format("Ready to add playlist, name is {0}", this.PlaylistName));
                OnProcedureMessageEvent("MSG_AddPlaylistLoad", null);
                this.pod.Playlists.Add(this.PlaylistName);
            }
            this.SaveDataChange(SyncCtrType.Other);
        }
    }
}
