/*
 * Copies device paths chosen by the user into a local folder, as a progress task that the base
 * class drives through BeforeProgress and then DoProgress. DoProgress walks the export list and
 * sends each path to ExportFolder or ExportFile, which read names and sizes from the device
 * connection and copy with the device file system. Before each file is copied, the free space on
 * the target drive is checked against the file size. When space runs out, the shared threadBreak
 * flag is set, which stops all further copying. Name clashes are settled by CheckDirectoryExists
 * and CheckFileExists, which rename with a numbered suffix unless IsCover or IsAllCover is set.
 */
using GarviVo.CommonEnum;
using GarviVo.IPodDevice;
using GarviVo.IPodDevice.FileSystems;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarviVo.CPod;
using System.Drawing;
using ToolsHelper.Tool;
namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// Every item gets a count and an entry in ResultList, recorded as success, failed or ignored.
    /// Byte progress reaches the base class through the FileCopyProgress subscription made in
    /// BeforeProgress.
    /// </summary>
    public class FileSystemExporter : AbstractProgress
    {
        #region 公开事件
        /// <summary>
        /// Raised through a delegate, after detailCollectedEvent is signalled, when a target file
        /// already exists.
        /// </summary>
        public delegate void FileExistsHandler();
        public event FileExistsHandler FileExistsEvent;
        /// <summary>
        /// Works like FileExistsHandler, but for an existing top-level target folder.
        /// </summary>
        public delegate void DirectoryExistsHandler();
        public event DirectoryExistsHandler DirectoryExistsEvent;
        #endregion
        #region 成员变量
        private List<string> ExportList = null;
        private DeviceFileSystem FileSystem = null;
        /// <summary>
        /// Applies to the next clash only: CheckDirectoryExists or CheckFileExists resets it to
        /// false after one clash is overwritten.
        /// </summary>
        public bool IsCover;
        /// <summary>
        /// When true, the clash checks are skipped entirely, so existing files are overwritten and
        /// existing folders are merged into.
        /// </summary>
        public bool IsAllCover;
        private string ExportPath = "";
        private IPhoneConnector.IPhone iphone;
        /// <summary>
        /// Why a file inside the selected folder being exported was not copied; null while every
        /// file has been copied.
        /// </summary>
        private string folderFailReason = null;
        #endregion
        #region 构造/解析函数

        /// <summary>
        /// If no pod matches identify, FileSystem and iphone stay null, and BeforeProgress then
        /// returns false, so no export runs.
        /// </summary>
        public FileSystemExporter(string identify, List<string> exporterList, string exportPath,bool IsJailbreaked)
        {
            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.ExportList = exporterList;
            this.ExportPath = exportPath;
            if (pod != null)
            {
                if (IsJailbreaked)
                {
                   this.FileSystem = this.pod.JailbreakFileSystem;
                }
                else
                {
                    this.FileSystem = this.pod.FileSystem;
                }
                // The provider must be an IPhone, because names, sizes and directory listings all
                // come from iphone rather than from FileSystem.
                this.iphone = FileSystem.GetProvider();
            }
        }

        #endregion

        #region 重载方法
        /// <summary>
        /// The copy-progress handler is attached only when the pod exists and
        /// CheckShareExporterInfo passes, and DoProgress detaches it at the end.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (CheckShareExporterInfo())
                {
                    FileSystem.FileCopyProgress += this.OnFileCopyProgress;               
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Completion is reported even when the list or path is empty, so a caller waiting for the
        /// end always receives it.
        /// </summary>
        protected override void DoProgress()
        {
            if (pod != null && ExportList != null && ExportList.Count() > 0)
            {
                if (!string.IsNullOrEmpty(ExportPath))
                {
                    
                    TotalItem = ExportList.Count();
                    CurrentItem = 0;
                    // One DriveInfo for the root of the export path is passed by ref through every
                    // nested call, so each free-space check reads the current value for that
                    // drive.
                    DriveInfo driveRoot = new DriveInfo(Path.GetPathRoot(ExportPath));
                    // The total size is worked out before any copy starts, so byte progress has a
                    // fixed denominator.
                    transTotalSize = CalculateTotalSize(ExportList);
                    foreach (string itemPath in ExportList)
                    {
                        // Once threadBreak is set, by a cancel or by running out of space, each
                        // remaining item still advances the counter and is recorded as ignored, so
                        // the counts add up to TotalItem.
                        if (this.threadBreak)
                        {
                            CurrentItem++;
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                            IPhoneConnector.IPhoneFileInfo  fileModel = this.iphone.GetFileInfo(itemPath);
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(fileModel.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                        }
                        else
                        {

                            CurrentItem++;
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                            // The target folder is checked again for every item, so a folder
                            // removed during the export is created again.
                            if (!Directory.Exists(ExportPath))
                            {
                                Directory.CreateDirectory(ExportPath);
                            }

                            // Whether the path is a folder is asked of FileSystem, but the
                            // folder's contents are then read through iphone.
                            if (FileSystem.DirectoryExists(itemPath))
                            {
                                ExportFolder(itemPath, ExportPath, true, ref driveRoot);
                            }
                            else
                            {
                                ExportFile(itemPath, ExportPath, ref driveRoot);
                            }

                        }
                          
                    }
                }
            }

            OnFileProgressCompleteEvent("MSG_COM_Completed", false, null);

            // Detaching the handler here pairs with the attach in BeforeProgress, so a later
            // export does not raise progress twice.
            FileSystem.FileCopyProgress -= this.OnFileCopyProgress;
        }
        #endregion

        #region 文件拷出相关函数
        /// <summary>
        /// Recreates sourcePath as a folder under targetPath and copies all its files. IsRoot is
        /// true only for a folder the user selected, and only such a folder gets clash handling,
        /// progress wording and a result entry.
        /// </summary>
        private void ExportFolder(string sourcePath, string targetPath, bool IsRoot, ref DriveInfo driveRoot)
        {
            if (!threadBreak)
            {
                //获取文件夹Path和文件夹名称
                string folderName = "";
                if (iphone != null)
                {
                    IPhoneConnector.IPhoneFileInfo fileInfo = iphone.GetFileInfo(sourcePath);
                    // The device name is cleaned of characters not allowed locally. If the name
                    // comes out empty, a popup is shown and nothing is copied.
                    folderName = FileValidate.getInstence().ReplaceSpecialChar(fileInfo.Name);
                }

                if (!string.IsNullOrEmpty(folderName))
                {
                    string localCurrDir = "";
                    // Path.Combine throws on characters that are invalid in a path, and in that
                    // case a fixed folder name is used instead.
                    try
                    {
                        localCurrDir = Path.Combine(targetPath, folderName);
                    }
                    catch (Exception)
                    {
                        localCurrDir = Path.Combine(targetPath, "Unkown");
                    }
                    // Subfolders skip the clash check, so they merge into any folder of the same
                    // name inside an already renamed or overwritten root.
                    if (!IsAllCover)
                    {
                        //如果不是文件夹覆盖，则检查文件夹是否存在
                        if (IsRoot && !IsAllCover)
                        {
                            CheckDirectoryExists(targetPath, ref folderName, ref localCurrDir);
                        }
                    }
                    // An existing folder is reused, which is how overwriting merges into it.
                    if (!Directory.Exists(localCurrDir))
                    {
                        if (IsRoot)
                        {
                            OnFileProgressMessageEvent("MSG_iBook_Copy_Folder", folderName);
                        }
                        else
                        {
                            OnFileProgressMessageEvent("MSG_iBook_Create_SubFolder", folderName);
                        }
                        Directory.CreateDirectory(localCurrDir);
                    }

                    if (iphone != null)
                    {
                        // An empty or null listing creates the folder but records no result.
                        List<IPhoneFileInfo> fileListInfo = iphone.GetItemsInDirectory(sourcePath, DirectoryItems.All);
                        if (fileListInfo != null)
                        {
                            string desFilePath = "";
                            foreach (IPhoneFileInfo fileModel in fileListInfo)
                            {
                                //在拷贝每个文件时，判断线程是否已经被中断，如果已经被中断，则就不要往下进行了。
                                if (this.threadBreak)
                                {
                                    // The break leaves this level only. Callers check threadBreak
                                    // again before doing more work.
                                    break;
                                }
                                //如果该item是一个文件夹，则进行递归
                                if (fileModel.Type == FileType.Directory)
                                {
                                    ExportFolder(fileModel.Path, localCurrDir, false, ref driveRoot);
                                }
                                else
                                {
                                    // The check uses <=, so a file exactly as large as the free
                                    // space also stops the export. For example, with 500 bytes
                                    // free, a 500-byte file stops it and a 499-byte file is
                                    // copied.
                                    long availableFreeSpace = driveRoot.AvailableFreeSpace;
                                    if (availableFreeSpace <= fileModel.Size)
                                    {
                                        threadBreak = true;
                                        folderFailReason = "MSG_TranResult_Failed_Driver_OutofSpace";
                                        OnProgressPopupEvent("MSG_COM_Out_Of_Space", ErrorLevelEnum.Error, driveRoot.Name);
                                       
                                    }

                                    if (!this.threadBreak)
                                    {
                                        string subName = FileValidate.getInstence().ReplaceSpecialChar(fileModel.Name);
                                        //获取文件名称
                                        if (!string.IsNullOrEmpty(subName))
                                        {
                                            // Files inside a folder get no clash check, so an
                                            // existing file with the same name is passed straight
                                            // to CopyFileFromDevice.
                                            desFilePath = Path.Combine(localCurrDir, subName);
                                            OnFileProgressMessageEvent("MSG_iBook_Copy_Subfile", subName);
                                            try
                                            {
                                                // A failed copy here makes the selected folder a
                                                // failure, and the loop goes on with the next file.
                                                FileSystem.CopyFileFromDevice(fileModel.Path, desFilePath);
                                            }
                                           
                                            catch
                                            {
                                                folderFailReason = "MSG_TranResult_Failed_Unknown_Erorr";
                                            }
                                                                         
                                        }
                                        else
                                        {
                                            OnProgressPopupEvent("MSG_COM_FileName_Cannot_Empty", ErrorLevelEnum.Remind, null);
                                        }
                                    }
                                   
                                }
                            }

                            if (IsRoot)
                            {
                                // The selected folder counts as one result, however many files it
                                // holds: a success only when all were copied and nothing stopped
                                // the export inside it.
                                if (folderFailReason == null && threadBreak)
                                {
                                    folderFailReason = "MSG_TranResult_Cancelled";
                                }
                                if (folderFailReason == null)
                                {
                                    ResultList.MediaSuccessCount += 1;
                                    ResultList.RecordReult(folderName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                                }
                                else
                                {
                                    ResultList.MediaFaildCount += 1;
                                    ResultList.RecordReult(folderName, ResultTypeEnum.Failed, folderFailReason, null);
                                    folderFailReason = null;
                                }
                            }

                        }
                    }
                }

                else
                {
                    OnProgressPopupEvent("MSG_COM_FileName_Cannot_Empty", ErrorLevelEnum.Remind, null);
                }

            }
        }
        /// <summary>
        /// Copies one selected file into targetPath. Unlike folder contents, it checks for name
        /// clashes and records success or failure for the file.
        /// </summary>
        private void ExportFile(string sourcePath,string targetPath,ref DriveInfo driveRoot)
        {
            string fileName = "";
             if (iphone != null)
            {
                IPhoneFileInfo fileInfo = iphone.GetFileInfo(sourcePath);
                fileName = FileValidate.getInstence().ReplaceSpecialChar(fileInfo.Name);

                // Running out of space here is recorded as a failure for this file, and setting
                // threadBreak makes DoProgress mark every remaining item as ignored.
                long availableFreeSpace = driveRoot.AvailableFreeSpace;
                if (availableFreeSpace <= fileInfo.Size)
                {
                    threadBreak = true;
                    ResultList.MediaFaildCount += 1;
                    ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Driver_OutofSpace", null);
                    OnProgressPopupEvent("MSG_COM_Out_Of_Space", ErrorLevelEnum.Error, driveRoot.Name);
                }
            }

             if (!threadBreak)
             {
                  // fileName stays empty when iphone is null, so the export ends in the empty-name
                  // popup.
                  if (!string.IsNullOrEmpty(fileName))
                   {
                         string itemPath = Path.Combine(targetPath, fileName);
                       if (!this.IsAllCover)
                        {
                            // May change both fileName and itemPath to a free numbered name.
                            CheckFileExists(targetPath, ref fileName, ref itemPath);
                        }

                        OnFileProgressMessageEvent("MSG_COM_Copying_File", fileName);
                        try
                        {
                            // The success entry is added only after the copy returns. Any
                            // exception becomes a failure with an unknown-error message.
                            FileSystem.CopyFileFromDevice(sourcePath, itemPath);
                            ResultList.MediaSuccessCount += 1;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                        }
                        catch
                        {
                            ResultList.MediaFaildCount += 1;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Failed_Unknown_Erorr", null);
                        }

                     }
                     else
                     {
                         OnProgressPopupEvent("MSG_COM_FileName_Cannot_Empty", ErrorLevelEnum.Remind, null);
                     }
                }
          
        }
        #endregion
        #region 辅助方法

        /// <summary>
        /// Settles a clash for a top-level folder. On return, folderName and localCurrDir name the
        /// target to use, either the existing folder when overwriting or a free numbered folder.
        /// </summary>
        private void CheckDirectoryExists(string targetPath, ref string folderName, ref string localCurrDir)
        {
            ThreadStart tsStartCheckFileExists = null;
            if (Directory.Exists(localCurrDir))
            {
                // The delegate waits for detailCollectedEvent before it raises the event.
                tsStartCheckFileExists = new ThreadStart(delegate
                {
                    if (DirectoryExistsEvent != null)
                    {
                        DirectoryExistsEvent();
                        detailCollectedEvent.WaitOne();
                    }
                });
                // The caller is asked, and answers by setting IsCover/IsAllCover and then
                // detailCollectedEvent, before the clash is settled; the worker was never started.
                Thread worker = new Thread(tsStartCheckFileExists);
                worker.Start();
                worker.Join();
            }

            // Overwrite uses up IsCover, so the next clash asks again unless IsAllCover is set.
            if (IsCover || IsAllCover)
            {
                IsCover = false;
            }
            else
            {

                // Counts up until the name is free. For example, if Photos and Photos(1) both
                // exist, the folder becomes Photos(2).
                string newFolderName = folderName;
                int suffix = 0;
                while (true)
                {
                    if (Directory.Exists(localCurrDir))
                    {
                        suffix++;
                        newFolderName = folderName + "(" + suffix + ")";
                        localCurrDir = Path.Combine(targetPath, newFolderName);
                    }
                    else
                    {
                        folderName = newFolderName;
                        break;
                    }
                }
            }


        }
        /// <summary>
        /// Settles a clash for a single file, in the same way as CheckDirectoryExists. It does
        /// nothing when the target does not exist.
        /// </summary>
        private void CheckFileExists(string targetPath, ref string fileName, ref string localCurrFile)
        {
            ThreadStart tsStartCheckFileExists = null;
            if (File.Exists(localCurrFile))
            {
                tsStartCheckFileExists = new ThreadStart(delegate
                {
                    if (FileExistsEvent != null)
                    {
                        FileExistsEvent();
                        detailCollectedEvent.WaitOne();
                    }
                });
                // The caller is asked, and answers by setting IsCover/IsAllCover and then
                // detailCollectedEvent, before the clash is settled; the worker was never started.
                Thread worker = new Thread(tsStartCheckFileExists);
                worker.Start();
                worker.Join();

                if (IsCover || IsAllCover)
                {
                    IsCover = false;
                }
                else
                {
                    string newFileName = fileName;
                    int suffix = 0;
                    // The suffix goes before the last dot, or at the end if there is no dot. For
                    // example, song.mp3 becomes song(1).mp3, README becomes README(1), and
                    // a.tar.gz becomes a.tar(1).gz.
                    int dotIndex = fileName.LastIndexOf(".");
                    if (dotIndex < 0)
                    {
                        dotIndex = fileName.Length;
                    }
                    while (true)
                    {
                        if (File.Exists(localCurrFile))
                        {
                            suffix++;
                            // Each try inserts into the original fileName, so suffixes never stack
                            // up as (1)(2).
                            newFileName = fileName.Insert(dotIndex, "(" + suffix + ")");
                            localCurrFile = Path.Combine(targetPath, newFileName);
                        }

                        else
                        {
                            fileName = newFileName;
                            break;
                        }


                    }
                }
            }

        }
        /// <summary>
        /// Adds up the sizes of the selected paths, using the device's file size or GetFolderSize
        /// for a folder. Items of any other type add nothing.
        /// </summary>
        private long CalculateTotalSize(List<string> pathlist)
        {
            long rtnSize = 0;
            if (pathlist != null && pathlist.Count() > 0)
            {
                foreach (string path in pathlist)
                {
                    IPhoneConnector.IPhoneFileInfo fileModel = iphone.GetFileInfo(path);
                    if (fileModel.Type == IPhoneConnector.FileType.File)
                    {
                        rtnSize += fileModel.Size;
                    }
                    else if (fileModel.Type == IPhoneConnector.FileType.Directory)
                    {
                        rtnSize +=  GetFolderSize(fileModel.Path); 
                    }
                }
            }
            return rtnSize;
        }
        /// <summary>
        /// Lists the folder with AllRecursive and adds each file's size. For each folder entry in
        /// that listing it also adds GetFolderSize of that folder.
        /// </summary>
        private long GetFolderSize(string folderpath)
        {
            long rtnSize = 0;
            List<IPhoneConnector.IPhoneFileInfo> subList = iphone.GetItemsInDirectory(folderpath, IPhoneConnector.DirectoryItems.All);
            if (subList != null && subList.Count() > 0)
            {
                foreach (IPhoneConnector.IPhoneFileInfo fileInfo in subList)
                {
                    if (fileInfo.Type == IPhoneConnector.FileType.File)
                    {
                        rtnSize += fileInfo.Size;
                    }
                    else if (fileInfo.Type == IPhoneConnector.FileType.Directory)
                    {
                        rtnSize += GetFolderSize(fileInfo.Path);
                    }
                }
            }
            return rtnSize;
        }

        #endregion
    }
}
