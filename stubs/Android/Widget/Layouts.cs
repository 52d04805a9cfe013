// Stand-in of the Android.Widget layouts, image views and progress bars for the Android host
// stand-in: layouts hold their children (a RelativeLayout's parameters keep their rules and
// margins), image views keep what they show, progress bars keep max and progress.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public enum LayoutRules { CenterVertical = 15 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            readonly HashSet<LayoutRules> rules = new HashSet<LayoutRules>();
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Rules are only stored here and layout ignores them, where Android's RelativeLayout
            /// places the child by them.
            /// </summary>
            public void AddRule(LayoutRules verb) => rules.Add(verb);
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// Takes any number of children here; Android's ScrollView throws IllegalStateException on a
    /// second child.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>What the view shows: a blank drawable for a resource, a BitmapDrawable for a bitmap.</summary>
        public Drawable Drawable { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            // An unknown id shows nothing (a phone logs "Unable to find resource").
            Drawable = Android.Content.Res.ResourceTable.Name("drawable", resId) != null ? Context.Resources.GetDrawable(resId) : null;
        }

        public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Context.Resources, bm);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class ProgressBar : View
    {
        int max = 100, progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Color.Transparent);
        public virtual int Max { get => max; set { max = Math.Max(0, value); progress = Math.Min(progress, max); } }
        /// <summary>Kept within 0..Max, as on a phone.</summary>
        public virtual int Progress { get => progress; set => progress = Math.Max(0, Math.Min(max, value)); }
    }
}
