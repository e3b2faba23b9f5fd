/*
 * Shows a welcome screen for the logged-in user, fetches their travels and decides whether to
 * enter the main page. SetPage masks the screen and requests travels by the user's Legajo. It
 * keeps the travels whose departure-to-arrival span, widened by HorasAntes and HorasDespues,
 * contains the current time. It then shows a notifications panel or a no-travels message, or goes
 * straight to NewMainPage. The viajes field carries the kept travels from SetPage to
 * OpenNewMainPage. SetState toggles the loading visuals and picks which indicator to use from
 * whether the notifications panel is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Model;
using static MimeRel.Data.Api.TelrevioApi;
using MimeRel.Data.Api;
using MimeRel.Data;

namespace MimeRel.UI
{
    public partial class WelcomPage : ContentPage
    {
        App app;
        /// <summary>
        /// Captured once in the constructor, so a later change of App.TimeUserLogged is not seen by
        /// this page.
        /// </summary>
        TimeItem<User> timeUser;
        /// <summary>
        /// Rebuilt on each SetPage call and later sorted and passed to NewMainPage.
        /// </summary>
        List<Travel> viajes;

        public WelcomPage()
        {
            InitializeComponent();

            app = (App)App.Current;
            timeUser = App.TimeUserLogged;

            Notificaciones.IsVisible = false;
            SinViajes.IsVisible = false;
        }

        /// <summary>
        /// Seteo de elementos y búsqueda de viajes disponibles
        /// </summary>
        public async Task SetPage()
        {
            SetState(false);

            SinViajes.IsVisible = false;
            Notificaciones.IsVisible = false;
            viajes = new List<Travel>();

            // Without a user and Legajo no search is made, and the page goes straight to the
            // no-travels state.
            if (timeUser != null && timeUser.Item != null && timeUser.Item.Legajo != null)
            {
                lblName.Text = timeUser.Item.Nombre;

                await ApiHelper.Instance.SearchTravels(timeUser.Item.Legajo, async (List<Travel> result) =>
                {
                    await Task.Run(() =>
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            bool notificaciones = false;
                            foreach (var item in result)
                            {
                                // The flag is raised by any travel with Notificado missing or "0",
                                // even one outside the time window below.
                                if (item != null && (item.Notificado == null || item.Notificado.Trim().Equals("0")))
                                {
                                    notificaciones = true;
                                }

                                // Blank values are written back as "0" on the shared user item, so
                                // they stay normalized for later calls.
                                timeUser.HorasAntes = (timeUser.HorasAntes == null || string.IsNullOrWhiteSpace(timeUser.HorasAntes)) ? "0" : timeUser.HorasAntes;
                                timeUser.HorasDespues = (timeUser.HorasDespues == null || string.IsNullOrWhiteSpace(timeUser.HorasDespues)) ? "0" : timeUser.HorasDespues;

                                int horasAntes = 0;
                                int horasDespues = 0;
                                // If either value is not an integer, the travel is skipped rather
                                // than treated as zero hours.
                                if (int.TryParse(timeUser.HorasAntes, out horasAntes) && int.TryParse(timeUser.HorasDespues, out horasDespues))
                                {
                                    // Example: HorasAntes "2", HorasDespues "1", departure 10:00
                                    // and arrival 14:00 give a window from 08:00 to 15:00. At
                                    // 09:00 the travel is kept; at 15:30 it is not.
                                    DateTime fechaInicio = item.FechaSale.AddHours(-horasAntes);
                                    DateTime fechaFin = item.FechaLlega.AddHours(horasDespues);

                                    DateTime ahora = System.DateTime.Now;
                                    int inicial = System.DateTime.Compare(fechaInicio, ahora);
                                    int final = System.DateTime.Compare(fechaFin, ahora);

                                    if (inicial <= 0 && final >= 0)
                                    {
                                        viajes.Add(item);
                                    }
                                }
                            }

                            if (viajes.Count > 0)
                            {
                                if (notificaciones)
                                {
                                    progressMask.IsVisible = true;
                                    Logo.IsVisible = true;
                                    DarkLogo.IsVisible = false;
                                    Notificaciones.IsVisible = true;
                                }
                                // With travels but no pending notifications, the app opens at
                                // once; otherwise it waits for Button_Clicked.
                                if (!Notificaciones.IsVisible)
                                {
                                    OpenNewMainPage();
                                }
                            }
                            else
                            {
                                SinViajes.IsVisible = true;
                            }
                        });
                    });
                    // Runs once Task.Run returns, which is after the UI block is queued on the
                    // main thread, not necessarily after it has run.
                    SetState(true);
                },
                async () =>
                {
                    await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.NoSeEncontraronViajes, Localization.AppResources.Accept);
                    SetState(true);
                    SinViajes.IsVisible = true;
                });
            }
            else
            {
                await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.NoSeEncontraronViajes, Localization.AppResources.Accept);
                SetState(true);
                SinViajes.IsVisible = true;
            }
        }

        /// <summary>
        /// Ocultado/Desenmascaramiento de la pantalla para la realización de acciones
        /// </summary>
        private void SetState(bool idle)
        {
            // While the notifications panel is visible, the smaller progress indicator is used
            // instead of the full mask so the panel stays usable.
            if (!Notificaciones.IsVisible)
            {
                progressMask.IsVisible = !idle;
                Logo.IsVisible = !idle;
                DarkLogo.IsVisible = idle;
            }
            else
            {
                progress.IsVisible = !idle;
                Logo.IsVisible = !idle;
                DarkLogo.IsVisible = idle;
            }
        }

        /// <summary>
        /// Dismisses the notifications panel and resets the busy visuals before entering the app
        /// with the already filtered travels.
        /// </summary>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            progressMask.IsVisible = false;
            Logo.IsVisible = false;
            DarkLogo.IsVisible = true;
            Notificaciones.IsVisible = false;
            OpenNewMainPage();
        }

        /// <summary>
        /// Apertura de la app
        /// </summary>
        private void OpenNewMainPage()
        {
            App app = (App)Xamarin.Forms.Application.Current;

            // The auto-logout timer is scheduled before the root page is replaced.
            app.ScheduleAutoLogout();

            // Travels are ordered by departure time, earliest first, before NewMainPage receives
            // them.
            var colViajesOrd = viajes.OrderBy(o => o.FechaSale)
                           .ToList();

            Application.Current.MainPage = app.GetNavigationPage(new NewMainPage(colViajesOrd));
        }

        /// <summary>
        /// Click en boton de revisión de viajes
        /// </summary>
        private async void BtnUpdate_Clicked(object sender, System.EventArgs e)
        {
            // Reruns the whole search and filtering with the current time, replacing the previous
            // viajes list.
            await SetPage();
        }
    }
}
