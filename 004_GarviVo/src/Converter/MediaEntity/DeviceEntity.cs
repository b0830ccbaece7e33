/*
 * Builds a fixed capability profile for one device family. The constructor stores the family and
 * then runs Init, whose switch writes every codec, bitrate, screen and video-size property in one
 * pass. Callers read the result through the public properties. These are plain field wrappers with
 * public setters, so any value can be overridden after construction. Bitrates are in bits per
 * second, and a 0 bitrate or 0 size marks something the device lacks. A family with no case in the
 * switch keeps every field at its initial value: no format supported and every limit 0.
 */
namespace GarviVo.Converter.MediaEntity
{
    /// <summary>
    /// Each instance holds one family's profile; nothing is shared between instances, and nothing
    /// recomputes the values after construction.
    /// </summary>
    public class DeviceEntity
    {
        /// <summary>
        /// Family the profile was built from; Init reads the constructor's argument rather than
        /// this field, so the field only records it.
        /// </summary>
        private IPodFamily _iPodFamilyType;
        /// <summary>
        /// MPEG-4 video limits: whether the device plays it, the top video bitrate, the audio codec
        /// paired with it and that audio's top bitrate. For families without MPEG-4, Init sets both
        /// bitrates to 0 and the format to Unknown.
        /// </summary>
        private bool _isSupportMPEG4 = false;
        private long _MPEG4VideoMaxBitrate = 0;
        private MediaFormatEnum _MPEG4AudioFormat;
        private long _MPEG4AudioMaxBitrate = 0;

        /// <summary>
        /// H.264 limits, laid out the same way as the MPEG-4 group above and set independently of
        /// it, so a device can take one codec and not the other.
        /// </summary>
        private bool _isSupportH264 = false;
        private long _H264VideoMaxBitrate = 0;
        private MediaFormatEnum _H264AudioFormat;
        private long _H264AudioMaxBitrate = 0;

        /// <summary>
        /// Screen size and the largest video frame the device accepts, in pixels. The two pairs are
        /// independent: usually the largest video is bigger than the screen, as with 800x600
        /// against 320x240. Audio-only models get 0 for all four.
        /// </summary>
        private int _screenWidth = 0;
        private int _screenHeight = 0;
        private int _videoMaxWidth = 0;
        private int _videoMaxHeight = 0;

        /// <summary>
        /// General audio support, separate from the audio tracks paired with video above. Unlike
        /// its neighbours, _isSupportMP3 has no initializer, but a bool field still starts false,
        /// so an unmatched family also reports no MP3.
        /// </summary>
        private bool _isSupportMP3;
        private bool _isSupportAAC = false;
        /// <summary>
        /// Top audio-only bitrate; every listed family gets 320000 (320 kbps), while an unmatched
        /// family keeps 0.
        /// </summary>
        private long _audioMaxBitrate = 0;


        /// <summary>
        /// Setting this after construction only changes the stored family; Init is not run again,
        /// so the other properties keep the values of the family the instance was built with.
        /// </summary>
        public IPodFamily IPodFamilyType
        {
            get { return _iPodFamilyType; }
            set { _iPodFamilyType = value; }
        }

        public bool IsSupportMPEG4
        {
            get { return _isSupportMPEG4; }
            set { _isSupportMPEG4 = value; }
        }

        /// <summary>
        /// Bits per second, so 2500000 is 2500 kbps; 0 whenever MPEG-4 is not supported.
        /// </summary>
        public long MPEG4VideoMaxBitrate
        {
            get { return _MPEG4VideoMaxBitrate; }
            set { _MPEG4VideoMaxBitrate = value; }
        }

        /// <summary>
        /// Audio codec expected inside an MPEG-4 video; every video-capable family in Init uses
        /// AAC.
        /// </summary>
        public MediaFormatEnum MPEG4AudioFormat
        {
            get { return _MPEG4AudioFormat; }
            set { _MPEG4AudioFormat = value; }
        }

