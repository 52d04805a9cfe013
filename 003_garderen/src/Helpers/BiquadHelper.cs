/*
 * Second-order IIR filter for one stream of double samples. The setters for type, sample rate and
 * frequency each recompute the coefficients from the standard biquad design formulas and normalise
 * them by a0. Process or ProcessEx then run the difference equation, with the history kept in
 * fields. Because that history survives between calls, successive buffers are filtered as one
 * continuous signal, and no method resets it. Set the sample rate before processing, because Fs
 * starts at 0.
 */
using System;
using System.Collections.Generic;
using Android.Media;

namespace garderen.Helpers
{
    public class BiquadHelper
    {
        /// <summary>
        /// Type codes for SetFilterType; the other cases in the switch use FilterType values cast
        /// to int. A type that matches no case leaves the previous raw coefficients in place.
        /// </summary>
        public const int FILTER_LOWPASS = 0;
        public const int FILTER_HIGHPASS = 1;
        public const int FILTER_BANDPASS = 2;
        public const int FILTER_NOTCH = 4;
        private const double TWO_PI = 2.0 * Math.PI;

        /// <summary>
        /// Samples per second, 0 until SetSampleRate. While it is 0, f0 / Fs gives infinity, cos
        /// and sin give NaN, and every normalised coefficient becomes NaN.
        /// </summary>
        private int Fs;
        private int mFilterType;
        /// <summary>
        /// Chooses how alpha is derived; it has no setter, so it keeps
        /// default(FilterParameterType).
        /// </summary>
        FilterParameterType mParameterType;

        // Left and Right channels independent Z-1, Z-2
        private double x_1_l;
        private double x_2_l;
        /// <summary>
        /// y_1_l and y_2_l hold the last two outputs. Process and ProcessEx share these fields, so
        /// alternating between the two continues one stream.
        /// </summary>
        private double y_1_l;
        private double y_2_l;
        private double x_1_r;
        private double x_2_r;
        private double y_1_r;
        private double y_2_r;

        // filter parameters, 
        private double b0 = 1.0;
        /// <summary>
        /// b0 and a0 start at 1 and the rest at 0, which describes a filter whose output equals its
        /// input.
        /// </summary>
        private double b1;
        private double b2;
        private double a0 = 1.0;
        private double a1;
        private double a2;

        // filter coefficients
        private double b0a0;
        /// <summary>
        /// The coefficients are pre-divided by a0 so the per-sample loop needs no division. They
        /// must be refreshed whenever a raw coefficient changes, which RecalculateCoefficients does
        /// at its end.
        /// </summary>
        private double b1a0;
        private double b2a0;
        private double a1a0;
        private double a2a0;

        // filter params
        private double f0 = 3000.0;
        /// <summary>
        /// There are no setters for these: dBgain acts only through A, and the integers Q, BW and S
        /// keep the values shown. With S = 1, integer division gives 1 / S = 1, so (1 / S - 1) is
        /// 0.
        /// </summary>
        private double dBgain = 12.0;
        private int Q = 1;
        private int BW = -3;
        private int S = 1;

        public BiquadHelper()
        { 
            // Gives b0a0 = 1 and all other normalised coefficients 0, so until a setter runs
            // Process returns a copy of its input.
            b0a0 = b0 / a0;
            b1a0 = b1 / a0;
            b2a0 = b2 / a0;
            a1a0 = a1 / a0;
            a2a0 = a2 / a0;
        }

        /// <summary>
        /// Every setter recomputes all coefficients at once. Setting type, rate and frequency in
        /// turn therefore runs three recomputations, and the ones made before the rate is set use
        /// Fs 0.
        /// </summary>
        public void SetFilterType(int type)
        {
            this.mFilterType = type;
            this.RecalculateCoefficients();
        }

        public void SetSampleRate(int sampleRate)
        {
            this.Fs = sampleRate;
            this.RecalculateCoefficients();
        }

        public void SetF0(double freq)
        {
            this.f0 = freq;
            this.RecalculateCoefficients();
        }

