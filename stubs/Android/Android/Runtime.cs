// Stand-in for Android.Runtime (Xamarin.Android) and Android.OS: the resource id table refresh and the
// bundle / binder types the head names.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The real call copies library resource ids into the app's Resource class; here every id the
        // head uses is already a constant of its own Resource class, so there is nothing to copy.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    /// <summary>Saved instance state handed to OnCreate (null on a fresh start).</summary>
    public sealed class Bundle
    {
    }

    /// <summary>A token naming a window (View.WindowToken).</summary>
    public interface IBinder
    {
    }

    internal sealed class Binder : IBinder
    {
    }
}
