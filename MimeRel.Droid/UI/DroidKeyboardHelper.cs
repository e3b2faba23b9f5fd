/*
 * Hides the soft keyboard for the main activity and clears focus from its window, doing nothing
 * when the activity or its input manager is unavailable.
 */
using Android.Content;
using MimeRel.Utils;
using Xamarin.Forms;

namespace MimeRel.Droid.UI
{
    public class DroidKeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var activity = MainActivity.Instance;
            var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            if (inputMethodManager != null && activity != null)
            {
                // The token is null when no view has focus and is passed on unchanged.
                var token = activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, Android.Views.InputMethods.HideSoftInputFlags.None);

                activity.Window.DecorView.ClearFocus();
            }
        }

    }
}
