/*
 * Keeps sync messages that are tied to an object class and id, and asks the server to resend those
 * objects. RequestResync queues a MODEL_RESYNC message through the sync queue.
 * UpdateLastRequestDate records when that happened. GetRetrials picks the rows that are due again,
 * and Delete removes a row once it is no longer needed.
 */
using System;
using SQLite;
using System.Threading.Tasks;
using Ixnovik.Sync;
using Ixnovik.Services;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections;

namespace Ixnovik.Databases.Models
{
	public class OrphanObject : IDbModel
	{
		[PrimaryKey]
		[AutoIncrement]
		public int Id { get; set; }

		public string RawMessage { get; set; }

		public int? ObjectId { get; set; }

		public string ObjectClassName { get; set; }

		public DateTime LastResyncRequest { get; set; }

		/// <summary>
		/// With this 14-minute gap, a row last requested at 10:00 becomes due again only after
		/// 10:14.
		/// </summary>
		private static readonly TimeSpan ResyncRequestWait = TimeSpan.FromMinutes (14);

		public async void UpdateLastRequestDate ()
		{
			LastResyncRequest = DateTime.Now;
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				await conn.Update (this);
			}
		}

		/// <summary>
		/// Resolves the remote model name from the stored class name, saves the message, then
		/// enqueues it. Any failure, including an unknown class name, is only written to the debug
		/// log. Because the method is async void, callers cannot await it or see its errors.
		/// </summary>
		public async void RequestResync ()
		{
			try
			{
				var msg = new JObject ();
				msg ["message_type"] = "MODEL_RESYNC";
				msg ["object_id"] = ObjectId;
				msg ["model"] = RemoteModelSet.Instance.GetByLocalModelTypeName (ObjectClassName).RemoteModelName;

				var am = ArbitraryMessage.FromJson (msg, SyncTopics.UpstreamClient);

				await Db.Save (am);

				await SyncQueueManager.Instance.Enqueue (am, true);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine (ex);
			}
		}

		public async Task Delete ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				await conn.Delete (this);
			}
		}

		public static Task<List<OrphanObject>> Find (string objectClassName, int? objectId)
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Table<OrphanObject> ().Where (x =>
				x.ObjectId == objectId && x.ObjectClassName == objectClassName).OrderBy (x => x.Id).ToListAsync ();
			}
		}

		/// <summary>
		/// Considers only the oldest row of each class and id pair. If rows 3 and 7 both refer to
		/// the same object, only row 3 is checked. A new row has LastResyncRequest at
		/// DateTime.MinValue, so it is due at once.
		/// </summary>
		public static Task<IEnumerable> GetRetrials ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.Query<OrphanObject> (@"
                    SELECT * FROM OrphanObject
                    WHERE Id IN (SELECT MIN(Id) FROM OrphanObject GROUP BY ObjectClassName, ObjectId)
                    AND LastResyncRequest < ?
                    ORDER BY Id ASC
                ", DateTime.Now - ResyncRequestWait);
			}
		}

		/// <summary>
		/// Reports whether the table holds at least one row, without loading any.
		/// </summary>
		public static Task<bool> HasOrphans ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return conn.ExecuteScalar<bool> ("SELECT 1 FROM OrphanObject LIMIT 1");
			}
		}
	}
}
