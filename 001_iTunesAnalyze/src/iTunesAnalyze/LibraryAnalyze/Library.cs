/*
 * Bundles one parsed library: its header, music folder path and the playlist, podcast, track and
 * artwork lists, all handed in through the constructor and returned through read-only properties.
 * The list properties return the stored lists themselves, so a caller's changes show up for every
 * other holder of the same Library. Version and LibraryPersistentId both read from the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTunesAnalyze.Entity;

namespace iTunesAnalyze.LibraryAnalyze
{
    public class Library
    {
        public Hdfm  hdr;
        private string path;
        List<Playlist> playlists;
        List<Podcast> podcasts;
        List<Track> tracks;
        List<Artwork> artwork;

        public Library(Hdfm header, string path, List<Playlist> playlists, List<Podcast> podcasts,
                       List<Track> tracks, List<Artwork> artwork)
        {
            hdr = header;
            this.path = path;
            this.playlists = playlists;
            this.podcasts = podcasts;
            this.tracks = tracks;
            this.artwork = artwork;
        }
        public string Version
        {
            get { return hdr.version; }
        }
        public string MusicFolder
        {
            get { return path; }
        }
        public byte[] LibraryPersistentId
        {
            get
            {
                int ndx = 0;
                // Skips the run of zero bytes, then the first nonzero byte, and copies the next
                // eight. For a remainder of 0,0,7,b1..b8 the scan stops at index 2 and bytes 3 to
                // 10 are returned, so the array must hold a nonzero byte followed by at least
                // eight more.
                for (; hdr.headerRemainder[ndx] == 0; ndx += 1) ;
                ndx += 1;
                byte[] lPID = new byte[8];
                Array.Copy(hdr.headerRemainder, ndx, lPID, 0, lPID.Length);
                return lPID;
            }
        }
        public List<string> PlaylistNames
        {
            get
            {
                List<string> playlistNames = new List<string>(playlists.Count);
                // Playlists with a null name are left out, so this list can be shorter than
                // Playlists.
                foreach (Playlist p in playlists)
                {
                    string pn = p.Name;
                    if (pn != null) { playlistNames.Add(pn); }
                }
                return playlistNames;
            }
        }
        public List<Playlist> Playlists
        {
            get { return playlists; }
        }
        public List<Track> Tracks
        {
            get { return tracks; }
        }
        public List<Podcast> Podcasts
        {
            get { return podcasts; }
        }
        public List<Artwork> Artwork
        {
            get { return artwork; }
        }
    }
}
