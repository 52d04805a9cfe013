/*
 * Horizontal scroll view that never consumes touch events itself. Because OnTouchEvent always
 * returns false and skips the base handling, dragging does not scroll it. The three constructors
 * only forward their arguments to the base view.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace garderen.Droid.Views
{
    public class HScroll : HorizontalScrollView
    {
        public HScroll(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public HScroll(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HScroll(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            // Returning false hands the touch back to the parent view.
            return false;
        }
    }
}
