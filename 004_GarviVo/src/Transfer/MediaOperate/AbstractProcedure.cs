/*
 * Runs a device media operation in a fixed order. It first checks the licence, then runs the
 * subclass's InitProcedure on the caller's thread, then runs DoProcedure on a thread-pool thread
 * through an asynchronous delegate call. Progress, completion, errors and removed items reach
 * subscribers through events raised on whichever thread calls the matching On… method. Subclasses
 * finish by calling a SaveDataChange overload, which either writes the library directly or hands
 * it to an AirSync that reports completion later. Every save path ends with pod.EndSync, and
 * Dispose calls it again when a pod is set.
 */
using System;
using System.Collections.Generic;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;
using System.Threading;
using GarviVo.Exceptions;
using System.Runtime.Remoting.Messaging;
using GarviVo;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using GarviVo.Transfer.MediaTrans;

namespace GarviVo.Transfer.MediaOperate
{
    /// <summary>
    /// Subclasses supply InitProcedure and DoProcedure and must assign pod before StartProcedure
    /// reaches the licence check, because that check, the save methods and OnDispose all use it.
    /// </summary>
    public abstract class AbstractProcedure : IDisposable
    {
        #region Public Events

        #region PublicDelegates

        /// <summary>
        /// 移除集合项的委托
        /// </summary>
        public delegate void RemoveCollectionHandle(int TrackId);

        /// <summary>
        /// 按DBID移除集合项的委托
        /// </summary>
        public delegate void RemoveCollectionByDBIDHandle(long TrackDBID);

        /// <summary>
        /// 消息提示表的委托
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数.</param>
        public delegate void ProcedureMessageHandler(string messID, params object[] parms);

        /// <summary>
        /// 完成的委托
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数.</param>
        public delegate void ProcedureCompeleteHandler(string messID, params object[] parms);

        /// <summary>
        /// 错误信息的委托
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数.</param>
        public delegate void ProcedureErrorHandler(string messID, params object[] parms);

        /// <summary>
        /// 完成的委托
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数.</param>
        public delegate void SingleCompeleteHandler(string messID, params object[] parms);

        /// <summary>
        /// 产品限制消息的委托
        /// </summary>
        /// <param name="pod">pod 对象.</param>
        /// <param name="shareDialogName">分享的dialog名称.</param>
        public delegate void ProductLimitShowHandle(IPod pod, string shareDialogName);

        /// <summary>
        /// 消息提示表的委托
        /// </summary>
        public event ProcedureMessageHandler ProcedureMessageEvent;

        /// <summary>
        /// 委托事件
        /// </summary>
        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;

        /// <summary>
        /// 单一批次执行完之后的委托事件
        /// </summary>
        public event SingleCompeleteHandler SingleCompeleteEvent;

        /// <summary>
        /// 委托事件
        /// </summary>
        public event ProcedureErrorHandler ProcedureErrorEvent;

        /// <summary>
        /// 委托事件 ，产品限制的事件
        /// </summary>
        public event ProductLimitShowHandle ProductLimitShowEvent;
        /// <summary>
        /// Raised through the int overload of OnRemoveCollectionEvent.
        /// </summary>
        public event RemoveCollectionHandle RemoveCollectionEvent;
        /// <summary>
        /// Raised through the long overload of OnRemoveCollectionEvent, so the argument's static
        /// type picks which event fires.
        /// </summary>
        public event RemoveCollectionByDBIDHandle RemoveCollectionByDBIDEvent;

        #endregion PublicDelegates

        /// <summary>
        /// 开始执行
        /// </summary>
        public virtual void StartProcedure()
        {
            // Stored in the protected field so that subclasses can read the registration info
            // while the operation runs.
            software = SoftwareInfo.getInstence();

            if (software.CheckSoftwareIsNotSupportiTunes())
            {
                // When the licence check fails, only the product-limit event is raised.
                // InitProcedure is not called, and no completion or error event follows.
                OnProductLimitShowEvent(pod, "UpdateProduct");

                return;
            }

            // A false result from InitProcedure ends the call silently. Raising any message is
            // left to the subclass.
            if (InitProcedure())
            {
                ThreadProcedureHanlder asyncDelegate = new ThreadProcedureHanlder(DoThreadStart);
                AsyncCallback callback = new AsyncCallback(ProcedureComplete);

                // BeginInvoke queues DoThreadStart on a thread-pool thread and returns at once, so
                // StartProcedure never waits for the work to finish.
                asyncDelegate.BeginInvoke(callback,null);
            }
        }

