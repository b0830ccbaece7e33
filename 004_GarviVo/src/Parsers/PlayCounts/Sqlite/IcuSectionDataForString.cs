/*
 * Registers a one-argument scalar SQL function icu_section_data_for_string; Invoke ignores its
 * argument and returns null, giving NULL in every query.
 */
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Return data specific to a UCollationElements object that iterated an entire string.
    /// </summary>
    [SQLiteFunction(Name = "icu_section_data_for_string", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IcuSectionDataForString : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
