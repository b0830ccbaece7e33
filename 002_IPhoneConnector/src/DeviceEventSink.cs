/*
 * Declares a cdecl callback that native code calls with two raw pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace IPhoneConnector
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceEventSink(IntPtr str, IntPtr user);
}
