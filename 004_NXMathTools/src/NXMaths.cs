/*
 * Collects numeric helpers for sampled data: subsets and copies of arrays or DataTable columns,
 * sine-wave generation, and numerical integration. The integration covers midpoint, trapezoid,
 * Simpson 1/3, 3/8 and composite rules. It also provides a nested second-order least-squares
 * polynomial fit, plus element-wise scaling, translation and rectification. The Simpson-based
 * array integrators share the Bin setting, which sets how many samples each segment spans and how
 * the running totals are written. Range arguments treat From as inclusive; To is exclusive for the
 * subset methods and inclusive for the integrators.
 */
using System;
using System.Data;

namespace NXMathTools
{
    

    public class NXMaths
    {
        public enum WaveType
        {
            Sin = 0,
            Square = 1,
            Sawtooth = 2
        }

        private const double ThreeEigthsConstant = 0.375d; // Used for 3/8 Simpson's rule
        /// <summary>
        /// FBin is the number of points per integration segment, exposed as Bin. DspIntegrate uses
        /// it for its step and write stride, and Integrate_SimpsonsOneThird_Rule divides the sample
        /// period by it.
        /// </summary>
        private int FBin = 3;


        //From / To indexing rules. + Overlap.
        //From should be inclusive, To should NOT be inclusive
        //i.e., From = zero base, To = length of the array.
        public NXMaths()
        {
        }
        // BASIC ARRAY FUNCTIONS:


        public double[] bbsSubset(DataTable tbl, DataColumn dcol)
        {
            // Takes every row; because to is exclusive, Rows.Count covers the whole table.
            return bbsSubset(tbl, dcol, 0, tbl.Rows.Count);
        }

        public double[] bbsSubset(DataTable tbl, DataColumn dcol, int from, int to)
        {
            double[] ss = new double[(to - from)];
            int indexer = 0;
            for (int i = from; i < to; i++)
            {
                // This is an unboxing cast, so the cell must hold a double; any other type, DBNull
                // included, throws InvalidCastException.
                ss[indexer++] = (double)tbl.Rows[i].ItemArray[dcol.Ordinal];
            }
            return ss;
        }


        // Create subset from array. From a 100 element array to 1000
        // creates a 900 element array                
        public double[] bbsSubset(double[] data, ref double[] ss, int from, int to)
        {
            // The new array is assigned to the caller's variable and also returned, so both refer
            // to the same array.
            ss = new double[(to - from)];
            int indexer = 0;
            for (int i = from; i < to; i++)
            {
                ss[indexer++] = data[i];
            }
            return ss;
        }

        public double[] bbsSubset(double[] data, int from, int to)
        {
            // from is inclusive and to is exclusive. A to below from gives a negative length, and
            // the allocation throws OverflowException.
            double[] ss = new double[(to - from)];
            int indexer = 0;
            for (int i = from; i < to; i++)
            {
                ss[indexer++] = data[i];
            }
            return ss;
        }

        //  Copy Array
        public double[] bbsCopy(double[] arr)
        {
            double[] ss = new double[arr.Length];

            for (int i = 0; i < arr.Length; i++)
            {
                ss[i] = arr[i];
            }
            return ss;
        }

        // WAVE GENERATIONS:

        public double[] SinWaveGenerator(double WaveHz, double PhaseAngle, int Time,  int SamplesPerSec)
        {
            // Time is in whole seconds. J is the total number of degrees the wave turns over that
            // time, so each sample advances 360·WaveHz/SamplesPerSec degrees from PhaseAngle (in
            // degrees) before conversion to radians. Example: 1 Hz, 1 s and 4 samples/s give steps
            // of 90° and values 0, 1, 0, −1 (to rounding). Time 0 gives an empty array.
            int nTotalSamples = Time*SamplesPerSec;
            double[] sinWave = new double[nTotalSamples];
            /* Radians = Degrees / degrees per radian (D2R)
               D2R = (360/(2 * Pi) ) */

            double constantD2R = 57.29577951308232;
            double J = 360.0d * Time * WaveHz;
            for (int K = 0; K < nTotalSamples; K++)
                sinWave[K] = Math.Sin((PhaseAngle + ((J/nTotalSamples)*K))/  constantD2R);
            
            return sinWave;
        }

        public double[] WaveGenerator(WaveType wt, double Frequency, 
                                    double PhaseAngle, int Time, int SamplesPerSec)
        {
            double[] wData = null;

            // Only Sin is handled; for Square and Sawtooth, wData stays null and null is returned.
            switch (wt)
            {
                case WaveType.Sin:
                    {
                        wData = SinWaveGenerator(Frequency, PhaseAngle, Time, SamplesPerSec);
                    }
                    break;
            }

            return wData;
        }

