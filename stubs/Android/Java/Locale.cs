// Stand-in for java.util.Locale: the phone's language and country. The default comes from the
// MIMEREL_LOCALE setting (e.g. "es_AR", the default) unless a locale was set.
using System;

namespace Java.Util
{
    public sealed class Locale
    {
        static Locale current;

        public Locale(string language, string country)
        {
            Language = language ?? "";
            Country = country ?? "";
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>The phone's locale: the one set here, else MIMEREL_LOCALE, else es_AR.</summary>
        public static Locale Default
        {
            get
            {
                if (current != null)
                    return current;
                var setting = Environment.GetEnvironmentVariable("MIMEREL_LOCALE");
                var parts = (string.IsNullOrEmpty(setting) ? "es_AR" : setting).Split('_', 2);
                return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
            }
            set { current = value; }
        }

        /// <summary>"language_COUNTRY", or the language alone when there is no country.</summary>
        public override string ToString()
        {
            return Country.Length == 0 ? Language : Language + "_" + Country;
        }
    }
}
