/*
 * Persists outgoing changes as rows of the OutgoingQueue table and answers what is pending.
 * Enqueue stores a JSON snapshot of an entity under a fresh transaction UUID and raises Enqueued.
 * GetItemsToPublish hands out only the oldest queued row per object, and only while it is
 * unpublished. Unregister deletes a row by UUID and raises Published. The Retry methods clear the
 * published flag so rows are handed out again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Newtonsoft.Json;
using SqlKata.Compilers;

namespace Ixnovik.Services
{
    public class SyncQueueManager
    {
        private static SyncQueueManager instance;
        public static SyncQueueManager Instance
        {
            get
            {
                instance = instance ?? (new SyncQueueManager());
                return instance;
            }
        }
        public event OnPublished Published;
        public event OnEnqueued Enqueued;

        public async Task Enqueue(IDbModel entity, bool isCreating)
        {
            string json = JsonConvert.SerializeObject(entity);

            // entities with single primary key are handled as creating only
            if (!(entity is IDualPrimaryKey))
            {
                isCreating = true;
            }

            var item = new OutgoingQueue
            {
                ObjectId = entity.Id,
                ObjectClassName = entity.GetType().Name,
                ObjectState = json,
                TransactionUuid = Guid.NewGuid().ToString(),
                IsCreating = isCreating,
                WasPublishedToBroker = false,
                LastPublishDate = DateTime.MinValue,
            };

            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                await conn.Insert(item);
            }

            // Raised only after the insert completes, so handlers can find the row.
            Enqueued?.Invoke(this, new OutgoingQueueEventArgs(item));
        }

        /// <summary>
        /// Unlike IsAwaiting, this also matches the creating flag.
        /// </summary>
        public async Task<bool> IsEnqueued(string className, int? id, bool isCreating)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                string sql = @"select count(*) from OutgoingQueue where ObjectId = ? and ObjectClassName = ? and IsCreating = ? ";
                int count = await conn.ExecuteScalar<int>(sql, id, className, isCreating);
                return count > 0;
            }
        }
        public Task<bool> IsAwaiting(IDbModel entity)
        {
            string className = entity.GetType().Name;
            return IsAwaiting(className, entity.Id);
        }
        public async Task<bool> IsAwaiting(string entityClassName, int? id)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                return await conn
                    .Table<OutgoingQueue>()
                    .Where(b => b.ObjectId == id && b.ObjectClassName == entityClassName)
                    .CountAsync() > 0;
            }
        }

        public Task<List<OutgoingQueue>> GetAwaiting(string entityClassName)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                return conn
                    .Table<OutgoingQueue>()
                    .Where(b => b.ObjectClassName == entityClassName)
                    .ToListAsync();
            }
        }

        public async Task<List<OutgoingQueue>> GetItemsToPublish()
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                // Example: rows 3 (A,1, published), 5 (A,1, unpublished) and 7 (B,2, unpublished)
                // give group minimums 3 and 7; row 3 is published, so only 7 is returned. Row 5
                // waits until row 3 is unregistered, which keeps changes to one object in order.
                return await conn.Query<OutgoingQueue>(@"
                    SELECT * FROM OutgoingQueue
                    WHERE Id in (SELECT MIN(Id) from OutgoingQueue GROUP BY ObjectClassName, ObjectId)
                    AND WasPublishedToBroker = 0
                    ORDER BY Id ASC
                ") as List<OutgoingQueue>;
            }
        }

        public async Task Unregister(OutgoingQueue q)
        {
            // Published is raised only after the delete finishes.
            await Unregister(q.TransactionUuid);
            Published?.Invoke(this, new OutgoingQueueEventArgs(q));
        }

        public async Task Unregister(string transactionUuid)
        {
            using (IxnovikDatabase connection = IxnovikDatabase.GetAsyncConnection())
            {
                var compiler = new SqliteCompiler();
                // Compiles to a parameterized DELETE filtered on TransactionUuid, with the UUID
                // passed as a binding.
                var query = new SqlKata.Query("OutgoingQueue").Where("TransactionUuid", transactionUuid);
                var sql = compiler.Compile(query.AsDelete());
                await connection.Delete(sql.RawSql, sql.Bindings.ToArray());
            }
        }

        /// <summary>
        /// async void: callers cannot await it or catch its failures, and the update may still be
        /// pending when they continue. It uses the caller's connection, and rows queued before q
        /// become eligible for GetItemsToPublish again.
        /// </summary>
        public static async void RetryPriorEntries(OutgoingQueue q, IxnovikDatabase conn)
        {
            await conn.Execute(@"
                UPDATE OutgoingQueue
                SET WasPublishedToBroker = 0 
                WHERE Id < ?
                AND WasPublishedToBroker = 1
                ", q.Id);
        }
        /// <summary>
        /// Also async void. Example: with priorTo ten minutes ago, a row published twenty minutes
        /// ago is reset, while one published five minutes ago is not.
        /// </summary>
        public static async void RetryOlderEntries(DateTime priorTo)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                // instead of updating the whole object, only set its publish flag and save the database cycles!
                await conn.Execute(@"
                    UPDATE OutgoingQueue
                    SET WasPublishedToBroker = 0
                    WHERE (LastPublishDate IS NULL OR LastPublishDate < ?)
                    AND WasPublishedToBroker = 1
                    ", priorTo);
            }
        }
    }
}
