/*
 * The content categories (nodes of the device tree) a job works on; the importers pick the media
 * type and the ringtone or book handling from it.
 */
namespace GarviVo.CommonEnum
{
    public enum Nodes
    {
        Category_AllMedia,
        Category_Music,
        Category_Movies,
        Category_MusicVideo,
        Category_TVShow,
        Category_PodCasts,
        Category_Audiobook,
        Category_iTunesU,
        Category_Ringtone,
        Category_VoiceMemos,
        Category_iBooks,
        Category_Applications,
        Category_FileSystem,
        Category_iTunesLib,
        SongsList,
        Genius,
        GeniusMixes,
        Photos,
        PhotoAlbums,
        SummaryShow,
    }
}
