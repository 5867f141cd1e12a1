/*
 * Computes a real-input discrete Fourier transform by correlating a sampled signal with cosine and
 * sine waves at whole multiples of 1/totalSignalTime, up to the Nyquist limit. The scaled results
 * are kept in REX and IMX. DFT must run first, because it sets N, FF, NL and TotalSignalTime, and
 * InverseDFT, AutoPowerSpectrum and AutoPowerSpectrum_XAxisFrequencies all read those values.
 * InverseDFT rebuilds N time samples by summing the same waves weighted by the stored
 * coefficients. The two spectrum methods turn each bin into a magnitude and its frequency.
 */
using System;

namespace NXMathTools
{
    public class DFTCorrelation
    {
        #region Fields
        public double FundamentalFrequency { get { return FF; } }
        private double Two_PI_Radians_OR_360 = 2 * Math.PI;
        private int N = 0;
        /// <summary>
        /// FF is the bin spacing in hertz. FF, NL and SP keep their default of 1 until DFT sets
        /// them.
        /// </summary>
        private double FF = 1;
        private double NL = 1;
        private double SP = 1;

        public double[] REX;
        public double[] IMX;
        private double[] XX;
        private double TotalSignalTime;
        #endregion
        public DFTCorrelation()
        {
        }

        public void DFT( double[] timedomainSignal, double totalSignalTime, double SamplingFrequency )
        {
            TotalSignalTime = totalSignalTime;
            NXStats nxs = new NXStats();
            double maxAmp = nxs.Max(timedomainSignal);
            double v = 0;                                 // The timedomain datapoint at index, I.
            // Nquist limit = SampleFreq / 2 
            NL = SamplingFrequency / 2;
            // SamplePeriod  = 1 / SampleFreq. 
            SP = 1.0 / SamplingFrequency;
            // Fundamental Frequency = 1 * 1 / TotalSignalTime
                FF = 1.0 / totalSignalTime;
            // N = Number Of Timedomain data points. 
                N = timedomainSignal.Length;
            // The Amplitude factor

            double AF = 2.0 / (N);

            // Bins run from FF up to NL in steps of FF, so the count is NL/FF rounded down.
            // Example: 100 Hz sampling over 2 s gives NL = 50, FF = 0.5 and 100 bins for 0.5, 1.0,
            // ... 50 Hz. With AF = 2/N, a cosine of amplitude A at a bin frequency sums to about
            // A·N/2 and scales back to about A.
            int sizeOfOutputReals = (int)Math.Floor(NL/FF);

            REX = new double[sizeOfOutputReals];
            IMX = new double[sizeOfOutputReals];

            double sin = 0;
                double rc = 0;
                double realFreq = 0;
                double angleRadians = 0;
                double omega = 0;
                double frequency = 0;
                double cos = 0;

                //  Zero out REX and IMX before getting started!
                for (int j = 0; j < sizeOfOutputReals; j++)
                {
                    REX[j] = 0;
                    IMX[j] = 0;
                }
                // Bin fBin measures frequency FF·(fBin + 1), so bin 0 is FF, not 0 Hz.
                for (int fBin = 0; fBin < sizeOfOutputReals; fBin++)
                {
                    //  Next, Find the angle to measure the sin wave
                    //  move, one frequency at a time until you reach the "n" in 
                    //  your for(;;) equation.

                    frequency = (FF + fBin * FF);
                    omega = frequency * Two_PI_Radians_OR_360;
                    realFreq = TotalSignalTime * omega;
                    for (int k = 0; k < N; k++)
                    {
                        // When the N samples evenly fill TotalSignalTime, k/N times
                        // TotalSignalTime is the time of sample k, so the angle is 2π·frequency·t.
                        rc = 1.0 * k / N;

                        angleRadians = rc * (realFreq);

                        /* Generate cos and sin waves and use cos for the REAL coefficients */

                        cos = Math.Cos(angleRadians);
                        sin = Math.Sin(angleRadians);


                        v = timedomainSignal[k];

                        REX[fBin] = REX[fBin] + v * cos;
                        IMX[fBin] = IMX[fBin] - v * sin;
                    }
                    REX[fBin] = (REX[fBin]) * AF;
                    IMX[fBin] = (IMX[fBin]) * AF;
                }
            }

        /// <summary>
        /// Uses the state left by DFT. For each of the N sample positions it sums REX·cos and the
        /// negated IMX·sin over every bin, using the same angles as DFT. No further scaling is
        /// applied, because AF was already applied to the coefficients.
        /// </summary>
        public double[] InverseDFT()
        {
            double[] Y = new double[N];

            int sizeOfOutputReals = (int)Math.Floor(NL / FF);
           
            double rc = 0.0;
            double frequency = 0.0;
            double omega = 0.0;
            double realFreq = 0.0;
            double angleRadians = 0.0;
            double SinTheta = 0.0;
            double CosTheta = 0.0;
            double coefficient = 0.0;

            for (int fBin=0; fBin < sizeOfOutputReals; fBin++ )
            {
                  frequency = (FF + fBin * FF);
                  omega = frequency * Two_PI_Radians_OR_360;
                  realFreq = TotalSignalTime * omega;
                for (int k = 0; k < N; k++)
                {
                    rc = 1.0 * k / N;

                    angleRadians = rc * (realFreq);
                    CosTheta = Math.Cos(angleRadians);
                    SinTheta = Math.Sin(angleRadians);

                    // DFT stores IMX from -v * sin, so the sine term takes -IMX.
                    coefficient = -IMX[fBin];
                    Y[k] = Y[k] + (coefficient * SinTheta );
                    
                    coefficient = REX[fBin];
                    Y[k] = Y[k] + (coefficient * CosTheta);
                }

            }
            return Y;
        }
        /// <summary>
        /// Returns the magnitude sqrt(REX² + IMX²) of each bin; for example, REX 3 and IMX −4 give
        /// 5. REX is null until DFT runs, so calling this first throws.
        /// </summary>
        public double[] AutoPowerSpectrum()
        {
            double[] res = new double[REX.Length];
            for (int i=0; i< res.Length; i++ )
            {
                res[i] = Math.Sqrt(REX[i] * REX[i] + IMX[i] * IMX[i]);
            }
            return res;
        }

        /// <summary>
        /// Gives FF·(i + 1) for each bin, the frequencies DFT measured, so it lines up index for
        /// index with AutoPowerSpectrum.
        /// </summary>
        public double[] AutoPowerSpectrum_XAxisFrequencies()
        {
            double[] res = new double[REX.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = (FF + FF * i);
            }
            return res;
        }

    }
}
