/*
 * Drains the persisted queue of incoming sync messages on one background loop and hands each
 * message to Xamarin.Forms MessagingCenter under its message_type. Run starts the loop once, Set
 * wakes it when new messages arrive, and Stop cancels it. Each pass reads a pending count,
 * processes and deletes that many queue records, then checks again or waits up to 60 seconds.
 * _messagesCount is shared between CountPending and the loop as a cached count.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Newtonsoft.Json.Linq;
using StriderMqtt;
using Xamarin.Forms;

namespace Ixnovik.Sync
{
	
	
	public class MqttSyncReceiverProcessor
	{
		/// <summary>
		/// Lazy with ExecutionAndPublication builds exactly one instance, even when Instance is
		/// first read from several threads at once.
		/// </summary>
		private static readonly Lazy<MqttSyncReceiverProcessor> Implementation = new Lazy<MqttSyncReceiverProcessor> (() => new MqttSyncReceiverProcessor(), LazyThreadSafetyMode.ExecutionAndPublication);
		
		public static MqttSyncReceiverProcessor Instance { get => Implementation.Value; }
		private static readonly TimeSpan LoopTimeout = TimeSpan.FromSeconds(60);
		private long _messagesCount = 0;
		
		public long LastProcessedMessage { get; private set; }

		public bool IsRunning { get; private set; }

		object runLock = new object();

		private Task BackgroundTask;
		private CancellationTokenSource CancelSource;
		private readonly AutoResetEvent MessageReceivedEvent;

		private MqttSyncReceiverProcessor()
		{
			MessageReceivedEvent = new AutoResetEvent(false);
		}

		internal async Task<long> CountPending()
		{
			// A cached count of 1 or more is reused without querying the queue. The loop resets it
			// to 0 after each batch, so the next pass queries again.
			if (_messagesCount < 1)
			{
				_messagesCount = await IncomingQueue.Count();
			}
			return _messagesCount;
		}

		public void Run()
		{
			lock (this.runLock)
			{
				// A second Run while the loop task is still active returns here, so only one loop
				// drains the queue.
				if (this.IsRunning && this.BackgroundTask != null && !this.BackgroundTask.IsCompleted)
					return;
				this.IsRunning = true;
			}

			this.CancelSource = new CancellationTokenSource();
			this.BackgroundTask = this._Run();
		}

		private async Task _Run()
		{
			try
			{
				while (!CancelSource.IsCancellationRequested)
				{
					var pendingMessagesCount = await CountPending();
					if (pendingMessagesCount > 0)
					{
						await ProcessIncomingItems(pendingMessagesCount);
						_messagesCount = 0;
					}
					else
					{
						// WaitOne blocks the thread running the loop until Set or Stop signals or
						// 60 seconds pass; then the count is checked again.
						MessageReceivedEvent.WaitOne(LoopTimeout);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionTracker.Track(e);
			}
			finally
			{
				// IsRunning is reset even after an exception, so a later Run can start a new loop.
				IsRunning = false;
			}
		}

		private async Task ProcessIncomingItems(long pendingMessagesCount)
		{
			for (int i = 0; i < pendingMessagesCount; i++)
			{
				IncomingQueue rec = null;
				try{
					rec = await IncomingQueue.Next();
					if (rec == null)
						continue;
					ProcessIncomingItem(rec);
				}
				catch(Exception e)
				{
					ExceptionTracker.Track(e);
				}
				finally
				{
					// Deleting in finally removes the record even when processing threw, so a
					// failing message is not retried.
					if (rec != null)
						await rec.Delete();
				}
				if (CancelSource.IsCancellationRequested)
					return;
			}
		}

		private void ProcessIncomingItem(IncomingQueue rec)
		{
			Bugfender.Debug("Sync", $"Processando\nTópico: {rec.Topic}\nMensagem: {rec.Message}");
			var message = JObject.Parse(rec.Message);
			var messageType = message.Value<string>("message_type");
			// A message without message_type is only logged, and the caller still deletes its
			// record.
			if (messageType == null)
			{
				Bugfender.Debug("Sync", $"message_type está nulo!");
				return;
			}
			
			MessagingCenter.Send(MqttSyncClient.Instance, messageType, new CommandReceivedMessage
			{
				Data = message,
				IsDuplicate = rec.DupFlag,
				RawMessage = rec.Message,
				Topic = rec.Topic
			});

			// Environment.TickCount is milliseconds since system start, not a clock time.
			LastProcessedMessage = System.Environment.TickCount;
		}

		public void Set()
		{
			MessageReceivedEvent.Set();
		}

		public void Stop()
		{
			if (this.CancelSource != null && !this.CancelSource.IsCancellationRequested)
			{
				this.CancelSource.Cancel();
			}
			// Setting the event wakes a loop blocked in WaitOne, so it sees the cancellation
			// without waiting out the 60-second timeout.
			this.MessageReceivedEvent.Set();
		}
	}
}
