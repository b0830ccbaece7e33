/*
 * Holds a device album's media items and works out its counts and thumbnail from that list on
 * every read. Type picks the title: camera-roll and all-photos albums get fixed titles, and other
 * albums show the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarviVo.Parsers.Photo
{
    public class PhotoAlbum
    {
        private int _key;
        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }

        private string _title;
        public string Title
        {
            get
            {
                // Setting Title on a CameraRoll or All album has no visible effect, since these
                // two cases never read the stored title.
                switch (_type)
                {
                    case PhotoAlbumType.CameraRoll:
                        return "Camera Roll";

                    case PhotoAlbumType.All:
                        return "All Photos";

                    default:
                        return _title;
                }
            }
            set
            {
                _title = value;
            }
        }

        private PhotoAlbumType _type;
        public PhotoAlbumType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        
        private List<Photo> _photoList = new List<Photo>();
        public List<Photo> PhotoList
        {
            get { return _photoList; }
            set { _photoList = value; }
        }

        private int _totalCnt;

        public int TotalCnt
        {
            // Includes items that are neither photo nor video, which PhotoCnt and VideoCnt both
            // skip.
            get { return _photoList.Count; }
        }

        private int _photoCnt;

        public int PhotoCnt
        {
            get
            {
                // Rescans the list on each read, so 3 photos and 2 videos give 3 here, 2 for
                // VideoCnt and 5 for TotalCnt.
                return this._photoList.FindAll(photo => photo.Type.Equals(Photo.PhotoType.Photo)).Count;
            }
        }

        private int _videoCnt;

        public int VideoCnt
        {
            get
            {
                return this._photoList.FindAll(photo => photo.Type.Equals(Photo.PhotoType.Video)).Count;
            }
        }

        /// <summary>
        /// when the album don't have  thumb we need to show FirstPhoto as the Thumb
        /// </summary>
        public Photo GetFirstPhoto()
        {
            // Also covers a null list set through PhotoList, and a null or empty list yields null.
            if (this._photoList != null && _photoList.Count > 0)
            {
                return _photoList.First();
            }
            return null;
        }

        public void AddPhoto(Photo photo)
        {
            this._photoList.Add(photo);
        }

        public void RemovePhoto(Photo photo)
        {
            // Removes only the first equal item, and an item not in the list is ignored.
            this._photoList.Remove(photo);
        }

    }
}
