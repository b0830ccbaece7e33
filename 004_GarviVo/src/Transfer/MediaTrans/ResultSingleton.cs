/*
 * Keeps one shared tally of a transfer run. It holds a list of per-file result entries, a list of
 * per-playlist result entries, and success, exist, failed and ignore counters kept separately for
 * media and for playlists. RecordReult and RecordPlaylistReult add or overwrite entries without
 * touching any counter. ChangeItemStatus later moves an entry to a new status and, through
 * ChangeCounter and ChangeChildCounter, shifts one count from the old status bucket to the new
 * one. Whether a count is media or playlist depends on whether the reason text contains
 * "Playlist", not on which list holds the entry, and ReInit zeroes everything for a new run.
 */
using GarviVo;
using GarviVo.Transfer.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarviVo.Transfer.MediaTrans
{
    public class ResultSingleton
    {
        /// <summary>
        /// Created on the first call to getInstence and then reused, so every caller shares the
        /// same counters and lists.
        /// </summary>
        private static ResultSingleton _instence = null;
        private int _mediaSuccessCount;
        private int _mediaExsitCount;
        private int _mediaFaildCount;
        private int _mediaIgnoreCount;
        private int _playlistSuccessCount;
        private int _playlistExsitCount;
        private int _playlistFaildCount;
        private int _playlistIgnoreCount;
        /// <summary>
        /// Entries are looked up by ProgressEventName; RecordReult appends here, and
        /// ChangeItemStatus searches here before the playlist list.
        /// </summary>
        private List<RsultInfoEntity> _resultInfoList = new List<RsultInfoEntity>();
        /// <summary>
        /// Filled by RecordPlaylistReult; ChangeItemStatus falls back to this list when no file
        /// entry has the name.
        /// </summary>
        private List<RsultInfoEntity> _playlistResultInfoList = new List<RsultInfoEntity>();

        private ResultSingleton()
        {

        }

        /// <summary>
        /// Lazily creates the single instance; after the first call both branches return the same
        /// stored object.
        /// </summary>
        public static ResultSingleton getInstence()
        {
            if (_instence == null)
            {
                _instence = new ResultSingleton();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// The getter hands out the live list, so a caller sees later record calls; the setter
        /// replaces the list that record calls, ChangeItemStatus and ReInit then work on.
        /// </summary>
        public List<RsultInfoEntity> PlaylistResultInfoList
        {
            get { return _playlistResultInfoList; }
            set { _playlistResultInfoList = value; }
        }
        public List<RsultInfoEntity> ResultInfoList
        {
            get { return _resultInfoList; }
            set { _resultInfoList = value; }
        }

        /// <summary>
        /// These counters change only through ChangeCounter, ChangeChildCounter or direct
        /// assignment via the setters; recording an entry alone never increments them.
        /// </summary>
        public int MediaSuccessCount
        {
            get { return _mediaSuccessCount; }
            set { _mediaSuccessCount = value; }
        }

        public int MediaExsitCount
        {
            get { return _mediaExsitCount; }
            set { _mediaExsitCount = value; }
        }

        public int MediaFaildCount
        {
            get { return _mediaFaildCount; }
            set { _mediaFaildCount = value; }
        }

        public int MediaIgnoreCount
        {
            get { return _mediaIgnoreCount; }
            set { _mediaIgnoreCount = value; }
        }

        public int PlaylistSuccessCount
        {
            get { return _playlistSuccessCount; }
            set { _playlistSuccessCount = value; }
        }

        public int PlaylistExsitCount
        {
            get { return _playlistExsitCount; }
            set { _playlistExsitCount = value; }
        }

        public int PlaylistFaildCount
        {
            get { return _playlistFaildCount; }
            set { _playlistFaildCount = value; }
        }

        public int PlaylistIgnoreCount
        {
            get { return _playlistIgnoreCount; }
            set { _playlistIgnoreCount = value; }
        }

        /// <summary>
        /// Zeroes all eight counters and empties both lists in place, so any list reference taken
        /// earlier from the properties also becomes empty.
        /// </summary>
        public void ReInit()
        {
            _mediaSuccessCount = 0;
            _mediaExsitCount = 0;
            _mediaFaildCount = 0;
            _mediaIgnoreCount = 0;
            _playlistSuccessCount = 0;
            _playlistExsitCount = 0;
            _playlistFaildCount = 0;
            _playlistIgnoreCount = 0;
            this.ResultInfoList.Clear();
            this.PlaylistResultInfoList.Clear();
        }

        /// <summary>
        /// Adds a file result, or reuses an existing entry for the same name only when that entry's
        /// reason text is still "MSG_Convert_Success". An entry with any other reason text is not
        /// matched, so a second call for that name appends a separate entry.
        /// </summary>
        public void RecordReult(string FileName, CommonEnum.ResultTypeEnum ResultStatus, string MessID, params object[] Parms)
        {
            RsultInfoEntity ResultInfoEntity = _resultInfoList.Find(p => p.ProgressEventName == FileName && p.ReasonText == "MSG_Convert_Success");

            if (ResultInfoEntity == null)
            {
                ResultInfoEntity = new RsultInfoEntity();
                ResultInfoEntity.ProgressEventName = FileName;
                ResultInfoEntity.ResultType = ResultStatus;
                ResultInfoEntity.ReasonText = MessID;
                ResultInfoEntity.FormatArgument = Parms;
                _resultInfoList.Add(ResultInfoEntity);
            }
            else
            {
                ResultInfoEntity.ProgressEventName = FileName;
                ResultInfoEntity.ResultType = ResultStatus;
                // The matched entry was found by this very reason text, so this branch is taken
                // and MessID is not stored. A file recorded as converted and then recorded again
                // gets the combined converted-and-transferred reason.
                if (ResultInfoEntity.ReasonText == "MSG_Convert_Success")
                {
                    ResultInfoEntity.ReasonText = "MSG_TranResult_Success_Converted_Transfered";
                }
                else
                {
                    ResultInfoEntity.ReasonText = MessID;
                }
                ResultInfoEntity.FormatArgument = Parms;
            }
        }

        /// <summary>
        /// @内容    : 将播放列表加入统计结果
        /// @参数    : PlaylistName 播放列表名称
        /// </summary>
        public void RecordPlaylistReult(string PlaylistName, CommonEnum.ResultTypeEnum ResultStatus, string MessID, params object[] Parms)
        {
            // Unlike RecordReult, this matches on the name alone, so a repeated playlist name
            // overwrites the first entry's status, reason and arguments instead of adding a second
            // entry.
            RsultInfoEntity ResultInfoEntity = _playlistResultInfoList.Find(p => p.ProgressEventName == PlaylistName);

            if (ResultInfoEntity == null)
            {
                ResultInfoEntity = new RsultInfoEntity();
                ResultInfoEntity.ProgressEventName = PlaylistName;
                ResultInfoEntity.ResultType = ResultStatus;
                ResultInfoEntity.ReasonText = MessID;
                ResultInfoEntity.FormatArgument = Parms;
                _playlistResultInfoList.Add(ResultInfoEntity);
            }
            else
            {
                ResultInfoEntity.ProgressEventName = PlaylistName;
                ResultInfoEntity.ResultType = ResultStatus;
                ResultInfoEntity.ReasonText = MessID;
                ResultInfoEntity.FormatArgument = Parms;
            }
        }

        /// <summary>
        /// @内容    : 将转码列表项目状态变化加入统计结果
        /// @参数    : FileName 结果记录中的名称
        /// @返回值  : 是否成功
        /// </summary>
        public Boolean ChangeItemStatus(string FileName, CommonEnum.ResultTypeEnum ResultStatus, string MessID, params object[] Parms)
        {
            // Returns true only when an entry with this name exists in either list; otherwise
            // nothing changes and the result stays false.
            Boolean result = false;
            // Playlists are recorded in their own list (RecordPlaylistReult); ChangeCounter tells them apart.
            RsultInfoEntity ResultInfoEntity = _resultInfoList.Find(p => p.ProgressEventName == FileName)
                ?? _playlistResultInfoList.Find(p => p.ProgressEventName == FileName);

            // The counters must be adjusted before the fields below are overwritten, because
            // ChangeCounter reads the entry's old ResultType and ReasonText to know which count to
            // lower.
            if (ResultInfoEntity != null)
            {
                ChangeCounter(ResultInfoEntity, ResultStatus, MessID);
            }

            if (ResultInfoEntity != null)
            {
                ResultInfoEntity.ResultType = ResultStatus;
                ResultInfoEntity.ReasonText = MessID;
                ResultInfoEntity.FormatArgument = Parms;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Moves one count from the bucket of the entry's current status to the bucket of the new
        /// status. For example, a Failed entry whose reason text lacks "Playlist", changed to
        /// Success with a MessID lacking "Playlist", lowers MediaFaildCount by one and raises
        /// MediaSuccessCount by one.
        /// </summary>
        private void ChangeCounter(RsultInfoEntity ResultInfo, CommonEnum.ResultTypeEnum ResultStatus, string MessID)
        {
            // When the status is unchanged nothing is counted, even if the new MessID would move
            // the entry between the media and playlist buckets.
            if (ResultStatus != ResultInfo.ResultType)
            {
                switch (ResultInfo.ResultType)
                {
                    case CommonEnum.ResultTypeEnum.Success:
                        // The old reason text, not the new MessID, picks which bucket is lowered.
                        if (ResultInfo.ReasonText.Contains("Playlist"))
                        {
                            this.PlaylistSuccessCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        else
                        {
                            this.MediaSuccessCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        break;
                    case CommonEnum.ResultTypeEnum.Exist:
                        if (ResultInfo.ReasonText.Contains("Playlist"))
                        {
                            this.PlaylistExsitCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        else
                        {
                            this.MediaExsitCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        break;
                    case CommonEnum.ResultTypeEnum.Failed:
                        if (ResultInfo.ReasonText.Contains("Playlist"))
                        {
                            this.PlaylistFaildCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        else
                        {
                            this.MediaFaildCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        break;
                    case CommonEnum.ResultTypeEnum.Ignore:
                        if (ResultInfo.ReasonText.Contains("Playlist"))
                        {
                            this.PlaylistIgnoreCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        else
                        {
                            this.MediaIgnoreCount--;
                            ChangeChildCounter(ResultStatus, MessID);
                        }
                        break;
                    // An old status of Error has no counter to lower, so the move only adds to the
                    // new status's bucket.
                    case CommonEnum.ResultTypeEnum.Error:
                        //未知暂时不记录
                        ChangeChildCounter(ResultStatus, MessID);
                        break;

                    // Any other old status leaves every counter as it is, with no increment for
                    // the new status either.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the counter for the new status, using MessID to choose between the playlist and
        /// media buckets.
        /// </summary>
        private void ChangeChildCounter(CommonEnum.ResultTypeEnum ResultStatus, string MessID)
        {
            switch (ResultStatus)
            {
                case CommonEnum.ResultTypeEnum.Success:
                    // For example, a Success move whose MessID contains "Playlist" raises
                    // PlaylistSuccessCount, while any other MessID raises MediaSuccessCount.
                    if (MessID.Contains("Playlist"))
                    {
                        this.PlaylistSuccessCount++;
                    }
                    else
                    {
                        this.MediaSuccessCount++;
                    }
                    break;
                case CommonEnum.ResultTypeEnum.Exist:
                    if (MessID.Contains("Playlist"))
                    {
                        this.PlaylistExsitCount++;
                    }
                    else
                    {
                        this.MediaExsitCount++;
                    }
                    break;
                case CommonEnum.ResultTypeEnum.Failed:
                    if (MessID.Contains("Playlist"))
                    {
                        this.PlaylistFaildCount++;
                    }
                    else
                    {
                        this.MediaFaildCount++;
                    }
                    break;
                case CommonEnum.ResultTypeEnum.Ignore:
                    if (MessID.Contains("Playlist"))
                    {
                        this.PlaylistIgnoreCount++;
                    }
                    else
                    {
                        this.MediaIgnoreCount++;
                    }
                    break;
                // A new status of Error, or any status not listed, raises nothing, so moving an
                // entry to Error only lowers its old count.
                default:
                    break;
            }
        }

    }
}
