/*
 * Backs up a list of installed apps from one connected device to an export folder, one app after
 * another. BeforeProgress resolves the device and starts a sync session. DoProgress loops over the
 * apps and stops early when the user cancels or a product limit is reached. It then records the
 * export count for unregistered copies, raises the completion event and ends the sync. Progress
 * text and failures from the base class are adjusted by the two overrides at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper;
using SysLog = ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using GarviVo.Applications;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Transfer.MediaTrans;

namespace GarviVo.Transfer.AppOperate
{
    public class AppBackup : AbstractProgress
    {
        #region 构造函数
        /// <summary>
        /// The device is looked up by its key and may be null. BeforeProgress then refuses to
        /// start, and DoProgress skips the backup loop.
        /// </summary>
        public AppBackup(string identify, List<ApplicationEntry> appinfolist, string exportpath, IPhoneConnector.ArchiveTypeEnum archivetype)
            : base()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            TransType = TransTypeEnum.Export;
            AppInfoList = appinfolist;
            ExportPath = exportpath;
            ArchiveType = archivetype;
        }
        #endregion

        #region 变量
        private List<ApplicationEntry> AppInfoList = null;
        private IPhoneConnector.ArchiveTypeEnum ArchiveType;
        private string ExportPath = "";

        private string AppName = "";
        #endregion
        #region event
        /// <summary>
        /// 进行前的准备工作
        /// </summary>
        /// <returns>准备前是否能够进行</returns>
        protected override bool BeforeProgress()
        {
            if (null != pod)
            {
                // The sync session is started and events are registered only after
                // CheckBackupShareInfo passes, so a failed check leaves the device untouched.
                if (CheckBackupShareInfo())
                {
                    pod.StartSync();
                    RegisterEvent();
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Handler for the application manager's install-success event. It only sets IsSuccess to
        /// true and never clears it.
        /// </summary>
        public void setInstallSuccess(bool success)
        {
            if (success)
            {
                //假如成功了
                IsSuccess = true;
            }
        }
        /// <summary>
        /// 开始备份
        /// </summary>
        protected override void DoProgress()
        {

            if (AppInfoList != null && AppInfoList.Count() > 0 && pod != null)
            {
                SysLog.LogMessager.WriteInfo(string.Format("Ready to Backup {0} apps,thrans's type is {1}", AppInfoList.Count(), TransType.ToString()));
                // Each app counts as three progress steps, so 4 apps give TotolStep = 12.
                SingleStep = 3;
                TotalItem = AppInfoList.Count();
                TotolStep = TotalItem * SingleStep;

                ApplicationManager appmanager = pod.ApplicationManager;
                // The device's app list is parsed again before backing up, so the manager works
                // from the current installed set.
                appmanager.DeviceApplist = appmanager.ParseAppList();
                appmanager.InstallSuccesEvent += new ApplicationManager.InstallSuccessEventHandle(setInstallSuccess);

                int appLength = AppInfoList.Count;
                ApplicationEntry entry = null;
                string errmsg = "";

                for (int i = 0; i < appLength; i++)
                {
                    // After cancellation, each remaining app is recorded as a cancelled failure in
                    // ResultList. faildCount is not increased, so these apps fall into the third
                    // figure of the completion event.
                    if (false == threadBreak)
                    {
                        entry = AppInfoList[i];

                        AppName = entry.AppName;

                        CurrentItem++;
                        //总体进度
                        base.OnAppTotalProgressMessageEvent("MSG_App_Total_Progress", CurrentItem, TotalItem, entry.AppName);

                        // One backup per app. Only the success and failure counters are updated
                        // here; errmsg is not used afterwards.
                        if (appmanager.BackupApplication(ArchiveType, entry.AppKey, entry.AppName, ExportPath, out errmsg,false))
                        {
                            successCount++;
                        }
                        else
                        {
                            faildCount++;
                        }

                        #region
                        // The limit is checked after every app. Basic editions stop when the
                        // software check fails. Otherwise an unregistered copy stops once earlier
                        // exports plus this run's successes reach ExportNum. For example, with
                        // ExportNum 10 and DeviceExportNum 8, the loop breaks after the second
                        // success.
                        if (software.ProgramBaseInfo.AppType == ProgramType.SyncTunesBasic)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                base.OnProductLimitUpdateEvent();
                                break;
                            }
                        }
                        else
                        {
                            if (!software.IsRegister && successCount + this.DeviceExportNum >= software.ExportNum)
                            {
                                base.OnProductLimitShowAEvent();
                                break;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        entry = AppInfoList[i];
                        AppName = entry.AppName;

                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                    }
                }
                // For unregistered copies that need registration, this run's success count is
                // written under the device serial number. A later run's limit check can then
                // include it.
                if (software.IsNeedRegister && software.IsRegister == false)
                {
                    DeviceRegInfo devreginfo = DeviceRegInfo.getInstence();
                    devreginfo.WriteIniExportNumByKey(this.pod.DeviceInfo.SerialNumber, this.successCount);

                }
            }
            //提示结果，完成所有的导出工作
            base.OnAppAllCompleteEvent("MSG_App_All_Complete", successCount, faildCount, TotalItem - successCount - faildCount);

            ClearEvent();
            //结束任务
            base.EndSync();
        }
        protected override void OnAppProgressMessageEvent(int percentComplete, string status)
        {
            // The device's status text is compared case-insensitively and replaced with a clearer
            // message before it is passed on.
            if (status.ToLower() == "copy application file")
            {
                status = "Copying archive to PC";
            }
            base.OnAppProgressMessageEvent(percentComplete, status);
        }

        /// <summary>
        /// Failures reported by the base class are recorded against the app currently being
        /// processed, held in AppName.
        /// </summary>
        protected override void ProgressWriteLog(string MessID)
        {
            ResultList.MediaFaildCount++;
            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, MessID, null);
            base.ProgressWriteLog(MessID);
        }
        #endregion
    }
}
