/*
 * Runs one app operation on a device in the background and passes its progress, confirmations,
 * errors and results to subscribers through public events. startProgress checks the software and
 * the subclass's BeforeProgress, then runs DoThreadStart on a thread-pool thread, which resets the
 * shared ResultList, refreshes the device's free space and calls the subclass's DoProgress.
 * Subclasses call RegisterEvent so that the device's ApplicationManager feeds the On... handlers,
 * which turn its raw statuses and step counters into an overall percentage, and they call
 * ClearEvent to detach them. The Check...ShareInfo methods limit unregistered use by per-device
 * import and export counts, and ResetThreadEvent wakes threads that wait for a user's answer.
 */
using System;
using GarviVo.Exceptions;
using GarviVo.CommonEnum;
using ToolsHelper.SysLog;
using System.Threading;
using GarviVo.Transfer.MediaTrans;
using IPhoneConnector;
using GarviVo.Applications;
using ToolsHelper.RegisterInfo;

namespace GarviVo.Transfer.AppOperate
{
    public abstract class AbstractProgress : IDisposable
    {
        public delegate void BegainOneAppHandler(string appkey);
        public delegate void ProgressThreadHanlder();
        public delegate void ProgressMessageHandler(string messID, params object[] parms);
        public delegate void AppProgressMessageHandle(int percentComplete, string status,double totalPercent);
        public delegate void AppCofirmMessageHandle(string MessID, params object[] parms);
        public delegate void AppErrorMessageHandle(string MessID, params object[] parms);
        public delegate void ProductLimitUpdateHandler();
        public delegate void ProductLimitShowHandle(string srcIdentity, string desIdentity, TransTypeEnum transType);
        public delegate void AppCompleteHandle(string MessID, ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms);
        public delegate void AppTotalProgressMessageHandler(string messID, params object[] parms);
        public delegate void AppAllCompleteHandle(string MessID, params object[] parms);
        public delegate void CancelSyncHandler();

        public event BegainOneAppHandler BegainOneAppEvent;
        public event ProgressMessageHandler ProgressMessageEvent;           //Showing ProgressMessage
        public event AppProgressMessageHandle AppProgressMessageEvent;
        public event AppCofirmMessageHandle AppCofirmMessageEvent;
        public event AppErrorMessageHandle AppErrorMessageEvent;
        public event ProductLimitUpdateHandler ProductLimitUpdateEvent;
        public event ProductLimitShowHandle ProductLimitShowEvent;
        public event AppCompleteHandle AppCompleteEvent;
        public event AppTotalProgressMessageHandler AppTotalProgressMessageEvent;
        public event AppAllCompleteHandle AppAllCompleteEvent;
        public event CancelSyncHandler CancelSyncEvent;                    //occur When Canceled Sync


        /// <summary>
        /// Raises BegainOneAppEvent with an app key. Unlike the other raisers it is public, so
        /// callers outside the class can announce that an item is starting.
        /// </summary>
        public void OnBegainOneAppEvent(string key)
        {
            if (BegainOneAppEvent != null)
            {
                BegainOneAppEvent(key);
            }
        }

        protected IPod pod;
        protected string SourceIdentify;                                            //Source iPod identify
        protected string DesIdentify;                                               //Destination iPod identify
        protected TransTypeEnum TransType;                                                   //Transfered type {AllMedia,MusicOnly,etc}

        /// <summary>
        /// ResetThreadEvent sets this. Because it is an AutoResetEvent, each Set releases one
        /// waiting thread and then resets, so a waiter blocks again on its next wait.
        /// </summary>
        public AutoResetEvent _EventSemaphore = new AutoResetEvent(false);      //Wait another tread's Message

        /// <summary>
        /// Set to true by both SyncCancel and OnSyncCancelled.
        /// </summary>
        protected bool threadBreak;                                 //Create a thread inside class, while ture,stop thread

        /// <summary>
        /// Assigned in DoThreadStart to the pool thread that runs DoProgress.
        /// </summary>
        protected Thread threadHandle;                              //used to stop from outside

        protected ApplicationMode AppMode;
        protected string CurrStatus = "";
        protected SoftwareInfo software;
        protected ApplicationManager appManager;

        /// <summary>
        /// Per-device usage counts loaded by InitGlobalVar. A value of -1 in either count makes the
        /// unregistered checks refuse.
        /// </summary>
        protected int DeviceImportNum = 0;
        protected int DeviceExportNum = 0;
        protected int successCount;
        protected int faildCount;
        protected int ignoreCount;

        public bool IsSuccess=false;

        public bool IsDo = true;

