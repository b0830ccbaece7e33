/*
 * Runs a multi-type export for one device. Media tracks, ringtones, books and apps listed in a
 * dictionary are handed to separate exporter objects one type at a time, always in that order, and
 * all of them write to one export path. DoProgress first sizes the job in PrepareEachTypesData,
 * which also weighs each type's share of the overall progress bar, and then GoStepsBySteps starts
 * the first non-empty type. Each exporter reports back through events, and the handlers rescale
 * its progress into that type's slice of the bar. An exporter's completion handler unsubscribes,
 * records the result and calls GoStepsBySteps for the next type, so the chain advances from
 * callbacks rather than from a loop, and CurrentStepType is the shared state that tells the common
 * media handlers which exporter and slice are active. If the break flag is set when a type is
 * reached, that type is marked cancelled without starting its exporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarviVo.Transfer.MediaTrans;
using ToolsHelper;
using ToolsHelper.SysLog;
using System.IO;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;
using IPhoneConnector;
using GarviVo.Applications;
using GarviVo.CPod;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// Drives up to four exporters in sequence and re-raises their events through the base class's
    /// On... methods, so listeners see one combined transfer instead of four separate ones.
    /// </summary>
    public class MultiToiTunes : AbstractMultipleProgress
    {
        /// <summary>
        /// Items to export, keyed by type. A type is skipped when its key is missing, its value is
        /// null, or its list (Applist for apps, Tracklist for the rest) is null or empty.
        /// </summary>
        private Dictionary<MultipleTransType, TransInfo> needTransDatas;
        /// <summary>
        /// Destination passed unchanged to every exporter this class creates.
        /// </summary>
        private string exportpath = "";
        /// <summary>
        /// Share of the overall progress bar, from 0 to 1, given to each type. PrepareEachTypesData
        /// sets the four so that they add up to 1 when any type has items; a type with nothing to
        /// export keeps a weight of 0, so it takes no room on the bar.
        /// </summary>
        private double appratio = 0;
        private double mediaratio = 0;
        private double ibookratio = 0;
        private double ringtoneratio = 0;

        /// <summary>
        /// Resolves the device from the source key at construction; if the lookup yields null, pod
        /// stays null and BeforeProgress refuses to start the run.
        /// </summary>
        public MultiToiTunes(string sidentify, string expath, Dictionary<MultipleTransType, TransInfo> TransDatas)
        {
            SourceIdentify = sidentify;
            this.pod = GarviVo.CPod.CIPodManager.getInstence().GetCIPodByKey(SourceIdentify);
            exportpath = expath;
            needTransDatas = TransDatas;
        }

        /// <summary>
        /// Gate before the transfer. It fails when no device was found, and when the device's media
        /// database is flagged damaged it also raises an error remind naming the device, so the
        /// user sees why nothing ran.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (this.pod != null)
            {
                if (pod.MediaDamage)
                {
                    // The device name is passed as the message argument, and the run stops before
                    // any exporter is created.
                    OnProgressErrorRemindEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                return true;
            }
            return false;
        }

        protected override void DoProgress()
        {
            // With nothing to export (a null dictionary or every list empty), the run ends at once
            // with a completion for MultipleTransType.Else, so listeners still get a final event.
            if (PrepareEachTypesData())
            {
                LogMessager.WriteInfo("data is ready.");
                // Always enters the chain at Medias; GoStepsBySteps skips forward past empty
                // types, so this works whichever types are present.
                GoStepsBySteps(MultipleTransType.Medias);
            }
            else
            {
                LogMessager.WriteInfo("data ready for trans is null.");
                OnTotalProgressCompleteEvent("transfer completed.", MultipleTransType.Else);
            }
        }

        /// <summary>
        /// Counts each type's items, adds them to totalItems, counts the non-empty types in
        /// totalSteps, and turns the counts into normalized progress weights. An app weighs ten
        /// times a track: with 5 apps, 100 tracks, 20 ringtones and no books, the raw weights are
        /// 5, 10, 2 and 0, summing to 17. Apps then get 5/17 ≈ 0.29, media 10/17 ≈ 0.59 and
        /// ringtones 2/17 ≈ 0.12. Returns false when there is nothing to move.
        /// </summary>
        private bool PrepareEachTypesData()
        {
            if (needTransDatas != null)
            {
                // Only totalSteps is zeroed here; totalItems is added to in the blocks below.
                this.totalSteps = 0;
                int appcout = 0, mediacout = 0, ibookcount = 0, ringtonecount = 0;
                // Builds one log line listing each non-empty type with its count.
                string str = "Multipel prepare:";
                // Each of the four blocks counts a type only when its entry exists, is non-null
                // and holds at least one item, so a listed type with an empty list adds neither a
                // step nor weight.
                if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                {
                    var transInfo = needTransDatas[MultipleTransType.Applications];
                    if (transInfo.Applist != null && transInfo.Applist.Count() > 0)
                    {
                        str += string.Format("apps({0}),", transInfo.Applist.Count());
                        totalSteps++;
                        totalItems += transInfo.Applist.Count();
                        appcout = transInfo.Applist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                {
                    var transInfo = needTransDatas[MultipleTransType.Medias];
                    if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                    {
                        str += string.Format("medias({0}),", transInfo.Tracklist.Count());
                        totalSteps++;
                        totalItems += transInfo.Tracklist.Count();
                        mediacout = transInfo.Tracklist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                {
                    var transInfo = needTransDatas[MultipleTransType.iBooks];
                    if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                    {
                        str += string.Format("ibooks({0}),", transInfo.Tracklist.Count());
                        totalSteps++;
                        totalItems += transInfo.Tracklist.Count();
                        ibookcount = transInfo.Tracklist.Count();
                    }
                }
                if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                {
                    var transInfo = needTransDatas[MultipleTransType.Ringtones];
                    if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                    {
                        str += string.Format("ringtones({0}),", transInfo.Tracklist.Count());
                        totalSteps++;
                        totalItems += transInfo.Tracklist.Count();
                        ringtonecount = transInfo.Tracklist.Count();
                    }
                }
                LogMessager.WriteInfo(str);
                // totalSteps is non-zero only when some type has items, and such a type always
                // adds a positive raw weight, so tempratio is positive here; the check still
                // guards the division.
                if (this.totalSteps != 0)
                {
                    appratio = appcout;
                    // Dividing by 10.0 keeps the weight fractional; integer division would drop
                    // small lists, for example 7 tracks would weigh 0 instead of 0.7.
                    mediaratio = mediacout / 10.0;
                    ibookratio = ibookcount / 10.0;
                    ringtoneratio = ringtonecount / 10.0;
                    double tempratio = appratio + mediaratio + ibookratio + ringtoneratio;
                    if (tempratio != 0)
                    {
                        // Normalizing makes the weights sum to 1. Progress code can then multiply
                        // an exporter's total value by a weight and add 100 times the weights of
                        // the types before it.
                        appratio = appratio / tempratio;
                        mediaratio = mediaratio / tempratio;
                        ibookratio = ibookratio / tempratio;
                        ringtoneratio = ringtoneratio / tempratio;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 逐个类型轮询
        /// </summary>
        private void GoStepsBySteps(MultipleTransType type)
        {
            // Runs the given type or skips to the next, in the fixed order Medias, Ringtones,
            // iBooks, Applications. When an exporter is started the method returns, and the chain
            // resumes from that exporter's completion handler. When a type is empty or the break
            // flag is set, it recurses straight to the next type, and Applications ends the whole
            // run with OnTotalProgressCompleteEvent.
            switch (type)
            {
                case MultipleTransType.Medias:
                    if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                    {
                        var transInfo = needTransDatas[MultipleTransType.Medias];
                        if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                        {
                            // CurrentStepType must be set before the exporter starts, because the
                            // shared media handlers pick the active exporter and progress slice
                            // from it; currentStep counts only the types actually reached.
                            CurrentStepType = MultipleTransType.Medias;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for medias.");
                            OnTotalProgressMessageEvent("Ready to transfer medias.");
                            // Overall progress starts at 0 because media is the first slice; every
                            // later type starts at the summed weights of the types before it.
                            OnTotalProgressDetailEvent(0.0, 0.0);
                            // threadBreak set here means the run was cancelled before this type
                            // began, so no exporter is created and every track is recorded as
                            // ignored.
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer media ({0} items).", transInfo.Tracklist.Count));
                                TransferMedias(transInfo);
                            }
                            else
                            {
                                // Each track is recorded as its title plus the extension of its
                                // file path, so a track titled Song with a path ending in a.mp3
                                // becomes Song.mp3, with MSG_TranResult_Cancelled as its reason.
                                var record = new ResultRecord();
                                foreach (var item in transInfo.Tracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    var suffix = Path.GetExtension(item.FilePath);
                                    string name = item.Title + suffix;
                                    record.SetInformation(name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                // Stores the cancelled record under Medias so the per-type results
                                // stay complete even though nothing was exported.
                                resulitSingeton.SetResultByType(MultipleTransType.Medias, record);
                                OnSingleProgressMessageEvent("Transfer completed for medias.");
                                OnTotalProgressMessageEvent(string.Format("Transfer medias :{0}/{1}", transInfo.Tracklist.Count(), transInfo.Tracklist.Count()), "", null);
                                // Jumps the overall bar to the end of the media slice (58.8 when
                                // mediaratio is 0.588) before moving on, so later slices start
                                // from the right base.
                                OnTotalProgressDetailEvent(100.0, mediaratio * 100);
                                // Recursing here, rather than waiting for a completion event,
                                // carries a cancelled run through the remaining types, each of
                                // which takes the same cancelled path.
                                GoStepsBySteps(MultipleTransType.Ringtones);
                            }
                        }
                        else
                        {
                            // Media absent or empty: go straight to ringtones without touching
                            // currentStep or CurrentStepType.
                            GoStepsBySteps(MultipleTransType.Ringtones);
                        }
                    }
                    else
                    {
                        GoStepsBySteps(MultipleTransType.Ringtones);
                    }
                    break;
                case MultipleTransType.Ringtones:
                    if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                    {
                        var transInfo = needTransDatas[MultipleTransType.Ringtones];
                        if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.Ringtones;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for ringtones.");
                            OnTotalProgressMessageEvent("Ready to transfer ringtones.");
                            // Ringtones start where media ended. With mediaratio 0.588 the bar
                            // shows 58.8; if media was skipped, its weight is 0 and the base is 0,
                            // so the base is right either way.
                            OnTotalProgressDetailEvent(0.0, mediaratio * 100);
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ringtones ({0} items).", transInfo.Tracklist.Count));
                                // Ringtones use the same exporter class as media, and its
                                // completion handler continues to books.
                                TransferRingTones(transInfo);
                            }
                            else
                            {
                                var record = new ResultRecord();
                                foreach (var item in transInfo.Tracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    var suffix = Path.GetExtension(item.FilePath);
                                    string name = item.Title + suffix;
                                    record.SetInformation(name, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Ringtones, record);
                                OnSingleProgressMessageEvent("Transfer completed for ringtones.");
                                OnTotalProgressMessageEvent(string.Format("Transfer ringtones :{0}/{1}", transInfo.Tracklist.Count(), transInfo.Tracklist.Count()), "", null);
                                // End of the ringtone slice: 100 times the sum of the media and
                                // ringtone weights.
                                OnTotalProgressDetailEvent(100.0, ((mediaratio + ringtoneratio) * 100));
                                GoStepsBySteps(MultipleTransType.iBooks);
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
                case MultipleTransType.iBooks:
                    if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                    {
                        var transInfo = needTransDatas[MultipleTransType.iBooks];
                        if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.iBooks;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for ibooks.");
                            OnTotalProgressMessageEvent("Ready to transfer ibooks.");
                            // Books start after the media and ringtone slices, whose weights are 0
                            // if those types were skipped.
                            OnTotalProgressDetailEvent(0.0, ((mediaratio + ringtoneratio) * 100));
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer ibooks ({0} items).", transInfo.Tracklist.Count));
                                TransferiBooks(transInfo);
                            }
                            else
                            {
                                var record = new ResultRecord();
                                foreach (var item in transInfo.Tracklist)
                                {
                                    record.MediaIgnoreCount++;
                                    // Books are recorded by title alone, with no extension
                                    // appended.
                                    record.SetInformation(item.Title, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.iBooks, record);
                                OnSingleProgressMessageEvent("Transfer completed for ibooks.");
                                OnTotalProgressMessageEvent(string.Format("Transfer ibooks :{0}/{1}", transInfo.Tracklist.Count(), transInfo.Tracklist.Count()), "", null);
                                OnTotalProgressDetailEvent(100.0, ((mediaratio + ringtoneratio + ibookratio) * 100));
                                GoStepsBySteps(MultipleTransType.Applications);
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
                case MultipleTransType.Applications:
                    if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                    {
                        var transInfo = needTransDatas[MultipleTransType.Applications];
                        if (transInfo.Applist != null && transInfo.Applist.Count() > 0)
                        {
                            CurrentStepType = MultipleTransType.Applications;
                            currentStep++;
                            OnSingleProgressMessageEvent("Prepare data for applications.");
                            OnTotalProgressMessageEvent("Ready to transfer applications.");
                            // Apps take the last slice, starting at 100 times the sum of the three
                            // media-type weights.
                            OnTotalProgressDetailEvent(0.0, ((mediaratio + ringtoneratio + ibookratio) * 100));
                            if (!threadBreak)
                            {
                                LogMessager.WriteInfo(string.Format("Multipel: Ready to transfer apps ({0} items).", transInfo.Applist.Count));
                                // App completion comes back through
                                // App_OneTypeProgressCompleteEvent, which ends the whole run
                                // because apps are last.
                                TransferApps(transInfo);
                            }
                            else
                            {
                                var record = new ResultRecord();
                                foreach (var item in transInfo.Applist)
                                {
                                    record.MediaIgnoreCount++;
                                    // Apps are recorded by AppName, and the counter incremented is
                                    // still MediaIgnoreCount.
                                    record.SetInformation(item.AppName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled", null);
                                }
                                resulitSingeton.SetResultByType(MultipleTransType.Applications, record);
                                OnSingleProgressMessageEvent("Transfer completed for applications.");
                                OnTotalProgressMessageEvent(string.Format("Transfer applications :{0}/{1}", transInfo.Applist.Count(), transInfo.Applist.Count()), "", null);
                                // Apps are the final slice, so the bar is set to a full 100 before
                                // the run completes.
                                OnTotalProgressDetailEvent(100.0, 100);
                                OnTotalProgressCompleteEvent("All completed.", CurrentStepType);
                            }
                        }
                        else
                        {
                            // Reaching this point means PrepareEachTypesData found some non-empty
                            // type other than apps, so CurrentStepType holds the last of those
                            // types, and the completion names it.
                            OnTotalProgressCompleteEvent("All completed.", CurrentStepType);
                        }
                    }
                    else
                    {
                        OnTotalProgressCompleteEvent("All completed.", CurrentStepType);
                    }
                    break;
                // No step runs for these types, and nothing here starts a next step or raises a
                // completion.
                case MultipleTransType.VoiceMemorys:
                case MultipleTransType.Photos:
                default:
                    break;
            }
        }

        #region Media

        private void TransferMedias(TransInfo transInfo)
        {
            // The exporter is kept in a field so the completion handler can unsubscribe from it
            // and remove its output files.
            this.mediaprogress = new iTunesLibExporter(SourceIdentify, transInfo.Tracklist, exportpath);
            // Handlers are subscribed before startProgress so that events raised as soon as the
            // exporter starts still reach this class.
            RegistMediaTransMethod(mediaprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans medias,{0} items", transInfo.Tracklist.Count()));
            mediaprogress.startProgress();
        }

        private void TransferRingTones(TransInfo transInfo)
        {
            // Ringtones reuse the media exporter class but have their own field, because the
            // completion handler picks the exporter to detach by CurrentStepType.
            ringtoneprogress = new iTunesLibExporter(SourceIdentify, transInfo.Tracklist, exportpath);
            RegistMediaTransMethod(ringtoneprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans ibooks,{0} items", transInfo.Tracklist.Count()));
            ringtoneprogress.startProgress();
        }

        private void TransferiBooks(TransInfo transInfo)
        {
            // Books use their own exporter type, yet they are registered through
            // RegistMediaTransMethod and share the media event handlers.
            ibookprogress = new ExportiBookToiTunes(SourceIdentify, transInfo.Tracklist, exportpath);
            RegistMediaTransMethod(ibookprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans books,{0} items", transInfo.Tracklist.Count()));
            ibookprogress.startProgress();
        }

        private void TransferApps(TransInfo transInfo)
        {
            // Apps use an exporter from the app namespace with its own event set, and they pass
            // along the archive type chosen in TransInfo.
            this.appprogress = new GarviVo.Transfer.AppOperate.ExportAppToiTunes(SourceIdentify, transInfo.Applist, exportpath, transInfo.AppArchiveType);
            RegistAppTransMethod(appprogress);
            LogMessager.WriteInfo(string.Format("Ready to trans app,{0} items", transInfo.Applist.Count()));
            appprogress.startProgress();
        }

        #region Regist Events

        /// <summary>
        /// Resets the shared result singleton and then subscribes the eight app handlers;
        /// App_OneTypeProgressCompleteEvent removes the same eight when apps finish.
        /// </summary>
        private void RegistAppTransMethod(GarviVo.Transfer.AppOperate.AbstractProgress appprogress)
        {
            if (appprogress != null)
            {
                ResultSingleton.getInstence().ReInit();
                appprogress.AppProgressMessageEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.AppProgressMessageHandle(App_SingleProgressMessageEvent);
                appprogress.AppTotalProgressMessageEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.AppTotalProgressMessageHandler(App_TotalProgressMessageEvent);
                appprogress.AppCompleteEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.AppCompleteHandle(App_SingleProgressCompleteEvent);
                appprogress.AppAllCompleteEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.AppAllCompleteHandle(App_OneTypeProgressCompleteEvent);
                appprogress.ProductLimitUpdateEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.ProductLimitUpdateHandler(App_ProductNeedUpdateRemindEvent);
                appprogress.ProductLimitShowEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.ProductLimitShowHandle(App_ProductLimitRemindEvent);
                appprogress.AppErrorMessageEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.AppErrorMessageHandle(App_ProgressErrorRemindEvent);
                appprogress.AppCofirmMessageEvent += new GarviVo.Transfer.AppOperate.AbstractProgress.AppCofirmMessageHandle(App_AppCofirmMessageEvent);
            }
        }

        private void App_SingleProgressMessageEvent(int percentComplete, string status, double totalPercent)
        {
            OnSingleProgressMessageEvent(status);
            // Maps the app exporter's overall percent into the app slice on top of the finished
            // slices. With weights of media 0.59, ringtones 0.12 and apps 0.29, an app percent of
            // 50 gives 50 × 0.29 + 71 = 85.5.
            OnTotalProgressDetailEvent(percentComplete, (totalPercent * appratio) + ((mediaratio + ibookratio + ringtoneratio) * 100));
        }

        private void App_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            // Puts a fixed heading in front of the app exporter's message ID and arguments for the
            // total-progress text.
            OnTotalProgressMessageEvent("Transfer Applications: ", messID, parms);
        }

        private void App_AppCofirmMessageEvent(string MessID, params object[] parms)
        {
            // Answers every confirmation request from the app exporter by resuming it with
            // ResetThreadEvent(true); the message is not passed on to listeners.
            if (appprogress != null)
            {
                appprogress.ResetThreadEvent(true);
            }
        }

        private void App_SingleProgressCompleteEvent(string MessID, ApplicationMode AppMode, string AppKey, bool IsLastDate, params object[] parms)
        {
            // Passes each finished app through with its mode, key and last-item flag.
            OnSingleAppProgressCompleteEvent(MessID, AppMode, AppKey, IsLastDate, parms);
        }

        /// <summary>
        /// Fires once the app exporter has finished every app. Because apps are the last type, this
        /// handler closes the whole run instead of calling GoStepsBySteps.
        /// </summary>
        private void App_OneTypeProgressCompleteEvent(string MessID, params object[] parms)
        {
            if (appprogress != null)
            {
                // Removing with new delegate instances works because delegates compare equal when
                // they wrap the same method on the same target. All eight handlers are dropped, so
                // the exporter no longer calls into this object.
                appprogress.AppProgressMessageEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.AppProgressMessageHandle(App_SingleProgressMessageEvent);
                appprogress.AppTotalProgressMessageEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.AppTotalProgressMessageHandler( App_TotalProgressMessageEvent);
                appprogress.AppCompleteEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.AppCompleteHandle(App_SingleProgressCompleteEvent);
                appprogress.ProductLimitUpdateEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.ProductLimitUpdateHandler(App_ProductNeedUpdateRemindEvent);
                appprogress.ProductLimitShowEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.ProductLimitShowHandle(App_ProductLimitRemindEvent);
                appprogress.AppErrorMessageEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.AppErrorMessageHandle( App_ProgressErrorRemindEvent);
                appprogress.AppAllCompleteEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.AppAllCompleteHandle(App_OneTypeProgressCompleteEvent);
                appprogress.AppCofirmMessageEvent -= new GarviVo.Transfer.AppOperate.AbstractProgress.AppCofirmMessageHandle(App_AppCofirmMessageEvent);
            }
            LogMessager.WriteInfo("completed to trans apps.");
            // Stores the result gathered during the app step under CurrentStepType, which is
            // Applications at this point.
            resulitSingeton.SetResultByType(CurrentStepType);
            OnSingleProgressMessageEvent("Transfer applications completed!");
            OnTotalProgressMessageEvent("Transfer applications completed!");
            OnTotalProgressDetailEvent(100.0, 100);
            OnTotalProgressCompleteEvent("All completed.", this.CurrentStepType);
        }

        private void App_ProductNeedUpdateRemindEvent()
        {
        }

        private void App_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            // The source and destination identities and the transfer type are not passed on to the
            // raised event.
            if (!hasPopedLimitRemind)
            {
                OnProductNeedUpdateRemindEvent();
            }
        }

        private void App_ProgressErrorRemindEvent(string MessID, params object[] parms)
        {
        }

        /// <summary>
        /// Shared registration for the media, ringtone and book exporters. All three feed the same
        /// thirteen handlers, which tell them apart only through CurrentStepType, so only one of
        /// them may run at a time. The result singleton is reset even when the exporter passed in
        /// is null.
        /// </summary>
        private void RegistMediaTransMethod(GarviVo.Transfer.MediaTrans.AbstractProgress mediarogress)
        {
            ResultSingleton.getInstence().ReInit();
            if (mediarogress != null)
            {
                mediarogress.FileProgressMessageEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                mediarogress.FileTotalProgressMessageEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                mediarogress.FileProgressDetailEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                mediarogress.FileProgressCompleteEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                mediarogress.ProductLimitUpdateEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                mediarogress.ProductLimitShowEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                mediarogress.ProgressPopupEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.ProgressPopupHandler( Media_ProgressErrorRemindEvent);
                mediarogress.TrackCreateCompletedEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                mediarogress.TrackFileIsExistEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                mediarogress.EncodeProgressEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                mediarogress.EncodePopupEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                mediarogress.EncodeTotalProgressEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                mediarogress.AllEncodeFinishedEvent += new GarviVo.Transfer.MediaTrans.AbstractProgress.AllEncodeFinishedHandler( Media_AllEncodeFinishedEvent);
            }
        }

        private void Media_SingleProgressMessageEvent(string messID, params object[] parms)
        {
            OnSingleProgressMessageEvent(messID, parms);
        }

        private void Media_TotalProgressMessageEvent(string messID, params object[] parms)
        {
            // The heading uses the enum name of the active step, for example "transfer Ringtones "
            // during the ringtone step.
            OnTotalProgressMessageEvent("transfer " + this.CurrentStepType.ToString() + " ", messID, parms);
        }

        /// <summary>
        /// Rescales the exporter's total progress into the active type's slice. Media maps onto 0
        /// to 100 × mediaratio. Ringtones add 100 × mediaratio as a base, so a total of 50 with
        /// weights 0.59 and 0.12 gives 50 × 0.12 + 59 = 65. Books add both earlier slices as their
        /// base, and any other step type is ignored.
        /// </summary>
        private void Media_TotalProgressDetailEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * ibookratio + ((mediaratio + ringtoneratio) * 100));
            }
            else if (this.CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * mediaratio);
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * ringtoneratio+ (100 * mediaratio));
            }
        }

        /// <summary>
        /// Runs when the active media-type exporter finishes. It picks that exporter by
        /// CurrentStepType, detaches all thirteen handlers, removes converted output files when the
        /// run broke off or produced outputs, stores the result, moves the bar to the slice end and
        /// starts the next type. If CurrentStepType is none of the three, nothing happens.
        /// </summary>
        private void Media_OneTypeProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            if (this.CurrentStepType == MultipleTransType.Medias)
            {
                if (mediaprogress != null)
                {
                    mediaprogress.FileProgressMessageEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    mediaprogress.FileTotalProgressMessageEvent -= new Transfer.MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    mediaprogress.FileProgressDetailEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    mediaprogress.FileProgressCompleteEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressCompleteHandle( Media_OneTypeProgressCompleteEvent);
                    mediaprogress.ProductLimitUpdateEvent -= new Transfer.MediaTrans.AbstractProgress.ProductLimitUpdateHandler( Media_ProductNeedUpdateRemindEvent);
                    mediaprogress.ProductLimitShowEvent -= new Transfer.MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    mediaprogress.ProgressPopupEvent -= new Transfer.MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    mediaprogress.TrackCreateCompletedEvent -= new Transfer.MediaTrans.AbstractProgress.TrackCreateCompletedHandler( Media_TrackCreateCompletedEvent);
                    mediaprogress.TrackFileIsExistEvent -= new Transfer.MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    mediaprogress.EncodeProgressEvent -= new Transfer.MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    mediaprogress.EncodePopupEvent -= new Transfer.MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    mediaprogress.EncodeTotalProgressEvent -= new Transfer.MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    mediaprogress.AllEncodeFinishedEvent -= new Transfer.MediaTrans.AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    // Cleanup runs when the exporter stopped on a break or listed output files.
                    // Every path in the converter's OutputPathList that still exists is deleted,
                    // and a failing delete is ignored so one locked file cannot halt the chain.
                    if (mediaprogress.ThreadBreak || (mediaprogress.OutputFileArr != null && mediaprogress.OutputFileArr.Count > 0))
                    {
                        var filelist = mediaprogress.mediaConv.OutputPathList;
                        foreach (var file in filelist)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch { }
                            }
                        }
                    }
                }
                // The result is stored and the one-type completion is raised before
                // GoStepsBySteps, so listeners see media finish before ringtones start.
                LogMessager.WriteInfo("completed to trans medias.");
                resulitSingeton.SetResultByType(CurrentStepType);
                OnTotalProgressDetailEvent(100.0, 100 * mediaratio);
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Continues the chain; ringtones, books and apps follow, and each is skipped if it
                // is empty.
                GoStepsBySteps(MultipleTransType.Ringtones);
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                if (ringtoneprogress != null)
                {
                    ringtoneprogress.FileProgressMessageEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressMessageHandler( Media_SingleProgressMessageEvent);
                    ringtoneprogress.FileTotalProgressMessageEvent -= new Transfer.MediaTrans.AbstractProgress.FileTotalProgressMessageHandler( Media_TotalProgressMessageEvent);
                    ringtoneprogress.FileProgressDetailEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    ringtoneprogress.FileProgressCompleteEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressCompleteHandle( Media_OneTypeProgressCompleteEvent);
                    ringtoneprogress.ProductLimitUpdateEvent -= new Transfer.MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    ringtoneprogress.ProductLimitShowEvent -= new Transfer.MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    ringtoneprogress.ProgressPopupEvent -= new Transfer.MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    ringtoneprogress.TrackCreateCompletedEvent -= new Transfer.MediaTrans.AbstractProgress.TrackCreateCompletedHandler( Media_TrackCreateCompletedEvent);
                    ringtoneprogress.TrackFileIsExistEvent -= new Transfer.MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    ringtoneprogress.EncodeProgressEvent -= new Transfer.MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    ringtoneprogress.EncodePopupEvent -= new Transfer.MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    ringtoneprogress.EncodeTotalProgressEvent -= new Transfer.MediaTrans.AbstractProgress.EncodeTotalProgressHandler( Media_EncodeTotalProgressEvent);
                    ringtoneprogress.AllEncodeFinishedEvent -= new Transfer.MediaTrans.AbstractProgress.AllEncodeFinishedHandler( Media_AllEncodeFinishedEvent);
                    if (ringtoneprogress.ThreadBreak || (ringtoneprogress.OutputFileArr != null && ringtoneprogress.OutputFileArr.Count > 0))
                    {
                        var filelist = ringtoneprogress.mediaConv.OutputPathList;
                        foreach (var file in filelist)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch { }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("completed to trans ringtones.");
                resulitSingeton.SetResultByType(CurrentStepType);
                // End of the ringtone slice: 100 × (mediaratio + ringtoneratio).
                OnTotalProgressDetailEvent(100.0, 100 * (mediaratio + ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                GoStepsBySteps(MultipleTransType.iBooks);
            }
            else if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                if (ibookprogress != null)
                {
                    ibookprogress.FileProgressMessageEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressMessageHandler(Media_SingleProgressMessageEvent);
                    ibookprogress.FileTotalProgressMessageEvent -= new Transfer.MediaTrans.AbstractProgress.FileTotalProgressMessageHandler(Media_TotalProgressMessageEvent);
                    ibookprogress.FileProgressDetailEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressDetailHandler(Media_TotalProgressDetailEvent);
                    ibookprogress.FileProgressCompleteEvent -= new Transfer.MediaTrans.AbstractProgress.FileProgressCompleteHandle(Media_OneTypeProgressCompleteEvent);
                    ibookprogress.ProductLimitUpdateEvent -= new Transfer.MediaTrans.AbstractProgress.ProductLimitUpdateHandler(Media_ProductNeedUpdateRemindEvent);
                    ibookprogress.ProductLimitShowEvent -= new Transfer.MediaTrans.AbstractProgress.ProductLimitShowHandle(Media_ProductLimitRemindEvent);
                    ibookprogress.ProgressPopupEvent -= new Transfer.MediaTrans.AbstractProgress.ProgressPopupHandler(Media_ProgressErrorRemindEvent);
                    ibookprogress.TrackCreateCompletedEvent -= new Transfer.MediaTrans.AbstractProgress.TrackCreateCompletedHandler(Media_TrackCreateCompletedEvent);
                    ibookprogress.TrackFileIsExistEvent -= new Transfer.MediaTrans.AbstractProgress.TrackFileIsExistHandler(Media_TrackFileIsExistEvent);
                    ibookprogress.EncodeProgressEvent -= new Transfer.MediaTrans.AbstractProgress.EncodeProgressHandler(Media_EncodeProgressEvent);
                    ibookprogress.EncodePopupEvent -= new Transfer.MediaTrans.AbstractProgress.EncodePopupHandler(Media_EncodePopupEvent);
                    ibookprogress.EncodeTotalProgressEvent -= new Transfer.MediaTrans.AbstractProgress.EncodeTotalProgressHandler(Media_EncodeTotalProgressEvent);
                    ibookprogress.AllEncodeFinishedEvent -= new Transfer.MediaTrans.AbstractProgress.AllEncodeFinishedHandler(Media_AllEncodeFinishedEvent);
                    if (ibookprogress.ThreadBreak || (ibookprogress.OutputFileArr != null && ibookprogress.OutputFileArr.Count > 0))
                    {
                        var filelist = ibookprogress.mediaConv.OutputPathList;
                        foreach (var file in filelist)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch { }
                            }
                        }
                    }
                }
                LogMessager.WriteInfo("completed to trans books.");
                resulitSingeton.SetResultByType(CurrentStepType);
                // End of the book slice: the three media-type weights together, leaving only the
                // app share of the bar.
                OnTotalProgressDetailEvent(100.0, 100 * (ibookratio + mediaratio + ringtoneratio));
                OnOneTypeProgressCompleteEvent(messID, CurrentStepType);
                // Books hand over to apps, the final type, which ends the run.
                GoStepsBySteps(MultipleTransType.Applications);
            }
        }

        private void Media_ProductNeedUpdateRemindEvent()
        {
            if (hasPopedUpdateRemind)
            {
                OnProductNeedUpdateRemindEvent();
            }
        }

        private void Media_ProductLimitRemindEvent(string srcIdentity, string desIdentity, TransTypeEnum transType)
        {
            if (!hasPopedLimitRemind)
            {
                OnProductLimitRemindEvent(srcIdentity, desIdentity, transType);
            }
        }

        private void Media_ProgressErrorRemindEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            // Error and warning popups from the exporter are passed on unchanged, with their
            // severity.
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }

        private void Media_TrackCreateCompletedEvent(Track track)
        {
            // Passes each created track object straight on to listeners.
            OnTrackCreateCompletedEvent(track);
        }

        private void Media_TrackFileIsExistEvent(bool IsExist, int TrackId)
        {
            // Passes on the existence flag with the track's ID, unchanged.
            OnTrackFileIsExistEvent(IsExist, TrackId);
        }

        private void Media_EncodeProgressEvent(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime,
            long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            // During conversion the single-line text names the file being converted, and the
            // overall bar uses the same slice mapping as Media_TotalProgressDetailEvent, so
            // conversion progress lands in the active type's slice.
            OnSingleProgressMessageEvent("MSG_Current_BeingConvert", FileName);
            if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * ibookratio + ((mediaratio+ringtoneratio) * 100));
            }
            else if (this.CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * mediaratio);
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * ringtoneratio + (mediaratio * 100));
            }
        }

        private void Media_EncodePopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            OnProgressErrorRemindEvent(messID, errLevel, parms);
        }

        private void Media_EncodeTotalProgressEvent(string MessID, params object[] parms)
        {
            // Gives conversion totals the same kind of heading as transfer totals, built from the
            // active step's enum name.
            OnTotalProgressMessageEvent("Transfer " + this.CurrentStepType.ToString() + " ", MessID, parms);
        }

        /// <summary>
        /// When the exporter reports that all conversions are done, the bar moves to the end of the
        /// active slice and that exporter's detailCollectedEvent is set.
        /// </summary>
        private void Media_AllEncodeFinishedEvent(string messID, params object[] parms)
        {
            OnTotalProgressMessageEvent("Transfer " + this.CurrentStepType.ToString() + " ", messID, parms);
            if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                OnTotalProgressDetailEvent(100.0, (100 * (ibookratio + mediaratio + ringtoneratio)));
                if (ibookprogress != null)
                {
                    // Only the exporter that matches CurrentStepType is signalled, and a null
                    // field is skipped.
                    ibookprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Medias)
            {
                OnTotalProgressDetailEvent(100.0, (100 * mediaratio));
                if (mediaprogress != null)
                {
                    mediaprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                OnTotalProgressDetailEvent(100.0, (100 * (mediaratio + ringtoneratio)));
                if (ringtoneprogress != null)
                {
                    ringtoneprogress.detailCollectedEvent.Set();
                }
            }
        }

        #endregion

        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
