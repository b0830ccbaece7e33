using System.IO;

namespace GarviVo.Parsers.Artwork
{
    // This exists only to ensure we preserve data in any unknown data areas ... should never be needed under ideal circomstances, though safety first
    class UnknownListContainer : BaseDatabaseElement
    {
        private ListContainerHeader _header;
        private byte[] _unk1;

        public UnknownListContainer(ListContainerHeader parent)
        {
            this._header = parent;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            int size = this._header.SectionSize - this._header.HeaderSize;
            this._unk1 = reader.ReadBytes(size);
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(this._unk1);
        }

        internal override int GetSectionSize()
        {
            return this._header.SectionSize;
        }
    }
}
