namespace IPhoneConnector
{
    /// <summary>Defines the file open mode for the OpenFile method.</summary>
    public enum OpenMode
    {
        /// <summary>No file open.</summary>
        None = 0x00000000,

        /// <summary>Private read only file open.</summary>
        Read = 0x00000001,

        /// <summary>Private read/write file open.</summary>
        ReadWrite = 0x00000002,

        /// <summary>Private read/write file open on a new file.</summary>
        WriteNew = 0x00000003
    }


}
