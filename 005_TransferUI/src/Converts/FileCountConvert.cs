/*
 * Formats a count for a one-way binding. Integers above 999 become the string "999+" and other
 * integers pass through unchanged. Null input, or input that does not parse as an integer, yields
 * an empty string.
 */
using System;
using System.Windows.Data;

namespace TransferUI.Converts
{
    public class FileCountConvert : IValueConverter
    {

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // Parsing goes through ToString, so "1500" gives "999+", 42 gives 42 and "abc"
                    // throws inside the try and gives "". The result is an int or a string
                    // depending on the branch.
                    int i = int.Parse(value.ToString());

                    if (i > 999)
                    {
                        return "999+";
                    }
                    else
                    {
                        return i;
                    }
                }
                catch (Exception)
                {
                    return "";

                }
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