        // INTEGRATION Functions:


        public int Bin
        {
            get
            {
                return FBin;
            }
            set
            {
                FBin = value;
            }
        }



        /// <summary>
        /// Sums, over each adjacent pair from FromSample to ToSample inclusive, the pair's average
        /// times SamplePeriod. Example: samples 1, 3, 5 with period 1 give 2 + 4 = 6. If ToSample
        /// is not above FromSample, Result is 0.
        /// </summary>
        public void IntegrateMidPoint(double[] pData, int FromSample, int ToSample, double SamplePeriod, ref double Result)
        {
            double integral = 0d;
            double sampleTimeStep = SamplePeriod;
            double dTimeAccumulator = 0d;
            int lData = 0;
            for (int i = FromSample + 1; i <= ToSample; i++)
            {
                double y1 = pData[i - 1];
                double y2 = pData[i];

                double midpoint = (y1 + y2) / 2;

                integral = integral + (midpoint * sampleTimeStep);
                dTimeAccumulator = dTimeAccumulator + (sampleTimeStep);
                lData++;
            }
            Result = integral;
        }

        /// <summary>
        /// Each interval adds the trapezoid area (y1 + y2)/2 · SamplePeriod; the range rules are
        /// the same as in IntegrateMidPoint.
        /// </summary>
        public void IntegrateTrapezoid(double[] pData, int FromSample, int ToSample, double SamplePeriod, ref double Result)
        {
            double integral = 0d;
            double sampleTimeStep = SamplePeriod;
            double dTimeAccumulator = 0d;
            int lData = 0;

            for (int i = FromSample + 1; i <= ToSample; i++)
            {
                double y1 = pData[i - 1];
                double y2 = pData[i];

                double midpoint = (y1 + y2) / 2;

                integral = integral + (midpoint * sampleTimeStep);
                dTimeAccumulator = dTimeAccumulator + (sampleTimeStep);
                lData++;
            }
            Result = integral;
        }


        /// <summary>
        /// Runs the cumulative Simpson integration and keeps only the total in Result, discarding
        /// the running-sum array.
        /// </summary>
        public void Integrate_SimpsonsOneThird_Rule(double[] pData, int FromSample, int ToSample, double SamplePeriod, ref double Result)
        {
            double[] pResData = null;
            Integrate_SimpsonsOneThird_Rule(pData, FromSample, ToSample, SamplePeriod, ref Result, ref pResData);
        }


        /// <summary>
        /// Composite Simpson sum with segments Bin samples long; with an overlap of 1, each segment
        /// starts on the previous one's last sample. pResData becomes a new array the size of pData
        /// holding the running total across each segment, and entries outside the range stay 0.
        /// </summary>
        public void DspIntegrate(double[] pData, int FromSample, int ToSample, double SamplePeriod, ref double Result, ref double[] pResData)
        {
            pResData = new double[pData.Length];

            bool evenfrom = true;
            if (FromSample % 2 != 0) evenfrom = false;

            // Makes ToSample − FromSample even, so the range splits into two-interval segments:
            // From 0, To 7 becomes To 6, and From 1, To 4 becomes To 3. ToSample is a value
            // parameter, so the caller's value is unchanged.
            if (evenfrom)
            {
               if ((ToSample % 2) != 0) ToSample -= 1;
            }
            else if (ToSample % 2 == 0) ToSample -= 1;


            double accumulator = 0.0d;
            double a; double b; double f;
            int i=0;
            for (int z = FromSample; z <= ToSample - 2; z+= FBin-1) // Overlap = 1
            {
                f = 0.0d;
                a = pData[z];
                b = pData[z + (FBin-1)];
                // Sums the interior samples z+1, z+3, ... below z+Bin; with the default Bin of 3
                // that is only z+1, the segment midpoint.
                for (i = z + 1; i < z + FBin; i+=2)
                {
                    f = f + pData[i];       // ODDs
                }
                // Adds h/3·(a + b + 4f). For samples 0, 1, 2 of y = x with period 1, this adds (0
                // + 2 + 4)/3 = 2, the exact area.
                accumulator = accumulator + ( (SamplePeriod / 3.0) * ( (a) + (b) + (2 * (0.0d) ) + (4 * f)));
                // Write the cumulative sums to an array.                    
                for (int x=0; x < FBin; x++ ) pResData[z + x] = accumulator;
            }
            
            Result = accumulator;
        }


