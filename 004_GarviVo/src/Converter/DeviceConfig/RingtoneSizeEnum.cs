/*
 * Length of a converted ringtone. Sec25 and Sec40 are clip lengths whose values are the seconds
 * (MediaConverter uses the number); SecRest keeps the rest of the song from the start second.
 * RingtoneConfigPlist stores the choice by its name.
 */
namespace GarviVo.Converter.DeviceConfig
{
    public enum RingtoneSizeEnum
    {
        SecRest = 0,
        Sec25 = 25,
        Sec40 = 40,
    }
}
