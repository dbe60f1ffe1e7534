/*
 * Client balance exchanged as JSON with the fields "balance" and "client_id"; both values are set
 * only through the constructor.
 */
using Newtonsoft.Json;
using System;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON
{
    public class Balance
    {
        [JsonProperty("balance")]
        public decimal Value { get; }
        [JsonProperty("client_id")]
        public String Client_id { get; }
        public Balance(decimal balance, String client_id)
        {
            Value = balance;
            Client_id = client_id;
        }
    }
}
