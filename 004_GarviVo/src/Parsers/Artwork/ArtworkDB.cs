/*
 * The artwork database (iTunes_Control/Artwork/ArtworkDB, "mhfd") and its .ithmb image files.
 * Data sets: 1 image list ("mhli" of "mhii", one per track, each with one "mhni" per format that
 * names its .ithmb file, offset and size), 2 album list (kept as read), 3 file list ("mhlf" of
 * "mhif": format id and image size). Images are RGB565 little-endian, one file F<format>_1.ithmb
 * per format. AddArtwork scales the picture to every format the device supports (or the database
 * already uses) and appends it to the files; Save puts the database and changed files back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Util;

namespace GarviVo.Parsers.Artwork
{
    public class ArtworkDB
    {
        private IPod _iPod;
        private byte[] _head;
        private List<ListContainerHeader> _dataSets = new List<ListContainerHeader>();
        private HashSet<string> _changedFiles = new HashSet<string>();
        private string _folder;
        private string _deviceFolder;
        private string _databaseName;

        public ArtworkDB(IPod pod) : this(pod, Path.Combine(pod.FileSystem.IPodControlPath, "Artwork"), "ArtworkDB")
        {
        }

        internal ArtworkDB(IPod pod, string deviceFolder, string databaseName)
        {
            _iPod = pod;
            _deviceFolder = deviceFolder;
            _databaseName = databaseName;
        }

        public bool IsDirty { get; set; }

        internal List<ArtworkImage> Images { get { return ImageList.Images; } }

        private ImageListContainer ImageList
        {
            get { return (ImageListContainer)_dataSets.First(d => d.Child is ImageListContainer).Child; }
        }

        private FileListContainer FileList
        {
            get { return (FileListContainer)_dataSets.First(d => d.Child is FileListContainer).Child; }
        }

        internal ListContainerHeader DataSet(int type)
        {
            return _dataSets.FirstOrDefault(d => d.Type == type);
        }

        public void Parse()
        {
            // Changed .ithmb files wait for Save in a folder of their own, not in the session's:
            // IPod.SaveChanges empties that after the music database is written, before this one.
            _folder = Path.Combine(GlobalTools.GetAppDataTempPath(), "Artwork-" + Guid.NewGuid().ToString("N"));
            string device = Path.Combine(_deviceFolder, _databaseName);
            byte[] data;
            if (_iPod.FileSystem.FileExists(device))
            {
                string local = Path.Combine(_iPod.Session.TempFilesPath, _databaseName);
                _iPod.FileSystem.CopyFileFromDevice(device, local);
                data = File.ReadAllBytes(local);
            }
            else
            {
                data = EmptyDatabase();
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                _head = DbBytes.ReadHeader(reader, "mhfd");
                int count = DbBytes.Get32(_head, 20);
                for (int i = 0; i < count; i++)
                {
                    ListContainerHeader dataSet = new ListContainerHeader(ChildFor);
                    dataSet.Read(_iPod, reader);
                    _dataSets.Add(dataSet);
                }
            }
            if (_iPod.ITunesDB != null && _iPod.ITunesDB.TracksList != null)
                foreach (ArtworkImage image in Images)
                {
                    Track track = _iPod.ITunesDB.TracksList.FindByDBId(image.SongId);
                    if (track != null)
                        track.Artwork.AddRange(image.Formats);
                }
            IsDirty = false;
        }

        private static BaseDatabaseElement ChildFor(ListContainerHeader header)
        {
            switch (header.Type)
            {
                case 1: return new ImageListContainer(header);
                case 3: return new FileListContainer(header);
                default: return new UnknownListContainer(header);
            }
        }

        private static byte[] EmptyDatabase()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                byte[] head = DbBytes.NewHeader("mhfd", 0x84);
                DbBytes.Set32(head, 16, 2);
                DbBytes.Set32(head, 20, 3);
                DbBytes.Set32(head, 28, 100);
                writer.Write(head);
                string[] lists = { "mhli", "mhla", "mhlf" };
                for (int i = 0; i < 3; i++)
                {
                    byte[] set = DbBytes.NewHeader("mhsd", 0x60);
                    DbBytes.Set32(set, 8, 0x60 + 0x5C);
                    DbBytes.Set16(set, 12, i + 1);
                    writer.Write(set);
                    writer.Write(DbBytes.NewHeader(lists[i], 0x5C));
                }
                writer.Flush();
                byte[] data = stream.ToArray();
                DbBytes.Set32(data, 8, data.Length);
                return data;
            }
        }

        /// <summary>
        /// Formats the device supports, else the ones the database already holds.
        /// </summary>
        internal List<SupportedArtworkFormat> Formats
        {
            get
            {
                List<SupportedArtworkFormat> formats = _iPod.DeviceInfo.SupportedArtworkFormats;
                if (formats != null && formats.Count > 0)
                    return formats;
                return Images.SelectMany(i => i.Formats).GroupBy(f => f.FormatId)
                             .Select(g => new SupportedArtworkFormat(g.Key, g.First().Width, g.First().Height)).ToList();
            }
        }

        public void AddArtwork(Track track, string imageFile)
        {
            List<SupportedArtworkFormat> formats = Formats;
            if (formats.Count == 0)
                return;
            RemoveArtwork(track);
            int id = Math.Max(DbBytes.Get32(_head, 28), Images.Count == 0 ? 100 : Images.Max(i => i.Id) + 1);
            ArtworkImage image = ArtworkImage.Create(id, track.DBId, (int)new FileInfo(imageFile).Length);
            using (Image source = Image.FromFile(imageFile))
                foreach (SupportedArtworkFormat format in formats)
                {
                    string name = string.Format("F{0}_1.ithmb", format.FormatId);
                    string local = LocalFile(name);
                    byte[] pixels = format.Encode(source);
                    int offset = (int)new FileInfo(local).Length;
                    using (FileStream stream = new FileStream(local, FileMode.Append))
                        stream.Write(pixels, 0, pixels.Length);
                    _changedFiles.Add(name);
                    image.AddFormat(new IPodImageFormat(format.FormatId, ":" + name, offset, pixels.Length, format.Width, format.Height));
                    FileList.Ensure(format);
                }
            Images.Add(image);
            DbBytes.Set32(_head, 28, id + 1);
            track.Artwork.Clear();
            track.Artwork.AddRange(image.Formats);
            track.ArtworkIdLink = (uint)id;
            track.HasArtwork = 1;
            IsDirty = true;
        }

        public void RemoveArtwork(Track track)
        {
            if (Images.RemoveAll(i => i.SongId == track.DBId) > 0)
            {
                track.Artwork.Clear();
                IsDirty = true;
            }
        }

        private string LocalFile(string name)
        {
            string local = Path.Combine(_folder, name);
            Directory.CreateDirectory(_folder);
            if (!File.Exists(local))
            {
                string device = Path.Combine(_deviceFolder, name);
                if (_iPod.FileSystem.FileExists(device))
                    _iPod.FileSystem.CopyFileFromDevice(device, local);
                else
                    File.WriteAllBytes(local, new byte[0]);
            }
            return local;
        }

        public void Save()
        {
            if (!_iPod.FileSystem.DirectoryExists(_deviceFolder))
                _iPod.FileSystem.CreateDirectory(_deviceFolder);
            foreach (string name in _changedFiles)
                _iPod.FileSystem.CopyFileToDevice(Path.Combine(_folder, name), Path.Combine(_deviceFolder, name));
            _changedFiles.Clear();
            string local = Path.Combine(_iPod.Session.TempFilesPath, _databaseName + ".new");
            using (BinaryWriter writer = new BinaryWriter(File.Create(local)))
            {
                DbBytes.Set32(_head, 8, _head.Length + _dataSets.Sum(d => d.GetSectionSize()));
                DbBytes.Set32(_head, 20, _dataSets.Count);
                writer.Write(_head);
                foreach (ListContainerHeader dataSet in _dataSets)
                    dataSet.Write(writer);
            }
            _iPod.FileSystem.CopyFileToDevice(local, Path.Combine(_deviceFolder, _databaseName));
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
            IsDirty = false;
        }
    }

    /// <summary>
    /// A thumbnail size the device shows: format (correlation) id, width and height; the pixels
    /// are RGB565 little-endian.
    /// </summary>
    public class SupportedArtworkFormat
    {
        public SupportedArtworkFormat(int formatId, int width, int height)
        {
            FormatId = formatId;
            Width = width;
            Height = height;
        }

        public int FormatId { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int ImageSize { get { return Width * Height * 2; } }

        internal byte[] Encode(Image source)
        {
            byte[] pixels = new byte[ImageSize];
            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.DrawImage(source, 0, 0, Width, Height);
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        int value = ((c.R >> 3) << 11) | ((c.G >> 2) << 5) | (c.B >> 3);
                        pixels[(y * Width + x) * 2] = (byte)value;
                        pixels[(y * Width + x) * 2 + 1] = (byte)(value >> 8);
                    }
            }
            return pixels;
        }
    }

    /// <summary>
    /// One stored thumbnail of an image: its format, the .ithmb file (":F3001_1.ithmb"), offset and
    /// size there, and its size in pixels.
    /// </summary>
    public class IPodImageFormat
    {
        public IPodImageFormat(int formatId, string fileName, int offset, int size, int width, int height)
        {
            FormatId = formatId;
            FileName = fileName;
            Offset = offset;
            Size = size;
            Width = width;
            Height = height;
        }

        public int FormatId { get; private set; }
        public string FileName { get; private set; }
        public int Offset { get; private set; }
        public int Size { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }
}
