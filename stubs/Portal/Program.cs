// Small working replacement of the water utility's customer web portal, answering each address
// that src/Model/APIClient.cs calls. Start: --urls http://127.0.0.1:PORT --token TOKEN --state FILE.
// The whole state is kept in FILE (JSON), read at start and written after every change.
using System.Text.Json.Nodes;

PortalServer.Build(args).Run();

public static class PortalServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        string token = app.Configuration["token"], stateFile = app.Configuration["state"];
        var state = File.Exists(stateFile) ? JsonNode.Parse(File.ReadAllText(stateFile)).AsObject() : new JsonObject();
        var gate = new object();

        JsonArray Users() => List(state, "users");
        IEnumerable<JsonNode> Active() => Users().Where(u => u["deactivated"]?.GetValue<bool>() != true);
        JsonNode UserOf(string email) => Active().FirstOrDefault(u => (string)u["email"] == email);
        JsonObject Map(string name) => (JsonObject)(state[name] ??= new JsonObject());
        IResult Change(Func<IResult> change)
        {
            lock (gate)
            {
                var result = change();
                File.WriteAllText(stateFile, state.ToJsonString(new() { WriteIndented = true }));
                return result;
            }
        }
        async Task<JsonNode> Body(HttpRequest request) => JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
        IResult Link(JsonNode user, string clientId, string accountNumber)
        {
            var clients = List(user, "Clients");
            var client = clients.FirstOrDefault(c => (string)c["client_id"] == clientId);
            if (client == null) clients.Add(client = new JsonObject { ["client_id"] = clientId });
            client["is_verified"] = 1;
            if (accountNumber != null) client["account_number"] = accountNumber;
            return Results.Ok();
        }
        IResult NoUser(string email) => Results.NotFound(new { message = $"Nie ma użytkownika {email}" });
        // Adds each item, replacing one with the same key.
        void Upsert(JsonArray list, JsonArray items, string key)
        {
            foreach (var item in items.ToList())
            {
                list.Where(i => (string)i[key] == (string)item[key]).ToList().ForEach(i => list.Remove(i));
                list.Add(item.DeepClone());
            }
        }

        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Authorization != "Bearer " + token) context.Response.StatusCode = 401;
            else await next();
        });

        app.MapGet("/api/klienci", () => Results.Json(Active().Select(u => new
        {
            email = (string)u["email"],
            Clients = List(u, "Clients").Select(c => new { client_id = (string)c["client_id"], is_verified = (int)c["is_verified"] })
        })));

        app.MapPost("/api/weryfikacja", async (HttpRequest request) =>
        {
            var body = await Body(request);
            return Change(() => UserOf((string)body["email"]) is JsonNode user
                ? Link(user, (string)body["client_id"], (string)body["account_number"]) : NoUser((string)body["email"]));
        });

        app.MapPost("/api/przenies-klienta", async (HttpRequest request) =>
        {
            var body = await Body(request);
            string clientId = (string)body["client_id"];
            return Change(() =>
            {
                if (UserOf((string)body["email"]) is not JsonNode user) return NoUser((string)body["email"]);
                foreach (var other in Users().Where(u => u != user))
                    List(other, "Clients").Where(c => (string)c["client_id"] == clientId).ToList().ForEach(c => List(other, "Clients").Remove(c));
                return Link(user, clientId, null);
            });
        });

        app.MapPost("/api/liczniki-wodomierze", async (HttpRequest request) =>
        {
            var body = await Body(request);
            return Change(() => { Map("meters")[(string)body["client_id"]] = body["Liczniki"]?.DeepClone() ?? new JsonArray(); return Results.Ok(); });
        });

        app.MapPost("/api/faktury/plik/{code}", async (string code, HttpRequest request) =>
        {
            var file = (await request.ReadFormAsync()).Files["plik_bit"];
            if (file == null) return Results.BadRequest(new { message = "Brak pliku plik_bit" });
            var item = new JsonObject { ["name"] = file.FileName, ["size"] = file.Length };
            return Change(() => { Upsert(List(Map("invoice_files"), code), new JsonArray(item), "name"); return Results.Ok(); });
        });

        app.MapPost("/api/faktury2/{clientId}", async (string clientId, HttpRequest request) =>
        {
            var body = (await Body(request)).AsArray();
            return Change(() => { Upsert(List(Map("invoices"), clientId), body, "uuid"); return Results.Ok(); });
        });

        app.MapGet("/api/rozrachunki/klient/{code}", (string code) => Results.Text((Map("settlements")[code] ?? new JsonArray()).ToJsonString(), "application/json"));

        app.MapPost("/api/rozrachunki/uuid/usun", async (HttpRequest request) =>
        {
            var uuids = (await Body(request)).AsArray().Select(s => (string)s["uuid_settlement"]).ToHashSet();
            return Change(() =>
            {
                foreach (var client in Map("settlements"))
                    client.Value.AsArray().Where(s => uuids.Contains((string)s["uuid_settlement"])).ToList().ForEach(s => client.Value.AsArray().Remove(s));
                return Results.Ok();
            });
        });

        app.MapPost("/api/rozrachunki/{code}", async (string code, HttpRequest request) =>
        {
            var body = (await Body(request)).AsArray();
            return Change(() => { Upsert(List(Map("settlements"), code), body, "uuid_settlement"); return Results.Ok(); });
        });

        app.MapPost("/api/saldo", async (HttpRequest request) =>
        {
            var body = await Body(request);
            return Change(() => { Map("balances")[(string)body["client_id"]] = body["balance"].DeepClone(); return Results.Ok(); });
        });

        app.MapPost("/api/odczyty/dodaj", async (HttpRequest request) =>
        {
            var body = (await Body(request)).AsArray();
            return Change(() => { foreach (var reading in body) List(state, "readings").Add(reading.DeepClone()); return Results.Ok(); });
        });

        app.MapPost("/api/klienci-rachunek", async (HttpRequest request) =>
        {
            var body = (await Body(request)).AsArray();
            return Change(() =>
            {
                foreach (var item in body)
                    foreach (var client in Active().SelectMany(u => List(u, "Clients")).Where(c => (string)c["client_id"] == (string)item["client_id"]))
                        client["account_number"] = (string)item["account_number"];
                return Results.Ok();
            });
        });

        app.MapGet("/api/deaktywacja/user", () => Results.Json(Active().Where(u => u["deactivation_requested"]?.GetValue<bool>() == true).Select(u => new
        {
            id = (int)u["id"],
            email = (string)u["email"],
            uuid_user = (string)u["uuid_user"],
            clients = List(u, "Clients").Select(c => new { user_id = (int)u["id"], client_id = (string)c["client_id"] })
        })));

        app.MapPost("/api/deaktywacja/user", async (HttpRequest request) =>
        {
            var ids = (await Body(request)).AsArray().Select(u => (int)u["id"]).ToHashSet();
            return Change(() =>
            {
                foreach (var user in Active().Where(u => ids.Contains((int)u["id"])).ToList()) user["deactivated"] = true;
                return Results.Ok();
            });
        });

        return app;
    }

    private static JsonArray List(JsonNode node, string name) => (JsonArray)(node[name] ??= new JsonArray());
}
