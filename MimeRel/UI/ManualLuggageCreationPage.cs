/*
 * A Xamarin.Forms page for adding a luggage item by hand: the user enters a series, a ticket and a
 * luggage code, and picks hand or hold luggage. On submit, the three fields are checked for
 * content and the route sheet is fetched from the API. The item is uploaded only if its series and
 * ticket pair appears in that sheet. SetSaving locks the inputs and shows a progress indicator
 * while the calls run, and the callbacks unlock them again.
 */
using System;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using Xamarin.Forms;
using System.Linq;
using MimeRel.Utils;
using MimeRel.Localization;
using MimeRel.Resources;
using Xamarin.Forms.Xaml;
using SegmentedControl.FormsPlugin.Abstractions;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualLuggageCreationPage : ContentPage
    {
		/// <summary>
		/// Set on the first back press, so that press gets the default handling and any later press
		/// is swallowed by returning true.
		/// </summary>
		public bool oneTimeBack;

        protected override bool OnBackButtonPressed()
        {
            if (!oneTimeBack) {
                oneTimeBack = true;
				return base.OnBackButtonPressed();
			}

			return true;
		}

        public ManualLuggageCreationPage()
        {
            InitializeComponent();
			// SetSaving changes only the button's visibility, never IsEnabled, so the button stays
			// disabled for operators.
			BtnAdd.IsEnabled = !App.IsOperator();
        }

		void Handle_SequenceTextChanged(object sender, TextChangedEventArgs e)
		{
			// Focus moves to the ticket field only when the length is exactly three, so typing
			// past three characters does not jump again.
			if(FieldSecuencia.Text.Length == 3) {
				FieldBoleto.Focus();
			}
		}

        public void Handle_AddClicked(object sender, EventArgs e)
        {
			Utils.Utils.HideKeyboard();

			string boleto = FieldBoleto.Text;
			string serie = FieldSecuencia.Text;
			string id = FieldLuggage.Text;

            if (string.IsNullOrEmpty(serie)){
                DisplayAlert(AppResources.AppName, AppResources.MsgEspecificarSerie, AppResources.Accept);
                return;
            } 

            if (string.IsNullOrEmpty(boleto))
            {
                DisplayAlert(AppResources.AppName, AppResources.MsgEspecificarBoleto, AppResources.Accept);
                return;
            }

            if (string.IsNullOrEmpty(id))
            {
                DisplayAlert(AppResources.AppName, AppResources.EnterLuggageCode, AppResources.Accept);
                return;
            }

			// Only the series is uppercased, and this happens before matching and saving; the
			// ticket is compared exactly as typed.
			serie = serie.ToUpperInvariant();

            // Segment 0 maps to "mano" and any other index maps to "bodega".
            string tipo = (SegTipoEquipaje.SelectedSegment == 0) ? "mano" : "bodega";

            SaveLuggageTO luggage = new SaveLuggageTO{boleto = boleto, serie = serie, tipo_equipaje = tipo, equipaje = id};
            
            SetSaving(true);
            
			ApiHelper.Instance.GetHojaDeRuta(new TelrevioApi.ApiResultListener<ItemHojaRuta[]>((result) => {
				var hojaRuta = new System.Collections.Generic.List<ItemHojaRuta>();
				hojaRuta.AddRange(result);

				// An empty server result falls back to the route sheet stored in the local
				// database.
				if (hojaRuta.Count == 0) {
					hojaRuta.AddRange(App.Database.GetHojaRuta());
				}

            	if(hojaRuta.FirstOrDefault((item) => {return item.Serie == serie && item.Boleto == boleto;}) != null) {
					UploadLuggage(luggage);
				} else {
					DisplayAlert(AppResources.AppName, 
								 AppResources.BoletoNoEsDeViaje, 
								 AppResources.Accept);
					SetSaving(false);
				}
			}),
			 new ApiHelper.ErrorListener(() => {
				DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
				SetSaving(false);
			}));
        }

		void UploadLuggage(SaveLuggageTO luggage) 
		{
			ApiHelper.Instance.AddLuggage(luggage,
			 new TelrevioApi.ApiResultListener<bool>((success) => {
				 
				 SetSaving(false);
				 
				 if (success)
				 {
                    DisplayAlert(AppResources.AppName, 
												 AppResources.MsgLuggageAdded,
												 AppResources.Accept);
				 } else
				 {
                    DisplayAlert(AppResources.Atencion, 
												 AppResources.ErrorAddingLuggage, 
												 AppResources.Accept);
				 }


				// Only the luggage code is cleared, after success or failure, so the same series
				// and ticket can be reused for the next item.
				FieldLuggage.Text = "";
			 }),
			 new ApiHelper.ErrorListener(() => {
				DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
				SetSaving(false);
			 }));
		}

		void SetSaving(bool saving)
		{
			FieldBoleto.IsEnabled = !saving;
			FieldLuggage.IsEnabled = !saving;
			FieldSecuencia.IsEnabled = !saving;
			SegTipoEquipaje.IsEnabled = !saving;
			BtnAdd.IsVisible = !saving;
			SavingIndicator.IsVisible = saving;
		}
    }

}
