using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Google.Android.Material.BottomNavigation;
using Android.Views;
using Google.Android.Material.Internal;
using Android.Animation;
using Android.Util;
using AndroidX.Core.Content;
using Android.Graphics;
using MimeRel.Utils;

namespace MimeRel.Droid.UI
{
        /// <summary>
        /// Forces bottom tab labels to stay visible instead of shifting only the selected one.
        /// </summary>
        public class NoShiftEffect : PlatformEffect
        {
            protected override void OnAttached()
            {
            // we must wait until we our control wrapped in container after page initialized using layout renderer...
               var layoutRenderer = Container.GetChildAt(0) as ViewGroup;
               // Child 0 is the page layout and child 1 the bottom bar; any other structure leaves
               // the tabs untouched.
               if (layoutRenderer == null) return;

               var bottomNavigationView = layoutRenderer.GetChildAt(1) as BottomNavigationView;
               if (bottomNavigationView == null) return; //just to make sure that code is running on the correct platform
        
                bottomNavigationView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;

                // Cast throws if the first child of the bottom bar is not its menu view.
                BottomNavigationMenuView bottomNavigationMenuView = (BottomNavigationMenuView)bottomNavigationView.GetChildAt(0);
                for (int i = 0; i < bottomNavigationMenuView.ChildCount; i++)
                {
                }
            }

            protected override void OnDetached()
            {

            }
        }
}
