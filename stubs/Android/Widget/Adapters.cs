// Stand-in of the Android.Widget adapter views for the Android host stand-in: an adapter view holds
// its adapter and selection; a spinner reports its selection after layout as a phone does; an
// auto-complete field filters its adapter as text is typed, shows a drop-down, and a run taps one of
// its items with PerformItemClick(position).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        internal event Action Changed;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Shows each item's ToString() in a text view of the given layout.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly List<object> all;
        List<object> shown;

        public ArrayAdapter(Context context, int textViewResourceId, Java.Lang.Object[] objects) : this(context, textViewResourceId, objects.Cast<object>().ToList()) { }
        /// <summary>
        /// The items are copied with ToList, so later changes to the caller's list do not reach
        /// this stub's adapter, unlike Android's ArrayAdapter, which keeps and shows the list it is
        /// given.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) : this(context, textViewResourceId, objects.Cast<object>().ToList()) { }

        internal ArrayAdapter(Context context, int resource, List<object> items)
        {
            this.context = context;
            this.resource = resource;
            all = items;
            shown = items;
        }

        public override int Count => shown.Count;

        /// <summary>Java objects come back as they are; other objects inside a JavaObject (its Instance).</summary>
        public override Java.Lang.Object GetItem(int position) => JavaObject.Wrap(shown[position]);

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Inflate(parent);
            var text = view as TextView ?? throw new Java.Lang.IllegalStateException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = shown[position]?.ToString();
            return view;
        }

        View Inflate(ViewGroup parent)
        {
            // The support library's item layouts are not in the app's Resources folder: a plain text view stands for them.
            var name = Android.Content.Res.ResourceTable.Name("layout", resource);
            // Android inflates the given layout resource whatever it names; this stub inflates it
            // only when its XML file exists under the app's Resources/layout folder, and otherwise
            // hands back a bare TextView.
            if (name != null && System.IO.File.Exists(System.IO.Path.Combine(Host.ResourcesDir, "layout", name + ".xml")))
                return LayoutInflater.From(context).Inflate(resource, parent, false);
            return new TextView(context);
        }

        /// <summary>Keeps the items whose text, or a word of it, starts with the prefix (ignoring case), as ArrayFilter does.</summary>
        internal void Filter(string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                shown = all;
            else
            {
                var p = prefix.ToLowerInvariant();
                // Filtering here runs at once on the calling thread, and the new count is visible
                // as soon as this returns, unlike Android's filter, which works off the UI thread
                // and publishes its results later.
                shown = all.Where(item =>
                {
                    var text = (item?.ToString() ?? "").ToLowerInvariant();
                    return text.StartsWith(p) || text.Split(' ').Any(word => word.StartsWith(p));
                }).ToList();
            }
            NotifyDataSetChanged();
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects.Cast<object>().ToList()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.Cast<object>().ToList()) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        IOnItemSelectedListener selectedListener;
        int selected = -1, reported = -1;
        bool checkPosted;

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;
        public int SelectedItemPosition => selected;

        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter == null || position < 0 || position >= RawAdapter.Count ? null : RawAdapter.GetItem(position);

        public virtual void SetSelection(int position)
        {
            selected = position >= 0 && position < Count ? position : selected;
            CheckSelectionChanged();
        }

        public IOnItemSelectedListener OnItemSelectedListener { get => selectedListener; set { selectedListener = value; CheckSelectionChanged(); } }

        internal void AdapterChanged()
        {
            selected = Count > 0 ? 0 : -1;
            reported = -1;
            CheckSelectionChanged();
        }

        protected override void OnAttachedToWindow() => CheckSelectionChanged();

        // As on a phone, the selection is reported on the UI loop after layout, once per change.
        void CheckSelectionChanged()
        {
            if (checkPosted || !IsAttachedToWindow)
                return;
            checkPosted = true;
            Host.Post(() =>
            {
                checkPosted = false;
                if (selected == reported || selectedListener == null)
                    return;
                reported = selected;
                if (selected >= 0)
                    selectedListener.OnItemSelected(this, RawAdapter.GetView(selected, null, this), selected, RawAdapter.GetItemId(selected));
                else
                    selectedListener.OnNothingSelected(this);
            });
        }

        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        ISpinnerAdapter adapter;

        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override IAdapter RawAdapter => adapter;

        public ISpinnerAdapter Adapter { get => adapter; set { adapter = value; AdapterChanged(); } }
    }

    /// <summary>The drop-down list of an auto-complete field: the parent its ItemClick names.</summary>
    internal sealed class DropDownListView : AdapterView
    {
        internal IListAdapter Adapter;
        internal DropDownListView(Context context) : base(context) { }
        internal override IAdapter RawAdapter => Adapter;
    }

    public class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;
        DropDownListView list;
        bool completing;

        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => adapter; set { adapter = value; DropDown.Adapter = value; } }
        public int Threshold { get; set; } = 2;
        public bool IsPopupShowing { get; private set; }

        DropDownListView DropDown => list ??= new DropDownListView(Context);

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public void ShowDropDown() => IsPopupShowing = true;

        /// <summary>Typing filters an ArrayAdapter once the text reaches the threshold, and shows what is left.</summary>
        internal override void OnTextSet(Java.Lang.ICharSequence text)
        {
            base.OnTextSet(text);
            // Only an ArrayAdapter is filtered in this stub; Android filters any Filterable
            // adapter set on the field, so another adapter here never opens the drop-down by
            // typing.
            if (completing || !(adapter is ArrayAdapter arrayAdapter))
                return;
            if (text.Length() >= Threshold)
            {
                arrayAdapter.Filter(text.ToString());
                IsPopupShowing = arrayAdapter.Count > 0;
            }
            else
                IsPopupShowing = false;
        }

        /// <summary>Taps item <paramref name="position"/> of the showing drop-down: the field takes its text, then ItemClick is raised.</summary>
        public void PerformItemClick(int position)
        {
            if (!IsPopupShowing)
                throw new InvalidOperationException("The drop-down of this field is not showing.");
            if (adapter == null || position < 0 || position >= adapter.Count)
                throw new ArgumentOutOfRangeException(nameof(position), $"The drop-down shows {adapter?.Count ?? 0} items.");
            var view = adapter.GetView(position, null, DropDown);
            var item = adapter.GetItem(position);
            completing = true;
            try { Text = item is JavaObject wrapped ? wrapped.Instance?.ToString() : item?.ToString(); }
            finally { completing = false; }
            IsPopupShowing = false;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(DropDown, view, position, adapter.GetItemId(position)));
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Carries a plain .NET object where a Java object is expected (an adapter's items).</summary>
    public sealed class JavaObject : Java.Lang.Object
    {
        public JavaObject(object inst) { Instance = inst; }
        public object Instance { get; }
        public override string ToString() => Instance?.ToString();

        internal static Java.Lang.Object Wrap(object value) => value as Java.Lang.Object ?? (value == null ? null : new JavaObject(value));
    }
}
