using System;
using System.Collections.Generic;
using System.IO;

namespace GarviVo.Parsers.iTunesCDB
{
    internal class Entry
    {

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public Int64 Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// 专辑（也可用于播放列表）专属属性
        /// </summary>
        /// <value>this album entry is unknown</value>
        public bool IsUnknown
        {
            get;
            set;
        }

        /// <summary>
        /// 专辑（也可用于播放列表） patch0 （索引24） 0x1000000标识含有沙漏视频文件
        /// </summary>
        /// <value>the album entry has music video</value>
        public bool HasMusicVideos
        {
            get;
            set;
        }

        /// <summary>
        /// 专辑（也可用于播放列表） patch0 （索引24） 0x100标识含有影片文件
        /// </summary>
        /// <value><c>true</c> if [has movies]; otherwise, <c>false</c>.</value>
        public bool HasMovies
        {
            get;
            set;
        }

        /// <summary>
        /// 专辑（也可用于播放列表） patch0 （索引24） 0x0标识含有音乐类文件
        /// </summary>
        /// <value><c>true</c> if [has music]; otherwise, <c>false</c>.</value>
        public bool HasMusic
        {
            get;
            set;
        }

        /// <summary>
        /// patch 0设置项的flag2[24] = 1， 所对应的四个字节是歌曲指针
        /// 指向对应的歌曲列表日志文件iTunes Song List Log File (.cdb), 
        /// 如果此专辑或者歌曲前的记录中没有出现此flag那么此指针必为0.
        /// 那么bit0x2000000如果清除了这位那么专辑记录中（patch0）中的flag2[24]
        /// 就会清除，那么匹配的歌曲的数目也为0 如果 专辑只是不显示在你的设备上 那么可以通过
        /// 你的ipod来设置  这边只是设置的话  必须同步到iPod上去才可以识别到这么改动过了的映像
        /// found in the album iTunes Seed Database (.idb) header(0x17300018)
        /// 歌曲记录
        /// </summary>
        /// <value><c>true</c> if [has songs]; otherwise, <c>false</c>.</value>
        public bool HasSongs
        {
            get;
            set;
        }
    }

    internal class AlbumEntry : Entry
    {
        /// <summary>
        /// Gets or sets the artist id.
        /// </summary>
        /// <value>The artist id.</value>
        public Int64 ArtistId
        {
            get;
            set;
        }
    }
}
