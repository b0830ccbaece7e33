/*
 * Exports device apps into the local iTunes library and then asks iTunes to build its app
 * playlist. BeforeProgress starts the device sync, parses the iTunes library file and subscribes
 * to events on the shared iTunesAppClass instance. DoProgress then picks an output folder and
 * skips apps already found in iTunes, matching on the metadata inside each library app archive. It
 * backs up the other apps to that folder and imports them into iTunes in batches. OnFinshEvent
 * stores the export count, releases the iTunes handle, removes the event subscriptions and ends
 * the sync. Both import helpers share one retry policy, driven by the ShowAccessFailed counter and
 * the confirmation semaphore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Applications;
using GarviVo.IPodDevice;
using IPhoneConnector;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;
using System.Threading;
using GarviVo.CPod;
using System.IO;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.Entity;
using iTunesAnalyze.Util;
using GarviVo.CommonEnum;
using GarviVo.Transfer.MediaTrans;
using ToolsHelper.RegisterInfo;
using GarviVo.Transfer.MediaOperate;
using iTunesAnalyze.LibraryAnalyze;

namespace GarviVo.Transfer.AppOperate
{
    public class ExportAppToiTunes : AbstractProgress
    {
        /// <summary>
        /// Static, so every exporter instance uses the same iTunes handle and subscribes its own
        /// handlers to it. OnFinshEvent removes those handlers again.
        /// </summary>
        protected static iTunesAppClass itunesApp = null;
        /// <summary>
        /// Parsed copy of the iTunes library file, loaded in BeforeProgress and possibly reloaded
        /// in DoProgress. AnalyseiTunesApp reads its playlists and tracks.
        /// </summary>
        protected Library iTuneslib = null;
        
        // app source info
        private List<ApplicationEntry> AppInfoList = null;
        /// <summary>
        /// Archive mode passed to BackupApplication. DoProgress turns All into ApplicationOnly
        /// before the first backup.
        /// </summary>
        private ArchiveTypeEnum ArchiveType;
        /// <summary>
        /// Library tracks that belong to the app playlist, filled by AnalyseiTunesApp. If that
        /// playlist is missing or empty, the field keeps its previous value.
        /// </summary>
        protected List<Track> AppTrackList = null;//itunes中app列表
        
        //app export destination info
        private string LocalSaveFolderPath = "";
        private string AppName = "";//用于收集错误信息
        /// <summary>
        /// Counts failed iTunes imports for which the user was already asked to confirm. It is
        /// reset at the start of DoProgress and shared by both import helpers, so at most two
        /// prompts are shown per run.
        /// </summary>
        protected int ShowAccessFailed = 0;
        /// <summary>
        /// Resolves the device by its identify key. If no device matches, pod stays null and both
        /// BeforeProgress and DoProgress do nothing.
        /// </summary>
        public ExportAppToiTunes(string identify, List<ApplicationEntry> appinfolist, string localSaveFolderPath, ArchiveTypeEnum archivetype)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Export;
            this.AppInfoList = appinfolist;
            this.LocalSaveFolderPath = localSaveFolderPath;
            this.ArchiveType = archivetype;
        }

        /// <summary>
        /// The order matters: the library must load and the iTunes handle must exist before
        /// handlers are attached to it. Returning false stops the run when the backup share check
        /// fails, the device is missing, or either the library or the iTunes handle is null.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (this.pod != null)
            {
                if (CheckBackupShareInfo())
                {
                    // The device sync starts before the library is loaded. On the later failure
                    // paths of this method it is left started.
                    this.pod.StartSync();
                    base.OnProgressMessageEvent("MSG_ItunesLib_Accessing_Library");
                    iTuneslib = LoadiTunesLib(false);
                    // Cancelling the device sync is routed to OnSyncCancelled.
                    pod.FileSystem.SyncCancelled += OnSyncCancelled;
                    if (itunesApp == null || iTuneslib == null)
                    {
                        base.OnProgressMessageEvent("MSG_ItunesLib_Wait_For_Opening");
                        return false;
                    }
                    // These handlers are removed in RemoveEvent using new delegates for the same
                    // methods. That works because delegates compare equal by method and target.
                    itunesApp.ProssgerMessageEvent += new iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
                    itunesApp.CopyFilePrssagerEvent += new iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
                    itunesApp.FinshEvent += new iTunesAppClass.FinshHandler(OnFinshEvent);
                    this.RegisterEvent();
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Exports the selected apps one by one, with three progress steps per app. Files produced
        /// by successful backups are imported into iTunes whenever ten are pending, and the
        /// remainder is imported after the loop. The run stops early on cancellation or when a
        /// licence limit is reached.
        /// </summary>
        protected override void DoProgress()
        {
            if (AppInfoList != null && AppInfoList.Count() > 0)
            {
                if (this.pod != null)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Ready to export {0} apps to itunes,thrans's type is {1}", AppInfoList.Count(), this.TransType.ToString()));
                    
                    this.ShowAccessFailed = 0;
                    #region get export file path
                    // The output folder is the caller's folder, created if needed, when one was
                    // given. Otherwise it is the iTunes music folder.
                    string m_ItunesMusicFolder = "";
                    if (!string.IsNullOrEmpty(this.LocalSaveFolderPath))
                    {
                        if (!Directory.Exists(LocalSaveFolderPath))
                            Directory.CreateDirectory(LocalSaveFolderPath);

                        m_ItunesMusicFolder = this.LocalSaveFolderPath;
                    }
                    else
                    {
                        m_ItunesMusicFolder = iTunesAppClass.GetiTunesMusicFolder();
                        // When iTunes reports no music folder and no library file exists yet, the
                        // library is loaded with closeHandle true, which closes iTunes afterwards.
                        // Then the folder is asked for again.
                        if (string.IsNullOrEmpty(m_ItunesMusicFolder) && !File.Exists(UtilTool.GetiTunesLibraryItlFilePath()))
                        {
                            base.OnProgressMessageEvent("MSG_ItunesLib_Init_Lib");
                            iTuneslib = LoadiTunesLib(true);
                            m_ItunesMusicFolder = iTunesAppClass.GetiTunesMusicFolder();
                        }
                    }
                    // The Mobile Applications subfolder is appended only when the base folder
                    // exists. Otherwise the base path itself is created as it stands.
                    if (Directory.Exists(m_ItunesMusicFolder))
                    {
                        m_ItunesMusicFolder = Path.Combine(m_ItunesMusicFolder, "Mobile Applications");
                    }
                    if (!Directory.Exists(m_ItunesMusicFolder))
                        Directory.CreateDirectory(m_ItunesMusicFolder);

                    // get pc root for diskinfo
                    DriveInfo thedrive = new DriveInfo(Path.GetPathRoot(m_ItunesMusicFolder).ToString());
                    #endregion
                    // Example: exporting 4 apps gives TotalItem 4 and TotolStep 12.
                    this.SingleStep = 3; 
                    this.TotalItem = AppInfoList.Count();
                    this.TotolStep = this.TotalItem * this.SingleStep;
                    // statr export 
                    ApplicationManager am = pod.ApplicationManager;
                    // Refreshes the device's installed app list before any BackupApplication call
                    // uses it.
                    am.DeviceApplist = am.ParseAppList();
                    int AppCount = AppInfoList.Count;

                    ApplicationEntry Item = null;
                    List<UnitFileEntity> fileList = new List<UnitFileEntity>();
                    string NewFilePath = "";
                    int NeeImportFouceCount = 0;
                    bool IsExist = false;
                    // The set of apps already present in the iTunes app playlist, built once
                    // before the loop starts.
                    List<ApplicationEntry> appAppList = AnalyseiTunesApp();
                    for (int i = 0; i < AppCount; i++)
                    {
                        // Once threadBreak is set, through cancellation or a refused iTunes
                        // prompt, every later iteration goes to the else branch instead of
                        // exporting.
                        if (!this.threadBreak)
                        {
                            Item = AppInfoList[i];
                            AppName = Item.AppName;
                            this.CurrentItem++;
                            base.OnAppTotalProgressMessageEvent("MSG_App_Total_Progress", this.CurrentItem, this.TotalItem, Item.AppName);

                            // An app counts as already present when the library has the same
                            // AppKey and Version. Failing that, it also counts when a library
                            // entry with an empty key or version has the same name. An app found
                            // this way is recorded as skipped, not backed up.
                            IsExist = appAppList.Where(t => (t.AppKey == Item.AppKey &&  t.Version == Item.Version)).ToList().Count>0 ;
                            if(!IsExist)
                                IsExist = appAppList.Where(t => ((string.IsNullOrEmpty(t.AppKey) || string.IsNullOrEmpty(t.Version) ) && t.AppName == AppName)).ToList().Count >0  ;
                            
                            if (!IsExist)
                            {
                                // All is narrowed to ApplicationOnly, and the field keeps that
                                // value for the rest of the run.
                                if (this.ArchiveType == ArchiveTypeEnum.All)
                                    this.ArchiveType = ArchiveTypeEnum.ApplicationOnly;
                                // Backs the app up into the output folder and returns the path of
                                // the archive it wrote. Only files that actually exist on disk are
                                // queued for import.
                                if (am.BackupApplication(this.ArchiveType, Item.AppKey, Item.AppName, m_ItunesMusicFolder, out NewFilePath, false))
                                {
                                    this.successCount++;
                                    if (File.Exists(NewFilePath))
                                    {
                                        fileList.Add(new UnitFileEntity()
                                        {
                                            FileaPth = NewFilePath,
                                            FileName = Item.AppName,
                                            PlayedCount = 0,
                                            Rating = 0,

                                        });
                                    }
                                }
                                else
                                {
                                    this.faildCount++;
                                }
                            }
                            else
                            {
                                this.ResultList.MediaFaildCount += 1;
                                //失败的项目添加记录
                                ResultList.RecordReult(AppName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                            }
                            // Imports in batches of ten so that iTunes receives a bounded list at
                            // a time. With 23 new apps this gives imports after the 10th and 20th,
                            // and the remaining 3 go in after the loop.
                            if (fileList.Count() >= 10)
                            {
                                NeeImportFouceCount += fileList.Count();
                                base.OnProgressMessageEvent("MSG_ItunesLib_Add_Item", NeeImportFouceCount + "/" + this.TotalItem);
                                //单（slice 过）导入file文件
                                this.ImportFilesToiTunesLib(fileList);

                                //update export result status.
                                CreateSuccessResults(fileList);
                                fileList.Clear();
                                GC.Collect();
                            }
                            // check register info
                            if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.JailBreakExportApp)
                            {
                                // For this program type the loop continues only while
                                // CheckSoftwareIsNotSupportiTunes returns false. Otherwise the
                                // limit-update event is raised and the loop stops.
                                if (!software.CheckSoftwareIsNotSupportiTunes())
                                    continue;

                                this.OnProductLimitUpdateEvent();

                                break;
                            }
                            else if (!software.IsRegister && (this.successCount + this.DeviceExportNum) >= software.ExportNum)
                            {
                                // An unregistered build stops once this run's successes plus the
                                // count already exported from the device reach ExportNum. For
                                // example, with ExportNum 10 and DeviceExportNum 8, the loop stops
                                // after the second success.
                                this.OnProductLimitShowAEvent();

                                break;
                            }
                        }
                        else
                        {
                            // On cancellation the pending files are imported first, so finished
                            // backups still reach iTunes. After that, each remaining app is
                            // recorded as a cancelled failure.
                            if (fileList.Count() >= 0)
                            {
                                NeeImportFouceCount += fileList.Count();
                                base.OnProgressMessageEvent("MSG_ItunesLib_Add_Item", NeeImportFouceCount + "/" + this.TotalItem);
                                //单（slice 过）导入file文件
                                this.ImportFilesToiTunesLib(fileList);

                                //update export result status.
                                CreateSuccessResults(fileList);
                                fileList.Clear();
                                GC.Collect();
                            }
                            Item = AppInfoList[i];
                            AppName = Item.AppName;
                            this.ResultList.MediaFaildCount += 1;
                            //失败的项目添加记录
                            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels");
                        }
                    }
                    // write rest item.
                    if (fileList.Count() >= 0)
                    {
                        // Imports whatever the last batch left behind.
                        NeeImportFouceCount += fileList.Count();
                        base.OnProgressMessageEvent("MSG_ItunesLib_Add_Item", NeeImportFouceCount + "/" + this.TotalItem);
                        //单（slice 过）导入file文件
                        this.ImportFilesToiTunesLib(fileList);

                        //update export result status.
                        CreateSuccessResults(fileList);
                        fileList.Clear();
                        GC.Collect();
                    }
                    
                    // The playlist step runs only when the run was not cancelled. A cancelled run
                    // calls the finish handling directly here instead.
                    if (!this.threadBreak)
                    {
                        // create ipa playlist
                        int PlaylistCount = 0;
                        base.OnProgressMessageEvent("MSG_COM_Adding_Playlist_ToItunes");
                        this.ImportPlaylistToiTunesLib(null, null, ref PlaylistCount);
                    }
                    else
                        this.OnFinshEvent();
                }
            }
        }
        /// <summary>
        /// This method is used to analyze the apps that sync into the predefined playlist
        /// </summary>
        /// <returns></returns>
        private List<ApplicationEntry> AnalyseiTunesApp()
        {
            #region analyze Playlist
            //Get the Track playlist info.
            Playlist temptrack = iTuneslib.Playlists.Find(p => p.Distinguishedkind == 18);
            // The app playlist is taken to be the library playlist whose Distinguishedkind is 18.
            // Its Items hold track ids, which are joined to the library tracks that have a
            // non-empty Kind.
            if (temptrack != null && temptrack.Items.Count > 0)
            {
                List<int> AppItems = temptrack.Items;

                AppTrackList = (from t in iTuneslib.Tracks
                               from p in AppItems
                               where t.Trackid == p && !string.IsNullOrEmpty( t.Kind)
                               select t).Distinct().ToList();
            }
            #endregion
            List<ApplicationEntry> appAppList = new List<ApplicationEntry>();
            ApplicationEntry appEntry = null;
            string FilePath = Path.Combine(this.pod.Session.TempFilesPath, "iTunesMetadata.plist");
            string MetaDataName = "iTunesMetadata.plist";
            if (AppTrackList != null && AppTrackList.Count() > 0)
            {
                foreach (Track item in AppTrackList)
                {
                    if (File.Exists(item.Location))
                    {
                        appEntry = new ApplicationEntry();

                        //Get the info fro iTunesMetadat.plist file.
                        int UnzipResult = ToolsHelper.ZipClass.UnMakeZipSingleFile(item.Location,  MetaDataName ,this.pod.Session.TempFilesPath, "");
                        // Only the iTunesMetadata.plist entry is extracted from each track's
                        // archive into the session temp folder. A zero result means the extraction
                        // succeeded.
                        if (UnzipResult == 0 )
                        {
                            if (File.Exists(FilePath))
                            {
                                FileInfo info = new FileInfo(FilePath);
                                if (info.Length > 0)
                                {
                                    Dictionary<string, object> itemdict = null;
                                    try
                                    {
                                        // A plist that cannot be read leaves itemdict null. The
                                        // entry is still added, with its key, name and version
                                        // empty.
                                        itemdict = (Dictionary<string, object>)PListReadWrite.readPlist(FilePath);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    if (itemdict != null && itemdict.Count > 0)
                                    {
                                        if (itemdict.ContainsKey("softwareVersionBundleId"))
                                            appEntry.AppKey = itemdict["softwareVersionBundleId"].ToString();
                                        // The name comes from playlistName, falling back to
                                        // itemName.
                                        if (itemdict.ContainsKey("playlistName"))
                                            appEntry.AppName = itemdict["playlistName"].ToString();
                                        else if (itemdict.ContainsKey("itemName"))
                                            appEntry.AppName = itemdict["itemName"].ToString();
                                        if (itemdict.ContainsKey("bundleShortVersionString"))
                                        {
                                            appEntry.Version = itemdict["bundleShortVersionString"].ToString();
                                            // The short version is kept only if System.Version can
                                            // parse it. A value such as "3", which has no minor
                                            // part, or "2.0b" throws, so bundleVersion is used
                                            // instead when it is present.
                                            try
                                            {
                                                System.Version ver = new System.Version(appEntry.Version );
                                            }
                                            catch (System.Exception)
                                            {
                                                if (itemdict.ContainsKey("bundleVersion"))
                                                    appEntry.Version = itemdict["bundleVersion"].ToString();
                                            }
                                        }
                                        else if (itemdict.ContainsKey("bundleVersion"))
                                            appEntry.Version = itemdict["bundleVersion"].ToString();
                                    }
                                    // The extracted plist is deleted so the next track cannot read
                                    // this track's metadata. A failed delete is ignored.
                                    try
                                    {
                                        File.Delete(FilePath);
                                    }
                                    catch
                                    {
                                    }
                                    // An entry is added only when the extracted plist exists and
                                    // is not empty. A missing or empty file adds nothing for that
                                    // track.
                                    appAppList.Add(appEntry);
                                }
                            }
                        }
                        else
                        {
                            // When extraction fails, the track's library name is the only
                            // information kept. Such an entry can only match in DoProgress through
                            // the name comparison.
                            appEntry.AppName = item.Name;
                            appAppList.Add(appEntry);
                        }
                    }
                }
            }
            return appAppList;
        }
        /// <summary>
        /// 设置App进度条显示内容
        /// </summary>
        /// <param name="percentComplete"></param>
        /// <param name="status"></param>
        protected override void OnAppProgressMessageEvent(int percentComplete, string status)
        {
            // Replaces this one status text, compared case-insensitively, before passing it on.
            if (status.ToLower() == "copy application file")
                status = "Copying archive to PC";
            base.OnAppProgressMessageEvent(percentComplete, status);
        }
        protected override void ProgressWriteLog(string MessID)
        {
            // Every logged error is counted as a failure and recorded against the app currently
            // being processed, the AppName set in the DoProgress loop.
            this.ResultList.MediaFaildCount += 1;
            //失败的项目添加记录
            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, MessID);
            base.ProgressWriteLog(MessID);
        }
        protected void CreateSuccessResults(List<UnitFileEntity> UnitFilePath)
        {
        }
        /// <summary>
        /// Returns null and raises an error when no library file can be found. If the file is
        /// missing at first, it is checked up to ten times, two seconds apart, so the wait lasts at
        /// most about twenty seconds. Either way, the shared iTunes handle is obtained before
        /// parsing.
        /// </summary>
        protected Library LoadiTunesLib(bool closeHandle)
        {
            Library itunesLib = null;
            int num = 0;
            //Load playlist info
            string itunesLibItlFile = "";
            itunesLibItlFile = UtilTool.GetiTunesLibraryItlFilePath();
            if (!File.Exists(itunesLibItlFile))
            {
                itunesApp = iTunesAppClass.getInstence();
                while (true)
                {
                    if (num >= 10)
                        break;
                    num++;
                    //Refash ITunes Lib
                    if (File.Exists(itunesLibItlFile))
                        break;
                    else
                        Thread.Sleep(2000);
                }
            }
            else
                itunesApp = iTunesAppClass.getInstence();

            // Checked again after the wait, because polling may have ended without the file ever
            // appearing.
            if (!File.Exists(itunesLibItlFile))
            {
                base.OnAppErrorMessageEvent("MSG_ItunesLib_LibFile_Not_Exist", ErrorLevelEnum.Error, null);
                return null;
            }
            FileInfo sf = new FileInfo(itunesLibItlFile);
            ParseLibrary p = new ParseLibrary();
            itunesLib = p.parse(sf);

            // When closeHandle is true, iTunes is closed once the library file has been parsed.
            if (closeHandle)
                itunesApp.CloseItunes();

            return itunesLib;
        }
        private void RemoveEvent()
        {
            itunesApp.ProssgerMessageEvent -= new iTunesAppClass.ProssgerMessageHandler(OnProssgerMessageEvent);
            itunesApp.CopyFilePrssagerEvent -= new iTunesAppClass.CopyFileProssgerHandler(OnCopyFilePrssagerEvent);
            itunesApp.FinshEvent -= new iTunesAppClass.FinshHandler(OnFinshEvent);
        }
        /// <summary>
        /// Relays iTunes analysis progress as a file-name message and a total-progress update.
        /// </summary>
        protected void OnProssgerMessageEvent(string Message, int Totalcount, int Currcount)
        {
            base.OnProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", Message);
            base.OnAppTotalProgressMessageEvent("MSG_COM_Total_Progress", Totalcount, Currcount);
        }
        protected void OnCopyFilePrssagerEvent(string Message, int Totalcount, int Currcount)
        {
        }
        /// <summary>
        /// Finish handling, run at the end of a cancelled DoProgress and subscribed to the iTunes
        /// FinshEvent. For a build that needs registration but is unregistered, it stores this
        /// run's success count under the device serial number. The skipped count reported is
        /// TotalItem minus successes minus failures: for example, 10 apps with 6 successes and 1
        /// failure report 3. ClearEvent and EndSync run even when there is no iTunes handle.
        /// </summary>
        protected void OnFinshEvent()
        {
            if (itunesApp != null)
            {
               // registered programs
               if (this.software.IsNeedRegister && !this.software.IsRegister)
               {
                  DeviceRegInfo reginfo = DeviceRegInfo.getInstence();
                  reginfo.WriteIniExportNumByKey(this.pod.DeviceInfo.SerialNumber,this.successCount);
               }

                // Release handle 
                itunesApp.ReleaseCom();

                #region remove event first.
                // Detaches this exporter's handlers from the shared iTunes instance, so a later
                // exporter does not call into this one.
                this.RemoveEvent();
                #endregion 
                base.OnProgressMessageEvent("MSG_COM_Transfer_Completed");
                base.OnAppAllCompleteEvent("MSG_ItunesLib_Import_Result", false,
                    this.successCount, 0,
                   this.TotalItem - this.successCount - this.faildCount);
            }
            this.ClearEvent();
            base.EndSync();
        }
        /// <summary>
        /// Imports the given files into the iTunes library. successCount is passed by ref, so the
        /// import itself can change it.
        /// </summary>
        protected void ImportFilesToiTunesLib(List<UnitFileEntity> files)
        {
            if (itunesApp == null)
            {
                this.OnProgressMessageEvent("MSG_ItunesLib_Wait_For_Opening");
                itunesApp = iTunesAppClass.getInstence();
            }
            // Retries until the import succeeds. After each of the first two failures the user is
            // asked to confirm, and the thread blocks on _EventSemaphore for the answer. A refusal
            // sets threadBreak and stops the export. From the third failure on, it waits one
            // second and leaves without importing.
            while (true)
            {
                try
                {
                    List<UnitFileEntity> UnImportFiles = null;
                    itunesApp.ImportFilesToLibrary(files, false, ref this.successCount, out  UnImportFiles, DateTime.Now);
                    break;
                }
                catch 
                {
                    #region handle exception about otherprocess access failed.
                    if (this.ShowAccessFailed <= 1)
                    {
                        this.OnAppCofirmMessageEvent("MSG_iTunesLisExporter_iTunes_Access_Failed", ErrorLevelEnum.Confrim, "Raldavo TransPhone");
                        this.ShowAccessFailed++;
                        this._EventSemaphore.WaitOne();
                        // IsDo carries the user's answer, set before the semaphore is released.
                        if (!this.IsDo)
                        {
                            this.threadBreak = true;
                            break;
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        break;
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Asks iTunes to build its playlist from the given lists, which DoProgress passes as null.
        /// It uses the same prompt-and-retry policy as ImportFilesToiTunesLib and shares its
        /// failure counter.
        /// </summary>
        protected void ImportPlaylistToiTunesLib(List<PlaylistDiscrible> ExportPlaylist, List<ImportFileDiscrible> CopyFileList, ref int playlistcount)
        {
            if (itunesApp == null)
            {
                this.OnProgressMessageEvent("MSG_ItunesLib_Wait_For_Opening");
                itunesApp = iTunesAppClass.getInstence();
            }
            while (true)
            {
                try
                {
                    itunesApp.ImportPlaylistToLibaray(ExportPlaylist, CopyFileList, ref playlistcount);
                    break;
                }
                catch
                {
                    #region handle exception about otherprocess access failed.
                    if (this.ShowAccessFailed <= 1)
                    {
                        this.OnAppCofirmMessageEvent("MSG_iTunesLisExporter_iTunes_Access_Failed", ErrorLevelEnum.Confrim, "Raldavo TransPhone");
                        this.ShowAccessFailed++;
                        this._EventSemaphore.WaitOne();
                        if (!this.IsDo)
                        {
                            this.threadBreak = true;
                            break;
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        break;
                    }
                    #endregion
                }
            }
        }
    }
}
