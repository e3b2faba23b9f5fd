/*
 * Exercises the vehicle checklist and the fault-report ("novedades") pages through AppSession
 * scripts, asserting on the rendered screen text. The helpers chain: OpenNews signs in, PickTrip
 * selects a trip by number, and Settle waits out the news pages' busy mask. AddReport and
 * SendChecklistOf512 replay fixed tap sequences. Tests cover answering and sending checklists,
 * fixing failed points, adding and removing reports, sending once a trip has arrived, read-only
 * views for other drivers and operators, and the alerts shown with the server stopped.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>
    /// The vehicle checklist and the fault reports, opened from the trip selection page.
    /// Seed: trip 1520 (running) has buses 512 (no checklist) and 547 (checklist by 1002, point 2
    /// failed, point 5 solved); trip 1498 (arrived) has buses 388 and 547; trip 1604 has no bus.
    /// </summary>
    public class ChecklistTests
    {
        /// <summary>
        /// Alert shown when a checklist is sent with unanswered points.
        /// </summary>
        const string Incomplete = "Complete todos los puntos del checklist antes de enviarlo";
        /// <summary>
        /// Alert shown when a repair is declined or cannot be stored.
        /// </summary>
        const string FixNot = "No se pudo registrar la reparación del punto";

        /// <summary>
        /// The news pages keep their busy mask for two half-second pauses of their own; lets those
        /// timers run until the mask is gone (at most a few seconds).
        /// </summary>
        static string Settle(AppSession app, string screen)
        {
            // Up to 40 pauses of 0.1 s, so at most about 4 s. It stops as soon as "(busy" is gone
            // from the screen text.
            for (int i = 0; i < 40 && screen.Contains("(busy"); i++)
                screen = app.Run("wait 0.1");
            return screen;
        }

        /// <summary>Picks a trip by its number on the trip selection page.</summary>
        static string PickTrip(AppSession app, string trip)
        {
            // Reads the picker option index that precedes the trip number in the screen text.
            // Options appear as "index trip - ..." after "options: " or "| ".
            var option = Regex.Match(app.Run(), @"(?:options: |\| )(\d+) " + trip + " - ").Groups[1].Value;
            return app.Run("pick pickViaje " + option);
        }

        static string OpenNews(AppSession app, string trip)
        {
            app.SignIn();
            PickTrip(app, trip);
            // The news page opens busy, so the screen is settled before it is returned.
            return Settle(app, app.Run("tap btnNews"));
        }

        static string AddReport(AppSession app, int sector, string text)
        {
            // Picks the sector by index, types the text and confirms, then waits for the list to
            // reload.
            return Settle(app, app.Run("tap btnOpenAdd", "pick pickSectores " + sector, "type edtText " + text, "tap Aceptar"));
        }

        /// <summary>Answers the five points of bus 512 (point 2 failed) and sends them.</summary>
        static string SendChecklistOf512(AppSession app)
        {
            app.SignIn();
            // Point 2 is tapped twice, so it ends as a failure. Every other point is tapped once
            // and ends as passed.
            return app.Run("tap btnCheckList", "tap itms/1/chkNA", "tap itms/2/chkNA", "tap itms/2/chkNA",
                "tap itms/3/chkNA", "tap itms/4/chkNA", "tap itms/5/chkNA", "tap btnSend");
        }

        [Fact]
        public void NewChecklistIsAnsweredByTapsSentAndItsAuthorFixesTheFailedPoint()
        {
            using (var app = new AppSession())
            {
                app.SignIn();
                var screen = app.Run("tap btnCheckList");
                // The first bus has no checklist yet, so every point starts as n/a.
                Assert.Contains("[picker pickCoches: 512 - AB123CD]", screen);
                Assert.Contains("1. Luces y señalización | [chkNA: na]", screen);
                Assert.Contains("5. Limpieza interior y baños | [chkNA: na]", screen);

                // After another driver's checklist, a bus with none shows the signed-in driver again.
                Assert.Contains("CARLOS GOMEZ", app.Run("pick pickCoches 2"));
                // Back on the first bus, only the signed-in driver's name is shown.
                screen = app.Run("pick pickCoches 1");
                Assert.Contains("JUAN PEREZ", screen);
                Assert.DoesNotContain("CARLOS GOMEZ", screen);

                // n/a -> yes -> no -> n/a
                Assert.Contains("3. Frenos | [chkNA: check]", app.Run("tap itms/3/chkNA"));
                Assert.Contains("3. Frenos | [chkNA: uncheck]", app.Run("tap itms/3/chkNA"));
                Assert.Contains("3. Frenos | [chkNA: na]", app.Run("tap itms/3/chkNA"));

                // With only point 1 answered, sending is refused with the incomplete alert.
                screen = app.Run("tap itms/1/chkNA", "tap btnSend");
                Assert.Contains(Incomplete, screen);
                app.Run("answer Aceptar");

                // Point 2 goes to failed with two taps, and points 3 to 5 pass.
                screen = app.Run("tap itms/2/chkNA", "tap itms/2/chkNA", "tap itms/3/chkNA", "tap itms/4/chkNA",
                    "tap itms/5/chkNA", "tap btnSend");
                // Reloaded from the server: stored, read-only, no send button, its author may fix.
                Assert.DoesNotContain("--- dialog", screen);
                Assert.DoesNotContain("btnSend", screen);
                Assert.Contains("JUAN PEREZ", screen);
                Assert.Contains("1. Luces y señalización | [chkNA: check]", screen);
                // The failed point offers its author an enabled fix button.
                Assert.Contains("2. Neumáticos y auxilio | [chkNA: uncheck] | [imgBtn: fix]", screen);
                Assert.Contains("3. Frenos | [chkNA: check]", screen);

                screen = app.Run("tap itms/2/imgBtn");
                Assert.Contains("¿Confirma que el punto fue reparado?", screen);
                screen = app.Run("answer Sí");
                // Confirming the repair disables the fix button, marking the point solved.
                Assert.Contains("2. Neumáticos y auxilio | [imgBtn: fix (disabled)]", screen);

                // The server keeps the point solved.
                screen = app.Run("pick pickCoches 2", "pick pickCoches 1");
                Assert.Contains("2. Neumáticos y auxilio | [imgBtn: fix (disabled)]", screen);
            }
        }

        [Fact]
        public void TripWithoutBusesShowsTheNoVehicleAlertForChecklistAndNews()
        {
            using (var app = new AppSession())
            {
                app.SignIn();
                // Trip 1604 has no bus assigned.
                var screen = PickTrip(app, "1604");
                Assert.Contains("[picker pickViaje: 1604", screen);

                // Both buttons show the same alert, and dismissing it returns to NewMainPage.
                foreach (var button in new[] { "btnCheckList", "btnNews" })
                {
                    screen = app.Run("tap " + button);
                    Assert.Contains("El viaje no tiene un vehículo asociado", screen);
                    screen = app.Run("answer Aceptar");
                    Assert.Contains("NewMainPage", screen);
                }
            }
        }

        [Fact]
        public void FaultReportsAreCheckedListedRemovedAndSentOnceTheTripHasArrived()
        {
            using (var app = new AppSession())
            {
                // Trip 1498 has arrived, and its first bus starts with no reports.
                var screen = OpenNews(app, "1498");
                Assert.Contains("[picker pickCoches: 388 - AA987ZZ]", screen);
                Assert.Contains("Sin novedades", screen);

                // Accepting with no sector chosen is refused first.
                screen = app.Run("tap btnOpenAdd", "tap Aceptar");
                Assert.Contains("Seleccione un sector", screen);
                // "corto" is shorter than the 10-character minimum.
                screen = app.Run("answer Aceptar", "pick pickSectores 2", "type edtText corto", "tap Aceptar");
                Assert.Contains("La novedad debe tener al menos 10 caracteres", screen);
                screen = Settle(app, app.Run("answer Aceptar", "type edtText puerta trasera no cierra", "tap Aceptar"));
                // Report text is listed in upper case under its sector.
                Assert.Contains("1. CARROCERÍA | PUERTA TRASERA NO CIERRA | [imgBtn: uncheck]", screen);

                screen = AddReport(app, 3, "luz de lectura 12 quemada");
                Assert.Contains("2. ELECTRICIDAD | LUZ DE LECTURA 12 QUEMADA", screen);

                // Removing row 1 renumbers the remaining report as row 1.
                screen = Settle(app, app.Run("tap itms/1/imgBtn"));
                Assert.Contains("1. ELECTRICIDAD | LUZ DE LECTURA 12 QUEMADA", screen);
                Assert.DoesNotContain("PUERTA TRASERA", screen);

                screen = app.Run("tap btnSend");
                Assert.Contains("Novedad enviada", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("Novedades enviadas", screen);
                // After sending, the add and send buttons are gone.
                Assert.DoesNotContain("btnOpenAdd", screen);
                Assert.DoesNotContain("btnSend", screen);

                // The server has the row that was left, and the page stays "sent".
                screen = app.Run("tap btnOpenOld");
                Assert.Contains("1. ELECTRICIDAD |", screen);
                Assert.Contains("| LUZ DE LECTURA 12 QUEMADA", screen);
                Assert.DoesNotContain("PUERTA TRASERA", screen);
                // Going back to the trip selection and reopening news still shows the page as
                // sent.
                screen = Settle(app, app.Run("back", "back", "tap btnNews"));
                Assert.Contains("Novedades enviadas", screen);

                // The other bus of the trip was not sent: reports can be added for it.
                screen = Settle(app, app.Run("pick pickCoches 2"));
                Assert.Contains("Sin novedades", screen);
                Assert.Contains("[btnOpenAdd: Agregar novedad]", screen);
            }
        }

        [Fact]
        public void EarlierReportsOfTheBusMarkTheDriversOwnAndReload()
        {
            using (var app = new AppSession())
            {
                OpenNews(app, "1520");
                var screen = app.Run("tap btnOpenOld");
                Assert.Contains("Novedades anteriores | NewsOldPage", screen);
                Assert.Contains("512 - AB123CD", screen);
                Assert.Contains("1. LIMPIEZA |", screen);
                Assert.Contains("| BAÑO DE PLANTA BAJA SIN AGUA", screen);
                Assert.Contains("2. AIRE ACONDICIONADO |", screen);
                // Row 1 is the signed-in driver's (1001), row 2 another driver's (1002).
                Assert.Equal(Color.LightGreen, ((Frame)app.Phone.Find("itms/1/F3")).BackgroundColor);
                Assert.NotEqual(Color.LightGreen, ((Frame)app.Phone.Find("itms/2/F3")).BackgroundColor);

                // Another driver's phone reports on the bus meanwhile.
                using (var http = new HttpClient())
                {
                    // Posts a report straight to the server as driver 1002 for the same bus, dated
                    // today at 23:59. The reload below lists it first.
                    var body = "{\"Usuario\":\"1002\",\"Viaje\":\"900152\",\"Dominio\":\"AB123CD\",\"Fecha\":\""
                        + DateTime.Now.ToString("dd/MM/yyyy") + "\",\"Hora\":\"23:59\",\"Row\":[{\"Sector\":\"0007\",\"Texto\":\"AUXILIO DESINFLADO\"}]}";
                    var reply = http.Send(new HttpRequestMessage(HttpMethod.Post, app.Server.BaseUrl.TrimEnd('/') + "/api/novedades")
                    {
                        Content = new StringContent(body, Encoding.UTF8, "application/json")
                    });
                    Assert.True(reply.IsSuccessStatusCode);
                }
                screen = app.Run("tap btnReload");
                Assert.Contains("1. GOMERÍA |", screen);
                Assert.Contains("| AUXILIO DESINFLADO", screen);
                Assert.Contains("2. LIMPIEZA |", screen);
            }
        }

        [Fact]
        public void OperatorSeesChecklistAndNewsReadOnly()
        {
            using (var app = new AppSession())
            {
                app.SignIn("22777888", "operador");
                // The operator types a driver's DNI and taps btnUser to act for that driver. The
                // header then shows the operator's DNI with that driver's name.
                var screen = app.Run("type txtDNI 30111222", "tap btnUser");
                Assert.Contains("(22777888) JUAN PEREZ", screen);

                screen = app.Run("tap btnCheckList", "tap itms/1/chkNA");
                // For the operator, a tap leaves the point at n/a and sending stays disabled.
                Assert.Contains("1. Luces y señalización | [chkNA: na]", screen);
                Assert.Contains("[btnSend: Enviar (disabled)]", screen);

                app.Run("back");
                PickTrip(app, "1498");
                screen = Settle(app, app.Run("tap btnNews"));
                // On an arrived trip the operator still cannot add or send reports, but can open
                // the earlier ones.
                Assert.Contains("[btnOpenAdd: Agregar novedad (disabled)]", screen);
                Assert.Contains("[btnSendNoNews: Enviar sin novedades (disabled)]", screen);
                Assert.Contains("[btnOpenOld: Novedades anteriores]", screen);
            }
        }

        [Fact]
        public void AnotherDriversChecklistIsReadOnlyWithItsAuthorAndNoFix()
        {
            using (var app = new AppSession())
            {
                app.SignIn();
                // The second bus carries another driver's checklist. The tap on point 1 leaves its
                // stored answer unchanged.
                var screen = app.Run("tap btnCheckList", "pick pickCoches 2", "tap itms/1/chkNA");
                Assert.Contains("CARLOS GOMEZ", screen);
                Assert.Contains("1. Luces y señalización | [chkNA: check]", screen);
                Assert.Contains("2. Neumáticos y auxilio | [chkNA: uncheck]", screen);
                Assert.DoesNotContain("[imgBtn: fix]", screen);
                // No fix button is enabled. The point already solved shows a disabled one.
                Assert.Contains("5. Limpieza interior y baños | [imgBtn: fix (disabled)]", screen);
                Assert.DoesNotContain("btnSend", screen);
            }
        }

        [Fact]
        public void DeclinedOrRefusedFixLeavesThePointToFix()
        {
            using (var app = new AppSession())
            {
                SendChecklistOf512(app);
                // Declining the confirmation is treated like a failed repair: alert shown, fix
                // button kept.
                var screen = app.Run("tap itms/2/imgBtn", "answer No");
                Assert.Contains(FixNot, screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("2. Neumáticos y auxilio | [chkNA: uncheck] | [imgBtn: fix]", screen);

                app.Server.Stop();
                // With the server stopped, a confirmed repair also fails and the point stays to
                // fix.
                screen = app.Run("tap itms/2/imgBtn", "answer Sí");
                Assert.Contains(FixNot, screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("2. Neumáticos y auxilio | [chkNA: uncheck] | [imgBtn: fix]", screen);
            }
        }

        [Fact]
        public void ChecklistSentWithoutServerShowsTheAlertAndKeepsTheAnswers()
        {
            using (var app = new AppSession())
            {
                app.SignIn();
                app.Run("tap btnCheckList", "tap itms/1/chkNA", "tap itms/2/chkNA", "tap itms/3/chkNA",
                    "tap itms/4/chkNA", "tap itms/5/chkNA");
                app.Server.Stop();
                // Sending with the server stopped shows an alert, and the answers and send button
                // are kept.
                var screen = app.Run("tap btnSend");
                Assert.Contains("No se encontró el checklist de la unidad", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("5. Limpieza interior y baños | [chkNA: check]", screen);
                Assert.Contains("[btnSend: Enviar]", screen);
            }
        }

        [Fact]
        public void ReportRowsAreKeptPerBusAcrossRestartsAndWaitForTheArrival()
        {
            using (var app = new AppSession())
            {
                OpenNews(app, "1520");
                var screen = AddReport(app, 1, "no enfria el aire");
                Assert.Contains("1. AIRE ACONDICIONADO | NO ENFRIA EL AIRE", screen);
                // Trip 1520 is still running.
                Assert.Contains("[btnSend: Enviar (disabled)]", screen);

                // Rows are kept per bus: the second bus shows none of the first bus's rows.
                screen = Settle(app, app.Run("pick pickCoches 2"));
                Assert.Contains("Sin novedades", screen);
                Assert.Contains("[btnSendNoNews: Enviar sin novedades (disabled)]", screen);
                Assert.DoesNotContain("NO ENFRIA", screen);

                // Restart keeps the data folder, so the unsent row is still there after reopening.
                app.Restart();
                screen = OpenNews(app, "1520");
                Assert.Contains("1. AIRE ACONDICIONADO | NO ENFRIA EL AIRE", screen);
            }
        }

        [Fact]
        public void NoNewsSendsTheSingleSinnRow()
        {
            using (var app = new AppSession())
            {
                OpenNews(app, "1498");
                var screen = app.Run("tap btnSendNoNews");
                Assert.Contains("Novedad enviada", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("Novedades enviadas", screen);
                screen = app.Run("tap btnOpenOld");
                Assert.Contains("1. SIN NOVEDAD |", screen);
                // No second row exists, so sending with no news stores a single row.
                Assert.DoesNotContain("  2. ", screen);
            }
        }

        [Fact]
        public void ReportsWithoutServerShowTheFailureAlertsAndKeepTheRows()
        {
            using (var app = new AppSession())
            {
                OpenNews(app, "1498");
                AddReport(app, 5, "ruido en la caja de cambios");
                // The row is added first. The server is stopped only for sending and for reading
                // the earlier reports.
                app.Server.Stop();

                var screen = app.Run("tap btnSend");
                Assert.Contains("No se pudo enviar la novedad", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("1. MECÁNICA | RUIDO EN LA CAJA DE CAMBIOS", screen);
                Assert.Contains("[btnOpenAdd: Agregar novedad]", screen);

                screen = app.Run("tap btnOpenOld");
                Assert.Contains("No se pudieron actualizar las novedades", screen);
            }
        }
    }
}
