/*
 * One photo or video of the camera roll as the photo list shows it: name, type (the file
 * extension, e.g. JPG or MOV), size and date. The PhotoInfo it wraps is what the export jobs take.
 */
using System;
using GarviVo.DCIMPhoto;
using GarviVo;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    public class PhotosDetailViewModel : ListItemViewModelBase
    {
        /// <summary>
        /// 照片的原始信息
        /// </summary>
        public PhotoInfo _photoInfo;

        private IPod _ipod;

        public PhotosDetailViewModel(PhotoInfo item, IPod ipod)
        {
            _photoInfo = item;
            _ipod = ipod;
        }

        public string Name
        {
            get { return _photoInfo.PhotoName; }
        }

        public string PhotoType
        {
            get { return _photoInfo.PhotoType; }
        }

        public string Type
        {
            get { return _photoInfo.PhotoType; }
        }

        public long PhotoSize
        {
            get { return _photoInfo.PhotoSize; }
        }

        public string Size
        {
            get { return CommonTool.GetFileSizeString(_photoInfo.PhotoSize, 2, true); }
        }

        /// <summary>
        /// 修改时间；设备给出的是1970年起的纳秒数
        /// </summary>
        public DateTime Date
        {
            get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(_photoInfo.PhotoUpdateTime / 100).ToLocalTime(); }
        }
    }
}
