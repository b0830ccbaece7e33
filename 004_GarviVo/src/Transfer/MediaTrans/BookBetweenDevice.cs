/*
 * Copies books from a source device (spod) to a target device (pod) in three phases run by
 * DoProgress. First the target's book list is parsed into a dictionary. Then PrepareTrack creates
 * a database track on the target for each source item and appends a matching entry to that
 * dictionary's "Books" list. Only after both the database and the list are saved are the files
 * copied: EPUB books as folders walked recursively through the source's IPhone provider, PDF books
 * as single files. The shared threadBreak flag is checked before each phase and each item, so
 * every requested item ends up counted in ResultList or in the final totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using IPhoneConnector;

using GarviVo.Exceptions;
using GarviVo.IPodDevice;
using GarviVo.Parsers.iTunesDB;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Transfer.Util;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// pod, spod, TransData, threadBreak, transTotalSize and the success, exist, failed and ignore
    /// counters are inherited members shared by every method here; PrepareTrack, CreateTrack and
    /// DoProgress all update the same counters that the completion event reports.
    /// </summary>
    public class BookBetweenDevice : BetweenDevices
    {
        #region 构造函数
        /// <summary>
        /// 设备之间传输书籍文件构造函数
        /// 参数：源设备序列号，目标设备序列号,传输源Node，传输目标Node
        /// </summary>
        /// <param name="sidentify"></param>
        /// <param name="didentify"></param>
        /// <param name="copyData"></param>
        public BookBetweenDevice(string sidentify, string didentify, List<Track> copyData, GarviVo.CommonEnum.Nodes selectedNodes)
            : base(sidentify, didentify, copyData, selectedNodes)
        {

        }
        #endregion
        
        /// <summary>
        /// The order is required: the list is parsed before tracks are prepared because preparation
        /// adds entries to it, and database and list are saved before any file is copied, so a save
        /// failure cancels the whole copy phase.
        /// </summary>
        protected override void DoProgress()
        {
            // Holds the title of the item currently being handled, so the catch block in the copy
            // loop can name the file that failed.
            string fileName = "";
            if (!threadBreak)
            {
                // TotalItem counts every requested item, including ones later skipped, so the "not
                // transferred" figure at the end is derived from it.
                TotalItem = TransData.Count;
                Dictionary<string, object> globalBookPlistDic = null;
                iBookPlistParse iBookParse = new iBookPlistParse();

                #region 解析iBooksData.plist,并在后续操作完成后写入iBooksData.plist文件

                if (!threadBreak)
                {
                    try
                    {
                        // Only an XmlException is caught here; it shows a message and leaves the
                        // dictionary null, which is then replaced below.
                        globalBookPlistDic = iBookParse.ParsePlist(pod);
                    }
                    catch (XmlException)
                    {
                        OnFileProgressMessageEvent("MSG_iBook_Cannot_Read_Plist");
                    }
                    // A failed or empty parse yields a fresh dictionary with an empty "Books"
                    // list; AddiBookInfoToPlist and AddPdfiBookInfoToPlist index "Books" directly,
                    // so the key must exist or they throw KeyNotFoundException.
                    if (globalBookPlistDic == null)
                    {
                        globalBookPlistDic = new Dictionary<string, object>();
                        List<object> book = new List<object>();
                        globalBookPlistDic.Add("Books", book);
                    }
                }

                #endregion

                // Filled by PrepareTrack with the tracks created or found on the target; these,
                // not TransData, drive the copy loop.
                List<Track> baseTrack = new List<Track>();
                if (!threadBreak)
                {
                    //准备书籍信息
                    baseTrack = PrepareTrack(ref globalBookPlistDic);

                    //保存iPod的DataBase
                    try
                    {
                        // The media database is saved before the book list. If either save throws,
                        // successCount is reset, every prepared track is marked failed and
                        // threadBreak is set, so the copy loop below does not run.
                        pod.SaveChanges();
                        iBookParse.SaveiBookPlist(pod, ref globalBookPlistDic);
                    }
                    catch (Exception ex)
                    {
                        OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", CommonEnum.ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                        successCount = 0;
                        foreach (var item in baseTrack)
                        {
                            fileName = item.Title;
                            ResultList.ChangeItemStatus(fileName, CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                        }
                        threadBreak = true;
                        ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                    // Starts even after a failed save, so the timer covers the copy phase whether
                    // or not it runs.
                    CalculateTimer.Start();

                    List<Track> uncopiedTracks = new List<Track>();
                    if (!threadBreak)
                    {
                        //处理书籍文件
                        pod.FileSystem.FileCopyProgress += OnFileCopyProgress;
                        // Announces the copy phase once; per-file progress comes from
                        // OnFileCopyProgress, attached just above.
                        OnProgressTextBoxEvent("MSG_COM_Copying_files");
                        int TotalCount = baseTrack.Count();
                        for (int i = 0; i < TotalCount; i++)
                        {
                            Track trackItem = baseTrack[i];
                            if (!threadBreak)
                            {
                                #region 数据传输

                                //设置当前文件索引
                                CurrentItem = i + 1;
                                fileName = trackItem.Title;
                                OnFileProgressMessageEvent("MSG_COM_Copying_File", fileName);
                                // CurrentItem is 1-based so the display reads, for example, "3 /
                                // 5" for index 2 of five tracks.
                                OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem.ToString(), TotalItem.ToString());

                                try
                                {
                                    // A false result means the source provider was unavailable, so
                                    // the item counts as ignored, not failed.
                                    if (CopyiBookFileDeviceBetween(trackItem))
                                    {
                                        // Records whether the destination path exists on the
                                        // target after the copy; success is counted in both cases.
                                        if (pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, trackItem.FilePath)))
                                        {
                                            trackItem.FileIsExist = true;
                                        }
                                        else
                                        {
                                            trackItem.FileIsExist = false;
                                        }
                                        successCount++;
                                        ResultList.MediaSuccessCount++;
                                        ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Success, "MSG_TranResult_Success");
                                    }
                                    else
                                    {
                                        ignoreCount++;
                                        fileName = trackItem.Title;
                                        ResultList.MediaIgnoreCount++;
                                        ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Removes the part of the current file not yet copied from the
                                    // expected total, so overall progress is not left waiting for
                                    // bytes that will never arrive. Example: 10 MB file, 4 MB
                                    // copied, total reduced by 6 MB. The item is counted and
                                    // recorded as failed.
                                    transTotalSize -= currentFileSize - currentFileCopidSize;
                                    ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                                    OnProgressPopupEvent("MSG_COM_Transfer_Failed", CommonEnum.ErrorLevelEnum.Remind, fileName);
                                    faildCount++;
                                    ResultList.MediaFaildCount++;
                                    ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                                }
                                #endregion
                            }
                            else
                            {
                                // Cancellation during the loop marks every remaining track as
                                // ignored, one per iteration, and takes it out again below.
                                ignoreCount++;
                                fileName = trackItem.Title;
                                ResultList.MediaIgnoreCount++;
                                ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                uncopiedTracks.Add(trackItem);
                            }
                        }
                        // Detaching the handler stops later copies on the same target from
                        // reporting into this transfer's progress.
                        pod.FileSystem.FileCopyProgress -= OnFileCopyProgress;
                    }
                    else
                    {
                        foreach (var item in baseTrack)
                        {
                            ignoreCount++;
                            fileName = item.Title;
                            ResultList.MediaIgnoreCount++;
                            ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                            uncopiedTracks.Add(item);
                        }
                    }
                    // Both were saved before the copy, even after a cancel while analysing.
                    RemoveUncopiedBooks(uncopiedTracks);

                    // Unregistered copies record successCount against the target's serial number
                    // as imports and the source's serial as exports, which feeds the transfer
                    // limit checked in CreateTrack.
                    if (!software.IsRegister)
                    {
                        ToolsHelper.RegisterInfo.DeviceRegInfo deviceReg = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                        deviceReg.WriteIniImportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                        deviceReg.WriteIniExportNumByKey(spod.DeviceInfo.SerialNumber, successCount);
                    }
                }
                else
                {
                    // Cancelled before preparation: every requested item is recorded as ignored.
                    foreach (var item in TransData)
                    {
                        ignoreCount++;
                        fileName = item.Title;
                        ResultList.MediaIgnoreCount++;
                        ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                    }
                }
            }
            else
            {
                // Cancelled before anything started: all requested items are recorded as ignored.
                foreach (var item in TransData)
                {
                    ignoreCount++;
                    fileName = item.Title;
                    ResultList.MediaIgnoreCount++;
                    ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                }
            }

            // Skipped for types whose name ends in "AirSyncImporter"; otherwise SyncCancelled is
            // detached from each device that is not AirSync, before EndSync, so a cancel prompt
            // cannot fire after the transfer ends.
            if (!this.GetType().ToString().EndsWith("AirSyncImporter"))
            {
                //最后判断断开Airsync设备的询问框事件，以便在取消所有操作后断开
                if (!pod.DeviceInfo.IsAirSync)
                {
                    pod.FileSystem.SyncCancelled -= OnSyncCancelled;
                }
                if (!spod.DeviceInfo.IsAirSync)
                {
                    spod.FileSystem.SyncCancelled -= OnSyncCancelled;
                }
            }

            // Final counts are reported after EndSync. The fourth figure is TotalItem minus
            // success, existing and ignored; for example 5 − 2 − 1 − 1 = 1.
            EndSync();

            //进度条窗体显示完成界面时，传输结果数据
            OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), (TotalItem - successCount - exsitCount - ignoreCount).ToString(), ignoreCount.ToString());

        }

        #region 传输iBook:将原路径下的文件递归copy至目的路径下
        /// <summary>
        /// 复制iBook类型的文件
        /// </summary>
        /// <param name="iBookTrack"></param>
        /// <returns></returns>
        private bool CopyiBookFileDeviceBetween(Track iBookTrack)
        {
            // The provider is cast directly to IPhone, so only a null provider makes this method
            // return false.
            object itemHandler = spod.FileSystem.GetProvider();
            IPhone iPhoneHandle = itemHandler != null ? (IPhone)itemHandler : null;
            if (iPhoneHandle != null)
            {
                // PDFs are single files and EPUB books are folders; any other media type copies
                // nothing yet still returns true.
                if (iBookTrack.MediaType == MediaType.PDFBooks)
                {
                    pod.FileSystem.CopyFileDeviceBetween(iBookTrack.SrcFilePath, iBookTrack.FilePath, spod.DriveLetter, pod.DriveLetter, iPhoneHandle);
                }
                else if (iBookTrack.MediaType == MediaType.Books)
                {
                    //递归复制iBook文件
                    RecursiveCopyiBookFile(iBookTrack.SrcFilePath, iBookTrack.FilePath,iPhoneHandle);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 递归复制iBook
        /// </summary>
        /// <param name="SrcFilePath">原路径</param>
        /// <param name="DesFilePath">目的路径</param>
        /// <param name="iPhoneHandle"></param>
        private void RecursiveCopyiBookFile(string SrcFilePath, string DesFilePath,IPhone iPhoneHandle)
        {
            //判断原目录是否存在
            if (spod.FileSystem.DirectoryExists(SrcFilePath)) 
            {
                // The destination folder is created at each level before its files are copied into
                // it.
                if (!pod.FileSystem.DirectoryExists(DesFilePath)) 
                { 
                    //如果目标目录不存在创建
                    pod.FileSystem.CreateDirectory(DesFilePath); 
                }

                //取得目录下所有一级目录或文件，若是文件则copy
                List<IPhoneFileInfo> directoryItemList = iPhoneHandle.GetItemsInDirectory(SrcFilePath);
                // Files at this level are copied first, then each subfolder is handled by a
                // recursive call, giving a depth-first copy. A missing source folder copies
                // nothing and raises no error.
                List<IPhoneFileInfo> fileItemList = directoryItemList.FindAll(f => f.Type != FileType.Directory);
                foreach (IPhoneFileInfo fileTrack in fileItemList)
                {
                    // Reports each file inside the book folder by name, so the progress window
                    // shows the inner file rather than the book title.
                    OnFileProgressMessageEvent("MSG_iBook_Copy", fileTrack.Name);
                    string srcFilePath = Path.Combine(SrcFilePath, fileTrack.Name);
                    string desFilePath = Path.Combine(DesFilePath, fileTrack.Name);
                    pod.FileSystem.CopyFileDeviceBetween(srcFilePath, desFilePath, spod.DriveLetter, pod.DriveLetter, iPhoneHandle);
                }

                //取得目录下所有目录文件 递归调用当前方法传播下一级内容
                List<IPhoneFileInfo> dirctoryItems = directoryItemList.FindAll(f => f.Type == FileType.Directory);
                // Each subfolder's source and destination paths are built from the same entry
                // name, so the target tree mirrors the source tree.
                foreach (IPhoneFileInfo dirTrack in dirctoryItems)
                {
                    string srcFilePath = Path.Combine(SrcFilePath, dirTrack.Name);
                    string desFilePath = Path.Combine(DesFilePath, dirTrack.Name);
                    RecursiveCopyiBookFile(srcFilePath, desFilePath, iPhoneHandle);
                }
            }
        }
        #endregion

        #region 准备书籍信息

        /// <summary>
        /// 准备书籍信息
        /// </summary>
        /// <returns></returns>
        protected List<Track> PrepareTrack(ref Dictionary<string, object> GlobaliBookPlistDic)
        {
            //总书籍数
            int TotalCount = 0;
            //分析成功的书籍数
            int SuccessAnalyCount = 0;
            //分析完成的书籍集合
            List<Track> CompletedTrackList = new List<Track>();

            //发送开始分析的消息，并对进度条窗体显示进行初始化
            OnFileProgressMessageEvent("MSG_COM_Detect_Data");
            // Switches the progress window into its analysis stage before any item is examined.
            OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");
            // TotalCount is passed by reference to CreateTrack and bounds the loop that records
            // remaining items after a stop.
            TotalCount = TransData.Count();
            
            //遍历传输集合
            for (int i = 0; i < TotalCount; i++)
            {
                // Stays null when no track could be created; such items get no book list entry.
                Track replaceTrack = null;
                Track item = TransData[i];
                string fileName = "";
                if (!threadBreak)
                {
                    // The size is measured on the source and later added to the transfer total by
                    // CreateTrack through CalculateFileSize.
                    item.FileSize.ReviseSize = GetBookTotalSize(item.FilePath);
                    OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", item.Title);
                    //进度条窗体显示当前文件数量
                    OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", (i + 1).ToString(), TotalCount.ToString());

                    //创建副本，准备copy
                    bool IsOutofSpace;
                    // An item whose path is missing on the source is skipped without a ResultList
                    // record, so it ends up in the "not transferred" count.
                    if (spod.FileSystem.FileExists(Path.Combine(spod.DriveLetter, item.FilePath)))
                    {
                        IsOutofSpace = false;
                        Track track = null;
                        // A false result stops preparation. Every item from the current index to
                        // the end is recorded as ignored, with an out-of-space or a cancelled
                        // message depending on IsOutofSpace, and the loop breaks.
                        if (!CreateTrack(ref TotalCount, ref SuccessAnalyCount, ref CompletedTrackList, i, item, ref IsOutofSpace, out track))
                        {
                            for (int f = i; f < TotalCount; f++)
                            {
                                ignoreCount++;
                                item = TransData[f];
                                fileName = item.Title;
                                ResultList.MediaIgnoreCount++;
                                ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Ignore, IsOutofSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled");
                            }

                            break;
                        }
                        // An already-existing track returned by CreateTrack also gets a book list
                        // entry here.
                        replaceTrack = track;

                        // The entry type follows the created track's media type; other media types
                        // add nothing to the list.
                        if (replaceTrack != null)
                        {
                            if (replaceTrack.MediaType == MediaType.Books)
                            {
                                //增加Books书籍信息到plist
                                AddiBookInfoToPlist(ref GlobaliBookPlistDic, replaceTrack);
                            }
                            else if (replaceTrack.MediaType == MediaType.PDFBooks)
                            {
                                //增加PDF Books书籍信息到plist
                                AddPdfiBookInfoToPlist(ref GlobaliBookPlistDic, replaceTrack);
                            }
                        }
                    }
                }
                else
                {
                    //如果是取消操作
                    ignoreCount++;
                    fileName = item.Title;
                    ResultList.MediaIgnoreCount++;
                    // Unlike the other cancellation paths, this one records the item with a Failed
                    // status.
                    ResultList.RecordReult(fileName, CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                }
            }
            //返回操作后的书籍信息
            return CompletedTrackList;
        }
        /// <summary>
        /// 创建书籍实例
        /// </summary>
        /// <param name="TotalCount"></param>
        /// <param name="SuccessAnalyCount"></param>
        /// <param name="CompletedTrackList"></param>
        /// <param name="CurrentIndex"></param>
        /// <param name="item"></param>
        /// <param name="IsOutofSpace"></param>
        /// <param name="track"></param>
        /// <returns></returns>
        protected virtual bool CreateTrack(ref int TotalCount, ref int SuccessAnalyCount, ref List<Track> CompletedTrackList, int CurrentIndex, Track item, ref bool IsOutofSpace, out Track track)
        {
            // Returns false only to stop the whole run, either for lack of space or because a
            // transfer limit was reached; true means go on to the next item, even when this one
            // failed.
            NewTrack tempTrack;
            tempTrack = UtilTools.AnalyCreateTrack(item, ContainRatingAndPlayCount);
            // The extension follows the media type, and matches the Path written into the book
            // list entry.
            tempTrack.BookFileName = BookFileName(item);
            //计算传输文件总的文件大小
            CalculateFileSize(item.FileSize.ReviseSize);

            track = null;
            // The exception type decides the outcome: out of space stops the run, an existing
            // track is counted as existing and returned, and any other error counts as a failure
            // but lets the run continue with a null track.
            try
            {
                //新建Track数据
                track = pod.Tracks.Add(tempTrack, false, transTotalSize, spod);        
            }
            catch (OutOfDiskSpaceException ode)
            {
                // Counts this item and all later ones. Example: TotalCount 10 and CurrentIndex 6
                // add 4.
                faildCount += TotalCount - CurrentIndex;
                // Adds this shortfall, not the running total of failures.
                ResultList.MediaFaildCount += TotalCount - CurrentIndex;
                ResultList.RecordReult(item.Title, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace");
                // Takes currentFileSize back out of transTotalSize, since nothing will be copied
                // for this item.
                transTotalSize -= currentFileSize;
                OnProgressPopupEvent(ode.MessageId, CommonEnum.ErrorLevelEnum.Error, ode.MsgParas);
                IsOutofSpace = true;
                return false;
            }
            catch (TrackAlreadyExistsException tae)
            {
                // The existing track is handed back so its book list entry is still written, but
                // it is not added to CompletedTrackList and is not copied.
                exsitCount++;
                ResultList.MediaExsitCount++;
                ResultList.RecordReult(item.Title, CommonEnum.ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed");
                transTotalSize -= currentFileSize;
                OnProgressTextBoxEvent(tae.MessageId, tae.MsgParas);
                track = tae.ExistingTrack;
                return true;
            }
            catch (Exception e)
            {
                faildCount++;
                ResultList.MediaFaildCount++;
                ResultList.RecordReult(item.Title, CommonEnum.ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr");
                // Same size adjustment as the other failure paths; the method returns true with a
                // null track, so the run goes on.
                transTotalSize -= currentFileSize;
                ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                
                return true;
            }

            if (track != null)
            {
                // Only newly created tracks are returned for copying.
                CompletedTrackList.Add(track);
                OnTrackCreateCompletedEvent(track);

                SuccessAnalyCount++;

                // Records the media type of each created track in _rebindSet.
                _rebindSet.Add(track.MediaType);

                // The limit is checked after each created track, and the track that reaches the
                // limit is still kept and copied. For unregistered copies, with ImportNum 20 and
                // MaxRefNum 17, the third created track stops the run, since 3 + 17 ≥ 20.
                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.PodLite)
                {
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        OnProductLimitUpdateEvent();
                        // IsOutofSpace is cleared so the remaining items are recorded as cancelled
                        // rather than as out of space.
                        IsOutofSpace = false;
                        return false;
                    }
                }
                else if (!software.IsRegister && SuccessAnalyCount + MaxRefNum >= software.ImportNum)
                {
                    if (DeviceImportNum < SourceDeviceExportNum)
                    {
                        OnProductLimitShowAEvent();
                    }
                    else
                    {
                        OnProductLimitShowAEvent();
                    }

                    // Same as above: the remaining items get the cancelled message.
                    IsOutofSpace = false;
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// 获得书籍文件夹的大小
        /// </summary>
        /// <param name="BookPath"></param>
        /// <returns></returns>
        private uint GetBookTotalSize(string BookPath)
        {
            // Returns 0 when the path is empty, missing on the source, or no provider is
            // available.
            uint BookSize = 0;
            if (!string.IsNullOrEmpty(BookPath))
            {
                if (spod.FileSystem.FileExists(BookPath))
                {
                    object itemHandler = spod.FileSystem.GetProvider();
                    IPhone iPhoneHandle = itemHandler != null ? (IPhone)itemHandler : null;
                    if (iPhoneHandle != null)
                    {
                        if (spod.FileSystem.DirectoryExists(BookPath))
                        {
                            RecursionGetBookSize(BookPath, iPhoneHandle, ref BookSize);
                        }
                        else
                        {
                            // A PDF path is a single file, so its size comes straight from the
                            // file information.
                            BookSize = (uint)iPhoneHandle.GetFileInfo(BookPath).Size;
                        }
                    }
                }
            }
            return BookSize;
        }
        /// <summary>
        /// 递归得到书籍文件夹的大小
        /// </summary>
        /// <param name="FolderPath"></param>
        /// <param name="iPhoneHandle"></param>
        /// <param name="BookSize"></param>
        private void RecursionGetBookSize(string FolderPath, IPhone iPhoneHandle, ref uint BookSize)
        { 
            //取得目录下所有一级目录或文件，若是文件则total size
            List<IPhoneFileInfo> directoryItemList = iPhoneHandle.GetItemsInDirectory(FolderPath);
            // Adds the sizes of the file entries and of the folder entries at this level, then
            // recurses into each folder using its own Path. Example: files of 100 and 200 bytes
            // plus a subfolder holding 50 bytes add 350, plus whatever sizes the folder entries
            // report.
            if (directoryItemList != null)
            {
                List<IPhoneFileInfo> dirctoryItems = directoryItemList.FindAll(f => f.Type == FileType.Directory);
                List<IPhoneFileInfo> fileItemList = directoryItemList.FindAll(f => f.Type != FileType.Directory);

                if (fileItemList != null)
                {
                    BookSize += (uint)fileItemList.ToList().Sum(f => f.Size); 
                }
                if (dirctoryItems != null)
                {
                    BookSize += (uint)dirctoryItems.ToList().Sum(f => f.Size);
                    //递归调用当前方法传播下一级内容
                    if (dirctoryItems.Count > 0)
                    {
                        foreach (IPhoneFileInfo directorys in dirctoryItems)
                        {
                            RecursionGetBookSize(directorys.Path, iPhoneHandle, ref BookSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 向ChapterData_iBooks.plist中添加电子书信息
        /// </summary>
        /// <param name="GlobaliBookPlistDic"></param>
        /// <param name="trackItem"></param>
        private void AddiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, Track trackItem)
        {
            // Relies on "Books" holding a List<object>, which DoProgress guarantees for a new
            // dictionary.
            object posOfBooks = GlobaliBookPlistDic["Books"];
            List<object> bookGroup = (List<object>)posOfBooks;

            Dictionary<string, object> newTrackItemInfo = new Dictionary<string, object>();

            newTrackItemInfo.Add("Name", trackItem.Title);
            newTrackItemInfo.Add("Artist", trackItem.Artist);
            // Album repeats the title, and Path is title plus ".epub", matching BookFileName set
            // in CreateTrack.
            newTrackItemInfo.Add("Album", trackItem.Title);
            newTrackItemInfo.Add("Genre", trackItem.Genre);
            newTrackItemInfo.Add("Has Artwork", true);
            newTrackItemInfo.Add("Kind", "ebook");
            newTrackItemInfo.Add("Path", BookFileName(trackItem));

            // The database id is written as uppercase hex; for example, 255 becomes "FF".
            newTrackItemInfo.Add("Persistent ID", trackItem.DBId.ToString("X"));

            bookGroup.Add(newTrackItemInfo);
        }
        /// <summary>
        /// 向ChapterData_iBooks.plist中添加PDF文档信息
        /// </summary>
        /// <param name="GlobaliBookPlistDic"></param>
        /// <param name="trackItem"></param>
        private static void AddPdfiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, Track trackItem)
        {
            // Static because it uses only its arguments; it needs the same "Books" list as the
            // EPUB version.
            object posOfBooks = GlobaliBookPlistDic["Books"];
            List<object> bookGroup = (List<object>)posOfBooks;

            Dictionary<string, object> newTrackItemInfo = new Dictionary<string, object>();

            // Persistent ID uses the same hex format as EPUB entries, so entries of both kinds
            // refer to their tracks the same way.
            newTrackItemInfo.Add("Name", trackItem.Title);
            newTrackItemInfo.Add("Persistent ID", trackItem.DBId.ToString("X"));
            newTrackItemInfo.Add("Has Artwork", false);
            newTrackItemInfo.Add("Kind", "unknown");
            newTrackItemInfo.Add("Is Protected", false);
            newTrackItemInfo.Add("Path", BookFileName(trackItem));
            newTrackItemInfo.Add("Extension", "pdf");
            newTrackItemInfo.Add("MIME Type", "application/pdf");

            bookGroup.Add(newTrackItemInfo);
        }

        /// <summary>
        /// The book's file name on the target: its title with the extension of its media type, which a
        /// PDF's title (its original file name, "Manual.pdf") already has.
        /// </summary>
        private static string BookFileName(Track trackItem)
        {
            string extension = trackItem.MediaType == MediaType.Books ? ".epub" : ".pdf";
            return trackItem.Title.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? trackItem.Title : trackItem.Title + extension;
        }
        #endregion
        /// <summary>
        /// Adds no cleanup of its own and defers to the base class.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }

    }
}
