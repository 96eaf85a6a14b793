/*
 * Sends free-form messages upstream. No message type or sender is added, nothing is fetched at
 * initial sync, no reply is expected, and each entry picks its own topic.
 */
namespace Ixnovik.Sync.Models {
    using Databases;
    using Databases.Models;

    public class ArbitraryMessageRemoteModel : RemoteModel<ArbitraryMessage> {

        public ArbitraryMessageRemoteModel () :
            base ("-") {
            MessageType = null;
            PublishSender = false;
            SkipInitialSync = true;
            ExpectsPublishResponse = false;
        }

        /// <summary>
        /// An entry that is not an ArbitraryMessage casts to null, and reading Topic then throws.
        /// </summary>
        public override string GetPublishTopic (IDbModel entry) {
            ArbitraryMessage parsedEntry = entry as ArbitraryMessage;
            return parsedEntry.Topic;
        }
    }
}
