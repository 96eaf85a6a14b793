/*
 * Applies account settings sent as a command. The "settings" object is wrapped in a new
 * CommandReceivedMessage and passed to the model save handler, which stores it the same way it
 * stores any received model.
 */
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Helpers;
using Ixnovik.Sync.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Ixnovik.Sync.MessageHandlers
{
    public class ChangeAccountSettingsHandler : IMessageHandler
    {
        internal static Lazy<ChangeAccountSettingsHandler> Instance =
            new Lazy<ChangeAccountSettingsHandler>(() => { return new ChangeAccountSettingsHandler(); });


        public string MessageType => "CHANGE_ACCOUNT_SETTINGS";

        private ChangeAccountSettingsHandler() { }

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            // The cast throws if "settings" holds anything other than a JSON object.
            JObject settings = (JObject)message.Data["settings"];

            // IsDuplicate is forced to false, and RawMessage is rebuilt from the settings alone.
            // The save handler therefore sees only this inner payload, under the original topic.
            ModelSaveHandler.Instance.Value.Handle(sender, new CommandReceivedMessage
            {
                Data = settings,
                Topic = message.Topic,
                RawMessage = settings.ToString(Formatting.None),
                IsDuplicate = false
            });

            JToken notification;

            // The optional "message" entry carries a title under "title" and a body under
            // "message".
            if (message.Data.TryGetValue("message", out notification))
            {
                string title = notification.Value<string>("title");
                string body = notification.Value<string>("message");
            }
        }
    }
}
