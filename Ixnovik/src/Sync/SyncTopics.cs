/*
 * Builds the MQTT topics from the current account, user and device ids on every read, so they
 * always reflect AppConfig at that moment. The # in a topic is the MQTT multi-level wildcard.
 */
namespace Ixnovik.Sync
{
    public static class SyncTopics
    {
        /// <summary>
        /// Each access allocates a new array with the four downstream topics; the upstream topic is
        /// not among them.
        /// </summary>
        public static string[] SubscriptionTopics => new [] { DownstreamData, DownstreamUser, DownstreamDevice, DownstreamSystem };

        public static string DownstreamData => $@"{AppConfig.GlobalAccountId}/data/#";
        
        public static string DownstreamUser => $@"{AppConfig.GlobalAccountId}/control/user/{AppConfig.GlobalUserId}";
        
        public static string DownstreamDevice => $@"{AppConfig.GlobalAccountId}/control/devices/{AppConfig.DeviceId}";
        
        public static string DownstreamSystem => $@"control/system/#";

        public static string UpstreamClient => $@"{AppConfig.GlobalAccountId}/control/data/device/{AppConfig.DeviceId}";
    }
}
