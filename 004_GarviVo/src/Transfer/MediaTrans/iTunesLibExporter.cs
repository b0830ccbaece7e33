/*
 * Exports media from a connected device into the local iTunes library and records a result for
 * each file and playlist. BeforeProgress checks the device and registration, starts the device
 * sync, loads the parsed iTunes library and hooks progress events. DoProgress then works out the
 * track and playlist set, finds the "iTunes Media" folder, and matches each device track against
 * library tracks by title, album and artist. It copies the unmatched files, converts .wav copies,
 * hands files to iTunes in small batches and then imports the playlists. The static itunesApp, the
 * base-class counters, ResultList and detailCollectedEvent (used to block the worker until the UI
 * or converter answers) are shared by every step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarviVo.IPodDevice;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Parsers.iTunesDB;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.Entity;
using GarviVo.CPod;
using iTunesAnalyze.LibraryAnalyze;
using ToolsHelper.Tool;
using System.Threading;
using System.IO;
using System.Data;
using GarviVo.CommonEnum;
using GarviVo.Converter.ConvertTools;
using GarviVo.Util;
using iTunesAnalyze.Util;
using System.Security.Cryptography;
using Track = GarviVo.Parsers.iTunesDB.Track;
using Playlist = GarviVo.Parsers.iTunesDB.Playlist;

namespace GarviVo.Transfer.MediaTrans
{
    public class iTunesLibExporter : AbstractProgress
    {
        /// <summary>
        /// Fallback folder names used when a cleaned artist or album is empty or Path.Combine
        /// rejects it; UNKOWN is the single flat folder used when a full destination path would
        /// exceed 255 characters.
        /// </summary>
        const string UNKOWN_ALBUM = @"Unknown Album";
        const string UNKOWN_Artist = @"Unknown Artist";
        const string UNKOWN = @"Unknown";
        /// <summary>
        /// 所有歌曲保存的位置
        /// </summary>
        protected String LocalSaveFolderPath = "";
        /// <summary>
        /// Static, so one iTunes connection and its event subscriptions are shared by every
        /// exporter instance; LoadiTunesLib and the import methods assign it, and BeforeProgress
        /// refuses to start while it is null.
        /// </summary>
        protected static iTunesAppClass itunesApp;
        /// <summary>
        /// Parsed snapshot of the library file, read for its tracks (to skip files iTunes already
        /// has) and for its playlists with Distinguishedkind &gt; 0, which are treated as system
        /// playlists when names are compared.
        /// </summary>
        protected iTunesAnalyze.LibraryAnalyze.Library iTuneslib;
        /// <summary>
        /// Given directly by the track constructors, otherwise rebuilt by PrepareData; DoProgress
        /// copies nothing unless it holds at least one track.
        /// </summary>
        private List<Track> TrackList;
        /// <summary>
        /// Playlist descriptors built by SearchAllPlaylist or by PrepareData for a single playlist;
        /// when empty or null DoProgress skips the playlist import and calls the finish handler
        /// itself.
        /// </summary>
        private List<PlaylistDiscrible> PlaylistDiscList;
        /// <summary>
        /// Left at 0 by every constructor except the playlist-id ones; PrepareData treats 0 as "no
        /// playlist" and keeps TrackList as it was given.
        /// </summary>
        private Int64 PlaylistId;
        protected ExportTypeEnum exportTypeEnum;
        /// <summary>
        /// Passed by ref to the playlist import and reported as the playlist success figure in
        /// OnFinshEvent.
        /// </summary>
        private int PlaylistSucessCount = 0;

        /// <summary>
        /// Three states: null until the first failed import; then set once from the installed
        /// iTunes version. False means no popup is shown and every file in a batch is recorded as a
        /// success.
        /// </summary>
        private bool? PopWindow = null;

        /// <summary>
        /// Start time of the current import batch; it is passed to each ImportFilesToiTunesLib call
        /// and reset right after it, so each batch gets the time its own window opened.
        /// </summary>
        private DateTime beforeEachTransTime;

        public delegate void SystemPlaylistNoticeHandler(string MessID, params object[] parms);
        /// <summary>
        /// Raised by PrepareData when the chosen playlist's name matches a system playlist; the
        /// worker then blocks on detailCollectedEvent until the UI answers.
        /// </summary>
        public event SystemPlaylistNoticeHandler SystemPlaylistNoticeEvent;

        public event AbstractProgress.StartConvertHandler StartConvertEvent;
        public event AbstractProgress.EncodeProgressHandler EncodeProgressEvent;
        public event AbstractProgress.EncodePopupHandler EncodePopupEvent;
        public event AbstractProgress.EncodeTotalProgressHandler EncodeTotalProgressEvent;
        public event AbstractProgress.AllEncodeFinishedHandler AllEncodeFinishedEvent;

        /// <summary>
        /// 是否是新建一个播放列表
        /// </summary>
        private bool NewCreate = false;
        /// <summary>
        /// Null for a whole-device rebuild; otherwise the device playlists whose tracks and
        /// playlist entries are exported.
        /// </summary>
        private List<Playlist> Playlists;

        /// <summary>
        /// 是否是重建Library
        /// </summary>
        private bool IsRebuild = false;

        /// <summary>
        /// iTunes精灵进入收听统计.
        /// </summary>
        protected bool ContainRatingAndPlayCount = false;

        /// <summary>
        /// 记录窗体已弹出数量
        /// </summary>
        protected int ShowAccessFailed = 0;

        /// <summary>
        /// Singleton converter; DoProgress reinitialises it at the start of each run, the copy loop
        /// queues .wav files with CreateConvertInfo, and ConvertDescrQueue tells whether a
        /// conversion pass is needed.
        /// </summary>
        protected MediaConverter mediaConv = MediaConverter.getInstence();

        #region 基类方法重载

        /// <summary>
        /// Whole-device rebuild. Each constructor looks the device up by the identify key; if no
        /// device matches, pod stays null and BeforeProgress returns false.
        /// </summary>
        public iTunesLibExporter(string identify,string localSaveFolderPath)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = null;
            this.IsRebuild = true;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// Whole-device rebuild that also sets whether ratings and play counts are sent with each
        /// import batch.
        /// </summary>
        public iTunesLibExporter(string identify, string localSaveFolderPath,bool containRatingAndPlayCount)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = null;
            this.IsRebuild = true;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// Rebuild limited to the given device playlists: IsRebuild is false, so PrepareData merges
        /// the tracks of these playlists and SearchAllPlaylist describes only these playlists.
        /// </summary>
        public iTunesLibExporter(string identify, List<Playlist> playlists,string localSaveFolderPath)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = playlists;
            this.IsRebuild = false;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// Same as the playlist-list constructor, and also sets whether ratings and play counts are
        /// passed to iTunes.
        /// </summary>
        public iTunesLibExporter(string identify, List<Playlist> playlists, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.Playlists = playlists;
            this.IsRebuild = false;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
        }

        /// <summary>
        /// Exports an explicit track list; PlaylistId stays 0 and PlaylistDiscList stays null, so
        /// the list is used unfiltered and no playlist is created in iTunes.
        /// </summary>
        public iTunesLibExporter(string identify, List<Track> trackList, string localSaveFolderPath)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.TrackList = trackList;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Tracks;
        }

        /// <summary>
        /// Explicit track list with the rating and play-count switch; the list is used as given,
        /// with no playlist import.
        /// </summary>
        public iTunesLibExporter(string identify, List<Track> trackList, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.TrackList = trackList;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.Tracks;
        }

        /// <summary>
        /// Exports one device playlist by id; PrepareData looks it up, replaces TrackList with its
        /// filtered tracks and builds the one playlist descriptor.
        /// </summary>
        public iTunesLibExporter(string identify, Int64 playlistId, string localSaveFolderPath)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.PlaylistId = playlistId;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.exportTypeEnum = ExportTypeEnum.SinglePlaylist;
        }

        /// <summary>
        /// Single-playlist export that also sets whether ratings and play counts are carried into
        /// iTunes.
        /// </summary>
        public iTunesLibExporter(string identify, Int64 playlistId, string localSaveFolderPath, bool containRatingAndPlayCount)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.PlaylistId = playlistId;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ContainRatingAndPlayCount = containRatingAndPlayCount;
            this.exportTypeEnum = ExportTypeEnum.SinglePlaylist;
        }
        #endregion

        /// <summary>
        /// Checks run in this order: device present, database not damaged, registration check. Only
        /// then does the device enter sync state and the library get loaded, so a damaged or
        /// unregistered device returns false before StartSync.
        /// </summary>
        protected override bool BeforeProgress()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo(@"---------Transfer Media To iTunes Library Start--------------");
            if (this.pod != null)
            {
                if (this.pod.MediaDamage)
                {
                    OnProgressPopupEvent(@"MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, this.pod.DeviceInfo.DeviceName);
                    return false;
                }

                #region---统计注册码---
                // CheckShareExporterInfo comes from the base class; a false result ends the run
                // before any sync or iTunes work starts.
                bool reslt = CheckShareExporterInfo();
                if (!reslt)
                {
                    return false;
                }
                #endregion

                //设置iPod为同步状态
                this.pod.StartSync();

                //发送Itunes 打开的消息
                OnProgressTextBoxEvent(@"MSG_ItunesLib_Accessing_Library", null);
                // Passing false leaves iTunes open, because the events hooked below and the later
                // import calls go through itunesApp.
                iTuneslib = LoadiTunesLib(false);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Load iTunes Library Result:" + iTuneslib);
                // Device copy-progress and cancel handlers are attached before the library check
                // and detached again on that failure path, so an aborted run leaves no handlers on
                // the device file system.
                this.pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                this.pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);

                if (itunesApp == null || iTuneslib == null)
                {
                    this.pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                    this.pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
                    OnProgressTextBoxEvent(@"MSG_ItunesLib_Wait_For_Opening", null);
                    return false;
                }

                // Because itunesApp is static, these subscriptions outlive this instance until
                // RemoveEvent runs from OnFinshEvent.
                itunesApp.ProssgerMessageEvent += new iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
                itunesApp.ProssgerMessagePlaylistEvent += new iTunesAppClass.ProssgerMessagePlaylistHandler(OnProssgerMessagePlaylistEvent);
                itunesApp.CopyFilePrssagerEvent += new iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
                itunesApp.FinshEvent += new iTunesAppClass.FinshHandler(OnFinshEvent);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs after BeforeProgress has succeeded; on every path it detaches the device handlers
        /// and calls EndSync at the end, whether or not anything was copied.
        /// </summary>
        protected override void DoProgress()
        {
            // The timestamp set here opens the first import batch window.
            mediaConv.ReInit();
            beforeEachTransTime = DateTime.Now;
            //1、获取传输文件的数据
            bool findPLer = PrepareData();
            ToolsHelper.SysLog.LogMessager.WriteInfo("PrepareData Result:" + findPLer);
            if (findPLer)
            {
                ShowAccessFailed = 0; //开始传输前设置为0
                string ExportLocalPath = "";

                ToolsHelper.SysLog.LogMessager.WriteInfo("Again Read iTunesMusic Folder Path");
                // The media folder is taken as "iTunes Media" beside the library file, e.g.
                // D:\Music\iTunes\iTunes Library.itl gives D:\Music\iTunes\iTunes Media.
                string itunesMusicPath = UtilTool.GetiTunesLibraryItlFilePath();
                if (!string.IsNullOrEmpty(itunesMusicPath))
                {
                    // If the library file has vanished since BeforeProgress, it is reloaded with
                    // closeHandle true, which waits for the file to appear and then closes iTunes.
                    if (!File.Exists(itunesMusicPath))
                    {
                        OnFileProgressMessageEvent(@"MSG_ItunesLib_Init_Lib", null);
                        iTuneslib = LoadiTunesLib(true);
                    }

                    string folderPath = "";
                    try
                    {
                        folderPath = Path.GetDirectoryName(itunesMusicPath);
                    }
                    catch
                    {
                        folderPath = "";
                    }

                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        ExportLocalPath = Path.Combine(folderPath, @"iTunes Media");
                    }

                    if (string.IsNullOrEmpty(ExportLocalPath))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(@"Get Local Save Path Error. Again iTunes Music Folder.");
                        // Used only when no folder could be derived from the library file path.
                        ExportLocalPath = iTunesAppClass.GetiTunesMusicFolder();
                    }
                }
                else
                {
                    ExportLocalPath = "";
                    ToolsHelper.SysLog.LogMessager.WriteInfo(@"Get iTunes Library.itl File Is Failded.");
                }

                if (!string.IsNullOrEmpty(ExportLocalPath))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(@"iTunes Library Media Save Path:" + ExportLocalPath);
                    // A folder that cannot be created clears ExportLocalPath, so MustExport stays
                    // false and no tracks are copied.
                    try
                    {
                        if (!Directory.Exists(ExportLocalPath))
                        {
                            Directory.CreateDirectory(ExportLocalPath);
                        }
                    }
                    catch
                    {
                        ExportLocalPath = "";
                        ToolsHelper.SysLog.LogMessager.WriteInfo(@"Create iTunes Library Directory Is Failded.");
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(@"Get iTunes Library -->iTunes Meida Is Failed.");
                }

                //取出ExportLocalPath所在驱动器的空余磁碟
                DriveInfo driver = null;
                // Used for the free-space check in the copy loop; an empty or malformed
                // ExportLocalPath makes this throw, which is logged and leaves driver null.
                try
                {
                    driver = new DriveInfo(Path.GetPathRoot(ExportLocalPath).ToString());
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format(@"StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }

                bool MustExport = false;
                if (!string.IsNullOrEmpty(ExportLocalPath) && Directory.Exists(ExportLocalPath))
                {
                    MustExport = true;
                }

                #region 开始转换
                // Copying needs a device, at least one track and an existing destination folder;
                // otherwise the run goes straight to the playlist step with an empty copy list.
                if (pod != null && TrackList != null && TrackList.Count() > 0 && MustExport != false)
                {
                    int ImportItunesCount = 0;

                    OnFileProgressMessageEvent(@"MSG_COM_Detect_Data", null);

                    List<ImportFileDiscrible> CopyFileDiscribleList = new List<ImportFileDiscrible>();
                    List<UnitFileEntity> UnitFilePath = new List<UnitFileEntity>(); //需要进行转换的unit集合
                    List<UnitFileEntity> Unit_Convert_Files = new List<UnitFileEntity>(); //波形文件集合

                    // Fills CopyFileDiscribleList with one descriptor per device track found on
                    // disk: IsCopy true for tracks not matched in the library, false for matched
                    // ones. Any entries it puts in UnitFilePath are imported before it returns.
                    PreparTransportFile(ref ExportLocalPath, ref CopyFileDiscribleList, ref UnitFilePath, ref ImportItunesCount);

                    if (CopyFileDiscribleList != null && CopyFileDiscribleList.Count() > 0)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("TrackList count is {0}", this.TrackList.Count()));
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("After prepare,CopyFileDiscribleList's count is {0}", CopyFileDiscribleList.Count()));

                        // Lazy query; it is evaluated again for the second log at the end, where
                        // it still counts IsCopy entries because the loop never changes IsCopy.
                        IEnumerable<ImportFileDiscrible> Copy = CopyFileDiscribleList.Where(x => x.IsCopy == true);
                        if (Copy != null && Copy.Count() > 0)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("CopyFileDiscribleList need copy count is {0}", Copy.Count()));
                        }

                        if (!this.threadBreak)
                        {
                            // Overrides the TotalItem set during planning (the full track count)
                            // with the number of files that will actually be copied, so progress
                            // reads e.g. 3/12 rather than 3/40.
                            this.TotalItem = CopyFileDiscribleList.FindAll(p => p.IsCopy == true).Count();

                            IEnumerable<string> copyFilePathArr = CopyFileDiscribleList.Where(p => p.IsCopy == true).Select(p =>
                            {
                                return Path.Combine(pod.FileSystem.DriveLetter, p.FilePath);
                            });

                            if (copyFilePathArr != null)
                            {
                                List<string> filePathArr = copyFilePathArr.ToList();
                                if (filePathArr != null && filePathArr.Count > 0)
                                {
                                    // Byte total for the progress display; files whose length
                                    // cannot be read add nothing.
                                    this.transTotalSize = 0;
                                    foreach (string path in filePathArr)
                                    {
                                        try
                                        {
                                            this.transTotalSize += pod.FileSystem.GetFileLength(path);
                                        }
                                        catch
                                        {
                                            this.transTotalSize += 0;
                                        }
                                    }
                                }
                            }

                            this.CalculateTimer.Start();
                            Int64 freeSpace = 0;

                            this.CurrentItem = 0;
                            // Descriptors with IsCopy false are only announced as existing; copy
                            // candidates are checked for presence on the device, then for free
                            // space, then copied.
                            foreach (ImportFileDiscrible descript in CopyFileDiscribleList)
                            {
                                if (this.threadBreak)
                                {
                                    break;
                                }

                                if (descript.IsCopy)
                                {
                                    // A file gone from the device between planning and copying
                                    // counts as ignored, not failed, and does not advance
                                    // CurrentItem.
                                    if (!pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, descript.FilePath)))
                                    {
                                        ResultList.MediaIgnoreCount += 1;
                                        string errorfilename = descript.TrackName + new FileInfo(descript.FilePath).Extension;
                                        ResultList.RecordReult(errorfilename, ResultTypeEnum.NotExist, @"MSG_TranResult_Failed_Not_Existed", null);
                                        OnProgressTextBoxEvent(@"MSG_COM_File_Not_Exist", descript.TrackName + new System.IO.FileInfo(descript.FilePath).Extension);
                                        continue;
                                    }

                                    // With no DriveInfo, freeSpace stays 0 and filesize stays -1,
                                    // so 0 > -1 lets the copy go ahead unchecked. With a drive,
                                    // e.g. 5,000,000 bytes free and a 6,000,000-byte file, the
                                    // out-of-space branch is taken.
                                    Int64 filesize = -1;
                                    if (driver != null)
                                    {
                                        freeSpace = driver.AvailableFreeSpace;
                                        try
                                        {
                                            filesize = pod.FileSystem.GetFileLength(Path.Combine(pod.FileSystem.DriveLetter, descript.FilePath));
                                        }
                                        catch
                                        {
                                            filesize = -1;
                                        }
                                    }

                                    if (freeSpace > filesize)
                                    {
                                        this.CurrentItem += 1;
                                        this.OnFileProgressMessageEvent(@"MSG_COM_Copying_File", Path.GetFileName(descript.DestFilePath));
                                        this.OnFileTotalProgressMessageEvent(@"MSG_COM_Total_Progress", this.CurrentItem, this.TotalItem);
                                        //确定文件传出路径

                                        try
                                        {
                                            // The destination is run through
                                            // CommonTools.GetAvailablePath again at copy time,
                                            // after earlier files in this loop have been written.
                                            descript.DestFilePath = CommonTools.GetAvailablePath(descript.DestFilePath.ToString());
                                            if (!string.IsNullOrEmpty(descript.DestFilePath))
                                            {
                                                try
                                                {
                                                    // Parent folder is everything before the last
                                                    // backslash; a failure here is swallowed, and the
                                                    // copy below then reports its own failure.
                                                    String CurPath = descript.DestFilePath.Substring(0, descript.DestFilePath.LastIndexOf("\\"));
                                                    if (!Directory.Exists(CurPath))
                                                    {
                                                        Directory.CreateDirectory(CurPath);
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            bool flagCopy = false;
                                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Copy {0} to {1}", descript.TrackName + new System.IO.FileInfo(descript.FilePath).Extension, descript.DestFilePath.ToString()));
                                            try
                                            {
                                                // A copy exception is logged and leaves flagCopy
                                                // false, so nothing is queued for import for this
                                                // file.
                                                pod.FileSystem.CopyFileFromDevice(descript.FilePath.ToString(), descript.DestFilePath.ToString());
                                                flagCopy = true;
                                            }
                                            catch
                                            {
                                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Copy {0} to iTunes failed.", descript.TrackName + new System.IO.FileInfo(descript.FilePath).Extension));
                                                flagCopy = false;
                                            }

                                            if (flagCopy)
                                            {
                                                if (File.Exists(descript.DestFilePath.ToString()))
                                                {
                                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("local file {0} exsit", descript.DestFilePath.ToString()));
                                                }
                                                else
                                                {
                                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("local file {0} not exsit", descript.DestFilePath.ToString()));
                                                }

                                                // .wav copies are not imported yet: they are queued
                                                // for conversion and kept in Unit_Convert_Files
                                                // until the converted file replaces them. Every
                                                // other copy gets its MD5 and joins the import
                                                // batch.
                                                if (Path.GetExtension(descript.DestFilePath).ToLower() == ".wav")
                                                {
                                                    mediaConv.CreateConvertInfo(descript.DestFilePath, true, true, true, true);
                                                    Unit_Convert_Files.Add(new UnitFileEntity
                                                    {
                                                        FileaPth = descript.DestFilePath,
                                                        PlayedCount = descript.PlayedCount,
                                                        Rating = descript.Rating,
                                                        PlayedDate = descript.PlayedDate,
                                                        TrackName = descript.TrackName,
                                                        TrackArtist = descript.TrackArtist,
                                                        TrackAlbum = descript.TrackAlbum,
                                                        Md5Code = descript.FileMd5
                                                    });
                                                }
                                                else
                                                {
                                                    #region  --------从音频去检测文件得到----
                                                    descript.FileMd5 = GetMd5(descript.DestFilePath.ToString());
                                                    #endregion-----^^^^^^^^^^^^^^----

                                                    UnitFilePath.Add(new UnitFileEntity
                                                    {
                                                        FileaPth = descript.DestFilePath,
                                                        PlayedCount = descript.PlayedCount,
                                                        Rating = descript.Rating,
                                                        PlayedDate = descript.PlayedDate,
                                                        TrackName = descript.TrackName,
                                                        TrackArtist = descript.TrackArtist,
                                                        TrackAlbum = descript.TrackAlbum,
                                                        Md5Code = descript.FileMd5,
                                                        DiscribleFile = descript
                                                    });
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (File.Exists(descript.DestFilePath))
                                            {
                                                try
                                                {
                                                    File.Delete(descript.DestFilePath);
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                                            // Removes the bytes of the failed file that were not
                                            // yet copied from the progress total; e.g. an 8 MB
                                            // file failing after 3 MB lowers transTotalSize by 5
                                            // MB.
                                            this.transTotalSize = this.transTotalSize - (this.currentFileSize - this.currentFileCopidSize);
                                            this.OnProgressPopupEvent(@"MSG_COM_Transfer_Failed", ErrorLevelEnum.Remind, Path.GetFileName(descript.FilePath));
                                            this.faildCount++;
                                            this.ResultList.MediaFaildCount++;
                                            this.ResultList.RecordReult(Path.GetFileName(descript.FilePath), ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                                        }

                                        // Flushes a batch to iTunes once ten files are pending,
                                        // then restarts the batch time window and the list.
                                        if (UnitFilePath.Count() >= 10)
                                        {
                                            ImportItunesCount += UnitFilePath.Count();
                                            this.OnProgressTextBoxEvent(@"MSG_ItunesLib_Add_Item", ImportItunesCount + "/" + this.TotalItem);
                                            ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                                            UnitFilePath.Clear();
                                            beforeEachTransTime = DateTime.Now;
                                            GC.Collect();
                                        }
                                    }
                                    else
                                    {
                                        // Stops copying and counts every file not yet started as
                                        // failed. With TotalItem 20 and CurrentItem 7 when the
                                        // eighth file does not fit, 13 files are added: that file
                                        // and the 12 after it.
                                        OnProgressPopupEvent(@"MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Remind, driver.Name);
                                        faildCount = faildCount + (TotalItem - CurrentItem);
                                        ResultList.MediaFaildCount += (TotalItem - CurrentItem); // the files of this step, not the running total
                                        ResultList.RecordReult(descript.TrackName, ResultTypeEnum.Error, @"MSG_TranResult_Failed_Driver_OutofSpace", driver.Name);
                                        ToolsHelper.SysLog.LogMessager.WriteDebug("Drive OutofSpace");
                                        break;
                                    }
                                }
                                else
                                {
                                    this.OnFileProgressMessageEvent(@"MSG_COM_File_Already_Exists", Path.GetFileName(descript.FilePath));
                                    continue;
                                }
                            }

                            // Imports any batch of fewer than ten files left over, unless the run
                            // was cancelled.
                            if (!this.threadBreak && UnitFilePath.Count > 0)
                            {
                                ImportItunesCount += UnitFilePath.Count();
                                this.OnFileProgressMessageEvent(@"MSG_ItunesLib_Add_Item", ImportItunesCount.ToString() + "/" + this.TotalItem.ToString());
                                ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                                UnitFilePath.Clear();
                                beforeEachTransTime = DateTime.Now;
                                GC.Collect();
                            }

                            // Conversion runs only when .wav files were queued;
                            // StartConvertMedia(false) starts it, and the worker blocks on
                            // detailCollectedEvent until the conversion side signals that it has
                            // finished.
                            if (mediaConv.ConvertDescrQueue.Length > 0)
                            {
                                this.OnStartConvert();
                                this.StartConvertMedia(false);
                                this.detailCollectedEvent.WaitOne();

                                if (this.OutputFileArr != null && this.OutputFileArr.Count > 0)
                                {
                                    foreach (string outputFilePath in this.OutputFileArr)
                                    {
                                        string fileName = System.IO.Path.GetFileNameWithoutExtension(outputFilePath);
                                        // Outputs are paired with their .wav source by file name
                                        // without extension, so Song.wav matches an output named
                                        // Song with any extension. The .wav is deleted, the output
                                        // is moved into the .wav's folder, and the MD5 is
                                        // recomputed before the file is queued.
                                        var descript = Unit_Convert_Files.Find(uf =>
                                        {
                                            return System.IO.Path.GetFileNameWithoutExtension(uf.FileaPth) == fileName;
                                        });

                                        if (descript != null)
                                        {
                                            //替换
                                            fileName = System.IO.Path.GetFileName(outputFilePath);
                                            String CurPath = System.IO.Path.GetDirectoryName(descript.FileaPth);
                                            string destFileName = System.IO.Path.Combine(CurPath, fileName);

                                            File.Delete(descript.FileaPth);
                                            File.Move(outputFilePath, destFileName);
                                            descript.FileaPth = destFileName;
                                            descript.Md5Code = GetMd5(destFileName);
                                            UnitFilePath.Add(descript);
                                        }

                                        // Same ten-file batching as the copy loop, applied to
                                        // converted files.
                                        if (UnitFilePath.Count() >= 10)
                                        {
                                            ImportItunesCount += UnitFilePath.Count();
                                            this.OnProgressTextBoxEvent(@"MSG_ItunesLib_Add_Item", ImportItunesCount + "/" + this.TotalItem);
                                            ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                                            UnitFilePath.Clear();
                                            beforeEachTransTime = DateTime.Now;
                                            GC.Collect();
                                        }
                                    }

                                    //处理波形转换
                                    if (!this.threadBreak && UnitFilePath.Count > 0)
                                    {
                                        ImportItunesCount += UnitFilePath.Count();
                                        this.OnFileProgressMessageEvent(@"MSG_ItunesLib_Add_Item", ImportItunesCount.ToString() + "/" + this.TotalItem.ToString());
                                        ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                                        UnitFilePath.Clear();
                                        beforeEachTransTime = DateTime.Now;
                                        GC.Collect();
                                    }
                                }
                            }
                        }

                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("TrackList(2) count is {0}", this.TrackList.Count()));
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("CopyFileDiscribleList(2) count is {0}", CopyFileDiscribleList.Count()));
                        if (Copy != null && Copy.Count() > 0)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("CopyFileDiscribleList(2) need copy count is {0}", Copy.Count()));
                        }
                    }

                    //同步Playlist
                    this.OnFileProgressMessageEvent(@"MSG_COM_Update_DataBase", null);
                    if (!this.threadBreak && this.PlaylistDiscList != null && this.PlaylistDiscList.Count > 0)
                    {
                        this.OnProgressTextBoxEvent(@"MSG_COM_Adding_Playlist_ToItunes");
                        // Playlists are imported only after all files are in iTunes.
                        // CopyFileDiscribleList carries each device TrackID with its local or
                        // library path, next to the device track ids listed in each playlist
                        // descriptor.
                        ImportPlaylistToiTunesLib(this.PlaylistDiscList, CopyFileDiscribleList, ref PlaylistSucessCount);
                        CreatePlaylistSuccessResult(this.PlaylistDiscList);
                    }
                    else
                    {
                        // With no playlists to import, the finish handler is called directly so
                        // iTunes is released and the result is reported.
                        this.OnFinshEvent();
                    }
                }
                else
                {
                    // No copy was possible (no device, no tracks or no destination folder); the
                    // transfer result is reported with the current counters.
                    OnFileProgressCompleteEvent(@"MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
                }
                #endregion
            }
            else
            {
                OnFileProgressCompleteEvent(@"MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
            }

            // Detaches the handlers that BeforeProgress attached to the device file system before
            // the sync ends.
            this.pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            this.pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);

            //发送同步结束
            this.EndSync();

        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex characters, two per byte (e.g. bytes 0x0A,
        /// 0xFF give "0AFF"), or "" when the file is missing or any step throws.
        /// </summary>
        protected string GetMd5(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    var md5 = new MD5CryptoServiceProvider();
                    // FileShare.Read allows other readers while the file is hashed; the 8192-byte
                    // buffer only sets the read size.
                    var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
                                                    FileShare.Read, 8192);
                    md5.ComputeHash(fs);
                    fs.Close();

                    byte[] hash = md5.Hash;
                    var result = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        result.Append(string.Format("{0:X2}", b));
                    }
                    return result.ToString();
                }
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Splits one import batch into successes and failures and records both in ResultList.
        /// Failures are the batch entries absent from SuccessFilepath, or the whole batch when it
        /// is null, compared with the entity's default equality. Each failed entry's file is
        /// deleted from disk.
        /// </summary>
        protected virtual void CreateSuccessResults(List<UnitFileEntity> UnitFilePath, List<UnitFileEntity> SuccessFilepath)
        {
            string fileName = "";
            if (UnitFilePath.Count > 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("unit import count is {0}, success count is {1}", UnitFilePath.Count, SuccessFilepath != null ? SuccessFilepath.Count : 0));

                List<UnitFileEntity> resultFaidFilePathList = null;
                try
                {
                    // An exception from Except leaves the failure list null, so only successes are
                    // recorded.
                    resultFaidFilePathList = SuccessFilepath != null ? UnitFilePath.Except(SuccessFilepath).ToList() : UnitFilePath.ToList();
                }
                catch
                {
                }

                if (SuccessFilepath != null && SuccessFilepath.Count > 0)
                {
                    foreach (UnitFileEntity successPut in SuccessFilepath)
                    {
                        fileName = successPut.FileaPth;
                        if (fileName != null)
                        {
                            // Keeps only the file name, e.g. C:\a\b\Song.mp3 becomes \Song.mp3 and
                            // then Song.mp3; a path without backslashes is used whole.
                            string filePath = fileName.Substring(fileName.LastIndexOf("\\") >= 0 ? fileName.LastIndexOf("\\") : 0).Replace(@"\", "");
                            ResultList.MediaSuccessCount += 1;
                            ResultList.RecordReult(filePath, ResultTypeEnum.Success, @"MSG_TranResult_Success", null);
                        }
                    }
                }

                if (resultFaidFilePathList != null && resultFaidFilePathList.Count > 0)
                {
                    foreach (UnitFileEntity faidPut in resultFaidFilePathList)
                    {
                        fileName = faidPut.FileaPth;
                        if (fileName != null)
                        {
                            string filePath = fileName.Substring(fileName.LastIndexOf("\\") >= 0 ? fileName.LastIndexOf("\\") : 0).Replace(@"\", "");
                            ResultList.MediaFaildCount += 1;
                            ResultList.RecordReult(filePath, ResultTypeEnum.Failed, @"MSG_PlaylistResult_Failed", null);
                            if (File.Exists(fileName))
                            {
                                try
                                {
                                    File.Delete(fileName);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 创建播放列表导出事采结果
        /// </summary>
        private void CreatePlaylistSuccessResult(List<PlaylistDiscrible> PlaylisyDisc)
        {
            // IsSuccess is read as 1 = created, 0 = already existed, and any other value = failed.
            foreach (PlaylistDiscrible playlistSingle in PlaylisyDisc)
            {
                if (playlistSingle.IsSuccess == 1)
                {
                    ResultList.PlaylistSuccessCount += 1;
                    ResultList.RecordPlaylistReult(playlistSingle.PlaylistName, ResultTypeEnum.Success, "MSG_PlaylistResult_Success", null);
                }
                else if (playlistSingle.IsSuccess == 0)
                {
                    ResultList.PlaylistExsitCount += 1;
                    ResultList.RecordPlaylistReult(playlistSingle.PlaylistName, ResultTypeEnum.Exist, "MSG_PlaylistResult_Existed", null);
                }
                else
                {
                    ResultList.PlaylistFaildCount += 1;
                    ResultList.RecordPlaylistReult(playlistSingle.PlaylistName, ResultTypeEnum.Failed, "MSG_PlaylistResult_Failed", null);
                }
            }
        }


        /// <summary>
        /// 准备传输的文件的数据
        /// </summary>
        private bool PrepareData()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Concat("ExportTypeEnum Result:", exportTypeEnum));

            if (exportTypeEnum == ExportTypeEnum.Rebuild)
            {
                //1、获取播放列表信息。
                if (iTuneslib != null)
                {
                    // Builds the playlist descriptors first, so a rebuild also recreates the
                    // device playlists in iTunes.
                    SearchAllPlaylist();
                }

                if (IsRebuild)
                {
                    IEnumerable<Track> tracks = this.pod.Tracks.BindingList.Where(t =>
                    {
                        return t.MediaType != MediaType.Books && t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.PDFBooks;
                    });

                    this.TrackList = tracks != null ? tracks.ToList() : null;
                }
                else
                {
                    if (Playlists != null && Playlists.Count() > 0)
                    {
                        foreach (Playlist p in Playlists)
                        {
                            IEnumerable<Track> tracks = p.Tracks.Where(t =>
                            {
                                return t.MediaType != MediaType.Books && t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.PDFBooks;
                            });

                            if (tracks != null && tracks.Count() > 0)
                            {
                                if (TrackList == null)
                                {
                                    TrackList = new List<Track>();
                                }
                                TrackList.AddRange(tracks.ToList());
                                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format(@"{0} contain {1} count", p.Name, tracks.Count()));
                            }
                        }

                        if (TrackList != null)
                        {
                            // Playlists can share tracks, so duplicates from the merged lists are
                            // removed (default equality) before copying.
                            TrackList = TrackList.Distinct().ToList();
                        }
                    }
                }
            }
            else if (exportTypeEnum == ExportTypeEnum.Tracks || exportTypeEnum == ExportTypeEnum.SinglePlaylist)
            {
                bool findPlaylist = false;
                // An explicit track list leaves PlaylistId at 0 and skips this block entirely,
                // keeping the list as given.
                if (PlaylistId != default(long))
                {
                    Playlist playlistItem = null;
                    IEnumerable<Playlist> playlistQuery = this.pod.Playlists.BindingList.Where(p => p.Id == PlaylistId);
                    if (playlistQuery != null)
                    {
                        playlistItem = playlistQuery.First<Playlist>();
                    }

                    if (playlistItem != null)
                    {
                        // System playlists are library playlists with Distinguishedkind > 0; a
                        // device playlist with the same name is treated as a clash.
                        List<iTunesAnalyze.Entity.Playlist> systemPlaylist = iTuneslib.Playlists != null ? iTuneslib.Playlists.Where(pl => pl.Distinguishedkind > 0).ToList() : null;

                        if (systemPlaylist != null)
                        {
                            int duplicates = 0;
                            IEnumerable<iTunesAnalyze.Entity.Playlist> sameNamePlaylistList = systemPlaylist.Where(pl => pl.Name == playlistItem.Name);
                            if (sameNamePlaylistList != null)
                            {
                                duplicates = sameNamePlaylistList.ToList().Count();
                            }

                            findPlaylist = duplicates > 0 ? true : false;
                        }

                        if (findPlaylist)
                        {
                            if (SystemPlaylistNoticeEvent != null)
                            {
                                SystemPlaylistNoticeEvent("MSG_ItunesLib_Default_Playlist_Exist", null);
                            }

                            // Blocks the worker until the UI answers the clash notice; NewCreate
                            // then decides whether the playlist itself is recreated. The tracks
                            // are exported in either case.
                            this.detailCollectedEvent.WaitOne();

                            if (NewCreate)
                            {
                                PlaylistDiscrible playlistDisc = new PlaylistDiscrible();
                                playlistDisc.IsSystemPlaylist = findPlaylist;
                                playlistDisc.PlaylistID = playlistItem.Id;
                                playlistDisc.PlaylistName = playlistItem.Name;
                                playlistDisc.Items = playlistItem.Tracks.Select(t => t.Id).ToList();

                                PlaylistDiscList = new List<PlaylistDiscrible>();
                                PlaylistDiscList.Add(playlistDisc);
                            }
                        }
                        else
                        {
                            PlaylistDiscrible playlistDisc = new PlaylistDiscrible();
                            playlistDisc.IsSystemPlaylist = findPlaylist;
                            playlistDisc.PlaylistID = playlistItem.Id;
                            playlistDisc.PlaylistName = playlistItem.Name;
                            playlistDisc.Items = playlistItem.Tracks.Select(t => t.Id).ToList();

                            PlaylistDiscList = new List<PlaylistDiscrible>();
                            PlaylistDiscList.Add(playlistDisc);
                        }

                        // The playlist's tracks replace any TrackList given to the constructor,
                        // minus books, ringtones and PDF books.
                        this.TrackList = playlistItem.Tracks.Where(t =>
                        {
                            return t.MediaType != MediaType.Books && t.MediaType != MediaType.Ringtone && t.MediaType != MediaType.PDFBooks;
                        }).ToList();

                        ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format(@"{0} contain {1} count", playlistItem.Name, TrackList.Count()));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 传输文件
        /// </summary>
        private void PreparTransportFile(ref string ExportLocalPath, ref List<ImportFileDiscrible> CopyFileDiscribleList, ref List<UnitFileEntity> UnitFilePath, ref int ImportItunesCount)
        {
            // The library is reloaded only when BeforeProgress left it null; with no library,
            // ExsitTracks stays null and every track is planned as a new copy.
            if (iTuneslib == null)
            {
                iTuneslib = LoadiTunesLib(false);
            }

            List<iTunesAnalyze.Entity.Track> ExsitTracks = null;
            if (iTuneslib != null)
            {
                ExsitTracks = iTuneslib.Tracks;

                List<iTunesAnalyze.Entity.Playlist> systemPlaylist = iTuneslib.Playlists;
                if (systemPlaylist != null && systemPlaylist.Count >0)
                {
                    IEnumerable<iTunesAnalyze.Entity.Playlist> masterPlaylists = systemPlaylist.Where(p=>p.Master);
                    if (masterPlaylists != null && masterPlaylists.ToList().Count() > 0)
                    {
                        iTunesAnalyze.Entity.Playlist masterPlaylist = masterPlaylists.First();
                    }
                }                
            }

            //记录全量的Track
            string OutputLocalReplacePath = "";
            // TotalItem here counts all tracks for the analysis progress; DoProgress later resets
            // it to the number of files to copy.
            TotalItem = TrackList.Count;
            CurrentItem = 0;
            int newAddTracks = 0;
            bool reachMax = false;
            foreach (Track track in TrackList)
            {
                //拷贝文件
                if (!string.IsNullOrEmpty(track.FilePath) && pod.FileSystem.FileExists(Path.Combine(pod.DriveLetter, track.FilePath)))
                {
                    // Cancellation is checked only for tracks whose file exists on the device.
                    if (this.threadBreak)
                    {
                        break;
                    }

                    this.CurrentItem += 1;
                    string differtPart = "";
                    if (track.FilePath.Contains('.'))
                    {
                        differtPart = track.FilePath.Substring(track.FilePath.LastIndexOf('.'));
                    }

                    this.OnFileProgressMessageEvent(@"MSG_COM_Analyzing_File_With_Name", track.Title + differtPart);
                    this.OnFileTotalProgressMessageEvent(@"MSG_COM_Total_Progress", this.CurrentItem.ToString(), this.TotalItem.ToString(), this.CurrentItem, this.TotalItem);

                    //分析数据
                    //拷贝文件到iTunes本地位置
                    string OutPutFilePath = track.FilePath;
                    string Extension = "";
                    if (track.FilePath.Contains('.'))
                    {
                        Extension = OutPutFilePath.Substring(OutPutFilePath.LastIndexOf('.'));
                    }

                    // Each folder or file part is cleaned with ReplaceSpecialChar and cut to 30
                    // characters; the title is cut before the extension is added, so a
                    // 40-character title keeps its first 30 characters plus e.g. ".mp3".
                    string MedateTypeFolder = FileValidate.getInstence().ReplaceSpecialChar(track.MediaTypeName).Trim();
                    MedateTypeFolder = MedateTypeFolder.Length > 30 ? MedateTypeFolder.Substring(0, 30) : MedateTypeFolder;

                    string FileName = FileValidate.getInstence().ReplaceSpecialChar(track.Title);
                    FileName = FileName.Length > 30 ? FileName.Substring(0, 30) : FileName;
                    
                    FileName += Extension;

                    string FileArtist = FileValidate.getInstence().ReplaceSpecialChar(track.Artist).Trim();
                    FileArtist = FileArtist.Length > 30 ? FileArtist.Substring(0, 30) : FileArtist;

                    string FileAlbum = FileValidate.getInstence().ReplaceSpecialChar(track.Album).Trim();
                    FileAlbum = FileAlbum.Length > 30 ? FileAlbum.Substring(0, 30) : FileAlbum;
                    List<iTunesAnalyze.Entity.Track> ExsitTrack = null;
                    if (ExsitTracks != null)
                    {
                        // Matching needs exact equality of all three fields; the raw track values
                        // are compared, not the cleaned and truncated ones.
                        IEnumerable<iTunesAnalyze.Entity.Track> tks = ExsitTracks.Where(p =>
                                    {
                                        return p.Name == track.Title && p.Album == track.Album && p.Artist == track.Artist;
                                    });
                        ExsitTrack = tks != null ? tks.ToList() : null;
                    }

                    if (ExsitTrack == null || ExsitTrack.Count == 0)
                    {
                        // Once the unregistered limit is reached, further new tracks are skipped,
                        // but tracks already in the library are still processed.
                        if (reachMax)
                        {
                            continue;
                        }

                        if (string.IsNullOrEmpty(MedateTypeFolder))
                        {
                            MedateTypeFolder = "Unknowm MediaType";
                        }

                        if (string.IsNullOrEmpty(FileArtist))
                        {
                            FileArtist = UNKOWN_Artist;
                        }

                        if (string.IsNullOrEmpty(FileAlbum))
                        {
                            FileAlbum = UNKOWN_ALBUM;
                        }

                        // Destination layout is ExportLocalPath\media type\artist\album\title.ext,
                        // e.g. D:\iTunes Media\Music\Some Artist\Some Album\Song.mp3.
                        string CurPath = Path.Combine(ExportLocalPath, MedateTypeFolder);
                        try
                        {
                            CurPath = Path.Combine(CurPath, FileArtist);
                        }
                        catch
                        {
                            CurPath = Path.Combine(CurPath, UNKOWN_Artist);
                        }

                        try
                        {
                            CurPath = Path.Combine(CurPath, FileAlbum);
                        }
                        catch
                        {
                            CurPath = Path.Combine(CurPath, UNKOWN_ALBUM);
                        }

                        if (!Directory.Exists(CurPath))
                        {
                            try
                            {
                                Directory.CreateDirectory(CurPath);
                            }
                            catch
                            {
                                // A folder that cannot be created marks the track failed and
                                // leaves it out of the copy list.
                                ResultList.MediaFaildCount += 1;
                                ResultList.RecordReult(track.Title, ResultTypeEnum.Failed, @"MSG_TranResult_Failed_Not_Existed", null);
                                continue;
                            }
                        }

                        try
                        {
                            OutputLocalReplacePath = Path.Combine(CurPath, FileName);
                        }
                        catch
                        {
                            // If the file name is rejected, a timestamp name with a .mp3 extension
                            // is used instead.
                            OutputLocalReplacePath = Path.Combine(CurPath, DateTime.Now.ToString("yyyyMMddHHmmss") + ".mp3");
                        }

                        //win7下路径太长
                        if (OutputLocalReplacePath.Length > 255)
                        {
                            // Over-long paths drop the media type, artist and album folders and
                            // put the file directly in an "Unknown" folder under the media root.
                            CurPath = Path.Combine(ExportLocalPath, UNKOWN);
                            if (!Directory.Exists(CurPath))
                            {
                                Directory.CreateDirectory(CurPath);
                            }
                            OutputLocalReplacePath = Path.Combine(CurPath, FileName.Trim());
                        }

                        ImportFileDiscrible discrible = new ImportFileDiscrible();
                        discrible.FilePath = Path.Combine(pod.FileSystem.DriveLetter, track.FilePath);
                        discrible.DestFilePath = CommonTools.GetAvailablePath(OutputLocalReplacePath);
                        discrible.IsCopy = true;
                        discrible.TrackID = track.Id;
                        discrible.IsExsit = false;
                        discrible.TrackName = track.Title;
                        discrible.TrackAlbum = track.Album;
                        discrible.TrackArtist = track.Artist;
                        discrible.PlayedCount = track.PlayCount;
                        discrible.Rating = (int)track.Rating.ITunesRating;
                        discrible.PlayedDate = track.DateLastPlayed.DateTime;
                        CopyFileDiscribleList.Add(discrible);
                        newAddTracks++;

                        // Online builds stop planning entirely when iTunes export is not
                        // supported. Other builds, when unregistered, stop adding new tracks once
                        // newAddTracks + DeviceExportNum reaches ExportNum; e.g. ExportNum 20 and
                        // DeviceExportNum 15 sets the limit on the 5th new track, which stays in
                        // the list.
                        if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.Online)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                this.OnProductLimitUpdateEvent();
                                break;
                            }
                        }
                        else if (!software.IsRegister && (newAddTracks + DeviceExportNum) >= software.ExportNum)
                        {
                            this.OnProductLimitShowAEvent();
                            reachMax = true;
                        }
                    }
                    else
                    {
                        // The library entry is looked up again by its Trackid to decide between
                        // queueing the file for import and counting it as already existing.
                        bool isExsit = false;
                        if (ExsitTracks != null)
                        {
                            isExsit = ExsitTracks.Where(p =>
                            {
                                return p.Trackid == ExsitTrack[0].Trackid;
                            }).Count() > 0 ? true : false;
                        }
                        else
                        {
                            isExsit = false;
                        }

                        ImportFileDiscrible discrible = new ImportFileDiscrible();
                        discrible.FilePath = pod.FileSystem.DriveLetter + track.FilePath;
                        // Matched tracks keep the library's own file location as destination;
                        // IsCopy false keeps the copy loop from touching them.
                        discrible.DestFilePath = ExsitTrack[0].Location;
                        discrible.IsCopy = false;
                        discrible.MatchediTunesTrackPath = ExsitTrack.First().Location;
                        discrible.TrackID = track.Id;
                        discrible.IsExsit = isExsit;

                        if (!isExsit)
                        {
                            // The import entry is built before the track fields are copied onto
                            // the descriptor, so it takes the descriptor's values as they are at
                            // that moment.
                            UnitFilePath.Add(new UnitFileEntity
                            {
                                FileaPth = discrible.DestFilePath,
                                PlayedCount = discrible.PlayedCount,
                                Rating = discrible.Rating,
                                PlayedDate = discrible.PlayedDate,
                                TrackAlbum = discrible.TrackAlbum,
                                TrackArtist = discrible.TrackArtist,
                                TrackName = discrible.TrackName,
                                DiscribleFile = discrible
                            });

                            //从匹配的库里面加载信息到iTunes
                            discrible.TrackName = track.Title;
                            discrible.TrackAlbum = track.Album;
                            discrible.TrackArtist = track.Artist;
                            discrible.PlayedCount = track.PlayCount;
                            discrible.Rating = (int)track.Rating.ITunesRating;
                            discrible.PlayedDate = track.DateLastPlayed.DateTime;

                            CopyFileDiscribleList.Add(discrible);
                        }
                        else
                        {
                            discrible.TrackName = track.Title;
                            discrible.TrackAlbum = track.Album;
                            discrible.TrackArtist = track.Artist;
                            discrible.PlayedCount = track.PlayCount;
                            discrible.Rating = (int)track.Rating.ITunesRating;
                            discrible.PlayedDate = track.DateLastPlayed.DateTime;

                            CopyFileDiscribleList.Add(discrible);
                            exsitCount++;
                            ResultList.MediaExsitCount += 1;
                            // Existing tracks go into the exist counters and are still added to
                            // the copy list, so playlist import can resolve them to their library
                            // location.
                            ResultList.RecordReult(FileName, ResultTypeEnum.Exist, @"MSG_TranResult_Skiped_Existed", null);
                        }

                        if (UnitFilePath.Count() >= 10)
                        {
                            ImportItunesCount = ImportItunesCount + UnitFilePath.Count();
                            this.OnFileProgressMessageEvent(@"MSG_ItunesLib_Add_Item", ImportItunesCount + "/" + TotalItem);
                            ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                            UnitFilePath.Clear();
                            beforeEachTransTime = DateTime.Now;
                            GC.Collect();
                        }
                    }
                }
                else
                {
                    ResultList.MediaFaildCount += 1;
                    ResultList.RecordReult(track.Title, ResultTypeEnum.Failed, @"MSG_TranResult_Failed_Not_Existed", null);
                }

                //在最后判断，如果小于10也导入
                if (UnitFilePath.Count > 0)
                {
                    ImportItunesCount = ImportItunesCount + UnitFilePath.Count();
                    this.OnFileProgressMessageEvent(@"MSG_ItunesLib_Add_Item", ImportItunesCount + "/" + this.TotalItem);
                    ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                    UnitFilePath.Clear();
                    beforeEachTransTime = DateTime.Now;
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// 加载iTunes 的信息文件
        /// </summary>
        /// <param name="closeHandle"></param>
        /// <returns></returns>
        protected iTunesAnalyze.LibraryAnalyze.Library LoadiTunesLib(bool closeHandle)
        {
            iTunesAnalyze.LibraryAnalyze.Library library = null;
            int loadCount = 0;
            string iTunesLibFile = UtilTool.GetiTunesLibraryItlFilePath();
            // When the file is missing, iTunes is fetched through iTunesAppClass.getInstence and
            // the file is polled up to 10 times, 2 seconds apart (about 20 seconds), before giving
            // up.
            if (!File.Exists(iTunesLibFile))
            {
                itunesApp = iTunesAppClass.getInstence();
                while (loadCount < 10)
                {
                    loadCount = loadCount + 1;
                    if (File.Exists(iTunesLibFile))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(2000);
                }
            }
            else
            {
                itunesApp = iTunesAppClass.getInstence();
            }

            if (!File.Exists(iTunesLibFile))
            {
                OnProgressPopupEvent(@"MSG_ItunesLib_LibFile_Not_Exist", ErrorLevelEnum.Error, null);
                return null;
            }

            FileInfo it_sLibFile = new FileInfo(iTunesLibFile);
            ParseLibrary PLib = new ParseLibrary();
            library = PLib.parse(it_sLibFile);
            if (closeHandle)
            {
                itunesApp.CloseItunes();
            }
            return library;
        }



        /// <summary>
        /// Builds one descriptor per device playlist to export (every user-defined playlist on a
        /// rebuild, otherwise the given list), holding its name, id, device track ids and whether
        /// its name matches a library system playlist. Nothing is built when the library has no
        /// playlist list.
        /// </summary>
        private void SearchAllPlaylist()
        {
            //查询存在于iTunes本地的默认播放列表信息
            List<iTunesAnalyze.Entity.Playlist> systemPlaylist = iTuneslib.Playlists != null ? iTuneslib.Playlists.Where(pl => pl.Distinguishedkind > 0).ToList() : null;

            //创建一个媒体库类型
            if (systemPlaylist != null)
            {
                List<Playlist> listQuery = null;
                if (IsRebuild)
                {
                    listQuery = pod.Playlists.BindingList.Where(p => p.IsUserDefinedPlaylist).ToList();
                }
                else
                {
                    listQuery = this.Playlists;
                }

                PlaylistDiscrible playlistDisc = null;
                PlaylistDiscList = new List<PlaylistDiscrible>();
                foreach (Playlist p in listQuery)
                {
                    int duplicates = 0;
                    IEnumerable<iTunesAnalyze.Entity.Playlist> sameNamePlaylistList = systemPlaylist.Where(pl => pl.Name == p.Name);
                    if (sameNamePlaylistList != null)
                    {
                        duplicates = sameNamePlaylistList.ToList().Count();
                    }

                    playlistDisc = new PlaylistDiscrible();
                    playlistDisc.PlaylistName = p.Name;
                    playlistDisc.PlaylistID = p.Id;
                    playlistDisc.IsSystemPlaylist = duplicates > 0 ? true : false;
                    playlistDisc.Items = p.Tracks.Select(t => t.Id).ToList();

                    PlaylistDiscList.Add(playlistDisc);

                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0}  contain {1} count", p.Name, playlistDisc.Items.Count));
                }
            }
        }

        /// <summary>
        /// 移除iTunes操作的事采
        /// </summary>
        private void RemoveEvent()
        {
            itunesApp.ProssgerMessageEvent -= new iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
            itunesApp.ProssgerMessagePlaylistEvent -= new iTunesAppClass.ProssgerMessagePlaylistHandler(OnProssgerMessagePlaylistEvent);
            itunesApp.CopyFilePrssagerEvent -= new iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
            itunesApp.FinshEvent -= new iTunesAppClass.FinshHandler(OnFinshEvent);
        }

        #region 插入iTunes 传输进度事采

        /// <summary>
        /// Relays iTunes analysis progress as the file name message and total progress.
        /// </summary>
        protected void OnProssgerMessageEvent(string Message, int Totalcount, int Currcount)
        {
            OnFileProgressMessageEvent(@"MSG_COM_Analyzing_File_With_Name", Message);
            OnFileTotalProgressMessageEvent(@"MSG_COM_Total_Progress", Totalcount, Currcount);
        }

        protected void OnProssgerMessagePlaylistEvent(string Message, int Totalcount, int Currcount)
        {
            OnFileProgressMessageEvent(@"MSG_COM_Operating_Playlist_With_Name", Message);
            OnFileTotalProgressMessageEvent(@"MSG_COM_Total_Progress", Totalcount, Currcount);
        }

        /// <summary>
        /// Relays iTunes copy progress into the base copy-progress handler with a third argument of
        /// 0.
        /// </summary>
        protected void OnCopyFilePrssagerEvent(string Message, int Totalcount, int Currcount)
        {
            OnFileCopyProgress(Totalcount, Currcount, 0);
        }

        /// <summary>
        /// Runs when iTunes reports completion, or directly from DoProgress when there are no
        /// playlists. For unregistered software it stores this run's success count under the device
        /// serial number, then releases iTunes, unhooks its events and reports the final result.
        /// </summary>
        protected void OnFinshEvent()
        {
            if (itunesApp != null)
            {
                //记录统计日志
                if (!software.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo deviceInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    deviceInfo.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, this.successCount);
                }
                itunesApp.ReleaseCom();

                RemoveEvent();
                OnProgressTextBoxEvent(@"MSG_COM_Transfer_Completed");
                OnFileProgressCompleteEvent(@"MSG_ItunesLib_Import_Result", false, successCount, this.PlaylistSucessCount, exsitCount);
            }
        }

        #endregion

        #region 向iTunes导入文件
        /// <summary>
        /// 导入文件到
        /// </summary>
        /// <param name="files"></param>
        protected void ImportFilesToiTunesLib(List<UnitFileEntity> files, DateTime time)
        {
            if (itunesApp == null)
            {
                OnProgressTextBoxEvent(@"MSG_ItunesLib_Wait_For_Opening", null);
                itunesApp = iTunesAppClass.getInstence();
            }

            int detection = 0;
            List<UnitFileEntity> successFiles = null;
            while (true)
            {
                try
                {
                    successFiles = null;
                    //方法1
                    itunesApp.ImportFilesToLibrary(files, this.ContainRatingAndPlayCount, ref successCount, out successFiles, time);
                    // When the first track is a ringtone and iTunes reports no successes, every
                    // file in the batch is counted as a success.
                    if (this.TrackList != null && this.TrackList.Count() > 0 && this.TrackList.First().MediaType == MediaType.Ringtone)
                    {
                        if (successFiles == null || (successFiles != null && successFiles.Count() == 0))
                        {
                            if (successFiles == null)
                            {
                                successFiles = new List<UnitFileEntity>();
                            }
                            foreach (UnitFileEntity entity in files)
                            {
                                successFiles.Add(entity);
                                successCount++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format(@"Importing file to iTunes triggers error_____ex Message:{0},StackTrace:{1}_____", ex.Message, ex.StackTrace));
                    successFiles = null;
                    string currentiTunesVersion = GlobalTools.GetiTunesVersion();
                    if (PopWindow == null)
                    {
                        if (!string.IsNullOrEmpty(currentiTunesVersion))
                        {
                            if (new Version(currentiTunesVersion) >= new Version(@"10.7.0.21"))
                            {
                                //如果是iTunes 10.7.0.21以上版本，就不弹出
                                PopWindow = false;
                            }
                            else
                            {
                                PopWindow = true;
                            }
                        }
                        else
                        {
                            PopWindow = true;
                        }
                    }

                    // The popup appears at most once per run and blocks the worker until the user
                    // answers.
                    if (PopWindow != null && PopWindow == true && ShowAccessFailed < 1)
                    {
                        this.OnProgressPopupEvent(@"MSG_iTunesLisExporter_iTunes_Access_Failed", ErrorLevelEnum.Confrim, @"Raldavo TransPhone");
                        ShowAccessFailed += 1;
                        this.detailCollectedEvent.WaitOne();
                    }

                    detection = detection + 1;

                    // Stops after the fourth failed attempt: detection reaches 1, 2, 3, then 4,
                    // which is greater than 3, so the loop ends with successFiles null.
                    if (detection > 3) //如果第四次启动itunes 任然不成功。则认为出错，跳出
                    {
                        break;
                    }
                    continue;
                }
                break;
            }

            // With PopWindow false, the whole batch is recorded as successful whatever iTunes
            // returned.
            if (PopWindow != null && PopWindow == false)
            {
                CreateSuccessResults(files, files);
            }
            else
            {
                CreateSuccessResults(files, successFiles);
            }
        }
        #endregion

        #region xml是创建整个playlist导入到iTunes
        /// <summary>
        /// Creates the playlists in iTunes once. On the first failure, one popup waits for the
        /// user: if IsDo is set it retries, otherwise it cancels the run through threadBreak. Any
        /// later failure reports the import result, sleeps one second and stops.
        /// </summary>
        protected void ImportPlaylistToiTunesLib(List<PlaylistDiscrible> ExportPlaylist, List<ImportFileDiscrible> CopyFileList, ref int playlistcount)
        {
            if (itunesApp == null)
            {
                OnProgressTextBoxEvent(@"MSG_ItunesLib_Wait_For_Opening");
                itunesApp = iTunesAppClass.getInstence();
            }

            while (true)
            {
                try
                {
                    itunesApp.ImportPlaylistToLibaray(ExportPlaylist, CopyFileList, ref playlistcount);
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format(@"______________ex Message:{0},StackTrace:{1}_________", e.Message, e.StackTrace));
                    if (ShowAccessFailed < 1)
                    {
                        this.OnProgressPopupEvent(@"MSG_iTunesLisExporter_iTunes_Access_Failed", ErrorLevelEnum.Confrim, @"Raldavo TransPhone");
                        ShowAccessFailed += 1;
                        this.detailCollectedEvent.WaitOne();
                        if (this.IsDo)
                        {
                            continue;
                        }
                        else
                        {
                            this.threadBreak = true;
                            break;
                        }
                    }
                    else
                    {
                        OnFileProgressCompleteEvent(@"MSG_ItunesLib_Import_Result", false, successCount, this.PlaylistSucessCount, exsitCount);
                        System.Threading.Thread.Sleep(1000);
                        break;
                    }
                }
                // Reached after a successful import, so the call is made only once when nothing
                // throws.
                break;
            }
        }
        #endregion
    }
}
