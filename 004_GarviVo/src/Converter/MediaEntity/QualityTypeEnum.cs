/*
 * Conversion quality picked in the settings; ConfigPlist stores it by name.
 */
namespace GarviVo.Converter.MediaEntity
{
    public enum QualityTypeEnum
    {
        LowQuality,
        HighQuality,
    }
}
