/*
 * Registers a one-argument scalar SQL function icu_data_for_string whose Invoke returns null, so
 * SQL sees NULL for every call.
 */
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Returns data specific to a UCollationElements object that was opened for a string.
    /// </summary>
    [SQLiteFunction(Name = "icu_data_for_string", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IcuDataForString : SQLiteFunction 
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
