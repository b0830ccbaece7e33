/*
 * The path API every job uses to reach a device's storage. A registered instance with no device
 * behind it is a prototype: GetDevice/GetAllDevices give the instances of the devices present.
 * Copies go chunk by chunk and report each chunk through FileCopyProgress (size of the file, bytes
 * copied so far, bytes of this chunk). Callers mix '\' and '/' in paths; subclasses accept both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GarviVo.Entity;
using IPhoneConnector;

namespace GarviVo.IPodDevice.FileSystems
{
    public delegate void FileCopyProgressHandler(long totalsize, long copiedsize, int byteCopy);

    public abstract class DeviceFileSystem
    {
        private const int ChunkSize = 128 * 1024;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public event FileCopyProgressHandler FileCopyProgress;
        /// <summary>Raised when the sync is cancelled on the device's side.</summary>
        public event EventHandler SyncCancelled;

        public IPod IPod { get; set; }

        /// <summary>Root that device paths are appended to: "/" on iOS, the drive's root in disk mode.</summary>
        public string DriveLetter { get; protected set; }

        public abstract string IPodControlPath { get; }

        public string ITunesFolderPath
        {
            get { return IPodControlPath + "/iTunes"; }
        }

        public string ITunesSDPath
        {
            get { return ITunesFolderPath + "/iTunesSD"; }
        }

        public bool IsSyncing { get; private set; }

        public abstract DeviceFileSystem GetDevice();
        public abstract List<DeviceFileSystem> GetAllDevices();
        public abstract IDeviceInfo QueryDeviceInfo(IPod pod);
        /// <summary>The IPhone behind an iOS device; null in disk mode.</summary>
        public abstract IPhone GetProvider();

        public abstract bool FileExists(string path);
        public abstract bool DirectoryExists(string path);
        public abstract bool CreateDirectory(string path);
        public abstract void DeleteFile(string path);
        /// <summary>Deletes a file, or a folder with everything in it.</summary>
        public abstract void DeleteItem(string path);
        public abstract void Rename(string olderpath, string newpath);
        public abstract long GetFileLength(string path);
        public abstract List<FileInfoEntity> GetAllFolders(string path);
        public abstract List<FileInfoEntity> GetAllFiles(string path);
        public abstract void Eject();

        protected abstract Stream OpenRead(string path);
        protected abstract Stream OpenWrite(string path);

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            Copy(OpenRead(devicePath), File.Create(localPath));
        }

        public void CopyFileToDevice(string localPath, string devicePath)
        {
            Copy(File.OpenRead(localPath), OpenWrite(devicePath));
        }

        /// <summary>Copies a file within this device.</summary>
        public void CopyFile(string sourcePath, string targetPath)
        {
            Copy(OpenRead(sourcePath), OpenWrite(targetPath));
        }

        /// <summary>Copies sourcePath of another device (its provider, or its drive in disk mode) to targetPath here.</summary>
        public void CopyFileDeviceBetween(string sourcePath, string targetPath, string sourceDrive, string targetDrive, IPhone sourceProvider)
        {
            sourcePath = OnDrive(sourceDrive, sourcePath);
            Stream source = sourceProvider != null ? IPhoneFileSystem.OpenFile(sourceProvider, sourcePath, OpenMode.Read) : File.OpenRead(sourcePath);
            Copy(source, OpenWrite(OnDrive(targetDrive, targetPath)));
        }

        private static string OnDrive(string drive, string path)
        {
            if (string.IsNullOrEmpty(drive) || path.StartsWith(drive))
            {
                return path;
            }
            return drive.TrimEnd('/', '\\') + "/" + path.TrimStart('/', '\\');
        }

        private void Copy(Stream source, Stream target)
        {
            using (source)
            using (target)
            {
                long total = source.Length, copied = 0;
                byte[] buffer = new byte[ChunkSize];
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, count);
                    copied += count;
                    if (FileCopyProgress != null)
                    {
                        FileCopyProgress(total, copied, count);
                    }
                }
            }
        }

        protected void OnSyncCancelled()
        {
            if (SyncCancelled != null)
            {
                SyncCancelled(this, EventArgs.Empty);
            }
        }

        /// <summary>Marks the device as being written; jobs call it before they start and EndSync (maybe more than once) after.</summary>
        public virtual void StartSync()
        {
            IsSyncing = true;
        }

        public virtual void EndSync()
        {
            IsSyncing = false;
        }

        /// <summary>Takes the device for one writer; ReleaseLock gives it back (a release without a lock does nothing).</summary>
        public void AcquireLock()
        {
            _lock.Wait();
        }

        public void ReleaseLock()
        {
            if (_lock.CurrentCount == 0)
            {
                _lock.Release();
            }
        }
    }
}
