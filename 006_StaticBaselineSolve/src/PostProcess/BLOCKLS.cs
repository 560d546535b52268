using Algorithm;

namespace PostProcess
{
    /// <summary>
    /// Least squares of normal equations given per block (period) that share their first
    /// unknowns: block i holds the common unknowns followed by its own.
    /// </summary>
    public class BLOCKLS
    {
        private Matrix x;
        private int[] dims;
        private int common;

        /// <summary>
        /// Solves N·x = U for all blocks at once. x is ordered as the common unknowns, then each
        /// block's own unknowns in block order; blockDims gives each block's size, the common
        /// unknowns included. With
        /// withCofactor, Qxx gets the cofactor matrix N⁻¹ of all unknowns. Throws when the
        /// combined normal matrix is singular.
        /// </summary>
        public Matrix GetSubResult(Matrix[] N, Matrix[] U, int[] blockDims, int nCommon, bool withCofactor, ref Matrix Qxx)
        {
            int total = nCommon;
            foreach (int d in blockDims) total += d - nCommon;
            Matrix normal = new Matrix(total, total), right = new Matrix(total, 1);
            for (int b = 0, offset = nCommon; b < N.Length; offset += blockDims[b] - nCommon, b++)
            {
                int size = blockDims[b];
                for (int i = 0; i < size; i++)
                {
                    int gi = i < nCommon ? i : offset + i - nCommon;
                    right[gi, 0] += U[b][i, 0];
                    for (int j = 0; j < size; j++)
                        normal[gi, j < nCommon ? j : offset + j - nCommon] += N[b][i, j];
                }
            }
            Matrix q = normal.InvertGaussJordan();
            x = q * right;
            dims = blockDims;
            common = nCommon;
            if (withCofactor)
                Qxx = q;
            return x;
        }

        /// <summary>Σ over blocks of Wᵀ·x, with x the last solution read per block.</summary>
        public double GetRMS(Matrix[] W)
        {
            double sum = 0;
            for (int b = 0, offset = common; b < W.Length; offset += dims[b] - common, b++)
                for (int i = 0; i < W[b].Rows; i++)
                    sum += W[b][i, 0] * x[i < common ? i : offset + i - common, 0];
            return sum;
        }
    }
}
