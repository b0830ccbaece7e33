/*
 * Imports a list of user-chosen media files onto the device in three stages: a first PrepareTrack
 * pass checks each file and creates device tracks, an optional conversion pass turns queued files
 * into outputs that get a second PrepareTrack pass, and a copy loop then writes each track's
 * source file to the device. BeforeProgress must run first, because it starts the sync and
 * attaches the copy-progress handlers that DoProgress detaches before EndSync. Per-file results
 * and counters (success, exist, failed, ignored) are shared base-class state that every stage
 * updates. The device database is saved before any file is copied, so a save failure cancels every
 * copy.
 */
using System.Linq;
using System.Text;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Exceptions;
using GarviVo.IPodDevice;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer.Util;
using GarviVo.Converter.MediaInfo;
using ToolsHelper.RegisterInfo;
using TagLib;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using GarviVo.Plist;
using System.IO;
using System.Collections.Generic;

using System;

using GarviVo.Transfer.MediaTrans;


namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 导入文件操作。
    /// </summary>
    public class FileImporter : AbstractProgress
    {
        #region 属性声明
        

        /// <summary>
        /// Files to import. After a conversion pass it is replaced by entities built from the
        /// converted output paths.
        /// </summary>
        protected List<TrackImportEntity> _importEntityList;

        /// <summary>
        /// Selected category node; it decides the supported extensions, the conversion mode and
        /// whether the ringtone plist is rewritten.
        /// </summary>
        protected Nodes _selectedNode;

        /// <summary>
        /// Target playlist id; 0 means import into the library only, and any other value also adds
        /// each created or already existing track to that playlist.
        /// </summary>
        protected Int64 _playlistID = 0;

        /// <summary>
        /// Tracks created during this run; CreateTrack adds it to DeviceImportNum to check the
        /// unregistered import limit.
        /// </summary>
        protected Int32 SuccessAnalyCount = 0;

        /// <summary>
        /// Device conversion config, created at the start of DoProgress; PrepareTrack reads its
        /// MediaFormat and AudioFormat to decide whether video and audio conversion are allowed.
        /// </summary>
        protected GarviVo.Converter.DeviceConfig.ConfigPlist fh;
        #endregion

        #region 构造函数部分
        


        /// <summary>
        /// 构造函数。
        /// </summary>
        public FileImporter()
        {

        }



        /// <summary>
        /// Leaves the entity list null, so DoProgress skips straight to the result event unless the
        /// list is set elsewhere.
        /// </summary>
        public FileImporter(string identify)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Import;
        }

        public FileImporter(string identify,string convertCacheFolder)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Import;
            this.ConvertCacheFolder = convertCacheFolder;
        }
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="identify">设备标识</param>
        /// <param name="entityList">文件实体集合</param>
        /// <param name="selectedNodes">选择的节点</param>
        public FileImporter(string identify, List<TrackImportEntity> entityList, Nodes selectedNodes, string convertCacheFolder)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.ConvertCacheFolder = convertCacheFolder;
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Import;
            this._importEntityList = entityList;
            this._selectedNode = selectedNodes;
        }


        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="identify">设备标识</param>
        /// <param name="entityList">文件实体集合</param>
        /// <param name="selectedNodes">选择的节点</param>
        public FileImporter(string identify, List<TrackImportEntity> entityList, Nodes selectedNodes, Int64 playlistId, string convertCacheFolder)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Import;
            this.ConvertCacheFolder = convertCacheFolder;
            this._importEntityList = entityList;
            this._selectedNode = selectedNodes;
            this._playlistID = playlistId;
        }
        #endregion 

        /// <summary>
        /// 检查是否可以导入
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeProgress()
        {
            // A null device (unknown identify key) makes BeforeProgress refuse the import.
            if (this.pod != null)
            {
                // Resets the converter before anything is queued, so files left over from an
                // earlier run are not converted again.
                mediaConv.ReInit();
                if (pod.MediaDamage)
                {
                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                if (this.CheckShareImporterInfo())
                {
                    pod.StartSync();
                    // GetType().ToString() yields the full type name, so any subclass whose name
                    // ends with AirSyncImporter skips the file-system handlers; DoProgress applies
                    // the same test when it detaches them.
                    if (!this.GetType().ToString().EndsWith("AirSyncImporter"))
                    {
                        // Removal at the end of DoProgress works with a fresh delegate because
                        // delegates to the same target and method compare equal.
                        pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                        pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 做导入操作。
        /// </summary>
        protected override void DoProgress()
        {
            if (_importEntityList != null && _importEntityList.Count > 0 && pod != null)
            {

                fh = new GarviVo.Converter.DeviceConfig.ConfigPlist(pod);
                
                List<Track> trackList = PrepareAndConvertTracks();

                if (!this.threadBreak)
                {
                    ShowSupportedMediaMessage();
                    if (!this.threadBreak)
                    {
                        OnFileProgressMessageEvent("MSG_COM_Update_DataBase", null);
                        OnProgressTextBoxEvent("MSG_COM_Updating_Database_Data", null);

                        try
                        {
                            // The database is committed before any file is copied, so tracks exist
                            // on the device before their files arrive.
                            this.pod.SaveChanges();
                            // Inside the same try, so an SQLiteOperationException from writing the
                            // ringtone plist takes the same path as a failed database save.
                            SaveRingtonePlist();
                        }
                        catch (SQLiteOperationException sqle)
                        {
                            OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);

                            // A failed save voids every success counted so far, and setting
                            // threadBreak sends all tracks to the cancelled branch below instead
                            // of copying them.
                            successCount = 0;
                            string otherlangName = "";
                            foreach (TrackImportEntity e in _importEntityList)
                            {
                                otherlangName = System.IO.Path.GetFileName(e.FilePath);

                                ResultList.ChangeItemStatus(otherlangName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                            }
                            this.threadBreak = true;
                            LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", sqle.StackTrace, sqle.Message), LogMessager.LogMessageType.Error);
                        }
                        if (!this.threadBreak)
                        {
                            // Timer starts only once copying begins, so the analysis and database
                            // time is not counted.
                            CalculateTimer.Start();
                            OnProgressTextBoxEvent("MSG_COM_Copying_files", null);
                            string oneFileName = "";
                            // Snapshot of the track count; the list is not changed inside the
                            // loop.
                            int Count = trackList.Count;
                            List<Track> uncopiedTracks = new List<Track>();
                            
                            for (int i = 0; i < Count; i++)
                            {
                                Track track = trackList[i];
                                // threadBreak is checked per track, so a cancel during copying
                                // records each remaining track as cancelled instead of stopping
                                // the loop.
                                if (!this.threadBreak)
                                {
                                    CurrentItem = i + 1;
                                    try
                                    {
                                        // FileInfo.Name strips the directory; an invalid path
                                        // leaves the name empty instead of aborting the copy.
                                        oneFileName = new FileInfo(track.SrcFilePath).Name;  // 去掉路径，只显示要传输的文件名。
                                    }
                                    catch
                                    {
                                        oneFileName = "";
                                    }
                                    
                                    OnFileProgressMessageEvent("MSG_COM_Copying_File", oneFileName);
                                    OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress",(i+1).ToString(),TotalItem.ToString());


                                    try
                                    {
                                        LogMessager.WriteInfo(string.Format("File \"{0}\" being analyzed", track.FilePath));
                                        // Destination is the track's device-relative FilePath
                                        // joined to the drive root; the source is the local
                                        // SrcFilePath.
                                        pod.FileSystem.CopyFileToDevice(track.SrcFilePath, System.IO.Path.Combine(pod.FileSystem.DriveLetter, track.FilePath));
                                        // The existence check after copying sets FileIsExist, and
                                        // listeners are told through the track-exists event.
                                        if (pod.FileSystem.FileExists(System.IO.Path.Combine(pod.FileSystem.DriveLetter, track.FilePath)))
                                        {
                                            track.FileIsExist = true;
                                        }
                                        else
                                        {
                                            track.FileIsExist = false;
                                        }
                                        OnTrackFileIsExistEvent(track.FileIsExist, track.Id);
                                        successCount += 1;
                                        ResultList.MediaSuccessCount += 1;
                                        ResultList.RecordReult(oneFileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                                    }
                                    catch (Exception exData)
                                    {
                                        // Takes the uncopied part of the failed file out of the
                                        // total size, e.g. a 10 MB file that failed after 4 MB
                                        // lowers transTotalSize by 6 MB.
                                        transTotalSize = transTotalSize - (currentFileSize - currentFileCopidSize);
                                        LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", exData.StackTrace, exData.Message), LogMessager.LogMessageType.Error);

                                        OnProgressPopupEvent("MSG_COM_Transfer_Failed", ErrorLevelEnum.Remind, oneFileName);
                                        faildCount += 1;
                                        ResultList.MediaFaildCount += 1;
                                        ResultList.RecordReult(oneFileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Reached when cancelled mid-copy: the track counts as ignored,
                                    // is recorded as cancelled and leaves the database again below.
                                    ignoreCount += 1;
                                    oneFileName = System.IO.Path.GetFileName(track.SrcFilePath);
                                    ResultList.MediaIgnoreCount += 1;
                                    ResultList.RecordReult(oneFileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                    uncopiedTracks.Add(track);
                                }
                            }                            
                            if (uncopiedTracks.Count > 0)
                            {
                                RemoveUncopiedTracks(uncopiedTracks);
                                SaveRingtonePlist();
                            }
                        }
                        else
                        {
                            // A cancel or failed save after analysis: every prepared track is
                            // recorded as cancelled and nothing is copied.
                            string itemName = "";
                            foreach (Track e in trackList)
                            {
                                ignoreCount += 1;
                                itemName = System.IO.Path.GetFileName(e.SrcFilePath);
                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(itemName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                pod.VerifyRemoveTracks(e); // added while analysed, it leaves the device object again
                            }
                        }
                    }
                    else
                    {
                        string itemName = "";
                        foreach (Track e in trackList)
                        {
                            ignoreCount += 1;
                            itemName = System.IO.Path.GetFileName(e.SrcFilePath);
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(itemName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                            pod.VerifyRemoveTracks(e);
                        }
                    }
                }
                else
                {
                    string itemName = "";
                    foreach(Track e in trackList)
                    {
                        ignoreCount += 1;
                        itemName = System.IO.Path.GetFileName(e.SrcFilePath);
                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(itemName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                        pod.VerifyRemoveTracks(e);
                    }
                }

                #region 如果还没注册但是转换成功的就记录电脑里达到限制的次数
                // When the software needs registration and is not registered, this run's success
                // count is stored under the device serial number, which feeds the trial import
                // limit.
                if (software.IsNeedRegister)
                {
                    if (!software.IsRegister)
                    {
                        DeviceRegInfo deviceRegInfo = DeviceRegInfo.getInstence();
                        deviceRegInfo.WriteIniImportNumByKey(this.pod.DeviceInfo.SerialNumber,successCount);
                    }
                }
                #endregion

                OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false,successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
            }
            else
            {
                // Nothing to import or no device: the result event reports the counters as they
                // stand.
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
            }

            // Handlers are detached before EndSync, mirroring the attach in BeforeProgress.
            if (!this.GetType().ToString().EndsWith("AirSyncImporter"))
            {
                pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
            }
            base.EndSync();
        }



       

        /// <summary>
        /// Analyses every entity in _importEntityList and returns the tracks created on the device.
        /// With IsConvert false, each file is first checked against the converter; files needing
        /// conversion are passed over here and left to the conversion stage. Supported files go
        /// through CreateTrack, unsupported ones are handed to CreateConvertInfo or recorded as
        /// skipped, and a false result from CreateTrack stops the loop after marking the rest as
        /// failed.
        /// </summary>
        protected List<Track> PrepareTrack(bool IsConvert)
        {
            Int32 totalCount = 0;

            // Declared outside the loop: it stays false when the software has no converter, and is
            // otherwise reassigned for every entity.
            bool NeedConvert = false;

            List<Track> trackList = new List<Track>();

            OnFileProgressMessageEvent("MSG_COM_Detect_Data", null);

            OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data", null);

            bool m;
            bool a;
          
            LogMessager.WriteDebug(string.Format("select node is {0}",_selectedNode.ToString()));
            //得到您当前选中的节点，和这个节点所支持的格式
            string[] supportExt = CommonTools.GetSupportFile(_selectedNode.ToString(), out m, out a, pod.DeviceInfo.IsSupportVideo).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            LogMessager.WriteDebug(string.Format("select node SupportVideo is {0}, SupportAudio is {1}",m,a));
            totalCount = _importEntityList.Count();
            // Conversion is allowed unless the device config says noMediaConvert or
            // noAudiaConvert.
            bool cvm = fh.MediaFormat == GarviVo.Converter.MediaEntity.MediaFormatEnum.noMediaConvert ? false : true;
            bool cva = fh.AudioFormat == GarviVo.Converter.MediaEntity.MediaFormatEnum.noAudiaConvert ? false : true;

            LogMessager.WriteDebug(string.Format("Config SupportVideoConvert is {0}, SupportAudioConvert is {1}", cvm, cva));
            Track track = null;

            MediaInfoTool minfo = MediaInfoTool.getInstence();
            // Opened once for the whole loop and closed after it, so a break out of the loop still
            // reaches the close.
            minfo.OpenMediaInfo();

            //判断当前媒体文件是否要转换
            for (int k = 0; k < totalCount; k++)
            {
                TrackImportEntity entity = _importEntityList[k];
                LogMessager.WriteDebug(string.Format("Check whether \"{0}\" file need to be converted start", entity.FilePath));
                if (this.software.IsSupportConverter)
                {
                    
                    if (!IsConvert)
                    {
                        NeedConvert = mediaConv.CheckDeviceConvert(pod, entity.FilePath, cvm, cva, m, a);
                    }
                    else
                    {
                        NeedConvert = false;
                    }
                }
                LogMessager.WriteDebug(string.Format("Check whether \"{0}\" file need to be converted end", entity.FilePath));
                if (NeedConvert == false)
                {
                    string otherlangName = "";
                    if (!threadBreak)
                    {
                        FileInfo mediaFile = new FileInfo(entity.FilePath);
                        // A missing file only produces a text-box message; no result is recorded
                        // for it.
                        if (!mediaFile.Exists)
                        {
                            OnProgressTextBoxEvent("MSG_COM_File_Not_Exist", mediaFile.Name);
                        }
                        else
                        {
                            OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", mediaFile.Name);
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", (k + 1).ToString(), totalCount.ToString());

                            // Registers the M4b and M4r resolvers before CreateTrack calls
                            // TagLib.File.Create on this file.
                            TagLib.File.AddFileTypeResolver(UtilTools.M4bResolver);
                            TagLib.File.AddFileTypeResolver(UtilTools.M4rResolver);

                            int mediaType = entity.MediaTypeInt;
                            LogMessager.WriteInfo(string.Format("File \"{0}\" being analyzed", entity.FilePath));
                            if (CheckFileSupport(ref supportExt, entity))
                            {

                                bool isOutofSpace = false;
                                // totalCount and SuccessAnalyCount are passed by reference, so
                                // CreateTrack's counters update the same storage used here.
                                if (!CreateTrack(ref totalCount, ref SuccessAnalyCount, ref trackList, k, ref entity, out track, ref isOutofSpace))
                                {
                                    if (isOutofSpace)
                                    {
                                        // Out of space: every entity from the current index to the
                                        // end is recorded as failed for lack of space.
                                        for (int i = k; i < totalCount; i++)
                                        {
                                            ignoreCount += 1;
                                            entity = _importEntityList[i];
                                            otherlangName = System.IO.Path.GetFileName(entity.FilePath);
                                            ResultList.MediaIgnoreCount += 1;
                                            ResultList.RecordReult(otherlangName, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Device_OutofSpace", null);
                                        }
                                    }
                                    else
                                    {
                                        // Any other false result (the import limit was reached)
                                        // records every entity from the current index on as
                                        // cancelled.
                                        for (int i = k; i < totalCount; i++)
                                        {
                                            ignoreCount += 1;
                                            entity = _importEntityList[i];
                                            otherlangName = System.IO.Path.GetFileName(entity.FilePath);
                                            ResultList.MediaIgnoreCount += 1;
                                            ResultList.RecordReult(otherlangName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                        }
                                    }
                                    // Stops analysis, but the tracks already in trackList are
                                    // still returned and copied.
                                    break;
                                }
                            }
                            else
                            {
                                #region 不支持的文件格式，专门判断不支持的格式
                                if (this.software.IsSupportConverter)
                                {
                                     // When conversion info is created, nothing is recorded here;
                                     // the file is left for the conversion stage.
                                     if (!mediaConv.CreateConvertInfo(entity.FilePath, cvm, cva, m, a))
                                     {
                                         ignoreCount += 1;
                                         otherlangName = System.IO.Path.GetFileName(entity.FilePath);
                                         ResultList.MediaIgnoreCount += 1;
                                         ResultList.RecordReult(otherlangName, ResultTypeEnum.Failed, "MSG_TranResult_Skiped_Device_NotSupport", null);
                                         LogMessager.WriteDebug("Softwore support converter but media not support convert in PrepareTrack(FileImporter)");
                                     }
                                     
                                }
                                else
                                {
                                    ignoreCount += 1;
                                    otherlangName = System.IO.Path.GetFileName(entity.FilePath);
                                    ResultList.MediaIgnoreCount += 1;
                                    ResultList.RecordReult(otherlangName, ResultTypeEnum.Failed, "MSG_TranResult_Skiped_Device_NotSupport", null);
                                    LogMessager.WriteDebug("Softwore not support converter in PrepareTrack(FileImporter)");
                                } 
                                #endregion
                            }                           
                        }
                    }
                    else
                    {
                        // Cancelled during analysis: the file is recorded as cancelled and no
                        // track is created.
                        ignoreCount += 1;
                        otherlangName = System.IO.Path.GetFileName(entity.FilePath);
                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(otherlangName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                    }
                }
            }
            try
            {
                minfo.CloseMediaInfo();
            }
            catch
            { 
            }

            // Handed the set of media types of the tracks created in this run.
            ReBindListValueTool.ResetReBindListValue(pod, _rebindSet.ToArray());

            return trackList;
        }
        

        /// <summary>
        /// Turns the chosen files into device tracks: the files the converter flags are converted
        /// first and then made into tracks too.
        /// </summary>
        protected List<Track> PrepareAndConvertTracks()
        {
            // Fixed from the original selection and used as the denominator of the
            // copy-progress message, even after conversion changes the list.
            TotalItem = _importEntityList.Count();
            // First pass: files the converter flags are not turned into tracks here; the
            // converter queue length below decides whether conversion runs.
            List<Track> trackList = PrepareTrack(false);
            //第一次碰转换的
            LogMessager.WriteDebug(string.Format("Convert count is {0} (FileImporter)",mediaConv.ConvertDescrQueue.Length));
            if (mediaConv.ConvertDescrQueue.Length > 0)
            {
                // Only the ringtone category asks for audio-only conversion.
                bool SupportAudio = _selectedNode == Nodes.Category_Ringtone ? true : false;
                LogMessager.WriteDebug("start convert (FileImporter)");
                StartConvertMedia(SupportAudio);
                OnStartConvert();
                // Blocks until the conversion stage signals detailCollectedEvent;
                // OutputFileArr is read only after that.
                detailCollectedEvent.WaitOne();
                LogMessager.WriteDebug("end convert (FileImporter)");
                if (this.OutputFileArr != null && this.OutputFileArr.Count > 0)
                {
                    // Converted outputs replace the original entities as non-video with media
                    // type 0; from here on, the failure handler for the database save also
                    // reads this list.
                    this._importEntityList = this.OutputFileArr.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
                    if (_importEntityList != null && _importEntityList.Count > 0)
                    {

                        // Second pass with IsConvert true, so converted files go straight to
                        // track creation without another conversion check.
                        trackList.AddRange(PrepareTrack(true));
                    }
                    else
                    {
                        trackList = PrepareTrack(true);
                    }
                }
            }
            return trackList;
        }

        /// <summary>
        /// Tells the user which of the chosen media types the device refused, or else which types
        /// the category takes.
        /// </summary>
        protected void ShowSupportedMediaMessage()
        {
            if (this.ignoreMediaTypeSet != null && this.ignoreMediaTypeSet.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string mt in ignoreMediaTypeSet)
                {
                    // Builds a comma list, e.g. {"avi","mkv"} gives "avi,mkv," and TrimEnd
                    // leaves "avi,mkv".
                    sb.Append(mt + ",");
                }
                OnProgressPopupEvent("MSG_IMP_Device_Supported_Media", ErrorLevelEnum.Remind, pod.DeviceInfo.DeviceName, sb.ToString().TrimEnd(','));
            }
            else
            {
                string mediaType = _selectedNode.ToString();
                // Keeps the text after the first underscore, e.g. "Category_Ringtone"
                // gives "Ringtone"; with no underscore IndexOf returns -1, so the whole
                // name is kept.
                mediaType = mediaType.Substring(mediaType.IndexOf('_') + 1);
                bool isConvertM = false;
                bool isConvertA = false;
                OnProgressPopupEvent("MSG_IMP_MediaType_Supported_Media", ErrorLevelEnum.Remind, mediaType, CommonTools.GetSupportFile(_selectedNode.ToString(),out isConvertM,out isConvertA,pod.DeviceInfo.IsSupportVideo));
            }
        }

        /// <summary>
        /// Runs only for the ringtone category. The plist lists every ringtone track on the device,
        /// not just the new ones (RingtongPlist.SaveToDevice).
        /// </summary>
        protected void SaveRingtonePlist()
        {
            if (this._selectedNode == Nodes.Category_Ringtone)
            {
                OnFileProgressMessageEvent("MSG_COM_Update_DataBase", null);
                RingtongPlist.SaveToDevice(pod);
            }
        }

        /// <summary>
        /// Builds track metadata for one entity, adds the track to the device and records the
        /// result. It returns false only to stop the whole analysis loop: out of space
        /// (IsOutofSpace true) or an import limit reached (IsOutofSpace false). Duplicates and
        /// unknown errors are recorded and return true, so analysis continues.
        /// </summary>
        private bool CreateTrack(ref Int32 TotalCount, ref Int32 SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, ref TrackImportEntity entity, out Track track, ref bool IsOutofSpace)
        {

            LogMessager.WriteInfo(string.Format("Taglib start: {0}",entity.FilePath));

            NewTrack trackInfo = null;
            TagLib.File file;
            try
            {
                // Metadata comes from a fallback chain: TagLib tags first, then analysis of the
                // entity alone, then a blank track, so trackInfo is always set unless all three
                // throw.
                file = TagLib.File.Create(entity.FilePath);
                trackInfo = UtilTools.AnalyCreateTrack(file, ref entity, ref _selectedNode);
            }
            catch 
            {
                try
                {
                    trackInfo = UtilTools.AnalyCreateTrack(entity, ref _selectedNode);
                }
                catch
                {
                    trackInfo = UtilTools.CreateBlankTrack(ref entity, ref _selectedNode);//crate blank track
                }
            }

            LogMessager.WriteInfo(string.Format("Taglib end: {0}", entity.FilePath));
            // Sets the current file size that each failure branch below subtracts from
            // transTotalSize again.
            CalculateFileSize(entity.FilePath);
            track = null;
            try
            {
                // The running total size is passed so the device can refuse the track when space
                // is short.
                track = pod.Tracks.Add(trackInfo, false, transTotalSize);
            }
            catch (OutOfDiskSpaceException ex) //磁盘空间不够
            {
                
                // Counts the current entity and all after it as failed, e.g. 10 entities with the
                // failure at index 3 adds 7.
                faildCount += (TotalCount - CurrentIndex);
                ResultList.MediaFaildCount += (TotalCount - CurrentIndex); // the files of this step, not the running total

                ResultList.RecordReult(trackInfo.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace", null);
                transTotalSize = transTotalSize - currentFileSize;

                OnProgressPopupEvent(ex.MessageId,ErrorLevelEnum.Error,ex.MsgParas);

                IsOutofSpace = true;

                LogMessager.WriteInfo("Create Track Out Of Disk Space, jump create track.");
                return false;
            }
            catch (TrackAlreadyExistsException e)
            {
                // Library import: a duplicate is counted as existing and skipped, and its size is
                // removed from the total.
                if (this._playlistID == 0)
                {
                    exsitCount += 1;
                    string otherLangName = "";
                    FileInfo fi = new FileInfo(trackInfo.FilePath);
                    if (fi.Exists)
                    {
                        try
                        {
                            // Display name is the title plus the source extension, e.g. "Song" and
                            // ".mp3" give "Song.mp3".
                            otherLangName = trackInfo.Title + fi.Extension;
                        }
                        catch 
                        {
                            otherLangName = trackInfo.Title;
                        }
                    }
                    else
                    {
                        otherLangName = trackInfo.Title;
                    }
                    ResultList.MediaExsitCount += 1;
                    ResultList.RecordReult(otherLangName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed", null);
                    transTotalSize = transTotalSize - currentFileSize;
                    OnProgressTextBoxEvent(e.MessageId, e.MsgParas);
                    return true;
                }
                else
                {
                    // Playlist import: the existing track is added to the playlist and counted as
                    // a success. It is on the device already, so it does not go on to the shared
                    // tail below (a second playlist entry and a copy with no new file).
                    Playlist pl = pod.Playlists.GetPlaylistById(_playlistID);
                    if (pl != null)
                    {
                        track = e.ExistingTrack;
                        if(track != null)
                        {
                            try
                            {
                                pl.AddTrack(track);
                                successCount += 1;
                                string otherLangName = "";
                                FileInfo fi = new FileInfo(trackInfo.FilePath);
                                if (fi.Exists)
                                {
                                    try
                                    {
                                        otherLangName = trackInfo.Title + fi.Extension;
                                    }
                                    catch 
                                    {
                                        otherLangName = trackInfo.Title;
                                    }
                                }
                                else
                                {
                                    otherLangName = trackInfo.Title;
                                }
                                ResultList.MediaSuccessCount += 1;
                                ResultList.RecordReult(otherLangName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                            }
                            catch
                            { }
                        }
                        
                    }
                    LogMessager.WriteInfo("Track exsit.");
                    transTotalSize = transTotalSize - currentFileSize;
                    return true;
                }
                
            }
            catch (Exception)
            {
                // Any other error fails only this file; the loop continues with the next one.
                faildCount += 1;
                ResultList.MediaFaildCount += 1;
                ResultList.RecordReult(trackInfo.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                transTotalSize = transTotalSize - currentFileSize;
                LogMessager.WriteInfo("Create track unknown error, continue next media.");
                return true;
            }


            if (track != null)
            {
                //当是歌单的时候需要把导入的歌曲加入到AddToPlaylist
                if (this._playlistID != 0)
                {

                    Playlist pl = pod.Playlists.GetPlaylistById(_playlistID);
                    if (pl != null)
                    {
                        // A newly created track is linked to the target playlist before it joins
                        // the copy list.
                        pl.AddTrack(track);
                    }
                }
                CompletedTrackList.Add(track);
                OnTrackCreateCompletedEvent(track);

                this.SuccessAnalyCount = this.SuccessAnalyCount + 1;
                // Remembers the media type for the list rebind done at the end of PrepareTrack.
                _rebindSet.Add(track.MediaType);
                //在这里统一设置为必须注册，免得有什么地方漏掉注册检查了。
                if (this.software.ProgramBaseInfo.AppType == ProgramType.Single_Version)
                {
                    // Single-version builds stop the import once CheckSoftwareIsNotSupportiTunes
                    // reports true.
                    if (this.software.CheckSoftwareIsNotSupportiTunes())
                    {
                        OnProductLimitUpdateEvent();
                        IsOutofSpace = false;
                        return false;
                    }
                }
                else if (!software.IsRegister && this.SuccessAnalyCount + this.DeviceImportNum >= this.software.ImportNum)
                {
                    OnProductLimitShowAEvent();
                    IsOutofSpace = false;
                    this.mediaConv.ReInit();
                    return false;
                }
            }
            else
            {
                LogMessager.WriteInfo("track is null, continue next media.");
            }

            return true;
        }

        private bool CheckFileSupport(ref string[] supportExt, TrackImportEntity entity)
        {
            // An entity that carries its own media type is judged by type and video flag instead
            // of by extension.
            if (!entity.IsContainMediaType)
            {
                bool ifSurpport = false;
                if (System.IO.File.Exists(entity.FilePath))
                {
                    string fileExt = new FileInfo(entity.FilePath).Extension;

                    if (!String.IsNullOrEmpty(fileExt))
                    {
                        // Each pattern such as "*.mp3" becomes ".mp3" and is compared with exact,
                        // case-sensitive string equality to FileInfo.Extension; a missing file or
                        // an empty extension leaves the result false.
                        // Compared ignoring case, so "SONG.MP3" is taken as it is and not re-encoded.
                        if ((from e in supportExt where string.Equals(e.Replace('*', ' ').Trim(), fileExt, StringComparison.OrdinalIgnoreCase) select e).ToList().Count > 0)
                        { ifSurpport = true; }
                        else
                        { ifSurpport = false; }
                    }
                }
                return ifSurpport;
            }
            else
            {
                return CheckSupportMediaType(entity.MediaTypeInt, entity.IsVideo);
            }
        }

        

        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
