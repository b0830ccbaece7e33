/*
 * Extends the playlist view with calls that add files or existing tracks to a user playlist. File
 * additions return an IITOperationStatus for tracking the import. AddFiles expects its paths in a
 * ref object that marshals as a VARIANT holding the string array.
 */
namespace iTunesLib
{
    /// <summary>
    /// ComImport and TypeIdentifier mean this GUID must match the type library's user-playlist
    /// interface, or a cast from a playlist object fails.
    /// </summary>
    [System.Runtime.InteropServices.Guid("0A504DED-A0B5-465A-8A94-50E20D7DF692")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITUserPlaylist : IITPlaylist, IITObject
    {
        // Summary:
        //     Adds the specified file to the playlist.
        //
        // Parameters:
        //   filePath:
        //     Full path for file to be added.
        //
        // Returns:
        //     ReturnsIITOperationStatus interface that reports status about the asynchronous
        //     operation. While c ertain file types will be instantly added to the library,
        //     most file types are added to an asynchronous queue for processing. Use the
        //     status interface to find the operation's progress.
        [System.Runtime.InteropServices.DispId(1610874880)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            IITOperationStatus AddFile([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string filePath);
        // Summary:
        //     specified files to the playlist.
        //
        // Parameters:
        //   filePaths:
        //     A string array of file paths to gather tracks from.
        //
        // Returns:
        //     ReturnsIITOperationStatus interface that reports status about the asynchronous
        //     operation. While certain file types will be instantly added to the library,
        //     most file types are added to an asynchronous queue for processing. Use the
        //     status interface to find the operation's progress.
        [System.Runtime.InteropServices.DispId(1610874881)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IITOperationStatus AddFiles([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object filePaths);
        void _VtblGap1_1();

        /// <summary>
        /// The track is passed as a ref object marshaled as a VARIANT, so callers put the IITTrack
        /// into an object variable before the call; the added track comes back as an IITTrack.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610874883)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IITTrack AddTrack([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object iTrackToAdd);
    }

}
