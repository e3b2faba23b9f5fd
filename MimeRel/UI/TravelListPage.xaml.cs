/*
 * Shows the current travel's steps in a list, which is filled only when the page is activated and
 * after a successful refresh. Selecting a step opens its detail page. The location button passes
 * the step's coordinates to the platform navigation service, and offers to install a navigation
 * app when that call reports failure. The refresh button and pull-to-refresh both end in
 * Handle_Refreshing, which asks cProgress to update the travel.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Utils;
using MimeRel.Data;
using MimeRel.Data.Model;
using MimeRel.Localization;
using MimeRel.Resources;
using System.Threading.Tasks;

namespace MimeRel.UI
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TravelListPage : ContentPage, IActivatePage
	{	
		/// <summary>
		/// Used only by Handle_Refreshing to fetch updated travel data.
		/// </summary>
		cProgress serviceHelper = new cProgress();

		public TravelListPage ()
		{
			InitializeComponent ();

			NroViaje.Text = App.Database.TravelNumber;
			App.Database.LastUse = DateTime.Now;
		}

		public void Active(bool active){
			if (active)		
			{	
				LoadTravel ();
			}
		}

		void LoadTravel(){
			ListViewTravel.ItemsSource = App.Database.GetTravelSteps();
		}

		private void Handle_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing SelectedItem later raises this event again with null, and this guard
			// ignores it.
			if (ListViewTravel.SelectedItem == null)
				return;

			// Turning selection off keeps further taps from pushing more detail pages until it is
			// turned back on two seconds later.
			ListViewTravel.SelectionMode = ListViewSelectionMode.None;
				
			var item = (TravelStep)ListViewTravel.SelectedItem;

			Navigation.PushAsync (new TravelStepDetailPage (item));

			// The continuation runs off the UI thread, so the list is changed through
			// BeginInvokeOnMainThread.
			Task.Delay ( 2000).ContinueWith(_ =>
			{
				Device.BeginInvokeOnMainThread(()=>
				{	
					ListViewTravel.SelectedItem = null;
					ListViewTravel.SelectionMode = ListViewSelectionMode.Single;
				});
			});
		}

		void Handle_LocationClicked (object sender, EventArgs e){
			var item =(TravelStep) ((ImageButton)sender).CommandParameter;

			// A coordinate within 0.0001 of zero counts as missing; for example, latitude 0.00005
			// returns without navigating.
			if (Math.Abs(item.Latitude) <= 0.0001 || Math.Abs(item.Longitude) <= 0.0001)
				return; //No debería llegar acá

			if (!DependencyService.Get<IExternalActions> ().OpenNavigation(item.Latitude, item.Longitude)) 
			{
				//No se puede abrir la aplicacion de geolocalizacion
				InstallNavigation();
			}
		}

		private async void InstallNavigation (){

			if (await DisplayAlert (AppResources.AppName, AppResources.NavigationAppNotInstalled, AppResources.Si, AppResources.No))
				DependencyService.Get<IExternalActions> ().OpenNavigationInstaller ();

		}

		void Handle_RefreshClicked (object sender, EventArgs e){
			// This guard stops a second refresh from starting while one is running.
			if (!ListViewTravel.IsRefreshing)
			{
				ListViewTravel.IsRefreshing = true;
				Handle_Refreshing(sender, e);
			}
		}

		void Handle_Refreshing (object sender, EventArgs e)
		{
			//Actualiza el viaje
			serviceHelper.RefreshTravel ((bool success, bool foundData) => {
				// The indicator is cleared on both success and failure.
				ListViewTravel.IsRefreshing = false;

				if (success)
				{
					LoadTravel(); //Refresca el listview

					((App)Application.Current).ScheduleAutoLogout();	
				}
				else{
					DisplayAlert(AppResources.AppName, AppResources.ErrorConexionViaje , AppResources.Accept);
				}
			});
		}
	}
}
