/*
 * The file system of an iOS device, over the AFC connection of its IPhone (the media partition, or
 * the root file system when Phone is set to the device's JailbreakIPhone). Paths are device paths;
 * '\' is taken as '/' and a missing leading '/' is added. FileExists is true for folders too.
 * Connected devices are learnt from IPhoneConnectionListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarviVo.Entity;
using IPhoneConnector;

namespace GarviVo.IPodDevice.FileSystems
{
    public class IPhoneFileSystem : DeviceFileSystem
    {
        public IPhoneFileSystem()
        {
            DriveLetter = "/";
        }

        public IPhoneFileSystem(IPhone phone)
            : this()
        {
            Phone = phone;
        }

        public IPhone Phone { get; set; }

        public override string IPodControlPath
        {
            get { return "/iTunes_Control"; }
        }

        public IPhoneFileSystem Clone()
        {
            return (IPhoneFileSystem)MemberwiseClone();
        }

        public override DeviceFileSystem GetDevice()
        {
            List<DeviceFileSystem> devices = GetAllDevices();
            return devices.Count > 0 ? devices[0] : null;
        }

        public override List<DeviceFileSystem> GetAllDevices()
        {
            return IPhoneConnectionListener.ConnectedPhones.ConvertAll(phone => (DeviceFileSystem)new IPhoneFileSystem(phone));
        }

        public override IDeviceInfo QueryDeviceInfo(IPod pod)
        {
            Phone.RefreshAppUsage();
            return new IPhoneDeviceInfo(Phone);
        }

        public override IPhone GetProvider()
        {
            return Phone;
        }

        internal static string Normalize(string path)
        {
            path = "/" + path.Replace('\\', '/').TrimStart('/');
            while (path.Contains("//"))
            {
                path = path.Replace("//", "/");
            }
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public override bool FileExists(string path)
        {
            return Phone.ItemExists(Normalize(path));
        }

        public override bool DirectoryExists(string path)
        {
            return Phone.GetFileInfo(Normalize(path)).Type == FileType.Directory;
        }

        /// <summary>Creates the folder and any missing parent; true when it exists afterwards.</summary>
        public override bool CreateDirectory(string path)
        {
            path = Normalize(path);
            if (path == "/" || DirectoryExists(path))
            {
                return true;
            }
            if (!CreateDirectory(path.Substring(0, path.LastIndexOf('/'))))
            {
                return false;
            }
            try
            {
                Phone.CreateDirectory(path);
            }
            catch (IOException)
            {
            }
            return DirectoryExists(path);
        }

        public override void DeleteFile(string path)
        {
            Phone.DeleteFile(Normalize(path));
        }

        public override void DeleteItem(string path)
        {
            Phone.DeleteItem(Normalize(path));
        }

        public override void Rename(string olderpath, string newpath)
        {
            Phone.Rename(Normalize(olderpath), Normalize(newpath));
        }

        public override long GetFileLength(string path)
        {
            return Phone.GetFileInfo(Normalize(path)).Size;
        }

        public override List<FileInfoEntity> GetAllFolders(string path)
        {
            return List(path, DirectoryItems.Folders);
        }

        public override List<FileInfoEntity> GetAllFiles(string path)
        {
            return List(path, DirectoryItems.Files);
        }

        private List<FileInfoEntity> List(string path, DirectoryItems items)
        {
            return Phone.GetItemsInDirectory(Normalize(path), items).ConvertAll(item => new FileInfoEntity { FilePath = item.Path, FileName = item.Name });
        }

        /// <summary>The PC does not eject an iOS device: ending the sync is all there is to do.</summary>
        public override void Eject()
        {
            EndSync();
        }

        protected override Stream OpenRead(string path)
        {
            return OpenFile(Phone, path, OpenMode.Read);
        }

        protected override Stream OpenWrite(string path)
        {
            return OpenFile(Phone, path, OpenMode.WriteNew);
        }

        internal static Stream OpenFile(IPhone phone, string path, OpenMode mode)
        {
            IPhoneFile file = new IPhoneFile(phone, Normalize(path), mode);
            if (file._openState != 0)
            {
                throw new IOException(string.Format("Cannot open {0} on the device (AFC error {1})", path, file._openState));
            }
            return new IPhoneFileStream(file);
        }

        /// <summary>An open device file as a forward-only Stream.</summary>
        private class IPhoneFileStream : Stream
        {
            private readonly IPhoneFile _file;
            private long _position;

            public IPhoneFileStream(IPhoneFile file)
            {
                _file = file;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { return _file.Length; } }
            public override long Position { get { return _position; } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = _file.Read(buffer, offset, count);
                _position += read;
                return read;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _file.Write(buffer, offset, count);
                _position += count;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _file.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
