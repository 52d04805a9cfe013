using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using garderen.Domain;
using garderen.Droid.Interfaces;
using garderen.Helpers;

namespace garderen.Droid.Helpers
{
    public struct PointStruct
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>
    /// Turns per-lead sample lists into screen points on a ring buffer one view-width long, and
    /// draws them over a grid bitmap in sweeps.
    /// </summary>
    public class EcgRealTimeDrawingHelper
    {
        #region Private fields

        private readonly Paint gridPaint = new Paint { Color = Color.LightSalmon };
        private readonly Paint mWavesPaint = new Paint
        {
            Color = Color.Black,
            StrokeWidth = 2f,
            TextAlign = Paint.Align.Left,
            AntiAlias = true,
            Dither = true,
            StrokeJoin = Paint.Join.Round,
            StrokeCap = Paint.Cap.Round
        };
        private readonly Paint mTextPaint = new Paint { Color = Color.Black, StrokeWidth = 1f, TextAlign = Paint.Align.Left, AntiAlias = true };
        private readonly Paint mLeadsNameRectPaint = new Paint { Color = Color.White };

        #endregion

        #region Public fields

        public PointStruct[][] mPoints;

        #endregion

        #region Private fields

        private PointStruct?[] mPrevPoints;
        private int[] mLastIndexes;
        private int[] mLastDrawPointIndexes;

        private int mPointsPrefixedLength;
        private BiquadHelper[] mBiquadHelpers;

        private double mPixelPerSec;
        private float pixelPerMilliVolt;
        private float mBoxSizePx;

        private readonly IEcgRealTimeData mDataParser;
        #endregion

        #region Properties

        public EcgSettings EcgSettings { get; set; }

        public int ViewWidth { get; set; }
        public int ViewHeight { get; set; }

        #endregion

        public EcgRealTimeDrawingHelper(IEcgRealTimeData dataParser)
        {
            mDataParser = dataParser;
            EcgSettings = Constants.DefaultEcgSettings;

            mWavesPaint.SetStyle(Paint.Style.Stroke);
            mWavesPaint.SetPathEffect(new CornerPathEffect(10));

            mLeadsNameRectPaint.SetStyle(Paint.Style.Fill);
        }

        /// <summary>
        /// InitFactors must run before InitVariables, because the buffer length computed there
        /// sizes every lead's point array.
        /// </summary>
        public void InitAll(int viewWidth)
        {
            Logger.Info("Enter - View width: {0}", viewWidth);
            Logger.Debug("Settings: {0}", EcgSettings);

            InitFactors(viewWidth);
            InitVariables();
        }

        public void InitFactors(int viewWidth)
        {
            Logger.Info("Enter");

            /* 10 pixel -> 1 mm (big) */
            mBoxSizePx = Convert.ToSingle(10 * EcgSettings.Zoom);

            // Example: Zoom 1 gives 10 px boxes; with 10 mm/mV that is 100 px per millivolt, and
            // at 25 mm/s 250 px per second.
            pixelPerMilliVolt = Convert.ToSingle(EcgSettings.MmPerMVolt * mBoxSizePx);

            mPixelPerSec = EcgSettings.MmSec * mBoxSizePx;

            /* each line between center and screen height chart for record x */
            var milliVoltRows = 2 * mDataParser.GetNumberOfLeads() + 0.5;

            // Two millivolt rows per lead plus half a row of margin; with 3 leads and 100 px/mV
            // the height is 650 px.
            ViewHeight = Convert.ToInt32(pixelPerMilliVolt * milliVoltRows);
            Logger.Debug("View Height: {0}", ViewHeight);

            ViewWidth = viewWidth;
            var seconds = Math.Round(ViewWidth / mPixelPerSec, 2);

            // Buffer length is the samples that fit across the width: 1000 px at 250 px/s is 4 s,
            // times 500 samples/s gives 2000 points.
            mPointsPrefixedLength = (int)(seconds * mDataParser.GetSamplesPerSecond());
        }

        private void InitVariables()
        {
            Logger.Info("Enter - Points prefixed length: {0}", mPointsPrefixedLength);

            if (mPoints != null)
            {
                // Re-initialising while a previous buffer exists is done under its SyncRoot so
                // other code locking the same array does not see it half replaced.
                lock (mPoints.SyncRoot)
                {
                    InitVariablesEx();
                }
            }
            else
            {
                InitVariablesEx();
            }

            mTextPaint.TextSize = Convert.ToSingle(18 * EcgSettings.Zoom);
        }

