/*
 * Shows the outcome of checking a scanned ticket code or identity document, and offers a luggage
 * action for valid tickets. Each constructor runs CommonInit first, then either shows a result the
 * code already carries or asks ApiHelper to validate it. A reply fills the shared qrCode, and
 * DisplayResult picks the valid or invalid layout. When the request fails, AddCodeToPending stores
 * the code in App.Database and sends an internal message so the check can be retried later.
 * Operators skip validation, and closing either calls completionHandler or pops the modal page.
 */
using System;
using MimeRel.Data;
using MimeRel.Data.Api;
using static MimeRel.Data.Api.TelrevioApi;
using MimeRel.Data.Model;
using MimeRel.Localization;
using MimeRel.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI
{
    public partial class QrCodeValidatorPage : ContentPage
    {
        /// <summary>
        /// Set by every constructor except the parameterless one, and used by all display methods
        /// in both the QR and the document flows.
        /// </summary>
        QrCode qrCode;
        /// <summary>
        /// Set only by the document constructors; whether it is null decides which branch
        /// ShowCodeInfo, AddCodeToPending and AddLuggage take.
        /// </summary>
        DNICode dniCode;

        public delegate void CompletionHandler(bool success);
        /// <summary>
        /// When set, OnClose calls this instead of popping the page and passes qrCode.WasProcessed,
        /// so the caller learns whether a server result was obtained.
        /// </summary>
        public CompletionHandler completionHandler = null;

        /// <summary>
        /// Only prepares the view; no validation starts and qrCode stays null.
        /// </summary>
        public QrCodeValidatorPage()
        {
            CommonInit();
        }

        void CommonInit()
        {
            InitializeComponent();
            Utils.Utils.HideKeyboard();
            NavigationPage.SetBackButtonTitle(this, "");

            App.Database.LastUse = DateTime.Now;
        }

        public QrCodeValidatorPage(QrCode qrCode)
        {
            CommonInit();
            this.qrCode = qrCode;

            // A code that already carries a result is shown without another server call.
            if (qrCode.WasProcessed)
            {
                DisplayResult();
                return;
            }

            ValidateCode();
        }

        public QrCodeValidatorPage(DNICode code)
        {
            CommonInit();

            // A fresh QrCode holds the reply and the invalid reason, so the display methods can
            // read qrCode in the document flow too.
            qrCode = new QrCode();

            dniCode = code;

            // An empty document number is rejected locally without contacting the server;
            // WasProcessed stays false, so OnClose reports false.
            if (string.IsNullOrEmpty(code.dni))
            {
                qrCode.InvalidReason = AppResources.InvalidDNI;
                ShowCodeInvalid();
                return;
            }

            ValidateDNI();
        }

        public QrCodeValidatorPage(DNICode code, QrCode qrCode)
        {
            CommonInit();

            this.qrCode = qrCode;
            dniCode = code;

            if (qrCode.WasProcessed)
            {
                DisplayResult();
                return;
            }

            ValidateDNI();
        }

        void ValidateDNI()
        {
            // For operators no request is sent and qrCode.WasProcessed stays false; only the
            // operator layout is shown.
            if (!App.IsOperator())
            {
                // The success listener copies message, status and the previously validated flag
                // into qrCode; a failed request goes to AddCodeToPending instead.
                ApiHelper.Instance.ValidateDNI(dniCode, new ApiResultListener<QrCodeValidationTO>((result) =>
                {
                    if (result != null)
                    {
                        // WasProcessed is set only when a reply carries a result, which is what
                        // OnClose later hands to completionHandler.
                        qrCode.WasProcessed = true;
                        qrCode.InvalidReason = result.message;
                        qrCode.IsValid = result.status;
                        qrCode.ValidadoPreviamente = result.validadoPreviamente;
                        DisplayResult();
                    }
                    else
                    {
                        qrCode.InvalidReason = result?.message;
                        ShowCodeInvalid();
                    }
                }), new ApiHelper.ErrorListener(AddCodeToPending));
            }
            else
            {
                LayValidating.IsVisible = false;
                LayTicketOperator.IsVisible = true;
            }
        }

        void DisplayResult()
        {
            if (qrCode.IsValid)
                this.ShowCodeInfo();
            else
                this.ShowCodeInvalid();
        }

        void ValidateCode()
        {
            if (!App.IsOperator())
            {
                ApiHelper.Instance.ValidateQR(qrCode, new ApiResultListener<QrCodeValidationTO>((result) =>
                {
                    // As for a DNI, a reply without a result shows the code as invalid.
                    if (result == null)
                    {
                        ShowCodeInvalid();
                        return;
                    }
                    qrCode.WasProcessed = true;
                    qrCode.InvalidReason = result.message;
                    qrCode.IsValid = result.status;
                    qrCode.ValidadoPreviamente = result.validadoPreviamente;
                    DisplayResult();
                }), new ApiHelper.ErrorListener(AddCodeToPending));
            }
            else
            {
                LayValidating.IsVisible = false;
                LayTicketOperator.IsVisible = true; 
            }
        }

        void ShowCodeInfo()
        {
            // ValidadoPreviamente is a nullable flag: null hides the row, while true or false is
            // shown with the Si or No resource.
            if (qrCode.ValidadoPreviamente.HasValue == true)
            {
                LblValidadoPrev.Text = qrCode.ValidadoPreviamente.Value ? AppResources.Si : AppResources.No;
                LayPrevValidated.IsVisible = true;
            }
            else
            {
                LayPrevValidated.IsVisible = false;
            }

            QrCode stored = null;

            if (this.dniCode != null)
            {
                LblDNI.Text = dniCode.dni;
                // Concatenating with a char gives the last name first, for example "Perez" and
                // "Ana" become "Perez Ana".
                LblName.Text = dniCode.lastName + ' ' + dniCode.name;

                LayQrData.IsVisible = false;

                // The ticket row appears only when both parts exist; serie "A" and boleto "123"
                // show as "A-123".
                if (dniCode.serie != null && dniCode.boleto != null)
                {
                    LayTicketNumber.IsVisible = true;
                    LblTicketNumber.Text = dniCode.serie + '-' + dniCode.boleto;
                    LblButacaHeader.Text = "BUTACA: " + dniCode.butaca;  
                }
                else
                {
                    LayTicketNumber.IsVisible = false;
                }

                // After a successful check, the entries that AddCodeToPending may have stored for
                // this document are removed, so it is no longer pending.
                stored = App.Database.GetQrForDNI(dniCode.dni);
                DNICode dni = App.Database.GetDNICode(dniCode.dni);
                if (dni != null)
                {
                    App.Database.DeleteDNICode(dni.ID);
                }
            }
            else
            {
                LayTicketNumber.IsVisible = true;

                // With an empty seat the header keeps whatever text it already has.
                if (!String.IsNullOrEmpty(qrCode.Butaca))
                {
                    LblButacaHeader.Text = "BUTACA: " + qrCode.Butaca;
                }

                // A null Nombre hides both the trip and passenger sections, so only the ticket
                // number is shown.
                if (qrCode.Nombre != null)
                {
                    LblDNI.Text = qrCode.DNI.Trim();
                    LblName.Text = qrCode.NombreApellido;
                    LblViaje.Text = qrCode.Viaje;
                    LblTramoOrigen.Text = qrCode.Origen;
                    LblTramoDestino.Text = qrCode.Destino;
                    LblEmpresa.Text = qrCode.Empresa;
                    LblButaca.Text = qrCode.Butaca;
                    LblDateTime.Text = qrCode.FechaHora;

                    LayQrData.IsVisible = true;
                    LayPassenger.IsVisible = true;
                }
                else
                {
                    LayQrData.IsVisible = false;
                    LayPassenger.IsVisible = false;
                }

                LblTicketNumber.Text = qrCode.NroBoleto;
                // QR codes are matched to stored pending entries by their ticket number.
                stored = App.Database.GetQrCode(qrCode.NroBoleto);
            }

            if (stored != null)
            {
                App.Database.DeleteQrCode(stored.ID);
            }

            LayValidating.IsVisible = false;
            LayScrollTicketInfo.IsVisible = true;

            // Only the valid path adds the luggage toolbar item; the invalid path clears the
            // toolbar.
            ShowLuggageActionButton(true);

            // Forces the layout to refresh after the visibility changes above.
            LayMain.ForceLayout();
        }

        void ShowLuggageActionButton(bool show)
        {
            if (show)
            {
                var luggageButton = new ToolbarItem
                {
                    Icon = "ic_add_luggage_ab",
                    Command = new Command(AddLuggage, () => true)
                };

                ToolbarItems.Add(luggageButton);
            }
            else
            {
                // Clear removes every toolbar item on the page, not only the luggage one.
                ToolbarItems.Clear();
            }
        }

        void ShowCodeInvalid()
        {
            LayValidating.IsVisible = false;
            LayTicketInvalid.IsVisible = true;
            LblTicketInvalidMsg.Text = qrCode.InvalidReason;

            ShowLuggageActionButton(false);

            LayMain.ForceLayout();
        }

        void AddCodeToPending()
        {
            LayValidating.IsVisible = false;
            LayTicketPending.IsVisible = true;
            LayMain.ForceLayout();

            var db = App.Database;

            if (dniCode != null)
            {
                QrCode stored = db.GetQrForDNI(dniCode.dni);

                if (stored != null)
                {
                    // The ID of the entry already stored for this document is given to qrCode
                    // before SaveItem, tying this save to that entry.
                    qrCode.ID = stored.ID;
                }

                // The scan itself is kept once per document: the retry sends it again by document.
                if (db.GetDNICode(dniCode.dni) == null)
                {
                    db.SaveItem(dniCode);
                }

                // Copies the person and the scan time into qrCode, so the stored code carries them
                // along with the document number.
                qrCode.DNI = dniCode.dni;
                qrCode.Nombre = dniCode.name;
                qrCode.Apellido = dniCode.lastName;
                qrCode.FechaHoraEscaneo = DateTime.Now;
            }
            else
            {
                QrCode stored = db.GetQrCode(qrCode.NroBoleto);

                if (stored != null)
                {
                    qrCode.ID = stored.ID;
                }
            }

            // The code is already stored when the ScheduleQrValidation message goes out.
            db.SaveItem(qrCode);

            ((App)Xamarin.Forms.Application.Current).SendInternalMessage("ScheduleQrValidation");
        }

        /// <summary>
        /// Async void because it is an event handler; the modal page is popped only when no
        /// completionHandler was given.
        /// </summary>
        public async void OnClose(object sender, EventArgs eventArgs)
        {
            if (completionHandler != null)
            {
                completionHandler(qrCode.WasProcessed);
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        public void AddLuggage()
        {
            String serie = null;
            String boleto = null;

            // Luggage is tied to a series and a ticket id: from the document for a DNI scan,
            // otherwise from Serie and IdBoleto, not NroBoleto.
            if (dniCode != null)
            {
                serie = dniCode.serie;
                boleto = dniCode.boleto;
            }
            else
            {
                serie = qrCode.Serie;
                boleto = qrCode.IdBoleto;
            }

            var luggage = new LuggageScannerPage(serie, boleto);
            // The luggage page is pushed on top of this one without awaiting the navigation.
            Navigation.PushAsync(luggage);
        }

        /// <summary>
        /// Event-handler overload that delegates to the parameterless AddLuggage.
        /// </summary>
        public void AddLuggage(object sender, EventArgs eventArgs)
        {
            AddLuggage();
        }

    }
}
