/*
 * Encrypts and decrypts strings with DES in CBC mode, with the ciphertext passed around as Base64
 * text, and converts byte arrays to hex text. Both cipher methods read the shared static key and
 * take its first 8 characters as UTF-8 bytes, using those same bytes as the IV. So text encrypted
 * under one Key value decrypts only after the same Key is set again. Errors during the cipher work
 * are swallowed and show up as an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ToolsHelper.Tool
{
    public static class CustomDESEncode
    {
        private static string key = "KEY_PLACEHOLDER";

        /// <summary>
        /// 密钥，Length至少为8
        /// </summary>
        public static string Key
        {
            get { return key; }
            // Values shorter than 8 characters are replaced by a built-in default instead of being
            // rejected; a null value throws on the Length check.
            set
            {
                if (value.Length >= 8)
                {
                    key = value;
                }
                else
                {
                    key = "DEFAULT_KEY_PLACEHOLDER";
                }
            }
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="encryptString">明文</param>
        /// <returns>密文</returns>
        public static string DesEncrypt(string encryptString)
        {
            string retString = "";
            // Only the first 8 characters matter, so keys with the same prefix behave the same. If
            // those characters encode to other than 8 bytes, creating the encryptor throws inside
            // the try and the result is empty.
            byte[] _rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] _rgbIV = _rgbKey;
            // A null input throws here, before the try block.
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            dCSP.Mode = CipherMode.CBC;
            try
            {
                using (MemoryStream mStream = new MemoryStream())
                using (ICryptoTransform transform = dCSP.CreateEncryptor(_rgbKey, _rgbIV))
                using (CryptoStream cStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    // FlushFinalBlock writes the final padded block; reading mStream before this
                    // call would lose the last bytes.
                    cStream.FlushFinalBlock();
                    retString = Convert.ToBase64String(mStream.ToArray());
                }
            }
            catch
            { }
            finally
            {
                dCSP.Clear();
            }
            return retString;
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="decryptString">密文</param>
        /// <returns>明文</returns>
        public static string DesDecrypt(string decryptString)
        {
            string retString = "";
            byte[] _rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            byte[] _rgbIV = _rgbKey;
            byte[] inputByteArray;
            try
            {
                // Input that isn't valid Base64 returns an empty string at once.
                inputByteArray = Convert.FromBase64String(decryptString);
            }
            catch { return retString; }
            // Mode stays at the DES default, CBC, which matches DesEncrypt.
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            try
            {
                using (MemoryStream mStream = new MemoryStream())
                using (ICryptoTransform transform = dCSP.CreateDecryptor(_rgbKey, _rgbIV))
                using (CryptoStream cStream = new CryptoStream(mStream, transform, CryptoStreamMode.Write))
                {
                    cStream.Write(inputByteArray, 0, inputByteArray.Length);
                    // A wrong key or damaged ciphertext usually fails the padding check here; the
                    // exception is caught and an empty string is returned.
                    cStream.FlushFinalBlock();
                    retString = Encoding.UTF8.GetString(mStream.ToArray());
                }
            }
            catch
            { }
            finally
            {
                dCSP.Clear();
            }
            return retString;
        }
        /// <summary> 
        /// 将字节数组转换成十六进制字符串 
        /// </summary> 
        /// <param name="data">待处理的字节数组</param> 
        /// <returns>处理后的字符串</returns> 
        public static string ByteToHexString(byte[] data)
        {
            string hex = "";
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, with a leading zero if needed: 10
                // gives "0a" and 255 gives "ff", while an empty array gives "".
                string oneByte = Convert.ToString(data[i], 16);
                hex += (oneByte.Length == 1 ? "0" + oneByte : oneByte);
            }
            return hex;
        }
    }
}
