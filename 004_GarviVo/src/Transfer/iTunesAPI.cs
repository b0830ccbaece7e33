/*
 * P/Invoke table of the iOS 5+ sync host (AirTrafficHost.dll: ATHostConnection*, ATCFMessage*)
 * and of the CoreFoundation.dll calls that build and read its messages, plus the unpacking of an
 * embedded resource that UtilTools uses. Connections and messages
 * are kept in ints, as the callers hold them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GarviVo.Transfer
{
    public static unsafe class iTunesAPI
    {
        private const string AirTrafficHost = "AirTrafficHost.dll";
        private const string CoreFoundation = "CoreFoundation.dll";
        private const uint kCFStringEncodingUTF8 = 0x08000100;

        #region AirTrafficHost

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionCreateWithLibrary(void* libraryId, void* deviceId, int options);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionRetain(int connection);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATHostConnectionRelease(int connection);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATHostConnectionInvalidate(int connection);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionReadMessage(int connection);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendPowerAssertion(int connection, void* value);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendHostInfo(int connection, void* hostInfo);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendSyncRequest(int connection, void* dataclasses, void* anchors, void* hostInfo);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendMetadataSyncFinished(int connection, void* syncTypes, void* anchors);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendAssetCompleted(int connection, void* assetId, void* dataclass, void* path);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATHostConnectionSendFileError(int connection, void* assetId, void* dataclass, int error);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATHostConnectionSendSyncFailed(int connection, int error);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATCFMessageGetName(int message);

        [DllImport(AirTrafficHost, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATCFMessageGetParam(int message, IntPtr key);

        #endregion

        #region CoreFoundation

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] text, uint encoding);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFStringGetLength(IntPtr text);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CFStringGetCString(IntPtr text, byte[] buffer, int size, uint encoding);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFNumberCreate(int allocator, int type, void* value);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDataGetBytePtr(void* data);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFDictionaryCreateMutable(int allocator, int capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionarySetValue(void* dictionary, void* key, void* value);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFDictionaryAddValue(void* dictionary, void* key, void* value);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFDictionaryGetValue(void* dictionary, IntPtr key);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CFDictionaryContainsKey(IntPtr dictionary, void* key);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CFArrayCreateMutable(int allocator, int capacity, void* callBacks);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFArrayAppendValue(void* array, void* value);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFArrayGetCount(IntPtr array);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CFArrayGetValueAtIndex(void* array, int index);

        /// <summary>A new CFString holding the text (UTF-8).</summary>
        public static IntPtr StringToCFString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes((text ?? "") + "\0");
            return CFStringCreateWithCString(IntPtr.Zero, bytes, kCFStringEncodingUTF8);
        }

        /// <summary>The text of a CFString; empty for a null reference.</summary>
        public static string CFStringRefToString(IntPtr cfString)
        {
            if (cfString == IntPtr.Zero)
            {
                return "";
            }
            // a UTF-16 unit takes at most 3 UTF-8 bytes
            byte[] buffer = new byte[CFStringGetLength(cfString) * 3 + 1];
            if (!CFStringGetCString(cfString, buffer, buffer.Length, kCFStringEncodingUTF8))
            {
                return "";
            }
            return Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
        }

        #endregion

        /// <summary>
        /// Writes the embedded resource resourceName of this assembly to tempPath\fileName and
        /// returns that path; nothing is written when the assembly holds no such resource.
        /// </summary>
        public static string LoadResource(string tempPath, string resourceName, string fileName)
        {
            string target = Path.Combine(tempPath, fileName);
            using (Stream resource = typeof(iTunesAPI).Assembly.GetManifestResourceStream(resourceName))
            {
                if (resource != null)
                {
                    Directory.CreateDirectory(tempPath);
                    using (Stream file = File.Create(target))
                    {
                        resource.CopyTo(file);
                    }
                }
            }
            return target;
        }
    }
}
