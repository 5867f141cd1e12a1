/*
 * Holds sport-neutral stroke detection steps that refine and describe rough events, which a
 * subclass produces by overriding NX_StrokeEvent_FindCrossing (empty here). NX_Setup_DataArrays
 * fills the IMU and 100 Hz GNSS arrays that all other methods read. Compared with the rowing
 * steps, forward tuning searches a quarter of the mean event spacing rather than up to the event
 * end, and the speed fits take their sample count as a parameter. Numbering, GNSS mapping, speed
 * fits and the error check here cover every item, the last one included.
 */
using System.Collections.Generic;
using System.Linq;

using NXMathTools;

namespace NX_Session
{
    partial class NX_Session
    {
        //   B A S E   C L A S S  (O U T)
        //
        public partial class NXBaseClass_StrokeDetector
        {
            /// <summary>
            /// Loads raw IMU X acceleration filtered at the given cut-off, plus GNSS speed on the
            /// 100 Hz spline grid; call it before any other step.
            /// </summary>
            protected void NX_Setup_DataArrays(double _lowPassCutOff_IMU)
            {
                double[] yData_IMU_RAW = null;
                nx_session.Get_IMU_AccX_RAW(ref xData_IMU_Time, ref yData_IMU_RAW);
                nx_session.NX_Get_LPF_DataArray(_lowPassCutOff_IMU, nx_session.sampleTimePeriod_IMU_100Hz, yData_IMU_RAW, ref yData_IMU);

                nx_session.NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(gnssSamplePeriod_NX, gnssSamplePeriod_CubicSpline_100HZ, out xData_GNSS_Time_100HZ, out yData_GNSS_Speed_100HZ);
            }

            //  V I R T U A L  D E F I N I T I O N S
            //
            //  Replace these with your specific Sport functional definitions.
            //
            public virtual void NX_StrokeEvent_FindCrossing(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
            }



            /// <summary>
            /// Returns the integer mean gap, in IMU samples, between consecutive start indices.
            /// Example: starts at 100, 300 and 520 give gaps of 200 and 220, so the result is 420 /
            /// 2 = 210. With fewer than two items there is no gap and the result is 0.
            /// </summary>
            protected void NX_Get_MeanSampleCount_Between_Events(ref List<NX_Stroke_EventDetector_Item> strokeEventList, out int meanSampleCount)
            {
                int eventCount = 0;

                List<int> lSampleCount = new List<int>();

                int sampleCount;
                for (int ii = 0; ii < strokeEventList.Count - 1; ii++)
                {
                    sampleCount = strokeEventList[ii + 1].closestIndex_IMU_Start - strokeEventList[ii].closestIndex_IMU_Start;
                    lSampleCount.Add(sampleCount);
                    eventCount++;
                }

                int sum = lSampleCount.Sum();

                // Integer division drops the fraction: gaps of 200 and 201 give 200.
                meanSampleCount = eventCount > 0 ? sum / eventCount : 0;
            }

