// Stand-in for the app's servers (portal.worksite.example, sync.example, crm.example over HTTPS on 443 and
// mqtt-broker.example / sync.example MQTT over TLS on 8883), one process, from the seed file it ships.
// Settings (command line --Name=value or environment): DataFolder, CertFolder, HttpsPort, MqttPort, HttpPort (CRL), AdminPort,
// Seed.
// `send <command> <user> [json]` publishes a server command to a user's devices through the running server.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Ixnovik.Server;

var words = args.Where(a => !a.StartsWith("--")).ToArray();
var builder = WebApplication.CreateBuilder(args.Where(a => a.StartsWith("--")).ToArray());
var config = builder.Configuration;
int adminPort = config.GetValue("AdminPort", 8180);
// The server's clock ahead (or behind) by this many minutes, to try the app's clock check; admin POST /admin/clock/{minutes} changes it.
double clockOffset = config.GetValue("ClockOffsetMinutes", 0.0);

if (words.FirstOrDefault() == "send")
{
    if (words.Length < 3) { Console.Error.WriteLine("usage: send <command> <user> [json]"); return 2; }
    using var http = new HttpClient();
    var body = new StringContent(words.Length > 3 ? words[3] : "{}", Encoding.UTF8, "application/json");
    var response = await http.PostAsync($"http://127.0.0.1:{adminPort}/admin/send/{words[1]}/{Uri.EscapeDataString(words[2])}", body);
    Console.WriteLine(await response.Content.ReadAsStringAsync());
    return response.IsSuccessStatusCode ? 0 : 1;
}

var certs = config.GetValue("CertFolder", "/var/lib/ixnovik-server/certs");
var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "server.crt"), Path.Combine(certs, "server.key"));
var store = new Store(config.GetValue("DataFolder", "/var/lib/ixnovik-server/data"),
    config.GetValue("Seed", Path.Combine(AppContext.BaseDirectory, "seed.json")));
var broker = new Broker(store, certificate, config.GetValue("MqttPort", 8883));
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Any, config.GetValue("HttpsPort", 443), l => l.UseHttps(certificate));
    k.Listen(IPAddress.Loopback, adminPort);
    if (config.GetValue("HttpPort", 80) > 0) k.Listen(IPAddress.Any, config.GetValue("HttpPort", 80));
});
var app = builder.Build();
await broker.Start();

// Requests log one line each.
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"http: {context.Request.Method} {context.Request.Host}{context.Request.Path} -> {context.Response.StatusCode}");
});

IResult Unauthorized(string text) => Results.Text(text, "text/plain", Encoding.UTF8, 401);
IResult Json(JsonNode node) => Results.Text(node.ToJsonString(Store.Plain), "application/json", Encoding.UTF8);
async Task<JsonObject> Body(HttpRequest request)
{
    using var reader = new StreamReader(request.Body, Encoding.UTF8);
    try { return JsonNode.Parse(await reader.ReadToEndAsync()) as JsonObject ?? new JsonObject(); }
    catch (Exception) { return new JsonObject(); }
}
Rec QueryUser(HttpRequest r, string keyName = "key") => store.UserByKey(r.Query["username"], r.Query[keyName]);
Rec HeaderUser(HttpRequest r) => store.UserByDevice(r.Headers["ixnovik-auth-device"], r.Headers["ixnovik-auth-key"]);

// The body is JSON sent as text/plain. 401 carries the text the app shows.
app.MapPost("/mobile/login/", async (HttpRequest request) =>
{
    var body = await Body(request);
    var user = store.UserByEmail((string)body["email"]);
    if (user == null || (string)user.Fields["password"] != (string)body["password"])
        return Unauthorized("E-mail or password is incorrect.");
    if ((bool?)user.Fields["is_active"] == false)
        return Unauthorized("This user is inactive. Ask your manager to activate it.");
    var answer = Store.Public(user.Fields);
    answer["pk"] = user.Pk;
    answer["account"] = user.Account;
    answer["has_devices"] = store.Devices(user.Pk).Any(d => (string)d.Fields["device_id"] != (string)body["device_id"]);
    return Json(answer);
});

// Single login: the user's other devices are reset and no longer count as theirs.
app.MapPost("/mobile/device/register/", async (HttpRequest request) =>
{
    var body = await Body(request);
    var user = store.UserByKey((string)body["username"], (string)body["key"]);
    string deviceId = (string)body["device_id"];
    if (user == null) return Unauthorized("Invalid credentials.");
    if (string.IsNullOrEmpty(deviceId)) return Results.BadRequest("device_id is required.");
    foreach (var old in store.Devices(user.Pk).Where(d => (string)d.Fields["device_id"] != deviceId))
    {
        string oldId = (string)old.Fields["device_id"];
        await broker.Send(Broker.DeviceTopic(user.Account, oldId), new JsonObject {
            ["message_type"] = "RESET_APP_DATA", ["account"] = user.Account, ["user"] = user.Pk,
            ["device_id"] = oldId, ["client_id"] = oldId, ["new_device_id"] = deviceId, ["new_client_id"] = deviceId });
        store.Save("mobile.device", old.Pk, user.Account, new JsonObject { ["was_deleted"] = true });
    }
    int.TryParse(body["app_build"]?.ToString(), out var build);
    var device = store.Save("mobile.device", store.Device(deviceId)?.Pk, user.Account, new JsonObject {
        ["account"] = user.Account, ["user"] = user.Pk, ["device_id"] = deviceId, ["app_version"] = (string)body["app_version"],
        ["app_build"] = build, ["os"] = (string)body["os"], ["os_version"] = (string)body["os_version"],
        ["creation_at"] = Store.Now(), ["blocked"] = false, ["was_deleted"] = false });
    return Results.Text(device.Pk.ToString(), "text/plain");
});

