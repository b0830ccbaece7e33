/*
 * Builds ffmpeg command-line argument strings from a target format, a quality level and, for
 * ringtones, a cut window. CreateParams is the only public method: it picks one private preset
 * builder, which fills a fixed option template from the shared bitrate and sampling-rate fields
 * plus the caller's values. The fields are public, static and writable, so assigning one changes
 * every string built afterwards. Each non-empty result starts with -y and ends with a trailing
 * space.
 */
using System;
using System.Globalization;
using GarviVo;
using GarviVo.Converter;
using GarviVo.Converter.MediaEntity;

namespace GarviVo.Converter.FFMPEGEncoderAsync
{
    public class MediaEncoding
    {
        #region Video bitrates
        /// <summary>
        /// Bitrates in ffmpeg's k-suffix notation, so "700k" means 700 kbit/s.
        /// </summary>
        public static string Video500Bitrate = "500k";
        public static string Video700Bitrate = "700k";
        public static string Video900Bitrate = "900k";
        public static string Video1000Bitrate = "1000k";
        public static string Video1300Bitrate = "1300k";
        public static string Video1500Bitrate = "1500k";
        public static string Video1600Bitrate = "1600k";
        public static string Video1800Bitrate = "1800k";
        public static string Video2100Bitrate = "2100k";
        public static string Video2500Bitrate = "2500k";
        #endregion
        #region Audio bitrates
        /// <summary>
        /// LLQ is used only by ringtones shorter than 40 seconds, LQ by low-quality presets and HQ
        /// by high-quality ones.
        /// </summary>
        public static string LLQAudioBitrate = "96k";
        public static string LQAudioBitrate = "128k";
        public static string HQAudioBitrate = "256k";
        #endregion
        #region Audio sampling rates
        /// <summary>
        /// Only low-quality and short-ringtone presets emit -ar, always with 44100; the
        /// high-quality templates leave -ar out.
        /// </summary>
        public static string LQAudioSamplingFrequency = "44100";
        public static string HQAudioSamplingFrequency = "48000";
        #endregion

        /// <summary>
        /// Bitrate and size reach only the H264 and MPEG4 templates, and startSec and length reach
        /// only the ringtone templates. When isRingtone is true, convertmediatype is not read at
        /// all. Neither string is validated, so whatever the caller passes is inserted into the
        /// result unchanged.
        /// </summary>
        public static string CreateParams(string bitrate, string size, double startSec, double length, QualityTypeEnum qualitytype, MediaFormatEnum convertmediatype, bool isRingtone)
        {
            string EncFormat = "";
            if (!isRingtone)
            {
                switch (convertmediatype)
                {
                    case MediaFormatEnum.H264:
                        if (qualitytype == QualityTypeEnum.LowQuality)
                            EncFormat = H264LowQuality(bitrate, size);
                        else
                            EncFormat = H264HighQuality(bitrate, size);
                        break;

                    case MediaFormatEnum.MPEG4:
                        if (qualitytype == QualityTypeEnum.LowQuality)
                            EncFormat = MPEG4LowQuality(bitrate, size);
                        else
                            EncFormat = MPEG4HighQuality(bitrate, size);
                        break;

                    case MediaFormatEnum.MP:
                        if (qualitytype == QualityTypeEnum.LowQuality)
                            EncFormat = MPLowQuality();
                        else
                            EncFormat = MPHighQuality();
                        break;

                    case MediaFormatEnum.AAC:
                        if (qualitytype == QualityTypeEnum.LowQuality)
                            EncFormat = AACLowQuality();
                        else
                            EncFormat = AACHighQuality();
                        break;

                    // Any other format value gives an empty string rather than an exception, so
                    // callers get no options at all.
                    default:
                        EncFormat = "";
                        break;
                }
            }
            else
            {
                // The 40-second cut-off is inclusive: a length of 40 follows the quality choice,
                // while 30 always takes the 96k preset whatever quality was asked for.
                if (length >= Convert.ToDouble(40))
                {
                    if (qualitytype == QualityTypeEnum.LowQuality)
                        EncFormat = RingtoneLowQuality(startSec, length);
                    else
                        EncFormat = RingtoneHighQuality(startSec, length);

                }
                else
                {
                    EncFormat = RingtoneLLowQuality(startSec, length);
                }

            }

            return EncFormat;
        }

