/*
 * A volume of VolumeDeviceClass: its volume name, the drive letter the class mapped to it, and the disks
 * it lies on (matched to DiskDeviceClass's devices by disk number). Ejecting a volume ejects its disks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace UsbEject.Library
{
	internal class Volume : Device
	{
		internal Volume(DeviceClass deviceClass, Native.SP_DEVINFO_DATA deviceInfoData, string path, int index)
			: base(deviceClass, deviceInfoData, path, index)
		{
		}

		/// <summary>The volume's name, e.g. "\\?\Volume{...}\"; null when the system gives none.</summary>
		public string VolumeName
		{
			get
			{
				StringBuilder volumeName = new StringBuilder(1024);
				return Native.GetVolumeNameForVolumeMountPoint(Path + "\\", volumeName, volumeName.Capacity) ? volumeName.ToString() : null;
			}
		}

		/// <summary>The drive letter ("G:") mounted on the volume, or null.</summary>
		public string LogicalDrive
		{
			get
			{
				string volumeName = VolumeName;
				string drive;
				return volumeName != null && ((VolumeDeviceClass)DeviceClass)._logicalDrives.TryGetValue(volumeName, out drive) ? drive : null;
			}
		}

		/// <summary>The disks holding the volume's extents.</summary>
		public List<Device> Disks
		{
			get
			{
				List<Device> disks = new List<Device>();
				List<Device> allDisks = new DiskDeviceClass().Devices;
				foreach (int number in DiskNumbers())
				{
					foreach (Device disk in allDisks)
					{
						if (disk.Index == number)
						{
							disks.Add(disk);
						}
					}
				}
				return disks;
			}
		}

		private List<int> DiskNumbers()
		{
			List<int> numbers = new List<int>();
			// No access right is needed to ask for the disk extents.
			IntPtr handle = Native.CreateFile(Path, 0, Native.FILE_SHARE_READ | Native.FILE_SHARE_WRITE, IntPtr.Zero, Native.OPEN_EXISTING, 0, IntPtr.Zero);
			if (handle == Native.INVALID_HANDLE_VALUE)
			{
				return numbers;
			}
			int extentSize = Marshal.SizeOf(typeof(Native.DISK_EXTENT));
			int size = 8 + extentSize * 16;
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				int returned;
				if (Native.DeviceIoControl(handle, Native.IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, IntPtr.Zero, 0, buffer, size, out returned, IntPtr.Zero))
				{
					int count = Marshal.ReadInt32(buffer);
					for (int i = 0; i < count && i < 16; i++)
					{
						Native.DISK_EXTENT extent = (Native.DISK_EXTENT)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + 8 + i * extentSize), typeof(Native.DISK_EXTENT));
						numbers.Add(extent.DiskNumber);
					}
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
				Native.CloseHandle(handle);
			}
			return numbers;
		}

		/// <summary>Ejects the disks the volume lies on; null when done, else what stopped it.</summary>
		public override string Eject()
		{
			List<Device> disks = Disks;
			if (disks.Count == 0)
			{
				return "no disk found for volume " + Path;
			}
			foreach (Device disk in disks)
			{
				string veto = disk.Eject();
				if (veto != null)
				{
					return veto;
				}
			}
			return null;
		}
	}
}
