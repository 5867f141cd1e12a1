/*
 * Finds stroke events in the IMU forward-acceleration trace and measures each one. Each stroke
 * starts at a rising zero crossing and ends at the next one. Its times are matched to indices in a
 * 100 Hz GNSS speed series, and it gets a period, a rate, mean speeds, speed slopes and sums of
 * positive and negative acceleration. Later passes refine or trim the list: one walks back to the
 * earlier downward crossing, others drop events shorter than 0.5 s, merge a short middle event
 * into the one before it, or remove events whose speed slopes fail set limits. The session methods
 * that need samples fetch the IMU and GNSS arrays again each time, and take the list by ref; the
 * crossing-based ones replace it outright. The nested types hold spline regions, turn
 * latitude/longitude offsets into signed east-west and north-south distances, record paddle
 * regions, and run the kayak and rowing detection sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NX_Session
{
    public partial class NX_Session
    {
        /// <summary>
        /// For each event, walks backward from closestIndex_IMU_FirstApprox to the nearest earlier
        /// pair where sample i-1 is at or above zero and sample i is at or below it. It
        /// interpolates the time of that crossing and stores it, along with the gap up to
        /// time_IMU_Start and the most negative sample seen on the way.
        /// closestIndex_IMU_FirstApprox must already be set, as NX_StrokeEvent_Translate_AccX_YData
        /// and the detector FindCrossing overrides do.
        /// </summary>
        private void NX_StrokeEvent_Tune_Backward_To_Zero(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            //IMU Data
            double[] xData_IMU = null;
            double[] yData_IMU = null;
            NXGet_IMU_AccX(ref xData_IMU, ref yData_IMU);

            double minAccelerationValue = 0;
            // Declared outside the loop, so it carries from one stroke to the next. A stroke whose
            // walk meets no sample below zero records the index left by an earlier stroke, or -1
            // for the first stroke.
            int minAccelerartionValueIndex = -1;
            foreach (NX_Stroke_EventDetector_Item strokeEventItem in strokeEventList)
            {
                // Reset for each stroke, and starting at 0 means only samples below zero can
                // become the minimum. A walk that sees no negative value before the crossing
                // stores 0.
                minAccelerationValue = 0;
                // The walk stops at index 1, so i-1 never goes below 0; a stroke with no crossing
                // before it keeps its fields unset.
                int i = strokeEventItem.closestIndex_IMU_FirstApprox;
                do
                {
                    double y_Backward = yData_IMU[i];
                    double y_BackwardMinusOne = yData_IMU[i - 1];

                    // Keeps the most negative value met during the walk. For walked samples -0.2,
                    // -0.5, -0.1 followed by the crossing, the stored minimum is -0.5 at the index
                    // of that sample.
                    if (minAccelerationValue > y_Backward)
                    {
                        minAccelerationValue = y_Backward;
                        minAccelerartionValueIndex = i;
                    }
                    //WE ARE PASSING THROUGH THE 0 POINT POINT
                    //so need to interpolate to find the zero point
                    if ((y_BackwardMinusOne >= 0) && (y_Backward <= 0))
                    {
                        //find where the y reaches 0 using the points above and below 0
                        NXMathTools.CurveFit cf = new NXMathTools.CurveFit();
                        // Fits a line through the two samples on either side of zero and reads off
                        // the time where it reaches 0. For points (10.00, 0.3) and (10.01, -0.1),
                        // the line reaches zero at 10.0075 s.
                        double[] xD = new double[] { xData_IMU[i - 1], xData_IMU[i] };
                        double[] yD = new double[] { y_BackwardMinusOne, y_Backward };
                        double mC = 0, qC = 0, r = 0;
                        cf.LeastSquaresFit(xD, yD, ref mC, ref qC, ref r);
                        double interpolatedAccelrationX_is_zero = cf.InverseLSFInterpolate(0);

                        strokeEventItem.closestIndex_IMU_NegativeToZero_Bwd = i;
                        strokeEventItem.time_IMU_NegativeToZero_Bwd = interpolatedAccelrationX_is_zero;

                        // Positive when the backward crossing comes before the stroke start. For
                        // example, start 10.50 and crossing 10.0075 give 0.4925 s.
                        strokeEventItem.time_IMU_HullActiveRecoveryPeriod = strokeEventItem.time_IMU_Start - strokeEventItem.time_IMU_NegativeToZero_Bwd;

                        strokeEventItem.minAccelerationValue = minAccelerationValue;
                        strokeEventItem.minAccelerartionValueIndex = minAccelerartionValueIndex;

                        // Stops at the first crossing met going backward, so the one nearest the
                        // start is used and no earlier crossing overwrites it.
                        break;
                    }
                    i--;
                } while (i > 0);
            }
        }

        /// <summary>
        /// Shifts the whole acceleration series up by the size of its mean non-positive value
        /// inside the window. It then takes rising zero crossings of the shifted data as stroke
        /// starts, so events begin where the raw signal rises through minus that mean. Each event's
        /// end is set to the next event's start, the last event is dropped, and both times are
        /// mapped to GNSS indices. The list passed in is replaced.
        /// </summary>
        private void NX_StrokeEvent_Translate_AccX_YData(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            //IMU Data
            double[] xData_IMU = null;
            double[] yData_IMU = null;
            NXGet_IMU_AccX(ref xData_IMU, ref yData_IMU);

            //Find IMU closest index
            int idxStart = -1;
            int idxEnd = -1;
            NX_FindClosest(timeStart, xData_IMU, out idxStart);
            NX_FindClosest(timeEnd, xData_IMU, out idxEnd);

            //Check the sums of the values Both Positive and Negative
            int y_Pos_Count = 0, y_Neg_Count = 0;
            // Zero counts as negative, because the test is y > 0. For window samples 1, 3, -2, -4,
            // 0: two positives sum to 4, and three non-positives sum to -6.
            double sum_y_Pos = 0, sum_y_Neg = 0;
            double y = 0;
            for (int i = idxStart; i <= idxEnd; i++)
            {
                y = yData_IMU[i];
                if (y > 0)
                {
                    y_Pos_Count++;
                    sum_y_Pos += y;
                }
                else
                {
                    y_Neg_Count++;
                    sum_y_Neg += y;
                }
            }
            double valueScale_Y_Pos = sum_y_Pos / y_Pos_Count;
            // Continuing the example, the mean of the non-positives is -6/3 = -2, so scaleFactor_Y
            // is 2. With no sample at or below zero in the window this is 0.0/0, which is NaN, and
            // NaN then spreads into every shifted sample.
            double valueScale_Y_Neg = sum_y_Neg / y_Neg_Count;
            double scaleFactor_Y = valueScale_Y_Neg * -1;

            //Y Points Translated
            List<double> yData_ScaledDataList = new List<double>();
            for (int i = 0; i < yData_IMU.Length; i++)
            {
                // The shift is applied to the full series, not just the window, so the shifted
                // indices stay aligned with xData_IMU. The example samples become 3, 5, 0, -2, 2.
                yData_ScaledDataList.Add((yData_IMU[i] + scaleFactor_Y));
            }

            //Zero Crossing Analysis
            NXMathTools.ThresholdDetector td = new NXMathTools.ThresholdDetector();
            // FindCrossing searches only indices idxStart..idxEnd for crossings of level 0 and
            // returns estimates along with a rising or falling flag for each.
            td.DataPeriod = sampleTimePeriod_IMU_100Hz;
            double[] estTimes = null;
            NXMathTools.enTDSlope[] xEst_DecreasingOrIncreasing = null;
            td.FindCrossing(yData_ScaledDataList.ToArray(), 
                            idxStart, 
                            idxEnd, 
                            0, 
                            out estTimes, 
                            out xEst_DecreasingOrIncreasing);

            //Create the Event List
            strokeEventList = new List<NX_Stroke_EventDetector_Item>();
            for (int i = 0; i < estTimes.Length; i++)
            {
                // The estimate is used directly as a sample index. The cast drops any fraction, so
                // 152.7 becomes index 152.
                int idx_Est = (int)estTimes[i];

                // Only rising crossings start an event; falling crossings are ignored.
                if(xEst_DecreasingOrIncreasing[i] == NXMathTools.enTDSlope.TDRising)
                {
                    strokeEventList.Add(new NX_Stroke_EventDetector_Item()
                    {
                        time_IMU_Start = xData_IMU[idx_Est],
                        closestIndex_IMU_Start = idx_Est,
                        closestIndex_IMU_FirstApprox = idx_Est,
                    });
                }
            }
            // Links each event to the next one. For starts at indices 100, 180 and 265, the first
            // two events become 100–180 and 180–265 and are numbered 0 and 1. The third has no
            // following start, so it gets no end and no number.
            for (int k = 1; k < strokeEventList.Count; k++)
            {
                int idx = strokeEventList[k].closestIndex_IMU_Start;
                strokeEventList[k - 1].closestIndex_IMU_End = idx;
                strokeEventList[k - 1].time_IMU_End = xData_IMU[idx];
                strokeEventList[k - 1].TemporalEventNo = k - 1;
            }
            if (strokeEventList.Count > 0)
            {
                // Drops that last, unfinished event. A single crossing therefore leaves the list
                // empty.
                strokeEventList.RemoveAt(strokeEventList.Count - 1);
            }

            //Time and Speed GNSS
            double[] xData_GNSS_Time_100HZ = null;
            double[] yData_GNSS_Speed_100HZ = null;
            // GNSS samples every 0.05 s (20 Hz) are requested resampled to 0.01 s (100 Hz), giving
            // the time and speed arrays that the indices below point into.
            double gnssSamplePeriod_NX = 0.05;
            double gnssSamplePeriod_CubicSpline_100HZ = 0.01;
            NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(gnssSamplePeriod_NX, gnssSamplePeriod_CubicSpline_100HZ, out xData_GNSS_Time_100HZ, out yData_GNSS_Speed_100HZ);

            //Update the Start and End to GNSS here
            foreach (NX_Stroke_EventDetector_Item item in strokeEventList)
            {
                //closestIndex_GNSS_Start_100HZ
                int idx_GNSS_Start = -1;
                int idx_GNSS_End = -1;
                double start_GNSS = item.time_IMU_Start;
                double end_GNSS = item.time_IMU_End;
                item.EventPeriod = end_GNSS - start_GNSS;
                // Strokes per minute. A 2.4 s period gives 60 / 2.4 = 25. A zero period gives
                // infinity under double division.
                item.EventRate = 60 / item.EventPeriod;
                // IMU times are looked up directly in the GNSS time array, so the two series must
                // share the same time scale for these indices to line up.
                NX_FindClosest(start_GNSS, xData_GNSS_Time_100HZ, out idx_GNSS_Start);
                NX_FindClosest(end_GNSS, xData_GNSS_Time_100HZ, out idx_GNSS_End);
                item.closestIndex_GNSS_Start_100HZ = idx_GNSS_Start;
                item.closestIndex_GNSS_End_100HZ = idx_GNSS_End;
            }
        }

        /// <summary>
        /// Relinks each event to the next one in both IMU and GNSS indices, and recomputes period
        /// and rate. It then fits speed slopes on five GNSS samples before and after the start,
        /// takes mean speeds, and sums positive and negative IMU samples over the event. The loop
        /// stops before the final event, which is left unchanged.
        /// </summary>
        private void NX_StrokeEvent_TransformsUpdates(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            //IMU Data
            double[] xData_IMU = null;
            double[] yData_IMU = null;
            NXGet_IMU_AccX(ref xData_IMU, ref yData_IMU);

            //Time and Speed GNSS
            double[] xData_GNSS_Time_100HZ = null;
            double[] yData_GNSS_Speed_100HZ = null;
            double gnssSamplePeriod_NX = 0.05;
            double gnssSamplePeriod_CubicSpline_100HZ = 0.01;
            NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(gnssSamplePeriod_NX, gnssSamplePeriod_CubicSpline_100HZ, out xData_GNSS_Time_100HZ, out yData_GNSS_Speed_100HZ);

            NX_Stroke_EventDetector_Item item = null; 
            NX_Stroke_EventDetector_Item item_next = null;
            //Now Update the MAIN Index from IMU to GNSS
            for (int i = 0;i < strokeEventList.Count - 1;i++)
            {
                item = strokeEventList[i];
                item_next = strokeEventList[i + 1];
                item.closestIndex_IMU_End = item_next.closestIndex_IMU_Start;
                item.closestIndex_GNSS_End_100HZ = item_next.closestIndex_GNSS_Start_100HZ;
                item.time_IMU_End = item_next.time_IMU_Start;
                item.EventPeriod = item.time_IMU_End - item.time_IMU_Start;
                item.EventRate = 60 / item.EventPeriod;

                NXMathTools.CurveFit cf = new NXMathTools.CurveFit();
                // Five samples at 100 Hz span 0.05 s. The left window covers indices
                // start-5..start-1 and the right window covers start..start+4. The start index
                // must be at least 5 and start+4 must lie inside the arrays, or the index throws.
                int nbrCount = 5;
                //L.H.S
                List<double> lbTimeList = new List<double>();
                List<double> lbSpeedList = new List<double>();
                int count_LB = 0;
                for (int z= item.closestIndex_GNSS_Start_100HZ - nbrCount;z < item.closestIndex_GNSS_Start_100HZ;z++)
                {
                    lbTimeList.Add(xData_GNSS_Time_100HZ[z]);
                    lbSpeedList.Add(yData_GNSS_Speed_100HZ[z]);
                }

                //left side
                double mLB = 0, qLB = 0, rLB = 0;
                cf.LeastSquaresFit(lbTimeList.ToArray(), lbSpeedList.ToArray(), ref mLB, ref qLB, ref rLB);
                // The slope of speed against time just before the start. Only the slope is stored;
                // the intercept and r are not.
                item.slopLeftOfStart = mLB;

                //Right hand size
                List<double> rbTimeList = new List<double>();
                List<double> rbSpeedList = new List<double>();
                count_LB = 0;
                for (int n = item.closestIndex_GNSS_Start_100HZ; n < item.closestIndex_GNSS_Start_100HZ + nbrCount; n++)
                {
                    rbTimeList.Add(xData_GNSS_Time_100HZ[n]);
                    rbSpeedList.Add(yData_GNSS_Speed_100HZ[n]);
                }
                double mRB = 0, qRB = 0;
                cf.LeastSquaresFit(rbTimeList.ToArray(), rbSpeedList.ToArray(), ref mRB, ref qRB, ref rLB);
                item.slopRightOfStart = mRB;

                //Rower or Paddler Mean Speed 
                NXMathTools.NXStats stats = new NXMathTools.NXStats();
                // Mean speed over the GNSS index range from the event's start to its end.
                double mean = stats.Mean(yData_GNSS_Speed_100HZ, item.closestIndex_GNSS_Start_100HZ, item.closestIndex_GNSS_End_100HZ);
                item.meanSpeed = mean;
                int leftRightMeanCount = 5;
                // Short means near the start and near the end of the event, each taken over a
                // five-index span. They are compared in NX_CheckForStrokeMerge to see whether
                // speed rises or falls through a stroke.
                double mean_start = stats.Mean(yData_GNSS_Speed_100HZ, item.closestIndex_GNSS_Start_100HZ, item.closestIndex_GNSS_Start_100HZ + leftRightMeanCount);
                item.meanSpeed_Start = mean_start;
                double mean_end = stats.Mean(yData_GNSS_Speed_100HZ, item.closestIndex_GNSS_End_100HZ - leftRightMeanCount, item.closestIndex_GNSS_End_100HZ);
                item.meanSpeed_End = mean_end;

                //FIND THE RATIO of numbers gathered below the X axis and those above
                int count_Positive_IMU = 0;
                int count_Negative_IMU = 0;
                double sum_Positive_IMU = 0;
                double sum_Negative_IMU = 0;
                double act_y = 0;
                // The range includes both ends, so the shared boundary sample is counted in this
                // event and in the next. Samples equal to zero fall into the negative tally.
                for (int z = item.closestIndex_IMU_Start; z <= item.closestIndex_IMU_End; z++)
                {
                    act_y = yData_IMU[z];
                    if (act_y > 0)
                    {
                        count_Positive_IMU++;
                        sum_Positive_IMU += act_y;
                    }
                    else
                    {
                        count_Negative_IMU++;
                        sum_Negative_IMU += act_y;
                    }
                }
                item.countIMU_Positive = count_Positive_IMU;
                item.countIMU_Negative = count_Negative_IMU;
                item.sumIMU_Positive = sum_Positive_IMU;
                item.sumIMU_Negative = sum_Negative_IMU;
            }

        }
        /// <summary>
        /// Removes every event shorter than 0.5 s, i.e. any rate above 120 strokes per minute.
        /// Matches are gathered first and removed afterwards, so the index loop never runs over a
        /// list that is shrinking.
        /// </summary>
        private void NX_CheckForStroke_HighHZ_Error_And_RemoveItem(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            List<NX_Stroke_EventDetector_Item> list = new List<NX_Stroke_EventDetector_Item>();
            NX_Stroke_EventDetector_Item item = null;
            for (int i = 0; i < strokeEventList.Count; i++)
            {
                item = strokeEventList[i];
                double eventPeriod = item.EventPeriod;
                if (eventPeriod < 0.5)
                {
                    list.Add(strokeEventList[i]);
                }
            }
            foreach (NX_Stroke_EventDetector_Item it in list)
            {
                strokeEventList.Remove(it);
            }
        }

        /// <summary>
        /// Removes events whose speed slope before the start is above -1 and whose slope after it
        /// is below 1. An event is kept only if the backward slope is -1 or lower, or the forward
        /// slope is 1 or higher. The last event is never tested, because the loop stops at Count-1.
        /// </summary>
        private void NX_CheckForStroke_Errors_And_RemoveItems(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            List<NX_Stroke_EventDetector_Item> list = new List<NX_Stroke_EventDetector_Item>();
            NX_Stroke_EventDetector_Item item = null;
            for (int i = 0; i < strokeEventList.Count-1; i++)
            {
                item = strokeEventList[i];
                double gnssSpeed_SlopeBwd = item.gnssSpeedSlope_BackwardOf;
                double gnssSpeed_SlopeFwd = item.gnssSpeedSlope_ForwardOf;
                // For example, backward -0.4 with forward 0.6 is removed, and backward -1.5 with
                // forward 0.2 is kept.
                if(gnssSpeed_SlopeBwd > -1 && gnssSpeed_SlopeFwd < 1)
                {
                    list.Add(strokeEventList[i]);
                }
            }
            foreach(NX_Stroke_EventDetector_Item it in list)
            {
                strokeEventList.Remove(it);
            }
        }

        /// <summary>
        /// For each event that has a neighbour on both sides and is shorter than 0.5 s, checks both
        /// neighbours. The previous event must have positive acceleration mostly outweighing
        /// negative, and speed rising from start through mean to end. The next event must have
        /// negative acceleration mostly outweighing positive, and speed falling from start to end.
        /// When all hold, the previous event is stretched to the next event's end with its
        /// statistics recomputed, and the short event and the next one are removed.
        /// </summary>
        private void NX_CheckForStrokeMerge(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            //IMU Data
            double[] xData_IMU = null;
            double[] yData_IMU = null;
            NXGet_IMU_AccX(ref xData_IMU, ref yData_IMU);

            double[] xData_GNSS_Time_100HZ = null;
            double[] yData_GNSS_Speed_100HZ = null;
            double gnssSamplePeriod_NX = 0.05;
            double gnssSamplePeriod_CubicSpline_100HZ = 0.01;
            NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(gnssSamplePeriod_NX, gnssSamplePeriod_CubicSpline_100HZ, out xData_GNSS_Time_100HZ, out yData_GNSS_Speed_100HZ);

            List<NX_Stroke_EventDetector_Item> list = new List<NX_Stroke_EventDetector_Item>();
            NX_Stroke_EventDetector_Item item = null;
            NX_Stroke_EventDetector_Item item_MinusOne = null;
            NX_Stroke_EventDetector_Item item_PlusOne = null;
            for (int i = 1; i < strokeEventList.Count - 1; i++)
            {
                item_MinusOne = strokeEventList[i - 1];
                item = strokeEventList[i];
                item_PlusOne = strokeEventList[i + 1];
                double eventPeriod = item.EventPeriod;
                if(eventPeriod < 0.5)
                {
                    // Positive sum over the size of the negative sum. A sum of 12 against -1 gives
                    // 12, which passes the > 10 test. A zero negative sum gives infinity, or NaN
                    // when both sums are zero.
                    double imuRatio_Minus = (item_MinusOne.sumIMU_Positive) / Math.Abs(item_MinusOne.sumIMU_Negative);
                    double imuRatio_Plus = (item_PlusOne.sumIMU_Positive) / Math.Abs(item_PlusOne.sumIMU_Negative);
                    bool meanStart = (item_MinusOne.meanSpeed_Start < item_MinusOne.meanSpeed && item_MinusOne.meanSpeed < item_MinusOne.meanSpeed_End) == true ? true : false;
                    // True when the mean near the start of the next event is above the mean near
                    // its end, meaning speed falls across it.
                    bool meanEnd = (item_PlusOne.meanSpeed_Start > item_PlusOne.meanSpeed_End) == true ? true : false;
                    if(
                        (imuRatio_Minus > 10 && imuRatio_Plus < 0.5) 
                        &&
                        meanStart && meanEnd 
                        )
                    {
                        // The previous event takes over the next event's end in IMU index, GNSS
                        // index and time, so it now spans all three events.
                        item_MinusOne.closestIndex_IMU_End = item_PlusOne.closestIndex_IMU_End;
                        item_MinusOne.closestIndex_GNSS_End_100HZ = item_PlusOne.closestIndex_GNSS_End_100HZ;
                        item_MinusOne.time_IMU_End = item_PlusOne.time_IMU_End;
                        item_MinusOne.EventPeriod = item_MinusOne.time_IMU_End - item_MinusOne.time_IMU_Start;
                        item_MinusOne.EventRate = 60 / item_MinusOne.EventPeriod;

                        //Rower or Paddler Mean Speed 
                        NXMathTools.NXStats stats = new NXMathTools.NXStats();
                        // Same mean-speed and IMU-sum steps as NX_StrokeEvent_TransformsUpdates,
                        // run again because the previous event's range has just grown.
                        double mean = stats.Mean(yData_GNSS_Speed_100HZ, item_MinusOne.closestIndex_GNSS_Start_100HZ, item_MinusOne.closestIndex_GNSS_End_100HZ);
                        item_MinusOne.meanSpeed = mean;
                        int leftRightMeanCount = 5;
                        double mean_start = stats.Mean(yData_GNSS_Speed_100HZ, item_MinusOne.closestIndex_GNSS_Start_100HZ, item_MinusOne.closestIndex_GNSS_Start_100HZ + leftRightMeanCount);
                        item_MinusOne.meanSpeed_Start = mean_start;
                        double mean_end = stats.Mean(yData_GNSS_Speed_100HZ, item_MinusOne.closestIndex_GNSS_End_100HZ - leftRightMeanCount, item_MinusOne.closestIndex_GNSS_End_100HZ);
                        item_MinusOne.meanSpeed_End = mean_end;

                        //FIND THE RATIO of numbers gathered below the X axis and those above
                        int count_Positive_IMU = 0;
                        int count_Negative_IMU = 0;
                        double sum_Positive_IMU = 0;
                        double sum_Negative_IMU = 0;
                        double act_y = 0;
                        for (int z = item_MinusOne.closestIndex_IMU_Start; z <= item_MinusOne.closestIndex_IMU_End; z++)
                        {
                            act_y = yData_IMU[z];
                            if (act_y > 0)
                            {
                                count_Positive_IMU++;
                                sum_Positive_IMU += act_y;
                            }
                            else
                            {
                                count_Negative_IMU++;
                                sum_Negative_IMU += act_y;
                            }
                        }
                        item_MinusOne.countIMU_Positive = count_Positive_IMU;
                        item_MinusOne.countIMU_Negative = count_Negative_IMU;
                        item_MinusOne.sumIMU_Positive = sum_Positive_IMU;
                        item_MinusOne.sumIMU_Negative = sum_Negative_IMU;

                        // Removal waits until after the loop so the indices i-1, i and i+1 stay
                        // valid while scanning.
                        list.Add(item);
                        list.Add(item_PlusOne);
                        // Together with the loop's own increment this moves two places on, so the
                        // next event, already marked for removal, is never tested as a middle
                        // event.
                        i++;
                    }
                }
            }
            foreach(NX_Stroke_EventDetector_Item it in list)
            {
                strokeEventList.Remove(it);
            }
        }

        /// <summary>
        /// Same crossing, linking and GNSS mapping as NX_StrokeEvent_Translate_AccX_YData, but on
        /// the unshifted acceleration, so events start where the raw signal rises through zero.
        /// closestIndex_IMU_FirstApprox is not set. Each event also gets its mean speeds and its
        /// IMU positive/negative counts and sums here.
        /// </summary>
        public void NX_Get_PositiveZeroCrossings_Events_From_AccX(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            //IMU Data
            double[] xData_IMU = null;
            double[] yData_IMU = null;
            NXGet_IMU_AccX(ref xData_IMU, ref yData_IMU);

            //Find IMU closest index
            int idxStart = -1;
            int idxEnd = -1;
            NX_FindClosest(timeStart, xData_IMU, out idxStart);
            NX_FindClosest(timeEnd, xData_IMU, out idxEnd);

            //Zero Crossing Analysis
            NXMathTools.ThresholdDetector td = new NXMathTools.ThresholdDetector();
            td.DataPeriod = sampleTimePeriod_IMU_100Hz;
            double[] estTimes = null;
            NXMathTools.enTDSlope[] xEst_DecreasingOrIncreasing = null;
            td.FindCrossing(yData_IMU,
                            idxStart,
                            idxEnd,
                            0,
                            out estTimes,
                            out xEst_DecreasingOrIncreasing);

            //Create the Event List
            strokeEventList = new List<NX_Stroke_EventDetector_Item>();
            for (int i = 0; i < estTimes.Length; i++)
            {
                int idx_Est = (int)estTimes[i];

                if (xEst_DecreasingOrIncreasing[i] == NXMathTools.enTDSlope.TDRising)
                {
                    strokeEventList.Add(new NX_Stroke_EventDetector_Item()
                    {
                        time_IMU_Start = xData_IMU[idx_Est],
                        closestIndex_IMU_Start = idx_Est,
                    });
                }
            }
            for (int k = 1; k < strokeEventList.Count; k++)
            {
                int idx = strokeEventList[k].closestIndex_IMU_Start;
                strokeEventList[k - 1].closestIndex_IMU_End = idx;
                strokeEventList[k - 1].time_IMU_End = xData_IMU[idx];
                strokeEventList[k - 1].TemporalEventNo = k - 1;
            }
            if (strokeEventList.Count > 0)
            {
                strokeEventList.RemoveAt(strokeEventList.Count - 1);
            }

            //Time and Speed GNSS
            double[] xData_GNSS_Time_100HZ = null;
            double[] yData_GNSS_Speed_100HZ = null;
            double gnssSamplePeriod_NX = 0.05;
            double gnssSamplePeriod_CubicSpline_100HZ = 0.01;
            NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(gnssSamplePeriod_NX, gnssSamplePeriod_CubicSpline_100HZ, out xData_GNSS_Time_100HZ, out yData_GNSS_Speed_100HZ);

            //Update the t-1 and t0 to GNSS here
            foreach (NX_Stroke_EventDetector_Item item in strokeEventList)
            {
                //closestIndex_GNSS_Start_100HZ
                int idx_GNSS_Start = -1;
                // These GNSS indices are what the mean-speed steps below rely on.
                int idx_GNSS_End = -1;
                double start_GNSS = item.time_IMU_Start;
                double end_GNSS = item.time_IMU_End;
                item.EventPeriod = end_GNSS - start_GNSS;
                item.EventRate = 60 / item.EventPeriod;
                NX_FindClosest(start_GNSS, xData_GNSS_Time_100HZ, out idx_GNSS_Start);
                NX_FindClosest(end_GNSS, xData_GNSS_Time_100HZ, out idx_GNSS_End);
                item.closestIndex_GNSS_Start_100HZ = idx_GNSS_Start;
                item.closestIndex_GNSS_End_100HZ = idx_GNSS_End;

                //Add the speed Mean
                NXMathTools.NXStats stats = new NXMathTools.NXStats();
                double mean = stats.Mean(yData_GNSS_Speed_100HZ, item.closestIndex_GNSS_Start_100HZ, item.closestIndex_GNSS_End_100HZ);
                item.meanSpeed = mean;
                int leftRightMeanCount = 5;
                double mean_start = stats.Mean(yData_GNSS_Speed_100HZ, item.closestIndex_GNSS_Start_100HZ, item.closestIndex_GNSS_Start_100HZ + leftRightMeanCount);
                item.meanSpeed_Start = mean_start;
                // The end mean reaches five indices back from the end index, so an end index below
                // 5 would reach before the start of the array.
                double mean_end = stats.Mean(yData_GNSS_Speed_100HZ, item.closestIndex_GNSS_End_100HZ - leftRightMeanCount, item.closestIndex_GNSS_End_100HZ);
                item.meanSpeed_End = mean_end;

                //FIND THE RATIO of numbers gathered below the X axis and those above
                int count_Positive_IMU = 0;
                int count_Negative_IMU = 0;
                double sum_Positive_IMU = 0;
                double sum_Negative_IMU = 0;
                double act_y = 0;
                for (int i = item.closestIndex_IMU_Start; i <= item.closestIndex_IMU_End; i++)
                {
                    act_y = yData_IMU[i];
                    if(act_y > 0)
                    {
                        count_Positive_IMU++;
                        sum_Positive_IMU += act_y;
                    }
                    else
                    {
                        count_Negative_IMU++;
                        sum_Negative_IMU += act_y;
                    }
                }
                item.countIMU_Positive = count_Positive_IMU;
                item.countIMU_Negative = count_Negative_IMU;
                item.sumIMU_Positive = sum_Positive_IMU;
                item.sumIMU_Negative = sum_Negative_IMU;
            }
        }

        /// <summary>
        /// Only the crossing step: rising zero crossings of the raw signal become events holding
        /// just a start time and start index. There are no ends, numbers or GNSS indices, and the
        /// last event is kept.
        /// </summary>
        public void AA_NX_Get_PositiveZeroCrossings_Events_From_AccX(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            //IMU Data
            double[] xData_IMU = null;
            double[] yData_IMU = null;
            NXGet_IMU_AccX(ref xData_IMU, ref yData_IMU);

            //Find IMU closest index
            int idxStart = -1;
            int idxEnd = -1;
            NX_FindClosest(timeStart, xData_IMU, out idxStart);
            NX_FindClosest(timeEnd, xData_IMU, out idxEnd);

            //Zero Crossing Analysis
            NXMathTools.ThresholdDetector td = new NXMathTools.ThresholdDetector();
            td.DataPeriod = sampleTimePeriod_IMU_100Hz;
            double[] estTimes = null;
            NXMathTools.enTDSlope[] xEst_DecreasingOrIncreasing = null;
            td.FindCrossing(yData_IMU,
                            idxStart,
                            idxEnd,
                            0,
                            out estTimes,
                            out xEst_DecreasingOrIncreasing);

            //Create the Event List
            strokeEventList = new List<NX_Stroke_EventDetector_Item>();
            for (int i = 0; i < estTimes.Length; i++)
            {
                int idx_Est = (int)estTimes[i];

                if (xEst_DecreasingOrIncreasing[i] == NXMathTools.enTDSlope.TDRising)
                {
                    strokeEventList.Add(new NX_Stroke_EventDetector_Item()
                    {
                        time_IMU_Start = xData_IMU[idx_Est],
                        closestIndex_IMU_Start = idx_Est,
                    });
                }
            }
        }

        /// <summary>
        /// Holds one region's source samples, the x positions to interpolate at, and counters and
        /// an index into the source array. The constructor sizes the three input arrays from the
        /// counts it receives and leaves yData_SplineInterpolated null.
        /// </summary>
        private class NXSplineRegionItem
        {
            public double[] xDataOrig = null;
            public double[] yDataOrig = null;
            public double[] xData_To_SplineInterpolate = null;
            public double[] yData_SplineInterpolated = null;
            public int howManyLeft_20HZ_Count = 0;
            public int howManyLeft_100HZ_Count = 0;
            public int idxOrigDataArray = -1;
            public NXSplineRegionItem(int dataOrigCount, int data_To_SplineInterpolate_Count)
            {
                xDataOrig = new double[dataOrigCount];
                yDataOrig = new double[dataOrigCount];
                xData_To_SplineInterpolate = new double[data_To_SplineInterpolate_Count];
            }
        }
        public class NX_PositionVectos_X_Y_XY_ECEF_WELVAVEL
        {
            public NX_PositionVectos_X_Y_XY_ECEF_WELVAVEL()
            {

            }
        }
        /// <summary>
        /// Turns each latitude/longitude/height sample into distances from a set origin, using the
        /// supplied ECEF helper. It stores the straight distance, a signed east-west part and a
        /// signed north-south part in three lists indexed like the sample arrays. Call NX_Setup
        /// with at least as many entries as the sample arrays before NX_Build_PositionVectors,
        /// because the lists are written by index.
        /// </summary>
        public class NX_BuildPositionVectors_BASE
        {
            public List<double> yAxisPositionVector_NorthSouth_List;
            public List<double> xAxisPositionVector_EastWest_List;
            public List<double> PositionVector_FromOrigin_ToLocation_List;
            /// <summary>
            /// Pre-fills each list with zeros so the builder can assign by index. Indices the
            /// builder skips keep 0.
            /// </summary>
            public void NX_Setup(int initCount)
            {
                yAxisPositionVector_NorthSouth_List = new List<double>();
                xAxisPositionVector_EastWest_List = new List<double>();
                PositionVector_FromOrigin_ToLocation_List = new List<double>();
                for (int i = 0; i < initCount; i++)
                {
                    yAxisPositionVector_NorthSouth_List.Add(0);
                    xAxisPositionVector_EastWest_List.Add(0);
                    PositionVector_FromOrigin_ToLocation_List.Add(0);
                }
            }

            public int idxBegin = 0;
            public int idxEnd = 0;
            public double yAxis_Origin_ZERO_Lat = 0;
            public double xAxis_Origin_ZERO_Lon = 0;
            public double Origin_ALT = 0;
            public double[] pvtLat = null;
            public double[] pvtLon = null;
            public double[] pvtLatArray = null;
            public double[] pvtLonArray = null;
            public double[] pvtHamslArray = null;
            public double[] pvtHaeArray = null;
            /// <summary>
            /// Working values for the sample last processed; the lists keep every sample's result.
            /// </summary>
            protected double PostionVectorXY = 0;
            protected double xAxisPositionVector_EastWest = 0;
            protected double yAxisPositionVector_NorthSouth = 0;

            private NXMathTools.NX_GNSS_ECEF_BASE_CLASS ecef = null;
            public NX_BuildPositionVectors_BASE(NXMathTools.NX_GNSS_ECEF_BASE_CLASS _ecef)
            {
                ecef = _ecef;
            }
            public void NX_Build_PositionVectors()
            {
                // An idxBegin of 0 is moved to 1, so sample 0 is never computed and stays 0 from
                // setup.
                if(idxBegin == 0)
                {
                    idxBegin = 1;
                }
                // An idxEnd equal to the array length is pulled back to the last valid index,
                // because the loop below includes idxEnd. Any larger value is not clamped.
                if(idxEnd == pvtLatArray.Length)
                {
                    idxEnd = pvtLatArray.Length - 1;
                }
                for (int i = idxBegin; i <= idxEnd; i++)
                {
                    // +1 when the sample's latitude is at or above the origin's, otherwise -1; the
                    // longitude sign works the same way. NX_GetDistance is not relied on for
                    // direction, only for size.
                    int latFlipSign = (pvtLatArray[i] - yAxis_Origin_ZERO_Lat >= 0) == true ? 1 : -1;
                    int lonFlipSign = (pvtLonArray[i] - xAxis_Origin_ZERO_Lon >= 0) == true ? 1 : -1;
                    //PositionVectorXY
                    double lat = pvtLatArray[i];
                    double lon = pvtLonArray[i];
                    double hamsl = pvtHamslArray[i];
                    PostionVectorXY = ecef.NX_GetDistance(yAxis_Origin_ZERO_Lat, xAxis_Origin_ZERO_Lon, Origin_ALT, lat, lon, hamsl);
                    PositionVector_FromOrigin_ToLocation_List[i] = PostionVectorXY;
                    //X-AXIS
                    xAxisPositionVector_EastWest = ecef.NX_GetDistance(yAxis_Origin_ZERO_Lat, xAxis_Origin_ZERO_Lon, Origin_ALT, yAxis_Origin_ZERO_Lat, lon, hamsl);
                    xAxisPositionVector_EastWest *= lonFlipSign;
                    xAxisPositionVector_EastWest_List[i] = xAxisPositionVector_EastWest;

                    //Y-AXIS
                    yAxisPositionVector_NorthSouth = ecef.NX_GetDistance(yAxis_Origin_ZERO_Lat, xAxis_Origin_ZERO_Lon, Origin_ALT, lat, xAxis_Origin_ZERO_Lon, hamsl);
                    yAxisPositionVector_NorthSouth *= latFlipSign;
                    yAxisPositionVector_NorthSouth_List[i] = yAxisPositionVector_NorthSouth;
                }
            }
            
        }
        /// <summary>
        /// Pairs one velocity threshold with the paddle regions found for it.
        /// </summary>
        private class VelThresholdItem
        {
            public double velThreshold { get; set; }
            public List<NX_PaddleRegionItem> _nxPaddleRegionList = null;
            public VelThresholdItem()
            {

            }
        }
        /// <summary>
        /// Record for one paddling region: GNSS and IMU index bounds for the region, its
        /// velocity-threshold crossings and effort span, fitted velocity-curve values, and arrays
        /// for integral and cross-correlation analysis. RegionState starts as RS_NotYetDefined. The
        /// two sample periods are fixed at 0.01 s for IMU and 0.05 s for GNSS.
        /// </summary>
        public class NX_PaddleRegionItem
        {
            public double velocityThreshold { get; set; }
            public int idxEvent_VelThreshold_Start_GNSS { get; set; }
            public int idxEvent_VelThreshold_End_GNSS { get; set; }
            public int idxEvent_Region_Start_IMU { get; set; }
            public int idxEvent_Region_End_IMU { get; set; }
            public int idxEvent_RegionStart_GNSS { get; set; }
            public int idxEvent_RegionEnd_GNSS { get; set; }
            public double towStart { get; set; }
            public double towEnd { get; set; }
            public int idxEvent_Effort_Start_GNSS { get; set; }
            public int idxEvent_Effort_End_GNSS { get; set; }
            public int idxEvent_Effort_Start_IMU { get; set; }
            public int idxEvent_Effort_End_IMU { get; set; }
            public int idxEvent_Effort_ConstantVelocity_Start_GNSS { get; set; }
            public double nxRegion_VelocityAsymptote { get; set; }
            public double nxVelocityCurve_TimeConstant_Tau { get; set; }
            public double nxVelocityCurve_TimeTo_4Tau { get; set; }
            public int _lagCountCorrection { get; set; }
            public double _lagPeriodCorrection { get; set; }
            public double _r { get; set; }
            public int _nSamples { get; set; }
            public RegionStateType RegionState = RegionStateType.RS_NotYetDefined;

            //IntegralAnalysis
            public double[] integral_GNSS_ACC_Vel = null;
            public double[] integral_GNSS_ACC_Time = null;
            public double[] integral_IMU_ACCX_Vel = null;
            public double[] integral_IMU_ACCX_Time = null;
            public double[] accGNSS = null;
            public double[] timeGNSS = null;
            public double[] accIMU = null;
            public double[] timeIMU = null;
            private double samplePeriod_IMU = 0.01;
            private double samplePeriodGNSS = 0.05;

            public double[] unitAccGNSS = null;
            public double[] unitAccIMU = null;
            public List<double> crossCorrelationList = new List<double>();
        }
        /// <summary>
        /// Kayak detector built on the shared stroke-detector base. It is given the session whose
        /// data and helpers it uses.
        /// </summary>
        public class NXStrokeDetector_Kayaking : NXBaseClass_StrokeDetector
        {
            public NXStrokeDetector_Kayaking(NX_Session _nx_session)
            {
                nx_session = _nx_session;
            }
            public void Analyse(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                // The literal 3 goes where the rowing detector passes the session's
                // lowPassCutOff_IMU. This step must run first, because FindCrossing reads the base
                // arrays, which start out null.
                NX_Setup_DataArrays(3);

                // Crossings first, then parameter update, mean spacing, forward tuning and a
                // second parameter update. The steps after the crossing work on the event starts
                // it produces.
                NX_StrokeEvent_FindCrossing(timeStart, timeEnd, ref strokeEventList);
                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);

                int bwdEventCount;
                NX_Get_MeanSampleCount_Between_Events(ref strokeEventList, out bwdEventCount);

                NX_StrokeEvent_Tune_Forward_To_Zero(ref strokeEventList);
                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);

                int idxMean = bwdEventCount / 2;
            }
            /// <summary>
            /// Searches the raw acceleration, with no shift, between the indices nearest timeStart
            /// and timeEnd. Each rising zero crossing becomes an event with start time, start index
            /// and first-approximation index; ends are not set here.
            /// </summary>
            public override void NX_StrokeEvent_FindCrossing(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                //Find IMU closest index
                int idxStart = -1;
                int idxEnd = -1;
                nx_session.NX_FindClosest(timeStart, xData_IMU_Time, out idxStart);
                nx_session.NX_FindClosest(timeEnd, xData_IMU_Time, out idxEnd);

                //Zero Crossing Analysis
                List<double> yDataList = new List<double>();
                // Copies the samples into a new list and then an array, so the detector works on a
                // separate copy of yData_IMU.
                for (int i = 0; i < yData_IMU.Length; i++)
                {
                    yDataList.Add(yData_IMU[i]);
                }
                NXMathTools.ThresholdDetector td = new NXMathTools.ThresholdDetector();
                td.DataPeriod = nx_session.sampleTimePeriod_IMU_100Hz;
                double[] estTimes = null;
                NXMathTools.enTDSlope[] xEst_DecreasingOrIncreasing = null;
                td.FindCrossing(yDataList.ToArray(),
                                idxStart,
                                idxEnd,
                                0,
                                out estTimes,
                                out xEst_DecreasingOrIncreasing);
                //Create the Event List
                strokeEventList = new List<NX_Stroke_EventDetector_Item>();
                for (int i = 0; i < estTimes.Length; i++)
                {
                    int idx_Est = (int)estTimes[i];

                    if (xEst_DecreasingOrIncreasing[i] == NXMathTools.enTDSlope.TDRising)
                    {
                        strokeEventList.Add(new NX_Stroke_EventDetector_Item()
                        {
                            time_IMU_Start = xData_IMU_Time[idx_Est],
                            closestIndex_IMU_Start = idx_Est,
                            closestIndex_IMU_FirstApprox = idx_Est,
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Rowing detector built on the same base. Its sequence matches the kayak one, then adds a
        /// catch speed-slope step and an error filter.
        /// </summary>
        public class NXStrokeDetector_Rowing : NXBaseClass_StrokeDetector
        {
            public NXStrokeDetector_Rowing(NX_Session _nx_session)
            {
                nx_session = _nx_session;
            }
            public void Analyse(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                NX_Setup_DataArrays(nx_session.lowPassCutOff_IMU);

                NX_StrokeEvent_FindCrossing(timeStart, timeEnd, ref strokeEventList);
                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);

                int bwdEventCount;
                NX_Get_MeanSampleCount_Between_Events(ref strokeEventList, out bwdEventCount);

                NX_StrokeEvent_Tune_Forward_To_Zero(ref strokeEventList);
                NX_StrokeEvent_UpdateItem_Parameters(ref strokeEventList);

                // A quarter of the count from the mean-spacing step, using integer division: 200
                // gives 50, and 7 gives 1. This value is passed to the catch speed-slope step.
                int idxMean = bwdEventCount / 4;
                NX_StrokeEvent_Speed_VSlope_AtCatch(idxMean, ref strokeEventList);

                NX_CheckForStroke_Errors_And_RemoveItems(ref strokeEventList);
            }
            /// <summary>
            /// Shifts the acceleration up by the size of its mean non-positive value in the window,
            /// as in NX_StrokeEvent_Translate_AccX_YData. Rising zero crossings of the shifted
            /// series become event starts with their first-approximation index set.
            /// </summary>
            public override void NX_StrokeEvent_FindCrossing(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
            {
                //Find IMU closest index
                int idxStart = -1;
                int idxEnd = -1;
                nx_session.NX_FindClosest(timeStart, xData_IMU_Time, out idxStart);
                nx_session.NX_FindClosest(timeEnd, xData_IMU_Time, out idxEnd);

                //FIND THE RATIO of numbers gathered below the X axis and those above
                int count_Positive_IMU = 0;
                int count_Negative_IMU = 0;
                double sum_Positive_IMU = 0;
                double sum_Negative_IMU = 0;
                double y = 0;
                for (int i = idxStart; i <= idxEnd; i++)
                {
                    y = yData_IMU[i];
                    if (y > 0)
                    {
                        count_Positive_IMU++;
                        sum_Positive_IMU += y;
                    }
                    else
                    {
                        count_Negative_IMU++;
                        sum_Negative_IMU += y;
                    }
                }
                double valueScale_Y_Pos = sum_Positive_IMU / count_Positive_IMU;
                double valueScale_Y_Neg = sum_Negative_IMU / count_Negative_IMU;
                // With no sample at or below zero in the window, the division above is 0.0/0,
                // giving NaN here and in every shifted sample.
                double scaleFactor_Y = valueScale_Y_Neg * -1;

                //Y Points Translated
                List<double> yData_ScaledDataList = new List<double>();
                for (int i = 0; i < yData_IMU.Length; i++)
                {
                    yData_ScaledDataList.Add((yData_IMU[i] + scaleFactor_Y));
                }

                //Zero Crossing Analysis
                NXMathTools.ThresholdDetector td = new NXMathTools.ThresholdDetector();
                td.DataPeriod = nx_session.sampleTimePeriod_IMU_100Hz;
                double[] estTimes = null;
                NXMathTools.enTDSlope[] xEst_DecreasingOrIncreasing = null;
                td.FindCrossing(yData_ScaledDataList.ToArray(),
                                idxStart,
                                idxEnd,
                                0,
                                out estTimes,
                                out xEst_DecreasingOrIncreasing);

                //Create the Event List
                strokeEventList = new List<NX_Stroke_EventDetector_Item>();
                for (int i = 0; i < estTimes.Length; i++)
                {
                    int idx_Est = (int)estTimes[i];

                    if (xEst_DecreasingOrIncreasing[i] == NXMathTools.enTDSlope.TDRising)
                    {
                        strokeEventList.Add(new NX_Stroke_EventDetector_Item()
                        {
                            time_IMU_Start = xData_IMU_Time[idx_Est],
                            closestIndex_IMU_Start = idx_Est,
                            closestIndex_IMU_FirstApprox = idx_Est,
                        });
                    }
                }
            }
        }

        public partial class NXBaseClass_StrokeDetector
        {
            /// <summary>
            /// Set by each detector's constructor; every session lookup and the IMU sample period
            /// come through it.
            /// </summary>
            public NX_Session nx_session { get; set; }
            private double gnssSamplePeriod_NX = 0.05;
            private double gnssSamplePeriod_CubicSpline_100HZ = 0.01;

            /// <summary>
            /// Shared sample arrays read by the FindCrossing overrides. They start null and must be
            /// filled before crossings are searched.
            /// </summary>
            protected double[] xData_GNSS_Time_100HZ = null;
            protected double[] yData_GNSS_Speed_100HZ = null;
            protected double[] xData_IMU_Time = null;
            protected double[] yData_IMU = null;

            public NXBaseClass_StrokeDetector()
            {

            }
        }
    }
}
