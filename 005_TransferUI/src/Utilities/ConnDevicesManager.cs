/*
 * Keeps one shared list of device serial numbers behind a lazily created instance from
 * getInstence, so every caller sees the same list. Adding skips a serial that is already present,
 * and removing drops it. One check method tests for an exact match and the other for a substring.
 * The list starts null and is first created by an add, so every method tests for null or empty
 * before using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransferUI.Utilities
{
    public class ConnDevicesManager
    {
        /// <summary>
        /// Null until the first AddConnDevicesSerialnumber call; the public setter can also replace
        /// it outright.
        /// </summary>
        private List<string> _connDevicesSerialnumberList;//保存连接winsows的设备的序列号

        /// <summary>
        /// 返回连接的设备序列号
        /// </summary>
        public List<string> ConnDevicesSerialnumberList
        {
            get { return _connDevicesSerialnumberList; }
            set { _connDevicesSerialnumberList = value; }
        }

        private static ConnDevicesManager _instence;

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        public static ConnDevicesManager getInstence()
        {

            // The instance is created on the first call and the same object is returned on every
            // later call.
            if (_instence == null)
            {
                _instence = new ConnDevicesManager();

                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 添加连接的设备序列号
        /// </summary>
        public void AddConnDevicesSerialnumber(string Serialnumber)
        {
            // A null or empty list is replaced by a fresh one holding just this serial. Otherwise
            // the serial is appended only when no equal string is found, so the add path never
            // stores the same serial twice.
            if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
            {
                string str = ConnDevicesSerialnumberList.Find(p => p == Serialnumber);
                if (string.IsNullOrEmpty(str))
                {
                    ConnDevicesSerialnumberList.Add(Serialnumber);
                }
            }
            else
            {
                ConnDevicesSerialnumberList = new List<string>();
                ConnDevicesSerialnumberList.Add(Serialnumber);
            }
        }

        /// <summary>
        ///  移除连接的设备序列号
        /// </summary>
        public void RemoveConnDevicesSerialnumber(string Serialnumber)
        {
            if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
            {
                string str = ConnDevicesSerialnumberList.Find(p => p == Serialnumber);
                // Find returns null when nothing matches, so Remove is reached only for a serial
                // that is present.
                if (!string.IsNullOrEmpty(str))
                {
                    ConnDevicesSerialnumberList.Remove(Serialnumber);
                }
            }
        }


        /// <summary>
        /// 检查连接的设备序列号是否已经存在
        /// </summary>
        public bool IsCheckExistSerialnumber(string Serialnumber)
        {
            bool isExist = false;
            if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
            {
                string str = ConnDevicesSerialnumberList.Find(p => p == Serialnumber);
                // Because the found value is tested with IsNullOrEmpty, an empty serial is
                // reported as absent even when an empty string is stored.
                if (!string.IsNullOrEmpty(str))
                {
                    isExist = true;
                }
            }
            return isExist;
        }



        public bool ContainsSerialnumber(string Serialnumber)
        {
            bool isExist = false;
            if (ConnDevicesSerialnumberList != null && ConnDevicesSerialnumberList.Count > 0)
            {
                // Unlike IsCheckExistSerialnumber this is a substring test: asking for "AB12"
                // returns true when "XAB12Y" is stored.
                string str = ConnDevicesSerialnumberList.Find(p => p.Contains(Serialnumber));
                if (!string.IsNullOrEmpty(str))
                {
                    isExist = true;
                }
            }
            return isExist;
        }
    }
}
