/*
 * Lets the user type a ticket's series and number, looks up its seat in the stored route sheet,
 * and passes a QrCode built from them to QrCodeValidatorPage as if it had been scanned. The
 * validator is pushed on this page's navigation stack and reports back through OnValidated, which
 * pops the modal on success or returns here on failure. Hardware back is ignored, so leaving goes
 * through Handle_Close or a successful validation.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MimeRel.Data.Model;

namespace MimeRel.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ManualValidationPage : ContentPage
	{
        /// <summary>
        /// Do not allow the user to press the back button
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        public ManualValidationPage()
		{
			InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            if (App.IsOperator())
            {
                // Operators can open the page but cannot start a validation.
                BtnValidar.IsEnabled = false;
            }
        }

        /// <summary>
        /// Try to validate the ticket
        /// </summary>
        void Handle_ValidarClicked(object sender, EventArgs e)
        {
            Utils.Utils.HideKeyboard();

            string boleto = FieldBoleto.Text;
            string serie = FieldSecuencia.Text;
            string butaca = "";
            try
            {
                // Matching ignores case and dashes in the series. If no row matches, or a field is
                // null, the dereference throws and the catch leaves the seat empty.
                butaca = App.Database.GetHojaRuta()
                    .FirstOrDefault(item => item.Boleto.ToUpper() == boleto.ToUpper() && item.Serie.ToUpper() == serie.Replace("-", "").ToUpper())
                    .IdButacaNum.ToString();
            }
            catch
            {
                butaca = "";
            }

            if (string.IsNullOrEmpty(serie))
            {
                DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.MsgEspecificarSerie, Localization.AppResources.Accept);
                return;
            }

            if(string.IsNullOrEmpty(boleto))
            {
                DisplayAlert(Localization.AppResources.AppName, Localization.AppResources.MsgEspecificarBoleto, Localization.AppResources.Accept);
                return;
            }

            // Writes the normalized series back to the field, for example "ab-1" becomes "AB1".
            FieldSecuencia.Text = serie.Replace("-","").ToUpper();
            serie = FieldSecuencia.Text;

            QrCode qr = new QrCode();
            // For example series "AB1" and ticket "123" give "AB1-123".
            qr.NroBoleto = serie + "-" + boleto;
            qr.Butaca = butaca;
            qr.FechaHoraEscaneo = DateTime.Now;

            QrCodeValidatorPage validator = new QrCodeValidatorPage(qr);
            // Set before pushing, so the validator can call back with its result.
            validator.completionHandler = OnValidated;

            Navigation.PushAsync(validator);
        }

        /// <summary>
        /// Jump to the ticket field when the numer is complete
        /// </summary>
        void Handle_SequenceTextChanged(object sender, TextChangedEventArgs e)
        {
            // Three characters is taken as a complete series.
            if(FieldSecuencia.Text.Length == 3)
            {
                FieldBoleto.Focus();
            }
        }

        /// <summary>
        /// Close this page on success, otherwise return to it
        /// </summary>
		private void OnValidated(bool success)
		{
            if(success)
            {
                // On success the modal is dismissed, so the validator is not popped separately.
                Navigation.PopModalAsync();
            }
            else
            {
                Navigation.PopAsync();
            }
		}

        /// <summary>
        /// Go back to the scanning page
        /// </summary>
        void Handle_Close(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
