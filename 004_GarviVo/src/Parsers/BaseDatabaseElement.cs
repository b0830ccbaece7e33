/*
 * Base pieces of the binary device databases (iTunesDB/iTunesCDB, ArtworkDB): an element reads
 * itself from a reader and writes itself back; a list container header ("mhsd") holds one child
 * list; an MHOD element is a data object whose common header is read by the caller. Headers are
 * kept as the raw bytes read, and fields are read from and written to them at their offsets, so a
 * record that nothing changed is written back byte for byte.
 */
using System;
using System.IO;
using System.Text;

namespace GarviVo.Parsers
{
    public abstract class BaseDatabaseElement
    {
        protected IPod _iPod;

        internal virtual void Read(IPod iPod, BinaryReader reader)
        {
            _iPod = iPod;
        }

        internal abstract void Write(BinaryWriter writer);

        internal abstract int GetSectionSize();
    }

    /// <summary>
    /// The "mhsd" data-set header; its child list is chosen by the owner from the data-set type.
    /// </summary>
    public class ListContainerHeader : BaseDatabaseElement
    {
        private byte[] _head;
        private readonly Func<ListContainerHeader, BaseDatabaseElement> _childFor;

        internal ListContainerHeader(Func<ListContainerHeader, BaseDatabaseElement> childFor)
        {
            _childFor = childFor;
        }

        public int HeaderSize { get { return _head.Length; } }

        public int SectionSize { get; private set; }

        public int Type { get { return DbBytes.Get16(_head, 12); } }

        internal BaseDatabaseElement Child { get; private set; }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            long start = reader.BaseStream.Position;
            _head = DbBytes.ReadHeader(reader, "mhsd");
            SectionSize = DbBytes.Get32(_head, 8);
            Child = _childFor(this);
            Child.Read(iPod, reader);
            reader.BaseStream.Position = start + SectionSize;
        }

        internal override void Write(BinaryWriter writer)
        {
            DbBytes.Set32(_head, 8, GetSectionSize());
            writer.Write(_head);
            Child.Write(writer);
        }

        internal override int GetSectionSize()
        {
            return Child.GetSectionSize();
        }
    }

    /// <summary>
    /// A data object ("mhod"): the factory reads the common header and sets the sizes; Read reads
    /// the body.
    /// </summary>
    public abstract class BaseMHODElement
    {
        internal int _headerSize;
        internal int _sectionSize;
        internal byte[] _head;

        internal int Type { get { return DbBytes.Get32(_head, 12); } }

        internal abstract void Read(IPod iPod, BinaryReader reader);

        internal virtual void Write(BinaryWriter writer)
        {
            _sectionSize = GetSectionSize();
            DbBytes.Set32(_head, 8, _sectionSize);
            writer.Write(_head);
        }

        internal abstract int GetSectionSize();
    }

    /// <summary>
    /// Little-endian field access on raw record headers.
    /// </summary>
    internal static class DbBytes
    {
        internal static byte[] ReadHeader(BinaryReader reader, string id)
        {
            byte[] start = reader.ReadBytes(8);
            if (start.Length < 8 || Encoding.ASCII.GetString(start, 0, 4) != id)
                throw new InvalidDataException("Expected a " + id + " record at " + (reader.BaseStream.Position - start.Length));
            int size = BitConverter.ToInt32(start, 4);
            if (size < 12 || size > 0x100000)
                throw new InvalidDataException("Bad " + id + " header size " + size);
            byte[] head = new byte[size];
            Array.Copy(start, head, 8);
            if (reader.Read(head, 8, size - 8) != size - 8)
                throw new EndOfStreamException(id);
            return head;
        }

        internal static byte[] NewHeader(string id, int size)
        {
            byte[] head = new byte[size];
            Encoding.ASCII.GetBytes(id).CopyTo(head, 0);
            Set32(head, 4, size);
            return head;
        }

        internal static int Get8(byte[] h, int o) { return o < h.Length ? h[o] : 0; }
        internal static int Get16(byte[] h, int o) { return o + 2 <= h.Length ? BitConverter.ToUInt16(h, o) : 0; }
        internal static int Get32(byte[] h, int o) { return o + 4 <= h.Length ? BitConverter.ToInt32(h, o) : 0; }
        internal static long Get64(byte[] h, int o) { return o + 8 <= h.Length ? BitConverter.ToInt64(h, o) : 0; }
        internal static void Set8(byte[] h, int o, int v) { if (o < h.Length) h[o] = (byte)v; }
        internal static void Set16(byte[] h, int o, int v) { Put(h, o, BitConverter.GetBytes((ushort)v)); }
        internal static void Set32(byte[] h, int o, int v) { Put(h, o, BitConverter.GetBytes(v)); }
        internal static void Set64(byte[] h, int o, long v) { Put(h, o, BitConverter.GetBytes(v)); }

        private static void Put(byte[] h, int o, byte[] v)
        {
            if (o + v.Length <= h.Length) v.CopyTo(h, o);
        }
    }
}
