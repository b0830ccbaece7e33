/*
 * Error code sent with ATHostConnectionSendFileError for an asset the host won't deliver.
 */
namespace GarviVo.Transfer.Entity
{
    public enum SendFileErrorType
    {
        FileTransferErrorETunesDBError,
    }
}
