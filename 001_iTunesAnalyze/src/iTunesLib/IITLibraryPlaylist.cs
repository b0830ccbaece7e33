/*
 * The library playlist (every track of the library), its source, and the player's browser window.
 * AddFile/AddFiles import files into the library like IITUserPlaylist's; Search returns the tracks
 * whose chosen field contains the text, or null when none does.
 */
namespace iTunesLib
{
    /// <summary>
    /// * ITLibraryPlaylist 接口（entity）
    /// </summary>
    [System.Runtime.InteropServices.Guid("53AE1704-491C-4289-94A0-958815675A3D")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITLibraryPlaylist : IITPlaylist, IITObject
    {
        [System.Runtime.InteropServices.DispId(1610874880)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IITOperationStatus AddFile([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string filePath);

        [System.Runtime.InteropServices.DispId(1610874881)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IITOperationStatus AddFiles([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object filePaths);

        [System.Runtime.InteropServices.DispId(1610809357)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IITTrackCollection Search([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string searchText, [System.Runtime.InteropServices.In] ITPlaylistSearchField searchFields);
    }

    /// <summary>
    /// * ITSource 接口（entity）: the library source holds the playlist collection.
    /// </summary>
    [System.Runtime.InteropServices.Guid("AEC1C4D3-AEF1-4255-B892-3E3D13ADFDF9")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITSource : IITObject
    {
        IITPlaylistCollection Playlists { [System.Runtime.InteropServices.DispId(1610809347)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// * ITBrowserWindow 接口（entity）: the four window flags iTunesLibCOM sets.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C999F455-C4D5-4AA4-8277-F99753699974")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITBrowserWindow
    {
        bool Visible { [System.Runtime.InteropServices.DispId(1610743812)] get; [System.Runtime.InteropServices.DispId(1610743812)] [param: System.Runtime.InteropServices.In] set; }
        bool Minimized { [System.Runtime.InteropServices.DispId(1610743818)] get; [System.Runtime.InteropServices.DispId(1610743818)] [param: System.Runtime.InteropServices.In] set; }
        bool Maximized { [System.Runtime.InteropServices.DispId(1610743816)] get; [System.Runtime.InteropServices.DispId(1610743816)] [param: System.Runtime.InteropServices.In] set; }
        bool Zoomed { [System.Runtime.InteropServices.DispId(1610743820)] get; [System.Runtime.InteropServices.DispId(1610743820)] [param: System.Runtime.InteropServices.In] set; }
    }
}
