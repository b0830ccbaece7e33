namespace IPhoneConnector
{
    /// <summary>Kind of an item on the device (AFC st_ifmt).</summary>
    public enum FileType
    {
        /// <summary>No such item, or an item that is neither a file nor a folder.</summary>
        None,
        File,
        Directory,
    }
}
