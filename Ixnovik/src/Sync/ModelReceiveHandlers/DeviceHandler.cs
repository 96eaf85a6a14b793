/*
 * Watches synced Device records for this device and resets local data when the record is deleted
 * or blocked.
 */
using Ixnovik.Databases.Models;
using Ixnovik.Sync.MessageHandlers;
using Ixnovik.Sync.Messages;
using System;
using System.Threading.Tasks;

namespace Ixnovik.Sync.ModelReceiveHandlers
{
    class DeviceHandler : IModelHandler
    {
        internal static Lazy<DeviceHandler> Instance =
          new Lazy<DeviceHandler>(() => { return new DeviceHandler(); });

        public string TypeName => typeof(Device).FullName;

        public async Task Handle(ModelSaveHandler sender, ModelReceivedMessage message)
        {
            var device = message.Model as Device;
            // Records for other devices are ignored. The match uses DeviceId, not a global id.
            if (device.DeviceId != AppConfig.DeviceId) return;
            if (device.WasDeleted || device.Blocked)
            {
                App.ResetData(true);
            }
        }
    }
}
