/*
 * Holds an MHOD section body as opaque bytes, so it can be written back unchanged after the base
 * header and counted in the section size.
 */
using System.IO;

namespace GarviVo.Parsers.iTunesDB
{
    internal class UnknownMHOD : BaseMHODElement
    {
        private byte[] _byteData;

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            _byteData = reader.ReadBytes(_sectionSize - _headerSize);
        }

        internal override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_byteData);
        }

        internal override int GetSectionSize()
        {
            // Read must run first, because _byteData stays null until then.
            int size = _headerSize + _byteData.Length;

            return size;
        }

    }
}
