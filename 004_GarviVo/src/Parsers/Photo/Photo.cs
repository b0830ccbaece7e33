/*
 * One picture or video of the device's photo library as Photos.sqlite lists it, and the kinds of
 * album it can sit in.
 */
namespace GarviVo.Parsers.Photo
{
    public enum PhotoAlbumType
    {
        CameraRoll,
        All,
        Others
    }

    public class Photo
    {
        public enum PhotoType
        {
            Photo,
            Video
        }

        public string Title { get; set; }
        public string Directory { get; set; }
        public string Filename { get; set; }
        public long FileSize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double Duration { get; set; }
        public double CaptureTime { get; set; }
        public float RecordModDate { get; set; }
        public int ThumbnailIndex { get; set; }
        public bool IsZDB { get; set; }
        public PhotoType Type { get; set; }
        public int Orientation { get; private set; }

        /// <summary>
        /// The library's kind column: 1 is a video, anything else a picture.
        /// </summary>
        public void setType(int kind)
        {
            Type = kind == 1 ? PhotoType.Video : PhotoType.Photo;
        }

        public void setOrientation(int orientation)
        {
            Orientation = orientation;
        }
    }
}
