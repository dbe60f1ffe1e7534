/*
 * Adds ToJson extension methods that serialize each model with default Newtonsoft settings, so the
 * JsonProperty attributes on the models decide the keys.
 */
using Newtonsoft.Json;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public static class JsonConverter {
        public static string ToJson(this User User) => JsonConvert.SerializeObject(User);
        public static string ToJson(this Invoice invoice) => JsonConvert.SerializeObject(invoice);
        public static string ToJson(this Settlement settlement) => JsonConvert.SerializeObject(settlement);
        public static string ToJson(this Balance balance) => JsonConvert.SerializeObject(balance);
        public static string ToJson(this Client client) => JsonConvert.SerializeObject(client);
    }
}
