/*
 * Folds playlists made on the device into the device's media database. StartSync lists the
 * device's iTunes folder, copies each OnTheGoPlaylist_ file and then the plain
 * OnTheGoPlaylist.plist to the session temp folder, and applies each one: a named plist creates or
 * refills a playlist with tracks found by persistent ID, and a deleted-flag plist removes a
 * playlist. Every processed device path is collected in filePaths, which CleanUp later deletes
 * from the device, so CleanUp belongs after StartSync.
 */
using System;
using System.IO;
using System.Collections.Generic;
using GarviVo.Parsers.iTunesDB;
using IPhoneConnector;
using ToolsHelper.Plist;

namespace GarviVo.Parsers.SyncPlaylist
{
    class SnycPlaylistToCDB_BelowIOS4 : ISyncPlaylistToCDB
    {
        protected IPod _iPod;
        /// <summary>
        /// Device paths of every plist handed to SnycPlaylist, whether or not it changed anything;
        /// CleanUp deletes exactly these.
        /// </summary>
        protected List<string> filePaths = new List<string>();
        public SnycPlaylistToCDB_BelowIOS4(IPod iPod)
        {
            _iPod = iPod;
        }
        #region 将Playlist同步到iTunesCDB中

        public void StartSync()
        {
            // With no provider there is no device connection, and nothing is read, changed or
            // collected.
            if (_iPod.FileSystem.GetProvider() != null)
            {                
                IPhoneConnector.IPhone device = _iPod.FileSystem.GetProvider();
                List<IPhoneConnector.IPhoneFileInfo> files = device.GetItemsInDirectory(_iPod.FileSystem.ITunesFolderPath, DirectoryItems.Files);

                foreach (IPhoneConnector.IPhoneFileInfo file in files)
                {
                    // LastIndexOf below zero means the name contains "cig" nowhere, so any file
                    // with "cig" in its name is skipped.
                    if (file.Name.StartsWith("OnTheGoPlaylist_") && file.Name.LastIndexOf("cig") < 0)
                    {
                        // The path is recorded before parsing, so even a SYNC_MARKER file is
                        // deleted by CleanUp.
                        filePaths.Add(file.Path);
                        SnycPlaylist(file.Name, file.Path);
                    }
                }

                string playlistfile;
                // The plain file is applied after the numbered ones, so its contents win when both
                // name the same playlist.
                if (_iPod.FileSystem.FileExists(Path.Combine(_iPod.FileSystem.ITunesFolderPath, "OnTheGoPlaylist.plist")))
                {
                    playlistfile = Path.Combine(_iPod.FileSystem.ITunesFolderPath, "OnTheGoPlaylist.plist");
                    filePaths.Add(playlistfile);
                    SnycPlaylist("OnTheGoPlaylist.plist", playlistfile);
                }
            }
        }

        private void SnycPlaylist(string fileName, string path)
        {
            if (_iPod.FileSystem.FileExists(path))
            {
                // The local copy is named after the device file, so files with the same name share
                // one temp path.
                string playlistfilepath = Path.Combine(_iPod.Session.TempFilesPath, fileName);
                _iPod.FileSystem.CopyFileFromDevice(path, playlistfilepath);
                Dictionary<string, object> dics = (Dictionary<string, object>)PListReadWrite.readPlist(playlistfilepath);
                string PlaylistName = "";
                bool playlistDeleted = false;
                if (dics.ContainsKey("name"))
                {
                    PlaylistName = (string)dics["name"];
                    // A marker plist leaves the database untouched.
                    if ("SYNC_MARKER".Equals(PlaylistName))
                    {
                        return;
                    }
                    long playlistPersistentID = (long)dics["playlistPersistentID"];
                    List<object> trackPersistentIDs = null;
                    if (dics["trackPersistentIDs"] != null)
                    {
                        trackPersistentIDs = (List<object>)dics["trackPersistentIDs"];
                    }
                    // Playlists are matched by name: an existing one keeps its own ID and is
                    // emptied and refilled, while a new one takes the plist's persistent ID.
                    Playlist pl = _iPod.Playlists.GetPlaylistByName(PlaylistName);
                    if (pl == null)
                    {
                        pl = _iPod.Playlists.Add(playlistPersistentID, PlaylistName);
                    }
                    else
                    {
                        pl.RemoveAllItems();
                    }
                    foreach (object trackPersistentID in trackPersistentIDs ?? new List<object>())
                    {
                        // Track IDs that are not in the database are passed over without notice.
                        Track track = _iPod.Tracks.FindByDBId((long)trackPersistentID);
                        if (track != null)
                        {
                            pl.AddTrack(track);
                        }
                    }
                }
                else if (dics.ContainsKey("playlistDeleted"))
                {
                    // A plist with no name is treated as a deletion notice, and the playlist is
                    // removed by persistent ID only when the flag is true and the playlist exists.
                    playlistDeleted = (bool)dics["playlistDeleted"];
                    long playlistPersistentID = (long)dics["playlistPersistentID"];
                    if (playlistDeleted)
                    {
                        Playlist pl = _iPod.Playlists.GetPlaylistById(playlistPersistentID);
                        if (pl != null)
                        {
                            _iPod.Playlists.Remove(pl, false);
                        }
                    }
                }
            }
        }

        public void CleanUp()
        {
            foreach (string path in filePaths)
            {
                // Deletes the device files, not the local temp copies.
                _iPod.FileSystem.DeleteFile(path);
            }
        }
        #endregion

    }
}
