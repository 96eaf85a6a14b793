/*
 * Uses Controls.InfiniteListView as the native list for an InfiniteList, so reaching the end of
 * the rows reaches the element.
 */
using Android.Content;
using Android.Widget;
using Ixnovik.Controls;
using Ixnovik.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(InfiniteList), typeof(InfiniteListView))]
namespace Ixnovik.Droid.Renderers
{
    public class InfiniteListView : ListViewRenderer
    {
        public InfiniteListView(Context context) : base(context) { }

        protected override ListView CreateNativeControl()
        {
            // Any other element type gives a null list.
            var list = base.Element as InfiniteList;
            return new Controls.InfiniteListView(this.Context, list);
        }
    }

}
