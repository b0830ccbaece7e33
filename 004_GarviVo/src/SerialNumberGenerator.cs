/*
 * Computes and checks salted SHA-1 hashes stored as one Base64 string. ComputeHash hashes the
 * UTF-8 bytes of the text with the salt appended, then appends the same salt after the 20-byte
 * digest and encodes the result. VerifyHash reverses that layout: it treats every byte after the
 * first 20 as the salt, hashes the text again with it, and compares the two Base64 strings.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace GarviVo
{
    internal class SerialNumberGenerator
    {


        internal static string ComputeHash(string plainText, byte[] saltBytes)
        {
            // A null salt means a new one is made. Random.Next excludes its upper bound, so the
            // salt is 4 to 7 bytes, all filled with nonzero random bytes.
            if (saltBytes == null)
            {
                int minSaltSize = 4;

                int maxSaltSize = 8;
                Random random = new Random();
                int salt_size = random.Next(minSaltSize, maxSaltSize);

                saltBytes = new Byte[salt_size];

                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

                rng.GetNonZeroBytes(saltBytes);
            }

            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            byte[] plainTextWithSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];

            for (int i = 0; i < plainTextBytes.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainTextBytes[i];
            }
            for (int i = 0; i < saltBytes.Length; i++)
            {
                plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];
            }


            HashAlgorithm hash = new SHA1Managed();

            byte[] hashBytes = hash.ComputeHash(plainTextWithSaltBytes);
            // Output layout is digest then salt. With a 5-byte salt that is 25 bytes, which
            // encodes to a 36-character string.
            byte[] hashWithSaltBytes = new byte[hashBytes.Length + saltBytes.Length];
            for (int i = 0; i < hashBytes.Length; i++)
            {
                hashWithSaltBytes[i] = hashBytes[i];
            }
            for (int i = 0; i < saltBytes.Length; i++)
            {
                hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];
            }

            string hashValue = Convert.ToBase64String(hashWithSaltBytes);


            return hashValue;
        }

        internal static bool VerifyHash(string plainText, string hashValue)
        {
            // Empty input is rejected here. An invalid Base64 string is caught below and also
            // returns false.
            if (plainText == "" || hashValue == "")
            {
                return false;
            }

            byte[] hashWithSaltBytes = null;
            try
            {
                hashWithSaltBytes = Convert.FromBase64String(hashValue);
            }
            catch (Exception)
            {

                return false;
            }

            int hashSizeInBits = 160;
            int hashSizeInBytes = hashSizeInBits / 8;

            // If the decoded value is exactly 20 bytes, the salt is an empty array rather than
            // null. ComputeHash then hashes the plain text alone instead of making a new salt.
            if (hashWithSaltBytes.Length < hashSizeInBytes)
            {
                return false;
            }

            byte[] saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];

            for (int i = 0; i < saltBytes.Length; i++)
            {
                saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];
            }

            string expectedHashString = ComputeHash(plainText, saltBytes);

            return (hashValue == expectedHashString);
        }
    }
}
