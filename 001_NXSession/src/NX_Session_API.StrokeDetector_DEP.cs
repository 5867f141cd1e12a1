/*
 * Detects rowing strokes in low-pass-filtered IMU X acceleration and describes each stroke with
 * GNSS speed resampled to 100 Hz. NX_Setup_DataArrays fills the four protected arrays that every
 * other step reads, so it runs first. Analyse chains the steps: rising crossings of a shifted
 * level give rough starts, which are moved to the unshifted zero crossing; each stroke then gets
 * its end, period, rate and GNSS indices; speed fits around the start drop strokes that fail a
 * slope test; and a backward search finds the preceding falling crossing. Every step changes the
 * same item objects, and only NX_StrokeEvent_FindCrossing replaces the list.
 */
using NXMathTools;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;



namespace NX_Session
{
    partial class NX_Session
    {
        private enum nxRegionSearchType
        {
            nxRisingX,
            nxFallingX
        }

        public enum RegionStateType
        {
            RS_NotYetDefined,
            RS_MetabolicEffort,
            RS_Coasting,
            RS_Error
        }

        //  S T R O K E   D E T E C T O R  (I N)
        //

        /// <summary>
        /// nb: this is for ROWING Detector....DEP
        /// </summary>
        public class NXBaseClass_StrokeDetector_DEP
        {
            public NX_Session nx_session { get; set; }

            /// <summary>
            /// Sample periods in seconds passed to the GNSS spline call: 0.05 s is 20 Hz and 0.01 s
            /// is 100 Hz.
            /// </summary>
            double gnssSamplePeriod_NX = 0.05;
            double gnssSamplePeriod_CubicSpline_100HZ = 0.01;

            /// <summary>
            /// GNSS time and speed on the 100 Hz grid, filled by NX_Setup_DataArrays and indexed by
            /// the closestIndex_GNSS_* fields of the items.
            /// </summary>
            protected double[] xData_GNSS_Time_100HZ = null;
            protected double[] yData_GNSS_Speed_100HZ = null;

            /// <summary>
            /// IMU times and filtered X acceleration; every closestIndex_IMU_* field of an item is
            /// an index into these.
            /// </summary>
            protected double[] xData_IMU_Time = null;
            protected double[] yData_IMU = null;


            public NXBaseClass_StrokeDetector_DEP()
            {
            }

            /// <summary>
            /// Reads raw IMU X acceleration with its times and low-pass filters it at the given
            /// cut-off, using the session's 100 Hz IMU period. It also fetches GNSS speed on the
            /// 100 Hz spline grid. Calling it again overwrites all four arrays, so events found
            /// earlier would then index new data.
            /// </summary>
            protected void NX_Setup_DataArrays(double _lowPassCutOff_IMU)
            {
                double[] yData_IMU_RAW = null;
                nx_session.Get_IMU_AccX_RAW(ref xData_IMU_Time, ref yData_IMU_RAW);
                nx_session.NX_Get_LPF_DataArray(_lowPassCutOff_IMU, nx_session.sampleTimePeriod_IMU_100Hz, yData_IMU_RAW, ref yData_IMU);

                nx_session.NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(gnssSamplePeriod_NX, gnssSamplePeriod_CubicSpline_100HZ, out xData_GNSS_Time_100HZ, out yData_GNSS_Speed_100HZ);
            }

