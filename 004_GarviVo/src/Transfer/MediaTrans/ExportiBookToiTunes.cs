/*
 * Copies the selected device books to a folder on this computer and adds the copied files to the
 * library in batches. BeforeProgress must run first: it rejects a damaged device database, loads
 * the library and hooks the device and application events. DoProgress then unhooks the device
 * events and ends the sync. DoProgress calls ExporterBooks once per track. ExporterBooks skips
 * titles that CheckTrackExsit finds, mirrors EPUB folders through CreateDirectory and
 * GetEpubBookFile and zips them, or copies PDFs directly. Every file it writes is queued in
 * UnitFilePath, which DoProgress drains and clears, alongside the shared counters and ResultList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;
using IPhoneConnector;
using GarviVo.Entity;
using GarviVo.IPodDevice.FileSystems;
using iTunesAnalyze;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.Util;
using ToolsHelper;
using ToolsHelper.Tool;
using iTunesAnalyze.Entity;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// Each export run is held in one instance, because the library cache, the batch queue and the
    /// counters are instance state that is never reset between runs.
    /// </summary>
    public class ExportiBookToiTunes : iTunesLibExporter
    {
        /// <summary>
        /// These are the device tracks chosen for export. Their count becomes TotalItem, and the
        /// sum of their byte sizes becomes transTotalSize.
        /// </summary>
        private List<GarviVo.Parsers.iTunesDB.Track> ExportTrack;
        /// <summary>
        /// This is set on the first existence check to the first library playlist whose Master flag
        /// is true.
        /// </summary>
        private iTunesAnalyze.Entity.Playlist MasterPlaylist;
        /// <summary>
        /// Both caches are filled together, and only once, by CheckTrackExsit.
        /// </summary>
        private List<iTunesAnalyze.Entity.Track> iTunesTrackList;//本地缓存的iTunes现有的曲目
        private List<iTunesAnalyze.Entity.Playlist> iTunesPlaylistList;//本地缓存的iTunes现有的播放列表（供不用都每次操作前都取一次数据）
        /// <summary>
        /// Files written to disk wait here for import into the library. ExporterBooks adds at most
        /// one entry per track, and DoProgress imports the queue and clears it.
        /// </summary>
        private List<UnitFileEntity> UnitFilePath = new List<UnitFileEntity>();
        /// <summary>
        /// This time is passed with each batch to ImportFilesToiTunesLib and is reset after every
        /// import, so each batch carries the moment its collection began.
        /// </summary>
        private DateTime beforeEachTransTime;
        /// <summary>
        /// 导出部分
        /// </summary>
        public ExportiBookToiTunes(string identify, List<GarviVo.Parsers.iTunesDB.Track> trackList, string localSaveFolderPath)
            : base(identify, localSaveFolderPath)
        {
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            // The list is stored by reference, not copied.
            this.ExportTrack = trackList;
            this.LocalSaveFolderPath = localSaveFolderPath;
        }

        /// <summary>
        /// 转移开始前逻辑执行内容
        /// </summary>
        /// <returns>成功/true，失败/false</returns>
        protected override bool BeforeProgress()
        {
            // With no device, every path returns false and nothing is set up.
            if (this.pod != null)
            {
                if (this.pod.MediaDamage)
                {
                    base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, this.pod.DeviceInfo.DeviceName);
                    return false;
                }

                // All library setup happens only when CheckShareExporterInfo returns true.
                if (base.CheckShareExporterInfo())
                {
                    this.pod.StartSync();
                    #region iTunes数据获取
                    base.OnProgressTextBoxEvent("MSG_ItunesLib_Accessing_Library", null);
                    // This passes false. DoProgress passes true only when no library file exists
                    // on disk.
                    this.iTuneslib = base.LoadiTunesLib(false);
                    // DoProgress removes these two device handlers when it finishes.
                    pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(base.OnFileCopyProgress);
                    pod.FileSystem.SyncCancelled += new EventHandler(base.OnSyncCancelled);
                    // Both the static application object and the loaded library are needed. If
                    // either is missing, the user is asked to wait and the transfer does not
                    // start.
                    if (iTunesLibExporter.itunesApp == null || iTuneslib == null)
                    {
                        pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(base.OnFileCopyProgress);
                        pod.FileSystem.SyncCancelled -= new EventHandler(base.OnSyncCancelled);
                        base.OnProgressTextBoxEvent("MSG_ItunesLib_Wait_For_Opening", null);
                        return false;
                    }
                    // Progress, copy and finish notifications from the application are routed to
                    // this exporter's handlers.
                    iTunesLibExporter.itunesApp.ProssgerMessageEvent += new iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
                    iTunesLibExporter.itunesApp.CopyFilePrssagerEvent += new iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
                    iTunesLibExporter.itunesApp.FinshEvent += new iTunesAppClass.FinshHandler(OnFinshEvent);
                    #endregion
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 执行转移 - 转移书籍文件到iTunes
        /// </summary>
        protected override void DoProgress()
        {
            // The first batch is timed from the start of the transfer.
            beforeEachTransTime = DateTime.Now;
            #region 开始转移
            // With no device or an empty track list, nothing is copied, and only the unhooking and
            // EndSync below run.
            if (pod != null && ExportTrack != null && ExportTrack.Count > 0)
            {
                #region 计算可写空间获得最佳路径
                // A given save folder is created if it is missing. Without one, the library's
                // media folder is used. If that is also empty and no library file exists, the
                // library is initialised and the folder is read again.
                if (!string.IsNullOrEmpty(LocalSaveFolderPath))
                {
                    if (!Directory.Exists(LocalSaveFolderPath))
                    {
                        Directory.CreateDirectory(LocalSaveFolderPath);
                    }
                }
                else
                {
                    LocalSaveFolderPath = iTunesAppClass.GetiTunesMusicFolder();
                    if (string.IsNullOrEmpty(LocalSaveFolderPath))
                    {
                        if (!File.Exists(UtilTool.GetiTunesLibraryItlFilePath()))
                        {
                            base.OnFileProgressMessageEvent("MSG_ItunesLib_Init_Lib", null);
                            iTuneslib = base.LoadiTunesLib(true);
                            LocalSaveFolderPath = iTunesAppClass.GetiTunesMusicFolder();
                        }
                    }
                }
                #endregion
                #region 转移书籍文件
                TotalItem = ExportTrack.Count();
                // The drive is taken from the root of the save folder, for example "D:\Books"
                // gives "D:\". ExporterBooks reads its free space again for every track.
                DriveInfo destDisk = new DriveInfo(Path.GetPathRoot(LocalSaveFolderPath).ToString());

                // This is the byte total of all selected tracks, for overall progress. For
                // example, books of 2, 3 and 5 MB give 10 MB.
                transTotalSize = ExportTrack.Cast<GarviVo.Parsers.iTunesDB.Track>().Select(t => t).Sum(p => p.FileSize.ByteCount);
                CalculateTimer.Start();
                int transCount = 0;
                string trackTitle = "";
                string trackExtension = "";
                // This turns false only when ExporterBooks reports a lack of space. It is assigned
                // only inside its own true branch, so it then stays false, and every later track
                // is recorded as ignored without a copy attempt.
                bool transState = true;
                // This counts the files handed to the library so far, for the "n/total" progress
                // text.
                int progerssCount = 0;
                foreach (GarviVo.Parsers.iTunesDB.Track track in ExportTrack)
                {
                    // After a cancel, each remaining track is counted as ignored and recorded as
                    // cancelled. The loop continues instead of breaking, so every track gets a
                    // result, and the licence check below is never reached for these tracks.
                    if (threadBreak)
                    {
                        ignoreCount++;
                        // The display name is the title plus the extension of the device path,
                        // unless the title already ends with that extension. For example, the
                        // title "Guide" with a path ending ".pdf" gives "Guide.pdf".
                        // Path.GetFileName drops any directory part, so "A\B" with ".pdf" gives
                        // "B.pdf".
                        trackExtension = Path.GetExtension(track.FilePath);
                        if (!String.IsNullOrEmpty(trackExtension))
                        {
                            if (!track.Title.EndsWith(trackExtension))
                            {
                                trackTitle = Path.GetFileName(track.Title + Path.GetExtension(track.FilePath));
                            }
                            else
                            {
                                trackTitle = track.Title;
                            }
                        }
                        else
                        {
                            trackTitle = track.Title;
                        }
                        ResultList.MediaIgnoreCount++;
                        ResultList.RecordReult(trackTitle, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                        continue;
                    }
                    // Cancelled tracks do not advance CurrentItem. ExporterBooks uses TotalItem -
                    // CurrentItem to count the tracks still to come when space runs out.
                    CurrentItem++;
                    try
                    {
                        if (transState)
                        {
                            #region 书籍文件传输
                            // ExporterBooks returns false only when space runs out. Titles that
                            // already exist return true and pass through the counting below.
                            transState = ExporterBooks(destDisk, track);
                            base.OnFileProgressMessageEvent("MSG_COM_Copying_File", track.Title);
                            base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                            // Successes are counted by the library import (ImportFilesToiTunesLib) for
                            // the files it adds, not here a second time.
                            transCount++;
                            trackExtension = Path.GetExtension(track.FilePath);
                            if (!string.IsNullOrEmpty(trackExtension))
                            {
                                if (!track.Title.EndsWith(trackExtension))
                                {
                                    trackTitle = Path.GetFileName(track.Title + Path.GetExtension(track.FilePath));
                                }
                                else
                                {
                                    trackTitle = track.Title;
                                }
                            }
                            else
                            {
                                trackTitle = track.Title;
                            }
                            // The queue gains at most one file per track and is checked after each
                            // one, so batches hold exactly ten files. For example, with 23 queued
                            // files the imports happen at 10/23 and 20/23, and the remaining 3 go
                            // in the final flush below.
                            if (UnitFilePath.Count() >= 10)
                            {
                                progerssCount += UnitFilePath.Count();
                                base.OnProgressTextBoxEvent("MSG_ItunesLib_Add_Item", string.Concat(progerssCount, "/", TotalItem));
                                ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                                UnitFilePath.Clear();
                                beforeEachTransTime = DateTime.Now;
                                // A full collection runs after every batch import.
                                GC.Collect();
                            }
                            #endregion
                        }
                        else
                        {
                            #region 空间不足跳过传输
                            // The skipped track's bytes are still added to CopidByte, so
                            // byte-based progress can reach its total.
                            ignoreCount++;
                            trackExtension = Path.GetExtension(track.FilePath);
                            if (!String.IsNullOrEmpty(trackExtension))
                            {
                                if (!track.Title.EndsWith(trackExtension))
                                {
                                    trackTitle = Path.GetFileName(track.Title + Path.GetExtension(track.FilePath));
                                }
                                else
                                {
                                    trackTitle = track.Title;
                                }
                            }
                            else
                            {
                                trackTitle = track.Title;
                            }
                            CopidByte += track.FileSize.ByteCount;
                            ResultList.MediaIgnoreCount++;
                            // Rebuilding a DriveInfo from the name gives the drive root again, for
                            // example "D:\", for the message.
                            ResultList.RecordReult(trackTitle, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Driver_OutofSpace", new DriveInfo(destDisk.Name).Name);
                            #endregion
                        }
                    }
                    catch
                    {
                        #region 忽略传输
                        // Any exception from ExporterBooks ends up here, including the IOException
                        // raised when a destination falls outside the save folder. The track is
                        // counted as failed, transState is left unchanged, and the loop moves to
                        // the next track.
                        faildCount++;
                        trackExtension = Path.GetExtension(track.FilePath);
                        if (!String.IsNullOrEmpty(trackExtension))
                        {
                            if (!track.Title.EndsWith(trackExtension))
                            {
                                trackTitle = Path.GetFileName(track.Title + Path.GetExtension(track.FilePath));
                            }
                            else
                            {
                                trackTitle = track.Title;
                            }
                        }
                        else
                        {
                            trackTitle = track.Title;
                        }
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(trackTitle, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                        #endregion
                    }
                    // The licence check runs after every track that was not cancelled. The Lite
                    // edition stops when CheckSoftwareIsNotSupportiTunes is true. An unregistered
                    // copy stops when this run's count plus DeviceExportNum reaches ExportNum. For
                    // example, with ExportNum 20 and DeviceExportNum 15, it stops after the fifth
                    // track.
                    if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.Lite)
                    {
                        if (software.CheckSoftwareIsNotSupportiTunes())
                        {
                            OnProductLimitUpdateEvent();
                            break;
                        }
                    }
                    else if (!software.IsRegister && (transCount + DeviceExportNum) >= software.ExportNum)
                    {
                        OnProductLimitShowAEvent();
                        break;
                    }
                }
                // After the loop, or after a licence break, the files still queued, fewer than
                // ten, are imported the same way.
                if (UnitFilePath.Count > 0)
                {
                    progerssCount += UnitFilePath.Count();
                    base.OnProgressTextBoxEvent("MSG_ItunesLib_Add_Item", string.Concat(progerssCount, "/", TotalItem));
                    ImportFilesToiTunesLib(UnitFilePath, beforeEachTransTime);
                    UnitFilePath.Clear();
                    beforeEachTransTime = DateTime.Now;
                    GC.Collect();
                }
                #endregion
                #region 完结处理
                // Unregistered copies that need registration write this run's successCount under
                // the device serial number.
                if (software.IsNeedRegister && !software.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo instence = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    instence.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }
                base.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
                #endregion
            }
            // Removing with new delegate instances works because delegates compare equal when
            // their target and method match.
            pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(base.OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(base.OnSyncCancelled);
            #endregion
            base.EndSync();
        }

        /// <summary>
        /// 获取书籍文件
        /// </summary>
        private List<IPhoneFileInfo> GetEpubBookFile(string bookPath)
        {
            // This returns null for an empty path or when the provider is not an IPhone. Otherwise
            // it returns the listing taken with the ShallowCopy option, and CreateDirectory walks
            // subfolders by calling back here for each one.
            if (!string.IsNullOrEmpty(bookPath))
            {
                IPhone provider = pod.FileSystem.GetProvider();
                if (provider != null)
                {
                    List<IPhoneFileInfo> phonFileInfo = provider.GetItemsInDirectory(bookPath, DirectoryItems.All);
                    return phonFileInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="FileInfoList">FileInfoList</param>
        /// <param name="FolderPath">FolderPath</param>
        private void CreateDirectory(List<IPhoneFileInfo> FileInfoList, string FolderPath)
        {
            // The device directory tree is mirrored into FolderPath: folders are listed again and
            // recursed into, and files are copied. A device folder with an empty listing is not
            // created locally. Entries whose combined path leaves FolderPath are skipped silently.
            // For example, the name ".." under "C:\B\T" resolves to "C:\B\" and is passed over.
            if (FileInfoList != null && FileInfoList.Count > 0)
            {
                foreach (var itemMy in FileInfoList)
                {
                    if (itemMy.Type == FileType.Directory)
                    {
                        string myFolderPath = Path.Combine(FolderPath, itemMy.Name);
                        if (!IsPathInsideFolder(FolderPath, myFolderPath))
                        {
                            continue;
                        }
                        List<IPhoneFileInfo> bookFolderFileInfoList = GetEpubBookFile(itemMy.Path);
                        if (bookFolderFileInfoList != null && bookFolderFileInfoList.Count > 0)
                        {
                            if (!Directory.Exists(myFolderPath))
                            {
                                Directory.CreateDirectory(myFolderPath);
                            }
                            this.CreateDirectory(bookFolderFileInfoList, myFolderPath);
                        }
                    }
                    else
                    {
                        // The progress message is raised before the path check, so a skipped file
                        // still shows its name.
                        base.OnFileProgressMessageEvent("MSG_iBook_Copy", itemMy.Name);
                        string DestinationPath = Path.Combine(FolderPath, itemMy.Name);
                        if (!IsPathInsideFolder(FolderPath, DestinationPath))
                        {
                            continue;
                        }
                        pod.FileSystem.CopyFileFromDevice(itemMy.Path, DestinationPath);
                    }
                }
            }
        }

        /// <summary>
        /// 判断路径是否位于指定文件夹之内
        /// </summary>
        private static bool IsPathInsideFolder(string folderPath, string targetPath)
        {
            // Both paths are resolved to absolute form, and an empty folder means the current
            // directory. The separator is appended so that "C:\Books2\x" is not treated as inside
            // "C:\Books". The folder itself does not count as inside, because "C:\Books" does not
            // start with "C:\Books\". The comparison is ordinal and ignores case.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            string targetFull = Path.GetFullPath(targetPath);
            string separator = Path.DirectorySeparatorChar.ToString();
            if (!baseFull.EndsWith(separator))
            {
                baseFull += separator;
            }
            return targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 导出
        /// </summary>
        private bool ExporterBooks(DriveInfo driveRoot, GarviVo.Parsers.iTunesDB.Track bookItem)
        {
            string browserSourcesFilePath = "";
            string sourcesFilePath = "";
            long deskFreeSpace = 0;
            // Free space is first read from the drive chosen in DoProgress.
            deskFreeSpace = driveRoot.AvailableFreeSpace;
            // Titles that CheckTrackExsit finds go to the else branch at the end: they are
            // recorded as existing, and the method returns true.
            if (!CheckTrackExsit(bookItem))
            {
                #region 设置磁盘空间大小
                // The first check needs strictly more free space than the book's byte size.
                if (deskFreeSpace > bookItem.FileSize.ByteCount)
                {
                    #region 文件导出
                    if (!String.IsNullOrEmpty(bookItem.FilePath))
                    {
                        base.OnFileProgressMessageEvent("MSG_COM_Detect_Data");
                        base.OnFileProgressMessageEvent("MSG_COM_Detecting_Database_Data");
                        // A Books item is a folder on the device. If its listing is null or empty,
                        // nothing is queued and the method still returns true, with no result
                        // recorded.
                        if (bookItem.MediaType == GarviVo.Parsers.iTunesDB.MediaType.Books)
                        {//从设备目录下获取Epub相应文件
                            browserSourcesFilePath = Path.Combine(pod.DriveLetter, bookItem.FilePath);
                            List<IPhoneFileInfo> fileInfoList = GetEpubBookFile(browserSourcesFilePath);
                            if (fileInfoList != null && fileInfoList.Count > 0)
                            {
                                base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                                #region 拷贝目录
                                //创建文件夹且赋予隐藏属性
                                string epubFileName = bookItem.Title.EndsWith(".epub") ? bookItem.Title : bookItem.Title + ".epub";
                                string tempDirectoryPath = Path.Combine(LocalSaveFolderPath, Path.ChangeExtension(epubFileName, null));
                                // The temporary folder is named after the title, without the
                                // ".epub" the archive gets, inside the save folder. A title that
                                // resolves outside it throws, and DoProgress records this as an
                                // unknown error.
                                if (!IsPathInsideFolder(LocalSaveFolderPath, tempDirectoryPath))
                                {
                                    throw new IOException("The book path is outside the save folder.");
                                }
                                // The hidden attribute is added to the folder's existing
                                // attributes.
                                Directory.CreateDirectory(tempDirectoryPath);
                                FileAttributes fa = File.GetAttributes(tempDirectoryPath);
                                File.SetAttributes(tempDirectoryPath, fa | FileAttributes.Hidden);
                                // More than twice the book size must be free on the temporary
                                // folder's drive. The unpacked folder and the archive both exist
                                // until the folder is deleted. For example, a 40 MB book needs
                                // more than 80 MB.
                                DriveInfo dk = new DriveInfo(Path.GetPathRoot(tempDirectoryPath));
                                deskFreeSpace = dk.AvailableFreeSpace;
                                if (deskFreeSpace > (bookItem.FileSize.ByteCount * 2))
                                {
                                    CreateDirectory(fileInfoList, tempDirectoryPath);
                                    //递归创建文件夹 
                                    #region 压缩创建后的文件夹
                                    // The file list is taken before the archive is created. The
                                    // archive goes next to the temporary folder, not inside it.
                                    string[] ePubFilesPath = ToolsHelper.ZipClass.GetFiles(tempDirectoryPath);
                                    string tempCompressFile = CommonTools.GetAvailablePath((Path.Combine(LocalSaveFolderPath, epubFileName)));
                                    if (!IsPathInsideFolder(LocalSaveFolderPath, tempCompressFile))
                                    {
                                        throw new IOException("The book path is outside the save folder.");
                                    }
                                    base.OnProgressTextBoxEvent("MSG_iBook_Delete_Temp");
                                    ToolsHelper.ZipClass.MakeZipFile(ePubFilesPath, tempCompressFile, 6, null, "");
                                    // The temporary folder is deleted recursively after zipping.
                                    // The archive is queued only if it exists, with zero plays,
                                    // zero rating and the value from GetMd5.
                                    if (Directory.Exists(tempDirectoryPath))
                                    {
                                        Directory.Delete(tempDirectoryPath, true);
                                    }
                                    if (File.Exists(tempCompressFile))
                                    {
                                        this.UnitFilePath.Add(new UnitFileEntity()
                                        {
                                            FileaPth = tempCompressFile,
                                            PlayedCount = 0,
                                            Rating = 0,
                                            Md5Code = GetMd5(tempCompressFile)
                                        }); 
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region 磁盘空间不足
                                    // All tracks after this one are added to faildCount, and the
                                    // running faildCount is added to ResultList.MediaFaildCount.
                                    // For example, with TotalItem 10 and CurrentItem 4, faildCount
                                    // grows by 6. Returning false makes DoProgress stop attempting
                                    // copies.
                                    base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, driveRoot.Name);
                                    faildCount += TotalItem - CurrentItem;
                                    // Adds this shortfall, not the running total of failures.
                                    ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                    ResultList.RecordReult(bookItem.Title + ".epub", ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                                    return false;
                                    #endregion
                                }
                                #endregion

                            }
                        }
                        else if (bookItem.MediaType == GarviVo.Parsers.iTunesDB.MediaType.PDFBooks)
                        {
                            // The extension is taken from the last '.' in the device path, for
                            // example "x/abc.pdf" gives ".pdf". If there is no dot, or the dot is
                            // at index 0, nothing is copied, and the method returns true with no
                            // result recorded.
                            sourcesFilePath = Path.Combine(pod.DriveLetter, bookItem.FilePath);
                            int lastPostion = bookItem.FilePath.LastIndexOf(".");
                            if (lastPostion > 0)
                            {
                                string extensionStr = bookItem.FilePath.Substring(lastPostion, bookItem.FilePath.Length - lastPostion);
                                string bookFileName = bookItem.Title.EndsWith(extensionStr) ? bookItem.Title : bookItem.Title + extensionStr;
                                string tempDesFilePath = CommonTools.GetAvailablePath((Path.Combine(LocalSaveFolderPath, bookFileName)));
                                if (!IsPathInsideFolder(LocalSaveFolderPath, tempDesFilePath))
                                {
                                    throw new IOException("The book path is outside the save folder.");
                                }
                                DriveInfo bk = new DriveInfo(Path.GetPathRoot(tempDesFilePath));
                                deskFreeSpace = bk.AvailableFreeSpace;
                                // More than 1.5 times the file size must be free, for example more
                                // than 15 MB for a 10 MB PDF. The copied file is queued only if it
                                // exists afterwards.
                                if (deskFreeSpace > (bookItem.FileSize.ByteCount * 1.5))
                                {
                                    base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                                    pod.FileSystem.CopyFileFromDevice(sourcesFilePath, tempDesFilePath);
                                    if (File.Exists(tempDesFilePath))
                                    {
                                        this.UnitFilePath.Add(new UnitFileEntity()
                                        {
                                            FileaPth = tempDesFilePath,
                                            PlayedCount = 0,
                                            Rating = 0,
                                            Md5Code = GetMd5(tempDesFilePath)
                                        }); 
                                    }
                                }
                                else
                                {
                                    #region 磁盘空间不足
                                    // This branch uses different message keys from the EPUB branch
                                    // for the same shortage, and it also counts the remaining
                                    // tracks as failed.
                                    base.OnProgressPopupEvent("MSG_COM_System_Out_Of_Space", ErrorLevelEnum.Error, driveRoot.Name);
                                    faildCount += TotalItem - CurrentItem;
                                    // Adds this shortfall, not the running total of failures.
                                    ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                    ResultList.RecordReult(bookItem.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace", null);
                                    return false;
                                    #endregion
                                }
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    #region 磁盘空间不足
                    // When the first size check fails, nothing is copied. The remaining tracks are
                    // counted as failed, using the same arithmetic as above, and the result is
                    // recorded under the title-plus-extension name.
                    base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, driveRoot.Name);
                    faildCount += TotalItem - CurrentItem;
                    string ExtensionFileName = Path.GetExtension(bookItem.FilePath);
                    string tempFileName = "";
                    if (!String.IsNullOrEmpty(ExtensionFileName))
                    {
                        if (!bookItem.Title.EndsWith(ExtensionFileName))
                        {
                            tempFileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                        }
                        else
                        {
                            tempFileName = bookItem.Title;
                        }
                    }
                    else
                    {
                        tempFileName = bookItem.Title;
                    }
                    // Adds this shortfall, not the running total of failures.
                    ResultList.MediaFaildCount += TotalItem - CurrentItem;
                    ResultList.RecordReult(tempFileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                    return false;
                    #endregion
                }
            }
            else
            {
                //存在跳过
                string tempFile = "";
                // An existing EPUB is recorded as the title plus ".epub". Any other type uses the
                // extension rule. With no extension, EndsWith("") is true, so the title is used as
                // is.
                if (bookItem.MediaType == GarviVo.Parsers.iTunesDB.MediaType.Books)
                {
                    tempFile = bookItem.Title + ".epub";
                }
                else
                {
                    string ExtensionFileName = Path.GetExtension(bookItem.FilePath);
                    //设置文件名是否需要动予拓展名
                    if (!bookItem.Title.EndsWith(ExtensionFileName))
                    {
                        tempFile = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                    }
                    else
                    {
                        tempFile = bookItem.Title;
                    }
                }
                // A title already in the library counts as existing, not as the running failures.
                exsitCount++;
                ResultList.MediaExsitCount++;
                // The skipped bytes count as copied, so the byte total can still be reached.
                CopidByte += bookItem.FileSize.ByteCount;
                ResultList.RecordReult(tempFile, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed", null);
            }
            #endregion
            return true;
        }
        /// <summary>
        /// 检查Track是否已经存在
        /// </summary>
        private bool CheckTrackExsit(GarviVo.Parsers.iTunesDB.Track track)
        {
            #region 检查Tracke是否存在
            // The library is loaded on first use if BeforeProgress did not load it.
            if (this.iTuneslib == null)
            {
                iTuneslib = LoadiTunesLib(false);
            }
            // Both lists are cached only while both are still null, so later calls reuse the first
            // lists taken.
            if (this.iTunesTrackList == null && this.iTunesPlaylistList == null && this.iTuneslib != null)
            {
                this.iTunesTrackList = this.iTuneslib.Tracks;
                this.iTunesPlaylistList = this.iTuneslib.Playlists;
                if (this.iTunesPlaylistList != null && this.iTunesPlaylistList.Count > 0)
                {
                    // First() throws InvalidOperationException when no playlist has Master set.
                    // The error reaches DoProgress and is recorded as an unknown error.
                    this.MasterPlaylist = this.iTunesPlaylistList.Where(p => p.Master == true).First();
                }
            }
            List<iTunesAnalyze.Entity.Track> result = null;
            if (this.iTunesTrackList != null)
            {
                // A track counts as present only when name, album and artist all match with
                // case-sensitive equality. For example, the same title under a different album is
                // exported again.
                var trackList = this.iTunesTrackList.Where(p => p.Name == track.Title && p.Album == track.Album && p.Artist == track.Artist);
                result = trackList != null ? trackList.ToList() : null;
            }
            // When the library or its track list is unavailable, the result is false, and the book
            // is exported.
            if (result == null || result.Count == 0)
            {
                return false;
            }
            return true;
            #endregion
        }
    }
}
