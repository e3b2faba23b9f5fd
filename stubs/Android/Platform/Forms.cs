// Stands in for Xamarin.Forms' Android platform start-up (Forms.Init): it does on the phone stand-in what
// the platform does on a phone: platform services on the main thread (timers, OpenUri, named sizes),
// device info, system resources, the property store, registration of the head's renderers, cells,
// effects and services, and alerts / action sheets shown as the phone's dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static Context alertsShownBy;

        public static bool IsInitialized { get; private set; }

        /// <summary>Called by the activity in OnCreate, on the main thread, before LoadApplication.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            var loop = PhoneHost.CurrentLoop;
            Device.PlatformServices = new AndroidPlatformServices(loop);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });

            if (alertsShownBy != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(alertsShownBy, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(alertsShownBy, Page.ActionSheetSignalName);
            }
            alertsShownBy = activity;
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, arguments) => PhoneHost.ShowAlert(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(activity, Page.ActionSheetSignalName, (page, arguments) => PhoneHost.ShowActionSheet(arguments));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;

        internal AndroidPlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        // Android's default text sizes (sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 14;
                case NamedSize.Large: return 18;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    if (typeof(Button).IsAssignableFrom(targetElementType))
                        return 14;
                    if (typeof(Label).IsAssignableFrom(targetElementType))
                        return 12;
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppIsolatedStorage();

        // As Android: a VIEW intent for the URI; throws ActivityNotFoundException when no app handles it.
        public void OpenUriAction(Uri uri) => PhoneHost.OpenOtherApp(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public void QuitApplication() => PhoneHost.QuitApplication();

        // The stand-in screen measures nothing: every native view asks for the same size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }
    }

    // Animations finish at the next turn of the main loop.
    sealed class AndroidTicker : Ticker
    {
        protected override void EnableTimer()
        {
            Device.BeginInvokeOnMainThread(SendFinish);
        }

        protected override void DisableTimer()
        {
        }
    }

    // A 360x640 dp phone screen at 3x.
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties, kept for the life of the process (across app restarts on the stand-in).
    sealed class PropertyStore : IDeserializer
    {
        static Dictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (typeof(PropertyStore))
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (typeof(PropertyStore))
                saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}