        public long MPEG4AudioMaxBitrate
        {
            get { return _MPEG4AudioMaxBitrate; }
            set { _MPEG4AudioMaxBitrate = value; }
        }

        public bool IsSupportH264
        {
            get { return _isSupportH264; }
            set { _isSupportH264 = value; }
        }

        /// <summary>
        /// Bits per second; this can differ from the MPEG-4 limit on the same device: iPod_Gen5
        /// allows 2500000 for MPEG-4 but only 768000 for H.264.
        /// </summary>
        public long H264VideoMaxBitrate
        {
            get { return _H264VideoMaxBitrate; }
            set { _H264VideoMaxBitrate = value; }
        }

        public MediaFormatEnum H264AudioFormat
        {
            get { return _H264AudioFormat; }
            set { _H264AudioFormat = value; }
        }

        public long H264AudioMaxBitrate
        {
            get { return _H264AudioMaxBitrate; }
            set { _H264AudioMaxBitrate = value; }
        }

        /// <summary>
        /// Physical screen size, which Init sets separately from VideoMaxWidth and VideoMaxHeight.
        /// </summary>
        public int ScreenWidth
        {
            get { return _screenWidth; }
            set { _screenWidth = value; }
        }

        public int ScreenHeight
        {
            get { return _screenHeight; }
            set { _screenHeight = value; }
        }

        /// <summary>
        /// Largest frame width the device accepts, not the screen width; on the larger iPads it is
        /// smaller than the screen.
        /// </summary>
        public int VideoMaxWidth
        {
            get { return _videoMaxWidth; }
            set { _videoMaxWidth = value; }
        }

        public int VideoMaxHeight
        {
            get { return _videoMaxHeight; }
            set { _videoMaxHeight = value; }
        }

        public bool IsSupportMP3
        {
            get { return _isSupportMP3; }
            set { _isSupportMP3 = value; }
        }

        /// <summary>
        /// General AAC support; it differs from MP3 support only for iPod_Gen1_Gen2, iPod_Gen3 and
        /// iPod_Shuffle_Gen1, where it is false.
        /// </summary>
        public bool IsSupportAAC
        {
            get { return _isSupportAAC; }
            set { _isSupportAAC = value; }
        }

        public long AudioMaxBitrate
        {
            get { return _audioMaxBitrate; }
            set { _audioMaxBitrate = value; }
        }

        /// <summary>
        /// Init has to run after the family is stored, because otherwise every property stays at
        /// its field default. It switches on its own parameter, so it receives the same value the
        /// constructor just stored.
        /// </summary>
        public DeviceEntity(IPodFamily iPodFamily)
        {
            IPodFamilyType = iPodFamily;
            Init(IPodFamilyType);
        }

