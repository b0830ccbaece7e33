/*
 * The playlist list ("mhlp") of a data set, and the container that puts it under its "mhsd"
 * header. The master playlist and the device's special lists (smart, podcast, audiobook, iTunes U,
 * voice memos) cannot be removed; new playlists get a persistent id from the IdGenerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.Databinding;
using GarviVo.Exceptions;

namespace GarviVo.Parsers.iTunesDB
{
    public class PlaylistList : IEnumerable<Playlist>
    {
        private IPod _iPod;
        private byte[] _head;
        private List<Playlist> _playlists = new List<Playlist>();

        internal void Read(IPod iPod, BinaryReader reader)
        {
            _iPod = iPod;
            _head = DbBytes.ReadHeader(reader, "mhlp");
            int count = DbBytes.Get32(_head, 8);
            for (int i = 0; i < count; i++)
            {
                Playlist pl = new Playlist(iPod);
                pl.Read(iPod, reader);
                _playlists.Add(pl);
            }
        }

        internal void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, _playlists.Count);
            writer.Write(_head);
            foreach (Playlist pl in _playlists)
                pl.Write(writer);
        }

        internal int GetSectionSize()
        {
            return _head.Length + _playlists.Sum(p => p.GetSectionSize());
        }

        internal Playlist Master { get { return _playlists.FirstOrDefault(p => p.IsMaster); } }

        public int Count { get { return _playlists.Count; } }

        public DataBoundList<Playlist> BindingList { get { return new DataBoundList<Playlist>(_playlists); } }

        public Playlist Add(string name)
        {
            return Add(NewId(), name);
        }

        public Playlist Add(long playlistPersistentID, string name)
        {
            Playlist pl = new Playlist(_iPod);
            pl.Id = playlistPersistentID;
            pl.SetName(name);
            _playlists.Add(pl);
            _iPod.ITunesDB.IsDirty = true;
            return pl;
        }

        private long NewId()
        {
            IdGenerator ids = _iPod.IdGenerator ?? new IdGenerator(_iPod);
            return ids.GetNewId();
        }

        /// <summary>
        /// Removes a user playlist; with removeTracks its tracks leave the device too.
        /// </summary>
        public void Remove(Playlist pl, bool removeTracks)
        {
            if (!pl.IsUserDefinedPlaylist)
                throw new OperationNotAllowedException("MSG_Playlist_Delete_Not_Allowed", pl.Name);
            if (removeTracks)
                foreach (Track track in pl.Tracks)
                    _iPod.Tracks.Remove(track);
            if (_playlists.Remove(pl))
            {
                _iPod.ITunesDB.RemovedPlaylistIds.Add(pl.Id);
                _iPod.ITunesDB.IsDirty = true;
            }
        }

        public Playlist GetPlaylistById(long playlistPersistentID)
        {
            return _playlists.FirstOrDefault(p => p.Id == playlistPersistentID);
        }

        public Playlist GetPlaylistByName(string playlistName)
        {
            return _playlists.FirstOrDefault(p => p.Name == playlistName);
        }

        internal void ResolveTracks(TrackList tracks)
        {
            foreach (Playlist pl in _playlists)
                pl.ResolveTracks(tracks);
        }

        internal void RemoveTrackEverywhere(Track track)
        {
            foreach (Playlist pl in _playlists)
                pl.RemoveTrack(track);
        }

        public IEnumerator<Playlist> GetEnumerator()
        {
            return _playlists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class PlaylistListContainer : BaseDatabaseElement
    {
        private ListContainerHeader _header;
        private PlaylistList _childSection;

        public PlaylistListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            _childSection = new PlaylistList();
            _childSection.Read(iPod, reader);
        }

        internal override void Write(BinaryWriter writer)
        {
            _childSection.Write(writer);
        }

        internal override int GetSectionSize()
        {
            return _header.HeaderSize + _childSection.GetSectionSize();
        }

        internal PlaylistList GetPlaylistList()
        {
            return _childSection;
        }
    }
}
