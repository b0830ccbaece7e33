/*
 * Checks whether Windows reports an internet connection through the InternetGetConnectedState
 * call, and wraps a device playlist so views can show and rename it. VerifyInternet hands out one
 * shared instance, created on the first request. IsConnected never throws: it reports false if the
 * native call fails. PlayListEntity keeps no state of its own; every property reads from the
 * wrapped playlist, and setting Name writes straight to it.
 */
using System;
using System.Runtime.InteropServices;
using GarviVo.Databinding;
using GarviVo.Parsers.iTunesDB;
using ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    public class VerifyInternet
    {
        /// <summary>
        /// Stays null until CreateInstence first runs; every later call returns this same object.
        /// </summary>
        private static VerifyInternet _instence;

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        public static VerifyInternet CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new VerifyInternet();
                return _instence;
            }
            return _instence;
        }

        public bool IsConnected()
        {
            bool connected = false;
            int connectionDescription = 0;
            try
            {
                // A true result means Windows reports some connection; the flags written to
                // connectionDescription are not used.
                connected = InternetGetConnectedState(out connectionDescription, 0);
            }
            catch (Exception ex)
            {
                // A failing native call, such as one whose function cannot be loaded, is logged
                // and reported as not connected.
                LogMessager.WriteInfo("Verify Internect Connection Is Exception:" + ex.Message);
                connected = false;
            }
            return connected;
        }
    }
}

namespace TransferUI.Model.Entity
{
    public class PlayListEntity
    {
        public Playlist _playlist;

        public PlayListEntity(Playlist playlist)
        {
            _playlist = playlist;
        }

        public int DistinguishedKind
        {
            get { return _playlist.DistinguishedKind; }
        }

        public long Id
        {
            get { return _playlist.Id; }
        }

        public bool IsAudiobookPlaylist
        {
            get { return _playlist.IsAudiobookPlaylist; }
        }

        public bool IsiTunesUPlaylist
        {
            get { return _playlist.IsiTunesUPlaylist; }
        }

        public bool IsMaster
        {
            get { return _playlist.IsMaster; }
        }

        public bool IsPodcastPlaylist
        {
            get { return _playlist.IsPodcastPlaylist; }
        }

        public bool IsPurchases
        {
            get { return _playlist.IsPurchases; }
        }

        public bool IsSmartPlaylist
        {
            get { return _playlist.IsSmartPlaylist; }
        }

        public bool IsUserDefinedPlaylist
        {
            get { return _playlist.IsUserDefinedPlaylist; }
        }

        public string Name
        {
            get { return _playlist.Name; }
            // Renaming writes straight to the wrapped playlist rather than to a copy held here.
            set { _playlist.Name = value; }
        }

        public DataBoundList<Track> PlayListMediaList
        {
            // Exposes the playlist's tracks in bindable form, so views can bind to them directly.
            get { return _playlist.BindingTrackList; }
        }
    }
}
