// Stand-in of the Android.Widget text views for the Android host stand-in: TextView, EditText,
// Button, AutoCompleteTextView and the compound buttons keep their text, hint, colour and checked
// state, and raise the text-change and checked-change events as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        ICharSequence text = new Java.Lang.String("");
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        Watcher events;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public enum BufferType { Normal = 0, Spannable = 1 }

        public string Text { get => text.ToString(); set => SetText(new Java.Lang.String(value ?? ""), BufferType.Normal); }
        public ICharSequence TextFormatted { get => text; set => SetText(value ?? new Java.Lang.String(""), BufferType.Normal); }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public Typeface Typeface { get; set; }
        /// <summary>
        /// Starts black here; on a phone the theme's text colour is the default.
        /// </summary>
        public int CurrentTextColor { get; private set; } = Color.Black;
        internal int TextAppearance { get; private set; }

        public void SetText(string text, BufferType type) => SetText(new Java.Lang.String(text ?? ""), type);

        /// <summary>Sets the text and tells the watchers (before, on, after), as a phone does.</summary>
        public virtual void SetText(ICharSequence text, BufferType type)
        {
            var old = this.text;
            var list = watchers.ToList();
            foreach (var w in list)
                w.BeforeTextChanged(old, 0, old.Length(), text.Length());
            this.text = text;
            foreach (var w in list)
                w.OnTextChanged(text, 0, old.Length(), text.Length());
            if (list.Count > 0)
            {
                var editable = new Editable(text);
                foreach (var w in list)
                    w.AfterTextChanged(editable);
            }
            OnTextSet(text);
        }

        internal virtual void OnTextSet(ICharSequence text) { }

        public void SetTextColor(Color color) => CurrentTextColor = color;
        /// <summary>
        /// Only the resource id is kept; Android applies the style's size, colour and typeface to
        /// the text.
        /// </summary>
        public void SetTextAppearance(int resId) => TextAppearance = resId;
        /// <summary>
        /// The context is ignored here, where Android resolves the style through it.
        /// </summary>
        public void SetTextAppearance(Context context, int resId) => TextAppearance = resId;

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        Watcher Events() { if (events == null) { events = new Watcher(this); watchers.Add(events); } return events; }

        public event EventHandler<TextChangedEventArgs> TextChanged { add => Events().On += value; remove => Events().On -= value; }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged { add => Events().After += value; remove => Events().After -= value; }

        sealed class Watcher : Java.Lang.Object, ITextWatcher
        {
            readonly TextView view;
            public EventHandler<TextChangedEventArgs> Before, On;
            public EventHandler<AfterTextChangedEventArgs> After;
            public Watcher(TextView view) { this.view = view; }
            public void BeforeTextChanged(ICharSequence s, int start, int count, int after) => Before?.Invoke(view, new TextChangedEventArgs(s, start, count, after));
            public void OnTextChanged(ICharSequence s, int start, int before, int count) => On?.Invoke(view, new TextChangedEventArgs(s, start, before, count));
            public void AfterTextChanged(IEditable s) => After?.Invoke(view, new AfterTextChangedEventArgs(s));
        }
    }

    public class EditText : TextView
    {
        // An edit text takes focus on a tap, as on a phone.
        public EditText(Context context) : base(context) { FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { FocusableInTouchMode = true; }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index)
        {
            // Throws .NET's IndexOutOfRangeException, where Android throws Java's
            // IndexOutOfBoundsException.
            if (index < 0 || index > Text.Length)
                throw new IndexOutOfRangeException($"setSelection({index}) out of bounds (length {Text.Length})");
            SelectionStart = SelectionEnd = index;
        }

        internal override void OnTextSet(ICharSequence text) => SelectionStart = SelectionEnd = text.Length();
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;
        internal Action<CompoundButton, bool> GroupListener;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting a new value raises CheckedChange (and tells a radio group).</summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                GroupListener?.Invoke(this, value);
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the button, then raises Click.</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // Returns true even when no click listener ran; Android returns whether a listener
            // handled the click.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A tap checks a radio button; it never unchecks it.</summary>
        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class RadioGroup : LinearLayout
    {
        bool protect;
        internal int InitialCheckedId = -1;

        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CheckedRadioButtonId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        void SetChecked(int id, bool value)
        {
            protect = true;
            if (FindViewById(id) is RadioButton button)
                button.Checked = value;
            protect = false;
        }

        void SetCheckedId(int id)
        {
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        internal override void OnChildAdded(View child)
        {
            if (!(child is RadioButton button))
                return;
            if (button.Id == -1)
                button.Id = System.Threading.Interlocked.Increment(ref generatedIds);
            if (button.Checked || (InitialCheckedId != -1 && button.Id == InitialCheckedId))
            {
                protect = true;
                if (CheckedRadioButtonId != -1)
                    SetChecked(CheckedRadioButtonId, false);
                button.Checked = true;
                protect = false;
                SetCheckedId(button.Id);
            }
            button.GroupListener = (b, isChecked) =>
            {
                if (protect || !isChecked)
                    return;
                protect = true;
                if (CheckedRadioButtonId != -1)
                    SetChecked(CheckedRadioButtonId, false);
                protect = false;
                SetCheckedId(b.Id);
            };
        }

        static int generatedIds = 0x1000000;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>Shown toasts are recorded in Host.Shown.</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration) { Text = text; Duration = duration; }

        public string Text { get; }
        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show() => Android.App.Host.Show(this);

        public override string ToString() => "Toast: " + Text;
    }
}
