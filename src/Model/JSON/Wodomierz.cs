/*
 * Maps a water meter to JSON: its number, active flag and legalization date.
 */
using Newtonsoft.Json;
using System;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class Wodomierz {
        [JsonProperty("nr")]
        public string Numer { get; set; }

        [JsonProperty("is_active")]
        public bool Aktywny { get; set; }

        [JsonProperty("legalization_date")]
        public DateTime Legalizacja { get; set; }
    }
}
