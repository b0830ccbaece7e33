/*
 * Holds one location row for an item: its ids, path, location text, purchased flag and file size.
 * The values are stored exactly as assigned, with no parsing or validation.
 */
using GarviVo.DataTypes;

namespace GarviVo.ParsesSqlite
{
    class LocationsItem
    {
        #region Properties (8) 

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }

        public long BaseLocationID
        {
            get { return _baseLocationID; }
            set { _baseLocationID = value; }
        }

        public long KindID
        {
            get { return _kindID; }
            set { _kindID = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public bool IsPurchased
        {
            get { return isPurchased; }
            set { isPurchased = value; }
        }

        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public IPodTrackSize FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        #endregion Properties 

        #region Fields (6)

        //data holders
        private long _itemPid;
        private long _baseLocationID;
        private long _kindID;
        /// <summary>
        /// Path starts as an empty string, so reading it before any assignment gives "" rather than
        /// null.
        /// </summary>
        private string _path = "";
        private bool isPurchased;
        /// <summary>
        /// Location also starts as an empty string, for the same reason as Path.
        /// </summary>
        private string _location = "";
        private IPodTrackSize _fileSize; 

        #endregion Fields 
    }
}
