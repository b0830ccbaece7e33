/*
 * Copies a list of local files and folders onto a device file system chosen by device key, one
 * item at a time, after checking their combined size against the device's free space.
 * BeforeProgress hooks the file system's copy-progress event and resets IsCover; DoProgress walks
 * the list and removes that hook at the end. Single files go through ImportFileToDevice and
 * folders through the recursive ImportDirToDevice. On a name clash, both use the IsCover and
 * IsAllCover flags to either keep the target name or add a counter to it. Results go to
 * ResultList, panel updates go out through UpdatePanelEvent, and a completion message ends the
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarviVo.IPodDevice;
using GarviVo.IPodDevice.FileSystems;

using GarviVo.Transfer;
using IPhoneConnector;
using GarviVo.Transfer.Entity;


namespace GarviVo.Transfer.MediaTrans
{
    [Serializable]
    public class FileSystemImporter : AbstractProgress
    {
        // 定义委托类型
        public delegate void FileExistsHandler(); // 定义委托类型
        public delegate void DirectoryExistsHandler();
        public delegate void UpdatePanelHandler(FileSystemEntity fileSystem);

        /// <summary>
        /// Local source paths, each either a file or a folder. DoProgress uses the count as
        /// TotalItem and hands the same list to the completion event.
        /// </summary>
        private List<string> CopyFileList;
        /// <summary>
        /// Set in the constructor: the jailbreak file system when IsJailbreaken is true, otherwise
        /// the normal one. It stays null when no device matches the key.
        /// </summary>
        private DeviceFileSystem FileSystem;

        /// <summary>
        /// Backing delegate for FileExistsEvent. The explicit add and remove accessors route
        /// subscriptions here, so the class can test it for null and invoke it directly.
        /// </summary>
        private FileExistsHandler OnFileExistsEvent;//定义一个事件，引用定义的委托类型，确定触发事件是否存在
        public event FileExistsHandler FileExistsEvent // 定义事件，对应于添加与删除事件处理程序

        {
            add { OnFileExistsEvent += value; }
            remove { this.OnFileExistsEvent -= value; }
        }
        private DirectoryExistsHandler OnDirectoryExistsEvent;

        public event DirectoryExistsHandler DirectoryExistsEvent
        {
            add
            {
                this.OnDirectoryExistsEvent += value;

            }
            remove { this.OnDirectoryExistsEvent -= value; }
        }

        /// <summary>
        /// Raised once for each top-level folder or subfolder that is copied into, whether it was
        /// created or already there. It is also raised once for each file written. It always
        /// carries the device-side path, so a panel can list what arrived.
        /// </summary>
        private UpdatePanelHandler OnUpdatePanelEvent;

        public event UpdatePanelHandler UpdatePanelEvent
        {

            add
            {
                this.OnUpdatePanelEvent += value;
            }

            remove
            {
                this.OnUpdatePanelEvent -= value;
            }

        }


        /// <summary>
        /// Target folder on the device. An empty value makes DoProgress skip all copying and go
        /// straight to the completion message.
        /// </summary>
        private string ImportPath = "";

        /// <summary>
        /// One-shot overwrite flag. When set, the next name clash keeps the original name and the
        /// flag is cleared again. BeforeProgress also clears it at the start of a run.
        /// </summary>
        public bool IsCover = false;

        /// <summary>
        /// When true, no clash check runs for single files or top-level folders, so they are
        /// written under their original names. Nothing in this class clears it.
        /// </summary>
        public bool IsAllCover = false;

        #region Constructor
        public FileSystemImporter(string identify, List<string> copyFileList, string importPath, bool IsJailbreaken)
        {
            // Looks up the device by key. When no device is found, FileSystem stays null and
            // BeforeProgress returns false.
            this.pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.CopyFileList = copyFileList;
            this.ImportPath = importPath;
            if (pod != null)
            {
                if (IsJailbreaken)
                {
                    FileSystem = pod.JailbreakFileSystem;
                }
                else
                {
                    FileSystem = pod.FileSystem;
                }
            }
        }
        #endregion

        /// <summary>
        /// Device path of the most recent top-level folder that ImportDirToDevice created,
        /// including any counter suffix, e.g. Music(1). Once it is set, DoProgress reports it in
        /// place of the plain path.
        /// </summary>
        private string transferedRootpath = "";

        protected override bool BeforeProgress()
        {
            // Returns false when no device was found, because FileSystem is null then and the
            // subscription below would throw.
            if (pod == null)
            {
                return false;
            }
            IsCover = false;
            // This handler is removed at the end of DoProgress. Without that removal, a second run
            // would attach it again and it would be invoked twice per copy.
            FileSystem.FileCopyProgress += this.OnFileCopyProgress;
            return true;
        }

        /// <summary>
        /// 逐个文件拷贝
        /// </summary>
        protected override void DoProgress()
        {
            // All three conditions must hold. If any fails, nothing is copied, but the completion
            // message below is still raised.
            if ((CopyFileList != null) && (pod != null) && (!string.IsNullOrEmpty(ImportPath)))
            {
                TotalItem = CopyFileList.Count();
                CurrentItem = 0;
                OnFileProgressMessageEvent("MSG_COM_Update_DataBase");
                // The whole selection must fit strictly. For 500 bytes needed and 500 free, the
                // out-of-space message is sent and no item is copied or recorded.
                long freespace = this.pod.RefreshTotalDataAvailable();
                transTotalSize = this.TotalSize(this.CopyFileList);
                if (transTotalSize >= freespace)
                {
                    OnFileProgressMessageEvent("Ex_OutOfDiskSpace", pod.DeviceInfo.DeviceName);
                }
                else
                {
                    foreach (string filepath in CopyFileList)
                    {
                        // After cancellation the loop keeps running so the total progress still
                        // reaches TotalItem. Each remaining item is counted as ignored with a
                        // cancelled result instead of being copied. FileInfo is used only for the
                        // last path segment, so this works for folders as well.
                        if (threadBreak == true)
                        {
                            CurrentItem++;
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                            FileInfo sfile = new FileInfo(filepath);
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(sfile.Name,CommonEnum.ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                            continue;
                        }

                        CurrentItem++;

                        OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                        // Folders are tested first. Any path that is not an existing folder is
                        // handed to ImportFileToDevice.
                        if (Directory.Exists(filepath))
                        {
                            ImportDirToDevice(filepath, ImportPath, true);

                            DirectoryInfo sdir = new DirectoryInfo(filepath);
                            // transferedRootpath is set only when a top-level folder is newly
                            // created. While it is still empty, the plain target path is shown
                            // instead.
                            if (string.IsNullOrEmpty(transferedRootpath))
                            {
                                string displayName = ImportPath + "/" + sdir.Name;
                                OnSingelProgessCompleteEvent(displayName);
                            }
                            else
                            {
                                OnSingelProgessCompleteEvent(transferedRootpath);
                            }
                            continue;
                        }

                        ImportFileToDevice(filepath, ImportPath);
                        
                    }
                }
            }
            FileSystem.FileCopyProgress -= this.OnFileCopyProgress;

            // Raised on every path through this method, including out-of-space and invalid input,
            // always with the original list.
            OnFileProgressCompleteEvent("MSG_COM_Completed", false, CopyFileList);

        }

        /// <summary>
        /// Copies one local folder tree into targetPath. Only the top-level call (isRoot true) runs
        /// the clash check, which may rename both importObjName and deviceCurrDir through ref.
        /// Nested folders keep their names and are copied into any existing folder of that name.
        /// </summary>
        private void ImportDirToDevice(string sourcePath, string targetPath, bool isRoot)
        {
            DirectoryInfo dir = new DirectoryInfo(sourcePath);
            string[] dirList = Directory.GetDirectories(sourcePath);
            string[] fileList = Directory.GetFiles(sourcePath);
            string importObjName = dir.Name;
            // Device paths are joined with forward slashes regardless of the local path separator.
            string deviceCurrDir = targetPath + "/" + importObjName;

            if (IsAllCover == false)
            {
                if (isRoot && IsAllCover == false)
                {
                    CheckDirectoryExists(targetPath, ref importObjName, ref deviceCurrDir);
                }
            }


            // A new folder gets a progress message and, at the top level, a success result. If
            // CreateDirectory returns false, the method returns with nothing copied and no result
            // recorded.
            if (!FileSystem.FileExists(deviceCurrDir))
            {
                if (FileSystem.CreateDirectory(deviceCurrDir))
                {
                    if (isRoot)
                    {
                        OnFileProgressMessageEvent("MSG_iBook_Copy_Folder", importObjName);
                    }
                    else
                    {
                        OnFileProgressMessageEvent("MSG_iBook_Create_SubFolder", importObjName);
                    }

                    // The folder's panel entry, carrying its total transfer size, is raised before
                    // any of its contents.
                    long objsize = this.CalculateTransSize(sourcePath);
                    FileSystemEntity entity = new FileSystemEntity() { ImportObjName = importObjName, ImportObjPath = deviceCurrDir, ImportObjSize = objsize, Type = FileType.Directory };
                    if (OnUpdatePanelEvent != null)
                    {
                        OnUpdatePanelEvent(entity);
                    }


                    // Files are copied before subfolders. They skip the rename check used for
                    // single files, so a file clash at this level is passed straight to
                    // CopyFileToDevice.
                    if ((fileList != null) && (fileList.Length > 0))
                    {
                        string srcfileName = "";
                        string desdirectory = "";
                        foreach (string file in fileList)
                        {
                            srcfileName = Path.GetFileName(file);
                            OnFileProgressMessageEvent("MSG_COM_Copying_File", srcfileName);
                            desdirectory = deviceCurrDir + "/" + srcfileName;
                            FileSystem.CopyFileToDevice(file, desdirectory);
                            entity = new FileSystemEntity() { ImportObjName = srcfileName, ImportObjPath = desdirectory, ImportObjSize = new FileInfo(file).Length, Type = FileType.File };
                            if (OnUpdatePanelEvent != null)
                            {
                                OnUpdatePanelEvent(entity);
                            }
                        }
                    }

                    if ((dirList != null) && (dirList.Length > 0))
                    {
                        foreach (string dirpath in dirList)
                        {
                            ImportDirToDevice(dirpath, deviceCurrDir, false);
                        }
                    }

                    // Only the top-level call records a result, so a whole tree counts as one
                    // success however many files it holds.
                    if (isRoot)
                    {
                        transferedRootpath = deviceCurrDir;
                        ResultList.MediaSuccessCount += 1;
                        ResultList.RecordReult(importObjName,CommonEnum.ResultTypeEnum.Success, "MSG_TranResult_Success");
                    }
                }
                return;
            }

            // Reached when the folder is already on the device: kept by IsCover or IsAllCover, or
            // a nested folder. Contents are copied into it the same way, but no progress message,
            // result entry or transferedRootpath update is made.
            long totalObjsize = this.CalculateTransSize(sourcePath);
            FileSystemEntity totalentity = new FileSystemEntity() { ImportObjName = importObjName, ImportObjPath = deviceCurrDir, ImportObjSize = totalObjsize, Type = FileType.Directory };
            if (OnUpdatePanelEvent != null)
            {
                OnUpdatePanelEvent(totalentity);
            }

            if ((fileList != null) && (fileList.Length > 0))
            {
                string totalsrcfileName = "";
                string totaldesdirectory = "";
                foreach (string totalfile in fileList)
                {
                    totalsrcfileName = Path.GetFileName(totalfile);
                    OnFileProgressMessageEvent("MSG_COM_Copying_File", totalsrcfileName);
                    totaldesdirectory = deviceCurrDir + "/" + totalsrcfileName;
                    FileSystem.CopyFileToDevice(totalfile, totaldesdirectory);
                    totalentity = new FileSystemEntity() { ImportObjName = totalsrcfileName, ImportObjPath = totaldesdirectory, ImportObjSize = new FileInfo(totalfile).Length, Type = FileType.File };
                    if (OnUpdatePanelEvent != null)
                    {
                        OnUpdatePanelEvent(totalentity);
                    }
                }
            }
            if ((dirList != null) && (dirList.Length > 0))
            {
                foreach (string totaldirpath in dirList)
                {
                    ImportDirToDevice(totaldirpath, deviceCurrDir, false);
                }
            }
        }

        /// <summary>
        /// The parameter ImportPath hides the field of the same name, and DoProgress passes the
        /// field in. The clash check is skipped under IsAllCover. Any renamed name is the one that
        /// gets copied, recorded and shown.
        /// </summary>
        private void ImportFileToDevice(string sourcePath, string ImportPath)
        {
            string importObjName = Path.GetFileName(sourcePath);
            string deviceCurrFile = ImportPath + "/" + importObjName;

            if (!IsAllCover)
            {
                CheckFileExists(ImportPath, ref importObjName, ref deviceCurrFile);
            }
           
            long objsize = this.CalculateTransSize(sourcePath);
            // Any exception from the copy or the calls after it is counted and recorded as a
            // failure. The item then has no panel update and no completion message, and the loop
            // moves on to the next item.
            try
            {
                OnFileProgressMessageEvent("MSG_COM_Copying_File", importObjName);

                FileSystem.CopyFileToDevice(sourcePath, deviceCurrFile);

                ResultList.MediaSuccessCount += 1;
                ResultList.RecordReult(importObjName,CommonEnum.ResultTypeEnum.Success, "MSG_TranResult_Success");

                FileSystemEntity entity = new FileSystemEntity() { ImportObjName = importObjName, ImportObjPath = deviceCurrFile, ImportObjSize = objsize, Type = FileType.File };
                if (OnUpdatePanelEvent != null)
                {
                    OnUpdatePanelEvent(entity);
                }
                string displayName = ImportPath + "/" + importObjName;
                OnSingelProgessCompleteEvent(displayName);
            }
            catch
            {
                ResultList.MediaFaildCount += 1;
                ResultList.RecordReult(importObjName, CommonEnum.ResultTypeEnum.Failed, "MSG_TranResult_Failed_Unknown_Erorr");
            }
        }


        #region Other
        /// <summary>
        /// Resolves a name clash for a top-level folder by updating dirName and deviceCurrDir
        /// through ref.
        /// </summary>
        private void CheckDirectoryExists(string targetPath, ref string dirName, ref string deviceCurrDir)
        {
            if (FileSystem.FileExists(deviceCurrDir))
            {
                ThreadStart handlerWorker = delegate
                {
                    if (OnDirectoryExistsEvent != null)
                    {
                        OnDirectoryExistsEvent();
                        detailCollectedEvent.WaitOne();
                    }

                };
                Thread detailThraed = new Thread(handlerWorker);
                // The caller is asked, and answers by setting IsCover/IsAllCover and then
                // detailCollectedEvent, before the clash is settled; the worker was never started.
                detailThraed.Start();
                detailThraed.Join();
            }
            // This check runs whether or not a clash was found, so a set IsCover is used up by the
            // next folder even if that folder is new.
            if ((IsCover == true)||(IsAllCover == true))
            {
                IsCover = false;
                return;
            }

            // Each attempt rebuilds from the original name, so Album becomes Album(1), then
            // Album(2), never Album(1)(2). The loop stops at the first free path.
            string tmp = dirName;
            int i = 0;
            while (FileSystem.FileExists(deviceCurrDir))
            {
                i++;
                dirName = tmp + "(" + i + ")";
                deviceCurrDir = targetPath + "/" + dirName;
            }

            return;
        }

        /// <summary>
        /// Works like the folder check, but the counter goes before the last dot, and IsCover is
        /// cleared only when a clash exists.
        /// </summary>
        private void CheckFileExists(string targetPath, ref string fileName, ref string deviceCurrFile)
        {
            if (FileSystem.FileExists(deviceCurrFile))
            {
                ThreadStart handlerWorker = delegate
                {
                    if (OnFileExistsEvent != null)
                    {
                        OnFileExistsEvent();
                        detailCollectedEvent.WaitOne();
                    }

                };
                Thread detailThraed = new Thread(handlerWorker);
                // The caller is asked, and answers by setting IsCover/IsAllCover and then
                // detailCollectedEvent, before the clash is settled; the worker was never started.
                detailThraed.Start();
                detailThraed.Join();

                if ((IsCover == true)||(IsAllCover == true))
                {
                    IsCover = false;
                    return;
                }

                string tmp = fileName;
                // song.mp3 becomes song(1).mp3. A name without a dot, such as readme, gets the
                // counter at the end: readme(1). For .profile the dot is at index 0, which gives
                // (1).profile.
                int dotIndex = tmp.LastIndexOf(".");
                if (dotIndex < 0)
                {
                    dotIndex = tmp.Length;
                }
                int i = 0;
                while (FileSystem.FileExists(deviceCurrFile))
                {
                    i++;
                    fileName = tmp.Insert(dotIndex, "(" + i + ")");
                    deviceCurrFile = targetPath + "/" + fileName;
                }
            }

            return;
        }

        /// <summary>
        /// Sums the local byte size of the selection for the free-space check. Paths that are
        /// neither an existing file nor an existing folder add nothing, and a null or empty list
        /// gives 0.
        /// </summary>
        private long TotalSize(List<string> listpath)
        {
            long totalspace = 0;
            if ((listpath != null) && listpath.Count() > 0)
            {
                foreach (string path in listpath)
                {
                    if (File.Exists(path))
                    {
                        FileInfo fi = new FileInfo(path);
                        totalspace += fi.Length;
                    }
                    else if (Directory.Exists(path))
                    {
                        totalspace += TheFolderSize(path);
                    }
                }
            }
            return totalspace;
        }

        /// <summary>
        /// Recursive byte total of every file under SrcPath; folders themselves add nothing. The
        /// Exists checks skip entries that disappear between listing and measuring.
        /// </summary>
        private long TheFolderSize(string SrcPath)
        {
            long totalsize = 0;
            string[] fileList = Directory.GetFiles(SrcPath);
            string[] dirList = Directory.GetDirectories(SrcPath);
            if ((fileList != null) && (fileList.Count() > 0))
            {
                foreach (string file in fileList)
                {
                    if (File.Exists(file))
                    {
                        FileInfo fileinfo = new FileInfo(file);
                        totalsize = totalsize + fileinfo.Length;
                    }
                }
            }

            if ((dirList != null) && (dirList.Count() > 0))
            {
                foreach (string dirpath in dirList)
                {
                    if (Directory.Exists(dirpath))
                    {
                        totalsize += TheFolderSize(dirpath);
                    }
                }
            }
            return totalsize;
        }

        #endregion
    }
}