        private void DoThreadStart()
        {
            // This is the pool thread, not a dedicated one. threadHandle stays null until this
            // line runs.
            threadHandle = Thread.CurrentThread;

            try
            {
                DoProcedure();
            }
            catch (BaseCalrivioTransLibException ex)
            {
                // Library exceptions carry their own message ID and parameters, so subscribers get
                // the specific text.
                OnProcedureErrorEvent(ex.MessageId, ex.MsgParas);

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace,ex.Message), LogMessager.LogMessageType.Error);
            }
            catch (Exception ex)
            {
                // Any other exception is reported under one generic ID with no parameters. Because
                // of this catch, no ordinary exception escapes to EndInvoke.
                OnProcedureErrorEvent("MSG_SystemError_Unknown_Error", null);

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

            }
        }

        /// <summary>
        /// 线程完成的事件
        /// </summary>
        /// <param name="ar">线程异步结果.</param>
        protected void ProcedureComplete(IAsyncResult ar)
        {
            // The runtime passes an AsyncResult here, which exposes the delegate that BeginInvoke
            // was called on.
            AsyncResult result = (AsyncResult)ar;
            ThreadProcedureHanlder method = (ThreadProcedureHanlder)result.AsyncDelegate;

            // EndInvoke completes the BeginInvoke pair. It runs on the pool thread after
            // DoThreadStart returns.
            method.EndInvoke(ar);
        }

        /// <summary>
        /// 触发消息显示的事件
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数信息.</param>
        protected virtual void OnProcedureMessageEvent(string messID, params object[] parms)
        {
            // The null check makes raising a no-op when nobody has subscribed.
            if (ProcedureMessageEvent != null)
            {
                ProcedureMessageEvent(messID, parms);
            }
        }

        /// <summary>
        /// 触发消息完成的事件
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数信息.</param>
        protected virtual void OnProcedureCompeleteEvent(string messID, params object[] parms)
        {
            if (ProcedureCompeleteEvent != null)
            {
                ProcedureCompeleteEvent(messID, parms);
            }
        }

        /// <summary>
        /// 触发消息完成的事件
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数信息.</param>
        protected virtual void OnSingleCompeleteEvent(string messID, params object[] parms)
        {
            if (SingleCompeleteEvent != null)
            {
                SingleCompeleteEvent(messID, parms);
            }
        }

        /// <summary>
        /// Example: passing a long DBID such as 5000000000L resolves here, while a plain int track
        /// ID resolves to the overload below.
        /// </summary>
        protected virtual void OnRemoveCollectionEvent(long Id)
        {
            if (RemoveCollectionByDBIDEvent != null)
            {
                RemoveCollectionByDBIDEvent(Id);
            }
        }
        protected virtual void OnRemoveCollectionEvent(int Id)
        {
            if (RemoveCollectionEvent != null)
            {
                RemoveCollectionEvent(Id);
            }
        }
        /// <summary>
        /// 触发错误信息的事件
        /// </summary>
        /// <param name="messID">消息ID.</param>
        /// <param name="parms">参数信息.</param>
        protected virtual void OnProcedureErrorEvent(string messID, params object[] parms)
        {
            if (ProcedureErrorEvent != null)
            {
                ProcedureErrorEvent(messID, parms);
            }
        }

        /// <summary>
        /// 显示产品限制的窗体
        /// </summary>
        /// <param name="pod">pod对象.</param>
        /// <param name="shareDialogName">分享的dialog名称.</param>
        protected virtual void OnProductLimitShowEvent(IPod pod, string shareDialogName)
        {
            if (this.ProductLimitShowEvent != null)
            {
                this.ProductLimitShowEvent(pod, shareDialogName);
            }
        }

        #endregion Public Events

        #region Abstract methods

        /// <summary>
        /// 初始化的方法
        /// </summary>
        /// <returns>是否成功.</returns>
        protected abstract bool InitProcedure();

        /// <summary>
        /// 执行过程
        /// </summary>
        protected abstract void DoProcedure();

        #endregion Abstract methods

        #region SaveDataChange

        /// <summary>
        /// 保存数据到设备
        /// </summary>
        /// <param name="ctrType">Pod设备里的数据类型</param>
        protected void SaveDataChange(SyncCtrType ctrType)
        {
            // When threadBreak is set, nothing is written, but completion is still reported so
            // that listeners see the operation end.
            if (!this.threadBreak)
            {
                try
                {
                    // Wireless devices save through AirSync, and completion comes from its
                    // SyncFinishedEvent instead of being raised here.
                    if (pod.DeviceInfo.IsAirSync)
                    {
                        airsync = new AirSync(pod, ctrType);
                        airsync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
                        airsync.StartSync();
                    }
                    else
                    {
                        // Only after SaveChanges returns is completion raised. If it throws
                        // SQLiteOperationException, this overload raises the error event alone,
                        // with no completion.
                        pod.SaveChanges();
                        OnProcedureCompeleteEvent("MSG_COM_Completed");
                    }
                }
                catch (SQLiteOperationException ex)
                {
                    OnProcedureErrorEvent(ex.MessageId, ex.MsgParas);
                }
            }
            else
            {
                OnProcedureCompeleteEvent("MSG_COM_Completed");
            }

            // Runs after all three branches, but an exception other than SQLiteOperationException
            // skips it.
            pod.EndSync();
        }

        /// <summary>
        /// 保存数据到设备
        /// </summary>
        /// <param name="ctrType">Pod设备里的数据类型</param>
        /// <param name="mediaType">Nodes类型数据</param>
        protected void SaveDataChange(SyncCtrType ctrType, Nodes mediaType)
        {
            if (!this.threadBreak)
            {
                try
                {
                    if (pod.DeviceInfo.IsAirSync)
                    {
                        // This is the same flow as the overload above, except that the Nodes value
                        // is passed to AirSync so it syncs that kind of data.
                        airsync = new AirSync(pod, mediaType, ctrType);
                        airsync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
                        airsync.StartSync();
                    }
                    else
                    {
                        pod.SaveChanges();
                        //拷贝完成
                        OnProcedureCompeleteEvent("MSG_COM_Completed");
                    }
                }
                catch (SQLiteOperationException ex)
                {
                    // Unlike the single-argument overload, a save failure here raises the error
                    // and then the completion event.
                    OnProcedureErrorEvent(ex.MessageId, ex.MsgParas);

                    OnProcedureCompeleteEvent("MSG_COM_Completed");
                }
            }
            else
            {
                OnProcedureCompeleteEvent("MSG_COM_Completed");
            }

            pod.EndSync();
        }

        /// <summary>
        /// Event OnFinishedEvent
        /// </summary>
        private void OnSyncFinishedEvent()
        {
            // Passing null as the params array gives handlers a null parms array, not an empty
            // one.
            OnProcedureCompeleteEvent("MSG_COM_Completed", null);

            if ((pod.DeviceInfo.IsAirSync) && (airsync != null))
            {
                // Removing a freshly built delegate works because delegates with the same target
                // and method compare equal. This detaches the handler from the AirSync that was
                // built last.
                airsync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(OnSyncFinishedEvent);
            }
            // Blocks whichever thread raised SyncFinishedEvent for 200 milliseconds before control
            // returns to it.
            Thread.Sleep(200);
        }

        #endregion SaveDataChange

        #region Data

        /// <summary>
        /// The AutoResetEvent of timestamp have get and lock
        /// </summary>
        public AutoResetEvent detailCollectedEvent = new AutoResetEvent(false);

        /// <summary>
        /// 声明pod对象
        /// </summary>
        protected IPod pod;
        /// <summary>
        /// Replaced on every wireless save, so it refers only to the most recent sync.
        /// </summary>
        private AirSync airsync;
        /// <summary>
        /// The Set of rebind data library
        /// </summary>
        protected HashSet<MediaType> rebindSet = new HashSet<MediaType>();

        /// <summary>
        /// 软件注册信息
        /// </summary>
        protected SoftwareInfo software = null;

        /// <summary>
        /// Determine if the thread cutting
        /// </summary>
        protected bool threadBreak = false;

        /// <summary>
        /// 声明运行的线程
        /// </summary>
        protected Thread threadHandle;

        //线程执行的委托+call back
        public delegate void ThreadProcedureHanlder();

        #endregion Data

        #region IDisposable 成员
        /// <summary>
        /// Subclasses change disposal by overriding OnDispose, not this method.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
            if (pod != null)
            {
                // Calls EndSync again even if a SaveDataChange call has already ended the sync.
                pod.EndSync();
            }

            // Forces a full garbage collection on every dispose.
            GC.Collect();
        }
        #endregion
    }
}
