// Stand-in for AndroidX.Core: ViewCompat, and AndroidX.Core.Content, which the head imports without
// using anything from it.
using Android.Content.Res;
using Android.Views;

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackgroundTintList(global::Android.Views.View view, ColorStateList tint)
        {
            view.BackgroundTintList = tint;
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Placeholder: the head imports AndroidX.Core.Content but uses none of it.</summary>
    public static class ContextCompat
    {
    }
}
