/*
 * Loads CNRT info when built and shows one of three states: a progress indicator while waiting,
 * the details bound to the page, or an error label. The success callback decides between details
 * and error, and the failure callback shows a connection error. A scanner button asks the App to
 * open the scanner.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Utils;
using MimeRel.Localization;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CNRTViewerPage : ContentPage
    {
		public bool oneTimeBack;

		/// <summary>
		/// Only the first back press is passed on; every later one returns true, which consumes it
		/// and keeps the page.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (oneTimeBack)
				return true;
			else
			{
				oneTimeBack = true;
				return base.OnBackButtonPressed();
			}
		}

        public CNRTViewerPage()
        {
            InitializeComponent();
            LoadInfo();
        }

        private void LoadInfo()
        {
            ProgressIndicator.IsVisible = true;
            LblError.IsVisible = false;
            LayInfo.IsVisible = false;
            ApiHelper.Instance.GetCNRTInfo((info) =>
            {
                ProgressIndicator.IsVisible = false;
                // A null IdViajeCNRT means the lookup failed, and the same object carries the
                // error text.
                if (info.IdViajeCNRT!=null)
                {
                    BindingContext = info;
                    LayInfo.IsVisible = true;
                }      
                else
                {
                    LblError.IsVisible = true;
                    LblError.Text = info.ErrorMessage;
                }
            }, () => {
                LblError.IsVisible = true;
                ProgressIndicator.IsVisible = false;
                LblError.Text = AppResources.ErrorConexion;
            });
        }

        void Handle_OpenScanner(object sender, System.EventArgs e)
        {
            ((App)Application.Current).SendInternalMessage("openScanner");
        }
    }
}
