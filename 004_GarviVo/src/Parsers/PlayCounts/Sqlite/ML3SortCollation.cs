/*
 * Registers a collation named ML3SortCollation so that SQL naming it can run; Compare orders
 * the strings.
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
        public override int Compare(string param1, string param2)
        {
            Icu.Initialize();
            return Icu.Collator.Compare(param1, param2);
        }
    }
}
