using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.Resources
{
    /// <summary>
    /// {img:ImageResource Source=logo_app.png} or {img:ImageResource logo_app.png}: an embedded
    /// image (ImageUtils.GetImage). Needs no service provider.
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            return ImageUtils.GetImage(Source);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
