/*
 * Copies apps from one connected device to another: each app is taken from the source device and
 * installed on the destination by the destination's ApplicationManager (InstallAppBetweenIPod). The
 * trial counters of both devices are checked before the copy and after each app, and the apps copied
 * are added to the destination's import count and the source's export count.
 */
using System;
using System.Collections.Generic;
using GarviVo.Applications;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.AppOperate
{
    public class AppBetweenPodInstall : AbstractProgress
    {
        private List<ApplicationEntry> AppList;
        private IPhoneConnector.ArchiveTypeEnum ArchiveType;
        private IPod sourcePod;
        private int SourceExportNum;
        private String AppName = "";

        public AppBetweenPodInstall(string sourceIdentify, string desIdentify, List<ApplicationEntry> applist, IPhoneConnector.ArchiveTypeEnum archiveType)
        {
            this.sourcePod = CIPodManager.getInstence().GetCIPodByKey(sourceIdentify);
            this.pod = CIPodManager.getInstence().GetCIPodByKey(desIdentify);
            this.SourceIdentify = sourceIdentify;
            this.DesIdentify = desIdentify;
            this.TransType = MediaTrans.TransTypeEnum.ToDevice;
            this.AppList = applist;
            this.ArchiveType = archiveType;
        }

        protected override bool BeforeProgress()
        {
            if (pod != null && sourcePod != null && CheckShareImportBetween(sourcePod, out SourceExportNum))
            {
                this.pod.StartSync();
                this.RegisterEvent();
                return true;
            }
            return false;
        }

        protected override void DoProgress()
        {
            if (AppList != null && AppList.Count > 0 && pod != null)
            {
                LogMessager.WriteInfo(String.Format("Ready to copy {0} apps from {1} to {2}", AppList.Count, SourceIdentify, DesIdentify));
                this.SingleStep = 3;
                this.TotalItem = AppList.Count;
                this.TotolStep = this.TotalItem * this.SingleStep;
                this.appManager = this.pod.ApplicationManager;
                this.appManager.DeviceApplist = this.appManager.ParseAppList();
                // the apps InstallAppBetweenIPod looks the chosen ones up in: the source device's list now
                this.appManager.SourceAppList = this.sourcePod.ApplicationManager.ParseAppList();
                foreach (ApplicationEntry app in AppList)
                {
                    AppName = app.AppName;
                    if (this.threadBreak)
                    {
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                        continue;
                    }
                    this.CurrentItem += 1;
                    this.OnAppTotalProgressMessageEvent("MSG_App_Total_Progress", new object[] { this.CurrentItem, this.TotalItem, AppName });
                    if (appManager.InstallAppBetweenIPod(this.ArchiveType, app, sourcePod))
                    {
                        successCount++;
                    }
                    else
                    {
                        faildCount++;
                    }

                    if (this.software.IsRegister == false
                        && ((this.successCount + this.DeviceImportNum) >= this.software.ImportNum || (this.successCount + this.SourceExportNum) >= this.software.ExportNum))
                    {
                        this.OnProductLimitShowAEvent();
                        break;
                    }
                }

                if (this.software.IsNeedRegister && this.software.IsRegister == false)
                {
                    DeviceRegInfo regInfo = DeviceRegInfo.getInstence();
                    regInfo.WriteIniImportNumByKey(this.pod.DeviceInfo.SerialNumber, this.successCount);
                    regInfo.WriteIniExportNumByKey(this.sourcePod.DeviceInfo.SerialNumber, this.successCount);
                }
            }

            this.OnAppAllCompleteEvent("MSG_App_All_Complete", new object[] { this.successCount, this.faildCount, TotalItem - this.successCount - this.faildCount });
            this.ClearEvent();
            this.EndSync();
        }

        protected override void ProgressWriteLog(String MessID)
        {
            ResultList.MediaFaildCount++;
            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, MessID, null);
            base.ProgressWriteLog(MessID);
        }
    }
}
