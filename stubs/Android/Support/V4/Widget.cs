// Stand-in of Android.Support.V4.Widget for the Android host stand-in: a drawer layout keeps which
// drawers are open; a swipe-refresh layout keeps its state and raises Refresh when a run pulls it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        readonly HashSet<int> open = new HashSet<int>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void OpenDrawer(int gravity) => open.Add(gravity);
        public void CloseDrawer(int gravity) => open.Remove(gravity);
        public void CloseDrawers() => open.Clear();
        public bool IsDrawerOpen(int drawerGravity) => open.Contains(drawerGravity);
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        /// <summary>The user's pull-down: shows the spinner and raises Refresh (nothing while already refreshing).</summary>
        public void PullToRefresh()
        {
            if (Refreshing || !Enabled)
                return;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
