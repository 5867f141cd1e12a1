/*
 * Applies a second-order recursive low-pass or high-pass filter to a sample array, and for
 * zero-phase types runs it forward and then backward. Filter sets the type, derives the sampling
 * and design frequencies and checks their ratio. InternalFilter then stores the run's parameters
 * in fields, builds five coefficients in SetCoEff and runs FilterData, which extrapolates 20
 * points past each end so the recursion starts and ends on settled history. ReverseFilterData
 * starts from the forward post-pad output that FilterData leaves in fltPostPad. Because nsamples,
 * CoEff and fltPostPad are instance fields shared between these steps, one instance should not
 * filter two arrays at once.
 */
using System;

namespace NXMathTools
{
    public class ButterworthFilter
    {
        /// <summary>
        /// Length of the array being filtered, set by InternalFilter and read by both passes to
        /// find the last samples.
        /// </summary>
        private int nsamples;
        /// <summary>
        /// Sampling frequency in Hz, 1 / SamplePeriod.
        /// </summary>
        private double freq;
        /// <summary>
        /// Design cutoff in Hz, before the zero-phase division in SetCoEff.
        /// </summary>
        private double cutoff;
        /// <summary>
        /// Number of extrapolated points on each side of the data; the index constants 17, 18 and
        /// 19 below depend on it being 20.
        /// </summary>
        private const int pad = 20;

        private enDigFlt FFltType;
        public enDigFlt FltType
        {
            get { return FFltType; }
            set { FFltType = value; }
        }

        /// <summary>
        /// True only for the four LP types; None and every HP type give false.
        /// </summary>
        private bool IsLowPass()
        {
            bool result = false;
            switch (FltType)
            {
                case enDigFlt.LPCriticalDamped:
                case enDigFlt.LPZeroPhasedCD:
                case enDigFlt.LPButterWorth:
                case enDigFlt.LPZeroPhasedBW:
                    result = true;
                    break;
            }
            return result;
        }

        private double SumOfCoeff = 0;
        /// <summary>
        /// Recursion weights: [0], [1] and [2] multiply the current and two previous inputs, [3]
        /// and [4] the two previous outputs.
        /// </summary>
        private double[] CoEff = new double[6];
        /// <summary>
        /// Forward output over the post-pad, written by FilterData and then overwritten in place by
        /// ReverseFilterData.
        /// </summary>
        private double[] fltPostPad = new double[pad];
        /// <summary>
        /// AvSlope extrapolates the points before d[0] from the opening slope. Any other value
        /// places those points at d[0] itself.
        /// </summary>
        public enPrePaddingType PrePaddingState = enPrePaddingType.AvSlope;

        public ButterworthFilter()
            : base()
        {
            FltType = enDigFlt.None;
            freq = 0;
            cutoff = 0;
        }

