/*
 * Wraps one iTunes library Track for binding in lists. Every property reads and writes straight
 * through to the wrapped entity, so an edit made here changes the Track itself. Most setters then
 * raise PropertyChanged under the property's own name. Tracktype, Location, Filefoldercount,
 * Libraryfoldercount, Playlistlist, Playcount and Lastplaydate change the Track without any
 * notification. IsExist, VideoImg, IsBooks and MediaTime can only be read.
 */
using System;
using System.Collections.Generic;

using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Entity;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Holds no values of its own beyond the Track reference, so two view models over the same
    /// Track share every value.
    /// </summary>
    public class iTunesLibTrackViewModel : ListItemViewModelBase
    {
        /// <summary>
        /// 管理 Track 实体的字段
        /// </summary>
        public Track _track;

        /// <summary>
        /// 构造函数，创建 iTunesLibTrackViewModel 对象
        /// </summary>
        /// <param name="track">iTunesLibTrackViewModel中的Track</param>
        public iTunesLibTrackViewModel(Track track)
        {
            // Every property dereferences this track, so it must be non-null before any property
            // is read.
            this._track = track;
        }

        /// <summary>
        /// 获取和设置 Trackid 列的属性
        /// </summary>
        public int Trackid
        {
            get { return _track.Trackid; }
            // The Track is written before the notification, so bound views that re-read the
            // property see the new value; the setters of Name to Persistentid follow the same
            // order.
            set { _track.Trackid = value; OnPropertyChanged("Trackid"); }
        }

        /// <summary>
        /// 获取和设置 Name 列的属性
        /// </summary>
        public string Name
        {
            get { return _track.Name; }
            set { _track.Name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// 获取和设置 Artist 列的属性
        /// </summary>
        public string Artist
        {
            get { return _track.Artist; }
            set { _track.Artist = value; OnPropertyChanged("Artist"); }
        }

        /// <summary>
        /// 获取和设置 Album 列的属性
        /// </summary>
        public string Album
        {
            get { return _track.Album; }
            set { _track.Album = value; OnPropertyChanged("Album"); }
        }

        /// <summary>
        /// 获取和设置 Genre 列的属性
        /// </summary>
        public string Genre
        {
            get { return _track.Genre; }
            set { _track.Genre = value; OnPropertyChanged("Genre"); }
        }

        /// <summary>
        /// 获取和设置 Kind 列的属性
        /// </summary>
        public string Kind
        {
            get { return _track.Kind; }
            set { _track.Kind = value; OnPropertyChanged("Kind"); }
        }

        /// <summary>
        /// 获取和设置 Localurl 列的属性
        /// </summary>
        public string Localurl
        {
            get { return _track.Localurl; }
            set { _track.Localurl = value; OnPropertyChanged("Localurl"); }
        }

        /// <summary>
        /// 获取和设置 Size 列的属性
        /// </summary>
        public int Size
        {
            get { return _track.Size; }
            set { _track.Size = value; OnPropertyChanged("Size"); }
        }

        /// <summary>
        /// 获取和设置 Totaltime 列的属性
        /// </summary>
        public Int64 Totaltime
        {
            get { return _track.Totaltime; }
            // Unlike the int fields around it, this is a 64-bit value taken as is from the Track.
            set { _track.Totaltime = value; OnPropertyChanged("Totaltime"); }
        }

        /// <summary>
        /// 获取和设置 Datemodified 列的属性
        /// </summary>
        public string Datemodified
        {
            get { return _track.Datemodified; }
            set { _track.Datemodified = value; OnPropertyChanged("Datemodified"); }
        }

        /// <summary>
        /// 获取和设置 Dateadded 列的属性
        /// </summary>
        public string Dateadded
        {
            get { return _track.Dateadded; }
            set { _track.Dateadded = value; OnPropertyChanged("Dateadded"); }
        }

        /// <summary>
        /// 获取和设置 Ituneskeywords 列的属性
        /// </summary>
        public string Ituneskeywords
        {
            get { return _track.Ituneskeywords; }
            set { _track.Ituneskeywords = value; OnPropertyChanged("Ituneskeywords"); }
        }

        /// <summary>
        /// 获取和设置 Itunessubtitle 列的属性
        /// </summary>
        public string Itunessubtitle
        {
            get { return _track.Itunessubtitle; }
            set { _track.Itunessubtitle = value; OnPropertyChanged("Itunessubtitle"); }
        }

        /// <summary>
        /// 获取和设置 Summary 列的属性
        /// </summary>
        public string Summary
        {
            get { return _track.Summary; }
            set { _track.Summary = value; OnPropertyChanged("Summary"); }
        }

        /// <summary>
        /// 获取和设置 Bitrate 列的属性
        /// </summary>
        public int Bitrate
        {
            get { return _track.Bitrate; }
            set { _track.Bitrate = value; OnPropertyChanged("Bitrate"); }
        }

        /// <summary>
        /// 获取和设置 Persistentid 列的属性
        /// </summary>
        public string Persistentid
        {
            get { return _track.Persistentid; }
            set
            {
                _track.Persistentid = value;
                OnPropertyChanged("Persistentid");
            }
        }

        /// <summary>
        /// 获取和设置 Tracktype 列的属性
        /// </summary>
        public string Tracktype
        {
            get { return _track.Tracktype; }
            set
            {
                // The Track changes, but no notification is raised, so bound views keep showing
                // the old value until something else makes them re-read it.
                _track.Tracktype = value;
            }
        }

        /// <summary>
        /// 获取和设置 Location 列的属性
        /// </summary>
        public string Location
        {
            get { return _track.Location; }
            set
            {
                // Same as Tracktype: the Track's Location changes without any notification.
                _track.Location = value;
            }
        }

        public int Filefoldercount
        {
            get { return _track.Filefoldercount; }
            set
            {
                _track.Filefoldercount = value;
            }
        }

        public int Libraryfoldercount
        {
            get { return _track.Libraryfoldercount; }
            set
            {
                _track.Libraryfoldercount = value;
            }
        }

        /// <summary>
        /// Assigning a new list replaces the Track's playlist list without notifying bindings.
        /// </summary>
        public List<Playlist> Playlistlist
        {
            get { return _track.Playlistlist; }
            set
            {
                _track.Playlistlist = value;
            }
        }

        public int Playcount
        {
            get { return _track.Playcount; }
            set
            {
                _track.Playcount = value;
            }
        }

        public int Lastplaydate
        {
            get { return _track.Lastplaydate; }
            set
            {
                _track.Lastplaydate = value;
            }
        }

        public int Rating
        {
            get { return _track.Rating; }
            set
            {
                _track.Rating = value;
                // Unlike the properties from Tracktype to Lastplaydate, Rating notifies, so a
                // change to it shows at once in bound views.
                this.OnPropertyChanged("Rating");
            }
        }

        /// <summary>
        /// 获取 IsExist 列的属性
        /// </summary>
        public bool IsExist   
        {
            // Read-only pass-through of the Track's value, with no notification raised from this
            // class.
            get { return _track.IsExist; }
        }

        public bool VideoImg
        {
            get { return _track.VideoImg; }
        }

        public bool IsBooks
        {
            get { return _track.IsBooks; }
        }

        /// <summary>
        /// The formatted time text comes from the Track and is not computed from Totaltime here.
        /// </summary>
        public string MediaTime
        {
            get { return _track.MediaTime; }
        }
        
    }
}
