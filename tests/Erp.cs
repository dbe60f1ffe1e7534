using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using PriveTec.ZK.StronaInternetowa._licence;
using Soneta.Business;
using Soneta.Business.App;
using Xunit;

// The licence is granted and taken back by tests, and the example writes to the console: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriveTec.ZK.StronaInternetowa.Tests
{
    /// <summary>
    /// The example's sample data in a folder of its own, the portal replacement in-process on a free
    /// port with its sample seed, and the example run as the ERP's start.
    /// </summary>
    public sealed class Erp : IDisposable
    {
        private readonly WebApplication portal;
        public string DataFile { get; }
        public string StateFile { get; }

        public Erp(Action<JsonObject> seed = null, string token = "sekret")
        {
            Database.SetLicence(LicenceChecker.Product, true);
            string folder = Directory.CreateTempSubdirectory("zk").FullName;
            DataFile = Path.Combine(folder, "data.json");
            StateFile = Path.Combine(folder, "portal.json");
            var state = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "portal.json"))).AsObject();
            seed?.Invoke(state);
            File.WriteAllText(StateFile, state.ToJsonString());
            portal = PortalServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--token", "sekret", "--state", StateFile });
            portal.StartAsync().Wait();
            File.WriteAllText(DataFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.json"))
                .Replace("http://127.0.0.1:5080", portal.Urls.First()).Replace("\"sekret\"", $"\"{token}\""));
        }

        /// <summary>Runs the example on the data file; gives its exit code and what it printed.</summary>
        public (int Code, string Output) Run(params string[] args)
        {
            var (output, error) = (Console.Out, Console.Error);
            var printed = new StringWriter();
            Console.SetOut(printed);
            Console.SetError(TextWriter.Null);
            try
            {
                int code = (int)Assembly.Load("example").EntryPoint.Invoke(null, new object[] { args.Prepend(DataFile).ToArray() });
                return (code, printed.ToString());
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
        }

        public Session Open() => Database.Load(DataFile).Login().CreateSession(false, false);
        public JsonNode Portal => JsonNode.Parse(File.ReadAllText(StateFile));
        public JsonNode User(string email) => Portal["users"].AsArray().Single(u => (string)u["email"] == email);
        public void Dispose() => portal.StopAsync().Wait();
    }
}
