/*
 * One track record ("mhit") and its string data objects. Numbers live in the raw header at their
 * offsets; strings in the data objects by type (1 title, 2 location, 3 album, 4 artist, 5 genre,
 * 6 file type, 8 comment, 12 composer, 14 description, 22 album artist, 23 sort artist). The
 * location is kept as ":iTunes_Control:Music:F00:ABCD.mp3" and shown as a device-relative path.
 * A string the record lacks reads as empty (the library's lookups take every name as a string);
 * setting an empty one removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.DataTypes;
using GarviVo.Parsers.Artwork;

namespace GarviVo.Parsers.iTunesDB
{
    public class Track : BaseDatabaseElement
    {
        internal const int DefaultHeaderSize = 0x184;
        private byte[] _head;
        private List<BaseMHODElement> _mhods = new List<BaseMHODElement>();
        internal IPodTrackSize _fileSize;
        internal IPodTrackLength _trackLength;
        private IPodRating _rating;
        private List<IPodImageFormat> _artwork;

        public Track()
        {
            _head = DbBytes.NewHeader("mhit", DefaultHeaderSize);
            DbBytes.Set32(_head, 20, 1);
            DbBytes.Set8(_head, 164, 2);
            _fileSize = new IPodTrackSize(0);
            _trackLength = new IPodTrackLength(0);
        }

        internal Track(int headerSize) : this()
        {
            _head = DbBytes.NewHeader("mhit", Math.Max(headerSize, DefaultHeaderSize));
            DbBytes.Set32(_head, 20, 1);
            DbBytes.Set8(_head, 164, 2);
        }

        #region read / write

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            long start = reader.BaseStream.Position;
            _head = DbBytes.ReadHeader(reader, "mhit");
            int count = DbBytes.Get32(_head, 12);
            for (int i = 0; i < count; i++)
                _mhods.Add(MHODFactory.Read(iPod, reader));
            reader.BaseStream.Position = start + DbBytes.Get32(_head, 8);
            _fileSize = new IPodTrackSize((uint)DbBytes.Get32(_head, 36));
            _trackLength = new IPodTrackLength((uint)DbBytes.Get32(_head, 40));
        }

        internal override void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, GetSectionSize());
            DbBytes.Set32(_head, 12, _mhods.Count);
            if (_fileSize != null) DbBytes.Set32(_head, 36, (int)_fileSize.ByteCount);
            if (_trackLength != null) DbBytes.Set32(_head, 40, (int)_trackLength.MilliSeconds);
            if (_rating != null) DbBytes.Set8(_head, 31, (int)_rating.ITunesRating);
            writer.Write(_head);
            foreach (BaseMHODElement mhod in _mhods)
                mhod.Write(writer);
        }

        internal override int GetSectionSize()
        {
            return _head.Length + _mhods.Sum(m => m.GetSectionSize());
        }

        private string GetString(int type)
        {
            StringMHOD mhod = _mhods.OfType<StringMHOD>().FirstOrDefault(m => m.Type == type);
            return mhod == null ? string.Empty : mhod.Data;
        }

        private void SetString(int type, string value)
        {
            StringMHOD mhod = _mhods.OfType<StringMHOD>().FirstOrDefault(m => m.Type == type);
            if (string.IsNullOrEmpty(value))
            {
                if (mhod != null) _mhods.Remove(mhod);
            }
            else if (mhod != null)
            {
                if (mhod.Data != value) mhod.Data = value;
            }
            else
            {
                _mhods.Add(UnicodeMHOD.Create(type, value));
            }
        }

        private uint U32(int offset) { return (uint)DbBytes.Get32(_head, offset); }

        private IPodDateTime Date(int offset) { return new IPodDateTime(U32(offset)); }

        #endregion

        internal int HeaderSize { get { return _head.Length; } }

        #region identity and location

        public int Id { get { return DbBytes.Get32(_head, 16); } set { DbBytes.Set32(_head, 16, value); } }

        public long DBId { get { return DbBytes.Get64(_head, 112); } set { DbBytes.Set64(_head, 112, value); DbBytes.Set64(_head, 168, value); } }

        /// <summary>
        /// Device-relative path, e.g. iTunes_Control/Music/F00/ABCD.mp3.
        /// </summary>
        public string FilePath
        {
            get
            {
                string location = GetString(2);
                return location.Replace(':', '/').TrimStart('/');
            }
            set { SetString(2, value == null ? null : ":" + value.Replace('\\', '/').TrimStart('/').Replace('/', ':')); }
        }

        /// <summary>
        /// The local file an import copies to FilePath.
        /// </summary>
        public string SrcFilePath { get; set; }

        public bool FileIsExist { get; set; }

        public string FileIsExistImg { get { return FileIsExist ? string.Empty : "Images/FileNotExist.png"; } }

        public string PurchasesArtworkPath { get; set; }

        #endregion

        #region strings

        public string Title { get { return GetString(1); } set { SetString(1, value); } }
        public string Album { get { return GetString(3); } set { SetString(3, value); } }
        public string Artist { get { return GetString(4); } set { SetString(4, value); } }
        public string Genre { get { return GetString(5); } set { SetString(5, value); } }
        public string FileType { get { return GetString(6); } set { SetString(6, value); } }
        public string Comment { get { return GetString(8); } set { SetString(8, value); } }
        public string Composer { get { return GetString(12); } set { SetString(12, value); } }
        public string DescriptionText { get { return GetString(14); } set { SetString(14, value); } }
        public string AlbumArtist { get { return GetString(22); } set { SetString(22, value); } }
        public string SortArtist { get { return GetString(23) == string.Empty ? Artist : GetString(23); } set { SetString(23, value); } }

        #endregion

        #region numbers

        public bool IsCompilation { get { return _head[30] != 0; } set { _head[30] = (byte)(value ? 1 : 0); } }

        public IPodRating Rating
        {
            get { return _rating ?? (_rating = new IPodRating(_head[31])); }
            set { _rating = value; }
        }

        public int RatingNumber { get { return Rating.Ratingnum; } }

        public IPodDateTime DateLastModified { get { return Date(32); } set { DbBytes.Set32(_head, 32, (int)value.TimeStamp); } }

        public IPodTrackSize FileSize { get { return _fileSize; } set { _fileSize = value; } }

        public IPodTrackLength Length { get { return _trackLength; } set { _trackLength = value; } }

        public uint TrackNumber { get { return U32(44); } set { DbBytes.Set32(_head, 44, (int)value); } }
        public uint AlbumTrackCount { get { return U32(48); } set { DbBytes.Set32(_head, 48, (int)value); } }
        public uint Year { get { return U32(52); } set { DbBytes.Set32(_head, 52, (int)value); } }
        public uint Bitrate { get { return U32(56); } set { DbBytes.Set32(_head, 56, (int)value); } }

        /// <summary>
        /// Stored as a 16.16 fixed-point number.
        /// </summary>
        public uint SampleRate { get { return U32(60) >> 16; } set { DbBytes.Set32(_head, 60, (int)(value << 16)); } }

        public int VolumeAdjustment { get { return DbBytes.Get32(_head, 64); } set { DbBytes.Set32(_head, 64, value); } }
        public uint StartTime { get { return U32(68); } set { DbBytes.Set32(_head, 68, (int)value); } }

        public int PlayCount
        {
            get { return DbBytes.Get32(_head, 80); }
            set { DbBytes.Set32(_head, 80, value); DbBytes.Set32(_head, 84, value); }
        }

        public IPodDateTime DateLastPlayed { get { return Date(88); } set { DbBytes.Set32(_head, 88, (int)value.TimeStamp); } }
        public uint DiscNumber { get { return U32(92); } set { DbBytes.Set32(_head, 92, (int)value); } }
        public uint TotalDiscCount { get { return U32(96); } set { DbBytes.Set32(_head, 96, (int)value); } }
        public IPodDateTime DateAdded { get { return Date(104); } set { DbBytes.Set32(_head, 104, (int)value.TimeStamp); } }
        public uint BookmarkTime { get { return U32(108); } set { DbBytes.Set32(_head, 108, (int)value); } }

        /// <summary>
        /// 1 when the record says the track has artwork (byte 1), else 0 (byte 2 or 0).
        /// </summary>
        public int HasArtwork { get { return _head[164] == 1 ? 1 : 0; } set { _head[164] = (byte)(value > 0 ? 1 : 2); } }

        public bool RememberPlaybackPosition { get { return _head[166] != 0; } set { _head[166] = (byte)(value ? 1 : 0); } }
        public bool PodcastFlag { get { return _head[167] != 0; } set { _head[167] = (byte)(value ? 1 : 0); } }
        public bool IsVideo { get { return _head[177] != 0; } set { _head[177] = (byte)(value ? 1 : 0); } }

        public MediaType MediaType { get { return (MediaType)DbBytes.Get32(_head, 208); } set { DbBytes.Set32(_head, 208, (int)value); } }

        public uint ArtworkIdLink { get { return U32(352); } set { DbBytes.Set32(_head, 352, (int)value); } }

        /// <summary>
        /// Channel count of the source file; the record has no field for it.
        /// </summary>
        public int AudioChannels { get; set; }

        /// <summary>
        /// The artwork images of this track, filled by ArtworkDB.
        /// </summary>
        public List<IPodImageFormat> Artwork { get { return _artwork ?? (_artwork = new List<IPodImageFormat>()); } }

        public string MediaTypeName
        {
            get
            {
                switch (MediaType)
                {
                    case MediaType.Video: return "Movies";
                    case MediaType.Podcast:
                    case MediaType.VideoPodcast: return "Podcasts";
                    case MediaType.Audiobook: return "Audiobooks";
                    case MediaType.MusicVideo: return "Music Videos";
                    case MediaType.TVShow:
                    case MediaType.TVAndMusic: return "TV Shows";
                    case MediaType.Ringtone: return "Ringtones";
                    case MediaType.Books:
                    case MediaType.PDFBooks: return "Books";
                    case MediaType.iTunesUGroup:
                    case MediaType.iTunesU:
                    case MediaType.iTunesUVideo: return "iTunes U";
                    default: return "Music";
                }
            }
        }

        #endregion

        public override string ToString()
        {
            return Artist + " - " + Title;
        }
    }
}
