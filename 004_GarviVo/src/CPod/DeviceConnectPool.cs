/*
 * Keeps one process-wide record of each device's UI loading state, keyed by a string, behind a
 * lazily created single instance. Callers get the instance with getInstence, then add, read,
 * change or drop entries. The dictionary is static, so every caller sees the same entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarviVo.CPod
{
    public class DeviceConnectPool
    {
        static DeviceConnectPool _instence = null; 
        DeviceConnectPool(){ }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static DeviceConnectPool getInstence()
        {
            if (_instence == null)
            {
                _instence = new DeviceConnectPool();
                return _instence;
            }

            return _instence;
        }

        //加载UI结果
        public enum LoadUIResultEnum
        {
            Unhandled = 0,
            Processed = 1,
            NotFound = -1
        }

        static Dictionary<string, LoadUIResultEnum> _deviceConnectPool = new Dictionary<string, LoadUIResultEnum>();
        /// <summary>
        /// An existing key has its state replaced instead of a duplicate being added, so adding the
        /// same key again never throws.
        /// </summary>
        public  void AddDeviceConnectToPool(string key, LoadUIResultEnum result)
        {
            if (!_deviceConnectPool.ContainsKey(key))
            {
                try
                {
                    _deviceConnectPool.Add(key, result);
                }
                catch
                {
                }
            }
            else
            {
                _deviceConnectPool.Remove(key);
                _deviceConnectPool.Add(key, result);
            }

        }

        /// <summary>
        /// An absent key yields NotFound (-1), which is distinct from a stored Unhandled (0).
        /// </summary>
        public  LoadUIResultEnum GetDeviceConnectByKey(string key)
        {
            if (_deviceConnectPool.ContainsKey(key))
            {
                return _deviceConnectPool[key];
            }
            return LoadUIResultEnum.NotFound;

        }

        /// <summary>
        /// Only keys already present are changed; an unknown key is ignored instead of being added.
        /// </summary>
        public  void ModifyDeviceConnectByKey(string key, LoadUIResultEnum result)
        {
            if (_deviceConnectPool.ContainsKey(key))
            {
                _deviceConnectPool[key] = result;
            }
        }

        public  void DestoryDeviceConnectByKey(string key)
        {
            if (_deviceConnectPool.ContainsKey(key))
            {
                _deviceConnectPool.Remove(key);

            }
            // A full garbage collection is forced on every call, even when the key was not
            // present.
            GC.Collect();

        }

    }
}
