// Stands in for the NX device (hardware): a small TCP server on a loopback address, port 80, that
// answers the program's device link (002 NXDevice_NxNet_WiFi_Client.cs, whose top comment gives the
// wire protocol) from a memory of 512-byte blocks:
//   block 0 config record (serial number, model, SSID, SSID password), block 1 session list,
//   blocks 2.. the recorded sessions, each the NX byte stream of NXSessionRecorder.NXRecord_Session.
// The sessions start (UTC) at:
//   2024-06-01 07:00:00   before the range
//   2024-06-04 07:30:00   inside  the range
//   2024-06-06 17:45:00   inside  the range
//   2024-06-12 07:00:00   after   the range
// where the range is nxRange_FromUtc 2024-06-03 00:00 to nxRange_ToUtc 2024-06-10 00:00 (UTC).
// A power-off request is printed ("<serialNo>: power-off received"), kept in isNXPowerOff_Received,
// and stops the server. With stall, a read of session data sends half of its blocks and then
// nothing more, so the program's time-out path runs.
// Command line: NXDeviceStandIn.exe serve <ip> <serialNo> [stall]; tests start it in-process.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NXDeviceStandIn
{
    public class NXDeviceServer
    {
        public static readonly DateTime[] nxSession_StartUtc =
        {
            new DateTime(2024, 6, 1, 7, 0, 0, DateTimeKind.Utc),
            new DateTime(2024, 6, 4, 7, 30, 0, DateTimeKind.Utc),
            new DateTime(2024, 6, 6, 17, 45, 0, DateTimeKind.Utc),
            new DateTime(2024, 6, 12, 7, 0, 0, DateTimeKind.Utc),
        };
        public static readonly DateTime nxRange_FromUtc = new DateTime(2024, 6, 3, 0, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime nxRange_ToUtc = new DateTime(2024, 6, 10, 0, 0, 0, DateTimeKind.Utc);

        public const string nxModel = "NX-StandIn";
        public const int nxBlockSize = 512;

        public string nxIPAddress;
        public string nxSerialNo;
        public bool isStall;
        public volatile bool isNXPowerOff_Received = false;
        /// <summary>
        /// Set when the server has stopped (power-off or NXStop).
        /// </summary>
        public ManualResetEvent nxStopped = new ManualResetEvent(false);

        static byte[][] nxSessionStreams = null;
        byte[] nxMemory;
        TcpListener nxListener = null;
        Socket nxClient = null;
        Thread nxServerThread = null;
        volatile bool isStopping = false;

        public NXDeviceServer(string ipAddress, string serialNo, bool stall = false)
        {
            nxIPAddress = ipAddress;
            nxSerialNo = serialNo;
            isStall = stall;
            nxMemory = NXBuild_Memory();
        }

        /// <summary>
        /// Config record, session list and the sessions, as the device's block memory.
        /// </summary>
        byte[] NXBuild_Memory()
        {
            lock (nxSession_StartUtc)
            {
                if (nxSessionStreams == null)
                {
                    nxSessionStreams = new byte[nxSession_StartUtc.Length][];
                    for (int i = 0; i < nxSession_StartUtc.Length; i++)
                        nxSessionStreams[i] = NXSessionRecorder.NXRecord_Session(nxSession_StartUtc[i]);
                }
            }
            int blockCount = 2;
            foreach (byte[] stream in nxSessionStreams)
                blockCount += (stream.Length + nxBlockSize - 1) / nxBlockSize;
            byte[] memory = new byte[blockCount * nxBlockSize];

            Encoding.ASCII.GetBytes("NXC0").CopyTo(memory, 0);
            Encoding.ASCII.GetBytes(nxSerialNo).CopyTo(memory, 4);
            Encoding.ASCII.GetBytes(nxModel).CopyTo(memory, 36);
            Encoding.ASCII.GetBytes("NxNet_" + nxSerialNo).CopyTo(memory, 68);
            Encoding.ASCII.GetBytes("nxnet-standin").CopyTo(memory, 100);

            BitConverter.GetBytes((uint)nxSessionStreams.Length).CopyTo(memory, nxBlockSize);
            uint block = 2;
            for (int i = 0; i < nxSessionStreams.Length; i++)
            {
                uint count = (uint)((nxSessionStreams[i].Length + nxBlockSize - 1) / nxBlockSize);
                int entry = nxBlockSize + 4 + i * 12;
                BitConverter.GetBytes((uint)(nxSession_StartUtc[i] - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).CopyTo(memory, entry);
                BitConverter.GetBytes(block).CopyTo(memory, entry + 4);
                BitConverter.GetBytes(count).CopyTo(memory, entry + 8);
                nxSessionStreams[i].CopyTo(memory, block * nxBlockSize);
                block += count;
            }
            return memory;
        }

        public void NXStart()
        {
            nxListener = new TcpListener(IPAddress.Parse(nxIPAddress), 80);
            nxListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            nxListener.Start();
            nxServerThread = new Thread(NXServe) { IsBackground = true, Name = "NXDeviceServer " + nxSerialNo };
            nxServerThread.Start();
        }

        /// <summary>
        /// Closes the listener and any connection; waits up to 2 s for the server thread.
        /// </summary>
        public void NXStop()
        {
            isStopping = true;
            nxListener?.Stop();
            Socket client = nxClient;
            if (client != null)
                client.Close();
            if ((nxServerThread != null) && (Thread.CurrentThread != nxServerThread))
                nxServerThread.Join(2000);
            nxStopped.Set();
        }

        void NXServe()
        {
            while (!isStopping)
            {
                try
                {
                    nxClient = nxListener.AcceptSocket();
                }
                catch (Exception)
                {
                    break;
                }
                try
                {
                    NXServe_Client(nxClient);
                }
                catch (Exception)
                {
                }
                nxClient.Close();
            }
        }

        void NXServe_Client(Socket client)
        {
            byte[] request = new byte[9];
            while (NXReceive_All(client, request))
            {
                uint address = BitConverter.ToUInt32(request, 1);
                uint count = BitConverter.ToUInt32(request, 5);
                if (request[0] == (byte)'P')
                {
                    isNXPowerOff_Received = true;
                    Console.WriteLine(nxSerialNo + ": power-off received");
                    NXStop();
                    return;
                }
                if (request[0] == (byte)'R')
                {
                    bool stall = isStall && (address >= 2);
                    byte[] reply = new byte[(stall ? count / 2 : count) * nxBlockSize];
                    long offset = (long)address * nxBlockSize;
                    if (offset < nxMemory.Length)
                        Array.Copy(nxMemory, offset, reply, 0, Math.Min(reply.Length, nxMemory.Length - offset));
                    client.Send(reply);
                    if (stall)
                    {
                        // Sends nothing more; waits until the program closes the connection.
                        while (client.Receive(request) > 0)
                        {
                        }
                        return;
                    }
                }
            }
        }

        static bool NXReceive_All(Socket client, byte[] buffer)
        {
            int received = 0;
            while (received < buffer.Length)
            {
                int n = client.Receive(buffer, received, buffer.Length - received, SocketFlags.None);
                if (n == 0)
                    return false;
                received += n;
            }
            return true;
        }
    }
}
