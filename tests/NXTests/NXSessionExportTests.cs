using NX_Session;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using NXSession = NX_Session.NX_Session;

namespace NXTests
{
    /// <summary>
    /// NX_Session exports (LIF, DAT) and the DAT region's start and finish estimates, on the
    /// session the recording stand-in writes.
    /// </summary>
    public partial class NXSessionTests
    {
        string NXGet_NewFolder()
        {
            string folder = Path.Combine(fx.nxTempFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The GNSS time grid starts 10 samples before the first PVT message and ends 2 after the
        /// last: the PVT rows still pair with their own times, and the grid times with no PVT
        /// message are written as missing, in the whole-session LIF and in each DAT export.
        /// </summary>
        [Theory]
        [InlineData("LIF", false, 12)]
        [InlineData("SessionDAT", false, 0)]
        [InlineData("SessionDAT", true, 1)]
        [InlineData("RegionDAT", false, 0)]
        [InlineData("RegionPVT", false, 0)]
        [InlineData("RegionPVT", true, 1)]
        public void PVT_Rows_PairByTime_WhenTheGridOutrunsThePVTList(string export, bool toTheEnd, int missing)
        {
            string folder = NXGet_NewFolder();
            NXSession session = new NXSession(Path.Combine(fx.nxTempFolder, "session.nxdb"), folder);
            session.NX_LoadFile();
            double[] time = null, speed = null;
            session.NXGet_GNSS_Doppler_Speed_Corrected(ref time, ref speed);
            double[] gridTime = Enumerable.Range(-10, 10).Select(i => Math.Round(time[0] + i * 0.05, 3))
                .Concat(time).Concat(new[] { 1, 2 }.Select(i => Math.Round(time[time.Length - 1] + i * 0.05, 3))).ToArray();
            NXSetField(session, "xData_GNSS_Time_RAW_Resampled", gridTime);
            NXSetField(session, "yData_GNSS_Doppler_Speed_RAW_Resampled", new double[10].Concat(speed).Concat(new double[2]).ToArray());

            // To the end: the region's end zone (3 s) reaches the last grid time.
            double start = Region1.towStart, finish = toTheEnd ? gridTime[gridTime.Length - 1] - 3.01 : Region1.towEnd;
            List<string> lines = null;
            string path = null;
            NX_Dat_Region datRegion = new NX_Dat_Region(session);
            if (export == "LIF")
            {
                session.NX_LIF_Export_LIF_File();
                lines = NXGet_Section(File.ReadAllLines(session.nxGet_Logan_Import_FilenamePath()), "[NX_GNSS_PVT_START]", "[NX_GNSS_PVT_END]");
                Assert.Equal(gridTime.Length + 1, lines.Count);
            }
            else if (export == "SessionDAT")
                session.NX_DAT_Export_DAT_File(folder, start, finish, 3.0, new List<NX_Termporal_Event_Item>(), ref lines, ref path);
            else if (export == "RegionDAT")
                lines = File.ReadAllLines(datRegion.NX_DAT_Export_DAT_File(folder, start, finish, 3.0, new List<NX_Termporal_Event_Item>(), out path)).ToList();
            else
            {
                datRegion.Setup(folder, start, finish, new List<NX_Termporal_Event_Item>());
                datRegion.nxCSV_Get_ListOf_GNSS_PVT(ref lines);
            }
            if (export != "LIF")
                lines = NXGet_Section(lines, "[NX_BEGIN_GNSS_NAV_PVT]", "[NX_END_GNSS_NAV_PVT]");
            Assert.Equal(missing, lines.Count(l => l.Contains("MISSING_PVT")));
        }

        /// <summary>
        /// A DAT export into a folder that holds the base file and a numbered copy past a gap
        /// (session_1 deleted) takes a new name and leaves both files as they were.
        /// </summary>
        [Theory]
        [InlineData("Setup")]
        [InlineData("SessionDAT")]
        [InlineData("RegionDAT")]
        public void DAT_Export_KeepsEveryEarlierExport(string export)
        {
            string folder = NXGet_NewFolder();
            string[] kept = { Path.Combine(folder, "session.nxdat"), Path.Combine(folder, "session_2.nxdat") };
            foreach (string file in kept)
                File.WriteAllText(file, "kept");

            List<NX_Termporal_Event_Item> events = new List<NX_Termporal_Event_Item>();
            NX_Dat_Region datRegion = new NX_Dat_Region(nxSession);
            List<string> lines = null;
            string path = null;
            if (export == "Setup")
            {
                datRegion.Setup(folder, Region1.towStart, Region1.towEnd, events);
                datRegion.NX_DAT_Export_DAT_File();
            }
            else if (export == "SessionDAT")
                nxSession.NX_DAT_Export_DAT_File(folder, Region1.towStart, Region1.towEnd, 3.0, events, ref lines, ref path);
            else
                datRegion.NX_DAT_Export_DAT_File(folder, Region1.towStart, Region1.towEnd, 3.0, events, out path);

            foreach (string file in kept)
                Assert.Equal("kept", File.ReadAllText(file));
            Assert.Equal(3, Directory.GetFiles(folder, "*.nxdat").Length);
        }

        /// <summary>
        /// The finish time of a distance the session never reaches is not a number; a distance it
        /// reaches lies inside the first region.
        /// </summary>
        [Theory]
        [InlineData(100.0, true)]
        [InlineData(1.0e6, false)]
        public void DAT_FinishTimeForTheDistance_NaNWhenNeverReached(double distance, bool reached)
        {
            double finish = 0;
            new NX_Dat_Region(nxSession).NX_Get_FinishTime_ForTheDistance(Region1.towStart, distance, ref finish);
            if (reached)
                Assert.InRange(finish, Region1.towStart, Region1.towEnd);
            else
                Assert.True(double.IsNaN(finish), "finish " + finish);
        }

        /// <summary>
        /// The start-point mean over the ±0.5 s window drops its largest values, so a single
        /// outlier on either side of the start does not reach the mean.
        /// </summary>
        [Theory]
        [InlineData(25)]
        [InlineData(35)]
        public void DAT_StartPointMean_DropsTheOutlier(int outlierIdx)
        {
            double[] tow = Enumerable.Range(0, 61).Select(i => 1000.0 + i * 0.05).ToArray();
            double[] data = tow.Select(t => 1.0).ToArray();
            data[outlierIdx] = 100.0;
            double mean = 0;
            new NX_Dat_Region(nxSession).NX_Find_meanValue_AtStartTime_From_StatsMean(1001.5, tow, data, ref mean);
            Assert.Equal(1.0, mean, 6);
        }

        /// <summary>
        /// The session's position-vector sections write one row per GNSS sample of the region.
        /// </summary>
        [Theory]
        [InlineData("NX_DAT_WriteCSV_PositionVectors_ToList")]
        [InlineData("PRE_VE_NX_DAT_WriteCSV_PositionVectors_ToList")]
        public void DAT_PositionVectorSections_WriteTheRegionRows(string method)
        {
            MethodInfo mi = typeof(NXSession).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            object[] args = mi.GetParameters().Length == 4
                ? new object[] { new List<string>(), Region1.towStart, Region1.towEnd, 0.0 }
                : new object[] { new List<string>(), Region1.towStart, Region1.towEnd };
            mi.Invoke(nxSession, args);

            double[] time = null, speed = null;
            nxSession.NXGet_GNSS_Doppler_Speed_RAW(ref time, ref speed);
            int idxStart, idxEnd;
            nxSession.NX_FindClosest(Region1.towStart, time, out idxStart);
            nxSession.NX_FindClosest(Region1.towEnd, time, out idxEnd);
            List<string> rows = NXGet_Section((List<string>)args[0], "[NX_BEGIN_GNSS_POSITION_VECTORS]", "[NX_END_GNSS_POSITION_VECTORS]");
            Assert.InRange(rows.Count - 1, idxEnd - idxStart, idxEnd - idxStart + 1);
        }
    }
}