        /// <summary>
        /// Least-squares fit of y = A0 + A1·x + A2·x². Get_CoEfficients builds the normal equations
        /// as a 3×3 matrix M of power sums and a vector Y of weighted y sums. It solves them by
        /// Cramer's rule: each coefficient is the determinant of M with one column replaced by Y,
        /// divided by det M.
        /// </summary>
        public class PolynomialCurveFit_2ndOrder
        {
            private double A0 = 0;
            private double A1 = 0;
            private double A2 = 0;

            private NXVector_Y Y = new NXVector_Y();

            private NXMatrix M = new NXMatrix();
            private NXMatrix M0 = new NXMatrix();
            private NXMatrix M1 = new NXMatrix();
            private NXMatrix M2 = new NXMatrix();

            double[] xData = null,
                 yData = null;

            private void Get_GoodnessOfFit(double[] xData,
                            double[] yData,
                            double A0, double A1, double A2 )
            {
            }

            /// <summary>
            /// Evaluates the curve with the coefficients from the last Get_CoEfficients call;
            /// before any call all three are 0, so the result is 0.
            /// </summary>
            public void Get_Y(double xDataSample, ref double yValue)
            {
                yValue = (A2 * (xDataSample * xDataSample)) + (A1 * xDataSample) + A0;
            }
            #region Maths Core Functions Under Consideration
            // Replaced by "GetY"
            private void NXGet_PolynomialCurveData(int nPloyFit_NSamples,
                                   double originalSamplePeriod,
                                   double newSamplePeriod,
                                   double[] xData,
                                   double[] yData,
                                   ref double[] xPolyData,
                                   ref double[] yPolyData)
            {
            }

            #endregion


            /// <summary>
            /// xData and yData must be the same length. With fewer than three distinct x values M
            /// is singular, and a detM of 0 makes the double divisions give infinity or NaN rather
            /// than throw. Example: x = 0, 1, 2 and y = 1, 2, 5 give detM = 4, detM0 = 4, detM1 = 0
            /// and detM2 = 4, so a0 = 1, a1 = 0 and a2 = 1.
            /// </summary>
            public void Get_CoEfficients(double[] _xdata,
                                         double[] _ydata,
                                 ref double _a0,
                                 ref double _a1,
                                 ref double _a2
                                        )
            {
                xData = _xdata;
                yData = _ydata;
                // Y must be filled before Setup_M_Matrices runs, because that method copies Y into
                // the columns of M0, M1 and M2.
                Setup_V_Vectors();
                Setup_M_Matrices();

                /* Get the Determinants */
                double detM = Get_Determinant(M);
                double detM0 = Get_Determinant(M0);
                double detM1 = Get_Determinant(M1);
                double detM2 = Get_Determinant(M2);

                _a0 = A0 = (detM0 / detM);
                _a1 = A1 = (detM1 / detM);
                _a2 = A2 = (detM2 / detM);
            }

            private void Setup_V_Vectors()
            {
                double accumYdata = 0;
                double x_accumYdata = 0;
                double x2_accumYdata = 0;

                // Loops over the length of yData and indexes xData with the same i.
                for (int i = 0; i < yData.Length; i++)
                {
                    double x = xData[i];
                    double y = yData[i];
                    accumYdata += y;
                    x_accumYdata += (x * y);
                    x2_accumYdata += (Math.Pow(x, 2) * y);

                }

                Y.y0 = accumYdata;
                Y.y1 = x_accumYdata;
                Y.y2 = x2_accumYdata;

            }

            private void Setup_M_Matrices()
            {
                double x = 0,
                                 sumx = 0.0,
                                 sumx2 = 0.0d,
                                 sumx3 = 0.0d,
                                 sumx4 = 0.0d;

                for (int i = 0; i < xData.Length; i++)
                {
                    x = xData[i];
                    sumx += x;
                    sumx2 += (Math.Pow(x, 2));
                    sumx3 += (Math.Pow(x, 3));
                    sumx4 += (Math.Pow(x, 4));
                }

                // Builds the row-major normal matrix [[n, Σx, Σx²], [Σx, Σx², Σx³], [Σx², Σx³,
                // Σx⁴]]. It is symmetric, so b = d, c = e = g and f = h.
                M.a = xData.Length;      // Sample Count. Sumx^0
                M.b = M.d = sumx;
                M.c = M.e = M.g = sumx2;
                M.f = M.h = sumx3;
                M.i = sumx4;

                // Copies element by element, so replacing a column in M0, M1 or M2 leaves M intact
                // for detM.
                M0.MatrixCopyFrom(M);
                M1.MatrixCopyFrom(M);
                M2.MatrixCopyFrom(M);

                M0.ReplaceVector_OverMatrix_Column(0/*y0*/, Y);
                M1.ReplaceVector_OverMatrix_Column(1/*y1*/, Y);
                M2.ReplaceVector_OverMatrix_Column(2/*y2*/, Y);
            }



