/*
 * Imports a list of iTunes tracks, and optionally their playlists, onto a connected device.
 * DoProgress keeps only the tracks whose media type the device supports. PrepareTrack then reads
 * each file's tags and adds it to the device's track database through CreateTrack, leaving files
 * that need conversion to mediaConv, whose outputs go through the inherited PrepareTrack. The
 * tracks created are then either handed to an AirSync session or, for other devices, saved into
 * the device database and copied file by file. The counters (successCount, exsitCount, faildCount,
 * ignoreCount) and ResultList are shared by every step and feed the final result message. Once
 * threadBreak is true, each later stage records the remaining tracks as cancelled instead of
 * sending them.
 */
namespace GarviVo.Transfer.MediaTrans
{
    using CommonEnum;
    using GarviVo;
    using GarviVo.Converter;
    using GarviVo.Converter.DeviceConfig;
    using GarviVo.Converter.MediaEntity;
    using GarviVo.Converter.MediaInfo;
    using GarviVo.CPod;
    using GarviVo.Exceptions;
    using GarviVo.IPodDevice.FileSystems;
    using GarviVo.Parsers.iTunesDB;
    using GarviVo.Transfer.Entity;
    using GarviVo.Transfer.Util;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using TagLib;
    using ToolsHelper.RegisterInfo;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;
    using SourceTrack = iTunesAnalyze.Entity.Track;
    using SourcePlaylist = iTunesAnalyze.Entity.Playlist;

    public class iTunesToDevice : FileImporter
    {
        /// <summary>
        /// Holds the source names of playlists created on the device in this job, even when the
        /// device copy got a trailing "1". If saving the database fails, DoProgress marks each of
        /// them failed.
        /// </summary>
        private List<string> CompletePlaylist = new List<string>();
        /// <summary>
        /// Set together with fh in DoProgress. PrepareTrack reads its MediaFormat and AudioFormat
        /// to decide whether media or audio conversion is wanted, so it must be set before
        /// PrepareTrack runs.
        /// </summary>
        private ConfigPlist configPlist;
        /// <summary>
        /// Starts as the caller's list. DoProgress replaces it with the subset whose media type the
        /// device supports, and PrepareTrack indexes into that subset.
        /// </summary>
        private List<SourceTrack> iTunesTrackList;
        /// <summary>
        /// Null with the three-argument constructor. In that case AddPlaylist and the per-track
        /// playlist matching are both skipped.
        /// </summary>
        private List<SourcePlaylist> iTunesPlaylist;
        private string IdentifyKey = "";
        /// <summary>
        /// Created at most once, in DoProgress's AirSync branch. It stays null for other devices,
        /// and SyncCancel and OnFileProgressCompleteEvent both check for that.
        /// </summary>
        private AirSync airSync;
        /// <summary>
        /// Passed on to UtilTools.AnalyCreateTrack. The shorter constructor leaves it false.
        /// </summary>
        private bool IsImportRatingAndPlayCount;

        /// <summary>
        /// This form keeps no playlists and does not import rating or play count.
        /// </summary>
        public iTunesToDevice(string identify, List<SourceTrack> itunesTrackList, string convertCacheFolder)
            : base(identify, convertCacheFolder)
        {
            this.IdentifyKey = identify;
            this.iTunesTrackList = itunesTrackList;
            this.ConvertCacheFolder = convertCacheFolder;
        }

        /// <summary>
        /// Playlists given here are created on the device before any track is added, and
        /// PrepareTrack fills them with the matching tracks.
        /// </summary>
        public iTunesToDevice(string identify, List<SourceTrack> itunesTrackList, List<SourcePlaylist> itunesPlaylist, bool ImportRatingAndPlayCount, string convertCacheFolder)
            : base(identify, convertCacheFolder)
        {
            this.IdentifyKey = identify;
            this.iTunesTrackList = itunesTrackList;
            this.iTunesPlaylist = itunesPlaylist;
            this.IsImportRatingAndPlayCount = ImportRatingAndPlayCount;
            this.ConvertCacheFolder = convertCacheFolder;
        }

