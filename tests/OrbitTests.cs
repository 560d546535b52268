/*
 * Checks broadcast orbits for GPS, BDS, Galileo and GLONASS against a closed-form circular orbit
 * or simple motion bounds. It also covers loading and interpolating SP3 precise orbits, GPS time
 * arithmetic with leap seconds, and several constants and statistics. Ephemeris and SP3 stores are
 * static, so each test empties or rebuilds them before loading its own data. ClearSp3 is internal
 * so the observation tests can reset the SP3 lists the same way.
 */
using System;
using GPSData;
using Position;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>Broadcast and precise orbits, time and constants (001).</summary>
    public class OrbitTests
    {
        /// <summary>Closed-form earth-fixed position on a circular orbit (e = 0, ω = 0).</summary>
        private static SpatialPosition Circular(double sqrtA, double i, double omega0, double m0,
            double toe, double tk, double gm, double we)
        {
            // With e = 0 and ω = 0 the argument of latitude equals the mean anomaly M0 + n·tk,
            // where n = √(GM/a³). For sqrtA 5153.7, a ≈ 26,560,624 m and n ≈ 1.4585e-4 rad/s, so u
            // advances about 0.2625 rad over 1800 s.
            double a = sqrtA * sqrtA, u = m0 + Math.Sqrt(gm / (a * a * a)) * tk;
            // The node longitude is Ω0 − ωe·(tk + toe). No ΩDot is passed, so the node moves only
            // with the earth's rotation.
            double node = omega0 - we * tk - we * toe;
            double x = a * Math.Cos(u), y = a * Math.Sin(u);
            // Rotates the in-plane point by the inclination and then by the node longitude into
            // earth-fixed axes.
            return new SpatialPosition(x * Math.Cos(node) - y * Math.Cos(i) * Math.Sin(node),
                x * Math.Sin(node) + y * Math.Cos(i) * Math.Cos(node), y * Math.Sin(i));
        }

        private static void Near(SpatialPosition expected, SpatialPosition actual, double metres)
        {
            // The failure message carries the actual distance, so a miss shows by how much.
            Assert.True(SpatialPosition.Distance(expected, actual) < metres,
                "off by " + SpatialPosition.Distance(expected, actual) + " m");
        }

        [Fact]
        public void BroadcastPositionAndClockForEachSystem()
        {
            // 345600 s is four days into the week. The position is asked for 1800 s after toe.
            double toe = 345600, i = 55 * Math.PI / 180;
            GPStime t = new GPStime(2200, toe + 1800);

            new Satellite();
            Satellite.PutinBroadcastEphemeris(new NavData { referenceTime = new GPStime(2200, toe), lToe = toe, lToc = toe,
                ulPRN = 5, dSqr_A = 5153.7, dI = i, dOmega = 1.0, dM0 = 0.5, dAf0 = 1e-4, dAf1 = 1e-11 });
            // With e = 0 the relativistic clock term is zero, so the clock is only af0 + af1·tk =
            // 1e-4 + 1.8e-8.
            Assert.True(Satellite.GetPositionBRDC(t, 5, out SpatialPosition gps, out double gpsClk));
            Near(Circular(5153.7, i, 1.0, 0.5, toe, 1800, 3.986005e14, 7.2921151467e-5), gps, 0.01);
            Assert.Equal(1e-4 + 1e-11 * 1800, gpsClk, 15);
            // No record was put in for PRN 6, so the call must return false.
            Assert.False(Satellite.GetPositionBRDC(t, 6, out gps, out gpsClk));

            // BDS time is GPS time less 14 s; the record's own epoch gives tk = 0.
            new CmpSatellite();
            CmpSatellite.PutinBroadcastEphemeris(new CMPNav { referenceTime = new GPStime(2200, toe), lToe = toe, lToc = toe,
                ulPRN = 10, dSqr_A = 5282.6, dI = i, dOmega = 2.0, dM0 = 1.0 });
            Assert.True(CmpSatellite.GetPositionBRDC(new GPStime(2200, toe + 14), 10, out SpatialPosition bds, out double bdsClk));
            // The expected orbit is built with the BDS values of GM and earth rotation rather than
            // the GPS ones.
            Near(Circular(5282.6, i, 2.0, 1.0, toe, 0, 3.986004418e14, 7.292115e-5), bds, 0.01);

            // The Galileo case uses the BDS GM value with the GPS rotation rate.
            GalSatellite.BrdcEphemeris.Clear();
            GalSatellite.AppendEphemeris(new GALNav { referenceTime = new GPStime(2200, toe), lToe = toe, lToc = toe,
                ulPRN = 11, dSqr_A = 5440.6, dI = i, dOmega = 3.0, dM0 = 2.0 });
            Assert.True(GalSatellite.GetPositionBRDC(t, 11, out SpatialPosition gal, out double galClk));
            Near(Circular(5440.6, i, 3.0, 2.0, toe, 1800, 3.986004418e14, 7.2921151467e-5), gal, 0.01);

            // GLONASS: the state vector in km is integrated in PZ-90; the orbit stays near its
            // radius and the clock is TauN + GammaN·tk.
            GloSatellite.EphemerisLists.Clear();
            GloSatellite.AppendEphemeris(new GLONav { prn = 3, referenceTime = new GPStime(2200, toe), leapseconds = 18,
                x = 25510, y = 0, z = 0, u = 0, v = -0.1771, w = 3.5767, TauN = 2e-5, GammaN = 1e-12, channel = 5 });
            // 18 is added so that tk comes to 900 s after the record's time.
            Assert.True(GloSatellite.GetGloSatPosInPZ90(3, new GPStime(2200, toe + 18 + 900), out SpatialPosition glo, out double gloClk, out short channel));
            double radius = Math.Sqrt(glo.x * glo.x + glo.y * glo.y + glo.z * glo.z);
            Assert.InRange(radius, 25400e3, 25620e3);
            // z starts at 0 with w = 3.5767 km/s, so after 900 s it is near 3.5767·900 ≈ 3219 km,
            // inside the 3000–3300 km window.
            Assert.InRange(glo.z, 3000e3, 3300e3);
            Assert.Equal(2e-5 + 1e-12 * 900, gloClk, 15);
            Assert.Equal(5, channel);
        }

        /// <summary>
        /// Builds an SP3 text whose values change linearly with the epoch index k. G01 is at (15000
        /// + 10k, −20000 + 5k, 5000 − k) km with clock 100.5 + 0.001k µs, and C01 is added on
        /// request. The optional bad line goes after the sixth epoch (k = 5).
        /// </summary>
        private static string Sp3(int epochs, string badLineAfterEpoch = null, bool withBds = false)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("#cP2020  1  1  0  0  0.00000000      12 ORBIT IGS14 HLM  IGS\n");
            for (int k = 0; k < epochs; k++)
            {
                int minutes = 15 * k;
                // Epoch k sits 15k minutes after midnight, split into hour and minute fields.
                sb.AppendFormat("*  2020  1  1 {0,2} {1,2}  0.00000000\n", minutes / 60, minutes % 60);
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "PG01{0,14:0.000000}{1,14:0.000000}{2,14:0.000000}{3,14:0.000000}\n",
                    15000 + 10 * k, -20000 + 5 * k, 5000 - k, 100.5 + 0.001 * k);
                if (withBds)
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "PC01{0,14:0.000000}{1,14:0.000000}{2,14:0.000000}{3,14:0.000000}\n",
                        -32000 + 10 * k, 27000 + 5 * k, 1000 - k, 50.5);
                if (k == 5 && badLineAfterEpoch != null)
                    sb.Append(badLineAfterEpoch);
            }
            return sb.Append("EOF\n").ToString();
        }

        internal static void ClearSp3()
        {
            // Each of the four SP3 lists (x, y, z, clock) is replaced with an empty one.
            PreciseSatellite.xlist = new SP3List();
            PreciseSatellite.ylist = new SP3List();
            PreciseSatellite.zlist = new SP3List();
            PreciseSatellite.clist = new SP3List();
        }

        [Fact]
        public void PreciseOrbitInterpolatesBetweenSp3Epochs()
        {
            ClearSp3();
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, Sp3(12));
            PreciseSatellite.LoadSp3File(path);
            // 01:22:30 is 82.5 minutes, or k = 5.5, halfway between two epochs. Because the data
            // are linear, interpolation gives exactly x = 15055 km, y = −19972.5 km, z = 4994.5 km
            // and clock 100.5055 µs.
            GPStime t = new GPStime(new DateTime(2020, 1, 1, 1, 22, 30));
            Assert.True(PreciseSatellite.GetPrecisePositionAndClk(t, 1, out SpatialPosition pos, out double clk));
            Assert.Equal(15055000, pos.x, 3);
            Assert.Equal(-19972500, pos.y, 3);
            Assert.Equal(4994500, pos.z, 3);
            Assert.Equal(1.005055e-4, clk, 12);
            // Only G01 was written, so PRN 2 has no orbit.
            Assert.False(PreciseSatellite.GetPrecisePositionAndClk(t, 2, out pos, out clk));
        }

        [Fact]
        public void BadSp3LineStopsTheLoadWithoutAWindow()
        {
            ClearSp3();
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, Sp3(12, "\n"));
            PreciseSatellite.LoadSp3File(path);
            // Only the six epochs before the empty line are kept: too few for the interpolation.
            Assert.Equal(6, PreciseSatellite.xlist.datas[1].Count);
            // The epoch asked for lies at the edge of the six kept epochs.
            Assert.False(PreciseSatellite.GetPrecisePositionAndClk(new GPStime(new DateTime(2020, 1, 1, 1, 22, 30)), 1, out SpatialPosition pos, out double clk));
        }

        [Fact]
        public void GpsTimeAndLeapSeconds()
        {
            GPStime t = new GPStime(new DateTime(2020, 1, 1, 0, 0, 30));
            // Midnight of 2020-01-01 is 3 days into week 2086, so the seconds are 3·86400 + 30 =
            // 259230. No leap seconds are added.
            Assert.Equal(2086, t.Week);
            Assert.Equal(259230, t.Second, 6);
            Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 30), t.datetime);
            // Two-digit years: below 80 are 20xx, 80 to 99 are 19xx.
            Assert.Equal(t.ToString(), new GPStime(20, 1, 1, 0, 0, 30).ToString());
            Assert.Equal(new GPStime(new DateTime(1999, 12, 31, 12, 0, 0)).ToString(), new GPStime(99, 12, 31, 12, 0, 0).ToString());
            // Subtracting two GPStime values gives seconds: 90 − 30 = 60.
            Assert.Equal(60, (t + 90) - (t + 30), 9);
            // 604790 + 20 = 604810 s, which passes the 604800 s in a week. The week moves to 2087
            // and 10 s remain.
            GPStime wrapped = new GPStime(2086, 604790) + 20;
            Assert.Equal(2087, wrapped.Week);
            Assert.Equal(10, wrapped.Second, 9);
            int leap = 0;
            // A return of 1 means an offset was found, and it is written through the ref argument.
            Assert.Equal(1, Constant.GetLeapSecond(t, ref leap));
            Assert.Equal(18, leap);
            leap = -1;
            // For 1981-01-01 the return is 0 and the ref argument keeps its previous value of −1.
            Assert.Equal(0, Constant.GetLeapSecond(new GPStime(new DateTime(1981, 1, 1)), ref leap));
            Assert.Equal(-1, leap);

            // Each offset holds from 00:00 of the day it takes effect, not the day before.
            foreach (var (day, expected) in new[] { (new DateTime(1997, 6, 30, 18, 0, 0), 11), (new DateTime(2016, 12, 31, 12, 0, 0), 17), (new DateTime(2017, 1, 1), 18) })
            {
                // The offset for 1997-06-30 is 11 and for 2016-12-31 it is 17. From 2017-01-01 it
                // is 18.
                Assert.Equal(1, Constant.GetLeapSecond(new GPStime(day), ref leap));
                Assert.Equal(expected, leap);
            }
        }
    
        [Fact]
        public void OrbitAndConstantRules()
        {
            // BDS orbits use the BDS gravitational constant away from the ephemeris epoch too.
            double toe = 345600, i = 55 * Math.PI / 180;
            new CmpSatellite();
            CmpSatellite.PutinBroadcastEphemeris(new CMPNav { referenceTime = new GPStime(2200, toe), lToe = toe, lToc = toe,
                ulPRN = 10, dSqr_A = 5282.6, dI = i, dOmega = 2.0, dM0 = 1.0 });
            // Adding 14 s for BDS time and 1800 s more gives tk = 1800, so the BDS GM now acts
            // over a real time span.
            Assert.True(CmpSatellite.GetPositionBRDC(new GPStime(2200, toe + 14 + 1800), 10, out SpatialPosition bds, out double clk));
            Near(Circular(5282.6, i, 2.0, 1.0, toe, 1800, 3.986004418e14, 7.292115e-5), bds, 0.01);

            // A BDS GEO satellite turns with the BDS earth rotation in both broadcast overloads.
            CmpSatellite.PutinBroadcastEphemeris(new CMPNav { referenceTime = new GPStime(2200, toe), lToe = toe, lToc = toe,
                ulPRN = 4, dSqr_A = 6493.4, dI = 0.05, dOmega = 2.0, dM0 = 1.0 });
            // tk = 2400 for the GEO record of PRN 4.
            GPStime geoTime = new GPStime(2200, toe + 14 + 2400);
            Assert.True(CmpSatellite.GetPositionBRDC(geoTime, 4, out SpatialPosition geo, out clk));
            Assert.True(CmpSatellite.GetPositionBRDC(geoTime, 4, out SpatialPosition geoNear, out clk, out double toc, out double tk,
                out double af0, out double relative, out int iode, out GPStime satTime, false, out int health));
            // The two overloads must agree to within 1 mm.
            Near(geoNear, geo, 0.001);

            // Antipodal GLONASS slots share a channel: slot 17 with slot 21.
            Assert.Equal(4, Constant.GetGloChannel(17));
            Assert.Equal(Constant.GetGloChannel(21), Constant.GetGloChannel(17));

            // Transverse Mercator point scale at 60°N, 6° from the central meridian.
            double e2 = Constant.ee / (1 - Constant.ee);
            // Latitude is π/3 (60°) and longitude π/30 (6°) from a central meridian of 0. Roughly
            // 0.9996·(1 + (Δλ·cos φ)²/2) = 0.9996 × 1.00137 ≈ 1.00097, and higher-order terms give
            // the rest.
            Assert.Equal(1.0009703474, Constant.GetUTMSacleFactor(new GeoPosition(Math.PI / 3, Math.PI / 30, 0), e2, 0), 8);

            // Student t with 5 degrees of freedom: P(T < -2.015) = 0.05, and the median is 0.
            double density = 0;
            // The ref argument receives the density while the return value is the cumulative
            // probability.
            Assert.Equal(0.05, Constant.t(5, -2.015048, ref density), 5);
            Assert.Equal(0, Constant.re_t(5, 0.5));

            // Both GetSatSys overloads give QZSS for 172-180.
            int svId = 0;
            // Both the system code and the satellite number come out as 4 for 175.
            Assert.Equal(4, Constant.GetSatSys(175, ref svId));
            Assert.Equal(4, svId);

            // With precise orbits a BDS satellite gets its own orbit, not the GPS one of the same number.
            ClearSp3();
            string path = System.IO.Path.GetTempFileName();
            // This file also holds C01, so a BDS satellite numbered 1 has its own SP3 orbit.
            System.IO.File.WriteAllText(path, Sp3(12, null, true));
            PreciseSatellite.LoadSp3File(path);
            UdObsData ud = new UdObsData(1, new[] { 0, 0, 1, 0, 0, 0 }, TropAndIon.TropType.Hopfield);
            EpochObserv epoch = new EpochObserv { EpochTime = new GPStime(new DateTime(2020, 1, 1, 1, 22, 30)) };
            epoch.Cmp = new CmpOneObserv { obsnum = 1, CmpObsevN = new[] { new CmpObsev { Prn = 1, C1 = 2.2e7, L1 = 1.1e8 } } };
            ud.GetFromRaw(epoch);
            // The station is at latitude 0.5 rad and longitude 2.0 rad, with a cut-off angle of 0.
            ud.UpdateDetailInfo(new GeoPosition(0.5, 2.0, 0).ConvertToSpatialPosition(), 0);
            // At k = 5.5, C01 interpolates to (−31945, 27027.5, 994.5) km, far from G01's
            // position. The 5 km bound separates the two orbits.
            Assert.InRange(SpatialPosition.Distance(ud.SatePos[68], new SpatialPosition(-31945000, 27027500, 994500)), 0, 5000);
        }
    }
}
