using Newtonsoft.Json;
using RestSharp.Serializers;

namespace MimeRel.Data.Api
{
    /// <summary>
    /// Writes request bodies with Newtonsoft, so the models' JsonProperty and JsonIgnore
    /// attributes apply to what is sent.
    /// </summary>
    public class NewtonsoftJsonSerializer : ISerializer
    {
        public static NewtonsoftJsonSerializer Default { get; } = new NewtonsoftJsonSerializer();

        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
