/*
 * Holds one run of GNSS and IMU samples keyed by time of week, picks a local origin near the start
 * time, and turns latitude and longitude into east-west, north-south and resultant position
 * vectors from that origin. From those vectors it derives odometer distance, values interpolated
 * at the finish time, and a distance series integrated from 100 Hz speed. The caller fills the
 * public arrays, startTOW_Time and finishTOW_Time, and NX_Find_StartFinish_Indexes turns the two
 * times into sample indexes that later steps read. One of the two NX_Find_LatLon_AtStartTime
 * methods then sets the origin fields, NX_Build_PositionVectos fills the vector lists from that
 * origin, and nxPositionVector_Step_THREE reads those lists and indexes and ends by running the
 * speed integration. Every time search assumes its TOW array ascends.
 */
using System.Collections.Generic;
using System.Linq;

namespace NX_Session
{
   public class GNSS_PositionVectorItem
    {
        /// <summary>
        /// Selects where the origin comes from: a trimmed mean of samples around the start time, or
        /// a least-squares fit evaluated at the start time; None leaves the origin fields untouched
        /// by both finder methods.
        /// </summary>
        public enum enGNSS_Origin_Type { None, Mean, LeastSqrsFit };
        /// <summary>
        /// Selects which height series goes to the ECEF builders and which height becomes the
        /// origin altitude; None passes a null height array to those builders.
        /// </summary>
        public enum enALtitide { None, HeightAboveEllipsoid, HeightAboveMeanSeaLevel };
        /// <summary>
        /// Picks the routine NX_Build_PositionVectos calls; None makes it do nothing.
        /// </summary>
        public enum enLatLonConverter { None, VINCENTY_ELLIPSOID, ECEF_HIGH_PRECISION, ECEF_WELVAVEL };

        /// <summary>
        /// These defaults are overwritten by the constructor, so only its arguments decide the
        /// three modes.
        /// </summary>
        public enGNSS_Origin_Type enGNSS_Origin_Type_State = enGNSS_Origin_Type.Mean;
        public enALtitide enALtitide_State = enALtitide.None;
        public enLatLonConverter enLatLonConverter_State = enLatLonConverter.None;
        
        public double region_TOW_time_Begin = 0;
        public double region_TOW_time_End = 0;
        public double startTOW_Time = 0;
        public double finishTOW_Time = 0;
        /// <summary>
        /// Index of the last 20 Hz sample strictly before startTOW_Time and of the first at or
        /// after finishTOW_Time; together they bound the half-open range that the nxGetList methods
        /// copy.
        /// </summary>
        public int idxBefore_StartTOW_Time = 0;
        public int idxAfter_FinishTOW_Time = 0;
        public int idxBeginZone = 0;
        public double samplePeriod_20hz = 0.05;  // 20 hz;
        public double samplePeriod_100hz = 0.01;  // 100 hz;
        /// <summary>
        /// The same start and finish indexes, found in the 100 Hz GNSS and IMU time arrays; the
        /// GNSS start index is where the speed integration begins.
        /// </summary>
        public int idxGNSS_100hz_Before_StartTOW_Time = 0;
        public int idxGNSS_100hz_After_FinishTOW_Time = 0;
        public int idxIMU_100hz_Before_StartTOW_Time = 0;
        public int idxIMU_100hz_After_FinishTOW_Time = 0;

        /// <summary>
        /// Origin of the local frame, set by the mean or least-squares finder depending on the
        /// origin type, and read by the vector builders and the distance search.
        /// </summary>
        public double originLAT = 0;
        public double originLON = 0;


        /// <summary>
        /// Height of the origin, chosen by NX_Assign_Altitude_Origin from the mean or fitted
        /// heights.
        /// </summary>
        public double originAltitude = 0;

        public System.Collections.Generic.List<int> veItemNoList = null;
        /// <summary>
        /// Base 20 Hz time-of-week series; it must ascend, and its length sets idxEndZone. The
        /// latitude, longitude and height arrays are read with the same indexes.
        /// </summary>
        public double[] pvtGNSS_TOWArray = null;
        public double[] pvtLatArray = null;
        public double[] pvtLonArray = null;
        public double[] pvtHamslArray = null;
        public double[] pvtHaeArray = null;
        public double[] pvtSpeedArray = null;
        public double[] pvtIMU_TOW_20hz_Array = null;
        public double[] pvtIMU_AccX_20hz_Array = null;
        /// <summary>
        /// pvtGNSS_Distance_100hz_Array is produced by NX_Integrate_100hz_Speed from the 100 Hz
        /// speed series and ends up the same length as it.
        /// </summary>
        public double[] pvtGNSS_TOW_100hz_Array = null;
        public double[] pvtGNSS_Distance_100hz_Array = null;
        public double[] pvtGNSS_Speed_100hz_Array = null;
        public double[] pvtGNSS_Speed_Acc_100hz_Array = null;
        public double[] pvtIMU_TOW_100hz_Array = null;
        public double[] pvtIMU_AccX_100hz_Array = null;
        /// <summary>
        /// The vector lists are filled from index 0 to idxEndZone by NX_Build_PositionVectos, and
        /// xyOdometer_List by nxPositionVector_Step_THREE; the code reads them with the same
        /// indexes as pvtGNSS_TOWArray.
        /// </summary>
        public System.Collections.Generic.List<double> yAxisPositionVector_NorthSouth_List = null;
        public System.Collections.Generic.List<double> xAxisPositionVector_EastWest_List = null;
        public System.Collections.Generic.List<double> PositionVector_FromOrigin_ToLocation_List = null;
        public System.Collections.Generic.List<double> xyOdometer_List = null;

