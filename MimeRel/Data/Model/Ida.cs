/*
 * Holds the outbound leg of a travel order as read from JSON: place names and ids, distance,
 * duration, and start and end stamps kept as separate date and time strings.
 */
using Newtonsoft.Json;

namespace MimeRel.Data.Model
{

    public class Ida
    {
        [JsonProperty("IdTrazaIda")]
        public string IdTrazaIda { get; set; }

        [JsonProperty("LocalidadInicioIda")]
        public string LocalidadInicioIda { get; set; }

        [JsonProperty("LocalidadFinIda")]
        public string LocalidadFinIda { get; set; }

        [JsonProperty("IdLocalidadInicioIda")]
        public long IdLocalidadInicioIda { get; set; }

        [JsonProperty("IdLocalidadFinIda")]
        public long IdLocalidadFinIda { get; set; }

        [JsonProperty("KmsIda")]
        public long KmsIda { get; set; }

        /// <summary>
        /// Dates and times stay strings here, and OVTravel joins each date with its time and parses
        /// the result as "dd-MM-yyyy HH:mm", so both halves must be in exactly that form.
        /// </summary>
        [JsonProperty("FechaInicioIda")]
        public string FechaInicioIda { get; set; }

        [JsonProperty("HoraInicioIda")]
        public string HoraInicioIda { get; set; }

        [JsonProperty("FechaFinIda")]
        public string FechaFinIda { get; set; }

        [JsonProperty("HoraFinIda")]
        public string HoraFinIda { get; set; }

        [JsonProperty("DuracionIda")]
        public long DuracionIda { get; set; }
    }
}
