/*
 * Stand-in for the iTunes application object (the COM server behind iTunesLib.iTunesApp), for
 * machines without it. iTunesLib.iTunesAppClass creates it when the setting (environment variable)
 * ITUNES_STANDIN_LIBRARY names a library folder. It keeps the library of that folder:
 *  - AddFile/AddFiles copy each file into <folder>/iTunes Media/Music (a file already in the
 *    library is not copied again) and return the added tracks; a missing file adds nothing;
 *  - CreatePlaylist makes a user playlist; LibrarySource.Playlists holds the library playlist and
 *    the user playlists; Search looks in name, artist, album as the search field asks;
 *  - every change is written at once to <folder>/iTunes Music Library.xml (LibraryXMLPath), the
 *    plist layout that iTunesMusicXmlRead reads, and the library is read back from that file
 *    when a process first opens the folder.
 * The browser window only keeps its flags; Quit keeps the library as it is. Linked into
 * 001_iTunesAnalyze by its csproj, since the iTunesLib interfaces are local to that assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public readonly string Folder, XmlPath, MediaFolder;
        public readonly LibraryPlaylist Main;
        public readonly List<StandinTrack> Tracks = new List<StandinTrack>();
        public readonly List<StandinPlaylist> AllPlaylists = new List<StandinPlaylist>();
        private int nextId = 100;

        public StandinLibrary(string folder)
        {
            Folder = folder;
            XmlPath = Path.Combine(folder, "iTunes Music Library.xml");
            MediaFolder = Path.Combine(folder, "iTunes Media", "Music");
            Directory.CreateDirectory(MediaFolder);
            Main = new LibraryPlaylist(this, "Library", NextId());
            AllPlaylists.Add(Main);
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
            return track;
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
                    { "Date Added", t.DateAdded }, { "Play Count", (long)t.PlayedCount }, { "Rating", (long)t.Rating },
                    { "Persistent ID", t.Id.ToString("X16") }, { "Track Type", "File" }, { "Location", ToUrl(t.Location) }
                };
            }
            List<object> playlists = AllPlaylists.Select(p => (object)new Dictionary<string, object>
            {
                { "Name", p.Name }, { "Master", p == Main }, { "Playlist ID", (long)p.playlistID },
                { "Playlist Persistent ID", p.playlistID.ToString("X16") }, { "All Items", true },
                { "Playlist Items", p.Items.Select(t => (object)new Dictionary<string, object> { { "Track ID", (long)t.Id } }).ToList() }
            }).ToList();
            Dictionary<string, object> root = new Dictionary<string, object>
            {
                { "Major Version", 1L }, { "Minor Version", 1L }, { "Music Folder", ToUrl(Path.Combine(Folder, "iTunes Media")) + "/" },
                { "Tracks", tracks }, { "Playlists", playlists }
            };
            PListReadWrite.writeXml(root, XmlPath);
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
                byId[t.Id] = t;
                Tracks.Add(t);
            }
            foreach (object value in (List<object>)root["Playlists"])
            {
                Dictionary<string, object> d = (Dictionary<string, object>)value;
                StandinPlaylist pl = (bool)d["Master"] ? Main : new UserPlaylist(this, (string)d["Name"], Convert.ToInt32(d["Playlist ID"]));
                if (pl != Main) AllPlaylists.Add(pl);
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
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetTags(string name, string artist, string album, string kind) { Name = name; Artist = artist; Album = album; Kind = kind; }

        public string Kind;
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
