/*
 * A playlist record ("mhyp"): raw header, its data objects (1 name; 50/51 smart rules; 52/53/100
 * indexes and columns, kept as read) and its items ("mhip"). Header fields: 20 master flag,
 * 24 time stamp, 28 persistent id, 40 string-object count, 42 podcast flag, 80 distinguished kind
 * (the iTunes numbering: 4 music, 2 movies, 3 TV shows, 5 audiobooks, 6 ringtones, 10 podcasts,
 * 31 iTunes U, 14 voice memos). Only user playlists can be renamed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.Databinding;
using GarviVo.Exceptions;

namespace GarviVo.Parsers.iTunesDB
{
    public class Playlist : BaseDatabaseElement
    {
        internal const int KindAudiobooks = 5, KindPodcasts = 10, KindiTunesU = 31, KindVoiceMemos = 14;
        private byte[] _head;
        private List<BaseMHODElement> _mhods = new List<BaseMHODElement>();
        private List<PlaylistItem> _items = new List<PlaylistItem>();

        public Playlist(IPod iPod)
        {
            _iPod = iPod;
            _head = DbBytes.NewHeader("mhyp", 0x6C);
            DbBytes.Set32(_head, 24, (int)Helpers.GetTimeStampFromDate(System.DateTime.Now));
            DbBytes.Set16(_head, 40, 1);
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            long start = reader.BaseStream.Position;
            _head = DbBytes.ReadHeader(reader, "mhyp");
            int mhods = DbBytes.Get32(_head, 12), items = DbBytes.Get32(_head, 16);
            for (int i = 0; i < mhods; i++)
                _mhods.Add(MHODFactory.Read(iPod, reader));
            for (int i = 0; i < items; i++)
            {
                PlaylistItem item = new PlaylistItem();
                item.Read(iPod, reader);
                _items.Add(item);
            }
            reader.BaseStream.Position = start + DbBytes.Get32(_head, 8);
        }

        internal override void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, GetSectionSize());
            DbBytes.Set32(_head, 12, _mhods.Count);
            DbBytes.Set32(_head, 16, _items.Count);
            writer.Write(_head);
            foreach (BaseMHODElement mhod in _mhods)
                mhod.Write(writer);
            foreach (PlaylistItem item in _items)
                item.Write(writer);
        }

        internal override int GetSectionSize()
        {
            return _head.Length + _mhods.Sum(m => m.GetSectionSize()) + _items.Sum(i => i.GetSectionSize());
        }

        public long Id { get { return DbBytes.Get64(_head, 28); } set { DbBytes.Set64(_head, 28, value); } }

        internal uint TimeStamp { get { return (uint)DbBytes.Get32(_head, 24); } }

        public string Name
        {
            get
            {
                StringMHOD mhod = _mhods.OfType<StringMHOD>().FirstOrDefault(m => m.Type == 1);
                return mhod == null ? null : mhod.Data;
            }
            set
            {
                if (!IsUserDefinedPlaylist)
                    throw new OperationNotAllowedException("MSG_Playlist_Rename_Not_Allowed", Name);
                SetName(value);
                SetDirty(); // a rename is saved like any other change
            }
        }

        internal void SetName(string value)
        {
            StringMHOD mhod = _mhods.OfType<StringMHOD>().FirstOrDefault(m => m.Type == 1);
            if (mhod == null)
                _mhods.Insert(0, UnicodeMHOD.Create(1, value));
            else
                mhod.Data = value;
        }

        public bool IsMaster { get { return _head[20] == 1; } internal set { _head[20] = (byte)(value ? 1 : 0); } }

        public bool IsSmartPlaylist { get { return _mhods.Any(m => m.Type == 50 || m.Type == 51); } }

        public int DistinguishedKind { get { return DbBytes.Get16(_head, 80); } }

        public bool IsPodcastPlaylist
        {
            get { return DbBytes.Get16(_head, 42) == 1 || DistinguishedKind == KindPodcasts; }
            set { DbBytes.Set16(_head, 42, value ? 1 : 0); }
        }

        public bool IsAudiobookPlaylist { get { return DistinguishedKind == KindAudiobooks; } }
        public bool IsiTunesUPlaylist { get { return DistinguishedKind == KindiTunesU; } }
        public bool IsVoiceMemoPlaylist { get { return DistinguishedKind == KindVoiceMemos; } }

        /// <summary>
        /// Set by the UI for the list it builds from the store purchases; never in the database.
        /// </summary>
        public bool IsPurchases { get; set; }

        public bool IsUserDefinedPlaylist
        {
            get { return !IsMaster && !IsSmartPlaylist && !IsPodcastPlaylist && DistinguishedKind == 0 && !IsPurchases; }
        }

        public List<Track> Tracks
        {
            get { return _items.Where(i => i.Track != null && !i.IsPodcastGroup).Select(i => i.Track).ToList(); }
        }

        public DataBoundList<Track> BindingTrackList { get { return new DataBoundList<Track>(Tracks); } }

        public int TrackCount { get { return Tracks.Count; } }

        public IEnumerable<PlaylistItem> Items()
        {
            return _items;
        }

        public void AddTrack(Track track)
        {
            if (track == null)
                return;
            _items.Add(PlaylistItem.Create(track, _items.Count));
            SetDirty();
        }

        public void RemoveTrack(Track del)
        {
            if (_items.RemoveAll(i => i.Track == del) > 0)
                SetDirty();
        }

        public void RemoveAllItems()
        {
            _items.Clear();
            SetDirty();
        }

        public bool ContainsTrack(Track item)
        {
            return _items.Any(i => i.Track == item);
        }

        internal void ResolveTracks(TrackList tracks)
        {
            foreach (PlaylistItem item in _items)
                item.Track = tracks.FindById(item.TrackId);
        }

        private void SetDirty()
        {
            if (_iPod != null && _iPod.ITunesDB != null)
                _iPod.ITunesDB.IsDirty = true;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One playlist entry ("mhip"): 16 podcast-group flag (0x100), 20 group id, 24 track id,
    /// 28 time stamp, 32 parent group id, 40 group persistent id; its data objects hold the
    /// position (type 100) or, for a podcast group, the group's title.
    /// </summary>
    public class PlaylistItem : BaseDatabaseElement
    {
        private byte[] _head;
        private List<BaseMHODElement> _mhods = new List<BaseMHODElement>();

        internal static PlaylistItem Create(Track track, int position)
        {
            PlaylistItem item = new PlaylistItem();
            item._head = DbBytes.NewHeader("mhip", 0x4C);
            DbBytes.Set32(item._head, 24, track.Id);
            DbBytes.Set32(item._head, 28, (int)Helpers.GetTimeStampFromDate(System.DateTime.Now));
            byte[] mhod = new byte[44];
            DbBytes.NewHeader("mhod", 24).CopyTo(mhod, 0);
            DbBytes.Set32(mhod, 8, 44);
            DbBytes.Set32(mhod, 12, 100);
            DbBytes.Set32(mhod, 24, position);
            using (BinaryReader reader = new BinaryReader(new MemoryStream(mhod)))
                item._mhods.Add(MHODFactory.Read(null, reader));
            item.Track = track;
            return item;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            long start = reader.BaseStream.Position;
            _head = DbBytes.ReadHeader(reader, "mhip");
            int count = DbBytes.Get32(_head, 12);
            for (int i = 0; i < count; i++)
                _mhods.Add(MHODFactory.Read(iPod, reader));
            reader.BaseStream.Position = start + DbBytes.Get32(_head, 8);
        }

        internal override void Write(BinaryWriter writer)
        {
            if (Track != null)
                DbBytes.Set32(_head, 24, Track.Id);
            DbBytes.Set32(_head, 8, GetSectionSize());
            DbBytes.Set32(_head, 12, _mhods.Count);
            writer.Write(_head);
            foreach (BaseMHODElement mhod in _mhods)
                mhod.Write(writer);
        }

        internal override int GetSectionSize()
        {
            return _head.Length + _mhods.Sum(m => m.GetSectionSize());
        }

        internal int TrackId { get { return DbBytes.Get32(_head, 24); } }

        public bool IsPodcastGroup { get { return DbBytes.Get32(_head, 16) == 0x100; } }
        public uint GroupId { get { return (uint)DbBytes.Get32(_head, 20); } }
        public uint PodcastGroupParentId { get { return (uint)DbBytes.Get32(_head, 32); } }
        public long GroupDBId { get { return DbBytes.Get64(_head, 40); } }

        public Track Track { get; internal set; }

        public void ResolveTrack(IPod iPod)
        {
            if (Track == null && iPod.Tracks != null)
                Track = iPod.Tracks.FindById(TrackId);
        }
    }
}
