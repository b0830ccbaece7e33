/*
 * Enum constants for media information queries. The MediaTypes and InfoFileOptions members use
 * single-bit values so they can be combined, but only InfoFileOptions is marked Flags. StreamKind,
 * InfoKind and InfoOptions are numbered from 0 in the order written.
 */
using System;

namespace ToolsHelper.MediaInfo
{
    public enum MediaTypes
    {
        None   = 0x00,
        Audio  = 0x01,
        Video  = 0x02,
        Photo  = 0x04,
        Text   = 0x08,
        Chapters = 0x10,
        MenuCount = 0x20,
    }

    [Flags]
    public enum InfoFileOptions
    {
        FileOption_Nothing = 0x00,
		FileOption_NoRecursive = 0x01,
		FileOption_CloseAll = 0x02,
		FileOption_Max = 0x04
    }

    /* StreamsInfo */
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Chapters,
        Image
    };

    public enum InfoKind
    {
        Name,
        Text,
        Measure,
        Options,
        NameText,
        MeasureText,
        Info,
        HowTo
    };

    public enum InfoOptions
    {
        ShowInInform,
        Support,
        ShowInSupported,
        TypeOfValue
    }
}
