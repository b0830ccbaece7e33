/*
 * Events of ConvertEncoder: progress of the running encode (seconds done of the seconds to
 * convert, and the percentage) and the end of an encode with its result.
 */
using System;

namespace GarviVo.Converter.FFMPEGEncoderAsync
{
    public delegate void EncodeProgressEventHandler(object sender, EncodeProgressEventArgs e);

    public delegate void EncodeFinishedEventHandler(object sender, EncodeFinishedEventArgs e);

    public class EncodeProgressEventArgs : EventArgs
    {
        public string MediaName { get; set; }

        public int CurrDateTime { get; set; }

        public int TotalDateTime { get; set; }

        public double Percentage { get; set; }
    }

    public class EncodeFinishedEventArgs : EventArgs
    {
        public EncodedMedia EncodedMediaInfo { get; set; }
    }
}
