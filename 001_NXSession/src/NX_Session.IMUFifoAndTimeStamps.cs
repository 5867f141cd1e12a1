/*
 * Turns the session database's IMU and GNSS timing records into per-sample timing for IMU FIFO
 * data. GNSS time marks go into nxGNSS_TimeStamp_SYNC_MsgList with TOW and PPS differences, and
 * marks without a PPS flag or a matching fully resolved PVT are dropped. That list must exist
 * before RTM-format IMU sync records are built, because their millisecond timeline is shifted by
 * the first mark's PPS value. IMU sync records go into nxIMU_TimeStamp_SYNC_MsgList with
 * per-record time and sample-count differences, and FIFO messages are flattened into
 * nxIMU_DataItemList. The buffer builders then read both lists to give each data item a
 * samplePeriod in seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NXDatabase_MsgStreamDecoder;

namespace NX_Session
{
    /// <summary>
    /// session extensions to build N_FIFO_BUFFER data
    /// </summary>
    public partial class NX_Session
    {
        /// <summary>
        /// builds list of TS_SYNC_TEMP_MSG from dB results for IMU data
        /// tsESP_ISR_TS_MILLIS for FIFO timing purposes
        /// </summary>
        private void NXN_Build_IMU_TimeStamp_SYNC_List()
        {
            // With no sync records the method returns before the list field is replaced, so
            // nxIMU_TimeStamp_SYNC_MsgList keeps whatever it held before the call, possibly null.
            int tsSYNC_TS_Total = nxDBFile_Session1.nxGet_IMU_TS_SYNC_Msg_Count();
            if (tsSYNC_TS_Total == 0)
                return;   // no IMU TS data to process

            // A fresh list on each call, so records from an earlier build are dropped, not
            // appended to.
            this.nxIMU_TimeStamp_SYNC_MsgList = new List<NX_IMU_ISR_TS_SYNC_TEMP_MSG>();
            uint tsRow = 0;
            // 4294967 is uint.MaxValue (4294967295) divided by 1000 and truncated, the same span
            // used for wrapMillis below, and the point at which a raw millisecond value derived
            // from the microsecond field starts over.
            long rolloverMillis = 4294967;
            // curMillis is the running normalized time, which keeps increasing across counter
            // wraps; lastMillis and nowMillis hold raw, unnormalized millisecond values of the
            // previous and current record.
            long curMillis = 0;  // normalize ESP timestamp to this 
            long lastMillis = 0;
            long nowMillis = 0;

            // first data SYNC_MS
            NX_MSG_BASE tmpSYNC_MsgBase = nxDBFile_Session1.nxGet_NX_IMU_TS_SYNC_Msg_Item(0);
            // The first record's type picks the path for the whole set: an RTM first record sends
            // every record through the rollover-normalizing loop below, and any other type uses
            // the per-record type dispatch in the else branch.
            if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC_RTM)
            {
                NX_IMU_ISR_TS_SYNC_RTM_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_RTM_MSG;
                // tsRow numbers the records 0, 1, 2 in database order; it is written onto the
                // database message and copied to the wrapper so later code can map a sync record
                // back to its position.
                tmpMSG.tsRow = tsRow++;

                NX_IMU_ISR_TS_SYNC_TEMP_STRUCT tmpTS;
                tmpTS = new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT();
                tmpTS.ubxHdr = tmpMSG.bxMsg.ubxHdr;
                tmpTS.chk_sum = tmpMSG.bxMsg.chk_sum;
                tmpTS.tsESP_ISR_TS_MICROS = tmpMSG.bxMsg.tsESP_ISR_TS_MICROS;
                // Integer division truncates, so 1234567 microseconds becomes 1234 milliseconds.
                tmpTS.tsESP_ISR_TS_MILLIS = tmpTS.tsESP_ISR_TS_MICROS / 1000;   // roll into millisec
                // The normalized timeline starts at the first record's own raw millisecond value,
                // so a session that does not wrap keeps its raw values unchanged.
                curMillis = (int)tmpTS.tsESP_ISR_TS_MILLIS;
                lastMillis = (long)tmpTS.tsESP_ISR_TS_MICROS / 1000;
                tmpTS.tsESP_TOTAL_SAMPLE_COUNT = tmpMSG.bxMsg.tsESP_TOTAL_SAMPLE_COUNT;
                tmpTS.TEMP = 0;

                // Each RTM record is copied into the common wrapper type so that all formats share
                // one list element type and the difference pass at the end can treat them alike.
                NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpxTS = new NX_IMU_ISR_TS_SYNC_TEMP_MSG(tmpTS);
                tmpxTS.tsRow = tmpMSG.tsRow;
                nxIMU_TimeStamp_SYNC_MsgList.Add(tmpxTS);

                // rollover handling
                for (int i = 1; i < tsSYNC_TS_Total; i++)
                {
                    tmpSYNC_MsgBase = nxDBFile_Session1.nxGet_NX_IMU_TS_SYNC_Msg_Item(i);
                    // Every later record is read as the RTM type too, so this path relies on all
                    // records sharing the first record's format.
                    NX_IMU_ISR_TS_SYNC_RTM_MSG tmpMSG2 = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_RTM_MSG;
                    tmpMSG2.tsRow = tsRow++;

                    NX_IMU_ISR_TS_SYNC_TEMP_STRUCT tmpTS2;
                    tmpTS2 = new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT();
                    tmpTS2.ubxHdr = tmpMSG2.bxMsg.ubxHdr;
                    tmpTS2.chk_sum = tmpMSG2.bxMsg.chk_sum;
                    tmpTS2.tsESP_ISR_TS_MICROS = tmpMSG2.bxMsg.tsESP_ISR_TS_MICROS;
                    // Raw milliseconds of this record, compared with the previous raw value to
                    // detect a wrap.
                    nowMillis = (long)tmpTS2.tsESP_ISR_TS_MICROS / 1000;

                    // find difference from last and now - if negative then rollover and adjust
                    long millDiff = nowMillis - lastMillis;
                    // add diff UNLESS rollover then add diff after rollover occurs
                    if (millDiff >= 0)
                    {
                        // Forward or equal step: the raw gap is added to the running time, so
                        // lastMillis 1000, nowMillis 1020 and curMillis 1000 give 1020. The cast
                        // keeps the stored value within 32 bits.
                        tmpTS2.tsESP_ISR_TS_MILLIS = (uint)(curMillis + millDiff);  // calculate normalized value
                        curMillis = tmpTS2.tsESP_ISR_TS_MILLIS;
                    }
                    else
                    {
                        // On a backward step, the normalized time advances by the rest of the
                        // counter span after the previous raw value plus the new raw value. For
                        // example, lastMillis 4294000, nowMillis 500 and curMillis 8589000 give
                        // 8589000 + 967 + 500 = 8590467.
                        long millAfterRollover = rolloverMillis - lastMillis;
                        tmpTS2.tsESP_ISR_TS_MILLIS = (uint)(curMillis + nowMillis + millAfterRollover);  // calculate normalized value
                        curMillis = (int)tmpTS2.tsESP_ISR_TS_MILLIS;
                    }
                    // lastMillis is taken from the raw value, not the normalized one, so the next
                    // comparison stays raw against raw and a wrap shows up as a negative
                    // difference.
                    lastMillis = tmpTS2.tsESP_ISR_TS_MICROS / 1000;

                    // The total sample count is copied as is; only the millisecond time is
                    // normalized.
                    tmpTS2.tsESP_TOTAL_SAMPLE_COUNT = tmpMSG2.bxMsg.tsESP_TOTAL_SAMPLE_COUNT;
                    tmpTS2.TEMP = 0;

                    NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpxTS2 = new NX_IMU_ISR_TS_SYNC_TEMP_MSG(tmpTS2);
                    tmpxTS2.tsRow = tmpMSG2.tsRow;
                    nxIMU_TimeStamp_SYNC_MsgList.Add(tmpxTS2);
                }

                double tmpGNSS_SeedTime, wrapMillis;
                uint wrapMillisUint, wrapAdjust;
                double resultWrap;

                // Both forms of 4294967 are the uint span divided by 1000 used above, one for the
                // floating-point division and one for the uint shift.
                wrapMillis = 4294967.0;
                wrapMillisUint = 4294967;
                // Reads the first GNSS mark, so nxGNSS_TimeStamp_SYNC_MsgList must already be
                // built and non-empty before an RTM session is processed.
                tmpGNSS_SeedTime = (double)nxGNSS_TimeStamp_SYNC_MsgList[0].tsESP_PPS_ZeroRef;

                resultWrap = tmpGNSS_SeedTime / wrapMillis;
                // wrapAdjust counts whole millisecond spans in the first PPS reference. For
                // example, a PPS reference of 9000000 gives 9000000 / 4294967 = 2.095, floored to
                // 2.
                wrapAdjust = (uint)Math.Floor(resultWrap);

                for (int nCnt = 0; nCnt < nxIMU_TimeStamp_SYNC_MsgList.Count; nCnt++)
                {
                    // Every normalized value is shifted by the same whole number of spans, 2 *
                    // 4294967 = 8589934 in the example, which keeps the differences between
                    // records unchanged. The uint addition wraps in an unchecked context.
                    nxIMU_TimeStamp_SYNC_MsgList[nCnt].bxMsg.tsESP_ISR_TS_MILLIS += wrapMillisUint * wrapAdjust;
                }
            }
            else
            {
                // Each record is handled by its own type. Records of any other type, RTM included,
                // are skipped and do not take a tsRow number, so tsRow then counts only accepted
                // records.
                for (int i = 0; i < tsSYNC_TS_Total; i++)
                {
                    // update milliSecs_ESP_TS and time_tag (tsUBX_TOW)
                    tmpSYNC_MsgBase = nxDBFile_Session1.nxGet_NX_IMU_TS_SYNC_Msg_Item(i);
                    // This format carries milliseconds and microseconds directly but no TOW, so
                    // tsUBX_TOW keeps the struct default.
                    if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC_MS_US)
                    {
                        NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_MSG;
                        tmpMSG.tsRow = tsRow++;
                        NX_IMU_ISR_TS_SYNC_TEMP_STRUCT tmpTS;
                        tmpTS = new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT();
                        tmpTS.ubxHdr = tmpMSG.bxMsg.ubxHdr;
                        tmpTS.chk_sum = tmpMSG.bxMsg.chk_sum;
                        tmpTS.tsESP_ISR_TS_MILLIS = tmpMSG.bxMsg.tsESP_ISR_TS_MILLIS;
                        tmpTS.tsESP_ISR_TS_MICROS = tmpMSG.bxMsg.tsESP_ISR_TS_MICROS;
                        tmpTS.tsESP_TOTAL_SAMPLE_COUNT = tmpMSG.bxMsg.tsESP_TOTAL_SAMPLE_COUNT;
                        tmpTS.TEMP = 0;

                        NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpxTS = new NX_IMU_ISR_TS_SYNC_TEMP_MSG(tmpTS);
                        tmpxTS.tsRow = tmpMSG.tsRow;
                        nxIMU_TimeStamp_SYNC_MsgList.Add(tmpxTS);
                    } // format with tsUBX_TOW and milSec_uSec_TS
                    else if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC)
                    {
                        // This format also carries the GNSS time of week, copied into tsUBX_TOW
                        // alongside the ESP timer values.
                        NX_IMU_ISR_TS_SYNC_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_MSG;
                        tmpMSG.tsRow = tsRow++;
                        NX_IMU_ISR_TS_SYNC_TEMP_STRUCT tmpTS;
                        tmpTS = new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT();
                        tmpTS.ubxHdr = tmpMSG.bxMsg.ubxHdr;
                        tmpTS.chk_sum = tmpMSG.bxMsg.chk_sum;
                        tmpTS.tsUBX_TOW = tmpMSG.bxMsg.tsUBX_TOW;
                        tmpTS.tsESP_ISR_TS_MILLIS = tmpMSG.bxMsg.tsESP_ISR_TS_MILLIS;
                        tmpTS.tsESP_ISR_TS_MICROS = tmpMSG.bxMsg.tsESP_ISR_TS_MICROS;
                        tmpTS.tsESP_TOTAL_SAMPLE_COUNT = tmpMSG.bxMsg.tsESP_TOTAL_SAMPLE_COUNT;
                        tmpTS.TEMP = 0;

                        NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpxTS = new NX_IMU_ISR_TS_SYNC_TEMP_MSG(tmpTS);
                        tmpxTS.tsRow = tmpMSG.tsRow;
                        nxIMU_TimeStamp_SYNC_MsgList.Add(tmpxTS);
                    }
                    else if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC_TEMP)
                    {
                        // These records already have the list element type, so the database
                        // message object itself is added, not a copy; the differences written
                        // below therefore land on that same object.
                        NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_TEMP_MSG;
                        tmpMSG.tsRow = tsRow++;
                        this.nxIMU_TimeStamp_SYNC_MsgList.Add(tmpMSG);
                    }

                }
            }

            // populate nxn_FIFO_SampleCount and sample times for IMU data
            for (int i = 1; i < this.nxIMU_TimeStamp_SYNC_MsgList.Count; i++)
            {
                // Differences are taken between neighbouring entries, so entry 0 keeps its own
                // values for milliDiff, microDiff and nxn_FIFO_SampleCount and is not written
                // here.
                this.nxIMU_TimeStamp_SYNC_MsgList[i].milliDiff =
                    (uint)(this.nxIMU_TimeStamp_SYNC_MsgList[i].espMilliS - this.nxIMU_TimeStamp_SYNC_MsgList[i - 1].espMilliS);
                this.nxIMU_TimeStamp_SYNC_MsgList[i].microDiff =
                    (uint)(this.nxIMU_TimeStamp_SYNC_MsgList[i].espMicroS - this.nxIMU_TimeStamp_SYNC_MsgList[i - 1].espMicroS);
                // Samples delivered between two sync records: cumulative counts of 100 then 150
                // give 50, which the buffer builders use to size each frame's row range.
                this.nxIMU_TimeStamp_SYNC_MsgList[i].nxn_FIFO_SampleCount =
                    (int)(this.nxIMU_TimeStamp_SYNC_MsgList[i].tsSampleCount - this.nxIMU_TimeStamp_SYNC_MsgList[i - 1].tsSampleCount);
            }

        }

        /// <summary>
        /// builds list of TS_SYNC_TEMP_MSG from dB results for IMU data
        /// tsESP_ISR_TS_MILLIS for FIFO timing purposes
        /// </summary>
        private void DEP_NXN_Build_IMU_TimeStamp_SYNC_List()
        {
            // Same input and output list as the method above, but one pass handles all three
            // record formats mixed in any order, with a different wrap rule for RTM records and no
            // GNSS-based shift.
            int tsSYNC_TS_Total = nxDBFile_Session1.nxGet_IMU_TS_SYNC_Msg_Count();
            if (tsSYNC_TS_Total == 0)
                return;   // no IMU TS data to process

            this.nxIMU_TimeStamp_SYNC_MsgList = new List<NX_IMU_ISR_TS_SYNC_TEMP_MSG>();
            uint tsRow = 0;

            // Despite its name, rolloverLongMillis holds the previous RTM record's raw microsecond
            // value, used to detect a backward step.
            long rolloverLongMillis = 0;
            long curLongRef = 4294967295; // uint max
            // curMillis is an offset added to every later RTM record's millisecond value; it
            // starts at 0 and is replaced, not accumulated, on each backward step.
            uint curMillis = 0;

            for (int i = 0; i < tsSYNC_TS_Total; i++)
            {
                // update milliSecs_ESP_TS and time_tag (tsUBX_TOW)
                NX_MSG_BASE tmpSYNC_MsgBase = nxDBFile_Session1.nxGet_NX_IMU_TS_SYNC_Msg_Item(i);
                // TOW-carrying records are copied into the wrapper type unchanged, with no wrap
                // handling.
                if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC)
                {
                    NX_IMU_ISR_TS_SYNC_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_MSG;
                    tmpMSG.tsRow = tsRow++;
                    NX_IMU_ISR_TS_SYNC_TEMP_STRUCT tmpTS;
                    tmpTS = new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT();
                    tmpTS.ubxHdr = tmpMSG.bxMsg.ubxHdr;
                    tmpTS.chk_sum = tmpMSG.bxMsg.chk_sum;
                    tmpTS.tsUBX_TOW = tmpMSG.bxMsg.tsUBX_TOW;
                    tmpTS.tsESP_ISR_TS_MILLIS = tmpMSG.bxMsg.tsESP_ISR_TS_MILLIS;
                    tmpTS.tsESP_ISR_TS_MICROS = tmpMSG.bxMsg.tsESP_ISR_TS_MICROS;
                    tmpTS.tsESP_TOTAL_SAMPLE_COUNT = tmpMSG.bxMsg.tsESP_TOTAL_SAMPLE_COUNT;
                    tmpTS.TEMP = 0;

                    NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpxTS = new NX_IMU_ISR_TS_SYNC_TEMP_MSG(tmpTS);
                    tmpxTS.tsRow = tmpMSG.tsRow;
                    this.nxIMU_TimeStamp_SYNC_MsgList.Add(tmpxTS);
                }
                // format ESP AND TOW with milliSec_Rollover count (uint)
                else if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC_TEMP)
                {
                    // Records already in the wrapper type are added as the same object, not a
                    // copy.
                    NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_TEMP_MSG;
                    tmpMSG.tsRow = tsRow++;
                    this.nxIMU_TimeStamp_SYNC_MsgList.Add(tmpMSG);
                }
                else if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_ISR_TS_SYNC_RTM)
                {
                    NX_IMU_ISR_TS_SYNC_RTM_MSG tmpMSG = tmpSYNC_MsgBase as NX_IMU_ISR_TS_SYNC_RTM_MSG;
                    tmpMSG.tsRow = tsRow++;
                    NX_IMU_ISR_TS_SYNC_TEMP_STRUCT tmpTS;
                    tmpTS = new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT();
                    tmpTS.ubxHdr = tmpMSG.bxMsg.ubxHdr;
                    tmpTS.chk_sum = tmpMSG.bxMsg.chk_sum;
                    tmpTS.tsESP_ISR_TS_MICROS = tmpMSG.bxMsg.tsESP_ISR_TS_MICROS;
                    // i == 0 means the first record of the whole set, not the first RTM record; an
                    // RTM record that follows other formats goes to the else branch with
                    // rolloverLongMillis still 0.
                    if (i == 0)
                    {
                        tmpTS.tsESP_ISR_TS_MILLIS = tmpTS.tsESP_ISR_TS_MICROS / 1000;
                        rolloverLongMillis = tmpTS.tsESP_ISR_TS_MICROS;
                    }
                    else
                    {
                        long diff = (long)(tmpTS.tsESP_ISR_TS_MICROS - rolloverLongMillis);
                        // A step that does not increase, including an equal value, sets the offset
                        // from the distance between uint max and the previous raw value. A
                        // previous raw value of 4294000000 gives an offset of 967295, which then
                        // applies to every later RTM record until the next such step.
                        if (diff <= 0)
                        {
                            UInt32 val = (UInt32)(curLongRef - rolloverLongMillis);
                            curMillis = val;
                        }
                        tmpTS.tsESP_ISR_TS_MILLIS = (uint)(tmpTS.tsESP_ISR_TS_MICROS / 1000);
                        tmpTS.tsESP_ISR_TS_MILLIS += curMillis;
                        // Stores this record's raw value for the next backward-step comparison.
                        rolloverLongMillis = (long)tmpTS.tsESP_ISR_TS_MICROS;
                    }
                    tmpTS.tsESP_TOTAL_SAMPLE_COUNT = tmpMSG.bxMsg.tsESP_TOTAL_SAMPLE_COUNT;
                    tmpTS.TEMP = 0;

                    NX_IMU_ISR_TS_SYNC_TEMP_MSG tmpxTS = new NX_IMU_ISR_TS_SYNC_TEMP_MSG(tmpTS);
                    tmpxTS.tsRow = tmpMSG.tsRow;
                    this.nxIMU_TimeStamp_SYNC_MsgList.Add(tmpxTS);
                }
            }

            // populate nxn_FIFO_SampleCount and sample times for IMU data
            for (int i = 1; i < this.nxIMU_TimeStamp_SYNC_MsgList.Count; i++)
            {
                // Same neighbour-difference pass as in the method above; entry 0 is not written.
                this.nxIMU_TimeStamp_SYNC_MsgList[i].milliDiff =
                    (uint)(this.nxIMU_TimeStamp_SYNC_MsgList[i].espMilliS - this.nxIMU_TimeStamp_SYNC_MsgList[i - 1].espMilliS);
                this.nxIMU_TimeStamp_SYNC_MsgList[i].microDiff =
                    (uint)(this.nxIMU_TimeStamp_SYNC_MsgList[i].espMicroS - this.nxIMU_TimeStamp_SYNC_MsgList[i - 1].espMicroS);
                this.nxIMU_TimeStamp_SYNC_MsgList[i].nxn_FIFO_SampleCount =
                    (int)(this.nxIMU_TimeStamp_SYNC_MsgList[i].tsSampleCount - this.nxIMU_TimeStamp_SYNC_MsgList[i - 1].tsSampleCount);
            }

        }

        /// <summary>
        /// build the IMU data list from dbase- test mark individual messages
        /// </summary>
        private void NXN_Build_IMU_FIFO_List()
        {
            // With no IMU messages the method returns before the lists are replaced, so earlier
            // contents remain.
            int nxMsgTotal = nxDBFile_Session1.nxGet_IMU_Msg_Count();
            if (nxMsgTotal == 0)
                return;   // no IMU TS data to process

            // nxIMU_DataItemList receives every sample of every accepted message in database
            // order; nxIMU_MsgList receives the accepted messages themselves.
            nxIMU_DataItemList = new List<NX_IMU_DATA_ITEM>();
            nxIMU_MsgList = new List<NX_MSG_BASE>();
            // nRow runs across all messages, so a data item's row is its position in
            // nxIMU_DataItemList, the index the buffer builders use to set samplePeriod.
            int nRow = 0;

            // build imu_data item list from messages
            for (int i = 0; i < nxMsgTotal; i++)
            {
                // get imu data item
                NX_MSG_BASE tmpMSG_ITEM = nxDBFile_Session1.nxGet_IMUMsg_Item(i);
                // Only the two IMU FIFO formats are accepted; any other message type is skipped
                // and adds nothing to either list.
                if (tmpMSG_ITEM.nxMsgType == enNautilusMsgType.NAX9_MSG_IMU_FIFO_ACC_G)
                {
                    // next msg
                    this.nxIMU_MsgList.Add(tmpMSG_ITEM);
                    NX_MSG_NX_IMU_FIFO_ACC_GYR tmpMSG = (NX_MSG_NX_IMU_FIFO_ACC_GYR)tmpMSG_ITEM;
                    // z restarts at 0 for each message, so MsgSampleID is the sample's position
                    // within its own message. With 3 samples in the first message and 2 in the
                    // second, rows are 0 to 4 and the IDs are 0, 1, 2, 0, 1.
                    int z = 0;
                    foreach (NX_IMU_DATA_ITEM dataItem in tmpMSG.dataList)
                    {
                        // The items are the objects held in the message's dataList, so row and
                        // MsgSampleID are written onto those objects as well.
                        dataItem.row = nRow++;
                        dataItem.MsgSampleID = z++;
                        this.nxIMU_DataItemList.Add(dataItem);
                    }
                }
                else if (tmpMSG_ITEM.nxMsgType == enNautilusMsgType.NAX9_MSG_IMU_FIFO_ACC_G_TIMESTAMP)
                {
                    // next msg
                    this.nxIMU_MsgList.Add(tmpMSG_ITEM);
                    // The timestamp variant is flattened the same way and shares the same row
                    // numbering.
                    NX_MSG_NX_IMU_FIFO_ACC_GYR_TIMESTAMP tmpMSG = (NX_MSG_NX_IMU_FIFO_ACC_GYR_TIMESTAMP)tmpMSG_ITEM;
                    int z = 0;
                    foreach (NX_IMU_DATA_ITEM dataItem in tmpMSG.dataList)
                    {
                        dataItem.row = nRow++;
                        dataItem.MsgSampleID = z++;
                        this.nxIMU_DataItemList.Add(dataItem);
                    }
                }
            }
        }

        /// <summary>
        /// uses header: hdr.record->row3 contains timestamp.
        /// builds list of NX_N_FIFO_BUFFER_PARAMETERS
        /// </summary>
        private void NXN_Build_N_FIFO_BUFFER_Data()
        {
            // build time tags: offset, delta
            int FIXED_amTion_FrameMultiple = 1;

            // With a frame multiple of 1, frames equals the number of sync records and index
            // equals i in the loop below.
            int timeTagTotal = nxIMU_TimeStamp_SYNC_MsgList.Count;
            int frames = timeTagTotal / FIXED_amTion_FrameMultiple;
            // for calculations
            double secTimeToMicrosec_Factor = 1000000.0;
            // picSec holds the sample count of the frame being processed, and the per-sample
            // period is divided by it.
            double picSec = 0.0;
            int oldRow = 0;
            int currentRow = 0;
            int curImuSample = 0;
            NX_IMU_ISR_TS_SYNC_TEMP_MSG curBase = null;

            // Index 1 is read only when there are at least two sync records.
            int cnt = nxIMU_TimeStamp_SYNC_MsgList.Count > 1 ? nxIMU_TimeStamp_SYNC_MsgList[1].nxn_FIFO_SampleCount : 0;
            int index = 0;

            // calculate the deltas
            for (int i = 1; i < frames; i++)
            {
                {
                    // Loop starts at 1 because each frame is measured against the previous sync
                    // record; the first record only serves as the start of frame 1.
                    index = i * FIXED_amTion_FrameMultiple;
                    curBase = nxIMU_TimeStamp_SYNC_MsgList[index];

                    // Microsecond gap between this sync record and the previous one, covering the
                    // samples counted in this record's nxn_FIFO_SampleCount.
                    double microSecIndexDiff = curBase.espMicroS -
                        nxIMU_TimeStamp_SYNC_MsgList[index - FIXED_amTion_FrameMultiple].espMicroS;
                    // A zero or negative gap aborts the whole build with an exception, so
                    // espMicroS must strictly increase from record to record.
                    if ((microSecIndexDiff <= 0))
                        throw new ArgumentException(string.Format("Time period is {0} and should be > ZERO", microSecIndexDiff));
                    picSec = curBase.nxn_FIFO_SampleCount;
                    microSecIndexDiff /= secTimeToMicrosec_Factor;
                    // The gap becomes seconds per sample: 1000000 microseconds over 50 samples
                    // gives 1.0 / 50 = 0.02 seconds.
                    microSecIndexDiff /= picSec;
                    // Rounded to 9 decimal places, nanosecond resolution in seconds.
                    microSecIndexDiff = Math.Round(microSecIndexDiff, 9);

                    curImuSample = (int)curBase.tsSampleCount;
                    // The frame's rows end just before the cumulative sample count: tsSampleCount
                    // 150 with 50 samples in the frame covers rows 100 to 149. This assumes data
                    // item row 0 matches device sample count 0.
                    oldRow = curImuSample - curBase.nxn_FIFO_SampleCount;

                    // A frame with a sample count of 0 leaves oldRow equal to curImuSample, so no
                    // row is written even though the period was divided by zero.
                    for (; oldRow < curImuSample; oldRow++)
                    {
                        // Rows past the end of the data list are skipped, so sync records that
                        // count more samples than were stored do not throw.
                        if (oldRow < nxIMU_DataItemList.Count)
                            nxIMU_DataItemList[oldRow].samplePeriod = microSecIndexDiff;
                    }
                }
            }

            // zero out the missing using sample mean
            double meanVal = 0;
            // The mean uses only positive periods, so rows not covered by any frame do not pull it
            // down.
            double meanValCnt = 0;
            var dataCnt = this.nxIMU_DataItemList.Count;
            for (int i = 0; i < dataCnt; i++)
            {
                double v = this.nxIMU_DataItemList[i].samplePeriod;

                if (v > 0)
                {
                    meanVal += v;
                    meanValCnt++;
                }
            }
            // With no positive period, 0.0 / 0.0 gives NaN in double arithmetic, and every zero
            // row below receives NaN.
            double newMeanValue = meanVal / meanValCnt;
            var altTestZeroRowIndx = new List<int>();
            for (int i = 0; i < dataCnt; i++)
            {
                double v = this.nxIMU_DataItemList[i].samplePeriod;

                // Only rows whose period is exactly 0 are filled: rows before the second sync
                // record's window, rows of zero-count frames, and any rows no frame reached.
                if (v == 0)
                {
                    nxIMU_DataItemList[i].samplePeriod = newMeanValue;
                    // Records which rows received the mean instead of a measured period.
                    altTestZeroRowIndx.Add(i);
                }
            }
        }
        /// <summary>
        /// uses header: hdr.record->row3 contains timestamp.
        /// builds list of NX_N_FIFO_BUFFER_PARAMETERS
        /// </summary>
        private void DEP_NXN_Build_N_FIFO_BUFFER_Data()
        {
            // build time tags: offset, delta
            int FIXED_amTion_FrameMultiple = 1;

            // Variant that walks rows forward from a running position instead of deriving them
            // from tsSampleCount, and measures a period only for frames of exactly 50 samples.
            int timeTagTotal = nxIMU_TimeStamp_SYNC_MsgList.Count;
            int frames = timeTagTotal / FIXED_amTion_FrameMultiple;
            // for calculations
            double secTimeToMicrosec_Factor = 1000000.0;
            // The starting value 50 is replaced by each frame's own sample count before use.
            double picSec = FIXED_amTion_FrameMultiple * 50.0;
            int currentRow = 0;
            int curImuSample = 0;
            NX_IMU_ISR_TS_SYNC_TEMP_MSG curBase = null;

            // first row taken from the first sample count
            int oldRow = nxIMU_TimeStamp_SYNC_MsgList[0].nxn_FIFO_SampleCount;
            int index = 0;

            // calculate the deltas
            for (int i = 0; i < frames; i++)
            {
                index = i * FIXED_amTion_FrameMultiple;
                curBase = nxIMU_TimeStamp_SYNC_MsgList[index];
                // Only full 50-sample frames get a measured period; every other frame writes 0.0
                // into its rows, which the mean pass below then replaces.
                if (curBase.nxn_FIFO_SampleCount == 50)
                {
                    double microSecIndexDiff =
                        curBase.espMicroS - nxIMU_TimeStamp_SYNC_MsgList[index - FIXED_amTion_FrameMultiple].espMicroS;
                    picSec = (double)curBase.nxn_FIFO_SampleCount;
                    microSecIndexDiff /= secTimeToMicrosec_Factor;
                    microSecIndexDiff /= picSec;

                    // The frame's rows are the next nxn_FIFO_SampleCount rows after the running
                    // position: oldRow 50 with 50 samples covers rows 50 to 99, and oldRow ends at
                    // 100 for the next frame.
                    curImuSample = (int)(oldRow + curBase.nxn_FIFO_SampleCount);

                    for (; oldRow < curImuSample; oldRow += 1)
                    {
                        if (oldRow < nxIMU_DataItemList.Count)
                            nxIMU_DataItemList[oldRow].samplePeriod = microSecIndexDiff;
                    }
                }
                else
                {
                    double microSecIndexDiff = 0.0;

                    picSec = (double)curBase.nxn_FIFO_SampleCount;

                    // A frame of any other size still advances the running position by its own
                    // count, so later frames stay aligned with the data rows.
                    curImuSample = (int)(oldRow + curBase.nxn_FIFO_SampleCount);

                    for (; oldRow < curImuSample; oldRow += 1)
                    {
                        if (oldRow < nxIMU_DataItemList.Count)
                            nxIMU_DataItemList[oldRow].samplePeriod = microSecIndexDiff;
                    }
                }
            }
            // zero out the missing using sample mean
            double meanVal = 0;
            double meanValCnt = 0;
            // Same fill as the method above: average of all positive periods, written into every
            // row that is exactly 0.
            for (int i = 0; i < nxIMU_DataItemList.Count; i++)
            {
                double v = this.nxIMU_DataItemList[i].samplePeriod;

                if (v > 0)
                {
                    meanVal += v;
                    meanValCnt++;
                }
            }
            double newMeanValue = meanVal / meanValCnt;
            var altTestZeroRowIndx = new List<int>();
            for (int i = 0; i < this.nxIMU_DataItemList.Count; i++)
            {
                double v = this.nxIMU_DataItemList[i].samplePeriod;

                if (v == 0)
                {
                    nxIMU_DataItemList[i].samplePeriod = newMeanValue;
                    altTestZeroRowIndx.Add(i);
                }
            }
        }

        /// <summary>
        /// original sample period build - fixed 50 samples per FIFO frame,
        /// data rows located from the time stamp row numbers
        /// </summary>
        private void OrigininalBuild_N_FIFO_BUFFER_Data()
        {
            // build time tags: offset, delta
            int FIXED_amTion_FrameMultiple = 1;

            // Variant that assumes exactly 50 samples per sync record and finds rows from tsRow,
            // ignoring the recorded sample counts.
            int timeTagTotal = nxIMU_TimeStamp_SYNC_MsgList.Count;
            int frames = timeTagTotal / FIXED_amTion_FrameMultiple;
            // for calculations
            double secTimeToMicrosec_Factor = 1000000.0;
            // With a frame multiple of 1, every period is divided by a fixed 50 samples.
            double picSec = FIXED_amTion_FrameMultiple * 50.0;
            int startRow = 0;
            int endRow = 0;
            int index = 0;

            // calculate the deltas
            for (int i = 1; i < frames; i++)
            {
                index = i * FIXED_amTion_FrameMultiple;
                double microSecIndexDiff = nxIMU_TimeStamp_SYNC_MsgList[index].espMicroS -
                    nxIMU_TimeStamp_SYNC_MsgList[index - FIXED_amTion_FrameMultiple].espMicroS;
                microSecIndexDiff /= secTimeToMicrosec_Factor;
                microSecIndexDiff /= picSec;

                // Row range comes from the tsRow numbers: tsRow 2 and 3 give rows 100 to 149. This
                // depends on tsRow being consecutive and each record covering exactly 50 data
                // rows.
                startRow = (int)nxIMU_TimeStamp_SYNC_MsgList[index - FIXED_amTion_FrameMultiple].tsRow * 50;
                endRow = (int)nxIMU_TimeStamp_SYNC_MsgList[index].tsRow * 50;
                for (int row = startRow; row < endRow; row++)
                {
                    if (row < nxIMU_DataItemList.Count)
                        nxIMU_DataItemList[row].samplePeriod = microSecIndexDiff;
                }
            }

            // first frame has no previous time tag - copy the next frame's period
            double firstPeriod = nxIMU_DataItemList[50].samplePeriod;
            for (int row = 0; row < 50; row++)
            {
                nxIMU_DataItemList[row].samplePeriod = firstPeriod;
            }
        }

        /// <summary>
        /// uses original NAV PVT - NAV TIM code  - custom repackage
        /// dB query to MSG for NX_MSG_TMS_REF msgs
        /// MSG_gnssTimeStampMsg is alloc within dB call
        /// the dB must be closed when done !!!
        /// </summary>
        /// <returns>number of TMS messages in the dB</returns> 
        private int nxBuild_GNSS_TimeStamp_List()
        {
            // Returns the database's TMS message count, not the size of the list built here; the
            // two differ when records of other types are skipped or marks are later removed. With
            // zero messages the method returns 0 before the list field is replaced.
            int tsTotal = nxDBFile_Session1.nxGet_TMS_Msg_Count();
            if (tsTotal == 0)
                return 0;   // no IMU TS data to process

            nxGNSS_TimeStamp_SYNC_MsgList = new List<NX_MSG_TMS_REF>();

            for (int i = 0; i < tsTotal; i++)
            {
                NX_MSG_BASE tmpSYNC_MsgBase = nxDBFile_Session1.nxGet_TMS_Msg_Item(i);
                // Only TMS reference messages are kept; anything else returned by the TMS query is
                // skipped.
                if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_MSG_TMS_REF)
                {
                    NX_MSG_TMS_REF tmpMSG = tmpSYNC_MsgBase as NX_MSG_TMS_REF;
                    nxGNSS_TimeStamp_SYNC_MsgList.Add(tmpMSG);
                }
            }

            //
            //  calculate the differences for TOW and ESP-PPS-micros 
            for (int i = 1; i < nxGNSS_TimeStamp_SYNC_MsgList.Count; i++)
            {
                // Differences are taken against the previous mark; mark 0 keeps its own values.
                // The uint casts make a decrease appear as a large positive value, which the
                // rollover pass below corrects for TOW.
                nxGNSS_TimeStamp_SYNC_MsgList[i].ts_TOW_Diff =
                    (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsUBX_TOW_ZeroRef);
                nxGNSS_TimeStamp_SYNC_MsgList[i].ts_PPS_Diff =
                    (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsESP_PPS_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsESP_PPS_ZeroRef);
            }

            // handle the TOW roll-over wrap at 604800000 mSec
            if (NX_GetGNSS_TOW_RollOver_Status())
            {
                // A mark counts as wrapped when the previous TOW is above 604000000 and the
                // current one is below it. Because prevTOW takes the shifted value, later marks
                // keep being shifted as long as the shifted value stays above the threshold. PPS
                // differences are not touched.
                uint maxTOW = 604000000;
                uint prevTOW = nxGNSS_TimeStamp_SYNC_MsgList[0].tsUBX_TOW_ZeroRef;
                uint currTOW = 0;
                // This pass updates the stored TOW values and the difference of each entry it
                // shifts.
                for (int i = 1; i < nxGNSS_TimeStamp_SYNC_MsgList.Count; i++)
                {
                    currTOW = nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef;
                    if (prevTOW > maxTOW && currTOW < maxTOW)
                    {
                        nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef += UBX_GNSS_TOW_ROLLOVER_VALUE;
                        nxGNSS_TimeStamp_SYNC_MsgList[i].ts_TOW_Diff =
                            (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsUBX_TOW_ZeroRef);
                        prevTOW = nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef;
                    }
                    else
                    {
                        // Without a wrap, the raw current TOW becomes the reference for the next
                        // comparison.
                        prevTOW = currTOW;
                    }
                }
            }

            // remove TMS messages that do not have the FULLY RESOLVED initial PVT message from ACK of SETTOT
            // removes non ACK'd PPS msgs also
            // returns corrected list
            NX_GNSS_Mark_FullyResolved_VALID_PVT_MSGS();

            return tsTotal;
        }   // END nxBuild_GNSS_TimeStamp_List()

        /// <summary>
        /// removes TMS messages that do not have the FULLY RESOLVED initial PVT message FROM ACK of SETTOT
        /// removes non ACK'd PPS msgs also
        /// </summary>
        private void NX_GNSS_Mark_FullyResolved_VALID_PVT_MSGS()
        {
            // The PVT list is filled through the ref argument by nxPVT_GetList.
            List<NX_MSG_UBX_NAV_PVT> gnssPVT_MsgList = null;

            this.nxPVT_GetList(ref gnssPVT_MsgList);

            // build the TEMP removal list
            nxGNSS_TimeStamp_SYNC_Msg_Removed_List = new List<NX_MSG_TMS_REF>();

            for (int i = 0; i < nxGNSS_TimeStamp_SYNC_MsgList.Count; i++)
            {
                NX_MSG_TMS_REF nxTms = nxGNSS_TimeStamp_SYNC_MsgList[i];
                // Validity is reset for every mark, so a mark kept from an earlier pass must
                // qualify again.
                nxTms.isValidPVTMsg = false;
                // keep PPS msgs ELSE REMOVE
                if (!nxTms.isPPSMsg)
                {
                    nxGNSS_TimeStamp_SYNC_Msg_Removed_List.Add(nxTms);
                    continue;
                }

                try
                {
                    // Picks the first PVT whose TOW is at or after the mark's TOW. With no such
                    // PVT, First throws InvalidOperationException; with a null PVT list, Where
                    // throws ArgumentNullException. Either case lands in the catch, which removes
                    // the mark.
                    var nearestPVT = gnssPVT_MsgList.Where(x => x.TOW >= nxTms.tsUBX_TOW_ZeroRef).First();
                    int xi = gnssPVT_MsgList.IndexOf(nearestPVT);
                    if (nearestPVT != null)
                    {
                        // Bits 0 to 2 of the PVT valid field are tested; a valid value of 7 sets
                        // all three flags.
                        bool fullyResolved = (nearestPVT.valid & (1 << 2)) == (1 << 2);
                        bool validTime = (nearestPVT.valid & (1 << 1)) == (1 << 1);
                        bool validDate = (nearestPVT.valid & (1 << 0)) == (1 << 0);

                        bool cond_tAcc = nearestPVT.tAcc < 1000;     // uint32  mSec
                        bool cond31_no_of_svs_in_nav = nearestPVT.numSV >= 10;

                        // A mark is valid only when the PVT is fully resolved (bit 2) and its time
                        // accuracy tAcc is below 1000.
                        if (fullyResolved && cond_tAcc) nxTms.isValidPVTMsg = true;

                        // At this point the mark is already known to be a PPS mark, so removal
                        // depends only on the PVT check.
                        if (!nxTms.isPPSMsg || !nxTms.isValidPVTMsg)
                        {
                            nxGNSS_TimeStamp_SYNC_Msg_Removed_List.Add(nxTms);
                        }
                    }
                }
                catch (Exception)
                {
                    // remove msg
                    if (!nxTms.isPPSMsg || !nxTms.isValidPVTMsg)
                    {
                        // Any exception while matching leaves isValidPVTMsg false, so the mark is
                        // removed.
                        nxGNSS_TimeStamp_SYNC_Msg_Removed_List.Add(nxTms);
                    }
                }
            }

            // remove the "bogus" TMS and its associated  PPS message
            if (nxGNSS_TimeStamp_SYNC_Msg_Removed_List.Count > 0)
            {
                // Marks are removed after the scan rather than during it, so the index loop above
                // sees the full list.
                foreach (NX_MSG_TMS_REF nxTMS_ToRemove in nxGNSS_TimeStamp_SYNC_Msg_Removed_List)
                {
                    nxGNSS_TimeStamp_SYNC_MsgList.Remove(nxTMS_ToRemove);
                }
                // reset E-PPS and TOW raw to 0 - equiv start (no entry is left when every mark
                // was removed)
                if (nxGNSS_TimeStamp_SYNC_MsgList.Count > 0)
                {
                    // The first surviving mark has no predecessor, so both of its differences are
                    // set to 0.
                    nxGNSS_TimeStamp_SYNC_MsgList[0].ts_PPS_Diff = 0;
                    nxGNSS_TimeStamp_SYNC_MsgList[0].ts_TOW_Diff = 0;
                }

                // recalc TOW and E-PPS
                for (int i = 1; i < nxGNSS_TimeStamp_SYNC_MsgList.Count; i++)
                {
                    // calculate the differences for TOW and ESP-PPS-micros 
                    nxGNSS_TimeStamp_SYNC_MsgList[i].ts_TOW_Diff =
                        (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsUBX_TOW_ZeroRef);
                    // Differences are recomputed across the surviving marks only: with marks A, B
                    // and C where B was removed, C's differences are now taken against A. The TOW
                    // values already shifted by the rollover pass are used as stored.
                    nxGNSS_TimeStamp_SYNC_MsgList[i].ts_PPS_Diff =
                        (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsESP_PPS_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsESP_PPS_ZeroRef);
                }
            } // END remove
        } // END NX_GNSS_Mark_FullyResolved_VALID_PVT_MSGS()

        /// <summary>
        /// uses original NAV PVT - NAV TIM code  - custom repackage
        /// dB query to MSG for NX_MSG_TMS_REF msgs
        /// MSG_gnssTimeStampMsg is alloc within dB call
        /// the dB must be closed when done !!!
        /// </summary>
        /// <returns>number of TMS messages in the dB</returns> 
        private int ORIG_nxBuild_GNSS_TimeStamp_List()
        {
            // Same list build, difference pass and TOW rollover handling as
            // nxBuild_GNSS_TimeStamp_List, but no PVT filtering follows, so every TMS reference
            // message is kept.
            int tsTotal = nxDBFile_Session1.nxGet_TMS_Msg_Count();
            if (tsTotal == 0)
                return 0;   // no IMU TS data to process

            nxGNSS_TimeStamp_SYNC_MsgList = new List<NX_MSG_TMS_REF>();

            for (int i = 0; i < tsTotal; i++)
            {
                NX_MSG_BASE tmpSYNC_MsgBase = nxDBFile_Session1.nxGet_TMS_Msg_Item(i);
                if (tmpSYNC_MsgBase.nxMsgType == enNautilusMsgType.NAX9_MSG_TMS_REF)
                {
                    NX_MSG_TMS_REF tmpMSG = tmpSYNC_MsgBase as NX_MSG_TMS_REF;
                    nxGNSS_TimeStamp_SYNC_MsgList.Add(tmpMSG);
                }
            }

            //
            //  calculate the differences for TOW and ESP-PPS-micros 
            for (int i = 1; i < nxGNSS_TimeStamp_SYNC_MsgList.Count; i++)
            {
                nxGNSS_TimeStamp_SYNC_MsgList[i].ts_TOW_Diff =
                    (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsUBX_TOW_ZeroRef);
                nxGNSS_TimeStamp_SYNC_MsgList[i].ts_PPS_Diff =
                    (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsESP_PPS_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsESP_PPS_ZeroRef);
            }

            // handle the TOW roll-over wrap at 604800000 mSec
            if (NX_GetGNSS_TOW_RollOver_Status())
            {
                uint maxTOW = 604000000;
                uint prevTOW = nxGNSS_TimeStamp_SYNC_MsgList[0].tsUBX_TOW_ZeroRef;
                uint currTOW = 0;
                for (int i = 1; i < nxGNSS_TimeStamp_SYNC_MsgList.Count; i++)
                {
                    currTOW = nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef;
                    if (prevTOW > maxTOW && currTOW < maxTOW)
                    {
                        nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef += UBX_GNSS_TOW_ROLLOVER_VALUE;
                        nxGNSS_TimeStamp_SYNC_MsgList[i].ts_TOW_Diff =
                            (uint)(nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef - nxGNSS_TimeStamp_SYNC_MsgList[i - 1].tsUBX_TOW_ZeroRef);
                        prevTOW = nxGNSS_TimeStamp_SYNC_MsgList[i].tsUBX_TOW_ZeroRef;
                    }
                    else
                    {
                        prevTOW = currTOW;
                    }
                }
            }

            // Returns the database message count, not the size of the built list.
            return tsTotal;
        }   // END ORIG_nxBuild_GNSS_TimeStamp_List()
    }
}
