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
    /// NX_Session's 100 Hz spline chunking on plain arrays: short and long sessions.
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
    }
}
