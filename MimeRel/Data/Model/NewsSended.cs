/*
 * Carries a user, trip and domain in JSON, under the same three keys News uses.
 */
using Newtonsoft.Json;

namespace MimeRel.Data.Model
{
    public class NewsSended
    {
        [JsonProperty("Usuario")]
        public string Usuario { get; set; }
        [JsonProperty("Viaje")]
        public string Viaje { get; set; }
        [JsonProperty("Dominio")]
        public string Dominio { get; set; }

    }

}
