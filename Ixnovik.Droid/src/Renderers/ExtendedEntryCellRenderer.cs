/*
 * Renders each Xamarin.Forms EntryCell with the stock cell view, then makes it vertical so the
 * label sits above the text field.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Ixnovik.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using View = Android.Views.View;

[assembly: ExportRenderer(typeof(EntryCell), typeof(ExtendedEntryCellRenderer))]
namespace Ixnovik.Droid.Renderers
{
    public class ExtendedEntryCellRenderer : EntryCellRenderer
    {
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            var v = base.GetCellCore(item, convertView, parent, context) as EntryCellView;
            v.Orientation = Orientation.Vertical;
            // The field fills the cell's width, and its height wraps the text.
            v.EditText.LayoutParameters = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent
            );
            return v;
        }
    }
}
