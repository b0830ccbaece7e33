/*
 * The media kind of a track as the database stores it; the numbers are those of the iTunes
 * library (iTunesAnalyze.Entity.ItlMediaType), so one converts to the other by value.
 */
namespace GarviVo.Parsers.iTunesDB
{
    public enum MediaType
    {
        AudioAndVideo = 0,
        Audio = 1,
        Video = 2,
        Podcast = 4,
        VideoPodcast = 6,
        Audiobook = 8,
        MusicVideo = 32,
        TVShow = 64,
        TVAndMusic = 96,
        Ringtone = 16384,
        /// <summary>A voice memo: the kind the device lists its voice memos under.</summary>
        Voice = 1048576,
        iTunesUGroup = 2097152,
        iTunesU = 2097153,
        iTunesUVideo = 2097154,
        Books = 4194304,
        PDFBooks = 8388608
    }
}
