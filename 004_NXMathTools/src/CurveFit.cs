/*
 * Fits a straight line by ordinary least squares and evaluates it. The two-array LeastSquaresFit
 * returns slope, intercept and correlation through ref parameters and also stores slope and
 * intercept in fields. The single-value LSFInterpolate and InverseLSFInterpolate read those
 * fields, so a fit must run before them. The array LSFInterpolate uses only its own arguments.
 */
using System;

namespace NXMathTools
{
    public class CurveFit
    {
        private double slope;
        private double intercept;
        private double r;

        public CurveFit() : base() { }

        /// <summary>
        /// An empty array gives 0 / 0 = NaN.
        /// </summary>
        public double Mean(double[] pData)
        {
            double ret = 0;
            for (int i = 0; i < pData.Length; i++)
                ret += pData[i];
            return ret / pData.Length;
        }

        /// <summary>
        /// Y is reused only when it already has X's length; otherwise, including null, it is
        /// replaced by a new array.
        /// </summary>
        public void LSFInterpolate(double[] X, ref double[] Y, double _Slope, double _Intercept)
        {
            if (Y == null) Y = new double[0];
            if (Y.Length != X.Length)
            {
                Y = new double[X.Length];
            }

            for (int i = 0; i < X.Length; i++)
            {
                Y[i] = _Slope * X[i] + _Intercept;
            }
        }

        public double LSFInterpolate(double X)
        {
            return X * slope + intercept;
        }

        /// <summary>
        /// A zero slope, including the state before any fit, gives an infinite or NaN result.
        /// </summary>
        public double InverseLSFInterpolate(double Y)
        {
            return (Y - intercept) / slope;
        }

        /// <summary>
        /// Uses the indices 0, 1, 2 and onward as X. For Y = 1, 3, 5 this gives slope 2, intercept
        /// 1 and r 1.
        /// </summary>
        public void LeastSquaresFit(double[] Y, ref double _Slope, ref double _Intercept, ref double _r)
        {
            // NEW VERSION OF LSF_Fit ALLOWING FIT TO BE APPLIED TO A ROW OF NUMBERS RATHER THAN NEEDING TO PASS TWO SEPARATE ARRAYS.

            double[] X = new double[Y.Length];
            for (int i = 0; i < Y.Length; i++)
                X[i] = i;

            LeastSquaresFit(X, Y, ref _Slope, ref _Intercept, ref _r);
        }

        public void LeastSquaresFit(double[] X, double[] Y, ref double _Slope, ref double _Intercept, ref double _r)
        {
            int ct = X.Length;
            double sum_xx = 0, sum_yy = 0, sum_xy = 0, x_bar = 0, y_bar = 0;
            x_bar = Mean(X);
            y_bar = Mean(Y);

            double x = 0, y = 0;
            for (int i = 0; i < ct; i++)
            {
                x = X[i] - x_bar;
                y = Y[i] - y_bar;
                sum_xx += x * x;
                sum_yy += y * y;
                sum_xy += x * y;
            }

            // Constant X makes sum_xx zero, giving an infinite or NaN slope. Y must have at least
            // X.Length entries.
            _Slope = sum_xy / sum_xx;
            slope = _Slope;

            _Intercept = y_bar - _Slope * x_bar;
            intercept = _Intercept;

            // r is the Pearson correlation in [-1, 1]; a constant Y gives 0 / 0 = NaN.
            _r = sum_xy / Math.Sqrt(sum_xx * sum_yy);
            r = _r;
        }
    }
}
