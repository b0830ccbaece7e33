/*
 * Keeps a device's media conversion settings in a binary plist under the device's control folder,
 * using a copy in the session temp folder as the working file. The constructor builds both paths,
 * creates the device and local folders when needed, and loads any existing settings into the
 * properties. The field defaults (MPEG4, auto size, AAC, high quality) stand whenever the file or
 * a key is missing. CreateConfigFile writes its arguments to the local file, replaces the device
 * file with it and removes the local copy. Setting a property does not write anything to the file;
 * only the arguments passed to CreateConfigFile are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper.Plist;
using System.IO;
using GarviVo.Converter.MediaEntity;
using ToolsHelper.SysLog;

namespace GarviVo.Converter.DeviceConfig
{
    public class ConfigPlist
    {
        /// <summary>
        /// The same file name is used both on the device and in the local temp folder.
        /// </summary>
        private readonly string ConfigName = "calriVioConvertConfig.plist";
        /// <summary>
        /// A folder of this name is created under the device's control path and also under the
        /// session temp folder.
        /// </summary>
        private readonly string DeviceConfigPath = "calriVioConfig";
        private IPod ipod;

        /// <summary>
        /// Both paths stay empty when the constructor gets a null pod; then nothing is loaded and
        /// every property keeps its default.
        /// </summary>
        private string configDevicePath = "";
        private string configLocalPath = "";

        public MediaFormatEnum MediaFormat
        {
            get { return _mediaFormat; }
            set { _mediaFormat = value; }
        }

        public bool AutoSize
        {
            get { return _autoSize; }
            set { _autoSize = value; }
        }

        public MediaFormatEnum AudioFormat
        {
            get { return _audioFormat; }
            set { _audioFormat = value; }
        }

        public bool MediaNoConvert
        {
            get { return _mediaNoConvert; }
            set { _mediaNoConvert = value; }
        }

        public bool AudioNoConvert
        {
            get { return _audioNoConvert; }
            set { _audioNoConvert = value; }
        }

        public QualityTypeEnum Quality
        {
            get { return _quality; }
            set { _quality = value; }
        }

        /// <summary>
        /// These defaults hold until ParseConfigFile finds a recognized value for the matching key.
        /// </summary>
        private MediaFormatEnum _mediaFormat = MediaFormatEnum.MPEG4;
        private bool _autoSize = true;
        private MediaFormatEnum _audioFormat = MediaFormatEnum.AAC;
        private bool _mediaNoConvert = false;
        private bool _audioNoConvert = false;
        private QualityTypeEnum _quality = QualityTypeEnum.HighQuality;
        public ConfigPlist(IPod pod)
        {
            ipod = pod;
            if (ipod != null)
            {

                // The folder is checked and created first, and only then is the path extended to
                // the file itself.
                configDevicePath = Path.Combine(ipod.FileSystem.IPodControlPath, DeviceConfigPath);
                if (!ipod.FileSystem.DirectoryExists(configDevicePath))
                {
                    ipod.FileSystem.CreateDirectory(configDevicePath);
                }
                configDevicePath =Path.Combine(configDevicePath, ConfigName);

                configLocalPath = Path.Combine(ipod.Session.TempFilesPath, DeviceConfigPath);
                if (!Directory.Exists(configLocalPath))
                {
                    Directory.CreateDirectory(configLocalPath);
                }
                configLocalPath =Path.Combine(configLocalPath, ConfigName);
                ParseConfigFile();
            }
        }

        /// <summary>
        /// Enum values are stored by name through ToString, and ParseConfigFile reads them back by
        /// lowercased substring, so H264 is stored as "H264" and matched as "h264".
        /// </summary>
        public void CreateConfigFile(MediaFormatEnum ConvertFormat, bool AutoSize, MediaFormatEnum AudioFormat, QualityTypeEnum Quality)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            Dictionary<string, object> convert = new Dictionary<string, object>();
            convert.Add("MediaFormat", ConvertFormat.ToString());
            convert.Add("AutoSize", AutoSize);
            convert.Add("AudioFormat", AudioFormat.ToString());
            convert.Add("Quality", Quality.ToString());
            info.Add("calriVioConvertConfig", convert);
            // The file is written locally first; the device is changed only if that local file
            // exists and is non-empty.
            if (ipod != null)
            {
                PListReadWrite.writeBinary(info, configLocalPath);
            }

            if (ipod != null)
            {
                FileInfo fInfo = new FileInfo(configLocalPath);
                if (fInfo.Exists && fInfo.Length > 0)
                {
                    // Any existing device file is deleted first, so the copy replaces it.
                    if (ipod.FileSystem.FileExists(configDevicePath))
                    {
                        ipod.FileSystem.DeleteFile(configDevicePath);
                    }
                    ipod.FileSystem.CopyFileToDevice(configLocalPath, configDevicePath);
                    try
                    {
                        // A failure to delete the local copy is ignored, and the device file is
                        // still in place.
                        File.Delete(configLocalPath);
                    }
                    catch
                    { }
                }
            }
            //release memory;
            GC.Collect();
        }

        private void ParseConfigFile()
        {
            bool check;
            // When the device has no file, nothing is read and the defaults remain.
            check = ipod.FileSystem.FileExists(configDevicePath); 
            LogMessager.WriteDebug(string.Format("convert file path is {0}, file exsit {1}", configDevicePath, check));
            if (check)
            {
                ipod.FileSystem.CopyFileFromDevice(configDevicePath, configLocalPath);
                if (File.Exists(configLocalPath))
                {
                    // Any read or cast error is swallowed, and properties already set before the
                    // error keep their new values.
                    try
                    {
                        //using plist read device file information
                        Dictionary<string, object> info = (Dictionary<string, object>)PListReadWrite.readPlist(configLocalPath);

                        Dictionary<string, object> convert = null;

                        if (info != null && info.Count > 0)
                        {
                            if (info.ContainsKey("calriVioConvertConfig"))
                            {
                                convert = (Dictionary<string, object>)info["calriVioConvertConfig"];
                            }
                            if (convert != null && convert.Count > 0)
                            {
                                string Value = "";
                                if (convert.ContainsKey("MediaFormat"))
                                {
                                    Value = convert["MediaFormat"].ToString().ToLower();
                                    LogMessager.WriteDebug(string.Format("Config'MediaFormat is {0}", Value));
                                    // The substring tests run in this order, and unknown text
                                    // falls back to MPEG4, so "H264" lowercases to "h264" and
                                    // selects H264. A missing key leaves the current value.
                                    if (Value.Contains("mpeg4"))
                                    {
                                        MediaFormat = MediaFormatEnum.MPEG4;
                                    }
                                    else if (Value.Contains("h264"))
                                    {
                                        MediaFormat = MediaFormatEnum.H264;
                                    }
                                    else if (Value.Contains("nomediaconvert"))
                                    {
                                        MediaFormat = MediaFormatEnum.noMediaConvert;
                                    }
                                    else
                                    {
                                        MediaFormat = MediaFormatEnum.MPEG4;
                                    }
                                        
                                }

                                // A missing key sets AutoSize to true, while a value that cannot
                                // be converted leaves the current value unchanged.
                                if (convert.ContainsKey("AutoSize"))
                                {
                                    try
                                    {
                                        AutoSize = Convert.ToBoolean(convert["AutoSize"]);
                                    }
                                    catch 
                                    { 
                                    }
                                }
                                else
                                {
                                    AutoSize = true;
                                }

                                if (convert.ContainsKey("AudioFormat"))
                                {
                                    Value = convert["AudioFormat"].ToString().ToLower();
                                    LogMessager.WriteDebug(string.Format("Config'AudioFormat is {0}", Value));
                                    // "aac" is tested before "mp", and any unmatched text falls
                                    // back to AAC. A missing key leaves the current value.
                                    if (Value.Contains("aac"))
                                    {
                                        AudioFormat = MediaFormatEnum.AAC;
                                    }
                                    else if (Value.Contains("mp"))
                                    {
                                        AudioFormat = MediaFormatEnum.MP;
                                    }
                                    else if (Value.Contains("noaudiaconvert"))
                                    {
                                        AudioFormat = MediaFormatEnum.noAudiaConvert;
                                    }
                                    else
                                    {
                                        AudioFormat = MediaFormatEnum.AAC;
                                    }
                                }

                                if (convert.ContainsKey("Quality"))
                                {
                                    Value = convert["Quality"].ToString().ToLower();
                                    LogMessager.WriteDebug(string.Format("Config'Quality is {0}", Value));
                                    // Unrecognized text falls back to HighQuality, while a missing
                                    // key leaves the current value.
                                    if (Value.Contains("highquality"))
                                    {
                                        Quality = QualityTypeEnum.HighQuality;
                                    }
                                    else if(Value.Contains("lowquality"))
                                    {
                                        Quality = QualityTypeEnum.LowQuality;
                                    }
                                    else
                                    {
                                        Quality = QualityTypeEnum.HighQuality;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // This branch is reached when copying from the device did not produce the
                    // local file; the properties keep their current values.
                    LogMessager.WriteDebug(string.Format("local catch file {0} exsit state is {1}", configLocalPath, false)); 
                }
            }
        }

    }
}
