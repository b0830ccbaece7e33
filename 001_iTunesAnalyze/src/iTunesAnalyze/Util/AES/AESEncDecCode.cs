/*
 * Encrypts and decrypts a whole byte array in one TransformFinalBlock call with Rijndael in ECB
 * mode, keyed by the UTF-8 bytes of the key string, which must come to 16, 24 or 32 bytes or
 * setting Key throws.
 */
using System.Text;

namespace iTunesAnalyze.Util.AES
{
    public class AESEncDecCode
    {
        public static byte[] Encrypt(string key, byte[] toEncrypt)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            System.Security.Cryptography.RijndaelManaged rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            System.Security.Cryptography.ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);

            return resultArray;
        }

        /// <summary>
        /// Uses no padding, so input must be whole 16-byte blocks, and output of Encrypt comes back
        /// with its PKCS7 bytes: 5 bytes encrypted return as 16, the last 11 each 0x0B.
        /// </summary>
        public static byte[] Decrypt(string key, byte[] toDecrypt)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);
            System.Security.Cryptography.RijndaelManaged rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.None;

            System.Security.Cryptography.ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);

            return resultArray;
        }
    }
}
