using System;
using System.Globalization;
using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// true to false and back; null counts as false.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
