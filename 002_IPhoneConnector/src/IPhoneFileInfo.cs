namespace IPhoneConnector
{
    /// <summary>One item of the device's file system, as AFC reports it.</summary>
    public class IPhoneFileInfo
    {
        public string Name { get; set; }
        /// <summary>Full device path of the item.</summary>
        public string Path { get; set; }
        public long Size { get; set; }
        public FileType Type { get; set; }
        /// <summary>Modification time in nanoseconds since 1970 (AFC st_mtime); 0 when unknown.</summary>
        public long LastEdited { get; set; }
    }
}
