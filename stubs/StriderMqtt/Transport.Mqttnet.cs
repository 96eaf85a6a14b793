// Stand-in for StriderMqtt (package not served here): the transport of the net10.0 build, an MQTTnet 5 client
// speaking MQTT 3.1.1, over TLS when Secure (the server's certificate is checked against the machine's trusted CAs).
using System;
using System.Buffers;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Formatter;
using MQTTnet.Protocol;

namespace StriderMqtt
{
    public partial class MqttConnection
    {
        private IMqttClient client;

        private bool TransportConnected => client != null && client.IsConnected;

        private bool ConnectTransport()
        {
            client = new MqttClientFactory().CreateMqttClient();
            client.ApplicationMessageReceivedAsync += OnMessageReceived;
            client.DisconnectedAsync += _ =>
            {
                wake.Set();
                return Task.CompletedTask;
            };

            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(args.Hostname, args.Port)
                .WithProtocolVersion(MqttProtocolVersion.V311)
                .WithClientId(args.ClientId ?? string.Empty)
                .WithCleanSession(args.CleanSession)
                .WithKeepAlivePeriod(args.Keepalive)
                .WithTimeout(args.ReadTimeout + args.WriteTimeout);
            if (args.Username != null)
            {
                options.WithCredentials(args.Username, args.Password);
            }
            if (args.Secure)
            {
                // Chain and host name are checked as a plain TLS client does; revocation is not (a local CA has no CRL).
                options.WithTlsOptions(tls => tls.UseTls().WithRevocationMode(X509RevocationMode.NoCheck));
            }

            MqttClientConnectResult result;
            try
            {
                result = Task.Run(() => client.ConnectAsync(options.Build())).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                throw new MqttConnectException(ToConnackReturnCode(result.ResultCode));
            }
            return result.IsSessionPresent;
        }

        private void DisconnectTransport()
        {
            if (!TransportConnected)
            {
                return;
            }
            try
            {
                Task.Run(() => client.DisconnectAsync(new MqttClientDisconnectOptions())).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        private Task SubscribeTransport(string[] topics, MqttQos[] qos)
        {
            var options = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
            {
                options.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qos[i]);
            }
            return client.SubscribeAsync(options.Build());
        }

        private Task PublishTransport(OutgoingMessage message, bool dup)
        {
            var publish = new MqttApplicationMessageBuilder()
                .WithTopic(message.Topic)
                .WithPayload(message.Payload ?? new byte[0])
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)message.Qos)
                .WithRetainFlag(message.Retain)
                .Build();
            publish.Dup = dup;
            return client.PublishAsync(publish);
        }

        private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            e.AutoAcknowledge = false;
            var payload = e.ApplicationMessage.Payload.ToArray();
            if (args.DownstreamCompressionEnabled && payload.Length > 2 && payload[0] == 0x1f && payload[1] == 0x8b)
            {
                using (var gzip = new GZipStream(new MemoryStream(payload), CompressionMode.Decompress))
                using (var plain = new MemoryStream())
                {
                    gzip.CopyTo(plain);
                    payload = plain.ToArray();
                }
            }
            Enqueue(new Pending
            {
                Publish = new PublishReceivedEventArgs(e.ApplicationMessage.Topic, payload, e.ApplicationMessage.Dup),
                Acknowledge = () => e.AcknowledgeAsync(CancellationToken.None)
            });
            return Task.CompletedTask;
        }

        private static Exception Translate(Exception error)
        {
            switch (error)
            {
                case MqttClientException _:
                    return error;
                case MqttCommunicationTimedOutException _:
                case OperationCanceledException _:
                    return new MqttTimeoutException("No answer from the broker in time", error);
                case MqttClientNotConnectedException _:
                    return new MqttClientException("Transport is closed", error);
                default:
                    return new MqttClientException(error.Message, error);
            }
        }

        private static ConnackReturnCode ToConnackReturnCode(MqttClientConnectResultCode code)
        {
            switch (code)
            {
                case MqttClientConnectResultCode.UnsupportedProtocolVersion:
                    return ConnackReturnCode.UnacceptableProtocolVersion;
                case MqttClientConnectResultCode.ClientIdentifierNotValid:
                    return ConnackReturnCode.IdentifierRejected;
                case MqttClientConnectResultCode.BadUserNameOrPassword:
                    return ConnackReturnCode.BadUsernameOrPassword;
                case MqttClientConnectResultCode.NotAuthorized:
                    return ConnackReturnCode.NotAuthorized;
                default:
                    return ConnackReturnCode.ServerUnavailable;
            }
        }

        private void DisposeTransport() => client?.Dispose();
    }
}
