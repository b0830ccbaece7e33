/*
 * Applies playlist changes that the device records as plist files back to the library. StartSync
 * lists the iTunes folder on the device and copies each change file to the session's temp folder.
 * It then removes the playlists the device marks as deleted and rebuilds on-the-go playlists from
 * their track ids. Every processed file path is remembered so that CleanUp, called after
 * StartSync, can delete those files and their ".cig" companions from the device.
 */
using System;
using System.Collections.Generic;
using IPhoneConnector;
using System.IO;
using ToolsHelper.Plist;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.SyncPlaylist
{
    internal class SyncPlaylistToCDB_AboveIOS5 : ISyncPlaylistToCDB
    {
        protected IPod _iPod;
        /// <summary>
        /// The list only grows and is never cleared, so calling StartSync twice adds the same paths
        /// again.
        /// </summary>
        protected List<string> filePaths = new List<string>();
        public SyncPlaylistToCDB_AboveIOS5(IPod iPod)
        {
            _iPod = iPod;
        }

        public void StartSync()
        {
            if(_iPod.FileSystem.GetProvider()!=null)
            {
                // The cast throws InvalidCastException if the provider is not an IPhone.
                IPhone iphone = _iPod.FileSystem.GetProvider();
                List<IPhoneFileInfo> pFileInfoList = iphone.GetItemsInDirectory(_iPod.FileSystem.ITunesFolderPath, DirectoryItems.Files);
                foreach (IPhoneFileInfo pFileInfo in pFileInfoList)
                {
                    // Any name containing "cig" is skipped, which leaves out the ".cig" companion
                    // files. For example, "Playlist_3" is processed here, while "Playlist_3.cig"
                    // is deleted later by CleanUp.
                    if (pFileInfo.Name.StartsWith("Playlist_") && pFileInfo.Name.LastIndexOf("cig") < 0)
                    {
                        filePaths.Add(pFileInfo.Path);
                        SnycDeletedPlaylist(pFileInfo.Name, pFileInfo.Path);
                    }
                    else if (pFileInfo.Name.StartsWith("OnTheGoPlaylist_") && pFileInfo.Name.LastIndexOf("cig") < 0)
                    {
                        filePaths.Add(pFileInfo.Path);
                        SnycOnTheGoPlaylist(pFileInfo.Name, pFileInfo.Path);
                    }
                }
                string onTheGoPath;
                // The fixed-name files are handled after the numbered ones, so their changes are
                // applied last.
                if (_iPod.FileSystem.FileExists(Path.Combine(_iPod.FileSystem.ITunesFolderPath, "OnTheGoPlaylist.plist")))
                {
                    onTheGoPath = Path.Combine(_iPod.FileSystem.ITunesFolderPath, "OnTheGoPlaylist.plist");
                    filePaths.Add(onTheGoPath);
                    SnycOnTheGoPlaylist("OnTheGoPlaylist.plist", onTheGoPath);
                }
                string snycPath;
                if (_iPod.FileSystem.FileExists(Path.Combine(_iPod.FileSystem.ITunesFolderPath, "Playlist.plist")))
                {
                    snycPath = Path.Combine(Path.Combine(_iPod.FileSystem.ITunesFolderPath,"Playlist.plist"));
                    filePaths.Add(snycPath);
                    SnycDeletedPlaylist("Playlist.plist", snycPath);
                }
            }
        }

        private void SnycDeletedPlaylist(string fileName, string path)
        {
            if (_iPod.FileSystem.FileExists(path))
            {
                string localPath = Path.Combine(_iPod.Session.TempFilesPath,fileName);
                _iPod.FileSystem.CopyFileFromDevice(path, localPath);
                Dictionary<string, object> playlist = (Dictionary<string, object>)PListReadWrite.readPlist(localPath);
                // A file named SYNC_MARKER changes nothing, but its path is already recorded, so
                // CleanUp still deletes it.
                if (playlist.ContainsKey("name"))
                {
                    string name = (string)playlist["name"];
                    if ("SYNC_MARKER".Equals(name))
                    {
                        return;
                    }
                }
                // If either key is missing, a KeyNotFoundException is thrown and the rest of
                // StartSync does not run.
                bool playlistDeleted = (bool)playlist["playlistDeleted"];
                long playlistPersistentID = (long)playlist["playlistPersistentID"];
                if (playlistDeleted)
                {
                    Playlist pl = _iPod.Playlists.GetPlaylistById(playlistPersistentID);
                    // An id with no matching playlist is ignored.
                    if (pl != null)
                    {
                        _iPod.Playlists.Remove(pl, false);
                    }
                }
            }
        }

        private void SnycOnTheGoPlaylist(string fileName, string path)
        {
            if (_iPod.FileSystem.FileExists(path))
            {
                string localPath = Path.Combine(_iPod.Session.TempFilesPath, fileName);
                _iPod.FileSystem.CopyFileFromDevice(path, localPath);
                Dictionary<string, object> playlist = (Dictionary<string, object>)PListReadWrite.readPlist(localPath);
                // If the plist has no name, a newly created playlist gets an empty name.
                string name = "";
                if (playlist.ContainsKey("name"))
                {
                    name = (string)playlist["name"];
                    if ("SYNC_MARKER".Equals(name))
                    {
                        return;
                    }
                }
                long playlistPersistentID = (long)playlist["playlistPersistentID"];
                List<object> trackPersistentIDArray = new List<object>();
                if (playlist["trackPersistentIDs"] != null)
                {
                    trackPersistentIDArray = (List<object>)playlist["trackPersistentIDs"];
                }
                Playlist itunePlaylist = _iPod.Playlists.GetPlaylistById(Convert.ToInt64(playlistPersistentID));
                if (itunePlaylist == null)
                {
                    itunePlaylist = _iPod.Playlists.Add(playlistPersistentID, name);
                }
                else
                {
                    // An existing playlist is emptied first, so the device's track list replaces
                    // the library's list instead of merging with it.
                    itunePlaylist.RemoveAllItems();
                }
                GarviVo.Parsers.iTunesDB.Track track;
                foreach (object trackId in trackPersistentIDArray)
                {
                    // Track ids that match no track in the library are skipped silently.
                    track = _iPod.Tracks.FindByDBId((long)trackId);
                    if (track != null)
                    {
                        itunePlaylist.AddTrack(track);
                    }
                }
            }
        }
        public void CleanUp()
        {
            foreach (string path in filePaths)
            {
                _iPod.FileSystem.DeleteFile(path);
                // Each recorded file is deleted together with its ".cig" companion. For example,
                // deleting "Playlist_3" also deletes "Playlist_3.cig".
                _iPod.FileSystem.DeleteFile(path + ".cig");
            }
        }
    }
}
