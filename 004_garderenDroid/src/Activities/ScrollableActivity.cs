/*
 * Lets subclasses pan content nested in both a vertical and a horizontal scroll view by dragging
 * anywhere on the activity.
 */
using Android.Views;
using Android.Widget;
using garderen.Domain;

namespace garderen.Droid.Activities
{
    public class ScrollableActivity : BaseActivity
    {
        /// <summary>
        /// Last finger position; each move scrolls by the difference and then updates these to the
        /// current point.
        /// </summary>
        float mx;
        float my;
        float curX;
        float curY;
        protected ScrollView mVScroll;
        protected HorizontalScrollView mHScroll;

        public override bool OnTouchEvent(MotionEvent ev)
        {
            if (mVScroll != null && mHScroll != null)
            {
                switch (ev.Action)
                {
                    case MotionEventActions.Down:
                        mx = ev.GetX();
                        my = ev.GetY();
                        break;
                    case MotionEventActions.Move:
                        curX = ev.GetX();
                        curY = ev.GetY();
                        // Both views scroll by last minus current, so a drag from x 100 to x 80
                        // scrolls by 20 and the content follows the finger.
                        mVScroll.ScrollBy((int)(mx - curX), (int)(my - curY));
                        mHScroll.ScrollBy((int)(mx - curX), (int)(my - curY));
                        mx = curX;
                        my = curY;
                        break;
                    case MotionEventActions.Up:
                        curX = ev.GetX();
                        curY = ev.GetY();
                        mVScroll.ScrollBy((int)(mx - curX), (int)(my - curY));
                        mHScroll.ScrollBy((int)(mx - curX), (int)(my - curY));
                        break;
                }
            }

            // Every touch is consumed, including when either scroll view is unset and nothing
            // scrolls.
            return true;
        }
    }
}
