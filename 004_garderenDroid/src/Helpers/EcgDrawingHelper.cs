/*
 * Turns ECG lead samples into a drawing on an Android canvas, for the screen and for PDF pages. A
 * caller sets EcgMetaData and EcgSettings, then calls Init (screen) or InitForPdf (PDF). These
 * derive pixel scales from zoom and paper speed, cut the sample arrays down to one page, low-pass
 * filter them and prepend a calibration pulse. CalculatePoints then maps each sample to pixel
 * coordinates in Points, and Draw or DrawForPdf paints the grid followed by the traces and lead
 * labels. The page preparation methods overwrite the waves and counts held in EcgMetaData, so each
 * call changes the data object.
 */
using Android.Graphics;
using Android.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Helpers
{
    public class EcgDrawingHelper
    {
        #region public properties

        /// <summary>
        /// Init and InitForPdf replace its Waves and NumberOfSamples with the page slice, and
        /// InitForPdf also replaces NumberOfSignals, so preparing another page needs the unsliced
        /// data again.
        /// </summary>
        public Domain.EcgData EcgMetaData { get; set; }
        public Domain.EcgSettings EcgSettings { get; set; }
        public int ViewWidth { get; set; }
        public int ViewHeight { get; set; }
        /// <summary>
        /// One list of pixel points per lead, rebuilt by CalculatePoints; DrawPoints reads it, so
        /// it must be filled before Draw is called.
        /// </summary>
        public List<PointStruct>[] Points { get; private set; }
        /// <summary>
        /// When true, SquareWaves prepends a 1 mV calibration pulse to every lead and then clears
        /// this flag; Init and InitForPdf force it true for page 0, while other pages use whatever
        /// value it holds.
        /// </summary>
        public bool AddSquareWaves { get; set; } = true;

        #endregion

        #region private properties

        /// <summary>
        /// Stroke width is not fixed here: DrawGrid switches it between 1 and 2 for each line.
        /// </summary>
        private readonly Paint gridPaint = new Paint
        {
            Color = Android.Graphics.Color.LightSalmon
        };
        private readonly Paint mWavesPaint = new Paint
        {
            Color = Android.Graphics.Color.Black,
            StrokeWidth = 2,
            AntiAlias = true,
            Dither = true,
            StrokeJoin = Paint.Join.Round,
            StrokeCap = Paint.Cap.Round
        };
        private readonly Paint mTextPaint = new Paint
        {
            Color = Android.Graphics.Color.Black,
            StrokeWidth = 1,
            TextAlign = Paint.Align.Left,
            AntiAlias = true
        };
        /// <summary>
        /// White fill drawn behind each lead name so the grid and trace do not show through the
        /// label.
        /// </summary>
        private readonly Paint mLeadsNameRectPaint = new Paint
        {
            Color = Android.Graphics.Color.White
        };

        /// <summary>
        /// Pixels per second of trace, MmSec times mBoxSizePx; with zoom 1 and MmSec 25 that is
        /// 250.
        /// </summary>
        private double mPixelPerSec;
        /// <summary>
        /// Pixels per millivolt, MmPerMVolt times mBoxSizePx; MmPerMVolt 10 at zoom 1 gives 100.
        /// </summary>
        private float pixelPerMilliVolt;

        /// <summary>
        /// Side of one small grid square in pixels, 10 times zoom; both scale factors are multiples
        /// of it, so grid and traces share one scale.
        /// </summary>
        private float mBoxSizePx;

        #endregion

        public EcgDrawingHelper()
        {
            mWavesPaint.SetStyle(Paint.Style.Stroke);
            mLeadsNameRectPaint.SetStyle(Paint.Style.Fill);
        }

        #region public methods

        /// <summary>
        /// Draws the grid first so the traces and labels land on top; Points must already hold
        /// coordinates from CalculatePoints.
        /// </summary>
        public void Draw(Canvas canvas)
        {
            DrawGrid(canvas);
            DrawPoints(canvas);
        }

        /// <summary>
        /// Renders one PDF page: recomputes Points from the current page slice, fills the canvas
        /// white, then draws without anti-aliasing, taking the first label from
        /// Constants.LEAD_NAMES at startLeadIndex.
        /// </summary>
        public void DrawForPdf(Canvas canvas, int startLeadIndex)
        {
            CalculatePoints(0);

            canvas.DrawColor(Android.Graphics.Color.White);

            DrawGrid(canvas);
            DrawPoints(canvas, startLeadIndex, false);

        }

        /// <summary>
        /// Counts pages without touching the waves. Example: width 1000 px at 250 px/s gives 4 s a
        /// page; 5000 samples at 500 per second is 10 s, the ceiling of 10/4 gives 3 pages, or 6
        /// when splitLeads doubles it.
        /// </summary>
        public int CalculateTotalPages(int availableViewWidth, bool splitLeads = false)
        {
            Logger.Info("Enter");
            if (EcgMetaData == null || EcgSettings == null)
            {
                throw new Java.Lang.IllegalArgumentException("Before calling this method you must set EcgMetaData and EcgSettings public filed");
            }
            InitFactors();

            // Rounded to two decimals, the same way Init rounds it, so both methods agree on the
            // page length.
            var secondsForPage = Math.Round(availableViewWidth / mPixelPerSec, 2);

            // Keeps the fractional length, so a 10.4 s trace counts as 10.4 s and its tail gets a
            // page.
            var totalSeconds = (double)EcgMetaData.NumberOfSamples / EcgMetaData.SamplesPerSecond;

            int totalPages = (int)Math.Ceiling(totalSeconds / secondsForPage);

            if (splitLeads)
            {
                totalPages *= 2;
            }

            return totalPages;
        }

        /// <summary>
        /// Prepares one screen page in place and returns the page count of the whole recording.
        /// </summary>
        public int Init(int availableViewWidth, int page)
        {
            Logger.Info("Enter");

            if (EcgMetaData == null || EcgSettings == null)
            {
                throw new Java.Lang.IllegalArgumentException("Before calling this method you must set EcgMetaData and EcgSettings public filed");
            }

            InitFactors();

            if (page == 0)
            {
                AddSquareWaves = true;
            }

            var secondsForPage = Math.Round(availableViewWidth / mPixelPerSec, 2);


            // Truncates to whole samples: 4.0 s at 500 samples/s gives 2000, so page 1 spans
            // samples 2000 to 3999.
            int samplesForPage = (int)(secondsForPage * EcgMetaData.SamplesPerSecond);
            Logger.Debug("Samples for page: {0} (seconds for page({1}) * samples per second ({2}))", samplesForPage, secondsForPage, EcgMetaData.SamplesPerSecond);

            int startIndex = page > 0 ? samplesForPage * page : 0;
            // Clamps the end to the recording length, so the last page may hold fewer samples.
            int endIndex = startIndex + samplesForPage < EcgMetaData.NumberOfSamples ? startIndex + samplesForPage : EcgMetaData.NumberOfSamples;
            Logger.Debug("Start samples index: {0}, End samples index: {1}", startIndex, endIndex);

            Logger.Debug("Number of samples: {0}", EcgMetaData.NumberOfSamples);
            // Computed before NumberOfSamples is overwritten with the slice length below, so the
            // page count still covers the whole recording.
            var totalSeconds = (double)EcgMetaData.NumberOfSamples / EcgMetaData.SamplesPerSecond;

            int totalPages = (int)Math.Ceiling(totalSeconds / secondsForPage);
            Logger.Debug("Total seconds: {0}, Total pages: {1}", totalSeconds, totalPages);

            for (int i = 0; i < EcgMetaData.Waves.Length; i++)
            {
                // Replaces every lead with its page slice; skipping past the end yields an empty
                // array.
                EcgMetaData.Waves[i] = EcgMetaData.Waves[i].Skip(startIndex).Take(endIndex - startIndex).ToArray();
            }

            // Records the slice length, taken from lead 0, before the calibration pulse adds to
            // it.
            EcgMetaData.NumberOfSamples = EcgMetaData.Waves[0].Length;


            // Each lead gets a 2 mV band plus half a millivolt overall; 12 signals at 100 px/mV
            // give a height of 2450 px.
            var milliVoltRows = 2 * EcgMetaData.NumberOfSignals + 0.5;

            ViewWidth = availableViewWidth;
            ViewHeight = Convert.ToInt32(pixelPerMilliVolt * milliVoltRows);

            Logger.Debug("View Height: {0}", ViewHeight);

            // Label text scales with zoom: 18 px at zoom 1, 27 px at zoom 1.5.
            mTextPaint.TextSize = (float)(18 * EcgSettings.Zoom);

            // Filters before prepending the calibration pulse, so the pulse keeps its square
            // edges.
            FilterWaves();
            SquareWaves();

            return totalPages;
        }

        /// <summary>
        /// Prepares one PDF page holding whole seconds and the leads from startLeadIndex up to, but
        /// not including, endLeadIndex.
        /// </summary>
        public void InitForPdf(int page, int secondForPage, int startLeadIndex, int endLeadIndex)
        {
            Logger.Info("Enter");

            Logger.Debug("Page: {0}, Second for page: {1}, Start Lead Index: {2}, End Lead Index: {3}", page, secondForPage, startLeadIndex, endLeadIndex);

            if (EcgMetaData == null || EcgSettings == null)
            {
                throw new Java.Lang.IllegalArgumentException("Before calling this method you must set EcgMetaData and EcgSettings public filed");
            }

            InitFactors();

            if (page == 0)
            {
                AddSquareWaves = true;
            }


            Logger.Debug("Number of samples: {0}", EcgMetaData.NumberOfSamples);
            // Example: 10 s at 500 samples/s is 5000 samples; page 2 starts at 10000, and if only
            // 12000 samples exist the take shrinks to 2000.
            var samplesForPage = secondForPage * EcgMetaData.SamplesPerSecond;

            var startIndex = samplesForPage * page;
            if (startIndex + samplesForPage > EcgMetaData.NumberOfSamples)
            {
                samplesForPage = EcgMetaData.NumberOfSamples - startIndex;
            }
            Logger.Debug("Samples to skip: {0}, samples to take: {1}", startIndex, samplesForPage);

            // Keeps only the chosen leads, renumbered from 0, so NumberOfSignals afterwards counts
            // the leads on this page.
            var newWaves = new double[endLeadIndex - startLeadIndex][];
            var index = 0;
            for (int i = startLeadIndex; i < endLeadIndex; i++)
            {
                newWaves[index] = EcgMetaData.Waves[i].Skip(startIndex).Take(samplesForPage).ToArray();
                index++;
            }
            EcgMetaData.Waves = newWaves;

            EcgMetaData.NumberOfSamples = newWaves[0].Length;
            EcgMetaData.NumberOfSignals = newWaves.Length;

            // No extra half millivolt here, unlike Init: 6 leads at 100 px/mV give 1200 px.
            var milliVoltRows = 2 * EcgMetaData.NumberOfSignals;

            ViewHeight = Convert.ToInt32(pixelPerMilliVolt * milliVoltRows);
            // Width comes from the requested seconds, not from the samples taken, so a shorter
            // last page still gets a full-width grid.
            ViewWidth = Convert.ToInt32(secondForPage * mPixelPerSec);
            Logger.Debug("ViewHeight: {0}, ViewWidth: {1}", ViewHeight, ViewWidth);

            FilterWaves();
            SquareWaves();
        }

        #endregion
        
        /// <summary>
        /// Inits mBoxSizePx, pixelPerMilliVolt, mPixelPerSec
        /// </summary>
        private void InitFactors()
        {
            Logger.Info("Enter");
            mBoxSizePx = Convert.ToSingle(10 * EcgSettings.Zoom);
            Logger.Debug("mBoxSizePx: {0}", mBoxSizePx);
            pixelPerMilliVolt = Convert.ToSingle(EcgSettings.MmPerMVolt * mBoxSizePx);
            Logger.Debug("pixelPerMilliVolt: {0}", pixelPerMilliVolt);
            mPixelPerSec = EcgSettings.MmSec * mBoxSizePx;
            Logger.Debug("mPixelPerSec: {0}", mPixelPerSec);
        }

        /// <summary>
        /// Apply the filter to waves in case the filter is Enable
        /// </summary>
        private void FilterWaves()
        {
            Logger.Info("Enter - Filter enable: {0}", EcgSettings.FilterEnable && EcgSettings.Filter > 0);
            // Runs only when filtering is enabled and the cutoff is positive; one low-pass filter
            // set to the sample rate and cutoff Filter processes every lead in turn.
            if (EcgSettings.FilterEnable && EcgSettings.Filter > 0)
            {
                var filter = new garderen.Helpers.BiquadHelper();
                filter.SetFilterType(garderen.Helpers.BiquadHelper.FILTER_LOWPASS);
                filter.SetSampleRate(EcgMetaData.SamplesPerSecond);
                filter.SetF0(EcgSettings.Filter);
                for (int i = 0; i < EcgMetaData.Waves.Length; i++)
                {
                    EcgMetaData.Waves[i] = filter.Process(EcgMetaData.Waves[i]);
                }
            }
        }

        /// <summary>
        /// Adds square waves to the waves arrays
        /// </summary>
        private void SquareWaves()
        {
            Logger.Info("Enter - Needed: {0}", AddSquareWaves);
            if (AddSquareWaves)
            {
                // The pulse is built once and the same values are copied in front of each lead.
                var squareWaveVoltage = SquareWave(EcgMetaData.SamplesPerSecond);
                for (int i = 0; i < EcgMetaData.Waves.Length; i++)
                {
                    List<double> tmp = new List<double>();
                    tmp.AddRange(squareWaveVoltage);
                    tmp.AddRange(EcgMetaData.Waves[i]);
                    EcgMetaData.Waves[i] = tmp.ToArray();
                }
                // Every lead grew by the same pulse length, so the shared count grows by it too;
                // clearing the flag stops a second call from adding another pulse.
                EcgMetaData.NumberOfSamples += squareWaveVoltage.Length;
                AddSquareWaves = false;
            }
        }

        /// <summary>
        /// At 500 samples/s the loops run 40, 100 and 40 times, giving 180 samples: 0.08 s flat,
        /// 0.2 s at 1 mV, 0.08 s flat. When a product is fractional, its loop runs until i reaches
        /// or passes it, which rounds up.
        /// </summary>
        private double[] SquareWave(int samplesPerSecond)
        {
            Logger.Info("Enter");
            List<double> squareWave = new List<double>();

            // Prelude - To to .08 sec, 0mV
            for (int i = 0; i < 0.08 * samplesPerSecond; i++)
                squareWave.Add(0);

            // Squarewave, 0.2 s, 1mV
            for (int i = 0; i < 0.2 * samplesPerSecond; i++)
                squareWave.Add(1);

            // Prelude - to 0.08 s, 0mV
            for (int i = 0; i < 0.08 * samplesPerSecond; i++)
                squareWave.Add(0);

            return squareWave.ToArray();
        }

        /// <summary>
        /// Draws a line every mBoxSizePx in both directions, thicker on every fifth line, giving
        /// small and large squares.
        /// </summary>
        private void DrawGrid(Canvas canvas)
        {
            Logger.Info("Enter");
            Stopwatch sWatch = Stopwatch.StartNew();
            int counter = 0;
            for (float i = 0; i < ViewWidth; i += mBoxSizePx)
            {
                if (counter % 5 == 0)
                {
                    gridPaint.StrokeWidth = 2;
                }
                else
                {
                    gridPaint.StrokeWidth = 1;
                }
                canvas.DrawLine(i, 0, i, ViewHeight, gridPaint);
                counter++;
            }
            counter = 0;
            for (float i = 0; i < ViewHeight; i += mBoxSizePx)
            {
                if (counter % 5 == 0) //<--per i quadratini più grossi
                {
                    gridPaint.StrokeWidth = 2;
                }
                else
                {
                    gridPaint.StrokeWidth = 1;
                }
                // Horizontal lines are counted up from the bottom edge, the same origin
                // CalculatePoints uses for lead baselines.
                canvas.DrawLine(0, ViewHeight - i, ViewWidth, ViewHeight - i, gridPaint);
                counter++;
            }
            Logger.Info("Elapsed time (ms): {0}", sWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Maps every sample of every lead to pixels; it relies on ViewWidth, ViewHeight and the
        /// scale factors set by Init or InitForPdf.
        /// </summary>
        public void CalculatePoints(int page)
        {
            Logger.Info("Enter");
            Stopwatch sWatch = Stopwatch.StartNew();
            Points = new List<PointStruct>[EcgMetaData.Waves.Length];

            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = new List<PointStruct>();
            }

            PointStruct tempPoint;

            // Equals ViewWidth divided by mPixelPerSec, so xPos below works out to sample time
            // times pixels per second: sample 250 at 500/s and 250 px/s lands at x 125.
            double secondsPerPage = ViewWidth / mBoxSizePx / EcgSettings.MmSec;

            int mVOffsetCount = 0;
            for (int i = 0; i < EcgMetaData.Waves.Length; i++)
            {
                // Puts lead 0 highest: with 12 leads its baseline sits 23 mV above the bottom and
                // the last lead's baseline 1 mV above it, each 2 mV apart.
                int waveMilliVoltOffset = (int)(((EcgMetaData.Waves.Length - mVOffsetCount - 1) * 2.0) + 1.0);

                float dVoltage = 0;
                float xPos = 0;
                float second = 0;
                float milliVolt = 0;

                for (int s = 0; s < EcgMetaData.Waves[mVOffsetCount].Length; s++)
                {
                    milliVolt = (float)EcgMetaData.Waves[mVOffsetCount][s];
                    dVoltage = (milliVolt + waveMilliVoltOffset) * pixelPerMilliVolt;
                    // Canvas y grows downward, so the value is flipped against the view height and
                    // positive voltages move up.
                    dVoltage = ViewHeight - dVoltage;
                    second = (float)s / (float)EcgMetaData.SamplesPerSecond;
                    xPos = (float)(second / secondsPerPage) * ViewWidth;

                    tempPoint = new PointStruct()
                    {
                        X = xPos + 0,
                        Y = dVoltage
                    };

                    Points[mVOffsetCount].Add(tempPoint);
                }
                mVOffsetCount++;
            }
            Logger.Info("Elapsed time (ms): {0}", sWatch.ElapsedMilliseconds);
        }

        private void DrawPoints(Canvas canvas, int startLeadIndex = 0, bool antiAlias = true)
        {
            Logger.Info("Enter");
            Stopwatch sWatch = Stopwatch.StartNew();

            // All traces shift right by the widest label width to leave room for the names drawn
            // at x 5.
            float leadLabelOffset = FindMaxLeadsLabelSize(Points.Length);

            PointStruct lastPoint = new PointStruct();
            // Sizes the buffer from the first lead and reuses it for all leads. This assumes every
            // lead has the same sample count; an empty page gets an empty buffer.
            float[] linesCoordinate = new float[Math.Max(0, Points[0].Count - 1) * 4];

            for (int s = 0; s < Points.Length; s++)
            {
                int ptr = 0;
                // Each pair of consecutive points becomes one segment of four floats, x0 y0 x1 y1,
                // as DrawLines expects; the i > 0 test keeps the last point of the previous lead
                // from joining two leads.
                for (int i = 0; i < Points[s].Count; i++)
                {
                    if (i > 0)
                    {
                        linesCoordinate[ptr++] = lastPoint.X + leadLabelOffset;
                        linesCoordinate[ptr++] = lastPoint.Y;
                        linesCoordinate[ptr++] = Points[s][i].X + leadLabelOffset;
                        linesCoordinate[ptr++] = Points[s][i].Y;
                    }
                    lastPoint = Points[s][i];
                }
                mWavesPaint.AntiAlias = antiAlias;
                canvas.DrawLines(linesCoordinate, mWavesPaint);

                // Past the end of LEAD_NAMES the last name is reused instead of indexing out of
                // range.
                if (startLeadIndex >= Constants.LEAD_NAMES.Length)
                    startLeadIndex = Constants.LEAD_NAMES.Length - 1;
                var leadName = Constants.LEAD_NAMES[startLeadIndex++];

                //draw lead rect
                var waveMilliVoltOffset = (int)((Points.Length - s - 1) * 2.0 + 1.0);
                // Recomputes the zero-mV baseline used in CalculatePoints, so each label sits on
                // its own trace.
                var dVoltage = ViewHeight - (waveMilliVoltOffset * pixelPerMilliVolt);
                var xPos = 5;
                // The white box spans from one text height above the baseline to 10 px below it,
                // covering the grid behind the name.
                canvas.DrawRoundRect(xPos, dVoltage - mTextPaint.TextSize, xPos + mTextPaint.MeasureText(leadName), dVoltage + 10, 5, 5, mLeadsNameRectPaint);

                //draw lead name
                mTextPaint.AntiAlias = antiAlias;
                canvas.DrawText(leadName, xPos, dVoltage, mTextPaint);
            }

            Logger.Info("Elapsed time (ms): {0}", sWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Measures the first numberOfLeads entries of LEAD_NAMES at the current text size and
        /// returns the widest, in pixels.
        /// </summary>
        private float FindMaxLeadsLabelSize(int numberOfLeads)
        {
            float[] labelsSizes = new float[numberOfLeads];
            for (int i = 0; i < numberOfLeads; i++)
            {
                labelsSizes[i] = mTextPaint.MeasureText(Constants.LEAD_NAMES[i]);
            }

            return labelsSizes.Max();
        }
    }
}
