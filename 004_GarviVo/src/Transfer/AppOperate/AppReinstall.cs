/*
 * Reinstalls a list of apps on one connected device, run by the progress base class. The
 * constructor finds the device by its key. BeforeProgress checks share info, starts a sync
 * session, registers events and sets up a timer. DoProgress then reinstalls each app, counts
 * successes and failures, reports totals, clears the events and ends the sync. Each app passes
 * through three steps. OnAppProgressMessageEvent maps each step's percent into one 0–100 bar. A
 * timer started at step 3 nudges the shown percent forward while it sits in a set band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Applications;
using GarviVo.CPod;
using ToolsHelper.SysLog;
using GarviVo.Transfer.MediaTrans;
using System.Timers;

namespace GarviVo.Transfer.AppOperate
{
    public class AppReinstall : AbstractProgress
    {
        /// <summary>
        /// The apps to reinstall. Only AppKey is used, in list order.
        /// </summary>
        List<ApplicationEntry> appinfolist;

        public AppReinstall(string identify, List<ApplicationEntry> appinfolist)
        {
            // pod is null when no device matches the key. BeforeProgress then returns false, and
            // DoProgress skips the reinstall loop.
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            TransType = TransTypeEnum.Import;

            this.appinfolist = appinfolist;
        }
        #region AbstructProgress  interface
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (CheckInstallShareInfo())
                {
                    pod.StartSync();
                    RegisterEvent();
                    // The timer ticks every 800 ms. The handler is attached here, but the timer is
                    // started only when an app reaches step 3.
                    timer.Interval = 800;

                    timer.Elapsed += new ElapsedEventHandler(OnElapsed);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only ever sets IsSuccess to true. A later failed install does not reset it.
        /// </summary>
        public void setInstallSuccess(bool success)
        {
            if (success)
            {
                IsSuccess = true;
            }
        }

        /// <summary>
        /// A System.Timers.Timer, so OnElapsed runs on a thread-pool thread, not on the thread
        /// running DoProgress.
        /// </summary>
        Timer timer = new Timer();

        protected override void DoProgress()
        {
            if (appinfolist != null && appinfolist.Count() > 0 && pod != null)
            {
                LogMessager.WriteInfo(string.Format("Ready to reinstall {0} apps", appinfolist.Count()));

                SingleStep = 3;
                TotalItem = appinfolist.Count();
                // The total step count is apps times 3, for example 5 apps give 15.
                TotolStep = TotalItem * SingleStep;
                appManager = pod.ApplicationManager;
                // The device's installed-app list is refreshed before any reinstall.
                appManager.DeviceApplist = appManager.ParseAppList();
                appManager.InstallSuccesEvent += new ApplicationManager.InstallSuccessEventHandle(setInstallSuccess);
                int nRemainCount = appinfolist.Count;
                for (int i = 0; i < nRemainCount; i++)
                {
                    // The step counter restarts at 0 for each app. OnUpdateSingleAppStepEvent then
                    // moves it through 1, 2 and 3.
                    CurrentStep = 0;
                    if (threadBreak == false)
                    {
                        this.OnBegainOneAppEvent(appinfolist[i].AppKey);
                        CurrentItem++;
                        if (appManager.ReinstallAppplication(appinfolist[i].AppKey))
                        {
                            successCount++;
                        }
                        else
                        {
                            faildCount++;
                        }
                    }
                    else
                    {
                        // After cancellation, the remaining apps are counted only in ResultList,
                        // not in faildCount. They show up as the third figure below: with 5 apps,
                        // 2 done and then cancelled, that figure is 5 − 2 − 0 = 3.
                        ResultList.MediaFaildCount += 1;
                    }
                }
            }
            // This runs even when the loop was skipped, and sync is always ended afterwards.
            OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);
            ClearEvent();
            EndSync();
        }

        protected override void OnUpdateSingleAppStepEvent()
        {
            CurrentStep++;
            if (CurrentStep == 3)
            {
                timer.Start();
            }
        }
        /// <summary>
        /// Steps 1, 2 and 3 take 30%, 10% and 60% of the bar. For example, step 2 at 50% shows 30 +
        /// 5 = 35, and step 3 at 50% shows 40 + 30 = 70. Any other step shows 0.
        /// </summary>
        protected override void OnAppProgressMessageEvent(int percentComplete , string status)
        {
            int process = 0;
          
            if (CurrentStep == 1)
            {
                process = (int)(percentComplete *0.3);
            }
            else if (CurrentStep == 2)
            {
                process = 30 + (int)(percentComplete * 0.1);
            }
            else if (CurrentStep == 3)
            {
                process = 40 + (int)(percentComplete * 0.6);
            }
            base.OnAppProgressMessageEvent(process, status);
        }

        void OnElapsed(object sender, ElapsedEventArgs e)
        {
            if (CurrentStep == 3)
            {

                // The timer stops itself once the value is outside 49–63. Inside that band it adds
                // one point per tick, up to 64.
                if (CurrPercentComplete < 49 || CurrPercentComplete >= 64)
                {
                    timer.Stop();
                }
                else
                {
                    CurrPercentComplete += 1;

                    if (CurrPercentComplete >= 64)
                    {
                        CurrPercentComplete = 64;
                    }

                    // The advanced value goes through the step-3 mapping above again, so 50 is
                    // shown as 40 + 30 = 70.
                    this.OnAppProgressMessageEvent(CurrPercentComplete,CurrStatus);
                }
                
            }
            else
            {
                timer.Stop();
            }
        }

        #endregion
    }
}
