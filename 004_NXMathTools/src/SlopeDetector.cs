/*
 * Scans a data array with a sliding window of sdPoints samples, fits a line to each window with
 * CurveFit.LeastSquaresFit, and reports the first window whose slope passes SlopeThreshold in the
 * requested direction. The public Detect overloads set the shared From, To and tds fields, then
 * call the private forward or backward scan. Those fields therefore only hold meaning for the call
 * in progress. On a match, idx is set to the middle of the window; only the backward scan also
 * stores the fit in Slope, Intercept and R.
 */
namespace NXMathTools
{
    public class SlopeDetector
    {
        private enTDSlope tds;
        private CurveFit cf = new CurveFit();
        private int From = 0; private int To = 0;

        public bool Detect(double[] dataY, int from, ref int idx, enTDSlope _tds )
        {
           From = from;
           // Sets the last window start that still fits, since window i covers samples i to i +
           // nPoints − 1.
           To = dataY.Length - nPoints;
           tds = _tds;
           return Detect(dataY, ref idx);
        }

        public bool Detect(double[] dataY, int from, ref int idx, enTDSlope _tds, enTDDirection _tdd )
        {
            tds = _tds;
            if (_tdd == enTDDirection.Forwards)
            {
                From = from;
                To = dataY.Length - nPoints;
                return Detect(dataY, ref idx);
            }
            else
            {
                From = from;
                // The backward scan runs from 'from' down to 0, taking 'from' as the last sample
                // of the first window checked.
                To = 0;
                return DetectBackwards(dataY, ref idx);
            }
        }


        public bool Detect(double[] _dataY, int _from, int _to, ref int _idx, enTDSlope _tds)
        {
            From = _from;
            // _to is exclusive: the last window ends at _to − 1.
            To = _to - nPoints;
            tds = _tds;
            return Detect(_dataY, ref _idx);
        }

        double[] lsDataY = null;
        double[] lsDataX = null;

        public double Intercept { get; set; } = 0;
            
        public double Slope { get; set; } = 0;
        public double R { get; set; } = 0;

        public SlopeDetector()
        {
            // The window length defaults to 8; setting sdPoints reallocates both window buffers to
            // the new length.
            sdPoints = 8;
        }
        private int nPoints = 0;
        private double slopeThreshold = 1.0d;
        private double dataPeriod = 1.0d;
        public int sdPoints
        {
            get { return nPoints; }
            set
            {
                nPoints = value;
                lsDataY = new double[nPoints];
                lsDataX = new double[nPoints];
            }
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

        /// <summary>
        /// Discrete first-order linear derivative. Detect a positive or negative slope
        /// over a stream.
        /// </summary>
        /// <param name="dataY">double []</param>
        /// <param name="idx">ref int</param>
        /// <returns></returns>
        private bool Detect(double[] dataY, ref int idx)
        {
            
            double slope = 0;
            double intercept = 0;
            double r = 0;
            bool retVal = false;
            // The x values restart at 0 for every window and step by DataPeriod, so the slope is
            // per unit of DataPeriod. Example: with nPoints 8, a match in the window starting at
            // 10 gives idx 14. A tds of TDZero never matches. On this path idx changes only on a
            // match, and Slope, Intercept and R are never updated.
            for (int i = From; i <= To; i++)
            {
                for (int j = 0; j < nPoints; j++ )
                {
                    lsDataY[j] = dataY[i + j];
                    lsDataX[j] = j * dataPeriod;

                }
                cf.LeastSquaresFit(lsDataX, lsDataY, ref slope, ref intercept, ref r);
                if ((tds == enTDSlope.TDFalling) &&
                    (slope < -slopeThreshold)) retVal = true;
                else if ((tds == enTDSlope.TDRising) &&
                    (slope > slopeThreshold)) retVal = true;
               
                if (retVal)
                {
                    idx = i + nPoints/2;
                    return true;
                }

            }
            return false;
        }

        private bool DetectBackwards(double[] dataY, ref int idx)
        {

            double slope = 0;
            double intercept = 0;
            double r = 0;
            bool retVal = false;
            // i is the window's last sample, so the window spans i − (nPoints − 1) to i. Example:
            // nPoints 8 and i = 20 check samples 13 to 20, and a match gives idx 17. When nothing
            // matches, idx is left unchanged.
            for (int i = From; i >=To; i--)
            {
                // Skips windows that would start before index 0.
                if (i >= nPoints - 1)
                {
                    for (int j = 0; j < nPoints; j++)
                    {
                        lsDataY[j] = dataY[i - (nPoints-1) + j];
                        lsDataX[j] = j * dataPeriod;

                    }
                    cf.LeastSquaresFit(lsDataX, lsDataY, ref slope, ref intercept, ref r);
                    // Backward search treats a slope equal to the threshold (minus the threshold
                    // when falling) as a match, unlike the forward search.
                    if ((tds == enTDSlope.TDFalling) &&
                        (slope <= -slopeThreshold)) retVal = true;
                    else if ((tds == enTDSlope.TDRising) &&
                        (slope >= slopeThreshold)) retVal = true;

                    if (retVal)
                    {
                        // Window start plus half a window, as in the forward search.
                        idx = i - (nPoints - 1) + nPoints / 2;
                        Slope = slope;
                        Intercept = intercept;
                        R = r;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
