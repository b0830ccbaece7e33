/*
 * Keeps ringtone conversion settings (a start second, a RingtoneSizeEnum value and the AllSkip
 * flag) in a binary plist on the device under the IPod control folder. Every read and write goes
 * through a local copy in the session temp folder. The constructor builds both paths, creating any
 * missing folders, and then loads a file already on the device into the properties.
 * CreateConfigFile writes its arguments locally, replaces the device file with that copy and
 * removes the local one; it does not change the properties themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.Plist;
using System.IO;

namespace GarviVo.Converter.DeviceConfig
{
    public class RingtoneConfigPlist
    {
        /// <summary>
        /// Device whose file system holds the config; when null, both paths stay empty and nothing
        /// is loaded.
        /// </summary>
        IPod ipod;
        readonly string ConfigName = "RingtoneConvertConfig.plist";
        readonly string DeviceConfigPath = "calriVioConfig";
        /// <summary>
        /// Full device path of the plist, set by the constructor; configLocalPath is the matching
        /// file in the session temp folder that every transfer passes through.
        /// </summary>
        string configDevicePath = "";
        string configLocalPath = "";

        /// <summary>
        /// Stays 0 unless a loaded file holds a StartTime that converts to a double.
        /// </summary>
        double _startSecond = 0;
        public double StartSecond
        {
            get
            {
                return _startSecond;
            }
            set
            {
                _startSecond = value;
            }
        }

        /// <summary>
        /// Also the value ParseConfigFile falls back to when the stored size is missing or not
        /// recognised.
        /// </summary>
        RingtoneSizeEnum _convertSize = RingtoneSizeEnum.Sec40;
        public RingtoneSizeEnum ConvertSize
        {
            get
            {
                return _convertSize;
            }
            set
            {
                _convertSize = value;
            }
        }

        private bool _allSkip = false;
        public bool AllSkip
        {
            get
            {
                return _allSkip;
            }
            set
            {
                _allSkip = value;
            }
        }


        public RingtoneConfigPlist(IPod pod)
        {
            ipod = pod;
            if (ipod != null)
            {
                configDevicePath = System.IO.Path.Combine(ipod.FileSystem.IPodControlPath, DeviceConfigPath);
                if (!ipod.FileSystem.DirectoryExists(configDevicePath))
                {
                    ipod.FileSystem.CreateDirectory(configDevicePath);
                }
                // The folder is created before the file name is appended, giving
                // IPodControlPath/calriVioConfig/RingtoneConvertConfig.plist.
                configDevicePath = System.IO.Path.Combine(configDevicePath, ConfigName);

                configLocalPath = System.IO.Path.Combine(ipod.Session.TempFilesPath, DeviceConfigPath);
                if (!System.IO.Directory.Exists(configLocalPath))
                {
                    System.IO.Directory.CreateDirectory(configLocalPath);
                }
                configLocalPath = System.IO.Path.Combine(configLocalPath, ConfigName);

                // Runs last because it reads through both paths built above.
                ParseConfigFile();
            }
        }

        /// <summary>
        /// Saves the arguments as one nested dictionary under the RingtoneConvertConfig key, the
        /// shape ParseConfigFile expects; the size is stored as its enum name so the parser's
        /// substring match finds it again.
        /// </summary>
        public void CreateConfigFile(double StartSec, RingtoneSizeEnum Size,bool KeepSkip)
        {
            var config = new Dictionary<string, object>();
            var ringtone = new Dictionary<string, object>();

            ringtone.Add("StartTime",StartSec);
            ringtone.Add("RingtoneSize",Size.ToString());
            ringtone.Add("AllSkip", KeepSkip);

            config.Add("RingtoneConvertConfig", ringtone);

            if (ipod != null)
            {
                PListReadWrite.writeBinary(config, configLocalPath);

                FileInfo iFile = new FileInfo(configLocalPath);
                // Uploads only when the write left a non-empty file; an existing device copy is
                // deleted first so the copy does not meet a file already in place.
                if (iFile.Exists && iFile.Length > 0)
                {
                    if (ipod.FileSystem.FileExists(configDevicePath))
                    {
                        ipod.FileSystem.DeleteFile(configDevicePath);
                    }
                    ipod.FileSystem.CopyFileToDevice(configLocalPath, configDevicePath);

                    // A failed local cleanup is ignored, since the device copy has already been
                    // written.
                    try
                    {
                        File.Delete(configLocalPath);
                    }
                    catch { }
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Copies the device file to the local path and reads it; if the file is absent or any step
        /// throws, the properties keep their current values.
        /// </summary>
        void ParseConfigFile()
        {
            if (ipod.FileSystem.FileExists(configDevicePath))
            {
                ipod.FileSystem.CopyFileFromDevice(configDevicePath, configLocalPath);
                try
                {
                    var confPlist = (Dictionary<string, object>)PListReadWrite.readPlist(configLocalPath);
                    Dictionary<string, object> confRingtone = null;

                    if (confPlist != null && confPlist.Count > 0)
                    {
                        if (confPlist.ContainsKey("RingtoneConvertConfig"))
                        {
                            confRingtone = (Dictionary<string, object>)confPlist["RingtoneConvertConfig"];
                        }

                        if (confRingtone != null && confRingtone.Count > 0)
                        {
                            string tmpStr = "";

                            if (confRingtone.ContainsKey("StartTime"))
                            {
                                try
                                {
                                    // A value that does not convert leaves StartSecond unchanged,
                                    // and so does a missing key, unlike the other two settings.
                                    StartSecond = Convert.ToDouble(confRingtone["StartTime"]);
                                }
                                catch { }
                            }

                            if (confRingtone.ContainsKey("RingtoneSize"))
                            {
                                // Matched by lower-case substring, so a stored "Sec25" or "SEC25"
                                // both give Sec25; any other text falls back to Sec40.
                                tmpStr = confRingtone["RingtoneSize"].ToString().ToLower();
                                if (tmpStr.Contains("sec40"))
                                {
                                    ConvertSize = RingtoneSizeEnum.Sec40;
                                }
                                else if (tmpStr.Contains("sec25"))
                                {
                                    ConvertSize = RingtoneSizeEnum.Sec25;
                                }
                                else if (tmpStr.Contains("secrest"))
                                {
                                    ConvertSize = RingtoneSizeEnum.SecRest;
                                }
                                else
                                {
                                    ConvertSize = RingtoneSizeEnum.Sec40;
                                }
                            }
                            else
                            {
                                ConvertSize = RingtoneSizeEnum.Sec40;
                            }

                            if(confRingtone.ContainsKey("AllSkip")){
                                try
                                {
                                    AllSkip = Convert.ToBoolean(confRingtone["AllSkip"]);
                                }
                                catch { }
                            }
                            else
                            {
                                // A missing AllSkip key resets the flag to false, while a value
                                // that fails to convert keeps the earlier setting.
                                AllSkip = false;
                            }
                        }
                    }
                }
                catch { }
            }
        }

    }
}
