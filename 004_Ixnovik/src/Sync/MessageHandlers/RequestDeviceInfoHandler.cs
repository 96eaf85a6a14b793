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
            // This only clears the flag. Sending the info again is left to code that reads
            // AppConfig.DeviceInfoUpdated.
            AppConfig.DeviceInfoUpdated = false;
        }
    }
}
