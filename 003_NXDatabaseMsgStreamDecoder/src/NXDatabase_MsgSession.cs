using NS_NXDataBase;
using System;

namespace NXDatabase_MsgStreamDecoder
{
    /// <summary>
    /// Wraps one recorded session: loads its bytes, runs them through the NX framing decoder, then
    /// re-frames the embedded UBX payloads so the GNSS list holds checksum-checked UBX messages.
    /// </summary>
    public class NXDatabase_MsgSession
    {
        public NXDatabase_StreamDecoder_NX nxBSDecoder = null;

        /// <summary>
        /// Kept so the loaded stream stays reachable after decoding; set only by
        /// nxStreamBytesToDecoder.
        /// </summary>
        private MTXSessionByteStreamItem nxByteStreamItem = null;

        /// <summary>
        /// Returns false when the decoder has no firmware version property; value is left as passed
        /// in that case.
        /// </summary>
        public bool nxGet_NXDevice_NX_FIRMWARE_VERSION(ref string value)
        {
            return nxBSDecoder.NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_FIRMWARE_VERSION(ref value);
        }

        public NXDatabase_MsgSession()
        {
            // Creating the decoder here means nxGet_ErrorMessage and the count getters can be
            // called before any session is loaded.
            nxBSDecoder = new NXDatabase_StreamDecoder_NX();
            return;
        }

        /// <summary>
        /// Returns false only when an exception is caught; a null stream item still returns true
        /// with nothing decoded, so check the message counts too.
        /// </summary>
        public bool nxGet_SessionData(string nxDbFilePath)
        {
            try
            {
                MTXSessionByteStreamItem nxStreamItem = null;

                if(string.Equals(System.IO.Path.GetExtension(nxDbFilePath), ".ubx", StringComparison.OrdinalIgnoreCase))
                {
                    using (System.IO.FileStream inS = new System.IO.FileStream(nxDbFilePath, System.IO.FileMode.Open))
                    {
                        nxStreamItem = new MTXSessionByteStreamItem();
                        // The (int) cast limits raw logs to files under 2 GB.
                        nxStreamItem.ByteStream = new byte[(int)inS.Length];
                        // A single Read call is assumed to fill the whole buffer.
                        inS.Read(nxStreamItem.ByteStream,0,(int)inS.Length);
                    }
                }
                else
                {
                    MTXSessionByteStream_Table Session_ByteStream_Table = new MTXSessionByteStream_Table(nxDbFilePath);
                    nxStreamItem = Session_ByteStream_Table.GetByteStreamItem();
                }
                
                if (nxStreamItem != null)
                {
                    nxStreamBytesToDecoder(nxStreamItem);

                    string strValue = "";
                    bool isOK = nxGet_NXDevice_NX_FIRMWARE_VERSION(ref strValue);
                    if (isOK)
                    {
                        // Any version string without "v0" takes the PVT expansion path, including
                        // strings that carry no version at all.
                        if (strValue.Contains("v0") != true)
                            // Only for version v1.x for case of No_In_Service
                            NXConvert_NX_NAV_PVT_TO_UBX_NAV_PVT();
                    }

                }
            }
            catch (Exception ex)
            {
                // The message goes to the decoder so callers read it back through
                // nxGet_ErrorMessage.
                nxBSDecoder.nxSet_ErrorMessage("nxGet_SessionData() Exception Error: " + ex.Message);
                return false;
            }

            return true;
        }

        public string nxGet_ErrorMessage()
        {
            return nxBSDecoder.nxGet_ErrorMessage();
        }

        /// <summary>
        /// Returns IMU Msg Count
        /// </summary>
        /// <returns></returns>
        public int nxGet_IMU_Msg_Count()
        {
            return nxBSDecoder.nxGet_IMU_Msg_Count();
        }

        /// <summary>
        /// Returns GNSS Msg Count. Careful
        /// </summary>
        /// <returns>GNSS Message count</returns>
        public int nxGet_GNSS_Msg_Count()
        {
            // Counts the re-framed UBX list that nxStreamBytesToDecoder assigns back, not the raw
            // NX GNSS packets.
            return nxBSDecoder.nxGet_UBX_GNSS_Msg_Count();
        }

        /// <summary>
        /// Return IMU MSg Item
        /// </summary>
        /// <param name="idx">IMU msg index</param>
        /// <returns>IMU Msg item</returns>
        public NX_MSG_BASE nxGet_IMUMsg_Item(int idx)
        {
            return nxBSDecoder.nxGet_IMUMsg_Item(idx);
        }

        /// <summary>
        /// Returns GNSS Msg Item
        /// </summary>
        /// <param name="idx">GNSS Msg Item</param>
        /// <returns>GNSS Msg Item</returns>
        public NX_MSG_BASE nxGet_GNSSMsg_Item(int idx)
        {
            return nxBSDecoder.nxGet_GNSSMsg_Item(idx);
        }

        /// <summary>
        /// Returns TMS Mag Count
        /// </summary>
        /// <returns>TMS Mag Count</returns>
        public int nxGet_TMS_Msg_Count()
        {
            return nxBSDecoder.nxGet_TMS_Msg_Count();
        }

