/*
 * Kind of device: a disk-mode iPod, or an iOS iPhone, iPod touch or iPad.
 */
namespace GarviVo.IPodDevice.FileSystems
{
    public enum DeviceTypeEnum
    {
        iPod,
        iPhone,
        iPodTouch,
        iPad,
    }
}
