/*
 * Reads a podcast record from the library's binary stream. After a fixed header it expects a url
 * block and then a link block, skips any blocks until an aurl block, and returns the three
 * strings. Every block starts with a 4-byte length that counts its own 8-byte length-and-tag
 * header, and 12 more bytes come before the text, so a length of 50 leaves 30 bytes of text. Reads
 * are checked against the end of the stream and throw ItlException when data runs short.
 */
using System;
using System.Text;
using System.IO;

namespace iTunesAnalyze.LibraryAnalyze
{
    public class HohmPodcast
    {
        private string _url = "";
        private string _link = "";
        private string _aurl = "";
        public HohmPodcast(string url, string link, string aurl)
        {
            _url = url;
            _link = link;
            _aurl = aurl;
        }
        /// <summary>
        /// Returns the contents as a String
        /// </summary>
        /// <returns>the contents of the buffer as a String</returns>
        public static string ToString(byte[] data)
        {
            // Decodes with the system's ANSI code page, so non-ASCII text depends on the machine's
            // regional settings.
            string r = Encoding.Default.GetString(data);


            return r;
        }

        /// <summary>
        /// The reader must be positioned at the start of the record, and length is the record's
        /// size; null is returned when that size is 92 bytes or less. isMustReverse chooses the
        /// byte order for the first two length fields, while later lengths always use
        /// Util.GetInt32's big-endian read.
        /// </summary>
        public static HohmPodcast parse(BinaryReader reader, int length, bool isMustReverse)
        {
            reader.BaseStream.Seek(92, SeekOrigin.Current);
            length -= 92;
            if (length <= 0)
                return null;

            int lenUrl = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            string hohm = Util.toString(Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse));
            lenUrl -= 8;
            Util.assertEquals("url ", hohm);
            reader.BaseStream.Seek(12, SeekOrigin.Current);
            lenUrl -= 12;
            byte[] temp = ReadBlock(reader, lenUrl);
            string hohmUrl = HohmPodcast.ToString(temp);
            reader.BaseStream.Seek(60, SeekOrigin.Current);
            lenUrl = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            // This tag is read as characters through the reader's encoding rather than as a 4-byte
            // integer.
            hohm = new string(reader.ReadChars(4));
            lenUrl -= 8;
            Util.assertEquals("link", hohm);
            reader.BaseStream.Seek(12, SeekOrigin.Current);
            lenUrl -= 12;
            temp = ReadBlock(reader, lenUrl);
            string hohmLink = HohmPodcast.ToString(temp);

            lenUrl = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            hohm = Util.toString(Util.GetInt32(reader));
            lenUrl -= 8;
            // Blocks between link and aurl are consumed without being kept, and pech blocks are
            // passed to dump.
            while (!"aurl".Equals(hohm))
            {
                if (hohm.Equals("pech"))
                {
                    HohmPodcast.dump(reader, lenUrl);
                }
                else
                {
                    temp = ReadBlock(reader, lenUrl);
                }
                EnsureRemaining(reader, 8);
                lenUrl = Util.GetInt32(reader);
                hohm = Util.toString(Util.GetInt32(reader));
                lenUrl -= 8;
            }
            Util.assertEquals("aurl", hohm);
            reader.BaseStream.Seek(12, SeekOrigin.Current);
            lenUrl -= 12;
            temp = ReadBlock(reader, lenUrl);
            string hohmAurl = HohmPodcast.ToString(temp);

            return new HohmPodcast(hohmUrl, hohmLink, hohmAurl);

        }

        private static void EnsureRemaining(BinaryReader reader, long count)
        {
            if (reader.BaseStream.Length - reader.BaseStream.Position < count)
            {
                throw new ItlException("Unexpected end of data.");
            }
        }

        /// <summary>
        /// Rejects negative lengths, which arise when a length field is smaller than the headers it
        /// counts.
        /// </summary>
        private static byte[] ReadBlock(BinaryReader reader, int count)
        {
            if (count < 0)
            {
                throw new ItlException("Invalid block length: " + count);
            }
            EnsureRemaining(reader, count);
            return reader.ReadBytes(count);
        }

        /// <summary>
        /// Skips 12 bytes and a tag, then walks the nested blocks while length stays positive,
        /// subtracting each skipped block's size, header included, from it; a strt block uses up
        /// its 8-byte header, and a pech block is dumped with the rest of length, which ends the
        /// walk.
        /// </summary>
        public static void dump(BinaryReader reader, int length)
        {
            reader.BaseStream.Seek(12, SeekOrigin.Current);
            string hohm = Util.toString(Util.GetInt32(reader));
            length -= 16;
            while (length > 0)
            {
                EnsureRemaining(reader, 8);
                int lenUrl = Util.GetInt32(reader);
                hohm = Util.toString(Util.GetInt32(reader));
                if (!hohm.Equals("strt"))
                {
                    if (hohm.Equals("pech"))
                    {
                        ParseLibrary.HexDumpBytes(reader, length - 8);
                        length = 0;
                    }
                    else
                    {

                        lenUrl -= 8;
                        ReadBlock(reader, lenUrl);
                        length -= lenUrl + 8;
                    }
                }
                else
                {
                    length -= 8;
                }
            }
        }
    }
}
