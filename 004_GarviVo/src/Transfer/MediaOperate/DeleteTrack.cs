/*
 * Deletes tracks from a device and then saves the change. Each track leaves the database with its
 * file and its playlist entries (IPod.VerifyRemoveTracks), and the removal event carries its id.
 * Which plists follow goes by each track's media type, not by the node given: removed ringtones
 * make Ringtones.plist be written again from the ringtones left, removed books leave Books.plist.
 * The node is handed on to the save.
 */
using System.Collections.Generic;
using System.Threading;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Plist;
using GarviVo.Transfer.Util;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaOperate
{
    /// <summary>
    /// Deletes tracks from the device.
    /// </summary>
    public class DeleteTrack : AbstractProcedure
    {
        private List<Track> DeleteTrackList;
        private Nodes SelectedNode;

        public DeleteTrack(string identify, List<Track> deleteTrackList, Nodes selectedNode)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DeleteTrackList = deleteTrackList;
            this.SelectedNode = selectedNode;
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
            if (DeleteTrackList == null || DeleteTrackList.Count == 0)
            {
                threadBreak = true;
            }
            return true;
        }

        protected override void DoProcedure()
        {
            if (!threadBreak)
            {
                LogMessager.WriteInfo(string.Format("Ready to delete {0} tracks", DeleteTrackList.Count));
                bool ringtones = false;
                List<string> books = new List<string>();
                foreach (Track del in DeleteTrackList)
                {
                    this.OnProcedureMessageEvent("MSG_Deleting");
                    if (!pod.VerifyRemoveTracks(del))
                    {
                        LogMessager.WriteInfo(string.Format("Track is not exist,the DBId is {0}", del.DBId));
                        continue;
                    }
                    if (del.MediaType == MediaType.Ringtone)
                    {
                        ringtones = true;
                    }
                    else if (del.MediaType == MediaType.Books || del.MediaType == MediaType.PDFBooks)
                    {
                        books.Add(del.DBId.ToString("X"));
                    }
                    base.OnRemoveCollectionEvent(del.Id);
                    //因为从删除到添加一句话进度消息至少会相隔1ms，所以这里需要等待一下，等消息都发完了再退出
                    Thread.Sleep(100);
                }
                if (ringtones)
                {
                    RingtongPlist.SaveToDevice(pod);
                }
                if (books.Count > 0)
                {
                    new DeleteBookPlist(pod).DeletePlistItem(books);
                }
            }
            SaveDataChange(SyncCtrType.Other, SelectedNode);
        }
    }
}
