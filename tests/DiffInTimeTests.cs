/*
 * Tests the time-differenced static baseline solver on baselines built by Program.Line, together
 * with the block least-squares class BLOCKLS. Simulated observations from two stations are solved,
 * and the fixed baseline is compared with the known station difference. Slips are injected into
 * one satellite to check whether its ambiguity span survives. Block results are checked against a
 * single solve of the assembled system, and the extended solve path is checked for the error it
 * reports.
 */
using System;
using System.Collections.Generic;
using Algorithm;
using BaselineExample;
using GPSData;
using PostProcess;
using StaticBaselineSolve;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>The time-differenced solver (006).</summary>
    public class DiffInTimeTests
    {
        [Fact]
        public void SolveStaticLineEndsInAFixedSolution()
        {
            // 121 epochs in L1-only mode; a and b receive the observations of the two stations.
            StaticLine line = Program.Line(StaticSloveMode.L1, 121, out List<EpochObserv> a, out List<EpochObserv> b);
            List<string> messages = new List<string>();
            // The collected messages become the failure text, so a missing fixed result shows what
            // the solver reported.
            line.ProDoc.ProinfoMsg += (s, e) => messages.Add(e.InfoType + ": " + e.Message);
            new StaticSolveAd_DiffInTimeAdNew(line).SolveStaticLine(false, a, b);
            StaticSloveFixedResult result = line.SolveResultManage.GetLastResult() as StaticSloveFixedResult;
            Assert.True(result != null, string.Join("\n", messages));
            Assert.True(line.SolveResultManage.IsSolveCorrect);
            // Each component must lie within 1 cm of the true coordinate difference.
            Assert.InRange(Math.Abs(result.DX - (Program.StationB.x - Program.StationA.x)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DY - (Program.StationB.y - Program.StationA.y)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DZ - (Program.StationB.z - Program.StationA.z)), 0, 0.01);
        }
    
        [Fact]
        public void SlipOnBothFrequenciesOfAGpsSatelliteIsRepaired()
        {
            // SDFixed is neither L1 nor L2, so the slip search checks both frequencies.
            StaticLine line = Program.Line(StaticSloveMode.SDFixed, 121, out List<EpochObserv> a, out List<EpochObserv> b);
            // G05, seen in every epoch and not the reference satellite, slips by two cycles on L1
            // and L2 halfway through.
            const int prn = 5;
            // The jump starts at epoch 60 and persists, as a real cycle slip does.
            for (int k = 60; k < b.Count; k++)
            {
                GpsObsev o = Array.Find(b[k].Gps.GpsObsevN, x => x.Prn == prn);
                o.L1 += 2;
                o.L2 += 2;
            }
            new StaticSolveAd_DiffInTimeAdNew(line).SolveStaticLine(false, a, b);
            StaticSloveFloatResult floatResult = (StaticSloveFloatResult)line.SolveResultManage.StaticResultList.Find(r => r is StaticSloveFloatResult);
            // A repaired slip leaves one span over all 121 epochs, indices 0 to 120, instead of
            // two.
            Assert.Contains(floatResult.AmFloatList, am => am.Prn == prn && am.StartIndex == 0 && am.EndIndex == 120);
            Assert.IsType<StaticSloveFixedResult>(line.SolveResultManage.GetLastResult());

            // In L2 mode the slip threshold follows the L2 residuals, so a jump of 0.3 cycles,
            // which no integer repairs, ends G05's span.
            line = Program.Line(StaticSloveMode.L2, 121, out a, out b);
            // 0.3 cycles is below the 0.7 above which the search rounds and repairs, so the epoch
            // is dropped rather than corrected.
            for (int k = 60; k < b.Count; k++)
                Array.Find(b[k].Gps.GpsObsevN, x => x.Prn == prn).L2 += 0.3;
            new StaticSolveAd_DiffInTimeAdNew(line).SolveStaticLine(false, a, b);
            floatResult = (StaticSloveFloatResult)line.SolveResultManage.StaticResultList.Find(r => r is StaticSloveFloatResult);
            // The span closes at epoch 59, just before the jump.
            Assert.Contains(floatResult.AmFloatList, am => am.Prn == prn && am.StartIndex == 0 && am.EndIndex == 59);
        }

        [Fact]
        public void BlockLeastSquaresMatchesOneSolveOfTheWholeSystem()
        {
            // Two common unknowns; block 0 adds one of its own, block 1 adds two.
            double[,] a0 = { { 1, 2, 1 }, { 0, 1, 1 }, { 3, 1, 0 }, { 1, 1, 2 } };
            // Block 1's rows are four wide: the two common columns and two of its own.
            double[,] a1 = { { 2, 0, 1, 0 }, { 1, 1, 0, 1 }, { 0, 2, 1, 1 }, { 1, 3, 0, 2 }, { 2, 1, 1, 0 } };
            double[] l0 = { 3, 1, 4, 2 }, l1 = { 1, 5, 9, 2, 6 };
            // The assembled system has 9 rows (4 + 5) and 5 unknowns: columns 0 and 1 are common,
            // column 2 belongs to block 0, and columns 3 and 4 belong to block 1.
            Matrix whole = new Matrix(9, 5), l = new Matrix(9, 1);
            for (int r = 0; r < 4; r++)
            {
                whole[r, 0] = a0[r, 0]; whole[r, 1] = a0[r, 1]; whole[r, 2] = a0[r, 2];
                l[r, 0] = l0[r];
            }
            for (int r = 0; r < 5; r++)
            {
                whole[4 + r, 0] = a1[r, 0]; whole[4 + r, 1] = a1[r, 1]; whole[4 + r, 3] = a1[r, 2]; whole[4 + r, 4] = a1[r, 3];
                l[4 + r, 0] = l1[r];
            }
            // The reference answer comes from the normal equations (AᵀA)⁻¹Aᵀl of the whole system.
            Matrix expected = (whole.Transpose() * whole).InvertGaussJordan() * (whole.Transpose() * l);

            Matrix[] n = new Matrix[2], u = new Matrix[2];
            Matrix b0 = Of(a0), b1 = Of(a1);
            // Each block supplies its own normal matrix and right-hand side, built from its local
            // columns.
            n[0] = b0.Transpose() * b0; u[0] = b0.Transpose() * Column(l0);
            n[1] = b1.Transpose() * b1; u[1] = b1.Transpose() * Column(l1);
            Matrix qxx = null;
            BLOCKLS blocks = new BLOCKLS();
            // Block sizes 3 and 4 include the 2 common unknowns, and the result is expected in the
            // same order as the whole system's columns.
            Matrix x = blocks.GetSubResult(n, u, new[] { 3, 4 }, 2, true, ref qxx);
            for (int i = 0; i < 5; i++)
                Assert.Equal(expected[i, 0], x[i, 0], 9);
            // Entry [3,4] is the covariance between block 1's two own unknowns.
            Assert.Equal((whole.Transpose() * whole).InvertGaussJordan()[3, 4], qxx[3, 4], 9);
            // GetRMS is expected to equal lᵀAx̂ for the whole system.
            Assert.Equal((l.Transpose() * whole * expected)[0, 0], blocks.GetRMS(u), 9);
        }

        private static Matrix Of(double[,] v)
        {
            // Copies a 2-D array into a Matrix of the same shape.
            Matrix m = new Matrix(v.GetLength(0), v.GetLength(1));
            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Columns; j++)
                    m[i, j] = v[i, j];
            return m;
        }

        private static Matrix Column(double[] v)
        {
            // Wraps a vector as a single-column Matrix.
            Matrix m = new Matrix(v.Length, 1);
            for (int i = 0; i < v.Length; i++) m[i, 0] = v[i];
            return m;
        }

        [Fact]
        public void NativeEnginePathRunsToTheStandInAndReportsItsAnswer()
        {
            // A 40-epoch L1 line for the extended solve path.
            StaticLine line = Program.Line(StaticSloveMode.L1, 40, out List<EpochObserv> a, out List<EpochObserv> b);
            List<ProcessInfoEventArgs> messages = new List<ProcessInfoEventArgs>();
            line.ProDoc.ProinfoMsg += (s, e) => messages.Add(e);
            // SolveStaticLineEx is expected to end with an error message and leave no result.
            new StaticSolveAd_DiffInTimeAdNew(line).SolveStaticLineEx(false, a, b);
            ProcessInfoEventArgs last = messages[messages.Count - 1];
            Assert.Equal(ProInfoType.Error, last.InfoType);
            Assert.Equal("The baseline engine gave no solution. Baseline processing stopped.", last.Message);
            Assert.False(line.SolveResultManage.IsSolveCorrect);
            // No partial results remain after the failure.
            Assert.Empty(line.SolveResultManage.StaticResultList);
        }
    }
}
