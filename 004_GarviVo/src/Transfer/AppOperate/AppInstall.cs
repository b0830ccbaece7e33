/*
 * Installs a list of app archive files on one device through the pod's ApplicationManager and
 * reports progress and results. BeforeProgress requires a pod and a passing CheckInstallShareInfo,
 * then starts sync and registers events. DoProgress installs each file in turn and counts
 * successes and failures. It stops early on licence limits and stores the import count for
 * unregistered copies. At the end it sends the completion totals, stops the timer, clears events
 * and ends sync. Between device reports, a timer moves the shown percentage forward in steps of 5
 * during chosen install steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarviVo.Parsers.iTunesDB;
using GarviVo.CPod;
using ToolsHelper;
using RegisterInfo = ToolsHelper.RegisterInfo;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using System.IO;
using GarviVo.Applications;
using GarviVo.CommonEnum;
using IPhoneConnector;
using System.Timers;

namespace GarviVo.Transfer.AppOperate
{
    public class AppInstall : AbstractProgress
    {
        List<string> AppFileList;
        private IPhoneConnector.ArchiveTypeEnum ArchiveType;
        private String AppName = "";
        /// <summary>
        /// Its ticks run OnElapsed. OnUpdateSingleAppStepEvent starts it, and it stops when a step
        /// reaches its target or when DoProgress ends.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// The pod found by key is checked for null in both BeforeProgress and DoProgress.
        /// </summary>
        public AppInstall(String identify, List<String> appfilelist, IPhoneConnector.ArchiveTypeEnum archivetype)
        {

            this.pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            this.TransType = MediaTrans.TransTypeEnum.Import;

            this.AppFileList = appfilelist;
            this.ArchiveType = archivetype;
            this.timer.Elapsed += OnElapsed;
        }


        /// <summary>
        /// When there is no pod, or CheckInstallShareInfo fails, it returns false before starting
        /// sync or registering events.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (CheckInstallShareInfo())
                {
                    this.pod.StartSync();
                    this.RegisterEvent();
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
        /// Handles InstallSuccesEvent and can only set IsSuccess to true, so one successful install
        /// leaves it true for the whole run.
        /// </summary>
        public void setInstallSuccess(Boolean success)
        {
            if (success)
            {
                this.IsSuccess = true;
            }
        }

        protected override void DoProgress()
        {
            if (AppFileList != null && AppFileList.Count() > 0 && pod != null)
            {
                //开始安装应用程序
                LogMessager.WriteInfo(String.Format("Ready to Install {0} apps,thrans's type is {1}", AppFileList.Count(), TransType.ToString()));
                // An IPA archive counts one progress step per app and other types count three; for
                // example, 4 non-IPA files give a TotolStep of 12.
                if (ArchiveType == IPhoneConnector.ArchiveTypeEnum.ARCHIVE_TYPE_IPA)
                {
                    this.SingleStep = 1;
                }
                else
                {
                    this.SingleStep = 3;
                }

                //初始化应用安装总进度
                this.TotalItem = AppFileList.Count();
                this.TotolStep = this.TotalItem * this.SingleStep;
                //创建应用安装对象实例
                this.appManager = this.pod.ApplicationManager;
                //重新获取设备应用列表，这样才能获取正确的临时目录
                this.appManager.DeviceApplist = this.appManager.ParseAppList();
                this.appManager.InstallSuccesEvent += new ApplicationManager.InstallSuccessEventHandle(setInstallSuccess);
                int filecount = AppFileList.Count;
                for (int i = 0; i < filecount; i++)
                {
                    String file = "";
                    // Once threadBreak is set, each remaining file is recorded as a cancelled
                    // failure in ResultList, without advancing CurrentItem or faildCount.
                    if (this.threadBreak)
                    {
                        file = AppFileList[i];
                        AppName = Path.GetFileName(file);
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(AppName, ResultTypeEnum.Failed, "MSG_App_TransInfo_Cancels", null);
                        continue;
                    }
                    this.CurrentItem += 1;
                    file = AppFileList[i];
                    AppName = Path.GetFileName(file);
                    this.OnAppTotalProgressMessageEvent("MSG_App_Total_Progress", new object[] { this.CurrentItem, this.TotalItem, Path.GetFileName(file) });

                    //安装应用
                    if (appManager.InstallApplication(this.ArchiveType, AppFileList[i], false))//失败继续
                    {
                        successCount++;
                    }
                    else
                    {
                        faildCount++;
                    }

                    // A Limit-type program stops after the current app when
                    // CheckSoftwareIsNotSupportiTunes is true. An unregistered copy stops once
                    // successes plus DeviceImportNum reach ImportNum; for example, with ImportNum
                    // 5 and DeviceImportNum 3 it stops after the second success.
                    if (this.software.ProgramBaseInfo.AppType == RegisterInfo.ProgramType.Limit)
                    {
                        //判断如果是limit类型，且是不支持itunes类型的话直接发送更新消息信息
                        if (this.software.CheckSoftwareIsNotSupportiTunes())
                        {
                            this.OnProductLimitUpdateEvent();
                            break;
                        }
                    }
                    else if (this.software.IsRegister == false && (this.successCount + this.DeviceImportNum) >= this.software.ImportNum)
                    {
                        this.OnProductLimitShowAEvent();
                        break;

                    }
                }


                //检查是否需要注册
                if (this.software.IsNeedRegister && this.software.IsRegister == false)
                {
                    DeviceRegInfo editInfo = DeviceRegInfo.getInstence();
                    // Saves this run's successCount under the device serial number.
                    editInfo.WriteIniImportNumByKey(this.pod.DeviceInfo.SerialNumber, this.successCount);

                }

            }

            //发送消息给UI，
            this.OnAppAllCompleteEvent("MSG_App_All_Complete", new object[] { this.successCount, this.faildCount, TotalItem - this.successCount - this.faildCount });
            // This runs even when the list was empty or the pod was null. The completion message's
            // third number counts files neither succeeded nor failed (cancelled, or left after a
            // limit break); for example, 10 files with 3 succeeded and 2 failed give 5.
            this.timer.Stop();
            this.ClearEvent();
            this.EndSync();
        }

        protected override void OnUpdateSingleAppStepEvent()
        {
            base.OnUpdateSingleAppStepEvent();
            // CurrentStep is read after the base call. These are the same steps that OnElapsed
            // advances.
            if (CurrentStep == 2 || CurrentStep == 3 || (ArchiveType == IPhoneConnector.ArchiveTypeEnum.ARCHIVE_TYPE_IPA && CurrentStep == 1))
            {
                this.timer.Start();
            }
        }

        protected override void OnAppProgressMessageEvent(int percentComplete, string status)
        {
            // In step 2, once the timer has raised progress to 40, lower device reports are held
            // at 40 so the shown value does not drop back.
            if (CurrentStep == 2 && CurrPercentComplete == 40 && percentComplete <= 40)
            { percentComplete = 40; }

            // The match ignores case, and only this one device status is renamed before passing to
            // the base.
            if (status.ToLower() == "transfer application to the device")
            {
                status = "Copying archive to target device";
            }
            base.OnAppProgressMessageEvent(percentComplete, status);
        }

        private void OnElapsed(object sender, ElapsedEventArgs e)
        {
            //a tick re-sends the last status; this one is counted as a failure once, when the device sends it
            if (CurrStatus == "InstallingEmbeddedProfile")
                return;
            if (CurrentStep == 2)//close to 40% slowly
            {
                // For example, 15 rises to 20, 25 and so on up to 40. At 40 each tick sends 40
                // again, and the timer stops only once something else lifts progress above 40.
                if (CurrPercentComplete >= 15 && CurrPercentComplete <= 40)
                {
                    CurrPercentComplete += 5;
                    if (CurrPercentComplete >= 40)
                    {
                        CurrPercentComplete = 40;
                    }
                    base.OnAppProgressMessageEvent(CurrPercentComplete, CurrStatus);
                }
                else if (CurrPercentComplete > 40)
                {
                    timer.Stop();
                }

            }
            else if (CurrentStep == 3 || (ArchiveType == IPhoneConnector.ArchiveTypeEnum.ARCHIVE_TYPE_IPA && CurrentStep == 1))
            {
                // Progress rises by 5 per tick, capped at 100 (97 becomes 100), and the first tick
                // that finds 100 stops the timer.
                if (CurrPercentComplete < 100)
                {
                    CurrPercentComplete += 5;
                    if (CurrPercentComplete > 100)
                    {
                        CurrPercentComplete = 100;
                    }
                    base.OnAppProgressMessageEvent(CurrPercentComplete, CurrStatus);
                }
                else
                {
                    timer.Stop();
                }
            }
        }

        protected override void ProgressWriteLog(String MessID)
        {
            // Each logged message adds one failure for the current AppName before the base logging
            // runs.
            ResultList.MediaFaildCount++;
            ResultList.RecordReult(AppName, ResultTypeEnum.Failed, MessID, null);
            base.ProgressWriteLog(MessID);
        }

    }
}