        /// <summary>
        /// Trimmed means of the window around the start time; latitude and longitude are rounded to
        /// seven decimals.
        /// </summary>
        public double meanLAT = 0;
        public double meanLON = 0;
        public double meanHAMSL = 0;
        public double meanHAE = 0;

        /// <summary>
        /// Values of the least-squares fits at the start time; latitude and longitude are rounded
        /// to seven decimals.
        /// </summary>
        public double lsfLAT = 0;
        public double lsfLON = 0;
        public double lsfHAMSL = 0;
        public double lsfHAE = 0;

        public GNSS_PositionVectorItem(enLatLonConverter _enLatLonConverter, enGNSS_Origin_Type _enGNSS_Origin_Type, enALtitide _enALtitide = enALtitide.None)
        {
            enGNSS_Origin_Type_State = _enGNSS_Origin_Type;
            enALtitide_State = _enALtitide;
            enLatLonConverter_State = _enLatLonConverter;
        }

        /// <summary>
        /// Span from the start mark to the finish mark, in the arrays' time-of-week units.
        /// </summary>
        public double elapsedFinishTime
        {
            get
            {
                return finishTOW_Time - startTOW_Time;
            }
        }

        /// <summary>
        /// Last valid index of pvtGNSS_TOWArray, or -1 when it is null or empty; the builders use
        /// it as an inclusive upper bound.
        /// </summary>
        public int idxEndZone
        {
            get
            {
                int endZone = pvtArrayCount();

                if (endZone > 0)
                    return endZone - 1;

                return (-1);
            }
        }

        public double NX_GetGNSS_SamplePeriod_20hz()
        {
            return samplePeriod_20hz;
        }

        /// <summary>
        /// The rate is the inverse of the period, so 0.05 gives 20 samples per second.
        /// </summary>
        public double NX_GetGNSS_SampleRate_20hz()
        {
            return (1.0 / samplePeriod_20hz);
        }

        public double NX_GetGNSS_SamplePeriod_100hz()
        {
            return samplePeriod_100hz;
        }

        /// <summary>
        /// 0.01 gives 100 samples per second.
        /// </summary>
        public double NX_GetGNSS_SampleRate_100hz()
        {
            return (1.0 / samplePeriod_100hz);
        }

        /// <summary>
        /// Treats a missing time array as zero samples, so idxEndZone returns -1 instead of
        /// throwing.
        /// </summary>
        private int pvtArrayCount()
        {
            if (pvtGNSS_TOWArray == null)
                return 0;

            return pvtGNSS_TOWArray.Length;
        }


        /// <summary>
        /// Height array matching the altitude mode, for the ECEF builders; null when the mode is
        /// None.
        /// </summary>
        private double[] NX_GetOrigin_Altitude()
        {
            switch (enALtitide_State)
            {
                case enALtitide.HeightAboveEllipsoid:

                    return pvtHaeArray;

                case enALtitide.HeightAboveMeanSeaLevel:

                    return pvtHamslArray;
            }
            return null;
        }

        /// <summary>
        /// Values at finishTOW_Time, interpolated by nxPositionVector_Step_THREE between the two
        /// samples around it.
        /// </summary>
        public double finishTime_DistanceTravelled_PositionVector_XY_FromOrigin   {set;get;}
        public double finishTime_DistanceTravelled_Odometer { set; get; }
        public double finishTime_xAxisPV_Lon { set; get; }
        public double finishTime_yAxisPV_Lat { set; get; }


        /// <summary>
        /// Copies entries from idxBefore_StartTOW_Time up to but not including
        /// idxAfter_FinishTOW_Time; for example, 100 and 300 give the 200 values at indexes 100 to
        /// 299. The sample at the finish index is left out, and the list must already be built.
        /// </summary>
        public System.Collections.Generic.List<double> nxGetList_PositionVectors_XY_Resultant()
        {
            System.Collections.Generic.List<double> xList = new System.Collections.Generic.List<double>();
            for (int x = idxBefore_StartTOW_Time; x < idxAfter_FinishTOW_Time; x++)
            {
                xList.Add(PositionVector_FromOrigin_ToLocation_List[x]);
            }
            return xList;
        }

