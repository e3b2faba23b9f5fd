/*
 * Describes one stop of a travel order by name, coordinates, order and leg type, plus a list type
 * that carries a heading over its stops.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace MimeRel.Data.Model
{
    public class OVTravelStep
    {
        public static class Type
        {
            public static string Ida = "Ida";
            public static string Vuelta = "Vuelta";
        }

        [JsonProperty("NOMBRE")]
        public string Nombre { get; set; }

        [JsonProperty("LATITUD")]
        public double Latitude { get; set; }

        [JsonProperty("LONGITUD")]
        public double Longitude { get; set; }

        public int Order { get; set; }

        public string StepType { get; set; }

        /// <summary>
        /// A coordinate within 0.001 of zero on either axis counts as missing, so default zeros
        /// report no coordinates.
        /// </summary>
        [Ignore]
        public bool CoordinatesAvailable => Math.Abs(Latitude) > 0.001 && Math.Abs(Longitude) > 0.001;
    }

    public class OVTravelStepList : List<OVTravelStep>
    {
        public string Heading { get; set; }
        /// <summary>
        /// Steps returns the list itself, not a copy.
        /// </summary>
        public List<OVTravelStep> Steps => this;
    }
}
