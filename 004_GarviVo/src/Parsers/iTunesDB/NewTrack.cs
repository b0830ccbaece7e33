/*
 * What an import knows about a file before it becomes a track: its tags, its kind and the local
 * paths of the file and its artwork. DBMediaType takes either this database's MediaType or the
 * iTunes library's ItlMediaType; both carry the same numbers.
 */
namespace GarviVo.Parsers.iTunesDB
{
    public class NewTrack
    {
        public string FilePath { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string AlbumArtist { get; set; }
        public string Genre { get; set; }
        public string Composer { get; set; }
        public string Comments { get; set; }
        public uint Bitrate { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint Length { get; set; }
        public uint TrackNumber { get; set; }
        public uint AlbumTrackCount { get; set; }
        public uint Year { get; set; }
        public uint DiscNumber { get; set; }
        public uint TotalDiscCount { get; set; }
        public bool IsVideo { get; set; }
        public int SampleRate { get; set; }
        public int AudioChannels { get; set; }
        public dynamic DBMediaType { get; set; }
        public string ArtworkFile { get; set; }
        public int PlayCount { get; set; }
        /// <summary>Stars, 0 to 5.</summary>
        public int Rating { get; set; }
        /// <summary>Mac time stamp of the last play, 0 for never.</summary>
        public uint LastPlayedInt { get; set; }
        /// <summary>Name of a book under the device's Books folder.</summary>
        public string BookFileName { get; set; }
    }
}
