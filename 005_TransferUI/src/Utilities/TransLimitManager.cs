/*
 * Decides whether a device has used up its allowed number of imports or exports. It looks the
 * device up by its key, reads the used count stored for its serial number and compares that count
 * with the limits in SoftwareInfo. The transfer check combines the export limit of the source
 * device with the import limit of the destination. An empty key, or a key for which no device is
 * found, counts as not limited.
 */
using ToolsHelper.RegisterInfo;
using GarviVo;
using GarviVo.CPod;

namespace TransferUI.Utilities
{
    public class TransLimitManager
    {

        public static bool IsReachImportLimitedCnt(string DeviceIdentity)
        {
            return IsReachImLimited(DeviceIdentity);
        }

        public static bool IsReachExportLimitedCnt(string srcDeviceId)
        {
            return IsReachExLimited(srcDeviceId);
        }

        public static bool IsReachToDeviceLimitedCnt(string srcDeviceId, string DesDeviceId)
        {
            // Both checks run before either result is used, and the transfer counts as limited if
            // either side has reached its limit.
            bool expLimited = IsReachExLimited(srcDeviceId);
            bool impLimited = IsReachImLimited(DesDeviceId);
            if (expLimited)
            {
                return true;
            }
            return impLimited;
        }

        //导入
        private static bool IsReachImLimited(string DeviceIdentity)
        {
            if (!string.IsNullOrEmpty(DeviceIdentity))
            {
                SoftwareInfo si = SoftwareInfo.getInstence();
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(DeviceIdentity);
                if (ipod != null)
                {
                    DeviceRegInfo DeviceRegObject = DeviceRegInfo.getInstence();
                    int usedNum = DeviceRegObject.CheckIniUsedTime(ipod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
                    // A used count of -1 counts as limit reached, as does any count at or above
                    // the maximum; with ImportNum at 20, a count of 20 blocks further imports.
                    if (usedNum >= si.ImportNum || usedNum == -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //导出
        private static bool IsReachExLimited(string DeviceIdentity)
        {
            if (!string.IsNullOrEmpty(DeviceIdentity))
            {
                SoftwareInfo si = SoftwareInfo.getInstence();
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(DeviceIdentity);
                if (ipod != null)
                {
                    DeviceRegInfo DeviceRegObject = DeviceRegInfo.getInstence();
                    int usedNum = DeviceRegObject.CheckIniUsedTime(ipod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
                    // Same rule as the import check, measured against ExportNum and the export
                    // counter.
                    if (usedNum >= si.ExportNum || usedNum == -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
