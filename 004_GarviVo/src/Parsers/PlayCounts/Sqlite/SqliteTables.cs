/*
 * Gives play-count readers a shared base that holds the device and two SQLite connections for
 * subclasses.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    public class SqliteTables
    {
        #region Methods (1)

        // Public Methods (1) 

        public virtual List<Entry> GetPlayCoutsAndRating()
        {
            // The base version returns null, so callers must handle null unless a subclass
            // overrides this method.
            return null;
        }
        #endregion Methods 

        #region Fields (4) 

        protected IPod _iPod;

        protected SQLiteConnection _dynamicConnection;

        protected SQLiteConnection _mediaLibraryConnection;

        protected SQLiteCommand _selectCommand;

        #endregion Fields 

        #region Constructors (1) 

        public SqliteTables(IPod iPod)
        {
            // The constructor only stores the device and does not open either connection.
            _iPod = iPod;
        }
        #endregion Constructors 

        
    }
}
