/*
 * Technical details of one media file, filled in by a probe (MediaInfoTool through the MediaInfo
 * library, or ConvertEncoder.GetMediaInfo through ffmpeg), and the part of it to convert
 * (ConvertStart and ConvertLength in seconds). Bit rates of the streams are in bits per second,
 * BitRate in kilobits per second. Until a probe runs, the formats and the type are Unknown and
 * the texts empty.
 */
using System;

namespace GarviVo.Converter.MediaEntity
{
    public class MediaFile
    {
        public string Path { get; set; }

        public MediaTypeEnum MediaType { get; set; }

        public TimeSpan Duration { get; set; }

        public long BitRate { get; set; }

        public MediaFormatEnum AudioFormat { get; set; }

        public string RawAudioFormat { get; set; }

        public double AudioBitRate { get; set; }

        public long SamplingRate { get; set; }

        public MediaFormatEnum VideoFormat { get; set; }

        public string RawVideoFormat { get; set; }

        public double VideoBitRate { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double FrameRate { get; set; }

        public long TotalFrames { get; set; }

        /// <summary>
        /// Sample and display aspect ratios written as "w:h", e.g. "1:1" and "16:9".
        /// </summary>
        public string SAR { get; set; }

        public string DAR { get; set; }

        public double ConvertStart { get; set; }

        public double ConvertLength { get; set; }

        /// <summary>
        /// The probe's own text about the file, searched for "video" or "audio" when the type is
        /// still unknown.
        /// </summary>
        public string RawInfo { get; set; }

        public bool InfoGathered { get; set; }

        public MediaFile(string mediapath)
        {
            Path = mediapath;
            MediaType = MediaTypeEnum.Unknown;
            AudioFormat = MediaFormatEnum.Unknown;
            VideoFormat = MediaFormatEnum.Unknown;
            RawAudioFormat = RawVideoFormat = SAR = DAR = RawInfo = "";
        }
    }
}
