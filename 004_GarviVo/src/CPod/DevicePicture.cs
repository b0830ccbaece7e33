/*
 * Maps device models to product picture files in a DeviceImg folder under the application's base
 * directory. The static path strings are built once from that directory, and one shared instance
 * wraps each path, so callers can compare pictures by reference. Casting a string back gives the
 * shared instance whose path matches exactly, or null for any other text. Casting a picture to
 * string, or calling ToString, gives its full path.
 */
using System;
using System.IO;

namespace GarviVo.CPod
{
	public class DevicePicture
	{
		private static DirectoryInfo mDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

		/// <summary>
		/// The base directory is trimmed of surrounding whitespace before it is joined with each
		/// relative picture path.
		/// </summary>
		private static string BasePath = mDir.FullName.Trim();

		private static string unknownPath = System.IO.Path.Combine(BasePath, "DeviceImg\\unknown.jpg");

		private static string iphonetouchwhite = System.IO.Path.Combine(BasePath, "DeviceImg\\IPhone_Touch_White.jpg");

		private static string iphonetouchblack = System.IO.Path.Combine(BasePath, "DeviceImg\\IPhone_Touch_Black.jpg");

		private static string ipodtouchwhite = System.IO.Path.Combine(BasePath, "DeviceImg\\IPod_Touch_White.jpg");

		private static string ipodtouchblack = System.IO.Path.Combine(BasePath, "DeviceImg\\IPod_Touch_Black.jpg");

		private static string ipodclassic = System.IO.Path.Combine(BasePath, "DeviceImg\\IPod_Classic.jpg");

		private static string ipodnano = System.IO.Path.Combine(BasePath, "DeviceImg\\IPod_Nano.jpg");

		private static string ipodshuffle = System.IO.Path.Combine(BasePath, "DeviceImg\\IPod_Shuffle.jpg");

		/// <summary>
		/// This path points to the same file as the classic picture, so IPod_Gen and IPod_Classic
		/// hold equal paths.
		/// </summary>
		private static string ipodgen = System.IO.Path.Combine(BasePath, "DeviceImg\\IPod_Classic.jpg");

		/// <summary>
		/// Static fields initialize in textual order, so the path strings above must stay declared
		/// before these instances, or the instances would wrap null paths.
		/// </summary>
		public static readonly DevicePicture Unknown = new DevicePicture(unknownPath);

		public static readonly DevicePicture IPhone_Touch_White = new DevicePicture(iphonetouchwhite);

		public static readonly DevicePicture IPhone_Touch_Black = new DevicePicture(iphonetouchblack);

		public static readonly DevicePicture IPod_Touch_White = new DevicePicture(ipodtouchwhite);

		public static readonly DevicePicture IPod_Touch_Black = new DevicePicture(ipodtouchblack);

		public static readonly DevicePicture IPod_Classic = new DevicePicture(ipodclassic);

		public static readonly DevicePicture IPod_Nano = new DevicePicture(ipodnano);

		public static readonly DevicePicture IPod_Shuffle = new DevicePicture(ipodshuffle);

		public static readonly DevicePicture IPod_Gen = new DevicePicture(ipodgen);

		private string p_Value;

		/// <summary>
		/// The constructor is private, so the shared instances above are the only pictures that can
		/// exist.
		/// </summary>
		private DevicePicture(string value)
		{
			p_Value = value;
		}

		public static explicit operator DevicePicture(string value)
		{
			// The match is an exact, case-sensitive string comparison: the same path in different
			// letter case falls through to null.
			if (value == unknownPath)
			{
				return Unknown;
			} 
			if (value == iphonetouchwhite)
			{
				return IPhone_Touch_White;
			}
			if (value == iphonetouchblack)
			{
				return IPhone_Touch_Black;
			}
			if (value == ipodtouchwhite)
			{
				return IPod_Touch_White;
			}
			if (value == ipodtouchblack)
			{
				return IPod_Touch_Black;
			}
			if (value == ipodclassic)
			{
				return IPod_Classic;
			}
			if (value == ipodnano)
			{
				return IPod_Nano;
			}
			if (value == ipodshuffle)
			{
				return IPod_Shuffle;
			}
			// The classic path already matched above, so this branch is never reached and that
			// path always returns IPod_Classic.
			if (value == ipodgen)
			{
				return IPod_Gen;
			}
			return null;
		}

		public override string ToString()
		{
			return p_Value;
		}

		public static explicit operator string(DevicePicture value)
		{
			// A null picture throws a NullReferenceException here, because its field is read
			// without a check.
			return value.p_Value;
		}
	}
}
