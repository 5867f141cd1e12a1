/*
 * Gives each IMU data item a time of week anchored to a GNSS sync message, then measures and
 * applies a time lag between IMU and GNSS data for each paddle region. The time base methods pick
 * one IMU sync message, set the time of the sample it points to, and step every other sample's
 * time from that anchor by its sample period. The lag methods correlate IMU X acceleration against
 * GNSS-derived acceleration over 40 IMU-sample shifts and store the best lag on each item of
 * nxPaddleRegionList. The adjust methods read those stored lags, so the lag methods must run
 * first. The rest builds import file names and appends GNSS PVT, IMU and DOP data to a string list
 * as bracketed CSV sections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NXDatabase_MsgStreamDecoder;
using NXMathTools;

namespace NX_Session
{
    public partial class NX_Session
    {
        /// <summary>
        /// Returns at once when there are no IMU sync messages. Otherwise it sets dTOW (seconds)
        /// and TOW (whole milliseconds) on every item of nxIMU_DataItemList. One anchor sample
        /// takes its time from a chosen sync message, and a backward and a forward pass fill all
        /// other samples by chaining samplePeriod. Each sample's time depends on its neighbour's,
        /// so a wrong samplePeriod shifts every sample beyond it.
        /// </summary>
        private void nxBuild_IMU_TimeBase()
        {
            if (nxIMU_TimeStamp_SYNC_MsgList.Count == 0)
                return;

            NXN_Build_N_FIFO_BUFFER_Data();

            // Identify the PPS message within the global nxGNSS_TimeStamp_SYNC_MsgList List
            //
            int idx = -1;
            NX_MSG_TMS_REF resultPPS = null;

            // The scan stops at the first message flagged isPPSMsg. If none is flagged, resultPPS
            // stays null.
            foreach (var item in nxGNSS_TimeStamp_SYNC_MsgList)
            {
                if (item.isPPSMsg)
                {
                    resultPPS = item;
                    break;
                }

                idx++;
            }

            uint rangeTOW_Start = 0;

            // With no PPS message, the first GNSS sync message sets the start, so that list must
            // hold at least one item or the indexer throws.
            if (resultPPS == null)
                rangeTOW_Start = nxGNSS_TimeStamp_SYNC_MsgList[0].tsUBX_TOW_ZeroRef;
            else
                rangeTOW_Start = resultPPS.tsUBX_TOW_ZeroRef;

            // The largest IMU sync TOW decides which branch below picks the anchor. Max throws on
            // an empty list, but the early return above rules that out.
            uint resultItemMaxTOW = nxIMU_TimeStamp_SYNC_MsgList.Max(x => x.tsTOW);

            NX_IMU_ISR_TS_SYNC_TEMP_MSG syncMsg = null;

            //  A condition that is possible if the PPS message is not Synchronized
            // to start of file
            if (resultItemMaxTOW < rangeTOW_Start)
            {
                // Every IMU sync message lies before the GNSS start here, so the latest one is
                // taken instead. If several share that TOW, the first in list order wins.
                syncMsg = nxIMU_TimeStamp_SYNC_MsgList.Where(x => x.tsTOW == resultItemMaxTOW).First();
            }
            else
            {
                // This takes the first message in list order whose tsTOW reaches the start, which
                // need not be the one with the smallest TOW. The branch is only reached when the
                // maximum reaches the start, so First always finds a match.
                syncMsg = nxIMU_TimeStamp_SYNC_MsgList.Where(x => x.tsTOW >= rangeTOW_Start).First();
            }

            // tsSampleCount is used as a 1-based position: the anchored item is at tsSampleCount -
            // 1. A count of 0 gives index -1, and a count beyond the list size also throws.
            int idxIMU_SampleRangeStart = (int)syncMsg.tsSampleCount;
            double imuMilliSecondTimingComponent = syncMsg.espMilliS * 1000;
            double imuMicroSecondTimingComponent = syncMsg.espMicroS;

            // This is the sub-millisecond part, in seconds, with espMilliS scaled as milliseconds
            // and espMicroS as microseconds. Example: espMilliS 1234 and espMicroS 1234567 give
            // (1234567 - 1234000) / 1e6 = 0.000567 s.
            double milliToMicro = (imuMicroSecondTimingComponent - imuMilliSecondTimingComponent) / 1e+6;

            // tsTOW is in milliseconds, so dividing by 1000 gives seconds. Example: 345600250
            // gives 345600.25, plus 0.000567 gives 345600.250567, which is then rounded to 6
            // places (whole microseconds).
            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW = syncMsg.tsTOW / 1000.0;
            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW += milliToMicro;        
            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW = Math.Round(nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW, 6);

            // TOW holds the sync message's whole-millisecond value without the microsecond part.
            // The other samples' TOW values are rounded from dTOW instead.
            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].TOW = syncMsg.tsTOW;

            // Do Backwards from idxIMU_SampleRangeStart
            //
            for (int idx2 = idxIMU_SampleRangeStart - 2; idx2 >= 0; idx2--)
            {
                // This would be an absolute native value
                nxIMU_DataItemList[idx2].dTOW = nxIMU_DataItemList[idx2 + 1].dTOW - nxIMU_DataItemList[idx2 + 1].samplePeriod;

                // Going backwards, each sample is the later sample's time minus that later
                // sample's period. Example: 345600.250567 - 0.01 = 345600.240567 s, so TOW =
                // Math.Round(345600240.567) = 345600241 ms.
                nxIMU_DataItemList[idx2].TOW = (uint)Math.Round(nxIMU_DataItemList[idx2].dTOW * 1000);
            }

            // Do Forwards from idxIMU_SampleRangeStart
            //

            for (int idx2 = idxIMU_SampleRangeStart; idx2 < nxIMU_DataItemList.Count; idx2++)
            {
                // This would be an absolute native value
                nxIMU_DataItemList[idx2].dTOW = nxIMU_DataItemList[idx2 - 1].dTOW + nxIMU_DataItemList[idx2 - 1].samplePeriod;

                // Going forwards, each sample adds the previous sample's period. Math.Round uses
                // round-half-to-even, and the uint cast assumes dTOW is not negative.
                nxIMU_DataItemList[idx2].TOW = (uint)Math.Round(nxIMU_DataItemList[idx2].dTOW * 1000);
            }
        }

        /// <summary>
        /// Uses the same anchor-and-step scheme as nxBuild_IMU_TimeBase, with two differences. It
        /// always takes the first IMU sync message at or after the GNSS start, so First throws
        /// InvalidOperationException when every IMU sync TOW is earlier. It also adds
        /// milliToMicro_1 to the anchor without rounding to 6 places.
        /// </summary>
        private void DEP_30_01_25_nxBuild_IMU_TimeBase()
        {
            if (nxIMU_TimeStamp_SYNC_MsgList.Count == 0)
                return;

            NXN_Build_N_FIFO_BUFFER_Data();

            // Identify the PPS message within the global nxGNSS_TimeStamp_SYNC_MsgList List
            //
            int idx = -1;
            NX_MSG_TMS_REF resultPPS = null;

            foreach (var item in nxGNSS_TimeStamp_SYNC_MsgList)
            {
                if (item.isPPSMsg)
                {
                    resultPPS = item;
                    break;
                }

                idx++;
            }

            uint rangeTOW_Start = 0;

            if (resultPPS == null)
                rangeTOW_Start = nxGNSS_TimeStamp_SYNC_MsgList[0].tsUBX_TOW_ZeroRef;
            else
                rangeTOW_Start = resultPPS.tsUBX_TOW_ZeroRef;

            // Select IMU GnssTOW Average TOW
            //
            var resultItemAverageTOW = nxIMU_TimeStamp_SYNC_MsgList.Where(x => x.tsTOW >= rangeTOW_Start).First();

            int idxIMU_SampleRangeStart = (int)resultItemAverageTOW.tsSampleCount;
            double imuMilliSecondTimingComponent = resultItemAverageTOW.espMilliS * 1000;

            // Both expressions compute the same microsecond remainder in seconds. Only
            // milliToMicro_1 feeds the anchor time below.
            double milliToMicro = (resultItemAverageTOW.espMicroS - imuMilliSecondTimingComponent) / 1e+6;

            double milliToMicro_1 = (resultItemAverageTOW.espMicroS - resultItemAverageTOW.espMilliS * 1000) / 1e+6;
            double microSec_Total = resultItemAverageTOW.espMicroS - resultItemAverageTOW.espMilliS * 1000;

            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW = resultItemAverageTOW.tsTOW / 1000.0;
            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW += milliToMicro_1;

            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].TOW = resultItemAverageTOW.tsTOW;

            // Do Backwards from idxIMU_SampleRangeStart
            //
            for (int idx2 = idxIMU_SampleRangeStart - 2; idx2 >= 0; idx2--)
            {
                // This would be an absolute native value
                nxIMU_DataItemList[idx2].dTOW = nxIMU_DataItemList[idx2 + 1].dTOW - nxIMU_DataItemList[idx2 + 1].samplePeriod;

                nxIMU_DataItemList[idx2].TOW = (uint)Math.Round(nxIMU_DataItemList[idx2].dTOW * 1000);
            }

            // Do Forwards from idxIMU_SampleRangeStart
            //

            for (int idx2 = idxIMU_SampleRangeStart; idx2 < nxIMU_DataItemList.Count; idx2++)
            {
                // This would be an absolute native value
                nxIMU_DataItemList[idx2].dTOW = nxIMU_DataItemList[idx2 - 1].dTOW + nxIMU_DataItemList[idx2 - 1].samplePeriod;

                nxIMU_DataItemList[idx2].TOW = (uint)Math.Round(nxIMU_DataItemList[idx2].dTOW * 1000);
            }
        }
        /// <summary>
        /// Works the same way as DEP_30_01_25_nxBuild_IMU_TimeBase: the first IMU sync message at
        /// or after the start is the anchor, with no fallback, and the anchor dTOW is left
        /// unrounded. Everything else, including the 1-based tsSampleCount, follows
        /// nxBuild_IMU_TimeBase.
        /// </summary>
        private void NX_9_nxBuild_IMU_TimeBase()
        {
            if (nxIMU_TimeStamp_SYNC_MsgList.Count == 0)
                return;

            NXN_Build_N_FIFO_BUFFER_Data();

            // Identify the PPS message within the global nxGNSS_TimeStamp_SYNC_MsgList List
            //
            int idx = -1;
            NX_MSG_TMS_REF resultPPS = null;

            foreach (var item in nxGNSS_TimeStamp_SYNC_MsgList)
            {
                if (item.isPPSMsg)
                {
                    resultPPS = item;
                    break;
                }

                idx++;
            }

            uint rangeTOW_Start = 0;

            if (resultPPS == null)
                rangeTOW_Start = nxGNSS_TimeStamp_SYNC_MsgList[0].tsUBX_TOW_ZeroRef;
            else
                rangeTOW_Start = resultPPS.tsUBX_TOW_ZeroRef;

            // Select IMU GnssTOW Average TOW
            //
            var resultItemAverageTOW = nxIMU_TimeStamp_SYNC_MsgList.Where(x => x.tsTOW >= rangeTOW_Start).First();

            int idxIMU_SampleRangeStart = (int)resultItemAverageTOW.tsSampleCount;

            // Example: espMicroS 5000300 and espMilliS 5000 give (5000300 - 5000000) / 1e6 =
            // 0.0003 s added to the anchor.
            double milliToMicro_1 = (resultItemAverageTOW.espMicroS- resultItemAverageTOW.espMilliS * 1000) / 1e+6;

            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW = resultItemAverageTOW.tsTOW / 1000.0;
            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].dTOW += milliToMicro_1;

            nxIMU_DataItemList[idxIMU_SampleRangeStart - 1].TOW = resultItemAverageTOW.tsTOW;

            // Do Backwards from idxIMU_SampleRangeStart
            //
            for (int idx2 = idxIMU_SampleRangeStart - 2; idx2 >= 0; idx2--)
            {
                // This would be an absolute native value
                nxIMU_DataItemList[idx2].dTOW = nxIMU_DataItemList[idx2 + 1].dTOW - nxIMU_DataItemList[idx2 + 1].samplePeriod;

                nxIMU_DataItemList[idx2].TOW = (uint)Math.Round( nxIMU_DataItemList[idx2].dTOW * 1000);
            }

            // Do Forwards from idxIMU_SampleRangeStart
            //

            for (int idx2 = idxIMU_SampleRangeStart; idx2 < nxIMU_DataItemList.Count; idx2++)
            {
                // This would be an absolute native value
                nxIMU_DataItemList[idx2].dTOW = nxIMU_DataItemList[idx2 - 1].dTOW + nxIMU_DataItemList[idx2 - 1].samplePeriod;

                nxIMU_DataItemList[idx2].TOW = (uint)Math.Round(nxIMU_DataItemList[idx2].dTOW * 1000);
            }
        }

    
        /// <summary>
        /// Finds, for each paddle region, the IMU shift that best matches GNSS Doppler acceleration
        /// and prints it. The GNSS slice of the region is fixed. For each shift i from -20 to +19
        /// IMU samples, an IMU slice is built starting at Region_Start_IMU + i and taking every
        /// fifth sample, one per GNSS sample. Each pair of slices is scored with
        /// PearsonProductMomentCorrelation, and the highest score sets the region's lag fields.
        /// </summary>
        private void NX_GetSyncLag_By_RegionList_IMUAccX_DoplrAcc()
        {
            nxMessageBox_Events.NXDisplayMessage_Println_Blank();
            nxMessageBox_Events.NXDisplayMessage_Println_TimeStamp("NX_GetSyncLag_By_RegionList_IMUAccX_DoplrAcc");

            double[] xData1 = null;
            double[] yDataDoppler = null;

            // Only the y arrays are kept. The x arrays are set to null once they have been filled.
            NXGet_GNSS_Doppler_Acceleration(ref xData1, ref yDataDoppler);

            xData1 = null;

            double[] xData2 = null;
            double[] yDataIMUAccX = null;

            NXGet_IMU_AccX(ref xData2, ref yDataIMUAccX);

            xData2 = null;

            foreach (var item in nxPaddleRegionList)
            {
                int idxEvent_RegionStart_GNSS = item.idxEvent_RegionStart_GNSS;
                int idxEvent_RegionEnd_GNSS = item.idxEvent_RegionEnd_GNSS;
                // The end index is exclusive, so this is the number of GNSS samples compared. It
                // must be positive: the do-while below writes at least one element even when the
                // length is 0.
                int length_GNSS = idxEvent_RegionEnd_GNSS - idxEvent_RegionStart_GNSS;

                double[] xCorrData1 = new double[length_GNSS];
                double[] xCorrData2 = new double[length_GNSS];

                int idx = 0;

                for (int idx0 = idxEvent_RegionStart_GNSS; idx0 < idxEvent_RegionStart_GNSS + length_GNSS; idx0++)
                {
                    xCorrData1[idx++] = yDataDoppler[idx0];
                }

                int idxEvent_Region_Start_IMU = item.idxEvent_Region_Start_IMU;
                int idxEvent_Region_End_IMU = item.idxEvent_Region_End_IMU;

                // A fresh list replaces any earlier results, so running this again does not add to
                // old scores. It ends with 40 entries, one per shift.
                item.crossCorrelationList = new List<double>();
                item._nSamples = length_GNSS;

                int fromIdx = -20;
                int toIdx = +20;

                for (int i = fromIdx; i < toIdx; i++)
                {
                    idx = 0;
                    // The IMU indices read here run from Region_Start_IMU - 20 up to
                    // Region_Start_IMU + 19 + 5 * (length_GNSS - 1), and all of them must fall
                    // inside yDataIMUAccX.
                    int idxCorr = idxEvent_Region_Start_IMU + i;

                    do
                    {
                        xCorrData2[idx++] = yDataIMUAccX[idxCorr];
                        // The step of 5 lines the IMU samples up with the GNSS samples. The shift
                        // i moves the window by single IMU samples, so one count of lag is one IMU
                        // sample, not one GNSS sample.
                        idxCorr += 5;
                    }
                    while (idx < length_GNSS);

                    item.crossCorrelationList.Add(PearsonProductMomentCorrelation(xCorrData1, xCorrData2));
                }

                var max = item.crossCorrelationList.ToArray().Max();
                // FindIndex returns the first position holding the peak value, so a tie goes to
                // the most negative shift. The exact equality test works because max was read from
                // this same list.
                idx = item.crossCorrelationList.FindIndex(x => x == max);

                item._r = max;

                // The peak index runs 0..39 for lags -20..+19, so toIdx - idx gives +20 down to
                // -19 counts; each count is one 10 ms IMU sample. Example: peak at idx 23 gives 20 - 23
                // = -3 counts, -0.030 s.
                item._lagPeriodCorrection = (toIdx - idx) * sampleTimePeriod_IMU_100Hz;
                // The same count is stored as an integer for the insert/delete adjusters, which
                // move samples by this many positions.
                item._lagCountCorrection = toIdx - idx;

                // The position in the list is used only to label the printed line. Example output:
                // "Region 2  Lag -0.030s".
                int regionIndex = nxPaddleRegionList.IndexOf(item);
                string message = String.Format("Region {0}  Lag {1:0.000}s", regionIndex, item._lagPeriodCorrection);
                nxMessageBox_Events.NXDisplayMessage_Println(message);
            }
        }

        /// <summary>
        /// Runs the lat/lon lag estimate, then replaces the caller's list with a new one holding
        /// each region's _lagPeriodCorrection, in region order. Any list the caller passed in is
        /// not added to.
        /// </summary>
        public void NX_GetSyncLagList_IMUAccX_LatLon_Acc(ref List<double> lagTimeByRegion)
        {
            NX_GetSyncLag_By_RegionList_IMUAccX_LatLon_Acc();

            lagTimeByRegion = new List<double>();

            foreach (var item in nxPaddleRegionList)
            {
                lagTimeByRegion.Add(item._lagPeriodCorrection);
            }
        }
        /// <summary>
        /// Follows the same correlation search as NX_GetSyncLag_By_RegionList_IMUAccX_DoplrAcc,
        /// with the same 40 shifts, every-fifth-sample IMU slice, bounds rules and lag sign. The
        /// GNSS series here is acceleration from
        /// NXGet_GNSS_LatLon_Speed_Acc_FiniteDifferenceMethod, and nothing is printed.
        /// </summary>
        private void NX_GetSyncLag_By_RegionList_IMUAccX_LatLon_Acc()
        {
            double[] xData1 = null;
            double[] yDataLatLonAcc = null;

            NXGet_GNSS_LatLon_Speed_Acc_FiniteDifferenceMethod(ref xData1, ref yDataLatLonAcc);

            xData1 = null;

            double[] xData2 = null;
            double[] yDataIMUAccX = null;

            NXGet_IMU_AccX(ref xData2, ref yDataIMUAccX);

            xData2 = null;

            foreach (var item in nxPaddleRegionList)
            {
                int idxEvent_RegionStart_GNSS = item.idxEvent_RegionStart_GNSS;
                int idxEvent_RegionEnd_GNSS = item.idxEvent_RegionEnd_GNSS;
                int length_GNSS = idxEvent_RegionEnd_GNSS - idxEvent_RegionStart_GNSS;

                double[] xCorrData1 = new double[length_GNSS];
                double[] xCorrData2 = new double[length_GNSS];

                int idx = 0;

                for (int idx0 = idxEvent_RegionStart_GNSS; idx0 < idxEvent_RegionStart_GNSS + length_GNSS; idx0++)
                {
                    xCorrData1[idx++] = yDataLatLonAcc[idx0];
                }

                int idxEvent_Region_Start_IMU = item.idxEvent_Region_Start_IMU;
                int idxEvent_Region_End_IMU = item.idxEvent_Region_End_IMU;

                item.crossCorrelationList = new List<double>();
                item._nSamples = length_GNSS;

                int fromIdx = -20;
                int toIdx = +20;

                for (int i = fromIdx; i < toIdx; i++)
                {
                    idx = 0;
                    int idxCorr = idxEvent_Region_Start_IMU + i;

                    do
                    {
                        xCorrData2[idx++] = yDataIMUAccX[idxCorr];
                        idxCorr += 5;
                    }
                    while (idx < length_GNSS);

                    item.crossCorrelationList.Add(PearsonProductMomentCorrelation(xCorrData1, xCorrData2));
                }

                var max = item.crossCorrelationList.ToArray().Max();
                idx = item.crossCorrelationList.FindIndex(x => x == max);

                item._r = max;

                // As in the Doppler version, a peak at index idx gives 20 - idx counts. Example:
                // peak at idx 17 gives +3 counts, 3 * sampleTimePeriod_IMU_100Hz seconds.
                item._lagPeriodCorrection = (toIdx - idx) * sampleTimePeriod_IMU_100Hz;
                item._lagCountCorrection = toIdx - idx;
            }
        }

        /// <summary>
        /// Allocates a new corrected array the same length as the uncorrected time array and adds
        /// one global offset to every element. Example: 345600.25 with an offset of -0.03 gives
        /// 345600.22. The region-based adjusters write into this array, so they need it allocated
        /// first.
        /// </summary>
        private void NX_ReGenerate_IMU_xDataTime_RAW_With_LAG_Offset_Correction()
        {
            // Generate the xData_IMU_Time_RAW_FixedPeriod for offset correction
            //
            xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected = new double[xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied.Length];

            for (int i = 0; i < xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied.Length; i++)
            {
                xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[i] = xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[i] + timeBaseOffset_GNSS_LAG_Correction_Variable;
            }
        }

        /// <summary>
        /// Overwrites parts of the corrected time array with each region's own lag. Each region's
        /// window reaches a third of the way into the gap on each side, using integer division. The
        /// first region starts at index 0 and the last runs to the end of the array. At least two
        /// regions are needed, because the first region reads nxPaddleRegionList[1]. Example:
        /// region end 1000 and next start 1300 mean one region writes up to 1099 and the next
        /// starts at 1200, so 1100..1199 keep their earlier values.
        /// </summary>
        private void NX_AdjustSyncLAG_By_RegionListDEP()
        {
            NX_PaddleRegionItem item = nxPaddleRegionList[0];

            int idxStart = item.idxEvent_Region_Start_IMU;
            int idxEnd = item.idxEvent_Region_End_IMU;

            int imuNextRegionStartIdx = nxPaddleRegionList[1].idxEvent_Region_Start_IMU;
            int prevIdxEnd = 0;

            // Example: end 1000 and next start 1300 give 1000 + 300 / 3 = 1100 as the exclusive
            // end.
            idxEnd = idxEnd + ((imuNextRegionStartIdx - idxEnd) / 3);

            double LAGPeriod = item._lagPeriodCorrection;

            for (int i = 0; i < idxEnd; i++)
            {
                xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[i] = xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[i] + LAGPeriod;
            }

            for (int i = 1; i < nxPaddleRegionList.Count; i++)
            {
                item = nxPaddleRegionList[i];

                idxStart = item.idxEvent_Region_Start_IMU;
                idxEnd = item.idxEvent_Region_End_IMU;

                LAGPeriod = item._lagPeriodCorrection;

                double test = LAGPeriod;

                // A lag of exactly zero skips the region entirely. Its window keeps whatever the
                // corrected array already held, such as the global offset, rather than getting the
                // uncorrected time.
                if (test == 0.0)
                {
                    continue;
                }
                else if (i == nxPaddleRegionList.Count - 1)
                {
                    prevIdxEnd = nxPaddleRegionList[i - 1].idxEvent_Region_End_IMU;
                    // The last region runs from a third of the gap before its start to the end of
                    // the array. Example: previous end 1000 and start 1300 give 1200.
                    idxStart = idxStart - ((idxStart - prevIdxEnd) / 3);

                    for (int idx = idxStart; idx < xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied.Length; idx++)
                    {
                        xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[idx] = xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[idx] + LAGPeriod;
                    }

                }
                else
                {
                    // Negative and non-negative lags get the same window and update. Middle
                    // regions read both neighbours, i - 1 and i + 1.
                    if (test < 0.0)
                    {
                        prevIdxEnd = nxPaddleRegionList[i - 1].idxEvent_Region_End_IMU;
                        idxStart = idxStart - ((idxStart - prevIdxEnd) / 3);

                        imuNextRegionStartIdx = nxPaddleRegionList[i + 1].idxEvent_Region_Start_IMU;
                        idxEnd = idxEnd + ((imuNextRegionStartIdx - idxEnd) / 3);

                        for (int idx = idxStart; idx < idxEnd; idx++)
                        {
                            xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[idx] = xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[idx] + LAGPeriod;
                        }
                    }
                    else
                    {
                        prevIdxEnd = nxPaddleRegionList[i - 1].idxEvent_Region_End_IMU;
                        idxStart = idxStart - ((idxStart - prevIdxEnd) / 3);

                        imuNextRegionStartIdx = nxPaddleRegionList[i + 1].idxEvent_Region_Start_IMU;
                        idxEnd = idxEnd + ((imuNextRegionStartIdx - idxEnd) / 3);

                        for (int idx = idxStart; idx < idxEnd; idx++)
                        {
                            xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[idx] = xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[idx] + LAGPeriod;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes uncorrected time plus the given offset into the corrected array over the
        /// half-open range [idxFrom, idxTo). An empty or reversed range writes nothing.
        /// </summary>
        private void NX_Adjust_LAG_From_idxStart_To_idxEnd_DEP(int idxFrom, int idxTo, double _timeBaseOffset_GNSS_LAG_Correction)
        {
            for (int i = idxFrom; i < idxTo; i++)
            {
                xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected[i] = xData_IMU_Time_RAW_FixedPeriod_Correction_NO_LAG_Offset_Applied[i] + _timeBaseOffset_GNSS_LAG_Correction;
            }
        }

        /// <summary>
        /// Returns, through the refs, a region's lag and the IMU index window it should cover. A
        /// middle region reaches a third of each neighbouring gap, the first region starts at 0,
        /// and the last runs to the corrected array's length. Region 0 reads region 1, so this
        /// needs at least two regions. Example: previous end 1000, start 1300, end 2000, next start
        /// 2600 give the window 1200..2200.
        /// </summary>
        private void NXGet_Idx_Start_End_Lag_DEP(int idxRegion, ref int idxStartIMU, ref int idxEndIMU, ref double regionLAGPeriod)
        {
            //
            // Get the timeBase LAG_Offset_Correction for the region
            regionLAGPeriod = nxPaddleRegionList[idxRegion]._lagPeriodCorrection;

            if (idxRegion > 0 && idxRegion < nxPaddleRegionList.Count - 1)
            {
                idxStartIMU = nxPaddleRegionList[idxRegion].idxEvent_Region_Start_IMU;
                int idxRegionPrevEnd = nxPaddleRegionList[idxRegion - 1].idxEvent_Region_End_IMU;

                idxStartIMU = idxStartIMU - (idxStartIMU - idxRegionPrevEnd) / 3;

                idxEndIMU = nxPaddleRegionList[idxRegion].idxEvent_Region_End_IMU;
                int idxRegionNextStart = nxPaddleRegionList[idxRegion + 1].idxEvent_Region_Start_IMU;

                idxEndIMU = idxEndIMU + (idxRegionNextStart - idxEndIMU) / 3;
            }
            else if(idxRegion == 0)
            {
                idxStartIMU = 0;

                idxEndIMU = nxPaddleRegionList[idxRegion].idxEvent_Region_End_IMU;
                int idxRegionNextStart = nxPaddleRegionList[idxRegion + 1].idxEvent_Region_Start_IMU;

                idxEndIMU = idxEndIMU + (idxRegionNextStart - idxEndIMU) / 3;
            }
            else
            {
                idxStartIMU = nxPaddleRegionList[idxRegion].idxEvent_Region_Start_IMU;
                int idxRegionPrevEnd = nxPaddleRegionList[idxRegion - 1].idxEvent_Region_End_IMU;

                idxStartIMU = idxStartIMU - (idxStartIMU - idxRegionPrevEnd) / 3;

                idxEndIMU = xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected.Length;
            }
        }

        /// <summary>
        /// Applies each region's lag over the window from NXGet_Idx_Start_End_Lag_DEP. Unlike
        /// NX_AdjustSyncLAG_By_RegionListDEP, zero lags are written too. The middle third of each
        /// gap between regions is never touched, so it keeps its prior values.
        /// </summary>
        private void NX_AdjustSyncLAG_By_RegionList_DEP()
        {
            int idxStartIMU = 0;
            int idxEndIMU = 0;
            double regionLAGPeriod = 0.0;

            for (int i = 0; i < nxPaddleRegionList.Count; i++)
            {
                NXGet_Idx_Start_End_Lag_DEP(i, ref idxStartIMU, ref idxEndIMU, ref regionLAGPeriod);
                NX_Adjust_LAG_From_idxStart_To_idxEnd_DEP(idxStartIMU, idxEndIMU, regionLAGPeriod);
            }
        }

        /// <summary>
        /// Shifts the samples of one region later by lagCountCorrection positions while keeping the
        /// list length unchanged. It inserts that many midpoint samples before the region, then
        /// removes the same number at the region end. Example: start 500, end 900, count 3 puts
        /// midpoints between original samples 493/494, 494/495 and 495/496. Originals 897..899 are
        /// then dropped, and original 900 is replaced by the midpoint of its new neighbours. Index
        /// 901 onward holds the original samples again.
        /// </summary>
        private void NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref  List<double> imuList,
            int idxEvent_Region_StartIMU, int idxEvent_Region_EndIMU, int lagCountCorrection, double lagPeriodCorrection)
        {
            double post = 0.0;
            double pre = 0.0;
            int idx = idxEvent_Region_EndIMU;

            // The first insert lands 2 * count before the region start, so start - 2 * count must
            // be at least 1 for the left-neighbour read to stay in range.
            int reg_Start_IDX = idxEvent_Region_StartIMU - lagCountCorrection * 2;
            int finalInsertIdx = reg_Start_IDX;

            for (int idxLocator = 0; idxLocator < lagCountCorrection; idxLocator++)
            {
                // Each insert shifts later items right by one. Stepping by 2 therefore puts each
                // new midpoint between the next pair of original samples rather than next to the
                // previous insert.
                finalInsertIdx = reg_Start_IDX + idxLocator * 2;

                imuList.Insert(finalInsertIdx, 0.0);

                pre = imuList[finalInsertIdx - 1];
                post = imuList[finalInsertIdx + 1];

                imuList[finalInsertIdx] = pre + (post - pre) / 2.0;
            }

            for (int idxLocator = 0; idxLocator < lagCountCorrection; idxLocator++)
            {
                // idx refers to the already shifted list. Each pass removes the item at idx and
                // zeroes the item that moves into it, so the next pass removes that zero.
                imuList.RemoveAt(idx);
                imuList[idx] = 0.0;
            }

            // This runs even when the count is zero or negative and no sample moved. In that case
            // it replaces the sample at the region end with the mean of its two neighbours.
            pre = imuList[idx - 1];
            post = imuList[idx + 1];

            imuList[idx] = pre + (post - pre) / 2.0;
        }

        /// <summary>
        /// Applies the same insert/delete shift to all six IMU channels with identical indices and
        /// counts, so the channels stay aligned sample for sample. Each region keeps the list
        /// length unchanged, so for non-negative counts later regions' indices still point at the
        /// same positions. The shifted lists become the corrected arrays.
        /// </summary>
        private void NX_AdjustSyncLAG_By_Region_With_INS_DEL_IMU_Vectors()
        {
            int idxEvent_Region_StartIMU = 0;
            int idxEvent_Region_EndIMU = 0;
            int lagCountCorrection = 0;
            double lagPeriodCorrection = 0.0;

            List<double> vectIMU_AccX = null;
            NXGet_IMU_RAW_AccX_FixedPeriod_AsList(ref vectIMU_AccX);

            List<double> vectIMU_AccY = null;
            NXGet_IMU_RAW_AccY_FixedPeriod_AsList(ref vectIMU_AccY);

            List<double> vectIMU_AccZ = null;
            NXGet_IMU_RAW_AccZ_FixedPeriod_AsList(ref vectIMU_AccZ);

            List<double> vectIMU_GyrX = null;
            NXGet_IMU_RAW_GyrX_FixedPeriod_AsList(ref vectIMU_GyrX);

            List<double> vectIMU_GyrY = null;
            NXGet_IMU_RAW_GyrY_FixedPeriod_AsList(ref vectIMU_GyrY);

            List<double> vectIMU_GyrZ = null;
            NXGet_IMU_RAW_GyrZ_FixedPeriod_AsList(ref vectIMU_GyrZ);

            for (int i = 0; i < nxPaddleRegionList.Count; i++)
            {
                idxEvent_Region_StartIMU = nxPaddleRegionList[i].idxEvent_Region_Start_IMU;
                idxEvent_Region_EndIMU = nxPaddleRegionList[i].idxEvent_Region_End_IMU;
                lagCountCorrection = nxPaddleRegionList[i]._lagCountCorrection;
                lagPeriodCorrection = nxPaddleRegionList[i]._lagPeriodCorrection;

                NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref vectIMU_AccX, idxEvent_Region_StartIMU, idxEvent_Region_EndIMU, lagCountCorrection, lagPeriodCorrection);
                NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref vectIMU_AccY, idxEvent_Region_StartIMU, idxEvent_Region_EndIMU, lagCountCorrection, lagPeriodCorrection);
                NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref vectIMU_AccZ, idxEvent_Region_StartIMU, idxEvent_Region_EndIMU, lagCountCorrection, lagPeriodCorrection);
                NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref vectIMU_GyrX, idxEvent_Region_StartIMU, idxEvent_Region_EndIMU, lagCountCorrection, lagPeriodCorrection);
                NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref vectIMU_GyrY, idxEvent_Region_StartIMU, idxEvent_Region_EndIMU, lagCountCorrection, lagPeriodCorrection);
                NX_AdjustSyncLAG_Of_Region_With_INS_DEL(ref vectIMU_GyrZ, idxEvent_Region_StartIMU, idxEvent_Region_EndIMU, lagCountCorrection, lagPeriodCorrection);
            }

            yData_IMU_AccX_RAW_FixedPeriod_Corrected = vectIMU_AccX.ToArray();
            yData_IMU_AccY_RAW_FixedPeriod_Corrected = vectIMU_AccY.ToArray();
            yData_IMU_AccZ_RAW_FixedPeriod_Corrected = vectIMU_AccZ.ToArray();
            yData_IMU_GyrX_RAW_FixedPeriod_Corrected = vectIMU_GyrX.ToArray();
            yData_IMU_GyrY_RAW_FixedPeriod_Corrected = vectIMU_GyrY.ToArray();
            yData_IMU_GyrZ_RAW_FixedPeriod_Corrected = vectIMU_GyrZ.ToArray();
        }

        /// <summary>
        /// Works the same way as NX_AdjustSyncLAG_Of_Region_With_INS_DEL, written out inline and
        /// for AccX only. The time list is read only for its length: the output keeps the first
        /// vectIMU_TimeX.Count AccX values, so the AccX list must be at least that long.
        /// </summary>
        private void NX_AdjustSyncLAG_By_Region_With_INS_DEL()
        {
            int idxEvent_Region_StartIMU = 0;
            int idxEvent_Region_EndIMU = 0;
            int lagCountCorrection = 0;
            double lagPeriodCorrection = 0.0;

            List<double> vectIMU_TimeX = null;
            NXGet_IMU_RAW_Time_FixedPeriod_AsList(ref vectIMU_TimeX);

            List<double> vectIMU_AccX = null;
            NXGet_IMU_RAW_AccX_FixedPeriod_AsList(ref vectIMU_AccX);

            double post = 0.0;
            double pre = 0.0;

            for (int i = 0; i < nxPaddleRegionList.Count; i++)
            {
                idxEvent_Region_StartIMU = nxPaddleRegionList[i].idxEvent_Region_Start_IMU;
                idxEvent_Region_EndIMU = nxPaddleRegionList[i].idxEvent_Region_End_IMU;
                lagCountCorrection = nxPaddleRegionList[i]._lagCountCorrection;
                lagPeriodCorrection = nxPaddleRegionList[i]._lagPeriodCorrection;

                int idx = idxEvent_Region_EndIMU;

                int reg_Start_IDX = idxEvent_Region_StartIMU - lagCountCorrection * 2;
                int finalInsertIdx = reg_Start_IDX;

                for (int idxLocator = 0; idxLocator < lagCountCorrection; idxLocator++)
                {
                    finalInsertIdx = reg_Start_IDX + idxLocator * 2;

                    vectIMU_AccX.Insert(finalInsertIdx, 0.0);

                    pre = vectIMU_AccX[finalInsertIdx - 1];
                    post = vectIMU_AccX[finalInsertIdx + 1];

                    vectIMU_AccX[finalInsertIdx] = pre + (post - pre) / 2.0;
                }


                for (int idxLocator = 0; idxLocator < lagCountCorrection; idxLocator++)
                {
                    vectIMU_AccX.RemoveAt(idx);
                    vectIMU_AccX[idx] = 0.0;
                }

                pre = vectIMU_AccX[idx - 1];
                post = vectIMU_AccX[idx + 1];

                vectIMU_AccX[idx] = pre + (post - pre) / 2.0;
            }

            yData_IMU_AccX_RAW_FixedPeriod_Corrected = new double[vectIMU_TimeX.Count];

            for (int i = 0; i < vectIMU_TimeX.Count; i++)
            {
                yData_IMU_AccX_RAW_FixedPeriod_Corrected[i] = vectIMU_AccX[i];
            }
        }

        /// <summary>
        /// Builds the import path from the LIF folder, a literal backslash, and the database file
        /// name without its extension plus ".nxlif". Example: a database file "run7.db" gives
        /// "&lt;LIF folder&gt;\run7.nxlif".
        /// </summary>
        public string nxGet_Logan_Import_FilenamePath()
        {
            string nxDBFilePath = NX_Get_DBFilePath();
            string nxFNWithoutExt = Path.GetFileNameWithoutExtension(nxDBFilePath);

            string lifFolderPath = NX_Get_LIF_FolderPath();
            string nxLIFFilenamePath = lifFolderPath + @"\" + nxFNWithoutExt + ".nxlif";

            return nxLIFFilenamePath;
        }

        /// <summary>
        /// The same name as nxGet_Logan_Import_FilenamePath, without the folder. Example: "run7.db"
        /// gives "run7.nxlif".
        /// </summary>
        public string nxGet_Logan_Import_Filename()
        {
            string nxDBFilePath = NX_Get_DBFilePath();
            string nxFNWithoutExt = Path.GetFileNameWithoutExtension(nxDBFilePath);

            return nxFNWithoutExt + ".nxlif";
        }

        /// <summary>
        /// Joins the given folder and the database base name with a literal backslash and the
        /// ".nxdat" extension. Example: "run7.db" gives "&lt;folder&gt;\run7.nxdat".
        /// </summary>
        public string nxGet_NXDAT_FilenamePath(string nxDatFolderPath)
        {
            string nxDBFilePath = NX_Get_DBFilePath();
            string nxFNWithoutExt = Path.GetFileNameWithoutExtension(nxDBFilePath);

            string nxDATFilenamePath = nxDatFolderPath + @"\" + nxFNWithoutExt + ".nxdat";

            return nxDATFilenamePath;
        }

        /// <summary>
        /// Returns false and adds nothing when the PVT list cannot be fetched or comes back null.
        /// Otherwise it appends a start marker, a header, one line per PVT message in list order,
        /// and an end marker, then returns true.
        /// </summary>
        private bool NX_WriteCSV_GNSS_ToList(ref List<string> csvItemsList)
        {
            List<NX_MSG_UBX_NAV_PVT> msgList = null;

            if (nxPVT_GetList(ref msgList) == false || msgList == null)
                return false;

            csvItemsList.Add("[NX_GNSS_PVT_START]");
            csvItemsList.Add("TOW,Lat,Lon,numSV,gSpeed,headMot");

            for (int i = 0; i < msgList.Count; i++)
            {
                double TOW = msgList[i].dTOW;
                double Lat = msgList[i].Lat;
                double Lon = msgList[i].Lon;
                byte nSats = msgList[i].numSV;
                double gSpeed = msgList[i].gSpeed;
                double headMnt = msgList[i].headMot;

                // Values use the invariant number format, so a culture's comma decimal separator
                // cannot clash with the comma delimiters.
                csvItemsList.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", TOW, Lat, Lon, nSats, gSpeed, headMnt));
            }

            csvItemsList.Add("[NX_GNSS_PVT_END]");

            msgList = null;

            return true;
        }

        /// <summary>
        /// Appends the IMU section: a start marker, a header, one line per sample, and an end
        /// marker. TOW comes from the lag-corrected time array and uses default number formatting,
        /// while the six channels are written with three decimals. The loop length follows the time
        /// array, so each channel array must be at least that long.
        /// </summary>
        private void NX_LIF_WriteCSV_IMU_ToList(ref List<string> csvItemsList)
        {
            csvItemsList.Add("[NX_IMU_DATA_START]");
            csvItemsList.Add("TOW,AccX,AccY,AccZ,GyrX,GyrY,GyrZ");

            double[] imuTOW = NXGet_IMU_RAW_Time_LAG_Corrected();

            double[] imu_AccX = Get_IMU_AccX_RAW();
            double[] imu_AccY = Get_IMU_AccY_RAW();
            double[] imu_AccZ = Get_IMU_AccZ_RAW();
            double[] imu_GyrX = Get_IMU_GyrX_RAW();
            double[] imu_GyrY = Get_IMU_GyrY_RAW();
            double[] imu_GyrZ = Get_IMU_GyrZ_RAW();

            for (int i = 0; i < imuTOW.Length; i++)
            {
                double tow = imuTOW[i];

                double accX = imu_AccX[i];
                double accY = imu_AccY[i];
                double accZ = imu_AccZ[i];

                double gyrX = imu_GyrX[i];
                double gyrY = imu_GyrY[i];
                double gyrZ = imu_GyrZ[i];

                csvItemsList.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1:0.000},{2:0.000},{3:0.000},{4:0.000},{5:0.000},{6:0.000}", tow, accX, accY, accZ, gyrX, gyrY, gyrZ));
            }

            csvItemsList.Add("[NX_IMU_DATA_END]");
        }
        /// <summary>
        /// Appends a DOP section with PDOP, HDOP and VDOP columns. iTOW is in milliseconds and is
        /// divided by 1000 to give seconds, and each DOP is rounded to three places. The format
        /// arguments follow the header's column order.
        /// </summary>
        private void DEP_NX_LIF_WriteCSV_NAV_DOP_ToList(ref List<string> csvItemsList)
        {
            List<NX_MSG_UBX_NAV_DOP> dopList = nxNAV_DOP_GetList();

            csvItemsList.Add("[NX_GNSS_NAV_DOP_START]");
            csvItemsList.Add("TOW,PDOP,HDOP,VDOP");

            for (int i = 0; i < dopList.Count; i++)
            {
                double TOW = dopList[i].iTOW / 1000.0;
                
                double hDOP = Math.Round(dopList[i].hDOP, 3);
                double pDOP = Math.Round(dopList[i].pDOP, 3);
                double vDOP = Math.Round(dopList[i].vDOP, 3);

                csvItemsList.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", TOW, pDOP, hDOP, vDOP));
            }

            csvItemsList.Add("[NX_GNSS_NAV_DOP_END]");
        }
        /// <summary>
        /// Uses the same section markers as DEP_NX_LIF_WriteCSV_NAV_DOP_ToList but writes only TOW
        /// and HDOP. A reader can tell the two layouts apart only by the header line.
        /// </summary>
        private void NX_LIF_WriteCSV_NAV_DOP_ToList(ref List<string> csvItemsList)
        {
            List<NX_MSG_UBX_NAV_DOP> dopList = nxNAV_DOP_GetList();

            csvItemsList.Add("[NX_GNSS_NAV_DOP_START]");
            csvItemsList.Add("TOW,HDOP");

            for (int i = 0; i < dopList.Count; i++)
            {
                // Example: iTOW 345600250 ms is written as 345600.25.
                double TOW = dopList[i].iTOW / 1000.0;
                double hDOP = Math.Round(dopList[i].hDOP, 3);

                csvItemsList.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1}", TOW, hDOP));
            }

            csvItemsList.Add("[NX_GNSS_NAV_DOP_END]");
        }
    }
}
