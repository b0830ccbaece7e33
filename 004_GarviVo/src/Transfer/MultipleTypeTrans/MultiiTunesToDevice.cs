/*
 * Copies a set of iTunes items to a connected device, one content type at a time in a fixed order:
 * media, then ringtones, then books, then applications. Before anything starts, the item counts of
 * each type are turned into weights, so that each type fills its own band of one overall progress
 * bar. Each step builds a worker object, subscribes this class's handlers to it and starts it.
 * When the worker reports completion, its handler unsubscribes, records the results and asks the
 * dispatcher for the next type, so the chain moves forward through callbacks rather than a loop.
 * CurrentStepType is the shared state that lets the handlers used by three workers know which step
 * and which band apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.MediaTrans;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// Runs several transfer types as one job on top of AbstractMultipleProgress. The base class
    /// runs BeforeProgress first, then DoProgress, and this class raises the base's progress,
    /// message and completion events for the caller.
    /// </summary>
    public class MultiiTunesToDevice:AbstractMultipleProgress
    {
        #region 字段
        /// <summary>
        /// Requested items keyed by content type. A missing key, a null TransInfo or an empty
        /// iTunesTracklist all mean that type is skipped, both when counting and when running the
        /// steps.
        /// </summary>
        Dictionary<MultipleTransType, TransInfo> needTransDatas;
        /// <summary>
        /// Each type's share of the overall progress bar, set by PrepareEachTypesData. After
        /// normalisation the four values add up to 1, and progress is drawn in the order media,
        /// ringtones, books, apps, so each band starts where the ones before it end.
        /// </summary>
        private double appratio;
        private double mediaratio;
        private double ibookratio;
        private double ringtoneratio;
        /// <summary>
        /// Working folder handed to the media and ringtone workers for converted files. The books
        /// and apps workers are not given it.
        /// </summary>
        private string convertCachePath = "";
        #endregion

        #region 构造函数
        /// <summary>
        /// Looks up the device from the source identifier when the object is built. The pod field
        /// can therefore be null here, and BeforeProgress rejects the job in that case.
        /// </summary>
        public MultiiTunesToDevice(string sidentify,Dictionary<MultipleTransType,TransInfo> TransDatas,string convertCachePath)
        {         
            this.SourceIdentify = sidentify;
            this.pod = CIPodManager.getInstence().GetCIPodByKey(SourceIdentify);
            this.needTransDatas = TransDatas;
            this.convertCachePath = convertCachePath;
        }
        #endregion
        #region 函数
        /// <summary>
        /// Gate run before DoProgress. It returns true only when the device was found and its media
        /// database is not marked as damaged.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                // A damaged database is reported to the user as an error naming the device, and
                // nothing is transferred.
                if (pod.MediaDamage)
                {
                    OnProgressErrorRemindEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, this.pod.DeviceInfo.DeviceName);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            // No device matched SourceIdentify. The job is refused without raising an error event.
            return false;
        }
        /// <summary>
        /// Starts the chain of steps. Nothing after the first GoStepsBySteps call runs the later
        /// types; each one is started from the previous type's completion handler or from its skip
        /// branch.
        /// </summary>
        protected override void DoProgress()
        {
            if (PrepareEachTypesData())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("data is ready.");
                // The chain always enters at Medias. A type that is absent or empty is passed over
                // inside GoStepsBySteps, so a job with only apps still starts here.
                GoStepsBySteps(MultipleTransType.Medias);
            }
            else
            {               
                ToolsHelper.SysLog.LogMessager.WriteInfo("data ready for trans is null.");
                // Nothing to transfer. Completion is raised at once with the Else type, and no
                // step events fire before it.
                OnTotalProgressCompleteEvent("transfer completed.", MultipleTransType.Else);
            }
        }
        #region DoProgress  时间计算
        /// <summary>
        /// Counts the items of each type, adds to totalSteps and totalItems, and computes the
        /// normalised progress weights. Returns false when no type has items, and DoProgress then
        /// finishes the job without running any step.
        /// </summary>
        private bool PrepareEachTypesData()
        {
            if (needTransDatas!=null)
            {
                // totalSteps is reset here, and each non-empty type adds one to it. Every
                // non-empty type also adds its item count to totalItems.
                totalSteps = 0;
                int appnum = 0;
                int mediasnum = 0;
                int ibooksnum = 0;
                int ringtonenum = 0;
                // Summary line for the log, built up with one "type(count)," entry per non-empty
                // type.
                string strwrite = "Multipel prepare:";
                #region 应用
                //应用               
                if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications]!=null)
                {
                    // The four blocks below follow the same pattern. A type counts only if its key
                    // is present, its TransInfo is not null and its iTunesTracklist has at least
                    // one item.
                    TransInfo apptransinfo = needTransDatas[MultipleTransType.Applications];
                    if (apptransinfo.iTunesTracklist !=null&& apptransinfo.iTunesTracklist.Count()>0)
                    {
                        strwrite += string.Format("apps({0}),", apptransinfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += apptransinfo.iTunesTracklist.Count();
                        appnum = apptransinfo.iTunesTracklist.Count();
                    }
                }
                #endregion
                #region 音乐、电影、电视节目
                //音乐、电影、电视节目               
                if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                {
                    TransInfo mediastransinfo = needTransDatas[MultipleTransType.Medias];
                    if (mediastransinfo.iTunesTracklist!=null && mediastransinfo.iTunesTracklist.Count() > 0)
                    {
                        strwrite += string.Format("medias({0}),", mediastransinfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += mediastransinfo.iTunesTracklist.Count();
                        mediasnum = mediastransinfo.iTunesTracklist.Count();
                    }
                }
                #endregion
                #region  电子书
                //电子书               
                if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                {
                    TransInfo ibookstransinfo = needTransDatas[MultipleTransType.iBooks];
                    if (ibookstransinfo.iTunesTracklist != null && ibookstransinfo.iTunesTracklist.Count() > 0)
                    {
                        strwrite += string.Format("ibooks({0}),", ibookstransinfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += ibookstransinfo.iTunesTracklist.Count();
                        ibooksnum = ibookstransinfo.iTunesTracklist.Count();
                    }
                }
                #endregion
                #region 铃声
                //铃声               
                if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                {
                    TransInfo ringonestransinfo = needTransDatas[MultipleTransType.Ringtones];
                    if (ringonestransinfo.iTunesTracklist != null && ringonestransinfo.iTunesTracklist.Count() > 0)
                    {
                        strwrite += string.Format("ringtones({0}),", ringonestransinfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += ringonestransinfo.iTunesTracklist.Count();
                        ringtonenum = ringonestransinfo.iTunesTracklist.Count();
                    }
                }
                #endregion
                LogMessager.WriteInfo(strwrite);
                // totalSteps is non-zero exactly when at least one type had items.
                if (totalSteps!=0)
                {
                    // Weights: each app counts as a whole unit, while each media, book or ringtone
                    // item counts as a tenth. For example, 2 apps, 30 media items and 10 ringtones
                    // give raw weights 2, 3 and 1, for a total of 6. The normalised shares are
                    // then apps 0.333, media 0.5, ringtones 0.167 and books 0.
                    appratio = appnum;
                    mediaratio = mediasnum / 10d;
                    ibookratio = ibooksnum / 10d;
                    ringtoneratio = ringtonenum / 10d;
                    double dTotalratio = appratio +mediaratio + ibookratio + ringtoneratio;
                    // When totalSteps is non-zero, at least one count is positive, so the raw
                    // total is positive too and the divisions below cannot divide by zero.
                    if (dTotalratio!=0)
                    {
                        appratio = appratio / dTotalratio;
                        mediaratio = mediaratio / dTotalratio;
                        ibookratio = ibookratio / dTotalratio;
                        ringtoneratio = ringtoneratio / dTotalratio;
                        return true;
                    }
                // Returned only when the weighted total is 0. This does not happen once a step was
                // counted, but it keeps the method from returning true with weights that were
                // never normalised.
                return false;
                }
                else
                {
                    
                    return false;
                }
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Dispatcher for one step. It either starts that type's worker and returns at once, or
        /// skips the type or marks it cancelled and calls itself for the next type. The order is
        /// always Medias, Ringtones, iBooks, Applications. Recursion goes at most four levels deep,
        /// because Applications never calls onward.
        /// </summary>
        private void GoStepsBySteps(MultipleTransType type)
        {
            switch(type)
            {
                case MultipleTransType.Medias:
                    #region media
                    // Uses the same presence tests as PrepareEachTypesData, so a type is run
                    // exactly when it was counted there.
                    if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                    {
                        TransInfo mediatransinfo = needTransDatas[MultipleTransType.Medias];
                        if (mediatransinfo.iTunesTracklist != null && mediatransinfo.iTunesTracklist.Count() > 0)
                        {
                            // CurrentStepType must be set before the worker starts. The media
                            // handlers, which are shared by three workers, read it to choose the
                            // progress band and the cleanup branch.
                            CurrentStepType = MultipleTransType.Medias;
                            currentStep += 1;
                            OnSingleProgressMessageEvent("Prepare data for medias.", null);
                            OnTotalProgressMessageEvent("Ready to transfer medias.", null);
                            // Media is the first band, so the overall bar is reset to 0 as this
                            // step begins.
                            OnTotalProgressDetailEvent(0.0, 0.0);
                            // threadBreak is read once, before the worker is created. If it is
                            // set, the worker is never built and every item is written to the
                            // result record as ignored and cancelled.
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer media ({0} items).", mediatransinfo.iTunesTracklist.Count));
                                TransferMedias(mediatransinfo);//转移媒体
                            }
                            else
                            { //中断
                                // Cancelled path: one ignored entry per track, stored under this
                                // type so the final report still lists every requested item.
                                ResultRecord record = new ResultRecord();
                                foreach (var music in mediatransinfo.iTunesTracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    record.SetInformation(music.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Medias, record);
                                OnSingleProgressMessageEvent("Transfer completed for medias.", null);
                                OnTotalProgressMessageEvent("Transfer medias :" + mediatransinfo.iTunesTracklist.Count() + "/" + mediatransinfo.iTunesTracklist.Count(), "", null);
                                // Jumps the overall bar to the end of the media band, just as a
                                // finished step would.
                                OnTotalProgressDetailEvent(100.0, mediaratio*100);
                                // The cancelled path moves straight to the next type. If
                                // threadBreak is still set there, that type is also recorded as
                                // cancelled, and so on down the chain.
                                GoStepsBySteps(MultipleTransType.Ringtones);//转移下一步
                            }
                        }
                        else
                        {
                            // Media was requested but the list is empty: move on without touching
                            // CurrentStepType or currentStep.
                            GoStepsBySteps(MultipleTransType.Ringtones);
                        }
                
                    }
                    else
                    {
                      GoStepsBySteps(MultipleTransType.Ringtones);
                    }
                    break;
                    #endregion
                // Ringtones step. Its band starts at mediaratio*100 and is mediaratio*100 wide
                // when media was absent, since mediaratio is then 0.
                case MultipleTransType.Ringtones:
                    #region ringtones
                    if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                    {
                        TransInfo ringtonestransinfo = needTransDatas[MultipleTransType.Ringtones];
                        if (ringtonestransinfo.iTunesTracklist != null && ringtonestransinfo.iTunesTracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.Ringtones;
                            currentStep += 1;
                            OnSingleProgressMessageEvent("Prepare data for ringtones.", null);
                            OnTotalProgressMessageEvent("Ready to transfer ringtones.", null);
                            // The overall value starts at the end of the media band. Using the
                            // previous example, that is 0.5*100 = 50.
                            OnTotalProgressDetailEvent(0.0, mediaratio*100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ringtones ({0} items).", ringtonestransinfo.iTunesTracklist.Count));
                                TransferRingTones(ringtonestransinfo);//转移铃声
                            }
                            else
                            { //中断
                                ResultRecord record = new ResultRecord();
                                foreach (var music in ringtonestransinfo.iTunesTracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    record.SetInformation(music.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Ringtones, record);
                                OnSingleProgressMessageEvent("Transfer completed for ringtones.", null);
                                OnTotalProgressMessageEvent("Transfer ringtones :" + ringtonestransinfo.iTunesTracklist.Count() + "/" + ringtonestransinfo.iTunesTracklist.Count(), "", null);
                                // End of the ringtone band. With the example weights that is (0.5
                                // + 0.167)*100 ≈ 66.7.
                                OnTotalProgressDetailEvent(100.0, (mediaratio + ringtoneratio) * 100);
                                GoStepsBySteps(MultipleTransType.iBooks);//转移下一步
                            }
                        }
                        else
                        {
                            GoStepsBySteps(MultipleTransType.iBooks);
                        }
                
                    }
                    else
                    {
                        GoStepsBySteps(MultipleTransType.iBooks);
                    }
                    break;
                #endregion
                // iBooks step. Its band starts after media and ringtones, and its worker is a
                // BookFileImporter rather than iTunesToDevice.
                case MultipleTransType.iBooks:
                #region ibooks
                    if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                    {
                        TransInfo ibookstransinfo = needTransDatas[MultipleTransType.iBooks];
                        if (ibookstransinfo.iTunesTracklist != null && ibookstransinfo.iTunesTracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.iBooks;
                            currentStep += 1;
                            OnSingleProgressMessageEvent("Prepare data for ibooks.", null);
                            OnTotalProgressMessageEvent("Ready to transfer ibooks.", null);
                            // Books start where the ringtone band ends, which is the sum of the
                            // two earlier shares times 100.
                            OnTotalProgressDetailEvent(0.0, (mediaratio + ringtoneratio) * 100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ibooks ({0} items).", ibookstransinfo.iTunesTracklist.Count));
                                TransferiBooks(ibookstransinfo);//转移电子书
                            }
                            else
                            { //中断
                                ResultRecord record = new ResultRecord();
                                foreach (var music in ibookstransinfo.iTunesTracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    record.SetInformation(music.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.iBooks, record);
                                OnSingleProgressMessageEvent("Transfer completed for ibooks.", null);
                                OnTotalProgressMessageEvent("Transfer ibooks :" + ibookstransinfo.iTunesTracklist.Count() + "/" + ibookstransinfo.iTunesTracklist.Count(), "", null);
                                // End of the books band. From here Applications takes the rest of
                                // the bar up to 100.
                                OnTotalProgressDetailEvent(100.0, (mediaratio + ringtoneratio + ibookratio) * 100);
                                GoStepsBySteps(MultipleTransType.Applications);//转移下一步
                            }
                        }
                        else
                        {
                            GoStepsBySteps(MultipleTransType.Applications);
                        }
                
                    }
                    else
                    {
                        GoStepsBySteps(MultipleTransType.Applications);
                    }
                    break;
                #endregion
                // Last step. Every branch here ends the whole job with
                // OnTotalProgressCompleteEvent, either right away or, when the install runs, from
                // App_OneTypeProgressCompleteEvent. No further step follows.
                case MultipleTransType.Applications:
                #region application
                    //应用
                    if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications]!=null)
                    {
                        TransInfo apptransinfo = needTransDatas[MultipleTransType.Applications];
                        if (apptransinfo.iTunesTracklist != null && apptransinfo.iTunesTracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.Applications;
                            currentStep += 1;
                            OnSingleProgressMessageEvent("Prepare data for applications.", null);
                            OnTotalProgressMessageEvent("Ready to transfer applications.", null);
                            // Apps begin after the three media-style bands. Because the weights
                            // add up to 1, the apps band is exactly what remains up to 100.
                            OnTotalProgressDetailEvent(0.0, (mediaratio + ringtoneratio + ibookratio) * 100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer apps ({0} items).", apptransinfo.iTunesTracklist.Count));
                                TransferApps(apptransinfo);
                            }
                            else
                            { //中断
                                ResultRecord record = new ResultRecord();
                                foreach (var app in apptransinfo.iTunesTracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    record.SetInformation(app.AppName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Applications, record);
                                OnSingleProgressMessageEvent("Transfer completed for applications.", null);
                                OnTotalProgressMessageEvent("Transfer applications :" + apptransinfo.iTunesTracklist.Count() + "/" + apptransinfo.iTunesTracklist.Count(), "", null);
                                // Cancelled apps still finish the job. The bar is set to 100 and
                                // overall completion is raised, carrying the Applications type.
                                OnTotalProgressDetailEvent(100.0, 100.0);
                                OnTotalProgressCompleteEvent("All completed.", CurrentStepType);
                            }
                        }
                        else
                        {
                            // No apps to install, so the job ends here. CurrentStepType still
                            // names the last step that actually ran, or keeps its earlier value if
                            // none ran.
                            OnTotalProgressCompleteEvent("All completed.", CurrentStepType);
                        }
                    }
                    else
                    {
                        OnTotalProgressCompleteEvent("All completed.", CurrentStepType);
                    }
                    break;
                #endregion
                // These types have no step in this job. Reaching them does nothing and raises no
                // completion.
                case MultipleTransType.Photos:
                case MultipleTransType.VoiceMemorys:
                    break;
            }
        }
        /// <summary>
        /// Builds the media worker and starts it. When RatingAndPlaycounts is set, the other
        /// iTunesToDevice constructor is used, passing null and true along with the list and cache
        /// path.
        /// </summary>
        private void TransferMedias(TransInfo transInfo)
        {

            if (transInfo.RatingAndPlaycounts)
            {
                mediaprogress = new GarviVo.Transfer.MediaTrans.iTunesToDevice(SourceIdentify, transInfo.iTunesTracklist, null, true, convertCachePath);
            }
            else
            {
                mediaprogress = new GarviVo.Transfer.MediaTrans.iTunesToDevice(SourceIdentify, transInfo.iTunesTracklist, convertCachePath);
            }
            // Handlers are subscribed before startProgress so that no event the worker raises is
            // missed. They are removed again in Media_OneTypeProgressCompleteEvent.
            RegistMediaTransMethod(mediaprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans medias,{0} items",transInfo.iTunesTracklist.Count()));
            // startProgress returns without waiting for the transfer. The next step is started
            // later from the worker's FileProgressCompleteEvent.
            mediaprogress.startProgress();
        }
        /// <summary>
        /// Ringtones use the same iTunesToDevice worker class as media but are held in
        /// ringtoneprogress. Because of this, the shared completion handler has to tell the two
        /// apart by CurrentStepType.
        /// </summary>
        private void TransferRingTones(TransInfo transInfo)
        {
            if (transInfo.RatingAndPlaycounts)
            {
                ringtoneprogress = new GarviVo.Transfer.MediaTrans.iTunesToDevice(SourceIdentify, transInfo.iTunesTracklist, null, true, convertCachePath);
            }
            else
            {
                ringtoneprogress = new GarviVo.Transfer.MediaTrans.iTunesToDevice(SourceIdentify, transInfo.iTunesTracklist,convertCachePath);
            }
            RegistMediaTransMethod(ringtoneprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans ibooks,{0} items", transInfo.iTunesTracklist.Count()));
            ringtoneprogress.startProgress();
        }
        /// <summary>
        /// Books are imported from file paths, not from track objects, so the Location of each
        /// track is copied into an array in list order.
        /// </summary>
        private void TransferiBooks(TransInfo transInfo)
        {
            // The array is sized from iTunesTracklist.Count(), so an index i in the loop is always
            // in range. GoStepsBySteps has already made sure the list has at least one item.
            string[] trackInfoArr = new string[transInfo.iTunesTracklist.Count()];
            for (int i = 0; i < transInfo.iTunesTracklist.Count(); i++)
            {
                trackInfoArr[i] = transInfo.iTunesTracklist[i].Location;
            }         
            // BookFileImporter is wired up with the same media handlers as the other workers. Its
            // completion therefore goes through Media_OneTypeProgressCompleteEvent, in the iBooks
            // branch.
            ibookprogress = new GarviVo.Transfer.MediaTrans.BookFileImporter(SourceIdentify, trackInfoArr);
            RegistMediaTransMethod(ibookprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans books,{0} items", transInfo.Tracklist.Count()));
            ibookprogress.startProgress();
        }
        /// <summary>
        /// Apps are installed from the Location paths of their tracks, together with the archive
        /// type carried by the TransInfo.
        /// </summary>
        private void TransferApps(TransInfo transInfo)
        {
            string[] trackInfoArr = new string[transInfo.iTunesTracklist.Count()];
            for (int i = 0; i < transInfo.iTunesTracklist.Count(); i++)
            {
                trackInfoArr[i] = transInfo.iTunesTracklist[i].Location;
            }
            // AppInstall derives from the AppOperate AbstractProgress, which has a different event
            // set, so it is hooked up through RegistAppTransMethod instead of the media
            // registration.
            appprogress = new AppOperate.AppInstall(SourceIdentify, trackInfoArr.ToList(), transInfo.AppArchiveType);           
            RegistAppTransMethod(appprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans app,{0} items", transInfo.iTunesTracklist.Count()));
            appprogress.startProgress();
        }
        #region  应用
        /// <summary>
        /// Subscribes the eight app handlers. The parameter has the same name as the appprogress
        /// field and hides it here, although the caller passes that same field. All eight handlers
        /// are removed together in App_OneTypeProgressCompleteEvent.
        /// </summary>
        private void RegistAppTransMethod(GarviVo.Transfer.AppOperate.AbstractProgress appprogress)
        {
            if (appprogress != null)
            {
                // The shared result store is re-initialised before the install runs. The media
                // registration does the same at the start of each media-style step.
                ResultSingleton.getInstence().ReInit();
                // Delegates are created with new for each handler. Removing them later with new
                // delegates for the same method and instance works, because C# delegates compare
                // equal by target and method.
                appprogress.AppProgressMessageEvent += new AppOperate.AbstractProgress.AppProgressMessageHandle(App_SingleProgressMessageEvent);
                appprogress.AppTotalProgressMessageEvent += new AppOperate.AbstractProgress.AppTotalProgressMessageHandler(App_TotalProgressMessageEvent);
                appprogress.AppCompleteEvent += new AppOperate.AbstractProgress.AppCompleteHandle(App_SingleProgressCompleteEvent);
                appprogress.AppAllCompleteEvent += new AppOperate.AbstractProgress.AppAllCompleteHandle(App_OneTypeProgressCompleteEvent);
                appprogress.ProductLimitUpdateEvent += new AppOperate.AbstractProgress.ProductLimitUpdateHandler(App_ProductNeedUpdateRemindEvent);//产品限制顶层事件
                appprogress.ProductLimitShowEvent += new AppOperate.AbstractProgress.ProductLimitShowHandle(App_ProductLimitRemindEvent);//产品限制底层实现
                appprogress.AppErrorMessageEvent += new AppOperate.AbstractProgress.AppErrorMessageHandle(App_ProgressErrorRemindEvent);                            
                appprogress.AppCofirmMessageEvent += new AppOperate.AbstractProgress.AppCofirmMessageHandle(App_AppCofirmMessageEvent);
            }
        }
        #region 完成单条应用的触发函数 过程
        //完成每个应用都触发的过程
        private void App_SingleProgressMessageEvent(int percentComplete, string status, double totalPercent)
        {
            // Per-app progress: the status goes to the single-item line, and the overall value is
            // placed inside the apps band. For example, with appratio 0.333 and the other shares
            // adding up to 0.667, a totalPercent of 50 gives 16.7 + 66.7 ≈ 83.3.
            OnSingleProgressMessageEvent(status, null);
            OnTotalProgressDetailEvent(percentComplete, totalPercent * appratio + (mediaratio + ibookratio + ringtoneratio) * 100);
        }
        private void App_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            // Prefixes the installer's message with a fixed label, so the caller always sees which
            // step the message belongs to.
            OnTotalProgressMessageEvent("Transfer Applications: ", messID, parms);
        }
        /// <summary>
        /// A confirmation request from the installer is not passed on to the caller. It is answered
        /// at once by calling ResetThreadEvent(true) on the running installer.
        /// </summary>
        private void App_AppCofirmMessageEvent(string MessID, params object[] parms)
        {
            if (appprogress != null)
            {
                appprogress.ResetThreadEvent(true);
            }
        }
        private void App_SingleProgressCompleteEvent(string MessID, IPhoneConnector.ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms)
        {
            // Raised once per app, whether the install succeeded or failed. It is passed on
            // unchanged, including the IsLastDate flag.
            OnSingleAppProgressCompleteEvent(MessID, AppMode, AppKey, IsLastDate, parms);//表示一个App传输完成，包括安装成功，或者安装失败
        }
        #endregion
        //完成所有应用才触发的过程
        private void App_OneTypeProgressCompleteEvent(string MessID, params object[] parms)
        {
            // Runs once every app is done. It first removes all eight subscriptions, so that a
            // reused or later installer cannot call back into this object.
            if (appprogress != null)
            {
                //反注册
                appprogress.AppProgressMessageEvent -= new AppOperate.AbstractProgress.AppProgressMessageHandle(App_SingleProgressMessageEvent);
                appprogress.AppTotalProgressMessageEvent -= new AppOperate.AbstractProgress.AppTotalProgressMessageHandler(App_TotalProgressMessageEvent);
                appprogress.AppCompleteEvent -= new AppOperate.AbstractProgress.AppCompleteHandle(App_SingleProgressCompleteEvent);
                appprogress.ProductLimitUpdateEvent -= new AppOperate.AbstractProgress.ProductLimitUpdateHandler(App_ProductNeedUpdateRemindEvent);//产品限制顶层事件
                appprogress.ProductLimitShowEvent -= new AppOperate.AbstractProgress.ProductLimitShowHandle(App_ProductLimitRemindEvent);//产品限制底层实现
                appprogress.AppErrorMessageEvent -= new AppOperate.AbstractProgress.AppErrorMessageHandle(App_ProgressErrorRemindEvent);
                appprogress.AppAllCompleteEvent -= new AppOperate.AbstractProgress.AppAllCompleteHandle(App_OneTypeProgressCompleteEvent);
                appprogress.AppCofirmMessageEvent -= new AppOperate.AbstractProgress.AppCofirmMessageHandle(App_AppCofirmMessageEvent);
            }

            LogMessager.WriteInfo("completed to trans apps.");       
            // Stores the collected results under the current step type before completion is
            // announced, so that listeners to the completion event can read them.
            resulitSingeton.SetResultByType(CurrentStepType);//记录
          

            OnSingleProgressMessageEvent("Transfer applications completed!", null);
            OnTotalProgressMessageEvent("Transfer applications completed!", null);
            OnTotalProgressDetailEvent(100.0, 100.0);
            // Apps are the last step, so finishing them also ends the whole multi-type job.
            OnTotalProgressCompleteEvent("All completed.", CurrentStepType);      
        }
        /// <summary>
        /// The installer's update-needed event is subscribed but does nothing here.
        /// </summary>
        private void App_ProductNeedUpdateRemindEvent()
        {
        }
        /// <summary>
        /// When the installer reports a product limit, it raises the update-needed event rather
        /// than the limit event, and only if the limit reminder has not been shown yet.
        /// </summary>
        private void App_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            if (!hasPopedLimitRemind)
            {
                OnProductNeedUpdateRemindEvent();
            }
        }
        private void App_ProgressErrorRemindEvent(string MessID, params object[] parms)
        {
        }
        #endregion
        #region  媒体
        /// <summary>
        /// Subscribes all twelve media-worker handlers. The media, ringtone and book workers all
        /// share this method and these handlers, and they are released per step type in
        /// Media_OneTypeProgressCompleteEvent.
        /// </summary>
        private void RegistMediaTransMethod(GarviVo.Transfer.MediaTrans.AbstractProgress mediarogress)
        {
            // ReInit runs even when the worker is null, so the result store is always cleared at
            // the start of a media-style step.
            ResultSingleton.getInstence().ReInit();
            if (mediarogress != null)
            {             
                // The first seven events cover file progress, completion and notices. The rest are
                // encoder events raised while files are being converted.
                mediarogress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                mediarogress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                mediarogress.FileProgressDetailEvent += new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                mediarogress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);//完成一个type的事件一次
                mediarogress.ProductLimitUpdateEvent += new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);//产品限制顶层事件
                mediarogress.ProductLimitShowEvent += new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);//产品限制底层实现
                mediarogress.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);

                // The track-created and file-exists events are passed straight to the caller
                // without any change.
                mediarogress.TrackCreateCompletedEvent +=new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                mediarogress.TrackFileIsExistEvent +=new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                mediarogress.EncodeProgressEvent +=new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                mediarogress.EncodePopupEvent +=new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                mediarogress.EncodeTotalProgressEvent +=new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);

                mediarogress.AllEncodeFinishedEvent +=new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
            }
        }
        private void Media_SingleProgressMessageEvent(string messID, params object[] parms)
        {
            OnSingleProgressMessageEvent(messID, parms);//对应于iTunesToDevice.cs内部的FileProgressMessageEvent中的OnFileProgressMessageEvent
        }
        private void Media_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            // Adds the current step's enum name as a prefix, so that messages from the shared
            // handler still show which type is running.
            OnTotalProgressMessageEvent("transfer " + CurrentStepType.ToString() +" ", messID, parms);
        }
        /// <summary>
        /// Maps a worker's own 0–100 overall value into its band on the combined bar. Applications
        /// are not handled here, because the app worker reports through
        /// App_SingleProgressMessageEvent.
        /// </summary>
        private void Media_TotalProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            // Books: scaled by their share and shifted past the media and ringtone bands.
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * ibookratio + (mediaratio + ringtoneratio) * 100);
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                // Media is the first band, so the value is only scaled, with no offset.
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * mediaratio );
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                // Ringtones: scaled and shifted past media. For example, with ringtoneratio 0.167,
                // mediaratio 0.5 and a worker value of 60, the result is 10 + 50 = 60.
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * ringtoneratio + mediaratio * 100);
            }
        }
        /// <summary>
        /// One completion handler serves three workers. CurrentStepType decides which worker is
        /// unsubscribed and cleaned up and which type comes next. This works because only one step
        /// runs at a time and the step type is set before each worker starts.
        /// </summary>
        private void Media_OneTypeProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            // Media finished: remove the subscriptions, delete any converted temporary files,
            // record the results, close the media band and start the ringtone step.
            if (CurrentStepType == MultipleTransType.Medias)
            {             
                //反注册
                if (mediaprogress != null)
                {                  
                    mediaprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    mediaprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    mediaprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    mediaprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    mediaprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);//产品限制顶层事件
                    mediaprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);//产品限制底层实现
                    mediaprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    
                    mediaprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    mediaprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    mediaprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    mediaprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    mediaprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    mediaprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    //输出目录  
                    if (mediaprogress.ThreadBreak||(mediaprogress.OutputFileArr!=null &&mediaprogress.OutputFileArr.Count>0))
                    {
                        // The list of converted output paths is read before the loop, so the files
                        // are deleted from a single snapshot. Cleanup runs when the worker was
                        // interrupted or when it produced output files.
                        List<string> deloutputFileArr = mediaprogress.mediaConv.OutputPathList;//提前取输出临时文件夹
                        foreach (string outputMusicFilePath in deloutputFileArr)
                        {
                            // Missing files are skipped, and a failed delete is swallowed. A file
                            // that cannot be deleted does not stop the cleanup or the move to the
                            // next step.
                            if (System.IO.File.Exists(outputMusicFilePath))
                            {
                                try
                                {
                                    //清除                                  
                                    System.IO.File.Delete(outputMusicFilePath);    
                                }
                                catch
                                {

                                }
                            }
                        }                    
                    }
                }


                LogMessager.WriteInfo("completed to trans medias.");
                //记录
                resulitSingeton.SetResultByType(CurrentStepType);               
                // Leaves the overall bar at the end of the media band before the next step resets
                // the detail line to 0.
                OnTotalProgressDetailEvent(100.0, 100.0*mediaratio);
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Starting the next step from inside the completion callback is what moves the
                // chain forward. Unsubscribing first ensures the finished worker cannot raise this
                // handler again.
                GoStepsBySteps(MultipleTransType.Ringtones);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {              
                //反注册
                if (ringtoneprogress != null)
                {                 
                    // Same teardown for the ringtone worker. Only the object held in
                    // ringtoneprogress is released here, so media handlers on the earlier worker
                    // are already gone.
                    ringtoneprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    ringtoneprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    ringtoneprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    ringtoneprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    ringtoneprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);//产品限制顶层事件
                    ringtoneprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);//产品限制底层实现
                    ringtoneprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    
                    ringtoneprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    ringtoneprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    ringtoneprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    ringtoneprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    ringtoneprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    ringtoneprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);

                    //输出目录  
                    if (ringtoneprogress.ThreadBreak || (ringtoneprogress.OutputFileArr != null && ringtoneprogress.OutputFileArr.Count > 0))
                    {
                        // Converted ringtone files are cleaned up under the same rule as media:
                        // when the worker was interrupted or when it produced output.
                        List<string> deloutputFileArr = ringtoneprogress.mediaConv.OutputPathList;
                        foreach (string outputMusicFilePath in deloutputFileArr)
                        {
                            if (System.IO.File.Exists(outputMusicFilePath))
                            {
                                try
                                {
                                    //清除                                  
                                    System.IO.File.Delete(outputMusicFilePath);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }                          
                }


                LogMessager.WriteInfo("completed to trans ringtones.");
                //记录
                resulitSingeton.SetResultByType(CurrentStepType);
                // The bar is left at the end of the ringtone band, which is the sum of the media
                // and ringtone shares times 100.
                OnTotalProgressDetailEvent(100.0, 100.0 * (mediaratio + ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Ringtones are followed by books. GoStepsBySteps skips on to apps if no books
                // were requested.
                GoStepsBySteps(MultipleTransType.iBooks);
            }
            else if (CurrentStepType == MultipleTransType.iBooks)
            {
                // Books teardown matches the other two, including the converted-file cleanup
                // through the importer's mediaConv output list.
                if (ibookprogress != null)
                {                  
                    ibookprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    ibookprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    ibookprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    ibookprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    ibookprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);//产品限制顶层事件
                    ibookprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);//产品限制底层实现
                    ibookprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    
                    ibookprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    ibookprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    ibookprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    ibookprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    ibookprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    ibookprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);

                    //输出目录  
                    if (ibookprogress.ThreadBreak || (ibookprogress.OutputFileArr != null && ibookprogress.OutputFileArr.Count > 0))
                    {
                        List<string> deloutputFileArr = ibookprogress.mediaConv.OutputPathList;
                        foreach (string outputMusicFilePath in deloutputFileArr)
                        {
                            if (System.IO.File.Exists(outputMusicFilePath))
                            {
                                try
                                {
                                    //清除                                  
                                    System.IO.File.Delete(outputMusicFilePath);
                                }
                                catch
                                {

                                }
                            }
                        } 
                    }              
                }


                LogMessager.WriteInfo("completed to trans books.");
                //记录
                resulitSingeton.SetResultByType(CurrentStepType);
                // End of the books band. What remains of the bar belongs to apps.
                OnTotalProgressDetailEvent(100.0, 100.0 * (ibookratio + mediaratio + ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Passes control to the app step. Because that step uses a different worker type,
                // no later completion comes back through this handler.
                GoStepsBySteps(MultipleTransType.Applications);
            }
        }
        /// <summary>
        /// Forwards the worker's update-needed notice only when hasPopedUpdateRemind is already
        /// set.
        /// </summary>
        private void Media_ProductNeedUpdateRemindEvent()
        {
            // The condition here is the reverse of the one in the limit handlers, which forward
            // only when their flag is not set.
            if (hasPopedUpdateRemind)
            {
                OnProductNeedUpdateRemindEvent();
            }
        }
        /// <summary>
        /// Forwards the product-limit notice unchanged, unless the limit reminder has already been
        /// shown.
        /// </summary>
        private void Media_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            if (!hasPopedLimitRemind)
            {
                OnProductLimitRemindEvent(srcIdentity, desIdentity, transType);
            }
        }
        /// <summary>
        /// Encoder and worker error popups both go to the same error event as the database-damage
        /// error in BeforeProgress.
        /// </summary>
        private void Media_ProgressErrorRemindEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }
        //编码器事件
        private void Media_TrackCreateCompletedEvent(GarviVo.Parsers.iTunesDB.Track track)
        {
            // Passed on without change, so the caller receives each track record as the worker
            // creates it.
            OnTrackCreateCompletedEvent(track);
        }
        private void Media_TrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            OnTrackFileIsExistEvent(IsExist, TrackId);
        }
        /// <summary>
        /// Encoder progress: shows which file is being converted and places the encoder's overall
        /// value in the current type's band, using the same formulas as
        /// Media_TotalProgressDetailEvent.
        /// </summary>
        private void Media_EncodeProgressEvent(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            
            // The message key is sent with the file name as its only argument, which is how the
            // caller builds the "converting" line.
            OnSingleProgressMessageEvent("MSG_Current_BeingConvert", FileName); //正在转换              
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(SingleProgressValue,TotalProgressValue * ibookratio + (mediaratio + ringtoneratio) * 100);
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * mediaratio);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones )
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * ringtoneratio + mediaratio * 100);
            }
        }
        /// <summary>
        /// Encoder popups are reported as ordinary progress errors at the level the encoder chose.
        /// </summary>
        private void Media_EncodePopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }
        /// <summary>
        /// Encoder total-progress messages get the same step-name prefix as worker messages.
        /// </summary>
        private void Media_EncodeTotalProgressEvent(string MessID, params object[] parms)
        {
            OnTotalProgressMessageEvent("Transfer " + CurrentStepType.ToString()+" ",MessID, parms);
        }
        /// <summary>
        /// Encoding has finished for the current step. The bar moves to the end of that type's
        /// band, and then the worker's detailCollectedEvent is set.
        /// </summary>
        private void Media_AllEncodeFinishedEvent(string messID, params object[] parms)
        {
            OnTotalProgressMessageEvent("Transfer " + CurrentStepType.ToString() + " ", messID, parms);//Transfer is done.
            // The worker is chosen by CurrentStepType, the same way as in the completion handler.
            // A step type not listed here, such as Applications, does nothing.
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(100.0, 100.0 * (ibookratio + mediaratio + ringtoneratio));
                if (ibookprogress != null)
                {
                    // The signal is set after the progress update has been raised, so listeners
                    // see the band's end value before the worker goes on.
                    ibookprogress.detailCollectedEvent.Set();
                }
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(100.0, 100.0 * mediaratio);
                if (mediaprogress != null)
                {
                    mediaprogress.detailCollectedEvent.Set();
                }
            }
            else if (CurrentStepType == MultipleTransType.Ringtones )
            {
                OnTotalProgressDetailEvent(100.0, 100.0 * (mediaratio + ringtoneratio));
                if (ringtoneprogress != null)
                {
                    ringtoneprogress.detailCollectedEvent.Set();
                }
            }
        }
        #endregion
        /// <summary>
        /// Nothing to release beyond the base class. Worker subscriptions are removed in the
        /// completion handlers, not here.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }

        #endregion
    }
}
