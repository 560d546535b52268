/*
 * Finds the integer vectors nearest to a float ambiguity vector. Solve factorizes the float
 * covariance, and Reduce applies integer Gauss steps and neighbour swaps that act on L, D and the
 * columns of Z together. The float vector is then moved into that decorrelated space, and Search
 * enumerates integer vectors level by level inside an ellipsoid that shrinks as candidates are
 * found. The best candidates are mapped back through the inverse of Zᵀ from
 * Matrix.InvertGaussJordan. All working arrays are local, so nothing is kept between calls.
 */
using System;

namespace LAMBDA
{
    /// <summary>
    /// Integer least-squares ambiguity search: LDLᵀ factorization of the float covariance,
    /// integer Z-transformation that decorrelates it, and a depth-first search of the shrinking
    /// ellipsoid for the best candidates.
    /// </summary>
    public static class LAMBDA
    {
        /// <summary>
        /// Caps the search iterations; reaching the cap makes Search throw instead of looping on.
        /// </summary>
        private const int LoopMax = 1000000;

        /// <summary>
        /// The ncand integer vectors nearest to the float ambiguities a in the metric of Qa:
        /// afix (n × ncand) holds them column by column, best first, and sqnorm their squared
        /// norms in ascending order. zTrans gets the transformation Z (z = Zᵀa), zIndex the same
        /// as integers. Throws when Qa is not positive definite or the search does not end.
        /// </summary>
        public static void Solve(double[] a, double[,] Qa, int ncand, ref double[,] afix, ref double[] sqnorm,
            ref double[,] zTrans, ref int[,] zIndex)
        {
            int n = a.Length;
            double[,] L = new double[n, n], Z = new double[n, n];
            double[] D = new double[n];
            // Z starts as the identity so that it accumulates every integer column operation
            // Reduce makes.
            for (int i = 0; i < n; i++) Z[i, i] = 1;
            Factorize(n, Qa, L, D);
            Reduce(n, L, D, Z);
            double[] z = new double[n];
            // z[i] sums Z[k,i]·a[k], that is z = Zᵀa.
            for (int i = 0; i < n; i++)
                for (int k = 0; k < n; k++)
                    z[i] += Z[k, i] * a[k];
            double[,] E = new double[n, ncand];
            sqnorm = new double[ncand];
            Search(n, ncand, L, D, z, E, sqnorm);

            // afix = Z⁻ᵀ E; Z is unimodular, so the result is integer.
            Algorithm.Matrix zt = new Algorithm.Matrix(n, n);
            for (int i = 0; i < n; i++)
                for (int k = 0; k < n; k++)
                    zt[i, k] = Z[k, i];
            Algorithm.Matrix inverse = zt.InvertGaussJordan();
            afix = new double[n, ncand];
            for (int c = 0; c < ncand; c++)
                for (int i = 0; i < n; i++)
                {
                    double v = 0;
                    for (int k = 0; k < n; k++)
                        v += inverse[i, k] * E[k, c];
                    // Rounding clears the floating error left by the inversion.
                    afix[i, c] = Math.Round(v);
                }
            // zTrans receives the same array as Z, not a copy.
            zTrans = Z;
            zIndex = new int[n, n];
            for (int i = 0; i < n; i++)
                for (int k = 0; k < n; k++)
                    zIndex[i, k] = (int)Math.Round(Z[i, k]);
        }

        /// <summary>Solve without the transformation outputs.</summary>
        public static void Solve(double[] a, double[,] Qa, int ncand, ref double[,] afix, ref double[] sqnorm)
        {
            double[,] zTrans = null;
            int[,] zIndex = null;
            Solve(a, Qa, ncand, ref afix, ref sqnorm, ref zTrans, ref zIndex);
        }

        /// <summary>Q = Lᵀ·diag(D)·L with L unit lower triangular.</summary>
        private static void Factorize(int n, double[,] Q, double[,] L, double[] D)
        {
            // Works on a clone so Qa is left unchanged, and runs from the last row up. Example: Q
            // = [[4,2],[2,3]] gives D = [8/3, 3] and L[1,0] = 2/3, and Lᵀ·diag(D)·L gives back 4,
            // 2 and 3.
            double[,] A = (double[,])Q.Clone();
            for (int i = n - 1; i >= 0; i--)
            {
                D[i] = A[i, i];
                if (!(D[i] > 0))
                    throw new ArgumentException("Ambiguity covariance is not positive definite.");
                double s = Math.Sqrt(D[i]);
                for (int j = 0; j <= i; j++) A[i, j] /= s;
                for (int j = 0; j <= i - 1; j++)
                    for (int k = 0; k <= j; k++)
                        A[j, k] -= A[i, k] * A[i, j];
                for (int j = 0; j <= i; j++) L[i, j] = A[i, j] / A[i, i];
            }
        }

        /// <summary>Integer Gauss transformations and permutations that decorrelate L and D.</summary>
        private static void Reduce(int n, double[,] L, double[] D, double[,] Z)
        {
            int j = n - 2, k = n - 2;
            while (j >= 0)
            {
                // k holds where the last swap took place; after a swap the scan restarts at n−2
                // but reduces columns again only from k downward.
                if (j <= k)
                    for (int i = j + 1; i < n; i++)
                        Gauss(n, L, Z, i, j);
                // del is the value D[j+1] would take if columns j and j+1 were swapped; the swap
                // happens only when it lowers D[j+1] by more than 1e-6, so ties cause no swap.
                double del = D[j] + L[j + 1, j] * L[j + 1, j] * D[j + 1];
                if (del + 1e-6 < D[j + 1])
                {
                    Permute(n, L, D, j, del, Z);
                    k = j;
                    j = n - 2;
                }
                else
                {
                    j--;
                }
            }
        }

