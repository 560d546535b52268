/*
 * Holds a fixed-size dense matrix in a two-dimensional array and supplies the arithmetic the
 * solvers need. Constructors, transposition, submatrices and the operators each build a new matrix
 * and leave their operands unchanged, while the indexer reads and writes in place. Inversion
 * copies the matrix and eliminates in place with full pivoting. It records each pivot's row and
 * column swap and undoes them in reverse at the end.
 */
using System;

namespace Algorithm
{
    /// <summary>
    /// Dense real matrix used by the position transforms, the single-point solution, the network
    /// adjustment model and the baseline solvers.
    /// </summary>
    [Serializable]
    public class Matrix
    {
        private readonly double[,] data;

        /// <summary>
        /// A 0 × 0 matrix; InvertGaussJordan throws on it.
        /// </summary>
        public Matrix() : this(0, 0)
        {
        }

        /// <summary>A rows × cols matrix filled with zeros.</summary>
        public Matrix(int rows, int cols)
        {
            data = new double[rows, cols];
        }

        /// <summary>An independent copy of m.</summary>
        public Matrix(Matrix m)
        {
            // Cloning a double array copies the values, so later writes to either matrix do not
            // reach the other.
            data = (double[,])m.data.Clone();
        }

        public int Rows
        {
            get { return data.GetLength(0); }
        }

        public int Columns
        {
            get { return data.GetLength(1); }
        }

        public double this[int row, int col]
        {
            get { return data[row, col]; }
            set { data[row, col] = value; }
        }

        public Matrix Transpose()
        {
            Matrix t = new Matrix(Columns, Rows);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    t.data[j, i] = data[i, j];
            return t;
        }

        /// <summary>
        /// The inverse by Gauss-Jordan elimination with full pivoting. Throws when the matrix is
        /// empty, not square or singular.
        /// </summary>
        public Matrix InvertGaussJordan()
        {
            int n = Rows;
            if (n == 0 || n != Columns)
                throw new InvalidOperationException("Matrix must be square and not empty to invert.");
            Matrix inv = new Matrix(this);
            double[,] a = inv.data;
            int[] rowSwap = new int[n];
            int[] colSwap = new int[n];
            // The largest absolute entry sets the singularity threshold, so the test scales with
            // the matrix: with largest = 1e6, any pivot up to 1e-9 counts as zero.
            double largest = 0;
            foreach (double v in data)
                largest = Math.Max(largest, Math.Abs(v));
            for (int k = 0; k < n; k++)
            {
                double pivot = 0;
                // Only rows and columns from k onward are searched, because earlier ones already
                // hold a pivot; an all-zero remainder leaves pivot at 0, which throws below.
                for (int i = k; i < n; i++)
                    for (int j = k; j < n; j++)
                        if (Math.Abs(a[i, j]) > pivot)
                        {
                            pivot = Math.Abs(a[i, j]);
                            rowSwap[k] = i;
                            colSwap[k] = j;
                        }
                if (pivot <= largest * 1e-15 || double.IsNaN(pivot))
                    throw new InvalidOperationException("Matrix is singular.");
                SwapRows(a, k, rowSwap[k]);
                SwapColumns(a, k, colSwap[k]);
                // The inverse is built in the same storage. The pivot cell takes its reciprocal,
                // the rest of row k is divided by the pivot, the other rows are eliminated with
                // it, and column k finally gets −a[i,k]/pivot.
                a[k, k] = 1.0 / a[k, k];
                for (int j = 0; j < n; j++)
                    if (j != k) a[k, j] *= a[k, k];
                for (int i = 0; i < n; i++)
                {
                    if (i == k || a[i, k] == 0) continue;
                    for (int j = 0; j < n; j++)
                        if (j != k) a[i, j] -= a[i, k] * a[k, j];
                }
                // Column k is overwritten only after the elimination loop, because that loop still
                // reads its old values.
                for (int i = 0; i < n; i++)
                    if (i != k) a[i, k] = -a[i, k] * a[k, k];
            }
            // Swaps are undone last pivot first, with roles exchanged: a row swap of the input
            // becomes a column swap of the inverse, and a column swap becomes a row swap.
            for (int k = n - 1; k >= 0; k--)
            {
                SwapColumns(a, k, rowSwap[k]);
                SwapRows(a, k, colSwap[k]);
            }
            return inv;
        }

        /// <summary>A copy with the given row and the given column removed.</summary>
        public Matrix Submatrix(int row, int col)
        {
            // row and col must be indices inside the matrix; the result has one row and one column
            // fewer.
            Matrix s = new Matrix(Rows - 1, Columns - 1);
            for (int i = 0, si = 0; i < Rows; i++)
            {
                if (i == row) continue;
                for (int j = 0, sj = 0; j < Columns; j++)
                {
                    if (j == col) continue;
                    s.data[si, sj++] = data[i, j];
                }
                si++;
            }
            return s;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            if (a.Columns != b.Rows)
                throw new ArgumentException("Matrix sizes do not agree for multiplication.");
            Matrix c = new Matrix(a.Rows, b.Columns);
            for (int i = 0; i < a.Rows; i++)
                for (int k = 0; k < a.Columns; k++)
                {
                    double aik = a.data[i, k];
                    // The i-k-j order reads rows of b contiguously and lets a zero entry of a skip
                    // a whole row of work without changing the result.
                    if (aik == 0) continue;
                    for (int j = 0; j < b.Columns; j++)
                        c.data[i, j] += aik * b.data[k, j];
                }
            return c;
        }

        public static Matrix operator *(Matrix a, double k)
        {
            Matrix c = new Matrix(a);
            for (int i = 0; i < a.Rows; i++)
                for (int j = 0; j < a.Columns; j++)
                    c.data[i, j] *= k;
            return c;
        }

        public static Matrix operator +(Matrix a, Matrix b)
        {
            return Combine(a, b, 1);
        }

        public static Matrix operator -(Matrix a, Matrix b)
        {
            return Combine(a, b, -1);
        }

        private static Matrix Combine(Matrix a, Matrix b, double sign)
        {
            if (a.Rows != b.Rows || a.Columns != b.Columns)
                throw new ArgumentException("Matrix sizes do not agree.");
            // The result starts as a copy of a and sign × b is added to it, so + and − share one
            // loop.
            Matrix c = new Matrix(a);
            for (int i = 0; i < a.Rows; i++)
                for (int j = 0; j < a.Columns; j++)
                    c.data[i, j] += sign * b.data[i, j];
            return c;
        }

        private static void SwapRows(double[,] a, int r1, int r2)
        {
            // A recorded swap can equal the current index when the pivot is already in place.
            if (r1 == r2) return;
            for (int j = 0; j < a.GetLength(1); j++)
            {
                double t = a[r1, j]; a[r1, j] = a[r2, j]; a[r2, j] = t;
            }
        }

        private static void SwapColumns(double[,] a, int c1, int c2)
        {
            if (c1 == c2) return;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                double t = a[i, c1]; a[i, c1] = a[i, c2]; a[i, c2] = t;
            }
        }
    }
}
