using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using TransferUI.Utilities;

namespace TransferUI.Model.Entity
{
    /// <summary>
    /// UpdateInfo.xml数据实体类
    /// </summary>
    [XmlRoot("UpdateInfo")]
    public class UpdateInfo
    {
        /// <summary> 应用程序名称 </summary>
        public string AppName { get; set; }

        /// <summary> 应用程序版本 </summary>
        [XmlIgnore]
        public Version AppVersion { get; set; }

        /// <summary> 应用程序版本（XML文本形式） </summary>
        [XmlElement("AppVersion")]
        public string AppVersionText
        {
            get { return AppVersion == null ? null : AppVersion.ToString(); }
            set
            {
                Version version;
                AppVersion = Version.TryParse(value, out version) ? version : new Version();
            }
        }

        /// <summary> 应用程序下载路径 </summary>
        public string UpdateURI { get; set; }

        /// <summary> 发布时间 </summary>
        public DateTime UpdateDateTime { get; set; }

        /// <summary> 版本发布的时间，yyyy-MM-dd HH:mm:ss </summary>
        public DateTime ReleaseDateTime { get; set; }

        /// <summary> 是否必须更新，</summary>
        public bool MustUpdate { get; set; }

        /// <summary> 升级文件描述 </summary>
        public List<ReleaseLog> ReleaseLogList { get; set; }

        /// <summary> 预留字段 </summary>
        public string Remark { get; set; }
    }

    /// <summary>
    /// ReleaseLog Model
    /// </summary>
    public class ReleaseLog
    {
        /// <summary> 日志类型 </summary>
        public string LogType { get; set; }

        /// <summary> 是否显示，true显示，false不显示</summary>
        public bool Display { get; set; }

        /// <summary>日志信息 </summary>
        public string Detail { get; set; }
    }
}
