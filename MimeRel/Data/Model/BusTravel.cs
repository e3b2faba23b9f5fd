namespace MimeRel.Data.Model
{
    /// <summary>
    /// A vehicle of a trip. Dominio is the licence plate.
    /// </summary>
    public class BusTravel
    {
        public string IdCoche { get; set; }

        public string Dominio { get; set; }

        public string InternoDominio { get; set; }
    }
}
