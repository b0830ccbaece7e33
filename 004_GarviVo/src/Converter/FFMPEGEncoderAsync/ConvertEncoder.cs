/*
 * Runs ffmpeg for the converter. FFmpegPath names the program: a file of that name in the
 * application folder (the build shipped beside the program on Windows) runs when present,
 * otherwise the ffmpeg found on PATH (e.g. Debian's package). GetMediaInfo reads the text that
 * "ffmpeg -i <file>" prints about its input into a MediaFile. EncodeVideoAsync starts one encode on
 * a background thread and returns at once: while ffmpeg works it raises OnEncodeProgress from the
 * "time=" figures ffmpeg prints, and at the end OnEncodeFinished with the EncodedMedia result,
 * after a thumbnail has been taken from a converted video.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GarviVo.Converter.MediaEntity;

namespace GarviVo.Converter.FFMPEGEncoderAsync
{
    public class ConvertEncoder
    {
        public string FFmpegPath { get; set; }

        public event EncodeProgressEventHandler OnEncodeProgress;

        public event EncodeFinishedEventHandler OnEncodeFinished;

        /// <summary>
        /// Fills the MediaFile from ffmpeg's description of the input. Stream bit rates are turned
        /// into bits per second, the overall BitRate stays in kb/s, and the conversion range
        /// covers the whole file. A picture attached to an audio file (cover art) is listed as a
        /// video stream, but does not make the file a video.
        /// </summary>
        public void GetMediaInfo(MediaFile mediaFile)
        {
            string output;
            RunFFmpeg(string.Format("-i \"{0}\"", mediaFile.Path), null, out output);
            int input = output.IndexOf("Input #");
            string info = mediaFile.RawInfo = input < 0 ? "" : output.Substring(input);

            Match m = Regex.Match(info, @"Duration: (\d+):(\d+):(\d+(?:\.\d+)?)");
            if (m.Success)
                mediaFile.Duration = TimeSpan.FromSeconds(int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60 + ToDouble(m.Groups[3].Value));
            mediaFile.BitRate = (long)ToDouble(Regex.Match(info, @"bitrate: (\d+) kb/s").Groups[1].Value);

            Match video = Regex.Match(info, @"Stream #.*?: Video: (\w+)(?!.*attached pic).*");
            Match audio = Regex.Match(info, @"Stream #.*?: Audio: (\w+).*");
            if (video.Success)
            {
                string line = video.Value;
                mediaFile.RawVideoFormat = video.Groups[1].Value;
                mediaFile.VideoFormat = mediaFile.RawVideoFormat.Contains("h264") ? MediaFormatEnum.H264 : mediaFile.RawVideoFormat.Contains("mpeg4") ? MediaFormatEnum.MPEG4 : MediaFormatEnum.Unknown;
                m = Regex.Match(line, @", (\d+)x(\d+)");
                mediaFile.Width = m.Success ? int.Parse(m.Groups[1].Value) : 0;
                mediaFile.Height = m.Success ? int.Parse(m.Groups[2].Value) : 0;
                m = Regex.Match(line, @"SAR (\d+:\d+) DAR (\d+:\d+)");
                if (m.Success)
                {
                    mediaFile.SAR = m.Groups[1].Value;
                    mediaFile.DAR = m.Groups[2].Value;
                }
                mediaFile.VideoBitRate = ToDouble(Regex.Match(line, @"(\d+(?:\.\d+)?) kb/s").Groups[1].Value) * 1000;
                mediaFile.FrameRate = ToDouble(Regex.Match(line, @"(\d+(?:\.\d+)?) fps").Groups[1].Value);
                mediaFile.TotalFrames = (long)(mediaFile.Duration.TotalSeconds * mediaFile.FrameRate);
            }
            if (audio.Success)
            {
                string line = audio.Value;
                mediaFile.RawAudioFormat = audio.Groups[1].Value;
                // As in MediaInfoTool, the "mp" test comes first (mp3, mp2), then "aac".
                mediaFile.AudioFormat = mediaFile.RawAudioFormat.Contains("mp") ? MediaFormatEnum.MP : mediaFile.RawAudioFormat.Contains("aac") ? MediaFormatEnum.AAC : MediaFormatEnum.Unknown;
                mediaFile.SamplingRate = (long)ToDouble(Regex.Match(line, @"(\d+) Hz").Groups[1].Value);
                mediaFile.AudioBitRate = ToDouble(Regex.Match(line, @"(\d+(?:\.\d+)?) kb/s").Groups[1].Value) * 1000;
            }
            mediaFile.MediaType = video.Success ? MediaTypeEnum.Video : audio.Success ? MediaTypeEnum.Audio : MediaTypeEnum.Unknown;
            mediaFile.ConvertStart = 0;
            mediaFile.ConvertLength = mediaFile.Duration.TotalSeconds;
            mediaFile.InfoGathered = input >= 0;
        }

        /// <summary>
        /// Converts mediaFile to outputPath with the given ffmpeg output options on a background
        /// thread. thumbnailSize ("WxH") is given for video only; then a picture of that size is
        /// taken a tenth of the way into the result, into "Thumbnail Folder" beside it.
        /// </summary>
        public void EncodeVideoAsync(MediaFile mediaFile, string encodingArgs, string outputPath, int threads, string thumbnailSize)
        {
            Thread worker = new Thread(() => Encode(mediaFile, encodingArgs, outputPath, threads, thumbnailSize));
            worker.IsBackground = true;
            worker.Start();
        }

        private void Encode(MediaFile mediaFile, string encodingArgs, string outputPath, int threads, string thumbnailSize)
        {
            EncodedMedia encoded = new EncodedMedia();
            encoded.SourceMediaPath = mediaFile.Path;
            encoded.EncodedMediaPath = outputPath;
            string name = Path.GetFileName(mediaFile.Path);
            int total = (int)mediaFile.ConvertLength;
            try
            {
                string log;
                int exit = RunFFmpeg(string.Format("-i \"{0}\" -threads {1} {2}\"{3}\"", mediaFile.Path, threads, encodingArgs, outputPath), line =>
                {
                    Match m = Regex.Match(line, @"time=(\d+):(\d+):(\d+)");
                    EncodeProgressEventHandler progress = OnEncodeProgress;
                    if (m.Success && progress != null)
                    {
                        EncodeProgressEventArgs e = new EncodeProgressEventArgs();
                        e.MediaName = name;
                        e.CurrDateTime = Math.Min(total, int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60 + int.Parse(m.Groups[3].Value));
                        e.TotalDateTime = total;
                        e.Percentage = total > 0 ? e.CurrDateTime * 100d / total : 0;
                        progress(this, e);
                    }
                }, out log);
                encoded.EncodingLog = log;
                encoded.Success = exit == 0 && File.Exists(outputPath);
                if (encoded.Success && !string.IsNullOrEmpty(thumbnailSize))
                {
                    string folder = Path.Combine(Path.GetDirectoryName(outputPath), "Thumbnail Folder");
                    Directory.CreateDirectory(folder);
                    string thumbnail = Path.Combine(folder, Path.GetFileNameWithoutExtension(outputPath) + ".jpg");
                    RunFFmpeg(string.Format(CultureInfo.InvariantCulture, "-y -ss {0:0.##} -i \"{1}\" -vframes 1 -s {2} \"{3}\"", mediaFile.ConvertLength / 10, outputPath, thumbnailSize, thumbnail), null, out log);
                    if (File.Exists(thumbnail))
                        encoded.ThumbnailPath = thumbnail;
                }
            }
            catch (Exception ex)
            {
                encoded.Success = false;
                encoded.EncodingLog = ex.Message;
            }
            EncodeFinishedEventHandler finished = OnEncodeFinished;
            if (finished != null)
            {
                EncodeFinishedEventArgs e = new EncodeFinishedEventArgs();
                e.EncodedMediaInfo = encoded;
                finished(this, e);
            }
        }

        /// <summary>
        /// Runs ffmpeg with the arguments, hands each line it writes to standard error to onLine,
        /// and returns its exit code with the whole text in log.
        /// </summary>
        private int RunFFmpeg(string arguments, Action<string> onLine, out string log)
        {
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FFmpegPath ?? "");
            ProcessStartInfo start = new ProcessStartInfo(File.Exists(local) ? local : "ffmpeg", arguments);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.RedirectStandardError = true;
            start.RedirectStandardInput = true;
            StringBuilder text = new StringBuilder();
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                string line;
                while ((line = process.StandardError.ReadLine()) != null)
                {
                    text.AppendLine(line);
                    if (onLine != null)
                        onLine(line);
                }
                process.WaitForExit();
                log = text.ToString();
                return process.ExitCode;
            }
        }

        private static double ToDouble(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
