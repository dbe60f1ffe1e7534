// Plain stand-in for the ERP host: sales documents, their definitions and print parameters
// of Soneta.Handel and Soneta.Handel.Reports.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.CRM;
using Soneta.Types;

namespace Soneta.Handel
{
    public enum StanDokumentuHandlowego { Bufor, Zatwierdzony, Anulowany }

    public class DefDokHandlowego : Row
    {
        public string Symbol { get; set; }
        public List<string> Serie { get; set; } = new List<string>();
        public bool DrukowanieCenyIRabatu { get; set; }
        public string[] GetListSeria() => Serie.ToArray();
        public override string ToString() => Symbol;
    }

    public class DokumentHandlowy : Row
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        [JsonProperty("Definicja")] public string SymbolDefinicji { get; set; }
        [JsonIgnore] public DefDokHandlowego Definicja => Database.DefDokHandlowych.FirstOrDefault(d => d.Symbol == SymbolDefinicji);
        public string Seria { get; set; }
        public string NumerPelnyZapisany { get; set; }
        /// <summary>
        /// Only the contractor's code is stored, so changing a contractor's Kod stops this lookup
        /// from finding it; the ERP links a document to the contractor row itself.
        /// </summary>
        [JsonProperty("Kontrahent")] public string KodKontrahenta { get; set; }
        [JsonIgnore] public Kontrahent Kontrahent => Database.KontrahentWgKodu(KodKontrahenta);
        public Date Data { get; set; }
        public Date DataOperacji { get; set; }
        public StanDokumentuHandlowego Stan { get; set; }
        public Currency BruttoCy { get; set; }
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        public override string ToString() => NumerPelnyZapisany;
    }

    public class DokHandlowe : Table<DokumentHandlowy>
    {
        public DokHandlowe(Session session) : base(session, () => session.Login.Database.DokHandlowe) { }
        public Key<DokumentHandlowy, Kontrahent> WgKontrahent => new Key<DokumentHandlowy, Kontrahent>(Session, () => this, d => d.Kontrahent);
    }

    public class DefDokHandlowych : Table<DefDokHandlowego>
    {
        public DefDokHandlowych(Session session) : base(session, () => session.Login.Database.DefDokHandlowych) { }
        public UniqueKey<DefDokHandlowego> WgSymbolu => new UniqueKey<DefDokHandlowego>(Session, () => this, d => d.Symbol);
    }

    public class HandelModule
    {
        private HandelModule(Session session)
        {
            DokHandlowe = new DokHandlowe(session);
            DefDokHandlowych = new DefDokHandlowych(session);
        }
        public static HandelModule GetInstance(Session session) => new HandelModule(session);
        public DokHandlowe DokHandlowe { get; }
        public DefDokHandlowych DefDokHandlowych { get; }
    }

    public static class StaticsHandelModule
    {
        public static HandelModule GetHandel(this Session session) => HandelModule.GetInstance(session);
    }

    public class ParametryWydrukuDokumentu : ContextBase
    {
        public ParametryWydrukuDokumentu(Context context) : base(context) { }
        public bool Oryginał { get; set; }
        public bool Duplikat { get; set; }
        public int IloscKopii { get; set; }
    }
}

namespace Soneta.Handel.Reports
{
    public static class SprzedazSnippet
    {
        public class MyParametryWydruku : ContextBase
        {
            public MyParametryWydruku(Context context) : base(context) { }
            public bool Duplikat { get; set; }
            public bool Rabat { get; set; }
            public bool WgCen { get; set; }
            public bool DrukujZmianyNabywcyOdbiorcy { get; set; }
        }
    }
}
