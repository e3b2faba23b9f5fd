/*
 * Reads a luggage code, either by scanning a CODE_128 barcode with the camera or from typed text,
 * and searches for it. OnAppearing and the camera button go through ShowScanner, which checks the
 * camera permission and queues LoadScanner on the main thread. A scan result or a manual search
 * ends in SearchLuggage, which opens PassengerInfoPage on success or falls back to manual input on
 * error. The zxing field being null means no scanner is live, and both the scan handler and
 * ShowScanner rely on that.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Localization;
using MimeRel.Utils;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchLuggagePage : ContentPage
    {

        ZXingScannerView zxing;
        ZXingDefaultOverlay overlay;
        /// <summary>
        /// Set once the user refuses the prompt, so later checks re-read the status but never
        /// prompt again.
        /// </summary>
        bool skipPermissionRequest;
        /// <summary>
        /// Guards against a second permission check starting while one is still running.
        /// </summary>
        bool validatingPermissions;

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back button as handled, so it never leaves the page; only
            // Handle_Close does.
            return true;
        }

        public SearchLuggagePage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            // Built once and reused, since every scanner session inserts it and DisableScanner
            // removes it.
            overlay = new ZXingDefaultOverlay
            {
                AutomationId = "zxingDefaultOverlay",
            };
        }

        private void ShowScanner()
        {
            if (!validatingPermissions)
            {
                // A live scanner is left as it is, so repeated calls from OnAppearing and the
                // camera button don't stack views.
                if (zxing == null)
                {
                    BtnCameraInput.IsVisible = false;
                    BtnManualInput.IsVisible = true;
                    LayManualInput.IsVisible = false;
                    // Inserting at index 0 keeps the overlay behind the buttons and the manual
                    // input declared in the grid.
                    GridMain.Children.Insert(0, overlay);
                    validatingPermissions = true;
                    // The flag is cleared when the check finishes, whether or not the scanner was
                    // loaded.
                    ValidatePermissionsAndLoadScannerAsync().ContinueWith((arg) => validatingPermissions = false);
                }
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ShowScanner();


        }
        private async Task ValidatePermissionsAndLoadScannerAsync()
        {
            try
            {
                // Check android.permission.CAMERA
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                // Permission granted, nothing else to do, load camera
                if (status == PermissionStatus.Granted)
                {
                    // Queued on the main thread because LoadScanner creates a view and changes
                    // GridMain.
                    Device.BeginInvokeOnMainThread(LoadScanner);
                    return;
                }

                // Otherwise, check if we skipped showing the request permission prompt
                if (!skipPermissionRequest)
                {
                    // Check if we should show a rational
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        // Show an alert dialog with our rational explanation
                        await DisplayAlert(AppResources.AppName, AppResources.CameraPermissionNeeded, AppResources.Accept);
                    }

                    // Request permission
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    // If the result has no camera entry, status keeps the non-granted value read
                    // above, so the page stays without a scanner.
                    if (results.ContainsKey(Permission.Camera))
                    {
                        status = results[Permission.Camera];
                    }

                    if (status != PermissionStatus.Granted) // User said no, let's let them go
                    {
                        skipPermissionRequest = true;
                        return;
                    }

                    // User said yes, great, let's load the camera
                    Device.BeginInvokeOnMainThread(LoadScanner);
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so a failed check leaves the page without a scanner
                // and with the manual input button.
                Console.Write(e.StackTrace);
            }
        }
        void LoadScanner()
        {
            // Only CODE_128 is decoded, and auto-rotation is off.
            var options = new MobileBarcodeScanningOptions
            {
                AutoRotate = false,
                PossibleFormats = { BarcodeFormat.CODE_128 },
            };
            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                Options = options,
            };

            //Subscribe to our function when a result is found
            zxing.OnScanResult += (result) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A result queued before the first one was handled finds the scanner gone, so
                    // no second search starts.
                    if (zxing == null)
                        return;
                    // Analysis stops at once so that frames can't raise more results before the
                    // scanner is removed.
                    zxing.IsAnalyzing = false;
                    

                    // This sets zxing to null, which is what the check above tests for any queued
                    // result.
                    DisableScanner();

                    SearchLuggage(result.Text);
                });
            };
            // Scanning starts before the view is inserted at index 0, under the overlay.
            zxing.IsScanning = true;

            //Add to the grid
            GridMain.Children.Insert(0, zxing);
        }

        /// <summary>
        /// With no live scanner, this only removes the overlay, so it can be called again without
        /// effect.
        /// </summary>
        private void DisableScanner() {
            if (zxing != null)
            {
                zxing.IsAnalyzing = false;
                zxing.IsScanning = false;
                GridMain.Children.Remove(zxing);
                zxing = null;
            }
            GridMain.Children.Remove(overlay);
        }

        protected override void OnDisappearing()
        {
            // Releasing the camera here means that returning from PassengerInfoPage calls
            // OnAppearing, which builds a new scanner.
            DisableScanner();
            base.OnDisappearing();
        }

        private void ShowManualInput()
        {
            DisableScanner();
            LayManualInput.IsVisible = true;
            BtnCameraInput.IsVisible = true;
            BtnManualInput.IsVisible = false;
        }

        /// <summary>
        /// Both the scan handler and Handle_SearchManual come here, so the scanner is always torn
        /// down before the request.
        /// </summary>
        private void SearchLuggage(string code)
        {
            DisableScanner();

            // Every input is hidden while the request is pending, so no second search can start.
            // On error the manual input comes back, so the driver can search again.
            LayManualInput.IsVisible = false;
            BtnManualInput.IsVisible = false;
            BtnCameraInput.IsVisible = false;
            ProgressIndicator.IsVisible = true;
            ApiHelper.Instance.SearchLuggage(code, new Data.Api.TelrevioApi.ApiResultListener<ItemHojaRuta>((item) =>
            {
                ProgressIndicator.IsVisible = false;
                Navigation.PushAsync(new PassengerInfoPage(item));
            }), new ApiHelper.ErrorListener(() =>
            {
                ProgressIndicator.IsVisible = false;
                // The scanner is not restarted after an error; the user can type the code or press
                // the camera button.
                ShowManualInput();
                DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
            }));
        }

        void Handle_ManualInput(object sender, System.EventArgs e)
        {
            ShowManualInput();
        }

        void Handle_CameraInput(object sender, System.EventArgs e)
        {
            ShowScanner();
        }

        void Handle_SearchManual(object sender, System.EventArgs e)
        {

            var code = FieldCode.Text;
            // A null or empty field starts no search and shows nothing.
            if (!String.IsNullOrEmpty(code))
            {
                SearchLuggage(code);
            }

        }

        void Handle_Close(object sender, System.EventArgs e)
        {
            // The page is closed as a modal, because the back button is blocked.
            Navigation.PopModalAsync();
        }
    }
}
