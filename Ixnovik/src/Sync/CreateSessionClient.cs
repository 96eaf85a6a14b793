/*
 * Opens one MQTT connection with a persistent session, subscribes to every sync topic and
 * disconnects once the broker acknowledges. Run drives the connection loop until the SUBACK
 * handler sets IsSubscribed and interrupts the loop. RunSafe wraps Run, so a failed attempt only
 * records the exception and leaves IsSubscribed false for the caller to retry.
 */
using System;
using System.Linq;
using StriderMqtt;

namespace Ixnovik.Sync
{
    public class CreateSessionClient
    {
        const MqttQos QOS = MqttQos.AtLeastOnce;
        MqttConnectionArgs connectionArgs;

        public bool IsSubscribed { get; private set; }

        public CreateSessionClient()
        {
            IsSubscribed = false;

            // With CleanSession false the broker keeps the session, including the subscriptions
            // made in Run, after this client disconnects.
            connectionArgs = new MqttConnectionArgs()
            {
                Hostname = "mqtt-broker.example",
                Port = 8883,
                Secure = true,
                ClientId = AppConfig.DeviceId,
                Username = AppConfig.ApiUsername,
                Password = AppConfig.ApiKey,
                CleanSession = false // needs to be false, so we can subscribe
            };

        }

        /// <summary>
        /// Any SUBACK counts as success; the return codes in e are not inspected.
        /// </summary>
        private void Client_SubackReceived(object sender, StriderMqtt.SubackReceivedEventArgs e)
        {
            IsSubscribed = true;
            (sender as MqttConnection).InterruptLoop();
        }

        public void Run()
        {
            using (var conn = new MqttConnection(connectionArgs))
            {
                conn.SubackReceived += Client_SubackReceived;

                conn.Connect();

                this.Subscribe(conn);

                // Loop processes incoming packets and returns once the handler interrupts it; the
                // flag then ends the while.
                while (!IsSubscribed)
                {
                    conn.Loop();
                }

                conn.Disconnect();
            }
        }

        private void Subscribe(MqttConnection conn)
        {
            var topics = SyncTopics.SubscriptionTopics;
            var qoss = Enumerable.Repeat(QOS, topics.Length).ToArray();

            conn.Subscribe(topics, qoss);
        }

        public void RunSafe()
        {
            try
            {
                this.Run();
            }
            catch (Exception ex)
            {
                Helpers.ExceptionTracker.Track(ex);
            }
        }

    }
}
