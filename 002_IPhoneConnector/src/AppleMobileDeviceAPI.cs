using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    /// <summary>Apple's mobile-device library and the CoreFoundation calls the device layer needs.</summary>
    public static class AppleMobileDeviceAPI
    {
        private const string MobileDevice = "iTunesMobileDevice.dll";
        private const string CoreFoundation = "CoreFoundation.dll";

        #region AMDevice
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused1, uint unused2, uint unused3, out IntPtr notification);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceNotificationUnsubscribe(IntPtr notification);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceRetain(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetInterfaceType(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnect(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern void AMDeviceDisconnect(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairing(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSession(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern void AMDeviceStopSession(IntPtr device);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyValue(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string domain, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string key);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSetValue(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string domain, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string key, IntPtr value);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureStartService(IntPtr device, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CFStringMarshaler))] string serviceName, int options, ref int service);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionGetSocket(int service);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionCreate(IntPtr socket, IntPtr unused1, IntPtr unused2);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionInvalidate(IntPtr service);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSend(IntPtr service, byte[] buffer, int length);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceive(IntPtr service, byte[] buffer, int length);
        #endregion

        #region AFC
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionOpen(IntPtr socket, uint ioTimeout, ref IntPtr conn);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionClose(IntPtr conn);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryOpen(IntPtr conn, byte[] path, ref IntPtr dir);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryRead(IntPtr conn, IntPtr dir, ref IntPtr dirent);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryClose(IntPtr conn, IntPtr dir);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCreate(IntPtr conn, byte[] path);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileInfoOpen(IntPtr conn, byte[] path, ref IntPtr info);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueRead(IntPtr info, out IntPtr key, out IntPtr value);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueClose(IntPtr info);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRemovePath(IntPtr conn, byte[] path);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRenamePath(IntPtr conn, byte[] oldPath, byte[] newPath);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpen(IntPtr conn, byte[] path, ulong mode, ref long handle);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefRead(IntPtr conn, long handle, byte[] buffer, ref uint length);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefWrite(IntPtr conn, long handle, byte[] buffer, uint length);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSeek(IntPtr conn, long handle, long offset, ulong whence);
        [DllImport(MobileDevice, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefClose(IntPtr conn, long handle);
        #endregion

        #region CoreFoundation
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] str, uint encoding);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFStringGetLength(IntPtr str);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CFStringGetCString(IntPtr str, byte[] buffer, int size, uint encoding);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, int length);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFDataGetLength(IntPtr data);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataGetBytePtr(IntPtr data);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateFromXMLData(IntPtr allocator, IntPtr xmlData, uint options, IntPtr errorString);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFPropertyListCreateXMLData(IntPtr allocator, IntPtr propertyList);
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFRelease(IntPtr cf);

        private const uint kCFStringEncodingUTF8 = 0x08000100;

        /// <summary>The path or string as NUL-terminated UTF-8, as AFC and CFString take it.</summary>
        public static byte[] ToUtf8(string str)
        {
            return Encoding.UTF8.GetBytes(str + "\0");
        }

        public static IntPtr StringToCFString(string str)
        {
            return CFStringCreateWithCString(IntPtr.Zero, ToUtf8(str), kCFStringEncodingUTF8);
        }

        public static string CFStringToString(IntPtr cfString)
        {
            if (cfString == IntPtr.Zero)
            {
                return null;
            }
            byte[] buffer = new byte[CFStringGetLength(cfString) * 3 + 1];
            if (!CFStringGetCString(cfString, buffer, buffer.Length, kCFStringEncodingUTF8))
            {
                return null;
            }
            return Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
        }

        /// <summary>Serialises any CF property-list value (string, number, boolean, data, date, array, dictionary) as an XML plist.</summary>
        public static byte[] CFPropertyListToXML(IntPtr propertyList)
        {
            if (propertyList == IntPtr.Zero)
            {
                return null;
            }
            IntPtr data = CFPropertyListCreateXMLData(IntPtr.Zero, propertyList);
            if (data == IntPtr.Zero)
            {
                return null;
            }
            byte[] bytes = new byte[CFDataGetLength(data)];
            Marshal.Copy(CFDataGetBytePtr(data), bytes, 0, bytes.Length);
            CFRelease(data);
            return bytes;
        }

        /// <summary>A CF value made from a .NET value (see <see cref="PlistToObject"/> for the types), to be CFRelease'd.</summary>
        public static IntPtr ObjectToCFType(object value)
        {
            byte[] xml = Encoding.UTF8.GetBytes(NSObject.Wrap(value).ToXmlPropertyList());
            IntPtr data = CFDataCreate(IntPtr.Zero, xml, xml.Length);
            IntPtr result = CFPropertyListCreateFromXMLData(IntPtr.Zero, data, 0, IntPtr.Zero);
            CFRelease(data);
            return result;
        }

        /// <summary>The .NET value of a CF value: string, long, double, bool, byte[], DateTime, List&lt;object&gt;, Dictionary&lt;string, object&gt;.</summary>
        public static object CFTypeToObject(IntPtr cf)
        {
            byte[] xml = CFPropertyListToXML(cf);
            return xml == null ? null : PlistToObject(PropertyListParser.Parse(xml));
        }

        /// <summary>Property-list bytes (XML or binary) as .NET values; integers always come out as long.</summary>
        public static object PlistToObject(NSObject obj)
        {
            if (obj is NSDictionary)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> pair in (NSDictionary)obj)
                {
                    dic[pair.Key] = PlistToObject(pair.Value);
                }
                return dic;
            }
            if (obj is NSArray)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in (NSArray)obj)
                {
                    list.Add(PlistToObject(item));
                }
                return list;
            }
            if (obj is NSNumber)
            {
                NSNumber num = (NSNumber)obj;
                if (num.isBoolean())
                {
                    return num.ToBool();
                }
                return num.isInteger() ? (object)num.ToLong() : num.ToDouble();
            }
            if (obj is NSData)
            {
                return ((NSData)obj).Bytes;
            }
            if (obj is NSDate)
            {
                return ((NSDate)obj).Date;
            }
            return obj == null ? null : obj.ToString();
        }
        #endregion

        /// <summary>Passes a .NET string where the library takes a CFStringRef.</summary>
        internal class CFStringMarshaler : ICustomMarshaler
        {
            private static readonly CFStringMarshaler instance = new CFStringMarshaler();

            public static ICustomMarshaler GetInstance(string cookie)
            {
                return instance;
            }

            public IntPtr MarshalManagedToNative(object managedObj)
            {
                return managedObj == null ? IntPtr.Zero : StringToCFString((string)managedObj);
            }

            public void CleanUpNativeData(IntPtr pNativeData)
            {
                if (pNativeData != IntPtr.Zero)
                {
                    CFRelease(pNativeData);
                }
            }

            public object MarshalNativeToManaged(IntPtr pNativeData)
            {
                return CFStringToString(pNativeData);
            }

            public void CleanUpManagedData(object managedObj)
            {
            }

            public int GetNativeDataSize()
            {
                return IntPtr.Size;
            }
        }
    }
}
