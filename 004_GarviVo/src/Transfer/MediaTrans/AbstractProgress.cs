/*
 * Runs a media transfer job in the background and turns its byte counts into progress, speed and
 * time-left values raised as events. startProgress loads the SoftwareInfo singleton, asks the
 * subclass's BeforeProgress to prepare, then starts a 10 ms timer and runs DoProgress through an
 * asynchronous delegate. While copying, the subclass reports each chunk to OnFileCopyProgress,
 * which reads the TakeTime and TransferRate that the timer keeps current. The trial checks compare
 * successCount plus per-device counts read through DeviceRegInfo against the SoftwareInfo limits,
 * and CheckSupportMediaType records refused kinds in ignoreMediaTypeSet. Conversion hands the work
 * to the shared MediaConverter on its own thread and forwards that converter's events until it
 * reports that all encoding has finished.
 */
using System;
using System.Collections.Generic;
using GarviVo.Parsers.iTunesDB;
using System.Threading;
using ToolsHelper;
using SysLog = ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using System.Runtime.Remoting.Messaging;
using System.IO;
using GarviVo.Exceptions;
using GarviVo.CommonEnum;
using GarviVo.Converter.ConvertTools;
using System.Timers;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 进度条基类
    /// </summary>
    public abstract class AbstractProgress:IDisposable
    {
        #region 事件定义

        public delegate void FileTotalProgressMessageHandler(string messID, params object[] parms);
        /// <summary>
        /// 每次总进度有改变
        /// </summary>
        public event FileTotalProgressMessageHandler FileTotalProgressMessageEvent;

        public delegate void FileProgressMessageHandler(string messID, params object[] parms);
        /// <summary>
        /// 每次单个文件进度有改变
        /// </summary>
        public event FileProgressMessageHandler FileProgressMessageEvent;

        public delegate void FileProgressDetailHandler(long TotalTime,long TakeTime,double singleProgressValue, double totalProgressValue);
        /// <summary>
        /// 每次进度有改变
        /// </summary>
        public event FileProgressDetailHandler FileProgressDetailEvent;

        public delegate void FileProgressCompleteHandle(string messID, bool closeflag, params object[] parms);
        /// <summary>
        /// 执行结果
        /// </summary>
        public event FileProgressCompleteHandle FileProgressCompleteEvent;

        public delegate void SingleProgressCompleteHandle(string fileinfo);
        /// <summary>
        /// 完成单个文件传输
        /// </summary>
        public event SingleProgressCompleteHandle SingelProgessCompleteEvent;

        public delegate void ProductLimitUpdateHandler();
        /// <summary>
        /// 显示产品更新消息
        /// </summary>
        public event ProductLimitUpdateHandler ProductLimitUpdateEvent;

        public delegate void ProductLimitShowHandle(string srcIdentity, string desIdentity,TransTypeEnum transType);
        /// <summary>
        /// 显示产品限制消息
        /// </summary>
        public event ProductLimitShowHandle ProductLimitShowEvent;

        public delegate void ProgressPopupHandler(string messID, ErrorLevelEnum errLevel, params object[] parms);
        /// <summary>
        /// 产品执行过程的弹出框
        /// </summary>
        public event ProgressPopupHandler ProgressPopupEvent;

        public delegate void ProgressTextBoxHandler(string messID, params object[] parms);
        /// <summary>
        /// 写文件
        /// </summary>
        public event ProgressTextBoxHandler ProgressTextBoxEvent;

        public delegate void CancelSyncHandler();
        /// <summary>
        /// 取消同步
        /// </summary>
        public event CancelSyncHandler CancelSyncEvent;

        public delegate void TrackCreateCompletedHandler(Track track);
        public event TrackCreateCompletedHandler TrackCreateCompletedEvent;

        public delegate void TrackFileIsExistHandler(bool IsExist, int TrackId);
        /// <summary>
        /// 当文件存在ipod硬盘时
        /// </summary>
        public event TrackFileIsExistHandler TrackFileIsExistEvent;

        public delegate void StartConvertHandler();
        public event StartConvertHandler StartConvertEvent;

        public delegate void EncodeProgressHandler(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue);
        public event EncodeProgressHandler EncodeProgressEvent;

        public delegate void EncodePopupHandler(string messID, ErrorLevelEnum errLevel, params object[] parms);
        public event EncodePopupHandler EncodePopupEvent;

        public delegate void EncodeTotalProgressHandler(string MessID, params object[] parms);
        public event EncodeTotalProgressHandler EncodeTotalProgressEvent;

        public delegate void AllEncodeFinishedHandler(string messID, params object[] parms);
        public event AllEncodeFinishedHandler AllEncodeFinishedEvent;

        #endregion '事件定义'

        #region 共享变量
        /// <summary>
        /// 设备IPOD指针
        /// </summary>
        protected IPod pod;
        /// <summary>
        /// Passed unchanged to ProductLimitShowEvent by OnProductLimitShowAEvent, together with
        /// DesIdentify and TransType; null until a subclass assigns it.
        /// </summary>
        protected string SourceIdentify = null;
        protected string DesIdentify = null;
        protected TransTypeEnum TransType;
        /// <summary>
        /// 命令是超时 
        /// </summary>
        public System.Threading.AutoResetEvent detailCollectedEvent = new System.Threading.AutoResetEvent(false);
        public bool IsDo = true;
        /// <summary>
        /// 进度条线程中断变量
        /// </summary>
        protected bool threadBreak = false;
        /// <summary>
        /// Read-only view of threadBreak. Only SyncCancel and OnSyncCancelled set it, and nothing
        /// here clears it, so once true it stays true for the life of this instance.
        /// </summary>
        public bool ThreadBreak
        {
            get { return threadBreak; }
        }
        /// <summary>
        /// Set by DoThreadStart to the thread that runs DoProgress; null until the job has started,
        /// and in that case SuspendThread and WakeupThread do nothing.
        /// </summary>
        protected Thread threadHandle;
        /// <summary>
        /// 作品授权信息
        /// </summary>
        protected SoftwareInfo software;

        /// <summary>
        /// 计算传输速度计时器
        /// </summary>
        public System.Timers.Timer CalculateTimer;

        /// <summary>
        /// Measures the real time since the timer was started, which CalculateTimer_Elapsed copies into TakeTime.
        /// </summary>
        private System.Diagnostics.Stopwatch takeTimeWatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Filled from CheckIniUsedTime for the device's serial number; the trial checks treat a
        /// value of -1 here, or in DeviceExportNum, as a refusal.
        /// </summary>
        protected int DeviceImportNum = 0;//写ini文件获取的设备导入数
        /// <summary>
        /// 写ini文件获取的设备导出数
        /// </summary>
        protected int DeviceExportNum = 0;
        /// <summary>
        /// 成功条数
        /// </summary>
        protected int successCount = 0;
        /// <summary>
        /// 存在条数
        /// </summary>
        protected int exsitCount = 0;
        /// <summary>
        /// 失败条数
        /// </summary>
        protected int faildCount = 0;
        /// <summary>
        /// 忽略条数
        /// </summary>
        protected int ignoreCount = 0;
        /// <summary>
        /// 总传输数据大小(字节)
        /// </summary>
        protected long transTotalSize = 0;
        /// <summary>
        /// 当前正在复制的文件大小(字节)
        /// </summary>
        protected long currentFileSize = 0;
        /// <summary>
        /// 当前正在复制的文件已复制大小(字节)
        /// </summary>
        protected long currentFileCopidSize = 0;
        /// <summary>
        /// 总的已复制的数据(字节)
        /// </summary>
        protected long CopidByte = 0;
        /// <summary>
        /// 总的已花费的时间(秒)
        /// </summary>
        protected double TakeTime = 0;
        /// <summary>
        /// 总传输完成预计时间(秒)
        /// </summary>
        protected long TotalTime = 0;
        /// <summary>
        /// 总传输速度(字节/秒)
        /// </summary>
        protected double TransferRate = 0;
        /// <summary>
        /// 当前文件索引
        /// </summary>
        protected int CurrentItem;
        /// <summary>
        /// 总文件数
        /// </summary>
        protected int TotalItem;
        /// <summary>
        /// Stays null until conversion ends, when OnAllEncodeFinishedEvent copies
        /// mediaConv.OutputPathList into it.
        /// </summary>
        public List<string> OutputFileArr;

        /// <summary>
        /// 不同步的媒体类型集合
        /// </summary>
        protected HashSet<string> ignoreMediaTypeSet = new HashSet<string>();

        /// <summary>
        /// 重新绑定来源集
        /// </summary>
        protected HashSet<MediaType> _rebindSet = new HashSet<MediaType>();

        /// <summary>
        /// Shared singleton. startProgress calls ReInit on it before every job, and DoThreadStart
        /// again before DoProgress, so results left by an earlier job are discarded when a new one
        /// starts, even one refused before it runs.
        /// </summary>
        public ResultSingleton ResultList = ResultSingleton.getInstence();

        /// <summary>
        /// Shared singleton, so every instance that starts a conversion attaches its handlers to
        /// the same converter object.
        /// </summary>
        public MediaConverter mediaConv = MediaConverter.getInstence();
        /// <summary>
        /// An empty value makes StartConvertMedia fill in the application data folder on first use.
        /// </summary>
        protected String ConvertCacheFolder = "";
        #endregion '共享变量'

        #region 抽象方法
        /// <summary>
        /// startProgress前置操作,比如计算总传送大小等。
        /// </summary>
        /// <returns></returns>
        protected abstract Boolean BeforeProgress();
        /// <summary>
        /// 进度操作执行
        /// </summary>
        protected abstract void DoProgress();
        #endregion

        #region 内部事件委托
        /// <summary>
        /// Has the same signature as DoThreadStart, so startProgress can run that method through
        /// BeginInvoke.
        /// </summary>
        public delegate void ProgressThreadHanlder();
        #endregion

        #region 执行线程控制方法

        /// <summary>
        /// 线程启动方法
        /// </summary>
        public virtual void startProgress()
        {
            // The trial-check methods below read this field, so they depend on startProgress
            // having set it before DoProgress calls them.
            software = SoftwareInfo.getInstence();
            ResultList.ReInit();
            //check ProductName
            if (!software.CheckSoftwareIsNotSupportiTunes())
            {
                // BeforeProgress runs on the caller's thread before any timer or worker starts. If
                // it returns false, the job ends at once and reports whatever counts it holds, all
                // zero unless BeforeProgress changed them.
                if (this.BeforeProgress())
                {
                    SysLog.LogMessager.WriteDebug("startProgress BeforeProgress OK");
                    // A new timer is created on every run. With no synchronizing object set,
                    // Elapsed fires on thread-pool threads. Each tick reads the real elapsed time
                    // from takeTimeWatch, which is started together with the timer.
                    CalculateTimer = new System.Timers.Timer();
                    CalculateTimer.Interval = 10;
                    CalculateTimer.Elapsed += new ElapsedEventHandler(CalculateTimer_Elapsed);
                    takeTimeWatch.Reset();
                    takeTimeWatch.Start();
                    CalculateTimer.Start();
                    // BeginInvoke runs DoThreadStart on a thread-pool thread, so startProgress
                    // returns immediately; ProgressComplete is called once DoThreadStart has
                    // returned.
                    ProgressThreadHanlder t_delegate = new ProgressThreadHanlder(DoThreadStart);
                    AsyncCallback complete = new AsyncCallback(ProgressComplete);
                    t_delegate.BeginInvoke(complete, null);
                }
                else
                {
                    SysLog.LogMessager.WriteDebug("startProgress BeforeProgress failed");
                    // The result parameters go out as strings, always in the order success, exist,
                    // failed, ignored.
                    this.OnFileProgressCompleteEvent(
                        "MSG_COM_Transfer_Result",
                        false,
                        successCount.ToString(),
                        exsitCount.ToString(),
                        faildCount.ToString(),
                        ignoreCount.ToString()
                        );
                }
            }
            else
            {
                SysLog.LogMessager.WriteDebug("Software isn't support iTunes");
                this.OnProductLimitUpdateEvent();
                this.OnFileProgressCompleteEvent(
                    "MSG_COM_Transfer_Result",
                    false,
                    successCount.ToString(),
                    exsitCount.ToString(),
                    faildCount.ToString(),
                    ignoreCount.ToString()
                    );
            }
        }
        /// <summary>
        /// 定义线程执行方法
        /// </summary>
        protected void DoThreadStart()
        {
            // The worker thread is kept so that SuspendThread and WakeupThread act on it rather
            // than on the thread that calls them.
            threadHandle = System.Threading.Thread.CurrentThread;
            //begin progress
            try
            {
                ResultList.ReInit();
                if (pod != null)
                {
                    // Refreshes the device's available-space figure before the subclass transfers
                    // anything; skipped when no device is set.
                    pod.RefreshTotalDataAvailable();
                }
                // Any exception from DoProgress ends up in one of the two handlers below. Neither
                // handler raises FileProgressCompleteEvent: each shows a popup and calls EndSync,
                // which stops the timer and the device sync.
                this.DoProgress();//do real progress move here;
            }
            catch (BaseCalrivioTransLibException ex)
            {
                // Library exceptions carry their own message id and parameters to the popup. Every
                // other exception becomes the generic unknown-error message with no parameters.
                this.OnProgressPopupEvent(ex.MessageId, ErrorLevelEnum.Error,ex.MsgParas);
                SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                EndSync();
            }
            catch (Exception ex)
            {
                this.OnProgressPopupEvent("MSG_SystemError_Unknown_Error", ErrorLevelEnum.Error,null);
                SysLog.LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                EndSync();
            }
        }
        /// <summary>
        /// 任务执行完后,释放线程资源
        /// </summary>
        /// <param name="ar"></param>
        protected void ProgressComplete(IAsyncResult ar)
        {
            // EndInvoke completes the BeginInvoke call from startProgress and frees its
            // asynchronous state. An exception that escaped DoThreadStart would be thrown again
            // here, on the callback thread.
            AsyncResult result = (AsyncResult)ar;
            ProgressThreadHanlder caller = (ProgressThreadHanlder)result.AsyncDelegate;
            caller.EndInvoke(ar);

        }

        /// <summary>
        /// 挂起线程
        /// </summary>
        public void SuspendThread()
        {
            if (this.threadHandle != null)
            {
                // Stops the worker wherever it has reached. CalculateTimer keeps running, so
                // TakeTime keeps growing while the worker is paused.
                this.threadHandle.Suspend();
            }
        }

        /// <summary>
        /// 唤醒线程
        /// </summary>
        public void WakeupThread()
        {
            if (this.threadHandle != null)
            {
                this.threadHandle.Resume();
            }
        }

        #endregion

        #region 产品试用限制方法

        /// <summary>
        /// 初使化进度条线程通用变量
        /// </summary>
        protected void InitGlobalVar()
        {
            // Reads both counters for the device in pod, so pod must not be null. Both fields are
            // overwritten on every call.
            DeviceRegInfo deviceInfo = DeviceRegInfo.getInstence();
            //根据导入导出来设置变量
            DeviceImportNum = deviceInfo.CheckIniUsedTime(pod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
            DeviceExportNum = deviceInfo.CheckIniUsedTime(pod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
        }
        /// <summary>
        /// 初使化进度条线程通用变量
        /// </summary>
        private void GetSourceShareInfo(IPod spod)
        {
            DeviceRegInfo sdeviceInfo = DeviceRegInfo.getInstence();
            //获取Export数
            DeviceExportNum = sdeviceInfo.CheckIniUsedTime(spod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
        }
        /// <summary>
        /// 初使化进度条线程通用变量
        /// </summary>
        private void GetTargetShareInfo(IPod tpod)
        {
            DeviceRegInfo tdeviceInfo = DeviceRegInfo.getInstence();
            //获取Import数
            DeviceImportNum = tdeviceInfo.CheckIniUsedTime(tpod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
        }

        /// <summary>
        /// 检测设备分享具体信息
        /// </summary>
        /// <param name="spod">源设备指针</param>
        /// <param name="tpod">目标设备指针</param>
        /// <returns>True:检查通过 False:不通过</returns>
        protected bool CheckShareInfo(IPod spod, IPod tpod)
        {
            // The export count comes from the source device and the import count from the target
            // device. Both overwrite the shared fields.
            GetSourceShareInfo(spod);
            GetTargetShareInfo(tpod);
            // For the TheFree program type, this check raises the update event and refuses the
            // transfer before the registration test.
            if (software.ProgramBaseInfo.AppType == ProgramType.TheFree)
            {
                OnProductLimitUpdateEvent();
                return false;
            }
            //如果no registered
            if (!software.IsRegister)
            {
                //if are ipod export proccess
                //DeviceExportNum在成功一条后才加一
                if (successCount + DeviceExportNum >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
                //DeviceImportNum在成功一条后才加一
                if (successCount + DeviceImportNum >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检测导入产品试用限制信息
        /// </summary>
        /// <returns>True:检查通过 False:不通过</returns>
        protected bool CheckShareImporterInfo()
        {
            // For TheFree, this check shows the limit message but still returns true, so the
            // transfer goes ahead.
            InitGlobalVar();
            if (software.ProgramBaseInfo.AppType == ProgramType.TheFree)
            {
                OnProductLimitShowAEvent();
                return true;
            }
            //如果no registered
            if (!software.IsRegister)
            {
                //DeviceImportNum在成功一条后才加一
                if (successCount + DeviceImportNum >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 检测导出产品试用限制信息
        /// </summary>
        /// <returns>True:检查通过 False:不通过</returns>
        protected bool CheckShareExporterInfo()
        {
            // Same as CheckShareImporterInfo, but it tests the export count against ExportNum.
            InitGlobalVar();
            if (software.ProgramBaseInfo.AppType == ProgramType.TheFree)
            {
                OnProductLimitShowAEvent();
                return true;
            }
            //如果no registered
            if (!software.IsRegister)
            {
                //if are ipod export proccess
                //DeviceExportNum在成功一条后才加一
                if (successCount + DeviceExportNum >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检测ipod到ipod传输
        /// </summary>
        /// <param name="spod">源设备指针</param>
        /// <param name="SourceDeviceExportNum">源设备已试用导出数目</param>
        /// <returns>True:检查通过 False:不通过</returns>
        protected bool CheckShareImportBetween(IPod spod,out int SourceDeviceExportNum)
        {
            // The out value is read from spod before any return, so the caller always gets the
            // source export count. The import count comes from pod through InitGlobalVar.
            InitGlobalVar();
            DeviceRegInfo Device = DeviceRegInfo.getInstence();
            SourceDeviceExportNum = Device.CheckIniUsedTime(spod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
            if (software.ProgramBaseInfo.AppType == ProgramType.TheFree)
            {
                OnProductLimitShowAEvent();
                return true;
            }
            //如果no registered
            if (!software.IsRegister)
            {
                //if are ipod export proccess
                //DeviceExportNum在成功一条后才加一
                if (successCount + SourceDeviceExportNum >= software.ExportNum || SourceDeviceExportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
                //DeviceImportNum在成功一条后才加一
                if (successCount + DeviceImportNum >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                {
                    OnProductLimitShowAEvent();
                    return false;
                }
            }
            return true;
        }

        #endregion
        #region 传输大小、时间方法

        /// <summary>
        /// Average speed so far, in bytes per second. For example, CopidByte 5,000,000 with
        /// TakeTime 2.5 gives 2,000,000. The speed stays 0 until the first tick has added time,
        /// which avoids dividing by zero.
        /// </summary>
        protected void CalculateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (TakeTime > 0)
            {
                this.TransferRate = CopidByte / TakeTime;
            }
            else
            {
                this.TransferRate = 0;
            }
            // TakeTime follows the real time measured since the timer started, however often
            // the ticks actually arrive.
            TakeTime = takeTimeWatch.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// 计算当前要复制的文件大小
        /// </summary>
        /// <param name="path">文件或文件夹路径</param>
        protected void CalculateFileSize(string path)
        {
            // A folder adds all its files to transTotalSize without changing currentFileSize. A
            // single file sets currentFileSize and adds it to the total. A path that is neither
            // changes nothing. A length that can't be read counts as 0.
            long size = 0;

            if (Directory.Exists(path))
            {
                CalculateFolderSize(path);
            }
            else if (File.Exists(path))
            {
                //get file size
                try
                {
                    size = new FileInfo(path).Length;
                }
                catch
                {
                    size = 0;
                }

                this.currentFileSize = size;
                transTotalSize += currentFileSize;
            }
        }

        /// <summary>
        /// 计算当前要复制的文件大小
        /// </summary>
        /// <param name="fileSize">文件大小</param>
        protected void CalculateFileSize(uint fileSize)
        {
            // For sizes that are already known, so no file system access is needed; it updates the
            // fields the same way as the path overload.
            this.currentFileSize = fileSize;
            transTotalSize += currentFileSize;
        }
        /// <summary>
        /// 计算需要传输的总大小
        /// </summary>
        /// <param name="SrcPath">文件或文件夹路径</param>
        /// <returns></returns>
        protected long CalculateTransSize(string SrcPath)
        {
            // Unlike CalculateFileSize, this returns the size and leaves every field unchanged. A
            // path that is neither a folder nor a file gives 0.
            long totalSize = 0;
            long size = 0;
            if (Directory.Exists(SrcPath))
            {
                RecCalcuSize(SrcPath, ref totalSize);
            }
            else if (File.Exists(SrcPath))
            {
                //get file size
                try
                {
                    size = new FileInfo(SrcPath).Length;
                }
                catch
                {
                    size = 0;
                }
                totalSize = size;
            }

            return totalSize;
        }

        /// <summary>
        /// 计算传输总大小
        /// </summary>
        /// <param name="SrcPath">源文件夹路径</param>
        private void CalculateFolderSize(string SrcPath)
        {
            // Adds straight into transTotalSize and recurses once per nested folder. An unreadable
            // file length counts as 0, but an exception from GetFiles or GetDirectories is not
            // caught here.
            string[] fileArr = Directory.GetFiles(SrcPath);
            long size = 0;
            if (fileArr != null)
                foreach (string srcFile in fileArr)
                {
                    if (File.Exists(srcFile))
                    {
                        //get file size
                        try
                        {
                            size = new FileInfo(srcFile).Length;
                        }
                        catch
                        {
                            size = 0;
                        }
                        transTotalSize += size;
                    }
                }

            string[] SubDirArr = Directory.GetDirectories(SrcPath);
            if (SubDirArr != null)
                foreach (string dir in SubDirArr)
                {
                    CalculateFolderSize(dir);
                }
        }

        /// <summary>
        /// Walks the folders the same way as CalculateFolderSize, but adds into the caller's ref
        /// total instead of the field.
        /// </summary>
        private void RecCalcuSize(string FolderPath, ref long totalSize)
        {
            string[] fileArr = Directory.GetFiles(FolderPath);
            long size = 0;
            if (fileArr != null)
                foreach (string srcFile in fileArr)
                {
                    if (File.Exists(srcFile))
                    {
                        //get file size
                        try
                        {
                            size = new FileInfo(srcFile).Length;
                        }
                        catch
                        {
                            size = 0;
                        }
                        totalSize += size;
                    }
                }
            string[] SubDirArr = Directory.GetDirectories(FolderPath);
            if (SubDirArr != null)
                foreach (string dir in SubDirArr)
                {
                    RecCalcuSize(dir, ref totalSize);
                }
        }

        #endregion

        #region 传输文件前检测条件

        /// <summary>
        /// 检查ipod设备是否支持指定媒体类型
        /// </summary>
        /// <param name="MediaTypeInt">媒体类型</param>
        /// <param name="IsVideo">视频</param>
        /// <returns></returns>
        protected bool CheckSupportMediaType(int MediaTypeInt, bool IsVideo)
        {
            // Each kind is checked against one device flag. On refusal, a label is added to
            // ignoreMediaTypeSet; the set keeps one copy of each label however often the same kind
            // is refused. A value that matches no case returns false and adds no label.
            MediaType sourceType = (MediaType)MediaTypeInt;
            switch (sourceType)
            {

                // Combined audio-and-video items count as music here.
                case MediaType.AudioAndVideo:
                case MediaType.Audio:
                    if (pod.DeviceInfo.IsSupportMusic)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("Music");
                    return false;
                case MediaType.Video:
                    if (pod.DeviceInfo.IsSupportMovie)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("Movie");
                    return false;
                case MediaType.Podcast:
                    if (pod.DeviceInfo.IsSupportiPodcast)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("Podcast");
                    return false;
                // For example, a video podcast passes only if the device supports both podcasts
                // and video; failing either flag records the VideoPodcast label.
                case MediaType.VideoPodcast:
                    if (pod.DeviceInfo.IsSupportiPodcast && pod.DeviceInfo.IsSupportVideo)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("VideoPodcast");
                    return false;
                case MediaType.Audiobook:
                    if (pod.DeviceInfo.IsSupportAudioBook)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("AudioBook");
                    return false;
                case MediaType.MusicVideo:
                    if (pod.DeviceInfo.IsSupportMV)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("MusicVideo");
                    return false;
                case MediaType.TVShow:
                case MediaType.TVAndMusic:
                    if (pod.DeviceInfo.IsSupportTVShow)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("TVShow");
                    return false;
                case MediaType.Ringtone:
                    if (pod.DeviceInfo.IsSupportRingtone)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("Ringtone");
                    return false;
                case MediaType.iTunesU:
                case MediaType.iTunesUGroup:
                case MediaType.iTunesUVideo:
                    // All three iTunesU kinds use the same device flag; IsVideo only chooses which
                    // label is recorded on refusal.
                    if (IsVideo)
                    {
                        if (pod.DeviceInfo.IsSupportiTunesU)
                        {
                            return true;
                        }
                        ignoreMediaTypeSet.Add("iTunesUVideo");
                        return false;
                    }

                    if (pod.DeviceInfo.IsSupportiTunesU)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("iTunesU");

                    return false;
                case MediaType.Books:
                case MediaType.PDFBooks:
                    if (pod.DeviceInfo.IsSupportIBook)
                    {
                        return true;
                    }
                    ignoreMediaTypeSet.Add("iBook");
                    return false;
                default:
                    return false;
            }
        }
        #endregion

        #region 结束进度条线程方法
        /// <summary>
        /// 停止运行
        /// </summary>
        public virtual Boolean EndSync()
        {
            // The null checks let this run before startProgress or with no device. It can be
            // reached several times in one job, from completion, failure, cancel and Dispose, and
            // it always returns true.
            if (CalculateTimer != null)
            {
                CalculateTimer.Stop();
            }
            if (pod != null)
            {
                pod.EndSync();
            }
            return true;
        }
        /// <summary>
        /// 停止运行
        /// </summary>
        public virtual Boolean SyncCancel()
        {
            // The flag is set before the sync ends, so a worker that reads ThreadBreak sees the
            // cancel even if stopping the device fails.
            threadBreak = true;
            return EndSync();
        }

        /// <summary>
        /// The transfers to a device save its database before they copy the files, so the tracks a
        /// cancel leaves uncopied leave the database again, with their playlist entries, as
        /// DeleteTrack takes a track out (IPod.VerifyRemoveTracks), and the database is saved.
        /// </summary>
        protected void RemoveUncopiedTracks(List<Track> uncopiedTracks)
        {
            foreach (Track track in uncopiedTracks)
            {
                pod.VerifyRemoveTracks(track);
            }
            pod.SaveChanges();
        }

        /// <summary>
        /// The book jobs save Books.plist after the database, so the books a cancel leaves uncopied
        /// leave both again. After a failed save the database is still dirty and neither holds them:
        /// they only leave the device object.
        /// </summary>
        protected void RemoveUncopiedBooks(List<Track> uncopiedBooks)
        {
            if (pod._musicDatabase.IsDirty)
            {
                uncopiedBooks.ForEach(t => pod.VerifyRemoveTracks(t));
            }
            else if (uncopiedBooks.Count > 0)
            {
                new GarviVo.Transfer.Util.DeleteBookPlist(pod).DeletePlistItem(uncopiedBooks.ConvertAll(t => t.DBId.ToString("X")));
                RemoveUncopiedTracks(uncopiedBooks);
            }
        }
        #endregion

        #region 抛弃消息方法


        protected virtual void OnFileProgressMessageEvent(string messID, params object[] parms)
        {
            // Each raiser checks for null first, because invoking an event with no subscribers
            // would throw.
            if (FileProgressMessageEvent != null)
            {
                FileProgressMessageEvent(messID, parms);
            }
        }

        protected virtual void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            if (FileTotalProgressMessageEvent != null)
            {
                FileTotalProgressMessageEvent(messID, parms);
            }
        }

        protected virtual void OnFileProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            if (FileProgressDetailEvent != null)
            {
                FileProgressDetailEvent(TotalTime, TakeTime, singleProgressValue, totalProgressValue);
            }
        }

        /// <summary>
        /// Ending the sync and forcing a collection happen only when a handler is attached. With no
        /// subscriber, this raiser leaves the timer running.
        /// </summary>
        protected virtual void OnFileProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (FileProgressCompleteEvent != null)
            {
                FileProgressCompleteEvent(messID, closeflag, parms);
                this.EndSync(); 
                System.GC.Collect();
            }
        }

        protected virtual void OnSingelProgessCompleteEvent(string fileinfo)
        {
            if (SingelProgessCompleteEvent != null)
            {
                this.SingelProgessCompleteEvent(fileinfo);
            }
        }

        protected virtual void OnProductLimitUpdateEvent()
        {
            if (ProductLimitUpdateEvent != null)
            {
                ProductLimitUpdateEvent();
            }
        }

        /// <summary>
        /// Uses the identities and transfer type stored on the instance; OnProductLimitShowEvent
        /// below takes them as arguments instead.
        /// </summary>
        protected virtual void OnProductLimitShowAEvent()
        {
            if (ProductLimitShowEvent != null)
            {
                ProductLimitShowEvent(this.SourceIdentify, this.DesIdentify, this.TransType);
            }
        }

        protected void OnProductLimitShowEvent(string srcIdentity, string desIdentity,TransTypeEnum transType)
        {
            if (ProductLimitShowEvent != null)
            {
                ProductLimitShowEvent(srcIdentity, desIdentity, transType);
            }
        }

        protected virtual void OnProgressPopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            if (ProgressPopupEvent != null)
            {
                ProgressPopupEvent(messID, errLevel, parms);
            }
        }

        protected virtual void OnProgressTextBoxEvent(string messID, params object[] parms)
        {
            if (ProgressTextBoxEvent != null)
            {
                ProgressTextBoxEvent(messID, parms);
            }
        }

        /// <summary>
        /// Has the standard EventHandler signature, so it can be attached to a cancel control's
        /// event. It also resets the shared converter, which stops any pending conversion state for
        /// every user of that singleton.
        /// </summary>
        protected virtual void OnSyncCancelled(object sender, System.EventArgs e)
        {
            threadBreak = true;
            mediaConv.ReInit();
            if (CancelSyncEvent != null)
            {
                CancelSyncEvent();
            }
        }

        /// <summary>
        /// totalsize and copiedsize describe the current file; byteCopy is the chunk copied since
        /// the last call, added to the job total. For example, 1,000,000 copied of a 4,000,000-byte
        /// file gives a single-file progress of 25.
        /// </summary>
        protected virtual void OnFileCopyProgress(long totalsize, long copiedsize, int byteCopy)
        {
            currentFileSize = totalsize;
            currentFileCopidSize = copiedsize;

            double singleProgressRate = 0;
            if (totalsize > 0)
            {
                singleProgressRate = Convert.ToDouble((double)copiedsize / totalsize * 100);
            }

            this.CopidByte += byteCopy;

            if (this.TransferRate > 0)
            {
                // Uses the whole job size, not the bytes still to copy. For example,
                // transTotalSize 50,000,000 at 2,000,000 bytes per second gives 25 seconds.
                this.TotalTime = long.Parse(Math.Floor(transTotalSize / TransferRate).ToString());
            }
            else
            {
                this.TotalTime = 0;
            }
            
            double totalProgressRate = 0;
            if (transTotalSize > 0)
            {
                totalProgressRate = Convert.ToDouble((double)CopidByte / transTotalSize * 100);
            }

            // When CopidByte has grown past transTotalSize, progress is mapped into the 96 to 100
            // band by item count. For example, item 7 of 10 gives 96 + 0.7 × 4 = 98.8.
            if (totalProgressRate > 100 && TotalItem != 0)
            {
                totalProgressRate = 96 + ((double)CurrentItem / TotalItem) * 4;
            }

            // Elapsed time is floored to whole seconds before it is reported.
            this.OnFileProgressDetailEvent(TotalTime, long.Parse(Math.Floor(TakeTime).ToString()), singleProgressRate, totalProgressRate);
        }

        protected virtual void OnTrackCreateCompletedEvent(Track track)
        {
            if (this.TrackCreateCompletedEvent != null)
            {
                this.TrackCreateCompletedEvent(track);
            }
        }

        protected virtual void OnTrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            if (this.TrackFileIsExistEvent != null)
            {
                this.TrackFileIsExistEvent(IsExist, TrackId);
            }
        }
        #region 媒体文件转换
        /// <summary>
        /// Handlers are attached on every call, and they are removed only in
        /// OnAllEncodeFinishedEvent. Starting a second conversion before the first finishes
        /// therefore attaches a second set, and each event would be forwarded twice.
        /// </summary>
        protected void StartConvertMedia(bool IsConvToRingtone)
        {
            if (mediaConv != null)
            {
                RegistConverterEvent();
            }
            if (String.IsNullOrEmpty(ConvertCacheFolder))
            {
                ConvertCacheFolder = ToolsHelper.Tool.CommonTools.GetAppDateFolderPath();
            }
            // The cache folder is created if missing, so the converter always gets an existing
            // folder.
            if (!Directory.Exists(ConvertCacheFolder))
            {
                Directory.CreateDirectory(ConvertCacheFolder);
            }

            // A new thread, which is a foreground thread by default, runs the conversion. This
            // method returns at once, and results arrive only through the forwarded events.
            Thread subthread = new Thread(delegate()
            {
                mediaConv.ConvertMedia(ConvertCacheFolder, IsConvToRingtone);
            });
            subthread.Start();
        }

        private void RegistConverterEvent()
        {
            mediaConv.EncodeProgressEvent += new MediaConverter.EncodeProgressHandler(OnEncodeProgressEvent);
            mediaConv.EncodePopupEvent += new MediaConverter.EncodePopupHandler(OnEncodePopupEvent);
            mediaConv.EncodeTotalProgressEvent += new MediaConverter.EncodeTotalProgressHandler(OnEncodeTotalProgressEvent);
            mediaConv.AllEncodeFinishedEvent += new MediaConverter.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);
        }

        private void UnRegistConverterEvent()
        {
            // Each new delegate compares equal to the one added earlier, because it has the same
            // target and method, so -= removes that earlier handler.
            mediaConv.EncodeProgressEvent -= new MediaConverter.EncodeProgressHandler(OnEncodeProgressEvent);
            mediaConv.EncodePopupEvent -= new MediaConverter.EncodePopupHandler(OnEncodePopupEvent);
            mediaConv.EncodeTotalProgressEvent -= new MediaConverter.EncodeTotalProgressHandler(OnEncodeTotalProgressEvent);
            mediaConv.AllEncodeFinishedEvent -= new MediaConverter.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);
        }

        protected virtual void OnStartConvert()
        {
            if (StartConvertEvent != null)
            {
                StartConvertEvent();
            }
        }

        private void OnEncodeProgressEvent(string fileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            if (this.EncodeProgressEvent != null)
            {
                EncodeProgressEvent(fileName, CurrItemDateTime, CurrItemTotalDateTime, CurrDateTime, TotalDateTime, SingleProgressValue, TotalProgressValue);
            }
        }

        private void OnEncodePopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            if (this.EncodePopupEvent != null)
            {
                EncodePopupEvent(messID, errLevel, parms);
            }
        }

        private void OnEncodeTotalProgressEvent(string messID, params object[] parms)
        {
            if (EncodeTotalProgressEvent != null)
            {
                EncodeTotalProgressEvent(messID, parms);
            }
        }

        private void OnAllEncodeFinishedEvent(string messID, params object[] parms)
        {
            // The output list is copied and the handlers are detached before forwarding, so
            // AllEncodeFinishedEvent subscribers can already read OutputFileArr, and a conversion
            // they start attaches a fresh set of handlers.
            OutputFileArr = mediaConv.OutputPathList;
            UnRegistConverterEvent();
            if (AllEncodeFinishedEvent != null)
            {
                AllEncodeFinishedEvent(messID, parms);
            }
        }
        #endregion

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Sends the work to OnDispose so subclasses can extend cleanup; the base version ends the
        /// sync, closes the wait handle and forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }
        protected virtual void OnDispose()
        {
            EndSync();
            detailCollectedEvent.Close();
            GC.Collect();
        }
        #endregion
    }
}
