using System;
using System.Collections.Generic;
using System.IO;
using MimeRel.Data;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using Xunit;

namespace MimeRel.Tests
{
    /// <summary>The rules the data layer rests on, through DatabaseHelper and ApiHelper themselves.</summary>
    public class DataRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh data directory and
        /// no stored settings from another test.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "mimerel-data-" + Guid.NewGuid().ToString("N"));

        public DataRulesTests()
        {
            // The constructor runs before each test, so the variable is set before any
            // DatabaseHelper is built.
            Environment.SetEnvironmentVariable("MIMEREL_DATA_DIR", dataDir);
            // Cleared so the tag assertions see only this test's tags.
            Com.OneSignal.OneSignal.Reset();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MIMEREL_DATA_DIR", null);
        }

        [Fact]
        public void TravelEndTimeRollsOverMidnightForEachEarlierStep()
        {
            var database = new DatabaseHelper();
            var steps = new List<TravelStep>
            {
                new TravelStep { Hour = "22:00" },
                new TravelStep { Hour = "01:30:00" },
                new TravelStep { Hour = "06:00" },
            };

            // 22:00 -> 01:30 goes back in time, so that step moves to the next day. 06:00 is later
            // than 01:30 and stays on that day: 10 May + 1 day at 06:00 = 11 May 06:00. "01:30:00"
            // shows that seconds are accepted too.
            Assert.Equal(new DateTime(2024, 5, 11, 6, 0, 0), database.GetTravelEndTime(new DateTime(2024, 5, 10), steps));
            // With no steps the given date is ignored and the result is yesterday at midnight.
            Assert.Equal(DateTime.Today.AddDays(-1), database.GetTravelEndTime(new DateTime(2024, 5, 10), new List<TravelStep>()));
        }

        [Fact]
        public void TravelEndTimeOfTheStoredTripUsesItsOwnTravelDate()
        {
            var database = new DatabaseHelper();
            database.TravelNumber = "1001";
            database.TravelDate = new DateTime(2024, 5, 10);
            database.SaveTravel(new[] { new TravelStep { Hour = "23:00", Order = 1 }, new TravelStep { Hour = "02:15", Order = 2 } });

            // 23:00 on 10 May, then 02:15, rolls over to 11 May 02:15.
            Assert.Equal(new DateTime(2024, 5, 11, 2, 15, 0), database.GetTravelEndTime());
        }

        [Fact]
        public void TicketWithoutExactlyOneDashFailsWithoutAskingTheServer()
        {
            Environment.SetEnvironmentVariable("MIMEREL_API_URL", "http://127.0.0.1:9");
            QrCodeValidationTO result = null;
            var errored = false;

            // "A1-2-3" has two dashes. The result comes back false through the success callback,
            // and the error callback is never used.
            ApiHelper.Instance.ValidateQR(new QrCode { NroBoleto = "A1-2-3" }, r => result = r, () => errored = true);

            Assert.False(errored);
            Assert.NotNull(result);
            Assert.False(result.status);
            Assert.Equal(string.Empty, result.message);
        }

        [Fact]
        public void SettingsKeepTheirOtherValuesAndTheTripNumberTagsThePushDevice()
        {
            var database = new DatabaseHelper();
            database.IsAutoRefreshEnabled = true;
            database.AutoRefreshFrequency = 45;
            database.TravelNumber = "1001";

            // A second helper reads back all three values, so they are stored, and setting one
            // does not clear the others.
            var reopened = new DatabaseHelper();
            Assert.True(reopened.IsAutoRefreshEnabled);
            Assert.Equal(45, reopened.AutoRefreshFrequency);
            Assert.Equal("1001", reopened.TravelNumber);
            Assert.Equal("1001", Com.OneSignal.OneSignal.Current.Tags["travelNumber"]);

            // An empty trip number removes the push tag instead of storing an empty one.
            reopened.TravelNumber = "";
            Assert.False(Com.OneSignal.OneSignal.Current.Tags.ContainsKey("travelNumber"));
        }
    }
}