            /// <summary>
            /// Finds rough stroke starts between two times. The filtered signal is shifted up by
            /// the magnitude of the mean of its non-positive samples in the window, and each rising
            /// zero crossing of the shifted signal becomes a new item. The list passed in is
            /// replaced, not appended to.
            /// </summary>
            public void NX_StrokeEvent_FindCrossing(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                int index1 = -1;
                int index2 = -1;
                // Both times map to the nearest IMU sample, and the loop below includes both
                // index1 and index2.
                nx_session.NX_FindClosest(timeStart, xData_IMU_Time, out index1);
                nx_session.NX_FindClosest(timeEnd, xData_IMU_Time, out index2);

                //  Quick generator to build cut level (Relative)
                int count_Positive = 0;
                int count_Negative = 0;
                double sum_Positive = 0.0;
                double sum_Negative = 0.0;
                double value = 0.0;
                for (int ii = index1; ii <= index2; ii++)
                {
                    value = yData_IMU[ii];
                    // Exact zeros are tallied as negative.
                    if (value > 0.0)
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

                double mean_Positive = sum_Positive / count_Positive;
                double mean_Negative = sum_Negative / count_Negative;
                // Example: non-positive samples -0.2 and -0.6 give a mean of -0.4 and a shift of
                // +0.4, so crossings fall where the original signal rises through -0.4.
                double meanDelta = mean_Negative * -1.0;


                // The whole array is shifted, not just the window, so crossing positions remain
                // valid indices into xData_IMU_Time and yData_IMU.
                List<double> adjustedDataArray = new List<double>();
                for (int ii = 0; ii < yData_IMU.Length; ii++)
                {
                    adjustedDataArray.Add(yData_IMU[ii] + meanDelta);
                }



                ThresholdDetector td1 = new ThresholdDetector();

                td1.DataPeriod = nx_session.sampleTimePeriod_IMU_100Hz;

                double[] xCrossings = null;
                enTDSlope[] slopes = null;


                td1.FindCrossing(adjustedDataArray.ToArray(), index1, index2, 0.0, out xCrossings, out slopes);

                strokeEventList = new List<NX_Stroke_EventDetector_Item>();

                //  Setup rough event detector.
                for (int ii = 0; ii < xCrossings.Length; ii++)
                {
                    // Falling crossings are ignored; only rising ones start an event.
                    if (slopes[ii] == enTDSlope.TDRising)
                    {
                        // For a positive position the cast drops the fraction, giving the sample
                        // at or before the crossing.
                        int index = (int)xCrossings[ii];

                        strokeEventList.Add(new NX_Stroke_EventDetector_Item()
                        {
                            time_IMU_Start = xData_IMU_Time[index],
                            closestIndex_IMU_Start = index,
                            closestIndex_IMU_FirstApprox = index
                        }
                        );
                    }
                }
            }

            /// <summary>
            /// Moves each rough start to where the unshifted signal rises through zero. The rough
            /// index is saved in closestIndex_IMU_FirstApprox; the search then steps back to the
            /// last negative sample and scans forward, up to the item's end index, for a
            /// non-positive sample followed by a non-negative one. The end index comes from
            /// NX_StrokeEvent_UpdateItem_Parameters, so that step must run first. If no pair is
            /// found, the start keeps its rough value.
            /// </summary>
            protected void NX_StrokeEvent_Tune_Forward_To_Zero(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                foreach (NX_Stroke_EventDetector_Item item in strokeEventList)
                {
                    item.closestIndex_IMU_FirstApprox = item.closestIndex_IMU_Start;


                    int idx = item.closestIndex_IMU_Start;
                    double y1 = yData_IMU[idx];
                    double y2 = 0.0;


                    // Steps back while samples are non-negative, so the forward scan starts below
                    // zero or at sample 0.
                    while (idx > 0 && yData_IMU[idx] >= 0)
                    {
                        idx--;
                    }

                    // Stopping before the end index keeps jj + 1 at most that index.
                    for (int jj = idx; jj < item.closestIndex_IMU_End; jj++)
                    {

                        y1 = yData_IMU[jj];
                        y2 = yData_IMU[jj + 1];

                        if (y1 <= 0 && y2 >= 0)
                        {

                            // A line through the two samples is asked for its time at zero;
                            // through (1.00 s, -0.2) and (1.01 s, 0.2) that time would be 1.005 s.
                            // The stored index is the sample at or below zero.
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
            /// For each item, walks back from the rough start (closestIndex_IMU_FirstApprox, set by
            /// the forward tuning) to the nearest falling crossing, where a non-negative sample
            /// precedes a non-positive one. On the way it records the most negative sample passed,
            /// and the interpolated crossing time gives the gap to the tuned start. Items with no
            /// such crossing after sample 0 keep their earlier values.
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


                        // The minimum starts at 0, so only negative samples are recorded; if none
                        // is passed, the index stays -1.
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

                            // Example: a tuned start of 2.30 s and a backward crossing at 1.95 s
                            // give 0.35 s. This uses time_IMU_Start, so the forward tuning must
                            // run first.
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
            /// For every item but the last, fits up to 20 GNSS speed samples from the start index
            /// onward and up to 20 before it, storing coefficient a of each fit. At 100 Hz, 20
            /// samples span 0.2 s. Both windows are clipped at the array ends, and the last item
            /// keeps whatever values it already had.
            /// </summary>
            protected void NX_StrokeEvent_Speed_VSlope_AtCatch(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                for (int ii =0; ii < strokeEventList.Count - 1; ii++)
                {
                    NX_Stroke_EventDetector_Item item = null;

                    item = strokeEventList[ii];

                    CurveFit csFit = new CurveFit();

                    List<double> xData = new List<double>();
                    List<double> yData = new List<double>();

                    // closestIndex_GNSS_Start_100HZ must already be set by
                    // NX_StrokeEvent_UpdateItem_Parameters.
                    int startIndex = item.closestIndex_GNSS_Start_100HZ;

                    int nSamples = 20;
                    for (int jj = startIndex; jj < System.Math.Min(startIndex + nSamples, xData_GNSS_Time_100HZ.Length); jj++)
                    {
                        xData.Add(xData_GNSS_Time_100HZ[jj]);
                        yData.Add(yData_GNSS_Speed_100HZ[jj]);
                    }

                    double a, b, c;
                    a = 0;
                    b = 0;
                    c = 0;

                    csFit.LeastSquaresFit(xData.ToArray(), yData.ToArray(), ref a, ref b, ref c);
                    item.gnssSpeedSlope_ForwardOf = a;

                    xData.Clear();
                    yData.Clear();

                    // This window ends before startIndex, so the two fits share no sample.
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
            /// Same two 20-sample fits as NX_StrokeEvent_Speed_VSlope_AtCatch, but over every item
            /// including the last.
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
                    a = 0;
                    b = 0;
                    c = 0;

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
            /// Sets the GNSS start indices first, because the speed fits that follow read them.
            /// </summary>
            protected void NX_StrokeEvent_TransformsUpdates(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);
                NX_StrokeEvent_Speed_VSlope_AtCatch(ref strokeEventList);
            }

            /// <summary>
            /// Links each item to the next. For every item but the last, it sets the item's number,
            /// its end index and time (from the next item's start sample), its period, its rate per
            /// minute, and its nearest GNSS start and end indices. The last item is not updated,
            /// and a list with fewer than two items is left unchanged.
            /// </summary>
            protected void NX_StrokeEvent_UpdateItem_Parameters(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                NX_Stroke_EventDetector_Item currentItem = null;
                for (int ii = 1; ii < strokeEventList.Count; ii++)
                {
                    currentItem = strokeEventList[ii - 1];

                    currentItem.TemporalEventNo = ii - 1;

                    currentItem.closestIndex_IMU_End = strokeEventList[ii].closestIndex_IMU_Start;
                    // The end time is the IMU sample time at the next start index, not the next
                    // item's interpolated start time.
                    currentItem.time_IMU_End = xData_IMU_Time[currentItem.closestIndex_IMU_End];

                    currentItem.EventPeriod = currentItem.time_IMU_End - currentItem.time_IMU_Start;
                    // Example: a 2.0 s period gives 30 per minute. A zero period gives infinity,
                    // because this is floating-point division.
                    currentItem.EventRate = 60 / currentItem.EventPeriod;

                    int index_gnss_start = 0;
                    nx_session.NX_FindClosest(currentItem.time_IMU_Start, xData_GNSS_Time_100HZ, out index_gnss_start);
                    currentItem.closestIndex_GNSS_Start_100HZ = index_gnss_start;

                    int index_gnss_end = 0;
                    nx_session.NX_FindClosest(currentItem.time_IMU_End, xData_GNSS_Time_100HZ, out index_gnss_end);
                    currentItem.closestIndex_GNSS_End_100HZ = index_gnss_end;

                }

            }

            /// <summary>
            /// For every item but the last, copies the end index, GNSS end index and interpolated
            /// end time from the next item, then derives period and rate. It fits 5 speed samples
            /// on each side of the GNSS start, averages speed over the event and near both ends,
            /// and counts and sums positive and non-positive IMU samples from start to end
            /// inclusive.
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

                    // Coefficient a of the left fit. The right fit below reuses the same CurveFit
                    // object and c.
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
                    // Mean speed over the whole event, then over 5 samples after its start and 5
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
            /// Removes each item except the last whose backward coefficient is above -1.0 while its
            /// forward coefficient is below 1.0, so an item survives if either test fails. Example:
            /// -0.5 and 0.3 remove the item, while -1.2 and 0.3 keep it. Items are gathered first
            /// and removed afterwards so the index loop does not skip shifted entries. The end
            /// fields of the neighbours stay as they were until a later update recomputes them.
            /// </summary>
            protected void NX_CheckForStroke_Errors_And_RemoveItems(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                List<NX_Stroke_EventDetector_Item> itemsToRemove = new List<NX_Stroke_EventDetector_Item>();
                NX_Stroke_EventDetector_Item currentEventItem = null;
                for (int ii = 0; ii < strokeEventList.Count - 1; ii++)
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

        /// <summary>
        /// Rowing detector whose inherited steps all work on the session passed in.
        /// </summary>
        public class NXStrokeDetector_Rowing_DEP : NXBaseClass_StrokeDetector_DEP
        {

            public NXStrokeDetector_Rowing_DEP(NX_Session _nx_session)
            {
                nx_session = _nx_session;
            }

            /// <summary>
            /// IMU : Acc.  Positive upwards.  Moving forward, decelaration brings acc negative.
            /// 
            /// </summary>
            public void Analyse(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {

                // Fills the shared arrays at the session's IMU cut-off; every later step reads
                // them. The second parameter update recomputes ends after the forward tuning moves
                // the starts, and the final update recomputes them after removal.
                NX_Setup_DataArrays(nx_session.lowPassCutOff_IMU);

                //Threshold detection.
                NX_StrokeEvent_FindCrossing(timeStart, timeEnd, ref strokeEventList);

                //  Update strokeEventList

                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);

                //Fine tune catch zero crossing:
                NX_StrokeEvent_Tune_Forward_To_Zero(ref strokeEventList);

                //  Update strokeEventList
                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);

                //GNSS Speed Analysis
                NX_StrokeEvent_Speed_VSlope_AtCatch(ref strokeEventList);

                //Test for Erros:
                NX_CheckForStroke_Errors_And_RemoveItems(ref strokeEventList);

                //Fine tune capture zero crossing:
                NX_StrokeEvent_Tune_Backward_To_Zero(ref strokeEventList);


                //  Update strokeEventList
                NX_StrokeEvent_TransformsUpdates(ref strokeEventList);

            }

            /// <summary>
            /// Runs a shorter chain on arrays left by an earlier NX_Setup_DataArrays call, since
            /// unlike Analyse it does not fill them itself. Parameters and slopes are recomputed
            /// after removal and before the backward search.
            /// </summary>
            private void NX_StrokeEvents_Get(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                //Threshold detection.
                NX_StrokeEvent_FindCrossing(timeStart, timeEnd, ref strokeEventList);

                NX_StrokeEvent_Tune_Forward_To_Zero(ref strokeEventList);
                NX_StrokeEvent_TransformsUpdates(ref strokeEventList);


                NX_CheckForStroke_Errors_And_RemoveItems(ref strokeEventList);
                NX_StrokeEvent_TransformsUpdates(ref strokeEventList);


                // The backward search starts from closestIndex_IMU_FirstApprox, which the forward
                // tuning at the top sets.
                NX_StrokeEvent_Tune_Backward_To_Zero(ref strokeEventList);


            }
        }
    }
}
