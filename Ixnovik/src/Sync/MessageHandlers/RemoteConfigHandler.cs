/*
 * Applies settings pushed by the server: each property of the command's settings object is passed
 * by name and value to RemoteConfig, and RemoteConfig is then marked as received.
 */
using System;
using Ixnovik.Helpers;
using Ixnovik.Messages;
using Newtonsoft.Json.Linq;
using System.Linq;
using Microsoft.AppCenter.Analytics;

namespace Ixnovik.Sync.MessageHandlers
{
    public class RemoteConfigHandler : IMessageHandler
    {
        internal static Lazy<RemoteConfigHandler> Instance = new Lazy<RemoteConfigHandler>(() => new RemoteConfigHandler());

        public string MessageType => "CHANGE_SETTINGS";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            SaveSettings(message.Data);
        }

        /// <summary>
        /// Save settings that came from the server to the app
        /// </summary>
        /// <param name="data">Message with all settings to be saved</param>
        private void SaveSettings(JObject data)
        {
            try
            {
                // If settings is absent or is not an object, the cast yields null and Properties
                // throws; the catch logs and tracks that and leaves Received unset.
                var settingsToSave = data["settings"] as JObject;
                var keysToSave = settingsToSave.Properties().Select(p => p.Name);
                foreach (var key in keysToSave)
                {
                    RemoteConfig.ChangeSetting(key, settingsToSave[key]);
                }

                // Reached only after every key has been applied, so a failure midway leaves the
                // earlier keys changed but Received untouched.
                RemoteConfig.Received = true;
                Console.WriteLine("SETTINGS received from server.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving received settings: {0}", ex);
                ExceptionTracker.Track(ex);
            }
        }
    }
}
