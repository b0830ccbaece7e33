/*
 * A field selector for playlist searches, tagged with a scope GUID and name so the runtime can
 * match it to the enum of the same name in the type library.
 */
using System;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    /// <summary>
    /// * ITPlaylistSearchField（entity）
    /// </summary>
    /// 
    [System.Runtime.InteropServices.Guid("58765E77-E34A-4D67-AC12-5B5BA33EA08F")]
    [System.Runtime.InteropServices.TypeIdentifier("9e93c96f-cf0d-43f6-8ba8-b807a3370712", "iTunesLib.ITPlaylistSearchField")]
    public enum ITPlaylistSearchField
    {
        /// <summary>
        /// Values are implicit and start at 0 in declaration order, so reordering members changes
        /// what the COM side receives.
        /// </summary>
        ITPlaylistSearchFieldAll,
        ITPlaylistSearchFieldVisible,
        ITPlaylistSearchFieldArtists,
        ITPlaylistSearchFieldAlbums,
        ITPlaylistSearchFieldComposers,
        ITPlaylistSearchFieldSongNames
    }
}