app.MapGet("/mobile/download/bundle/", (HttpRequest request) =>
{
    var user = QueryUser(request);
    if (user == null) return Unauthorized("Invalid credentials.");
    if (string.IsNullOrEmpty(request.Query["client_id"])) return Results.BadRequest("client_id is required.");
    var (text, rev) = store.Bundle(user.Account);
    var output = new MemoryStream();
    using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
        gzip.Write(Encoding.UTF8.GetBytes(text));
    store.MarkBundle(request.Query["client_id"], rev);
    return Results.Bytes(output.ToArray(), "application/octet-stream");
});

app.MapGet("/mobile/download/journal/", (HttpRequest request) =>
{
    var user = QueryUser(request);
    return user == null ? Unauthorized("Invalid credentials.")
        : Results.Text(store.Journal(user.Account, request.Query["client_id"]), "text/plain", Encoding.UTF8);
});

app.MapGet("/mobile/sync/status/", async (HttpRequest request) =>
{
    var user = HeaderUser(request);
    return user == null ? Results.Json(new { detail = "Invalid credentials." }, statusCode: 401)
        : Json(new JsonObject { ["client_queue_len"] = await broker.Pending(request.Headers["ixnovik-auth-device"]) });
});

// An offset form (+00:00): the app reads it into local time.
app.MapGet("/mobile/server_time/", (HttpRequest request) => HeaderUser(request) == null
    ? Results.Json(new { detail = "Invalid credentials." }, statusCode: 401)
    : Json(new JsonObject { ["utc_time"] = DateTime.UtcNow.AddMinutes(clockOffset).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+00:00'") }));

app.MapPost("/mobile/receive_database/", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var user = store.UserByKey(form["username"], form["key"]);
    var file = form.Files.GetFile("file");
    if (user == null) return Unauthorized("Invalid credentials.");
    if (file == null) return Results.BadRequest("The file part is missing.");
    var folder = Path.Combine(store.Folder, "uploads", Path.GetFileName(form["device_id"].ToString()));
    Directory.CreateDirectory(folder);
    var target = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".db");
    using (var output = File.Create(target))
        await file.CopyToAsync(output);
    return Json(new JsonObject { ["status"] = "received", ["size"] = file.Length });
});

// Paged feed of the account, newest first; label=C&content_id=<company pk> narrows it to a company.
app.MapGet("/feed/list/", (HttpRequest request) =>
{
    var user = QueryUser(request, "api_key");
    if (user == null) return Unauthorized("Invalid credentials.");
    int.TryParse(request.Query["limit"], out var limit);
    int.TryParse(request.Query["offset"], out var offset);
    int.TryParse(request.Query["content_id"], out var company);
    var page = store.Query(r => r.Model == "feed.feed" && r.Account == user.Account
            && (request.Query["label"] != "C" || (int?)r.Fields["company"] == company))
        .OrderByDescending(r => (string)r.Fields["feed_time"]).ThenByDescending(r => r.Pk).Skip(offset).Take(limit > 0 ? limit : 15)
        .Select(r => (JsonNode)Store.Record(r));
    return Json(new JsonArray(page.ToArray()));
});

// No pictures are kept: every user gets the same blank placeholder.
var blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");
app.MapGet("/mobile/user_picture/{id:int}", (int id) =>
    store.Find("common.userprofile", id) == null ? Results.NotFound() : Results.Bytes(blank, "image/png"));

// The CA's revocation list (setup-host.sh), named in the certificate, for TLS clients that check revocation.
app.MapGet("/ixnovik-ca-{serial}.crl", () => Results.File(Path.Combine(certs, "ca.crl.der"), "application/pkix-crl"));

// Files named by the records (visit attachments).
app.MapGet("/media/{**path}", (string path) =>
{
    var root = Path.GetFullPath(Path.Combine(store.Folder, "media"));
    var file = Path.GetFullPath(Path.Combine(root, path));
    return file.StartsWith(root + "/") && File.Exists(file) ? Results.File(file, "application/octet-stream", Path.GetFileName(file)) : Results.NotFound();
});

app.MapPost("/admin/send/{command}/{who}", async (string command, string who, HttpRequest request) =>
{
    if (request.HttpContext.Connection.LocalPort != adminPort) return Results.NotFound();
    var user = store.Query(r => r.Model == "common.userprofile"
        && (who == r.Pk.ToString() || who == (string)r.Fields["username"] || string.Equals(who, (string)r.Fields["email"], StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
    if (user == null) return Results.NotFound($"No user {who}.");
    var sent = await Commands.Send(store, broker, command.ToUpperInvariant(), user, await Body(request));
    return sent == null ? Results.BadRequest($"Unknown command {command}. Known: {string.Join(", ", Commands.Names)}") : Json(sent);
});

app.MapPost("/admin/clock/{minutes:double}", (double minutes, HttpRequest request) =>
{
    if (request.HttpContext.Connection.LocalPort != adminPort) return Results.NotFound();
    clockOffset = minutes;
    return Results.Ok();
});

Console.WriteLine($"ixnovik-server: data in {store.Folder}, admin on 127.0.0.1:{adminPort}");
await app.RunAsync();
return 0;