        /// <summary>
        /// Builds the weights from the prewarped frequency Wd = tan(π·t / freq). Example for freq
        /// 100, LPButterWorth, cutoff 10: Wd ≈ 0.3249, wa ≈ 0.4595, and CoEff ≈ 0.0675, 0.1349,
        /// 0.0675, 1.1430, -0.4128. The input weights sum to 0.2698, equal to 1 - CoEff[3] -
        /// CoEff[4], so the gain at 0 Hz is 1.
        /// </summary>
        private void SetCoEff()
        {
            double wa;
            double t = cutoff;

            switch (FltType)
            {
                case enDigFlt.LPZeroPhasedCD:
                case enDigFlt.HPZeroPhasedCD:
                    // Zero-phase types divide the design cutoff by a per-family constant: 10 Hz
                    // becomes about 22.99 Hz for CD and 12.47 Hz for BW. IsRatioOK applies the
                    // same division, so the two must stay in step.
                    t = cutoff / .435;
                    break;
                case enDigFlt.LPZeroPhasedBW:
                case enDigFlt.HPZeroPhasedBW:
                    t = cutoff / .802;
                    break;
            }

            // Wd depends only on t / freq; the ratio above 3 demanded by IsRatioOK keeps the angle
            // below π/3, so Wd stays below about 1.732.
            double Wd = Math.Tan(Math.PI * (t / freq));

            switch (FltType)
            {
                case enDigFlt.LPButterWorth:
                case enDigFlt.HPButterWorth:
                case enDigFlt.LPZeroPhasedBW:
                case enDigFlt.HPZeroPhasedBW:
                    // Butterworth types use √2·Wd as the damping term; critically damped types and
                    // None use 2·Wd.
                    wa = Math.Sqrt(2) * Wd;
                    break;
                default:
                    wa = 2 * Wd;
                    break;
            }

            double wa2 = Wd * Wd;
            CoEff[0] = wa2 / (1 + wa + wa2);
            CoEff[1] = 2 * CoEff[0];
            CoEff[2] = CoEff[0];

            double d = 2 * CoEff[0] / wa2;
            CoEff[3] = -2 * CoEff[0] + d;
            CoEff[4] = 1 - 2 * CoEff[0] - d;

            switch (FltType)
            {
                case enDigFlt.HPCriticalDamped:
                case enDigFlt.HPZeroPhasedCD:
                case enDigFlt.HPButterWorth:
                case enDigFlt.HPZeroPhasedBW:
                    // Negating CoEff[1] makes the input weights c0 - 2c0 + c0 sum to zero, and
                    // CoEff[3] is negated with it.
                    CoEff[3] *= -1;
                    CoEff[1] *= -1;
                    break;
            }

            SumOfCoeff = CoEff[0] + CoEff[1] + CoEff[2] + CoEff[3] + CoEff[4];
        }

        /// <summary>
        /// Accepts only sampling-to-design ratios above 3. For example, 100 Hz with 10 Hz
        /// zero-phase BW gives 100 / 12.47 ≈ 8.0 and is accepted, while 100 Hz with 40 Hz plain
        /// gives 2.5 and is rejected.
        /// </summary>
        private bool IsRatioOK(double frq, double cut)
        {
            double t = cut;
            switch (FltType)
            {
                case enDigFlt.LPZeroPhasedCD:
                case enDigFlt.HPZeroPhasedCD:
                    t /= .435;
                    break;
                case enDigFlt.LPZeroPhasedBW:
                case enDigFlt.HPZeroPhasedBW:
                    t /= .802;
                    break;
                default:
                    break;
            }
            return (frq / t > 3.0);
        }

