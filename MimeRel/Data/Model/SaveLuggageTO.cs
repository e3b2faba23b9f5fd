namespace MimeRel.Data.Model
{
    /// <summary>
    /// Body of a luggage upload; tipo_equipaje is "mano" or "bodega".
    /// </summary>
    public class SaveLuggageTO
    {
        public string serie { get; set; }

        public string boleto { get; set; }

        public string tipo_equipaje { get; set; }

        public string equipaje { get; set; }
    }
}
