/*
 * Holds the outcome of one transfer: a list of per-media result entries plus success, exist,
 * failed and ignore counts. The parameterless SetInformation copies the current values of the
 * shared ResultSingleton into this record. The other overload appends one entry built from a media
 * name, a result type, a message key and its arguments. MultipleTransResultSingleton creates one
 * of these per transfer type and fills it through the parameterless overload.
 */
using System.Collections.Generic;
using GarviVo.Transfer.Entity;
using GarviVo.CommonEnum;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// This class will record the import and export result of transfer,include result type,media name
    /// and the detail reason if failed.
    /// </summary>
    public class ResultRecord
    {
        #region Var and Get&Set

        /// <summary>
        /// Result detail list.
        /// </summary>
        private List<RsultInfoEntity> _resultentity = new List<RsultInfoEntity>();

        /// <summary>
        /// Media transfer successCount,includ of success and exit
        /// </summary>
        private int _mediaSuccessCount;

        /// <summary>
        /// media transfer exsit count
        /// </summary>
        private int _mediaExsitCount;

        /// <summary>
        /// media transfer failed count
        /// </summary>
        private int _mediaFaildCount;

        /// <summary>
        /// media ignore count
        /// </summary>
        private int _mediaIgnoreCount;

        /// <summary>
        /// Get/Set result detail list.
        /// </summary>
        public List<RsultInfoEntity> Resultentity
        {
            get { return _resultentity; }
            // Replacing the list drops every entry added so far, including those copied from
            // ResultSingleton.
            set { _resultentity = value; }
        }

        /// <summary>
        /// Get/Set success count.
        /// </summary>
        public int MediaSuccessCount
        {
            get { return _mediaSuccessCount; }
            set { _mediaSuccessCount = value; }
        }

        /// <summary>
        /// Get/Set exsit count.
        /// </summary>
        public int MediaExsitCount
        {
            get { return _mediaExsitCount; }
            set { _mediaExsitCount = value; }
        }

        /// <summary>
        /// Get /Set failed count
        /// </summary>
        public int MediaFaildCount
        {
            get { return _mediaFaildCount; }
            set { _mediaFaildCount = value; }
        }

        /// <summary>
        /// Get /set Ignore count.
        /// </summary>
        public int MediaIgnoreCount
        {
            get { return _mediaIgnoreCount; }
            set { _mediaIgnoreCount = value; }
        }


        #endregion

        #region Method


        /// <summary>
        /// This method is used to set  result information.
        /// This meehod will read from ResultSingleton.
        /// </summary>
        public void SetInformation()
        {
            // AddRange appends to whatever the list already holds, while the counts below
            // overwrite earlier values. Calling this twice on one record therefore doubles the
            // entries but not the counts.
            this.Resultentity.AddRange(ResultSingleton.getInstence().ResultInfoList);
            // The counts are copied as plain values, so later changes in ResultSingleton are not
            // seen by this record.
            this.MediaSuccessCount = ResultSingleton.getInstence().MediaSuccessCount;
            this.MediaExsitCount = ResultSingleton.getInstence().MediaExsitCount;
            this.MediaFaildCount = ResultSingleton.getInstence().MediaFaildCount;
            this.MediaIgnoreCount = ResultSingleton.getInstence().MediaIgnoreCount;

        }

        /// <summary>
        /// This method is used to set result information.
        /// </summary>
        /// <param name="FileName">Media name.</param>
        /// <param name="ResultStatus">Transfer result.</param>
        /// <param name="MessID">Result detail info message key in message.xml</param>
        /// <param name="Parms">result detail info parms.</param>
        public void SetInformation(string FileName, ResultTypeEnum ResultStatus, string MessID, params object[] Parms)
        {
            // The message key is stored unformatted as ReasonText, and Parms is kept beside it as
            // FormatArgument; no text is built here.
            RsultInfoEntity entity = new RsultInfoEntity();
            entity.ProgressEventName = FileName;
            entity.ResultType = ResultStatus;
            entity.ReasonText = MessID;
            entity.FormatArgument = Parms;
            // Only the list grows here; none of the four counters is changed by this overload.
            this.Resultentity.Add(entity);

        }

        #endregion
    }
}
