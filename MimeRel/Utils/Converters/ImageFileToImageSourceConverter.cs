using System;
using System.Globalization;
using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// The name of a downloaded image (as ApiHelper.DownloadImage hands it back) as the file in
    /// the "images" folder under LocalApplicationData; no name gives no image.
    /// </summary>
    public class ImageFileToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = value as string;
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string filePath = System.IO.Path.Combine(
                System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "images"),
                fileName);
            return ImageSource.FromFile(filePath);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
