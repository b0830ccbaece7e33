/*
 * Keeps one ResultRecord per MultipleTransType in a single shared instance, so the results of
 * several transfer types can be gathered and read together. After a transfer ends, SetResultByType
 * stores a record for that type, replacing any earlier record for the same type. The record is
 * either built from ResultSingleton or passed in by the caller. ReInit empties the store before
 * the next round.
 */
using System.Collections.Generic;
using GarviVo.Transfer.MultipleTypeTrans;

namespace GarviVo.Transfer.MediaTrans
{
    public class MultipleTransResultSingleton
    {
        #region attribute
        private static MultipleTransResultSingleton _instence = null;

        private Dictionary<MultipleTransType,ResultRecord> _resultDic = new Dictionary<MultipleTransType, ResultRecord>(); 
        #endregion

        #region functions
        /// <summary>
        /// 私有构造,单例模式
        /// </summary>
        private MultipleTransResultSingleton()
        {

        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public  static MultipleTransResultSingleton getInstence()
        {
            if (null == _instence)
            {
                _instence = new MultipleTransResultSingleton();
                return _instence;
            }
            else
                return _instence;

        }

        #endregion

        #region 属性
        public  Dictionary<MultipleTransType, ResultRecord> ResultDic
        {
            get { return _resultDic; }
            private set { _resultDic = value; }
        }
        #endregion

        /// <summary>
        /// 当单次转移结束后,更新结果汇总信息
        /// </summary>
        public  void SetResultByType(MultipleTransType type)
        {
            // A fresh record is built on each call, so the stored result is a snapshot of
            // ResultSingleton at this moment rather than a live view.
            ResultRecord record = new ResultRecord();
            record.SetInformation();
            
            //如果类型存在就覆盖,如果类型不存在就新添加一项
            if (!ResultDic.ContainsKey(type))
            {
                this.ResultDic.Add(type,record);
            }
            else
            {
                this.ResultDic[type] = record;
            }
        }

        /// <summary>
        /// 当单次转移结束后,向单例中添加该类型的结果
        /// </summary>
        /// <param name="type">转移类型</param>
        /// <param name="record">该类型的结果</param>
        public void SetResultByType(MultipleTransType type, ResultRecord record)
        {
            //如果类型存在就覆盖,如果类型不存在就新添加一项
            if (!ResultDic.ContainsKey(type))
            {
                this.ResultDic.Add(type, record);
            }
            else
            {
                this.ResultDic[type] = record;
            }
        }

        /// <summary>
        /// 当准备做下次转移时,清理结果
        /// </summary>
        public void ReInit()
        {
            // Clear keeps the same dictionary object, so anyone already holding ResultDic sees it
            // become empty.
            ResultDic.Clear();
        }

    }
}
