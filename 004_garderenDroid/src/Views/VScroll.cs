/*
 * A ScrollView that declines touch events in its own OnTouchEvent.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace garderen.Droid.Views
{
    public class VScroll : ScrollView
    {
        public VScroll(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public VScroll(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public VScroll(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            // Returning false without calling base skips ScrollView's own touch handling, so drags
            // on this view are not turned into scrolling here.
            return false;
        }
    }
}
