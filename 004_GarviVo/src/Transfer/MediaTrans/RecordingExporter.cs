/*
 * Exports voice recordings from a connected device to a local folder in two phases. PrepareTrack
 * walks the requested recordings and maps each existing device file to a local target path. Along
 * the way it tracks free disk space against the bytes already queued and stops on cancellation or
 * a product limit. DoProgress then copies each mapped file, counts successes and failures into
 * ResultList, and stores the export count for unregistered copies. It raises the completion event
 * and detaches the file-system handlers attached in BeforeProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper;
using SysLog = ToolsHelper.SysLog;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Parsers.Recordings;
using GarviVo.IPodDevice.FileSystems;

namespace GarviVo.Transfer.MediaTrans
{
    public class RecordingExporter
        : AbstractProgress
    {
        #region 构造函数
        public RecordingExporter(string identify, List<RecordingEntry> exportRecording, string exportPath)
            :base()
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            TransType = TransTypeEnum.Export;
            ExportRecording = exportRecording;
            ExportPath = exportPath;

        }
        #endregion
        #region 变量
        private List<RecordingEntry> ExportRecording;
        private string ExportPath = "";
        #endregion
        #region 事件
        protected override bool BeforeProgress()
        {
            if (null != pod)
            {
                // A damaged media database stops the export before any sync starts, with a popup
                // naming the device.
                if(pod.MediaDamage)
                {
                    base.OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, new object[] { pod.DeviceInfo.DeviceName });
                    return false;
                }
                else if (CheckShareExporterInfo())
                {
                    pod.StartSync();
                    // File-copy progress and cancel handlers are attached unless the runtime type
                    // name ends with "AirSyncImporter". DoProgress removes the same handlers at
                    // its end.
                    if (!this.GetType().ToString().EndsWith("AirSyncImporter"))
                    {
                        pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                        pod.FileSystem.SyncCancelled += new EventHandler(OnSyncCancelled);
                    }

                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// 开始导出
        /// </summary>
        protected override void DoProgress()
        {
            // Nothing is copied when the device, the list or the export path is missing. Handler
            // removal and EndSync below still run.
            if (null != pod && null != ExportRecording && !string.IsNullOrEmpty(ExportPath))
            {
                SysLog.LogMessager.WriteInfo(string.Format("Ready to export {0} recordings", ExportRecording.Count()));

                //开始解析数据库
                Dictionary<string, string> CopyFileDic = new Dictionary<string, string>();
                PrepareTrack(ref CopyFileDic);
                // PrepareTrack used CurrentItem for its own pass, so it is reset here. TotalItem
                // keeps the full list count, even if fewer files were queued.
                CurrentItem = 0;
                //开始拷贝数据
                if (null != CopyFileDic && CopyFileDic.Count() > 0)
                {
                    SysLog.LogMessager.WriteInfo(string.Format("After prepare, CopyFileDic's count is {0}", CopyFileDic.Count()));
                    CalculateTimer.Start();
                    string FileName;
                    foreach (KeyValuePair<string, string> item in CopyFileDic)
                    {
                        // A cancel during copying stops at once, and no result is recorded for the
                        // files left in the map.
                        if (threadBreak == true)
                            break;
                        CurrentItem++;
                        FileName = new System.IO.FileInfo(item.Value.ToString()).Name;
                        base.OnFileProgressMessageEvent("MSG_COM_Copying_File", FileName);
                        base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                        // Each device file is checked again at copy time. A file that has gone
                        // missing since preparation is recorded as an unknown-error failure.
                        if (pod.FileSystem.FileExists(item.Key.ToString()))
                        {
                            pod.FileSystem.CopyFileFromDevice(item.Key.ToString(), item.Value.ToString());
                            successCount++;
                            ResultList.MediaSuccessCount++;
                            ResultList.RecordReult(FileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                        }
                        else
                        {
                            faildCount++;
                            ResultList.MediaFaildCount++;
                            ResultList.RecordReult(FileName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                        }

                    }
                }
                // Unregistered copies store this run's success count under the device serial
                // number, which feeds later limit checks.
                if (software.IsNeedRegister && software.IsRegister == false)
                {
                    DeviceRegInfo devreginfo = DeviceRegInfo.getInstence();
                    devreginfo.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }


                base.OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                //拷贝完成
                base.OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString());

            }
            // The handlers are detached even when the copy loop was skipped, so none stay attached
            // after the task ends.
            pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
            base.EndSync();
        }

        #endregion

        #region 私有方法
        /// <summary>
        /// Fills CopyFileDic with device paths mapped to local target paths. Recordings whose file
        /// does not exist on the device are skipped without a result entry.
        /// </summary>
        private void PrepareTrack(ref Dictionary<string, string> CopyFileDic)
        {

            base.OnFileProgressMessageEvent("MSG_COM_Detect_Data");
            base.OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");
            string TargetFile = "";
            TotalItem = ExportRecording.Count();
            CurrentItem = 0;
            System.IO.DriveInfo ParentDriverInfo = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(ExportPath));
            long AvailableSpace = 0;
            long QueuedSize = 0;
            base.OnProgressTextBoxEvent("MSG_COM_Copying_files");
            int Cnt = 0;
            foreach (RecordingEntry item in ExportRecording)
            {
                // Free space is reduced by the sizes already queued. With 1000 MB free, 600 MB
                // queued and a 500 MB item, only 400 MB remains, so the out-of-space branch runs.
                AvailableSpace = ParentDriverInfo.AvailableFreeSpace - QueuedSize;
                if (AvailableSpace > item.Sizelength)
                {
                    // Cancellation is checked only when the item fits. A too-large item goes to
                    // the out-of-space branch even after a cancel.
                    if (threadBreak == true)
                        break;
                    CurrentItem++;

                    #region

                    base.OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", item.Name);
                    base.OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);
                    try
                    {
                        if (pod.FileSystem.FileExists(System.IO.Path.Combine(pod.FileSystem.DriveLetter, item.Path)))
                        {

                            //生成文件名称
                            string filepath = item.Path;
                            // This keeps the extension including its dot, so "x/abc.m4a" gives
                            // ".m4a". A path without a dot makes Substring(-1) throw, which the
                            // catch records as a failure.
                            string filePath = filepath.Substring(filepath.LastIndexOf('.'));
                            string filename = FileValidate.getInstence().ReplaceSpecialChar(item.Name) + filePath;

                            if (!System.IO.Directory.Exists(ExportPath))
                                System.IO.Directory.CreateDirectory(ExportPath);
                            TargetFile = CommonTools.GetAvailablePath(System.IO.Path.Combine(ExportPath, filename));
                            // Dictionary.Add throws on a repeated device path. The catch then
                            // records the duplicate entry as a failure.
                            CopyFileDic.Add(System.IO.Path.Combine(pod.FileSystem.DriveLetter, item.Path), TargetFile);
                            Cnt = Cnt + 1;
                            // Cnt and QueuedSize grow only when a file is actually queued. Skipped
                            // or failed items do not count toward the limit or the space check.
                            QueuedSize += item.Sizelength;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        faildCount++;
                        ResultList.MediaFaildCount++;
                        ResultList.RecordReult(item.Name, ResultTypeEnum.Error, "MSG_TranResult_Failed_Unknown_Erorr", null);
                    }
                    #endregion;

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
                        // The limit counts queued files rather than copied ones. With ExportNum 5
                        // and DeviceExportNum 3, preparation stops after the second queued file.
                        if (!software.IsRegister && this.DeviceExportNum + Cnt >= software.ExportNum) //限制拷贝次数
                        {
                            base.OnProductLimitShowAEvent();
                            break;
                        }
                    }
                }
                else
                {
                    base.OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, ParentDriverInfo.Name);
                    // Every item not yet counted fails, including this one. With 10 items and
                    // CurrentItem 4, faildCount grows by 6, but only this item gets a result
                    // record.
                    this.faildCount += (this.TotalItem - this.CurrentItem);
                    ResultList.MediaFaildCount += (this.TotalItem - this.CurrentItem);
                    ResultList.RecordReult(item.Name, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", ParentDriverInfo.Name);
                    break;
                }
            }

            // transTotalSize is the sum of the device file lengths of all queued entries.
            transTotalSize = CopyFileDic.Select(i => pod.FileSystem.GetFileLength(System.IO.Path.Combine(pod.FileSystem.DriveLetter, i.Key.ToString()))).Sum();
        }

       
        #endregion
    }
}
