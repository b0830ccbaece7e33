/*
 * Defines the byte-packed device pointer and message pair that native code passes by reference to
 * a cdecl notification callback.
 */
using System;
using System.Runtime.InteropServices;

namespace IPhoneConnector
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AMDeviceNotificationCallbackInfo
    {
        internal IntPtr dev_ptr;
        public NotificationMessage msg;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callback_info);
}
