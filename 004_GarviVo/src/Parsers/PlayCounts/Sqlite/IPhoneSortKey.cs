/*
 * Registers the scalar SQL function iPhoneSortKey, which ignores its argument and always returns
 * the same two-byte array, so every row gets an identical key.
 */
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Returns a dummy sort key.
    /// </summary>
    [SQLiteFunction(Name = "iPhoneSortKey", Arguments = 1, FuncType = FunctionType.Scalar)] 
    public class IPhoneSortKey : SQLiteFunction 
    {                   
        public override object Invoke (object [] args) 
        {
            return new byte [] { 0x31, 0x2d };
        }
    }
}
