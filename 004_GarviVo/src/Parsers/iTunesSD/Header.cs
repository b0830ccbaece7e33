/*
 * The iTunesSD of the first and second Shuffle: an 18-byte header (song count, 0x010800, header
 * size 0x12, zeros) and one 558-byte entry per audio track (big-endian 3-byte fields: entry size,
 * 0x5AA501, start time, 0, 0, stop time, 0, 0, volume 100, file type 1 MP3 / 2 AAC / 4 WAV,
 * 0x200; the 522-byte UTF-16 path; shuffle, bookmark and an unknown flag).
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.iTunesSD
{
    class Header
    {
        private List<Track> _tracks;

        public Header(IPod iPod)
        {
            _tracks = iPod.Tracks.Where(t => !t.IsVideo && t.MediaType != MediaType.Video).ToList();
        }

        public void Write(BinaryWriter w)
        {
            Write3(w, _tracks.Count);
            Write3(w, 0x010800);
            Write3(w, 0x12);
            w.Write(new byte[9]);
            foreach (Track track in _tracks)
            {
                Write3(w, 0x22E);
                Write3(w, 0x5AA501);
                Write3(w, (int)track.StartTime);
                Write3(w, 0);
                Write3(w, 0);
                Write3(w, 0);
                Write3(w, 0);
                Write3(w, 0);
                Write3(w, 100);
                string ext = Path.GetExtension(track.FilePath ?? string.Empty).ToLowerInvariant();
                Write3(w, ext == ".wav" ? 4 : (ext == ".m4a" || ext == ".m4b" || ext == ".mp4" || ext == ".aac") ? 2 : 1);
                Write3(w, 0x200);
                byte[] path = new byte[522];
                byte[] name = Encoding.Unicode.GetBytes("/" + (track.FilePath ?? string.Empty).Replace('\\', '/'));
                System.Array.Copy(name, path, System.Math.Min(name.Length, 520));
                w.Write(path);
                w.Write((byte)(track.MediaType == MediaType.Audiobook || track.PodcastFlag ? 0 : 1));
                w.Write((byte)(track.RememberPlaybackPosition ? 1 : 0));
                w.Write((byte)0);
            }
        }

        private static void Write3(BinaryWriter w, int value)
        {
            w.Write((byte)(value >> 16));
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }
    }
}
