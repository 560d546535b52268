/*
 * Tests Matrix: Gauss-Jordan inversion, its failure on singular or empty input, and removal of one
 * row and one column. The helper Of copies a two-dimensional array into a Matrix cell by cell
 * through the indexer.
 */
using System;
using Algorithm;
using Xunit;

namespace GnssSuite.Tests
{
    public class MatrixTests
    {
        private static Matrix Of(double[,] values)
        {
            Matrix m = new Matrix(values.GetLength(0), values.GetLength(1));
            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Columns; j++)
                    m[i, j] = values[i, j];
            return m;
        }

        [Fact]
        public void InverseTimesMatrixIsIdentity()
        {
            // The determinant is −34, and the zero in the first pivot place forces elimination to
            // take another row.
            Matrix a = Of(new double[,] { { 0, 2, 1 }, { 4, 1, 3 }, { 2, 5, 8 } });
            Matrix product = a.InvertGaussJordan() * a;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Assert.Equal(i == j ? 1.0 : 0.0, product[i, j], 12);
        }

        [Fact]
        public void SingularOrEmptyMatrixThrows()
        {
            // The second row is twice the first, so the determinant is 1·4 − 2·2 = 0.
            Assert.ThrowsAny<Exception>(() => Of(new double[,] { { 1, 2 }, { 2, 4 } }).InvertGaussJordan());
            Assert.ThrowsAny<Exception>(() => new Matrix().InvertGaussJordan());
        }

        [Fact]
        public void SubmatrixDropsTheRowAndColumn()
        {
            // Dropping row 1 and column 2 leaves 1 and 2 from the top row and 7 and 8 from the
            // bottom row.
            Matrix s = Of(new double[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 8, 9 } }).Submatrix(1, 2);
            Assert.Equal(2, s.Rows);
            Assert.Equal(2, s.Columns);
            Assert.Equal(new[] { 1.0, 2, 7, 8 }, new[] { s[0, 0], s[0, 1], s[1, 0], s[1, 1] });
        }
    }
}
