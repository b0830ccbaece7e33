/*
 * Lists three application operations: install, uninstall and backup.
 */
namespace IPhoneConnector
{
    public enum ApplicationMode
    {
        Install,
        Uninstall,
        Backup,
    }
}
