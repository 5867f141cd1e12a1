// Stands in for the NX recording device (hardware: GNSS receiver + IMU + logger). It records one
// synthetic paddling session as the device's NX byte stream, in the frames given by the frame
// mapping at the top of 003_NXDatabaseMsgStreamDecoder/src/NXDatabase_StreamDecoder_Base.cs.
//
// The session (times in seconds from the session start, which is startUtc cut to the second):
//   0 .. 160 s   GNSS: UBX NAV-PVT + NAV-DOP at 20 Hz (3200 epochs, the first at t = 0, TOW of startUtc),
//                written as the receiver's UBX byte stream in 504-byte chunks inside NX GNSS
//                packets (A1/D3, 512-byte frames); the UBX stream starts with one ACK-ACK.
//                IMU: 100 Hz (16000 samples, the first at t = 0.0037 s) in FIFO frames of 40
//                samples (A1/D5), each followed by an IMU sync with temperature (A1/23).
//                TMS: a PPS time mark (BF/BF) every whole second, t = 0 .. 159.
//                First frame: session properties (CF/12) with firmware version and IMU scales.
//   0 .. 15      rest                      (speed 0)
//   15 .. 75     paddling region 1, heading 60 deg: 5 s ramp to 4.0 m/s, 50 s at 4.0 m/s plus a
//                stroke swing of 0.4 m/s at 1 Hz, 5 s ramp to 0; 220 m
//   75 .. 95     rest
//   95 .. 145    paddling region 2, heading 240 deg: as region 1 at 3.5 m/s with 40 s between the
//                ramps; 157.5 m
//   145 .. 160   rest
// The IMU's AccX is the boat's acceleration (d speed / dt) in raw counts at the recorded scale, of
// the sign the program inverts (counts = -a / 9.80665 * 32768 / scale), AccZ 1 g, plus small
// seeded noise on every axis. Device clock: microseconds = 7250000 + t * 1e6 (ms = us / 1000).
// Deterministic: the same startUtc gives the same bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NS_NXDataBase;

namespace NXDeviceStandIn
{
    public static class NXSessionRecorder
    {
        public const double nxSession_Duration_s = 160.0;
        public const int nxGNSS_Rate_Hz = 20;
        public const int nxIMU_Rate_Hz = 100;
        /// <summary>
        /// NAV-PVT epochs (and as many NAV-DOP).
        /// </summary>
        public const int nxGNSS_SampleCount = 3200;
        public const int nxUBX_ACK_Count = 1;
        public const int nxIMU_SampleCount = 16000;
        public const int nxIMU_FIFO_SampleCount = 40;
        /// <summary>
        /// IMU FIFO frames, and as many IMU sync frames.
        /// </summary>
        public const int nxIMU_FIFO_FrameCount = nxIMU_SampleCount / nxIMU_FIFO_SampleCount;
        public const int nxTMS_Count = 160;
        /// <summary>
        /// UBX stream bytes: ACK-ACK 10, NAV-PVT 100 and NAV-DOP 26 per epoch.
        /// </summary>
        public const int nxUBX_ByteCount = 10 + nxGNSS_SampleCount * 126;
        public const int nxGNSS_PacketCount = (nxUBX_ByteCount + 503) / 504;
        /// <summary>
        /// Time of the first IMU sample after the first GNSS epoch (seconds).
        /// </summary>
        public const double nxIMU_FirstSample_s = 0.0037;
        public const uint nxDevice_Clock_Start_us = 7250000;

        public const double nxStrokeRate_Hz = 1.0;
        public const double nxStroke_SpeedSwing_mps = 0.4;
        public const double nxRamp_s = 5.0;

        public const double nxRegion1_Start_s = 15.0;
        public const double nxRegion1_End_s = 75.0;
        public const double nxRegion1_Speed_mps = 4.0;
        public const double nxRegion1_Heading_deg = 60.0;

        public const double nxRegion2_Start_s = 95.0;
        public const double nxRegion2_End_s = 145.0;
        public const double nxRegion2_Speed_mps = 3.5;
        public const double nxRegion2_Heading_deg = 240.0;

        public const double nxStart_Lat_deg = 47.2100000;
        public const double nxStart_Lon_deg = 8.5300000;
        public const double nxHeightMSL_m = 412.0;

        public const string nxFirmwareVersion = "v1.4.2";
        public const double nxIMU_AccScale_G = 4.0;
        public const double nxIMU_GyrScale_DPS = 500.0;
        public const byte nxIMU_Temperature_C = 24;
        public const int nxNoise_Seed = 4711;

        private const double GravityConversion = 9.80665;
        private const double WGS84_A = 6378137.0;
        private const double WGS84_E2 = 6.69437999014e-3;

