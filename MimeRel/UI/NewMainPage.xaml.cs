/*
 * Shows the logged-in user's travels in a picker and lets the user open a travel's checklist, news
 * or main pages from the selected entry. SetTravels reloads travels from the API, keeps only those
 * whose departure-to-arrival span, widened by the user's before and after hours, contains the
 * current time, and then calls SetPickerTravels to rebind the picker and preselect the earliest
 * departure. The picker's change handler copies the selected travel's places and times into
 * labels. SetState switches the page between busy and idle by toggling the progress overlay and
 * the three action buttons, and each API callback sets it back to idle.
 */
using Com.OneSignal;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Com.OneSignal.Abstractions;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI
{
    public partial class NewMainPage : ContentPage
    {
        /// <summary>
        /// Application.Current cast to App; used to record last use, schedule auto-logout and log
        /// out.
        /// </summary>
        private App app;
        /// <summary>
        /// Taken from App.TimeUserLogged at construction. Its Legajo keys the travel search and its
        /// HorasAntes and HorasDespues widen the time window in SetTravels.
        /// </summary>
        private TimeItem<User> timeUser;
        /// <summary>
        /// Shared by the picker and SetTravels. It holds the same list instance passed to the
        /// constructor, so SetTravels clearing and refilling it also changes the caller's list.
        /// </summary>
        private List<Travel> viajes;
        
        ObservableCollection<ToolbarItem> leftToolbarItems;
        /// <summary>
        /// On iOS this holds the user-name and logout items instead of ToolbarItems. The setter
        /// raises a change only when a different collection instance is assigned.
        /// </summary>
        public ObservableCollection<ToolbarItem> LeftToolbarItems {
            get => leftToolbarItems;
            set
            {
                if (Equals(LeftToolbarItems, value)) return;
                leftToolbarItems = value;
                OnPropertyChanged(nameof(LeftToolbarItems));
            }
        }

        /// <summary>
        /// With travels null or empty the picker stays empty until SetTravels runs, which is
        /// started here only by tapping the refresh icon.
        /// </summary>
        public NewMainPage (List<Travel> travels = null)
        {
            InitializeComponent ();
            // The notifications panel starts hidden; only SetTravels shows it.
            Notificaciones.IsVisible = false;
            imgRefresh.Source = MimeRel.Resources.ImageUtils.GetImage("icon_refresh.png");
            imgRefresh.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await SetTravels();
                })
            });
            NavigationPage.SetBackButtonTitle(this, "");
            Title = AppResources.AppName;
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();
            // Must run after LeftToolbarItems is created, because on iOS it adds its items there.
            // It also reads App.TimeUserLogged.Item.Nombre directly.
            ConfigureLogoutButton();
            app = (App)Application.Current;
            app.SetLastUse(DateTime.Now);
            viajes = travels;
            timeUser = App.TimeUserLogged;
            // The handler is attached once, before SetPickerTravels sets SelectedItem, so the first
            // selection already fills the origin, destination and time labels.
            pickViaje.SelectedIndexChanged += (s, e) => {
                Travel viajeOption = pickViaje.SelectedItem as Travel;
                if (viajeOption != null)
                {
                    lblOrigen.Text = viajeOption.DescripcionLocalidadOrigen;
                    lblDestino.Text = viajeOption.DescripcionLocalidadDestino;
                    // Dates are shown day first with a 24-hour clock, e.g. 05/03/2024 14:30.
                    lblSalida.Text = viajeOption.FechaSale.ToString("dd/MM/yyyy HH:mm");
                    lblLlegada.Text = viajeOption.FechaLlega.ToString("dd/MM/yyyy HH:mm");
                }
            };
            SetPickerTravels();
         
        }

        /// <summary>
        /// Does nothing for a null or empty list, so the picker keeps whatever it showed before.
        /// </summary>
        private void SetPickerTravels()
        {
            if(viajes != null && viajes.Count > 0)
            {
                pickViaje.ItemsSource = null;
                // The source is a new list sorted by departure, so viajes itself keeps its own
                // order.
                pickViaje.ItemsSource = viajes.OrderBy(o => o.FechaSale).ToList();
                // Keeps the travel with the smallest FechaSale as the selection. With departures
                // 14:00, 09:00 and 09:00, the first 09:00 travel wins because the comparison is
                // strict.
                foreach(Travel i in viajes)
                {
                    if(pickViaje.SelectedItem == null)
                    {
                        pickViaje.SelectedItem = i;
                    }
                    else
                    {
                        Travel selectedTravel = pickViaje.SelectedItem as Travel;
                        if(selectedTravel != null && selectedTravel.FechaSale > i.FechaSale)
                        {
                            pickViaje.SelectedItem = i;
                        }
                    }
                }

                // With a single travel there is nothing to choose, so the picker is locked and the
                // "more travels" icon hidden.
                if (viajes.Count.Equals(1))
                {
                    pickViaje.IsEnabled = false;
                    imgMasViajes.IsVisible = false;
                }
                else
                {
                    pickViaje.IsEnabled = true;
                    imgMasViajes.IsVisible = true;
                }
           
            }
        }

        /// <summary>
        /// Sets the page busy, empties viajes, asks the API for the user's travels and filters the
        /// result in the success callback. Every path ends with SetState(true) or an alert.
        /// </summary>
        public async Task SetTravels()
        {
            SetState(false);
            if (viajes == null)
            {
                viajes = new List<Travel>();
            }
            else
            {
                viajes.Clear();
            }
            // Without a user and Legajo no request is made and the "no travels found" alert is
            // shown.
            if(timeUser != null && timeUser.Item != null && timeUser.Item.Legajo != null)
            {
                await ApiHelper.Instance.SearchTravels(timeUser.Item.Legajo, new TelrevioApi.ApiResultListener<List<Travel>>(async (result) =>
                {
              
                    // The filtering and picker update are posted to the main thread because they
                    // touch labels, the picker and the overlay.
                    await Task.Run(async () => { Device.BeginInvokeOnMainThread(() => {
                            bool notificaciones = false;
               
                            foreach (Travel i in result)
                            {
                                if (i != null)
                                {
                                    // A null Notificado or one that trims to "0" counts as not yet
                                    // notified. The flag is set before the window check, so a
                                    // travel outside the window can still raise it.
                                    if (i.Notificado == null || i.Notificado.Trim().Equals("0"))
                                    {
                                        notificaciones = true;
                                    }
                                }
                                
                                // Si el servicio devuelve las horas antes y despues nulas o vacias, se asignan 0 horas.
                                timeUser.HorasAntes = (timeUser.HorasAntes == null || string.IsNullOrWhiteSpace(timeUser.HorasAntes)) ? "0" : timeUser.HorasAntes;
                                timeUser.HorasDespues = (timeUser.HorasDespues == null || string.IsNullOrWhiteSpace(timeUser.HorasDespues)) ? "0" : timeUser.HorasDespues;
    
                                int horasAntes;
                                int horasDespues;
                                // If either hour value does not parse as an integer, this travel
                                // is left out.
                                if (int.TryParse(timeUser.HorasAntes, out horasAntes) && int.TryParse(timeUser.HorasDespues, out horasDespues))
                                {
                                    // Example: departure 10:00 with HorasAntes "2" and arrival
                                    // 18:00 with HorasDespues "1" keeps the travel if now lies
                                    // between 08:00 and 19:00.
                                    DateTime fechaSalidaFinal = i.FechaSale.AddHours(-horasAntes);
                                    DateTime fechaLlegadaInicial = i.FechaLlega.AddHours(horasDespues);
                                    DateTime fechaActual = DateTime.Now;
                                    int inicial = DateTime.Compare(fechaSalidaFinal, fechaActual);
                                    int final = DateTime.Compare(fechaLlegadaInicial, fechaActual);
                                    // Both ends of the window are inclusive.
                                    if (inicial <= 0 && final >= 0)
                                    {
                                        viajes.Add(i);
                                    }
                                }
                            }

                            // The overlay and notifications panel are shown only when at least one
                            // travel was kept and some result was unnotified.
                            if(viajes.Count > 0)
                            {
                                if (notificaciones)
                                {
                                    progressMask.IsVisible = true;
                                    Notificaciones.IsVisible = true;
                                }
                            }
                     
                            SetPickerTravels();
                        });
                    });
                    SetState(true);
             
                }), new ApiHelper.ErrorListener(async () =>
                {
                    // An API error shows the same "no travels found" alert as an empty search.
                    await DisplayAlert(AppResources.AppName, AppResources.NoSeEncontraronViajes, AppResources.Accept);
                    SetState(true);
                }));
            }
            else
            {
                await DisplayAlert(AppResources.AppName, AppResources.NoSeEncontraronViajes, AppResources.Accept);
                SetState(true);
            }
        }

        /// <summary>
        /// Fetches the vehicles linked to the selected travel. A non-empty list opens ChecklistPage
        /// with them, an empty or null list shows a connection error, and the error callback shows
        /// the "no vehicle for this travel" alert.
        /// </summary>
        private async void btnCheckList_Clicked(object sender, EventArgs e)
        {
            app.SetLastUse(DateTime.Now);
            if (pickViaje.SelectedItem != null)
            {
                Travel viaje = pickViaje.SelectedItem as Travel;
                if (viaje != null)
                {
                    SetState(false);
                    await ApiHelper.Instance.SearchUnitTravel(viaje.IdViaje, new TelrevioApi.ApiResultListener<List<BusTravel>>(async (result) =>
                    {
                        if (result != null && result.Count > 0)
                        {
                            ChecklistPage page = new ChecklistPage(viaje, result);
                            await Navigation.PushAsync(page);
                        }
                        else
                        {
                            await DisplayAlert(AppResources.AppName, AppResources.ErrorFuncionalidadConexión, AppResources.Accept);
                        }
                        SetState(true);
                    }), new ApiHelper.ErrorListener(async () =>
                    {
                        // On error the page is set idle before the alert, while the success path
                        // waits for navigation or the alert first.
                        SetState(true);
                        await DisplayAlert(AppResources.AppName, AppResources.ErrorViajeSinVehiculoAsociado, AppResources.Accept);
                    }));
                }
            }
        }

        /// <summary>
        /// Loads the selected travel by its number and opens the matching main page. Numbers
        /// starting with "OV" use the OV endpoint and page, and all others use the step-based
        /// travel endpoint.
        /// </summary>
        private async void btnTravel_Clicked(object sender, EventArgs e)
        {
            app.SetLastUse(DateTime.Now);
            if (pickViaje.SelectedItem != null)
            {
                Travel viaje = pickViaje.SelectedItem as Travel;
                if (viaje != null)
                {
                    string travelNumber = viaje.Viaje;
                    if(travelNumber != null)
                    {
                        SetState(false);
                        await Task.Run(() => {
                            // The prefix check is ordinal, so it is case-sensitive and
                            // culture-independent.
                            if (travelNumber.StartsWith("OV", StringComparison.Ordinal))
                            {
                                ApiHelper.Instance.GetOVTravel(travelNumber, new TelrevioApi.ApiResultListener<OVTravel>(async (result) =>
                                {
                                    if (result == null)
                                    {
                                        await DisplayAlert(AppResources.AppName, AppResources.TravelNotFound, AppResources.Accept);
                                    }
                                    else if (result.EndTime <= DateTime.Now)
                                    {
                                        // An OV travel whose EndTime is at or before now is
                                        // reported as expired and nothing is saved.
                                        await DisplayAlert(AppResources.AppName, AppResources.MsgLoginTravelExpired, AppResources.Accept);
                                    }
                                    else
                                    {
                                        // The travel and its number are stored in the local
                                        // database before the OV page opens, which then reads them
                                        // from there.
                                        App.Database.SaveOVTravel(result);
                                        App.Database.TravelNumber = travelNumber;
                                        await OpenOVMainPage();
                                    }
                                    // The callback may run off the main thread, so the idle state
                                    // is posted to it.
                                    Device.BeginInvokeOnMainThread(() => SetState(true));
                                }), new ApiHelper.ErrorListener(async () =>
                                {
                                    await DisplayAlert(AppResources.AppName, AppResources.ErrorConexionViaje, AppResources.Accept);
                                    Device.BeginInvokeOnMainThread(() => SetState(true));
                                }));
                            } else
                            {
                                ApiHelper.Instance.GetTravel(travelNumber, new TelrevioApi.ApiResultListener<TravelStep[]>(async (result) =>
                                {
                                    // An empty step array means the number is unknown, and nothing
                                    // is stored.
                                    if (result.Length == 0)
                                    {
                                        await DisplayAlert(AppResources.AppName, AppResources.TravelNotFound, AppResources.Accept);
                                    }
                                    else
                                    {
                                        App.Database.SaveTravel(result);
                                        App.Database.TravelNumber = travelNumber;
                                        // The trip's end time is laid out from its departure date.
                                        App.Database.TravelDate = viaje.FechaSale;
                                        // The route sheet and catering requests are sent before
                                        // the main page opens.
                                        await RefreshHojaRuta();
                                        await OpenMainPage();
                                    }
                                    SetState(true);
                                }), new ApiHelper.ErrorListener(async () =>
                                {
                                    await DisplayAlert(AppResources.AppName, AppResources.ErrorConexionViaje, AppResources.Accept);
                                    Device.BeginInvokeOnMainThread(() => SetState(true));
                                }));
                            }
                        });

                    }
                }
            }
        }

        /// <summary>
        /// Same flow as btnCheckList_Clicked, but a non-empty vehicle list opens NewsPage.
        /// </summary>
        private async void btnNews_Clicked(object sender, EventArgs e)
        {
            app.SetLastUse(DateTime.Now);
            if (pickViaje.SelectedItem != null)
            {
                Travel viaje = pickViaje.SelectedItem as Travel;
                if (viaje != null)
                {
                    SetState(false);
                    await ApiHelper.Instance.SearchUnitTravel(viaje.IdViaje, new TelrevioApi.ApiResultListener<List<BusTravel>>(async (result) =>
                    {
                        if (result != null && result.Count > 0)
                        {
                            NewsPage page = new NewsPage(viaje, result);
                            await Navigation.PushAsync(page);
                        }
                        else
                        {
                            await DisplayAlert(AppResources.AppName, AppResources.ErrorFuncionalidadConexión, AppResources.Accept);
                        }
                        SetState(true);
                    }), new ApiHelper.ErrorListener(async () =>
                    {
                        SetState(true);
                        await DisplayAlert(AppResources.AppName, AppResources.ErrorViajeSinVehiculoAsociado, AppResources.Accept);
                    }));
                }
            }
        }

        /// <summary>
        /// Dismisses the notifications panel and its mask. This is needed because SetState never
        /// hides the mask while the panel is visible.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            progressMask.IsVisible = false;
            Notificaciones.IsVisible = false;
        }

        /// <summary>
        /// Fetches the route sheet and then the catering list. On error an empty route sheet is
        /// saved and catering still loads, so the database always gets both.
        /// </summary>
        async Task RefreshHojaRuta()
        {
            app.SetLastUse(DateTime.Now);
            await Task.Run(() =>
            {
                ApiHelper.Instance.GetHojaDeRuta(new TelrevioApi.ApiResultListener<ItemHojaRuta[]>(async (result) =>
                {
                    App.Database.SaveHojaRuta(result);
                    await RefreshCatering();
                }), new ApiHelper.ErrorListener(async () =>
                {
                    App.Database.SaveHojaRuta(new ItemHojaRuta[0]);
                    await RefreshCatering();
                }));
            });
        }

        /// <summary>
        /// On error an empty catering array is saved in place of the server data.
        /// </summary>
        async Task RefreshCatering()
        {
            await Task.Run(() =>
            {
                ApiHelper.Instance.GetCatering(new TelrevioApi.ApiResultListener<CateringInfo[]>((result) =>
                {
                    App.Database.SaveCatering(result);
                }), new ApiHelper.ErrorListener(() =>
                {
                    App.Database.SaveCatering(new CateringInfo[0]);
                }));
            });
        }

        /// <summary>
        /// Focusing the picker opens its selection list, so a tap elsewhere can open it.
        /// </summary>
        private void OpenPickerViajes(object sender, EventArgs e)
        {
            pickViaje.Focus();
        }

        /// <summary>
        /// Auto-logout is scheduled before the travel pages open.
        /// </summary>
        private async Task OpenMainPage()
        {
            app.ScheduleAutoLogout();
            await Navigation.PushAsync(new MainTabbedPage());
        }

        /// <summary>
        /// Same as OpenMainPage, but for OV travels.
        /// </summary>
        private async Task OpenOVMainPage()
        {
            app.ScheduleAutoLogout();
            await Navigation.PushAsync(new OVTravelPage());
        }

        /// <summary>
        /// Builds the user-name item and the logout item. The logout command can always execute.
        /// </summary>
        private void ConfigureLogoutButton()
        {
 
            ToolbarItem userName = new ToolbarItem { Text = App.TimeUserLogged.Item.Nombre };
            ToolbarItem logoutButton = new ToolbarItem { IconImageSource = "icon_exit" };
      
            logoutButton.Command = new Command(ConfirmLogout, () =>
            {
                return true;
            });

            // On iOS the items go into LeftToolbarItems instead of the page's ToolbarItems.
            if(Device.RuntimePlatform != Device.iOS)
            {
                ToolbarItems.Add(userName);
                ToolbarItems.Add(logoutButton);
            }
            else
            {
                LeftToolbarItems.Add(userName);
                LeftToolbarItems.Add(logoutButton);
            }


        }

        /// <summary>
        /// Logs out only if the user confirms the dialog.
        /// </summary>
        async void ConfirmLogout()
        {
            if (await DisplayAlert(AppResources.AppName, AppResources.ConfirmLogoutMain, AppResources.Si, AppResources.No))
            {
                PerformLogout();
            }
        }

        /// <summary>
        /// After logging out, the root page is replaced with a new login page in a navigation page,
        /// so back navigation cannot return here.
        /// </summary>
        void PerformLogout()
        {
            app.Logout();
            Application.Current.MainPage = app.GetNavigationPage(new NewLoginPage());
        }

        /// <summary>
        /// Passing false sets the page busy: the spinner shows and the three action buttons are
        /// disabled. The overlay mask follows the state only while the notifications panel is
        /// hidden, so a visible panel keeps its mask.
        /// </summary>
        private void SetState(bool idle)
        {
            if (!Notificaciones.IsVisible)
            {
                progressMask.IsVisible = !idle;
            }

            progress.IsVisible = !idle;
            btnTravel.IsEnabled = idle;
            btnCheckList.IsEnabled = idle;
            btnNews.IsEnabled = idle;
        }
    }
}
