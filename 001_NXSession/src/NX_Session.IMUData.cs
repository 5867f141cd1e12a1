/*
 * Turns the logged IMU messages into evenly spaced acceleration and gyro series and hands them
 * out, either raw or low-pass filtered. NXGet_IMU_Base_Data drives the load. It has the sync and
 * sample lists built, applies the scale factors read from the session properties (or fixed
 * fallbacks), and applies inversion and zero offsets. It then frees the message lists, resamples
 * every channel onto one fixed-period time grid by linear interpolation, and regenerates the
 * lag-corrected time base. The resampled arrays are shared fields: the raw getters return those
 * same arrays, and the filtered getters pass them through a Butterworth low-pass on each call.
 * Nearest-index searches, midpoint doubling and a segmented cubic-spline resampling of the GNSS
 * Doppler speed sit alongside, all assuming ascending time arrays.
 */
using NXDatabase_MsgStreamDecoder;
using NXMathTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NX_Session
{
    public partial class NX_Session
    {
        /// <summary>
        /// Doubles the sampling density. Input samples go to the even slots of arrays 2N-1 long,
        /// and each odd slot gets the midpoint of its two neighbours. Example: x = [0, 0.02], y =
        /// [1, 3] gives ix = [0, 0.01, 0.02], iy = [1, 2, 3]. yData must be as long as xData.
        /// </summary>
        private void NXBuild_Interpolated_DataArray(double[] xData, double[] yData, ref double[] ixData, ref double[] iyData)
        {
            ixData = new double[(xData.Length * 2) - 1];
            iyData = new double[(yData.Length * 2) - 1];
            int x1 = 0;

            for (int n = 0; n < xData.Length; n++)
            {
                ixData[n * 2] = xData[n];
                iyData[n * 2] = yData[n];
            }

            // n visits odd indexes only, and both neighbours n-1 and n+1 were filled by the loop
            // above, so this loop must come second.
            for (int n = 1; n < ixData.Length - 1; n+=2) //get the in-between values
            {
                // Only the time midpoint is rounded, to 6 decimals, which keeps grid times free of
                // floating noise; the y midpoint is left exact.
                ixData[n] = Math.Round(((((ixData[n + 1] - ixData[n - 1]) / 2) + ixData[n - 1])), 6);
                iyData[n] = (((iyData[n + 1] - iyData[n - 1]) / 2) + iyData[n - 1]);

            }
        }

        /// <summary>
        /// Replaces lpfDataArray with the filter's output array. samplePeriod_IMU goes in the
        /// period slot and lowPassCut_IMU is the cutoff, with mode enDigFlt.LPZeroPhasedBW.
        /// </summary>
        private void NX_Get_LPF_DataArray(double lowPassCut_IMU, double samplePeriod_IMU, double[] dataArray, ref double[] lpfDataArray)
        {
            NXMathTools.ButterworthFilter butterworth = new NXMathTools.ButterworthFilter();
            lpfDataArray = null;
            butterworth.Filter(dataArray, out lpfDataArray, samplePeriod_IMU, lowPassCut_IMU, enDigFlt.LPZeroPhasedBW);

        }
        /// <summary>
        /// Resamples y onto a fixed-step time grid using linear interpolation. xData must be
        /// ascending with at least two samples, and yData must be as long as it. The grid comes
        /// back in xDataResampled and its values in yDataResampled, both the same length.
        /// </summary>
        private void Build_Resampled_DataArrays(int roundingNDecimals, double _ResamplePeriod, double[] xData, double[] yData, ref double[] xDataResampled, ref double[] yDataResampled)
        {

            double reSamplingPeriod = _ResamplePeriod;

            // The grid starts one step before the second input time, so it lines up with xData[1]
            // rather than with xData[0].
            double firsPoint_LessSytep = xData[1] - reSamplingPeriod;
            double firsPoint_LessSytep__Rounded = Math.Round(firsPoint_LessSytep, roundingNDecimals);

            List<double> dlst = new List<double>();

            int nSample = 0;
            double elt = 0;
            double x_lastVal = xData[xData.Length - 1];
            // Grid points are added until one reaches or passes the last input time, so the grid
            // always covers the input end and can overshoot it by up to one step. Example: xData =
            // 10.00, 10.01, 10.03 with period 0.01 gives 10.00, 10.01, 10.02, 10.03.
            do
            {
                // Each grid time is rounded to 3 decimals, whatever roundingNDecimals is.
                elt = Math.Round(firsPoint_LessSytep__Rounded + nSample * reSamplingPeriod, 3);
                dlst.Add(elt);
                nSample++;
            } while (elt < x_lastVal);

            // Diagnostic pass only. It logs each index whose gap from the previous sample, rounded
            // to 2 decimals, differs from the resample period. Both branches just move on, and
            // nothing here changes the output.
            double xOriginalSamplePeriod = xData[0];
            double currSamplePeriod = 0;
            double x;
            for (int n = 1; n < xData.Length; n++)
            {
                x = xData[n];
                currSamplePeriod = Math.Round(x - xOriginalSamplePeriod, 2);
                if (currSamplePeriod != _ResamplePeriod)
                {
                    Debug.WriteLine("Period Change @: " + n);
                    xOriginalSamplePeriod = x;
                }
                else
                {
                    xOriginalSamplePeriod = x;
                }
            }

            Debug.WriteLine("Original Items: " + xData.Length);
            Debug.WriteLine("Interpolated Items: " + dlst.Count);

            xDataResampled = dlst.ToArray();
            int x_ResampledLength = xDataResampled.Length;
            yDataResampled = new double[x_ResampledLength];

            int x_LengthArrays = xData.Length;
            // The first output takes the first input value as is, with no interpolation, even
            // though the first grid time is xData[1] minus one step.
            yDataResampled[0] = yData[0];

            // x2 is kept across grid points and only moves forward, so the whole pass is one
            // linear scan. It is not advanced on a match, so several grid times falling between
            // the same two inputs reuse the same pair.
            int x2 = 0;
            for (int n = 1; n < x_ResampledLength; n++)
            {
                // The time used for interpolation is rebuilt here and rounded to 2 decimals, while
                // the stored grid time was rounded to 3.
                double xpos = Math.Round(firsPoint_LessSytep__Rounded + n * reSamplingPeriod, 2);
                for (; x2 < x_LengthArrays; x2++)
                {
                    // A grid time past the last input sample takes the line through the last two.
                    if (xData[x2] >= xpos || x2 == x_LengthArrays - 1)
                    {
                        // Linear interpolation between samples x2-1 and x2: y = y[x2-1] + deltaY *
                        // (xpos - x[x2-1]) / deltaX. Example: x = 10.00, 10.02, y = 0, 4 and xpos
                        // = 10.01 gives 4 * 0.5 + 0 = 2.
                        double deltaX = xData[x2] - xData[x2 - 1];
                        double deltaY = yData[x2] - yData[x2 - 1];
                        double slopeDxDy = deltaY / deltaX;

                        double deltaX2 = xpos - xData[x2 - 1];
                        double deltaY2 = deltaX2 / deltaX;
                        double nautacalcY = deltaY * deltaY2;
                        yDataResampled[n] = nautacalcY + yData[x2 - 1];
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Returns the index of the element nearest dataValue in an ascending array. It takes the
        /// first element at or above the value and compares it with the one before it; a tie goes
        /// to the later index. Example: [0, 0.01, 0.02] with 0.014 gives index 1. If no element
        /// reaches dataValue, First throws InvalidOperationException.
        /// </summary>
        public void NX_FindClosest(double dataValue, double[] dataArray, out int idx)
        {
            double nearestX = dataArray.Where(x => x >= dataValue).First();
            // For an ascending array this finds the same index that produced nearestX.
            int i = Array.FindIndex(dataArray, x => x >= nearestX);

            // Nothing lies before index 0, so the first element wins without a comparison.
            if (i == 0)
            {
                idx = i;
                return;
            }

            double before_X = dataArray[i - 1];
            double after_X = nearestX;
            double diff_after = after_X - dataValue;
            double diff_before = dataValue - before_X;

            if (diff_before < diff_after)
                idx = i - 1;
            else
                idx = i;

        }

        /// <summary>
        /// Returns the index just before the first element at or above dataValue. An exact match
        /// still yields the previous index, and a value at or below the first element yields -1.
        /// </summary>
        public void NX_FindClosestBefore(double dataValue, double[] dataArray, out int idx)
        {
            double nearestX = dataArray.Where(x => x >= dataValue).First();
            int i = Array.FindIndex(dataArray, x => x >= nearestX);
            idx = i - 1;
        }

        /// <summary>
        /// Returns the index of the first element at or above dataValue, so an exact match returns
        /// its own index.
        /// </summary>
        public void NX_FindClosestAfter(double dataValue, double[] dataArray, out int idx)
        {
            double nearestX = dataArray.Where(x => x >= dataValue).First();
            int i = Array.FindIndex(dataArray, x => x >= nearestX);
            idx = i;
        }

        /// <summary>  
        /// Cubic Spline interpolate the new data points  
        /// </summary>              
        public void Get_CubicSpline_Interploated_PlusPost(
            double originalSamplePeriod,
            double newSamplePeriod,
            ref double[] xData_GNSS_Time_Interpolated,
            ref double[] yData_GNSS_Vel_Interpolated)
        {

            // Spline-resamples the GNSS Doppler speed in overlapping regions of 650 samples,
            // starting a new region every 599 samples. It then keeps the middle of each region so
            // the spline edge effects are dropped. The regions are stored in nxSplineItemList,
            // replacing its previous content. At least one region is needed, and the loop below
            // only builds one when there are more than 1200 speed samples.
            double[] origDataSpeed = null;
            double[] origDataTime = null;
            NXGet_GNSS_Doppler_Speed(ref origDataTime, ref origDataSpeed);
            int preSegment = 600;
            int postSegment = 50;
            int segmentLength = preSegment + postSegment;

            // Points per original step, truncated toward zero: 0.1 / 0.01 gives 10, but a quotient
            // a hair under a whole number loses one.
            int nInterpolationPoints = (int)(originalSamplePeriod / newSamplePeriod);
            int roadStopLimit = origDataTime.Length - preSegment;
            // Number of grid points spanning one region's 649 original steps; with 10 points per
            // step this is 6490.
            int firstSplineRegionLength = ((segmentLength - 1) * nInterpolationPoints);


            nxSplineItemList = new List<NXSplineRegionItem>();
            // Regions start at 0, 599, 1198, and so on, while the start stays below the length
            // minus 1200. Consecutive regions overlap by 51 samples, for example samples 599 to
            // 649 for the first two.
            for (int n = 0; n < roadStopLimit - preSegment; n += preSegment-1)
            {
                NXSplineRegionItem nxS = new NXSplineRegionItem(segmentLength, firstSplineRegionLength);

                nxS.xData_To_SplineInterpolate[0] = origDataTime[n];
                for (int i = 1; i < nxS.xData_To_SplineInterpolate.Length; i++)
                {
                    // The target grid steps from the region's first time by newSamplePeriod, with
                    // each value rounded to 3 decimals; its length comes from NXSplineRegionItem.
                    nxS.xData_To_SplineInterpolate[i] = Math.Round((nxS.xData_To_SplineInterpolate[i - 1] + newSamplePeriod), 3);
                }

                for (int i = 0; i < segmentLength; i++)
                {
                    nxS.xDataOrig[i] = origDataTime[n + i];
                    nxS.yDataOrig[i] = origDataSpeed[n + i];
                }
                NX_CubicSpline_Interpolate(nxS.xDataOrig, nxS.yDataOrig, nxS.xData_To_SplineInterpolate, ref nxS.yData_SplineInterpolated);
                nxSplineItemList.Add(nxS);
            }

            List<double> lstxD = new List<double>();
            List<double> lstyD = new List<double>();
            // Each region drops 25 original steps at both ends. With 10 points per step the kept
            // indexes are 250 to 6239, which is 5990 points or exactly 599 steps, matching the
            // region stride. For evenly spaced input, the kept stretches of consecutive regions
            // therefore meet end to end with no gap or repeat.
            int sampleStart = (postSegment / 2) ;
            int nInt_Trunc = sampleStart * nInterpolationPoints;

            int xEnd = firstSplineRegionLength - nInt_Trunc;

            for (int ix = nInt_Trunc; ix < xEnd; ix++)
            {
                lstxD.Add(nxSplineItemList[0].xData_To_SplineInterpolate[ix]);
                lstyD.Add(nxSplineItemList[0].yData_SplineInterpolated[ix]);
            }

            // Region 0 was copied above; the same window is now taken from every later region in
            // order.
            for (int n = 1; n < nxSplineItemList.Count; n++)
            {
                NXSplineRegionItem nxS = nxSplineItemList[n];

                for (int ix = nInt_Trunc; ix < xEnd; ix++)
                {
                    lstxD.Add(nxS.xData_To_SplineInterpolate[ix]);
                    lstyD.Add(nxS.yData_SplineInterpolated[ix]);
                }
            }

            xData_GNSS_Time_Interpolated = lstxD.ToArray();
            yData_GNSS_Vel_Interpolated = lstyD.ToArray();
        }

        /// <summary>
        /// Sets both scale factors from the default full-scale constants; NXGet_IMU_Base_Data later
        /// replaces them with the session's values or the fixed fallbacks.
        /// </summary>
        public NX_Session()
        {

            NXIMU_SetGravityScale(NXIMU_SESSION_GRAVITY_SCALE_DEFAULT);
            NXIMU_SetGyroScale(NXIMU_SESSION_GYRO_SCALE_DEFAULT);

        }

        /// <summary>
        /// Stores a per-count factor, the full-scale value divided by 32768, so that a raw reading
        /// multiplied by it lands in the scale's units.
        /// </summary>
        private void NXIMU_SetGravityScale(double _scale)
        {
            nxIMU_Gravity_Scale = (_scale / 32768.0);
        }
        /// <summary>
        /// Fallback used when the session has no accelerometer scale; it writes the factor directly
        /// instead of dividing a full scale.
        /// </summary>
        private void NXIMU_SetGravityScale_ToDefault()
        {
            nxIMU_Gravity_Scale = 6.103515625E-05;
        }

        /// <summary>
        /// Same per-count conversion as the gravity scale, applied to the gyro channels.
        /// </summary>
        private void NXIMU_SetGyroScale(double _scale)
        {
            nxIMU_Gyro_Scale = (_scale / 32768.0);
        }
        private void NXIMU_SetGyroScale_ToDefault()
        {
            nxIMU_Gyro_Scale = 0.003814697265625;
        }


        /// <summary>
        /// Copies the resampled time grid, without lag offset, into a new list that replaces
        /// whatever list the caller passed.
        /// </summary>
        private void NXGet_IMU_RAW_Time_FixedPeriod_AsList(ref List<double> imuSampleTimeList)
        {
            imuSampleTimeList = new List<double>();
            for (int n = 0; n < xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied.Length; n++)
            {
                imuSampleTimeList.Add(xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[n]);
            }
        }

        /// <summary>
        /// Hands out the stored lag-corrected time array itself, not a copy, so any change the
        /// caller makes shows up in the session.
        /// </summary>
        public void NXGet_IMU_RAW_Time_LAG_Corrected(ref double[] xData_IMU_Time)
        {

            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
        }

        public double[] NXGet_IMU_RAW_Time_LAG_Corrected()
        {
            return xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
        }

        /// <summary>
        /// Copies the resampled AccX series into a new list; the five methods below do the same for
        /// the other channels.
        /// </summary>
        private void NXGet_IMU_RAW_AccX_FixedPeriod_AsList(ref List<double> imuList)
        {
            imuList = new List<double>();
            for (int n = 0; n < yData_IMU_AccX_RAW_FixedPeriod_Corrected.Length; n++)
            {
                imuList.Add(yData_IMU_AccX_RAW_FixedPeriod_Corrected[n]);
            }
        }

        private void NXGet_IMU_RAW_AccY_FixedPeriod_AsList(ref List<double> imuList)
        {
            imuList = new List<double>();
            for (int n = 0; n < yData_IMU_AccY_RAW_FixedPeriod_Corrected.Length; n++)
            {
                imuList.Add(yData_IMU_AccY_RAW_FixedPeriod_Corrected[n]);
            }
        }

        private void NXGet_IMU_RAW_AccZ_FixedPeriod_AsList(ref List<double> imuList)
        {
            imuList = new List<double>();
            for (int n = 0; n < yData_IMU_AccZ_RAW_FixedPeriod_Corrected.Length; n++)
            {
                imuList.Add(yData_IMU_AccZ_RAW_FixedPeriod_Corrected[n]);
            }
        }

        private void NXGet_IMU_RAW_GyrX_FixedPeriod_AsList(ref List<double> imuList)
        {
            imuList = new List<double>();
            for (int n = 0; n < yData_IMU_GyrX_RAW_FixedPeriod_Corrected.Length; n++)
            {
                imuList.Add(yData_IMU_GyrX_RAW_FixedPeriod_Corrected[n]);
            }
        }

        private void NXGet_IMU_RAW_GyrY_FixedPeriod_AsList(ref List<double> imuList)
        {
            imuList = new List<double>();
            for (int n = 0; n < yData_IMU_GyrY_RAW_FixedPeriod_Corrected.Length; n++)
            {
                imuList.Add(yData_IMU_GyrY_RAW_FixedPeriod_Corrected[n]);
            }
        }

        private void NXGet_IMU_RAW_GyrZ_FixedPeriod_AsList(ref List<double> imuList)
        {
            imuList = new List<double>();
            for (int n = 0; n < yData_IMU_GyrZ_RAW_FixedPeriod_Corrected.Length; n++)
            {
                imuList.Add(yData_IMU_GyrZ_RAW_FixedPeriod_Corrected[n]);
            }
        }

        /// <summary>
        /// Returns the stored array, not a copy; the other single-array raw getters do the same.
        /// </summary>
        public double[] Get_IMU_AccX_RAW()
        {
            return yData_IMU_AccX_RAW_FixedPeriod_Corrected;
        }

        public double[] Get_IMU_AccY_RAW()
        {
            return yData_IMU_AccY_RAW_FixedPeriod_Corrected;
        }

        public double[] Get_IMU_AccZ_RAW()
        {
            return yData_IMU_AccZ_RAW_FixedPeriod_Corrected;
        }
        /// <summary>
        /// Pairs the lag-corrected time array with the AccX series, both as the stored arrays; the
        /// paired getters below do the same for the other channels.
        /// </summary>
        public void Get_IMU_AccX_RAW(ref double[] xData_IMU_Time, ref double[] yData_IMU_AccX)
        {
            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
            yData_IMU_AccX = yData_IMU_AccX_RAW_FixedPeriod_Corrected;
        }

        /// <summary>
        /// Builds one item per time sample holding its row, time and AccX value, then fills in the
        /// time step to the previous item, rounded to 6 decimals. The AccX array must be at least
        /// as long as the time array.
        /// </summary>
        public void NXGet_IMU_AccX_RAW_VectorList(ref List<NXIMU_Vector_Item> list)
        {
            list = new List<NXIMU_Vector_Item>();

            for (int n = 0; n < xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected.Length; n++)
            {
                NXIMU_Vector_Item nItem = new NXIMU_Vector_Item()
                {
                    row = n,
                    xTime = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[n],
                    yValue = yData_IMU_AccX_RAW_FixedPeriod_Corrected[n]
                };
                list.Add(nItem);
            }


            for (int n = 1; n < list.Count; n++)
            {
                list[n].xTimeDiff = list[n].xTime - list[n - 1].xTime;
                list[n].xTimeDiff = Math.Round(list[n].xTimeDiff, 6);


            }
            // The first item has no predecessor, so it borrows the second item's step; this needs
            // at least two samples.
            list[0].xTimeDiff = list[1].xTimeDiff;
        }

        public void Get_IMU_AccY_RAW(ref double[] xData_IMU_Time, ref double[] yData_IMU_Acc)
        {
            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
            yData_IMU_Acc = yData_IMU_AccY_RAW_FixedPeriod_Corrected;
        }

        public void Get_IMU_AccZ_RAW(ref double[] xData_IMU_Time, ref double[] yData_IMU_Acc)
        {
            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
            yData_IMU_Acc = yData_IMU_AccZ_RAW_FixedPeriod_Corrected;
        }

        public void Get_IMU_GyrX_RAW(ref double[] xData_IMU_Time, ref double[] yData_IMU_Gyr)
        {
            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
            yData_IMU_Gyr = yData_IMU_GyrX_RAW_FixedPeriod_Corrected;
        }

        public double[] Get_IMU_GyrX_RAW()
        {
            return yData_IMU_GyrX_RAW_FixedPeriod_Corrected;
        }
        public double[] Get_IMU_GyrY_RAW()
        {
            return yData_IMU_GyrY_RAW_FixedPeriod_Corrected;
        }
        public double[] Get_IMU_GyrZ_RAW()
        {
            return yData_IMU_GyrZ_RAW_FixedPeriod_Corrected;
        }

        public void Get_IMU_GyrY_RAW(ref double[] xData_IMU_Time, ref double[] yData_IMU_Gyr)
        {
            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
            yData_IMU_Gyr = yData_IMU_GyrY_RAW_FixedPeriod_Corrected;
        }

        public void Get_IMU_GyrZ_RAW(ref double[] xData_IMU_Time, ref double[] yData_IMU_Gyr)
        {
            xData_IMU_Time = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;
            yData_IMU_Gyr = yData_IMU_GyrZ_RAW_FixedPeriod_Corrected;
        }

        /// <summary>
        /// Moves the AccX zero offset to a new value by shifting the stored series by the
        /// difference, so the applied offset and accX_YZeroOffset stay in step. Example: an old
        /// offset of 0.1 and a new one of 0.3 adds 0.2 to every sample. This applies to AccX only.
        /// </summary>
        private void NX_Reset_IMU_AccX_ZeroOffset(double newYZeroOffset)
        {
            double offsetDif = newYZeroOffset - accX_YZeroOffset;
            accX_YZeroOffset = newYZeroOffset;

            for (int n = 0; n < yData_IMU_AccX_RAW_FixedPeriod_Corrected.Length; n++)
            {
                yData_IMU_AccX_RAW_FixedPeriod_Corrected[n] += offsetDif;
            }
        }

        /// <summary>
        /// Loads and converts all IMU data; the getters later read the arrays it fills.
        /// </summary>
        private void NXGet_IMU_Base_Data()
        {

            // Builds nxIMU_DataItemList and the sync lists that the conversion loop below reads.
            nxIMU_GetDataList();

            string accScale = "";
            bool foundAccScale = nxDBFile_Session1.nxBSDecoder.NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_IMU_ACC_SCALE_G(ref accScale);
            if (foundAccScale)
            {
                // double.Parse follows the current culture and throws on text that is not a
                // number.
                NXIMU_SetGravityScale(double.Parse(accScale));
            }
            else
            {
                NXIMU_SetGravityScale_ToDefault();
            }

            string gyroScale = "";
            bool foundGyroScale = nxDBFile_Session1.nxBSDecoder.NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_IMU_GYR_SCALE_DPS(ref gyroScale);
            if (foundGyroScale)
            {
                NXIMU_SetGyroScale(double.Parse(gyroScale));
            }
            else
            {
                NXIMU_SetGyroScale_ToDefault();
            }

            List<double> imuSampleTimeList = new List<double>();
            List<double> imuAccXList = new List<double>();
            List<double> imuAccYList = new List<double>();
            List<double> imuAccZList = new List<double>();

            List<double> imuGyrXList = new List<double>();
            List<double> imuGyrYList = new List<double>();
            List<double> imuGyrZList = new List<double>();

            // Each acceleration sample is raw count × per-count scale × invert × GravityConversion
            // + zero offset. Each gyro sample uses the same form without GravityConversion. The
            // scale factors must be set before this loop runs.
            int nItems = nxIMU_DataItemList.Count;
            for (int n = 0; n < nItems; n++)
            {
                imuSampleTimeList.Add(nxIMU_DataItemList[n].dTOW);

                imuAccXList.Add((nxIMU_DataItemList[n].accX * nxIMU_Gravity_Scale * invertAccX * GravityConversion) + accX_YZeroOffset);
                imuAccYList.Add((nxIMU_DataItemList[n].accY * nxIMU_Gravity_Scale * invertAccY * GravityConversion) + accY_YZeroOffset);
                imuAccZList.Add((nxIMU_DataItemList[n].accZ * nxIMU_Gravity_Scale * invertAccZ * GravityConversion) + accZ_YZeroOffset);
                imuGyrXList.Add((nxIMU_DataItemList[n].gyrX * nxIMU_Gyro_Scale * invertGyrX) + gyrX_YZeroOffset);
                imuGyrYList.Add((nxIMU_DataItemList[n].gyrY * nxIMU_Gyro_Scale * invertGyrY) + gyrY_YZeroOffset);
                imuGyrZList.Add((nxIMU_DataItemList[n].gyrZ * nxIMU_Gyro_Scale * invertGyrZ) + gyrZ_YZeroOffset);
            }

            // Runs after the loop because it clears and nulls nxIMU_DataItemList; from here on
            // those five lists are null.
            nxIMU_RemoveList();

            double[] xData = imuSampleTimeList.ToArray();

            // The first channel keeps the resampled time grid. The grid depends only on xData and
            // the period, so the other channels produce the same grid and it is discarded through
            // dummy.
            Build_Resampled_DataArrays(
                Resampled_DecimalPaces_2,
                sampleTimePeriod_IMU_100Hz,
                xData,
                imuAccXList.ToArray(),
                ref xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied,
                ref yData_IMU_AccX_RAW_FixedPeriod_Corrected);

            double[] dummy = null;

            Build_Resampled_DataArrays(
                Resampled_DecimalPaces_2,
                sampleTimePeriod_IMU_100Hz,
                xData,
                imuAccYList.ToArray(),
                ref dummy,
                ref yData_IMU_AccY_RAW_FixedPeriod_Corrected);
            dummy = null;

            Build_Resampled_DataArrays(
                Resampled_DecimalPaces_2,
                sampleTimePeriod_IMU_100Hz,
                xData,
                imuAccZList.ToArray(),
                ref dummy,
                ref yData_IMU_AccZ_RAW_FixedPeriod_Corrected);
            dummy = null;
            Build_Resampled_DataArrays(
                Resampled_DecimalPaces_2,
                sampleTimePeriod_IMU_100Hz,
                xData,
                imuGyrXList.ToArray(),
                ref dummy,
                ref yData_IMU_GyrX_RAW_FixedPeriod_Corrected);
            dummy = null;
            Build_Resampled_DataArrays(
                Resampled_DecimalPaces_2,
                sampleTimePeriod_IMU_100Hz,
                xData,
                imuGyrYList.ToArray(),
                ref dummy,
                ref yData_IMU_GyrY_RAW_FixedPeriod_Corrected);
            dummy = null;
            Build_Resampled_DataArrays(
                Resampled_DecimalPaces_2,
                sampleTimePeriod_IMU_100Hz,
                xData,
                imuGyrZList.ToArray(),
                ref dummy,
                ref yData_IMU_GyrZ_RAW_FixedPeriod_Corrected);
            dummy = null;
            // Runs after all six resampled arrays and the time grid without lag offset are set.
            NX_ReGenerate_IMU_xDataTime_RAW_With_LAG_Offset_Correction();

            return;

        }

        /// <summary>
        /// Filters the AccX series at a cutoff the caller supplies, using the stored lag-corrected
        /// time array. The filter runs again on every call; nothing is cached.
        /// </summary>
        public void NXGet_IMU_AccX_LPF(double lowPassCutOff, ref double[] xData_IMU_Time, ref double[] yData_IMU_Acc_LPF)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_AccX_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU_Acc_LPF);

        }

        /// <summary>
        /// Same as the method above, but with the session cutoff lowPassCutOff_IMU. The getters
        /// below do the same for AccY, AccZ and the gyro axes, all using the IMU sample period.
        /// </summary>
        public void NXGet_IMU_AccX(ref double[] xData_IMU_Time, ref double[] yData_IMU_Acc)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_AccX_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff_IMU, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU_Acc);

        }
        public void NXGet_IMU_AccY(ref double[] xData_IMU_Time, ref double[] yData_IMU_Acc)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_AccY_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff_IMU, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU_Acc);

        }
        public void NXGet_IMU_AccZ(ref double[] xData_IMU_Time, ref double[] yData_IMU_Acc)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_AccZ_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff_IMU, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU_Acc);

        }

        public void NXGet_IMU_GyrX(ref double[] xData_IMU_Time, ref double[] yData_IMU)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_GyrX_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff_IMU, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU);

        }
        public void NXGet_IMU_GyrY(ref double[] xData_IMU_Time, ref double[] yData_IMU)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_GyrY_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff_IMU, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU);

        }
        public void NXGet_IMU_GyrZ(ref double[] xData_IMU_Time, ref double[] yData_IMU)
        {
            double[] yData_IMU_Raw = null;
            Get_IMU_GyrZ_RAW(ref xData_IMU_Time, ref yData_IMU_Raw);

            NX_Get_LPF_DataArray(lowPassCutOff_IMU, sampleTimePeriod_IMU_100Hz, yData_IMU_Raw, ref yData_IMU);

        }

        /// <summary>
        /// Clears and nulls the message and sync lists; any access to them afterwards throws
        /// NullReferenceException until they are set again.
        /// </summary>
        private void nxIMU_RemoveList()
        {
            nxIMU_DataItemList.Clear();
            nxIMU_DataItemList = null;
            nxIMU_MsgList.Clear();
            nxIMU_MsgList = null;

            nxIMU_TimeStamp_SYNC_MsgList.Clear();
            nxIMU_TimeStamp_SYNC_MsgList = null;

            nxGNSS_TimeStamp_SYNC_MsgList.Clear();
            nxGNSS_TimeStamp_SYNC_MsgList = null;

            nxGNSS_TimeStamp_SYNC_Msg_Removed_List.Clear();
            nxGNSS_TimeStamp_SYNC_Msg_Removed_List = null;
        }

        /// <summary>
        /// Build order matters. The TOW step reads both sync lists, so it runs after the two build
        /// steps before it, and the FIFO and time-base steps come after it.
        /// </summary>
        private void nxIMU_GetDataList()
        {

            nxBuild_GNSS_TimeStamp_List();
            NXN_Build_IMU_TimeStamp_SYNC_List();
            NXN_Calc_IMUSyncList_Item_TOW();
            NXN_Build_IMU_FIFO_List();
            nxBuild_IMU_TimeBase();
        }

        /// <summary>
        /// Gives every IMU sync message a time of week taken from the sync pair nearest its logger
        /// millisecond count. idx is only an output and is overwritten for each message. Example:
        /// espMilliS 5200 with reference pulse 5000 and reference TOW 100000 gives 100300.
        /// </summary>
        private void NXN_Calc_IMUSyncList_Item_TOW()
        {

            int idx = 0;
            for (int n = 0; n < nxIMU_TimeStamp_SYNC_MsgList.Count; n++)
            {
                NX_IMU_ISR_TS_SYNC_TEMP_MSG nxTemp = nxIMU_TimeStamp_SYNC_MsgList[n];
                NX_FindClosest_ESP32_GNSS_SYNC_MSG(nxTemp.espMilliS, ref idx);
                NX_MSG_TMS_REF nxRef = nxGNSS_TimeStamp_SYNC_MsgList[idx];

                // Maps the logger millisecond counter to satellite time through the nearest sync
                // pair: offset from the reference pulse plus that pulse's time of week.
                nxTemp.tsTOW = nxTemp.espMilliS - nxRef.tsESP_PPS_ZeroRef + nxRef.tsUBX_TOW_ZeroRef;
            }
        }

        /// <summary>
        /// Finds the nearest sync pair by logger pulse time in a list ascending by
        /// tsESP_PPS_ZeroRef; a value past the last pulse maps to the last index. Example: pulses
        /// at 1000 and 2000 with value 1400 give index 0, and a tie goes to the later pair.
        /// </summary>
        private void NX_FindClosest_ESP32_GNSS_SYNC_MSG(double esp32Value, ref int idx)
        {
            // Handled first because the First call below would find no element and throw.
            if (nxGNSS_TimeStamp_SYNC_MsgList[nxGNSS_TimeStamp_SYNC_MsgList.Count - 1].tsESP_PPS_ZeroRef < esp32Value)
            {
                idx = nxGNSS_TimeStamp_SYNC_MsgList.Count - 1;
                return;
            }



            NX_MSG_TMS_REF nxToFind = nxGNSS_TimeStamp_SYNC_MsgList
                .Where(x => x.tsESP_PPS_ZeroRef >= esp32Value)
                .First();
            int i = nxGNSS_TimeStamp_SYNC_MsgList.IndexOf(nxToFind);
            idx = i;

            // Index 0 has no earlier pair to compare against, so it stands.
            if (idx == 0)
                return;

            double x1, x0;
            x1 = nxGNSS_TimeStamp_SYNC_MsgList[i].tsESP_PPS_ZeroRef;
            x0 = nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsESP_PPS_ZeroRef;
            double x1_esp = x1 - esp32Value;
            double x0_esp = esp32Value - x0;

            if (x0_esp < x1_esp)
                idx = i - 1;
            else
                idx = i;


        }




    }
}
