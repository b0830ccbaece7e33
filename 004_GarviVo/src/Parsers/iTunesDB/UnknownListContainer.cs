/*
 * Keeps a list section that is not parsed as raw bytes, so it can be written back unchanged.
 */
using System.IO;

namespace GarviVo.Parsers.iTunesDB
{
    internal class UnknownListContainer : BaseDatabaseElement
    {
        #region Fields (2)

        private ListContainerHeader _header;
        private byte[] _unk1; 

        #endregion Fields 

        #region Constructors (1) 

        public UnknownListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }

        #endregion Constructors 

        #region Methods (4)

        // Public Methods (2) 

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            // The body length is the section size minus the header size. For example, a section of
            // 100 bytes with a 20-byte header gives 80 bytes to read.
            int size = _header.SectionSize - _header.HeaderSize;
            _unk1 = reader.ReadBytes(size);
        }

        internal override void Write(BinaryWriter writer)
        {
            // Only the raw body bytes are written here, in the same order they were read.
            writer.Write(_unk1);
        }

        // Internal Methods (2) 

        internal override int GetSectionSize()
        {
            return _header.SectionSize;
        } 

        #endregion Methods 
    }
}
