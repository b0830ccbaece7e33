using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GarviVo.Converter.ConvertTools;
using GarviVo.Converter.MediaEntity;
using GarviVo.Converter.MediaInfo;
using Xunit;

namespace Tests
{
    // Needs Debian's ffmpeg (on PATH) and libmediainfo.
    // The converter is one instance a process, which the device import jobs use too: run with them, one at a time.
    [Collection("Devices")]
    public class ConverterTests
    {
        [Fact]
        public void SongImportedAsRingtoneBecomesA40SecondAacM4r()
        {
            string folder = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
            string song = Make(Path.Combine(folder, "song.mp3"), "sine=duration=50 -ab 128k");

            MediaConverter converter = MediaConverter.getInstence();
            converter.ReInit();
            ManualResetEvent done = new ManualResetEvent(false);
            converter.AllEncodeFinishedEvent += (id, counts) => done.Set();
            Assert.True(converter.CreateConvertInfo(song, true, true, true, true));
            converter.ConvertMedia(folder, true);
            Assert.True(done.WaitOne(60000));

            string ringtone = Assert.Single(converter.OutputPathList);
            Assert.Equal(".m4r", Path.GetExtension(ringtone));
            MediaFile probed = MediaInfoTool.getInstence().GetMediaInfo(ringtone);
            Assert.Equal(MediaFormatEnum.AAC, probed.AudioFormat);
            Assert.InRange(probed.Duration.TotalSeconds, 39.5, 40.5);
        }

        [Fact]
        public void SameNamedSongsAfterAnEmptyRunEachBecomeTheirOwnRingtone()
        {
            string folder = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
            string first = Path.Combine(folder, "a", "song.mp3"), second = Path.Combine(folder, "b", "song.mp3");
            foreach (string song in new[] { first, second })
            {
                Make(song, "sine=duration=50 -ab 128k");
            }

            MediaConverter converter = MediaConverter.getInstence();
            converter.ReInit();
            converter.ConvertMedia(folder, true);
            ManualResetEvent done = new ManualResetEvent(false);
            int finished = 0;
            double most = 0;
            MediaConverter.AllEncodeFinishedHandler onFinished = (id, counts) => { finished++; done.Set(); };
            MediaConverter.EncodeProgressHandler onProgress = (name, itemAt, itemTotal, at, total, single, overall) => most = Math.Max(most, overall);
            converter.AllEncodeFinishedEvent += onFinished;
            converter.EncodeProgressEvent += onProgress;
            Assert.True(converter.CreateConvertInfo(first, true, true, true, true));
            Assert.True(converter.CreateConvertInfo(second, true, true, true, true));
            converter.ConvertMedia(folder, true);
            Assert.True(done.WaitOne(120000));
            converter.AllEncodeFinishedEvent -= onFinished;
            converter.EncodeProgressEvent -= onProgress;

            Assert.Equal(1, finished);
            Assert.Equal(2, converter.OutputPathList.Distinct().Count(File.Exists));
            Assert.InRange(most, 0, 100);
        }

        [Fact]
        public void SilentH264VideoIsProbedAsH264Video()
        {
            string folder = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
            string video = Make(Path.Combine(folder, "clip.mp4"), "testsrc=duration=2:size=320x240 -c:v libx264");

            MediaFile probed = MediaInfoTool.getInstence().GetMediaInfo(video);
            Assert.Equal(MediaTypeEnum.Video, probed.MediaType);
            Assert.Equal(MediaFormatEnum.H264, probed.VideoFormat);
            Assert.Equal("1.333:1", probed.DAR);
        }

        /// <summary>A media file that ffmpeg makes from the lavfi source and output options given, in a new folder.</summary>
        private static string Make(string file, string source)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Process.Start(new ProcessStartInfo("ffmpeg", "-v quiet -f lavfi -i " + source + " \"" + file + "\"") { UseShellExecute = false }).WaitForExit();
            return file;
        }
    }
}
