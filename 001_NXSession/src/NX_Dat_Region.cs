/*
 * Exports one time region of a recorded session as a sectioned, semicolon-delimited text file, and
 * estimates when a set straight-line distance from a start point is first passed. Setup stores the
 * user's start and finish times, the event list and a free output path. The region then reaches
 * timeOfTheEndZones seconds past both ends. Each builder fills a GNSS_PositionVectorItem in a
 * fixed order: step zero slices the GNSS, IMU and spline-resampled 100 Hz series, step one sets
 * indexes and origin estimates, the item builds its vectors, and step three finishes the item. The
 * export methods append bracketed sections line by line to a list and then write that list to the
 * chosen path. All raw data, searches and number formatting come from the NX_Session given to the
 * constructor.
 */
using NXDatabase_MsgStreamDecoder;
using NXMathTools;
using System;
using System.Collections.Generic;
using System.IO;
using static NX_Session.GNSS_PositionVectorItem;

namespace NX_Session
{
    /// <summary>
    /// Holds the region's times, its event list, the output path and one built position-vector item
    /// per converter. These fields are shared by the builders and the exporters, so Setup and then
    /// a builder must run before the exporters that read them.
    /// </summary>
    public class NX_Dat_Region
    {

        /// <summary>
        /// One row of the time and distance table that NX_Get_FinishTime_ForTheDistance builds.
        /// Ordinary sample rows leave label empty; the start and finish marks it inserts carry
        /// "StartTime" or "FinishTime".
        /// </summary>
        public class TimeDistanceItem
        {
            /// <summary>
            /// GNSS time of week in seconds, the same time base as the session's raw GNSS time
            /// array.
            /// </summary>
            public double towTime;
            /// <summary>
            /// Seconds since the start time passed to NX_Get_FinishTime_ForTheDistance, so rows
            /// before the start are negative.
            /// </summary>
            public double elapsedTime;
            /// <summary>
            /// Straight-line distance from the mean start point, as returned by the ECEF converter.
            /// </summary>
            public double distance;
            public double lat;
            public double lon;
            /// <summary>
            /// Sample rows store the mean start height here rather than the sample's own height,
            /// because that is the height the distance was computed with.
            /// </summary>
            public double alt;
            public string label = "";

            public TimeDistanceItem()
            {
            }
        }

        /// <summary>
        /// Source of every raw array, index search and number format used below. It is set once in
        /// the constructor and dereferenced in almost every method, so it must not be null.
        /// </summary>
        NX_Session nxSession = null;
        /// <summary>
        /// Set only by Setup; nxCSV_Get_ListOf_Temporal_Events and both exports walk it, so Setup
        /// must run before them.
        /// </summary>
        private List<NX_Termporal_Event_Item> StrokeCatchEventTimeList;

        /// <summary>
        /// 0.05 s is one sample at 20 Hz. Step zero reads the item's own period into a local of the
        /// same name, so this field does not reach that step.
        /// </summary>
        public double samplePeriod_20hz = 0.05;

        /// <summary>
        /// Output path picked by Setup or by the parameterised export. The parameterless export
        /// writes to it without checking, and File.CreateText replaces any file already at that
        /// path.
        /// </summary>
        public string nxDat_FilenamePath = "";
        private string nxDat_FolderPath = "";
        /// <summary>
        /// Lines of the file being assembled. Each export replaces it with a new list before adding
        /// sections, so lines from an earlier export never carry over.
        /// </summary>
        public List<string> csvItemsList = null;

        /// <summary>
        /// User-chosen start and finish, in GNSS time-of-week seconds. They stay 0 until Setup
        /// runs, and the region bounds below are derived from them.
        /// </summary>
        private double endUser_DatRegion_StartTime = 0.00;
        private double endUser_DatRegion_FinishTime = 0.00;

        /// <summary>
        /// One result per converter type. Each stays null until its builder runs, and the matching
        /// nxCSV_Get_ListOf_PositionVectors_* call dereferences it, so the builder must come first.
        /// </summary>
        GNSS_PositionVectorItem
            ve_PosvectorItem_VincentyEllipsoid = null,
            haversine_PosvectorItem = null,
            ecef_PosvectorItem_Precision = null,
            ecef_PosvectorItem_WELVAVEL = null;

        /// <summary>
        /// Length in seconds of each end zone. For example, start 100.0 and finish 160.0 give a
        /// region from 97.0 to 163.0.
        /// </summary>
        private double timeOfTheEndZones = 3.00;

        /// <summary>
        /// Origin and altitude choices handed to the ECEF and Vincenty builders. The Haversine
        /// builder ignores both and passes Mean and HeightAboveMeanSeaLevel itself.
        /// </summary>
        private enGNSS_Origin_Type
            enGNSS_Origin_Type_State = GNSS_PositionVectorItem.enGNSS_Origin_Type.Mean;
        private enALtitide
            enALtitideState = GNSS_PositionVectorItem.enALtitide.HeightAboveEllipsoid;


        /// <summary>
        /// Field separator for every line written in every section, headers included.
        /// </summary>
        private string nx_Delimiter = ";";
        /// <summary>
        /// This value is not read anywhere; the end zones use timeOfTheEndZones.
        /// </summary>
        private double fixedPrePostPeriod = 5.00;

        public NX_Dat_Region(NX_Session _nX_Session)
        {
            nxSession = _nX_Session;
        }

        /// <summary>
        /// Returns only the file name part of the output path, so it reflects whatever path Setup
        /// or the parameterised export last chose.
        /// </summary>
        public string NXGet_NXDAT_Filename()
        {
            return Path.GetFileName(nxDat_FilenamePath);
        }

        /// <summary>
        /// Length of the user's region in seconds, end zones excluded. It is negative if the finish
        /// time precedes the start time.
        /// </summary>
        double datReg_ElapsedTime
        {
            get
            {
                return (endUser_DatRegion_FinishTime - endUser_DatRegion_StartTime);
            }
        }