        /// <summary>
        /// Every slot starts as (-1, -1), the marker DrawPoints treats as "nothing to draw yet"; a
        /// new filter per lead resets its state.
        /// </summary>
        private void InitVariablesEx()
        {
            int numberOfLeads = mDataParser.GetNumberOfLeads();
            Logger.Debug("Number of leads: {0}", numberOfLeads);

            /* mpoints: array, for each lead, of array of points (PointStruct) as large as the points that fit the view width. Each point is filled with -1 */
            mPoints = new PointStruct[numberOfLeads][];
            mLastIndexes = new int[numberOfLeads];
            mLastDrawPointIndexes = new int[numberOfLeads];
            mPrevPoints = new PointStruct?[numberOfLeads];

            /* Initialize the array of BiquadHelpers. */
            mBiquadHelpers = new BiquadHelper[numberOfLeads];

            /* Initialize the mPoints array. */
            for (int index = 0; index < numberOfLeads; index++)
            {
                mPoints[index] = new PointStruct[mPointsPrefixedLength];

                mBiquadHelpers[index] = new BiquadHelper();
                mBiquadHelpers[index].SetFilterType(BiquadHelper.FILTER_LOWPASS);
                mBiquadHelpers[index].SetSampleRate(mDataParser.GetSamplesPerSecond());
                mBiquadHelpers[index].SetF0(EcgSettings.Filter);

                for (int j = 0; j < mPoints[index].Length; j++)
                {
                    mPoints[index][j] = new PointStruct { X = -1, Y = -1 };
                }
            }
        }

        public void DrawGrid(Canvas canvas, float startX = 0, float endX = 0)
        {
            var stopwatch = Stopwatch.StartNew();

            // An endX of zero means "up to the full view width", so drawing a strip that ends at x
            // = 0 is not possible.
            if (endX == 0)
            {
                endX = ViewWidth;
            }

            /* fill */
            canvas.DrawRect(startX, 0, endX, ViewHeight, new Paint { Color = Color.White });

            /* vertical */
            var index = 0;
            for (float iterator = startX; iterator < endX; iterator += mBoxSizePx, index++)
            {
                // Every fifth line is thicker, marking the large 5-box squares.
                if (index % 5 == 0)
                {
                    gridPaint.StrokeWidth = 2;
                }
                else
                {
                    gridPaint.StrokeWidth = 1;
                }

                canvas.DrawLine(iterator, 0, iterator, ViewHeight, gridPaint);
            }

            /* horizontal */
            index = 0;
            for (float iterator = 0; iterator < ViewHeight; iterator += mBoxSizePx, index++)
            {
                if (index % 5 == 0)
                {
                    gridPaint.StrokeWidth = 2;
                }
                else
                {
                    gridPaint.StrokeWidth = 1;
                }

                // Horizontal lines are counted from the bottom so the thick lines line up with
                // lead baselines, which are also measured from the bottom.
                canvas.DrawLine(startX, ViewHeight - iterator, endX, ViewHeight - iterator, gridPaint);
            }
        }

        /// <summary>
        /// Appends each lead's new samples after the last written slot, wrapping to slot 0 when the
        /// buffer is full.
        /// </summary>
        public void CalculateAndAddPoints(List<double>[] waves)
        {
            /* calculate how many seconds there are in a ViewWidth */
            var secondsPerPage = (ViewWidth / mBoxSizePx) / EcgSettings.MmSec;

            // For each lead...
            for (int lead = 0; lead < waves.Length; lead++)
            {
                /* 2n+1, where n is the number of leads drawn below this one,
                 * so that each lead is placed two millivolt steps above the next one */
                var adjust = (waves.Length - lead - 1) * 2 + 1;

                var x = 0f;
                var y = 0f;
                var seconds = 0f;
                var waveValue = 0f;

                // lastIndex keeps the write position at the start of this batch, so x grows with
                // wavesIndex; after a wrap it is set back by wavesIndex and x restarts from the left
                // edge.
                var lastIndex = mLastIndexes[lead];

                // For each point in wave...
                for (int wavesIndex = 0; wavesIndex < waves[lead].Count; wavesIndex++)
                {
                    waveValue = (float)waves[lead][wavesIndex];

                    /* calculate y;
                     * the adjust value moves the lead to its own row of the chart */
                    y = (waveValue + adjust) * pixelPerMilliVolt;

                    // Adjusts point in order to reverse its positions (calculates from bottom to top)
                    // upside down is done because is the only way to create a chart from bottom to top.
                    y = ViewHeight - y;

                    /* if there is no more space to fill points */
                    if (mLastIndexes[lead] >= mPoints[lead].Length)
                    {
                        // we go back to the first slot in mPoints[i]
                        mLastIndexes[lead] = 0;

                        // wavesIndex keeps counting, so lastIndex makes up for it and x follows the
                        // slot.
                        lastIndex = -wavesIndex;
                    }

                    /* time in seconds */
                    seconds = ((float)wavesIndex + lastIndex) / mDataParser.GetSamplesPerSecond();

                    /* normalize the time on the page length, then times the width of the chart to calculate x */
                    x = (float)(seconds / secondsPerPage) * ViewWidth;

                    /* store the real x and y values */
                    mPoints[lead][mLastIndexes[lead]] = new PointStruct { X = x + 0, Y = y };
                    // Example: slot 1000 at 500 samples/s is 2 s; with a 4 s page and 1000 px
                    // width, x = 500.
                    mLastIndexes[lead]++;
                }
            }
        }

