/*
 * Shows the stored trip's outbound and return stops as two headed groups in one list. Tapping a
 * stop passes its coordinates to an external navigation app through the dependency service. If no
 * such app opens, the page asks whether to open an installer.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Localization;
using MimeRel.Utils;
using MimeRel.Data.Model;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OVTravelStepsPage : ContentPage
    {
        public OVTravelStepsPage()
        {
            InitializeComponent();

            Title = AppResources.VerRecorrido;

            var idas = new OVTravelStepList();
            idas.AddRange(App.Database.GetOVTravelSteps(OVTravelStep.Type.Ida));
            idas.Heading = AppResources.Ida;

            var vueltas = new OVTravelStepList();
            vueltas.AddRange(App.Database.GetOVTravelSteps(OVTravelStep.Type.Vuelta));
            vueltas.Heading = AppResources.Vuelta;

            // The list binds to groups, and each OVTravelStepList carries its own Heading:
            // outbound first, return second.
            ListSteps.ItemsSource = new List<OVTravelStepList> { idas, vueltas };
        }

        void Handle_Refreshing(object sender, EventArgs e)
        {
            // The stops shown are the stored trip's, so there is nothing to fetch: the pull just ends.
            ListSteps.EndRefresh();
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ListSteps.SelectedItem == null)
                return;

            OVTravelStep step = (OVTravelStep)ListSteps.SelectedItem;
            ShowMap(step);
            // Clearing the selection raises ItemSelected again with null, which the check above
            // returns from. It also lets the same stop be tapped twice.
            ListSteps.SelectedItem = null;
        }

        void ShowMap(OVTravelStep travelStep)
        {
            // A coordinate within 0.0001 of zero on either axis counts as unset, so latitude
            // 0.00005 opens nothing.
            if (Math.Abs(travelStep.Latitude) > 0.0001 && Math.Abs(travelStep.Longitude) > 0.0001)
            {
                bool openedNavigation = DependencyService.Get<IExternalActions>().OpenNavigation(travelStep.Latitude, travelStep.Longitude);

                if (!openedNavigation)
                {
                    InstallNavigation();
                }
            }
        }

        /// <summary>
        /// The caller does not await this async void method, so ShowMap returns before the user
        /// answers the alert.
        /// </summary>
        async void InstallNavigation()
        {
            bool install = await DisplayAlert(AppResources.AppName, AppResources.NavigationAppNotInstalled, AppResources.Si, AppResources.No);
            if (install)
                DependencyService.Get<IExternalActions>().OpenNavigationInstaller();
        }
    }
}
