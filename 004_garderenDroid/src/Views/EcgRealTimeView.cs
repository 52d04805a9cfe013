using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using System.Collections.Concurrent;
using System.Linq;
using garderen.Droid.Helpers;
using garderen.Droid.Interfaces;
using garderen.Droid.Utility;
using garderen.Domain;
using garderen.Helpers;
using Object = Java.Lang.Object;

namespace garderen.Droid.Views
{
    /// <summary>
    ///     Represents a real time Ecg View
    /// </summary>
    public class EcgRealTimeView : EcgBaseView
    {
        /// <summary>
        ///     Data parser
        /// </summary>
        private readonly IEcgRealTimeData mDataParser;

        /// <summary>
        ///     Collections of temp incoming bytes from USB
        /// </summary>
        private readonly List<byte[]> mTempBytes = new List<byte[]>();

        /// <summary>
        ///     Drawing helper
        /// </summary>
        private readonly EcgRealTimeDrawingHelper mDrawingHelper;

        /// <summary>
        ///     Represents if the view is dirty
        /// </summary>
        private volatile bool mDirty;

        /// <summary>
        ///     Gets or sets the grid bitmap
        /// </summary>
        private Bitmap mGridBitmap;

        /// <summary>
        ///     Gets or sets the waves bitmap
        /// </summary>
        private Bitmap mWavesBitmap;

        /// <summary>
        ///     Gets or sets the grids canvas
        /// </summary>
        private Canvas mGridCanvas;

        /// <summary>
        ///     Gets or sets the waves canvas
        /// </summary>
        private Canvas mWavesCanvas;

        /// <summary>
        ///     Leads
        /// </summary>
        private List<double>[] mLeads;

        /// <summary>
        ///     Creates a new instance of the EcgRealTimeView class.
        /// </summary>
        /// <param name="context">>Context</param>
        /// <param name="dataParser">Data parser</param>
        public EcgRealTimeView(Context context, IEcgRealTimeData dataParser)
            : base(context)
        {
            this.mDataParser = dataParser;
            this.mDrawingHelper = new EcgRealTimeDrawingHelper(dataParser);
        }

        public void Init()
        {
            Logger.Info("Enter - View is ready: {0}", mIsReady);

            // wait till ready
            while (!mIsReady)
            {
                Logger.Debug("View isn't ready, sleep 1 ms");
                Thread.Sleep(1);
            }

            mDrawingHelper.InitAll(Width);
            mCalculatedHeight = mDrawingHelper.ViewHeight;
        }

        /// <summary>
        ///     Parses incoming ecg data
        /// </summary>
        public Task ParseDataAsync()
        {
            return Task.Run(() =>
                {
                    Logger.Info("Enter");

                    // The lead buffers are created once from the parser's lead count and reused
                    // across runs.
                    if (mLeads == null)
                    {
                        mLeads = new List<double>[mDataParser.GetNumberOfLeads()];
                        for (var i = 0; i < mLeads.Length; i++)
                        {
                            mLeads[i] = new List<double>();
                        }
                    }

                    var leadsIndex = 0;
                    var index = 0;

                    // loop until we are completely done
                    while (!EcgRealTimeHelper.Instance.CancellationTokenSource.IsCancellationRequested)
                    {
                        // While paused, incoming bytes stay in the shared queue and are parsed
                        // after resuming.
                        if (EcgRealTimeHelper.Instance.PauseDraw)
                        {
                            // paused, just sleep
                            Thread.Sleep(5);
                        }
                        else
                        {
                            try
                            {
                                // Populate temp
                                var count = EcgRealTimeHelper.Instance.RawDataBytes.Size();
                                if (count > 0)
                                {
                                    for (var i = 0; i < count; i++)
                                    {
                                        mTempBytes.Add(
                                            (byte[]) EcgRealTimeHelper.Instance.RawDataBytes.Poll());
                                    }
                                }

                                // Parse pool of data
                                if (mTempBytes.Count > 0)
                                {
                                    // The parser may replace the lead array, so it is passed by
                                    // ref.
                                    mDataParser.ParseData(mTempBytes, ref mLeads);
                                    
                                    // Lead 1 is copied into the shared fixed-length buffer at
                                    // LeadsIndex; once it is full, LeadsIndex stays at its length
                                    // and further samples are dropped.
                                    lock (EcgRealTimeHelper.Instance.LeadLockObject)
                                    {
                                        for (index = 0; index < mLeads[1].Count; index++)
                                        {
                                            leadsIndex = EcgRealTimeHelper.Instance.LeadsIndex;
                                            if (leadsIndex < EcgRealTimeHelper.Instance.Leads.Length)
                                            {
                                                EcgRealTimeHelper.Instance.Leads[leadsIndex] =
                                                    mLeads[1][index];
                                                EcgRealTimeHelper.Instance.LeadsIndex++;
                                            }
                                            else
                                            {
                                                EcgRealTimeHelper.Instance.LeadsIndex =
                                                    EcgRealTimeHelper.Instance.Leads.Length;
                                                break;
                                            }
                                        }
                                    }

                                    // Filter
                                    mDrawingHelper.FilterWaves(mLeads);

                                    // Calculate
                                    lock (mDrawingHelper.mPoints.SyncRoot)
                                    {
                                        mDrawingHelper.CalculateAndAddPoints(mLeads);
                                    }

                                    // Set only after the points are added, so the draw loop never
                                    // redraws before new data is in.
                                    mDirty = true;

                                    // cleanup
                                    mLeads.ClearAll();
                                    mTempBytes.Clear();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "ParsingError");

                                // The bytes that failed are dropped, so the next batch is parsed
                                // without them.
                                mTempBytes.Clear();
                            }
                        }
                    }

                    // cleanup
                    mLeads.ClearAll();
                    Logger.Info("Operation completed/cancelled");
                }
            );
        }

