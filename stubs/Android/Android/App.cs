// Stand-in for Android.App: activities and their lifecycle (driven by the phone stand-in, PhoneHost),
// services, and the manifest attributes the head declares its components with.
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public class Activity : Context
    {
        Window window;

        public Window Window => window ?? (window = new Window(this));

        /// <summary>The view that has focus in this activity's window, or null.</summary>
        public View CurrentFocus => PhoneHost.FocusedViewOf(this);

        internal bool IsResumed { get; private set; }
        internal bool IsStarted { get; private set; }
        internal bool IsFinishing { get; private set; }
        internal bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>The transition into the next activity; the stand-in screen does not animate.</summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>Closes this activity once it leaves the front.</summary>
        public void Finish()
        {
            IsFinishing = true;
            PhoneHost.ActivityFinished(this);
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        internal void PerformStart(bool restart)
        {
            if (restart)
                OnRestart();
            IsStarted = true;
            OnStart();
        }

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
        }

        internal void PerformPause()
        {
            IsResumed = false;
            OnPause();
        }

        internal void PerformStop()
        {
            IsStarted = false;
            OnStop();
        }

        internal void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
        }
    }

    public abstract class Service : Context
    {
    }

    /// <summary>A service that handles each intent sent to it on a worker thread.</summary>
    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}
