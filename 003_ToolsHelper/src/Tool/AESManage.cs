/*
 * AES (CBC, PKCS7) encryption of a text under the helper's key and IV, given as Base64 or as a hex
 * string. The affiliate check compares the channel file's data with it. Key and IV are
 * placeholders here, like CustomDESEncode's key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ToolsHelper.Tool;

namespace ToolsHelper
{
    public static class AESManage
    {
        private static string key = "AES_KEY_PLACEHOLDER";
        private static string iv = "AES_IV_PLACEHOLDER";

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="enterData">明文</param>
        /// <param name="isBase64">true 返回Base64，false 返回十六进制</param>
        public static string AESEncrypt(string enterData, bool isBase64)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = FitBytes(key, 32);
                aes.IV = FitBytes(iv, 16);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                byte[] plain = Encoding.UTF8.GetBytes(enterData);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return isBase64 ? Convert.ToBase64String(cipher) : CustomDESEncode.ByteToHexString(cipher);
            }
        }

        /// <summary>The UTF-8 bytes of the text, cut or padded with zeros to the length AES needs.</summary>
        private static byte[] FitBytes(string text, int length)
        {
            byte[] result = new byte[length];
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }
    }
}
