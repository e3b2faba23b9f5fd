using Xamarin.Forms;

namespace MimeRel.Resources
{
    public static class ImageUtils
    {
        /// <summary>
        /// The image embedded in this assembly under Resources/Images with the given file name
        /// ("check.png").
        /// </summary>
        public static ImageSource GetImage(string fileName)
        {
            return ImageSource.FromResource("MimeRel.Resources.Images." + fileName, typeof(ImageUtils).Assembly);
        }
    }
}
