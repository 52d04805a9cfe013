using System;
using Android.Support.V7.Widget;

namespace garderen.Droid
{
    /// <summary>
    ///     Scroll listener for a recycler view.
    /// </summary>
    public class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
    {
        /// <summary>
        ///     Layout manager
        /// </summary>
        private LinearLayoutManager LayoutManager;

        /// <summary>
        ///     Creates a new instance of the RecyclerViewOnScrollListener class.
        /// </summary>
        /// <param name="layoutManager">Layout manager</param>
        public RecyclerViewOnScrollListener(LinearLayoutManager layoutManager)
        {
            LayoutManager = layoutManager;
        }

        /// <summary>
        ///     Raised when the view is scrolled
        /// </summary>
        public event LoadMoreEventHandler LoadMoreEvent;

        /// <summary>
        ///     Raised when the view is scrolled
        /// </summary>
        /// <param name="recyclerView"></param>
        /// <param name="dx">Number of pixels scrolled horizontally</param>
        /// <param name="dy">Number of pixels scrolled vertically</param>
        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            // load more data and add it to the list
            var visibleItemCount = recyclerView.ChildCount;
            var totalItemCount = recyclerView.GetAdapter().ItemCount;
            var firstVisibleItemPosition = LayoutManager.FindFirstVisibleItemPosition();

            // they've scrolled to the bottom
            if (visibleItemCount + firstVisibleItemPosition >= totalItemCount)
            {
                // Invoked without a null check, so a handler must be attached before the list
                // scrolls.
                this.LoadMoreEvent(this, null);
            }
        }

        /// <summary>
        ///     Delegate for the event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        public delegate void LoadMoreEventHandler(object sender, EventArgs e);
    }
}
