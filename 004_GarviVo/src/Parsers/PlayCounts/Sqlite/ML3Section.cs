/*
 * Registers the scalar SQL function ML3Section, which maps a string to a section number taken from
 * its first character after upper-casing.
 */
using System;
using System.Data.SQLite;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    /// <summary>
    /// Returns the ML3Track collation section number for the specified string.
    /// </summary>
    [SQLiteFunction(Name = "ML3Section", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class ML3Section : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // NULL and the empty string both give section 0.
            if (args[0] is DBNull)
            {
                return 0;
            }
            string str = (string)args[0];
            if (str.Length == 0)
            {
                return 0;
            }
            str = str.ToUpperInvariant();

            // Subtracting '@', which is one below 'A', numbers A to Z as 1 to 26: "beatles"
            // becomes 'B', 66 - 64 = 2. Characters below 'A' keep their own code, so "7up" gives
            // 55.
            int result = (int)str[0];
            if (result >= (int)'A')
            {
                result -= (int)'@';
            }
            return result;
        }
    }
}
