using System;
using System.Globalization;
using System.Threading;
using Java.Util;
using MimeRel.Localization;

namespace MimeRel.Droid
{
    /// <summary>
    /// Maps the phone's locale to a .NET culture, trying the full tag, then the language part, then
    /// Spanish.
    /// </summary>
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
        /// <summary>
        /// Never returns null: every failing lookup ends at the "es" culture.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLanguage = "es";
            var androidLocale = Java.Util.Locale.Default; // Returns in pattern of "<language>_<countryCode>"
            // Java reports "en_US"; .NET expects "en-US", so underscores become hyphens before the
            // lookup.
            androidLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));  // Pattern now "<language>-<countryCode>"
            System.Globalization.CultureInfo ci = null;
            try
            {
                ci = new System.Globalization.CultureInfo(androidLanguage);
            }
            catch (CultureNotFoundException)
            {
                //  Android locale not valid .NET culture (eg. "en-ES" : English in Spain)
                // fallback to first characters, in this case "en"
                try
                {
                    // PlatformCulture splits the tag so only the language part is tried, e.g.
                    // "en-ES" becomes "en".
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(androidLanguage));
                    ci = new System.Globalization.CultureInfo(fallback);
                }
                catch (CultureNotFoundException)
                {
                    // Android language not valid .NET culture, falling back to Spanish
                    ci = new System.Globalization.CultureInfo("es");
                }
            }
            return ci;

        }

        /// <summary>
        /// Only the listed tags are rewritten; any other tag passes through unchanged.
        /// </summary>
        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET 
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            return netLanguage;
        }
        /// <summary>
        /// "gsw" maps to "de-CH" rather than a bare language, since it has no close match as a
        /// language code alone.
        /// </summary>
        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
            }
            return netLanguage;
        }
    }
}
