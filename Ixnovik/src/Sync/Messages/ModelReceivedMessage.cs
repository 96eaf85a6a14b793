/*
 * Pairs a received model with the raw command message that carried it.
 */
using Ixnovik.Databases.Models;

namespace Ixnovik.Sync.Messages
{
    public class ModelReceivedMessage
    {
        public IDbModel Model { get; set; }
        public CommandReceivedMessage RawMessage { get; set; }
    }
}
