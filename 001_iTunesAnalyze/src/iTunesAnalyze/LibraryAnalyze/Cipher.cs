/*
 * Declares the mode switch passed to Hdfm.crypt and a set of numeric media-category codes.
 */
namespace iTunesAnalyze.LibraryAnalyze
{
    /// <summary>
    /// * AES加密解密encrypt:加密  decrypt:解密
    /// </summary>
    public enum Cipher
    {
        /// <summary>
        /// Numbered 1 to 4 starting from ENCRYPT_MODE; crypt acts only on the first two and leaves
        /// data unchanged for the others.
        /// </summary>
        ENCRYPT_MODE = 1, DECRYPT_MODE, WRAP_MODE, UNWRAP_MODE
    };

    /// <summary>
    /// Codes are explicit and not contiguous, so compare them by value, never by declaration order.
    /// </summary>
    public enum iTunesType//媒体种类 
    {
        Material = 0,//材料

        Music90 = 200,//-&&--最近播放前25个项目以及播放计数为10次或更多
        Favorites = 201,//最爱游戏
        GoldenSong25 = 202,//25首金歌
        RecentlyPlayed = 203,//最近播放的歌曲
        RecentlyAdded = 204,//最近新加入的歌曲
        MusicVideo = 205,//MV
        ClassicalMusic = 206,//古典音乐

        iTunesDJ = 22,//自动DJ

        Podcast = 10,

        iTunesU = 31,

        Music = 4,

        Movie = 2,

        TVShow = 3,

        Books = 5,

        Ring = 6,

        LeaseProject = 7,//租赁项目

        Genius = 26,//全能
        Apps = 18,

        VoiceMemos = 17
    }
}
