// Plain stand-in for the ERP host: the in-memory database, its operators and logins
// (Soneta.Business.App). The database loads from a JSON data file and is written back there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Soneta.Business.Db;
using Soneta.Config;
using Soneta.CRM;
using Soneta.Core;
using Soneta.Handel;
using Soneta.Kasa;

namespace Soneta.Business.App
{
    public class Operator
    {
        public string Name { get; set; }
        public Features Features { get; set; } = new Features();
    }

    public class Database
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
            Converters = { new StringEnumConverter() }
        };

        private static readonly HashSet<string> licences = new HashSet<string>();
        private readonly Dictionary<string, object> modules = new Dictionary<string, object>();

        public List<Operator> Operatorzy { get; set; } = new List<Operator>();
        public List<Kontrahent> Kontrahenci { get; set; } = new List<Kontrahent>();
        public List<DefDokHandlowego> DefDokHandlowych { get; set; } = new List<DefDokHandlowego>();
        public List<DokumentHandlowy> DokHandlowe { get; set; } = new List<DokumentHandlowy>();
        public List<RozrachunekIdx> Rozrachunki { get; set; } = new List<RozrachunekIdx>();
        /// <summary>The root of the config tree.</summary>
        public CfgNode Konfiguracja { get; set; } = new CfgNode();
        /// <summary>The storage provider's files by path.</summary>
        public Dictionary<string, string> Pliki { get; set; } = new Dictionary<string, string>();
        /// <summary>Data of other modules (billing), kept as they were read.</summary>
        [JsonExtensionData] public IDictionary<string, JToken> Moduly { get; set; } = new Dictionary<string, JToken>();
        [JsonIgnore] public string FileName { get; private set; }

        /// <summary>The contractor that a row refers to by code, or null.</summary>
        public Kontrahent KontrahentWgKodu(string kod) => Kontrahenci.FirstOrDefault(k => k.Kod == kod);

        public static Database Load(string fileName)
        {
            var db = Parse(File.ReadAllText(fileName));
            db.FileName = Path.GetFullPath(fileName);
            return db;
        }

        public static Database Parse(string json)
        {
            var db = JsonConvert.DeserializeObject<Database>(json, JsonSettings);
            foreach (Row row in db.Kontrahenci.Concat<Row>(db.DefDokHandlowych).Concat(db.DokHandlowe).Concat(db.Rozrachunki))
                row.Database = db;
            return db;
        }

        /// <summary>The data of a module, read once from its section of the data file.</summary>
        public T Module<T>(string name, Action<T> bind) where T : new()
        {
            if (!modules.TryGetValue(name, out var data))
            {
                T typed = Moduly.TryGetValue(name, out var token) ? token.ToObject<T>(JsonSerializer.Create(JsonSettings)) : new T();
                bind(typed);
                modules[name] = data = typed;
            }
            return (T)data;
        }

        public void Save()
        {
            foreach (var module in modules) Moduly[module.Key] = JToken.FromObject(module.Value, JsonSerializer.Create(JsonSettings));
            if (FileName != null) File.WriteAllText(FileName, JsonConvert.SerializeObject(this, JsonSettings));
        }

        public Login Login(string operatorName = null) =>
            new Login(this, Operatorzy.FirstOrDefault(o => operatorName == null || o.Name == operatorName)
                ?? throw new InvalidOperationException("Nie ma operatora " + operatorName));

        public DatabaseConnection OpenConnectionWithTransaction() => new DatabaseConnection();

        /// <summary>Whether the product is licensed; no licence is ever sold here.</summary>
        public bool IsLicensed(string product) => licences.Contains(product);

        /// <summary>Only a test's own call grants or takes back a licence.</summary>
        internal static void SetLicence(string product, bool granted)
        {
            if (granted) licences.Add(product); else licences.Remove(product);
        }
    }

    public class Login
    {
        internal Login(Database database, Operator @operator)
        {
            Database = database;
            Operator = @operator;
            StorageProvider = new StorageProvider(this);
        }
        public Database Database { get; }
        public Operator Operator { get; }
        public IStorageProvider StorageProvider { get; }
        public Session CreateSession(bool readOnly, bool config, string name = null) => new Session(this, name);
    }
}
