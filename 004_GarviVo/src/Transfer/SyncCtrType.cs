/*
 * Why an AirSync session is run: Refresh after the device's media were loaded (playlists and play
 * counts), Other after an edit of the device's media.
 */
namespace GarviVo.Transfer
{
    public enum SyncCtrType
    {
        Refresh,
        Other,
    }
}
