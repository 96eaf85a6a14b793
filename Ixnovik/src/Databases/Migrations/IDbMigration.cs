/*
 * Migration contract: a version number plus an async step run against IxnovikDatabase.
 */
using System.Threading.Tasks;

namespace Ixnovik.Databases.Migrations
{
    public interface IDbMigration
    {
        int Version { get; }
        Task Run(IxnovikDatabase conn);
    }
}
