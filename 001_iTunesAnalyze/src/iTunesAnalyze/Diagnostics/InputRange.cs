/*
 * Describes one span of parsed input for diagnostics. It records where the span starts, how long
 * it is and what kind of item it holds. It can also carry a key, an extra object, a text
 * description and raw bytes. Only Origin is set by the constructor: Length starts at 0, Type and
 * More at null, and Key and Details as empty strings. ToString turns a range into one line for
 * logs.
 */
using System;
using System.Text;

namespace iTunesAnalyze.Diagnostics
{
    public class InputRange
    {
        private long _origin;
        private int _length;
        private string _type;
        /// <summary>
        /// Starts empty so Key returns "" rather than null until a caller assigns it.
        /// </summary>
        private string _key="";
        private object _more;

        private string _details="";
        private byte[] _detailsdata;

        public InputRange(long origin)
        {
            Origin = origin;
        }

        /**
         * Origin offset in the input data.
         */
        public long Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        /**
         * Size of this range.
         */
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /**
         * Type of this range.
         * eg. "assoc", "string", "nop".
         */
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /**
         * Name or key string associated with this range.
         * If no key is set, an empty string is returned.
         * @return key string or empty ("") string.
         */
        public string Key
        {
            get 
            {
                return _key;
            }
            set { _key = value; }

        }

        /**
         * More information about this range 
         */
        public object More
        {
            get { return _more; }
            set { _more = value; }
        }

        /**
         * Description about the value of this range.
         * If no description is set, an empty string is returned.
         * @return value description or empty ("") string.
         */
        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        public byte[] DetailsData
        {
            get { return _detailsdata; }
            set { _detailsdata = value; }
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            // Origin is padded to eight digits and followed by a full-width colon: Origin 1234,
            // Type "string" and Length 12 give 00001234：string(12). A null Type prints as nothing.
            buf.Append(string.Format("{0:D8}：{1}({2:D})", Origin, Type, Length));
            if (More != null)
            {
                buf.Append(" ");
                // More is appended through its own ToString.
                buf.Append(More);
            }
            // Details starts as "", so a range with no description still ends in a pair of quotes,
            // as in 00001234：string(12) "", unless Details was set to null.
            if (Details != null)
            {
                buf.Append(" \"");
                buf.Append(Details);
                buf.Append("\"");
            }
            return buf.ToString();
        }


    }
}
