/*
 * Holds one photo's file path, asset id and album title; the title starts as an empty string,
 * while the path and id start null.
 */
namespace GarviVo.Transfer.MediaTrans
{
    public class PhotoModel
    {
        private string _photoPath;

        public string PhotoPath
        {
            get { return _photoPath; }
            set { _photoPath = value; }
        }

        private string _assetId;

        public string AssetId
        {
            get { return _assetId; }
            set { _assetId = value; }
        }


        private string _albumTitle = "";

        public string AlbumTitle
        {
            get { return _albumTitle; }
            set { _albumTitle = value; }
        }
    }
}