        /// <summary>
        /// GPS time of week (ms) of the UTC time startUtc + t (GPS = UTC + 18 s).
        /// </summary>
        public static uint NXGet_TOW_ms(DateTime startUtc, double t)
        {
            DateTime gps = NXGet_SessionStart(startUtc).AddSeconds(18);
            DateTime weekStart = gps.Date.AddDays(-(int)gps.DayOfWeek);
            long tow = (long)Math.Round((gps - weekStart).TotalMilliseconds + t * 1000.0);
            return (uint)(tow % 604800000L);
        }

        /// <summary>
        /// The recorded position (degrees) and speed (m/s) at t seconds from the session start.
        /// </summary>
        public static void NXGet_Course_At(double t, out double lat, out double lon, out double speed)
        {
            double s1, s2, a;
            NXGet_Region(t, nxRegion1_Start_s, nxRegion1_End_s, nxRegion1_Speed_mps, out s1, out double v1, out a);
            NXGet_Region(t, nxRegion2_Start_s, nxRegion2_End_s, nxRegion2_Speed_mps, out s2, out double v2, out a);
            speed = v1 + v2;

            double lat0 = nxStart_Lat_deg * Math.PI / 180.0;
            double w = 1.0 - WGS84_E2 * Math.Sin(lat0) * Math.Sin(lat0);
            double M = WGS84_A * (1.0 - WGS84_E2) / Math.Pow(w, 1.5);
            double N = WGS84_A / Math.Sqrt(w);
            double h1 = nxRegion1_Heading_deg * Math.PI / 180.0;
            double h2 = nxRegion2_Heading_deg * Math.PI / 180.0;
            double north = s1 * Math.Cos(h1) + s2 * Math.Cos(h2);
            double east = s1 * Math.Sin(h1) + s2 * Math.Sin(h2);
            lat = nxStart_Lat_deg + north / M * 180.0 / Math.PI;
            lon = nxStart_Lon_deg + east / (N * Math.Cos(lat0)) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Distance (m), speed (m/s) and acceleration (m/s^2) of one paddling region at time t.
        /// </summary>
        private static void NXGet_Region(double t, double start, double end, double V, out double s, out double v, out double a)
        {
            double w = 2.0 * Math.PI * nxStrokeRate_Hz;
            if (t <= start)
            {
                s = 0; v = 0; a = 0;
            }
            else if (t < start + nxRamp_s)
            {
                double u = t - start;
                s = V * u * u / (2.0 * nxRamp_s); v = V * u / nxRamp_s; a = V / nxRamp_s;
            }
            else if (t < end - nxRamp_s)
            {
                double u = t - start - nxRamp_s;
                s = V * nxRamp_s / 2.0 + V * u + nxStroke_SpeedSwing_mps / w * (1.0 - Math.Cos(w * u));
                v = V + nxStroke_SpeedSwing_mps * Math.Sin(w * u);
                a = nxStroke_SpeedSwing_mps * w * Math.Cos(w * u);
            }
            else if (t < end)
            {
                double u = end - t;
                s = V * (end - start - nxRamp_s) - V * u * u / (2.0 * nxRamp_s); v = V * u / nxRamp_s; a = -V / nxRamp_s;
            }
            else
            {
                s = V * (end - start - nxRamp_s); v = 0; a = 0;
            }
        }

        private static DateTime NXGet_SessionStart(DateTime startUtc)
        {
            DateTime utc = startUtc.Kind == DateTimeKind.Local ? startUtc.ToUniversalTime() : startUtc;
            return new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// The NX byte stream of one synthetic session, padded with zeros to a multiple of 512 bytes.
        /// </summary>
        public static byte[] NXRecord_Session(DateTime startUtc)
        {
            DateTime start = NXGet_SessionStart(startUtc);
            Random rnd = new Random(nxNoise_Seed);
            List<byte> stream = new List<byte>();
            List<byte> ubx = new List<byte>();

            string properties = "NX_FIRMWARE_VERSION=" + nxFirmwareVersion + "\n" +
                "NX_IMU_ACC_SCALE_G=" + nxIMU_AccScale_G.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n" +
                "NX_IMU_GYR_SCALE_DPS=" + nxIMU_GyrScale_DPS.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
            NXWrite_Frame(stream, 0x6E, 0xCF, 0x12, Encoding.ASCII.GetBytes(properties));
            // The receiver acknowledges its configuration.
            NXWrite_Frame(ubx, 0x62, 0x05, 0x01, new byte[] { 0x06, 0x8A });

            int epoch = 0;
            int pps = 0;
            List<byte> fifo = new List<byte>();
            double accCounts = 32768.0 / (nxIMU_AccScale_G * GravityConversion);
            for (int k = 0; k < nxIMU_SampleCount; k++)
            {
                long elapsed_us = (long)Math.Round(nxIMU_FirstSample_s * 1e6) + k * (1000000L / nxIMU_Rate_Hz);
                double t = elapsed_us / 1e6;
                while (epoch < nxGNSS_SampleCount && epoch / (double)nxGNSS_Rate_Hz <= t)
                {
                    NXWrite_Epoch(ubx, start, epoch / (double)nxGNSS_Rate_Hz);
                    epoch++;
                    while (ubx.Count >= 504)
                    {
                        NXWrite_Frame(stream, 0x6E, 0xA1, 0xD3, ubx.GetRange(0, 504).ToArray());
                        ubx.RemoveRange(0, 504);
                    }
                }
                while (pps < nxTMS_Count && pps <= t)
                {
                    byte[] tms = new byte[16];
                    uint us = (uint)(nxDevice_Clock_Start_us + pps * 1000000L);
                    BitConverter.GetBytes(NXGet_TOW_ms(start, pps)).CopyTo(tms, 0);
                    BitConverter.GetBytes(us / 1000).CopyTo(tms, 4);
                    BitConverter.GetBytes(us).CopyTo(tms, 8);
                    tms[12] = 0x01;
                    NXWrite_Frame(stream, 0x6E, 0xBF, 0xBF, tms);
                    pps++;
                }

                double a1, a2, s, v;
                NXGet_Region(t, nxRegion1_Start_s, nxRegion1_End_s, nxRegion1_Speed_mps, out s, out v, out a1);
                NXGet_Region(t, nxRegion2_Start_s, nxRegion2_End_s, nxRegion2_Speed_mps, out s, out v, out a2);
                short[] sample =
                {
                    (short)Math.Round(-(a1 + a2) * accCounts + rnd.Next(-12, 13)),
                    (short)rnd.Next(-12, 13),
                    (short)(32768.0 / nxIMU_AccScale_G + rnd.Next(-12, 13)),
                    (short)rnd.Next(-8, 9),
                    (short)rnd.Next(-8, 9),
                    (short)rnd.Next(-8, 9)
                };
                foreach (short value in sample)
                    fifo.AddRange(BitConverter.GetBytes(value));

                if ((k + 1) % nxIMU_FIFO_SampleCount == 0)
                {
                    NXWrite_Frame(stream, 0x6E, 0xA1, 0xD5, fifo.ToArray());
                    fifo.Clear();

                    uint us = (uint)(nxDevice_Clock_Start_us + elapsed_us);
                    byte[] sync = new byte[17];
                    BitConverter.GetBytes(NXGet_TOW_ms(start, (elapsed_us / 1000) / 1000.0)).CopyTo(sync, 0);
                    BitConverter.GetBytes(us / 1000).CopyTo(sync, 4);
                    BitConverter.GetBytes(us).CopyTo(sync, 8);
                    BitConverter.GetBytes((uint)(k + 1)).CopyTo(sync, 12);
                    sync[16] = nxIMU_Temperature_C;
                    NXWrite_Frame(stream, 0x6E, 0xA1, 0x23, sync);
                }
            }
            while (epoch < nxGNSS_SampleCount)
            {
                NXWrite_Epoch(ubx, start, epoch / (double)nxGNSS_Rate_Hz);
                epoch++;
            }
            while (ubx.Count > 0)
            {
                byte[] chunk = new byte[504];
                int n = Math.Min(504, ubx.Count);
                ubx.CopyTo(0, chunk, 0, n);
                ubx.RemoveRange(0, n);
                NXWrite_Frame(stream, 0x6E, 0xA1, 0xD3, chunk);
            }

            while (stream.Count % 512 != 0)
                stream.Add(0x00);
            return stream.ToArray();
        }

        /// <summary>
        /// One GNSS epoch at t: UBX NAV-PVT then NAV-DOP.
        /// </summary>
        private static void NXWrite_Epoch(List<byte> ubx, DateTime start, double t)
        {
            double lat, lon, speed, a, s, v1, v2;
            NXGet_Course_At(t, out lat, out lon, out speed);
            NXGet_Region(t, nxRegion1_Start_s, nxRegion1_End_s, nxRegion1_Speed_mps, out s, out v1, out a);
            NXGet_Region(t, nxRegion2_Start_s, nxRegion2_End_s, nxRegion2_Speed_mps, out s, out v2, out a);
            double heading = t < nxRegion2_Start_s ? nxRegion1_Heading_deg : nxRegion2_Heading_deg;
            double h = heading * Math.PI / 180.0;
            DateTime utc = start.AddSeconds(t);
            uint tow = NXGet_TOW_ms(start, t);

            byte[] pvt = new byte[92];
            BitConverter.GetBytes(tow).CopyTo(pvt, 0);
            BitConverter.GetBytes((ushort)utc.Year).CopyTo(pvt, 4);
            pvt[6] = (byte)utc.Month;
            pvt[7] = (byte)utc.Day;
            pvt[8] = (byte)utc.Hour;
            pvt[9] = (byte)utc.Minute;
            pvt[10] = (byte)utc.Second;
            // validDate, validTime, fullyResolved
            pvt[11] = 0x07;
            BitConverter.GetBytes((uint)15).CopyTo(pvt, 12);
            BitConverter.GetBytes(utc.Millisecond * 1000000).CopyTo(pvt, 16);
            // 3D fix, gnssFixOK, flags2 0xE8, 14 satellites
            pvt[20] = 0x03;
            pvt[21] = 0x01;
            pvt[22] = 0xE8;
            pvt[23] = 14;
            BitConverter.GetBytes((int)Math.Round(lon * 1e7)).CopyTo(pvt, 24);
            BitConverter.GetBytes((int)Math.Round(lat * 1e7)).CopyTo(pvt, 28);
            BitConverter.GetBytes((int)Math.Round((nxHeightMSL_m + 47.0) * 1000.0)).CopyTo(pvt, 32);
            BitConverter.GetBytes((int)Math.Round(nxHeightMSL_m * 1000.0)).CopyTo(pvt, 36);
            BitConverter.GetBytes((uint)800).CopyTo(pvt, 40);
            BitConverter.GetBytes((uint)1200).CopyTo(pvt, 44);
            BitConverter.GetBytes((int)Math.Round(speed * Math.Cos(h) * 1000.0)).CopyTo(pvt, 48);
            BitConverter.GetBytes((int)Math.Round(speed * Math.Sin(h) * 1000.0)).CopyTo(pvt, 52);
            BitConverter.GetBytes((int)Math.Round(speed * 1000.0)).CopyTo(pvt, 60);
            BitConverter.GetBytes((int)Math.Round(heading * 1e5)).CopyTo(pvt, 64);
            BitConverter.GetBytes((uint)120).CopyTo(pvt, 68);
            BitConverter.GetBytes((uint)1000000).CopyTo(pvt, 72);
            BitConverter.GetBytes((ushort)110).CopyTo(pvt, 76);
            NXWrite_Frame(ubx, 0x62, 0x01, 0x07, pvt);

            byte[] dop = new byte[18];
            BitConverter.GetBytes(tow).CopyTo(dop, 0);
            ushort[] dops = { 130, 110, 70, 90, 60, 45, 40 };
            for (int i = 0; i < dops.Length; i++)
                BitConverter.GetBytes(dops[i]).CopyTo(dop, 4 + i * 2);
            NXWrite_Frame(ubx, 0x62, 0x01, 0x04, dop);
        }

        /// <summary>
        /// B5, sync2 (0x6E NX, 0x62 UBX), class, ID, length, payload, Fletcher checksum.
        /// </summary>
        private static void NXWrite_Frame(List<byte> outList, byte sync2, byte msgClass, byte msgID, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 8];
            frame[0] = 0xB5;
            frame[1] = sync2;
            frame[2] = msgClass;
            frame[3] = msgID;
            frame[4] = (byte)(payload.Length & 0xFF);
            frame[5] = (byte)(payload.Length >> 8);
            payload.CopyTo(frame, 6);
            byte ckA = 0, ckB = 0;
            for (int i = 2; i < frame.Length - 2; i++)
            {
                ckA = (byte)(ckA + frame[i]);
                ckB = (byte)(ckB + ckA);
            }
            frame[frame.Length - 2] = ckA;
            frame[frame.Length - 1] = ckB;
            outList.AddRange(frame);
        }

        /// <summary>
        /// Writes the stream as a session file (.nxdb) through NS_NXDataBase.
        /// </summary>
        public static void NXSave_NXDB(string nxdbPath, byte[] stream)
        {
            MTXSessionByteStream_Table table = new MTXSessionByteStream_Table(nxdbPath);
            table.UpdateItem(new MTXSessionByteStreamItem() { ByteStream = stream });
        }

        /// <summary>
        /// Writes the raw log of the device's byte stream (.ubx), the same bytes as the .nxdb holds.
        /// </summary>
        public static void NXSave_UBX(string ubxPath, byte[] stream)
        {
            File.WriteAllBytes(ubxPath, stream);
        }
    }
}
