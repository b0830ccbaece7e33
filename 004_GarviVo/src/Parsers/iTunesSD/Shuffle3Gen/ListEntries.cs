/*
 * The track and playlist sections of the third and fourth Shuffle's iTunesSD, which follow the
 * 64-byte "bdhs" header. "hths": id, header size (20 + 4 per track), track count, 8 zero bytes,
 * then the file offset of each 372-byte "rths" track record, then the records. "hphs": id, header
 * size (20 + 4 per playlist), playlist count, flags, counts of non-podcast, music and audiobook
 * playlists, the offsets of the "lphs" playlists; each "lphs": id, size (44 + 4 per entry), entry
 * count, non-podcast entry count, persistent id, type (1 master, 2 normal, 3 podcast,
 * 4 audiobook), 16 zero bytes, then the indexes of its tracks in the track section.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarviVo.Databinding;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.iTunesSD.Shuffle3Gen
{
    internal class TrackListEntry
    {
        internal const int Start = 64;
        private List<Track> _tracks;

        public TrackListEntry(TrackList tracks)
        {
            _tracks = tracks.ToList();
        }

        private int HeaderSize { get { return 20 + 4 * _tracks.Count; } }

        public int TotalSize { get { return HeaderSize + 0x174 * _tracks.Count; } }

        public void Write(BinaryWriter writer)
        {
            writer.Write("hths".ToCharArray());
            writer.Write(HeaderSize);
            writer.Write(_tracks.Count);
            writer.Write(0L);
            for (int i = 0; i < _tracks.Count; i++)
                writer.Write(Start + HeaderSize + 0x174 * i);
            foreach (Track track in _tracks)
                new TrackEntry(track).Write(writer);
        }
    }

    internal class PlayListListEntry
    {
        private List<Track> _tracks;
        private DataBoundList<Playlist> _playlists;

        public PlayListListEntry(TrackList tracks, DataBoundList<Playlist> pll)
        {
            _tracks = tracks.ToList();
            _playlists = pll;
        }

        private static bool IsPodcast(Track t)
        {
            return t.MediaType == MediaType.Podcast || t.MediaType == MediaType.VideoPodcast;
        }

        public void Write(BinaryWriter writer)
        {
            int start = TrackListEntry.Start + 20 + _tracks.Count * (4 + 0x174);
            int headerSize = 20 + 4 * _playlists.Count;
            writer.Write("hphs".ToCharArray());
            writer.Write(headerSize);
            writer.Write(_playlists.Count);
            writer.Write((short)0);
            writer.Write((short)_playlists.Count(p => !p.IsPodcastPlaylist));
            writer.Write((short)_playlists.Count(p => p.IsMaster || p.IsUserDefinedPlaylist));
            writer.Write((short)_playlists.Count(p => p.IsAudiobookPlaylist));
            int offset = start + headerSize;
            foreach (Playlist pl in _playlists)
            {
                writer.Write(offset);
                offset += 44 + 4 * Indexes(pl).Count;
            }
            foreach (Playlist pl in _playlists)
            {
                List<int> indexes = Indexes(pl);
                writer.Write("lphs".ToCharArray());
                writer.Write(44 + 4 * indexes.Count);
                writer.Write(indexes.Count);
                writer.Write(indexes.Count(i => !IsPodcast(_tracks[i])));
                writer.Write(pl.Id);
                writer.Write(pl.IsMaster ? 1 : pl.IsPodcastPlaylist ? 3 : pl.IsAudiobookPlaylist ? 4 : 2);
                writer.Write(new byte[16]);
                foreach (int index in indexes)
                    writer.Write(index);
            }
        }

        private List<int> Indexes(Playlist pl)
        {
            return pl.Tracks.Select(t => _tracks.IndexOf(t)).Where(i => i >= 0).ToList();
        }
    }
}
