/*
 * One device of a DeviceClass: its interface path, its index (the enumeration's, or the disk number
 * that DiskDeviceClass gives it), its PNP device id, and the request to eject it.
 */
using System.Text;

namespace UsbEject.Library
{
	internal class Device
	{
		private readonly Native.SP_DEVINFO_DATA _deviceInfoData;

		internal Device(DeviceClass deviceClass, Native.SP_DEVINFO_DATA deviceInfoData, string path, int index)
		{
			DeviceClass = deviceClass;
			_deviceInfoData = deviceInfoData;
			Path = path;
			Index = index;
		}

		public DeviceClass DeviceClass { get; private set; }

		public string Path { get; private set; }

		public int Index { get; set; }

		/// <summary>The device instance id, as WMI's Win32_DiskDrive.PNPDeviceID gives it.</summary>
		public string PNPDeviceID
		{
			get
			{
				StringBuilder id = new StringBuilder(Native.MAX_PATH);
				return Native.CM_Get_Device_ID(_deviceInfoData.devInst, id, id.Capacity, 0) == Native.CR_SUCCESS ? id.ToString() : null;
			}
		}

		/// <summary>Asks the system to eject the device; null when it did, else the name of what vetoed it.</summary>
		public virtual string Eject()
		{
			StringBuilder vetoName = new StringBuilder(Native.MAX_PATH);
			int vetoType;
			int result = Native.CM_Request_Device_Eject(_deviceInfoData.devInst, out vetoType, vetoName, vetoName.Capacity, 0);
			if (result != Native.CR_SUCCESS)
			{
				return "CM_Request_Device_Eject " + result;
			}
			return vetoType == 0 ? null : vetoName.ToString();
		}
	}
}
