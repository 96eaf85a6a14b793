// Stand-in for the app's MQTT broker (MQTT 3.1.1 over TLS, persistent sessions) and the server logic behind it:
// devices publish everything on A/control/data/device/D; the server answers on A/control/devices/D, and broadcasts
// model saves on A/data/apps/<app>/models/<model>. Every payload sent is a UTF-8 JSON object.
using System.Buffers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Ixnovik.Server;

public class Broker
{
    // Models the device publishes under another name than its RemoteModelSet one.
    static readonly Dictionary<string, string> Aliases = new() {
        ["common.user"] = "common.userprofile", ["crm.extrainfometadata"] = "common.extrainfometadata" };
    // Answered to the sending device only (PublishDirection.Upstream), or only stored (no answer expected).
    static readonly HashSet<string> Upstream = new() {
        "calendr.appointment", "calendr.visit", "calendr.scheduling", "calendr.phonecall", "calendr.sendemail",
        "sales_fencing.userbreakinfo", "gamification.unlockedachievement" };
    static readonly HashSet<string> StoreOnly = new() { "sales_fencing.keepaliveinfo", "sales_fencing.userinofficeevent" };
    static readonly HashSet<string> Feed = new() { "crm.company", "crm.contact", "calendr.appointment", "calendr.visit", "notes.note" };
    static readonly string[] DeviceData = { "crm.opportunityrevoke", "notes.note", "goals.goalattributionstats" };

    readonly Store store;
    readonly MqttServer server;
    // The record each new save made, by its transaction id: the app sends a save again when a later one is answered
    // first (RetryPriorEntries), and that second copy is the same record, not a new one.
    readonly Dictionary<string, int> created = new();
    readonly Channel<(string Device, int User, int Account, byte[] Payload)> upstream =
        Channel.CreateUnbounded<(string, int, int, byte[])>();

    public Broker(Store store, X509Certificate2 certificate, int port)
    {
        this.store = store;
        var options = new MqttServerFactory().CreateServerOptionsBuilder()
            .WithoutDefaultEndpoint()
            .WithEncryptedEndpoint().WithEncryptedEndpointPort(port).WithEncryptionCertificate(certificate)
            .WithPersistentSessions(true)
            .WithMaxPendingMessagesPerClient(100000)
            .Build();
        server = new MqttServerFactory().CreateMqttServer(options);
        server.ValidatingConnectionAsync += Validate;
        server.InterceptingSubscriptionAsync += Subscribing;
        server.InterceptingPublishAsync += Publishing;
    }

    public async Task Start()
    {
        await server.StartAsync();
        _ = Task.Run(Work);
    }

    public async Task<long> Pending(string deviceId) =>
        (await server.GetSessionAsync(deviceId))?.PendingApplicationMessagesCount ?? 0;

    // Connections only for a user's username + key, with a client id that is one of that user's devices.
    Task Validate(ValidatingConnectionEventArgs e)
    {
        var user = store.UserByKey(e.UserName, e.Password);
        var device = store.Device(e.ClientId);
        if (user == null || device == null || (int?)device.Fields["user"] != user.Pk || (bool?)device.Fields["blocked"] == true)
        {
            Console.WriteLine($"mqtt: refused {e.ClientId} ({e.UserName})");
            e.ReasonCode = MqttConnectReasonCode.NotAuthorized;
            return Task.CompletedTask;
        }
        e.SessionItems["user"] = user.Pk;
        e.SessionItems["account"] = user.Account;
        Console.WriteLine($"mqtt: {e.ClientId} ({e.UserName}) connected, clean session {e.CleanSession}");
        return Task.CompletedTask;
    }

    // Subscriptions only to the four topics of the app (004 Sync/SyncTopics.cs).
    Task Subscribing(InterceptingSubscriptionEventArgs e)
    {
        var (a, u) = ((int)e.SessionItems["account"], (int)e.SessionItems["user"]);
        var allowed = new[] { $"{a}/data/#", $"{a}/control/user/{u}", $"{a}/control/devices/{e.ClientId}", "control/system/#" };
        if (!allowed.Contains(e.TopicFilter.Topic))
        {
            e.ProcessSubscription = false;
            e.Response.ReasonCode = MqttSubscribeReasonCode.NotAuthorized;
        }
        return Task.CompletedTask;
    }

    // Devices publish only upstream; those messages are handled here and go to nobody else. Server messages pass.
    async Task Publishing(InterceptingPublishEventArgs e)
    {
        if (e.SessionItems?["user"] is not int user) return;
        e.ProcessPublish = false;
        int account = (int)e.SessionItems["account"];
        if (e.ApplicationMessage.Topic == $"{account}/control/data/device/{e.ClientId}")
            await upstream.Writer.WriteAsync((e.ClientId, user, account, e.ApplicationMessage.Payload.ToArray()));
    }

    async Task Work()
    {
        await foreach (var m in upstream.Reader.ReadAllAsync())
        {
            try { await Handle(m.Device, m.User, m.Account, m.Payload); }
            catch (Exception ex) { Console.WriteLine($"mqtt: error handling a message of {m.Device}: {ex}"); }
        }
    }

