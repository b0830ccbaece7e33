/*
 * Brings the play counts, last-played dates and ratings that the device recorded into the music
 * database: from MediaLibrary.sqlitedb on iOS 5 and later (IOS5Sqlite), from the iTunes
 * Library.itlp Dynamic.itdb on iOS 3 and 4 (IOSSqlite), and from the "Play Counts" file of classic
 * iPods, whose entries follow the track order and count plays since the last sync (the file is
 * removed once merged). Changed tracks mark the database dirty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarviVo.DataTypes;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers.PlayCounts.Sqlite;

namespace GarviVo.Parsers.PlayCounts
{
    public class PlayCounts
    {
        private MusicDatabase _musicDatabase;
        private IPod _iPod;

        public PlayCounts(MusicDatabase musicDatabase)
        {
            _musicDatabase = musicDatabase;
            _iPod = musicDatabase.IPod;
        }

        public void MergeChanges()
        {
            if (_iPod.DeviceInfo.IsIosDevice)
            {
                string version = _iPod.DeviceInfo.Version ?? string.Empty;
                bool below5 = version.StartsWith("3.") || version.StartsWith("4.");
                string file = below5 ? Path.Combine(_iPod.FileSystem.ITunesFolderPath, "iTunes Library.itlp", "Dynamic.itdb")
                                     : Path.Combine(_iPod.FileSystem.ITunesFolderPath, "MediaLibrary.sqlitedb");
                if (!_iPod.FileSystem.FileExists(file))
                    return;
                SqliteTables source = below5 ? (SqliteTables)new IOSSqlite(_iPod) : new IOS5Sqlite(_iPod);
                foreach (Entry entry in source.GetPlayCoutsAndRating())
                {
                    Track track = _musicDatabase.TracksList.FindByDBId(long.Parse(entry.PersistentID));
                    if (track != null)
                        Apply(track, entry.PlayCount, entry.DateLastPlayed, entry.Rating, false);
                }
            }
            else
            {
                MergePlayCountsFile();
            }
        }

        private void Apply(Track track, int playCount, DateTime lastPlayed, int rating, bool increment)
        {
            int count = increment ? track.PlayCount + playCount : playCount;
            if (count != track.PlayCount)
            {
                track.PlayCount = count;
                _musicDatabase.IsDirty = true;
            }
            if (lastPlayed > track.DateLastPlayed.DateTime && lastPlayed.Year > 1904)
            {
                track.DateLastPlayed = new IPodDateTime(lastPlayed);
                _musicDatabase.IsDirty = true;
            }
            if (rating >= 0 && rating <= 100 && rating != (int)track.Rating.ITunesRating)
            {
                track.Rating = new IPodRating((uint)rating);
                _musicDatabase.IsDirty = true;
            }
        }

        /// <summary>
        /// "mhdp" header: 4 header size, 8 entry size, 12 entry count; each entry: play count,
        /// last played (Mac time), bookmark, rating (0-100, when the entry holds it).
        /// </summary>
        private void MergePlayCountsFile()
        {
            string file = Path.Combine(_iPod.FileSystem.ITunesFolderPath, "Play Counts");
            if (!_iPod.FileSystem.FileExists(file))
                return;
            string local = Path.Combine(_iPod.Session.TempFilesPath, "Play Counts");
            _iPod.FileSystem.CopyFileFromDevice(file, local);
            byte[] data = File.ReadAllBytes(local);
            int headerSize = BitConverter.ToInt32(data, 4), entrySize = BitConverter.ToInt32(data, 8), count = BitConverter.ToInt32(data, 12);
            List<Track> tracks = new List<Track>(_musicDatabase.TracksList);
            for (int i = 0; i < count && i < tracks.Count; i++)
            {
                int offset = headerSize + i * entrySize;
                int plays = BitConverter.ToInt32(data, offset);
                uint played = BitConverter.ToUInt32(data, offset + 4);
                int rating = entrySize >= 16 ? BitConverter.ToInt32(data, offset + 12) : -1;
                Apply(tracks[i], plays, new IPodDateTime(played).DateTime, rating, true);
            }
            _iPod.FileSystem.DeleteFile(file);
        }
    }
}
