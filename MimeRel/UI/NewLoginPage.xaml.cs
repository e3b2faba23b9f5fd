/*
 * Signs a user in through a remote API and opens a page chosen by the response code. The
 * constructor fills the identifier from its argument. If that is blank, it restores saved
 * credentials when the stored user has Remember set. The login handler checks the input, locks the
 * UI with SetState and sends a User through ApiHelper. Both the result and error callbacks then
 * alert or navigate and unlock the UI.
 */
using System;
using Xamarin.Forms;
using MimeRel.Localization;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using static MimeRel.Data.Api.TelrevioApi;

namespace MimeRel.UI
{
    public partial class NewLoginPage : ContentPage
    {
        App app;

        public NewLoginPage(string dni = null)
        {
            InitializeComponent();

            app = (App)Application.Current;

            txtDNI.Text = dni;

            // A non-blank dni argument skips loading the saved credentials, so the caller's
            // identifier is kept.
            if (String.IsNullOrWhiteSpace(dni))
            {
                var user = App.Database.GetUser();
                if (user != null && user.Remember)
                {
                    txtDNI.Text = user.DNI;
                    txtPassword.Text = user.Password;
                    checkBox.IsChecked = user.Remember;
                }
            }
        }

        async void btnLogin_Clicked(object sender, EventArgs e)
        {
            // Validation
            if (String.IsNullOrWhiteSpace(txtDNI.Text) || String.IsNullOrWhiteSpace(txtPassword.Text))
            {
                await DisplayAlert(AppResources.AppName, AppResources.UserPassword, AppResources.Accept);
                return;
            }

            // Action
            SetState(false);
            // The user is built before the call so that this same instance, with its Remember
            // flag, is what gets saved on codes 0, 4 and 5.
            var user = new User
            {
                CodAccion = "1",
                DNI = txtDNI.Text,
                Password = txtPassword.Text,
                Remember = checkBox.IsChecked,
            };
            await ApiHelper.Instance.Login(user,
                new ApiResultListener<TimeItem<User>>(async (result) =>
                {
                    // A null result, a null item or a blank CodResp all go to the else branch and
                    // show the connection error.
                    if (result != null && result.Item != null && !String.IsNullOrWhiteSpace(result.Item.CodResp))
                    {
                        switch (result.Item.CodResp)
                        {
                            case "0":
                                // Success
                                // Save user
                                App.Database.SaveUser(user);

                                App.TimeUserLogged = result;
                                // Clearing the support session means only the normal session slot
                                // is set after this login.
                                App.TimeUserSupportLogged = null;
                                var page = new WelcomPage();
                                // SetPage runs only after the push task completes, and it is sent
                                // back to the main thread because the continuation may run on
                                // another thread.
                                await Navigation.PushAsync(page).ContinueWith((t) => Device.BeginInvokeOnMainThread(() => page.SetPage()));
                                break;

                            case "1":
                                // Need to change the password
                                await Navigation.PushAsync(new ChangePasswordPage(txtDNI.Text));
                                break;

                            case "4":
                            case "5":
                                App.Database.SaveUser(user);

                                // The DNI typed on this page is copied into the response item
                                // before it is stored as the support session.
                                result.Item.DNI = user.DNI;
                                user.Nombre = result.Item.Nombre;
                                App.TimeUserSupportLogged = result;
                                var supportPage = new SupportUserPage();
                                await Navigation.PushAsync(supportPage);
                                break;

                            default:
                                await DisplayAlert(AppResources.AppName, result.Item.Descripcion, AppResources.Accept);
                                break;
                        }

                        // This runs for every code, even after navigation, so returning to this
                        // page finds the button enabled.
                        SetState(true);
                    }
                    else
                    {
                        await DisplayAlert(AppResources.AppName, AppResources.ErrorConexionUsuario, AppResources.Accept);
                        SetState(true);
                    }
                }),
                new ApiHelper.ErrorListener(async () =>
                {
                    await DisplayAlert(AppResources.AppName, AppResources.ErrorConexionUsuario, AppResources.Accept);
                    SetState(true);
                }));
        }

        async void lblForgotPassword_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ForgotPasswordPage(txtDNI.Text));
        }

        /// <summary>
        /// Passing false shows the mask and spinner and disables the button, which blocks a second
        /// login while one is pending.
        /// </summary>
        void SetState(bool idle)
        {
            progressMask.IsVisible = !idle;
            progress.IsVisible = !idle;
            btnLogin.IsEnabled = idle;
        }
    }
}
