using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// A SearchBar whose Keyboard the platform renderer applies to the native input.
    /// </summary>
    public class ExtendedSearchBar : SearchBar
    {
    }
}
