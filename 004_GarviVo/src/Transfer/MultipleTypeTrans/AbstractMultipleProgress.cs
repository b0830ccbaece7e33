/*
 * Runs a batch transfer over several content kinds from one shared base. startProgress checks the
 * software support flag and asks the subclass's BeforeProgress whether to go on. If so, it runs
 * DoThreadStart on a thread-pool thread through an asynchronous delegate call, and the callback
 * ProgressComplete ends that call. DoThreadStart clears the result object, refreshes pod's data
 * totals and calls the subclass's DoProgress; any exception becomes a completion event. Progress,
 * errors and completion reach the caller only through the events raised by the On... methods.
 * CurrentStepType is read here but never assigned, and it decides which per-type progress object
 * gets cancels and answers to error prompts.
 */
using System;
using ToolsHelper.SysLog;
using System.Threading;
using GarviVo.Transfer.MediaTrans;
using GarviVo.CommonEnum;
using ToolsHelper.RegisterInfo;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Exceptions;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// Subclasses supply BeforeProgress and DoProgress. Disposing only ends the device sync and
    /// forces a collection; it does not touch threadHandle or stop a worker that is still running.
    /// </summary>
    public abstract class AbstractMultipleProgress : IDisposable
    {
        public delegate void SingleProgressMessageHandler(String messID, params Object[] parms);
        public delegate void TotalProgressMessageHandler(String currenttypeinfo, String messID, params Object[] parms);
        /// <summary>
        /// Carries the single and total progress values together, so a listener can update both
        /// from one call.
        /// </summary>
        public delegate void TotalProgressDetailHandler(double singleProgressValue, double totalProgressValue);
        public delegate void SingleAppProgressCompleteHandle(String MessID, IPhoneConnector.ApplicationMode AppMode, String AppKey, bool IsLastDate, params Object[] parms);
        public delegate void OneTypeProgressCompleteHandle(String messid, MultipleTransType currenttype);
        public delegate void TotalProgressCompleteHandle(String messID, MultipleTransType currenttype);
        public delegate void ProductNeedUpdateRemindHandler();
        public delegate void ProductLimitRemindHandle(String srcIdentity, String desIdentity, TransTypeEnum transType);
        public delegate void ProgressErrorRemindHandler(String messID, ErrorLevelEnum errLevel, params Object[] parms);
        public delegate void CancelSyncHandler();
        public delegate void TrackCreateCompletedHandler(Track track);
        public delegate void TrackFileIsExistHandler(bool IsExist, int TrackId);
        public delegate void ProgressThreadHanlder();
       

        public event SingleProgressMessageHandler SingleProgressMessageEvent;
        public event TotalProgressMessageHandler TotalProgressMessageEvent;
        public event TotalProgressDetailHandler TotalProgressDetailEvent;
        public event SingleAppProgressCompleteHandle SingleAppProgressCompleteEvent;
        public event OneTypeProgressCompleteHandle OneTypeProgressCompleteEvent;
        public event TotalProgressCompleteHandle TotalProgressCompleteEvent;
        public event ProductNeedUpdateRemindHandler ProductNeedUpdateRemindEvent;
        public event ProductLimitRemindHandle ProductLimitRemindEvent;
        public event ProgressErrorRemindHandler ProgressErrorRemindEvent;
        public event CancelSyncHandler CancelSyncEvent;
        public event TrackCreateCompletedHandler TrackCreateCompletedEvent;
        public event TrackFileIsExistHandler TrackFileIsExistEvent;
        /// <summary>
        /// 手机
        /// </summary>
        protected IPod pod;
        /// <summary>
        /// 源手机ID
        /// </summary>
        protected String SourceIdentify;
        /// <summary>
        /// 目的手机
        /// </summary>
        protected IPod despod;
        /// <summary>
        /// 目的手机ID
        /// </summary>
        protected String DesIdentify;
        /// <summary>
        /// 操作类型
        /// </summary>
        protected TransTypeEnum TransType;
        /// <summary>
        /// 对外可控的线程终止标识
        /// </summary>
        protected bool threadBreak;
        /// <summary>
        /// 线程对象
        /// </summary>
        protected Thread threadHandle;
        /// <summary>
        /// 返回值单例，
        /// </summary>
        protected MultipleTransResultSingleton resulitSingeton = MultipleTransResultSingleton.getInstence();
        /// <summary>
        /// 版本信息对象
        /// </summary>
        protected SoftwareInfo software;
        /// <summary>
        /// 媒体音视频进度类
        /// </summary>
        protected AbstractProgress mediaprogress;
        /// <summary>
        /// 铃声进度类
        /// </summary>
        protected AbstractProgress ringtoneprogress;
        /// <summary>
        /// 应用数据进度类
        /// </summary>
        protected AppOperate.AbstractProgress appprogress;
        /// <summary>
        /// 电子书进度类
        /// </summary>
        protected AbstractProgress ibookprogress;
        /// <summary>
        /// 商店应用进度类
        /// </summary>
        protected AbstractProgress itunesappprogress;
        
        /// <summary>
        /// 是否已弹过授权限制提示
        /// </summary>
        protected bool hasPopedLimitRemind = false;
        /// <summary>
        /// 是否已弹过需要升级的对话框
        /// </summary>
        protected bool hasPopedUpdateRemind = false;

        /// <summary>
        /// 用于计算的总步数
        /// </summary>
        protected int totalSteps;
        /// <summary>
        /// 当前在第几步
        /// </summary>
        protected int currentStep;
        /// <summary>
        /// 用于计算的总的项目数
        /// </summary>
        protected int totalItems;
        /// <summary>
        /// 当前类型的项目数
        /// </summary>
        protected int currentItem;
        /// <summary>
        /// 当前传输类型
        /// </summary>
        protected MultipleTransType CurrentStepType;

        /// <summary>
        /// Runs on the thread that called startProgress, before any worker exists. Returning false
        /// skips the worker entirely and raises completion with MultipleTransType.Else at once.
        /// </summary>
        protected abstract bool BeforeProgress();
        /// <summary>
        /// 执行总的操作，即批量操作的具体实现
        /// </summary>
        protected abstract void DoProgress();
        /// <summary>
        /// Each raiser below checks for subscribers first, so raising an event that nobody handles
        /// does nothing instead of throwing a NullReferenceException.
        /// </summary>
        protected virtual void OnSingleProgressMessageEvent(String messID, params Object[] parms)
        {
            if (SingleProgressMessageEvent != null)
            {
                SingleProgressMessageEvent(messID, parms);
            }
        }
        protected virtual void OnTotalProgressMessageEvent(String currenttypeinfo, String messID = null, params Object[] parms)
        {
            if (TotalProgressMessageEvent != null)
            {
                TotalProgressMessageEvent(currenttypeinfo, messID, parms);
            }
        }
        protected virtual void OnTotalProgressDetailEvent(double singleProgressValue, double totalProgressValue)
        {
            if (TotalProgressDetailEvent != null)
            {
                TotalProgressDetailEvent(singleProgressValue, totalProgressValue);
            }
        }
        protected virtual void OnSingleAppProgressCompleteEvent(String MessID, IPhoneConnector.ApplicationMode AppMode, String AppKey, bool IsLastDate, params Object[] parms)
        {
            if (SingleAppProgressCompleteEvent != null)
            {
                SingleAppProgressCompleteEvent(MessID, AppMode, AppKey, IsLastDate, parms);
            }
        }
        protected virtual void OnOneTypeProgressCompleteEvent(String messid, MultipleTransType thetype)
        {
            if (OneTypeProgressCompleteEvent != null)
            {
                OneTypeProgressCompleteEvent(messid, thetype);
            }
        }
        protected virtual void OnTotalProgressCompleteEvent(String messID, MultipleTransType currenttype)
        {
            // Ending the device sync and forcing a collection happen only when a listener is
            // attached. With no subscriber, EndSync is not reached from completion.
            if (TotalProgressCompleteEvent != null)
            {
                TotalProgressCompleteEvent(messID, currenttype);
                this.EndSync();
                GC.Collect();
            }
        }
        protected virtual void OnProductNeedUpdateRemindEvent()
        {
            if (ProductNeedUpdateRemindEvent != null)
            {
                ProductNeedUpdateRemindEvent();
                // The flag is set only after a listener has received the reminder. If nobody was
                // subscribed, startProgress will raise it again on a later call.
                hasPopedUpdateRemind = true;
            }
        }
        /// <summary>
        /// Unlike the other raisers this one is not virtual, so subclasses cannot override it.
        /// hasPopedLimitRemind becomes true only when a listener was attached.
        /// </summary>
        protected void OnProductLimitRemindEvent(String srcIdentity, String desIdentity, TransTypeEnum transType)
        {
            if (ProductLimitRemindEvent != null)
            {
                ProductLimitRemindEvent(srcIdentity, desIdentity, transType);
                hasPopedLimitRemind = true;
            }
        }
        protected virtual void OnProgressErrorRemindEvent(String messID, ErrorLevelEnum errLevel, params Object[] parms)
        {
            if (ProgressErrorRemindEvent != null)
            {
                ProgressErrorRemindEvent(messID, errLevel, parms);
            }
        }
        protected virtual void OnTrackCreateCompletedEvent(Track track)
        {
            if (TrackCreateCompletedEvent != null)
            {
                TrackCreateCompletedEvent(track);
            }
        }
        protected virtual void OnTrackFileIsExistEvent(Boolean IsExist, int TrackId)
        {
            if (TrackFileIsExistEvent != null)
            {
                TrackFileIsExistEvent(IsExist, TrackId);
            }
        }

        /// <summary>
        /// Has the standard EventHandler shape so it can be attached to another object's event. It
        /// raises the stop flag but, unlike SyncCancel, it neither forwards the cancel to the
        /// per-type progress object nor ends the device sync.
        /// </summary>
        protected virtual void OnCancelSyncEvent(Object sender, EventArgs e)
        {
            //线程中断变量赋值
            this.threadBreak = true;
            //触发自身主体中断事件
            if (this.CancelSyncEvent != null)
            {
                this.CancelSyncEvent();
            }
        }

        /// <summary>
        /// 启动方法
        /// </summary>
        public virtual void startProgress()
        {
            software = SoftwareInfo.getInstence();
            // A true result sends control to the update-reminder branch; only false lets the
            // transfer go ahead.
            if (!software.CheckSoftwareIsNotSupportiTunes())
            {
                if (BeforeProgress())
                {
                    //开线程
                    ProgressThreadHanlder syncInvoke = new ProgressThreadHanlder(DoThreadStart);
                    AsyncCallback callback = new AsyncCallback(ProgressComplete);
                    // BeginInvoke queues DoThreadStart on a thread-pool thread and returns at
                    // once, so startProgress never waits for the batch. ProgressComplete then runs
                    // on that pool thread after DoThreadStart returns.
                    syncInvoke.BeginInvoke(callback, null);
                }
                else
                {
                    LogMessager.WriteDebug("startProgress BeforeProgress failed");
                    // When BeforeProgress fails, only the completion event with type Else is
                    // raised; no error event comes from here.
                    OnTotalProgressCompleteEvent("MSG_COM_Transfer_Result", MultipleTransType.Else);
                }
            }
            else
            {
                LogMessager.WriteDebug("Software isn't support iTunes");
                // Keeps the update reminder to once per instance, as long as a listener handled
                // it. The completion event follows either way.
                if (!this.hasPopedUpdateRemind)
                {
                    OnProductNeedUpdateRemindEvent();
                }
                OnTotalProgressCompleteEvent("MSG_COM_Transfer_Result", MultipleTransType.Else);
            }
        }
        /// <summary>
        /// 线程执行体
        /// </summary>
        protected void DoThreadStart()
        {
            // Records the pool thread that actually runs the batch. The field stays null until the
            // worker has started.
            threadHandle = Thread.CurrentThread;
            try
            {
                //开始之前将返回值进行复原
                this.resulitSingeton.ReInit();
                // Only the source device is refreshed; despod is left alone, and a null pod simply
                // skips the refresh.
                if (pod != null)
                {
                    pod.RefreshTotalDataAvailable();
                }
                DoProgress();
            }
            catch (BaseCalrivioTransLibException e)
            {
                // Library exceptions pass their own message id and parameters to the error
                // listener before the batch is ended.
                OnProgressErrorRemindEvent(e.MessageId, ErrorLevelEnum.Error, e.MsgParas);
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                //出异常时都终止批量
                OnTotalProgressCompleteEvent("MSG_COM_Transfer_Result", MultipleTransType.Else);
            }
            catch (Exception e)
            {
                // Any other exception is only logged. The listener gets no error event, just the
                // completion with type Else.
                LogMessager.WriteDebug(String.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message));
                //出异常时都终止批量
                OnTotalProgressCompleteEvent("MSG_COM_Transfer_Result", MultipleTransType.Else);
            }
        }

        protected void ProgressComplete(IAsyncResult ar)
        {
            // In .NET Framework, the IAsyncResult returned by a delegate's BeginInvoke is a
            // remoting AsyncResult. Casting to it recovers the invoked delegate without passing it
            // in as state.
            System.Runtime.Remoting.Messaging.AsyncResult result = (System.Runtime.Remoting.Messaging.AsyncResult)ar;
            ProgressThreadHanlder syncInvoke = (ProgressThreadHanlder)result.AsyncDelegate;
            // EndInvoke is called to release the asynchronous call's resources. DoThreadStart
            // already catches every Exception, so ordinary failures are not rethrown here.
            syncInvoke.EndInvoke(ar);
        }

        /// <summary>
        /// 用于碰到错误之后的一些处理,这里有用的地方为同步设备时碰到错误，询问前台是否继续
        /// </summary>
        /// <param name="isok">转换成对应的flag</param>
        public void DosomethingAboutError(bool isok)
        {
            //根据当前的传输类型调用对应的操作类
            if (this.CurrentStepType == MultipleTransType.Medias) // the step name the media steps set
            {
                // The worker for the current type is waiting on detailCollectedEvent after asking
                // the user whether to continue. IsDo receives the isok answer before Set releases
                // it. If the matching progress object is null, the answer is dropped.
                if (mediaprogress != null)
                {
                    //由于等待了detail不会阻塞，所以必须放在这里才会阻塞
                    mediaprogress.IsDo = isok;
                    mediaprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                if (ringtoneprogress != null)
                {
                    //由于等待了detail不会阻塞，所以必须放在这里才会阻塞
                    ringtoneprogress.IsDo = isok;
                    ringtoneprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                if (ibookprogress != null)
                {
                    //由于等待了detail不会阻塞，所以必须放在这里才会阻塞
                    ibookprogress.IsDo = isok;
                    ibookprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Applications)
            {
                // For Applications only itunesappprogress is answered, never appprogress. For any
                // CurrentStepType not listed, such as Else, the call does nothing.
                if (itunesappprogress != null)
                {
                    //由于等待了detail不会阻塞，所以必须放在这里才会阻塞
                    itunesappprogress.IsDo = isok;
                    itunesappprogress.detailCollectedEvent.Set();
                }
            }
        }

        /// <summary>
        /// 任务取消时
        /// </summary>
        public virtual bool SyncCancel()//同步终止
        {
            //置线程中断变量
            this.threadBreak = true;
            //调用当前类型的提示退出
            if (this.CurrentStepType == MultipleTransType.Applications)
            {
                // threadBreak is already raised before forwarding, so the stop flag is set even
                // when no per-type object exists. appprogress takes priority: itunesappprogress is
                // cancelled only when appprogress is null, so the two are never both cancelled in
                // one call.
                if (appprogress != null)
                {
                    appprogress.SyncCancel();
                }
                else if (itunesappprogress != null)
                {
                    itunesappprogress.SyncCancel();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Medias) // the step name the media steps set
            {
                // Each branch forwards the cancel only to the object matching CurrentStepType.
                // Objects for other kinds that already ran or have not started are not told.
                if (mediaprogress != null)
                {
                    mediaprogress.SyncCancel();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                if (ringtoneprogress != null)
                {
                    ringtoneprogress.SyncCancel();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                if (ibookprogress != null)
                {
                    ibookprogress.SyncCancel();
                }
            }

            //调用自身的结束批量进度条时特殊处理用
            return this.EndSync();
        }

        /// <summary>
        /// Ends the sync session on the source device only; despod is never ended here. It can run
        /// several times for one batch, for example from completion, SyncCancel and Dispose. The
        /// base version always returns true, and SyncCancel passes that value straight back to its
        /// caller.
        /// </summary>
        public virtual bool EndSync()
        {
            if (pod != null)
            {
                pod.EndSync();
            }
            return true;
        }


        /// <summary>
        /// Goes through the virtual OnDispose so that a subclass can add its own cleanup and still
        /// reach EndSync by calling the base.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
            this.EndSync();
            GC.Collect();
        }

    }
}
