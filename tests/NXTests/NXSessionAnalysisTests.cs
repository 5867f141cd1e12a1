using NX_Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using NXSession = NX_Session.NX_Session;

namespace NXTests
{
    /// <summary>
    /// NX_Session's 100 Hz spline chunking and stroke tuning on plain arrays: short and long
    /// sessions, strokes at the very start and end of the data.
    /// </summary>
    public class NXSessionAnalysisTests
    {
        const BindingFlags nxAny = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static object NXCall(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, nxAny).Invoke(target, args);
        }

        static void NXSet(object target, string field, object value)
        {
            target.GetType().GetField(field, nxAny).SetValue(target, value);
        }

        /// <summary>
        /// A session of n GNSS samples at 20 Hz, as the spline methods read it, resampled to
        /// 100 Hz: the expected point count, each time after the one before.
        /// </summary>
        [Theory]
        [InlineData("NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_Doppler_Resample", 300, 1500)]
        [InlineData("NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_Doppler_Resample", 640, 3200)]
        [InlineData("NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost", 300, 1500)]
        [InlineData("NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost", 640, 3200)]
        [InlineData("NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost", 1251, 6255)]
        // Full 650-sample chunks 599 apart, 25 samples trimmed at each side; none fits in 500.
        [InlineData("Orig_NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost", 1220, 2995)]
        [InlineData("Orig_NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost", 500, 0)]
        // Two 600-sample chunks 599 apart, 599 intervals each.
        [InlineData("Get_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread", 1300, 5990)]
        public void Spline100HZ_GivesEachPointOnce_InTimeOrder(string method, int n, int expectedCount)
        {
            NXSession session = new NXSession("spline.nxdb");
            NXSet(session, "xData_GNSS_Time_RAW_Resampled", Enumerable.Range(0, n).Select(i => 1000.0 + i * 0.05).ToArray());
            NXSet(session, "yData_GNSS_Doppler_Speed_RAW_Resampled", Enumerable.Range(0, n).Select(i => 4.0 + Math.Sin(i * 0.01)).ToArray());

            object[] args = { 0.05, 0.01, null, null };
            NXCall(session, method, args);
            double[] time = (double[])args[2];
            Assert.Equal(expectedCount, time.Length);
            Assert.Equal(expectedCount, ((double[])args[3]).Length);
            for (int i = 1; i < time.Length; i++)
                Assert.True(time[i] > time[i - 1], "100 Hz time goes back at " + i);
        }

        /// <summary>
        /// 3 s of AccX at 100 Hz, a 1 Hz sine positive on samples 0-49, 100-149 and 200-249;
        /// rough stroke starts at 5 (all positive back to the first sample), 105 and 285 (the
        /// last, 5 samples before the end). GNSS speed at 100 Hz rises 2 m/s per second.
        /// </summary>
        static List<NX_Stroke_EventDetector_Item> NXSetup_Strokes(object detector)
        {
            NXSet(detector, "xData_IMU_Time", Enumerable.Range(0, 290).Select(i => 100.0 + i * 0.01).ToArray());
            NXSet(detector, "yData_IMU", Enumerable.Range(0, 290).Select(i => Math.Sin(2 * Math.PI * (i + 0.5) / 100)).ToArray());
            NXSet(detector, "xData_GNSS_Time_100HZ", Enumerable.Range(0, 290).Select(i => 100.0 + i * 0.01).ToArray());
            NXSet(detector, "yData_GNSS_Speed_100HZ", Enumerable.Range(0, 290).Select(i => 4.0 + 2.0 * i * 0.01).ToArray());
            return new[] { 5, 105, 285 }.Select(i => new NX_Stroke_EventDetector_Item
            {
                closestIndex_IMU_Start = i, closestIndex_IMU_FirstApprox = i,
                time_IMU_Start = 100.0 + i * 0.01, closestIndex_GNSS_Start_100HZ = i
            }).ToList();
        }

        /// <summary>
        /// Tuning strokes at the ends of the data: the first finds no crossing before the data's
        /// start and keeps its values; the middle one moves to the sine's rise at 0.995 s and its
        /// fall at 0.495 s; the speed slopes near the ends come from the samples there are.
        /// </summary>
        [Fact]
        public void StrokeTuning_AtTheDataEnds_KeepsToTheData()
        {
            NXSession session = new NXSession("strokes.nxdb");
            NXSession.NXStrokeDetector_Rowing rowing = new NXSession.NXStrokeDetector_Rowing(session);
            List<NX_Stroke_EventDetector_Item> strokes = NXSetup_Strokes(rowing);
            object[] args = { strokes };
            NXCall(rowing, "NX_StrokeEvent_Tune_Forward_To_Zero", args);
            NXCall(rowing, "NX_StrokeEvent_Tune_Backward_To_Zero", args);
            Assert.Equal(new[] { 5, 99, 285 }, strokes.Select(s => s.closestIndex_IMU_Start));
            Assert.Equal(100.995, strokes[1].time_IMU_Start, 3);
            Assert.Equal(100.495, strokes[1].time_IMU_NegativeToZero_Bwd, 3);
            Assert.Equal(102.495, strokes[2].time_IMU_NegativeToZero_Bwd, 3);
            NXCall(rowing, "NX_StrokeEvent_Speed_VSlope_AtCatch", 20, args[0]);
            foreach (NX_Stroke_EventDetector_Item s in strokes)
            {
                Assert.Equal(2.0, s.gnssSpeedSlope_BackwardOf, 6);
                Assert.Equal(2.0, s.gnssSpeedSlope_ForwardOf, 6);
            }

            NXSession.NXStrokeDetector_Rowing_DEP rowingDEP = new NXSession.NXStrokeDetector_Rowing_DEP(session);
            strokes = NXSetup_Strokes(rowingDEP);
            args = new object[] { strokes };
            NXCall(rowingDEP, "NX_StrokeEvent_Tune_Backward_To_Zero", args);
            Assert.Equal(100.495, strokes[1].time_IMU_NegativeToZero_Bwd, 3);
            NXCall(rowingDEP, "NX_StrokeEvent_Speed_VSlope_AtCatch", args);
            Assert.Equal(2.0, strokes[0].gnssSpeedSlope_BackwardOf, 6);
            Assert.Equal(2.0, strokes[1].gnssSpeedSlope_ForwardOf, 6);
        }
    }
}
