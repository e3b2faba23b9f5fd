/*
 * Checks that a fresh launch shows the sign-in page, that signing in with empty fields raises an
 * alert, and that answering the alert closes it.
 */
using Xunit;

namespace MimeRel.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherActivityShowsTheSignInPageWhoseEmptyFieldsRaiseTheAlert()
        {
            using (var app = new AppSession())
            {
                var screen = app.Run();
                Assert.Contains("NewLoginPage", screen);
                Assert.Contains("txtDNI", screen);
                Assert.Contains("Recordar usuario", screen);
                Assert.Contains("¿Olvidó su contraseña?", screen);

                screen = app.Run("tap btnLogin");
                Assert.Contains("Ingrese usuario y contraseña", screen);

                screen = app.Run("answer Aceptar");
                // Dialogs appear in the screen text under a "--- dialog" marker, so its absence
                // means the alert has closed.
                Assert.DoesNotContain("--- dialog", screen);
            }
        }
    }
}
