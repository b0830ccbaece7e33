/*
 * A COM view of a file-backed track that adds the modification date and file location to the base
 * track members. Member calls go through the declared dispatch IDs.
 */
namespace iTunesLib
{
    /// <summary>
    /// * ITFileOrCDTrack 接口（entity）
    /// 接口 ITFileOrCDTrack 代表了一首 iTunes 媒体库曲目或一个分离自小型磁带、CD 或 LP。它派生自 ITTrack 接口，并提供用于修改以及报告曲目文件特性的常规方法。
    /// </summary>
    [System.Runtime.InteropServices.Guid("00D7FE99-7868-4CC7-AD9E-ACFD70D09566")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface IITFileOrCDTrack : IITTrack, IITObject
    {
        System.DateTime ModificationDate { [System.Runtime.InteropServices.DispId(1610809379)] get; }
        /// <summary>
        /// Location is read-only here and is returned as a BSTR converted to a .NET string.
        /// </summary>
        string Location { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.InteropServices.DispId(1610874880)] get; }
    }


}
