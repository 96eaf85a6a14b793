using System;
using Ixnovik.Messages;

namespace Ixnovik.Sync.MessageHandlers
{
    public class RequestDeviceInfoHandler : IMessageHandler
    {
        internal static Lazy<RequestDeviceInfoHandler> Instance = new Lazy<RequestDeviceInfoHandler>(() => new RequestDeviceInfoHandler());

        private RequestDeviceInfoHandler() { }

        public string MessageType => "REQUEST_DEVICE_INFO";

        public void Handle(MqttSyncClient sender, CommandReceivedMessage message)
        {
            // Only sets the flag: the sync client sends the device info again on its next connect.
            AppConfig.DeviceInfoUpdated = true;
        }
    }
}
