using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixnovik.Abstractions.Items;
using Ixnovik.Databases.Models;
using Xamarin.Forms;

namespace Ixnovik.ViewModels
{
    /// <summary>
    /// Activity feed, read page by page from the server (optionally narrowed to one company). A
    /// loading row stands at the end while a page is fetched; an empty page ends the feed.
    /// </summary>
    public class Feed : Base
    {
        private readonly HTTP.Feed client = new HTTP.Feed();
        private readonly LoadingItem loadingItem = new LoadingItem();
        private bool canLoadMore = true, isLoading;

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public bool CanLoadMore
        {
            get => canLoadMore;
            private set
            {
                canLoadMore = value;
                OnPropertyChanged(nameof(CanLoadMore));
            }
        }

        public ICommand LoadMore { get; private set; }

        public Feed() : this(null)
        {
        }

        public Feed(BaseModel queryFilterParameter)
        {
            client.QueryFilterParameter = queryFilterParameter;
            LoadMore = new Command(async () => await DoLoadMore());
        }

        public override async Task OnPageAppearing()
        {
            await base.OnPageAppearing();
            if (Items.Count == 0)
            {
                await DoLoadMore();
            }
        }

        private async Task DoLoadMore()
        {
            if (isLoading || !CanLoadMore)
            {
                return;
            }

            isLoading = true;
            Items.Add(loadingItem);
            // Null when the request failed; the same page is asked for next time.
            IEnumerable page = await client.Fetch();
            Items.Remove(loadingItem);
            isLoading = false;

            if (page == null)
            {
                return;
            }

            var feeds = page.Cast<Databases.Models.Feed>().ToList();
            feeds.ForEach(feed => Items.Add(new Cells.Feed(feed)));
            CanLoadMore = feeds.Count > 0;
        }
    }
}
