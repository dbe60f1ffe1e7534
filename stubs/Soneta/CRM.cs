// Plain stand-in for the ERP host: contractors of Soneta.CRM.
using System.Linq;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Kasa;

namespace Soneta.CRM
{
    public class Kontrahent : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        [JsonIgnore]
        public SubTable<RozrachunekIdx> Rozrachunki =>
            new SubTable<RozrachunekIdx>(Session, () => Database.Rozrachunki.Where(r => r.Podmiot == this));
        public override string ToString() => Kod;
    }

    public class Kontrahenci : Table<Kontrahent>
    {
        public Kontrahenci(Session session) : base(session, () => session.Login.Database.Kontrahenci) { }
        public UniqueKey<Kontrahent> WgKodu => new UniqueKey<Kontrahent>(Session, () => this, k => k.Kod);
        public UniqueKey<Kontrahent> WgNazwy => new UniqueKey<Kontrahent>(Session, () => this, k => k.Nazwa);
    }

    public class CRMModule
    {
        private CRMModule(Session session) { Kontrahenci = new Kontrahenci(session); }
        /// <summary>
        /// Builds a new module on each call, unlike the ERP, which gives back the one module kept
        /// for the session.
        /// </summary>
        public static CRMModule GetInstance(Session session) => new CRMModule(session);
        public Kontrahenci Kontrahenci { get; }
    }

    public static class StaticsCRMModule
    {
        public static CRMModule GetCRM(this Session session) => CRMModule.GetInstance(session);
    }
}
