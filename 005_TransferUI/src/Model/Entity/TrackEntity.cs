/*
 * Wraps one parsed iTunesDB Track so its metadata can be bound and edited as a flat set of
 * properties. Every property forwards to the wrapped track: getters read from it and setters write
 * straight into it. No change notification is raised here, so a binding sees edits only when it
 * reads again. A few values are derived rather than stored, such as the playing time in seconds
 * and whether a video icon should be shown.
 */
using System.Collections.Generic;
using GarviVo.Parsers.Artwork;
using GarviVo.Parsers.iTunesDB;
using GarviVo.DataTypes;

namespace TransferUI.Model.Entity
{
    public class TrackEntity
    {
        /// <summary>
        /// This is the only state; assigning a new Track switches every property to that track at
        /// once.
        /// </summary>
        private Track _track;

        public Track Track
        {
            get { return _track; }
            set { _track = value; }
        }

        /// <summary>
        /// The track is stored as given; if it is null, every property access below throws a
        /// NullReferenceException.
        /// </summary>
        public TrackEntity(Track track)
        {
            _track = track;
        }

        /// <summary>
        /// Id, like RatingNumber, FileSize, Length, SampleRate, MediaTypeName, IsVideo, Artwork and
        /// FileIsExistImg, has no setter here and can change only through the track itself.
        /// </summary>
        public int Id
        {
            get { return _track.Id; }
        }

        public string Title
        {
            get { return _track.Title; }
            set { _track.Title = value; }
        }

        public string Artist
        {
            get { return _track.Artist; }
            set { _track.Artist = value; }
        }

        public string Album
        {
            get { return _track.Album; }
            set { _track.Album = value; }
        }

        public string Comment
        {
            get { return _track.Comment; }
            set { _track.Comment = value; }
        }

        public string Composer
        {
            get { return _track.Composer; }
            set { _track.Composer = value; }
        }

        public string AlbumArtist
        {
            get { return _track.AlbumArtist; }
            set { _track.AlbumArtist = value; }
        }

        public string DescriptionText
        {
            get { return _track.DescriptionText; }
            set { _track.DescriptionText = value; }
        }

        public string FilePath
        {
            get { return _track.FilePath; }
            set { _track.FilePath = value; }
        }

        public string FileType
        {
            get { return _track.FileType; }
            set { _track.FileType = value; }
        }

        public string Genre
        {
            get { return _track.Genre; }
            set { _track.Genre = value; }
        }

        public bool IsCompilation
        {
            get { return _track.IsCompilation; }
            set { _track.IsCompilation = value; }
        }

        public IPodRating Rating
        {
            get { return _track.Rating; }
            set { _track.Rating = value; }
        }

        public int RatingNumber
        {
            // This is a read-only numeric view of the rating; changes go through Rating.
            get { return _track.RatingNumber; }
        }

        public IPodDateTime DateLastModified
        {
            get { return _track.DateLastModified; }
            set { _track.DateLastModified = value; }
        }

        public IPodTrackSize FileSize
        {
            get { return _track.FileSize; }
        }

        public IPodTrackLength Length
        {
            get { return _track.Length; }
        }

        public uint TimeSeconds
        {
            // Read from Length on every access, so it follows any change to the track's length.
            get { return _track.Length.Seconds; }
        }

        public uint TrackNumber
        {
            get { return _track.TrackNumber; }
            set { _track.TrackNumber = value; }
        }

        public uint AlbumTrackCount
        {
            get { return _track.AlbumTrackCount; }
            set { _track.AlbumTrackCount = value; }
        }

        public uint Year
        {
            get { return _track.Year; }
            set { _track.Year = value; }
        }

        public uint Bitrate
        {
            get { return _track.Bitrate; }
            set { _track.Bitrate = value; }
        }

        public uint SampleRate
        {
            get { return _track.SampleRate; }
        }

        public int VolumeAdjustment
        {
            get { return _track.VolumeAdjustment; }
            set { _track.VolumeAdjustment = value; }
        }

        public int PlayCount
        {
            get { return _track.PlayCount; }
            set { _track.PlayCount = value; }
        }

        public IPodDateTime DateLastPlayed
        {
            get { return _track.DateLastPlayed; }
            set { _track.DateLastPlayed = value; }
        }

        public uint DiscNumber
        {
            get { return _track.DiscNumber; }
            set { _track.DiscNumber = value; }
        }

        public uint TotalDiscCount
        {
            get { return _track.TotalDiscCount; }
            set { _track.TotalDiscCount = value; }
        }

        public IPodDateTime DateAdded
        {
            get { return _track.DateAdded; }
            set { _track.DateAdded = value; }
        }

        public MediaType MediaType
        {
            get { return _track.MediaType; }
            set { _track.MediaType = value; }
        }

        public string MediaTypeName
        {
            get { return _track.MediaTypeName; }
        }

        public bool RememberPlaybackPosition
        {
            get { return _track.RememberPlaybackPosition; }
            set { _track.RememberPlaybackPosition = value; }
        }

        public bool PodcastFlag
        {
            get { return _track.PodcastFlag; }
            set { _track.PodcastFlag = value; }
        }

        public uint ArtworkIdLink
        {
            get { return _track.ArtworkIdLink; }
            set { _track.ArtworkIdLink = value; }
        }

        public List<IPodImageFormat> Artwork
        {
            // Hands on whatever list the track returns, so changes made to that list act on the
            // track's own artwork collection.
            get { return _track.Artwork; }
        }

        public bool FileIsExist
        {
            get { return _track.FileIsExist; }
            set { _track.FileIsExist = value; }
        }

        public bool IsVideo
        {
            get { return _track.IsVideo; }
        }

        //Know the icon to be shown according to the mediatype.
        public bool IsShowVideoIcon
        {
            get
            {
                // Only these five podcast and iTunes U types can show the icon, and then only for
                // video tracks. For example, VideoPodcast with IsVideo true gives true, and
                // VideoPodcast that is not video gives false. Any other media type gives false
                // even when IsVideo is true.
                if (MediaType.Podcast == MediaType
                     || MediaType.VideoPodcast == MediaType
                     || MediaType.iTunesU == MediaType
                     || MediaType.iTunesUVideo == MediaType
                     || MediaType.iTunesUGroup == MediaType
                    )
                {
                    if (_track.IsVideo)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public string FileIsExistImg
        {
            // Passed through from the track; nothing here derives it from FileIsExist.
            get { return _track.FileIsExistImg; }
        }
    }
}
