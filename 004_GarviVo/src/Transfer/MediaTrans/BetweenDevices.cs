/*
 * Copies tracks from one connected device to another: the constructors resolve the source and
 * destination devices from their identifiers, BeforeProgress checks the destination database and
 * the shared import quota and locks both devices, and DoProgress runs the transfer. DoProgress
 * first calls PrepareTrack, which adds any source playlists and then, through CreateTrack and
 * GetArtworkFromTrack, tries to register each supported source file that exists as a track in the
 * destination database. For an AirSync destination the registered tracks are handed to an AirSync
 * object whose events are forwarded. Otherwise the database is saved and each file is copied
 * device to device. The success, exist, failed and ignored counters are shared by all these steps
 * and feed the result dialog, and cancellation is signalled through threadBreak.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IPhoneConnector;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Exceptions;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Parsers;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.Util;
using GarviVo.Transfer.Util.MediaTag;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 两设备间传输媒体
    /// </summary>
    public class BetweenDevices : AbstractProgress
    {
        /// <summary>
        /// 源设备
        /// </summary>
        protected IPod spod;

        /// <summary>
        /// Identifier of the source device, kept so that an AirSync object can be built from the
        /// identifiers later in DoProgress.
        /// </summary>
        private string sourceIdentify;

        /// <summary>
        /// 目标设备
        /// </summary>
        private string targetIdentify;

        /// <summary>
        /// 传输数据
        /// </summary>
        protected List<Track> TransData;

        /// <summary>
        /// 选中的tree种类
        /// </summary>
        protected Nodes _selectedNode;

        /// <summary>
        /// 源设备已经导入的数量
        /// </summary>
        protected int SourceDeviceExportNum;

        /// <summary>
        /// 最大的设备导入导出量
        /// </summary>
        protected int MaxRefNum;

        /// <summary>
        /// 包含 Rating及PlayCount标记，true:传输Rating及PlayCount；false:不传输.
        /// </summary>
        protected bool ContainRatingAndPlayCount;

        /// <summary>
        /// Created on demand in DoProgress only when the destination is an AirSync device;
        /// SyncCancel and the completion handlers check it for null before using it.
        /// </summary>
        private AirSync airSync;

        /// <summary>
        /// When non-empty, PrepareTrack creates matching playlists on the destination before any
        /// track is analysed; failures there are only logged.
        /// </summary>
        protected List<Playlist> _sourcePlaylists;

        /// <summary>
        /// Looks up both devices in the shared manager by key, so either spod or pod can be null
        /// when a key is unknown; BeforeProgress and DoProgress test for that. Rating and play
        /// count are not carried over with this overload.
        /// </summary>
        public BetweenDevices(string sidentify, string didentify, List<Track> copyData, Nodes selectedNodes)
        {
            spod = CIPodManager.getInstence().GetCIPodByKey(sidentify);
            sourceIdentify = sidentify;
            pod = CIPodManager.getInstence().GetCIPodByKey(didentify);
            targetIdentify = didentify;
            SourceIdentify = sidentify;
            DesIdentify = didentify;
            TransType = TransTypeEnum.ToDevice;

            TransData = copyData; 
            ContainRatingAndPlayCount = false;
            _selectedNode = selectedNodes;
        }
        /// <summary>
        /// Same setup as the other constructor, but the caller decides whether Rating and PlayCount
        /// travel with each track; the flag is handed to UtilTools.AnalyCreateTrack in CreateTrack.
        /// </summary>
        public BetweenDevices(string sidentify, string didentify, List<Track> copyData, Nodes selectedNodes,
            bool containRatingAndPlayCount)
        {
            spod = CIPodManager.getInstence().GetCIPodByKey(sidentify);
            sourceIdentify = sidentify;
            pod = CIPodManager.getInstence().GetCIPodByKey(didentify);
            targetIdentify = didentify;
            SourceIdentify = sidentify;
            DesIdentify = didentify;
            TransType = TransTypeEnum.ToDevice;

            TransData = copyData;
            ContainRatingAndPlayCount = containRatingAndPlayCount;
            _selectedNode = selectedNodes;
        }

        /// <summary>
        /// Gatekeeper that runs before DoProgress; returning false stops the transfer. Both devices
        /// must resolve, the destination database must not be flagged damaged, and the quota check
        /// must pass before either device is locked.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null && spod != null)
            {
                // A damaged destination database is reported by device name and stops the transfer
                // before any device is locked.
                if (pod.MediaDamage)
                {
                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                // The quota check also fills SourceDeviceExportNum, which is needed to compute
                // MaxRefNum below. Both devices are locked with StartSync only once the check
                // passes, so a false result leaves neither device locked.
                if (CheckShareImportBetween(spod, out SourceDeviceExportNum))
                {
                    pod.StartSync();
                    spod.StartSync();
                    // The larger of the two recorded counts is what CreateTrack compares against
                    // the import limit. For example, 15 exported from the source and 8 imported to
                    // the destination give MaxRefNum 15.
                    MaxRefNum = System.Math.Max(SourceDeviceExportNum, DeviceImportNum);
                    // The runtime type name is compared as text, so a derived class whose name
                    // ends in AirSyncImporter never hooks the cancel event. Only devices that are
                    // not AirSync have a file system cancel event to hook; DoProgress detaches the
                    // handlers under the same conditions.
                    if (!GetType().ToString().EndsWith("AirSyncImporter"))
                    {
                        if (!pod.DeviceInfo.IsAirSync)
                        {
                            pod.FileSystem.SyncCancelled += OnSyncCancelled;
                        }
                        if (!spod.DeviceInfo.IsAirSync)
                        {
                            spod.FileSystem.SyncCancelled += OnSyncCancelled;
                        }
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Main transfer, run after BeforeProgress succeeded. PrepareTrack registers the tracks in
        /// the destination database first; the branches then either hand them to AirSync, or save
        /// the database and copy the files. On cancel or save failure, each prepared track is
        /// marked and removed from the destination again.
        /// </summary>
        protected override void DoProgress()
        {
            if (spod != null && pod != null && TransData != null && TransData.Count() > 0)
            {
                LogMessager.WriteInfo(string.Format("Ready to add trans {0} tracks", TransData.Count()));
                //文件的总个数
                TotalItem = TransData.Count();
               
                // Every later branch loops over this list, and PrepareTrack always returns a list
                // object, so an empty result means the loops simply do nothing.
                List<Track> CompletedTrackList = PrepareTrack();

               if (CompletedTrackList != null && CompletedTrackList.Count() > 0)
                {
                    LogMessager.WriteInfo(string.Format("after prepare,CompletedTrackList count is {0}", CompletedTrackList.Count()));
                }
               else
               {
                   LogMessager.WriteInfo("after prepare,CompletedTrackList is null or count is 0");
               }
                // 检查媒体类型支持性
                if (!threadBreak)
                {
                    // Unsupported types collected during preparation are joined with commas for
                    // one reminder. For example, a set holding two type names gives the text "A,B"
                    // after the trailing comma is trimmed.
                    if (ignoreCount > 0 && ignoreMediaTypeSet.Count > 0)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (string item in ignoreMediaTypeSet)
                        {
                            sb.Append(item + ",");
                        }
                        OnProgressPopupEvent("MSG_IMP_Device_Supported_Media", ErrorLevelEnum.Remind, pod.DeviceInfo.DeviceName, sb.ToString().TrimEnd(','));
                    }
                    if (!threadBreak)
                    {
                        // An AirSync destination does not get files copied here. With prepared
                        // tracks, an AirSync object takes over the copy along with the running
                        // counters and timer, and its progress and completion events are forwarded
                        // through this object's handlers.
                        if (pod.DeviceInfo.IsAirSync)
                        {
                            if (CompletedTrackList.Count() > 0)
                            {
                                // The object is only created if none exists yet, so the handlers
                                // are attached once.
                                if (airSync == null)
                                {
                                    airSync = new AirSync(sourceIdentify, targetIdentify, CompletedTrackList, _selectedNode,
                                        transTotalSize, TotalItem, exsitCount, ignoreCount);
                                    airSync.StartSync(CalculateTimer);
                                    airSync.FileProgressMessageEvent +=
                                        OnFileProgressMessageEvent;
                                    airSync.FileTotalProgressMessageEvent +=
                                        OnFileTotalProgressMessageEvent;
                                    airSync.FileProgressDetailEvent +=
                                        OnFileProgressDetailEvent;
                                    airSync.FileProgressCompleteEvent +=
                                        OnFileProgressCompleteEvent;
                                    airSync.ProductLimitShowEvent +=
                                        OnProductLimitShowEvent;
                                    airSync.ProgressPopupEvent +=
                                        OnProgressPopupEvent;
                                    airSync.ProgressTextBoxEvent +=
                                        OnProgressTextBoxEvent;
                                }
                            }
                            else if (pod._musicDatabase.IsDirty)
                            {
                                // No new tracks, but the destination database has pending changes,
                                // so a sync of type Other pushes them. Completion then arrives
                                // through OnSyncFinishedEvent instead of the result dialog.
                                airSync = new AirSync(pod, SyncCtrType.Other);
                                airSync.SyncFinishedEvent += OnSyncFinishedEvent;
                                airSync.StartSync();
                            }
                            else
                            {
                                // Nothing to sync at all: the source is released and the result is
                                // reported straight away. The fourth figure is what remains after
                                // subtracting success, exist and ignore counts; for example, 10
                                // items with 6 copied, 2 existing and 1 ignored gives 1.
                                if (!spod.DeviceInfo.IsAirSync)
                                {
                                    spod.FileSystem.SyncCancelled -= OnSyncCancelled;
                                }
                                //源设备解锁
                                spod.EndSync();
                                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, "" + successCount, "" + exsitCount,
                                    "" + faildCount,
                                    "" + (TotalItem - successCount - exsitCount - ignoreCount),
                                    "" + ignoreCount);
                            }
                        }
                        else
                        {
                            // Direct copy path for a destination that is not AirSync. The database
                            // is saved before any file is copied, so the track records exist on
                            // the device when the copies start.
                            if (!threadBreak)
                            {
                                // 更新数据库、拷贝文件
                                OnFileProgressMessageEvent("MSG_COM_Update_DataBase", null);
                                // 更新数据库
                                OnProgressTextBoxEvent("MSG_COM_Updating_Database_Data", null);
                                // A SQLite failure while saving counts as a damaged database.
                                // Every prepared track is marked failed, successCount is reset,
                                // and threadBreak is set so the copy step below is skipped.
                                try
                                {
                                    pod.SaveChanges(); 
                                }
                                catch (SQLiteOperationException se)
                                {
                                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error,
                                        pod.DeviceInfo.DeviceName);
                                    // The save was all or nothing, so none of the tracks counted
                                    // earlier can be treated as a success.
                                    successCount = 0;
                                    string title = "";
                                    string ext = "";
                                    foreach (Track item in CompletedTrackList)
                                    {
                                        ext = Path.GetExtension(item.FilePath);
                                        title = item.Title + ext;
                                        ResultList.ChangeItemStatus(title, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                    }
                                    threadBreak = true;
                                    LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                                        se.StackTrace,
                                        se.Message), LogMessager.LogMessageType.Error);
                                }
                                // The timer is started here even after a failed save; the copy
                                // loop is what uses it to estimate progress.
                                CalculateTimer.Start();
                                // 拷贝文件
                                if (!threadBreak)
                                {
                                    OnProgressTextBoxEvent("MSG_COM_Copying_files", null);
                                    string title = "";
                                    int trackCount = CompletedTrackList.Count();
                                    List<Track> uncopiedTracks = new List<Track>();
                                    pod.FileSystem.FileCopyProgress +=
                                        OnFileCopyProgress;
                                    // CurrentItem is 1-based for display. Once threadBreak is set,
                                    // the rest of the list is still walked, but each remaining
                                    // track is recorded as ignored instead of copied.
                                    for (int i = 0; i < trackCount; i++)
                                    {
                                        Track item = CompletedTrackList[i];
                                        string ext = "";
                                        if (!threadBreak)
                                        {
                                            CurrentItem = (i + 1);
                                            ext = Path.GetExtension(item.FilePath);
                                            title = item.Title + ext;
                                            OnFileProgressMessageEvent("MSG_COM_Copying_File",
                                                               title);
                                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress",
                                                                    "" + CurrentItem, "" + TotalItem);
                                            try
                                            {
                                                // The file is read from the source through the
                                                // source's file system provider and written under
                                                // the same relative FilePath on the destination.
                                                // SrcFilePath is the path on the source device.
                                                pod.FileSystem.
                                                    CopyFileDeviceBetween(item.SrcFilePath, item.FilePath,spod.DriveLetter,pod.DriveLetter,spod.FileSystem.GetProvider());
                                                // FileIsExist records whether the copy actually
                                                // landed, checked on the destination drive; the
                                                // track still counts as a success either way.
                                                if (pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, item.FilePath)))
                                                {
                                                    item.FileIsExist = true;
                                                }
                                                else
                                                {
                                                    item.FileIsExist = false;
                                                }
                                                successCount++;
                                                ResultList.MediaSuccessCount += 1;
                                                ResultList.RecordReult(title,
                                                                       ResultTypeEnum.Success,
                                                                       "MSG_TranResult_Success", null);
                                            }
                                            catch (System.Exception e)
                                            {
                                                // Only the part not yet copied is taken out of the
                                                // running total. For example, a 10 MB file that
                                                // fails after 4 MB removes 6 MB from transTotalSize.
                                                transTotalSize -= (currentFileSize - currentFileCopidSize);
                                                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                                               e.StackTrace,
                                               e.Message), LogMessager.LogMessageType.Error);
                                                OnProgressPopupEvent("MSG_COM_Transfer_Failed",
                                                                     ErrorLevelEnum.Remind, title);
                                                faildCount++;
                                                ResultList.MediaFaildCount += 1;
                                                ResultList.RecordReult(title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                                            }
                                        }
                                        else
                                        {
                                            ignoreCount++;
                                            ext = Path.GetExtension(item.FilePath);
                                            title = item.Title + ext;
                                            ResultList.MediaIgnoreCount += 1;
                                            ResultList.RecordReult(title,
                                                ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled",null);
                                            // not copied after the cancel: it leaves the database again below
                                            uncopiedTracks.Add(item);
                                        }
                                    }
                                    // The copy progress handler is detached once the loop ends, so
                                    // later copies on this destination do not report through this
                                    // object.
                                    pod.FileSystem.FileCopyProgress -= OnFileCopyProgress;
                                    if (uncopiedTracks.Count > 0)
                                    {
                                        RemoveUncopiedTracks(uncopiedTracks);
                                    }
                                    // For an unregistered copy, the successes are added both to
                                    // the destination's import count and to the source's export
                                    // count, keyed by serial number. These stored counts are what
                                    // the quota check reads on the next transfer.
                                    if (!software.IsRegister)
                                    {
                                        DeviceRegInfo ioi = DeviceRegInfo.getInstence();
                                        ioi.WriteIniImportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                                        ioi.WriteIniExportNumByKey(spod.DeviceInfo.SerialNumber, successCount);
                                    }
                                }
                                else
                                {
                                    // The database save failed or the transfer was cancelled
                                    // during it, so each prepared track is marked cancelled and
                                    // removed from the destination device object.
                                    string title = "";
                                    string ext = "";
                                    foreach (Track item in CompletedTrackList)
                                    {
                                        ignoreCount++;
                                        ext = Path.GetExtension(item.FilePath);
                                        title = item.Title + ext;
                                        ResultList.MediaIgnoreCount += 1;
                                        ResultList.RecordReult(title,
                                            ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled",null);
                                        pod.VerifyRemoveTracks(item); // added while analysed, it leaves the device object again
                                    }  
                                }
                            }
                            else
                            {
                                // Cancelled just before the database step: the tracks are already
                                // in the destination object from PrepareTrack, so each one is
                                // removed again and counted as ignored.
                                string title = "";
                                string ext = "";
                                foreach (Track item in CompletedTrackList)
                                {
                                    ignoreCount++;
                                    ext = Path.GetExtension(item.FilePath);
                                    title = item.Title + ext;
                                    ResultList.MediaIgnoreCount += 1;
                                    ResultList.RecordReult(title,
                                        ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled",null);
                                    pod.VerifyRemoveTracks(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Cancelled while the unsupported-type reminder was shown; the prepared
                        // tracks are undone in the same way.
                        string title = "";
                        string ext = "";
                        foreach (Track item in CompletedTrackList)
                        {
                            ignoreCount++;
                            ext = Path.GetExtension(item.FilePath);
                            title = item.Title + ext;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(title, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled",null);
                            pod.VerifyRemoveTracks(item);

                        }
                    }
                }
                else
                {
                    // Cancelled during preparation; whatever PrepareTrack managed to add is
                    // removed again.
                    string title = "";
                    string ext = "";
                    foreach (Track item in CompletedTrackList)
                    {
                        ignoreCount++;
                        ext = Path.GetExtension(item.FilePath);
                        title = item.Title + ext;
                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(title,
                            ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled",null);
                        pod.VerifyRemoveTracks(item);
                    }
                }
            }
            else
            {
                // With no devices or nothing to transfer, the result dialog is raised at once with
                // the counters as they stand.
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, "" + successCount, "" + exsitCount, "" + faildCount,
                    "" + (TotalItem - successCount - exsitCount - ignoreCount),
                    "" + ignoreCount);
            }
            // Detaches the cancel handlers under the same conditions BeforeProgress used to attach
            // them.
            if (!GetType().ToString().EndsWith("AirSyncImporter"))
            {
                if (!pod.DeviceInfo.IsAirSync)
                {
                    pod.FileSystem.SyncCancelled -= OnSyncCancelled;
                }
                if (!spod.DeviceInfo.IsAirSync)
                {
                    spod.FileSystem.SyncCancelled -= OnSyncCancelled;
                }
            }
            // 逐一设定导入完毕,弹出结果提示框
            if (pod != null && !pod.DeviceInfo.IsAirSync)
            {
                // 源设备解锁
                spod.EndSync();
                // For a destination that is not AirSync, the work ends here: both locks are
                // released and the final counts are shown. An AirSync destination finishes through
                // the event handlers instead.
                EndSync();
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, "" + successCount, "" + exsitCount, "" + faildCount,
                    "" + (TotalItem - successCount - exsitCount - ignoreCount),
                    "" + ignoreCount);
            }
        }

        /// <summary>
        /// Walks TransData once and returns the tracks now present in the destination database,
        /// including ones that already existed there. Each input lands in exactly one outcome:
        /// ignored for a null item, missing path, cancel or unsupported type; failed for a missing
        /// source file; otherwise whatever CreateTrack decides. A false result from CreateTrack
        /// stops the walk.
        /// </summary>
        protected List<Track> PrepareTrack()
        {
            int TotalCount = 0;
            int SuccessAnalyCount = 0;
            List<Track> CompletedTrackList = new List<Track>();

            OnFileProgressMessageEvent("MSG_COM_Detect_Data");
            //解析媒体文件
            OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");
            //总文件数
            TotalCount = TransData.Count();
            // 设置播放列表
            if (_sourcePlaylists != null && _sourcePlaylists.Count > 0)
            {
                // Playlists are created before the tracks, so a playlist problem is only logged
                // and never stops the track transfer.
                try
                {
                    AddPlaylist();
                }
                catch (System.Exception e)
                {
                    LogMessager.WriteInfo("Add Playlist Exception:" + e.Message);
                }
            }
            // 逐一设定要导入文件
            for (int i = 0; i < TotalCount; i++)
            {
                // TotalCount is passed by reference to CreateTrack, but the loop bound is the
                // count taken above.
                Track item = TransData[i];
                // A null item or one with no path cannot be located on the source, so it is
                // counted as ignored. A null item is recorded with an empty title.
                if (item == null || string.IsNullOrEmpty(item.FilePath))
                {
                    LogMessager.WriteInfo("Track File Path Is Null.");
                    ignoreCount++;
                    ResultList.MediaIgnoreCount += 1;
                    ResultList.RecordReult(item != null ? item.Title : "",
                        ResultTypeEnum.Ignore, "MSG_TranResult_Skiped_MediaTpye_NotSupport");
                    continue;
                }
                string ext = "";
                ext = Path.GetExtension(item.FilePath);
                // Once cancelled, each remaining item is counted as ignored but recorded with a
                // Failed status and the cancelled message.
                if (!threadBreak)
                {
                    // The destination's supported types are checked per item; the type is cast to
                    // int, and video is flagged separately.
                    if (!CheckSupportMediaType((int)item.MediaType, item.IsVideo))// 过滤导入设备中不支持的文件类型
                    {
                        LogMessager.WriteInfo("Check Support Media Type Is Error.");
                        ignoreCount++;
                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(item.Title,
                            ResultTypeEnum.Ignore, "MSG_TranResult_Skiped_MediaTpye_NotSupport");
                        continue;
                    }
                    // 缓存数据
                    OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", item.Title + ext);
                    OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", "" + (i + 1),
                                                    "" + TotalCount);
                    // The source path is the device drive joined with the track's relative
                    // FilePath; a missing file falls through to the failed branch below.
                    if (spod.FileSystem.FileExists(Path.Combine(spod.DriveLetter, item.FilePath)))//文件存在
                    {
                        bool IsOutofSpace=false;
                        Track tracks=null;
                        // A true result means move on to the next item, whether the track was
                        // added, already existed, or failed alone. False means out of space or a
                        // product limit, and ends the loop.
                        if (CreateTrack(ref TotalCount, ref SuccessAnalyCount, ref CompletedTrackList, i, item, ref IsOutofSpace,
                            out tracks))
                        {
                            continue;
                        }
                        LogMessager.WriteInfo("Create Track Media Is Error.");
                        // 遇到错误或者取消退出
                        for (int j = i; j < TotalCount; j++)
                        {
                            // Every item from the current index to the end gets the same reason:
                            // out of space when CreateTrack set IsOutofSpace, otherwise cancelled
                            // (which also covers the product limit). For example, stopping at
                            // index 3 of 10 records items 3 through 9.
                            ignoreCount++;
                            item = TransData[j];
                            string title = item.Title + ext;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(title,
                                ResultTypeEnum.Ignore, IsOutofSpace == true ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled",null);
                        }
                        break;
                    }
                    else
                    {
                        LogMessager.WriteInfo("File Path Is Exist!");
                        // 源文件不存在: counted and recorded as failed, like a file the target refuses
                        faildCount++;
                        ResultList.MediaFaildCount += 1;
                        ResultList.RecordReult(item.Title + ext, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Not_Existed");
                    }
                }
                else
                {
                    // Skip the CreateTrack call for this item once cancelled.
                    LogMessager.WriteInfo("Thread Break Is Error.");
                    ignoreCount++;
                    string title = item.Title + ext;
                    ResultList.MediaIgnoreCount += 1;
                    ResultList.RecordReult(title,
                        ResultTypeEnum.Failed, "MSG_TranResult_Cancelled",null);
                }
            }
            // The media types of tracks added by CreateTrack are gathered in _rebindSet and passed
            // on here, after all tracks are added.
            ReBindListValueTool.ResetReBindListValue(pod, _rebindSet.ToArray());
            return CompletedTrackList;
        }

        /// <summary>
        /// Matches source playlists by name on the destination. A name taken by a playlist that is
        /// not user defined falls back to the same name with "1" appended; for example, "Music"
        /// becomes "Music1". A name taken by a user-defined playlist is counted as existing and
        /// left alone.
        /// </summary>
        protected virtual void AddPlaylist()
        {
            foreach (Playlist item in _sourcePlaylists)
            {
                Playlist pl = pod.Playlists.GetPlaylistByName(item.Name);
                if (pl == null)
                {
                    pl = pod.Playlists.Add(item.Name);
                    ResultList.PlaylistSuccessCount += 1;
                    ResultList.RecordPlaylistReult(item.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success");
                }
                else
                {
                    if (!pl.IsUserDefinedPlaylist)
                    {
                        // Only the suffixed name is checked; if "Music1" exists too, the playlist
                        // is counted as existing and nothing is added.
                        pl = pod.Playlists.GetPlaylistByName(item.Name + "1");
                        if (pl != null)
                        {
                            ResultList.PlaylistExsitCount += 1;
                            ResultList.RecordPlaylistReult(item.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed");
                        }
                        else
                        {
                            pod.Playlists.Add(item.Name + "1");
                            ResultList.PlaylistSuccessCount += 1;
                            ResultList.RecordPlaylistReult(item.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success");
                        }
                    }
                    else
                    {
                        ResultList.PlaylistExsitCount += 1;
                        ResultList.RecordPlaylistReult(item.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed");
                    }

                }
            }
        }

        /// <summary>
        /// 创建媒體
        /// </summary>
        /// <param name="TotalCount">要转换的总个数</param>
        /// <param name="SuccessAnalyCount">成功转换个数</param>
        /// <param name="CompletedTrackList">成功保存在ipod的Track</param>
        /// <param name="CurrentIndex">当前转换的实际位置</param>
        /// <returns></returns>
        protected virtual bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList,
                                           int CurrentIndex, Track item, ref bool IsOutofSpace, out Track track)
        {
            // Returns true to continue with the next item and false to stop the whole preparation.
            // IsOutofSpace tells the caller which reason to record for the remaining items. A new
            // track is only kept in CompletedTrackList when the destination's Tracks.Add returned
            // one.
            string ext = Path.GetExtension(item.FilePath);
            track = null;
            // 创建歌曲
            NewTrack newTrack = null;
            try
            {
                // Any exception while building the track description leaves newTrack null, which
                // is later counted as a single failure and not as a stop.
                newTrack = UtilTools.AnalyCreateTrack(item,ContainRatingAndPlayCount);
            }
            catch(System.Exception ex)
            {
                newTrack = null;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                                   ex.StackTrace,
                                   ex.Message), LogMessager.LogMessageType.Error);
            }
            // Artwork is attached before the track is added, so that Tracks.Add receives it with
            // the new track.
            GetArtworkFromTrack(item,newTrack);
            try
            {
                // The file's byte count is given to CalculateFileSize before Add, and the running
                // transTotalSize is passed into Add along with the source device.
                CalculateFileSize(item.FileSize.ByteCount);
                if (newTrack != null)
                {
                    track = pod.Tracks.Add(newTrack,false,transTotalSize,spod);
                }
            }
            catch (OutOfDiskSpaceException oodse)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                   oodse.StackTrace,
                   oodse.Message), LogMessager.LogMessageType.Error);
                // Out of space counts this item and everything after it as failed. For example,
                // TotalCount 20 and CurrentIndex 15 add 5 to faildCount, and false makes
                // PrepareTrack stop.
                faildCount += (TotalCount - CurrentIndex);
                ResultList.MediaFaildCount += (TotalCount - CurrentIndex); // the files of this step, not the running total
                ResultList.RecordReult(item.Title + ext,
                    ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace");
                transTotalSize -= currentFileSize;
                // 磁盘空间不足
                OnProgressPopupEvent(oodse.MessageId, ErrorLevelEnum.Error, oodse.MsgParas);
                IsOutofSpace = true;
                return false;
            }
            catch (TrackAlreadyExistsException taee)
            {
                // A duplicate is not an error: it counts as existing, its size is taken back out
                // of the total, and the existing destination track is returned through track
                // without being added to CompletedTrackList.
                exsitCount++;
                ResultList.MediaExsitCount += 1;
                ResultList.RecordReult(item.Title + ext,
                       ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                transTotalSize -= currentFileSize;
                OnProgressTextBoxEvent(taee.MessageId, taee.MsgParas);
                track = taee.ExistingTrack;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                    taee.StackTrace,
                    taee.Message), LogMessager.LogMessageType.Error);
                // 歌曲已经存在
                return true;
            }
            catch (System.Exception n)
            {
                // Any other failure while adding affects only this item; true lets PrepareTrack
                // continue.
                faildCount++;
                ResultList.MediaFaildCount += 1;
                ResultList.RecordReult(item.Title + ext,
                    ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                transTotalSize -= currentFileSize;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                   n.StackTrace,
                   n.Message), LogMessager.LogMessageType.Error);
                return true;
            }
            // A successful add puts the track into the returned list, counts it, and records its
            // media type for the rebind step at the end of PrepareTrack.
            if (track != null)
            {
                CompletedTrackList.Add(track);
                OnTrackCreateCompletedEvent(track);
                SuccessAnalyCount += 1;

                //重置列表
                _rebindSet.Add(track.MediaType);

                //功能限值判断
                if (software.ProgramBaseInfo.AppType == ProgramType.Free)
                {
                    // On a Free build that fails the iTunes support check, the limit action is
                    // raised and the preparation stops after this track, with the remaining items
                    // recorded as cancelled.
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        //产品限制动作
                        OnProductLimitUpdateEvent();
                        //设置文件传输状态
                        IsOutofSpace = false;
                        return false;
                    }

                }
                else if (!software.IsRegister && (SuccessAnalyCount + MaxRefNum) >= software.ImportNum)
                {
                    //产品限制
                    OnProductLimitShowAEvent();
                    //设置文件传输状态
                    IsOutofSpace = false;
                    // An unregistered build stops once the analysed successes plus MaxRefNum reach
                    // ImportNum. For example, ImportNum 20 and MaxRefNum 18 stop after the second
                    // success, because 2 + 18 = 20.
                    return false;
                }

            }
            else
            {
                // No track could be built from this one: it fails alone, the transfer goes on.
                faildCount++;
                ResultList.MediaFaildCount += 1;
                ResultList.RecordReult(item.Title + ext, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                transTotalSize -= currentFileSize;
            }
            return true;
        }

        /// <summary>
        /// Fills newTrack.ArtworkFile with a local temporary image file. A purchases artwork file
        /// on the source is preferred. Otherwise, for a track flagged with artwork, the image is
        /// extracted from the media file itself. Any exception leaves ArtworkFile empty instead of
        /// failing the track.
        /// </summary>
        private void GetArtworkFromTrack(Track item, NewTrack newTrack)
        {
            try
            {
                if (newTrack == null)
                {
                    return;
                }
                // The purchases artwork path is relative to the source drive; it is copied into a
                // new system temp file and used as is.
                if (!string.IsNullOrEmpty(item.PurchasesArtworkPath) &&
                    spod.FileSystem.FileExists(Path.Combine(spod.FileSystem.DriveLetter, item.PurchasesArtworkPath)))
                {
                    string tempFile = Path.GetTempFileName();
                    spod.FileSystem.CopyFileFromDevice(Path.Combine(spod.DriveLetter, item.PurchasesArtworkPath), tempFile);
                    if (File.Exists(tempFile))
                    {
                        newTrack.ArtworkFile = tempFile;
                        return;
                    }
                }
                if (item.HasArtwork > 0)
                {
                    // On an iOS source the media file is first copied through the device provider
                    // into the session temp folder, named by DBId plus the file extension, and the
                    // artwork is then extracted from that local copy.
                    if (spod.DeviceInfo.IsIosDevice && spod.FileSystem.GetProvider() != null)
                    {
                        string filePath = item.DBId + Path.GetExtension(item.FilePath);
                        string tempSavePath = Path.Combine(spod.Session.TempFilesPath, filePath);
                        MediaFileWrapper.WrapperFileToLocal(spod.FileSystem.GetProvider(),
                                 System.IO.Path.Combine(spod.DriveLetter, item.FilePath), tempSavePath);
                        if (File.Exists(tempSavePath))
                        {
                            newTrack.ArtworkFile = UtilTools.CreateArtworkFileToTemp(tempSavePath);
                            try
                            {
                                // The local media copy is only needed for the extraction, so it is
                                // deleted right away; a failed delete is ignored.
                                File.Delete(tempSavePath);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (!spod.DeviceInfo.IsIosDevice)
                    {
                        // On a source that is not iOS, the media file is read directly from the
                        // device drive path.
                        newTrack.ArtworkFile =
                            UtilTools.CreateArtworkFileToTemp(System.IO.Path.Combine(spod.DriveLetter,
                                                                              item.FilePath));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // When newTrack is null the method has already returned, so this assignment only
                // runs after an exception on a real track.
                newTrack.ArtworkFile = "";
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",
                    ex.StackTrace,
                    ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        #region AirSync
        /// <summary>
        /// 接收到AirSync传输完成的事件.
        /// </summary>
        protected void OnSyncFinishedEvent()
        {
            // Used for the database-only AirSync run. The handler detaches itself, releases the
            // source lock, and closes the progress with the completed message.
            if (pod.DeviceInfo.IsAirSync)
            {
                if (airSync != null)
                {
                    airSync.SyncFinishedEvent -= OnSyncFinishedEvent;
                }
            }
            // 源设备解锁
            spod.EndSync();
            base.OnFileProgressCompleteEvent("MSG_COM_Completed", true, null);
        }

        /// <summary>
        /// Also receives AirSync's completion event, so it detaches every handler attached in
        /// DoProgress. Errors while detaching are swallowed, and the source device is always
        /// unlocked before the base completion runs.
        /// </summary>
        protected override void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (airSync != null)
            {
                try
                {
                    airSync.FileProgressMessageEvent -= OnFileProgressMessageEvent;
                    airSync.FileTotalProgressMessageEvent -= OnFileTotalProgressMessageEvent;
                    airSync.FileProgressDetailEvent -= OnFileProgressDetailEvent;
                    airSync.FileProgressCompleteEvent -= OnFileProgressCompleteEvent;
                    airSync.ProductLimitShowEvent -= OnProductLimitShowEvent;
                    airSync.ProgressPopupEvent -= OnProgressPopupEvent;
                    airSync.ProgressTextBoxEvent -= OnProgressTextBoxEvent;
                }
                catch { }
            }
            // 源设备解锁
            spod.EndSync();
            base.OnFileProgressCompleteEvent(messID, closeflag, parms);
        }
        #endregion

        /// <summary>
        /// Sets threadBreak so the loops in PrepareTrack and DoProgress stop at their next check,
        /// passes the cancel on to a running AirSync, and then ends the base sync, returning its
        /// result.
        /// </summary>
        public override bool SyncCancel()
        {
            threadBreak = true;
            if (airSync != null)
            {
                airSync.SyncCancel();
            }
            return EndSync();
        }

        /// <summary>
        /// Nothing to release beyond what the base class handles.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
