/*
 * Declares the state and operations shared by media database parsers: subclasses fill the
 * protected playlist and track lists, which callers reach through the public properties, and
 * supply every open, save, query, clean and delete step.
 */
using System;
using System.Collections.Generic;



namespace GarviVo.ParsesSqlite
{
    public abstract class MediaSqliteParseAbstract
    {
        //=============Public attribute==================
        public List<PlaylistFromSqlite> PlaylistList
        {
            // Stores the given reference without copying it or checking for null, so the caller
            // and the subclass then share one list.
            set { this._playlistList = value; }
            get { return this._playlistList; }
        }
        public List<TrackFromSqlite> TrackList
        {
            set { this._trackList = value; }
            get { return this._trackList; }
        }
        //=============File protected attribute==================
        protected IPod _iPod;
        /// <summary>
        /// Starts empty, so the getters return an empty list rather than null until a setter
        /// assigns null.
        /// </summary>
        protected List<PlaylistFromSqlite> _playlistList = new List<PlaylistFromSqlite>();
        protected List<TrackFromSqlite> _trackList = new List<TrackFromSqlite>();
        //=============Public funtion attribute==================
        public abstract void OpenDB();
        public abstract void CloseDB();
        public abstract bool Save();
        public abstract void UpdateLocationsCbk();
        public abstract void QueryMediaLibrary();
        public abstract bool CleanPlaylist(Dictionary<object, Array> SimilarPlaylist);
        public abstract bool CleanTrack(Dictionary<object, Array> SimilarTrack);
        public abstract bool DeletePlaylistByPid(long pid);
        public abstract bool DeleteTrackByPid(long pid, string filePath);
    }
}
