/*
 * One track's play statistics as the device recorded them.
 */
using System;

namespace GarviVo.Parsers.PlayCounts
{
    public class Entry
    {
        /// <summary>The track's persistent id (DBId) as a decimal string.</summary>
        public string PersistentID { get; set; }
        public DateTime DateLastPlayed { get; set; }
        public int PlayCount { get; set; }
        /// <summary>0 to 100.</summary>
        public int Rating { get; set; }
    }
}
