/*
 * Reads the store purchase records kept in a connected device's Purchases folder and turns each
 * readable record into a Track collected in a PurchasesInfo. GetPurchases takes the device
 * provider from the iPod file system and stamps the result with the modification time of
 * StorePurchasesInfo.plist, shifted by the device's UTC offset. It then lists the files in
 * Purchases and hands each non-empty plist to ReadTrackPlist, which copies it to the session temp
 * folder and maps its keys onto Track fields. CheckForUpdate repeats the same timestamp reading
 * and compares it with a time the caller supplies, typically one earlier stored from GetPurchases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Parsers.iTunesDB;
using System.IO;
using ToolsHelper.Plist;
using IPhoneConnector;
using GarviVo.DataTypes;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace GarviVo.Parsers.Purchases
{
    /// <summary>
    /// Holds only the iPod reference, so every call reads the device afresh and nothing is cached
    /// between calls.
    /// </summary>
    public class Purchases
    {
        private IPod _iPod;

        /// <summary>
        /// Creates a new Purchases object.
        /// </summary>
        /// <param name="iPod">The iPod for which to create a Purchases object.</param>
        public Purchases(IPod iPod)
        {
            this._iPod = iPod;
        }

        public PurchasesInfo GetPurchases()
        {
            PurchasesInfo purchasesInfo = new PurchasesInfo();
            // Without a provider the freshly constructed PurchasesInfo is returned untouched.
            if (_iPod.FileSystem.GetProvider() != null)
            {
                // The cast throws InvalidCastException if the provider is not an IPhone; this
                // happens outside the per-file try, so it reaches the caller.
                IPhone device = _iPod.FileSystem.GetProvider();
                string purchasesInfoPath = Path.Combine(_iPod.FileSystem.DriveLetter, "Purchases/StorePurchasesInfo.plist");
                if (_iPod.FileSystem.FileExists(purchasesInfoPath))
                {
                    var fileInfo = device.GetFileInfo(purchasesInfoPath);

                    string time = fileInfo.LastEdited.ToString();
                    // A missing or zero edit time leaves LastUpdateTime unset, while the track
                    // scan below still runs.
                    if (!string.IsNullOrEmpty(time) && time != "0")
                    {
                        // Only the first ten characters are kept, so a 19-digit value is cut to
                        // its leading ten digits, the same as integer division by 10^9; long.Parse
                        // throws if the text is not numeric.
                        time = time.Length > 10 ? time.Substring(0, 10) : time;
                        purchasesInfo.LastUpdateTime = Helpers.GetDateTimeFromTimeStamp1970(long.Parse(time), Convert.ToInt64(_iPod.DeviceInfo.TimeZoneOffsetFromUTC));
                    }
                }
                string purchasesPath = Path.Combine(_iPod.FileSystem.DriveLetter, "Purchases");
                //read purchases tracks from device
                var items = device.GetItemsInDirectory(purchasesPath, DirectoryItems.Files);
                if (items != null)
                {
                    IdGenerator ids = _iPod.IdGenerator ?? new IdGenerator(_iPod);
                    foreach (IPhoneFileInfo fileItem in items)
                    {
                        // The try is per file, so one broken plist is logged at debug level and
                        // skipped without stopping the rest of the scan.
                        try
                        {
                            // The suffix test is case-sensitive and needs no dot;
                            // StorePurchasesInfo.plist also passes it and ends up as a track only
                            // if it carries an itemName key.
                            if (fileItem.Name.EndsWith("plist") && fileItem.Size > 0)
                            {
                                Track track = ReadTrackPlist(fileItem.Name, fileItem.Path);
                                if (null != track)
                                {
                                    track.DBId = ids.GetNewId();
                                    purchasesInfo.PurchasesTracks.Add(track);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Debug);
                        }
                    }
                    // HasPurchases is set only when at least one track was added, so a folder of
                    // unreadable plists still reports no purchases.
                    if (purchasesInfo.PurchasesTracks.Count > 0)
                    {
                        purchasesInfo.HasPurchases = true;
                    }
                }
            }

            return purchasesInfo;
        }

        /// <summary>
        /// Returns null when the plist reads as null or has no itemName; a value of an unexpected
        /// type makes a cast throw, which GetPurchases catches and logs.
        /// </summary>
        private Track ReadTrackPlist(string fileName, string filePath)
        {

            string tempFile = Path.Combine(_iPod.Session.TempFilesPath, fileName);
            // The plist is copied under its own file name into TempFilesPath and parsed from that
            // local copy.
            _iPod.FileSystem.CopyFileFromDevice(filePath, tempFile);

            Dictionary<string, object> fileData = (Dictionary<string, object>)PListReadWrite.readPlist(tempFile);
            if (null != fileData)
            {
                Track record = new Track();
                //Retrieve the iTunes name (e.g. the item title)
                if (fileData.ContainsKey("itemName"))
                {
                    record.Title = (string)fileData["itemName"];
                }
                else
                {
                    // A record without itemName is dropped entirely, even if every other key is
                    // present.
                    return null;
                }
                // Retrieve the artist name
                if (fileData.ContainsKey("artistName"))
                {
                    record.Artist = (string)fileData["artistName"];
                }
                // Retrieve the album artist
                if (fileData.ContainsKey("playlistArtistName"))
                {
                    record.AlbumArtist = (string)fileData["playlistArtistName"];
                }
                // Retrieve album name
                if (fileData.ContainsKey("playlistName"))
                {
                    record.Album = (string)fileData["playlistName"];
                }
                // Retrieve the genre
                if (fileData.ContainsKey("genre"))
                {
                    record.Genre = (string)fileData["genre"];
                }
                if (fileData.ContainsKey("asset-info"))
                {
                    Dictionary<string, object> assetInfo = (Dictionary<string, object>)fileData["asset-info"];
                    // Retrieve the file size
                    if (assetInfo.ContainsKey("file-size"))
                    {
                        long size = (long)assetInfo["file-size"];
                        // The long is cast to uint without a checked context, so sizes above
                        // 4,294,967,295 wrap: 5,000,000,000 bytes becomes 705,032,704.
                        record._fileSize = new IPodTrackSize((uint)size);
                     }
                }
                // Retrieve the track length (ms)
                if (fileData.ContainsKey("duration"))
                {
                    long trackLength = (long)fileData["duration"];
                    // Duration is narrowed from long to uint the same way, wrapping past
                    // 4,294,967,295 ms.
                    record._trackLength = new IPodTrackLength((uint)trackLength);
                }

                if (fileData.ContainsKey("com.apple.iTunesStore.downloadInfo"))
                {
                    Dictionary<string, object> downloadInfo = (Dictionary<string, object>)fileData["com.apple.iTunesStore.downloadInfo"];
                    // Retrieve the music file name
                    if (downloadInfo.ContainsKey("mediaAssetFilename"))
                    {
                        // FilePath stays relative to the drive and is set even when the media file
                        // is absent; FileIsExist is set only when the file is found.
                        record.FilePath = Path.Combine("Purchases", (string)downloadInfo["mediaAssetFilename"]);
                        string realPath = Path.Combine(_iPod.FileSystem.DriveLetter, record.FilePath);
                        if (_iPod.FileSystem.FileExists(realPath))
                        {
                             record.FileIsExist = true;
                        }
                    }
                    if (downloadInfo.ContainsKey("artworkAssetFilename"))
                    {
                        // Unlike FilePath, the artwork path is stored only when the file actually
                        // exists on the device.
                        string artworkFileName = Path.Combine("Purchases", (string)downloadInfo["artworkAssetFilename"]);
                        string realPath = Path.Combine(_iPod.FileSystem.DriveLetter, artworkFileName);
                        if (_iPod.FileSystem.FileExists(realPath))
                        {
                            record.PurchasesArtworkPath = artworkFileName;
                        }
                    }
                }

                //Determine the media type
                string type = "";
                if (fileData.ContainsKey("kind"))
                {
                    type = (string)fileData["kind"];
                }
                // The exact cases compare the lowered kind, but the substring tests below use the
                // original text and are case-sensitive; the order makes "tone" win over "movie"
                // and "tv".
                switch (type.ToLower())
                {
                    case "song":
                        record.MediaType = MediaType.Audio;
                        break;
                    case "book":
                        record.MediaType = MediaType.Audiobook;
                        break;
                    case "music-video":
                        record.MediaType = MediaType.MusicVideo;
                        break;
                    default:
                        if (type.Contains("tone"))
                        {
                            record.MediaType = MediaType.Ringtone;
                        }
                        else if (type.Contains("movie"))
                        {
                            record.MediaType = MediaType.Video;
                        }
                        else if (type.Contains("tv"))
                        {
                            record.MediaType = MediaType.TVShow;
                        }
                        else if (null != record.FilePath)
                        {
                            // The extension decides the type: ".m4v" gives Video, while an
                            // unlisted one such as ".aac" falls back to Audio.
                            string filePathExtension = Path.GetExtension(record.FilePath).ToLower();
                            switch (filePathExtension)
                            {
                                case ".mp3":
                                case ".m4a":
                                    record.MediaType = MediaType.Audio;
                                    break;
                                case ".mov":
                                case ".mp4":
                                case ".m4v":
                                case ".m4p":
                                    record.MediaType = MediaType.Video;
                                    break;
                                default:
                                    record.MediaType = MediaType.Audio;
                                    break;
                            }
                        }
                        break;
                }
                return record;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the info file exists and its parsed edit time is strictly later
        /// than LastUpdateTime; a missing provider or file, or an empty or zero time, all give
        /// false.
        /// </summary>
        public bool CheckForUpdate(DateTime LastUpdateTime)
        {
            if (_iPod.FileSystem.GetProvider() != null)
            {
                IPhone device = _iPod.FileSystem.GetProvider();
                string purchasesInfoPath = Path.Combine(_iPod.FileSystem.DriveLetter, "Purchases/StorePurchasesInfo.plist");
                if (_iPod.FileSystem.FileExists(purchasesInfoPath))
                {
                    var fileInfo = device.GetFileInfo(purchasesInfoPath);

                    string time = fileInfo.LastEdited.ToString();
                    if (!string.IsNullOrEmpty(time) && time != "0")
                    {
                        time = time.Length > 10 ? time.Substring(0, 10) : time;
                        DateTime latestTime = Helpers.GetDateTimeFromTimeStamp1970(long.Parse(time), Convert.ToInt64(_iPod.DeviceInfo.TimeZoneOffsetFromUTC));
                        // The comparison is strict, so a time equal to the stored one reports no
                        // update.
                        if (latestTime > LastUpdateTime)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
