/*
 * Removes a chosen list of apps from a connected device and reports progress and results while
 * doing so. BeforeProgress starts a sync session and registers events. DoProgress then removes
 * each app in turn, counting successes and failures and recording cancelled or null entries in
 * ResultList. It finishes by raising the completion event, clearing events and ending the sync.
 * The AppName field carries the app being handled so that ProgressWriteLog can tag failures with
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarviVo.Transfer.AppOperate
{
    public class AppRemove : AbstractProgress
    {

        /// <summary>
        /// Apps to remove, in removal order; a null entry is recorded as a failure under "Unkown".
        /// </summary>
        List<Applications.ApplicationEntry> AppInfoList = null;
        string AppName ="";

        public AppRemove(string identify,List<Applications.ApplicationEntry> appinfolist)
        {
            pod = CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = MediaTrans.TransTypeEnum.Unknown;
            this.AppInfoList = appinfolist;
        }

        /// <summary>
        /// Returns false without starting a sync when no device matched the identifier.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                pod.StartSync();
                RegisterEvent();               
                return true;
            }

            return false;
        }

        protected override void DoProgress()
        {
            if (AppInfoList != null && AppInfoList.Count() > 0 && pod != null)
            {

                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Ready to delete {0} apps",AppInfoList.Count()));

                // One step per app, so three apps give TotolStep 3.
                SingleStep = 1;
                TotalItem = AppInfoList.Count();
                this.TotolStep = this.TotalItem * SingleStep;

                Applications.ApplicationManager target = pod.ApplicationManager;
                // Refreshes the manager's device app list before any removal is attempted.
                target.DeviceApplist = target.ParseAppList();

                int totalCount = AppInfoList.Count;
                Applications.ApplicationEntry appinfo = null;

                this.OnAppTotalProgressMessageEvent("MSG_Deleting", new object[0]);
                for (int i = 0; i < totalCount; i++)
                {
                    appinfo = AppInfoList[i];
                    if (appinfo != null)
                    {
                        // Once threadBreak is set, each remaining app is recorded as cancelled
                        // instead of removed.
                        if (!this.threadBreak)
                        {
                            AppName = appinfo.AppName;
                            this.CurrentItem++;
                            this.OnBegainOneAppEvent(appinfo.AppKey);
                            if (target.RemoveApplication(appinfo.AppKey, appinfo.AppName,false))
                            {
                                this.successCount++;
                            }
                            else
                            {
                                this.faildCount++;
                            }
                        }
                        else
                        {
                            AppName = appinfo.AppName;
                            // Cancelled entries raise ResultList.MediaFaildCount but not
                            // faildCount, so they land in the completion event's third figure.
                            this.ResultList.MediaFaildCount++;
                            ResultList.RecordReult(AppName, CommonEnum.ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels");
                        }
                    }
                    else
                    {
                        this.ResultList.MediaFaildCount++;
                        ResultList.RecordReult("Unkown", CommonEnum.ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels");
                    }
                }

            }
            // Third figure is the apps neither removed nor failed; 5 apps with 2 removed and 1
            // failed give 2.
            this.OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);
            this.ClearEvent();
            // Ends the session opened by StartSync in BeforeProgress.
            this.EndSync();
        }

        protected override void ProgressWriteLog(string MessID)
        {
            // Records the failure under the most recently started app's name.
            this.ResultList.MediaFaildCount++;
            ResultList.RecordReult(AppName, CommonEnum.ResultTypeEnum.Failed, MessID);
            base.ProgressWriteLog(MessID);
        }


    }
}
