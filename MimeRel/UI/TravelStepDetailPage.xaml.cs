/*
 * Shows one travel stop's name and fetches that stop's passengers through ApiHelper, then displays
 * either the list, a no-passengers message or a connection error. Tapping a passenger opens its
 * detail page, and list selection stays locked for two seconds afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Api;
using MimeRel.Data.Model;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravelStepDetailPage : ContentPage
    {
        public TravelStep step;
        /// <summary>
        /// Becomes true on the first back press, after which later presses are swallowed.
        /// </summary>
        public bool oneTimeBack;

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so no further page pop happens.
            if (!oneTimeBack)
            {
                oneTimeBack = true;
                return base.OnBackButtonPressed();
            }
            else
                return true;
        }

        public TravelStepDetailPage(TravelStep step)
        {
            this.step = step;
            InitializeComponent();

            // An empty string gives pages pushed from here a back button with no title.
            NavigationPage.SetBackButtonTitle(this, "");

            LoadInfo();
        }

        void LoadInfo()
        {
            LblNombreParada.Text = step.StopName;

            // The second callback runs on failure, and both callbacks hide the progress indicator.
            ApiHelper.Instance.GetTravelStepPassengers(step.StopId, (PassengerInfo[] result) => {
                if (result.Any())
                {
                    ListPassengers.ItemsSource = result;
                    ListPassengers.IsVisible = true;
                    ProgressIndicator.IsVisible = false;
                }
                else
                {
                    ProgressIndicator.IsVisible = false;
                    LblError.IsVisible = true;
                    LblError.Text = Localization.AppResources.NoPassengersFound;
                }
            }, 
            () => 
            {
                ProgressIndicator.IsVisible = false;
                LblError.IsVisible = true;
                LblError.Text = Localization.AppResources.ErrorConexion;
            });
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem later raises this event again with null, and this check
            // ignores that.
            if (ListPassengers.SelectedItem == null)
                return;

            // Turning selection off blocks repeated taps from pushing duplicate pages during the
            // delay.
            ListPassengers.SelectionMode = ListViewSelectionMode.None;

            var passenger = (PassengerInfo)ListPassengers.SelectedItem;
            Navigation.PushAsync(new PassengerInfoPage(passenger));

            Task.Delay(2000).ContinueWith((arg) => {
                // UI properties are set on the main thread because the delay continuation may run
                // elsewhere.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ListPassengers.SelectedItem = null;
                    ListPassengers.SelectionMode = ListViewSelectionMode.Single;
                });
            });
        }

    }
}
