/*
 * Holds one iTunes library entry, mostly as plain get/set properties with empty-string, zero or
 * false defaults. Assigning Location does more when the path ends in .ipa and the file exists. It
 * extracts iTunesMetadata.plist from the archive into an AppMetadata folder under the path from
 * CommonTools.GetAppDateFolderPath. It then sets Size to the archive's length, fills AppKey,
 * AppName and AppVersion from the plist, and deletes the extracted copy. Because the setter writes
 * those four properties, a caller that assigns them after Location overwrites what it read.
 * FileSize, MediaTime, IsVideoName, VideoImg, IsBooks, IsMediaFile, IsExist and ToolTip are
 * recomputed from stored fields on every read, and IsExist and ToolTip query the file system each
 * time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ToolsHelper;
using iTunesAnalyze.Util;
using ToolsHelper.SysLog;

namespace iTunesAnalyze.Entity
{
    /// <summary>
    /// iTunes资料库音乐信息实体
    /// </summary>
    public class Track
    {
        /// <summary>
        /// 曲目ID
        /// </summary>
        private int _trackid =0;
        /// <summary>
        /// 曲目编号ID
        /// </summary>
        public int Trackid
        {
            get { return _trackid; }
            set { _trackid = value; }
        }

        #region level 1

        //*基本信息

        /// <summary>
        /// Name  "Name" string,
        /// </summary>
        private string _name = ""; 
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// "Artist" string,
        /// </summary>
        private string _artist = ""; 
        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }

        /// <summary>
        /// "Album" string,
        /// </summary>
        private string _album = ""; 
        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }

        /// <summary>
        /// "Genre" string,
        /// </summary>
        private string _genre = ""; 
        public string Genre
        {
            get { return _genre; }
            set { _genre = value; }
        }

       /// <summary>
       /// "Kind" string,
       /// </summary>
        private string _kind = ""; 
        public string Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        /// <summary>
        /// "Local Url" string,
        /// </summary>
        private string _localurl = ""; 
        public string Localurl
        {
            get { return _localurl; }
            set { _localurl = value; }
        }

        /// <summary>
        /// "Url" string,
        /// </summary>
        private string _url = ""; 
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// "Podcast Url" string,
        /// </summary>        
        private string _podcasturl = ""; 
        public string Podcasturl
        {
            get { return _podcasturl; }
            set { _podcasturl = value; }
        }


        /// <summary>
        /// "Size" int,        ///<p>int类型</p>
        /// </summary>
        private int _size = 0; 
        /// <summary>
        /// Byte length; for .ipa locations the Location setter assigns it from the archive itself,
        /// and FileSize formats this value.
        /// </summary>
        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        private string _fileSize = "";
        public string FileSize
        {
            // Formatted from _size on every read; a value given to the setter is kept in _fileSize
            // but is not what this getter returns.
            get
            {
                return ToolsHelper.Tool.CommonTools.GetFileSizeString(_size, 1);
            }
            set { _fileSize = value; }
        }

        /// <summary>
        /// "Total Time" long,
        /// </summary>
        private long _totaltime = 0;
        public long Totaltime
        {
            get { return _totaltime; }
            set { _totaltime = value; }
        }

        /// <summary>
        /// "Date Modified" string,
        /// </summary>
        private string _datemodified = ""; 
        public string Datemodified
        {
            get { return _datemodified; }
            set { _datemodified = value; }
        }

        /// <summary>
        /// "Date Added" string,
        /// </summary>
        private string _dateadded = ""; 
        public string Dateadded
        {
            get { return _dateadded; }
            set { _dateadded = value; }
        }


       
        /// <summary>
        /// "Year" short,
        /// </summary>
        private short _year = 0;
        public short Year
        {
            get { return _year; }
            set { _year = value; }
        }

        /// <summary>
        /// "Itunes Keywords" string,
        /// </summary>
        private string _ituneskeywords = ""; 
        public string Ituneskeywords
        {
            get { return _ituneskeywords; }
            set { _ituneskeywords = value; }
        }

        /// <summary>
        /// "Itunes Subtitle" string,
        /// </summary>
        private string _itunessubtitle = ""; 
        public string Itunessubtitle
        {
            get { return _itunessubtitle; }
            set { _itunessubtitle = value; }
        }

        /// <summary>
        /// "Summary" string,
        /// </summary>
        private string _summary = ""; 
        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        /// <summary>
        /// "Bit Rate" int,
        /// </summary>
        private int _bitrate = 0; 
        public int Bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }

        /// <summary>
        /// "Sample Rate" int,
        /// </summary>
        private int _samplerate = 0; 
        public int Samplerate
        {
            get { return _samplerate; }
            set { _samplerate = value; }
        }

        /// <summary>
        /// Persistent ID string,
        /// </summary>
        private string _persistentid = ""; 
        public string Persistentid
        {
            get { return _persistentid; }
            set { _persistentid = value; }
        }

        /// <summary>
        /// "Track Type" string,
        /// </summary>
        private string _tracktype = ""; 
        public string Tracktype
        {
            get { return _tracktype; }
            set { _tracktype = value; }
        }

        /// <summary>
        /// "Location"     string,
        /// </summary>
        private string _location = ""; 

        public string Location
        {
            get { return _location; }
            set
            {
                // Stored first, so the new path is kept even when a later step fails or returns
                // early; those early exits leave Size and the App* properties as they were.
                _location = value;

                // Case-sensitive match: a path ending in .IPA is stored without extraction, while
                // IsMediaFile, which ignores case, still reports it as not a media file.
                if (!string.IsNullOrEmpty(_location) && _location.EndsWith(".ipa"))
                {
                    string OutPutDirectory = ToolsHelper.Tool.CommonTools.GetAppDateFolderPath();
                    if (!OutPutDirectory.EndsWith("\\"))
                    {
                        OutPutDirectory += "\\";
                    }
                    // Every Track extracts to this same folder and file name.
                    string ipaPath = Path.Combine(OutPutDirectory, "AppMetadata");
                    {
                        // A missing archive is only logged; Location keeps the new path and
                        // nothing else changes.
                        if (File.Exists(_location))  //获取IPA文件包中的状态文件
                        {
                            int UnMake = 0;
                            try
                            {
                                // Only a return of 0 counts as success; an exception is mapped to
                                // -1, and any nonzero result is logged and ends the setter.
                                UnMake = ZipClass.UnMakeZipSingleFile(_location, "iTunesMetadata.plist", ipaPath, "");//Location
                            }
                            catch (Exception ex)
                            {
                                UnMake = -1;
                                LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist is Error.");
                            }

                            if (UnMake == 0)
                            {
                                string plistPath = Path.Combine(ipaPath, "iTunesMetadata.plist");
                                if (File.Exists(plistPath))
                                {
                                    #region compute ios app file size
                                    // The size is the .ipa's own, not that of the plist just extracted.
                                    FileInfo fi = null;
                                    try
                                    {
                                        fi = new FileInfo(_location);
                                        // Lengths of 2^31 bytes or more do not fit in int; in an
                                        // unchecked build the cast keeps the low 32 bits, so
                                        // 3,221,225,472 becomes -1,073,741,824, which fails the
                                        // Size > 0 test below.
                                        Size = (int)fi.Length;
                                    }
                                    catch (Exception ex)
                                    {
                                        // If the archive cannot be inspected, Size stays 0, which
                                        // skips the plist read below.
                                        Size = 0;
                                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                    }
                                    #endregion

                                    // The plist is parsed and deleted only in this branch; with
                                    // Size at 0 the extracted file stays in AppMetadata and the
                                    // App* properties keep their earlier values.
                                    if (Size > 0)
                                    {
                                        Dictionary<string, object> objInfo = null;
                                        try
                                        {
                                            // A result that is not a Dictionary<string, object>
                                            // makes the cast throw, which is caught and handled
                                            // like an unreadable plist.
                                            objInfo = (Dictionary<string, object>)ToolsHelper.Plist.PListReadWrite.readPlist(plistPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            objInfo = null;
                                            LogMessager.WriteInfo("Read Plist Is Null.");
                                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                        }

                                        // A null or empty dictionary leaves AppKey, AppName and
                                        // AppVersion unchanged; the plist is still deleted below.
                                        if ((objInfo != null) && (objInfo.Count > 0))
                                        {
                                            if (objInfo.ContainsKey("softwareVersionBundleId"))
                                            {
                                                // Assigned only when the key exists; a present key
                                                // with a null value gives an empty string, the same
                                                // pattern used for each field below.
                                                AppKey = objInfo["softwareVersionBundleId"] != null ? objInfo["softwareVersionBundleId"].ToString() : "";
                                            }

                                            // playlistName wins over itemName; itemName is read
                                            // only when the playlistName key is absent, not when
                                            // its value is null or empty.
                                            if (objInfo.ContainsKey("playlistName"))
                                            {
                                                AppName = objInfo["playlistName"] != null ? objInfo["playlistName"].ToString() : "";
                                            }
                                            else if (objInfo.ContainsKey("itemName"))
                                            {
                                                AppName = objInfo["itemName"] != null ? objInfo["itemName"].ToString() : "";
                                            }

                                            if (objInfo.ContainsKey("bundleShortVersionString"))
                                            {
                                                AppVersion = objInfo["bundleShortVersionString"] != null ? objInfo["bundleShortVersionString"].ToString() : "";
                                                // The Version object is used only as a format test:
                                                // System.Version needs two to four numeric parts, so
                                                // "1.2.3" is kept, while "5", "1.2b" or an empty
                                                // string throw and are replaced by bundleVersion
                                                // when that key exists, or otherwise stay as read.
                                                try
                                                {
                                                    Version oldversion = new Version(AppVersion);
                                                }
                                                catch
                                                {
                                                    if (objInfo.ContainsKey("bundleVersion"))
                                                    {
                                                        AppVersion = objInfo["bundleVersion"] != null ? objInfo["bundleVersion"].ToString() : "";
                                                    }
                                                }
                                            }
                                            else if (objInfo.ContainsKey("bundleVersion"))
                                            {
                                                // bundleVersion is taken here without the Version
                                                // format test applied above.
                                                AppVersion = objInfo["bundleVersion"] != null ? objInfo["bundleVersion"].ToString() : "";
                                            }
                                        }

                                        try
                                        {
                                            // A failed delete is only logged; the next extraction
                                            // writes to the same path.
                                            File.Delete(plistPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                                        }
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist Is Not Exist");
                                    return;
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist Is Error.");
                                return;
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("iTunesAnalyze.Entity.Track Location Path Is Not Exist.");
                        }
                    }
                }
            }       
        }

        /// <summary>
        /// iTunes从appstore中下载iOS免费应用的appkey
        /// </summary>
        /// <remarks>
        /// CommerceDownloadDirectory
        /// </remarks>
        private string _appKey = ""; 
        public string AppKey
        {
            get { return _appKey; }
            set { _appKey = value; }
        }


        /// <summary>
        /// appName
        /// </summary>
        private string _appName = "";
        public string AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        private string _appVersion = "";
        public string AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }

        #endregion

        #region level 2

        /// <summary>
        /// File file folder count.
        /// </summary>
        private int _filefoldercount = 0; //音乐文件位于“音乐” 文件夹的数量

        public int Filefoldercount
        {
            get { return _filefoldercount; }
            set { _filefoldercount = value; }
        }

        /// <summary>
        /// Library file folder count.
        /// </summary>
        private int _libraryfoldercount = 0; //音乐文件未位于“音乐” 文件夹的数量

        public int Libraryfoldercount
        {
            get { return _libraryfoldercount; }
            set { _libraryfoldercount = value; }
        }

        /// <summary>
        /// 曲目及其包含的播放列表信息
        /// </summary>
        private List<Playlist> playlistlist;

        /// <summary>
        /// 曲目及其包含的播放列表信息
        /// </summary>
        public List<Playlist> Playlistlist
        {
            // Starts as null rather than an empty list, so callers check before enumerating or
            // adding.
            get { return playlistlist; }
            set { playlistlist = value; }
        }

        #endregion

        #region level 3

        /// <summary>
        /// "Play Count" int,
        /// </summary>
        private int _playcount = 0; 
        /// <summary>
        /// play count.
        /// </summary>
        public int Playcount
        {
            get { return _playcount; }
            set { _playcount = value; }
        }

        /// <summary>
        /// "Play Date" string,
        /// </summary>
        private int _lastplaydate = 0; 
        /// <summary>
        /// last play date.
        /// </summary>
        public int Lastplaydate
        {
            get { return _lastplaydate; }
            set { _lastplaydate = value; }
        }


        /// <summary>
        /// "Rating" long,
        /// </summary>
        private int _rating = 0; 
        /// <summary>
        /// track rating.
        /// </summary>
        public int Rating
        {
            get { return _rating; }
            set { _rating = value; }
        }

        /// <summary>
        /// Album Ppersistent ID string,
        /// </summary>
        private byte[] _albumPersistentid = null; 
        /// <summary>
        /// Album  persistent id.
        /// </summary>
        public byte[] AlbumPersistentid
        {
            get { return _albumPersistentid; }
            set { _albumPersistentid = value; }
        }

        /// <summary>
        /// 是否是视频
        /// </summary>
        private bool _isVideo = false;
        public bool IsVideo
        {
            get { return _isVideo; }
            set { _isVideo = value; }
        }

        /// <summary>
        /// 是否是视频文件
        /// </summary>
        public string IsVideoName
        {
            get
            {
                // Fixed text when IsVideo is true, otherwise an empty string; ToolTip appends it
                // only for videos.
                return (IsVideo == true) ? "It's a vedio file" : "";
            }
        }

        /// <summary>
        /// 视频是否有图片
        /// </summary>
        public bool VideoImg
        {
            get
            {
                // True only when MediaType is one of these five kinds and IsVideo is also set; for
                // example MusicVideo with IsVideo false gives false, as does any other MediaType
                // with IsVideo true.
                if ((MediaType == ItlMediaType.iTunesUGroup) ||
                    (MediaType == ItlMediaType.iTunesU) ||
                    (MediaType == ItlMediaType.iTunesUVideo) ||
                    (MediaType == ItlMediaType.VideoPodcast) ||
                    (MediaType == ItlMediaType.MusicVideo))
                {
                    return IsVideo == true ? true : false;
                }

                return false;
            }
        }

        /// <summary>
        /// 是否是书籍
        /// </summary>
        public bool IsBooks
        {
            get
            {
                return (MediaType == ItlMediaType.PDFBooks || MediaType == ItlMediaType.Books) ? true : false;
            }
        }


        /// <summary>
        /// 媒体类型
        /// </summary>
        public ItlMediaType MediaType
        {
            // Casts the stored int without validation, so a number with no named ItlMediaType
            // member comes back as an unnamed enum value rather than an error.
            get { return (ItlMediaType)_mediaTypeInt; }
            set { _mediaTypeInt = (int)value; }
        }
        /// <summary>
        /// Public backing int for MediaType; writing it directly and setting MediaType change the
        /// same value.
        /// </summary>
        public int _mediaTypeInt=0;

        /// <summary>
        /// 歌曲时间
        /// </summary>
        public string MediaTime
        {
            get { return iTunesAnalyze.Util.UtilTool.GetTimeString(Totaltime); }
        }

        /// <summary>
        /// 是否是音乐文件：true:音乐文件，false:不是
        /// </summary>
        public bool IsMediaFile
        {
            get
            {
                // A track without a location counts as a media file.
                if (string.IsNullOrEmpty(Location))
                {
                    return true;
                }
                else
                {
                    // Finds .ipa anywhere after the first character, ignoring case: "C:\A.IPA" and
                    // "x.ipa.mp3" both give false, while a path that begins with ".ipa" (index 0)
                    // still gives true.
                    if (Location.IndexOf(".ipa", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// 文件是否存在
        /// </summary>
        public bool IsExist
        {
            // File.Exists returns false for a null or empty path, so a track without a Location
            // reads as missing; the disk is checked on each call.
            get { return File.Exists(Location); }
        }

        /// <summary>
        /// 显示列表时的ToolTip提示信息
        /// </summary>
        public string ToolTip
        {
            get
            {
                string _toolTip = "";
                // FileSize here is recomputed from Size.
                _toolTip += string.Format(" Title: {0}\n Size:{1}", this.Name, this.FileSize);
                if (this.IsVideo)
                {
                    _toolTip += "\n " + this.IsVideoName;
                }

                // Checked directly rather than through IsExist; an empty Location also adds the
                // "file doesn't exist" line.
                if (!System.IO.File.Exists(this.Location))
                {
                    _toolTip += "\n file doesn't exist!";
                }

                return _toolTip;
            }
        }

        #endregion

    }
}
