/*
 * Shows a camera scanner page that reads QR and PDF417 codes and routes each result. A QR whose
 * text ends in a numbered web address may open that site, other QR text is read as JSON into a
 * QrCode, and PDF417 text is split on '@' into a DNICode; both of the latter go to a modal
 * validator page. The camera view is built only once camera permission is granted and is dropped
 * when the page is deactivated; Active, ValidateAndLoadScanner and each modal's Disappearing
 * handler rebuild it. Two flags coordinate this: one blocks overlapping permission checks, the
 * other stops repeated prompts after a denial.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MimeRel.Data.Model;
using MimeRel.Localization;
using MimeRel.Utils;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace MimeRel.UI
{
    public class VBScannerPage : ContentPage, IActivatePage
    {
        /// <summary>
        /// Null whenever no camera view is on screen; every load path tests for null, so setting it
        /// back to null is what allows the next rebuild.
        /// </summary>
        private ZXingScannerView zxing;
        /// <summary>
        /// Added first, so the camera view later inserted at index 0 sits beneath it.
        /// </summary>
        private ZXingDefaultOverlay overlay = new ZXingDefaultOverlay { AutomationId = "zxingDefaultOverlay" };
        private Grid grid { get; }

        public VBScannerPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            BackgroundColor = Color.Black;

            grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            grid.Children.Add(overlay);
            ConfigureManualInput();

            Label label = new Label
            {
                Text = AppResources.ScanQRorDNI,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = 30,
                TextColor = Color.White,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            grid.Children.Add(label);

            this.Content = grid;
        }

        /// <summary>
        /// Set while a permission check is running so that a second activation or modal close does
        /// not start an overlapping check. It is reset by ContinueWith whether the task completes
        /// or faults.
        /// </summary>
        bool validatingPermissions = false;
        /// <summary>
        /// Set after the user denies camera access so later activations do not prompt again. It is
        /// cleared only when the page is deactivated.
        /// </summary>
        bool skipPermissionRequest = false;

        /// <summary>
        /// Does nothing if a camera view already exists or a check is in progress. Otherwise it
        /// runs the permission check and may build the scanner.
        /// </summary>
        protected void ValidateAndLoadScanner()
        {
            if (!validatingPermissions && zxing == null)
            {
                validatingPermissions = true;
                ValidatePermissionsAndLoadScannerAsync().ContinueWith(arg => validatingPermissions = false);
            }
        }

        /// <summary>
        /// Activation runs the same guarded load as ValidateAndLoadScanner. Deactivation stops the
        /// camera and removes its view so it can be rebuilt later.
        /// </summary>
        public void Active(bool active)
        {
            if (active)
            {
                if (!validatingPermissions && zxing == null)
                {
                    validatingPermissions = true;
                    ValidatePermissionsAndLoadScannerAsync().ContinueWith(arg => validatingPermissions = false);
                }
            }
            else
            {
                skipPermissionRequest = false;
                if (zxing != null)
                {
                    // Scanning is stopped before the view leaves the grid and the field is
                    // cleared.
                    zxing.IsScanning = false;
                    grid.Children.Remove(zxing);
                    zxing = null;
                }
            }
        }

        /// <summary>
        /// Adds a floating button that opens the manual validation page as a modal, as an
        /// alternative to scanning.
        /// </summary>
        private void ConfigureManualInput()
        {
            FloatingActionButton button = new FloatingActionButton
            {
                Image = new FileImageSource { File = "icon_keyboard" },
                ButtonColor = ((App)App.Current).TintColor,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = 30
            };
            button.Clicked += delegate
            {
                NavigationPage manualPage = ((App)App.Current).GetNavigationPage(new ManualValidationPage());
                // As with the validator, the scanner removed while the modal was shown is rebuilt on close.
                manualPage.Disappearing += delegate (object sender, EventArgs e)
                {
                    ValidateAndLoadScanner();
                };
                Navigation.PushModalAsync(manualPage);
            };
            // Android gets a larger button than other platforms.
            if (Device.RuntimePlatform == Device.Android)
            {
                button.WidthRequest = 80;
                button.HeightRequest = 90;
            }
            else
            {
                button.WidthRequest = 56;
                button.HeightRequest = 56;
            }
            grid.Children.Add(button);
        }

        /// <summary>
        /// Exceptions are caught and written to the console, so the returned task does not fault
        /// and the guard flag is still reset.
        /// </summary>
        private async System.Threading.Tasks.Task ValidatePermissionsAndLoadScannerAsync()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (status == PermissionStatus.Granted)
                {
                    // LoadScanner changes the visual tree, so it is posted to the main thread and
                    // not run on the continuation thread of the await.
                    Device.BeginInvokeOnMainThread(LoadScanner);
                }
                else if (!skipPermissionRequest)
                {
                    // An explanatory alert is shown first only when the permission plugin says a
                    // rationale is needed.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        await DisplayAlert(AppResources.AppName, AppResources.CameraPermissionNeeded, AppResources.Accept);
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                    // If the result has no camera entry, status keeps the value from the first
                    // check, which was not Granted, so the branch below treats it as a denial.
                    if (results.ContainsKey(Permission.Camera))
                        status = results[Permission.Camera];

                    if (status != PermissionStatus.Granted)
                    {
                        skipPermissionRequest = true;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(LoadScanner);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.StackTrace);
            }

        }

        /// <summary>
        /// Builds a camera view that decodes only QR and PDF417 codes, wires up result handling,
        /// starts the camera and places the view under the other controls.
        /// </summary>
        private void LoadScanner()
        {
            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
            {
                AutoRotate = false,
                PossibleFormats = { BarcodeFormat.QR_CODE, BarcodeFormat.PDF_417 }
            };

            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                Options = options
            };

            // Results are marshalled to the main thread because the handler reads and writes the
            // view and pushes pages.
            zxing.OnScanResult += (ZXing.Result result) =>
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Analysis stops at the first result so one code cannot push several modal pages; a
                // result queued before the first one was handled is dropped. It restarts only
                // through the branches that set it back to true, or when the scanner is rebuilt.
                if (zxing == null || !zxing.IsAnalyzing)
                    return;
                zxing.IsAnalyzing = false;

                if (result.BarcodeFormat == BarcodeFormat.QR_CODE)
                {
                    Regex rx = new Regex("(\\d+-\\d+ )((http:\\/\\/www\\.|https:\\/\\/www\\.|http:\\/\\/|https:\\/\\/)?[a-z0-9]+([\\-\\.]{1}[a-z0-9]+)*\\.[a-z]{2,5}(:[0-9]{1,5})?(\\/.*)?)$");

                    Match m = rx.Match(result.Text);
                    if (m.Success)
                    {
                        if (m.Groups.Count >= 2)
                        {
                            // An address without a scheme is taken as http.
                            Uri webSite = new UriBuilder(m.Groups[2].Value).Uri;
                            // Only that host or its subdomains are opened. A matching QR with any
                            // other host is ignored.
                            if (string.Equals(webSite.Host, "cnrt.gob.ar", StringComparison.OrdinalIgnoreCase)
                                || webSite.Host.EndsWith(".cnrt.gob.ar", StringComparison.OrdinalIgnoreCase))
                            {
                                Device.OpenUri(webSite);
                            }
                        }

                        // Either way the scanner reads again.
                        zxing.IsAnalyzing = true;
                    }
                    else
                    {

                        // QR text that does not match the pattern is read as JSON.
                        QrCode qrCode;

                        try
                        {
                            qrCode = Newtonsoft.Json.JsonConvert.DeserializeObject<QrCode>(result.Text);
                            // If deserialization yields null, this assignment throws and the catch
                            // below supplies an empty QrCode, so the validator page always opens.
                            qrCode.FechaHoraEscaneo = DateTime.Now;
                        }
                        catch
                        {
                            qrCode = new QrCode();
                        }


                        NavigationPage qrValidatorPage = ((App)App.Current).GetNavigationPage(new QrCodeValidatorPage(qrCode));
                        qrValidatorPage.Disappearing += delegate (object sender, EventArgs e)
                        {
                            ValidateAndLoadScanner();
                        };
                        await Navigation.PushModalAsync(qrValidatorPage);
                    }
                }
                else if (result.BarcodeFormat == BarcodeFormat.PDF_417)
                {
                    DNICode dniCode;
                    try
                    {
                        var resultSplit = result.Text.Split('@');
                        // Two text layouts are handled. When the text starts with '@', Split
                        // leaves an empty first element, so fields start at index 1 and at least
                        // 13 elements are needed. The other layout starts at index 0 and needs 8.
                        if (result.Text.StartsWith("@", StringComparison.Ordinal))
                        {
                            dniCode = new DNICode();
                            // Letters are stripped only to measure length. For example, "1234567F"
                            // gives "1234567", which has 7 characters, so the value becomes
                            // "01234567"; "12345678F" gives 8 characters, so the trimmed value
                            // "12345678F" is kept with its letter.
                            dniCode.dni = BorrarLetras(resultSplit[1].Trim()).Length == 7 ? BorrarLetras(resultSplit[1].Trim()).Insert(0, "0") : resultSplit[1].Trim();
                            dniCode.copy = resultSplit[2].Trim();
                            dniCode.lastName = resultSplit[4].Trim();
                            dniCode.name = resultSplit[5].Trim();
                            dniCode.nationality = resultSplit[6].Trim();
                            // For example, "05/03/1990" becomes "1990-03-05". A value in any other
                            // format throws, and the catch below then replaces the whole record.
                            DateTime birthDate = DateTime.ParseExact(resultSplit[7].Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            dniCode.birthDate = birthDate.ToString("yyyy-MM-dd");
                            dniCode.gender = resultSplit[8].Trim();
                            dniCode.issuedDate = resultSplit[9].Trim();
                            dniCode.transactionNum = resultSplit[10].Trim();
                            // The expiry date goes through the same conversion, while the issued
                            // date is kept as read.
                            dniCode.expiryDate = DateTime.ParseExact(resultSplit[12].Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            dniCode = new DNICode();
                            dniCode.transactionNum = resultSplit[0].Trim();
                            dniCode.lastName = resultSplit[1].Trim();
                            dniCode.name = resultSplit[2].Trim();
                            dniCode.gender = resultSplit[3].Trim();
                            dniCode.dni = BorrarLetras(resultSplit[4].Trim()).Length == 7 ? BorrarLetras(resultSplit[4].Trim()).Insert(0, "0") : resultSplit[4].Trim();
                            dniCode.copy = resultSplit[5].Trim();
                            DateTime birthDate = DateTime.ParseExact(resultSplit[6].Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            dniCode.birthDate = birthDate.ToString("yyyy-MM-dd");
                            dniCode.issuedDate = resultSplit[7].Trim();
                            // This layout carries no nationality field, so a fixed value is used.
                            dniCode.nationality = "Argentina";
                        }
                        dniCode.fullCode = result.Text;
                        //Inserto Para Traer el Nro de Viaje
                        dniCode.travelNumber = App.Database.TravelNumber;
                    }
                    catch
                    {
                        // Any missing field or unparsable date ends here, and an empty DNICode
                        // still opens the validator, as in the QR case.
                        dniCode = new DNICode();
                    }

                    // Both code types open the same validator page type. Its Disappearing handler
                    // rebuilds the scanner through the null and flag guards.
                    NavigationPage dniValidatorPage = ((App)App.Current).GetNavigationPage(new QrCodeValidatorPage(dniCode));
                    dniValidatorPage.Disappearing += delegate (object sender, EventArgs e)
                    {
                        ValidateAndLoadScanner();
                    };
                    await Navigation.PushModalAsync(dniValidatorPage);
                }
                else
                {

                    // Unexpected formats open nothing, so analysis resumes at once.
                    zxing.IsAnalyzing = true;

                }
            });

            zxing.IsScanning = true;

            // Index 0 places the camera view behind the overlay, label and button, which were
            // added earlier and draw on top.
            grid.Children.Insert(0, zxing);
        }
        /// <summary>
        /// Removes ASCII letters only. Digits, spaces and any other characters remain.
        /// </summary>
        public string BorrarLetras(string str)
        {
            return Regex.Replace(str, "[a-zA-Z]", "");
        }
    }
}