    public Task Send(string topic, JsonObject payload)
    {
        Console.WriteLine($"mqtt: -> {topic} {payload["message_type"]}");
        var message = new MqttApplicationMessageBuilder().WithTopic(topic)
            .WithPayload(Encoding.UTF8.GetBytes(payload.ToJsonString(Store.Plain)))
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build();
        return server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = "server" });
    }

    public static string DeviceTopic(int account, string device) => $"{account}/control/devices/{device}";

    public static JsonObject ModelSave(Rec rec, string sender, JsonObject fields = null) => new() {
        ["model"] = rec.Model, ["pk"] = rec.Pk, ["fields"] = fields ?? Store.Public(rec.Fields),
        ["message_type"] = "MODEL_SAVE", ["sender"] = sender };

    async Task Handle(string device, int user, int account, byte[] payload)
    {
        var topic = DeviceTopic(account, device);
        JsonObject m;
        try { m = JsonNode.Parse(Encoding.UTF8.GetString(payload)).AsObject(); }
        catch (Exception)
        {
            await Send(topic, new JsonObject { ["message_type"] = "SAVE_ERROR", ["error"] = "The message is not a JSON object." });
            return;
        }
        string type = (string)m["message_type"];
        Console.WriteLine($"mqtt: <- {device} {type} {m["model"]}");
        switch (type)
        {
            case "MODEL_SAVE":
                await ModelSave(device, user, account, m);
                break;
            case "APP_SETTINGS_REQUEST":
                await Send(topic, new JsonObject { ["message_type"] = "CHANGE_SETTINGS", ["settings"] = store.RemoteSettings(account) });
                break;
            case "DEVICE_SPECIFIC_DATA_REQUEST":
                foreach (var r in store.Query(r => DeviceData.Contains(r.Model) && r.Account == account))
                    await Send(topic, ModelSave(r, "server"));
                break;
            case "MODEL_RESYNC":
                var model = Aliases.GetValueOrDefault((string)m["model"] ?? "", (string)m["model"]);
                var rec = store.Query(r => r.Model == model && r.Pk == (int?)(m["object_id"] ?? m["pk"]) && r.Account == account).FirstOrDefault();
                await Send(topic, rec != null ? ModelSave(rec, "server")
                    : new JsonObject { ["message_type"] = "SAVE_ERROR", ["error"] = $"No {model} {m["object_id"] ?? m["pk"]} on the server." });
                break;
            case "SEND_APPOINTMENT_CONFIRMATION_EMAIL":
                store.Outbox(new JsonObject { ["received_at"] = Store.Now(), ["user"] = user, ["device"] = device, ["message"] = m });
                break;
            default:
                Console.WriteLine($"mqtt: ignored message type {type}");
                break;
        }
    }

    async Task ModelSave(string device, int user, int account, JsonObject m)
    {
        var topic = DeviceTopic(account, device);
        string model = (string)m["model"];
        model = Aliases.GetValueOrDefault(model ?? "", model);
        var transaction = (string)m["transaction_uuid"];
        if (!Store.Models.Contains(model) || m["fields"] is not JsonObject fields)
        {
            await Send(topic, new JsonObject { ["message_type"] = "SAVE_ERROR", ["error"] = $"Unknown model {model}.", ["transaction_uuid"] = transaction });
            await Send(topic, new JsonObject { ["message_type"] = "OUTGOING_MESSAGE_EDIT", ["action"] = "unqueue", ["transaction_uuid"] = transaction });
            return;
        }
        fields = fields.DeepClone().AsObject();
        var internalId = fields["internal_id"]?.DeepClone();
        fields.Remove("internal_id");
        int? pk = (int?)m["pk"];

        if (model == "mobile.device")
        {
            pk = store.Device(device)?.Pk ?? pk;
            fields["device_id"] = device;
            fields["user"] = user;
            fields.Remove("was_deleted");   // kept by the server (single login, commands)
            fields.Remove("blocked");
            store.Save(model, pk, account, fields);
            await Send(topic, new JsonObject { ["message_type"] = "DEVICE_REGISTERED", ["transaction_uuid"] = transaction });
            return;
        }
        // The app sends file fields as paths on the server (S3UrlConverter); they are kept as full addresses.
        if (fields["attachment"] is JsonValue a && a.TryGetValue<string>(out var path) && path != "" && !path.Contains("://"))
            fields["attachment"] = "https://portal.worksite.example/" + path.TrimStart('/');

        if (pk == null && transaction != null && created.TryGetValue(transaction, out var known)) pk = known;
        var rec = store.Save(model, pk, account, fields);
        if (transaction != null) created.TryAdd(transaction, rec.Pk);
        if (Feed.Contains(model)) WriteFeed(rec, user, account);
        if (StoreOnly.Contains(model)) return;

        // The sender's own copy first (its internal_id lets it set the new pk), then everyone else's.
        var own = ModelSave(rec, device);
        own["fields"]["internal_id"] = internalId;
        own["transaction_uuid"] = transaction;
        await Send(topic, own);
        if (!Upstream.Contains(model))
        {
            var parts = model.Split('.');
            await Send($"{account}/data/apps/{parts[0]}/models/{parts[1]}", ModelSave(rec, device));
        }
    }

    void WriteFeed(Rec rec, int user, int account)
    {
        var author = store.Find("common.userprofile", user);
        var name = (string)(rec.Fields["brand_name"] ?? rec.Fields["name"] ?? rec.Fields["briefing"] ?? rec.Fields["value"]) ?? "";
        int? company = rec.Model == "crm.company" ? rec.Pk : (int?)rec.Fields["company"];
        store.Save("feed.feed", null, account, new JsonObject {
            ["account"] = account, ["feed_time"] = Store.Now(), ["is_private"] = false, ["company"] = company,
            ["rendered"] = $"{author?.Fields["first_name"]} {author?.Fields["last_name"]} saved {rec.Model.Split('.')[1]} {name}".Trim(),
            ["user_picture"] = $"https://crm.example/mobile/user_picture/{user}" });
    }
}
