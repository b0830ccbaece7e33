/*
 * Registers a collation named ML3SearchCollation so that SQL naming it can run; Compare orders
 * the strings.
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
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
