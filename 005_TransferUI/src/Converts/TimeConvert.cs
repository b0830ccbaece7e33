/*
 * Formats a bound time value as display text for one-way bindings. A parameter containing "voice"
 * routes the value to Helpers.FormatTime, and any other non-empty parameter yields an empty
 * string. With no parameter, a UInt32 or long goes to Helpers.GetTimeString, and other types give
 * "". A null value is returned unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TransferUI.Utilities;
using GarviVo.Parsers;


namespace TransferUI.Converts
{
    /// <summary>
    /// 转换时间格式
    /// </summary>
    public class TimeConvert : IValueConverter
    {
        #region IValueConverter Method 转换
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string result = "";
                if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                {
                    if (parameter.ToString().Contains("voice"))
                    {
                        result = Helpers.FormatTime(value);
                    }
                }
                else if (value is UInt32)
                {
                    // The UInt32 is round-tripped through its string form before being widened to
                    // long, so 90u becomes "90", then 90u, then 90L.
                    UInt32 str = UInt32.Parse(value.ToString());
                    result = Helpers.GetTimeString((long)str);
                }
                else if (value is long)
                {
                    result = Helpers.GetTimeString((long)value);
                }
                return result;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	    {
            // Two-way binding is not supported; writing back through this converter throws.
            throw new NotSupportedException();
	    }
        #endregion
    }
}