        /// <summary>
        /// Seconds become DateTime ticks of 100 ns each, hence the factor 10,000,000, and are
        /// printed as a time of day. For example, 75.5 s gives 755,000,000 ticks and
        /// "00:01:15.500". A duration of a day or more wraps past 24 hours, and a negative duration
        /// makes the DateTime constructor throw.
        /// </summary>
        public string datReg_ElapsedTimeString()
        {
            var hms = new DateTime((long)((datReg_ElapsedTime) * 10000000)); 
            return hms.ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// Region start: the user's start time minus one end zone.
        /// </summary>
        double region_time_Begin
        {
            get { return endUser_DatRegion_StartTime - timeOfTheEndZones; }
        }

        /// <summary>
        /// Region end: the user's finish time plus one end zone.
        /// </summary>
        double region_time_End
        {
            get { return endUser_DatRegion_FinishTime + timeOfTheEndZones; }
        }

        /// <summary>
        /// Linear interpolation from dataArray[idx - 1] toward dataArray[idx]; fract 0 returns the
        /// first value and 1 the second. For example, values 10 and 20 with fract 0.25 give 12.5.
        /// idx must be at least 1.
        /// </summary>
        double NX_SimpleLinearFit(int idx, double fract, double[] dataArray)
        {
            var d1 = dataArray[idx - 1];
            var d2 = dataArray[idx];
            return (d2-d1) * fract + d1;
        }

        public double NX_GetGNSS_SamplePeriod_20hz()
        {
            return samplePeriod_20hz;
        }

        /// <summary>
        /// Each of these wrappers hands one stored item to nxCSV_Get_ListOf_PositionVectors_BASE,
        /// so that item's builder must have run. Only the WELVAVEL wrapper forwards isAppend; the
        /// others always start a new list.
        /// </summary>
        public void nxCSV_Get_ListOf_PositionVectors_Vincenty(ref List<string> csvList)
        {
            nxCSV_Get_ListOf_PositionVectors_BASE(ve_PosvectorItem_VincentyEllipsoid, ref csvList);
        }

        public void nxCSV_Get_ListOf_PositionVectors_ECEF_Precision(ref List<string> csvList)
        {
            nxCSV_Get_ListOf_PositionVectors_BASE(ecef_PosvectorItem_Precision, ref csvList);
        }

        public void nxCSV_Get_ListOf_PositionVectors_ECEF_WELVAVEL(ref List<string> csvList, bool isAppend=false)
        {
            nxCSV_Get_ListOf_PositionVectors_BASE(ecef_PosvectorItem_WELVAVEL, ref csvList, isAppend);
        }

        public void nxCSV_Get_ListOf_PositionVectors_Haversine(ref List<string> csvList)
        {
            nxCSV_Get_ListOf_PositionVectors_BASE(haversine_PosvectorItem, ref csvList);
        }

    
        /// <summary>
        /// First builder step. It copies the region's GNSS, IMU and 100 Hz speed samples into new
        /// arrays on the item, so later steps index those arrays from 0 instead of the session's
        /// full-length ones. It needs Setup's times and reads the session afresh on each call.
        /// </summary>
        private void nxPositionVector_Step_ZERO(ref GNSS_PositionVectorItem posVectorItem)
        {
            // The region bounds include the end zones and the TOW times are the user's start and
            // finish. Later steps and the exporters read all four from the item.
            posVectorItem.region_TOW_time_Begin = region_time_Begin;
            posVectorItem.region_TOW_time_End = region_time_End;

            posVectorItem.startTOW_Time = endUser_DatRegion_StartTime;
            posVectorItem.finishTOW_Time = endUser_DatRegion_FinishTime;

            double[] GNSSTimeArray = null, GNSSSpeedArray = null;
            // The Doppler speed's time array is the GNSS time base here. Indexes found in it are
            // used directly on the session's raw latitude, longitude and height arrays, so those
            // arrays must share its indexing.
            nxSession.NXGet_GNSS_Doppler_Speed(ref GNSSTimeArray, ref GNSSSpeedArray);
            double[] pvtTOWArray = GNSSTimeArray;

            int GNSS_Idx_Start = 0;
            // The closest GNSS samples to the region bounds set the inclusive GNSS window.
            nxSession.NX_FindClosest(region_time_Begin, pvtTOWArray, out GNSS_Idx_Start);
            int GNSS_Idx_Finish = 0;
            nxSession.NX_FindClosest(region_time_End, pvtTOWArray, out GNSS_Idx_Finish);

            double[] imu_TimeArray = null, xAxisAccArray = null;
            nxSession.NXGet_IMU_AccX(ref imu_TimeArray, ref xAxisAccArray);

            // The IMU and spline windows are located from the GNSS sample times actually found,
            // not from the requested bounds. All windows therefore begin and end at the same
            // moments as closely as each sampling allows.
            var entTime_begin_GNSSTime = pvtTOWArray[GNSS_Idx_Start];
            var entTime_end_GNSSTime = pvtTOWArray[GNSS_Idx_Finish];

            int imu_Idx_Start = 0;
            nxSession.NX_FindClosest(entTime_begin_GNSSTime, imu_TimeArray, out imu_Idx_Start);
            int imu_Idx_Finish = 0;
            nxSession.NX_FindClosest(entTime_end_GNSSTime, imu_TimeArray, out imu_Idx_Finish);

            // Both counts are inclusive. For example, GNSS indexes 40 to 159 give 120 samples.
            int imuIdx_idxStartToFinish = imu_Idx_Finish - imu_Idx_Start + 1;
            int gnssIdx_idxStartToFinish = GNSS_Idx_Finish - GNSS_Idx_Start + 1;


            // The GNSS-rate arrays and the two 20 Hz IMU arrays share the GNSS count, so one index
            // addresses a GNSS sample and its IMU partner. The five 100 Hz arrays below share the
            // IMU count.
            posVectorItem.pvtGNSS_TOWArray = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtLatArray = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtLonArray = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtHamslArray = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtHaeArray = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtSpeedArray = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtIMU_TOW_20hz_Array = new double[gnssIdx_idxStartToFinish];
            posVectorItem.pvtIMU_AccX_20hz_Array = new double[gnssIdx_idxStartToFinish];

            posVectorItem.pvtGNSS_TOW_100hz_Array = new double[imuIdx_idxStartToFinish];
            posVectorItem.pvtGNSS_Speed_100hz_Array = new double[imuIdx_idxStartToFinish];
            posVectorItem.pvtGNSS_Speed_Acc_100hz_Array = new double[imuIdx_idxStartToFinish];
            posVectorItem.pvtIMU_TOW_100hz_Array = new double[imuIdx_idxStartToFinish];
            posVectorItem.pvtIMU_AccX_100hz_Array = new double[imuIdx_idxStartToFinish];

            int ptv_Idx = 0;
            // The copy starts at ptv_Idx 0, so index 0 on the item is the first GNSS sample of the
            // region.
            for (int j = GNSS_Idx_Start; j <= GNSS_Idx_Finish; j++)
            {
                posVectorItem.pvtGNSS_TOWArray[ptv_Idx] = pvtTOWArray[j];

                posVectorItem.pvtLatArray[ptv_Idx] = nxSession.yData_GNSS_Lat_RAW[j];
                posVectorItem.pvtLonArray[ptv_Idx] = nxSession.yData_GNSS_Lon_RAW[j];
                posVectorItem.pvtHamslArray[ptv_Idx] = nxSession.yData_GNSS_HeightAboveMeanSeaLevel[j];
                posVectorItem.pvtHaeArray[ptv_Idx] = nxSession.yData_GNSS_HeightAboveEllipsoid[j];
                posVectorItem.pvtSpeedArray[ptv_Idx] = GNSSSpeedArray[j];

                ptv_Idx++;
            }

            /////////////////////////////////////////////////////////////////////////

            double[] timeArrayAfterCubicSpline, speedArrayAfterCubicSpline, speedAccelerationArrayAfterCubicSpline = null;

            // The sample periods come from the item rather than this class, so the resampling
            // matches what the item expects.
            var samplePeriod_20hz = posVectorItem.NX_GetGNSS_SamplePeriod_20hz();
            var samplePeriod_100hz = posVectorItem.NX_GetGNSS_SamplePeriod_100hz();

            // The speed is resampled onto a grid at the 100 Hz period. Its derivative over that
            // grid then gives speed change per second, one value per grid point.
            nxSession.NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(samplePeriod_20hz, samplePeriod_100hz,
                                out timeArrayAfterCubicSpline, out speedArrayAfterCubicSpline);

            nxSession.NXBuild_Derivative_DataArray(timeArrayAfterCubicSpline,
                                    speedArrayAfterCubicSpline, ref speedAccelerationArrayAfterCubicSpline);
            // The same GNSS start and end times locate the window on the spline grid, keeping it
            // aligned with the IMU window.
            int startIdx = 0;
            nxSession.NX_FindClosest(entTime_begin_GNSSTime, timeArrayAfterCubicSpline, out startIdx);
            int finishIdx = 0;
            nxSession.NX_FindClosest(entTime_end_GNSSTime, timeArrayAfterCubicSpline, out finishIdx);


            ptv_Idx = 0;
            // Stepping by 5 keeps every fifth 100 Hz IMU sample, giving 20 Hz. For example, IMU
            // indexes 200 to 799 give 200, 205, …, 795, which is 120 samples and fits 120 GNSS
            // slots. The 20 Hz arrays fill only if the IMU window holds about five samples per
            // GNSS sample.
            for (int j = imu_Idx_Start; j <= imu_Idx_Finish; j += 5)
            {
                posVectorItem.pvtIMU_TOW_20hz_Array[ptv_Idx] = imu_TimeArray[j];
                posVectorItem.pvtIMU_AccX_20hz_Array[ptv_Idx] = xAxisAccArray[j];

                ptv_Idx++;
            }

            ptv_Idx = 0;
            // Full-rate IMU copy, one slot per IMU sample in the window.
            for (int j = imu_Idx_Start; j <= imu_Idx_Finish; j++)
            {
                //****  100hz
                posVectorItem.pvtIMU_TOW_100hz_Array[ptv_Idx] = imu_TimeArray[j];
                posVectorItem.pvtIMU_AccX_100hz_Array[ptv_Idx] = xAxisAccArray[j];

                ptv_Idx++;
            }

            ptv_Idx = 0;
            // The spline window is copied into arrays sized by the IMU window, so it must not hold
            // more samples than that window.
            for (int j = startIdx; j <= finishIdx; j++)
            {
                //****  100hz
                posVectorItem.pvtGNSS_TOW_100hz_Array[ptv_Idx] = timeArrayAfterCubicSpline[j];
                posVectorItem.pvtGNSS_Speed_100hz_Array[ptv_Idx] = speedArrayAfterCubicSpline[j];

                posVectorItem.pvtGNSS_Speed_Acc_100hz_Array[ptv_Idx] = speedAccelerationArrayAfterCubicSpline[j];

                ptv_Idx++;
            }
        }

        /// <summary>
        /// Second builder step. It needs the arrays from step zero, and it sets the start and
        /// finish indexes and two origin estimates on the item. The Haversine builder later reads
        /// lsfLAT and lsfLON from the item.
        /// </summary>
        private void nxPositionVector_Step_ONE(ref GNSS_PositionVectorItem posVectorItem)
        {
            posVectorItem.NX_Find_StartFinish_Indexes();
            posVectorItem.NX_Find_LatLon_AtStartTime_From_StatsMean();
            posVectorItem.NX_Find_LatLon_AtStartTime_From_LeastSquaresFit();
        }

        /// <summary>
        /// Last builder step. It delegates to the item's method of the same name and runs after the
        /// position-vector lists exist.
        /// </summary>
        private void nxPositionVector_Step_THREE(ref GNSS_PositionVectorItem posVectorItem)
        {
            
            posVectorItem.nxPositionVector_Step_THREE();

        }



        /// <summary>
        /// Builds the WELVAVEL item in the required order: step zero, step one, vector build, step
        /// three. The field is assigned only after all steps finish, so an exception part-way
        /// leaves any earlier item in place.
        /// </summary>
        public void nxBuild_PositionVectors_ECEF_WELVAVEL()
        {
            GNSS_PositionVectorItem posVectorItem = new GNSS_PositionVectorItem(
                GNSS_PositionVectorItem.enLatLonConverter.ECEF_WELVAVEL,
                enGNSS_Origin_Type_State,
                enALtitideState
                );

            nxPositionVector_Step_ZERO(ref posVectorItem);

            nxPositionVector_Step_ONE(ref posVectorItem);

            posVectorItem.NX_Build_PositionVectos();

            nxPositionVector_Step_THREE(ref posVectorItem);

            ecef_PosvectorItem_WELVAVEL = posVectorItem;
        }
        
        /// <summary>
        /// Public entry point that only builds the WELVAVEL item. That item is what the
        /// parameterless export and the 100 Hz section read.
        /// </summary>
        public void Begin() {
            nxBuild_PositionVectors_ECEF_WELVAVEL();            
        }

        /// <summary>
        /// Rebuilds the WELVAVEL item, assembles every section separated by blank lines and writes
        /// the file. It writes to nxDat_FilenamePath, so Setup must run first to choose the path
        /// and the region times.
        /// </summary>
        public void NX_DAT_Export_DAT_File(
)
        {
            nxBuild_PositionVectors_ECEF_WELVAVEL();
            csvItemsList = new List<string>();
            
            // With isAppend true, each section adds to csvItemsList instead of swapping in a new
            // list, so the sections follow one another in this order.
            bool isApppend = true;
            
            csvItemsList.Add("[NX_BEGIN_OF_FILE]");
            nxCSV_Get_ListOf_FILE_METADATA(ref csvItemsList, isApppend);
            csvItemsList.Add("");
            nxCSV_Get_ListOf_REGION_METADATA(ref csvItemsList, isApppend);
            csvItemsList.Add("");
            nxCSV_Get_ListOf_Temporal_Events(ref csvItemsList, isApppend);

            csvItemsList.Add("");
            nxCSV_Get_ListOf_GNSS_PVT(ref csvItemsList, isApppend);

            csvItemsList.Add("");
            nxCSV_Get_ListOf_IMU(ref csvItemsList, isApppend);

            csvItemsList.Add("");
            nxCSV_Get_ListOf_GNSS_DOP(ref csvItemsList, isApppend);

            csvItemsList.Add("");
            nxCSV_Get_ListOf_PositionVectors_ECEF_WELVAVEL(ref csvItemsList, isApppend);

            csvItemsList.Add("");
            nxCSV_Get_ListOf_100HZ_Arrays_ECEF_WELVAVEL(ref csvItemsList, isApppend);
            

            csvItemsList.Add("");
            csvItemsList.Add("[NX_END_OF_FILE]");

            // The using block flushes and closes the writer even if a write throws.
            using (StreamWriter sw = File.CreateText(nxDat_FilenamePath))
            {
                foreach (string st in csvItemsList)
                {
                    sw.WriteLine(st);
                }
            }
        }

        /// <summary>
        /// Writes the file-metadata block with a fixed manufacturer name and format version and the
        /// device model and serial number from the session.
        /// </summary>
        public void nxCSV_Get_ListOf_FILE_METADATA(ref List<string> csvList, bool isAppend = false)
        {
            // With isAppend false, the caller's variable receives a new list and the list it held
            // is left untouched. Every section method below follows this rule.
            if (!isAppend) csvList = new List<string>();

            csvList.Add("[NX_BEGIN_FILE_METADATA]");
            csvList.Add(NXGet_Formatted_NameValue("Manufacturer", "Contoso"));
            csvList.Add(NXGet_Formatted_NameValue("Model", nxSession.nxDevice_Model) );
            csvList.Add(NXGet_Formatted_NameValue("Serial-No",nxSession.nxDevice_SerialNo ));
            csvList.Add(NXGet_Formatted_NameValue("NXDAT_File_Version", "v1.1" ));
            csvList.Add("[NX_END_FILE_METADATA]");
        }

        /// <summary>
        /// Same block as above, written straight into csvItemsList, which must already exist.
        /// </summary>
        private void nxCSV_Write_ToList_FILE_METADATA()
        {
            csvItemsList.Add("[NX_BEGIN_FILE_METADATA]");
            csvItemsList.Add(NXGet_Formatted_NameValue("Manufacturer", "Contoso"));
            csvItemsList.Add(NXGet_Formatted_NameValue("Model", nxSession.nxDevice_Model));
            csvItemsList.Add(NXGet_Formatted_NameValue("Serial-No", nxSession.nxDevice_SerialNo));
            csvItemsList.Add(NXGet_Formatted_NameValue("NXDAT_File_Version", "v1.1"));
            csvItemsList.Add("[NX_END_FILE_METADATA]");

        }

        /// <summary>
        /// Region bounds are printed with six decimals and the user times with three. The elapsed
        /// time appears once in seconds and then in hours:minutes:seconds form.
        /// </summary>
        public void nxCSV_Get_ListOf_REGION_METADATA(ref List<string> csvList, bool isAppend = false)
        {
            if (!isAppend) csvList = new List<string>();


            csvList.Add("[NX_BEGIN_REGION_METADATA]");
            string nxSessionFilename = nxSession.NX_Get_NXSession_Filename();

            csvList.Add( NXGet_Formatted_NameValue("NX_Session_Filename", nxSessionFilename));
            csvList.Add(string.Format("Region_Begin_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, region_time_Begin, nx_Delimiter));
            csvList.Add(string.Format("Region_End_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, region_time_End, nx_Delimiter));
            csvList.Add(string.Format("Start_Time{0}{1:0.000}{2}seconds", nx_Delimiter, endUser_DatRegion_StartTime, nx_Delimiter));
            csvList.Add(string.Format("Finish_Time{0}{1:0.000}{2}seconds", nx_Delimiter, endUser_DatRegion_FinishTime, nx_Delimiter));
            csvList.Add(string.Format("Elapsed_Time{0}{1:0.000}{2}seconds", nx_Delimiter, datReg_ElapsedTime, nx_Delimiter));
            csvList.Add("Elapsed_Time" + nx_Delimiter + datReg_ElapsedTimeString() + nx_Delimiter + "hrs:min:sec");
            csvList.Add("Elapsed_Time" + nx_Delimiter + datReg_ElapsedTimeString() + nx_Delimiter + "hrs:min:sec");
            csvList.Add("[NX_END_REGION_METADATA]");
        }

        /// <summary>
        /// One row per event, in list order. The item number is zero-padded to four digits and the
        /// time has six decimals; for example, item 7 at 123.4 s gives "0007;123.400000;" followed
        /// by the label.
        /// </summary>
        public void nxCSV_Get_ListOf_Temporal_Events(ref List<string> csvList, bool isAppend = false)
        {
            if (!isAppend) csvList = new List<string>();

            csvList.Add("[NX_BEGIN_TEMPORAL_EVENTS]");
            csvList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "EventType");
            int idx = 0;

            for (int i = 0; i < StrokeCatchEventTimeList.Count; i++)
            {
                double tsw = StrokeCatchEventTimeList[i].EventTime;
                string label = StrokeCatchEventTimeList[i].Label;

                csvList.Add(string.Format("{0:0000}{1}{2:0.000000}{3}{4}"
                    , idx++, nx_Delimiter, tsw, nx_Delimiter, label));
            }
            csvList.Add("[NX_END_TEMPORAL_EVENTS]");
        }

        /// <summary>
        /// Formats one 100 Hz row without its leading marker column, in the column order of the 100
        /// Hz header. All arrays are read at the same index, so the 100 Hz arrays of step zero must
        /// share one length.
        /// </summary>
        private void NXGet_100hz_String(GNSS_PositionVectorItem posVectorItem, int ptv_Idx, ref string text)
        {
            var tow = posVectorItem.pvtGNSS_TOW_100hz_Array[ptv_Idx];
            var elapsedTime = tow - posVectorItem.startTOW_Time;
            var distance = posVectorItem.pvtGNSS_Distance_100hz_Array[ptv_Idx];
            var speed = posVectorItem.pvtGNSS_Speed_100hz_Array[ptv_Idx];
            var speed_acc = posVectorItem.pvtGNSS_Speed_Acc_100hz_Array[ptv_Idx];
            var imuAccX = posVectorItem.pvtIMU_AccX_100hz_Array[ptv_Idx];
            var imuAccX_tow = posVectorItem.pvtIMU_TOW_100hz_Array[ptv_Idx];
            

            string format_2 = "+0.000;-0.000";
            string format_8 = "+0.0000000;-0.0000000";
            int spaces = 10;

            string csvStr = "";
            csvStr += nxSession.NXGetFormatedNumber(tow, spaces, format_2);
            // Rows up to the sample just before the start leave the elapsed column empty, so only
            // samples after the start show an elapsed time. The column count stays the same either
            // way.
            if (ptv_Idx >= posVectorItem.idxGNSS_100hz_Before_StartTOW_Time + 1)
                csvStr += string.Format("{0}{1:0.000}", nx_Delimiter, elapsedTime);
            else
                csvStr += nx_Delimiter;

            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(distance, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(speed, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(speed_acc, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(imuAccX, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(imuAccX_tow, spaces, format_2);

            text = csvStr;
        }

        /// <summary>
        /// Writes the WELVAVEL item's 100 Hz arrays in three parts: pre-start rows, the data
        /// between the bracketing samples, and post-finish rows to the end of the arrays. The item
        /// must have been built.
        /// </summary>
        public void nxCSV_Get_ListOf_100HZ_Arrays_ECEF_WELVAVEL(ref List<string> csvList, bool isAppend = false)
        {
            GNSS_PositionVectorItem posVectorItem = ecef_PosvectorItem_WELVAVEL;

            if (!isAppend) csvList = new List<string>();
            csvList.Add("[NX_BEGIN_100HZ_ARRAYS]");

            string format_2 = "+0.000;-0.000";
            string format_8 = "+0.0000000;-0.0000000";
            int spaces = 10;

            string title = "ItemNo" + nx_Delimiter + "TOW 100hz";
            title += nx_Delimiter + "Elapsed Time";
            title += nx_Delimiter + "Distance 100hz";
            title += nx_Delimiter + "Speed 100hz";
            title += nx_Delimiter + "Speed_Acc 100hz";
            title += nx_Delimiter + "AccX 100hz";
            title += nx_Delimiter + "AccX TOW 100hz";

            csvList.Add(title);

            // Pre-start markers count down to 1. For example, idxBeginZone 10 and a before-start
            // index of 70 label index 10 as 60 and index 69 as 1.
            var prePostMarker = posVectorItem.idxGNSS_100hz_Before_StartTOW_Time - posVectorItem.idxBeginZone;
            string tempText = "";
            for (int i = posVectorItem.idxBeginZone; i <= posVectorItem.idxGNSS_100hz_Before_StartTOW_Time-1; i++)
            {
                NXGet_100hz_String(posVectorItem, i, ref tempText);
                string str = string.Format("PreStartItem:{0,5:0}{1}{2}", prePostMarker, 
                    nx_Delimiter,
                    tempText);
                csvList.Add(str);
                prePostMarker--;
            }

            csvList.Add("[PV_DATA_START]");

            // Data markers restart at 0 at the sample just before the start. A START_TIME row goes
            // in ahead of the next sample, and a FINISH_TIME row ahead of the sample just after
            // the finish.
            prePostMarker = 0;
            var elapsedTime = 0.00;
            for (int i = posVectorItem.idxGNSS_100hz_Before_StartTOW_Time; i <= posVectorItem.idxGNSS_100hz_After_FinishTOW_Time; i++)
            {
                if (i == posVectorItem.idxGNSS_100hz_Before_StartTOW_Time + 1)
                {
                    string __text = string.Format("START_TIME{0}{1:0.000}", nx_Delimiter, posVectorItem.startTOW_Time);

                    __text += string.Format("{0}{1:0.000}", nx_Delimiter, elapsedTime);
                    csvList.Add(__text);
                }
                else if (i == posVectorItem.idxGNSS_100hz_After_FinishTOW_Time)
                {
                    string __text = "FINISH_TIME";
                    // On this row the finish time uses the session's signed format, unlike the
                    // plain three-decimal start time.
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.finishTOW_Time, spaces, format_2);

                    __text += string.Format("{0}{1:0.000}", nx_Delimiter, posVectorItem.elapsedFinishTime);
                    csvList.Add(__text);
                }

                NXGet_100hz_String(posVectorItem, i, ref tempText);
                string str = string.Format("{0,5:0}{1}{2}",
                    prePostMarker,
                    nx_Delimiter,
                    tempText);
                csvList.Add(str);
                prePostMarker++;
            }

            // Last valid index of the 100 Hz time array; the post-finish section runs through it.
            int endOfArraY = posVectorItem.pvtGNSS_TOW_100hz_Array.Length - 1;

            csvList.Add("[PV_DATA_FINISH]");
            // The marker steps back one, so the post-finish section begins by repeating the
            // after-finish sample with the same marker it had in the data section. For example, if
            // the data section ends with marker 1200, the post-finish section starts at 1200.
            prePostMarker--;
            for (int i = posVectorItem.idxGNSS_100hz_After_FinishTOW_Time; i <= endOfArraY; i++)
            {
                NXGet_100hz_String(posVectorItem, i, ref tempText);
                string str = string.Format("PostFinishTime:{0,5:0}{1}{2}", prePostMarker,
                    nx_Delimiter,
                    tempText);
                csvList.Add(str);
                prePostMarker++;
            }

            csvList.Add("[NX_END_100HZ_ARRAYS]");
        }


        /// <summary>
        /// Formats one position-vector row without its marker, in the column order of
        /// nxCSV_Get_ListOf_PositionVectors_BASE's header. The item's GNSS arrays and vector lists
        /// are read at the same index, so they must be aligned.
        /// </summary>
        private void NXGet_PositionVectors_String(GNSS_PositionVectorItem posVectorItem, int ptv_Idx, ref string text)
        {
            var tow = posVectorItem.pvtGNSS_TOWArray[ptv_Idx];
            var elapsedTime = tow - posVectorItem.startTOW_Time;
            var pos_vectorX = posVectorItem.xAxisPositionVector_EastWest_List[ptv_Idx];
            var pos_vectorY = posVectorItem.yAxisPositionVector_NorthSouth_List[ptv_Idx];
            var fromOrigin = posVectorItem.PositionVector_FromOrigin_ToLocation_List[ptv_Idx];
            var lat = posVectorItem.pvtLatArray[ptv_Idx];
            var lon = posVectorItem.pvtLonArray[ptv_Idx];
            var hamsl = posVectorItem.pvtHamslArray[ptv_Idx];
            var hae = posVectorItem.pvtHaeArray[ptv_Idx];
            var odom = posVectorItem.xyOdometer_List[ptv_Idx];
            var speed = posVectorItem.pvtSpeedArray[ptv_Idx];
            var imuAccX = posVectorItem.pvtIMU_AccX_20hz_Array[ptv_Idx];
            

            string format_2 = "+0.000;-0.000";
            string format_8 = "+0.0000000;-0.0000000";
            int spaces = 10;

            // TOW is right-aligned in 11 characters with three decimals. Latitude and longitude
            // below use seven decimals, and every other column uses three, signed.
            string csvStr = string.Format("{0,11:0.000}", tow);
            if (ptv_Idx >= posVectorItem.idxBefore_StartTOW_Time + 1)
                csvStr += string.Format("{0}{1:0.000}", nx_Delimiter, elapsedTime);
            else
                csvStr += nx_Delimiter;

            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(pos_vectorX, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(pos_vectorY, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(fromOrigin, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(odom, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(lat, spaces, format_8);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(lon, spaces, format_8);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(hamsl, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(hae, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(speed, spaces, format_2);
            csvStr += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(imuAccX, spaces, format_2);

            text = csvStr;
        }


        /// <summary>
        /// Writes an item's origin block, a header, then pre-start, data and post-finish rows
        /// framed by [PV_DATA_START] and [PV_DATA_FINISH]. The item must be built, and with
        /// isAppend true csvList must not be null.
        /// </summary>
        public void nxCSV_Get_ListOf_PositionVectors_BASE(GNSS_PositionVectorItem posVectorItem, ref List<string> csvList, bool isAppend = false)
        {
            if (!isAppend) csvList = new List<string>();
            csvList.Add("[NX_BEGIN_GNSS_POSITION_VECTORS]");

            string format_2 = "+0.000;-0.000";
            string format_8 = "+0.0000000;-0.0000000";
            int spaces = 10;

            csvList.Add("Origin Lat" + nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.originLAT, spaces, format_8));
            csvList.Add("Origin Lon" + nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.originLON, spaces, format_8));
            csvList.Add(string.Format("Origin Alt{0}{1:0.000}", nx_Delimiter, posVectorItem.originAltitude));
            csvList.Add("Origin Type" + nx_Delimiter + posVectorItem.NX_GetOrigin_Type_ToString() );
            csvList.Add("Altitude Type" + nx_Delimiter + posVectorItem.NX_GetOrigin_Altitude_Type_ToString());
            csvList.Add("");

            string title = "ItemNo" + nx_Delimiter + " TOW";
            title += nx_Delimiter + "Elapsed Time";
            title += nx_Delimiter + "PV_XAxis" + nx_Delimiter + "PV_YAxis" + nx_Delimiter + "PV_ToXYLocation" + nx_Delimiter + "Odometer";
            title += nx_Delimiter + "Lat" + nx_Delimiter + "Lon" + nx_Delimiter + "Alt_HAMSL" + nx_Delimiter + "HAE";
            title += nx_Delimiter + "Speed";
            title += nx_Delimiter + "AccX";

            csvList.Add(title);

            string tempText = "";

            // Pre-start markers count down to 1, the same scheme as in the 100 Hz section.
            var prePostMarker = posVectorItem.idxBefore_StartTOW_Time - posVectorItem.idxBeginZone;

            for (int ptv_Idx = posVectorItem.idxBeginZone; ptv_Idx <= posVectorItem.idxBefore_StartTOW_Time-1; ptv_Idx++)
            {
                NXGet_PositionVectors_String(posVectorItem, ptv_Idx, ref tempText);
                string str = string.Format("PreStartTime:{0,5:0}{1}{2}", prePostMarker,
                    nx_Delimiter,
                    tempText);
                csvList.Add(str);
                prePostMarker--;
            }

            csvList.Add("[PV_DATA_START]");

            prePostMarker = 0;
            var elapsedTime = 0.00;
            // Data rows run from the sample before the start through the sample after the finish,
            // with markers from 0.
            for (int ptv_Idx = posVectorItem.idxBefore_StartTOW_Time; ptv_Idx <= posVectorItem.idxAfter_FinishTOW_Time; ptv_Idx ++)
            {
                if (ptv_Idx == posVectorItem.idxBefore_StartTOW_Time + 1)
                {
                    // The START_TIME row puts zeros in the elapsed column and the four vector
                    // columns, since elapsedTime is 0. The origin latitude and longitude follow.
                    string __text = string.Format("START_TIME{0}{1:0.000}", nx_Delimiter, posVectorItem.startTOW_Time);
                    
                    __text += string.Format("{0}{1:0.000}", nx_Delimiter, elapsedTime);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(elapsedTime, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(elapsedTime, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(elapsedTime, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(elapsedTime, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.originLAT, spaces, format_8);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.originLON, spaces, format_8);

                    // The origin altitude goes under Alt_HAMSL for mean-sea-level origins.
                    // Otherwise an extra delimiter moves it under HAE, and with None it is left
                    // out.
                    if (posVectorItem.enALtitide_State != GNSS_PositionVectorItem.enALtitide.None)
                    {
                        if (posVectorItem.enALtitide_State == GNSS_PositionVectorItem.enALtitide.HeightAboveMeanSeaLevel)
                            __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.originAltitude, spaces, format_2);
                        else
                            __text += nx_Delimiter + nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.originAltitude, spaces, format_2);
                    }

                    csvList.Add(__text);
                }
                else if (ptv_Idx == posVectorItem.idxAfter_FinishTOW_Time)
                {
                    // The FINISH_TIME row carries the item's values at the finish mark, placed in
                    // the order of the four vector columns.
                    string __text = "FINISH_TIME";
                    __text += string.Format("{0}{1:0.000}", nx_Delimiter, posVectorItem.finishTOW_Time);
                    __text += string.Format("{0}{1:0.000}", nx_Delimiter, posVectorItem.elapsedFinishTime);

                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.finishTime_xAxisPV_Lon, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.finishTime_yAxisPV_Lat, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.finishTime_DistanceTravelled_PositionVector_XY_FromOrigin, spaces, format_2);
                    __text += nx_Delimiter + nxSession.NXGetFormatedNumber(posVectorItem.finishTime_DistanceTravelled_Odometer, spaces, format_2);
                    
                    csvList.Add(__text);
                }

                NXGet_PositionVectors_String(posVectorItem, ptv_Idx, ref tempText);
                string str = string.Format("{0,5:0}{1}{2}",prePostMarker,
                    nx_Delimiter,
                    tempText);
                csvList.Add(str);
                prePostMarker++;
            }

            csvList.Add("[PV_DATA_FINISH]");


            // Here the marker is not stepped back. For example, if the data section ends at 1200,
            // the first post-finish row repeats the after-finish sample as 1201. Rows continue
            // through idxEndZone.
            for (int ptv_Idx = posVectorItem.idxAfter_FinishTOW_Time; ptv_Idx <= posVectorItem.idxEndZone; ptv_Idx++)
            {
                NXGet_PositionVectors_String(posVectorItem, ptv_Idx, ref tempText);
                string str = string.Format("PostFinishTime:{0,5:0}{1}{2}", prePostMarker,
                    nx_Delimiter,
                    tempText);
                csvList.Add(str);
                prePostMarker++;
            }

            csvList.Add("[NX_END_GNSS_POSITION_VECTORS]");
        }


        /// <summary>
        /// Writes the Vincenty item's vector lists for its data range. TOW is read from the
        /// session's raw GNSS time array at the item's indexes, and each call replaces csvList with
        /// a new list.
        /// </summary>
        public void DEPDEPnxCSV_Get_ListOf_PositionVectors(ref List<string> csvList)
        {
            GNSS_PositionVectorItem posVectorItem = ve_PosvectorItem_VincentyEllipsoid; 
            
            csvList = new List<string>();

            double[] tows = nxSession.xData_GNSS_Time_RAW;
            csvList.Add("[NX_BEGIN_GNSS_POSITION_VECTORS]");

            string title = "ItemNo" + nx_Delimiter + " TOW";
            title += nx_Delimiter + " vePV_XAxis" + nx_Delimiter + " vePV_YAxis" + nx_Delimiter + " ve_PV_ToXYLocation" + nx_Delimiter + " ve_Odometer";
            csvList.Add(title);

            var idx = 0;
            for (int e = posVectorItem.idxBefore_StartTOW_Time; e <= posVectorItem.idxAfter_FinishTOW_Time;  e++)
            {
                var tow = tows[e];
                var posVector_XAxis = posVectorItem.xAxisPositionVector_EastWest_List[e];
                var posVector_YAxis = posVectorItem.yAxisPositionVector_NorthSouth_List[e];
                var posVector_To_XY_Location = posVectorItem.PositionVector_FromOrigin_ToLocation_List[e];
                var odometer = posVectorItem.xyOdometer_List[e];

                string format_2 = "+0.000;-0.000";
                string format_8 = "+0.0000000;-0.0000000";
                int spaces = 10;

                string text = string.Format("{0,5:0}{1}{2,11:0.000}", idx, nx_Delimiter, tow);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(posVector_XAxis, spaces, format_2);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(posVector_YAxis, spaces, format_2);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(posVector_To_XY_Location, spaces, format_2);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(odometer, spaces, format_2);

                csvList.Add(text);
                idx++;
            }

            csvList.Add("[NX_END_GNSS_POSITION_VECTORS]");
        }

        /// <summary>
        /// Builds Vincenty vectors and an odometer through the session and writes them. The rows
        /// run from the user's start time to the region end, not from the region start.
        /// </summary>
        public void DEPnxCSV_Get_ListOf_PositionVectors(ref List<string> csvList)
        {
            csvList = new List<string>();

            double[] tows = nxSession.xData_GNSS_Time_RAW;

            var startRegionIdx = 0;
            nxSession.NX_FindClosest(endUser_DatRegion_StartTime, tows, out startRegionIdx);

            var finishRegionIdx = 0;
            nxSession.NX_FindClosest(region_time_End, tows, out finishRegionIdx);

            List<double> xAxeList = null;
            List<double> yAxeList = null;
            List<double> xyAxeList = null;
            nxSession.NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(endUser_DatRegion_StartTime, endUser_DatRegion_FinishTime,
                out yAxeList, out xAxeList, out xyAxeList);

            // The vector lists become arrays that are indexed with positions from the raw GNSS
            // time array. They must therefore follow that array's indexing.
            double[] yAxes = yAxeList.ToArray();
            double[] xAxes = xAxeList.ToArray();
            double[] xyAxes = xyAxeList.ToArray();
            double[] xyDist = null;
            nxSession.NX_Get_Builds_Odometer_From_XYData_Arrays(startRegionIdx, finishRegionIdx, yAxes, xAxes, out xyDist);


            csvList.Add("[NX_BEGIN_GNSS_POSITION_VECTORS]");
        

            string title = "ItemNo" + nx_Delimiter + " TOW";
            title += nx_Delimiter + " vePV_XAxis" + nx_Delimiter + " vePV_YAxis" + nx_Delimiter + " ve_PV_ToXYLocation" + nx_Delimiter + " ve_Odometer";
            csvList.Add(title);

            var idx = 0;
            for (int e = startRegionIdx; e <= finishRegionIdx; e++)
            {
                var tow = tows[e];
                var posVector_XAxis = xAxes[e];
                var posVector_YAxis = yAxes[e];
                var posVector_To_XY_Location = xyAxes[e];
                var odometer = xyDist[e];

                string format_2 = "+0.000;-0.000";
                string format_8 = "+0.0000000;-0.0000000";
                int spaces = 10;

                string text = string.Format("{0,5:0}{1}{2,11:0.000}", idx, nx_Delimiter, tow);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(posVector_XAxis, spaces, format_2);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(posVector_YAxis, spaces, format_2);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(posVector_To_XY_Location, spaces, format_2);
                text += nx_Delimiter + " " + nxSession.NXGetFormatedNumber(odometer, spaces, format_2);

                csvList.Add(text);
                idx++;

            }

            csvList.Add("[NX_END_GNSS_POSITION_VECTORS]");
        }

        /// <summary>
        /// Writes one PVT row per corrected GNSS time in the region, merging in the PVT message
        /// with the matching time. It returns false, having added nothing, when the session gives
        /// no PVT list.
        /// </summary>
        public bool nxCSV_Get_ListOf_GNSS_PVT(ref List<string> csvList, bool isAppend = false)
        {
            if (!isAppend) csvList = new List<string>();

            List<NX_MSG_UBX_NAV_PVT> PVT_List = null;
            if (!nxSession.nxPVT_GetList(ref PVT_List)) return false;
            if (PVT_List == null) return false;

            double[] xData_GNSS_Time_Corrected = null;
            double[] yData_GNSS_Speed_Corrected = null;
            nxSession.NXGet_GNSS_Doppler_Speed_Corrected(ref xData_GNSS_Time_Corrected, ref yData_GNSS_Speed_Corrected);

            csvList.Add("[NX_BEGIN_GNSS_NAV_PVT]");
            csvList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "Lat" + nx_Delimiter + "Lon" + nx_Delimiter + "numSV" + nx_Delimiter + "gSpeed");

            int start = 0;
            nxSession.NX_FindClosest(region_time_Begin, xData_GNSS_Time_Corrected, out start);

            int finish = 0;
            nxSession.NX_FindClosest(region_time_End, xData_GNSS_Time_Corrected, out finish);

            // Times are rounded to 2 decimals so the PVT time can be compared for exact equality
            // with the corrected time grid. The PVT cursor starts at the first message, as the
            // grid and the PVT list need not share indexes.
            int pvt = 0;
            var iTOWPVT = Math.Round(PVT_List[pvt].dTOW, 2);

            int iTOW_idx = 0;
            // The finish index is excluded, so the last row is the sample just before the one
            // closest to the region end.
            for (int j = start; j < finish; j++)
            {
                double ttw = xData_GNSS_Time_Corrected[j];
                // The PVT cursor only moves forward until its time reaches the current corrected
                // time. This relies on both series ascending. A PVT list that ends before ttw
                // leaves the cursor at its last message.
                while (iTOWPVT < ttw && pvt < PVT_List.Count - 1)
                {
                            pvt += 1;
                            iTOWPVT = Math.Round(PVT_List[pvt].dTOW, 2);
                }

                // Only the PVT time is rounded, so a match needs corrected times already on a 0.01
                // s grid. For example, a PVT time of 345600.049 rounds to 345600.05 and matches a
                // corrected time of 345600.05.
                if(ttw == iTOWPVT)
                {
                    var gSpeed = Math.Round(yData_GNSS_Speed_Corrected[j], 3);
                    double tow = PVT_List[pvt].dTOW;
                    double lat = PVT_List[pvt].Lat;
                    double lon = PVT_List[pvt].Lon;
                    byte satNumber = PVT_List[pvt].numSV;

                    csvList.Add(string.Format(
                        "{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}"
                        , iTOW_idx, nx_Delimiter,
                        tow, nx_Delimiter, lat, nx_Delimiter, lon,
                        nx_Delimiter, satNumber, nx_Delimiter, gSpeed));
                }
                else {
                    // With no matching PVT message, the row keeps the corrected time and speed,
                    // writes zeros for latitude, longitude and satellite count, and ends with
                    // MISSING_PVT.
                    var gSpeed = Math.Round(yData_GNSS_Speed_Corrected[j], 3);
                    double tow = ttw;
                    double lat = 0.00;
                    double lon = 0.00;
                    byte satNumber = 0;

                    csvList.Add(string.Format(
                        "{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}{11} MISSING_PVT"
                        , iTOW_idx, nx_Delimiter,
                        tow, nx_Delimiter, lat, nx_Delimiter, lon,
                        nx_Delimiter, satNumber, nx_Delimiter, gSpeed,nx_Delimiter));
                }

                iTOW_idx += 1;
            }

            csvList.Add("[NX_END_GNSS_NAV_PVT]");
            PVT_List = null;

            return true;
        }

        /// <summary>
        /// Writes raw IMU acceleration and gyro samples on the lag-corrected time base, from the
        /// sample closest to the region start up to, but excluding, the one closest to the region
        /// end. The parameter hides the field of the same name.
        /// </summary>
        public void nxCSV_Get_ListOf_IMU(ref List<string> csvItemsList, bool isAppend = false)
        {
            if (!isAppend) csvItemsList = new List<string>();

            csvItemsList.Add("[NX_BEGIN_IMU_VECTORS]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "AccX" + nx_Delimiter + "AccY" + nx_Delimiter + "AccZ" + nx_Delimiter + "GyrX" + nx_Delimiter + "GyrY" + nx_Delimiter + "GyrZ");

            // All seven arrays are read at the same index, so they must have equal length and
            // share the corrected time base.
            double[] IMU_Time_RAW_LAG_Corrected = nxSession.NXGet_IMU_RAW_Time_LAG_Corrected();
            double[] xImuAccRAW = nxSession.Get_IMU_AccX_RAW();
            double[] yImuAccRAW = nxSession.Get_IMU_AccY_RAW();
            double[] zImuAccRAW = nxSession.Get_IMU_AccZ_RAW();
            double[] xImuGyrRAW = nxSession.Get_IMU_GyrX_RAW();
            double[] yImuGyrRAW = nxSession.Get_IMU_GyrY_RAW();
            double[] zImuGyrRAW = nxSession.Get_IMU_GyrZ_RAW();

            int start = 0;
            nxSession.NX_FindClosest(region_time_Begin, IMU_Time_RAW_LAG_Corrected, out start);

            int finish = 0;
            nxSession.NX_FindClosest(region_time_End, IMU_Time_RAW_LAG_Corrected, out finish);

            int iTOW_idx = 0;
            for (int j = start; j < finish; j++)
            {
                csvItemsList.Add(
                    string.Format("{0}{1}{2:0.000}{3}{4:0.000}{5}{6:0.000}{7}{8:0.000}{9}{10:0.000}{11}{12:0.000}{13}{14:0.000}",
                    iTOW_idx, nx_Delimiter,
                    IMU_Time_RAW_LAG_Corrected[j],
                    nx_Delimiter,
                    xImuAccRAW[j],
                    nx_Delimiter,
                    yImuAccRAW[j],
                    nx_Delimiter,
                    zImuAccRAW[j],
                    nx_Delimiter,
                    xImuGyrRAW[j],
                    nx_Delimiter,
                    yImuGyrRAW[j],
                    nx_Delimiter,
                    zImuGyrRAW[j]
                    ));
                iTOW_idx++;
            }
            csvItemsList.Add("[NX_END_IMU_VECTORS]");
        }

        /// <summary>
        /// Writes DOP messages inside the region. Unlike the sections found by index search, this
        /// one tests each message's time against both bounds inclusively.
        /// </summary>
        public void nxCSV_Get_ListOf_GNSS_DOP(ref List<string> csvItemsList, bool isAppend = false)
        {
            if (!isAppend) csvItemsList = new List<string>();

            List<NX_MSG_UBX_NAV_DOP> DOP_List = nxSession.nxNAV_DOP_GetList();

            csvItemsList.Add("[NX_BEGIN_GNSS_NAV_DOP]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "PDOP" + nx_Delimiter + "HDOP" + nx_Delimiter + "VDOP");

            int iTOW_idx = 0;
            for (int i = 0; i < DOP_List.Count; i++)
            {
                // iTOW is in milliseconds. For example, 345600250 gives 345600.25 s; the value is
                // printed with default formatting, not a fixed number of decimals.
                double tow = DOP_List[i].iTOW / 1000.00;

                if (tow >= region_time_Begin && tow <= region_time_End)
                {
                    // Each DOP value is rounded to three decimals before printing.
                    var hDOP_Roundoff = Math.Round(DOP_List[i].hDOP, 3);
                    var pDOP_Roundoff = Math.Round(DOP_List[i].pDOP, 3);
                    var vDOP_Roundoff = Math.Round(DOP_List[i].vDOP, 3);

                    csvItemsList.Add(string.Format(
                        "{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                        iTOW_idx, nx_Delimiter, tow, nx_Delimiter, pDOP_Roundoff, nx_Delimiter,
                        hDOP_Roundoff, nx_Delimiter, vDOP_Roundoff));
                    iTOW_idx++;
                }
            }

            csvItemsList.Add("[NX_END_GNSS_NAV_DOP]");
        }
        
        /// <summary>
        /// Private region block written straight into csvItemsList. It carries no elapsed-time
        /// lines, and all four times have six decimals.
        /// </summary>
        private void nxCSV_Write_ToList_REGION_METADATA()
        {

            csvItemsList.Add("[NX_BEGIN_REGION_METADATA]");
            string nxSessionFilename = nxSession.NX_Get_NXSession_Filename();

            csvItemsList.Add(NXGet_Formatted_NameValue("NX_Session_Filename", nxSessionFilename));
            csvItemsList.Add(string.Format("Region_Begin_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, region_time_Begin, nx_Delimiter));
            csvItemsList.Add(string.Format("Region_End_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, region_time_End, nx_Delimiter));
            csvItemsList.Add(string.Format("Start_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, endUser_DatRegion_StartTime, nx_Delimiter));
            csvItemsList.Add(string.Format("Finish_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, endUser_DatRegion_FinishTime, nx_Delimiter));
            csvItemsList.Add("[NX_END_REGION_METADATA]");
        }

        /// <summary>
        /// Writes fixed glossary lines giving the units of the IMU columns and the meaning of the
        /// position-vector and TOW terms.
        /// </summary>
        private void nxCSV_Write_ToList_GLOSSARY()
        {
            csvItemsList.Add("[NX_BEGIN_GLOSSARY]");
            csvItemsList.Add(NXGet_Formatted_NameValue("COMMENT", "********** Under Construction **************"));
            csvItemsList.Add(NXGet_Formatted_NameValue("IMU_ACC_SCALE", "meters/second/second"));
            csvItemsList.Add(NXGet_Formatted_NameValue("IMU_GYR_SCALE", "degrees/second"));
            csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_X", "Vector length from the origin (0,0) to the intersection of the X location along the X Axis on the Cartesian Coordinate Plane"));
            csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_Y", "Vector length from the origin (0,0) to the intersection of the Y location along the Y Axis on the Cartesian Coordinate Plane"));
            csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_XY", "Vector length from the origin (0,0) to the intersection of the XY location on the Cartesian Coordinate Plane"));
            csvItemsList.Add(NXGet_Formatted_NameValue("TOW", "TimeOfWeek in seconds"));
            csvItemsList.Add("[NX_END_GLOSSARY]");
        }

        /// <summary>
        /// Stores the folder, the region times and the event list, then picks an output path that
        /// no existing file uses. It must run before the builders and the parameterless export,
        /// which read these fields.
        /// </summary>
        public void Setup(string _nx_data_FolderPath, double _startTime, double _finishTime, List<NX_Termporal_Event_Item> _StrokeCatchEventTimeList) {

            nxDat_FolderPath = _nx_data_FolderPath;

            endUser_DatRegion_StartTime = _startTime;
            endUser_DatRegion_FinishTime = _finishTime;
            StrokeCatchEventTimeList = _StrokeCatchEventTimeList;

            // The session derives the base file name from the folder. The suffix search below runs
            // only if that name is already taken.
            string filenamePath = nxSession.nxGet_NXDAT_FilenamePath(_nx_data_FolderPath);
            if (File.Exists(filenamePath))
            {
                var fpath = Path.GetDirectoryName(filenamePath);
                var fnameWoExt = Path.GetFileNameWithoutExtension(filenamePath);

                // The suffix starts at the count of files in the folder whose names begin with the
                // base name and is raised past any name already taken. For example, with run.dat
                // and run_1.dat present, the new file is run_2.dat. Unrelated files sharing that
                // prefix also raise the count.
                var filesX = Directory.GetFiles(fpath, fnameWoExt + "*");
                var extension = Path.GetExtension(filenamePath);
                for (int number = filesX.Length; File.Exists(filenamePath); number++)
                    filenamePath = string.Format("{0}\\{1}_{2}{3}",
                        fpath, fnameWoExt, number, extension);
            }

            nxDat_FilenamePath = filenamePath;
        }

        /// <summary>
        /// Self-contained export. It takes its own times, end-zone length and events instead of the
        /// fields, writes differently named file tags and a glossary, and uses Vincenty vectors
        /// built through the session. The chosen path goes to the out parameter, the return value
        /// and nxDat_FilenamePath.
        /// </summary>
        public string NX_DAT_Export_DAT_File(string NX_DAT_DataFolderPath,
            double startTime, double finishTime, double timeEndZones,
            List<NX_Termporal_Event_Item> StrokeCatchEventTimeList,    
            out string _filenamePath)
        {
            csvItemsList = new List<string>();


            // Local region bounds. For example, start 100.0, finish 160.0 and end zones 3.0 give
            // 97.0 and 163.0; the fields and timeOfTheEndZones are not read.
            var begin_timeInt = startTime - timeEndZones;
            var finish_timInt = finishTime + timeEndZones;

            csvItemsList.Add("[NX_BEGIN_FILE]");
            
            csvItemsList.Add("[NX_BEGIN_FILE_METADATA]");
            csvItemsList.Add(NXGet_Formatted_NameValue("Manufacturer", "Contoso"));
            csvItemsList.Add(NXGet_Formatted_NameValue("Model", nxSession.nxDevice_Model));
            csvItemsList.Add(NXGet_Formatted_NameValue("Serial-No", nxSession.nxDevice_SerialNo));
            csvItemsList.Add(NXGet_Formatted_NameValue("NXDAT_File_Version", "v1.1"));
            csvItemsList.Add("[NX_END_FILE_METADATA]");
            csvItemsList.Add("");

            csvItemsList.Add("[NX_BEGIN_REGION_METADATA]");
            string nxSessionFilename = nxSession.NX_Get_NXSession_Filename();
            csvItemsList.Add(NXGet_Formatted_NameValue("NX_Session_Filename", nxSessionFilename));
            csvItemsList.Add(string.Format("Region_Begin_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, begin_timeInt, nx_Delimiter));
            csvItemsList.Add(string.Format("Region_End_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, finish_timInt, nx_Delimiter));
            csvItemsList.Add(string.Format("Start_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, startTime, nx_Delimiter));
            csvItemsList.Add(string.Format("Finish_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, finishTime, nx_Delimiter));
            csvItemsList.Add("[NX_END_REGION_METADATA]");
            csvItemsList.Add("");

            csvItemsList.Add("[NX_BEGIN_GLOSSARY]");
            csvItemsList.Add(NXGet_Formatted_NameValue("COMMENT", "********** Under Construction **************"));
            csvItemsList.Add(NXGet_Formatted_NameValue("IMU_ACC_SCALE", "meters/second/second"));
            csvItemsList.Add(NXGet_Formatted_NameValue("IMU_GYR_SCALE", "degrees/second"));
            csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_X", "Vector length from the origin (0,0) to the intersection of the X location along the X Axis on the Cartesian Coordinate Plane"));
            csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_Y", "Vector length from the origin (0,0) to the intersection of the Y location along the Y Axis on the Cartesian Coordinate Plane"));
            csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_XY", "Vector length from the origin (0,0) to the intersection of the XY location on the Cartesian Coordinate Plane"));
            csvItemsList.Add(NXGet_Formatted_NameValue("TOW", "TimeOfWeek in seconds"));
            csvItemsList.Add("[NX_END_GLOSSARY]");
            csvItemsList.Add("");

            NX_DAT_WriteCSV_Temporal_Event_Times_ToList(ref csvItemsList, StrokeCatchEventTimeList);
            csvItemsList.Add("");

            NX_DAT_WriteCSV_PositionVectors_ToList(ref csvItemsList, startTime, finishTime, timeEndZones);
            csvItemsList.Add("");

            NX_DAT_MergeAndWriteCSV_GNSS_ToList(ref csvItemsList, begin_timeInt, finish_timInt);
            csvItemsList.Add("");

            NX_DAT_WriteCSV_IMU_ToList(ref csvItemsList, begin_timeInt, finish_timInt);
            csvItemsList.Add("");

            NX_DAT_WriteCSV_NAV_DOP_ToList(ref csvItemsList, begin_timeInt, finish_timInt);
            csvItemsList.Add("");

            csvItemsList.Add("[NX_END_FILE]");

            // The path is chosen only after every line is built, so the suffix search sees the
            // folder as it is just before writing.
            string filenamePath = nxSession.nxGet_NXDAT_FilenamePath(NX_DAT_DataFolderPath);
            if (File.Exists(filenamePath))
            {
                var fpath = Path.GetDirectoryName(filenamePath);
                var fnameWoExt = Path.GetFileNameWithoutExtension(filenamePath);

                // This uses the same suffix rule as Setup: the suffix starts at the number of
                // existing files whose names start with the base name, raised past any name taken.
                var filesX =  Directory.GetFiles(fpath, fnameWoExt + "*");
                var extension = Path.GetExtension(filenamePath);
                for (int number = filesX.Length; File.Exists(filenamePath); number++)
                    filenamePath = string.Format("{0}\\{1}_{2}{3}",
                        fpath, fnameWoExt, number,  extension);
            }
            _filenamePath = filenamePath;
            nxDat_FilenamePath = filenamePath;

            using (StreamWriter sw = File.CreateText(filenamePath))
            {
                foreach (string st in csvItemsList)
                {
                    sw.WriteLine(st);
                }
            }
          return filenamePath;
        }

        /// <summary>
        /// Joins a name and a value with the delimiter, for example "TOW;TimeOfWeek in seconds".
        /// </summary>
        private string NXGet_Formatted_NameValue(string name, string value)
        {
            return name + nx_Delimiter + value;
        }

        /// <summary>
        /// Same rows as nxCSV_Get_ListOf_Temporal_Events, but the event list comes as an argument
        /// and the closing tag is [NX_TEMPORAL_EVENTS_END].
        /// </summary>
        private void NX_DAT_WriteCSV_Temporal_Event_Times_ToList(ref List<string> csvItemsList, List<NX_Termporal_Event_Item> StrokeCatchEventTimeList)
        {
            csvItemsList.Add("[NX_BEGIN_TEMPORAL_EVENTS]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "EventType");
            int idx = 0;

            for (int i = 0; i < StrokeCatchEventTimeList.Count; i++)
            {
                double tsw = StrokeCatchEventTimeList[i].EventTime;
                string label = StrokeCatchEventTimeList[i].Label;

                csvItemsList.Add(string.Format("{0:0000}{1}{2:0.000000}{3}{4}"
                    , idx++, nx_Delimiter, tsw, nx_Delimiter, label));
            }
            csvItemsList.Add("[NX_TEMPORAL_EVENTS_END]");
        }

        /// <summary>
        /// Rows run from the GNSS sample closest to the start time to the one closest to finish
        /// plus one end zone. Each value carries a short prefix such as "veX:".
        /// </summary>
        private void NX_DAT_WriteCSV_PositionVectors_ToList(ref List<string> csvItemsList, double startTime, double finishTime, double timeEndZone)
        {

            double[] tows = nxSession.xData_GNSS_Time_RAW;

            // The indexes come from the full raw time array and are used directly on the vector
            // arrays, so those arrays must follow the raw array's indexing.
            var startRegionIdx = 0;
            nxSession.NX_FindClosest(startTime, tows, out startRegionIdx);

            var finishRegionIdx = 0;
            nxSession.NX_FindClosest(finishTime + timeEndZone, tows, out finishRegionIdx);

            List<double> xAxeList = null;
            List<double> yAxeList = null;
            List<double> xyAxeList = null;
            nxSession.NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(startTime, finishTime,
                out yAxeList, out xAxeList, out xyAxeList);

            double[] yAxes = yAxeList.ToArray();
            double[] xAxes = xAxeList.ToArray();
            double[] xyAxes = xyAxeList.ToArray();
            double[] xyDist = null;
            nxSession.NX_Get_Builds_Odometer_From_XYData_Arrays(startRegionIdx, finishRegionIdx, yAxes, xAxes, out xyDist);


            csvItemsList.Add("[NX_BEGIN_GNSS_POSITION_VECTORS]");

            string title = "ItemNo" + nx_Delimiter + " TOW";
            title += nx_Delimiter + " ve_XAxisPosition_Vector" + nx_Delimiter + " ve_YAxisPosition_Vector" + nx_Delimiter + " ve_FromOriginToXYLocation_PositionVector" + nx_Delimiter + " ve_Odometer";
            csvItemsList.Add(title);



            var idx = 0;
            for (int pvIdx = startRegionIdx; pvIdx <= finishRegionIdx; pvIdx++)
            {

                var tow = tows[pvIdx];
                var posVector_XAxis = xAxes[pvIdx];
                var posVector_YAxis = yAxes[pvIdx];
                var posVector_To_XY_Location = xyAxes[pvIdx];
                var odometer = xyDist[pvIdx];

                string format_2 = "+0.000;-0.000";
                string format_8 = "+0.0000000;-0.0000000";
                int spaces = 10;

                string text = string.Format("{0,5:0}{1}{2,11:0.000}", idx, nx_Delimiter, tow);
                text += nx_Delimiter + " veX:" + nxSession.NXGetFormatedNumber(posVector_XAxis, spaces, format_2);
                text += nx_Delimiter + " veY:" + nxSession.NXGetFormatedNumber(posVector_YAxis, spaces, format_2);
                text += nx_Delimiter + " vePV:" + nxSession.NXGetFormatedNumber(posVector_To_XY_Location, spaces, format_2);
                text += nx_Delimiter + " veODO_XYdelta:" + nxSession.NXGetFormatedNumber(odometer, spaces, format_2);

                csvItemsList.Add(text);
                idx++;

            }

            csvItemsList.Add("[NX_END_GNSS_POSITION_VECTORS]");
        }

        /// <summary>
        /// Same merge as nxCSV_Get_ListOf_GNSS_PVT, but the bounds come from the parameters, which
        /// hide the region properties of the same names. It returns false without adding lines when
        /// no PVT list is available.
        /// </summary>
        private bool NX_DAT_MergeAndWriteCSV_GNSS_ToList(ref List<string> csvItemsList, double region_time_Begin, double region_time_End)
        {

            List<NX_MSG_UBX_NAV_PVT> PVT_List = null;
            if (!nxSession.nxPVT_GetList(ref PVT_List)) return false;
            if (PVT_List == null) return false;

            double[] xData_GNSS_Time_Corrected = null;
            double[] yData_GNSS_Speed_Corrected = null;
            nxSession.NXGet_GNSS_Doppler_Speed_Corrected(ref xData_GNSS_Time_Corrected, ref yData_GNSS_Speed_Corrected);

            csvItemsList.Add("[NX_BEGIN_GNSS_NAV_PVT]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "Lat" + nx_Delimiter + "Lon" + nx_Delimiter + "numSV" + nx_Delimiter + "gSpeed");

            int start = 0;
            nxSession.NX_FindClosest(region_time_Begin, xData_GNSS_Time_Corrected, out start);

            int finish = 0;
            nxSession.NX_FindClosest(region_time_End, xData_GNSS_Time_Corrected, out finish);

            int pvt = 0;
            var iTOWPVT = Math.Round(PVT_List[pvt].dTOW, 2);

            int iTOW_idx = 0;
            for (int j = start; j < finish; j++)
            {
                double ttw = xData_GNSS_Time_Corrected[j];
                // The cursor rule here is the same as in nxCSV_Get_ListOf_GNSS_PVT. The PVT times
                // must ascend; the cursor stops at the last message.
                while (iTOWPVT < ttw && pvt < PVT_List.Count - 1)
                {
                    pvt += 1;
                    iTOWPVT = Math.Round(PVT_List[pvt].dTOW, 2);
                }

                if (ttw == iTOWPVT)
                {
                    var gSpeed = Math.Round(yData_GNSS_Speed_Corrected[j], 3);
                    double tow = PVT_List[pvt].dTOW;
                    double lat = PVT_List[pvt].Lat;
                    double lon = PVT_List[pvt].Lon;
                    byte satNumber = PVT_List[pvt].numSV;

                    csvItemsList.Add(string.Format(
                        "{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}"
                        , iTOW_idx, nx_Delimiter,
                        tow, nx_Delimiter, lat, nx_Delimiter, lon,
                        nx_Delimiter, satNumber, nx_Delimiter, gSpeed));
                }
                else
                {
                    var gSpeed = Math.Round(yData_GNSS_Speed_Corrected[j], 3);
                    double tow = ttw;
                    double lat = 0.00;
                    double lon = 0.00;
                    byte satNumber = 0;

                    csvItemsList.Add(string.Format(
                        "{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}{11} MISSING_PVT"
                        , iTOW_idx, nx_Delimiter,
                        tow, nx_Delimiter, lat, nx_Delimiter, lon,
                        nx_Delimiter, satNumber, nx_Delimiter, gSpeed, nx_Delimiter));
                }

                iTOW_idx += 1;
            }

            csvItemsList.Add("[NX_END_GNSS_NAV_PVT]");
            PVT_List = null;

            return true;
        }

        /// <summary>
        /// Same rows as nxCSV_Get_ListOf_IMU, bounded by the given times instead of the region
        /// properties.
        /// </summary>
        private void NX_DAT_WriteCSV_IMU_ToList(ref List<string> csvItemsList, double region_time_Begin, double region_time_End)

        {
            csvItemsList.Add("[NX_BEGIN_IMU_VECTORS]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "AccX" + nx_Delimiter + "AccY" + nx_Delimiter + "AccZ" + nx_Delimiter + "GyrX" + nx_Delimiter + "GyrY" + nx_Delimiter + "GyrZ");

            double[] IMU_Time_RAW_LAG_Corrected = nxSession.NXGet_IMU_RAW_Time_LAG_Corrected();
            double[] xImuAccRAW = nxSession.Get_IMU_AccX_RAW();                                         
            double[] yImuAccRAW = nxSession.Get_IMU_AccY_RAW();                                       
            double[] zImuAccRAW = nxSession.Get_IMU_AccZ_RAW();                                      
            double[] xImuGyrRAW = nxSession.Get_IMU_GyrX_RAW();                                    
            double[] yImuGyrRAW = nxSession.Get_IMU_GyrY_RAW();                                        
            double[] zImuGyrRAW = nxSession.Get_IMU_GyrZ_RAW();                                  

            int start = 0;
            nxSession.NX_FindClosest(region_time_Begin, IMU_Time_RAW_LAG_Corrected, out start);

            int finish = 0;
            nxSession.NX_FindClosest(region_time_End, IMU_Time_RAW_LAG_Corrected, out finish);

            int iTOW_idx = 0;
            for (int j = start; j < finish; j++)
            {
                csvItemsList.Add(
                    string.Format("{0}{1}{2:0.000}{3}{4:0.000}{5}{6:0.000}{7}{8:0.000}{9}{10:0.000}{11}{12:0.000}{13}{14:0.000}",
                    iTOW_idx, nx_Delimiter,
                    IMU_Time_RAW_LAG_Corrected[j],
                    nx_Delimiter,
                    xImuAccRAW[j],
                    nx_Delimiter,
                    yImuAccRAW[j],
                    nx_Delimiter,
                    zImuAccRAW[j],
                    nx_Delimiter,
                    xImuGyrRAW[j],
                    nx_Delimiter,
                    yImuGyrRAW[j],
                    nx_Delimiter,
                    zImuGyrRAW[j]
                    ));
                iTOW_idx++;
            }
            csvItemsList.Add("[NX_END_IMU_VECTORS]");
        }

        /// <summary>
        /// Same filter as nxCSV_Get_ListOf_GNSS_DOP, with both bounds taken from the arguments and
        /// inclusive.
        /// </summary>
        private void NX_DAT_WriteCSV_NAV_DOP_ToList(ref List<string> csvItemsList, double timeStart, double timeEnd)
        {
            List<NX_MSG_UBX_NAV_DOP> DOP_List = nxSession.nxNAV_DOP_GetList();

            csvItemsList.Add("[NX_BEGIN_GNSS_NAV_DOP]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "PDOP" + nx_Delimiter + "HDOP" + nx_Delimiter + "VDOP");

            int iTOW_idx = 0;
            for (int i = 0; i < DOP_List.Count; i++)
            {
                double tow = DOP_List[i].iTOW / 1000.00;
                if (tow >= timeStart && tow <= timeEnd)
                {
                    var hDOP_Roundoff = Math.Round(DOP_List[i].hDOP, 3);
                    var pDOP_Roundoff = Math.Round(DOP_List[i].pDOP, 3);
                    var vDOP_Roundoff = Math.Round(DOP_List[i].vDOP, 3);

                    csvItemsList.Add(string.Format(
                        "{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                        iTOW_idx, nx_Delimiter, tow, nx_Delimiter, pDOP_Roundoff, nx_Delimiter,
                        hDOP_Roundoff, nx_Delimiter, vDOP_Roundoff));
                    iTOW_idx++;
                }
            }

            csvItemsList.Add("[NX_END_GNSS_NAV_DOP]");
        }

        /// <summary>
        /// Vincenty ellipsoid build, in the same step order as the WELVAVEL builder. The field is
        /// assigned only after every step finishes.
        /// </summary>
        public void nxBuild_PositionVectors_VincentyEllipsoid() {
            GNSS_PositionVectorItem posVectorItem = new GNSS_PositionVectorItem(
                GNSS_PositionVectorItem.enLatLonConverter.VINCENTY_ELLIPSOID, 
                enGNSS_Origin_Type_State,
                enALtitideState
                );

            nxPositionVector_Step_ZERO(ref posVectorItem);

            nxPositionVector_Step_ONE(ref posVectorItem);

            posVectorItem.NX_Build_PositionVectos();

            nxPositionVector_Step_THREE(ref posVectorItem);

            ve_PosvectorItem_VincentyEllipsoid = posVectorItem;
        }

        /// <summary>
        /// High-precision ECEF build, in the same step order. Its result is what
        /// nxCSV_Get_ListOf_PositionVectors_ECEF_Precision writes.
        /// </summary>
        public void nxBuild_PositionVectors_ECEF_HighPrecision() {
            GNSS_PositionVectorItem posVectorItem = new GNSS_PositionVectorItem(
                GNSS_PositionVectorItem.enLatLonConverter.ECEF_HIGH_PRECISION,
                enGNSS_Origin_Type_State,
                enALtitideState
                );

            nxPositionVector_Step_ZERO(ref posVectorItem);

            nxPositionVector_Step_ONE(ref posVectorItem);

            posVectorItem.NX_Build_PositionVectos();

            nxPositionVector_Step_THREE(ref posVectorItem);

            ecef_PosvectorItem_Precision = posVectorItem;
        }

        /// <summary>
        /// Haversine build: steps zero and one as in the other builders. The origin type and
        /// altitude are fixed here rather than taken from the fields.
        /// </summary>
        public void nxBuild_PositionVectors_Haversine()
        {
            GNSS_PositionVectorItem posVectorItem = new GNSS_PositionVectorItem(
                GNSS_PositionVectorItem.enLatLonConverter.None,
                GNSS_PositionVectorItem.enGNSS_Origin_Type.Mean,
                GNSS_PositionVectorItem.enALtitide.HeightAboveMeanSeaLevel
                );

            nxPositionVector_Step_ZERO(ref posVectorItem);

            nxPositionVector_Step_ONE(ref posVectorItem);

            // The Haversine variant skips NX_Build_PositionVectos and fills the lists directly
            // from the least-squares origin. Note that the north-south list is the first out
            // argument. Its lists run over the whole recording; the region's part is kept, so
            // they share the region's indexes with the other builders.
            nxSession.NX_Build_PositionVectos_X_Y_XY_RAW_Haversine(posVectorItem.region_TOW_time_Begin, posVectorItem.region_TOW_time_End, posVectorItem.lsfLAT, posVectorItem.lsfLON, 
                            out posVectorItem.yAxisPositionVector_NorthSouth_List, 
                            out posVectorItem.xAxisPositionVector_EastWest_List,
                            out posVectorItem.PositionVector_FromOrigin_ToLocation_List);
            // The region's first raw GNSS index is found on the session's raw time array. Step
            // zero used the Doppler time array, so the two must share indexing for the sliced
            // lists to line up.
            int idxRegionBegin;
            nxSession.NX_FindClosest(posVectorItem.region_TOW_time_Begin, nxSession.xData_GNSS_Time_RAW, out idxRegionBegin);
            // GetRange keeps as many entries as step zero copied. For example, a region starting
            // at raw index 2000 with 121 samples keeps entries 2000 to 2120; if the lists end
            // sooner, GetRange throws.
            int regionCount = posVectorItem.pvtLatArray.Length;
            posVectorItem.yAxisPositionVector_NorthSouth_List = posVectorItem.yAxisPositionVector_NorthSouth_List.GetRange(idxRegionBegin, regionCount);
            posVectorItem.xAxisPositionVector_EastWest_List = posVectorItem.xAxisPositionVector_EastWest_List.GetRange(idxRegionBegin, regionCount);
            posVectorItem.PositionVector_FromOrigin_ToLocation_List = posVectorItem.PositionVector_FromOrigin_ToLocation_List.GetRange(idxRegionBegin, regionCount);

            nxPositionVector_Step_THREE(ref posVectorItem);

            haversine_PosvectorItem = posVectorItem;
        }

        /// <summary>
        /// This averages dataArray over the samples from the one closest to atTime - 0.5 s up to
        /// the one closest to atTime + 0.5 s. Before averaging, the largest sorted values are
        /// trimmed by a fifth of the window count.
        /// </summary>
        public void NX_Find_meanValue_AtStartTime_From_StatsMean(double atTime, double[] pvtTOWArray, double[] dataArray, ref double meanValue)
        {
            // Three searches bracket the time: the closest sample and the samples closest to half
            // a second before and after.
            int tSWIdx = 0;
            nxSession.NX_FindClosest(atTime, pvtTOWArray, out tSWIdx);
            int startIdx = 0;
            nxSession.NX_FindClosest(atTime - 0.5, pvtTOWArray, out startIdx);
            int finishIdx = 0;
            nxSession.NX_FindClosest(atTime + 0.5, pvtTOWArray, out finishIdx);
            int countIdx = finishIdx - startIdx;

            // Worked numbers at 20 Hz: the ±0.5 s window spans about 20 indexes, so pcnt is 4. The
            // window from startIdx to finishIdx holds about 21 values.
            int pcnt = countIdx / 5;

            // If the window holds fewer than five index steps, pcnt is 0 and nothing is trimmed.
            NXStats nxStats = new NXStats();
            List<double> bs = new List<double>();
            // Values are rounded to seven decimals before sorting, which is about a centimetre for
            // latitude and longitude in degrees.
            for (int i = startIdx; i <= finishIdx; i++)
                bs.Add(Math.Round(dataArray[i], 7));
            bs.Sort();

            // With 21 sorted values and pcnt 4, RemoveRange starts at 21 - 4 = 17 and removes
            // indexes 17 to 20, the four largest values.
            bs.RemoveRange(bs.Count - pcnt, pcnt);
            // The mean is taken over the values left after trimming.
            meanValue = nxStats.Mean(bs.ToArray());
        }

        /// <summary>
        /// This estimates when a straight-line distance from a start point is first reached. The
        /// start point is the trimmed mean of latitude, longitude and ellipsoid height around
        /// startTOWTime. TOW_List is built locally and is not returned; only finish_time_mark
        /// leaves the method, NaN when the session never reaches the distance.
        /// </summary>
        public void NX_Get_FinishTime_ForTheDistance(double startTOWTime, double reference_distance, ref double finish_time_mark)
        {
            // All four arrays are the session's raw GNSS series, read at the same index, so they
            // must have equal length.
            int dataArrayLen = nxSession.xData_GNSS_Time_RAW.Length;
            double[] pvtTOWArray = nxSession.xData_GNSS_Time_RAW;
            double[] pvtLatArray = nxSession.yData_GNSS_Lat_RAW;
            double[] pvtLonArray = nxSession.yData_GNSS_Lon_RAW;
            double[] pvtHaeArray = nxSession.yData_GNSS_HeightAboveEllipsoid;

            // One second of padding. It sets the search bound before the start, and after the
            // crossing it sets how far ahead the post-finish rows reach.
            var SStartTOWPadding = 1.00;

            int firstTIndex = 0;
            nxSession.NX_FindClosest(startTOWTime - SStartTOWPadding, pvtTOWArray, out firstTIndex);
            int beforeTStartIndex = 0;
            // The scan begins at the last sample before the start time. The first distance it
            // records is that sample's distance from the mean start point.
            nxSession.NX_FindClosestBefore(startTOWTime, pvtTOWArray, out beforeTStartIndex);

            // The start point is the trimmed mean of each coordinate over about ±0.5 s around the
            // start time, not a single sample.
            double meanLat = 0;
            NX_Find_meanValue_AtStartTime_From_StatsMean(startTOWTime, pvtTOWArray, pvtLatArray, ref meanLat);
            double meanLon = 0;
            NX_Find_meanValue_AtStartTime_From_StatsMean(startTOWTime, pvtTOWArray, pvtLonArray, ref meanLon);
            double meanHae = 0;
            NX_Find_meanValue_AtStartTime_From_StatsMean(startTOWTime, pvtTOWArray, pvtHaeArray, ref meanHae);

            // Build look ahead distance TOW_List Array with index to a pre-computed distance
            List<TimeDistanceItem> TOW_List = new List<TimeDistanceItem>();
            NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS ecef_Converter = new NX_GNSS_ECEF_HIGHPRECISION_CONVERTER_CLASS();
            int afterFinishTOWIndex = -1;
            for (int i= beforeTStartIndex; i < dataArrayLen; i++)
            {
                double lat = pvtLatArray[i];
                double lon = pvtLonArray[i];
                double hae = pvtHaeArray[i];

                // The current sample's latitude and longitude are paired with the start's mean
                // height rather than the sample's own height. Height changes therefore do not add
                // to this distance, here or in the post-finish loop below.
                double distance = ecef_Converter.NX_GetDistance(meanLat, meanLon, meanHae, lat, lon, meanHae);
                double timeX = pvtTOWArray[i];
                double elapsedTime = timeX - startTOWTime;

                TOW_List.Add(new TimeDistanceItem()
                {
                    towTime = timeX, distance = distance, elapsedTime = elapsedTime, lat=lat, lon=lon, alt=meanHae
                });

                // Right after the first sample, a StartTime row at distance 0 is added. The table
                // then stays in time order: the sample before the start, the start mark, then
                // later samples.
                if(i== beforeTStartIndex)
                {
                    TOW_List.Add(new TimeDistanceItem()
                    {
                        towTime = startTOWTime,
                        distance = 0.00, elapsedTime = 0.00,
                        label = "StartTime"
                    });
                }

                // The scan stops at the first sample whose distance strictly exceeds the
                // reference. If no sample ever does, afterFinishTOWIndex stays -1, and the finish
                // mark is NaN.
                if (reference_distance < distance)
                {
                    // This index points at the row just added, the first sample past the
                    // reference.
                    afterFinishTOWIndex = TOW_List.Count - 1;
                    break;
                }
            }
            if (afterFinishTOWIndex < 0)
            {
                finish_time_mark = double.NaN;
                return;
            }

            #region Find Finish Marker 
            // Look behind one 
            var beforeTOWFinsishIdx = afterFinishTOWIndex-1;
            // The row before the crossing sample is its bracketing partner. If the first sample
            // after the start already passes the reference, that partner is the StartTime row at
            // distance 0, and interpolation runs from the start time itself.
            var before = TOW_List[beforeTOWFinsishIdx];
            var towTimeBefore = before.towTime;
            var after = TOW_List[afterFinishTOWIndex];
            var towTimeAfter = after.towTime;
            var elapsedTowTimeAfter = towTimeAfter - startTOWTime;

            var distBefore = before.distance;
            var sampleDistance = reference_distance - distBefore; // 355 - 350 = 5;
            var distAfter = TOW_List[afterFinishTOWIndex].distance;
            var diffDist = distAfter - distBefore;    // 360 - 350 = 10
            var fract = sampleDistance / diffDist;  // 5 / 10 = 0.5

            // The finish mark is interpolated linearly between the two samples that bracket the
            // reference distance, over their own time gap.
            // Worked numbers: the before sample is at 30.0 s and 350 m, the after sample is at
            // 30.05 s and 360 m, and the reference is 355 m. Then fract is 0.5, and the mark is
            // 0.5 * 0.05 + 30.0 = 30.025 s.
            finish_time_mark = (fract * (towTimeAfter - towTimeBefore) + towTimeBefore);
            var finish_time_markElapsedTime = finish_time_mark - startTOWTime;

            // The FinishTime row goes in just before the crossing sample, so the table stays in
            // time order.
            TOW_List.Insert(TOW_List.Count - 1, new TimeDistanceItem()
            {
                towTime = finish_time_mark,
                distance = reference_distance, elapsedTime = finish_time_markElapsedTime,
                label = "FinishTime"
            });
            #endregion

            #region Populate Post Finish Area  
            int afterTOW_Finish_Idx = 0;
            // The post-finish rows are located from the crossing sample's time on the raw GNSS
            // time array.
            nxSession.NX_FindClosestAfter(towTimeAfter , pvtTOWArray, out afterTOW_Finish_Idx);

            int LA_entTimeIdxOut = 0;
            nxSession.NX_FindClosest(towTimeAfter + SStartTOWPadding, pvtTOWArray, out LA_entTimeIdxOut);

            // Samples start one past the first sample after the crossing time and stop short of
            // the sample closest to one second later. Only towTime, elapsedTime and distance are
            // set on these entries.
            for (int i = afterTOW_Finish_Idx + 1; i < LA_entTimeIdxOut; i++)
            {
                var lat = pvtLatArray[i];
                var lon = pvtLonArray[i];
                var hae = pvtHaeArray[i];

                // The mean start height is used again, as in the main scan, so distances stay
                // comparable with the rows before the crossing.
                double distance = ecef_Converter.NX_GetDistance(meanLat, meanLon, meanHae, lat, lon, meanHae);

                TOW_List.Add(new TimeDistanceItem()
                {
                    towTime = pvtTOWArray[i], elapsedTime = pvtTOWArray[i] - startTOWTime, distance = distance
                });
            }

            #endregion
        }

    }
}