        /// <summary>
        /// Forward pass. It needs at least six samples, because the end-slope average reaches back
        /// to d[nsamples - 6] and the AvSlope start reads d[0] to d[4]. It writes flt and leaves
        /// the post-pad output in fltPostPad for ReverseFilterData.
        /// </summary>
        private void FilterData(double[] d, ref double[] flt)
        {
            int i = 0;
            int n = 5;
            double dif = 0;

            // Averages the first four differences. For d = 0, 1, 2, 3, 4 this gives 4 / 4 = 1.
            if (PrePaddingState == enPrePaddingType.AvSlope)
            {
                for (i = 0; i < n - 1; i++)
                    dif += d[i + 1] - d[i];
                dif /= n - 1;
            }
            else
            {
                dif = 0;
            }


            double[] fltPrePad = new double[pad];
            double[] fltPostPadData = new double[pad];

            // pre-padd filter
            fltPrePad[19] = d[0] - dif;
            // Index 19 is the point just before d[0]; each earlier point lies dif below the next.
            for (i = 18; i >= 0; i--)
                fltPrePad[i] = fltPrePad[i + 1] - dif;

            // dif is reset so the end slope starts from zero. The post-pad always uses the
            // averaged slope, whatever PrePaddingState holds.
            dif = 0;
            // Averages the four differences ending at d[nsamples - 2]. Each post-pad point lies
            // dif beyond the previous one, starting from the last sample.
            for (i = n; i > 1; i--)
                dif += d[nsamples - 1 - i + 1] - d[nsamples - 1 - i];
            dif = dif / (n - 1);
            fltPostPadData[0] = d[nsamples - 1] + dif;
            for (i = 1; i < pad; i++)
                fltPostPadData[i] = fltPostPadData[i - 1] + dif;

            // pre-Pad
            double[] fltPreFiltered = new double[pad];
            // Runs the filter over the pre-pad so that flt[0] and flt[1] start from settled
            // history. The first two entries have no history of their own and take the pad's
            // level times the filter's gain at 0 Hz: 1 for low-pass, 0 for high-pass.
            double gain = (CoEff[0] + CoEff[1] + CoEff[2]) / (1 - CoEff[3] - CoEff[4]);
            fltPreFiltered[0] = gain * fltPrePad[0];
            fltPreFiltered[1] = gain * fltPrePad[1];

            for (i = 2; i < pad; i++)
            {
                fltPreFiltered[i] =
                    CoEff[0] * fltPrePad[i] +
                    CoEff[1] * fltPrePad[i - 1] +
                    CoEff[2] * fltPrePad[i - 2] +
                    CoEff[3] * fltPreFiltered[i - 1] +
                    CoEff[4] * fltPreFiltered[i - 2];
            }

            // First Point
            flt[0] =
                CoEff[0] * d[0] +
                CoEff[1] * fltPrePad[19] +
                CoEff[2] * fltPrePad[18] +
                CoEff[3] * fltPreFiltered[19] +
                CoEff[4] * fltPreFiltered[18];

            // Second Point
            flt[1] =
                CoEff[0] * d[1] +
                CoEff[1] * d[0] +
                CoEff[2] * fltPrePad[19] +
                CoEff[3] * flt[0] +
                CoEff[4] * fltPreFiltered[19];

            // Filter Data
            for (i = 2; i < nsamples; i++)
            {
                // Each output mixes the current and two previous inputs with the two previous
                // outputs.
                flt[i] =
                    CoEff[0] * d[i] +
                    CoEff[1] * d[i - 1] +
                    CoEff[2] * d[i - 2] +
                    CoEff[3] * flt[i - 1] +
                    CoEff[4] * flt[i - 2];
            }

            // Post Pad
            fltPostPad = new double[pad];
            // Continues the recursion into the extrapolated tail; the first two points still draw
            // on the last real inputs and outputs.
            fltPostPad[0] =
                CoEff[0] * fltPostPadData[0] +
                CoEff[1] * d[nsamples - 1] +
                CoEff[2] * d[nsamples - 2] +
                CoEff[3] * flt[nsamples - 1] +
                CoEff[4] * flt[nsamples - 2];

            fltPostPad[1] =
                CoEff[0] * fltPostPadData[1] +
                CoEff[1] * fltPostPadData[0] +
                CoEff[2] * d[nsamples - 1] +
                CoEff[3] * fltPostPad[0] +
                CoEff[4] * flt[nsamples - 1];

            for (i = 2; i < pad; i++)
            {
                fltPostPad[i] =
                    CoEff[0] * fltPostPadData[i] +
                    CoEff[1] * fltPostPadData[i - 1] +
                    CoEff[2] * fltPostPadData[i - 2] +
                    CoEff[3] * fltPostPad[i - 1] +
                    CoEff[4] * fltPostPad[i - 2];
            }
        }

