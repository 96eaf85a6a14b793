/*
 * Shows the outgoing sync queue and the incoming message counts while its page is visible.
 * OnPageAppearing subscribes to the queue manager's Enqueued and Published events and starts a new
 * SyncClientManager, and OnPageDisappearing undoes both. After ItemsLoaded builds the cell
 * collection, enqueued items are appended and published items are removed by Id. Each change
 * updates IsListVisible and calls PostExecute. Client status events refresh the remote incoming
 * count and the local pending count on thread-pool tasks.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Ixnovik.Events;
using Ixnovik.Helpers;
using Ixnovik.Localization;
using Ixnovik.Services;
using Segment.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ixnovik.ViewModels
{
    public class SyncQueue : BaseList
    {
        public const bool ListVisibility = false;

        private bool isListVisible;

        public bool IsListVisible
        {
            // ANDed with the ListVisibility constant, so while that constant is false the getter
            // returns false whatever was set; setting still raises a change notification.
            get => isListVisible && ListVisibility;
            set
            {
                isListVisible = value;
                OnPropertyChanged(nameof(IsListVisible));
            }
        }

        private Services.SyncClientManager ClientManager;
        private long incomingMessagesCount = 0;

        public long IncomingMessagesCount
        {
            get => incomingMessagesCount;
            set
            {
                // Negative values are stored as 0, e.g. -3 becomes 0.
                incomingMessagesCount = Math.Max(0, value);

                OnPropertyChanged(nameof(IncomingMessagesCount));
            }
        }

        private long processPendingMessagesCount = 0;

        public long ProcessPendingMessagesCount
        {
            get => processPendingMessagesCount;
            set
            {
                processPendingMessagesCount = Math.Max(0, value);

                OnPropertyChanged(nameof(ProcessPendingMessagesCount));
            }
        }

        public SyncQueue() : base() { }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            SyncQueueManager.Instance.Enqueued += OnItemEnqueued;
            SyncQueueManager.Instance.Published += OnItemPublished;

            ClientManager = new Services.SyncClientManager();
            ClientManager.OnStatusFetch += OnStatusFetch;
            ClientManager.OnStatusChange += OnStatusChange;

            try
            {
                await ClientManager.Start();
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                // Start failures show a warning that is not awaited, and the counts are still
                // fetched below.
                ShowAlert(AppResources.DialogTitleWarning, AppResources.PendingMessagesFetchFailed);
            }
            catch (Exception ex)
            {
                ShowAlert(AppResources.DialogTitleWarning, AppResources.PendingMessagesFetchFailed);
            }

            // A direct call fills the counts and sends the screen report even if the manager
            // raises no fetch event.
            OnStatusFetch(this, EventArgs.Empty);
        }

        public override void OnPageDisappearing()
        {
            base.OnPageDisappearing();
            SyncQueueManager.Instance.Enqueued -= OnItemEnqueued;
            SyncQueueManager.Instance.Published -= OnItemPublished;

            ClientManager.OnStatusFetch -= OnStatusFetch;
            ClientManager.OnStatusChange -= OnStatusChange;

            ClientManager.Finish();
        }

        #region BaseList implementations

        /// <summary>
        /// Hides the base Items behind a typed view. The cast gives null when the base list is not
        /// an ObservableCollection of OutgoingQueue cells.
        /// </summary>
        public new ObservableCollection<Cells.OutgoingQueue> Items
        {
            get => base.Items as ObservableCollection<Cells.OutgoingQueue>;
            set => base.Items = value;
        }

        protected override async Task<IEnumerable> GetQuery()
        {
            return await OutgoingQueue.All();
        }

        protected override void ItemsLoaded(Task<IEnumerable> task)
        {
            // Each loaded cell gets this view model as its BindingContext. Select is lazy and runs
            // when the collection below copies it.
            var cells = task.Result.Cast<OutgoingQueue>().Select(item => new Cells.OutgoingQueue(item)
            {
                BindingContext = this
            });

            Items = new ObservableCollection<Cells.OutgoingQueue>(cells);
            IsListVisible = (Items.Count > 0);
            
            PostExecute();
        }
        #endregion

        private void OnItemEnqueued(object sender, OutgoingQueueEventArgs args)
        {
            // Items must already hold a collection, as ItemsLoaded sets it; the new cell is
            // appended at the end.
            Items.Add(new Cells.OutgoingQueue(args.Item));
            IsListVisible = (Items.Count > 0);
            PostExecute();
        }

        private void OnItemPublished(object sender, OutgoingQueueEventArgs args)
        {
            // Removes the first cell whose item Id matches; an unknown Id or a null list changes
            // nothing.
            var item = Items?.Where(i => i.Item.Id == args.Item.Id).FirstOrDefault();
            if (item == null)
                return;

            Items.Remove(item);
            IsListVisible = (Items.Count > 0);
            PostExecute();
        }

        #region MqttSyncClient.Status

        private void OnStatusChange(object sender, EventArgs args)
        {
            Task.Run(async () =>
            {
                // Here IncomingMessagesCount is the manager's remote count alone and
                // ProcessPendingMessagesCount is the local queue length; both setters clamp
                // negatives to 0.
                IncomingMessagesCount = ClientManager.IncomingMessagesCount;
                ProcessPendingMessagesCount = await IncomingQueue.Count();
            });
        }

        private void OnStatusFetch(object sender, EventArgs args)
        {
            Task.Run(async () =>
            {
                IncomingMessagesCount = ClientManager.IncomingMessagesCount;
                ProcessPendingMessagesCount = await IncomingQueue.Count();

                const string label = "Sync";
                const string screenName = "Sync";
                // Rcv-local and Rcv-remoto report the two counts just refreshed above in this
                // task.
                var properties = new Properties()
                {
                    { "Snd", ClientManager.OutgoingMessagesCount },
                    { "Rcv-local", ProcessPendingMessagesCount },
                    { "Rcv-remoto", IncomingMessagesCount }
                };
                await SegmentHelper.TrackScreen(label, screenName, properties);
            });
        }

        #endregion
    }
}
