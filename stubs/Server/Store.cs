// Stand-in for the app's servers: the data they keep (records of every model by account, devices, bundle marks,
// remote settings, uploads, the e-mail outbox), in plain JSON files in the data folder.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Ixnovik.Server;

public class Rec
{
    public string Model { get; set; }
    public int Pk { get; set; }
    public int Account { get; set; }
    public long Rev { get; set; }
    public JsonObject Fields { get; set; }
}

public class State
{
    public long Rev { get; set; }
    public List<Rec> Records { get; set; } = new();
    public Dictionary<string, long> Bundles { get; set; } = new();
    public Dictionary<string, JsonObject> RemoteSettings { get; set; } = new();
}

public class Store
{
    // The app's RemoteModelSet names in its order (004 Sync/RemoteModelSet.cs), and those left out of the bundle.
    public static readonly string[] Models = {
        "common.account", "common.accountworkingday", "common.accountholiday", "common.userprofile", "crm.company",
        "crm.companypermission", "crm.address", "geolocation.location", "crm.contact", "crm.email", "crm.phone",
        "crm.opportunity", "crm.opportunityinvite", "crm.opportunityrevoke", "crm.proposal", "crm.proposalappraisal",
        "calendr.appointment", "calendr.visit", "calendr.scheduling", "calendr.phonecall", "calendr.sendemail",
        "calendr.appointmentformdata", "common.extrainfometadata", "crm.proposalextrainfo", "suggestions.suggestion",
        "tagging.tag", "tagging.tagattribution", "notes.note", "sales_fencing.keepaliveinfo", "sales_fencing.userbreakinfo",
        "sales_fencing.userinofficeevent", "goals.goalattributionstats", "gamification.achievement",
        "gamification.unlockedachievement", "sales_fencing.userstats", "sales_fencing.statschampions", "mobile.device",
        "customforms.customform", "customforms.customformdata", "customforms.customformdatamedia", "crm.companycontext" };
    public static readonly HashSet<string> NotInBundle = new() {
        "crm.opportunityrevoke", "notes.note", "sales_fencing.keepaliveinfo", "sales_fencing.userinofficeevent",
        "goals.goalattributionstats", "mobile.device", "customforms.customformdatamedia" };

    // JSON as the app's own serializer writes it: compact, non-ASCII and '+' left as they are.
    public static readonly JsonSerializerOptions Plain = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    readonly object gate = new();
    readonly string folder;
    State state;

    public string Folder => folder;

