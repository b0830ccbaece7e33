/*
 * Device class for volumes under the interface GUID given to the base class. CreateDevice turns
 * each enumerated device into a Volume. At construction, the class maps each volume name to its
 * drive letter in _logicalDrives.
 */
using System; 
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace UsbEject.Library
{
	internal class VolumeDeviceClass : DeviceClass
	{

		public VolumeDeviceClass() : base(new Guid("53f5630d-b6bf-11d0-94f2-00a0c91efb8b"))
		{
		
            // Get the LogicalDrive info so each volume can get it's drive letter 
		    string[] logicalDrives = Environment.GetLogicalDrives();

		    StringBuilder volumeName;

		    foreach (string drive in logicalDrives)
		    {

			    volumeName = new StringBuilder(1024);
			    // Drives for which this call fails get no entry. The backslash is stripped, so
			    // "G:\" is stored as "G:".
			    if (Native.GetVolumeNameForVolumeMountPoint(drive, volumeName, volumeName.Capacity))
			    {
				    // Store the volume name and drive letter in the logicalDrive hashtable
				    // We can't store it in the volume since the order of the volumes that 
				    // windows enumerates aren't the same order of the drive letters.
			        _logicalDrives[volumeName.ToString()] = drive.Replace(@"\", "");
			    }

 		    }
		}

        internal override Device CreateDevice(DeviceClass deviceClass, Native.SP_DEVINFO_DATA deviceInfoData, string path, int index)
        {
            return new Volume(deviceClass, deviceInfoData, path, index);
        }


        // Contains a string - string hashtable of volume names and 
        // their drive letters eg ("\\\\?\\Volume{e808b1a3-cc0a-11d9-818f-806d6172696f}\\", "G:\\")
		internal SortedDictionary<string, string> _logicalDrives = new SortedDictionary<string, string>();
	}
}
