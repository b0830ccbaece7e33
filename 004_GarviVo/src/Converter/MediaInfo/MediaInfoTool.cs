/*
 * Reads technical details of a media file through the MediaInfo library into a MediaFile. One
 * shared instance, made lazily by getInstence, holds the library handle. GetMediaInfo opens the
 * library on first use, or again after a failed open or a close, then queries the general, video
 * and audio streams, treating empty answers as zero. The IsInitSuccesss flag ties the methods
 * together: OpenMediaInfo sets it only once the library reports a version, CloseMediaInfo clears
 * it, and GetMediaInfo fills in fields only while it is true, otherwise returning the MediaFile as
 * constructed.
 */
using System;
using System.Linq;
using System.Globalization;
using GarviVo.Converter.MediaEntity;
using System.Text.RegularExpressions;
using ToolsHelper.MediaInfo;
namespace GarviVo.Converter.MediaInfo
{
    public class MediaInfoTool:IDisposable
    {
        private static MediaInfoTool _instence;
        private MediaTypeDll MediaType;
        /// <summary>
        /// True only between a successful OpenMediaInfo and the next CloseMediaInfo; GetMediaInfo
        /// checks it to decide whether to open the library first.
        /// </summary>
        private bool IsInitSuccesss = false;

        private MediaInfoTool()
        {
        }

        /// <summary>
        /// The first call creates the instance and every later call returns that same object.
        /// </summary>
        public static MediaInfoTool getInstence()
        {
            if (_instence == null)
            {
                _instence = new MediaInfoTool();
                return _instence;
            }
            else
                return _instence;
        }

        public void OpenMediaInfo()
        {
            MediaType = new MediaTypeDll();
            string Version = MediaType.Option("Info_Version", "");
            // An empty version string means the library did not answer, so the handle is dropped
            // and the flag stays false, letting the next GetMediaInfo try again.
            if (Version.Length == 0)
            {
                MediaType = null;
                IsInitSuccesss = false;
                return;
            }

            string res = MediaType.Option("Info_Parameters");

            res = MediaType.Option("Info_Codecs");
            IsInitSuccesss = true;                       
        }

        public void CloseMediaInfo()
        {
            // Does nothing when no handle is open, so calling it twice is harmless.
            if (MediaType != null)
            {
                IsInitSuccesss = false;
                MediaType.Close();
                MediaType = null;
            }
        }

