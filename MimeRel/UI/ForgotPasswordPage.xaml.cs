/*
 * Lets a user request a password reset by ID number. The button handler checks the ID field, locks
 * the page through SetState and sends a Login request built from that ID through ApiHelper. The
 * success and error callbacks each report the outcome and then unlock the page, so the button
 * stays disabled until one of them runs.
 */
using System;
using MimeRel.Data.Api;
using static MimeRel.Data.Api.TelrevioApi;
using MimeRel.Data.Model;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage(string dni = null)
        {
            Title = Localization.AppResources.CambioPassword;
            InitializeComponent();
            // The sent-mail notice stays hidden until a response reports success.
            lblSendMail.IsVisible = false;
            // The optional dni pre-fills the ID field; null leaves it empty.
            txtDNI.Text = dni;
        }

        /// <summary>
        /// idle true hides the mask and spinner and enables the button; false shows the
        /// overlay and disables the button so a second request can't start while one runs.
        /// </summary>
        void SetState(bool idle)
        {
            progressMask.IsVisible = !idle;
            progress.IsVisible = !idle;
            BtnReset.IsEnabled = idle;
        }

        async void BtnReset_Clicked(object sender, EventArgs e)
        {
            // Clears any earlier success notice so it does not linger across retries.
            lblSendMail.IsVisible = false;
            // An empty or whitespace ID stops here, before any request is sent, and the button
            // stays enabled.
            if(string.IsNullOrWhiteSpace(txtDNI.Text))
            {
                await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.UserPassword, Localization.AppResources.Accept);
                return;
            }
            SetState(false);
            User user = new User();
            // The request goes through Login with CodAccion "2" and a fixed Password, not one the
            // user typed.
            user.CodAccion = "2";
            user.DNI = txtDNI.Text;
            user.Password = "123";
            await ApiHelper.Instance.Login(user, new ApiResultListener<TimeItem<User>>(async (result) => 
            {
                // A missing result, Item or CodResp skips this block and falls through to the
                // generic connection error below.
                if (result != null && result.Item != null && !string.IsNullOrWhiteSpace(result.Item.CodResp))
                {
                    // CodResp "2" shows the sent-mail label; any other code shows the server's
                    // Descripcion instead.
                    if (result.Item.CodResp.Equals("2"))
                    {
                        lblSendMail.IsVisible = true;
                    }
                    else
                    {
                        await DisplayAlert(Localization.AppResources.AppName, result.Item.Descripcion, Localization.AppResources.Accept);
                    }
                    SetState(true);
                    return;
                }
                await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorConexionUsuario, Localization.AppResources.Accept);
                SetState(true);
            }), new ApiHelper.ErrorListener(async () => {
                await DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.ErrorConexionUsuario, Localization.AppResources.Accept);
                SetState(true);
            })); 
        }
    }
}
