/*
 * Copies a list of library tracks into an export folder in two passes run by the progress base
 * class. PrepareTrack walks the tracks, checks free space, builds cleaned-up and shortened file
 * names, and optionally nests them under media type, artist and album folders, filling a map from
 * source path to destination path. DoProgress then copies each mapped file in chunks through
 * CopyFileFromiTunes and reports per-file and total progress. The counters and ResultList are
 * shared by both passes and feed the final completion event. threadBreak is checked at every
 * stage, so cancelling stops preparation, marks the remaining map entries as cancelled and ends a
 * copy that is under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTunesAnalyze.Entity;
using System.IO;

namespace GarviVo.Transfer.MediaTrans
{
    public class iTunesFileExporter : AbstractProgress
    {
        /// <summary>
        /// Chunk size in bytes (128 KiB) for each read and write in CopyFileFromiTunes.
        /// </summary>
        private const int FileCopyBufferSize = 131072;
        private string ExportPath = "";
        private List<Track> ExportTrack;
        /// <summary>
        /// Bytes of the current file written so far. It is reset at the start of every copy and
        /// passed to OnFileCopyProgress after each chunk.
        /// </summary>
        private long bytesTransferred;
        /// <summary>
        /// Only true nests the export as ExportPath\mediaType\artist\album. Null or false puts
        /// every file directly in ExportPath.
        /// </summary>
        private bool? SupportClassify = null;

        /// <summary>
        /// Leaves SupportClassify null, so this constructor always gives a flat export.
        /// </summary>
        public iTunesFileExporter(List<Track> exportTrack, string exportPath)
        {
            ExportTrack = exportTrack;
            ExportPath = exportPath;
            SupportClassify = null;
        }
        public iTunesFileExporter(List<Track> exportTrack, string exportPath, bool? supportClassify)
        {
            ExportTrack = exportTrack;
            ExportPath = exportPath;
            SupportClassify = supportClassify;
        }
        #region AbstructProgress  interface
        /// <summary>
        /// Has no preconditions and always lets the run go on to DoProgress.
        /// </summary>
        protected override bool BeforeProgress()
        {
            return true;
        }

        /// <summary>
        /// When the track list is null or the export path is empty, nothing runs, including the
        /// completion events.
        /// </summary>
        protected override void DoProgress()
        {
            if (ExportTrack != null && !string.IsNullOrEmpty(ExportPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("exportTrack count is {0}", ExportTrack.Count()));
                Dictionary<string, string> CopyFileDic = new Dictionary<string, string>();
                // PrepareTrack sets TotalItem to the number of tracks, not the number of map
                // entries. If 10 tracks are given and 2 are skipped, the copy loop below ends at 8
                // of 10.
                PrepareTrack(ref CopyFileDic);
                CurrentItem = 0;
                if (CopyFileDic != null && CopyFileDic.Count() > 0)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("aftrer prepare,CopyFileDic is ", CopyFileDic.Count()));
                    CalculateTimer.Start();
                    string log = "";
                    // The map is keyed by source path, so each source file is copied at most once
                    // per run.
                    foreach (KeyValuePair<string, string> pair in CopyFileDic)
                    {
                        log = "";
                        // After cancellation the loop keeps going without copying, so each
                        // remaining entry is recorded as cancelled and counted as ignored.
                        if (threadBreak == false)
                        {
                            CurrentItem++;
                            log = new FileInfo(pair.Value.ToString()).Name;
                            this.OnFileProgressMessageEvent("MSG_COM_Copying_File", log);
                            this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                            bool copied = false;
                            if (System.IO.File.Exists(pair.Key.ToString()))
                            {
                                // The destination chosen in PrepareTrack is passed through
                                // GetAvailablePath again at copy time, when earlier copies may
                                // already have created files.
                                var destinationPath = ToolsHelper.Tool.CommonTools.GetAvailablePath(pair.Value);
                                copied = CopyFileFromiTunes(pair.Key.ToString(), destinationPath);
                            }
                            // A source gone since PrepareTrack, a failed copy or one cut short by a
                            // cancel is counted and recorded as failed.
                            if (copied)
                            {
                                successCount++;
                                ResultList.MediaSuccessCount += 1;
                                ResultList.RecordReult(log, CommonEnum.ResultTypeEnum.Success, "MSG_TranResult_Success");
                            }
                            else
                            {
                                faildCount++;
                                ResultList.MediaFaildCount += 1;
                                ResultList.RecordReult(log, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                            }
                        }
                        else
                        {
                            ignoreCount++;
                            log = new FileInfo(pair.Value.ToString()).Name;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(log, CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                        }
                    }
                }
                this.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed");
                // The counts are passed as strings in the order success, exist, failed, ignored.
                // exsitCount is never changed in this class.
                this.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
            }
            // Stops the speed timer, as the other jobs do when they end.
            this.EndSync();
        }
        #endregion AbstructProgress  interface

        /// <summary>
        /// Runs before any copying and fills CopyFileDic with source path to destination path. It
        /// also counts missing sources as ignored and per-track exceptions as failed, and stops
        /// early on cancellation or low disk space.
        /// </summary>
        private void PrepareTrack(ref Dictionary<string, string> CopyFileDic)
        {
            this.OnFileProgressMessageEvent("MSG_COM_Detect_Data");
            this.OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");
            string targetFilePath = "";
            TotalItem = ExportTrack.Count();
            CurrentItem = 0;
            //重新判断磁盘可用空间
            DriveInfo di = new DriveInfo(Path.GetPathRoot(ExportPath));
            long freeBytes = 0;
            // The sizes of the tracks already queued, which nothing has copied yet.
            long queuedBytes = 0;
            this.OnProgressTextBoxEvent("MSG_COM_Copying_files");
            int tmpValidFileCount = 0;
            string mediaType, artist, album, extension;
            string ExportPathWithType = "";
            foreach (Track iTrack in ExportTrack)
            {
                freeBytes = di.AvailableFreeSpace - queuedBytes;
                if (freeBytes > iTrack.Size)
                {
                    // Cancellation is checked only on the branch where space is enough. The
                    // out-of-space branch breaks out of the loop anyway.
                    if (threadBreak)
                    {
                        break;
                    }
                    else
                    {
                        CurrentItem++;
                        this.OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", iTrack.Name, CurrentItem, TotalItem);
                        this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                        try
                        {
                            if (System.IO.File.Exists(iTrack.Location))
                            {
                                string logname = iTrack.Location;
                                // The extension runs from the last dot and includes it, for
                                // example "C:\Music\song.mp3" gives ".mp3". A location without a
                                // dot makes Substring throw, and the catch below records the track
                                // as failed.
                                extension = logname.Substring(logname.LastIndexOf('.'));
                                string outTrackName = "";
                                outTrackName = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(iTrack.Name);
                                // The cleaned name is cut to 30 characters before the extension is
                                // added. A 40-character title keeps its first 30 characters plus
                                // ".mp3".
                                outTrackName = outTrackName.Length > 30 ? outTrackName.Substring(0, 30) : outTrackName;
                                outTrackName += extension;
                                if (SupportClassify == true && SupportClassify != null)
                                {
                                    mediaType = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(iTrack.MediaType.ToString());
                                    mediaType = mediaType.Length > 30 ? mediaType.Substring(0, 30) : mediaType;

                                    artist = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(iTrack.Artist);
                                    artist = artist.Length > 30 ? artist.Substring(0, 30) : artist;

                                    album = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(iTrack.Album);
                                    album = album.Length > 30 ? album.Substring(0, 30) : album;

                                    // The defaults are applied after cleaning and cutting, so a
                                    // value that ends up empty also gets the placeholder folder
                                    // name.
                                    if (string.IsNullOrEmpty(mediaType))
                                    {
                                        mediaType = "Unknowm MediaType";
                                    }
                                    if (string.IsNullOrEmpty(artist))
                                    {
                                        artist = "Unknown Artist";
                                    }
                                    if (string.IsNullOrEmpty(album))
                                    {
                                        album = "Unknown Album";
                                    }

                                    // Path.Combine throws on invalid path characters, so the try
                                    // blocks swap in the placeholder folder name for just that
                                    // level.
                                    ExportPathWithType = Path.Combine(ExportPath, mediaType);
                                    try
                                    {
                                        ExportPathWithType = Path.Combine(ExportPathWithType, artist);
                                    }
                                    catch
                                    {
                                        ExportPathWithType = Path.Combine(ExportPathWithType, "Unknown Artist");
                                    }
                                    try
                                    {
                                        ExportPathWithType = Path.Combine(ExportPathWithType, album);
                                    }
                                    catch
                                    {
                                        ExportPathWithType = Path.Combine(ExportPathWithType, "Unknown Album");
                                    }
                                }
                                else
                                {
                                    ExportPathWithType = ExportPath;
                                }
                                //文件夹不存在先创建
                                if (!Directory.Exists(ExportPathWithType))
                                {
                                    Directory.CreateDirectory(ExportPathWithType);
                                }
                                targetFilePath = ToolsHelper.Tool.CommonTools.GetAvailablePath(Path.Combine(ExportPathWithType, outTrackName));
                                // Add throws on a duplicate source location. The catch below then
                                // records that track as failed.
                                CopyFileDic.Add(iTrack.Location, targetFilePath);
                                tmpValidFileCount++;
                                queuedBytes += iTrack.Size;
                            }
                            else
                            {
                                // A track whose file is not on disk is recorded with result type
                                // Ignore and is left out of the map.
                                ignoreCount++;
                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(iTrack.Name, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Not_Existed");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception while preparing one track is logged and counted as
                            // failed, with result type Ignore, and the loop moves on to the next
                            // track.
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            faildCount++;
                            ResultList.MediaFaildCount += 1;
                            ResultList.RecordReult(iTrack.Name, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Unknown_Erorr");

                            continue;
                        }
                    }
                }
                else
                {
                    // CurrentItem has not yet been increased for this track, so it is counted
                    // among the unstarted ones. With 10 tracks and space running out at the 4th,
                    // CurrentItem is 3 and 7 are added to faildCount.
                    this.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", CommonEnum.ErrorLevelEnum.Error, di.Name);

                    //如果总共4000个文件，到1000个时就空间不足了，那么还有3000个文件并没有真正开始处理
                    faildCount += TotalItem - CurrentItem;
                    ResultList.MediaFaildCount += TotalItem - CurrentItem; // the files of this step, not the running total
                    ResultList.RecordReult(iTrack.Name, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", di.Name);
                    break;
                }
            }

            // The total transfer size is the sum of the source file lengths of the mapped entries
            // only.
            transTotalSize = CopyFileDic.Select(i => new FileInfo(i.Key).Length).Sum();
            GC.Collect();
        }


        /// <summary>
        /// Streams one file in FileCopyBufferSize chunks. It reports progress once with count 0
        /// before the first read, after every write, and once more at end of file. Cancelling exits
        /// the loop and leaves the destination holding the bytes written so far.
        /// </summary>
        private bool CopyFileFromiTunes(string source, string destination)
        {
            // Exceptions from opening, creating, reading or writing are caught and discarded; the
            // result tells DoProgress whether the whole file was copied.
            bool copied = false;
            try
            {
                bytesTransferred = 0L;
                using (FileStream fileStream = File.OpenRead(source))
                {

                    using (FileStream destinationStream = File.Create(destination))
                    {
                        byte[] buffer = new byte[FileCopyBufferSize];
                        OnFileCopyProgress(fileStream.Length, bytesTransferred, 0);
                        while (!threadBreak)
                        {
                            int count = fileStream.Read(buffer, 0, buffer.Length);
                            if (count <= 0)
                            {
                                OnFileCopyProgress(fileStream.Length, bytesTransferred, count);
                                copied = true;
                                break;
                            }
                                destinationStream.Write(buffer, 0, count);
                                bytesTransferred += count;
                                OnFileCopyProgress(fileStream.Length, bytesTransferred, count);
                        }
                        destinationStream.Dispose();
                        destinationStream.Close();
                        fileStream.Dispose();
                        fileStream.Close();
                    }
                }
            }
            catch
            {
            }
            GC.Collect();
            return copied;
        }
    }
}
