/*
 * Kind of a probed media file; the converter decides by it which device limits and which
 * conversion settings apply.
 */
namespace GarviVo.Converter.MediaEntity
{
    public enum MediaTypeEnum
    {
        Video,
        Audio,
        Ringtone,
        Unknown,
    }
}
