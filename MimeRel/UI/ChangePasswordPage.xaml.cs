/*
 * Lets a user set a new password. It checks that both entry fields are filled and match, then
 * sends a User with action code "3" through the shared ApiHelper Login call. While the request
 * runs, SetState hides the input behind a progress overlay. Each callback path, whether it gets a
 * result or fails, calls SetState(true) afterwards. On success, the cached App builds a navigation
 * page around NewLoginPage for the same DNI.
 */
using System;
using Xamarin.Forms;

namespace MimeRel.UI
{
    public partial class ChangePasswordPage : ContentPage
    {
        App app;

        /// <summary>
        /// When dni is omitted the label gets null, and that value is what is later sent as DNI.
        /// </summary>
        public ChangePasswordPage(string dni = null)
        {
            Title = Localization.AppResources.TxtChangePassword;

            InitializeComponent();

            lblDNI.Text = dni;

            // The cast succeeds only when the running Application is this App; it is kept for
            // GetNavigationPage in the success callback.
            app = (App)Application.Current;
        }

        /// <summary>
        /// idle true hides the mask and spinner and enables the button; false
        /// blocks input while the request runs.
        /// </summary>
        private void SetState(bool idle)
        {
            progressMask.IsVisible = !idle;
            progress.IsVisible = !idle;
            BtnConfirm.IsEnabled = idle;
        }

        async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            lblOK.IsVisible = false;

            // Both fields must be non-blank; the match test below is ordinal and case-sensitive,
            // so "abc" and "ABC" are rejected.
            if (string.IsNullOrWhiteSpace(txtPassword1.Text) || (string.IsNullOrWhiteSpace(txtPassword2.Text)))
            {
                await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.PasswordPassword, Localization.AppResources.Accept);
                return;
            }
            else if (!txtPassword1.Text.Equals(txtPassword2.Text))
            {
                await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.PasswordPasswordEqual, Localization.AppResources.Accept);
                return;
            }

            // Input is locked only after validation passes, so validation alerts leave the button
            // usable.
            SetState(false);

            var usuario = new Data.Model.User
            {
                CodAccion = "3",
                DNI = lblDNI.Text,
                Password = txtPassword1.Text
            };

            await Data.Api.ApiHelper.Instance.Login(usuario, async (result) =>
            {

                // A response counts only with a non-null result, Item and non-blank CodResp;
                // otherwise it is reported as a connection error.
                if (null != result && null != result.Item && !string.IsNullOrWhiteSpace(result.Item.CodResp))
                {
                    if (result.Item.CodResp.Equals("3"))
                    {
                        // Code "3" replaces the whole MainPage, discarding this page's navigation
                        // stack.
                        Application.Current.MainPage = app.GetNavigationPage(new NewLoginPage(lblDNI.Text));
                    }
                    else
                    {
                        // Any other code shows the server's Descripcion text.
                        await DisplayAlert(Localization.AppResources.AppName, result.Item.Descripcion, Localization.AppResources.Accept);
                    }
                    SetState(true);
                }
                else
                {
                    await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorConexionUsuario, Localization.AppResources.Accept);
                    SetState(true);
                }
            },
            async () =>
                {
                    // The second delegate handles a failed call with the same message as an
                    // unusable response.
                    await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorConexionUsuario, Localization.AppResources.Accept);
                    SetState(true);
                });
        }
    }
}
