// Stand-in of Android.Support.Design.Widget for the Android host stand-in: the navigation view (its
// menu read from Resources/menu/<name>.xml, its header views; a run selects an item by id, which
// raises NavigationItemSelected), the snackbar (recorded with Host.Show),
// the floating action button, the tab layout over a view pager and the text input layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public class NavigationView : FrameLayout
    {
        const string AppNamespace = "http://schemas.android.com/apk/res-auto";
        readonly Menu menu = new Menu();
        readonly List<View> headers = new List<View>();

        public NavigationView(Context context) : base(context) { }

        /// <summary>From a layout: app:menu and app:headerLayout are inflated.</summary>
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.GetAttributeValue(AppNamespace, "headerLayout") is string header)
                InflateHeaderView(MenuInflater.Reference("layout", header));
            if (attrs?.GetAttributeValue(AppNamespace, "menu") is string menuRes)
                InflateMenu(MenuInflater.Reference("menu", menuRes));
        }

        public IMenu Menu => menu;

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, menu);

        public View GetHeaderView(int index) => index >= 0 && index < headers.Count ? headers[index] : null;

        public View InflateHeaderView(int res)
        {
            var view = LayoutInflater.From(Context).Inflate(res, this, false);
            AddHeaderView(view);
            return view;
        }

        public void AddHeaderView(View view)
        {
            headers.Add(view);
            AddView(view, headers.Count - 1);
        }

        /// <summary>Taps the menu item with this id (in the menu or a sub-menu): NavigationItemSelected is raised.</summary>
        public void SelectItem(int id)
        {
            var item = menu.FindItem(id) ?? throw new ArgumentException($"The navigation menu has no item with id {id}.");
            if (!item.IsVisible || !item.IsEnabled)
                throw new InvalidOperationException($"The navigation item {item.Title} is not visible or not enabled.");
            var args = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, args);
            if (args.Handled && NavigationItemSelected != null && item is Android.Views.MenuItem menuItem && menuItem.IsCheckable)
                item.SetChecked(true);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }

    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;

        Snackbar(View view, string text, int duration) { View = view; Text = text; Duration = duration; }

        /// <summary>The view the snackbar was made from.</summary>
        public View View { get; }
        public string Text { get; }
        public int Duration { get; }
        public string ActionText { get; private set; }
        public bool IsShown { get; private set; }

        public static Snackbar Make(View view, string text, int duration) =>
            new Snackbar(view ?? throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view."), text, duration);

        public static Snackbar Make(View view, int resId, int duration) => Make(view, view?.Context.GetString(resId), duration);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            return this;
        }

        /// <summary>Shown until dismissed or its time runs out (1.5 s short, 2.75 s long), as on Android.</summary>
        public void Show()
        {
            if (IsShown)
                return;
            IsShown = true;
            Host.Show(this);
            if (Duration != LengthIndefinite)
                Host.PostDelayed(Dismiss, Duration == LengthShort ? 1500 : Duration == LengthLong ? 2750 : Duration);
        }

        public void Dismiss() => IsShown = false;
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FloatingActionButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class TabLayout : HorizontalScrollView
    {
        ViewPager pager;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>One tab per page of the pager's adapter; the selected tab is the pager's current item.</summary>
        public int TabCount => pager?.Adapter?.Count ?? 0;

        public void SetupWithViewPager(ViewPager viewPager, bool autoRefresh) => pager = viewPager;
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The edit text the layout wraps (its first EditText child).</summary>
        public EditText EditText => Descendants(this).OfType<EditText>().FirstOrDefault();

        public string Error { get; set; }

        static IEnumerable<View> Descendants(ViewGroup group)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                yield return child;
                if (child is ViewGroup inner)
                    foreach (var view in Descendants(inner))
                        yield return view;
            }
        }
    }
}
