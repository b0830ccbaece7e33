/*
 * Wraps one registry key: a sub-key path under one of the root keys of RegDomain. It tests, reads,
 * writes and deletes the values of that key and deletes sub-keys. Every failure is logged and answered
 * with false (or null for a read).
 */
using System;
using Microsoft.Win32;
using ToolsHelper.SysLog;

namespace ToolsHelper.Tool
{
    public class Register
    {
        private string _subKey;
        private RegDomain _domain;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="subKey">注册表项路径</param>
        /// <param name="regDomain">注册表根键</param>
        public Register(string subKey, RegDomain regDomain)
        {
            _subKey = subKey.Trim('\\');
            _domain = regDomain;
        }

        /// <summary>
        /// 根键
        /// </summary>
        private RegistryKey GetRootKey()
        {
            switch (_domain)
            {
                case RegDomain.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegDomain.LocalMachine:
                    return Registry.LocalMachine;
                case RegDomain.User:
                    return Registry.Users;
                case RegDomain.CurrentConfig:
                    return Registry.CurrentConfig;
                case RegDomain.PerformanceData:
                    return Registry.PerformanceData;
                default:
                    return Registry.CurrentUser;
            }
        }

        /// <summary>
        /// 注册表项是否存在
        /// </summary>
        public bool IsSubKeyExist()
        {
            try
            {
                using (RegistryKey key = GetRootKey().OpenSubKey(_subKey))
                {
                    return key != null;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("IsSubKeyExist Error," + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 键值是否存在
        /// </summary>
        public bool IsRegeditKeyExist(string name)
        {
            return ReadRegeditKey(name) != null;
        }

        /// <summary>
        /// 读取键值
        /// </summary>
        public object ReadRegeditKey(string name)
        {
            try
            {
                using (RegistryKey key = GetRootKey().OpenSubKey(_subKey))
                {
                    return key == null ? null : key.GetValue(name);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("ReadRegeditKey Error," + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 写入键值，注册表项不存在时创建
        /// </summary>
        public bool WriteRegeditKey(string name, object value)
        {
            try
            {
                using (RegistryKey key = GetRootKey().CreateSubKey(_subKey))
                {
                    key.SetValue(name, value);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("WriteRegeditKey Error," + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除键值
        /// </summary>
        public bool DeleteRegeditKey(string name)
        {
            try
            {
                using (RegistryKey key = GetRootKey().OpenSubKey(_subKey, true))
                {
                    if (key == null || key.GetValue(name) == null)
                    {
                        return false;
                    }
                    key.DeleteValue(name);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("DeleteRegeditKey Error," + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除没有子项的注册表项
        /// </summary>
        public bool DeleteSubKey(string subKey)
        {
            try
            {
                GetRootKey().DeleteSubKey(subKey.Trim('\\'), false);
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("DeleteSubKey Error," + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除注册表项及其所有子项
        /// </summary>
        public bool DeleteSubKeyEx(string subKey)
        {
            try
            {
                GetRootKey().DeleteSubKeyTree(subKey.Trim('\\'), false);
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("DeleteSubKeyEx Error," + ex.Message);
                return false;
            }
        }
    }
}
