/*
 * Drives the app through AppSession, whose Run takes script commands such as type, tap, toggle,
 * answer and pick and returns the resulting screen as text, then asserts on that text for sign-in,
 * password change and reset, support users, trip choice and sign-out. Each test opens its own
 * session in a using block, so the app and its server are disposed when the test ends. Option
 * reads a picker option's number out of the screen, so tests can pick a trip by its number rather
 * than by position. Some checks read shared static state directly: App.Database and the OneSignal
 * tags.
 */
using System;
using System.Text.RegularExpressions;
using MimeRel.Data.Model;
using Xamarin.Forms;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>Signing in, choosing a trip and signing out, from the app's start against the server stand-in.</summary>
    public class SignInTests
    {
        /// <summary>The number of the trip picker's option for trip number "trip".</summary>
        static string Option(string screen, string trip)
        {
            // The option number comes after either "options: " or "| ", then a space, the escaped
            // trip number and " - ". For example, in "options: 1 1520 - … | 2 1498 - …" with trip
            // "1498", group 1 is "2". Escaping keeps a trip like OV3071 matched literally.
            var match = Regex.Match(screen, @"(?:options: |\| )(\d+) " + Regex.Escape(trip) + " - ");
            // When the match fails, the whole screen goes into the message, so the failure shows
            // which trips the picker did list.
            Assert.True(match.Success, trip + " is not among the trips:\n" + screen);
            return match.Groups[1].Value;
        }

        /// <summary>Signs the driver who must change his password in with a new one.</summary>
        static string SignInWithChangedPassword(AppSession app)
        {
            // Signing in with these credentials leads to ChangePasswordPage, so both new-password
            // fields get the same value before confirming. Confirming returns to sign-in with the
            // DNI kept, which is why only the password is typed afterwards.
            app.SignIn("28333444", "inicio");
            app.Run("type txtPassword1 nueva1", "type txtPassword2 nueva1", "tap BtnConfirm");
            return app.Run("type txtPassword nueva1", "tap btnLogin");
        }

        [Fact]
        public void SignInRemembersTheDriverAndOpensHisTrips()
        {
            using (var app = new AppSession())
            {
                // Toggling checkBox before signing in turns on remembering the user. This is what
                // makes the restart below come back with the fields filled in.
                var screen = app.Run("type txtDNI 30111222", "type txtPassword 1234", "toggle checkBox", "tap btnLogin");
                Assert.Contains("NewMainPage", screen);
                Assert.Contains("toolbar: [JUAN PEREZ] [icon_exit]", screen);
                // The results are discarded; these two calls only assert that both a numeric trip
                // and an OV trip are offered.
                Option(screen, "1498");
                Option(screen, "OV3071");

                // Restart returns the screen of the relaunched app. The filled DNI, the masked
                // password and the ticked box show that the remembered sign-in outlived the
                // restart.
                screen = app.Restart();
                Assert.Contains("[entry txtDNI \"DNI\": 30111222]", screen);
                Assert.Contains("[entry txtPassword \"Contraseña\": ****]", screen);
                Assert.Contains("[x] checkBox", screen);

                // Signed in without being remembered, the password is not kept on the phone.
                app.Run("toggle checkBox", "tap btnLogin");
                // App.Database is static, so this reads the same stored user that the app just
                // wrote.
                Assert.Null(App.Database.GetUser().Password);
            }
        }

        [Fact]
        public void ForgottenPasswordSendsTheMailOrShowsTheServersReply()
        {
            using (var app = new AppSession())
            {
                // The forgotten-password link opens the reset form with the typed DNI carried
                // over. No mail goes out until BtnReset is tapped.
                var screen = app.Run("type txtDNI 28333444", "tap ¿Olvidó su contraseña?");
                Assert.Contains("[entry txtDNI \"DNI\": 28333444]", screen);
                Assert.DoesNotContain("Se envió un correo", screen);

                screen = app.Run("tap BtnReset");
                Assert.Contains("Se envió un correo para restablecer la contraseña", screen);

                // A DNI the server does not know gets the server's reply on the same form instead
                // of the mail notice.
                screen = app.Run("type txtDNI 99999999", "tap BtnReset");
                Assert.Contains("El DNI ingresado no corresponde a un usuario registrado", screen);
            }
        }

        [Fact]
        public void ChangedPasswordReturnsToSignInWithTheDniAndReplacesTheOldOne()
        {
            using (var app = new AppSession())
            {
                var screen = app.SignIn("28333444", "inicio");
                Assert.Contains("ChangePasswordPage", screen);

                // An empty confirm and then a mismatched pair each raise an alert. Each alert is
                // answered before the next typing.
                screen = app.Run("tap BtnConfirm");
                Assert.Contains("Ingrese la contraseña en ambos campos", screen);
                screen = app.Run("answer Aceptar", "type txtPassword1 nueva1", "type txtPassword2 nueva2", "tap BtnConfirm");
                Assert.Contains("Las contraseñas no coinciden", screen);

                screen = app.Run("answer Aceptar", "type txtPassword2 nueva1", "tap BtnConfirm");
                Assert.Contains("NewLoginPage", screen);
                Assert.Contains("[entry txtDNI \"DNI\": 28333444]", screen);

                // After the change, the old password is rejected with the usual wrong-credentials
                // message.
                screen = app.Run("type txtPassword inicio", "tap btnLogin");
                Assert.Contains("Usuario o contraseña incorrectos", screen);
            }
        }

        [Fact]
        public void SupportUserSignsInAsADriverWhoseTripsAreReadOnly()
        {
            using (var app = new AppSession())
            {
                // This account opens SupportUserPage, where a driver's DNI is entered to act as
                // that driver.
                var screen = app.SignIn("20555666", "soporte");
                Assert.Contains("SupportUserPage", screen);

                // An unknown driver DNI raises an alert naming that DNI.
                screen = app.Run("type txtDNI 11111111", "tap btnUser");
                Assert.Contains("No hay un conductor con DNI 11111111", screen);

                screen = app.Run("answer Aceptar", "type txtDNI 30111222", "tap btnUser");
                // The toolbar puts the support user's DNI in parentheses before the driver's name.
                Assert.Contains("toolbar: [(20555666) JUAN PEREZ] [icon_exit]", screen);
                Option(screen, "OV3071");

                screen = app.Run("tap btnCheckList");
                // In this session the checklist's send button is disabled, which is how the
                // read-only trips show.
                Assert.Contains("[btnSend: Enviar (disabled)]", screen);
            }
        }

        [Fact]
        public void WelcomeAsksToAcceptPendingAssignmentsAndKeepsOnlyTripsInTheirWindow()
        {
            using (var app = new AppSession())
            {
                var screen = SignInWithChangedPassword(app);
                Assert.Contains("WelcomPage", screen);
                Assert.Contains("CARLOS GOMEZ", screen);
                // The pending-assignments prompt comes before the main page, and accepting it
                // continues there.
                Assert.Contains("Tiene asignaciones de viaje pendientes", screen);

                screen = app.Run("tap Aceptar");
                Assert.Contains("NewMainPage", screen);
                // Trip 1520 is the only option and is numbered 1, while trip 1533 is left out
                // entirely.
                Assert.Contains("options: 1 1520 - ", screen);
                Assert.DoesNotContain("1533", screen);
            }
        }

        [Fact]
        public void TripSelectionShowsTheTripOpensItAndSignsOut()
        {
            using (var app = new AppSession())
            {
                // SignIn with no arguments signs in the default driver. The picker starts on trip
                // 1520 and shows its origin and destination.
                var screen = app.SignIn();
                Assert.Contains("[picker pickViaje: 1520 - ", screen);
                Assert.Contains("RETIRO (BUENOS AIRES)", screen);
                Assert.Contains("CORDOBA", screen);

                // Picking another trip changes the shown details. imgRefresh then reloads, and the
                // picker goes back to 1520.
                screen = app.Run("pick pickViaje " + Option(screen, "1498"));
                Assert.Contains("LA PLATA", screen);
                screen = app.Run("tap imgRefresh");
                Assert.Contains("[picker pickViaje: 1520 - ", screen);

                // The selected Travel is read straight from the Picker before opening it, so its
                // departure date can be compared with the date App.Database keeps for the opened
                // trip.
                var chosen = (Travel)((Picker)app.Phone.Find("pickViaje")).SelectedItem;
                screen = app.Run("tap btnTravel");
                Assert.Contains("TravelListPage", screen);
                Assert.Contains("Nro. de viaje  1520", screen);
                Assert.Equal(chosen.FechaSale.Date, App.Database.TravelDate);
                // Tab 4 is the route sheet, which lists the trip's ticket A-100231.
                screen = app.Run("tab 4");
                Assert.Contains("A-100231", screen);

                // Leaving the trip page needs one Sí. icon_exit then asks to close the session,
                // and only the second Sí signs out.
                screen = app.Run("back", "answer Sí", "tap icon_exit");
                Assert.Contains("¿Desea cerrar la sesión?", screen);
                screen = app.Run("answer Sí");
                Assert.Contains("NewLoginPage", screen);
            }
        }

        [Fact]
        public void TripNumberEntryAfterAnOvSignOutLooksTheTripUp()
        {
            using (var app = new AppSession())
            {
                var screen = app.SignIn();
                screen = app.Run("pick pickViaje " + Option(screen, "OV3071"), "tap btnTravel");
                // An OV trip opens OVTravelPage instead of TravelListPage.
                Assert.Contains("OVTravelPage", screen);

                screen = app.Run("tap icon_exit", "answer Sí");
                // Signing out from there lands on LoginPage, which has a trip-number field.
                Assert.Contains("LoginPage", screen);

                screen = app.Run("type FieldNroViaje ov9999");
                // The number typed in lower case is shown in upper case.
                Assert.Contains("[entry FieldNroViaje: OV9999]", screen);
                screen = app.Run("tap BtnIngresar");
                Assert.Contains("No se encontró el viaje", screen);

                screen = app.Run("answer Aceptar", "type FieldNroViaje ov3080", "tap BtnIngresar");
                // An existing OV trip that has ended gets a different alert than an unknown trip.
                Assert.Contains("El viaje ya finalizó", screen);

                screen = app.Run("answer Aceptar", "type FieldNroViaje 1520", "tap BtnIngresar");
                // A regular trip number leads to the main page signed in as that trip's driver.
                Assert.Contains("NewMainPage", screen);
                Assert.Contains("toolbar: [JUAN PEREZ] [icon_exit]", screen);
                // Opening the trip sets the OneSignal tag travelNumber.
                Assert.Equal("1520", Com.OneSignal.OneSignal.Current.Tags["travelNumber"]);
            }
        }

        [Fact]
        public void SessionEndsByItselfOnceTheOpenTripIsOver()
        {
            using (var app = new AppSession())
            {
                var screen = app.SignIn("34888999", "corto");
                // This driver's trip 1541 is picked by its option number and opened.
                screen = app.Run("pick pickViaje " + Option(screen, "1541"), "tap btnTravel");
                Assert.Contains("Nro. de viaje  1541", screen);
                Assert.Equal("1541", Com.OneSignal.OneSignal.Current.Tags["travelNumber"]);

                // Trip 1541 ends one minute after the server's start minute.
                var until = DateTime.Now.AddSeconds(75);
                // The loop polls with "wait 1" until the app has signed out by itself or 75
                // seconds of real time have passed. That leaves fifteen seconds beyond the
                // one-minute trip end.
                while (!screen.Contains("NewLoginPage") && DateTime.Now < until)
                {
                    screen = app.Run("wait 1");
                }
                Assert.Contains("NewLoginPage", screen);
                // Ending the session by itself also removes the travelNumber tag.
                Assert.False(Com.OneSignal.OneSignal.Current.Tags.ContainsKey("travelNumber"));
            }
        }

        [Fact]
        public void SignInShowsTheServersMessageForAWrongPasswordAndTheConnectionAlertWithoutServer()
        {
            using (var app = new AppSession())
            {
                var screen = app.SignIn("30111222", "9999");
                // A wrong password shows the server's message and stays on the sign-in page.
                Assert.Contains("Usuario o contraseña incorrectos", screen);
                Assert.Contains("NewLoginPage", screen);
            }
            // A second session, started with serverUp: false, gets the connection alert instead of
            // a server reply.
            using (var app = new AppSession(serverUp: false))
            {
                var screen = app.SignIn();
                Assert.Contains("No se pudo validar el usuario. Verifique la conexión", screen);
            }
        }

        [Fact]
        public void DriverSigningInAfterASupportUserSignedOutIsNotReadOnly()
        {
            using (var app = new AppSession())
            {
                app.SignIn("20555666", "soporte");
                // This acts as a driver through the support account and then signs out. The
                // read-only state must not carry over to the plain sign-in that follows.
                app.Run("type txtDNI 30111222", "tap btnUser", "tap icon_exit", "answer Sí");

                app.SignIn();
                var screen = app.Run("tap btnCheckList");
                Assert.Contains("[btnSend: Enviar]", screen);
            }
        }

        [Fact]
        public void DriverWithoutTripsSeesTheNoTripsPanelWhoseRefreshAsksTheServerAgain()
        {
            using (var app = new AppSession())
            {
                var screen = app.SignIn("32666777", "franco");
                Assert.Contains("PEDRO ALVAREZ", screen);
                // This driver has no trips, so the no-trips panel is shown in place of the picker.
                Assert.Contains("No tiene viajes asignados", screen);

                // With the server stopped, the panel's refresh raises an alert. After the alert is
                // answered, the panel stays as it was.
                app.Server.Stop();
                screen = app.Run("tap Actualizar viajes");
                Assert.Contains("No se encontraron viajes", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("No tiene viajes asignados", screen);
            }
        }

        [Fact]
        public void TripSelectionAlertsForATripWithoutStopsAndForAnOvOrderThatEnded()
        {
            using (var app = new AppSession())
            {
                var screen = app.SignIn("34888999", "corto");
                screen = app.Run("pick pickViaje " + Option(screen, "1549"), "tap btnTravel");
                // Trip 1549 has no stops, and opening it gives the not-found alert.
                Assert.Contains("No se encontró el viaje", screen);

                screen = app.Run("answer Aceptar", "pick pickViaje " + Option(screen, "OV3080"), "tap btnTravel");
                // OV3080 is an ended OV order, so it gets the finished-trip alert.
                Assert.Contains("El viaje ya finalizó", screen);
                screen = app.Run("answer Aceptar");
                Assert.Contains("NewMainPage", screen);
                // After the alert the main page stays, and its button still reads "Ir al viaje".
                Assert.Contains("[btnTravel: Ir al viaje]", screen);
            }
        }
    }
}
