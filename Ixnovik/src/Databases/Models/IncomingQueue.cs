/*
 * Persists incoming MQTT messages as rows of a SQLite queue table, each carrying a duplicate flag,
 * a priority, a creation time and a transaction id. Static methods count rows, either overall or
 * for one transaction, and read the next row to handle. Instance methods insert or delete one row.
 * Every method opens its own async connection from IxnovikDatabase and disposes it once the
 * awaited call finishes.
 */
using System.Threading.Tasks;

namespace Ixnovik.Databases.Models
{
    public class IncomingQueue : IDbModel
    {
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// If message is believed to be a duplicate
        /// </summary>
        public bool DupFlag { get; set; }

        /// <summary>
        /// The MQTT topic name
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// The message body.
        /// </summary>
        public string Message { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// Time of creation
        /// </summary>
        public System.DateTime CreatedAt { get; set; }

        public string TransactionUuid { get; set; }

        public IncomingQueue()
        {
            // This is local time, not UTC. Next orders on this value, so it sets the order of rows
            // that share a priority.
            CreatedAt = System.DateTime.Now;
        }

        public static async Task<long> Count()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return await conn.Table<IncomingQueue>().CountAsync();
        }

        public static async Task<int> CountByTransactionUuid(string transactionUuid)
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                return await conn.Table<IncomingQueue>().Where(incoming => incoming.TransactionUuid == transactionUuid).CountAsync();
        }

        public async Task Insert()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
                await conn.Insert(this);
        }

        public async Task Delete()
        {
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                await connection.Delete(this);
            }
        }

        /// <summary>
        /// Returns the first row after ordering by Priority and then CreatedAt, smaller values
        /// first, or null when the queue is empty. Reading a row does not remove it; Delete has to
        /// be called on the returned object.
        /// </summary>
        public static async Task<IncomingQueue> Next()
        {
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {
                return await conn.Table<IncomingQueue>()
                   .OrderBy(x => x.Priority)
                   .OrderBy(x => x.CreatedAt)
                   .FirstOrDefaultAsync();
            }
        }
    }
}
