/*
 * Pairs a user's e-mail with their ClientLite entries for JSON. FromJson deserializes with
 * Newtonsoft, which uses the public parameterless constructor.
 */
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Handel;
using System.Collections.Generic;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class User {
        /// <summary>
        /// Has no JsonProperty, so its key is the property name Clients.
        /// </summary>
        public List<ClientLite> Clients { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        public User(List<ClientLite> ClientID, string Email) {
            Clients = ClientID;
            this.Email = Email;
        }

        public User() { }

        public static User FromJson(string Json) {
            return JsonConvert.DeserializeObject<User>(Json);
        }
    }
}
