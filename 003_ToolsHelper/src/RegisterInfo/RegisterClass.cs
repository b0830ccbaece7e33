/*
 * Registers a license key and saves the registration data in one of three stores: the per-user
 * registry, a binary plist file, or an INI file. The registry and plist paths match the key
 * against the fixed AppLicenseKey table. WriteRegIniLicence instead decodes the key through
 * AnalyzeLincense and checks the product, device count, deadline and verify mode. Each store
 * records the app name, version, serial and registration time in plain text. The usage counters
 * and a second copy of the time are encrypted with CustomDESEncode, keyed by the disk serial. A
 * rejected key throws an exception with message ITIP022, while some write failures return false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Management;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using System.IO;
using ToolsHelper.KeygenKey;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Plist;
using ToolsHelper.Entity;
using ToolsHelper.Enum;

namespace ToolsHelper.RegisterInfo
{
    public class RegisterClass
    {

        #region Ini

        /// <summary>
        /// Single shared instance, created on the first getInstence call; because the constructor
        /// is private, this is the only way to obtain one.
        /// </summary>
        private static RegisterClass _instence;
        /// <summary>
        /// Captured when the instance is built; WriteRegisterByLicence fetches its own local
        /// reference instead.
        /// </summary>
        private SoftwareInfo software = SoftwareInfo.getInstence();
        private RegisterClass()
        { }
        public static RegisterClass getInstence()
        {
            if (_instence == null)
            {
                _instence = new RegisterClass();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }
       
        #endregion
        /// <summary>
        /// 在注册表中写入软件注册信息
        /// </summary>
        /// <param name="license">序列号</param>
        /// <returns>true:成功 false:失败</returns>
        public bool WriteRegisterByLicence(string license)
        {
            SoftwareInfo software = SoftwareInfo.getInstence();

            string productName = software.AppName;
            string productVer = software.VersionNumber;

            string ProductName = "";
            string ProductType = "";
            // Empty outputs on no match make the name check below fail, which throws ITIP022.
            this.CheckLicence(license, AppLicenseKey.GetAppLicenseKey(), out ProductName, out ProductType);

            if (ProductName == software.ProgramBaseInfo.AppName.ToString())
            {
                DateTime now = DateTime.Now;
                string regTime = now.ToString();

                // Values are written directly under the application key (empty subkey). On any
                // failed write the whole application key is deleted, so no partial registration
                // remains.
                if (!OperatingRegister.WriteReg("", RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString()))  //软件名称
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion))  //软件版本号
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.SerialNumber.ToString(), license))  //序列号
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.RegDateTime.ToString(), regTime))   //注册日期
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                // The DES key must be set before the encrypted counters below are written; it ties
                // the stored values to this machine's disk serial or to the fallback string.
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();


                if (!OperatingRegister.WriteReg("", RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString())))  //已数据导入总次数
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString())))  //已数据导出总次数
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString())))  //已数据删除总次数
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportAppNum.ToString())))  //已数据导入总次数
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }

                if (!OperatingRegister.WriteReg("", RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportAppNum.ToString())))  //已数据导出总次数
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }


                // Encrypts the same regTime string written in plain text under RegDateTime, so
                // both values come from one timestamp.
                if (!OperatingRegister.WriteReg("", RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(regTime)))		//验证文件是否被更改
                {
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
            }
            else
            {
                throw new Exception("ITIP022");
            }

            return true;

        }

        /// <summary>
        /// 在Plist文件中写入软件注册信息
        /// </summary>
        /// <param name="license">序列号</param>
        /// <returns>true:成功 false:失败</returns>
        public bool WriteRegisterDBLicence(string license)
        {
            string productName = software.AppName;
            string productVer = software.VersionNumber;
            // Starts true and becomes false only when the plist already has the vendor dictionary,
            // which is then updated in place rather than added again.
            bool isHasDic = true;
            string ProductName = "";
            string ProductType = "";
            this.CheckLicence(license, AppLicenseKey.GetAppLicenseKey(), out ProductName, out ProductType);
            if (ProductName ==software.ProgramBaseInfo.AppName.ToString())
            {
                Dictionary<string, Object> PlistDic = null;
                string RegPlistFilePath = "";
                RegPlistFilePath = software.GetRegPlistFilePath();
                // A missing plist starts with an empty root dictionary; an existing file is read
                // and cast to a string-keyed dictionary.
                if (System.IO.File.Exists(RegPlistFilePath))
                {
                    PlistDic = (Dictionary<string, Object>)PListReadWrite.readPlist(RegPlistFilePath);
                }
                else
                {
                    PlistDic = new Dictionary<string, Object>();
                }
                if (ProductName == software.ProgramBaseInfo.AppName.ToString())
                {
                    Dictionary<string, Object> calriVioDic = null;
                    // An empty root gets a new vendor dictionary; only an existing calriVio entry
                    // is reused.
                    if (PlistDic != null && PlistDic.Count > 0)
                    {
                        if (PlistDic.ContainsKey(RegKeyEnum.calriVio.ToString()))
                        {
                            isHasDic = false;
                            calriVioDic = (Dictionary<string, Object>)PlistDic[RegKeyEnum.calriVio.ToString()]; 
                        }
                        else
                        {
                            calriVioDic = new Dictionary<string, Object>();
                        }
                    }
                    else
                    {
                        calriVioDic = new Dictionary<string, Object>();
                    }
                    // RegSoftwarBaseInfo adds this app's entry with Dictionary.Add, so registering
                    // into a plist that already holds an entry for this app throws
                    // ArgumentException.
                    RegSoftwarBaseInfo(software, license, ref calriVioDic);
                    if (isHasDic)
                    {
                        PlistDic.Add(RegKeyEnum.calriVio.ToString(), calriVioDic);
                    }
                    // Writes the whole root dictionary back in binary plist form, including any
                    // other entries read from the file.
                    PListReadWrite.writeBinary(PlistDic, RegPlistFilePath);
                }
            }
            else
            {
                throw new Exception("ITIP022");
            }
            return true;
        }

        /// <summary>
        /// 生成软件注册信息
        /// </summary>
        /// <param name="License">序列号</param>
        private void RegSoftwarBaseInfo(SoftwareInfo software, string License, ref Dictionary<string, Object> calriVioDic)
        {

            // Builds the same fields that WriteRegisterByLicence stores in the registry, as one
            // dictionary keyed by RegKeyEnum names, and nests it under the app name in
            // calriVioDic.
            Dictionary<string, Object> appDic = new Dictionary<string, object>();
            DateTime now = DateTime.Now;
            string regTime = now.ToString();

            appDic.Add(RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString());

            appDic.Add(RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion);  //软件版本号
            appDic.Add(RegKeyEnum.SerialNumber.ToString(), License);  //序列号
            appDic.Add(RegKeyEnum.RegDateTime.ToString(), regTime);   //注册日期

            // Set before the encrypted entries, so they use this machine's disk serial or its
            // fallback.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();

            appDic.Add(RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString()));   //已数据导入总次数
            appDic.Add(RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString()));   //已数据导出总次数 
            appDic.Add(RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString()));  //已数据删除总次数 

            appDic.Add(RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportAppNum.ToString()));   //已数据导入总次数
            appDic.Add(RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportAppNum.ToString()));   //已数据导出总次数 


            appDic.Add(RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(regTime));		//验证文件是否被更改

            calriVioDic.Add(software.ProgramBaseInfo.AppName.ToString(), appDic);

        }

        public bool WriteRegIniLicence(string license)
        {
            bool isSuccess = false;
            // Upper-casing first normalises the input. SearchAndReplaceLicense may then return a
            // different key, which replaces the input only when it is non-empty and differs.
            license = license.ToUpper();
            LicenseInfoEntity licenseInfo = null;

            DateTime now = DateTime.Now;
            // Today's date with the time removed, obtained by a round trip through the short date
            // string. For example, 15:30 becomes midnight of the same day, so a deadline on that
            // same day still passes the check below.
            DateTime dt = Convert.ToDateTime(now.ToShortDateString());
            string newLicenseSkye = "";
            newLicenseSkye = SoftwareInfo.SearchAndReplaceLicense(software.ProgramBaseInfo.AppName, license);
            if (!string.IsNullOrEmpty(newLicenseSkye) && !newLicenseSkye.Equals(license))
            {
                license = newLicenseSkye;
            }
            // An empty input key skips decoding and ends in ITIP022 below; a null key fails
            // earlier, at ToUpper.
            if (string.IsNullOrEmpty(license))
            {
                isSuccess = false;
            }
            else
            {
                isSuccess = CheckLicence(license, out licenseInfo);
            }
            if (isSuccess)
            {
                // The decoded license must name this application and allow at least one device;
                // otherwise the result becomes false.
                if (licenseInfo != null && licenseInfo.ProductName.ToString().Equals(software.ProgramBaseInfo.AppName.ToString()) && licenseInfo.AllowActivateDeviceNum > 0)
                {
                    if (licenseInfo.CheckiTunesIOSTimeLimit)
                    {
                        // When the time-limit flag is set, registration is refused only if today
                        // is later than FinallyActivationTimeLimit. That limit must parse as a
                        // date, or Convert throws.
                        if (dt.CompareTo(Convert.ToDateTime(licenseInfo.FinallyActivationTimeLimit)) > 0)
                        {
                            isSuccess = false;
                        }
                    }

                }
                else
                {
                    isSuccess = false;
                }

            }
            if (isSuccess)
            {
                if (licenseInfo.VerifyMode == VerifyEnum.LocalVerify)
                {
                    // Any earlier INI file is deleted first, so entries from a previous
                    // registration do not remain.
                    string fullPathIni = software.GetRegIniFilePath();
                    if (File.Exists(fullPathIni))
                    {
                        File.Delete(fullPathIni);
                    }
                    // hh is the 12-hour clock with no AM/PM marker, so 09:00 and 21:00 on the same
                    // day both render as 09:00:00.
                    string regTime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");

                    string appName = software.ProgramBaseInfo.AppName.ToString();
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString(), fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion, fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.SerialNumber.ToString(), license, fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.RegDateTime.ToString(), regTime, fullPathIni);
                    // Any exception while setting the key is swallowed, and the encrypted writes
                    // below still run.
                    try
                    {
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    }
                    catch (Exception ex)
                    {
                    }


                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString()), fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString()), fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString()), fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportAppNum.ToString()), fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportAppNum.ToString()), fullPathIni);
                    Win32API.WritePrivateProfileString(appName, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(regTime), fullPathIni);

                    // Success is judged only by the INI file existing after all the writes.
                    if (!File.Exists(fullPathIni))
                    {
                        return false;
                    }
                }
                else if (licenseInfo.VerifyMode == VerifyEnum.OnLineVerify)
                {
                    LogMessager.Write("The license is online's license!", LogMessager.LogMessageType.Info);
                    throw new Exception("ITIP022");
                }
                else
                {
                    throw new Exception("ITIP022");
                }
            }
            else
            {
                throw new Exception("ITIP022");
            }
            return true;
        }


        /// <summary>
        /// 检查Licence是否符合要求
        /// </summary>
        /// <param name="license">序列号</param>
        private void CheckLicence(string license, Dictionary<string, Dictionary<string, List<string>>> serialNumberDic, out string ProductName, out string ProductType)
        {
            // Matching is case-insensitive and stops at the first hit across all apps and types. A
            // null or empty license, or no match, yields two empty strings.
            if (!string.IsNullOrEmpty(license))
            {
                foreach (KeyValuePair<string, Dictionary<string, List<string>>> kv in serialNumberDic)
                {
                    foreach (KeyValuePair<string, List<string>> kv1 in kv.Value)
                    {
                        foreach (string s in kv1.Value)
                        {
                            // Both sides are lowered, so a key typed in lower case matches a table
                            // entry stored in upper case.
                            if (license.ToLower() == s.ToLower())
                            {
                                ProductName = kv.Key;
                                ProductType = kv1.Key;
                                return;
                            }
                        }

                    }
                }
            }
            ProductName = "";
            ProductType = "";
        }

        /// <summary>
        /// 检查Licence是否符合要求
        /// </summary>
        /// <param name="License">序列号</param>
        /// <param name="licenseInfo">Licence对象</param>
        private bool CheckLicence(string License, out LicenseInfoEntity licenseInfo)
        {
            bool isSuccess = false;
            // GetLicenseInfo is called only after a successful AnalyzeLicenseInfo on the same
            // shared instance; on failure licenseInfo is set to null.
            AnalyzeLincense _analyzeLincense = AnalyzeLincense.getInstence();
            isSuccess = _analyzeLincense.AnalyzeLicenseInfo(License);
            if (isSuccess)
            {
                licenseInfo = _analyzeLincense.GetLicenseInfo();
            }
            else
            {
                licenseInfo = null;
            }
            return isSuccess;
        }

    }
}