        /// <summary>
        /// Returns TMS Msg Item
        /// </summary>
        /// <param name="idx">TMS Msg Index</param>
        /// <returns>TMS Msg Item</returns>
        public NX_MSG_BASE nxGet_TMS_Msg_Item(int idx)
        {
            return nxBSDecoder.nxGet_TMS_Msg_Item(idx);
        }

        /// <summary>
        /// Return IMU Time Sync Count
        /// </summary>
        /// <returns>IMU Time Sync Count</returns>
        public int nxGet_IMU_TS_SYNC_Msg_Count()
        {
            return nxBSDecoder.nxGet_NX_IMU_SYNC_Msg_Count();
        }

        /// <summary>
        /// Return IMU Time Sync Msg Item
        /// </summary>
        /// <param name="idx">IMU Time Sync Msg index</param>
        /// <returns>IMU Time Sync Msg Item</returns>
        public NX_MSG_BASE nxGet_NX_IMU_TS_SYNC_Msg_Item(int idx)
        {
            return nxBSDecoder.nxGet_IMU_SYNC_Msg_Item(idx);
        }

        // Pvt list
        private System.Collections.Generic.List<NX_NAV_PVT_DATA_ITEM> nxNavPvtList = null;

        /// <summary>
        /// Find NX_NAV_PVT_Data_Item
        /// </summary>
        /// <param name="nxpvt"></param>
        /// <param name="startIndex"></param>
        /// <param name="atIndex"></param>
        /// <returns></returns>
        private bool NXFind_NXNavPvtItem_WithValues(NX_MSG_UBX_NAV_PVT nxpvt, int startIndex, ref int atIndex)
        {
            // Linear search from startIndex; a match needs lat, lon and gSpeed to be equal
            // exactly.
            for (int j = startIndex; j < nxNavPvtList.Count; j++)
            {
                if (nxNavPvtList[j].lat == nxpvt.bxMsg.lat && nxNavPvtList[j].lon == nxpvt.bxMsg.lon && nxNavPvtList[j].gSpeed == nxpvt.bxMsg.gSpeed)
                {
                    atIndex = j;
                    return true;
                }
            }

            // -1 marks no match; callers must test the return value before using atIndex.
            atIndex = -1;
            return false;
        }

        /// <summary>
        /// Separate 
        /// </summary>
        private void NXConvert_NX_NAV_PVT_TO_UBX_NAV_PVT()
        {

            // Fist get NavPvtList
            nxNavPvtList = new System.Collections.Generic.List<NX_NAV_PVT_DATA_ITEM>();
            // Fills nxNavPvtList from the decoder; the result flag is not checked, so an empty
            // list just yields no matches.
            nxBSDecoder.NX_GetList_NXNavPvtDataItems(ref nxNavPvtList);

            System.Collections.Generic.List<NX_MSG_BASE> PvtList_NAV_PVT = new System.Collections.Generic.List<NX_MSG_BASE>();

            // get Pvt list and count.
            int nGnssMsgCnt = nxGet_GNSS_Msg_Count();

            // Advanced past each match, so every PVT search starts after the item last matched.
            int nxNavPvtDataItemIdx = 0;
            // Count PVT's
            for (int i = 0; i < nGnssMsgCnt; i++)
            {
                NX_MSG_BASE gnssMsg = nxGet_GNSSMsg_Item(i);
                // Each matched NAV-PVT is expanded into up to 60 entries taken from consecutive
                // data items; an unmatched NAV-PVT and any other message are copied unchanged.
                if (gnssMsg.nxMsgType == enNautilusMsgType.UBX_NAV_PVT)
                {
                    NX_MSG_UBX_NAV_PVT nxpvt = (NX_MSG_UBX_NAV_PVT)(gnssMsg);

                    int newDataIdx = 0;
                    if (NXFind_NXNavPvtItem_WithValues(nxpvt, nxNavPvtDataItemIdx, ref newDataIdx))
                    {
                        nxNavPvtDataItemIdx = newDataIdx + 1;
                        // Build 60 Messages 1 for each 20 ms
                        for (int x = 0; x < 60; x++)
                        {
                            // check if it ok
                            if (newDataIdx + x >= nxNavPvtList.Count)
                                break;

                            NX_NAV_PVT_DATA_ITEM nxnavpvt = nxNavPvtList[newDataIdx + x];
                            // Add as a  NX_MSG_UBX_NAV_PVT Message
                            NX_MSG_STRUCT_UBX_NAV_PVT pvtStruct = new NX_MSG_STRUCT_UBX_NAV_PVT();
                            // Time of week is the PVT's TOW plus the item's millisecond offset,
                            // e.g. 1000 + 40 gives 1040.
                            pvtStruct.iTOW = nxpvt.TOW + nxnavpvt.modulusITOW;
                            pvtStruct.lat = nxnavpvt.lat;
                            pvtStruct.lon = nxnavpvt.lon;
                            pvtStruct.gSpeed = nxnavpvt.gSpeed;

                            pvtStruct.day = nxpvt.day;
                            pvtStruct.mon = nxpvt.mon;
                            pvtStruct.year = nxpvt.year;
                            pvtStruct.hour = nxpvt.hour;
                            pvtStruct.min = nxpvt.min;
                            // Seconds come only from the offset, e.g. an offset of 2340 ms gives
                            // sec 2.
                            pvtStruct.sec = (byte)(nxnavpvt.modulusITOW / 1000);

                            // valid and flags are built from flag1 bits: bit 0 into flags, bits 1
                            // and 2 into valid, bit 3 into fixType, upper nibble into numSV.
                            pvtStruct.valid = 0x00;
                            // b68--> b65
                            pvtStruct.numSV = (byte)((nxnavpvt.flag1 >> 4));
                            // flags
                            pvtStruct.flags |= (byte)((nxnavpvt.flag1 & 0x01));
                            // valid
                            pvtStruct.valid |= (byte)((nxnavpvt.flag1 & 0x02));
                            pvtStruct.valid |= (byte)((nxnavpvt.flag1 & 0x04));
                            // fixType
                            pvtStruct.fixType = (nxnavpvt.flag1 & 0x08) == 0x08 ? (byte)3 : (byte)0;
                            // Convert back to NX_MSG_UBX_MSG_NAV_PVT
                            NX_MSG_UBX_NAV_PVT nxpvt_new = new NX_MSG_UBX_NAV_PVT(pvtStruct);
                            // Add it to PvtList
                            PvtList_NAV_PVT.Add(nxpvt_new);
                        }
                    }
                    else
                        PvtList_NAV_PVT.Add(gnssMsg);
                }
                else
                {
                    PvtList_NAV_PVT.Add(gnssMsg);
                }
            }
            nxBSDecoder.nx_UBX_GNSS_MsgList = PvtList_NAV_PVT;
        }

