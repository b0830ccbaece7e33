/*
 * Turns Base64 text into bytes using the standard alphabet, which ends with '+' and '/'.
 * Whitespace is stripped first, and the remaining length must be a multiple of four. Each group of
 * four characters then becomes one to three bytes, depending on where '=' padding appears. Any
 * character outside the alphabet throws, and so does '=' in the first two places of a group.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace iTunesAnalyze.Util
{
    public class Base64Decode
    {
        public static string CHARS =
             "ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
             "abcdefghijklmnopqrstuvwxyz" +
             "0123456789+/";
        public static char PAD = '=';

        /// <summary>
        /// The 6-bit value is the character's position in CHARS, so 'A' gives 0 and '/' gives 63.
        /// </summary>
        private static int val(char c)
        {
            int i = CHARS.IndexOf(c);
            if (i < 0)
            {
                throw new Exception("Bad Base64 character: " + c);
            }
            return i;
        }

        /**
         * Base64-decode a string into an array of bytes.
         * Paddings are ignored.
         * 
         * @param s base64 string
         * @return an array of decoded bytes.
         * @throws Exception 
         */
        public static byte[] decode(string s)
        {
            // A null input makes Regex.Replace throw ArgumentNullException.
            s = Regex.Replace(s, "\\s+", "");
            char[] cs = s.ToCharArray();
            // After stripping, 8 characters pass this check, while 7 throw an Exception with no
            // message.
            if (cs.Length % 4 != 0)
            {
                throw new Exception();
            }
            // For 8 characters the size is (24 + 3) / 4 = 6 bytes, the most that two full groups
            // can produce.
            MemoryStream mem = new MemoryStream((cs.Length * 3 + 3) / 4);
            byte[] byteArray = new byte[(cs.Length * 3 + 3) / 4];
            for (int i = 0; i < cs.Length; i += 4)
            {
                // A pad in the third place yields one byte from the first two values: with x1 = 19
                // and x2 = 22, (19 << 2) | ((22 >> 4) & 3) = 76 | 1 = 77.
                if (cs[i + 2] == PAD)
                {
                    int x1 = val(cs[i]);
                    int x2 = val(cs[i + 1]);
                    byte c = (byte)((x1 << 2) | ((x2 >> 4) & 0x3));
                    mem.WriteByte(c);
                }
                else if (cs[i + 3] == PAD)
                {
                    int x1 = val(cs[i]);
                    int x2 = val(cs[i + 1]);
                    int x3 = val(cs[i + 2]);
                    byte c = (byte)((x1 << 2) | ((x2 >> 4) & 0x3));
                    // The low four bits of x2 join the high four bits of x3: with x2 = 22 and x3 =
                    // 4, ((22 << 4) & 0xf0) | (4 >> 2) = 96 | 1 = 97.
                    byte c1 = (byte)((((x2 << 4) & 0xf0)) | ((x3 >> 2) & 0xf));
                    mem.WriteByte(c);
                    mem.WriteByte(c1);
                }
                else
                {
                    int x1 = val(cs[i]);
                    int x2 = val(cs[i + 1]);
                    int x3 = val(cs[i + 2]);
                    int x4 = val(cs[i + 3]);

                    byte c = (byte)((x1 << 2) | ((x2 >> 4) & 0x3));
                    byte c1 = (byte)(((x2 << 4) & 0xf0) | ((x3 >> 2) & 0xf));
                    // The last byte takes x3's low two bits above all six bits of x4.
                    byte c2 = (byte)(((x3 << 6) & 0xc0) | x4);

                    mem.WriteByte(c);
                    mem.WriteByte(c1);
                    mem.WriteByte(c2);

                }
            }
            // Rewinds so the written bytes are read back into byteArray from the start.
            mem.Seek(0, SeekOrigin.Begin);
            mem.Read(byteArray, 0, byteArray.Length);
            Array.Resize(ref byteArray, (int)mem.Length);
            return byteArray;
        }
    }
}
