/*
 * Registers a collation named ML3SortCollation so that SQL naming it can run; only Invoke is
 * overridden and returns null, and Compare keeps its base behaviour.
 */
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// CollationFunction that was registered in ML3SortCollation
    /// </summary>
    [SQLiteFunction(Name = "ML3SortCollation", FuncType = FunctionType.Collation)]
    public class ML3SortCollation : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
