/*
 * Shows the catering list for the current trip from the local database and refreshes it through a
 * service call. The constructor loads the stored rows, and if there are none it starts a refresh.
 * A refresh sets the list's refreshing flag, calls RefreshTravel, then reloads from the database
 * on success or shows a connection error. Tapping a row toggles its extra info and resizes the
 * cells.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Localization;
using Plugin.Badge.Abstractions;
using MimeRel.Data.Model;
using MimeRel.Data;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CateringPage : ContentPage
    {
        public bool oneTimeBack = false;

        protected override bool OnBackButtonPressed()
        {
            // The first back press runs the default navigation; later presses return true, which
            // swallows them.
            if (!oneTimeBack)
            {
                oneTimeBack = true;
                return base.OnBackButtonPressed();
            }
            else
                return true;
        }

        cProgress serviceHelper = new cProgress();

        public CateringPage()
        {
            InitializeComponent();
            LblNroViaje.Text = App.Database.TravelNumber;

            LoadData(true);
        }

        void LoadData(bool firstLoad = false)
        {
            List<CateringInfo> catering = App.Database.GetCatering();
            ListCatering.ItemsSource = catering;

            if (firstLoad)
            {
                if (catering.Count == 0)
                    Handle_RefreshClicked(null, null);
            }
        }

        void Handle_RefreshClicked(object sender, EventArgs e)
        {
            // The guard keeps a second refresh from starting while one is still running.
            if (!ListCatering.IsRefreshing)
            {
                ListCatering.IsRefreshing = true;
                Handle_Refreshing(sender, e);
            }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ListCatering.SelectedItem == null)
            {
                return;
            }

            CateringInfo item = (CateringInfo)ListCatering.SelectedItem;
            item.ShowExtraInfo = !item.ShowExtraInfo;

            // Clearing the selection lets the same row be tapped again to toggle it back, and the
            // change event this raises is stopped by the null check above.
            ListCatering.SelectedItem = null;

            // The row heights are recomputed because the toggled extra info changes the row's
            // size.
            Device.BeginInvokeOnMainThread(ListCatering.RefreshSizes);
        }

        void Handle_Refreshing(object sender, EventArgs e)
        {
            serviceHelper.RefreshTravel((success, foundData) =>
            {
                // The refresh flag is cleared on both outcomes. The reload uses firstLoad false,
                // so an empty result does not start another refresh.
                ListCatering.IsRefreshing = false;

                if (success)
                    LoadData();
                else
                    DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
            });
        }
    }
}
