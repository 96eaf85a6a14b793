/*
 * Xamarin.Forms renderer for IndexedList. When ShowIndexer is true, it uses
 * Controls.IndexedListView as the native list so an index bar is drawn over it. It hands the
 * scroller the new data source whenever ItemsSource changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Ixnovik.Controls;
using Ixnovik.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(IndexedList), typeof(IndexedListView))]
namespace Ixnovik.Droid.Renderers
{
    public class IndexedListView : ListViewRenderer
    {
        public new IndexedList Element
        {
            get { return base.Element as IndexedList; }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if(e.PropertyName == IndexedList.ItemsSourceProperty.PropertyName)
                SetupIndexer();
        }

        protected override ListView CreateNativeControl()
        {
            // ShowIndexer is read only here, when the native control is created. Later changes do
            // not swap the control.
            if (Element.ShowIndexer)
            {
                // A source that is not a Ixnovik.Collections.IndexedList gives null, and the bar
                // then shows no letters.
                var indexedList = Element.ItemsSource as Ixnovik.Collections.IndexedList;
                return new Controls.IndexedListView( base.Context, indexedList );
            }
            else
            {
                return base.CreateNativeControl();
            }
        }

        public IndexedListView(Context context) : base(context)
        {
        }

        private void SetupIndexer()
        {
            // The update is skipped when the indexer is off, and also when the control turns out
            // to be a plain ListView.
            if (!Element.ShowIndexer)
                return;

            var listView = base.Control as Controls.IndexedListView;
            if (listView == null)
                return;

            // A source of another type gives null, which clears the bar's data.
            var indexedList = Element.ItemsSource as Ixnovik.Collections.IndexedList;
            listView.Indexer.SetData(indexedList);
        }
    }
}
