/*
 * The track list ("mhlt") of the database. Add turns a NewTrack into a track: it refuses when the
 * files queued for the device (transTotalSize) exceed the device's free space, and when a track of
 * the same title, artist, album and kind with the same length is already there; it then gives the
 * track an id, a persistent id and a device path under iTunes_Control/Music/Fnn (books under
 * Books/), puts it into the master playlists and marks the database dirty. The caller copies
 * SrcFilePath to FilePath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.Databinding;
using GarviVo.DataTypes;
using GarviVo.Exceptions;

namespace GarviVo.Parsers.iTunesDB
{
    public class TrackList : IEnumerable<Track>
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private IPod _iPod;
        private byte[] _head;
        private List<Track> _tracks = new List<Track>();
        private Random _random = new Random();

        internal void Read(IPod iPod, BinaryReader reader)
        {
            _iPod = iPod;
            _head = DbBytes.ReadHeader(reader, "mhlt");
            int count = DbBytes.Get32(_head, 8);
            for (int i = 0; i < count; i++)
            {
                Track track = new Track();
                track.Read(iPod, reader);
                _tracks.Add(track);
            }
        }

        internal void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, _tracks.Count);
            writer.Write(_head);
            foreach (Track track in _tracks)
                track.Write(writer);
        }

        internal int GetSectionSize()
        {
            return _head.Length + _tracks.Sum(t => t.GetSectionSize());
        }

        public int Count { get { return _tracks.Count; } }

        public DataBoundList<Track> BindingList { get { return new DataBoundList<Track>(_tracks); } }

        public Track Add(NewTrack item, bool ignoreDuplicates, long transTotalSize)
        {
            return Add(item, ignoreDuplicates, transTotalSize, null);
        }

        /// <param name="spod">The device the file comes from, or null for a local file.</param>
        public Track Add(NewTrack newTrack, bool ignoreDuplicates, long transTotalSize, IPod spod)
        {
            if (transTotalSize > _iPod.DeviceInfo.TotalDataAvailable)
                throw new OutOfDiskSpaceException("MSG_TranResult_Failed_Device_OutofSpace", _iPod.DeviceInfo.DeviceName);

            MediaType kind = newTrack.DBMediaType == null ? (newTrack.IsVideo ? MediaType.Video : MediaType.Audio)
                                                          : (MediaType)(int)newTrack.DBMediaType;
            if (!ignoreDuplicates)
            {
                Track existing = _tracks.Find(t => Same(t.Title, newTrack.Title) && Same(t.Artist, newTrack.Artist)
                    && Same(t.Album, newTrack.Album) && t.MediaType == kind
                    && (t.Length == null || newTrack.Length == 0 || Math.Abs((long)t.Length.MilliSeconds - newTrack.Length) < 1000));
                if (existing != null)
                    throw new TrackAlreadyExistsException(existing, "MSG_TranResult_Skiped_Existed", newTrack.Title);
            }

            long size = 0;
            if (spod != null)
                size = spod.FileSystem.GetFileLength(Path.Combine(spod.FileSystem.DriveLetter, newTrack.FilePath));
            else if (File.Exists(newTrack.FilePath))
                size = new FileInfo(newTrack.FilePath).Length;

            Track track = new Track(_tracks.Count > 0 ? _tracks[0].HeaderSize : Track.DefaultHeaderSize);
            track.Id = _tracks.Count == 0 ? 1 : _tracks.Max(t => t.Id) + 1;
            track.DBId = (_iPod.IdGenerator ?? new IdGenerator(_iPod)).GetNewId();
            track.Title = string.IsNullOrEmpty(newTrack.Title) ? Path.GetFileNameWithoutExtension(newTrack.FilePath) : newTrack.Title;
            track.Artist = newTrack.Artist;
            track.Album = newTrack.Album;
            track.AlbumArtist = newTrack.AlbumArtist;
            track.Genre = newTrack.Genre;
            track.Composer = newTrack.Composer;
            track.Comment = newTrack.Comments;
            track.FileType = FileTypeName(Path.GetExtension(newTrack.FilePath));
            track.MediaType = kind;
            track.IsVideo = newTrack.IsVideo;
            track.Bitrate = newTrack.Bitrate;
            track.SampleRate = (uint)newTrack.SampleRate;
            track.AudioChannels = newTrack.AudioChannels;
            track.TrackNumber = newTrack.TrackNumber;
            track.AlbumTrackCount = newTrack.AlbumTrackCount;
            track.Year = newTrack.Year;
            track.DiscNumber = newTrack.DiscNumber;
            track.TotalDiscCount = newTrack.TotalDiscCount;
            track.PlayCount = newTrack.PlayCount;
            track.Rating = new IPodRating((uint)Math.Max(0, newTrack.Rating * 20));
            track.DateLastPlayed = new IPodDateTime(newTrack.LastPlayedInt);
            track.DateAdded = new IPodDateTime(DateTime.Now);
            track.DateLastModified = track.DateAdded;
            track.FileSize = new IPodTrackSize((uint)size);
            track.Length = new IPodTrackLength(newTrack.Length);
            track.PodcastFlag = kind == MediaType.Podcast || kind == MediaType.VideoPodcast;
            track.RememberPlaybackPosition = track.PodcastFlag || kind == MediaType.Audiobook;
            track.FilePath = DevicePath(newTrack);
            track.SrcFilePath = newTrack.FilePath;

            _tracks.Add(track);
            foreach (PlaylistList list in _iPod.ITunesDB.AllPlaylistLists())
                if (list.Master != null)
                    list.Master.AddTrack(track);
            if (!string.IsNullOrEmpty(newTrack.ArtworkFile) && File.Exists(newTrack.ArtworkFile) && _iPod.ArtworkDB != null)
                _iPod.ArtworkDB.AddArtwork(track, newTrack.ArtworkFile);
            _iPod.ITunesDB.IsDirty = true;
            return track;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static string FileTypeName(string ext)
        {
            switch ((ext ?? string.Empty).ToLowerInvariant())
            {
                case ".mp3": return "MPEG audio file";
                case ".m4a": case ".aac": return "AAC audio file";
                case ".m4r": return "Ringtone";
                case ".m4b": return "Audiobook";
                case ".wav": return "WAV audio file";
                case ".m4v": case ".mp4": case ".mov": return "MPEG-4 video file";
                case ".epub": return "Book";
                case ".pdf": return "PDF document";
                default: return ext.TrimStart('.').ToUpperInvariant() + " file";
            }
        }

        /// <summary>
        /// A free name of four letters in a music folder F00 to F49 (F19 on classic iPods).
        /// </summary>
        private string DevicePath(NewTrack newTrack)
        {
            if (!string.IsNullOrEmpty(newTrack.BookFileName))
                return "Books/" + newTrack.BookFileName;
            string ext = Path.GetExtension(newTrack.FilePath).ToLowerInvariant();
            int folders = _iPod.DeviceInfo.IsIosDevice ? 50 : 20;
            while (true)
            {
                string folder = string.Format("iTunes_Control/Music/F{0:00}", _random.Next(folders));
                string name = new string(Enumerable.Range(0, 4).Select(i => Letters[_random.Next(Letters.Length)]).ToArray());
                string path = folder + "/" + name + ext;
                if (_tracks.Any(t => string.Equals(t.FilePath, path, StringComparison.OrdinalIgnoreCase)))
                    continue;
                string full = Path.Combine(_iPod.FileSystem.DriveLetter, path);
                if (_iPod.FileSystem.FileExists(full))
                    continue;
                string dir = Path.Combine(_iPod.FileSystem.DriveLetter, folder);
                if (!_iPod.FileSystem.DirectoryExists(dir))
                    _iPod.FileSystem.CreateDirectory(dir);
                return path;
            }
        }

        /// <summary>
        /// Takes the track out of the database and every playlist and deletes its file (a book's folder).
        /// </summary>
        public bool Remove(Track trackItem)
        {
            if (!_tracks.Remove(trackItem))
                return false;
            _iPod.ITunesDB.RemovedTrackIds.Add(trackItem.DBId);
            foreach (PlaylistList list in _iPod.ITunesDB.AllPlaylistLists())
                list.RemoveTrackEverywhere(trackItem);
            if (_iPod.ArtworkDB != null)
                _iPod.ArtworkDB.RemoveArtwork(trackItem);
            string full = Path.Combine(_iPod.FileSystem.DriveLetter, trackItem.FilePath ?? string.Empty);
            if (!string.IsNullOrEmpty(trackItem.FilePath) && (_iPod.FileSystem.FileExists(full) || _iPod.FileSystem.DirectoryExists(full)))
                _iPod.FileSystem.DeleteItem(full);
            _iPod.ITunesDB.IsDirty = true;
            return true;
        }

        public Track FindByDBId(long dBId)
        {
            return _tracks.Find(t => t.DBId == dBId);
        }

        internal Track FindById(int id)
        {
            return _tracks.Find(t => t.Id == id);
        }

        public List<Track> FindAll(Predicate<Track> match)
        {
            return _tracks.FindAll(match);
        }

        public IEnumerator<Track> GetEnumerator()
        {
            return _tracks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
