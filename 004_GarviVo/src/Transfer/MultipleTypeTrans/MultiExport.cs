/*
 * Exports several kinds of content from one connected device to a folder, running one transfer per
 * kind in the fixed order medias, ringtones, books, apps. The constructor looks up the device by
 * its key, BeforeProgress refuses a missing device or a damaged database, and DoProgress works out
 * each kind's share of the overall progress bar before starting the chain. GoStepsBySteps starts
 * the exporter for the next non-empty kind and returns. That exporter's completion handler
 * detaches, records results and calls GoStepsBySteps for the following kind, so each step begins
 * only after the previous one has finished. Handlers rescale each exporter's own percentage into
 * its kind's band of the overall bar, and after a cancel every remaining item is recorded as
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Parsers.iTunesDB;
using GarviVo.CPod;
using GarviVo.Transfer.MediaTrans;
using GarviVo.Applications;
using GarviVo.Transfer.AppOperate;
using GarviVo.CommonEnum;
using System.IO;

namespace GarviVo.Transfer.MultipleTypeTrans
{
    /// <summary>
    /// Relies on base-class state that is shared across steps: threadBreak decides whether a step
    /// runs or is recorded as cancelled, CurrentStepType routes the shared media handlers, and
    /// resulitSingeton collects one result per kind.
    /// </summary>
    public class MultiExport : AbstractMultipleProgress
    {
        /// <summary>
        /// Per-kind input keyed by transfer type. A kind may be absent, map to null or hold an
        /// empty list, and all three cases are skipped in the same way. Apps read Applist and
        /// AppArchiveType; the other kinds read Tracklist.
        /// </summary>
        private Dictionary<MultipleTransType, TransInfo> needTransDatas;
        /// <summary>
        /// Weights set by PrepareEachTypesData: each kind's share of the overall bar, normalised so
        /// that the four sum to 1 when anything is to be transferred. Multiplied by 100 they give
        /// the width of each kind's band in percent.
        /// </summary>
        private Double appratio;
        private Double mediaratio;
        private Double ibookratio;
        private Double ringtoneratio;
        private string exportpath = "";  /// output path

        /// <summary>
        /// Only stores the inputs. The device lookup may return null, and BeforeProgress then turns
        /// that into a refusal to run.
        /// </summary>
        public MultiExport(string sidentify, string expath, Dictionary<MultipleTransType, TransInfo> TransDatas)
        {
            SourceIdentify = sidentify;
            pod = CIPodManager.getInstence().GetCIPodByKey(SourceIdentify);
            exportpath = expath;
            needTransDatas = TransDatas;
        }

        protected override Boolean BeforeProgress()
        {
            // Returns true only for a known device whose database is not damaged. A damaged
            // database raises an error that names the device, while an unknown key fails without
            // any message.
            if (pod != null)
            {
                if (pod.MediaDamage)
                {
                    OnProgressErrorRemindEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, new Object[] { pod.DeviceInfo.DeviceName });
                    return false;
                }

                return true;
            }

            return false;
        } 

        protected override void DoProgress()
        {
            // With nothing to transfer, the run completes at once with type Else, so no step is
            // started and no result is recorded.
            if(this.PrepareEachTypesData() == true)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("data is ready.");
                // Medias is always the entry point; GoStepsBySteps skips forward over any kind
                // that has no items.
                GoStepsBySteps(MultipleTransType.Medias);
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("data ready for trans is null.");
                this.OnTotalProgressCompleteEvent("transfer completed.", MultipleTransType.Else);
            }
        }
         
        ///calculate show progress ratio
        private Boolean PrepareEachTypesData()
        {
            // Counts the items of each kind. Every non-empty kind adds one to totalSteps and its
            // item count to totalItems, and the counts are logged as one summary line. Returns
            // false for a null dictionary or when every kind is empty.
            if (needTransDatas != null)
            {
                this.totalSteps = 0;
                Int32 appcount = 0;
                Int32 mediacount = 0;  
                Int32 ibookcount = 0;
                Int32 ringtonecount = 0;
                String info = "Multipel prepare:";

                if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                {
                    TransInfo tinfo = needTransDatas[MultipleTransType.Applications];

                    if (tinfo.Applist != null && tinfo.Applist.Count() > 0)
                    {
                        info += String.Format("apps({0}),", tinfo.Applist.Count());
                        this.totalSteps++;
                        this.totalItems += tinfo.Applist.Count();
                        appcount = tinfo.Applist.Count();
                    }
                }

                if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                {
                    TransInfo tinfo = needTransDatas[MultipleTransType.Medias];

                    if (tinfo.Tracklist != null && tinfo.Tracklist.Count() > 0)
                    {
                        info += String.Format("medias({0}),", tinfo.Tracklist.Count());
                        this.totalSteps++;
                        this.totalItems += tinfo.Tracklist.Count();
                        mediacount = tinfo.Tracklist.Count();
                    }
                }
                
                if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                {
                    
                    TransInfo tinfo = needTransDatas[MultipleTransType.iBooks];

                    if (tinfo.Tracklist != null && tinfo.Tracklist.Count() > 0)
                    {
                        info += String.Format("ibooks({0}),", tinfo.Tracklist.Count());
                        this.totalSteps++;
                        this.totalItems += tinfo.Tracklist.Count();
                        ibookcount = tinfo.Tracklist.Count();
                    }
                }

                if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                {
                    TransInfo tinfo = needTransDatas[MultipleTransType.Ringtones];

                    if (tinfo.Tracklist != null && tinfo.Tracklist.Count() > 0)
                    {
                        info += String.Format("ringtones({0}),", tinfo.Tracklist.Count());
                        this.totalSteps++;
                        this.totalItems += tinfo.Tracklist.Count();
                        ringtonecount = tinfo.Tracklist.Count();
                    }
                }

                ToolsHelper.SysLog.LogMessager.WriteInfo(info);

                if (this.totalSteps != 0)
                {
                    // An app weighs ten times as much as a media item, book or ringtone. Example:
                    // 5 apps, 30 medias, no books and 20 ringtones give raw weights 5, 3, 0 and 2
                    // with sum 10, so apps get 0.5, medias 0.3 and ringtones 0.2. The bar then
                    // runs medias 0–30, ringtones 30–50, books nothing, apps 50–100.
                    this.appratio = appcount;
                    this.mediaratio = mediacount / 10.0;
                    this.ibookratio = ibookcount / 10.0;
                    this.ringtoneratio = ringtonecount / 10.0;
                    Double sum = this.appratio + this.mediaratio + this.ibookratio + this.ringtoneratio;
                    // The sum is positive whenever some kind was counted, because each counted
                    // kind contributes at least 0.1. This test only guards the division.
                    if (sum != 0)
                    {
                        this.appratio/= sum;
                        this.mediaratio /= sum;
                        this.ibookratio /= sum;
                        this.ringtoneratio /= sum;
                        return true;
                    }
                } 
            }

            return false;
        }
         
        /// multipel transfer operate steps
        private void GoStepsBySteps(MultipleTransType type)
        {
            // Each case either starts its kind and returns, leaving the completion handler to call
            // this method again for the next kind, or calls the next case directly when the kind
            // is empty or the run is cancelled. Recursion is therefore at most four calls deep.
            // The order medias, ringtones, books, apps is fixed and must match the band offsets
            // that the progress handlers add.
            switch (type)
            {
                case MultipleTransType.Medias:
                    ///medias
                    if (needTransDatas.ContainsKey(MultipleTransType.Medias) && needTransDatas[MultipleTransType.Medias] != null)
                    {
                        TransInfo transInfo = needTransDatas[MultipleTransType.Medias];

                        if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                        {
                            // CurrentStepType must be set before the exporter starts, because the
                            // shared media handlers read it to choose which exporter to detach and
                            // which band to report in.
                            this.CurrentStepType = MultipleTransType.Medias;
                            this.currentStep++;
                            base.OnSingleProgressMessageEvent("Prepare data for medias.", null);
                            base.OnTotalProgressMessageEvent("Ready to transfer medias.", null);
                            // The medias band starts at 0% of the overall bar.
                            base.OnTotalProgressDetailEvent(0,0);

                            // threadBreak comes from the base class. Once it is set, this kind and
                            // every later non-empty kind is not started but reported as cancelled.
                            if (threadBreak == false)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Multipel: Ready to transfer media ({0} items).", transInfo.Tracklist.Count));
                                this.TransferMedias(transInfo);
                            }
                            else
                            {
                                var trackarr = transInfo.Tracklist;
                                ResultRecord record = new ResultRecord();

                                // Every track is counted as ignored and listed by title plus the
                                // extension of its file; for example, a track titled Song with
                                // path x.mp3 is listed as Song.mp3.
                                foreach (var track in trackarr)
                                {
                                    record.MediaIgnoreCount += 1;
                                    String ext = System.IO.Path.GetExtension(track.FilePath);
                                    String information = track.Title + ext;
                                    record.SetInformation(information, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }

                                resulitSingeton.SetResultByType(MultipleTransType.Medias, record);

                                base.OnSingleProgressMessageEvent("Transfer completed for medias.", null);
                                base.OnTotalProgressMessageEvent("Transfer medias :" + transInfo.Tracklist.Count() + "/" + transInfo.Tracklist.Count(), "", null);

                                // Reports the end of the medias band, mediaratio*100, before
                                // moving on to ringtones.
                                base.OnTotalProgressDetailEvent(100,mediaratio*100);
                                GoStepsBySteps(MultipleTransType.Ringtones);
                            }
                        }
                        else
                        {
                            GoStepsBySteps(MultipleTransType.Ringtones);
                        }
                    }
                    else
                    {
                        GoStepsBySteps(MultipleTransType.Ringtones);
                    } 

                    break;
                   
	            case MultipleTransType.Ringtones:
                     ///ringtones
                    if (needTransDatas.ContainsKey(MultipleTransType.Ringtones) && needTransDatas[MultipleTransType.Ringtones] != null)
                    {
                        TransInfo transInfo = needTransDatas[MultipleTransType.Ringtones];

                        if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                        {
                            this.CurrentStepType = MultipleTransType.Ringtones;
                            this.currentStep++;
                            base.OnSingleProgressMessageEvent("Prepare data for ringtones.", null);
                            base.OnTotalProgressMessageEvent("Ready to transfer ringtones.", null);
                            // The ringtones band starts where the medias band ended, at
                            // mediaratio*100.
                            base.OnTotalProgressDetailEvent(0,mediaratio*100);

                            if (threadBreak == false)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Multipel: Ready to transfer ringtones ({0} items).", transInfo.Tracklist.Count));
                                // Returns once the exporter is started; the chain continues from
                                // Media_OneTypeProgressCompleteEvent.
                                this.TransferRingTones(transInfo);
                            }
                            else
                            {
                                var trackarr = transInfo.Tracklist;
                                ResultRecord record = new ResultRecord();

                                foreach (var track in trackarr)
                                {
                                    record.MediaIgnoreCount += 1;
                                    String ext = System.IO.Path.GetExtension(track.FilePath);
                                    String information = track.Title + ext;
                                    record.SetInformation(information, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }

                                resulitSingeton.SetResultByType(MultipleTransType.Ringtones, record);

                                base.OnSingleProgressMessageEvent("Transfer completed for ringtones.", null);
                                base.OnTotalProgressMessageEvent("Transfer ringtones :" + transInfo.Tracklist.Count() + "/" + transInfo.Tracklist.Count(), "", null);

                                // End of the ringtones band is (medias + ringtones) * 100, for
                                // example (0.3 + 0.2) * 100 = 50 with the example weights.
                                base.OnTotalProgressDetailEvent(100, (mediaratio + ringtoneratio) * 100);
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
                    ///ibooks
                    if (needTransDatas.ContainsKey(MultipleTransType.iBooks) && needTransDatas[MultipleTransType.iBooks] != null)
                    {
                        TransInfo transInfo = needTransDatas[MultipleTransType.iBooks];

                        if (transInfo.Tracklist != null && transInfo.Tracklist.Count() > 0)
                        {
                            this.CurrentStepType = MultipleTransType.iBooks;
                            this.currentStep++;
                            base.OnSingleProgressMessageEvent("Prepare data for ibooks.", null);
                            base.OnTotalProgressMessageEvent("Ready to transfer ibooks.", null);
                            // The books band starts after medias and ringtones.
                            base.OnTotalProgressDetailEvent(0, (this.ringtoneratio + this.mediaratio) * 100);

                            if (threadBreak == false)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Multipel: Ready to transfer ibooks ({0} items).", transInfo.Tracklist.Count));
                                this.TransferiBooks(transInfo);
                            }
                            else
                            {
                                var trackarr = transInfo.Tracklist;
                                ResultRecord record = new ResultRecord();

                                foreach (var track in trackarr)
                                {
                                    record.MediaIgnoreCount += 1;
                                    // Books are listed by title alone, without a file extension.
                                    record.SetInformation(track.Title, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }

                                resulitSingeton.SetResultByType(MultipleTransType.iBooks, record);

                                base.OnSingleProgressMessageEvent("Transfer completed for ibooks.", null);
                                base.OnTotalProgressMessageEvent("Transfer ibooks :" + transInfo.Tracklist.Count() + "/" + transInfo.Tracklist.Count(), "", null);

                                // End of the books band, the sum of the three media-kind weights
                                // times 100.
                                base.OnTotalProgressDetailEvent(100,(mediaratio + ringtoneratio+ibookratio)*100);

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
                    ///applications
                    if (needTransDatas.ContainsKey(MultipleTransType.Applications) && needTransDatas[MultipleTransType.Applications] != null)
                    {
                        // Apps are the last step, so every path out of this case ends the whole
                        // run with OnTotalProgressCompleteEvent. When apps are skipped, the
                        // completion reports whichever kind ran last as CurrentStepType.
                        TransInfo transInfo = needTransDatas[MultipleTransType.Applications];

                        if (transInfo.Applist != null && transInfo.Applist.Count() > 0)
                        {
                            this.CurrentStepType = MultipleTransType.Applications;
                            this.currentStep++;
                            base.OnSingleProgressMessageEvent("Prepare data for applications.", null);
                            base.OnTotalProgressMessageEvent("Ready to transfer applications.", null);
                            // The apps band starts after the three media kinds, at 50% with the
                            // example weights.
                            base.OnTotalProgressDetailEvent(0, (this.ringtoneratio + this.mediaratio +this.ibookratio) * 100);

                            if (threadBreak == false)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Multipel: Ready to transfer apps ({0} items).", transInfo.Applist.Count));                                
                                // Returns once the backup is started; the run ends from
                                // App_OneTypeProgressCompleteEvent.
                                this.TransferApps(transInfo);
                            }
                            else
                            {
                                var applist = transInfo.Applist;
                                ResultRecord record = new ResultRecord();

                                foreach (var app in applist)
                                {
                                    record.MediaIgnoreCount += 1;
                                    // Cancelled apps are listed by app name.
                                    record.SetInformation(app.AppName, ResultTypeEnum.Ignore, "MSG_TranResult_Cancelled");
                                }

                                resulitSingeton.SetResultByType(MultipleTransType.Applications, record);
                                 
                                base.OnSingleProgressMessageEvent("Transfer completed for applications.", null);
                                base.OnTotalProgressMessageEvent("Transfer applications :" + transInfo.Applist.Count() + "/" + transInfo.Applist.Count(), "", null);

                                // Apps close the bar, so both values go straight to 100.
                                base.OnTotalProgressDetailEvent(100, 100);

                                this.OnTotalProgressCompleteEvent("All completed.",this.CurrentStepType);
                            }
                        }
                        else
                        {
                            this.OnTotalProgressCompleteEvent("All completed.", this.CurrentStepType);
                        }
                    }
                    else
                    {
                        this.OnTotalProgressCompleteEvent("All completed.", this.CurrentStepType);
                    }

                    break;

	            case MultipleTransType.VoiceMemorys:
                    break;

	            case MultipleTransType.Photos:
                   break;
            }
        }
               
        /// medias
        private void TransferMedias(TransInfo transInfo)
        {
            // FileExporter receives the source key, the track list and exportpath. Handlers are
            // attached before startProgress so that events raised right at the start reach this
            // class. The exporter is kept in mediaprogress so that the completion handler can
            // detach from this exact instance.
            mediaprogress = new FileExporter(this.SourceIdentify, transInfo.Tracklist, exportpath);
            this.RegistMediaTransMethod(this.mediaprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Ready to trans medias,{0} items", transInfo.Tracklist.Count()));
            this.mediaprogress.startProgress();
        }

        /// ringtones
        private void TransferRingTones(TransInfo transInfo)
        {
            // Ringtones use the same FileExporter type as medias but their own field, so that the
            // completion handler detaches from the ringtone instance and not the media one.
            this.ringtoneprogress = new FileExporter(this.SourceIdentify, transInfo.Tracklist, exportpath);
            this.RegistMediaTransMethod(this.ringtoneprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Ready to trans ibooks,{0} items", transInfo.Tracklist.Count()));
            this.ringtoneprogress.startProgress();
        }

        /// ibooks
        private void TransferiBooks(TransInfo transInfo)
        {
            // Books use BooksExporter, which is attached to the same media handlers as the other
            // two kinds.
            this.ibookprogress = new BooksExporter(this.SourceIdentify, transInfo.Tracklist, exportpath);
            this.RegistMediaTransMethod(this.ibookprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Ready to trans books,{0} items", transInfo.Tracklist.Count()));
            this.ibookprogress.startProgress();
        }

        #region applications
        /// <summary>
        /// AppBackup also receives the archive type chosen in the input. Its completion arrives
        /// through App_OneTypeProgressCompleteEvent, which ends the whole run.
        /// </summary>
        private void TransferApps(TransInfo transInfo)
        {
            this.appprogress = new AppBackup(this.SourceIdentify, transInfo.Applist, exportpath, transInfo.AppArchiveType); ;
            this.RegistAppTransMethod(this.appprogress);
            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("Ready to trans app,{0} items", transInfo.Applist.Count));
            this.appprogress.startProgress();
        }

        /// <summary>
        /// Attaches eight handlers to the backup; App_OneTypeProgressCompleteEvent removes all
        /// eight again. Does nothing for a null backup, not even the reset below.
        /// </summary>
        private void RegistAppTransMethod(AppOperate.AbstractProgress appprogress)
        {
            if (appprogress != null)
            {
                ///Clear singleton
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

        private void App_SingleProgressMessageEvent(Int32 percentComplete, String status, double totalPercent)
        {
            this.OnSingleProgressMessageEvent(status, null);
            // Maps the backup's own percentage into the apps band: totalPercent times appratio
            // plus the three media bands. With the example weights, 40% of apps gives 40*0.5 + 50
            // = 70.
            this.OnTotalProgressDetailEvent(percentComplete, totalPercent * this.appratio + (this.mediaratio + ibookratio + ringtoneratio) * 100);
        }

        private void App_TotalProgressMessageEvent(String messID, params Object[] parms)
        {
            // Prefixes every total-progress message from the backup with a fixed label.
            this.OnTotalProgressMessageEvent("Transfer Applications: ", messID, parms);
        }

        private void App_AppCofirmMessageEvent(String MessID, params Object[] parms)
        {
            // Confirmation requests from the backup are not forwarded to listeners of this class;
            // they are answered at once by calling ResetThreadEvent(true) on the running backup.
            if (appprogress != null)
            {
                appprogress.ResetThreadEvent(true);
            }
        }

        private void App_SingleProgressCompleteEvent(String MessID, IPhoneConnector.ApplicationMode AppMode,String AppKey,Boolean IsLastDate, params Object[] parms)
        {
            // Forwards each per-app completion with its mode, key and last-data flag unchanged.
            this.OnSingleAppProgressCompleteEvent(MessID, AppMode, AppKey, IsLastDate, parms);
        }

        private void App_OneTypeProgressCompleteEvent(String MessID, params Object[] parms)
        {
            // Removing a newly created delegate works because C# delegates compare equal by target
            // and method, so each line detaches the matching handler that RegistAppTransMethod
            // added.
            if (appprogress != null)
            {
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

            // Stores the result for the apps step. Then the bar is set to 100 and the whole run
            // completes, since apps always come last.
            this.resulitSingeton.SetResultByType(this.CurrentStepType);
                         
            this.OnSingleProgressMessageEvent("Transfer applications completed!", null);
            this.OnTotalProgressMessageEvent("Transfer applications completed!", null);

            this.OnTotalProgressDetailEvent(100, 100);
            this.OnTotalProgressCompleteEvent("All completed.", this.CurrentStepType);
        }

        private void App_ProductNeedUpdateRemindEvent()
        {
        }

        private void App_ProductLimitRemindEvent(String srcIdentity, String desIdentity, TransTypeEnum transType)
        {
            // Raises this class's need-update reminder only while hasPopedLimitRemind is still
            // false.
            if (this.hasPopedLimitRemind == false)
            {
                this.OnProductNeedUpdateRemindEvent();
            }
        }

        private void App_ProgressErrorRemindEvent(String MessID, params Object[] parms)
        {
        }
        #endregion

        #region media/ringtones/ibook
        private void RegistMediaTransMethod(MediaTrans.AbstractProgress mediarogress)
        {
            // Resets the results held by ResultSingleton before each of the three media kinds.
            // This happens even when the exporter passed in is null.
            ResultSingleton.getInstence().ReInit();

            if (mediarogress != null)
            {
                // Thirteen handlers are attached here. Media_OneTypeProgressCompleteEvent removes
                // the same thirteen from whichever exporter matches CurrentStepType.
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

        private void Media_SingleProgressMessageEvent(String messID, params Object[] parms)
        {
            // Passes the exporter's message key and arguments on unchanged.
            this.OnSingleProgressMessageEvent(messID, parms);
        }

        private void Media_TotalProgressMessageEvent(String messID, params Object[] parms)
        {
            // The label uses the enum name of the current kind, e.g. "transfer Medias ".
            this.OnTotalProgressMessageEvent("transfer " + this.CurrentStepType.ToString() + " ", messID, parms);
        }

        private void Media_TotalProgressDetailEvent(long TotalTime, long TakeTime, Double singleProgressValue, Double totalProgressValue)
        {
            // Maps the exporter's total percentage into its kind's band: band start plus value
            // times weight. With medias 0.3 and ringtones 0.2, ringtones at 50% gives 50*0.2 +
            // 0.3*100 = 40. Any other CurrentStepType reports nothing.
            if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                this.OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * this.ibookratio + (this.ringtoneratio + this.mediaratio) * 100);
            }
            else if (this.CurrentStepType == MultipleTransType.Medias)
            {
                this.OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * this.mediaratio);
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                this.OnTotalProgressDetailEvent(singleProgressValue, totalProgressValue * this.ringtoneratio + this.mediaratio*100);
            }
        }

        private void Media_OneTypeProgressCompleteEvent(String messID, Boolean closeflag, params Object[] parms)
        {
            // One handler serves all three media exporters, so CurrentStepType selects which
            // exporter to detach and which kind comes next. It must still name the kind that has
            // just finished when this runs, which holds because it is changed only when the next
            // kind starts.
            if (this.CurrentStepType == MultipleTransType.Medias)
            { 
                if (this.mediaprogress != null)
                {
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

                    // If the exporter was interrupted or produced any output files, every path in
                    // its converter's OutputPathList that still exists is deleted. A failing
                    // delete is swallowed, so the chain still advances.
                    if (this.mediaprogress.ThreadBreak == true || (this.mediaprogress.OutputFileArr != null && this.mediaprogress.OutputFileArr.Count > 0))
                    {
                        List<String> outputlist = this.mediaprogress.mediaConv.OutputPathList;
                        foreach (var output in outputlist)
                        {
                            if (System.IO.File.Exists(output))
                            {
                                try { System.IO.File.Delete(output); }
                                catch { }
                            }
                        }
                    }
                }

                ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans medias.");
                // Stores the result for medias under the current step type.
                this.resulitSingeton.SetResultByType(this.CurrentStepType);

                // Sets the bar to the end of the medias band before ringtones start.
                this.OnTotalProgressDetailEvent(100, 100 * mediaratio);
                // The one-type completion fires before the next kind starts, so listeners see
                // medias finish before the ringtone step's prepare messages.
                this.OnOneTypeProgressCompleteEvent(messID, this.CurrentStepType);
                
                /// Start another transfer
                this.GoStepsBySteps(MultipleTransType.Ringtones);
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                if (this.ringtoneprogress != null)
                {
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

                    // Same cleanup as for medias, applied to the ringtone exporter's converter
                    // outputs.
                    if (this.ringtoneprogress.ThreadBreak == true || (this.ringtoneprogress.OutputFileArr != null && this.ringtoneprogress.OutputFileArr.Count > 0))
                    {
                        List<String> outputlist = this.ringtoneprogress.mediaConv.OutputPathList;
                        foreach (var output in outputlist)
                        {
                            if (System.IO.File.Exists(output))
                            {
                                try { System.IO.File.Delete(output); }
                                catch { }
                            }
                        }
                    }
                }

                ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans ringtones.");
                // Stores the result for ringtones.
                this.resulitSingeton.SetResultByType(this.CurrentStepType);

                // End of the ringtones band, (medias + ringtones) * 100.
                this.OnTotalProgressDetailEvent(100,100*(mediaratio+ringtoneratio));
                this.OnOneTypeProgressCompleteEvent(messID, this.CurrentStepType);

                /// Start another transfer
                GoStepsBySteps(MultipleTransType.iBooks);
            }
            else if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                if (this.ibookprogress != null)
                {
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

                    // Same cleanup again, for the book exporter's converter outputs.
                    if (this.ibookprogress.ThreadBreak == true || (this.ibookprogress.OutputFileArr != null && this.ibookprogress.OutputFileArr.Count > 0))
                    {
                        List<String> outputlist = this.ibookprogress.mediaConv.OutputPathList;
                        foreach (var output in outputlist)
                        {
                            if (System.IO.File.Exists(output))
                            {
                                try { System.IO.File.Delete(output); }
                                catch { }
                            }
                        }
                    }
                }

                ToolsHelper.SysLog.LogMessager.WriteInfo("completed to trans books.");
                // Stores the result for books.
                this.resulitSingeton.SetResultByType(this.CurrentStepType);

                // End of the books band; apps follow from this point.
                this.OnTotalProgressDetailEvent(100, 100*(ibookratio+mediaratio+ringtoneratio));
                this.OnOneTypeProgressCompleteEvent(messID, this.CurrentStepType);

                /// Start another transfer
                GoStepsBySteps(MultipleTransType.Applications);
            }

        }

        private void Media_ProductNeedUpdateRemindEvent()
        {
            // Forwards the update reminder only when hasPopedUpdateRemind is already true; the
            // limit reminder below uses the opposite test.
            if (this.hasPopedUpdateRemind == true)
            {
                this.OnProductNeedUpdateRemindEvent();
            }
        }

        private void Media_ProductLimitRemindEvent(String srcIdentity, String desIdentity, TransTypeEnum transType)
        {
            if (this.hasPopedLimitRemind == false)
            {
                // Unlike the app handler, this forwards the limit reminder itself with the source,
                // destination and transfer type.
                this.OnProductLimitRemindEvent(srcIdentity, desIdentity, transType);
            }
        }

        /// ProductLimitShowEvent = false(pop error message) AND MessID specifies "error message name"
        private void Media_ProgressErrorRemindEvent(String messID, ErrorLevelEnum errLevel, params Object[] parms)
        {
            // Error popups from the exporter are forwarded with their level and arguments
            // unchanged.
            this.OnProgressErrorRemindEvent(messID, errLevel, parms);
        }

        /// Media_TrackCreateCompletedEvent
        private void Media_TrackCreateCompletedEvent(Track track)
        {
            // Forwards each created track unchanged to listeners of this class.
            this.OnTrackCreateCompletedEvent(track);
        }

        /// Media_TrackFileIsExistEvent
        private void Media_TrackFileIsExistEvent(Boolean IsExist, Int32 TrackId)
        {
            // Forwards whether the file of the track with this id exists.
            this.OnTrackFileIsExistEvent(IsExist, TrackId);
        }

        /// Media_EncodeProgressEvent
        private void Media_EncodeProgressEvent(String FileName, Int64 CurrItemDateTime, Int64 CurrItemTotalDateTime, Int64 CurrDateTime, Int64 TotalDateTime, Double SingleProgressValue, Double TotalProgressValue)
        {
            // The name of the file being converted goes to the single-progress line, while the
            // overall bar uses the same band mapping as Media_TotalProgressDetailEvent.
            this.OnSingleProgressMessageEvent("MSG_Current_BeingConvert", FileName);

            if (this.CurrentStepType == MultipleTransType.iBooks)
            {
                this.OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * this.ibookratio + (this.ringtoneratio + this.mediaratio)*100);
            }
            else if (this.CurrentStepType == MultipleTransType.Medias)
            {
                this.OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * this.mediaratio);
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                this.OnTotalProgressDetailEvent(SingleProgressValue, TotalProgressValue * this.ringtoneratio + this.mediaratio*100);
            }
        }

        /// Media_EncodePopupEvent
        private void Media_EncodePopupEvent(String messID, ErrorLevelEnum errLevel, params Object[] parms)
        {
            // Encoding popups are raised as ordinary progress errors, with their level kept.
            this.OnProgressErrorRemindEvent(messID, errLevel, parms);
        }

        /// Media_EncodeTotalProgressEvent
        private void Media_EncodeTotalProgressEvent(String MessID, params Object[] parms)
        {
            // Encoding status messages use the same kind-name label as the file transfer messages.
            this.OnTotalProgressMessageEvent("Transfer " + this.CurrentStepType.ToString() + " ", MessID, parms);
        }

        /// Media_AllEncodeFinishedEvent
        private void Media_AllEncodeFinishedEvent(String messID, params Object[] parms)
        {
            // Sets the bar to the end of the current kind's band and then signals that exporter's
            // detailCollectedEvent, releasing whatever waits on that handle.
            this.OnTotalProgressMessageEvent("Transfer " + this.CurrentStepType.ToString() + " ", messID, parms);

            if (this.CurrentStepType == MultipleTransType.iBooks)
            { 
                this.OnTotalProgressDetailEvent(100, 100*(ibookratio+mediaratio+ringtoneratio));

                if (this.ibookprogress != null)
                {
                   ibookprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Medias)
            {
                this.OnTotalProgressDetailEvent(100, 100*mediaratio);

                if (this.mediaprogress != null)
                {
                    this.mediaprogress.detailCollectedEvent.Set();
                }
            }
            else if (this.CurrentStepType == MultipleTransType.Ringtones)
            {
                this.OnTotalProgressDetailEvent(100, 100*(mediaratio+ringtoneratio));
                if (this.ringtoneprogress != null)
                {
                    this.ringtoneprogress.detailCollectedEvent.Set();
                }
            }
        }
        #endregion

        #region dispose
        protected override void OnDispose()
        {
            base.OnDispose();
        }

        #endregion
    }
}
