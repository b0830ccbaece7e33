/*
 * A track's file size in bytes. ReviseSize starts equal to it and may be set to the real size
 * found on the device, e.g. the total of a book stored as a folder.
 */
namespace GarviVo.DataTypes
{
    public class IPodTrackSize
    {
        private uint _byteCount;

        public IPodTrackSize(uint size)
        {
            _byteCount = size;
            ReviseSize = size;
        }

        public uint ByteCount
        {
            get { return _byteCount; }
        }

        public uint ReviseSize { get; set; }
    }
}
