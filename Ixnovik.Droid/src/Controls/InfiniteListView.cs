/*
 * A ListView that listens to its own scrolling and records whether its last visible row is the
 * final item. When the scroll state changes at the bottom and the InfiniteList element allows
 * scrolling, it asks the element to raise its bottom event.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ixnovik.Controls;


namespace Ixnovik.Droid.Controls
{
    public class InfiniteListView : ListView, AbsListView.IOnScrollListener
    {
        internal bool isOnBottom;
        internal bool isOnTop;
        internal InfiniteList element;

        public InfiniteListView(Context context, InfiniteList list) : base(context)
        {
            SetOnScrollListener(this);
            element = list;
        }

        void AbsListView.IOnScrollListener.OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // An all-zero report leaves both flags as they were.
            if (firstVisibleItem == 0 && visibleItemCount == 0 && totalItemCount == 0)
                return;

            // Example: first row 10 with 5 visible out of 15 gives 10 + 5 = 15, so the list is at
            // the bottom.
            isOnBottom = firstVisibleItem + visibleItemCount == totalItemCount;
            isOnTop = firstVisibleItem == 0 ? true : false;
        }

        void AbsListView.IOnScrollListener.OnScrollStateChanged(AbsListView view, [GeneratedEnum]ScrollState scrollState)
        {
            // Runs on every scroll state change, so one gesture ending at the bottom can raise the
            // event more than once.
            if (!element.CanScroll)
                return;

            if (isOnBottom)
            {
                element.RaiseOnBottom();
            }
        }
    }
}
