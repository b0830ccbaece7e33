namespace IPhoneConnector
{
    /// <summary>Defines which items are returned when enumerating directories.</summary>
    public enum DirectoryItems
    {
        /// <summary>Return both files and folders.</summary>
        All,

        /// <summary>Return only files.</summary>
        Files,

        /// <summary>Return only folders.</summary>
        Folders
    }
}
