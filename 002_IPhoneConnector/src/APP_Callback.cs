/*
 * Declares a cdecl callback that native code calls with one raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace IPhoneConnector
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void APP_Callback(IntPtr callback_info);
}
