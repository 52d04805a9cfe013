// Stand-in of Android.Views.View and ViewGroup for the Android host stand-in: views keep their state
// (id, visibility, enabled, tag, focus, size), raise their events (click, long click, touch), and are
// laid out once when they join an activity's window (size of the display, then of the parent).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum LayerType { Hardware = 2 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public enum FocusSearchDirection { Left = 17, Right = 66 }

    public interface IViewParent { }

    public partial class View : Java.Lang.Object
    {
        readonly Context context;
        internal Activity activity;
        IOnClickListener clickListener;
        IOnFocusChangeListener focusListener;
        IOnKeyListener keyListener;
        IOnTouchListener touchListener;
        ViewTreeObserver treeObserver;
        float x, y;

        public View(Context context) { this.context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context => context ?? activity ?? Application.Context;
        public virtual int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual float Alpha { get; set; } = 1f;
        public virtual Drawable Background { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public virtual bool HasFocus { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public virtual int PaddingLeft { get; private set; }
        public virtual int PaddingRight { get; private set; }
        public bool IsAttachedToWindow { get; private set; }
        public Android.OS.IBinder WindowToken => IsAttachedToWindow ? activity?.Window.Token : null;
        public ViewTreeObserver ViewTreeObserver => treeObserver ??= new ViewTreeObserver(this);
        public Animations.Animation Animation { get; private set; }
        public LayerType LayerType { get; private set; }

        public virtual float GetX() => x;
        public virtual float GetY() => y;
        public void SetX(float value) => x = value;
        public void SetY(float value) => y = value;
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public void StartAnimation(Animations.Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;
        public virtual void ScrollBy(int x, int y) { ScrollX += x; ScrollY += y; }
        public int ScrollX { get; protected set; }
        public int ScrollY { get; protected set; }
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Context.Resources.GetDrawable(resid);
        /// <summary>
        /// The paint argument is ignored here; Android uses it for the layer's alpha, blending and
        /// colour filter.
        /// </summary>
        public virtual void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

        // Click: the event and SetOnClickListener share one listener, as in Xamarin.
        public event EventHandler Click
        {
            add { Events<ClickEvents>().Handlers += value; clickListener = Events<ClickEvents>(); }
            remove { Events<ClickEvents>().Handlers -= value; }
        }

        public virtual void SetOnClickListener(IOnClickListener l) => clickListener = l;

        /// <summary>Raises the click listener, as a tap does; false when there is none.</summary>
        public virtual bool PerformClick()
        {
            if (clickListener == null)
                return false;
            clickListener.OnClick(this);
            return true;
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>Raises the long-click handlers, as a long press does; false when there are none.</summary>
        public virtual bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            LongClick(this, new LongClickEventArgs());
            return true;
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange
        {
            add { Events<FocusEvents>().Handlers += value; focusListener = Events<FocusEvents>(); }
            remove { Events<FocusEvents>().Handlers -= value; }
        }

        public IOnFocusChangeListener OnFocusChangeListener { get => focusListener; set => focusListener = value; }

        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        /// <summary>Sends a touch to this view: its touch listener, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => (Enabled && touchListener != null && touchListener.OnTouch(this, e)) || OnTouchEvent(e);

        /// <summary>On the touch up, a view that can take focus in touch mode and hasn't got it takes it
        /// instead of clicking; otherwise the tap clicks.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up && Enabled)
            {
                if (FocusableInTouchMode && !HasFocus)
                {
                    TakeFocus();
                    return true;
                }
                return PerformClick();
            }
            return clickListener != null;
        }

        // The view that had the activity's focus loses it, then this one gains it; both raise their listener.
        void TakeFocus()
        {
            var previous = activity?.CurrentFocus;
            if (previous != null)
            {
                previous.HasFocus = false;
                previous.focusListener?.OnFocusChange(previous, false);
            }
            HasFocus = true;
            if (activity != null)
                activity.CurrentFocus = this;
            focusListener?.OnFocusChange(this, true);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void OnAttachedToWindow() { }

        public T FindViewById<T>(int id) where T : View
        {
            var view = FindViewTraversal(id);
            return view == null ? null : view as T ?? throw new InvalidCastException($"Unable to convert instance of type '{view.GetType().FullName}' to type '{typeof(T).FullName}'.");
        }

        public View FindViewById(int id) => FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        /// <summary>Joins the view tree to an activity's window and lays it out over the display.</summary>
        internal void Attach(Activity owner)
        {
            var frame = owner.Decor;
            if (frame.ChildCount == 1 && frame.GetChildAt(0) == this)
                return;
            frame.RemoveAllViews();
            (Parent as ViewGroup)?.RemoveView(this);
            frame.AddView(this);
            var metrics = Android.Content.Res.Resources.Instance.DisplayMetrics;
            frame.AttachTree(owner, metrics.WidthPixels, metrics.HeightPixels);
        }

        internal void AttachTree(Activity owner, int parentWidth, int parentHeight)
        {
            activity = owner;
            var lp = LayoutParameters;
            // A negative size (MatchParent or WrapContent) takes the parent's size here, so a
            // WrapContent view fills its parent; Android measures such a view by its content.
            Width = lp != null && lp.Width >= 0 ? lp.Width : parentWidth;
            Height = lp != null && lp.Height >= 0 ? lp.Height : parentHeight;
            foreach (var child in Children.ToList())
                child.AttachTree(owner, Math.Max(0, Width - PaddingLeft - PaddingRight), Height);
            bool wasAttached = IsAttachedToWindow;
            IsAttachedToWindow = true;
            if (!wasAttached)
                OnAttachedToWindow();
            // Layout always reports a box starting at the origin, not the view's place in its
            // parent as Android does.
            OnLayout(true, 0, 0, Width, Height);
            treeObserver?.ScheduleDraw();
        }

        internal void DetachTree()
        {
            foreach (var child in Children.ToList())
                child.DetachTree();
            if (!IsAttachedToWindow)
                return;
            IsAttachedToWindow = false;
            if (HasFocus && activity?.CurrentFocus == this)
                activity.CurrentFocus = null;
            HasFocus = false;
            OnDetachedFromWindow();
        }

        // The multicast listeners behind the Click and FocusChange events.
        readonly Dictionary<Type, object> events = new Dictionary<Type, object>();
        T Events<T>() where T : new() { if (!events.TryGetValue(typeof(T), out var e)) events[typeof(T)] = e = new T(); return (T)e; }

        sealed class ClickEvents : Java.Lang.Object, IOnClickListener
        {
            public EventHandler Handlers;
            public void OnClick(View v) => Handlers?.Invoke(v, EventArgs.Empty);
        }

        sealed class FocusEvents : Java.Lang.Object, IOnFocusChangeListener
        {
            public EventHandler<FocusChangeEventArgs> Handlers;
            public void OnFocusChange(View v, bool hasFocus) => Handlers?.Invoke(v, new FocusChangeEventArgs(hasFocus, v));
        }

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnFocusChangeListener { void OnFocusChange(View v, bool hasFocus); }
        public interface IOnKeyListener { bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

        public class LongClickEventArgs : EventArgs { }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus, View v) { HasFocus = hasFocus; V = v; }
            public bool HasFocus { get; }
            public View V { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        internal override IEnumerable<View> Children => children;

        /// <summary>
        /// A child added without parameters keeps null parameters here, where Android gives it the
        /// group's default ones.
        /// </summary>
        public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            // An index past the end appends here; Android throws IndexOutOfBoundsException for it.
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            OnChildAdded(child);
            if (IsAttachedToWindow)
                child.AttachTree(activity, Math.Max(0, Width - PaddingLeft - PaddingRight), Height);
        }

        internal virtual void OnChildAdded(View child) { }

        public virtual void RemoveView(View view)
        {
            if (!children.Remove(view))
                return;
            view.Parent = null;
            view.DetachTree();
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToList())
                RemoveView(child);
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
                return this;
            foreach (var child in children)
                if (child.FindViewTraversal(id) is View found)
                    return found;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
        }
    }

    /// <summary>Runs pre-draw listeners on the UI loop after the view is laid out (or when one is added to a laid-out view).</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly View view;
        readonly List<IOnPreDrawListener> preDraw = new List<IOnPreDrawListener>();
        bool scheduled;

        internal ViewTreeObserver(View view) { this.view = view; }

        public void AddOnPreDrawListener(IOnPreDrawListener listener) { preDraw.Add(listener); ScheduleDraw(); }
        public void RemoveOnPreDrawListener(IOnPreDrawListener listener) => preDraw.Remove(listener);

        internal void ScheduleDraw()
        {
            if (scheduled || !view.IsAttachedToWindow || preDraw.Count == 0)
                return;
            scheduled = true;
            Host.Post(() =>
            {
                scheduled = false;
                // Each run calls the listeners once and ignores what OnPreDraw returns; Android
                // calls them before every frame it draws and cancels that frame when one returns
                // false.
                if (view.IsAttachedToWindow)
                    foreach (var listener in preDraw.ToList())
                        listener.OnPreDraw();
            });
        }

        public interface IOnPreDrawListener { bool OnPreDraw(); }
    }

    /// <summary>Moves the view at once: there are no frames to animate over.</summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        public ViewPropertyAnimator X(float value) { view.SetX(value); return this; }
        public ViewPropertyAnimator Y(float value) { view.SetY(value); return this; }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public void Start() { }
    }
}
