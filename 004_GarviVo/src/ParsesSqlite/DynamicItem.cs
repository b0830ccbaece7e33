/*
 * Holds one row of an item's play data: whether it was played, the last play and skip dates, play
 * and skip counts, a bookmark value and the user rating. Every property reads and writes its own
 * field directly.
 */
using System.Data.OleDb;
using GarviVo.DataTypes;

namespace GarviVo.ParsesSqlite
{
    class DynamicItem
    {
        #region Fields (9)

        //data holders
        private long _itemPid;
        /// <summary>
        /// HasBeenPlayed is stored apart from the counts, so nothing here keeps it in step with
        /// PlayCountUser.
        /// </summary>
        private bool _hasBeenPlayed;
        private IPodDateTime datePlayed;
        /// <summary>
        /// The counts are plain ints that stay zero until set, and nothing here checks their range
        /// or sign.
        /// </summary>
        private int _playCountUser;
        private int _playCountRecent;
        private IPodDateTime _dateSkipped;
        private int _skipCountUser;
        /// <summary>
        /// BookmarkTimeMS is stored as an IPodDateTime, like the two date fields above it.
        /// </summary>
        private IPodDateTime _bookmarkTimeMS;

        /// <summary>
        /// UserRating keeps whatever int it is given, with no check against a rating scale.
        /// </summary>
        private int _userRating; 

        #endregion Fields 

        #region Properties (9) 

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }

        public bool HasBeenPlayed
        {
            get { return _hasBeenPlayed; }
            set { _hasBeenPlayed = value; }
        }

        public IPodDateTime DatePlayed
        {
            get { return datePlayed; }
            set { datePlayed = value; }
        }

        public int PlayCountUser
        {
            get { return _playCountUser; }
            set { _playCountUser = value; }
        }

        public int PlayCountRecent
        {
            get { return _playCountRecent; }
            set { _playCountRecent = value; }
        }

        public IPodDateTime DateSkipped
        {
            get { return _dateSkipped; }
            set { _dateSkipped = value; }
        }

        public int SkipCountUser
        {
            get { return _skipCountUser; }
            set { _skipCountUser = value; }
        }

        public IPodDateTime BookmarkTimeMS
        {
            get { return _bookmarkTimeMS; }
            set { _bookmarkTimeMS = value; }
        }

        //userRating
        public int UserRating
        {
            get { return _userRating; }
            set { _userRating = value; }
        }

        #endregion Properties 
    }
}
