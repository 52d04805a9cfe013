using System;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Views;
using garderen.Droid.Helpers;
using garderen.Domain;
using garderen.Helpers;

namespace garderen.Droid.Views
{
    /// <summary>
    ///     Represents the full ecg view
    /// </summary>
    public class EcgView : EcgBaseView
    {
        /// <summary>
        ///     Gets or sets the drawing helper
        /// </summary>
        private readonly EcgDrawingHelper mDrawingHelper;

        /// <summary>
        ///     Gets or sets teh bitmap
        /// </summary>
        private Bitmap mBitmap;

        /// <summary>
        ///     Gets or sets the canvas
        /// </summary>
        private Canvas mCanvas;

        /// <summary>
        ///     Creates a new instance of the EcgView class.
        /// </summary>
        /// <param name="context">>Context</param>
        /// <param name="swipeLeftCallback">Swipe left callback</param>
        /// <param name="swipeRightCallback">Swipe right callback</param>
        public EcgView(Context context, Action swipeLeftCallback = null, Action swipeRightCallback = null)
            : base(context, swipeLeftCallback, swipeRightCallback)
        {
            this.mDrawingHelper = new EcgDrawingHelper();
        }

        public int Init(EcgData ecgData, EcgSettings settings, int page, int viewWidth)
        {
            Logger.Info("Enter");

            // wait until ready
            while (!mIsReady && IsAttachedToWindow)
            {
                Logger.Debug("View isn't ready, sleep 1 ms");
                Thread.Sleep(1);
            }

            mDrawingHelper.EcgMetaData = ecgData;
            mDrawingHelper.EcgSettings = settings;
            var pageCount = mDrawingHelper.Init(viewWidth, page);
            mCalculatedHeight = mDrawingHelper.ViewHeight;
            // The bitmap is sized for the maximum height of all leads, while mCalculatedHeight
            // limits how far scrolling goes.
            InitBitmap(ecgData.NumberOfSignals);
            return pageCount;
        }

        /// <summary>
        ///     Initializes the bitmap.
        /// </summary>
        private void InitBitmap(int numberOfLeads)
        {
            Logger.Info("Enter");
            try
            {
                // create a bitmap for the whole ecg using view height
                var maxHeight = GetMaxViewHeight(numberOfLeads);
                // The bitmap is created once and then only cleared; its width comes from the first
                // call.
                if (mBitmap == null)
                {
                    // first time
                    mBitmap = Bitmap.CreateBitmap(Width, maxHeight, Bitmap.Config.Rgb565);
                    mCanvas = new Canvas(mBitmap);
                }

                mCanvas.DrawColor(Color.White);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        ///     Draws the ECG onto the bitmap
        /// </summary>
        /// <param name="page">Page to draw, pages start at 1</param>
        public void Draw(int page)
        {
            Logger.Info("Enter");

            mDrawingHelper.CalculatePoints(page);
            // The bitmap is cleared before each page is drawn so the previous page does not show
            // through.
            mCanvas.DrawColor(Color.White);
            mDrawingHelper.Draw(mCanvas);
            DoDraw();
        }

        /// <summary>
        ///     Draws the canvas.
        /// </summary>
        private void DoDraw()
        {
            Canvas canvas = null;
            try
            {
                UpdateRects();
                // LockCanvas returns null while the surface is not available; the resulting error
                // is only logged.
                canvas = LockCanvas();
                canvas.DrawBitmap(mBitmap, mSrcRect, mDstRect, null);
            }
            catch (Exception e)
            {
                Logger.Warn(e);
            }
            finally
            {
                // The canvas is posted only if it was locked, as unlocking without a lock throws.
                if (canvas != null)
                    UnlockCanvasAndPost(canvas);
            }
        }

        protected override void AfterScrollChanged()
        {
            DoDraw();
        }

        /// <summary>
        ///     Disposes any bitmaps in use
        /// </summary>
        protected override void DisposeBitmap()
        {
            Logger.Info("Enter");

            if (this.mCanvas != null && this.mBitmap != null)
            {
                // The canvas is detached from the bitmap before recycling so it does not keep the
                // recycled bitmap.
                mCanvas.SetBitmap(null);
                mBitmap.Recycle();
                mBitmap.Dispose();
                mBitmap = null;
            }

            Logger.Debug("Forcing GC after disposing bitmaps");
            // A Java GC is requested so the freed bitmap memory is reclaimed promptly.
            Java.Lang.Runtime.GetRuntime().Gc();
        }
    }
}
