/*
 * Holds a device model plus its file system's total bytes, free bytes and block size.
 */
namespace IPhoneConnector
{
    public struct AFCDeviceInfo
    {
        public string Model;
        public long FileSystemTotalBytes;
        public long FileSystemFreeBytes;
        public int FileSystemBlockSize;
    }
}
