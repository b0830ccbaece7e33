/*
 * Registers the scalar SQL function iPhoneSortSection, which ignores its argument and returns 12
 * for every row, placing all rows in one section.
 */
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Returns a dummy sort section.
    /// </summary>
    [SQLiteFunction(Name = "iPhoneSortSection", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IPhoneSortSection : SQLiteFunction
    {                        
        public override object Invoke (object [] args) 
        {
            return 12;
        }
    }
}
