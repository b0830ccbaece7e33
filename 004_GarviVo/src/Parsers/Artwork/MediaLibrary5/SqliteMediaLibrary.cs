/*
 * Copies the device's media library database and its -shm and -wal companion files into the
 * session's temporary folder. It then opens a SQLite connection on the local copy and reads
 * artwork records from it. The constructor does all the copying and opening, and GetArtWorkInfo
 * relies on the connection it leaves open. GetArtWorkInfo closes that connection when it finishes,
 * so the two are meant to be called in that order, once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.SQLite;

namespace GarviVo.Parsers.Artwork.MediaLibrary5
{
    public class SqliteMediaLibrary
    {
        protected IPod _iPod;

        /// <summary>
        /// Opened at the end of the constructor and closed in GetArtWorkInfo's finally block, so it
        /// is open only between those two points.
        /// </summary>
        protected SQLiteConnection _libraryConnection;

        /// <summary>
        /// All three local files share one folder and one base name, which SQLite needs in order to
        /// find the shared-memory and write-ahead log files beside the database when it is opened.
        /// </summary>
        protected string _localLibraryFile;

        protected string _localLibrarySHMFile;

        protected string _localLibraryWALFile;

        protected string _localArtWorkDataFile;

        public SqliteMediaLibrary(IPod iPod)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("ArtWork_5 CopyFile----------------{0}:{1}----------------", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.Millisecond));

            // The copying and opening run only when _localArtWorkDataFile is null or empty;
            // otherwise the connection stays unset.
            if (string.IsNullOrEmpty(this._localArtWorkDataFile))
            {
                this._iPod = iPod;
                string tempFilesPath = this._iPod.Session.TempFilesPath;
                // The folder must exist before the copies below write into it.
                if (!System.IO.Directory.Exists(tempFilesPath))
                {
                    System.IO.Directory.CreateDirectory(tempFilesPath);
                }
                this._localLibraryFile = System.IO.Path.Combine(tempFilesPath, "MediaLibrary.sqlitedb");
                this._localLibrarySHMFile = System.IO.Path.Combine(tempFilesPath, "MediaLibrary.sqlitedb-shm");
                this._localLibraryWALFile = System.IO.Path.Combine(tempFilesPath, "MediaLibrary.sqlitedb-wal");
                try
                {
                    // All three copies finish before Open, so SQLite sees this database's own
                    // journal; without the -wal file, changes still held in the journal would be
                    // missing from the copy.
                    this._iPod.FileSystem.CopyFileFromDevice(this._iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb", this._localLibraryFile);
                    this._iPod.FileSystem.CopyFileFromDevice(this._iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-shm", this._localLibrarySHMFile);
                    this._iPod.FileSystem.CopyFileFromDevice(this._iPod.FileSystem.ITunesFolderPath + "\\MediaLibrary.sqlitedb-wal", this._localLibraryWALFile);
                }
                catch (Exception ex)
                {
                    // A failed copy is only logged, and the copies after it in the try block are
                    // skipped; the connection below is still opened on whatever file sits at the
                    // local path.
                    ToolsHelper.SysLog.LogMessager.Write(
                        string.Format("StackTrace:{0}---Message:{1}",
                                        ex.StackTrace, ex.Message),
                        ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);

                }
                this._libraryConnection = new SQLiteConnection("Data Source=" + this._localLibraryFile + ";Version=3;");
                this._libraryConnection.Open();
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("ArtWork_5 CopyFile  end----------------{0}:{1}----------------", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.Millisecond));
        }

        public List<ArtWork_5> GetArtWorkInfo()
        {
            // Stays null when the query returns no rows, so callers get null rather than an empty
            // list.
            List<ArtWork_5> _artwork_list = null;

            try
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("ArtWork_5 Read Date  end----------------{0}:{1}----------------",
                                                                                     DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"),
                                                                                     DateTime.Now.Millisecond));
                // The join yields one row for each item whose artwork_cache_id matches a cache
                // entry, so an artwork shared by several items appears once per item. Because the
                // join uses equality, cache_id is never NULL in the result, so it is converted
                // below without a DBNull check.
                string sql = "select cache_id, format_id,length,offset,"
                + "extra_length,sub_rect_width,sub_rect_height,"
                + "sub_rect_origin_x,sub_rect_origin_y,item_pid  from artwork_info a, item_extra b "
                + " where a.cache_id = b.artwork_cache_id "
                + " and format_id = '24510838' ";
                using (SQLiteCommand sqlcmd = new SQLiteCommand(sql, _libraryConnection))
                using (SQLiteDataReader sqlread = sqlcmd.ExecuteReader())
                {
                    if (sqlread.HasRows)
                    {
                        _artwork_list = new List<ArtWork_5>();
                        while (sqlread.Read())
                        {
                            ArtWork_5 artwork = new ArtWork_5();
                            artwork.CacheId = Convert.ToInt64(sqlread["cache_id"]);

                            // The (long) casts succeed only when the provider returns a boxed
                            // Int64, while Convert.ToInt32 accepts any numeric type; NULL becomes
                            // 0 in both forms.
                            artwork.FormatId = sqlread["format_id"] != DBNull.Value ? (long)sqlread["format_id"] : 0;
                            artwork.Length = sqlread["length"] != DBNull.Value ? (long)sqlread["length"] : 0;
                            artwork.FileOffset = sqlread["offset"] != DBNull.Value ? Convert.ToInt32(sqlread["offset"]) : 0;
                            artwork.Extra_length = sqlread["extra_length"] != DBNull.Value ? Convert.ToInt32(sqlread["extra_length"]) : 0;
                            artwork.Width = sqlread["sub_rect_width"] != DBNull.Value ? Convert.ToInt32(sqlread["sub_rect_width"]) : 0;
                            artwork.Heigth = sqlread["sub_rect_height"] != DBNull.Value ? Convert.ToInt32(sqlread["sub_rect_height"]) : 0;
                            artwork.Origin_x = sqlread["sub_rect_origin_x"] != DBNull.Value ? Convert.ToInt32(sqlread["sub_rect_origin_x"]) : 0;
                            artwork.Origin_y = sqlread["sub_rect_origin_y"] != DBNull.Value ? Convert.ToInt32(sqlread["sub_rect_origin_y"]) : 0;
                            // With no DBNull check, a NULL item_pid makes this cast throw, which
                            // ends the read and leaves the finally block to close the connection.
                            artwork.Pid = (long)sqlread["item_pid"];
                            _artwork_list.Add(artwork);
                        }
                    }
                }

                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("ArtWork_5 Read End----------------{0}:{1}----------------",
                                                                                    DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"),
                                                                                    DateTime.Now.Millisecond));

            }
            finally
            {
                // Runs after success and after an exception alike, so the connection is closed
                // after any call.
                if (_libraryConnection != null) _libraryConnection.Close();
            }
            return _artwork_list;
        }
    }
}
