// Stand-in for StriderMqtt's MqttConnection (package not served here). The transport (Transport.*.cs) runs on its
// own threads; what it hears is queued and handed to the event handlers inside Loop, on the thread that runs Loop.
// Loop waits until its timeout, InterruptLoop or the end of the connection. Publishes of QoS 1 and 2 are kept in
// the persistence until acknowledged and sent again by the next Connect of a persistent session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace StriderMqtt
{
    public partial class MqttConnection : IDisposable
    {
        private static int lastPacketId;

        private readonly MqttConnectionArgs args;
        private readonly IMqttPersistence persistence;
        private readonly ConcurrentQueue<Pending> pending = new ConcurrentQueue<Pending>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private volatile bool interrupted;
        private int publishesInFlight;

        /// <summary>Something heard by the transport: a received publish (acknowledged once handed on) or an action.</summary>
#pragma warning disable CS0649 // the netstandard2.0 build has no transport that fills them
        private class Pending
        {
            public PublishReceivedEventArgs Publish;
            public Func<Task> Acknowledge;
            public Action Action;
        }
#pragma warning restore CS0649

        public MqttConnection(MqttConnectionArgs args) : this(args, null)
        {
        }

        public MqttConnection(MqttConnectionArgs args, IMqttPersistence persistence)
        {
            this.args = args;
            this.persistence = persistence;
            if (persistence != null)
            {
                foreach (var message in persistence.GetOutgoing())
                {
                    InterlockedMax(ref lastPacketId, message.PacketId);
                }
            }
        }

        public event EventHandler<PublishReceivedEventArgs> PublishReceived;
        /// <summary>Raised when the broker has acknowledged a publish (at once for QoS 0).</summary>
        public event EventHandler<IdentifiedPacketEventArgs> PublishSent;
        /// <summary>Raised instead of PublishReceived, when it has handlers, for several publishes that wait together.</summary>
        public event EventHandler<BatchReceivedEventArgs> BatchReceived;
        public event EventHandler<SubackReceivedEventArgs> SubackReceived;

        /// <summary>Whether the broker kept a session for this client id (from the CONNACK).</summary>
        public bool IsSessionPresent { get; private set; }

        /// <summary>True from Publish until its PublishSent has been raised.</summary>
        public bool IsPublishing => Volatile.Read(ref publishesInFlight) > 0;

        /// <summary>Connects; a refusal throws MqttConnectException, no answer in time MqttTimeoutException.</summary>
        public void Connect()
        {
            IsSessionPresent = ConnectTransport();
            if (persistence == null)
            {
                return;
            }
            if (args.CleanSession)
            {
                persistence.Clear();
                return;
            }
            foreach (var message in persistence.GetOutgoing())
            {
                Send(message, true);
            }
        }

        public void Disconnect() => DisconnectTransport();

        /// <summary>Sends SUBSCRIBE; SubackReceived follows in Loop.</summary>
        public ushort Subscribe(string[] topics, MqttQos[] qos)
        {
            EnsureConnected();
            var packetId = NextPacketId();
            SubscribeTransport(topics, qos).ContinueWith(task => Enqueue(() =>
            {
                if (task.IsFaulted)
                {
                    ThrowIfConnected(task.Exception);
                    return;
                }
                SubackReceived?.Invoke(this, new SubackReceivedEventArgs(packetId));
            }));
            return packetId;
        }

        /// <summary>Sends PUBLISH and returns its packet id; PublishSent with that id follows in Loop.</summary>
        public ushort Publish(string topic, byte[] payload, MqttQos qos, bool retain)
        {
            EnsureConnected();
            var message = new OutgoingMessage { PacketId = NextPacketId(), Topic = topic, Payload = payload, Qos = qos, Retain = retain };
            if (qos != MqttQos.AtMostOnce)
            {
                persistence?.StoreOutgoing(message);
            }
            Send(message, false);
            return (ushort)message.PacketId;
        }

        private void Send(OutgoingMessage message, bool dup)
        {
            Interlocked.Increment(ref publishesInFlight);
            PublishTransport(message, dup).ContinueWith(task => Enqueue(() =>
            {
                Interlocked.Decrement(ref publishesInFlight);
                if (task.IsFaulted)
                {
                    // Not acknowledged: it stays in the persistence for the next session.
                    ThrowIfConnected(task.Exception);
                    return;
                }
                persistence?.RemoveOutgoing(message.PacketId);
                PublishSent?.Invoke(this, new IdentifiedPacketEventArgs((ushort)message.PacketId));
            }));
        }

        /// <summary>Waits up to the keepalive period.</summary>
        public bool Loop() => Loop(args.Keepalive);

        /// <summary>
        /// Hands on what arrived and waits for more until the timeout or InterruptLoop. False once the connection
        /// is gone.
        /// </summary>
        public bool Loop(TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                HandOnPending();
                if (interrupted)
                {
                    interrupted = false;
                    return TransportConnected;
                }
                if (!TransportConnected)
                {
                    return false;
                }
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return true;
                }
                wake.WaitOne(left);
            }
        }

        /// <summary>Makes the running Loop (or the next one) return as soon as it has handed on what waits.</summary>
        public void InterruptLoop()
        {
            interrupted = true;
            wake.Set();
        }

        private void HandOnPending()
        {
            var publishes = new List<Pending>();
            while (pending.TryDequeue(out var item))
            {
                if (item.Publish != null)
                {
                    publishes.Add(item);
                    continue;
                }
                HandOnPublishes(publishes);
                item.Action();
            }
            HandOnPublishes(publishes);
        }

        private void HandOnPublishes(List<Pending> publishes)
        {
            if (publishes.Count == 0)
            {
                return;
            }
            var items = publishes.ToArray();
            publishes.Clear();
            if (items.Length > 1 && BatchReceived != null)
            {
                BatchReceived(this, new BatchReceivedEventArgs(items.Select(p => p.Publish).ToArray()));
                items.ToList().ForEach(Acknowledge);
                return;
            }
            foreach (var item in items)
            {
                PublishReceived?.Invoke(this, item.Publish);
                Acknowledge(item);
            }
        }

        /// <summary>The acknowledgement goes out only after the handlers ran, so an unhandled message is sent again.</summary>
        private static void Acknowledge(Pending item)
        {
            try
            {
                Task.Run(item.Acknowledge).Wait();
            }
            catch (AggregateException)
            {
                // The connection is gone; the broker sends the message again in the next session.
            }
        }

        private void Enqueue(Action action) => Enqueue(new Pending { Action = action });

        private void Enqueue(Pending item)
        {
            pending.Enqueue(item);
            wake.Set();
        }

        private void EnsureConnected()
        {
            if (!TransportConnected)
            {
                throw new MqttClientException("Transport is closed");
            }
        }

        private void ThrowIfConnected(AggregateException error)
        {
            if (TransportConnected)
            {
                throw Translate(error.InnerException);
            }
        }

        private static ushort NextPacketId()
        {
            int id;
            int next;
            do
            {
                id = Volatile.Read(ref lastPacketId);
                next = id >= ushort.MaxValue ? 1 : id + 1;
            }
            while (Interlocked.CompareExchange(ref lastPacketId, next, id) != id);
            return (ushort)next;
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            while ((current = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }

        public void Dispose() => DisposeTransport();
    }
}
