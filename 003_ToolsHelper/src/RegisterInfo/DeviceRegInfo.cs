/*
 * Keeps per-device usage counters (imports, exports, deletes, app imports and app exports) for a
 * serial number. They are stored in one of three places: the Windows registry through
 * OperatingRegister, a binary plist file, or an INI file. Each store has a root record holding
 * RegDateTime and an encrypted SoftData list shaped "date$$serial$$serial", plus one record per
 * device, named by the encrypted serial, that holds the counters as encrypted decimal text. Every
 * branch follows the same path: a Get method checks the static DeviceRegPool cache, then asks a
 * Check method whether the serial is listed, and either reads the stored counters or writes a
 * zeroed record and caches it. The public writers refresh counters through the matching Get with
 * updatedata true and then store the old value plus count. CustomDESEncode.Key is a static that is
 * set to the hard disk ID before each encrypt or decrypt, so record names and values are always
 * computed with that key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolsHelper.Tool;
using System.Security.Cryptography;
using ToolsHelper.Plist;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// The one instance comes from getInstence, but all working state is held in static fields, so
    /// every branch shares the same cache and the same loaded file data.
    /// </summary>
    public class DeviceRegInfo
    {
        /// <summary>
        /// Created lazily by getInstence. DeviceRegPool, declared next, maps a raw serial number to
        /// its DeviceRegEntity. It is shared by the registry, plist and INI branches, so an entity
        /// cached by one branch is also returned by the others.
        /// </summary>
        private static DeviceRegInfo _instence = null;

        //用于保存设备的BaseInfo信息
        private static Dictionary<string, Object> DeviceRegPool = new Dictionary<string, Object>();
        /// <summary>
        /// Read once, when the type is initialised. The code uses it for IsNeedRegister, the plist
        /// and INI file paths, the app name and the ProgramBaseInfo default counters.
        /// </summary>
        private static SoftwareInfo software = SoftwareInfo.getInstence();
        private DeviceRegInfo() {
            
        }


        public static DeviceRegInfo getInstence()
        {
            if (_instence == null)
            {
                _instence = new DeviceRegInfo();

                return _instence;
            }
            else
                return _instence;
        }

        #region 注册表类型RegeditType.Reg逻辑

        /// <summary>
        /// 根据Key值获取注册到的信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DeviceRegEntity GetDeviceRegInfoByKey(string key, bool updatedata) {
            // When registration is not needed, every lookup yields null. IsRegeditWritable and the
            // registry counter writers treat that null as failure.
            if (software.IsNeedRegister)
            {

                if (DeviceRegPool.ContainsKey(key))
                {
                    // With updatedata, only ImportNum, ExportNum, ImportAppNum and ExportAppNum
                    // are copied from the registry into the cached entity; its serial stays as
                    // cached.
                    if (updatedata)
                    {
                        // The key must be set before ReadDeviceRegBaseInfo encrypts the serial to
                        // find the device's subkey.
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

                        DeviceRegEntity device = null;
                        //单例中存在此设备的信息 则只更新导入导出数
                        device = new DeviceRegEntity();
                        // Reads into a throwaway entity and then copies field by field, so the
                        // cached object is updated in place rather than replaced, and references
                        // callers already hold see the new counts.
                        ReadDeviceRegBaseInfo(key, ref device);
                        (DeviceRegPool[key] as DeviceRegEntity).ImportNum = device.ImportNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ExportNum = device.ExportNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ImportAppNum = device.ImportAppNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ExportAppNum = device.ExportAppNum;
                    }
                    return DeviceRegPool[key] as DeviceRegEntity;
                }
                else
                {
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    DeviceRegEntity device = null;
                    //软件中如果没有，需要在本地启动时署是否在本地已注册
                    if (CheckDeviceExsit(key))
                    {
                        // The serial is listed in SoftData under the current RegDateTime, so its
                        // stored counters are loaded. The ContainsKey guard keeps Add from
                        // throwing on a duplicate key.
                        device = new DeviceRegEntity();
                        ReadDeviceRegBaseInfo(key, ref device);
                        if (device != null && !DeviceRegPool.ContainsKey(key))
                        {
                            //此时将device对象进行保存，以便于操作注册表
                            DeviceRegPool.Add(key, device);
                        }
                    }
                    else
                    {
                        // Unknown serial: a record with zero counters is written and the serial is
                        // appended to the SoftData list. The entity is cached only when the write
                        // reports success, but it is returned in both cases.
                        device = new DeviceRegEntity();
                        device.SerialNumber = key;
                        device.ImportNum = 0;
                        device.ExportNum = 0;
                        device.ImportAppNum = 0;
                        device.ExportAppNum = 0;

                        if (WriteDeviceRegBaseInfo(ref device))
                            DeviceRegPool.Add(key, device);
                    }

                    return device;
                }
            }
            else
                return null;
        }



        /// <summary>
        /// 检查设备是否已经存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool CheckDeviceExsit(string key) {
            // Starts true and is cleared by each failed condition, so a device counts as present
            // only when every test below passes.
            bool rest = true;
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            // RegDateTime and SoftData are read with an empty subkey name. Each is read twice,
            // once for the null test and once for the value; SoftData is decrypted with the key
            // set just above.
            string rDate = OperatingRegister.ReadReg("", RegKeyEnum.RegDateTime.ToString()) != null ?
                OperatingRegister.ReadReg("", RegKeyEnum.RegDateTime.ToString()).ToString() : "";
            //去掉自主注册机制后，给数据加密
            string softdata = OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()) != null ?
               CustomDESEncode.DesDecrypt(OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()).ToString()) : "";
            // A missing date or an empty decrypted list means the serial is not registered.
            if (string.IsNullOrEmpty(rDate))
            {
                rest = false;
            }

            if (string.IsNullOrEmpty(softdata))
            {
                rest = false;
            }


            if (rest)
            {
                // Example: RegDateTime "T" and SoftData decrypting to "T$$A1$$B2" split into
                // ["T","A1","B2"]. The head matches "T", so key "B2" yields true and "C3" yields
                // false. RemoveEmptyEntries drops the empty segments that a doubled "$$" would
                // produce.
                string[] oppositeArr = softdata.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
                if (oppositeArr.Count() > 0)
                {
                    //如果相等说明当前系统已经存在
                    if (rDate == oppositeArr[0])
                    {
                        // Each segment is trimmed and compared with the trimmed key, so
                        // surrounding spaces do not matter. The date head is a segment as well and
                        // takes part in the comparison.
                        rest = oppositeArr.Where(p => p.Trim() == key.Trim()).ToList().Count() > 0;
                    }
                    else
                        rest = false;
                }
                else
                    rest = false;
            }

            return rest;
        }


        /// <summary>
        /// 如果设备存在读取设备的注册
        /// </summary>
        /// <returns></returns>
        private void ReadDeviceRegBaseInfo(string key, ref DeviceRegEntity deviceEntity)
        {


            // The device's subkey is named by the encrypted serial, so this read depends on the
            // caller having set CustomDESEncode.Key first.
            string desKey = CustomDESEncode.DesEncrypt(key);



            //如果设备信息存在
            if (OperatingRegister.IsRegKeyExist(desKey, RegKeyEnum.SerialNumber.ToString()))
            {
                // SerialNumber is stored as plain text; a missing value leaves an empty serial,
                // not the key.
                deviceEntity.SerialNumber = OperatingRegister.ReadReg(desKey, RegKeyEnum.SerialNumber.ToString()) != null ?
                                 OperatingRegister.ReadReg(desKey, RegKeyEnum.SerialNumber.ToString()).ToString() : "";
            }
            else
                deviceEntity.SerialNumber = "";

            // Each counter is stored as encrypted decimal text. A missing value, a failed decrypt
            // or a non-integer result all become -1, so -1 marks an unreadable counter rather than
            // a real count.
            if (OperatingRegister.IsRegKeyExist(desKey, RegKeyEnum.ImportNum.ToString()))
            {
                string tmKey = OperatingRegister.ReadReg(desKey, RegKeyEnum.ImportNum.ToString()) != null ?
                                 OperatingRegister.ReadReg(desKey, RegKeyEnum.ImportNum.ToString()).ToString().Trim() : "";
                try
                {
                    deviceEntity.ImportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                }
                catch
                {
                    deviceEntity.ImportNum = -1;
                }
            }
            else
                deviceEntity.ImportNum = -1;

            if (OperatingRegister.IsRegKeyExist(desKey, RegKeyEnum.ExportNum.ToString()))
            {
                string tmKey = OperatingRegister.ReadReg(desKey, RegKeyEnum.ExportNum.ToString()) != null ?
                                 OperatingRegister.ReadReg(desKey, RegKeyEnum.ExportNum.ToString()).ToString().Trim() : "";
                try
                {
                    deviceEntity.ExportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                }
                catch
                {
                    deviceEntity.ExportNum = -1;
                }
            }
            else
                deviceEntity.ExportNum = -1;

            // The same decoding and -1 rule applies to the delete counter and to the two app
            // counters below.
            if (OperatingRegister.IsRegKeyExist(desKey, RegKeyEnum.DeleteNum.ToString()))
            {
                string tmKey = OperatingRegister.ReadReg(desKey, RegKeyEnum.DeleteNum.ToString()) != null ?
                                 OperatingRegister.ReadReg(desKey, RegKeyEnum.DeleteNum.ToString()).ToString().Trim() : "";
                try
                {
                    deviceEntity.DeleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                }
                catch
                {
                    deviceEntity.DeleteNum = -1;
                }
            }
            else
                deviceEntity.DeleteNum = -1;

            if (OperatingRegister.IsRegKeyExist(desKey, RegKeyEnum.ImportAppNum.ToString()))
            {
                string tmKey = OperatingRegister.ReadReg(desKey, RegKeyEnum.ImportAppNum.ToString()) != null ?
                                 OperatingRegister.ReadReg(desKey, RegKeyEnum.ImportAppNum.ToString()).ToString().Trim() : "";
                try
                {
                    deviceEntity.ImportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                }
                catch
                {
                    deviceEntity.ImportAppNum = -1;
                }
            }
            else
                deviceEntity.ImportAppNum = -1;

            if (OperatingRegister.IsRegKeyExist(desKey, RegKeyEnum.ExportAppNum.ToString()))
            {
                string tmKey = OperatingRegister.ReadReg(desKey, RegKeyEnum.ExportAppNum.ToString()) != null ?
                                 OperatingRegister.ReadReg(desKey, RegKeyEnum.ExportAppNum.ToString()).ToString().Trim() : "";
                try
                {
                    deviceEntity.ExportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                }
                catch
                {
                    deviceEntity.ExportAppNum = -1;
                }
            }
            else
                deviceEntity.ExportAppNum = -1;



        }

        /// <summary>
        /// 写入设备的注册
        /// </summary>
        /// <param name="deviceEntity"></param>
        private bool WriteDeviceRegBaseInfo(ref DeviceRegEntity deviceEntity)
        {
            // Uses the key the caller set; the encrypted serial names the subkey that receives the
            // new values.
            string desKey = CustomDESEncode.DesEncrypt(deviceEntity.SerialNumber);
            string softdata = OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()) != null ?
               CustomDESEncode.DesDecrypt(OperatingRegister.ReadReg("", RegKeyEnum.SoftData.ToString()).ToString()) : "";

            // If there is no list yet, a new one is headed by the current time in the default
            // local format. RegDateTime gets that same text only when it is absent, so a later
            // CheckDeviceExsit can match the head.
            if (string.IsNullOrEmpty(softdata))
            {
                softdata = DateTime.Now.ToString();
                if (!OperatingRegister.IsRegKeyExist("", RegKeyEnum.RegDateTime.ToString()))
                {
                    OperatingRegister.WriteReg("", RegKeyEnum.RegDateTime.ToString(), softdata);
                }
            }

            //添加序列号用于跟踪
            softdata = softdata + "$$" + deviceEntity.SerialNumber;

            // Example: the list "T$$A1" becomes "T$$A1$$B2" for serial B2 and is stored encrypted.
            // The device values are written only after the root list is stored; the first value
            // write that fails returns false and leaves the values already written in place.
            if (OperatingRegister.WriteReg("", RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(softdata)))
            {
                // The serial is stored in clear text; the five counters that follow are stored
                // encrypted.
                if (!OperatingRegister.WriteReg(desKey, RegKeyEnum.SerialNumber.ToString(), deviceEntity.SerialNumber))
                    return false;

                if (!OperatingRegister.WriteReg(desKey, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportNum.ToString())))
                    return false;

                if (!OperatingRegister.WriteReg(desKey, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportNum.ToString())))
                    return false;

                if (!OperatingRegister.WriteReg(desKey, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.DeleteNum.ToString())))
                    return false;

                if (!OperatingRegister.WriteReg(desKey, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportAppNum.ToString())))
                    return false;

                if (!OperatingRegister.WriteReg(desKey, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportAppNum.ToString())))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 写注册是否成功
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsRegeditWritable(string key)
        {
            // Returns true when the lookup yields an entity. The lookup itself registers an
            // unknown serial with zero counters, so calling this can create a record.
            if (GetDeviceRegInfoByKey(key, false) != null)
                return true;
            else
                return false;
        }
        #endregion


        /// <summary>
        /// 根据注册类型读取已经使用次数
        /// </summary>
        /// <param name="regkey"></param>
        /// <returns></returns>
        public int CheckUsedTime(string serialnumber, RegKeyEnum regkey) {
            // Sets the shared key before encrypting the serial into the subkey name and before
            // CheckDeviceExsit decrypts SoftData.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(serialnumber);
            int usedNum = 0;
            // Only a serial listed in SoftData is read; any other serial yields -1.
            if (CheckDeviceExsit(serialnumber))
            {
                // A missing value is replaced by the text "-1" before decrypting. Any failure in
                // the decrypt or in the integer conversion also yields -1.
                string tmKey = OperatingRegister.ReadReg(keyname, regkey.ToString()) != null ?
                (string)OperatingRegister.ReadReg(keyname, regkey.ToString()) : "-1";
                try
                {
                    usedNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                }
                catch
                {
                    usedNum = -1;
                }

            }
            else
                usedNum = -1;

            return usedNum;
        
        
        }
        #region 级别类型RegeditType.Reg逻辑
        /// <summary>
        /// 更新导入数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool WriteImportNumByKey(string key, int count)
        {
            // All four registry writers share one pattern: set the key, derive the subkey name,
            // refresh the counters from the registry through GetDeviceRegInfoByKey(key, true),
            // then store the stored value plus count.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            // The refresh re-reads the registry, so the increment starts from the stored value,
            // not from a possibly stale cached one. For an unknown serial this call first creates
            // a zeroed record.
            DeviceRegEntity device = GetDeviceRegInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                // Example: a stored ImportNum of 5 with count 3 writes the encrypted text of 8.
                // The cached entity is not changed here; it shows 8 only after the next refresh.
                number = device.ImportNum + count;  //下次加载相应的流程已经写在此处
                return OperatingRegister.WriteReg(keyname, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
            }

            return false;
        }

        /// <summary>
        /// 更新导出数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool WriteExportNumByKey(string key, int count)
        {
            // Same flow as WriteImportNumByKey, applied to the export counter.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                number = device.ExportNum + count;  //下次加载相应的流程已经写在此处

                return OperatingRegister.WriteReg(keyname, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
            }

            return false;
        }

        /// <summary>
        /// 写应用程序的导入数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteImportAppNumByKey(string key, int count)
        {


            // Same flow as WriteImportNumByKey, applied to the app import counter.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                number = device.ImportAppNum + count;  //下次加载相应的流程已经写在此处

                return OperatingRegister.WriteReg(keyname, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
            }

            return false;
        }


        /// <summary>
        /// 写应用程序的导出数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteExportAppNumByKey(string key, int count)
        {
            // Same flow as WriteImportNumByKey, applied to the app export counter.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                number = device.ExportAppNum + count;  //下次加载相应的流程已经写在此处

                return OperatingRegister.WriteReg(keyname, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
            }

            return false;
        }

        #endregion

        #region 数据库类型RegeditType.DB逻辑

        /// <summary>
        /// Path of the backing file for both the plist and the INI branch. The plist lookup
        /// reassigns it on every call, while the INI methods fill it only when it is empty.
        /// </summary>
        private static string RegFilePath = "";
        /// <summary>
        /// The whole plist tree from the last load by ReGetDBDeviceInfo; this is the object that
        /// writeBinary saves back to disk.
        /// </summary>
        private static Dictionary<string, Object> rootDic = null;
        /// <summary>
        /// The app's section inside rootDic, reached as rootDic[calriVio][AppName]. After a load it
        /// is the same dictionary object, so changes made through it land in rootDic and are saved
        /// with it. Before the first load it is an empty standalone dictionary, which every user
        /// treats as no data because each tests Count.
        /// </summary>
        private static Dictionary<string, Object> SoftwareRegPool = new Dictionary<string, Object>();
        /// <summary>
        /// 根据Key值获取注册到的信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public DeviceRegEntity GetDeviceRegDBInfoByKey(string key, bool updatedata)
        {
            // Same flow as the registry lookup, but against the plist file, whose path is fetched
            // again on each call.
            if (software.IsNeedRegister)
            {
                RegFilePath = software.GetRegPlistFilePath();
                if (DeviceRegPool.ContainsKey(key))
                {
                    // Here DeleteNum is refreshed along with the other four counters.
                    if (updatedata)
                    {
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

                        DeviceRegEntity device = null;
                        //单例中存在此设备的信息 则只更新导入导出数
                        device = new DeviceRegEntity();
                        // ReadDBDeviceRegBaseInfo reloads the whole file, which also refreshes
                        // rootDic and SoftwareRegPool for a writer that edits them next.
                        ReadDBDeviceRegBaseInfo(key, ref device);
                        (DeviceRegPool[key] as DeviceRegEntity).ImportNum = device.ImportNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ExportNum = device.ExportNum;
                        (DeviceRegPool[key] as DeviceRegEntity).DeleteNum = device.DeleteNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ImportAppNum = device.ImportAppNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ExportAppNum = device.ExportAppNum;
                    }
                    return DeviceRegPool[key] as DeviceRegEntity;
                }
                else
                {
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    DeviceRegEntity device = null;
                    //软件中如果没有，需要在本地启动时署是否在本地已注册
                    if (CheckDBDeviceExsit(key))
                    {
                        // The serial is listed for the stored date, so its record is read and the
                        // entity cached.
                        device = new DeviceRegEntity();
                        ReadDBDeviceRegBaseInfo(key, ref device);
                        if (device != null && !DeviceRegPool.ContainsKey(key))
                        {
                            //此时将device对象进行保存，以便于操作注册表
                            DeviceRegPool.Add(key, device);
                        }
                    }
                    else
                    {
                        // Unlike the registry branch, a failed write makes this lookup return
                        // null, and nothing is cached.
                        device = new DeviceRegEntity();
                        device.SerialNumber = key;
                        device.ImportNum = 0;
                        device.ExportNum = 0;
                        device.DeleteNum = 0;
                        device.ImportAppNum = 0;
                        device.ExportAppNum = 0;

                        if (WriteDBDeviceRegBaseInfo(ref device))
                            DeviceRegPool.Add(key, device);
                        else
                            device = null;
                    }


                    return device;
                }
            }
            else
                return null;
        }



        /// <summary>
        /// 检查设备是否已经存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool CheckDBDeviceExsit(string key)
        {

            // Starts false and becomes true only after the plist loads and the app section is
            // found. The same date-and-list test as in the registry branch then applies.
            bool rest = false;

            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            // Reloads the file; the loader does not use the key.
            rest = ReGetDBDeviceInfo(key);

            if (rest) {
                // A missing or empty app section counts as not registered.
                if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                {
                    string rDate = "", softdata = "";
                    // Values are cast straight to string. RegDateTime is held in clear text and
                    // SoftData is held encrypted.
                    if (SoftwareRegPool.ContainsKey(RegKeyEnum.RegDateTime.ToString()))
                    {
                        rDate = (string)SoftwareRegPool[RegKeyEnum.RegDateTime.ToString()];
                    }

                    if (SoftwareRegPool.ContainsKey(RegKeyEnum.SoftData.ToString()))
                    {
                        //去掉自主注册机制后，给数据加密
                        softdata = CustomDESEncode.DesDecrypt((string)SoftwareRegPool[RegKeyEnum.SoftData.ToString()]);
                    }



                    if (string.IsNullOrEmpty(rDate))
                    {
                        rest = false;
                    }

                    if (string.IsNullOrEmpty(softdata))
                    {
                        rest = false;
                    }


                    if (rest)
                    {
                        // Example: RegDateTime "T" and SoftData decrypting to "T$$A1" match key
                        // "A1" but not "A2". A head other than "T" gives false whatever the rest
                        // of the list holds.
                        string[] oppositeArr = softdata.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
                        if (oppositeArr.Count() > 0)
                        {
                            //如果相等说明当前系统已经存在
                            if (rDate == oppositeArr[0])
                            {
                                rest = oppositeArr.Where(p => p.Trim() == key.Trim()).ToList().Count() > 0;
                            }
                            else
                                rest = false;
                        }
                        else
                            rest = false;
                    }
                }
                else
                    rest = false;
            }

            return rest;
        }

        /// <summary>
        /// Re-reads the plist on every call and points SoftwareRegPool at
        /// rootDic[calriVio][AppName]. Returns true only when the file exists and both levels are
        /// present. On false neither field is cleared, so SoftwareRegPool can still reference an
        /// earlier load.
        /// </summary>
        private bool ReGetDBDeviceInfo(string key)
        {

            bool rest = false;            
            if (!string.IsNullOrEmpty(RegFilePath) && File.Exists(RegFilePath))
            {
                // The casts assume the plist root and both nested levels are dictionaries; any
                // other shape throws InvalidCastException.
                rootDic = (Dictionary<string, Object>)PListReadWrite.readPlist(RegFilePath);
                if (rootDic != null && rootDic.Count > 0 && rootDic.ContainsKey(RegKeyEnum.calriVio.ToString()))
                {
                    Dictionary<string, Object> pubRootDic = (Dictionary<string, Object>)rootDic[RegKeyEnum.calriVio.ToString()];
                    if (pubRootDic != null && pubRootDic.Count > 0 && pubRootDic.ContainsKey(software.ProgramBaseInfo.AppName.ToString()))
                    {
                        SoftwareRegPool = (Dictionary<string, Object>)pubRootDic[software.ProgramBaseInfo.AppName.ToString()];
                        rest = true;
                    }
                }               
            }


            return rest;
        }

        /// <summary>
        /// 如果设备存在读取设备的注册
        /// </summary>
        /// <returns></returns>
        private void ReadDBDeviceRegBaseInfo(string key, ref DeviceRegEntity deviceEntity)
        {
            // exsit records whether a device record was found and read. If none was found, the
            // fallback at the end fills the entity with the key and -1 counters.
            bool exsit = false;
            string desKey = CustomDESEncode.DesEncrypt(key);
            // The reload refreshes SoftwareRegPool before the device record is looked up.
            if (ReGetDBDeviceInfo(key) && SoftwareRegPool!=null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, Object> deviceRegPool = null;
                if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                {
                    // The device record is keyed by the encrypted serial, so it is found only with
                    // the same CustomDESEncode.Key that was used when it was written.
                    if (SoftwareRegPool.ContainsKey(desKey))
                    {
                        deviceRegPool = (Dictionary<string, Object>)SoftwareRegPool[desKey];
                        if (deviceRegPool.ContainsKey(RegKeyEnum.SerialNumber.ToString()))
                        {
                            deviceEntity.SerialNumber = (string)deviceRegPool[RegKeyEnum.SerialNumber.ToString()];
                        }
                        else
                            deviceEntity.SerialNumber = "";

                        // Same decoding rule as the registry reader: encrypted decimal text, with
                        // -1 for a missing entry or for a failed decrypt or conversion.
                        if (deviceRegPool.ContainsKey(RegKeyEnum.ImportNum.ToString()))
                        {
                            string tmKey = (string)deviceRegPool[RegKeyEnum.ImportNum.ToString()];
                            try
                            {
                                deviceEntity.ImportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                            }
                            catch
                            {
                                deviceEntity.ImportNum = -1;
                            }
                        }
                        else
                            deviceEntity.ImportNum = -1;

                        if (deviceRegPool.ContainsKey(RegKeyEnum.ExportNum.ToString()))
                        {
                            string tmKey = (string)deviceRegPool[RegKeyEnum.ExportNum.ToString()];
                            try
                            {
                                deviceEntity.ExportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                            }
                            catch
                            {
                                deviceEntity.ExportNum = -1;
                            }
                        }
                        else
                            deviceEntity.ExportNum = -1;

                        if (deviceRegPool.ContainsKey(RegKeyEnum.DeleteNum.ToString()))
                        {
                            string tmKey = (string)deviceRegPool[RegKeyEnum.DeleteNum.ToString()];
                            try
                            {
                                deviceEntity.DeleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                            }
                            catch
                            {
                                deviceEntity.DeleteNum = -1;
                            }
                        }
                        else
                            deviceEntity.DeleteNum = -1;

                        if (deviceRegPool.ContainsKey(RegKeyEnum.ImportAppNum.ToString()))
                        {
                            string tmKey = (string)deviceRegPool[RegKeyEnum.ImportAppNum.ToString()];
                            try
                            {
                                deviceEntity.ImportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                            }
                            catch
                            {
                                deviceEntity.ImportAppNum = -1;
                            }
                        }
                        else
                            deviceEntity.ImportAppNum = -1;

                        if (deviceRegPool.ContainsKey(RegKeyEnum.ExportAppNum.ToString()))
                        {
                            string tmKey = (string)deviceRegPool[RegKeyEnum.ExportAppNum.ToString()];
                            try
                            {
                                deviceEntity.ExportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                            }
                            catch
                            {
                                deviceEntity.ExportAppNum = -1;
                            }
                        }
                        else
                            deviceEntity.ExportAppNum = -1;

                        exsit = true;
                    }

                }
            }


            // Fallback for a serial with no record: the key becomes the serial and the counters
            // become -1.
            if (!exsit)
            {

                deviceEntity.SerialNumber = key;
                deviceEntity.ImportNum = -1;
                deviceEntity.ExportNum = -1;
                deviceEntity.ImportAppNum = -1;
                deviceEntity.ExportAppNum = -1;
            }

        }

        /// <summary>
        /// 写入设备的注册
        /// </summary>
        /// <param name="deviceEntity"></param>
        private bool WriteDBDeviceRegBaseInfo(ref DeviceRegEntity deviceEntity)
        {
            // Returns true only after the whole tree has been saved. Every earlier exit, and a
            // save that throws, gives false.
            bool databasereg = false;
            string desKey = CustomDESEncode.DesEncrypt(deviceEntity.SerialNumber);
            // Needs the file to load and the app section to hold at least one entry. A missing
            // file or an empty section gives false, and nothing is created.
            if (ReGetDBDeviceInfo(deviceEntity.SerialNumber) && SoftwareRegPool!=null && SoftwareRegPool.Count>0)
            {
                string softdata = "";
                //企业版只用到
                if (SoftwareRegPool.ContainsKey(RegKeyEnum.SoftData.ToString()))
                {
                    softdata = CustomDESEncode.DesDecrypt((string)SoftwareRegPool[RegKeyEnum.SoftData.ToString()]);
                    if (string.IsNullOrEmpty(softdata))
                    {
                        softdata = DateTime.Now.ToString();
                        if (!SoftwareRegPool.ContainsKey(RegKeyEnum.RegDateTime.ToString()))
                        {
                            SoftwareRegPool.Add(RegKeyEnum.RegDateTime.ToString(), softdata);
                        }
                    }
                }
                else
                {
                    // Without SoftData, a fresh list starts at the current time; the empty
                    // placeholder added here is replaced a few lines below.
                    softdata = DateTime.Now.ToString();
                    SoftwareRegPool.Add(RegKeyEnum.SoftData.ToString(), "");
                }

                //添加序列号用于跟踪
                softdata = softdata + "$$" + deviceEntity.SerialNumber;
                // Example: "T$$A1" becomes "T$$A1$$B2" for serial B2 and is stored encrypted under
                // SoftData.
                SoftwareRegPool[RegKeyEnum.SoftData.ToString()] = CustomDESEncode.DesEncrypt(softdata);

                // The device record holds the plain serial and the five counters as encrypted
                // decimal text.
                Dictionary<string, Object> deviceRegPool = new Dictionary<string, Object>();
                deviceRegPool.Add(RegKeyEnum.SerialNumber.ToString(), deviceEntity.SerialNumber);
                deviceRegPool.Add(RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportNum.ToString()));
                deviceRegPool.Add(RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportNum.ToString()));
                deviceRegPool.Add(RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.DeleteNum.ToString()));
                deviceRegPool.Add(RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportAppNum.ToString()));
                deviceRegPool.Add(RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportAppNum.ToString()));


                // Dictionary.Add throws ArgumentException if a record with this encrypted serial
                // already exists in the section.
                SoftwareRegPool.Add(desKey, deviceRegPool);

                try
                {
                    // Saves the entire rootDic, which contains SoftwareRegPool. If saving throws,
                    // the changes stay only in memory until the next reload replaces them.
                    PListReadWrite.writeBinary(rootDic, RegFilePath);
                    databasereg = true;
                }
                catch
                {
                
                
                }

            }
            return databasereg;
        }

        /// <summary>
        /// 写注册是否成功
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsRegDBWritable(string key)
        {
            // True when the plist lookup yields an entity. As in the registry version, the lookup
            // registers an unknown serial as a side effect.
            if (GetDeviceRegDBInfoByKey(key, false) != null)
                return true;
            else
                return false;
        }
        #endregion


        #region 根据类型提取注册信息ini版
        /// <summary>
        /// Reads one counter from the plist for a listed serial. CheckDBDeviceExsit reloads the
        /// file first, and any missing level or failed decode yields -1.
        /// </summary>
        public int CheckDBUsedTime(string serialnumber, RegKeyEnum regkey)
        {
            // The key must be set before the serial is encrypted into the record name used below.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(serialnumber);
            int usedNum = 0;
            if (CheckDBDeviceExsit(serialnumber))
            {
                if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
                {
                    Dictionary<string, Object> deviceRegPool = null;
                    // keyname is the encrypted serial, computed with the key set above.
                    if (SoftwareRegPool.ContainsKey(keyname))
                    {
                        deviceRegPool = (Dictionary<string, Object>)SoftwareRegPool[keyname];
                        if (deviceRegPool != null && deviceRegPool.Count > 0)
                        {
                            if (deviceRegPool.ContainsKey(regkey.ToString()))
                            {
                                string tmKey = (string)deviceRegPool[regkey.ToString()];
                                try
                                {
                                    usedNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                                }
                                catch
                                {
                                    usedNum = -1;
                                }
                            }
                            else
                                usedNum = -1;
                        }
                        else
                            usedNum = -1;
                    }
                    else
                        usedNum = -1;
                }
                else
                    usedNum = -1;

            }
            else
                usedNum = -1;

            return usedNum;


        }
        /// <summary>
        /// Adds count to the stored import counter in the plist and saves the whole tree. The
        /// refresh through GetDeviceRegDBInfoByKey reloads the file, so SoftwareRegPool points at
        /// fresh data when it is edited.
        /// </summary>
        public bool WriteDBImportNumByKey(string key, int count)
        {
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegDBInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                // Example: a stored ImportNum of 4 with count 2 stores 6. If no entity comes back,
                // number stays 0, and 0 is what is stored.
                number = device.ImportNum + count;  //下次加载相应的流程已经写在此处
            }
            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, Object> deviceRegPool = null;
                // The Dictionary indexer throws KeyNotFoundException when no record has this
                // encrypted name.
                deviceRegPool = (Dictionary<string, Object>)SoftwareRegPool[keyname];
                if (deviceRegPool != null && deviceRegPool.Count > 0)
                {
                    if (deviceRegPool.ContainsKey(RegKeyEnum.ImportNum.ToString()))
                    {
                        // Overwrites or adds the encrypted decimal text. The save below then
                        // writes the whole file, and a save that throws yields false.
                        deviceRegPool[RegKeyEnum.ImportNum.ToString()] = CustomDESEncode.DesEncrypt(number.ToString());
                    }
                    else
                    {
                        deviceRegPool.Add(RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);
                        return true;
                    }
                    catch
                    { 
                    
                    }


                }
            }

            return false;
        }

        /// <summary>
        /// 更新导出数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool WriteDBExportNumByKey(string key, int count)
        {
            // Same flow as WriteDBImportNumByKey, applied to the export counter.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegDBInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                number = device.ExportNum + count;  //下次加载相应的流程已经写在此处
            }
            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, Object> deviceRegPool = null;
                deviceRegPool = (Dictionary<string, Object>)SoftwareRegPool[keyname];
                if (deviceRegPool != null && deviceRegPool.Count > 0)
                {
                    if (deviceRegPool.ContainsKey(RegKeyEnum.ExportNum.ToString()))
                    {
                        deviceRegPool[RegKeyEnum.ExportNum.ToString()] = CustomDESEncode.DesEncrypt(number.ToString());
                    }
                    else
                    {
                        deviceRegPool.Add(RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);
                        return true;
                    }
                    catch
                    {

                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 写应用程序的导入数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteDBImportAppNumByKey(string key, int count)
        {


            // Same flow as WriteDBImportNumByKey, applied to the app import counter.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegDBInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                number = device.ImportAppNum + count;  //下次加载相应的流程已经写在此处
            }
            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, Object> deviceRegPool = null;
                deviceRegPool = (Dictionary<string, Object>)SoftwareRegPool[keyname];
                if (deviceRegPool != null && deviceRegPool.Count > 0)
                {
                    if (deviceRegPool.ContainsKey(RegKeyEnum.ImportAppNum.ToString()))
                    {
                        deviceRegPool[RegKeyEnum.ImportAppNum.ToString()] = CustomDESEncode.DesEncrypt(number.ToString());
                    }
                    else
                    {
                        deviceRegPool.Add(RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);
                        return true;
                    }
                    catch
                    {

                    }
                }
            }



            return false;
        }


        /// <summary>
        /// 写应用程序的导出数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteDBExportAppNumByKey(string key, int count)
        {
            // Same flow as WriteDBImportNumByKey, applied to the app export counter.
            ToolsHelper.Tool.CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string keyname = ToolsHelper.Tool.CustomDESEncode.DesEncrypt(key);
            DeviceRegEntity device = GetDeviceRegDBInfoByKey(key, true);
            int number = 0;
            if (device != null)
            {
                number = device.ExportAppNum + count;  //下次加载相应的流程已经写在此处
            }
            if (SoftwareRegPool != null && SoftwareRegPool.Count > 0)
            {
                Dictionary<string, Object> deviceRegPool = null;
                deviceRegPool = (Dictionary<string, Object>)SoftwareRegPool[keyname];
                if (deviceRegPool != null && deviceRegPool.Count > 0)
                {
                    if (deviceRegPool.ContainsKey(RegKeyEnum.ExportAppNum.ToString()))
                    {
                        deviceRegPool[RegKeyEnum.ExportAppNum.ToString()] = CustomDESEncode.DesEncrypt(number.ToString());
                    }
                    else
                    {
                        deviceRegPool.Add(RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()));
                    }

                    try
                    {
                        PListReadWrite.writeBinary(rootDic, RegFilePath);
                        return true;
                    }
                    catch
                    {

                    }
                }
            }

            return false;
        }
        #endregion

        #region 根据类型提取注册信息
        /// <summary>
        /// INI lookup: the same cache, check, read-or-create flow as the other two branches, run
        /// against the INI file.
        /// </summary>
        public DeviceRegEntity GetDeviceRegIniInfoByKey(string key, bool updatedata)
        {
            if (software.IsNeedRegister)
            {
                // The path is filled only when empty, so a path already set by the plist lookup is
                // kept.
                if (string.IsNullOrEmpty(RegFilePath))
                {
                    RegFilePath = software.GetRegIniFilePath();
                }
                if (DeviceRegPool.ContainsKey(key))
                {
                    // Refreshes all five counters from the INI file into the cached entity.
                    if (updatedata)
                    {
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

                        DeviceRegEntity device = null;
                        //单例中存在此设备的信息 则只更新导入导出数
                        device = new DeviceRegEntity();
                        // ReadIniDeviceRegBaseInfo runs CheckIniDeviceExsit again, and that call
                        // can rewrite or recreate the file.
                        ReadIniDeviceRegBaseInfo(key, ref device);
                        (DeviceRegPool[key] as DeviceRegEntity).ImportNum = device.ImportNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ExportNum = device.ExportNum;
                        (DeviceRegPool[key] as DeviceRegEntity).DeleteNum = device.DeleteNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ImportAppNum = device.ImportAppNum;
                        (DeviceRegPool[key] as DeviceRegEntity).ExportAppNum = device.ExportAppNum;
                    }
                    return DeviceRegPool[key] as DeviceRegEntity;
                }
                else
                {
                    CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    DeviceRegEntity device = null;
                    //软件中如果没有，需要在本地启动时暑是否在本地已注册
                    if (CheckIniDeviceExsit(key))
                    {
                        // The serial is listed, so its section is read and the entity cached.
                        device = new DeviceRegEntity();
                        ReadIniDeviceRegBaseInfo(key, ref device);
                        if (device != null && !DeviceRegPool.ContainsKey(key))
                        {
                            //此时将device对象进行保存，以便于操作注册表
                            DeviceRegPool.Add(key, device);
                        }
                    }
                    else
                    {
                        // An unknown serial, or a file just rebuilt by CheckIniDeviceExsit, gets a
                        // zeroed record. If the file does not exist the write fails, and the
                        // lookup returns null.
                        device = new DeviceRegEntity();
                        device.SerialNumber = key;
                        device.ImportNum = 0;
                        device.ExportNum = 0;
                        device.DeleteNum = 0;
                        device.ImportAppNum = 0;
                        device.ExportAppNum = 0;

                        if (WriteIniDeviceRegBaseInfo(ref device))
                            DeviceRegPool.Add(key, device);
                        else
                            device = null;
                    }

                    return device;
                }
            }
            else
                return null;
        }


        /// <summary>
        /// 检查设备是否已经存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool CheckIniDeviceExsit(string key)
        {

            // Starts true and is cleared by each failed condition. The INI section named after the
            // app holds AppName, RegDateTime and SoftData.
            bool rest = true;
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            string appnamekey = software.ProgramBaseInfo.AppName.ToString();
            string appresult = "";
            // When the stored AppName differs from this app's name, the file is treated as
            // belonging to something else and is rebuilt in the else branch below.
            appresult = CommonTools.GetIniValue(RegFilePath, appnamekey, RegKeyEnum.AppName.ToString());
            if (appresult.Equals(software.ProgramBaseInfo.AppName.ToString()))//如果APP名称相同说明要从此注册表Ini获取信息，否则说明需要从库中去取
            {
                // RegDateTime and SoftData are trimmed before use; SoftData is still encrypted at
                // this point.
                string rDate = CommonTools.GetIniValue(RegFilePath, appnamekey, RegKeyEnum.RegDateTime.ToString()).Trim();
                //去掉自主注册机制后，给数据加密
                string softdata = CommonTools.GetIniValue(RegFilePath, appnamekey, RegKeyEnum.SoftData.ToString()).Trim();
                string decryptsoftdata = "";

                // If DesDecrypt throws, the assignment never happens, so decryptsoftdata is still
                // empty inside the catch. A non-empty SoftData that cannot be decrypted therefore
                // makes the method return true at once.
                try
                {
                    decryptsoftdata = CustomDESEncode.DesDecrypt(softdata);
                }
                catch
                {
                    if (!string.IsNullOrEmpty(softdata) && string.IsNullOrEmpty(decryptsoftdata))
                        return true;
                }

                // A missing date or an empty decrypted list means not registered.
                if (string.IsNullOrEmpty(rDate))
                {
                    rest = false;
                }

                if (string.IsNullOrEmpty(decryptsoftdata))
                {
                    rest = false;
                }


                if (rest)
                {
                    string[] oppositeArr = decryptsoftdata.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries);
                    if (oppositeArr.Count() > 0)
                    {
                        //如果相等说明当前系统已经存在
                        if (rDate != oppositeArr[0] && !string.IsNullOrEmpty(oppositeArr[0]))
                        {
                            // When the list head differs from RegDateTime, RegDateTime is
                            // rewritten to the head instead of failing the check. Example:
                            // RegDateTime "U" with the list "T$$A1" rewrites RegDateTime to "T"
                            // and still reports A1 as present.
                            Win32API.WritePrivateProfileString(appnamekey, RegKeyEnum.RegDateTime.ToString(), oppositeArr[0], RegFilePath);

                        }

                        // Same trimmed membership test as the other branches; the date head is
                        // included in the search.
                        rest = oppositeArr.Where(p => p.Trim() == key.Trim()).ToList().Count() > 0;
                    }
                    else
                        rest = false;
                }
            }
            else
            {
                //说明ini要从此注册表中去取数据
                rest = false;
                // This branch deletes the whole file, dropping every device section, and errors
                // from the delete are ignored. It then writes a fresh app section whose SoftData
                // list holds only the new date, so no serial is listed afterwards.
                try
                {
                    File.Delete(RegFilePath);
                }
                catch
                { 
                }
                
                // The pattern uses hh, a 12-hour hour. The same text is written as RegDateTime
                // and, encrypted, as the only SoftData entry, so the head matches RegDateTime on
                // the next check.
                string rDate = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
                Win32API.WritePrivateProfileString(appnamekey, RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString(), RegFilePath);
                Win32API.WritePrivateProfileString(appnamekey, RegKeyEnum.RegDateTime.ToString(), rDate, RegFilePath);
                Win32API.WritePrivateProfileString(appnamekey, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(rDate), RegFilePath);
            }
            // False from the else branch makes the caller write a zeroed record into the rebuilt
            // file.
            return rest;
        }


        /// <summary>
        /// 如果设备存在读取设备的注册
        /// </summary>
        /// <returns></returns>
        private void ReadIniDeviceRegBaseInfo(string key, ref DeviceRegEntity deviceEntity)
        {
            // Device values live in an INI section named by the encrypted serial.
            string desKey = CustomDESEncode.DesEncrypt(key);
            //区分大小写
            string desRegKey = desKey;
            string tmKey = "";

            // Counters default to the software.ProgramBaseInfo values, not to -1, when a value is
            // empty or cannot be decoded. When the serial is not listed, every field takes those
            // defaults.
            if (CheckIniDeviceExsit(key))
            {
                deviceEntity.SerialNumber = CommonTools.GetIniValue(RegFilePath, desRegKey, RegKeyEnum.SerialNumber.ToString()).Trim();

                // An empty stored serial falls back to the key.
                if (string.IsNullOrEmpty(deviceEntity.SerialNumber))
                {
                    deviceEntity.SerialNumber = key;
                }

                tmKey = CommonTools.GetIniValue(RegFilePath, desRegKey, RegKeyEnum.ImportNum.ToString());
                if (!string.IsNullOrEmpty(tmKey))
                {
                    try
                    {
                        deviceEntity.ImportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                    }
                    catch
                    {
                        deviceEntity.ImportNum = software.ProgramBaseInfo.ImportNum;
                    }
                }
                else
                    deviceEntity.ImportNum = software.ProgramBaseInfo.ImportNum;

                tmKey = CommonTools.GetIniValue(RegFilePath, desRegKey, RegKeyEnum.ExportNum.ToString());
                if (!string.IsNullOrEmpty(tmKey))
                {
                    try
                    {
                        deviceEntity.ExportNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                    }
                    catch
                    {
                        deviceEntity.ExportNum = software.ProgramBaseInfo.ExportNum;
                    }
                }
                else
                    deviceEntity.ExportNum = software.ProgramBaseInfo.ExportNum;

                tmKey = CommonTools.GetIniValue(RegFilePath, desRegKey, RegKeyEnum.DeleteNum.ToString());
                if (!string.IsNullOrEmpty(tmKey))
                {
                    try
                    {
                        deviceEntity.DeleteNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                    }
                    catch
                    {
                        deviceEntity.DeleteNum = software.ProgramBaseInfo.DeleteNum;
                    }
                }
                else
                    deviceEntity.DeleteNum = software.ProgramBaseInfo.DeleteNum;

                tmKey = CommonTools.GetIniValue(RegFilePath, desRegKey, RegKeyEnum.ImportAppNum.ToString());
                if (!string.IsNullOrEmpty(tmKey))
                {
                    try
                    {
                        deviceEntity.ImportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                    }
                    catch
                    {
                        deviceEntity.ImportAppNum = software.ProgramBaseInfo.ImportAppNum;
                    }
                }
                else
                    deviceEntity.ImportAppNum = software.ProgramBaseInfo.ImportAppNum;

                tmKey = CommonTools.GetIniValue(RegFilePath, desRegKey, RegKeyEnum.ExportAppNum.ToString());
                if (!string.IsNullOrEmpty(tmKey))
                {
                    try
                    {
                        deviceEntity.ExportAppNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                    }
                    catch
                    {
                        deviceEntity.ExportAppNum = software.ProgramBaseInfo.ExportAppNum;
                    }
                }
                else
                    deviceEntity.ExportAppNum = software.ProgramBaseInfo.ExportAppNum;

            }
            else
            {
                // Unlisted serial: the key and the program defaults are used, and nothing is
                // written.
                deviceEntity.SerialNumber = key;
                deviceEntity.ImportNum = software.ProgramBaseInfo.ImportNum;
                deviceEntity.ExportNum = software.ProgramBaseInfo.ExportNum;
                deviceEntity.DeleteNum = software.ProgramBaseInfo.DeleteNum;
                deviceEntity.ImportAppNum = software.ProgramBaseInfo.ImportAppNum;
                deviceEntity.ExportAppNum = software.ProgramBaseInfo.ExportAppNum;
            }
        }


        /// <summary>
        /// 写入设备的注册
        /// </summary>
        /// <param name="deviceEntity"></param>
        private bool WriteIniDeviceRegBaseInfo(ref DeviceRegEntity deviceEntity)
        {

            // Writes nothing and returns false when the INI file does not exist. The
            // WritePrivateProfileString results are not checked, so an existing file always gives
            // true.
            if (File.Exists(RegFilePath))
            {
                string desKey = CustomDESEncode.DesEncrypt(deviceEntity.SerialNumber);

                //区分大小写
                string desRegKey = desKey;
                //部份用到了APPName所以没有因为大小写全部改写
                string appkey = software.ProgramBaseInfo.AppName.ToString();
                string rDate = CommonTools.GetIniValue(RegFilePath, appkey, RegKeyEnum.RegDateTime.ToString());
                string softdata = CustomDESEncode.DesDecrypt(CommonTools.GetIniValue(RegFilePath, appkey, RegKeyEnum.SoftData.ToString()));

                // Without a RegDateTime, the current time becomes the registration date and is
                // written at once.
                if (string.IsNullOrEmpty(rDate))
                {
                    rDate = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
                    //统一注册
                    Win32API.WritePrivateProfileString(appkey, RegKeyEnum.RegDateTime.ToString(), rDate, RegFilePath);
                }


                // The list restarts when it is empty or does not begin with RegDateTime. Example:
                // RegDateTime "T" with the list "T$$A1" is kept and becomes "T$$A1$$B2". With
                // "U$$A1" the list restarts at "T" and becomes "T$$B2", so A1 is no longer listed.
                if (string.IsNullOrEmpty(softdata) || !softdata.StartsWith(rDate))
                {
                    softdata = rDate;
                    //incomeUpdate也要写时间，已经存在数据则不需要再次重写了
                    Win32API.WritePrivateProfileString(appkey, RegKeyEnum.RegDateTime.ToString(), softdata, RegFilePath);
                }


                //添加序列号用于跟踪
                softdata = softdata + "$$" + deviceEntity.SerialNumber;
                // The extended list is stored encrypted under the app section.
                Win32API.WritePrivateProfileString(appkey, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(softdata), RegFilePath);





                // The device section stores the plain serial and the encrypted counters; here they
                // carry the zeros set by GetDeviceRegIniInfoByKey.
                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.SerialNumber.ToString(), deviceEntity.SerialNumber, RegFilePath);
                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportNum.ToString()), RegFilePath);
                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportNum.ToString()), RegFilePath);
                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.DeleteNum.ToString()), RegFilePath);
                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ImportAppNum.ToString()), RegFilePath);
                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(deviceEntity.ExportAppNum.ToString()), RegFilePath);
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// 写注册是否成功
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsRegeIniWritable(string key)
        {
            // True when the INI lookup yields an entity. The lookup registers an unknown serial as
            // a side effect, and it can rebuild the file.
            if (GetDeviceRegIniInfoByKey(key, false) != null)
                return true;
            else
                return false;
        }
        #endregion

        #region Ini

        /// <summary>
        /// Reads one counter from the INI file for a listed serial. A missing file, an unlisted
        /// serial, an empty value or a failed decode all yield -1.
        /// </summary>
        public int CheckIniUsedTime(string serialnumber, RegKeyEnum regkey)
        {
            int usedNum = 0;
            if (string.IsNullOrEmpty(RegFilePath))
            {
                RegFilePath = software.GetRegIniFilePath();
            }
            if (File.Exists(RegFilePath))
            {
                // The key must be set before the serial is encrypted into the section name and
                // before the existence check decrypts SoftData.
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                string desKey = CustomDESEncode.DesEncrypt(serialnumber);
                //区分大小写
                string desRegKey = desKey;
                // The existence check can rewrite RegDateTime, or rebuild the file when its
                // AppName does not match.
                if (CheckIniDeviceExsit(serialnumber))
                {
                    string tmKey = CommonTools.GetIniValue(RegFilePath, desRegKey, regkey.ToString());
                    if (string.IsNullOrEmpty(tmKey))
                    {
                        usedNum = -1;
                    }
                    else
                    {
                        try
                        {
                            usedNum = Convert.ToInt32(CustomDESEncode.DesDecrypt(tmKey));
                        }
                        catch
                        {
                            usedNum = -1;
                        }
                    }


                }
                else
                    usedNum = -1;
            }
            else
                usedNum = -1;

            return usedNum;
        }
        /// <summary>
        /// 更新导入数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteIniImportNumByKey(string key, int count)
        {


            // A local SoftwareInfo from getInstence shadows the static field. When IsProSplitFree
            // is set, the method writes nothing and returns false.
            SoftwareInfo software = SoftwareInfo.getInstence();
            if (!software.IsProSplitFree)
            {
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                string desKey = CustomDESEncode.DesEncrypt(key);
                //区分大小写
                string desRegKey = desKey;
                // The refresh reads the stored value, or the ProgramBaseInfo default, so the
                // increment builds on it; a value of -1 blocks the write.
                DeviceRegEntity device = GetDeviceRegIniInfoByKey(key, true);
                int number = 0;
                //比如DeviceRegEntity读取没有异常则device本应该不等于空
                if (device != null && device.ImportNum != -1)
                {
                    // Example: a stored ImportNum of 7 with count 1 writes the encrypted text of 8
                    // into the device section. The method returns true whether or not the INI
                    // write took effect.
                    number = device.ImportNum + count;  //下次加载相应的流程已经写在此处

                    Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()), RegFilePath);

                    return true;
                }


            }

            return false;
        }

        /// <summary>
        /// 更新导出数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool WriteIniExportNumByKey(string key, int count)
        {
            // Same flow as WriteIniImportNumByKey, applied to the export counter, and likewise
            // skipped when IsProSplitFree is set.
            SoftwareInfo software = SoftwareInfo.getInstence();
            if (!software.IsProSplitFree)
            {
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

                string desKey = CustomDESEncode.DesEncrypt(key);
                //区分大小写
                string desRegKey = desKey;
                DeviceRegEntity device = GetDeviceRegIniInfoByKey(key, true);
                int number = 0;
                if (device != null && device.ExportNum != -1)
                {
                    number = device.ExportNum + count;  //下次加载相应的流程已经写在此处

                    Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()), RegFilePath);

                    return true;
                }

            }
            return false;
        }


        /// <summary>
        /// 更新删除数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteIniDeleteNumByKey(string key, int count)
        {
            // Delete counter writer: the same refresh, -1 guard and write as the import writer,
            // but with no IsProSplitFree check.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string desKey = CustomDESEncode.DesEncrypt(key);
            //区分大小写
            string desRegKey = desKey;

            DeviceRegEntity device = GetDeviceRegIniInfoByKey(key, true);
            int number = 0;
            if (device != null && device.DeleteNum != -1)
            {
                number = device.DeleteNum + count;  //下次加载相应的流程已经写在此处

                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()), RegFilePath);

                return true;
            }





            return false;
        }


        /// <summary>
        /// 写应用程序的导入数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteIniImportAppNumByKey(string key, int count)
        {
            // App import writer: the same refresh, -1 guard and write, with no IsProSplitFree
            // check.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string desKey = CustomDESEncode.DesEncrypt(key);
            //区分大小写
            string desRegKey = desKey;

            DeviceRegEntity device = GetDeviceRegIniInfoByKey(key, true);
            int number = 0;
            if (device != null && device.ImportAppNum != -1)
            {
                number = device.ImportAppNum + count;  //下次加载相应的流程已经写在此处

                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()), RegFilePath);

                return true;
            }





            return false;
        }


        /// <summary>
        /// 写应用程序的导出数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool WriteIniExportAppNumByKey(string key, int count)
        {
            // App export writer: the same refresh, -1 guard and write, with no IsProSplitFree
            // check.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            string desKey = CustomDESEncode.DesEncrypt(key);
            //区分大小写
            string desRegKey = desKey;

            DeviceRegEntity device = GetDeviceRegIniInfoByKey(key, true);
            int number = 0;
            if (device != null && device.ExportAppNum != -1)
            {
                number = device.ExportAppNum + count;  //下次加载相应的流程已经写在此处

                Win32API.WritePrivateProfileString(desRegKey, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(number.ToString()), RegFilePath);

                return true;
            }





            return false;
        }
        #endregion


        /// <summary>
        /// Drops the cached entity, so the next lookup in any branch re-checks and re-reads
        /// storage; stored records are untouched. GC.Collect forces a full garbage collection on
        /// every call.
        /// </summary>
        public void DestoryDeviceRegInfoByKey(string key)
        {
            if (DeviceRegPool.ContainsKey(key))
            {
                DeviceRegPool.Remove(key);
            }
            GC.Collect();
        }

    }
}
