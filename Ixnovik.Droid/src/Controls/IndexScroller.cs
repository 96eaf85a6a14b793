/*
 * Draws an index bar over a ListView and turns touches on it into list jumps. The host passes its
 * size to OnSizeChanged, which places the bar rectangle along the right edge. Draw paints the bar
 * and the section labels stacked down it, plus a large centred preview of the current section
 * while a drag is active. onTouchEvent maps touches on the bar to sections and scrolls the list
 * with SetSelection. mCurrentSection and mIsIndexing carry the drag state between touch events and
 * into Draw.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ixnovik.Collections;

using Color = Android.Graphics.Color;


namespace Ixnovik.Droid.Controls
{
    public class IndexScroller
    {
        /// <summary>
        /// Bar geometry in pixels, fixed in the constructor from 20, 10 and 5 density-independent
        /// units.
        /// </summary>
        private float mIndexbarWidth;
        private float mIndexbarMargin;
        private float mPreviewPadding;
        /// <summary>
        /// Density scales shapes, and ScaledDensity scales text so labels follow the user's font
        /// size.
        /// </summary>
        private float mDensity;
        private float mScaledDensity;
        private int mListViewWidth;
        private int mListViewHeight;
        /// <summary>
        /// -1 means no drag is in progress, which hides the preview in Draw.
        /// </summary>
        private int mCurrentSection = -1;
        private bool mIsIndexing = false;
        private ListView mListView = null;
        private IndexedList mItems;
        /// <summary>
        /// Null until OnSizeChanged runs. Draw, Contains and GetSectionByPoint all read it, so the
        /// size callback must come first.
        /// </summary>
        private RectF mIndexbarRect;

        public IndexScroller(global::Android.Content.Context context, ListView lv, IndexedList items)
        {
            mDensity = context.Resources.DisplayMetrics.Density;
            mScaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
            mListView = lv;

            mItems = items;

            // Example: at density 3 the bar is 60 px wide, with a 30 px margin and 15 px preview
            // padding.
            mIndexbarWidth = 20 * mDensity;
            mIndexbarMargin = 10 * mDensity;
            mPreviewPadding = 5 * mDensity;
        }

        public void Draw(Canvas canvas)
        {
            Paint indexbarPaint = new Paint();
            indexbarPaint.Color = Color.Black;
            indexbarPaint.Alpha = 64;
            indexbarPaint.AntiAlias = true;
            // Translucent background of the bar, drawn even when there are no sections.
            canvas.DrawRoundRect(mIndexbarRect, 5 * mDensity, 5 * mDensity, indexbarPaint);

            if (mItems != null && mItems.Sections.Count > 0)
            {
                if (mCurrentSection >= 0)
                {
                    Paint previewPaint = new Paint();
                    previewPaint.Color = Color.Black;
                    previewPaint.Alpha = 96;
                    previewPaint.AntiAlias = true;
                    previewPaint.SetShadowLayer(3, 0, 0, Color.Argb(64, 0, 0, 0));

                    Paint previewTextPaint = new Paint();
                    previewTextPaint.Color = Color.White;
                    previewTextPaint.AntiAlias = true;
                    previewTextPaint.TextSize = 50 * mScaledDensity;

                    float previewTextWidth = previewTextPaint.MeasureText(mItems[mCurrentSection].ToString());
                    // The preview is a square whose side is the text height plus padding on both
                    // sides, centred in the list.
                    float previewSize = 2 * mPreviewPadding + previewTextPaint.Descent() - previewTextPaint.Ascent();
                    RectF previewRect = new RectF((mListViewWidth - previewSize) / 2
                                                , (mListViewHeight - previewSize) / 2
                                                , (mListViewWidth - previewSize) / 2 + previewSize
                                                , (mListViewHeight - previewSize) / 2 + previewSize);

                    canvas.DrawRoundRect(previewRect, 5 * mDensity, 5 * mDensity, previewPaint);
                    canvas.DrawText(mItems[mCurrentSection].ToString()
                                  , previewRect.Left + (previewSize - previewTextWidth) / 2 - 1
                                  , previewRect.Top + mPreviewPadding - previewTextPaint.Ascent() + 1
                                  , previewTextPaint);
                }

                Paint indexPaint = new Paint();
                indexPaint.Color = Color.White;
                indexPaint.AntiAlias = true;
                indexPaint.TextSize = 12 * mScaledDensity;

                // Each label gets an equal slice of the bar height minus the top and bottom
                // margins. paddingTop centres the text line vertically in that slice.
                float sectionHeight = (mIndexbarRect.Height() - 2 * mIndexbarMargin) / mItems.Count;
                float paddingTop = (sectionHeight - (indexPaint.Descent() - indexPaint.Ascent())) / 2;

                for (int i = 0; i < mItems.Sections.Count; i++)
                {
                    // Centres each label horizontally in the bar width.
                    float paddingLeft = (mIndexbarWidth - indexPaint.MeasureText(mItems[i].ToString())) / 2;

                    canvas.DrawText(mItems[i].ToString(), mIndexbarRect.Left + paddingLeft
                                  , mIndexbarRect.Top + mIndexbarMargin + sectionHeight * i + paddingTop - indexPaint.Ascent(), indexPaint);
                }
            }
        }

        public bool onTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                // Only a press inside the bar starts a drag. Otherwise the event falls through and
                // the list handles it.
                case MotionEventActions.Down:
                    if (Contains(ev.GetX(), ev.GetY()))
                    {
                        mIsIndexing = true;
                        mCurrentSection = GetSectionByPoint(ev.GetY());
                        mListView.SetSelection(mItems.GetPositionForSection(mCurrentSection));
                        return true;
                    }
                    break;
                case MotionEventActions.Move:
                    // Once a drag has started, every move is consumed, even outside the bar. The
                    // section only changes while the finger is over the bar.
                    if (mIsIndexing)
                    {
                        if (Contains(ev.GetX(), ev.GetY()))
                        {
                            mCurrentSection = GetSectionByPoint(ev.GetY());
                            mListView.SetSelection(mItems.GetPositionForSection(mCurrentSection)); 
                        }
                        return true;
                    }
                    break;
                case MotionEventActions.Up:
                    // Releasing ends the drag and clears the section, so the next Draw shows no
                    // preview. Up is never consumed here.
                    if (mIsIndexing)
                    {
                        mIsIndexing = false;
                        mCurrentSection = -1;
                    }
                    break;
            }

            return false;
        }

        public void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            mListViewWidth = w;
            mListViewHeight = h;

            // Example: w=1080 and h=1920 at density 3 give a bar with left 990, top 30, right 1050
            // and bottom 1890.
            mIndexbarRect = new RectF(w - mIndexbarMargin - mIndexbarWidth, mIndexbarMargin, w - mIndexbarMargin, h - mIndexbarMargin);
        }

        /// <summary>
        /// Replaces the data the bar reads. No redraw is requested here.
        /// </summary>
        public void SetData(IndexedList items)
        {
            mItems = items;
        }

        /// <summary>
        /// The right edge is not tested, so the margin to the right of the bar also counts as
        /// inside.
        /// </summary>
        private bool Contains(float x, float y)
        {
            // Determine if the x, y is within the index bar region
            return (x >= mIndexbarRect.Left) && (y >= mIndexbarRect.Top) && (y <= mIndexbarRect.Top + mIndexbarRect.Height());
        }

        /// <summary>
        /// Maps y to a section index clamped to 0..Sections.Count-1. Example: h=420 at density 1
        /// gives a bar from 10 to 410. With 19 sections each slice is (400-20)/19 = 20 px, so y=75
        /// gives (75-10-10)/20 = 2.75, truncated to section 2.
        /// </summary>
        private int GetSectionByPoint(float y)
        {
            if (mItems == null || mItems.Sections.Count == 0)
                return 0;

            if (y < mIndexbarRect.Top + mIndexbarMargin)
                return 0;

            if (y >= mIndexbarRect.Top + mIndexbarRect.Height() - mIndexbarMargin)
                return mItems.Sections.Count - 1;

            return (int)((y - mIndexbarRect.Top - mIndexbarMargin) / ((mIndexbarRect.Height() - 2 * mIndexbarMargin) / mItems.Sections.Count));
        }
    }
}
