/*
 * Calls ApiHelper directly against the test server and checks how its replies map onto the result
 * and error callbacks. Not found gives an empty or null result, a refusal gives false, and a
 * failed validation carries the server's message. Only a stopped server calls the error callback.
 * Each call runs inside PhoneHost.Invoke, so the listeners that Execute posts to the main loop
 * have run before the assertions.
 */
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>
    /// ApiHelper's reading of the server's status codes, against the server stand-in. Execute hands
    /// its listeners to the main loop, so each call runs inside the app session's loop.
    /// </summary>
    public class ApiStatusTests
    {
        [Fact]
        public void UnknownTripIsNotFoundAndOnlyALostServerIsAnError()
        {
            using (var app = new AppSession())
            {
                TravelStep[] steps = null;
                // Starts non-null, so the Null assertion proves the callback really passed null.
                OVTravel order = new OVTravel();
                var errors = 0;
                PhoneHost.Invoke(() =>
                {
                    ApiHelper.Instance.GetTravel("7777", r => steps = r, () => errors++);
                    ApiHelper.Instance.GetOVTravel("OV9999", r => order = r, () => errors++);
                });
                // An unknown trip yields an empty array and an unknown order yields null. Neither
                // one counts as an error.
                Assert.Empty(steps);
                Assert.Null(order);
                Assert.Equal(0, errors);

                app.Server.Stop();
                // With the server stopped, the error callback runs exactly once.
                PhoneHost.Invoke(() => ApiHelper.Instance.GetTravel("1520", r => steps = r, () => errors++));
                Assert.Equal(1, errors);
            }
        }

        [Fact]
        public void RefusedLuggageIsFalseAndAcceptedLuggageTrue()
        {
            using (var app = new AppSession())
            {
                bool? refused = null, accepted = null;
                PhoneHost.Invoke(() =>
                {
                    // The error callback sets the result back to null. Assert.False and
                    // Assert.True then fail if either call ended in error.
                    ApiHelper.Instance.AddLuggage(new SaveLuggageTO { serie = "Z", boleto = "999999", tipo_equipaje = "mano", equipaje = "E9" }, r => refused = r, () => refused = null);
                    ApiHelper.Instance.AddLuggage(new SaveLuggageTO { serie = "A", boleto = "100232", tipo_equipaje = "bodega", equipaje = "E1520002" }, r => accepted = r, () => accepted = null);
                });
                Assert.False(refused);
                Assert.True(accepted);
            }
        }

        [Fact]
        public void FailedTicketValidationCarriesTheServersMessage()
        {
            using (var app = new AppSession())
            {
                QrCodeValidationTO unknown = null, first = null, again = null, lost = null;
                var errors = 0;
                PhoneHost.Invoke(() =>
                {
                    // The trip number is set first, because the server's message for an unknown
                    // ticket names the trip.
                    App.Database.TravelNumber = "1520";
                    ApiHelper.Instance.ValidateQR(new QrCode { NroBoleto = "Z-999999" }, r => unknown = r, () => errors++);
                });
                PhoneHost.Invoke(() => ApiHelper.Instance.ValidateQR(new QrCode { NroBoleto = "A-100231" }, r => first = r, () => errors++));
                // Separate Invoke calls make the first validation finish before the second. The
                // second is then reported as validated before.
                PhoneHost.Invoke(() => ApiHelper.Instance.ValidateQR(new QrCode { NroBoleto = "A-100231" }, r => again = r, () => errors++));

                Assert.False(unknown.status);
                Assert.Equal("El boleto Z-999999 no figura en la hoja de ruta del viaje 1520", unknown.message);
                Assert.True(first.status);
                Assert.False(first.validadoPreviamente);
                Assert.True(again.validadoPreviamente);

                app.Server.Stop();
                PhoneHost.Invoke(() => ApiHelper.Instance.ValidateQR(new QrCode { NroBoleto = "A-100231" }, r => lost = r, () => errors++));
                Assert.Equal(1, errors);
                // A lost server calls only the error callback, so the result is left null.
                Assert.Null(lost);
            }
        }
    }
}
