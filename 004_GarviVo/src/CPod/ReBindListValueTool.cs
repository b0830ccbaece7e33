/*
 * After an import, records in the device which media kinds got new tracks, so that only their
 * lists are bound again: the device's ReBindListValue becomes the union of those kinds' bits.
 */
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.CPod
{
    public static class ReBindListValueTool
    {
        public static void ResetReBindListValue(IPod pod, MediaType[] mediaTypes)
        {
            uint value = 0;
            foreach (MediaType type in mediaTypes)
            {
                value |= (uint)type;
            }
            pod.ReBindListValue = value;
        }
    }
}