        private static void Gauss(int n, double[,] L, double[,] Z, int i, int j)
        {
            // mu is L[i,j] rounded to the nearest integer. Subtracting mu times column i leaves
            // |L[i,j]| at most one half (1.7 becomes −0.3), and the same integer step on Z keeps Z
            // integer.
            double mu = Math.Floor(L[i, j] + 0.5);
            if (mu == 0) return;
            for (int k = i; k < n; k++) L[k, j] -= mu * L[k, i];
            for (int k = 0; k < n; k++) Z[k, j] -= mu * Z[k, i];
        }

        private static void Permute(int n, double[,] L, double[] D, int j, double del, double[,] Z)
        {
            // Updates D and the affected rows of L so that Lᵀ·diag(D)·L matches the transformed
            // covariance once columns j and j+1 of Z are exchanged.
            double eta = D[j] / del, lam = D[j + 1] * L[j + 1, j] / del;
            D[j] = eta * D[j + 1];
            D[j + 1] = del;
            for (int k = 0; k <= j - 1; k++)
            {
                double a0 = L[j, k], a1 = L[j + 1, k];
                L[j, k] = -L[j + 1, j] * a0 + a1;
                L[j + 1, k] = eta * a0 + lam * a1;
            }
            L[j + 1, j] = lam;
            for (int k = j + 2; k < n; k++) Swap(L, k, j, k, j + 1);
            for (int k = 0; k < n; k++) Swap(Z, k, j, k, j + 1);
        }

        private static void Swap(double[,] m, int r1, int c1, int r2, int c2)
        {
            double t = m[r1, c1];
            m[r1, c1] = m[r2, c2];
            m[r2, c2] = t;
        }

        private static double Sign(double x)
        {
            // Zero counts as negative, so an exactly integral estimate tries the lower neighbour
            // first.
            return x <= 0 ? -1 : 1;
        }

        /// <summary>Depth-first search for the m best integer vectors of the decorrelated problem.</summary>
        private static void Search(int n, int m, double[,] L, double[] D, double[] zs, double[,] zn, double[] s)
        {
            double[,] S = new double[n, n];
            double[] dist = new double[n], zb = new double[n], z = new double[n], step = new double[n];
            // dist holds the partial squared distance of the levels above each level, zb the
            // conditional float estimate, z the integer being tried and step the next offset; the
            // search starts at the last level.
            int nn = 0, imax = 0, k = n - 1;
            double maxdist = double.MaxValue, y;
            zb[k] = zs[k];
            z[k] = Math.Floor(zb[k] + 0.5);
            y = zb[k] - z[k];
            step[k] = Sign(y);
            int c;
            for (c = 0; c < LoopMax; c++)
            {
                // Each level adds y²/D[k] to the distance of the levels above it.
                double newdist = dist[k] + y * y / D[k];
                if (newdist < maxdist)
                {
                    if (k != 0)
                    {
                        dist[--k] = newdist;
                        for (int i = 0; i <= k; i++)
                            S[k, i] = S[k + 1, i] + (z[k + 1] - zb[k + 1]) * L[k + 1, i];
                        zb[k] = zs[k] + S[k, k];
                        z[k] = Math.Floor(zb[k] + 0.5);
                        y = zb[k] - z[k];
                        step[k] = Sign(y);
                    }
                    else
                    {
                        // maxdist stays at double.MaxValue until m candidates are stored, so the
                        // search cannot end before the list is full; imax tracks the worst
                        // candidate stored.
                        if (nn < m)
                        {
                            if (nn == 0 || newdist > s[imax]) imax = nn;
                            for (int i = 0; i < n; i++) zn[i, nn] = z[i];
                            s[nn++] = newdist;
                        }
                        else
                        {
                            if (newdist < s[imax])
                            {
                                for (int i = 0; i < n; i++) zn[i, imax] = z[i];
                                s[imax] = newdist;
                                imax = 0;
                                for (int i = 0; i < m; i++)
                                    if (s[imax] < s[i]) imax = i;
                            }
                            // The ellipsoid shrinks to the worst of the m kept candidates.
                            maxdist = s[imax];
                        }
                        z[0] += step[0];
                        y = zb[0] - z[0];
                        // The zigzag visits integers nearest first: zb = 2.3 tries 2, 3, 1, 4, 0
                        // and so on.
                        step[0] = -step[0] - Sign(step[0]);
                    }
                }
                else
                {
                    // Exceeding maxdist at the top level means no further candidate can be better.
                    if (k == n - 1) break;
                    k++;
                    z[k] += step[k];
                    y = zb[k] - z[k];
                    step[k] = -step[k] - Sign(step[k]);
                }
            }
            if (c >= LoopMax)
                throw new InvalidOperationException("Ambiguity search did not end.");
            // Orders the candidates by ascending squared norm, moving each column of zn along with
            // its value.
            for (int i = 0; i < m - 1; i++)
                for (int j = i + 1; j < m; j++)
                {
                    if (s[i] < s[j]) continue;
                    double t = s[i]; s[i] = s[j]; s[j] = t;
                    for (int r = 0; r < n; r++) Swap(zn, r, i, r, j);
                }
        }
    }
}
