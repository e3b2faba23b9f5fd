/*
 * A ticket string paired with a type number that defaults to 1 when not set.
 */
namespace MimeRel.Data.Model
{
    public class LuggageTicket
    {
        public string ticket { get; set; }
        public int tipo_ticket { get; set; } = 1;
    }
}
