// Stand-in for Android.Content (Context, Intent, PackageManager, ColorStateList): starting activities
// and other apps goes to the phone stand-in (Xamarin.Forms.Platform.Android.PhoneHost).
using System;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    public abstract class Context
    {
        public const string InputMethodService = "input_method";

        /// <summary>The system service registered under name (only the input method manager here), or null.</summary>
        public object GetSystemService(string name)
        {
            return name == InputMethodService ? PhoneHost.InputMethods : null;
        }

        public PM.PackageManager PackageManager => PhoneHost.Packages;

        /// <summary>Starts the activity the intent names, or the installed app that handles its data;
        /// throws ActivityNotFoundException when no app does.</summary>
        public void StartActivity(Intent intent)
        {
            PhoneHost.StartActivity(this, intent);
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal string Action { get; }
        internal Android.Net.Uri Data { get; }
        internal Type Component { get; }

        /// <summary>The component that would handle this intent, or null when nothing installed does.</summary>
        public ComponentName ResolveActivity(PM.PackageManager pm)
        {
            return pm.Resolve(this);
        }
    }

    public sealed class ComponentName
    {
        internal ComponentName(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }

        public override string ToString() => ClassName;
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager
    {
        internal PackageManager()
        {
        }

        internal Android.Content.ComponentName Resolve(Android.Content.Intent intent)
        {
            if (intent.Component != null)
                return new Android.Content.ComponentName(intent.Component.FullName);
            var scheme = intent.Data?.Scheme;
            if (intent.Action == Android.Content.Intent.ActionView && scheme != null && PhoneHost.InstalledSchemes.Contains(scheme))
                return new Android.Content.ComponentName("app for " + scheme + ":");
            return null;
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList
    {
        ColorStateList(int defaultColor)
        {
            DefaultColor = defaultColor;
        }

        /// <summary>The colour (ARGB) used in every state.</summary>
        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }
}
