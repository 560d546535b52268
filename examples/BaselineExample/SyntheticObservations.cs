using System;
using System.Collections.Generic;
using GPSData;
using Position;
using TropAndIon;

namespace BaselineExample
{
    /// <summary>
    /// Dual-frequency GPS observations made with the library's own models: a 24-satellite
    /// broadcast constellation, orbits from Satellite, delays from TropDelay and IonDelay.
    /// </summary>
    public static class SyntheticObservations
    {
        public const int Week = 2200;
        public const double Toe = 345600;
        private static Random noise = new Random(1);

        public static List<NavData> Constellation()
        {
            List<NavData> list = new List<NavData>();
            for (int plane = 0; plane < 6; plane++)
                for (int slot = 0; slot < 4; slot++)
                    list.Add(new NavData
                    {
                        referenceTime = new GPStime(Week, Toe),
                        lToe = Toe,
                        lToc = Toe,
                        ulPRN = (ulong)(plane * 4 + slot + 1),
                        dSqr_A = 5153.7,
                        dE = 0.005,
                        dI = 55 * Math.PI / 180,
                        dOmega = plane * Math.PI / 3,
                        dOmegaDot = -8e-9,
                        dM0 = slot * Math.PI / 2 + plane * Math.PI / 12,
                        dW = 0.3,
                    });
            return list;
        }

        /// <summary>Loads the constellation into Satellite and resets the delay models and the noise.</summary>
        public static void LoadConstellation()
        {
            noise = new Random(1);
            new Satellite();
            foreach (NavData nav in Constellation())
                Satellite.PutinBroadcastEphemeris(nav);
            IonDelay.ReSetIonParameter();
            TropDelay.SetAtmosphereParameter(20, 1013.25, 50);
        }

        /// <summary>
        /// One epoch at a station, satellites above 10°: code C1 = ρ+T+I and P2 = ρ+T+γI, phase
        /// L1 = (ρ+T−I)/λ1 + N and L2 = (ρ+T−γI)/λ2 + 2N, where ρ is the range to the satellite
        /// at transmit time turned with the earth during the travel, and N = ambiguity(prn);
        /// plus white noise of 0.3 m on code and 2 mm on phase.
        /// </summary>
        public static EpochObserv Epoch(GPStime t, SpatialPosition station, TropType trop, Func<int, int> ambiguity)
        {
            double gamma = Math.Pow(Constant.F1 / Constant.F2, 2);
            List<GpsObsev> obs = new List<GpsObsev>();
            for (int prn = 1; prn <= 24; prn++)
            {
                double tau = 0.075, dis = 0;
                SpatialPosition sat = null;
                for (int k = 0; k < 5; k++)
                {
                    Satellite.GetPositionBRDC(t - tau, prn, out sat, out double clk);
                    dis = SpatialPosition.Distance(sat, station);
                    tau = dis / Constant.C;
                }
                double w = Constant.we * tau;
                SpatialPosition rot = new SpatialPosition(Math.Cos(w) * sat.x + Math.Sin(w) * sat.y,
                    -Math.Sin(w) * sat.x + Math.Cos(w) * sat.y, sat.z);
                PlanePosition enu = rot.ConvertToZxdp(station);
                double ele = Math.Atan(enu.u / Math.Sqrt(enu.n * enu.n + enu.e * enu.e));
                if (ele < 10 * Math.PI / 180)
                    continue;
                double rho = SpatialPosition.Distance(rot, station);
                double T = TropDelay.GetTropDelay(trop, station, ele);
                double I = IonDelay.GetIon(station, t.Second, ele, Constant.GetAziRad(enu.n, enu.e));
                int n = ambiguity(prn);
                obs.Add(new GpsObsev
                {
                    Prn = (short)prn,
                    C1 = rho + T + I + Gauss(0.3),
                    P2 = rho + T + gamma * I + Gauss(0.3),
                    L1 = (rho + T - I + Gauss(0.002)) / Constant.B1 + n,
                    L2 = (rho + T - gamma * I + Gauss(0.002)) / Constant.B2 + 2 * n,
                    S1 = 45,
                    S2 = 40,
                });
            }
            EpochObserv epoch = new EpochObserv { EpochTime = t };
            epoch.Gps = new Observ { Gpstime = t, GpsObsevN = obs.ToArray(), obsnum = obs.Count };
            return epoch;
        }

        private static double Gauss(double sigma)
        {
            return sigma * Math.Sqrt(-2 * Math.Log(1 - noise.NextDouble())) * Math.Cos(2 * Math.PI * noise.NextDouble());
        }
    }
}
