/*
 * Shows the older news for one bus. The constructor stores the bus and shows its label. SetPage
 * shows a busy overlay, then asks the API for old news by the bus's plate. On success it fills the
 * list; on failure it shows an alert. Either way it ends idle. The reload button simply runs
 * SetPage again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Localization;
using MimeRel.UI.Controls;

namespace MimeRel.UI
{
    public partial class NewsOldPage : ContentPage
    {
        // App Instance
        private App app;
        /// <summary>
        /// Bus whose news is shown; may be null, in which case the label stays unset and SetPage
        /// fetches nothing.
        /// </summary>
        private BusTravel coche;

        public NewsOldPage(BusTravel coche)
        {
            Title = AppResources.LblNewsOld;
            // Inicializar los componentes de la ventana xaml
            InitializeComponent();
            this.app = (App)Application.Current;
            this.coche = coche;
            if (this.coche != null)
            {
                lblBus.Text = this.coche.InternoDominio;
            }
        }

        public async Task SetPage()
        {
            SetState(false);
            if (coche != null && string.IsNullOrEmpty(coche.Dominio) == false)
            {
                // Dashes are stripped from the plate before the request, so "AB-123-CD" is sent as
                // "AB123CD".
                await ApiHelper.Instance.GetOldNews(coche.Dominio.Replace("-", string.Empty),
                    new TelrevioApi.ApiResultListener<NewsBus>(async (r) =>
                    {
                        newsOldList.SetNews(r);
                        SetState(true);
                    }),
                    new ApiHelper.ErrorListener(async () =>
                    {
                        await DisplayAlert(AppResources.AppName, AppResources.NewsOldUpdateFail, AppResources.Accept);
                        SetState(true);
                    })
                );
            }
            // Restores the idle state even when no request was made, so the overlay never stays up
            // for a null bus or empty plate.
            SetState(true);
        }

        /// <summary>
        /// idle true hides the overlay and enables reload.
        /// </summary>
        private void SetState(bool idle)
        {
            progressMask.IsVisible = !idle;
            progress.IsVisible = !idle;
            btnReload.IsEnabled = (idle);
        }

        /// <summary>
        /// Async void is what the Clicked event signature allows here.
        /// </summary>
        private async void btnReload_Clicked(object sender, EventArgs e)
        {
            await SetPage();
        }
    }
}
