/*
 * Keeps one process-wide pool of connected devices in a static dictionary keyed by a trimmed
 * identifier, and callers reach it through the single instance from getInstence. Devices are added
 * or replaced by key, looked up by key or by serial number, listed as objects or as CIPodEntity
 * summaries, and removed one at a time or all at once. Removal calls CloseSync on devices flagged
 * IsAirSync before dropping them, then forces a garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarviVo.CPod
{
    /// <summary>
    /// Function:单例对象缓存多Pod实例管理
    /// </summary>
    public class CIPodManager
    {
        private CIPodManager() { }

        private static CIPodManager _instence = null;
        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static CIPodManager getInstence()
        {
            if (_instence == null) 
            {
                _instence = new CIPodManager();
                return _instence;
            }
            else 
            {
                return _instence;
            }
        }

        #region Property
        /// <summary>
        /// Static, so every caller shares this one pool.
        /// </summary>
        private static Dictionary<string, IPod> CIPodPool = new Dictionary<string, IPod>();
        #endregion
        #region Function

        /// <summary>
        /// add cipod instance to pool
        /// </summary>
        /// <param name="key"></param>
        /// <param name="pod"></param>
        public void AddCIPodToPool(string key, IPod pod)
        {
            // Keys are trimmed on the way in, so " A1 " and "A1" name the same slot.
            if (!string.IsNullOrEmpty(key))
            {
                key = key.Trim();
            }
            if (!CIPodPool.ContainsKey(key))
            {
                // Any exception from Add is swallowed, and the pool is left unchanged.
                try
                {
                    CIPodPool.Add(key, pod);
                }
                catch { }
            }
            else
            {
                // An existing entry is replaced by the new device rather than kept.
                CIPodPool.Remove(key);
                CIPodPool.Add(key, pod);
            }
        }

        public IPod GetCIPodByKey(string key)
        {
            try
            {
                IPod retPod = null;
                if (CIPodPool == null)
                {
                    return retPod;
                }
                // A null or empty key returns null without searching.
                if (!string.IsNullOrEmpty(key)) { key = key.Trim(); }
                else
                { return retPod; }
                if (CIPodPool.ContainsKey(key))
                {
                    retPod = CIPodPool[key];
                }
                else
                {
                    // Fallback when no key matches: the first non-iOS device whose serial number
                    // equals the trimmed key is returned.
                    foreach (KeyValuePair<string, IPod> kv in CIPodPool)
                    {
                        IPod pod = kv.Value;
                        if (pod != null && !pod.DeviceInfo.IsIosDevice && pod.DeviceInfo.SerialNumber == key)
                        { retPod = pod; break; }
                    }
                }
                return retPod;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// destory some CIPod instance from pool,near with Remove
        /// </summary>
        /// <param name="key"></param>
        public void DestoryCIPodByKey(string key)
        {
            // Trimmed as AddCIPodToPool trims it, so the same key finds the entry.
            key = key.Trim();
            if (CIPodPool.ContainsKey(key))
            {
                IPod temp = CIPodPool[key];
                if (temp.DeviceInfo.IsAirSync)
                {
                    temp.CloseSync();
                }
                CIPodPool.Remove(key);
            }
            // Runs a full collection even when the key was not found.
            GC.Collect();
        }

        /// <summary>
        /// destory all instance in the pool
        /// </summary>
        public void DestoryAllCIPod()
        {
            if (CIPodPool != null && CIPodPool.Count() > 0)
            {
                IPod iPod = null;
                foreach (KeyValuePair<string, IPod> kv in CIPodPool)
                {
                    iPod = kv.Value;
                    if (iPod != null && iPod.DeviceInfo.IsAirSync)
                    { iPod.CloseSync(); }
                }
                // The pool is cleared only after every AirSync device in it has had CloseSync
                // called.
                CIPodPool.Clear();
            }
            GC.Collect();
        }

        /// <summary>
        /// get all CIPod instances from pool
        /// </summary>
        /// <returns></returns>
        public List<IPod> GetAllCIPod()
        {
            List<IPod> retList = null;
            // An empty pool gives null rather than an empty list, while GetIPodEntities gives an
            // empty list in that case.
            if (CIPodPool != null && CIPodPool.Count() > 0)
            {
                retList = new List<IPod>();
                foreach (KeyValuePair<string, IPod> kv in CIPodPool)
                {
                    retList.Add(kv.Value);
                }
            }
            return retList;
        }

        /// <summary>
        /// check the key is exist
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool CheckIPodExist(string key)
        {
            if (CIPodPool.ContainsKey(key.Trim()))
            { return true; }
            else
            { return false; }
        }

        #region 获取iPod实例的表示实体

        public List<CIPodEntity> GetIPodEntities()
        {
            List<CIPodEntity> retEntity = new List<CIPodEntity>();
            if (CIPodPool != null && CIPodPool.Count() > 0)
            {
                foreach (KeyValuePair<string, IPod> kv in CIPodPool)
                {
                    // Builds one summary per pool entry: Indetify holds the pool key, and
                    // IsMusicDBReady is true when the device's ITunesDB is non-null.
                    CIPodEntity entity = new CIPodEntity()
                    {
                        Indetify = kv.Key,
                        DeviceName = kv.Value.DeviceInfo.DeviceName,
                        IsIosDevice = kv.Value.DeviceInfo.IsIosDevice,
                        IsWifiConnection = kv.Value.DeviceInfo.IsWifiConnection,
                        IsMusicDBReady = kv.Value.ITunesDB != null ? true : false,
                        IsUIShow = kv.Value.UIDisplay,
                        SerialNumber = kv.Value.DeviceInfo.SerialNumber,
                    };
                    retEntity.Add(entity);
                }
            }
            return retEntity;
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// iPod entity
    /// </summary>
    public class CIPodEntity
    {
        public string Indetify;//标识
        public string DeviceName;//iPod名称
        public bool IsIosDevice;//是否是IOS设备
        public bool IsWifiConnection;//是否无线连接
        public bool IsMusicDBReady;//musicdb信息ok
        public bool IsUIShow;//显示
        public string SerialNumber;//序列号
    }
}
