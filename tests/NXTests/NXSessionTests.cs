using NX_Session;
using NXDatabase_MsgStreamDecoder;
using NXDeviceStandIn;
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
    /// One session recorded by the stand-in into a temp folder and loaded once (.nxdb) for all
    /// NXSessionTests. Paths use the code's backslash joins: run with MONO_IOMAP=all.
    /// </summary>
    public class NXSessionFixture : IDisposable
    {
        /// <summary>
        /// A fixed UTC start makes the recording and its times of week identical on every run;
        /// nxTOW0 and every recorder lookup below are offsets from it.
        /// </summary>
        public static readonly DateTime nxStartUtc = new DateTime(2024, 6, 4, 7, 30, 0, DateTimeKind.Utc);
        /// <summary>
        /// A GUID in the folder name keeps concurrent test runs from sharing files; Dispose removes
        /// the folder with everything the tests exported into it.
        /// </summary>
        public readonly string nxTempFolder = Path.Combine(Path.GetTempPath(), "NXSessionTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The raw recorded stream is kept so the UBX load test can write the same recording in its
        /// other container and compare the two loads.
        /// </summary>
        public readonly byte[] nxStream;
        /// <summary>
        /// Shared by every test of the class: a test that changes one of its fields leaves that
        /// change for the tests that run after it.
        /// </summary>
        public readonly NXSession nxSession;
        /// <summary>
        /// Time of week (s) of the session start.
        /// </summary>
        public readonly double nxTOW0;

        /// <summary>
        /// Order matters: the folder must exist before the .nxdb is saved, and NX_LoadFile must
        /// finish before any test reads series or regions from nxSession.
        /// </summary>
        public NXSessionFixture()
        {
            Directory.CreateDirectory(nxTempFolder);
            nxStream = NXSessionRecorder.NXRecord_Session(nxStartUtc);
            NXSessionRecorder.NXSave_NXDB(Path.Combine(nxTempFolder, "session.nxdb"), nxStream);
            // Dividing by 1000 turns the recorder's milliseconds into the seconds the session
            // uses, so time[0] can be compared with nxTOW0 + 1.0.
            nxTOW0 = NXSessionRecorder.NXGet_TOW_ms(nxStartUtc, 0) / 1000.0;
            nxSession = new NXSession(Path.Combine(nxTempFolder, "session.nxdb"), nxTempFolder);
            nxSession.NX_LoadFile();
        }

        public void Dispose()
        {
            // Recursive delete, because the tests leave .ubx, LIF and DAT files beside the .nxdb.
            Directory.Delete(nxTempFolder, true);
        }

        /// <summary>
        /// Distance (m) the recording covers between two times of week, from its speed.
        /// </summary>
        public double NXGet_RecordedDistance(double towFrom, double towTo)
        {
            // A rectangle sum in 1 ms steps: TOWs become seconds since the start by subtracting
            // nxTOW0, and each step adds speed times 0.001; 10 s at 4 m/s gives 10000 steps of
            // 0.004 m, that is 40 m. Callers compare against it with a tolerance of about 1 m.
            double distance = 0, lat, lon, speed;
            for (double t = towFrom - nxTOW0; t < towTo - nxTOW0; t += 0.001)
            {
                NXSessionRecorder.NXGet_Course_At(t, out lat, out lon, out speed);
                distance += speed * 0.001;
            }
            return distance;
        }
    }

    /// <summary>
    /// NX_Session (001) jobs on a session written by the recording stand-in, then the rules they
    /// rest on.
    /// </summary>
    public partial class NXSessionTests : IClassFixture<NXSessionFixture>
    {
        /// <summary>
        /// Gives the tests the temp folder, the start TOW and the recorded-distance helper.
        /// </summary>
        readonly NXSessionFixture fx;
        readonly NXSession nxSession;

        /// <summary>
        /// xUnit builds a new NXSessionTests for each test but passes the same fixture each time,
        /// so only the fixture's state carries across tests.
        /// </summary>
        public NXSessionTests(NXSessionFixture fixture)
        {
            fx = fixture;
            nxSession = fixture.nxSession;
        }

        /// <summary>
        /// The first region the load found; the tests that use it rely on the load finding regions
        /// at all, which Regions_FoundWhereTheRecordingPaddles_WithoutLag checks.
        /// </summary>
        NXSession.NX_PaddleRegionItem Region1 { get { return nxSession.nxPaddleRegionList[0]; } }

        /// <summary>
        /// Lines between a section's begin and end markers.
        /// </summary>
        static List<string> NXGet_Section(IList<string> lines, string begin, string end)
        {
            // IndexOf takes the first occurrence of each marker: for lines A, x, y, B with begin A
            // and end B, b is 0 and e is 3, and Skip(1).Take(2) returns x, y. A missing marker, or
            // an end before its begin, fails the assert with both marker names in the message.
            int b = lines.IndexOf(begin), e = lines.IndexOf(end);
            Assert.True(b >= 0 && e > b, begin + " .. " + end);
            return lines.Skip(b + 1).Take(e - b - 1).ToList();
        }

        static object NXInvoke(object target, string method, params object[] args)
        {
            // Only non-public instance methods are found; a public or misspelled name yields null
            // and Invoke then throws. Invoke writes ref and out results back into args, which is
            // how the tests read results from args afterwards.
            MethodInfo mi = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
            return mi.Invoke(target, args);
        }

        static void NXSetField(object target, string field, object value)
        {
            // GetField with these flags does not return private fields declared in a base class,
            // which is why the sync-list test looks one BaseType up.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        static object NXGetField(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// The same recorded stream loaded from .nxdb and from .ubx must give the same PVT times,
        /// IMU count and region count.
        /// </summary>
        [Fact]
        public void Load_NXDB_And_UBX_GiveTheRecordedSamples()
        {
            double[] time = null, speed = null, imuTime = null, accX = null;
            nxSession.NXGet_GNSS_Doppler_Speed_RAW(ref time, ref speed);
            nxSession.Get_IMU_AccX_RAW(ref imuTime, ref accX);
            // The PVT list leaves out the first 40 and last 20 GNSS messages (an ACK, then PVT and
            // DOP alternate): PVT epochs 20 .. 3189.
            Assert.Equal(NXSessionRecorder.nxGNSS_SampleCount - 30, time.Length);
            // At 20 Hz, PVT epoch 20 lies 20 × 0.05 s = 1.0 s after the start, matching the first
            // PVT row the list keeps.
            Assert.Equal(fx.nxTOW0 + 1.0, time[0], 3);
            // A window of five samples either way lets the load drop or add IMU samples at the
            // ends of the recording.
            Assert.InRange(imuTime.Length, NXSessionRecorder.nxIMU_SampleCount - 5, NXSessionRecorder.nxIMU_SampleCount + 5);

            string ubxPath = Path.Combine(fx.nxTempFolder, "session.ubx");
            NXSessionRecorder.NXSave_UBX(ubxPath, fx.nxStream);
            NXSession ubxSession = new NXSession(ubxPath, fx.nxTempFolder);
            ubxSession.NX_LoadFile();
            double[] ubxTime = null, ubxSpeed = null;
            ubxSession.NXGet_GNSS_Doppler_Speed_RAW(ref ubxTime, ref ubxSpeed);
            // Assert.Equal on two arrays compares element by element, so both containers must
            // yield exactly the same PVT times.
            Assert.Equal(time, ubxTime);
            Assert.Equal(imuTime.Length, ubxSession.NXGet_IMU_RAW_Time_LAG_Corrected().Length);
            Assert.Equal(nxSession.nxPaddleRegionList.Count, ubxSession.nxPaddleRegionList.Count);
        }

        [Fact]
        public void GNSS_SpeedSeries_FollowTheRecordedSpeed()
        {
            double[] time = null, speed = null;
            nxSession.NXGet_GNSS_Doppler_Speed_Corrected(ref time, ref speed);
            Assert.Equal(time.Length, speed.Length);
            // Each corrected speed sample is compared with the recorder's speed at the same offset
            // from the start; the largest absolute difference must stay within 0.01 m/s.
            double maxDiff = 0, recorded;
            for (int i = 0; i < time.Length; i++)
            {
                NXSessionRecorder.NXGet_Course_At(time[i] - fx.nxTOW0, out double la, out double lo, out recorded);
                maxDiff = Math.Max(maxDiff, Math.Abs(speed[i] - recorded));
            }
            Assert.InRange(maxDiff, 0, 0.01);

            // The 100 Hz spline of the speed: five points per 20 Hz sample, in time order to the end.
            double[] time100, speed100;
            // 0.05 s in, 0.01 s out: five output points per input sample, including four after the
            // last input time, so that time sits at the fifth point from the end.
            nxSession.NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(0.05, 0.01, out time100, out speed100);
            Assert.Equal(5 * time.Length, time100.Length);
            for (int i = 1; i < time100.Length; i++)
                Assert.True(time100[i] > time100[i - 1], "100 Hz time goes back at " + i);
            Assert.Equal(time[time.Length - 1], time100[time100.Length - 5], 3);

            // Ramp to 4 m/s over 5 s: 0.8 m/s^2 in its middle.
            double[] accTime = null, acc = null;
            // Acceleration 2.5 s after region 1 starts lies in the middle of its speed ramp, where
            // the recorder's acceleration is the region speed divided by the ramp length.
            nxSession.NXGet_GNSS_Doppler_Acceleration(ref accTime, ref acc);
            int idx;
            nxSession.NX_FindClosest(fx.nxTOW0 + NXSessionRecorder.nxRegion1_Start_s + 2.5, accTime, out idx);
            // Assert.Equal with precision 1 rounds both values to one decimal before comparing.
            Assert.Equal(NXSessionRecorder.nxRegion1_Speed_mps / NXSessionRecorder.nxRamp_s, acc[idx], 1);
        }

        [Fact]
        public void IMU_Series_ScaledToTheRecordedAcceleration()
        {
            double[] time = null, accX = null, accZTime = null, accZ = null;
            nxSession.NXGet_IMU_AccX(ref time, ref accX);
            nxSession.Get_IMU_AccZ_RAW(ref accZTime, ref accZ);
            Assert.Equal(time.Length, accX.Length);
            // Consecutive IMU times differ by 0.01 s: the AccX series is on a fixed 100 Hz grid.
            Assert.Equal(0.01, time[1] - time[0], 6);
            // AccZ holds 1 g at the recorded 4 g scale read from the session properties.
            Assert.Equal(9.80665, Math.Abs(accZ.Average()), 1);

            int idx;
            nxSession.NX_FindClosest(fx.nxTOW0 + NXSessionRecorder.nxRegion1_Start_s + 2.5, time, out idx);
            // AccX, scaled to m/s^2, must match the GNSS ramp acceleration at the same instant:
            // 2.5 s into region 1.
            Assert.Equal(NXSessionRecorder.nxRegion1_Speed_mps / NXSessionRecorder.nxRamp_s, accX[idx], 1);
            // At 85 s after the start the test expects AccX of about 0, so the recording must not
            // accelerate there.
            nxSession.NX_FindClosest(fx.nxTOW0 + 85.0, time, out idx);
            Assert.Equal(0.0, accX[idx], 1);
        }

        [Fact]
        public void Regions_FoundWhereTheRecordingPaddles_WithoutLag()
        {
            double[][] recorded =
            {
                new[] { NXSessionRecorder.nxRegion1_Start_s, NXSessionRecorder.nxRegion1_End_s },
                new[] { NXSessionRecorder.nxRegion2_Start_s, NXSessionRecorder.nxRegion2_End_s },
            };
            // Exactly two regions: one for each paddling stretch of the recording.
            Assert.Equal(2, nxSession.nxPaddleRegionList.Count);
            for (int i = 0; i < 2; i++)
            {
                NXSession.NX_PaddleRegionItem region = nxSession.nxPaddleRegionList[i];
                // A found start may lie up to one ramp length after the recorded start, and a
                // found end up to one ramp length before the recorded end, but neither outside the
                // recorded stretch.
                Assert.InRange(region.towStart - fx.nxTOW0, recorded[i][0], recorded[i][0] + NXSessionRecorder.nxRamp_s);
                Assert.InRange(region.towEnd - fx.nxTOW0, recorded[i][1] - NXSessionRecorder.nxRamp_s, recorded[i][1]);
                Assert.Equal(NXSession.RegionStateType.RS_MetabolicEffort, region.RegionState);
                // IMU and GNSS are recorded on the same clock.
                Assert.InRange(region._lagPeriodCorrection, -0.02, 0.02);
            }
        }

        [Fact]
        public void StrokeEvents_AtTheRecordedStrokeRate()
        {
            // Both detectors run on the same region and are held to the same count and rate.
            List<NX_Stroke_EventDetector_Item> kayak = null, rowing = null;
            nxSession.NX_GetStrokeEvents_From_AccX_For_Kayaking(Region1.towStart, Region1.towEnd, ref kayak);
            nxSession.NX_GetStrokeEvents_From_Rowing_Analysis(Region1.towStart, Region1.towEnd, ref rowing);
            // 50 s of 1 Hz strokes between the ramps.
            foreach (List<NX_Stroke_EventDetector_Item> strokes in new[] { kayak, rowing })
            {
                // 47 to 51 strokes allows for strokes gained or lost at the ramps around the 50 s
                // of steady strokes.
                Assert.InRange(strokes.Count, 47, 51);
                // Rate is intervals over span: 50 strokes with 49 s between the first and last
                // give 49 / 49 = 1.0 Hz.
                double rate = (strokes.Count - 1) / (strokes.Last().time_IMU_Start - strokes[0].time_IMU_Start);
                Assert.Equal(NXSessionRecorder.nxStrokeRate_Hz, rate, 2);
            }
        }

        [Fact]
        public void PositionVectors_AndOdometer_GiveTheRecordedDistance()
        {
            // The reference distance comes from the recorder's own speed, not from any position
            // data of the session.
            double expected = fx.NXGet_RecordedDistance(Region1.towStart, Region1.towEnd);
            double[] time = null, speed = null;
            nxSession.NXGet_GNSS_Doppler_Speed_RAW(ref time, ref speed);
            int idxStart, idxEnd;
            // The vector and odometer lists are read at idxEnd, so they are indexed by GNSS sample
            // of the whole session, not from the region start.
            nxSession.NX_FindClosest(Region1.towStart, time, out idxStart);
            nxSession.NX_FindClosest(Region1.towEnd, time, out idxEnd);

            List<double> northSouth, eastWest, fromOrigin;
            nxSession.NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(Region1.towStart, Region1.towEnd, out northSouth, out eastWest, out fromOrigin);
            double[] odometer;
            // The end index is passed as idxEnd + 1 so that the odometer also covers the sample at
            // idxEnd.
            nxSession.NX_Get_Builds_Odometer_From_XYData_Arrays(idxStart, idxEnd + 1, eastWest.ToArray(), northSouth.ToArray(), out odometer);
            Assert.InRange(odometer[idxEnd], expected - 1.0, expected + 1.0);
            // Heading 60 degrees: east over north is tan(60).
            Assert.Equal(Math.Tan(Math.PI / 3), eastWest[idxEnd] / northSouth[idxEnd], 2);

            double[] haversine = null;
            nxSession.NX_Get_LatLon_Odometer_RAW_HAV(Region1.towStart, Region1.towEnd, ref haversine);
            // The Haversine odometer is read one index earlier, at idxEnd - 1, and held to within
            // 1 % of the recorded distance.
            Assert.InRange(haversine[idxEnd - 1], expected * 0.99, expected * 1.01);

            double lat = 0, lon = 0, hamsl = 0, hae = 0;
            // The mean position at the region start becomes the ECEF origin for the next builder.
            nxSession.NX_Find_LatLon_AtTime_From_StatsMean(Region1.towStart, ref lat, ref lon, ref hamsl, ref hae);
            List<double> ecefNS = null, ecefEW = null, ecefPV = null;
            nxSession.NX_Build_PositionVectos_X_Y_XY_ECEF_HIGH_PRECISION_CONVERTER(Region1.towStart, Region1.towEnd, lat, lon, hamsl, ref ecefNS, ref ecefEW, ref ecefPV);
            // The course keeps one heading, so the distance from the origin follows the distance
            // covered; the range allows up to 3 m above it and nothing below it.
            Assert.InRange(ecefPV[idxEnd], expected, expected + 3.0);
        }

        [Fact]
        public void LIF_File_HasEverySectionFilled()
        {
            // The LIF export writes to the path that nxGet_Logan_Import_FilenamePath returns,
            // which is read back right away.
            nxSession.NX_LIF_Export_LIF_File();
            string[] lines = File.ReadAllLines(nxSession.nxGet_Logan_Import_FilenamePath());
            double[] time = null, speed = null;
            nxSession.NXGet_GNSS_Doppler_Speed_Corrected(ref time, ref speed);

            // Assert.Contains on a list matches a whole line, so a metadata line must equal this
            // text exactly.
            Assert.Contains("Serial-No,NX-0", NXGet_Section(lines, "[NX_FILE_METADATA_START]", "[NX_FILE_METADATA_END]"));
            Assert.Contains("NX_Session_Filename,session.nxdb", NXGet_Section(lines, "[NX_SESSION_METADATA_START]", "[NX_SESSION_METADATA_END]"));
            List<string> pvt = NXGet_Section(lines, "[NX_GNSS_PVT_START]", "[NX_GNSS_PVT_END]");
            // One row per corrected PVT sample plus one title row, and none of them marked as
            // missing.
            Assert.Equal(time.Length + 1, pvt.Count);
            Assert.DoesNotContain(pvt, l => l.Contains("MISSING_PVT"));
            Assert.Equal(nxSession.NXGet_IMU_RAW_Time_LAG_Corrected().Length + 1, NXGet_Section(lines, "[NX_IMU_DATA_START]", "[NX_IMU_DATA_END]").Count);
            // The DOP section is only held to a range, from the PVT count up to the GNSS message
            // count plus its title row.
            Assert.InRange(NXGet_Section(lines, "[NX_GNSS_NAV_DOP_START]", "[NX_GNSS_NAV_DOP_END]").Count, NXSessionRecorder.nxGNSS_SampleCount - 30, NXSessionRecorder.nxGNSS_SampleCount + 1);
        }

        [Fact]
        public void DAT_File_HasEverySectionFilled()
        {
            List<NX_Stroke_EventDetector_Item> strokes = null;
            nxSession.NX_GetStrokeEvents_From_AccX_For_Kayaking(Region1.towStart, Region1.towEnd, ref strokes);
            // Each kayak stroke start becomes one temporal event, so the events section must hold
            // one row per stroke plus its title.
            List<NX_Termporal_Event_Item> events = strokes.Select(s => new NX_Termporal_Event_Item { EventTime = s.time_IMU_Start, Label = "StokeStart" }).ToList();

            NX_Dat_Region datRegion = new NX_Dat_Region(nxSession);
            datRegion.Setup(fx.nxTempFolder, Region1.towStart, Region1.towEnd, events);
            datRegion.NX_DAT_Export_DAT_File();
            string[] lines = File.ReadAllLines(datRegion.nxDat_FilenamePath);

            string[][] sections =
            {
                new[] { "[NX_BEGIN_FILE_METADATA]", "[NX_END_FILE_METADATA]" },
                new[] { "[NX_BEGIN_REGION_METADATA]", "[NX_END_REGION_METADATA]" },
                new[] { "[NX_BEGIN_TEMPORAL_EVENTS]", "[NX_END_TEMPORAL_EVENTS]" },
                new[] { "[NX_BEGIN_GNSS_NAV_PVT]", "[NX_END_GNSS_NAV_PVT]" },
                new[] { "[NX_BEGIN_IMU_VECTORS]", "[NX_END_IMU_VECTORS]" },
                new[] { "[NX_BEGIN_GNSS_NAV_DOP]", "[NX_END_GNSS_NAV_DOP]" },
                new[] { "[NX_BEGIN_GNSS_POSITION_VECTORS]", "[NX_END_GNSS_POSITION_VECTORS]" },
                new[] { "[NX_BEGIN_100HZ_ARRAYS]", "[NX_END_100HZ_ARRAYS]" },
            };
            foreach (string[] s in sections)
                Assert.True(NXGet_Section(lines, s[0], s[1]).Count > 3, s[0]);
            Assert.Equal(events.Count + 1, NXGet_Section(lines, "[NX_BEGIN_TEMPORAL_EVENTS]", "[NX_END_TEMPORAL_EVENTS]").Count);
            Assert.DoesNotContain(NXGet_Section(lines, "[NX_BEGIN_GNSS_NAV_PVT]", "[NX_END_GNSS_NAV_PVT]"), l => l.Contains("MISSING_PVT"));

            // The odometer at the finish line: FINISH_TIME;tow;elapsed;x;y;fromOrigin;odometer
            string finish = lines.First(l => l.StartsWith("FINISH_TIME") && l.Split(';').Length == 7);
            double expected = fx.NXGet_RecordedDistance(Region1.towStart, Region1.towEnd);
            Assert.InRange(double.Parse(finish.Split(';')[6]), expected - 1.0, expected + 1.0);
        }

        /// <summary>
        /// The DAT position-vector columns: veX is the east-west vector, veY the north-south one.
        /// </summary>
        [Fact]
        public void DAT_PositionVectorColumns_XIsEastWest()
        {
            NX_Dat_Region datRegion = new NX_Dat_Region(nxSession);
            string path;
            // This overload names its output file and returns the path through out.
            datRegion.NX_DAT_Export_DAT_File(fx.nxTempFolder, Region1.towStart, Region1.towEnd, 3.0, new List<NX_Termporal_Event_Item>(), out path);
            List<string> rows = NXGet_Section(File.ReadAllLines(path), "[NX_BEGIN_GNSS_POSITION_VECTORS]", "[NX_END_GNSS_POSITION_VECTORS]");
            // Row 0 is the title; the finish lies 3 s (60 rows) before the last row.
            string[] finish = rows[rows.Count - 61].Split(';');
            // Field 2 holds veX and field 3 holds veY; with the course heading 60 degrees from
            // north, veX over veY must be tan(60°), about 1.732.
            double veX = double.Parse(finish[2].Replace("veX:", ""));
            double veY = double.Parse(finish[3].Replace("veY:", ""));
            Assert.Equal(Math.Tan(Math.PI / 3), veX / veY, 2);
        }

        /// <summary>
        /// The Haversine builder of a DAT region reads its lists with the region's own indexes,
        /// as the WELVAVEL builder does: both give the same finish distance and odometer.
        /// </summary>
        [Fact]
        public void DAT_HaversinePositionVectors_AgreeWithWELVAVEL()
        {
            // Setup must run before either builder, and each builder before its CSV list is read.
            NX_Dat_Region datRegion = new NX_Dat_Region(nxSession);
            datRegion.Setup(fx.nxTempFolder, Region1.towStart, Region1.towEnd, new List<NX_Termporal_Event_Item>());
            datRegion.nxBuild_PositionVectors_ECEF_WELVAVEL();
            datRegion.nxBuild_PositionVectors_Haversine();
            List<string> welvavel = null, haversine = null;
            datRegion.nxCSV_Get_ListOf_PositionVectors_ECEF_WELVAVEL(ref welvavel);
            datRegion.nxCSV_Get_ListOf_PositionVectors_Haversine(ref haversine);

            // FINISH_TIME;tow;elapsed;x;y;fromOrigin;odometer
            string[] w = welvavel.First(l => l.StartsWith("FINISH_TIME") && l.Split(';').Length == 7).Split(';');
            string[] h = haversine.First(l => l.StartsWith("FINISH_TIME") && l.Split(';').Length == 7).Split(';');
            // Field 5 is the distance from the origin and field 6 the odometer; the two builders
            // must agree to within 1 m on each.
            Assert.InRange(double.Parse(h[5]) - double.Parse(w[5]), -1.0, 1.0);
            Assert.InRange(double.Parse(h[6]) - double.Parse(w[6]), -1.0, 1.0);
        }

        [Fact]
        public void FindClosest_TiesGoLater_EndsClamp_OrThrowPastTheEnd()
        {
            // Four sorted values: 2.5 lies halfway between 2.0 and 3.0 and goes to index 2, the
            // later one, while 2.4 goes to index 1. A target below the first value clamps to index
            // 0, the last value itself gives index 3, and anything past the last value throws.
            double[] data = { 1.0, 2.0, 3.0, 4.0 };
            int idx;
            nxSession.NX_FindClosest(2.5, data, out idx);
            Assert.Equal(2, idx);
            nxSession.NX_FindClosest(2.4, data, out idx);
            Assert.Equal(1, idx);
            nxSession.NX_FindClosest(0.0, data, out idx);
            Assert.Equal(0, idx);
            nxSession.NX_FindClosest(4.0, data, out idx);
            Assert.Equal(3, idx);
            Assert.Throws<InvalidOperationException>(() => nxSession.NX_FindClosest(4.1, data, out idx));

            // Before is strict: 2.0 gives index 0 (value 1.0), and 1.0 has nothing before it, so
            // -1. After 2.5 gives index 2 (value 3.0).
            nxSession.NX_FindClosestBefore(2.0, data, out idx);
            Assert.Equal(0, idx);
            nxSession.NX_FindClosestBefore(1.0, data, out idx);
            Assert.Equal(-1, idx);
            nxSession.NX_FindClosestAfter(2.5, data, out idx);
            Assert.Equal(2, idx);
        }

        /// <summary>
        /// A lag inserts samples inside the region and deletes as many at its other end, on the
        /// sides its sign chooses: the series keeps its length, the region's data move by the lag
        /// count and everything outside the region keeps its index.
        /// </summary>
        [Theory]
        [InlineData("NX_AdjustSyncLAG_Of_Speed_Region_With_INS_DEL", 3, 103)]
        [InlineData("NX_AdjustSyncLAG_Of_Speed_Region_With_INS_DEL", -3, 97)]
        [InlineData("NX_AdjustSyncLAG_Of_Region_With_INS_DEL", 3, 97)]
        public void LagInsertDelete_KeepsTheSeriesLength_AndTheDataOutsideTheRegion(string method, int lagCount, double valueAt100)
        {
            // Values equal to their indexes, so a value read back shows where each sample came
            // from; the region runs from index 50 to 150, and the last argument is the lag in
            // seconds at 0.01 s per sample.
            List<double> original = Enumerable.Range(0, 200).Select(i => (double)i).ToList();
            NXSession session = new NXSession("lag.nxdb");
            object[] args = { new List<double>(original), 50, 150, lagCount, lagCount * 0.01 };
            NXInvoke(session, method, args);
            List<double> list = (List<double>)args[0];
            Assert.Equal(original.Count, list.Count);
            // Value 103 at index 100 means the region data moved three places toward the start; 97
            // means they moved three places later. The speed variant goes by the sign of the lag,
            // and the other method moves a lag of 3 the opposite way.
            Assert.Equal(valueAt100, list[100]);
            // Indexes below 40 and from 151 on must be untouched; the non-decreasing check then
            // requires every inserted value to fit between its neighbours.
            Assert.Equal(original.Take(40), list.Take(40));
            Assert.Equal(original.Skip(151), list.Skip(151));
            for (int i = 1; i < list.Count; i++)
                Assert.True(list[i] >= list[i - 1], method + " out of order at " + i);
        }

        /// <summary>
        /// The AccX baseline is the mean AccX of the gaps between regions in which the speed falls
        /// by more than 0.65 m/s per second; a gap that is only drifting slower does not count.
        /// </summary>
        [Fact]
        public void BaselineGate_TakesOnlyGapsWithASteepSlowdown()
        {
            // 20 Hz speed and 100 Hz AccX over 40 s: regions 0-10 s, 13-23 s, 28-40 s at 4 m/s;
            // gap A (10-13 s) slows 1 m/s per s with AccX 0.3, gap B (23-28 s) 0.2 m/s per s with AccX 0.9.
            double[] gnssTime = Enumerable.Range(0, 800).Select(i => 1000.0 + i * 0.05).ToArray();
            // Speed at 20 Hz: gap A falls from 4 to 1 m/s over 3 s (1 m/s per s, above 0.65), gap
            // B from 4 to 3 m/s over 5 s (0.2 m/s per s, below it).
            double[] speed = gnssTime.Select(t => t >= 1010 && t < 1013 ? 4.0 - (t - 1010) : t >= 1023 && t < 1028 ? 4.0 - 0.2 * (t - 1023) : 4.0).ToArray();
            double[] imuTime = Enumerable.Range(0, 4000).Select(i => 1000.0 + i * 0.01).ToArray();
            // AccX at 100 Hz is 0.3 only in gap A and 0.9 only in gap B, so the baseline shows
            // which gaps were averaged: 0.3 means only A counted.
            double[] accX = imuTime.Select(t => t >= 1010 && t < 1013 ? 0.3 : t >= 1023 && t < 1028 ? 0.9 : 0.0).ToArray();

            NXSession session = new NXSession("baseline.nxdb");
            NXSetField(session, "xData_GNSS_Time_RAW_Resampled", gnssTime);
            NXSetField(session, "yData_GNSS_Doppler_Speed_RAW_Resampled", speed);
            NXSetField(session, "xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected", imuTime);
            NXSetField(session, "yData_IMU_AccX_RAW_FixedPeriod_Corrected", accX);
            // Region bounds in GNSS samples, 200 = 10 s and 260 = 13 s, with IMU indexes five
            // times as large because IMU runs at 100 Hz against 20 Hz.
            foreach (int[] r in new[] { new[] { 0, 200 }, new[] { 260, 460 }, new[] { 560, 799 } })
                session.nxPaddleRegionList.Add(new NXSession.NX_PaddleRegionItem
                {
                    idxEvent_RegionStart_GNSS = r[0], idxEvent_RegionEnd_GNSS = r[1],
                    idxEvent_Region_Start_IMU = r[0] * 5, idxEvent_Region_End_IMU = r[1] * 5
                });

            object[] args = { 0.0 };
            // True means a baseline was found; the baseline itself comes back through args[0].
            Assert.True((bool)NXInvoke(session, "NX_Determine_IMU_AccX_BaseLineOffset", args));
            Assert.Equal(0.3, (double)args[0], 1);
        }

        /// <summary>
        /// The all-thresholds region search finds each speed peak once, at the highest threshold
        /// that reaches it, and moves the start of every region it finds by one slope step.
        /// </summary>
        [Fact]
        public void AllVelocities_FindEachPeakOnce_AndSlopeAdjustEveryRegion()
        {
            // Emptied first, so the all-velocities search starts from no regions; this shared
            // session keeps the list the search leaves behind.
            NXSetField(nxSession, "nxThreshold_PaddleRegionList", new List<NXSession.NX_PaddleRegionItem>());
            object[] args = { NXGetField(nxSession, "nxRegion_NSamplesMinimum"), 3.0, 3.0, null };
            // The single-threshold search returns its regions through args[3]; each is then
            // slope-adjusted once, as the all-velocities search is expected to do for each region
            // it finds.
            NXInvoke(nxSession, "Build_Find_PaddlingEffort_Region_AboveThreshold", args);
            List<NXSession.NX_PaddleRegionItem> expected = (List<NXSession.NX_PaddleRegionItem>)args[3];
            foreach (NXSession.NX_PaddleRegionItem region in expected)
                NXInvoke(nxSession, "NX_SlopeDetectRegion_StartEnd", region);

            NXInvoke(nxSession, "Build_Find_PaddlingEffort_Regions_AllVelocities");
            List<NXSession.NX_PaddleRegionItem> found = (List<NXSession.NX_PaddleRegionItem>)NXGetField(nxSession, "nxThreshold_PaddleRegionList");
            Assert.Equal(2, expected.Count);
            Assert.Equal(expected.Select(r => r.idxEvent_RegionStart_GNSS), found.Select(r => r.idxEvent_RegionStart_GNSS));
            Assert.Equal(expected.Select(r => r.idxEvent_RegionEnd_GNSS), found.Select(r => r.idxEvent_RegionEnd_GNSS));
        }

        /// <summary>
        /// A grid time that falls after the last input sample is interpolated like the others,
        /// not left at 0.
        /// </summary>
        [Fact]
        public void Resample_LastGridPointPastTheInput_KeepsTheSeries()
        {
            // The last input time, 10.035, falls before the grid's last point, 10.04; with a
            // constant 2.0 input, a correct value there is 2.0.
            double[] xData = { 10.00, 10.01, 10.02, 10.03, 10.035 };
            double[] yData = { 2.0, 2.0, 2.0, 2.0, 2.0 };
            object[] args = { 2, 0.01, xData, yData, null, null };
            NXInvoke(new NXSession("resample.nxdb"), "Build_Resampled_DataArrays", args);
            Assert.Equal(new[] { 10.00, 10.01, 10.02, 10.03, 10.04 }, (double[])args[4]);
            Assert.Equal(new[] { 2.0, 2.0, 2.0, 2.0, 2.0 }, (double[])args[5]);
        }

        /// <summary>
        /// With no TOW that is a multiple of 10 after the first valid-time sample there is no
        /// anchor to re-time from, and the TOWs stay as received.
        /// </summary>
        [Fact]
        public void FixTOW_WithoutAnAnchor_LeavesTheTOWs()
        {
            // Every iTOW ends in 5 (100005, 100055, … 100255), so none is a multiple of 10; the
            // first sample has valid 0 and the rest 0x07.
            List<NX_MSG_UBX_NAV_PVT> pvt = Enumerable.Range(0, 6).Select(k => new NX_MSG_UBX_NAV_PVT(
                new NX_MSG_STRUCT_UBX_NAV_PVT { iTOW = (uint)(100005 + 50 * k), valid = (byte)(k == 0 ? 0 : 0x07) })).ToList();
            NXSession session = new NXSession("tow.nxdb");
            NXSetField(session, "nxNAV_PVT_List", pvt);
            NXInvoke(session, "NXFix_TOW_For_ValidTimes");
            Assert.Equal(Enumerable.Range(0, 6).Select(k => (uint)(100005 + 50 * k)), pvt.Select(p => p.TOW));
        }

        /// <summary>
        /// A stroke with no downward zero crossing of AccX before it (the first stroke of the
        /// data) keeps its backward fields unset; the next stroke gets its crossing.
        /// </summary>
        [Fact]
        public void StrokeTuneBackward_FirstStrokeWithoutCrossing_NextStrokeFindsIt()
        {
            double[] time = Enumerable.Range(0, 500).Select(i => 1000.0 + i * 0.01).ToArray();
            // A 1 Hz sine shifted down by 0.2: at t = 0 it is -0.2 and still falling, so there is
            // no downward crossing before index 54; the next one is where -sin(2π·0.968) - 0.2 is
            // about 0, at 1000.968.
            double[] accX = time.Select(t => -Math.Sin(2 * Math.PI * (t - 1000.0)) - 0.2).ToArray();
            NXSession session = new NXSession("strokes.nxdb");
            NXSetField(session, "xData_IMU_Time_RAW_FixedPeriod_LAG_Offset_Corrected", time);
            NXSetField(session, "yData_IMU_AccX_RAW_FixedPeriod_Corrected", accX);
            List<NX_Stroke_EventDetector_Item> strokes = new[] { 54, 154 }.Select(i => new NX_Stroke_EventDetector_Item
            {
                closestIndex_IMU_FirstApprox = i, time_IMU_Start = time[i]
            }).ToList();

            NXInvoke(session, "NX_StrokeEvent_Tune_Backward_To_Zero", strokes);
            // Index 0 is the field's default, showing the first stroke got no crossing.
            Assert.Equal(0, strokes[0].closestIndex_IMU_NegativeToZero_Bwd);
            Assert.Equal(1000.968, strokes[1].time_IMU_NegativeToZero_Bwd, 2);
        }

        [Fact]
        public void LoadFile_ThatCannotBeRead_ThrowsWithTheDecoderError()
        {
            // The file does not exist, so loading fails in the decoder and the IOException message
            // must name the decoder method.
            NXSession session = new NXSession(Path.Combine(fx.nxTempFolder, "missing.ubx"), fx.nxTempFolder);
            IOException e = Assert.Throws<IOException>(() => session.NX_LoadFile());
            // The decoder's method name in the message shows where the load failed.
            Assert.Contains("nxGet_SessionData", e.Message);
        }

        /// <summary>
        /// IMU sync records of the wrapped microsecond counter, one per 0.4 s over 2.5 hours: the
        /// counter wraps twice and the millisecond times keep rising by 400 ms.
        /// </summary>
        [Fact]
        public void IMUSync_CounterWrappingTwice_KeepsTheTimeRising()
        {
            NXDatabase_MsgSession db = new NXDatabase_MsgSession();
            // The microsecond counter starts at 7,250,000 and rises 400,000 per record, cast to
            // uint so it wraps past 2^32 (about 4295 s); 22500 records span 9000 s, and the
            // counter wraps near k = 10720 and again near k = 21457. Each record adds 40 samples,
            // 100 Hz times 0.4 s.
            List<NX_MSG_BASE> syncs = Enumerable.Range(0, 22500).Select(k => (NX_MSG_BASE)new NX_IMU_ISR_TS_SYNC_RTM_MSG(
                new NX_IMU_ISR_TS_SYNC_RTM_STRUCT { tsESP_ISR_TS_MICROS = (uint)(7250000L + k * 400000L), tsESP_TOTAL_SAMPLE_COUNT = (uint)(40 * (k + 1)) })).ToList();
            // The sync list is a private field of the decoder's base class, so it is looked up on
            // BaseType.
            db.nxBSDecoder.GetType().BaseType.GetField("nx_IMU_SYNC_MsgList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db.nxBSDecoder, syncs);
            byte[] tms = new byte[20];
            // The 7250 ms written into the time mark matches the first counter value of 7,250,000
            // µs.
            BitConverter.GetBytes(7250u).CopyTo(tms, 10);

            NXSession session = new NXSession("wrap.nxdb");
            NXSetField(session, "nxDBFile_Session1", db);
            NXSetField(session, "nxGNSS_TimeStamp_SYNC_MsgList", new List<NX_MSG_TMS_REF> { new NX_MSG_TMS_REF(tms) });
            NXInvoke(session, "NXN_Build_IMU_TimeStamp_SYNC_List");
            List<NX_IMU_ISR_TS_SYNC_TEMP_MSG> list = (List<NX_IMU_ISR_TS_SYNC_TEMP_MSG>)NXGetField(session, "nxIMU_TimeStamp_SYNC_MsgList");
            // Every sync record yields one entry, wraps included.
            Assert.Equal(syncs.Count, list.Count);
            for (int i = 1; i < list.Count; i++)
                Assert.InRange((long)list[i].espMilliS - list[i - 1].espMilliS, 399, 401);
        }

        /// <summary>
        /// A session without a time fix: every PPS mark is removed and the list is left empty.
        /// </summary>
        [Fact]
        public void TimeMarks_NoneWithATimeFix_AllRemoved()
        {
            // Every PVT has a tAcc of 50000 and no valid flags set, so none of them gives the
            // session a time fix.
            List<NX_MSG_UBX_NAV_PVT> pvt = Enumerable.Range(0, 40).Select(k => new NX_MSG_UBX_NAV_PVT(
                new NX_MSG_STRUCT_UBX_NAV_PVT { iTOW = (uint)(100000 + 50 * k), tAcc = 50000 })).ToList();
            // Two marks 1000 ms apart at the PVTs' TOWs; each is a 20-byte record with its TOW at
            // byte offset 6.
            List<NX_MSG_TMS_REF> marks = Enumerable.Range(0, 2).Select(k =>
            {
                byte[] b = new byte[20];
                BitConverter.GetBytes((uint)(100000 + 1000 * k)).CopyTo(b, 6);
                b[18] = 1;
                return new NX_MSG_TMS_REF(b);
            }).ToList();
            NXSession session = new NXSession("nofix.nxdb");
            NXSetField(session, "nxDBFile_Session1", new NXDatabase_MsgSession());
            NXSetField(session, "nxNAV_PVT_List", pvt);
            NXSetField(session, "nxGNSS_TimeStamp_SYNC_MsgList", marks);
            // The method removes the marks from the same list object the test passed in, so the
            // test checks its own reference for emptiness.
            NXInvoke(session, "NX_GNSS_Mark_FullyResolved_VALID_PVT_MSGS");
            Assert.Empty(marks);
        }
    }
}
