// Stand-in of the UI side of Android.App.Activity for the Android host stand-in: the activity's
// inflaters, window and content frame, and its options menu, built on the UI loop after OnCreate
// (and again after InvalidateOptionsMenu) from OnCreateOptionsMenu and OnPrepareOptionsMenu.
// A run reads the menu (OptionsMenu) and selects an item by id (SelectOptionsItem).
using System;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Activity
    {
        LayoutInflater layoutInflater;
        MenuInflater menuInflater;
        Window window;
        IWindowManager windowManager;
        FrameLayout contentFrame;
        bool menuPending;

        public virtual LayoutInflater LayoutInflater => layoutInflater ??= new LayoutInflater(this);
        public virtual MenuInflater MenuInflater => menuInflater ??= new MenuInflater(this);
        public virtual Window Window => window ??= new Window();
        public virtual IWindowManager WindowManager => windowManager ??= new WindowManagerImpl();

        /// <summary>The frame (id android:id/content) that holds the content view.</summary>
        internal FrameLayout Decor => contentFrame ??= new FrameLayout(this) { Id = Android.Resource.Id.Content };

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>The options menu as last built; null when OnCreate/OnPrepareOptionsMenu said not to show it.</summary>
        public IMenu OptionsMenu { get; private set; }

        public virtual void InvalidateOptionsMenu()
        {
            if (menuPending)
                return;
            menuPending = true;
            Host.Post(BuildOptionsMenu);
        }

        partial void AfterCreate() => InvalidateOptionsMenu();

        void BuildOptionsMenu()
        {
            menuPending = false;
            if (IsDestroyed)
                return;
            var menu = new Menu();
            OptionsMenu = DispatchCreateOptionsMenu(menu) && DispatchPrepareOptionsMenu(menu) ? menu : null;
        }

        // Fragment activities extend these to add their fragments' menus (as FragmentActivity does).
        internal virtual bool DispatchCreateOptionsMenu(IMenu menu) => OnCreateOptionsMenu(menu);
        internal virtual bool DispatchPrepareOptionsMenu(IMenu menu) => OnPrepareOptionsMenu(menu);
        internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);

        /// <summary>
        /// Taps the options-menu item with this id (or the action bar's home/up button,
        /// Android.Resource.Id.Home) and returns what the handlers returned. Fails when no such item
        /// is showing.
        /// </summary>
        public bool SelectOptionsItem(int id)
        {
            var item = OptionsMenu?.FindItem(id);
            if (item == null && id == Android.Resource.Id.Home)
                item = new MenuItem(id, 0, 0, null);
            if (item == null)
                throw new InvalidOperationException($"No options-menu item with id {id} is showing in {GetType().Name}.");
            if (!item.IsVisible || !item.IsEnabled)
                throw new InvalidOperationException($"The options-menu item {item.Title} ({id}) is {(item.IsVisible ? "disabled" : "hidden")}.");
            return DispatchOptionsItemSelected(item);
        }
    }
}
