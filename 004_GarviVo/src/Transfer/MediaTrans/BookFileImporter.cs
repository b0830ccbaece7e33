/*
 * Imports a list of EPUB and PDF paths onto the device in three phases: BeforeProgress checks the
 * device and subscribes to its copy events, PrepareTrack creates a database track and a book-list
 * plist entry for each book, and ImportiBookToDevice copies the files. EPUBs are unzipped into the
 * session temp folder first, so their metadata plist can supply title, artist and genre. PDFs get
 * a random unused file name instead. The counters, transTotalSize, CurrentItem and ResultList are
 * shared by all methods, and threadBreak is checked before each item so a cancel records the
 * remaining books as cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarviVo.Transfer.Util;
using GarviVo.Transfer.Entity;
using GarviVo.Parsers.iTunesDB;
using System.Xml;
using GarviVo.CommonEnum;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using GarviVo.CPod;
using GarviVo.Exceptions;
using GarviVo.IPodDevice.FileSystems;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
namespace GarviVo.Transfer.MediaTrans
{
    public class BookFileImporter : AbstractProgress
    {
        /// <summary>
        /// Mixed EPUB and PDF source paths from the caller; DoProgress splits them by extension
        /// substring.
        /// </summary>
        private string[] BooksArray;
        /// <summary>
        /// Resolves the target device from its key. BeforeProgress refuses to run when this lookup
        /// leaves pod null.
        /// </summary>
        public BookFileImporter(string identify, string[] bookArray)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = TransTypeEnum.Import;
            this.BooksArray = bookArray;
        }

        /// <summary>
        /// Returns false, so the import does not start, when there is no device, when its database
        /// is flagged damaged, or when CheckShareImporterInfo fails. Only on success does it start
        /// the sync session and hook the copy-progress and cancel events; DoProgress unhooks them
        /// and calls EndSync at its end.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (this.pod != null)
            {
                if (this.pod.MediaDamage)
                {
                    // The device name fills the message parameter so the user knows which player
                    // is affected.
                    this.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, this.pod.DeviceInfo.DeviceName);
                    return false;
                }
                else
                {
                    if (this.CheckShareImporterInfo())
                    {
                        // The sync session is opened before the handlers are attached, so progress
                        // events only arrive inside an active session.
                        this.pod.StartSync();
                        this.pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(this.OnFileCopyProgress);
                        this.pod.FileSystem.SyncCancelled += new EventHandler(this.OnSyncCancelled);
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the whole import unless cancelled before it starts. It loads or creates the device
        /// book plist, prepares tracks, saves the database and the plist, then copies files.
        /// Finally it stores the import count for unregistered copies and raises the result
        /// summary.
        /// </summary>
        protected override void DoProgress()
        {
            if (!base.threadBreak)
            {
                List<string> EpubList = null;
                List<string> PdfList = null;
                string books = "";
                // The total counts every input path, including unsupported ones, so progress
                // totals cover all selected files.
                this.TotalItem = this.BooksArray.Length;
                if ((this.BooksArray != null) && (this.BooksArray.Length > 0))
                {
                    // Matching is on the path's ending, in any case: "Book.EPUB" is an EPUB, and
                    // "x.epub.pdf" is a PDF only.
                    EpubList = Enumerable.Where(Enumerable.ToList<string>(this.BooksArray), p => p.EndsWith(".epub", StringComparison.OrdinalIgnoreCase)).ToList<string>();
                    PdfList = Enumerable.Where(Enumerable.ToList<string>(this.BooksArray), p => p.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)).ToList<string>();
                }
                // Any path matched by neither extension triggers one reminder. For example, 5
                // paths with 3 EPUB and 1 PDF gives 5 > 4, so the popup appears.
                if (this.TotalItem > (Enumerable.Count<string>(EpubList) + Enumerable.Count<string>(PdfList)))
                {
                    string iBooks = Nodes.Category_iBooks.ToString();
                    // Keeps only the enum name after its first underscore, e.g. "Category_iBooks"
                    // becomes "iBooks", as the category shown in the message.
                    iBooks = iBooks.Substring(iBooks.IndexOf('_') + 1);
                    this.OnProgressPopupEvent("MSG_IMP_MediaType_Supported_Media", ErrorLevelEnum.Remind, iBooks, ".epub,.pdf");
                }
                List<iBookImportDescribe> CompleteiBookPath = new List<iBookImportDescribe>();
                Dictionary<string, object> GlobaliBookPlistDic = null;
                iBookPlistParse plistOperation = new iBookPlistParse();
                if (!base.threadBreak)
                {
                    try
                    {
                        // A malformed device plist raises XmlException. That is reported as
                        // unreadable, and the code falls through to a fresh dictionary.
                        GlobaliBookPlistDic = plistOperation.ParsePlist(this.pod);
                    }
                    catch (XmlException)
                    {
                        this.OnFileProgressMessageEvent("MSG_iBook_Cannot_Read_Plist");
                    }
                    // A fresh dictionary must hold a "Books" list, because AddiBookInfoToPlist and
                    // AddPdfiBookInfoToPlist cast that entry directly and would fail without it.
                    if (GlobaliBookPlistDic == null)
                    {
                        GlobaliBookPlistDic = new Dictionary<string, object>();
                        List<object> iBookPlayList = new List<object>();
                        GlobaliBookPlistDic.Add("Books", iBookPlayList);
                    }
                }

                if (!base.threadBreak)
                {
                    // All tracks and plist entries are created before any file is copied, and
                    // everything is saved once afterwards.
                    this.PrepareTrack(ref EpubList, ref PdfList, ref CompleteiBookPath, ref GlobaliBookPlistDic);
                    try
                    {
                        // The database is saved before the plist. If either save throws, every
                        // prepared book is marked failed as cancelled, successCount is reset, and
                        // threadBreak is set so the copy phase records each one as ignored instead
                        // of copying.
                        this.pod.SaveChanges();
                        plistOperation.SaveiBookPlist(this.pod, ref GlobaliBookPlistDic);
                    }
                    catch
                    {
                        this.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, this.pod.DeviceInfo.DeviceName);
                        this.successCount = 0;
                        foreach (iBookImportDescribe obj in CompleteiBookPath)
                        {
                            // An EPUB's iBoolLocalPath is its extraction folder, named after the
                            // file without extension, so ".epub" is added back for display:
                            // "...\temp\Novel" becomes "Novel.epub".
                            switch (obj.iBookCategory)
                            {
                                case "epub":
                                    books = Path.GetFileName(obj.iBoolLocalPath);
                                    if (!books.Contains(".epub"))
                                    {
                                        books += ".epub";
                                    }
                                    break;
                                case "pdf":
                                    books = Path.GetFileName(obj.iBoolLocalPath);
                                    break;
                                default:
                                    break;
                            }
                            this.ResultList.ChangeItemStatus(books, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                        }
                        base.threadBreak = true;
                    }
                    // PrepareTrack already advanced CurrentItem, so it restarts at 0 for the copy
                    // phase's own count.
                    this.CurrentItem = 0;
                    this.CalculateTimer.Start();
                    this.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                    this.ImportiBookToDevice(ref CompleteiBookPath);
                    this.OnFileProgressMessageEvent("MSG_COM_Update_DataBase");
                }
                else
                {
                    // Cancelled after loading the plist but before preparing: every input path is
                    // counted and recorded as ignored.
                    foreach (string bookPath in this.BooksArray)
                    {
                        this.ignoreCount++;
                        books = Path.GetFileName(bookPath);
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(books, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", new object[0]);
                    }
                }
                // For copies that need registration and lack it, this run's successCount is
                // written under the device serial number.
                if (this.software.IsNeedRegister && !this.software.IsRegister)
                {
                    DeviceRegInfo instence = DeviceRegInfo.getInstence();
                    instence.WriteIniImportNumByKey(this.pod.DeviceInfo.SerialNumber, this.successCount);
                }
                this.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed");
                // The summary parameters are, in order, successes, already-existing items,
                // failures and ignored items.
                this.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { this.successCount.ToString(), this.exsitCount.ToString(), this.faildCount.ToString(), this.ignoreCount.ToString() });
            }
            else
            {
                // Cancelled before anything ran: each input file name is recorded as cancelled.
                string cancelledBook = "";
                foreach (string bookPath in this.BooksArray)
                {
                    this.ignoreCount++;
                    cancelledBook = Path.GetFileName(bookPath);
                    this.ResultList.MediaIgnoreCount++;
                    this.ResultList.RecordReult(cancelledBook, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", new object[0]);
                }
            }

            // A new delegate over the same instance method compares equal to the one added in
            // BeforeProgress, so these lines remove the earlier subscriptions.
            this.pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(this.OnFileCopyProgress);
            this.pod.FileSystem.SyncCancelled -= new EventHandler(this.OnSyncCancelled);
            base.EndSync();
        }

        /// <summary>
        /// Creates a device track and a plist entry for each book, EPUBs first, then PDFs. Each
        /// prepared book is added to CompleteiBookPath for the copy phase. Once copyFlag turns
        /// false it stays false, and later items in the current loop are recorded with the
        /// out-of-space or cancelled message.
        /// </summary>
        private void PrepareTrack(ref List<string> EpubBookList, ref List<string> PdfBookList, ref List<iBookImportDescribe> CompleteiBookPath, ref Dictionary<string, object> GlobaliBookPlistDic)
        {
            NewTrack newTrack = null;
            int preCopyCount = 0;
            bool copyFlag = true;
            string iBookName = "";
            string iBookPath = "";
            List<EpubBookInfo> pathList = null;
            Dictionary<string, object> iBookDic = null;
            // Chooses the message for skipped items: out of space after a disk-full error,
            // cancelled otherwise.
            bool isOutOfSpace = false;

            if (base.threadBreak)
            {
                copyFlag = false;
            }

            if (copyFlag)
            {
                if ((EpubBookList != null) && (Enumerable.Count<string>(EpubBookList) > 0))
                {
                    // Only books that exist and unzip successfully come back. Others are dropped
                    // here without any result entry.
                    this.ExtractingFile(EpubBookList, out pathList);
                }
            }

            if ((pathList != null) && (Enumerable.Count(pathList) > 0))
            {
                foreach (EpubBookInfo epub_info in pathList)
                {
                    if (base.threadBreak)
                    {
                        copyFlag = false;
                    }
                    if (copyFlag)
                    {
                        this.CurrentItem++;
                        this.OnFileProgressMessageEvent("MSG_iBook_Current_Progress", this.CurrentItem.ToString());
                        this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", this.TotalItem.ToString(), epub_info.BooksName);
                        // A book whose folder vanished, or whose plist yields no path or an empty
                        // dictionary, is skipped without a result entry.
                        if (Directory.Exists(epub_info.ExtractFolderPath))
                        {
                            iBookDic = this.GetiBookPlist(epub_info.ExtractFolderPath, out iBookName, out iBookPath, ".epub");
                            if (!string.IsNullOrEmpty(iBookPath) && (iBookDic != null) && (Enumerable.Count(iBookDic) > 0))
                            {
                                // The track's FilePath is the original .epub file, while the copy
                                // phase uses the extracted folder.
                                newTrack = this.CreateTrack(iBookDic, epub_info.EpubLocalPath, iBookName);

                                // Each catch below subtracts currentFileSize from transTotalSize
                                // so the running total no longer includes a book that will not be
                                // copied.
                                this.CalculateFileSize(epub_info.ExtractFolderPath);

                                Track track = null;
                                try
                                {
                                    // The running byte total is passed with each add. The three
                                    // catches separate disk full, duplicate and any other failure.
                                    track = this.pod.Tracks.Add(newTrack, false, this.transTotalSize);

                                    if (track != null)
                                    {
                                        this.OnTrackCreateCompletedEvent(track);
                                    }
                                }
                                catch (OutOfDiskSpaceException diskException)
                                {
                                    // Disk full counts the current item and all later ones as
                                    // failed: with TotalItem 10 and CurrentItem 4, faildCount
                                    // grows by 6. The break leaves the rest of the EPUB loop, and
                                    // with isOutOfSpace set, every PDF after it is recorded with
                                    // the out-of-space message.
                                    faildCount = faildCount + (TotalItem - CurrentItem);
                                    // Adds this shortfall, not the running total of failures.
                                    ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                    this.ResultList.RecordReult(epub_info.BooksName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace", new object[0]);
                                    transTotalSize = transTotalSize - currentFileSize;
                                    this.OnProgressPopupEvent(diskException.MessageId, ErrorLevelEnum.Error, diskException.MsgParas);
                                    copyFlag = false;
                                    isOutOfSpace = true;
                                    break;
                                }
                                catch (TrackAlreadyExistsException existePrex)
                                {
                                    // An existing track is counted as existing and skipped; the
                                    // loop goes on with the next book.
                                    exsitCount++;
                                    this.ResultList.MediaExsitCount++;
                                    this.ResultList.RecordReult(epub_info.BooksName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed", new object[0]);
                                    transTotalSize = transTotalSize - currentFileSize;
                                    this.OnProgressTextBoxEvent(existePrex.MessageId, existePrex.MsgParas);
                                    continue;
                                }
                                catch (Exception excep)
                                {
                                    // Any other error marks only this book failed and writes its
                                    // stack trace and message to the log.
                                    faildCount++;
                                    this.ResultList.MediaFaildCount++;
                                    this.ResultList.RecordReult(epub_info.BooksName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", new object[0]);
                                    transTotalSize = transTotalSize - currentFileSize;
                                    string erroMessage = string.Format("StackTrace:{0}---Message:{1}", excep.StackTrace, excep.Message);
                                    LogMessager.Write(erroMessage, LogMessager.LogMessageType.Exception);
                                    continue;
                                }

                                // track.Id lets the copy phase report the file as present.
                                // track.DBId below becomes the plist's persistent ID, linking the
                                // two records.
                                CompleteiBookPath.Add(new iBookImportDescribe() { iBookFilePath = iBookPath, iBoolLocalPath = epub_info.ExtractFolderPath, iBookFileName = iBookName, iBookCategory = "epub", TrackId = track.Id });
                                this.AddiBookInfoToPlist(ref GlobaliBookPlistDic, iBookDic, track.DBId, iBookName);
                                preCopyCount++;
                                // Media types of all added tracks are collected for the rebind
                                // call at the end.
                                this._rebindSet.Add(track.MediaType);

                                // On the free version, a true check after any successful book
                                // stops further preparation. An unregistered copy stops once
                                // preCopyCount + DeviceImportNum reaches ImportNum: with ImportNum
                                // 20 and DeviceImportNum 18, the second book gives 20 >= 20 and
                                // stops. No break here, so remaining EPUBs are recorded as
                                // cancelled.
                                if (this.software.ProgramBaseInfo.AppType == ProgramType.FREE_Version)
                                {
                                    if (this.software.CheckSoftwareIsNotSupportiTunes())
                                    {
                                        this.OnProductLimitUpdateEvent();
                                        isOutOfSpace = false;
                                        copyFlag = false;
                                    }
                                }
                                else if (!this.software.IsRegister && ((preCopyCount + this.DeviceImportNum) >= this.software.ImportNum))
                                {
                                    this.OnProductLimitShowAEvent();
                                    isOutOfSpace = false;
                                    copyFlag = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Skipped EPUBs are recorded under their original file name.
                        this.ignoreCount++;
                        string sBookName = Path.GetFileName(epub_info.EpubLocalPath);
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(sBookName, ResultTypeEnum.Failed, isOutOfSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled", new object[0]);
                    }
                }
            }
            // PDFs go through the same stages without extraction. copyFlag carries over from the
            // EPUB loop, so a stop there also skips every PDF.
            if ((PdfBookList != null) && (Enumerable.Count(PdfBookList) > 0))
            {
                foreach (string filePath in PdfBookList)
                {
                    if (base.threadBreak)
                    {
                        copyFlag = false;
                    }
                    if (copyFlag)
                    {
                        // CurrentItem advances before the existence check, so a missing PDF still
                        // uses a progress slot but gets no result entry.
                        CurrentItem++;
                        string fileLocalPath = filePath;
                        if (!File.Exists(fileLocalPath))
                        {
                            continue;
                        }
                        this.OnFileProgressMessageEvent("MSG_iBook_Current_Progress", this.CurrentItem.ToString());
                        this.OnFileTotalProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", Path.GetFileName(fileLocalPath), this.CurrentItem.ToString(), this.TotalItem.ToString());
                        // The device name is random and checked for collision on the device, while
                        // the track title keeps the original file name.
                        this.GenerateiBookName(out iBookName, out iBookPath, ".pdf");
                        this.OnFileProgressMessageEvent("MSG_iBook_Prepare_Data");
                        newTrack = new NewTrack();
                        newTrack.Artist = "";
                        newTrack.AlbumArtist = "";
                        newTrack.Title = Path.GetFileName(fileLocalPath);
                        newTrack.FilePath = fileLocalPath;
                        newTrack.IsVideo = false;
                        newTrack.DBMediaType = MediaType.PDFBooks;
                        newTrack.BookFileName = iBookName;
                        this.CalculateFileSize(fileLocalPath);

                        Track track = null;
                        try
                        {
                            track = this.pod.Tracks.Add(newTrack, false, this.transTotalSize);
                            if (track != null)
                            {
                                this.OnTrackCreateCompletedEvent(track);
                            }
                        }
                        catch (OutOfDiskSpaceException diskException)
                        {
                            faildCount = faildCount + (TotalItem - CurrentItem);
                            // Adds this shortfall, not the running total of failures.
                            ResultList.MediaFaildCount += TotalItem - CurrentItem;
                            // Error and duplicate results for PDFs are recorded under the
                            // generated device name, not the original file name.
                            this.ResultList.RecordReult(iBookName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace", new object[0]);
                            transTotalSize = transTotalSize - currentFileSize;
                            this.OnProgressPopupEvent(diskException.MessageId, ErrorLevelEnum.Error, diskException.MsgParas);
                            copyFlag = false;
                            isOutOfSpace = true;
                            break;
                        }
                        catch (TrackAlreadyExistsException existePrex)
                        {
                            exsitCount++;
                            this.ResultList.MediaExsitCount++;
                            this.ResultList.RecordReult(iBookName, ResultTypeEnum.Exist, "MSG_TranResult_Skiped_Existed", new object[0]);
                            transTotalSize = transTotalSize - currentFileSize;
                            this.OnProgressTextBoxEvent(existePrex.MessageId, existePrex.MsgParas);
                            continue;
                        }
                        catch (Exception excep)
                        {
                            faildCount++;
                            this.ResultList.MediaFaildCount++;
                            this.ResultList.RecordReult(iBookName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", new object[0]);
                            transTotalSize = transTotalSize - currentFileSize;
                            string erroMessage = string.Format("StackTrace:{0}---Message:{1}", excep.StackTrace, excep.Message);
                            LogMessager.Write(erroMessage, LogMessager.LogMessageType.Exception);
                            continue;
                        }

                        // For PDFs, iBoolLocalPath is the source file itself, copied as one file
                        // in the copy phase.
                        CompleteiBookPath.Add(new iBookImportDescribe() { iBookFilePath = iBookPath, iBoolLocalPath = fileLocalPath, iBookFileName = iBookName, iBookCategory = "pdf", TrackId = track.Id });
                        // Unlike EPUBs, PDF entries get only the file name, extension and MIME
                        // type, since there is no metadata plist.
                        AddPdfiBookInfoToPlist(ref GlobaliBookPlistDic, iBookName, fileLocalPath, track);

                        // The limit checks below match the EPUB ones, but they break, so remaining
                        // PDFs get no ignore entry.
                        preCopyCount++;
                        this._rebindSet.Add(track.MediaType);

                        //limit for version freeApp
                        if (this.software.ProgramBaseInfo.AppType == ProgramType.FREE_Version)
                        {
                            if (this.software.CheckSoftwareIsNotSupportiTunes())
                            {
                                this.OnProductLimitUpdateEvent();
                                copyFlag = false;
                                isOutOfSpace = false;
                                break;
                            }
                        }
                        else if (!this.software.IsRegister && (preCopyCount + this.DeviceImportNum) >= this.software.ImportNum)
                        {
                            this.OnProductLimitShowAEvent();
                            copyFlag = false;
                            isOutOfSpace = false;
                            break;
                        }

                    }
                    else
                    {
                        this.ignoreCount++;
                        string sBookName = Path.GetFileName(filePath);
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(sBookName, ResultTypeEnum.Failed, isOutOfSpace ? "MSG_TranResult_Failed_Device_OutofSpace" : "MSG_TranResult_Cancelled", new object[0]);
                    }
                }
            }
            // Passes every media type gathered above to the rebind tool. This runs even when no
            // track was added, with an empty array.
            CPod.ReBindListValueTool.ResetReBindListValue(this.pod, this._rebindSet.ToArray<MediaType>());
        }

        /// <summary>
        /// Copies each prepared book to its device path and records success, or records
        /// cancellation once threadBreak is set. Items arrive in preparation order, EPUBs before
        /// PDFs.
        /// </summary>
        private void ImportiBookToDevice(ref List<iBookImportDescribe> CompleteiBookPath)
        {
            if ((CompleteiBookPath != null) && (Enumerable.Count<iBookImportDescribe>(CompleteiBookPath) > 0))
            {

                string bookName = "";
                List<Track> uncopiedTracks = new List<Track>();
                foreach (iBookImportDescribe file_imb in CompleteiBookPath)
                {
                    if (!base.threadBreak)
                    {
                        this.CurrentItem++;
                        this.OnFileProgressMessageEvent("MSG_iBook_Current_Progress", file_imb.iBookFileName);
                        this.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", this.CurrentItem.ToString(), this.TotalItem.ToString());
                        switch (file_imb.iBookCategory)
                        {
                            case "epub":
                                // An EPUB is stored as a folder named after the book under Books,
                                // created when absent.
                                if (!this.pod.FileSystem.FileExists(file_imb.iBookFilePath))
                                {
                                    this.pod.FileSystem.CreateDirectory(file_imb.iBookFilePath);
                                }
                                // Failures of single files inside are reported but swallowed by
                                // CopyiBookToDevices, so the book is still counted a success
                                // below.
                                this.CopyiBookToDevices(file_imb.iBoolLocalPath, file_imb.iBookFilePath);
                                base.successCount++;
                                this.OnTrackFileIsExistEvent(true, file_imb.TrackId);
                                bookName = Path.GetFileName(file_imb.iBoolLocalPath);
                                if (!bookName.Contains(".epub"))
                                {
                                    bookName += ".epub";
                                }
                                this.ResultList.MediaSuccessCount++;
                                this.ResultList.RecordReult(bookName, ResultTypeEnum.Success, "MSG_TranResult_Success", new object[0]);
                                try
                                {
                                    // Removes the temporary extraction folder. A failed delete is
                                    // ignored so it cannot turn a finished copy into an error.
                                    Directory.Delete(file_imb.iBoolLocalPath, true);
                                }
                                catch
                                {
                                }
                                GC.Collect();
                                break;
                            case "pdf":
                                bookName = "";
                                try
                                {
                                    // If the copy throws, only the uncopied part leaves the
                                    // running total: with currentFileSize 10 MB and
                                    // currentFileCopidSize 4 MB, transTotalSize drops by 6 MB. The
                                    // book is then marked failed with the cancelled message.
                                    this.pod.FileSystem.CopyFileToDevice(file_imb.iBoolLocalPath, file_imb.iBookFilePath);
                                    base.successCount++;
                                    this.OnTrackFileIsExistEvent(true, file_imb.TrackId);
                                    bookName = Path.GetFileName(file_imb.iBoolLocalPath);
                                    this.ResultList.MediaSuccessCount++;
                                    this.ResultList.RecordReult(bookName, ResultTypeEnum.Success, "MSG_TranResult_Success", new object[0]);
                                }
                                catch
                                {
                                    bookName = Path.GetFileName(file_imb.iBoolLocalPath);
                                    this.ResultList.MediaFaildCount++;
                                    this.ResultList.RecordReult(bookName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", new object[0]);
                                    transTotalSize = transTotalSize - (currentFileSize - currentFileCopidSize);
                                    this.OnProgressTextBoxEvent("MSG_COM_Transfer_Failed", new object[] { bookName });
                                    continue;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // After a cancel, every remaining book is counted as ignored under the
                        // same display names as on success.
                        this.ignoreCount++;
                        switch (file_imb.iBookCategory)
                        {
                            case "epub":
                                bookName = Path.GetFileName(file_imb.iBoolLocalPath);
                                if (!bookName.Contains(".epub"))
                                {
                                    bookName += ".epub";
                                }
                                break;
                            case "pdf":
                                bookName = Path.GetFileName(file_imb.iBoolLocalPath);
                                break;
                            default:
                                break;
                        }
                        this.ResultList.MediaIgnoreCount++;
                        this.ResultList.RecordReult(bookName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", new object[0]);
                        uncopiedTracks.Add(this.pod.Tracks.FindById(file_imb.TrackId));
                    }
                }
                // The database and the book list were saved before the copy.
                base.RemoveUncopiedBooks(uncopiedTracks);
            }
        }


        /// <summary>
        /// Copies a local folder tree to the device recursively, files of the current folder first,
        /// then each subfolder. A missing local folder copies nothing.
        /// </summary>
        private void CopyiBookToDevices(string iBookLocalPath, string DvicePath)
        {
            FileInfo[] fileInfos = null;
            DirectoryInfo[] subDirectories = null;
            if (Directory.Exists(iBookLocalPath))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(iBookLocalPath);
                fileInfos = directoryInfo.GetFiles();
                subDirectories = directoryInfo.GetDirectories();
            }
            if ((fileInfos != null) && (fileInfos.Length > 0))
            {
                foreach (FileInfo fInfo in fileInfos)
                {
                    this.OnFileProgressMessageEvent("MSG_iBook_Copy", fInfo.Name);
                    try
                    {
                        // A failed file is reported and skipped. Its uncopied size leaves the
                        // running total, and the loop goes on with the next file.
                        this.pod.FileSystem.CopyFileToDevice(fInfo.FullName, Path.Combine(DvicePath, fInfo.Name));
                    }
                    catch (Exception)
                    {
                        transTotalSize = transTotalSize - (currentFileSize - currentFileCopidSize);
                        this.OnProgressTextBoxEvent("MSG_COM_Transfer_Failed", new object[] { fInfo.Name });
                        continue;
                    }
                }
            }
            if ((subDirectories != null) && (subDirectories.Length > 0))
            {

                string subPath = "";
                foreach (DirectoryInfo dirInfo in subDirectories)
                {
                    bool folderReady = true;
                    subPath = Path.Combine(DvicePath, dirInfo.Name);
                    try
                    {
                        // Creates each device subfolder when absent. If that fails, the whole
                        // subtree under it is skipped, not just that folder.
                        if (!this.pod.FileSystem.FileExists(subPath))
                        {
                            this.pod.FileSystem.CreateDirectory(subPath);
                        }
                    }
                    catch
                    {
                        folderReady = false;
                    }
                    if (folderReady)
                    {
                        this.CopyiBookToDevices(dirInfo.FullName, subPath);
                    }
                }
            }
        }

        /// <summary>
        /// Unzips each existing EPUB into a temp folder named after the file without extension. A
        /// result of 0 from UnMakeZipFile counts as success; any other result drops the book from
        /// the list.
        /// </summary>
        private void ExtractingFile(List<string> epubList, out List<EpubBookInfo> extractPathList)
        {
            extractPathList = null;
            if ((epubList != null) && (Enumerable.Count(epubList) > 0))
            {
                extractPathList = new List<EpubBookInfo>();
                this.OnFileProgressMessageEvent("BMTIP010");
                string epubPath = "";
                string epubName = "";
                string tarPath = "";
                for (int i = 0; i < Enumerable.Count(epubList); i++)
                {
                    epubPath = epubList[i];
                    if (File.Exists(epubPath))
                    {
                        epubName = Path.GetFileNameWithoutExtension(epubPath);
                        this.OnFileProgressMessageEvent("MSG_iBook_Extracting", epubName);
                        tarPath = Path.Combine(this.pod.Session.TempFilesPath, epubName);
                        if (ZipClass.UnMakeZipFile(epubPath, tarPath, (string)null) == 0)
                        {
                            EpubBookInfo info = new EpubBookInfo();
                            info.ExtractFolderPath = tarPath;
                            info.EpubLocalPath = epubPath;
                            info.BooksName = Path.GetFileName(epubPath);
                            extractPathList.Add(info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the track for an extracted EPUB. Missing plist keys give "unknown" through
        /// GetDicValueByKey, and the title also serves as album artist.
        /// </summary>
        private NewTrack CreateTrack(Dictionary<string, object> iBookInfoDic, string sourceFilePath, string iBookName)
        {
            NewTrack track = new NewTrack();
            track.Artist = this.GetDicValueByKey(iBookInfoDic, "artistName").ToString();
            track.Genre = this.GetDicValueByKey(iBookInfoDic, "genre").ToString();
            track.AlbumArtist = this.GetDicValueByKey(iBookInfoDic, "title").ToString();
            track.Title = this.GetDicValueByKey(iBookInfoDic, "title").ToString();
            track.FilePath = sourceFilePath;
            track.IsVideo = false;
            track.DBMediaType = MediaType.Books;
            track.BookFileName = iBookName;
            return track;
        }

        private Dictionary<string, object> GetiBookPlist(string cacheFolderPath, out string iBookName, out string iBookPath, string Extension)
        {
            Dictionary<string, object> info = null;
            string filePath = Path.Combine(cacheFolderPath, "iTunesMetadata.plist");
            iBookName = "";
            iBookPath = "";
            if (File.Exists(filePath))
            {
                try
                {
                    info = (Dictionary<string, object>)global::ToolsHelper.Plist.PListReadWrite.readPlist(filePath);
                    if ((info != null) && (info.Count > 0))
                    {
                        if (info.ContainsKey("title"))
                        {
                            iBookName = info["title"] + Extension;
                            // A title containing a path separator would change the path, so the
                            // folder name is used instead. A title "A/B" gives GetFileName
                            // "B.epub", not "A/B.epub", so the result falls back to "Novel.epub".
                            if (!string.Equals(Path.GetFileName(iBookName), iBookName, StringComparison.Ordinal))
                            {
                                iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                            }
                        }
                        else
                        {
                            iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                        }
                    }
                    else
                    {
                        iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                    }
                }
                catch
                {
                    iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                    info = null;
                }
                iBookPath = Path.Combine(this.pod.FileSystem.DriveLetter, "Books");
                iBookPath = Path.Combine(iBookPath, iBookName);
            }
            else
            {
                info = new Dictionary<string, object>();
                info.Add("artistName", "");
                info.Add("genre", "");
                iBookName = Path.GetFileName(cacheFolderPath) + Extension;
                info.Add("title", iBookName);
                iBookPath = Path.Combine(this.pod.FileSystem.DriveLetter, "Books");
                iBookPath = Path.Combine(iBookPath, iBookName);
            }
            return info;
        }

        /// <summary>
        /// Appends an ebook entry to the "Books" list of the device plist. That list must already
        /// exist as a List&lt;object&gt;, as DoProgress ensures. Path holds only the device file
        /// name, not a full path.
        /// </summary>
        private void AddiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, Dictionary<string, object> iBookDic, long PerID, string BookName)
        {
            object vListOject = GlobaliBookPlistDic["Books"];
            List<object> iBooksList = (List<object>)vListOject;
            Dictionary<string, object> newBookInfoDic = new Dictionary<string, object>();
            newBookInfoDic.Add("Name", this.GetDicValueByKey(iBookDic, "title"));
            newBookInfoDic.Add("Artist", this.GetDicValueByKey(iBookDic, "artistName"));
            newBookInfoDic.Add("Album", this.GetDicValueByKey(iBookDic, "title"));
            newBookInfoDic.Add("Genre", this.GetDicValueByKey(iBookDic, "genre"));
            newBookInfoDic.Add("Has Artwork", true);
            newBookInfoDic.Add("Kind", "ebook");
            newBookInfoDic.Add("Path", BookName);
            // "X" formats the ID as uppercase hex without prefix, e.g. 255 becomes "FF".
            newBookInfoDic.Add("Persistent ID", PerID.ToString("X"));
            iBooksList.Add(newBookInfoDic);
        }

        /// <summary>
        /// Appends a PDF entry. The display name is the original file name, and Path is the
        /// generated device name.
        /// </summary>
        private static void AddPdfiBookInfoToPlist(ref Dictionary<string, object> GlobaliBookPlistDic, string iBookName, string filePath, Track track)
        {
            object vListOject = GlobaliBookPlistDic["Books"];
            List<object> iBooksList = (List<object>)vListOject;
            Dictionary<string, object> newBookInfoDic = new Dictionary<string, object>();
            newBookInfoDic.Add("Name", Path.GetFileName(filePath));
            newBookInfoDic.Add("Persistent ID", track.DBId.ToString("X"));
            newBookInfoDic.Add("Has Artwork", false);
            newBookInfoDic.Add("Kind", "unknown");
            newBookInfoDic.Add("Is Protected", false);
            newBookInfoDic.Add("Path", iBookName);
            newBookInfoDic.Add("Extension", "pdf");
            newBookInfoDic.Add("MIME Type", "application/pdf");
            iBooksList.Add(newBookInfoDic);
        }

        /// <summary>
        /// Looks up a metadata value. The three hash and ID keys are read from the nested
        /// "book-info" dictionary, and every other key falls back to the string "unknown" when
        /// absent. "package-file-hash" yields null when there is no "book-info" entry at all.
        /// </summary>
        private object GetDicValueByKey(Dictionary<string, object> iBookDic, string Key)
        {
            object tarObj = null;
            switch (Key)
            {
                case "package-file-hash":
                    if (iBookDic.ContainsKey("book-info"))
                    {
                        tarObj = this.GetBookinfoElement(iBookDic, "package-file-hash");
                    }
                    break;
                case "publisher-unique-id":
                    tarObj = this.GetBookinfoElement(iBookDic, "publisher-unique-id");
                    break;
                case "unique-id":
                    tarObj = this.GetBookinfoElement(iBookDic, "unique-id");
                    break;
                default:
                    if (iBookDic.ContainsKey(Key))
                    {
                        tarObj = iBookDic[Key];
                    }
                    else
                    {
                        tarObj = "unknown";
                    }
                    break;
            }
            return tarObj;
        }

        /// <summary>
        /// Returns null when the nested dictionary lacks the key.
        /// </summary>
        private object GetBookinfoElement(Dictionary<string, object> iBookDic, string Key)
        {
            object vOject = iBookDic["book-info"];
            object tarObj = null;
            Dictionary<string, object> tarDic = (Dictionary<string, object>)vOject;
            if (tarDic.ContainsKey(Key))
            {
                tarObj = tarDic[Key];
            }
            return tarObj;
        }
        /// <summary>
        /// Draws random names until DriveLetter\Books\&lt;name&gt; does not exist on the device,
        /// then returns that name and path through the out parameters.
        /// </summary>
        private void GenerateiBookName(out string iBookName, out string iBookPath, string Extension)
        {
            iBookName = UtilTools.GenerateRandomID() + Extension;
            iBookPath = Path.Combine(this.pod.FileSystem.DriveLetter, "Books");
            iBookPath = Path.Combine(iBookPath, iBookName);
            if (!this.pod.FileSystem.FileExists(iBookPath))
            {
                return;
            }
            else
            {
                this.GenerateiBookName(out iBookName, out iBookPath, Extension);
            }

        }

        /// <summary>
        /// Adds no cleanup of its own beyond the base class.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }

    }
}
