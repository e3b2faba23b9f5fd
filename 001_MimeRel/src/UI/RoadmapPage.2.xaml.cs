namespace MimeRel.UI {
    using System;
    using System.Globalization;
    using System.Linq;
    using Com.OneSignal;
    using RestSharp;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using MimeRel.Api;
    using MimeRel.DTO;
    using MimeRel.Localization;
    using MimeRel.Model;
    using MimeRel.Resources;
    using MimeRel.UX;
    using MimeRel.Utils;

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class RoadmapPage : ContentPage, IActivatePage {

		public RoadmapPage () {
			InitializeComponent ();
			this.BtnCNRT.GestureRecognizers.Add(new TapGestureRecognizer {
				Command = new Command(() => Handle_CNRT())
            });
		}

        void Handle_Search(object sender, EventArgs e) { Handle_ShowModal(PageManager.SearchPage, "search"); }

        private RestResponse<DtoRoadmap> roadMapResponse;
        public void OnActivate() {
            AdjustWidth();
            // Only the flag is consumed here: the list and label are cleared, but the trip id and
            // last response are put back, so the refresh below still has the previous trip.
            if (this.IsRoadmapInvalidateData) {
                this.IsRoadmapInvalidateData = false;
                int viajeId = this.ViajeId;
                RestResponse<DtoRoadmap> response = this.roadMapResponse;
                Handle_ResetData();
                this.ViajeId = viajeId;
                this.roadMapResponse = response;
            }
            Handle_RefreshData();
        }

        private void Handle_ResetData() {
            this.roadMapResponse = null;
            this.ViajeId = -1;
            this.LblNroViaje.Text = string.Empty;
            this.ListRoadmap.Clear();
        }

        private void AdjustWidth() {
            // The label gets 70% of the page width, for example 400 becomes 280. Before the first
            // layout the width is not positive, so nothing is set.
            if (this.Width > 0) this.LblNroViaje.WidthRequest = this.Width * 0.7;
        }

        private void Handle_RefreshClicked(object sender, EventArgs e) {
            Handle_RefreshData();
        }
        private void Handle_RefreshData() {
            Session session = Session.Current;
            // A driver id of -1 means no driver is in the session, so nothing is fetched and the
            // spinner is not started.
            if (session.Able2DriverId == -1) return;
            this.ViajeId = session.Able2ViajeId;
            this.ListRoadmap.IsRefreshing = true;
            UpdateRoadMap();
        }
        async void Handle_CNRT() {
            await PageManager.ServicePage.CallAsync("opcional", (s, data) => {
                bool success = s.IsRight();
                if (success) Toast.Make(Locale.Translate(Locale.QrPostSuccess)).Show();
            });
            // The route refresh runs only after the QR call has finished.
            PageManager.ServicePage.UpdateRuta(true);
        }

        Coordinate lastCoordinate;
        bool inProgress;
        public void OnLocationChanged(object o, Coordinate coordinate) {
            // The inProgress flag drops location updates that arrive while one is still being
            // handled, and updates are ignored while the page is not active.
            if (this.AmIActive && !this.inProgress) {
                this.inProgress = true;
                // The first fix only records a baseline. Later fixes trigger a refresh only when
                // at least 15000 Coordinate.Time units have passed since the last seen fix.
                if (this.lastCoordinate != null && coordinate.Time - this.lastCoordinate.Time >= 15000) {
                    if (Session.Current.IsInTravel) this.LblNroViaje.Text = string.Empty;
                    Handle_RefreshData();
                }
                this.lastCoordinate = coordinate;
                this.inProgress = false;
            }
        }

        private void Handle_Refreshing(object sender, EventArgs e) {
            // A trip id of 0 means no trip is loaded. Pull-to-refresh then shows a notice and must
            // stop the spinner itself, because UpdateRoadMap is never called.
            if (this.ViajeId == 0) {
                Toast.Make(Locale.Translate(Locale.NoData)).Show();
                this.ListRoadmap.IsRefreshing = false;
            }
            else {
                this.LblNroViaje.Text = ViajeId.ToString();
                UpdateRoadMap();
            }      
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (e.SelectedItem == null) return;
            DtoCurrentRoute dtoCurrentRoute = (DtoCurrentRoute) e.SelectedItem;
            var puntoOrigenStr = dtoCurrentRoute.PuntoOrigenCoordenadas;
            var puntoDestinoStr = dtoCurrentRoute.PuntoDestinoCoordenadas;
            if (string.IsNullOrEmpty(puntoOrigenStr) || string.IsNullOrEmpty(puntoDestinoStr)) return;
            // Coordinates come as "lat, lon" with a dot decimal, for example "-34.60, -58.38". Any
            // other part count is ignored without a message.
            var aPuntoOrigen = puntoOrigenStr.Split(',').ToList().Select(x => x.Trim()).ToList();
            var aPuntoDestino = puntoDestinoStr.Split(',').ToList().Select(x => x.Trim()).ToList();
            if (aPuntoOrigen.Count != 2 || aPuntoDestino.Count != 2) return;
            // A part that does not parse throws here, and the catch leaves the selection with no
            // navigation.
            try {
                var latOrigen = Convert.ToDouble(aPuntoOrigen[0], CultureInfo.InvariantCulture);
                var lonOrigen = Convert.ToDouble(aPuntoOrigen[1], CultureInfo.InvariantCulture);
                var latDestino = Convert.ToDouble(aPuntoDestino[0], CultureInfo.InvariantCulture);
                var lonDestino = Convert.ToDouble(aPuntoDestino[1], CultureInfo.InvariantCulture);

                var origen = new Location(latOrigen, lonOrigen);
                var destino = new Location(latDestino, lonDestino);

                Session session = Session.Current;
                // The route starts at the last known device position, goes through the leg's
                // origin and ends at its destination.
                NavigationManager.OpenGoogleNavigation(session.Coordinate.Latitude, session.Coordinate.Longitude,
                 origen.Latitude, origen.Longitude, destino.Latitude, destino.Longitude);
            } catch (Exception) {
            }
        }

        int ViajeId;
        private void UpdateRoadMap() {
            ServiceApi.ApiSend(ApiKeys.GET_ROADMAP,
               new RequestUpdateRoutes(true),
               (success, response) => {
                   if (success) { 
                       this.roadMapResponse = response;
                       var dtoRoadMap = response.Data.Data;
                       this.ViajeId = dtoRoadMap.ViajeId;
                       this.LblNroViaje.Text = dtoRoadMap.ViajeId.ToString();
                       Session.Current.ViajeId = dtoRoadMap.ViajeId;
                       this.ListRoadmap.ItemsSource = dtoRoadMap.RouteList;
                   }
                   // The spinner is cleared whether or not the call succeeded. On failure the
                   // previous list and trip number stay on screen.
                   this.ListRoadmap.IsRefreshing = false;
               });
        }
    }
    
}
