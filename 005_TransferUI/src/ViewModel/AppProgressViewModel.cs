/*
 * Drives a progress window for an operation on device applications, fed by an AbstractProgress
 * object. Every constructor stores the progress source, the device keys and the window, chooses
 * the source and destination images, subscribes to the progress events and only then starts the
 * progress. Progress events scale percentages to the bar width and translate status keys into
 * messages, and per-app completion adds or removes entries in the application list. The
 * all-complete event detaches every handler and starts a timer whose tick closes the window and
 * shows the result dialog, while CloseCommand asks for confirmation and cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo;
using GarviVo.CPod;
using GarviVo.Parsers;
using GarviVo.Transfer.AppOperate;
using TransferUI.Utilities;
using System.Timers;
using TransferUI.View.Dialog;
using TransferUI.View;
using System.Windows.Input;
using Microsoft.Win32;
using GarviVo.Transfer.MediaTrans;
using AbstractProgress = GarviVo.Transfer.AppOperate.AbstractProgress;
using GarviVo.Applications;
using GarviVo.IPodDevice.FileSystems;

namespace TransferUI.ViewModel
{
    public class AppProgressViewModel : ViewModelBase
    {
        #region Member

        /// <summary>
        /// Ticks on the UI thread. Only the all-complete handler starts it, and OnTick stops it on
        /// its first tick, so it closes the window once, CloseWindowTimer seconds after completion.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        private Timer timer = new Timer();
        /// <summary>
        /// The operation being shown. RegistMethod subscribes to its events and
        /// Progress_AppAllCompleteEvent removes them, and its ResultList feeds the result dialog.
        /// </summary>
        private AbstractProgress Progress = null;

        /// <summary>
        /// Key of the source device, looked up through CIPodManager; when it is empty, per-app
        /// completions change nothing in the application list.
        /// </summary>
        private string _identify = "";
        /// <summary>
        /// Key of the destination device; only the six-argument constructor sets it, and
        /// SetFromImgAndToImg uses it for the destination image.
        /// </summary>
        private string _didentify = "";
        /// <summary>
        /// Application list view model updated as apps finish; the first constructor leaves it
        /// null, and both total-size refreshes check for that.
        /// </summary>
        private ApplicationViewModel _applicationVM = null;

        /// <summary>
        /// Pixel width of the progress bars; percentages are scaled to it, so 50% becomes 200 at
        /// the default of 400.
        /// </summary>
        private double _programWidth = 400;

        private OperatingType _operate;
        /// <summary>
        /// Each constructor sets either this window or ProcedureViewObj, never both; which one is
        /// set decides what OnTick closes and whether a result dialog follows.
        /// </summary>
        private AppProgressView ProgressViewObject;
        private ProcedureView ProcedureViewObj;
        /// <summary>
        /// Holds the confirmation dialog while CloseProgressWindow shows it, so the all-complete
        /// handler can close it; it is null otherwise.
        /// </summary>
        private MessageView MV;

        private string _progressMessage = "";

        private string _progressTotalMessage = "";

        private string _elapsedTime = "";

        private string _remainTime = "Analyzing";

        private string _fromImagePath = "";

        private string _toImagePath = "";

        private ICommand _closeCommand = null;

        /// <summary>
        /// Seconds between the all-complete event and the window closing.
        /// </summary>
        private uint _closeWindowTimer = 2;

        /// <summary>
        /// The bar values are in the same units as ProgramWidth, not percent; the percent text is
        /// kept in CurrProgressValues and TotalProgressValues.
        /// </summary>
        private double _currentProrgess = 0.0;

        private double _totalProrgess = 0.0;

        private string _currProgressValues = "0%";

        private string _totalProgressValues = "0%";

        private string _message = "";

        #endregion

        #region Property
        public ICommand CloseCommand
        {
            get
            {
                // Each read builds a new command that calls CloseProgressWindow.
                return new RelayCommand((param) =>
                {
                    CloseProgressWindow();
                });
            }
            set { _closeCommand = value; }
        }

        public double ProgramWidth
        {
            get { return _programWidth; }
            set { _programWidth = value; }
        }

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                // Returning on an equal value avoids raising PropertyChanged when the text has not
                // changed; FromImagePath, ToImagePath, Message and the percent strings raise it on
                // every set.
                if (_progressMessage == value)
                    return;
                _progressMessage = value;
                OnPropertyChanged("ProgressMessage");
            }
        }

        public string ProgressTotalMessage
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
                OnPropertyChanged("ProgressTotalMessage");
            }
        }

        public string ElapsedTime
        {
            get
            {
                return _elapsedTime;
            }
            set
            {
                if (_elapsedTime == value)
                    return;
                _elapsedTime = value;
                OnPropertyChanged("ElapsedTime");
            }
        }

        public string RemainTime
        {
            get
            {
                return _remainTime;
            }
            set
            {
                if (_remainTime == value)
                    return;
                _remainTime = value;
                OnPropertyChanged("RemainTime");
            }
        }

        public double CurrentProrgess
        {
            get
            {
                return _currentProrgess;
            }
            set
            {
                if (_currentProrgess == value)
                    return;
                _currentProrgess = value;
                OnPropertyChanged("CurrentProrgess");
            }
        }

        public double TotalProrgess
        {
            get
            {
                return _totalProrgess;
            }
            set
            {
                if (_totalProrgess == value)
                    return;
                _totalProrgess = value;
                OnPropertyChanged("TotalProrgess");
            }
        }

        public string FromImagePath
        {
            get { return _fromImagePath; }
            set
            {
                _fromImagePath = value;
                OnPropertyChanged("FromImagePath");
            }
        }

        public string ToImagePath
        {
            get { return _toImagePath; }
            set
            {
                _toImagePath = value;
                OnPropertyChanged("ToImagePath");
            }
        }

        public uint CloseWindowTimer
        {
            get { return _closeWindowTimer; }
            set { _closeWindowTimer = value; }
        }

        public string CurrProgressValues
        {
            get { return _currProgressValues; }
            set
            {
                _currProgressValues = value;
                OnPropertyChanged("CurrProgressValues");
            }
        }

        public string TotalProgressValues
        {
            get { return _totalProgressValues; }
            set
            {
                _totalProgressValues = value;
                OnPropertyChanged("TotalProgressValues");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        #endregion

        #region ctor
        /// <summary>
        /// Used without an application list view model, so _applicationVM stays null. This is the
        /// only constructor that sets ElapsedTime, to the formatted text for zero.
        /// </summary>
        public AppProgressViewModel(AbstractProgress progress, OperatingType operate, string Identify, AppProgressView progressViewObject)
        {
            Progress = progress;
            _identify = Identify;
            _operate = operate;
            ProgressViewObject = progressViewObject;
            ElapsedTime = Helpers.GetProgressTimeString(0);
            SetFromImgAndToImg();
            // Handlers are attached before startProgress, so events raised as soon as the
            // operation begins are still received.
            RegistMethod();
            progress.startProgress();
        }

        public AppProgressViewModel(AbstractProgress progress, ApplicationViewModel appVM, OperatingType operate, string Identify, AppProgressView progressViewObject)
        {
            Progress = progress;
            _applicationVM = appVM;
            _identify = Identify;
            _operate = operate;
            ProgressViewObject = progressViewObject;
            SetFromImgAndToImg();
            RegistMethod();
            progress.startProgress();
        }

        /// <summary>
        /// Adds the destination device key for transfers between two devices.
        /// </summary>
        public AppProgressViewModel(AbstractProgress progress, ApplicationViewModel appVM, OperatingType operate, string Identify, string dIdentify, AppProgressView progressViewObject)
        {
            Progress = progress;
            _applicationVM = appVM;
            _identify = Identify;
            _didentify = dIdentify;
            _operate = operate;
            ProgressViewObject = progressViewObject;
            SetFromImgAndToImg();
            RegistMethod();
            progress.startProgress();
        }

        /// <summary>
        /// Shows progress in a ProcedureView. Because ProgressViewObject stays null here, OnTick
        /// closes this view without a result dialog, and the confirmation dialog gets no owner.
        /// </summary>
        public AppProgressViewModel(AbstractProgress progress, ApplicationViewModel appVM, OperatingType operate, string Identify, ProcedureView progressViewObject)
        {
            Progress = progress;
            _applicationVM = appVM;
            _identify = Identify;
            _operate = operate;
            ProcedureViewObj = progressViewObject;
            SetFromImgAndToImg();
            RegistMethod();
            progress.startProgress();
        }

        #endregion

        #region Private Method
        private void RegistMethod()
        {
            //Clear the last work return value
            ResultSingleton.getInstence().ReInit();
            // Each subscription here has a matching removal in Progress_AppAllCompleteEvent;
            // adding one without the other keeps this view model receiving events after the
            // operation ends.
            Progress.AppAllCompleteEvent += new AbstractProgress.AppAllCompleteHandle(Progress_AppAllCompleteEvent);
            Progress.AppCofirmMessageEvent += new AbstractProgress.AppCofirmMessageHandle(Progress_AppCofirmMessageEvent);
            Progress.AppCompleteEvent += new AbstractProgress.AppCompleteHandle(Progress_AppCompleteEvent);
            Progress.AppErrorMessageEvent += new AbstractProgress.AppErrorMessageHandle(Progress_AppErrorMessageEvent);
            Progress.AppProgressMessageEvent += new AbstractProgress.AppProgressMessageHandle(Progress_AppProgressMessageEvent);
            Progress.AppTotalProgressMessageEvent += new AbstractProgress.AppTotalProgressMessageHandler(Progress_AppTotalProgressMessageEvent);
            Progress.ProductLimitUpdateEvent += new AbstractProgress.ProductLimitUpdateHandler(Progress_ProductLimitUpdateEvent);
            Progress.ProductLimitShowEvent += new AbstractProgress.ProductLimitShowHandle(Progress_ProductLimitShowEvent);
            Progress.BegainOneAppEvent += new AbstractProgress.BegainOneAppHandler(Progress_BegainOneAppEvent);
        }

        #region EventHanlder
        void Progress_BegainOneAppEvent(string key)
        {
        }

        /// <summary>
        /// Fills both bars, pauses, refreshes the list's total size, detaches from the progress
        /// source, closes any open confirmation dialog and starts the close timer.
        /// </summary>
        void Progress_AppAllCompleteEvent(string MessID, params object[] parms)
        {
            CurrentProrgess = ProgramWidth;
            TotalProrgess = ProgramWidth;
            CurrProgressValues = "100%";
            TotalProgressValues = "100%";
            // Blocks the thread that raised the event for one second, so the full bars are shown
            // before the window starts to close.
            System.Threading.Thread.Sleep(1000);

            if (_applicationVM != null)
            {
                // Invoke waits for SetAppTotalSize to finish on the UI thread before the handlers
                // are removed.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _applicationVM.SetAppTotalSize(true);
                }));
            }

            // Removal works with new delegate instances because C# delegates compare equal when
            // their target and method match; after these lines this view model gets no further
            // events from Progress.
            Progress.AppAllCompleteEvent -= new AbstractProgress.AppAllCompleteHandle(Progress_AppAllCompleteEvent);
            Progress.AppCofirmMessageEvent -= new AbstractProgress.AppCofirmMessageHandle(Progress_AppCofirmMessageEvent);
            Progress.AppCompleteEvent -= new AbstractProgress.AppCompleteHandle(Progress_AppCompleteEvent);
            Progress.AppErrorMessageEvent -= new AbstractProgress.AppErrorMessageHandle(Progress_AppErrorMessageEvent);
            Progress.AppProgressMessageEvent -= new AbstractProgress.AppProgressMessageHandle(Progress_AppProgressMessageEvent);
            Progress.AppTotalProgressMessageEvent -= new AbstractProgress.AppTotalProgressMessageHandler(Progress_AppTotalProgressMessageEvent);
            Progress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Progress_ProductLimitUpdateEvent);
            Progress.ProductLimitShowEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.ProductLimitShowHandle(Progress_ProductLimitShowEvent);
            Progress.BegainOneAppEvent -= new AbstractProgress.BegainOneAppHandler(Progress_BegainOneAppEvent);

            // A cancel confirmation the user is still looking at is closed, since the operation
            // has finished; MV is null when no dialog is open.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MV != null)
                {
                    MV.Topmost = false;
                    MV.Close();
                }
            }));


            // With the default CloseWindowTimer of 2, OnTick runs about two seconds after
            // completion.
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds(CloseWindowTimer);
            _timer.Start();

            GC.Collect();
        }

        /// <summary>
        /// Every confirmation request is answered by calling ResetThreadEvent(true) on the UI
        /// thread, without showing a prompt.
        /// </summary>
        void Progress_AppCofirmMessageEvent(string MessID, params object[] parms)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Progress.ResetThreadEvent(true);
            }));
        }

        /// <summary>
        /// Keeps the application list in step with the device: a finished install adds the new app
        /// once, and a finished uninstall removes it. Any exception is swallowed, so a failure for
        /// one app does not disrupt the operation's remaining events.
        /// </summary>
        void Progress_AppCompleteEvent(string MessID, IPhoneConnector.ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms)
        {
            try
            {
                if (!string.IsNullOrEmpty(_identify))
                {
                    if (AppMode == IPhoneConnector.ApplicationMode.Install)
                    {
                        IPod mipod = CIPodManager.getInstence().GetCIPodByKey(_identify);
                        // The device's whole app list is parsed again on each completed install to
                        // find the entry for AppKey.
                        List<ApplicationEntry> appList = mipod.ApplicationManager.ParseAppList();
                        ApplicationEntry AppItem = appList.Find(a => a.AppKey == AppKey);
                        if (AppItem != null)
                        {
                            bool isExist = false;
                            // An app already in the collection is not added again, so repeated
                            // completions for the same key leave a single entry.
                            if (_applicationVM.ApplicationCollection != null && _applicationVM.ApplicationCollection.Count() > 0)
                            {
                                var ls = _applicationVM.ApplicationCollection.Where(a => a.AppKey == AppKey);
                                if (ls != null)
                                {
                                    isExist = ls.ToList().Count() > 0;
                                }
                            }

                            if (!isExist)
                            {
                                // Metadata and icon bytes are read on the calling thread; only
                                // building the item and changing the collection run on the UI
                                // thread.
                                AppItem = mipod.ApplicationManager.getAppPlist(AppItem.AppKey, "iTunesMetadata.plist", AppItem);

                                VerifyAppInfo verify = new VerifyAppInfo(mipod);
                                byte[] iconData = verify.ReadImportAppIconData(AppKey);

                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    ApplicationDetailViewModel AppItemVM = new ApplicationDetailViewModel(AppItem);
                                    AppItemVM.AppIcon = ImageHelper.GetIconBitMapSource(iconData);
                                    _applicationVM.ApplicationCollection.Add(AppItemVM);
                                }));

                            }
                        }

                    }
                    else if (AppMode == IPhoneConnector.ApplicationMode.Uninstall)
                    {
                        if (_applicationVM.ApplicationCollection != null && _applicationVM.ApplicationCollection.Count() > 0)
                        {
                            var AppDetailVMList = _applicationVM.ApplicationCollection.Where(a => a.AppKey == AppKey);
                            if (AppDetailVMList != null && AppDetailVMList.Count() > 0)
                            {
                                // Only the first entry with this AppKey is removed.
                                ApplicationDetailViewModel AppDetailVM = AppDetailVMList.First<ApplicationDetailViewModel>();
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    _applicationVM.ApplicationCollection.Remove(AppDetailVM);
                                }));
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        void Progress_AppErrorMessageEvent(string MessID, params object[] parms)
        {
        }

        /// <summary>
        /// Example with ProgramWidth 400: percentComplete 37 and totalPercent 62.5 give
        /// CurrentProrgess 148 with text 37%, and TotalProrgess 250 with text 62%, because
        /// Math.Round rounds the midpoint 62.5 to the even 62. The status string is a resource key
        /// that is translated before display.
        /// </summary>
        void Progress_AppProgressMessageEvent(int percentComplete, string status, double totalPercent)
        {
            CurrentProrgess = Math.Round((percentComplete * ProgramWidth) / 100, 2);
            CurrProgressValues = Math.Round((double)percentComplete, 2) + "%";
            TotalProrgess = (totalPercent * ProgramWidth) / 100;
            TotalProgressValues = Math.Round(totalPercent, 0) + "%";
            ProgressMessage = LanguageResManager.GetResourceValue(status);
        }

        /// <summary>
        /// messID is a resource key. With parameters, its text is used as a format string, so a
        /// resource text of {0} of {1} with parms 3 and 10 gives 3 of 10. If the key has no text
        /// while parameters are given, the message becomes empty.
        /// </summary>
        void Progress_AppTotalProgressMessageEvent(string messID, params object[] parms)
        {
            string Msg = "";
            if (parms != null && parms.Count() > 0)
            {
                string Value = LanguageResManager.GetResourceValue(messID);
                if (!string.IsNullOrEmpty(Value))
                {
                    Msg = string.Format(Value, parms);
                }
            }
            else
            {
                Msg = LanguageResManager.GetResourceValue(messID);
            }

            Message = Msg;
            ProgressTotalMessage = Msg;
        }

        /// <summary>
        /// Stops the timer first so the close runs only once, and ignores exceptions from closing
        /// either view. A result dialog owned by the main window follows only when
        /// ProgressViewObject is set. After a confirmed cancel, CloseProgressWindow has already set
        /// it to null, so no result dialog appears.
        /// </summary>
        void OnTick(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _timer.Stop();
                if (ProgressViewObject != null)
                {
                    try
                    {
                        ProgressViewObject.Close();
                    }
                    catch
                    {
                    }
                }
                else if (ProcedureViewObj != null)
                {
                    try
                    {
                        ProcedureViewObj.Close();
                    }
                    catch
                    {
                    }
                }

                if (ProgressViewObject != null)
                {
                    ResultView rv = new ResultView();
                    var resultInfo = Progress.ResultList.ResultInfoList;
                    ResultViewModel rvm = new ResultViewModel(rv);

                    if (_applicationVM != null)
                    {
                        // This callback already runs on the UI thread, so Invoke runs
                        // SetAppTotalSize directly, before the dialog is shown.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _applicationVM.SetAppTotalSize(true);
                        }));
                    }

                    rv.DataContext = rvm;
                    rv.Owner = MainViewManager.getInstence().MainWindowObject;
                    rv.ShowDialog();
                }
            }));
        }

        void Progress_ProductLimitUpdateEvent()
        {
        }

        void Progress_ProductLimitShowEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            DialogInformationWindow(srcIdentity, desIdentity, transType);
        }

        /// <summary>
        /// Shows a modal information window on the UI thread and waits until it closes. For Import
        /// and Export it passes the destination key, or the source key when the destination is
        /// empty, and ToDevice passes both keys.
        /// </summary>
        void DialogInformationWindow(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TransferUI.View.Windows.InformationWindow infomation = new TransferUI.View.Windows.InformationWindow();
                ViewModel.ShareViewModel.InformationViewModel infomationVM;

                // A value not listed below leaves DataContext unset but still shows the window.
                switch (transType)
                {
                    // Unknown returns before the window is shown, so no dialog appears.
                    case TransTypeEnum.Unknown:
                        {
                            return;
                        }
                    case TransTypeEnum.Import:
                        {
                            infomationVM = new ViewModel.ShareViewModel.InformationViewModel(infomation, ShareViewModel.InformationType.harass, ShareViewModel.TransferType.Import, string.IsNullOrEmpty(desIdentity) ? srcIdentity : desIdentity, true);
                            infomation.DataContext = infomationVM;
                            break;
                        }
                    case TransTypeEnum.Export:
                        {
                            infomationVM = new ViewModel.ShareViewModel.InformationViewModel(infomation, ShareViewModel.InformationType.harass, ShareViewModel.TransferType.Export, string.IsNullOrEmpty(desIdentity) ? srcIdentity : desIdentity, true);
                            infomation.DataContext = infomationVM;
                            break;
                        }
                    case TransTypeEnum.ToDevice:
                        {
                            infomationVM = new ViewModel.ShareViewModel.InformationViewModel(infomation, ShareViewModel.InformationType.harass, srcIdentity, desIdentity, true);
                            infomation.DataContext = infomationVM;
                            break;
                        }
                }

                infomation.Owner = MainViewManager.getInstence().MainWindowObject;
                infomation.ShowDialog();
            }));
        }

        #endregion

        /// <summary>
        /// Picks the source and destination pictures. With a known source device, toPC goes from
        /// device to computer, toiTunes from device to library, toDevice from device to the
        /// destination device when its key resolves, and Import from computer to device. Without a
        /// source device but with a destination key, the pictures go from library to destination
        /// device. Otherwise only toPC sets pictures, from library to computer, and every other
        /// case leaves both paths empty.
        /// </summary>
        private void SetFromImgAndToImg()
        {
            IPod cipod = CIPodManager.getInstence().GetCIPodByKey(_identify);
            if (cipod != null)
            {
                if (_operate == OperatingType.toPC)
                {
                    FromImagePath = GetConnectDeviceImagePath(cipod);
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                }
                else if (_operate == OperatingType.toiTunes)
                {
                    FromImagePath = GetConnectDeviceImagePath(cipod);
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                }
                else if (_operate == OperatingType.toDevice)
                {
                    FromImagePath = GetConnectDeviceImagePath(cipod);
                    if (!string.IsNullOrEmpty(_didentify))
                    {
                        IPod cipodd = CIPodManager.getInstence().GetCIPodByKey(_didentify);
                        if (cipodd != null)
                        {
                            ToImagePath = GetConnectDeviceImagePath(cipodd);
                        }
                    }
                }
                else if (_operate == OperatingType.Import)
                {
                    FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                    ToImagePath = GetConnectDeviceImagePath(cipod);
                }
            }
            else if (!string.IsNullOrEmpty(_didentify))
            {
                FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                IPod cipodd = CIPodManager.getInstence().GetCIPodByKey(_didentify);
                if (cipodd != null)
                {
                    ToImagePath = GetConnectDeviceImagePath(cipodd);
                }
            }
            else
            { 
                if(_operate == OperatingType.toPC)
                {
                    FromImagePath = LanguageResManager.GetResourceValue("Image_Progress_itunes");
                    ToImagePath = LanguageResManager.GetResourceValue("Image_Progress_pc");
                }
            }

        }

        /// <summary>
        /// get connected ipod image path
        /// </summary>
        private string GetConnectDeviceImagePath(IPod ipod)
        {
            // Device types outside the three groups checked here fall through to an empty path,
            // which leaves that image empty.
            if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad)
            {
                return LanguageResManager.GetResourceValue("Image_Progress_ipad");
            }
            else if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPodTouch || ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPhone)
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
        /// Asks a yes/no question on the UI thread. On yes, it cancels the operation, shows the
        /// ending message and closes the progress window one second later; on no, the operation
        /// carries on. Exceptions anywhere in this method are swallowed.
        /// </summary>
        private void CloseProgressWindow()
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MV = new MessageView(true);
                    string value = LanguageResManager.GetResourceValue("Message_Operation_Executing");
                    MessageViewModel MVM = new MessageViewModel(value, ButtonType.YesNO);
                    MV.DataContext = MVM;
                    if (ProgressViewObject != null)
                        MV.Owner = ProgressViewObject;

                    MV.ShowDialog();
                    bool? DiaResult = MVM.DiaResult;
                    // Cleared after ShowDialog returns, so the all-complete handler only tries to
                    // close a dialog that is still open.
                    MV = null;

                    // DiaResult == true is false for null, so a dialog closed without an answer
                    // counts as no.
                    if (DiaResult == true && DiaResult != null)
                    {
                        Progress.SyncCancel();
                        ProgressTotalMessage = LanguageResManager.GetResourceValue("Message_Operation_Ending");
                        // A local timer that stops itself on its first tick. It only closes
                        // ProgressViewObject, so a ProcedureView stays open.
                        System.Windows.Threading.DispatcherTimer closeTimer = new System.Windows.Threading.DispatcherTimer();
                        closeTimer.Interval = TimeSpan.FromSeconds(1);
                        closeTimer.Tick += (s, e) =>
                        {
                            closeTimer.Stop();
                            try
                            {
                                if (ProgressViewObject != null)
                                {
                                    ProgressViewObject.Close();
                                    ProgressViewObject = null;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        };
                        closeTimer.Start();
                    }

                }));
            }
            catch (Exception)
            {
            }
        }


        #endregion
    }
}
