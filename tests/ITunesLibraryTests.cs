using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.XmlAnalyze;
using Xunit;

namespace Tests
{
    // In the "Devices" collection: the iTunes stand-in follows ITUNES_STANDIN_LIBRARY, one setting for the process, which MediaJobsTests points elsewhere.
    [Collection("Devices")]
    public class ITunesLibraryTests
    {
        static byte[] Int(int v) { return Util.GetBytes(v, 4); }

        static byte[] Chunk(string tag, params byte[][] parts)
        {
            byte[] p = parts.SelectMany(x => x).ToArray();
            return Int(Util.fromString(tag)).Concat(Int(p.Length + 8)).Concat(p).ToArray();
        }

        static byte[] Text(int type, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            return Chunk("hohm", Int(type), Int(2), Int(b.Length), Int(0), b);
        }

        // A block of a podcast record: length, tag, then 12 bytes before its text.
        static byte[] Block(string tag, params byte[][] parts)
        {
            byte[] p = new byte[12].Concat(parts.SelectMany(x => x)).ToArray();
            return Int(p.Length + 8).Concat(Int(Util.fromString(tag))).Concat(p).ToArray();
        }

        // A version 10 library (big-endian) written by Hdfm.write: music folder, one track, one playlist with a
        // podcast record whose pech block holds a nested block.
        static string WriteItl()
        {
            byte[] inline = Int(0).Concat(Int(7)).Concat(Int(30)).Concat(new byte[] { 4 }).Concat(Encoding.ASCII.GetBytes("10.0")).Concat(new byte[] { 0, 1, 2 }).ToArray();
            Hdfm hdr = Hdfm.readInline(new BinaryReader(new MemoryStream(inline)), inline.Length + 8, 8, true);
            byte[] track = Chunk("htim", Int(42), Int(1234), Int(61000), Int(256), Int(44100), Int(3), Int(0), Int(80), Int(8),
                Int(3600), Int(0), Int(1), Int(0), new byte[] { 7, 0xD0 }, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            hdr.fileData = new[] { Chunk("hdfm", inline), Text(ParseLibrary.HOHM_LOCATION, "/music"), track,
                Text(ParseLibrary.HOHM_NAME, "Song"), Text(ParseLibrary.HOHM_LOCATION, "file://localhost/music/a%20b.m4b"),
                Chunk("hpim", Int(0), Int(9), Int(5), Int(1), new byte[8]), Text(ParseLibrary.HOHM_PLAYLIST_NAME, "Books"),
                Chunk("hohm", Int(ParseLibrary.HOHM_PODCAST), new byte[80], Block("url ", Encoding.ASCII.GetBytes("http://feed.example/rss")), new byte[60],
                    Block("link", Encoding.ASCII.GetBytes("http://feed.example/")), Block("pech", Int(Util.fromString("pech")), Block("note", new byte[4])),
                    Block("aurl", Encoding.ASCII.GetBytes("http://feed.example/a.mp3"))),
                Chunk("hptm", Int(42)) }.SelectMany(x => x).ToArray();
            hdr.compressContents = true;
            string path = Path.GetTempFileName();
            hdr.write(new BinaryWriter(File.Create(path)));
            return path;
        }

        [Fact]
        public void ItlWrittenByHdfmParsesBackIntoTheLibrary()
        {
            Library lib = new ParseLibrary().parse(new FileInfo(WriteItl()));
            Assert.Equal("10.0", lib.Version);
            Assert.Equal("/music", lib.MusicFolder);
            Track t = Assert.Single(lib.Tracks);
            Assert.Equal(new object[] { 42, "Song", "/music/a b.m4b", 1234, 61000L, ItlMediaType.Audiobook, (short)2000, "0102030405060708", "1904-01-01T01:00:00Z" },
                new object[] { t.Trackid, t.Name, t.Location, t.Size, t.Totaltime, t.MediaType, t.Year, t.Persistentid, t.Dateadded });
            Playlist p = Assert.Single(lib.Playlists);
            Assert.Equal(new object[] { "Books", 9, 5, false, 42 }, new object[] { p.Name, p.Playlistid, p.Distinguishedkind, p.Master, p.Items.Single() });
            Assert.NotNull(p.Hohmpodcast);
        }

        [Fact]
        public void DamagedItlEndsInItlException()
        {
            string path = WriteItl();
            byte[] data = File.ReadAllBytes(path);
            for (int i = 24; i < 56; i++) data[i] ^= 0x5A; // the start of the encrypted body
            File.WriteAllBytes(path, data);
            Assert.Throws<ItlException>(() => new ParseLibrary().parse(new FileInfo(path)));
        }

        [Fact]
        public void LibraryXmlWithAMovieOver2GBIsReadWhole()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Tracks</key><dict>" +
                "<key>1</key><dict><key>Track ID</key><integer>1</integer><key>Name</key><string>Film</string><key>Size</key><integer>3000000000</integer></dict>" +
                "<key>2</key><dict><key>Track ID</key><integer>2</integer><key>Name</key><string>Song</string><key>Size</key><integer>4000000</integer></dict>" +
                "</dict><key>Playlists</key><array></array></dict></plist>");
            List<Track> read = new iTunesMusicXmlRead(path).AnalyzeData();
            Assert.Equal(new[] { "Film", "Song" }, read.Select(t => t.Name));
            Assert.Equal(4000000, read[1].Size);
        }

