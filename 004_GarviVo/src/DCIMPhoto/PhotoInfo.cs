/*
 * Holds the properties of one photo on the device: name, size, modification time, type and path.
 * Each property is a plain get/set pair over its field, with no checks. PhotoName starts as an
 * empty string, PhotoType and Path start as null, and the two numeric fields start at zero.
 */
namespace GarviVo.DCIMPhoto
{
    /// <summary>
    /// 设备上单张图片的属性信息
    /// </summary>
    public class PhotoInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        private string photoName = "";
        public string PhotoName
        {
            get { return photoName; }
            set { photoName = value; }
        }

        /// <summary>
        /// 大小
        /// </summary>
        private long photoSize;
        public long PhotoSize
        {
            get { return photoSize; }
            set { photoSize = value; }
        }
        /// <summary>
        /// 修改时间
        /// </summary>
        private long photoUpdateTime;
        public long PhotoUpdateTime
        {
            get { return photoUpdateTime; }
            set { photoUpdateTime = value; }
        }

        /// <summary>
        /// 类型
        /// </summary>
        private string photoType;
        public string PhotoType
        {
            get { return photoType; }
            set { photoType = value; }
        }

        /// <summary>
        /// 路径
        /// </summary>
        private string path;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
    }
}
