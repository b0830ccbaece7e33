/*
 * Connection kinds, with -1 for unknown and 1 and 2 for USB and Wi-Fi.
 */
namespace IPhoneConnector
{
    public enum ConnetTypeEnum
    {
        Unknown = -1,
        USBConnect = 1,
        WifiConnect = 2,
    }
}