        public System.Collections.Generic.List<double> nxGetList_PositionVectors_NorthSouth_Y()
        {

            System.Collections.Generic.List<double> xList = new System.Collections.Generic.List<double>();

            for (int x = idxBefore_StartTOW_Time; x < idxAfter_FinishTOW_Time; x++)
            {
                xList.Add(yAxisPositionVector_NorthSouth_List[x]);
            }

            return xList;

        }

        public System.Collections.Generic.List<double> nxGetList_PositionVectors_EastWest_X()
        {
            System.Collections.Generic.List<double> xList = new System.Collections.Generic.List<double>();

            for (int x = idxBefore_StartTOW_Time; x < idxAfter_FinishTOW_Time; x++)
            {
                xList.Add(xAxisPositionVector_EastWest_List[x]);
            }

            return xList;
        }

        /// <summary>
        /// Same range, applied to the odometer list, which nxPositionVector_Step_THREE must have
        /// built first.
        /// </summary>
        public System.Collections.Generic.List<double> nxGetList_PositionVectors_Odometer()
        {
            System.Collections.Generic.List<double> xList = new System.Collections.Generic.List<double>();

            for (int x = idxBefore_StartTOW_Time; x < idxAfter_FinishTOW_Time; x++)
            {
                xList.Add(xyOdometer_List[x]);
            }

            return xList;
        }

        /// <summary>
        /// Nearest-neighbour search in an ascending array. closest is the first element at or above
        /// dataValue, and FindIndex recovers its position; the gap to it is then compared with the
        /// gap to the element before, and the nearer one wins, with a tie going to the later one.
        /// In [10.00, 10.05, 10.10], 10.02 gives index 0 (0.02 &lt; 0.03) and 10.03 gives index 1.
        /// dataValue must lie above the first element and at or below the last.
        /// </summary>
        public void NX_FindClosest(double dataValue, double[] dataArray, ref int idx)
        {
            double closest = dataArray.Where(x => x >= dataValue).First();
            int equalOrGreaterIdx = System.Array.FindIndex(dataArray, x => x >= closest);
            double difAfter = closest - dataValue;
            double difBefore = dataValue - dataArray[equalOrGreaterIdx - 1];

            if (difBefore < difAfter)
                idx = equalOrGreaterIdx - 1;
            else
                idx = equalOrGreaterIdx;
        }

        /// <summary>
        /// Index just before the first element at or above dataValue, so an exact match returns the
        /// previous sample: with [10.00, 10.05], 10.05 gives 0. A value at or below the first
        /// element yields -1, and one above the last makes First throw.
        /// </summary>
        public void NX_FindClosestBefore(double dataValue, double[] dataArray, ref int idx)
        {
            double closest = dataArray.Where(x => x >= dataValue).First();
            int equalOrGreaterIdx = System.Array.FindIndex(dataArray, x => x >= closest);
            idx = equalOrGreaterIdx - 1;
        }

        /// <summary>
        /// Index of the first element at or above dataValue, so an exact match returns that element
        /// itself.
        /// </summary>
        public void NX_FindClosestAfter(double dataValue, double[] dataArray, ref int idx)
        {
            double closest = dataArray.Where(x => x >= dataValue).First();
            int equalOrGreaterIdx = System.Array.FindIndex(dataArray, x => x >= closest);
            idx = equalOrGreaterIdx;
        }

        /// <summary>
        /// Brackets the run from outside in each of the three time arrays: the start index is the
        /// sample strictly before startTOW_Time, and the finish index is the first at or after
        /// finishTOW_Time. All three arrays must be set and must cover both marks. If a search
        /// throws, its field is left at 0.
        /// </summary>
        public void NX_Find_StartFinish_Indexes()
        {
            idxBefore_StartTOW_Time = 0;
            NX_FindClosestBefore(startTOW_Time, pvtGNSS_TOWArray, ref idxBefore_StartTOW_Time);
            idxAfter_FinishTOW_Time = 0;
            NX_FindClosestAfter(finishTOW_Time, pvtGNSS_TOWArray, ref idxAfter_FinishTOW_Time);

            idxGNSS_100hz_Before_StartTOW_Time = 0;
            NX_FindClosestBefore(startTOW_Time, pvtGNSS_TOW_100hz_Array, ref idxGNSS_100hz_Before_StartTOW_Time);
            idxGNSS_100hz_After_FinishTOW_Time = 0;
            NX_FindClosestAfter(finishTOW_Time, pvtGNSS_TOW_100hz_Array, ref idxGNSS_100hz_After_FinishTOW_Time);

            idxIMU_100hz_Before_StartTOW_Time = 0;
            NX_FindClosestBefore(startTOW_Time, pvtIMU_TOW_100hz_Array, ref idxIMU_100hz_Before_StartTOW_Time);
            idxIMU_100hz_After_FinishTOW_Time = 0;
            NX_FindClosestAfter(finishTOW_Time, pvtIMU_TOW_100hz_Array, ref idxIMU_100hz_After_FinishTOW_Time);


        }