        /// <summary>
        /// Each case assigns all fifteen capability properties, so no listed family relies on the
        /// field initializers. There is no default branch, so an unlisted family passes through
        /// untouched and keeps the initial values. The parameter shadows the IPodFamilyType
        /// property but holds the same value when called from the constructor.
        /// </summary>
        private void Init(IPodFamily IPodFamilyType)
        {
            switch (IPodFamilyType)
            {
                // Earliest models: audio only, MP3 without AAC, and no screen size recorded.
                case IPodFamily.iPod_Gen1_Gen2:
                case IPodFamily.iPod_Gen3:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = false;
                    MPEG4VideoMaxBitrate = 0;
                    MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    MPEG4AudioMaxBitrate = 0;

                    IsSupportH264 = false;
                    H264VideoMaxBitrate = 0;
                    H264AudioFormat = MediaFormatEnum.Unknown;
                    H264AudioMaxBitrate = 0;

                    ScreenWidth = 0;
                    ScreenHeight = 0;
                    VideoMaxWidth = 0;
                    VideoMaxHeight = 0;

                    IsSupportMP3 = true;
                    IsSupportAAC = false;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // Audio-only group that also takes AAC; everything video-related is zeroed.
                case IPodFamily.iPod_Mini:
                case IPodFamily.iPod_Gen4:
                case IPodFamily.iPod_Gen4_2:
                case IPodFamily.iPod_Nano_Gen1:
                case IPodFamily.iPod_Nano_Gen2:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = false;
                    MPEG4VideoMaxBitrate = 0;
                    MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    MPEG4AudioMaxBitrate = 0;

                    IsSupportH264 = false;
                    H264VideoMaxBitrate = 0;
                    H264AudioFormat = MediaFormatEnum.Unknown;
                    H264AudioMaxBitrate = 0;

                    ScreenWidth = 0;
                    ScreenHeight = 0;
                    VideoMaxWidth = 0;
                    VideoMaxHeight = 0;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps


                    break;
                // First video-capable family in the switch; H.264 is capped at 768000 bps, well
                // below the 2500000 bps MPEG-4 cap.
                case IPodFamily.iPod_Gen5:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 768000;//768kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 320;
                    ScreenHeight = 240;
                    VideoMaxWidth = 800;
                    VideoMaxHeight = 600;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps
                    break;

                // Same as iPod_Gen5 except that the H.264 cap rises to 1500000 bps.
                case IPodFamily.iPod_Classic:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 1500000;//1500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 320;
                    ScreenHeight = 240;
                    VideoMaxWidth = 800;
                    VideoMaxHeight = 600;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps
                    break;
                // MPEG-4 only: H.264 is off, with zero bitrates and an Unknown audio format, while
                // the screen and largest video match iPod_Gen5.
                case IPodFamily.iPod_Nano_Gen3:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = false;
                    H264VideoMaxBitrate = 0;
                    H264AudioFormat = MediaFormatEnum.Unknown;
                    H264AudioMaxBitrate = 0;


                    ScreenWidth = 320;
                    ScreenHeight = 240;
                    VideoMaxWidth = 800;
                    VideoMaxHeight = 600;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps
                    break;
                // Both video codecs are capped at 2500000 bps, with the same 320x240 screen and
                // 800x600 largest video as the families above.
                case IPodFamily.iPod_Nano_Gen4:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 320;
                    ScreenHeight = 240;
                    VideoMaxWidth = 800;
                    VideoMaxHeight = 600;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps
                    break;
                // Wider screen, 376x240 (about 1.57:1), with a 768x576 largest video; the codec
                // limits match iPod_Nano_Gen4.
                case IPodFamily.iPod_Nano_Gen5:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 376;
                    ScreenHeight = 240;
                    VideoMaxWidth = 768;
                    VideoMaxHeight = 576;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps
                    break;
                // Screen 432x240 (1.8:1) with a 720x576 largest video; the codec limits are
                // unchanged from iPod_Nano_Gen5.
                case IPodFamily.iPod_Nano_Gen7:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 432;
                    ScreenHeight = 240;
                    VideoMaxWidth = 720;
                    VideoMaxHeight = 576;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps
                    break;
                // iPod_Nano_Gen6 shares the shuffle profile here: no video, no screen size, and
                // both MP3 and AAC.
                case IPodFamily.iPod_Nano_Gen6:
                case IPodFamily.iPod_Shuffle_Gen2:
                case IPodFamily.iPod_Shuffle_Gen3:
                case IPodFamily.iPod_Shuffle_Gen4:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = false;
                    MPEG4VideoMaxBitrate = 0;
                    MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    MPEG4AudioMaxBitrate = 0;

                    IsSupportH264 = false;
                    H264VideoMaxBitrate = 0;
                    H264AudioFormat = MediaFormatEnum.Unknown;
                    H264AudioMaxBitrate = 0;

                    ScreenWidth = 0;
                    ScreenHeight = 0;
                    VideoMaxWidth = 0;
                    VideoMaxHeight = 0;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // Like the first group: MP3 only, with AAC off.
                case IPodFamily.iPod_Shuffle_Gen1:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = false;
                    MPEG4VideoMaxBitrate = 0;
                    MPEG4AudioFormat = MediaFormatEnum.Unknown;
                    MPEG4AudioMaxBitrate = 0;

                    IsSupportH264 = false;
                    H264VideoMaxBitrate = 0;
                    H264AudioFormat = MediaFormatEnum.Unknown;
                    H264AudioMaxBitrate = 0;

                    ScreenWidth = 0;
                    ScreenHeight = 0;
                    VideoMaxWidth = 0;
                    VideoMaxHeight = 0;

                    IsSupportMP3 = true;
                    IsSupportAAC = false;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // 480x320 screen with a 640x480 largest video; MPEG-4 is allowed up to 2500000
                // bps, while H.264 is off with both its bitrates at 0.
                case IPodFamily.iPod_Touch_1:
                case IPodFamily.iPod_Touch_2:
                case IPodFamily.iPod_Touch_3:
                case IPodFamily.iPhone_3G:
                case IPodFamily.iPhone_3GS:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = false;
                    H264VideoMaxBitrate = 0;
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 0;


                    ScreenWidth = 480;
                    ScreenHeight = 320;
                    VideoMaxWidth = 640;
                    VideoMaxHeight = 480;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // This family gets H.264 at 1500000 bps, which the group in the case above does
                // not.
                case IPodFamily.iPhone:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 1500000;//1500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 480;
                    ScreenHeight = 320;
                    VideoMaxWidth = 640;
                    VideoMaxHeight = 480;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // 960x640 screen; from this group to the end of the switch, both codecs are capped
                // at 2500000 bps and the largest video is 1920x1080.
                case IPodFamily.iPod_Touch_4:
                case IPodFamily.iPhone_4:
                case IPodFamily.iPhone_4S:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 960;
                    ScreenHeight = 640;
                    VideoMaxWidth = 1920;
                    VideoMaxHeight = 1080;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // Same limits as the group above, with a 1136x640 screen.
                case IPodFamily.iPod_Touch_5:
                case IPodFamily.iPhone_5:
                case IPodFamily.iPhone_5C:
                case IPodFamily.iPhone_5S:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 1136;
                    ScreenHeight = 640;
                    VideoMaxWidth = 1920;
                    VideoMaxHeight = 1080;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // 1024x768 screen, still smaller than the 1920x1080 largest video.
                case IPodFamily.iPad_1:
                case IPodFamily.iPad_2:
                case IPodFamily.iPad_mini:
                case IPodFamily.iPad_mini_2:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 1024;
                    ScreenHeight = 768;
                    VideoMaxWidth = 1920;
                    VideoMaxHeight = 1080;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
                // The only group whose screen, 2048x1536, is larger than its largest video,
                // 1920x1080, in both directions. A size fitted to the screen alone would therefore
                // exceed VideoMaxWidth and VideoMaxHeight.
                case IPodFamily.The_New_iPad:
                case IPodFamily.iPad_4:
                case IPodFamily.iPad_Air:
                    //mpeg4,h264,mpeg4 pro,3g
                    IsSupportMPEG4 = true;
                    MPEG4VideoMaxBitrate = 2500000;//2500kbps
                    MPEG4AudioFormat = MediaFormatEnum.AAC;
                    MPEG4AudioMaxBitrate = 160000;//160kbps


                    IsSupportH264 = true;
                    H264VideoMaxBitrate = 2500000;//2500kbps
                    H264AudioFormat = MediaFormatEnum.AAC;
                    H264AudioMaxBitrate = 160000;//160kbps


                    ScreenWidth = 2048;
                    ScreenHeight = 1536;
                    VideoMaxWidth = 1920;
                    VideoMaxHeight = 1080;

                    IsSupportMP3 = true;
                    IsSupportAAC = true;
                    AudioMaxBitrate = 320000;//320kbps

                    break;
            }
        }
    }
}
