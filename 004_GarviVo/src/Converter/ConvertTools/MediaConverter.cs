/*
 * Decides which media files a connected player needs converted, queues them, and converts them one
 * at a time through an asynchronous FFmpeg encoder. Callers first pass paths to CheckDeviceConvert
 * or CreateConvertInfo, which probe each file with GetMediaInfo and enqueue it in
 * ConvertDescrQueue. ConvertMedia then sums the durations for progress and starts only the first
 * item. Each finished encode arrives in ConvEnc_OnEncodeFinished, which records the result, embeds
 * the thumbnail as cover art, renames ringtones and starts the next item, so the queue is drained
 * by a chain of callbacks rather than a loop. The queue, the counters and the cancel flag live on
 * the one shared instance, and ReInit resets them between runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using GarviVo.Converter.DeviceConfig;
using GarviVo.Converter.FFMPEGEncoderAsync;
using GarviVo.Converter.MediaEntity;
using GarviVo.Converter.MediaInfo;
using GarviVo.Transfer.MediaTrans;
using GarviVo.CommonEnum;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;

namespace GarviVo.Converter.ConvertTools
{

    /// <summary>
    /// 
    /// Summary description for MediaConverter.
    /// 
    /// </summary>
    public class MediaConverter
    {

        #region 事件委托

        /// <summary>
        /// 
        /// Delegate of progress event.
        /// 
        /// </summary>
        public delegate void EncodeProgressHandler(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue);

        /// <summary>
        /// Raised once per item after its result is recorded; for a successful ringtone,
        /// EncodedMediaPath is already the renamed .m4r path.
        /// </summary>
        public delegate void EncodeFinishedHandler(Boolean Success, string EncodedMediaPath, string ThumbnailPath, string EncodingLog);

        /// <summary>
        /// Raised when the cache drive is short of space, after which the converting thread blocks
        /// on _EventSemaphore until the handler's side answers through IsChangeCachePath.
        /// </summary>
        public delegate void EncodePopupHandler(string messID, ErrorLevelEnum errLevel, params Object[] parms);

        /// <summary>
        /// Receives the 1-based index of the item being started and the total item count, in that
        /// order.
        /// </summary>
        public delegate void EncodeTotalProgressHandler(string MessID, params Object[] parms);

        /// <summary>
        /// Receives the success, failure and cancel counts; the cancel count is not tallied but
        /// derived as whatever is left of TotalItemCount after the other two.
        /// </summary>
        public delegate void AllEncodeFinishedHandler(string messID, params Object[] parms);

        /// <summary>
        /// Fired with zero item progress just before each item starts, then relayed from the
        /// encoder's own reports while that item encodes.
        /// </summary>
        public event EncodeProgressHandler EncodeProgressEvent;

        public event EncodeFinishedHandler EncodeFinishedEvent;

        public event EncodePopupHandler EncodePopupEvent;

        public event EncodeTotalProgressHandler EncodeTotalProgressEvent;

        public event AllEncodeFinishedHandler AllEncodeFinishedEvent;
        #endregion 事件委托

        #region 静态变量和公共属性值
        /// <summary>
        /// Created on the first getInstence call and returned by every later call.
        /// </summary>
        private static MediaConverter _instence = null;

        /// <summary>
        /// Device last passed to CheckDeviceConvert; it is replaced, together with DeviceMediaDisc,
        /// only when a device with a different serial number arrives.
        /// </summary>
        private IPod ipod = null;

        /// <summary>
        /// Codec support, bitrate ceilings, maximum video size and screen size for the current
        /// device family; read by the need-to-convert checks, the parameter builder and
        /// CalculateMediaSize.
        /// </summary>
        private DeviceEntity DeviceMediaDisc = null;

        /// <summary>
        /// 
        /// Queue for Media need to convert.
        /// 
        /// </summary>
        public Queue<MediaFile> ConvertDescrQueue = new Queue<MediaFile>();

        //ffmepeg Encoder
        private ConvertEncoder ConvEnc = null;

        //Convert Configuration
        private ConfigPlist config = null;

        //Ringtone Convert Configuration
        private RingtoneConfigPlist ringtoneConfig = null;

        /// <summary>
        /// Output folder for encoded files. ConverterSingleMedia fills it from the app data folder
        /// when empty and appends a ConvertCache subfolder, so its value can change once the first
        /// item starts.
        /// </summary>
        public string ConvertTempPath;

        //Convert Progress Para
        private int TotalItemCount = 0;
        /// <summary>
        /// Incremented as each item starts, including the pass that only handles a cancel.
        /// </summary>
        private int CurrentItemCount = 0;
        /// <summary>
        /// Sum of queued item durations in whole seconds; it is the denominator of every overall
        /// percentage.
        /// </summary>
        private long TotalDatetime = 0;
        /// <summary>
        /// Seconds credited so far. Each item's full duration (its clip length for a ringtone) is added just before it is encoded,
        /// so during an encode this already includes the current item, and the progress handler
        /// subtracts that item's remaining time.
        /// </summary>
        private long CurrCompleteDatetime = 0;

        /// <summary>
        /// Per-run tallies updated in ConvEnc_OnEncodeFinished; CancelCount is computed from the
        /// other two rather than counted.
        /// </summary>
        private int SuccessCount = 0;
        private int FaildCount = 0;
        private int CancelCount = 0;

        public Object[] completeParms;

        /// <summary>
        /// Set by ConverterCancel and read only when the next item is about to start, so an encode
        /// already running finishes and is counted normally.
        /// </summary>
        private bool ConvertCancel = false;

        /// <summary>
        /// 
        /// Converted Item File Path
        /// 
        /// </summary>
        public List<string> OutputPathList = new List<string>();

        /// <summary>
        /// 
        /// No Free Space, standby for restart convert and change convert cache path
        /// 
        /// </summary>
        public bool? IsChangeCachePath = null;

        //Event Semaphore, standby for restart convert and change convert cache path
        public AutoResetEvent _EventSemaphore = new AutoResetEvent(false);

        /// <summary>
        /// Chosen per run in ConvertMedia. It selects the .m4a output, low-quality AAC parameters,
        /// trimming through ConvertStart and ConvertLength, and the final rename to .m4r.
        /// </summary>
        public Boolean IsRingtone;
        /// <summary>
        /// Per-file outcomes are recorded here under a message key; skip and failure counts are
        /// also incremented on it.
        /// </summary>
        protected ResultSingleton ResultList = ResultSingleton.getInstence();
        #endregion

        #region 私有构造方法
        /// <summary>
        /// Private so that instances come only from getInstence.
        /// </summary>
        private MediaConverter()
        {

        }
        #endregion

        #region 单例创建对象方法
        /// <summary>
        /// 
        /// 创建类的唯一实例
        /// 
        /// </summary>
        /// <returns></returns>
        public static MediaConverter getInstence()
        {
            // The first call creates the instance, but ConvEnc stays null until ReInit runs, so
            // ReInit must be called before ConvertMedia attaches its handlers.
            if (_instence == null)
            {
                _instence = new MediaConverter();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        #region 重新初始化事件
        /// <summary>
        /// 重新初始化事件
        /// </summary>
        public void ReInit()
        {
            // Empties any leftover queue and resets every per-run counter and flag; once created,
            // the encoder is kept across runs.
            if (ConvertDescrQueue.Length > 0)
                ConvertDescrQueue.InitQueue();

            if (ConvEnc == null)
                ConvEnc = new ConvertEncoder();

            OutputPathList.Clear();
            TotalItemCount = 0;
            CurrentItemCount = 0;
            TotalDatetime = 0;
            CurrCompleteDatetime = 0;
            SuccessCount = 0;
            FaildCount = 0;
            CancelCount = 0;
            // Null means no answer to an out-of-space prompt is pending.
            IsChangeCachePath = null;
            ConvertCancel = false;
            IsRingtone = false;
            GC.Collect();
        }
        #endregion

        #endregion

        #region 外部公开方法
        /// <summary>
        /// 
        /// Convert Media
        /// 
        /// </summary>
        public void ConvertMedia(string FolderPath, Boolean isRingtone)
        {
            // Starts a run by storing the output folder, attaching the encoder handlers, sizing
            // the run and starting only the first item; ConvEnc_OnEncodeFinished starts each
            // remaining item.
            LogMessager.WriteDebug("ConvertMedia method enter");
            ConvertTempPath = FolderPath;

            //attach event to ConvEnc
            ConvEnc.OnEncodeProgress -= new EncodeProgressEventHandler(ConvEnc_OnEncodeProgress);
            ConvEnc.OnEncodeFinished -= new EncodeFinishedEventHandler(ConvEnc_OnEncodeFinished);
            ConvEnc.OnEncodeProgress += new EncodeProgressEventHandler(ConvEnc_OnEncodeProgress);
            // These handlers are removed in ConvEnc_OnEncodeFinished when the queue is found empty
            // after an item finishes.
            ConvEnc.OnEncodeFinished += new EncodeFinishedEventHandler(ConvEnc_OnEncodeFinished);

            MediaFile mediaFile = null;

            // With an empty queue nothing is started and no completion event is raised.
            if (ConvertDescrQueue.Length > 0)
            {
                IsRingtone = isRingtone;
                if (!IsRingtone)
                {
                    // Non-ringtone runs read format, sizing and quality from the device config.
                    // The ringtone branch passes null instead, which ConverterSingleMedia never
                    // reads while IsRingtone is true.
                    config = new ConfigPlist(ipod);
                    // Totals must be taken before the first DeQueue because GetTotalDateTime only
                    // walks the items still queued.
                    TotalDatetime = GetTotalDateTime();
                    TotalItemCount = ConvertDescrQueue.Length;

                    //Start convert first media file
                    mediaFile = ConvertDescrQueue.DeQueue();
                    // At the start CurrCompleteDatetime is 0, so with a TotalDatetime of 300 the
                    // overall schedule is floor(0 / 300 * 100) = 0.
                    double schedule = Math.Floor(Convert.ToDouble(CurrCompleteDatetime) / Convert.ToDouble(TotalDatetime) * 100);
                    if (EncodeProgressEvent != null)
                        EncodeProgressEvent.Invoke(Path.GetFileName(mediaFile.Path), 0, Convert.ToInt64(mediaFile.ConvertLength), CurrCompleteDatetime, TotalDatetime, 0.00, schedule);
                    ConverterSingleMedia(mediaFile, config);
                }
                else
                {
                    // The ringtone settings must exist before GetRingtoneTotalDateTime runs,
                    // because it reads them to set every queued item's trim window.
                    ringtoneConfig = new RingtoneConfigPlist(ipod);
                    TotalItemCount = ConvertDescrQueue.Length;
                    TotalDatetime = GetRingtoneTotalDateTime();

                    //Start convert first media file
                    mediaFile = ConvertDescrQueue.DeQueue();
                    double schedule = Math.Floor(Convert.ToDouble(CurrCompleteDatetime) / Convert.ToDouble(TotalDatetime) * 100);
                    if (EncodeProgressEvent != null)
                        EncodeProgressEvent.Invoke(Path.GetFileName(mediaFile.Path), 0, Convert.ToInt64(mediaFile.ConvertLength), CurrCompleteDatetime, TotalDatetime, 0.00, schedule);
                    ConverterSingleMedia(mediaFile, null);
                }

            }

            LogMessager.WriteDebug("ConvertMedia method out");
        }

        /// <summary>
        /// Check device convert max limit
        /// </summary>
        /// <returns>是否</returns>
        public Boolean CheckDeviceConvert(IPod pod, string mediapath, Boolean ConvertVideo, Boolean ConvertAudio, Boolean SupportVideo, Boolean SupportAudio)
        {
            // Returns whether the file exceeds what the device plays. The file is queued only when
            // that is true and both of the caller's flags for its media type hold; otherwise it is
            // recorded as skipped. The return value stays true for a skipped file.
            LogMessager.WriteDebug("CheckDeviceConvert method enter");

            Boolean IsNeedConvert = false;

            //初始化设备实体
            if (ipod == null || ipod.DeviceInfo.SerialNumber != pod.DeviceInfo.SerialNumber)
            {
                // The device entity is rebuilt only when the serial number changes, so repeated
                // calls for the same player reuse the cached limits.
                ipod = pod;
                DeviceMediaDisc = new DeviceEntity(pod.DeviceInfo.Family);
            }

            // A missing file returns false and records no result.
            if (DeviceMediaDisc != null && File.Exists(mediapath))
            {
                MediaFile mediaFile = null;
                LogMessager.WriteDebug(string.Format("GetMediaInfo start, mediapath is {0}", mediapath));
                try
                {
                    // A probe exception is logged and then handled like a null result, so the
                    // method returns false and records nothing.
                    mediaFile = GetMediaInfo(mediapath);
                }
                catch (Exception e)
                {
                    LogMessager.WriteDebug(string.Format("GetMediaInfo exception is {0}", e.Message));
                }
                LogMessager.WriteDebug("GetMediaInfo end");

                if (mediaFile != null)
                {
                    LogMessager.WriteDebug("mediaFile is not null");
                    // For H264 and MPEG4, conversion is needed when the device lacks that codec,
                    // when either dimension exceeds the device maximum, or when the video bitrate
                    // exceeds that codec's ceiling. For example, a 1280x720 H264 file on a device
                    // with a 640x480 maximum needs conversion whatever its bitrate.
                    if (mediaFile.MediaType == MediaTypeEnum.Video)
                    {
                        if (mediaFile.VideoFormat == MediaFormatEnum.H264)
                        {
                            if (!DeviceMediaDisc.IsSupportH264)
                            {
                                IsNeedConvert = true;
                            }
                            else
                            {
                                if (DeviceMediaDisc.VideoMaxWidth < mediaFile.Width || DeviceMediaDisc.VideoMaxHeight < mediaFile.Height)
                                {
                                    IsNeedConvert = true;
                                }
                                else if (DeviceMediaDisc.H264VideoMaxBitrate < mediaFile.VideoBitRate)
                                {
                                    IsNeedConvert = true;
                                }
                            }
                        }
                        else if (mediaFile.VideoFormat == MediaFormatEnum.MPEG4)
                        {
                            if (!DeviceMediaDisc.IsSupportMPEG4)
                            {
                                IsNeedConvert = true;
                            }
                            else
                            {
                                if (DeviceMediaDisc.VideoMaxWidth < mediaFile.Width || DeviceMediaDisc.VideoMaxHeight < mediaFile.Height)
                                {
                                    IsNeedConvert = true;
                                }
                                else if (DeviceMediaDisc.MPEG4VideoMaxBitrate < mediaFile.VideoBitRate)
                                {
                                    IsNeedConvert = true;
                                }
                            }
                        }
                        else
                        {
                            // Other video codecs are checked only against the size limits, not
                            // against codec support or bitrate.
                            if (DeviceMediaDisc.VideoMaxWidth < mediaFile.Width || DeviceMediaDisc.VideoMaxHeight < mediaFile.Height)
                            {
                                IsNeedConvert = true;
                            }
                            else
                            {
                                IsNeedConvert = false;
                            }
                        }
                    }
                    else if (mediaFile.MediaType == MediaTypeEnum.Audio)
                    {
                        // Audio follows the same pattern, with one bitrate ceiling shared by MP
                        // and AAC; any other audio format is reported as needing no conversion.
                        if (mediaFile.AudioFormat == MediaFormatEnum.MP)
                        {
                            if (!DeviceMediaDisc.IsSupportMP3)
                            {
                                IsNeedConvert = true;
                            }
                            else
                            {
                                if (DeviceMediaDisc.AudioMaxBitrate < mediaFile.AudioBitRate)
                                {
                                    IsNeedConvert = true;
                                }
                            }
                        }
                        else if (mediaFile.AudioFormat == MediaFormatEnum.AAC)
                        {
                            if (!DeviceMediaDisc.IsSupportAAC)
                            {
                                IsNeedConvert = true;
                            }
                            else
                            {
                                if (DeviceMediaDisc.AudioMaxBitrate < mediaFile.AudioBitRate)
                                {
                                    IsNeedConvert = true;
                                }
                            }
                        }
                        else
                        {
                            IsNeedConvert = false;
                        }
                    }
                    else
                    {
                        // Any other media type, Ringtone and Unknown included, is reported as not
                        // needing conversion.
                        IsNeedConvert = false;
                    }

                    if (IsNeedConvert)
                    {
                        LogMessager.WriteDebug(string.Format( "IsNeedConvert is {0}" , @"True"));
                        // Both flags must be true: SupportVideo and ConvertVideo for video,
                        // SupportAudio and ConvertAudio for audio. The nested branches only copy
                        // the convert flag through when support is on.
                        Boolean IsConvert = false;
                        if (mediaFile.MediaType == MediaTypeEnum.Video)
                        {
                            IsConvert = ConvertVideo;
                            if (SupportVideo)
                            {
                                if (IsConvert != false)
                                {
                                    IsConvert = true;
                                }
                                else
                                {
                                    IsConvert = false;
                                }
                            }
                            else
                            {
                                IsConvert = false;
                            }
                        }
                        else if (mediaFile.MediaType == MediaTypeEnum.Audio || mediaFile.MediaType == MediaTypeEnum.Ringtone)
                        {
                            IsConvert = ConvertAudio;
                            if (SupportAudio)
                            {
                                if (IsConvert != false)
                                {
                                    IsConvert = true;
                                }
                                else
                                {
                                    IsConvert = false;
                                }
                            }
                            else
                            {
                                IsConvert = false;
                            }
                        }

                        if (IsConvert)
                        {
                            LogMessager.WriteDebug(string.Format("mediaFile info: AudioBitRate is {0}, AudioFormat is {1}, BitRate is {2}, ConvertLength is {3}, DAR is {4}, Duration is {5}, FrameRate is {6}, MediaType is {7}, Path is {8}, RawAudioFormat is {9}, RawVideoFormat is {10}, SamplingRate is {11}, SAR is {12}, TotalFrames is {13}, VideoBitRate is {14}, VideoFormat is {15}, Width is {16}, Height is {17}, ConvertStart is {18}", mediaFile.AudioBitRate, mediaFile.AudioFormat.ToString(), mediaFile.BitRate, mediaFile.ConvertLength, mediaFile.DAR, mediaFile.Duration, mediaFile.FrameRate, mediaFile.MediaType.ToString(), mediaFile.Path, mediaFile.RawAudioFormat, mediaFile.RawVideoFormat, mediaFile.SamplingRate, mediaFile.SAR, mediaFile.TotalFrames, mediaFile.VideoBitRate, mediaFile.VideoFormat, mediaFile.Width, mediaFile.Height, mediaFile.ConvertStart));
                            LogMessager.WriteDebug("Allow add convert Queue -- in CheckDeviceConvert method");
                            LogMessager.WriteDebug(string.Format("Device support: AudioMaxBitrate is {0}, H264AudioFormat is {1}, H264AudioMaxBitrate is {2}, H264VideoMaxBitrate is {3}, IPodFamilyType is {4}, IsSupportAAC is {5}, IsSupportH264 is {6}, IsSupportMP3 is {7}, IsSupportMPEG4 is {8}, MPEG4AudioFormat is {9}, MPEG4AudioMaxBitrate is {10}, MPEG4VideoMaxBitrate is {11}, ScreenHeight is {12}, ScreenWidth is {13}, VideoMaxHeight is {14}, VideoMaxWidth is {15}", DeviceMediaDisc.AudioMaxBitrate, DeviceMediaDisc.H264AudioFormat.ToString(), DeviceMediaDisc.H264AudioMaxBitrate, DeviceMediaDisc.H264VideoMaxBitrate, DeviceMediaDisc.IPodFamilyType, DeviceMediaDisc.IsSupportAAC, DeviceMediaDisc.IsSupportH264, DeviceMediaDisc.IsSupportMP3, DeviceMediaDisc.IsSupportMPEG4, DeviceMediaDisc.MPEG4AudioFormat, DeviceMediaDisc.MPEG4AudioMaxBitrate, DeviceMediaDisc.MPEG4VideoMaxBitrate, DeviceMediaDisc.ScreenHeight, DeviceMediaDisc.ScreenWidth, DeviceMediaDisc.VideoMaxHeight, DeviceMediaDisc.VideoMaxWidth));

                            // The queued MediaFile keeps the probed values, whose Duration,
                            // ConvertStart and ConvertLength later drive the totals, trimming and
                            // the free-space estimate.
                            ConvertDescrQueue.EnQueue(mediaFile);
                        }
                        else
                        {
                            LogMessager.WriteDebug(string.Format("mediaFile info: AudioBitRate is {0}, AudioFormat is {1}, BitRate is {2}, ConvertLength is {3}, DAR is {4}, Duration is {5}, FrameRate is {6}, MediaType is {7}, Path is {8}, RawAudioFormat is {9}, RawVideoFormat is {10}, SamplingRate is {11}, SAR is {12}, TotalFrames is {13}, VideoBitRate is {14}, VideoFormat is {15}, Width is {16}, Height is {17}, ConvertStart is {18}", mediaFile.AudioBitRate, mediaFile.AudioFormat.ToString(), mediaFile.BitRate, mediaFile.ConvertLength, mediaFile.DAR, mediaFile.Duration, mediaFile.FrameRate, mediaFile.MediaType.ToString(), mediaFile.Path, mediaFile.RawAudioFormat, mediaFile.RawVideoFormat, mediaFile.SamplingRate, mediaFile.SAR, mediaFile.TotalFrames, mediaFile.VideoBitRate, mediaFile.VideoFormat, mediaFile.Width, mediaFile.Height, mediaFile.ConvertStart));
                            LogMessager.WriteDebug("Not allow add convert Queue  -- in CheckDeviceConvert method");
                            LogMessager.WriteDebug(string.Format("Device support: AudioMaxBitrate is {0}, H264AudioFormat is {1}, H264AudioMaxBitrate is {2}, H264VideoMaxBitrate is {3}, IPodFamilyType is {4}, IsSupportAAC is {5}, IsSupportH264 is {6}, IsSupportMP3 is {7}, IsSupportMPEG4 is {8}, MPEG4AudioFormat is {9}, MPEG4AudioMaxBitrate is {10}, MPEG4VideoMaxBitrate is {11}, ScreenHeight is {12}, ScreenWidth is {13}, VideoMaxHeight is {14}, VideoMaxWidth is {15}", DeviceMediaDisc.AudioMaxBitrate, DeviceMediaDisc.H264AudioFormat.ToString(), DeviceMediaDisc.H264AudioMaxBitrate, DeviceMediaDisc.H264VideoMaxBitrate, DeviceMediaDisc.IPodFamilyType, DeviceMediaDisc.IsSupportAAC, DeviceMediaDisc.IsSupportH264, DeviceMediaDisc.IsSupportMP3, DeviceMediaDisc.IsSupportMPEG4, DeviceMediaDisc.MPEG4AudioFormat, DeviceMediaDisc.MPEG4AudioMaxBitrate, DeviceMediaDisc.MPEG4VideoMaxBitrate, DeviceMediaDisc.ScreenHeight, DeviceMediaDisc.ScreenWidth, DeviceMediaDisc.VideoMaxHeight, DeviceMediaDisc.VideoMaxWidth));

                            // Skipped files are recorded by name with extension, while cancelled
                            // files are recorded without it.
                            string FileName = Path.GetFileName(mediaFile.Path);
                            ResultList.MediaIgnoreCount++;
                            ResultList.RecordReult(FileName, ResultTypeEnum.Failed, "MSG_TranResult_Skiped_Device_NotSupport");                
                        }
                    }
                    else
                    {
                        LogMessager.WriteDebug(string.Format("IsNeedConvert is {0}", @"False"));
                    }

                }
                else
                {
                    LogMessager.WriteDebug("mediaFile is null");
                }
            }

            LogMessager.WriteDebug("CheckDeviceConvert method out");
            return IsNeedConvert;
        }

        /// <summary>
        /// Create convert info
        /// </summary>
        /// <returns>是否</returns>
        public Boolean CreateConvertInfo(string mediapath, Boolean ConvertVideo, Boolean ConvertAudio, Boolean SupportVideo, Boolean SupportAudio)
        {
            // Queues a file without comparing it to the device limits, gated only by the caller's
            // convert and support flags for its type, and returns whether it was queued. Unlike
            // CheckDeviceConvert, it does not catch exceptions from GetMediaInfo.
            LogMessager.WriteDebug("CreateConvertInfo method enter");

            Boolean IsAdd_In_Queue = false;
            if (File.Exists(mediapath))
            {
                Boolean IsConvert = false;
                MediaFile mediaFile = null;
                mediaFile = GetMediaInfo(mediapath);
                if (mediaFile != null && mediaFile.MediaType == MediaTypeEnum.Video)
                {

                    IsConvert = ConvertVideo;
                    if (SupportVideo)
                    {
                        if (IsConvert != false)
                        {
                            IsConvert = true;
                        }
                        else
                        {
                            IsConvert = false;
                        }
                    }
                    else
                    {
                        IsConvert = false;
                    }
                }
                else if (mediaFile != null && mediaFile.MediaType == MediaTypeEnum.Audio || mediaFile.MediaType == MediaTypeEnum.Ringtone)
                {
                    IsConvert = ConvertAudio;
                    if (SupportAudio)
                    {
                        if (IsConvert != false)
                        {
                            IsConvert = true;
                        }
                        else
                        {
                            IsConvert = false;
                        }
                    }
                    else
                    {
                        IsConvert = false;
                    }
                }

                if (IsConvert)
                {
                    ConvertDescrQueue.EnQueue(mediaFile);
                    IsAdd_In_Queue = true;
                }

                // Logged for every probed file, whether or not it was queued.
                LogMessager.WriteDebug(string.Format("mediaFile info: AudioBitRate is {0}, AudioFormat is {1}, BitRate is {2}, ConvertLength is {3}, DAR is {4}, Duration is {5}, FrameRate is {6}, MediaType is {7}, Path is {8}, RawAudioFormat is {9}, RawVideoFormat is {10}, SamplingRate is {11}, SAR is {12}, TotalFrames is {13}, VideoBitRate is {14}, VideoFormat is {15}, Width is {16}, Height is {17}, ConvertStart is {18}", mediaFile.AudioBitRate, mediaFile.AudioFormat.ToString(), mediaFile.BitRate, mediaFile.ConvertLength, mediaFile.DAR, mediaFile.Duration, mediaFile.FrameRate, mediaFile.MediaType.ToString(), mediaFile.Path, mediaFile.RawAudioFormat, mediaFile.RawVideoFormat, mediaFile.SamplingRate, mediaFile.SAR, mediaFile.TotalFrames, mediaFile.VideoBitRate, mediaFile.VideoFormat, mediaFile.Width, mediaFile.Height, mediaFile.ConvertStart));
            }

            LogMessager.WriteDebug("CreateConvertInfo method out");
            return IsAdd_In_Queue;
        }

        /// <summary>
        /// 
        /// Cancel convert
        /// 
        /// </summary>
        public void ConverterCancel()
        {
            // Only raises the flag. The next ConverterSingleMedia call then reports the item it
            // was given and every remaining queued item as cancelled instead of encoding them.
            ConvertCancel = true;
        }

        # endregion

        #region 内部私有方法

        /// <summary>
        /// Starts one asynchronous encode and returns at once. It is called first by ConvertMedia
        /// and then from ConvEnc_OnEncodeFinished for each following item. Before encoding, it
        /// handles a pending cancel, resolves the cache folder, and blocks until the drive has room
        /// or the user declines to change the cache path.
        /// </summary>
        private void ConverterSingleMedia(MediaFile mediaFile, ConfigPlist config)
        {
            LogMessager.WriteDebug("ConverterSingleMedia method enter");

            string FileNameWithoutExt = "";
            string MediaExt = "";
            string ConvertResultFilePath = "";
            string convertParms = "";
            DriveInfo tempDrive = null;

            // Counted before the cancel check, so the total-progress event also fires for the pass
            // that cancels.
            CurrentItemCount++;

            if (EncodeTotalProgressEvent != null)
                EncodeTotalProgressEvent.Invoke("MSG_COM_Total_Progress", CurrentItemCount, TotalItemCount);

            if (ConvertCancel)
            {
                // Beginning with the item passed in, every item is recorded as cancelled until
                // DeQueue yields null. No encode starts, so no finished callback follows, and the
                // final event must be raised here.
                while (mediaFile != null)
                {
                    FileNameWithoutExt = Path.GetFileNameWithoutExtension(mediaFile.Path);
                    ResultList.RecordReult(FileNameWithoutExt, ResultTypeEnum.Failed, "MSG_Convert_Cancelled");
                    mediaFile = ConvertDescrQueue.DeQueue();
                }

                CancelCount = TotalItemCount - SuccessCount - FaildCount;
                if (AllEncodeFinishedEvent != null)
                    AllEncodeFinishedEvent.Invoke("MSG_COM_Convert_Result", SuccessCount, FaildCount, CancelCount);

                LogMessager.WriteDebug("ConverterSingleMedia method out");
                return;
            }

            // An empty folder falls back to the application data folder.
            if (string.IsNullOrEmpty(ConvertTempPath))
            {
                ConvertTempPath = CommonTools.GetAppDateFolderPath(); 
            }

            // The case-insensitive suffix check stops ConvertCache being appended again on later
            // items of the same run. For example, a folder C:\Data becomes C:\Data\ConvertCache
            // for the first item and is left alone afterwards.
            if (!ConvertTempPath.ToLower().EndsWith("convertcache"))
            {
                ConvertTempPath = Path.Combine(ConvertTempPath,"ConvertCache");
            }

            //Judge Convert Cache path Free Space
            while (true)
            {
                // The root of the current cache path is re-read on every pass, so a path changed
                // while the thread waited is checked against its own drive.
                tempDrive = new DriveInfo(Path.GetPathRoot(ConvertTempPath));
                long freesize = 0;
                freesize = tempDrive.AvailableFreeSpace / 1024;
                long source = 0;
                // Free space in KB must be at least ConvertLength × BitRate × 1.3. For example,
                // ConvertLength 200 and BitRate 128 give 33,280, compared with AvailableFreeSpace
                // divided by 1024.
                source = Convert.ToInt64(mediaFile.ConvertLength * mediaFile.BitRate * 1.3);
                if (freesize >= source)
                {
                    break;
                }
                else
                {
                    //popup window about out of space
                    if (EncodePopupEvent != null)
                        EncodePopupEvent.Invoke("MSG_Convert_Driver_OutofSpace", ErrorLevelEnum.Confrim, tempDrive.Name);
                    LogMessager.WriteDebug(string.Format("{0} freespace size not Enough", tempDrive.Name));
                    // Blocks until _EventSemaphore is set after IsChangeCachePath is written.
                    // False leaves the loop and encodes on the same drive; any other value
                    // re-checks the space, which raises the prompt again if it is still short.
                    _EventSemaphore.WaitOne();
                    if (IsChangeCachePath == false)
                        break;
                }
            }
            // Reset so that the next shortage starts with no answer pending.
            IsChangeCachePath = null;

            if (mediaFile != null)
                CurrCompleteDatetime = CurrCompleteDatetime + Convert.ToInt64(IsRingtone ? mediaFile.ConvertLength : mediaFile.Duration.TotalSeconds);

            // The encoder gets a bare executable name. The existence check below only logs whether
            // that executable sits in the application base directory, and conversion proceeds
            // either way.
            ConvEnc.FFmpegPath = "ffmpeg.static.exe";
            FileNameWithoutExt = Path.GetFileNameWithoutExtension(mediaFile.Path);

            string ThumbnailSize = "";

            // Ringtones always become low-quality AAC in an .m4a file with AutoSize on; the
            // extension changes to .m4r only after a successful encode.
            if (IsRingtone)
            {
                MediaExt = ".m4a";
                convertParms = CreateConvertParms(MediaFormatEnum.AAC, true, MediaFormatEnum.AAC, QualityTypeEnum.LowQuality, mediaFile, out ThumbnailSize);
            }
            else
            {
                // Other runs take the extension and parameters from the device config loaded in
                // ConvertMedia.
                MediaExt = GetConvertMediaExt(mediaFile, config);
                convertParms = CreateConvertParms(config.MediaFormat, config.AutoSize, config.AudioFormat, config.Quality, mediaFile, out ThumbnailSize);
            }

            string ffmpegConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");

            if (File.Exists(ffmpegConfig))
            {
                LogMessager.WriteDebug("ffmpeg file exists");
            }
            else
            {
                LogMessager.WriteDebug("ffmpeg file not exists");
            }

            LogMessager.WriteDebug(string.Format("Convert params is {0}", convertParms));

            //Check Convert Cache Folder
            if (!Directory.Exists(ConvertTempPath))
            {
                Directory.CreateDirectory(ConvertTempPath);
            }

            // The output is the source base name plus the new extension; a name already produced
            // in this run gets a numbered suffix.
            ConvertResultFilePath = Path.Combine(ConvertTempPath, FileNameWithoutExt + MediaExt);
            int nameIndex = 1;
            while (IsOutputPathUsed(IsRingtone ? Path.ChangeExtension(ConvertResultFilePath, ".m4r") : ConvertResultFilePath))
            {
                nameIndex++;
                ConvertResultFilePath = Path.Combine(ConvertTempPath, string.Format("{0} ({1}){2}", FileNameWithoutExt, nameIndex, MediaExt));
            }

            // Returns immediately; the encoder reports back through ConvEnc_OnEncodeProgress and
            // then ConvEnc_OnEncodeFinished.
            ConvEnc.EncodeVideoAsync(mediaFile, convertParms, ConvertResultFilePath, 4, ThumbnailSize);

            LogMessager.WriteDebug("ConverterSingleMedia method out");
        }

        /// <summary>
        /// Whether a path is already among this run's output paths, ignoring case.
        /// </summary>
        private bool IsOutputPathUsed(string candidate)
        {
            return OutputPathList.Exists(delegate(string p) { return string.Equals(p, candidate, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Create Convert Parms
        /// </summary>
        /// <returns></returns>
       private string CreateConvertParms(MediaFormatEnum ConvertFormat, Boolean AutoSize, MediaFormatEnum AudioFormat, QualityTypeEnum Quality, MediaFile Media, out string ThumbnailSize)
        {
            // Builds the FFmpeg argument string with MediaEncoding.CreateParams and, for video,
            // returns the frame size to reuse for the thumbnail. Ringtones and audio pass no
            // bitrate or size, video passes the device's per-codec ceiling, and every case passes
            // the item's ConvertStart and ConvertLength.
            string Parms = "";
            string VideoSize = "";
            ThumbnailSize = "";
            if (IsRingtone)
            {
                //Ringtone
                Parms = MediaEncoding.CreateParams(null, null, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, IsRingtone);

            }
            else if (Media.MediaType == MediaTypeEnum.Video)
            {
                // With AutoSize the size is always recomputed; without it the source size is kept
                // unless it exceeds the device maximum.
                if (AutoSize)
                {
                    VideoSize = CalculateMediaSize(ref Media);
                }
                else
                {
                    if (Media.Width > DeviceMediaDisc.VideoMaxWidth || Media.Height > DeviceMediaDisc.VideoMaxHeight)
                    {
                        VideoSize = CalculateMediaSize(ref  Media);
                    }
                    else
                    {
                        VideoSize = string.Format("{0}x{1}", Media.Width, Media.Height);
                    }
                }
                // A video ConvertFormat other than H264 or MPEG4 leaves Parms empty.
                if (ConvertFormat == MediaFormatEnum.H264)
                {
                    // The ceiling is written in thousands with a k suffix; for example, an
                    // H264VideoMaxBitrate of 1,500,000 yields "1500k".
                    Parms = MediaEncoding.CreateParams(string.Format("{0}k", DeviceMediaDisc.H264VideoMaxBitrate / 1000), VideoSize, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false);
                }
                else if (ConvertFormat == MediaFormatEnum.MPEG4)
                {
                    Parms = MediaEncoding.CreateParams(string.Format("{0}k", DeviceMediaDisc.MPEG4VideoMaxBitrate / 1000), VideoSize, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false);
                }
                
                //Thumbnail size
                if (VideoSize != "")
                {
                    ThumbnailSize = VideoSize;
                }
            }
            else
            {
                // For audio the AudioFormat argument replaces ConvertFormat; formats other than MP
                // and AAC return an empty string.
                ConvertFormat = AudioFormat;
                if (ConvertFormat == MediaFormatEnum.MP)
                {
                    
                    Parms = MediaEncoding.CreateParams(null, null, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false);
                }
                else if (ConvertFormat == MediaFormatEnum.AAC)
                {
                    Parms = MediaEncoding.CreateParams(null, null, Media.ConvertStart, Media.ConvertLength, Quality, ConvertFormat, false);
                }
                
            }

            return Parms;
        }

        /// <summary>
        /// Get FileExt of Media exp:Mp3 or m4a
        /// </summary>
        /// <param name="mediaFile"></param>
        /// <param name="config"></param>
        /// <returns></returns>
       private string GetConvertMediaExt(MediaFile mediaFile, ConfigPlist config)
        {
            // Video always maps to .mp4 whatever the codec. Audio maps MP to .mp3 and anything
            // else to .m4a, and every other media type also gets .m4a.
            string mediaExt = "";
            if (mediaFile.MediaType == MediaTypeEnum.Video)
            {
                if (config.MediaFormat == MediaFormatEnum.H264)
                {
                    mediaExt = ".mp4";
                }
                else if (config.MediaFormat == MediaFormatEnum.MPEG4)
                {
                    mediaExt = ".mp4";
                }
                else
                {
                    mediaExt = ".mp4";
                }
            }
            else if (mediaFile.MediaType == MediaTypeEnum.Audio)
            {
                if (config.AudioFormat == MediaFormatEnum.MP)
                {
                    mediaExt = ".mp3";
                }
                else if (config.AudioFormat == MediaFormatEnum.AAC)
                {
                    mediaExt = ".m4a";
                }
                else
                {
                    mediaExt = ".m4a";
                }
            }
            else
            {
                mediaExt = ".m4a";
            }

            return mediaExt;
        }

        private MediaFile GetMediaInfo( string mediapath)
        {
            // Probes with MediaInfoTool first and falls back to an FFmpeg probe through a fresh
            // ConvertEncoder when the first result is missing, of unknown type, or lacks key
            // values. IsRetry set to false is what triggers the fallback.
            MediaInfoTool mediaInfoTool = MediaInfoTool.getInstence();
            MediaFile mediaFile = null;
            ConvertEncoder convEcn = null;
            Boolean IsRetry = true;

            // DAR, SAR and the type from the first probe are kept so that the fallback result can
            // be patched with them.
            string DAR = "";
            string SAR = "";
            MediaTypeEnum MediaType = MediaTypeEnum.Unknown;

            try
            {
                mediaFile = mediaInfoTool.GetMediaInfo(mediapath);
                DAR = mediaFile.DAR;
                SAR = mediaFile.SAR;
                MediaType = mediaFile.MediaType;
            }
            catch
            {
                mediaFile = null;
            }

            if (mediaFile == null)
            {
                IsRetry = false;
            }
            else if (mediaFile.MediaType == MediaTypeEnum.Unknown)
            {
                IsRetry = false;
            }
            else if (mediaFile.MediaType == MediaTypeEnum.Video)
            {
                // Video is incomplete when width, height, overall bitrate, sampling rate, DAR or
                // SAR is missing; other types need only bitrate and sampling rate.
                if (mediaFile.Width == 0 || mediaFile.Height == 0 || mediaFile.BitRate == 0 || mediaFile.SamplingRate == 0 || string.IsNullOrEmpty(DAR) || string.IsNullOrEmpty(SAR))
                {
                    IsRetry = false;
                }
            }
            else
            {
                if (mediaFile.BitRate == 0 || mediaFile.SamplingRate == 0)
                {
                    IsRetry = false;
                }
            }

            if (!IsRetry)
            {
                // Fallback errors are swallowed, and the MediaFile built from the path is used
                // with whatever it holds.
                try
                {
                    convEcn = new ConvertEncoder();
                    convEcn.FFmpegPath = "ffmpeg.static.exe";
                    mediaFile = new MediaFile(mediapath);
                    convEcn.GetMediaInfo(mediaFile);
                }
                catch
                {
                }
                // Ratios from the first probe win over the fallback's whenever they were present.
                if (!string.IsNullOrEmpty(DAR) && DAR != mediaFile.DAR)
                {
                    mediaFile.DAR = DAR;
                }

                if (!string.IsNullOrEmpty(SAR) && SAR != mediaFile.SAR)
                {
                    mediaFile.SAR = SAR;
                }

                // A missing ratio is built from the frame size rounded to two decimals; for
                // example, 1280x720 gives "1.78:1".
                if (string.IsNullOrEmpty(mediaFile.DAR))
                {
                    mediaFile.DAR = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Math.Round((double)mediaFile.Width / (double)mediaFile.Height, 2), "1");
                }

                if (string.IsNullOrEmpty(mediaFile.SAR))
                {
                    mediaFile.SAR = string.Format("{0}:{1}", Math.Round((double)mediaFile.Width / (double)mediaFile.Height, 2), "1");
                }

                // If the fallback cannot tell the type, the first probe's type is reused. Failing
                // that, the raw text is searched for "video" and then "audio", and anything else
                // defaults to Audio.
                if (mediaFile.MediaType == MediaTypeEnum.Unknown && MediaType != mediaFile.MediaType)
                {
                    mediaFile.MediaType = MediaType;
                }

                if (mediaFile.MediaType == MediaTypeEnum.Unknown)
                {
                    if (mediaFile.RawInfo.ToLower().Contains("video"))
                    {
                        mediaFile.MediaType = MediaTypeEnum.Video;
                    }
                    else if (mediaFile.RawInfo.ToLower().Contains("audio"))
                    {
                        mediaFile.MediaType = MediaTypeEnum.Audio;
                    }
                    else
                    {
                        mediaFile.MediaType = MediaTypeEnum.Audio;
                    }
                }
            }

            return mediaFile;
        }

        /// <summary>
        /// Calculate media screen size
        /// </summary>
        /// <param name="Media">origin video, with its width, height and DAR</param>
        /// <returns>video resolution</returns>
       private string CalculateMediaSize(ref MediaFile Media)
        {
            // Returns a "WxH" string scaled down to the device screen when the source exceeds it,
            // else the source size. If DAR is missing, does not split into two parts, or has a
            // zero part, the source size is used unscaled.
            string VideoSize = "";
            double width = 0, height = 0, videowidth = 0, videoheight = 0;
            bool Isspecial = true;

            //定义宽高比
            if (!string.IsNullOrEmpty(Media.DAR))
            {
                string[] VideoDAR = Media.DAR.Trim().Split(':');
                if (VideoDAR.Length == 2)
                {
                    videowidth = string.IsNullOrEmpty(VideoDAR[0]) ? 0 : Convert.ToDouble(VideoDAR[0], CultureInfo.InvariantCulture);
                    videoheight = string.IsNullOrEmpty(VideoDAR[1]) ? 0 : Convert.ToDouble(VideoDAR[1], CultureInfo.InvariantCulture);

                    if (videowidth != 0 && videoheight != 0)
                    {
                        //定义原始的视频宽高
                        if (Media.Width > DeviceMediaDisc.ScreenWidth || Media.Height > DeviceMediaDisc.ScreenHeight)
                        {
                            //缩小到iphone的大小
                            //判断宽高是否大于高度，对于视频一般宽都是大于高度的
                            if (DeviceMediaDisc.ScreenWidth < DeviceMediaDisc.ScreenHeight)
                            {
                                width = DeviceMediaDisc.ScreenWidth;
                                height = Math.Floor(Media.Height * ((double)DeviceMediaDisc.ScreenWidth / (double)Media.Width));
                            }
                            else
                            {
                                height = DeviceMediaDisc.ScreenHeight;
                                width = Math.Floor(Media.Width * ((double)DeviceMediaDisc.ScreenHeight / (double)Media.Height));
                            }

                            //判断计算出来宽高的数值是否越界，视频宽高得是mpeg4 mpeg2(yuv420p 4x)，H263(cif 16x)和 H264（baseline 2x）
                            //判断宽度的计算是否正确
                            if (width > DeviceMediaDisc.ScreenWidth)
                            {
                                // The clamps use the DAR rather than the pixel ratio and round
                                // both sides down to multiples of 4. Continuing the example with
                                // DAR 16:9, width 568 > 480 becomes 480, and height becomes
                                // floor(480 × 9 / 16 / 4) × 4 = 268, giving "480x268".
                                width = Math.Floor(DeviceMediaDisc.ScreenWidth / 4d) * 4;
                                height = Math.Floor(width * ((double)videoheight / (double)videowidth) / 4) * 4;
                            }
                            //判断高度的计算是否正确
                            if (height > DeviceMediaDisc.ScreenHeight)
                            {
                                height = Math.Floor(DeviceMediaDisc.ScreenHeight / 4d) * 4;
                                width = Math.Floor(height * ((double)videowidth / (double)videoheight) / 4) * 4;
                            }

                        }
                        else
                        {
                            Isspecial = false;
                        }
                    }
                    else
                    {
                        Isspecial = false;
                    }
                }
                else
                {
                    Isspecial = false;
                }
            }
            else
            {
                Isspecial = false;
            }

            if (!Isspecial)
            {
                width = Media.Width;
                height = Media.Height;
            }

            // A zero side yields an empty string, which callers pass on as an empty size.
            if (width != 0 && height != 0)
            {

                VideoSize = string.Format("{0}x{1}", width, height);
            }

            return VideoSize;
        }

        /// <summary>
        /// Get Total Datetime
        /// </summary>
        /// <returns></returns>
        private long GetTotalDateTime()
        {
            // Sums the queued durations by rotating the queue once, dequeuing and re-enqueuing
            // each item so the order is unchanged. Convert.ToInt64 rounds half to even, so 62.5 s
            // counts as 62 and 61.5 s as 62.
            long TotalDatetime = 0;
            int Length = ConvertDescrQueue.Length;
            MediaFile tempFile = null;
            if (Length > 0)
            {
                for (int i = 0; i < Length; i++)
                {
                    tempFile = ConvertDescrQueue.DeQueue();
                    if (tempFile != null)
                    {
                        TotalDatetime = TotalDatetime + Convert.ToInt64(tempFile.Duration.TotalSeconds);
                    }
                    ConvertDescrQueue.EnQueue(tempFile);
                }
            }
            return TotalDatetime;
        }


        /// <summary>
        /// Get Ringtone Total Datetime
        /// </summary>
        /// <returns></returns>
        private long GetRingtoneTotalDateTime()
        {
            // Uses the same single rotation, but also sets each item's trim window from
            // ringtoneConfig and sums the trimmed lengths instead of full durations.
            long TotalDatetime = 0;
            int Length = ConvertDescrQueue.Length;
            MediaFile tempFile = null;
            if (Length > 0)
            {
                for (int i = 0; i < Length; i++)
                {
                    tempFile = ConvertDescrQueue.DeQueue();
                    if (tempFile != null)
                    {
                        // SecRest keeps each item's existing ConvertLength and only moves its
                        // start to StartSecond.
                        if (ringtoneConfig.ConvertSize == RingtoneSizeEnum.SecRest)
                        {
                            tempFile.ConvertStart = ringtoneConfig.StartSecond;
                            TotalDatetime = TotalDatetime + Convert.ToInt64(tempFile.ConvertLength);
                        }
                        else
                        {
                            // Otherwise the enum value is used as a clip length in seconds plus
                            // 0.01. A file shorter than that keeps its own start and length. When
                            // the window from StartSecond would run past the end, it is shifted
                            // back to end at the file's end; for example, with size 30, start 40
                            // and duration 60, 60 − 40 = 20 < 30.01, so the start becomes 29.99
                            // and the length 30.01.
                            if (tempFile.Duration.TotalSeconds < (int)ringtoneConfig.ConvertSize + 0.01)
                            {
                                TotalDatetime = TotalDatetime + Convert.ToInt64(tempFile.Duration.TotalSeconds);
                            }
                            else
                            {
                                if ((tempFile.Duration.TotalSeconds - ringtoneConfig.StartSecond) < (int)ringtoneConfig.ConvertSize + 0.01)
                                {
                                    tempFile.ConvertStart = tempFile.Duration.TotalSeconds - ((int)ringtoneConfig.ConvertSize + 0.01);
                                    tempFile.ConvertLength = (int)ringtoneConfig.ConvertSize + 0.01;
                                    // The total adds the enum's whole-second value, without the
                                    // extra 0.01 given to ConvertLength.
                                    TotalDatetime = TotalDatetime + Convert.ToInt64(ringtoneConfig.ConvertSize);
                                }
                                else
                                {
                                    tempFile.ConvertStart = ringtoneConfig.StartSecond;
                                    tempFile.ConvertLength = (int)ringtoneConfig.ConvertSize + 0.01;
                                    TotalDatetime = TotalDatetime + Convert.ToInt64(ringtoneConfig.ConvertSize);
                                }
                            }
                        }
                    }
                    ConvertDescrQueue.EnQueue(tempFile);
                }
            }
            return TotalDatetime;
        }

        /// <summary>
        /// Embeds the encoder's thumbnail as a JPEG front-cover picture using TagLib#, then deletes
        /// the thumbnail file whether or not the save succeeded. Returns true only when the tag was
        /// saved. Returns false without deleting anything when either file is missing or no
        /// thumbnail path is set.
        /// </summary>
        private Boolean WriteArtworkToFile(EncodedMedia media)
        {
            if (!string.IsNullOrEmpty(media.ThumbnailPath))
            {
                if (File.Exists(media.EncodedMediaPath) && File.Exists(media.ThumbnailPath))
                {
                    try
                    {
                        TagLib.File file = TagLib.File.Create(media.EncodedMediaPath);
                        TagLib.Picture pic = TagLib.Picture.CreateFromPath(media.ThumbnailPath);
                        TagLib.Id3v2.AttachedPictureFrame apic = new TagLib.Id3v2.AttachedPictureFrame(pic);
                        apic.MimeType = "image/jpeg";
                        apic.Type = TagLib.PictureType.FrontCover;
                        // A one-element array replaces every picture already in the tag.
                        file.Tag.Pictures = new TagLib.IPicture[1] { apic };
                        file.Save();
                        try
                        {
                            File.Delete(media.ThumbnailPath);
                        }
                        catch
                        { }
                        return true;
                    }
                    catch
                    {
                        try
                        {
                            File.Delete(media.ThumbnailPath);
                        }
                        catch
                        { }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Convert Message Return Event
        /// <summary>
        /// Overall position is the credited seconds minus the current item's remaining seconds. For
        /// example, with 300 credited (this 100-second item included) and the encoder at 40 of 100,
        /// the position is 300 − 60 = 240, and with TotalDatetime 500 the schedule is floor(48) =
        /// 48.
        /// </summary>
        void ConvEnc_OnEncodeProgress(object sender, EncodeProgressEventArgs e)
        {

            double schedule = Math.Floor(Convert.ToDouble(CurrCompleteDatetime - (e.TotalDateTime - e.CurrDateTime)) / Convert.ToDouble(TotalDatetime) * 100);
            if (EncodeProgressEvent != null)
                EncodeProgressEvent.Invoke(e.MediaName, e.CurrDateTime, e.TotalDateTime, CurrCompleteDatetime - (e.TotalDateTime - e.CurrDateTime), TotalDatetime, e.Percentage, schedule);

        }

        /// <summary>
        /// Runs once per encode. It records the outcome, then either starts the next queued item
        /// from inside this callback or, when none is left, cleans the thumbnail folder and reports
        /// the final counts.
        /// </summary>
        void ConvEnc_OnEncodeFinished(object sender, EncodeFinishedEventArgs e)
        {
            string filepath, newfilepath;
            if (e.EncodedMediaInfo.Success)
            {
                SuccessCount++;
                // Artwork is written before the ringtone rename, while the output still has its
                // .m4a name.
                WriteArtworkToFile(e.EncodedMediaInfo);

                if (IsRingtone)
                {
                    filepath = e.EncodedMediaInfo.EncodedMediaPath;
                    //rename .m4a file to .m4r file  
                    if (File.Exists(filepath))
                    {
                        newfilepath = Path.GetDirectoryName(filepath);
                        newfilepath = Path.Combine(newfilepath, Path.GetFileNameWithoutExtension(filepath) + ".m4r");

                        // The file is copied and then deleted, overwriting any existing .m4r. If
                        // the delete fails the .m4a stays beside it, but the reported path is the
                        // .m4r either way.
                        File.Copy(filepath, newfilepath, true);
                        try
                        {
                            File.Delete(filepath);
                        }
                        catch
                        { }
                        e.EncodedMediaInfo.EncodedMediaPath = newfilepath;
                    }
                }

                OutputPathList.Add(e.EncodedMediaInfo.EncodedMediaPath);
                string FileName = Path.GetFileName(e.EncodedMediaInfo.EncodedMediaPath);
                ResultList.RecordReult(FileName, ResultTypeEnum.Success, "MSG_Convert_Success");
            }
            else
            {
                // A partial output is removed, and the failure is recorded under the source file
                // name because the output may not exist.
                FaildCount++;
                if (File.Exists(e.EncodedMediaInfo.EncodedMediaPath))
                {
                    try
                    {
                        File.Delete(e.EncodedMediaInfo.EncodedMediaPath);
                    }
                    catch
                    { }
                }
                ResultList.MediaFaildCount++;
                string FileName = Path.GetFileName(e.EncodedMediaInfo.SourceMediaPath);
                ResultList.RecordReult(FileName, ResultTypeEnum.Failed, "MSG_Convert_Failed_Unknown_Erorr");                
            }

            //Callback for UI update
            if (EncodeFinishedEvent != null)
            {
                EncodeFinishedEvent.Invoke(e.EncodedMediaInfo.Success, e.EncodedMediaInfo.EncodedMediaPath, e.EncodedMediaInfo.ThumbnailPath, e.EncodedMediaInfo.EncodingLog);
                LogMessager.WriteDebug(string.Format("{0} convert finish", e.EncodedMediaInfo.EncodedMediaPath));
            }

            // An empty queue here means the item just finished was the last one, so the handlers
            // are removed before the final report.
            if (ConvEnc != null && ConvertDescrQueue.Length == 0)
            {
                if (ConvEnc != null)
                {
                    ConvEnc.OnEncodeProgress -= new EncodeProgressEventHandler(ConvEnc_OnEncodeProgress);
                    ConvEnc.OnEncodeFinished -= new EncodeFinishedEventHandler(ConvEnc_OnEncodeFinished);
                }
            }

            MediaFile mediaFile = null;
            // A null result leads to the end-of-run branch below.
            mediaFile = ConvertDescrQueue.DeQueue();

            LogMessager.WriteDebug(string.Format("{0} remaining unconverted file", ConvertDescrQueue.Length));

            if (mediaFile != null)
            {
                // Overall progress at the start of the next item uses the credited seconds before
                // that item's duration is added.
                double schedule = Math.Floor(Convert.ToDouble(CurrCompleteDatetime) / Convert.ToDouble(TotalDatetime) * 100);

                if (EncodeProgressEvent != null)
                    EncodeProgressEvent.Invoke(Path.GetFileName(mediaFile.Path), 0, Convert.ToInt64(mediaFile.ConvertLength), CurrCompleteDatetime, TotalDatetime, 0.00, schedule);
                //Convet next media file
                ConverterSingleMedia(mediaFile, config);
            }
            else
            {
                // After a normal finish successes plus failures equal the total, so this is 0.
                CancelCount = TotalItemCount - SuccessCount - FaildCount;
                try
                {
                    // Thumbnails left in the cache folder are removed recursively; errors such as
                    // a missing folder are ignored.
                    Directory.Delete(Path.Combine(ConvertTempPath, "Thumbnail Folder"), true);
                }
                catch
                {
                }
                if (AllEncodeFinishedEvent != null)
                    AllEncodeFinishedEvent.Invoke("MSG_COM_Convert_Result", SuccessCount, FaildCount, CancelCount);
            }
        }
        #endregion

    }



}
