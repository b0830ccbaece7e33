/*
 * Shows the progress of a multi-type transfer by listening to an AbstractMultipleProgress and
 * turning its message ids, percentages, error prompts and completion into bindable properties and
 * modal dialogs. The constructors pick the from/to images, subscribe the handlers and then start
 * the progress, in that order. When the total-complete event fires, the handlers are detached,
 * device views may be refreshed, and a DispatcherTimer waits CloseWindowTimer seconds before
 * closing the progress window and showing the result dialog. The Close command lets the user
 * cancel through a Yes/No dialog, after which the window closes one second later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransferUI.ViewModel
{
    using System.Windows;
    using System.Windows.Input;


    using System.Threading;
    using System.Windows.Forms;

    using global::TransferUI.View;
    using global::TransferUI.View.Dialog;
    using global::TransferUI.View.Windows;
    using global::TransferUI.Utilities;
    using global::GarviVo;
    using global::GarviVo.CPod;
    using global::GarviVo.CommonEnum;
    using global::GarviVo.IPodDevice;
    using global::GarviVo.Parsers.iTunesDB;
    using global::ToolsHelper.RegisterInfo;
    using global::IPhoneConnector;
    using global::GarviVo.Transfer.MediaTrans;
    using global::GarviVo.Transfer.MultipleTypeTrans;
    using global::GarviVo.IPodDevice.FileSystems;
    using System.Windows.Threading;
    using Timer = System.Timers.Timer;
    /// <summary>
    /// Every event handler except the product-limit one is protected virtual, so a subclass can
    /// replace the behaviour for one event; the empty handlers do nothing in this class.
    /// </summary>
    class MultipleTypeProgressViewModel : ViewModelBase
    {
        #region variable
        /// <summary>
        /// The transfer engine this view model follows: its events are subscribed in RegistMethod
        /// and detached on total completion, and it also receives the user's error decisions and
        /// the cancel request.
        /// </summary>
        private AbstractMultipleProgress _progress;
        /// <summary>
        /// Owner of the dialogs raised during the transfer; it is closed either by OnTick or by the
        /// cancel path, and the cancel path sets it to null afterwards so later code skips it.
        /// </summary>
        private AppProgressView _progressView;
        /// <summary>
        /// Chooses which images SetFromImgAndToImg shows and whether completion refreshes the
        /// device views.
        /// </summary>
        private OperatingType _operate;
        private MediaListViewModel _mediaListVM;
        private ApplicationViewModel _applicationVM;
        /// <summary>
        /// Holds the cancel confirmation dialog only while it is open; CloseProgressWindow sets it
        /// back to null after ShowDialog returns.
        /// </summary>
        private MessageView MV;
        private Timer timer = new Timer();
        /// <summary>
        /// Device keys looked up in CIPodManager and DeviceViewModel; the destination stays empty
        /// when the single-identity constructor is used.
        /// </summary>
        private string _sourcedentify = "";
        private string _destidentify = "";
        #endregion

        #region constructor
        public MultipleTypeProgressViewModel(string sourcenumber, string destinumber, AbstractMultipleProgress progress, AppProgressView view, OperatingType operatingtype)
        {
            _sourcedentify = sourcenumber;
            _destidentify = destinumber;
            _progressView = view;
            _progress = progress;
            _operate = operatingtype;
            // Images are chosen first, then handlers are attached, and only then is the progress
            // started, so any event raised as soon as startProgress runs already reaches this view
            // model.
            SetFromImgAndToImg();
            RegistMethod();
            _progress.startProgress();
        }
        /// <summary>
        /// Same as the two-device constructor but with no destination key, so image selection and
        /// the post-transfer refresh can only work from the source key.
        /// </summary>
        public MultipleTypeProgressViewModel(string sourcenumber, AbstractMultipleProgress progress, AppProgressView view, OperatingType operatingtype)
        {
            _sourcedentify = sourcenumber;
            _progressView = view;
            _progress = progress;
            _operate = operatingtype;
            SetFromImgAndToImg();
            RegistMethod();
            _progress.startProgress();
        }


        private void RegistMethod()
        {

            // Re-initializes the shared result singleton before this run's events start arriving.
            MultipleTransResultSingleton.getInstence().ReInit(); 
            //Regist singleProgress message
            _progress.SingleProgressMessageEvent += new AbstractMultipleProgress.SingleProgressMessageHandler(Progress_SingleProgressMessageEvent);
            //regist total progress message
            _progress.TotalProgressMessageEvent += new AbstractMultipleProgress.TotalProgressMessageHandler(Progress_TotalProgressMessageEvent);
            // Each handler added here is removed in Progress_TotalProgressCompleteEvent by
            // building a new delegate for the same method; that removal works because delegates
            // compare equal by target and method, so a handler added here must also be added to
            // that removal list or it stays attached.
            _progress.TotalProgressDetailEvent += new AbstractMultipleProgress.TotalProgressDetailHandler(Progress_TotalProgressDetailEvent);
            _progress.SingleAppProgressCompleteEvent += new AbstractMultipleProgress.SingleAppProgressCompleteHandle(Progress_SingleProgressCompleteEvent);
            _progress.OneTypeProgressCompleteEvent += new AbstractMultipleProgress.OneTypeProgressCompleteHandle(Progress_OneTypeProgressCompleteEvent);
            _progress.TotalProgressCompleteEvent += new AbstractMultipleProgress.TotalProgressCompleteHandle(Progress_TotalProgressCompleteEvent);

            _progress.ProductNeedUpdateRemindEvent += new AbstractMultipleProgress.ProductNeedUpdateRemindHandler(Progress_ProductNeedUpdateRemindEvent);
            _progress.ProductLimitRemindEvent += new AbstractMultipleProgress.ProductLimitRemindHandle(Progress_ProductLimitRemindEvent);
            _progress.ProgressErrorRemindEvent += new AbstractMultipleProgress.ProgressErrorRemindHandler(Progress_ProgressErrorRemindEvent);

            _progress.TrackCreateCompletedEvent += new AbstractMultipleProgress.TrackCreateCompletedHandler(Progress_TrackCreateCompletedEvent);
            _progress.TrackFileIsExistEvent += new AbstractMultipleProgress.TrackFileIsExistHandler(Progress_TrackFileIsExistEvent);

        }

        #endregion

        #region method
        /// <summary>
        /// handle the message event, show the singleProgress message
        /// </summary>
        /// <param name="messID">the message id of the single message key</param>
        /// <param name="parms">the include parameter</param>
        protected virtual void Progress_SingleProgressMessageEvent(string messID, params object[] parms)
        {
            // With parms, the resource text for messID is used as a format string, e.g. resource
            // "Copying {0}" with parms ["a.mp3"] gives "Copying a.mp3"; without parms the resource
            // text is shown as is.
            string single_progress_message = "";
            if (parms != null && parms.Count() > 0)
            {
                string format_message = LanguageResManager.GetResourceValue(messID);
                if (!string.IsNullOrEmpty(format_message))
                {
                    // The resource's placeholders must be covered by parms, otherwise
                    // string.Format throws a FormatException inside this handler.
                    single_progress_message = string.Format(format_message, parms);
                }
            }
            else
            {
                single_progress_message = LanguageResManager.GetResourceValue(messID);
            }
            // An empty lookup, with or without parms, falls back to the raw message id, so an
            // unknown key is still shown rather than a blank line.
            if (string.IsNullOrEmpty(single_progress_message))
            {
                single_progress_message = messID;
            }
            // The setter ignores an unchanged value, so repeating the same message raises no
            // PropertyChanged.
            ProgressMessage = single_progress_message;

        }

        /// <summary>
        /// handle the total progress message message event, show current progress message
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        protected virtual void Progress_TotalProgressMessageEvent(string currentinfo, string messID, params object[] parms)
        {
            // Resolves messID exactly as the single-progress handler does, then prefixes it with
            // the resource text for currentinfo.
            string total_progress_message = "";
            if (parms != null && parms.Count() > 0)
            {
                string format_message = LanguageResManager.GetResourceValue(messID);
                if (!string.IsNullOrEmpty(format_message))
                {
                    total_progress_message = string.Format(format_message, parms);
                }
            }
            else
            {
                total_progress_message = LanguageResManager.GetResourceValue(messID);
            }
            if (string.IsNullOrEmpty(total_progress_message))
            {
                total_progress_message = messID;
            }
            // The currentinfo prefix has no fallback to its raw key; only the message part falls
            // back to messID.
            ProgressTotalMessage = LanguageResManager.GetResourceValue(currentinfo) + total_progress_message;

        }

        /// <summary>
        /// handle the total progress status event, show the progress detail
        /// </summary>
        /// <param name="singleProgressValue"></param>
        /// <param name="totalProgressValue"></param>
        protected virtual void Progress_TotalProgressDetailEvent(double singleProgressValue, double totalProgressValue)
        {
            // Both values arrive as percentages and are scaled to ProgramWidth; with the default
            // 360 and singleProgressValue 37.456, the bar value is round(134.8416, 2) = 134.84 and
            // the label reads "37.46%".
            CurrentProrgess = Math.Round(singleProgressValue * this.ProgramWidth / 100, 2);
            CurrProgressValues = Math.Round(singleProgressValue, 2) + "%";
            // The total bar value is not rounded, e.g. 50.6 gives 182.16 with the default width.
            TotalProrgess = totalProgressValue * this.ProgramWidth / 100;
            // Math.Round rounds midpoints to even by default, so 50.5 shows "50%" and 51.5 shows
            // "52%".
            TotalProgressValues = Math.Round(totalProgressValue, 0) + "%";
        }

        /// <summary>
        /// handle the single application progress complete event
        /// </summary>
        /// <param name="AppMode"></param>
        /// <param name="AppKey"></param>
        protected virtual void Progress_SingleProgressCompleteEvent(string MessID, ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms)
        {
        }

        /// <summary>
        /// handle the one type progress complete event
        /// </summary>
        /// <param name="messid"></param>
        /// <param name="thetype"></param>
        protected virtual void Progress_OneTypeProgressCompleteEvent(string messid, MultipleTransType thetype)
        {
        }


        /// <summary>
        /// handle the total progress complete event, close the singleProgress window and show the result
        /// </summary>
        /// <param name="messID">the complete message id</param>

        protected virtual void Progress_TotalProgressCompleteEvent(string messID, MultipleTransType currenttype)
        {
            // Forces both bars and labels to full whatever the last detail event reported, so the
            // window always ends at 100%.
            CurrentProrgess = this.ProgramWidth;
            TotalProrgess = this.ProgramWidth;
            CurrProgressValues = "100%";
            TotalProgressValues = "100%";
            ProgressTotalMessage = LanguageResManager.GetResourceValue(messID);
            this.timer.Close();
            #region regist event remove
            // Detaching the handlers stops further events from this progress object from updating
            // this instance once the transfer has ended.
            _progress.SingleProgressMessageEvent -= new AbstractMultipleProgress.SingleProgressMessageHandler(Progress_SingleProgressMessageEvent);
            //regist total progress message
            _progress.TotalProgressMessageEvent -= new AbstractMultipleProgress.TotalProgressMessageHandler(Progress_TotalProgressMessageEvent);
            _progress.TotalProgressDetailEvent -= new AbstractMultipleProgress.TotalProgressDetailHandler(Progress_TotalProgressDetailEvent);
            _progress.SingleAppProgressCompleteEvent -= new AbstractMultipleProgress.SingleAppProgressCompleteHandle(Progress_SingleProgressCompleteEvent);
            _progress.OneTypeProgressCompleteEvent -= new AbstractMultipleProgress.OneTypeProgressCompleteHandle(Progress_OneTypeProgressCompleteEvent);
            _progress.TotalProgressCompleteEvent -= new AbstractMultipleProgress.TotalProgressCompleteHandle(Progress_TotalProgressCompleteEvent);

            _progress.ProductNeedUpdateRemindEvent -= new AbstractMultipleProgress.ProductNeedUpdateRemindHandler(Progress_ProductNeedUpdateRemindEvent);
            _progress.ProductLimitRemindEvent -= new AbstractMultipleProgress.ProductLimitRemindHandle(Progress_ProductLimitRemindEvent);
            _progress.ProgressErrorRemindEvent -= new AbstractMultipleProgress.ProgressErrorRemindHandler(Progress_ProgressErrorRemindEvent);

            _progress.TrackCreateCompletedEvent -= new AbstractMultipleProgress.TrackCreateCompletedHandler(Progress_TrackCreateCompletedEvent);
            _progress.TrackFileIsExistEvent -= new AbstractMultipleProgress.TrackFileIsExistHandler(Progress_TrackFileIsExistEvent);
            #endregion



            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, which
            // is the thread that constructed this view model, since _timer is built in a field
            // initializer.
            _timer.Tick += new EventHandler(OnTick);
            // CloseWindowTimer is in whole seconds (default 2) and is cast from uint to int for
            // the TimeSpan, so it must be set before this event fires to take effect.
            _timer.Interval = new TimeSpan(0, 0, (int)CloseWindowTimer);  //2秒定时
            _timer.Start();




            // The device views are refreshed only when data was written to a device, i.e. for
            // Import and toDevice.
            if (_operate == OperatingType.Import || _operate == OperatingType.toDevice)
            {
                AllRefreshDate();
            }
            GC.Collect();
        }

        /// <summary>
        /// handle the need update event. show update window
        /// </summary>
        protected virtual void Progress_ProductNeedUpdateRemindEvent()
        {

            // Dispatcher.Invoke is synchronous, so the thread that raised the event waits until
            // the download dialog is closed.
            App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DownloadiTunesView diTunesView = new DownloadiTunesView(DowniTunesType.UpgradeSoftWare);

                            diTunesView.ShowDialog();
                        }));
        }

        /// <summary>
        /// handle the product limit remind event
        /// </summary>
        /// <param name="srcIdentity"></param>
        /// <param name="desIdentity"></param>
        /// <param name="transType"></param>
        protected void Progress_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            // Delegates straight to DialogInformationWindow, which blocks the raising thread in
            // the same way.
            DialogInformationWindow(srcIdentity, desIdentity, transType);
        }

        /// <summary>
        /// handle the error progress information dialog,Warning,Hint,Error information show 
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="errLevel"></param>
        /// <param name="parms"></param>
        protected virtual void Progress_ProgressErrorRemindEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            // Only Confrim and Warning show a dialog; any other level is ignored and
            // DosomethingAboutError is not called for it.
            switch (errLevel)
            {
                case ErrorLevelEnum.Confrim:
                case ErrorLevelEnum.Warning:
                    {
                        // BeginInvoke queues the dialog and returns at once, so the raising thread
                        // carries on; the user's answer reaches the engine later through
                        // DosomethingAboutError.
                        App.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageView MessgeDialag = new MessageView();
                            // Unlike the message handlers, a non-null but empty parms array still
                            // goes through string.Format, and there is no fallback to the raw key
                            // here.
                            string MessageStr = parms != null ? string.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);

                            MessageViewModel MessageVM = null;
                            // This message id gets an OK-only dialog; every other id gets OK and
                            // Cancel.
                            if (messID.Equals("MSG_iTunesLisExporter_iTunes_Access_Failed"))
                            {
                                MessageVM = new MessageViewModel(MessageStr, ButtonType.Ok);
                            }
                            else
                            {
                                MessageVM = new MessageViewModel(MessageStr, ButtonType.OkCancel);
                            }
                            MessgeDialag.DataContext = MessageVM;
                            // The owner is set only while a progress window exists.
                            if (_progressView != null)
                            {
                                MessgeDialag.Owner = _progressView;
                            }
                            MessgeDialag.ShowDialog();
                            // Only an explicit true result passes true; false or null (dialog
                            // closed without choosing) passes false.
                            if (MessageVM.DiaResult == true)
                            {
                                _progress.DosomethingAboutError(true);
                            }
                            else
                            {
                                _progress.DosomethingAboutError(false);
                            }
                        }));
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// handle the create one track data complete(maybe not create playlist file perfect)
        /// </summary>
        protected virtual void Progress_TrackCreateCompletedEvent(Track track)
        { }

        /// <summary>
        /// No action here; overridable by subclasses.
        /// </summary>
        protected virtual void Progress_TrackFileIsExistEvent(bool IsExist, int TrackId) { }
        #endregion

        #region properties
        public ICommand CloseCommand
        {
            get
            {
                // Every read builds a new RelayCommand that runs CloseProgressWindow.
                return new RelayCommand(param => this.CloseProgressWindow());
            }
            set
            {
                this._closeCommand = value;
            }
        }
        /// <summary>
        /// the width of program
        /// </summary>
        public double ProgramWidth
        {
            get
            {
                // Has no change notification; a new width affects only bar values computed by
                // later detail events.
                return _programWidth;
            }
            set
            {
                _programWidth = value;
            }
        }

        /// <summary>
        /// the progress ui's singleProgress message notify property
        /// </summary>
        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                // Skips notification when the text is unchanged; this guard is shared by the other
                // notifying string and double properties.
                if (_progressMessage == value)
                {
                    return;
                }

                _progressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }
        /// <summary>
        /// the totalProgress message notify property
        /// </summary>
        public string ProgressTotalMessage
        {
            get
            {
                return _progressTotalMessage;
            }
            set
            {
                if (_progressTotalMessage == value)
                {
                    return;
                }

                _progressTotalMessage = value;
                OnPropertyChanged("ProgressTotalMessage");
            }
        }

        /// <summary>
        /// the elapsed time notify property
        /// </summary>
        public string ElapsedTime
        {
            get
            {
                return _elapsedTime;
            }
            set
            {
                if (_elapsedTime == value)
                {
                    return;
                }

                _elapsedTime = value;
                OnPropertyChanged("ElapsedTime");
            }
        }

        /// <summary>
        /// the remain time notify property
        /// </summary>
        public string RemainTime
        {
            get
            {
                return _remainTime;
            }
            set
            {
                if (_remainTime == value)
                {
                    return;
                }

                _remainTime = value;
                OnPropertyChanged("RemainTime");
            }

        }

        /// <summary>
        /// the current progress notify property
        /// </summary>
        public double CurrentProrgess
        {
            get
            {
                return _currentProrgess;
            }
            set
            {
                // The guard compares doubles exactly, so any difference in the rounded value
                // raises PropertyChanged.
                if (_currentProrgess == value)
                {
                    return;
                }

                _currentProrgess = value;
                OnPropertyChanged("CurrentProrgess");
            }
        }
        /// <summary>
        /// the total progress notify property
        /// </summary>
        public double TotalProrgess
        {
            get
            {
                return _totalProrgess;
            }
            set
            {
                if (_totalProrgess == value)
                {
                    return;
                }
                _totalProrgess = value;
                OnPropertyChanged("TotalProrgess");
            }

        }

        public string FromImagePath
        {
            get
            {
                return _fromImagePath;
            }
            set
            {
                // Unlike the guarded properties, this setter raises PropertyChanged even when the
                // path is unchanged.
                this._fromImagePath = value;
                OnPropertyChanged("FromImagePath");
            }

        }

        public string ToImagePath
        {
            get
            {
                return _toImagePath;
            }
            set
            {
                this._toImagePath = value;
                OnPropertyChanged("ToImagePath");
            }
        }

        /// <summary>
        /// Used once per run: started on total completion and stopped by OnTick on its first tick.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        public uint CloseWindowTimer
        {
            get
            {
                // Read only when total completion fires, when it becomes the delay before OnTick.
                return _closeWindowTimer;
            }
            set
            {
                _closeWindowTimer = value;
            }
        }
        public string CurrProgressValues
        {
            get
            {
                return _currProgressValues;
            }
            set
            {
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

        /// <summary>
        /// Dialog window to show information
        /// </summary>
        private void DialogInformationWindow(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            // Runs on the UI dispatcher and, being Invoke rather than BeginInvoke, blocks the
            // caller until the information window is closed.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {

                SoftwareInfo soft = SoftwareInfo.getInstence();
                //not Lite Version
                if (soft.ProgramBaseInfo.AppType != ProgramType.Lite)
                {
                    InformationWindow info_window = new InformationWindow();
                    // Owned by the main window rather than the progress window.
                    info_window.Owner = Utilities.MainViewManager.getInstence().MainWindowObject;
                    TransferUI.ViewModel.ShareViewModel.InformationViewModel info_view_model;
                    switch (transType)
                    {
                        case TransTypeEnum.Unknown:
                            {
                                // This return leaves only the lambda, so no window is shown for an
                                // unknown transfer type.
                                return;
                            }
                        case TransTypeEnum.Import:
                            {
                                // Import and Export show the destination identity, or the source
                                // when no destination was given.
                                info_view_model = new TransferUI.ViewModel.ShareViewModel.InformationViewModel(info_window, TransferUI.ViewModel.ShareViewModel.InformationType.harass, TransferUI.ViewModel.ShareViewModel.TransferType.Import, string.IsNullOrEmpty(desIdentity) ? srcIdentity : desIdentity, true);
                                info_window.DataContext = info_view_model;
                                break;
                            }
                        case TransTypeEnum.Export:
                            {
                                info_view_model = new TransferUI.ViewModel.ShareViewModel.InformationViewModel(info_window, TransferUI.ViewModel.ShareViewModel.InformationType.harass, TransferUI.ViewModel.ShareViewModel.TransferType.Export, string.IsNullOrEmpty(desIdentity) ? srcIdentity : desIdentity, true);
                                info_window.DataContext = info_view_model;
                                break;
                            }
                        case TransTypeEnum.ToDevice:
                            {
                                // Device-to-device passes both identities to the information view
                                // model.
                                info_view_model = new TransferUI.ViewModel.ShareViewModel.InformationViewModel(info_window, TransferUI.ViewModel.ShareViewModel.InformationType.harass, srcIdentity, desIdentity, true);
                                info_window.DataContext = info_view_model;
                                break;
                            }
                    }
                    info_window.ShowDialog();
                }
            }));

        }

        /// <summary>
        /// show refresh data after transfer.
        /// </summary>
        private void AllRefreshDate()
        {
            // Refresh failures are caught and ignored, so completion continues even if a view
            // cannot be reloaded.
            try
            {
                // Prefers the destination key, because the refresh targets the device that
                // received the data.
                string identity = "";
                if (!string.IsNullOrEmpty(this._destidentify))
                {
                    identity = _destidentify;
                }
                else if (!string.IsNullOrEmpty(this._sourcedentify))
                {
                    identity = _sourcedentify;
                }
                DeviceViewModel main = DeviceViewModel.getInstence();
                Dictionary<string, ViewModelBase> viewModels = null;
                // Views are looked up per device key; a key not present in the dictionary leaves
                // viewModels null and nothing is refreshed.
                if (main != null && main.DictionaryDeviceControl != null && main.DictionaryDeviceControl.ContainsKey(identity))
                {
                    viewModels = main.DictionaryDeviceControl[identity];
                }
                if (viewModels != null && viewModels.Count() > 0)
                {
                    foreach (KeyValuePair<string, ViewModelBase> vModel in viewModels)
                    {
                        // The dictionary keys are localized category names, so they are compared
                        // against the resource text for Summary, Voice Memos and Applications, and
                        // those three views are skipped.
                        string strSummary = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Summary.ToString());
                        string strVoiceMemos = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_VoiceMemos.ToString());
                        string strApp = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Applications.ToString());
                        if (vModel.Key == strSummary || vModel.Key == strVoiceMemos || vModel.Key == strApp)
                        {

                        }
                        else
                        {
                            // Playlist views and media list views are reloaded independently; the
                            // false argument is passed to both reset methods.
                            if (vModel.Value is PlayListViewModel)
                            {
                                PlayListViewModel vBM = vModel.Value as PlayListViewModel;
                                vBM.ResetPlayListDate(false);
                            }
                            if (vModel.Value is MediaListViewModel)
                            {
                                MediaListViewModel vBM = vModel.Value as MediaListViewModel;
                                // Reloads the media list for the chosen device key while keeping
                                // the view's current selection type.
                                vBM.ResetMediaDate(identity, vBM._selectType, false);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// handle the tick event. close the singleProgress window and show result window
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // Stopped first so the timer fires only once.
            _timer.Stop();
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The view may already have been closed and nulled by the cancel path; close
                // errors are swallowed so the result dialog still appears.
                if (_progressView != null)
                {
                    try
                    {
                        _progressView.Close();
                    }
                    catch
                    {
                    }
                }
                //show result
                ResultView resultView = new ResultView();
                // The result dialog is modal and owned by the main window, since the progress
                // window has just been closed.
                ResultViewModel resultViewModel = new ResultViewModel(true);
                resultView.DataContext = resultViewModel;
                resultView.Owner = Utilities.MainViewManager.getInstence().MainWindowObject;
                resultView.ShowDialog();
            }));

        }

        /// <summary>
        /// Set fromimagepath and toimagepath,from and to
        /// </summary>
        private void SetFromImgAndToImg()
        {

            // A non-null device means the source key belongs to a connected device; otherwise the
            // source is treated as iTunes or the PC.
            IPod FromDevice = CIPodManager.getInstence().GetCIPodByKey(_sourcedentify);
            if (FromDevice != null)//a device connect
            {
                // toPC: device to PC; toiTunes: device to iTunes; toDevice: device to the
                // destination device if that key resolves; Import: PC to the source device.
                if (_operate == OperatingType.toPC)
                {
                    FromImagePath = GetConnectDeviceImagePath(FromDevice);
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                }
                else if (_operate == OperatingType.toiTunes)
                {
                    FromImagePath = GetConnectDeviceImagePath(FromDevice);
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                }
                else if (_operate == OperatingType.toDevice)
                {
                    FromImagePath = GetConnectDeviceImagePath(FromDevice);
                    // If the destination key is empty or does not resolve, ToImagePath stays
                    // empty.
                    if (!string.IsNullOrEmpty(this._destidentify))
                    {
                        IPod DestDevice = CIPodManager.getInstence().GetCIPodByKey(_destidentify);
                        if (DestDevice != null)
                        {
                            ToImagePath = GetConnectDeviceImagePath(DestDevice);
                        }
                    }
                }
                else if (_operate == OperatingType.Import)
                {
                    // For Import the connected source device is the receiver, so the PC image goes
                    // on the "from" side.
                    FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                    ToImagePath = GetConnectDeviceImagePath(FromDevice);
                }
            }
            else//other device or pc
            {
                // A non-empty destination shows iTunes to that device; without one, only toPC sets
                // images (iTunes to PC); any other case leaves both paths empty.
                if (!string.IsNullOrEmpty(this._destidentify))
                {
                    FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                    IPod DestDevice = CIPodManager.getInstence().GetCIPodByKey(_destidentify);
                    if (DestDevice != null)
                    {
                        ToImagePath = GetConnectDeviceImagePath(DestDevice);
                    }
                }
                else if (_operate == OperatingType.toPC)
                {
                    FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                }
            }
        }


        /// <summary>
        /// Get device's pic by ios device type.
        /// </summary>
        /// <param name="ipod"></param>
        /// <returns></returns>
        private string GetConnectDeviceImagePath(IPod ipod)
        {
            // Maps iPad, iPhone and iPod to their image resources; any other device type returns
            // an empty path and so shows no image.
            if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_ipad");
            }
            else if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPhone)
            {

                return LanguageResManager.GetResourceValue("Image_Progress_iphone");
            }
            else if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPod)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_ipod");
            }
            return "";
        }


        /// <summary>
        /// handle the progress window close event.
        /// </summary>
        private void CloseProgressWindow()
        {
            // Any exception while asking or closing is caught and ignored, so a failed cancel
            // leaves the transfer and window as they were.
            try
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The dialog is built on the UI dispatcher and kept in MV while it is open.
                    MV = new MessageView(true);
                    string Message = LanguageResManager.GetResourceValue("Message_Operation_Executing");
                    MessageViewModel messageVM = new MessageViewModel(Message, ButtonType.YesNO);
                    MV.DataContext = messageVM;
                    if (_progressView != null)
                    {
                        MV.Owner = _progressView;
                    }
                    MV.ShowDialog();
                    bool? dialog_result;
                    dialog_result = messageVM.DiaResult;
                    MV = null;
                    // Only an explicit Yes cancels; No or closing the dialog lets the transfer go
                    // on.
                    if (dialog_result == true && dialog_result != null)
                    {
                        // Cancellation is requested first and the total message switches to the
                        // ending text while the window stays open.
                        _progress.SyncCancel();
                        ProgressTotalMessage = LanguageResManager.GetResourceValue("Message_Operation_Ending");
                        // Created inside the dispatcher callback, so it ticks on the UI thread;
                        // one second later it stops itself and closes the window.
                        DispatcherTimer closeTimer = new DispatcherTimer();
                        closeTimer.Interval = TimeSpan.FromSeconds(1);
                        closeTimer.Tick += (s, e) =>
                        {
                            closeTimer.Stop();
                            if (_progressView != null)
                            {
                                _progressView.Close();
                                // Nulling the view makes OnTick and later dialogs skip the closed
                                // window.
                                _progressView = null;
                            }
                        };
                        closeTimer.Start();
                    }
                }
                    ));
            }
            catch (Exception ex)
            {

            }
        }

        #region private Variable
        /// <summary>
        /// Width that the percentages in Progress_TotalProgressDetailEvent are scaled to.
        /// </summary>
        private double _programWidth = 360;
        private string _progressMessage = LanguageResManager.GetResourceValue("MSG_Multiple_All_Prapare");
        private string _progressTotalMessage = LanguageResManager.GetResourceValue("MSG_Multiple_All_Prapare");
        private string _elapsedTime = "";
        private string _remainTime = "Analyzing";
        private string _fromImagePath = "";
        private string _toImagePath = "";
        /// <summary>
        /// Seconds between total completion and OnTick.
        /// </summary>
        private uint _closeWindowTimer = 2;
        private string _currProgressValues = "0%";
        private string _totalProgressValues = "0%";

        private ICommand _closeCommand;

        private double _currentProrgess = 0;
        private double _totalProrgess = 0;

        #endregion

    }
}
