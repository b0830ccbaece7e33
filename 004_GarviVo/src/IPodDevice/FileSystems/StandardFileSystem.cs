/*
 * The file system of an iPod in disk mode: a drive whose root holds iPod_Control/iTunes (on Linux a
 * mounted folder is such a drive). DriveLetter is the drive's root with a trailing separator; a path
 * that is not rooted is taken under it, and '\' and '/' are both accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarviVo.Entity;
using IPhoneConnector;
using ToolsHelper.SysLog;
using UsbEject.Library;

namespace GarviVo.IPodDevice.FileSystems
{
    public class StandardFileSystem : DeviceFileSystem
    {
        private readonly DriveInfo _drive;

        public StandardFileSystem()
        {
        }

        private StandardFileSystem(DriveInfo drive)
        {
            _drive = drive;
            DriveLetter = drive.RootDirectory.FullName.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        }

        public override string IPodControlPath
        {
            get { return DriveLetter + "iPod_Control"; }
        }

        /// <summary>The iPod on that drive; null when the drive holds none.</summary>
        public DeviceFileSystem GetDeviceByDrive(DriveInfo drive)
        {
            try
            {
                if (drive.IsReady && Directory.Exists(Path.Combine(Path.Combine(drive.RootDirectory.FullName, "iPod_Control"), "iTunes")))
                {
                    return new StandardFileSystem(drive);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }

        public override DeviceFileSystem GetDevice()
        {
            List<DeviceFileSystem> devices = GetAllDevices();
            return devices.Count > 0 ? devices[0] : null;
        }

        public override List<DeviceFileSystem> GetAllDevices()
        {
            List<DeviceFileSystem> devices = new List<DeviceFileSystem>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                DeviceFileSystem device = GetDeviceByDrive(drive);
                if (device != null)
                {
                    devices.Add(device);
                }
            }
            return devices;
        }

        public override IDeviceInfo QueryDeviceInfo(IPod pod)
        {
            return new StandardDeviceInfo(_drive, IPodControlPath);
        }

        public override IPhone GetProvider()
        {
            return null;
        }

        private string Local(string path)
        {
            path = path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(path) ? path : Path.Combine(DriveLetter, path);
        }

        public override bool FileExists(string path)
        {
            return File.Exists(Local(path)) || Directory.Exists(Local(path));
        }

        public override bool DirectoryExists(string path)
        {
            return Directory.Exists(Local(path));
        }

        public override bool CreateDirectory(string path)
        {
            return Directory.CreateDirectory(Local(path)).Exists;
        }

        public override void DeleteFile(string path)
        {
            File.Delete(Local(path));
        }

        public override void DeleteItem(string path)
        {
            if (Directory.Exists(Local(path)))
            {
                Directory.Delete(Local(path), true);
            }
            else
            {
                File.Delete(Local(path));
            }
        }

        public override void Rename(string olderpath, string newpath)
        {
            if (Directory.Exists(Local(olderpath)))
            {
                Directory.Move(Local(olderpath), Local(newpath));
            }
            else
            {
                File.Move(Local(olderpath), Local(newpath));
            }
        }

        public override long GetFileLength(string path)
        {
            FileInfo file = new FileInfo(Local(path));
            return file.Exists ? file.Length : 0;
        }

        public override List<FileInfoEntity> GetAllFolders(string path)
        {
            return new List<string>(Directory.GetDirectories(Local(path))).ConvertAll(Entity);
        }

        public override List<FileInfoEntity> GetAllFiles(string path)
        {
            return new List<string>(Directory.GetFiles(Local(path))).ConvertAll(Entity);
        }

        private static FileInfoEntity Entity(string path)
        {
            return new FileInfoEntity { FilePath = path, FileName = Path.GetFileName(path) };
        }

        /// <summary>Ends the sync and ejects the volume mounted on the drive.</summary>
        public override void Eject()
        {
            EndSync();
            string drive = DriveLetter.TrimEnd('/', '\\');
            foreach (Volume volume in new VolumeDeviceClass().Devices)
            {
                if (string.Equals(volume.LogicalDrive, drive, StringComparison.OrdinalIgnoreCase))
                {
                    string veto = volume.Eject();
                    if (veto != null)
                    {
                        LogMessager.Write("Eject " + drive + ": " + veto, LogMessager.LogMessageType.Error);
                    }
                    return;
                }
            }
            LogMessager.Write("Eject " + drive + ": no volume found", LogMessager.LogMessageType.Error);
        }

        protected override Stream OpenRead(string path)
        {
            return File.OpenRead(Local(path));
        }

        protected override Stream OpenWrite(string path)
        {
            return File.Create(Local(path));
        }
    }
}
