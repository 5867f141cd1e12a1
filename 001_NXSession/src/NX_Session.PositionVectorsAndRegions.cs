/*
 * Turns a session's raw GNSS latitude and longitude series into signed east-west, north-south and
 * straight-line distances from a chosen origin, and into cumulative odometer arrays. It also finds
 * paddling-effort regions by running a threshold state machine over low-pass filtered Doppler
 * speed. Region work shares nxPaddleRegionList and nxThreshold_PaddleRegionList and runs in a
 * fixed order: regions are built, then their starts are moved by slope detection, then close
 * neighbours are merged, then each region gets a state. The gaps between regions also feed an IMU
 * AccX baseline estimate, and helpers give a Pearson correlation and a central-difference
 * derivative.
 */
using System;
using System.Collections.Generic;
using NXDatabase_MsgStreamDecoder;
using NXMathTools;

namespace NX_Session
{
   public partial class NX_Session
   {
      /// <summary>
      /// Fills three lists, sized to the whole latitude array, with distances in meters from
      /// (latOrigin, lonOrigin) for the samples between the indexes nearest towBegin and towEnd.
      /// Samples outside that range stay 0.0, so list index j still matches GNSS sample j. The
      /// east-west and north-south values are each measured along one axis and then given a sign.
      /// The straight-line value is the haversine distance and keeps its sign positive.
      /// </summary>
      public void NX_Build_PositionVectos_X_Y_XY_RAW_Haversine(double towBegin, double towEnd, double latOrigin, double lonOrigin,out List<double> yAxisPositionVector_NorthSouth_List, out List<double> xAxisPositionVector_EastWest_List, out List<double> PositionVector_FromOrigin_ToLocation_List)
      {
         NX_Haversine nx_Haversine = new NX_Haversine();
         double[] arrLAT = yData_GNSS_Lat_RAW;
         double[] arrLON = yData_GNSS_Lon_RAW;

         int idxBegin = 0;
         // Both ends of the range are mapped to sample indexes in xData_GNSS_Time_RAW, so the loop
         // below runs over indexes, not times.
         NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out idxBegin);

         int idxEnd = 0;
         NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out idxEnd);

         int jDim = yData_GNSS_Lat_RAW.Length;

         //make sure time is at least 1 sample before zero
         if (idxBegin == 0) idxBegin = 1;
         // Together with the line above, sample 0 is never filled. idxEnd is also pulled back from
         // jDim so that the inclusive loop (j <= idxEnd) stays inside the arrays.
         if (idxEnd == jDim) idxEnd = jDim - 1;


         yAxisPositionVector_NorthSouth_List = new List<double>();
         xAxisPositionVector_EastWest_List = new List<double>();
         PositionVector_FromOrigin_ToLocation_List = new List<double>();

         // Every slot is pre-filled with zero so the loop below can write by index instead of
         // appending.
         for (int j = 0; j < jDim; j++)
         {
            yAxisPositionVector_NorthSouth_List.Add(0.0);
            xAxisPositionVector_EastWest_List.Add(0.0);
            PositionVector_FromOrigin_ToLocation_List.Add(0.0);
         }

         double origin_Lat = latOrigin;
         double origin_Lon = lonOrigin;

