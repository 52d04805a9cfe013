using System;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Views;
using garderen.Helpers;

namespace garderen.Droid.Views
{
    /// <summary>
    ///     Represents a base class to draw Ecgs.
    /// </summary>
    public abstract class EcgBaseView : TextureView, GestureDetector.IOnGestureListener
    {
        /// <summary>
        ///     Gets or sets the speed threshold of the swipe action.
        /// </summary>
        private readonly int mSwipeVelocityThreshold = 100;

        /// <summary>
        ///     Gets or sets the swipe threshold
        /// </summary>
        private int mSwipeThreshold;

        /// <summary>
        ///     Gets or sets the source rectangle
        /// </summary>
        protected Rect mSrcRect;

        /// <summary>
        ///     Gets or sets the destination rectangle
        /// </summary>
        protected Rect mDstRect;

        /// <summary>
        ///     Gets or sets the current scroll position
        /// </summary>
        protected volatile int mY;

        /// <summary>
        ///     Represents the calculated height
        /// </summary>
        protected int mCalculatedHeight;

        /// <summary>
        ///     Represents if the ECG is ready
        /// </summary>
        protected bool mIsReady;

        /// <summary>
        ///     Gets or sets the scale factor
        /// </summary>
        protected float mScaleFactor = 1f;

        /// <summary>
        ///     Gets or sets the gesture detector
        /// </summary>
        private readonly GestureDetectorCompat mGestureDetector;

        /// <summary>
        ///     The swipe left callback
        /// </summary>
        private readonly Action mSwipeLeftCallback;

        /// <summary>
        ///     The swipe right callback
        /// </summary>
        private readonly Action mSwipeRightCallback;

        protected abstract void AfterScrollChanged();

        protected abstract void DisposeBitmap();

        /// <summary>
        ///     Creates a new instance of the EcgBaseView class.
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="swipeLeftCallback">Swipe left callback</param>
        /// <param name="swipeRightCallback">Swipe right callback</param>
        protected EcgBaseView(Context context, Action swipeLeftCallback = null, Action swipeRightCallback = null)
            : base(context)
        {
            // Hardware layer rendering for the texture view.
            SetLayerType(LayerType.Hardware, null);
            SetWillNotDraw(false);
            mGestureDetector = new GestureDetectorCompat(context, this);
            mSwipeLeftCallback = swipeLeftCallback;
            mSwipeRightCallback = swipeRightCallback;
        }

        /// <summary>
        ///     Sets up the view when it's ready
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // Init on the subclasses spins until this flag is set by the first layout.
            mIsReady = true;
            Logger.Debug("View is ready!");
            // A horizontal swipe must travel more than a quarter of the width; this is set only
            // after layout, so before that it is zero.
            mSwipeThreshold = Width / 4;
        }

        /// <summary>
        ///     Called when the view is destroyed
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            mIsReady = false;
            // Bitmaps are freed on detach; the view must be initialised again before drawing after
            // it is reattached.
            DisposeBitmap();
        }

        /// <summary>
        ///     Initializes rectangles
        /// </summary>
        protected void UpdateRects()
        {
            // src
            if (mSrcRect == null)
            {
                // first time call
                mSrcRect = new Rect(0, mY, Width, mY + Height);
            }
            else
            {
                // After the first call only the vertical window moves with the scroll; the width
                // is kept from the first layout.
                mSrcRect.Top = mY;
                mSrcRect.Bottom = mY + Height;
            }

            // dst
            if (mDstRect == null)
            {
                // first time call
                mDstRect = new Rect(0, 0, Width, Height);
            }
            else
            {
                // Only the bottom is updated, so a width change after the first call is not
                // reflected.
                mDstRect.Bottom = Height;
            }
        }

        /// <summary>
        ///     Gets the max height.
        ///     Mainly used for bitmap initializing.
        /// </summary>
        /// <param name="numberOfLeads">Number of leads</param>
        protected int GetMaxViewHeight(int numberOfLeads)
        {
            // Fixed 30 pixels per mm and 20 mm per big box, so each lead pair unit is 600 px; for
            // example 12 leads gives 2 * 12 * 600 = 14400 px of bitmap height.
            var pixelPerMmInternal = Convert.ToSingle(30);
            var bigBoxHeightPx = Convert.ToSingle(20 * pixelPerMmInternal);
            var viewHeight = 2 * numberOfLeads;
            var maxViewHeight = (int) (viewHeight * bigBoxHeightPx);
            Logger.Debug("Max bitmap height: {0}", maxViewHeight);
            return maxViewHeight;
        }

        /// <summary>
        ///     Adjust Y Value when drag gesture happened
        /// </summary>
        protected void AdjustY()
        {
            // When the content is shorter than the view, scrolling is pinned to the top.
            if (mY < 0 || mCalculatedHeight < Height)
            {
                // can't scroll up when the 1/2 number of leads fits into the screen
                mY = 0;
            }
            else if (mY > mCalculatedHeight - Height)
            {
                // can't scroll down
                mY = mCalculatedHeight - Height;
            }
        }

        /// <summary>
        /// Occurs when touch screen is pressed
        /// </summary>
        /// <param name="e">Motion event args</param>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (mGestureDetector.OnTouchEvent(e))
            {
                return true;
            }

            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Occurs when the user scrolls
        /// </summary>
        /// <param name="e1">Motion event</param>
        /// <param name="e2">Motion event</param>
        /// <param name="distanceX">Movement distant across X axis</param>
        /// <param name="distanceY">Movement distant across Y axis</param>
        /// <returns>bool</returns>
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // distanceY is positive when the finger moves up, which scrolls the trace down.
            mY += (int) distanceY;

            // check/correct bounds
            AdjustY();
            AfterScrollChanged();
            return true;
        }

        public bool OnDown(MotionEvent e)
        {
            // Returning true on down is required for the detector to report later scroll and fling
            // events.
            return true;
        }

        /// <summary>
        /// When user flings
        /// </summary>
        /// <param name="e1">Motion event</param>
        /// <param name="e2">Motion event</param>
        /// <param name="velocityX">Velocity across X axis</param>
        /// <param name="velocityY">Velocity across  Y axis</param>
        /// <returns>A bool</returns>
        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            var yDif = e2.RawY - e1.RawY;
            var xDif = e2.RawX - e1.RawX;

            // A swipe must be mostly horizontal, longer than the threshold and faster than 100
            // pixels per second.
            if (Math.Abs(xDif) > Math.Abs(yDif) && Math.Abs(xDif) > mSwipeThreshold &&
                Math.Abs(velocityX) > mSwipeVelocityThreshold)
            {
                if (xDif > 0)
                {
                    Logger.Debug("Swip Right!");
                    mSwipeRightCallback?.Invoke();
                }
                else
                {
                    Logger.Debug("Swip Left!");
                    mSwipeLeftCallback?.Invoke();
                }

                return true;
            }

            // Flings are always reported as handled, including those that did not count as a
            // swipe.
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
