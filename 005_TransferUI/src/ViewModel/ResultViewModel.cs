/*
 * The result window of a finished job: one row per file and per playlist that the job recorded in
 * ResultSingleton (name, result, reason with its arguments filled in), and the counts of succeeded,
 * failed and skipped items. The window it was made for is closed by CloseCommand; a result of a
 * multiple-type job is made without a window and closes the window that holds it as DataContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer.MediaTrans;
using TransferUI.Utilities;
using TransferUI.View;

namespace TransferUI.ViewModel
{
    public class ResultViewModel : ViewModelBase
    {
        private ResultView _resultView;
        private bool _isMultiple;
        private ObservableCollection<RsultInfoEntityViewModel> _resultList = new ObservableCollection<RsultInfoEntityViewModel>();
        private ResultDetailViewModel _resultDetail = new ResultDetailViewModel();

        public ResultViewModel(ResultView resultView)
        {
            _resultView = resultView;
            LoadResult();
        }

        /// <summary>
        /// 多类型传输的结果
        /// </summary>
        public ResultViewModel(bool isMultiple)
        {
            _isMultiple = isMultiple;
            LoadResult();
        }

        public bool IsMultiple
        {
            get { return _isMultiple; }
        }

        public ObservableCollection<RsultInfoEntityViewModel> ResultList
        {
            get { return _resultList; }
        }

        public ResultDetailViewModel ResultDetail
        {
            get { return _resultDetail; }
        }

        public ICommand CloseCommand
        {
            get { return new RelayCommand(param => this.CloseResult(param as Window)); }
        }

        private void LoadResult()
        {
            base.DisplayName = CommonTool.SetWindowTitle();
            ResultSingleton result = ResultSingleton.getInstence();
            foreach (RsultInfoEntity info in result.ResultInfoList)
            {
                _resultList.Add(CreateRow(info));
            }
            foreach (RsultInfoEntity info in result.PlaylistResultInfoList)
            {
                _resultList.Add(CreateRow(info));
            }
            _resultDetail.ProductName = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
            _resultDetail.SuccessCount = result.MediaSuccessCount.ToString();
            _resultDetail.FailCount = result.MediaFaildCount.ToString();
            _resultDetail.SkippedCount = (result.MediaExsitCount + result.MediaIgnoreCount).ToString();
            _resultDetail.PlaylistCount = result.PlaylistSuccessCount.ToString();
            _resultDetail.IsAllSuccess = result.MediaFaildCount == 0 && result.PlaylistFaildCount == 0;
        }

        private static RsultInfoEntityViewModel CreateRow(RsultInfoEntity info)
        {
            RsultInfoEntityViewModel row = new RsultInfoEntityViewModel();
            row.ProgressEventName = info.ProgressEventName;
            row.ResultType = info.ResultType.ToString();
            string reason = LanguageResManager.GetResourceValue(info.ReasonText);
            if (string.IsNullOrEmpty(reason))
            {
                reason = info.ReasonText;
            }
            else if (info.FormatArgument != null && info.FormatArgument.Length > 0)
            {
                reason = string.Format(reason, info.FormatArgument);
            }
            row.ResultRemark = reason;
            return row;
        }

        private void CloseResult(Window window)
        {
            Window owner = _resultView ?? window;
            if (owner != null)
            {
                owner.Close();
            }
        }
    }
}
