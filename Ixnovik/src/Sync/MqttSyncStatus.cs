/*
 * States of the MQTT sync client, from stopped through connecting to idle.
 */
namespace Ixnovik.Sync
{
    public enum MqttSyncStatus
    {
        Stopped,
        WaitingInitialSync,
        Disconnected,
        Connecting,
        Connected,
        ConnectedSyncing,
        ConnectedIdle
    }
}
