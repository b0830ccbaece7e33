/*
 * A COM view of a track used to read and edit its name, album, artist, play statistics and rating.
 * ComImport and the Guid tie the interface to the player's track type, so casting a COM object to
 * it depends on that GUID matching. Each accessor is reached through its dispatch ID rather than
 * by name, so those IDs must stay as declared.
 */
using System;

namespace iTunesLib
{
    /// <summary>
    /// * ITTrack 接口（entity）
    /// 接口 ITTrack 定义一套可用于 ITPlaylist 的曲目属性。在这个类中，statistics（统计资料）意味着你可能想添加到每个曲目的额外状态信息。特别地，PlayedCount 指数曲目已经玩过的次数，而 Rating 指数每 20 分之一线的近似值。
    /// </summary>
    [System.Runtime.InteropServices.Guid("4CB0915D-1E54-4727-BAF3-CE6CC9A225A1")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITTrack : IITObject
    {
        /// <summary>
        /// The getter and setter use one dispatch ID, the same number as IITPlaylist.Name, and the
        /// string crosses as a BSTR in both directions.
        /// </summary>
        string Name { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispId(1610743809)] get; [System.Runtime.InteropServices.DispId(1610743809)] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
        set; }

        /// <summary>
        /// Album and Artist follow the same BSTR get/set pattern, each under its own dispatch ID.
        /// </summary>
        string Album { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispId(1610809349)] get; [System.Runtime.InteropServices.DispId(1610809349)] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
        set; }

        string Artist { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispId(1610809351)] get; [System.Runtime.InteropServices.DispId(1610809351)] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
        set; }

        // Summary:
        //     Played count.
        //
        // Returns:
        //     The number of times the track has been played.
        int PlayedCount { [System.Runtime.InteropServices.DispId(1610809380)] get; [System.Runtime.InteropServices.DispId(1610809380)] [param: System.Runtime.InteropServices.In]
        set; }
        /// <summary>
        /// PlayedDate crosses as a COM date value; its setter, like those of PlayedCount and
        /// Rating, is marked In only, so nothing is marshaled back from a set.
        /// </summary>
        System.DateTime PlayedDate { [System.Runtime.InteropServices.DispId(1610809382)] get; [System.Runtime.InteropServices.DispId(1610809382)] [param: System.Runtime.InteropServices.In]
        set; }

        // Summary:
        //     Rating.
        //
        // Returns:
        //     The rating of the track in hundreds (0, 20, 40, 60, 80, 100). The value of
        //     this property is 0 unless the user has specified a rating.
        int Rating { [System.Runtime.InteropServices.DispId(1610809385)] get; [System.Runtime.InteropServices.DispId(1610809385)] [param: System.Runtime.InteropServices.In]
        set; }
    }
}
