/*
 * Holds the return leg of a travel order, matching Ida field for field with "Vuelta" in every JSON
 * name. OVTravel reads it only when IdaVuelta is "S".
 */
using Newtonsoft.Json;

namespace MimeRel.Data.Model
{
    public class Vuelta
    {
        [JsonProperty("IdTrazaVuelta")]
        public string IdTrazaVuelta { get; set; }

        [JsonProperty("LocalidadInicioVuelta")]
        public string LocalidadInicioVuelta { get; set; }

        [JsonProperty("LocalidadFinVuelta")]
        public string LocalidadFinVuelta { get; set; }

        [JsonProperty("IdLocalidadInicioVuelta")]
        public long IdLocalidadInicioVuelta { get; set; }

        [JsonProperty("IdLocalidadFinVuelta")]
        public long IdLocalidadFinVuelta { get; set; }

        [JsonProperty("KmsVuelta")]
        public long KmsVuelta { get; set; }

        /// <summary>
        /// As in Ida, OVTravel joins the date and time strings and parses them as "dd-MM-yyyy
        /// HH:mm".
        /// </summary>
        [JsonProperty("FechaInicioVuelta")]
        public string FechaInicioVuelta { get; set; }

        [JsonProperty("HoraInicioVuelta")]
        public string HoraInicioVuelta { get; set; }

        [JsonProperty("FechaFinVuelta")]
        public string FechaFinVuelta { get; set; }

        [JsonProperty("HoraFinVuelta")]
        public string HoraFinVuelta { get; set; }

        [JsonProperty("DuracionVuelta")]
        public long DuracionVuelta { get; set; }
    }
}
