/*
 * Runs a transfer of several kinds of content between two devices as one job and reports one
 * combined progress bar. BeforeProgress first checks that both device objects were found and that
 * the source media database is not damaged. DoProgress then counts the items of each kind and
 * splits the 0–100 overall bar into weighted bands. GoStepsBySteps walks media, ringtones, books
 * and apps in that fixed order and skips kinds with nothing to send. Each kind gets its own
 * transfer object, and its events are forwarded through handlers that rescale them into the
 * current band. When that object reports completion, the handler unsubscribes, records the result
 * and calls GoStepsBySteps for the next kind, so CurrentStepType is the shared state every
 * forwarding handler routes by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Applications;
using GarviVo.CommonEnum;
using GarviVo.Transfer.MediaTrans;
using GarviVo.CPod;
using GarviVo.Transfer.AppOperate;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// Chains one transfer object per content kind and translates their events into this job's own
    /// message, progress and completion events.
    /// </summary>
    public class MultipelProgress : AbstractMultipleProgress
    {
        /// <summary>
        /// Items to send, keyed by kind. A kind takes part only when its key exists, its value is
        /// not null and its list (Applist for apps, Tracklist for the others) has at least one
        /// entry.
        /// </summary>
        Dictionary<MultipleTransType, TransInfo> needTransDatas = null;
        /// <summary>
        /// Share of the overall bar given to apps. PrepareEachTypesData normalizes it together with
        /// the three fields below so that the four add up to 1, and callers multiply by 100 to get
        /// percentage points. The apps band comes last, after the three track bands.
        /// </summary>
        private double appratio = 0;
        /// <summary>
        /// Share for media. Media is the first band, so it runs from 0 to mediaratio*100.
        /// </summary>
        private double mediaratio = 0;
        /// <summary>
        /// Share for books. Its band starts after the media and ringtone bands.
        /// </summary>
        private double ibookratio = 0;
        /// <summary>
        /// Share for ringtones. Its band starts right after the media band.
        /// </summary>
        private double ringtoneratio = 0;

        /// <summary>
        /// Resolves both device objects from their identifiers through the shared CIPodManager,
        /// keeps the identifiers for the transfer objects built later and keeps the dictionary of
        /// items to send.
        /// </summary>
        public MultipelProgress(string sidentify, string didentify, Dictionary<MultipleTransType, TransInfo> TransDatas)
        {
            this.SourceIdentify = sidentify;
            this.DesIdentify = didentify;
            // Source device object. BeforeProgress refuses to start if this or the destination
            // lookup gave null.
            this.pod = CIPodManager.getInstence().GetCIPodByKey(this.SourceIdentify);
            this.despod = CIPodManager.getInstence().GetCIPodByKey(this.DesIdentify);
            this.needTransDatas = TransDatas;
        }

        /// <summary>
        /// Gate run before the work starts. It returns false when either device object is missing.
        /// It also returns false, after raising a database-damaged error that names the source
        /// device, when the source reports MediaDamage. Only the source device's damage flag is
        /// looked at.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (this.pod != null && this.despod != null)
            {
                if (this.pod.MediaDamage)
                {
                    // The error is raised before returning false so the user learns why nothing
                    // was transferred.
                    base.OnProgressErrorRemindEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                else            //Connect to device and local database is ready.
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 真正的传输工作就放在这个函数里
        /// </summary>
        //原思路：
        //1.先计算各类需要传输的item总数
        //2.然后每一类别，各自传一次
        protected override void DoProgress()
        {
            // When nothing at all is to be sent, the job ends at once with the all-complete
            // message and type Else, so listeners still receive a final event.
            if(PrepareEachTypesData())
            {
                 ToolsHelper.SysLog.LogMessager.WriteInfo("data is ready.");
                 // The chain always starts at Medias. GoStepsBySteps skips forward on its own when
                 // a kind has no items, so the first kind that has data is the one actually
                 // started.
                 GoStepsBySteps(MultipleTransType.Medias);
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("data ready for trans is null.");
                OnTotalProgressCompleteEvent("MSG_Multiple_All_Complete", MultipleTransType.Else);
            }
        }

        /// <summary>
        /// 计算以上各个数据的总和，然后做比例划分备用
        /// </summary>
        private bool PrepareEachTypesData()
        {
            // Returns false when the dictionary is null or no kind has any items. Otherwise it
            // counts items per kind, raises totalSteps once per non-empty kind, adds every item to
            // totalItems and derives the four band ratios.
            if (needTransDatas != null)
            {
                // totalSteps restarts from zero so that it ends equal to the number of non-empty
                // kinds, between 0 and 4.
                totalSteps = 0;
                int realappnum = 0;
                int realmedianum = 0;
                int realibooknum = 0;
                int realringtonenum = 0;
                
                // Log text built up as kinds are found, for example "Multipel
                // prepare:apps(2),medias(30)," with the trailing comma kept.
                string headerstr = "Multipel prepare:";
                // Apps are counted from Applist. The other three kinds are counted from Tracklist.
                if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                {
                    TransInfo tmpinfo = needTransDatas[MultipleTransType.Applications];
                    if (tmpinfo.Applist != null && tmpinfo.Applist.Count() > 0)
                    {
                        headerstr += string.Format("apps({0}),", tmpinfo.Applist.Count());
                        totalSteps++;
                        totalItems += tmpinfo.Applist.Count();
                        realappnum = tmpinfo.Applist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                {
                    TransInfo tmpinfo = needTransDatas[MultipleTransType.Medias];
                    if (tmpinfo.Tracklist != null && tmpinfo.Tracklist.Count() > 0)
                    {
                        headerstr += string.Format("medias({0}),", tmpinfo.Tracklist.Count());
                        totalSteps++;
                        totalItems += tmpinfo.Tracklist.Count();
                        realmedianum = tmpinfo.Tracklist.Count();
                    }
                }
                // Books are tracks too, so they are counted from Tracklist like media and
                // ringtones.
                if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                {
                    TransInfo tmpinfo = needTransDatas[MultipleTransType.iBooks];
                    if (tmpinfo.Tracklist != null && tmpinfo.Tracklist.Count() > 0)
                    {
                        headerstr += string.Format("ibooks({0}),", tmpinfo.Tracklist.Count());
                        totalSteps++;
                        totalItems += tmpinfo.Tracklist.Count();
                        realibooknum = tmpinfo.Tracklist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                {
                    TransInfo tmpinfo = needTransDatas[MultipleTransType.Ringtones];
                    if (tmpinfo.Tracklist != null && tmpinfo.Tracklist.Count() > 0)
                    {
                        headerstr += string.Format("ringtones({0}),", tmpinfo.Tracklist.Count());
                        totalSteps++;
                        totalItems += tmpinfo.Tracklist.Count();
                        realringtonenum = tmpinfo.Tracklist.Count();
                    }
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo(headerstr);

                // Each app weighs as much as ten tracks: the app count is used as is, while the
                // media, book and ringtone counts are divided by 10, and then all four are divided
                // by their sum. Example: 2 apps, 30 media, 0 books and 10 ringtones give raw
                // weights 2, 3, 0 and 1 with sum 6, so apps get 1/3, media 1/2, books 0 and
                // ringtones 1/6.
                if (totalSteps != 0)
                {
                    appratio = realappnum;
                    mediaratio = realmedianum*1.0/10;
                    ibookratio = realibooknum*1.0/10;
                    ringtoneratio = realringtonenum*1.0/10;
                    
                    double totalurlrratio = appratio + mediaratio + ibookratio + ringtoneratio;
                    // The sum cannot be zero once totalSteps is non-zero, because every counted
                    // kind has at least one item and so a weight of at least 0.1. The guard keeps
                    // the divisions from producing NaN.
                    if (totalurlrratio != 0)
                    {
                        appratio /= totalurlrratio;
                        mediaratio /= totalurlrratio;
                        ibookratio /= totalurlrratio;
                        ringtoneratio /= totalurlrratio;
                        return true;
                    }
                }
            }
            // Reached when the dictionary is null or no kind has items. DoProgress then finishes
            // the job without starting any transfer.
            return false;
        }

        /// <summary>
        /// Starts the given kind or passes on to the next one in the fixed chain Medias, Ringtones,
        /// iBooks, Applications, then all complete. A kind with no items is skipped by calling this
        /// method again with the next kind. A kind with items either starts its transfer, whose
        /// completion handler later calls this method with the next kind, or, when threadBreak is
        /// set, is marked as cancelled and the chain goes on at once. Else, VoiceMemorys, Photos
        /// and any other value do nothing, so no completion event is raised for them.
        /// </summary>
        private void GoStepsBySteps( MultipleTransType type)
        {
            switch (type)
            {
                case MultipleTransType.Else:
                    break;
                case MultipleTransType.VoiceMemorys:
                    break;
                case MultipleTransType.Medias:
                    if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                    {
                        TransInfo tmpinfo = needTransDatas[MultipleTransType.Medias];
                        if (tmpinfo.Tracklist != null && tmpinfo.Tracklist.Count() > 0)
                        {
                            // CurrentStepType must be set before the transfer starts, because
                            // every forwarding handler picks its message key and progress band by
                            // it.
                            this.CurrentStepType = MultipleTransType.Medias;
                            // currentStep counts only the kinds that are actually started or
                            // cancelled, not the kinds that are skipped.
                            currentStep++;
                            OnSingleProgressMessageEvent("MSG_Multiple_Media_Prepare");
                            OnTotalProgressMessageEvent("MSG_Multiple_Media_Ready");
                            // Resets the per-item bar and places the overall bar at the start of
                            // the media band, which is 0.
                            OnTotalProgressDetailEvent(0, 0);
                            // threadBreak means the job was cancelled. The kind is then not
                            // transferred, but each of its items is reported as ignored so the
                            // result list stays complete.
                            if (!threadBreak)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer media ({0} items).", tmpinfo.Tracklist.Count));
                                TransferMedias(tmpinfo);
                            }
                            else
                            {
                                // Every track adds one to MediaIgnoreCount and is listed under its
                                // title plus the extension of its FilePath. For example, a track
                                // titled Song whose path ends in .mp3 is listed as Song.mp3.
                                Transfer.MediaTrans.ResultRecord record = new Transfer.MediaTrans.ResultRecord();
                                foreach (GarviVo.Parsers.iTunesDB.Track track in tmpinfo.Tracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    string fileExt = System.IO.Path.GetExtension(track.FilePath);
                                    string str = track.Title + fileExt;
                                    record.SetInformation(str, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                // Stores the record under its kind so the final results show the
                                // cancelled items for this kind.
                                resulitSingeton.SetResultByType(MultipleTransType.Medias, record);

                                OnSingleProgressMessageEvent("MSG_Multiple_Media_Completed");
                                // Reports the count as n/n so the step is shown as finished even
                                // though nothing was sent.
                                OnTotalProgressMessageEvent("MSG_Multiple_Media_Transferring", tmpinfo.Tracklist.Count() + "/" + tmpinfo.Tracklist.Count());
                                // Moves the overall bar to the end of the media band.
                                OnTotalProgressDetailEvent(100, mediaratio * 100);
                                // Goes straight on to ringtones in the same call. With threadBreak
                                // set, every remaining kind is marked cancelled within this one
                                // call chain.
                                GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.Ringtones);
                            }
                        }
                        else
                        {
                            // The media entry exists but its track list is null or empty, so
                            // ringtones come next.
                            GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.Ringtones);
                        }
                    }
                    else
                    {
                        GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.Ringtones);
                    }
                    break;
                case MultipleTransType.Ringtones:
                    if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                    {
                        TransInfo tmpinfo = needTransDatas[MultipleTransType.Ringtones];
                        if (tmpinfo.Tracklist != null && tmpinfo.Tracklist.Count() > 0)
                        {
                            // Set before the ringtone transfer starts so forwarded events land in
                            // the ringtone band.
                            this.CurrentStepType = MultipleTransType.Ringtones;
                            currentStep++;
                            OnSingleProgressMessageEvent("MSG_Multiple_Ringtone_Prepare");
                            OnTotalProgressMessageEvent("MSG_Multiple_Ringtone_Ready");
                            // The ringtone band starts where the media band ends, at
                            // mediaratio*100.
                            OnTotalProgressDetailEvent(0, mediaratio * 100);
                            if (!threadBreak)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ringtones ({0} items).", tmpinfo.Tracklist.Count));
                                TransferRingTones(tmpinfo);
                            }
                            else
                            {
                                Transfer.MediaTrans.ResultRecord record = new Transfer.MediaTrans.ResultRecord();
                                // Ringtones are listed like media, as title plus file extension.
                                foreach (GarviVo.Parsers.iTunesDB.Track track in tmpinfo.Tracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    string fileExt = System.IO.Path.GetExtension(track.FilePath);
                                    string str = track.Title + fileExt;
                                    record.SetInformation(str, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Ringtones, record);

                                OnSingleProgressMessageEvent("MSG_Multiple_Ringtone_Completed");
                                OnTotalProgressMessageEvent("MSG_Multiple_Ringtone_Transferring", tmpinfo.Tracklist.Count() + "/" + tmpinfo.Tracklist.Count());
                                // Moves the bar to the end of the ringtone band, which is the sum
                                // of the media and ringtone shares.
                                OnTotalProgressDetailEvent(100, (mediaratio + ringtoneratio) * 100);
                                // Books follow ringtones in the chain.
                                GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.iBooks);
                            }
                        }
                        else
                        {
                            GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.iBooks);
                        }
                    }
                    else
                    {
                        GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.iBooks);
                    }
                    break;
                case MultipleTransType.iBooks:
                    if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                    {
                        TransInfo tmpinfo = needTransDatas[MultipleTransType.iBooks];
                        if (tmpinfo.Tracklist != null && tmpinfo.Tracklist.Count() > 0)
                        {
                            // Set before the book transfer starts so forwarded events land in the
                            // book band.
                            this.CurrentStepType = MultipleTransType.iBooks;
                            currentStep++;
                            OnSingleProgressMessageEvent("MSG_Multiple_iBook_Prepare");
                            OnTotalProgressMessageEvent("MSG_Multiple_iBook_Ready");
                            // The book band starts after the media and ringtone bands.
                            OnTotalProgressDetailEvent(0, (mediaratio + ringtoneratio) * 100);
                            if (!threadBreak)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ibooks ({0} items).", tmpinfo.Tracklist.Count));
                                TransferiBooks(tmpinfo);
                            }
                            else
                            {
                                Transfer.MediaTrans.ResultRecord record = new Transfer.MediaTrans.ResultRecord();
                                foreach (GarviVo.Parsers.iTunesDB.Track track in tmpinfo.Tracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    // Books are listed by title alone, without a file extension.
                                    string str = track.Title;
                                    record.SetInformation(str, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.iBooks, record);

                                OnSingleProgressMessageEvent("MSG_Multiple_iBook_Completed");
                                OnTotalProgressMessageEvent("MSG_Multiple_iBook_Transferring", tmpinfo.Tracklist.Count() + "/" + tmpinfo.Tracklist.Count());
                                // Moves the bar to the end of the book band, which is where the
                                // app band begins.
                                OnTotalProgressDetailEvent(100, (mediaratio + ringtoneratio + ibookratio) * 100);
                                // Apps are the last kind in the chain.
                                GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.Applications);
                            }
                        }
                        else
                        {
                            GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.Applications);
                        }
                    }
                    else
                    {
                        GoStepsBySteps(Transfer.MultipleTypeTrans.MultipleTransType.Applications);
                    }
                    break;
                case MultipleTransType.Applications:
                    if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                    {
                        TransInfo tmpinfo = needTransDatas[MultipleTransType.Applications];
                        if (tmpinfo.Applist != null && tmpinfo.Applist.Count() > 0)
                        {
                            // Set before the app transfer starts. App_OneTypeProgressCompleteEvent
                            // stores the result under this value.
                            this.CurrentStepType = MultipleTransType.Applications;
                            currentStep++;
                            OnSingleProgressMessageEvent("MSG_Multiple_Application_Prepare");
                            OnTotalProgressMessageEvent("MSG_Multiple_Application_Ready");
                            // The app band starts after all three track bands.
                            OnTotalProgressDetailEvent(0, (mediaratio + ringtoneratio + ibookratio) * 100);
                            if (!threadBreak)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer apps ({0} items).", tmpinfo.Applist.Count));
                                TransferApps(tmpinfo);
                            }
                            else
                            {
                                // The same ResultRecord type is used for apps, and
                                // MediaIgnoreCount here counts ignored apps.
                                Transfer.MediaTrans.ResultRecord record = new Transfer.MediaTrans.ResultRecord();
                                foreach (ApplicationEntry entry in tmpinfo.Applist)
                                {
                                    record.MediaIgnoreCount++;
                                    // Apps are listed by their AppName.
                                    string str = entry.AppName;
                                    record.SetInformation(str, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Applications, record);

                                OnSingleProgressMessageEvent("MSG_Multiple_Application_Completed");
                                OnTotalProgressMessageEvent("MSG_Multiple_Application_Transferring", tmpinfo.Applist.Count() + "/" + tmpinfo.Applist.Count());
                                // Apps are the last band, so the overall bar goes straight to 100
                                // and the whole job's completion event follows.
                                OnTotalProgressDetailEvent(100, 100);
                                OnTotalProgressCompleteEvent("MSG_Multiple_All_Complete", CurrentStepType);
                            }
                        }
                        else
                        {
                            // No apps to send, so the job ends here with whatever CurrentStepType
                            // was last set, which is the last kind started, or its earlier value
                            // if no kind was started.
                            OnTotalProgressCompleteEvent("MSG_Multiple_All_Complete", CurrentStepType);
                        }
                    }
                    else
                    {
                        OnTotalProgressCompleteEvent("MSG_Multiple_All_Complete", CurrentStepType);
                    }
                    break;
                case MultipleTransType.Photos:
                    break;
                default:
                    break;
            }
        }


        #region Mediatrans
        /// <summary>
        /// Builds the device-to-device media transfer for the all-media category, passing along
        /// ratings and play counts, subscribes the forwarding handlers and starts it. The result
        /// comes back later through Media_OneTypeProgressCompleteEvent. The object is kept in
        /// mediaprogress so that handler can unsubscribe from the same instance.
        /// </summary>
        void TransferMedias(TransInfo transInfo)
        {
            mediaprogress = new BetweenDevices(this.SourceIdentify, this.DesIdentify, transInfo.Tracklist, Nodes.Category_AllMedia, transInfo.RatingAndPlaycounts);
            RegistMediaTransMethod(mediaprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Ready to trans medias,{0} items", transInfo.Tracklist.Count()));
            mediaprogress.startProgress();

        }

        /// <summary>
        /// Uses the same transfer class as media but with the ringtone category. The object is kept
        /// in ringtoneprogress so the completion handler can find it.
        /// </summary>
        void TransferRingTones(TransInfo transInfo)
        {
            ringtoneprogress = new BetweenDevices(this.SourceIdentify, this.DesIdentify, transInfo.Tracklist, Nodes.Category_Ringtone, transInfo.RatingAndPlaycounts);
            RegistMediaTransMethod(ringtoneprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Ready to trans ringtones,{0} items", transInfo.Tracklist.Count()));
            ringtoneprogress.startProgress();
        }

        /// <summary>
        /// Books use their own transfer class and receive no ratings or play counts. The object is
        /// kept in ibookprogress.
        /// </summary>
        void TransferiBooks(TransInfo transInfo)
        {
            ibookprogress = new BookBetweenDevice(this.SourceIdentify, this.DesIdentify, transInfo.Tracklist, Nodes.Category_iBooks);
            RegistMediaTransMethod(ibookprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Ready to trans books,{0} items", transInfo.Tracklist.Count()));
            ibookprogress.startProgress();
        }

        #endregion

        #region appTrans
        /// <summary>
        /// Builds the install-between-devices app transfer with the chosen archive type and starts
        /// it. It ends through App_OneTypeProgressCompleteEvent, which finishes the whole job.
        /// </summary>
        void TransferApps(TransInfo transInfo)
        {
            appprogress = new Transfer.AppOperate.AppBetweenPodInstall(this.SourceIdentify, this.DesIdentify, transInfo.Applist, transInfo.AppArchiveType);
            RegistAppTransMethod(appprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Ready to trans app,{0} items", transInfo.Applist.Count()));
            appprogress.startProgress();
        }

        /// <summary>
        /// Resets the shared result store and then subscribes eight handlers to the app transfer.
        /// App_OneTypeProgressCompleteEvent removes the same eight, so any change here must be
        /// mirrored there.
        /// </summary>
        void RegistAppTransMethod(AppOperate.AbstractProgress appprogress)
        {
            if (appprogress != null)
            {
                // The store is reset only when there is a transfer to subscribe to.
                ResultSingleton.getInstence().ReInit();
                appprogress.AppProgressMessageEvent += new AppOperate.AbstractProgress.AppProgressMessageHandle(App_SingleProgressMessageEvent);
                appprogress.AppTotalProgressMessageEvent += new AppOperate.AbstractProgress.AppTotalProgressMessageHandler(App_TotalProgressMessageEvent);
                appprogress.AppCompleteEvent += new AppOperate.AbstractProgress.AppCompleteHandle(App_SingleProgressCompleteEvent);
                appprogress.AppAllCompleteEvent += new AppOperate.AbstractProgress.AppAllCompleteHandle(App_OneTypeProgressCompleteEvent);
                appprogress.ProductLimitUpdateEvent += new AppOperate.AbstractProgress.ProductLimitUpdateHandler(App_ProductNeedUpdateRemindEvent);
                appprogress.ProductLimitShowEvent += new AppOperate.AbstractProgress.ProductLimitShowHandle(App_ProductLimitRemindEvent);
                appprogress.AppErrorMessageEvent += new AppOperate.AbstractProgress.AppErrorMessageHandle(App_ProgressErrorRemindEvent);
                appprogress.AppCofirmMessageEvent += new AppOperate.AbstractProgress.AppCofirmMessageHandle(App_AppCofirmMessageEvent);
            }
        }

        /// <summary>
        /// percentComplete is passed through as the per-item value. totalPercent, taken as 0–100,
        /// is mapped into the app band after the three track bands. With apps at 1/3 and the other
        /// kinds together at 2/3, a totalPercent of 50 gives 50*(1/3)+66.7, about 83.3.
        /// </summary>
        private void App_SingleProgressMessageEvent(int percentComplete, string status, double totalPercent)
        {
            OnSingleProgressMessageEvent(status);
            OnTotalProgressDetailEvent(percentComplete, totalPercent * appratio + (mediaratio+ibookratio+ringtoneratio) * 100);
        }

        private void App_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            // Wraps the app transfer's message in the apps-transferring key and keeps its own key
            // and parameters as arguments.
            OnTotalProgressMessageEvent("MSG_Multiple_Application_Transferring", messID, parms);
        }

        /// <summary>
        /// Every confirmation request from the app transfer is answered here by calling
        /// ResetThreadEvent(true) on it. Nothing is forwarded to listeners of this class.
        /// </summary>
        void App_AppCofirmMessageEvent(string MessID, params object[] parms)
        {
            if (appprogress != null)
            {
                appprogress.ResetThreadEvent(true);
            }
        }

        /// <summary>
        /// Per-app completion is passed on unchanged, with its mode, key and last-item flag.
        /// </summary>
        private void App_SingleProgressCompleteEvent(string MessID, IPhoneConnector.ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms)
        {
            OnSingleAppProgressCompleteEvent(MessID, AppMode, AppKey, IsLastDate, parms);
        }

        /// <summary>
        /// Final step of the whole job. It unsubscribes from the app transfer, records the app
        /// result under CurrentStepType, reports 100% and raises the all-complete event. Unlike the
        /// media handler it does not call GoStepsBySteps, because apps are the last kind.
        /// </summary>
        private void App_OneTypeProgressCompleteEvent(string MessID, params object[] parms)
        {
            if (appprogress != null)
            {
                // Removal with a freshly created delegate works because C# matches delegates by
                // target and method, so this undoes the matching subscription in
                // RegistAppTransMethod.
                appprogress.AppProgressMessageEvent -= new AppOperate.AbstractProgress.AppProgressMessageHandle(App_SingleProgressMessageEvent);
                appprogress.AppTotalProgressMessageEvent -= new AppOperate.AbstractProgress.AppTotalProgressMessageHandler(App_TotalProgressMessageEvent);
                appprogress.AppCompleteEvent -= new AppOperate.AbstractProgress.AppCompleteHandle(App_SingleProgressCompleteEvent);
                appprogress.ProductLimitUpdateEvent -= new AppOperate.AbstractProgress.ProductLimitUpdateHandler(App_ProductNeedUpdateRemindEvent);
                appprogress.ProductLimitShowEvent -= new AppOperate.AbstractProgress.ProductLimitShowHandle(App_ProductLimitRemindEvent);
                appprogress.AppErrorMessageEvent -= new AppOperate.AbstractProgress.AppErrorMessageHandle(App_ProgressErrorRemindEvent);
                appprogress.AppAllCompleteEvent -= new AppOperate.AbstractProgress.AppAllCompleteHandle(App_OneTypeProgressCompleteEvent);
                appprogress.AppCofirmMessageEvent -= new AppOperate.AbstractProgress.AppCofirmMessageHandle(App_AppCofirmMessageEvent);
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans apps.");
            // Stores the app result under CurrentStepType, which is Applications when this handler
            // runs.
            resulitSingeton.SetResultByType(this.CurrentStepType);

            OnSingleProgressMessageEvent("MSG_Multiple_Application_Completed");
            OnTotalProgressMessageEvent("MSG_Multiple_Application_Completed");
            OnTotalProgressDetailEvent(100, 100);
            OnTotalProgressCompleteEvent("MSG_Multiple_All_Complete", CurrentStepType);
        }

        private void App_ProductNeedUpdateRemindEvent()
        {
        }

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

        #region mediatrans

        /// <summary>
        /// Resets the shared result store and subscribes thirteen forwarding handlers to a
        /// media-style transfer. The same handlers serve the media, ringtone and book transfers,
        /// and each branch of Media_OneTypeProgressCompleteEvent removes all thirteen, so additions
        /// here must be mirrored there.
        /// </summary>
        void RegistMediaTransMethod(MediaTrans.AbstractProgress mediarogress)
        {
            // Unlike the app version, the reset here happens even when no transfer object is
            // given.
            ResultSingleton.getInstence().ReInit();
            if (mediarogress != null)
            {
                mediarogress.FileProgressMessageEvent += new MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                mediarogress.FileTotalProgressMessageEvent += new MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                mediarogress.FileProgressDetailEvent += new MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                mediarogress.FileProgressCompleteEvent += new MediaTrans.AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                mediarogress.ProductLimitUpdateEvent += new MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                mediarogress.ProductLimitShowEvent += new MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                mediarogress.ProgressPopupEvent += new MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                mediarogress.TrackCreateCompletedEvent += new MediaTrans.AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                mediarogress.TrackFileIsExistEvent += new MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                mediarogress.EncodeProgressEvent += new MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                mediarogress.EncodePopupEvent += new MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                mediarogress.EncodeTotalProgressEvent += new MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                mediarogress.AllEncodeFinishedEvent += new MediaTrans.AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
            }
        }


        /// <summary>
        /// Per-item messages are passed through unchanged, whatever the current kind.
        /// </summary>
        private void Media_SingleProgressMessageEvent(string messID, params object[] parms)
        {
            OnSingleProgressMessageEvent(messID, parms);
        }

        /// <summary>
        /// Wraps the transfer's message in the transferring key of the current kind. Any kind other
        /// than media, books or ringtones falls back to the media key.
        /// </summary>
        private void Media_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Media_Transferring", messID, parms);
            }
            else if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_iBook_Transferring", messID, parms);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Ringtone_Transferring", messID, parms);
            }
            else
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Media_Transferring", messID, parms);
            }
        }

        /// <summary>
        /// Rescales the transfer's total (0–100) into the current band: it multiplies by the band's
        /// share and adds the shares of the kinds already done. With media at 1/2 and ringtones at
        /// 1/6, a ringtone total of 60 gives 60*(1/6)+50 = 60. Calls while CurrentStepType is any
        /// other kind are dropped, and TotalTime and TakeTime are not used.
        /// </summary>
        private void Media_TotalProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * (ibookratio) + (mediaratio + ringtoneratio) * 100);
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * (mediaratio));
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * (ringtoneratio) + mediaratio * 100);
            }
        }

        /// <summary>
        /// Handles completion of the current track kind. The branch is chosen by CurrentStepType,
        /// not by which object raised the event. Each branch unsubscribes from its transfer,
        /// deletes leftover converted files when needed, records the result, moves the bar to the
        /// band end, raises OnOneTypeProgressCompleteEvent and starts the next kind, so the next
        /// kind starts from inside this event call.
        /// </summary>
        private void Media_OneTypeProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (CurrentStepType == MultipleTransType.Medias)
            {
                if (mediaprogress != null)
                {
                    // Unsubscribing first matters because the handlers are shared. Once
                    // CurrentStepType changes, a late event from this finished transfer would
                    // otherwise be routed into the next kind's band.
                    this.mediaprogress.FileProgressMessageEvent -= new MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    this.mediaprogress.FileTotalProgressMessageEvent -= new MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    this.mediaprogress.FileProgressDetailEvent -= new MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    this.mediaprogress.FileProgressCompleteEvent -= new MediaTrans.AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    this.mediaprogress.ProductLimitUpdateEvent -= new MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    this.mediaprogress.ProductLimitShowEvent -= new MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    this.mediaprogress.ProgressPopupEvent -= new MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    this.mediaprogress.TrackCreateCompletedEvent -= new MediaTrans.AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    this.mediaprogress.TrackFileIsExistEvent -= new MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    this.mediaprogress.EncodeProgressEvent -= new MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    this.mediaprogress.EncodePopupEvent -= new MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    this.mediaprogress.EncodeTotalProgressEvent -= new MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    this.mediaprogress.AllEncodeFinishedEvent -= new MediaTrans.AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);

                    // Files in the converter's OutputPathList are deleted when the transfer was
                    // cancelled or OutputFileArr is non-empty. Only paths that still exist are
                    // tried, and a failed delete is swallowed so the chain still goes on.
                    if (this.mediaprogress.ThreadBreak || ((this.mediaprogress.OutputFileArr != null) && (this.mediaprogress.OutputFileArr.Count > 0)))
                    {
                        List<string> storePath = this.mediaprogress.mediaConv.OutputPathList;
                        foreach (string path in storePath)
                        {
                            if (System.IO.File.Exists(path))
                            {
                                try
                                {
                                    System.IO.File.Delete(path);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans medias.");
                resulitSingeton.SetResultByType(this.CurrentStepType);
                // Moves the bar to the end of the media band before the next kind resets the
                // per-item bar.
                OnTotalProgressDetailEvent(100, 100 * mediaratio);
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Ringtones come next. If they have no items, GoStepsBySteps keeps skipping until
                // it reaches a kind with data or the end.
                GoStepsBySteps(MultipleTransType.Ringtones);

            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                if (ringtoneprogress != null)
                {
                    // Removes the same thirteen handlers from the ringtone transfer, for the same
                    // reason as the media branch.
                    this.ringtoneprogress.FileProgressMessageEvent -= new MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    this.ringtoneprogress.FileTotalProgressMessageEvent -= new MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    this.ringtoneprogress.FileProgressDetailEvent -= new MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    this.ringtoneprogress.FileProgressCompleteEvent -= new MediaTrans.AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    this.ringtoneprogress.ProductLimitUpdateEvent -= new MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    this.ringtoneprogress.ProductLimitShowEvent -= new MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    this.ringtoneprogress.ProgressPopupEvent -= new MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    this.ringtoneprogress.TrackCreateCompletedEvent -= new MediaTrans.AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    this.ringtoneprogress.TrackFileIsExistEvent -= new MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    this.ringtoneprogress.EncodeProgressEvent -= new MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    this.ringtoneprogress.EncodePopupEvent -= new MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    this.ringtoneprogress.EncodeTotalProgressEvent -= new MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    this.ringtoneprogress.AllEncodeFinishedEvent -= new MediaTrans.AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);

                    // Same cleanup rule as media, applied to the ringtone transfer's converter
                    // output.
                    if (this.ringtoneprogress.ThreadBreak || ((this.ringtoneprogress.OutputFileArr != null) && (this.ringtoneprogress.OutputFileArr.Count > 0)))
                    {
                        List<string> storePath = this.ringtoneprogress.mediaConv.OutputPathList;
                        foreach (string path in storePath)
                        {
                            if (System.IO.File.Exists(path))
                            {
                                try
                                {
                                    System.IO.File.Delete(path);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans ringtones.");
                resulitSingeton.SetResultByType(this.CurrentStepType);
                // The ringtone band ends at the sum of the media and ringtone shares.
                OnTotalProgressDetailEvent(100, 100 * (mediaratio+ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Books come after ringtones.
                GoStepsBySteps(MultipleTransType.iBooks);
            }
            else if (CurrentStepType == MultipleTransType.iBooks)
            {
                if (ibookprogress != null)
                {
                    // Removes the same thirteen handlers from the book transfer.
                    this.ibookprogress.FileProgressMessageEvent -= new MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    this.ibookprogress.FileTotalProgressMessageEvent -= new MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    this.ibookprogress.FileProgressDetailEvent -= new MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    this.ibookprogress.FileProgressCompleteEvent -= new MediaTrans.AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    this.ibookprogress.ProductLimitUpdateEvent -= new MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    this.ibookprogress.ProductLimitShowEvent -= new MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    this.ibookprogress.ProgressPopupEvent -= new MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    this.ibookprogress.TrackCreateCompletedEvent -= new MediaTrans.AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    this.ibookprogress.TrackFileIsExistEvent -= new MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    this.ibookprogress.EncodeProgressEvent -= new MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    this.ibookprogress.EncodePopupEvent -= new MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    this.ibookprogress.EncodeTotalProgressEvent -= new MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    this.ibookprogress.AllEncodeFinishedEvent -= new MediaTrans.AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);

                    // Same cleanup rule, applied to the book transfer's converter output.
                    if (this.ibookprogress.ThreadBreak || ((this.ibookprogress.OutputFileArr != null) && (this.ibookprogress.OutputFileArr.Count > 0)))
                    {
                        List<string> storePath = this.ibookprogress.mediaConv.OutputPathList;
                        foreach (string path in storePath)
                        {
                            if (System.IO.File.Exists(path))
                            {
                                try
                                {
                                    System.IO.File.Delete(path);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans books.");
                resulitSingeton.SetResultByType(this.CurrentStepType);
                // The book band ends where the app band starts, at the sum of all three track
                // shares.
                OnTotalProgressDetailEvent(100, 100 * (ibookratio + mediaratio + ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Apps come last, and their completion handler ends the whole job.
                GoStepsBySteps(MultipleTransType.Applications);
            }
        }

        private void Media_ProductNeedUpdateRemindEvent()
        {
            if (hasPopedUpdateRemind)
                OnProductNeedUpdateRemindEvent();
        }

        /// <summary>
        /// The limit notice is forwarded with its device identifiers and transfer type only while
        /// hasPopedLimitRemind is false.
        /// </summary>
        private void Media_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            if (!hasPopedLimitRemind)
            {
                OnProductLimitRemindEvent(srcIdentity, desIdentity, transType);
            }
        }

        /// <summary>
        /// Errors from the track transfers reach listeners with their level and parameters
        /// unchanged.
        /// </summary>
        private void Media_ProgressErrorRemindEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }

        /// <summary>
        /// Each track created on the destination is passed on so listeners can update their view of
        /// it.
        /// </summary>
        private void Media_TrackCreateCompletedEvent(Parsers.iTunesDB.Track track)
        {
            OnTrackCreateCompletedEvent(track);

        }

        /// <summary>
        /// Passes on whether the file for a track id already exists.
        /// </summary>
        private void Media_TrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            OnTrackFileIsExistEvent(IsExist, TrackId);
        }

        /// <summary>
        /// Shows the name of the file being converted as the per-item message, then places the
        /// conversion progress in the current band exactly as Media_TotalProgressDetailEvent does.
        /// The time arguments are not used, and kinds other than the three track kinds get no
        /// progress update.
        /// </summary>
        private void Media_EncodeProgressEvent(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            OnSingleProgressMessageEvent("MSG_Current_BeingConvert", FileName);
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * (ibookratio) + (mediaratio + ringtoneratio) * 100);
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * (mediaratio));
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * (ringtoneratio) + mediaratio * 100);
            }
        }

        /// <summary>
        /// Conversion popups go through the same error channel as transfer errors.
        /// </summary>
        private void Media_EncodePopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }

        /// <summary>
        /// Uses the same key choice as Media_TotalProgressMessageEvent: the current kind's
        /// transferring key, or the media key for any other kind.
        /// </summary>
        private void Media_EncodeTotalProgressEvent(string MessID, params object[] parms)
        {
            if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Media_Transferring", MessID, parms);
            }
            else if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_iBook_Transferring", MessID, parms);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Ringtone_Transferring", MessID, parms);
            }
            else
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Media_Transferring", MessID, parms);
            }
        }

        /// <summary>
        /// When conversion for the current kind finishes, it reports the message, sets the bar to
        /// the end of that kind's band and sets detailCollectedEvent on that kind's transfer
        /// object. For any other CurrentStepType nothing happens.
        /// </summary>
        private void Media_AllEncodeFinishedEvent(string messID, params object[] parms)
        {
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_iBook_Transferring", messID, parms);
                OnTotalProgressDetailEvent(100, 100 * (ibookratio + mediaratio + ringtoneratio));
                if (ibookprogress != null)
                {
                    ibookprogress.detailCollectedEvent.Set();
                }
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Media_Transferring", messID, parms);
                OnTotalProgressDetailEvent(100, 100 * (mediaratio));
                if (mediaprogress != null)
                {
                    mediaprogress.detailCollectedEvent.Set();
                }
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressMessageEvent("MSG_Multiple_Ringtone_Transferring", messID, parms);
                OnTotalProgressDetailEvent(100, 100 * (mediaratio + ringtoneratio));
                if (ringtoneprogress != null)
                {
                    ringtoneprogress.detailCollectedEvent.Set();
                }
            }

        }

        #endregion

        /// <summary>
        /// Adds nothing of its own and leaves all cleanup to the base class.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
