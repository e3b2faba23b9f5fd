/*
 * Records one piece of luggage against the ticket given as serie and boleto. The user picks a
 * luggage type, then either scans a DATA_MATRIX code with the camera or types the code, and the
 * code is sent to the API. The page moves between a type picker, a live scanner with an overlay
 * and a manual-input button, and a manual-input form by toggling XAML element visibility and
 * adding or removing views in GridMain. Camera permission is checked before the scanner view is
 * built. The scanner is torn down before saving, on cancel, on switching to manual input and when
 * the page disappears.
 */
using System;
using MimeRel.Data.Api;
using static MimeRel.Data.Api.TelrevioApi;
using MimeRel.Data.Model;
using MimeRel.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ZXing;
using MimeRel.Localization;


namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LuggageScannerPage : ContentPage
    {
        /// <summary>
        /// Created in LoadScanner and set back to null in DisableScanner; null means no active
        /// scanner, which the scan-result handler checks.
        /// </summary>
        ZXingScannerView zxing;
        /// <summary>
        /// Created once in the constructor and reused on every scan: IniciarEscaneo inserts it and
        /// DisableScanner removes it.
        /// </summary>
        ZXingDefaultOverlay overlay;
        FloatingActionButton BtnManualInput;

        bool validatingPermissions;
        /// <summary>
        /// Set after the camera permission is refused, so later scan attempts do not ask again
        /// unless the permission is already granted.
        /// </summary>
        bool skipPermissionRequest;

        string serie;
        string boleto;

        /// <summary>
        /// Decides whether leaving the page uses PopModalAsync or PopAsync.
        /// </summary>
        bool modal;

        public LuggageScannerPage (string serie, string boleto) : this(serie, boleto, false) {}

        /// <summary>
        /// Returning true swallows the hardware back button, so the page is left only through
        /// Cancel, the Close item or the answer after a successful save.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Holds "bodega" or "mano" as set by IniciarEscaneo and is sent as tipo_equipaje; it stays
        /// empty until a type button is pressed.
        /// </summary>
        private string tipoEquipaje = "";

        public LuggageScannerPage (string serie, string boleto, bool modal)
        {
            try{
                InitializeComponent ();

                this.modal = modal;

                if (modal) {
                    // The Close item is added only when the page is shown modally, and it pops the
                    // modal stack.
                    this.ToolbarItems.Add (new ToolbarItem (AppResources.Close, "ic_action_close", () => {
                        Navigation.PopModalAsync ();
                    }));
                }

                ConfigureTypePicker();

                this.serie = serie;
                this.boleto = boleto;

                overlay = new ZXingDefaultOverlay {
                    AutomationId = "zxingDefaultOverlay"
                };

                BtnBodega.Clicked += (object sender, EventArgs e) => {
                    IniciarEscaneo("bodega");
                };

                BtnMano.Clicked += (object sender, EventArgs e) => {
                    IniciarEscaneo("mano");
                };

                // Built once here, but it is only in GridMain while scanning: IniciarEscaneo adds
                // it and DisableScanner removes it.
                BtnManualInput = new FloatingActionButton {
                    Image = "icon_keyboard",
                    ButtonColor = ((App)Application.Current).TintColor,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness (20, 55)
                };

                BtnManualInput.Clicked += delegate {
                    ConfigureManualInput();
                };

                if (Device.RuntimePlatform == Device.Android) {
                    BtnManualInput.WidthRequest = 80;
                    BtnManualInput.HeightRequest = 90;
                } else {
                    BtnManualInput.WidthRequest = 56;
                    BtnManualInput.HeightRequest = 56;
                }


            }catch(Exception e){
                Console.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// Resets to the starting state by visibility alone; it does not stop a running scanner, so
        /// callers leaving the scan state call DisableScanner first.
        /// </summary>
        private void ConfigureTypePicker()
        {
            try{
                LayManualInput.IsVisible = false;
                BtnCancelar.IsVisible = true;
                LayTipoEquipaje.IsVisible = true;
                ProgressIndicator.IsVisible = false;
                LblEquipajeBodega.IsVisible = false;
                LblEquipajeMano.IsVisible = false;
            }catch(Exception e){
                Console.Write(e.StackTrace);
            }
        }

        private void IniciarEscaneo(string tipo)
        {
            try{
                tipoEquipaje = tipo;

                LblEquipajeBodega.IsVisible = (tipo == "bodega");
                LblEquipajeMano.IsVisible  = (tipo == "mano");

                LayTipoEquipaje.IsVisible = false;
                // LoadScanner later inserts the scanner at index 0 as well, which pushes the
                // overlay after it in child order, so the overlay draws on top.
                GridMain.Children.Insert(0, overlay);
                GridMain.Children.Add(BtnManualInput);
                validatingPermissions = true;
                // The task is not awaited; the continuation clears the flag whether permission was
                // granted, refused or an exception was caught.
                ValidatePermissionsAndLoadScannerAsync().ContinueWith((arg) => { validatingPermissions = false; });



            } catch (Exception e) {
                Console.Write (e.StackTrace);
            }
        }

        async Task ValidatePermissionsAndLoadScannerAsync()
        {
            try{
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status == PermissionStatus.Granted) {
                    // LoadScanner creates views and changes GridMain's children, so it is posted
                    // to the main thread.
                    Device.BeginInvokeOnMainThread(LoadScanner);
                    return;
                }

                // When the flag is already set and the status is not granted, the method returns
                // without doing anything; the overlay and manual button stay, so the code can
                // still be typed.
                if (!skipPermissionRequest) {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                        await DisplayAlert (AppResources.AppName, AppResources.CameraPermissionNeeded, AppResources.Accept);

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });

                    // If the result has no camera entry, status keeps the earlier non-granted
                    // value and the refusal branch below is taken.
                    if (results.ContainsKey(Permission.Camera))
                        status = results[Permission.Camera];

                    if (status != PermissionStatus.Granted) {
                        skipPermissionRequest = true;
                        return;
                    }

                    Device.BeginInvokeOnMainThread(LoadScanner);
                }
            }catch(Exception e){
                Console.Write(e.StackTrace);
            }
        }

        void LoadScanner()
        {
            try{
                MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions ();
                options.AutoRotate = false;
                // Only DATA_MATRIX is added to PossibleFormats, so the scanner looks for that
                // format.
                options.PossibleFormats.Add(BarcodeFormat.DATA_MATRIX);

                zxing = new ZXingScannerView {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "zxingScannerView",
                    Options = options
                };

                zxing.OnScanResult += (result) => {
                    Device.BeginInvokeOnMainThread(() => {//have to be invoked again, because at this level, the events aren't runned in main thread, and we need the main thread for camera and layout children changes
                        // A result queued before the first one was handled finds the scanner gone,
                        // so the same tag is not saved twice.
                        if (zxing == null)
                            return;
                        // Stop analysing before anything else so further frames cannot raise
                        // another result.
                        zxing.IsAnalyzing = false;
                        DisableScanner();
                        SaveLuggage(result.Text);
                    });
                };
                // Scanning is switched on before the view is placed at index 0, under the overlay.
                zxing.IsScanning = true;
                GridMain.Children.Insert(0, zxing);
            }catch(Exception e){
                Console.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// Builds the request from the ticket fields, the chosen type and the code, then shows the
        /// progress state. For example, choosing mano and scanning X sends tipo_equipaje "mano" and
        /// equipaje "X".
        /// </summary>
        private void SaveLuggage(string code)
        {
            try{
                var to = new SaveLuggageTO();
                to.boleto = this.boleto;
                to.serie = this.serie;
                to.tipo_equipaje = tipoEquipaje;
                to.equipaje = code;

                BtnCancelar.IsVisible = false;
                ProgressIndicator.IsVisible = true;
                LayManualInput.IsVisible = false;
                LblEquipajeBodega.IsVisible = false;
                LblEquipajeMano.IsVisible = false;


                // When App.IsOperator() is true no request is made, and the page stays in the
                // progress state set above.
                if (!App.IsOperator())
                    ApiHelper.Instance.AddLuggage(to, new ApiResultListener<bool>(async (bool success)=>
                       {
                        ProgressIndicator.IsVisible = false;
                        if(success)
                        {
                                // Yes returns to the type picker to add another item; No leaves
                                // the page.
                                if(await DisplayAlert (AppResources.AppName, AppResources.MsgLuggageAddedQuestion, AppResources.Si, AppResources.No)){
                                    ConfigureTypePicker();
                                }else if(modal){
                                    Navigation.PopModalAsync();
                                }else{
                                    Navigation.PopAsync();
                                }
                        }else{
                                // The alert is not awaited, so the picker is reset while the alert
                                // is still showing.
                                DisplayAlert(AppResources.Atencion, AppResources.ErrorAddingLuggage, AppResources.Accept);
                                ConfigureTypePicker();
                        }
                        }), new ApiHelper.ErrorListener(() => {
                        // Called for connection failures: it hides the progress indicator and
                        // returns to the picker after showing the alert.
                        DisplayAlert(AppResources.AppName, AppResources.ErrorConexion, AppResources.Accept);
                        ProgressIndicator.IsVisible = false;
                        ConfigureTypePicker();
                    }));
                
            }catch(Exception e){
                Console.Write(e.StackTrace);
            }

        }

        /// <summary>
        /// Can be called repeatedly, for example from OnDisappearing after a scan already ran it,
        /// because of the null check and because removing a child that is not present does not
        /// throw.
        /// </summary>
        void DisableScanner()
        {
            try{
                if (zxing != null) {
                    zxing.IsAnalyzing = false;
                    zxing.IsScanning = false;
                    GridMain.Children.Remove(zxing);
                    // Clearing the field makes any scan result still queued on the main thread
                    // return early.
                    zxing = null;
                }
                GridMain.Children.Remove(overlay);
                GridMain.Children.Remove(BtnManualInput);
            }catch(Exception e){
                Console.Write(e.StackTrace);
            }
        }

        protected override void OnDisappearing ()
        {
            // Stops the camera when the page leaves the screen; nothing restarts it when the page
            // reappears.
            DisableScanner ();
            base.OnDisappearing ();
        }

        void ConfigureManualInput()
        {
            try{
                DisableScanner();
                LayManualInput.IsVisible = true;
                FieldCode.Text = "";
                // Saving is disabled for operators, matching the operator check in SaveLuggage.
                BtnAddLugagge.IsEnabled = !App.IsOperator();
            }catch(Exception e){
                Console.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// Acts according to the visible state: the picker leaves the page, and the manual form
        /// returns to the picker because ConfigureManualInput already stopped the scanner.
        /// Otherwise the scanner is stopped before the picker is shown.
        /// </summary>
        protected void Cancel_Clicked(object sender, EventArgs e)
        {
            if(LayTipoEquipaje.IsVisible)
            {
                if(modal){
                    Navigation.PopModalAsync();
                }else{
                    Navigation.PopAsync();
                }
            }else if(LayManualInput.IsVisible){
                ConfigureTypePicker();
            }else{
                DisableScanner();
                ConfigureTypePicker();
            }
        }

        protected void Handle_AddManualLuggageClicked(object sender, EventArgs e)
        {
            var code = FieldCode.Text;
            // Null or empty text is ignored, but text made only of spaces is still sent.
            if (!string.IsNullOrEmpty(code))
                SaveLuggage(code);
        }
    }
}
