/*
 * Exports the chosen books from the connected device into a folder on the PC, one item at a time,
 * and records each outcome in ResultList. BeforeProgress checks the device and attaches its
 * copy-progress and cancel handlers. DoProgress walks the track list, calls ExporterBooks for each
 * item and detaches those handlers at the end. EPUB books, stored as folders on the device, are
 * copied into a hidden temporary folder by CreateDirectory and zipped into an .epub file; PDFs are
 * copied directly. The loop stops early on low disk space, cancellation or a reached trial or
 * export limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IPhoneConnector;
using GarviVo.Transfer.MediaTrans;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;
using ToolsHelper;

namespace GarviVo.Transfer.MediaTrans
{
    public class BooksExporter : AbstractProgress
    {
        /// <summary>
        /// Tracks to export, in the order they are processed; TotalItem and the byte total both
        /// come from this list.
        /// </summary>
        private List<Track> ExportTrack;


        /// <summary>
        /// Destination folder. Its drive root is used for the free-space checks, and
        /// CombineWithinFolder keeps every output name inside it.
        /// </summary>
        private string ExportPath = "";

        public BooksExporter(string identify, List<Track> exportTrack, string exportPath)
        {
            // Looks up the device by its identify key through the manager singleton; pod may end
            // up null, which BeforeProgress and DoProgress both check.
            pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            TransType = TransTypeEnum.Export;
            ExportTrack = exportTrack;
            ExportPath = exportPath;
        }

        /// <summary>
        /// Returns false, so the export never starts, when there is no device, when its media
        /// database is flagged damaged (a popup is raised), or when CheckShareExporterInfo fails.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (pod.MediaDamage)
                {
                    base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                else
                {
                    if (CheckShareExporterInfo())
                    {
                        // Sync starts and the handlers are attached only on this path; DoProgress
                        // detaches the same handlers when it finishes.
                        pod.StartSync();
                        pod.FileSystem.FileCopyProgress += new IPodDevice.FileSystems.FileCopyProgressHandler(base.OnFileCopyProgress);
                        pod.FileSystem.SyncCancelled += new EventHandler(base.OnSyncCancelled);
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        protected override void DoProgress()
        {
            if (pod != null && ExportTrack != null && !string.IsNullOrEmpty(ExportPath))
            {
                // TotalItem and CurrentItem drive the progress text and also the number of items
                // marked failed when space runs out (TotalItem - CurrentItem).
                TotalItem = ExportTrack.Count();

                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(ExportPath));
                // Total bytes to move, summed from each track's FileSize; e.g. books of 2, 5 and 1
                // MB give 8 MB.
                transTotalSize = (long)ExportTrack.Cast<Track>().Select<Track, Track>(t => t).Sum(p => p.FileSize.ByteCount);

                CalculateTimer.Start();
                int ExportCount = 0;

                string fileName = "";
                string extionsion = "";
                // Once ExporterBooks returns false for lack of space, this stays false, and every
                // later item is recorded as ignored with the out-of-space message instead of being
                // tried.
                bool CanExporter = true;
                foreach (Track bookItem in ExportTrack)
                {
                    // After threadBreak is set, the remaining items are not exported but recorded
                    // as cancelled, so every track still gets one result entry.
                    if (!threadBreak)
                    {
                        CurrentItem++;

                        try
                        {
                            if (CanExporter)
                            {
                                CanExporter = ExporterBooks(driveInfo, bookItem);
                                // A book refused for lack of space is recorded failed there, not exported.
                                if (!CanExporter)
                                {
                                    continue;
                                }
                                base.OnFileProgressMessageEvent("MSG_COM_Copying_File", bookItem.Title);
                                base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                                successCount++;
                                ExportCount++;

                                // The result name is the title plus the device file's extension,
                                // unless the title already ends with it: title "Emma" with path
                                // "Books/123.pdf" gives "Emma.pdf". Path.GetFileName drops
                                // anything before a separator in the title.
                                extionsion = Path.GetExtension(bookItem.FilePath);
                                if (!string.IsNullOrEmpty(extionsion))
                                {
                                    if (!bookItem.Title.EndsWith(extionsion))
                                        fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                                    else
                                        fileName = bookItem.Title;
                                }
                                else
                                    fileName = bookItem.Title;


                                ResultList.MediaSuccessCount += 1;
                                ResultList.RecordReult(fileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                            }
                            else
                            {
                                ignoreCount++;

                                extionsion = Path.GetExtension(bookItem.FilePath);
                                if (!string.IsNullOrEmpty(extionsion))
                                {
                                    if (!bookItem.Title.EndsWith(extionsion))
                                        fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                                    else
                                        fileName = bookItem.Title;
                                }
                                else
                                    fileName = bookItem.Title;

                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(fileName, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Driver_OutofSpace", driveInfo.Name);
                            }
                        }
                        catch
                        {
                            // Any exception from exporting this item lands here. The item's bytes
                            // are still added to CopidByte, it is recorded as an unknown error,
                            // and the loop moves on to the next item.
                            faildCount++;
                            extionsion = Path.GetExtension(bookItem.FilePath);
                            if (!string.IsNullOrEmpty(extionsion))
                            {
                                if (!bookItem.Title.EndsWith(extionsion))
                                    fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                                else
                                    fileName = bookItem.Title;
                            }
                            else
                                fileName = bookItem.Title;
                            CopidByte += bookItem.FileSize.ByteCount;
                            ResultList.MediaFaildCount += 1;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                        }


                        // Limit checks run after every attempted item, whatever its outcome. A
                        // trial build stops as soon as CheckSoftwareIsNotSupportiTunes returns
                        // true.
                        if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.Trial)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                base.OnProductLimitUpdateEvent();
                                break;
                            }
                        }
                        else
                        {
                            if (!software.IsRegister)
                            {
                                // An unregistered non-trial build stops when this run's exports
                                // plus DeviceExportNum reach ExportNum; e.g. with ExportNum 20 and
                                // DeviceExportNum 17, the loop breaks after the third exported
                                // item.
                                if (ExportCount + DeviceExportNum >= software.ExportNum)
                                {
                                    base.OnProductLimitShowAEvent();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        ignoreCount++;

                        extionsion = Path.GetExtension(bookItem.FilePath);
                        if (!string.IsNullOrEmpty(extionsion))
                        {
                            if (!bookItem.Title.EndsWith(extionsion))
                                fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                            else
                                fileName = bookItem.Title;
                        }
                        else
                            fileName = bookItem.Title;

                        ResultList.MediaIgnoreCount += 1;
                        ResultList.RecordReult(fileName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                    }
                }

                // When registration is required but missing, this run's successCount is written
                // through DeviceRegInfo under the device serial number.
                if (software.IsNeedRegister && !software.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo DeviceReg = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    DeviceReg.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }

                OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());
            }

            // Detaches the handlers attached in BeforeProgress and ends the sync; this also runs
            // when the export block above was skipped.
            pod.FileSystem.FileCopyProgress -= new IPodDevice.FileSystems.FileCopyProgressHandler(base.OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(base.OnSyncCancelled);
            base.EndSync();

        }


        /// <summary>
        /// Lists the entries of a device directory through the file system's provider, cast to
        /// IPhone. Returns null for an empty path or when there is no provider.
        /// </summary>
        private List<IPhoneFileInfo> GetEpubBookFile(string bookPath)
        {
            if (!string.IsNullOrEmpty(bookPath))
            {
                object ipodConnector = pod.FileSystem.GetProvider();
                IPhone IpodConnection = ipodConnector != null ? (IPhone)ipodConnector : null;
                if (IpodConnection != null)
                {
                    List<IPhoneFileInfo> FileInfo = IpodConnection.GetItemsInDirectory(bookPath, DirectoryItems.All);
                    return FileInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Recursively copies a device directory listing into FolderPath: files are copied with
        /// CopyFileFromDevice, and subdirectories are recreated and then entered.
        /// </summary>
        private void CreateDirectory(List<IPhoneFileInfo> FileInfoList, string FolderPath)
        {
            if (FileInfoList != null && FileInfoList.Count > 0)
            {
                List<IPhoneFileInfo> childFileInfo;
                string currentFolder;
                string currentFilePath;
                foreach (IPhoneFileInfo info in FileInfoList)
                {

                    if (info.Type == FileType.Directory)
                    {
                        currentFolder = CombineWithinFolder(FolderPath, info.Name);
                        childFileInfo = GetEpubBookFile(info.Path);
                        // A subdirectory is created locally only when its device listing has
                        // entries, so empty device folders are not reproduced.
                        if (childFileInfo != null && childFileInfo.Count > 0)
                        {
                            if (!Directory.Exists(currentFolder))
                            {
                                Directory.CreateDirectory(currentFolder);
                            }
                            CreateDirectory(childFileInfo, currentFolder);
                        }

                    }
                    else
                    {
                        base.OnFileProgressMessageEvent("MSG_iBook_Copy", info.Name);
                        currentFilePath = CombineWithinFolder(FolderPath, info.Name);
                        pod.FileSystem.CopyFileFromDevice(info.Path, currentFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Joins name onto baseFolder and throws IOException unless the resolved path lies inside
        /// baseFolder. E.g. base "C:\Out" with "Book" gives "C:\Out\Book". "..\x" resolves to
        /// "C:\x" and throws; a rooted name such as "D:\x" replaces the base and also throws.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string name)
        {
            string combined = Path.Combine(baseFolder, name);
            string basePath = Path.GetFullPath(baseFolder);
            string fullPath = Path.GetFullPath(combined);
            // The trailing separator keeps a sibling such as "C:\Output" from matching the base
            // "C:\Out". The comparison ignores case, as Windows paths do.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("The path '" + name + "' is outside the folder '" + baseFolder + "'.");
            }
            return combined;
        }

        /// <summary>
        /// Exports one track. Returns false only when disk space is short, after raising a popup
        /// and recording the failure. Returns true otherwise, even when nothing was copied (empty
        /// FilePath, an empty device folder, or a PDF path with no usable dot). Exceptions pass to
        /// the caller.
        /// </summary>
        private bool ExporterBooks(DriveInfo driveRoot, Track bookItem)
        {
            string sourceFilePath = "";
            string desFilePath = "";
            long driveSpace = 0;

            driveSpace = driveRoot.AvailableFreeSpace;
            // First check: free space on the export drive must be larger than the book's size.
            if (driveSpace > (long)bookItem.FileSize.ByteCount)
            {
                if (!string.IsNullOrEmpty(bookItem.FilePath))
                {
                    base.OnFileProgressMessageEvent("MSG_COM_Detect_Data");
                    base.OnFileProgressMessageEvent("MSG_COM_Detecting_Database_Data");

                    if (bookItem.MediaType == MediaType.Books)
                    {

                        // Books of this type are folders on the device; their listing is fetched
                        // and copied before packing.
                        sourceFilePath = Path.Combine(pod.DriveLetter, bookItem.FilePath);
                        List<IPhoneConnector.IPhoneFileInfo> itemList = GetEpubBookFile(sourceFilePath);
                        if (itemList != null && itemList.Count > 0)
                        {
                            base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                            // Temporary folder named after the title, without the ".epub" the
                            // zip gets, inside ExportPath. It is marked hidden while it holds the
                            // unpacked files.
                            string epubFileName = bookItem.Title.EndsWith(".epub") ? bookItem.Title : bookItem.Title + ".epub";
                            string emptyFolder = CombineWithinFolder(ExportPath, Path.ChangeExtension(epubFileName, null));
                            Directory.CreateDirectory(emptyFolder);

                            FileAttributes fileAttr = File.GetAttributes(emptyFolder);
                            File.SetAttributes(emptyFolder, fileAttr | FileAttributes.Hidden);

                            DriveInfo driveLetter = new DriveInfo(Path.GetPathRoot(ExportPath));
                            driveSpace = driveLetter.AvailableFreeSpace;
                            // Needs more than twice the book's size free, for the unpacked copy
                            // plus the zip; e.g. a 10 MB book needs over 20 MB.
                            if (driveSpace > (long)bookItem.FileSize.ByteCount * 2)
                            {
                                CreateDirectory(itemList, emptyFolder);

                                // Everything copied into the temporary folder is zipped into
                                // "<Title>.epub" in ExportPath, and the temporary folder and its
                                // contents are then deleted.
                                string[] allFolders = ZipClass.GetFiles(emptyFolder);
                                string destFilePath = ToolsHelper.Tool.CommonTools.GetAvailablePath(CombineWithinFolder(ExportPath, epubFileName));
                                base.OnProgressTextBoxEvent("MSG_iBook_Delete_Temp");
                                ZipClass.MakeZipFile(allFolders, destFilePath, 6, null, "");
                                if (Directory.Exists(emptyFolder))
                                {
                                    Directory.Delete(emptyFolder, true);
                                }
                            }
                            else
                            {
                                base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, driveRoot.Name);
                                // Every item not yet processed counts as failed; e.g. TotalItem 10
                                // with CurrentItem 4 adds 6.
                                faildCount += TotalItem - CurrentItem;
                                // Adds this shortfall, not the running total of failures.
                                ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                ResultList.RecordReult(bookItem.Title + ".epub", ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                                return false;
                            }
                        }
                        else
                        {
                            // An empty or missing book folder has nothing to export: a failure, not a success.
                            throw new FileNotFoundException("No book files on the device.", sourceFilePath);
                        }
                    }
                    else if (bookItem.MediaType == MediaType.PDFBooks)
                    {
                        sourceFilePath = Path.Combine(pod.DriveLetter, bookItem.FilePath);
                        // The extension is taken from the last dot of the device path. When that
                        // dot is missing or is the first character, nothing is copied and true is
                        // returned.
                        int extionFlag = bookItem.FilePath.LastIndexOf(".");
                        if (extionFlag > 0)
                        {
                            string extionsion = bookItem.FilePath.Substring(extionFlag, bookItem.FilePath.Length - extionFlag);
                            string fileName = bookItem.Title.EndsWith(extionsion) ? bookItem.Title : bookItem.Title + extionsion;
                            desFilePath = ToolsHelper.Tool.CommonTools.GetAvailablePath(CombineWithinFolder(ExportPath, fileName));

                            DriveInfo driveLetter = new DriveInfo(Path.GetPathRoot(desFilePath));
                            driveSpace = driveLetter.AvailableFreeSpace;
                            // A PDF needs more than 1.5 times its size free; e.g. over 3 MB for a
                            // 2 MB file.
                            if (driveSpace > bookItem.FileSize.ByteCount * 1.5)
                            {
                                base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
                                pod.FileSystem.CopyFileFromDevice(sourceFilePath, desFilePath);
                            }
                            else
                            {
                                base.OnProgressPopupEvent("MSG_COM_System_Out_Of_Space", ErrorLevelEnum.Error, driveRoot.Name);
                                faildCount += TotalItem - CurrentItem;
                                // Adds this shortfall, not the running total of failures.
                                ResultList.MediaFaildCount += TotalItem - CurrentItem;
                                ResultList.RecordReult(bookItem.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Device_OutofSpace", null);
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                // The drive has no more free space than the book needs. The rest of the items
                // count as failed, and the result name is built the same way as in DoProgress.
                base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, driveRoot.Name);
                faildCount += TotalItem - CurrentItem;

                string extionsion = Path.GetExtension(bookItem.FilePath);
                string fileName = "";
                if (!string.IsNullOrEmpty(extionsion))
                {
                    if (!bookItem.Title.EndsWith(extionsion))
                        fileName = Path.GetFileName(bookItem.Title + Path.GetExtension(bookItem.FilePath));
                    else
                        fileName = bookItem.Title;
                }
                else
                    fileName = bookItem.Title;

                // Adds this shortfall, not the running total of failures.
                ResultList.MediaFaildCount += TotalItem - CurrentItem;
                ResultList.RecordReult(fileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", driveRoot.Name);
                return false;
            }
            return true;
        }
    }
}
