/*
 * One report row stored in SQLite under an auto-increment key. Only Texto and Sector go to or come
 * from JSON, while the user, trip, domain, date and time fields stay local.
 */
using Newtonsoft.Json;
using SQLite;

namespace MimeRel.Data.Model
{
    public class NewRow
    {
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [JsonIgnore]
        public string Usuario { get; set; }
        [JsonIgnore]
        public string Viaje { get; set; }
        [JsonIgnore]
        public string Dominio { get; set; }
        [JsonIgnore]
        public string Fecha { get; set; }
        [JsonIgnore]
        public string Hora { get; set; }

        //Campos para enviar y recibir
        [JsonProperty("Texto")]
        public string Texto { get; set; }
        [JsonProperty("Sector")]
        public string Sector { get; set; }

    }
}
