/*
 * Contract for handling command messages received through MqttSyncClient, each handler tagged with
 * a MessageType string.
 */
namespace Ixnovik.Sync.MessageHandlers
{
    public interface IMessageHandler
    {
        string MessageType { get; }

        void Handle(MqttSyncClient sender, CommandReceivedMessage message);
    }
}
