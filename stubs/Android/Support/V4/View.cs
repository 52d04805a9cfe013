// Stand-in of Android.Support.V4.View for the Android host stand-in: a view pager shows the page
// of its current item (a page fragment is added to the fragment manager) and moves a page with
// ArrowScroll; gravity constants; a gesture detector over the host's touch events.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    /// <summary>
    /// The pager holds at most one page. Setting Adapter resets to item 0, and setting CurrentItem
    /// clamps the value into range. Both then run Populate, which swaps the old page for the
    /// current one unless that page is already shown.
    /// </summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
        public virtual void FinishUpdate(ViewGroup container) { }
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        Java.Lang.Object page;
        int pagePosition = -1;
        int currentItem;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null && page != null)
                {
                    adapter.DestroyItem(this, pagePosition, page);
                    adapter.FinishUpdate(this);
                }
                adapter = value;
                page = null;
                pagePosition = -1;
                currentItem = 0;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set
            {
                if (adapter == null || adapter.Count == 0)
                    return;
                currentItem = Math.Max(0, Math.Min(value, adapter.Count - 1));
                Populate();
            }
        }

        /// <summary>Moves one page left (FocusSearchDirection.Left) or right; false at either end.</summary>
        public bool ArrowScroll(int direction)
        {
            int next = currentItem + (direction == (int)FocusSearchDirection.Left ? -1 : direction == (int)FocusSearchDirection.Right ? 1 : 0);
            if (adapter == null || next == currentItem || next < 0 || next >= adapter.Count)
                return false;
            CurrentItem = next;
            return true;
        }

        void Populate()
        {
            if (adapter == null || adapter.Count == 0 || pagePosition == currentItem)
                return;
            if (page != null)
                adapter.DestroyItem(this, pagePosition, page);
            // Only this page exists here; the real ViewPager also instantiates the neighbouring
            // pages, one on each side by default.
            page = adapter.InstantiateItem(this, currentItem);
            pagePosition = currentItem;
            adapter.FinishUpdate(this);
        }
    }

    public static class GravityCompat
    {
        public const int Start = 8388611;
    }

    public sealed class GestureDetectorCompat : Java.Lang.Object
    {
        readonly GestureDetector detector;
        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener) { detector = new GestureDetector(context, listener); }
        public bool OnTouchEvent(MotionEvent e) => detector.OnTouchEvent(e);
    }
}
