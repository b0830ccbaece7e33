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

		/// <summary>Asks the system to eject the device through its parent (for a disk, the USB storage device
		/// that holds it, which is what can be removed); null when it did, else what vetoed it.</summary>
		public virtual string Eject()
		{
			int parent;
			int result = Native.CM_Get_Parent(out parent, _deviceInfoData.devInst, 0);
			if (result != Native.CR_SUCCESS)
			{
				return "CM_Get_Parent " + result;
			}
			StringBuilder vetoName = new StringBuilder(Native.MAX_PATH);
			int vetoType;
			result = Native.CM_Request_Device_Eject(parent, out vetoType, vetoName, vetoName.Capacity, 0);
			if (result != Native.CR_SUCCESS)
			{
				return "CM_Request_Device_Eject " + result;
			}
			return vetoType == 0 ? null : vetoName.ToString();
		}
	}
}
