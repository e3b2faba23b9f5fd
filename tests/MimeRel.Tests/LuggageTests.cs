using System;
using System.IO;
using System.Text.Json.Nodes;
using MimeRel.Server;
using Xamarin.Forms;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>Adding luggage by scanning and by hand, searching a tag, and what operators may not do.</summary>
    public class LuggageTests
    {
        /// <summary>
        /// Seat 2's ticket A-100232 on trip 1520, the trip OpenTrip opens.
        /// </summary>
        const string TicketQr = "{\"NroBoleto\":\"A-100232\",\"Butaca\":\"2\",\"Nombre\":\"Martin\",\"Apellido\":\"Lopez\",\"DNI\":\"25111333\",\"Viaje\":\"1520\",\"Origen\":\"Retiro\",\"Destino\":\"Rosario\",\"Empresa\":\"X\",\"FechaHora\":\"13/12/2026 10:00\",\"Serie\":\"A\",\"IdBoleto\":\"100232\"}";

        /// <summary>Validates seat 2's ticket on the scanner tab, then opens and refreshes the route sheet.</summary>
        static void ValidateSeatTwoAndOpenRouteSheet(AppSession app)
        {
            // Tab 2 is the ticket scanner and tab 4 the route sheet. Actualizar reloads the sheet,
            // so seat 2's row shows as validated.
            app.Run("tab 2", "answer Allow", "scan QR_CODE " + TicketQr, "tap BtnClose", "tab 4", "tap Actualizar");
        }

        [Fact]
        public void ScanningATagFromAValidTicketStoresItAsHandLuggage()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 2", "answer Allow", "scan QR_CODE " + TicketQr, "tap \"Agregar equipaje\"");
                Assert.Contains("LuggageScannerPage", screen);
                Assert.Contains("¿Qué tipo de equipaje?", screen);

                // The hand-luggage scanner takes DATA_MATRIX only. A QR code is turned away and
                // scanning goes on.
                screen = app.Run("tap BtnMano", "scan QR_CODE " + TicketQr);
                Assert.Contains("did not take the QR_CODE code", screen);
                Assert.Contains("scanning DATA_MATRIX", screen);

                screen = app.ScanTwice(ZXing.BarcodeFormat.DATA_MATRIX, "M2320001");
                Assert.Contains("Equipaje agregado. ¿Desea agregar otro?", screen);

                // Declining another tag goes back to the ticket validator.
                screen = app.Run("answer No");
                Assert.Contains("QrCodeValidatorPage", screen);

                screen = app.Run("tap BtnClose", "tab 4", "row ListRoadmap 2");
                Assert.Contains("De mano: M2320001 / Bodega: -", screen);
            }
        }

        [Fact]
        public void ScannerGoesOnAfterAnotherShowsARefusedTagAndCancelStepsBackOneLevel()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                ValidateSeatTwoAndOpenRouteSheet(app);
                app.Run("tap ListRoadmap/2/icon_luggage", "tap BtnBodega", "scan DATA_MATRIX B2320001");
                // Saying yes to another tag returns to the type choice with the camera closed.
                var screen = app.Run("answer Sí");
                Assert.Contains("[BtnBodega: Bodega]", screen);
                Assert.DoesNotContain("camera", screen);

                // Seat 1's hold tag belongs to another ticket: typed through the keyboard button.
                screen = app.Run("tap BtnMano", "tap BtnManualInput");
                Assert.DoesNotContain("camera", screen);
                // The server refuses a tag that belongs to another ticket.
                screen = app.Run("type FieldCode E1520001", "tap BtnAddLugagge");
                Assert.Contains("No se pudo agregar el equipaje", screen);

                // The first Cancel steps back from the scanner to the type choice. The next one
                // leaves to the route sheet.
                screen = app.Run("answer Aceptar", "tap BtnMano", "tap BtnCancelar");
                Assert.Contains("[BtnMano: De mano]", screen);
                Assert.DoesNotContain("camera", screen);

                screen = app.Run("tap BtnCancelar");
                Assert.Contains("RoadmapPage", screen);
                screen = app.Run("row ListRoadmap 2");
                // Only the accepted hold tag is stored.
                Assert.Contains("De mano: - / Bodega: B2320001", screen);
            }
        }

        [Fact]
        public void ScannerReportsALostServerAndReturnsToTheTypeChoice()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("tab 2", "answer Allow", "scan QR_CODE " + TicketQr, "tap \"Agregar equipaje\"", "tap BtnMano");
                // The server is stopped after the type is chosen, so only the add call fails.
                app.Server.Stop();

                var screen = app.Run("scan DATA_MATRIX M2320001");
                Assert.Contains("No se pudo conectar con el servidor", screen);
                Assert.Contains("[BtnBodega: Bodega]", screen);
                Assert.Contains("[BtnCancelar: Cancelar]", screen);
            }
        }

        [Fact]
        public void AddingByHandFromMoreOptionsStoresAHoldTagForATicketOfTheTrip()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 5", "tap BtnManualLuggage");
                Assert.Contains("ManualLuggageCreationPage", screen);

                // The series is typed lower-case. Option 2 of the type picker stores the tag as
                // hold luggage, and ticket B-200115 is seat 5's row.
                screen = app.Run("type FieldSecuencia b", "type FieldBoleto 200115", "pick SegTipoEquipaje 2",
                    "type FieldLuggage H5", "tap BtnAdd");
                Assert.Contains("Equipaje agregado", screen);
                // After a success only the luggage code is cleared, ready for the next tag.
                Assert.Contains("[entry FieldLuggage \"Código de equipaje\": ]", screen);

                screen = app.Run("answer Aceptar", "back", "tab 4", "row ListRoadmap 5");
                Assert.Contains("De mano: - / Bodega: H5", screen);
            }
        }

        [Fact]
        public void AddingByHandAlertsForEachEmptyFieldAndForATicketOfAnotherTrip()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("tab 5", "tap BtnManualLuggage");
                Assert.Contains("Especifique la serie del boleto", app.Run("tap BtnAdd"));

                // A full series (3 characters) moves the focus on to the ticket number.
                app.Run("answer Aceptar", "type FieldSecuencia ab");
                Assert.False(((VisualElement)app.Phone.Find("FieldBoleto")).IsFocused);
                app.Run("type FieldSecuencia abc");
                Assert.True(((VisualElement)app.Phone.Find("FieldBoleto")).IsFocused);

                // The fields are checked in order: series, ticket number, then luggage code.
                Assert.Contains("Especifique el número de boleto", app.Run("tap BtnAdd"));
                Assert.Contains("Ingrese el código del equipaje", app.Run("answer Aceptar", "type FieldBoleto 200115", "tap BtnAdd"));

                // C-300011 is a ticket of trip 1498, not of the open trip 1520.
                var screen = app.Run("answer Aceptar", "type FieldSecuencia c", "type FieldBoleto 300011", "type FieldLuggage H7", "tap BtnAdd");
                Assert.Contains("El boleto no pertenece a este viaje", screen);
                screen = app.Run("answer Aceptar");
                // After a refusal the fields keep their values so they can be corrected.
                Assert.Contains("[BtnAdd: Agregar]", screen);
                Assert.Contains("FieldLuggage \"Código de equipaje\": H7]", screen);
            }
        }

        [Fact]
        public void AddingByHandChecksTheStoredRouteSheetWhenTheServerSendsNone()
        {
            string seedFile = Path.Combine(Path.GetTempPath(), "mimerel-seed-" + Guid.NewGuid().ToString("N") + ".json");
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("tab 5", "tap BtnManualLuggage");

                // A server whose trips hold the same tickets, but which has no route sheet for trip 1520.
                var seed = JsonNode.Parse(File.ReadAllText(app.Server.SeedSource));
                foreach (var trip in seed["Trips"].AsArray())
                {
                    if ((string)trip["Viaje"] == "1520")
                        trip["Viaje"] = "1520R";
                }
                File.WriteAllText(seedFile, seed.ToJsonString());
                using (var other = ServerHost.Start(0, seedFile))
                {
                    Environment.SetEnvironmentVariable("MIMEREL_API_URL", other.BaseUrl);

                    // B-200115 is accepted and C-300011 refused, so the trip check falls back to
                    // the route sheet already stored on the phone.
                    var screen = app.Run("type FieldSecuencia b", "type FieldBoleto 200115", "type FieldLuggage H5", "tap BtnAdd");
                    Assert.Contains("Equipaje agregado", screen);

                    screen = app.Run("answer Aceptar", "type FieldSecuencia c", "type FieldBoleto 300011", "type FieldLuggage H6", "tap BtnAdd");
                    Assert.Contains("El boleto no pertenece a este viaje", screen);
                }
            }
            // Deleted only after both servers are disposed. A failed assertion skips the delete.
            File.Delete(seedFile);
        }

        [Fact]
        public void SearchingAScannedTagOpensItsPassengerWithTheTicketsLuggage()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 4", "tap ic_action_search", "answer Allow");
                Assert.Contains("SearchLuggagePage", screen);
                Assert.Contains("scanning CODE_128", screen);

                // A tag from seat 1's ticket opens that passenger with the ticket's luggage.
                screen = app.ScanTwice(ZXing.BarcodeFormat.CODE_128, "E1520001");
                Assert.Contains("PassengerInfoPage", screen);
                Assert.Contains("GARCIA, LAURA", screen);
                Assert.Contains("A-100231", screen);
                Assert.Contains("De mano: - / Bodega: E1520001", screen);
                // Back returns to the search page, not to the route sheet.
                Assert.Contains("SearchLuggagePage", app.Run("back"));
            }
        }

        [Fact]
        public void SearchingATypedUnknownTagSaysSoAndALostServerShowsTheConnectionError()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // With the camera denied, typing a code still works.
                app.Run("tab 4", "tap ic_action_search", "answer Deny");
                var screen = app.Run("tap BtnManualInput", "type FieldCode ZZZ999", "tap Buscar");
                Assert.Contains("PassengerInfoPage", screen);
                Assert.Contains("El pasajero no tiene equipaje", screen);

                screen = app.Run("back", "tap BtnManualInput", "type FieldCode E1520001");
                // The server is stopped after typing, so only the search itself fails.
                app.Server.Stop();
                screen = app.Run("tap Buscar");
                Assert.Contains("SearchLuggagePage", screen);
                Assert.Contains("No se pudo conectar con el servidor", screen);

                // The typed tag is there again for another search.
                screen = app.Run("answer Aceptar");
                Assert.Contains("[entry FieldCode: E1520001]", screen);
                // Closing the search returns to the route sheet.
                screen = app.Run("tap ic_action_close");
                Assert.Contains("RoadmapPage", screen);
            }
        }

        [Fact]
        public void OperatorsStoreNoLuggage()
        {
            using (var app = new AppSession())
            {
                // The driver validates seat 2, so its route-sheet row offers the luggage button.
                app.OpenTrip();
                ValidateSeatTwoAndOpenRouteSheet(app);
                // Both exits are confirmed before the operator signs in on the same phone.
                app.Run("tap icon_exit", "answer Sí", "tap icon_exit", "answer Sí");

                app.SignIn("22777888", "operador");
                app.Run("type txtDNI 30111222", "tap btnUser", "tap btnTravel");
                var screen = app.Run("tab 5", "tap BtnManualLuggage");
                // The operator's add button is disabled.
                Assert.Contains("[BtnAdd: Agregar (disabled)]", screen);

                screen = app.Run("back", "tab 4", "tap ListRoadmap/2/icon_luggage", "tap BtnMano", "tap BtnManualInput");
                Assert.Contains("[BtnAddLugagge: Agregar (disabled)]", screen);

                screen = app.Run("tap BtnCancelar", "tap BtnMano", "scan DATA_MATRIX M2320001");
                // A scan by the operator raises no dialog and stores nothing, as the route sheet
                // then shows.
                Assert.DoesNotContain("--- dialog", screen);
                screen = app.Run("tap Cerrar", "row ListRoadmap 2");
                Assert.DoesNotContain("M2320001", screen);
            }
        }
    }
}
