// Stand-in of Android.Support.V7.Widget for the Android host stand-in: the toolbar, the card view,
// and a recycler view that holds its adapter and layout manager and binds an item when a run opens
// it (BindItem: a holder from the adapter's OnCreateViewHolder, bound by OnBindViewHolder, its view
// added as a child); NotifyDataSetChanged rebinds the bound items on the UI loop; ScrollBy tells the
// scroll listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// The recycler view shows only the items bound through BindItem. It keeps them in a map sorted
    /// by position, so each item view's child index follows its position, and Unbind removes the
    /// view and resets the holder to NoPosition. An adapter keeps the list of views it is set on,
    /// so NotifyDataSetChanged asks each of them to relayout. Repeated requests before the posted
    /// pass runs collapse into one pass, which rebinds every bound position still under ItemCount
    /// and unbinds the rest.
    /// </summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
    }

    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        Adapter adapter;
        LayoutManager layout;
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        readonly SortedDictionary<int, ViewHolder> bound = new SortedDictionary<int, ViewHolder>();
        ItemAnimator animator;
        bool relayoutPosted;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool NestedScrollingEnabled { get; set; } = true;

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter adapter)
        {
            Clear();
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            if (layout?.Owner != null && layout.Owner != this)
                throw new Java.Lang.IllegalArgumentException("LayoutManager " + layout + " is already attached to a RecyclerView");
            if (this.layout != null)
                this.layout.Owner = null;
            this.layout = layout;
            if (layout != null)
                layout.Owner = this;
        }

        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public void SetItemAnimator(ItemAnimator animator) => this.animator = animator;

        /// <summary>Scrolls by the given pixels: the scroll listeners' OnScrolled runs.</summary>
        public override void ScrollBy(int x, int y)
        {
            if (layout == null)
                return;
            base.ScrollBy(x, y);
            // Listeners get the requested x and y as given. The real RecyclerView passes only the
            // distance actually scrolled, which is zero on an axis the layout cannot scroll and
            // stops at the ends of the content.
            foreach (var listener in scrollListeners.ToList())
                listener.OnScrolled(this, x, y);
        }

        /// <summary>
        /// Shows the item at a position as the list does when it comes on screen: the adapter creates
        /// a holder for it (once) and binds it; its view becomes a child of the list. A tap on the
        /// item is then a PerformClick on the holder's ItemView.
        /// </summary>
        public ViewHolder BindItem(int position)
        {
            if (adapter == null)
                throw new Java.Lang.IllegalStateException("RecyclerView has no adapter");
            if (position < 0 || position >= adapter.ItemCount)
                throw new ArgumentOutOfRangeException(nameof(position), $"Invalid item position {position} (item count {adapter.ItemCount})");
            if (!bound.TryGetValue(position, out var holder))
            {
                holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                bound[position] = holder;
                holder.Position = position;
                AddView(holder.ItemView, bound.Keys.ToList().IndexOf(position));
                adapter.OnViewAttachedToWindow(holder);
            }
            holder.Position = position;
            adapter.OnBindViewHolder(holder, position);
            return holder;
        }

        /// <summary>The positions of the items shown, lowest first.</summary>
        internal IReadOnlyCollection<int> BoundPositions => bound.Keys;

        void Unbind(int position)
        {
            var holder = bound[position];
            bound.Remove(position);
            RemoveView(holder.ItemView);
            holder.Position = NoPosition;
            adapter?.OnViewDetachedFromWindow(holder);
        }

        void Clear()
        {
            foreach (var position in bound.Keys.ToList())
                Unbind(position);
        }

        // The next layout pass: the items still in the data are bound again, the others leave.
        internal void RequestRelayout()
        {
            if (relayoutPosted)
                return;
            relayoutPosted = true;
            Host.Post(() =>
            {
                relayoutPosted = false;
                if (adapter == null)
                    return;
                // No positions beyond those already bound are added, even when the data grew; the
                // real RecyclerView would lay out new items to fill the screen.
                foreach (var position in bound.Keys.ToList())
                {
                    if (position >= adapter.ItemCount)
                        Unbind(position);
                    else
                        adapter.OnBindViewHolder(bound[position], position);
                }
            });
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            protected Adapter() { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

            public void NotifyDataSetChanged()
            {
                foreach (var view in Views.ToList())
                    view.RequestRelayout();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int Position = NoPosition;

            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }

            public View ItemView { get; }
            public int AdapterPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner;
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public abstract class ItemAnimator : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            if (orientation != Horizontal && orientation != Vertical)
                throw new Java.Lang.IllegalArgumentException("invalid orientation:" + orientation);
            // reverseLayout is ignored here, while the real manager lays items out from the end
            // when it is true.
            Orientation = orientation;
        }

        public int Orientation { get; set; }

        /// <summary>The lowest position shown (bound), or NoPosition.</summary>
        public int FindFirstVisibleItemPosition() => Owner?.BoundPositions.Cast<int?>().FirstOrDefault() ?? RecyclerView.NoPosition;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : this(context, spanCount, Vertical, false) { }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            if (spanCount < 1)
                throw new Java.Lang.IllegalArgumentException("Span count should be at least 1. Provided " + spanCount);
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation)
        {
            if (orientation != LinearLayoutManager.Horizontal && orientation != LinearLayoutManager.Vertical)
                throw new Java.Lang.IllegalArgumentException("Invalid orientation. It should be either HORIZONTAL or VERTICAL");
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
        public DefaultItemAnimator() { }
    }
}
