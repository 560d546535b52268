/*
 * Runs the static baseline solver end to end on simulated observations of two stations built by
 * Program.Line, and checks the results against the known baseline. The list path, quick mode,
 * epochs read from files, ionosphere-free mode and a too-short session each go through
 * StaticSloveAd.SolveStaticLine, which fills the line's SolveResultManage. Separate tests check
 * the LAMBDA integer search on a small case and the eligibility rule of CheckSolveResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GPSData;
using Position;
using PostProcess;
using BaselineExample;
using StaticBaselineSolve;
using TropAndIon;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>The static baseline solution (006).</summary>
    public class SolverTests
    {
        private static readonly SpatialPosition StationA = Program.StationA, StationB = Program.StationB;

        private static StaticLine Line(StaticSloveMode mode, out List<EpochObserv> a, out List<EpochObserv> b, int epochs = 121)
        {
            return Program.Line(mode, epochs, out a, out b);
        }

        /// <summary>
        /// A solution passes when the last result is fixed, its ratio lies between MinRatio and 99,
        /// and each baseline component is within 1 cm of StationB minus StationA.
        /// </summary>
        private static void AssertFixedNearTruth(StaticLine line)
        {
            StaticSloveFixedResult result = line.SolveResultManage.GetLastResult() as StaticSloveFixedResult;
            Assert.NotNull(result);
            Assert.True(line.SolveResultManage.IsSolveCorrect);
            Assert.InRange(result.Ratio, line.SolveConfig.MinRatio, 99);
            Assert.InRange(Math.Abs(result.DX - (StationB.x - StationA.x)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DY - (StationB.y - StationA.y)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DZ - (StationB.z - StationA.z)), 0, 0.01);
        }

        [Fact]
        public void ListPathEndsInAFixedSolution()
        {
            StaticLine line = Line(StaticSloveMode.L1, out List<EpochObserv> a, out List<EpochObserv> b);
            List<string> messages = new List<string>();
            // The messages are collected so that a failed solve shows the solver's log in the
            // assertion text.
            line.ProDoc.ProinfoMsg += (s, e) => messages.Add(e.InfoType + ": " + e.Message);
            new StaticSloveAd(line).SolveStaticLine(false, a, b);
            Assert.True(line.SolveResultManage.IsSolveCorrect, string.Join("\n", messages));
            AssertFixedNearTruth(line);
            // The first stored result is a StaticSloveTriResult, and the last is the fixed one.
            Assert.IsType<StaticSloveTriResult>(line.SolveResultManage.StaticResultList[0]);
            Assert.True(line.SolveResultManage.IsEligible);
            ObsStation rover = line.MovObsfile.ObsStation;
            // Solving also moves the rover's current position to within 1 cm of StationB.
            Assert.True(SpatialPosition.Distance(rover.Positions[rover.PosIndex].Item3, StationB) < 0.01);
        }
    
        /// <summary>
        /// Writes the layout the solver reads when it is given no lists: a leading double, the
        /// epoch count, then each epoch serialized separately.
        /// </summary>
        private static string EpochFile(List<EpochObserv> epochs)
        {
            string path = Path.GetTempFileName();
            using (FileStream stream = File.Create(path))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, 30.0);
                formatter.Serialize(stream, epochs.Count);
                foreach (EpochObserv epoch in epochs)
                    formatter.Serialize(stream, epoch);
            }
            return path;
        }

        [Fact]
        public void QuickModeEndsInAFixedSolution()
        {
            // A ratio no search reaches makes quick mode run the candidate search after LAMBDA.
            StaticLine line = Line(StaticSloveMode.L1, out List<EpochObserv> a, out List<EpochObserv> b);
            // The result still falls within 1 cm, but because the ratio is under 1000 the line is
            // marked not eligible.
            line.SolveConfig.MinRatio = 1000;
            new StaticSloveAd(line).SolveStaticLine(true, a, b);
            StaticSloveFixedResult result = (StaticSloveFixedResult)line.SolveResultManage.GetLastResult();
            Assert.InRange(Math.Abs(result.DX - (StationB.x - StationA.x)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DZ - (StationB.z - StationA.z)), 0, 0.01);
            Assert.False(line.SolveResultManage.IsEligible);
        }

        [Fact]
        public void StreamFilePathEndsInAFixedSolution()
        {
            StaticLine line = Line(StaticSloveMode.L1, out List<EpochObserv> a, out List<EpochObserv> b);
            line.RefObsfile.FileProjectPath = EpochFile(a);
            line.MovObsfile.FileProjectPath = EpochFile(b);
            // With null lists, the solver reads both stations' epochs from FileProjectPath.
            new StaticSloveAd(line).SolveStaticLine(false, null, null);
            AssertFixedNearTruth(line);
        }

        [Fact]
        public void IonosphereFreeModeFixesTheWideLaneThenTheIonosphereFreeCombination()
        {
            StaticLine line = Line(StaticSloveMode.IF, out List<EpochObserv> a, out List<EpochObserv> b);
            new StaticSloveAd(line).SolveStaticLine(false, a, b);
            AssertFixedNearTruth(line);
            // Five results are stored: a wide-lane fixed result is among them and the
            // ionosphere-free result is last.
            Assert.NotNull(line.SolveResultManage.GetFixedResult(StaticSloveMode.LWide_Lane));
            Assert.Equal(StaticSloveMode.IF, line.SolveResultManage.GetLastResult().SolveMode);
            Assert.Equal(5, line.SolveResultManage.StaticResultList.Count);
        }

        [Fact]
        public void TooFewCommonEpochsFailsWithoutAResult()
        {
            // Ten epochs are too few, so no result is stored and the last message is an error that
            // gives the reason.
            StaticLine line = Line(StaticSloveMode.L1, out List<EpochObserv> a, out List<EpochObserv> b, 10);
            List<ProcessInfoEventArgs> messages = new List<ProcessInfoEventArgs>();
            line.ProDoc.ProinfoMsg += (s, e) => messages.Add(e);
            new StaticSloveAd(line).SolveStaticLine(false, a, b);
            Assert.False(line.SolveResultManage.IsSolveCorrect);
            Assert.Empty(line.SolveResultManage.StaticResultList);
            ProcessInfoEventArgs last = messages[messages.Count - 1];
            Assert.Equal(ProInfoType.Error, last.InfoType);
            Assert.Equal("Solve failed: too few common epochs", last.Message);
        }

        [Fact]
        public void LambdaFindsTheNearestIntegersInTheCovarianceMetric()
        {
            // Strongly correlated pair: plain rounding gives (3, 1); in the metric (2, 1) is
            // nearest and (3, 2) next.
            double[] a = { 2.6, 1.3 };
            double[,] q = { { 1.0, 0.99 }, { 0.99, 1.0 } };
            double[,] afix = null, z = null;
            double[] sqnorm = null;
            int[,] p = null;
            // In the metric of q's inverse (determinant 0.0199), (2,1) has d = (0.6, 0.3) and
            // (0.36 + 0.09 − 2·0.99·0.18)/0.0199 ≈ 4.70. (3,2) gives 0.0956/0.0199 ≈ 4.80, and
            // (3,1) about 24.5. The columns of afix hold the candidates in order of sqnorm.
            LAMBDA.LAMBDA.Solve(a, q, 2, ref afix, ref sqnorm, ref z, ref p);
            Assert.Equal(new[] { 2.0, 1.0, 3.0, 2.0 }, new[] { afix[0, 0], afix[1, 0], afix[0, 1], afix[1, 1] });
            Assert.Equal(4.70, sqnorm[0], 2);
            Assert.True(sqnorm[0] < sqnorm[1]);
            // This q has determinant −3, so it is not a covariance matrix, and Solve rejects it
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => LAMBDA.LAMBDA.Solve(a, new double[,] { { 1, 2 }, { 2, 1 } }, 2, ref afix, ref sqnorm, ref z, ref p));
        }

        [Fact]
        public void CheckSolveResultNeedsAFixedResultWithEnoughRatio()
        {
            StaticLine line = new StaticLine { LineName = "A-B" };
            line.SolveConfig.MinRatio = 3;
            string msg = "";
            // Results are appended one at a time. After a float result, and then a fixed one with
            // ratio 2.5 below MinRatio 3, the line is not eligible and msg names that ratio. A
            // fixed result with ratio 12 then makes it eligible.
            line.SolveResultManage.StaticResultList.Add(new StaticSloveFloatResult { SolveMode = StaticSloveMode.L1 });
            line.CheckSolveResult(ref msg);
            Assert.False(line.SolveResultManage.IsEligible);
            line.SolveResultManage.StaticResultList.Add(new StaticSloveFixedResult { SolveMode = StaticSloveMode.L1, Ratio = 2.5 });
            line.CheckSolveResult(ref msg);
            Assert.False(line.SolveResultManage.IsEligible);
            Assert.Contains("ratio 2.5", msg);
            line.SolveResultManage.StaticResultList.Add(new StaticSloveFixedResult { SolveMode = StaticSloveMode.L1, Ratio = 12 });
            line.CheckSolveResult(ref msg);
            Assert.True(line.SolveResultManage.IsEligible);
        }
    }
}
