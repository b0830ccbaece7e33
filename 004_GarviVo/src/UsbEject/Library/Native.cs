/*
 * The Windows calls the device classes make: SetupAPI enumeration of the device interfaces of a class,
 * the configuration manager's device id, parent and eject request, and kernel32's volume name and the disk
 * extents of a volume.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UsbEject.Library
{
	internal static class Native
	{
		internal const int DIGCF_PRESENT = 0x02;
		internal const int DIGCF_DEVICEINTERFACE = 0x10;
		internal const int MAX_PATH = 260;
		internal const int CR_SUCCESS = 0;
		internal const int FILE_SHARE_READ = 1;
		internal const int FILE_SHARE_WRITE = 2;
		internal const int OPEN_EXISTING = 3;
		internal const int IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
		internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		[StructLayout(LayoutKind.Sequential)]
		internal struct SP_DEVINFO_DATA
		{
			public int cbSize;
			public Guid classGuid;
			public int devInst;
			public IntPtr reserved;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct SP_DEVICE_INTERFACE_DATA
		{
			public int cbSize;
			public Guid interfaceClassGuid;
			public int flags;
			public IntPtr reserved;
		}

		// One extent of DISK_EXTENTS, which follows an int count padded to eight bytes.
		[StructLayout(LayoutKind.Sequential)]
		internal struct DISK_EXTENT
		{
			public int DiskNumber;
			public long StartingOffset;
			public long ExtentLength;
		}

		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

		[DllImport("setupapi.dll", SetLastError = true)]
		internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

		[DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, out int requiredSize, ref SP_DEVINFO_DATA deviceInfoData);

		[DllImport("setupapi.dll")]
		internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
		internal static extern int CM_Get_Device_ID(int devInst, StringBuilder buffer, int bufferLen, int flags);

		[DllImport("cfgmgr32.dll")]
		internal static extern int CM_Get_Parent(out int parentDevInst, int devInst, int flags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
		internal static extern int CM_Request_Device_Eject(int devInst, out int vetoType, StringBuilder vetoName, int nameLength, int flags);

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool GetVolumeNameForVolumeMountPoint(string volumeMountPoint, StringBuilder volumeName, int bufferLength);

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern IntPtr CreateFile(string fileName, int desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32", SetLastError = true)]
		internal static extern bool DeviceIoControl(IntPtr device, int ioControlCode, IntPtr inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

		[DllImport("kernel32")]
		internal static extern bool CloseHandle(IntPtr handle);
	}
}