            /// <summary>
            /// Applies the rule of Sarrus to the row-major entries a to i: three forward diagonal
            /// products minus three backward ones.
            /// </summary>
            private double Get_Determinant(NXMatrix nxm)
            {
                double p1 = (nxm.a * nxm.e * nxm.i);
                double p2 = (nxm.b * nxm.f * nxm.g);
                double p3 = (nxm.c * nxm.d * nxm.h);

                double n1 = (nxm.c * nxm.e * nxm.g);
                double n2 = (nxm.b * nxm.d * nxm.i);
                double n3 = (nxm.a * nxm.f * nxm.h);

                return (p1 + p2 + p3) - (n1 + n2 + n3);
            }



        }

        private class NXMatrix_abc
        {
            private double a = 0.0,
                              b = 0.0,
                              c = 0.0,
                              d = 0.0,
                              e = 0.0,
                              f = 0.0,
                              g = 0.0,
                              h = 0.0,
                              i = 0.0;
        }

        /// <summary>
        /// Three-element vector; y0, y1 and y2 read and write vector[0] to vector[2], which
        /// ReplaceVector_OverMatrix_Column reads directly.
        /// </summary>
        private class NXVector_Y
        {
            public double[] vector = new double[3];

            public NXVector_Y()
            {
            }

            public double y0
            {
                get { return vector[0]; }
                set { vector[0] = value; }
            }
            public double y1
            {
                get { return vector[1]; }
                set { vector[1] = value; }
            }
            public double y2
            {
                get { return vector[2]; }
                set { vector[2] = value; }
            }

        }

        private class NXVector_A
        {
            public double a0 = 0.0,
                              a1 = 0.0,
                              a2 = 0.0;
        }

        /// <summary>
        /// 3×3 matrix whose properties a to i name the entries row by row, from a = [0,0] to i =
        /// [2,2].
        /// </summary>
        private class NXMatrix
        {
            public double[,] matrix = new double[3, 3];

            public void MatrixCopyFrom(NXMatrix nxm)
            {
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        matrix[r, c] = nxm.matrix[r, c];
                    }
                }
            }

            /// <summary>
            /// Writes vector element c into row c of the given column, so that column becomes (y0,
            /// y1, y2).
            /// </summary>
            public void ReplaceVector_OverMatrix_Column(int column, NXVector_Y nxv)
            {
                for (int c = 0; c < 3; c++)
                {

                    matrix[c, column] = nxv.vector[c];
                }
            }


