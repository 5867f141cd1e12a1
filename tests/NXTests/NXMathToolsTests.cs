/*
 * Checks the 004 maths library: Butterworth and critically damped filters, curve fits, the DFT and
 * its inverse, ECEF and Vincenty position vectors, haversine distance, statistics, threshold and
 * slope detection, and numerical integration. Most tests feed a synthetic signal from
 * NXMaths.WaveGenerator or a formula with a known result and compare against values worked by
 * hand. The filter tests also cover the ratio check that gives a null output for settings it
 * rejects, the zero-phase edge pads, and filters that start settled on a constant. Each test
 * builds its own objects, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NXMathTools;
using Xunit;

namespace NXTests
{
    /// <summary>
    /// 004_NXMathTools: one test per job with the check values of the notes, then the mended slips
    /// (zero-phase edges, inverse DFT scale and signs, Geo2Ecef lat/lon, NXStats.Min's range,
    /// DspIntegrate's weight, SlopeDetector's backward index) and the branches the jobs rest on.
    /// </summary>
    public class NXMathToolsTests
    {
        /// <summary>
        /// A sine with samplesPerSec × seconds samples; for 2 s at 100 Hz that is 200. The 1 Hz
        /// case below shows a peak power of 1.
        /// </summary>
        private static double[] NXSine(double hz, int seconds, int samplesPerSec)
        {
            return new NXMaths().WaveGenerator(NXMaths.WaveType.Sin, hz, 0, seconds, samplesPerSec);
        }

        [Fact]
        public void Filter_ButterworthLowPass_HalvesPowerAtCutoff()
        {
            double[] flt;
            // A 10 Hz sine at 100 Hz sampling through a low-pass cut at 10 Hz.
            new ButterworthFilter().Filter(NXSine(10, 2, 100), out flt, 0.01, 10, enDigFlt.LPButterWorth);

            Assert.Equal(200, flt.Length);
            // Skips the first second of start-up; a peak of 0.7071 = 1/√2 means half the power
            // passes at the cut-off.
            Assert.Equal(0.7071, flt.Skip(100).Max(v => Math.Abs(v)), 3);
        }

        [Fact]
        public void Filter_RatioCheck_ZeroPhasedCriticalDampedFailsAt20HzCut3_ButterworthPasses()
        {
            // 100 samples around 3 with a slow sine on top, at 0.05 s per sample (20 Hz).
            double[] speed = Enumerable.Range(0, 100).Select(i => 3.0 + Math.Sin(i * 0.2)).ToArray();
            ButterworthFilter bwf = new ButterworthFilter();

            double[] fltCD;
            bwf.Filter(speed, out fltCD, 0.05, 3.0, enDigFlt.LPZeroPhasedCD);
            double[] fltBW;
            bwf.Filter(speed, out fltBW, 0.05, 3.0, enDigFlt.LPZeroPhasedBW);

            // A rejected setting comes back as a null array, not an exception.
            Assert.Null(fltCD);
            Assert.Equal(speed.Length, fltBW.Length);
        }

        [Theory]
        [InlineData(5.0, false)]
        [InlineData(30.0, true)]
        public void Filter_RatioCheck_HighPassZeroPhasedCDRunsOnItsDesignFrequency(double cutOff, bool passes)
        {
            // At 100 Hz the high-pass designs at 40 Hz - cutOff, raised by 1 / .435 for zero phase.
            double[] flt;
            // Worked: 40 − 5 = 35 Hz, divided by 0.435 gives about 80.5 Hz, which fails; 40 − 30 =
            // 10 Hz gives about 23.0 Hz, which passes.
            new ButterworthFilter().Filter(NXSine(20, 2, 100), out flt, 0.01, cutOff, enDigFlt.HPZeroPhasedCD);

            Assert.Equal(passes, flt != null);
            if (passes)
                Assert.All(flt, v => Assert.InRange(v, -2.0, 2.0));
        }

        [Fact]
        public void Filter_ZeroPhased_EdgesAreForwardPlusBackwardPass()
        {
            // The pads continue the ramp, so forward plus backward pass give it back nearly as it is,
            // edges included.
            double[] ramp = Enumerable.Range(0, 60).Select(i => 10 + 0.5 * i).ToArray();
            double[] flt;
            // The ramp runs from 10 to 39.5 in 60 samples; sample 30 is 25.
            new ButterworthFilter().Filter(ramp, out flt, 0.01, 5, enDigFlt.LPZeroPhasedBW);

            // The first and last samples stay within about 0.003 of the ramp, which shows the pads
            // carry the slope on at both ends.
            Assert.Equal(10.0030, flt[0], 3);
            Assert.Equal(10.5028, flt[1], 3);
            Assert.Equal(25.0000, flt[30], 3);
            Assert.Equal(38.9971, flt[58], 3);
            Assert.Equal(39.4993, flt[59], 3);
        }

        [Theory]
        [InlineData(enDigFlt.LPZeroPhasedBW, 0.01, 5.0, 100.0)]
        [InlineData(enDigFlt.LPZeroPhasedCD, 0.01, 5.0, 100.0)]
        [InlineData(enDigFlt.LPZeroPhasedBW, 0.05, 0.1, 100.0)]
        [InlineData(enDigFlt.HPButterWorth, 0.01, 38.0, 0.0)]
        [InlineData(enDigFlt.HPZeroPhasedBW, 0.01, 38.0, 0.0)]
        public void Filter_ConstantOffset_SettledFromTheFirstSample(enDigFlt type, double samplePeriod, double cutOff, double expected)
        {
            double[] flt;
            // 200 samples that are all 100: low-pass filters must give 100 throughout and
            // high-pass filters 0, with no start-up swing.
            new ButterworthFilter().Filter(Enumerable.Repeat(100.0, 200).ToArray(), out flt, samplePeriod, cutOff, type);

            Assert.All(flt, v => Assert.Equal(expected, v, 6));
        }

        [Fact]
        public void LeastSquaresFit_Line()
        {
            double slope = 0, intercept = 0, r = 0;
            // The points lie on y = 2x + 1, so slope 2, intercept 1 and r = 1.
            new CurveFit().LeastSquaresFit(new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 5, 7 }, ref slope, ref intercept, ref r);

            Assert.Equal(2.0, slope, 9);
            Assert.Equal(1.0, intercept, 9);
            Assert.Equal(1.0, r, 9);
        }

        [Fact]
        public void PolynomialCurveFit_2ndOrder_Quadratic()
        {
            double[] x = { -2, -1, 0, 1, 2, 3 };
            double[] y = x.Select(v => v * v + 2 * v + 1).ToArray();
            double a0 = 0, a1 = 0, a2 = 0;
            // y = (x + 1)², so a0 = 1, a1 = 2, a2 = 1.
            new NXMaths.PolynomialCurveFit_2ndOrder().Get_CoEfficients(x, y, ref a0, ref a1, ref a2);

            Assert.Equal(1.0, a0, 9);
            Assert.Equal(2.0, a1, 9);
            Assert.Equal(1.0, a2, 9);
        }

        [Fact]
        public void DFT_AutoPowerSpectrum_UnitSinePeaksAt1Hz()
        {
            DFTCorrelation dft = new DFTCorrelation();
            // 2 s at 100 Hz gives bins 0.5 Hz apart, and 1 Hz lies on a bin.
            dft.DFT(NXSine(1, 2, 100), 2.0, 100);

            double[] power = dft.AutoPowerSpectrum();
            double[] hz = dft.AutoPowerSpectrum_XAxisFrequencies();
            int peak = Array.IndexOf(power, power.Max());

            Assert.Equal(1.0, hz[peak], 9);
            // The spectrum is scaled so that a unit sine gives a power of 1 in its bin.
            Assert.Equal(1.0, power[peak], 6);
        }

        [Fact]
        public void InverseDFT_RebuildsASignalOfTheDFTsOwnBins_WithSignsAndPhase()
        {
            // 5, 12 and 7 Hz are whole multiples of the 0.5 Hz bin spacing, so nothing leaks
            // between bins; the negative cosine and the 1 rad phase check signs and phase.
            double[] signal = Enumerable.Range(0, 200).Select(k => k * 0.01)
                .Select(t => 0.8 * Math.Sin(2 * Math.PI * 5 * t) - 0.5 * Math.Cos(2 * Math.PI * 12 * t) + 0.3 * Math.Sin(2 * Math.PI * 7 * t + 1)).ToArray();
            DFTCorrelation dft = new DFTCorrelation();
            dft.DFT(signal, 2.0, 100);

            double[] rebuilt = dft.InverseDFT();

            Assert.Equal(200, rebuilt.Length);
            for (int k = 0; k < 200; k++)
                Assert.Equal(signal[k], rebuilt[k], 6);
        }

        [Fact]
        public void ECEF_ConversionAndDistances_BothConvertersAgree()
        {
            // On the equator at zero height, x is the WGS-84 semi-major axis, 6378137 m.
            var equator = EarthCenteredEarthFixed.ECEFConverter_Precision.Convert(0, 0, 0);
            Assert.Equal(6378137.0, equator.x, 6);
            Assert.Equal(0.0, equator.y, 6);
            Assert.Equal(0.0, equator.z, 6);

            var p0 = EarthCenteredEarthFixed.ECEFConverter_Precision.Convert(51.5, -0.1, 0);
            var p1 = EarthCenteredEarthFixed.ECEFConverter_Precision.Convert(51.6, 0.2, 10);
            // Straight-line distance between the two ECEF points.
            double chord = Math.Sqrt((p1.x - p0.x) * (p1.x - p0.x) + (p1.y - p0.y) * (p1.y - p0.y) + (p1.z - p0.z) * (p1.z - p0.z));

            double high = new NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS().NX_GetDistance(51.5, -0.1, 0, 51.6, 0.2, 10);
            double welvavel = new NX_GNSS_ECEF_WELVAVEL_CONVERTER_CLASS().NX_GetDistance(51.5, -0.1, 0, 51.6, 0.2, 10);

            // Both converters give the chord through the Earth, not a distance along the surface.
            Assert.Equal(chord, high, 6);
            Assert.Equal(high, welvavel, 6);
        }

        [Fact]
        public void PositionVectors_ECEFHighPrecisionMatchVincenty_AndOdometerSumsTheSteps()
        {
            // Six points stepping 0.0002° in latitude and 0.0003° in longitude from the origin.
            double[] lat = Enumerable.Range(0, 6).Select(i => 51.5 + 0.0002 * i).ToArray();
            double[] lon = Enumerable.Range(0, 6).Select(i => -0.1 + 0.0003 * i).ToArray();
            double[] alt = new double[6];
            NX_GNSS_Build_PositionVector_Methods pvm = new NX_GNSS_Build_PositionVector_Methods();
            List<double> ns = null, ew = null, xy = null, vNs = null, vEw = null, vXy = null;

            // The origin is the first point, so index 0 is zero distance.
            pvm.NX_Build_PositionVectos_X_Y_XY_ECEF_HIGH_PRECISION_CONVERTER(0, 6, 51.5, -0.1, 0, lat, lon, alt, ref ns, ref ew, ref xy);
            pvm.NX_Build_PositionVectos_FromOrigin_ToCoordinateLocaton_VINCENTY_ELLIPSOID(0, 6, 51.5, -0.1, lat, lon, ref vNs, ref vEw, ref vXy);
            double[] odo = null;
            pvm.NX_Get_Builds_Odometer_From_XYData_Arrays(0, 6, ew.ToArray(), ns.ToArray(), ref odo);

            // Worked: 5 steps give 0.001° north, about 111 m, and 0.0015° east, about 104 m at
            // 51.5°; together about 152 m.
            Assert.InRange(xy[5], 100, 200);
            for (int i = 0; i < 6; i++)
            {
                // ECEF and Vincenty agree to the centimetre over these short spans.
                Assert.Equal(vXy[i], xy[i], 2);
                Assert.Equal(vEw[i], ew[i], 2);
                Assert.Equal(vNs[i], ns[i], 2);
            }
            // The points lie nearly on one line, so the summed steps match the straight distance
            // from the origin.
            Assert.Equal(xy[5], odo[5], 2);
        }

        [Fact]
        public void Haversine_OneDegreeOfLongitudeOnTheEquator()
        {
            // 2π × 6371 / 360 ≈ 111.195, so the result is in kilometres and matches a 6371 km
            // radius.
            Assert.Equal(111.195, new NX_Haversine().GetDistance(0, 0, 0, 1), 3);
        }

        [Fact]
        public void NXStats_MeanVarStdMaxMin()
        {
            // Mean 5; deviations −2, 4, −4, 2, 0 square to 40, and 40 / (5 − 1) = 10, the sample
            // variance.
            double[] data = { 3, 9, 1, 7, 5 };
            NXStats nxs = new NXStats();

            int maxIdx, minIdx;
            // Range 0 to 4 for Max and 0 to 5 for Min; the results are 9 at index 1 and 1 at index
            // 2.
            double max = nxs.Max(0, 4, data, out maxIdx);
            double min = nxs.Min(0, 5, data, out minIdx);

            Assert.Equal(5.0, nxs.Mean(data));
            Assert.Equal(10.0, nxs.Var(data), 9);
            Assert.Equal(Math.Sqrt(10.0), nxs.Std(data), 9);
            Assert.Equal((9.0, 1), (max, maxIdx));
            Assert.Equal((1.0, 2), (min, minIdx));
            // A value before Start does not compete.
            min = nxs.Min(2, 5, new double[] { -5, 3, 2, 1, 4, 6 }, out minIdx);
            // Among indices 2 on, the smallest is 1, at index 3, while the −5 at index 0 is
            // ignored.
            Assert.Equal((1.0, 3), (min, minIdx));
        }

        [Fact]
        public void ThresholdDetector_FindCrossing_BothSlopes_AndNoneOnFlatData()
        {
            double[] sine = NXSine(1, 2, 100);
            ThresholdDetector td = new ThresholdDetector();
            td.DataPeriod = 0.01;

            double[] crossings;
            enTDSlope[] slopes;
            // A 1 Hz unit sine at 100 Hz crosses zero at samples 50, 100 and 150; sample 0 starts
            // at zero and is not counted.
            bool found = td.FindCrossing(sine, 0, sine.Length, 0.0, out crossings, out slopes);

            Assert.True(found);
            Assert.Equal(new double[] { 50, 100, 150 }, crossings);
            Assert.Equal(new[] { enTDSlope.TDFalling, enTDSlope.TDRising, enTDSlope.TDFalling }, slopes);

            found = td.FindCrossing(new double[100], 0, 100, 0.0, out crossings, out slopes);
            Assert.False(found);
            // With no crossing, the arrays come back null, not empty.
            Assert.Null(crossings);
        }

        [Fact]
        public void SlopeDetector_Detect_FindsWhereTheRiseBegins()
        {
            // Speed falling to a minimum at sample 30, then rising; settings as 001 uses them.
            double[] speed = Enumerable.Range(0, 60).Select(i => 1.0 + 0.1 * Math.Abs(i - 30)).ToArray();
            SlopeDetector sd = new SlopeDetector();
            sd.DataPeriod = 0.05;
            // Threshold 0, so any rising slope counts.
            sd.SlopeThreshold = 0.0;

            int idx = -1;
            // Searches forward from sample 10 for the first rising window.
            bool found = sd.Detect(speed, 10, ref idx, enTDSlope.TDRising, enTDDirection.Forwards);

            Assert.True(found);
            // The minimum is at 30, so the rise begins at 31.
            Assert.Equal(31, idx);

            // Backwards, each window ends at i: a rise that ends at sample 100 is found there.
            double[] rise = Enumerable.Range(0, 200).Select(i => (double)Math.Min(i, 100)).ToArray();
            sd.DataPeriod = 1.0;
            sd.SlopeThreshold = 0.5;
            // Slope 1 per sample, above 0.5, until sample 100; searching back from 150 finds the
            // end of the rise.
            found = sd.Detect(rise, 150, ref idx, enTDSlope.TDRising, enTDDirection.Backwards);

            Assert.True(found);
            Assert.Equal(100, idx);
        }

        [Theory]
        [InlineData(enTDDirection.Forwards, 0.0, false)]
        [InlineData(enTDDirection.Backwards, 0.0, false)]
        [InlineData(enTDDirection.Forwards, 0.5, false)]
        [InlineData(enTDDirection.Backwards, 0.5, false)]
        [InlineData(enTDDirection.Forwards, -2.0, true)]
        [InlineData(enTDDirection.Backwards, -2.0, true)]
        public void SlopeDetector_Falling_NeedsASlopeBelowMinusTheThreshold(enTDDirection direction, double step, bool falling)
        {
            // Default settings: 8 points, period 1, threshold 1.
            double[] data = Enumerable.Range(0, 40).Select(i => 5 + step * i).ToArray();
            int idx = -1;
            // Forwards starts at the first sample and backwards at the last, so each direction
            // sees the whole series.
            bool found = new SlopeDetector().Detect(data, direction == enTDDirection.Forwards ? 0 : 39, ref idx, enTDSlope.TDFalling, direction);

            // Only the −2 slope is below −1; flat and rising data never count as falling.
            Assert.Equal(falling, found);
        }

        [Fact]
        public void Integration_Simpson_XSquared()
        {
            NXMaths nxm = new NXMaths();
            double result = 0;
            // Samples of x² at step 1: the integral over 0 to 4 is 64/3 ≈ 21.333, which Simpson's
            // rule gives exactly for a quadratic.
            nxm.Integrate_SimpsonsOneThird_Rule(new double[] { 0, 1, 4, 9, 16 }, 0, 4, 1.0, ref result);

            double a01 = 0, a12 = 0, a23 = 0;
            // x² integrated over 0-1, 1-2 and 2-3 gives 1/3, 7/3 and 19/3.
            nxm.Integrate_Composite_Simpsons_Rule(1.0, 0, 1, 4, 9, ref a01, ref a12, ref a23);

            // A constant 2 over 1 s.
            double dspTotal = 0;
            double[] dspRunning = null;
            // 101 samples from 0 to 100 make 100 steps of 0.01 s, so 1 s × 2 = 2.
            nxm.DspIntegrate(Enumerable.Repeat(2.0, 101).ToArray(), 0, 100, 0.01, ref dspTotal, ref dspRunning);

            Assert.Equal(21.333, result, 3);
            Assert.Equal(1 / 3.0, a01, 9);
            Assert.Equal(7 / 3.0, a12, 9);
            Assert.Equal(19 / 3.0, a23, 9);
            Assert.Equal(2.0, dspTotal, 9);
        }
    }
}
