// Stands in for the phone itself, as the phone program (stubs/Phone) and the tests see it: the main
// thread, the activity stack and the other apps on the phone, the screen (the visible page, the dialogs
// open on it, the renderers and effects of the elements shown), focus and the soft keyboard, incoming
// push notifications and the job scheduler's jobs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Com.OneSignal.Android;
using Firebase.JobDispatcher;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public static class PhoneHost
    {
        static readonly string[] DefaultSchemes = { "tel", "http", "https", "market" };
        const string NotificationExtenderAction = "com.onesignal.NotificationExtender";

        static readonly object gate = new object();
        static MainLoop loop;
        static Assembly head;
        static readonly List<Activity> activities = new List<Activity>();
        static FormsAppCompatActivity formsActivity;
        static Application application;
        static Uri otherApp;
        static bool inBackground;

        static readonly List<Dialog> dialogs = new List<Dialog>();
        static int dialogsVersion;

        static List<Page> shownPages = new List<Page>();
        static ConditionalWeakTable<Element, object> renderers = new ConditionalWeakTable<Element, object>();
        static ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
        static ConditionalWeakTable<VisualElement, AView> focusViews = new ConditionalWeakTable<VisualElement, AView>();
        static VisualElement focused;
        static VisualElement keyboardFor;

        static Page lastVisible;
        static int lastDialogsVersion;
        static bool lastFocus;
        static Type popupNavigation;

        /// <summary>Raised on the main loop when the visible page changes, a dialog opens or closes, or the
        /// app comes to or leaves the front.</summary>
        public static event Action Changed;

        /// <summary>URIs handed to other apps (OpenUri, VIEW intents), oldest first.</summary>
        public static IList<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>URI schemes some installed app handles.</summary>
        public static ISet<string> InstalledSchemes { get; } = new HashSet<string>(PhoneSchemes(), StringComparer.OrdinalIgnoreCase);

        /// <summary>The schemes of the phone's apps: the defaults, plus the MIMEREL_APPS setting (the schemes
        /// of further installed apps, comma-separated, e.g. "waze").</summary>
        static IEnumerable<string> PhoneSchemes()
        {
            var apps = Environment.GetEnvironmentVariable("MIMEREL_APPS") ?? "";
            return DefaultSchemes.Concat(apps.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        internal static global::Android.Content.PM.PackageManager Packages { get; } = new global::Android.Content.PM.PackageManager();

        internal static global::Android.Views.InputMethods.InputMethodManager InputMethods { get; } = new global::Android.Views.InputMethods.InputMethodManager();

        internal static MainLoop CurrentLoop => EnsureLoop();

        // ---- running things on the main thread ----

        /// <summary>Starts the head's MainLauncher activity (or brings the running app to the front), then
        /// pumps until idle.</summary>
        public static void Launch(Assembly head)
        {
            PhoneHost.head = head;
            Plugin.Permissions.CrossPermissions.AppSettingsOpened -= OpenAppSettings;
            Plugin.Permissions.CrossPermissions.AppSettingsOpened += OpenAppSettings;
            Invoke(() =>
            {
                if (formsActivity != null && !formsActivity.IsDestroyed)
                {
                    otherApp = null;
                    inBackground = false;
                    ResumeTop();
                    return;
                }
                var launcher = head.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                        && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new InvalidOperationException("No activity of " + head.GetName().Name + " is marked MainLauncher.");
                StartActivityNow(launcher);
            });
        }

        /// <summary>Runs action on the main loop, then pumps until idle; rethrows what failed there.</summary>
        public static void Invoke(Action action)
        {
            var l = EnsureLoop();
            if (l.IsCurrent)
            {
                action();
                Refresh();
                l.PumpUntilIdle();
                l.ThrowErrors();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                l.Post(_ =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                while (!done.Wait(50) && !l.IsStopped)
                {
                }
            }
            l.PumpUntilIdle();
            l.ThrowErrors();
        }

        /// <summary>Runs posted work until nothing is left and nothing started from the loop (a task, an
        /// HTTP call) is pending, for at most about 10 s; rethrows what failed meanwhile.</summary>
        public static void PumpUntilIdle()
        {
            var l = loop;
            if (l == null)
                return;
            l.PumpUntilIdle();
            l.ThrowErrors();
        }

        /// <summary>Lets t of real time pass with the loop running (timers fire, background work comes back).</summary>
        public static void Wait(TimeSpan t)
        {
            var l = EnsureLoop();
            l.Wait(t);
            l.PumpUntilIdle();
            l.ThrowErrors();
        }

        internal static void Post(Action action)
        {
            loop?.Post(_ => action(), null);
        }

        static MainLoop EnsureLoop()
        {
            lock (gate)
            {
                if (loop == null || loop.IsStopped)
                    loop = new MainLoop { AfterWork = Refresh };
                return loop;
            }
        }

        // Faults of a task the platform started and does not wait for surface as loop errors.
        static async void Observe(Task task)
        {
            if (task != null)
                await task;
        }

        /// <summary>Tears everything down so that a test can Launch again: the main loop, the app
        /// (Application.Current = null), message subscriptions, activities, dialogs, jobs, opened URIs,
        /// installed schemes, focus and keyboard. Changed handlers and the locale stay.</summary>
        public static void Reset()
        {
            MainLoop l;
            lock (gate)
            {
                l = loop;
                loop = null;
            }
            l?.Stop();
            JobDriver.Clear();
            lock (dialogs)
            {
                dialogs.Clear();
                dialogsVersion++;
            }
            activities.Clear();
            formsActivity = null;
            application = null;
            head = null;
            otherApp = null;
            inBackground = false;
            shownPages = new List<Page>();
            renderers = new ConditionalWeakTable<Element, object>();
            hooked = new ConditionalWeakTable<Element, object>();
            focusViews = new ConditionalWeakTable<VisualElement, AView>();
            focused = null;
            keyboardFor = null;
            lastVisible = null;
            lastFocus = false;
            lastDialogsVersion = dialogsVersion;
            OpenedUris.Clear();
            InstalledSchemes.Clear();
            foreach (var scheme in PhoneSchemes())
                InstalledSchemes.Add(scheme);
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
            Application.Current = null;
        }

        // ---- activities and other apps ----

        static Activity Top => activities.LastOrDefault();

        /// <summary>True while the Forms activity is resumed and no other app is in front.</summary>
        public static bool IsAppInFocus => formsActivity != null && formsActivity.IsResumed && otherApp == null && !inBackground;

        internal static void Load(FormsAppCompatActivity activity, Application app)
        {
            formsActivity = activity;
            application = app;
            shownPages = new List<Page>();
        }

        internal static void StartActivity(Context from, Intent intent)
        {
            if (intent.Component != null)
            {
                var type = intent.Component;
                // As on Android, the new activity starts once the caller's callback has returned.
                Post(() => StartActivityNow(type));
                return;
            }
            if (intent.Action == Intent.ActionView && intent.Data != null)
            {
                OpenOtherApp(new Uri(intent.Data.ToString()));
                return;
            }
            throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " }");
        }

        static void StartActivityNow(Type type)
        {
            var previous = Top;
            if (previous != null && previous.IsResumed)
                previous.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activities.Add(activity);
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart(false);
                if (otherApp == null && !inBackground)
                    activity.PerformResume();
            }
            if (previous != null && previous.IsStarted)
                previous.PerformStop();
            if (previous != null && (previous.IsFinishing || previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true))
                Destroy(previous);
        }

        internal static void ActivityFinished(Activity activity)
        {
            Post(() => Destroy(activity));
        }

        static void Destroy(Activity activity)
        {
            if (activity.IsDestroyed || !activities.Contains(activity))
                return;
            var wasTop = activity == Top;
            if (activity.IsResumed)
                activity.PerformPause();
            if (activity.IsStarted)
                activity.PerformStop();
            activity.PerformDestroy();
            activities.Remove(activity);
            if (wasTop && otherApp == null && !inBackground)
                ResumeTop();
        }

        static void ResumeTop()
        {
            var top = Top;
            if (top == null)
                return;
            if (!top.IsStarted)
                top.PerformStart(true);
            if (!top.IsResumed)
                top.PerformResume();
        }

        static void LeaveFront()
        {
            var top = Top;
            if (top == null)
                return;
            if (top.IsResumed)
                top.PerformPause();
            if (top.IsStarted)
                top.PerformStop();
        }

        /// <summary>A VIEW intent for uri: the app that handles its scheme comes to the front (this app is
        /// paused until Back); throws ActivityNotFoundException when no installed app handles it.</summary>
        internal static void OpenOtherApp(Uri uri)
        {
            if (!InstalledSchemes.Contains(uri.Scheme))
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + Intent.ActionView + " dat=" + uri + " }");
            BringToFront(uri);
        }

        /// <summary>The app opens its own screen of the system settings: the Settings app comes to the
        /// front with it, until Back.</summary>
        static void OpenAppSettings()
        {
            BringToFront(new Uri("app-settings:MimeRel"));
        }

        static void BringToFront(Uri uri)
        {
            OpenedUris.Add(uri);
            otherApp = uri;
            Post(() =>
            {
                if (otherApp != null)
                    LeaveFront();
            });
        }

        internal static void QuitApplication()
        {
            formsActivity?.Finish();
        }

        /// <summary>The hardware back button: leaves another app in front; else closes the newest dialog;
        /// else the visible page's back handling (popups, navigation and modal stacks, as Android's
        /// platform); at the app's root page the app goes to the background.</summary>
        public static void Back()
        {
            Invoke(() =>
            {
                if (otherApp != null)
                {
                    otherApp = null;
                    ResumeTop();
                    return;
                }
                if (inBackground || Top == null)
                    return;
                Dialog dialog;
                lock (dialogs)
                    dialog = dialogs.LastOrDefault();
                if (dialog != null)
                {
                    dialog.Close(null);
                    return;
                }
                var popup = TopPopup();
                if (popup != null)
                {
                    if (!popup.SendBackButtonPressed())
                        PopPopup();
                    return;
                }
                var app = application;
                if (app == null)
                    return;
                var modal = ModalStack(app).LastOrDefault();
                var root = modal ?? app.MainPage;
                if (root != null && root.SendBackButtonPressed())
                    return;
                if (modal != null)
                {
                    Observe(app.MainPage.Navigation.PopModalAsync());
                    return;
                }
                inBackground = true;
                LeaveFront();
            });
        }

        // ---- the screen ----

        /// <summary>The page on screen: the top popup, else the top modal page, else the main page,
        /// descending into navigation / tabbed / flyout pages down to a leaf page. Null before an app is loaded.</summary>
        public static Page VisiblePage
        {
            get
            {
                var popup = TopPopup();
                if (popup != null)
                    return popup;
                var app = application;
                return app == null ? null : Chain(app).LastOrDefault();
            }
        }

        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                    return dialogs.ToList();
            }
        }

        /// <summary>The renderer the platform made for element (a registered renderer or cell renderer, or a
        /// tabbed page's), or null.</summary>
        public static object GetRenderer(Element element)
        {
            return element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        static IReadOnlyList<Page> ModalStack(Application app)
        {
            return app.MainPage?.Navigation.ModalStack ?? (IReadOnlyList<Page>)new Page[0];
        }

        static List<Page> Chain(Application app)
        {
            var chain = new List<Page>();
            var page = ModalStack(app).LastOrDefault() ?? app.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is MasterDetailPage masterDetail)
                    page = masterDetail.Detail;
                else if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else
                    page = null;
            }
            return chain;
        }

        static bool IsContainer(Page page) => page is IPageContainer<Page> || page is FlyoutPage || page is MasterDetailPage;

        static object PopupNavigationInstance()
        {
            if (popupNavigation == null)
            {
                popupNavigation = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetName().Name == "Rg.Plugins.Popup")
                    .Select(a => a.GetType("Rg.Plugins.Popup.Services.PopupNavigation", false))
                    .FirstOrDefault(t => t != null);
            }
            return popupNavigation?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }

        static Page TopPopup()
        {
            var navigation = PopupNavigationInstance();
            var stack = navigation?.GetType().GetProperty("PopupStack")?.GetValue(navigation) as IEnumerable;
            Page top = null;
            if (stack != null)
            {
                foreach (var page in stack)
                    top = page as Page ?? top;
            }
            return top;
        }

        static void PopPopup()
        {
            var navigation = PopupNavigationInstance();
            var pop = navigation?.GetType().GetMethod("PopAsync", new[] { typeof(bool) });
            Observe(pop?.Invoke(navigation, new object[] { true }) as Task);
        }

        // After each piece of main-loop work: pages that left the screen hear Disappearing, pages that came
        // on it are platform-enabled, get their renderers and effects and hear Appearing; Changed is raised
        // when what the phone shows changed.
        static void Refresh()
        {
            var app = application;
            if (app != null)
            {
                for (var i = 0; i < 10 && UpdateShownPages(app); i++)
                {
                }
                var popup = TopPopup();
                if (popup != null)
                    Show(popup);
            }
            var visible = VisiblePage;
            var focus = IsAppInFocus;
            int version;
            lock (dialogs)
                version = dialogsVersion;
            if (visible != lastVisible || version != lastDialogsVersion || focus != lastFocus)
            {
                lastVisible = visible;
                lastDialogsVersion = version;
                lastFocus = focus;
                Changed?.Invoke();
            }
        }

        static bool UpdateShownPages(Application app)
        {
            var chain = Chain(app);
            if (chain.SequenceEqual(shownPages))
                return false;
            var gone = shownPages.Where(p => !chain.Contains(p)).Reverse().ToList();
            var added = chain.Where(p => !shownPages.Contains(p)).ToList();
            shownPages = chain;
            foreach (var page in gone)
                Guard(page.SendDisappearing);
            foreach (var page in added)
                Show(page);
            foreach (var page in added)
                Guard(page.SendAppearing);
            return true;
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                loop?.AddError(e);
            }
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is TabbedPage tabbed && !renderers.TryGetValue(tabbed, out _))
            {
                var renderer = new TabbedPageRenderer(formsActivity);
                renderers.Add(tabbed, renderer);
                renderer.SetElement(tabbed);
            }
            if (IsContainer(page) || hooked.TryGetValue(page, out _))
                return;
            // Once hooked, elements added later are attached as they come.
            hooked.Add(page, page);
            page.DescendantAdded += (sender, e) => AttachTree(e.Element);
            page.DescendantRemoved += (sender, e) => Detach(e.Element);
            AttachTree(page);
        }

        // The element and its logical descendants, not entering other pages.
        static IEnumerable<Element> Tree(Element root)
        {
            var stack = new Stack<Element>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                yield return element;
                foreach (var child in ((IElementController)element).LogicalChildren.Reverse())
                {
                    if (!(child is Page))
                        stack.Push(child);
                }
            }
        }

        static void AttachTree(Element root)
        {
            // A page below a shown page is attached when it is shown itself.
            if (root is Page page && !shownPages.Contains(page) && TopPopup() != page)
                return;
            foreach (var element in Tree(root).ToList())
                Attach(element);
        }

        static void Attach(Element element)
        {
            if (element is InputView input && !hooked.TryGetValue(input, out _))
            {
                hooked.Add(input, input);
                input.FocusChangeRequested += OnFocusChangeRequested;
            }
            if (element is Page || !(element is VisualElement visual) || renderers.TryGetValue(element, out _))
                return;
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null || !typeof(IElementRenderer).IsAssignableFrom(type))
                return;
            var renderer = (IElementRenderer)Create(type);
            renderers.Add(element, renderer);
            renderer.SetElement(visual);
            ((AView)renderer).Layout(0, 0, Pixels(visual.Width), Pixels(visual.Height));
        }

        static int Pixels(double size) => size > 0 ? (int)Math.Round(size * (Device.Info?.ScalingFactor ?? 1)) : 0;

        static void Detach(Element root)
        {
            foreach (var element in Tree(root).ToList())
            {
                if (renderers.TryGetValue(element, out var renderer) && renderer is IElementRenderer elementRenderer)
                {
                    elementRenderer.Detach();
                    renderers.Remove(element);
                }
            }
        }

        static object Create(Type rendererType)
        {
            var withContext = rendererType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null);
            return withContext != null ? withContext.Invoke(new object[] { formsActivity }) : Activator.CreateInstance(rendererType, true);
        }

        /// <summary>The native row view of cell, made by the renderer registered for its type.</summary>
        internal static AView GetCellView(Cell cell, AViewGroup parent)
        {
            if (!renderers.TryGetValue(cell, out var renderer))
            {
                var type = Registrar.Registered.GetHandlerType(cell.GetType());
                renderer = type != null && typeof(CellRenderer).IsAssignableFrom(type) ? Create(type) : new CellRenderer();
                renderers.Add(cell, renderer);
            }
            return ((CellRenderer)renderer).GetCell(cell, null, parent, parent.Context);
        }

        // ---- dialogs ----

        internal static void ShowAlert(AlertArguments arguments)
        {
            var buttons = new List<string>();
            if (arguments.Cancel != null)
                buttons.Add(arguments.Cancel);
            if (arguments.Accept != null)
                buttons.Add(arguments.Accept);
            Open(new Dialog(arguments.Title, arguments.Message, buttons, button => arguments.SetResult(button != null && button == arguments.Accept)));
        }

        internal static void ShowActionSheet(ActionSheetArguments arguments)
        {
            var buttons = new List<string>();
            if (arguments.Destruction != null)
                buttons.Add(arguments.Destruction);
            if (arguments.Buttons != null)
                buttons.AddRange(arguments.Buttons.Where(b => b != null));
            if (arguments.Cancel != null)
                buttons.Add(arguments.Cancel);
            Open(new Dialog(arguments.Title, null, buttons, button => arguments.SetResult(button ?? arguments.Cancel)));
        }

        /// <summary>Shows a system dialog (e.g. a permission request); completes with the button answered,
        /// or null when it is dismissed with Back.</summary>
        public static Task<string> ShowDialog(string title, string message, params string[] buttons)
        {
            var answered = new TaskCompletionSource<string>();
            var dialog = new Dialog(title, message, buttons, button => answered.TrySetResult(button));
            var l = EnsureLoop();
            if (l.IsCurrent)
                Open(dialog);
            else
                l.Post(_ => Open(dialog), null);
            return answered.Task;
        }

        static void Open(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
                dialogsVersion++;
            }
        }

        internal static bool Remove(Dialog dialog)
        {
            lock (dialogs)
            {
                if (!dialogs.Remove(dialog))
                    return false;
                dialogsVersion++;
                return true;
            }
        }

        // ---- focus and the soft keyboard ----

        /// <summary>The element the soft keyboard is shown for (focusing an entry shows it), or null when hidden.</summary>
        public static object SoftKeyboardShownFor => keyboardFor;

        public static bool SoftKeyboardVisible => keyboardFor != null;

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus)
            {
                if (focused != element)
                {
                    var previous = focused;
                    focused = element;
                    if (previous != null)
                        SetIsFocused(previous, false);
                    SetIsFocused(element, true);
                }
                keyboardFor = element;
            }
            else if (focused == element)
            {
                ClearFocus(null);
            }
            e.Result = true;
        }

        static void SetIsFocused(VisualElement element, bool value)
        {
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, value);
        }

        internal static AView FocusedViewOf(Activity activity)
        {
            var current = focused;
            if (current == null || activity != formsActivity)
                return null;
            return focusViews.GetValue(current, _ => new AView(formsActivity));
        }

        /// <summary>Clears the focus of view (null: of whatever has focus). The keyboard stays, as on Android.</summary>
        internal static void ClearFocus(AView view)
        {
            var current = focused;
            if (current == null)
                return;
            if (view != null && (!focusViews.TryGetValue(current, out var currentView) || currentView != view))
                return;
            focused = null;
            SetIsFocused(current, false);
        }

        internal static bool HideSoftKeyboard(IBinder windowToken)
        {
            if (windowToken == null || keyboardFor == null || formsActivity == null || windowToken != formsActivity.Window.Token)
                return false;
            keyboardFor = null;
            return true;
        }

        // ---- push notifications and jobs ----

        /// <summary>A push notification arrives: every NotificationExtenderService the head declares sees it
        /// (on a worker thread), then, if the app is in focus, OneSignal hands it to the app's handler.</summary>
        public static void Push(string title, string body, string bigPictureUrl)
        {
            Invoke(() => DeliverPush(title, body, bigPictureUrl));
        }

        static async void DeliverPush(string title, string body, string bigPictureUrl)
        {
            var inFocus = IsAppInFocus;
            var payload = new OSNotificationPayload
            {
                NotificationID = Guid.NewGuid().ToString(),
                Title = title,
                Body = body,
                BigPicture = bigPictureUrl,
            };
            var services = head?.GetTypes().Where(t => !t.IsAbstract && typeof(NotificationExtenderService).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(NotificationExtenderAction))) ?? Enumerable.Empty<Type>();
            foreach (var type in services)
            {
                var service = (NotificationExtenderService)Activator.CreateInstance(type);
                var result = new OSNotificationReceivedResult(inFocus, payload);
                await Task.Run(() => service.Process(result));
            }
            if (inFocus)
            {
                Com.OneSignal.OneSignal.Current.NotificationArrived(new Com.OneSignal.Abstractions.OSNotification
                {
                    NotificationId = payload.NotificationID,
                    Title = title,
                    Body = body,
                    BigPicture = bigPictureUrl,
                });
            }
        }

        /// <summary>The jobs the job scheduler holds.</summary>
        public static IReadOnlyList<Job> ScheduledJobs => JobDriver.Jobs;
    }

    /// <summary>An alert, action sheet or system dialog open on the screen.</summary>
    public sealed class Dialog
    {
        readonly Action<string> answered;

        internal Dialog(string title, string message, IReadOnlyList<string> buttons, Action<string> answered)
        {
            Title = title;
            Message = message;
            Buttons = buttons ?? new string[0];
            this.answered = answered;
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Presses button (its text; case is ignored when no button matches exactly): the dialog
        /// closes and the code awaiting it goes on (on the main loop, pumped until idle).</summary>
        public void Answer(string button)
        {
            var match = Buttons.FirstOrDefault(b => b == button)
                ?? Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("The dialog has no button \"" + button + "\"; it has: " + string.Join(", ", Buttons));
            PhoneHost.Invoke(() => Close(match));
        }

        internal void Close(string button)
        {
            if (!PhoneHost.Remove(this))
                throw new InvalidOperationException("The dialog is no longer open.");
            answered(button);
        }

        public override string ToString() => Title + (Message == null ? "" : ": " + Message) + " [" + string.Join("] [", Buttons) + "]";
    }
}
