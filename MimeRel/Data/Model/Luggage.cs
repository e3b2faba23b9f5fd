/*
 * One luggage entry of a ticket read from JSON; ItemHojaRuta.SetLuggage sorts entries by
 * tipoEquipaje and treats "1" as hand luggage.
 */
using Newtonsoft.Json;

namespace MimeRel.Data.Model
{
    public class Luggage
    {
        [JsonProperty("NroSerie")]
        public string serie { get; set; }

        [JsonProperty("IdBoleto")]
        public string boleto { get; set; }

        [JsonProperty("IdTipoEquipaje")]
        public string tipoEquipaje { get; set; }

        [JsonProperty("Equipaje")]
        public string equipaje { get; set; }
    }
}
