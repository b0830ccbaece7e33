/*
 * Lists devices of the class given by the fixed GUID and gives each the WMI Win32_DiskDrive index
 * whose PNP device ID matches. Devices with no matching drive keep their existing Index.
 */
using System;
using System.Collections.Generic;

namespace UsbEject.Library {
	class DiskDeviceClass : DeviceClass {
		public DiskDeviceClass()
			: base(new Guid("53f56307-b6bf-11d0-94f2-00a0c91efb8b")) {
		}

		public override List<Device> Devices {
			get {
				ROOT.CIMV2.Win32.DiskDrive.DiskDriveCollection diskDrives = ROOT.CIMV2.Win32.DiskDrive.GetInstances();
				List<Device> list = base.Devices;
				foreach (Device device in list) {
					foreach (ROOT.CIMV2.Win32.DiskDrive dd in diskDrives) {
						if (dd.PNPDeviceID == device.PNPDeviceID) {
							device.Index = (int)dd.Index;
						}
					}
				}
				return list;
			}
		}
	}
}
