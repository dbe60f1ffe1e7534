/*
 * Defines the JSON shapes exchanged for clients: the full Client record with its meters and
 * account number, the ClientLite verification status, and deactivated users with their client
 * codes. Newtonsoft attributes map the property names to JSON keys.
 */
using Newtonsoft.Json;
using PriveTec.ZK.StronaInternetowa.Model.Params;

using System.Collections.Generic;
using System;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class Client {
        public Client(string ID, string Email) {
            this.ID = ID;
            this.Email = Email;
            // ClientID mirrors ID so both JSON fields carry the same value; a later set of ID does
            // not update ClientID.
            this.ClientID = ID;
        }

        /// <summary>
        /// Also copies ID into ClientID, as the email constructor does.
        /// </summary>
        public Client(string ID, List<Licznik> Liczniki) {
            this.ID = ID;
            this.ClientID = ID;
            this.Liczniki = Liczniki;
        }

        /// <summary>
        /// Delegates to the constructor that takes an ID and an email, with the email taken from
        /// prms.
        /// </summary>
        public Client(UpdateClientIdParams prms, string ID) : this(ID, prms.Email) { }


        [JsonProperty("email")]
        public string Email { get; }

        [JsonProperty("code")]
        public string ID { get; set; }

        [JsonProperty("client_id")]
        public string ClientID { get; set; }

        [JsonProperty("Liczniki")]
        public List<Licznik> Liczniki { get; set; }

        private string _NrRachunkuWirt;
        [JsonProperty("account_number")]
        public string NrRachunkuWirt {
            get { return _NrRachunkuWirt; }
            // Every occurrence of PL is removed, not only a prefix: PL12PL34 becomes 1234.
            set { _NrRachunkuWirt = value.Replace("PL", ""); }
        }
    }

    public class ClientLite {
        [JsonProperty("client_id")]
        public string ID { get; set; }

        [JsonProperty("is_verified")]
        public int IsVerifiedInt { get; set; }
        /// <summary>
        /// Only 1 counts as verified; 0 or any other number reads as false.
        /// </summary>
        public bool IsVerified => IsVerifiedInt == 1;
    }

    public class DeactivatedUser {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("uuid_user")]
        public Guid Uuid { get; set; }

        [JsonProperty("clients")]
        public List<DeactivatedClient> Clients { get; set; } = new List<DeactivatedClient>();

        /// <summary>
        /// Excluded from JSON. Each new object starts with the status Zgłoszono do deaktywacji.
        /// </summary>
        [JsonIgnore]
        public string Status { get; set; } = "Zgłoszono do deaktywacji";
    }

    public class DeactivatedClient {
        [JsonProperty("user_id")]
        public int ID { get; set; }

        [JsonProperty("client_id")]
        public string Kod { get; set; }

        [JsonIgnore]
        public string Nazwa { get; set; }
    }
}
