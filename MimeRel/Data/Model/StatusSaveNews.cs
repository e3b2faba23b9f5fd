/*
 * Holds a status and a description read from JSON.
 */
using Newtonsoft.Json;
using SQLite;

namespace MimeRel.Data.Model
{
    public class StatusSaveNews
    {
        [JsonProperty("Status")]
        public string Status { get; set; }
        [JsonProperty("Descripcion")]
        public string Descripcion { get; set; }
    }
}