        /// <summary>
        /// Returns the enum member's name, for example "LeastSqrsFit".
        /// </summary>
        public string NX_GetOrigin_Type_ToString()
        {
            return enGNSS_Origin_Type_State.ToString();
        }


        public string NX_GetOrigin_Altitude_Type_ToString()
        {
            return enALtitide_State.ToString();
        }

        /// <summary>
        /// Picks originAltitude to match the origin type. The Mean branch uses meanHAMSL or
        /// meanHAE, or 0 when the altitude mode is None. The least-squares branch uses lsfHAMSL for
        /// mean-sea-level and lsfHAE for every other mode. With origin type None the value is left
        /// as it was. Both finders call this, so the mean finder under LeastSqrsFit takes whatever
        /// the lsf fields hold at that moment.
        /// </summary>
        private void NX_Assign_Altitude_Origin()
        {
            if (enGNSS_Origin_Type_State == enGNSS_Origin_Type.Mean)
            {
                if (enALtitide_State == enALtitide.HeightAboveMeanSeaLevel)
                {
                    originAltitude = meanHAMSL;
                }
                else if (enALtitide_State == enALtitide.HeightAboveEllipsoid)
                {
                    originAltitude = meanHAE;
                }
                else
                    originAltitude = 0;

            }
            else if (enGNSS_Origin_Type_State == enGNSS_Origin_Type.LeastSqrsFit)
            {
                if (enALtitide_State == enALtitide.HeightAboveMeanSeaLevel)
                {
                    originAltitude = lsfHAMSL;

                }
                else
                {
                    originAltitude = lsfHAE;
                }

            }
        }

        /// <summary>
        /// The average is taken over the samples from the one closest to half a second before the
        /// start time up to the one closest to half a second after it. At 20 Hz that is about 20
        /// samples, which gives outlyerIdx = 20 / 5 = 4.
        /// </summary>
        public void NX_Find_LatLon_AtStartTime_From_StatsMean()
        {
            double startTime = startTOW_Time;
            int idxBeforeStartTOW = idxBefore_StartTOW_Time;

            NX_FindClosest(startTime, pvtGNSS_TOWArray, ref idxBeforeStartTOW);
            int seedIdx_1 = 0;
            NX_FindClosest(startTime - 0.5, pvtGNSS_TOWArray, ref seedIdx_1);

            int seedIdx_2 = 0;
            NX_FindClosest(startTime + 0.5, pvtGNSS_TOWArray, ref seedIdx_2);

            // sampleIdx counts steps, not samples: the inclusive loop below gathers sampleIdx + 1
            // values, so at 20 Hz 21 go in and 17 remain after 4 are trimmed. Integer division
            // truncates, so 22 / 5 = 4, and with fewer than 5 steps nothing is trimmed.
            int sampleIdx = seedIdx_2 - seedIdx_1;
            int outlyerIdx = (sampleIdx / 5);

            NXMathTools.NXStats nxStats = new NXMathTools.NXStats();
            System.Collections.Generic.List<double> xList_Lat = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Lon = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Ham = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Hae = new System.Collections.Generic.List<double>();


            for (int x = seedIdx_1; x <= seedIdx_2; x++)
            {
                // Latitude and longitude are rounded to seven decimals before sorting; heights are
                // kept as read.
                xList_Lat.Add(System.Math.Round(pvtLatArray[x], 7));
                xList_Lon.Add(System.Math.Round(pvtLonArray[x], 7));
                xList_Ham.Add(pvtHamslArray[x]);
                xList_Hae.Add(pvtHaeArray[x]);
            }

            // Each list is sorted on its own, so entry i of one list no longer belongs to the same
            // sample as entry i of another; only the means are used afterwards.
            xList_Lat.Sort();
            xList_Lon.Sort();
            xList_Ham.Sort();
            xList_Hae.Sort();

            // After sorting, these calls remove the outlyerIdx largest entries of each list. The
            // lowest values stay in the mean.
            xList_Lat.RemoveRange((xList_Lat.Count - outlyerIdx), outlyerIdx);
            xList_Lon.RemoveRange((xList_Lon.Count - outlyerIdx), outlyerIdx);
            xList_Ham.RemoveRange((xList_Ham.Count - outlyerIdx), outlyerIdx);
            xList_Hae.RemoveRange((xList_Hae.Count - outlyerIdx), outlyerIdx);

            meanLAT = System.Math.Round(nxStats.Mean(xList_Lat.ToArray()), 7);
            meanLON = System.Math.Round(nxStats.Mean(xList_Lon.ToArray()), 7);
            meanHAMSL = (nxStats.Mean(xList_Ham.ToArray()));
            meanHAE = (nxStats.Mean(xList_Hae.ToArray()));

            // Only the Mean origin type moves the horizontal origin here; the means are stored
            // whatever the type.
            if (enGNSS_Origin_Type_State == enGNSS_Origin_Type.Mean)
            {
                originLAT = meanLAT;
                originLON = meanLON;
            }

            NX_Assign_Altitude_Origin();

        }

