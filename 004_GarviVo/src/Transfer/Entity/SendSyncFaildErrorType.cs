/*
 * Reason sent with ATHostConnectionSendSyncFailed when the host ends a sync.
 */
namespace GarviVo.Transfer.Entity
{
    public enum SendSyncFaildErrorType
    {
        NotEnoughSpace,
    }
}
