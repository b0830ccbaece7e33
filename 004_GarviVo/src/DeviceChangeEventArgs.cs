using System;
using System.IO;

namespace GarviVo
{
    /// <summary>
    /// Summary description for DeviceChangeEventArgs.
    /// </summary>
    class DeviceChangeEventArgs
    {
        public IntPtr EventHwnd;          // Window handle to receive event
        public string Drive;              // Drive that device change occurred
        public DriveInfo DriveInfo;
    }
}
