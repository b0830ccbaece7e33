using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GarviVo.Converter.ConvertTools;
using GarviVo.Converter.MediaEntity;
using GarviVo.Converter.MediaInfo;
using Xunit;

namespace Tests
{
    // Needs Debian's ffmpeg (on PATH) and libmediainfo. The converter is one instance for the process, which the
    // import jobs of the Devices collection reset: the two don't run at once.
    [Collection("Devices")]
    public class ConverterTests
    {
        [Fact]
        public void SongImportedAsRingtoneBecomesA40SecondAacM4r()
        {
            string folder = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string song = Path.Combine(folder, "song.mp3");
            Process.Start(new ProcessStartInfo("ffmpeg", "-v quiet -f lavfi -i sine=duration=50 -ab 128k \"" + song + "\"") { UseShellExecute = false }).WaitForExit();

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
    }
}
