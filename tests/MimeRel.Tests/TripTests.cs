/*
 * Opens trip 1520 through AppSession.OpenTrip and works through its tab pages, asserting on the
 * returned screen text and on phone state in PhoneHost and the OneSignal tags. Row picks a
 * numbered list line out of the screen, and Hour turns a seed minute offset into the shown time.
 * ServerWithTrip stops the session's server, starts a new one from an edited copy of the seed and
 * points the app at it through MIMEREL_API_URL, so a test can change server data mid-session. Its
 * result is disposed in a using block around the steps that need the edited data, and Seat finds
 * the seat entry to edit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MimeRel.Server;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>Working a regular trip (1520): its tabs, stops, passengers, route sheet, CNRT, catering, more options and settings.</summary>
    public class TripTests
    {
        /// <summary>
        /// This QR is scanned in the route-sheet test to validate seat 1's ticket on trip 1520. It
        /// carries that seat's ticket number, document and trip.
        /// </summary>
        const string TicketQr = "{\"NroBoleto\":\"A-100231\",\"Butaca\":\"1\",\"Nombre\":\"Laura\",\"Apellido\":\"Garcia\",\"DNI\":\"30456789\",\"Viaje\":\"1520\",\"Origen\":\"Retiro\",\"Destino\":\"Córdoba\",\"Empresa\":\"X\",\"FechaHora\":\"13/12/2026 10:00\",\"Serie\":\"A\",\"IdBoleto\":\"100231\"}";

        /// <summary>The line of list row n on the screen.</summary>
        static string Row(string screen, int n)
        {
            // A row is found by its "n. " prefix after trimming leading spaces and '>' characters,
            // with any carriage return dropped. Null comes back when row n does not exist, which
            // tests use to check a list's length.
            return screen.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.TrimStart(' ', '>').StartsWith(n + ". ", StringComparison.Ordinal));
        }

        /// <summary>The seed's time "minutes" after the server started, as the stops list shows it.</summary>
        static string Hour(AppSession app, int minutes)
        {
            // Anchor is the server's start time, and the H format gives an unpadded 24-hour hour.
            // For example, an anchor of 10:05 with -120 minutes gives "8:05".
            return app.Server.Anchor.AddMinutes(minutes).ToString("H:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The server changes its data: the session's server stops and the app is pointed at a new
        /// server stand-in whose seed has trip 1520 edited.
        /// </summary>
        static RunningServer ServerWithTrip(AppSession app, Action<JsonNode> editTrip)
        {
            // A seed.json next to the test binaries is used ahead of the one embedded in the
            // server assembly.
            var beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
            string text;
            if (File.Exists(beside))
            {
                text = File.ReadAllText(beside);
            }
            else
            {
                using (var reader = new StreamReader(typeof(ServerHost).Assembly.GetManifestResourceStream("MimeRel.Server.seed.json")))
                    text = reader.ReadToEnd();
            }
            var seed = JsonNode.Parse(text);
            // editTrip changes the parsed tree in place, on the first trip whose Viaje is "1520".
            // First throws if there is no such trip.
            editTrip(seed["Trips"].AsArray().First(t => (string)t["Viaje"] == "1520"));
            // A new GUID in the name gives each call its own temporary file.
            var file = Path.Combine(Path.GetTempPath(), "mimerel-seed-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, seed.ToJsonString());

            app.Server.Stop();
            var server = ServerHost.Start(seedFile: file);
            // The app reads its server address from this variable, so later requests go to the new
            // server.
            Environment.SetEnvironmentVariable("MIMEREL_API_URL", server.BaseUrl);
            // The file is deleted right after Start, so Start has to read the seed before
            // returning.
            File.Delete(file);
            // The caller owns and disposes the returned server. The session's first server stays
            // stopped.
            return server;
        }

        static JsonNode Seat(JsonNode trip, int number)
        {
            // First throws if the trip has no seat with that number.
            return trip["Butacas"].AsArray().First(s => (int)s["Butaca"] == number);
        }

        // ---- the tabs ----

        [Fact]
        public void TabsSwitchActivatePagesAskBeforeLeavingAndOpenSettings()
        {
            using (var app = new AppSession())
            {
                // OpenTrip returns the Viajes tab. The five tabs are numbered and the current one
                // is starred.
                var screen = app.OpenTrip();
                Assert.Contains("=== Viajes | TravelListPage ===", screen);
                Assert.Contains("toolbar: [icon_settings] [icon_exit]", screen);
                Assert.Contains("tabs: *1 Viajes  2 Escanear  3 Validaciones  4 Hoja de ruta  5 Más", screen);

                // The scanner tab asks for camera permission when it is activated.
                screen = app.Run("tab 2");
                Assert.Contains("Allow MimeRel to use the camera?", screen);

                // Leaving the scanner deactivates it; coming back activates it again and asks anew.
                screen = app.Run("answer Deny", "tab 4");
                Assert.Contains("=== Hoja de ruta | RoadmapPage ===", screen);
                Assert.Contains("Hoja de ruta  1520", screen);
                screen = app.Run("tab 2");
                Assert.Contains("=== Escanear | VBScannerPage ===", screen);
                Assert.Contains("Se necesita permiso para usar la cámara", screen);
                // After a denial, the page first shows its own explanation alert and then the
                // system prompt again. Allowing starts the camera for QR and PDF417 codes.
                screen = app.Run("answer Aceptar", "answer Allow");
                Assert.Contains("[camera zxing: scanning QR_CODE, PDF_417]", screen);

                screen = app.Run("tap icon_settings");
                Assert.Contains("=== Configuración | SettingsPage ===", screen);
                // Closing settings returns to the tab it was opened from.
                screen = app.Run("tap ic_action_close");
                Assert.Contains("=== Escanear | VBScannerPage ===", screen);

                // Back on the trip's tabs asks before leaving. No keeps the scanner tab selected,
                // while Sí returns to the main page.
                screen = app.Run("back");
                Assert.Contains("¿Desea salir del viaje?", screen);
                screen = app.Run("answer No");
                Assert.Contains("tabs: 1 Viajes  *2 Escanear", screen);
                screen = app.Run("back", "answer Sí");
                Assert.Contains("NewMainPage", screen);
            }
        }

        [Fact]
        public void LeavingTheTripKeepsItWhileSigningOutOfItClearsIt()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("back", "answer Sí");
                // Leaving with back keeps the travelNumber tag. The session close from icon_exit
                // below removes it.
                Assert.Equal("1520", Com.OneSignal.OneSignal.Current.Tags["travelNumber"]);

                var screen = app.Run("tap btnTravel", "tap icon_exit");
                Assert.Contains("¿Desea cerrar la sesión del viaje?", screen);
                screen = app.Run("answer Sí");
                Assert.Contains("NewMainPage", screen);
                Assert.False(Com.OneSignal.OneSignal.Current.Tags.ContainsKey("travelNumber"));
            }
        }

        // ---- the stops ----

        [Fact]
        public void StopsShowTheirCountsNavigateWithWazeOrOfferItAndRefresh()
        {
            using (var app = new AppSession())
            {
                var screen = app.OpenTrip();
                Assert.Contains("Nro. de viaje  1520", screen);
                // Each stop row shows the seeded time from Hour, the stop name, the seats getting
                // off, and the passengers in, out and on board. The on-board count runs 3, then
                // 3+2-1=4, 4+0-1=3 and 3+0-3=0. Stop 3 has no navigate button.
                Assert.Equal("  1. <icon_show> | " + Hour(app, -120) + "  Retiro (Buenos Aires) | <icon_bus_in>  3  <icon_bus_out>  0  <icon_bus_total>  3 | [icon_navigate]", Row(screen, 1));
                Assert.Equal("  2. <icon_show> | " + Hour(app, 60) + "  Rosario | Bajan: 2 | <icon_bus_in>  2  <icon_bus_out>  1  <icon_bus_total>  4 | [icon_navigate]", Row(screen, 2));
                Assert.Equal("  3. <icon_show> | " + Hour(app, 180) + "  Villa María | Bajan: 5 | <icon_bus_in>  0  <icon_bus_out>  1  <icon_bus_total>  3", Row(screen, 3));
                Assert.Equal("  4. <icon_show> | " + Hour(app, 240) + "  Córdoba | Bajan: 1, 4, 7 | <icon_bus_in>  0  <icon_bus_out>  3  <icon_bus_total>  0 | [icon_navigate]", Row(screen, 4));

                // Waze is not installed: its installer is offered.
                screen = app.Run("tap ListViewTravel/2/icon_navigate");
                Assert.Contains("No hay una aplicación de navegación instalada. ¿Desea instalarla?", screen);
                // Answering Sí leaves for the app-store page of the navigation app.
                screen = app.Run("answer Sí");
                Assert.Contains("=== another app: market://details", screen);
                Assert.Contains("id=com.waze", screen);

                // Once the "waze" scheme is registered on PhoneHost, the same tap opens that
                // scheme with the stop's coordinates and navigate=yes.
                PhoneHost.InstalledSchemes.Add("waze");
                screen = app.Run("back", "tap ListViewTravel/2/icon_navigate");
                Assert.Contains("=== another app: waze:", screen);
                Assert.Contains("ll=-32.9468,-60.6393&navigate=yes", screen);

                // The server adds a stop; the refresh button brings it in, in its place.
                using (ServerWithTrip(app, trip => trip["Paradas"].AsArray().Add(new JsonObject { ["StopId"] = 105, ["Nombre"] = "Pilar", ["Min"] = -60 })))
                {
                    // The new stop's minute is -60, which lies between Retiro at -120 and Rosario
                    // at 60. It therefore becomes row 2 and the list grows to five rows. Nobody
                    // boards there, so the on-board count stays 3.
                    screen = app.Run("back", "tap Actualizar");
                    Assert.Contains("  Pilar | <icon_bus_in>  0  <icon_bus_out>  0  <icon_bus_total>  3", Row(screen, 2));
                    Assert.Contains("Rosario", Row(screen, 3));
                    Assert.Null(Row(screen, 6));
                }
            }
        }

        // ---- the passengers of a stop ----

        [Fact]
        public void StopPassengersOpenTheirDetailWithLuggage()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Tapping stop 1 lists its passengers. Seat 1 carries a warning icon and seat 2
                // shows its remarks.
                var screen = app.Run("row ListViewTravel 1");
                Assert.Contains("=== Pasajeros | TravelStepDetailPage ===", screen);
                Assert.Contains("Retiro (Buenos Aires)", screen);
                Assert.Contains("<icon_bus_in>  Butaca  1  Boleto  A-100231  <icon_warning>", Row(screen, 1));
                Assert.Contains("Butaca  2  Boleto  A-100232  Observaciones  Viaja con mascota en bodega", Row(screen, 2));
                Assert.Contains("Butaca  5  Boleto  B-200115", Row(screen, 3));
                Assert.Null(Row(screen, 4));

                screen = app.Run("row ListPassengers 1");
                Assert.Contains("=== Detalle del pasajero | PassengerInfoPage ===", screen);
                Assert.Contains("Butaca  1  Boleto  A-100231", screen);
                Assert.Contains("Nombre  GARCIA, LAURA", screen);
                Assert.Contains("Destino  Córdoba", screen);
                // The luggage line shows no hand luggage and one hold tag.
                Assert.Contains("De mano: - / Bodega: E1520001", screen);
            }
        }

        [Fact]
        public void PassengerDetailOfflineUsesTheStoredRouteSheetWithoutLuggage()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Run("row ListViewTravel 1");
                // Stopping the server after the stop has loaded makes the passenger detail use the
                // route sheet stored on the phone. That sheet has catering but no luggage.
                app.Server.Stop();

                var screen = app.Run("row ListPassengers 1");
                Assert.Contains("Nombre  GARCIA, LAURA", screen);
                Assert.Contains("Catering  Cena", screen);
                Assert.DoesNotContain("E1520001", screen);
                Assert.DoesNotContain("Equipaje", screen);
            }
        }

        [Fact]
        public void StopWithoutPassengersSaysSo()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                // Diego now travels to Córdoba, so nobody gets on or off at Villa María.
                using (ServerWithTrip(app, trip => Seat(trip, 5)["Baja"] = 104))
                {
                    // The edited seed applies when the stop is opened. The page then shows the
                    // empty message instead of a ListPassengers list.
                    var screen = app.Run("row ListViewTravel 3");
                    Assert.Contains("Villa María", screen);
                    Assert.Contains("No se encontraron pasajeros", screen);
                    Assert.DoesNotContain("list ListPassengers", screen);
                }
            }
        }

        // ---- the route sheet ----

        [Fact]
        public void RouteSheetTogglesRowsAndOpensLuggageSearchAndCnrt()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 4");
                Assert.Contains("[BtnCNRT: <icon_qr_cnrt>]  Hoja de ruta  1520  [Actualizar]", screen);
                // Every seat from 1 to 8 gets a row, empty seats included, and rows start
                // collapsed ending in "Ver más".
                Assert.Equal("  1. Butaca  1  Boleto  A-100231 | Documento  30456789  Nombre  GARCIA, LAURA | Ver más", Row(screen, 1));
                Assert.Equal("  3. Butaca  3  Butaca vacía", Row(screen, 3));
                Assert.Equal("  8. Butaca  8  Butaca vacía", Row(screen, 8));

                // Tapping a row expands it with email and luggage, and tapping it again collapses
                // it.
                screen = app.Run("row ListRoadmap 1");
                Assert.Contains("Email  laura.garcia@correo.com.ar", Row(screen, 1));
                Assert.Contains("Equipaje | De mano: - / Bodega: E1520001", Row(screen, 1));
                Assert.DoesNotContain("Ver más", Row(screen, 1));
                screen = app.Run("row ListRoadmap 1");
                Assert.EndsWith("| Ver más", Row(screen, 1));

                // Once Laura's ticket is validated, a pull refresh shows her validation and luggage button.
                app.Run("tab 2", "answer Allow", "scan QR_CODE " + TicketQr, "tap BtnClose", "tab 4");
                // After the scan, a pull refresh reloads the sheet, and seat 1 then shows the
                // luggage button and the validation icon.
                screen = app.Run("refresh ListRoadmap");
                Assert.Contains("GARCIA, LAURA  [icon_luggage]  <icon_circle_qr>", Row(screen, 1));

                screen = app.Run("tap ListRoadmap/1/icon_luggage");
                Assert.Contains("=== Agregar equipaje | LuggageScannerPage ===", screen);
                // Cerrar leaves the luggage scanner, and the search icon opens the luggage search.
                // Closing that brings back the sheet for the CNRT button.
                screen = app.Run("tap Cerrar", "tap ic_action_search");
                Assert.Contains("SearchLuggagePage", screen);
                screen = app.Run("tap ic_action_close", "tap BtnCNRT");
                Assert.Contains("CNRTViewerPage", screen);
            }
        }

        // ---- CNRT ----

        [Fact]
        public void CnrtShowsTheTripsCodeAndItsButtonBringsTheScanner()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 4", "tap BtnCNRT");
                Assert.Contains("=== CNRT | CNRTViewerPage ===", screen);
                // The CNRT code and its image come from the trip's Cnrt record, which the next
                // test removes.
                Assert.Contains("Lista de pasajeros  CNRT-2024-0152043", screen);
                Assert.Contains("<https://www.cnrt.gob.ar/qr/viaje/CNRT-2024-0152043.png>", screen);

                // The button switches to the scanner tab, which asks for the camera as on any
                // first activation.
                screen = app.Run("tap \"Leer QR CNRT\"");
                Assert.Contains("=== Escanear | VBScannerPage ===", screen);
                Assert.Contains("tabs: 1 Viajes  *2 Escanear", screen);
                Assert.Contains("Allow MimeRel to use the camera?", screen);
            }
        }

        [Fact]
        public void CnrtWithoutRecordShowsTheServersMessageAndWithoutServerTheConnectionError()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                using (var server = ServerWithTrip(app, trip => trip.AsObject().Remove("Cnrt")))
                {
                    var screen = app.Run("tab 4", "tap BtnCNRT");
                    // Without the Cnrt record, the page shows the server's message and offers no
                    // scan button.
                    Assert.Contains("El viaje 1520 no tiene registro CNRT", screen);
                    Assert.DoesNotContain("Leer QR CNRT", screen);

                    // Stopping the edited server makes the page give the connection error instead
                    // of a passenger list.
                    server.Stop();
                    screen = app.Run("back", "tap BtnCNRT");
                    Assert.Contains("No se pudo conectar con el servidor", screen);
                    Assert.DoesNotContain("Lista de pasajeros", screen);
                }
            }
        }

        // ---- catering ----

        [Fact]
        public void CateringListsTogglesDetailsAndRefreshes()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 5", "tap BtnCatering");
                Assert.Contains("=== Catering | CateringPage ===", screen);
                Assert.Contains("Catering  1520  [Actualizar]", screen);
                // Counts are per catering service across the trip's seats: three regular dinners
                // and two vegetarian ones.
                Assert.Contains("Servicio  Cena | Cantidad  3", Row(screen, 1));
                Assert.Contains("Servicio  Cena vegetariana | Cantidad  2", Row(screen, 2));

                // Tapping a row expands it with where the meal is served and supplied, while the
                // other rows stay collapsed.
                screen = app.Run("row ListCatering 1");
                Assert.Contains("Localidad donde se sirve | Rosario | Localidad de suministro | Retiro (Buenos Aires)", Row(screen, 1));
                Assert.EndsWith("| Ver más", Row(screen, 2));
                screen = app.Run("row ListCatering 1");
                Assert.EndsWith("| Ver más", Row(screen, 1));

                // Diego changes to the regular dinner on the server; the refresh counts him there.
                using (ServerWithTrip(app, trip => Seat(trip, 5)["Catering"] = "Cena"))
                {
                    // Moving seat 5 from vegetarian to regular shifts one count: 3+1=4 and 2-1=1.
                    screen = app.Run("tap Actualizar");
                    Assert.Contains("Servicio  Cena | Cantidad  4", Row(screen, 1));
                    Assert.Contains("Servicio  Cena vegetariana | Cantidad  1", Row(screen, 2));
                }
            }
        }

        [Fact]
        public void WithoutTheServerTheTripPagesShowTheConnectionError()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                app.Server.Stop();

                // Opening a stop offline still shows its name, with the connection error in place
                // of passengers.
                var screen = app.Run("row ListViewTravel 2");
                Assert.Contains("Rosario", screen);
                Assert.Contains("No se pudo conectar con el servidor", screen);

                // A pull refresh of the stop list gives its own message. After the alert is
                // answered, the list keeps the rows it already had.
                screen = app.Run("back", "refresh ListViewTravel");
                Assert.Contains("No se pudo obtener el viaje. Verifique la conexión", screen);
                Assert.Contains("Rosario", Row(app.Run("answer Aceptar"), 2));

                // The route sheet and catering also keep their last rows once the connection alert
                // is answered.
                screen = app.Run("tab 4", "tap Actualizar");
                Assert.Contains("No se pudo conectar con el servidor", screen);
                Assert.Contains("GARCIA, LAURA", Row(app.Run("answer Aceptar"), 1));

                screen = app.Run("tab 5", "tap BtnCatering", "refresh ListCatering");
                Assert.Contains("No se pudo conectar con el servidor", screen);
                Assert.Contains("Cantidad  3", Row(app.Run("answer Aceptar"), 1));
            }
        }

        // ---- more options ----

        [Fact]
        public void MoreOptionsOpensEachPageItLists()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tab 5");
                Assert.Contains("[BtnCatering: Catering]", screen);

                // Each button opens its page, and back returns to MoreOptionsPage before the next
                // tap.
                Assert.Contains("=== Catering | CateringPage ===", app.Run("tap BtnCatering"));
                Assert.Contains("=== Carga manual de equipaje | ManualLuggageCreationPage ===", app.Run("back", "tap BtnManualLuggage"));
                screen = app.Run("back", "tap BtnPhones");
                Assert.Contains("=== Teléfonos útiles | PhonesPage ===", screen);
                Assert.Contains("Central de tráfico", screen);
                Assert.Contains("=== Mensajes | MessagesPage ===", app.Run("back", "tap BtnMessages"));
                Assert.Contains("HelpPage", app.Run("back", "tap BtnHelp"));
                Assert.Contains("=== Más | MoreOptionsPage ===", app.Run("back"));
            }
        }

        // ---- settings ----

        [Fact]
        public void SettingsSaveBackgroundValidationAndWarnWhileTheCameraIsNotAllowed()
        {
            using (var app = new AppSession())
            {
                app.OpenTrip();
                var screen = app.Run("tap icon_settings");
                // Background refresh starts on, and the camera warning shows because no permission
                // has been given in this session.
                Assert.Contains("[switch ChkEnableBackgroundRefresh: on]", screen);
                Assert.Contains("Sin permiso de cámara no se pueden escanear boletos", screen);
                Assert.Contains("[Activar]", screen);

                // Turning it off disables the frequency picker and leaves no scheduled job.
                screen = app.Run("toggle ChkEnableBackgroundRefresh");
                Assert.Contains("[picker PickerFrecuency: 15] (disabled)", screen);
                Assert.Empty(PhoneHost.ScheduledJobs);

                // Turning it back on and picking option 3 schedules exactly one SyncJob. The
                // picker then reads 45 where it read 15 before.
                app.Run("toggle ChkEnableBackgroundRefresh", "pick PickerFrecuency 3");
                Assert.Single(PhoneHost.ScheduledJobs, j => j.Service == typeof(MimeRel.Droid.Service.SyncJob));

                // Allowing the camera on the scanner tab removes the warning, and the chosen
                // settings survive closing and reopening.
                screen = app.Run("tap ic_action_close", "tab 2", "answer Allow", "tap icon_settings");
                Assert.Contains("[switch ChkEnableBackgroundRefresh: on]", screen);
                Assert.Contains("[picker PickerFrecuency: 45]", screen);
                Assert.DoesNotContain("Sin permiso de cámara", screen);

                // Turning it off again shows the switch off and clears the scheduled job.
                screen = app.Run("toggle ChkEnableBackgroundRefresh", "tap ic_action_close", "tap icon_settings");
                Assert.Contains("[switch ChkEnableBackgroundRefresh: off]", screen);
                Assert.Empty(PhoneHost.ScheduledJobs);
            }
        }
    }
}
