// Stand-in for StriderMqtt (package not served here): the connection settings, event arguments, exceptions and the
// persistence contract that the app's sync clients use.
using System;
using SQLite;

namespace StriderMqtt
{
    public enum MqttQos
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }

    /// <summary>The CONNACK return codes of MQTT 3.1.1.</summary>
    public enum ConnackReturnCode
    {
        Accepted = 0,
        UnacceptableProtocolVersion = 1,
        IdentifierRejected = 2,
        ServerUnavailable = 3,
        BadUsernameOrPassword = 4,
        NotAuthorized = 5
    }

    public class MqttConnectionArgs
    {
        public string Hostname { get; set; } = "localhost";
        public int Port { get; set; } = 1883;
        public bool Secure { get; set; }
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool CleanSession { get; set; } = true;
        public TimeSpan Keepalive { get; set; } = TimeSpan.FromSeconds(60);
        /// <summary>Together with WriteTimeout, how long a request (connect, publish, subscribe) may wait for its answer.</summary>
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan WriteTimeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>Downstream payloads may come gzip-compressed; they are handed on decompressed.</summary>
        public bool DownstreamCompressionEnabled { get; set; }
    }

    public class PublishReceivedEventArgs : EventArgs
    {
        public PublishReceivedEventArgs(string topic, byte[] message, bool dupFlag)
        {
            Topic = topic;
            Message = message;
            DupFlag = dupFlag;
        }

        public string Topic { get; }
        public byte[] Message { get; }
        public bool DupFlag { get; }
    }

    /// <summary>Several publishes received together, handed on at once.</summary>
    public class BatchReceivedEventArgs : EventArgs
    {
        public BatchReceivedEventArgs(PublishReceivedEventArgs[] publishes)
        {
            Publishes = publishes;
        }

        public PublishReceivedEventArgs[] Publishes { get; }
    }

    public class IdentifiedPacketEventArgs : EventArgs
    {
        public IdentifiedPacketEventArgs(ushort packetId)
        {
            PacketId = packetId;
        }

        public ushort PacketId { get; }
    }

    public class SubackReceivedEventArgs : IdentifiedPacketEventArgs
    {
        public SubackReceivedEventArgs(ushort packetId) : base(packetId)
        {
        }
    }

    public class MqttClientException : Exception
    {
        public MqttClientException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class MqttTimeoutException : MqttClientException
    {
        public MqttTimeoutException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>The broker refused the CONNECT.</summary>
    public class MqttConnectException : MqttClientException
    {
        public MqttConnectException(ConnackReturnCode returnCode) : base("Connection refused: " + returnCode)
        {
            ReturnCode = returnCode;
        }

        public ConnackReturnCode ReturnCode { get; }
    }

    /// <summary>A published message that the broker has not acknowledged yet.</summary>
    public class OutgoingMessage
    {
        [PrimaryKey]
        public int PacketId { get; set; }
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQos Qos { get; set; }
        public bool Retain { get; set; }
    }

    /// <summary>Keeps the unacknowledged outgoing messages of a client, so they are sent again after a reconnect.</summary>
    public interface IMqttPersistence
    {
        void StoreOutgoing(OutgoingMessage message);
        void RemoveOutgoing(int packetId);
        OutgoingMessage[] GetOutgoing();
        void Clear();
    }
}

namespace StriderMqtt.Sqlite
{
    /// <summary>Keeps the unacknowledged outgoing messages in a SQLite file.</summary>
    public class SqlitePersistence : IMqttPersistence, IDisposable
    {
        private readonly SQLiteConnection db;

        public SqlitePersistence(string file)
        {
            db = new SQLiteConnection(file);
            db.CreateTable<OutgoingMessage>();
        }

        public void StoreOutgoing(OutgoingMessage message)
        {
            lock (db) db.InsertOrReplace(message);
        }

        public void RemoveOutgoing(int packetId)
        {
            lock (db) db.Delete<OutgoingMessage>(packetId);
        }

        public OutgoingMessage[] GetOutgoing()
        {
            lock (db) return db.Table<OutgoingMessage>().OrderBy(m => m.PacketId).ToArray();
        }

        public void Clear()
        {
            lock (db) db.DeleteAll<OutgoingMessage>();
        }

        public void Dispose() => db.Dispose();
    }
}
