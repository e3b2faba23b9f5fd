/*
 * Renders the shared floating action button as a Material FloatingActionButton. The native view is
 * built when a new element is attached, then kept in step with the element's color and image, and
 * its clicks are forwarded to the element. Image file names become drawable resource IDs through
 * the main activity after the resource ID table is refreshed. On each layout the button is raised
 * above its siblings.
 */
using AndroidX.Core.View;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Widget;
using Google.Android.Material.FloatingActionButton;
using System.ComponentModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MimeRel.Droid.UI
{
    public class FloatingActionButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<Utils.FloatingActionButton, FloatingActionButton>
    {
        public FloatingActionButtonRenderer(Context context) : base(context) { }

        public static void Initialize() { }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Utils.FloatingActionButton> e)
        {
            base.OnElementChanged(e);
            // A null new element means the renderer is being detached, so no native view is built.
            if (e.NewElement == null)
            {
                return;
            }
            // A new native button is created each time a new element is attached.
            var fab = new FloatingActionButton(this.Context);

            ViewCompat.SetBackgroundTintList(fab, ColorStateList.ValueOf(Element.ButtonColor.ToAndroid()));
            fab.UseCompatPadding = true;



            // A null Image leaves no icon.
            var source = Element.Image;
            var imageSrc = source?.File;

            fab.SetScaleType(ImageView.ScaleType.CenterInside);
            fab.Size = 0;

            // set icon  
            if (imageSrc != null)
            {
                // Refreshes the resource IDs before the file name is looked up as a drawable.
                ResourceIdManager.UpdateIdValues();
                fab.SetImageResource(MainActivity.Instance.GetDrawableResourceId(imageSrc));

            }

            // set clicked  
            fab.Click += Fab_Click;
            SetNativeControl(fab);
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Moves the button to the top of its parent's drawing order, so sibling views laid out
            // over it don't hide it.
            Control.BringToFront();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var nativeFab = Control;
            if (e.PropertyName == nameof(Element.ButtonColor))
            {
                ViewCompat.SetBackgroundTintList(nativeFab, ColorStateList.ValueOf(Element.ButtonColor.ToAndroid()));
            }

            if (e.PropertyName == nameof(Element.Image))
            {
                var source = Element.Image;
                var fileName = source?.File;
                    
                // A null file name leaves the current icon unchanged.
                if (fileName != null)
                {
                    ResourceIdManager.UpdateIdValues();
                    nativeFab.SetImageResource(MainActivity.Instance.GetDrawableResourceId(fileName));
                } 
            }
            // The native view is updated before the base handler runs.
            base.OnElementPropertyChanged(sender, e);
        }
        void Fab_Click(object sender, EventArgs e)
        {
            ((IButtonController)Element).SendClicked(); // this maps to clicked command  
        }
    }
}
