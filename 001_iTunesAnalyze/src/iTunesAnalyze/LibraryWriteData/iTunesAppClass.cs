/*
 * Wraps the iTunes COM automation interface in a process-wide singleton that copies music files
 * into the iTunes music folder, adds them to the library, and creates or fills user playlists.
 * Every method shares three static COM references: the application, its library playlist and the
 * library source's playlist collection. InitApp fills them and ClearAllMemoryObject releases and
 * nulls them, so public operations reconnect first through getInstence, InitApp or ReStartCom. A
 * typical import runs CopyFileToDest, then ImportFilesToLibrary, which matches the tracks iTunes
 * reports back to the caller's entities by MD5 or by tags. ImportPlaylistToLibaray then uses those
 * matched track paths to fill playlists, and progress and completion are reported through the
 * events.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using ToolsHelper.SysLog;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using Microsoft.Win32;
using iTunesLib;
using System.Runtime.InteropServices;
using System.Threading;

namespace iTunesAnalyze.LibraryWriteData
{
    public class iTunesAppClass
    {
        /// <summary>
        /// The single instance handed out by getInstence; the private constructor keeps other code
        /// from making a second one.
        /// </summary>
        private static iTunesAppClass _instence = null;
        /// <summary>
        /// Root COM object for the running iTunes. When it is null, the library and playlist fields
        /// below are either null or were released by ClearAllMemoryObject.
        /// </summary>
        private static iTunesApp itunesapp;
        /// <summary>
        /// Main library playlist, read in InitApp. Bulk and single-file imports into the library go
        /// through it.
        /// </summary>
        private static  IITLibraryPlaylist mainLibrary;
        /// <summary>
        /// Cached playlist collection of the library source. New playlists only show up in name
        /// lookups after UpdatePlaylists has read it again.
        /// </summary>
        private static IITPlaylistCollection Playlists;
        /// <summary>
        /// Progress callbacks take a message (a file path or playlist name), a total count and the
        /// count reached so far.
        /// </summary>
        public delegate void ProssgerMessageHandler(string Message, int TotalCount, int CurrCount);
        public delegate void ProssgerMessagePlaylistHandler(string Message, int TotalCount, int CurrCount);
        public delegate void CopyFileProssgerHandler(string Message, int TotalCount, int CurrCount);
        public delegate void FinshHandler();
        /// <summary>
        /// Raised once per file by ImportFileToLibaray before that file is added.
        /// </summary>
        public event ProssgerMessageHandler ProssgerMessageEvent;
        /// <summary>
        /// Raised once per playlist descriptor by ImportPlaylistToLibaray.
        /// </summary>
        public event ProssgerMessagePlaylistHandler ProssgerMessagePlaylistEvent;
        /// <summary>
        /// Raised once per file by CopyFileToDest, just before that file is copied.
        /// </summary>
        public event CopyFileProssgerHandler CopyFilePrssagerEvent;
        /// <summary>
        /// Raised at the end of ImportFileToLibaray and ImportPlaylistToLibaray, after all COM
        /// objects have been released.
        /// </summary>
        public event FinshHandler FinshEvent;

        private iTunesAppClass()
        {
        }

        /// <summary>
        /// Creates the singleton on first use. Both branches then call InitApp, so every call also
        /// reconnects to iTunes if the COM objects were released since the last call.
        /// </summary>
        public static iTunesAppClass getInstence()
        {
            if (_instence == null)
            {
                _instence = new iTunesAppClass();
                InitApp();
                return _instence;
            }
            else
            {
                InitApp();
                return _instence;
            }

        }
        /// <summary>
        /// 拷贝文件到目标目录
        /// </summary>
        /// <param name="Files">文件列表</param>
        /// <returns>拷贝后的文件列表</returns>
        public List<string> CopyFileToDest(string[] Files)
        {
            // Progress is counted from 1, so the first file reports (path, total, 1).
            int currCount = 0;
            int totalCount = Files.Count();
            //To get File Music Folder
            string itunesMusicFiles = GetiTunesMusicFolder();
            // When GetiTunesMusicFolder returns an empty string, Path.Combine leaves the
            // artist\album folders relative to the current working directory.
            string CopyFilePath = "";
            List<string> DistPaths = new List<string>();
            foreach (string file in Files)
            {
                CopyFilePath = GetDistFilePath(itunesMusicFiles, file);
               
                currCount++;
                if (CopyFilePrssagerEvent != null)
                {
                    CopyFilePrssagerEvent(file, totalCount, currCount);
                }
                // An existing file at the destination is overwritten. Destination paths are
                // returned in input order, one per source file.
                System.IO.File.Copy(file, CopyFilePath, true);
                DistPaths.Add(CopyFilePath);
            }
            return DistPaths;
        }

        /// <summary>
        /// Builds Base\Artist\Album\FileName from the file's tags, using TagLib's first performer
        /// and album, and creates the folder if needed. For example, a file tagged artist "AC/DC"
        /// and album "Live" goes to Base\AC_DC\Live\name.mp3.
        /// </summary>
        private string GetDistFilePath(string BaseFolder,string filepath)
        {
            //To Contains the file path
            string DistPath="";

           // TagLib reads the tags from the file content, so a file it cannot parse makes this
           // call throw. That exception ends the whole CopyFileToDest loop.
           TagLib.File taglibfile= TagLib.File.Create(filepath);
            string artist=taglibfile.Tag.FirstPerformer;
            string album=taglibfile.Tag.Album;

            if(string.IsNullOrEmpty(artist))
            {
                artist="Unknown Artist";
            }

            if(string.IsNullOrEmpty(album))
            {
                album="Unknown Album";
            }

            // The names go through ToFolderName even after the defaults are applied, so characters
            // not allowed in file names never reach Path.Combine.
            artist = ToFolderName(artist, "Unknown Artist");
            album = ToFolderName(album, "Unknown Album");

            //To Build the MusicFolder's subFolder
            string folderpath=Path.Combine(BaseFolder,artist);
            folderpath=Path.Combine(folderpath,album);

            // CreateDirectory makes both the artist and album levels at once.
            if (!Directory.Exists(folderpath))
            {
                Directory.CreateDirectory(folderpath);
            }

            // Only the file name of the source is kept; two sources with the same name and the
            // same tags map to the same destination.
            DistPath=Path.Combine(folderpath, new FileInfo(filepath).Name);

            return DistPath;
        }

        /// <summary>
        /// Replaces every character Windows rejects in file names with '_', then trims trailing
        /// dots and spaces, which Windows drops from folder names.
        /// </summary>
        private static string ToFolderName(string name, string fallback)
        {
            if (string.IsNullOrEmpty(name))
            {
                return fallback;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            }
            // If trimming leaves nothing, as with "...", the fallback such as "Unknown Album" is
            // used instead of an empty folder name.
            string result = sb.ToString().TrimEnd('.', ' ');
            return result.Length == 0 ? fallback : result;
        }

        /// <summary>
        /// 导入文件到iTunes
        /// </summary>
        /// <param name="filepath">文件列表</param>
        public void ImportFileToLibaray(List<string> filepath,string plname)
        {
            // Adds files one at a time, to the main library when no playlist name is given,
            // otherwise to a user playlist with that name.
            int currcount = 0;
            int totalcount = filepath.Count();

            if (string.IsNullOrEmpty(plname))
            {
                if (filepath != null)
                {
                    foreach (string fn in filepath)
                    {
                        currcount++;
                        ProssgerMessageEvent(fn, totalcount, currcount);
                        // AddFile is called per file, unlike ImportFilesToLibrary, which hands the
                        // whole array to AddFiles in one call.
                        mainLibrary.AddFile(fn);
                    }
                }
                UpdatePlaylists();
            }
            else
            {
                if (filepath != null)
                {
                    // GetPlayListByName picks the same-named playlist with the highest ID. When
                    // none exists, or the match is not a user playlist (such as a built-in one), a
                    // new playlist is created under that name.
                    IITPlaylist iitpl = GetPlayListByName(plname);
                    if (!(iitpl is IITUserPlaylist))
                    {
                        iitpl = CreatePlaylist(plname);
                    }
                    foreach (string fn in filepath)
                    {
                        currcount++;
                        ProssgerMessageEvent(fn, totalcount, currcount);
                        ((IITUserPlaylist)iitpl).AddFile(fn);
                    }
                    // The playlist's COM reference is released before Playlists is read again, so
                    // iitpl must not be used after this point.
                    ClearMemoryObject(iitpl);
                }
                UpdatePlaylists();
            }
            // Releases all shared COM objects after the import. The next operation has to
            // reconnect through getInstence or the checks in the other import methods.
            ClearAllMemoryObject();
            FinshEvent();
        }

        /// <summary>
        /// Connects only when no application object exists. Each step runs only if the one before
        /// it succeeded, so a failure anywhere releases whatever was already obtained and leaves
        /// itunesapp null.
        /// </summary>
        private static void InitApp()
        {
            if (itunesapp == null)
            {
                try
                {
                    // Creating the COM object connects to iTunes, starting it if it is not already
                    // running. Failure here leaves every shared field null.
                    itunesapp = new iTunesApp();
                }
                catch
                {
                    ClearAllMemoryObject();
                    itunesapp = null;
                }

                if (itunesapp != null)
                {
                    try
                    {
                        // The library playlist is needed by AddFiles and GetMainLibTrackList. If
                        // it cannot be read, the connection is dropped as a whole.
                        mainLibrary = itunesapp.LibraryPlaylist;
                    }
                    catch
                    {
                        ClearAllMemoryObject();
                        itunesapp = null;
                    }
                }

                if (itunesapp != null)
                {
                    try
                    {
                        // The playlist collection backs every lookup by name (GetAllPlayList,
                        // GetPlayListByName, ImportPlaylistToLibaray).
                        Playlists = itunesapp.LibrarySource.Playlists;
                    }
                    catch
                    {
                        ClearAllMemoryObject();
                        itunesapp = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the playlist collection again so that playlists created or renamed since the last
        /// read are seen. It needs a live itunesapp.
        /// </summary>
        private void UpdatePlaylists()
        {
            Playlists = itunesapp.LibrarySource.Playlists;
        }

        //reStart iTunes Comminication
        private void ReStartCom()
        {
            // The old references are released first, so nothing keeps pointing at the process that
            // is about to be killed.
            ReleaseCom();
            // Ends the iTunes process by name through the utility helper.
            Util.UtilTool.KillProc("iTunes");
            // Waits 5 seconds before reconnecting, giving the killed process time to exit before
            // InitApp starts a new one.
            Thread.Sleep(5000);
            InitApp();
        }

        //Release iTunes Comer
        public void ReleaseCom()
        {
            // Releases the COM objects without quitting iTunes; the process keeps running.
            if (itunesapp != null)
            {
                ClearAllMemoryObject();
                itunesapp = null;
            }
        }

        /// <summary>
        /// Asks iTunes to quit and then drops the COM references.
        /// </summary>
        public void CloseItunes()
        {
            if (itunesapp != null)
            {
                try 
                { 
                    // If Quit throws, the exception is swallowed and the release step is skipped,
                    // so the static references stay as they were.
                    itunesapp.Quit();
                    ClearAllMemoryObject();
                    itunesapp = null;
                }
                catch
                { }
            }
            // The collection runs even when no application object existed.
            GC.Collect();
        }


        /// <summary>
        /// 获取itunes's 主曲库中的所有歌曲列表
        /// </summary>
        /// <returns></returns>
        private List<IITTrack> GetMainLibTrackList(bool refreshMainLib)
        {
            // A refresh reconnects only when itunesapp is null; an existing connection is kept as
            // it is.
            if (refreshMainLib)
            {
                //To Check the MainLib Current 
                InitApp();
            }

            // Copies the COM track collection into a managed list, so callers can run LINQ filters
            // such as AddedFileByTime over it.
            List<IITTrack> maintracks=new List<IITTrack>();

            // An empty library gives an empty list rather than null.
            if (!(mainLibrary.Tracks == null) & mainLibrary.Tracks.Count > 0)
            {
                foreach (IITTrack itrack in mainLibrary.Tracks)
                {
                    maintracks.Add(itrack);
                }
            }

            return maintracks;
        }

        /// <summary>
        /// 根据文件列表，导入到itunes Library中
        /// </summary>
        /// <param name="files">文件列表</param>
        /// <param name="containRatingAndPlayCount">是否同步去曲库中文件的RATING和计划播放次数</param>
        /// <param name="successcount">输出成功同步的数量</param>
        /// <param name="SuccessFileList">输出成功的文件列表</param>
        /// <param name="time">用一个基准点的时间，用曲目加入的时间值比对基准时间值，取比对时间之后加入达到文件为匹配文件</param>
        public void  ImportFilesToLibrary(List<UnitFileEntity> files,bool containRatingAndPlayCount,ref int successcount,out List<UnitFileEntity> SuccessFileList,DateTime time)
        {
            //创建返回的已被处理得文件列表
            SuccessFileList = new List<UnitFileEntity>();

            // Null or empty input does nothing: SuccessFileList stays empty and successcount is
            // unchanged.
            if (files != null && files.Count > 0)
            {
                // Reconnects when there is no COM object, or restarts iTunes when the process is
                // no longer running, before any file is added.
                LogMessager.WriteInfo(string.Format("the files ready to be transfered to itunes's counts are {0}",files.Count()));
                //判断itunes Com's process if it's still alive
                if (itunesapp == null)
                {
                    InitApp(); 
                }
                else if (!UtilTool.ProcExsit("iTunes"))
                {
                    ReStartCom();
                }

                //添加文件到主曲库
                string[] filearr = files.Select(f => f.FileaPth).ToArray();
                LogMessager.WriteInfo("Ready to add file into ituns.");

                // All paths are added in one AddFiles call. The string array is boxed into an
                // object because the COM method takes its argument by reference as a variant.
                IITOperationStatus operationStatus = null;
                if (mainLibrary != null && filearr != null)
                {
                    var asarray=filearr;
                    object AsArray = asarray;
                    operationStatus = mainLibrary.AddFiles(ref AsArray);
                }

                try 
                { 
                    // A failure while reading the playlists again is only logged, so matching
                    // still runs.
                    UpdatePlaylists();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Update Playlist Exception:" + ex.Message);
                }


                //To compare md5code,to eatablish the current file mapping recordrecord

                //Get iTunes Last time Tracks
                List<IITTrack> currenttracks=null;
                // The tracks iTunes reports for this call are trusted only when their count equals
                // the input count. Otherwise every library track whose file was modified since the
                // time argument (minus one second) is used as the candidate set.
                if (operationStatus != null && operationStatus.Tracks.Count == files.Count())
                {
                    LogMessager.WriteInfo("OStatus is OK.");
                    currenttracks = new List<IITTrack>();
                    foreach (IITTrack itrack in operationStatus.Tracks)
                    {
                        currenttracks.Add(itrack);
                    }
                }
                else
                {
                    LogMessager.WriteInfo("OStatus is Bad.");
                    currenttracks = AddedFileByTime(GetMainLibTrackList(true), time);
                }

                //To Add SuccessFile List
                if (currenttracks != null && currenttracks.Count() > 0)
                {
                    LogMessager.WriteInfo(string.Format("itues new added tracks for compare is {0} files", currenttracks.Count()));
                    // Each candidate track is matched to at most one input entity. The MD5 of the
                    // track's file comes first, then artist, album and name together.
                    foreach (IITTrack track in currenttracks)
                    {
                        // The hash is uppercase hex, so an entity matches here only if its Md5Code
                        // holds the same uppercase form. An empty result, such as for a non-file
                        // track or a missing file, skips straight to the tag comparison.
                        var trackpath = GetTrackFileMd5(track);
                        bool IsConform = false;

                        if (!string.IsNullOrEmpty(trackpath))
                        {
                            foreach (UnitFileEntity ufe in files)
                            {
                                // The first entity with the same hash wins, and the loop breaks.
                                // Two inputs with identical content therefore only ever match the
                                // first.
                                if (trackpath.Equals(ufe.Md5Code))
                                {
                                    // The Contains check stops an entity from being counted twice
                                    // when several tracks match it. The track location below is
                                    // still overwritten on each match.
                                    if (!SuccessFileList.Contains(ufe))
                                    {
                                        SuccessFileList.Add(ufe);

                                        //To Confirm If need to sync the rating ,after that add song to sucessfile list
                                        if (containRatingAndPlayCount)
                                        {
                                            // Play count, rating and last played date are copied
                                            // onto the iTunes track. If any of the three setters
                                            // throws, all three are tried once more, and a second
                                            // failure is only logged.
                                            try
                                            {
                                                track.PlayedCount = ufe.PlayedCount;
                                                track.Rating = ufe.Rating;
                                                track.PlayedDate = ufe.PlayedDate;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.WriteDebug(string.Format("Set palycount,rating error! StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                                                try
                                                {
                                                    track.PlayedCount = ufe.PlayedCount;
                                                    track.Rating = ufe.Rating;
                                                    track.PlayedDate = ufe.PlayedDate;
                                                }
                                                catch (Exception ex2)
                                                {
                                                    LogMessager.WriteDebug(string.Format("#2 Set palycount,rating error! StackTrace:{0}---Message:{1}", ex2.StackTrace, ex2.Message));

                                                }
                                            }
                                        }
                                    }
                                    // Marks the track as matched so that the tag comparison below
                                    // is skipped.
                                    IsConform = true;

                                    // Only file tracks have a location. It is stored on the
                                    // entity's descriptor for ImportPlaylistToLibaray to use later
                                    // when filling playlists.
                                    if (track is IITFileOrCDTrack)
                                    {
                                        ufe.DiscribleFile.MatchediTunesTrackPath = ((IITFileOrCDTrack)track).Location;
                                    }

                                    break;
                                }//end if 
                            }//end foreach

                           
                        }

                        // Fallback: artist, album and name must all be equal, with null treated as
                        // empty and case kept. For example, "Song" and "song" do not match.
                        if (!IsConform)
                        {
                            foreach (UnitFileEntity ufe in files)
                            {
                                //To compare the track with all inf
                                if (compareStringEqual(track.Artist, ufe.TrackArtist) && compareStringEqual(track.Album, ufe.TrackAlbum) && compareStringEqual(track.Name, ufe.TrackName))
                                {
                                    // Same rules as the hash branch: the entity is added once,
                                    // statistics are copied optionally with one retry, and the
                                    // location is recorded.
                                    if (!SuccessFileList.Contains(ufe))
                                    {
                                        SuccessFileList.Add(ufe);

                                        //To Confirm If need to sync the rating ,after that add song to sucessfile list
                                        if (containRatingAndPlayCount)
                                        {
                                            try
                                            {
                                                track.PlayedCount = ufe.PlayedCount;
                                                track.Rating = ufe.Rating;
                                                track.PlayedDate = ufe.PlayedDate;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.WriteDebug(string.Format("Set palycount,rating error! StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                                                try
                                                {
                                                    track.PlayedCount = ufe.PlayedCount;
                                                    track.Rating = ufe.Rating;
                                                    track.PlayedDate = ufe.PlayedDate;
                                                }
                                                catch (Exception ex2)
                                                {
                                                    LogMessager.WriteDebug(string.Format("#2 Set palycount,rating error! StackTrace:{0}---Message:{1}", ex2.StackTrace, ex2.Message));

                                                }
                                            }
                                        }
                                    }

                                    if (track is IITFileOrCDTrack)
                                    {
                                        ufe.DiscribleFile.MatchediTunesTrackPath = ((IITFileOrCDTrack)track).Location;
                                    }

                                    break;
                                }
                            }
                        }

                    }//end added file to sucessfilelist
                }//end if add  I+tTrack's to SuccessTrackList

                // Adds to the caller's running total instead of replacing it, so successcount can
                // accumulate across batches.
                successcount = successcount + SuccessFileList.Count;
                LogMessager.WriteInfo(string.Format("Add File Completed,added {0} files",SuccessFileList.Count));
            }

        }

        /// <summary>
        /// 导入文件到曲库的播放列表
        /// </summary>
        public bool ImportPlaylistToLibaray(IList ExportPlaylist, List<ImportFileDiscrible> CopyFileList, ref int playlistcount)
        {
            // Each playlist descriptor is filled only with files that already have
            // MatchediTunesTrackPath, which ImportFilesToLibrary sets. Entries without it are
            // counted in the log and skipped.
            if (ExportPlaylist != null && CopyFileList != null)
            { 
                LogMessager.WriteInfo(string.Format("To add playlist to itunes,user selected {0} palylists and {1} tracks",ExportPlaylist.Count,CopyFileList.Count()));

                var noImportiTunesFiles = from importfile in CopyFileList
                                          where string.IsNullOrEmpty(importfile.MatchediTunesTrackPath)
                                          select importfile;

                if (noImportiTunesFiles != null)
                    LogMessager.WriteInfo(string.Format("The tracks has {0} items didnt include itunesfilepath.",noImportiTunesFiles.Count()));

                //判断itunes Com's process if it's still alive
                if (itunesapp == null)
                {
                    // The same reconnect-or-restart check as in ImportFilesToLibrary runs before
                    // the playlist collection is read.
                    InitApp();
                }
                else if (!UtilTool.ProcExsit("iTunes"))
                {
                    ReStartCom();
                }

                //添加文件到主曲库

                List<ImportFileDiscrible> devicecocountainfiles = new List<ImportFileDiscrible>();

                // Holds the track paths to add for the current descriptor. It is emptied at the
                // start of each loop pass.
                List<string> iTunesPLNeedAddedFilePath = new List<string>();
                int currcount = 0;

                // Each item in ExportPlaylist is cast to PlaylistDiscrible; an item of another
                // type makes the foreach throw.
                foreach (PlaylistDiscrible pd in ExportPlaylist)
                {
                    currcount++;
                    // The playlist name is the message, followed by the running count and then the
                    // list count.
                    ProssgerMessagePlaylistEvent(pd.PlaylistName, currcount, ExportPlaylist.Count);
                    LogMessager.WriteInfo(string.Format("to operate playlist:{0}",pd.PlaylistName));

                    if (devicecocountainfiles != null && devicecocountainfiles.Count() > 0)
                    {
                        devicecocountainfiles.Clear();
                    }

                    if (iTunesPLNeedAddedFilePath != null && iTunesPLNeedAddedFilePath.Count() > 0)
                    {
                        iTunesPLNeedAddedFilePath.Clear();
                    }

                    //从设备列表中过滤出该播放列表包含的文件
                    devicecocountainfiles = (from defs in CopyFileList
                                             where pd.Items.Contains(defs.TrackID)
                                             select defs).ToList<ImportFileDiscrible>();

                    // The filter above keeps the copied files whose TrackID is listed in the
                    // descriptor's Items.
                    if (devicecocountainfiles != null && devicecocountainfiles.Count() > 0)
                    {

                        LogMessager.WriteInfo(string.Format("device's playlist[{0}] has {1} tracks",pd.PlaylistName,devicecocountainfiles.Count()));



                        //To check the playlist if exsit?
                        IITPlaylist iitpl = null;
                        // Looks for an existing iTunes playlist by exact name and takes the first
                        // one found, which may differ from the highest-ID match that
                        // CreatePlaylistAndAddFiles uses.
                        foreach (IITPlaylist pll in Playlists)
                        {
                            if (pll.Name == pd.PlaylistName)
                            {
                                iitpl = pll;
                                break;
                            }
                        }

                        if (iitpl != null)
                        {
                            LogMessager.WriteInfo(string.Format("itunes exist playlist[{0}]", pd.PlaylistName));

                            // Collects the file locations already in the existing playlist, so
                            // tracks are not added again.
                            List<string> currplaylistTrackPath = new List<string>();
                            if (iitpl.Tracks != null && iitpl.Tracks.Count > 0)
                            {
                                foreach (IITTrack itrack in iitpl.Tracks)
                                {
                                    if (itrack is IITFileOrCDTrack)
                                    {
                                        IITFileOrCDTrack fortrack = itrack as IITFileOrCDTrack;
                                        currplaylistTrackPath.Add(fortrack.Location);
                                    }
                                }
                            }

                            LogMessager.WriteInfo(string.Format("itunes's playlist[{0}] has {1} tracks", pd.PlaylistName, currplaylistTrackPath.Count()));

                            // A path is added when the entry is not flagged IsExsit, or when it is
                            // flagged but the playlist does not already hold that path. For
                            // example, an IsExsit entry whose path is already listed is skipped.
                            iTunesPLNeedAddedFilePath.AddRange(from ifd in devicecocountainfiles
                                                               where !string.IsNullOrEmpty(ifd.MatchediTunesTrackPath)
                                                                    && ((ifd.IsExsit && (!currplaylistTrackPath.Contains(ifd.MatchediTunesTrackPath))) || !ifd.IsExsit)
                                                               select ifd.MatchediTunesTrackPath
                                                                   );
                        }
                        else
                        {
                            LogMessager.WriteInfo(string.Format("itunes doesn't exist playlist[{0}]", pd.PlaylistName));

                            // A playlist not yet in iTunes receives every matched path.
                            iTunesPLNeedAddedFilePath.AddRange(from ifd in devicecocountainfiles
                                                               where !string.IsNullOrEmpty(ifd.MatchediTunesTrackPath)
                                                               select ifd.MatchediTunesTrackPath
                                                                   );
                        }

                    }
                    else
                    {
                        LogMessager.WriteInfo(string.Format("playlist[{0}] isn't contain files", pd.PlaylistName));

                    }

                    LogMessager.WriteInfo(string.Format("PlaylistName:{0}, iTunesPLNeedAddedFilePath.count={1}", pd.PlaylistName, iTunesPLNeedAddedFilePath.Count()));
                    // Called even when no paths were collected, so an empty playlist can still be
                    // created. IsSuccess gets the result code: 1 for created, 0 for already
                    // present, -1 for a rejected name or a failed creation.
                    pd.IsSuccess = CreatePlaylistAndAddFiles(pd.PlaylistName, iTunesPLNeedAddedFilePath, pd.IsSystemPlaylist,ref playlistcount);
                   

                    //Refresh Object
                    UpdatePlaylists();

                }//enf foreach device playlist
            }

            // All COM objects are released after the last playlist, so later calls must reconnect.
            ClearAllMemoryObject();
            if (FinshEvent != null)
            {
                FinshEvent();
            }
            // The method returns true in every path; per-playlist outcomes are in each
            // descriptor's IsSuccess.
            return true;
        }

       /// <summary>
       /// create playlists from designed name and add music files as params passed
       /// </summary>
       /// <param name="plname">playlist name</param>
       /// <param name="files">music file's (isnt m4p's) path list</param>
       /// <param name="IsDefaultPlaylist">if it's a default playlist【刚创建于itunes中，内部名称一致】</param>
       /// <returns></returns>
        public int CreatePlaylistAndAddFiles(string plname, List<string> files,bool IsDefaultPlaylist,ref int playlistcount)
        {
            //default result
            int result = -1;

            //check the name's legacy
            if (!string.IsNullOrEmpty(plname) && plname != @"####!####")
            {
                //declear a itunes palylist instence vars
                IITPlaylist iitpl = null;

                //check the pl if it's exsit,if not,create it
                if (!CheckPlaylist(plname, IsDefaultPlaylist))
                {
                    // Reached when CheckPlaylist reports no usable playlist under this name. A
                    // creation failure is logged and leaves iitpl null, so no files are added.
                    try
                    {
                        
                        //To create the playlist
                        iitpl = CreatePlaylist(plname);
                        
                        // The caller's counter is raised only for a playlist actually created.
                        if (iitpl != null)
                        {
                            playlistcount = playlistcount + 1;
                        }

                        result = 1;
                    }
                    catch (Exception error)
                    {
                        result = -1;
                        LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message));
                        
                    }
                } 
                else
                {
                    // The existing playlist chosen is the same-named one with the highest ID.
                    iitpl = GetPlayListByName(plname);
                    result = 0;
                }

                //Append the files to the playlist
                if (iitpl is IITUserPlaylist)
                {
                    // Nothing is added for a null or empty list; a new playlist then stays empty.
                    if (files != null && files.Count() > 0)
                    {
                        LogMessager.WriteDebug(string.Format("Playlist {0} add files, files count is {1}", iitpl.Name, files.Count));

                        // Paths are sent in batches of 20 per AddFiles call. For example, 45 paths
                        // give calls of 20, 20 and then 5 in the remainder block below.
                        List<string> databucket = new List<string>();
                        int buketspan = 0;

                        foreach (string s in files)
                        {
                            databucket.Add(s);
                            buketspan++;

                            // At 20 the batch is boxed as a by-reference variant, sent, and the
                            // bucket and counter reset.
                            if (buketspan >= 20)
                            {
                                var asarray = databucket.ToArray<string>();
                                object AsArray = asarray;
                                (iitpl as IITUserPlaylist).AddFiles(ref AsArray);
                                databucket.Clear();
                                buketspan = 0;
                            }
                        }

                        // Sends any partial batch left after the loop.
                        if (databucket.Count() > 0)
                        {
                            var asarray = databucket.ToArray<string>();
                            object AsArray = asarray;
                            (iitpl as IITUserPlaylist).AddFiles(ref AsArray);
                            databucket.Clear();
                        }
                        LogMessager.WriteInfo(string.Format("Playlist {0} add files completed! ", iitpl.Name, files.Count));
                    }
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("Playlist {0} not found", plname)); 
                }

                //To Clear the  memory
                ClearMemoryObject(iitpl);
            }
            // Stays -1 when the name is empty or the reserved value "####!####"; no playlist is
            // touched then.
            return result;
        }

        /// <summary>
        /// Same create-or-reuse rules and result codes as CreatePlaylistAndAddFiles, but adds
        /// existing iTunes track objects one at a time instead of file paths in batches.
        /// </summary>
        public int CreatePlaylistAndAddTracksFromItunes(string plname, List<IITTrack> tracks, bool IsDefaultPlaylist, ref int playlistcount)
        {
            //default result
            int result = -1;

            //check the name's legacy
            if (!string.IsNullOrEmpty(plname) && plname != @"####!####")
            {
                //declear a itunes palylist instence vars
                IITPlaylist iitpl = null;

                //check the pl if it's exsit,if not,create it
                if (!CheckPlaylist(plname, IsDefaultPlaylist))
                {
                    // A creation failure is logged and leaves iitpl null, so no tracks are added.
                    try
                    {

                        //To create the playlist
                        iitpl = CreatePlaylist(plname);

                        if (iitpl != null)
                        {
                            playlistcount = playlistcount + 1;
                        }

                        result = 1;
                    }
                    catch (Exception error)
                    {
                        result = -1;
                        LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message));

                    }
                }
                else
                {
                    iitpl = GetPlayListByName(plname);
                    result = 0;
                }

                //Append the files to the playlist
                if (iitpl is IITUserPlaylist)
                {
                    if (tracks != null && tracks.Count() > 0)
                    {
                        LogMessager.WriteDebug(string.Format("Playlist {0} add files, files count is {1}", iitpl.Name, tracks.Count));

                        // Only user playlists accept added tracks; anything else falls to the
                        // not-found log below.
                        IITUserPlaylist newplist = (iitpl as IITUserPlaylist);

                        //To Add Track to Playlist
                        foreach (IITTrack itortrack in tracks)
                        {
                            // AddTrack takes its argument by reference as a variant, so each track
                            // is boxed into an object first.
                            object trackObject = itortrack;
                            newplist.AddTrack(ref trackObject);
                        }
                    }
                }
                else
                {
                    LogMessager.WriteDebug(string.Format("Playlist {0} not found", plname));
                }

                //To Clear the  memory
                ClearMemoryObject(iitpl);
            }
            // 1 for created, 0 for existing, -1 for a rejected name or a failed creation.
            return result;
        }

        /// <summary>
        /// Creates the playlist through the shared application object. Playlists is not read again
        /// here, so lookups by name miss it until UpdatePlaylists runs.
        /// </summary>
        private IITPlaylist CreatePlaylist(string plname)
        {
            return itunesapp.CreatePlaylist(plname);
        }

        /// <summary>
        /// Reports whether a playlist with this name already exists.
        /// </summary>
        private bool CheckPlaylist(string pn, bool IsDefaultPlaylist)
        {
            List<int> plids = GetAllPlayList(pn);
            if (plids == null)
            {
                return false;
            }
            // For a default playlist, one same-named playlist is not enough: at least two are
            // needed before the name counts as existing. With one match this returns false and the
            // caller creates another.
            if (IsDefaultPlaylist)
            {
                if (plids.Count() <= 1)
                {
                    return false;
                }
            }
            else
            {
                if(plids.Count()<= 0)
                {return false;}
            }
            return true;
        }


        /// <summary>
        /// Picks the same-named playlist with the highest playlistID, or null when none exists. For
        /// example, with IDs 3 and 7 under one name, the playlist with ID 7 is returned.
        /// </summary>
        private IITPlaylist GetPlayListByName(string plname)
        {
            List<int> plids = GetAllPlayList(plname);
            if (plids.Count == 0)
            {
                return null;
            }
            int max = plids.Max();

            // A second pass over the collection finds the object whose ID equals that maximum.
            foreach (IITPlaylist pll in Playlists)
            {
                if (pll.playlistID == max)
                {
                    return pll;
                }
            }
            return null;
        }

        //get the playlist id list which had the samed name
        public List<int> GetAllPlayList(string pn)
        {
            // Scans the cached Playlists collection with case-sensitive equality. An empty list
            // means no match; it is never null.
            List<int> plids = new List<int>();

            foreach (IITPlaylist pll in Playlists)
            {
                if (pll.Name == pn)
                {
                    plids.Add(pll.playlistID);
                }
            }
            return plids;
        }

        /// <summary>
        /// Compare two string if equal,if one or the others empty,they will be tranlate as Empty
        /// </summary>
        /// <param name="firstStr">fisrt string</param>
        /// <param name="secondStr">second string</param>
        /// <returns></returns>
        private bool compareStringEqual(string firstStr, string secondStr)
        {
            // Treats null and "" as equal, then compares ordinally with case kept.
            string first = firstStr == null ? "" : firstStr;
            string second = secondStr == null ? "" : secondStr;
            return first.Equals(second);
        }

        /// <summary>
        /// Returns the MD5 of the track's file, or an empty string when the track is not a file
        /// track, has no location, or cannot be read.
        /// </summary>
        private string GetTrackFileMd5(IITTrack iittrack)
        {
            string itunesfilepath = "";
            try
            {
                // The direct cast throws for tracks that are not file or CD tracks; the catch
                // below turns that into an empty result.
                IITFileOrCDTrack _filetrack = (IITFileOrCDTrack)iittrack;

                if (!string.IsNullOrEmpty(_filetrack.Location))
                {
                    itunesfilepath = GetMd5(_filetrack.Location);
                }
            }
            catch
            {
                itunesfilepath = "";
            }

            return itunesfilepath;
        }

        /// <summary>
        /// Hashes the file in 8 KB reads, sharing it for reading with other processes. The result
        /// is 32 uppercase hex characters, two per byte.
        /// </summary>
        private string GetMd5(string path)
        {
            if (File.Exists(path))
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                FileStream file = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 8192);
                md5.ComputeHash(file);
                file.Close();
                byte[] tokey = md5.Hash;
                StringBuilder sb = new StringBuilder();
                foreach (byte b in tokey)
                {
                    sb.Append(string.Format("{0:X2}", b));
                }
                return sb.ToString();
            }
            // A missing file gives an empty string, which the callers treat as no hash.
            return "";
        }

        /// <summary>
        /// 获取所选时间之后添加的文件列表
        /// </summary>
        /// <param name="time">所选时间</param>
        /// <returns>所选时间之后添加的IITrack列表</returns>
        private  List<IITTrack> AddedFileByTime(List<IITTrack> alltracks, DateTime time)
        {
            // Keeps file tracks whose modification date is no earlier than one second before the
            // given time. For example, time 10:00:05 keeps tracks modified at 10:00:04 or later.
            List<IITTrack> aftertracks = new List<IITTrack>();
            
            //To Get the all track in itunes

            if (alltracks != null && alltracks.Count > 0)
            {
                
                LogMessager.WriteInfo(string.Format("all tracks in itunes'count is {0}",alltracks.Count()));
                IEnumerable<IITTrack> tras = from track in alltracks
                                             where track is IITFileOrCDTrack && ((IITFileOrCDTrack)track).ModificationDate >= time.AddSeconds(-1)
                                             select track;

                if (tras != null && tras.Count() > 0)
                {
                    aftertracks = tras.ToList<IITTrack>();

                }
            }
            LogMessager.WriteInfo(string.Format("there is {0} tracks after time {1}",aftertracks.Count(),time.ToString()));
            return aftertracks;
        }
        /// <summary>
        /// Load iTunes Library
        /// </summary>
        /// <returns></returns>
        private static Library LoadiTunesLib()
        {
            // Parses the iTunes library file into a Library, waiting briefly for iTunes to create
            // that file when it is not there yet.
            Library libray = null;
            int WaitTimeer = 0;
            string Libraryfilepath = UtilTool.GetiTunesLibraryItlFilePath();

            if (File.Exists(Libraryfilepath) == false)
            {
                // Connecting through getInstence starts iTunes, which may then write the library
                // file.
                _instence = iTunesAppClass.getInstence();
                // Polls up to 10 times with 2 seconds between checks, so the wait is about 20
                // seconds at most.
                while (WaitTimeer < 10)
                {
                    WaitTimeer++;
                    if (File.Exists(Libraryfilepath))
                    {
                        break;
                    }
                    Thread.Sleep(2000);
                }
            }

            // Returns null when the file still does not exist after waiting.
            if (File.Exists(Libraryfilepath) == false)
            {
                return null;
            }

            FileInfo fi = new FileInfo(Libraryfilepath);
            ParseLibrary parse = new ParseLibrary();
            libray = parse.parse(fi);

            return libray;
        }

        //To Get the iTunes Library Path
        public static string GetiTunesMusicFolder()
        {
            // Finds the music folder recorded in iTunes Music Library.xml under the user's My
            // Music folder. Returns "" when either the folder or that XML file is missing.
            string _musicPath = "";
            object _musicpath;
            RegistryKey _reg;
            string foldpath = "";
            // Reads the per-user shell folders registry key; its "My Music" value holds the music
            // folder path.
            _reg = OpenRegistryPath(Registry.CurrentUser, @"\software\microsoft\windows\currentversion\explorer\shell folders");
            _musicpath = _reg.GetValue("My Music");
            string _mypath = _musicpath.ToString();
            if (Directory.Exists(_mypath) == false)
                return "";

            foldpath = Path.Combine(_mypath, @"iTunes\iTunes Music Library.xml");
            if (File.Exists(foldpath))
            {

                // The XML is read as a property list whose top-level dictionary holds the "Music
                // Folder" entry.
                Dictionary<string, Object> dir = (Dictionary<string, Object>)ToolsHelper.Plist.PListReadWrite.readPlist(foldpath);

                _musicPath = dir["Music Folder"].ToString().Replace("%20", " ").Remove(0, "file://localhost/".Length)
                    .Replace("/", @"\");
            }
            else
            {
                _musicPath = "";
            }

            return _musicPath;
        }

        /// <summary>
        /// Opens a registry path one segment at a time, starting from root. The path must start
        /// with a backslash, which is removed, and a trailing backslash is added so that every
        /// segment ends with one.
        /// </summary>
        private static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            s = s.Remove(0, 1) + @"\";

            // For example, "\software\microsoft" becomes "software\microsoft\", which opens
            // "software" and then "microsoft" beneath it.
            while (s.IndexOf(@"\") != -1)
            {
                root = root.OpenSubKey(s.Substring(0, s.IndexOf(@"\")));
                s = s.Remove(0, s.IndexOf(@"\") + 1);
            }
            return root;
        }

        /// <summary>
        /// To Clear All Memory: the released objects are dropped too, so that InitApp creates
        /// them anew instead of handing out released ones
        /// </summary>
        private static void ClearAllMemoryObject()
        {
            // Runs a collection and waits for finalizers first, so unreachable wrappers are
            // cleared before the explicit release.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The collection and the library playlist are released before the application object
            // they came from.
            ClearMemoryObject(Playlists);
            Playlists = null;

            ClearMemoryObject(mainLibrary);
            mainLibrary = null;

            ClearMemoryObject(itunesapp);
            itunesapp = null;
        }

        /// <summary>
        /// To Clear the assigned memory (only a COM object has a reference to release; the
        /// coclass and a managed stand-in are left to the collector)
        /// </summary>
        /// <param name="obj"></param>
        private static void ClearMemoryObject(object obj)
        {
            // Each call forces a full collection and a wait for finalizers, which is costly when
            // called often.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // FinalReleaseComObject drops all of this wrapper's references at once. Any other
            // managed variable still holding the same wrapper can no longer use it afterwards.
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.FinalReleaseComObject(obj);
            }
        }
    }
}
