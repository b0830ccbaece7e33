/*
 * Numeric media-kind codes for library items, several of them sums of others.
 */
namespace iTunesAnalyze.Entity
{
    /// <summary>
    /// * 媒体库中的媒体类型
    /// </summary>
    public enum ItlMediaType
    {
        AudioAndVideo = 0,
        Audio = 1,
        Video = 2,
        Podcast = 4,
        /// <summary>
        /// 6 is Video plus Podcast (2 + 4).
        /// </summary>
        VideoPodcast = 6,
        Audiobook = 8,
        MusicVideo = 32,
        TVShow = 64,
        /// <summary>
        /// 96 is MusicVideo plus TVShow (32 + 64).
        /// </summary>
        TVAndMusic = 96,
        Ringtone = 16384,
        Books = 4194304,
        iTunesUGroup = 2097152,
        /// <summary>
        /// These are iTunesUGroup plus 1 and plus 2, matching Audio and Video.
        /// </summary>
        iTunesU = 2097153,
        iTunesUVideo = 2097154,
        PDFBooks = 8388608
    }
}
