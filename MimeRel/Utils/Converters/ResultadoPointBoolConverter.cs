using System;
using System.Globalization;
using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// A checklist point's Resultado (int?) as the check box's value (bool?): null is unanswered,
    /// 0 is passed (true), any other code failed (false). Back: true is 0, false is 1.
    /// </summary>
    public class ResultadoPointBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return (bool)value ? 0 : 1;
        }
    }
}
