namespace MimeRel.Localization
{
    /// <summary>
    /// A platform locale tag such as "es-AR" or "es_AR" split into its language ("es") and
    /// locale ("AR") parts; a tag with no second part has an empty LocaleCode.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            var parts = platformCultureString.Replace("_", "-").Split('-');
            LanguageCode = parts[0];
            LocaleCode = parts.Length > 1 ? parts[1] : "";
        }

        public string LanguageCode { get; private set; }

        public string LocaleCode { get; private set; }
    }
}
