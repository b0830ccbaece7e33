/*
 * Registers a collation named ML3SearchCollation so that SQL naming it can run; only Invoke is
 * overridden and returns null, and Compare keeps its base behaviour.
 */
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// CollationFunction that was registered in ML3SearchCollation
    /// </summary>
    [SQLiteFunction(Name = "ML3SearchCollation", FuncType = FunctionType.Collation)]
    public class ML3SearchCollation: SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
