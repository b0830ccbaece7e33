/*
 * The player's application object. `new iTunesApp()` builds the coclass iTunesAppClass below.
 * On Windows it activates the player's registered COM class by its CLSID, the same object an
 * interop assembly would create. Where the setting ITUNES_STANDIN_LIBRARY names a library folder
 * (under Mono there is no COM), it creates the managed stand-in of stubs/itunes (type
 * iTunesStandin.iTunesStandinApp, compiled into this assembly) over that folder instead. Either
 * way each member hands on to that object.
 */
using System;

namespace iTunesLib
{
    /// <summary>
    /// * iTunesApp 接口（entity）
    /// </summary>
    [System.Runtime.InteropServices.Guid("9DD6680B-3EDC-40DB-A771-E6FE4832E34A")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.CoClass(typeof(iTunesAppClass))]
    public interface iTunesApp
    {
        [System.Runtime.InteropServices.DispId(1610743825)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IITPlaylist CreatePlaylist([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string playlistName);

        [System.Runtime.InteropServices.DispId(1610743830)]
        void Quit();

        IITBrowserWindow BrowserWindow { [System.Runtime.InteropServices.DispId(1610743840)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        IITSource LibrarySource { [System.Runtime.InteropServices.DispId(1610743853)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        IITLibraryPlaylist LibraryPlaylist { [System.Runtime.InteropServices.DispId(1610743854)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        string LibraryXMLPath { [System.Runtime.InteropServices.DispId(1610743864)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Coclass of iTunesApp: holds the player's object (or the stand-in) and hands every call on.
    /// </summary>
    public class iTunesAppClass : iTunesApp
    {
        private static readonly Guid CLSID = new Guid("DC0C2640-1415-4644-875C-6F4D769839BA");
        private readonly iTunesApp app;

        public iTunesAppClass()
        {
            Type type = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ITUNES_STANDIN_LIBRARY"))
                ? Type.GetTypeFromCLSID(CLSID, true)
                : Type.GetType("iTunesStandin.iTunesStandinApp", true);
            app = (iTunesApp)Activator.CreateInstance(type);
        }

        public IITPlaylist CreatePlaylist(string playlistName) { return app.CreatePlaylist(playlistName); }
        public void Quit() { app.Quit(); }
        public IITBrowserWindow BrowserWindow { get { return app.BrowserWindow; } }
        public IITSource LibrarySource { get { return app.LibrarySource; } }
        public IITLibraryPlaylist LibraryPlaylist { get { return app.LibraryPlaylist; } }
        public string LibraryXMLPath { get { return app.LibraryXMLPath; } }
    }
}
