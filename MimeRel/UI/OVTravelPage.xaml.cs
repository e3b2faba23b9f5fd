/*
 * Shows the current travel read from App.Database and binds the page to it. If there is no travel,
 * the constructor logs out at once. Tapping the client area or a driver row dials that phone, and
 * the other buttons open the help, phones and messages pages. A logout button asks for
 * confirmation, then clears the session and makes the login page the root.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using Xamarin;
using Xamarin.Forms;

using MimeRel.Localization;
using XamEffects;

namespace MimeRel.UI
{
    public partial class OVTravelPage : ContentPage
    {
        ObservableCollection<ToolbarItem> leftToolbarItems;
        public ObservableCollection<ToolbarItem> LeftToolbarItems
        {
            get
            {
                return leftToolbarItems;
            }
            set
            {
                // Re-assigning the same collection raises no change notification.
                if (object.Equals(LeftToolbarItems, value))
                    return;

                leftToolbarItems = value;
                OnPropertyChanged("LeftToolbarItems");
            }
        }

        Data.Model.OVTravel travel;
        App app;

        public OVTravelPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            Title = AppResources.AppName;

            // Must run before ConfigureCommands and NroViaje are used, because the named elements
            // are created here.
            InitializeComponent();

            app = (App)Application.Current;
            // Created before ConfigureLogoutButton, which adds to it on iOS.
            LeftToolbarItems = new ObservableCollection<ToolbarItem>();

            ConfigureCommands();
            ConfigureLogoutButton();

			NroViaje.Text = App.Database.TravelNumber;
            LoadData();
        }

        void LoadData()
        {
            travel = App.Database.GetOVTravel();
            // A missing travel sends the user back to the login page instead of showing an empty
            // page.
            if (travel != null)
            {
                BindingContext = travel;
                // Runs only after the travel is bound.
                ConfigureDriversPhones();
            }
            else
                PerformLogout();
        }


        void ConfigureCommands()
        {
            Commands.SetTap(LayClient, new Command(() =>
            {
                // The travel is checked because LoadData may have found none.
                if (travel != null)
                    CallPhone(travel.Telefono);
            }));
            Commands.SetTap(BtnHelp, new Command(() =>
            {
                Navigation.PushModalAsync(new HelpPage());
            }));
            Commands.SetTap(BtnPhones, new Command(() =>
            {
                Navigation.PushAsync(new PhonesPage());
            }));
            Commands.SetTap(BtnMessages, new Command(() =>
            {
                Navigation.PushAsync(new MessagesPage());
            }));
        }
        void ConfigureDriversPhones()
        {
            foreach (var renglon in LayDrivers.Children)
            {
                var driver = renglon.BindingContext as Data.Model.OVTravel.Driver;
                // Rows with a null or empty phone get no tap command.
                if (!string.IsNullOrEmpty(driver.Telefono))
                {
                    Commands.SetTap(renglon, new Command(() =>
                    {
                        // Each closure captures its own row's driver, so each row dials its own
                        // number.
                        CallPhone(driver.Telefono);
                    }));
                }
            }
        }

        void Handle_VerRecorridoPressed(object sender, EventArgs e)
        {
            Navigation.PushAsync(new OVTravelStepsPage());
        }

        void CallPhone(string phone)
        {
            // For example, "12345" becomes the URI "tel:12345".
            Device.OpenUri(new Uri("tel:" + phone));
        }


        void ConfigureLogoutButton()
        {
            var btn = new ToolbarItem();
            btn.Icon = "icon_exit";
            btn.Command = new Command(ConfirmLogout, () => true);
            // On iOS the button goes in LeftToolbarItems; on other platforms it goes in the page's
            // ToolbarItems.
            if (Device.RuntimePlatform == Device.iOS)
                LeftToolbarItems.Add(btn);
            else
                ToolbarItems.Add(btn);
        }

        async void ConfirmLogout()
        {
            // Only the "Si" answer returns true and logs out.
            if (await DisplayAlert(AppResources.AppName, AppResources.ConfirmLogout, AppResources.Si, AppResources.No))
            {
                PerformLogout();
            }
        }

        void PerformLogout()
        {
            app.Logout();
            // Replacing MainPage discards the current navigation stack.
            Application.Current.MainPage = new LoginPage(null);
        }
    }
}
