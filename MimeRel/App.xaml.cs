using System;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using MimeRel.Data;
using MimeRel.Data.Model;
using MimeRel.Localization;
using MimeRel.UI;
using Xamarin.Forms;

namespace MimeRel
{
    public partial class App : Application
    {
        const string OneSignalAppId = "mimerel-choferes";

        static DatabaseHelper database;

        /// <summary>
        /// Opened again by every new App, so the database follows the storage folder in use when
        /// the app starts.
        /// </summary>
        public static DatabaseHelper Database
        {
            get
            {
                if (database == null)
                {
                    database = new DatabaseHelper();
                }
                return database;
            }
        }

        /// <summary>
        /// The driver whose trips are worked; a support user signs in as a driver too.
        /// </summary>
        public static TimeItem<User> TimeUserLogged { get; set; }

        /// <summary>
        /// The support user (login reply "4"/"5"), set only while one is signed in.
        /// </summary>
        public static TimeItem<User> TimeUserSupportLogged { get; set; }

        /// <summary>
        /// Counts the auto-logout schedules; a scheduled sign-out runs only while it is still the
        /// last one, so a new schedule or a logout cancels the earlier ones.
        /// </summary>
        int autoLogoutSchedule;

        public App()
        {
            InitializeComponent();

            database = new DatabaseHelper();
            TimeUserLogged = null;
            TimeUserSupportLogged = null;

            var localize = DependencyService.Get<ILocalize>();
            if (localize != null)
            {
                var ci = localize.GetCurrentCultureInfo();
                localize.SetLocale(ci);
                AppResources.Culture = ci;
            }

            OneSignal.Current.Init(OneSignalAppId, HandleNotificationReceived);

            MainPage = GetNavigationPage(new NewLoginPage());
        }

        /// <summary>
        /// A support user works the trips read-only: nothing is sent to the server.
        /// </summary>
        public static bool IsOperator()
        {
            return TimeUserSupportLogged != null;
        }

        public Color TintColor
        {
            get { return (Color)Resources["TintColor"]; }
        }

        public NavigationPage GetNavigationPage(Page page)
        {
            return new NavigationPage(page)
            {
                BarBackgroundColor = (Color)Resources["MainColor"],
                BarTextColor = Color.White
            };
        }

        /// <summary>
        /// Ends the session once the stored trip is over: its data is cleared, "TravelExpired" is
        /// sent and the sign-in page replaces everything. Called again whenever a trip opens or
        /// is refreshed; only the last call counts. Nothing is scheduled while no trip is stored
        /// (the welcome page calls it before a trip is chosen).
        /// </summary>
        public void ScheduleAutoLogout()
        {
            var schedule = ++autoLogoutSchedule;
            if (string.IsNullOrEmpty(Database.TravelNumber))
            {
                return;
            }
            var wait = Database.GetTravelEndTime() - DateTime.Now;
            if (wait < TimeSpan.Zero)
            {
                wait = TimeSpan.Zero;
            }
            Device.StartTimer(wait, () =>
            {
                if (schedule != autoLogoutSchedule || string.IsNullOrEmpty(Database.TravelNumber))
                {
                    return false;
                }
                // The trip may have been refreshed meanwhile with a later end time.
                if (Database.GetTravelEndTime() > DateTime.Now)
                {
                    ScheduleAutoLogout();
                    return false;
                }
                Logout();
                SendInternalMessage("TravelExpired");
                MainPage = GetNavigationPage(new NewLoginPage());
                return false;
            });
        }

        public void SetLastUse(DateTime date)
        {
            Database.LastUse = date;
        }

        /// <summary>
        /// Clears the trip data (keeping the newest 15 messages) and cancels the scheduled
        /// sign-out. Callers navigate afterwards.
        /// </summary>
        public void Logout()
        {
            autoLogoutSchedule++;
            Database.Logout();
        }

        public void SendInternalMessage(string message)
        {
            MessagingCenter.Send<App>(this, message);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SendInternalMessage("AppResumed");
        }

        /// <summary>
        /// A push that arrives while the app is in front is saved here, as the Android head's
        /// extender service saves the ones that arrive while it is not; the open messages page
        /// reloads once the picture is downloaded.
        /// </summary>
        void HandleNotificationReceived(OSNotification notification)
        {
            if (Database.GetMessage(notification.NotificationId) == null)
            {
                VBNotifMessage message = new VBNotifMessage()
                {
                    DeliveredDate = DateTime.Now,
                    Title = notification.Title,
                    Message = notification.Body,
                    NotificationId = notification.NotificationId,
                    Opened = false,
                    ImageURL = notification.BigPicture,
                };
                Database.SaveNotification(message);
                message.DownloadImage((success) =>
                {
                    SendInternalMessage("NewNotificationSaved");
                });
            }
        }
    }
}
