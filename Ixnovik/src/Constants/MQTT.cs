/*
 * Broker connection settings and the file names where the client persists and backs up messages;
 * 8883 is the standard MQTT-over-TLS port, matching Secure.
 */
namespace Ixnovik.Constants
{
    public abstract class MQTT
    {
        public const string BROKER = "syncvalmevex.ixnovik.example";
        public const int PORT = 8883;
        public const bool Secure = true;

        public const string FilePersistanceDirectory = "mqttpersist";
        public const string FileLostMessages = "lost_messages";
        public const string FileLostBufferedMessages = "buffered_messages_backup";
    }
}
