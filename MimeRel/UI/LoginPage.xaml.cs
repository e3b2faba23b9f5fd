/*
 * Signs in to a trip by its travel number and loads that trip's data before opening the main
 * screen. Numbers that start with "OV" fetch a single OV travel, while any other number fetches
 * its travel records, works out an end time from today's date and then chains the route-sheet and
 * catering downloads. Each path stores its results in App.Database, which the main page is opened
 * on top of. While a request runs, the form is hidden behind a progress view, and every failure or
 * rejection path shows it again with an alert. Typing is uppercased and switches the keyboard so
 * an "OV" prefix can be entered before digits.
 */
using System;
using System.Linq;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Character-capitalizing keyboard, kept in a field so Handle_TextChanged can switch back
        /// to it after the numeric one.
        /// </summary>
        private Keyboard NroViajeKeyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);

        /// <summary>
        /// When a message is passed, it is shown in LabelMessage in place of the label's default
        /// text.
        /// </summary>
        public LoginPage(string message = null)
        {
            Title = Localization.AppResources.IngresoViaje;

            InitializeComponent();
            FieldNroViaje.Keyboard = NroViajeKeyboard;

            if (message != null)
                LabelMessage.Text = message;
        }

        void Handle_IngresarClicked(object sender, System.EventArgs e)
        {
            var travelNumber = FieldNroViaje.Text;
            // An empty field does nothing, so the form is not hidden without a request being sent.
            if (string.IsNullOrEmpty(travelNumber))
                return;

            // The form stays hidden until a callback below either shows it again or replaces the
            // page.
            LoginLayout.IsVisible = false;
            ProgressView.IsVisible = true;

            // Text is uppercased while typing, so an entry typed as "ov123" arrives here as
            // "OV123" and takes this branch.
            if (travelNumber.StartsWith("OV", StringComparison.Ordinal))
            {
                ApiHelper.Instance.GetOVTravel(
                    travelNumber,
                    result =>
                    {
                        if (result == null)
                        {
                            LoginLayout.IsVisible = true;
                            ProgressView.IsVisible = false;
                            DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.TravelNotFound,
                                Localization.AppResources.Accept);
                        }
                        else
                        {
                            // A travel whose end time is at or before now is refused, and nothing
                            // is saved.
                            if (result.EndTime <= DateTime.Now)
                            {
                                LoginLayout.IsVisible = true;
                                ProgressView.IsVisible = false;
                                DisplayAlert(Localization.AppResources.AppName,
                                    Localization.AppResources.MsgLoginTravelExpired, Localization.AppResources.Accept);
                            }
                            else
                            {
                                App.Database.SaveOVTravel(result);
                                App.Database.TravelNumber = travelNumber;
                                OpenNewMainPage();
                            }
                        }
                    },
                    () =>
                    {
                        LoginLayout.IsVisible = true;
                        ProgressView.IsVisible = false;
                        DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorConexionViaje,
                            Localization.AppResources.Accept);
                    });
            }
            else
            {
                ApiHelper.Instance.GetTravel(
                    travelNumber,
                    result =>
                    {
                        if (!result.Any())
                        {
                            LoginLayout.IsVisible = true;
                            ProgressView.IsVisible = false;
                            _ = DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.TravelNotFound,
                                Localization.AppResources.Accept);
                        }
                        else
                        {
                            // The end time is worked out from today's date and the returned
                            // records, and TravelDate is later stored as that same day.
                            var travelEndTime = App.Database.GetTravelEndTime(DateTime.Today, result.ToList());
                            if (travelEndTime <= DateTime.Now)
                            {
                                LoginLayout.IsVisible = true;
                                ProgressView.IsVisible = false;
                                DisplayAlert(Localization.AppResources.AppName,
                                    Localization.AppResources.MsgLoginTravelExpired, Localization.AppResources.Accept);
                            }
                            else
                            {
                                // Travel number and date are saved only after the records, and
                                // only for a trip that has not yet ended.
                                App.Database.SaveTravel(result);
                                App.Database.TravelNumber = travelNumber;
                                App.Database.TravelDate = DateTime.Today;
                                // Continues through RefreshHojaRuta, then RefreshCatering, then
                                // OpenNewMainPage, so the main page opens only after both
                                // downloads have been tried.
                                RefreshHojaRuta();
                            }
                        }
                    },
                    () =>
                    {
                        LoginLayout.IsVisible = true;
                        ProgressView.IsVisible = false;
                        DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorConexionViaje,
                            Localization.AppResources.Accept);
                    });
            }
        }

        private void RefreshHojaRuta()
        {
            ApiHelper.Instance.GetHojaDeRuta(
                result =>
                {
                    App.Database.SaveHojaRuta(result);
                    RefreshCatering();
                },
                () =>
                {
                    // On failure an empty route sheet is saved, so catering is still fetched and
                    // login does not stop here.
                    App.Database.SaveHojaRuta(new ItemHojaRuta[0]);
                    RefreshCatering();
                });
        }

        private void RefreshCatering()
        {
            ApiHelper.Instance.GetCatering(
                result =>
                {
                    App.Database.SaveCatering(result);
                    OpenNewMainPage();
                },
                () =>
                {
                    // Same as for the route sheet: an empty catering list is saved and the main
                    // page still opens.
                    App.Database.SaveCatering(new CateringInfo[] { });
                    OpenNewMainPage();
                });
        }

        private void OpenMainPage()
        {//Description: Altera forma de navegación en la APP.
            var app = (App)Application.Current;
            // The auto-logout timer is scheduled before the root page is swapped, in each of the
            // three open methods.
            app.ScheduleAutoLogout();
            Application.Current.MainPage = new MainTabbedPage();
        }

        private void OpenOVMainPage()
        {
            var app = (App)Application.Current;
            app.ScheduleAutoLogout();
            Application.Current.MainPage = app.GetNavigationPage(new OVTravelPage());
        }
        private void OpenNewMainPage()
        {
            var app = (App)Application.Current;
            app.ScheduleAutoLogout();
            Application.Current.MainPage = app.GetNavigationPage(new NewMainPage());
        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {//Description: cuestión del texto del ingreso del viaje y sus comparaciones.
            // Setting Text below raises this handler again, but that second pass finds the text
            // already uppercase.
            var newText = e.NewTextValue.ToUpperInvariant();
            // Empty text or a lone "O" keeps the letter keyboard so the user can type "OV".
            // Anything else, such as "OV" or "12", gets the numeric keyboard for the digits that
            // follow.
            if (!string.IsNullOrEmpty(newText) && newText != "O")
                FieldNroViaje.Keyboard = Keyboard.Numeric;
            else
                FieldNroViaje.Keyboard = NroViajeKeyboard;
            FieldNroViaje.Text = newText;
        }
    }
}
