/*
 * Version 2 migration that sets `WasPublishedToBroker` and `LastPublishDate` to 0 in OutgoingQueue
 * rows where they are NULL; non-null values stay unchanged, and each column is updated separately.
 */
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Extensions;

namespace Ixnovik.Databases.Migrations
{
    public class Mg0002OutgoingQueueDefaultValues : IDbMigration
    {
        public int Version => 2;

        public async Task Run(IxnovikDatabase conn)
        {
            await conn.Execute("UPDATE OutgoingQueue SET WasPublishedToBroker = 0 WHERE WasPublishedToBroker IS NULL");
            await conn.Execute("UPDATE OutgoingQueue SET LastPublishDate = 0 WHERE LastPublishDate IS NULL");
        }
    }
}
