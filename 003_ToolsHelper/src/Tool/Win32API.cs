/*
 * Declarations of the Windows API functions the helpers call: the kernel32 INI-file functions that
 * hold ConfigReg.ini and the per-device trial counters, the netapi32 account list and the advapi32
 * user name. Is64Bit tells whether the operating system is 64-bit.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolsHelper.Tool
{
    public static class Win32API
    {
        /// <summary>
        /// 普通用户帐户
        /// </summary>
        public const int FILTER_NORMAL_ACCOUNT = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_0
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        /// <summary>
        /// 读INI文件
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 写INI文件
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 枚举系统用户
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetUserEnum(string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resume_handle);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// 当前用户名
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        public static extern bool GetUserName(byte[] lpBuffer, int[] nSize);

        /// <summary>
        /// 是否是64位系统
        /// </summary>
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
