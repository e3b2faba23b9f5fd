using System.Globalization;

namespace MimeRel.Localization
{
    /// <summary>
    /// Implemented by each platform head: the phone's culture and setting it on the running thread.
    /// </summary>
    public interface ILocalize
    {
        void SetLocale(CultureInfo ci);

        CultureInfo GetCurrentCultureInfo();
    }
}