        protected override void DoProgress()
        {
            LogMessager.WriteInfo(string.Format("iTunesTrackList's count is {0}", this.iTunesTrackList.Count<SourceTrack>()));
            // Ends up as the supported subset, or stays an empty list when no track matches.
            List<SourceTrack> track = new List<SourceTrack>();
            List<SourceTrack> unsupportTrackList = new List<SourceTrack>();
            // Filled by GetSupportTrack with the integer media-type codes that the device's
            // capability flags allow.
            List<int> SupportMediaType = new List<int>();
            this.GetSupportTrack(SupportMediaType);
            // Cross join of tracks and codes that keeps the pairs where (int)MediaType equals a
            // code. GetSupportTrack never adds a code twice, so each supported track appears once,
            // in its original order. Example: a device with only music support yields codes {1,
            // 0}, so a track of type 2 is dropped.
            IEnumerable<SourceTrack> source = from a in (from t in this.iTunesTrackList
                                                         from s in SupportMediaType
                                                         select new { t = t, s = s }).Where(a => (int) a.t.MediaType == a.s) select a.t;
            if ((source != null) && (source.ToList<SourceTrack>().Count > 0))
            {
                track = source.ToList<SourceTrack>();
                LogMessager.WriteInfo(string.Format("SupportTrackList's count is {0}", track.Count<SourceTrack>()));
            }
            if (this.iTunesTrackList.Count != track.Count)
            {
                // Except uses default equality and returns distinct elements, so each leftover
                // track object is recorded once, as cancelled, under its file name. Only
                // ResultList.MediaIgnoreCount grows here, not ignoreCount, so these files are not
                // part of the ignored figure in the final message.
                source = this.iTunesTrackList.Except<SourceTrack>(track);
                if ((source != null) && (source.ToList<SourceTrack>().Count > 0))
                {
                    unsupportTrackList = source.ToList<SourceTrack>();
                    LogMessager.WriteInfo(string.Format("UnSupportTrackList's count is {0}", unsupportTrackList.Count<SourceTrack>()));
                    foreach (SourceTrack unsupportTrack in unsupportTrackList)
                    {
                        string fileName = Path.GetFileName(unsupportTrack.Location);
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                    }
                }
            }
            // From here on the job works only on supported tracks; both TotalItem and PrepareTrack
            // use this list.
            this.iTunesTrackList = track;
            // An empty list and a missing pod both skip the import and fall through to the
            // result-only branch at the end.
            if (((this.iTunesTrackList != null) && (this.iTunesTrackList.Count > 0)) && (this.pod != null))
            {
                this.fh = this.configPlist = new ConfigPlist(this.pod);
                this.TotalItem = this.iTunesTrackList.Count<SourceTrack>();
                // Calls the private PrepareTrack below; false lets it ask mediaConv whether each
                // track needs conversion. The returned list holds only newly added tracks, not
                // ones found already on the device.
                List<Track> createCompleteTrackList = this.PrepareTrack(false);
                // Conversion runs only when the analysis pass left descriptions in mediaConv's
                // queue.
                if (this.mediaConv.ConvertDescrQueue.Length > 0)
                {
                    this.StartConvertMedia(false);
                    base.OnStartConvert();
                    // Blocks this thread until detailCollectedEvent is set, so OutputFileArr is
                    // read only after that point.
                    this.detailCollectedEvent.WaitOne();
                    if ((this.OutputFileArr != null) && (this.OutputFileArr.Count > 0))
                    {
                        // Each converted output becomes an import entity marked as audio with
                        // media type 0, whatever the source was. base.PrepareTrack(true) is the
                        // inherited method, not the private one here, and its tracks are appended
                        // after those from the first pass.
                        this._importEntityList = (from f in this.OutputFileArr select new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList<TrackImportEntity>();
                        if ((this._importEntityList != null) && (this._importEntityList.Count > 0))
                        {
                            createCompleteTrackList.AddRange(base.PrepareTrack(true));
                        }
                        else
                        {
                            createCompleteTrackList = base.PrepareTrack(true);
                        }
                    }
                }
                // Each nested threadBreak check below has its own else. That else walks
                // createCompleteTrackList, counts every track as ignored, records it as cancelled
                // and passes it to pod.VerifyRemoveTracks.
                if (!this.threadBreak)
                {
                    // When some media types were ignored, the popup lists them comma-joined. For
                    // example, "A" and "B" build "A,B,", and TrimEnd drops the trailing comma to
                    // give "A,B".
                    if ((this.ignoreMediaTypeSet != null) && (this.ignoreMediaTypeSet.Count > 0))
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (string ignoreMediaType in this.ignoreMediaTypeSet)
                        {
                            builder.Append(ignoreMediaType + ",");
                        }
                        base.OnProgressPopupEvent("MSG_IMP_Device_Supported_Media", ErrorLevelEnum.Remind, new object[] { this.pod.DeviceInfo.DeviceName, builder.ToString().TrimEnd(new char[] { ',' }) });
                    }
                    else
                    {
                        bool isAudio;
                        bool isVideo;
                        // Enum ToString gives the member name, and cutting up to the first
                        // underscore turns "Category_AllMedia" into "AllMedia".
                        string nodeName = Nodes.Category_AllMedia.ToString();
                        nodeName = nodeName.Substring(nodeName.IndexOf('_') + 1);
                        base.OnProgressPopupEvent("MSG_IMP_MediaType_Supported_Media", ErrorLevelEnum.Remind, new object[] { nodeName, CommonTools.GetSupportFile(this._selectedNode.ToString(), out isAudio, out isVideo, this.pod.DeviceInfo.IsSupportVideo) });
                    }
                    if (!this.threadBreak)
                    {
                        // AirSync devices hand the work to an AirSync session instead of saving
                        // and copying here.
                        if (this.pod.DeviceInfo.IsAirSync)
                        {
                            if (createCompleteTrackList.Count<Track>() > 0)
                            {
                                // The session is built with the created tracks and the size, total
                                // and counters gathered so far. Its FileProgressCompleteEvent is
                                // routed to this class's override, which detaches all seven
                                // handlers again.
                                if (this.airSync == null)
                                {
                                    this.airSync = new AirSync(this.IdentifyKey, createCompleteTrackList, this.ConvertCacheFolder, this.transTotalSize, this.TotalItem, this.exsitCount, this.ignoreCount);
                                    this.airSync.StartSync(this.CalculateTimer);
                                    this.airSync.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(base.OnFileProgressMessageEvent);
                                    this.airSync.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(base.OnFileTotalProgressMessageEvent);
                                    this.airSync.FileProgressDetailEvent += new AbstractProgress.FileProgressDetailHandler(base.OnFileProgressDetailEvent);
                                    this.airSync.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(this.OnFileProgressCompleteEvent);
                                    this.airSync.ProductLimitShowEvent += new AbstractProgress.ProductLimitShowHandle(this.OnProductLimitShowEvent);
                                    this.airSync.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(base.OnProgressPopupEvent);
                                    this.airSync.ProgressTextBoxEvent += new AbstractProgress.ProgressTextBoxHandler(base.OnProgressTextBoxEvent);
                                }
                            }
                            else if (this.pod._musicDatabase.IsDirty)
                            {
                                AirSync databaseSync = new AirSync(this.pod, SyncCtrType.Other);
                                databaseSync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
                                databaseSync.StartSync();
                            }
                            else
                            {
                                if (!this.pod.DeviceInfo.IsAirSync)
                                {
                                    this.pod.FileSystem.SyncCancelled -= new EventHandler(base.OnSyncCancelled);
                                }
                                // Nothing to send and nothing changed: the sync ends at once and
                                // the current counters are reported.
                                base.EndSync();
                                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { this.successCount.ToString(), this.exsitCount.ToString(), this.faildCount.ToString(), this.ignoreCount.ToString() }); // success, exist, failed, ignored, as every job sends them
                            }
                        }
                        else
                        {
                            // For other devices the database is written first, and the media files
                            // are copied only afterwards.
                            base.OnFileProgressMessageEvent("MSG_COM_Update_DataBase", null);
                            base.OnProgressTextBoxEvent("MSG_COM_Updating_Database_Data", null);
                            try
                            {
                                // If either save throws, no file is copied. Every created track
                                // and every name in CompletePlaylist is set to failed, and
                                // threadBreak is set so that the else branch further down runs.
                                this.pod.SaveChanges();
                                this.SaveRingtonePlist();
                            }
                            catch (Exception exception)
                            {
                                base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, new object[] { this.pod.DeviceInfo.DeviceName });
                                // Zeroed because the copy loop will not run, so no file can have
                                // succeeded.
                                this.successCount = 0;
                                string fileName = "";
                                foreach (Track deviceTrack in createCompleteTrackList)
                                {
                                    fileName = Path.GetFileName(deviceTrack.SrcFilePath);
                                    this.ResultList.ChangeItemStatus(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                }
                                foreach (string playlistName in this.CompletePlaylist)
                                {
                                    this.ResultList.ChangeItemStatus(playlistName, ResultTypeEnum.Failed, "MSG_PlaylistResult_Failed", null);
                                }
                                this.threadBreak = true;
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exception.StackTrace, exception.Message), LogMessager.LogMessageType.Error);
                            }
                            if (!this.threadBreak)
                            {
                                this.CalculateTimer.Start();
                                base.OnProgressTextBoxEvent("MSG_COM_Copying_files", null);
                                string fileName = "";
                                int count = createCompleteTrackList.Count;
                                List<Track> uncopiedTracks = new List<Track>();
                                // The loop visits every created track even after a cancel so that
                                // each one gets a result entry. Once threadBreak is true, the
                                // remaining tracks take the else branch and are gathered in
                                // uncopiedTracks.
                                for (int i = 0; i < count; i++)
                                {
                                    Track deviceTrack = createCompleteTrackList[i];
                                    if (!this.threadBreak)
                                    {
                                        this.CurrentItem = i + 1;
                                        try
                                        {
                                            // FileInfo throws on a bad or empty path; the name
                                            // then falls back to an empty string for messages and
                                            // records.
                                            fileName = new FileInfo(deviceTrack.SrcFilePath).Name;
                                        }
                                        catch
                                        {
                                            fileName = "";
                                        }
                                        base.OnFileProgressMessageEvent("MSG_COM_Copying_File", new object[] { fileName });
                                        // Progress shows i + 1 of TotalItem, the supported-track
                                        // count, which can differ from count. For example, 10
                                        // supported tracks with 2 already on the device give a
                                        // count of 8, but the first message still reads 1 of 10.
                                        base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { (i + 1).ToString(), this.TotalItem.ToString() });
                                        try
                                        {
                                            // The destination is deviceTrack.FilePath joined onto
                                            // the device's DriveLetter. The existence check that
                                            // follows sets FileIsExist, which is reported with the
                                            // track id. The copy counts as a success even when the
                                            // file is then not found.
                                            this.pod.FileSystem.CopyFileToDevice(deviceTrack.SrcFilePath, Path.Combine(this.pod.FileSystem.DriveLetter, deviceTrack.FilePath));
                                            if (this.pod.FileSystem.FileExists(Path.Combine(this.pod.FileSystem.DriveLetter, deviceTrack.FilePath)))
                                            {
                                                deviceTrack.FileIsExist = true;
                                            }
                                            else
                                            {
                                                deviceTrack.FileIsExist = false;
                                            }
                                            base.OnTrackFileIsExistEvent(deviceTrack.FileIsExist, deviceTrack.Id);
                                            this.successCount++;
                                            this.ResultList.MediaSuccessCount++;
                                            this.ResultList.RecordReult(fileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                                        }
                                        catch (Exception copyException)
                                        {
                                            // Takes the part of the current file not yet copied
                                            // back out of transTotalSize. Example: currentFileSize
                                            // 5 and currentFileCopidSize 2 lower the total by 3.
                                            this.transTotalSize -= this.currentFileSize - this.currentFileCopidSize;
                                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", copyException.StackTrace, copyException.Message), LogMessager.LogMessageType.Error);
                                            base.OnProgressPopupEvent("MSG_COM_Transfer_Failed", ErrorLevelEnum.Remind, new object[] { fileName });
                                            this.faildCount++;
                                            this.ResultList.MediaFaildCount++;
                                            this.ResultList.RecordReult(fileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                                        }
                                    }
                                    else
                                    {
                                        this.ignoreCount++;
                                        fileName = Path.GetFileName(deviceTrack.SrcFilePath);
                                        this.ResultList.MediaIgnoreCount++;
                                        this.ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                        // not copied after the cancel: it leaves the database again below
                                        uncopiedTracks.Add(deviceTrack);
                                    }
                                }
                                // Detached after the loop, whether or not a cancel cut it short.
                                this.pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(base.OnFileCopyProgress);
                                // RemoveUncopiedTracks runs only when a cancel left tracks
                                // uncopied, and the ringtone plist is saved again after it.
                                if (uncopiedTracks.Count > 0)
                                {
                                    base.RemoveUncopiedTracks(uncopiedTracks);
                                    this.SaveRingtonePlist();
                                }
                            }
                            else
                            {
                                // This branch also runs after a failed save. Those tracks, already
                                // set to failed above, then also get a cancelled record and are
                                // passed to VerifyRemoveTracks.
                                string fileName = "";
                                foreach (Track deviceTrack in createCompleteTrackList)
                                {
                                    this.ignoreCount++;
                                    fileName = Path.GetFileName(deviceTrack.SrcFilePath);
                                    this.ResultList.MediaIgnoreCount++;
                                    this.ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                                    this.pod.VerifyRemoveTracks(deviceTrack); // added while analysed, it leaves the device object again
                                }
                            }
                        }
                    }
                    else
                    {
                        string fileName = "";
                        foreach (Track deviceTrack in createCompleteTrackList)
                        {
                            this.ignoreCount++;
                            fileName = Path.GetFileName(deviceTrack.SrcFilePath);
                            this.ResultList.MediaIgnoreCount++;
                            this.ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                            this.pod.VerifyRemoveTracks(deviceTrack);
                        }
                    }
                }
                else
                {
                    string fileName = "";
                    foreach (Track deviceTrack in createCompleteTrackList)
                    {
                        this.ignoreCount++;
                        fileName = Path.GetFileName(deviceTrack.SrcFilePath);
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                        this.pod.VerifyRemoveTracks(deviceTrack);
                    }
                }
                // For an unregistered copy that needs registration, successCount is stored against
                // the device's serial number.
                if (this.software.IsNeedRegister && !this.software.IsRegister)
                {
                    DeviceRegInfo info = DeviceRegInfo.getInstence();
                    info.WriteIniImportNumByKey(this.pod.DeviceInfo.SerialNumber, this.successCount);
                }
                base.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
            }
            else if ((this.pod == null) || this.pod.DeviceInfo.IsAirSync)
            {
                // Other devices get the result once, below.
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { this.successCount.ToString(), this.exsitCount.ToString(), this.faildCount.ToString(), this.ignoreCount.ToString() });
            }
            // base.GetType() still returns the runtime type of this object, so the check compares
            // the full name of the actual class. For non-AirSync devices the handler is detached
            // unless that name ends in "AirSyncImporter".
            if (!base.GetType().ToString().EndsWith("AirSyncImporter") && (this.pod != null) && !this.pod.DeviceInfo.IsAirSync)
            {
                this.pod.FileSystem.SyncCancelled -= new EventHandler(base.OnSyncCancelled);
            }
            // For non-AirSync devices the result message and EndSync come here, after every branch
            // above, the empty-list case included.
            if ((this.pod != null) && !this.pod.DeviceInfo.IsAirSync)
            {
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { this.successCount.ToString(), this.exsitCount.ToString(), this.faildCount.ToString(), this.ignoreCount.ToString() });
                base.EndSync();
            }
        }

        /// <summary>
        /// Analysis pass. It creates the source playlists, then handles each supported track in one
        /// of three ways: leaves it to conversion, adds it to the device database through
        /// CreateTrack, or records why it was skipped. IsConvert true turns the conversion check
        /// off. It returns the tracks newly added and can stop early when CreateTrack returns
        /// false.
        /// </summary>
        private List<Track> PrepareTrack(bool IsConvert)
        {
            int totalCount = 0;
            // Stays false when the software has no converter, so every track takes the direct
            // path.
            bool needConvert = false;
            List<Track> list = new List<Track>();
            base.OnFileProgressMessageEvent("MSG_COM_Detect_Data", null);
            base.OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data", null);
            if ((this.iTunesPlaylist != null) && (this.iTunesPlaylist.Count > 0))
            {
                // Playlists are created before any track is added, so the per-track matching below
                // can find them by name.
                this.AddPlaylist();
            }
            bool isAudio = false;
            bool isVideo = false;
            string[] supportExt = CommonTools.GetSupportFile(Nodes.Category_AllMedia.ToString(), out isVideo, out isAudio, this.pod.DeviceInfo.IsSupportVideo).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            totalCount = this.iTunesTrackList.Count<SourceTrack>();
            // The "no conversion" values of the config switch media and audio conversion off,
            // respectively.
            bool isMediaConvert = this.configPlist.MediaFormat != MediaFormatEnum.noMediaConvert;
            bool isAudioConvert = this.configPlist.AudioFormat != MediaFormatEnum.noAudiaConvert;
            Track track = null;
            MediaInfoTool tool = MediaInfoTool.getInstence();
            // Opened once for the whole loop and closed after it; an exception while closing is
            // swallowed.
            tool.OpenMediaInfo();
            for (int i = 0; i < totalCount; i++)
            {
                string recordText;
                SourceTrack iTunesTrack = this.iTunesTrackList[i];
                if (this.software.IsSupportConverter)
                {
                    if (!IsConvert)
                    {
                        // A track judged to need conversion gets neither a record nor a device
                        // track in this pass.
                        needConvert = this.mediaConv.CheckDeviceConvert(this.pod, iTunesTrack.Location, isMediaConvert, isAudioConvert, isVideo, isAudio);
                    }
                    else
                    {
                        needConvert = false;
                    }
                }
                if (!needConvert)
                {
                    recordText = Path.GetFileName(iTunesTrack.Location); // the name the unsupported file is recorded under
                    if (!this.threadBreak)
                    {
                        // A missing or empty location is recorded under the track's Name, since
                        // there is no file name to use.
                        if (!string.IsNullOrEmpty(iTunesTrack.Location) && System.IO.File.Exists(iTunesTrack.Location))
                        {
                            FileInfo info = new FileInfo(iTunesTrack.Location);
                            if (!info.Exists)
                            {
                                base.OnProgressTextBoxEvent("MSG_COM_File_Not_Exist", new object[] { info.Name });
                            }
                            else
                            {
                                base.OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", new object[] { info.Name });
                                base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { (i + 1).ToString(), totalCount.ToString() });
                                TagLib.File.AddFileTypeResolver(UtilTools.M4bResolver);
                                TagLib.File.AddFileTypeResolver(UtilTools.M4rResolver);
                                // Unsupported types go to the converter when the software has one;
                                // otherwise they are recorded as not supported.
                                if (this.CheckFileSupport(ref supportExt, iTunesTrack))
                                {
                                    bool isOutofSpace = false;
                                    // CreateTrack returns false to stop the whole pass, on lack of
                                    // space or a reached limit. This track and every later one are
                                    // then recorded as ignored, with the out-of-space reason only
                                    // when IsOutofSpace was set. Example: 10 tracks stopping at i
                                    // = 3 record indices 3 to 9, seven entries, one of which
                                    // CreateTrack may already have recorded.
                                    if (!this.CreateTrack(ref totalCount, ref this.SuccessAnalyCount, ref list, i, ref iTunesTrack, out track, ref isOutofSpace))
                                    {
                                        int index = i;
                                        while (index < totalCount)
                                        {
                                            this.ignoreCount++;
                                            iTunesTrack = this.iTunesTrackList[index];
                                            recordText = Path.GetFileName(iTunesTrack.Location);
                                            this.ResultList.MediaIgnoreCount++;
                                            this.ResultList.RecordReult(recordText, ResultTypeEnum.Ignore, isOutofSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled", null);
                                            index++;
                                        }
                                        break;
                                    }
                                    if ((this.iTunesPlaylist != null) && (this.iTunesPlaylist.Count > 0))
                                    {
                                        // Every source playlist whose Items hold this track's
                                        // Trackid gets the track. This includes a track already on
                                        // the device, because CreateTrack then returns the
                                        // existing one.
                                        List<SourcePlaylist> matchedPlaylists = this.iTunesPlaylist.FindAll(p => p.Items.Contains(iTunesTrack.Trackid));
                                        foreach (SourcePlaylist playlist in matchedPlaylists)
                                        {
                                            Playlist playlistByName = this.pod.Playlists.GetPlaylistByName(playlist.Name);
                                            if (playlistByName == null)
                                            {
                                                playlistByName = this.pod.Playlists.Add(playlist.Name);
                                                this.ResultList.PlaylistSuccessCount++;
                                                this.ResultList.RecordPlaylistReult(playlist.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                                                this.CompletePlaylist.Add(playlist.Name);
                                            }
                                            else if ((playlistByName.IsMaster || playlistByName.IsSmartPlaylist) || (playlistByName.IsiTunesUPlaylist || playlistByName.IsPodcastPlaylist) || playlistByName.IsAudiobookPlaylist)
                                            {
                                                playlistByName = this.pod.Playlists.GetPlaylistByName(playlist.Name + "1");
                                                if (playlistByName == null)
                                                {
                                                    playlistByName = this.pod.Playlists.Add(playlist.Name + "1");
                                                    this.ResultList.PlaylistSuccessCount++;
                                                    this.ResultList.RecordPlaylistReult(playlist.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                                                    this.CompletePlaylist.Add(playlist.Name);
                                                }
                                            }
                                            // track is null after an unknown add failure, so
                                            // nothing is added then.
                                            if (track != null)
                                            {
                                                playlistByName.AddTrack(track);
                                            }
                                        }
                                    }
                                }
                                else if (this.software.IsSupportConverter)
                                {
                                    // When CreateConvertInfo returns true, nothing is recorded for
                                    // this file in this pass.
                                    if (!this.mediaConv.CreateConvertInfo(iTunesTrack.Location, isMediaConvert, isAudioConvert, isVideo, isAudio))
                                    {
                                        this.ignoreCount++;
                                        this.ResultList.MediaIgnoreCount++;
                                        this.ResultList.RecordReult(recordText, ResultTypeEnum.Failed, "MSG_TranResult_Skiped_Device_NotSupport", null);
                                        LogMessager.WriteDebug("Softwore support converter but media not support convert in PrepareTrack(iTunesToDevice)");
                                    }
                                }
                                else
                                {
                                    this.ignoreCount++;
                                    this.ResultList.MediaIgnoreCount++;
                                    this.ResultList.RecordReult(recordText, ResultTypeEnum.Failed, "MSG_TranResult_Skiped_Device_NotSupport", null);
                                    LogMessager.WriteDebug("Softwore not support converter in PrepareTrack(iTunesToDevice)");
                                }
                            }
                        }
                        else
                        {
                            this.ignoreCount++;
                            this.ResultList.MediaIgnoreCount++;
                            this.ResultList.RecordReult(iTunesTrack.Name, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Not_Existed", null);
                        }
                    }
                    else
                    {
                        // After a cancel every remaining track is still visited and recorded as
                        // cancelled, so each source track gets an entry.
                        this.ignoreCount++;
                        recordText = Path.GetFileName(iTunesTrack.Location);
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(recordText, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                    }
                }
            }
            try
            {
                tool.CloseMediaInfo();
            }
            catch
            {
            }
            // Only the media types of tracks actually added, gathered in _rebindSet by
            // CreateTrack, are passed on. This also runs after an early stop.
            ReBindListValueTool.ResetReBindListValue(this.pod, this._rebindSet.ToArray<MediaType>());
            return list;
        }

        /// <summary>
        /// A user-defined playlist of the same name is reused and reported as existing. Any other
        /// kind makes the method try the name with "1" appended, creating that playlist or
        /// reporting it as existing. Created playlists go into CompletePlaylist under the source
        /// name.
        /// </summary>
        private void AddPlaylist()
        {
            foreach (SourcePlaylist playlist in this.iTunesPlaylist)
            {
                Playlist playlistByName = this.pod.Playlists.GetPlaylistByName(playlist.Name);
                if (playlistByName == null)
                {
                    playlistByName = this.pod.Playlists.Add(playlist.Name);
                    this.ResultList.PlaylistSuccessCount++;
                    this.ResultList.RecordPlaylistReult(playlist.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                    this.CompletePlaylist.Add(playlist.Name);
                }
                else if (!playlistByName.IsUserDefinedPlaylist)
                {
                    playlistByName = this.pod.Playlists.GetPlaylistByName(playlist.Name + "1");
                    if (playlistByName == null)
                    {
                        this.pod.Playlists.Add(playlist.Name + "1");
                        this.ResultList.PlaylistSuccessCount++;
                        this.ResultList.RecordPlaylistReult(playlist.Name, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                        this.CompletePlaylist.Add(playlist.Name);
                    }
                    else
                    {
                        this.ResultList.PlaylistExsitCount++;
                        this.ResultList.RecordPlaylistReult(playlist.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                    }
                }
                else
                {
                    this.ResultList.PlaylistExsitCount++;
                    this.ResultList.RecordPlaylistReult(playlist.Name, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                }
            }
        }

        /// <summary>
        /// Builds a NewTrack for one file and adds it to the device database. It returns true to go
        /// on with the next track and false to stop the pass. track is the new track, the existing
        /// one, or null on failure. Only new tracks are added to CompletedTrackList.
        /// </summary>
        private bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, ref SourceTrack entity, out Track track, ref bool IsOutofSpace)
        {
            NewTrack item = null;
            try
            {
                // Metadata falls back in three steps: tags read by TagLib, then
                // UtilTools.AnalyCreateTrack on the source entry alone, then a blank track.
                TagLib.File file = TagLib.File.Create(entity.Location);
                item = UtilTools.AnalyCreateTrack(file, ref entity, this.IsImportRatingAndPlayCount);
            }
            catch (Exception tagException)
            {
                LogMessager.WriteInfo("TagLib File Create Exception:" + tagException.Message);
                try
                {
                    item = UtilTools.AnalyCreateTrack(entity, this.IsImportRatingAndPlayCount);
                }
                catch (Exception analyException)
                {
                    LogMessager.WriteInfo("Analy Create Track Exception:" + analyException.Message);
                    item = UtilTools.CreateBlankTrack(ref entity);
                }
            }
            if (item == null)
            {
                LogMessager.WriteInfo("Create NewTrack Is Null.");
            }
            // Each failure branch below subtracts currentFileSize from transTotalSize, taking this
            // file back out of the running total.
            this.CalculateFileSize(entity.Location);
            track = null;
            try
            {
                if (item != null)
                {
                    track = this.pod.Tracks.Add(item, false, this.transTotalSize);
                }
            }
            catch (OutOfDiskSpaceException spaceException)
            {
                // Every track from this one to the end counts as failed. For example, TotalCount
                // 10 at CurrentIndex 3 adds 7, and the caller then marks that same range as
                // ignored.
                this.faildCount += TotalCount - CurrentIndex;
                this.ResultList.MediaFaildCount += TotalCount - CurrentIndex; // the files of this step, not the running total
                this.ResultList.RecordReult(item.Title, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Device_OutofSpace", null);
                this.transTotalSize -= this.currentFileSize;
                base.OnProgressPopupEvent(spaceException.MessageId, ErrorLevelEnum.Error, spaceException.MsgParas);
                IsOutofSpace = true;
                return false;
            }
            catch (TrackAlreadyExistsException existException)
            {
                // An existing track counts as existing, not failed. The record name gets the
                // extension of item.FilePath when that file exists, so Title "Song" with a ".mp3"
                // file gives "Song.mp3". The existing track is returned so playlists still receive
                // it, but it skips CompletedTrackList and is never copied.
                this.exsitCount++;
                string recordName = "";
                FileInfo info = new FileInfo(item.FilePath);
                if (info.Exists)
                {
                    try
                    {
                        recordName = item.Title + info.Extension;
                    }
                    catch
                    {
                        recordName = item.Title;
                    }
                }
                else
                {
                    recordName = item.Title;
                }
                this.ResultList.MediaExsitCount++;
                this.ResultList.RecordReult(recordName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed", null);
                this.transTotalSize -= this.currentFileSize;
                base.OnProgressTextBoxEvent(existException.MessageId, existException.MsgParas);
                track = existException.ExistingTrack;
                return true;
            }
            catch (Exception addException)
            {
                // Any other add error fails only this track. Returning true lets the pass go on,
                // with track left null.
                this.faildCount++;
                this.ResultList.MediaFaildCount++;
                this.ResultList.RecordReult(item.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                this.transTotalSize -= this.currentFileSize;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", addException.StackTrace, addException.Message), LogMessager.LogMessageType.Error);
                return true;
            }
            if (track != null)
            {
                // A nonzero _playlistID also puts every new track into that device playlist.
                if ((this._playlistID != 0L) && (this.pod.Playlists != null))
                {
                    Playlist playlistById = this.pod.Playlists.GetPlaylistById(this._playlistID);
                    if (playlistById != null)
                    {
                        playlistById.AddTrack(track);
                    }
                }
                CompletedTrackList.Add(track);
                base.OnTrackCreateCompletedEvent(track);
                SuccessAnalyCount++;
                this._rebindSet.Add(track.MediaType);
                // Under the SoftwareUpdate app type the import-count check below is skipped, and
                // the pass stops only when CheckSoftwareIsNotSupportiTunes returns true.
                if (this.software.ProgramBaseInfo.AppType == ProgramType.SoftwareUpdate)
                {
                    if (this.software.CheckSoftwareIsNotSupportiTunes())
                    {
                        base.OnProductLimitUpdateEvent();
                        IsOutofSpace = false;
                        return false;
                    }
                    return true;
                }
                // An unregistered copy stops once the tracks added now plus DeviceImportNum reach
                // ImportNum. Example: ImportNum 20 with DeviceImportNum 18 stops right after the
                // second new track, which is already in the list. mediaConv.ReInit runs before the
                // stop.
                if (!this.software.IsRegister && ((SuccessAnalyCount + this.DeviceImportNum) >= this.software.ImportNum))
                {
                    base.OnProductLimitShowAEvent();
                    IsOutofSpace = false;
                    this.mediaConv.ReInit();
                    return false;
                }
                return true;
            }
            // Reached without an exception when there is still no track: item was null, or Add
            // returned null. The record falls back to the file name when there is no item to take
            // a title from.
            this.faildCount++;
            this.ResultList.MediaFaildCount++;
            this.ResultList.RecordReult(item == null ? Path.GetFileName(entity.Location) : item.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
            this.transTotalSize -= this.currentFileSize;
            return true;
        }

        /// <summary>
        /// Only appends codes, so the caller passes a fresh list. Each code belongs to exactly one
        /// capability flag, so no code is added twice, which keeps DoProgress's join free of
        /// duplicates.
        /// </summary>
        private void GetSupportTrack(List<int> SupportMediaType)
        {
            if (this.pod.DeviceInfo.IsSupportMusic)
            {
                SupportMediaType.Add(1);
                SupportMediaType.Add(0);
            }
            if (this.pod.DeviceInfo.IsSupportMovie)
            {
                SupportMediaType.Add(2);
            }
            if (this.pod.DeviceInfo.IsSupportAudioBook)
            {
                SupportMediaType.Add(8);
            }
            if (this.pod.DeviceInfo.IsSupportiPodcast)
            {
                SupportMediaType.Add(4);
                SupportMediaType.Add(6);
            }
            if (this.pod.DeviceInfo.IsSupportiTunesU)
            {
                SupportMediaType.Add(0x200001);
                SupportMediaType.Add(0x200000);
                SupportMediaType.Add(0x200002);
            }
            if (this.pod.DeviceInfo.IsSupportMV)
            {
                SupportMediaType.Add(0x20);
            }
            if (this.pod.DeviceInfo.IsSupportRingtone)
            {
                SupportMediaType.Add(0x4000);
            }
            if (this.pod.DeviceInfo.IsSupportTVShow)
            {
                SupportMediaType.Add(0x40);
                SupportMediaType.Add(0x60);
            }
        }

        /// <summary>
        /// Decides by media type and video flag alone, through CheckSupportMediaType.
        /// </summary>
        private bool CheckFileSupport(ref string[] supportExt, SourceTrack itunesTrack)
        {
            return this.CheckSupportMediaType((int) itunesTrack.MediaType, itunesTrack.IsVideo);
        }

        /// <summary>Stopping the job also stops its sync session, so the files not yet sent are cancelled.</summary>
        public override bool SyncCancel()
        {
            // airSync is set only in DoProgress's AirSync branch, so for other devices just the
            // base cancel runs.
            if (this.airSync != null)
            {
                this.airSync.SyncCancel();
            }
            return base.SyncCancel();
        }

        /// <summary>
        /// Handler for the database-only AirSync started in DoProgress. It ends the device sync and
        /// reports completion with closeflag true and no counts.
        /// </summary>
        protected void OnSyncFinishedEvent()
        {
            if (this.pod.DeviceInfo.IsAirSync && (this.airSync != null))
            {
                this.airSync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(this.OnSyncFinishedEvent);
            }
            this.pod.EndSync();
            base.OnFileProgressCompleteEvent("MSG_COM_Completed", true, null);
        }

        protected override void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            // Only the AirSync's result has handlers to detach; an unknown device or a refused
            // start ends here with no AirSync.
            if (this.airSync != null)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method, so each handler attached in DoProgress is detached. The direct base.
                // calls in this class bypass this override; it is reached through the airSync
                // subscription.
                this.airSync.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(base.OnFileProgressMessageEvent);
                this.airSync.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(base.OnFileTotalProgressMessageEvent);
                this.airSync.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(base.OnFileProgressDetailEvent);
                this.airSync.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(this.OnFileProgressCompleteEvent);
                this.airSync.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(this.OnProductLimitShowEvent);
                this.airSync.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(base.OnProgressPopupEvent);
                this.airSync.ProgressTextBoxEvent -= new AbstractProgress.ProgressTextBoxHandler(base.OnProgressTextBoxEvent);
                // pod.EndSync runs here only when an AirSync session existed.
                this.pod.EndSync();
            }
            base.OnFileProgressCompleteEvent(messID, closeflag, parms);
        }
    }
}
