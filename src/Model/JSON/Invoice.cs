/*
 * Builds the JSON record for a sales document from a DokumentHandlowy: client code, document GUID,
 * issue date, full number, gross value and a PDF file name.
 */
using Newtonsoft.Json;
using Soneta.Handel;
using Soneta.Types;

using System;

namespace PriveTec.ZK.StronaInternetowa.Model.JSON {
    public class Invoice {
        public Invoice(DokumentHandlowy Document) {
            ClientID = Document.Kontrahent.Kod;
            Uuid = Document.Guid.ToString();
            Date = (DateTime)Document.Data;
            NumberFull = Document.NumerPelnyZapisany;
            Value = Document.BruttoCy.Value;
            // Slashes in the number become underscores, so FV/12/A gives FV_12_A.pdf.
            FileName = Document.NumerPelnyZapisany.Replace('/', '_') + ".pdf";
            // Stored as a yyyy-MM-dd string of today's date, not as a DateTime.
            LastUpdated = DateTime.Today.ToString("yyyy-MM-dd");
        }

        [JsonProperty("client_id")]
        public string ClientID { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("nr_dokumentu")]
        public string NumberFull { get; set; }

        [JsonProperty("data_wystawienia")]
        public DateTime Date { get; set; }

        [JsonProperty("wartosc")]
        public decimal Value { get; set; }

        /// <summary>
        /// RemainsToPay and IsPayed are not set by the constructor, so they stay 0 and false until
        /// assigned.
        /// </summary>
        [JsonProperty("pozostalo_do_zaplaty")]
        public decimal RemainsToPay { get; set; }

        [JsonProperty("czy_oplacono")]
        public bool IsPayed { get; set; }

        [JsonProperty("nazwa_pliku")]
        public string FileName { get; set; }

        [JsonProperty("ostatnia_aktualizacja")]
        public string LastUpdated { get; set; }
    }
}
