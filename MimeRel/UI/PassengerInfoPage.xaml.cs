/*
 * Shows one passenger's route-sheet entry, with luggage when it can be loaded. Built from a
 * PassengerInfo, the page asks the API for the route sheet and finds the matching entry. It then
 * loads that entry's luggage before binding it. If the API call fails, it searches the locally
 * stored route sheet instead and binds the match directly. Built from an ItemHojaRuta, the page
 * skips the route-sheet lookup and loads luggage straight away. Each step switches visibility
 * between the data scroll view, the progress indicator and the error label.
 */
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Localization;
using Xamarin.Forms;
using System.Linq;

namespace MimeRel.UI
{
    public partial class PassengerInfoPage : ContentPage
    {
        private PassengerInfo passenger;
        /// <summary>
        /// Set by the first back press. After that, OnBackButtonPressed returns true, which
        /// consumes any further back press.
        /// </summary>
        private bool oneTimeBack;

        public PassengerInfoPage(PassengerInfo passenger)
        {
            InitializeComponent();
            this.passenger = passenger;
            LoadPassenger();
        }

        protected override bool OnBackButtonPressed()
        {
            // Only the first press reaches the base handling. Every later press is swallowed.
            if (!oneTimeBack)
            {
                oneTimeBack = true;
                return base.OnBackButtonPressed();
            }

            return true;
        }

        public PassengerInfoPage(ItemHojaRuta itemRuta)
        {
            InitializeComponent();

            // A null item shows the no-luggage message without any API call.
            if (itemRuta != null)
            {
                ScrollData.IsVisible = false;
                ProgressIndicator.IsVisible = true;
                LblError.IsVisible = false;
                LoadLuggage(itemRuta);
            }
            else
            {
                ScrollData.IsVisible = false;
                ProgressIndicator.IsVisible = false;
                LblError.IsVisible = true;
                LblError.Text = AppResources.NoPassengerLuggage;
            }
        }

        private void LoadPassenger()
        {
            ScrollData.IsVisible = false;
            ProgressIndicator.IsVisible = true;
            LblError.IsVisible = false;

            ApiHelper.Instance.GetHojaDeRuta(new Data.Api.TelrevioApi.ApiResultListener<ItemHojaRuta[]>((hojaRuta) =>
            {
                ShowPassengerInfo(hojaRuta, false);
            }),
            new ApiHelper.ErrorListener(() =>
            {
                // Fallback when the API reports an error. An empty local route sheet leaves only
                // the connection error visible.
                var hojaRutaList = App.Database.GetHojaRuta();
                if (hojaRutaList.Count > 0)
                {
                    ShowPassengerInfo(hojaRutaList.ToArray(), true);
                }
                else
                {
                    LblError.Text = AppResources.ErrorConexion;
                    LblError.IsVisible = true;
                    ProgressIndicator.IsVisible = false;
                }
            }));
        }

        private void ShowPassengerInfo(ItemHojaRuta[] hojaRuta, bool local)
        {
            ProgressIndicator.IsVisible = false;
            // Both the series and the ticket number are trimmed before comparing, so padded values
            // still match, for example "A01 " matches "A01". FirstOrDefault yields null when
            // nothing matches.
            var itemRuta = hojaRuta.FirstOrDefault(item => item.Serie.Trim() == passenger.NroSerie.Trim() && item.Boleto.Trim() == passenger.IdBoleto.Trim());
            if (itemRuta != null)
            {
                // Entries from the local database are bound as they are, with no luggage request.
                if (local)
                {
                    BindingContext = itemRuta;
                    ScrollData.IsVisible = true;
                }
                else
                {
                    LoadLuggage(itemRuta);
                }
            }
            else
            {
                LblError.Text = AppResources.InfoBoletoNoEncontrada;
                LblError.IsVisible = true;
            }
        }

        private void LoadLuggage(ItemHojaRuta itemRuta)
        {
            ApiHelper.Instance.GetLuggageOfTicket(itemRuta.Serie, itemRuta.Boleto, new Data.Api.TelrevioApi.ApiResultListener<Luggage[]>((luggage) =>
            {
                // An empty result leaves the item's luggage untouched.
                if(luggage.Length > 0)
                    itemRuta.SetLuggage(luggage);

                BindingContext = itemRuta;
                ProgressIndicator.IsVisible = false;
                ScrollData.IsVisible = true;
            }),
            new ApiHelper.ErrorListener(() =>
            {
                // On a luggage error the item is still shown, just without luggage.
                BindingContext = itemRuta;
                ProgressIndicator.IsVisible = false;
                ScrollData.IsVisible = true;
            }));
        }
    }
}
