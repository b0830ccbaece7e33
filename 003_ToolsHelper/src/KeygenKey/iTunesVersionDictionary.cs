/*
 * Maps fixed media-player version strings to two-digit serial codes and back. The private
 * constructor fills the map once, and getInstence creates that single instance the first time it
 * is called, so every lookup reads the same eight entries.
 */
using System;
using System.Collections.Generic;

namespace ToolsHelper.KeygenKey
{   
    public class iTunesVersionDictionary
    {
        #region Singleton
        /// <summary>
        /// 用来存储itune的版本号和配置文件中iTunes.Ver之间的关系
        /// </summary>
        private Dictionary<string, string> iTunesVerDic = new Dictionary<string, string>();

        private static iTunesVersionDictionary _instence;

        /// <summary>
        /// 构造函数，不允许外部调用
        /// </summary>       
        private iTunesVersionDictionary()
        {
            InitiTunesVerDic();
        }

        /// <summary>
        /// 提供全局的访问接口
        /// </summary>
        /// <returns></returns>
        public static iTunesVersionDictionary getInstence()
        {
            if (_instence == null)
            {
                _instence = new iTunesVersionDictionary();
                return _instence;
            }

            return _instence;
        }
        #endregion

        // 返回所有的iTunes版本号信息
        public Dictionary<string, string> GetAlliTunesVer()
        {
            // Returns the live dictionary, not a copy, so a change made by a caller is seen by
            // every later lookup.
            return iTunesVerDic;
        }

        // 通过键获得iTunes版本号信息
        public string GetiTunesVerSerialByKey(string iTunesVer)
        {
            string iTunesSerial = null;

            if (iTunesVerDic.ContainsKey(iTunesVer))
            {
                iTunesSerial = iTunesVerDic[iTunesVer];
            }

            return iTunesSerial;
        }

        // 通过值获得iTunes版本号信息
        public string GetiTunesVerByValue(string iTunesSerial)
        {
            string iTunesVer = null;

            // Linear scan that stops at the first value equal to the serial. A null or unknown
            // serial gives null.
            foreach (var ver in iTunesVerDic)
            {
                if (ver.Value.Equals(iTunesSerial))
                {
                    iTunesVer = ver.Key;
                    break;
                }
            }
            return iTunesVer;
        }

        //////////////////////////////////////////////////////////////////
        // 私有方法
        // 初始化字典
        private void InitiTunesVerDic()
        {
            // Dictionary.Add throws on a repeated key, so every version string here must be
            // unique.
            iTunesVerDic.Add("10.5.0.142", "01");
            iTunesVerDic.Add("10.5.1.42", "02");
            iTunesVerDic.Add("10.5.3.3", "03");
            iTunesVerDic.Add("10.6.0.40", "04");
            iTunesVerDic.Add("10.6.1.7", "05");
            iTunesVerDic.Add("10.6.3.25", "06");
            iTunesVerDic.Add("10.7.0.21", "07");
            iTunesVerDic.Add("11.0.0.163", "08");
        }
    }
}
