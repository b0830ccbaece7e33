/*
 * Reads a binary library file into a Library. Hdfm.read checks the envelope, decrypts and inflates
 * the body; the body is then walked as a run of chunks, each a 4-character tag and a length that
 * counts the whole chunk, both 4-byte integers in the byte order Hdfm.isMustReverse gives. The
 * body opens with an inline hdfm header (Hdfm.readInline). Then:
 *   htim  a track: id, size, total time, bit rate, sample rate, play count, last play date, rating,
 *         media kind, date added, date modified (seconds since 1904-01-01), file folder count,
 *         library folder count, year (2 bytes), persistent id (8 bytes)
 *   hpim  a playlist: master flag, playlist id, distinguished kind, visible flag, persistent id (8)
 *   hptm  an entry of the current playlist: the track id
 *   haim  an artwork entry: its persistent id (8)
 *   hohm  data of the track, playlist or artwork before it: a type, then for text an encoding
 *         (1 UTF-16 big-endian, 2 UTF-8, else the ANSI code page), the text length and 4 spare
 *         bytes; smart info/criteria are kept raw, the podcast record goes to HohmPodcast.parse.
 *         Before any owner a location hohm is the library's music folder.
 * Other chunks are skipped whole. A chunk that runs past the body, or a body that does not start
 * as above, ends in ItlException; so does an unreadable envelope. A hohm type that is not known is
 * logged with UnknownHohmException's dump and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iTunesAnalyze.Entity;
using ToolsHelper.SysLog;

namespace iTunesAnalyze.LibraryAnalyze
{
    public class ParseLibrary
    {
        public const int HOHM_NAME = 0x02, HOHM_ALBUM = 0x03, HOHM_ARTIST = 0x04, HOHM_GENRE = 0x05, HOHM_KIND = 0x06,
            HOHM_LOCAL_URL = 0x0B, HOHM_LOCATION = 0x0D, HOHM_SUMMARY = 0x0E, HOHM_SUBTITLE = 0x12, HOHM_KEYWORDS = 0x13,
            HOHM_PODCAST_URL = 0x25, HOHM_PLAYLIST_NAME = 0x64, HOHM_SMART_INFO = 0x65, HOHM_SMART_CRITERIA = 0x66,
            HOHM_PODCAST = 0x67, HOHM_ARTWORK_TITLE = 0x12C, HOHM_ARTWORK_ARTIST = 0x12D, HOHM_ARTWORK_APP_TITLE = 0x12E;

        private static readonly DateTime MacEpoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public Library parse(FileInfo file)
        {
            Hdfm hdr;
            try
            {
                using (BinaryReader reader = new BinaryReader(file.OpenRead()))
                {
                    hdr = Hdfm.read(reader, file.Length);
                }
            }
            catch (Exception ex)
            {
                throw new ItlException("Cannot read library file " + file.FullName + ": " + ex.Message, ex);
            }

            string musicFolder = "";
            List<Track> tracks = new List<Track>();
            List<Playlist> playlists = new List<Playlist>();
            List<Podcast> podcasts = new List<Podcast>();
            List<Artwork> artwork = new List<Artwork>();
            object owner = null;
            bool rev = hdr.isMustReverse;
            if (hdr.fileData == null || hdr.fileData.Length == 0)
            {
                throw new ItlException("Library body is empty");
            }

            using (BinaryReader body = new BinaryReader(new MemoryStream(hdr.fileData)))
            {
                Stream s = body.BaseStream;
                while (s.Position < s.Length)
                {
                    long start = s.Position;
                    if (s.Length - start < 8)
                    {
                        throw new ItlException("Chunk header cut short at " + start);
                    }
                    string tag = Util.toString(ReadInt(body, rev));
                    int length = ReadInt(body, rev);
                    if (length < 8 || length > s.Length - start)
                    {
                        throw new ItlException(string.Format("Chunk '{0}' at {1} claims {2} bytes of {3}", tag, start, length, s.Length - start));
                    }
                    if (start == 0 && tag != "hdfm")
                    {
                        throw new ItlException("Library body does not start with its hdfm header");
                    }
                    try
                    {
                        switch (tag)
                        {
                            case "hdfm":
                                Hdfm.readInline(body, length, 8, rev);
                                break;
                            case "htim":
                                owner = ReadTrack(body, rev, tracks, podcasts);
                                break;
                            case "hpim":
                                Playlist pl = new Playlist();
                                pl.Master = ReadInt(body, rev) != 0;
                                pl.Playlistid = ReadInt(body, rev);
                                pl.Distinguishedkind = ReadInt(body, rev);
                                pl.Visible = ReadInt(body, rev) != 0;
                                pl.Ppid = body.ReadBytes(8);
                                pl.Playlistpersistentid = Util.pidToString(pl.Ppid);
                                playlists.Add(pl);
                                owner = pl;
                                break;
                            case "hptm":
                                if (owner is Playlist)
                                {
                                    ((Playlist)owner).AddItem(ReadInt(body, rev));
                                }
                                break;
                            case "haim":
                                Artwork art = new Artwork(body.ReadBytes(8));
                                artwork.Add(art);
                                owner = art;
                                break;
                            case "hohm":
                                string folder = ReadHohm(body, rev, start, length, owner);
                                if (folder != null)
                                {
                                    musicFolder = folder;
                                }
                                break;
                        }
                    }
                    catch (EndOfStreamException ex)
                    {
                        throw new ItlException(string.Format("Chunk '{0}' at {1} is cut short", tag, start), ex);
                    }
                    catch (IOException ex)
                    {
                        throw new ItlException(ex.Message, ex);
                    }
                    s.Seek(start + length, SeekOrigin.Begin);
                }
            }

            return new Library(hdr, musicFolder, playlists, podcasts, tracks, artwork);
        }

        private static Track ReadTrack(BinaryReader body, bool rev, List<Track> tracks, List<Podcast> podcasts)
        {
            int[] v = new int[13];
            for (int i = 0; i < v.Length; i++)
            {
                v[i] = ReadInt(body, rev);
            }
            ItlMediaType kind = (ItlMediaType)v[8];
            bool isPodcast = kind == ItlMediaType.Podcast || kind == ItlMediaType.VideoPodcast;
            Track t = isPodcast ? new Podcast() : new Track();
            t.Trackid = v[0];
            t.Size = v[1];
            t.Totaltime = (uint)v[2];
            t.Bitrate = v[3];
            t.Samplerate = v[4];
            t.Playcount = v[5];
            t.Lastplaydate = v[6];
            t.Rating = v[7];
            t._mediaTypeInt = v[8];
            t.IsVideo = kind == ItlMediaType.Video || kind == ItlMediaType.VideoPodcast || kind == ItlMediaType.MusicVideo
                || kind == ItlMediaType.TVShow || kind == ItlMediaType.TVAndMusic || kind == ItlMediaType.iTunesUVideo;
            t.Dateadded = ToDateString(v[9]);
            t.Datemodified = ToDateString(v[10]);
            t.Filefoldercount = v[11];
            t.Libraryfoldercount = v[12];
            t.Year = (short)Util.ToShort(body.ReadBytes(2), 0, rev);
            t.Persistentid = Util.pidToString(body.ReadBytes(8));
            tracks.Add(t);
            if (isPodcast)
            {
                podcasts.Add((Podcast)t);
            }
            return t;
        }

        /// <summary>
        /// Stores one hohm chunk in its owner; returns the music folder when the chunk names it.
        /// </summary>
        private static string ReadHohm(BinaryReader body, bool rev, long start, int length, object owner)
        {
            int type = ReadInt(body, rev);
            int rest = length - 12;
            Playlist pl = owner as Playlist;
            if (pl != null && type == HOHM_PODCAST)
            {
                body.BaseStream.Seek(start, SeekOrigin.Begin);
                pl.Hohmpodcast = HohmPodcast.parse(body, length, rev);
                return null;
            }
            if (pl != null && (type == HOHM_SMART_INFO || type == HOHM_SMART_CRITERIA))
            {
                byte[] raw = body.ReadBytes(rest);
                if (type == HOHM_SMART_INFO) pl.Smartinfo = raw; else pl.Smartcriteria = raw;
                return null;
            }

            int encoding = ReadInt(body, rev);
            int textLength = ReadInt(body, rev);
            body.ReadBytes(4);
            if (textLength < 0 || textLength > rest - 12)
            {
                throw new ItlException(string.Format("Text of hohm type {0} at {1} claims {2} bytes", type, start, textLength));
            }
            byte[] data = body.ReadBytes(textLength);
            string text = (encoding == 1 ? Encoding.BigEndianUnicode : encoding == 2 ? Encoding.UTF8 : Encoding.Default).GetString(data);

            Track t = owner as Track;
            Artwork art = owner as Artwork;
            if (owner == null && type == HOHM_LOCATION) return text;
            else if (pl != null && type == HOHM_PLAYLIST_NAME) pl.Name = text;
            else if (art != null && type == HOHM_ARTWORK_TITLE) art.Title = text;
            else if (art != null && type == HOHM_ARTWORK_ARTIST) art.Artist = text;
            else if (art != null && type == HOHM_ARTWORK_APP_TITLE) art.Apptitle = text;
            else if (t != null && type == HOHM_NAME) t.Name = text;
            else if (t != null && type == HOHM_ALBUM) t.Album = text;
            else if (t != null && type == HOHM_ARTIST) t.Artist = text;
            else if (t != null && type == HOHM_GENRE) t.Genre = text;
            else if (t != null && type == HOHM_KIND) t.Kind = text;
            else if (t != null && type == HOHM_LOCAL_URL) t.Localurl = text;
            else if (t != null && type == HOHM_SUMMARY) t.Summary = text;
            else if (t != null && type == HOHM_SUBTITLE) t.Itunessubtitle = text;
            else if (t != null && type == HOHM_KEYWORDS) t.Ituneskeywords = text;
            else if (t != null && type == HOHM_LOCATION)
            {
                // A file URL (file://localhost/C:/...) is turned into the local path that the callers open.
                string path = text.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(Regex.Replace(text, "^file://(localhost)?", "", RegexOptions.IgnoreCase)) : text;
                t.Location = Regex.IsMatch(path, "^/[A-Za-z]:") ? path.Substring(1).Replace('/', '\\') : path;
                t.Tracktype = "File";
            }
            else if (t != null && type == HOHM_PODCAST_URL)
            {
                t.Podcasturl = text;
                if (t is Podcast) ((Podcast)t).Podcasturl = text;
            }
            else
            {
                LogMessager.WriteDebug(new UnknownHohmException(type, data).Message);
            }
            return null;
        }

        private static int ReadInt(BinaryReader reader, bool rev)
        {
            byte[] b = reader.ReadBytes(4);
            if (b.Length < 4)
            {
                throw new EndOfStreamException();
            }
            return Util.ToInt32(b, 0, rev);
        }

        private static string ToDateString(int macSeconds)
        {
            return macSeconds == 0 ? "" : MacEpoch.AddSeconds((uint)macSeconds).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        }

        /// <summary>
        /// Reads len bytes and returns them as hex, 16 bytes a line after their offset; the dump is
        /// also written to the debug log. Used for blocks whose layout is not known.
        /// </summary>
        public static string HexDumpBytes(BinaryReader reader, int len)
        {
            byte[] data = reader.ReadBytes(Math.Max(len, 0));
            StringBuilder dump = new StringBuilder();
            for (int offset = 0; offset < data.Length; offset += 16)
            {
                byte[] line = new byte[Math.Min(16, data.Length - offset)];
                Array.Copy(data, offset, line, 0, line.Length);
                dump.AppendFormat("{0:X8}: {1}\n", offset, Util.ByteToHexString(line));
            }
            LogMessager.WriteDebug(dump.ToString());
            return dump.ToString();
        }
    }
}
