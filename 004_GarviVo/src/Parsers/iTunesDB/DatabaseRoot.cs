/*
 * The database header ("mhbd") and its data sets: 1 tracks, 2 playlists, 3 playlists with podcast
 * groups, 4 albums; any other data set is kept as read. Header fields: 8 total length, 16 version,
 * 20 data-set count; the rest (ids, language, checksums) is written back as read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarviVo.Parsers.iTunesDB
{
    public class DatabaseRoot : BaseDatabaseElement
    {
        private byte[] _head;
        private List<ListContainerHeader> _dataSets = new List<ListContainerHeader>();

        public int VersionNumber { get { return DbBytes.Get32(_head, 16); } set { DbBytes.Set32(_head, 16, value); } }

        internal int HeaderSize { get { return _head.Length; } }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _head = DbBytes.ReadHeader(reader, "mhbd");
            int count = DbBytes.Get32(_head, 20);
            for (int i = 0; i < count; i++)
            {
                ListContainerHeader dataSet = new ListContainerHeader(ChildFor);
                dataSet.Read(iPod, reader);
                _dataSets.Add(dataSet);
            }
        }

        private static BaseDatabaseElement ChildFor(ListContainerHeader header)
        {
            switch (header.Type)
            {
                case 1: return new TrackListContainer(header);
                case 2:
                case 3: return new PlaylistListContainer(header);
                case 4: return new AlbumListContainer(header);
                default: return new UnknownListContainer(header);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, GetSectionSize());
            DbBytes.Set32(_head, 20, _dataSets.Count);
            writer.Write(_head);
            foreach (ListContainerHeader dataSet in _dataSets)
                dataSet.Write(writer);
        }

        internal override int GetSectionSize()
        {
            return _head.Length + _dataSets.Sum(d => d.GetSectionSize());
        }

        private T Child<T>(int type) where T : class
        {
            ListContainerHeader dataSet = _dataSets.FirstOrDefault(d => d.Type == type);
            return dataSet == null ? null : dataSet.Child as T;
        }

        internal TrackList GetTrackList()
        {
            TrackListContainer container = Child<TrackListContainer>(1);
            return container == null ? null : container.GetTrackList();
        }

        internal PlaylistList GetPlaylistList()
        {
            PlaylistListContainer container = Child<PlaylistListContainer>(2);
            return container == null ? null : container.GetPlaylistList();
        }

        public PlaylistList GetPlaylistListV2()
        {
            PlaylistListContainer container = Child<PlaylistListContainer>(3);
            return container == null ? null : container.GetPlaylistList();
        }
    }
}
