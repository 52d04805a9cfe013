using System;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;

namespace garderen.Droid.Views
{
    /// <summary>
    ///     FAB (floating action button) that can be dragged around the screen.
    /// </summary>
    public class DraggableFloatingButton : FloatingActionButton, View.IOnTouchListener
    {
        #region Constant Fields

        /// <summary>
        /// Movement in pixels below which a release counts as a click instead of a drag.
        /// </summary>
        private const float CLICK_DRAG_TOLERANCE = 10;
        
        /// <summary>
        ///     Raw X Value
        /// </summary>
        private float downRawX;
        
        /// <summary>
        ///     Raw Y Value
        /// </summary>
        private float downRawY;
        
        /// <summary>
        ///     Delta X Value
        /// </summary>
        private float dX;
        
        /// <summary>
        ///     Deta Y Value
        /// </summary>
        private float dY;

        #endregion

        #region Constructors

        public DraggableFloatingButton(Context context)
            : base(context)
        {
            Init();
        }

        public DraggableFloatingButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }

        public DraggableFloatingButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Init();
        }
        
        #endregion

        #region Methods

        /// <summary>
        ///     Setup
        /// </summary>
        private void Init()
        {
            SetOnTouchListener(this);
        }

        #endregion

        #region View.IOnTouchListener Implementation

        /// <summary>
        ///     Handle's touch events for the button and allows it to be moved.
        /// </summary>
        /// <param name="v">View</param>
        /// <param name="e">Motion Event</param>
        public bool OnTouch(View v, MotionEvent e)
        {
            var action = e.Action;
            if (action.Equals(MotionEventActions.Down))
            {
                downRawX = e.RawX;
                downRawY = e.RawY;
                // The offset between the view origin and the finger keeps the grab point under the
                // finger while dragging.
                dX = v.GetX() - downRawX;
                dY = v.GetY() - downRawY;

                // The down event is consumed so Move and Up events reach this listener.
                return true;
            }
            else if (action.Equals(MotionEventActions.Move))
            {
                var viewWidth = v.Width;
                var viewHeight = v.Height;
                var viewParent = (View) v.Parent;
                var parentWidth = viewParent.Width;
                var parentHeight = viewParent.Height;

                var newX = e.RawX + dX;
                // The left and top limits are applied first and the right and bottom limits last,
                // so when the parent is smaller than the button it is pinned to the right or
                // bottom edge, which can be negative.
                newX = Math.Max(0, newX); // Don't allow the FAB past the left hand side of the parent
                newX = Math.Min(parentWidth - viewWidth, newX); // Don't allow the FAB past the right hand side of the parent

                var newY = e.RawY + dY;
                newY = Math.Max(0, newY); // Don't allow the FAB past the top of the parent
                newY = Math.Min(parentHeight - viewHeight, newY); // Don't allow the FAB past the bottom of the parent

                // A zero-duration animation moves the button at once to the new position.
                v.Animate().X(newX)
                    .Y(newY)
                    .SetDuration(0)
                    .Start();

                return true;
            }
            else if (action.Equals(MotionEventActions.Up))
            {
                var upRawX = e.RawX;
                var upRawY = e.RawY;

                var upDX = upRawX - downRawX;
                var upDY = upRawY - downRawY;

                // Both axes must stay within the tolerance for the gesture to count as a tap; for
                // example a move of 6 by 12 pixels is a drag.
                if (Math.Abs(upDX) < CLICK_DRAG_TOLERANCE && Math.Abs(upDY) < CLICK_DRAG_TOLERANCE)
                    return PerformClick();
                
                // A drag consumes the release so no click fires.
                return true;
            }

            // Other actions such as Cancel go to the button's own touch handling.
            return base.OnTouchEvent(e);
        }

        #endregion
    }
}
