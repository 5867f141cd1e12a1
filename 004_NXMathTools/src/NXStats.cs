/*
 * Computes basic statistics and extremes over double arrays: sample variance and standard
 * deviation built on Mean, and maxima and minima that can also report where they were found. The
 * magnitude helpers copy the input through getAbsolute and search the copy, so the caller's array
 * is not modified.
 */
using System;

namespace NXMathTools
{
    public class NXStats
    {
        public NXStats() : base() { }

        /// <summary>
        /// Divides by n - 1, so 1, 2, 3 gives 2 / 2 = 1. A single element gives 0 / 0 = NaN.
        /// </summary>
        public double Var(double[] pData)
        {
            double mean = Mean(pData);
            double sum = 0;
            for (int i = 0; i < pData.Length; i++)
                sum += Math.Pow((pData[i] - mean), 2);
            return sum / (pData.Length - 1);
        }

        public double Std(double[] pData)
        {
            double var = Var(pData);

            return Math.Sqrt(var);

        }

        public double Mean(double[] pData)
        {
            return Mean(pData, 0, pData.Length - 1);
        }

        /// <summary>
        /// _from and _to are both inclusive, so the count is _to - _from + 1.
        /// </summary>
        public double Mean(double[] pData, int _from, int _to)
        {
            double ret = 0;
            long n = (_to - _from) + 1;
            for (int i = _from; i <= _to; i++)
            {
                ret += pData[i];
            }
            return ret / n;
        }

        private double[] getAbsolute(double[] data)
        {
            double[] tempdata = new double[data.Length];
            for (int i = 0; i < tempdata.Length; i++)
                tempdata[i] = Math.Abs(data[i]);
            return tempdata;
        }

        public double MaxAbs(double[] data)
        {
            int idx = 0;
            return Max(getAbsolute(data), ref idx);
        }

        /// <summary>
        /// Returns the signed entry with the smallest magnitude, whereas MaxAbs returns a
        /// magnitude. Here {-0.5, 2} gives -0.5, while MaxAbs of {-3, 2} gives 3.
        /// </summary>
        public double MinAbs(double[] data)
        {
            int idx = 0;
            Min(getAbsolute(data), ref idx);
            return data[idx];
        }

        /// <summary>
        /// Scales by the largest magnitude so every entry lands in [-1, 1]; an all-zero array gives
        /// NaN entries.
        /// </summary>
        public void GetUnitArray(double[] data, ref double[] unitArray)
        {
            double max = MaxAbs(data);
            unitArray = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                unitArray[i] = data[i] / max;
            }
        }

        public double MaxAbs(double[] data, ref int itemIdx)
        {
            double[] tempdata = getAbsolute(data);
            return Max(tempdata, ref itemIdx);
        }

        public double Max(double[] data)
        {
            int index = 0;
            return Max(data, ref index);
        }

        /// <summary>
        /// Stop is inclusive, and ties keep the first index because the comparison is strict.
        /// </summary>
        public double Max(int Start, int Stop, double[] data, out int index)
        {
            int n = data.Length;

            index = Start;
            double mx = data[Start];
            for (int i = Start + 1; i <= Stop; i++)
                if (mx < data[i])
                {
                    mx = data[i];
                    index = i;
                }

            return mx;
        }

        /// <summary>
        /// An empty array returns 0 and leaves index as passed.
        /// </summary>
        public double Max(double[] data, ref int index)
        {
            if (data.Length == 0)
                return 0.0;

            int n = data.Length;

            index = 0;
            double mx = data[0];
            for (int i = 1; i < n; i++)
                if (mx < data[i])
                {
                    mx = data[i];
                    index = i;
                }
            return mx;
        }

        public double Min(double[] data)
        {
            int index = 0;
            return Min(data, ref index);
        }

        /// <summary>
        /// Unlike Max, an empty array throws IndexOutOfRangeException at data[0].
        /// </summary>
        public double Min(double[] data, ref int index)
        {
            index = 0;
            int n = data.Length;

            double min = data[0];
            for (int i = 1; i < n; i++)
                if (min > data[i])
                {
                    min = data[i];
                    index = i;
                }

            return min;
        }

        /// <summary>
        /// Stop is exclusive here.
        /// </summary>
        public double Min(int Start, int Stop, double[] data, out int index)
        {
            index = Start;
            double min = data[Start];
            for (int i = Start; i < Stop; i++)
                if (min > data[i])
                {
                    min = data[i];
                    index = i;
                }
            return min;
        }

        public int Max(int[] data)
        {
            return 1;
        }
    }
}
