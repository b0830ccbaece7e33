/*
 * Holds one track's library details as private fields behind get/set properties that read and
 * write them directly, with no checks, conversions or links between values. Text fields start as
 * empty strings, and the counters, ratings and artwork fields start at zero, so a new object
 * reports empty or zero values for anything not yet set. Nothing in the class fills it. Callers
 * assign each property themselves, and nothing keeps related values, such as the play count and
 * the played flag, in step.
 */
using GarviVo;
using GarviVo.DataTypes;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.ParsesSqlite
{
    public class TrackFromSqlite
    {
        /// <summary>
        /// String fields start as "" so getters return an empty string rather than null until set;
        /// a setter given null still stores null, because no property guards against it.
        /// </summary>
        private string _album = "";
        private string _albumArtist = "";
        /// <summary>
        /// Fields ending in Pid or ID are stored as 64-bit values and only kept here; this class
        /// never looks up the records they name.
        /// </summary>
        private long _albumPid;
        private string _artist = "";
        private long _itemArtistPid;
        /// <summary>
        /// The explicit zeros equal the default for these types; the same holds for the two play
        /// counts below.
        /// </summary>
        private short _artworkStatus = 0;
        private long _artworkCacheID = 0;
        /// <summary>
        /// These counts, numbers and rates are unsigned, so a negative value cannot be stored, and
        /// a caller assigning from a signed source must convert it first.
        /// </summary>
        private uint _audioFormat;
        private uint _bitrate;
        private bool _excludeFromShuffle;
        private uint _discCount;
        private uint _discNumber;
        private long _duration;
        private bool _hasBeenPlayed;
        private uint _sampleRate;
        /// <summary>
        /// Bpm is a short, so its range is -32768 to 32767.
        /// </summary>
        private short _bpm;
        /// <summary>
        /// UserRating, SkipCountUser and the play counts are signed int and accept negative values,
        /// unlike the unsigned track and disc fields.
        /// </summary>
        private int _userRating;
        private int _skipCountUser;
        private uint _trackCount;
        private string _title = "";
        private uint _trackNumber;        
        private uint _year;
        /// <summary>
        /// The Is flags are independent booleans; nothing stops several from being true at once,
        /// such as audiobook and podcast together.
        /// </summary>
        private bool _is_Audiobook;
        private bool _is_PodcastAudio;
        private bool _is_Purchased;
        private bool _is_iTunesU;
        private long _baseLocationID;
        private long _composerPid;
        private int _userId;

        private string _kind = "";

        private string _comment = "";
        private int _play_Count_User = 0;
        private int _play_Count_Recent = 0;
        /// <summary>
        /// The date, size and length fields use IPod types from the imported namespaces and get no
        /// initialiser here, so each holds its type's default until assigned.
        /// </summary>
        private IPodDateTime _date_Created;
        private IPodTrackSize _file_Size;
        private MediaType _mediakind;
        private IPodDateTime _date_Modified;
        private IPodTrackLength _trackLength;
        /// <summary>
        /// BookmarkTime is a plain uint while BookmarkTimeMS is an IPodDateTime; they are separate
        /// fields, and setting one leaves the other unchanged.
        /// </summary>
        private uint _bookmarkTime;
        private IPodDateTime _DatePlayed;
        private IPodDateTime _DateSkipped;
        private IPodDateTime _BookmarkTimeMS;


 
        /// <summary>
        /// DBID and Syncdbid are separate identifiers, and neither is derived from the other.
        /// </summary>
        private long _dbid;
        private long _syncdbid;
        /// <summary>
        /// Media_Type is an int kept apart from the MediaType value in _mediakind; this class does
        /// not keep the two consistent.
        /// </summary>
        private int _media_Type;
        private long _albumArtistPid;
        private long _genreID;
        /// <summary>
        /// Location, FilePath and Path are three independent strings; setting one does not update
        /// the others.
        /// </summary>
        private string _location = "";
        private long _locationKindID;
        private string _filePath = "";
        private bool _is_Video;
        private bool _fileExsit;
        private bool _isDirty;
        private string _path = "";
        private string _composer="";
        private string _genre = "";



        public long DBID
        {
            get { return _dbid; }
            set { _dbid = value; }
        }

        public long Syncdbid
        {
            get { return _syncdbid; }
            set { _syncdbid = value; }
        }

        public int Media_Type
        {
            get { return _media_Type; }
            set { _media_Type = value; }
        }
        public long ItemArtistPid
        {
            get { return _itemArtistPid; }
            set { _itemArtistPid = value; }
        }

        public long AlbumPid
        {
            get { return _albumPid; }
            set { _albumPid = value; }
        }

        public long AlbumArtistPid
        {
            get { return _albumArtistPid; }
            set { _albumArtistPid = value; }
        }

        public long ComposerPid
        {
            get { return _composerPid; }
            set { _composerPid = value; }
        }

        public long GenreID
        {
            get { return _genreID; }
            set { _genreID = value; }
        }



        /// <summary>
        /// DiscNumber is not checked against DiscCount, so disc 3 of a count of 2 is stored as
        /// given; the same holds for TrackNumber and TrackCount.
        /// </summary>
        public uint DiscNumber
        {
            get { return _discNumber; }
            set { _discNumber = value; }
        }

        public uint TrackNumber
        {
            get { return _trackNumber; }
            set { _trackNumber = value; }
        }

        public long LocationKindID
        {
            get { return _locationKindID; }
            set { _locationKindID = value; }
        }

        public string Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public long BaseLocationID
        {
            get { return _baseLocationID; }
            set { _baseLocationID = value; }
        }

        public bool ExcludeFromShuffle
        {
            get { return _excludeFromShuffle; }
            set { _excludeFromShuffle = value; }
        }


        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }      

        public uint DiscCount
        {
            get { return _discCount; }
            set { _discCount = value; }
        }

        public uint TrackCount
        {
            get { return _trackCount; }
            set { _trackCount = value; }
        }

        /// <summary>
        /// ArtworkStatus and ArtworkCacheID are stored separately, so a nonzero cache id with a
        /// status of zero is accepted as given.
        /// </summary>
        public short ArtworkStatus
        {
            get { return _artworkStatus; }
            set { _artworkStatus = value; }
        }

        public long ArtworkCacheID
        {
            get { return _artworkCacheID; }
            set { _artworkCacheID = value; }
        }

        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public IPodDateTime DateCreated
        {
            get { return _date_Created; }
            set { _date_Created = value; }
        }

        public IPodTrackSize FileSize
        {
            get { return _file_Size; }
            set { _file_Size = value; }
        }

        public MediaType Mediakind
        {
            get { return _mediakind; }
            set { _mediakind = value; }
        }

        public bool IsPurchased
        {
            get { return _is_Purchased; }
            set { _is_Purchased = value; }
        }

        public bool IsVideo
        {
            get { return _is_Video; }
            set { _is_Video = value; }
        }

        public IPodDateTime DateModified
        {
            get { return _date_Modified; }
            set { _date_Modified = value; }
        }

        

        public uint Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public uint BookmarkTime
        {
            get { return _bookmarkTime; }
            set { _bookmarkTime = value; }
        }

        public IPodTrackLength TrackLength
        {
            get { return _trackLength; }
            set { _trackLength = value; }
        }

        public short Bpm
        {
            get { return _bpm; }
            set { _bpm = value; }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }


        public bool IsiTunesU
        {
            get { return _is_iTunesU; }
            set { _is_iTunesU = value; }
        }


        public bool IsAudiobook
        {
            get { return _is_Audiobook; }
            set { _is_Audiobook = value; }
        }

        public bool IsPodcast
        {
            get { return _is_PodcastAudio; }
            set { _is_PodcastAudio = value; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public uint AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; }
        }

        public uint SampleRate
        {
            get { return _sampleRate; }
            set { _sampleRate = value; }
        }

        /// <summary>
        /// Duration is a long kept apart from TrackLength, and the two may be set to values that
        /// disagree.
        /// </summary>
        public long Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public uint Bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }

        /// <summary>
        /// HasBeenPlayed is not derived from PlayCountUser or DatePlayed; a track with a play count
        /// of 5 still reports false unless a caller sets the flag.
        /// </summary>
        public bool HasBeenPlayed
        {
            get { return _hasBeenPlayed; }
            set { _hasBeenPlayed = value; }
        }

        public IPodDateTime DatePlayed
        {
            get { return _DatePlayed; }
            set { _DatePlayed = value; }
        }

        public int PlayCountUser
        {
            get { return _play_Count_User; }
            set { _play_Count_User = value; }
        }

        public int PlayCountRecent
        {
            get { return _play_Count_Recent; }
            set { _play_Count_Recent = value; }
        }

        public IPodDateTime DateSkipped
        {
            get { return _DateSkipped; }
            set { _DateSkipped = value; }
        }

        public int SkipCountUser
        {
            get { return _skipCountUser; }
            set { _skipCountUser = value; }
        }



        public IPodDateTime BookmarkTimeMS
        {
            get { return _BookmarkTimeMS; }
            set { _BookmarkTimeMS = value; }
        }

        public int UserRating
        {
            get { return _userRating; }
            set { _userRating = value; }
        }

        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }

        public string AlbumArtist
        {
            get { return _albumArtist; }
            set { _albumArtist = value; }
        }

        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Composer
        {
            get { return _composer; }
            set { _composer = value; }
        }

        public string Genre
        {
            get { return _genre; }
            set { _genre = value; }
        }

        /// <summary>
        /// FileExsit and IsDirty are set only by callers; this class never reads or changes them
        /// itself.
        /// </summary>
        public bool FileExsit
        {
            get { return _fileExsit; }
            set { _fileExsit = value; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }
    }
}
