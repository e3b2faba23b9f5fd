/*
 * Main tabbed screen: it builds five child pages, adds a logout toolbar item, tells the selected
 * tab when it becomes active or inactive, and runs repeating background code validation. The
 * constructor sets all of this up. It schedules a first validation and subscribes to App messages
 * that open the scanner tab or start and stop validation. Validation retries itself after a
 * failure until a cancel message sets validationCancelled. OnDisappearing drops the subscriptions
 * once the page leaves the navigation stack. Back presses are caught and confirmed with a dialog
 * before leaving.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MimeRel.Data;
using MimeRel.Localization;
using MimeRel.Utils;
using System.Linq;
using Xamarin.Forms;

namespace MimeRel.UI
{
    public partial class MainTabbedPage : TabbedPage
    {
        /// <summary>
        /// The tab last given Active(true); it gets Active(false) when the tab changes or this page
        /// disappears.
        /// </summary>
        IActivatePage _lastActivePage;
        private ObservableCollection<ToolbarItem> _leftToolbarItems;
        /// <summary>
        /// Bindable list of left-side toolbar items; on iOS the logout button goes here. The setter
        /// raises no change notification when given a value equal to the current one.
        /// </summary>
        public ObservableCollection<ToolbarItem> LeftToolbarItems
        {
            get => _leftToolbarItems;
            set
            {
                if (Equals(LeftToolbarItems, value))
                    return;

                _leftToolbarItems = value;
                OnPropertyChanged(nameof(LeftToolbarItems));
            }
        }
        private App app;

        /// <summary>
        /// Stops several leave dialogs from stacking up; it is set on the first back press and
        /// cleared only when the user answers No.
        /// </summary>
        public bool oneTimeBack = false;
        public MainTabbedPage()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            InitializeComponent();
            PopulateTabs();
            UnselectedTabColor = Color.DarkGray;
            SelectedTabColor = ((App)Application.Current).TintColor;
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetToolbarPlacement(On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
            // Must be created before ConfigureLogoutButton, which adds to it on iOS.
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();
            ConfigureLogoutButton();

			// The first validation starts after 1 s (1 * 1000 ms), not after the full refresh
			// interval.
			RunValidationTask(1);

            app = ((App)Application.Current);
			app.SetLastUse(System.DateTime.Now);
            ListenForValidationRequest();
            MessagingCenter.Subscribe<App>(this, "openScanner", async (App obj) =>
            {
                // The sender (CNRTViewerPage) sits above the tabs; going back to them shows the scanner.
                if (Navigation.NavigationStack.Contains(this) && Navigation.NavigationStack.Last() != this)
                    await Navigation.PopAsync();
                // Index 1 is the scanner tab, the second page PopulateTabs adds.
                OpenScanner();
            });
            MessagingCenter.Subscribe<App>(this, "AppResumed", (App obj) =>
            {
            });
        }

        void ConfigureLogoutButton()
        {
            var logoutButton = new ToolbarItem();
            logoutButton.IconImageSource = "icon_exit";
            // The can-execute check always returns true, so the button is never disabled.
            logoutButton.Command = new Command(ConfirmLogout, () => true);

            if (Device.RuntimePlatform == Device.iOS)
                LeftToolbarItems.Add(logoutButton);
            else
                ToolbarItems.Add(logoutButton);
        }

        void Handle_OpenSettings(object sender, EventArgs e)
        {
            var app = (App)Application.Current;
            // Opens settings modally through the current child page's Navigation, wrapped by the
            // app's navigation page.
            CurrentPage.Navigation.PushModalAsync(app.GetNavigationPage(new SettingsPage()));
        }

        async void ConfirmLogout()
        {
            var answer = await DisplayAlert(AppResources.AppName, AppResources.ConfirmLogout, AppResources.Si, AppResources.No);
            if (answer)
                PerformLogout();
        }

        async void PerformLogout()
        {
            app.Logout();
            // Taking this page off the stack makes OnDisappearing remove the message
            // subscriptions.
            await this.Navigation.PopAsync();
        }

        void PopulateTabs()
        {
            // The order of the tabs sets their indices: 0 trips, 1 scanner (OpenScanner relies on
            // this), 2 pending, 3 route, 4 more.
            var travelListPage = new TravelListPage() { Title = AppResources.TabViajes };
            travelListPage.Title = AppResources.TabViajes;
            travelListPage.IconImageSource = "icon_bus";
            Children.Add(travelListPage);

            var scannerPage = new VBScannerPage() { Title = AppResources.TabEscanear };
            scannerPage.Title = AppResources.TabEscanear;
            scannerPage.IconImageSource = "icon_qr";
            Children.Add(scannerPage);

            var pendingListPage = new PendingQRListPage() { Title = AppResources.TabValidaciones };
            pendingListPage.Title = AppResources.TabValidaciones;
            pendingListPage.IconImageSource = "icon_pending";
            Children.Add(pendingListPage);

            var routeMapPage = new RoadmapPage() { Title = AppResources.TabHojaRuta };
            routeMapPage.Title = AppResources.TabHojaRuta;
            routeMapPage.IconImageSource = "icon_route";
            Children.Add(routeMapPage);

            var moreOptionsPage = new MoreOptionsPage() { Title = AppResources.TabMore };
            moreOptionsPage.Title = AppResources.TabMore;
            moreOptionsPage.IconImageSource = "icon_tab_more";
            Children.Add(moreOptionsPage);
        }

        void ListenForValidationRequest()
        {
            MessagingCenter.Subscribe<App>(this, "ScheduleQrValidation", (App obj) =>
            {
                // The cancel flag is cleared first so the new chain can retry. With no delay
                // given, it starts after AutoRefreshFrequency seconds.
                validationCancelled = false;
                RunValidationTask();
            });
            MessagingCenter.Subscribe<App>(this, "CancelQrValidation", (App obj) =>
            {
                // Only stops later retries; a delay already waiting still runs its validation
                // once.
                validationCancelled = true;
            });
        }

        /// <summary>
        /// Set by "CancelQrValidation" (background validation turned off): a failed validation
        /// then does not reschedule itself.
        /// </summary>
        bool validationCancelled;

        void RunValidationTask(int? delay = null)
        {
            // The delay is given in seconds and turned into milliseconds: null with
            // AutoRefreshFrequency 30 gives 30000 ms, and 1 gives 1000 ms.
            var cDelay = (delay != null) ? ((int)delay) * 1000 : App.Database.AutoRefreshFrequency * 1000;
            Task.Delay(cDelay).ContinueWith((arg) =>
            {
                var progress = new cProgress();
                progress.ValidateCodes((success, foundData) =>
                {
                    // Success ends the chain. Failure waits the full refresh interval again unless
                    // validation was cancelled.
                    if (!success && !validationCancelled)
                        RunValidationTask();
                });
            });
        }

        protected override void OnAppearing()
        {
            app.SetLastUse(System.DateTime.Now);
        }

        protected override void OnCurrentPageChanged()
        {           
            // Deactivates the previous tab before the newly selected one is activated.
            _lastActivePage?.Active(false);

            base.OnCurrentPageChanged();
            // The navigation bar title follows the selected tab.
            Title = CurrentPage.Title;

            if (CurrentPage is IActivatePage page)
            {
                _lastActivePage = page;
                _lastActivePage?.Active(true);
            }
            else
            {
                // Clears the reference so a tab that is not an IActivatePage is never sent
                // Active(false).
                _lastActivePage = null;
            }
        }

        protected override void OnDisappearing()
        {  
            base.OnDisappearing();
            // Pages pushed or shown modally over the tabs send these messages, so they stop only
            // once the tabs have left the navigation stack.
            if (!Navigation.NavigationStack.Contains(this))
            {
                MessagingCenter.Unsubscribe<App>(this, "openScanner");
                MessagingCenter.Unsubscribe<App>(this, "ScheduleQrValidation");
                MessagingCenter.Unsubscribe<App>(this, "CancelQrValidation");
                MessagingCenter.Unsubscribe<App>(this, "TravelExpired");
            }
            // Runs even when the page stays on the stack, so the active tab is also deactivated
            // while another page covers the tabs.
            _lastActivePage?.Active(false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (!oneTimeBack)
            {
                oneTimeBack = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var left = await DisplayAlert(AppResources.AppName, AppResources.MsgLeftTravel, AppResources.Si, AppResources.No);
                    if (left)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                        oneTimeBack = false;
                });
            }
            // Always true, so the system back press never pops the page itself; the page is popped
            // only after the user answers Yes.
            return true; 
        }

        void OpenScanner()
        {
            // Setting CurrentPage calls OnCurrentPageChanged, which activates the scanner tab if
            // it is an IActivatePage.
            CurrentPage = Children[1];
        }

    }
}
