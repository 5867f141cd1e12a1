/*
 * Finds the sample indices where data crosses a level, together with whether each crossing is
 * rising or falling. A window of ThresholdPoints samples slides along the data and is fitted
 * through CurveFit. A window counts as a crossing only if three tests pass: the fitted slope is
 * steeper than SlopeThreshold, the x that cf.InverseLSFInterpolate returns for the level falls
 * inside the window, and CheckThatCrossingPointExists finds adjacent samples straddling the level
 * in the slope's direction. The FindCrossing overloads set the From and To fields and hand off to
 * DetectCrossings, which builds the two parallel output arrays.
 */
using System;
using System.Collections; // ArrayList for Crossings

namespace NXMathTools
{
    public class ThresholdDetector
    {
        private enTDSlope tds;
        private CurveFit cf = new CurveFit();
        private int From = 0; private int To = 0;
        /// <summary>
        /// Window length. DetectCrossings allocates its buffers on each call, so changing this
        /// value needs no reallocation.
        /// </summary>
        private int nPoints = 12;
        private double slopeThreshold = 1.0d;  // Work on slope.
        private double dataPeriod = 1.0d;

        public int ThresholdPoints
        {
            get { return nPoints; }
            set { nPoints = value; }
        }

        public double SlopeThreshold
        {
            get { return slopeThreshold; }
            set { slopeThreshold = value; }
        }

        public double DataPeriod
        {
            get { return dataPeriod; }
            set { dataPeriod = value; }
        }

        private void ZoomIn(double[] lsData, ref double itpX )
        {
        }

        public bool FindCrossing(double[] data, int _from, double crossingPoint, ref double[] crossingIdxData, ref enTDSlope[] crossingSlopeIdxData)
        {
            From = _from;
            // Windows start from _from up to, but not including, data.Length − nPoints.
            To = data.Length - nPoints;
            return DetectCrossings(data, crossingPoint, ref crossingIdxData, ref crossingSlopeIdxData);
        }

        public bool FindCrossing(double[] data, int _from, int _to, double crossingPoint, out double[] crossingIdxData, out enTDSlope[] crossingSlopeIdxData)
        {
            // The out parameters must be assigned here; they stay null when no crossing is found.
            crossingIdxData = null;
            crossingSlopeIdxData = null;
            From = _from;
            To = _to - nPoints;
            return DetectCrossings(data, crossingPoint, ref crossingIdxData, ref crossingSlopeIdxData);
        }


        public bool FindCrossing(double[] data, double crossingPoint, ref double[] crossingIdxData, ref enTDSlope[] crossingSlopeIdxData)
        {
            From = 0;
            To = data.Length - nPoints;
            return DetectCrossings(data, crossingPoint, ref crossingIdxData, ref crossingSlopeIdxData);
        }

        /// <summary>
        /// Returns at the first adjacent pair that straddles crossingPoint in the given direction,
        /// setting idx to whichever of the two samples is nearer the level. Example, rising with
        /// level 5: samples 4 and 7 are 1 and 2 away, so idx is the first of the pair; an equal
        /// distance picks the second. TDZero finds nothing.
        /// </summary>
        private bool CheckThatCrossingPointExists( enTDSlope tds, double crossingPoint, double[] lsDataY, ref int idx )
        {
           
           int iMax = lsDataY.Length;
           if ( tds == enTDSlope.TDRising )
           {
             for ( int i = 0; i < iMax-1; i++ )
             { if (( lsDataY[i] <= crossingPoint ) && ( lsDataY[i+1]>= crossingPoint ))
                { idx = ( lsDataY[i+1] - crossingPoint ) > ( crossingPoint - lsDataY[i])? i : i+1; return true;}
             }
           }
           else if (tds == enTDSlope.TDFalling)
           {
			for (int i=0; i < iMax-1; i++ )
              { if (( lsDataY[i] >= crossingPoint ) && ( lsDataY[i+1]<= crossingPoint ))
                    { idx = (crossingPoint - lsDataY[i+1]) > (lsDataY[i] - crossingPoint)? i : i+1; return true;} 		     
              }
           }
           return false;
			
        }

        private bool DetectCrossings(double[] data, double crossingPoint, ref double[] crossingIdxData, ref enTDSlope[] crossingSlopeIdxData)
        {
            double[] lsDataY = new double[nPoints]; 
            double[] lsDataX = new double[nPoints]; 
            double intercept = 0;
            double r = 0;
            double slope = 0;
            ArrayList crossings = new ArrayList();
            ArrayList slopes = new ArrayList();

            double itpX = 0;
            int idx = 0;
            int crossingIndex = 0;
            bool retVal;
            for (int i = From; i < To; i++)
            {
                for (int j = 0; j < nPoints; j++ )
                {
                    lsDataY[j] = data[i + j];
                    // X uses the absolute positions (i + j)·DataPeriod, so itpX is compared on the
                    // same scale as the window's x values.
                    lsDataX[j] = i * dataPeriod + j * dataPeriod;
                }
                cf.LeastSquaresFit( lsDataX, lsDataY, ref slope, ref intercept, ref r);
                
                itpX = cf.InverseLSFInterpolate(crossingPoint );
                if (Math.Abs(slope) > slopeThreshold)
                {
                    /* Check Slope and Increment Slope Detector */
                         if (slope < -slopeThreshold) tds = enTDSlope.TDFalling;
                    else if (slope > slopeThreshold) tds = enTDSlope.TDRising;
                    else tds = enTDSlope.TDZero;
                     
                    // The interpolated x must lie strictly between the window's second and
                    // second-to-last x values, which keeps a crossing away from the window edges.
                    if ((itpX > lsDataX[1]) && 
                        (itpX < lsDataX[nPoints-2]) &&
                        CheckThatCrossingPointExists(
                                                tds,
                                                crossingPoint, lsDataY, ref crossingIndex))
                    {
                        slopes.Add(tds);
                        // crossingIndex is relative to the window, so adding i gives the index in
                        // data. With the loop's own increment, the skip below starts the next
                        // window nPoints samples later, just past this one, so one crossing is not
                        // counted twice.
                        crossings.Add(crossingIndex + i);
                        // Distance to next inflection
                        i += nPoints - 1;
                    }
                }
            }
            retVal = false;
            // Output arrays are only assigned when at least one crossing is found; otherwise the
            // caller's arrays are left as they were (null from the out overload).
            if ( crossings.Count > 0)
            {
                retVal = true;
                crossingIdxData  = new double[crossings.Count];
                crossingSlopeIdxData = new enTDSlope[crossings.Count];
                for (int j = 0; j < crossings.Count; j++ )
                {
                    // Indices are whole sample numbers boxed as int in the ArrayList; they are
                    // unboxed and stored as doubles.
                    crossingIdxData[j]      = (int)crossings[j];
                    crossingSlopeIdxData[j] = (enTDSlope)slopes[j];
                }
            }
            return retVal;
        }
    }
}
