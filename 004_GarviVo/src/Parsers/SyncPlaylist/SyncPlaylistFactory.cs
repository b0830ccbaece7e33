/*
 * Folding the playlists made or deleted on the device back into the database: iOS 5 and later
 * record them as Playlist_* and OnTheGoPlaylist_* plists, earlier versions as OnTheGoPlaylist
 * plists only.
 */
using System;

namespace GarviVo.Parsers.SyncPlaylist
{
    public interface ISyncPlaylistToCDB
    {
        void StartSync();

        void CleanUp();
    }

    public static class SyncPlaylistFactory
    {
        public static ISyncPlaylistToCDB GetSyncInstance(IPod pod)
        {
            Version version;
            if (Version.TryParse(pod.DeviceInfo.Version, out version) && version.Major >= 5)
                return new SyncPlaylistToCDB_AboveIOS5(pod);
            return new SnycPlaylistToCDB_BelowIOS4(pod);
        }
    }
}
