/*
 * A string data object of a track or playlist: a 16-byte string header (position, byte length,
 * encoding: 2 for UTF-8, otherwise UTF-16LE, unknown) and the string bytes. The bytes read are kept
 * until Data is set, so an untouched string is written back as read. MHODFactory reads the common
 * header and picks this class or UnknownMHOD.
 */
using System.IO;
using System.Text;

namespace GarviVo.Parsers.iTunesDB
{
    internal class UnicodeMHOD : StringMHOD
    {
        private byte[] _stringHead;
        private byte[] _bytes;
        private byte[] _tail = new byte[0];
        private string _data;

        internal static UnicodeMHOD Create(int type, string value)
        {
            UnicodeMHOD mhod = new UnicodeMHOD();
            mhod._head = DbBytes.NewHeader("mhod", 24);
            DbBytes.Set32(mhod._head, 12, type);
            mhod._headerSize = 24;
            mhod._stringHead = new byte[16];
            DbBytes.Set32(mhod._stringHead, 0, 1);
            DbBytes.Set32(mhod._stringHead, 8, 1);
            mhod.Data = value;
            return mhod;
        }

        public override string Data
        {
            get
            {
                if (_data == null)
                    _data = Encoding().GetString(_bytes);
                return _data;
            }
            set
            {
                _data = value ?? string.Empty;
                _bytes = Encoding().GetBytes(_data);
                DbBytes.Set32(_stringHead, 4, _bytes.Length);
            }
        }

        private Encoding Encoding()
        {
            return DbBytes.Get32(_stringHead, 8) == 2 ? System.Text.Encoding.UTF8 : System.Text.Encoding.Unicode;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            _stringHead = reader.ReadBytes(16);
            int length = DbBytes.Get32(_stringHead, 4);
            _bytes = reader.ReadBytes(length);
            int rest = _sectionSize - _headerSize - 16 - length;
            if (rest > 0)
                _tail = reader.ReadBytes(rest);
        }

        internal override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_stringHead);
            writer.Write(_bytes);
            writer.Write(_tail);
        }

        internal override int GetSectionSize()
        {
            return _head.Length + 16 + _bytes.Length + _tail.Length;
        }
    }

    internal static class MHODFactory
    {
        /// <summary>
        /// Reads one data object: string types get a UnicodeMHOD, everything else (URLs, chapter
        /// data, smart-playlist rules, playlist positions) is kept as raw bytes.
        /// </summary>
        internal static BaseMHODElement Read(IPod iPod, BinaryReader reader)
        {
            byte[] head = DbBytes.ReadHeader(reader, "mhod");
            int total = DbBytes.Get32(head, 8);
            int type = DbBytes.Get32(head, 12);
            long end = reader.BaseStream.Position + total - head.Length;
            bool isString = (type >= 1 && type <= 14) || (type >= 18 && type <= 31) || (type >= 200 && type <= 204);
            BaseMHODElement mhod;
            if (isString && total - head.Length >= 16)
                mhod = new UnicodeMHOD();
            else
                mhod = new UnknownMHOD();
            mhod._head = head;
            mhod._headerSize = head.Length;
            mhod._sectionSize = total;
            mhod.Read(iPod, reader);
            reader.BaseStream.Position = end;
            return mhod;
        }
    }
}
