/*
 * Copies the player's media-library files and book lists from the device into per-day folders
 * under Backup directories, keeps the three newest dated folders, lists existing backups and
 * copies a chosen one back. A single instance holds a static map from category name to file names.
 * Each backup method looks up its list by enum name, builds a mirrored target folder with
 * CreateDictory, copies each non-empty file through BackupFile and then trims with ClearOldData.
 * BackupDBFile runs the iTunes-folder backup before the library-package backup, because the
 * package backup writes into the dated folder the first step created. Restore walks a chosen
 * backup folder and copies its tree onto the drive root, replacing the files already there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GarviVo.Entity;
using IPhoneConnector;

namespace GarviVo
{
    /// <summary>
    /// ios数据库文件备份实体类
    /// </summary>
    public class DBFileBackUp
    {
        /// <summary>
        /// Maps each BackUpFileEnum name to the file names backed up for it. It is static and
        /// filled once by the first constructor call. Every lookup keys on Enum.ToString(), so a
        /// name without an entry throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, List<string>> _filePathDic;
        /// <summary>
        /// Lazily created instance that getInstence hands out after its first call.
        /// </summary>
        private static DBFileBackUp _instence;

        /// <summary>
        /// Private, so callers get instances only through getInstence. The null check means the
        /// shared map is built only once.
        /// </summary>
        private DBFileBackUp()
        {
            if (_filePathDic == null)
            {
                _filePathDic = CreateFileNameDirectory();
            }
        }


        #region 单例模式
        /// <summary>
        /// Creates the instance on first use with a plain null check and no locking. Both branches
        /// return the cached object after that.
        /// </summary>
        public static DBFileBackUp getInstence()
        {
            if (_instence == null)
            {
                _instence = new DBFileBackUp();
                return _instence;
            }
            else
                return _instence;
        }
        #endregion

        /// <summary>
        /// 备份文件类型
        /// </summary>
        public enum BackUpFileEnum
        {
            /// <summary>
            /// 所有的备份
            /// </summary>
            All,
            /// <summary>
            /// iTunesCDB
            /// </summary>
            iTunesCDB,
            /// <summary>
            /// sqlite
            /// </summary>
            SqliteDB,
            /// <summary>
            /// iOS5,sqlite
            /// </summary>
            IOS5SqliteDB,
            /// <summary>
            /// ArtworkDB
            /// </summary>
            ArtworkDB,
            /// <summary>
            /// iTunesDB
            /// </summary>
            iTunesDB,
            /// <summary>
            /// Ringtones.plist
            /// </summary>
            Ringtone,
            /// <summary>
            /// 返回iBooks中的指定类型
            /// </summary>
            iBooks,
            /// <summary>
            /// iTunesSD
            /// </summary>
            iTunesSD
        }

        /// <summary>
        /// 定义需要备份的文件
        /// </summary>
        /// <returns></returns>
        public Dictionary<String, List<String>> CreateFileNameDirectory()
        {
            // Builds a new map on every call. Keys are enum names, so All has no entry. The file
            // names are relative to the source folder each backup method joins them with.
            return new Dictionary<String, List<String>>() 
            { 
                {
                    BackUpFileEnum.iTunesCDB.ToString(),
                    new List<String>(){"iTunesCDB"}
                },
                {
                    BackUpFileEnum.SqliteDB.ToString(),
                    new List<String>(){"Dynamic.itdb",
                    "Extras.itdb","Genius.itdb","Library.itdb","Locations.itdb","Locations.itdb.cbk"}
                },
                //ios5
                {
                    BackUpFileEnum.IOS5SqliteDB.ToString(),
                    new List<String>(){"MediaLibrary.sqlitedb",
                    "MediaLibrary.sqlitedb-shm","MediaLibrary.sqlitedb-wal"}
                },    
                //ios4.3.2的专辑封皮
                {
                    BackUpFileEnum.ArtworkDB.ToString(),
                    new List<String>(){"ArtworkDB"}
                },
                {
                    BackUpFileEnum.iTunesDB.ToString(),
                    new List<String>(){"iTunesDB"}
                },
                {
                    BackUpFileEnum.Ringtone.ToString(),
                    new List<String>(){"Ringtones.plist"}
                },      
                //ios6.1
                {
                    BackUpFileEnum.iBooks.ToString(),
                    new List<String>(){"iBooksData2.plist","iBooks.plist","Books.plist"}
                },  
                {
                    BackUpFileEnum.iTunesSD.ToString(),
                    new List<String>(){"iTunesSD"}
                },  
            };
        }

        #region 备份
        /// <summary>
        /// 备份
        /// </summary>
        /// <param name="iPod"></param>
        public void BackupDBFile(IPod iPod)
        {
            // Order matters: the iTunes-folder backup creates today's dated folder, and
            // BackUpSqliteDB then writes the library package copy into it. Any exception ends the
            // whole run silently, so a failure in an early step also skips the later ones and the
            // caller gets no signal.
            try
            {
                //iTunesCDB
                BackUpiTunesCDB(iPod);
                //sqlite数据库
                BackUpSqliteDB(iPod);
                //iBooksData2.plist 
                BackUpiBooks(iPod);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 备份iTunesCDB
        /// </summary>
        /// <param name="iPod"></param>
        private void BackUpiTunesCDB(IPod iPod)
        {
            //iTunesCDB
            List<string> CDBList = _filePathDic[BackUpFileEnum.iTunesCDB.ToString()];
            // The source folder is the drive letter joined with the device's iTunes folder path.
            // Every file backed up by this method and the helpers it calls is read from here.
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            //检查iPod载体中是否存在iTunes文件夹
            if (iPod.FileSystem.DirectoryExists(iTunesFolderPath))
            {
                //1.创建Backup文件夹->itpl.res\Backup
                string backupRoot = Path.Combine(iTunesFolderPath, "Backup");
                if (!iPod.FileSystem.DirectoryExists(backupRoot))
                {
                    iPod.FileSystem.CreateDirectory(backupRoot);
                }
                //2.Backup/本地化时间
                string backupFolder = DateTime.Now.ToString("yyyy-MM-dd");
                //3.设备是否存在原始文件夹
                List<FileInfoEntity> iPodBackupFolders = iPod.FileSystem.GetAllFolders(backupRoot);  
                // When Backup holds no folders yet, today's folder gets the -original suffix.
                // ClearOldData skips names ending in -original, so this first backup is never
                // counted or deleted.
                if (iPodBackupFolders == null || iPodBackupFolders.Count <= 0)//从未备份过
                {
                    // The suffix is appended again when backupTimeFolder is built, so on a first
                    // run the name checked is yyyy-MM-dd-original-original. On later runs it is
                    // today's plain name plus -original, and if that folder exists, nothing below
                    // runs for today.
                    backupFolder += "-original";
                }
                //判断载体是否存在原始备份文件夹
                string backupTimeFolder = Path.Combine(backupRoot, backupFolder + "-original");
                //如果不存在备份原始文件夹或者个人文件夹
                if (!iPod.FileSystem.DirectoryExists(backupTimeFolder))
                {
                    //p/Backup/本地化时间/iTunes_Control
                    backupFolder = Path.Combine(backupRoot, backupFolder);
                    // An existing dated folder means today's backup already ran, so only the first
                    // call each day copies files. Later calls skip both the copies and the
                    // trimming.
                    if (!iPod.FileSystem.DirectoryExists(backupFolder))
                    {
                        //创建多层文件夹
                        iPod.FileSystem.CreateDirectory(backupFolder);
                        //Backup/本地化时间/iTunes_Control/iTunes/itpl.res
                        backupFolder = CreateDictory(iPod, backupFolder, iTunesFolderPath);
                        // CreateDictory returns the mirrored path, Backup/<date>/<segments of the
                        // iTunes path>. Files copied there can later be mapped back relative to
                        // the drive root by the restore.
                        if (iPod.FileSystem.DirectoryExists(backupFolder))
                        {
                            //备份数据文件
                            string FileName = "";
                            string BackUpName = "";
                            foreach (string dbFileName in CDBList)
                            {
                                FileName = Path.Combine(iTunesFolderPath, dbFileName);
                                BackUpName = Path.Combine(backupFolder, dbFileName);
                                if (iPod.FileSystem.FileExists(FileName))
                                {
                                    // BackupFile checks again that the file exists and skips
                                    // zero-length files.
                                    BackupFile(iPod, FileName, BackUpName);
                                }
                            }
                        }
                        // These helpers copy their categories from the iTunes folder into the same
                        // mirrored folder. They run even when the existence check above failed,
                        // because each one repeats that check itself. After them, ClearOldData
                        // trims the iTunes Backup root to three dated folders.
                        BackUpIOS5SqliteDB(iPod,backupFolder);
                        BackUpArtworkDB(iPod,backupFolder);
                        BackUpiTunesDB(iPod,backupFolder);
                        BackUpRingtone(iPod, backupFolder);
                        BackUpiTunesSD(iPod,backupFolder);

                        //只保留最近3次的备份
                        ClearOldData(iPod, backupRoot);
                    }
                }
            }
        }

        /// <summary>
        /// 备份ios5.0的sqlite数据库
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="backupFolder"></param>
        private void BackUpIOS5SqliteDB(IPod iPod, string backupFolder)
        {
            // Copies the MediaLibrary database and its -shm and -wal companion files, so all three
            // are taken together. Any of them missing on the device is skipped without error.
            List<string> SqliteList = _filePathDic[BackUpFileEnum.IOS5SqliteDB.ToString()];
            // Source paths are rebuilt here instead of being passed in, so they always match the
            // folder the caller used.
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder)
                && iPod.FileSystem.DirectoryExists(backupFolder))
            {
                //备份数据文件
                string FileName = "";
                string BackUpName = "";
                foreach (string dbFileName in SqliteList)
                {
                    FileName = Path.Combine(iTunesFolderPath, dbFileName);
                    BackUpName = Path.Combine(backupFolder, dbFileName);
                    if (iPod.FileSystem.FileExists(FileName))
                    {
                        BackupFile(iPod, FileName, BackUpName);
                    }
                }

            }
        }

        /// <summary>
        /// 备份ArtworkDB
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="backupFolder"></param>
        private void BackUpArtworkDB(IPod iPod,string backupFolder)
        {
            // backupRoot:root->iTunes_Control
            List<string> ArtworkDBList = _filePathDic[BackUpFileEnum.ArtworkDB.ToString()];
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            // Copies nothing unless the target folder exists. The caller has just created it, so
            // this only stops the copy when that creation failed.
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                //备份数据文件
                string FileName = "";
                string BackUpName = "";
                foreach (string dbFileName in ArtworkDBList)
                {
                    FileName = Path.Combine(iTunesFolderPath, dbFileName);
                    BackUpName = Path.Combine(backupFolder, dbFileName);
                    if (iPod.FileSystem.FileExists(FileName))
                    {
                        BackupFile(iPod, FileName, BackUpName);
                    }
                }

            }
        }

        /// <summary>
        /// 备份iTunesDB
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="backupFolder"></param>
        private void BackUpiTunesDB(IPod iPod,string backupFolder)
        {
            // backupRoot:root->iTunes_Control
            List<string> iTunesDBList = _filePathDic[BackUpFileEnum.iTunesDB.ToString()];
            // Same pattern for iTunesDB: it is read from the iTunes folder and written under the
            // file's own name in backupFolder.
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                //备份数据文件
                string FileName = "";
                string BackUpName = "";
                foreach (string dbFileName in iTunesDBList)
                {
                    FileName = Path.Combine(iTunesFolderPath, dbFileName);
                    BackUpName = Path.Combine(backupFolder, dbFileName);
                    if (iPod.FileSystem.FileExists(FileName))
                    {
                        BackupFile(iPod, FileName, BackUpName);
                    }
                }
            }
        }
        /// <summary>
        /// 备份RingTone
        /// </summary>
        /// <param name="backupFolder"></param>
        private void BackUpRingtone(IPod iPod,string backupFolder)
        {
            List<string> RingtoneList = _filePathDic[BackUpFileEnum.Ringtone.ToString()];
            // Ringtones.plist is read from the same iTunes folder as the databases, whatever the
            // variable name suggests.
            string ringtoneFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                //备份数据文件
                string FileName = "";
                string BackUpName = "";
                foreach (string dbFileName in RingtoneList)
                {
                    FileName = Path.Combine(ringtoneFolderPath, dbFileName);
                    BackUpName = Path.Combine(backupFolder, dbFileName);
                    if (iPod.FileSystem.FileExists(FileName))
                    {
                        BackupFile(iPod, FileName, BackUpName);
                    }
                }
            }
        }      

        /// <summary>
        /// 备份iTunesSD
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="backupFolder"></param>
        private void BackUpiTunesSD(IPod iPod, string backupFolder)
        {
            // backupRoot:root->iTunes_Control
            List<string> iTunesSDList = _filePathDic[BackUpFileEnum.iTunesSD.ToString()];
            // The iTunesSD file goes into the same mirrored folder, so a single restore brings
            // back every file this run copied.
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(backupFolder))
            {
                //备份数据文件
                string FileName = "";
                string BackUpName = "";
                foreach (string dbFileName in iTunesSDList)
                {
                    FileName = Path.Combine(iTunesFolderPath, dbFileName);
                    BackUpName = Path.Combine(backupFolder, dbFileName);
                    if (iPod.FileSystem.FileExists(FileName))
                    {
                        BackupFile(iPod, FileName, BackUpName);
                    }
                }

            }
        }
        /// <summary>
        /// 备份iconState,sqlite数据库
        /// </summary>
        /// <param name="iPod"></param>
        private void BackUpSqliteDB(IPod iPod)
        {
            // backupRoot:root->iTunes_Control
            List<string> sqliteList = _filePathDic[BackUpFileEnum.SqliteDB.ToString()];
            // Backs up the library package: files come from the iTunes Library.itlp folder inside
            // the iTunes folder and go into the same dated folder the iTunes backup used.
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            //检查ipod载体中是否存在iTunes文件夹
            if (iPod.FileSystem.DirectoryExists(iTunesFolderPath))
            {
                //1.创建Backup文件夹->itpl.res\Backup
                string backupRoot = Path.Combine(iTunesFolderPath, "Backup");
                if (!iPod.FileSystem.DirectoryExists(backupRoot))
                {
                    iPod.FileSystem.CreateDirectory(backupRoot);
                }
                // Builds the iTunes folder path without the drive letter. If the path does not
                // start with "/", the drive letter is removed; a path beginning with "/" is used
                // unchanged. This relative form is appended to the backup folder names below.
                string driveNum = !iPod.FileSystem.ITunesFolderPath.StartsWith("/") ? iPod.FileSystem.ITunesFolderPath.Replace(iPod.FileSystem.DriveLetter, "") : iPod.FileSystem.ITunesFolderPath;
                //判断是idevice还是orange
                if (iPod.FileSystem.DirectoryExists(Path.Combine(driveNum, "iTunes Library.itlp")))
                {
                    //2.Backup/本地化时间
                    string backupFolder = DateTime.Now.ToString("yyyy-MM-dd");
                    //判断载体是否存在原始备份文件夹
                    string backupTimeFolder = backupRoot + "/" + backupFolder + "-original";
                    //3.判断orange文件夹是否存在本次备份文件夹
                    string tempbackupFolder = "";
                    // If today's -original folder exists, the package copy goes inside it;
                    // otherwise it goes into the plain dated folder. Paths are joined by string
                    // concatenation, so a driveNum of /iTunes_Control/iTunes gives
                    // Backup/<date>/iTunes_Control/iTunes/iTunes Library.itlp.
                    if (iPod.FileSystem.DirectoryExists(backupTimeFolder))
                    {
                        //p/Backup/本地化时间/iTunes_Control
                        tempbackupFolder = (backupTimeFolder + driveNum);                       
                        tempbackupFolder += "/iTunes Library.itlp";
                    }
                    else
                    {
                        //p/Backup/本地化时间/iTunes_Control
                        tempbackupFolder = backupRoot + "/" + backupFolder;                      
                        tempbackupFolder += driveNum;
                        tempbackupFolder += "/iTunes Library.itlp";
                    }
                    // An existing package folder means this step already ran today, so copying and
                    // trimming are skipped. When the step does run, it trims both the shared
                    // Backup root and the package's own Backup folder to three dated entries.
                    if (!iPod.FileSystem.DirectoryExists(tempbackupFolder))
                    {
                        //创建多层文件夹
                        iPod.FileSystem.CreateDirectory(tempbackupFolder);
                        if (iPod.FileSystem.DirectoryExists(tempbackupFolder))
                        {
                            //备份数据文件
                            string FileName = "";
                            string BackUpName = "";
                            string root=Path.Combine(iTunesFolderPath,"iTunes Library.itlp");
                            foreach (string dbFileName in sqliteList)
                            {
                                // Each SqliteDB file is read from the package folder. Missing or
                                // empty files are left out.
                                FileName = Path.Combine(root, dbFileName);
                                BackUpName = Path.Combine(tempbackupFolder, dbFileName);
                                if (iPod.FileSystem.FileExists(FileName))
                                {
                                    BackupFile(iPod, FileName, BackUpName);
                                }
                            }
                        }
                        //只保留最近3次的备份
                        ClearOldData(iPod, backupRoot);
                        //itlpbackup
                        ClearOldData(iPod, Path.Combine(iTunesFolderPath,Path.Combine("iTunes Library.itlp","Backup")));
                    }
                }
            }
        }

        /// <summary>
        /// 备份iBooks
        /// </summary>
        /// <param name="iPod"></param>
        private void BackUpiBooks(IPod iPod)
        {
            //iBooks
            List<string> iBooksList = _filePathDic[BackUpFileEnum.iBooks.ToString()];
            // Books live in a Books folder at the drive root, outside the iTunes folder. They
            // therefore get their own Backup root and do not appear in GetAllBackupFolderName.
            string iBooksFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, "Books");
            //检查iPod载体中是否存在Books文件夹
            if (iPod.FileSystem.DirectoryExists(iBooksFolderPath))
            {
                //1.创建Backup文件夹->Books\Backup
                string backupRoot = Path.Combine(iBooksFolderPath, "Backup");
                if (!iPod.FileSystem.DirectoryExists(backupRoot))
                {
                    iPod.FileSystem.CreateDirectory(backupRoot);
                }
                //2.Backup/本地化时间
                string backupFolder = DateTime.Now.ToString("yyyy-MM-dd");
                // Book backups have no -original handling: even the first one is a plain dated
                // folder and counts toward the three kept.
                string tempbackupFolder = Path.Combine(backupRoot, backupFolder);
                //如果不存在本次备份文件夹
                if (!iPod.FileSystem.DirectoryExists(tempbackupFolder))
                {
                    //创建多层文件夹
                    iPod.FileSystem.CreateDirectory(tempbackupFolder);
                    //Backup/本地化时间/Books
                    tempbackupFolder = CreateDictory(iPod, tempbackupFolder, iBooksFolderPath);
                    // Files land under Backup/<date>/<Books path segments>. As with the iTunes
                    // backup, only the first run of the day copies anything.
                    if (iPod.FileSystem.DirectoryExists(tempbackupFolder))
                    {
                        //备份数据文件
                        string FileName = "";
                        string BackUpName = "";
                        foreach (string dbFileName in iBooksList)
                        {
                            FileName = Path.Combine(iBooksFolderPath, dbFileName);
                            BackUpName = Path.Combine(tempbackupFolder, dbFileName);
                            if (iPod.FileSystem.FileExists(FileName))
                            {
                                BackupFile(iPod, FileName, BackUpName);
                            }
                        }
                    }
                    //只保留最近3次的备份
                    ClearOldData(iPod, backupRoot);
                }
            }
        }

        /// <summary>
        /// 只保留最近3次的备份
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="backupRoot"></param>
        private static void ClearOldData(IPod iPod, string backupRoot)
        {
            //删除最近3次以前的备份
            if (iPod.FileSystem.GetProvider() != null)
            {
                // When the file system has a provider, folders are listed through it after a cast
                // to IPhone; a provider of any other type throws InvalidCastException here.
                // Without a provider, the System.IO branch below is used.
                List<IPhoneFileInfo> iPhoneFileInfoList = iPod.FileSystem.GetProvider().GetItemsInDirectory(backupRoot, DirectoryItems.Folders);
                string year = "";
                if (iPhoneFileInfoList != null && iPhoneFileInfoList.Count() > 0)
                {
                    List<DateTime> dates = new List<DateTime>();
                    foreach (IPhoneFileInfo fileInfo in iPhoneFileInfoList)
                    {
                        // Folder names are parsed with Convert.ToDateTime under the current
                        // culture. Names ending in -original, or that fail to parse, are skipped
                        // and so never deleted.
                        year = fileInfo.Name;
                        //忽略掉默认备份的原始数据文件
                        if (!year.EndsWith("-original"))
                        {
                            try
                            {
                                dates.Add(Convert.ToDateTime(year));
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Sorting by year, month and day in descending order puts the newest first,
                    // and indexes 0 to 2 are kept. Example: with five parseable folders, indexes 3
                    // and 4, the two oldest, are deleted.
                    List<DateTime> sortDates = dates.OrderByDescending(x => x.Year).ThenByDescending(x => x.Month).ThenByDescending(x => x.Day).ToList();
                    if (sortDates != null)
                    {
                        for (int i = 0; i < sortDates.Count; i++)
                        {
                            if (i >= 3)
                            {
                                // The folder to delete is rebuilt from the parsed date in
                                // yyyy-MM-dd form, so it matches only folders named that way. A
                                // failed delete is ignored, and the loop moves on to the next one.
                                string deleteFilePath = Path.Combine(backupRoot, sortDates[i].ToString("yyyy-MM-dd"));
                                try
                                {
                                    iPod.FileSystem.DeleteItem(deleteFilePath);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no provider, the folders are listed from the local file system with
                // Directory.GetDirectories, and nothing is listed if backupRoot does not exist. The
                // deletion still goes through iPod.FileSystem.
                string[] existFileDateArry = Directory.Exists(backupRoot) ? Directory.GetDirectories(backupRoot) : null;
                if (existFileDateArry != null && existFileDateArry.Count() > 0)
                {
                    List<DateTime> existFileDates = new List<DateTime>();
                    foreach (string paths in existFileDateArry)
                    {
                        DirectoryInfo _DirectoryInfo = new DirectoryInfo(paths);
                        //忽略掉默认备份的原始数据文件
                        if (!_DirectoryInfo.Name.EndsWith("-original"))
                        {
                            try
                            {
                                existFileDates.Add(Convert.ToDateTime(_DirectoryInfo.Name));
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Applies the same keep-the-newest-three rule as the provider branch, with the
                    // same skipping of -original and unparseable names.
                    List<DateTime> sortDates = existFileDates.OrderByDescending(x => x.Year).ThenByDescending(x => x.Month).ThenByDescending(x => x.Day).ToList();
                    if (sortDates != null)
                    {
                        for (int i = 0; i < sortDates.Count; i++)
                        {
                            if (i >= 3)
                            {
                                string deleteFilePath = Path.Combine(backupRoot, sortDates[i].ToString("yyyy-MM-dd"));
                                try
                                {
                                    iPod.FileSystem.DeleteItem(deleteFilePath);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 备份文件
        /// </summary>
        /// <param name="SourcePath">原文件地</param>
        /// <param name="TargetPath">备份的目的地</param>
        private static void BackupFile(IPod iPod, string SourcePath, string TargetPath)
        {
            //备份
            if (iPod.FileSystem.FileExists(SourcePath)
                && iPod.FileSystem.GetFileLength(SourcePath) > 0)
            {
                // Copies only when the source exists and has at least one byte, so an empty file
                // on the device is never backed up.
                iPod.FileSystem.CopyFile(SourcePath, TargetPath);
            }
        }

        /// <summary>
        /// 创建p/Backup/本地化时间/iTunes_Control/Library/itunesDbFileBackPath文件夹
        /// </summary>
        /// <param name="backupFolder">备份文件夹路径</param>
        /// <param name="fileRootPath">原文件所在的目录</param>
        /// <returns>创建后的文件目录</returns>
        private static string CreateDictory(IPod iPod, string backupFolder, string fileRootPath)
        {
            //Backup/本地化时间
            string rootPath = backupFolder;
            //拼接 iTunes/itpl.res
            if (!fileRootPath.StartsWith("/"))
            {
                // Removes the drive letter unless the path already starts with "/". Both kinds of
                // separator are then turned into backslashes and the path is split, dropping empty
                // segments.
                fileRootPath = fileRootPath.Replace(iPod.FileSystem.DriveLetter, "");
            }
            string[] pathArry = fileRootPath.Replace("/", @"\").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (pathArry.Length > 0)
            {
                foreach (string path in pathArry)
                {
                    // Appends each segment in turn and creates it if absent. Example: backup
                    // folder B and path iTunes_Control/iTunes give B/iTunes_Control, then
                    // B/iTunes_Control/iTunes, which is returned.
                    rootPath = Path.Combine(rootPath, path);
                    if (!iPod.FileSystem.DirectoryExists(rootPath))
                    {
                        iPod.FileSystem.CreateDirectory(rootPath);
                    }                    
                }
            }
            // When the path has no segments, the backup folder itself is returned unchanged.
            return rootPath;
        }
        #endregion

        #region 还原
        /// <summary>
        /// 获取备份文件名列表
        /// </summary>
        /// <param name="iPod"></param>
        public List<FileInfoEntity> GetAllBackupFolderName(IPod iPod)
        {
            // Stays null when the iTunes folder or its Backup folder is missing, so callers must
            // handle null as well as an empty list.
            List<FileInfoEntity> backupFolder = null;
            //iTunesCDB
            string iTunesFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            //检查iPod载体中是否存在iTunes文件夹
            if (iPod.FileSystem.DirectoryExists(iTunesFolderPath))
            {
                //1.Backup文件夹->p:\Backup
                string backupRoot = Path.Combine(iTunesFolderPath, "Backup");
                //本地化数据库时的吧数据备份文件夹所在的目录
                if (iPod.FileSystem.DirectoryExists(backupRoot))
                {
                    // Lists only the iTunes Backup root, including any -original folder. Book
                    // backups and the package's own Backup folder are not listed.
                    backupFolder = iPod.FileSystem.GetAllFolders(backupRoot);
                }
            }
            return backupFolder;
        }

        /// <summary>
        /// 还原iPod数据
        /// </summary>
        /// <param name="iPod"></param>
        /// <param name="BackupFileInfo"></param>
        /// <returns></returns>
        public bool RestoreBackupFile(IPod iPod, FileInfoEntity BackupFileInfo)
        {
            bool result = false;
            //备份数据目录
            string BackupFolderPath = BackupFileInfo.FilePath;
            // Nothing on the device is touched, and false is returned, when the chosen folder's
            // FilePath does not exist.
            if (iPod.FileSystem.DirectoryExists(BackupFolderPath))
            {
                try
                {
                    //递归复制还原
                    RecursionRestore(iPod, iPod.FileSystem.DriveLetter, BackupFolderPath);
                    // The restore starts at the drive letter, so the backup's mirrored subfolders
                    // land back in their original places. An exception yields false, but files
                    // already copied before it stay replaced.
                    result = true;
                }
                catch (Exception ex)
                {
                    string Error = ex.StackTrace;
                }
                    
            }
            return result;
        }

        //递归copy
        private void RecursionRestore(IPod iPod, string CurrFolderPath, string filePath)
        {
            //继续查找文件夹
            string targetPath = "";
            // Mirrors filePath onto CurrFolderPath, handling subfolders first and then the files
            // at this level.
            List<FileInfoEntity> folders = iPod.FileSystem.GetAllFolders(filePath);
            //文件夹数量
            int folderCount = 0;
            if (folders != null && folders.Count > 0)
            {
                //处理每个文件夹
                List<FileInfoEntity> tempFolders = null;
                List<FileInfoEntity> files = null;
                foreach (FileInfoEntity fileFolder in folders)
                {
                    //每次都得重置
                    folderCount = 0;
                    // A subfolder's child count is its folders plus its files. A subfolder with
                    // neither is not created or visited, so empty backup folders leave nothing on
                    // the device.
                    tempFolders = iPod.FileSystem.GetAllFolders(fileFolder.FilePath);
                    if (tempFolders!=null)
                    {
                        folderCount += tempFolders.Count;
                    }
                    files = iPod.FileSystem.GetAllFiles(fileFolder.FilePath);
                    if (files != null)
                    {
                        folderCount += files.Count;
                    }
                    //存在子文件夹
                    if (folderCount > 0)
                    {
                        //在当前目录搜索要删除的相同文件夹
                        targetPath = Path.Combine(CurrFolderPath, fileFolder.FileName);
                        //如果当前文件夹不存在,则进行创建
                        if (!iPod.FileSystem.DirectoryExists(targetPath))
                        {
                            // Missing target folders are created before the recursive call, so
                            // each copy below has a parent directory.
                            iPod.FileSystem.CreateDirectory(targetPath);
                        }
                        RecursionRestore(iPod, targetPath, fileFolder.FilePath);
                    }
                }
            }
            //复制文件
            List<FileInfoEntity> fileInfos = iPod.FileSystem.GetAllFiles(filePath);
            if (fileInfos != null && fileInfos.Count > 0)
            {
                foreach (FileInfoEntity file in fileInfos)
                {
                    //如果存在则删除当前的
                    targetPath = Path.Combine(CurrFolderPath, file.FileName);
                    if (iPod.FileSystem.FileExists(targetPath))
                    {
                        // An existing target file is deleted before the copy, so the backup
                        // replaces it. Device files that are not in the backup are left alone.
                        iPod.FileSystem.DeleteItem(targetPath);
                    }
                    // Files at the backup folder's top level are copied straight to the drive
                    // root, since CurrFolderPath starts there.
                    iPod.FileSystem.CopyFile(file.FilePath, targetPath);
                }
            }
        }
        #endregion
    }
}
