/*
 * Codecs the converter probes for and converts to: video (H264, MPEG4), audio (MP for MPEG audio
 * such as mp3, AAC), Unknown for anything else, and the two settings that turn conversion off.
 * ConfigPlist stores a choice by its name, so the names are part of the saved file.
 */
namespace GarviVo.Converter.MediaEntity
{
    public enum MediaFormatEnum
    {
        H264,
        MPEG4,
        MP,
        AAC,
        Unknown,
        noMediaConvert,
        noAudiaConvert,
    }
}