        private void RecalculateCoefficients()
        {
            // A = 10^(dBgain/40); with dBgain 12 that is 10^0.3, about 1.995. It only affects the
            // S way of finding alpha and the peaking and shelf cases.
            double A = Math.Sqrt(Math.Pow(10.0, (this.dBgain / 20.0)));
            // Example: f0 = 50 and Fs = 250 give omega = 2π·50/250 ≈ 1.2566, cs ≈ 0.3090 and sn ≈
            // 0.9511.
            double omega = TWO_PI * f0 / Fs;
            double cs = Math.Cos(omega);
            double sn = Math.Sin(omega);
            double alpha = 0.0;

            switch (this.mParameterType)
            {
                case FilterParameterType.Q:
                    // With Q fixed at 1, alpha is sn / 2, about 0.4755 in the example above.
                    alpha = sn / (2 * Q);
                    break;

                case FilterParameterType.BW:
                    alpha = sn * Sinh(Math.Log(2.0) / 2 * BW * omega / sn);
                    break;

                case FilterParameterType.S:
                    alpha = sn / 2 * Math.Sqrt((A + 1 / A) * (1 / S - 1) + 2);
                    break;
            }

            switch (this.mFilterType)
            {
                // LPF: H(s) = 1 / (s^2 + s/Q + 1)
                case FILTER_LOWPASS:
                    this.b0 = (1.0 - cs) / 2.0;
                    this.b1 = 1.0 - cs;
                    this.b2 = (1.0 - cs) / 2.0;
                    this.a0 = 1.0 + alpha;
                    this.a1 = -2.0 * cs;
                    this.a2 = 1.0 - alpha;
                    break;

                // HPF: H(s) = s^2 / (s^2 + s/Q + 1)
                case FILTER_HIGHPASS:
                    this.b0 = (1.0 + cs) / 2.0;
                    this.b1 = -(1.0 + cs);
                    this.b2 = (1.0 + cs) / 2.0;
                    this.a0 = 1.0 + alpha;
                    this.a1 = -2.0 * cs;
                    this.a2 = 1.0 - alpha;
                    break;

                // BPF: H(s) = s / (s^2 + s/Q + 1)  (constant skirt gain, peak gain = Q)
                case FILTER_BANDPASS:
                    this.b0 = sn / 2.0;
                    this.b1 = 0.0;
                    this.b2 = -sn / 2.0;
                    this.a0 = 1.0 + alpha;
                    this.a1 = -2.0 * cs;
                    this.a2 = 1.0 - alpha;
                    break;

                // BPF: H(s) = (s/Q) / (s^2 + s/Q + 1)  (constant 0 dB peak gain)
                case (int)FilterType.BpfConstantPeak:
                    this.b0 = alpha;
                    this.b1 = 0;
                    this.b2 = -alpha;
                    this.a0 = 1.0 + alpha;
                    this.a1 = -2.0 * cs;
                    this.a2 = 1.0 - alpha;
                    break;

                // notch: H(s) = (s^2 + 1) / (s^2 + s/Q + 1)
                case FILTER_NOTCH:
                    // Example with alpha 0.4755 and cs 0.3090: a0 ≈ 1.4755, so b0a0 = b2a0 ≈
                    // 0.678, b1a0 = a1a0 ≈ -0.419 and a2a0 ≈ 0.355.
                    this.b0 = 1;
                    this.b1 = -2 * cs;
                    this.b2 = 1;
                    this.a0 = 1 + alpha;
                    this.a1 = -2 * cs;
                    this.a2 = 1 - alpha;
                    break;

                // APF: H(s) = (s^2 - s/Q + 1) / (s^2 + s/Q + 1)
                case (int)FilterType.Apf:
                    this.b0 = 1 - alpha;
                    this.b1 = -2 * cs;
                    this.b2 = 1 + alpha;
                    this.a0 = 1 + alpha;
                    this.a1 = -2 * cs;
                    this.a2 = 1 - alpha;
                    break;

                // peakingEQ H(s) = (s^2 + s*(A/Q) + 1) / (s^2 + s/(A*Q) + 1)
                case (int)FilterType.PeakingEq:
                    this.b0 = 1 + alpha * A;
                    this.b1 = -2 * cs;
                    this.b2 = 1 - alpha * A;
                    this.a0 = 1 + alpha / A;
                    this.a1 = -2 * cs;
                    this.a2 = 1 - alpha / A;
                    break;

                // LowShelf: H(s) = A * (s^2 + (sqrt(A)/Q)*s + A)/(A*s^2 + (sqrt(A)/Q)*s + 1)
                case (int)FilterType.LowShelf:
                    // With S = 1 the A³ term is multiplied by 0, so beta = sn·sqrt(2A). beta is
                    // declared here and reused in the high-shelf case, because switch sections
                    // share one scope.
                    double beta = sn * Math.Sqrt(A * A * A * (1 / S - 1) + 2 * A);
                    this.b0 = A * ((A + 1) - (A - 1) * cs + beta);
                    this.b1 = 2 * A * ((A - 1) - (A + 1) * cs);
                    this.b2 = A * ((A + 1) - (A - 1) * cs - beta);
                    this.a0 = (A + 1) + (A - 1) * cs + beta;
                    this.a1 = -2 * ((A - 1) + (A + 1) * cs);
                    this.a2 = (A + 1) + (A - 1) * cs - beta;
                    break;

                // HighShelf: H(s) = A * (A*s^2 + (sqrt(A)/Q)*s + 1)/(s^2 + (sqrt(A)/Q)*s + A)
                case (int)FilterType.HighShelf:
                    beta = sn * Math.Sqrt(A * A * A * (1 / S - 1) + 2 * A);
                    this.b0 = A * ((A + 1) + (A - 1) * cs + beta);
                    this.b1 = -2 * A * ((A - 1) + (A + 1) * cs);
                    this.b2 = A * ((A + 1) + (A - 1) * cs - beta);
                    this.a0 = (A + 1) - (A - 1) * cs + beta;
                    this.a1 = 2 * ((A - 1) - (A + 1) * cs);
                    this.a2 = (A + 1) - (A - 1) * cs - beta;
                    break;
            }
            // This runs after every branch, and also for an unmatched type, where it divides the
            // unchanged raw values again.
            this.b0a0 = this.b0 / this.a0;
            this.b1a0 = this.b1 / this.a0;
            this.b2a0 = this.b2 / this.a0;
            this.a1a0 = this.a1 / this.a0;
            this.a2a0 = this.a2 / this.a0;
        }

