using System;
using System.Collections.Generic;
using Algorithm;

namespace PostProcess
{
    /// <summary>
    /// Ambiguity search that judges candidates by the fixed solution they give: the integer
    /// vectors of the float confidence region are each held fixed, the baseline is solved again
    /// from the epoch blocks, and the candidates are ranked by the variance of unit weight.
    /// </summary>
    public static class FaraSearch
    {
        /// <summary>Candidates taken from the float confidence region.</summary>
        private const int Candidates = 10;

        /// <summary>
        /// a and Qa: float ambiguities and their covariance; nFree: degrees of freedom of the
        /// float solution. Per epoch: Llist the observed-minus-computed phase (m), AmIndexlist
        /// the ambiguity of each row (an index into a), WaveLenthlist the wavelength of each
        /// row, Alist the design rows of the three baseline unknowns, so that
        /// L − λ·N = A·dx. twoSet: a holds the L1 set then the L2 set, and the rows index both.
        /// afix gets the best two candidates as columns and sqnorm their variances of unit
        /// weight, best first.
        /// </summary>
        public static void Solve(double[] a, double[,] Qa, int nFree, List<Matrix> Llist, List<int[]> AmIndexlist,
            List<double[]> WaveLenthlist, List<Matrix> Alist, bool twoSet, ref double[,] afix, ref double[] sqnorm)
        {
            int n = a.Length, count = Math.Max(2, Candidates);
            double[,] region = null, z = null;
            double[] norms = null;
            int[,] zi = null;
            LAMBDA.LAMBDA.Solve(a, Qa, count, ref region, ref norms, ref z, ref zi);

            double[] variance = new double[count];
            for (int c = 0; c < count; c++)
                variance[c] = FixedVariance(region, c, Llist, AmIndexlist, WaveLenthlist, Alist) / Math.Max(1, nFree);
            int best = 0, second = 1;
            if (variance[second] < variance[best]) { best = 1; second = 0; }
            for (int c = 2; c < count; c++)
            {
                if (variance[c] < variance[best]) { second = best; best = c; }
                else if (variance[c] < variance[second]) second = c;
            }
            afix = new double[n, 2];
            for (int i = 0; i < n; i++)
            {
                afix[i, 0] = region[i, best];
                afix[i, 1] = region[i, second];
            }
            sqnorm = new double[] { variance[best], variance[second] };
        }

        /// <summary>Sum of squared residuals of the baseline solved with candidate c held fixed.</summary>
        private static double FixedVariance(double[,] candidates, int c, List<Matrix> Llist, List<int[]> AmIndexlist,
            List<double[]> WaveLenthlist, List<Matrix> Alist)
        {
            Matrix N = new Matrix(3, 3), U = new Matrix(3, 1);
            List<Matrix> reduced = new List<Matrix>();
            for (int e = 0; e < Llist.Count; e++)
            {
                Matrix l = new Matrix(Llist[e]);
                for (int r = 0; r < l.Rows; r++)
                {
                    int index = AmIndexlist[e][r];
                    if (index >= 0 && index < candidates.GetLength(0))
                        l[r, 0] -= WaveLenthlist[e][r] * candidates[index, c];
                }
                reduced.Add(l);
                N += Alist[e].Transpose() * Alist[e];
                U += Alist[e].Transpose() * l;
            }
            Matrix dx = N.InvertGaussJordan() * U;
            double sum = 0;
            for (int e = 0; e < reduced.Count; e++)
            {
                Matrix v = reduced[e] - Alist[e] * dx;
                for (int r = 0; r < v.Rows; r++)
                    sum += v[r, 0] * v[r, 0];
            }
            return sum;
        }
    }
}
