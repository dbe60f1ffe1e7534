/*
 * Maps one meter reading to and from JSON. JsonProperty gives each Polish-named property its key,
 * such as consumption for Zużycie and nr for the meter number.
 */
using Newtonsoft.Json;
using System;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class Reading {
        [JsonProperty("id")]
        public int ID { get; set; }
        
        [JsonProperty("stan")]
        public decimal Stan { get; set; }

        [JsonProperty("date")]
        public DateTime Data { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("nr")]
        public string NrWodomierza { get; set; }

        [JsonProperty("comment")]
        public string Komentarz { get; set; }

        [JsonProperty("consumption")]
        public decimal Zużycie { get; set; }
    }
}
