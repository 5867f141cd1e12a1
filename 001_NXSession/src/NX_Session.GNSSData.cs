/*
 * Cleans up a session's decoded navigation samples and derives position series from them. One
 * group of methods edits nxNAV_PVT_List in place. It re-times the samples before the first
 * valid-time anchor, patches samples flagged IsError from their predecessor, fills single missing
 * samples, trims leading rows to a TOW that is a multiple of 1000, and sets per-sample seconds and
 * time differences. Another group turns yData_GNSS_Lat_RAW and yData_GNSS_Lon_RAW into cumulative
 * east-west and north-south metre coordinates and DistTravelled; the public getters resample,
 * low-pass filter and differentiate these into velocity, speed and acceleration. The remaining
 * methods estimate a position at a given time by trimmed mean or straight-line fit, and build
 * signed east-west and north-south distances from an origin using WGS84 ellipsoid distances. The
 * location getters read location_EastWest_RAW and location_NorthSouth_RAW, which
 * NXSet_GNSS_Base_Data_LatLon fills here, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NXMathTools;
using NXDatabase_MsgStreamDecoder;

namespace NX_Session
{
    public partial class NX_Session
    {
        // ############################################################################################################
        //
        // *********** NX_Session_Base_Parser_GNSS_Data.cs ***********
        // 
        //
        // *** ADVANCED DATA PARSER ***
        //
        // ############################################################################################################


        // ---------------------------------------------------------------------------------------------
        // %%% BASE CLASS PARSER. %%%
        // *** PRIVATE PARSER METHODS *****************************************************************
        // ---------------------------------------------------------------------------------------------



        // FIX THE TOW TO MULT 10 FOR 100HZ DEVICES.
        //
        void NXFix_TOW_For_ValidTimes()
        {
            // i ends as the index of the first sample whose valid field has bit 0x02 set, or stays
            // -1 when no sample has it.
            int i = -1;
            for(int x=0; x<nxNAV_PVT_List.Count; x++)
            {
                int validTimeBit = nxNAV_PVT_List[x].valid & 0x02;
                if (validTimeBit == 2) { i = x; break; }
            }
            // ADD TO THE START NEGATIVE, TIMES.
            //
            const uint cnst_fix_100HZ = 50;
            // Runs only when that first sample is past index 0. With none found (i = -1), or with
            // the very first sample already flagged, there is nothing earlier to re-time and the
            // list is left alone.
            if(i>0)
            {
                // Moves the anchor forward to the first sample, from i on, whose TOW is a multiple
                // of 10; if there is none, i reaches Count.
                while(i< nxNAV_PVT_List.Count && nxNAV_PVT_List[i].TOW %10 != 0)
                {
                    i++;
                }
                // DEC i AGAIN. When no such sample exists there is no anchor, and nothing is
                // re-timed.
                //
                for(int x=i-1; x>=0 && i<nxNAV_PVT_List.Count; x--)
                {
                   // Walks backwards, so each earlier sample is set from the one after it, which
                   // has just been set. With the anchor at index 3 and TOW 1000, indices 2, 1 and
                   // 0 become 950, 900 and 850.
                   nxNAV_PVT_List[x].TOW = nxNAV_PVT_List[x + 1].TOW - cnst_fix_100HZ;
                }
            }
        }


        /// <summary>
        /// Stores each sample's TOW and nano change from the sample before it; sample 0 keeps
        /// whatever TOW_Diff and nanoDiff it already had. It must be rerun after any insert or
        /// removal, because the stored differences refer to neighbours that may have moved.
        /// </summary>
        void NX_PVT_Sample_TimeDifference_Set()
        {
            for (int x = 1; x < nxNAV_PVT_List.Count; x++)
            {
                nxNAV_PVT_List[x].TOW_Diff = nxNAV_PVT_List[x].TOW - nxNAV_PVT_List[(x - 1)].TOW;
                nxNAV_PVT_List[x].nanoDiff = nxNAV_PVT_List[x].nano - nxNAV_PVT_List[(x - 1)].nano;
            }
        }



        // SET THE TOW AND DTOW FIELDS HERE. 
        //
        void NX_PVT_DTOW_Set()
        {

            // msgNo is reset to the list position on every call, so it stays in step with inserts
            // and removals made before this call.
            for (int x = 0; x < nxNAV_PVT_List.Count; x++)
            {
                nxNAV_PVT_List[x].msgNo = x;

                if (boolPVT_Is_DTOW_Resolution_NanoSeconds)
                {
                    // In nanosecond mode the TOW is cut to whole seconds and the fraction comes
                    // from nano instead: TOW 123456 with nano 456000000 gives 123 + 0.456 =
                    // 123.456.
                    nxNAV_PVT_List[x].dTOW = Math.Floor(nxNAV_PVT_List[x].TOW / 1000.0);

                    double t = nxNAV_PVT_List[x].nano / 1e9;
                    nxNAV_PVT_List[x].dTOW += t; // ADD THE NANO RESOLUTION...
                }
                else // BUILD THE UBX NAV RESOLUTION...
                {
                    // Otherwise the fraction comes from TOW alone, at its own resolution: TOW
                    // 123456 gives 123.456.
                    nxNAV_PVT_List[x].dTOW = nxNAV_PVT_List[x].TOW / 1000.0;
                }
            }
        }




        // SHOULD NOT RELY ON USING THE VALID FIELDS, CAN BE WRONG...
        //
        void nxFillInMissingSamples(uint nxSamplePeriod)
        {
            // Works from the TOW_Diff values already stored on each sample, so
            // NX_PVT_Sample_TimeDifference_Set must have run on the current list first. This
            // method does not compute a TOW_Diff for an inserted sample.
            const int clearedValue = 0;
            double samplePeriod = nxSamplePeriod * 1.0;
            for (int x = 1; x < nxNAV_PVT_List.Count; x++)
            {
                double diff = nxNAV_PVT_List[x].TOW_Diff / samplePeriod;
                // A gap of between 1.8 and 2.2 periods counts as one missing sample. With a period
                // of 50, a TOW_Diff of 100 gives 2.0 and triggers an insert; gaps of 2.2 periods
                // or more are left as they are.
                if (diff > 1.8 && diff < 2.2) // THIS MEANS A SAMPLE HAS BEEN REMOVED...
                {
                    // I.E. THERE IS A '2' DIFFERENCE IN THE TIME SAMPLES.
                    // SO ONE MUST BE MISSING.
                    // COPY A NEW OBJECT FIRST.
                    //
                    NX_MSG_UBX_NAV_PVT newMsgObj = new NX_MSG_UBX_NAV_PVT(nxNAV_PVT_List[x].bxMsg);
                    // The new sample sits one period before the current one, in the middle of the
                    // gap: a current TOW of 1100 with a period of 50 gives 1050.
                    newMsgObj.bxMsg.iTOW = nxNAV_PVT_List[x].TOW - nxSamplePeriod;                    
                    // Inserting at x puts the new sample ahead of the current one, which moves to
                    // x+1.
                    nxNAV_PVT_List.Insert(x, newMsgObj);
                    // valid, fixType, reserved2 and nano are zeroed on the inserted object through
                    // the same reference after the insert. Its other fields stay as the
                    // constructor set them from the current sample's bxMsg.
                    newMsgObj.bxMsg.valid = clearedValue;
                    newMsgObj.bxMsg.fixType = clearedValue;
                    newMsgObj.bxMsg.reserved2 = clearedValue;
                    newMsgObj.bxMsg.nano = clearedValue;
                    // Skips the sample that was just shifted to x+1, so its gap is not tested
                    // again against the new neighbour.
                    x++;
                }
            }
        }

        /// <summary>
        /// Like NX_PVT_Sample_TimeDifference_Set, but for TOW only. A difference is forced to 0
        /// whenever the sample or its predecessor has IsError set, so a flagged timestamp never
        /// feeds a difference here.
        /// </summary>
        void nxPVT_Set_Sample_TimeDifference_WithIsError()
        {
            for (int x = 1; x < nxNAV_PVT_List.Count; x++)
            {
                // NOT RELATIVE...
                // LEAVE AS '0' IF outlier OR FIRST SAMPLE.
                //                
                if (nxNAV_PVT_List[x].IsError || nxNAV_PVT_List[(x - 1)].IsError) nxNAV_PVT_List[x].TOW_Diff = 0;
                else nxNAV_PVT_List[x].TOW_Diff = nxNAV_PVT_List[x].TOW - nxNAV_PVT_List[(x - 1)].TOW;
                
            }
        }

        /// <summary>
        /// Runs only when boolPVT_FixErrors is set and edits nxNAV_PVT_List in place. Flagged
        /// samples are patched from their predecessor, then time differences are rebuilt and
        /// single-sample gaps are filled.
        /// </summary>
        void NX_PVT_FixErrors()
        {
            if (boolPVT_FixErrors)
            {
                nxPVT_Set_Sample_TimeDifference_WithIsError();
                const uint cnst_fix_100HZ = 50;

                // ADD DATE...
                //
                for (int x = 1; x < nxNAV_PVT_List.Count; x++)
                {
                    if (nxNAV_PVT_List[x].IsError)
                    {
                        // Each flagged sample is placed 50 after the one before it. The loop runs
                        // forward over samples it has already patched, so a run of errors after
                        // TOW 1000 becomes 1050, 1100, 1150. Index 0 is never patched because it
                        // has no predecessor.
                        nxNAV_PVT_List[x].bxMsg.iTOW = nxNAV_PVT_List[x - 1].bxMsg.iTOW + cnst_fix_100HZ;
                        // Date, position and ground speed are held from the predecessor. Time of
                        // day, validity, fix type and the quality figures hAcc, numSV, pDOP and
                        // sAcc are zeroed.
                        nxNAV_PVT_List[x].bxMsg.year = nxNAV_PVT_List[x - 1].bxMsg.year;
                        nxNAV_PVT_List[x].bxMsg.mon = nxNAV_PVT_List[x - 1].bxMsg.mon;
                        nxNAV_PVT_List[x].bxMsg.day = nxNAV_PVT_List[x - 1].bxMsg.day;
                        nxNAV_PVT_List[x].bxMsg.hour = 0;
                        nxNAV_PVT_List[x].bxMsg.min = 0;
                        nxNAV_PVT_List[x].bxMsg.sec = 0;
                        nxNAV_PVT_List[x].bxMsg.valid = 0;
                        nxNAV_PVT_List[x].bxMsg.fixType = 0;
                        nxNAV_PVT_List[x].bxMsg.reserved2 = 0;
                        nxNAV_PVT_List[x].bxMsg.lat = nxNAV_PVT_List[x - 1].bxMsg.lat;
                        nxNAV_PVT_List[x].bxMsg.lon = nxNAV_PVT_List[x - 1].bxMsg.lon;
                        nxNAV_PVT_List[x].bxMsg.hAcc = 0;
                        nxNAV_PVT_List[x].bxMsg.numSV = 0;
                        nxNAV_PVT_List[x].bxMsg.pDOP = 0;
                        nxNAV_PVT_List[x].bxMsg.gSpeed = nxNAV_PVT_List[x - 1].bxMsg.gSpeed;
                        nxNAV_PVT_List[x].bxMsg.sAcc = 0;
                    }
                }

                // Replaces the TOW_Diff values set by nxPVT_Set_Sample_TimeDifference_WithIsError
                // with plain differences over the patched TOWs, which nxFillInMissingSamples then
                // reads.
                NX_PVT_Sample_TimeDifference_Set();
                nxFillInMissingSamples(cnst_fix_100HZ);
                // Recomputed after the inserts, because each insert changes which samples are
                // neighbours.
                NX_PVT_Sample_TimeDifference_Set();
            }
        }







        /// <summary>
        /// Trims the list so it starts on the first sample, from index 4 on, whose TOW is an exact
        /// multiple of 1000. When such a sample exists, samples 0 to 3 are always dropped; when
        /// none exists, the list is left unchanged.
        /// </summary>
        void NX_RemoveFirstNRows()
        {
            // ITERATOR.
            //
            int remainder = 0;
            // START FROM 4 TO AVOID A WRITE-IN-PROGRESS BINARY WHEN LOGGING.
            // INITIAL OTA TRAFFIC CAN CONFLICT HAVING A WRITE-IN-PROGRESS.
            for (int x = 4; x < nxNAV_PVT_List.Count; x++)
            {                
                // The TOW is cast to int before the remainder is taken; a TOW of 345000 gives
                // remainder 0 and makes that sample the new first row.
                Math.DivRem((int)nxNAV_PVT_List[x].TOW, 1000, out remainder);
                if (remainder == 0)
                {
                    // RemoveRange(0, x) removes the x samples before the match, so the match ends
                    // up at index 0. The return stops the loop, whose bound has just shrunk.
                    nxNAV_PVT_List.RemoveRange(0, x);
                    return;
                }
            }
        }

        /// <summary>
        /// Hands back the DistTravelled array itself rather than a copy, so writes made by the
        /// caller change the session's array.
        /// </summary>
        public void NXGet_OdometerArray(ref double[] dataArray)
        {
            dataArray = DistTravelled;
        }



        /// <summary>
        /// Passes each metre coordinate series through Build_Resampled_DataArrays and then
        /// NX_Get_LPF_DataArray, using the same period, decimal setting and cutoff for both axes.
        /// </summary>
        public void NXGet_GNSS_Location(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Location_EastWest, ref double[] yData_GNSS_Location_NorthSouth)
        {
            double[] resampledArray = null;
            double[] array_ = null;
            Build_Resampled_DataArrays(Resampled_DecimalPaces_3, sampleTimePeriod_GNSS_20HZ, xData_GNSS_Time_RAW, location_EastWest_RAW, ref resampledArray, ref array_);
            NX_Get_LPF_DataArray(lowPassCutOff_GNSS, sampleTimePeriod_GNSS_20HZ, array_, ref yData_GNSS_Location_EastWest);

            double[] resampledArray_NS = null;
            double[] array_NS = null;
            Build_Resampled_DataArrays(Resampled_DecimalPaces_3, sampleTimePeriod_GNSS_20HZ, xData_GNSS_Time_RAW, location_NorthSouth_RAW, ref resampledArray_NS, ref array_NS);
            // The north-south time axis is dropped. The time axis returned is the one built for
            // the east-west series; both are built from xData_GNSS_Time_RAW with the same
            // arguments.
            resampledArray_NS = null;
            NX_Get_LPF_DataArray(lowPassCutOff_GNSS, sampleTimePeriod_GNSS_20HZ, array_NS, ref yData_GNSS_Location_NorthSouth);

            xData_GNSS_Time = resampledArray;
        }
        /// <summary>
        /// Lat here means the north-south metre coordinate from location_NorthSouth_RAW, not
        /// degrees. It is resampled and filtered the same way as in NXGet_GNSS_Location.
        /// </summary>
        public void NXGet_GNSS_Location_Lat(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Location_NorthSouth)
        {
            double[] resampledArray = null;
            double[] array_ = null;
            Build_Resampled_DataArrays(Resampled_DecimalPaces_3, sampleTimePeriod_GNSS_20HZ, xData_GNSS_Time_RAW, location_NorthSouth_RAW, ref resampledArray, ref array_);            
            NX_Get_LPF_DataArray(lowPassCutOff_GNSS, sampleTimePeriod_GNSS_20HZ, array_, ref yData_GNSS_Location_NorthSouth);
            
            xData_GNSS_Time = resampledArray;
        }
        /// <summary>
        /// Same steps as the Lat variant, applied to the east-west metre coordinate.
        /// </summary>
        public void NXGet_GNSS_Location_Lon(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Location_EastWest)
        {
            double[] resampledArray = null;
            double[] array_ = null;
            Build_Resampled_DataArrays(Resampled_DecimalPaces_3, sampleTimePeriod_GNSS_20HZ, xData_GNSS_Time_RAW, location_EastWest_RAW, ref resampledArray, ref array_);
            NX_Get_LPF_DataArray(lowPassCutOff_GNSS, sampleTimePeriod_GNSS_20HZ, array_, ref yData_GNSS_Location_EastWest);

            xData_GNSS_Time = resampledArray;
        }

        /// <summary>
        /// Builds a ground speed as the length of the vector formed by the two component
        /// velocities: components 3 and 4 give 5.
        /// </summary>
        public void NXGet_GNSS_LatLon_Speed_FiniteDifferenceMethod(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_LatLon_Speed)
        {
            double[] xData_GNSS_Time_Local = null;
            double[] yData_GNSS_Lat_Vel = null;
            // Both component calls write the same local time array, so the second overwrites the
            // first; both are built from xData_GNSS_Time_RAW with the same period.
            NXGet_GNSS_Lat_Component_Velocity_FiniteDifferenceMethod(ref xData_GNSS_Time_Local, ref yData_GNSS_Lat_Vel);
            double[] yData_GNSS_Lon_Vel = null;
            NXGet_GNSS_Lon_Component_Velocity_FiniteDifferenceMethod(ref xData_GNSS_Time_Local, ref yData_GNSS_Lon_Vel);
            xData_GNSS_Time = xData_GNSS_Time_Local;
            // The output length follows the east-west series, so the north-south velocity array
            // must be at least as long.
            int count = yData_GNSS_Lon_Vel.Length;

            // SPEED USING HYPOTENUSE IN (LAT_LEG=> LON_LEG).
            // SIMPLE METHOD.
            //
            yData_GNSS_LatLon_Speed = new double[count];
            
            double latVel;
            double lonVel;
            double hyp;

            for (int x=0;x<count;x++)
            {
                lonVel = Math.Abs(yData_GNSS_Lon_Vel[x]);
                latVel = Math.Abs(yData_GNSS_Lat_Vel[x]);
                hyp = Math.Sqrt((lonVel * lonVel) + (latVel * latVel));

                yData_GNSS_LatLon_Speed[x] = hyp;
            }

            // CLIP.
            //
            int len = yData_GNSS_LatLon_Speed.Length;
            // A speed above 9 is replaced by 0 rather than capped at 9, so a spike appears as a
            // drop to zero in the output.
            const double maxSpeed = 9;
            for(int x=0;x<len;x++)
            {
                if (yData_GNSS_LatLon_Speed[x] > maxSpeed || yData_GNSS_LatLon_Speed[x] < -maxSpeed)
                    yData_GNSS_LatLon_Speed[x] = 0;
            }
        }

        /// <summary>
        /// Differentiates the clipped speed series against its time axis to get the rate of change
        /// of speed.
        /// </summary>
        public void NXGet_GNSS_LatLon_Speed_Acc_FiniteDifferenceMethod( ref double[] xData_GNSS_Time, ref double[] yData_GNSS_LatLon_Speed_Acceleration)
        {
            double[] xData_GNSS_Time_Local = null;
            double[] yData_GNSS_LatLon_Speed = null;
            NXGet_GNSS_LatLon_Speed_FiniteDifferenceMethod(ref xData_GNSS_Time_Local, ref yData_GNSS_LatLon_Speed);
            NXBuild_Derivative_DataArray(xData_GNSS_Time_Local, yData_GNSS_LatLon_Speed, ref yData_GNSS_LatLon_Speed_Acceleration);
            xData_GNSS_Time = xData_GNSS_Time_Local;
            // CLIP.
            //
            int len = yData_GNSS_LatLon_Speed_Acceleration.Length;
            // Accelerations outside ±20 are set to 0, not capped.
            const double maxAcceleration = 20;
            for (int x = 0; x < len; x++)
            {
                if (yData_GNSS_LatLon_Speed_Acceleration[x] > maxAcceleration || yData_GNSS_LatLon_Speed_Acceleration[x] < -maxAcceleration)
                    yData_GNSS_LatLon_Speed_Acceleration[x] = 0;
            }
        }

        /// <summary>
        /// Differentiates the filtered north-south coordinate. NXGet_GNSS_Location_Lat fills
        /// xData_GNSS_Time before the derivative reads it.
        /// </summary>
        public void NXGet_GNSS_Lat_Component_Velocity_FiniteDifferenceMethod(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Lat_Vel)
        {
            double[] yData_GNSS_Loc = null;
            NXGet_GNSS_Location_Lat(ref xData_GNSS_Time, ref yData_GNSS_Loc);
            NXBuild_Derivative_DataArray(xData_GNSS_Time, yData_GNSS_Loc, ref yData_GNSS_Lat_Vel);
            // CLIP THE LEADING SAMPLES...
            // (a/b)
            // a = (t1-t2)*frequency. 
            // b = lowPassCutOff
            int N = ((int)(1.0 / sampleTimePeriod_GNSS_20HZ)) * 10;
            // N is 10 × (int)(1/period): if 1/period evaluates to 20, N is 200, and since the cast
            // truncates, 19.99 would give 190. Only these leading samples are tested, and values
            // beyond ±5 are zeroed; later samples pass unchanged. The velocity array must hold at
            // least N values, or indexing throws.
            for (int x = 0; x < N; x++)
            {
                if (yData_GNSS_Lat_Vel[x] > 5 || yData_GNSS_Lat_Vel[x] < -5)
                    yData_GNSS_Lat_Vel[x] = 0;
            }
        }
        /// <summary>
        /// Same as the north-south version, applied to the east-west coordinate, with the same
        /// clipping of leading samples.
        /// </summary>
        public void NXGet_GNSS_Lon_Component_Velocity_FiniteDifferenceMethod(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Lon_Vel)
        {
            double[] yData_GNSS_Loc = null;
            NXGet_GNSS_Location_Lon(ref xData_GNSS_Time, ref yData_GNSS_Loc);
            NXBuild_Derivative_DataArray(xData_GNSS_Time, yData_GNSS_Loc, ref yData_GNSS_Lon_Vel);
            // CLIP THE LEADING SAMPLES...
            // (a/b)
            // a = (t1-t2)*frequency. 
            // b = lowPassCutOff.
            int N = ((int)(1.0 / sampleTimePeriod_GNSS_20HZ)) * 10;
            for (int x = 0; x < N; x++)
            {
                if (yData_GNSS_Lon_Vel[x] > 5 || yData_GNSS_Lon_Vel[x] < -5)
                    yData_GNSS_Lon_Vel[x] = 0;
            }
        }

        /// <summary>
        /// Unlike the single-axis velocity getters, this applies no clipping to either component.
        /// </summary>
        public void NXGet_GNSS_LatLon_Component_Velocity_FiniteDifferenceMethod( ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Location_EastWest_Vel, ref double[] yData_GNSS_Location_NorthSouth_Vel)
        {
            double[] xData_GNSS_Time_Local = null;
            double[] yData_GNSS_Location_EastWest = null;
            double[] yData_GNSS_Location_NorthSouth = null;
            // One call produces both filtered coordinates and a single time axis, which both
            // derivatives then use.
            NXGet_GNSS_Location(ref xData_GNSS_Time_Local, ref yData_GNSS_Location_EastWest, ref yData_GNSS_Location_NorthSouth);            
            NXBuild_Derivative_DataArray(xData_GNSS_Time_Local, yData_GNSS_Location_EastWest, ref yData_GNSS_Location_EastWest_Vel);
            NXBuild_Derivative_DataArray(xData_GNSS_Time_Local, yData_GNSS_Location_NorthSouth, ref yData_GNSS_Location_NorthSouth_Vel);

            xData_GNSS_Time = xData_GNSS_Time_Local;
        }

        /// <summary>
        /// Takes a second derivative by differentiating the unclipped component velocities again.
        /// Despite their location-style names, the two local arrays passed on hold velocities, not
        /// positions.
        /// </summary>
        public void NXGet_GNSS_LatLon_Component_Acceleration_FiniteDifferenceMethod( ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Location_EastWest_Acc, ref double[] yData_GNSS_Location_NorthSouth_Acc)
        {
            double[] xData_GNSS_Time_Local = null;
            double[] yData_GNSS_Location_EastWest = null;
            double[] yData_GNSS_Location_NorthSouth = null;
            NXGet_GNSS_LatLon_Component_Velocity_FiniteDifferenceMethod(ref xData_GNSS_Time_Local, ref yData_GNSS_Location_EastWest, ref yData_GNSS_Location_NorthSouth);
            
            NXBuild_Derivative_DataArray(xData_GNSS_Time_Local, yData_GNSS_Location_EastWest, ref yData_GNSS_Location_EastWest_Acc);
            NXBuild_Derivative_DataArray(xData_GNSS_Time_Local, yData_GNSS_Location_NorthSouth, ref yData_GNSS_Location_NorthSouth_Acc);

            xData_GNSS_Time = xData_GNSS_Time_Local;
        }

        /// <summary>
        /// This and the next two getters return the session's raw time, latitude and longitude
        /// arrays themselves, with no resampling or filtering.
        /// </summary>
        public void NXGet_GNSS_LatLon_RAW(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Lat_RAW, ref double[] yData_GNSS_Lon_RAW)
        {
            xData_GNSS_Time = xData_GNSS_Time_RAW;
            yData_GNSS_Lat_RAW = this.yData_GNSS_Lat_RAW;
            yData_GNSS_Lon_RAW = this.yData_GNSS_Lon_RAW;
        }
        public void NXGet_GNSS_Lat_RAW(ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Lat_RAW)
        {
            xData_GNSS_Time = xData_GNSS_Time_RAW;
            yData_GNSS_Lat_RAW = this.yData_GNSS_Lat_RAW;
        }
        public void NXGet_GNSS_Lon_RAW( ref double[] xData_GNSS_Time, ref double[] yData_GNSS_Lon_RAW)
        {
            xData_GNSS_Time = xData_GNSS_Time_RAW;
            yData_GNSS_Lon_RAW = this.yData_GNSS_Lon_RAW;
        }
        /// <summary>
        /// Turns the raw latitude and longitude arrays into the east-west and north-south metre
        /// coordinates and DistTravelled, which the location, velocity and odometer getters read.
        /// </summary>
        void NXSet_GNSS_Base_Data_LatLon()
        {

            // SET THE CO-ORDINATES IN 'NORTH_SOUTH' & 'EAST-WEST'.
            //
            NX_Build_Location_NorthSouth_EastWest_CoOrdinates_RAW();

        }
        /// <summary>
        /// Integrates sample-to-sample steps. Each step is split into an east-west leg along the
        /// new latitude and a north-south leg along the new longitude; both are measured with
        /// NX_Haversine, signed by direction and added to the running totals. Index 0 of all three
        /// arrays stays 0, so the first sample is the origin.
        /// </summary>
        private void NX_Build_Location_NorthSouth_EastWest_CoOrdinates_RAW()
        {
            //  CO-ORDINATE 'NORTH-SOUTH' & 'EAST-WEST'.
            //
            NX_Haversine nX_Haversine = new NX_Haversine();
            
            // BUILD THE CO-ORDINATES IN THE NORTH-SOUTH/EAST-WEST AXISES...
            //
            int p = yData_GNSS_Lat_RAW.Length;
            // The arrays are sized from the latitude count while the loop runs over the longitude
            // count, so both raw arrays must have the same length. At least one sample is needed,
            // since index 0 is read.
            location_EastWest_RAW = new double[p];
            location_NorthSouth_RAW = new double[p];
            DistTravelled = new double[p];

            // DISTANCE FROM THE HOME LOCATION...
            //
            double initialLat = yData_GNSS_Lat_RAW[0];
            double initialLon = yData_GNSS_Lon_RAW[0];
            
            // QUANDRANT SIGN.            
            //
            for (int z = 0, x = 1; x < yData_GNSS_Lon_RAW.Length; x++)
            {

                // The sign comes from the change since the previous sample, and no change counts
                // as positive. A rise in latitude with a fall in longitude gives north = 1 and
                // east = -1.
                double north = yData_GNSS_Lat_RAW[x] - yData_GNSS_Lat_RAW[x - 1] >= 0.0 ? 1 : -1;
                double east = yData_GNSS_Lon_RAW[x] - yData_GNSS_Lon_RAW[x - 1] >= 0.0 ? 1 : -1;

                // GetDistance is scaled by 1000 to give metres. The direct step length only feeds
                // DistTravelled, which accumulates path length rather than distance from the
                // origin.
                double travel = nX_Haversine.GetDistance(yData_GNSS_Lat_RAW[x - 1], yData_GNSS_Lon_RAW[x - 1], yData_GNSS_Lat_RAW[x], yData_GNSS_Lon_RAW[x]) * 1000.00; // METERS.
                DistTravelled[x] = DistTravelled[x - 1] + travel;



                // EAST-WEST AXIS...
                // THE LAT VALUE IS HELD, I.E. OTHER POINT ON THE EAST-WEST AXIS 
                // THE RESULT IS IN METERS.
                // RIGHT ANGLE TRIANGLE...
                //
                double eastWest = nX_Haversine.GetDistance(yData_GNSS_Lat_RAW[x], yData_GNSS_Lon_RAW[x - 1], yData_GNSS_Lat_RAW[x], yData_GNSS_Lon_RAW[x]) * 1000.0; // METERS.
                // Holding latitude at its new value means the two points differ in longitude only,
                // which gives a purely east-west leg; its sign comes from east.
                eastWest *= east; // ADD THE DIRECTION, I.E. MINUS OR POSITIVE...
                // FINALLY, FOR EAST-WEST CO-ORD...
                location_EastWest_RAW[x] = (eastWest + location_EastWest_RAW[x - 1]);


                // NORTH-SOUTH...
                // THE LON VALUE IS HELD, I.E. OTHER POINT ON THE NORTH-SOUTH AXIS
                // THE RESULT IS IN METERS
                // RIGHT ANGLE TRIANGLE...
                //
                double northSouth = nX_Haversine.GetDistance(yData_GNSS_Lat_RAW[x - 1], yData_GNSS_Lon_RAW[x], yData_GNSS_Lat_RAW[x], yData_GNSS_Lon_RAW[x]) * 1000.0; // METERS.

                // Holding longitude at its new value gives the north-south leg of the same
                // right-angle triangle; with north = -1 the coordinate moves south.
                northSouth *= north; // ADD THE DIRECTION, I.E. MINUS OR POSITIVE...
                // FINALLY, FOR NORTH-SOUTH CO-ORD...
                location_NorthSouth_RAW[x] = (northSouth + location_NorthSouth_RAW[x - 1]);
            }
        }

        /// <summary>
        /// Estimates position and heights near atTime as trimmed means over a window that runs from
        /// the sample found for atTime - 2.0 to the sample found one sampleTimePeriod_GNSS_100HZ
        /// after atTime.
        /// </summary>
        public void NX_Find_LatLon_AtTime_From_StatsMean( double atTime, ref double meanLAT, ref double meanLON, ref double meanHAMSL, ref double meanHAE)
        {
            int x = 0;
            NX_FindClosest(atTime, xData_GNSS_Time_RAW, out x);
            int T1 = 0;
            NX_FindClosest(atTime-2.0, xData_GNSS_Time_RAW, out T1);
            int T2 = 0;
            NX_FindClosest(atTime + sampleTimePeriod_GNSS_100HZ, xData_GNSS_Time_RAW, out T2);


            NXStats nXStats = new NXStats();
            List<double> listOfValuesLAT = new List<double>();
            List<double> listOfValuesLON = new List<double>();
            List<double> listOfValuesHAMSL = new List<double>();
            List<double> listOfValuesHAE = new List<double>();


            // T1 and T2 are inclusive bounds, so the window holds T2 - T1 + 1 samples. Latitude
            // and longitude are rounded to 7 decimal places before averaging; heights are not.
            for (int l = T1; l <= T2; l++)
            {
                listOfValuesLAT.Add(Math.Round(yData_GNSS_Lat_RAW[l], 7));
                listOfValuesLON.Add(Math.Round(yData_GNSS_Lon_RAW[l], 7));
                listOfValuesHAMSL.Add(yData_GNSS_HeightAboveMeanSeaLevel[l]);
                listOfValuesHAE.Add(yData_GNSS_HeightAboveEllipsoid[l]);
            }
            // Each list is sorted on its own, so the samples trimmed from latitude need not be the
            // same samples trimmed from longitude or the heights.
            listOfValuesLAT.Sort();
            listOfValuesLON.Sort();
            listOfValuesHAMSL.Sort();
            listOfValuesHAE.Sort();
            // STRIP THE 5 FIRST & LAST TO IMPROVE ACCURACY.

            // FIRST FIVE.
            listOfValuesLAT.RemoveRange(0, 5); // (0, count).
            listOfValuesLON.RemoveRange(0, 5);
            listOfValuesHAMSL.RemoveRange(0, 5);
            listOfValuesHAE.RemoveRange(0, 5);

            // LAST FIVE.            
            listOfValuesLAT.RemoveRange(listOfValuesLAT.Count - 5, 5); // (0, count).
            // Dropping the five smallest and five largest values leaves T2 - T1 - 9 values for the
            // mean, so a 41-sample window keeps 31. A window of fewer than 10 samples makes
            // RemoveRange throw, and exactly 10 leaves nothing to average.
            listOfValuesLON.RemoveRange(listOfValuesLON.Count - 5, 5);
            listOfValuesHAMSL.RemoveRange(listOfValuesHAMSL.Count - 5, 5);
            listOfValuesHAE.RemoveRange(listOfValuesHAE.Count - 5, 5);

            // The latitude and longitude means are rounded again to 7 decimal places.
            meanLAT = Math.Round(nXStats.Mean(listOfValuesLAT.ToArray()), 7);
            meanLON = Math.Round(nXStats.Mean(listOfValuesLON.ToArray()),7);
            meanHAMSL = nXStats.Mean(listOfValuesHAMSL.ToArray());
            meanHAE = nXStats.Mean(listOfValuesHAE.ToArray());
        }
        /// <summary>
        /// Estimates position and heights at atTime by fitting a straight line to each series over
        /// the same window as the trimmed-mean method, then evaluating the line at atTime; no
        /// samples are discarded.
        /// </summary>
        public void NX_Find_LatLon_AtTime_From_LeastSquaresFit( double atTime, ref double _lsfLAT, ref double _lsfLON, ref double _lsfHAMSL, ref double _lsfHAE)
        {

            int x = 0;
            NX_FindClosest(atTime, xData_GNSS_Time_RAW, out x);
            // USE A WINDOW OF 2 SECONDS.
            //
            int T1 = 0;
            NX_FindClosest(atTime - 2.0, xData_GNSS_Time_RAW, out T1);
            int T2 = 0;
            NX_FindClosest(atTime + sampleTimePeriod_GNSS_100HZ, xData_GNSS_Time_RAW, out T2);

            NXStats nXStats = new NXStats();
            List<double> listOfValuesTime = new List<double>();
            List<double> listOfValuesLAT = new List<double>();
            List<double> listOfValuesLON = new List<double>();
            List<double> listOfValuesHAMSL = new List<double>();
            List<double> listOfValuesHAE = new List<double>();

            for (int l = T1; l <= T2; l++)
            {
                listOfValuesTime.Add(xData_GNSS_Time_RAW[l]);
                listOfValuesLAT.Add(Math.Round(yData_GNSS_Lat_RAW[l], 7));
                listOfValuesLON.Add(Math.Round(yData_GNSS_Lon_RAW[l], 7));
                listOfValuesHAMSL.Add(yData_GNSS_HeightAboveMeanSeaLevel[l]);
                listOfValuesHAE.Add(yData_GNSS_HeightAboveEllipsoid[l]);
            }



            double[] xValues_x = listOfValuesTime.ToArray();
            double[] yValues_y = listOfValuesLAT.ToArray();
            double[] yValues_y_Lon = listOfValuesLON.ToArray();
            double[] yValues_y_HAMSL = listOfValuesHAMSL.ToArray();
            double[] yValues_y_HAE = listOfValuesHAE.ToArray();
            
            double M = 0;
            double c = 0;
            double r = 0;

            // LSF.
            //
            NXMathTools.CurveFit curveFit = new NXMathTools.CurveFit();
            // M, c and r receive this fit's results and are overwritten by each later fit. The
            // value used is whatever LSFInterpolate returns straight after each fit, so each fit
            // must stay directly before its own LSFInterpolate call.
            curveFit.LeastSquaresFit(xValues_x, yValues_y, ref M, ref c, ref r);
            // CALCULATE THE X-AXIS POINT.
            //
            double lsfLAT = curveFit.LSFInterpolate(atTime);
            _lsfLAT = Math.Round(lsfLAT, 7);

            // LSF.
            //
            curveFit.LeastSquaresFit(xValues_x, yValues_y_Lon, ref M, ref c, ref r);
            // CALCULATE THE X-AXIS POINT.
            //
            double lsfLON = curveFit.LSFInterpolate(atTime);
            _lsfLON = Math.Round(lsfLON, 7);

            // LSF.
            //
            curveFit.LeastSquaresFit(xValues_x, yValues_y_HAMSL, ref M, ref c, ref r);
            // CALCULATE THE X-AXIS POINT.
            //
            double lsfHAMSL = curveFit.LSFInterpolate(atTime);


            // LSF.
            //
            curveFit.LeastSquaresFit(xValues_x, yValues_y_HAE, ref M, ref c, ref r);
            // CALCULATE THE X-AXIS POINT.
            //
            double lsfHAE = curveFit.LSFInterpolate(atTime);




            // Heights are returned unrounded, while latitude and longitude were rounded to 7
            // decimal places.
            _lsfHAMSL = lsfHAMSL;
            _lsfHAE = lsfHAE;
        }


        /// <summary>
        /// Builds three series, indexed like the raw samples, relative to the given origin: the
        /// ellipsoidal WGS84 distance to each point, plus signed east-west and north-south
        /// distances. Only samples from the one found for towBegin to the one found for towEnd are
        /// computed; all others stay 0.
        /// </summary>
        public void NX_Build_PositionVectos_FromOrigin_ToCoordinateLocaton_VINCENTY_ELLIPSOID(double towBegin, double towEnd, double latOrigin, double lonOrigin, ref List<double> yAxisPositionVector_NorthSouth_List, ref List<double> xAxisPositionVector_EastWest_List, ref List<double> PositionVector_FromOrigin_ToLocation_List)
        {


            GeodeticCalculator geo = new GeodeticCalculator();
            Ellipsoid reference = Ellipsoid.WGS84;
            int seriesEntryIterator = 0;
            NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out seriesEntryIterator);
            int cutOff = 0;
            NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out cutOff);
            int count = yData_GNSS_Lat_RAW.Length;

            // Index 0 is never computed, because a start at 0 is moved to 1. An end equal to the
            // sample count is pulled back to the last valid index.
            if (seriesEntryIterator == 0)
                seriesEntryIterator = 1;
            if (cutOff == count)
                cutOff = count - 1;

            yAxisPositionVector_NorthSouth_List = new List<double>();
            xAxisPositionVector_EastWest_List = new List<double>();
            PositionVector_FromOrigin_ToLocation_List = new List<double>();

            // The lists are pre-filled with one zero per raw sample, so they can be written by
            // index and keep the raw sample numbering.
            for (int f = 0; f < count; f++)
            {
                // INITIALISE ALL 3 LISTS TO THE SAMPLE COUNT.
                yAxisPositionVector_NorthSouth_List.Add(0.0);
                xAxisPositionVector_EastWest_List.Add(0.0);
                PositionVector_FromOrigin_ToLocation_List.Add(0.0);
                // ` THESE ARRAYS WILL RETAIN THE ORIGINAL 'RAW' INFORMATION
                // ` AS THE SAMPLE FREQEUNCY IS 'RAW', IT WONT MATTER IF THERE ARE ZEROS BETWEEN YOUR POINTS,
                // ` YOUR OUTPUT WILL STILL MATCH YOUR SESSION EACH TIME
                // ` THEN YOU CAN RESAMPLE AT A LATER STAGE IF YOU MUST...
            }


            // ORIGIN LOCATION...
            //
            double initialLat = latOrigin;
            double initialLon = lonOrigin;
            // CHANGE VINCENTY DUE TO NEW NUGET.
            //
            GlobalCoordinates globalCoordinates_OriginLocation = new GlobalCoordinates(Angle.FromDegrees(latOrigin), Angle.FromDegrees(lonOrigin));

            // QUANDRANT SIGN.
            //
            for (int x = seriesEntryIterator; x <= cutOff; x++)
            {
                // Signs compare each point with the origin, not with the previous sample; a point
                // exactly on the origin's latitude counts as north.
                double north = yData_GNSS_Lat_RAW[x] - initialLat >= 0.0 ? 1 : -1;
                double east = yData_GNSS_Lon_RAW[x] - initialLon >= 0.0 ? 1 : -1;

                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                GlobalCoordinates globalCoordinates_CurrentLocation = new GlobalCoordinates(Angle.FromDegrees(yData_GNSS_Lat_RAW[x]), Angle.FromDegrees(yData_GNSS_Lon_RAW[x]));
                // Direct geodesic distance from the origin to the point.
                GeodeticCurve geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation);
                double geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                PositionVector_FromOrigin_ToLocation_List[x] = geodesicDistanceElipsoidal;//distance;


                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                GlobalCoordinates globalCoordinates_CurrentLocation_O2XAxis = new GlobalCoordinates(Angle.FromDegrees(initialLat), Angle.FromDegrees(yData_GNSS_Lon_RAW[x]));
                // East-west distance is measured along the origin's latitude, from the origin to
                // the point's longitude; a point west of the origin gets a negative value.
                geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation_O2XAxis);
                geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                double distance_EastWest = geodesicDistanceElipsoidal * east;
                xAxisPositionVector_EastWest_List[x] = distance_EastWest;


                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                GlobalCoordinates globalCoordinates_CurrentLocation_O2YAxis = new GlobalCoordinates(Angle.FromDegrees(yData_GNSS_Lat_RAW[x]), Angle.FromDegrees(initialLon));
                // North-south distance is measured along the origin's longitude, from the origin
                // to the point's latitude; a point south of the origin gets a negative value.
                geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation_O2YAxis);
                geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                double distance_NorthSouth = geodesicDistanceElipsoidal * north;
                yAxisPositionVector_NorthSouth_List[x] = distance_NorthSouth;
            }
        }
        /// <summary>
        /// Computes the same per-sample vectors as the version that takes an origin, but derives
        /// the origin itself. It uses the trimmed mean of latitude and longitude over the samples
        /// from about 2 s before towBegin up to towBegin. The lists are indexed like the raw
        /// samples and are zero outside the towBegin to towEnd range.
        /// </summary>
        public void NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID(double towBegin, double towEnd, out List<double> yAxisPositionVector_NorthSouth_List, out List<double> xAxisPositionVector_EastWest_List, out List<double> PositionVector_FromOrigin_ToLocation_List)
        {

            GeodeticCalculator geo = new GeodeticCalculator();
            Ellipsoid reference = Ellipsoid.WGS84;
            int count = yData_GNSS_Lat_RAW.Length;

            yAxisPositionVector_NorthSouth_List = new List<double>();
            xAxisPositionVector_EastWest_List = new List<double>();
            PositionVector_FromOrigin_ToLocation_List = new List<double>();

            for (int f = 0; f < count; f++)
            {
                // INITIALISE ALL 3 LISTS TO THE SAMPLE COUNT.
                yAxisPositionVector_NorthSouth_List.Add(0.0);
                xAxisPositionVector_EastWest_List.Add(0.0);
                PositionVector_FromOrigin_ToLocation_List.Add(0.0);
                // ` THESE ARRAYS WILL RETAIN THE ORIGINAL 'RAW' INFORMATION
                // ` AS THE SAMPLE FREQEUNCY IS 'RAW', IT WONT MATTER IF THERE ARE ZEROS BETWEEN YOUR POINTS,
                // ` YOUR OUTPUT WILL STILL MATCH YOUR SESSION EACH TIME
                // ` THEN YOU CAN RESAMPLE AT A LATER STAGE IF YOU MUST...
            }


            // USE A WINDOW OF 2 SECONDS BEFORE THE BEGIN TIME.
            //
            int obs_TOW = 0;
            NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out obs_TOW);
            int T1 = 0;
            NX_FindClosest(towBegin - 2.0, xData_GNSS_Time_RAW, out T1);
            int T2 = 0;
            NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out T2);

            // NEW FOR 2.0.0.7.
            // NEW WINDOW WE ARE SETTING THE LAT/LON FIELD HERE, FROM THE WINDOW...
            //
            NXStats nXStats = new NXStats();
            List<double> listOfValuesLAT = new List<double>();
            List<double> listOfValuesLON = new List<double>();

            // This window ends at obs_TOW, the sample found for towBegin, and includes it. It must
            // hold more than 10 samples for the five-and-five trim below.
            for (int l = T1; l <= obs_TOW; l++)
            {
                listOfValuesLAT.Add(Math.Round(yData_GNSS_Lat_RAW[l], 7));
                listOfValuesLON.Add(Math.Round(yData_GNSS_Lon_RAW[l], 7));
            }
            listOfValuesLAT.Sort();
            listOfValuesLON.Sort();

            // STRIP THE 5 FIRST & LAST TO IMPROVE ACCURACY.

            // FIRST FIVE.
            listOfValuesLAT.RemoveRange(0, 5); // (0, count).
            listOfValuesLON.RemoveRange(0, 5);

            // LAST FIVE.            
            listOfValuesLAT.RemoveRange(listOfValuesLAT.Count - 5, 5); // (0, count).
            listOfValuesLON.RemoveRange(listOfValuesLON.Count - 5, 5);

            // The origin is therefore fixed from rounded, trimmed values taken before the
            // observation starts, not from a single sample.
            double meanLat = Math.Round(nXStats.Mean(listOfValuesLAT.ToArray()), 7);
            double meanLon = Math.Round(nXStats.Mean(listOfValuesLON.ToArray()), 7);

            // ORIGIN LOCATION...
            //
            double initialLat = meanLat;
            double initialLon = meanLon;

            // CHANGE VINCENTY DUE TO NEW NUGET.
            //
            GlobalCoordinates globalCoordinates_OriginLocation = new GlobalCoordinates(Angle.FromDegrees(meanLat), Angle.FromDegrees(meanLon));

            // QUANDRANT SIGN.
            // X_AXIS=EAST_WEST_AXIS=LON.
            // Y_AXIS=NORTH_SOUTH_AXIS=LAT.
            //
            // sign=1 => east or north,
            // sign=-1 => west or south.
            //
            if (obs_TOW == 0)
                obs_TOW = 1;
            // Computation starts at the towBegin sample (moved to 1 if it is 0) and runs through
            // the towEnd sample inclusive.
            if (T2 == count)
                T2 = count - 1;
            for (int x = obs_TOW; x <= T2; x = x + 1)
            {
                // A point exactly at the mean latitude or longitude counts as positive, with a
                // distance of 0 on that axis.
                double north = yData_GNSS_Lat_RAW[x] - initialLat >= 0.0 ? 1 : -1;
                double east = yData_GNSS_Lon_RAW[x] - initialLon >= 0.0 ? 1 : -1;

                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                GlobalCoordinates globalCoordinates_CurrentLocation = new GlobalCoordinates(Angle.FromDegrees(yData_GNSS_Lat_RAW[x]), Angle.FromDegrees(yData_GNSS_Lon_RAW[x]));
                GeodeticCurve geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation);
                double geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                // FIGURE OUT THE ORIGIN COORD.
                //
                PositionVector_FromOrigin_ToLocation_List[x] = geodesicDistanceElipsoidal;//distance;


                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                // WHOLE X_AXIS/EAST/WEST VECTOR POSITION...
                // FOR THIS WE SET THE y axis AS THE INITIAL LAT VALUE...
                //
                GlobalCoordinates globalCoordinates_CurrentLocation_O2XAxis = new GlobalCoordinates(Angle.FromDegrees(initialLat), Angle.FromDegrees(yData_GNSS_Lon_RAW[x]));
                geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation_O2XAxis);
                geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                double distance_EastWest = geodesicDistanceElipsoidal * east;
                xAxisPositionVector_EastWest_List[x] = distance_EastWest;


                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                // WHOLE Y_AXIS/NORTH/SOUTH VECTOR POSITION...
                // FOR THIS WE SET THE x axis AS THE INITIAL LON VALUE...
                //
                GlobalCoordinates globalCoordinates_CurrentLocation_O2YAxis = new GlobalCoordinates(Angle.FromDegrees(yData_GNSS_Lat_RAW[x]), Angle.FromDegrees(initialLon));
                geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation_O2YAxis);
                geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                double distance_NorthSouth = geodesicDistanceElipsoidal * north;
                yAxisPositionVector_NorthSouth_List[x] = distance_NorthSouth;
            }
        }


        /// <summary>
        /// Unlike the other two builders, this one appends results instead of writing by index. It
        /// loops over every sample from index 1 to the end, whatever towBegin and towEnd are, and
        /// towBegin only picks the origin sample. Each list therefore holds one entry fewer than
        /// the raw sample count, with entry i belonging to sample i+1.
        /// </summary>
        void NX_Build_PositionVectos_X_Y_XY_VINCENTY_ELLIPSOID_EverySample(double towBegin, double towEnd, ref List<double> yAxisPositionVector_NorthSouth_List, ref List<double> xAxisPositionVector_EastWest_List, ref List<double> PositionVector_FromOrigin_ToLocation_List)
        {


            yAxisPositionVector_NorthSouth_List = new List<double>();
            xAxisPositionVector_EastWest_List = new List<double>();
            PositionVector_FromOrigin_ToLocation_List = new List<double>();

            GeodeticCalculator geo = new GeodeticCalculator();
            Ellipsoid reference = Ellipsoid.WGS84;
            int count = yData_GNSS_Lat_RAW.Length;



            int obs_TOW = 0;
            NX_FindClosest(towBegin, xData_GNSS_Time_RAW, out obs_TOW);
            int seriesExit = 0;
            NX_FindClosest(towEnd, xData_GNSS_Time_RAW, out seriesExit);

            // ORIGIN LOCATION...
            // THE ORIGIN IS THE SAMPLE AT THE START OF THE OBSERVATION WINDOW...
            //
            double initialLat = yData_GNSS_Lat_RAW[obs_TOW];
            double initialLon = yData_GNSS_Lon_RAW[obs_TOW];

            // CHANGE VINCENTY DUE TO NEW NUGET.
            //
            GlobalCoordinates globalCoordinates_OriginLocation = new GlobalCoordinates(Angle.FromDegrees(initialLat), Angle.FromDegrees(initialLon));

            // QUANDRANT SIGN.
            // X_AXIS=EAST_WEST_AXIS=LON.
            // Y_AXIS=NORTH_SOUTH_AXIS=LAT.
            //
            double north = 0;
            double east = 0;
            for (int x = 1; x < yData_GNSS_Lon_RAW.Length; x++)
            {
                // north and east are recomputed against the fixed origin on every iteration, so
                // nothing carries over from the previous sample.
                north = yData_GNSS_Lat_RAW[x] - initialLat >= 0.0 ? 1 : -1;
                east = yData_GNSS_Lon_RAW[x] - initialLon >= 0.0 ? 1 : -1;

                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                GlobalCoordinates globalCoordinates_CurrentLocation = new GlobalCoordinates(Angle.FromDegrees(yData_GNSS_Lat_RAW[x]), Angle.FromDegrees(yData_GNSS_Lon_RAW[x]));
                // The origin sample itself, unless it is index 0, yields 0 for all three values.
                GeodeticCurve geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation);
                double geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;

                // FIGURE OUT THE ORIGIN COORD.
                //
                PositionVector_FromOrigin_ToLocation_List.Add(geodesicDistanceElipsoidal);


                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                // WHOLE X_AXIS/EAST/WEST VECTOR POSITION...
                // FOR THIS WE SET THE y axis AS THE INITIAL LAT VALUE... O2X AXIS ORIGIN TO X_AXIS ALONG  THE INITIAL LAT!!
                //
                GlobalCoordinates globalCoordinates_CurrentLocation_O2XAxis = new GlobalCoordinates(Angle.FromDegrees(initialLat), Angle.FromDegrees(yData_GNSS_Lon_RAW[x]));
                geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation_O2XAxis);
                geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;



                double distance_EastWest = geodesicDistanceElipsoidal * east;
                xAxisPositionVector_EastWest_List.Add(distance_EastWest);


                // CHANGE VINCENTY DUE TO NEW NUGET.
                //
                // WHOLE Y_AXIS/NORTH/SOUTH VECTOR POSITION...
                // FOR THIS WE SET THE x axis AS THE INITIAL LON VALUE... O2Y AXIS ORIGIN TO Y_AXIS ALONG  THE INITIAL LON!!
                //
                GlobalCoordinates globalCoordinates_CurrentLocation_O2YAxis = new GlobalCoordinates(Angle.FromDegrees(yData_GNSS_Lat_RAW[x]), Angle.FromDegrees(initialLon));
                geodeticCurveElipsoidal = geo.CalculateGeodeticCurve(reference, globalCoordinates_OriginLocation, globalCoordinates_CurrentLocation_O2YAxis);
                geodesicDistanceElipsoidal = geodeticCurveElipsoidal.EllipsoidalDistanceMeters;


                double distance_NorthSouth = geodesicDistanceElipsoidal * north;
                yAxisPositionVector_NorthSouth_List.Add(distance_NorthSouth);
            }
        }
    }
}
