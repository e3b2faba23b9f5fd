namespace MimeRel.Data.Model
{
    /// <summary>
    /// Server reply to a luggage upload; estado "rechazado" means refused.
    /// </summary>
    public class SaveLuggageResultTO
    {
        public string estado { get; set; }
    }
}