        private static string H264LowQuality(string bitrate, string size)
        {
            // Example: bitrate "700k" and size "640x360" give "-y -vcodec libx264 -r 30000/1001 -q
            // 5 -b:v 700k -ab 128k -ar 44100 -s 640x360 -acodec aac ".
            return string.Format("-y -vcodec libx264 -r 30000/1001 -q 5 -b:v {0} -ab {1} -ar {2} -s {3} -acodec aac ", bitrate, LQAudioBitrate, LQAudioSamplingFrequency, size);
        }

        // High quality presets take the high audio bitrate.
        private static string H264HighQuality(string bitrate, string size)
        {
            // Uses -q 3 instead of 5 and drops the -ar option.
            return string.Format("-y -vcodec libx264 -r 30000/1001 -q 3 -b:v {0} -ab {1} -s {2} -acodec aac ", bitrate, HQAudioBitrate, size);
        }

        private static string MPEG4LowQuality(string bitrate, string size)
        {
            // Same layout as the H264 low preset, but with the mpeg4 codec and -q 4.
            return string.Format("-y -vcodec mpeg4 -r 30000/1001 -q 4 -b:v {0} -ab {1} -ar {2} -s {3} -acodec aac ", bitrate, LQAudioBitrate, LQAudioSamplingFrequency, size);
        }

        private static string MPEG4HighQuality(string bitrate, string size)
        {
            return string.Format("-y -vcodec mpeg4 -r 30000/1001 -q 2 -b:v {0} -ab {1} -s {2} -acodec aac ", bitrate, HQAudioBitrate, size);
        }

        private static string MPLowQuality()
        {
            // -vn drops the video stream so only audio is encoded, and libmp3lame is named
            // explicitly as the audio codec.
            return string.Format("-y -vn -ab {0} -ar {1} -acodec libmp3lame ", LQAudioBitrate, LQAudioSamplingFrequency);
        }

        private static string MPHighQuality()
        {
            return string.Format("-y -vn -ab {0} -acodec libmp3lame ", HQAudioBitrate);
        }

        private static string AACLowQuality()
        {
            // Unlike the MP presets, the AAC presets name no -acodec.
            return string.Format("-y -vn -ab {0} -ar {1} ", LQAudioBitrate, LQAudioSamplingFrequency);
        }

        private static string AACHighQuality()
        {
            return string.Format("-y -vn -ab {0} ", HQAudioBitrate);
        }

        // Times with a "." whatever the culture: ffmpeg reads "40,01" as no time.
        private static string RingtoneLowQuality(double startSec, double length)
        {
            return string.Format(CultureInfo.InvariantCulture, "-y -vn -ab {0} -ar {1} -ss {2} -t {3} -acodec aac ", LQAudioBitrate, LQAudioSamplingFrequency, startSec, length);
        }

        private static string RingtoneHighQuality(double startSec, double length)
        {
            // With startSec 5 and length 45.5 this yields "-ss 5 -t 45.5" with a 256k bitrate and
            // no -ar.
            return string.Format(CultureInfo.InvariantCulture, "-y -vn -ab {0} -ss {1} -t {2} -acodec aac ", HQAudioBitrate, startSec, length);
        }

        private static string RingtoneLLowQuality(double startSec, double length)
        {
            // Short-clip preset: same layout as RingtoneLowQuality but with the 96k bitrate.
            return string.Format(CultureInfo.InvariantCulture, "-y -vn -ab {0} -ar {1} -ss {2} -t {3} -acodec aac ", LLQAudioBitrate, LQAudioSamplingFrequency, startSec, length);
        }
    }

}