        /// <summary>
        /// These counters drive the overall percentage: TotolStep is the total number of steps,
        /// SingleStep is the steps per item, and CurrentStep is the step in progress, counted from
        /// 1. TotolStep must stay positive because OnAppProgressMessageEvent divides by it.
        /// </summary>
        protected int CurrentItem = 0;
        protected int TotalItem = 0;
        protected int TotolStep = 1;
        protected int SingleStep = 0;
        protected int CurrentStep = 0;

        /// <summary>
        /// Shared result collector. DoThreadStart calls ReInit on it before each run, and playlist
        /// results are recorded into it.
        /// </summary>
        public ResultSingleton ResultList=ResultSingleton.getInstence();
        protected int CurrPercentComplete = 0;
        /// <summary>
        /// Loads SoftwareInfo into software first, because the Check methods read it later. If the
        /// software check fails or BeforeProgress returns false, no thread starts and
        /// AppAllCompleteEvent fires at once with successes, failures and the remainder. For
        /// example, TotalItem 5 with 0 successes and 0 failures reports 0, 0, 5.
        /// </summary>
        public virtual void startProgress()
        {
            software = SoftwareInfo.getInstence();
            if(!software.CheckSoftwareIsNotSupportiTunes())
            {
                if (BeforeProgress())
                {
                    // BeginInvoke runs DoThreadStart on a thread-pool thread and returns
                    // immediately. ProgressComplete is the callback that finishes the call.
                    ProgressThreadHanlder progress = new ProgressThreadHanlder(DoThreadStart);
                    AsyncCallback callback = new AsyncCallback(ProgressComplete);
                    progress.BeginInvoke(callback, null);
                }
                else
                {
                    OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);
                }
            }
            else
            {
                OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);
            }
        }

        protected abstract bool BeforeProgress();
        protected abstract void DoProgress();

        /// <summary>
        /// Runs on the worker thread. Any exception from DoProgress is logged and turned into an
        /// AppAllCompleteEvent, so subscribers still get a final notice, carrying whatever counts
        /// the subclass had reached.
        /// </summary>
        protected void DoThreadStart()
        {
            threadHandle = Thread.CurrentThread;

            try
            {
                // Cleared before the run so that results from an earlier run don't mix in.
                ResultList.ReInit();
                if (pod != null)
                {
                    pod.RefreshTotalDataAvailable();
                }
                DoProgress();
            }
            catch (BaseCalrivioTransLibException use)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", use.StackTrace, use.Message));
                OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);
            }
            catch (Exception e)
            {
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);
            }
        }


        /// <summary>
        /// EndInvoke pairs with the BeginInvoke in startProgress and releases its resources. It
        /// would rethrow an exception from the call, but DoThreadStart catches every Exception
        /// itself.
        /// </summary>
        protected void ProgressComplete(IAsyncResult ar)
        {
            System.Runtime.Remoting.Messaging.AsyncResult asyncResult = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
            ProgressThreadHanlder progress = (ProgressThreadHanlder)asyncResult.AsyncDelegate;
            progress.EndInvoke(ar);
        }

        #region Check Share
        /// <summary>
        /// Needs pod to be set. Reads the device's recorded import and export counts, keyed by its
        /// serial number.
        /// </summary>
        protected void InitGlobalVar()
        {
            DeviceRegInfo drInfo = DeviceRegInfo.getInstence();
            DeviceImportNum = drInfo.CheckIniUsedTime(pod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
            DeviceExportNum = drInfo.CheckIniUsedTime(pod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
        }

        /// <summary>
        /// Free builds always pass and raise ProductLimitUpdateEvent, and registered builds also
        /// pass. An unregistered build refuses, raising ProductLimitShowEvent, when this run's
        /// successes plus the device's past imports reach the import allowance, or when either
        /// count is -1. For example, ImportNum 10, DeviceImportNum 8 and successCount 2 give 10, so
        /// the check refuses.
        /// </summary>
        protected bool CheckInstallShareInfo()
        {
            InitGlobalVar();

            if (software.ProgramBaseInfo.AppType == ProgramType.Free)
            {
                OnProductLimitUpdateEvent();
                return true;
            }

            if (!software.IsRegister)
            {                  
                if (successCount + DeviceImportNum >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as CheckInstallShareInfo, but it adds successCount to the device's export
        /// count and compares the sum with ExportNum.
        /// </summary>
        protected bool CheckBackupShareInfo()
        {
            InitGlobalVar();

            if (software.ProgramBaseInfo.AppType == ProgramType.Free)
            {
                OnProductLimitUpdateEvent();
                return true;
            }

            if (!software.IsRegister)
            {   
                if (successCount + DeviceExportNum >= software.ExportNum|| DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// For a copy from spod to pod, the source's export count is checked first and then the
        /// destination's import count. SourceExportNum is read before the Free check, so the caller
        /// gets it on every path, including a refusal.
        /// </summary>
        protected bool CheckShareImportBetween(IPod spod, out int SourceExportNum)
        {
            InitGlobalVar();
            DeviceRegInfo drInfo = DeviceRegInfo.getInstence();
            SourceExportNum = drInfo.CheckIniUsedTime(spod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
            if (software.ProgramBaseInfo.AppType == ProgramType.Free)
            {
                OnProductLimitUpdateEvent();
                return true;
            }

            if (!software.IsRegister)
            {
                if (successCount + SourceExportNum >= software.ExportNum|| SourceExportNum==-1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
                if (successCount + DeviceImportNum >= software.ImportNum||DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }
            return true;
        }
        #endregion

       
        /// <summary>
        /// Answers a pending confirmation: it stores IsGoOn in the device's ApplicationManager,
        /// wakes the manager's waiting thread, then also releases this object's _EventSemaphore.
        /// Needs pod to be non-null.
        /// </summary>
        public void ResetThreadEvent( bool IsGoOn)
        {
            ApplicationManager appMgr = null;
            appMgr = pod.ApplicationManager;
            if (appMgr != null)
            {
                appMgr.ConfirmResult = IsGoOn;
                appMgr._EventSemaphore.Set();
            }
            _EventSemaphore.Set();
        }

        /// <summary>
        /// Routes the ApplicationManager's events into the On... handlers and the file system's
        /// SyncCancelled into OnSyncCancelled. Nothing is attached when the manager is null, and
        /// that includes the cancel handler. ClearEvent undoes this, so that repeated runs don't
        /// stack handlers.
        /// </summary>
        protected void RegisterEvent()
        {
            ApplicationManager appMgr = null;
            appMgr = pod.ApplicationManager;
            if (appMgr != null)
            {
                appMgr.AppProgressMessageEvent += new ApplicationManager.AppProgressMessageHandle(OnAppProgressMessageEvent);
                appMgr.AppCofirmMessageEvent += new ApplicationManager.AppCofirmMessageHandle(OnAppCofirmMessageEvent);
                appMgr.AppErrorMessageEvent += new ApplicationManager.AppErrorMessageHandle(OnAppErrorMessageEvent);
                appMgr.AppCompleteEvent += new ApplicationManager.AppCompleteHandle(OnAppCompleteEvent);
                appMgr.UpdateSingleAppStepEvent += new ApplicationManager.UpdateSingleAppStepHandle(OnUpdateSingleAppStepEvent);
                pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);
            }
        }

        protected void ClearEvent()
        {
            ApplicationManager appMgr = null;
            appMgr = pod.ApplicationManager;
            if (appMgr != null)
            {
                // Removing with new delegate instances works because delegates compare equal by
                // target and method.
                appMgr.AppProgressMessageEvent -= new ApplicationManager.AppProgressMessageHandle(OnAppProgressMessageEvent);
                appMgr.AppCofirmMessageEvent -= new ApplicationManager.AppCofirmMessageHandle(OnAppCofirmMessageEvent);
                appMgr.AppErrorMessageEvent -= new ApplicationManager.AppErrorMessageHandle(OnAppErrorMessageEvent);
                appMgr.AppCompleteEvent -= new ApplicationManager.AppCompleteHandle(OnAppCompleteEvent);
                appMgr.UpdateSingleAppStepEvent -= new ApplicationManager.UpdateSingleAppStepHandle(OnUpdateSingleAppStepEvent);
                pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
            }
        }

        protected virtual bool EndSync()
        {
            pod.EndSync();
            return true;
        }

        public virtual bool SyncCancel()
        {
            // Flags the worker before ending the device sync. Subclasses can override EndSync.
            threadBreak = true;
            return EndSync();
        }
        #region Inner event Excute
        /// <summary>
        /// Show Progress Message
        /// </summary>
        protected virtual void OnProgressMessageEvent(string messID, params object[] parms)
        {
            if (ProgressMessageEvent != null)
            {
                ProgressMessageEvent(messID, parms);
            }
        }

        /// <summary>
        /// Stores the raw status and percentage and maps known installer statuses to message keys,
        /// ignoring case. Statuses it doesn't know pass through unchanged. It then reports both the
        /// step's percent and the overall percent.
        /// </summary>
        protected virtual void OnAppProgressMessageEvent(int percentComplete, string status)
        {
            CurrStatus = status;
            CurrPercentComplete = percentComplete;
            // This test runs before lowercasing, so only this exact casing triggers it.
            // ProgressWriteLog does nothing here unless a subclass overrides it.
            if (status == "InstallingEmbeddedProfile")
            {
                ProgressWriteLog("MSG_App_Authentication_Invalid");
            }
            switch (status.ToLower())
            {
                case "takinginstalllock":
                   status = "";
                    break;
                case "emptyingapplication":
                    status = "Message_APPProgressStatus_Emptying";
                    break;
                case "archivingapplication":
                    status = "Message_APPProgressStatus_Archiving";
                    break;
                case "creatingstagingdirectory":
                    status = "Message_APPProgressStatus_Creating";
                    break;
                case "extractingpackage":
                    status = "Message_APPProgressStatus_Extracting";
                    break;
                case "inspectingpackage":
                    status = "Message_APPProgressStatus_Inspecting";
                    break;
                case "preflightingapplication":
                    status = "Message_APPProgressStatus_Preflight";
                    break;
                case "verifyingapplication":
                    status = "Message_APPProgressStatus_Verifying";
                    break;
                case "installingapplication":
                case "postflightingapplication":
                case "sandboxingapplication":
                case "generatingapplicationmap":
                    status = "Message_APPProgressStatus_Installing";
                    break;
                case "removingarchive":
                    status = "Message_APPProgressStatus_Removing";
                    break;
            }
            double percent = 0;
            // The overall percent is the end of the current step minus the unfinished part of that
            // step. For example, TotolStep 4, CurrentStep 2 and percentComplete 50 give 2*25 -
            // 25*0.5 = 37.5.
            percent = CurrentStep * (100d / TotolStep) - 100d / TotolStep * (1d - percentComplete / 100d);
            if (AppProgressMessageEvent != null)
            {
                AppProgressMessageEvent(percentComplete, status,percent);
            }
        }

        protected virtual void ProgressWriteLog(string MessID)
        { 
        }

        /// <summary>
        /// Called when the manager moves to the next sub-step of an app. It clears the step's
        /// percent and status and advances CurrentStep.
        /// </summary>
        protected virtual void OnUpdateSingleAppStepEvent()
        {
            CurrPercentComplete = 0;
            CurrStatus = "";
            CurrentStep++;
        }


        protected virtual void OnProductLimitUpdateEvent()
        {
            if (ProductLimitUpdateEvent != null)
            {
                ProductLimitUpdateEvent();
            }
        }

        protected virtual void OnProductLimitShowAEvent()
        {
            if (ProductLimitShowEvent != null)
            {
                ProductLimitShowEvent(SourceIdentify, DesIdentify, TransType);
            }
        }

        /// <summary>
        /// Show Confirm Window
        /// </summary>
        protected virtual void OnAppCofirmMessageEvent(string MessID, params object[] parms)
        {
            if (AppCofirmMessageEvent != null)
            {
                AppCofirmMessageEvent(MessID, parms);
            }
        }

        /// <summary>
        /// Show Error Message
        /// </summary>
        protected virtual void OnAppErrorMessageEvent(string MessID, params object[] parms)
        {
            if (AppErrorMessageEvent != null)
            {
                AppErrorMessageEvent(MessID, parms);
            }
        }

        protected virtual void OnAppCompleteEvent(string MessID, ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms)
        {
            // Snaps CurrentStep to the item boundary however many step events arrived. For
            // example, SingleStep 3 and CurrentItem 2 give 6.
            CurrentStep = CurrentItem * SingleStep;
            if (AppCompleteEvent != null)
            {
                AppCompleteEvent(MessID, AppMode, AppKey, IsLastDate, parms);
            }
        }

        protected virtual void OnAppTotalProgressMessageEvent(string MessID, params object[] parms)
        {
            if (AppTotalProgressMessageEvent != null)
            {
                AppTotalProgressMessageEvent(MessID, parms);
            }
        }

        protected virtual void OnAppAllCompleteEvent(string MessID, params object[] parms)
        {
            if (AppAllCompleteEvent != null)
            {
                AppAllCompleteEvent(MessID, parms);
            }
        }

        /// <summary>
        /// Outside Cancel sync
        /// </summary>
        protected virtual void OnSyncCancelled(object sender, EventArgs e)
        {
            // Raised by the device file system when a sync is cancelled. It flags the worker
            // through threadBreak before telling subscribers.
            threadBreak = true;
            if (CancelSyncEvent != null)
            {
                CancelSyncEvent();
            }
        }
        #endregion

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
            // After this, ResetThreadEvent would call Set on a closed handle, so it must not be
            // called. GC.Collect forces a full collection.
            _EventSemaphore.Close();
            GC.Collect();
        }
    }
}
