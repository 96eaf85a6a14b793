/*
 * Wipes local app data when a reset command names this device's account, user and device id, and
 * gives the device a different new id.
 */
using Ixnovik;
using Ixnovik.Messages;
using Microsoft.AppCenter.Analytics;
using System;

namespace Ixnovik.Sync.MessageHandlers
{
    public class ResetAppDataHandler : IMessageHandler
    {
        internal static Lazy<ResetAppDataHandler> Instance = new Lazy<ResetAppDataHandler>(() => new ResetAppDataHandler());

        private ResetAppDataHandler() { }

        public string MessageType => "RESET_APP_DATA";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            var data = message.Data;
            var accountId = data.Value<int?>("account");
            var userId = data.Value<int?>("user");
            var clientId = data.Value<string>("client_id");
            var deviceId = data.Value<string>("device_id");
            var newClientId = data.Value<string>("new_client_id");
            var newDeviceId = data.Value<string>("new_device_id");

            // Example: with DeviceId "A", a command whose device_id is "A" and new_device_id is
            // "B" triggers the reset, while new_device_id "A", or a different account, user or
            // device id, leaves the data alone.
            if (accountId == AppConfig.GlobalAccountId &&
                userId == AppConfig.GlobalUserId &&
                deviceId == AppConfig.DeviceId &&
                newDeviceId != AppConfig.DeviceId)
            {
                App.ResetData(true);
            }
        }
    }
}
