namespace iTunesLib
{
    /// <summary>
    /// * ITOperationStatus 接口（entity）
    /// 接口 ITOperationStatus 提供了一个用于报告异步操作进度的对象。例如，将文件添加到（或“导入”到）iTunes 媒体库可能是大型的并且是异步的操作。iTunesLib 类 iTunes 的方法 AddFile 执行这种工作并返回一个 ITOperationStatus 对象。
    /// </summary>
    [System.Runtime.InteropServices.Guid("206479C9-FE32-4F9B-A18A-475AC939B479")]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    // Summary:
    //     An interface that reports the status of an asynchronous operation. For example,
    //     when adding a file, this interface is returned by the Add method of IITUserPlaylist.
    //     During the operation, you can check the progress of the operation.
    public interface IITOperationStatus
    {
        // Summary:
        //     Tracks.
        //
        // Returns:
        //     If operation is complete, returns a collection containing the added tracks.
        //     If operation is still in process, returns null.
        IITTrackCollection Tracks { [System.Runtime.InteropServices.DispId(1610743809)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
    }
}
