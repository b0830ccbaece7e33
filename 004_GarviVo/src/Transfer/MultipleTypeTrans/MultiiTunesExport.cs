/*
 * Exports up to four kinds of iTunes track lists (medias, ringtones, ibooks, applications) to one
 * export folder, one kind after another, and folds their separate progress into a single overall
 * percentage. DoProgress first weighs each non-empty kind by item count, then GoStepsBySteps
 * starts the first kind. Each kind runs in its own iTunesFileExporter whose events are wired to
 * the Media_ handlers; the completion handler unwires them, clears output when needed, records the
 * result and calls GoStepsBySteps for the next kind. The order is fixed: medias, ringtones,
 * ibooks, applications, then one final completion event. The ratio fields and CurrentStepType are
 * shared by every handler and decide how each sub-progress value maps into the overall bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using ToolsHelper.SysLog;
using GarviVo.Transfer.MediaTrans;
using iTunesAnalyze.Entity;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// Relies on state inherited from AbstractMultipleProgress: the step and item counters, the
    /// threadBreak cancel flag, the per-kind exporter fields, the result singleton reference, and
    /// the On... event raisers that every method here calls.
    /// </summary>
    public class MultiiTunesExport:AbstractMultipleProgress        
    {
        /// <summary>
        /// Target folder handed unchanged to every exporter created by the Transfer methods.
        /// </summary>
        private string exportpath = "";
        /// <summary>
        /// Nullable classify option passed as is to each exporter, so null, true and false all
        /// reach it.
        /// </summary>
        private bool? supportClassify = null;

        /// <summary>
        /// Work to do, keyed by kind. A kind is skipped wherever its key is missing, its value is
        /// null, or its track list is null or empty. The same three checks appear in
        /// PrepareEachTypesData and in each case of GoStepsBySteps.
        /// </summary>
        private Dictionary<MultipleTransType, TransInfo> needTransDatas;
        /// <summary>
        /// 出各个类型的比例
        /// </summary>
        private double appratio, mediaratio, ibookratio, ringtoneratio;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="expath">导出目录</param>
        public MultiiTunesExport(string expath, Dictionary<MultipleTransType, TransInfo> TransDatas, bool? supportClassify)
        {            
            // Only stores the arguments and checks none of them, so a null dictionary shows up
            // later as PrepareEachTypesData returning false.
            exportpath = expath;
            this.supportClassify = supportClassify;
            this.needTransDatas = TransDatas;
        }
        /// <summary>
        /// Nothing to check before starting; returning true lets the base class go on to
        /// DoProgress.
        /// </summary>
        protected override bool BeforeProgress()
        {
            return true;
        }

        protected override void DoProgress()
        {
            // PrepareEachTypesData both decides whether there is work and fills the ratio fields
            // that every progress handler below reads, so it must run before the first step.
            if (PrepareEachTypesData())
            {
                //首先进行媒体的导入
                LogMessager.WriteInfo("data is ready.");
                // Starting at medias matters because each case of GoStepsBySteps hands on to the
                // next kind, so entering anywhere else would skip the kinds before it.
                GoStepsBySteps(MultipleTransType.Medias);
            }
            else
            {
                //没有可以传送的内容，进入完成的消息
                LogMessager.WriteInfo("data ready for trans is null.");
                // No kind has items, so the whole run ends at once, reported with the Else kind
                // instead of a real one.
                OnTotalProgressCompleteEvent("transfer completed.", MultipleTransType.Else);
            }
        }

        /// <summary>
        /// 检查四个类型的数据，并整理应该调用的方法
        /// </summary>
        private bool PrepareEachTypesData()
        {
            // A null dictionary means no work; the method returns false without touching the
            // counters or ratios.
            if (needTransDatas != null)
            {
                // Reset so that totalSteps ends up equal to the number of kinds that have at least
                // one item, from 0 to 4.
                totalSteps = 0;
                // Per-kind item counts. A kind that fails its checks keeps 0 and so gets a ratio
                // of 0 below.
                int mcount = 0, rcount = 0, ibcount = 0, acount = 0;               
                string tempmsg = "Multipel prepare:";
                // Both the key test and the null test are needed: the indexer would throw on a
                // missing key, and a null TransInfo would throw when its track list is read.
                if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                {
                    TransInfo appInfo = needTransDatas[MultipleTransType.Applications];
                    if (appInfo.iTunesTracklist != null && appInfo.iTunesTracklist.Count() > 0)
                    {
                        tempmsg += string.Format("apps({0}),", appInfo.iTunesTracklist.Count());                     
                        totalSteps++;
                        // totalItems is added to but not reset here, so it sums the items of every
                        // kind counted.
                        totalItems += appInfo.iTunesTracklist.Count();
                        acount = appInfo.iTunesTracklist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                {
                    TransInfo mediainfo = needTransDatas[MultipleTransType.Medias];
                    if (mediainfo.iTunesTracklist != null && mediainfo.iTunesTracklist.Count() > 0)
                    {
                        tempmsg += string.Format("medias({0}),", mediainfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += mediainfo.iTunesTracklist.Count();
                        mcount = mediainfo.iTunesTracklist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                {
                    TransInfo ibookinfo = needTransDatas[MultipleTransType.iBooks];
                    if (ibookinfo.iTunesTracklist != null && ibookinfo.iTunesTracklist.Count() > 0)
                    {
                        tempmsg += string.Format("ibooks({0}),", ibookinfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += ibookinfo.iTunesTracklist.Count();
                        ibcount = ibookinfo.iTunesTracklist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                {
                    TransInfo ringtoneinfo = needTransDatas[MultipleTransType.Ringtones];
                    if (ringtoneinfo.iTunesTracklist != null && ringtoneinfo.iTunesTracklist.Count() > 0)
                    {
                        tempmsg += string.Format("ringtones({0}),", ringtoneinfo.iTunesTracklist.Count());
                        totalSteps++;
                        totalItems += ringtoneinfo.iTunesTracklist.Count();
                        rcount = ringtoneinfo.iTunesTracklist.Count();
                    }
                }
                LogMessager.WriteInfo(tempmsg);
                // Zero steps means every kind was missing or empty, so there is nothing to weigh.
                if (totalSteps != 0)
                {
                    // Raw weights: an application counts as much as ten items of any other kind,
                    // so the overall bar gives each app ten times the room of a song, ringtone or
                    // book.
                    appratio = 1d * acount;
                    mediaratio = 1d * mcount/10;
                    ibookratio = 1d * ibcount/10;
                    ringtoneratio = 1d * rcount/10;
                    // Example: 5 apps, 100 medias, 0 ibooks and 20 ringtones give weights 5, 10, 0
                    // and 2, so totalratio is 17.
                    double totalratio = appratio + mediaratio + ibookratio + ringtoneratio;
                    // Some count is above zero whenever totalSteps is, so this test only guards
                    // the division.
                    if (totalratio != 0)
                    {
                        // Dividing by the sum turns the weights into shares that add up to 1. In
                        // the example, apps get 5/17 ≈ 0.294, medias 10/17 ≈ 0.588, ringtones 2/17
                        // ≈ 0.118 and ibooks 0.
                        appratio = appratio / totalratio;
                        mediaratio = mediaratio / totalratio;
                        ibookratio = ibookratio / totalratio;
                        ringtoneratio = ringtoneratio / totalratio;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 根据当前的进度，确定去执行的方法
        /// </summary>
        private void GoStepsBySteps(MultipleTransType type)
        {
            // Each case either starts an exporter and returns, leaving the next call to
            // Media_OneTypeProgressCompleteEvent, or calls itself at once for the next kind when
            // its kind is empty or the run was cancelled. With cancel set, all remaining kinds are
            // handled in one chain of nested calls.
            switch (type)
            {
                case MultipleTransType.Medias:
                    if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                    {
                        TransInfo mediainfo = needTransDatas[MultipleTransType.Medias];
                        if (mediainfo.iTunesTracklist != null && mediainfo.iTunesTracklist.Count() > 0)
                        {
                            // CurrentStepType must be set before the exporter starts, because
                            // every Media_ handler reads it to pick the ratio and the next step.
                            CurrentStepType = MultipleTransType.Medias;
                            // currentStep counts only the kinds actually entered, so it ends at
                            // most at totalSteps.
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for medias.");
                            OnTotalProgressMessageEvent("Ready to transfer medias.", null);
                            // For medias the overall bar starts at 0, since no earlier kind has a
                            // share.
                            OnTotalProgressDetailEvent(0, 0);
                            // threadBreak is checked once per kind, here. If it is set, no
                            // exporter is created and every item is recorded as ignored.
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer media ({0} items).",mediainfo.iTunesTracklist.Count));
                                TransferMedias(mediainfo);
                            }
                            else
                            {
                                // Each track in the list is counted as ignored and stored with the
                                // cancelled message key, so the result view still lists every item
                                // of the kind.
                                ResultRecord iresult = new ResultRecord();
                                foreach (iTunesAnalyze.Entity.Track song in mediainfo.iTunesTracklist)
                                {
                                    iresult.MediaIgnoreCount++;
                                    iresult.SetInformation(song.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                //统计完成后，记录到单例数据中
                                resulitSingeton.SetResultByType(MultipleTransType.Medias, iresult);
                                OnSingleProgressMessageEvent("Transfer completed for medias.");
                                OnTotalProgressMessageEvent(string.Format("Transfer medias :{0}/{1}", mediainfo.iTunesTracklist.Count(), mediainfo.iTunesTracklist.Count()), "", null);
                                // Single progress jumps to 100 and overall progress to the end of
                                // the media share, which is 58.8 with the example shares.
                                OnTotalProgressDetailEvent(100, mediaratio*100);
                                // Hands on directly instead of waiting for an exporter completion
                                // event, since no exporter was started.
                                GoStepsBySteps(MultipleTransType.Ringtones);
                            }
                        }
                        else
                            GoStepsBySteps(MultipleTransType.Ringtones);
                    }
                    else
                        GoStepsBySteps(MultipleTransType.Ringtones);
                    break;
                // Same pattern as medias. Its overall range runs from mediaratio*100 to
                // (mediaratio+ringtoneratio)*100, which is 58.8 to 70.6 in the example.
                case MultipleTransType.Ringtones:
                    if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                    {
                        TransInfo ringtoneinfo = needTransDatas[MultipleTransType.Ringtones];
                        if (ringtoneinfo.iTunesTracklist != null && ringtoneinfo.iTunesTracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.Ringtones;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for ringtones.");
                            OnTotalProgressMessageEvent("Ready to transfer ringtones.", null);
                            // The overall bar starts where the media share ended, whether medias
                            // ran, were cancelled or were empty (in which case mediaratio is 0).
                            OnTotalProgressDetailEvent(0, mediaratio*100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ringtones ({0} items).", ringtoneinfo.iTunesTracklist.Count));
                                TransferRingTones(ringtoneinfo);
                            }
                            else
                            {
                                ResultRecord iresult = new ResultRecord();

                                foreach (iTunesAnalyze.Entity.Track song in ringtoneinfo.iTunesTracklist)
                                {
                                    iresult.MediaIgnoreCount++;
                                    iresult.SetInformation(song.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                //统计完成后，记录到单例数据中
                                resulitSingeton.SetResultByType(MultipleTransType.Ringtones, iresult);
                                OnSingleProgressMessageEvent("Transfer completed for ringtones.");
                                OnTotalProgressMessageEvent(string.Format("Transfer ringtones :{0}/{1}", ringtoneinfo.iTunesTracklist.Count(), ringtoneinfo.iTunesTracklist.Count()), "", null);
                                // End of the ringtone share: the sum of the two earlier shares,
                                // times 100.
                                OnTotalProgressDetailEvent(100, (mediaratio+ringtoneratio)*100);
                                GoStepsBySteps(MultipleTransType.iBooks);
                            }
                        }
                        else
                            GoStepsBySteps(MultipleTransType.iBooks);
                    }
                    else
                        GoStepsBySteps(MultipleTransType.iBooks);
                    break;
                // Third kind; its overall range starts after the medias and ringtones shares.
                case MultipleTransType.iBooks:
                    if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                    {
                        TransInfo ibookinfo = needTransDatas[MultipleTransType.iBooks];
                        if (ibookinfo.iTunesTracklist != null && ibookinfo.iTunesTracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.iBooks;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for ibooks.");
                            OnTotalProgressMessageEvent("Ready to transfer ibooks.", null);
                            // The start offset is the sum of the two earlier shares, 70.6 in the
                            // example.
                            OnTotalProgressDetailEvent(0, (mediaratio + ringtoneratio)*100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ibooks ({0} items).", ibookinfo.iTunesTracklist.Count));
                                TransferiBooks(ibookinfo);
                            }
                            else
                            {
                                ResultRecord iresult = new ResultRecord();

                                foreach (iTunesAnalyze.Entity.Track song in ibookinfo.iTunesTracklist)
                                {
                                    iresult.MediaIgnoreCount++;
                                    iresult.SetInformation(song.Name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                //统计完成后，记录到单例数据中
                                resulitSingeton.SetResultByType(MultipleTransType.iBooks, iresult);
                                OnSingleProgressMessageEvent("Transfer completed for ibooks.");
                                OnTotalProgressMessageEvent(string.Format("Transfer ibooks :{0}/{1}", ibookinfo.iTunesTracklist.Count(), ibookinfo.iTunesTracklist.Count()), "", null);
                                // With shares 0.588, 0.118 and 0 this reports 70.6, so a kind with
                                // a zero share leaves the bar where it was.
                                OnTotalProgressDetailEvent(100, (mediaratio + ringtoneratio+ibookratio)*100);
                                GoStepsBySteps(MultipleTransType.Applications);
                            }
                        }
                        else
                            GoStepsBySteps(MultipleTransType.Applications);
                    }
                    else
                        GoStepsBySteps(MultipleTransType.Applications);
                    break;
                // Last kind. Every path through this case ends the whole run with
                // OnTotalProgressCompleteEvent rather than moving on.
                case MultipleTransType.Applications:
                    if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                    {
                        TransInfo appInfo = needTransDatas[MultipleTransType.Applications];
                        if (appInfo.iTunesTracklist != null && appInfo.iTunesTracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.Applications;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for applications.");
                            OnTotalProgressMessageEvent("Ready to transfer applications.", null);
                            // Apps start after the three other shares. In the example this is
                            // 70.6, and the app range fills the remaining 29.4.
                            OnTotalProgressDetailEvent(0, (mediaratio + ringtoneratio + ibookratio)*100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer apps ({0} items).",  appInfo.iTunesTracklist.Count));
                                TransferApps( appInfo);
                            }
                            else
                            {
                                ResultRecord iresult = new ResultRecord();

                                foreach (iTunesAnalyze.Entity.Track song in appInfo.iTunesTracklist)
                                {
                                    iresult.MediaIgnoreCount++;
                                    // Application tracks are listed by AppName rather than Name,
                                    // though the count still goes to MediaIgnoreCount.
                                    iresult.SetInformation(song.AppName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }
                                //统计完成后，记录到单例数据中
                                resulitSingeton.SetResultByType(MultipleTransType.Applications, iresult);
                                OnSingleProgressMessageEvent("Transfer completed for applications.");
                                OnTotalProgressMessageEvent(string.Format("Transfer applications :{0}/{1}",appInfo.iTunesTracklist.Count(), appInfo.iTunesTracklist.Count()), "", null);
                                // The apps share is the last one, so its end is reported as a flat
                                // 100 instead of a sum of ratios.
                                OnTotalProgressDetailEvent(100, 100);
                                // CurrentStepType is Applications here because it was set at the
                                // start of this branch.
                                OnTotalProgressCompleteEvent("All completed.",CurrentStepType);
                            }
                        }
                        else
                            OnTotalProgressCompleteEvent("All completed.",CurrentStepType);
                    }
                    else
                        OnTotalProgressCompleteEvent("All completed.",CurrentStepType);
                    break;
            }
        }

        /// <summary>
        /// Each Transfer method builds a new exporter for one kind's track list, wires it to the
        /// handlers below and starts it. The four differ only in the field that keeps the exporter,
        /// which the completion and encode handlers read back according to CurrentStepType.
        /// </summary>
        private void TransferMedias(TransInfo transInfo)
        {
            // Stored in the inherited field so Media_OneTypeProgressCompleteEvent can later unwire
            // and clean up this exact instance.
            mediaprogress = new iTunesFileExporter(transInfo.iTunesTracklist,exportpath,supportClassify);
            // Handlers are attached before startProgress so that no event from the exporter,
            // including the completion event that drives the next kind, is raised before anything
            // listens.
            RegistMediaTransMethod(mediaprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans medias,{0} items",transInfo.iTunesTracklist.Count()));
           mediaprogress.startProgress();
        }

        /// <summary>
        /// Same as TransferMedias, keeping the exporter in ringtoneprogress.
        /// </summary>
        private void TransferRingTones(TransInfo transInfo)
        {
            ringtoneprogress =new iTunesFileExporter(transInfo.iTunesTracklist, exportpath, supportClassify);
            RegistMediaTransMethod(ringtoneprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans ibooks,{0} items", transInfo.iTunesTracklist.Count()));
            ringtoneprogress.startProgress();
        }

        /// <summary>
        /// Same as TransferMedias, keeping the exporter in ibookprogress.
        /// </summary>
        private void TransferiBooks(TransInfo transInfo)
        {
            ibookprogress = new iTunesFileExporter(transInfo.iTunesTracklist, exportpath, supportClassify);
            RegistMediaTransMethod(ibookprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans books,{0} items", transInfo.iTunesTracklist.Count()));
            ibookprogress.startProgress();
        }

        /// <summary>
        /// Same as TransferMedias, keeping the exporter in itunesappprogress; apps go through the
        /// same exporter type as the other kinds.
        /// </summary>
        private void TransferApps(TransInfo transInfo)
        {
            itunesappprogress = new iTunesFileExporter(transInfo.iTunesTracklist, exportpath, supportClassify);
            RegistMediaTransMethod(itunesappprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans app,{0} items", transInfo.iTunesTracklist.Count()));
            itunesappprogress.startProgress();
        }

        /// <summary>
        /// 在媒体类型转换器中，注册事件
        /// </summary>
        private void RegistMediaTransMethod(AbstractProgress mediarogress)
        {
            // Runs once per kind, so the result singleton is reinitialised before each exporter
            // starts.
            ResultSingleton.getInstence().ReInit();
            // A null argument is tolerated, and then nothing is wired.
            if (mediarogress != null)
            {
                // Thirteen events are wired here, and Media_OneTypeProgressCompleteEvent removes
                // exactly these thirteen. Adding one here therefore needs a matching removal in
                // each of its four branches.
                mediarogress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                mediarogress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                mediarogress.FileProgressDetailEvent += new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                mediarogress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                mediarogress.ProductLimitUpdateEvent += new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                mediarogress.ProductLimitShowEvent += new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                mediarogress.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                mediarogress.TrackCreateCompletedEvent += new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                mediarogress.TrackFileIsExistEvent += new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                mediarogress.EncodeProgressEvent += new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                mediarogress.EncodePopupEvent += new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                mediarogress.EncodeTotalProgressEvent += new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                mediarogress.AllEncodeFinishedEvent += new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
            }
        }


        /// <summary>
        /// Passes single-item messages through unchanged.
        /// </summary>
        private void Media_SingleProgressMessageEvent(string messID, params object[] parms)
        {
            OnSingleProgressMessageEvent(messID, parms);
        }
        private void Media_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            // Prefixes the exporter's message with the current kind, for example "transfer Medias
            // ".
            OnTotalProgressMessageEvent("transfer " + CurrentStepType.ToString() + " ", messID, parms);
        }
        /// <summary>
        /// Maps the exporter's own overall value, treated as a 0 to 100 percentage, into this
        /// kind's slice of the combined bar. The result is the value times the kind's share, plus
        /// the summed shares of the kinds before it times 100. The single-item value passes through
        /// untouched.
        /// </summary>
        private void Media_TotalProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                // ibooks come after medias and ringtones, so both of those shares form the offset.
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * ibookratio + (mediaratio + ringtoneratio) * 100);
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                // Medias come first, so there is no offset; with a share of 0.588, a value of 50
                // maps to 29.4.
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * mediaratio);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                // Example: a ringtone value of 50 with share 0.118 and media share 0.588 gives 5.9
                // + 58.8 = 64.7.
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * ringtoneratio + mediaratio*100);
            }
            else if (CurrentStepType == MultipleTransType.Applications)
            {
                // Apps come last, so all three other shares form the offset.
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * appratio + (mediaratio + ibookratio + ringtoneratio) * 100);
            }
        }
        /// <summary>
        /// Raised by an exporter when its kind has finished. Each branch unwires that exporter,
        /// clears its output on cancel or error, records the result, reports the end of the kind's
        /// share and then starts the next kind through GoStepsBySteps, so this handler is what
        /// drives the chain forward.
        /// </summary>
        private void Media_OneTypeProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            // Holds the exporter's list of output paths while they are deleted.
            List<string> tempList;
            if (CurrentStepType == MultipleTransType.Medias)
            {
                // A null exporter skips the unwiring and cleanup, but the branch still records the
                // result and moves on.
                if (mediaprogress != null)
                {
                    //去掉绑定的事件
                    mediaprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    mediaprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    mediaprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    mediaprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    mediaprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    mediaprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    mediaprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    mediaprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    mediaprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    mediaprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    mediaprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    mediaprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    mediaprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    //进行错误处理,当被取消时全部删除，当出现错误时，需要删除指定的文件
                    if (mediaprogress.ThreadBreak || (mediaprogress.OutputFileArr != null && mediaprogress.OutputFileArr.Count > 0))
                    {
                        // When the exporter was cancelled or reports entries in OutputFileArr,
                        // every path the converter produced is deleted, not just the ones that
                        // failed.
                        tempList = mediaprogress.mediaConv.OutputPathList;
                        foreach (string tempFile in tempList)
                        {
                            // Paths that were never written are skipped. A failing delete is
                            // swallowed, so one locked file stops neither the rest of the deletes
                            // nor the chain.
                            if (File.Exists(tempFile))
                            {
                                try
                                {
                                    File.Delete(tempFile);
                                }
                                catch { }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("completed to trans medias.");
                // Stores this kind's result in the singleton under the current kind.
                resulitSingeton.SetResultByType(CurrentStepType);
                // Single progress goes to 100 and overall progress to the end of the media share.
                OnTotalProgressDetailEvent(100, 100* mediaratio);
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Moves on even after a cancel; the next case then sees threadBreak and records
                // its items as ignored.
                GoStepsBySteps(MultipleTransType.Ringtones);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                // Same unwiring and cleanup as for medias, applied to the ringtone exporter.
                if (ringtoneprogress != null)
                {
                    //去掉绑定的事件
                    ringtoneprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    ringtoneprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    ringtoneprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    ringtoneprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    ringtoneprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    ringtoneprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    ringtoneprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    ringtoneprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    ringtoneprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    ringtoneprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    ringtoneprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    ringtoneprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    ringtoneprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    //进行错误处理,当被取消时全部删除，当出现错误时，需要删除指定的文件
                    if (ringtoneprogress.ThreadBreak || (ringtoneprogress.OutputFileArr != null && ringtoneprogress.OutputFileArr.Count > 0))
                    {
                        tempList = ringtoneprogress.mediaConv.OutputPathList;
                        foreach (string tempFile in tempList)
                        {
                            if (File.Exists(tempFile))
                            {
                                try
                                {
                                    File.Delete(tempFile);
                                }
                                catch { }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("completed to trans ringtones.");
                resulitSingeton.SetResultByType(CurrentStepType);
                // End of the ringtone share: medias plus ringtones.
                OnTotalProgressDetailEvent(100, 100 * (mediaratio + ringtoneratio));

                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Next kind in the fixed order.
                GoStepsBySteps(MultipleTransType.iBooks);
            }
            else if (CurrentStepType == MultipleTransType.iBooks)
            {
                // Same unwiring and cleanup as for medias, applied to the ibook exporter.
                if (ibookprogress != null)
                {
                    //去掉绑定的事件
                    ibookprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    ibookprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    ibookprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    ibookprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    ibookprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    ibookprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    ibookprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    ibookprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    ibookprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    ibookprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    ibookprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    ibookprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    ibookprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    //进行错误处理,当被取消时全部删除，当出现错误时，需要删除指定的文件
                    if (ibookprogress.ThreadBreak || (ibookprogress.OutputFileArr != null && ibookprogress.OutputFileArr.Count > 0))
                    {
                        tempList = ibookprogress.mediaConv.OutputPathList;
                        foreach (string tempFile in tempList)
                        {
                            if (File.Exists(tempFile))
                            {
                                try
                                {
                                    File.Delete(tempFile);
                                }
                                catch { }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("completed to trans books.");
                resulitSingeton.SetResultByType(CurrentStepType);
                // End of the ibook share: the sum of the first three shares.
                OnTotalProgressDetailEvent(100, 100 * (ibookratio+mediaratio+ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Applications are last, and their branch ends the run.
                GoStepsBySteps(MultipleTransType.Applications);
            }
            else if (CurrentStepType == MultipleTransType.Applications)
            {
                // Same unwiring and cleanup as for medias, applied to the app exporter.
                if (itunesappprogress != null)
                {
                    //去掉绑定的事件
                    itunesappprogress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    itunesappprogress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    itunesappprogress.FileProgressDetailEvent -= new AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    itunesappprogress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    itunesappprogress.ProductLimitUpdateEvent -= new AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    itunesappprogress.ProductLimitShowEvent -= new AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    itunesappprogress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    itunesappprogress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    itunesappprogress.TrackFileIsExistEvent -= new AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    itunesappprogress.EncodeProgressEvent -= new AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    itunesappprogress.EncodePopupEvent -= new AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    itunesappprogress.EncodeTotalProgressEvent -= new AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    itunesappprogress.AllEncodeFinishedEvent -= new AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    //进行错误处理,当被取消时全部删除，当出现错误时，需要删除指定的文件
                    if (itunesappprogress.ThreadBreak || (itunesappprogress.OutputFileArr != null && itunesappprogress.OutputFileArr.Count > 0))
                    {
                        tempList = itunesappprogress.mediaConv.OutputPathList;
                        foreach (string tempFile in tempList)
                        {
                            if (File.Exists(tempFile))
                            {
                                try
                                {
                                    File.Delete(tempFile);
                                }
                                catch { }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("completed to trans apps.");
                resulitSingeton.SetResultByType(CurrentStepType);
                OnSingleProgressMessageEvent("Transfer applications completed!", null);
                OnTotalProgressMessageEvent("Transfer applications completed!", null);
                OnTotalProgressDetailEvent(100, 100);
                // Applications close the whole run, so this raises the final completion instead of
                // calling GoStepsBySteps.
                OnTotalProgressCompleteEvent("All completed.",CurrentStepType);
            }
        }
        private void Media_ProductNeedUpdateRemindEvent()
        {
            // Forwarded only when hasPopedUpdateRemind is already true; the flag is not changed
            // here.
            if (hasPopedUpdateRemind)
                this.OnProductNeedUpdateRemindEvent();
        }
        private void Media_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            // Forwarded only while hasPopedLimitRemind is false. The flag is not changed here, so
            // whether the reminder repeats depends on whoever sets it.
            if (!hasPopedLimitRemind)
                this.OnProductLimitRemindEvent(srcIdentity, desIdentity, transType);
        }
        /// <summary>
        /// Error popups from the exporter are passed on unchanged.
        /// </summary>
        private void Media_ProgressErrorRemindEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }
        /// <summary>
        /// Passes on each track the exporter reports as created.
        /// </summary>
        private void Media_TrackCreateCompletedEvent(GarviVo.Parsers.iTunesDB.Track track)
        {
            OnTrackCreateCompletedEvent(track);
        }
        /// <summary>
        /// Passes on the exporter's file-exists result for a track id.
        /// </summary>
        private void Media_TrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            OnTrackFileIsExistEvent(IsExist, TrackId);
        }
        /// <summary>
        /// Reports the conversion of one file. The file name goes out as a single-item message, and
        /// the overall value is mapped into the current kind's slice with the same formula as
        /// Media_TotalProgressDetailEvent.
        /// </summary>
        private void Media_EncodeProgressEvent(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            OnSingleProgressMessageEvent("MSG_Current_BeingConvert", FileName);
            // There is no branch for Applications, so during an app step only the message is
            // raised and this event does not move the overall bar.
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * ibookratio + (mediaratio + ringtoneratio) * 100);
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * mediaratio);
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * ringtoneratio + mediaratio * 100);
            }
        }
        /// <summary>
        /// Encode errors use the same popup path as transfer errors.
        /// </summary>
        private void Media_EncodePopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }
        /// <summary>
        /// Prefixes encode summary messages with the current kind.
        /// </summary>
        private void Media_EncodeTotalProgressEvent(string MessID, params object[] parms)
        {
            OnTotalProgressMessageEvent("Transfer " + CurrentStepType.ToString() + " ", MessID, parms);
        }
        /// <summary>
        /// Runs when all conversions of a kind finish. It reports the kind's end position and then
        /// signals the exporter's detailCollectedEvent, releasing whatever waits on it inside that
        /// exporter.
        /// </summary>
        private void Media_AllEncodeFinishedEvent(string messID, params object[] parms)
        {
            //进行当前类型的统计
            OnTotalProgressMessageEvent("Transfer " + CurrentStepType.ToString() + " ", messID, parms);
            // Each branch reports the same end value that the completion handler reports for that
            // kind.
            if (CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(100, 100 * (ibookratio+mediaratio+ringtoneratio));
                // The null check covers the case where this kind's exporter was never created.
                if (ibookprogress != null)
                    ibookprogress.detailCollectedEvent.Set();
            }
            else if (CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(100, 100 * mediaratio);
                if (mediaprogress != null)
                    mediaprogress.detailCollectedEvent.Set();
            }
            else if (CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(100, 100 * (mediaratio + ringtoneratio));
                if (ringtoneprogress != null)
                    ringtoneprogress.detailCollectedEvent.Set();
            }
            else if (CurrentStepType == MultipleTransType.Applications)
            {
                OnTotalProgressDetailEvent(100, 100);
                if (itunesappprogress != null)
                    itunesappprogress.detailCollectedEvent.Set();
            }
        }
        /// <summary>
        /// Adds nothing to the base cleanup; handlers wired to an exporter are removed only by
        /// Media_OneTypeProgressCompleteEvent.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }

}
