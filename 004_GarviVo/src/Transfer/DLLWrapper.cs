/*
 * Loads a native library by its Windows name and looks up its exports (kernel32's LoadLibrary,
 * GetProcAddress and FreeLibrary). The caller keeps the module handle in an int.
 */
using System;
using System.Runtime.InteropServices;

namespace GarviVo.Transfer
{
    public static class DLLWrapper
    {
        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Ansi)]
        private static extern int NativeLoadLibrary(string lpFileName);

        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr NativeGetProcAddress(int hModule, string lpProcName);

        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        private static extern int NativeFreeLibrary(int hModule);

        /// <summary>Returns the module handle, or 0 when the library can't be loaded.</summary>
        public static int LoadLibrary(string fileName)
        {
            return NativeLoadLibrary(fileName);
        }

        /// <summary>Address of an exported function or variable, or IntPtr.Zero.</summary>
        public static IntPtr GetFunctionAddress(int handle, string name)
        {
            return NativeGetProcAddress(handle, name);
        }

        public static void FreeLibrary(int handle)
        {
            NativeFreeLibrary(handle);
        }
    }
}
