/*
 * Keeps the IsSyncing flag of items in an observable collection in step with what still awaits
 * synchronization. Any constructor starts a background loop at once. Every two seconds the loop
 * fetches the pending ids, either from the sync queue for U's type name or from a caller-given SQL
 * query, and marks the items on the main thread. Dispose cancels the loop, and the loop then
 * disposes its own token source and signal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixnovik.Cells;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Databases.Models.Messages;
using Ixnovik.Services;
using Xamarin.Forms;

namespace Ixnovik.Helpers {
  public class SyncChecker<T, U> : IDisposable where T : Model<U> where U : IDbModel {
    CancellationTokenSource CancellationTokenSource;
    CancellationToken CancellationToken;
    ManualResetEventSlim CheckSignal;
    Task BackgroundTask;

    /// <summary>
    /// Pause between checks; nothing shown sets CheckSignal, so each wait runs to this timeout or
    /// until cancellation.
    /// </summary>
    readonly TimeSpan CheckDelay = TimeSpan.FromSeconds(2);
    ObservableCollection<T> source;

    public bool IsRunning => BackgroundTask != null;

    string checkQuery;
    object[] queryArgs;

    public SyncChecker(ObservableCollection<T> items) {
      this.source = items;
      this.Start();
    }

    public SyncChecker(ObservableCollection<T> items, string checkQuery) {
      this.source = items;
      this.checkQuery = checkQuery;
      this.queryArgs = new object[] { };
      this.Start();
    }

    public SyncChecker(ObservableCollection<T> items, string checkQuery, params object[] args) {
      this.source = items;
      this.checkQuery = checkQuery;
      this.queryArgs = args;
      this.Start();
    }

    void Start() {
      // A second Start on the same instance throws; each instance runs one loop.
      if (BackgroundTask != null) {
        throw new InvalidOperationException("SyncChecker already started");
      }
      // The signal is created set, and the loop resets it before every wait.
      CheckSignal = new ManualResetEventSlim(true);
      CancellationTokenSource = new CancellationTokenSource();
      CancellationToken = CancellationTokenSource.Token;
      BackgroundTask = Task.Factory.StartNew(async delegate {
        try {
          while (!CancellationToken.IsCancellationRequested) {
            try {
              // A failing check is logged and the loop carries on, so one bad query does not stop
              // later checks.
              await Check();
            }
            catch (Exception e) when (!(e is OperationCanceledException)) {
              Console.WriteLine("SyncChecker.BackgroundTask [ERROR] unhandled exception: " + e);
            }

            CheckSignal.Reset();
            // Wait throws OperationCanceledException once Dispose cancels the token, which ends
            // the loop through the catch below.
            CheckSignal.Wait(CheckDelay, CancellationToken);
          }
          CancellationToken.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException) {
                        throw;
        }
        catch (AggregateException e) {
          var n = 0;
          foreach (var exception in e.InnerExceptions) {
            if (!(exception is OperationCanceledException)) {
              Console.WriteLine("SyncChecker.BackgroundTask [ERROR] unhandled exception (aggregate): " + e);
              n++;
            }
          }
          if (n > 0) {
            Console.WriteLine("SyncChecker.BackgroundTask [ERROR] AGGREGATE: " + e);
          }
          CancellationToken.ThrowIfCancellationRequested();
        }
        catch (Exception e) {
          Console.WriteLine("SyncChecker.BackgroundTask [ERROR] unhandled exception: " + e);
          CancellationToken.ThrowIfCancellationRequested();
        }

        finally {
          // The loop owns these objects and disposes them when it ends; this is why Dispose must
          // tolerate an already disposed token source.
          CancellationTokenSource.Dispose();
          CheckSignal.Dispose();
        }
      }, CancellationToken);
    }

    async Task Check() {
      var inQueue = await GetInQueue();
      Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
        // A changed item is removed and put back at the same index, so the collection raises
        // change notifications for it. Items whose flag already matches are left alone.
        for (int i = 0; i < source.Count; i++) {
          var item = source[i];
          if (inQueue.Contains(item.Id)) {
            if (!item.IsSyncing) {
              item.IsSyncing = true;
              source.RemoveAt(i);
              source.Insert(i, item);
            }
          }
          else {
            if (item.IsSyncing) {
              item.IsSyncing = false;
              source.RemoveAt(i);
              source.Insert(i, item);
            }
          }
        }
      });
    }

    public class ObjectIdEntry {
      public int? Id { get; set; }
    }

    /// <summary>
    /// Without a query, ids come from the sync queue entries awaiting U's type name, and entries
    /// with no ObjectId are skipped.
    /// </summary>
    async Task<HashSet<int?>> GetInQueue() {
      if (string.IsNullOrEmpty(checkQuery)) {
        var syncQueue = await SyncQueueManager.Instance.GetAwaiting(typeof(U).Name);
        var result = new HashSet<int?>();
        foreach (var queued in syncQueue) {
          if (queued.ObjectId.HasValue) {
            result.Add(queued.ObjectId.Value);
          }
        }
        return result;
      }
      using (var db = IxnovikDatabase.GetAsyncConnection()) {
        // The query must return a column named Id, and its null ids are kept in the set.
        return new HashSet<int?>(db.Query<ObjectIdEntry>(checkQuery, queryArgs).Result.Cast<ObjectIdEntry>().Select(e => e.Id));
      }
    }

    public void Dispose() {
      // Cancelling only signals the loop; the loop does its own cleanup in its finally block.
      if (CancellationTokenSource != null) {
        try {
          CancellationTokenSource.Cancel();
        }
        catch (ObjectDisposedException) {
        }
      } }
  }


}
