using Xamarin.Forms;

namespace Ixnovik.Controls
{
    /// <summary>
    /// List that can show an alphabetical index beside it; the items are then an
    /// Ixnovik.Collections.IndexedList.
    /// </summary>
    public class IndexedList : ListView
    {
        public static readonly BindableProperty ShowIndexerProperty =
            BindableProperty.Create(nameof(ShowIndexer), typeof(bool), typeof(IndexedList), false);

        public bool ShowIndexer
        {
            get => (bool)GetValue(ShowIndexerProperty);
            set => SetValue(ShowIndexerProperty, value);
        }
    }
}
