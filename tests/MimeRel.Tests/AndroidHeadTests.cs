/*
 * Drives the app's Android head through AppSession command scripts and PhoneHost, then checks what
 * the platform layer did. The areas are the background sync job, the culture picked from the phone
 * locale, hiding the soft keyboard, the custom renderers and the hand-off of stop coordinates to
 * an external navigation app. Each test opens its own AppSession in a using block, so the server,
 * data folder and phone state are reset and torn down per test. Tests that set MIMEREL_LOCALE
 * clear it in a finally block, because the environment variable outlives the session. Assertions
 * read state that PhoneHost records after the screen commands run, such as scheduled jobs, opened
 * URIs and renderers.
 */
using System;
using System.Linq;
using Android.Text;
using Android.Views;
using Firebase.JobDispatcher;
using Google.Android.Material.BottomNavigation;
using MimeRel.Droid;
using MimeRel.Droid.Service;
using MimeRel.Droid.UI;
using MimeRel.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>The Android head's own jobs, as the app reaches them on the phone stand-in.</summary>
    public class AndroidHeadTests
    {
        /// <summary>
        /// A scanned QR payload for ticket A-100231, seat 1, series A, on trip 1520. Its number and
        /// trip match the server seed, so a scan of it validates when the server answers.
        /// </summary>
        const string Ticket = "{\"NroBoleto\":\"A-100231\",\"Butaca\":\"1\",\"Nombre\":\"Laura\",\"Apellido\":\"Garcia\",\"DNI\":\"30456789\",\"Viaje\":\"1520\",\"Origen\":\"Retiro\",\"Destino\":\"Córdoba\",\"Empresa\":\"X\",\"FechaHora\":\"13/12/2026 10:00\",\"Serie\":\"A\",\"IdBoleto\":\"100231\"}";

        // ---- background sync ----

        [Fact]
        public void SettingsSwitchSchedulesTheSyncJobFromTheFrequencyAndCancelsIt()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Opens settings, picks frequency option 4 and toggles background refresh once.
                // The assertion below shows that no job is scheduled after this first toggle. The
                // second toggle is the one that schedules.
                app.Run("tap icon_settings", "pick PickerFrecuency 4", "toggle ChkEnableBackgroundRefresh");
                Assert.Empty(PhoneHost.ScheduledJobs);

                // Taken before the toggle, so NextRun can be bounded from both sides.
                var before = DateTime.Now;
                // "wait 1" gives the job's window, which opens at once, time to run the sync.
                app.Run("toggle ChkEnableBackgroundRefresh", "wait 1");
                var job = Assert.Single(PhoneHost.ScheduledJobs);
                Assert.Equal(typeof(SyncJob), job.Service);
                Assert.True(job.IsRecurring);
                // The job's only constraint is that some network is available.
                Assert.Equal(new[] { Firebase.JobDispatcher.Constraint.OnAnyNetwork }, job.Constraints);
                // 60 s is one minute: a window of 0-120 s, a linear retry of 0-300 s.
                var window = Assert.IsType<JobTrigger.ExecutionWindowTrigger>(job.Trigger);
                Assert.Equal((0, 120), (window.WindowStart, window.WindowEnd));
                Assert.Equal((RetryStrategy.RetryPolicyLinear, 0, 300), (job.RetryStrategy.Policy, job.RetryStrategy.InitialBackoff, job.RetryStrategy.MaximumBackoff));
                // The window opened at once: the sync ran, succeeded, and the next window is a period later.
                Assert.Equal((1, 0, false), (job.Runs, job.Failures, job.IsRunning));
                // The next run falls one period after the first run. The test allows 5 s of slack
                // below and 1 s above to cover the time spent running commands.
                Assert.InRange(job.NextRun, before.AddSeconds(115), DateTime.Now.AddSeconds(121));

                // A third toggle cancels the job, so nothing is left scheduled.
                app.Run("toggle ChkEnableBackgroundRefresh");
                Assert.Empty(PhoneHost.ScheduledJobs);
            }
        }

        [Fact]
        public void QueuedScanSchedulesNoSyncJobWhileBackgroundValidationIsOff()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Turns background refresh off and closes settings. Stopping the server then makes
                // the scan fail, so the ticket is queued.
                app.Run("tap icon_settings", "toggle ChkEnableBackgroundRefresh", "tap ic_action_close");
                app.Server.Stop();
                // Tab 2 is the scan page. Answering Allow grants the camera permission, and the
                // scan command feeds the ticket as a QR read.
                var screen = app.Run("tab 2", "answer Allow", "scan QR_CODE " + Ticket);
                Assert.Contains("Validación pendiente", screen);
                // With background validation off, a queued ticket does not schedule the sync job.
                Assert.Empty(PhoneHost.ScheduledJobs);
            }
        }

        [Fact]
        public void FailedSyncIsRetriedAndARunWithTheServerBackSendsTheQueuedValidation()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // The validation request now goes to port 9 on loopback and fails, while the test
                // server itself keeps running for the later retry.
                Environment.SetEnvironmentVariable("MIMEREL_API_URL", "http://127.0.0.1:9");
                var before = DateTime.Now;
                var screen = app.Run("tab 2", "answer Allow", "scan QR_CODE " + Ticket);
                Assert.Contains("Validación pendiente", screen);
                // Queuing the ticket scheduled the job; its first run failed and asked for a retry.
                var job = Assert.Single(PhoneHost.ScheduledJobs);
                Assert.Equal((1, 1), (job.Runs, job.Failures));
                // A retry is expected about 30 s after the failed run, with 1 s of slack on each
                // side.
                Assert.InRange(job.NextRun, before.AddSeconds(29), DateTime.Now.AddSeconds(31));

                Environment.SetEnvironmentVariable("MIMEREL_API_URL", app.Server.BaseUrl);
                // Restores the server URL, then turns background refresh off and on. This
                // schedules a fresh job, so its counters restart and its first run now succeeds.
                app.Run("tap BtnClose", "tap icon_settings", "toggle ChkEnableBackgroundRefresh", "toggle ChkEnableBackgroundRefresh", "wait 1");
                job = Assert.Single(PhoneHost.ScheduledJobs);
                Assert.Equal((1, 0), (job.Runs, job.Failures));
                // Leaving tab 3 and coming back shows the queued ticket as validated, with the
                // success icon.
                screen = app.Run("tap ic_action_close", "tab 1", "tab 3");
                Assert.Contains("<icon_sucess>  ", screen);
                Assert.Contains("Boleto: A-100231", screen);
            }
        }

        // ---- language ----

        [Fact]
        public void PhoneLocaleBecomesTheCultureTheAppFormatsWith()
        {
            Environment.SetEnvironmentVariable("MIMEREL_LOCALE", "de_DE");
            try
            {
                using (var app = new AppSession())
                {
                    var screen = app.SignIn();
                    // With the de_DE locale, the departure is expected as dd.MM.yyyy HH:mm.
                    Assert.Matches(@"Salida\s+\d\d\.\d\d\.\d{4} \d\d:\d\d", screen);
                }
            }
            finally
            {
                // Clears the locale so later sessions use the default again.
                Environment.SetEnvironmentVariable("MIMEREL_LOCALE", null);
            }
        }

        [Fact]
        public void LocaleDotnetCannotTakeWholeFallsBackToItsLanguage()
        {
            // Java writes a locale with a script as "sr_RS_#Latn", which is no .NET culture name.
            Environment.SetEnvironmentVariable("MIMEREL_LOCALE", "sr_RS_#Latn");
            try
            {
                using (var app = new AppSession())
                {
                    app.SignIn();
                    var screen = app.Run("pick pickViaje 3", "tap btnTravel");
                    // The expected month abbreviation comes from the .NET "sr" culture itself. The
                    // test therefore follows that culture's data instead of a fixed string.
                    var month = new DateTime(2026, 12, 1).ToString("MMM", new System.Globalization.CultureInfo("sr"));
                    Assert.Matches(@"Ida\s+\d\d-" + month + @"-\d{4}", screen);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIMEREL_LOCALE", null);
            }
        }

        [Fact]
        public void LocaleWhoseLanguageIsNoCultureFallsBackToSpanish()
        {
            Environment.SetEnvironmentVariable("MIMEREL_LOCALE", "xx_YY");
            try
            {
                using (var app = new AppSession())
                {
                    app.SignIn();
                    var screen = app.Run("pick pickViaje 3", "tap btnTravel");
                    // "xx" is no culture, so the Spanish month abbreviation is expected. Trip
                    // option 3 departs in December.
                    Assert.Matches(@"Ida\s+\d\d-dic-\d{4}", screen);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIMEREL_LOCALE", null);
            }
        }

        // ---- keyboard ----

        [Fact]
        public void ManualValidationHidesTheSoftKeyboardWhenValidating()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Denying the camera leaves manual entry. Tapping the keyboard icon and typing
                // focuses FieldBoleto, which shows the soft keyboard.
                app.Run("tab 2", "answer Deny", "tap icon_keyboard", "type FieldBoleto 100231");
                // PhoneHost records the view the keyboard was last shown for.
                Assert.Same(app.Phone.Find("FieldBoleto"), PhoneHost.SoftKeyboardShownFor);

                var screen = app.Run("tap BtnValidar");
                Assert.Contains("--- dialog", screen);
                // After the validation dialog appears, the keyboard is hidden and the field has
                // lost focus.
                Assert.False(PhoneHost.SoftKeyboardVisible);
                Assert.False(((VisualElement)app.Phone.Find("FieldBoleto")).IsFocused);
            }
        }

        // ---- renderers and effect ----

        [Fact]
        public void KeyboardButtonIsDrawnInTheTintWithItsIconAndItsNativeClickOpensManualValidation()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("tab 2", "answer Deny");
                var button = Assert.IsType<Utils.FloatingActionButton>(app.Phone.Find("icon_keyboard"));
                var renderer = Assert.IsType<FloatingActionButtonRenderer>(PhoneHost.GetRenderer(button));
                var fab = renderer.Control;
                // The native button's background tint must equal the app's TintColor, converted to
                // an Android ARGB int.
                Assert.Equal(((App)Application.Current).TintColor.ToAndroid().ToArgb(), fab.BackgroundTintList.DefaultColor);
                Assert.Equal(Resource.Drawable.icon_keyboard, fab.ImageResourceId);

                // The click is raised on the native view inside the main loop. Run with no
                // commands then returns the current screen.
                PhoneHost.Invoke(() => fab.PerformClick());
                Assert.Contains("ManualValidationPage", app.Run());
            }
        }

        [Fact]
        public void ExtendedSearchBarTakesTheInputTypeOfItsKeyboard()
        {
            using (var app = new AppSession())
            {
                // No page of the app shows an ExtendedSearchBar: the test shows one itself.
                var bar = new ExtendedSearchBar { Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck) };
                PhoneHost.Invoke(() => Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Content = bar }));
                var control = Assert.IsType<ExtendedSearchBarRenderer>(PhoneHost.GetRenderer(bar)).Control;
                // CapitalizeSentence plus Spellcheck maps to the text class with the cap-sentences
                // and autocorrect flags.
                Assert.Equal(InputTypes.ClassText | InputTypes.TextFlagCapSentences | InputTypes.TextFlagAutoCorrect, control.InputType);

                // Replacing Keyboard after rendering must update InputType too, not only the
                // initial one.
                PhoneHost.Invoke(() => bar.Keyboard = Keyboard.Telephone);
                Assert.Equal(InputTypes.ClassPhone, control.InputType);
            }
        }

        [Fact]
        public void TripBottomBarKeepsEveryTabLabelVisible()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("tab 4");
                var tabs = (TabbedPage)PhoneHost.VisiblePage.Parent;
                // The tabbed renderer's first child is a layout whose second child is the bottom
                // bar. The bar's first child holds one item view per tab.
                var layout = (ViewGroup)((ViewGroup)PhoneHost.GetRenderer(tabs)).GetChildAt(0);
                var bar = Assert.IsType<BottomNavigationView>(layout.GetChildAt(1));
                var items = Enumerable.Range(0, ((ViewGroup)bar.GetChildAt(0)).ChildCount)
                    .Select(i => (BottomNavigationItemView)((ViewGroup)bar.GetChildAt(0)).GetChildAt(i)).ToList();
                Assert.Equal(5, items.Count);
                // Passing item.Title as the message names the failing tab.
                Assert.All(items, item => Assert.True(item.IsLabelVisible, item.Title));
            }
        }

        [Fact]
        public void PassengerListOfAStopIsShownThroughTheVBListAndCellRenderers()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Row 2 of the trip list opens that stop's passenger list.
                app.Run("row ListViewTravel 2");
                var list = Assert.IsType<VBListView>(app.Phone.Find("ListPassengers"));
                var renderer = Assert.IsType<VBListViewRenderer>(PhoneHost.GetRenderer(list));
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList();
                Assert.Equal(3, cells.Count);
                // Three seeded passengers at this stop. The native list holds three children, and
                // each cell has its own VBViewCellRenderer.
                Assert.Equal(3, renderer.Control.ChildCount);
                Assert.All(cells, cell => Assert.IsType<VBViewCellRenderer>(PhoneHost.GetRenderer(cell)));
            }
        }

        // ---- navigation app ----

        [Fact]
        public void NavigatingToAStopHandsWazeTheCoordinatesWithADecimalPoint()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Marking the navigation app's scheme as installed makes the app launch it
                // directly, without the store prompt.
                PhoneHost.InstalledSchemes.Add("waze");
                // es_AR writes decimals with a comma.
                var screen = app.Run("tap ListViewTravel/2/icon_navigate");
                // The escaped dot checks the decimal point. "/+" accepts one or more slashes after
                // the scheme.
                Assert.Matches(@"another app: waze:/+\?ll=-32\.9468,-60\.6393&navigate=yes", screen);
            }
        }

        [Fact]
        public void WithoutWazeTheStoreOpensOnYesAndNothingBreaksWithoutAStore()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Without the navigation app installed, the app offers its store page. Answering
                // yes opens a market URI.
                var screen = app.Run("tap ListViewTravel/2/icon_navigate", "answer Sí");
                Assert.Matches(@"another app: market://details/?\?id=com\.waze", screen);

                // Removing the store scheme checks that a second attempt neither leaves the page
                // nor opens anything. OpenedUris keeps only the first store URI.
                PhoneHost.InstalledSchemes.Remove("market");
                screen = app.Run("back", "tap ListViewTravel/4/icon_navigate", "answer Sí");
                Assert.Contains("TravelListPage", screen);
                Assert.Single(PhoneHost.OpenedUris);
            }
        }
    }
}
