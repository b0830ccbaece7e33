/*
 * Copies the device's Dynamic.itdb SQLite database into the session temp folder, opens a
 * connection to that copy and reads per-item play statistics from it. The constructor must finish
 * first, since GetPlayCoutsAndRating queries the _dynamicConnection it opens. A failed copy is
 * logged and rethrown, while a bad row is logged and skipped.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using GarviVo.Exceptions;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    public class IOSSqlite:SqliteTables
    {
        /// <summary>
        /// Set only when enough free space was found.
        /// </summary>
        protected string _localDynamicFile;
        public IOSSqlite(IPod pod): base(pod)
        {
            // Free space is measured on the root drive of the temp folder, where the copy is
            // written.
            DriveInfo outOfSpace = new DriveInfo(new DirectoryInfo(_iPod.Session.TempFilesPath).Root.ToString());
            long availableSpace;
            availableSpace = outOfSpace.AvailableFreeSpace;
            long minFreeSpace = 0, dynamicLen = 0;
            if (_iPod.FileSystem.FileExists(_iPod.FileSystem.ITunesFolderPath + "\\iTunes Library.itlp\\Dynamic.itdb"))
            {
                dynamicLen = _iPod.FileSystem.GetFileLength(_iPod.FileSystem.ITunesFolderPath + "\\iTunes Library.itlp\\Dynamic.itdb");
            }
            // If Dynamic.itdb is absent, the required space stays 0. The test below is strict: a
            // 10 MB file needs more than 10 MB free.
            minFreeSpace = dynamicLen;


            if (availableSpace > minFreeSpace)
            {
                _localDynamicFile = Path.Combine(_iPod.Session.TempFilesPath, "dynamic.itdb");

                try
                {

                    // Each pass deletes any old copy and copies again, stopping once the local
                    // length equals the device length. After three passes it goes on with whatever
                    // copy exists.
                    for (int i = 3; i > 0; i--) //try 3 times to get the real lenght
                    {
                        if (File.Exists(_localDynamicFile))
                        {
                            // A failed delete is only logged, and the copy is still attempted.
                            try { File.Delete(_localDynamicFile); }
                            catch (Exception ex)
                            {
                                ToolsHelper.SysLog.LogMessager.Write(ex.StackTrace, ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            }
                        }
                        this._iPod.FileSystem.CopyFileFromDevice(_iPod.FileSystem.ITunesFolderPath + "\\iTunes Library.itlp\\Dynamic.itdb", _localDynamicFile);//copies to local/temp files
                        if (File.Exists(_localDynamicFile) && new FileInfo(_localDynamicFile).Length == dynamicLen)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(ex.StackTrace, ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    throw;
                }
                // Later queries read this local copy, not the device file.
                _dynamicConnection = new SQLiteConnection("Data Source=" + _localDynamicFile + ";Version=3;");
                _dynamicConnection.Open();
                
                
            }
            else
            {
                throw new OutOfDiskSpaceException("MSG_COM_System_Out_Of_Space", new string[] { outOfSpace.Name });
            }
            
        }
        /// <summary>
        /// returns a list of entries (id, last played date, play count, rating) from the dynamic.itdb table
        /// </summary>
        /// <returns></returns>
        public override List<Entry> GetPlayCoutsAndRating()
        {
            List<Entry> ret = new List<Entry>();

            // Columns are read by position, so this select order must match indices 0 to 3 below.
            using (SQLiteCommand c = new SQLiteCommand("select item_pid, date_played, play_count_user, user_rating from item_stats order by item_pid", this._dynamicConnection))
            {
                using (SQLiteDataReader rdr = c.ExecuteReader())
                {
                    Entry ip = null;
                    while (rdr.Read())
                    {
                        try
                        {
                            ip = new Entry();
                            ip.PersistentID = rdr.GetInt64(0).ToString();
                            try
                            {
                                // The value is rounded to whole seconds, e.g. 12.6 becomes 13. A
                                // null or negative value throws, which is ignored, and the entry
                                // keeps its default date.
                                ip.DateLastPlayed = Helpers.GetDateTimeFromTimeStamp2001(Convert.ToUInt32(Math.Round(rdr.GetDecimal(1))));
                            }
                            catch { }
                            ip.PlayCount = rdr.GetInt32(2);
                            ip.Rating = rdr.GetInt32(3);
                            ret.Add(ip);
                        }
                        catch (Exception ex)
                        {
                            // A row failing on id, play count or rating is left out, so the list
                            // may be shorter than the table.
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        }
                    }

                }
            }
            return ret;
        }
    }
}
