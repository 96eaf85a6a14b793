/*
 * Declares an exception with no members, and a version 1 migration that sets `IsCreating` to 1 on
 * every OutgoingQueue row, whatever its current value.
 */
using System;
using System.Threading.Tasks;

namespace Ixnovik.Databases.Migrations
{
    public class DatabaseResetRequiredException : Exception
    {
        public DatabaseResetRequiredException()
        {
        }
    }

    public class Mg0001OutgoingQueueIsCreating : IDbMigration
    {
        public int Version => 1;

        public async Task Run(IxnovikDatabase conn)
        {
            await conn.Execute("UPDATE OutgoingQueue SET IsCreating = 1");
        }
    }
}
