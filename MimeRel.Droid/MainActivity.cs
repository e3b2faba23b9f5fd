using Android.App;
using Android.OS;
using MimeRel.Droid.Service;
using MimeRel.Droid.UI;
using Xamarin.Forms;

namespace MimeRel.Droid
{
    /// <summary>
    /// The activity SplashActivity starts; it hosts the shared App and schedules or cancels the
    /// background QR validation job when the App asks for it.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Instance = this;

            global::Xamarin.Forms.Forms.Init(this, bundle);
            FloatingActionButtonRenderer.Initialize();

            // AutoRefreshFrequency is in seconds; the job is scheduled in whole minutes, and only
            // while background validation is on.
            MessagingCenter.Subscribe<App>(this, "ScheduleQrValidation", (sender) =>
            {
                if (App.Database.IsAutoRefreshEnabled)
                    SyncJob.Schedule(this, App.Database.AutoRefreshFrequency / 60);
            });
            MessagingCenter.Subscribe<App>(this, "CancelQrValidation", (sender) => SyncJob.Cancel(this));

            LoadApplication(new App());
        }

        /// <summary>
        /// The id of the drawable with this name, or 0 when there is none.
        /// </summary>
        public int GetDrawableResourceId(string name)
        {
            var field = typeof(Resource.Drawable).GetField(name);
            return field == null ? 0 : (int)field.GetValue(null);
        }
    }
}