        public void NX_Find_LatLon_AtStartTime_From_LeastSquaresFit()
        {
            double startTime = startTOW_Time;

            int idxBeforeStartTOW = 0;

            NX_FindClosest(startTime, pvtGNSS_TOWArray, ref idxBeforeStartTOW);

            int seedIdx_1 = 0;
            // The fit window runs from the sample nearest two seconds before the start to the one
            // nearest 0.1 s after it, so at 20 Hz about 40 samples precede the start and 2 follow
            // it. Each fit is then evaluated at startTime itself.
            NX_FindClosest(startTime - 2, pvtGNSS_TOWArray, ref seedIdx_1);

            int seedIdx_2 = 0;
            NX_FindClosest(startTime + 0.10, pvtGNSS_TOWArray, ref seedIdx_2);

            NXMathTools.NXStats nxStats = new NXMathTools.NXStats();

            System.Collections.Generic.List<double> xList_TOW = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Lat = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Lon = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Ham = new System.Collections.Generic.List<double>();
            System.Collections.Generic.List<double> xList_Hae = new System.Collections.Generic.List<double>();


            for (int x = seedIdx_1; x <= seedIdx_2; x++)
            {
                xList_TOW.Add(pvtGNSS_TOWArray[x]);
                xList_Lat.Add(System.Math.Round(pvtLatArray[x], 7));
                xList_Lon.Add(System.Math.Round(pvtLonArray[x], 7));
                xList_Ham.Add(pvtHamslArray[x]);
                xList_Hae.Add(pvtHaeArray[x]);
            }


            double[] x_towArray = xList_TOW.ToArray();
            double[] y_Lat = xList_Lat.ToArray();
            double[] y_Lon = xList_Lon.ToArray();
            double[] y_Ham = xList_Ham.ToArray();
            double[] y_Hae = xList_Hae.ToArray();


            double LSFpointZero = 0;
            double LSFpointOne = 0;
            double LSFpointTwo = 0;
            NXMathTools.CurveFit curvitFit = new NXMathTools.CurveFit();
            // The same CurveFit object fits each series against time and is evaluated at startTime
            // before the next series is fitted. The three ref outputs are overwritten on each call
            // and are not read afterwards.
            curvitFit.LeastSquaresFit(x_towArray, y_Lat, ref LSFpointZero, ref LSFpointOne, ref LSFpointTwo);
            double lat = curvitFit.LSFInterpolate((startTime));
            lsfLAT = System.Math.Round(lat, 7);

            curvitFit.LeastSquaresFit(x_towArray, y_Lon, ref LSFpointZero, ref LSFpointOne, ref LSFpointTwo);
            double lon = curvitFit.LSFInterpolate((startTime));
            lsfLON = System.Math.Round(lon, 7);

            curvitFit.LeastSquaresFit(x_towArray, y_Ham, ref LSFpointZero, ref LSFpointOne, ref LSFpointTwo);
            lsfHAMSL = curvitFit.LSFInterpolate((startTime));

            curvitFit.LeastSquaresFit(x_towArray, y_Hae, ref LSFpointZero, ref LSFpointOne, ref LSFpointTwo);
            lsfHAE = curvitFit.LSFInterpolate((startTime));

            // originLAT and originLON take the unrounded fitted values, while lsfLAT and lsfLON
            // hold them rounded to seven decimals.
            if (enGNSS_Origin_Type_State == enGNSS_Origin_Type.LeastSqrsFit)
            {
                originLAT = lat;
                originLON = lon;
            }
            NX_Assign_Altitude_Origin();
        }