        /// <summary>
        /// Hyperbolic sine built from Math.Exp; it is used only by the BW way of finding alpha.
        /// </summary>
        private double Sinh(double arg)
        {
            return (Math.Exp(arg) - Math.Exp(-arg)) / 2;
        }

        /// <summary>
        /// Filters the buffer with a Direct Form 1 implementation
        /// </summary>
        /// <param name="buffer">the samples to be filtered</param>
        /// <returns>the filtered samples</returns>
        public double[] Process(double[] buffer)
        {
            // Writes to a new array and leaves buffer unchanged. An empty buffer returns an empty
            // array and leaves the history as it was.
            int cnt = buffer.Length;
            double[] result = new double[cnt];
            for (int i = 0; i < cnt; i++)
            {
                // Each output uses the two previous inputs and outputs from the fields. The shifts
                // below must come after it, and the new input is stored last, once the old x_1_l
                // has moved to x_2_l.
                result[i] = this.b0a0 * buffer[i] + this.b1a0 * x_1_l + this.b2a0 * x_2_l - this.a1a0 * this.y_1_l - this.a2a0 * this.y_2_l;
                y_2_l = y_1_l;
                y_1_l = result[i];
                x_2_l = x_1_l;
                x_1_l = buffer[i];
            }
            return result;
        }

        /// <summary>
        /// Uses the same equation as Process but overwrites the list in place.
        /// </summary>
        public void ProcessEx(List<double> buffer)
        {
            for (int i = 0; i < buffer.Count; i++)
            {
                double result = this.b0a0 * buffer[i] + this.b1a0 * x_1_l + this.b2a0 * x_2_l - this.a1a0 * this.y_1_l - this.a2a0 * this.y_2_l;
                y_2_l = y_1_l;
                y_1_l = result;
                x_2_l = x_1_l;
                x_1_l = buffer[i];
                // Written last because x_1_l must take the input before buffer[i] is replaced by
                // the output.
                buffer[i] = result;
            }
        }

    }
}
