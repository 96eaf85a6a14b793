// Stand-in for StriderMqtt (package not served here): the netstandard2.0 build has no transport, because MQTTnet 5
// is built for net8.0 and later; programs run the net10.0 build (Transport.Mqttnet.cs).
using System;
using System.Threading.Tasks;

namespace StriderMqtt
{
    public partial class MqttConnection
    {
        private static Exception NoTransport() =>
            new PlatformNotSupportedException("StriderMqtt stand-in: the transport is in the net10.0 build");

        private bool TransportConnected => false;

        private bool ConnectTransport() => throw NoTransport();

        private void DisconnectTransport()
        {
        }

        private Task SubscribeTransport(string[] topics, MqttQos[] qos) => throw NoTransport();

        private Task PublishTransport(OutgoingMessage message, bool dup) => throw NoTransport();

        private static Exception Translate(Exception error) => error;

        private void DisposeTransport()
        {
        }
    }
}
