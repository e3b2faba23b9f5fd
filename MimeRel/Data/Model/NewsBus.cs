/*
 * Reads a list of reports from JSON: the "item" array fills Items, and each row carries date,
 * time, user, sector code and text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace MimeRel.Data.Model
{
    public class NewsBus
    {
        [JsonProperty("item")]
        public List<NewsBusRow> Items { get; set; }
    }
    public class NewsBusRow
    {
        [JsonProperty("Fecha")]
        public string Fecha { get; set; }
        [JsonProperty("Hora")]
        public string Hora { get; set; }
        [JsonProperty("Usuario")]
        public string Usuario { get; set; }
        [JsonProperty("Sector")]
        public string Sector { get; set; }
        [JsonProperty("Texto")]
        public string Texto { get; set; }
    }
}
