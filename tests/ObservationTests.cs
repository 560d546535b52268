using System;
using System.Globalization;
using System.Linq;
using System.Text;
using BaselineExample;
using GPSData;
using Position;
using TropAndIon;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>The single-point position from one epoch (001).</summary>
    public class ObservationTests
    {
        [Fact]
        public void SinglePointPositionFromOneEpoch()
        {
            SyntheticObservations.LoadConstellation();
            GPStime t = new GPStime(SyntheticObservations.Week, SyntheticObservations.Toe + 600);
            UdObsData ud = new UdObsData(0, new[] { 1, 0, 0, 0, 0, 0 }, TropType.Hopfield);
            ud.GetFromRaw(SyntheticObservations.Epoch(t, Program.StationA, TropType.Hopfield, prn => 0));
            Assert.True(ud.prnAll.Count >= 6);
            ud.UpdateDetailInfo(Program.StationA, 10 * Math.PI / 180);
            Assert.Equal(ud.prnAll.Count, ud.prnForL1L2AboveCutAngle.Count);
            Assert.True(ud.GetSinglePosition(0, out EpochPosResult result));
            // The synthetic code leaves out the relativistic clock term that the solution removes,
            // a few metres.
            SpatialPosition solved = new GeoPosition(result.b, result.l, result.h).ConvertToSpatialPosition();
            Assert.InRange(SpatialPosition.Distance(solved, Program.StationA), 0, 6);

            // The clock-corrected overload keeps a missing code (stored as 0) missing.
            EpochObserv noP2 = SyntheticObservations.Epoch(t, Program.StationA, TropType.Hopfield, prn => 0);
            int first = noP2.Gps.GpsObsevN[0].Prn;
            noP2.Gps.GpsObsevN[0].P2 = 0;
            ud.GetFromRaw(noP2, new EpochPosResult { clk = 5 });
            Assert.Equal(0, ud.CY[first]);
        }

        [Fact]
        public void BeidouOrGalileoAloneOnPreciseOrbitsGivesThePositionAndItsClock()
        {
            // The synthetic constellation written as SP3 orbits of BDS and Galileo satellites,
            // 15 minutes apart around the epoch, observed with a receiver clock 1000 m ahead.
            SyntheticObservations.LoadConstellation();
            StringBuilder sp3 = new StringBuilder("#cP2022  3  9 22 45  0.00000000      12 ORBIT IGS14 HLM  IGS\n");
            for (int k = 0; k < 12; k++)
            {
                DateTime d = new DateTime(2022, 3, 9, 22, 45, 0).AddMinutes(15 * k);
                sp3.AppendFormat("*  {0} {1,2} {2,2} {3,2} {4,2}  0.00000000\n", d.Year, d.Month, d.Day, d.Hour, d.Minute);
                for (int prn = 1; prn <= 24; prn++)
                {
                    Satellite.GetPositionBRDC(new GPStime(d), prn, out SpatialPosition p, out double clk);
                    foreach (string sys in new[] { "C", "E" })
                        sp3.AppendFormat(CultureInfo.InvariantCulture, "P{0}{1:00}{2,14:0.000000}{3,14:0.000000}{4,14:0.000000}{5,14:0.000000}\n",
                            sys, prn, p.x / 1000, p.y / 1000, p.z / 1000, 0.0);
                }
            }
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, sp3.Append("EOF\n").ToString());
            OrbitTests.ClearSp3();
            PreciseSatellite.LoadSp3File(path);

            GPStime t = new GPStime(SyntheticObservations.Week, SyntheticObservations.Toe + 600);
            GpsObsev[] gps = SyntheticObservations.Epoch(t, Program.StationA, TropType.Hopfield, prn => 0).Gps.GpsObsevN;
            EpochObserv epoch = new EpochObserv { EpochTime = t };
            epoch.Cmp = new CmpOneObserv { obsnum = gps.Length, CmpObsevN = gps.Select(o => new CmpObsev { Prn = o.Prn, C1 = o.C1 + 1000, P2 = o.P2 + 1000, L1 = o.L1, L2 = o.L2 }).ToArray() };
            epoch.Gal = new GALOneObserv { obsnum = gps.Length, GALObsevN = gps.Select(o => new GALObsev { Prn = o.Prn, C1 = o.C1 + 1000, C5 = o.P2 + 1000, L1 = o.L1, L5 = o.L2 }).ToArray() };
            foreach (int[] system in new[] { new[] { 0, 0, 1, 0, 0, 0 }, new[] { 0, 0, 0, 1, 0, 0 } })
            {
                UdObsData ud = new UdObsData(1, system, TropType.Hopfield);
                ud.GetFromRaw(epoch);
                Assert.True(ud.GetSinglePosition(0, out EpochPosResult result));
                SpatialPosition solved = new GeoPosition(result.b, result.l, result.h).ConvertToSpatialPosition();
                Assert.InRange(SpatialPosition.Distance(solved, Program.StationA), 0, 6);
                Assert.InRange(result.clk, 994, 1006);
            }
        }
    }
}
