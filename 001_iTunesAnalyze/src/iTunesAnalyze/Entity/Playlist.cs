/*
 * Holds one playlist read from the library file: its name, flags, identifiers, raw smart-playlist
 * bytes, an optional podcast record and the integer keys of its entries. The properties only store
 * and return values. AddItem appends to the same list that Items exposes, so after Items is
 * replaced, later AddItem calls go to the new list.
 */
using System.Collections.Generic;
using iTunesAnalyze.LibraryAnalyze;

namespace iTunesAnalyze.Entity
{
    public class Playlist
    {
        private string _name = "";
        private bool _master = false;
        private int _playlistid = 0;
        private string _playlistpersistentid = "";
        private int _distinguishedkind = 0;
        private string _music = "";
        private bool _tvshows = false;
        private bool _visible = false;
        private bool _allitems = false;
        /// <summary>
        /// The smart-playlist blocks are kept as raw, unparsed bytes and stay null until a reader
        /// assigns them.
        /// </summary>
        private byte[] _smartinfo;
        private byte[] _smartcriteria;
        /// <summary>
        /// Null for playlists without a podcast record; HohmPodcast.parse also returns null when
        /// the record has no room after its 92-byte header.
        /// </summary>
        private HohmPodcast _hohmpodcast;
        /// <summary>
        /// Entry keys in the order they were added; duplicates are kept, and the list starts empty
        /// rather than null.
        /// </summary>
        private List<int> items = new List<int>();


        #region --属性--

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool Master
        {
            get { return _master; }
            set { _master = value; }
        }

        public int Playlistid
        {
            get { return _playlistid; }
            set { _playlistid = value; }
        }

        public string Playlistpersistentid
        {
            get { return _playlistpersistentid; }
            set { _playlistpersistentid = value; }
        }

        public int Distinguishedkind
        {
            get { return _distinguishedkind; }
            set { _distinguishedkind = value; }
        }

        public string Music
        {
            get { return _music; }
            set { _music = value; }
        }

        public bool Tvshows
        {
            get { return _tvshows; }
            set { _tvshows = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool Allitems
        {
            get { return _allitems; }
            set { _allitems = value; }
        }

        public byte[] Smartinfo
        {
            get { return _smartinfo; }
            set { _smartinfo = value; }
        }

        public byte[] Smartcriteria
        {
            get { return _smartcriteria; }
            set { _smartcriteria = value; }
        }

        public HohmPodcast Hohmpodcast
        {
            get { return _hohmpodcast; }
            set { _hohmpodcast = value; }
        }

        /// <summary>
        /// This raw byte form of the persistent id has no initializer, unlike the string form, so
        /// it stays null until it is set.
        /// </summary>
        byte[] ppid;
        public byte[] Ppid
        {
            get { return ppid; }
            set { ppid = value; }
        }
     

        public List<int> Items
        {
            get { return items; }
            set { items = value; }
        }
        #endregion

        public void AddItem(int key)
        {
            this.items.Add(key);
        }

    }
    

}