        [Fact]
        public void FilesAndPlaylistsImportedIntoTheStandinAppearInItsXml()
        {
            string lib = Path.Combine(Path.GetTempPath(), "itlib" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ITUNES_STANDIN_LIBRARY", lib);
            string src = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp3");
            File.WriteAllText(src, "not really audio");
            string name = Path.GetFileNameWithoutExtension(src), video = src.Replace(".mp3", "v.m4v");
            File.WriteAllText(video, "not really video");

            iTunesAppClass app = iTunesAppClass.getInstence();
            app.ProssgerMessagePlaylistEvent += (m, total, curr) => { };
            UnitFileEntity file = new UnitFileEntity { FileaPth = src, TrackName = name };
            file.DiscribleFile.TrackID = 7;
            UnitFileEntity movie = new UnitFileEntity { FileaPth = video, TrackName = name + "v" };
            movie.DiscribleFile.TrackID = 8;
            int ok = 0, playlists = 0;
            List<UnitFileEntity> done;
            app.ImportFilesToLibrary(new List<UnitFileEntity> { file, movie }, false, ref ok, out done, DateTime.Now.AddMinutes(-1));
            app.ImportPlaylistToLibaray(new List<PlaylistDiscrible> { new PlaylistDiscrible { PlaylistName = "Road", Items = new List<int> { 7 } } },
                new List<ImportFileDiscrible> { file.DiscribleFile }, ref playlists);

            Assert.Equal(new[] { 2, 1 }, new[] { ok, playlists });
            Assert.StartsWith(Path.Combine(lib, "iTunes Media", "Music"), file.DiscribleFile.MatchediTunesTrackPath);
            Assert.True(File.Exists(file.DiscribleFile.MatchediTunesTrackPath));
            List<Track> xml = new iTunesMusicXmlRead(Path.Combine(lib, "iTunes Music Library.xml")).AnalyzeData();
            Track t = xml.Single(x => x.Location.EndsWith(".mp3")), v = xml.Single(x => x.Location.EndsWith(".m4v"));
            Assert.Equal(name, t.Name);
            Assert.Contains(t.Playlistlist, p => p.Name == "Road" && p.Items.SequenceEqual(new[] { t.Trackid }));
            // The library tab's left menu starts from Music (kind 4); videos are under Movies (kind 2), in the XML and the .itl alike.
            FileInfo itl = new FileInfo(Path.Combine(lib, "iTunes Library.itl"));
            List<Playlist> written = new ParseLibrary().parse(itl).Playlists;
            new iTunesStandin.StandinLibrary(lib); // as the next process opening the folder: reads the XML back, writes both again
            foreach (List<Playlist> read in new[] { t.Playlistlist, written, new ParseLibrary().parse(itl).Playlists })
            {
                Assert.Equal(new[] { t.Trackid }, read.Single(p => p.Distinguishedkind == 4).Items);
                Assert.Equal(new[] { v.Trackid }, read.Single(p => p.Distinguishedkind == 2).Items);
            }
        }
    }
}
