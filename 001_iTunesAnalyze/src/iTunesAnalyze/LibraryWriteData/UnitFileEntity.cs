/*
 * Holds one track's details gathered for writing into the media player library. These are where
 * the file lives, its tags, its play history and rating, a code from the source software and an
 * import description. Every field starts with a non-null default, so readers can use the strings
 * and the description object without null checks unless a caller assigns null. No validation or
 * derived value lives here; each property reads and writes its field directly.
 */
using System;

namespace iTunesAnalyze.LibraryWriteData
{
    public class UnitFileEntity
    {
        private string _fileaPth = "";
        private string _fileName = "";
        private int _playedCount = 0;
        /// <summary>
        /// new DateTime() has Ticks of 0, which under the PlayedDate rule means no played date is
        /// written until a caller sets a real one.
        /// </summary>
        private DateTime _playedDate = new DateTime();
        private int _rating = 0;

        private string _trackName = "";
        private string _trackAlbum = "";
        private string _trackArtist = "";

        private string _d5Code = "";

        /// <summary>
        /// Created along with the entity so DiscribleFile never starts as null.
        /// </summary>
        private ImportFileDiscrible _discribleFile = new ImportFileDiscrible();

        public UnitFileEntity()
        {

        }

        /// <summary>
        /// 文件目录完整绝对路径
        /// </summary>
        public string FileaPth
        {
            get { return _fileaPth; }
            set { _fileaPth = value; }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// 播放次数（＞０时则要对应写如 Itunes Xml）
        /// </summary>
        public int PlayedCount
        {
            get { return _playedCount; }
            set { _playedCount = value; }
        }

        /// <summary>
        /// 歌曲评级　０－５星
        /// </summary>
        public int Rating
        {
            get { return _rating; }
            // The setter stores any value as given, so keeping it within the 0 to 5 star range is
            // up to the caller.
            set { _rating = value; }
        }

        /// <summary>
        /// 播放日期（内容为年月日的标志，<DateTime>　的.Ticks为０时则不要求写入　xml）
        /// </summary>
        public DateTime PlayedDate
        {
            get { return _playedDate; }
            set { _playedDate = value; }
        }

        /// <summary>
        /// 歌曲名
        /// </summary>
        public string TrackName
        {
            get { return _trackName; }
            set { _trackName = value; }
        }

        /// <summary>
        /// 专辑
        /// </summary>
        public string TrackAlbum
        {
            get { return _trackAlbum; }
            set { _trackAlbum = value; }
        }

        /// <summary>
        /// 作者
        /// </summary>
        public string TrackArtist
        {
            get { return _trackArtist; }
            set { _trackArtist = value; }
        }

        /// <summary>
        /// 对应第三方软件(端)内音乐唯一编码
        /// </summary>
        public string Md5Code
        {
            // Md5Code reads and writes the _d5Code field, so both names refer to the same stored
            // value.
            get { return _d5Code; }
            set { _d5Code = value; }
        }

        /// <summary>
        /// 文件导入说明
        /// </summary>
        public ImportFileDiscrible DiscribleFile
        {
            get { return _discribleFile; }
            set { _discribleFile = value; }
        }
    }
}
