/*
 * Resamples GNSS Doppler speed onto a finer, evenly spaced time grid, and extracts and tidies UBX
 * NAV-DOP and NAV-PVT messages from the session's database file. The resamplers cut the speed
 * series into overlapping chunks, run NX_CubicSpline_Interpolate on each chunk, and then join the
 * chunk outputs so that the seams line up. Other resamplers use a per-group polynomial fit, or a
 * chain of interpolation, low-pass filtering and differentiation. The PVT path fills the shared
 * nxNAV_PVT_List, repairs TOW values, and must call NX_PVT_Get_TOW_RolloverStatus before
 * NX_PVT_Adjust_TOW_For_RollOver, because the first sets idxGNSS_TOW_RollOver_Index, which the
 * second reads.
 */
using NXDatabase_MsgStreamDecoder;
using NXMathTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NX_Session
{
    public partial class NX_Session
    {
        /// <summary>
        /// Resamples corrected Doppler speed by splining overlapping 650-sample windows that
        /// advance by 600 samples, then keeps only the middle of each window so that neighbouring
        /// splines meet away from their edges, where a spline fits worst. The result replaces both
        /// ref arrays.
        /// </summary>
        public void NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_Doppler_Resample(double originalSamplePeriod, double newSamplePeriod, ref double[] xData_GNSS_Time_Interpolated, ref double[] yData_GNSS_Vel_Interpolated)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;
            
            // The time tags and speeds come back as parallel arrays, and each chunk indexes both
            // with the same i + j offset.
            NXGet_GNSS_Doppler_Speed_Corrected(ref xTimeTags, ref yDataSpeedArray);

            int chunkMin = 600;
            int chunkExtra = 50;

            // guard...for last couple of chunks
            if (chunkMin > xTimeTags.Length)
            {
                // A session shorter than one chunk becomes a single chunk with no overlap, so the
                // first pass at i = 0 goes to the remainder branch.
                chunkMin = xTimeTags.Length;
                chunkExtra = 0;
            }

            int chunkTotalLength = chunkMin + chunkExtra;
            // This is the number of new samples per original sample. For example, periods of 0.05
            // and 0.01 give 5.
            int newChunkLength = (int)(originalSamplePeriod / newSamplePeriod);

            int lengthOfWholeArray_Original = xTimeTags.Length;
            // This is the fine-grid length of a full chunk, for example 650 × 5 = 3250 points.
            int lengthOfWholeArray_Spline_100HZ = chunkTotalLength * newChunkLength;

            // The shared field is replaced on every call, so it holds only this run's chunks
            // afterwards.
            nxSplineItemList = new List<NXSplineRegionItem>();

            // The stride is 600 but each window spans 650, so consecutive windows share 50
            // original samples, which is the overlap trimmed when the pieces are joined.
            for (int i = 0; i < lengthOfWholeArray_Original; i += chunkMin)
            {
                // construct the new object
                NXSplineRegionItem nxItem = new NXSplineRegionItem(chunkTotalLength, lengthOfWholeArray_Spline_100HZ);
                nxSplineItemList.Add(nxItem);


                // Strict comparison: the loop only continues while i + 600 < length, so its last
                // pass always gives i + 650 >= length and takes the remainder branch.
                if (i + chunkTotalLength < xTimeTags.Length)
                {
                    nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                    // construct new 100 hz time tags
                    for (int k = 1; k < nxItem.xData_To_SplineInterpolate.Length; k++)
                    {
                        // Each tag is built from the already rounded previous tag, so rounding to
                        // 3 decimals keeps steps such as 0.01 from drifting through repeated
                        // floating-point addition.
                        nxItem.xData_To_SplineInterpolate[k] = Math.Round(nxItem.xData_To_SplineInterpolate[k - 1] + newSamplePeriod, 3);
                    }

                    // construct the new data arrays
                    for (int j = 0; j < chunkTotalLength; j++)
                    {
                        nxItem.xDataOrig[j] = xTimeTags[i + j];
                        nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                    }

                    // The spline is fitted on the 650 original points and evaluated at every
                    // fine-grid tag, which fills yData_SplineInterpolated for this chunk.
                    NX_CubicSpline_Interpolate(nxItem.xDataOrig, nxItem.yDataOrig, nxItem.xData_To_SplineInterpolate, ref nxItem.yData_SplineInterpolated);


                }
                else
                {
                    int howManyLeft_20HZ = xTimeTags.Length - i;
                    // This uses a fixed factor of 5 rather than newChunkLength, so the remainder
                    // grid has the same density as the full chunks only when the period ratio is
                    // 5.
                    int howManyLeft_100HZ_Count = howManyLeft_20HZ * 5;
                    nxItem.howManyLeft_20HZ_Count = howManyLeft_20HZ;
                    nxItem.howManyLeft_100HZ_Count = howManyLeft_100HZ_Count;

                    nxItem.xData_To_SplineInterpolate = new double[howManyLeft_100HZ_Count];
                    nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                    // construct new 100 hz time tags
                    for (int k = 1; k < howManyLeft_100HZ_Count; k++)
                    {
                        nxItem.xData_To_SplineInterpolate[k] = Math.Round(nxItem.xData_To_SplineInterpolate[k - 1] + newSamplePeriod, 3);
                    }

                    nxItem.xDataOrig = new double[howManyLeft_20HZ];
                    nxItem.yDataOrig = new double[howManyLeft_20HZ];

                    // construct the new data arrays
                    for (int j = 0; j < howManyLeft_20HZ; j++)
                    {
                        nxItem.xDataOrig[j] = xTimeTags[i + j];
                        nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                    }

                    NX_CubicSpline_Interpolate(nxItem.xDataOrig, nxItem.yDataOrig,
                            nxItem.xData_To_SplineInterpolate, ref nxItem.yData_SplineInterpolated);

                    // The remainder reaches the end of the data, so no further chunk is needed.
                    break;

                }

            } //for

            List<double> xValues_Completed = new List<double>();
            List<double> yValues_Completed = new List<double>();

            // Half the overlap is trimmed from each side of a seam. With an overlap of 50 and a
            // ratio of 5, idx4 = 125 and idx5 = 3250 − 125 = 3125.
            int idx_start_of_new_links = chunkExtra / 2;
            int idx4 = idx_start_of_new_links * newChunkLength;
            int idx5 = lengthOfWholeArray_Spline_100HZ - idx4;

            // guard..incase there is only one array: the first loop takes it whole and the final
            // chunk loop below adds nothing more
            if (nxSplineItemList.Count == 1)
            {
                idx5 = nxSplineItemList[0].xData_To_SplineInterpolate.Length;
                idx4 = idx5;
            }
                

            // With an empty speed array no chunk is built, and reading item 0 here throws
            // ArgumentOutOfRangeException.
            for (int k = 0; k < idx5; k++)
            {
                xValues_Completed.Add(nxSplineItemList[0].xData_To_SplineInterpolate[k]);
                yValues_Completed.Add(nxSplineItemList[0].yData_SplineInterpolated[k]);
            }


            // Chunk j starts at original sample 600j, so its fine index 125 is its 25th original
            // sample. The previous chunk stopped at index 3124, just before its own sample 625,
            // which is the same instant. Each middle chunk therefore adds 3000 points, or 600
            // samples × 5, without gaps or repeats.
            for (int j = 1; j < nxSplineItemList.Count - 1; j++)
            {
                NXSplineRegionItem I = nxSplineItemList[j];

                for (int k = idx4; k < idx5; k++)
                {
                    // This skips indices past a chunk's grid, so a short chunk cannot read beyond
                    // its arrays.
                    if (k >= I.xData_To_SplineInterpolate.Length)
                    {
                        continue;
                    }

                    xValues_Completed.Add(I.xData_To_SplineInterpolate[k]);
                    yValues_Completed.Add(I.yData_SplineInterpolated[k]);
                }
            } //for

            int idx_Last = nxSplineItemList.Count - 1;

            // The final chunk is appended from idx4, where the previous chunk stopped, up to the
            // count recorded when it was built. Chunks not built through the remainder branch keep
            // whatever count their constructor gave.
            NXSplineRegionItem K = nxSplineItemList[idx_Last];

            // The remainder chunk contributes from its 25th original sample to the end of its
            // grid. If it holds 25 samples or fewer, the previous chunk's range already reaches
            // the end and nothing is added.
            for (int k = idx4; k < K.howManyLeft_100HZ_Count; k++)
            {
                xValues_Completed.Add(K.xData_To_SplineInterpolate[k]);
                yValues_Completed.Add(K.yData_SplineInterpolated[k]);
            }

            // Both outputs have the same length, pairing each time tag with its interpolated
            // speed.
            xData_GNSS_Time_Interpolated = xValues_Completed.ToArray();
            yData_GNSS_Vel_Interpolated = yValues_Completed.ToArray();
        }

        /// <summary>
        /// Same chunk-and-stitch scheme as the corrected Doppler method, but it reads uncorrected
        /// Doppler speed.
        /// </summary>
        public void NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(double originalSamplePeriod, double newSamplePeriod, out double[] xData_GNSS_Time_Interpolated, out double[] yData_GNSS_Vel_Interpolated)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;

            // The input is uncorrected Doppler speed. Unlike the corrected version, there is no
            // guard that shrinks the chunk for short sessions, because the remainder branch at i =
            // 0 already handles them.
            NXGet_GNSS_Doppler_Speed(ref xTimeTags, ref yDataSpeedArray);

            int chunkOrig = 600;
            int chunkExtra = 50;
            int chunkNew = chunkOrig + chunkExtra;
            int newChunkLength = (int)(originalSamplePeriod / newSamplePeriod);

            int lengthOfWholeArray_Original = xTimeTags.Length;
            // With a ratio of 5 this gives 3250 fine points per full chunk, the same figure used
            // for idx5 below.
            int lengthOfWholeArray_Spline_100HZ = chunkNew * newChunkLength;

            nxSplineItemList = new List<NXSplineRegionItem>();

            // This is set only by the remainder branch and stops the loop after that chunk has
            // been splined and stored.
            bool lastArrayLengthCreated = false;

            for (int i = 0; i < lengthOfWholeArray_Original; i += chunkOrig)
            {
                NXSplineRegionItem nxItem = new NXSplineRegionItem(chunkNew, lengthOfWholeArray_Spline_100HZ);

                // A full 650-sample window fits strictly inside the data. Otherwise the rest of
                // the data, from i onward, becomes the final chunk.
                if (i + chunkNew < xTimeTags.Length)
                {
                    nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                    // construct new 100 hz time tags
                    for (int k = 1; k < nxItem.xData_To_SplineInterpolate.Length; k++)
                    {
                        nxItem.xData_To_SplineInterpolate[k] = Math.Round(nxItem.xData_To_SplineInterpolate[k - 1] + newSamplePeriod, 3);
                    }

                    // construct the new data arrays
                    for (int j = 0; j < chunkNew; j++)
                    {
                        nxItem.xDataOrig[j] = xTimeTags[i + j];
                        nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                    }

                }
                else
                {
                    int howManyLeft_20HZ = xTimeTags.Length - i;
                    // As in the corrected version, the remainder grid uses a fixed factor of 5.
                    int howManyLeft_100HZ_Count = howManyLeft_20HZ * 5;
                    nxItem.howManyLeft_20HZ_Count = howManyLeft_20HZ;
                    nxItem.howManyLeft_100HZ_Count = howManyLeft_100HZ_Count;

                    nxItem.xData_To_SplineInterpolate = new double[howManyLeft_100HZ_Count];
                    nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                    // construct new 100 hz time tags
                    for (int k = 1; k < howManyLeft_100HZ_Count; k++)
                    {
                        nxItem.xData_To_SplineInterpolate[k] = Math.Round(nxItem.xData_To_SplineInterpolate[k - 1] + newSamplePeriod, 3);
                    }

                    nxItem.xDataOrig = new double[howManyLeft_20HZ];
                    nxItem.yDataOrig = new double[howManyLeft_20HZ];

                    // construct the new data arrays
                    for (int j = 0; j < howManyLeft_20HZ; j++)
                    {
                        nxItem.xDataOrig[j] = xTimeTags[i + j];
                        nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                    }

                    lastArrayLengthCreated = true;

                }

                // Both branches share this one spline call, so every chunk, including the
                // remainder, is interpolated before it is added.
                NX_CubicSpline_Interpolate(nxItem.xDataOrig, nxItem.yDataOrig,
                            nxItem.xData_To_SplineInterpolate, ref nxItem.yData_SplineInterpolated);

                nxSplineItemList.Add(nxItem);

                // After the remainder chunk, i + 600 would already reach the end, so the loop ends
                // here either way.
                if (lastArrayLengthCreated)
                {
                    break;
                }

            } //for

            // Cycle 3  Combine the parts

            List<double> xValues_Completed = new List<double>();
            List<double> yValues_Completed = new List<double>();

            // The same seam rule applies: a ratio of 5 gives trim points 125 and 3125.
            int idx_start_of_new_links = chunkExtra / 2;
            int idx4 = idx_start_of_new_links * newChunkLength;
            int idx5 = lengthOfWholeArray_Spline_100HZ - idx4;

            // guard..incase there is only one array: the first loop takes it whole and the final
            // chunk loop below adds nothing more
            if (nxSplineItemList.Count == 1)
            {
                idx5 = nxSplineItemList[0].xData_To_SplineInterpolate.Length;
                idx4 = idx5;
            }

            for (int k = 0; k < idx5; k++)
            {
                xValues_Completed.Add(nxSplineItemList[0].xData_To_SplineInterpolate[k]);
                yValues_Completed.Add(nxSplineItemList[0].yData_SplineInterpolated[k]);
            }


            // Unlike the corrected version, this has no bounds check, so each middle chunk must
            // have the full-chunk grid length, which the full branch provides.
            for (int j = 1; j < nxSplineItemList.Count - 1; j++)
            {
                NXSplineRegionItem I = nxSplineItemList[j];

                for (int k = idx4; k < idx5; k++)
                {
                    xValues_Completed.Add(I.xData_To_SplineInterpolate[k]);
                    yValues_Completed.Add(I.yData_SplineInterpolated[k]);
                }
            } //for

            int idx_Last = nxSplineItemList.Count - 1;

            NXSplineRegionItem K = nxSplineItemList[idx_Last];

            // Reading from idx4 up to the recorded count joins the remainder onto the previous
            // chunk at the same instant, 25 samples into the remainder.
            for (int k = idx4; k < K.howManyLeft_100HZ_Count; k++)
            {
                xValues_Completed.Add(K.xData_To_SplineInterpolate[k]);
                yValues_Completed.Add(K.yData_SplineInterpolated[k]);
            }

            // The out parameters are assigned only here, after all chunks have been joined.
            xData_GNSS_Time_Interpolated = xValues_Completed.ToArray();
            yData_GNSS_Vel_Interpolated = yValues_Completed.ToArray();

        }

        /// <summary>
        /// Builds 650-sample windows that advance by 599, splines each onto a 649 × ratio grid, and
        /// keeps only the trimmed middle of every window, including the first. The start and end of
        /// the session are dropped.
        /// </summary>
        public void Orig_NXGet_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread_PlusPost(double originalSamplePeriod, double newSamplePeriod, ref double[] xData_GNSS_Time_Interpolated, ref double[] yData_GNSS_Vel_Interpolated)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;

            NXGet_GNSS_Doppler_Speed(ref xTimeTags, ref yDataSpeedArray);

            int chunkOrig = 600;
            int chunkExtra = 50;
            int chunkNew = chunkOrig + chunkExtra;
            // With a ratio of 5, each window's grid has 649 × 5 = 3245 points, exactly spanning
            // its 650 samples.
            int newChunkLength = (int)(originalSamplePeriod / newSamplePeriod);

            // Chunks are only started while more than 650 samples remain ahead of i.
            int lengthOfArray1 = xTimeTags.Length - chunkNew;

            int lengthOfArray3 = chunkNew - 1;
            int lengthOfArray4 = lengthOfArray3 * newChunkLength;

            nxSplineItemList = new List<NXSplineRegionItem>();

            // The stride of 599 makes window j start at sample 599j, sharing 51 samples with the
            // next window.
            for (int i = 0; i < lengthOfArray1; i += chunkOrig - 1)
            {
                NXSplineRegionItem nxItem = new NXSplineRegionItem(chunkNew, lengthOfArray4);

                nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                for (int j = 1; j < nxItem.xData_To_SplineInterpolate.Length; j++)
                {
                    nxItem.xData_To_SplineInterpolate[j] = Math.Round(nxItem.xData_To_SplineInterpolate[j - 1] + newSamplePeriod, 3);
                }

                for (int j = 0; j < chunkNew; j++)
                {
                    nxItem.xDataOrig[j] = xTimeTags[i + j];
                    nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                }
                NX_CubicSpline_Interpolate(nxItem.xDataOrig, nxItem.yDataOrig,
                        nxItem.xData_To_SplineInterpolate, ref nxItem.yData_SplineInterpolated);

                nxSplineItemList.Add(nxItem);

            } //for

            // Cycle 3  Combine the parts

            List<double> xValues2 = new List<double>();
            List<double> yValues2 = new List<double>();

            int idx_start_of_new_links = chunkExtra / 2;
            int idx4 = idx_start_of_new_links * newChunkLength;
            // With a ratio of 5, idx4 = 125 and idx5 = 3120. Window j keeps samples 599j + 25 up
            // to just before 599j + 624, which is where window j + 1's kept range begins, so the
            // seams meet exactly.
            int idx5 = lengthOfArray4 - idx4;

            // A session too short for one full chunk returns no points.
            for (int k = idx4; k < idx5 && nxSplineItemList.Count > 0; k++)
            {
                xValues2.Add(nxSplineItemList[0].xData_To_SplineInterpolate[k]);
                yValues2.Add(nxSplineItemList[0].yData_SplineInterpolated[k]);
            }


            // Every later window is trimmed the same way, adding 2995 points, or 599 samples × 5.
            for (int j = 1; j < nxSplineItemList.Count; j++)
            {
                NXSplineRegionItem I = nxSplineItemList[j];

                for (int k = idx4; k < idx5; k++)
                {
                    xValues2.Add(I.xData_To_SplineInterpolate[k]);
                    yValues2.Add(I.yData_SplineInterpolated[k]);
                }
            } //for

            // The result covers only from sample 25 to the end of the last kept range. Samples
            // near the end that no window reaches are left out.
            xData_GNSS_Time_Interpolated = xValues2.ToArray();
            yData_GNSS_Vel_Interpolated = yValues2.ToArray();

        }

        /// <summary>
        /// Splines 600-sample windows that advance by 599 and appends every fine point. Because
        /// each grid spans exactly 599 intervals, window j ends just before the sample where window
        /// j + 1 starts, so nothing is repeated.
        /// </summary>
        public void Get_GNSS_Vel_Acc_100HZ_CubicSpline_MultiThread(double originalSamplePeriod, double newSamplePeriod, ref double[] xData_GNSS_Time_Interpolated, ref double[] yData_GNSS_Vel_Interpolated)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;

            NXGet_GNSS_Doppler_Speed(ref xTimeTags, ref yDataSpeedArray);

            int chunkOrig = 600;

            int newChunkLength = (int)(originalSamplePeriod / newSamplePeriod);

            // A window starts only while more than 600 samples remain ahead of i, so any shorter
            // tail is left out of the result.
            int lengthOfArray1 = xTimeTags.Length - chunkOrig;
            int lengthOfArray2 = chunkOrig - 1;
            // With a ratio of 5, this gives 599 × 5 = 2995 fine points per window.
            int lengthOfArray3 = lengthOfArray2 * newChunkLength;

            nxSplineItemList = new List<NXSplineRegionItem>();

            for (int i = 0; i < lengthOfArray1; i += chunkOrig - 1)
            {
                NXSplineRegionItem nxItem = new NXSplineRegionItem(chunkOrig, lengthOfArray3);

                nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                for (int j = 1; j < nxItem.xData_To_SplineInterpolate.Length; j++)
                {
                    nxItem.xData_To_SplineInterpolate[j] = Math.Round(nxItem.xData_To_SplineInterpolate[j - 1] + newSamplePeriod, 3);
                }

                // This records each window's starting offset in the original arrays.
                nxItem.idxOrigDataArray = i;

                for (int j = 0; j < chunkOrig; j++)
                {
                    nxItem.xDataOrig[j] = xTimeTags[i + j];
                    nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                }

                nxSplineItemList.Add(nxItem);

            } //for

            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();

            // All windows are gathered first and splined in this pass. Their results are appended
            // in list order, which is also time order.
            foreach (NXSplineRegionItem I in nxSplineItemList)
            {
                // Cycle 2  Start the splines
                NX_CubicSpline_Interpolate(I.xDataOrig, I.yDataOrig,
                            I.xData_To_SplineInterpolate, ref I.yData_SplineInterpolated);

                // Every grid point is kept, with no trimming, because window j's last point falls
                // at sample 599j + 598.8 when the ratio is 5.
                for (int i = 0; i < I.xData_To_SplineInterpolate.Length; i++)
                {
                    xValues.Add(I.xData_To_SplineInterpolate[i]);
                    yValues.Add(I.yData_SplineInterpolated[i]);
                }
            }


            int howManyLeft = 40;
            int howManyLeft_100 = 40;

            int chunkNew = howManyLeft + howManyLeft_100;


            int lengthOfArray4 = (chunkNew - 1) * newChunkLength;



            for (int i = 0; i < nxSplineItemList.Count; i += 2)
            {
                NXSplineRegionItem nxItem = new NXSplineRegionItem(chunkNew, lengthOfArray4);

                nxItem.xData_To_SplineInterpolate[0] = xTimeTags[i];

                for (int j = 1; j < nxItem.xData_To_SplineInterpolate.Length; j++)
                {
                    nxItem.xData_To_SplineInterpolate[j] = Math.Round(nxItem.xData_To_SplineInterpolate[j - 1] + newSamplePeriod, 3);
                }

                nxItem.idxOrigDataArray = i;

                for (int j = 0; j < chunkNew; j++)
                {
                    nxItem.xDataOrig[j] = xTimeTags[i + j];
                    nxItem.yDataOrig[j] = yDataSpeedArray[i + j];
                }
            } // for


            // The output holds only the splined windows gathered above.
            xData_GNSS_Time_Interpolated = xValues.ToArray();
            yData_GNSS_Vel_Interpolated = yValues.ToArray();
        }

        /// <summary>
        /// Resamples Doppler speed in 2000-sample windows advancing by 1999, reusing one set of
        /// buffers and appending every spline point. A session with 2000 samples or fewer returns
        /// empty arrays.
        /// </summary>
        public void Get_GNSS_Vel_Acc_100HZ_CubicSpline(double originalSamplePeriod, double newSamplePeriod, ref double[] xData_GNSS_Time_Interpolated, ref double[] yData_GNSS_Vel_Interpolated)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;

            NXGet_GNSS_Doppler_Speed(ref xTimeTags, ref yDataSpeedArray);

            // The time-tag, speed and fine-grid buffers are allocated once and overwritten on each
            // pass, so nothing from an earlier window survives into the next.
            int sizeOfChunk = 2000;

            double[] xData = new double[sizeOfChunk];
            double[] yData = new double[sizeOfChunk];

            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();

            int newChunkLength = (int)(originalSamplePeriod / newSamplePeriod);

            //  duplicating the last 2 on purpose to get the array extra length
            double[] xDataResampled = new double[(sizeOfChunk - 1) * newChunkLength];
            double[] yDataResampled;

            // The bound length − 2000 keeps i + 1999 inside the data. Trailing samples that do not
            // fill a window are left out.
            for (int i = 0; i < xTimeTags.Length - sizeOfChunk; i += sizeOfChunk - 1)
            {

                // The fine grid is rebuilt from the window's first tag, giving (2000 − 1) × ratio
                // points, for example 9995 when the ratio is 5.
                xDataResampled[0] = xTimeTags[i];

                for (int j = 1; j < xDataResampled.Length; j++)
                {
                    xDataResampled[j] = Math.Round(xDataResampled[j - 1] + newSamplePeriod, 3);
                }

                for (int j = 0; j < sizeOfChunk; j++)
                {
                    xData[j] = xTimeTags[i + j];
                    yData[j] = yDataSpeedArray[i + j];
                }

                // Resetting to null lets the spline call supply a fresh result array for this
                // window.
                yDataResampled = null;
                NX_CubicSpline_Interpolate(xData, yData, xDataResampled, ref yDataResampled);

                // Each point is copied out at once, so later passes can reuse the buffers safely.
                for (int k = 0; k < xDataResampled.Length; k++)
                {
                    xValues.Add(xDataResampled[k]);
                    yValues.Add(yDataResampled[k]);
                }
            }

            // Both lists grow in step, so the outputs always have equal length.
            xData_GNSS_Time_Interpolated = xValues.ToArray();
            yData_GNSS_Vel_Interpolated = yValues.ToArray();
        }

        /// <summary>
        /// Fits a second-order polynomial to each group of 5 consecutive Doppler speeds and
        /// evaluates it back at the same 5 times. The output has one point per input sample, not a
        /// finer grid.
        /// </summary>
        public void Get_GNSS_Vel_Acc_100HZ_Polynomial(double originalSamplePeriod, double newSamplePeriod, ref double[] yData_GNSS_Time_100HZ_Poly, ref double[] yData_GNSS_Vel_100HZ_Poly)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;

            NXGet_GNSS_Doppler_Speed(ref xTimeTags, ref yDataSpeedArray);

            NXMaths.PolynomialCurveFit_2ndOrder polynomialCurveFit_2ndOrder = new NXMaths.PolynomialCurveFit_2ndOrder();

            // This is the group size. It is used both for the fit window and for the loop stride.
            int offset = 5;

            double originalSamplePeriodAdjusted = (offset) * originalSamplePeriod;

            int newChunkLength = (int)(originalSamplePeriodAdjusted / newSamplePeriod);


            double[] yDataSpeed_PartialTimeTags = new double[offset];
            double[] yDataSpeed_FiveValues = new double[offset];

            double A = 0.0;
            double B = 0.0;
            double C = 0.0;

            List<double> yDataSpeed_100HZ_List = new List<double>();
            List<double> yDataSpeed_100HZ_Poly_List = new List<double>();

            double[] PolyTimeTags = { -3000.0, -2000.0, -1000.0, -0.2, 1000.0, 3000.0 };
            double[] PolyValues = { 0.9, 0.8, 0.4, 0.2, 0.1, 0.0 };

            polynomialCurveFit_2ndOrder.Get_CoEfficients(PolyTimeTags, PolyValues, ref A, ref B, ref C);

            // The bound leaves out the final group. For example, 20 samples give groups starting
            // at j = 0, 5 and 10, so samples 15 to 19 are dropped, and 23 samples give groups up
            // to j = 15.
            int howManyElementsInArray = xTimeTags.Length - offset;

            // i counts samples across all groups and is never reset, so the x values run
            // continuously from the start of the session.
            for (int i = 0, j = 0; j < howManyElementsInArray; j += offset)
            {
                for (int k = 0; k < offset; k++)
                {
                    // x is elapsed time built as i × period from zero, not the recorded time tag.
                    // For example, with a period of 0.05 the second group's times are 0.25 to
                    // 0.45.
                    yDataSpeed_PartialTimeTags[k] = (i) * originalSamplePeriod;
                    yDataSpeed_FiveValues[k] = yDataSpeedArray[j + k];
                    
                    i++;
                }

                // Each group gets its own coefficients. A, B and C are overwritten on every pass.
                polynomialCurveFit_2ndOrder.Get_CoEfficients(yDataSpeed_PartialTimeTags, yDataSpeed_FiveValues, ref A, ref B, ref C);


                double P = 0.0;

                for (int k = 0; k < offset; k++)
                {
                    double x = yDataSpeed_PartialTimeTags[k];
                    yDataSpeed_100HZ_List.Add(x);

                    // This evaluates the fit just made on this object at the group's own x, so P
                    // is the smoothed speed for that sample.
                    polynomialCurveFit_2ndOrder.Get_Y(x, ref P);

                    yDataSpeed_100HZ_Poly_List.Add(P);
                }
                
            } //for


            // The first output holds the elapsed-time x values, paired index for index with the
            // fitted speeds.
            yData_GNSS_Time_100HZ_Poly = yDataSpeed_100HZ_List.ToArray();
            yData_GNSS_Vel_100HZ_Poly = yDataSpeed_100HZ_Poly_List.ToArray();
        }
        /// <summary>
        /// Builds velocity on the 100 Hz period and its derivative as acceleration. The chain is:
        /// Doppler speed, two rounds of NXBuild_Interpolated_DataArray, resampling, low-pass
        /// filtering, then differentiation.
        /// </summary>
        public void Get_GNSS_Vel_Acc_100HZ_Interpolated(ref double[] xData_GNSS_Time_100HZ, ref double[] yData_GNSS_Vel_100HZ, ref double[] yData_GNSS_Acc_100HZ)
        {
            double[] yDataSpeedArray = null;
            double[] xTimeTags = null;

            NXGet_GNSS_Doppler_Speed(ref xTimeTags, ref yDataSpeedArray);

            double[] xTimeTags_Interpolated = null;
            double[] yValues_Interpolated = null;
            NXBuild_Interpolated_DataArray(xTimeTags, yDataSpeedArray, ref xTimeTags_Interpolated, ref yValues_Interpolated);

            double[] xData_InterPolated = null;
            double[] yData_InterPolated = null;
            // The second call takes the first call's output as its input, so the two steps are
            // chained, not independent.
            NXBuild_Interpolated_DataArray(xTimeTags_Interpolated, yValues_Interpolated, ref xData_InterPolated, ref yData_InterPolated);

            // Dropping these locals releases this method's hold on the intermediate arrays before
            // the next large arrays are built.
            xTimeTags_Interpolated = null;
            yValues_Interpolated = null;

            xData_GNSS_Time_100HZ = null;
            yData_GNSS_Vel_100HZ = null;

            double[] yData_GNSS_Vel_100HZ_Resampled = null;

            // The time output is filled here, while the velocity output is reset and filled only
            // after filtering below.
            Build_Resampled_DataArrays(Resampled_DecimalPaces_2, sampleTimePeriod_GNSS_100HZ,
                xData_InterPolated, yData_InterPolated, ref xData_GNSS_Time_100HZ, ref yData_GNSS_Vel_100HZ_Resampled);

            xData_InterPolated = null;
            yData_InterPolated = null;


            // The filter runs on the resampled velocity, using the same sample period as the grid
            // it was resampled to.
            NX_Get_LPF_DataArray(lowPassCutOff_GNSS_100HZ, sampleTimePeriod_GNSS_100HZ,
                yData_GNSS_Vel_100HZ_Resampled, ref yData_GNSS_Vel_100HZ);

            // Acceleration is differentiated from the filtered velocity, not the raw one, so it
            // pairs with the final time and velocity outputs.
            NXBuild_Derivative_DataArray(xData_GNSS_Time_100HZ, yData_GNSS_Vel_100HZ, ref yData_GNSS_Acc_100HZ);

        }

        /// <summary>
        /// Collects every UBX_NAV_DOP message into a new nxNAV_DOP_List field and returns that same
        /// list object. It returns null when the file holds no GNSS messages, and an empty list
        /// when none are of this type.
        /// </summary>
        public List<NX_MSG_UBX_NAV_DOP> nxNAV_DOP_GetList()
        {

            int msgCount = nxDBFile_Session1.nxGet_GNSS_Msg_Count();

            if (msgCount == 0)
            {
                return null;
            }

            int idx1 = 0;
            int idx2 = msgCount;

            // The field is replaced on each call, so callers holding an earlier list keep their
            // own copy of the old list.
            nxNAV_DOP_List = new List<NX_MSG_UBX_NAV_DOP>();

            for (int i = idx1; i < idx2; i++)
            {
                NX_MSG_BASE baseMsg = nxDBFile_Session1.nxGet_GNSSMsg_Item(i);

                switch (baseMsg.nxMsgType)
                {
                    case enNautilusMsgType.UBX_NAV_DOP:
                        NX_MSG_UBX_NAV_DOP ubx_nav_dop = baseMsg as NX_MSG_UBX_NAV_DOP;
                        nxNAV_DOP_List.Add(ubx_nav_dop);

                        break;

                    default:

                        break;


                }

            } // for

            return nxNAV_DOP_List;
        }

        /// <summary>
        /// Empties and drops the shared PVT list. It needs a list to exist, because Clear on a null
        /// field throws NullReferenceException.
        /// </summary>
        public void nxPVT_RemoveList()
        {

            nxNAV_PVT_List.Clear();
            nxNAV_PVT_List = null;

        }

        /// <summary>
        /// Rebuilds the PVT list and hands back the field itself, not a copy, so changes through
        /// nx_pvt_list affect the session's list.
        /// </summary>
        public bool nxPVT_GetList(ref List<NX_MSG_UBX_NAV_PVT> nx_pvt_list)
        {
            nxPVT_GetList();
            // The Two_PLUS builder returns early without touching the field when there are no
            // messages, so a list left by an earlier call would still be returned here.
            if (nxNAV_PVT_List == null)
                return false;
            nx_pvt_list = nxNAV_PVT_List;
            return true;
        }
        public void nxPVT_GetList()
        {
            nxPVT_GetList_For_FirmwareVersion_Two_PLUS();
        }
        
        /// <summary>
        /// Sets idx to the first message whose flag2 is at least value, or to −1 through FindIndex
        /// when none is found. It returns true whenever no exception occurs.
        /// </summary>
        bool NX_Find_Flag2_Value(List<NX_MSG_UBX_NAV_PVT> List, int value, ref int idx)
        {
            try
            {
                idx = List.FindIndex(x => x.flag2 >= value);
                return true;
            }
            catch (Exception)
            {
                // Any failure is replaced by a plain Exception with a fixed message, and the
                // original exception is not attached.
                throw (new Exception("NX_Sessions_GNSS nxPVT_GetList_For_FirmwareVersion_OneOrLess()"));
            }
        }
        /// <summary>
        /// Builds nxNAV_PVT_List from the GNSS message stream, back-fills TOW before the first
        /// well-resolved run, then applies the shared fix-up, rollover and delta steps in a fixed
        /// order.
        /// </summary>
        private void nxPVT_GetList_For_FirmwareVersion_Two_PLUS()
        {

            int msgCount = nxDBFile_Session1.nxGet_GNSS_Msg_Count();

            if (msgCount == 0)
            {
                return;
            }

            // The first 40 and last 20 stream indices are skipped, counting messages of every
            // type. For example, 1000 messages scan indices 40 to 979, and 60 or fewer give an
            // empty list.
            int forStartCount = 40;
            int forEndCount = msgCount - 20;

            nxNAV_PVT_List = new List<NX_MSG_UBX_NAV_PVT>();

            for (int i = forStartCount; i < forEndCount; i++)
            {
                NX_MSG_BASE baseMsg = nxDBFile_Session1.nxGet_GNSSMsg_Item(i);

                switch (baseMsg.nxMsgType)
                {
                    case enNautilusMsgType.UBX_NAV_PVT:
                        // This direct cast throws if a message tagged UBX_NAV_PVT is not that
                        // class.
                        NX_MSG_UBX_NAV_PVT ubx_nav_pvt = (NX_MSG_UBX_NAV_PVT)baseMsg;
                        nxNAV_PVT_List.Add(ubx_nav_pvt);

                        break;

                    default:

                        break;


                }
            } // for

            NXSESSION_GNSS_VALIDITY_ITEM nxss_validity_info = new NXSESSION_GNSS_VALIDITY_ITEM();
            NXPVT_Get_Session_Validity_Status(ref nxss_validity_info);


            int IDX_flag2_164 = -1;
            int IDX_flag2_166 = -1;
            int IDX_flag2_170 = -1;
            int IDX_flag2_200 = -1;

            NX_Find_Flag2_Value(nxNAV_PVT_List, 164, ref IDX_flag2_164);
            NX_Find_Flag2_Value(nxNAV_PVT_List, 166, ref IDX_flag2_166);
            NX_Find_Flag2_Value(nxNAV_PVT_List, 170, ref IDX_flag2_170);
            NX_Find_Flag2_Value(nxNAV_PVT_List, 200, ref IDX_flag2_200);


            int idxFirstValid_Resolved_PVTMessage = -1;

            // TOW back-filling runs only when some message has flag2 of at least 200.
            if (IDX_flag2_200 >= 0)
            {
                try
                {
                    // The search begins at the first message that passes a stricter flag2 > 230
                    // test. If none passes, idx1 is −1, and indexing at −1 throws and is rethrown
                    // below.
                    int idx1 = nxNAV_PVT_List.FindIndex(x => x.flag2 > 230 && x.numSV >= 12 && x.tAcc < 30.0);

                    for (int indxRows = idx1; indxRows < nxNAV_PVT_List.Count; indxRows++)
                    {
                        NX_MSG_UBX_NAV_PVT oneMsg = nxNAV_PVT_List[indxRows];

                        if (oneMsg.flag2 > 200 &&
                        oneMsg.numSV >= 12 &&
                        oneMsg.tAcc < 30.0)
                        {
                            int count1 = 0;
                            int count2 = 20;

                            // The window includes the candidate itself. If fewer than 20 messages
                            // remain, indexing past the end throws and is rethrown below.
                            for (int j = indxRows; j < indxRows + count2; j++)
                            {

                                NX_MSG_UBX_NAV_PVT msg = nxNAV_PVT_List[j];

                                if (msg.flag2 > 200 &&
                                    msg.numSV >= 12 &&
                                    msg.tAcc < 30.0)
                                {
                                    count1++;
                                }

                            } //for

                            // The first message that starts 20 consecutive messages, all with
                            // flag2 > 200, numSV >= 12 and tAcc < 30, becomes the anchor.
                            if (count1 == count2)
                            {
                                idxFirstValid_Resolved_PVTMessage = indxRows;
                                break;
                            }

                        }

                    } // for

                    // Finding no such run counts as a failure and is reported through the catch
                    // below.
                    if(idxFirstValid_Resolved_PVTMessage == -1)
                        throw (new Exception("idxFirstValid_Resolved_PVTMessage == -1"));

                    // Every earlier message gets a TOW 50 below its successor, walking backwards.
                    // For example, a first valid TOW of 1000 gives 950, 900 … to index 0. This
                    // overwrites whatever those messages recorded. Below 0 it wraps to the end of
                    // the previous week, which the rollover step below then joins up.
                    for (int k = idxFirstValid_Resolved_PVTMessage - 1; k >= 0; k--)
                    {
                        nxNAV_PVT_List[k].TOW = (nxNAV_PVT_List[k + 1].TOW + UBX_GNSS_TOW_ROLLOVER_VALUE - 50) % UBX_GNSS_TOW_ROLLOVER_VALUE;
                    }
                }
                catch (Exception)
                {
                    throw (new Exception("NX_Sessions_GNSS nxPVT_GetList_For_FirmwareVersion_OneOrLess()"));
                }




            }


            // These run after any back-filling, so they see the rewritten TOW values.
            NX_PVT_Sample_TimeDifference_Set();
            NX_PVT_FixErrors();


            // Rollover detection comes after the fixes so it scans the final TOW sequence, and it
            // sets the index that the adjustment step reads.
            if(NX_PVT_Get_TOW_RolloverStatus())
            {
                NX_PVT_Adjust_TOW_For_RollOver();
            }

            // Delta TOW is derived last, once rollover offsets have made TOW increase steadily.
            NX_PVT_DTOW_Set();


        }

        /// <summary>
        /// Builds nxNAV_PVT_List from every GNSS message, with no skipped start or end and no
        /// back-fill search, then runs the TOW repair steps.
        /// </summary>
        private void nxPVT_GetList_For_FirmwareVersion_OneOrLess()
        {

            int msgCount = nxDBFile_Session1.nxGet_GNSS_Msg_Count();

            if(msgCount == 0)
            {
                return ;
            }

            // All stream indices are scanned, unlike the Two_PLUS builder's 40-message and
            // 20-message margins.
            int forStartCount = 0;
            int forEndCount = msgCount;


            nxNAV_PVT_List = new List<NX_MSG_UBX_NAV_PVT>();

            for (int i = forStartCount; i < forEndCount; i++)
            {
                NX_MSG_BASE baseMsg = nxDBFile_Session1.nxGet_GNSSMsg_Item(i);

                switch (baseMsg.nxMsgType)
                {
                    case enNautilusMsgType.UBX_NAV_PVT:
                        NX_MSG_UBX_NAV_PVT ubx_nav_pvt = (NX_MSG_UBX_NAV_PVT)baseMsg;
                        nxNAV_PVT_List.Add(ubx_nav_pvt);

                        break;

                    default:

                        break;


                }
            } // for

            NXSESSION_GNSS_VALIDITY_ITEM nxss_validity_info = new NXSESSION_GNSS_VALIDITY_ITEM();
            NXPVT_Get_Session_Validity_Status(ref nxss_validity_info);



            NX_PVT_Sample_TimeDifference_Set();
            NX_PVT_FixErrors();


            // This version adds its own TOW and row-removal steps. They run before the rollover
            // scan so that the scan sees the trimmed list.
            NXFix_TOW_For_ValidTimes();


            NX_RemoveFirstNRows();


            if (NX_PVT_Get_TOW_RolloverStatus())
            {
                NX_PVT_Adjust_TOW_For_RollOver();
            }

            NX_PVT_DTOW_Set();


        }

        /// <summary>
        /// Adds both the TOW just before the rollover index and UBX_GNSS_TOW_ROLLOVER_VALUE to
        /// every later message. It needs the index to be at least 2, because it reads the two
        /// previous entries.
        /// </summary>
        private void DEP_NX_PVT_Adjust_TOW_For_RollOver()
        {
            
            uint initialOffsetForTOW_Index = nxNAV_PVT_List[idxGNSS_TOW_RollOver_Index - 1].TOW;

            // When the first post-rollover TOW is 0, one extra step, taken from the last two
            // pre-rollover TOWs, is added to the offset so the sequence keeps advancing.
            if (nxNAV_PVT_List[idxGNSS_TOW_RollOver_Index].TOW == 0)
            {
                uint tow_diff = nxNAV_PVT_List[idxGNSS_TOW_RollOver_Index - 1].TOW -
                                nxNAV_PVT_List[idxGNSS_TOW_RollOver_Index - 2].TOW;

                initialOffsetForTOW_Index += tow_diff;

            }

            // All arithmetic is uint, and each message from the rollover index to the end is
            // changed in place.
            for (int t = idxGNSS_TOW_RollOver_Index; t < nxNAV_PVT_List.Count; t++)
            {
                nxNAV_PVT_List[t].TOW += initialOffsetForTOW_Index;
                nxNAV_PVT_List[t].TOW += UBX_GNSS_TOW_ROLLOVER_VALUE;


            } // for



        }
        /// <summary>
        /// Shifts every TOW from the stored rollover index onward by UBX_GNSS_TOW_ROLLOVER_VALUE,
        /// turning a restart near zero into a continuation. For example, with R as that constant, R
        /// − 50 followed by 0 becomes R − 50 followed by R.
        /// </summary>
        private void NX_PVT_Adjust_TOW_For_RollOver()
        {
            // This relies on NX_PVT_Get_TOW_RolloverStatus having set the index. Callers run it
            // only after that method returns true, which guarantees an index of at least 1.
            for (int t = idxGNSS_TOW_RollOver_Index; t < nxNAV_PVT_List.Count; t++)
            {
                nxNAV_PVT_List[t].TOW += UBX_GNSS_TOW_ROLLOVER_VALUE;
            } // for
        }
        /// <summary>
        /// Finds the first place where TOW drops from above
        /// UBX_GNSS_TOW_ROLLOVER_VALUE_MINUS_ONE_MINUTE to below it, and stores the flag and index
        /// in the session fields.
        /// </summary>
        private bool NX_PVT_Get_TOW_RolloverStatus()
        {
            // An empty list returns before the fields are reset, so they keep whatever values an
            // earlier call left.
            if (nxNAV_PVT_List.Count == 0)
			{
                return false;
			}


            bGNSS_TOW_RollOver_Status = false;
            idxGNSS_TOW_RollOver_Index = -1;

            uint prevValue = nxNAV_PVT_List[0].TOW;
            uint currentValue = 0;

            for (int t = 1; t < nxNAV_PVT_List.Count; t++)
            {
                currentValue = nxNAV_PVT_List[t].TOW;

                // Comparing against a threshold instead of exact values catches the wrap whatever
                // step sizes lie near the week boundary.
                if (prevValue > UBX_GNSS_TOW_ROLLOVER_VALUE_MINUS_ONE_MINUTE
                    && currentValue < UBX_GNSS_TOW_ROLLOVER_VALUE_MINUS_ONE_MINUTE)
                {
                    bGNSS_TOW_RollOver_Status = true;
                    idxGNSS_TOW_RollOver_Index = t;
                    // Only the first crossing is recorded, so a single adjustment covers one
                    // rollover.
                    break;
                }

                prevValue = currentValue;

            }

            return bGNSS_TOW_RollOver_Status;
        }

        /// <summary>
        /// This is an exact-match variant. It detects a rollover only when TOW equals
        /// UBX_GNSS_TOW_ROLLOVER_VALUE and the next TOW is exactly 50.
        /// </summary>
        private bool DEP_NX_PVT_Get_TOW_RolloverStatus()
        {
            if (nxNAV_PVT_List.Count == 0)
                return false;


            bGNSS_TOW_RollOver_Status = false;
            idxGNSS_TOW_RollOver_Index = -1;

            uint prevValue = nxNAV_PVT_List[0].TOW;
            uint currentValue = 0;

            for (int t = 1; t < nxNAV_PVT_List.Count; t++)
            {
                currentValue = nxNAV_PVT_List[t].TOW;

                if (prevValue == UBX_GNSS_TOW_ROLLOVER_VALUE
                    && currentValue == 50)
                {
                    bGNSS_TOW_RollOver_Status = true;
                    idxGNSS_TOW_RollOver_Index = t;
                    break;
                }

                prevValue = currentValue;

            }

            return bGNSS_TOW_RollOver_Status;
        }



        /// <summary>
        /// Tallies validity statistics over nxNAV_PVT_List into a fresh item, which replaces
        /// whatever the caller passed in.
        /// </summary>
        private void NXPVT_Get_Session_Validity_Status(ref NXSESSION_GNSS_VALIDITY_ITEM gvi)
        {
            gvi = new NXSESSION_GNSS_VALIDITY_ITEM();

            gvi.countTotal = nxNAV_PVT_List.Count;

            for (int t = 0; t < nxNAV_PVT_List.Count; t++)
            {
                byte x = (byte)(nxNAV_PVT_List[t].valid & 0x02);

                // The bits of valid are tested separately, so one message can count toward the
                // fully-resolved, valid-time and valid-date totals at once.
                if((nxNAV_PVT_List[t].valid & 0x04) == 0x04)
                    gvi.countFullyResolved++;

                if ((nxNAV_PVT_List[t].valid & 0x02) == 0x02)
                    gvi.countValidTime++;

                if ((nxNAV_PVT_List[t].valid & 0x01) == 0x01)
                    gvi.countValidDate++;

                // Fix types of 2 and above are counted together.
                if (nxNAV_PVT_List[t].fixType >= 0x02)
                    gvi.countFixType++;



                // Each message lands in exactly one PDOP counter, split at 2.0.
                if (nxNAV_PVT_List[t].pDOP < 2.0)
                    gvi.countPDOP_LT_2++;
                else
                    gvi.countPDOP_GTEQ_2_LT_10++;

                // numSV values fall into bands: 0, 3–5, 6–9, 10–11 and above 12. Values 1, 2 and
                // exactly 12 are not counted in any band.
                if(nxNAV_PVT_List[t].numSV == 0)
                {
                    gvi.countNumSV_EQ_0++;
                }
                else if (nxNAV_PVT_List[t].numSV >= 3 && nxNAV_PVT_List[t].numSV < 6)
                {
                    // Messages with 3 to 5 satellites are counted in this field.
                    gvi.countPDOP_GTEQ_1_LT_6++;
                }
                else if (nxNAV_PVT_List[t].numSV >= 6 && nxNAV_PVT_List[t].numSV < 10)
                {
                    gvi.countNumSV_GT_6_LT_10++;
                }
                else if (nxNAV_PVT_List[t].numSV >= 10 && nxNAV_PVT_List[t].numSV < 12)
                {
                    gvi.countNumSV_GT_EQ_10_LT_12++;
                }
                else if (nxNAV_PVT_List[t].numSV > 12)
                {
                    // Only counts strictly above 12 are recorded here.
                    gvi.countNumSV_GT_12++;
                }

                // Every message lands in exactly one tAcc counter, with 30.0 itself counted as
                // within bounds.
                if(nxNAV_PVT_List[t].tAcc <= 30.0)
                    gvi.countTAcc_LT_EQ_30++;
                else
                    gvi.countTAcc_GT_30++;




            }




        }
    }
}
