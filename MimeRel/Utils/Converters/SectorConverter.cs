using System;
using System.Globalization;
using Xamarin.Forms;
using MimeRel.Data.Model;

namespace MimeRel.Utils
{
    /// <summary>
    /// A sector code ("0005") as its description ("MECÁNICA"); an unknown code is shown as is.
    /// </summary>
    public class SectorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NewSector sector;
            if (value is string code && NewSector.Sectores.TryGetValue(code, out sector))
            {
                return sector.Descripcion;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
