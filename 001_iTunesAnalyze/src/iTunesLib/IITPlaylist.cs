/*
 * A COM view of a playlist exposing its name, creation-order index, ID and track collection.
 * ComImport and the Guid bind the interface to the player's type, so a cast from a player object
 * works only while that GUID matches. Each member is reached through its dispatch ID, so the IDs
 * must stay as declared.
 */
using System;

namespace iTunesLib
{
    /// <summary>
    /// ITPlaylist 接口（entity）
    /// 接口 ITPlaylist 代表曲目及其他子对象的集合，曲目则是从库中提取的或是子对象集。每个 ITPlaylist 对象都包括一套吻合搜索条件的属性集和曲目。主播放列表从来不被显示，但包括媒体库中的所有歌曲。这样允许在组织中提升歌曲。所有 ITPlaylist 对象都与相同曲目对象的集合有关，但与 application 不同，并不存在喜好播放列表的特别集合，iTunesLib 喜好播放列表存储的所有垂直于主播放列表。
    /// </summary>
    [System.Runtime.InteropServices.Guid("3D5E072F-2A77-4B17-9E73-E03B77CCCCA9")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITPlaylist : IITObject
    {
        /// <summary>
        /// The getter and setter share one dispatch ID; the setter sends the new name in as a BSTR.
        /// </summary>
        string Name { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispId(1610743809)] get; [System.Runtime.InteropServices.DispId(1610743809)] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
        set; }
        // Summary:
        //     Index.
        //
        // Returns:
        //     The playlist number in order of creation.
        int Index { [System.Runtime.InteropServices.DispId(1610743811)] get; }
        int playlistID { [System.Runtime.InteropServices.DispId(1610743813)] get; }
        /// <summary>
        /// Returns a COM interface pointer that is wrapped as IITTrackCollection.
        /// </summary>
        IITTrackCollection Tracks { [System.Runtime.InteropServices.DispId(1610809358)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        get; }

    }


}
