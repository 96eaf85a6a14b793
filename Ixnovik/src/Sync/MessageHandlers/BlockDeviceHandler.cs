/*
 * Handles the REMOTE_LOGOUT command by resetting all local app data. One lazily created instance
 * is exposed through Instance.
 */
using System;
using Ixnovik.Helpers;
using Ixnovik.Services;
using Ixnovik.Databases;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Sync.MessageHandlers
{
    public class BlockDeviceHandler : IMessageHandler
    {
        internal static Lazy<BlockDeviceHandler> Instance =
            new Lazy<BlockDeviceHandler>(() => { return new BlockDeviceHandler(); });

        public string MessageType => "REMOTE_LOGOUT";

        private BlockDeviceHandler() { }

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            // Passes true, the same argument the account and device handlers use when their
            // account is deleted or their device is blocked.
            App.ResetData(true);
        }
    }
}
