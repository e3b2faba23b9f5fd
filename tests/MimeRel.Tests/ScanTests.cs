using System;
using System.Linq;
using MimeRel.Server;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>Scanning and validating tickets and identity cards, online, offline and as an operator.</summary>
    public class ScanTests
    {
        const string TicketSeat1 = "{\"NroBoleto\":\"A-100231\",\"Butaca\":\"1\",\"Nombre\":\"Laura\",\"Apellido\":\"Garcia\",\"DNI\":\"30456789\",\"Viaje\":\"1520\",\"Origen\":\"Retiro\",\"Destino\":\"Córdoba\",\"Empresa\":\"X\",\"FechaHora\":\"13/12/2026 10:00\",\"Serie\":\"A\",\"IdBoleto\":\"100231\"}";
        const string TicketSeat2 = "{\"NroBoleto\":\"A-100232\",\"Butaca\":\"2\",\"Nombre\":\"Martin\",\"Apellido\":\"Lopez\",\"DNI\":\"25111333\",\"Viaje\":\"1520\",\"Origen\":\"Retiro\",\"Destino\":\"Rosario\",\"Empresa\":\"X\",\"FechaHora\":\"13/12/2026 10:00\",\"Serie\":\"A\",\"IdBoleto\":\"100232\"}";
        // The layout starting with "@": number at index 1, names at 4 and 5.
        const string DniSeat1 = "@30456789@A@1@GARCIA@LAURA@ARGENTINA@05/03/1990@F@15/03/2015@00456@7@15/03/2030";
        // The other layout: transaction number first, a seven-digit number at index 4.
        const string DniSeat4 = "00123@FERNANDEZ@ROSA@F@7654321@A@01/01/1960@15/03/2015";

        /// <summary>Signs the driver in, opens trip 1520 and the scanner tab with the camera allowed.</summary>
        static string OpenScanner(AppSession app)
        {
            app.OpenTrip();
            return app.Run("tab 2", "answer Allow");
        }

        /// <summary>The server comes back (a new one, as the old one was stopped): the app is pointed at it.</summary>
        static RunningServer ServerBack()
        {
            var server = ServerHost.Start();
            Environment.SetEnvironmentVariable("MIMEREL_API_URL", server.BaseUrl);
            return server;
        }

        [Fact]
        public void ScannedTicketShowsItsDataAndTheScannerReadsAgainAfterClosing()
        {
            using (var app = new AppSession())
            {
                Assert.Contains("scanning QR_CODE, PDF_417", OpenScanner(app));

                var screen = app.Run("scan QR_CODE " + TicketSeat1);
                Assert.Contains("Boleto válido", screen);
                Assert.Contains("BUTACA: 1", screen);
                foreach (var text in new[] { "A-100231", "Laura Garcia", "30456789", "13/12/2026 10:00", "1520", "Retiro", "Córdoba" })
                    Assert.Contains(text, screen);
                Assert.Contains("Validado previamente\nNo", screen);

                screen = app.Run("tap BtnClose");
                Assert.Contains("VBScannerPage", screen);
                Assert.Contains("scanning QR_CODE, PDF_417", screen);

                screen = app.Run("scan QR_CODE " + TicketSeat1);
                Assert.Contains("Validado previamente\nSí", screen);

                // A QR that is not a ticket is a failed validation, and the scanner reads again.
                screen = app.Run("tap BtnClose", "scan QR_CODE esto no es un boleto");
                Assert.Contains("Boleto inválido", screen);
                Assert.Contains("scanning QR_CODE, PDF_417", app.Run("tap BtnClose"));

                // Two frames of one code open one validator.
                app.ScanTwice(ZXing.BarcodeFormat.QR_CODE, TicketSeat2);
                Assert.Contains("VBScannerPage", app.Run("tap BtnClose"));
            }
        }

        [Fact]
        public void TicketTheServerRefusesShowsItsMessage()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                var screen = app.Run("scan QR_CODE {\"NroBoleto\":\"A-999\",\"Butaca\":\"3\",\"Nombre\":\"Nadie\",\"DNI\":\"1\"}");
                Assert.Contains("Boleto inválido", screen);
                Assert.Contains("El boleto A-999 no figura en la hoja de ruta del viaje 1520", screen);
                Assert.DoesNotContain("ic_add_luggage_ab", screen);

                // A reply without a result is shown as invalid, and leaves a queued code queued.
                app.Run("tap BtnClose");
                app.Server.Stop();
                app.Run("scan QR_CODE " + TicketSeat2, "tap BtnClose");
                using (new EmptyReplyServer())
                {
                    screen = app.Run("scan QR_CODE " + TicketSeat1);
                    Assert.Contains("Boleto inválido", screen);

                    screen = app.Run("tap BtnClose", "tab 3", "refresh ListViewQR");
                    Assert.Contains("1. <icon_warning>", screen);
                    Assert.DoesNotContain("(refreshing)", screen);
                }
            }
        }

        [Fact]
        public void DeniedCameraLeavesNoScannerUntilTheTabIsOpenedAgainThenTheRationaleComesFirst()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 2");
                Assert.Contains("Allow MimeRel to use the camera?", screen);

                screen = app.Run("answer Deny");
                Assert.DoesNotContain("camera zxing", screen);
                Assert.DoesNotContain("--- dialog", screen);

                screen = app.Run("tab 1", "tab 2");
                Assert.Contains("Se necesita permiso para usar la cámara", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("Allow MimeRel to use the camera?", screen);
                screen = app.Run("answer Allow");
                Assert.Contains("scanning QR_CODE, PDF_417", screen);
            }
        }

        [Fact]
        public void ScannedIdentityCardIsValidatedByDocumentAndShowsTheSeatFromTheRouteSheet()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                var screen = app.Run("scan PDF_417 " + DniSeat1);
                Assert.Contains("Boleto válido", screen);
                Assert.Contains("BUTACA: 1", screen);
                Assert.Contains("A-100231", screen);
                Assert.Contains("GARCIA LAURA", screen);
                Assert.Contains("30456789", screen);

                screen = app.Run("tap BtnClose");
                Assert.Contains("scanning QR_CODE, PDF_417", screen);
            }
        }

        [Fact]
        public void OtherCardLayoutPadsASevenDigitNumberAndAnUnreadableCardIsInvalid()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                var screen = app.Run("scan PDF_417 " + DniSeat4);
                Assert.Contains("Boleto válido", screen);
                Assert.Contains("FERNANDEZ ROSA", screen);
                Assert.Contains("07654321", screen);

                screen = app.Run("tap BtnClose", "scan PDF_417 GARCIA@LAURA");
                Assert.Contains("Boleto inválido", screen);
                Assert.Contains("DNI inválido", screen);
            }
        }

        [Fact]
        public void CnrtQrOpensItsPageAnyOtherHostIsIgnoredAndTheScannerGoesOn()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                var screen = app.Run("scan QR_CODE 3071-1520 https://www.cnrt.gob.ar/viaje/3071");
                Assert.Contains("another app: https://www.cnrt.gob.ar/viaje/3071", screen);

                screen = app.Run("back", "scan QR_CODE 1-2 https://www.example.com/viaje/1");
                Assert.Single(PhoneHost.OpenedUris);
                Assert.Contains("scanning QR_CODE, PDF_417", screen);

                screen = app.Run("scan QR_CODE 3071-1520 www.cnrt.gob.ar/viaje/3071");
                Assert.Contains("another app: http://www.cnrt.gob.ar/viaje/3071", screen);
                screen = app.Run("back");

                screen = app.Run("scan QR_CODE " + TicketSeat1);
                Assert.Contains("Boleto válido", screen);
            }
        }

        [Fact]
        public void OfflineScanIsQueuedInThePendingListAndABackgroundValidationIsScheduled()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                app.Server.Stop();
                var screen = app.Run("scan QR_CODE " + TicketSeat2);
                Assert.Contains("Validación pendiente", screen);
                Assert.Contains("No se pudo conectar. La validación se enviará más tarde", screen);
                Assert.NotEmpty(PhoneHost.ScheduledJobs);

                screen = app.Run("tap BtnClose", "tab 3");
                Assert.Contains("1. <icon_warning>", screen);
                Assert.Contains("Boleto: A-100232  Martin Lopez  <icon_refresh>", screen);
            }
        }

        [Fact]
        public void QueuedCodeIsValidatedAfterTheRefreshPeriodWhileThePendingListIsOpen()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                app.Server.Stop();
                app.Run("scan QR_CODE " + TicketSeat2, "tap BtnClose");
                using (ServerBack())
                {
                    var screen = app.Run("tab 3");
                    Assert.Contains("<icon_warning>", screen);

                    // "ScheduleQrValidation" starts the in-app run after AutoRefreshFrequency (15 s by default).
                    screen = app.Run("wait 17");
                    Assert.Contains("1. <icon_sucess>", screen);
                    Assert.Contains("<icon_show>", screen);
                }
            }
        }

        [Fact]
        public void ManualValidationAsksForBothFieldsThenValidatesAndClosesBothPages()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                var screen = app.Run("tap icon_keyboard", "tap BtnValidar");
                Assert.Contains("Especifique la serie del boleto", screen);
                screen = app.Run("answer Aceptar", "type FieldSecuencia a", "tap BtnValidar");
                Assert.Contains("Especifique el número de boleto", screen);

                screen = app.Run("answer Aceptar", "type FieldBoleto 100234", "tap BtnValidar");
                Assert.Contains("Boleto válido", screen);
                Assert.Contains("BUTACA: 4", screen);
                Assert.Contains("A-100234", screen);

                screen = app.Run("tap BtnClose");
                Assert.Contains("VBScannerPage", screen);
                Assert.Contains("scanning QR_CODE, PDF_417", screen);
            }
        }

        [Fact]
        public void ManualValidationWhileOfflineQueuesTheTicketAndReturnsToTheManualPage()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                app.Server.Stop();
                var screen = app.Run("tap icon_keyboard", "type FieldSecuencia a", "type FieldBoleto 100234", "tap BtnValidar");
                Assert.Contains("Validación pendiente", screen);

                screen = app.Run("tap BtnClose");
                Assert.Contains("ManualValidationPage", screen);
                Assert.Contains("[entry FieldSecuencia: A]", screen);

                screen = app.Run("tap ic_action_close", "tab 3");
                Assert.Contains("Boleto: A-100234", screen);
            }
        }

        [Fact]
        public void PendingListValidatesATappedCodeThenShowsItsResultAndDropsIt()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                app.Server.Stop();
                app.Run("scan QR_CODE " + TicketSeat2, "tap BtnClose", "scan PDF_417 " + DniSeat1, "tap BtnClose");
                using (ServerBack())
                {
                    var screen = app.Run("tab 3");
                    Assert.Contains("1. <icon_warning>", screen);
                    Assert.Contains("DNI: 30456789  LAURA GARCIA  <icon_refresh>", screen);

                    // The identity card goes through its stored scan.
                    screen = app.Run("row ListViewQR 1");
                    Assert.Contains("1. <icon_sucess>", screen);
                    Assert.Contains("DNI: 30456789  LAURA GARCIA  <icon_show>", screen);
                    Assert.Contains("2. <icon_warning>", screen);

                    screen = app.Run("row ListViewQR 1");
                    Assert.Contains("QrCodeValidatorPage", screen);
                    Assert.Contains("Boleto válido", screen);
                    Assert.Contains("GARCIA LAURA", screen);

                    screen = app.Run("tap BtnClose");
                    Assert.Contains("PendingQRListPage", screen);
                    Assert.DoesNotContain("LAURA GARCIA", screen);
                    Assert.Contains("Boleto: A-100232", screen);
                }
            }
        }

        [Fact]
        public void PullToRefreshValidatesEveryQueuedCodeAndAnEmptyListSaysSo()
        {
            using (var app = new AppSession())
            {
                var screen = OpenScanner(app);
                screen = app.Run("tab 3");
                Assert.Contains("No hay validaciones pendientes", screen);

                app.Run("tab 2");
                app.Server.Stop();
                app.Run("scan QR_CODE " + TicketSeat2, "tap BtnClose", "scan PDF_417 " + DniSeat4, "tap BtnClose",
                    "scan QR_CODE {\"NroBoleto\":\"A-999\",\"Nombre\":\"Nadie\",\"DNI\":\"1\"}", "tap BtnClose");
                // The newest entry is a card whose stored scan is gone: it is dropped and the rest go on.
                App.Database.SaveItem(new Data.Model.QrCode { DNI = "40111222", Nombre = "SIN", Apellido = "ESCANEO", FechaHoraEscaneo = DateTime.Now });
                using (ServerBack())
                {
                    screen = app.Run("tab 3", "refresh ListViewQR");
                    Assert.DoesNotContain("SIN ESCANEO", screen);
                    Assert.Contains("1. <icon_error>  ", screen);
                    Assert.Contains("2. <icon_sucess>  ", screen);
                    Assert.Contains("3. <icon_sucess>  ", screen);
                    Assert.DoesNotContain("icon_refresh", screen);
                    Assert.DoesNotContain("(refreshing)", screen);
                }
            }
        }

        [Fact]
        public void CodesQueuedBeforeAreValidatedASecondAfterTheTripOpens()
        {
            using (var app = new AppSession())
            {
                OpenScanner(app);
                app.Server.Stop();
                app.Run("scan PDF_417 " + DniSeat1, "tap BtnClose");
                using (ServerBack())
                {
                    app.Restart();
                    app.OpenTrip();
                    var screen = app.Run("tab 3");
                    Assert.Contains("DNI: 30456789", screen);

                    screen = app.Run("wait 2");
                    Assert.Contains("1. <icon_sucess>", screen);
                    Assert.Contains("<icon_show>", screen);
                }
            }
        }

        [Fact]
        public void OperatorSeesTheReadOnlyResultAndNothingIsSentOrQueued()
        {
            using (var app = new AppSession())
            {
                app.SignIn("22777888", "operador");
                app.Run("type txtDNI 30111222", "tap btnUser", "tap btnTravel", "tab 2", "answer Allow");
                // With the server gone, any attempt to send would queue the code.
                app.Server.Stop();

                var screen = app.Run("scan QR_CODE " + TicketSeat1);
                Assert.Contains("Lectura de QR correcta en modo solo lectura. No se validará contra el servidor.", screen);
                Assert.DoesNotContain("Validando", screen);

                screen = app.Run("tap BtnClose", "scan PDF_417 " + DniSeat1);
                Assert.Contains("modo solo lectura", screen);

                screen = app.Run("tap BtnClose", "tap icon_keyboard");
                Assert.Contains("[BtnValidar: Validar (disabled)]", screen);

                screen = app.Run("tap ic_action_close", "tab 3");
                Assert.Contains("No hay validaciones pendientes", screen);
                Assert.Empty(PhoneHost.ScheduledJobs);
            }
        }
    }
}
