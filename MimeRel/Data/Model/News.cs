/*
 * Groups report rows under one user, trip, domain, date and time for JSON. Row has no
 * JsonProperty, so it is serialized under its own name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MimeRel.Data.Model
{
    public class News
    {
        [JsonProperty("Usuario")]
        public string Usuario { get; set; }
        [JsonProperty("Viaje")]
        public string Viaje { get; set; }
        [JsonProperty("Dominio")]
        public string Dominio { get; set; }
        [JsonProperty("Fecha")]
        public string Fecha { get; set; }
        [JsonProperty("Hora")]
        public string Hora { get; set; }
        public List<NewRow> Row { get; set; }
    }

}
