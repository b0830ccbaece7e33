/*
 * What happens after a device is connected: NoSync only creates it; WaitJudgeIsLoad also starts
 * reading its media database in the background, which IPod.WaitForMusicDBReady waits for.
 */
namespace GarviVo
{
    public enum IPodLoadAction
    {
        NoSync,
        WaitJudgeIsLoad,
    }
}
