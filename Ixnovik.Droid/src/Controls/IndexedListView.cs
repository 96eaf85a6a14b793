/*
 * A ListView that hosts an IndexScroller and forwards its size, drawing and touches to it. This
 * puts the index bar over the rows and lets it see touches before the list does.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ixnovik.Collections;


namespace Ixnovik.Droid.Controls
{
    public class IndexedListView : ListView
    {
        public IndexScroller Indexer { get; private set; }

        public IndexedListView(Context context, IndexedList items) : base(context)
        {
            Indexer = new IndexScroller(this.Context, this, items);
        }

        public override void Draw(Canvas canvas)
        {
            // Rows are drawn first so the bar paints on top of them.
            base.Draw(canvas);
            Indexer.Draw(canvas);
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            // A touch the scroller consumes never reaches the list, so dragging on the bar does
            // not also scroll the list.
            if (Indexer != null && Indexer.onTouchEvent(ev))
                return true;

            return base.OnTouchEvent(ev);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            Indexer.OnSizeChanged(w, h, oldw, oldh);
        }
    }
}
