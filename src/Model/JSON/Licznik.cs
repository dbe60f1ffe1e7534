/*
 * Describes a meter point as JSON: its code, active flag, coordinates as text and its water
 * meters.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class Licznik {
        [JsonProperty("code")]
        public string Kod { get; set; }

        [JsonProperty("is_active")]
        public bool Aktywny { get; set; }

        [JsonProperty("longitude")]
        public string LokalizacjaDlugosc { get; set; }

        [JsonProperty("latitude")]
        public string LokalizacjaSzerokosc { get; set; }

        /// <summary>
        /// A public field that starts as an empty list. Newtonsoft writes it under the capitalised
        /// key Wodomierze.
        /// </summary>
        [JsonProperty("Wodomierze")]
        public List<Wodomierz> Wodomierze = new List<Wodomierz>();
    }
}
