/*
 * Shows the current trip's roadmap as a list of seat rows under a header with the trip number, and
 * lets the user expand a row, open a passenger's luggage scanner, search luggage or open the CNRT
 * viewer. Active(true) reads the trip number and loads rows from App.Database; if that first load
 * finds none, it starts a refresh through serviceHelper and reloads the list when the callback
 * reports success. Tapping a row toggles its extra info and, when expanding, fetches its luggage
 * from ApiHelper, asking the list to resize after each change. The row template is built in code,
 * binding every view to properties of the row's ItemHojaRuta. Most user handlers stamp
 * App.Database.LastUse with the current time first.
 */
using System;
using Xamarin.Forms;
using MimeRel.Data.Model;
using MimeRel.Data;
using MimeRel.Utils;
using MimeRel.Data.Api;
using MimeRel.Localization;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RoadmapPage : ContentPage, IActivatePage
	{
		/// <summary>
		/// One helper for the life of the page, used only by Handle_Refreshing to refresh the trip.
		/// </summary>
		readonly cProgress serviceHelper = new cProgress();

		public RoadmapPage()
		{	
            InitializeComponent();
            // The template is set here, before any data; ItemsSource is only assigned later in
            // LoadData.
            ListRoadmap.ItemTemplate = CreateItemTemplate();
            ConfigureCNRTbutton();
            // An empty title leaves the back button on pages pushed from here without text.
            NavigationPage.SetBackButtonTitle(this, "");
            // Opening the page counts as use of the app, like the handlers below.
            App.Database.LastUse = DateTime.Now;
        }


		/// <summary>
		/// Only activation does work; false is ignored. Each activation shows the stored trip
		/// number and reloads rows, with firstLoad true so an empty list starts a refresh.
		/// </summary>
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
                    // Pushed on the normal stack, not modally, so the back button returns here;
                    // the returned task is not awaited.
                    Navigation.PushAsync(new CNRTViewerPage());
				};

			BtnCNRT.GestureRecognizers.Add(tapGesture);
        }


		/// <summary>
		/// Rebinds the whole list from the database. Only Active passes firstLoad true, so a
		/// successful refresh that calls LoadData() and still finds no rows shows an empty list
		/// instead of refreshing again in a loop.
		/// </summary>
		void LoadData(bool firstLoad = false)
		{
			var items = App.Database.GetHojaRuta();
			ListRoadmap.ItemsSource = items;

            if(firstLoad && items.Count == 0){
                // Null sender and args are passed; neither refresh handler reads them.
                Handle_RefreshClicked(null, null);
            }

		}

		void Handle_RefreshClicked(object sender, System.EventArgs e)
		{
            // Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            // The guard keeps a second refresh from starting while one is running. Setting
            // IsRefreshing first shows the spinner, and Handle_Refreshing clears it on every path.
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

            // Setting SelectedItem to null below raises ItemSelected again with no item; this
            // return drops that second event, so each tap toggles the row exactly once.
            if (ListRoadmap.SelectedItem == null)
            {
                return;
            }
            var item = (ItemHojaRuta)ListRoadmap.SelectedItem;
			item.ShowExtraInfo = !item.ShowExtraInfo;
            // Clearing the selection lets the same row be tapped again to collapse it.
            ListRoadmap.SelectedItem = null;

			// Luggage is fetched again on every expand and never on collapse.
			if(item.ShowExtraInfo){
				LoadEquipaje(item);
            }

            // Queued on the main thread so the list can remeasure the row after ShowExtraInfo
            // changes which bound layouts are visible.
            Device.BeginInvokeOnMainThread(ListRoadmap.RefreshSizes);
		}

		void Handle_ItemLuggageClicked(object sender, System.EventArgs e)
		{
            // Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            // The template binds CommandParameter to ".", so this is the row's own item.
            var item = (ItemHojaRuta)((ImageButton)sender).CommandParameter;

            var luggageScannerPage = new LuggageScannerPage(item.Serie, item.Boleto, true);
            // The scanner is wrapped in a navigation page from App and shown modally.
            Navigation.PushModalAsync(((App)Xamarin.Forms.Application.Current).GetNavigationPage(luggageScannerPage));
		}

		void Handle_Refreshing(object sender, System.EventArgs e)
		{
            // An empty trip number means no trip is loaded. Pull-to-refresh then shows a notice and must
            // stop the spinner itself, because RefreshTravel is never called.
            if (string.IsNullOrEmpty(App.Database.TravelNumber)) {
                DisplayAlert(AppResources.AppName, AppResources.TravelNotFound, AppResources.Accept);
                this.ListRoadmap.IsRefreshing = false;
                return;
            }
			// The spinner is stopped first, so it goes off on success and on failure alike.
			serviceHelper.RefreshTravel(delegate (bool success, bool foundData)
			{
				ListRoadmap.IsRefreshing = false;

				if (success == true)
				{
                    // The header is read again from App.Database after a successful refresh.
                    this.LblNroViaje.Text = App.Database.TravelNumber;
					// Called without firstLoad, so an empty result stays empty instead of starting
					// another refresh.
					LoadData();
                    return;
				}
				// Every unsuccessful refresh shows the same connection error.
				DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
            });
		}

        void Handle_Search(object sender, EventArgs e)
        {
            // Indicamos que estamos realizando una accion en el programa
            App.Database.LastUse = DateTime.Now;

            var searchLuggagePage = new SearchLuggagePage();
            var navigationPage = ((App)Xamarin.Forms.Application.Current).GetNavigationPage(searchLuggagePage);

            Navigation.PushModalAsync(navigationPage);
        }


        private void LoadEquipaje(ItemHojaRuta item)
        {
            // This flag drives the row's activity indicator through its binding.
            item.FetchingMoreData = true;

            ApiHelper.Instance.GetLuggageOfTicket(item.Serie, item.Boleto, delegate(Luggage[] luggage)
				{
                    // An empty array leaves the item's luggage as it was. Both the success and the
                    // error callbacks clear the flag and resize, so the indicator turns off
                    // whichever callback runs.
                    if(luggage.Length > 0){
						item.SetLuggage(luggage);
					}
					item.FetchingMoreData = false;
                   Device.BeginInvokeOnMainThread(ListRoadmap.RefreshSizes);
				}, delegate
				{
                    // Error path: no luggage is set, only the loading state is undone.
                    item.FetchingMoreData = false;
                    Device.BeginInvokeOnMainThread(ListRoadmap.RefreshSizes);
				});
        }

        #region item template

        /// <summary>
        /// The factory runs once for every cell the list creates, so each cell gets its own views
        /// and name scope.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() => LoadItemCell());
        }

        private object LoadItemCell()
        {
            // The cell's View is set to itemLayout once every row is built.
            var cell = new VBViewCell();

            var itemLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15, 4, 15, 4),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Each cell gets its own name scope, so the names ItemLayout and LblViewMore are
            // registered once per cell and do not clash across cells. StyleId carries the same
            // names.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            ((INameScope)nameScope).RegisterName("ItemLayout", itemLayout);
            itemLayout.StyleId = "ItemLayout";

            // Row shown while the seat has no passenger
            var emptySeatLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 20, 0, 20)
            };
            // This row binds to HasPassenger through InverseBoolConverter, while passengerLayout
            // binds to it directly, so the two show for opposite values.
            emptySeatLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPassenger", converter: new InverseBoolConverter()));
            emptySeatLayout.Children.Add(CreateCaptionLabel("LblButaca"));
            emptySeatLayout.Children.Add(CreateValueLabel("IdButaca"));
            emptySeatLayout.Children.Add(CreateCaptionLabel("LblButacaVacia"));
            itemLayout.Children.Add(emptySeatLayout);

            // Passenger details
            var passengerLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            passengerLayout.SetBinding(VisualElement.IsVisibleProperty, "HasPassenger");

            var seatLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            seatLayout.Children.Add(CreateCaptionLabel("LblButaca"));
            seatLayout.Children.Add(CreateValueLabel("IdButaca"));
            // A spacer 40 wide and zero high separates the seat from the ticket.
            seatLayout.Children.Add(new BoxView { WidthRequest = 40, HeightRequest = 0 });
            seatLayout.Children.Add(CreateCaptionLabel("LblBoleto"));
            seatLayout.Children.Add(CreateValueLabel("BoletoCompleto"));
            passengerLayout.Children.Add(seatLayout);

            var identityRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var identityLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };

            var documentLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            // The same string serves twice: as a translation key for the caption and as a binding
            // path for the value.
            documentLayout.Children.Add(CreateCaptionLabel("Documento"));
            documentLayout.Children.Add(CreateValueLabel("Documento"));
            identityLayout.Children.Add(documentLayout);

            var nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            nameLayout.Children.Add(CreateCaptionLabel("LblNombre"));
            nameLayout.Children.Add(CreateValueLabel("NombreCompleto"));
            identityLayout.Children.Add(nameLayout);
            identityRow.Children.Add(identityLayout);

            var validationLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            // The luggage button and validation image appear only when ShowTipoValidacion is true.
            validationLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowTipoValidacion");

            var luggageButton = new ImageButton
            {
                Source = new MimeRel.Resources.ImageResourceExtension { Source = "icon_luggage.png" }.ProvideValue(null),
                WidthRequest = 45,
                HeightRequest = 45
            };
            // Binding "." passes the whole row item, which Handle_ItemLuggageClicked reads back.
            luggageButton.SetBinding(ImageButton.CommandParameterProperty, ".");
            luggageButton.Clicked += Handle_ItemLuggageClicked;
            luggageButton.HorizontalOptions = LayoutOptions.Fill;
            luggageButton.VerticalOptions = LayoutOptions.Center;
            luggageButton.Aspect = Aspect.AspectFit;
            luggageButton.BackgroundColor = Color.Transparent;
            luggageButton.Padding = new Thickness(8);
            validationLayout.Children.Add(luggageButton);

            var validationImage = new Image();
            // TipoValidacionImage passes through ImageSourceConverter before it reaches the image.
            validationImage.SetBinding(Image.SourceProperty, new Binding("TipoValidacionImage", converter: new MimeRel.Resources.ImageSourceConverter()));
            validationImage.HorizontalOptions = LayoutOptions.Fill;
            validationImage.VerticalOptions = LayoutOptions.Center;
            validationImage.WidthRequest = 30;
            validationImage.HeightRequest = 30;
            validationLayout.Children.Add(validationImage);
            identityRow.Children.Add(validationLayout);
            passengerLayout.Children.Add(identityRow);

            var extraInfoLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            // Shown only when ShowExtraInfo is true, which Handle_ItemSelected toggles on each
            // tap.
            extraInfoLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowExtraInfo");
            extraInfoLayout.Spacing = 0;

            var phoneLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The phone row has its own visibility, bound to HideTipoValidacion, inside the extra
            // info.
            phoneLayout.SetBinding(VisualElement.IsVisibleProperty, "HideTipoValidacion");
            phoneLayout.Children.Add(CreateCaptionLabel("LblTelefono"));
            phoneLayout.Children.Add(CreateValueLabel("Telefono"));
            extraInfoLayout.Children.Add(phoneLayout);

            extraInfoLayout.Children.Add(CreateInfoRow("LblEmail", "Email"));
            extraInfoLayout.Children.Add(CreateInfoRow("LblTramoOrigen", "Origen"));
            extraInfoLayout.Children.Add(CreateInfoRow("LblTramoDestino", "Destino"));
            extraInfoLayout.Children.Add(CreateInfoRow("Hora", "Hora"));
            extraInfoLayout.Children.Add(CreateInfoRow("Catering", "Catering"));

            var luggageLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            // The luggage block shows only when ShowInfoEquipaje is true; its labels pass false,
            // so they keep the default vertical options in this vertical stack.
            luggageLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowInfoEquipaje");
            luggageLayout.Spacing = 0;
            luggageLayout.Children.Add(CreateCaptionLabel("Equipaje", false));
            luggageLayout.Children.Add(CreateValueLabel("InfoEquipaje", false));
            extraInfoLayout.Children.Add(luggageLayout);

            extraInfoLayout.Children.Add(CreateCaptionLabel("LblObservaciones", false));
            extraInfoLayout.Children.Add(CreateValueLabel("Observaciones", false));
            passengerLayout.Children.Add(extraInfoLayout);

            var loadingIndicator = new ActivityIndicator();
            // Visibility and spinning share FetchingMoreData, so the indicator takes space only
            // while luggage is loading.
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "FetchingMoreData");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "FetchingMoreData");
            loadingIndicator.HorizontalOptions = LayoutOptions.Center;
            loadingIndicator.WidthRequest = 20;
            loadingIndicator.HeightRequest = 20;
            loadingIndicator.Margin = new Thickness(5);
            passengerLayout.Children.Add(loadingIndicator);

            var lblViewMore = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("ViewMore"),
                Margin = new Thickness(6),
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            ((INameScope)nameScope).RegisterName("LblViewMore", lblViewMore);
            lblViewMore.StyleId = "LblViewMore";
            // The label text is fixed; only its visibility comes from ShowViewMoreLbl.
            lblViewMore.SetBinding(VisualElement.IsVisibleProperty, "ShowViewMoreLbl");
            passengerLayout.Children.Add(lblViewMore);

            itemLayout.Children.Add(passengerLayout);

            cell.View = itemLayout;
            return cell;
        }

        /// <summary>
        /// Builds a caption and a value side by side: for ("LblEmail", "Email") the caption is the
        /// translation of LblEmail and the value is bound to the item's Email property.
        /// </summary>
        private static StackLayout CreateInfoRow(string captionKey, string valuePath)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(CreateCaptionLabel(captionKey));
            row.Children.Add(CreateValueLabel(valuePath));
            return row;
        }

        /// <summary>
        /// Caption text is translated once, when the cell is built, not bound. With centered false,
        /// VerticalOptions keeps its default.
        /// </summary>
        private static Label CreateCaptionLabel(string key, bool centered = true)
        {
            var label = new Label
            {
                Text = Translate(key),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 15
            };
            if (centered)
            {
                label.VerticalOptions = LayoutOptions.Center;
            }
            return label;
        }

        /// <summary>
        /// The text comes from a binding on the cell's item at path; centered works as in
        /// CreateCaptionLabel.
        /// </summary>
        private static Label CreateValueLabel(string path, bool centered = true)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            label.HorizontalOptions = LayoutOptions.Fill;
            label.FontSize = 15;
            if (centered)
            {
                label.VerticalOptions = LayoutOptions.Center;
            }
            return label;
        }

        /// <summary>
        /// Uses TranslateExtension with no service provider and casts its result to string.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        #endregion
	}
}
