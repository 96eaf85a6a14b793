/*
 * Represents one message waiting to be published, tying an object's class, id and serialized state
 * to a transaction id. It also tracks whether the message reached the broker, when it was last
 * published and any error recorded for it. Next takes the row with the lowest Id, while All lists
 * rows by CreatedAt.
 */
using System;
using SQLite;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Databases.Models
{
	// Queue represents a message to be published by MQTT Subscriber
	public class OutgoingQueue : IDbModel
	{
		[PrimaryKey]
		[AutoIncrement]
		public int Id { get; set; }

		public int? ObjectId { get; set; }

		public string ObjectClassName { get; set; }

		public string ObjectState { get; set; }

		public string TransactionUuid { get; set; }


		public bool WasPublishedToBroker { get; set; }


		public DateTime LastPublishDate { get; set; }


		public bool IsCreating { get; set; }


		public bool? HasError { get; set; }


		public string ErrorMessage { get; set; }


		public DateTime CreatedAt { get; set; }

		/// <summary>
		/// Runs the asynchronous count synchronously, so the calling thread is blocked until the
		/// query finishes.
		/// </summary>
		public static long Count {
			get {
				using (var conn = IxnovikDatabase.GetAsyncConnection ())
				{
					var table = conn.Table<OutgoingQueue> ();
					return AsyncHelper.RunSync (() => table.CountAsync ());
				}
			}
		}

		public OutgoingQueue ()
		{
			CreatedAt = DateTime.Now;
		}

		public async Task Update ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				await conn.Update (this);
			}
		}

		public static async Task<IEnumerable> All ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return await conn.Table<OutgoingQueue> ().OrderBy (item => item.CreatedAt).ToListAsync ();
			}
		}

		/// <summary>
		/// Yields null when the queue is empty. Ordering by the auto-increment Id gives insertion
		/// order.
		/// </summary>
		public static async Task<OutgoingQueue> Next ()
		{
			using (var conn = IxnovikDatabase.GetAsyncConnection ())
			{
				return await conn.Table<OutgoingQueue> ().OrderBy (x => x.Id).FirstOrDefaultAsync ();
			}
		}

		/// <summary>
		/// Keeps the row and flags it. The stored text is the exception message, a newline, then
		/// the stack trace, with fixed fallbacks when either part or the whole exception is null.
		/// </summary>
		public async Task MarkError (Exception exc)
		{
			using (var connection = IxnovikDatabase.GetAsyncConnection ())
			{
				HasError = true;
				if (exc != null) {
					ErrorMessage = string.Format ("{0}\n{1}", exc.Message ?? "no message", exc.StackTrace ?? "no stacktrace");
				} else {
					ErrorMessage = "exception data unavailable";
				}
				await connection.Update (this);
			}
		}
	}
}
