namespace IPhoneConnector
{
    public enum ArchiveTypeEnum
    {
        All,
        ApplicationOnly,
        DocumentsOnly,
        /// <summary>No archive type chosen (an unknown setting).</summary>
        None,
        /// <summary>A plain .ipa package from the PC, installed in one step.</summary>
        ARCHIVE_TYPE_IPA,
    }
}