        /// <summary>
        /// Runs the same recursion from the far end of the post-pad back to flt[0], seeding its two
        /// previous outputs with the forward values at pad indices 19 and 18. fltpost holds the new
        /// output in [0] and the two previous outputs in [1] and [2].
        /// </summary>
        private void ReverseFilterData(ref double[] flt)
        {
            double[] fltpost = new double[3];

            fltpost[2] = fltPostPad[19];
            fltpost[1] = fltPostPad[18];
            for (int i = 17; i >= 0; i--)
            {
                fltpost[0] =
                    CoEff[0] * fltPostPad[i] +
                    CoEff[1] * fltPostPad[i + 1] +
                    CoEff[2] * fltPostPad[i + 2] +
                    CoEff[3] * fltpost[1] +
                    CoEff[4] * fltpost[2];

                // Each backward output is written two places behind the one being computed. Index
                // i + 2 is no longer needed as an input once step i is done, so the forward value
                // there can be overwritten in place.
                fltPostPad[i + 2] = fltpost[2];
                fltpost[2] = fltpost[1];
                fltpost[1] = fltpost[0];
            }

            // Last 1 sample
            fltpost[0] =
                CoEff[0] * flt[nsamples - 1] +
                CoEff[1] * fltPostPad[0] +
                CoEff[2] * fltPostPad[1] +
                CoEff[3] * fltpost[1] +
                CoEff[4] * fltpost[2];

            fltPostPad[1] = fltpost[2];
            fltpost[2] = fltpost[1];
            fltpost[1] = fltpost[0];

            // Last 2 sample
            fltpost[0] =
                CoEff[0] * flt[nsamples - 2] +
                CoEff[1] * flt[nsamples - 1] +
                CoEff[2] * fltPostPad[0] +
                CoEff[3] * fltpost[1] +
                CoEff[4] * fltpost[2];

            fltpost[2] = fltpost[1];
            fltpost[1] = fltpost[0];


            // Uses the same delayed in-place write as the pad loop. When it ends, fltpost[2] and
            // [1] hold the backward outputs for positions 1 and 0, which the last two lines store.
            for (int i = nsamples - 3; i >= 0; i--)
            {
                fltpost[0] =
                    CoEff[0] * flt[i] +
                    CoEff[1] * flt[i + 1] +
                    CoEff[2] * flt[i + 2] +
                    CoEff[3] * fltpost[1] +
                    CoEff[4] * fltpost[2];

                flt[i + 2] = fltpost[2];
                fltpost[2] = fltpost[1];
                fltpost[1] = fltpost[0];
            }

            flt[1] = fltpost[2];
            flt[0] = fltpost[1];
        }

        /// <summary>
        /// The fields must be set before SetCoEff, which reads cutoff, freq and FltType, and the
        /// coefficients must exist before FilterData. flt is replaced by a new array the length of
        /// data.
        /// </summary>
        private void InternalFilter(double[] data, ref double[] flt, double frq, double cut)
        {
            nsamples = data.Length;
            cutoff = cut;
            freq = frq;

            SetCoEff();
            flt = new double[data.Length];

            FilterData(data, ref flt);

            // Only the four zero-phase types get the backward pass; the others return the forward
            // output unchanged.
            switch (FltType)
            {
                case enDigFlt.LPZeroPhasedBW:
                case enDigFlt.LPZeroPhasedCD:
                case enDigFlt.HPZeroPhasedCD:
                case enDigFlt.HPZeroPhasedBW:
                    ReverseFilterData(ref flt);
                    break;
            }
        }

        /// <summary>
        /// SamplePeriod is in seconds. High-pass types design at 1 / (2.5 * SamplePeriod) -
        /// CutOffFreq; for example T = 0.01 s with 5 Hz gives 40 - 5 = 35 Hz, and the ratio check
        /// runs on that design frequency. Every other type, including None, gets critically damped
        /// low-pass coefficients. If the ratio check fails, flt is null.
        /// </summary>
        public void Filter(double[] data, out double[] flt,
            double SamplePeriod, double CutOffFreq,
            enDigFlt digflt)
        {
            flt = null;
            double _Freq = 0;
            double _CutOffFreq = 0;

            // FltType is set first because IsRatioOK and SetCoEff read it; it keeps this value
            // after the call.
            FltType = digflt;

            switch (digflt)
            {
                case enDigFlt.HPCriticalDamped:
                case enDigFlt.HPZeroPhasedCD:
                case enDigFlt.HPButterWorth:
                case enDigFlt.HPZeroPhasedBW:

                    // _Freq is the sampling rate, for example T = 0.01 s gives 100 Hz.
                    _Freq = 1 / SamplePeriod;
                    _CutOffFreq = 1 / (2.5 * SamplePeriod) - CutOffFreq;

                    if (IsRatioOK(_Freq, _CutOffFreq))
                        InternalFilter(data, ref flt, _Freq, _CutOffFreq);
                    break;

                default:
                    _Freq = 1 / SamplePeriod;
                    if (IsRatioOK(_Freq, CutOffFreq))
                        InternalFilter(data, ref flt, _Freq, CutOffFreq);
                    break;
            }
        }
    }
}
