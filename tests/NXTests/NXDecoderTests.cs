/*
 * Checks the session decoder and the session-file tables against sessions written by
 * NXSessionRecorder, so most expected counts, times and positions come from the recorder's own
 * constants and course function. Each test instance works in its own temporary folder, which
 * Dispose removes with everything in it. Decoding goes through NXLoad, which runs
 * nxGet_SessionData on a pool task and fails the test after 30 s instead of blocking it. Some
 * tests edit the recorded byte stream before saving it, by flipping a checksum byte or appending a
 * hand-built frame, and then check how the decoded message list shifts. The last tests call the
 * byte-to-struct helpers and a bare stream decoder directly.
 */
using NS_NXDataBase;
using NXDatabase_MsgStreamDecoder;
using NXDeviceStandIn;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NXTests
{
    /// <summary>
    /// The session decoder (003) and the session-file storage (NS_NXDataBase), on sessions written by
    /// the recording stand-in.
    /// </summary>
    public class NXDecoderTests : IDisposable
    {
        static readonly DateTime nxStartUtc = new DateTime(2024, 6, 4, 7, 30, 0, DateTimeKind.Utc);
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives every test its own folder
        /// and files from one test cannot be seen by another.
        /// </summary>
        string nxTempFolder = Path.Combine(Path.GetTempPath(), "NXDecoderTests_" + Guid.NewGuid().ToString("N"));

        public NXDecoderTests()
        {
            Directory.CreateDirectory(nxTempFolder);
        }

        public void Dispose()
        {
            // Recursive delete, because the tests leave .nxdb and .ubx files behind.
            Directory.Delete(nxTempFolder, true);
        }

        /// <summary>
        /// Runs nxGet_SessionData, failing instead of hanging when decoding does not finish.
        /// </summary>
        static bool NXLoad(NXDatabase_MsgSession session, string path)
        {
            // Runs on a pool task so that the wait below can give up; load.Result rethrows
            // anything the decoder throws, wrapped in an AggregateException.
            Task<bool> load = Task.Run(() => session.nxGet_SessionData(path));
            // If decoding hangs, the test fails here with a message instead of stalling the whole
            // run.
            Assert.True(load.Wait(TimeSpan.FromSeconds(30)), "decoding did not finish");
            return load.Result;
        }

        [Theory]
        [InlineData(".nxdb")]
        [InlineData(".ubx")]
        public void Decode_RecordedSession_GivesMessagesAsWritten(string ext)
        {
            // The extension selects the container: .ubx is written with NXSave_UBX, anything else
            // with NXSave_NXDB.
            string path = Path.Combine(nxTempFolder, "session" + ext);
            byte[] stream = NXSessionRecorder.NXRecord_Session(nxStartUtc);
            if (ext == ".ubx")
                NXSessionRecorder.NXSave_UBX(path, stream);
            else
                NXSessionRecorder.NXSave_NXDB(path, stream);

            NXDatabase_MsgSession session = new NXDatabase_MsgSession();
            Stopwatch sw = Stopwatch.StartNew();
            Assert.True(NXLoad(session, path));
            // A separate bound on how long decoding may take, inside the 30 s hang limit that
            // NXLoad applies.
            Assert.True(sw.Elapsed < TimeSpan.FromSeconds(20), "decoding took " + sw.Elapsed);
            // On a successful load the error message is the empty string, not null.
            Assert.Equal("", session.nxGet_ErrorMessage());

            // ACK first, then NAV-PVT and NAV-DOP of every epoch.
            Assert.Equal(NXSessionRecorder.nxUBX_ACK_Count + 2 * NXSessionRecorder.nxGNSS_SampleCount, session.nxGet_GNSS_Msg_Count());
            // Index 0 is the ACK and index 2 is epoch 0's NAV-DOP, so index 1 is epoch 0's
            // NAV-PVT.
            Assert.IsType<NX_MSG_UBX_ACK>(session.nxGet_GNSSMsg_Item(0));
            Assert.IsType<NX_MSG_UBX_NAV_DOP>(session.nxGet_GNSSMsg_Item(2));

            // Epoch 900 (t = 45 s) is in paddling region 1.
            double t = 900 / (double)NXSessionRecorder.nxGNSS_Rate_Hz;
            // With one ACK ahead of the PVT/DOP pairs, epoch n's NAV-PVT sits at 1 + 2n; for n =
            // 900 that is index 1801.
            NX_MSG_UBX_NAV_PVT pvt = (NX_MSG_UBX_NAV_PVT)session.nxGet_GNSSMsg_Item(1 + 2 * 900);
            double lat, lon, speed;
            NXSessionRecorder.NXGet_Course_At(t, out lat, out lon, out speed);
            Assert.Equal(enNautilusMsgType.UBX_NAV_PVT, pvt.nxMsgType);
            // The TOW is worked out from the session start plus t, the same way the recorder
            // derives it.
            Assert.Equal(NXSessionRecorder.NXGet_TOW_ms(nxStartUtc, t), pvt.TOW);
            // A tolerance of 1e-7 degrees is one step of the 1e-7 scaling that the integer
            // coordinates in the NAV-PVT items below use.
            Assert.True(Math.Abs(lat - pvt.Lat) < 1e-7 && Math.Abs(lon - pvt.Lon) < 1e-7, pvt.Lat + " " + pvt.Lon);
            // Speed is carried in thousandths, as the items below scale it by 1000, so 1e-3 allows
            // one step.
            Assert.True(Math.Abs(speed - pvt.gSpeed) < 1e-3, pvt.gSpeed.ToString());
            // Confirms the epoch really lies in a moving stretch and not at rest.
            Assert.True(pvt.gSpeed > 3.0);

            // Sentinel value; the lookup overwrites it through ref only when the property is
            // found.
            string firmware = "none";
            Assert.Equal(NXSessionRecorder.nxIMU_FIFO_FrameCount, session.nxGet_IMU_Msg_Count());
            Assert.Equal(NXSessionRecorder.nxIMU_FIFO_FrameCount, session.nxGet_IMU_TS_SYNC_Msg_Count());
            Assert.Equal(NXSessionRecorder.nxTMS_Count, session.nxGet_TMS_Msg_Count());
            // nxBSDecoder counts the device's own GNSS packets, which carry the UBX messages
            // counted above.
            Assert.Equal(NXSessionRecorder.nxGNSS_PacketCount, session.nxBSDecoder.nxGet_NX_GNSS_Msg_Count());
            // The first IMU FIFO message holds one frame's worth of accelerometer and gyro
            // samples.
            Assert.Equal(NXSessionRecorder.nxIMU_FIFO_SampleCount, ((NX_MSG_NX_IMU_FIFO_ACC_GYR)session.nxGet_IMUMsg_Item(0)).dataList.Count);
            NX_IMU_ISR_TS_SYNC_TEMP_MSG sync = (NX_IMU_ISR_TS_SYNC_TEMP_MSG)session.nxGet_NX_IMU_TS_SYNC_Msg_Item(1);
            // Sync message 1, the second one, reports twice the per-frame sample count, so the
            // count builds up from frame to frame.
            Assert.Equal((uint)(2 * NXSessionRecorder.nxIMU_FIFO_SampleCount), sync.tsSampleCount);
            Assert.True(((NX_MSG_TMS_REF)session.nxGet_TMS_Msg_Item(0)).isPPSMsg);
            Assert.True(session.nxGet_NXDevice_NX_FIRMWARE_VERSION(ref firmware));
            Assert.Equal(NXSessionRecorder.nxFirmwareVersion, firmware);
            string accScale = "";
            Assert.True(session.nxBSDecoder.NXN_Get_NXDevice_SessionPropertyValue_WithName_NX_IMU_ACC_SCALE_G(ref accScale));
            // The property is held as text, so it is parsed with the invariant culture to read the
            // decimal point the same way on any machine.
            Assert.Equal(NXSessionRecorder.nxIMU_AccScale_G, double.Parse(accScale, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void SessionFile_StoresByteStreamAndNameValues()
        {
            string path = Path.Combine(nxTempFolder, "stored.nxdb");
            // Each table object opens the session file by path; several objects for the same file
            // are used below.
            MTXSessionByteStream_Table table = new MTXSessionByteStream_Table(path);
            table.UpdateItem(new MTXSessionByteStreamItem() { ByteStream = new byte[] { 1, 2, 3 } });
            // The file holds one stream: a second update replaces it.
            table.UpdateItem(new MTXSessionByteStreamItem() { ByteStream = new byte[] { 0xB5, 0x62, 0, 7 } });
            // The model value mixes quotes, a semicolon and a double dash; it has to come back
            // unchanged.
            new NameValueTable(path).InsertAll(new List<NameValueItem>()
            {
                new NameValueItem() { Name = "NXDevice_SerialNo", Value = "NX-0021" },
                new NameValueItem() { Name = "NXDevice_Model", Value = "O'Brien \"NX\"; --" },
            });

            // A new table object reads from the file itself, so the check proves the second stream
            // was stored and the first one replaced.
            MTXSessionByteStreamItem item = new MTXSessionByteStream_Table(path).GetByteStreamItem();
            Assert.Equal(new byte[] { 0xB5, 0x62, 0, 7 }, item.ByteStream);

            NameValueTable nvTable = new NameValueTable(path);
            // ID -1 and a wrong Value are placeholders that FindItem must overwrite on a hit.
            NameValueItem serialNo = new NameValueItem() { ID = -1, Name = "NXDevice_SerialNo", Value = "NX-0" };
            NameValueItem model = new NameValueItem() { ID = -1, Name = "NXDevice_Model", Value = "NX-StandIn" };
            Assert.True(nvTable.FindItem(serialNo));
            Assert.True(nvTable.FindItem(model));
            Assert.Equal("NX-0021", serialNo.Value);
            Assert.Equal("O'Brien \"NX\"; --", model.Value);
            // Stored rows get positive IDs that differ from each other.
            Assert.True(serialNo.ID > 0 && model.ID > 0 && serialNo.ID != model.ID);
        }

        [Fact]
        public void Decode_FrameWithBadChecksum_IsDroppedAndNextFramesKept()
        {
            byte[] stream = NXSessionRecorder.NXRecord_Session(nxStartUtc);
            // The first GNSS packet follows the property frame; its UBX chunk starts with the
            // 10-byte ACK, then epoch 0's NAV-PVT (100 bytes).
            int packet = 0;
            // Scans for the first position with the three header bytes that the test treats as the
            // start of the first GNSS packet.
            while (!(stream[packet] == 0xB5 && stream[packet + 1] == 0x6E && stream[packet + 3] == 0xD3))
                packet++;
            // Skips the 6-byte packet header and the 10-byte ACK to reach epoch 0's NAV-PVT.
            int pvt = packet + 6 + 10;
            // Checks that the offset landed on a UBX NAV-PVT frame (sync 0xB5 0x62, class 0x01, id
            // 0x07) before corrupting it.
            Assert.Equal(new byte[] { 0xB5, 0x62, 0x01, 0x07 }, new byte[] { stream[pvt], stream[pvt + 1], stream[pvt + 2], stream[pvt + 3] });
            // Byte 99 is the last byte of the 100-byte frame, its second checksum byte, so only
            // the checksum fails.
            stream[pvt + 99] ^= 0xFF;
            string path = Path.Combine(nxTempFolder, "badchecksum.nxdb");
            NXSessionRecorder.NXSave_NXDB(path, stream);

            NXDatabase_MsgSession session = new NXDatabase_MsgSession();
            Assert.True(NXLoad(session, path));

            // Exactly one message is missing, so the decoder dropped the bad frame and kept
            // everything after it.
            Assert.Equal(NXSessionRecorder.nxUBX_ACK_Count + 2 * NXSessionRecorder.nxGNSS_SampleCount - 1, session.nxGet_GNSS_Msg_Count());
            Assert.IsType<NX_MSG_UBX_ACK>(session.nxGet_GNSSMsg_Item(0));
            // With epoch 0's NAV-PVT dropped, item 1 is now epoch 0's NAV-DOP.
            Assert.Equal(NXSessionRecorder.NXGet_TOW_ms(nxStartUtc, 0), ((NX_MSG_UBX_NAV_DOP)session.nxGet_GNSSMsg_Item(1)).iTOW);
            // Item 2 is epoch 1's NAV-PVT, 0.05 s after the start.
            Assert.Equal(NXSessionRecorder.NXGet_TOW_ms(nxStartUtc, 0.05), ((NX_MSG_UBX_NAV_PVT)session.nxGet_GNSSMsg_Item(2)).TOW);
        }

        /// <summary>
        /// A v1 session (firmware without "v0") with NAV-PVT data items: epoch 0's NAV-PVT matches the
        /// first of the frame's 24 items and is replaced by one NAV-PVT per item, at the item's time offset.
        /// </summary>
        [Fact]
        public void Decode_NavPvtDataItems_ExpandTheMatchingNavPvt()
        {
            double lat, lon, speed;
            // The items copy epoch 0's course, so the first item matches epoch 0's NAV-PVT.
            NXSessionRecorder.NXGet_Course_At(0, out lat, out lon, out speed);
            // Bytes 4-5 hold 0x0168 = 360, little-endian, which is the payload length: 24 items of
            // 4 + 4 + 4 + 2 + 1 = 15 bytes.
            List<byte> frame = new List<byte> { 0xB5, 0x6E, 0xDF, 0xC0, 0x68, 0x01 };
            for (int k = 0; k < 24; k++)
            {
                // Each item moves the latitude by 10 units of 1e-7 degrees, so the items stay
                // apart.
                frame.AddRange(BitConverter.GetBytes((int)Math.Round(lat * 1e7) + 10 * k));
                frame.AddRange(BitConverter.GetBytes((int)Math.Round(lon * 1e7)));
                frame.AddRange(BitConverter.GetBytes((int)Math.Round(speed * 1000.0)));
                // Time offset of 20 ms per item, so item k lies 20k ms after the matched epoch.
                frame.AddRange(BitConverter.GetBytes((ushort)(20 * k)));
                frame.Add(0xEF);
            }
            byte ckA = 0, ckB = 0;
            // The 8-bit Fletcher sum that UBX uses, taken over every byte after the two sync
            // bytes.
            for (int i = 2; i < frame.Count; i++)
                ckB += ckA += frame[i];
            frame.AddRange(new[] { ckA, ckB });
            string path = Path.Combine(nxTempFolder, "navpvtdata.nxdb");
            // The frame is added after the whole recorded session, yet it still expands epoch 0's
            // NAV-PVT near the start of the list.
            NXSessionRecorder.NXSave_NXDB(path, NXSessionRecorder.NXRecord_Session(nxStartUtc).Concat(frame).ToArray());

            NXDatabase_MsgSession session = new NXDatabase_MsgSession();
            Assert.True(NXLoad(session, path));

            // One NAV-PVT becomes 24, so the list grows by 23.
            Assert.Equal(NXSessionRecorder.nxUBX_ACK_Count + 2 * NXSessionRecorder.nxGNSS_SampleCount + 23, session.nxGet_GNSS_Msg_Count());
            uint tow = NXSessionRecorder.NXGet_TOW_ms(nxStartUtc, 0);
            // Items 1 to 3 are the first three expansions, at offsets of 0, 20 and 40 ms.
            Assert.Equal(new uint[] { tow, tow + 20, tow + 40 }, Enumerable.Range(1, 3).Select(i => ((NX_MSG_UBX_NAV_PVT)session.nxGet_GNSSMsg_Item(i)).TOW));
            // Index 0 is the ACK and 1 to 24 are the expanded NAV-PVTs, so epoch 0's NAV-DOP moves
            // to index 25.
            Assert.IsType<NX_MSG_UBX_NAV_DOP>(session.nxGet_GNSSMsg_Item(25));
        }

        /// <summary>
        /// Both decoders map every valid frame onto the NAV-PVT struct: a shorter frame maps as if
        /// padded with zeros.
        /// </summary>
        [Fact]
        public void ByteArrayToObject_ShortFrame_KeepsItsBytes_AndReadsZerosBeyond()
        {
            // A 10-byte UBX ACK frame, far shorter than the NAV-PVT struct.
            byte[] ack = { 0xB5, 0x62, 0x05, 0x01, 0x02, 0x00, 0x06, 0x01, 0x0F, 0x38 };
            NX_MSG_STRUCT_UBX_NAV_PVT pvt = Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ByteArrayToObject(ack);
            byte[] mapped = Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ObjectToByteArray(pvt);

            // Mapping back gives the struct's full size: the frame's own bytes first, then zeros
            // up to the end.
            Assert.Equal(ack, mapped.Take(ack.Length));
            Assert.Equal(new byte[mapped.Length - ack.Length], mapped.Skip(ack.Length));
        }

        /// <summary>
        /// A payload after an 8-byte header (length in bytes 2-3) maps onto the struct from its own
        /// bytes, padded with zeros when shorter, through both BufferToObject and ByteArrayToObject at 8.
        /// </summary>
        [Theory]
        [InlineData(260)]
        [InlineData(10)]
        public void BufferToObject_PayloadLongerOrShorterThanStruct_MapsItsOwnBytes(int payloadLength)
        {
            byte[] buffer = new byte[8 + payloadLength];
            // Bytes 2-3 hold the payload length little-endian; for 260 that is 4 and 1, for 10 it
            // is 10 and 0.
            buffer[2] = (byte)payloadLength;
            buffer[3] = (byte)(payloadLength >> 8);
            for (int i = 8; i < buffer.Length; i++)
                buffer[i] = (byte)(i % 251 + 1);
            // The first 100 payload bytes, topped up with zeros: for 260 no zeros are added, for
            // 10 the payload is followed by 90 zeros.
            byte[] expected = buffer.Skip(8).Concat(new byte[100]).Take(100).ToArray();

            Assert.Equal(expected, Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ObjectToByteArray(Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.BufferToObject(buffer)));
            Assert.Equal(expected, Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ObjectToByteArray(Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ByteArrayToObject(buffer, 8)));
        }

        [Fact]
        public void NameValueTable_Miss_LeavesItemAndReturnsFalse()
        {
            string nxdbPath = Path.Combine(nxTempFolder, "names.nxdb");
            // This file has a name-value table but no row with the name that is searched for.
            new NameValueTable(nxdbPath).InsertAll(new List<NameValueItem>() { new NameValueItem() { Name = "NXDevice_Model", Value = "NX-StandIn" } });
            string ubxPath = Path.Combine(nxTempFolder, "raw.ubx");
            // A raw .ubx file that has no name-value table at all.
            NXSessionRecorder.NXSave_UBX(ubxPath, NXSessionRecorder.NXRecord_Session(nxStartUtc));
            string missingPath = Path.Combine(nxTempFolder, "missing.nxdb");

            // The three kinds of miss: an absent row, a file without the table, and a file that
            // does not exist.
            foreach (string path in new[] { nxdbPath, ubxPath, missingPath })
            {
                NameValueItem item = new NameValueItem() { ID = -1, Name = "NXDevice_SerialNo", Value = "NX-0" };
                Assert.False(new NameValueTable(path).FindItem(item), path);
                Assert.Equal(-1, item.ID);
                Assert.Equal("NX-0", item.Value);
            }
            // A lookup on a path that does not exist must not create the file.
            Assert.False(File.Exists(missingPath));
        }

        [Theory]
        [InlineData("missing.nxdb")]
        [InlineData("missing.ubx")]
        public void Decode_MissingFile_ReportsErrorMessage(string name)
        {
            string path = Path.Combine(nxTempFolder, name);
            NXDatabase_MsgSession session = new NXDatabase_MsgSession();

            // A missing file makes the load return false, and the reason is kept in the error
            // message.
            Assert.False(NXLoad(session, path));
            Assert.StartsWith("nxGet_SessionData() Exception Error: ", session.nxGet_ErrorMessage());
            Assert.Equal(0, session.nxGet_GNSS_Msg_Count());
            // A failed load must not leave an empty file behind.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void Decode_ProducerThatThrows_StillCompletesAndReports()
        {
            // Built directly, without a session, to drive the producer/consumer pair by its
            // fields.
            NXDatabase_StreamDecoder_NX decoder = new NXDatabase_StreamDecoder_NX();
            decoder.SerialPortRXBufferCreate(16);
            // The write index runs past the buffer, so the producer reads out of range.
            decoder.dataNMEAMsgs_Rx = new byte[] { 0xB5, 0x62, 0x05, 0x01 };
            decoder.idxRxSerialPort = 16;
            // Marks the source as finished, so the consumer is allowed to end once the producer
            // stops.
            decoder.isDataSourceComplete = true;

            Stopwatch sw = Stopwatch.StartNew();
            // Polls every 10 ms for up to 10 s, so a consumer that never finishes fails the test
            // instead of hanging it.
            while (decoder.isConsumerTaskComplete == false && sw.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(10);
            Assert.True(decoder.isConsumerTaskComplete);
            // The producer's exception ends up as the decoder's error message, and the consumer
            // still completes.
            Assert.StartsWith("Producer Exception Error: ", decoder.nxGet_ErrorMessage());
        }
    }
}
