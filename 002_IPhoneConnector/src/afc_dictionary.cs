/*
 * Bundles private counts of buckets, mutations and deletes with raw pointers to keys and values.
 */
using System;

namespace IPhoneConnector
{
    public struct afc_dictionary
    {
        string _base;
        uint _count;
        uint _bucketsNum;
        uint _bucketsUsed;
        uint _bucketsCap;
        uint _mutations;
        uint _deletes;
        string _context;
        string _xflags;
        string _marker;
        IntPtr _keys;
        IntPtr _values;
    }
}
