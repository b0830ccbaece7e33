namespace IPhoneConnector
{
    /// <summary>Defines how files and folders are to be accessed.</summary>
    public enum FileSystemAccess
    {
        /// <summary>Access to all files and folders.</summary>
        All,

        /// <summary>Only standard access.</summary>
        Standard,

        /// <summary>Root access if available.</summary>
        RootIfAvailable
    }
}
