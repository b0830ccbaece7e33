/*
 * Orders Track objects for sorting; each comparer checks fields in a fixed sequence and returns at
 * the first one that differs: title alone; album, track number, title; SortArtist, album, track
 * number, title; or genre first, then that same chain. Text fields use string.CompareTo, which
 * compares by the current culture, and a null field on either track is read as an empty string.
 */
using System;
using System.Collections.Generic;
using GarviVo.Parsers.iTunesCDB;

namespace GarviVo.Parsers.iTunesDB
{
    /// <summary>
    /// Compares tracks by title.
    /// </summary>
    class TitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            int i;

            // A null title on either track is replaced with an empty string.
            i = (x.Title ?? string.Empty).CompareTo(y.Title ?? string.Empty);

            return i;
        }
    }

    /// <summary>
    /// Compares tracks by album and track number.
    /// </summary>
    class AlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            int i;

            i = (x.Album ?? string.Empty).CompareTo(y.Album ?? string.Empty);
            if (i != 0)
            {
                return i;
            }

            // TrackNumber is compared as a number, so track 2 sorts before track 10 within the
            // same album.
            i = x.TrackNumber.CompareTo(y.TrackNumber);
            if (i != 0)
            {
                return i;
            }

            i = (x.Title ?? string.Empty).CompareTo(y.Title ?? string.Empty);

            return i;
        }
    }

    /// <summary>
    /// Compares tracks by artist, album and track number.
    /// </summary>
    class ArtistAlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            int i;

            // Artist order follows SortArtist.
            i = (x.SortArtist ?? string.Empty).CompareTo(y.SortArtist ?? string.Empty);
            if (i != 0)
            {
                return i;
            }

            i = (x.Album ?? string.Empty).CompareTo(y.Album ?? string.Empty);
            if (i != 0)
            {
                return i;
            }

            i = x.TrackNumber.CompareTo(y.TrackNumber);
            if (i != 0)
            {
                return i;
            }

            i = (x.Title ?? string.Empty).CompareTo(y.Title ?? string.Empty);

            return i;
        }
    }

    /// <summary>
    /// Compares tracks by genre, artist, album and track number.
    /// </summary>
    class GenreArtistAlbumTrackTitleComparer : IComparer<Track>
    {
        public int Compare(Track x, Track y)
        {
            int i;

            // Genre comes first, so one artist's tracks with different genres land in separate
            // runs.
            i = (x.Genre ?? string.Empty).CompareTo(y.Genre ?? string.Empty);
            if (i != 0)
            {
                return i;
            }

            i = (x.SortArtist ?? string.Empty).CompareTo(y.SortArtist ?? string.Empty);
            if (i != 0)
            {
                return i;
            }

            i = (x.Album ?? string.Empty).CompareTo(y.Album ?? string.Empty);
            if (i != 0)
            {
                return i;
            }

            i = x.TrackNumber.CompareTo(y.TrackNumber);
            if (i != 0)
            {
                return i;
            }

            i = (x.Title ?? string.Empty).CompareTo(y.Title ?? string.Empty);

            return i;
        }
    }
}
