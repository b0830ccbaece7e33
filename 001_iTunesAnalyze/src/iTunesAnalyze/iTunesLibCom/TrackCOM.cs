/*
 * Drives the player through its COM application object, itApp, to search the library, add files
 * and minimise the browser window. Every public method calls InitiTunesInstence first and then
 * works on itApp.LibraryPlaylist. COM failures inside the try blocks are caught and logged, and
 * come back as an empty list or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.SysLog;
using iTunesAnalyze.iTunesLibCom.Model;

namespace iTunesAnalyze.iTunesLibCom
{
    public class TrackCOM : iTunesLibCOM
    {

        public TrackCOM()
        {
            InitiTunesInstence();
        }

        #region --SearchTrackInfo--

        /// <summary>
        /// Maps the search kind to the COM search field, falling back to artists for any value not
        /// listed. Empty text returns every library track that has an artist, while other text uses
        /// the player's own search over the chosen field. Only artist, album and name are copied
        /// into each result.
        /// </summary>
        public List<iTunesTrack> SearchTrackInfo(string searchText, SearechEnum searchType)
        {
            InitiTunesInstence();
            iTunesLib.ITPlaylistSearchField searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
            switch (searchType)
            {
                case SearechEnum.SearchFieldAll:
                    searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldAll;
                    break;
                case SearechEnum.SearchFieldAlbums:
                    searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldAlbums;
                    break;
                case SearechEnum.SearchFieldArtists:
                    searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
                    break;
                case SearechEnum.SearchFieldComposers:
                    searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldComposers;
                    break;
                case SearechEnum.SearchFieldSongNames:
                    searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldSongNames;
                    break;
                case SearechEnum.SearchFieldVisible:
                    searchedFiled = iTunesLib.ITPlaylistSearchField.ITPlaylistSearchFieldVisible; break;
            }
            List<iTunesTrack> resultTracks = new List<iTunesTrack>();
            IEnumerable<iTunesLib.IITTrack> iiTTracks = null;

            try
            {
                if (string.IsNullOrEmpty(searchText))
                {
                    // A null LibraryPlaylist leaves the sequence null, which produces an empty
                    // result.
                    iiTTracks = itApp.LibraryPlaylist == null ? null : itApp.LibraryPlaylist.Tracks.Cast<iTunesLib.IITTrack>();

                    // Where is lazy, so the artist filter runs only when the sequence is counted
                    // and enumerated below.
                    iiTTracks = iiTTracks == null ? null : iiTTracks.Where(t => !string.IsNullOrEmpty(t.Artist));
                }
                else
                {
                    iTunesLib.IITTrackCollection trackColls = itApp.LibraryPlaylist.Search(searchText, searchedFiled);
                    iiTTracks = trackColls == null ? null : trackColls.Cast<iTunesLib.IITTrack>();
                }
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Search iTunes Track Is Error.");
            }
            if (iiTTracks != null && iiTTracks.Count() > 0)
            {
                foreach (iTunesLib.IITTrack itTrack in iiTTracks)
                {
                    iTunesTrack track = new iTunesTrack();
                    track.Artist = itTrack.Artist;
                    track.Album = itTrack.Album;
                    track.Name = itTrack.Name;
                    resultTracks.Add(track);
                }
                // Drops the reference and forces a collection once the values have been copied out
                // of the COM track objects.
                iiTTracks = null;
                GC.Collect();
            }
            return resultTracks;
        }

        #endregion

        #region --AddFileToLibrary--

        /// <summary>
        /// Returns true when AddFile returned a status object; an exception is logged and reported
        /// as false rather than rethrown.
        /// </summary>
        public bool AddFileToiTunesLib(string filePath)
        {
            InitiTunesInstence();
            iTunesLib.IITOperationStatus ost = null;
            try
            {
                ost = itApp.LibraryPlaylist.AddFile(filePath);
            }
            catch (Exception ex)
            {
                ost = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            if (ost == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds and logs in the same way as the one-argument form; success depends only on whether
        /// AddFile returned a status object.
        /// </summary>
        public bool AddFileToiTunesLib(string filePath, AddFileEnum fileEnum)
        {
            bool success = false;
            InitiTunesInstence();
            iTunesLib.IITOperationStatus ost = null;
            try
            {
                ost = itApp.LibraryPlaylist.AddFile(filePath);
            }
            catch (Exception ex)
            {
                ost = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            if (ost != null)
            {
                success = true;
            }
            else
            {
                iTunesLib.IITTrackCollection trackcoll = itApp.LibraryPlaylist.Tracks;
                if (trackcoll != null && trackcoll.Count > 0)
                {
                    // The player's collections are 1-based, so the last track is at Count.
                    iTunesLib.IITTrack lastTrack = trackcoll[trackcoll.Count];
                }
            }

            return success;

        }

        #endregion

        /// <summary>
        /// Asks the inherited window control for the minimised state and returns its result.
        /// </summary>
        public override bool SetiTunesWindowMinmized()
        {
            return this.ControliTunesBrowserWindow(WindowType.Minimized, true);
        }

    }
}
