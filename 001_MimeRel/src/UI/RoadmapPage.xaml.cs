using System;
using Xamarin.Forms;
using MimeRel.Data.Model;
using MimeRel.Data;
using MimeRel.Utils;
using MimeRel.Data.Api;
using Xamarin.Essentials;
using MimeRel.Localization;

namespace MimeRel.UI
{
	public partial class RoadmapPage : ContentPage, IActivatePage
	{
		/// <summary>
		/// Shared by every refresh on this page; the IsRefreshing check before each call keeps at
		/// most one refresh in flight from this page.
		/// </summary>
		readonly cProgress serviceHelper = new cProgress();

		public RoadmapPage()
		{	
            InitializeComponent();
            ConfigureCNRTbutton();
            NavigationPage.SetBackButtonTitle(this, "");
            App.Database.LastUse = DateTime.Now;
        }


		public void Active(bool active)
        {
            if (active)
            {
                LblNroViaje.Text = App.Database.TravelNumber;
                this.LoadData(true);
            }
        }

        void ConfigureCNRTbutton()
		{
            var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += (s, e) =>
				{
                    Navigation.PushAsync(new CNRTViewerPage());
				};

			BtnCNRT.GestureRecognizers.Add(tapGesture);
        }


		/// <summary>
		/// firstLoad is true only when the page becomes active, so an empty local list starts a
		/// server refresh once on entry, while a refresh that returns an empty list does not loop
		/// into another one.
		/// </summary>
		void LoadData(bool firstLoad = false)
		{
			var items = App.Database.GetHojaRuta();
			ListRoadmap.ItemsSource = items;

            if(firstLoad && items.Count == 0){
                Handle_RefreshClicked(null, null);
            }

		}

		void Handle_RefreshClicked(object sender, System.EventArgs e)
		{
            // Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            // Pull-to-refresh has already set IsRefreshing before Handle_Refreshing runs, so this
            // guard lets only the button path start it and blocks a second call while one is
            // running.
            if (!ListRoadmap.IsRefreshing)
            {
                ListRoadmap.IsRefreshing = true;
                Handle_Refreshing(sender, e);
			}
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            if (ListRoadmap.SelectedItem == null)
            {
                return;
            }
            var item = (ItemHojaRuta)ListRoadmap.SelectedItem;
			// Tapping toggles the passenger's details; luggage is fetched only when opening, and
			// again on each reopen.
			item.ShowExtraInfo = !item.ShowExtraInfo;
            // Clearing the selection lets the same row be tapped again to toggle it back.
            ListRoadmap.SelectedItem = null;

			if(item.ShowExtraInfo){
				LoadEquipaje(item);
            }

            Device.BeginInvokeOnMainThread(ListRoadmap.RefreshSizes);
		}

		void Handle_ItemLuggageClicked(object sender, System.EventArgs e)
		{
            // Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            var item = (ItemHojaRuta)((ImageButton)sender).CommandParameter;

            var luggageScannerPage = new LuggageScannerPage(item.Serie, item.Boleto, true);
            Navigation.PushModalAsync(((App)Xamarin.Forms.Application.Current).GetNavigationPage(luggageScannerPage));
		}

		void Handle_Refreshing(object sender, System.EventArgs e)
		{
			serviceHelper.RefreshTravel(delegate (bool success, bool foundData)
			{
				// Cleared on both success and failure so the spinner stops and later refreshes are
				// allowed.
				ListRoadmap.IsRefreshing = false;

				if (success == true)
				{
					LoadData();
                    return;
				}
				DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
            });
		}

        void Handle_Search(object sender, EventArgs e)
        {
            // Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            var luggageScannerPage = new SearchLuggagePage();
            var navScanner = ((App)Xamarin.Forms.Application.Current).GetNavigationPage(luggageScannerPage);

            Navigation.PushModalAsync(navScanner);
        }


        private void LoadEquipaje(ItemHojaRuta item)
        {
            item.FetchingMoreData = true;

            ApiHelper.Instance.GetLuggageOfTicket(item.Serie, item.Boleto, delegate(Luggage[] luggage)
				{
                    // An empty result leaves any luggage already set on the item as it is.
                    if(luggage.Length > 0){
						item.SetLuggage(luggage);
					}
					item.FetchingMoreData = false;
                   Device.BeginInvokeOnMainThread(ListRoadmap.RefreshSizes);
				}, delegate
				{
                    item.FetchingMoreData = false;
                    Device.BeginInvokeOnMainThread(ListRoadmap.RefreshSizes);
				});
        }
	}
}
