/*
 * Program-wide device switches: the main window stops device watching through here when it closes.
 */
using GarviVo.CPod;

namespace GarviVo
{
    public static class Device
    {
        public static void StopListeningForDeviceChanges()
        {
            CIPodConnect.GetInstance().StopListen();
        }
    }
}
