/*
 * Opens one MQTT connection with a clean session and closes it at once, which under MQTT asks the
 * broker to discard any session state stored for this device's client id.
 */
using System;
using Ixnovik.Helpers;
using StriderMqtt;

namespace Ixnovik
{
    public class CleanSessionClient
    {
        private MqttConnectionArgs connectionArgs;
        public bool IsClean { get; private set; }
        public CleanSessionClient()
        {
            IsClean = false;
            // Connection details are copied from AppConfig when the object is built, so later
            // changes to the stored credentials are not seen.
            connectionArgs = new MqttConnectionArgs()
            {
                Hostname = "sync.example",
                Port = 8883,
                Secure = true,
                ClientId = AppConfig.DeviceId,
                Username = AppConfig.ApiUsername,
                Password = AppConfig.ApiKey
            };
        }
        public void Run()
        {
            connectionArgs.CleanSession = true;
            using (var connection = new MqttConnection(connectionArgs))
            {
                connection.Connect();
                connection.Disconnect();
            }
            // Reached only if connect and disconnect both succeed; after a failure logged by
            // RunSafe, IsClean stays false.
            IsClean = true;
        }
        public void RunSafe()
        {
            try
            {
                Run();
            }
            catch (Exception e)
            {
                ExceptionTracker.Track(e);
            }
        }
    }
}
