/*
 * Stores an album list section as an opaque block of bytes and writes it back unchanged.
 */
using System.IO;

namespace GarviVo.Parsers.iTunesDB
{
    internal class AlbumListContainer :BaseDatabaseElement
    {
        #region Fields (2) 

        private ListContainerHeader _header;

        private byte[] _unk1; 

        #endregion Fields 

        #region Constructors (1) 

        public AlbumListContainer(ListContainerHeader parent)
        {
            _header = parent;
        }
        #endregion Constructors 

        #region Methods (4) 

        // Public Methods (2) 
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            // Everything after the header is read as one block. For example, SectionSize 64 with
            // HeaderSize 16 reads 48 bytes.
            int size = _header.SectionSize - _header.HeaderSize;
            _unk1 = reader.ReadBytes(size);
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write(_unk1);
        }

        // Internal Methods (2) 

        internal override int GetSectionSize()
        {
            // The size is taken from the header, not from the length of the stored array.
            return _header.SectionSize;
        }
        #endregion Methods 
    }
}
