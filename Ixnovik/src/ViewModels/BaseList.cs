/*
 * Serves as the base for list screens. On appearing it runs the subclass's GetQuery and passes the
 * result to ItemsLoaded or OnError on the main thread. Typed search terms are debounced by 500 ms
 * before SearchItems runs. PreExecute and PostExecute wrap each load and keep IsLoading, IsEmpty
 * and ShowMessage consistent.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Events;
using Ixnovik.Helpers;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    public abstract class BaseList : Base
    {
        private readonly TimeSpan SearchDebounceTime = TimeSpan.FromMilliseconds(500);
        private Debouncer SearchDebouncer;

        /// <summary>
        /// A public field, so callers may replace the selection handler after construction.
        /// </summary>
        public OnItemSelected OnItemSelected;

        private bool canAdd, isEmpty, showMessage, isLoading;
        private IEnumerable items;
        private string searchTerm;

        public bool CanAdd
        {
            get => canAdd;
            set
            {
                canAdd = value;
                OnPropertyChanged("CanAdd");
            }
        }

        public bool IsEmpty
        {
            get => isEmpty;
            private set
            {
                isEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }

        public bool ShowMessage
        {
            get => showMessage;
            set
            {
                showMessage = value;
                OnPropertyChanged("ShowMessage");
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public IEnumerable Items
        {
            get => items;
            set
            {
                items = value;

                OnPropertyChanged("Items");
                OnPropertyChanged("Count");
            }
        }

        /// <summary>
        /// Only ICollection results are counted; any other enumerable reports 0 here even when it
        /// has items.
        /// </summary>
        public int Count => (Items as ICollection)?.Count ?? 0;

        /// <summary>
        /// Each assignment restarts the debouncer, so only the last term within 500 ms triggers a
        /// search. The Task returned by DoSearch is discarded.
        /// </summary>
        public string SearchTerm
        {
            get => searchTerm;
            set
            {
                searchTerm = value;

                DoSearch();

                OnPropertyChanged("SearchTerm");
            }
        }

        public ICommand ItemSelected { get; private set; }

        public ICommand Add { get; protected set; }

        public BaseList(OnItemSelected onItemSelected = null)
        {
            ItemSelected = new Command(item =>
            {
                OnItemSelected?.Invoke(this, new ItemSelectedArgs(item));
            });

            Add = new Command((obj) =>
            {
                DoAdd();
            });

            // Without a supplied delegate, selection goes to the overridable DoItemSelected.
            OnItemSelected = onItemSelected ?? DoItemSelected;

            SearchDebouncer = new Debouncer(PerformSearch, SearchDebounceTime);
        }

        public async override Task OnPageAppearing()
        {
            await base.OnPageAppearing();

            await this.GetItems();
        }

        /// <summary>
        /// The continuations post ItemsLoaded or OnError to the main thread and are not awaited, so
        /// GetItems may return before the items are set. The exception from a faulted query is
        /// swallowed by the empty catch, and OnError handles it instead.
        /// </summary>
        public async Task GetItems()
        {
            try
            {
                PreExecute();

                var displayTask = GetQuery();

                displayTask.ContinueWith(t => Device.BeginInvokeOnMainThread(() => ItemsLoaded(t)), TaskContinuationOptions.OnlyOnRanToCompletion);
                displayTask.ContinueWith(t => Device.BeginInvokeOnMainThread(() => OnError(t)), TaskContinuationOptions.OnlyOnFaulted);

                await displayTask;
            }
            catch {}
        }

        protected abstract Task<IEnumerable> GetQuery();

        /// <summary>
        /// IsEmpty stays true while loading, so stale items are not treated as present.
        /// </summary>
        protected void PreExecute()
        {
            IsLoading = true;
            IsEmpty = true;
            ShowMessage = false;
        }

        /// <summary>
        /// IsEmpty is found by enumerating Items, and null counts as empty. ShowMessage follows it,
        /// so the empty-state message appears only after a load completes.
        /// </summary>
        protected void PostExecute()
        {
            IsLoading = false;

            if (Items == null)
            {
                IsEmpty = true;
            }
            else
            {
                IsEmpty = Items.Cast<object>().Count() == 0;
            }

            ShowMessage = isEmpty;

            OnPropertyChanged("Count");
        }

        protected virtual void DoAdd() {}

        protected async Task DoSearch()
        {
            SearchDebouncer.Set();
        }

        /// <summary>
        /// A search that throws still resets the loading flags through OnError, just as a failed
        /// query does.
        /// </summary>
        private async void PerformSearch(Object stateInfo)
        {
            PreExecute();

            // SearchItems is awaited before ItemsLoaded reads task.Result; a failed search resets
            // the flags through OnError.
            var searchTask = SearchItems();
            try
            {
                await searchTask;
                ItemsLoaded(searchTask);
            }
            catch
            {
                OnError(searchTask);
            }
        }

        /// <summary>
        /// By default a search returns nothing, so a list without its own search shows empty with
        /// the message.
        /// </summary>
        protected virtual async Task<IEnumerable> SearchItems()
        {
            return Enumerable.Empty<object>();
        }

        protected virtual async Task DoItemSelected(object sender, ItemSelectedArgs args) {}

        /// <summary>
        /// Reads task.Result, so callers must pass a task that has completed successfully.
        /// </summary>
        protected virtual void ItemsLoaded(Task<IEnumerable> task)
        {
            Items = task.Result;

            PostExecute();
        }

        protected virtual void OnError(Task<IEnumerable> task)
        {
            PostExecute();
        }
    }
}
