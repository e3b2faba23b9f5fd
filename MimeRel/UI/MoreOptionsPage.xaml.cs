/*
 * Wires five tapped views, through XamEffects tap commands, to open other pages: four are pushed
 * onto this page's navigation stack and the help page is shown modally.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace MimeRel.UI
{
    /// <summary>
    /// The fifth tab: opens the trip pages that no other page reaches.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreOptionsPage : ContentPage
    {
        public MoreOptionsPage()
        {
            InitializeComponent();
            // Pages pushed from here show a back button with no text instead of this page's title.
            NavigationPage.SetBackButtonTitle(this, "");
            // Runs after InitializeComponent, which sets the Btn fields that the commands attach
            // to.
            ConfigureCommands();
        }

        void ConfigureCommands()
        {
            Commands.SetTap(BtnCatering, new Command(() =>
            {
                // Each tap creates a new page instance.
                Navigation.PushAsync(new CateringPage());
            }));
            Commands.SetTap(BtnManualLuggage, new Command(() =>
            {
                Navigation.PushAsync(new ManualLuggageCreationPage());
            }));
            Commands.SetTap(BtnPhones, new Command(() =>
            {
                Navigation.PushAsync(new PhonesPage());
            }));
            Commands.SetTap(BtnMessages, new Command(() =>
            {
                Navigation.PushAsync(new MessagesPage());
            }));
            Commands.SetTap(BtnHelp, new Command(() =>
            {
                Navigation.PushModalAsync(new HelpPage());
            }));
        }
    }
}
