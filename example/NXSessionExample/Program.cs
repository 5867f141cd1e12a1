/*
 * Command-line driver that loads one recorded session and reports on its first paddling region.
 * Main checks its two arguments, creates the output folder, loads the session and fetches the raw
 * GNSS and IMU time arrays; the GNSS time array is later used to turn region times into sample
 * indices. It then lists every paddling region, counts strokes over region 0 with both detectors,
 * measures its distance two ways, and writes LIF and DAT exports into the output folder. Exit
 * codes are 1 for bad usage, 2 when loading fails or yields no data, 3 when no region is found,
 * and 0 on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NXSessionExample
{
    /// <summary>
    /// Loads one session file (.nxdb or .ubx) with NX_Session and runs its analysis jobs over the
    /// first paddling region: stroke events, position vectors and odometer, LIF and DAT export.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: NXSessionExample <session.nxdb|session.ubx> <output folder>");
                return 1;
            }
            // Relative paths are made absolute first, and CreateDirectory does nothing when the
            // folder already exists.
            string outFolder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(outFolder);

            NX_Session.NX_Session nxSession = new NX_Session.NX_Session(Path.GetFullPath(args[0]), outFolder);
            try
            {
                // Only an IOException becomes exit code 2; any other exception from loading leaves
                // Main unhandled.
                nxSession.NX_LoadFile();
            }
            catch (IOException e)
            {
                Console.WriteLine("Session could not be loaded: " + args[0] + ": " + e.Message.Trim());
                return 2;
            }

            double[] gnssTime = null, gnssSpeed = null, imuTime = null, imuAccX = null;
            nxSession.NXGet_GNSS_Doppler_Speed_RAW(ref gnssTime, ref gnssSpeed);
            nxSession.Get_IMU_AccX_RAW(ref imuTime, ref imuAccX);
            // If either time array is still null after these calls, the session has no GNSS or IMU
            // data to analyse, so the run stops with the load-failure code.
            if (gnssTime == null || imuTime == null)
            {
                Console.WriteLine("Session could not be loaded: " + args[0]);
                return 2;
            }
            Console.WriteLine("GNSS samples: {0}  IMU samples: {1}", gnssTime.Length, imuTime.Length);

            Console.WriteLine("Paddling regions: {0}", nxSession.nxPaddleRegionList.Count);
            foreach (var region in nxSession.nxPaddleRegionList)
            {
                Console.WriteLine("  {0,10:0.00} s .. {1,10:0.00} s  ({2,6:0.0} s)  lag {3:+0.000;-0.000} s  {4}",
                    region.towStart, region.towEnd, region.towEnd - region.towStart, region._lagPeriodCorrection, region.RegionState);
            }
            if (nxSession.nxPaddleRegionList.Count == 0)
                return 3;

            // Only the first region is analysed; the empty case has already returned 3, so index 0
            // exists.
            double towStart = nxSession.nxPaddleRegionList[0].towStart;
            double towEnd = nxSession.nxPaddleRegionList[0].towEnd;

            List<NX_Session.NX_Stroke_EventDetector_Item> kayakStrokes = null, rowingStrokes = null;
            nxSession.NX_GetStrokeEvents_From_AccX_For_Kayaking(towStart, towEnd, ref kayakStrokes);
            nxSession.NX_GetStrokeEvents_From_Rowing_Analysis(towStart, towEnd, ref rowingStrokes);
            Console.WriteLine("Kayak strokes: {0} ({1:0.0} /min)  Rowing strokes: {2} ({3:0.0} /min)",
                kayakStrokes.Count, NXGet_StrokeRate(kayakStrokes), rowingStrokes.Count, NXGet_StrokeRate(rowingStrokes));

            // Position vectors from the origin at the region start, and the odometer summed over
            // their steps (north-south first, as the builder hands them out).
            List<double> northSouth, eastWest, fromOrigin;
            nxSession.NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(towStart, towEnd, out northSouth, out eastWest, out fromOrigin);
            int idxStart, idxEnd;
            // Nearest GNSS sample indices for the region's start and end times, so the odometer
            // arrays can be addressed by index.
            nxSession.NX_FindClosest(towStart, gnssTime, out idxStart);
            nxSession.NX_FindClosest(towEnd, gnssTime, out idxEnd);
            double[] odometer;
            // East-west goes in as the X array and north-south as the Y array, the reverse of the
            // order the builder returns them; the end is passed as idxEnd + 1, and the region
            // total is read back at odometer[idxEnd].
            nxSession.NX_Get_Builds_Odometer_From_XYData_Arrays(idxStart, idxEnd + 1, eastWest.ToArray(), northSouth.ToArray(), out odometer);
            double[] odometerHaversine = null;
            nxSession.NX_Get_LatLon_Odometer_RAW_HAV(towStart, towEnd, ref odometerHaversine);
            Console.WriteLine("Region 0 distance: odometer {0:0.0} m  haversine {1:0.0} m  end point {2:0.0} m from start",
                odometer[idxEnd], odometerHaversine.Max(), fromOrigin[idxEnd]);

            nxSession.NX_LIF_Export_LIF_File();
            Console.WriteLine("LIF: " + nxSession.nxGet_Logan_Import_FilenamePath());

            // Each kayak stroke start becomes a labelled event for the DAT export; rowing strokes
            // are only counted.
            List<NX_Session.NX_Termporal_Event_Item> events = kayakStrokes
                .Select(s => new NX_Session.NX_Termporal_Event_Item() { EventTime = s.time_IMU_Start, Label = NX_Session.NX_TemporalEventType.StokeStart.ToString() })
                .ToList();
            NX_Session.NX_Dat_Region datRegion = new NX_Session.NX_Dat_Region(nxSession);
            datRegion.Setup(outFolder, towStart, towEnd, events);
            datRegion.NX_DAT_Export_DAT_File();
            Console.WriteLine("DAT: " + datRegion.nxDat_FilenamePath);
            return 0;
        }

        /// <summary>
        /// Strokes per minute from the first to the last stroke start.
        /// </summary>
        static double NXGet_StrokeRate(List<NX_Session.NX_Stroke_EventDetector_Item> strokes)
        {
            // With fewer than two strokes there is no interval between them, so the rate is 0.
            if (strokes.Count < 2)
                return 0;
            // Intervals are counted, not strokes: five strokes starting at 100 s and 108 s give 60
            // * 4 / 8 = 30 per minute.
            return 60.0 * (strokes.Count - 1) / (strokes[strokes.Count - 1].time_IMU_Start - strokes[0].time_IMU_Start);
        }
    }
}
