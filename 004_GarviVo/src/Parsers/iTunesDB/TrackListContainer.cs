/*
 * Wraps the track-list section inside an iTunesDB list container, with the parent header supplied
 * at construction. Read lets the base consume its part, then reads a new TrackList from the same
 * reader. The TrackList must therefore follow directly in the stream. Until Read runs, the child
 * is null, so Write, GetSectionSize and GetTrackList depend on Read having been called.
 */
using System.Linq;
using System.IO;

namespace GarviVo.Parsers.iTunesDB
{
    class TrackListContainer : BaseDatabaseElement
    {
        /// <summary>
        /// Creates a new TrackListContainer, with the specified header as a parent.
        /// </summary>
        /// <param name="parent">The parent ListContainerHeader of this object.</param>
        public TrackListContainer(ListContainerHeader parent)
        {
            this._header = parent;
        }
        /// <summary>
        /// Reads all relevant information for this section from the given byte reader.
        /// </summary>
        /// <param name="iPod">The IPod object to which the iTunesDB that contains this section belongs.</param>
        /// <param name="reader">The reader used to read the information.</param>
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            this._childSection = new TrackList();
            this._childSection.Read(iPod, reader);
        }
        /// <summary>
        /// Writes all relevant information for this section to the given byte writer.
        /// </summary>
        internal override void Write(BinaryWriter writer)
        {
            // Only the child section is written; this class writes no bytes of its own header.
            this._childSection.Write(writer);
        }
        /// <summary>
        /// Returns the size of this section.
        /// </summary>
        internal override int GetSectionSize()
        {
            // The size counts the parent header's size plus the child's, although Write emits only
            // the child.
            return this._header.HeaderSize + this._childSection.GetSectionSize(); 
        }
        internal TrackList GetTrackList()
        {
            return this._childSection;
        }
        private ListContainerHeader _header;
        private TrackList _childSection;
    }
}
