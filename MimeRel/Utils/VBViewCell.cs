using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// The row cell of VBListView; the platform head gives it its own renderer.
    /// </summary>
    public class VBViewCell : ViewCell
    {
    }
}
