/*
 * Builds sectioned text exports of a recorded session from its GNSS, IMU and DOP data and writes
 * them to disk, and holds a few analysis helpers for stroke events. Each export method fills a
 * List<string> in order: bracketed start and end markers, name/value metadata lines, then data
 * sections that helper methods append to the same list passed by ref, and finally it writes each
 * entry as one line. The GNSS sections merge a per-sample time and doppler-speed series with the
 * list of PVT messages using a forward-only pointer, and pad unmatched samples with zeros and a
 * MISSING_PVT tag. The DAT export limits its GNSS, IMU and DOP sections to a time region widened
 * by end zones, and picks a fresh file name rather than overwrite an existing one. The stroke
 * routines fill per-stroke fields: speed slopes on each side of the catch, and a refined IMU start
 * time at an upward zero crossing of AccX.
 */
using NXDatabase_MsgStreamDecoder;
using NXMathTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NX_Session
{
    public partial class NX_Session
    {
        #region NX Private Routines
        /// <summary>
        /// Writes the same layout as NX_LIF_Export_LIF_File, but with a fixed model value, no
        /// serial number line, and GNSS rows from NX_WriteCSV_GNSS_ToList instead of the merged PVT
        /// writer. The target path comes from nxGet_Logan_Import_FilenamePath.
        /// </summary>
        public void NX_Export_LIF_FileDEP()
        {
            // All lines are gathered in memory first and the file is opened only after the whole
            // content is built, so an exception while building leaves any earlier file at the
            // target path untouched.
            List<string> csvItemsList = new List<string>();
            csvItemsList.Add("[NX_START_OF_FILE]");
            csvItemsList.Add("[NX_FILE_METADATA_START]");
            csvItemsList.Add("Manuafacturer,Harbourline");
            csvItemsList.Add("Model,NX_MAKO");
            csvItemsList.Add("NX_Catapult_Import_File_Format,v1.1");
            csvItemsList.Add("[NX_FILE_METADATA_END]");
            csvItemsList.Add("");
            csvItemsList.Add("[NX_SESSION_METADATA_START]");

            String NX_name = NX_Get_NXSession_Filename();


            csvItemsList.Add("NX_Session_Filename," + NX_name);
            csvItemsList.Add("TOW,TimeOfWeek in seconds");

            csvItemsList.Add("IMU_ACC_SCALE,meters/second/second");
            csvItemsList.Add("IMU_GYR_SCALE,degrees/second");

            csvItemsList.Add("[NX_SESSION_METADATA_END]");

            csvItemsList.Add("");

            // Each section helper appends to this one list in call order, so the order of these
            // calls fixes the order of sections in the file.
            NX_WriteCSV_GNSS_ToList(ref csvItemsList);
            csvItemsList.Add("");

            NX_LIF_WriteCSV_IMU_ToList(ref csvItemsList);
            csvItemsList.Add("");

            NX_LIF_WriteCSV_NAV_DOP_ToList(ref csvItemsList);
            csvItemsList.Add("");

            csvItemsList.Add("[NX_END_OF_FILE]");

            // File.CreateText creates the file or truncates an existing one at this path; the
            // using block flushes and closes the writer even if a write throws.
            using (StreamWriter outputFile = File.CreateText(nxGet_Logan_Import_FilenamePath()))
            {
                foreach (var item in csvItemsList)
                {
                    outputFile.WriteLine(item);
                }
            }
        }


        /// <summary>
        /// Writes the import file with the device model and serial number in the metadata block,
        /// followed by merged GNSS rows for every sample of the doppler time series, then the IMU
        /// and DOP sections.
        /// </summary>
        public void NX_LIF_Export_LIF_File()
        {
            List<string> csvItemsList = new List<string>();
            csvItemsList.Add("[NX_START_OF_FILE]");
            csvItemsList.Add("[NX_FILE_METADATA_START]");
            csvItemsList.Add("Manufacturer,Harbourline");
            csvItemsList.Add("Model," + nxDevice_Model);
            csvItemsList.Add("Serial-No," + nxDevice_SerialNo);
            csvItemsList.Add("NX_Catapult_Import_File_Format,v1.1");
            csvItemsList.Add("[NX_FILE_METADATA_END]");
            csvItemsList.Add("");
            csvItemsList.Add("[NX_SESSION_METADATA_START]");

            String NX_name = NX_Get_NXSession_Filename();
            csvItemsList.Add("NX_Session_Filename," + NX_name);

            csvItemsList.Add("TOW,TimeOfWeek in seconds");

            csvItemsList.Add("IMU_ACC_SCALE,meters/second/second");
            csvItemsList.Add("IMU_GYR_SCALE,degrees/second");

            csvItemsList.Add("[NX_SESSION_METADATA_END]");

            csvItemsList.Add("");

            // The returned bool is ignored. When no PVT list is obtained the helper adds nothing,
            // so the file has no GNSS section, but the blank separator line below is still added.
            NX_LIF_MergeAndWriteCSV_GNSS_ToList(ref csvItemsList);
            csvItemsList.Add("");

            NX_LIF_WriteCSV_IMU_ToList(ref csvItemsList);
            csvItemsList.Add("");

            NX_LIF_WriteCSV_NAV_DOP_ToList(ref csvItemsList);
            csvItemsList.Add("");

            csvItemsList.Add("[NX_END_OF_FILE]");

            using (StreamWriter outputFile = File.CreateText(nxGet_Logan_Import_FilenamePath()))
            {
                foreach (var item in csvItemsList)
                {
                    outputFile.WriteLine(item);
                }
            }
        }

        /// <summary>
        /// Emits one row for each sample of the doppler time series, not one for each PVT message.
        /// Rows whose time matches a PVT message carry its position, satellite count and heading;
        /// the rest carry zeros and a trailing MISSING_PVT tag. Speed always comes from the
        /// doppler-corrected array at the same index. Rows use the invariant culture, so decimals
        /// use a dot whatever the locale.
        /// </summary>
        private bool NX_LIF_MergeAndWriteCSV_GNSS_ToList(ref List<string> csvItemsList)
        {
            List<NX_MSG_UBX_NAV_PVT> array_MSG_Pvt = null;
            // Returns false without adding any line when no PVT list is obtained, leaving the
            // caller's list unchanged.
            if (!nxPVT_GetList(ref array_MSG_Pvt) || array_MSG_Pvt == null)
            {
                return false;
            }

            double[] gnss_time_Array = null;
            double[] doppler_Speed_Corrected_Array = null;
            // The time and speed arrays are read with the same index below, so the speed array
            // must be at least as long as the time array.
            NXGet_GNSS_Doppler_Speed_Corrected(ref gnss_time_Array, ref doppler_Speed_Corrected_Array); //May be better to get directly form - DAT

            csvItemsList.Add("[NX_GNSS_PVT_START]");
            csvItemsList.Add("TOW,Lat,Lon,numSV,gSpeed,headMot");

            int idxGNSS_PVT = 0;

            // PVT times are rounded to 0.01 s so they can be compared with == against the GNSS
            // times; for example a dTOW of 345600.1999999 becomes 345600.2. An empty PVT list
            // throws here, since index 0 is read before the loop.
            double locatedTime_PVT = Math.Round(array_MSG_Pvt[idxGNSS_PVT].dTOW, 2);
            for (int idx = 0; idx < gnss_time_Array.Length; idx++)
            {

                double locatedTime_ALL = gnss_time_Array[idx];
                // Both time series must be ascending for this two-pointer walk to work. The PVT
                // pointer only moves forward, stopping at the first PVT time that is not earlier
                // than the current GNSS time, or at the last PVT message.
                while (locatedTime_PVT < locatedTime_ALL && idxGNSS_PVT < array_MSG_Pvt.Count - 1)
                {
                    idxGNSS_PVT++;
                    locatedTime_PVT = Math.Round(array_MSG_Pvt[idxGNSS_PVT].dTOW, 2);
                }

                // The match is exact: a GNSS time that falls between two PVT times, or after the
                // last one, gets a padded row. Example: with PVT times 10.0 and 10.2 and GNSS
                // times 10.0, 10.1 and 10.2, the first matches, 10.1 moves the pointer to 10.2 and
                // gets a MISSING_PVT row, and 10.2 then matches.
                if (locatedTime_ALL == locatedTime_PVT)
                {
                    double v_speed = Math.Round(doppler_Speed_Corrected_Array[idx], 3);
                    // Matched rows print the unrounded PVT dTOW, while padded rows print the GNSS
                    // time instead.
                    double tow = array_MSG_Pvt[idxGNSS_PVT].dTOW;
                    double lat = array_MSG_Pvt[idxGNSS_PVT].Lat;
                    double lon = array_MSG_Pvt[idxGNSS_PVT].Lon;
                    Byte numSV = array_MSG_Pvt[idxGNSS_PVT].numSV;
                    double headMot = array_MSG_Pvt[idxGNSS_PVT].headMot;

                    csvItemsList.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", tow, lat, lon, numSV, v_speed, headMot));
                }
                else
                {
                    double v_speed = Math.Round(doppler_Speed_Corrected_Array[idx], 3);
                    double tow = locatedTime_ALL;
                    double lat = 0;
                    double lon = 0;
                    byte numSV = 0;
                    double headMot = 0;
                    // The tag follows a comma and a space, so padded rows carry a seventh field
                    // that the header line does not name.
                    csvItemsList.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}, MISSING_PVT", tow, lat, lon, numSV, v_speed, headMot));
                }
            }
            csvItemsList.Add("[NX_GNSS_PVT_END]");
            array_MSG_Pvt = null;
            return true;
        }

        /// <summary>
        /// Joins a name and a value with nx_Delimiter; the DAT metadata and glossary lines are
        /// built with it.
        /// </summary>
        private string NXGet_Formatted_NameValue(string name, string value)
        {
            return name + nx_Delimiter + value;
        }

        /// <summary>
        /// Builds the DAT export for one time region, writes it, and returns the written path, also
        /// passing it out through _filenamePath. csvItemsList is replaced with a new list, so the
        /// caller receives exactly the lines written. The region runs from startTime - timeEndZones
        /// to finishTime + timeEndZones; for example start 100, finish 160 and zones 5 give 95 to
        /// 165. The GNSS, IMU and DOP sections use that region, while the event section writes
        /// every event it is given.
        /// </summary>
        public string NX_DAT_Export_DAT_File(string NX_DAT_DataFolderPath, double startTime, double finishTime, double timeEndZones, List<NX_Termporal_Event_Item> StrokeCatchEventTimeList, ref List<string> csvItemsList, ref string _filenamePath)
        {
            csvItemsList = new List<string>();
            double region_time_Begin = startTime - timeEndZones;
            double region_time_End = finishTime + timeEndZones;

            csvItemsList.Add("[NX_BEGIN_FILE]");
            {
                csvItemsList.Add("[NX_BEGIN_FILE_METADATA]");
                {
                    csvItemsList.Add(NXGet_Formatted_NameValue("Manufacturer", "Harbourline"));
                    csvItemsList.Add(NXGet_Formatted_NameValue("Model", nxDevice_Model));
                    csvItemsList.Add(NXGet_Formatted_NameValue("Serial-No", nxDevice_SerialNo));
                    csvItemsList.Add(NXGet_Formatted_NameValue("NXDAT_File_Version", "v1.1"));
                }
                csvItemsList.Add("[NX_END_FILE_METADATA]");
                csvItemsList.Add("");

                csvItemsList.Add("[NX_BEGIN_REGION_METADATA]");
                {
                    string NX_name = NX_Get_NXSession_Filename();
                    csvItemsList.Add(NXGet_Formatted_NameValue("NX_Session_Filename", NX_name));

                    // Times are written with six decimals and a trailing unit field, so 95 becomes
                    // 95.000000. These string.Format calls use the current culture, unlike the LIF
                    // GNSS rows.
                    csvItemsList.Add(string.Format("Region_Begin_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, region_time_Begin, nx_Delimiter));
                    csvItemsList.Add(string.Format("Region_End_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, region_time_End, nx_Delimiter));
                    csvItemsList.Add(string.Format("Start_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, startTime, nx_Delimiter));
                    csvItemsList.Add(string.Format("Finish_Time{0}{1:0.000000}{2}seconds", nx_Delimiter, finishTime, nx_Delimiter));

                }
                csvItemsList.Add("[NX_END_REGION_METADATA]");
                csvItemsList.Add("");

                csvItemsList.Add("[NX_BEGIN_GLOSSARY]");
                {
                    csvItemsList.Add(NXGet_Formatted_NameValue("COMMENT", "********** Under Construction **************"));

                    csvItemsList.Add(NXGet_Formatted_NameValue("IMU_ACC_SCALE", "meters/second/second"));
                    csvItemsList.Add(NXGet_Formatted_NameValue("IMU_GYR_SCALE", "degrees/second"));

                    csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_X", "Vector length from the origin (0,0) to the intersection of the X location along the X Axis on the Cartesian Coordinate Plane"));
                    csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_Y", "Vector length from the origin (0,0) to the intersection of the Y location along the Y Axis on the Cartesian Coordinate Plane"));
                    csvItemsList.Add(NXGet_Formatted_NameValue("PositionVector_XY", "Vector length from the origin (0,0) to the intersection of the XY location on the Cartesian Coordinate Plane"));

                    csvItemsList.Add(NXGet_Formatted_NameValue("TOW", "TimeOfWeek in seconds"));
                }
                csvItemsList.Add("[NX_END_GLOSSARY]");

                csvItemsList.Add("");

                // StrokeCatchEventTimeList must not be null, since its Count is read; its events
                // are written without filtering by region.
                NX_DAT_WriteCSV_Temporal_Event_Times_ToList(ref csvItemsList, StrokeCatchEventTimeList);
                csvItemsList.Add("");

                csvItemsList.Add("");

                // The GNSS, IMU and DOP sections get the widened region bounds, not startTime and
                // finishTime.
                NX_DAT_MergeAndWriteCSV_GNSS_ToList(ref csvItemsList, region_time_Begin, region_time_End);

                csvItemsList.Add("");

                NX_DAT_WriteCSV_IMU_ToList(ref csvItemsList, region_time_Begin, region_time_End);

                csvItemsList.Add("");

                NX_DAT_WriteCSV_NAV_DOP_ToList(ref csvItemsList, region_time_Begin, region_time_End);
                csvItemsList.Add("");
            }
            csvItemsList.Add("[NX_END_FILE]");

            string filenamePath = nxGet_NXDAT_FilenamePath(NX_DAT_DataFolderPath);
            // An existing file is never overwritten. The new name adds a suffix starting at the
            // number of files in the folder that start with the base name, raised past any name
            // already taken. For example, if "run.dat" and "run_1.dat" already exist, the count
            // is 2 and the new file is "run_2.dat".
            if (File.Exists(filenamePath))
            {
                string dir = Path.GetDirectoryName(filenamePath);
                string fileName = Path.GetFileNameWithoutExtension(filenamePath);
                // Every file in the folder whose name starts with the base name counts here,
                // whatever its extension or suffix.
                string[] accessFilePath = Directory.GetFiles(dir, fileName + "*");
                string extension = Path.GetExtension(filenamePath);

                // The loop keeps raising number until the name is free, so suffixes already taken
                // are skipped. The folder and name are joined with a backslash.
                for (int number = accessFilePath.Length; File.Exists(filenamePath); number++)
                    filenamePath = dir + "\\" + fileName + "_" + number + extension;
            }
            // The out path is set before writing, so it holds the chosen name even if the write
            // then fails.
            _filenamePath = filenamePath;
            using (StreamWriter outputFile = File.CreateText(filenamePath))
            {
                foreach (var item in csvItemsList)
                {
                    outputFile.WriteLine(item);
                }
            }
            return filenamePath;
        }

        /// <summary>
        /// Writes one row per event: a four-digit zero-padded item number, the event time with six
        /// decimals, and the label. Example: the third event at 123.4 labelled Catch becomes 0002,
        /// 123.400000 and Catch joined by nx_Delimiter.
        /// </summary>
        private void NX_DAT_WriteCSV_Temporal_Event_Times_ToList(ref List<string> csvItemsList, List<NX_Termporal_Event_Item> StrokeCatchEventTimeList)
        {
            csvItemsList.Add("[NX_BEGIN_TEMPORAL_EVENTS]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "EventType");
            int Item = 0;
            for (int idx = 0; idx < StrokeCatchEventTimeList.Count; idx++)
            {
                double eventTime = StrokeCatchEventTimeList[idx].EventTime;
                string label = StrokeCatchEventTimeList[idx].Label;

                csvItemsList.Add(string.Format("{0:0000}{1}{2:0.000000}{3}{4}", Item++, nx_Delimiter, eventTime, nx_Delimiter, label));
            }

            csvItemsList.Add("[NX_TEMPORAL_EVENTS_END]");
        }


        /// <summary>
        /// Same merge as the LIF GNSS writer, limited to the region. Rows are numbered from 0, have
        /// no heading column, use fixed decimals (three for time and speed, seven for latitude and
        /// longitude) and are formatted in the current culture.
        /// </summary>
        private bool NX_DAT_MergeAndWriteCSV_GNSS_ToList(ref List<string> csvItemsList, double region_time_Begin, double region_time_End)
        {
            List<NX_MSG_UBX_NAV_PVT> array_MSG_Pvt = null;
            if (!nxPVT_GetList(ref array_MSG_Pvt) || array_MSG_Pvt == null)
            {
                return false;
            }

            double[] gnss_time_Array = null;
            double[] doppler_Speed_Corrected_Array = null;
            NXGet_GNSS_Doppler_Speed_Corrected(ref gnss_time_Array, ref doppler_Speed_Corrected_Array); //May be better to get directly form - DAT

            csvItemsList.Add("[NX_BEGIN_GNSS_NAV_PVT]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "Lat" + nx_Delimiter + "Lon" + nx_Delimiter + "numSV" + nx_Delimiter + "gSpeed");

            int idxGNSS_Begin = 0;
            // The start and end indexes are looked up in gnss_time_Array. Rows run from the start
            // index up to, but not including, the end index. The PVT pointer walks from the first
            // message, as the two lists need not share indexes.
            NX_FindClosest(region_time_Begin, gnss_time_Array, out idxGNSS_Begin);

            int idxGNSS_END = 0;
            // Rows run from idxGNSS_Begin up to idxGNSS_END - 1, so the sample at the end index is
            // never written, and equal indexes write no rows.
            NX_FindClosest(region_time_End, gnss_time_Array, out idxGNSS_END);

            int idxGNSS_PVT = 0;
            // The PVT pointer starts at message 0 even when the region starts late, so the first
            // pass of the while loop skips every PVT message earlier than the region.
            double locatedTime_PVT = Math.Round(array_MSG_Pvt[idxGNSS_PVT].dTOW, 2);

            int number = 0;
            for (int idx = idxGNSS_Begin; idx < idxGNSS_END; idx++)
            {

                double locatedTime_ALL = gnss_time_Array[idx];
                while (locatedTime_PVT < locatedTime_ALL && idxGNSS_PVT < array_MSG_Pvt.Count - 1)
                {
                    idxGNSS_PVT++;
                    locatedTime_PVT = Math.Round(array_MSG_Pvt[idxGNSS_PVT].dTOW, 2);
                }

                if (locatedTime_ALL == locatedTime_PVT)
                {
                    double v_speed = Math.Round(doppler_Speed_Corrected_Array[idx], 3);
                    double tow = array_MSG_Pvt[idxGNSS_PVT].dTOW;
                    double lat = array_MSG_Pvt[idxGNSS_PVT].Lat;
                    double lon = array_MSG_Pvt[idxGNSS_PVT].Lon;
                    Byte numSV = array_MSG_Pvt[idxGNSS_PVT].numSV;

                    csvItemsList.Add(string.Format("{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}", number, nx_Delimiter, tow, nx_Delimiter, lat, nx_Delimiter, lon, nx_Delimiter, numSV, nx_Delimiter, v_speed));
                }
                else
                {
                    double v_speed = Math.Round(doppler_Speed_Corrected_Array[idx], 3);
                    double tow = locatedTime_ALL;
                    double lat = 0;
                    double lon = 0;
                    Byte numSV = 0;
                    // Padded rows add one more delimiter and then " MISSING_PVT", which gives them
                    // an extra field after gSpeed.
                    csvItemsList.Add(string.Format("{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}{11} MISSING_PVT", number, nx_Delimiter, tow, nx_Delimiter, lat, nx_Delimiter, lon, nx_Delimiter, numSV, nx_Delimiter, v_speed, nx_Delimiter));
                }
                // number counts written rows only, so item numbers start at 0 for the region
                // whatever idx it starts from.
                number++;
            }
            csvItemsList.Add("[NX_END_GNSS_NAV_PVT]");
            array_MSG_Pvt = null;
            return true;
        }

        /// <summary>
        /// Writes per-sample X, Y and XY position vectors and an odometer value for the GNSS
        /// indexes from startTime to finishTime + timeEndZone, with both ends included. The vector
        /// and odometer arrays are read at absolute GNSS indexes, so they must cover the whole GNSS
        /// time array and not just the region.
        /// </summary>
        private void NX_DAT_WriteCSV_PositionVectors_ToList(ref List<string> csvItemsList, double startTime, double finishTime, double timeEndZone)
        {
            double[] gnss_time_Array = xData_GNSS_Time_RAW;
            List<double> sparseLat = new List<double>(yData_GNSS_Lat_RAW);
            List<double> sparseLon = new List<double>(yData_GNSS_Lon_RAW);
            List<double> sparseHaversine = null;
            double[] lat_lon_Haversine_RAW = null;
            NX_Get_LatLon_Odometer_RAW_HAV(startTime, finishTime, ref lat_lon_Haversine_RAW); //May be better to get directly form - DAT
            sparseHaversine = new List<double>(lat_lon_Haversine_RAW);

            double[] Lat = sparseLat.ToArray();
            double[] Lon = sparseLon.ToArray();
            double[] Hav = sparseHaversine.ToArray();

            int arrayLen = Lat.Length;

            double[] deltaLatDisp = new double[arrayLen];
            double[] deltaLonDisp = new double[arrayLen];
            double[] VincentyLongDisp = new double[arrayLen];


            int idxGNSS_Begin = 0;
            NX_FindClosest(startTime, gnss_time_Array, out idxGNSS_Begin);

            int idxGNSS_END = 0;
            NX_FindClosest(finishTime + timeEndZone, gnss_time_Array, out idxGNSS_END);

            List<double> positionYVectorList;
            List<double> positionXVectorList;
            List<double> positionXYVectorList;

            NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(startTime, finishTime, out positionYVectorList, out positionXVectorList, out positionXYVectorList);

            double[] positionXVector = positionXVectorList.ToArray();
            double[] positionYVector = positionYVectorList.ToArray();
            double[] positionXYVector = positionXYVectorList.ToArray();

            double[] odometerDispVincentyXY = null;

            // The odometer is built from the X and Y arrays between the two indexes and is read
            // below at the same absolute indexes.
            NX_Get_Builds_Odometer_From_XYData_Arrays(idxGNSS_Begin, idxGNSS_END, positionXVector, positionYVector, out odometerDispVincentyXY);

            csvItemsList.Add("[NX_BEGIN_GNSS_POSITION_VECTORS]");
            string gnssPRITOW_header = "ItemNo" + nx_Delimiter + " TOW";
            gnssPRITOW_header += nx_Delimiter + " ve_XAxisPosition_Vector" + nx_Delimiter + " ve_YAxisPosition_Vector" + nx_Delimiter + " ve_FromOriginToXYLocation_PositionVector" + nx_Delimiter + " ve_Odometer";

            csvItemsList.Add(gnssPRITOW_header);

            int number = 0;
            // The bound is inclusive, so both end samples are written. Example: begin 10 and end
            // 13 write absolute indexes 10 to 13 as items 0 to 3, with idxOffset carrying the
            // absolute index.
            for (int idx = 0, idxOffset = idxGNSS_Begin; idx <= (idxGNSS_END - idxGNSS_Begin); idx++, idxOffset++)
            {
                double tow = gnss_time_Array[idxOffset];

                double Vincenty_X = positionXVector[idxOffset];
                double Vincenty_Y = positionYVector[idxOffset];

                double Vincenty_XY = positionXYVector[idxOffset];
                double odometerXY = odometerDispVincentyXY[idxOffset];

                // "+0.000;-0.000" gives every value an explicit sign and three decimals, and width
                // 10 right-aligns it; for example 3.14159 becomes "    +3.142".
                string formatString = "+0.000;-0.000";
                int width = 10;
                // The item number is right-aligned in 5 characters and TOW in 11 characters with
                // three decimals, so the columns line up in a text view.
                string csvLine = string.Format("{0,5:0}{1}{2,11:0.000}", number, nx_Delimiter, tow);
                csvLine += nx_Delimiter + " veX:" + NXGetFormatedNumber(Vincenty_X, width, formatString);
                csvLine += nx_Delimiter + " veY:" + NXGetFormatedNumber(Vincenty_Y, width, formatString);
                csvLine += nx_Delimiter + " vePV:" + NXGetFormatedNumber(Vincenty_XY, width, formatString);
                csvLine += nx_Delimiter + " veODO_XYdelta:" + NXGetFormatedNumber(odometerXY, width, formatString);
                csvItemsList.Add(csvLine);

                number++;
            }
            csvItemsList.Add("[NX_END_GNSS_POSITION_VECTORS]");
        }

        /// <summary>
        /// Builds the composite format at run time; width 10 with "+0.000;-0.000" gives
        /// "{0,10:+0.000;-0.000}". A negative width left-aligns the value instead.
        /// </summary>
        private string NXGetFormatedNumber_WithDeimiter(double number, int width, string formatString)
        {
            return String.Format("{0," + width + ":" + formatString + "}", number) ?? "";
        }

        /// <summary>
        /// Public form of the same formatter, used for each value column of the position-vector
        /// rows.
        /// </summary>
        public string NXGetFormatedNumber(double number, int width, string formatString)
        {
            return String.Format("{0," + width + ":" + formatString + "}", number) ?? "";
        }

        /// <summary>
        /// Writes a position-vector section from latitude and longitude between the two indexes.
        /// Each row holds TOW, latitude, longitude, the odometer value from
        /// NX_Get_LatLon_Odometer_RAW_HAV, a running sum of planar step lengths in degrees, and
        /// that odometer value again, all with three decimals.
        /// </summary>
        private void PRE_VE_NX_DAT_WriteCSV_PositionVectors_ToList(ref List<string> csvItemsList, double timeBegin, double timeEnd)
        {
            double[] gnss_time_Array = xData_GNSS_Time_RAW;

            List<double> sparseLat = new List<double>(yData_GNSS_Lat_RAW);
            List<double> sparseLon = new List<double>(yData_GNSS_Lon_RAW);
            List<double> sparseHaversine = null;

            double[] lat_lon_Haversine_RAW = null;
            NX_Get_LatLon_Odometer_RAW_HAV(timeBegin, timeEnd, ref lat_lon_Haversine_RAW); //May be better to get directly form - DAT
            sparseHaversine = new List<double>(lat_lon_Haversine_RAW);


            double[] Lat = sparseLat.ToArray();
            double[] Lon = sparseLon.ToArray();
            double[] Hav = sparseHaversine.ToArray();

            int arrayLen = Lat.Length;

            double[] deltaLat = new double[arrayLen];
            double[] deltaLon = new double[arrayLen];
            double[] deltaHav = new double[arrayLen];
            double[] cumulativeHav = new double[arrayLen];


            int idxGNSS_Begin = 0;
            NX_FindClosest(timeBegin, gnss_time_Array, out idxGNSS_Begin);

            int idxGNSS_END = 0;
            NX_FindClosest(timeEnd, gnss_time_Array, out idxGNSS_END);


            // The loop starts one past the begin index so that idx - 1 stays in range.
            // cumulativeHav at the begin index stays 0, so the running sum is measured from the
            // region start. Example: steps of 0.0003 in latitude and 0.0004 in longitude give a
            // step length of 0.0005.
            for (int idx = idxGNSS_Begin + 1; idx < idxGNSS_END; idx++)
            {
                deltaLat[idx] = Lat[idx] - Lat[idx - 1];
                deltaLon[idx] = Lon[idx] - Lon[idx - 1];

                double deltaLon2 = deltaLon[idx] * deltaLon[idx];
                double deltaLat2 = deltaLat[idx] * deltaLat[idx];

                deltaHav[idx] = (double)Math.Sqrt(deltaLon2 + deltaLat2);
                cumulativeHav[idx] = deltaHav[idx] + cumulativeHav[idx - 1];
            }

            List<double> positionXVectorList1;
            List<double> positionYVectorList1;
            List<double> positionXYVectorList1;

            NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(timeBegin, timeEnd, out positionXVectorList1, out positionYVectorList1, out positionXYVectorList1);


            csvItemsList.Add("[NX_BEGIN_GNSS_POSITION_VECTORS]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + " TOW" + nx_Delimiter + " xAxisPostion_Vector" + nx_Delimiter + " yAxisPostion_Vector" + nx_Delimiter + " fromOriginToXYLocation_PositionVector" + nx_Delimiter + " positionVectorDeltaOdometer" + nx_Delimiter + " latLonOdometer");
            int idxoffset = 0;
            for (int idx = idxGNSS_Begin; idx < idxGNSS_END; idx++)
            {
                double tow = gnss_time_Array[idx];
                double latitude = Lat[idx];
                double longitude = Lon[idx];
                double haversine = Hav[idx];
                double cumulativeHaversine = cumulativeHav[idx];
                double odometer_LatLon = lat_lon_Haversine_RAW[idx];
                // Latitude and longitude are printed with three decimals here, coarser than the
                // seven used in the GNSS PVT rows.
                csvItemsList.Add(string.Format("{0}{1}{2:0.000}{3}{4:0.000}{5}{6:0.000}{7}{8:0.000}{9}{10:0.000}{11}{12:0.000}", idxoffset, nx_Delimiter, tow, nx_Delimiter, latitude, nx_Delimiter, longitude, nx_Delimiter, haversine, nx_Delimiter, cumulativeHaversine, nx_Delimiter, odometer_LatLon));
                idxoffset++;
            }
            csvItemsList.Add("[NX_END_GNSS_POSITION_VECTORS]");
        }

        /// <summary>
        /// Same merge as the DAT GNSS writer, but the row range comes straight from timeStart and
        /// timeEnd, with no end zones added.
        /// </summary>
        private bool NX_MergeAndWriteCSV_GNSS_ToList(ref List<string> csvItemsList, double timeStart, double timeEnd)
        {
            List<NX_MSG_UBX_NAV_PVT> array_MSG_Pvt = null;
            if (!nxPVT_GetList(ref array_MSG_Pvt) || array_MSG_Pvt == null)
            {
                return false;
            }

            double[] gnss_time_Array = null;
            double[] doppler_Speed_Corrected_Array = null;
            NXGet_GNSS_Doppler_Speed_Corrected(ref gnss_time_Array, ref doppler_Speed_Corrected_Array); //May be better to get directly form - DAT

            csvItemsList.Add("[NX_BEGIN_GNSS_NAV_PVT]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "Lat" + nx_Delimiter + "Lon" + nx_Delimiter + "numSV" + nx_Delimiter + "gSpeed");

            int idxGNSS_Begin = 0;
            // The row range is half-open, starting at the index nearest timeStart and stopping
            // before the index nearest timeEnd. The PVT pointer walks from the first message.
            NX_FindClosest(timeStart, gnss_time_Array, out idxGNSS_Begin);

            int idxGNSS_END = 0;
            NX_FindClosest(timeEnd, gnss_time_Array, out idxGNSS_END);

            int idxGNSS_PVT = 0;
            double locatedTime_PVT = Math.Round(array_MSG_Pvt[idxGNSS_PVT].dTOW, 2);

            int number = 0;
            for (int idx = idxGNSS_Begin; idx < idxGNSS_END; idx++)
            {

                double locatedTime_ALL = gnss_time_Array[idx];
                while (locatedTime_PVT < locatedTime_ALL && idxGNSS_PVT < array_MSG_Pvt.Count - 1)
                {
                    idxGNSS_PVT++;
                    locatedTime_PVT = Math.Round(array_MSG_Pvt[idxGNSS_PVT].dTOW, 2);
                }

                if (locatedTime_ALL == locatedTime_PVT)
                {
                    double v_speed = Math.Round(doppler_Speed_Corrected_Array[idx], 3);
                    double tow = array_MSG_Pvt[idxGNSS_PVT].dTOW;
                    double lat = array_MSG_Pvt[idxGNSS_PVT].Lat;
                    double lon = array_MSG_Pvt[idxGNSS_PVT].Lon;
                    Byte numSV = array_MSG_Pvt[idxGNSS_PVT].numSV;

                    csvItemsList.Add(string.Format("{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}", number, nx_Delimiter, tow, nx_Delimiter, lat, nx_Delimiter, lon, nx_Delimiter, numSV, nx_Delimiter, v_speed));
                }
                else
                {
                    double v_speed = Math.Round(doppler_Speed_Corrected_Array[idx], 3);
                    double tow = locatedTime_ALL;
                    double lat = 0;
                    double lon = 0;
                    Byte numSV = 0;
                    csvItemsList.Add(string.Format("{0}{1}{2:0.000}{3}{4:0.0000000}{5}{6:0.0000000}{7}{8}{9}{10:0.000}{11} MISSING_PVT", number, nx_Delimiter, tow, nx_Delimiter, lat, nx_Delimiter, lon, nx_Delimiter, numSV, nx_Delimiter, v_speed, nx_Delimiter));
                }
                number++;
            }
            csvItemsList.Add("[NX_END_GNSS_NAV_PVT]");
            array_MSG_Pvt = null;
            return true;
        }

        /// <summary>
        /// Writes the raw accelerometer and gyroscope axes for the region, with indexes looked up
        /// in the lag-corrected IMU time array. The six axis arrays are read at the same index as
        /// that time array, so they must be aligned with it and at least as long.
        /// </summary>
        private void NX_DAT_WriteCSV_IMU_ToList(ref List<string> csvItemsList, double region_time_Begin, double region_time_End)
        {
            csvItemsList.Add("[NX_BEGIN_IMU_VECTORS]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "AccX" + nx_Delimiter + "AccY" + nx_Delimiter + "AccZ" + nx_Delimiter + "GyrX" + nx_Delimiter + "GyrY" + nx_Delimiter + "GyrZ");

            double[] IMU_xValueLagCorrected = NXGet_IMU_RAW_Time_LAG_Corrected();
            double[] accX = Get_IMU_AccX_RAW();
            double[] accY = Get_IMU_AccY_RAW();
            double[] accZ = Get_IMU_AccZ_RAW();
            double[] gyrX = Get_IMU_GyrX_RAW();
            double[] gyrY = Get_IMU_GyrY_RAW();
            double[] gyrZ = Get_IMU_GyrZ_RAW();

            int idxIMUBegin = 0;
            NX_FindClosest(region_time_Begin, IMU_xValueLagCorrected, out idxIMUBegin);

            int idxIMUEnd = 0;
            NX_FindClosest(region_time_End, IMU_xValueLagCorrected, out idxIMUEnd);

            int number = 0;
            // As with the GNSS rows, the sample at the end index is excluded.
            for (int idx = idxIMUBegin; idx < idxIMUEnd; idx++)
            {
                csvItemsList.Add(string.Format("{0}{1}{2:0.000}{3}{4:0.000}{5}{6:0.000}{7}{8:0.000}{9}{10:0.000}{11}{12:0.000}{13}{14:0.000}", number, nx_Delimiter, IMU_xValueLagCorrected[idx], nx_Delimiter, accX[idx], nx_Delimiter, accY[idx], nx_Delimiter, accZ[idx], nx_Delimiter, gyrX[idx], nx_Delimiter, gyrY[idx], nx_Delimiter, gyrZ[idx]));
                number++;
            }

            csvItemsList.Add("[NX_END_IMU_VECTORS]");
        }

        /// <summary>
        /// Selects DOP messages by comparing their times with the bounds rather than by an index
        /// lookup, so both ends are inclusive. iTOW is in milliseconds, so 345600200 becomes
        /// 345600.2. Each row is written in the header's order PDOP, HDOP, VDOP, rounded to three
        /// decimals and formatted in the current culture.
        /// </summary>
        private void NX_DAT_WriteCSV_NAV_DOP_ToList(ref List<string> csvItemsList, double timeStart, double timeEnd)
        {
            // The list from nxNAV_DOP_GetList is used without a null check, so a null result
            // throws at Count.
            List<NX_MSG_UBX_NAV_DOP> msgDOP_List = nxNAV_DOP_GetList();
            csvItemsList.Add("[NX_BEGIN_GNSS_NAV_DOP]");
            csvItemsList.Add("ItemNo" + nx_Delimiter + "TOW" + nx_Delimiter + "PDOP" + nx_Delimiter + "HDOP" + nx_Delimiter + "VDOP");

            int number = 0;
            for (int idx = 0; idx < msgDOP_List.Count; idx++)
            {
                double tow = msgDOP_List[idx].iTOW / 1000d;

                if (tow >= timeStart && tow <= timeEnd)
                {
                    double hDOP = Math.Round(msgDOP_List[idx].hDOP, 3);
                    double pDOP = Math.Round(msgDOP_List[idx].pDOP, 3);
                    double vDOP = Math.Round(msgDOP_List[idx].vDOP, 3);

                    csvItemsList.Add(string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}", number, nx_Delimiter, tow, nx_Delimiter, pDOP, nx_Delimiter, hDOP, nx_Delimiter, vDOP));
                    number++;
                }
            }

            csvItemsList.Add("[NX_END_GNSS_NAV_DOP]");
        }
        #endregion NX Private Routines



        #region NX Loader Boutique Routines
        /// <summary>
        /// Replaces dataList with a new list holding dataArray from idxStart up to idxEnd - 1.
        /// </summary>
        private bool NX_BuildList_From_Array(double[] dataArray, ref List<double> dataList, int idxStart, int idxEnd)
        {
            dataList = new List<double>();
            for (int idx = idxStart; idx < idxEnd; idx++)
            {
                dataList.Add(dataArray[idx]);
            }
            return false;
        }


        /// <summary>
        /// Copies the half-open index range into a new array; for example start 2 and end 5 copy
        /// indexes 2, 3 and 4. An end not greater than the start gives an empty array. The method
        /// returns true in every case that does not throw.
        /// </summary>
        private bool NX_BuildArray_From_Array(double[] fromDataArray, ref double[] toDataArray, int idxStart, int idxEnd)
        {
            List<double> gnssLst = new List<double>();
            for (int idx = idxStart; idx < idxEnd; idx++)
            {
                gnssLst.Add(fromDataArray[idx]);
            }

            toDataArray = gnssLst.ToArray();
            return true;
        }
        #endregion NX Loader Boutique Routines



        #region NX Data Analysis
        /// <summary>
        /// Gathers GNSS doppler speed and IMU AccX for a window widened by timeLeadLag on each side
        /// (1 s unless given), slices the GNSS arrays to that window, low-pass filters the full
        /// AccX series, and finds the window's start and end indexes in the lag-corrected IMU time.
        /// </summary>
        public void NX_DAT_Build_Transforms(double timeStart, double timeEnd, double timeLeadLag = 1)
        {
            //====Stage 1 - Speed Transforms  5 HZ USED FOR Stroke Detection
            double[] gnss_time_Array = null;
            double[] doppler_Speed_Corrected_Array = null;
            NXGet_GNSS_Doppler_Speed_Corrected(ref gnss_time_Array, ref doppler_Speed_Corrected_Array);

            //Get Index for Start-Finish segment
            int idxGNSS_Begin = -1;
            int idxGNSS_End = -1;

            //Lead -Lag Times - Step 1: of 3
            double newStart = timeStart - timeLeadLag;
            double newEnd = timeEnd + timeLeadLag;

            // Both indexes start at -1 and are set by NX_FindClosest through its out parameters.
            NX_FindClosest(newStart, gnss_time_Array, out idxGNSS_Begin);
            NX_FindClosest(newEnd, gnss_time_Array, out idxGNSS_End);

            double[] gnss_time_Array_Loc = null;
            double[] doppler_Speed_Corrected_Array_Loc = null;
            // The slices are half-open, so the sample at idxGNSS_End is not included.
            NX_BuildArray_From_Array(gnss_time_Array, ref gnss_time_Array_Loc, idxGNSS_Begin, idxGNSS_End);
            NX_BuildArray_From_Array(doppler_Speed_Corrected_Array, ref doppler_Speed_Corrected_Array_Loc, idxGNSS_Begin, idxGNSS_End);

            //=====Stage 2 - Acc Transforms for Stroke Detection
            double[] imu_time_Lag_Array = NXGet_IMU_RAW_Time_LAG_Corrected();
            double[] imu_accX_Array = Get_IMU_AccX_RAW();

            //LPF Smoothed
            double[] imu_accX_Array_LPF_Smmothed = null;
            // The filter runs over the whole AccX series before the window indexes are found, so
            // the window sits inside filtered data.
            NX_Get_LPF_DataArray(3, sampleTimePeriod_GNSS_100HZ, imu_accX_Array, ref imu_accX_Array_LPF_Smmothed);

            //Lead -Lag Times - Step 2: of 3
            int idxIMU_Begin = -1;
            int idxIMU_End = -1;

            NX_FindClosest(newStart, imu_time_Lag_Array, out idxIMU_Begin);
            NX_FindClosest(newEnd, imu_time_Lag_Array, out idxIMU_End);
        }
        #endregion NX Data Analysis




        #region Stroke Events

        /// <summary>
        /// Creates a new kayaking detector bound to this session on each call and lets it fill
        /// strokeEventList for the given time range.
        /// </summary>
        public void NX_GetStrokeEvents_From_AccX_For_Kayaking(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            NXStrokeDetector_Kayaking nxStroke_Detector_ForKayaking = new NXStrokeDetector_Kayaking(this);
            nxStroke_Detector_ForKayaking.Analyse(timeStart, timeEnd, ref strokeEventList);
        }

        /// <summary>
        /// Creates a new rowing detector bound to this session on each call and lets it fill
        /// strokeEventList for the given time range.
        /// </summary>
        public void NX_GetStrokeEvents_From_Rowing_Analysis(double timeStart, double timeEnd, ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            NXStrokeDetector_Rowing nxStroke_Detector_ForRowing = new NXStrokeDetector_Rowing(this);
            nxStroke_Detector_ForRowing.Analyse(timeStart, timeEnd, ref strokeEventList);
        }

        /// <summary>
        /// For each stroke, fits least-squares lines to the 100 Hz speed just after and just before
        /// the catch index and stores their slopes, so each value is a speed change per second. The
        /// spline series is built once per call and shared by all strokes, and
        /// closestIndex_GNSS_Start_100HZ must index that same series.
        /// </summary>
        private void NX_StrokeEvent_SpeedSlope_AtCatch(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            double[] gnss_time_100HZ_RAW = null;
            double[] gnss_speed_100HZ_DelayCorrected = null;

            NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(sampleTimePeriod_GNSS_20HZ, sampleTimePeriod_GNSS_100HZ, out gnss_time_100HZ_RAW, out gnss_speed_100HZ_DelayCorrected);

            //Given event times for STROKE
            foreach (NX_Stroke_EventDetector_Item stroke in strokeEventList)
            {
                CurveFit curveFit = new CurveFit();
                List<double> xTimes = new List<double>();
                List<double> yValues = new List<double>();
                int idx = stroke.closestIndex_GNSS_Start_100HZ;
                // At 100 Hz, 20 samples span 0.2 seconds. The forward window includes the catch
                // sample, and the backward window covers the 20 samples before it; both end at the
                // ends of the series.
                int offset = 20;

                for (int i = idx; i < Math.Min(idx + offset, gnss_time_100HZ_RAW.Length); i++)
                {
                    xTimes.Add(gnss_time_100HZ_RAW[i]);
                    yValues.Add(gnss_speed_100HZ_DelayCorrected[i]);
                }

                double m = 0;
                double c = 0;
                double r_value = 0;
                // Only the slope m is stored; the intercept and r value from the same fit are not
                // kept.
                curveFit.LeastSquaresFit(xTimes.ToArray(), yValues.ToArray(), ref m, ref c, ref r_value);

                stroke.gnssSpeedSlope_ForwardOf = m;

                xTimes.Clear();
                yValues.Clear();

                // Near the start of the series the backward window is shorter; for example a catch
                // index of 5 uses indexes 0 to 4 only.
                for (int i = Math.Max(idx - offset, 0); i < idx; i++)
                {
                    xTimes.Add(gnss_time_100HZ_RAW[i]);
                    yValues.Add(gnss_speed_100HZ_DelayCorrected[i]);
                }
                curveFit.LeastSquaresFit(xTimes.ToArray(), yValues.ToArray(), ref m, ref c, ref r_value);
                stroke.gnssSpeedSlope_BackwardOf = m;
            }

        }

        private void NX_StrokeEvent_Find_Peek_Neg_Acceleration(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
        }

        /// <summary>
        /// For each stroke, saves the first-approximation IMU index, then moves the start to the
        /// first upward zero crossing of AccX found between the backed-off index and the stroke's
        /// end index, with the crossing time interpolated between two samples. If no crossing is
        /// found, the start index and time keep their earlier values.
        /// </summary>
        private void NX_StrokeEvent_Tune_Forward_To_Zero(ref List<NX_Stroke_EventDetector_Item> strokeEventList)
        {
            double[] imu_time_Raw = null;
            double[] imu_accX_Array_Raw = null;
            NXGet_IMU_AccX(ref imu_time_Raw, ref imu_accX_Array_Raw);

            foreach (NX_Stroke_EventDetector_Item stroke in strokeEventList)
            {
                // The original start index is kept in closestIndex_IMU_FirstApprox before it is
                // replaced below.
                stroke.closestIndex_IMU_FirstApprox = stroke.closestIndex_IMU_Start;
                int idx2 = stroke.closestIndex_IMU_Start;
                double yBefore = imu_accX_Array_Raw[idx2];
                double yAfter = 0;
                // Steps backward while acceleration is not negative, so the scan below begins at a
                // negative sample and can find an upward crossing; it stops at the first sample.
                while (idx2 > 0 && imu_accX_Array_Raw[idx2] >= 0)
                {
                    idx2--;
                }
                for (int idx = idx2; idx < stroke.closestIndex_IMU_End; idx++)
                {
                    //Need To Find the Zero Crossings
                    yBefore = imu_accX_Array_Raw[idx];
                    yAfter = imu_accX_Array_Raw[idx + 1];

                    // Both sides of the test include zero, so a sample of exactly 0 followed by a
                    // non-negative one also counts as a crossing.
                    if (yBefore <= 0 && yAfter >= 0)
                    {
                        CurveFit curveFit = new CurveFit();
                        double[] xTimes = new double[] { imu_time_Raw[idx], imu_time_Raw[idx + 1] };
                        double[] yValues = new double[] { yBefore, yAfter };
                        double m = 0;
                        double c = 0;
                        double r_value = 0;
                        // A fit through two points is the straight line joining them, and the
                        // crossing time is taken from InverseLSFInterpolate(0); for the line
                        // through -0.2 at 10.00 and 0.3 at 10.01, the zero point is 10.004.
                        curveFit.LeastSquaresFit(xTimes, yValues, ref m, ref c, ref r_value);
                        double foundTime = curveFit.InverseLSFInterpolate(0);

                        //Zero Crossings and RefillCatch
                        stroke.closestIndex_IMU_Start = idx;
                        stroke.time_IMU_Start = foundTime;
                        break;
                    }
                }
            }
        }
        #endregion Stroke Events
    }
}
