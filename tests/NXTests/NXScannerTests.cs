using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using NX_AppTemplate;
using Xunit;

namespace NXTests
{
    /// <summary>
    /// The scan connects to port 80 of every 127.0.0.x: it does not run beside the download tests'
    /// device stand-ins (same collection).
    /// </summary>
    [Collection("NX loopback port 80")]
    public class NXScannerTests
    {
        static string NXWinCommands_Folder([CallerFilePath] string thisFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "stubs", "WinCommands"));
        }

        /// <summary>
        /// Listens on port 80 of each address, scans until nFound NX devices are reported, then
        /// stops the scan, which must end with the shutdown event: the devices found, as "IP host".
        /// </summary>
        static List<string> NXScan_Until(string[] deviceIPs, int nFound)
        {
            TcpListener[] devices = deviceIPs.Select(ip => new TcpListener(IPAddress.Parse(ip), 80)).ToArray();
            ConcurrentQueue<NX_NetLan_WiFiItem> found = new ConcurrentQueue<NX_NetLan_WiFiItem>();
            ManualResetEventSlim shutdown = new ManualResetEventSlim();
            NX_NxNet_Scanner nxScanner = new NX_NxNet_Scanner();
            nxScanner.NXScan_NXDeviceItem_FoundEvent += (s, e) => found.Enqueue(e);
            nxScanner.NXScan_ThreadShutdwon_CompleteEvent += (s, e) => shutdown.Set();
            try
            {
                foreach (TcpListener device in devices)
                {
                    device.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    device.Start();
                }
                nxScanner.NXScanningTasks_Start();
                SpinWait.SpinUntil(() => found.Count >= nFound, 20000);
                nxScanner.NXScanningTasks_Stop();
                Assert.True(shutdown.Wait(20000), "no shutdown event after Stop");
            }
            finally
            {
                nxScanner.NXScanningTasks_Stop();
                foreach (TcpListener device in devices)
                    device.Stop();
            }
            return found.Select(x => x.nxIPAddress + " " + x.nxHostname).OrderBy(x => x).ToList();
        }

        /// <summary>
        /// A scan of the NXScan_Subnet setting (127.0.0, tests/NXTests/App.config) with the Windows
        /// command stand-ins of stubs/WinCommands first on PATH: of the three addresses that answer,
        /// the two that the hosts file names NX-… are reported, the third (LAPTOP-0020) is not.
        /// Stop ends the scan with the shutdown event.
        /// </summary>
        [Fact]
        public void Scan_ReportsTheNXHostsOnly_AndStopEndsIt()
        {
            Environment.SetEnvironmentVariable("PATH", NXWinCommands_Folder() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Assert.Equal(new[] { "127.0.0.21 NX-0021", "127.0.0.22 NX-0022" }, NXScan_Until(new[] { "127.0.0.20", "127.0.0.21", "127.0.0.22" }, 2));
        }

        /// <summary>
        /// The only host that answers is 127.0.0.127, the last address of the lower half that a pass
        /// pings: the command stand-ins are copied beside a hosts file naming it NX-0127, with their
        /// own ARP cache (TMPDIR), so no earlier answer reaches the scan.
        /// </summary>
        [Fact]
        public void Scan_ReportsAnNXHostAtTheLastAddressOfAHalf()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "NXScannerTests_" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (string cmd in new[] { "ping", "arp" })
                File.Copy(Path.Combine(NXWinCommands_Folder(), cmd), Path.Combine(folder, cmd));
            File.WriteAllText(Path.Combine(folder, "hosts"), "127.0.0.127    NX-0127\n");
            string path = Environment.GetEnvironmentVariable("PATH"), tmpDir = Environment.GetEnvironmentVariable("TMPDIR");
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("TMPDIR", folder);

            List<string> found;
            try
            {
                found = NXScan_Until(new[] { "127.0.0.127" }, 1);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("TMPDIR", tmpDir);
            }
            // The last pass's pings may still be writing the ARP cache.
            Thread.Sleep(1000);
            Directory.Delete(folder, true);

            Assert.Equal(new[] { "127.0.0.127 NX-0127" }, found);
        }
    }
}
