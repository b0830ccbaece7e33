/*
 * Keeps three Wi-Fi switches in a small binary property-list file stored in a folder under the
 * device's control directory. The constructor derives a device path and a local temp path that end
 * in the same file name, creating either folder if absent. It then copies the device file down and
 * parses it into the three properties. CreateConfigFile builds a fresh nested dictionary, writes
 * it locally and replaces the device copy. With a null device, paths stay empty, nothing is parsed
 * and nothing is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;


namespace GarviVo.ConfigerPlists
{
    public class WifiConfigPlist
    {
        IPod ipod;

        private readonly string ConfigName = "calriVioWifiConfig.plist";
        private readonly string DeviceConfigPath = "calriVioConfig";

        private string configDevicePath = "";
        private string configLocalPath = "";

        /// <summary>
        /// Each flag stays false until ParseConfigFile finds a convertible value for it.
        /// </summary>
        private bool _enableWifi;
        public bool EnableWifi
        {
            get
            {
                return _enableWifi;
            }
            set
            {
                _enableWifi = value;
            }
        }

        private bool _enableSwitchUSBToWifi;
        public bool EnableSwitchUSBToWifi
        {
            get
            {
                return _enableSwitchUSBToWifi;
            }
            set
            {
                _enableSwitchUSBToWifi = value;
            }
        }

        private bool _enableSwitchWifiToUSB;
        public bool EnableSwitchWifiToUSB
        {
            get
            {
                return _enableSwitchWifiToUSB;
            }
            set
            {
                _enableSwitchWifiToUSB = value;
            }
        }

        public WifiConfigPlist(IPod pod)
        {
            ipod = pod;
            if (ipod != null)
            {
                // The folder must exist before the file name is appended, so the path is combined
                // in two steps: folder first, file second.
                configDevicePath = Path.Combine(ipod.FileSystem.IPodControlPath, DeviceConfigPath);
                if (!ipod.FileSystem.DirectoryExists(configDevicePath))
                {
                    ipod.FileSystem.CreateDirectory(configDevicePath);
                }
                configDevicePath = Path.Combine(configDevicePath, ConfigName);

                // The local copy lives under the session's temp folder and is the staging file for
                // both reading and writing.
                configLocalPath = Path.Combine(ipod.Session.TempFilesPath, DeviceConfigPath);
                if (!Directory.Exists(configLocalPath))
                {
                    Directory.CreateDirectory(configLocalPath);
                }
                configLocalPath = Path.Combine(configLocalPath, ConfigName);

                // Parsing dereferences ipod, so it runs only inside this null check.
                this.ParseConfigFile();

            }
        }

        /// <summary>
        /// The arguments go straight into the file and do not update the three properties. For
        /// example, (true, false, true) writes a root key "calriVioWifiConfig" holding EnableWifi
        /// true, SwitchUSBToWifi false and SwitchWifiToUSB true.
        /// </summary>
        public void CreateConfigFile(bool enableWifi,bool switchUSBToWifi,bool switchWifiToUSB)
        {
            Dictionary<string, object> root = new Dictionary<string, object>();

            Dictionary<string, object> config = new Dictionary<string, object>();
            config.Add("EnableWifi", enableWifi);
            config.Add("SwitchUSBToWifi", switchUSBToWifi);
            config.Add("SwitchWifiToUSB", switchWifiToUSB);

            root.Add("calriVioWifiConfig", config);

            if (ipod != null)
            {
                ToolsHelper.Plist.PListReadWrite.writeBinary(root, this.configLocalPath);
            }

            if (ipod != null)
            {
                FileInfo fi = new FileInfo(configLocalPath);
                // The upload happens only if the local write produced a non-empty file; otherwise
                // the existing device file is left untouched.
                if (fi.Exists && fi.Length > 0)
                {
                    // Any existing device file is deleted first, so the copy always lands on a
                    // free path.
                    if (ipod.FileSystem.FileExists(this.configDevicePath))
                    {
                        ipod.FileSystem.DeleteFile(this.configDevicePath);
                    }
                    ipod.FileSystem.CopyFileToDevice(this.configLocalPath, this.configDevicePath);
                    // The local staging file is removed after upload; a failed delete is ignored
                    // and leaves the temp file in place.
                    try
                    {
                        File.Delete(configLocalPath);
                    }
                    catch { }
                }

            }

            // Forces a full collection on every call, even when no device is set.
            GC.Collect();
        }

        /// <summary>
        /// If the device file is absent, the properties keep their current values. If the root is
        /// empty or lacks the inner dictionary, they are also left as they were. Any exception from
        /// copying or reading is swallowed, and the properties hold whatever was set before the
        /// failure.
        /// </summary>
        private void ParseConfigFile()
        {
            if (ipod.FileSystem.FileExists(this.configDevicePath))
            {
                ipod.FileSystem.CopyFileFromDevice(this.configDevicePath, this.configLocalPath);
                try
                {
                    Dictionary<string, object> dict = PListReadWrite.readPlist(this.configLocalPath) as Dictionary<string, object>;
                    Dictionary<string, object> config = null;
                    if (dict != null && dict.Count > 0)
                    {
                        if (dict.ContainsKey("calriVioWifiConfig"))
                        {
                            config = dict["calriVioWifiConfig"] as Dictionary<string, object>;
                        }
                        if (config != null && config.Count > 0)
                        {
                            if (config.ContainsKey("EnableWifi"))
                            {
                                try
                                {
                                    // Convert.ToBoolean accepts a boolean or a "True"/"False"
                                    // string. Other text throws, and the catch turns that into
                                    // false.
                                    this.EnableWifi = Convert.ToBoolean(config["EnableWifi"]);
                                }
                                catch
                                {
                                    this.EnableWifi = false;
                                }
                            }
                            else
                            {
                                // A missing key is read as false rather than leaving the earlier
                                // value, and the same holds for the next two flags.
                                this.EnableWifi = false;
                            }

                            if (config.ContainsKey("SwitchUSBToWifi"))
                            {
                                try
                                {
                                    this.EnableSwitchUSBToWifi = Convert.ToBoolean(config["SwitchUSBToWifi"]);
                                }
                                catch
                                {
                                    this.EnableSwitchUSBToWifi = false;
                                }
                            }
                            else
                            {
                                this.EnableSwitchUSBToWifi= false;
                            }

                            if (config.ContainsKey("SwitchWifiToUSB"))
                            {
                                try
                                {
                                    this.EnableSwitchWifiToUSB = Convert.ToBoolean(config["SwitchWifiToUSB"]);
                                }
                                catch
                                {
                                    this.EnableSwitchWifiToUSB= false;
                                }
                            }
                            else
                            {
                                this.EnableSwitchWifiToUSB = false;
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
