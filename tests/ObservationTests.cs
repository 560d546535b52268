using System;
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
        }
    }
}
