using NS_NXDataBase;
using NX_AppTemplate;
using NX_WirelessCommsLIB;
using NXDatabase_MsgStreamDecoder;
using NXDeviceStandIn;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The device link's time-outs are short here; tests running side by side (the scan's pings to port 80,
// the decoders' busy tasks) can hold up a connect past them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NXTests
{
    /// <summary>
    /// The download job through NXDeviceItem against device stand-ins on loopback addresses (port 80).
    /// Paths use the code's backslash joins: run with MONO_IOMAP=all.
    /// </summary>
    public class NXDeviceDownloadTests : IDisposable
    {
        /// <summary>
        /// Guid-named root, unique per test instance; it holds the nxdb and lif output folders and
        /// Dispose deletes it.
        /// </summary>
        string nxTempFolder = Path.Combine(Path.GetTempPath(), "NXDeviceDownloadTests_" + Guid.NewGuid().ToString("N"));
        string nxNXDB_Folder;
        string nxLIF_Folder;

        public NXDeviceDownloadTests()
        {
            // A static setting, so it holds for every link made in this process; it keeps the
            // stall and refusal cases short.
            NXDevice_NxNet_WiFi_Client.nxTimeOut_ms = 1000;
            // CreateDirectory returns the folder's DirectoryInfo, whose FullName gives the
            // absolute path handed to the item.
            nxNXDB_Folder = Directory.CreateDirectory(Path.Combine(nxTempFolder, "nxdb")).FullName;
            nxLIF_Folder = Directory.CreateDirectory(Path.Combine(nxTempFolder, "lif")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(nxTempFolder, true);
        }

        /// <summary>
        /// Runs NXGet_DeviceBasics as the window does and waits (bounded) for the device completed event.
        /// </summary>
        NXDeviceItem NXRun_Download(string ip, DateTime fromUtc, DateTime toUtc, bool lif = false, bool powerOff = false, bool stopInFirstSession = false)
        {
            NXDeviceItem item = new NXDeviceItem { nxHostnameLan = "NX-test", nxIPAddress = ip };
            // Puts the item into the to-do state it has before a run; the end-state test checks
            // that nxToDo is cleared afterwards.
            item.NXReset_State_ToDo(true);
            item.NX_IndividualSession_NXDB_FolderPath = nxNXDB_Folder;
            item.NX_LIF_FolderPath = nxLIF_Folder;
            item.isWrite_NX_LIF = lif;
            item.isNXDevicePowerOff = powerOff;
            ManualResetEvent completed = new ManualResetEvent(false);
            // The completed event is raised on the job's thread, so the handler only signals the
            // wait below.
            item.nxDeviceDownloadCompleted_EventHandle += (s, e) => completed.Set();
            if (stopInFirstSession)
                item.nxSessionDownloadProgress_EventHandle += (s, e) => item.NXMultiSession_Download_Stop_Now();
            // The range goes in as local wall-clock times of the given zone; with TimeZoneInfo.Utc
            // those equal the UTC times.
            item.NXGet_DeviceBasics(DateTime.SpecifyKind(fromUtc, DateTimeKind.Unspecified), DateTime.SpecifyKind(toUtc, DateTimeKind.Unspecified), TimeZoneInfo.Utc);
            // A bounded wait, so a job that never raises the event fails the test.
            Assert.True(completed.WaitOne(60000), "device completed event");
            return item;
        }

        [Fact]
        public void Download_SessionsInRange_BecomeNXDB_WithDeviceNameValues_AndLIF()
        {
            // Each test uses its own loopback address so that servers never share a port-80
            // endpoint.
            NXDeviceServer server = new NXDeviceServer("127.0.0.41", "NX0041");
            server.NXStart();
            try
            {
                NXDeviceItem item = NXRun_Download("127.0.0.41", NXDeviceServer.nxRange_FromUtc, NXDeviceServer.nxRange_ToUtc, lif: true);

                Assert.Equal(NXDeviceItem.enDownloadStateType.enCompleted, item.NXGet_DownloadState());
                // Two of the server's sessions fall inside nxRange_FromUtc to nxRange_ToUtc.
                Assert.Equal("Done: 2/2", item.nxStatus);
                Assert.Equal(100, item.nxProgressValue);
                // powerOff was left false, so the device must not have been told to switch off.
                Assert.False(server.isNXPowerOff_Received);

                // Sessions 1 and 2 are the ones inside the range.
                DateTime[] inRange = { NXDeviceServer.nxSession_StartUtc[1], NXDeviceServer.nxSession_StartUtc[2] };
                // File names take the session start, the zone offset (UTC0000 for UTC) and the
                // serial number.
                string[] names = inRange.Select(dt => $"{dt:yyyyMMdd_HHmmss}_UTC0000_NX0041").ToArray();
                // Sorted before comparing, as Directory.GetFiles gives no order.
                Assert.Equal(names.Select(n => n + ".nxdb"), Directory.GetFiles(nxNXDB_Folder).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(names.Select(n => n + ".nxlif"), Directory.GetFiles(nxLIF_Folder).Select(Path.GetFileName).OrderBy(n => n));

                for (int i = 0; i < inRange.Length; i++)
                {
                    string path = Path.Combine(nxNXDB_Folder, names[i] + ".nxdb");
                    // The stored stream must equal a fresh recording with the same start time, so
                    // the bytes came through unchanged.
                    Assert.Equal(NXSessionRecorder.NXRecord_Session(inRange[i]), new MTXSessionByteStream_Table(path).GetByteStreamItem().ByteStream);

                    NXDatabase_MsgSession msgSession = new NXDatabase_MsgSession();
                    Assert.True(msgSession.nxGet_SessionData(path), msgSession.nxGet_ErrorMessage());
                    Assert.True(msgSession.nxGet_GNSS_Msg_Count() > 0);
                    Assert.True(msgSession.nxGet_IMU_Msg_Count() > 0);

                    NameValueTable nvTable = new NameValueTable(path);
                    NameValueItem serialNo = new NameValueItem { ID = -1, Name = "NXDevice_SerialNo" };
                    NameValueItem model = new NameValueItem { ID = -1, Name = "NXDevice_Model" };
                    // The download writes the device's serial number and model into each session
                    // file.
                    Assert.True(nvTable.FindItem(serialNo) && nvTable.FindItem(model));
                    Assert.Equal("NX0041", serialNo.Value);
                    Assert.Equal(NXDeviceServer.nxModel, model.Value);
                }
            }
            finally
            {
                server.NXStop();
            }
        }

        [Fact]
        public void Download_EndStates_NoSessionsInRange_Unreachable_ConfigReadFails_DeviceStalls()
        {
            NXDeviceServer server = new NXDeviceServer("127.0.0.42", "NX0042");
            server.NXStart();
            try
            {
                // A range that contains none of the server's sessions.
                NXDeviceItem item = NXRun_Download("127.0.0.42", new DateTime(2024, 7, 1), new DateTime(2024, 8, 1));
                Assert.Equal(NXDeviceItem.enDownloadStateType.enNoSessions, item.NXGet_DownloadState());
                // A run without sessions also clears the to-do flag.
                Assert.False(item.nxToDo);
            }
            finally
            {
                server.NXStop();
            }

            // Nothing listens on 127.0.0.46: the connection is refused.
            NXDeviceItem unreachable = NXRun_Download("127.0.0.46", NXDeviceServer.nxRange_FromUtc, NXDeviceServer.nxRange_ToUtc);
            // A refused connection ends in the error state, not in a time-out.
            Assert.Equal(NXDeviceItem.enDownloadStateType.enError, unreachable.NXGet_DownloadState());
            Assert.False(unreachable.nxToDo);

            // A peer that accepts and closes at once: the config record never arrives.
            TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.43"), 80);
            // ReuseAddress lets port 80 on this address be bound again soon after an earlier
            // socket closed.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            try
            {
                // Takes one connection and closes it at once; the empty catch covers the listener
                // being stopped before any connection arrived.
                listener.BeginAcceptSocket(ar =>
                {
                    try
                    {
                        listener.EndAcceptSocket(ar).Close();
                    }
                    catch (Exception)
                    {
                    }
                }, null);
                NXDeviceItem item = NXRun_Download("127.0.0.43", NXDeviceServer.nxRange_FromUtc, NXDeviceServer.nxRange_ToUtc);
                Assert.Equal(NXDeviceItem.enDownloadStateType.enError, item.NXGet_DownloadState());
                // The device opens the connection but the config record never comes, which is
                // reported as a comms error.
                Assert.Equal("Error in COMMS", item.nxStatus);
            }
            finally
            {
                listener.Stop();
            }

            server = new NXDeviceServer("127.0.0.44", "NX0044", stall: true);
            server.NXStart();
            try
            {
                NXDeviceItem item = NXRun_Download("127.0.0.44", NXDeviceServer.nxRange_FromUtc, NXDeviceServer.nxRange_ToUtc);
                // The stalling server lets the link time out during the first of the two sessions,
                // as the status text shows.
                Assert.Equal(NXDeviceItem.enDownloadStateType.enTimeOut, item.NXGet_DownloadState());
                Assert.Equal("Time-Out Error 1/2", item.nxStatus);
                // After a time-out the item drops its link object.
                Assert.Null(item.nxDeviceWiFi);
            }
            finally
            {
                server.NXStop();
            }
            // None of the four end states may leave a session file behind.
            Assert.Empty(Directory.GetFiles(nxNXDB_Folder));
        }

        [Fact]
        public void Download_StopRequestedInFirstSession_EndsAfterIt_AndPowersDeviceOff()
        {
            NXDeviceServer server = new NXDeviceServer("127.0.0.45", "NX0045");
            server.NXStart();
            try
            {
                // Power-off is set together with the stop, to show that a stopped job still
                // switches the device off.
                NXDeviceItem item = NXRun_Download("127.0.0.45", NXDeviceServer.nxRange_FromUtc, NXDeviceServer.nxRange_ToUtc, powerOff: true, stopInFirstSession: true);

                Assert.Equal(NXDeviceItem.enDownloadStateType.enCompleted, item.NXGet_DownloadState());
                // The status keeps its double space and gives the stop point as the first of two
                // sessions.
                Assert.Equal("EndUser stopped Download  1/2", item.nxStatus);
                // Only the session that was in progress when the stop came is written.
                Assert.Equal(new[] { $"{NXDeviceServer.nxSession_StartUtc[1]:yyyyMMdd_HHmmss}_UTC0000_NX0045.nxdb" }, Directory.GetFiles(nxNXDB_Folder).Select(Path.GetFileName));
                // The server stops when power-off arrives; the 5 s wait covers the command
                // arriving after the completed event.
                Assert.True(server.nxStopped.WaitOne(5000));
                Assert.True(server.isNXPowerOff_Received);
            }
            finally
            {
                server.NXStop();
            }
        }
    }
}