        /// <summary>
        /// Dispatches to the converter named by enLatLonConverter_State over the whole array range,
        /// 0 to idxEndZone, and writes the three vector lists through ref arguments. With None no
        /// case matches and the lists keep their previous contents. The origin must be set first,
        /// and both ECEF routines also take originAltitude and the height array chosen by the
        /// altitude mode.
        /// </summary>
        public void NX_Build_PositionVectos()
        {
            NXMathTools.NX_GNSS_Build_PositionVector_Methods nxGnssItem = new NXMathTools.NX_GNSS_Build_PositionVector_Methods();

            switch (enLatLonConverter_State)
            {
                case enLatLonConverter.VINCENTY_ELLIPSOID:

                    nxGnssItem.NX_Build_PositionVectos_FromOrigin_ToCoordinateLocaton_VINCENTY_ELLIPSOID(0,
                                                                                               idxEndZone,
                                                                                               originLAT,
                                                                                               originLON,
                                                                                               pvtLatArray,
                                                                                               pvtLonArray,
                                                                                               ref yAxisPositionVector_NorthSouth_List,
                                                                                               ref xAxisPositionVector_EastWest_List,
                                                                                               ref PositionVector_FromOrigin_ToLocation_List);
                    break;
                case enLatLonConverter.ECEF_HIGH_PRECISION:

                    nxGnssItem.NX_Build_PositionVectos_X_Y_XY_ECEF_HIGH_PRECISION_CONVERTER(0,
                                                                                             idxEndZone,
                                                                                             originLAT,
                                                                                             originLON,
                                                                                             originAltitude,
                                                                                             pvtLatArray,
                                                                                             pvtLonArray,
                                                                                            NX_GetOrigin_Altitude(),
                                                                                             ref yAxisPositionVector_NorthSouth_List,
                                                                                             ref xAxisPositionVector_EastWest_List,
                                                                                             ref PositionVector_FromOrigin_ToLocation_List);
                    break;
                case enLatLonConverter.ECEF_WELVAVEL:


                    nxGnssItem.NX_Build_PositionVectos_X_Y_XY_RAW_ECEF_WELVAVEL(0,
                                                                             idxEndZone,
                                                                             originLAT,
                                                                             originLON,
                                                                             originAltitude,
                                                                             pvtLatArray,
                                                                             pvtLonArray,
                                                                             NX_GetOrigin_Altitude(),
                                                                             ref yAxisPositionVector_NorthSouth_List,
                                                                             ref xAxisPositionVector_EastWest_List,
                                                                             ref PositionVector_FromOrigin_ToLocation_List);
                    break;


            }
        }

        /// <summary>
        /// Must run after NX_Build_PositionVectos, because it copies the vector lists to arrays,
        /// and after NX_Find_StartFinish_Indexes, because it reads the start, finish and 100 Hz
        /// indexes.
        /// </summary>
        public void nxPositionVector_Step_THREE()
        {

            double start_xAxisPV_Lon = 0;
            double[] x_Lon = xAxisPositionVector_EastWest_List.ToArray();
            double[] y_Lat = yAxisPositionVector_NorthSouth_List.ToArray();
            double[] xy_PositionVector = PositionVector_FromOrigin_ToLocation_List.ToArray();
            double[] odo = null;

            NXMathTools.NX_GNSS_Build_PositionVector_Methods gnssDistance = new NXMathTools.NX_GNSS_Build_PositionVector_Methods();

            // The odometer is built from the east-west and north-south arrays, from the sample
            // before the start time through idxEndZone; the result replaces xyOdometer_List.
            gnssDistance.NX_Get_Builds_Odometer_From_XYData_Arrays(idxBefore_StartTOW_Time, idxEndZone, x_Lon, y_Lat, ref odo);
            xyOdometer_List = odo.ToList();

            // idxAfter_FinishTOW_Time is the first sample at or after the finish mark, so the
            // sample before it is strictly earlier and fract falls in (0, 1]. With samples at
            // 12.00 and 12.05 and a finish at 12.03, fract = 0.03 / 0.05 = 0.6. The index must be
            // at least 1.
            double dataA = pvtGNSS_TOWArray[idxAfter_FinishTOW_Time - 1];
            double dataB = pvtGNSS_TOWArray[idxAfter_FinishTOW_Time];
            double fract = (finishTOW_Time - dataA) / (dataB - dataA);
            // The same fraction is applied to each series at the same two indexes, so the odometer
            // array is also read at TOW-array positions.
            finishTime_DistanceTravelled_PositionVector_XY_FromOrigin = NX_SimpleLinearFit(idxAfter_FinishTOW_Time, fract, xy_PositionVector);
            finishTime_DistanceTravelled_Odometer = NX_SimpleLinearFit(idxAfter_FinishTOW_Time, fract, odo);
            finishTime_xAxisPV_Lon = NX_SimpleLinearFit(idxAfter_FinishTOW_Time, fract, x_Lon);
            finishTime_yAxisPV_Lat = NX_SimpleLinearFit(idxAfter_FinishTOW_Time, fract, y_Lat);

            // Runs last, using idxGNSS_100hz_Before_StartTOW_Time from
            // NX_Find_StartFinish_Indexes.
            NX_Integrate_100hz_Speed();
        }

