namespace IPhoneConnector
{
    public enum ArchiveTypeEnum
    {
        All,
        ApplicationOnly,
        DocumentsOnly,
    }
}