            /// <summary>
            /// Moves each rough start to the nearest rising zero crossing of the filtered signal,
            /// searching forward from the last negative sample at or before it. The search span is
            /// a quarter of the mean event spacing, so no end indices are needed. An item with no
            /// crossing in that span keeps its rough start.
            /// </summary>
            protected void NX_StrokeEvent_Tune_Forward_To_Zero(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {


                int meanSampleCount = 0;
                NX_Get_MeanSampleCount_Between_Events(ref strokeEventList, out meanSampleCount);

                // Example: a mean of 210 samples gives a span of 52. With one event the mean is 0,
                // the span is empty and no start moves.
                int searchWidth = meanSampleCount / 4;

                for (int ii = 0; ii < strokeEventList.Count; ii++)
                {
                    NX_Stroke_EventDetector_Item item = null;

                    item = strokeEventList[ii];

                    item.closestIndex_IMU_FirstApprox = item.closestIndex_IMU_Start;


                    int idx = item.closestIndex_IMU_Start;
                    double y1 = yData_IMU[idx];
                    double y2 = 0.0;


                    // Steps back to the last negative sample, so the upward crossing is searched
                    // from below zero, or from the first sample when none lies before it.
                    while (idx > 0 && yData_IMU[idx] >= 0)
                    {
                        idx--;
                    }

                    // Capping at one before the last index keeps jj + 1 inside the array.
                    int limit = System.Math.Min(idx + searchWidth, yData_IMU.Length - 1);

                    for (int jj = idx; jj < limit; jj++)
                    {

                        y1 = yData_IMU[jj];
                        y2 = yData_IMU[jj + 1];

                        if (y1 <= 0 && y2 >= 0)
                        {

                            // A two-point line is asked for its time at zero; the stored index is
                            // the sample at or below zero.
                            CurveFit linFit = new CurveFit();

                            double[] xLocal = new double[] { xData_IMU_Time[jj], xData_IMU_Time[jj + 1] };
                            double[] yLocal = new double[] { y1, y2 };

                            double coeff_a = 0; double coeff_b = 0; double coeff_c = 0;

                            linFit.LeastSquaresFit(xLocal, yLocal, ref coeff_a, ref coeff_b, ref coeff_c);

                            double xValue = linFit.InverseLSFInterpolate(0.0);

                            item.closestIndex_IMU_Start = jj;
                            item.time_IMU_Start = xValue;

                            break;
                        }

                    }

                }

            }

            /// <summary>
            /// For each event, walks backward from the rough start to the nearest falling crossing
            /// (non-negative sample before a non-positive one). On the way it records the most
            /// negative acceleration. An event with no such crossing after the first sample keeps
            /// its values.
            /// </summary>
            protected void NX_StrokeEvent_Tune_Backward_To_Zero(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                double minAccelerationValue = 0.0;
                int minAccelerartionValueIndex = -1;

                foreach (NX_Stroke_EventDetector_Item item in strokeEventList)
                {
                    // Reset for each item so one event's minimum does not carry into the next.
                    minAccelerationValue = 0.0;
                    minAccelerartionValueIndex = -1;


                    int idx = item.closestIndex_IMU_FirstApprox;

                    // Stops at sample 1, since each step compares idx with idx - 1.
                    while (idx > 0)
                    {
                        double y1 = yData_IMU[idx];
                        double y2 = yData_IMU[idx - 1];


                        // The minimum starts at 0, so only negative samples are kept; if none is
                        // passed, the index stays -1.
                        if (minAccelerationValue > y1)
                        {
                            minAccelerationValue = y1;
                            minAccelerartionValueIndex = idx;
                        }

                        if (y2 >= 0 && y1 <= 0)
                        {
                            CurveFit linFit = new CurveFit();

                            double[] xLocal = new double[] { xData_IMU_Time[idx - 1], xData_IMU_Time[idx] };
                            double[] yLocal = new double[] { y2, y1 };

                            double coeff_a = 0; double coeff_b = 0; double coeff_c = 0;

                            linFit.LeastSquaresFit(xLocal, yLocal, ref coeff_a, ref coeff_b, ref coeff_c);

                            double xValue = linFit.InverseLSFInterpolate(0.0);


                            item.closestIndex_IMU_NegativeToZero_Bwd = idx;
                            item.time_IMU_NegativeToZero_Bwd = xValue;

                            // Uses the tuned start time, so the forward tuning must run first.
                            // Example: a start of 2.30 s and a crossing at 1.95 s give 0.35 s.
                            item.time_IMU_HullActiveRecoveryPeriod = item.time_IMU_Start - item.time_IMU_NegativeToZero_Bwd;

                            item.minAccelerationValue = minAccelerationValue;
                            item.minAccelerartionValueIndex = minAccelerartionValueIndex;

                            break;
                        }

                        idx--;
                    }
                }
            }

            /// <summary>
            /// Fits a line to nSamples of 100 Hz speed after the GNSS start and to nSamples before
            /// it, and stores coefficient a of each fit as the slope. Example: 20 samples cover 0.2
            /// s on each side. Near either end of the arrays a fit takes the samples there are.
            /// </summary>
            protected virtual void NX_StrokeEvent_Speed_VSlope_AtCatch(int nSamples, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                // Unlike the rowing version, the last item is included.
                for (int ii = 0; ii < strokeEventList.Count; ii++)
                {
                    NX_Stroke_EventDetector_Item item = null;

                    item = strokeEventList[ii];

                    CurveFit csFit = new CurveFit();

                    List<double> xData = new List<double>();
                    List<double> yData = new List<double>();

                    // Needs closestIndex_GNSS_Start_100HZ from
                    // NX_StrokeEvent_UpdateItem_Parameters.
                    int startIndex = item.closestIndex_GNSS_Start_100HZ;

                    for (int jj = startIndex; jj < System.Math.Min(startIndex + nSamples, xData_GNSS_Time_100HZ.Length); jj++)
                    {
                        xData.Add(xData_GNSS_Time_100HZ[jj]);
                        yData.Add(yData_GNSS_Speed_100HZ[jj]);
                    }

                    double a, b, c;
                    a = 0; b = 0; c = 0;

                    csFit.LeastSquaresFit(xData.ToArray(), yData.ToArray(), ref a, ref b, ref c);
                    item.gnssSpeedSlope_ForwardOf = a;

                    xData.Clear();
                    yData.Clear();

                    // This window ends before startIndex, so the two windows share no sample; at
                    // startIndex 0 it is empty.
                    for (int jj = System.Math.Max(startIndex - nSamples, 0); jj < startIndex; jj++)
                    {
                        xData.Add(xData_GNSS_Time_100HZ[jj]);
                        yData.Add(yData_GNSS_Speed_100HZ[jj]);
                    }
                    csFit.LeastSquaresFit(xData.ToArray(), yData.ToArray(), ref a, ref b, ref c);
                    item.gnssSpeedSlope_BackwardOf = a;

                }
            }


            /// <summary>
            /// Same as the virtual version, with nSamples fixed at 20.
            /// </summary>
            protected void DEP_NX_StrokeEvent_Speed_VSlope_AtCatch(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                foreach (NX_Stroke_EventDetector_Item item in strokeEventList)
                {

                    CurveFit csFit = new CurveFit();

                    List<double> xData = new List<double>();
                    List<double> yData = new List<double>();

                    int startIndex = item.closestIndex_GNSS_Start_100HZ;

                    int nSamples = 20;
                    for (int ii = startIndex; ii < System.Math.Min(startIndex + nSamples, xData_GNSS_Time_100HZ.Length); ii++)
                    {
                        xData.Add(xData_GNSS_Time_100HZ[ii]);
                        yData.Add(yData_GNSS_Speed_100HZ[ii]);
                    }

                    double a, b, c;
                    a = 0; b = 0; c = 0;

                    csFit.LeastSquaresFit(xData.ToArray(), yData.ToArray(), ref a, ref b, ref c);
                    item.gnssSpeedSlope_ForwardOf = a;

                    xData.Clear();
                    yData.Clear();

                    for (int ii = System.Math.Max(startIndex - nSamples, 0); ii < startIndex; ii++)
                    {
                        xData.Add(xData_GNSS_Time_100HZ[ii]);
                        yData.Add(yData_GNSS_Speed_100HZ[ii]);
                    }
                    csFit.LeastSquaresFit(xData.ToArray(), yData.ToArray(), ref a, ref b, ref c);
                    item.gnssSpeedSlope_BackwardOf = a;

                }
            }

            /// <summary>
            /// Numbers every item by its position and maps its start time to the nearest 100 Hz
            /// GNSS index. Run it once the starts are final and before the speed fits, which read
            /// that index.
            /// </summary>
            protected void NX_StrokeEvent_UpdateItem_Parameters(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                NX_Stroke_EventDetector_Item currentItem = null;
                for (int ii = 0; ii < strokeEventList.Count; ii++)
                {
                    currentItem = strokeEventList[ii];

                    currentItem.TemporalEventNo = ii;

                    int index_gnss_closest = 0;
                    nx_session.NX_FindClosest(currentItem.time_IMU_Start, xData_GNSS_Time_100HZ, out index_gnss_closest);
                    currentItem.closestIndex_GNSS_Start_100HZ = index_gnss_closest;

                }

            }

            /// <summary>
            /// For every item but the last, takes the end indices and end time from the next item,
            /// then derives period and rate per minute. It fits 5 speed samples on each side of the
            /// GNSS start, computes mean speeds over the event and near both ends, and counts and
            /// sums positive and non-positive IMU samples from start to end inclusive. Because the
            /// ends come from the next item, run it after any removal.
            /// </summary>
            protected void DEP_NX_StrokeEvent_TransformsUpdates(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                NX_Stroke_EventDetector_Item currentItem = null;
                NX_Stroke_EventDetector_Item nextItem = null;
                for (int ii = 0; ii < strokeEventList.Count - 1; ii++)
                {
                    currentItem = strokeEventList[ii];
                    nextItem = strokeEventList[ii + 1];

                    currentItem.closestIndex_IMU_End = nextItem.closestIndex_IMU_Start;
                    currentItem.closestIndex_GNSS_End_100HZ = nextItem.closestIndex_GNSS_Start_100HZ;

                    currentItem.time_IMU_End = nextItem.time_IMU_Start;

                    currentItem.EventPeriod = currentItem.time_IMU_End - currentItem.time_IMU_Start;

                    // Example: a 2.5 s period gives 24 per minute.
                    currentItem.EventRate = 60 / currentItem.EventPeriod;

                    CurveFit linFit = new CurveFit();

                    
                    int nSamples = 5;

                    List<double> xData = new List<double>();
                    List<double> yData = new List<double>();

                    for (int jj = System.Math.Max(currentItem.closestIndex_GNSS_Start_100HZ - nSamples, 0); jj < currentItem.closestIndex_GNSS_Start_100HZ; jj++)
                    {
                        xData.Add(xData_GNSS_Time_100HZ[jj]);
                        yData.Add(yData_GNSS_Speed_100HZ[jj]);

                    }

                    double a = 0; double b = 0; double c = 0;

                    linFit.LeastSquaresFit(xData.ToArray(), yData.ToArray(), ref a, ref b, ref c);

                    currentItem.slopLeftOfStart = a;

                    List<double> x2Data = new List<double>();
                    List<double> y2Data = new List<double>();

                    for (int jj = currentItem.closestIndex_GNSS_Start_100HZ; jj < System.Math.Min(currentItem.closestIndex_GNSS_Start_100HZ + nSamples, xData_GNSS_Time_100HZ.Length); jj++)
                    {
                        x2Data.Add(xData_GNSS_Time_100HZ[jj]);
                        y2Data.Add(yData_GNSS_Speed_100HZ[jj]);
                    }
                    double a2 = 0; double b2 = 0;
                    linFit.LeastSquaresFit(x2Data.ToArray(), y2Data.ToArray(), ref a2, ref b2, ref c);

                    currentItem.slopRightOfStart = a2;


                    //Mean speed
                    NXStats statsPack = new NXStats();
                    // Mean over the whole event, then over the 5 samples after its start and the 5
                    // before its end.
                    double meanSpeed = statsPack.Mean(yData_GNSS_Speed_100HZ, currentItem.closestIndex_GNSS_Start_100HZ, currentItem.closestIndex_GNSS_End_100HZ);
                    currentItem.meanSpeed = meanSpeed;

                    int nSamples_Start = 5;
                    double meanSpeed_Start = statsPack.Mean(yData_GNSS_Speed_100HZ, currentItem.closestIndex_GNSS_Start_100HZ, currentItem.closestIndex_GNSS_Start_100HZ + nSamples_Start);
                    currentItem.meanSpeed_Start = meanSpeed_Start;

                    int nSamples_End = 5;
                    double meanSpeed_End = statsPack.Mean(yData_GNSS_Speed_100HZ, currentItem.closestIndex_GNSS_End_100HZ - nSamples_End, currentItem.closestIndex_GNSS_End_100HZ);
                    currentItem.meanSpeed_End = meanSpeed_End;


                    int count_Positive = 0;
                    int count_Negative = 0;
                    double sum_Positive = 0;
                    double sum_Negative = 0;
                    double value = 0;
                    for (int jj = currentItem.closestIndex_IMU_Start; jj <= currentItem.closestIndex_IMU_End; jj++)
                    {
                        value = yData_IMU[jj];

                        // Zero samples go into the negative tally.
                        if (value > 0)
                        {
                            count_Positive++;
                            sum_Positive += value;
                        }
                        else
                        {
                            count_Negative++;
                            sum_Negative += value;
                        }
                    }

                    currentItem.countIMU_Positive = count_Positive;
                    currentItem.countIMU_Negative = count_Negative;
                    currentItem.sumIMU_Positive = sum_Positive;
                    currentItem.sumIMU_Negative = sum_Negative;

                }
            }

            /// <summary>
            /// Removes every item whose backward coefficient is above -1.0 while its forward
            /// coefficient is below 1.0; meeting either bound keeps it. Example: -0.5 and 0.3
            /// remove the item, while 0.2 and 1.4 keep it. Items are gathered and removed after the
            /// loop so the indices do not shift beneath it.
            /// </summary>
            protected void NX_CheckForStroke_Errors_And_RemoveItems(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                List<NX_Stroke_EventDetector_Item> itemsToRemove = new List<NX_Stroke_EventDetector_Item>();
                NX_Stroke_EventDetector_Item currentEventItem = null;
                for (int ii = 0; ii < strokeEventList.Count; ii++)
                {
                    currentEventItem = strokeEventList[ii];

                    double backwardOfCapture = currentEventItem.gnssSpeedSlope_BackwardOf;
                    double forwardOfCatch = currentEventItem.gnssSpeedSlope_ForwardOf;

                    if (backwardOfCapture > -1.0 && forwardOfCatch < 1.0)
                    {
                        itemsToRemove.Add(strokeEventList[ii]);
                    }
                }

                foreach (NX_Stroke_EventDetector_Item item in itemsToRemove)
                {
                    strokeEventList.Remove(item);
                }
            }

        }
    }
}
