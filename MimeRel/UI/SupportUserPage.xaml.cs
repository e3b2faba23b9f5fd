/*
 * Lets a support user enter a DNI and act as that employee. The DNI is looked up through the API
 * helper. On a match, a new logged-in user is built from the first result, keeping the support
 * session's hour window, and the welcome page is pushed. SetState shows the busy overlay before
 * the call, and each result or error listener hides it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MimeRel.Localization;
using MimeRel.Data.Model;
using MimeRel.Data.Api;

namespace MimeRel.UI
{
    public partial class SupportUserPage : ContentPage
    {
        App app;
        public SupportUserPage()
        {
            InitializeComponent();
            app = (App)App.Current;
        }

        private async void btnUser_Clicked(object sender, EventArgs e)
        {
            // Empty or whitespace-only input returns before SetState(false), so the overlay never
            // has to be reset here.
            if (string.IsNullOrWhiteSpace(txtDNI.Text))
            {
                await DisplayAlert(AppResources.AppName, AppResources.UserPassword, AppResources.Accept);
                return;
            }
          
            SetState(false);
            await Data.Api.ApiHelper.Instance.GetUserSupportWithError(txtDNI.Text, new Data.Api.TelrevioApi.ApiResultListener<List<UserSupport>>(async result =>
            {

                if (result != null && result.Count > 0){


                    // Only the first match is used. The name is prefixed with the support user's
                    // DNI, so DNI 123 and employee Ana gives "(123) Ana".
                    App.TimeUserLogged = new TimeItem<User>()
                    {
                        HorasAntes = App.TimeUserSupportLogged.HorasAntes,
                        HorasDespues = App.TimeUserSupportLogged.HorasDespues,
                        Item = new User()
                    {
                        DNI = txtDNI.Text,
                        Legajo = result.First().IdEmpleado,
                        Nombre = "(" + App.TimeUserSupportLogged.Item.DNI + ") " + result.First().Empleado
                    }
                    };

                    var page = new WelcomPage();
                    // ContinueWith may run off the UI thread, so SetPage is marshalled back to the
                    // main thread once the push finishes.
                    await Navigation.PushAsync(page).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                    {
            
                        page.SetPage();
                    }));
                    SetState(true);

                }
                else
                {
                    await DisplayAlert(AppResources.AppName, AppResources.ErrorConexionUsuario, AppResources.Accept);
                    SetState(true);
                }

            }), new Data.Api.TelrevioApi.ApiResultListener<Data.Model.UserSupportError>(async result =>
            {

                // Shows the server's message detail.
                await DisplayAlert(AppResources.AppName, result.MessageDetail, AppResources.Accept);
                SetState(true);
            }));
        }

        /// <summary>
        /// True hides the mask and spinner and enables the button; false does the reverse.
        /// </summary>
        private void SetState(bool idle)
        {
            progressMask.IsVisible = !idle;
            progress.IsVisible = !idle;
            btnUser.IsEnabled = idle;
        }
    }
}
