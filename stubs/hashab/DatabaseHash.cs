/*
 * Stand-in for Apple's HashAB signature, which the models that need it (iPhone 4 and later, iPads,
 * iPod touch 4/5 above iOS 4.0, nano 6/7) check on their media database (here: the
 * Locations.itdb.cbk that SqliteTables_4 writes). It is NOT Apple's signature and a real device
 * rejects a database signed with it: Apple's algorithm and keys cannot be had. It computes a
 * signature of the real one's length (57 bytes) from its inputs, the database's final SHA-1 and
 * the device's UDID, by chained SHA-1, so that these models save here like the others.
 * Linked into 004_GarviVo by its csproj.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarviVo.Parsers.iTunesDB
{
    /// <summary>
    /// The database checksums the device checks.
    /// </summary>
    public static class DatabaseHash
    {
        public static class HashAB
        {
            private const int SignatureLength = 57;

            public static byte[] CalcuateHash(byte[] finalSha1Hash, string serialNumberForHashing)
            {
                byte[] seed = finalSha1Hash.Concat(Encoding.ASCII.GetBytes(serialNumberForHashing ?? string.Empty)).ToArray();
                byte[] signature = new byte[SignatureLength];
                using (SHA1 sha1 = SHA1.Create())
                {
                    byte[] block = new byte[0];
                    for (int offset = 0; offset < SignatureLength; offset += block.Length)
                    {
                        block = sha1.ComputeHash(block.Concat(seed).ToArray());
                        Array.Copy(block, 0, signature, offset, Math.Min(block.Length, SignatureLength - offset));
                    }
                }
                return signature;
            }
        }
    }
}
