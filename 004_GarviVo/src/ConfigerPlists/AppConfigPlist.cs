/*
 * Keeps one device's app export and import settings and mirrors them in a binary plist on the
 * device, inside a folder under the device's control path. The constructor builds matching device
 * and local temp paths, creating both folders, then loads any stored file into the properties.
 * Keys missing from the file fall back to defaults. CreateConfigFile writes the values passed to
 * it, not the current properties, to the local temp file, uploads it over the device copy and
 * deletes the temp file. It never updates the properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;

namespace GarviVo.ConfigerPlists
{
    public class AppConfigPlist
    {
        /// <summary>
        /// One file name serves both the device copy and the local temp copy, so the two paths
        /// differ only in their folder.
        /// </summary>
        readonly string ConfigName = "calriVioAppConfig.plist";
        readonly string DeviceConfigPath = "calriVioConfig";
        /// <summary>
        /// Holds the full device path once the constructor has run; stays empty when the
        /// constructor gets a null pod.
        /// </summary>
        string configDevicePath = "";
        /// <summary>
        /// The local temp path, built like the device path but under the session's temp folder.
        /// </summary>
        string configLocalPath = "";
        IPod ipod;

        /// <summary>
        /// Unlike the flags, the three export types have no initializer, so without a stored file
        /// they hold the enum's zero value; a stored file that lacks the key sets All instead.
        /// </summary>
        IPhoneConnector.ArchiveTypeEnum _appExportToiTunesType;
        public IPhoneConnector.ArchiveTypeEnum AppExportToiTunesType
        {
            get { return _appExportToiTunesType; }
            set { _appExportToiTunesType = value; }
        }

        IPhoneConnector.ArchiveTypeEnum _appExportToPCType;
        public IPhoneConnector.ArchiveTypeEnum AppExportToPCType
        {
            get { return _appExportToPCType; }
            set { _appExportToPCType = value; }
        }

        IPhoneConnector.ArchiveTypeEnum _appExportToDeviceType;
        public IPhoneConnector.ArchiveTypeEnum AppExportToDeviceType
        {
            get { return _appExportToDeviceType; }
            set { _appExportToDeviceType = value; }
        }

        /// <summary>
        /// These initial values match the defaults ParseConfigFile applies for missing keys: import
        /// just data and upgrade on, downgrade off.
        /// </summary>
        bool _isAppImportJustData = true;
        public bool IsAppImportJustData
        {
            get { return _isAppImportJustData; }
            set { _isAppImportJustData = value; }
        }

        bool _isAppUpgrade = true;
        public bool IsAppUpgrade
        {
            get { return _isAppUpgrade; }
            set { _isAppUpgrade = value; }
        }

        bool _isAppDowngrade = false;
        public bool IsAppDowngrade
        {
            get { return _isAppDowngrade; }
            set { _isAppDowngrade = value; }
        }

        /// <summary>
        /// Without a pod no paths are built and nothing is loaded, so every setting keeps its
        /// initial value.
        /// </summary>
        public AppConfigPlist(IPod pod)
        {
            this.ipod = pod;
            if (ipod != null)
            {
                // The variable first names the folder so it can be created, then gets the file
                // name appended; the local path below is built the same two-step way.
                configDevicePath = Path.Combine(ipod.FileSystem.IPodControlPath, DeviceConfigPath);
                if (!ipod.FileSystem.DirectoryExists(configDevicePath))
                    ipod.FileSystem.CreateDirectory(configDevicePath);
                configDevicePath = Path.Combine(configDevicePath, ConfigName);

                configLocalPath = Path.Combine(ipod.Session.TempFilesPath, DeviceConfigPath);
                if (!Directory.Exists(configLocalPath))
                    Directory.CreateDirectory(configLocalPath);

                configLocalPath = Path.Combine(configLocalPath, ConfigName);

                // Loading runs only after both folders exist, because ParseConfigFile copies into
                // the local path.
                ParseConfigFile();
            }
        }

        public void CreateConfigFile(IPhoneConnector.ArchiveTypeEnum ExportToiTunesType, IPhoneConnector.ArchiveTypeEnum ExportToPCType, 
            IPhoneConnector.ArchiveTypeEnum ExportToDeviceType, bool IsImportJustData,bool IsUpgrade,bool IsDowngrade)
        {
            // All settings sit under one root key, and ParseConfigFile looks up the same root and
            // leaf names; each value is stored as its ToString text, such as "ApplicationOnly" or
            // "True".
            Dictionary<string, object> tempDic = new Dictionary<string, object>();
            Dictionary<string, object> appConfigDic = new Dictionary<string, object>();
            appConfigDic.Add("AppExportToiTunesType", ExportToiTunesType.ToString());
            appConfigDic.Add("AppExportToPCType", ExportToPCType.ToString());
            appConfigDic.Add("AppExportToDeviceType", ExportToDeviceType.ToString());
            appConfigDic.Add("IsAppImportJustData", IsImportJustData.ToString());
            appConfigDic.Add("IsAppUpgrade", IsUpgrade.ToString());
            appConfigDic.Add("IsAppDowngrade", IsDowngrade.ToString());            
            tempDic.Add("calriVioAppConfig", appConfigDic);

            if (ipod != null)
            {
                PListReadWrite.writeBinary(tempDic,configLocalPath);
                FileInfo fileInfo = new FileInfo(configLocalPath);
                // The device copy is replaced only when the local write left a non-empty file, so
                // an empty write keeps the previous device file.
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    // Any existing device file is deleted first so the copy lands on a free path.
                    if (ipod.FileSystem.FileExists(configDevicePath))
                        ipod.FileSystem.DeleteFile(configDevicePath);
                    ipod.FileSystem.CopyFileToDevice(configLocalPath, configDevicePath);
                    try
                    {
                        // Failure to delete the temp copy is ignored; the upload has already
                        // happened.
                        System.IO.File.Delete(configLocalPath);
                    }
                    catch
                    {
                    }
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Copies the device file to the local temp path and reads it there; it relies on ipod
        /// being non-null, which the constructor ensures. Without a device file nothing changes.
        /// </summary>
        void ParseConfigFile()
        {
            if (ipod.FileSystem.FileExists(configDevicePath))
            {
                ipod.FileSystem.CopyFileFromDevice(configDevicePath, configLocalPath);
                try
                {
                    // Any exception while reading or casting, such as a root that isn't a
                    // dictionary, is swallowed, and settings assigned before the failure keep
                    // their new values.
                    Dictionary<string, object> tempDic = (Dictionary<string, object>)PListReadWrite.readPlist(configLocalPath);
                    Dictionary<string, object> appConfigDic = null;
                    if (tempDic != null && tempDic.Count > 0)
                    {
                        if (tempDic.ContainsKey("calriVioAppConfig"))
                            appConfigDic = (Dictionary<string, object>)tempDic["calriVioAppConfig"];
                        if (appConfigDic != null && appConfigDic.Count > 0)
                        {
                            // Matching uses lower-cased substrings and tests "all" before
                            // "applicationonly": stored "ApplicationOnly" becomes
                            // "applicationonly", which contains no "all", so it maps to
                            // ApplicationOnly, and "DocumentsOnly" to DocumentsOnly; "None" or any
                            // other text maps to None.
                            string checkString = "";
                            if (appConfigDic.ContainsKey("AppExportToiTunesType"))
                            {
                                checkString = appConfigDic["AppExportToiTunesType"].ToString().ToLower();
                                if (checkString.Contains("all"))
                                    AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.All;
                                else if (checkString.Contains("applicationonly"))
                                    AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                                else if (checkString.Contains("documentsonly"))
                                    AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                                else
                                    AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.None;
                            }
                            else
                            {
                                AppExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.All;
                            }
                            if (appConfigDic.ContainsKey("AppExportToPCType"))
                            {
                                checkString = appConfigDic["AppExportToPCType"].ToString().ToLower();
                                if (checkString.Contains("all"))
                                    AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.All;
                                else if (checkString.Contains("applicationonly"))
                                    AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                                else if (checkString.Contains("documentsonly"))
                                    AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                                else
                                    AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.None;
                            }
                            else
                            {
                                AppExportToPCType = IPhoneConnector.ArchiveTypeEnum.All;
                            }
                            if (appConfigDic.ContainsKey("AppExportToDeviceType"))
                            {
                                checkString = appConfigDic["AppExportToDeviceType"].ToString().ToLower();
                                if (checkString.Contains("all"))
                                    AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.All;
                                else if (checkString.Contains("applicationonly"))
                                    AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.ApplicationOnly;
                                else if (checkString.Contains("documentsonly"))
                                    AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.DocumentsOnly;
                                else
                                    AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.None;
                            }
                            else
                            {
                                AppExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.All;
                            }

                            // A flag is true when its lowered text contains "true", so stored
                            // "True" reads as true and anything else as false; a missing key
                            // restores the field initializer's default.
                            if (appConfigDic.ContainsKey("IsAppImportJustData"))
                            {
                                checkString = appConfigDic["IsAppImportJustData"].ToString().ToLower();
                                if (checkString.Contains("true"))
                                    IsAppImportJustData = true;
                                else
                                    IsAppImportJustData = false;
                            }
                            else
                            {
                                IsAppImportJustData = true;
                            }

                            if (appConfigDic.ContainsKey("IsAppUpgrade"))
                            {
                                checkString = appConfigDic["IsAppUpgrade"].ToString().ToLower();
                                if (checkString.Contains("true"))
                                    IsAppUpgrade = true;
                                else
                                    IsAppUpgrade = false;
                            }
                            else
                            {
                                IsAppUpgrade = true;
                            }

                            if (appConfigDic.ContainsKey("IsAppDowngrade"))
                            {
                                checkString = appConfigDic["IsAppDowngrade"].ToString().ToLower();
                                if (checkString.Contains("true"))
                                    IsAppDowngrade = true;
                                else
                                    IsAppDowngrade = false;
                            }
                            else
                            {
                                IsAppDowngrade = false;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
