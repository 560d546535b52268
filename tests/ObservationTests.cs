using System;
using BaselineExample;
using GPSData;
using Position;
using TropAndIon;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>Delays and the single-point position from one epoch (001).</summary>
    public class ObservationTests
    {
        [Fact]
        public void TroposphereAndIonosphereDelaysGrowTowardsTheHorizon()
        {
            TropDelay.SetAtmosphereParameter(20, 1013.25, 50);
            SpatialPosition station = Program.StationA;
            double hopfield = TropDelay.GetTropDelay(TropType.Hopfield, station, Math.PI / 2);
            double saastamoinen = TropDelay.GetTropDelay(TropType.Saatamoinen, station, Math.PI / 2);
            Assert.InRange(hopfield, 2.3, 2.6);
            Assert.InRange(saastamoinen, 2.3, 2.6);
            Assert.InRange(TropDelay.GetTropDelay(TropType.Hopfield, station, 10 * Math.PI / 180) / hopfield, 5.0, 6.0);
            Assert.Equal(0, TropDelay.GetTropDelay(TropType.Hopfield, new GeoPosition(0.5, 2, 12000).ConvertToSpatialPosition(), 1));

            IonDelay.ReSetIonParameter();
            double zenith = IonDelay.GetIon(station, 345600 + 6 * 3600, Math.PI / 2, 0);
            double low = IonDelay.GetIon(station, 345600 + 6 * 3600, 15 * Math.PI / 180, 0);
            Assert.InRange(zenith, 0.5, 20);
            Assert.True(low > 1.5 * zenith);
        }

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
        }
    }
}