        public MediaFile GetMediaInfo(string mediaPath)
        {
            MediaFile mf = new MediaFile(mediaPath);
            if (!IsInitSuccesss)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("OpenMediaInfo start");
                // Open failures are only logged; the flag then stays false and the caller gets
                // back a MediaFile with no details.
                try
                {
                    OpenMediaInfo();
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("OpenMediaInfo exception {0}",ex.Message));
                }
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("OpenMediaInfo end, IsInitSuccesss is {0}",IsInitSuccesss?"True":"False"));
            }
            if (IsInitSuccesss)
            {
                ToolsHelper.SysLog.LogMessager.WriteDebug("MediaType.Open start");
                MediaType.Open(mediaPath);
                ToolsHelper.SysLog.LogMessager.WriteDebug("MediaType.Open end");
                mf.RawInfo = "";
                
                // Only the Audio and Video kinds are mapped; every other kind becomes Unknown.
                if (MediaType.MediaKind == MediaTypes.Audio)
                    mf.MediaType = MediaTypeEnum.Audio;
                else if (MediaType.MediaKind == MediaTypes.Video)
                    mf.MediaType = MediaTypeEnum.Video;
                else
                    mf.MediaType = MediaTypeEnum.Unknown;

                string DurationInString = MediaType.Get(StreamKind.General, 0, "Duration");
                // Duration is read in milliseconds, so "215000" becomes 3 minutes 35 seconds; an
                // empty answer gives zero.
                mf.Duration = TimeSpan.FromMilliseconds(Convert.ToInt64(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString));
                DurationInString = MediaType.Get(StreamKind.Video, 0, "BitRate");
                // The video stream's bit rate is divided by 1024 in integer arithmetic, so 1536000
                // becomes 1500.
                mf.BitRate = Convert.ToInt64(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString)/1024;
                
                mf.RawAudioFormat = "";
                DurationInString = MediaType.Get(StreamKind.Audio, 0, "Format").ToLower();
                if (!string.IsNullOrEmpty(DurationInString))
                {
                    // The "mp" test comes first, so any format name containing "mp" becomes MP,
                    // and "aac" becomes AAC only when it has no "mp".
                    if (DurationInString.Contains("mp"))
                    {
                        mf.AudioFormat = MediaFormatEnum.MP;
                    }
                    else if (DurationInString.Contains("aac"))
                    {
                        mf.AudioFormat = MediaFormatEnum.AAC;
                    }
                    else
                    {
                        mf.AudioFormat = MediaFormatEnum.Unknown;
                    }
                }
                else
                {
                    // When the audio format is empty, the audio format is set to Unknown.
                    mf.AudioFormat = MediaFormatEnum.Unknown;
                }

                mf.RawVideoFormat = "";
                // This value is lowercased and its hyphens dropped, so the library's "AVC" and
                // "MPEG-4 Visual" match as H264 and MPEG4; anything else is Unknown.
                DurationInString = MediaType.Get(StreamKind.Video, 0, "Format").ToLower().Replace("-", "");
                if (!string.IsNullOrEmpty(DurationInString))
                {
                    if (DurationInString.Contains("h264") || DurationInString.Contains("avc"))
                    {
                        mf.VideoFormat = MediaFormatEnum.H264;
                    }
                    else if (DurationInString.Contains("mpeg4"))
                    {
                        mf.VideoFormat = MediaFormatEnum.MPEG4;
                    }
                    else
                    {
                        mf.VideoFormat = MediaFormatEnum.Unknown;
                    }
                }
                else
                {
                    mf.VideoFormat = MediaFormatEnum.Unknown;
                }
                DurationInString = MediaType.Get(StreamKind.Video, 0, "Width");
                // An answer that is not a number throws a FormatException here, and that exception
                // is not caught inside GetMediaInfo.
                mf.Width = Convert.ToInt32(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString);
                DurationInString = MediaType.Get(StreamKind.Video, 0, "Height");
                mf.Height = Convert.ToInt32(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString);
                DurationInString = MediaType.Get(StreamKind.Video, 0, "FrameRate");
                mf.FrameRate = Convert.ToDouble(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString, CultureInfo.InvariantCulture);
                DurationInString = MediaType.Get(StreamKind.Video, 0, "FrameCount");
                mf.TotalFrames = Convert.ToInt64(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString);
                DurationInString = MediaType.Get(StreamKind.Audio, 0, "BitRate");
                mf.AudioBitRate = Convert.ToDouble(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString, CultureInfo.InvariantCulture);
                DurationInString = MediaType.Get(StreamKind.Video, 0, "BitRate");
                mf.VideoBitRate = Convert.ToDouble(string.IsNullOrEmpty(DurationInString) ? "0" : DurationInString, CultureInfo.InvariantCulture);
                DurationInString = MediaType.Get(StreamKind.Audio, 0, "SamplingRate");

                // The loop parses the first run of digits, so "48000" gives 48000 and
                // "44100 / 22050" gives 44100. An answer with no digits gives 44100.
                Regex regExp = new Regex(@"(\d)+", RegexOptions.Compiled);
                MatchCollection matchs = regExp.Matches(DurationInString);
                if (matchs != null && matchs.Count > 0)
                {
                    foreach (Match item in matchs)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            try
                            {
                                mf.SamplingRate = Convert.ToInt64(item.Value);
                                break;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    mf.SamplingRate = 44100;
                }

                DurationInString = MediaType.Get(StreamKind.Video, 0, "PixelAspectRatio");
                if (!string.IsNullOrEmpty(DurationInString))
                {
                    // A non-empty ratio is stored against 1, so "1.778" becomes "1.778:1"; an
                    // empty answer gives an empty string.
                    mf.SAR = string.Format("{0}:{1}", DurationInString, 1);
                }
                else
                {
                    mf.SAR = "";
                }
                DurationInString = MediaType.Get(StreamKind.Video, 0, "DisplayAspectRatio");
                if (!string.IsNullOrEmpty(DurationInString))
                {
                    mf.DAR = string.Format("{0}:{1}", DurationInString, 1);
                }
                else
                {
                    mf.DAR = "";
                }

                // By default the conversion range covers the whole file: it starts at zero and
                // runs for the full duration in seconds.
                mf.ConvertStart = 0;
                mf.ConvertLength = mf.Duration.TotalSeconds;
                mf.InfoGathered = true;
            }
            return mf;
        }

        #region IDisposable 成员

        public void Dispose()
        {
            // Only forces a garbage collection; it does not release the library handle, which
            // needs CloseMediaInfo.
            GC.Collect();
        }

        #endregion
    }
}
