/*
 * Byte and text helpers for the binary library reader. They convert between integers and
 * four-character tags, read big-endian integers from a stream or an array, format bytes as hex and
 * build file-style URLs. Most readers reverse bytes so that big-endian file values come out right
 * on a little-endian host.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace iTunesAnalyze.LibraryAnalyze
{
    public class Util
    {
        /// <summary>
        /// The pattern is anchored, so isIdentifier accepts only strings made up entirely of
        /// letters and digits.
        /// </summary>
        static Regex ID_PATTERN = new Regex(@"\A[a-zA-Z0-9]+\z");
        public static void assertEquals(string expected, string actual)
        {
            if (!expected.Equals(actual))
            {
                throw new Exception("Expected: " + expected + " but was: " + actual);
            }
        }

        /// <summary>
        /// Turns a tag into four characters, most significant byte first. For example,
        /// fromString("url ") gives 0x75726C20, and this method maps that value back to "url ".
        /// </summary>
        public static String toString(int tag)
        {
            char[] sChars = new char[4];
            for (int index = 0; index < 4; index++)
            {
                sChars[index] = (char)((tag >> ((3 - index) * 8)) & 0xFF);
            }

            return new String(sChars);
        }

        /// <summary>
        /// The inverse of toString; throws unless the text has exactly four characters, each with a
        /// code of at most 255.
        /// </summary>
        public static int fromString(string source)
        {
            char[] sChars = source.ToCharArray();
            if (sChars.Length != 4)
            {
                throw new Exception();
            }

            int value = 0;
            for (int index = 0; index < 4; index++)
            {
                int sChar = sChars[index];
                if (sChar > 255)
                {
                    throw new Exception();
                }
                value |= (sChar << ((3 - index) * 8));
            }

            return value;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so an 8-byte id gives 16 characters.
        /// </summary>
        public static string pidToString(byte[] libraryPersistentId)
        {
            StringBuilder buffer = new StringBuilder(libraryPersistentId.Length * 2);

            foreach (byte b in libraryPersistentId)
            {
                buffer.Append(String.Format("{0:X2}", b & 0xFF));
            }

            return buffer.ToString();
        }

        public static string toUrl(string p)
        {
            try
            {
                // Prefixes the path with file://localhost/; for example, C:\Music\a.mp3 becomes
                // file://localhost/C:/Music/a.mp3.
                string temp = "file://localhost";
                temp = temp + '/' + p.Replace('\\', '/');
                return temp;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message.ToString());
            }
        }

        public static bool isIdentifier(string id)
        {
            return ID_PATTERN.IsMatch(id);
        }

        /// <summary>
        /// 将一个byte[]数组，转化为一个integer值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="startIndex"></param>
        /// <param name="isReverse"></param>
        /// <returns></returns>
        public static int ToInt32(byte[] value, int startIndex, bool isReverse)
        {
            // With isReverse, the four bytes at startIndex are read big-endian; otherwise they are
            // read in host order. Any failure, such as having fewer than four bytes, yields 0,
            // which cannot be told apart from a stored zero.
            int val = 0;

            if (isReverse)
            {
                try
                {
                    val = BitConverter.ToInt32(ReverseBytes(value, startIndex, 4), 0);
                }
                catch (Exception ex)
                {
                    val = 0;
                }
                
            }
            else
            {
                try
                {
                    return BitConverter.ToInt32(value, startIndex);
                }
                catch (Exception ex)
                {
                    val = 0;
                }
                
            }

            return val;
        }


        public static int ToShort(byte[] value, int startIndex, bool isReverse)
        {
            // The two-byte form has no catch, so a short array throws.
            if (isReverse)
            {
                return BitConverter.ToInt16(ReverseBytes(value, startIndex, 2), 0);
            }
            else
            {
                return BitConverter.ToInt16(value, startIndex);
            }
        }


        static byte[] ReverseBytes(byte[] inArray, int offset, int count)
        {
            // Copies count bytes starting at offset into a new array in reverse order and leaves
            // the input untouched.
            int highCtr = count;
            byte[] temp = new byte[count];

            for (int ctr = offset; ctr < offset + count; ++ctr)
            {
                temp[--highCtr] = inArray[ctr];
            }

            return temp;
        }

        /// <summary>
        /// 读取4字节数据，并且reverse 数据，返回结果int
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static unsafe int GetInt32(BinaryReader reader)
        {
            // Reverses the four bytes read and reinterprets them, so on a little-endian machine
            // the bytes 00 00 00 2A give 42; the stream advances by four bytes.
            int re = 0;
            byte[] raw = reader.ReadBytes(4);
            if (raw.Length < 4)
            {
                throw new EndOfStreamException();
            }
            fixed (byte* pb = raw.Reverse<byte>().ToArray<byte>())

            {
                re = *((int*)pb);
            }

            return re;
        }

        /// <summary>
        /// reverse 字节数组，返回结果int
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static unsafe int GetInt32(byte[] data) 
        {
            // Reverses the whole array before reading its first four bytes, so a longer array
            // yields its last four bytes read big-endian.
            int re = 0;
            fixed (byte* pb = data.Reverse<byte>().ToArray<byte>())
            {
                re = *((int*)pb);
            }
            return re;
        }

        public static unsafe int GetShort(BinaryReader reader)
        {
            // Reads two bytes big-endian and sign-extends the result to int, so FF FE gives -2.
            short re = 0;
            fixed (byte* pb = reader.ReadBytes(2).Reverse<byte>().ToArray<byte>())
            {
                re = *((short*)pb);
            }
            return re;
        }

        /// <summary>
        /// 返回倒置数组。
        /// </summary>
        /// <param name="num"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static byte[] GetBytes(int num, int len)
        {
            // Writes num big-endian and keeps its low len bytes, with len from 1 to 4; for
            // example, 0x01020304 with len 2 gives 03 04.
            byte[] data = new byte[len];
            Array.Copy(BitConverter.GetBytes(num).Reverse().ToArray(), 4 - len, data, 0, len);
            return data;
        }

        /// <summary>
        /// 将byte[]转换为字符串16进制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ByteToHexString(byte[] data)
        {
            // Writes lowercase hex with zero padding, so 0A FF gives 0aff, unlike the uppercase
            // output of pidToString.
            string returnString = "";
            for (int i = 0; i < data.Length; i++)
            {
                string temp = Convert.ToString(data[i], 16);
                returnString += temp.Length == 1? "0" + temp : temp;
            }

            return returnString;
        }
    }
}
