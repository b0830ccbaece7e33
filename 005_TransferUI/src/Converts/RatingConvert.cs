/*
 * Turns an integer rating into a row of 12-pixel star images for display, or an empty string when
 * there is nothing to show; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using  System.Windows.Media.Imaging;
namespace TransferUI.Converts
{
    public class RatingConvert : IValueConverter
    {

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Values of 20 or more are divided by 20 with integer division, so 60 gives 3
                // stars and 39 gives 1; values below 20 are used as the star count as they are, so
                // 3 gives 3.
                int rating = (int)value;
                if (rating >= 20)
                {
                    rating = rating / 20;
                }
                if (rating == 0)
                {
                    return "";
                }

                // A negative count skips the loop and returns an empty panel, not an empty string.
                WrapPanel wp = new WrapPanel();
                for (int i = 0; i < rating; i++)
                {
                    Image ig = new Image();
                    ig.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/DataGrid/star.png"));
                    ig.Width = 12;
                    ig.Height = 12;
                    wp.Children.Add(ig);
                }
                return wp;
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
