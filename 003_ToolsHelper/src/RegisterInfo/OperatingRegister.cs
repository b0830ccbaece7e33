/*
 * Wraps the project's Register helper so that every read, write and delete targets a per-user
 * registry path built from a fixed vendor key and the running application's name. It also reads a
 * disk serial number that RegisterClass uses as an encryption key. Each public method creates a
 * new Register for regRoot plus the given subkey in the current-user hive, so no handle is kept
 * between calls. The delete and read methods first check existence through the other helpers, and
 * GetHardDiskID returns a fixed fallback string instead of failing.
 */
using System;
using Microsoft.Win32;
using System.Management;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.RegisterInfo
{
    public class OperatingRegister
    {

        /// <summary>
        /// Computed once, when the type is first used, from SoftwareInfo's current app name. The
        /// path ends in a backslash, so an empty subkey targets the application key itself.
        /// </summary>
        private static readonly string regRoot = @"Software\" + RegKeyEnum.calriVio.ToString() + "" + @"\" + SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString() + @"\"; 

        #region 子项操作

        /// <summary>
        /// 判断子项是否存在
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <returns>true:存在  false:不存在</returns>
        public static bool IsSubKeyExist(string subkey)
        {
            Register register = new Register(regRoot + subkey, RegDomain.CurrentUser);
            return register.IsSubKeyExist();
        }

        #endregion

        #region 键操作

        /// <summary>
        /// 判断键是否存在
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <param name="key">键名称</param>
        /// <returns>true:存在  false:不存在</returns>
        public static bool IsRegKeyExist(string subkey, string key)
        {
            Register register = new Register(regRoot + subkey, RegDomain.CurrentUser);
            if (!register.IsRegeditKeyExist(key))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建键
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <param name="key">键名称</param>
        /// <param name="value">键值</param>
        /// <returns>true:成功 false:失败</returns>
        public static bool WriteReg(string subkey, string key, string value)
        {
            Register register = new Register(regRoot + subkey, RegDomain.CurrentUser);
            if (!register.WriteRegeditKey(key, value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除键
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <param name="key">键名称</param>
        /// <returns>true:成功 false:失败</returns>
        public static bool DeleteRegKey(string subkey, string key)
        {
            // A missing key counts as success: with nothing to delete, the method returns true.
            if (IsRegKeyExist(subkey, key))
            {
                Register rreg = new Register(regRoot + subkey, RegDomain.CurrentUser);
                if (!rreg.DeleteRegeditKey(key))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 删除子项
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <returns>true:成功 false:失败</returns>
        public static bool DeleteRegSubkey(string subkey)
        {
            // Unlike DeleteRegKey, a missing subkey returns false here. The full path is passed
            // both to the constructor and again to DeleteSubKey.
            if (IsSubKeyExist(subkey))
            {
                Register register = new Register(regRoot + subkey, RegDomain.CurrentUser);
                return register.DeleteSubKey(regRoot + subkey);
            }
            return false;
        }

        /// <summary>
        /// 删除子项
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <returns>true:成功 false:失败</returns>
        public static bool DeleteRegSubkeyEx(string subkey)
        {
            if (IsSubKeyExist(subkey))
            {
                Register register = new Register(regRoot + subkey, RegDomain.CurrentUser);
                // Same flow as DeleteRegSubkey, but it calls the Register's DeleteSubKeyEx
                // variant.
                return register.DeleteSubKeyEx(regRoot + subkey);
            }
            return false;
        }

        /// <summary>
        /// 读取键值
        /// </summary>
        /// <param name="subkey">子项名称</param>
        /// <param name="key">键名称</param>
        /// <returns>键值</returns>
        public static object ReadReg(string subkey, string key)
        {
            object keyvalue = null;
            // Returns null when the key is absent, so callers must handle null as well as whatever
            // ReadRegeditKey yields.
            if (IsRegKeyExist(subkey, key))
            {
                Register reg = new Register(regRoot + subkey, RegDomain.CurrentUser);
                keyvalue = reg.ReadRegeditKey(key);
            }
            return keyvalue;
        }

        #endregion

        

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns>硬盘ID</returns>
        public static  string GetHardDiskID()
        {
            try
            {
                // Queries WMI for physical media and keeps only the first object's trimmed
                // SerialNumber.
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");             
                string sDiskSerialNumber = null;                
                foreach (ManagementObject mObject in objSearcher.Get())
                {
                    
                    // If the first object has no SerialNumber value, ToString throws and the catch
                    // below returns the fallback.
                    sDiskSerialNumber = mObject["SerialNumber"].ToString().Trim();
                    break;                    
                }

                // Serials shorter than 8 characters are replaced by the fixed fallback. For
                // example, a 6-character serial yields the constant, while a 12-character one is
                // returned unchanged. The result becomes the DES key, so it must stay the same on
                // a given machine for stored values to decrypt.
                if (string.IsNullOrEmpty(sDiskSerialNumber) || sDiskSerialNumber.Length < 8)
                {
                    return "CalrivioSumBio";
                }
                else
                {
                    return sDiskSerialNumber;
                }
            }
            catch (Exception ex)
            {
                // Any WMI failure, such as an access error, returns the same fallback instead of
                // propagating the exception.
                return "CalrivioSumBio";
            }

        }

         
    }
}
