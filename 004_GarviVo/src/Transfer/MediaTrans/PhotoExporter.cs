/*
 * Exports the selected device photos in two phases and reports on both. PrepareTrack checks disk
 * space, device files and edition limits, then fills a map from device source path to local target
 * path. The alternative branch instead maps each photo to a file of the same name under a "Home
 * Videos" subfolder. DoProgress then copies each mapped file, optionally adds it to the media
 * library through _trackCOM, and records per-file results and totals. BeforeProgress must succeed
 * first: it starts the device sync and attaches the copy and cancel handlers, which DoProgress
 * detaches before calling EndSync.
 */
using System;
using System.Collections.Generic;
using System.IO;   
using System.Linq;   

using GarviVo.IPodDevice.FileSystems;
using GarviVo.DCIMPhoto;
using GarviVo.CommonEnum;

using iTunesAnalyze.iTunesLibCom;
using GarviVo.CPod;
using GarviVo.IPodDevice;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 导出表示逻辑层
    /// </summary>
    public class PhotoExporter: AbstractProgress
    {
        /// <summary>
        /// Photos chosen for export; each entry's Path and PhotoName drive both the source path and
        /// the target name.
        /// </summary>
        private List<PhotoInfo> ExportPhoto;
        /// <summary>
        /// Destination root folder; DoProgress does nothing if it is null or empty.
        /// </summary>
        private string ExportPath = "";

        /// <summary>
        /// When non-null, each copied file is also passed to AddFileToiTunesLib; it is cleared
        /// after the copy loop.
        /// </summary>
        private TrackCOM _trackCOM;
        /// <summary>
        /// Only its emptiness is tested: non-empty selects the "Home Videos" branch instead of
        /// PrepareTrack.
        /// </summary>
        private string _toiTunes = "";
        /// <summary>
        /// The device is looked up by identify and may be null, in which case BeforeProgress
        /// refuses to start.
        /// </summary>
        public PhotoExporter(string identify, List<PhotoInfo> exportPhoto, string exportPath)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            TransType = TransTypeEnum.Export;

            ExportPhoto = exportPhoto;
            ExportPath = exportPath;
        }

        /// <summary>
        /// Same as the first constructor but also sets the branch flag and the optional library
        /// helper.
        /// </summary>
        public PhotoExporter(string identify, List<PhotoInfo> exportPhoto, string exportPath, string toiTunes, TrackCOM trackCOM)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            DesIdentify = identify;
            TransType = TransTypeEnum.Export;

            ExportPhoto = exportPhoto;
            ExportPath = exportPath;
            this._toiTunes = toiTunes;
            this._trackCOM = trackCOM;
        }

        /// <summary>
        /// Returns false with no device, with a damaged media database (after a popup naming the
        /// device), or when CheckShareExporterInfo fails; only on success are sync and event
        /// handlers started.
        /// </summary>
        protected override bool BeforeProgress()
        {
            if (pod != null)
            {
                if (pod.MediaDamage)
                {
                    OnProgressPopupEvent("MSG_COM_Device_Database_Damaged", ErrorLevelEnum.Error, pod.DeviceInfo.DeviceName);
                    return false;
                }
                if (CheckShareExporterInfo())
                {
                    pod.StartSync();
                    // Instances whose runtime type name ends with "AirSyncImporter" skip the
                    // copy-progress and cancel handlers.
                    if (this.GetType().ToString().EndsWith("AirSyncImporter") == false)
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

        protected override void DoProgress()
        {
            // When this guard fails, nothing is exported, but the handlers are still detached and
            // EndSync still runs below.
            if (pod != null && ExportPhoto != null && !string.IsNullOrEmpty(ExportPath))
            {
                LogMessager.WriteInfo(string.Format("Ready to export {0} photos", ExportPhoto.Count()));
                Dictionary<string, string> CopyFileDic = new Dictionary<string, string>();

                if (String.IsNullOrEmpty(_toiTunes))
                {
                    PrepareTrack(ref CopyFileDic);
                }
                else
                {
                    CopyFileDic.Clear();

                    // In this branch file.Path is used exactly as given, and no free-space or
                    // edition-limit checks are made.
                    var OutputPath = Path.Combine(ExportPath, "Home Videos");
                    if (!Directory.Exists(OutputPath))
                    {
                        Directory.CreateDirectory(OutputPath);
                    }

                    foreach (PhotoInfo file in ExportPhoto)
                    {
                        if (string.IsNullOrEmpty(file.Path))
                        {
                            ignoreCount++;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult("Unknow", ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                        }
                        else
                        {
                            string fileName = "";
                            try
                            {
                                // GetFileName can throw on a path with invalid characters, so the
                                // catch splits the path by hand.
                                fileName = Path.GetFileName(file.Path);
                            }
                            catch (Exception)
                            {
                                // Backslashes become slashes and doubled slashes are collapsed
                                // before taking the last segment, e.g. "Photos\x.jpg" gives
                                // "x.jpg"; a trailing slash leaves an empty name, which is
                                // recorded as ignored below.
                                string path = file.Path.Replace("\\", "/").Replace("//", "/");
                                string[] paths = path.Split('/');
                                if (paths != null && paths.Count() > 0)
                                {
                                    fileName = paths[paths.Length - 1];
                                }
                            }

                            if (string.IsNullOrEmpty(fileName))
                            {
                                ignoreCount++;
                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(file.Path, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                            }
                            else
                            {
                                string sourefile = Path.Combine(OutputPath, fileName);
                                // Dictionary.Add throws if the same file.Path appears twice in
                                // ExportPhoto.
                                CopyFileDic.Add(file.Path, sourefile);
                            }   
                        }
                    }
                }
                // Progress counters are reset because PrepareTrack used them for its analysis
                // pass.
                CurrentItem = 0;
                TotalItem = CopyFileDic.Count;
                if (CopyFileDic != null && CopyFileDic.Count() > 0)
                {
                    LogMessager.WriteInfo(string.Format("After prepare, CopyFileDic's count is {0}", CopyFileDic.Count()));
                    CalculateTimer.Start();
                    // Photos of different device folders can share a target name; one already
                    // written in this run is kept, and the next goes to a free numbered name.
                    HashSet<string> writtenFiles = new HashSet<string>();
                    foreach (var copyfile in CopyFileDic)
                    {
                        string fileName = "";
                        // After a cancel the loop keeps going so every remaining entry is recorded
                        // as ignored instead of being dropped.
                        if (!threadBreak)
                        {
                            CurrentItem++;

                            string targetFile = writtenFiles.Contains(copyfile.Value) ? CommonTools.GetAvailablePath(copyfile.Value) : copyfile.Value;
                            writtenFiles.Add(targetFile);
                            fileName = new FileInfo(targetFile).Name;
                            OnFileProgressMessageEvent("MSG_COM_Copying_File", new object[]{fileName});
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[]{CurrentItem, TotalItem});
                            // The copy and the library add happen only if the source still exists
                            // on the device.
                            if (pod.FileSystem.FileExists(copyfile.Key.ToString()))
                            {
                                pod.FileSystem.CopyFileFromDevice(copyfile.Key.ToString(), targetFile);
                                if (_trackCOM != null)
                                {
                                    _trackCOM.AddFileToiTunesLib(targetFile);
                                }   
                            }

                            successCount++;              
                            ResultList.MediaSuccessCount += 1;                         
                            ResultList.RecordReult(fileName, ResultTypeEnum.Success, "MSG_TranResult_Success", null);
                        }
                        else
                        {
                            ignoreCount++;
                            fileName = new FileInfo(copyfile.Value.ToString()).Name;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled", null);
                        }
                    }
                    // The library helper is released once and a collection forced after all copies
                    // finish.
                    if (_trackCOM != null)
                    {
                        _trackCOM = null;
                        GC.Collect();
                    }
                }

                // For editions that need registration and are unregistered, this run's success
                // count is saved under the device serial number, which feeds the export limit.
                if (software.IsNeedRegister && !software.IsRegister)
                {
                    DeviceRegInfo deviceReginfo = DeviceRegInfo.getInstence();
                    deviceReginfo.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }

                OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                // The four counters are passed in the order success, existing, failed, ignored.
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result", false, new object[] { successCount.ToString(), exsitCount.ToString(), faildCount.ToString(), ignoreCount.ToString() });
            }
            // These removals pair with the handlers attached in BeforeProgress.
            pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            pod.FileSystem.SyncCancelled -= new EventHandler(OnSyncCancelled);
            EndSync();
        }

        /// <summary>
        /// Fills CopyFileDic with device path to unique local path for each exportable photo,
        /// recording missing or failing photos, and stops early on low disk space, cancellation or
        /// an edition limit.
        /// </summary>
        private void PrepareTrack(ref Dictionary<string, string> CopyFileDic)
        {
            OnFileProgressMessageEvent("MSG_COM_Detect_Data", new object[0]);
            OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data", new object[0]);
            string sourcefile = "";

            TotalItem = ExportPhoto.Count();
            CurrentItem = 0;
            // Free space is measured on the volume that holds ExportPath.
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(ExportPath));
            long driveFreeSpace = 0;
            // The sizes of the photos already queued, which nothing has copied yet.
            long queuedBytes = 0;
            OnProgressTextBoxEvent("MSG_COM_Copying_files", new object[0]);
            int addeditemCount = 0;
            foreach (var file in ExportPhoto)
            {
                // Read again for each photo, less what the photos already queued will take.
                driveFreeSpace = drive.AvailableFreeSpace - queuedBytes;
                if (driveFreeSpace > file.PhotoSize)
                {
                    // A cancel ends the loop, leaving later photos unrecorded here.
                    if (!threadBreak)
                    {
                        CurrentItem++;
                        OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", new object[] { file.PhotoName, CurrentItem, TotalItem });
                        OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", new object[] { CurrentItem, TotalItem });
                        try
                        {
                            // The device-relative path is joined to the device drive letter for
                            // both the existence check and the dictionary key.
                            if (pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, file.Path)))
                            {
                                string fPath = file.Path;
                                // The extension starts at the last dot, e.g. "F00/ABCD.JPG" gives
                                // ".JPG"; a path with no dot makes Substring throw, which the
                                // catch records as a failure.
                                string exten = fPath.Substring(fPath.LastIndexOf('.'));

                                // The target name comes from PhotoName with special characters
                                // replaced, not from the device file name.
                                string file_name = FileValidate.getInstence().ReplaceSpecialChar(file.PhotoName) + exten;
                                string file_path = ExportPath;
                                if (!Directory.Exists(file_path))
                                {
                                    Directory.CreateDirectory(file_path);
                                }
                                // The combined target path is passed through
                                // CommonTools.GetAvailablePath and its result becomes the
                                // dictionary value.
                                sourcefile = CommonTools.GetAvailablePath(Path.Combine(file_path, file_name));
                                CopyFileDic.Add(Path.Combine(pod.FileSystem.DriveLetter, file.Path), sourcefile);                               
                                addeditemCount++;
                                queuedBytes += file.PhotoSize;
                            }
                            else
                            {
                                ignoreCount++;
                                ResultList.MediaIgnoreCount += 1;
                                ResultList.RecordReult(file.PhotoName, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Not_Existed", null);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

                            faildCount++;
                            ResultList.MediaFaildCount += 1;
                            ResultList.RecordReult(file.PhotoName, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Unknown_Erorr", null);
                        }

                        // The limit checks run after the photo is queued, so the photo that
                        // reaches the limit is still exported.
                        if (software.ProgramBaseInfo.AppType == ProgramType.IAP_STD)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                OnProductLimitUpdateEvent();
                                break;
                            }
                        }
                        else
                        {
                            // For example, with ExportNum 20 and DeviceExportNum 17, the loop
                            // stops once the third photo is queued, since 3 + 17 >= 20.
                            if (software.IsRegister == false && addeditemCount + this.DeviceExportNum >= software.ExportNum)
                            {
                                OnProductLimitShowAEvent();
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, drive.Name);
                    // All photos not yet counted, including this one, become failures, e.g.
                    // TotalItem 10 and CurrentItem 3 adds 7.
                    faildCount += TotalItem - CurrentItem;
                    // Adds this shortfall, not the running total of failures.
                    ResultList.MediaFaildCount += TotalItem - CurrentItem;
                    ResultList.RecordReult(file.PhotoName, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", new object[] { drive.Name });
                    break;
                }
            }

            // The total size to transfer is the sum of the queued source file lengths read from
            // the device.
            transTotalSize = CopyFileDic.Select(i =>
            {
                return pod.FileSystem.GetFileLength(Path.Combine(pod.FileSystem.DriveLetter, i.Key.ToString()));
            }).Sum();
        }
    }
}
