/*
 * Time conversions for the device's files: the iPod database counts seconds from 1904-01-01 (Mac
 * epoch, local time), the SQLite databases of iOS count seconds from 2001-01-01 (UTC), AFC reports
 * seconds from 1970 (UTC). Also formats durations for display.
 */
using System;
using System.Globalization;

namespace GarviVo.Parsers
{
    public static class Helpers
    {
        private static readonly DateTime Epoch1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Local);
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>iPod database time stamp (seconds since 1904, local time).</summary>
        public static DateTime GetDateTimeFromTimeStamp(uint timeStamp)
        {
            return Epoch1904.AddSeconds(timeStamp);
        }

        public static uint GetTimeStampFromDate(DateTime dateTime)
        {
            if (dateTime <= Epoch1904)
            {
                return 0;
            }
            return (uint)(dateTime.ToLocalTime() - Epoch1904).TotalSeconds;
        }

        /// <summary>iOS database time stamp (seconds since 2001, UTC) in local time.</summary>
        public static DateTime GetDateTimeFromTimeStamp2001(uint timeStamp)
        {
            return Epoch2001.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>Seconds since 1970 (UTC) shifted by the device's offset from UTC in seconds.</summary>
        public static DateTime GetDateTimeFromTimeStamp1970(long seconds, long offsetFromUTC)
        {
            return Epoch1970.AddSeconds(seconds + offsetFromUTC);
        }

        /// <summary>A duration in seconds as m:ss, or h:mm:ss from one hour.</summary>
        public static string GetTimeString(long seconds)
        {
            return GetTimeString(seconds, false);
        }

        /// <summary>As GetTimeString(seconds); with alwaysHours the hours are shown even when 0.</summary>
        public static string GetTimeString(long seconds, bool alwaysHours)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(seconds, 0));
            long hours = (long)time.TotalHours;
            if (hours > 0 || alwaysHours)
            {
                return string.Format("{0}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds);
            }
            return string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>Elapsed or remaining job time as hh:mm:ss.</summary>
        public static string GetProgressTimeString(long seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(seconds, 0));
            return string.Format("{0:00}:{1:00}:{2:00}", (long)time.TotalHours, time.Minutes, time.Seconds);
        }

        /// <summary>A duration given in seconds as any number or numeric text (e.g. a voice memo's length).</summary>
        public static string FormatTime(object value)
        {
            double seconds;
            if (value == null || !double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return string.Empty;
            }
            return GetTimeString((long)Math.Round(seconds));
        }
    }
}
