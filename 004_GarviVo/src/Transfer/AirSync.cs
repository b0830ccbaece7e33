/*
 * Drives one media sync session with an iOS 5+ device through the callbacks raised by the IPod's
 * sync-host message loop, in the same way as PhotoSync. StartSync subscribes the handlers, opens
 * the host connection when there is none and sends the sync request for the Media dataclass when
 * the device already allowed syncing. On ReadyForSync the device's database is saved, the sync plist
 * of the new revision (the tracks to insert, the tracks and playlists removed since the last sync,
 * the track statistics and the playlists) is written to /iTunes_Control/Sync/Media and the
 * metadata reply names the new anchor. On AssetManifest each asset asked for is copied from its
 * source to the track's device path and reported completed (a failed one goes into the results),
 * with the same progress events as AbstractProgress; the trial's import count stops the rest.
 * SyncFinished from the device ends the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer.MediaTrans;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer
{
    /// <summary>
    /// IOS5及以上设备的媒体同步类
    /// </summary>
    public class AirSync
    {
        /// <summary>
        /// 同步完成委托
        /// </summary>
        public delegate void SyncFinishedHandler();

        public event SyncFinishedHandler SyncFinishedEvent;
        public event AbstractProgress.FileProgressMessageHandler FileProgressMessageEvent;
        public event AbstractProgress.FileTotalProgressMessageHandler FileTotalProgressMessageEvent;
        public event AbstractProgress.FileProgressDetailHandler FileProgressDetailEvent;
        public event AbstractProgress.FileProgressCompleteHandle FileProgressCompleteEvent;
        public event AbstractProgress.ProductLimitShowHandle ProductLimitShowEvent;
        public event AbstractProgress.ProgressPopupHandler ProgressPopupEvent;
        public event AbstractProgress.ProgressTextBoxHandler ProgressTextBoxEvent;

        private const string MediaDataclass = "Media";
        private const string SyncPlistFolder = "/iTunes_Control/Sync/Media";

        private IPod _ipod;
        /// <summary>Device the tracks are copied from; null when they come from local files.</summary>
        private IPod _sourcePod;
        /// <summary>Identify keys of the devices, handed to ProductLimitShowEvent.</summary>
        private string _identify, _sourceIdentify;
        /// <summary>Files the trial had already let onto the device before this session; the trial stops the rest.</summary>
        private int deviceImportNum;
        private SoftwareInfo software = SoftwareInfo.getInstence();
        private SyncCtrType _ctrType = SyncCtrType.Other;
        private Nodes _mediaType = Nodes.Category_AllMedia;
        /// <summary>Tracks already added to the device's database whose files still have to be sent.</summary>
        private List<Track> _tracks = new List<Track>();
        /// <summary>Tracks the device has asked for in this session.</summary>
        private HashSet<Track> _asked = new HashSet<Track>();
        /// <summary>Local folder where the sync plist is written before it is copied to the device.</summary>
        private string _cacheFolder;

        private long transTotalSize;
        private int totalItem, exsitCount, ignoreCount, successCount, faildCount, currentItem;
        private long copiedByte;
        private double takeTime, transferRate;
        private System.Diagnostics.Stopwatch takeTimeWatch = new System.Diagnostics.Stopwatch();
        private Timer _calculateTimer;
        private bool threadBreak;

        protected AthServiceEntity athEntity;
        protected object locker = new object();

        /// <summary>
        /// 0 after construction, 1 once the sync request is sent, 2 after the metadata reply and 3
        /// while the assets are sent.
        /// </summary>
        public int SyncStep { get; set; }

        /// <summary>Saves the device's database changes (playlists, play counts) through a sync session.</summary>
        public AirSync(IPod pod, SyncCtrType refresh)
        {
            _ipod = pod;
            _ctrType = refresh;
        }

        public AirSync(IPod pod, Nodes mediaType, SyncCtrType ctrType)
            : this(pod, ctrType)
        {
            _mediaType = mediaType;
        }

        /// <summary>Sends new tracks from local files (converted ones under convertCacheFolder).</summary>
        public AirSync(string identifyKey, List<Track> createCompleteTrackList, string convertCacheFolder, long transTotalSize, int totalItem, int exsitCount, int ignoreCount)
        {
            _ipod = CIPodManager.getInstence().GetCIPodByKey(identifyKey);
            _identify = identifyKey;
            _tracks = createCompleteTrackList;
            _cacheFolder = convertCacheFolder;
            this.transTotalSize = transTotalSize;
            this.totalItem = totalItem;
            this.exsitCount = exsitCount;
            this.ignoreCount = ignoreCount;
        }

        /// <summary>Sends new tracks whose files are on another device.</summary>
        public AirSync(string sourceIdentify, string targetIdentify, List<Track> completedTrackList, Nodes selectedNode, long transTotalSize, int totalItem, int exsitCount, int ignoreCount)
            : this(targetIdentify, completedTrackList, null, transTotalSize, totalItem, exsitCount, ignoreCount)
        {
            _sourcePod = CIPodManager.getInstence().GetCIPodByKey(sourceIdentify);
            _sourceIdentify = sourceIdentify;
            _mediaType = selectedNode;
        }

        public void StartSync()
        {
            StartSync(null);
        }

        /// <summary>
        /// Starts the session; the timer (the job's speed timer) runs while files are sent.
        /// </summary>
        public void StartSync(Timer calculateTimer)
        {
            _calculateTimer = calculateTimer;
            if (_calculateTimer != null)
            {
                _calculateTimer.Elapsed += OnCalculateTimerElapsed;
                takeTimeWatch.Start();
            }
            LogMessager.WriteInfo(string.Format("AirSync start: {0}, {1}, {2} tracks", _ctrType, _mediaType, _tracks.Count));
            _ipod.SyncHandleStep = 0;
            // Subscribed before the host connection opens: the device's SyncAllowed may be read at
            // once, and it sends the request; the step is not reset after that.
            _ipod.SendSyncRequestEvent += new IPod.SendSyncRequestHandler(OnSendSyncRequestEvent);
            _ipod.SendMetadataSyncEvent += new IPod.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
            _ipod.TransferMediaFileEvent += new IPod.TransferMediaFileHandler(OnTransferMediaFileEvent);
            _ipod.SyncCompleteEvent += new IPod.SyncCompleteHandler(OnSyncCompleteEvent);
            _ipod.SyncFailedEvent += new IPod.SyncFailedHandler(OnSyncFailedEvent);
            athEntity = _ipod.AthServiceInfo;
            bool resultValue = true;
            if (athEntity == null)
            {
                resultValue = _ipod.CreateIOS5Service();
                athEntity = _ipod.AthServiceInfo;
            }
            if (!resultValue)
            {
                StopIOS5Sync();
                return;
            }
            // When the device has not allowed syncing yet, its SyncAllowed message sends the request.
            if (_ipod.AllowAthSync)
            {
                OnSendSyncRequestEvent();
            }
        }

        /// <summary>
        /// 停止同步: the assets not yet sent are answered with a file error.
        /// </summary>
        public void SyncCancel()
        {
            threadBreak = true;
        }

        /// <summary>
        /// 发起请求IOS5设备同步请求
        /// </summary>
        protected unsafe bool OnSendSyncRequestEvent()
        {
            lock (locker)
            {
                // SyncAllowed and StartSync may both ask; the request goes out once.
                if (SyncStep >= 1)
                {
                    return true;
                }
                SyncStep = 1;
            }
            athEntity = _ipod.AthServiceInfo;
            bool resultValue = false;
            int hmod = DLLWrapper.LoadLibrary("CoreFoundation.dll");
            if (hmod != 0)
            {
                IntPtr arrayCallBacks = DLLWrapper.GetFunctionAddress(hmod, "kCFTypeArrayCallBacks");
                DLLWrapper.FreeLibrary(hmod);
                void* cFBoolean = (void*)((int)(*(int*)((void*)athEntity.CFBoolean)));
                if (iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, cFBoolean) == 0)
                {
                    void* syncInfoDictRef = NewDictionary();
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, CFString("LibraryID"), CFString(athEntity.iTunesLibID));
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, CFString("SyncHostName"), CFString(athEntity.ComputerName));
                    void* syncedDataArrayRef = iTunesAPI.CFArrayCreateMutable(0, 0, (void*)arrayCallBacks).ToPointer();
                    iTunesAPI.CFArrayAppendValue(syncedDataArrayRef, CFString("Data"));
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, CFString("SyncedDataclasses"), syncedDataArrayRef);
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, CFString("Version"), CFString(athEntity.iTunesVer));

                    void* anchorDictRef = NewDictionary();
                    iTunesAPI.CFDictionaryAddValue(anchorDictRef, CFString(MediaDataclass), CFString("0"));
                    void* supportArrayRef = iTunesAPI.CFArrayCreateMutable(0, 0, (void*)arrayCallBacks).ToPointer();
                    iTunesAPI.CFArrayAppendValue(supportArrayRef, CFString(MediaDataclass));
                    iTunesAPI.CFArrayAppendValue(supportArrayRef, CFString("Keybag"));

                    // The step is set first: the device's answer may be read before this call returns.
                    _ipod.SyncHandleStep = 1;
                    int result = iTunesAPI.ATHostConnectionSendSyncRequest(athEntity.ThreadValue, supportArrayRef, anchorDictRef, syncInfoDictRef);
                    LogMessager.WriteInfo("ATHost Connection Send SyncRequest End. val:" + result);
                    resultValue = result == 0;
                }
            }
            if (!resultValue)
            {
                StopIOS5Sync();
            }
            return resultValue;
        }

        /// <summary>
        /// 准备媒体元数据: saves the database, writes the sync plist of the next revision and replies.
        /// </summary>
        protected unsafe bool OnSendMetadataSyncEvent(int msgid)
        {
            SyncStep = 2;
            bool resultValue = false;
            try
            {
                int anchor = 0;
                IntPtr dataclassAnchors = iTunesAPI.ATCFMessageGetParam(msgid, iTunesAPI.StringToCFString("DataclassAnchors"));
                if (dataclassAnchors != IntPtr.Zero)
                {
                    int.TryParse(iTunesAPI.CFStringRefToString(iTunesAPI.CFDictionaryGetValue(dataclassAnchors.ToPointer(), iTunesAPI.StringToCFString(MediaDataclass))), out anchor);
                }
                string newAnchor = (anchor + 1).ToString();
                OnProgressTextBoxEvent("MSG_COM_Updating_Database_Data", null);
                try
                {
                    _ipod.SaveChanges();
                }
                catch (Exception ex)
                {
                    // The device takes the changes from the sync plist as well.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
                WriteSyncPlist(anchor + 1);

                void* cFBoolean = (void*)((int)(*(int*)((void*)athEntity.CFBoolean)));
                if (iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, cFBoolean) == 0)
                {
                    int one = 1;
                    void* syncTypes = NewDictionary();
                    iTunesAPI.CFDictionarySetValue(syncTypes, CFString("Keybag"), iTunesAPI.CFNumberCreate(0, 3, &one));
                    iTunesAPI.CFDictionarySetValue(syncTypes, CFString(MediaDataclass), iTunesAPI.CFNumberCreate(0, 3, &one));
                    void* anchors = NewDictionary();
                    iTunesAPI.CFDictionarySetValue(anchors, CFString(MediaDataclass), CFString(newAnchor));
                    // Assets may be asked for before this call returns.
                    _ipod.SyncHandleStep = 2;
                    int result = iTunesAPI.ATHostConnectionSendMetadataSyncFinished(athEntity.ThreadValue, syncTypes, anchors);
                    LogMessager.WriteInfo("ATHost Connection Send Metadata Sync Finished End! val: " + result);
                    resultValue = result == 0;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            if (!resultValue)
            {
                StopIOS5Sync();
            }
            return resultValue;
        }

        /// <summary>
        /// Writes Sync_NNNNNNNN.plist for the revision: the new tracks, then (for a refresh) the
        /// tracks' play statistics, then every playlist with its items.
        /// </summary>
        private void WriteSyncPlist(int revision)
        {
            List<object> operations = new List<object>();
            foreach (Track track in _tracks)
            {
                operations.Add(new Dictionary<string, object>
                {
                    { "operation", "insert_track" },
                    { "pid", track.DBId },
                    { "item", new Dictionary<string, object>
                        {
                            { "title", track.Title ?? "" }, { "artist", track.Artist ?? "" }, { "album", track.Album ?? "" },
                            { "album_artist", track.AlbumArtist ?? "" }, { "genre", track.Genre ?? "" }, { "composer", track.Composer ?? "" },
                            { "total_time_ms", (long)(track.Length == null ? 0 : track.Length.MilliSeconds) },
                            { "track_number", (long)track.TrackNumber }, { "disc_number", (long)track.DiscNumber }, { "year", (long)track.Year },
                            { "media_type", (long)track.MediaType },
                        } },
                    { "location", new Dictionary<string, object> { { "path", track.FilePath ?? "" }, { "kind", track.FileType ?? "" } } },
                });
            }
            MusicDatabase database = _ipod.ITunesDB;
            foreach (long pid in database.RemovedTrackIds)
            {
                operations.Add(new Dictionary<string, object> { { "operation", "delete_track" }, { "pid", pid } });
            }
            foreach (long pid in database.RemovedPlaylistIds)
            {
                operations.Add(new Dictionary<string, object> { { "operation", "delete_playlist" }, { "pid", pid } });
            }
            if (_ctrType == SyncCtrType.Refresh)
            {
                foreach (Track track in _ipod.Tracks)
                {
                    operations.Add(new Dictionary<string, object>
                    {
                        { "operation", "update_track" },
                        { "pid", track.DBId },
                        { "item_stats", new Dictionary<string, object> { { "play_count_user", (long)track.PlayCount }, { "user_rating", (long)track.RatingNumber } } },
                    });
                }
            }
            foreach (Playlist playlist in _ipod.Playlists)
            {
                if (playlist.IsMaster)
                {
                    continue;
                }
                List<object> items = new List<object>();
                foreach (Track track in playlist.Tracks)
                {
                    items.Add(track.DBId);
                }
                operations.Add(new Dictionary<string, object>
                {
                    { "operation", "update_playlist" },
                    { "pid", playlist.Id },
                    { "playlist", new Dictionary<string, object> { { "name", playlist.Name ?? "" } } },
                    { "items", items },
                });
            }
            Dictionary<string, object> plist = new Dictionary<string, object>
            {
                { "revision", (long)revision },
                { "timestamp", DateTime.Now },
                { "operations", operations },
            };
            string fileName = string.Format("Sync_{0:D8}.plist", revision);
            string localPath = Path.Combine(string.IsNullOrEmpty(_cacheFolder) ? _ipod.Session.TempFilesPath : _cacheFolder, fileName);
            PListReadWrite.writeXml(plist, localPath);
            if (!_ipod.FileSystem.DirectoryExists(SyncPlistFolder))
            {
                _ipod.FileSystem.CreateDirectory(SyncPlistFolder);
            }
            _ipod.FileSystem.CopyFileToDevice(localPath, SyncPlistFolder + "/" + fileName);
            File.Delete(localPath);
            // The device has been told of these removals.
            database.RemovedTrackIds.Clear();
            database.RemovedPlaylistIds.Clear();
        }

        /// <summary>
        /// 传输媒体资源文件: sends each asset the device asks for.
        /// </summary>
        protected unsafe bool OnTransferMediaFileEvent(int msgid)
        {
            lock (locker)
            {
                SyncStep = 3;
                List<ParamsAssetEntity> assets = new List<ParamsAssetEntity>();
                IntPtr manifest = iTunesAPI.ATCFMessageGetParam(msgid, iTunesAPI.StringToCFString("AssetManifest"));
                if (manifest != IntPtr.Zero)
                {
                    IntPtr array = iTunesAPI.CFDictionaryGetValue(manifest.ToPointer(), iTunesAPI.StringToCFString(MediaDataclass));
                    int count = array == IntPtr.Zero ? 0 : iTunesAPI.CFArrayGetCount(array);
                    for (int i = 0; i < count; i++)
                    {
                        IntPtr id = iTunesAPI.CFDictionaryGetValue(iTunesAPI.CFArrayGetValueAtIndex(array.ToPointer(), i), iTunesAPI.StringToCFString("AssetID"));
                        if (id != IntPtr.Zero)
                        {
                            assets.Add(new ParamsAssetEntity() { AssetID = iTunesAPI.CFStringRefToString(id), MediaTypeStr = MediaDataclass });
                        }
                    }
                }
                if (assets.Count == 0)
                {
                    return true;
                }
                OnProgressTextBoxEvent("MSG_COM_Copying_files", null);
                if (_calculateTimer != null)
                {
                    _calculateTimer.Start();
                }
                deviceImportNum = DeviceRegInfo.getInstence().CheckIniUsedTime(_ipod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
                _ipod.FileSystem.FileCopyProgress += OnFileCopyProgress;
                foreach (ParamsAssetEntity asset in assets)
                {
                    SendAsset(asset);
                }
                _ipod.FileSystem.FileCopyProgress -= OnFileCopyProgress;
                return true;
            }
        }

        private unsafe void SendAsset(ParamsAssetEntity asset)
        {
            long pid;
            Track track = long.TryParse(asset.AssetID, out pid) ? _tracks.Find(t => t.DBId == pid) : null;
            if (track != null)
            {
                _asked.Add(track);
            }
            string title = track == null ? asset.AssetID : track.Title + Path.GetExtension(track.FilePath);
            ResultSingleton resultList = ResultSingleton.getInstence();
            if (track != null && !threadBreak && software.IsNeedRegister && !software.IsRegister && successCount + deviceImportNum >= software.ImportNum)
            {
                // The trial's import count is used up: this file and the rest are not sent.
                threadBreak = true;
                if (ProductLimitShowEvent != null)
                {
                    ProductLimitShowEvent(_sourceIdentify, _identify, _sourcePod == null ? TransTypeEnum.Import : TransTypeEnum.ToDevice);
                }
            }
            if (track == null || threadBreak)
            {
                if (track != null)
                {
                    ignoreCount++;
                    resultList.MediaIgnoreCount++;
                    resultList.RecordReult(title, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                }
                iTunesAPI.ATHostConnectionSendFileError(athEntity.ThreadValue, CFString(asset.AssetID), CFString(asset.MediaTypeStr), (int)SendFileErrorType.FileTransferErrorETunesDBError);
                return;
            }
            currentItem++;
            OnFileProgressMessageEvent("MSG_COM_Copying_File", title);
            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", "" + currentItem, "" + totalItem);
            DeviceFileSystem fileSystem = _ipod.FileSystem;
            try
            {
                if (_sourcePod != null)
                {
                    fileSystem.CopyFileDeviceBetween(track.SrcFilePath, track.FilePath, _sourcePod.DriveLetter, _ipod.DriveLetter, _sourcePod.FileSystem.GetProvider());
                }
                else
                {
                    fileSystem.CopyFileToDevice(track.SrcFilePath, Path.Combine(fileSystem.DriveLetter, track.FilePath));
                }
                track.FileIsExist = fileSystem.FileExists(Path.Combine(fileSystem.DriveLetter, track.FilePath));
                successCount++;
                resultList.MediaSuccessCount++;
                resultList.RecordReult(title, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                iTunesAPI.ATHostConnectionSendAssetCompleted(athEntity.ThreadValue, CFString(asset.AssetID), CFString(asset.MediaTypeStr), CFString(track.FilePath));
            }
            catch (Exception ex)
            {
                faildCount++;
                resultList.MediaFaildCount++;
                resultList.RecordReult(title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                OnProgressPopupEvent("MSG_COM_Transfer_Failed", ErrorLevelEnum.Remind, title);
                iTunesAPI.ATHostConnectionSendFileError(athEntity.ThreadValue, CFString(asset.AssetID), CFString(asset.MediaTypeStr), (int)SendFileErrorType.FileTransferErrorETunesDBError);
            }
        }

        /// <summary>
        /// 同步完成: the device has taken the revision.
        /// </summary>
        protected bool OnSyncCompleteEvent()
        {
            Unsubscribe();
            Finish();
            return true;
        }

        protected void OnSyncFailedEvent()
        {
            StopIOS5Sync();
        }

        /// <summary>
        /// 停止同步: tells the device and ends the session.
        /// </summary>
        public bool StopIOS5Sync()
        {
            _ipod.SyncHandleStep = 4;
            Unsubscribe();
            // The session ended before the device asked for these files: they failed.
            foreach (Track track in _tracks.FindAll(t => !_asked.Contains(t)))
            {
                faildCount++;
                ResultSingleton.getInstence().MediaFaildCount++;
                ResultSingleton.getInstence().RecordReult(track.Title + Path.GetExtension(track.FilePath), ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                _asked.Add(track);
            }
            if (athEntity != null && athEntity.ThreadValue > 0)
            {
                iTunesAPI.ATHostConnectionSendSyncFailed(athEntity.ThreadValue, (int)SendSyncFaildErrorType.NotEnoughSpace);
            }
            Finish();
            return true;
        }

        private void Unsubscribe()
        {
            _ipod.SendSyncRequestEvent -= new IPod.SendSyncRequestHandler(OnSendSyncRequestEvent);
            _ipod.SendMetadataSyncEvent -= new IPod.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
            _ipod.TransferMediaFileEvent -= new IPod.TransferMediaFileHandler(OnTransferMediaFileEvent);
            _ipod.SyncCompleteEvent -= new IPod.SyncCompleteHandler(OnSyncCompleteEvent);
            _ipod.SyncFailedEvent -= new IPod.SyncFailedHandler(OnSyncFailedEvent);
        }

        /// <summary>
        /// A database sync reports SyncFinishedEvent; a track transfer reports its result counts.
        /// </summary>
        private void Finish()
        {
            if (_calculateTimer != null)
            {
                _calculateTimer.Stop();
                _calculateTimer.Elapsed -= OnCalculateTimerElapsed;
            }
            if (SyncFinishedEvent != null)
            {
                SyncFinishedEvent();
            }
            if (_tracks.Count > 0 && software.IsNeedRegister && !software.IsRegister)
            {
                DeviceRegInfo.getInstence().WriteIniImportNumByKey(_ipod.DeviceInfo.SerialNumber, successCount);
            }
            if (_tracks.Count > 0 && FileProgressCompleteEvent != null)
            {
                FileProgressCompleteEvent("MSG_COM_Transfer_Result", false, "" + successCount, "" + exsitCount, "" + faildCount,
                    "" + (totalItem - successCount - exsitCount - ignoreCount), "" + ignoreCount);
            }
        }

        private void OnCalculateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            transferRate = takeTime > 0 ? copiedByte / takeTime : 0;
            takeTime = takeTimeWatch.Elapsed.TotalSeconds;
        }

        /// <summary>Progress of the file being sent, computed as AbstractProgress.OnFileCopyProgress does.</summary>
        private void OnFileCopyProgress(long totalsize, long copiedsize, int byteCopy)
        {
            copiedByte += byteCopy;
            double single = totalsize > 0 ? (double)copiedsize / totalsize * 100 : 0;
            double total = transTotalSize > 0 ? (double)copiedByte / transTotalSize * 100 : 0;
            if (total > 100 && totalItem != 0)
            {
                total = 96 + ((double)currentItem / totalItem) * 4;
            }
            long totalTime = transferRate > 0 ? (long)Math.Floor(transTotalSize / transferRate) : 0;
            if (FileProgressDetailEvent != null)
            {
                FileProgressDetailEvent(totalTime, (long)Math.Floor(takeTime), single, total);
            }
        }

        private unsafe void* NewDictionary()
        {
            return iTunesAPI.CFDictionaryCreateMutable(0, 0, athEntity.kCFTypeDictionaryKeyCallBacks, athEntity.kCFTypeDictionaryValueCallBacks);
        }

        private static unsafe void* CFString(string text)
        {
            return iTunesAPI.StringToCFString(text).ToPointer();
        }

        private void OnFileProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileProgressMessageEvent != null)
            {
                FileProgressMessageEvent(messID, parms);
            }
        }

        private void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileTotalProgressMessageEvent != null)
            {
                FileTotalProgressMessageEvent(messID, parms);
            }
        }

        private void OnProgressPopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            if (ProgressPopupEvent != null)
            {
                ProgressPopupEvent(messID, errLevel, parms);
            }
        }

        private void OnProgressTextBoxEvent(string messID, params object[] parms)
        {
            if (ProgressTextBoxEvent != null)
            {
                ProgressTextBoxEvent(messID, parms);
            }
        }
    }
}
