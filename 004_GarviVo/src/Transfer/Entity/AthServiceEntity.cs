/*
 * Holds the values used by a transfer service session: the iTunes version, the library id, the
 * computer name, a thread value and three native pointers.
 */
using System;

namespace GarviVo.Transfer.Entity
{
    public class AthServiceEntity
    {
        internal string iTunesVer { get; set; }
        internal string iTunesLibID { get; set; }
        internal string ComputerName { get; set; }
        internal int ThreadValue { get; set; }
        internal IntPtr CFBoolean { get; set; }
        internal IntPtr kCFTypeDictionaryKeyCallBacks { get; set; }
        internal IntPtr kCFTypeDictionaryValueCallBacks { get; set; }
    }
}
