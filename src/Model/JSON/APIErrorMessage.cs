/*
 * Maps the "message" field of an API error reply in JSON.
 */
using Newtonsoft.Json;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON
{
    public class APIErrorMessage
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
