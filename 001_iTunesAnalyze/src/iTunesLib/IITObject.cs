/*
 * The base of every object the player hands out through COM. No member of it is read here, so it
 * only carries the GUID that lets the derived views be cast from the player's objects.
 */
namespace iTunesLib
{
    /// <summary>
    /// * ITObject 接口（entity）
    /// </summary>
    [System.Runtime.InteropServices.Guid("9FAB0E27-70D7-4E3A-9965-B0C8B8869BB6")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITObject
    {
    }
}
