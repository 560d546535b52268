/*
 * Checks the static TropDelay and IonDelay models at a station. The tests cover zenith sizes and
 * growth towards the horizon, Klobuchar values against reference numbers, and Saastamoinen at a
 * set temperature and humidity. Each test sets the atmosphere or ionosphere parameters it relies
 * on. The Klobuchar test restores the default ionosphere parameters even when an assertion fails.
 */
using System;
using Position;
using TropAndIon;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>Tropospheric and ionospheric delays (001).</summary>
    public class DelayTests
    {
        [Fact]
        public void TroposphereAndIonosphereDelaysGrowTowardsTheHorizon()
        {
            TropDelay.SetAtmosphereParameter(20, 1013.25, 50);
            SpatialPosition station = BaselineExample.Program.StationA;
            double hopfield = TropDelay.GetTropDelay(TropType.Hopfield, station, Math.PI / 2);
            double saastamoinen = TropDelay.GetTropDelay(TropType.Saatamoinen, station, Math.PI / 2);
            Assert.InRange(hopfield, 2.3, 2.6);
            Assert.InRange(saastamoinen, 2.3, 2.6);
            // At 10° elevation the Hopfield delay must be 5 to 6 times its zenith value.
            Assert.InRange(TropDelay.GetTropDelay(TropType.Hopfield, station, 10 * Math.PI / 180) / hopfield, 5.0, 6.0);
            // At a height of 12000 m the delay must be exactly zero.
            Assert.Equal(0, TropDelay.GetTropDelay(TropType.Hopfield, new GeoPosition(0.5, 2, 12000).ConvertToSpatialPosition(), 1));

            IonDelay.ReSetIonParameter();
            // Both calls use the same time and azimuth, so only the elevation differs between
            // them.
            double zenith = IonDelay.GetIon(station, 345600 + 6 * 3600, Math.PI / 2, 0);
            double low = IonDelay.GetIon(station, 345600 + 6 * 3600, 15 * Math.PI / 180, 0);
            Assert.InRange(zenith, 0.5, 20);
            Assert.True(low > 1.5 * zenith);
        }

        [Fact]
        public void KlobucharFollowsTheBroadcastModel()
        {
            // 30°N 114°E on the ellipsoid, 14:00 local time; references from the ICD algorithm.
            SpatialPosition station = new GeoPosition(30 * Math.PI / 180, 114 * Math.PI / 180, 0).ConvertToSpatialPosition();
            IonDelay.SetIonParameter(new[] { 1.1176e-08, 7.4506e-09, -5.9605e-08, -5.9605e-08 }, new double[] { 90112, 0, -196610, -65536 });
            try
            {
                double[] elevations = { 10, 30, 60, 90 }, expected = { 12.6196, 8.4795, 5.4416, 4.8721 };
                for (int i = 0; i < 4; i++)
                {
                    double ele = elevations[i] * Math.PI / 180;
                    // 23040 s is 6.4 h of GPS time; 114° east adds 114/15 = 7.6 h, which gives the
                    // 14:00 local time of the references.
                    Assert.Equal(expected[i], IonDelay.GetIon(station, 23040, ele, 0), 3);
                    // Tuesday at the same hour: the time of day, not of week, enters the model.
                    Assert.Equal(expected[i], IonDelay.GetIon(station, 23040 + 2 * 86400, ele, 0), 3);
                }
            }
            finally
            {
                IonDelay.ReSetIonParameter();
            }
        }

        [Fact]
        public void SaastamoinenWaterVapourPressure()
        {
            // 25 °C and 50 % give a vapour pressure of 15.84 hPa; zenith delay at sea level.
            SpatialPosition station = new GeoPosition(30 * Math.PI / 180, 114 * Math.PI / 180, 0).ConvertToSpatialPosition();
            TropDelay.SetAtmosphereParameter(25, 1013.25, 50);
            Assert.Equal(2.4641, TropDelay.GetTropDelay(TropType.Saatamoinen, station, Math.PI / 2), 3);
            // At 30° elevation the delay comes out close to twice the zenith value, since 1/sin
            // 30° = 2.
            Assert.Equal(4.9067, TropDelay.GetTropDelay(TropType.Saatamoinen, station, Math.PI / 6), 3);
        }
    }
}