        /// <summary>
        /// Straight-line interpolation between entries idx - 1 and idx: fract 0 gives the first
        /// entry, 1 gives the second, and 0.6 between 10 and 20 gives 16.
        /// </summary>
        private double NX_SimpleLinearFit(int idx, double fract, double[] dataArray)
        {
            double dataA = dataArray[idx - 1];
            double dataB = dataArray[idx];
            return ((dataB - dataA) * fract) + dataA;
        }

        private System.Collections.Generic.List<NX_Dat_Region.TimeDistanceItem> timeDistanceList = new System.Collections.Generic.List<NX_Dat_Region.TimeDistanceItem>();
        /// <summary>
        /// This walks forward from the sample before _startTOWTime until the distance from the
        /// origin exceeds reference_distance. It then interpolates the time at which that distance
        /// was reached. If the data never reach reference_distance, idxAfter stays -1 and the
        /// finish mark is NaN.
        /// </summary>
        public void NX_Get_FinishTime_ForTheDistance(double _startTOWTime, double reference_distance, ref double finish_time_mark)
        {
            int totalSampleCount = pvtGNSS_TOWArray.Length;
            double[] haeArray = pvtHaeArray;
            double oneSecond = 1.0;
            int endOneSecondIdx = 0;
            NX_FindClosest(_startTOWTime - oneSecond, pvtGNSS_TOWArray, ref endOneSecondIdx);

            int beginOneSecondIdx = 0;
            // The crossing search starts at the sample strictly before _startTOWTime and may run
            // to the end of the data.
            NX_FindClosestBefore(_startTOWTime, pvtGNSS_TOWArray, ref beginOneSecondIdx);

            List<NX_Dat_Region.TimeDistanceItem> xTimeDistanceList = new List<NX_Dat_Region.TimeDistanceItem>();
            xTimeDistanceList = new List<NX_Dat_Region.TimeDistanceItem>();

            NXMathTools.NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS NX_GNSS_ECEF_HIGH = new NXMathTools.NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS();
            int idxAfter = -1;
            for (int x = beginOneSecondIdx; x < totalSampleCount; x++)
            {
                double Lat = pvtLatArray[x];
                double Lon = pvtLonArray[x];
                // The distance from the origin uses originAltitude for both points, so height
                // changes between samples do not enter it; the origin fields must be set before
                // the call.
                double xyDistance = NX_GNSS_ECEF_HIGH.NX_GetDistance(originLAT, originLON, originAltitude, Lat, Lon, originAltitude);
                double towTime = pvtGNSS_TOWArray[x];
                double elapsedTowTime = towTime - _startTOWTime;
                xTimeDistanceList.Add(new NX_Dat_Region.TimeDistanceItem
                {
                    towTime = towTime,
                    distance = xyDistance,
                    elapsedTime = elapsedTowTime
                });



                // On the first pass, a StartTime entry with distance 0 is placed right after the
                // sample before the start, so the list runs: sample before start, start mark, then
                // later samples in time order.
                if (x == beginOneSecondIdx)
                {
                    xTimeDistanceList.Add(new NX_Dat_Region.TimeDistanceItem
                    {
                        towTime = _startTOWTime,
                        distance = 0,
                        elapsedTime = 0,
                        label = "StartTime"
                    });
                }


                // The test is strict, so a sample exactly at reference_distance does not end the
                // search. idxAfter is the list position of the crossing sample.
                if (reference_distance < xyDistance)
                {
                    idxAfter = xTimeDistanceList.Count - 1;
                    break;
                }
            }
            if (idxAfter < 0)
            {
                finish_time_mark = double.NaN;
                return;
            }

            int idxBefore = idxAfter - 1;
            // Because the list holds the StartTime entry, a crossing on the first sample after the
            // start interpolates from distance 0 at _startTOWTime rather than from the earlier
            // sample.
            double towTimeBefore = xTimeDistanceList[idxBefore].towTime;
            double towTimeAfter = xTimeDistanceList[idxAfter].towTime;
            double elapasedTowTimeAfter = towTimeAfter - _startTOWTime;
            double distBefore = xTimeDistanceList[idxBefore].distance;
            double sampleDistance = reference_distance - distBefore;
            double diffDist = xTimeDistanceList[idxAfter].distance - xTimeDistanceList[idxBefore].distance;
            double divDist = sampleDistance / diffDist;

            // For example, with 98 m before, 100.5 m after and a reference of 100 m, divDist = 2 /
            // 2.5 = 0.8. With the samples 0.05 s apart, the finish is 0.8 × 0.05 = 0.04 s after
            // towTimeBefore.
            finish_time_mark = ((divDist) * (towTimeAfter - towTimeBefore)) + towTimeBefore;
            double elapsedTowTime_Finish = finish_time_mark - _startTOWTime;


            // Inserted just before the crossing sample, that is, between it and the entry used as
            // the lower bound.
            xTimeDistanceList.Insert(xTimeDistanceList.Count - 1, new NX_Dat_Region.TimeDistanceItem
            {
                towTime = finish_time_mark,
                distance = reference_distance,
                elapsedTime = elapsedTowTime_Finish,
                label = "FinishTime"
            });


            // endSeedIdx_1 lands on the crossing sample itself, since its time matches exactly, so
            // the loop starts one past it and stops before the sample nearest one second later. At
            // 20 Hz that appends about 19 samples after the crossing.
            int endSeedIdx_1 = 0;
            NX_FindClosestAfter(towTimeAfter, pvtGNSS_TOWArray, ref endSeedIdx_1);

            int endSeedIdx_2 = 0;
            NX_FindClosest(towTimeAfter + oneSecond, pvtGNSS_TOWArray, ref endSeedIdx_2);

            for (int x = endSeedIdx_1 + 1; x < endSeedIdx_2; x++)
            {
                double Lat = pvtLatArray[x];
                double Lon = pvtLonArray[x];
                double xyDistance = NX_GNSS_ECEF_HIGH.NX_GetDistance(originLAT, originLON, originAltitude, Lat, Lon, originAltitude);
                xTimeDistanceList.Add(new NX_Dat_Region.TimeDistanceItem
                {
                    towTime = pvtGNSS_TOWArray[x],
                    elapsedTime = pvtGNSS_TOWArray[x] - _startTOWTime,
                    distance = xyDistance
                });


            }
        }