        /// <summary>
        /// Set Stream Bytes to NXDatabase_StreamDecoder_Base
        /// </summary>
        /// <param name="_nx_byte_stream_item">MTX Session Byte Stream Item</param>
        private void nxStreamBytesToDecoder(MTXSessionByteStreamItem _nx_byte_stream_item)
        {
            nxByteStreamItem = _nx_byte_stream_item;
            // The total stream length is both the buffer size and the write index, so the producer
            // sees every byte as already received.
            int AllocBuffSizeOK = (int)nxByteStreamItem.StreamByteCount;

            // Allocate Rx
            nxBSDecoder.SerialPortRXBufferCreate(AllocBuffSizeOK);
            nxBSDecoder.dataNMEAMsgs_Rx = nxByteStreamItem.ByteStream;
            nxBSDecoder.idxRxSerialPort = AllocBuffSizeOK;
            // Gives the decoder tasks time to start before the completion flag is raised.
            System.Threading.Thread.Sleep(100);
            // Set Source Complete
            nxBSDecoder.isDataSourceComplete = true;

            // Wait for all things complete
            while (nxBSDecoder.isConsumerTaskComplete == false) { }
            int nxGNSSPacketsCount = nxBSDecoder.nxGet_NX_GNSS_Msg_Count();
            // Create UBX decoder buffer
            NXDatabase_MsgStreamDecoder_UBX _UBX_Decoder = new NXDatabase_MsgStreamDecoder_UBX();
            _UBX_Decoder.SerialPortRXBufferCreate(AllocBuffSizeOK);
            _UBX_Decoder.idxRxSerialPort = 0;

            if (nxGNSSPacketsCount > 0)
            {
                for (int i = 0; i < nxGNSSPacketsCount; i++)
                {
                    NX_MSG_BASE nxMsgI = nxBSDecoder.nxGet_NX_GNSSMsg_Item(i);
                    //fix ubx payload true byte stream
                    for (int k = 6; k < 510; k++)
                    {
                        _UBX_Decoder.dataNMEAMsgs_Rx[_UBX_Decoder.idxRxSerialPort] = ((NX_MSG_GNSS_GNSS)(nxMsgI)).msgBytes[k];
                        // Holds back while the next write would land on the producer's read index,
                        // so the ring buffer does not overrun unread data.
                        while (_UBX_Decoder.idxRxSerialPort + 1 == _UBX_Decoder.idxProducer)
                            System.Threading.Thread.Sleep(20);
                        _UBX_Decoder.idxRxSerialPort++;
                        // Wraps at RXBUF_MAX so the UBX buffer works as a ring.
                        if (_UBX_Decoder.idxRxSerialPort >= _UBX_Decoder.RXBUF_MAX)
                            _UBX_Decoder.idxRxSerialPort = 0;
                    }
                }
                // Set Source Complete
                _UBX_Decoder.isDataSourceComplete = true;

                // Wait for all things complete
                while (_UBX_Decoder.isConsumerTaskComplete == false) { }

                // Assign back new list to session
                nxBSDecoder.nx_UBX_GNSS_MsgList = _UBX_Decoder.nx_UBX_GNSS_MsgList;
            }
            else
                // No packets (a raw .ubx log): end the UBX decoder's tasks, which would spin on
                // for ever.
                _UBX_Decoder.isDataSourceComplete = true;
        }
    }
}
