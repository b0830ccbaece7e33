/*
 * The device's music database: iTunesCDB on iOS devices (the "mhbd" header as it is, the data sets
 * after it zlib-compressed) or iTunesDB. Parse copies it from the device and reads it; Save writes
 * it back (records nobody changed come out as read), compresses it for iTunesCDB, puts it on the
 * device and, for iOS 3 and 4, brings the iTunes Library.itlp databases up to date.
 * The HashAB signature that newer models check comes from a stand-in (stubs/hashab).
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarviVo.Exceptions;
using GarviVo.Parsers.iTunesCDB;
using Ionic.Zlib;

namespace GarviVo.Parsers.iTunesDB
{
    public class MusicDatabase
    {
        private IPod _iPod;
        private string _devicePath;
        private bool _compressed;

        internal IPod IPod { get { return _iPod; } }

        public MusicDatabase(IPod pod)
        {
            _iPod = pod;
        }

        public DatabaseRoot DatabaseRoot { get; private set; }
        public TrackList TracksList { get; private set; }
        public PlaylistList PlaylistsList { get; private set; }
        public bool IsDirty { get; set; }

        /// <summary>Ids of the tracks and playlists removed since the last iOS 5 sync, which AirSync names in its sync plist.</summary>
        internal readonly List<long> RemovedTrackIds = new List<long>(), RemovedPlaylistIds = new List<long>();
        internal DateTime ParsedTime { get; private set; }
        public CompatibilityType Compatibility { get; set; }

        public void Parse()
        {
            string folder = _iPod.FileSystem.ITunesFolderPath;
            _devicePath = Path.Combine(folder, "iTunesCDB");
            _compressed = _iPod.DeviceInfo.IsIosDevice && _iPod.FileSystem.FileExists(_devicePath);
            if (!_compressed)
            {
                _devicePath = Path.Combine(folder, "iTunesDB");
                if (!_iPod.FileSystem.FileExists(_devicePath))
                    throw new InvalidIPodDriveException("MSG_COM_Device_Database_Not_Exist", new string[] { _iPod.DeviceInfo.DeviceName });
            }
            string local = Path.Combine(_iPod.Session.TempFilesPath, Path.GetFileName(_devicePath));
            _iPod.FileSystem.CopyFileFromDevice(_devicePath, local);
            byte[] data = File.ReadAllBytes(local);
            if (_compressed)
            {
                int headerSize = BitConverter.ToInt32(data, 4);
                byte[] body = ZlibStream.UncompressBuffer(Slice(data, headerSize, data.Length - headerSize));
                data = Concat(Slice(data, 0, headerSize), body);
            }

            DatabaseRoot root = new DatabaseRoot();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
                root.Read(_iPod, reader);
            DatabaseRoot = root;
            TracksList = root.GetTrackList();
            PlaylistsList = root.GetPlaylistList();
            if (TracksList == null || PlaylistsList == null)
                throw new InvalidDataException("The database has no track or playlist list.");
            foreach (PlaylistList list in AllPlaylistLists())
                list.ResolveTracks(TracksList);
            foreach (Track track in TracksList)
                track.FileIsExist = !string.IsNullOrEmpty(track.FilePath)
                    && _iPod.FileSystem.FileExists(Path.Combine(_iPod.FileSystem.DriveLetter, track.FilePath));
            Compatibility = CompatibilityType.Compatible;
            ParsedTime = DateTime.Now;
            IsDirty = false;
        }

        internal IEnumerable<PlaylistList> AllPlaylistLists()
        {
            yield return PlaylistsList;
            PlaylistList podcasts = DatabaseRoot.GetPlaylistListV2();
            if (podcasts != null)
                yield return podcasts;
        }

        public void AssertIsWritable()
        {
            if (Compatibility != CompatibilityType.Compatible)
                throw new UnsupportedITunesVersionException("MSG_Device_Database_Not_Writable", Compatibility, _iPod.DeviceInfo.DeviceName);
        }

        public void Save()
        {
            AssertIsWritable();
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                DatabaseRoot.Write(writer);
                writer.Flush();
                data = stream.ToArray();
            }
            if (_compressed)
            {
                int headerSize = DatabaseRoot.HeaderSize;
                data = Concat(Slice(data, 0, headerSize), ZlibStream.CompressBuffer(Slice(data, headerSize, data.Length - headerSize)));
            }
            string local = Path.Combine(_iPod.Session.TempFilesPath, Path.GetFileName(_devicePath) + ".new");
            File.WriteAllBytes(local, data);
            _iPod.FileSystem.CopyFileToDevice(local, _devicePath);

            string version = _iPod.DeviceInfo.Version ?? string.Empty;
            if (_iPod.DeviceInfo.IsIosDevice && (version.StartsWith("3.") || version.StartsWith("4."))
                && _iPod.FileSystem.FileExists(Path.Combine(_iPod.FileSystem.ITunesFolderPath, "iTunes Library.itlp", "Library.itdb")))
            {
                new SqliteTables_4(_iPod).Update(TracksList);
            }
            IsDirty = false;
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
