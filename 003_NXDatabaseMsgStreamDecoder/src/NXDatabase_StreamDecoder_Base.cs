// Frame mapping: the one description of the frames in a session byte stream. Everything that reads
// or writes frames (the decoders here, the recording stand-in in stubs/NXDeviceStandIn) keeps to it.
//
// Every frame: [0] 0xB5, [1] 0x6E (NX frame) or 0x62 (UBX frame), [2] class, [3] ID,
// [4..5] payload length (little-endian), [6..] payload, then CK_A, CK_B (8-bit Fletcher sums over
// bytes 2 .. 5+length, as in UBX). Length of a frame = payload + 8. All numbers little-endian.
//
// UBX frames (0x62), put in the UBX GNSS list in stream order:
//   01/07  NAV-PVT   92 bytes, the standard payload (iTOW U4 ms, year U2, month..sec U1, valid X1,
//                    tAcc U4, nano I4, fixType U1, flags X1, flags2 X1, numSV U1, lon I4, lat I4
//                    (1e-7 deg), height I4, hMSL I4, hAcc U4, vAcc U4, velN/E/D I4, gSpeed I4 (mm/s),
//                    headMot I4 (1e-5 deg), sAcc U4, headAcc U4, pDOP U2 (0.01), 6 reserved,
//                    headVeh I4, magDec I2, magAcc U2) -> NX_MSG_UBX_NAV_PVT
//   01/04  NAV-DOP   18 bytes (iTOW U4, gDOP, pDOP, tDOP, vDOP, hDOP, nDOP, eDOP U2 0.01)
//                    -> NX_MSG_UBX_NAV_DOP
//   05/01, 05/00     ACK-ACK / ACK-NAK, 2 bytes -> NX_MSG_UBX_ACK
// NX frames (0x6E), told apart by ID (the class the device writes is given first):
//   A1/D3  GNSS packet 504 bytes: a chunk of the receiver's UBX byte stream (frames may run over
//          into the next packet; unused tail bytes are 0). D4 and AF are the same.
//          -> NX_MSG_GNSS_GNSS (whole 512-byte frame), NX GNSS packet list
//   A1/D5  IMU FIFO 480 bytes: 40 samples of accX, accY, accZ, gyrX, gyrY, gyrZ I2 (raw counts)
//          -> NX_MSG_NX_IMU_FIFO_ACC_GYR, IMU FIFO list
//   A1/D6  IMU FIFO with time stamp 490 bytes: device ms U4, device us U4, sample count U2, then
//          40 samples as D5 -> NX_MSG_NX_IMU_FIFO_ACC_GYR_TIMESTAMP, IMU FIFO list
//   A1/21  IMU sync 16 bytes: GNSS TOW U4 ms, device ms U4, device us U4, total IMU samples U4
//          -> NX_IMU_ISR_TS_SYNC_MSG, IMU sync list
//   A1/23  IMU sync with temperature 17 bytes: as 21, then temperature U1 (deg C)
//          -> NX_IMU_ISR_TS_SYNC_TEMP_MSG, IMU sync list
//   A1/24  IMU sync RTM 8 bytes: device us U4, total IMU samples U4
//          -> NX_IMU_ISR_TS_SYNC_RTM_MSG, IMU sync list
//   A1/25  IMU sync ms/us 12 bytes: device ms U4, device us U4, total IMU samples U4
//          -> NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_MSG, IMU sync list
//          (total IMU samples counts every sample written up to and including the last sample
//          of the FIFO frame the sync follows; device ms/us are that sample's time)
//   BF/BF  TMS reference 16 bytes: GNSS TOW U4 ms of the PPS, device ms U4 at the PPS, device us U4,
//          flags U1 (bit 0: the mark is a PPS), 3 reserved -> NX_MSG_TMS_REF, TMS list
//   DF/C0  NAV-PVT data 360 bytes: 24 items of lat I4, lon I4, gSpeed I4, modulusITOW U2 (ms after
//          the NAV-PVT's iTOW), flag1 U1 (bit 0 fix OK, bits 1-2 valid, bit 3 3D fix, bits 4-7
//          numSV) -> NX_NAV_PVT_DATA_ITEM list
//   CF/12  session properties, length from the header: ASCII "NAME=VALUE" entries separated by
//          '\n' (0 bytes ignored); names NX_FIRMWARE_VERSION, NX_IMU_ACC_SCALE_G,
//          NX_IMU_GYR_SCALE_DPS -> session property table
//   01/07  NX NAV PPS time stamp, 92 bytes -> NX_MSG_NX_NAV_PPS_TS, UBX GNSS list
// Any other frame is passed over, and so is a frame queued with isCheckSumError.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace NXDatabase_MsgStreamDecoder
{
    /// <summary>
    /// Holds the receive buffer, the producer/consumer tasks and the message lists shared by the
    /// NX and UBX stream decoders. The producer (in the derived class) frames bytes into
    /// bcUBX_MessageList; the consumer here turns the frames into messages.
    /// </summary>
    public class NXDatabase_StreamDecoder_Base
    {
        public int RXBUF_MAX = 0;
        public volatile byte[] dataNMEAMsgs_Rx = null;
        public volatile int idxProducer = 0;
        public volatile int idxRxSerialPort = 0;
        public volatile bool isDataSourceComplete = false;
        public volatile bool isConsumerTaskComplete = false;

        protected Task taskProducer = null;
        protected Task taskConsumer = null;
        protected BlockingCollection<NX_Message_Item> bcUBX_MessageList = new BlockingCollection<NX_Message_Item>();
        protected enByteSearchType msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
        protected List<byte> msgByteList = new List<byte>();
        protected byte currentMsgID = 0x00;
        /// <summary>
        /// Debug sink for values watched in the producers.
        /// </summary>
        protected long val = 0;

        public List<NX_MSG_BASE> nx_UBX_GNSS_MsgList { get; set; } = new List<NX_MSG_BASE>();
        private List<NX_MSG_BASE> nx_NX_GNSS_MsgList = new List<NX_MSG_BASE>();
        private List<NX_MSG_BASE> nx_IMU_MsgList = new List<NX_MSG_BASE>();
        private List<NX_MSG_BASE> nx_IMU_SYNC_MsgList = new List<NX_MSG_BASE>();
        private List<NX_MSG_BASE> nx_TMS_MsgList = new List<NX_MSG_BASE>();
        private List<NX_NAV_PVT_DATA_ITEM> nx_NAV_PVT_DataItemList = new List<NX_NAV_PVT_DATA_ITEM>();
        private Dictionary<string, string> nx_SessionPropertyList = new Dictionary<string, string>();

        private string nxErrorMessage = "";

        public NXDatabase_StreamDecoder_Base()
        {
        }

        /// <summary>
        /// Starts the producer and consumer; each decoder starts its own producer.
        /// </summary>
        public virtual void StartTasks()
        {
        }

        /// <summary>
        /// Allocates an empty receive buffer of rxBufferSize bytes, resets the indexes, the byte
        /// search and the lists, and starts the tasks. They run until isDataSourceComplete is set
        /// and every byte up to idxRxSerialPort is read; isConsumerTaskComplete is set last.
        /// </summary>
        public void SerialPortRXBufferCreate(int rxBufferSize)
        {
            dataNMEAMsgs_Rx = new byte[rxBufferSize];
            RXBUF_MAX = rxBufferSize;
            idxProducer = 0;
            idxRxSerialPort = 0;
            isDataSourceComplete = false;
            isConsumerTaskComplete = false;
            msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
            msgByteList = new List<byte>();
            currentMsgID = 0x00;
            nx_UBX_GNSS_MsgList = new List<NX_MSG_BASE>();
            nx_NX_GNSS_MsgList = new List<NX_MSG_BASE>();
            nx_IMU_MsgList = new List<NX_MSG_BASE>();
            nx_IMU_SYNC_MsgList = new List<NX_MSG_BASE>();
            nx_TMS_MsgList = new List<NX_MSG_BASE>();
            nx_NAV_PVT_DataItemList = new List<NX_NAV_PVT_DATA_ITEM>();
            nx_SessionPropertyList = new Dictionary<string, string>();
            BlockingCollection<NX_Message_Item> bc = new BlockingCollection<NX_Message_Item>();
            bcUBX_MessageList = bc;

            StartTasks();

            // A producer that throws never completes adding; complete it here so the consumer,
            // and so the caller waiting on isConsumerTaskComplete, still finish.
            if (taskProducer != null)
                taskProducer.ContinueWith(t =>
                {
                    nxSet_ErrorMessage("Producer Exception Error: " + t.Exception.InnerException.Message);
                    bc.CompleteAdding();
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Consumer: sorts the queued frames into the message lists (see the frame mapping at the
        /// top of this file), in queue order.
        /// </summary>
        protected void mxConsumerTask_UBX_MessageList()
        {
            try
            {
                foreach (NX_Message_Item item in bcUBX_MessageList.GetConsumingEnumerable())
                {
                    if (item.isCheckSumError)
                        continue;
                    nxAdd_Message(item.msgBytes);
                }
            }
            catch (Exception ex)
            {
                nxSet_ErrorMessage("mxConsumerTask_UBX_MessageList() Exception Error: " + ex.Message);
            }
            finally
            {
                isConsumerTaskComplete = true;
            }
        }

        private void nxAdd_Message(byte[] msgBytes)
        {
            if (msgBytes.Length < 8)
                return;
            byte msgClass = msgBytes[2];
            byte msgID = msgBytes[3];

            if (msgBytes[1] == 0x62)
            {
                if (msgClass == 0x01 && msgID == 0x07 && msgBytes.Length == 100)
                    nx_UBX_GNSS_MsgList.Add(new NX_MSG_UBX_NAV_PVT(Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ByteArrayToObject(msgBytes)));
                else if (msgClass == 0x01 && msgID == 0x04 && msgBytes.Length == 26)
                    nx_UBX_GNSS_MsgList.Add(new NX_MSG_UBX_NAV_DOP(msgBytes));
                else if (msgClass == 0x05 && (msgID == 0x01 || msgID == 0x00))
                    nx_UBX_GNSS_MsgList.Add(new NX_MSG_UBX_ACK());
                return;
            }

            if (msgBytes[1] != 0x6E)
                return;

            ulong ubxHdr = 0;
            for (int i = 5; i >= 0; i--)
                ubxHdr = (ubxHdr << 8) | msgBytes[i];
            ushort chk_sum = BitConverter.ToUInt16(msgBytes, msgBytes.Length - 2);

            switch (msgID)
            {
                case 0xD3:
                case 0xD4:
                case 0xAF:
                    nx_NX_GNSS_MsgList.Add(new NX_MSG_GNSS_GNSS(msgBytes));
                    break;
                case 0xD5:
                    nx_IMU_MsgList.Add(new NX_MSG_NX_IMU_FIFO_ACC_GYR(msgBytes));
                    break;
                case 0xD6:
                    nx_IMU_MsgList.Add(new NX_MSG_NX_IMU_FIFO_ACC_GYR_TIMESTAMP(msgBytes));
                    break;
                case 0x21:
                    nx_IMU_SYNC_MsgList.Add(new NX_IMU_ISR_TS_SYNC_MSG(new NX_IMU_ISR_TS_SYNC_STRUCT()
                    {
                        ubxHdr = ubxHdr,
                        tsUBX_TOW = BitConverter.ToUInt32(msgBytes, 6),
                        tsESP_ISR_TS_MILLIS = BitConverter.ToUInt32(msgBytes, 10),
                        tsESP_ISR_TS_MICROS = BitConverter.ToUInt32(msgBytes, 14),
                        tsESP_TOTAL_SAMPLE_COUNT = BitConverter.ToUInt32(msgBytes, 18),
                        chk_sum = chk_sum
                    }));
                    break;
                case 0x23:
                    nx_IMU_SYNC_MsgList.Add(new NX_IMU_ISR_TS_SYNC_TEMP_MSG(new NX_IMU_ISR_TS_SYNC_TEMP_STRUCT()
                    {
                        ubxHdr = ubxHdr,
                        tsUBX_TOW = BitConverter.ToUInt32(msgBytes, 6),
                        tsESP_ISR_TS_MILLIS = BitConverter.ToUInt32(msgBytes, 10),
                        tsESP_ISR_TS_MICROS = BitConverter.ToUInt32(msgBytes, 14),
                        tsESP_TOTAL_SAMPLE_COUNT = BitConverter.ToUInt32(msgBytes, 18),
                        TEMP = msgBytes[22],
                        chk_sum = chk_sum
                    }));
                    break;
                case 0x24:
                    nx_IMU_SYNC_MsgList.Add(new NX_IMU_ISR_TS_SYNC_RTM_MSG(new NX_IMU_ISR_TS_SYNC_RTM_STRUCT()
                    {
                        ubxHdr = ubxHdr,
                        tsESP_ISR_TS_MICROS = BitConverter.ToUInt32(msgBytes, 6),
                        tsESP_TOTAL_SAMPLE_COUNT = BitConverter.ToUInt32(msgBytes, 10),
                        chk_sum = chk_sum
                    }));
                    break;
                case 0x25:
                    nx_IMU_SYNC_MsgList.Add(new NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_MSG(new NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_STRUCT()
                    {
                        ubxHdr = ubxHdr,
                        tsESP_ISR_TS_MILLIS = BitConverter.ToUInt32(msgBytes, 6),
                        tsESP_ISR_TS_MICROS = BitConverter.ToUInt32(msgBytes, 10),
                        tsESP_TOTAL_SAMPLE_COUNT = BitConverter.ToUInt32(msgBytes, 14),
                        chk_sum = chk_sum
                    }));
                    break;
                case 0xBF:
                    nx_TMS_MsgList.Add(new NX_MSG_TMS_REF(msgBytes));
                    break;
                case 0xC0:
                    for (int k = 6; k + 15 <= msgBytes.Length - 2; k += 15)
                    {
                        nx_NAV_PVT_DataItemList.Add(new NX_NAV_PVT_DATA_ITEM()
                        {
                            lat = BitConverter.ToInt32(msgBytes, k),
                            lon = BitConverter.ToInt32(msgBytes, k + 4),
                            gSpeed = BitConverter.ToInt32(msgBytes, k + 8),
                            modulusITOW = BitConverter.ToUInt16(msgBytes, k + 12),
                            flag1 = msgBytes[k + 14]
                        });
                    }
                    break;
                case 0x12:
                    string text = Encoding.ASCII.GetString(msgBytes, 6, msgBytes.Length - 8);
                    foreach (string entry in text.Split('\n'))
                    {
                        int idx = entry.IndexOf('=');
                        if (idx > 0)
                            nx_SessionPropertyList[entry.Substring(0, idx)] = entry.Substring(idx + 1).TrimEnd('\0');
                    }
                    break;
                case 0x07:
                    nx_UBX_GNSS_MsgList.Add(new NX_MSG_NX_NAV_PPS_TS());
                    break;
            }
        }

        public void nxSet_ErrorMessage(string errorMessage)
        {
            nxErrorMessage = errorMessage;
        }

        public string nxGet_ErrorMessage()
        {
            return nxErrorMessage;
        }

        public int nxGet_IMU_Msg_Count()
        {
            return nx_IMU_MsgList.Count;
        }

        public NX_MSG_BASE nxGet_IMUMsg_Item(int idx)
        {
            return nx_IMU_MsgList[idx];
        }

        public int nxGet_UBX_GNSS_Msg_Count()
        {
            return nx_UBX_GNSS_MsgList.Count;
        }

        public NX_MSG_BASE nxGet_GNSSMsg_Item(int idx)
        {
            return nx_UBX_GNSS_MsgList[idx];
        }

        public int nxGet_TMS_Msg_Count()
        {
            return nx_TMS_MsgList.Count;
        }

        public NX_MSG_BASE nxGet_TMS_Msg_Item(int idx)
        {
            return nx_TMS_MsgList[idx];
        }

        public int nxGet_NX_IMU_SYNC_Msg_Count()
        {
            return nx_IMU_SYNC_MsgList.Count;
        }

        public NX_MSG_BASE nxGet_IMU_SYNC_Msg_Item(int idx)
        {
            return nx_IMU_SYNC_MsgList[idx];
        }

        public int nxGet_NX_GNSS_Msg_Count()
        {
            return nx_NX_GNSS_MsgList.Count;
        }

        public NX_MSG_BASE nxGet_NX_GNSSMsg_Item(int idx)
        {
            return nx_NX_GNSS_MsgList[idx];
        }

        /// <summary>
        /// Hands out the NAV-PVT data items; false when the stream held none.
        /// </summary>
        public bool NX_GetList_NXNavPvtDataItems(ref List<NX_NAV_PVT_DATA_ITEM> nxNavPvtList)
        {
            nxNavPvtList = nx_NAV_PVT_DataItemList;
            return nxNavPvtList.Count > 0;
        }

        /// <summary>
        /// The session property getters return false, leaving value as passed, when the stream
        /// held no such property.
        /// </summary>
        public bool NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_FIRMWARE_VERSION(ref string value)
        {
            return nxGet_SessionPropertyValue("NX_FIRMWARE_VERSION", ref value);
        }

        public bool NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_IMU_ACC_SCALE_G(ref string value)
        {
            return nxGet_SessionPropertyValue("NX_IMU_ACC_SCALE_G", ref value);
        }

        public bool NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_IMU_GYR_SCALE_DPS(ref string value)
        {
            return nxGet_SessionPropertyValue("NX_IMU_GYR_SCALE_DPS", ref value);
        }

        private bool nxGet_SessionPropertyValue(string name, ref string value)
        {
            string found;
            if (nx_SessionPropertyList.TryGetValue(name, out found) == false)
                return false;
            value = found;
            return true;
        }
    }
}
