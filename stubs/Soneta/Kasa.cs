// Plain stand-in for the ERP host: settlements of Soneta.Kasa.
using System.Linq;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Types;

namespace Soneta.Kasa
{
    public enum TypRozrachunku { Naleznosc, Zobowiazanie, Przelew }

    /// <summary>The document a settlement comes from; Dokument is the sales document of that number, if any.</summary>
    public class DokumentRozliczany
    {
        [JsonIgnore] internal RozrachunekIdx Rozrachunek { get; set; }
        public string Numer { get; set; }
        public string Opis { get; set; }
        public bool Zatwierdzona { get; set; }
        public bool Rozliczono { get; set; }
        [JsonIgnore] public object Dokument => Rozrachunek.Database.DokHandlowe.FirstOrDefault(d => d.NumerPelnyZapisany == Numer);
    }

    public class RozrachunekIdx : Row
    {
        private DokumentRozliczany dokument;
        public RozrachunekIdx() { Dokument = new DokumentRozliczany(); }
        /// <summary>
        /// As with sales documents, the settlement keeps only the contractor's code, where the ERP
        /// refers to the contractor row itself.
        /// </summary>
        [JsonProperty("Kontrahent")] public string KodKontrahenta { get; set; }
        [JsonIgnore] public Kontrahent Podmiot => Database.KontrahentWgKodu(KodKontrahenta);
        public DokumentRozliczany Dokument { get => dokument; set { dokument = value; dokument.Rozrachunek = this; } }
        public TypRozrachunku Typ { get; set; }
        public Currency Kwota { get; set; }
        public Currency KwotaRozliczona { get; set; }
        [JsonIgnore] public Currency DoRozliczenia => new Currency(Kwota.Value - KwotaRozliczona.Value);
        public Date Data { get; set; }
        public Date Termin { get; set; }
    }
}
