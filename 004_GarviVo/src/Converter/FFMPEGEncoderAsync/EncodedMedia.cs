/*
 * Result of one ConvertEncoder encode: the source, the output, the thumbnail taken from a
 * converted video (null when none was made), ffmpeg's log, and whether the output was written.
 */
namespace GarviVo.Converter.FFMPEGEncoderAsync
{
    public class EncodedMedia
    {
        public string SourceMediaPath { get; set; }

        public string EncodedMediaPath { get; set; }

        public string ThumbnailPath { get; set; }

        public string EncodingLog { get; set; }

        public bool Success { get; set; }
    }
}
