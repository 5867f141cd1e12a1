using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NXDatabase_MsgStreamDecoder
{
    // The frame each message is built from, and the layout of its payload, are given once at the top
    // of NXDatabase_StreamDecoder_Base.cs.

    /// <summary>
    /// Message kinds. enNautilusMsgDATA_UBX_NAV_PVT / _UBX_NAV_DOP are the same kinds under the
    /// names older code uses, so they carry their twins' values.
    /// </summary>
    public enum enNautilusMsgType
    {
        UBX_NAV_PVT = 1,
        UBX_NAV_DOP = 2,
        NAX9_MSG_TMS_REF = 5,
        NAX9_ISR_TS_SYNC = 6,
        NAX9_ISR_TS_SYNC_TEMP = 7,
        NAX9_ISR_TS_SYNC_RTM = 8,
        NAX9_ISR_TS_SYNC_MS_US = 9,
        NAX9_MSG_IMU_FIFO_ACC_G = 10,
        NAX9_MSG_IMU_FIFO_ACC_G_TIMESTAMP = 11,
        NAX9_MSG_GNSS_PACKET = 12,

        enNautilusMsgDATA_UBX_NAV_PVT = UBX_NAV_PVT,
        enNautilusMsgDATA_UBX_NAV_DOP = UBX_NAV_DOP,
        enNautilusMsgDATA_NX_NAV_PPS_TS = 3,
        enNautilusMsgDATA_UBX_ACK = 4,
    }

    /// <summary>
    /// Kind of a queued frame; every producer queues UBX.
    /// </summary>
    public enum enMsgType
    {
        UBX,
    }

    /// <summary>
    /// States of the producers' byte search, in frame order.
    /// </summary>
    public enum enByteSearchType
    {
        NX_MSG_SYNC_CHAR_0,
        NX_MSG_SYNC_CHAR_1,
        NX_MSG_CLASS,
        NX_MSG_ID,
        NX_MSG_PAYLOAD_LSB,
        NX_MSG_PAYLOAD_MSB,
        NX_MSG_PAYLOAD,
        CHKSUM1,
        CHKSUM2,
    }

    /// <summary>
    /// One framed item handed from a producer to the consumer; msgBytes is the whole frame.
    /// </summary>
    public class NX_Message_Item
    {
        public enMsgType msgType;
        public bool isCheckSumError;
        public byte[] msgBytes;
    }

    /// <summary>
    /// Base of every decoded message.
    /// </summary>
    public class NX_MSG_BASE
    {
        public enNautilusMsgType nxMsgType;
    }

    /// <summary>
    /// Whole UBX NAV-PVT frame: 6-byte header, the 92-byte payload, 2-byte checksum (100 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NX_MSG_STRUCT_UBX_NAV_PVT
    {
        public byte sync1;
        public byte sync2;
        public byte msgClass;
        public byte msgID;
        public ushort length;
        public uint iTOW;
        public ushort year;
        public byte mon;
        public byte day;
        public byte hour;
        public byte min;
        public byte sec;
        public byte valid;
        public uint tAcc;
        public int nano;
        public byte fixType;
        public byte flags;
        public byte flags2;
        public byte numSV;
        public int lon;
        public int lat;
        public int height;
        public int hMSL;
        public uint hAcc;
        public uint vAcc;
        public int velN;
        public int velE;
        public int velD;
        public int gSpeed;
        public int headMot;
        public uint sAcc;
        public uint headAcc;
        public ushort pDOP;
        public byte reserved1;
        public byte reserved2;
        public byte reserved3;
        public byte reserved4;
        public byte reserved5;
        public byte reserved6;
        public int headVeh;
        public short magDec;
        public ushort magAcc;
        public byte ck_a;
        public byte ck_b;
    }

    /// <summary>
    /// UBX NAV-PVT; the getters read bxMsg as it is now, so changes to bxMsg show at once.
    /// </summary>
    public class NX_MSG_UBX_NAV_PVT : NX_MSG_BASE
    {
        public NX_MSG_STRUCT_UBX_NAV_PVT bxMsg;

        /// <summary>
        /// Time of week in seconds, set by the session after its TOW fixes.
        /// </summary>
        public double dTOW;
        public uint TOW_Diff;
        public int nanoDiff;
        public int msgNo;

        public NX_MSG_UBX_NAV_PVT(NX_MSG_STRUCT_UBX_NAV_PVT _bxMsg)
        {
            nxMsgType = enNautilusMsgType.UBX_NAV_PVT;
            bxMsg = _bxMsg;
        }

        /// <summary>
        /// Time of week in ms (iTOW).
        /// </summary>
        public uint TOW { get { return bxMsg.iTOW; } set { bxMsg.iTOW = value; } }
        /// <summary>
        /// Degrees.
        /// </summary>
        public double Lat { get { return bxMsg.lat * 1e-7; } }
        public double Lon { get { return bxMsg.lon * 1e-7; } }
        /// <summary>
        /// Ground speed in m/s.
        /// </summary>
        public double gSpeed { get { return bxMsg.gSpeed * 0.001; } }
        /// <summary>
        /// Heading of motion in degrees.
        /// </summary>
        public double headMot { get { return bxMsg.headMot * 1e-5; } }
        /// <summary>
        /// Heights in metres.
        /// </summary>
        public double height { get { return bxMsg.height * 0.001; } }
        public double hMSL { get { return bxMsg.hMSL * 0.001; } }
        public double pDOP { get { return bxMsg.pDOP * 0.01; } }
        public byte numSV { get { return bxMsg.numSV; } }
        public byte valid { get { return bxMsg.valid; } }
        public byte fixType { get { return bxMsg.fixType; } }
        public byte flag { get { return bxMsg.flags; } }
        public byte flag2 { get { return bxMsg.flags2; } }
        public uint tAcc { get { return bxMsg.tAcc; } }
        public int nano { get { return bxMsg.nano; } }
        public ushort year { get { return bxMsg.year; } }
        public byte mon { get { return bxMsg.mon; } }
        public byte day { get { return bxMsg.day; } }
        public byte hour { get { return bxMsg.hour; } }
        public byte min { get { return bxMsg.min; } }

        /// <summary>
        /// True when the epoch's UTC date and time are not both valid (valid bits 0 and 1).
        /// </summary>
        public bool IsError { get { return (bxMsg.valid & 0x03) != 0x03; } }
    }

    /// <summary>
    /// UBX NAV-DOP; iTOW in ms, the DOP values scaled by 0.01.
    /// </summary>
    public class NX_MSG_UBX_NAV_DOP : NX_MSG_BASE
    {
        public uint iTOW;
        public double pDOP;
        public double vDOP;
        public double hDOP;

        public NX_MSG_UBX_NAV_DOP(byte[] msgBytes)
        {
            nxMsgType = enNautilusMsgType.UBX_NAV_DOP;
            iTOW = BitConverter.ToUInt32(msgBytes, 6);
            pDOP = BitConverter.ToUInt16(msgBytes, 12) * 0.01;
            vDOP = BitConverter.ToUInt16(msgBytes, 16) * 0.01;
            hDOP = BitConverter.ToUInt16(msgBytes, 18) * 0.01;
        }
    }

    /// <summary>
    /// UBX ACK-ACK / ACK-NAK.
    /// </summary>
    public class NX_MSG_UBX_ACK : NX_MSG_BASE
    {
        public NX_MSG_UBX_ACK()
        {
            nxMsgType = enNautilusMsgType.enNautilusMsgDATA_UBX_ACK;
        }
    }

    /// <summary>
    /// The device's own NAV frame that marks a PPS.
    /// </summary>
    public class NX_MSG_NX_NAV_PPS_TS : NX_MSG_BASE
    {
        public NX_MSG_NX_NAV_PPS_TS()
        {
            nxMsgType = enNautilusMsgType.enNautilusMsgDATA_NX_NAV_PPS_TS;
        }
    }

    /// <summary>
    /// Time mark: the GNSS time of week of a PPS and the device clock (ms) when it came.
    /// </summary>
    public class NX_MSG_TMS_REF : NX_MSG_BASE
    {
        public uint tsUBX_TOW_ZeroRef;
        public uint tsESP_PPS_ZeroRef;
        public uint ts_TOW_Diff;
        public uint ts_PPS_Diff;
        public bool isPPSMsg;
        public bool isValidPVTMsg;

        public NX_MSG_TMS_REF(byte[] msgBytes)
        {
            nxMsgType = enNautilusMsgType.NAX9_MSG_TMS_REF;
            tsUBX_TOW_ZeroRef = BitConverter.ToUInt32(msgBytes, 6);
            tsESP_PPS_ZeroRef = BitConverter.ToUInt32(msgBytes, 10);
            isPPSMsg = (msgBytes[18] & 0x01) == 0x01;
        }
    }

    /// <summary>
    /// IMU time sync with temperature, and the common form the session turns every sync kind into.
    /// ubxHdr holds the 6 header bytes, chk_sum the 2 checksum bytes (little-endian).
    /// </summary>
    public struct NX_IMU_ISR_TS_SYNC_TEMP_STRUCT
    {
        public ulong ubxHdr;
        public uint tsUBX_TOW;
        public uint tsESP_ISR_TS_MILLIS;
        public uint tsESP_ISR_TS_MICROS;
        public uint tsESP_TOTAL_SAMPLE_COUNT;
        public byte TEMP;
        public ushort chk_sum;
    }

    public struct NX_IMU_ISR_TS_SYNC_STRUCT
    {
        public ulong ubxHdr;
        public uint tsUBX_TOW;
        public uint tsESP_ISR_TS_MILLIS;
        public uint tsESP_ISR_TS_MICROS;
        public uint tsESP_TOTAL_SAMPLE_COUNT;
        public ushort chk_sum;
    }

    public struct NX_IMU_ISR_TS_SYNC_RTM_STRUCT
    {
        public ulong ubxHdr;
        public uint tsESP_ISR_TS_MICROS;
        public uint tsESP_TOTAL_SAMPLE_COUNT;
        public ushort chk_sum;
    }

    public struct NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_STRUCT
    {
        public ulong ubxHdr;
        public uint tsESP_ISR_TS_MILLIS;
        public uint tsESP_ISR_TS_MICROS;
        public uint tsESP_TOTAL_SAMPLE_COUNT;
        public ushort chk_sum;
    }

    public class NX_IMU_ISR_TS_SYNC_TEMP_MSG : NX_MSG_BASE
    {
        public NX_IMU_ISR_TS_SYNC_TEMP_STRUCT bxMsg;
        public uint tsRow;
        /// <summary>
        /// GNSS time of week (ms) of the sync; the session recomputes it from the time marks.
        /// </summary>
        public uint tsTOW;
        public uint milliDiff;
        public uint microDiff;
        public int nxn_FIFO_SampleCount;

        public NX_IMU_ISR_TS_SYNC_TEMP_MSG(NX_IMU_ISR_TS_SYNC_TEMP_STRUCT _bxMsg)
        {
            nxMsgType = enNautilusMsgType.NAX9_ISR_TS_SYNC_TEMP;
            bxMsg = _bxMsg;
            tsTOW = bxMsg.tsUBX_TOW;
        }

        public uint espMilliS { get { return bxMsg.tsESP_ISR_TS_MILLIS; } }
        public uint espMicroS { get { return bxMsg.tsESP_ISR_TS_MICROS; } }
        public uint tsSampleCount { get { return bxMsg.tsESP_TOTAL_SAMPLE_COUNT; } }
    }

    public class NX_IMU_ISR_TS_SYNC_MSG : NX_MSG_BASE
    {
        public NX_IMU_ISR_TS_SYNC_STRUCT bxMsg;
        public uint tsRow;

        public NX_IMU_ISR_TS_SYNC_MSG(NX_IMU_ISR_TS_SYNC_STRUCT _bxMsg)
        {
            nxMsgType = enNautilusMsgType.NAX9_ISR_TS_SYNC;
            bxMsg = _bxMsg;
        }
    }

    public class NX_IMU_ISR_TS_SYNC_RTM_MSG : NX_MSG_BASE
    {
        public NX_IMU_ISR_TS_SYNC_RTM_STRUCT bxMsg;
        public uint tsRow;

        public NX_IMU_ISR_TS_SYNC_RTM_MSG(NX_IMU_ISR_TS_SYNC_RTM_STRUCT _bxMsg)
        {
            nxMsgType = enNautilusMsgType.NAX9_ISR_TS_SYNC_RTM;
            bxMsg = _bxMsg;
        }
    }

    public class NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_MSG : NX_MSG_BASE
    {
        public NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_STRUCT bxMsg;
        public uint tsRow;

        public NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_MSG(NX_IMU_ISR_TS_SYNC_MILLIS_MICROS_STRUCT _bxMsg)
        {
            nxMsgType = enNautilusMsgType.NAX9_ISR_TS_SYNC_MS_US;
            bxMsg = _bxMsg;
        }
    }

    /// <summary>
    /// One IMU sample: raw signed counts; the session sets the timing fields.
    /// </summary>
    public class NX_IMU_DATA_ITEM
    {
        public short accX;
        public short accY;
        public short accZ;
        public short gyrX;
        public short gyrY;
        public short gyrZ;
        public double dTOW;
        public uint TOW;
        public double samplePeriod;
        public int row;
        public int MsgSampleID;
    }

    /// <summary>
    /// IMU FIFO frame: 12-byte samples from payload offset dataOffset.
    /// </summary>
    public class NX_MSG_NX_IMU_FIFO_ACC_GYR : NX_MSG_BASE
    {
        public List<NX_IMU_DATA_ITEM> dataList = new List<NX_IMU_DATA_ITEM>();

        public NX_MSG_NX_IMU_FIFO_ACC_GYR(byte[] msgBytes) : this(msgBytes, 0)
        {
            nxMsgType = enNautilusMsgType.NAX9_MSG_IMU_FIFO_ACC_G;
        }

        protected NX_MSG_NX_IMU_FIFO_ACC_GYR(byte[] msgBytes, int dataOffset)
        {
            int payloadLength = msgBytes.Length - 8;
            for (int i = dataOffset; i + 12 <= payloadLength; i += 12)
            {
                int k = 6 + i;
                dataList.Add(new NX_IMU_DATA_ITEM()
                {
                    accX = BitConverter.ToInt16(msgBytes, k),
                    accY = BitConverter.ToInt16(msgBytes, k + 2),
                    accZ = BitConverter.ToInt16(msgBytes, k + 4),
                    gyrX = BitConverter.ToInt16(msgBytes, k + 6),
                    gyrY = BitConverter.ToInt16(msgBytes, k + 8),
                    gyrZ = BitConverter.ToInt16(msgBytes, k + 10)
                });
            }
        }
    }

    /// <summary>
    /// IMU FIFO frame led by a 10-byte time stamp.
    /// </summary>
    public class NX_MSG_NX_IMU_FIFO_ACC_GYR_TIMESTAMP : NX_MSG_NX_IMU_FIFO_ACC_GYR
    {
        public NX_MSG_NX_IMU_FIFO_ACC_GYR_TIMESTAMP(byte[] msgBytes) : base(msgBytes, 10)
        {
            nxMsgType = enNautilusMsgType.NAX9_MSG_IMU_FIFO_ACC_G_TIMESTAMP;
        }
    }

    /// <summary>
    /// One 20 ms position item of an NX PVT data frame.
    /// </summary>
    public class NX_NAV_PVT_DATA_ITEM
    {
        public int lat;
        public int lon;
        public int gSpeed;
        public ushort modulusITOW;
        public byte flag1;
    }

    /// <summary>
    /// NX GNSS packet: msgBytes is the whole 512-byte frame, bytes 6..509 a chunk of UBX stream.
    /// </summary>
    public class NX_MSG_GNSS_GNSS : NX_MSG_BASE
    {
        public byte[] msgBytes;

        public NX_MSG_GNSS_GNSS(byte[] _msgBytes)
        {
            nxMsgType = enNautilusMsgType.NAX9_MSG_GNSS_PACKET;
            msgBytes = _msgBytes;
        }
    }
}
