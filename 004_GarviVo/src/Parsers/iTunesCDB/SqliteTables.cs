/*
 * Keeps the SQLite databases of iOS 3 and 4 (iTunes_Control/iTunes/iTunes Library.itlp) in step
 * with the music database: Update copies Library.itdb and Locations.itdb to the session folder,
 * reads the lookup tables, deletes the items no longer in the track list, inserts the new ones
 * (item row, artist/album/genre/composer lookups, location row), cleans up, copies both files back
 * and writes Locations.itdb.cbk: the signature of the model (none where the model needs none), the
 * final SHA-1, then the SHA-1 of each 1024-byte block of Locations.itdb.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.iTunesCDB
{
    internal class SqliteTables
    {
        protected IPod _iPod;
        protected SQLiteConnection _libraryConnection;
        protected SQLiteConnection _locationsConnection;
        protected List<Entry> _baseLocations;
        protected List<Entry> _genres;
        protected List<Entry> _artists;
        protected List<AlbumEntry> _albums;
        protected Dictionary<string, int> _locationKinds = new Dictionary<string, int>();
        protected long _nextAlbumId = 1;
        protected long _nextArtistId = 1;
        protected int _nextBaseLocationId = 1;
        protected int _nextGenreId = 1;
        protected int _nextKindId = 1;
        private string _localFolder;

        private const string InsertItemSql = "insert into item (pid, media_kind, date_modified, year, is_compilation, remember_bookmark, total_time_ms, track_number, track_count, disc_number, disc_count, genre_id, album_pid, artist_pid, composer_pid, title, artist, album, album_artist, composer, sort_title, sort_artist, sort_album, comment) values (@pid, @media_kind, @date_modified, @year, @is_compilation, @remember_bookmark, @total_time_ms, @track_number, @track_count, @disc_number, @disc_count, @genre_id, @album_pid, @artist_pid, @composer_pid, @title, @artist, @album, @album_artist, @composer, @sort_title, @sort_artist, @sort_album, @comment)";

        public SqliteTables(IPod iPod)
        {
            _iPod = iPod;
        }

        private string DevicePath(string name)
        {
            return Path.Combine(_iPod.FileSystem.ITunesFolderPath, "iTunes Library.itlp", name);
        }

        public virtual void Initialize()
        {
            _localFolder = Path.Combine(_iPod.Session.TempFilesPath, "iTunes Library.itlp");
            Directory.CreateDirectory(_localFolder);
            _libraryConnection = Open("Library.itdb");
            _locationsConnection = Open("Locations.itdb");
            ReadLookupTables();
        }

        private SQLiteConnection Open(string name)
        {
            string local = Path.Combine(_localFolder, name);
            File.Delete(local);
            _iPod.FileSystem.CopyFileFromDevice(DevicePath(name), local);
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + local + ";Version=3;");
            connection.Open();
            return connection;
        }

        protected virtual void ReadLookupTables()
        {
            _baseLocations = Read(_locationsConnection, "select id, path from base_location order by id", ref _nextBaseLocationId);
            _genres = Read(_libraryConnection, "select id, genre from genre_map order by id", ref _nextGenreId);
            int next = 1;
            _artists = Read(_libraryConnection, "select pid, name from item_artist order by pid", ref next);
            _nextArtistId = next;
            _albums = new List<AlbumEntry>();
            using (SQLiteCommand cmd = new SQLiteCommand("select pid, ifnull(artist_pid,0), name from album order by pid", _libraryConnection))
            using (SQLiteDataReader sdr = cmd.ExecuteReader())
                while (sdr.Read())
                {
                    if (!sdr.IsDBNull(2))
                        _albums.Add(new AlbumEntry() { Id = sdr.GetInt64(0), ArtistId = sdr.GetInt64(1), Value = sdr.GetString(2) });
                    _nextAlbumId = sdr.GetInt64(0) + 1;
                }
            foreach (Entry kind in Read(_libraryConnection, "select id, kind from location_kind_map order by id", ref _nextKindId))
                _locationKinds[kind.Value] = (int)kind.Id;
        }

        private static List<Entry> Read(SQLiteConnection connection, string sql, ref int nextId)
        {
            List<Entry> entries = new List<Entry>();
            using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
            using (SQLiteDataReader sdr = cmd.ExecuteReader())
                while (sdr.Read())
                {
                    if (!sdr.IsDBNull(1))
                        entries.Add(new Entry() { Id = sdr.GetInt64(0), Value = sdr.GetString(1) });
                    nextId = (int)sdr.GetInt64(0) + 1;
                }
            return entries;
        }

        protected virtual long GetArtistId(string artist, Track track)
        {
            Entry entry = _artists.Find(a => a.Value.Equals(artist, StringComparison.InvariantCultureIgnoreCase));
            if (entry == null)
            {
                using (SQLiteCommand cmd = new SQLiteCommand("insert into item_artist (pid, name, sort_name) values(@pid, @name, @sort_name)", _libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@pid", _nextArtistId);
                    cmd.Parameters.AddWithValue("@name", artist);
                    cmd.Parameters.AddWithValue("@sort_name", GetSortString(artist));
                    cmd.ExecuteNonQuery();
                }
                entry = new Entry() { Id = _nextArtistId++, Value = artist };
                _artists.Add(entry);
            }
            return entry.Id;
        }

        protected virtual long GetAlbumArtistId(string artist, Track track)
        {
            return GetArtistId(artist, track);
        }

        protected virtual long GetAlbumId(Track track, long artistId)
        {
            AlbumEntry album = _albums.Find(a => a.Value.Equals(track.Album, StringComparison.InvariantCultureIgnoreCase) && a.ArtistId == artistId);
            if (album == null)
            {
                using (SQLiteCommand cmd = new SQLiteCommand("insert into album (pid, name, sort_name, artist_pid) values(@pid, @name, @sort_name, @artist_pid)", _libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@pid", _nextAlbumId);
                    cmd.Parameters.AddWithValue("@name", track.Album);
                    cmd.Parameters.AddWithValue("@sort_name", GetSortString(track.Album));
                    cmd.Parameters.AddWithValue("@artist_pid", artistId);
                    cmd.ExecuteNonQuery();
                }
                album = new AlbumEntry() { Id = _nextAlbumId++, ArtistId = artistId, Value = track.Album };
                _albums.Add(album);
            }
            return album.Id;
        }

        private int GetGenreId(string genre)
        {
            Entry entry = _genres.Find(g => g.Value.Equals(genre, StringComparison.InvariantCultureIgnoreCase));
            if (entry == null)
            {
                using (SQLiteCommand cmd = new SQLiteCommand("insert into genre_map (id, genre) values(@id, @genre)", _libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@id", _nextGenreId);
                    cmd.Parameters.AddWithValue("@genre", genre);
                    cmd.ExecuteNonQuery();
                }
                entry = new Entry() { Id = _nextGenreId++, Value = genre };
                _genres.Add(entry);
            }
            return (int)entry.Id;
        }

        /// <summary>
        /// The ICU sort key of a name (numbers compared by value), as the device sorts.
        /// </summary>
        protected object GetSortString(string value)
        {
            PlayCounts.Sqlite.Icu.Initialize();
            return PlayCounts.Sqlite.Icu.Collator.GetSortKey(value ?? string.Empty).KeyData;
        }

        protected virtual SQLiteCommand CreateDeleteItemCommand()
        {
            return new SQLiteCommand("delete from item where pid=@pid", _libraryConnection);
        }

        public virtual void FillTrackParameters(SQLiteCommand cmd, Track track)
        {
            string artist = track.Artist ?? string.Empty;
            string albumArtist = string.IsNullOrEmpty(track.AlbumArtist) ? artist : track.AlbumArtist;
            long artistId = GetArtistId(artist, track);
            long albumId = GetAlbumId(track, GetAlbumArtistId(albumArtist, track));
            cmd.Parameters["@pid"].Value = track.DBId;
            cmd.Parameters["@media_kind"].Value = (int)track.MediaType;
            cmd.Parameters["@date_modified"].Value = Seconds2001(track.DateLastModified.DateTime);
            cmd.Parameters["@year"].Value = track.Year;
            cmd.Parameters["@is_compilation"].Value = track.IsCompilation ? 1 : 0;
            cmd.Parameters["@remember_bookmark"].Value = track.RememberPlaybackPosition ? 1 : 0;
            cmd.Parameters["@total_time_ms"].Value = track.Length == null ? 0 : track.Length.MilliSeconds;
            cmd.Parameters["@track_number"].Value = track.TrackNumber;
            cmd.Parameters["@track_count"].Value = track.AlbumTrackCount;
            cmd.Parameters["@disc_number"].Value = track.DiscNumber;
            cmd.Parameters["@disc_count"].Value = track.TotalDiscCount;
            cmd.Parameters["@genre_id"].Value = string.IsNullOrEmpty(track.Genre) ? 0 : GetGenreId(track.Genre);
            cmd.Parameters["@album_pid"].Value = albumId;
            cmd.Parameters["@artist_pid"].Value = artistId;
            cmd.Parameters["@composer_pid"].Value = 0;
            cmd.Parameters["@title"].Value = track.Title;
            cmd.Parameters["@artist"].Value = track.Artist;
            cmd.Parameters["@album"].Value = track.Album;
            cmd.Parameters["@album_artist"].Value = albumArtist;
            cmd.Parameters["@composer"].Value = track.Composer;
            cmd.Parameters["@sort_title"].Value = GetSortString(track.Title);
            cmd.Parameters["@sort_artist"].Value = GetSortString(track.Artist);
            cmd.Parameters["@sort_album"].Value = GetSortString(track.Album);
            cmd.Parameters["@comment"].Value = track.Comment;
        }

        private static long Seconds2001(DateTime time)
        {
            return time.Year < 2001 ? 0 : (long)(time.ToUniversalTime() - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public virtual void Cleanup()
        {
        }

        protected virtual byte[] CalculateHashForCBK(byte[] finalSha1Hash)
        {
            return new byte[0];
        }

        /// <summary>
        /// Brings both databases in line with the tracks and puts them back on the device.
        /// </summary>
        internal void Update(TrackList tracks)
        {
            Initialize();
            try
            {
                HashSet<long> present = new HashSet<long>();
                using (SQLiteCommand cmd = new SQLiteCommand("select pid from item", _libraryConnection))
                using (SQLiteDataReader sdr = cmd.ExecuteReader())
                    while (sdr.Read())
                        present.Add(sdr.GetInt64(0));
                HashSet<long> wanted = new HashSet<long>(tracks.Select(t => t.DBId));

                using (SQLiteTransaction libraryTx = _libraryConnection.BeginTransaction())
                using (SQLiteTransaction locationsTx = _locationsConnection.BeginTransaction())
                {
                    foreach (long pid in present.Where(p => !wanted.Contains(p)))
                    {
                        using (SQLiteCommand delete = CreateDeleteItemCommand())
                        {
                            delete.Parameters.AddWithValue("@pid", pid);
                            delete.ExecuteNonQuery();
                        }
                        using (SQLiteCommand delete = new SQLiteCommand("delete from location where item_pid=@pid", _locationsConnection))
                        {
                            delete.Parameters.AddWithValue("@pid", pid);
                            delete.ExecuteNonQuery();
                        }
                    }
                    foreach (Track track in tracks.Where(t => !present.Contains(t.DBId)))
                        Insert(track);
                    Cleanup();
                    libraryTx.Commit();
                    locationsTx.Commit();
                }
            }
            finally
            {
                _libraryConnection.Close();
                _locationsConnection.Close();
                SQLiteConnection.ClearAllPools();
            }
            _iPod.FileSystem.CopyFileToDevice(Path.Combine(_localFolder, "Library.itdb"), DevicePath("Library.itdb"));
            _iPod.FileSystem.CopyFileToDevice(Path.Combine(_localFolder, "Locations.itdb"), DevicePath("Locations.itdb"));
            string cbk = Path.Combine(_localFolder, "Locations.itdb.cbk");
            File.WriteAllBytes(cbk, BuildCbk(File.ReadAllBytes(Path.Combine(_localFolder, "Locations.itdb"))));
            _iPod.FileSystem.CopyFileToDevice(cbk, DevicePath("Locations.itdb.cbk"));
        }

        private void Insert(Track track)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(InsertItemSql, _libraryConnection))
            {
                foreach (string name in InsertItemSql.Split('(', ')')[3].Split(','))
                    cmd.Parameters.Add(new SQLiteParameter(name.Trim()));
                FillTrackParameters(cmd, track);
                cmd.ExecuteNonQuery();
            }
            string path = track.FilePath ?? string.Empty;
            string folder = Path.GetDirectoryName(path).Replace('\\', '/');
            Entry baseLocation = _baseLocations.Find(b => b.Value == folder);
            if (baseLocation == null)
            {
                using (SQLiteCommand cmd = new SQLiteCommand("insert into base_location (id, path) values(@id, @path)", _locationsConnection))
                {
                    cmd.Parameters.AddWithValue("@id", _nextBaseLocationId);
                    cmd.Parameters.AddWithValue("@path", folder);
                    cmd.ExecuteNonQuery();
                }
                baseLocation = new Entry() { Id = _nextBaseLocationId++, Value = folder };
                _baseLocations.Add(baseLocation);
            }
            string kind = track.FileType ?? string.Empty;
            if (!_locationKinds.ContainsKey(kind))
            {
                using (SQLiteCommand cmd = new SQLiteCommand("insert into location_kind_map (id, kind) values(@id, @kind)", _libraryConnection))
                {
                    cmd.Parameters.AddWithValue("@id", _nextKindId);
                    cmd.Parameters.AddWithValue("@kind", kind);
                    cmd.ExecuteNonQuery();
                }
                _locationKinds[kind] = _nextKindId++;
            }
            string extension = Path.GetExtension(path).TrimStart('.').ToUpperInvariant().PadRight(4).Substring(0, 4);
            using (SQLiteCommand cmd = new SQLiteCommand("insert into location (item_pid, sub_id, base_location_id, location_type, location, extension, kind_id, date_created, file_size) values(@item_pid, 0, @base_location_id, @location_type, @location, @extension, @kind_id, @date_created, @file_size)", _locationsConnection))
            {
                cmd.Parameters.AddWithValue("@item_pid", track.DBId);
                cmd.Parameters.AddWithValue("@base_location_id", baseLocation.Id);
                cmd.Parameters.AddWithValue("@location_type", FourCC("FILE"));
                cmd.Parameters.AddWithValue("@location", Path.GetFileName(path));
                cmd.Parameters.AddWithValue("@extension", FourCC(extension));
                cmd.Parameters.AddWithValue("@kind_id", _locationKinds[kind]);
                cmd.Parameters.AddWithValue("@date_created", Seconds2001(track.DateAdded.DateTime));
                cmd.Parameters.AddWithValue("@file_size", track.FileSize == null ? 0 : track.FileSize.ByteCount);
                cmd.ExecuteNonQuery();
            }
        }

        private static int FourCC(string code)
        {
            byte[] b = Encoding.ASCII.GetBytes(code);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        private byte[] BuildCbk(byte[] locations)
        {
            List<byte> blocks = new List<byte>();
            using (SHA1 sha1 = SHA1.Create())
            {
                for (int offset = 0; offset < locations.Length; offset += 1024)
                    blocks.AddRange(sha1.ComputeHash(locations, offset, Math.Min(1024, locations.Length - offset)));
                byte[] final = sha1.ComputeHash(blocks.ToArray());
                return CalculateHashForCBK(final).Concat(final).Concat(blocks).ToArray();
            }
        }
    }
}