        /// <summary>
        /// Turns 100 Hz speed into a cumulative distance series aligned index for index with
        /// pvtGNSS_Speed_100hz_Array. Starting at idxGNSS_100hz_Before_StartTOW_Time, it steps
        /// three samples at a time and passes four consecutive speeds and the 0.01 s period to the
        /// Simpson's rule helper, whose three areas are appended in order. A step runs only while
        /// sample x + 3 exists.
        /// </summary>
        public void NX_Integrate_100hz_Speed()
        {
            NXMathTools.NXMaths xmaths = new NXMathTools.NXMaths();
            double areaZeroToOne = 0.0;
            double areaOneToTwo = 0.0;
            double areaTwoToThree = 0.0;

            System.Collections.Generic.List<double> xPartialDistancesTotal = new System.Collections.Generic.List<double>();
            double[] speedArray = pvtGNSS_Speed_100hz_Array;

            int sampleCount = speedArray.Length;
            // The leading 0 is the distance at the start sample; the running sum below begins at
            // index 1, so entry j is the distance after j intervals.
            xPartialDistancesTotal.Add(0);
            double timeExposure = NX_GetGNSS_SamplePeriod_100hz();
            for (int x = idxGNSS_100hz_Before_StartTOW_Time; x < sampleCount; x = x + 3)
            {
                if (!((x + 3) < speedArray.Length))
                    break;

                xmaths.Integrate_Composite_Simpsons_Rule(timeExposure, speedArray[x], speedArray[x + 1], speedArray[x + 2], speedArray[x + 3], ref areaZeroToOne, ref areaOneToTwo, ref areaTwoToThree);

                xPartialDistancesTotal.Add(areaZeroToOne);
                xPartialDistancesTotal.Add(areaOneToTwo);
                xPartialDistancesTotal.Add(areaTwoToThree);
            }

            System.Collections.Generic.List<double> xDistancesTotalAccumulate = new System.Collections.Generic.List<double>();
            xDistancesTotalAccumulate.Add(0);

            double tempAccu = 0.0;
            for (int x = 1; x < xPartialDistancesTotal.Count; x++)
            {
                tempAccu = xPartialDistancesTotal[x] + tempAccu;
                xDistancesTotalAccumulate.Add(tempAccu);
            }

            // Inserting one zero per sample before the start index shifts entry 0 of the running
            // sum onto that index, so distance is 0 up to and including the start sample.
            for (int x = 0; x < idxGNSS_100hz_Before_StartTOW_Time; x++)
                xDistancesTotalAccumulate.Insert(0, 0);



            pvtGNSS_Distance_100hz_Array = xDistancesTotalAccumulate.ToArray();

            // Samples past the last full step repeat the final distance. For example, with 1000
            // samples and a start index of 100, steps run x = 100 to 994, which gives 898 entries;
            // with 100 leading zeros that makes 998, and 2 copies pad it to 1000.
            int difIdx = pvtGNSS_Speed_100hz_Array.Length - pvtGNSS_Distance_100hz_Array.Length;
            if (difIdx != 0)
            {
                int lastIdx = xDistancesTotalAccumulate.Count - 1;
                double lastValue = xDistancesTotalAccumulate[lastIdx];
                for (int x = 0; x < difIdx; x++)
                {
                    xDistancesTotalAccumulate.Add(lastValue);
                }

                pvtGNSS_Distance_100hz_Array = xDistancesTotalAccumulate.ToArray();
            }

        }


    }
}
