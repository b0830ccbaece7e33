/*
 * The player's track and playlist collections. Both are enumerable, and their integer indexers
 * are 1-based as in the player: this[1] is the first item and this[Count] the last.
 */
using System.Collections;

namespace iTunesLib
{
    /// <summary>
    /// * ITTrackCollection 接口（entity）
    /// </summary>
    [System.Runtime.InteropServices.Guid("755D76F1-6B85-4CE4-8F5F-F88D9743DCD8")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITTrackCollection : IEnumerable
    {
        int Count { [System.Runtime.InteropServices.DispId(1610743808)] get; }

        IITTrack this[int index] { [System.Runtime.InteropServices.DispId(0)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// * ITPlaylistCollection 接口（entity）: the string indexer finds a playlist by name and gives
    /// null when none has it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("FF194254-909D-4437-9C50-3AAC2AE6305C")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITPlaylistCollection : IEnumerable
    {
        int Count { [System.Runtime.InteropServices.DispId(1610743808)] get; }

        IITPlaylist this[int index] { [System.Runtime.InteropServices.DispId(0)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        IITPlaylist this[[System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string name] { [System.Runtime.InteropServices.DispId(1610743810)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
    }
}
