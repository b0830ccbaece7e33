/*
 * Error types for reading the library file. ItlException carries a message and an optional cause.
 * UnknownHohmException describes an unrecognised record type and builds its message on demand from
 * the type number and a dump of the record's bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace iTunesAnalyze.LibraryAnalyze
{
    public class ItlException : Exception
    {
        public ItlException(String message, Exception cause)
            : base(message, cause)
        {
        }

        public ItlException(String message)
            : base(message)
        {
        }
    }


    public class UnknownHohmException : ItlException
    {
        /// <summary>
        /// Passes a null message to the base class because the text comes from the Message override
        /// instead; contents must not be null when Message is read.
        /// </summary>
        public UnknownHohmException(int hohmType, byte[] contents)
            : base(null)
        {
            // Set the HOHM type.
            this.hohmType = hohmType;
            this.contents = contents;
        }

        public override String Message
        {
            get
            {
                // Build an unknown HOHM error message.
                StringBuilder buffer = new StringBuilder();
                // Writes the HOHM type, also as hex.
                buffer.Append("Unknown type：");
                // The type is written in decimal and then in hexadecimal with no separator, so
                // type 26 reads as 261A.
                buffer.Append(hohmType);
                buffer.Append(string.Format("{0:X}", hohmType));
                // The hex dump covers at most the first 64 bytes, each as two uppercase digits,
                // and ends with " ..." when more bytes follow.
                int length = Math.Min(contents.Length, 64);

                // Writes a hexadecimal dump of the contents.
                buffer.Append('\n');
                buffer.Append("Hex:");
                for (int offset = 0; offset < length; offset++)
                {
                    buffer.Append(' ');
                    buffer.Append(string.Format("{0:X2}", contents[offset] & 0xFF));
                }
                if (length < contents.Length)
                {
                    buffer.Append(" ...");
                }

                // The text dump allows up to 96 bytes; printable ASCII from 32 to 126 is shown as
                // is and every other byte as a dot.
                length = Math.Min(contents.Length, 96);
                // Writes an ASCII dump of the contents.
                buffer.Append('\n');
                buffer.Append("ASCII：");
                for (int offset = 0; offset < length; offset++)
                {
                    int sChar = contents[offset] & 0xFF;
                    if (sChar >= 32 && sChar <= 126)
                    {
                        buffer.Append((char)sChar);
                    }
                    else
                    {
                        buffer.Append('.');
                    }
                }
                if (length < contents.Length)
                {
                    buffer.Append(" ...");
                }
                return buffer.ToString();
            }
        }

        private int hohmType;
        private byte[] contents;
    }
}
