/*
 * The WMI class Win32_DiskDrive of the root\CIMV2 namespace: its instances, each with the PNP device id
 * and the disk number (Index) that DiskDeviceClass matches its devices by.
 */
using System.Collections;
using System.Management;

namespace ROOT.CIMV2.Win32
{
	internal class DiskDrive
	{
		private readonly ManagementBaseObject _object;

		private DiskDrive(ManagementBaseObject managementObject)
		{
			_object = managementObject;
		}

		public string PNPDeviceID
		{
			get { return (string)_object["PNPDeviceID"]; }
		}

		public uint Index
		{
			get { return (uint)_object["Index"]; }
		}

		public static DiskDriveCollection GetInstances()
		{
			return new DiskDriveCollection(new ManagementClass(@"root\CIMV2", "Win32_DiskDrive", null).GetInstances());
		}

		public class DiskDriveCollection : IEnumerable
		{
			private readonly ManagementObjectCollection _objects;

			internal DiskDriveCollection(ManagementObjectCollection objects)
			{
				_objects = objects;
			}

			public IEnumerator GetEnumerator()
			{
				foreach (ManagementBaseObject managementObject in _objects)
				{
					yield return new DiskDrive(managementObject);
				}
			}
		}
	}
}
