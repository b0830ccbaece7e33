/*
 * Copies the recordings database, plus its -shm and -wal companions, from the device into the
 * session temp folder, then reads or edits that local copy through SQLite. Reading joins each
 * ZRECORDING row with the device file listing to add a display name and a file size. Deleting
 * removes rows from the local copy, rewrites the Z_PRIMARYKEY maximum, deletes the matching audio
 * files on the device and copies the database back. The local path is kept in DestinationPath, so
 * every database step first runs GetRecordingFile to download and set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPhoneConnector;
using System.IO;
using ToolsHelper.SysLog;
using System.Data.SQLite;

namespace GarviVo.Parsers.Recordings
{
	/// <summary>
	/// 录音文件操作类
	/// </summary>
	public class RecordingFile
	{
		public RecordingFile(IPod ipod)
		{
			_ipod = ipod;
		}
		private IPod _ipod;
		/// <summary>
		/// Local copy of the last ".db" file found in the device listing; set by GetRecordingFile
		/// and read by DeleteRecording and QueryMax_Z_PK.
		/// </summary>
		private string DestinationPath = "";
		/// <summary>
		/// Device folder path built from DriveLetter plus "Recordings"; CheckRecordingDB fills it
		/// in if GetRecordingFile has not run yet.
		/// </summary>
		private string RecordingPath = "";
		/// <summary>
        /// 获取录音文件
		/// </summary>
		/// <param name="iPhone">链接关键类</param>
        /// <param name="isLoadDate">是否读取内容</param>
		/// <returns>录音列表</returns>
        public List<RecordingEntry> GetRecordingFile(IPhone iPhone, bool isLoadDate)
		{
            // Stays null when isLoadDate is false, so callers that only need the download get null
            // back.
            List<RecordingEntry> rlist = null;
            RecordingPath = _ipod.FileSystem.DriveLetter + "Recordings";
            List<IPhoneFileInfo> iplist = iPhone.GetItemsInDirectory(RecordingPath, DirectoryItems.All);
            if (iplist != null)
            {
                foreach (IPhoneFileInfo iPhoneFile in iplist)
                {
                    // Every ".db" entry is downloaded and overwrites DestinationPath, so the last
                    // one in listing order is the one later read. "Recordings.db-shm" and
                    // "Recordings.db-wal" do not end in ".db" and reach the branches below, which
                    // place them beside the main file under their own names.
                    if (iPhoneFile.Name.EndsWith(".db"))
                    {
                        DestinationPath = Path.Combine(_ipod.Session.TempFilesPath, iPhoneFile.Name);
                        iPhone.CopyFileFromDevice(iPhoneFile.Path, DestinationPath);
                    }
                    else if ("Recordings.db-shm".Equals(iPhoneFile.Name))
                    {
                        string destinationShmPath = Path.Combine(_ipod.Session.TempFilesPath, iPhoneFile.Name);
                        iPhone.CopyFileFromDevice(iPhoneFile.Path, destinationShmPath);
                    }
                    else if("Recordings.db-wal".Equals(iPhoneFile.Name))
                    {
                        string destinationWalPath = Path.Combine(_ipod.Session.TempFilesPath, iPhoneFile.Name);
                        iPhone.CopyFileFromDevice(iPhoneFile.Path, destinationWalPath);
                    }
                }                
            }
            if (isLoadDate)
            {
                // The same listing is passed on so that RecordSize can look up each audio file's
                // size without asking the device again.
                rlist = ReadRecording(DestinationPath, iplist);
                if (rlist != null && rlist.Count > 0)
                {
                    // Only the first entry carries the local database path.
                    rlist[0].ExportPath = DestinationPath;
                }
            }
            return rlist;
		}

        /// <summary>
        /// 判断Recordings.db是否存在且是否有数据
        /// </summary>
        /// <returns>bool</returns>
        public bool CheckRecordingDB(IPhone iPhone)
        {
            if (null != iPhone)
            {
                if (string.IsNullOrEmpty(RecordingPath))
                {
                    RecordingPath = _ipod.FileSystem.DriveLetter + "Recordings";
                }
                if (iPhone.ItemExists(RecordingPath))
                {
                    // Because isLoadDate is true, this downloads and reads the database.
                    // ReadRecording always returns a list, so Count is safe to read here, and an
                    // unreadable database gives an empty list and false.
                    if (GetRecordingFile(iPhone, true).Count > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
	
        /// <summary>
        /// 删除录音
        /// </summary>
        /// <param name="iPhone">链接关键类</param>
        /// <param name="Dic_Z_PK">主键与文件路径</param>
        /// <returns>影响记录行数</returns>
        public int DeleteRecording(IPhone iPhone, Dictionary<int, string> Dic_Z_PK)
        {
            int affectedRows = 0;
            // Downloads only, without reading rows, so that DestinationPath points at a fresh
            // local copy before it is edited.
            GetRecordingFile(iPhone, false);
            if (!string.IsNullOrEmpty(DestinationPath) && File.Exists(DestinationPath))
            {
                // StartSync and EndSync bracket the whole edit and the copy back to the device; if
                // the database file is missing, neither is called.
                _ipod.StartSync();
                string deleteSql = CreateDeleteWhereSql(Dic_Z_PK);
                using (SQLiteConnection sqconn = new SQLiteConnection("Data Source=" + DestinationPath + ";Version=3;"))
                {
                    sqconn.Open();
                    // The IN list is built from the integer keys. For keys 3 and 7 the statement
                    // becomes "delete from ZRECORDING where Z_PK in (3,7)".
                    string sql = "delete from ZRECORDING where Z_PK in (" + deleteSql + ")";
                    using (SQLiteCommand command = new SQLiteCommand(sql, sqconn))
                    {
                        affectedRows = command.ExecuteNonQuery();
                    }
                    sqconn.Close();

                    // When no rows matched, the key counter, the audio files and the device
                    // database are all left untouched.
                    if (affectedRows > 0)
                    {
                        // The counter is updated before the copy back so the pushed file already
                        // holds the new Z_MAX.
                        QueryMax_Z_PK();
                        DeleteFile(Dic_Z_PK);
                        //遍历完成后同步回设备
                        string rpath = _ipod.FileSystem.DriveLetter + "Recordings/Recordings.db";
                        // Only the main database file is pushed back; the downloaded -shm and -wal
                        // copies stay in the temp folder. The device's own -wal and -shm are
                        // deleted, as the pushed file already holds their pages and the device
                        // would otherwise replay them over it.
                        _ipod.FileSystem.CopyFileToDevice(DestinationPath, rpath);
                        if (_ipod.FileSystem.FileExists(rpath + "-wal"))
                        {
                            _ipod.FileSystem.DeleteFile(rpath + "-wal");
                        }
                        if (_ipod.FileSystem.FileExists(rpath + "-shm"))
                        {
                            _ipod.FileSystem.DeleteFile(rpath + "-shm");
                        }
                    }
                }
                _ipod.EndSync();
            }
            return affectedRows;
        }

        /// <summary>
        /// 生成在 where 语句中进行筛选记录用的 in 子句语句
        /// </summary>
        /// <returns>Where 子句语句</returns>
        private string CreateDeleteWhereSql(Dictionary<int, string> Dic_Z_PK)
        {
            string where_sql = "";

            if (Dic_Z_PK != null && Dic_Z_PK.Count > 0)
            {
                foreach (KeyValuePair<int, string> kv in Dic_Z_PK)
                {
                    // Each key is followed by a comma, and the final comma is cut below. For keys
                    // {3, 7} this builds "3,7," and then "3,7". A null or empty dictionary returns
                    // an empty string.
                    where_sql += kv.Key + ",";
                }
                int last_comma = where_sql.LastIndexOf(",");
                if (last_comma == where_sql.Length - 1)
                {
                    where_sql = where_sql.Remove(last_comma, 1);
                }
            }
            return where_sql;
        }


        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="Dic_Z_PK">文件路径</param>
        private void DeleteFile(Dictionary<int, string> Dic_Z_PK)
        {
            if (Dic_Z_PK != null && Dic_Z_PK.Count > 0)
            {
                foreach (KeyValuePair<int, string> key in Dic_Z_PK)
                {
                    // The dictionary values are used as device paths; paths that no longer exist
                    // are skipped instead of failing.
                    if (_ipod.FileSystem.FileExists(key.Value))
                    {
                        _ipod.FileSystem.DeleteFile(key.Value);
                    }
                }
            }
        }
        
		/// <summary>
		/// 获取最大Z_PK值并更新Z_PRIMARYKEY
		/// </summary>
		/// <returns>影响记录行数</returns>
		private int QueryMax_Z_PK()
		{
			int affectedRows = 0;
			int iPKValue = 0;
			using (SQLiteConnection sqconn = new SQLiteConnection("Data Source=" + DestinationPath + ";Version=3;"))
			{
				sqconn.Open();
				object objectResult = null;
				using (SQLiteCommand command = new SQLiteCommand("select Max(Z_PK) from ZRECORDING", sqconn))
				{
					// MAX over an empty table returns NULL, which arrives as DBNull, so iPKValue
					// stays 0 and Z_MAX is set to 0.
					objectResult = command.ExecuteScalar();
				}
				if (objectResult != DBNull.Value)
				{
					iPKValue = Convert.ToInt32(objectResult);
				}
				// Only the Z_PRIMARYKEY row with the smallest Z_ENT is changed, and it is set to
				// the largest Z_PK still present. For example, if rows 1, 2 and 5 remain after a
				// delete, Z_MAX becomes 5.
				string sql2 = "UPDATE Z_PRIMARYKEY SET Z_MAX =" + iPKValue + " WHERE Z_ENT =(SELECT MIN(Z_ENT) FROM Z_PRIMARYKEY)";
				using (SQLiteCommand command2 = new SQLiteCommand(sql2, sqconn))
				{
					affectedRows = command2.ExecuteNonQuery();
				}
				sqconn.Close();
			}
			return affectedRows;
		}
		/// <summary>
		/// 获取录音文件
		/// </summary>
		/// <returns>录音列表</returns>
        private List<RecordingEntry> ReadRecording(string DestinationPath, List<IPhoneFileInfo> FileList)
        {
            List<RecordingEntry> list = new List<RecordingEntry>();
            // A missing local file gives an empty list, never null, which CheckRecordingDB relies
            // on.
            if (File.Exists(DestinationPath))
            {
                try
                {
                    using (SQLiteConnection sqconn = new SQLiteConnection("Data Source=" + DestinationPath + ";Version=3;"))
                    {
                        sqconn.Open();
                        // Columns are read by name except ZDATE, which is read by its position (4)
                        // in this select list, so the column order here must not change.
                        using (SQLiteCommand command = new SQLiteCommand("select Z_PK,ZCUSTOMLABEL,ZPATH,ZDURATION,ZDATE from ZRECORDING order by Z_PK",sqconn))
                        {
                            using (SQLiteDataReader sr = command.ExecuteReader())
                            {
                                while (sr.Read())
                                {
                                    RecordingEntry record = new RecordingEntry();
                                    record.Z_PK = sr["Z_PK"] != DBNull.Value ? Convert.ToInt32(sr["Z_PK"]) : 0;   //记录自身ID
                                    string zcustomlabel = sr["ZCUSTOMLABEL"] != DBNull.Value ? sr["ZCUSTOMLABEL"].ToString() : "";
                                    record.Path = sr["ZPATH"] != DBNull.Value ? FormatPath(sr["ZPATH"].ToString()) : "";         //存储路径
                                    decimal zDate = sr.IsDBNull(4) ? 0 : sr.GetDecimal(4);
                                    // GetDate turns a zero value into an empty string.
                                    record.Recorded = GetDate(zDate);
                                    record.Timelength = sr["ZDURATION"] != DBNull.Value ? Convert.ToDouble(sr["ZDURATION"]) : 0;       //时间
                                    // The path is formatted first because both the fallback name
                                    // and the size lookup compare against the formatted path.
                                    record.Name = GetRecordName(record.Path, zcustomlabel); 
                                    // The size is 0 when no matching ".m4a" entry is in the
                                    // listing.
                                    record.Sizelength = RecordSize(record.Path, FileList);
                                    list.Add(record);
                                }
                            }
                        }
                        sqconn.Close();
                    }
                }
                catch (SQLiteException ex)
                {
                    // Any exception ends the loop; the rows read so far are still returned and the
                    // error is only logged.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取录音名称
        /// </summary>
        /// <param name="Path">录音文件路径</param>
        /// <param name="Zcustomlabel">数据库ZCUSTOMLABEL字段</param>
        /// <returns>名称</returns>
        private string GetRecordName(string Path, string Zcustomlabel)
        {
            if (string.IsNullOrEmpty(Zcustomlabel))
            {
                // Strips the device folder prefix and the last extension. For example, DriveLetter
                // + "Recordings/memo.m4a" becomes "memo". A custom label, when present, is used as
                // is.
                string name = Path.Replace(_ipod.FileSystem.DriveLetter + "Recordings/", "");
                if (name.Contains("."))
                {
                    name = name.Substring(0, name.LastIndexOf("."));
                }
                return name;
            }
            else
            {
                return Zcustomlabel;
            }
        }        

        /// <summary>
        /// 格式化录音路径
        /// </summary>
        /// <param name="Path">原始录音路径</param>
        /// <returns>格式化后的录音路径</returns>
        private string FormatPath(string Path)
        {
            if (!string.IsNullOrEmpty(Path))
            {
                // Keeps only the part after the last "/", then places it under the Recordings
                // folder on the device drive. For example, "a/b/memo.m4a" gives "/memo.m4a", then
                // "/Recordings/memo.m4a", then "Recordings/memo.m4a" once the leading slash is
                // removed, and finally DriveLetter + "Recordings/memo.m4a".
                int last = Path.LastIndexOf("/");
                StringBuilder builder = new StringBuilder();
                builder.Append("/Recordings");
                builder.Append(Path.Substring(last, Path.Length - last));
                Path = builder.ToString();
                // The builder always starts with "/", so this removal always happens.
                if (Path.StartsWith("/"))
                {
                    Path = Path.Remove(0, 1);
                }
                Path = _ipod.FileSystem.DriveLetter + Path;
                return Path;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 获取录音大小
        /// </summary>
        /// <param name="Path">录音路径</param>
        /// <param name="FileList">录音文件列表</param>
        /// <returns>录音大小</returns>
        private long RecordSize(string Path, List<IPhoneFileInfo> FileList)
        {
            long size = 0;
            if (!string.IsNullOrEmpty(Path) && FileList != null && FileList.Count > 0)
            {
                // Takes the bare file name back out of the formatted path so it can be compared
                // with IPhoneFileInfo.Name, which holds only the name.
                string filename = Path.Replace(_ipod.FileSystem.DriveLetter + "Recordings/", "");
                // Only entries whose names contain ".m4a" are searched, so other audio types
                // always report size 0.
                var files = FileList.Where(p => p.Name.Contains(".m4a"));
                foreach (IPhoneFileInfo info in files)
                {
                    if (filename == info.Name)
                    {
                        size = info.Size;
                        // The first entry with an exact name match is used.
                        break;
                    }

                }
            }
            return size;
        }

        private string FormatTime(object RecordLength)
        {
            if (RecordLength != DBNull.Value)
            {
                double length = Convert.ToDouble(RecordLength);

                if (length != -1)
                {
                    if (length < 9)
                    {
                        return string.Format("0:0{0}", Math.Floor(length));
                    }
                    else if (length > 9 && length < 60)
                    {
                        return string.Format("0:{0}", Math.Floor(length));
                    }
                    else
                    {
                        return Math.Round(length / 60, 2).ToString();
                    }
                }
                else
                {
                    return "0:00";
                }
            }
            else
            {
                return "0:00";
            }
        }

        /// <summary>
        /// 苹果时间戳
        /// </summary>
        private string GetDate(decimal date)
        {
            string recordDate = "";
            if (date != 0)
            {
                // The decimal value is cast to uint before conversion, so any fractional seconds
                // are dropped.
                recordDate = Helpers.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH:mm:ss");
            }
            return recordDate;
        }
    }
}
