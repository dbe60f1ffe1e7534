/*
 * Builds the JSON record for a settlement entry from a RozrachunekIdx, copying the client code,
 * amounts, description, dates and entry ID. The parameterless constructor leaves every property at
 * its default.
 */
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Types;
using System;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class Settlement {
        public Settlement(RozrachunekIdx settlement) {
            Client_id = settlement.Podmiot.Kod;
            // Only settlements whose document is a DokumentHandlowy get an invoice GUID; otherwise
            // Invoice_uuid stays null.
            if (settlement.Dokument.Dokument is DokumentHandlowy d) {
                Invoice_uuid = d.Guid.ToString();
            }
            Value = settlement.Kwota.Value;
            AlreadyPayed = settlement.KwotaRozliczona.Value;
            LeftToPay = settlement.DoRozliczenia.Value;
            Description = settlement.Dokument.Opis;
            Date = settlement.Data;
            Term = settlement.Termin;
            // The settlement's own ID goes under uuid_settlement, while the invoice GUID uses the
            // key uuid.
            SettlementUuid = settlement.ID.ToString();
        }

        public Settlement() {  }

        [JsonProperty("client_id")]
        public string Client_id { get; set; }

        [JsonProperty("uuid")]
        public string Invoice_uuid { get; set; }

        [JsonProperty("kwota")]
        public decimal Value { get; set; }

        [JsonProperty("rozliczona")]
        public decimal AlreadyPayed { get; set; }

        [JsonProperty("do_rozliczenia")]
        public decimal LeftToPay { get; set; }

        [JsonProperty("opis")]
        public string Description { get; set; }

        [JsonProperty("data")]
        public Date Date { get; set; }

        [JsonProperty("termin_data")]
        public Date Term { get; set; }

        [JsonProperty("uuid_settlement")]
        public string SettlementUuid { get; set; }

        /// <summary>
        /// Neither constructor sets this, so it stays 0 until assigned.
        /// </summary>
        [JsonProperty("is_paid")]
        public int IsPaid { get; set; }
    }
}
