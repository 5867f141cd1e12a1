/*
 * Loads a recorded session file through the stream decoder and turns its GNSS and IMU messages
 * into aligned time-series arrays. NX_LoadFile fixes the order of work: it reads the device
 * name/value items, fills the GNSS PVT arrays and their 20 Hz resample, reads position and IMU
 * data, and finds the paddling regions. It may then correct the IMU AccX baseline, and may correct
 * the lag between GNSS speed and IMU by reshaping the speed inside each region. Most results live
 * in shared fields that later steps read, so later steps depend on earlier ones having run. Cubic
 * spline helpers at the end supply the interpolation.
 */
using NXDatabase_MsgStreamDecoder;
using NXMathTools;
using NX_Session;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NX_Session
{

    public partial class NX_Session
    {

        #region Internal NX_Session Constants
        //*****************************************************************************************************************
        private const uint UBX_GNSS_TOW_ROLLOVER_VALUE = 604800000;
        /// <summary>
        /// 604800000 ms is one GNSS week of time-of-week; this value is 60000 ms, one minute, short
        /// of it.
        /// </summary>
        private const uint UBX_GNSS_TOW_ROLLOVER_VALUE_MINUS_ONE_MINUTE = 604740000;
        /// <summary>
        /// Alias of the weekly time-of-week rollover, in the same millisecond units.
        /// </summary>
        private const uint nxTOW_RollOverTime = UBX_GNSS_TOW_ROLLOVER_VALUE;
        /// <summary>
        /// 0.010 s is a 100 Hz period; the lag correction resamples GNSS speed to this rate so it
        /// can shift regions in steps finer than the 20 Hz grid.
        /// </summary>
        private const double sampleTimePeriod_GNSS_100HZ = 0.010;

        // Cubic Spline

        private List<NXSplineRegionItem> nxSplineItemList;
        /// <summary>
        /// Seed values for regionStartSpeed and regionEndSpeed; the start default is higher than
        /// the end default.
        /// </summary>
        private const double defaultRegionStartSpeed = 2.0;
        private const double defaultRegionEndSpeed = 1.50;

        /// <summary>
        /// Standard gravity in m/s².
        /// </summary>
        private const double GravityConversion = 9.80665;
        private const double YRangeMinValue = 32768;
        private const double YRangeMaxValue = 32768;
        private const double NXIMU_SESSION_GRAVITY_SCALE_DEFAULT = 2.0d;    // G
        private const double NXIMU_SESSION_GYRO_SCALE_DEFAULT = 125;    // 125 DPS
        //*****************************************************************************************************************
        #endregion
        public double nxFixedCorrectionValue { get; set; }
        /// <summary>
        /// Path of the session database; the filename helpers, the name/value lookup and both
        /// loaders all read it.
        /// </summary>
        public string mtxDBFilePath { get; set; }

        internal double[] xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied;
        internal double[] xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected;

        // new FingerInZee Values at Rate / 10
        internal double[] yData_IMU_AccX_RAW_FixedPeriod_Corrected;
        internal double[] yData_IMU_AccY_RAW_FixedPeriod_Corrected;
        internal double[] yData_IMU_AccZ_RAW_FixedPeriod_Corrected;

        internal double[] yData_IMU_GyrX_RAW_FixedPeriod_Corrected;
        internal double[] yData_IMU_GyrY_RAW_FixedPeriod_Corrected;
        internal double[] yData_IMU_GyrZ_RAW_FixedPeriod_Corrected;

        /// <summary>
        /// Reads the device serial number and model from the session's name/value table
        /// </summary>
        private void NXGet_Device_NameValueItems()
        {
            // The name/value table is opened on the same session file that NX_LoadFile decodes.
            NS_NXDataBase.NameValueTable nameValueTable = new NS_NXDataBase.NameValueTable(mtxDBFilePath);
            NS_NXDataBase.NameValueItem nameValueItem = new NS_NXDataBase.NameValueItem();

            // ID -1 with a preset Value; the result is only taken when FindItem reports a match,
            // so a missing entry leaves nxDevice_SerialNo at its initializer.
            nameValueItem.ID = -1;
            nameValueItem.Name = "NXDevice_SerialNo";
            nameValueItem.Value = "NX-0";
            Boolean bFound = nameValueTable.FindItem(nameValueItem);
            if (bFound)
            {
                nxDevice_SerialNo = nameValueItem.Value;
            }

            // The same item object is reused, so ID, Name and Value are reset before the second
            // lookup.
            nameValueItem.ID = -1;
            nameValueItem.Name = "NXDevice_Model";
            nameValueItem.Value = "MAKO";
            bFound = nameValueTable.FindItem(nameValueItem);
            if (bFound)
            {
                nxDevice_Model = nameValueItem.Value;
            }
        }

        /// <summary>
        /// Returns whatever the constructor or NX_Set_LIF_FolderPath last stored.
        /// </summary>
        private string NX_Get_LIF_FolderPath()
        {
            return NX_LIF_FolderPath;
        }
        /// <summary>
        /// This is the input accessor property for accessing the 
        /// lif folder path
        /// </summary>
        /// <param name="lif_FolderPath"></param>
        public void NX_Set_LIF_FolderPath(string lif_FolderPath)
        {
            // Stored as given, with no check that the folder exists.
            NX_LIF_FolderPath = lif_FolderPath;
            return;
            //*****************************************************
        }

        /// <summary>
        /// Cut-off for the low-pass filter that NXGet_GNSS_Doppler_Speed applies to the 20 Hz
        /// speed; the two flags below decide which optional corrections NX_LoadFile runs.
        /// </summary>
        public double lowPassCutOff_GNSS { get; set; } = 3.0;
        public bool bAutoCorrect_IMU_AccX_Baseline { get; set; } = true;
        public bool bAutoCorrect_IMU_LAG { get; set; } = true;
        public double lowPassCutOff_IMU { get; set; } = 3.0;
        // Properties

        /// <summary>
        /// Property nxDevice_SerialNo
        /// </summary>
        public string nxDevice_SerialNo = "NX-0";
        /// <summary>
        /// Property nxDevice_Model
        /// </summary>
        public string nxDevice_Model = "MAKO";
        /// <summary>
        /// Event property for NX_MessageBox
        /// </summary>
        public NX_MessageBox_Events nxMessageBox_Events = new NX_MessageBox_Events();

        /// <summary>
        /// Decimal places passed to Build_Resampled_DataArrays; the GNSS speed resample uses 3.
        /// </summary>
        private int Resampled_DecimalPaces_2 = 2;
        private int Resampled_DecimalPaces_3 = 3;

        /// <summary>
        /// Session scale fields start from the defaults; the nxIMU_ scale fields start at zero.
        /// </summary>
        private double NXIMU_SESSION_GRAVITY_SCALE = NXIMU_SESSION_GRAVITY_SCALE_DEFAULT;
        private double nxIMU_Gravity_Scale = 0.0;
        private double NXIMU_SESSION_GYRO_SCALE = NXIMU_SESSION_GYRO_SCALE_DEFAULT;
        private double nxIMU_Gyro_Scale = 0.0;

        // Invert the integers axis
        //*****************************************************************************************
        private double invertAccX = -1;
        /// <summary>
        /// Sign multipliers per axis: X and Z are negated, Y is kept.
        /// </summary>
        private double invertAccY = 1;
        private double invertAccZ = -1;
        //-----------------------------------------------------------------------------------
        private double invertGyrX = -1;
        private double invertGyrY = 1;
        private double invertGyrZ = -1;
        //*****************************************************************************************
        private double timeBaseOffset_GNSS_LAG_Correction_Variable = 0.0;
        private double accX_YZeroOffset = 0.0;
        private double accY_YZeroOffset = 0.0;
        private double accZ_YZeroOffset = 0.0;
        private double gyrX_YZeroOffset = 0.0;
        private double gyrY_YZeroOffset = 0.0;
        private double gyrZ_YZeroOffset = 0.0;
        //*****************************************************************************************
        private string nx_Delimiter = ";";
        //*****************************************************************************************
        private double fixedPrePostPeriod = 5.0;    // seconds
        //*****************************************************************************************
        private bool bNewFileLoaded = true;
        private string NX_LIF_FolderPath = "";
        /// <summary>
        /// Rollover state; an index of -1 means no rollover position is recorded.
        /// </summary>
        private bool bGNSS_TOW_RollOver_Status = false;
        private int idxGNSS_TOW_RollOver_Index = -1;

        double lowPassCutOff_VelocityThreshold_GNSS = 0.100;
        //******************************************************************************************
        double sampleTimePeriod_GNSS_20HZ = 0.05;
        //******************************************************************************************
        public double lowPassCutOff_GNSS_100HZ { get; set; } = 5.0;



        //******************************************************************************************

        List<NXDatabase_MsgStreamDecoder.NX_MSG_BASE> nxGNSS_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_BASE>();
        /// <summary>
        /// Per-type GNSS message lists; nxBuildGNSSLists_DEP replaces all four with fresh lists
        /// before sorting messages into them.
        /// </summary>
        List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_PVT> nxNAV_PVT_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_PVT>();
        List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_DOP> nxNAV_DOP_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_DOP>();
        List<NXDatabase_MsgStreamDecoder.NX_MSG_NX_NAV_PPS_TS> nxPPS_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_NX_NAV_PPS_TS>();
        List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_ACK> nxACK_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_ACK>();

        /// <summary>
        /// Null until NX_LoadFile or LoadFile_DEP creates it; every GNSS and IMU read goes through
        /// this decoder session.
        /// </summary>
        private NXDatabase_MsgStreamDecoder.NXDatabase_MsgSession nxDBFile_Session1 = null;

        /// <summary>
        /// GNSS arrays below are parallel: index i in each comes from the i-th NAV-PVT message, and
        /// NXSet_GNSS_Base_Data sizes them all to the PVT count.
        /// </summary>
        internal double[] yData_GNSS_HeightAboveMeanSeaLevel = null;
        internal double[] yData_GNSS_HeightAboveEllipsoid = null;

        internal double[] xData_GNSS_Time_RAW = null;
        internal double[] yData_GNSS_Doppler_Speed_RAW = null;
        //******************************************************************
        internal double[] xData_GNSS_Time_RAW_Resampled = null;
        /// <summary>
        /// 20 Hz speed; first filled by resampling, then replaced in place by the lag-corrected
        /// version when lag correction runs, while the time axis stays as built.
        /// </summary>
        internal double[] yData_GNSS_Doppler_Speed_RAW_Resampled = null;
        /// <summary>
        /// Holds 0..n-1, one entry per PVT message in order.
        /// </summary>
        internal List<int> GNSS_PVT_RowNo = null;

        internal double[] yData_GNSS_Lat_RAW = null;
        internal double[] yData_GNSS_Lon_RAW = null;
        // new version 1.0.2.7 isr
        private Boolean boolPVT_Is_DTOW_Resolution_NanoSeconds = false;
        private Boolean boolPVT_FixErrors = true;
        public double[] location_EastWest_RAW = null;
        public double[] location_NorthSouth_RAW = null;
        public double[] DistTravelled = null;
        // new
        public List<NX_PaddleRegionItem> nxPaddleRegionList = new List<NX_PaddleRegionItem>();
        private double regionStartSpeed = defaultRegionStartSpeed;
        private double regionEndSpeed = defaultRegionEndSpeed;
        private int nxRegion_NSamplesMinimumHighSpeed = 200;
        private int nxRegion_NSamplesMinimum = 400;
        private List<VelThresholdItem> VelocityThresholdList = new List<VelThresholdItem>();
        private List<NX_PaddleRegionItem> nxThreshold_PaddleRegionList = new List<NX_PaddleRegionItem>();

        // IMU
        List<NXDatabase_MsgStreamDecoder.NX_IMU_DATA_ITEM> nxIMU_DataItemList = new List<NXDatabase_MsgStreamDecoder.NX_IMU_DATA_ITEM>();
        List<NXDatabase_MsgStreamDecoder.NX_IMU_ISR_TS_SYNC_TEMP_MSG> nxIMU_TimeStamp_SYNC_MsgList = new List<NXDatabase_MsgStreamDecoder.NX_IMU_ISR_TS_SYNC_TEMP_MSG>();
        List<NXDatabase_MsgStreamDecoder.NX_MSG_BASE> nxIMU_MsgList = new List<NXDatabase_MsgStreamDecoder.NX_MSG_BASE>();
        List<NXDatabase_MsgStreamDecoder.NX_MSG_TMS_REF> nxGNSS_TimeStamp_SYNC_MsgList = new List<NXDatabase_MsgStreamDecoder.NX_MSG_TMS_REF>();
        List<NXDatabase_MsgStreamDecoder.NX_MSG_TMS_REF> nxGNSS_TimeStamp_SYNC_Msg_Removed_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_TMS_REF>();

        /// <summary>
        /// 100 Hz IMU period; 0.05 / 0.010 gives the factor 5 used when stepping IMU samples
        /// against 20 Hz GNSS samples.
        /// </summary>
        double sampleTimePeriod_IMU_100Hz = 0.010;

        /// <summary>
        /// The LIF folder defaults to the folder that holds the session file.
        /// </summary>
        public NX_Session(string _filePath)
        {
            mtxDBFilePath = _filePath;
            NX_LIF_FolderPath = Path.GetDirectoryName(mtxDBFilePath);
        }

        /// <summary>
        /// Overload for callers whose LIF folder differs from the file's folder.
        /// </summary>
        public NX_Session(string _filePath, string _nxLIF_FolderPath)
        {
            mtxDBFilePath = _filePath;
            NX_LIF_FolderPath = _nxLIF_FolderPath;
        }
        public string NX_Get_NXSession_Filename()
        {
            return Path.GetFileName(mtxDBFilePath);
        }
        private string NX_Get_DBFilePath()
        {
            return mtxDBFilePath;
        }
        /// <summary>
        /// Builds the CSV path beside the session file, for example dir\run.db gives
        /// dir\run_ResampledData.csv.
        /// </summary>
        public string nxGet_CSV_Resampled_FilenamePath()
        {
            string filename = Path.GetFileNameWithoutExtension(mtxDBFilePath);
            // Uses a backslash separator rather than Path.Combine.
            string newFullPath = Path.GetDirectoryName(mtxDBFilePath) + "\\" + filename + "_ResampledData.csv";
            return newFullPath;
        }

        public string nxGet_Filename()
        {
            return Path.GetFileName(mtxDBFilePath);
        }

        /// <summary>
        /// Decodes the file and builds every derived array; any earlier session object and arrays
        /// are replaced.
        /// </summary>
        public void NX_LoadFile()
        {
            nxDBFile_Session1 = new NXDatabase_MsgStreamDecoder.NXDatabase_MsgSession();

            // On a failed load nothing is built, and the error text goes to the caller.
            if (nxDBFile_Session1.nxGet_SessionData(mtxDBFilePath) == false)
            {
                string errStr = nxDBFile_Session1.nxGet_ErrorMessage() + "\r\n";
                throw new IOException(errStr);
            }
            else
            {
                // Get Device SerialNo and Model
                NXGet_Device_NameValueItems();
                // GNSS base data must come first: it builds the 20 Hz speed that the region search
                // and the lag correction read.
                NXSet_GNSS_Base_Data();
                NXSet_GNSS_Base_Data_LatLon();
                NXGet_IMU_Base_Data();
                NXBuild_Find_PaddlingEffort_Regions();

                // The baseline step runs after the IMU data and regions exist, since it works on
                // IMU AccX.
                if (bAutoCorrect_IMU_AccX_Baseline)
                {
                    double yNewBaselineValue = 0d;
                    Boolean bBaselineOffsetCalculated = NX_Determine_IMU_AccX_BaseLineOffset(ref yNewBaselineValue);
                    if (bBaselineOffsetCalculated)
                    {
                        // The negated baseline becomes the zero offset, so a baseline of 0.12
                        // gives an offset of -0.12 that cancels it.
                        NX_Reset_IMU_AccX_ZeroOffset( yNewBaselineValue * -1.0 );
                    }
                }

                // Lag search runs before the adjustment, which reads each region's
                // _lagCountCorrection and _lagPeriodCorrection.
                if (bAutoCorrect_IMU_LAG)
                {
                    NX_GetSyncLag_By_RegionList_IMUAccX_DoplrAcc();
                    NX_AdjustSyncLAG_By_Region_With_INS_DEL_GNSS_Doppler_Speed_100HZ();
                }
                //*********************************************************************
            }
            //*********************************************************************
            return;
        }

        /// <summary>
        /// Spline-resamples the 20 Hz speed to 100 Hz and shifts each region by its lag count in
        /// 100 Hz samples. It then takes every fifth sample to return to 20 Hz and stores the
        /// result as the resampled speed.
        /// </summary>
        private void NX_AdjustSyncLAG_By_Region_With_INS_DEL_GNSS_Doppler_Speed_100HZ()
        {
            List<double> theDataList = new List<double>();

            double[] time_RAW = null;
            double[] gnssDopplerSpeed_RAW = null;
            // New 100 HZ interpolation
            double _period20HZ = 0.05;
            double _period = sampleTimePeriod_GNSS_100HZ;

            // 0.05 and 0.010 are the source and target periods, so each 20 Hz interval gets five
            // 100 Hz points.
            NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_Doppler_Resample( _period20HZ, _period, ref time_RAW, ref gnssDopplerSpeed_RAW);

            // A list is needed because the shift inserts and removes elements.
            for (int i = 0; i < gnssDopplerSpeed_RAW.Length; i++)
            {
                theDataList.Add(gnssDopplerSpeed_RAW[i]);
            }

            // Regions are processed in order on the same list; each shift inserts and removes the
            // same number of samples, so the list length and the positions outside each shifted
            // span stay fixed for later regions.
            for (int i = 0; i < nxPaddleRegionList.Count; i++)
            {
                int idxEvent_Region_Start = -1;
                NX_FindClosest(nxPaddleRegionList[i].towStart, time_RAW, out idxEvent_Region_Start);

                int idxEvent_Region_End = -1;
                NX_FindClosest(nxPaddleRegionList[i].towEnd, time_RAW, out idxEvent_Region_End);

                NX_AdjustSyncLAG_Of_Speed_Region_With_INS_DEL(ref theDataList, idxEvent_Region_Start, 
                    idxEvent_Region_End, nxPaddleRegionList[i]._lagCountCorrection, nxPaddleRegionList[i]._lagPeriodCorrection);
            }

            double[] time_Orig = null;
            double[] speed_Orig = null;

            // Only the length of the current 20 Hz speed is used, so the decimated output is
            // limited to the existing time axis.
            NXGet_GNSS_Doppler_Speed_Corrected(ref time_Orig, ref speed_Orig);

            // New decimate the corrected speed 100Hz to 20Hz for display

            // For 100 HZ
            int fullLen = speed_Orig.Length;

            List<double> decArray = new List<double>();
            // Index i*5 at 100 Hz falls at the same time as index i at 20 Hz; for example i = 3
            // takes element 15. Indexes past the list end are skipped, so the output can be
            // shorter than fullLen.
            for( int i = 0; i < fullLen; i++ )
            {
                int checkVale = i * 5;
                if( checkVale < theDataList.Count )
                    decArray.Add(theDataList[checkVale]);
            }
            int newLen = decArray.Count;

            NXSet_GNSS_Doppler_Speed_RAW_Resampled_LAG_Corrected(decArray.ToArray());            
        }

        /// <summary>
        /// 20 Hz variant of the lag adjustment: it works on the resampled speed directly, using
        /// each region's GNSS indexes.
        /// </summary>
        private void NX_AdjustSyncLAG_By_Region_With_INS_DEL_GNSS_DoplrVel_20HZ()
        {
            List<double> theDataList = new List<double>();

            NXGet_GNSS_Doppler_Speed_Corrected_AsList(ref theDataList);

            for (int i = 0; i < nxPaddleRegionList.Count; i++)
            {
                // Converts the lag period to 20 Hz samples, for example 0.12 s / 0.05 = 2.4.
                double lagPeriodCorrection = nxPaddleRegionList[i]._lagPeriodCorrection/sampleTimePeriod_GNSS_20HZ;
                // Math.Round rounds halves to even by default, so 2.4 gives 2 and 2.5 also gives
                // 2.
                double dblLagCountCorrection = Math.Round(lagPeriodCorrection);

                int lagCountCorrection = (int)dblLagCountCorrection;

               // Reused to hold the period snapped to whole samples: 2 × 0.05 = 0.10 s.
               dblLagCountCorrection *= sampleTimePeriod_GNSS_20HZ;

               NX_AdjustSyncLAG_Of_Speed_Region_With_INS_DEL(ref theDataList, nxPaddleRegionList[i].idxEvent_RegionStart_GNSS,
                    nxPaddleRegionList[i].idxEvent_RegionEnd_GNSS, lagCountCorrection, dblLagCountCorrection);
            }

            NXSet_GNSS_Doppler_Speed_RAW_Resampled_LAG_Corrected(theDataList.ToArray());

            return;
        }

        /// <summary>
        /// Shifts the samples inside one region by lagCountCorrection positions without changing
        /// the list length. It inserts |lag| interpolated midpoints at every other position near
        /// one end of the region and deletes |lag| samples at the other end. A zero count leaves
        /// the list untouched. Needs at least one sample before the first insert position and after
        /// the deletion index.
        /// </summary>
        private void NX_AdjustSyncLAG_Of_Speed_Region_With_INS_DEL(ref List<double> theDataList,
            int idxEvent_Region_Start, int idxEvent_Region_End,
            int lagCountCorrection, double lagPeriodCorrection)
        {
            double yPreviousPointValue = 0.0;
            double yNextPointValue = 0.0;

            // By default deletion happens at the region end and insertion starts 2·|lag| past the
            // region start, which is the negative-lag layout.
            int idxEventEnd = idxEvent_Region_End;

            int idx = idxEvent_Region_Start - (lagCountCorrection * 2);
            int idxNew = idx;

            // Positive lag moves region data earlier. For example, start 10, end 30, lag 2:
            // midpoints go in at 26 and 28, original 10 and 11 are deleted, and original 13..25
            // land at 11..23. Index 10 is rebuilt from its neighbours, and original 27 onward is
            // back at its old index.
            if (lagCountCorrection > 0)   // delay means early FRP so need to insert -few samples
            {
                idxEventEnd = idxEvent_Region_Start;        // we insert the X new items in the region start where we deleted the bad ones
                idx = idxEvent_Region_End - (lagCountCorrection * 2);    // remove data.  The bad data points are the same but we insert new ones
                idxNew = idx;
                // early FRP so need to insert few samples from the end of the drag region
                for (int i = 0; i < lagCountCorrection; i++)
                {
                    // Stepping by 2 leaves one original sample between inserted midpoints; each
                    // midpoint averages the element before it and the element it pushed right.
                    idxNew = idx + (i * 2);
                    theDataList.Insert(idxNew, 0.0);
                    //******************************************
                    yPreviousPointValue = theDataList[idxNew - 1];
                    yNextPointValue = theDataList[idxNew + 1];
                    theDataList[idxNew] = yPreviousPointValue + ((yNextPointValue - yPreviousPointValue) / 2.0);
                    //******************************************
                }

                // Each pass deletes at the same index and zeros the next element, which the
                // following pass then deletes; the last zeroed slot is filled by interpolation
                // below.
                for (int i = 0; i < lagCountCorrection; i++)
                {
                    theDataList.RemoveAt(idxEventEnd);
                    theDataList[idxEventEnd] = 0.0;
                    //*************************************
                }

                // Replaces the remaining zero with the average of its neighbours so no gap is left
                // at the join.
                yPreviousPointValue = theDataList[idxEventEnd - 1];
                yNextPointValue = theDataList[idxEventEnd + 1];
                theDataList[idxEventEnd] = yPreviousPointValue + ((yNextPointValue - yPreviousPointValue) / 2.0);
                //*********************************************************
            }
            else if (lagCountCorrection < 0)
            {
                // This is more complicated. We need to take out first and 
                // insert the new later
                for (int i = 0; i < -lagCountCorrection; i++)
                {
                    // Negative lag mirrors the positive case: midpoints go in from 2·|lag| past
                    // the region start and samples are deleted at the region end, so data inside
                    // the region moves later by |lag| samples.
                    idxNew = idx + (i * 2);
                    theDataList.Insert(idxNew, 0.0);
                    //**************************************************************
                    yPreviousPointValue = theDataList[idxNew - 1];
                    yNextPointValue = theDataList[idxNew + 1];
                    theDataList[idxNew] = yPreviousPointValue + ((yNextPointValue - yPreviousPointValue) / 2.0);
                    //**************************************************************
                }

                // Deleting at the region end after the inserts balances the count, so samples past
                // the end return to their original indexes.
                for (int i = 0; i < -lagCountCorrection; i++)
                {
                    theDataList.RemoveAt(idxEventEnd);            // i should remove first element from end Region
                    //*************************************
                    theDataList[idxEventEnd] = 0.0;
                    //*************************************
                }
                // Same neighbour average as the positive branch, closing the join at the region
                // end.
                yPreviousPointValue = theDataList[idxEventEnd - 1];
                yNextPointValue = theDataList[idxEventEnd + 1];
                theDataList[idxEventEnd] = yPreviousPointValue + ((yNextPointValue - yPreviousPointValue) / 2.0);
                //*********************************************************
            }

            //****************************************************************
            return;
        }

        /// <summary>
        /// Estimates one timebase offset by correlating 20 Hz GNSS acceleration with IMU AccX over
        /// the span from the first region's GNSS start to the last region's GNSS end, trying 20 IMU
        /// start shifts.
        /// </summary>
        private Boolean NX_GetSyncLag_FirstLastRegion_HorizontalAxis_GNSS_20HZ_DEP(ref double _timebaseOffset)
        {
            // Found Lag
            _timebaseOffset = -1.0f;
            // Get size of region
            int startIdxGNSS = nxPaddleRegionList[0].idxEvent_RegionStart_GNSS;
            // The span length is the GNSS index difference, so the last region's end sample itself
            // is excluded.
            int endIdxGNSS = nxPaddleRegionList[nxPaddleRegionList.Count - 1].idxEvent_RegionEnd_GNSS;

            int arrSize = endIdxGNSS - startIdxGNSS;

            Double[] xRegionArray = new Double[arrSize];
            Double[] yRegionArray = new Double[arrSize];

            double[] xDataGNSSAcc = null;
            double[] yDataGNSSAcc = null;

            NXGet_GNSS_Doppler_Acceleration(ref xDataGNSSAcc, ref yDataGNSSAcc);
            xDataGNSSAcc = null;

            double[] xDataIMUAccX = null;
            double[] yDataIMUAccX = null;

            NXGet_IMU_AccX(ref xDataIMUAccX,ref yDataIMUAccX);
            xDataIMUAccX = null;

            int arrIdx = 0;
            // GNSS acceleration is copied once; only the IMU window moves between trials.
            for (int i = startIdxGNSS; i < (startIdxGNSS + arrSize); i++)
            {
                xRegionArray[arrIdx++] = yDataGNSSAcc[i];
            }
            //******************************************
            int testStartIMU = nxPaddleRegionList[0].idxEvent_Region_Start_IMU;
            int testEndIMU = nxPaddleRegionList[nxPaddleRegionList.Count-1].idxEvent_Region_End_IMU;
            // Get 20 lags
            List<double> corrList = new List<double>();

            // Needs testStartIMU ≥ 19 and enough IMU samples past it for arrSize steps of 5.
            for (int i = 0; i < 20; i++)
            {
                arrIdx = 0;
                // Trial i starts i IMU samples earlier and steps by 5 so each IMU value pairs with
                // one 20 Hz GNSS sample.
                int loopidx = testStartIMU - i;
                do
                {
                    yRegionArray[arrIdx++] = yDataIMUAccX[loopidx];
                    loopidx += 5;
                } while (arrIdx < arrSize);

                corrList.Add(PearsonProductMomentCorrelation(xRegionArray, yRegionArray));
            }

            double max = 0.0;
            double val = 0.0;

            // FindIndex returns the first shift with the highest correlation, so ties go to the
            // smaller shift.
            if ( (corrList!=null) && (corrList.Count>0) )
            {                
                val = corrList.ToArray().Max();
                arrIdx = corrList.FindIndex(x => x == val);
                // Each shift is one 100 Hz sample: a best index of 7 gives 7 × 10 × 0.001 = 0.07
                // s.
                _timebaseOffset = arrIdx * 10 * 0.001;

                return true;
            }
            return false;
            //********************************************
        }
        /// <summary>
        /// The offset must be stored before regeneration, because regeneration reads the stored
        /// field.
        /// </summary>
        internal void NXSet_XDataTime_LAG_Offset_Array_DEP(double _LAG_Corrected_TimeBase_Offset)
        {
            timeBaseOffset_GNSS_LAG_Correction_Variable = _LAG_Corrected_TimeBase_Offset;
            NX_ReGenerate_IMU_xDataTime_RAW_With_LAG_Offset_Correction();

            return;
        }

        private void ReBuildEverthing()
        {
        }
        /// <summary>
        /// Sorts every decoded GNSS message by type into the four per-type lists; types without a
        /// case are dropped.
        /// </summary>
        private void nxBuildGNSSLists_DEP()
        {
            //*************************************************************************
            int GNSS_ArraySize = nxDBFile_Session1.nxGet_GNSS_Msg_Count();
            // With no messages the method returns early and leaves the previous lists in place.
            if (GNSS_ArraySize == 0)
            {
                return;
                //************************************************
            }
            int start = 0;
            int end = GNSS_ArraySize;
            // Build lists
            nxNAV_PVT_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_PVT>();
            nxNAV_DOP_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_DOP>();
            nxPPS_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_NX_NAV_PPS_TS>();
            nxACK_List = new List<NXDatabase_MsgStreamDecoder.NX_MSG_UBX_ACK>();
            for (int i = start; i < end; i++)
            {
                NXDatabase_MsgStreamDecoder.NX_MSG_BASE nxMSG_checkItem = nxDBFile_Session1.nxGet_GNSSMsg_Item(i);
                switch (nxMSG_checkItem.nxMsgType)
                {
                    case NXDatabase_MsgStreamDecoder.enNautilusMsgType.enNautilusMsgDATA_UBX_NAV_PVT:
                        NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_PVT nxNAV_PVT_mtxItem = (NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_PVT)nxMSG_checkItem;
                        nxNAV_PVT_List.Add(nxNAV_PVT_mtxItem);
                        break;
                    case NXDatabase_MsgStreamDecoder.enNautilusMsgType.enNautilusMsgDATA_UBX_NAV_DOP:
                        NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_DOP nxNAV_DOP_mtxItem = nxMSG_checkItem as NXDatabase_MsgStreamDecoder.NX_MSG_UBX_NAV_DOP;
                        nxNAV_DOP_List.Add(nxNAV_DOP_mtxItem);
                        break;
                    case NXDatabase_MsgStreamDecoder.enNautilusMsgType.enNautilusMsgDATA_NX_NAV_PPS_TS:
                        NXDatabase_MsgStreamDecoder.NX_MSG_NX_NAV_PPS_TS nxNAV_PPS_Item = (NXDatabase_MsgStreamDecoder.NX_MSG_NX_NAV_PPS_TS)nxMSG_checkItem;
                        nxPPS_List.Add(nxNAV_PPS_Item);
                        break;
                    case NXDatabase_MsgStreamDecoder.enNautilusMsgType.enNautilusMsgDATA_UBX_ACK:
                        NXDatabase_MsgStreamDecoder.NX_MSG_UBX_ACK nxACK_mtxItem = (NXDatabase_MsgStreamDecoder.NX_MSG_UBX_ACK)nxMSG_checkItem;
                        nxACK_List.Add(nxACK_mtxItem);
                        break;
                }
            }

            int count = 0;
            //********************************************************
        }

        /// <summary>
        /// Earlier load sequence: it skips the device items, position and baseline steps and fixes
        /// lag by moving the IMU time base by one correlated offset instead of reshaping GNSS speed
        /// per region.
        /// </summary>
        public void LoadFile_DEP()
        {
            nxDBFile_Session1 = new NXDatabase_MsgStreamDecoder.NXDatabase_MsgSession();

            if (nxDBFile_Session1.nxGet_SessionData(mtxDBFilePath) == false)
            {
                string errStr = nxDBFile_Session1.nxGet_ErrorMessage() + "\r\n";
                throw new IOException(errStr);
            }
            else
            {
                // Same ordering rule as NX_LoadFile: GNSS and IMU data exist before the regions
                // are built.
                NXSet_GNSS_Base_Data();
                NXGet_IMU_Base_Data();
                NXBuild_Find_PaddlingEffort_Regions();


                // Check regions
                // Get LAG offset from last region

                // Get Start and end indexes
                double lag_Horizontal_Axis = 0.0f;
                Boolean bFoundOK = NX_GetSyncLag_FirstLastRegion_HorizontalAxis_GNSS_20HZ_DEP(ref lag_Horizontal_Axis);
                NXSet_XDataTime_LAG_Offset_Array_DEP(lag_Horizontal_Axis);
            }
        }

        #region CorrectionsLAG_AccX

        //------------------------------------------
        private Boolean NX_GetGNSS_TOW_RollOver_Status()
        {
            return bGNSS_TOW_RollOver_Status;
        }
        //-------------------------------------------
        private void NXSet_GNSS_Base_Data()
        {
            //-------------------------
            nxPVT_GetList();
            //-------------------------
            xData_GNSS_Time_RAW = new double[nxNAV_PVT_List.Count];
            yData_GNSS_Doppler_Speed_RAW = new double[nxNAV_PVT_List.Count];
            yData_GNSS_Lat_RAW = new double[nxNAV_PVT_List.Count];
            yData_GNSS_Lon_RAW = new double[nxNAV_PVT_List.Count];
            yData_GNSS_HeightAboveMeanSeaLevel = new double[nxNAV_PVT_List.Count];
            yData_GNSS_HeightAboveEllipsoid = new double[nxNAV_PVT_List.Count];
            GNSS_PVT_RowNo = new List<int>();
            List<int> ppsIndex = new List<int>();
            // The loop runs over the PVT list count used to size the arrays, so all arrays get one
            // entry per message.
            for (int i = 0; i < xData_GNSS_Time_RAW.Length; i++)
            {
                GNSS_PVT_RowNo.Add(i);
                // dTOW is the GNSS time-of-week value; the resampler takes it as the time axis.
                xData_GNSS_Time_RAW[i] = nxNAV_PVT_List[i].dTOW;
                // Version 1.0.2.7 isr
                byte nxFlag = (byte)(nxNAV_PVT_List[i].flag & 0x1);
                // A sample counts as invalid when fixType is 0, bit 0 of flag (gnssFixOK in the
                // UBX NAV-PVT message) is clear, or no satellites are used. For example, flag 0x02
                // fails and flag 0x03 passes.
                if (nxNAV_PVT_List[i].fixType == 0 || (nxFlag == 0) || nxNAV_PVT_List[i].numSV == 0)
                {
                    // An invalid sample keeps its index with zero speed, so the parallel arrays
                    // stay aligned; position and heights are still copied.
                    yData_GNSS_Doppler_Speed_RAW[i] = 0d;
                    yData_GNSS_Lat_RAW[i] = nxNAV_PVT_List[i].Lat;
                    yData_GNSS_Lon_RAW[i] = nxNAV_PVT_List[i].Lon;
                    yData_GNSS_HeightAboveMeanSeaLevel[i] = nxNAV_PVT_List[i].hMSL;
                    yData_GNSS_HeightAboveEllipsoid[i] = nxNAV_PVT_List[i].height;
                    //*****************************
                }
                else
                {
                    yData_GNSS_Doppler_Speed_RAW[i] = nxNAV_PVT_List[i].gSpeed;
                    yData_GNSS_Lat_RAW[i] = nxNAV_PVT_List[i].Lat;
                    yData_GNSS_Lon_RAW[i] = nxNAV_PVT_List[i].Lon;
                    yData_GNSS_HeightAboveMeanSeaLevel[i] = nxNAV_PVT_List[i].hMSL;
                    yData_GNSS_HeightAboveEllipsoid[i] = nxNAV_PVT_List[i].height;
                    //*****************************
                }
                //************
            }
            //*******************************************
            NXSet_GNSS_Doppler_Speed_RAW_Resampled();
            //*******************************************
            nxPVT_RemoveList();
            //*******************************************
            return;
            //*******************************************************
        }
        //-----------------------------------------------------------------------------------
        public void NXGet_GNSS_Doppler_Speed_RAW(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Speed)
        {
            xData_GNSS_Time = xData_GNSS_Time_RAW;
            yData_GNSS_Speed = yData_GNSS_Doppler_Speed_RAW;
            return;
        }
        /// <summary>
        /// Resamples the raw speed onto a regular 20 Hz grid with 3 decimal places, writing both
        /// resampled fields.
        /// </summary>
        private void NXSet_GNSS_Doppler_Speed_RAW_Resampled()
        {
            double[] time_RAW = null;
            double[] gnssDopplerSpeed_RAW = null;

            NXGet_GNSS_Doppler_Speed_RAW(ref time_RAW, ref gnssDopplerSpeed_RAW);

            Build_Resampled_DataArrays(Resampled_DecimalPaces_3, sampleTimePeriod_GNSS_20HZ,
                time_RAW, gnssDopplerSpeed_RAW, ref xData_GNSS_Time_RAW_Resampled, ref yData_GNSS_Doppler_Speed_RAW_Resampled);
        }
        /// <summary>
        /// Copies into a new array so later changes to the caller's array do not reach the session.
        /// </summary>
        private void NXSet_GNSS_Doppler_Speed_RAW_Resampled_LAG_Corrected(double[] dataArray)
        {
            //xData_GNSS_Time_RAW_Resampled should have been already set
            yData_GNSS_Doppler_Speed_RAW_Resampled = new double[dataArray.Length];

            for (int i = 0; i < dataArray.Length; i++)
            {
                yData_GNSS_Doppler_Speed_RAW_Resampled[i] = dataArray[i];
            }
            return;
        }
        /// <summary>
        /// Returns the current 20 Hz arrays: lag-corrected after lag correction has run, plain
        /// resampled otherwise.
        /// </summary>
        public void NXGet_GNSS_Doppler_Speed_Corrected(ref double[] xData_GNSS_Time,
            ref double[] yData_GNSS_Speed)
        {
            xData_GNSS_Time = xData_GNSS_Time_RAW_Resampled;
            yData_GNSS_Speed = yData_GNSS_Doppler_Speed_RAW_Resampled;
        }

        /// <summary>
        /// Builds a new list each call, so the adjuster can insert and delete without touching the
        /// stored array until it writes back.
        /// </summary>
        private void NXGet_GNSS_Doppler_Speed_Corrected_AsList(ref List<double> theList)
        {
            theList = new List<double>();
            for (int i = 0; i < yData_GNSS_Doppler_Speed_RAW_Resampled.Length; i++)
            {
                theList.Add(yData_GNSS_Doppler_Speed_RAW_Resampled[i]);
            }

            return;
        }
        /// <summary>
        /// Low-pass filters the corrected 20 Hz speed; the time axis is passed through unfiltered.
        /// </summary>
        public void NXGet_GNSS_Doppler_Speed(ref double[] xData_GNSS_Time,
            ref double[] yData_GNSS_Speed)
        {
            double[] time_RAW = null;
            double[] gnssDopplerSpeed_RAW = null;
            double[] yDataOut = null;

            NXGet_GNSS_Doppler_Speed_Corrected(ref time_RAW, ref gnssDopplerSpeed_RAW);

            NX_Get_LPF_DataArray(lowPassCutOff_GNSS, sampleTimePeriod_GNSS_20HZ,
                gnssDopplerSpeed_RAW, ref yDataOut);

            xData_GNSS_Time = time_RAW;
            yData_GNSS_Speed = yDataOut;

        }

        /// <summary>
        /// Differentiates the filtered speed by central differences, giving an array the same
        /// length as the input. Needs at least three samples, because the first and last values are
        /// copied from their neighbours.
        /// </summary>
        public void NXGet_GNSS_Doppler_Acceleration(ref double[] xData_GNSS_Time,
            ref double[] yData_GNSS_Acceleration)
        {
            double[] GNSS_Doppler_Speed_Yvalues = null;

            NXGet_GNSS_Doppler_Speed(ref xData_GNSS_Time, ref GNSS_Doppler_Speed_Yvalues);

            List<double> theAccelerationData = new List<double>();

            theAccelerationData.Add(0.0f);
            // Each interior point uses the two samples around it: speeds 2.0 and 2.4 at 0.1 s
            // apart give (2.4 - 2.0) / 0.1 = 4.0 per second.
            for (int i = 1; i < GNSS_Doppler_Speed_Yvalues.Length - 1; i++)
            {
                double dblDelta_x = xData_GNSS_Time[i + 1] - xData_GNSS_Time[i - 1];
                double dblDelta_y = GNSS_Doppler_Speed_Yvalues[i + 1] - GNSS_Doppler_Speed_Yvalues[i - 1];
                double dblAcceleration = dblDelta_y / dblDelta_x;
                theAccelerationData.Add(dblAcceleration);
            }

            // Ends are copies of the nearest interior values instead of one-sided differences.
            theAccelerationData[0] = theAccelerationData[1];
            theAccelerationData.Add(theAccelerationData[theAccelerationData.Count - 1]);

            yData_GNSS_Acceleration = theAccelerationData.ToArray();

            return;
        }

        #endregion

        #region IMUProcessing
        /// <summary>
        /// Evaluates a cubic spline through (xOrig, yOrig) at each xInterpIn point, using the
        /// per-segment terms from NXFitMatrix. The return value is always true.
        /// </summary>
        private Boolean NX_CubicSpline_Interpolate(double[] xOrig, double[] yOrig,
            double[] xInterpIn, ref double[] yInterpOut)
        {
            double[] k0 = null, k1 = null;

            // k0 and k1 have one entry per segment, so xOrig needs at least two strictly
            // increasing points.
            NXFitMatrix(xOrig, yOrig, ref k0, ref k1);

            yInterpOut = new double[xInterpIn.Length];

            for (int i = 0; i < yInterpOut.Length; i++)
            {
                // find where the interpolated X point lies within the original list
                int idx = 0;
                // A linear scan finds the first segment whose right end is at or beyond the point,
                // capped at the last segment. Points outside the range therefore extrapolate from
                // the first or last segment with t below 0 or above 1.
                for (; idx < xOrig.Length - 2; idx++)
                    if (xInterpIn[i] <= xOrig[idx + 1])
                        break;

                double dblDeltaX = xOrig[idx + 1] - xOrig[idx];
                // t is the position inside the segment: 0 at the left knot and 1 at the right.
                double t = (xInterpIn[i] - xOrig[idx]) / dblDeltaX;

                // Linear interpolation plus a cubic bump that is zero at both knots; at t = 0.5
                // the bump is 0.25 × (k0 + k1) / 2 added to the midpoint.
                double interpolation =
                    (1 - t) * yOrig[idx] + t *
                      yOrig[idx + 1] + t * (1 - t) *
                      (k0[idx] * (1 - t) + k1[idx] * t);

                yInterpOut[i] = interpolation;
            }
            return true;
        }
        /// <summary>
        /// Solves for the spline slope k at each knot, then turns the slopes into the per-segment
        /// terms a and b used by NX_CubicSpline_Interpolate. Every dx must be non-zero.
        /// </summary>
        private void NXFitMatrix(double[] x, double[] y, ref double[] _a, ref double[] _b)
        {
            int n = x.Length;
            double[] a = new double[n - 1];
            double[] b = new double[n - 1];
            double[] r = new double[n];
            double[] A = new double[n];
            double[] B = new double[n];
            double[] C = new double[n];
            double dx1, dx2, dy1, dy2;

            // The first and last rows give 2k0 + k1 = 3·dy/dx, the natural end condition of zero
            // second derivative.
            dx1 = x[1] - x[0];
            C[0] = 1.0f / dx1;
            B[0] = 2.0f * C[0];
            r[0] = 3 * (y[1] - y[0]) / (dx1 * dx1);

            // Interior rows enforce equal second derivatives on both sides of each knot, giving a
            // tridiagonal system in A, B and C.
            for (int i = 1; i < n - 1; i++)
            {
                dx1 = x[i] - x[i - 1];
                dx2 = x[i + 1] - x[i];
                A[i] = 1.0f / dx1;
                C[i] = 1.0f / dx2;
                B[i] = 2.0f * (A[i] + C[i]);
                dy1 = y[i] - y[i - 1];
                dy2 = y[i + 1] - y[i];
                r[i] = 3 * (dy1 / (dx1 * dx1) + dy2 / (dx2 * dx2));
            }

            // The last row mirrors the first row with the final interval; C at that row stays 0.
            dx1 = x[n - 1] - x[n - 2];
            dy1 = y[n - 1] - y[n - 2];
            A[n - 1] = 1.0f / dx1;
            B[n - 1] = 2.0f * A[n - 1];
            r[n - 1] = 3 * (dy1 / (dx1 * dx1));

            // Forward sweep of the Thomas algorithm; A[0] and C[n-1] keep their default of 0, so
            // no entry outside the bands is used.
            double[] cPrime = new double[n];
            cPrime[0] = C[0] / B[0];
            for (int i = 1; i < n; i++)
                cPrime[i] = C[i] / (B[i] - cPrime[i - 1] * A[i]);

            double[] dPrime = new double[n];
            dPrime[0] = r[0] / B[0];
            for (int i = 1; i < n; i++)
                dPrime[i] = (r[i] - dPrime[i - 1] * A[i]) / (B[i] - cPrime[i - 1] * A[i]);

            // Back substitution from the last knot yields every slope k.
            double[] k = new double[n];
            k[n - 1] = dPrime[n - 1];
            for (int i = n - 2; i >= 0; i--)
                k[i] = dPrime[i] - cPrime[i] * k[i + 1];

            // Converts the slopes into the offsets of the segment ends from the chord: a =
            // k_left·dx - dy and b = -k_right·dx + dy.
            for (int i = 1; i < n; i++)
            {
                dx1 = x[i] - x[i - 1];
                dy1 = y[i] - y[i - 1];
                a[i - 1] = k[i - 1] * dx1 - dy1;
                b[i - 1] = -k[i] * dx1 + dy1;
            }

            _a = a;
            _b = b;
            return;
        }
        #endregion
    }
}
