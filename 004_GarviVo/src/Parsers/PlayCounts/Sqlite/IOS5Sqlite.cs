/*
 * Reads play counts, last-played dates and ratings from a connected device's media library
 * database. The constructor checks free space on the session temp drive against the combined size
 * of the device's database and its -shm and -wal files. It copies each file into the temp folder,
 * with up to three size-checked attempts, then opens a SQLite connection on the local copy. When
 * space is short it throws OutOfDiskSpaceException instead. GetPlayCoutsAndRating queries the open
 * connection. Copying the -wal file next to the database lets SQLite include changes still held in
 * the write-ahead log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarviVo.Parsers.PlayCounts.Sqlite;
using GarviVo.Exceptions;
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    public class IOS5Sqlite : SqliteTables
    {
        /// <summary>
        /// Local copies of the device files under the session temp folder. _localArtWorkDatFile is
        /// not assigned in this class.
        /// </summary>
        protected string _localLibraryFile;
        protected string _localLibrarySHMFile;
        protected string _localLibraryWALFile;
        protected string _localArtWorkDatFile;

        public IOS5Sqlite(IPod pod) : base(pod)
        {
            // Free space is read from the root of the drive that holds the session temp folder.
            DriveInfo di = new DriveInfo(new DirectoryInfo(_iPod.Session.TempFilesPath).Root.ToString());
            long freeBytes = di.AvailableFreeSpace;
            //Estimate consuming size
            long totalSize = 0;
            long sqlitedbSize = 0;
            long shmSize = 0;
            long walSize = 0;

            // A file missing on the device adds 0 bytes to the estimate.
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb"))
                sqlitedbSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb");
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-shm"))
                shmSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-shm");
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-wal"))
                walSize = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-wal");
            totalSize = sqlitedbSize + shmSize + walSize;

            // Free space must be strictly greater than the three sizes added together.
            if (freeBytes > totalSize)
            {
                _localLibraryFile = Path.Combine(_iPod.Session.TempFilesPath, "MediaLibrary.sqlitedb");
                _localLibrarySHMFile = Path.Combine(_iPod.Session.TempFilesPath, "MediaLibrary.sqlitedb-shm");
                _localLibraryWALFile = Path.Combine(_iPod.Session.TempFilesPath, "MediaLibrary.sqlitedb-wal");

                // Each attempt deletes a stale local copy, logging but ignoring a failed delete,
                // then copies the file again. A copy whose length matches the device size ends the
                // loop. After three mismatches it goes on with whatever was copied.
                for (int i = 3; i > 0; i--)
                {
                    if (System.IO.File.Exists(_localLibraryFile))
                    {
                        try
                        {
                            System.IO.File.Delete(_localLibraryFile);
                        }
                        catch (Exception e)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(e.StackTrace, ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }
                    _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb", _localLibraryFile);
                    if (System.IO.File.Exists(_localLibraryFile) && (new System.IO.FileInfo(_localLibraryFile)).Length == sqlitedbSize)
                    {
                        break;
                    }
                }
                for (int i = 3; i > 0; i--)
                {
                    if (System.IO.File.Exists(_localLibrarySHMFile))
                    {
                        try
                        {
                            System.IO.File.Delete(_localLibrarySHMFile);
                        }
                        catch (Exception e)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(e.StackTrace, ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }
                    _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-shm", _localLibrarySHMFile);
                    if (System.IO.File.Exists(_localLibrarySHMFile) && (new System.IO.FileInfo(_localLibrarySHMFile)).Length == shmSize)
                    {
                        break;
                    }
                }
                for (int i = 3; i > 0; i--)
                {
                    if (System.IO.File.Exists(_localLibraryWALFile))
                    {
                        try
                        {
                            System.IO.File.Delete(_localLibraryWALFile);
                        }
                        catch (Exception e)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(e.StackTrace, ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }
                    _iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-wal", _localLibraryWALFile);
                    if (System.IO.File.Exists(_localLibraryWALFile) && (new System.IO.FileInfo(_localLibraryWALFile)).Length == walSize)
                    {
                        break;
                    }
                }

                //Sqlite for win32
                _mediaLibraryConnection = new SQLiteConnection("Data Source=" + _localLibraryFile + ";Version=3;");
                // The connection is opened on the local copy and left open for later queries.
                _mediaLibraryConnection.Open();
            }
            else
            {
                throw new OutOfDiskSpaceException("MSG_COM_System_Out_Of_Space", di.Name);
            }
        }

        /// <summary>
        /// Get pc count/last play/rate
        /// </summary>
        /// <returns></returns>
        public override List<Entry> GetPlayCoutsAndRating()
        {
            List<Entry> Wishlist = new List<Entry>();

            // The inner join keeps stats only for items present in the item table, ordered by
            // item_pid.
            using (SQLiteCommand commandGetItemsList = new SQLiteCommand("select a.item_pid, date_played, play_count_user, user_rating from item_stats as a inner join item as b on a.item_pid=b.item_pid order by a.item_pid", _mediaLibraryConnection))
            {
                using (SQLiteDataReader ItemsListReader = commandGetItemsList.ExecuteReader())
                {
                    Entry wishListItem = null;
                    while (ItemsListReader.Read())
                    {
                        try
                        {
                            wishListItem = new Entry();
                            // The persistent ID is the item_pid integer written as a decimal
                            // string.
                            wishListItem.PersistentID = ItemsListReader.GetInt64(0).ToString();

                            try
                            {
                                // The value is rounded and converted to UInt32 before going to the
                                // 2001 timestamp helper. A null, negative or too large value
                                // throws here and is swallowed, so DateLastPlayed keeps its
                                // default.
                                wishListItem.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp2001(Convert.ToUInt32(Math.Round(ItemsListReader.GetDecimal(1))));
                            }
                            catch { }
                            // A null play count or rating makes GetInt32 throw. The outer catch
                            // then logs it, and that row is left out of the list.
                            wishListItem.PlayCount = ItemsListReader.GetInt32(2);
                            wishListItem.Rating = ItemsListReader.GetInt32(3);
                            Wishlist.Add(wishListItem);
                        }
                        catch (Exception e)
                        {
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }
                }
            }

            // The list is empty when the query returns no rows.
            return Wishlist;
        }
    }
}
