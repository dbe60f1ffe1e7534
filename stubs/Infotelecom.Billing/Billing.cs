// Plain stand-in for the ERP's meter-billing module (Infotelecom.Billing): routes, meters with
// their water meters and readings, and the mass-billing worker. Its data is the "Billing"
// section of the host stand-in's data file.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.CRM;
using Soneta.Handel;
using Soneta.Types;

namespace Infotelecom.Billing
{
    public class BillingData
    {
        public List<B_Trasa> Trasy { get; set; } = new List<B_Trasa>();
        public List<B_Licznik> Liczniki { get; set; } = new List<B_Licznik>();
    }

    public class B_Trasa : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        [JsonIgnore] internal BillingData Data { get; set; }
        [JsonIgnore] public IEnumerable<B_Licznik> Liczniki => Data.Liczniki.Where(l => l.KodTrasy == Kod);
    }

    public class B_Licznik : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public bool Aktywny { get; set; }
        public string LokalizacjaDlugosc { get; set; }
        public string LokalizacjaSzerokosc { get; set; }
        [JsonProperty("Trasa")] public string KodTrasy { get; set; }
        [JsonProperty("Kontrahent")] public string KodKontrahenta { get; set; }
        [JsonIgnore] public Kontrahent Kontrahent => Database.KontrahentWgKodu(KodKontrahenta);
        public List<B_Wodomierz> Wodomierze { get; set; } = new List<B_Wodomierz>();
        public List<B_Odczyt> Odczyty { get; set; } = new List<B_Odczyt>();
        [JsonIgnore] public B_Wodomierz AktywnyWodomierz => Wodomierze.FirstOrDefault(w => w.Aktywny);
        public override string ToString() => Kod;
    }

    public class B_Wodomierz : Row
    {
        public string NumerFizyczny { get; set; }
        public bool Aktywny { get; set; }
        public Date Legalizacja { get; set; }
    }

    public class B_Odczyt : Row
    {
        [JsonIgnore] public B_Licznik Licznik { get; internal set; }
        public Date Data { get; set; }
        public decimal StanWodomierza { get; set; }
        public decimal ZuzycieOdOstaniegoOdczytu { get; set; }
        public override string ToString() => $"{Data} {StanWodomierza}";
    }

    public class B_Liczniki : Table<B_Licznik>
    {
        public B_Liczniki(Session session, BillingData data) : base(session, () => data.Liczniki) { }
        public Key<B_Licznik, Kontrahent> WgKontrahent => new Key<B_Licznik, Kontrahent>(Session, () => this, l => l.Kontrahent);
    }

    public class B_Trasy : Table<B_Trasa>
    {
        public B_Trasy(Session session, BillingData data) : base(session, () => data.Trasy) { }
        public UniqueKey<B_Trasa> WgNazwy => new UniqueKey<B_Trasa>(Session, () => this, t => t.Nazwa);
    }

    public class BillingModule
    {
        private BillingModule(Session session)
        {
            var db = session.Login.Database;
            var data = db.Module<BillingData>("Billing", d =>
            {
                foreach (var trasa in d.Trasy) { trasa.Database = db; trasa.Data = d; }
                foreach (var licznik in d.Liczniki)
                {
                    licznik.Database = db;
                    foreach (var odczyt in licznik.Odczyty) { odczyt.Database = db; odczyt.Licznik = licznik; }
                }
            });
            B_Liczniki = new B_Liczniki(session, data);
            B_Trasy = new B_Trasy(session, data);
        }
        public static BillingModule GetInstance(Session session) => new BillingModule(session);
        public B_Liczniki B_Liczniki { get; }
        public B_Trasy B_Trasy { get; }
    }

    public static class StaticsBillingModule
    {
        public static BillingModule GetBilling(this Session session) => BillingModule.GetInstance(session);
    }

    /// <summary>Bills meters: one approved FV sales document per meter for its contractor, dated Par.DataDokumentu.</summary>
    public class B_LicznikFakturowanieMasoweWorker
    {
        public class B_LicznikFakturowanieMasoweParams : ContextBase
        {
            public B_LicznikFakturowanieMasoweParams(Context context) : base(context) { }
            public Date DataDokumentu { get; set; } = Date.Today;
        }

        public B_Licznik[] Liczniki { get; set; }
        public Session Sesja { get; set; }
        public B_LicznikFakturowanieMasoweParams Par { get; set; }

        public void Work()
        {
            var db = Sesja.Login.Database;
            var fv = db.DefDokHandlowych.First(d => d.Symbol == "FV");
            foreach (var licznik in Liczniki)
            {
                int numer = db.DokHandlowe.Count(d => d.SymbolDefinicji == "FV") + 1;
                db.DokHandlowe.Add(new DokumentHandlowy
                {
                    Database = db,
                    ID = db.DokHandlowe.Select(d => d.ID).DefaultIfEmpty().Max() + 1,
                    SymbolDefinicji = fv.Symbol,
                    Seria = fv.Serie.FirstOrDefault(),
                    NumerPelnyZapisany = $"FV/{numer}/{((DateTime)Par.DataDokumentu).Year}",
                    KodKontrahenta = licznik.KodKontrahenta,
                    Data = Par.DataDokumentu,
                    DataOperacji = new Date(DateTime.Now),
                    Stan = StanDokumentuHandlowego.Zatwierdzony,
                    BruttoCy = new Currency(licznik.Odczyty.Sum(o => o.ZuzycieOdOstaniegoOdczytu))
                });
            }
        }
    }
}