        /// <summary>
        ///     Draws the points on the canvas
        /// </summary>
        public Task DrawAsync()
        {
            return Task.Run(() =>
                {
                    Logger.Info("Enter");
                    Canvas canvas = null;

                    // init bitmaps
                    InitBitmaps();

                    // loop until we are completely done
                    while (!EcgRealTimeHelper.Instance.CancellationTokenSource.IsCancellationRequested)
                    {
                        // pause the draw
                        if (EcgRealTimeHelper.Instance.PauseDraw)
                        {
                            Thread.Sleep(5);
                            // While paused, pending redraws are dropped so the view keeps the last
                            // frame.
                            mDirty = false;
                            continue;
                        }

                        // or view is not dirty
                        if (!mDirty)
                        {
                            // view isn't dirty, sleep 1 ms
                            Thread.Sleep(1);
                            continue;
                        }

                        // Draw & push to view
                        try
                        {
                            lock (mDrawingHelper.mPoints.SyncRoot)
                            {
                                // The waves are drawn over the grid bitmap under the same lock the
                                // parser uses when adding points.
                                mDrawingHelper.DrawPoints(mWavesCanvas, mGridBitmap);
                            }

                            UpdateRects();
                            canvas = LockCanvas();
                            canvas.DrawBitmap(mWavesBitmap, mSrcRect, mDstRect, null);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e, "DrawError");
                        }
                        finally
                        {
                            if (canvas != null)
                            {
                                UnlockCanvasAndPost(canvas);
                                // A posted canvas is not unlocked again if the next frame fails.
                                canvas = null;
                                
                                // yield a bit
                                Thread.Sleep(1);
                                mDirty = false;
                            }
                        }
                    }

                    Logger.Info("Operation completed/cancelled");
                }
            );
        }

        /// <summary>
        ///     Resets the settings and bitmaps
        /// </summary>
        public void Reset(EcgSettings settings)
        {
            Logger.Info("Enter");
            mDrawingHelper.EcgSettings = settings;
            // Init waits for layout and recalculates the height before the bitmaps are redrawn and
            // the scroll position is clamped.
            Init();
            InitBitmaps();

            // The new height may be shorter, so the scroll position is clamped again.
            AdjustY();
        }

        /// <summary>
        ///     Initializes the bitmap.
        /// </summary>
        private void InitBitmaps()
        {
            Logger.Info("Enter");
            try
            {
                // create a bitmap for the whole ecg using view height
                var maxHeight = GetMaxViewHeight(mDataParser.GetNumberOfLeads());
                if (mGridBitmap == null)
                {
                    // first time
                    mGridBitmap = Bitmap.CreateBitmap(Width, maxHeight, Bitmap.Config.Rgb565);
                    mGridCanvas = new Canvas(mGridBitmap);
                }

                if (mWavesBitmap == null)
                {
                    // first time
                    mWavesBitmap = Bitmap.CreateBitmap(Width, maxHeight, Bitmap.Config.Rgb565);
                    mWavesCanvas = new Canvas(mWavesBitmap);
                }

                mGridCanvas.DrawColor(Color.White);
                mWavesCanvas.DrawColor(Color.White);
                // Both bitmaps start with the grid so the first frame shows it before any waves
                // arrive.
                mDrawingHelper.DrawGrid(mGridCanvas, 0, 0);
                mDrawingHelper.DrawGrid(mWavesCanvas, 0, 0);
            }
            catch (Java.Lang.OutOfMemoryError e)
            {
                Logger.Error(e);

                // cleanup bitmaps
                DisposeBitmap();
                
                // recreate
                InitBitmaps();
            }
        }

        /// <summary>
        ///     Disposes any bitmaps in use
        /// </summary>
        protected override void DisposeBitmap()
        {
            try
            {
                if (this.mGridCanvas != null && this.mGridBitmap != null)
                {
                    mGridCanvas.SetBitmap(null);
                    mGridBitmap.Recycle();
                    mGridBitmap.Dispose();
                    mGridBitmap = null;
                }

                if (this.mWavesCanvas != null && this.mWavesBitmap != null)
                {
                    mWavesCanvas.SetBitmap(null);
                    mWavesBitmap.Recycle();
                    mWavesBitmap.Dispose();
                    mWavesBitmap = null;
                }

                Logger.Debug("Forcing GC after disposing bitmaps");
                Java.Lang.Runtime.GetRuntime().Gc();
            }
            catch (Exception e)
            {
                // don't care if we don't properly dispose here
                Logger.Warn(e, "NON FATAL error during dispose bitmaps");
            }
        }

        /// <summary>
        /// The draw loop already reads mY on every frame, so no redraw is needed here.
        /// </summary>
        protected override void AfterScrollChanged()
        {
            // Don't do anything since the draw task will follow the same protocol, there is no use in redrawing.
            // Simply changing the mY and redrawing whatever exist is sufficient.
        }
    }
}
