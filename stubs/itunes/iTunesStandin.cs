/*
 * Stand-in for the iTunes application object (the COM server behind iTunesLib.iTunesApp), for
 * machines without it. iTunesLib.iTunesAppClass creates it when the setting (environment variable)
 * ITUNES_STANDIN_LIBRARY names a library folder. It keeps the library of that folder:
 *  - AddFile/AddFiles copy each file into <folder>/iTunes Media/Music (a file already in the
 *    library is not copied again) and return the added tracks; a missing file adds nothing;
 *  - each added track also goes into the distinguished playlist of its kind, as iTunes keeps them:
 *    Music (distinguished kind 4) for audio, Movies (kind 2) for video (.mp4, .m4v, .mov);
 *  - CreatePlaylist makes a user playlist; LibrarySource.Playlists holds the library playlist,
 *    Music, Movies and the user playlists; Search looks in name, artist, album as the search
 *    field asks;
 *  - every change is written at once to <folder>/iTunes Music Library.xml (LibraryXMLPath), the
 *    plist layout that iTunesMusicXmlRead reads, and the library is read back from that file
 *    when a process first opens the folder;
 *  - with it, <folder>/iTunes Library.itl, the binary library that 001's ParseLibrary reads, is
 *    written with 001's own Hdfm writer (version 10 layout: music folder, the tracks, the library
 *    playlist as master, Music, Movies, the user playlists). Pointing the setting at
 *    <My Music>/iTunes puts it where the program looks for it on a PC.
 * The browser window only keeps its flags; Quit keeps the library as it is. Linked into
 * 001_iTunesAnalyze by its csproj, since the iTunesLib interfaces are local to that assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTunesAnalyze.LibraryAnalyze;
using iTunesLib;
using ToolsHelper.Plist;

namespace iTunesStandin
{
    public class iTunesStandinApp : iTunesApp
    {
        private static StandinLibrary library;
        private readonly StandinLibrary lib;
        private readonly BrowserWindow window = new BrowserWindow();

        public iTunesStandinApp()
        {
            string folder = Path.GetFullPath(Environment.GetEnvironmentVariable("ITUNES_STANDIN_LIBRARY"));
            if (library == null || library.Folder != folder)
            {
                library = new StandinLibrary(folder);
            }
            lib = library;
        }

        public IITPlaylist CreatePlaylist(string playlistName) { return lib.CreatePlaylist(playlistName); }
        public void Quit() { }
        public IITBrowserWindow BrowserWindow { get { return window; } }
        public IITSource LibrarySource { get { return lib; } }
        public IITLibraryPlaylist LibraryPlaylist { get { return lib.Main; } }
        public string LibraryXMLPath { get { return lib.XmlPath; } }
    }

    public class BrowserWindow : IITBrowserWindow
    {
        public bool Visible { get; set; }
        public bool Minimized { get; set; }
        public bool Maximized { get; set; }
        public bool Zoomed { get; set; }
    }

    /// <summary>
    /// The library folder: its tracks and playlists, and the XML kept of them.
    /// </summary>
    public class StandinLibrary : IITSource
    {
        public readonly string Folder, XmlPath, MediaFolder, ItlPath;
        public readonly LibraryPlaylist Main;
        public readonly StandinPlaylist Music, Movies;
        public readonly List<StandinTrack> Tracks = new List<StandinTrack>();
        public readonly List<StandinPlaylist> AllPlaylists = new List<StandinPlaylist>();
        private int nextId = 100;

        public StandinLibrary(string folder)
        {
            Folder = folder;
            XmlPath = Path.Combine(folder, "iTunes Music Library.xml");
            MediaFolder = Path.Combine(folder, "iTunes Media", "Music");
            ItlPath = Path.Combine(folder, "iTunes Library.itl");
            Directory.CreateDirectory(MediaFolder);
            Main = new LibraryPlaylist(this, "Library", NextId());
            Music = new UserPlaylist(this, "Music", NextId()) { DistinguishedKind = 4 };
            Movies = new UserPlaylist(this, "Movies", NextId()) { DistinguishedKind = 2 };
            AllPlaylists.AddRange(new[] { Main, Music, Movies });
            if (File.Exists(XmlPath))
            {
                Load();
            }
            Save();
        }

        public int NextId() { return nextId++; }

        public IITPlaylistCollection Playlists { get { return new PlaylistCollection(AllPlaylists.Cast<IITPlaylist>().ToList()); } }

        public StandinPlaylist CreatePlaylist(string name)
        {
            StandinPlaylist pl = new UserPlaylist(this, name, NextId());
            AllPlaylists.Add(pl);
            Save();
            return pl;
        }

        /// <summary>
        /// Brings a file into the library, or finds the track that already holds it.
        /// </summary>
        public StandinTrack Import(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            string full = Path.GetFullPath(path);
            StandinTrack known = Tracks.FirstOrDefault(t => t.Location == full);
            if (known != null)
            {
                return known;
            }
            string dest = full;
            if (!full.StartsWith(Folder + Path.DirectorySeparatorChar))
            {
                dest = Path.Combine(MediaFolder, Path.GetFileName(full));
                for (int n = 1; File.Exists(dest); n++)
                {
                    dest = Path.Combine(MediaFolder, Path.GetFileNameWithoutExtension(full) + " " + n + Path.GetExtension(full));
                }
                File.Copy(full, dest);
            }
            StandinTrack track = new StandinTrack(this, NextId(), dest);
            track.ReadTags();
            Tracks.Add(track);
            Main.Items.Add(track);
            (IsVideo(dest) ? Movies : Music).Items.Add(track);
            return track;
        }

        private static bool IsVideo(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".mp4" || ext == ".m4v" || ext == ".mov";
        }

        private static string ToUrl(string path) { return "file://localhost" + new Uri(path).AbsolutePath; }

        private static string FromUrl(string url)
        {
            string path = Uri.UnescapeDataString(url.Substring("file://localhost".Length));
            return path.Length > 2 && path[2] == ':' ? path.Substring(1) : path;
        }

        public void Save()
        {
            Dictionary<string, object> tracks = new Dictionary<string, object>();
            foreach (StandinTrack t in Tracks)
            {
                tracks[t.Id.ToString()] = new Dictionary<string, object>
                {
                    { "Track ID", (long)t.Id }, { "Name", t.Name }, { "Artist", t.Artist }, { "Album", t.Album },
                    { "Kind", t.Kind }, { "Size", new FileInfo(t.Location).Length }, { "Date Modified", t.ModificationDate },
                    { "Date Added", t.DateAdded }, { "Play Count", (long)t.PlayedCount }, { "Rating", (long)t.Rating }, { "Total Time", (long)t.TotalTime },
                    { "Persistent ID", t.Id.ToString("X16") }, { "Track Type", "File" }, { "Location", ToUrl(t.Location) }
                };
            }
            List<object> playlists = AllPlaylists.Select(p => (object)new Dictionary<string, object>
            {
                { "Name", p.Name }, { "Master", p == Main }, { "Playlist ID", (long)p.playlistID }, { "Distinguished Kind", (long)p.DistinguishedKind },
                { "Playlist Persistent ID", p.playlistID.ToString("X16") }, { "All Items", true },
                { "Playlist Items", p.Items.Select(t => (object)new Dictionary<string, object> { { "Track ID", (long)t.Id } }).ToList() }
            }).ToList();
            Dictionary<string, object> root = new Dictionary<string, object>
            {
                { "Major Version", 1L }, { "Minor Version", 1L }, { "Music Folder", ToUrl(Path.Combine(Folder, "iTunes Media")) + "/" },
                { "Tracks", tracks }, { "Playlists", playlists }
            };
            PListReadWrite.writeXml(root, XmlPath);
            SaveItl();
        }

        private static readonly DateTime MacEpoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static byte[] Int(int v) { return Util.GetBytes(v, 4); }

        private static byte[] Chunk(string tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            return Int(Util.fromString(tag)).Concat(Int(body.Length + 8)).Concat(body).ToArray();
        }

        /// <summary>A text data chunk (UTF-8) of the track or playlist before it.</summary>
        private static byte[] Text(int type, string text)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            return Chunk("hohm", Int(type), Int(2), Int(b.Length), Int(0), b);
        }

        private static int MacTime(DateTime t) { return (int)(uint)Math.Max(0, (t.ToUniversalTime() - MacEpoch).TotalSeconds); }

        /// <summary>An 8-byte persistent id from the library's number for the item.</summary>
        private static byte[] Pid(int id) { return Int(0).Concat(Int(id)).ToArray(); }

        private static byte[] PlaylistChunks(StandinPlaylist p, bool master)
        {
            return Chunk("hpim", Int(master ? 1 : 0), Int(p.playlistID), Int(p.DistinguishedKind), Int(1), Pid(p.playlistID))
                .Concat(Text(ParseLibrary.HOHM_PLAYLIST_NAME, p.Name))
                .Concat(p.Items.SelectMany(t => Chunk("hptm", Int(t.Id)))).ToArray();
        }

        /// <summary>
        /// Writes iTunes Library.itl: an inline hdfm header, the music folder, each track (htim and
        /// its name, artist, album, kind and location), then the playlists with their entries.
        /// </summary>
        private void SaveItl()
        {
            byte[] inline = Int(0).Concat(Int(0)).Concat(Int(0)).Concat(new byte[] { 4 }).Concat(System.Text.Encoding.ASCII.GetBytes("10.0")).ToArray();
            Hdfm header = Hdfm.readInline(new BinaryReader(new MemoryStream(inline)), inline.Length + 8, 8, true);
            IEnumerable<byte> body = Chunk("hdfm", inline).Concat(Text(ParseLibrary.HOHM_LOCATION, ToUrl(Path.Combine(Folder, "iTunes Media")) + "/"));
            foreach (StandinTrack t in Tracks)
            {
                int kind = IsVideo(t.Location) ? 2 : 1;
                body = body.Concat(Chunk("htim", Int(t.Id), Int((int)new FileInfo(t.Location).Length), Int(t.TotalTime), Int(0), Int(0),
                        Int(t.PlayedCount), Int(t.PlayedDate == default(DateTime) ? 0 : MacTime(t.PlayedDate)), Int(t.Rating), Int(kind),
                        Int(MacTime(t.DateAdded)), Int(MacTime(t.ModificationDate)), Int(0), Int(0), new byte[2], Pid(t.Id)))
                    .Concat(Text(ParseLibrary.HOHM_NAME, t.Name)).Concat(Text(ParseLibrary.HOHM_ARTIST, t.Artist))
                    .Concat(Text(ParseLibrary.HOHM_ALBUM, t.Album)).Concat(Text(ParseLibrary.HOHM_KIND, t.Kind))
                    .Concat(Text(ParseLibrary.HOHM_LOCATION, ToUrl(t.Location)));
            }
            foreach (StandinPlaylist p in AllPlaylists)
            {
                body = body.Concat(PlaylistChunks(p, p == Main));
            }
            header.fileData = body.ToArray();
            header.compressContents = true;
            header.write(new BinaryWriter(File.Create(ItlPath)));
        }

        private void Load()
        {
            Dictionary<string, object> root = PListReadWrite.readPlist(XmlPath);
            Dictionary<int, StandinTrack> byId = new Dictionary<int, StandinTrack>();
            foreach (object value in ((Dictionary<string, object>)root["Tracks"]).Values)
            {
                Dictionary<string, object> d = (Dictionary<string, object>)value;
                StandinTrack t = new StandinTrack(this, Convert.ToInt32(d["Track ID"]), FromUrl((string)d["Location"]));
                t.SetTags((string)d["Name"], (string)d["Artist"], (string)d["Album"], (string)d["Kind"]);
                t.DateAdded = (DateTime)d["Date Added"];
                t.ModificationDate = (DateTime)d["Date Modified"];
                t.PlayedCount = Convert.ToInt32(d["Play Count"]);
                t.Rating = Convert.ToInt32(d["Rating"]);
                t.TotalTime = d.ContainsKey("Total Time") ? Convert.ToInt32(d["Total Time"]) : 0;
                byId[t.Id] = t;
                Tracks.Add(t);
            }
            foreach (object value in (List<object>)root["Playlists"])
            {
                Dictionary<string, object> d = (Dictionary<string, object>)value;
                StandinPlaylist pl = (bool)d["Master"] ? Main : new[] { Music, Movies }.FirstOrDefault(p => p.DistinguishedKind == Convert.ToInt32(d["Distinguished Kind"]))
                    ?? new UserPlaylist(this, (string)d["Name"], Convert.ToInt32(d["Playlist ID"]));
                if (!AllPlaylists.Contains(pl)) AllPlaylists.Add(pl);
                foreach (object item in (List<object>)d["Playlist Items"])
                {
                    pl.Items.Add(byId[Convert.ToInt32(((Dictionary<string, object>)item)["Track ID"])]);
                }
            }
            nextId = Math.Max(Tracks.Select(t => t.Id).DefaultIfEmpty(0).Max(), AllPlaylists.Max(p => p.playlistID)) + 1;
        }
    }

    public class StandinTrack : IITFileOrCDTrack
    {
        private readonly StandinLibrary lib;
        private int playedCount, rating;
        private DateTime playedDate;
        public readonly int Id;
        public DateTime DateAdded = DateTime.Now, ModificationDate = DateTime.Now;

        public StandinTrack(StandinLibrary lib, int id, string location)
        {
            this.lib = lib;
            Id = id;
            Location = location;
            Name = Path.GetFileNameWithoutExtension(location);
            Album = Artist = "";
            Kind = "File";
        }

        /// <summary>
        /// Title, artist and album from the file's tags, where it has any.
        /// </summary>
        public void ReadTags()
        {
            try
            {
                using (TagLib.File f = TagLib.File.Create(Location))
                {
                    SetTags(string.IsNullOrEmpty(f.Tag.Title) ? Name : f.Tag.Title, f.Tag.FirstPerformer ?? "", f.Tag.Album ?? "", f.MimeType);
                    TotalTime = (int)f.Properties.Duration.TotalMilliseconds;
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetTags(string name, string artist, string album, string kind) { Name = name; Artist = artist; Album = album; Kind = kind; }

        public string Kind;
        /// <summary>Duration in milliseconds, from the file's properties.</summary>
        public int TotalTime;
        public string Name { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public int PlayedCount { get { return playedCount; } set { playedCount = value; lib.Save(); } }
        public DateTime PlayedDate { get { return playedDate; } set { playedDate = value; lib.Save(); } }
        public int Rating { get { return rating; } set { rating = value; lib.Save(); } }
        DateTime IITFileOrCDTrack.ModificationDate { get { return ModificationDate; } }
        public string Location { get; private set; }
    }

    public abstract class StandinPlaylist : IITPlaylist
    {
        protected readonly StandinLibrary lib;
        public readonly List<StandinTrack> Items = new List<StandinTrack>();
        /// <summary>The kind iTunes gives its own playlists (4 Music, 2 Movies); 0 for the others.</summary>
        public int DistinguishedKind;

        protected StandinPlaylist(StandinLibrary lib, string name, int id)
        {
            this.lib = lib;
            Name = name;
            playlistID = id;
        }

        public string Name { get; set; }
        public int Index { get { return lib.AllPlaylists.IndexOf(this) + 1; } }
        public int playlistID { get; private set; }
        public IITTrackCollection Tracks { get { return new TrackCollection(Items.Cast<IITTrack>().ToList()); } }

        public IITOperationStatus AddFile(string filePath)
        {
            object paths = new[] { filePath };
            return AddFiles(ref paths);
        }

        /// <summary>
        /// Imports each path (a string array, or any list of strings); null when nothing was added.
        /// </summary>
        public IITOperationStatus AddFiles(ref object filePaths)
        {
            List<IITTrack> added = new List<IITTrack>();
            foreach (object path in (IEnumerable)filePaths)
            {
                StandinTrack track = lib.Import(path.ToString());
                if (track == null) continue;
                if (!Items.Contains(track)) Items.Add(track);
                added.Add(track);
            }
            lib.Save();
            return added.Count == 0 ? null : new OperationStatus(new TrackCollection(added));
        }
    }

    public class LibraryPlaylist : StandinPlaylist, IITLibraryPlaylist
    {
        public LibraryPlaylist(StandinLibrary lib, string name, int id) : base(lib, name, id) { }

        public IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields)
        {
            Func<string, bool> has = s => s != null && s.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
            List<IITTrack> found = Items.Where(t =>
                (searchFields == ITPlaylistSearchField.ITPlaylistSearchFieldArtists && has(t.Artist))
                || (searchFields == ITPlaylistSearchField.ITPlaylistSearchFieldAlbums && has(t.Album))
                || (searchFields == ITPlaylistSearchField.ITPlaylistSearchFieldSongNames && has(t.Name))
                || ((searchFields == ITPlaylistSearchField.ITPlaylistSearchFieldAll || searchFields == ITPlaylistSearchField.ITPlaylistSearchFieldVisible)
                    && (has(t.Name) || has(t.Artist) || has(t.Album)))).Cast<IITTrack>().ToList();
            return found.Count == 0 ? null : new TrackCollection(found);
        }
    }

    public class UserPlaylist : StandinPlaylist, IITUserPlaylist
    {
        public UserPlaylist(StandinLibrary lib, string name, int id) : base(lib, name, id) { }

        public IITTrack AddTrack(ref object iTrackToAdd)
        {
            StandinTrack track = (StandinTrack)iTrackToAdd;
            Items.Add(track);
            lib.Save();
            return track;
        }

        // the player's AddURL slot, which nothing here calls
        void IITUserPlaylist._VtblGap1_1() { }
    }

    public class OperationStatus : IITOperationStatus
    {
        public OperationStatus(IITTrackCollection tracks) { Tracks = tracks; }
        public IITTrackCollection Tracks { get; private set; }
    }

    /// <summary>
    /// Collections index from 1, as the player's do.
    /// </summary>
    public class TrackCollection : IITTrackCollection
    {
        private readonly List<IITTrack> items;
        public TrackCollection(List<IITTrack> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IITTrack this[int index] { get { return items[index - 1]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class PlaylistCollection : IITPlaylistCollection
    {
        private readonly List<IITPlaylist> items;
        public PlaylistCollection(List<IITPlaylist> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IITPlaylist this[int index] { get { return items[index - 1]; } }
        public IITPlaylist this[string name] { get { return items.FirstOrDefault(p => p.Name == name); } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}
