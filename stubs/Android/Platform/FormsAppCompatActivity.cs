// Stands in for Xamarin.Forms' Android activity (FormsAppCompatActivity): it shows the application the
// head loads and tells it of the activity's lifecycle (start, sleep when stopped, resume).
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new System.ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            PhoneHost.Load(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application == null)
                return;
            if (!started)
            {
                started = true;
                application.SendStart();
            }
            else
            {
                application.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }
    }
}
