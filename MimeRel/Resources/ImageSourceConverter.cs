using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.Resources
{
    /// <summary>
    /// An embedded image's file name (e.g. a model's "icon_circle_qr.png") as its image; no name
    /// gives no image. Usable in XAML as {img:ImageSourceConverter}.
    /// </summary>
    public class ImageSourceConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = value as string;
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            return ImageUtils.GetImage(fileName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
