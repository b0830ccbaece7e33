/*
 * Imports a list of user-chosen media files onto an iOS 5+ device. The files are checked, converted
 * and turned into device tracks as FileImporter does (same PrepareTrack passes, same counters and
 * results), but nothing is written to the device here: the new tracks are handed to an AirSync
 * session, which saves the database, writes the sync plist and sends each file the device asks
 * for. Its events are forwarded as this job's own, the way iTunesToDevice forwards them, and its
 * result event ends the job. Voice memos get the media kind the device lists them under.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.Entity;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// IOS5及以上设备的导入文件操作。
    /// </summary>
    public class AirSyncImporter : FileImporter
    {
        /// <summary>The session that sends the new tracks; null until they are prepared.</summary>
        private AirSync airSync;

        public AirSyncImporter(string identify, List<TrackImportEntity> entityList, Nodes selectedNodes, string convertCacheFolder)
            : base(identify, entityList, selectedNodes, convertCacheFolder)
        {
        }

        public AirSyncImporter(string identify, List<TrackImportEntity> entityList, Nodes selectedNodes, Int64 playlistId, string convertCacheFolder)
            : base(identify, entityList, selectedNodes, playlistId, convertCacheFolder)
        {
        }

        /// <summary>
        /// 做导入操作: prepares the tracks, then starts the sync session that sends them.
        /// </summary>
        protected override void DoProgress()
        {
            if (_importEntityList == null || _importEntityList.Count == 0 || pod == null)
            {
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
                return;
            }
            fh = new GarviVo.Converter.DeviceConfig.ConfigPlist(pod);
            List<Track> trackList = PrepareAndConvertTracks();

            if (this.threadBreak)
            {
                foreach (Track track in trackList)
                {
                    ignoreCount += 1;
                    ResultList.MediaIgnoreCount += 1;
                    ResultList.RecordReult(Path.GetFileName(track.SrcFilePath), ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                    pod.VerifyRemoveTracks(track); // added while analysed, it leaves the device object again
                }
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
                return;
            }
            ShowSupportedMediaMessage();
            try
            {
                SaveRingtonePlist();
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            if (trackList.Count > 0)
            {
                airSync = new AirSync(this.DesIdentify, trackList, this.ConvertCacheFolder, this.transTotalSize, this.TotalItem, this.exsitCount, this.ignoreCount);
            }
            else if (pod._musicDatabase.IsDirty)
            {
                // Only tracks already on the device went into the playlist: the database alone is synced.
                airSync = new AirSync(pod, SyncCtrType.Other);
                airSync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
            }
            else
            {
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
                return;
            }
            airSync.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(base.OnFileProgressMessageEvent);
            airSync.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(base.OnFileTotalProgressMessageEvent);
            airSync.FileProgressDetailEvent += new AbstractProgress.FileProgressDetailHandler(base.OnFileProgressDetailEvent);
            airSync.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(this.OnFileProgressCompleteEvent);
            airSync.ProductLimitShowEvent += new AbstractProgress.ProductLimitShowHandle(this.OnProductLimitShowEvent);
            airSync.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(base.OnProgressPopupEvent);
            airSync.ProgressTextBoxEvent += new AbstractProgress.ProgressTextBoxHandler(base.OnProgressTextBoxEvent);
            airSync.StartSync(this.CalculateTimer);
        }

        /// <summary>A voice memo takes the media kind the device lists voice memos under.</summary>
        protected override void OnTrackCreateCompletedEvent(Track track)
        {
            if (_selectedNode == Nodes.Category_VoiceMemos)
            {
                track.MediaType = MediaType.Voice;
            }
            base.OnTrackCreateCompletedEvent(track);
        }

        /// <summary>Stopping the job also stops its sync session: the files not yet sent are cancelled.</summary>
        public override bool SyncCancel()
        {
            if (airSync != null)
            {
                airSync.SyncCancel();
            }
            return base.SyncCancel();
        }

        private void OnSyncFinishedEvent()
        {
            OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
        }

        /// <summary>The job's result, from the session or from this class: the session's handlers come off first.</summary>
        protected override void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (airSync != null)
            {
                airSync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
                airSync.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(base.OnFileProgressMessageEvent);
                airSync.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(base.OnFileTotalProgressMessageEvent);
                airSync.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(base.OnFileProgressDetailEvent);
                airSync.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(this.OnFileProgressCompleteEvent);
                airSync.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(this.OnProductLimitShowEvent);
                airSync.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(base.OnProgressPopupEvent);
                airSync.ProgressTextBoxEvent -= new AbstractProgress.ProgressTextBoxHandler(base.OnProgressTextBoxEvent);
            }
            base.EndSync();
            base.OnFileProgressCompleteEvent(messID, closeflag, parms);
        }
    }
}