            public double a { get { return matrix[0, 0]; } set { matrix[0, 0] = value; } }
            public double b { get { return matrix[0, 1]; } set { matrix[0, 1] = value; } }
            public double c { get { return matrix[0, 2]; } set { matrix[0, 2] = value; } }
            public double d { get { return matrix[1, 0]; } set { matrix[1, 0] = value; } }
            public double e { get { return matrix[1, 1]; } set { matrix[1, 1] = value; } }
            public double f { get { return matrix[1, 2]; } set { matrix[1, 2] = value; } }
            public double g { get { return matrix[2, 0]; } set { matrix[2, 0] = value; } }
            public double h { get { return matrix[2, 1]; } set { matrix[2, 1] = value; } }
            public double i { get { return matrix[2, 2]; } set { matrix[2, 2] = value; } }

        }


        /// <summary>
        /// Splits Simpson areas over four equally spaced samples into single-interval areas. The
        /// 3/8 rule gives the whole 0–3 area, and the 1/3 rule gives 0–2 and 1–3, so subtraction
        /// isolates 0–1 and 2–3. The middle area is what remains, so the three outputs always sum
        /// to area0_3.
        /// </summary>
        public void Integrate_Composite_Simpsons_Rule(double sampleInterval,
                                             double sampleZero,
                                             double sampleOne,
                                             double sampleTwo,
                                             double sampleThree,
                                             ref double areaZeroToOne,
                                             ref double areaOneToTwo,
                                             ref double areaTwoToThree)
        {
            double area0_3 = Integrate_Simpsons_ThreeEights_Rule(sampleInterval, sampleZero, sampleOne, sampleTwo, sampleThree);
            double area0_2 = Integrate_Simpsons_OneThird_Rule(sampleInterval, sampleZero, sampleOne, sampleTwo);
            double area1_3 = Integrate_Simpsons_OneThird_Rule(sampleInterval, sampleOne, sampleTwo, sampleThree);

            double area0_1 = area0_3 - area1_3;
            double area2_3 = area0_3 - area0_2;
            double area1_2 = area0_3 - (area0_1 + area2_3);

            areaZeroToOne = area0_1;
            areaOneToTwo = area1_2;
            areaTwoToThree = area2_3;


        }

        /// <summary>
        /// Computes 3h/8·(y0 + 3y1 + 3y2 + y3) over three intervals.
        /// </summary>
        public double Integrate_Simpsons_ThreeEights_Rule(double sampleInterval,
                                             double sampleZero,
                                             double sampleOne,
                                             double sampleTwo,
                                             double sampleThree
                                             )
        {
            double tmpVal = sampleInterval * ThreeEigthsConstant;
            return tmpVal * (sampleZero + (3 * (sampleOne + sampleTwo)) + sampleThree);
        }

        /// <summary>
        /// Computes h/3·(y0 + 4y1 + y2) over two intervals.
        /// </summary>
        public double Integrate_Simpsons_OneThird_Rule(double sampleInterval,
                                             double sampleZero,
                                             double sampleOne,
                                             double sampleTwo
                                             )
        {
            double tmpVal = sampleInterval / 3;
            return tmpVal * (sampleZero + (4 * sampleOne) + sampleTwo);
        }


        /// <summary>
        /// Simpson's 1/3 Rule for Discrete Integration.
        /// </summary>
        /// <param name="pData">double []</param>
        /// <param name="FromSample">int</param>
        /// <param name="ToSample">int</param>
        /// <param name="SamplePeriod">double</param>
        /// <param name="Result">ref double</param>
        /// <param name="pResData">ref double []</param>
        public void Integrate_SimpsonsOneThird_Rule(double[] pData, int FromSample, int ToSample, double SamplePeriod, ref double Result, ref double[] pResData)
        {
            // The result array matches pData in length; positions outside the integrated range
            // stay 0.
            pResData = new double[pData.Length];

            /* We loop in steps of two samples, because we're using
             * 3 points per segment.                           */

            bool evenfrom = true;
            if (FromSample % 2 != 0) evenfrom = false;

            // Applies the same parity adjustment as DspIntegrate, so the span holds a whole number
            // of two-interval segments.
            if (evenfrom)
            {
                if ((ToSample % 2) != 0) ToSample -= 1;
            }
            else if (ToSample % 2 == 0) ToSample -= 1;




            double accumulator = 0.0d;
            int i = 0;

            // The weight is SamplePeriod divided by Bin, which equals the Simpson h/3 only while
            // Bin is 3, its default. Example: samples 0, 1, 4 of y = x² with period 1 add (1/3)(0
            // + 4 + 4) = 8/3, the exact area.
            double constN = (SamplePeriod / FBin);
            // Steps by two whatever Bin is, so each segment shares its first sample with the
            // previous segment's last, which the next write then overwrites with the newer total.
            for (i = FromSample; i <= ToSample - 2; i += 2)
            {
                accumulator = accumulator + (constN * (pData[i] + (4 * pData[i + 1]) + pData[i + 2]));

                // Write the cumulative sums to an array.                    

                for (int b = 0; b < FBin; b++) pResData[i + b] = accumulator;
            }

            Result = accumulator;
        }




        // SCALING AND TRANSLATION FUNCTIONS

        public void Scale(double ScalingFactor, double[] pData, ref double[] pResData)
        {
            // Allocates a new result array on each call, and pData is not changed; Translate and
            // Rectify work the same way.
            pResData = new double[pData.Length];

            for (int i = 0; i < pData.Length; i++) pResData[i] = pData[i] * ScalingFactor;
        }

        public void Translate(double TransFactor, double[] pData, ref double[] pResData)
        {
            pResData = new double[pData.Length];
            for (int i = 0; i < pData.Length; i++) pResData[i] = pData[i] + TransFactor;
        }

        // Rectified AC/DC Interpolation functions.
        public void Rectify(double[] pData, ref double[] pResData)
        {
            // Stores the absolute value of each sample (full-wave rectification).
            pResData = new double[pData.Length];
            for (int i = 0; i < pData.Length; i++) pResData[i] = Math.Abs(pData[i]);
        }
    }
}
