using Newtonsoft.Json;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// A reply holding one item and the hours before departure and after arrival in which a trip
    /// is offered; the hours are integer strings.
    /// </summary>
    public class TimeItem<T>
    {
        [JsonProperty("Item")]
        public T Item { get; set; }

        public string HorasAntes { get; set; }

        public string HorasDespues { get; set; }
    }
}
