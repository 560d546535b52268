using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GPSData;
using Position;
using PostProcess;
using StaticBaselineSolve;
using TropAndIon;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>The static baseline solution (006).</summary>
    public class SolverTests
    {
        public static readonly SpatialPosition StationB = new SpatialPosition(Synthetic.StationA.x + 612.345, Synthetic.StationA.y - 704.321, Synthetic.StationA.z + 398.765);

        /// <summary>A line from A to B with both stations' epochs, 121 epochs 30 s apart.</summary>
        public static StaticLine Line(StaticSloveMode mode, out List<EpochObserv> a, out List<EpochObserv> b, int epochs = 121)
        {
            Synthetic.LoadConstellation();
            IonDelay.ReSetIonParameter();
            TropDelay.SetAtmosphereParameter(20, 1013.25, 50);
            a = new List<EpochObserv>();
            b = new List<EpochObserv>();
            for (int k = 0; k < epochs; k++)
            {
                GPStime t = new GPStime(Synthetic.Week, Synthetic.Toe - 1800 + 30 * k);
                a.Add(Synthetic.Epoch(t, Synthetic.StationA, TropType.Hopfield, prn => 3 * prn - 20));
                b.Add(Synthetic.Epoch(t, StationB, TropType.Hopfield, prn => 7 - 2 * prn));
            }
            StaticLine line = new StaticLine { LineName = "A-B", LineLength = SpatialPosition.Distance(Synthetic.StationA, StationB), EpochInternal = 30 };
            line.SolveConfig.SloveMode = mode;
            foreach (ObsFile file in new[] { line.RefObsfile, line.MovObsfile })
            {
                file.EphInfo.GPSEphemeris = Synthetic.Constellation();
                file.OFileHeader.GPSObsType[5] = 1;
            }
            line.RefObsfile.ObsStation.WGSSpatialPosition = Synthetic.StationA.Clone();
            line.RefObsfile.OFileHeader.ApproxPos = Synthetic.StationA.Clone();
            line.MovObsfile.ObsStation.WGSSpatialPosition = new SpatialPosition(StationB.x + 2.1, StationB.y - 1.7, StationB.z + 2.9);
            line.MovObsfile.OFileHeader.ApproxPos = StationB.Clone();
            return line;
        }

        public static void AssertFixedNearTruth(StaticLine line)
        {
            StaticSloveFixedResult result = line.SolveResultManage.GetLastResult() as StaticSloveFixedResult;
            Assert.NotNull(result);
            Assert.True(line.SolveResultManage.IsSolveCorrect);
            Assert.InRange(result.Ratio, line.SolveConfig.MinRatio, 99);
            Assert.InRange(Math.Abs(result.DX - (StationB.x - Synthetic.StationA.x)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DY - (StationB.y - Synthetic.StationA.y)), 0, 0.01);
            Assert.InRange(Math.Abs(result.DZ - (StationB.z - Synthetic.StationA.z)), 0, 0.01);
        }

        [Fact]
        public void ListPathEndsInAFixedSolution()
        {
            StaticLine line = Line(StaticSloveMode.L1, out List<EpochObserv> a, out List<EpochObserv> b);
            List<string> messages = new List<string>();
            line.ProDoc.ProinfoMsg += (s, e) => messages.Add(e.InfoType + ": " + e.Message);
            new StaticSloveAd(line).SolveStaticLine(false, a, b);
            Assert.True(line.SolveResultManage.IsSolveCorrect, string.Join("\n", messages));
            AssertFixedNearTruth(line);
            Assert.IsType<StaticSloveTriResult>(line.SolveResultManage.StaticResultList[0]);
            Assert.True(line.SolveResultManage.IsEligible);
            ObsStation rover = line.MovObsfile.ObsStation;
            Assert.True(SpatialPosition.Distance(rover.Positions[rover.PosIndex].Item3, StationB) < 0.01);
        }
    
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
        public void StreamFilePathEndsInAFixedSolution()
        {
            StaticLine line = Line(StaticSloveMode.L1, out List<EpochObserv> a, out List<EpochObserv> b);
            line.RefObsfile.FileProjectPath = EpochFile(a);
            line.MovObsfile.FileProjectPath = EpochFile(b);
            new StaticSloveAd(line).SolveStaticLine(false, null, null);
            AssertFixedNearTruth(line);
        }

        [Fact]
        public void IonosphereFreeModeFixesTheWideLaneThenTheIonosphereFreeCombination()
        {
            StaticLine line = Line(StaticSloveMode.IF, out List<EpochObserv> a, out List<EpochObserv> b);
            new StaticSloveAd(line).SolveStaticLine(false, a, b);
            AssertFixedNearTruth(line);
            Assert.NotNull(line.SolveResultManage.GetFixedResult(StaticSloveMode.LWide_Lane));
            Assert.Equal(StaticSloveMode.IF, line.SolveResultManage.GetLastResult().SolveMode);
            Assert.Equal(5, line.SolveResultManage.StaticResultList.Count);
        }

        [Fact]
        public void TooFewCommonEpochsFailsWithoutAResult()
        {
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
            LAMBDA.LAMBDA.Solve(a, q, 2, ref afix, ref sqnorm, ref z, ref p);
            Assert.Equal(new[] { 2.0, 1.0, 3.0, 2.0 }, new[] { afix[0, 0], afix[1, 0], afix[0, 1], afix[1, 1] });
            Assert.Equal(4.70, sqnorm[0], 2);
            Assert.True(sqnorm[0] < sqnorm[1]);
            Assert.Throws<ArgumentException>(() => LAMBDA.LAMBDA.Solve(a, new double[,] { { 1, 2 }, { 2, 1 } }, 2, ref afix, ref sqnorm, ref z, ref p));
        }

        [Fact]
        public void CheckSolveResultNeedsAFixedResultWithEnoughRatio()
        {
            StaticLine line = new StaticLine { LineName = "A-B" };
            line.SolveConfig.MinRatio = 3;
            string msg = "";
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
