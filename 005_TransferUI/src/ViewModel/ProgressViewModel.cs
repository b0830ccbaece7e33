/*
 * Drives a progress window for a media transfer or conversion run by an AbstractProgress worker.
 * Each constructor stores the operation type and the source and destination device identifiers,
 * and reads the main window's current layout. When a worker is given, it also subscribes to the
 * worker's events, starts a one-second timer for elapsed time, sets the source and target images,
 * and finally calls startProgress. The worker's events update the bound texts, the bar widths and
 * the TransMessageList log. Some events show modal dialogs on the UI dispatcher and then set the
 * worker's wait handles with the user's answer. Completion removes every handler, refreshes device
 * views, waits CloseWindowTimer seconds, closes the window and shows the result dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.View.Dialog;
using TransferUI.Properties;
using GarviVo.CommonEnum;
using GarviVo.Parsers;
using GarviVo.Parsers.iTunesDB;
using System.Timers;
using System.Windows.Threading;
using ToolsHelper.SysLog;
using GarviVo.CPod;
using GarviVo.Transfer.MediaTrans;
using TransferUI.ViewModel.ShareViewModel;
using TransferUI.View;
using ToolsHelper.RegisterInfo;
using TransferUI.Model.Entity;
using System.Windows.Forms;
using GarviVo;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Serves as the DataContext for one progress window. Its lifetime follows one worker run, from
    /// the constructor's startProgress call to the completion event.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// 是否是跨设备传输
        /// </summary>
        public bool IsBetweenDevice { get; set; }

        /// <summary>
        /// 进度条抽象类
        /// </summary>
        private AbstractProgress Progress = null;

        /// <summary>
        /// This is a System.Timers.Timer, so Elapsed and TimedEvent run on a thread-pool thread,
        /// not the UI thread. It is only enabled when a worker is supplied, and it is closed in
        /// OnProgressCompleteEvent.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Number of one-second ticks seen since the timer was enabled. It is the source of the
        /// ElapsedTime text.
        /// </summary>
        private long elapsedTime = 0;
        /// <summary>
        /// 用于记录传输中文件的一段信息
        /// </summary>
        List<string> TransMessageList = new List<string>();

        /// <summary>
        /// MediaList集合
        /// </summary>
        private MediaListViewModel _mediaListVM = null;

        /// <summary>
        /// PlaylistList集合
        /// </summary>
        private PlayListViewModel _playlistVM = null;

        /// <summary>
        /// 操作
        /// </summary>
        private OperatingType _operate;

        /// <summary>
        /// 进度条界面
        /// </summary>
        public ProgressView ProgressViewObject = null;

        /// <summary>
        /// 源设备
        /// </summary>
        private string _identify = "";

        /// <summary>
        /// 输出设备
        /// </summary>
        private string _didentify = "";

        /// <summary>
        /// 计时器
        /// </summary>
        private DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// 完成后参数
        /// </summary>
        private object[] completeParms = null;

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private ICommand _closeCommand = null;

        /// <summary>
        /// 窗口宽度
        /// </summary>
        private double _programWidth = 400.0d;

        /// <summary>
        /// 消息委托
        /// </summary>
        private String _progressMessage = "";

        /// <summary>
        /// 消息委托说明
        /// </summary>
        private String _progressTotalMessage = "";

        /// <summary>
        /// 消耗时间
        /// </summary>
        private String _elapsedTime = "";

        /// <summary>
        /// 剩余时间
        /// </summary>
        private String _remainTime = LanguageResManager.GetResourceValue("Message_ProgressVM_Analyzing");

        /// <summary>
        /// 当前值
        /// </summary>
        private double _currentProrgess = 0.0d;

        /// <summary>
        /// 总值
        /// </summary>
        private double _totalProrgess = 0.0d;

        /// <summary>
        /// 提示对话框
        /// </summary>
        private MessageView MV = null;

        /// <summary>
        /// Layout of the main window, copied once at construction. It stays at its default value
        /// when the main window or its view model is missing. When it equals Filter,
        /// OnTrackCreateCompletedEvent also adds new tracks to the genre, artist and album groups.
        /// </summary>
        private ViewLayout viewlayout;

        /// <summary>
        /// onTrack图标路径
        /// </summary>        
        private string _fromImagePath = "";

        /// <summary>
        /// toTrack图标路径
        /// </summary>       
        private string _toImagePath = "";

        /// <summary>
        /// 图片高度
        /// </summary>
        private int _imageHight;

        /// <summary>
        /// 图片宽度
        /// </summary>
        private int _imageWidth;

        /// <summary>
        /// 关闭提示窗口的时间
        /// </summary>
        private uint _closeWindowTimer = 2;

        /// <summary>
        /// SingleProgressValue
        /// </summary>
        private string _currProgressValues = "0%";

        /// <summary>
        /// TotalProgressValue
        /// </summary>
        private string _totalProgressValues = "0%";

        /// <summary>
        /// Constructor for runs that are tied to no media list or playlist. With a null worker, no
        /// handler is attached, no timer runs and startProgress is not called, but the images are
        /// still chosen.
        /// </summary>
        public ProgressViewModel(AbstractProgress progress, OperatingType operate, String Identify, ProgressView progressViewObject)
        {
            this.Progress = progress;
            this._identify = Identify;
            this._operate = operate;
            this.ProgressViewObject = progressViewObject;
            // Shows a zero elapsed time before the first timer tick arrives, one second later.
            this.ElapsedTime = Helpers.GetProgressTimeString(0);

            // The main window may not exist yet. In that case viewlayout keeps its default value.
            MainWindow mw = Utilities.MainViewManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                MainWindowViewModel mvm = mw.DataContext as MainWindowViewModel;
                if (mvm != null)
                {
                    this.viewlayout = mvm.CurrViewlayout;
                }
            }

            // Handlers are attached before startProgress is called, so events raised as soon as
            // the run begins already reach this instance.
            if (progress != null)
            {
                RegistMethod();

                // The tick handler is added once per instance. The timer field is created fresh
                // for every view model.
                timer.Elapsed += new ElapsedEventHandler(TimedEvent);
                timer.Interval = 1000;
                timer.Enabled = true;
            }

            // Needs _identify and _operate, so it runs after both are assigned.
            this.SetFromImgAndToImg();
            // The worker starts last, once every field that its event handlers read has been set.
            if (progress != null)
                progress.startProgress();
        }

        /// <summary>
        /// 歌曲传输进度条方法
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="operate"></param>
        /// <param name="progressViewObject"></param>
        public ProgressViewModel(AbstractProgress progress, MediaListViewModel mediaListVM, OperatingType operate, String Identify, ProgressView progressViewObject)
        {
            // Same sequence as the first constructor. It also keeps the media list so that tracks
            // created or checked during the run update that list.
            this.Progress = progress;
            // OnTrackCreateCompletedEvent and OnTrackFileIsExistEvent both read this reference.
            // They compare its _identifyKey with _identify before touching it.
            this._mediaListVM = mediaListVM;
            this._identify = Identify;
            this._operate = operate;
            this.ProgressViewObject = progressViewObject;
            this.ElapsedTime = Helpers.GetProgressTimeString(0);

            MainWindow mw = Utilities.MainViewManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                MainWindowViewModel mvm = mw.DataContext as MainWindowViewModel;
                if (mvm != null)
                {
                    this.viewlayout = mvm.CurrViewlayout;
                }
            }
            if (progress != null)
            {
                RegistMethod();

                timer.Elapsed += new ElapsedEventHandler(TimedEvent);
                timer.Interval = 1000;
                timer.Enabled = true;
            }

            SetFromImgAndToImg();
            if (progress != null)
                progress.startProgress();
        }

        /// <summary>
        /// 歌曲传输进度条方法
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="operate"></param>
        /// <param name="progressViewObject"></param>
        public ProgressViewModel(AbstractProgress progress, PlayListViewModel playlistVM, OperatingType operate, String Identify, ProgressView progressViewObject, bool isplaylist)
        {
            // Same sequence as the first constructor, but it keeps a playlist view model. New
            // tracks are added to that playlist and to the matching media-type list.
            this.Progress = progress;
            // OnTrackCreateCompletedEvent uses this playlist only when no media list matches
            // _identify.
            this._playlistVM = playlistVM;
            this._identify = Identify;
            this._operate = operate;
            this.ProgressViewObject = progressViewObject;
            this.ElapsedTime = Helpers.GetProgressTimeString(0);

            MainWindow mw = Utilities.MainViewManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                MainWindowViewModel mvm = mw.DataContext as MainWindowViewModel;
                if (mvm != null)
                {
                    this.viewlayout = mvm.CurrViewlayout;
                }
            }
            if (progress != null)
            {
                RegistMethod();

                timer.Elapsed += new ElapsedEventHandler(TimedEvent);
                timer.Interval = 1000;
                timer.Enabled = true;
            }
            SetFromImgAndToImg();
            if (progress != null)
                progress.startProgress();
        }

        /// <summary>
        /// Constructor for transfers with both a source and a destination identifier, such as
        /// device to device.
        /// </summary>
        public ProgressViewModel(AbstractProgress progress, MediaListViewModel mediaListVM, OperatingType operate, String sIdentify, String dIdentify, ProgressView progressViewObject)
        {
            this.Progress = progress;
            this._mediaListVM = mediaListVM;
            this._identify = sIdentify;
            this._didentify = dIdentify;
            // A cross-device run needs both identifiers to be non-empty. For example, "A" and ""
            // leaves IsBetweenDevice false. Only this constructor ever sets the flag to true.
            if (!string.IsNullOrEmpty(_identify) && !string.IsNullOrEmpty(_didentify))
            {
                this.IsBetweenDevice = true;
            }
            this._operate = operate;
            this.ProgressViewObject = progressViewObject;
            this.ElapsedTime = Helpers.GetProgressTimeString(0);

            MainWindow mw = Utilities.MainViewManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                MainWindowViewModel mvm = mw.DataContext as MainWindowViewModel;
                if (mvm != null)
                {
                    this.viewlayout = mvm.CurrViewlayout;
                }
            }
            // When a destination identifier is set, OnTrackCreateCompletedEvent skips adding
            // tracks. AllRefreshDate refreshes the destination device instead of the source.
            if (progress != null)
            {
                RegistMethod();

                timer.Elapsed += new ElapsedEventHandler(TimedEvent);
                timer.Interval = 1000;
                timer.Enabled = true;
            }

            // With _didentify set and the source found, a toDevice run shows the destination
            // device's image on the right.
            SetFromImgAndToImg();
            if (progress != null)
                progress.startProgress();
        }

        /// <summary>
        /// Runs once per second on a timer thread. For example, a count of 59 becomes 60, which is
        /// passed to Helpers.GetProgressTimeString and shown as ElapsedTime.
        /// </summary>
        private void TimedEvent(Object source, ElapsedEventArgs e)
        {
            this.elapsedTime = elapsedTime + 1;
            this.ElapsedTime = Helpers.GetProgressTimeString(elapsedTime);
        }

        /// <summary>
        /// Attaches all fifteen worker events. OnProgressCompleteEvent removes the same fifteen, so
        /// any handler added here also has to be removed there.
        /// </summary>
        private void RegistMethod()
        {
            this.Progress.ProgressTextBoxEvent += new AbstractProgress.ProgressTextBoxHandler(OnProgressTextBoxEvent);
            this.Progress.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
            this.Progress.ProductLimitUpdateEvent += new AbstractProgress.ProductLimitUpdateHandler(OnProductLimitUpdateEvent);
            this.Progress.ProductLimitShowEvent += new AbstractProgress.ProductLimitShowHandle(OnProductLimitShowEvent);
            this.Progress.FileProgressDetailEvent += new AbstractProgress.FileProgressDetailHandler(OnProgressDetailEvent);
            this.Progress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(OnProgressMessageEvent);
            this.Progress.FileTotalProgressMessageEvent+=new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            this.Progress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            this.Progress.TrackCreateCompletedEvent += new AbstractProgress.TrackCreateCompletedHandler(OnTrackCreateCompletedEvent);
            this.Progress.TrackFileIsExistEvent += new AbstractProgress.TrackFileIsExistHandler(OnTrackFileIsExistEvent);
            this.Progress.StartConvertEvent += new AbstractProgress.StartConvertHandler(OnStartConvertEvent);
            this.Progress.EncodeProgressEvent += new AbstractProgress.EncodeProgressHandler(OnEncodeProgressEvent);
            this.Progress.EncodePopupEvent += new AbstractProgress.EncodePopupHandler(OnEncodePopupEvent);
            this.Progress.EncodeTotalProgressEvent += new AbstractProgress.EncodeTotalProgressHandler(OnEncodeTotalProgressEvent);
            this.Progress.AllEncodeFinishedEvent += new AbstractProgress.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);
        }

        #region 文件发送回调

        /// <summary>
        /// 进度条消息事件处理
        /// </summary>
        /// <param name="messID">进度条消息键值</param>
        /// <param name="parms">进度条消息参数</param>
        private void OnProgressTextBoxEvent(String messID, params object[] parms)
        {
            // The message key is translated through the language resources. Arguments are
            // formatted in only when at least one argument was passed.
            string tempMessage = LanguageResManager.GetResourceValue(messID);
            if (parms != null && parms.Length > 0)
            {
                tempMessage = string.Format(tempMessage, parms);
            }

            // If the resource is missing or formats to an empty string, the raw key is shown
            // instead, so the line is never left blank.
            if (string.IsNullOrEmpty(tempMessage))
            {
                tempMessage = messID;
            }

            this.ProgressMessage = tempMessage;
            // Every status line is also kept in TransMessageList, in the order it arrived, as a
            // log of the run.
            this.TransMessageList.Add(tempMessage);
        }

        /// <summary>
        /// 进度条弹出事件处理(根据不同消息类型处理)
        /// </summary>
        /// <param name="messID">消息键值</param>
        /// <param name="errLevel">消息类型</param>
        /// <param name="parms"></param>
        private void OnProgressPopupEvent(String messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            // The action taken depends on errLevel. Confrim and Stop ask the user. Ignore and
            // Message only append to the log on the UI thread. Success does nothing.
            string MessageStr = "";
            switch (errLevel)
            {
                //提示窗口,停止传输
                case ErrorLevelEnum.Confrim:
                // The dialog is posted with BeginInvoke, so this handler returns at once. The
                // user's answer reaches the worker later, through IsDo and detailCollectedEvent.
                case ErrorLevelEnum.Stop:
                       
                    //进度条弹出
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        MessageView mv = new MessageView();
                        // Only a null argument array skips String.Format. An empty array is still
                        // passed through String.Format.
                        string errResStr = parms != null ? String.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
                        this.TransMessageList.Add(errResStr);
                        MessageViewModel MVM;
                        // The iTunes access failure message gets a single OK button. Every other
                        // message here gets OK and Cancel.
                        if (messID.Equals("MSG_iTunesLisExporter_iTunes_Access_Failed"))
                        {
                            MVM = new MessageViewModel(errResStr, ButtonType.Ok);
                        }
                        else
                        {
                            MVM = new MessageViewModel(errResStr, ButtonType.OkCancel);
                        }
                        mv.DataContext = MVM;

                        if (ProgressViewObject != null)
                        {
                            // Owning the dialog by the progress window keeps it above that window.
                            // The owner is left unset when no window was given.
                            mv.Owner = this.ProgressViewObject;
                        }
                        // ShowDialog blocks this dispatcher callback until the user closes the
                        // message box.
                        mv.ShowDialog();
                        // Only an explicit true result counts as yes. False and null both set IsDo
                        // to false. In both branches detailCollectedEvent is set, so whatever
                        // waits on it is released whichever way the user answers.
                        if (MVM.DiaResult == true)
                        {
                            this.Progress.IsDo = true;
                            this.Progress.detailCollectedEvent.Set();
                        }
                        else
                        {
                            this.Progress.IsDo = false;
                            this.Progress.detailCollectedEvent.Set();
                        }
                    }));
                    break;

                // No dialog is shown for Ignore. The entry is only appended to the log, on the UI
                // thread.
                case ErrorLevelEnum.Ignore:
                    //进度条弹出
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.TransMessageList.Add(MessageStr);
                    }));

                    break;

                case ErrorLevelEnum.Message:
                    //进度条弹出
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.TransMessageList.Add(MessageStr);
                    }));

                    break;
                // Success takes no action and adds nothing to the log.
                case ErrorLevelEnum.Success:
                    break;
            }
        }

        /// <summary>
        /// 当产品权限受限，没有转换权限
        /// </summary>
        private void OnProductLimitUpdateEvent()
        {
            // Invoke is synchronous, so the thread that raised the event waits until the upgrade
            // dialog is closed.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DownloadiTunesView duView = new DownloadiTunesView(DowniTunesType.UpgradeSoftWare);
                duView.ShowDialog();
            }));
        }

        /// <summary>
        /// 当产品受限时，没用导出导入权限，弹泡泡信息框
        /// </summary>
        /// <param name="SrcIdentity"></param>
        /// <param name="DesIdentity"></param>
        /// <param name="TransType"></param>
        private void OnProductLimitShowEvent(string SrcIdentity, string DesIdentity, TransTypeEnum TransType)
        {
            // Pops up the limit notice on the UI thread. The three arguments are passed through
            // unchanged.
            DialogInformationWindow(SrcIdentity, DesIdentity, TransType);
        }
        /// <summary>
        /// 设置传输文件进度条
        /// </summary>
        /// <param name="TotalTime">总时间</param>
        /// <param name="TakeTime">已经用去时间</param>
        /// <param name="singleProgressValue">单个进度条进度</param>
        /// <param name="totalProgressValue">所有文件传输进度条进度</param>
        private void OnProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            // Remaining time is the total minus the time already taken. Any result of zero or less
            // is shown as 1. For example, a total of 100 with 120 taken gives -20, which is shown
            // as 1. Only completion shows zero.
            long remainTime = TotalTime - TakeTime;
            if (remainTime <= 0)
            {
                remainTime = 1;
            }
            this.RemainTime = Helpers.GetProgressTimeString(remainTime);

            // Bar width is the percentage scaled to ProgramWidth. With the default width of 400,
            // 37.5 percent gives 150. A negative percentage is clamped to a width of zero.
            this.CurrentProrgess = (singleProgressValue) * this.ProgramWidth / 100;
            this.CurrentProrgess = this.CurrentProrgess < 0 ? 0 : this.CurrentProrgess;
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even number,
            // so 37.5 shows as 38% and 36.5 shows as 36%. Anything above 100 is shown as 100%.
            int sin = Convert.ToInt32(singleProgressValue);
            sin = sin > 100 ? 100 : sin;
            this.CurrProgressValues = sin + "%";

            // The overall bar follows the same rules as the single-file bar: it is scaled by
            // ProgramWidth, floored at zero, and its text is capped at 100%.
            this.TotalProrgess = (totalProgressValue) * this.ProgramWidth / 100;
            this.TotalProrgess = this.TotalProrgess < 0 ? 0 : this.TotalProrgess;
            int to = Convert.ToInt32(totalProgressValue);
            to = to > 100 ? 100 : to;
            this.TotalProgressValues = to + "%";
        }

        /// <summary>
        /// 进度条细节消息事件处理
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void OnProgressMessageEvent(String messID, params object[] parms)
        {
            // Updates only the detail line and adds nothing to TransMessageList. It falls back to
            // the raw key when the resource text is empty.
            string tempMessage = parms != null ? String.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
            if (string.IsNullOrEmpty(tempMessage))
            {
                this.ProgressMessage = messID;
            }
            else
            {
                this.ProgressMessage = tempMessage;
            }
        }

        /// <summary>
        /// 进度条说明消息事件处理
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void OnFileTotalProgressMessageEvent(String messID, params object[] parms) {
            // Unlike the detail line, there is no fallback to the key here. A missing resource
            // leaves the total line empty.
            string tempMessage = parms != null ? String.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
            ProgressTotalMessage = tempMessage;
        }

        /// <summary>
        /// 完成事件处理
        /// </summary>
        /// <param name="messID"></param>
        private void OnProgressCompleteEvent(String messID, bool closeflag, params object[] parms)
        {
            // 进度条完成计数
            completeParms = parms;
            // The completion summary is logged only when arguments were passed. The arguments
            // themselves are kept in completeParms.
            if (parms != null)
            {
                string completeInfo = string.Format(LanguageResManager.GetResourceValue(messID), parms);
                this.TransMessageList.Add(completeInfo);
            }

            // Forces the final state: zero remaining time, both bars at full width and both texts
            // at 100%. This holds even if the last detail event reported less.
            this.RemainTime = Helpers.GetProgressTimeString(0);
            this.CurrentProrgess = this.ProgramWidth;
            this.TotalProrgess = this.ProgramWidth;
            CurrProgressValues = "100%";
            TotalProgressValues = "100%";

            //传输结束时移除计时器
            timer.Close();

            // The same fifteen handlers that RegistMethod attached are removed. Removal matches on
            // target and method, so a new delegate instance works. After this, later worker events
            // no longer reach this instance.
            this.Progress.ProgressTextBoxEvent -= new AbstractProgress.ProgressTextBoxHandler(OnProgressTextBoxEvent);
            this.Progress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
            this.Progress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(OnProductLimitUpdateEvent);
            this.Progress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(OnProductLimitShowEvent);
            this.Progress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(OnProgressDetailEvent);
            this.Progress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(OnProgressMessageEvent);
            this.Progress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            this.Progress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            this.Progress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(OnTrackCreateCompletedEvent);
            this.Progress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(OnTrackFileIsExistEvent);
            this.Progress.StartConvertEvent -= new AbstractProgress.StartConvertHandler(OnStartConvertEvent);
            this.Progress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(OnEncodeProgressEvent);
            this.Progress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(OnEncodePopupEvent);
            this.Progress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(OnEncodeTotalProgressEvent);
            this.Progress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);

            // Closes the close-confirmation dialog from CloseProgressWindow if the run ends while
            // that dialog is still open. It is posted to the UI thread because this handler may
            // run on another thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                //关掉设备连接提示窗口
                if (this.MV != null)
                {
                    this.MV.Topmost = false;
                    this.MV.Close();
                }
            }));

            // The DispatcherTimer waits CloseWindowTimer seconds (2 by default) and then calls
            // OnTick once, which closes the window and shows the result dialog.
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds((double)CloseWindowTimer);
            _timer.Start();

            // 转换完成后刷新界面信息
            if (_operate == OperatingType.toDevice || _operate == OperatingType.Import)
            {
                // Device views are refreshed only after toDevice and Import runs.
                this.AllRefreshDate();
            }
            // Forces a full garbage collection once the run is finished.
            System.GC.Collect();
        }

        /// <summary>
        /// 刷新被操作设备的显示信息（修改来源和修改目标有一个的话就刷新）
        /// </summary>
        private void AllRefreshDate()
        {
            // Reloads the views of the device that changed. The destination identifier wins when
            // both are set. For example, source "S" and destination "D" refreshes D.
            try
            {
                string refreshIdenty = "";
                if (!string.IsNullOrEmpty(_didentify))
                {
                    refreshIdenty = _didentify;
                }
                else if (!string.IsNullOrEmpty(_identify))
                {
                    refreshIdenty = _identify;
                }
                DeviceViewModel device = DeviceViewModel.getInstence();
                Dictionary<string, ViewModelBase> currMonitorDevice = null;
                // Each device's views are stored as a dictionary keyed by the localized name of
                // their tree node. Nothing happens when the device has no entry.
                if (device != null && device.DictionaryDeviceControl != null && device.DictionaryDeviceControl.ContainsKey(refreshIdenty))
                {
                    currMonitorDevice = device.DictionaryDeviceControl[refreshIdenty];
                }
                if (currMonitorDevice != null && currMonitorDevice.Count() > 0)
                {

                    // The Summary, Voice Memos and Applications nodes are looked up by their
                    // localized names so that the loop can skip them.
                    string InfoName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Summary.ToString());
                    string VoiceMemoName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_VoiceMemos.ToString());
                    string AppStoreName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Applications.ToString());

                    foreach (KeyValuePair<string, ViewModelBase> obj in currMonitorDevice)
                    {
                        if (obj.Key == InfoName || obj.Key == VoiceMemoName || obj.Key == AppStoreName)
                        {
                            continue;
                        }
                        // Playlist views reload their data with the cross-device flag. Media list
                        // views reload with the refreshed identifier and their own _selectType.
                        if (obj.Value is PlayListViewModel)
                        {
                            PlayListViewModel playlistVM = obj.Value as PlayListViewModel;
                            playlistVM.ResetPlayListDate(this.IsBetweenDevice);
                        }
                        if (obj.Value is MediaListViewModel)
                        {
                            MediaListViewModel mediaListVM = obj.Value as MediaListViewModel;
                            mediaListVM.ResetMediaDate(refreshIdenty, mediaListVM._selectType, this.IsBetweenDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed refresh is written to the log at Info level and swallowed, so the
                // completion handler still goes on to the close timer.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                                                                                    LogMessager.LogMessageType.Info);
            }
        }

        /// <summary>
        /// 开始转换视频事件
        /// </summary>
        private void OnStartConvertEvent()
        {
        }

        /// <summary>
        /// 转换进度发生变化
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="CurrItemDateTime"></param>
        /// <param name="CurrItemTotalDateTime"></param>
        /// <param name="CurrDateTime"></param>
        /// <param name="TotalDateTime"></param>
        /// <param name="SingleProgressValue"></param>
        /// <param name="TotalProgressValue"></param>
        private void OnEncodeProgressEvent(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            // Conversion progress reuses the same bars and texts as the transfer. The remaining
            // time is the total minus the current time, without the clamp used for transfer
            // details.
            this.ProgressMessage = string.Format(LanguageResManager.GetResourceValue("MSG_Current_BeingConvert"), FileName);
            this.CurrentProrgess = (SingleProgressValue) * this.ProgramWidth / 100;
            this.RemainTime = Helpers.GetProgressTimeString(TotalDateTime - CurrDateTime);

            this.CurrentProrgess = this.CurrentProrgess < 0 ? 0 : this.CurrentProrgess;

            // The percentage is formatted from the raw double, without rounding or capping. For
            // example, 37.25 shows as "37.25%".
            this.CurrProgressValues = string.Format("{0}%", SingleProgressValue);

            this.TotalProrgess = (TotalProgressValue) * this.ProgramWidth / 100;
            this.TotalProrgess = this.TotalProrgess < 0 ? 0 : this.TotalProrgess;
            this.TotalProgressValues = string.Format("{0}%", TotalProgressValue);
        }

        /// <summary>
        /// 弹出窗口
        /// </summary>
        /// <param name="messID">消息键值</param>
        /// <param name="errLevel"></param>
        /// <param name="parms">消息参数</param>
        private void OnEncodePopupEvent(String messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            // Same levels as OnProgressPopupEvent. Here, Confrim and Stop offer the user a new
            // conversion cache folder.
            string MessageStr = "";
            switch (errLevel)
            {
                //提示窗口,停止传输
                case ErrorLevelEnum.Confrim:
                case ErrorLevelEnum.Stop:
                    //进度条弹出
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MessageView pv = new MessageView();
                        string errResStr = parms != null ? String.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
                        this.TransMessageList.Add(errResStr);
                        // This dialog always offers OK and Cancel.
                        MessageViewModel MVM = new MessageViewModel(errResStr, ButtonType.OkCancel);
                        pv.DataContext = MVM;
                        if (ProgressViewObject != null)
                        {
                            pv.Owner = this.ProgressViewObject;
                        }
                        pv.ShowDialog();
                        if (MVM.DiaResult == true)
                        {
                            // A WinForms FolderBrowserDialog, shown on the UI thread after the
                            // message box has closed.
                            FolderBrowserDialog fbrdialog = new FolderBrowserDialog();

                            string path = null;
                            bool changed = false;
                            if (fbrdialog.ShowDialog() == DialogResult.OK)
                            {
                                path = fbrdialog.SelectedPath;
                                // The chosen path is saved to the settings and given to the
                                // converter. If any of these steps throws, changed stays false.
                                try
                                {
                                    Settings.Default.ConvertCachePath = path;
                                    Settings.Default.Save();
                                    this.Progress.mediaConv.ConvertTempPath = path;
                                    changed = true;
                                }
                                catch { }

                            }
                            // The converter is told whether the cache path changed, and then
                            // _EventSemaphore is set. Every answer, including a cancelled folder
                            // dialog, reaches this point.
                            this.Progress.mediaConv.IsChangeCachePath = changed;
                            this.Progress.mediaConv._EventSemaphore.Set();
                        }
                        else
                        {
                            // When the user declines, the converter is told that the path did not
                            // change and is released in the same way.
                            this.Progress.mediaConv.IsChangeCachePath = false;
                            this.Progress.mediaConv._EventSemaphore.Set();
                        }
                    }));
                    break;

                // Ignore and Message only append to the log on the UI thread. No dialog is shown.
                case ErrorLevelEnum.Ignore:
                    //进度条弹出
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.TransMessageList.Add(MessageStr);
                    }));

                    break;

                case ErrorLevelEnum.Message:
                    //进度条弹出
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.TransMessageList.Add(MessageStr);
                    }));

                    break;
                case ErrorLevelEnum.Success:
                    break;
            }
        }

        /// <summary>
        /// 所有文件的进度
        /// </summary>
        /// <param name="MessID"></param>
        /// <param name="parms"></param>
        private void OnEncodeTotalProgressEvent(string MessID, params object[] parms)
        {
            // Sets the overall conversion text. There is no fallback to the key when the resource
            // is empty.
            ProgressTotalMessage = parms != null ? String.Format(LanguageResManager.GetResourceValue(MessID), parms) : LanguageResManager.GetResourceValue(MessID);
        }

        /// <summary>
        /// 所有文件转换完成
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void OnAllEncodeFinishedEvent(string messID, params object[] parms)
        {
            // Marks the conversion as complete on screen and in the log, then sets
            // detailCollectedEvent. It does not remove handlers or start the close timer; only
            // OnProgressCompleteEvent does that.
            ProgressTotalMessage = parms != null ? String.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
            this.TransMessageList.Add(ProgressTotalMessage);
            this.CurrentProrgess = this.ProgramWidth;
            this.TotalProrgess = this.ProgramWidth;
            CurrProgressValues = "100%";
            TotalProgressValues = "100%";
            LogMessager.WriteDebug("Convert finish and Wake up waiting threads conversion!");
            this.Progress.detailCollectedEvent.Set();
        }


        #endregion

        #region track创建完成回调函数
        /// <summary>
        /// track创建完成
        /// </summary>
        /// <param name="track"></param>
        private void OnTrackCreateCompletedEvent(GarviVo.Parsers.iTunesDB.Track track)
        {
            // Adds each track the worker creates to the open lists. This happens only for
            // single-device runs, where a source is set and no destination is set. Any exception
            // is swallowed.
            try
            {
                //将歌曲传输过来之后创建，用于刷新ui控件
                if (!String.IsNullOrEmpty(_identify) && String.IsNullOrEmpty(_didentify))
                {
                    TrackEntity trackentity = new TrackEntity(track);
                    TrackViewModel trackmodel = new TrackViewModel(trackentity);

                    // The media list is used only when it belongs to the source device. Otherwise
                    // the playlist is tried, under the same identifier check.
                    if (_mediaListVM != null && _mediaListVM._identifyKey == _identify)
                    {
                        // Invoke runs synchronously on the UI thread, so the bound collections are
                        // changed there. The worker thread waits until the track has been added.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                                                           () =>
                                                           {
                                                               // In the Filter layout, the track is also placed
                                                               // into its genre, artist and album groups and into
                                                               // the filtered list.
                                                               if (viewlayout == ViewLayout.Filter)
                                                               {
                                                                   //Genre
                                                                   if (_mediaListVM.FilterMediaTracks == null)
                                                                   {
                                                                       _mediaListVM.FilterMediaTracks = new ObservableCollection<TrackViewModel>();
                                                                   }

                                                                   //Filter视图下创建相应的GenreTrack
                                                                   _mediaListVM.CreateSingleGenre(trackmodel);

                                                                   //Artist
                                                                   //Filter视图下创建相应的artistTrack
                                                                   _mediaListVM.CreateSingleArist(trackmodel);

                                                                   //Album
                                                                   //Filter视图下创建相应的albumTrack
                                                                   _mediaListVM.CreateSingleAlbum(trackmodel);

                                                                   _mediaListVM.FilterMediaTracks.Add(trackmodel);

                                                               }

                                                               // The list's collection is created on first use,
                                                               // then the track is appended to it.
                                                               if (_mediaListVM.AllSelectTracks == null)
                                                               {
                                                                   _mediaListVM.AllSelectTracks = new ObservableCollection<TrackViewModel>();
                                                               }
                                                               _mediaListVM.AllSelectTracks.Add(trackmodel);

                                                           }));
                    }
                    else if (_playlistVM != null && _playlistVM._identifyKey == _identify)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                                                           () =>
                                                           {
                                                               // Adds the track to the playlist, then to the
                                                               // device's media list that matches its media type.
                                                               if (this._playlistVM.PlaylistMediaTracks == null)
                                                               {
                                                                   _playlistVM.PlaylistMediaTracks = new ObservableCollection<TrackViewModel>();
                                                               }
                                                               _playlistVM.PlaylistMediaTracks.Add(trackmodel);

                                                               //添加入对应的MediaType
                                                               GetMediaViewModel(_playlistVM._identifyKey, trackmodel);
                                                           }));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 文件存在
        /// </summary>
        /// <param name="IsExist"></param>
        /// <param name="TrackId"></param>
        private void OnTrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            // Searches the media list if one is held, otherwise the playlist. A missing collection
            // leaves the query null, and nothing changes.
            IEnumerable<TrackViewModel> TrackvmIEnumerable = null;
            if (_mediaListVM != null && _mediaListVM.AllSelectTracks != null)
            {
                TrackvmIEnumerable = _mediaListVM.AllSelectTracks.Where(a => a.Id == TrackId);
            }
            else if (_playlistVM != null && _playlistVM.PlaylistMediaTracks != null)
            {
                TrackvmIEnumerable = _playlistVM.PlaylistMediaTracks.Where(a => a.Id == TrackId);
            }

            // The Where query is lazy. Count runs it on the calling thread, and First runs it
            // again on the UI thread. Only the first track with a matching Id is updated.
            if (TrackvmIEnumerable != null && TrackvmIEnumerable.Count() > 0)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TrackViewModel TrackVM = TrackvmIEnumerable.First();
                    TrackVM.IsExist = IsExist;
                    // The tooltip is rebuilt after IsExist changes.
                    TrackVM.TitleToolTips = TrackVM.SetTitleToolTips();
                }));
            }
        }

        #endregion

        #region 提示弹出窗口处理部分
        /// <summary>
        /// 根据是否传输进度完成显示，弹出结果的提示窗口
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // Stops the DispatcherTimer first, so this handler runs only once per completion.
            this._timer.Stop();
            //关闭进度条提示框
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ProgressViewObject != null)
                {
                    try
                    {
                        // Errors while closing the progress window are ignored. The window may
                        // already have been closed by CloseProgressWindow.
                        ProgressViewObject.Close();
                    }
                    catch { }
                }
                //弹出结果提示窗口
                ResultView rv = new ResultView();
                // When the worker reports ThreadBreak, or OutputFileArr has entries, every
                // existing path in the converter's OutputPathList is deleted. Individual delete
                // failures are ignored.
                if ((this.Progress.ThreadBreak == true) || (this.Progress.OutputFileArr != null && this.Progress.OutputFileArr.Count > 0))
                {
                    List<string> outList = this.Progress.mediaConv.OutputPathList;
                    foreach (string fullPath in outList)
                    {
                        if (System.IO.File.Exists(fullPath))
                        {
                            try
                            {
                                System.IO.File.Delete(fullPath);
                            }
                            catch { }
                        }
                    }
                }
                // The result dialog is owned by the main window, because the progress window has
                // just been closed.
                ResultViewModel RVM = new ResultViewModel(rv);
                rv.DataContext = RVM;
                rv.Owner = Utilities.MainViewManager.getInstence().MainWindowObject;
                rv.ShowDialog();
            }));
        }
        #endregion

        #region 设备与设备或设备与磁盘间文件传输方法

        /// <summary>
        /// 按照不同的消息类型显示设备连接与断开时的提示信息
        /// </summary>
        /// <param name="SrcIdentity"></param>
        /// <param name="DesIdentity"></param>
        /// <param name="TransType"></param>
        private void DialogInformationWindow(string SrcIdentity, string DesIdentity, TransTypeEnum TransType)
        {
            // Shows the product-limit notice on the UI thread and blocks the raising thread until
            // the notice is closed.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SoftwareInfo softwareInfo = SoftwareInfo.getInstence();

                // The notice appears only when the program type is not PSAll and IsProSplitFree is
                // false. Otherwise nothing is shown.
                if (softwareInfo.ProgramBaseInfo.AppType != ProgramType.PSAll && !softwareInfo.IsProSplitFree)
                {
                    InformationWindow informationVM = new InformationWindow();
                    informationVM.Owner = Utilities.MainViewManager.getInstence().MainWindowObject;
                    InformationViewModel informationIVM = null;

                    switch (TransType)
                    {
                        // Unknown returns before any window is shown.
                        case TransTypeEnum.Unknown:
                            return;

                        case TransTypeEnum.Import:
                            // Import and Export name the destination device when it is given, and
                            // otherwise the source device.
                            string importpodident = string.IsNullOrEmpty(DesIdentity) ? SrcIdentity : DesIdentity;
                            informationIVM = new InformationViewModel(informationVM, InformationType.harass, TransferType.Import, importpodident, true);
                            informationVM.DataContext = informationIVM;
                            //弹出清空传输设备数据信息
                            break;

                        case TransTypeEnum.Export:
                            String exportpodident = string.IsNullOrEmpty(DesIdentity) ? SrcIdentity : DesIdentity;
                            informationIVM = new InformationViewModel(informationVM, InformationType.harass, TransferType.Export, exportpodident, true);
                            informationVM.DataContext = informationIVM;
                            //弹出清空传输设备数据信息
                            break;
                        case TransTypeEnum.ToDevice:
                            // A device-to-device notice passes both identifiers.
                            informationIVM = new InformationViewModel(informationVM, InformationType.harass, SrcIdentity, DesIdentity, true);
                            informationVM.DataContext = informationIVM;
                            //弹出清空传输设备数据信息
                            break;
                    }
                    informationVM.ShowDialog();
                }
            }));
        }

        #endregion

        #region 界面关闭区域  CloseProgressWindow

        /// <summary>
        /// Chooses the left and right images from _operate and from which devices CIPodManager can
        /// find. With the source found: toPC is device to PC, toiTunes is device to iTunes,
        /// toDevice is device to destination, and Import is PC to device. Without the source, but
        /// with a destination, it is iTunes to destination. With neither, a toPC run is iTunes to
        /// PC. Every other case leaves both paths empty.
        /// </summary>
        private void SetFromImgAndToImg()
        {
            IPod fromIpod = CIPodManager.getInstence().GetCIPodByKey(_identify);
            if (fromIpod != null)
            {
                if (_operate == OperatingType.toPC)
                {
                    this.FromImagePath = GetConnectDeviceImagePath(fromIpod);
                    this.ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                }
                else if (_operate == OperatingType.toiTunes)
                {
                    FromImagePath = GetConnectDeviceImagePath(fromIpod);
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");

                }
                else if (_operate == OperatingType.toDevice)
                {
                    this.FromImagePath = GetConnectDeviceImagePath(fromIpod);
                    // The right-hand image stays empty unless a destination is given and can be
                    // found.
                    if (!string.IsNullOrEmpty(_didentify))
                    {
                        IPod toIpod = CIPodManager.getInstence().GetCIPodByKey(_didentify);
                        if (toIpod != null)
                        {
                            this.ToImagePath = GetConnectDeviceImagePath(toIpod);
                        }
                    }
                }
                else if (_operate == OperatingType.Import)
                {
                    this.FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                    this.ToImagePath = GetConnectDeviceImagePath(fromIpod);
                }
            }
            else if (!string.IsNullOrEmpty(_didentify))
            {
                // With no source device found, the left image is iTunes and the right image is the
                // destination device.
                this.FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");

                IPod toIpod = CIPodManager.getInstence().GetCIPodByKey(_didentify);
                if (toIpod != null)
                {
                    this.ToImagePath = GetConnectDeviceImagePath(toIpod);
                }
            }
            else if (_operate == OperatingType.toPC)
            {
                this.FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                this.ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
            }
        }
        /// <summary>
        /// 获取连接设备的图片
        /// </summary>
        /// <param name="ipod">设备</param>
        /// <returns>图片路径</returns>
        private string GetConnectDeviceImagePath(IPod ipod)
        {
            // Maps the device type to its localized image resource. Any type other than iPad,
            // iPhone or iPod gives an empty path.
            if (ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPad)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_ipad");
            }
            if (ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPhone)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_iphone");
            }
            if (ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPod)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_ipod");
            }
            return "";
        }

        /// <summary>
        ///  关闭界面
        /// </summary>
        public void CloseProgressWindow()
        {
            //槽函数体
            Action dd = null;
            // Asks the user on the UI thread whether to stop the running operation. dd is always
            // null at the check, so the action is built on every call.
            try
            {
                //在界面线程中插入操作
                System.Windows.Threading.Dispatcher currentdispatcher = System.Windows.Application.Current.Dispatcher;
                if (dd == null)
                {
                    dd = () =>
                    {
                        //提示用户是否想关闭界面
                        this.MV = new MessageView(true);
                        string tsMessage = LanguageResManager.GetResourceValue("Message_Operation_Executing");
                        MessageViewModel MVM = new MessageViewModel(tsMessage, ButtonType.YesNO);
                        this.MV.DataContext = MVM;
                        this.MV.Topmost = true;

                        //弹出新窗口，这是阻塞界面
                        this.MV.ShowDialog();
                        // MV is cleared once the dialog returns, so the completion handler will
                        // not try to close it again.
                        this.MV = null;
                        if (MVM.DiaResult == true)
                        {
                            // On yes, the worker is cancelled and the ending message is shown. The
                            // progress window is then closed one second later.
                            this.Progress.SyncCancel();
                            this.ProgressTotalMessage = LanguageResManager.GetResourceValue("Message_Operation_Ending");
                            // A new timer is created on each confirmation. Its Tick handler stops
                            // it before closing the window.
                            DispatcherTimer closeTimer = new DispatcherTimer();
                            closeTimer.Interval = TimeSpan.FromSeconds(1);
                            closeTimer.Tick += (s, e) =>
                            {
                                closeTimer.Stop();
                                //关闭窗口
                                if (ProgressViewObject != null)
                                {
                                    ProgressViewObject.Close();
                                    // Clearing ProgressViewObject makes the null checks in OnTick
                                    // and the popup handlers skip the closed window.
                                    ProgressViewObject = null;
                                }
                            };
                            closeTimer.Start();
                        }
                    };
                }
                //将函数追加到界面线程，有界面线程执行
                currentdispatcher.Invoke(dd);
            }
            catch (Exception)
            {
            }
        }

        private void MVM_StopThreadEvent()
        {
            this.Progress.SuspendThread();
        }

        /// <summary>
        /// Finds the node dictionary for the given device and passes the track on to the media-type
        /// list it belongs to. Nothing happens if the device is not registered.
        /// </summary>
        private void GetMediaViewModel(string identifyKey, TrackViewModel trackmodel)
        {
            Dictionary<String, ViewModelBase> dictioanry = null;
            DeviceViewModel device = DeviceViewModel.getInstence();
            if (device != null && device.DictionaryDeviceControl != null && device.DictionaryDeviceControl.ContainsKey(identifyKey))
            {
                dictioanry = device.DictionaryDeviceControl[identifyKey];
            }
            if (dictioanry != null)
            {
                CheckMediaType(trackmodel.MediaType, dictioanry, trackmodel);
            }
        }


        /// <summary>
        /// Maps the track's media type to a localized tree-node name. AudioAndVideo, Audio and any
        /// unlisted type go to Music. Video and MusicVideo both go to the music video node. Podcast
        /// and VideoPodcast go to podcasts. The iTunesU types share one node, as do the two book
        /// types.
        /// </summary>
        private void CheckMediaType(MediaType mediatype, Dictionary<String, ViewModelBase> dicObj, TrackViewModel trackmodel)
        {
            MediaListViewModel mlistviewmodel = null;
            string mediatypeName = "";
            switch (mediatype)
            {
                case MediaType.AudioAndVideo:
                case MediaType.Audio:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Music.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        // The 'as' cast gives null when the node holds some other view model. In
                        // that case the track is not added.
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.Video:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_MusicVideo.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.Podcast:
                case MediaType.VideoPodcast:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_PodCasts.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.Audiobook:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Audiobook.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;

                case MediaType.MusicVideo:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_MusicVideo.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.TVShow:
                case MediaType.TVAndMusic:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_TVShow.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.Ringtone:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Ringtone.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.iTunesU:
                case MediaType.iTunesUGroup:
                case MediaType.iTunesUVideo:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_iTunesU.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                case MediaType.Books:
                case MediaType.PDFBooks:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_iBooks.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
                default:
                    mediatypeName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Music.ToString());
                    if (dicObj.ContainsKey(mediatypeName))
                    {
                        mlistviewmodel = dicObj[mediatypeName] as MediaListViewModel;
                    }
                    break;
            }

            // The list's collection is created on first use before the track is appended.
            if (mlistviewmodel != null)
            {
                if (mlistviewmodel.AllSelectTracks == null)
                {
                    mlistviewmodel.AllSelectTracks = new ObservableCollection<TrackViewModel>();
                }

                mlistviewmodel.AllSelectTracks.Add(trackmodel);
            }
        }
        #endregion

        #region 窗口属性

        /// <summary>
        /// 窗口关闭属性(重写)
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Each read returns a new RelayCommand that ignores its parameter and calls
                // CloseProgressWindow.
                return new RelayCommand(param =>
                {
                    this.CloseProgressWindow();
                });
            }
            set
            {
                this._closeCommand = value;
            }
        }
        /// <summary>
        /// 窗口长度
        /// </summary>
        public double ProgramWidth
        {
            // Pixel width used to scale both bars. It raises no change notification, so a new
            // value affects only later progress events.
            get { return _programWidth; }
            set { _programWidth = value; }
        }

        /// <summary>
        /// 消息委托
        /// </summary>
        public String ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                // Raises PropertyChanged only when the text actually changes.
                if (_progressMessage == value)
                    return;

                _progressMessage = value;

                //触发事件
                OnPropertyChanged("ProgressMessage");
            }
        }

        /// <summary>
        /// 消息委托说明
        /// </summary>
        public String ProgressTotalMessage
        {
            get
            {
                return _progressTotalMessage;
            }
            set
            {
                if (_progressTotalMessage == value)
                    return;

                _progressTotalMessage = value;

                //触发事件
                OnPropertyChanged("ProgressTotalMessage");
            }
        }

        /// <summary>
        /// 消耗时间
        /// </summary>
        public String ElapsedTime
        {
            get
            {
                return _elapsedTime;
            }
            // TimedEvent sets this from the timer thread once per second.
            set
            {
                if (_elapsedTime == value)
                    return;

                _elapsedTime = value;

                //触发事件
                OnPropertyChanged("ElapsedTime");
            }
        }

        /// <summary>
        /// 剩余时间
        /// </summary>
        public String RemainTime
        {
            // Starts as the localized analyzing text, which stays on screen until the first detail
            // or encode event.
            get
            {
                return _remainTime;
            }
            set
            {
                if (_remainTime == value)
                    return;

                _remainTime = value;

                //触发事件
                OnPropertyChanged("RemainTime");
            }
        }

        /// <summary>
        /// 当前值
        /// </summary>
        public double CurrentProrgess
        {
            get { return _currentProrgess; }
            set {
                // Exact double comparison. Repeating the same width raises no notification.
                if (_currentProrgess == value)
                    return;
                _currentProrgess = value;
                OnPropertyChanged("CurrentProrgess");
            }
        }

        /// <summary>
        /// 总值
        /// </summary>
        public double TotalProrgess
        {
            get { return _totalProrgess; }
            set { 
                if(_totalProrgess==value)
                    return;
                _totalProrgess = value;
                OnPropertyChanged("TotalProrgess");
            }
        }

        /// <summary>
        /// onTrack Image Path
        /// </summary>
        public string FromImagePath
        {
            get { return _fromImagePath; }
            set
            {
                _fromImagePath = value;
                OnPropertyChanged("FromImagePath");
            }
        }

        /// <summary>
        /// toTrack Image Path
        /// </summary>
        public string ToImagePath
        {
            get { return _toImagePath; }
            set
            {
                _toImagePath = value;
                // An image path ending in "pc.png" gets a size of 68 by 56. Any other path gets 52
                // by 52. The backing fields are written directly, without going through the
                // ImageHight and ImageWidth setters.
                if (_toImagePath.EndsWith("pc.png"))
                {
                    this._imageHight = 56;
                    this._imageWidth = 68;
                }
                else
                {
                    this._imageHight = 52;
                    _imageWidth = 52;
                }
                OnPropertyChanged("ToImagePath");
            }
        }

        public int ImageHight
        {
            get { return _imageHight; }
            // Raises a change notification on every set, even when the value is unchanged.
            set { _imageHight = value; OnPropertyChanged("ImageHight"); }
        }

        public int ImageWidth
        {
            get { return _imageWidth; }
            set { _imageWidth = value; OnPropertyChanged("ImageWidth"); }
        }

        public uint CloseWindowTimer
        {
            // Delay in seconds before the window closes. It is read when OnProgressCompleteEvent
            // starts the close timer.
            get { return this._closeWindowTimer; }
            set { this._closeWindowTimer = value; }
        }

        public string CurrProgressValues
        {
            get
            {
                return _currProgressValues;
            }

            set
            {
                // Unlike the message properties, these percentage texts raise a change
                // notification on every set, even when the value is unchanged.
                _currProgressValues = value;
                OnPropertyChanged("CurrProgressValues");
            }
        }

        public string TotalProgressValues
        {
            get
            {
                return _totalProgressValues;
            }

            set
            {
                _totalProgressValues = value;
                OnPropertyChanged("TotalProgressValues");
            }
        }
        #endregion
    }
}
