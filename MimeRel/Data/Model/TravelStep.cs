using System;
using System.Globalization;
using SQLite;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// One stop of a regular trip. TotalPassengers, TravelNumber and Order are set on the client
    /// after the steps arrive.
    /// </summary>
    public class TravelStep
    {
        public int StopId { get; set; }

        public string StopName { get; set; }

        /// <summary>
        /// "HH:mm" or "HH:mm:ss", for example "15:55".
        /// </summary>
        public string Hour { get; set; }

        public int BoardingPassengers { get; set; }

        public int DescendPassengers { get; set; }

        public int TotalPassengers { get; set; }

        public string Ocu { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public int Order { get; set; }

        public string TravelNumber { get; set; }

        /// <summary>
        /// Hour on today's date, for display; DateTime.MinValue when Hour has another shape.
        /// </summary>
        [Ignore]
        public DateTime HourDateTime
        {
            get
            {
                DateTime hour;
                if (DateTime.TryParseExact(Hour, new[] { "HH:mm:ss", "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out hour))
                {
                    return DateTime.Today.Add(hour.TimeOfDay);
                }
                return DateTime.MinValue;
            }
        }

        [Ignore]
        public bool ShowOcu => !String.IsNullOrEmpty(Ocu);

        [Ignore]
        public bool CoordinatesAvailable => Math.Abs(Latitude) > 0.001 && Math.Abs(Longitude) > 0.001;
    }
}
