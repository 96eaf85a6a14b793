/*
 * Plain mutable holder pairing an outgoing queue entry with its topic, message text, packet id and
 * database model object.
 */
using Ixnovik.Databases.Models;

namespace Ixnovik.Sync.Abstractions
{
    public class PublishingItem
    {
        public OutgoingQueue Item { get; set; }

        public string Topic { get; set; }

        public string Message { get; set; }

        public ushort PacketId { get; set; }

        public IDbModel Object { get; set; }
    }
}