        /// <summary>
        /// Filters each lead's samples in place before they become points; waves must have no more
        /// entries than there are leads.
        /// </summary>
        public void FilterWaves(List<double>[] waves)
        {
            if (EcgSettings.FilterEnable)
            {
                for (int i = 0; i < waves.Length; i++)
                {
                    mBiquadHelpers[i].ProcessEx(waves[i]);
                }
            }
        }

        /// <summary>
        /// Restores the grid under the newly written strip, labels each lead, then draws every
        /// fifth stored point and clears it to -1 after drawing.
        /// </summary>
        public void DrawPoints(Canvas canvas, Bitmap gridBitmap)
        {
            int x1 = 0, x2 = 0;

            // For each lead...
            for (int lead = 0; lead < mPoints.Length; lead++)
            {
                var leadPoints = mPoints[lead];

                var index = mLastDrawPointIndexes[lead];

                if (lead == 0)
                {
                    // With no empty slot after the draw index, the last slot is the last written.
                    var prevX = leadPoints[leadPoints.Length - 1].X;
                    // Finds the last written x before the first empty slot; the strip copied from
                    // the grid reaches 25 px past it to erase the old trace ahead of the sweep.
                    for (int j = (index > 0) ? index : 1; j < leadPoints.Length; ++j)
                    {
                        if (leadPoints[j].X == -1)
                        {
                            prevX = leadPoints[j - 1].X;
                            break;
                        }
                    }

                    x1 = (int)Math.Round((double)((index > 0 ? leadPoints[index].X : 0) + 0));
                    x2 = (int)Math.Round((double)((prevX) + 0 + 25));

                    var srcRect = new Rect(x1, 0, x2, gridBitmap.Height);

                    // Only lead 0 sets the strip because all leads share the same x positions.
                    canvas.DrawBitmap(gridBitmap, srcRect, srcRect, null);
                }

                /* write the lead name */
                var adjust = ((mPoints.Length - lead - 1) * 2 + 1);
                var height = ViewHeight - (adjust * pixelPerMilliVolt);

                canvas.DrawRoundRect(5, height - mTextPaint.TextSize, 5 + mTextPaint.MeasureText(Constants.LEAD_NAMES[lead]), height + 10, 5F, 5F, mLeadsNameRectPaint);
                canvas.DrawText(Constants.LEAD_NAMES[lead], 5, height, mTextPaint);

                /* costrusco la curva, per singole linee e la rendo fluida
                 * per ripulire il punto myPoints[lead][i] considero solamente il valore x, y avra sempre valore -1 quando sotto
                 * si sostituira il valore x, y con valore valido ricevuto da seriale
                 * da dove ricominciare a disegnare */

                /* for each point... */
                for (int i = index; i < leadPoints.Length; i += 5)
                {
                    var newPoint = leadPoints[i];

                    // A slot counts as filled if either coordinate is not -1.
                    if (newPoint.X != -1 || newPoint.Y != -1)
                    {
                        /* se non è il primo punto, traccio la linea
                         * e come terzo parametro uso il posto di myPoints[lead][i] in quanto
                         * qui ho la x vera [non uso myPoints[lead][i+1]] */
                        if (i > 0 && mPrevPoints[lead] != null)
                        {
                            // The previous point is kept across calls, so each sweep joins to
                            // where the last one ended.
                            canvas.DrawLine(mPrevPoints[lead].Value.X + 0,
                                mPrevPoints[lead].Value.Y,
                                newPoint.X + 0,
                                newPoint.Y,
                                mWavesPaint);
                        }

                        mPrevPoints[lead] = newPoint;
                        mPoints[lead][i].X = -1;
                        mPoints[lead][i].Y = -1;
                        index += 5;
                    }
                }

                // The next draw resumes where this one stopped; reaching the end wraps to slot 0
                // for the next sweep.
                mLastDrawPointIndexes[lead] = index;
                if (mLastDrawPointIndexes[lead] >= leadPoints.Length)
                {
                    mLastDrawPointIndexes[lead] = 0;
                }
            }
        }
    }
}
