/*
 * Holds one playlist read from the device's SQLite database: its id, name, dates, the ids of its
 * tracks and flags for its kind. The four kind flags are computed from DistinguishedKind on every
 * read, and IsUserDefinedPlaylist is derived from those flags plus IsMaster and IsSmartPlaylist.
 * So only IsMaster, IsSmartPlaylist and DistinguishedKind need setting to classify a playlist.
 */
using System;
using System.Collections.Generic;

namespace GarviVo.ParsesSqlite
{
    /// <summary>
    /// 从Sqlite中解析出的 PlayListModel
    /// </summary>
    public  class PlaylistFromSqlite
    {
        // From the playlist table
        long _dbid = 0;
        string _name = "";
        List<long> _trackItems = new List<long>();
        /// <summary>
        /// Both dates stay DateTime.MinValue until one is assigned.
        /// </summary>
        DateTime _dateCreated = DateTime.MinValue;
        DateTime _dateModified = DateTime.MinValue;
        bool _isMaster = false;
        bool _isSmartPlaylist = false;
        /// <summary>
        /// This field and the four kind fields below are overwritten by their getters on every
        /// read, so a stored value never outlasts the next read.
        /// </summary>
        bool _isUserDefinedPlaylist;
        int _distinguishedKind;
        bool _isPodcastPlaylist = false;
        bool _isVoiceMemoPlaylist = false;
        bool _isAudiobookPlaylist = false;
        bool _isiTunesUPlaylist = false;

        // Keep track of whether we are dirty and need to save
        bool _isDirty = false;

        public long DBID
        {
            set { _dbid = value; }
            get { return _dbid; }
        }

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }


        public DateTime DateCreated
        {
            set { _dateCreated = value; }
            get { return _dateCreated; }

        }

        public DateTime DateModified
        {
            set { _dateModified = value; }
            get { return _dateModified; }
        }

        public bool IsMaster
        {
            set { _isMaster = value; }
            get { return _isMaster; }
        }
        public bool IsSmartPlaylist
        {
            set { _isSmartPlaylist = value; }
            get { return _isSmartPlaylist; }
        }

        /// <summary>
        /// True only when the playlist is not master, not smart and none of the four kinds. For
        /// example, DistinguishedKind 0 on a plain playlist gives true, while 30 makes it an
        /// audiobook playlist and gives false.
        /// </summary>
        public bool IsUserDefinedPlaylist 
        {
            get {
                if (IsMaster == false && IsSmartPlaylist == false && IsPodcastPlaylist == false && IsAudiobookPlaylist == false && IsiTunesUPlaylist == false && IsVoiceMemoPlaylist == false)
                    _isUserDefinedPlaylist = true;
                else
                    _isUserDefinedPlaylist = false;
                return _isUserDefinedPlaylist;
            }
        }
         
        /// <summary>
        /// Each special kind matches one exact value: 1, 17, 30 or 34. Any other value sets none of
        /// the four flags.
        /// </summary>
        public int DistinguishedKind
        {
            set { _distinguishedKind = value; }
            get { return _distinguishedKind; }
        }
      
        public bool IsPodcastPlaylist 
        {
            get {
                _isPodcastPlaylist= (DistinguishedKind == 1);
                return _isPodcastPlaylist;
            }
        }

        public bool IsVoiceMemoPlaylist 
        {
            get {
                _isVoiceMemoPlaylist=(DistinguishedKind == 17); return _isVoiceMemoPlaylist;
                }
        }

        public bool IsAudiobookPlaylist
        {
            get
            {
                _isAudiobookPlaylist = (DistinguishedKind == 30);
                return _isAudiobookPlaylist;
            }
        }

        public bool IsiTunesUPlaylist 
        {
            get
            {
                _isiTunesUPlaylist= (DistinguishedKind == 34);
                return _isiTunesUPlaylist;
            }
        }
        /// <summary>
        /// Starts as an empty list; the setter replaces the list object itself rather than copying
        /// its items.
        /// </summary>
        public List<long> TrackItems
        {
            set { _trackItems = value; }
            get { return _trackItems; }

        }

        /// <summary>
        /// Only stored here; no other member of this class sets or reads it.
        /// </summary>
        public bool IsDirty
        {
            set { _isDirty = value; }
            get { return _isDirty; }
        }
    }
}
