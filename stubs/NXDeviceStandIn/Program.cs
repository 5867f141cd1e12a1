// Stands in for the NX device (hardware) that records sessions and serves them. Command line:
//   NXDeviceStandIn.exe record <path.nxdb|path.ubx> [startUtc ISO]   writes one recorded session
//   NXDeviceStandIn.exe serve <ip> <serialNo> [stall]                 serves the device on ip:80 until
//                                                                     power-off (see NXDeviceServer.cs)
using System;
using System.Globalization;
using System.IO;

namespace NXDeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// Session start when none is given, so a recording is the same every run.
        /// </summary>
        public static readonly DateTime nxDefault_StartUtc = new DateTime(2024, 6, 4, 7, 30, 0, DateTimeKind.Utc);

        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "record")
            {
                DateTime startUtc = nxDefault_StartUtc;
                if (args.Length >= 3)
                    startUtc = DateTime.Parse(args[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

                byte[] stream = NXSessionRecorder.NXRecord_Session(startUtc);
                if (string.Equals(Path.GetExtension(args[1]), ".ubx", StringComparison.OrdinalIgnoreCase))
                    NXSessionRecorder.NXSave_UBX(args[1], stream);
                else
                    NXSessionRecorder.NXSave_NXDB(args[1], stream);
                Console.WriteLine("recorded " + args[1] + ": session " + startUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) +
                    " UTC, " + NXSessionRecorder.nxSession_Duration_s + " s, " + stream.Length + " bytes");
                return 0;
            }

            if (args.Length >= 3 && args[0] == "serve")
            {
                NXDeviceServer server = new NXDeviceServer(args[1], args[2], (args.Length >= 4) && (args[3] == "stall"));
                server.NXStart();
                Console.WriteLine("NX device " + args[2] + " serving on " + args[1] + ":80");
                server.nxStopped.WaitOne();
                return 0;
            }

            Console.Error.WriteLine("usage: NXDeviceStandIn.exe record <path.nxdb|path.ubx> [startUtc ISO]");
            Console.Error.WriteLine("       NXDeviceStandIn.exe serve <ip> <serialNo> [stall]");
            return 1;
        }
    }
}
