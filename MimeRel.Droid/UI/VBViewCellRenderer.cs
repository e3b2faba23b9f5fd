/*
 * A view cell renderer that behaves the same as the standard one.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Droid.UI
{
    public class VBViewCellRenderer : ViewCellRenderer
    {
        public VBViewCellRenderer()
        {
            
        }
    }
}
