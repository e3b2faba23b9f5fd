/*
 * Acts as the launcher entry that opens the main activity at once, with no transition animation,
 * and then closes itself.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace MimeRel.Droid
{
    [Activity(Theme = "@style/MainTheme.Base.Splash", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
            OverridePendingTransition(0, 0);
            // Finishing here, together with NoHistory, keeps the splash out of the back stack, so
            // Back never returns to it.
            Finish();
        }
    }
}
