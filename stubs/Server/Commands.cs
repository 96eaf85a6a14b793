// Stand-in for the app's servers: the commands the server sends to a user's devices (the `send` tool / admin route).
// The JSON given is merged over the defaults; for CHANGE_SETTINGS and CHANGE_ACCOUNT_SETTINGS it is the change, stored first.
using System.Text.Json.Nodes;

namespace Ixnovik.Server;

public static class Commands
{
    public static readonly string[] Names = {
        "RELOAD_DATABASE", "REQUEST_DATABASE", "RESET_APP_DATA", "REMOTE_LOGOUT", "CHANGE_SETTINGS", "CHANGE_ACCOUNT_SETTINGS",
        "COUPLE_DPK", "MODEL_RESYNC", "OUTGOING_MESSAGE_EDIT", "SAVE_ERROR", "REQUEST_DEVICE_INFO", "APP_VERSION", "MODEL_SAVE" };

    public static async Task<JsonObject> Send(Store store, Broker broker, string command, Rec user, JsonObject given)
    {
        if (!Names.Contains(command)) return null;
        int account = user.Account;
        var payload = new JsonObject { ["message_type"] = command };
        switch (command)
        {
            case "RELOAD_DATABASE":
                payload["title"] = "Data reload";
                payload["message"] = "The server asked this device to download its data again.";
                break;
            case "SAVE_ERROR":
                payload["error"] = "Error reported by the server.";
                break;
            case "APP_VERSION":
                payload["app_version"] = 1;
                payload["title"] = "New version";
                payload["message"] = "A new version of the app is available.";
                payload["url_ios"] = "";
                payload["package_name"] = "com.ixnovik.app"; // the Android app's package (its manifest)
                break;
            case "CHANGE_SETTINGS":
                payload["settings"] = store.RemoteSettings(account, given);
                given = new JsonObject();
                break;
            case "MODEL_SAVE":
                // A record saved elsewhere (the back office, another device): stored, then broadcast as the server does.
                string model = (string)given["model"];
                var record = Broker.ModelSave(store.Save(model, (int?)given["pk"], account, given["fields"].AsObject()), "back-office");
                var dataTopic = $"{account}/data/apps/{model.Replace(".", "/models/")}";
                await broker.Send(dataTopic, record);
                return new JsonObject { ["sent"] = new JsonArray(dataTopic), ["payload"] = record.DeepClone() };
            case "CHANGE_ACCOUNT_SETTINGS":
                given["modification_timestamp"] ??= Store.Now();
                // Sent on the user topic: on a device topic without a sender the app would take it as its own echo.
                payload["settings"] = Store.Record(store.Save("common.account", account, account, given));
                payload["message"] = new JsonObject { ["title"] = "Account settings", ["message"] = "The account settings changed." };
                var userTopic = $"{account}/control/user/{user.Pk}";
                await broker.Send(userTopic, payload);
                return new JsonObject { ["sent"] = new JsonArray(userTopic), ["payload"] = payload };
        }
        foreach (var (key, value) in given)
            payload[key] = value?.DeepClone();

        var sent = new JsonArray();
        foreach (var device in store.Devices(user.Pk))
        {
            string id = (string)device.Fields["device_id"];
            var message = payload.DeepClone().AsObject();
            if (command == "RESET_APP_DATA")
            {
                message["account"] ??= account;
                message["user"] ??= user.Pk;
                message["device_id"] ??= id;
                message["client_id"] ??= id;
                message["new_device_id"] ??= "";
                message["new_client_id"] ??= "";
            }
            // A device told to wipe itself no longer counts as one of the user's devices.
            if (command is "RESET_APP_DATA" or "REMOTE_LOGOUT")
                store.Save("mobile.device", device.Pk, account, new JsonObject { ["was_deleted"] = true });
            await broker.Send(Broker.DeviceTopic(account, id), message);
            sent.Add(Broker.DeviceTopic(account, id));
        }
        return new JsonObject { ["sent"] = sent, ["payload"] = payload };
    }
}
