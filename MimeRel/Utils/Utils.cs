using Xamarin.Forms;

namespace MimeRel.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Hides the soft keyboard through the platform's IKeyboardHelper; does nothing where none
        /// is registered.
        /// </summary>
        public static void HideKeyboard()
        {
            DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
        }

        /// <summary>
        /// The extension of the file a URL points to, with its dot (".jpg"), or "" when its last
        /// path segment has none. Query and fragment are ignored.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }

            string path = url;
            System.Uri uri;
            if (System.Uri.TryCreate(url, System.UriKind.Absolute, out uri) && !uri.IsFile)
            {
                path = uri.AbsolutePath;
            }
            else
            {
                int end = path.IndexOfAny(new[] { '?', '#' });
                if (end >= 0)
                {
                    path = path.Substring(0, end);
                }
            }

            string name = path.Substring(path.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (dot < 0 || dot == name.Length - 1)
            {
                return "";
            }
            return name.Substring(dot);
        }
    }
}
