/*
 * Finds QRS complexes in an ECG lead and turns their spacing into an RR interval and a heart rate.
 * A copy of the lead goes through a low-pass and then a high-pass biquad stage, and is then
 * differentiated, squared and smoothed by a moving window. FindFeatures thresholds that envelope
 * to mark where each complex starts and ends. Calculate then locates R peaks on the unfiltered
 * lead II and stores RR and BPM in Report, while CalculateBpm uses complex start positions and
 * keeps no report. Further helpers derive durations, axes and amplitudes from whichever EcgFeature
 * fields are set.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using garderen.Helpers;
using System.Linq;
using garderen.Domain;

namespace garderen.Droid.Helpers
{
    public class EcgQrsDetectionHelper
    {
        private const bool CALCULATE_ALL = false;

        /// <summary>
        /// Replaced on each Calculate call. It holds only Rr and Bpm, because CalculateReport sets
        /// no other field.
        /// </summary>
        public EcgReport Report { get; set; }

        /// <summary>
        /// Expects waves[1] to be lead II, as in the six-lead layout, and samplesPerSecond to match
        /// the recording. Derivative makes the processed copy one sample shorter, and its indices
        /// are applied to the original lead unchanged. Exceptions are logged and rethrown.
        /// </summary>
        public EcgReport Calculate(double[][] waves, int samplesPerSecond)
        {
            Logger.Info("Enter");
            try
            {
                Logger.Debug("Waves lenght: {0}", waves[0].Length);
                double[] leadII = waves[1];
                double[] ecgValuesClone = new double[leadII.Length];
                // The copy keeps leadII intact, because FindFeatures later reads R peaks from the
                // unfiltered samples.
                Array.Copy(leadII, 0, ecgValuesClone, 0, ecgValuesClone.Length);
                BiquadHelper helper = new BiquadHelper();
                helper.SetSampleRate(samplesPerSecond);

                // Lowpass 15Hz
                helper.SetFilterType(BiquadHelper.FILTER_LOWPASS);
                helper.SetF0(15);
                ecgValuesClone = helper.Process(ecgValuesClone);

                // Highpass 5Hz
                helper.SetFilterType(BiquadHelper.FILTER_HIGHPASS);
                helper.SetF0(5);
                ecgValuesClone = helper.Process(ecgValuesClone);

                // Derivative shortens the array by one, Square makes every value non-negative for
                // the threshold search, and Integration smooths the result over a 0.15 s window.
                ecgValuesClone = Derivative(ecgValuesClone);
                ecgValuesClone = Square(ecgValuesClone);
                ecgValuesClone = Integration(ecgValuesClone, samplesPerSecond);

                List<EcgFeature> features = FindFeatures(ecgValuesClone, leadII, samplesPerSecond);

                CalculateReport(waves, features, samplesPerSecond);
                Logger.Debug("Report: {0}", Report);

                return Report;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error during calculation");
                throw;
            }
        }

        /// <summary>
        /// Runs the same processing chain as Calculate on any lead. FindFeatures gets no wave here,
        /// so RIndex stays 0 and the rate comes from the spacing of QRS start indices. Fewer than
        /// two detected complexes give 0.
        /// </summary>
        public int CalculateBpm(double[] lead, int samplesPerSecond)
        {
            Logger.Info("Enter");
            try
            {
                var sw = Stopwatch.StartNew();
                double[] leadClone = new double[lead.Length];
                Array.Copy(lead, leadClone, lead.Length);
                BiquadHelper helper = new BiquadHelper();
                helper.SetSampleRate(samplesPerSecond);
                // Lowpass 15Hz
                helper.SetFilterType(BiquadHelper.FILTER_LOWPASS);
                helper.SetF0(15);
                leadClone = helper.Process(leadClone);

                // Highpass 5Hz
                helper.SetFilterType(BiquadHelper.FILTER_HIGHPASS);
                helper.SetF0(5);
                leadClone = helper.Process(leadClone);

                leadClone = Derivative(leadClone);
                leadClone = Square(leadClone);
                leadClone = Integration(leadClone, samplesPerSecond);

                List<EcgFeature> features = FindFeatures(leadClone, null, samplesPerSecond);
                return CalculateBPM(CalculateQrsAvgDistance(features, samplesPerSecond));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error during calculation");
                throw;
            }
        }

        /// <summary>
        /// Forward difference, result[i] = data[i + 1] − data[i], so n samples give n − 1; for 1,
        /// 4, 2 the result is 3, −2. An empty array makes the length −1, and the allocation throws
        /// OverflowException.
        /// </summary>
        private double[] Derivative(double[] data)
        {
            double[] result = new double[data.Length - 1];
            for (int i = 0; i < data.Length - 1; i++)
            {
                result[i] = data[i + 1] - data[i];
            }
            return result;
        }

        /// <summary>
        /// Returns a copy that is zeroed before the first quiet stretch and replaced by a sliding
        /// sum from startPos + windowInterval onward. Values between those two points, and the last
        /// sample, keep their squared input.
        /// </summary>
        private double[] Integration(double[] data, int samplesPerSecond)
        {
            double[] clone = new double[data.Length];
            Array.Copy(data, 0, clone, 0, clone.Length);

            int len = data.Length;

            // Interation
            int startPos = 0;
            double zeroLevel = 0.003;
            // At 1000 Hz this is 120 samples. curSampleCounter is only ever incremented, so it
            // counts every quiet sample seen so far.
            int quietSampleCount = (int)(0.12 * samplesPerSecond);
            int curSampleCounter = 0;
            int i;
            for (i = 0; i < len; i++)
            {
                if (clone[i] <= zeroLevel)
                {
                    curSampleCounter++;
                    if (curSampleCounter >= quietSampleCount) // time = 0.12s
                    {
                        // Backs up one window length from the sample where the count is reached,
                        // clamped to 0. If the count is never reached, startPos stays 0 and
                        // nothing is zeroed.
                        startPos = Math.Max(i - quietSampleCount, 0);
                        break;
                    }
                }
            }
            for (i = 0; i < startPos; i++)
            {
                clone[i] = 0;
            }
            // At 1000 Hz the window is 150 samples.
            int windowInterval = (int)(0.15 * samplesPerSecond);

            // Stops at len − 2 because the inner loop reads data[i + 1]. Each output sums data[i −
            // windowInterval] through data[i + 1], which is windowInterval + 2 raw values, and
            // divides by windowInterval. Reading from data rather than clone keeps earlier outputs
            // out of later sums.
            for (i = startPos + windowInterval; i < len - 1; i++)
            {
                clone[i] = 0;
                for (int j = i + 1; j >= i - windowInterval; j--)
                {
                    clone[i] += data[j];
                }
                clone[i] /= windowInterval;
            }

            return clone;
        }

        private double[] Square(double[] data)
        {
            double[] result = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // (|x| + 1)^2 − 1 equals x^2 + 2|x|. It is never negative: 0 stays 0 and 0.5
                // becomes 1.25, so small slopes rise more than under plain squaring.
                result[i] = Math.Pow(Math.Abs(data[i]) + 1, 2) - 1;
            }
            return result;
        }

        /// <summary>
        /// Marks complexes with a three-state pass over the envelope. State 0 waits for a value
        /// between 30% and 60% of the maximum, state 1 waits for a value above 60%, and state 2
        /// waits for a drop below 30% before the next complex can open. With a maximum of 10 the
        /// bands are 3 and 6. For 1, 2, 4, 7, 9, 8, 2, the value 4 opens a feature whose start
        /// walks back to index 0, 7 closes it with the end walking forward to the 9 at index 4, and
        /// 2 returns the pass to state 0.
        /// </summary>
        private List<EcgFeature> FindFeatures(double[] data, double[] wave, int samplesPerSecond)
        {
            List<EcgFeature> features = new List<EcgFeature>();
            double max = double.MinValue;
            int i;
            int j;

            for (i = 0; i < data.Length; i++)
            {
                if (data[i] > max)
                {
                    max = data[i];
                }
            }
            // Two seconds in samples: how long a feature may stay open in state 1 before the
            // thresholds adapt.
            var length2sec = samplesPerSecond * 2;
            int thresholdCounter = 0;
            double thresholdRateTop = 0.6;
            double thresholdRateBottom = 0.3;
            double threshold2 = max * thresholdRateTop;
            double threshold1 = max * thresholdRateBottom;
            int foundRangeCounter = 0;

            EcgFeature currentFeature = null;
            for (i = 0; i < data.Length; i++) // Находим выше границы
            {
                double current = data[i];
                // Only an open feature can trigger this, since completed features are set to null.
                // The first timeout recomputes the maximum from one second after the start onward
                // and rewinds i by two seconds, clamped to 0. The second timeout also scales that
                // maximum by 0.8 and does not rewind.
                if (currentFeature != null && thresholdCounter < 2 && i - currentFeature.QrsStartIndex >= length2sec)
                    //пок зания порога 60% ECG амплитуды больше чем 2 секунды 
                {
                    max = double.MinValue;
                    for (j = currentFeature.QrsStartIndex + samplesPerSecond; j < data.Length; j++)
                    {
                        if (data[j] > max)
                        {
                            max = data[j];
                        }
                    }
                    if (thresholdCounter == 1)
                        max *= 0.8; // Даем задержку для 30% при длине импульсов больше 2с
                    thresholdCounter++;
                    if (thresholdCounter < 2)
                    {
                        i = i - length2sec > 0
                            ? i - length2sec
                            : 0; // Если смещение было в пределах текущей защитной области
                        current = data[i];
                    }
                    threshold2 = max * thresholdRateTop;
                    threshold1 = max * thresholdRateBottom;
                }

                else if (thresholdCounter > 1)
                {
                    thresholdCounter = 0;
                    currentFeature = null;
                    foundRangeCounter = 0;
                }

                if (foundRangeCounter == 0 && current > threshold1 && current < threshold2)
                {
                    foundRangeCounter = 1;
                    currentFeature = new EcgFeature { QrsStartIndex = i };
                    thresholdCounter = 0;
                    // Walks back while values keep falling, so the start lands on the local
                    // minimum before the crossing.
                    for (j = i - 1; j >= 0; j--)
                    {
                        if (data[j] >= current)
                            break;

                        current = data[j];
                        currentFeature.QrsStartIndex = j;
                    }
                }
                else if (foundRangeCounter == 1 && current > threshold2)
                {
                    foundRangeCounter = 2;
                    currentFeature.QrsEndIndex = i;
                    // Walks forward while values keep rising and moves i to the peak, so the outer
                    // loop resumes just after it.
                    for (j = i + 1; j < data.Length; j++)
                    {
                        if (data[j] <= current)
                            break;

                        current = data[j];
                        currentFeature.QrsEndIndex = j;
                        i = j;
                    }
                    features.Add(currentFeature);
                    currentFeature = null;
                }
                else if (foundRangeCounter == 2 && current < threshold1)
                {
                    foundRangeCounter = 0;
                }

            }

            // Feature indices come from the derivative-shortened envelope and are used on wave as
            // they are; RIndex becomes the largest lead II sample between start and end.
            if (wave != null)
            {
                Logger.Debug("R on Lead II");
                for (i = 0; i < features.Count; i++)
                {
                    features[i].RIndex = FindMax(wave, features[i].QrsStartIndex, features[i].QrsEndIndex);
                }
            }

            return features;
        }

        /// <summary>
        /// Scans the inclusive range in whichever direction from and to point, and a tie keeps the
        /// later-visited index. When from equals to, the else branch checks that single sample. The
        /// result is 0 only if no sample passes the &gt;= test, as with all NaN.
        /// </summary>
        private int FindMax(double[] data, int from, int to)
        {
            Logger.Debug("Wave lenght: {0}, from: {1}, to: {2}", data.Length, from, to);
            double max = double.MinValue;
            int idx = 0;
            if (from < to)
            {
                for (int i = from; i <= to; i++)
                {
                    if (data[i] >= max)
                    {
                        max = data[i];
                        idx = i;
                    }
                }
            }
            else
            {
                for (int i = from; i >= to; i--)
                {
                    if (data[i] >= max)
                    {
                        max = data[i];
                        idx = i;
                    }
                }
            }
            return idx;
        }

        /// <summary>
        /// Mirror of FindMax for the smallest value, with the same direction and tie rules.
        /// </summary>
        private int FindMin(double[] data, int from, int to)
        {
            Logger.Debug("Wave lenght: {0}, from: {1}, to: {2}", data.Length, from, to);
            double min = double.MaxValue;
            int idx = 0;
            if (from < to)
            {
                for (int i = from; i <= to; i++)
                {
                    if (data[i] <= min)
                    {
                        min = data[i];
                        idx = i;
                    }
                }
            }
            else
            {
                for (int i = from; i >= to; i--)
                {
                    if (data[i] <= min)
                    {
                        min = data[i];
                        idx = i;
                    }
                }
            }
            return idx;
        }

        /// <summary>
        /// Creates a fresh report and fills only Rr, in seconds, and the Bpm derived from it; waves
        /// is not read here.
        /// </summary>
        private void CalculateReport(double[][] waves, List<EcgFeature> features, int samplesPerSecond)
        {
            Report = new EcgReport();
            Report.Rr = CalculateRR(features, samplesPerSecond);
            Report.Bpm = CalculateBPM(Report.Rr);
        }

        /// <summary>
        /// Average spacing of consecutive QRS starts, in seconds. At 250 Hz, starts at 10, 260 and
        /// 510 give gaps of 250 samples, which is 1.0 s, and CalculateBPM turns that into 60.
        /// </summary>
        private double CalculateQrsAvgDistance(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count - 1; i++)
            {
                list.Add(features[i + 1].QrsStartIndex - features[i].QrsStartIndex);
            }

            return Avg(list, samplesPerSecond);
        }

        /// <summary>
        /// Same averaging, over consecutive R peak indices. One feature or none leaves the list
        /// empty, and Avg then returns NaN.
        /// </summary>
        private double CalculateRR(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count - 1; i++)
            {
                list.Add(features[i + 1].RIndex - features[i].RIndex);
            }

            Logger.Debug("Diffs count: {0}", list.Count);
            var rr = Avg(list, samplesPerSecond);
            Logger.Debug("RR: {0}", rr);
            return rr;
        }

        /// <summary>
        /// The rr value is in seconds. For example, 0.8 s gives 75 bpm. With fewer than two beats
        /// rr is NaN and there is no rate: 0.
        /// </summary>
        private int CalculateBPM(double rr)
        {
            return double.IsNaN(rr) ? 0 : (int)Math.Round(60 / rr);
        }

        /// <summary>
        /// Index 0 counts as not found, so only features with both P bounds above 0 contribute.
        /// </summary>
        private int CalculateP(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].PEndIndex > 0 && features[i].PStartIndex > 0)
                {
                    list.Add(features[i].PEndIndex - features[i].PStartIndex);
                }
            }

            return (int)Avg(list, samplesPerSecond);
        }

        /// <summary>
        /// Takes the wider of the QRS bounds and the Q and S indices for each complex, so each
        /// duration spans min(start, Q) to max(end, S).
        /// </summary>
        private int CalculateQrs(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count; i++)
            {
                int q;
                int s;
                q = features[i].QrsStartIndex < features[i].QIndex ? features[i].QrsStartIndex : features[i].QIndex;
                s = features[i].QrsEndIndex > features[i].SIndex ? features[i].QrsEndIndex : features[i].SIndex;

                list.Add((s - q));
            }

            return (int)Avg(list, samplesPerSecond);
        }

        private int CalculateT(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].TEndIndex > 0 && features[i].TStartIndex > 0)
                {
                    list.Add((features[i].TEndIndex - features[i].TStartIndex));
                }
            }

            return (int)Avg(list, samplesPerSecond);
        }

        /// <summary>
        /// Runs from P start to Q, counted only for features with a P start above 0.
        /// </summary>
        private int CalculatePq(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].PStartIndex > 0)
                {
                    list.Add(features[i].QIndex - features[i].PStartIndex);
                }
            }

            return (int)Avg(list, samplesPerSecond);
        }

        /// <summary>
        /// Runs from Q to T end, for features whose T end is above 0.
        /// </summary>
        private int CalculateQt(List<EcgFeature> features, int samplesPerSecond)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].TEndIndex > 0)
                {
                    int q = features[i].QIndex;
                    int t = features[i].TEndIndex;
                    list.Add((t - q));
                }
            }

            return (int)Avg(list, samplesPerSecond);
        }

        /// <summary>
        /// Averages, over the complexes, the R minus S amplitude on waves[0] (a) and waves[2] (b).
        /// It returns atan((a + 2b) / (√3 · a)) in degrees, which Math.Atan keeps between −90 and
        /// 90. Dividing both sums by the same count cancels in the ratio, so a = 1, b = 1 gives
        /// atan(3 / 1.732) = 60 degrees. With a = 0 the angle is ±90, and it is NaN when both sums
        /// are 0 or there are no features.
        /// </summary>
        private double CalculateQrsAxis(double[][] waves, List<EcgFeature> features)
        {
            double varues_sum = 0.0;
            double varvf_sum = 0.0;

            for (int i = 0; i < features.Count; i++)
            {
                varues_sum += (waves[0][features[i].RIndex] - waves[0][features[i].SIndex]);
                varvf_sum += (waves[2][features[i].RIndex] - waves[2][features[i].SIndex]);
            }

            varues_sum /= features.Count;
            varvf_sum /= features.Count;

            return (Math.Atan((varues_sum + 2.0 * varvf_sum) / (Math.Sqrt(3.0) * varues_sum))) * 180 / Math.PI;
        }

        /// <summary>
        /// Same angle formula, applied to T peak minus T end on waves[0] and waves[1].
        /// </summary>
        private double CalculateTAxis(double[][] waves, List<EcgFeature> features)
        {
            double varues_sum = 0.0;
            double varvf_sum = 0.0;

            for (int i = 0; i < features.Count; i++)
            {
                varues_sum += (waves[0][features[i].TIndex] - waves[0][features[i].TEndIndex]);
                varvf_sum += (waves[1][features[i].TIndex] - waves[1][features[i].TEndIndex]);
            }

            varues_sum /= features.Count;
            varvf_sum /= features.Count;

            return (Math.Atan((varues_sum + 2.0 * varvf_sum) / (Math.Sqrt(3.0) * varues_sum))) * 180 / Math.PI;
        }

        /// <summary>
        /// Same formula, applied to P peak minus P end. Features without both indices add nothing,
        /// and the count divisor cancels in the ratio, so only the sums decide the angle.
        /// </summary>
        private double CalculatePAxis(double[][] waves, List<EcgFeature> features)
        {
            double varues_sum = 0.0;
            double varvf_sum = 0.0;

            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].PIndex > 0 && features[i].PEndIndex > 0)
                {
                    varues_sum += (waves[0][features[i].PIndex] - waves[0][features[i].PEndIndex]);
                    varvf_sum += (waves[1][features[i].PIndex] - waves[1][features[i].PEndIndex]);
                }
            }

            varues_sum /= features.Count;
            varvf_sum /= features.Count;

            return (Math.Atan((varues_sum + 2.0 * varvf_sum) / (Math.Sqrt(3.0) * varues_sum))) * 180 / Math.PI;
        }

        /// <summary>
        /// Needs at least 11 rows and returns −1 otherwise, so six-lead input always yields −1.
        /// With enough rows it returns the absolute mean of waves[10] at the R peaks.
        /// </summary>
        private double CalculateRv5(double[][] waves, List<EcgFeature> features)
        {
            if (waves.Length < 11)
            {
                return -1;
            }

            double varve = 0.0;

            for (int i = 0; i < features.Count; i++)
            {
                varve += waves[10][features[i].RIndex];
            }
            varve /= features.Count;
            return Math.Abs(varve);
        }

        /// <summary>
        /// Same as CalculateRv5 but on waves[6], so it needs at least 7 rows.
        /// </summary>
        private double CalculateSv1(double[][] waves, List<EcgFeature> features)
        {
            if (waves.Length < 7)
            {
                return -1;
            }
            double varve = 0.0;

            for (int i = 0; i < features.Count; i++)
            {
                varve += waves[6][features[i].RIndex];
            }
            varve /= features.Count;
            return Math.Abs(varve);
        }

        /// <summary>
        /// Mean of the sample counts divided by the sampling rate, giving seconds: gaps of 800 and
        /// 820 at 1000 Hz give 0.81. An empty list divides 0 by 0 and returns NaN.
        /// </summary>
        private double Avg(List<int> list, int samplesPerSecond)
        {
            double value = 0;
            for (int i = 0; i < list.Count; i++)
            {
                value += list[i];
            }

            value /= list.Count;
            return value / samplesPerSecond;
        }
    }


    /// <summary>
    /// Positions of waveform points for one complex. Index fields default to 0, which the interval
    /// helpers read as not found, and FindFeatures fills only the QRS bounds and RIndex.
    /// </summary>
    public class EcgFeature
    {
        public double QrsStart { get; set; }

        public int QrsStartIndex { get; set; }

        public double QrsEnd { get; set; }

        public int QrsEndIndex { get; set; }

        public double Q { get; set; }

        public int QIndex { get; set; }

        public double R { get; set; }

        public int RIndex { get; set; }

        public double S { get; set; }

        public int SIndex { get; set; }

        public double P { get; set; }

        public int PIndex { get; set; }

        public double PStart { get; set; }

        public int PStartIndex { get; set; }

        public double PEnd { get; set; }

        public int PEndIndex { get; set; }

        public double T { get; set; }

        public int TIndex { get; set; }

        public double TStart { get; set; }

        public int TStartIndex { get; set; }

        public double TEnd { get; set; }

        public int TEndIndex { get; set; }
    }

    public class EcgReport
    {

        /// <summary>
        /// Rr - интервал
        /// </summary>
        public double Rr { get; set; } // Rr

        public int Bpm { get; set; } // Bpm

        /// <summary>
        /// P - длительность
        /// </summary>
        public int P { get; set; } // P

        /// <summary>
        /// Qrs - длительность
        /// </summary>
        public int Qrs { get; set; } // Qrs - duration

        /// <summary>
        /// T - длительность
        /// </summary>
        public int T { get; set; } // T - duration

        /// <summary>
        /// Pq - длительность
        /// </summary>
        public int Pq { get; set; } // Pq - duration

        /// <summary>
        /// Qt - длительность
        /// </summary>
        public int Qt { get; set; } // Qt - duration

        /// <summary>
        /// Qtc - длительность
        /// </summary>
        public int Qtc { get; set; } // Qtc - duration

        /// <summary>
        /// PAxis - Угол
        /// </summary>
        public double PAxis { get; set; } // PAxis - angle

        /// <summary>
        /// QrsAxis - Угол
        /// </summary>
        public double QrsAxis { get; set; } // QrsAxis - angle

        /// <summary>
        /// TAxis - Угол
        /// </summary>
        public double TAxis { get; set; } // TAxis - angle

        /// <summary>
        /// Rv5 - Амплитуда зубца Rv5
        /// </summary>
        public double Rv5 { get; set; } // Rv5

        /// <summary>
        /// Sv1 - Амплитуда зубца Sv1
        /// </summary>
        public double Sv1 { get; set; } // Sv1

        /// <summary>
        /// Lists every field on its own line, starting with a line break; fields that were never
        /// set print as 0.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(Environment.NewLine).Append("Rr = ").Append(Rr).Append(Environment.NewLine);
            sb.Append("Bpm = ").Append(Bpm).Append(Environment.NewLine);
            sb.Append("P = ").Append(P).Append(Environment.NewLine);
            sb.Append("Qrs = ").Append(Qrs).Append(Environment.NewLine);
            sb.Append("T = ").Append(T).Append(Environment.NewLine);
            sb.Append("Pq = ").Append(Pq).Append(Environment.NewLine);
            sb.Append("Qt = ").Append(Qt).Append(Environment.NewLine);
            sb.Append("Qtc = ").Append(Qtc).Append(Environment.NewLine);
            sb.Append("PAxis = ").Append(PAxis).Append(Environment.NewLine);
            sb.Append("QrsAxis = ").Append(QrsAxis).Append(Environment.NewLine);
            sb.Append("TAxis = ").Append(TAxis).Append(Environment.NewLine);
            sb.Append("Rv5 = ").Append(Rv5).Append(Environment.NewLine);
            sb.Append("Sv1 = ").Append(Sv1).Append(Environment.NewLine);

            return sb.ToString();
        }
    }
}
