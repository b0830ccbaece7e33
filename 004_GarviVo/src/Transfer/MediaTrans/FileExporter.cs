using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using GarviVo.IPodDevice;
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers.Purchases;

using ToolsHelper.Tool;
using ToolsHelper.SysLog;

using GarviVo.CommonEnum;

namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// File exporter
    /// </summary>
    public class FileExporter : AbstractProgress
    {
        private List<Track> ExportTrack = null;
        private string ExportPath = "";
        private bool? SupportClassify = null;
        public FileExporter(string identify, List<Track> exportTrack, string exportPath)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            TransType = TransTypeEnum.Export;

            this.ExportTrack = exportTrack;
            this.ExportPath = exportPath;
            this.SupportClassify = null;
        }

        public FileExporter(string identify, List<Track> exportTrack, string exportPath, bool? supportClassify)
        {
            pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this.DesIdentify = identify;
            TransType = TransTypeEnum.Export;

            this.ExportTrack = exportTrack;
            this.ExportPath = exportPath;
            this.SupportClassify = supportClassify;
        }

        /// <summary>
        /// 预加载
        /// </summary>
        /// <returns></returns>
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

                    if (this.GetType().ToString().EndsWith("AirSyncImporter") == false)
                    {
                        pod.FileSystem.FileCopyProgress += this.OnFileCopyProgress;
                        pod.FileSystem.SyncCancelled += this.OnSyncCancelled;
                    }

                    return true;
                }

                return false;
            }

            return false;
        }

        protected override void DoProgress()
        {


            if (pod != null && ExportTrack != null && !string.IsNullOrEmpty(this.ExportPath))
            {
                DriveInfo driveInfo = new DriveInfo(ExportPath);
                long freeSpaceSize = driveInfo.TotalFreeSpace;
                LogMessager.WriteDebug(string.Format("Drive {0} freesize is {1}", driveInfo.Name, freeSpaceSize));

                Dictionary<string, string> dicCopyFile = new Dictionary<string, string>();
                PrepareTrack(ref dicCopyFile);
                CurrentItem = 0;
                if (dicCopyFile != null && dicCopyFile.Count() > 0)
                {
                    //强加传输过程中的计时
                    CalculateTimer.Start();

                    //3.begin transfer

                    foreach (var item in dicCopyFile)
                    {
                        string fileName = "";
                        if (threadBreak == false)
                        {
                            CurrentItem++;
                            fileName = new FileInfo(item.Value.ToString()).Name;
                            OnFileProgressMessageEvent("MSG_COM_Copying_File", fileName);
                            OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                            //Copy file
                            LogMessager.WriteDebug(string.Format("Source path is {0},Target path is {1}", item.Key.ToString(), item.Value.ToString()));
                            if (pod.FileSystem.FileExists(item.Key.ToString()))
                            {
                                #region 获取文件的相关信息写入日志
                                if (!pod.DeviceInfo.IsIosDevice)
                                {
                                    StringBuilder sbBuilder = new StringBuilder();
                                    FileInfo fileInfo = new FileInfo(item.Key.ToString());
                                    if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                    {
                                        sbBuilder.Append("ReadOnly ");
                                    }
                                    else
                                    {
                                        sbBuilder.Append("Non-ReadOnly ");
                                    }

                                    if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                                    {
                                        sbBuilder.Append("Hide");
                                    }
                                    else
                                    {
                                        sbBuilder.Append("Non-Hide");
                                    }

                                    LogMessager.WriteDebug(string.Format("File Attributes of {0} is {1}", item.Key.ToString(), sbBuilder.ToString()));
                                }
                                long fileSize = pod.FileSystem.GetFileLength(item.Key.ToString());
                                LogMessager.WriteDebug(string.Format("Filesize of {0} is {1}", item.Key.ToString(), fileSize.ToString()));
                                #endregion

                                #region 记录文件拷贝函数调用和返回的时间
                                LogMessager.WriteDebug("Call CopyFileFromDevice start.");

                                //重名因MTP传输的文件名无法识别扩展名，导致传到硬盘变成无扩展名的文件
                                string targetFilePath = CommonTools.GetAvailablePath(item.Value);
                                pod.FileSystem.CopyFileFromDevice(item.Key.ToString(), targetFilePath);
                                LogMessager.WriteDebug("Call CopyFileFromDevice end.");
                                #endregion
                            }
                            else
                            {
                                LogMessager.WriteDebug(string.Format("File {0} not exsit.", item.Key.ToString()));
                            }

                            successCount++;
                            ResultList.MediaSuccessCount += 1;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Success, "MSG_TranResult_Success");
                        }
                        else
                        {
                            ignoreCount++;
                            fileName = new FileInfo(item.Value.ToString()).Name;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(fileName, ResultTypeEnum.Failed, "MSG_TranResult_Cancelled");
                        }
                    }
                }


                #region 5.0 or previous ini file only accept susseccful count when tranfer complete
                if (software.IsNeedRegister && !software.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo reg = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    reg.WriteIniExportNumByKey(pod.DeviceInfo.SerialNumber, successCount);
                }
                #endregion

                OnProgressTextBoxEvent("MSG_COM_Transfer_Completed", null);
                OnFileProgressCompleteEvent("MSG_COM_Transfer_Result",
                                     false,
                                     successCount.ToString(), exsitCount.ToString(),
                                     faildCount.ToString(), ignoreCount.ToString());
            }

            pod.FileSystem.FileCopyProgress -= this.OnFileCopyProgress;
            pod.FileSystem.SyncCancelled -= this.OnSyncCancelled;
            EndSync();

        }

        //Tell operators the status of file
        private void PrepareTrack(ref Dictionary<string, string> CopyFileDic)
        {
            OnFileProgressMessageEvent("MSG_COM_Detect_Data");
            OnProgressTextBoxEvent("MSG_COM_Detecting_Database_Data");

            string exportPath = "";
            TotalItem = ExportTrack.Count();
            CurrentItem = 0;
            DriveInfo exportDrive = new DriveInfo(Path.GetPathRoot(ExportPath));
            long freeSpaceSize = 0;
            // The sizes of the tracks already queued, which nothing has copied yet.
            long queuedBytes = 0;
            OnProgressTextBoxEvent("MSG_COM_Copying_files");
            Int32 exportNumber = 0;
            foreach (var track in ExportTrack)
            {
                freeSpaceSize = exportDrive.AvailableFreeSpace - queuedBytes;
                if (freeSpaceSize > track.FileSize.ByteCount)
                {
                    if (threadBreak)
                    {
                        break;
                    }

                    CurrentItem++;
                    OnFileProgressMessageEvent("MSG_COM_Analyzing_File_With_Name", track.Title, CurrentItem, TotalItem);
                    OnFileTotalProgressMessageEvent("MSG_COM_Total_Progress", CurrentItem, TotalItem);

                    try
                    {
                        if (pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, track.FilePath)))
                        {
                            #region 取文件的扩展名并生成导出路径
                            string fullName = track.FilePath;
                            string extention = fullName.Substring(fullName.LastIndexOf('.'));
                            //有时拿到的track文件名为空		Title = "      " string	

                            string fileName = FileValidate.getInstence().ReplaceSpecialChar(track.Title);
                            fileName = fileName.Length > 30 ? fileName.Substring(0, 30) : fileName;
                            fileName = fileName + extention; //重名的 2013-07-31

                            if (SupportClassify == true)
                            {
                                #region 分类时的输出目录，以Genre/Artist/Album三级目录
                                string genre = FileValidate.getInstence().ReplaceSpecialChar(track.MediaTypeName);
                                genre = genre.Length > 30 ? genre.Substring(0, 30) : genre;

                                string artist = FileValidate.getInstence().ReplaceSpecialChar(track.Artist);
                                artist = artist.Length > 30 ? artist.Substring(0, 30) : artist;

                                string album = FileValidate.getInstence().ReplaceSpecialChar(track.Album);
                                album = album.Length > 30 ? album.Substring(0, 30) : album;

                                if (string.IsNullOrEmpty(genre))
                                {
                                    genre = "Unknowm MediaType";
                                }

                                if (string.IsNullOrEmpty(artist))
                                {
                                    artist = "Unknown Artist";
                                }

                                if (string.IsNullOrEmpty(album))
                                {
                                    album = "Unknown Album";
                                }

                                exportPath = Path.Combine(ExportPath, genre);
                                exportPath = Path.Combine(exportPath, artist);
                                exportPath = Path.Combine(exportPath, album);
                                #endregion
                            }
                            else
                            {
                                exportPath = ExportPath;
                            }

                            //0x0080	The file name, directory name, or volume label syntax is incorrect.
                            //如果每Artist和Album等任一部分超过224字符，都会出现问题、需要拷贝
                            string exportFilePath = Path.Combine(exportPath, fileName);
                            //deal with pathtoolong & make sure length less than 255
                            if (exportFilePath.Length > 255)
                            {
                                exportFilePath = Path.Combine(this.ExportPath, fileName.Trim());
                            }

                            //create directory when need
                            if (!Directory.Exists(exportPath))
                            {
                                Directory.CreateDirectory(exportPath);
                            }

                            //rename same filename 2013-07-31 
                            exportPath = CommonTools.GetAvailablePath(exportFilePath);

                            //4. prepare each track and add copy file item to dictionay
                            CopyFileDic.Add(Path.Combine(pod.FileSystem.DriveLetter, track.FilePath), exportPath);
                            exportNumber++;
                            queuedBytes += track.FileSize.ByteCount;
                            #endregion
                        }
                        else
                        {
                            ignoreCount++;
                            ResultList.MediaIgnoreCount += 1;
                            ResultList.RecordReult(track.Title, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Not_Existed");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        faildCount++;
                        ResultList.MediaFaildCount += 1;
                        ResultList.RecordReult(track.Title, ResultTypeEnum.Ignore, "MSG_TranResult_Failed_Unknown_Erorr");
                    }

                    //registration
                    //per version has one different config.
                    //ex01: BIN software left export num 17, per export is 4 file. it'll loose control, just export 17 files.
                    //ex02: BIN software left export num 18, per export is 4 file. it could export 4 files completely
                    if (this.software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.iBackupper)
                    {
                        if (this.software.CheckSoftwareIsNotSupportiTunes()) continue;

                        OnProductLimitUpdateEvent();
                        break;
                    }
                    else
                    {
                        if (!this.software.IsRegister)
                        {
                            if (exportNumber + this.DeviceExportNum < this.software.ExportNum) continue;

                            OnProductLimitShowAEvent();
                            break;
                        }
                    }
                }
                else
                {
                    OnProgressPopupEvent("MSG_TranResult_Failed_Driver_OutofSpace", ErrorLevelEnum.Error, new[] { exportDrive.Name });

                    faildCount += (TotalItem - CurrentItem);
                    ResultList.MediaFaildCount += (TotalItem - CurrentItem); // the files of this step, not the running total
                    ResultList.RecordReult(track.Title, ResultTypeEnum.Error, "MSG_TranResult_Failed_Driver_OutofSpace", new[] { exportDrive.Name });
                    break;
                }
            }

            transTotalSize = CopyFileDic.Select(i =>
            {
                return pod.FileSystem.GetFileLength(Path.Combine(pod.FileSystem.DriveLetter, i.Key.ToString()));
            }).Sum();
        }
    }
}
