/*
 * Tests coordinate conversions: geodetic to Earth-centred XYZ and back on a reference point,
 * degree-minute-second text written and parsed through Coord, and grid coordinates from a datum
 * and a transverse Mercator zone. Expected values are fixed reference numbers, checked to
 * millimetres in metres or to 9 to 12 decimals in radians.
 */
using System;
using Position;
using QUADATIA.CoordLib;
using Xunit;

namespace GnssSuite.Tests
{
    public class PositionTests
    {
        [Fact]
        public void GeodeticToSpatialAndBack()
        {
            GeoPosition geo = new GeoPosition(Math.PI / 4, Math.PI / 3, 100);
            SpatialPosition xyz = geo.ConvertToSpatialPosition();
            // Known WGS84 point: 45°N, 60°E, 100 m.
            Assert.Equal(2258830.795, xyz.x, 3);
            Assert.Equal(3912409.702, xyz.y, 3);
            Assert.Equal(4487419.120, xyz.z, 3);
            GeoPosition back = xyz.ConvertToGeoPosition();
            Assert.Equal(geo.b, back.b, 10);
            Assert.Equal(geo.l, back.l, 10);
            Assert.Equal(geo.h, back.h, 4);

            // A point on the equator, where z is zero.
            GeoPosition equator = new SpatialPosition(6378237, 0, 0).ConvertToGeoPosition();
            Assert.Equal(new[] { 0.0, 0.0, 100.0 }, new[] { equator.b, equator.l, Math.Round(equator.h, 6) });
        }

        [Fact]
        public void AngleTextRoundTripsForLatitudeAndNegativeLongitude()
        {
            double b = 39.6085838 * Math.PI / 180, l = -115.8924884 * Math.PI / 180;
            // The first argument sets seven decimals of seconds, and the last flag picks N/S for
            // latitude in place of E/W.
            string bText = Coord.Radian2DMS(7, b, false, true);
            string lText = Coord.Radian2DMS(7, l, false, false);
            Assert.Equal("39°36'30.9016800\"N", bText);
            Assert.EndsWith("W", lText);
            Assert.Equal(b, Coord.DMSParser(7, bText), 12);
            Assert.Equal(l, Coord.DMSParser(7, lText), 12);
            // The parser also accepts a signed, space-separated form. Four decimals of seconds
            // limit that match to 9 decimals in radians.
            Assert.Equal(l, Coord.DMSParser(7, "-115 53 32.9582"), 9);
        }
    
        [Fact]
        public void GridCoordinatesFromTheDatumAndTransverseMercator()
        {
            QUADATIADatumPar wgs84 = new QUADATIADatumPar();
            QUADATIATempPar zone = new QUADATIATempPar { CentralMeridian = 117 * Math.PI / 180 };
            double x = 0, y = 0, h = 0;
            // References from the Krüger series of the transverse Mercator projection.
            Coord.BLHtoxyh(wgs84, zone, 30 * Math.PI / 180, 117 * Math.PI / 180, 50, ref x, ref y, ref h);
            // On the central meridian the easting is exactly 500000 and the height passes through
            // unchanged.
            Assert.Equal(new[] { 3320113.398, 500000, 50 }, new[] { Math.Round(x, 3), Math.Round(y, 3), Math.Round(h, 3) });
            Coord.BLHtoxyh(wgs84, zone, 45 * Math.PI / 180, 120 * Math.PI / 180, 0, ref x, ref y, ref h);
            Assert.Equal(4989325.235, x, 2);
            Assert.Equal(736540.642, y, 2);
            // A shift of the datum along the vertical moves the height by the shift.
            QUADATIADatumPar shifted = new QUADATIADatumPar { DX = 10 };
            // At latitude and longitude zero the ellipsoid normal lies along X, so DX = 10 raises
            // the height by exactly 10 and leaves x and y at 0 and 500000.
            Coord.BLHtoxyh(shifted, new QUADATIATempPar(), 0, 0, 0, ref x, ref y, ref h);
            Assert.Equal(new[] { 0.0, 500000, 10 }, new[] { Math.Round(x, 6), Math.Round(y, 6), Math.Round(h, 6) });
        }
    }
}
