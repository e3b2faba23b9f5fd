using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.Localization
{
    /// <summary>
    /// {local:Translate Key} / {local:Translate Text=Key}: the AppResources text of the key for the
    /// culture the App took from ILocalize at start (AppResources.Culture, else the UI culture).
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        /// <summary>
        /// The service provider is not used, so code may call it with null. A key with no text
        /// comes back as the key itself.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            var translation = AppResources.ResourceManager.GetString(Text, AppResources.Culture);

            if (translation == null)
            {
                translation = Text;
            }
            return translation;
        }
    }
}
