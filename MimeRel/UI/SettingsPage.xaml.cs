/*
 * A settings screen that loads the auto-refresh flag and frequency from App.Database into a switch
 * and a picker, and writes each one back when the user changes it. Toggling background refresh
 * also sends the app a message to schedule or cancel QR validation. Each time the page appears, it
 * checks the camera permission and shows a layout that opens the app settings only when the
 * permission is not granted.
 */
using System;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using MimeRel.Localization;
using MimeRel.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamEffects;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        protected override bool OnBackButtonPressed ()
        {
            // Returning true consumes the hardware back press, so the page is left only through
            // the close handlers.
            return true;
        }

        public SettingsPage()
        {
            InitializeComponent();
            LoadSettings ();
        }

        void LoadSettings()
        {
            ChkEnableBackgroundRefresh.IsToggled = App.Database.IsAutoRefreshEnabled;
            // The picker holds strings, so a stored frequency of 15 selects the item "15".
            PickerFrecuency.SelectedItem = App.Database.AutoRefreshFrequency.ToString ();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera).ContinueWith(arg =>
            {
                // The permission check's continuation may run off the UI thread, so the view
                // changes are marshalled back to it.
                Device.BeginInvokeOnMainThread(() => {
                    this.LayoutPermissionCamera.IsVisible = !(arg.Result == PermissionStatus.Granted);
                    this.MainLayout.ForceLayout();
                });
            });
        }

        void Handle_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            var isOn = ChkEnableBackgroundRefresh.IsToggled;

            App.Database.IsAutoRefreshEnabled = isOn;

            if (isOn)
                ((App)Xamarin.Forms.Application.Current).SendInternalMessage("ScheduleQrValidation");
            else
                ((App)Xamarin.Forms.Application.Current).SendInternalMessage("CancelQrValidation");
        }

        public async void OnClose(object sender, EventArgs eventArgs)
        {
            await Navigation.PopModalAsync();
        }

        void Handle_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var newFrecuency = int.Parse((string)PickerFrecuency.SelectedItem);
            App.Database.AutoRefreshFrequency = newFrecuency;
        }

        void Handle_PermissionClicked(object sender, System.EventArgs e)
        {
            CrossPermissions.Current.OpenAppSettings();
        }

        void Handle_Close(object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
