/*
 * A class of devices named by its device-interface GUID. Devices enumerates the present devices of
 * the class through SetupAPI, each with its interface path and its index in the enumeration;
 * subclasses decide what kind of Device each one becomes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UsbEject.Library
{
	internal class DeviceClass
	{
		private Guid _classGuid;

		public DeviceClass(Guid classGuid)
		{
			_classGuid = classGuid;
		}

		public virtual List<Device> Devices
		{
			get
			{
				List<Device> devices = new List<Device>();
				IntPtr deviceInfoSet = Native.SetupDiGetClassDevs(ref _classGuid, IntPtr.Zero, IntPtr.Zero, Native.DIGCF_PRESENT | Native.DIGCF_DEVICEINTERFACE);
				if (deviceInfoSet == Native.INVALID_HANDLE_VALUE)
				{
					return devices;
				}
				try
				{
					Native.SP_DEVICE_INTERFACE_DATA interfaceData = new Native.SP_DEVICE_INTERFACE_DATA();
					interfaceData.cbSize = Marshal.SizeOf(interfaceData);
					for (int index = 0; Native.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref _classGuid, index, ref interfaceData); index++)
					{
						Native.SP_DEVINFO_DATA deviceInfoData = new Native.SP_DEVINFO_DATA();
						deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
						int size;
						Native.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out size, ref deviceInfoData);
						IntPtr detail = Marshal.AllocHGlobal(size);
						try
						{
							// SP_DEVICE_INTERFACE_DETAIL_DATA: cbSize, then the path; cbSize counts the first character only.
							Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
							if (Native.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detail, size, out size, ref deviceInfoData))
							{
								string path = Marshal.PtrToStringAuto(new IntPtr(detail.ToInt64() + 4));
								devices.Add(CreateDevice(this, deviceInfoData, path, index));
							}
						}
						finally
						{
							Marshal.FreeHGlobal(detail);
						}
					}
				}
				finally
				{
					Native.SetupDiDestroyDeviceInfoList(deviceInfoSet);
				}
				return devices;
			}
		}

		internal virtual Device CreateDevice(DeviceClass deviceClass, Native.SP_DEVINFO_DATA deviceInfoData, string path, int index)
		{
			return new Device(deviceClass, deviceInfoData, path, index);
		}
	}
}
