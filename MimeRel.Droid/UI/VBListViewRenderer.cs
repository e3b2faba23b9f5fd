/*
 * A list view renderer that keeps all of the standard renderer's behavior and only passes the
 * context through.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Droid.UI
{
    public class VBListViewRenderer : ListViewRenderer
    {

        public VBListViewRenderer(Context context) : base(context)
        {

        }
    }
}