         for (int j = idxBegin; j <= idxEnd; j++)
         {
            int latSign = (arrLAT[j] - origin_Lat) >= 0.0 ? 1 : -1;
            int lonSign = (arrLON[j] - origin_Lon) >= 0.0 ? 1 : -1;

            // GetDistance is scaled by 1000 here, so a result of 0.0123 becomes 12.3 m.
            double distance = nx_Haversine.GetDistance(origin_Lat, origin_Lon, arrLAT[j], arrLON[j]) * 1000.0;  //km to meters
            PositionVector_FromOrigin_ToLocation_List[j] = distance;

            // The latitude is held at the origin's value, so only the longitude changes and the
            // result is the east-west leg alone, before the sign is applied.
            double _x = nx_Haversine.GetDistance(origin_Lat, origin_Lon, origin_Lat, arrLON[j]) * 1000.0;  //km to meters
            _x = _x * lonSign;   //make it a negative number
            xAxisPositionVector_EastWest_List[j] = _x;

            // The longitude is held at the origin's value, so this leg measures only the
            // north-south change.
            double _y = nx_Haversine.GetDistance(origin_Lat, origin_Lon, arrLAT[j], origin_Lon) * 1000.0;
            _y = _y * latSign;
            yAxisPositionVector_NorthSouth_List[j] = _y;
         }
      }

      //original, may have decimal point, bad if not aligned with SW
      public void DEP_NX_Build_PositionVectos_X_Y_XY_ECEF_HIGH_PRECISION_CONVERTER(double towBegin, double towEnd, double originLAT, double originLON, double originALT, ref List<double> yAxisPositionVector_NorthSouth_List, ref List<double> xAxisPositionVector_EastWest_List, ref List<double> PositionVector_FromOrigin_ToLocation_List)
      {
         // Because the parameters are ref, the caller's variables end up pointing at the lists
         // built in this method. It does the same per-sample work as the haversine version, but
         // through the ECEF high-precision converter, and passes heights above mean sea level.
         yAxisPositionVector_NorthSouth_List = new List<double>();
         xAxisPositionVector_EastWest_List = new List<double>();
         PositionVector_FromOrigin_ToLocation_List = new List<double>();

         yAxisPositionVector_NorthSouth_List.Add(0.0);
         xAxisPositionVector_EastWest_List.Add(0.0);
         PositionVector_FromOrigin_ToLocation_List.Add(0.0);


         double[] arrLAT = yData_GNSS_Lat_RAW;
         double[] arrLON = yData_GNSS_Lon_RAW;
         double[] arrALT = yData_GNSS_HeightAboveMeanSeaLevel;
         double[] arrALTellip= yData_GNSS_HeightAboveEllipsoid;

         int idxBegin = 0;
         NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out idxBegin);

         int idxEnd = 0;
         NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out idxEnd);

         double origin_Lat = originLAT;
         double origin_Lon = originLON;
         double origin_Alt = originALT;

         int jDim = yData_GNSS_Lat_RAW.Length;

         //make sure time is at least 1 sample before zero
         if (idxBegin == 0) idxBegin = 1;
         // Same clamping as the haversine method: index 0 is skipped and idxEnd is kept below jDim
         // for the inclusive loop.
         if (idxEnd == jDim) idxEnd = jDim - 1;


         yAxisPositionVector_NorthSouth_List = new List<double>();
         xAxisPositionVector_EastWest_List = new List<double>();
         PositionVector_FromOrigin_ToLocation_List = new List<double>();



         // The lists are zero-filled to the full sample count so that unfilled samples outside the
         // time range read as 0.0.
         for (int j = 0; j < jDim; j++)
         {
            yAxisPositionVector_NorthSouth_List.Add(0.0);
            xAxisPositionVector_EastWest_List.Add(0.0);
            PositionVector_FromOrigin_ToLocation_List.Add(0.0);
         }


         arrLAT = yData_GNSS_Lat_RAW;
         arrLON = yData_GNSS_Lon_RAW;
         arrALT = yData_GNSS_HeightAboveMeanSeaLevel;
         double _distNorthSouth = 0.0;
         double _distEastWest = 0.0;
         double _distPointToPoint = 0.0;
         // One converter instance serves every sample in the loop.
         NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS nxConv = new NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS();
         for (int j = idxBegin; j <= idxEnd; j++)
         {
            // The sign rule matches the haversine method: at or north of the origin, and at or
            // east of it, counts as positive.
            int latSign = (arrLAT[j] - origin_Lat) >= 0.0 ? 1 : -1;
            int lonSign = (arrLON[j] - origin_Lon) >= 0.0 ? 1 : -1;

            #region RAW DATA
            double _lat = arrLAT[j];
            double _lon = arrLON[j];
            double _alt = arrALT[j];
            // The origin altitude and the sample's mean-sea-level height are passed with both
            // positions. The two single-axis legs below also pass the sample's height, so any
            // height difference from origin_Alt is part of each leg's input.
            _distPointToPoint = nxConv.NX_GetDistance(origin_Lat, origin_Lon, origin_Alt, _lat, _lon, _alt);
            PositionVector_FromOrigin_ToLocation_List[j] = _distPointToPoint;            

            _distEastWest = nxConv.NX_GetDistance(origin_Lat, origin_Lon, origin_Alt, origin_Lat, _lon, _alt);
            _distEastWest = _distEastWest * lonSign;
            xAxisPositionVector_EastWest_List[j] = _distEastWest;

            _distNorthSouth = nxConv.NX_GetDistance(origin_Lat, origin_Lon, origin_Alt, _lat, origin_Lon, _alt);
            _distNorthSouth = _distNorthSouth * latSign;
            yAxisPositionVector_NorthSouth_List[j] = _distNorthSouth;
         }
               #endregion
      }

      //better, smaller chart, still may have a decimal point not aligned with another session
      public void NX_Build_PositionVectos_X_Y_XY_ECEF_HIGH_PRECISION_CONVERTER(double towBegin, double towEnd, double originLAT, double originLON, double originALT, ref List<double> yAxisPositionVector_NorthSouth_List, ref List<double> xAxisPositionVector_EastWest_List, ref List<double> PositionVector_FromOrigin_ToLocation_List)
      {

         // The per-sample work is handed to NX_BuildPositionVectors_BASE. The only difference from
         // the method further down is the converter object given to the builder here.
         NX_BuildPositionVectors_BASE bpvBase = new NX_BuildPositionVectors_BASE(new NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS());

         int idxBegin = 0;
         NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out idxBegin);

         int idxEnd = 0;
         // The two indexes go to the builder exactly as NX_FindClosest returned them, with no
         // clamping in this method.
         NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out idxEnd);
         


         // NX_Setup gets the sample count first. The origin, source arrays and index range are
         // assigned next, and NX_Build_PositionVectors runs only after all of them are set.
         bpvBase.NX_Setup(yData_GNSS_Lat_RAW.Length);
         bpvBase.yAxis_Origin_ZERO_Lat = originLAT;
         bpvBase.xAxis_Origin_ZERO_Lon = originLON;
         bpvBase.Origin_ALT = originALT;         
         bpvBase.pvtLatArray = yData_GNSS_Lat_RAW;
         bpvBase.pvtLonArray = yData_GNSS_Lon_RAW;
         bpvBase.pvtHamslArray = yData_GNSS_HeightAboveMeanSeaLevel;
         bpvBase.pvtHaeArray = yData_GNSS_HeightAboveEllipsoid;
         bpvBase.idxBegin = idxBegin;
         bpvBase.idxEnd = idxEnd;
         bpvBase.pvtLat = yData_GNSS_Lat_RAW;
         bpvBase.pvtLon = yData_GNSS_Lon_RAW;

         bpvBase.NX_Build_PositionVectors();

         // The caller's three variables are replaced with the lists the builder holds after the
         // run.
         yAxisPositionVector_NorthSouth_List = bpvBase.yAxisPositionVector_NorthSouth_List;
         xAxisPositionVector_EastWest_List = bpvBase.xAxisPositionVector_EastWest_List;
         PositionVector_FromOrigin_ToLocation_List = bpvBase.PositionVector_FromOrigin_ToLocation_List;

      }

      //------------------  ECEF ->


      //need to address a static or reference address for the converter
      public void NX_Build_PositionVectos_X_Y_XY_RAW_ECEF_WELVAVEL(double towBegin, double towEnd, 
                                                               double originLAT, double originLON, double originALT, 
                                                               ref List<double> yAxisPositionVector_NorthSouth_List,
                                                               ref List<double> xAxisPositionVector_EastWest_List, 
                                                               ref List<double> PositionVector_FromOrigin_ToLocation_List)
      {
         // Same setup and call order as the high-precision method above; only the converter
         // instance passed to the builder differs.
         NX_Session.NX_BuildPositionVectors_BASE bpvBase = new NX_Session.NX_BuildPositionVectors_BASE(new NXMathTools.NX_GNSS_ECEF_WELVAVEL_CONVERTER_CLASS());

         int idxBegin = 0;
         NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out idxBegin);

         int idxEnd = 0;
         NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out idxEnd);

         // The builder is sized to the latitude array, and the same four GNSS arrays and the
         // unclamped index pair are supplied before the build.
         bpvBase.NX_Setup(yData_GNSS_Lat_RAW.Length);
         bpvBase.yAxis_Origin_ZERO_Lat = originLAT;
         bpvBase.xAxis_Origin_ZERO_Lon = originLON;
         bpvBase.Origin_ALT = originALT;
         bpvBase.pvtLatArray = yData_GNSS_Lat_RAW;
         bpvBase.pvtLonArray = yData_GNSS_Lon_RAW;
         bpvBase.pvtHamslArray = yData_GNSS_HeightAboveMeanSeaLevel;
         bpvBase.pvtHaeArray = yData_GNSS_HeightAboveEllipsoid;
         bpvBase.idxBegin = idxBegin;
         bpvBase.idxEnd = idxEnd;
         bpvBase.pvtLat = yData_GNSS_Lat_RAW;
         bpvBase.pvtLon = yData_GNSS_Lon_RAW;

         bpvBase.NX_Build_PositionVectors();

         // After NX_Build_PositionVectors the outputs are read back from the builder's lists.
         yAxisPositionVector_NorthSouth_List = bpvBase.yAxisPositionVector_NorthSouth_List;
         xAxisPositionVector_EastWest_List = bpvBase.xAxisPositionVector_EastWest_List;
         PositionVector_FromOrigin_ToLocation_List = bpvBase.PositionVector_FromOrigin_ToLocation_List;

      }

      /// <summary>
      /// Builds a cumulative planar path length from paired x/y position arrays, such as the ones
      /// produced by the methods above. Only indexes idxBegin+1 up to idxEnd-1 are filled, and each
      /// adds the distance from the previous point to the running total. odometer_Array[idxBegin]
      /// stays 0 as the starting total, and entries from idxEnd onward stay 0. idxBegin must be at
      /// least 0, because j-1 is read.
      /// </summary>
      public void NX_Get_Builds_Odometer_From_XYData_Arrays(int idxBegin, int idxEnd,
                                                            double[] xAxisVector, double[] yAxisVector,
                                                            out double[] odometer_Array)
      {
         odometer_Array = new double[xAxisVector.Length];
         double dx = 0.0;
         double dy = 0.0;
         int cnt = 3;
         for (int j = idxBegin + 1; j < idxEnd; j++)
         {
            dx = xAxisVector[j] - xAxisVector[j-1];
            dy = yAxisVector[j] - yAxisVector[j-1];
            double dxx = dx * dx;
            double dyy = dy * dy;
            // Each step is the Euclidean length of the move. For example, (0,0) to (3,4) adds 5 to
            // the previous total.
            double delta = Math.Sqrt(dxx + dyy);

            // The step length is truncated by NX_MathRound before it is added, so the running
            // total is built from six-decimal steps.
            double XYZ_Delta = NX_MathRound(delta, cnt);
            double calcDistance = XYZ_Delta + odometer_Array[j - 1];
            odometer_Array[j] = calcDistance;
         }
      }

      /// <summary>
      /// Truncates toward zero at six decimal places: 12.3456789 becomes 12.345678 and -1.2345678
      /// becomes -1.234567. The scale is fixed at one million, and the rnd argument does not change
      /// it.
      /// </summary>
      private double NX_MathRound(double value, int rnd)
      {
         double rndTen = 1000000.0;
         return Math.Truncate((value * rndTen)) / rndTen;
      }

      /// <summary>
      /// A variant of the odometer that truncates each coordinate to six decimals before
      /// differencing. The running total adds delta, the root of those truncated differences. It
      /// fills the same index range and leaves the same zero entries as the method above.
      /// </summary>
      public void DEPNX_Get_Builds_Odometer_From_XYData_Arrays(int idxBegin, int idxEnd,
                                                            double[] xAxisVector, double[] yAxisVector, 
                                                          ref double[] odometer_Array)
      {
         odometer_Array = new double[xAxisVector.Length];
         double dx = 0.0;
         double dy = 0.0;
         int cnt = 3;
         for (int j = idxBegin+1; j < idxEnd; j++)
         {     
            double x0 = NX_MathRound(xAxisVector[j - 1], cnt);
            double x = NX_MathRound(xAxisVector[j], cnt);
            dx = x - x0;
            
            double y0 = NX_MathRound(yAxisVector[j - 1], cnt);
            double y = NX_MathRound(yAxisVector[j], cnt);
            dy = y - y0;

            double dxx = dx * dx;
            double dyy = dy * dy;
            double delta = Math.Sqrt(dxx + dyy);
            double XYZ_Delta = NX_MathRound(delta, cnt);
            double calcDistance = delta + odometer_Array[j-1] ;
            odometer_Array[j] = calcDistance;
         }
      }

      /// <summary>
      /// Builds a cumulative great-circle path length in meters between consecutive GNSS fixes. It
      /// fills indexes idxBegin+1 up to idxEnd-1 of a new array sized to the whole latitude array.
      /// The entry at idxBegin stays 0 as the base, and entries outside the range stay 0.
      /// </summary>
      public void NX_Get_LatLon_Odometer_RAW_HAV(double towBegin, double towEnd,
                                       ref double[] latLon_Odometer_Array)
      {
         NX_Haversine nx_Haversine = new NX_Haversine();
         int jDim = yData_GNSS_Lat_RAW.Length;
         latLon_Odometer_Array = new double[jDim];


         double[] arrLAT = yData_GNSS_Lat_RAW;
         double[] arrLON = yData_GNSS_Lon_RAW;
         int idxBegin = 0;
         NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out idxBegin);

         int idxEnd = 0;
         NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out idxEnd);

         for (int j = idxBegin + 1; j < idxEnd; j++)
         {
            // Each segment runs from the previous fix to the current one and is converted from km
            // to meters before it is added to the prior total.
            double distance = nx_Haversine.GetDistance(arrLAT[j - 1], arrLON[j - 1], arrLAT[j], arrLON[j]) * 1000.0;  //km to meters
            latLon_Odometer_Array[j] = latLon_Odometer_Array[j - 1] + distance;
         }
      }


      private void NXBuild_Find_PaddlingEffort_Regions()
      {
         /*There are too many PaddlingEffort_Regions without a filter, so I'm trying different filters 
          and get the whittled down to region based on 
          thresholds                                                      */

         Build_Find_PaddlingEffort_Regions(nxRegion_NSamplesMinimum, regionStartSpeed, regionEndSpeed);
         // Slope detection must come after the build, because it walks the nxPaddleRegionList that
         // the build just replaced, and it moves each region's start.
         NX_DetectSlopes_Region_Start_End();

         // The merge uses the adjusted starts to measure the gap to the previous region's end, so
         // it must come after slope detection.
         NX_CheckForRegionMerge();

         // Classification runs last so that each state is computed over the final merged spans.
         NX_DefineRegionState();

      }

      private void Build_Find_PaddlingEffort_Regions_AllVelocities()
      {

         // The shared list is reset here and grows across all four passes. Each pass's search uses
         // it to skip samples that lie inside regions found at a higher threshold.
         nxThreshold_PaddleRegionList = new List<NX_PaddleRegionItem>();
         // The thresholds are tried from highest to lowest, so narrower, faster peaks are found
         // first and lower passes can only add regions that do not touch them.
         VelocityThresholdList = new List<VelThresholdItem>
         {
            new VelThresholdItem{velThreshold=4},
            new VelThresholdItem{velThreshold=3},
            new VelThresholdItem{velThreshold=2},
            new VelThresholdItem{velThreshold=1},
            };

         // This marks the first region in nxThreshold_PaddleRegionList that has not been
         // slope-adjusted yet. The list only grows, so each region is adjusted exactly once, in
         // the order it was added.
         int idxNextRegionToAdjust = 0;

         foreach (VelThresholdItem vti in VelocityThresholdList)
         {

            // The same value serves as both the rising and the falling threshold. The item's own
            // list receives only this pass's regions, and the shared list receives them as well.
            Build_Find_PaddlingEffort_Region_AboveThreshold(nxRegion_NSamplesMinimum, vti.velThreshold, vti.velThreshold, ref vti._nxPaddleRegionList);

            //check here if the results is an increase in one that is already found
            //go to next region on the list: every region this pass added is slope-adjusted once
            while (nxThreshold_PaddleRegionList.Count > idxNextRegionToAdjust)
            {
               // Moving a region's start here changes the range that NX_Detect_If_AlreadyFound
               // checks against in later, lower-threshold passes.
               NX_SlopeDetectRegion_StartEnd(nxThreshold_PaddleRegionList[idxNextRegionToAdjust]);
               idxNextRegionToAdjust++;
            }

         }

      }

      /// <summary>
      /// Scans nxThreshold_PaddleRegionList for the first region whose GNSS start and end, both
      /// inclusive, contain _idx, and reports that region's bounds. On a miss it returns false and
      /// leaves both ref values as they were. The scan is linear and runs once per sample in the
      /// search loop.
      /// </summary>
      private bool NX_Detect_If_AlreadyFound(int _idx,ref int idxRegionStart,ref int idxRegionEnd)
      {
         foreach (NX_PaddleRegionItem pti in nxThreshold_PaddleRegionList)
         {
            if (pti.idxEvent_RegionStart_GNSS <= _idx && _idx <= pti.idxEvent_RegionEnd_GNSS)
            {
               idxRegionStart = pti.idxEvent_RegionStart_GNSS;
               idxRegionEnd = pti.idxEvent_RegionEnd_GNSS;
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Joins neighbouring regions whose gap, from one region's end to the next region's start, is
      /// under 100 GNSS samples. An overlap gives a negative gap and is also joined. Only the end
      /// fields are copied from the later region; the start fields and everything else stay with
      /// the earlier one.
      /// </summary>
      private void NX_CheckForRegionMerge()
      {
         List<int> numbersToBeRemoved = new List<int>();

         for (int j = 1; j < nxPaddleRegionList.Count; j++)
         {
            int idxDelta = nxPaddleRegionList[j].idxEvent_RegionStart_GNSS - nxPaddleRegionList[j - 1].idxEvent_RegionEnd_GNSS;
            if(idxDelta < 100)        //refers to the time period between power strokes, 100 = 5 sec between samples
            {
               numbersToBeRemoved.Add(j - 1);
            }
         }

         if(numbersToBeRemoved.Count > 0)
         {
            // Merging from last to first keeps the pending indexes valid after RemoveAt. For
            // regions A, B and C with both gaps small, the list is [0,1]. C is folded into B
            // first, then B, which now ends at C's end, is folded into A, leaving one region.
            for(int j = numbersToBeRemoved.Count - 1; j >= 0; j--)
            {
               int idxPrimaryRegion = numbersToBeRemoved[j];
               int idxSecondaryRegion = idxPrimaryRegion + 1;

               nxPaddleRegionList[idxPrimaryRegion].idxEvent_RegionEnd_GNSS = nxPaddleRegionList[idxSecondaryRegion].idxEvent_RegionEnd_GNSS;

               nxPaddleRegionList[idxPrimaryRegion].towEnd = nxPaddleRegionList[idxSecondaryRegion].towEnd;
               nxPaddleRegionList[idxPrimaryRegion].idxEvent_Region_End_IMU = nxPaddleRegionList[idxSecondaryRegion].idxEvent_Region_End_IMU;
               nxPaddleRegionList[idxPrimaryRegion].timeIMU = nxPaddleRegionList[idxSecondaryRegion].timeIMU;

               nxPaddleRegionList.RemoveAt(idxSecondaryRegion);
            }
         }
      }

      /// <summary>
      /// Moves one region's GNSS start, towStart and IMU start index to where the slope detector
      /// finds a rising slope. The search begins at the current start and runs forwards through the
      /// low-pass filtered Doppler speed. If nothing is found, the region is unchanged. The end
      /// fields are never touched here.
      /// </summary>
      private void NX_SlopeDetectRegion_StartEnd(NX_PaddleRegionItem pri)
      {
         double[] arrIMU_AccX = null;
         double[] arrIMU_time = null;
         // The IMU time array is needed so the new GNSS start time can be mapped to an IMU index
         // below.
         NXGet_IMU_AccX(ref arrIMU_time, ref arrIMU_AccX);

         ButterworthFilter bwf = new ButterworthFilter();
         double[] arrGNSS_velocity = null;
         double[] arrGNSS_time = null;
         NXGet_GNSS_Doppler_Speed(ref arrGNSS_time, ref arrGNSS_velocity);
         arrIMU_AccX = null;

         double lowPassFilterCutOff = this.lowPassCutOff_VelocityThreshold_GNSS;
         double samplePeriod = this.sampleTimePeriod_GNSS_20HZ;
         double[] arrVelocity_FiletedLowPass = null;
         // The speed is filtered with the same cutoff and period that the region search uses, so
         // slope and threshold results refer to the same smoothed curve.
         bwf.Filter(arrGNSS_velocity, out arrVelocity_FiletedLowPass, samplePeriod, lowPassFilterCutOff, enDigFlt.LPZeroPhasedBW);

         SlopeDetector slopeDetector = new SlopeDetector();
         slopeDetector.DataPeriod = samplePeriod;    //20Hz
         // With a threshold of 0.0, any rising slope counts.
         slopeDetector.SlopeThreshold = 0.0;
         int slopeIdxRegionStart_GNSS = -1;

         bool found = slopeDetector.Detect(arrVelocity_FiletedLowPass, pri.idxEvent_RegionStart_GNSS, ref slopeIdxRegionStart_GNSS, enTDSlope.TDRising, enTDDirection.Forwards);
         if (found)
         {
            pri.idxEvent_RegionStart_GNSS = slopeIdxRegionStart_GNSS;
            // The detected index is used to read arrGNSS_time, so it has to fall inside the GNSS
            // arrays.
            pri.towStart = arrGNSS_time[slopeIdxRegionStart_GNSS];

            //find closest IMU tow to GNSS tow
            int slopeIdxRegionIMU_Start = -1;
            // The IMU start index is taken as the IMU sample whose time is returned for the new
            // GNSS start time.
            NX_FindClosest(arrGNSS_time[slopeIdxRegionStart_GNSS], arrIMU_time, out slopeIdxRegionIMU_Start);

            //record index info for charting
            pri.idxEvent_Region_Start_IMU = slopeIdxRegionIMU_Start;


         }
      }

      private void NX_DetectSlopes_Region_Start_End()
      {
         // Every region in nxPaddleRegionList is adjusted in place, because each item is changed
         // through its reference.
         foreach (NX_PaddleRegionItem pri in nxPaddleRegionList)
         {
            NX_SlopeDetectRegion_StartEnd(pri);
         }
      }

      /// <summary>
      /// Gives each region in nxPaddleRegionList a RegionState from its filtered GNSS speed over
      /// the GNSS range and its IMU AccX over the IMU range. The speed is filtered once and shared
      /// across all regions.
      /// </summary>
      private void NX_DefineRegionState()
      {
         //counter used to get the region number
         int j = 0;

         //need the velocity data to work off of
         double[] arrVelocity = null;
         double[] arrGNSS_time = null;
         NXGet_GNSS_Doppler_Speed(ref arrGNSS_time, ref arrVelocity);

         //need the IMU accel data to work off of
         double[] arrIMU_time = null;
         double[] arrIMU_AccX = null;
         NXGet_IMU_AccX(ref arrIMU_time, ref arrIMU_AccX);

         
         ButterworthFilter bwf = new ButterworthFilter();
         double[] arrVelocity_FiltedLowPass = null;
         double lowPassFilterCutOff = this.lowPassCutOff_VelocityThreshold_GNSS;
         double samplePeriod = this.sampleTimePeriod_GNSS_20HZ;
         bwf.Filter(arrVelocity, out arrVelocity_FiltedLowPass, samplePeriod, lowPassFilterCutOff, enDigFlt.LPZeroPhasedBW);

         foreach (NX_PaddleRegionItem pri in nxPaddleRegionList)
         {
            j = nxPaddleRegionList.IndexOf(pri);

            //Determine region state by meanVelocity, maxVelocity,  time of region,  imu-AccX acceleration product
            NXStats nxStats = new NXStats();
            // The mean and the peak of the filtered speed are both taken over the region's GNSS
            // start and end indexes.
            double meanVelocity = nxStats.Mean(arrVelocity_FiltedLowPass, pri.idxEvent_RegionStart_GNSS, pri.idxEvent_RegionEnd_GNSS);
            int maxVelocityIdx = 0;
            double maxVelocity = nxStats.Max(pri.idxEvent_RegionStart_GNSS, pri.idxEvent_RegionEnd_GNSS, arrVelocity_FiltedLowPass, out maxVelocityIdx);
            double regionTOW = pri.towEnd - pri.towStart;

            ThresholdDetector td = new ThresholdDetector();
            td.DataPeriod = this.sampleTimePeriod_IMU_100Hz;
            double[] Last2SecondsOfZeroCrossovers_TOW = null;
            enTDSlope[] Last2SecondsOfZeroCrossovers_Slope = null;
            td.FindCrossing(arrIMU_AccX, pri.idxEvent_Region_Start_IMU, pri.idxEvent_Region_End_IMU, 0.0, out Last2SecondsOfZeroCrossovers_TOW, out Last2SecondsOfZeroCrossovers_Slope);

            int maxIMU_AccXIdx = 0;
            // The extreme AccX values over the IMU range feed the error limits below.
            double maxIMU_AccX = nxStats.Max(pri.idxEvent_Region_Start_IMU, pri.idxEvent_Region_End_IMU, arrIMU_AccX, out maxIMU_AccXIdx);

            int minIMU_AccXIdx = 0;
            double minIMU_AccX = nxStats.Min(pri.idxEvent_Region_Start_IMU, pri.idxEvent_Region_End_IMU, arrIMU_AccX, out minIMU_AccXIdx);


            //check if the region is above 6 m/s
            bool isConsideredOar = (meanVelocity > 6.0) ? true : false;
            //check if moving at all, could be cruise, but starts above 2.0m/s
            bool isConsideredForcePropulsion = (meanVelocity > 2.0) ? true : false;


            List<double> arrPositiveData = new List<double>();
            List<double> arrNegativeData = new List<double>();

            // Positive and negative AccX samples are averaged separately, and exact zeros are
            // skipped. The loop stops before idxEvent_Region_End_IMU.
            for(int x = pri.idxEvent_Region_Start_IMU;x< pri.idxEvent_Region_End_IMU; x++)
            {
               if (arrIMU_AccX[x] == 0) continue;
               if(arrIMU_AccX[x] > 0)
                  arrPositiveData.Add(arrIMU_AccX[x]);
               else
                  arrNegativeData.Add(arrIMU_AccX[x]);
            }

            // A side with no samples keeps a mean of 0.0, and that 0.0 alone sends a moving region
            // to RS_Error below.
            double avgIMU_PositiveAccX = 0.0;
            if(arrPositiveData.Count>0)
               avgIMU_PositiveAccX = nxStats.Mean(arrPositiveData.ToArray());
            double avgIMU_NegativeAccX = 0.0;
            if(arrNegativeData.Count>0)
               avgIMU_NegativeAccX = nxStats.Mean(arrNegativeData.ToArray());

            // A mean speed of 2.0 or less gives RS_Coasting. Above that, any failed limit gives
            // RS_Error. For example, mean 3.5, max 5, AccX side means 1.2 and -0.9, min -3 and max
            // 4 gives RS_MetabolicEffort, while the same values with mean 7 give RS_Error.
            if (isConsideredForcePropulsion)
            {
               if (isConsideredOar ||
                   maxVelocity > 10.00 ||
                   avgIMU_PositiveAccX == 0.0 ||
                   avgIMU_NegativeAccX == 0.0 ||
                   avgIMU_PositiveAccX >= 4.0 ||
                   avgIMU_NegativeAccX <= -4.0 ||
                   minIMU_AccX < -4.0 ||
                   maxIMU_AccX > 7.0)
               {
                  pri.RegionState = RegionStateType.RS_Error;
               }
               else
               {
                  //criteria supports Metabolic Effort
                  pri.RegionState = RegionStateType.RS_MetabolicEffort;
               }
            }
            else
            {
               pri.RegionState = RegionStateType.RS_Coasting;
            }
         }  
      }

      /// <summary>
      /// Estimates an IMU AccX offset from the gaps between consecutive regions. For each gap it
      /// fits a straight line to the unfiltered speed against GNSS time, and takes the mean AccX
      /// over the matching IMU indexes. The AccX means of the gaps whose speed slope is below -0.65
      /// are averaged into estimatedOffset. With fewer than two regions there are no gaps, so it
      /// returns false and estimatedOffset is left unchanged.
      /// </summary>
      private bool NX_Determine_IMU_AccX_BaseLineOffset(ref double estimatedOffset)
      {
         double[] arrVelocity = null;
         double[] arrGPS_time = null;
         NXGet_GNSS_Doppler_Speed(ref arrGPS_time, ref arrVelocity);

         double[] arrIMU_AccX = null;
         double[] arrIMU_time = null;

         NXGet_IMU_AccX(ref arrIMU_time, ref arrIMU_AccX);


         ButterworthFilter bwf = new ButterworthFilter();
         double[] arrVelocity_FiltedLowPass = null;
         double lowPassFilterCutOff = this.lowPassCutOff_VelocityThreshold_GNSS;
         double samplePeriod = this.sampleTimePeriod_GNSS_20HZ;
         bwf.Filter(arrVelocity, out arrVelocity_FiltedLowPass, samplePeriod, lowPassFilterCutOff, enDigFlt.LPZeroPhasedBW);


         List<double> nx_BaseLine_YForce = new List<double>();           //gets all the yForce values between nx_Baseline_PaddleRegionList
         List<double> nx_BaseLine_Velocity_Slope = new List<double>();
         List<double> nx_BaseLine_Velocity_Offset = new List<double>();
         List<double> nx_BaseLine_RegionYForceMean = new List<double>();      //the y-force meanMow from every useable region 
         List<double> nxBaseLineYForce_Pos_Mean = new List<double>();
         List<double> nxBaseLineYForce_Neg_Mean = new List<double>();


         //get what appears to be a good base line from last region to the next
         for (int j = 1; j < nxPaddleRegionList.Count; j++)
         {
            NX_PaddleRegionItem pri_Begin = nxPaddleRegionList[j - 1];
            NX_PaddleRegionItem pri_End = nxPaddleRegionList[j];


            // A gap runs from the previous region's GNSS end to the next region's GNSS start.
            int idx_Velocity_Start = pri_Begin.idxEvent_RegionEnd_GNSS;
            int idx_Velocity_End = pri_End.idxEvent_RegionStart_GNSS;

            NXStats nxStats = new NXStats();

            //below might work to find a new base line offset, but it may be to weak of an offset to correct based upon
            //probably should look for a large increase between the end of one accelerating region and the next region

            //mean of yForce
            double YMean = nxStats.Mean(arrVelocity_FiltedLowPass, idx_Velocity_Start, idx_Velocity_End);
            nx_BaseLine_RegionYForceMean.Add(YMean);    //a tile spot per baseline


            //slope of y velocity drift
            NXMathTools.CurveFit cft = new CurveFit();
            double cft_slope = 0.0;
            double cft_offset = 0.0;
            double cft_cor = 0.0;

            NXMathTools.NXMaths nxMath = new NXMathTools.NXMaths();
            // Time and unfiltered speed subsets are taken over the same index pair, so the
            // least-squares slope is speed change per unit of GNSS time.
            double[] arrLocal_xData = nxMath.bbsSubset(arrGPS_time, idx_Velocity_Start, idx_Velocity_End);
            double[] arrLocal_yData = nxMath.bbsSubset(arrVelocity, idx_Velocity_Start, idx_Velocity_End);
            cft.LeastSquaresFit(arrLocal_xData, arrLocal_yData, ref cft_slope, ref cft_offset, ref cft_cor);
            nx_BaseLine_Velocity_Slope.Add(cft_slope);
            nx_BaseLine_Velocity_Offset.Add(cft_offset);


            //avg yForce between regions
            int idxIMU_Begin = pri_Begin.idxEvent_Region_End_IMU;
            int idxIMU_End = pri_End.idxEvent_Region_Start_IMU;
            List<double> localArrYForce = new List<double>();
            List<double> localArrYForce_Pos = new List<double>();
            List<double> localArrYForce_Neg = new List<double>();

            // Each sample, zero or not, is added to localArrYForce before the zero check, so the
            // overall mean includes zeros while the positive and negative means do not.
            for (int j1 = idxIMU_Begin; j1 < idxIMU_End; j1++)
            {
               localArrYForce.Add(arrIMU_AccX[j1]);
               if (arrIMU_AccX[j1] == 0) continue;
               if (arrIMU_AccX[j1] > 0)
                  localArrYForce_Pos.Add(arrIMU_AccX[j1]);
               else
                  localArrYForce_Neg.Add(arrIMU_AccX[j1]);
            }
            double meanYForce = nxStats.Mean(localArrYForce.ToArray());
            nx_BaseLine_YForce.Add(meanYForce);

            double localArrYForce_Pos_mean = 0.0;
            if (localArrYForce_Pos.Count > 0)
                localArrYForce_Pos_mean = nxStats.Mean(localArrYForce_Pos.ToArray());

            nxBaseLineYForce_Pos_Mean.Add(localArrYForce_Pos_mean);

            double localArrYForce_Neg_mean = 0.0;
            if(localArrYForce_Neg.Count>0)
                localArrYForce_Neg_mean = nxStats.Mean(localArrYForce_Neg.ToArray());

            nxBaseLineYForce_Neg_Mean.Add(localArrYForce_Neg_mean);

         }

         
         double accX_cummulative = 0.0;
         double cnt = 0.0;
         nxMessageBox_Events.NXDisplayMessage_Println_Blank();
         nxMessageBox_Events.NXDisplayMessage_Println_TimeStamp("NX_Determine_IMU_AccX_BaseLineOffset()");
         nxMessageBox_Events.NXDisplayMessage_Println("Regions meeting criteria:");
         // Every per-gap list is appended once per gap in the same order, so index j here stands
         // for the gap between region j and region j+1.
         for (int j = 0; j < nx_BaseLine_Velocity_Slope.Count; j++)
         {
            if (nx_BaseLine_Velocity_Slope[j] < -0.65) //-0.65 to -5 ,-.00015 reject). 
            {
               nxMessageBox_Events.NXDisplayMessage_Println(string.Format("Between Region {0} to {1}", j, j + 1));
               accX_cummulative += nx_BaseLine_YForce[j];
               cnt += 1.0;
            }
         }

         if (cnt > 0.0)
         {
            // For example, qualifying gap means of 0.12 and 0.18 give an offset of 0.15.
            double avgAccXBaseLine = accX_cummulative / cnt;
            estimatedOffset = (avgAccXBaseLine);
            nxMessageBox_Events.NXDisplayMessage_Println(string.Format("Correcting for Mean Offset: {0:0.000}", estimatedOffset));
            return (true);
         }
         else
         {
            nxMessageBox_Events.NXDisplayMessage_Println("No Offset meeting criteria");
            return (false);
         }
      }


      /// <summary>
      /// This takes the gps velocity and finds a paddling effort region
      /// where the velocity is high and rising rapidly
      /// </summary>
      /// <param name="_min_of_NSamples"></param>
      /// <param name="_risingThreshold"></param>
      /// <param name="_fallingThreshold"></param>
      private void Build_Find_PaddlingEffort_Region_AboveThreshold(int _min_of_NSamples, double _risingThreshold, double _fallingThreshold, ref List<NX_PaddleRegionItem> _nxPaddleRegionList)
      {
         // Runs a two-state search over filtered Doppler speed. In the rising state it waits for a
         // sample above _risingThreshold that lies outside every region already found. In the
         // falling state it waits for a sample below _fallingThreshold, then keeps the span if it
         // is long enough and touched no earlier region. A span still open when the data ends is
         // never added.
         ButterworthFilter filter = new ButterworthFilter();
         // The per-pass list is replaced, while nxThreshold_PaddleRegionList is only appended to,
         // so it keeps regions from earlier passes.
         _nxPaddleRegionList = new List<NX_PaddleRegionItem>();
         double[] arrGPS_Doppler_Speed = null;
         double[] arrGPS_TOW = null;
         NXGet_GNSS_Doppler_Speed(ref arrGPS_TOW, ref arrGPS_Doppler_Speed);

         double[] arrIMU_AccX = null;
         double[] arrIMU_time = null;
         NXGet_IMU_AccX(ref arrIMU_time, ref arrIMU_AccX);
         arrIMU_AccX = null;

         double[] arrGPS_Doppler_Speed_Filtered = null;

         double lowPassFilterCutOff = this.lowPassCutOff_VelocityThreshold_GNSS;
         double samplePeriod = this.sampleTimePeriod_GNSS_20HZ;
         filter.Filter(arrGPS_Doppler_Speed, out arrGPS_Doppler_Speed_Filtered, samplePeriod, lowPassFilterCutOff, enDigFlt.LPZeroPhasedBW);

         nxRegionSearchType _searchType = nxRegionSearchType.nxRisingX;

         int idxStart = -1;
         int idxEnd = -1;
         double towStart = -1.0;
         int idxRegionStart = -1;
         int idxRegionEnd = -1;
         bool bEnclosesFound = false;
         for (int j = 0; j < arrGPS_Doppler_Speed_Filtered.Length; j++)
         {
            if (_searchType == nxRegionSearchType.nxRisingX)
            {
               // The overlap flag is cleared on every rising-state sample, so it only records
               // overlap during the current falling span.
               bEnclosesFound = false;
               if (arrGPS_Doppler_Speed_Filtered[j] > _risingThreshold)
               {
                  //check here to see if it has already been found
                  if(NX_Detect_If_AlreadyFound(j, ref idxRegionStart,ref idxRegionEnd))
                  {
                     continue;
                  }


                  idxStart = j;
                  towStart = arrGPS_TOW[j];   //just keep the tow the most restrictive rising
                  _searchType = nxRegionSearchType.nxFallingX;
               }
            }
            else
            {
               // A region whose rise lies before one already found and that runs into it is the
               // same speed peak at a lower threshold, and it is not added again.
               bEnclosesFound |= NX_Detect_If_AlreadyFound(j, ref idxRegionStart, ref idxRegionEnd);
               if (arrGPS_Doppler_Speed_Filtered[j] < _fallingThreshold) //sample N minimum
               {
                  idxEnd = j;
                  // The length counts from the rise sample up to, but not including, the fall
                  // sample.
                  int nSamples = idxEnd - idxStart;
                  if (nSamples >= _min_of_NSamples && !bEnclosesFound)
                  {
                     NX_PaddleRegionItem nxRegionItem = new NX_PaddleRegionItem();
                     nxRegionItem.velocityThreshold = _risingThreshold;
                     nxRegionItem.towStart = towStart;
                     nxRegionItem.towEnd = arrGPS_TOW[j];
                     nxRegionItem.idxEvent_RegionStart_GNSS = idxStart;
                     nxRegionItem.idxEvent_RegionEnd_GNSS = idxEnd;

                     //find closest IMU tow to GNSS tow
                     int idxIMUStart = -1;
                     // The IMU indexes come from the GNSS times at the rise and fall samples,
                     // which ties the IMU data to the same span.
                     NX_FindClosest(arrGPS_TOW[idxStart], arrIMU_time, out idxIMUStart);
                     int idxIMUEnd = -1;
                     NX_FindClosest(arrGPS_TOW[idxEnd], arrIMU_time, out idxIMUEnd);

                     //store the IMU 
                     nxRegionItem.idxEvent_Region_Start_IMU = idxIMUStart;
                     nxRegionItem.idxEvent_Region_End_IMU = idxIMUEnd;

                     _nxPaddleRegionList.Add(nxRegionItem);
                     nxThreshold_PaddleRegionList.Add(nxRegionItem);
                  }
                  _searchType = nxRegionSearchType.nxRisingX;

               }
            }
         }
      }

      /// <summary>
      /// Replaces nxPaddleRegionList with spans found by the same rising and falling search,
      /// without any overlap check. A span with at least _min_of_NSamples samples is always kept. A
      /// shorter one is kept only if it has at least nxRegion_NSamplesMinimumHighSpeed samples and
      /// its mean filtered speed is above regionStartSpeed.
      /// </summary>
      private void Build_Find_PaddlingEffort_Regions(int _min_of_NSamples, double _risingThreshold, double _fallingThreshold)
      {
         ButterworthFilter filter = new ButterworthFilter();
         nxPaddleRegionList = new List<NX_PaddleRegionItem>();
         double[] arrGPS_Doppler_Speed = null;
         double[] arrGPS_TOW = null;
         NXGet_GNSS_Doppler_Speed(ref arrGPS_TOW, ref arrGPS_Doppler_Speed);

         double[] arrIMU_AccX = null;
         double[] arrIMU_time = null;
         NXGet_IMU_AccX(ref arrIMU_time, ref arrIMU_AccX);
         arrIMU_AccX = null;

         double[] arrGPS_Doppler_Speed_Filtered = null;

         double lowPassFilterCutOff = this.lowPassCutOff_VelocityThreshold_GNSS;
         double samplePeriod = this.sampleTimePeriod_GNSS_20HZ;
         filter.Filter(arrGPS_Doppler_Speed, out arrGPS_Doppler_Speed_Filtered, samplePeriod, lowPassFilterCutOff, enDigFlt.LPZeroPhasedBW);

         nxRegionSearchType _searchType = nxRegionSearchType.nxRisingX;

         int idxStart = -1;
         int idxEnd = -1;
         double towStart = -1.0;
         for (int j = 0; j < arrGPS_Doppler_Speed_Filtered.Length; j++)
         {
            if (_searchType == nxRegionSearchType.nxRisingX)
            {
               if (arrGPS_Doppler_Speed_Filtered[j] > _risingThreshold)
               {
                  idxStart = j;
                  towStart = arrGPS_TOW[j];
                  _searchType = nxRegionSearchType.nxFallingX;
               }
            }
            else
            {
               if (arrGPS_Doppler_Speed_Filtered[j] < _fallingThreshold)
               {
                  idxEnd = j;
                  int nSamples = idxEnd - idxStart;
                  bool addItem = false;
                  // For example, with minimums of 200 and 60, an 80-sample span with a mean of 4.1
                  // and a regionStartSpeed of 3.5 is kept, while the same span with a mean of 3.0
                  // is dropped.
                  if (nSamples < _min_of_NSamples && nSamples >= nxRegion_NSamplesMinimumHighSpeed)
                  {
                     //check to see if it is above the region start speed
                     NXStats stats = new NXStats();
                     double avgRegionSpeed = stats.Mean(arrGPS_Doppler_Speed_Filtered, idxStart, idxEnd);
                     if (avgRegionSpeed > this.regionStartSpeed)
                        addItem = true;   //minium number at higher speed
                  }
                  else if (nSamples >= _min_of_NSamples)
                  {
                     addItem = true;      //minimum number of samples at any speed.
                  }


                  if (addItem)
                  {
                     NX_PaddleRegionItem nxRegionItem = new NX_PaddleRegionItem();
                     nxRegionItem.towStart = towStart;
                     nxRegionItem.towEnd = arrGPS_TOW[j];
                     nxRegionItem.idxEvent_RegionStart_GNSS = idxStart;
                     nxRegionItem.idxEvent_RegionEnd_GNSS = idxEnd;

                     //find closest IMU tow to GNSS tow
                     int idxIMUStart = -1;
                     NX_FindClosest(arrGPS_TOW[idxStart], arrIMU_time, out idxIMUStart);
                     int idxIMUEnd = -1;
                     NX_FindClosest(arrGPS_TOW[idxEnd], arrIMU_time, out idxIMUEnd);

                     //store the IMU 
                     nxRegionItem.idxEvent_Region_Start_IMU = idxIMUStart;
                     nxRegionItem.idxEvent_Region_End_IMU = idxIMUEnd;

                     nxPaddleRegionList.Add(nxRegionItem);

                  }
                  // The search returns to the rising state whether or not the span was kept, so
                  // the next region can begin at the sample after the fall.
                  _searchType = nxRegionSearchType.nxRisingX;

               }
            }
         }
      }

      /// <summary>
      /// Returns Pearson's r, the sum of the products of deviations divided by the square root of
      /// the product of the two sums of squared deviations. For x {1,2,3} and y {2,4,6}, the means
      /// are 2 and 4, the sums of squares are 2 and 8, the root is 4 and the product sum is 4,
      /// giving 1.0. The count n comes from xData, so yData needs at least that many values. Empty
      /// or constant input divides by zero and gives NaN or infinity.
      /// </summary>
      private double PearsonProductMomentCorrelation(double[] xData, double[] yData)
      {
         double X_inc = 0.0;
         double Y_inc = 0.0;
         int n = xData.Length;

         for (int x = 0; x < n; x++)
         {
            X_inc += xData[x];
            Y_inc += yData[x];
         }

         X_inc = X_inc / n;
         Y_inc = Y_inc / n;

         double sumXY_Squared1 = 0.0;
         double sumXY_Squared2 = 0.0;
         for (int zz = 0; zz < n; zz++)
         {
            sumXY_Squared1 += ((xData[zz] - X_inc) * (xData[zz] - X_inc));
            sumXY_Squared2 += ((yData[zz] - Y_inc) * (yData[zz] - Y_inc));
         }

         double sqrt_xY = System.Math.Sqrt(sumXY_Squared1 * sumXY_Squared2);

         double sumXY_total = 0.0;
         double x_ = 0.0;
         double y_ = 0.0;
         double xY = 0.0;
         for (int zz = 0; zz < n; zz++)
         {
            x_ = (xData[zz] - X_inc);
            y_ = (yData[zz] - Y_inc);
            xY = x_ * y_;
            sumXY_total += xY;
         }

         return sumXY_total / sqrt_xY;

      }

      /// <summary>
      /// Estimates dy/dx by central differences over the neighbours j-1 and j+1. The first and last
      /// entries copy their inner neighbours, so the output has the same length as the input. For x
      /// {0,1,2,3} and y {0,1,4,9}, the result is [2,2,4,4]. Fewer than three points leave myArray
      /// with one entry, and reading myArray[1] then throws.
      /// </summary>
      public void NXBuild_Derivative_DataArray(double[] xData, double[] yData, ref double[] derivedData)
      {
         int n = xData.Length;
         derivedData = null;
         List<double> myArray = new List<double>();
         myArray.Add(0.0);
         for (int j = 1; j < n - 1; j++)
         {
            double dx = xData[j + 1] - xData[j - 1];
            double dy = yData[j + 1] - yData[j - 1];
            // Equal x values at j-1 and j+1 make dx zero, and the double division then gives
            // infinity or NaN.
            double velocity = dy / dx;
            myArray.Add(velocity);
         }
         // The edge entries are filled only after the loop, because index 1 must exist before it
         // can be copied to index 0.
         myArray[0] = myArray[1];
         myArray.Add(myArray[myArray.Count - 1]);
         derivedData = myArray.ToArray();
      }


   }  //end of class

}  //end of name space