    public Store(string dataFolder, string seedFile)
    {
        folder = dataFolder;
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, "state.json");
        if (File.Exists(file))
            state = JsonSerializer.Deserialize<State>(File.ReadAllText(file));
        else
        {
            state = new State();
            LoadSeed(seedFile);
            Persist();
        }
    }

    public static string Now() => DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

    void LoadSeed(string seedFile)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
        int account = (int)seed["account"];
        foreach (var (key, value) in seed["remote_settings"].AsObject())
            state.RemoteSettings[key] = value.AsObject().DeepClone().AsObject();
        foreach (var (path, text) in seed["files"]?.AsObject() ?? new JsonObject())
        {
            var target = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(target, (string)text);
        }
        foreach (var node in seed["records"].AsArray())
        {
            var fields = Dates(node["fields"].DeepClone()).AsObject();
            string model = (string)node["model"];
            int pk = (int)node["pk"];
            int acc = model == "common.account" ? pk : (int?)fields["account"] ?? account;
            state.Records.Add(new Rec { Model = model, Pk = pk, Account = acc, Rev = ++state.Rev, Fields = fields });
        }
    }

    // "@day+N HH:MM" in the seed: a local date-time N days from today.
    static JsonNode Dates(JsonNode node)
    {
        if (node is JsonObject o)
            foreach (var key in o.Select(p => p.Key).ToList())
                o[key] = Dates(o[key]?.DeepClone());
        else if (node is JsonArray a)
            for (int i = 0; i < a.Count; i++)
                a[i] = Dates(a[i]?.DeepClone());
        else if (node is JsonValue v && v.TryGetValue<string>(out var s))
        {
            var m = Regex.Match(s, @"^@day([+-]\d+) (\d\d):(\d\d)$");
            if (m.Success)
            {
                var t = DateTime.Today.AddDays(int.Parse(m.Groups[1].Value))
                    .AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value));
                return JsonValue.Create(t.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture));
            }
        }
        return node;
    }

    void Persist()
    {
        var file = Path.Combine(folder, "state.json");
        File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(state, Plain));
        File.Move(file + ".tmp", file, true);
    }

    public List<Rec> Query(Func<Rec, bool> where)
    {
        lock (gate) return state.Records.Where(where).ToList();
    }

    public Rec Find(string model, int pk) => Query(r => r.Model == model && r.Pk == pk).FirstOrDefault();

    /// <summary>Stores a record: a new pk when it has none, fields merged over the stored ones, a new revision.</summary>
    public Rec Save(string model, int? pk, int account, JsonObject fields)
    {
        lock (gate)
        {
            var rec = pk > 0 ? state.Records.FirstOrDefault(r => r.Model == model && r.Pk == pk) : null;
            if (rec == null)
            {
                int next = state.Records.Where(r => r.Model == model).Select(r => r.Pk).DefaultIfEmpty(0).Max() + 1;
                rec = new Rec { Model = model, Pk = pk > 0 ? pk.Value : next, Account = account, Fields = new JsonObject() };
                state.Records.Add(rec);
            }
            // A new object, so that readers holding the old one never see it change.
            var merged = rec.Fields.DeepClone().AsObject();
            foreach (var (key, value) in fields)
                merged[key] = value?.DeepClone();
            rec.Fields = merged;
            rec.Rev = ++state.Rev;
            Persist();
            return rec;
        }
    }

    public JsonObject RemoteSettings(int account, JsonObject change = null)
    {
        lock (gate)
        {
            if (!state.RemoteSettings.TryGetValue(account.ToString(), out var settings))
                state.RemoteSettings[account.ToString()] = settings = new JsonObject();
            if (change != null)
            {
                foreach (var (key, value) in change)
                    settings[key] = value?.DeepClone();
                Persist();
            }
            return settings.DeepClone().AsObject();
        }
    }

    // Users and devices are records too (common.userprofile, mobile.device).
    public Rec UserByEmail(string email) =>
        Query(r => r.Model == "common.userprofile" && string.Equals((string)r.Fields["email"], email?.Trim(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

    public Rec UserByKey(string username, string key) =>
        Query(r => r.Model == "common.userprofile" && !string.IsNullOrEmpty(key) && (string)r.Fields["username"] == username
            && (string)r.Fields["key"] == key && (bool?)r.Fields["is_active"] != false).FirstOrDefault();

    public Rec Device(string deviceId) =>
        Query(r => r.Model == "mobile.device" && (string)r.Fields["device_id"] == deviceId).FirstOrDefault();

    public List<Rec> Devices(int user) =>
        Query(r => r.Model == "mobile.device" && (int?)r.Fields["user"] == user && (bool?)r.Fields["was_deleted"] != true);

    /// <summary>The user a device id belongs to, when the key is that user's.</summary>
    public Rec UserByDevice(string deviceId, string key)
    {
        var device = Device(deviceId);
        var user = device == null ? null : Find("common.userprofile", (int)device.Fields["user"]);
        return user != null && (string)user.Fields["key"] == key ? user : null;
    }

    /// <summary>The gzip-ready text of the bundle (sections in RemoteModelSet order) and the revision it holds.</summary>
    public (string Text, long Rev) Bundle(int account)
    {
        lock (gate)
        {
            var text = new System.Text.StringBuilder();
            foreach (var model in Models.Where(m => !NotInBundle.Contains(m)))
            {
                text.Append('@').Append(model).Append('\n');
                foreach (var r in state.Records.Where(r => r.Model == model && r.Account == account).OrderBy(r => r.Pk))
                    text.Append(new JsonObject { ["pk"] = r.Pk, ["fields"] = Public(r.Fields) }.ToJsonString(Store.Plain)).Append('\n');
            }
            return (text.ToString(), state.Rev);
        }
    }

    public void MarkBundle(string deviceId, long rev)
    {
        lock (gate) { state.Bundles[deviceId] = rev; Persist(); }
    }

    /// <summary>Records of the bundle's models changed since this device's bundle, one Django record a line.</summary>
    public string Journal(int account, string deviceId)
    {
        lock (gate)
        {
            if (!state.Bundles.TryGetValue(deviceId, out var since)) return "";
            var lines = Models.Where(m => !NotInBundle.Contains(m))
                .SelectMany(m => state.Records.Where(r => r.Model == m && r.Account == account && r.Rev > since).OrderBy(r => r.Rev))
                .Select(r => Record(r).ToJsonString(Store.Plain));
            return string.Concat(lines.Select(l => l + "\n"));
        }
    }

    public static JsonObject Public(JsonObject fields)
    {
        var copy = fields.DeepClone().AsObject();
        copy.Remove("password");
        return copy;
    }

    public static JsonObject Record(Rec r) =>
        new() { ["model"] = r.Model, ["pk"] = r.Pk, ["fields"] = Public(r.Fields) };

    public void Outbox(JsonObject entry)
    {
        lock (gate) File.AppendAllText(Path.Combine(folder, "outbox.jsonl"), entry.ToJsonString(Store.Plain) + "\n");
    }
}
