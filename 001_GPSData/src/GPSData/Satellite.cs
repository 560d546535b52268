/*
 * Keeps process-wide static lists of broadcast navigation records, one for GPS and one for QZSS,
 * which the Putin methods fill while replacing any record with the same PRN and reference time.
 * The position methods choose one healthy record for a PRN: either the one nearest the epoch
 * within four hours, or the one with the latest reference time. From that record they evaluate the
 * clock polynomial and the Keplerian broadcast orbit, giving an Earth-fixed position, and accept
 * it only if its geocentric distance lies in a plausible band. The clock methods use the same
 * record choice but compute only the clock term. The flag methods summarise which PRNs have
 * records and their latest reference times. The lists must be loaded before any query.
 */
using System;
using System.Collections.Generic;

namespace GPSData
{
    public class Satellite
    {
        /// <summary>
        /// Assigns a fresh empty list to the static GPS list, so creating any Satellite instance
        /// discards every GPS record stored so far for all callers; the QZSS list is not touched.
        /// </summary>
        public Satellite()
        {
            broadcastEphemeris = new List<NavData>();
        }

        //添加星历
        public static void PutinBroadcastEphemeris(NavData bd)
        {
            // Linear scan for a record with the same PRN and an equal reference time. A match is
            // overwritten in place, so count and order stay the same; otherwise the record is
            // appended. Records for one PRN with different reference times all remain.
            bool isexist = false;
            for (int i = 0; i < broadcastEphemeris.Count; i++)
                if ((broadcastEphemeris[i].referenceTime.Equals(bd.referenceTime)) && (broadcastEphemeris[i].ulPRN == bd.ulPRN))
                {
                    broadcastEphemeris[i] = bd;
                    isexist = true;
                    break;
                }
            if (isexist == false)
            {
                broadcastEphemeris.Add(bd);
            }
        }

        /// <summary>
        /// 添加QZSS导航星历
        /// </summary>
        /// <param name="bd"></param>
        public static void PutinQZSSBroadcastEph(NavData bd)
        {
            // Same replace-or-append rule as the GPS version, applied only to the QZSS list.
            bool isexist = false;
            for (int i = 0; i < QZSSBroadcastEphemeris.Count; i++)
                if ((QZSSBroadcastEphemeris[i].referenceTime.Equals(bd.referenceTime)) && (QZSSBroadcastEphemeris[i].ulPRN == bd.ulPRN))
                {
                    QZSSBroadcastEphemeris[i] = bd;
                    isexist = true;
                    break;
                }
            if (isexist == false)
            {
                QZSSBroadcastEphemeris.Add(bd);
            }
        }

        //通过广播星历计算卫星位置
        public static bool GetPositionBRDC(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk)
        {
            // Outputs are set first so that a failed lookup returns a default position and a zero
            // clock.
            SatePos = new Position.SpatialPosition();
            SateClk = 0;

            int iPosition = 0;
            double diffTime = double.MaxValue;
            // Only records whose PRN matches and whose health flag is exactly 0 take part. Because
            // the comparison is strict, the earliest of several equally close records is kept.
            bool isFinded = false;
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                if ((long)broadcastEphemeris[i].ulPRN == prn && broadcastEphemeris[i].iSatHealth == 0)
                {
                    GPStime temp0 = (GPStime)broadcastEphemeris[i].referenceTime.Clone();
                    double dTime = epochTime - temp0;
                    if (Math.Abs(dTime) < diffTime)
                    {
                        iPosition = i;
                        diffTime = Math.Abs(dTime);
                        isFinded = true;
                    }
                } 
            }
            // Fails when no healthy record exists or the nearest one is more than 4 * 3600 = 14400
            // seconds from the epoch. For example, a record 5 hours away is rejected even if it is
            // the only one.
            if (isFinded == false || diffTime > 4 * 3600)
            {
                return false;
            }
            // Seconds of week are wrapped into ±302400 (half a week). For example, epoch second
            // 1000 and lToc 603000 give -602000, which becomes 2800 after adding 604800.
            double dTclk = epochTime.Second - broadcastEphemeris[iPosition].lToc;
            if (dTclk > 302400) dTclk = dTclk - 604800;
            else if (dTclk < -302400) dTclk = dTclk + 604800;
            // Clock offset is the second-order polynomial af0 + af1·dt + af2·dt² in the wrapped
            // time since lToc.
            SateClk = broadcastEphemeris[iPosition].dAf0 + broadcastEphemeris[iPosition].dAf1 * dTclk + broadcastEphemeris[iPosition].dAf2 * dTclk * dTclk;

            // Orbit time is measured from the record's reference time, not from lToe, and is
            // wrapped across the week boundary in the same way.
            double dT = epochTime.Second - broadcastEphemeris[iPosition].referenceTime.Second;
            if (dT > 302400) dT = dT - 604800;
            else if (dT < -302400) dT = dT + 604800;
            double dSatPrec = broadcastEphemeris[iPosition].dSatPrec;
            // dSqr_A is used squared as the semi-major axis below, so cubing it gives A^1.5 and
            // this is the mean motion sqrt(GM/A³). The broadcast correction dDlta_N is then added.
            double n0 = Math.Sqrt(Constant.GM) / Math.Pow(broadcastEphemeris[iPosition].dSqr_A, 3);
            double n = n0 + broadcastEphemeris[iPosition].dDlta_N;
            double M = broadcastEphemeris[iPosition].dM0 + n * dT;
            double Ek1 = M, Ek = Ek1;
            int iteratTimes = 0;
            // Fixed-point iteration of Kepler's equation E = M + e·sin E, stopping when a step
            // changes E by no more than 1e-13 or after iMaxIterNum passes. For example, with e =
            // 0.01 and M = 1.0 the steps are about 1.00841 and then 1.00846.
            do
            {
                Ek = Ek1;
                Ek1 = M + broadcastEphemeris[iPosition].dE * Math.Sin(Ek);
                iteratTimes++;
            } while (Math.Abs(Ek1 - Ek) > 0.1e-12 && iteratTimes < iMaxIterNum);
            // True anomaly from the eccentric anomaly. Taking sine and cosine separately and using
            // Atan2 keeps the correct quadrant over the full orbit.
            double d0 = 1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek1);
            double sin_v = Math.Sqrt(1 - Math.Pow(broadcastEphemeris[iPosition].dE, 2)) * Math.Sin(Ek1) / d0;
            double cos_v = (Math.Cos(Ek1) - broadcastEphemeris[iPosition].dE) / d0;
            double v = Math.Atan2(sin_v, cos_v);
            // E here holds the argument of latitude (true anomaly plus dW), not the eccentric
            // anomaly. The three harmonic corrections below use twice this angle.
            double E = v + broadcastEphemeris[iPosition].dW;
            double dUk1 = broadcastEphemeris[iPosition].dCuc * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCus * Math.Sin(2 * E);
            double dRk = broadcastEphemeris[iPosition].dCrc * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCrs * Math.Sin(2 * E);
            double dIk = broadcastEphemeris[iPosition].dCic * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCis * Math.Sin(2 * E);
            double uk = E + dUk1;
            // Radius is A·(1 − e·cos Ek) plus its harmonic correction. The inclination adds its
            // correction and the rate dIdot times dT.
            double rk = Math.Pow(broadcastEphemeris[iPosition].dSqr_A, 2) * (1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek1)) + dRk;
            double ik = broadcastEphemeris[iPosition].dI + dIk + broadcastEphemeris[iPosition].dIdot * dT;
            // Position in the orbital plane, before rotation by inclination and node longitude.
            double Xk1 = rk * Math.Cos(uk);
            double Yk1 = rk * Math.Sin(uk);
            double WGS84_OMEGADOTE = Constant.we;
            // Node longitude is advanced by (dOmegaDot − Earth rotation rate)·dT and reduced by
            // Earth rotation over lToe. This makes the rotation below give Earth-fixed rather than
            // inertial coordinates.
            double Lambda_k = broadcastEphemeris[iPosition].dOmega + (broadcastEphemeris[iPosition].dOmegaDot
                 - WGS84_OMEGADOTE) * dT - WGS84_OMEGADOTE * broadcastEphemeris[iPosition].lToe;
            double Xk = Xk1 * Math.Cos(Lambda_k) - Yk1 * Math.Cos(ik) * Math.Sin(Lambda_k);
            double Yk = Xk1 * Math.Sin(Lambda_k) + Yk1 * Math.Cos(ik) * Math.Cos(Lambda_k);
            double Zk = Yk1 * Math.Sin(ik);

            SatePos.x = Xk;
            SatePos.y = Yk;
            SatePos.z = Zk;

            // Plausibility check: the geocentric distance must lie strictly between 1.5e7 and
            // 4.0e7. When it fails, SatePos and SateClk are still filled with the computed values.
            double dR = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);
            if (dR > 1.5e7 && dR < 4.0e7)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same record choice and orbit steps as GetPositionBRDC, but over the QZSS list, with a
        /// wider accepted distance band.
        /// </summary>
        public static bool GetPositionBRDC_QZSS(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk)
        {
            SatePos = new Position.SpatialPosition();
            SateClk = 0;

            int iPosition = 0;
            double diffTime = double.MaxValue;
            bool isFinded = false;
            for (int i = 0; i < QZSSBroadcastEphemeris.Count; i++)
            {
                if ((long)QZSSBroadcastEphemeris[i].ulPRN == prn && QZSSBroadcastEphemeris[i].iSatHealth == 0)
                {
                    GPStime temp0 = (GPStime)QZSSBroadcastEphemeris[i].referenceTime.Clone();
                    double dTime = epochTime - temp0;
                    if (Math.Abs(dTime) < diffTime)
                    {
                        iPosition = i;
                        diffTime = Math.Abs(dTime);
                        isFinded = true;
                    }
                }
            }
            if (isFinded == false || diffTime > 4 * 3600)
            {
                return false;
            }
            double dTclk = epochTime.Second - QZSSBroadcastEphemeris[iPosition].lToc;
            if (dTclk > 302400) dTclk = dTclk - 604800;
            else if (dTclk < -302400) dTclk = dTclk + 604800;
            SateClk = QZSSBroadcastEphemeris[iPosition].dAf0 + QZSSBroadcastEphemeris[iPosition].dAf1 * dTclk + QZSSBroadcastEphemeris[iPosition].dAf2 * dTclk * dTclk;

            double dT = epochTime.Second - QZSSBroadcastEphemeris[iPosition].referenceTime.Second;
            if (dT > 302400) dT = dT - 604800;
            else if (dT < -302400) dT = dT + 604800;
            double dSatPrec = QZSSBroadcastEphemeris[iPosition].dSatPrec;
            double n0 = Math.Sqrt(Constant.GM) / Math.Pow(QZSSBroadcastEphemeris[iPosition].dSqr_A, 3);
            double n = n0 + QZSSBroadcastEphemeris[iPosition].dDlta_N;
            double M = QZSSBroadcastEphemeris[iPosition].dM0 + n * dT;
            double Ek1 = M, Ek = Ek1;
            int iteratTimes = 0;
            do
            {
                Ek = Ek1;
                Ek1 = M + QZSSBroadcastEphemeris[iPosition].dE * Math.Sin(Ek);
                iteratTimes++;
            } while (Math.Abs(Ek1 - Ek) > 0.1e-12 && iteratTimes < iMaxIterNum);
            double d0 = 1 - QZSSBroadcastEphemeris[iPosition].dE * Math.Cos(Ek1);
            double sin_v = Math.Sqrt(1 - Math.Pow(QZSSBroadcastEphemeris[iPosition].dE, 2)) * Math.Sin(Ek1) / d0;
            double cos_v = (Math.Cos(Ek1) - QZSSBroadcastEphemeris[iPosition].dE) / d0;
            double v = Math.Atan2(sin_v, cos_v);
            double E = v + QZSSBroadcastEphemeris[iPosition].dW;
            double dUk1 = QZSSBroadcastEphemeris[iPosition].dCuc * Math.Cos(2 * E) + QZSSBroadcastEphemeris[iPosition].dCus * Math.Sin(2 * E);
            double dRk = QZSSBroadcastEphemeris[iPosition].dCrc * Math.Cos(2 * E) + QZSSBroadcastEphemeris[iPosition].dCrs * Math.Sin(2 * E);
            double dIk = QZSSBroadcastEphemeris[iPosition].dCic * Math.Cos(2 * E) + QZSSBroadcastEphemeris[iPosition].dCis * Math.Sin(2 * E);
            double uk = E + dUk1;
            double rk = Math.Pow(QZSSBroadcastEphemeris[iPosition].dSqr_A, 2) * (1 - QZSSBroadcastEphemeris[iPosition].dE * Math.Cos(Ek1)) + dRk;
            double ik = QZSSBroadcastEphemeris[iPosition].dI + dIk + QZSSBroadcastEphemeris[iPosition].dIdot * dT;
            double Xk1 = rk * Math.Cos(uk);
            double Yk1 = rk * Math.Sin(uk);
            double WGS84_OMEGADOTE = Constant.we;
            double Lambda_k = QZSSBroadcastEphemeris[iPosition].dOmega + (QZSSBroadcastEphemeris[iPosition].dOmegaDot
                 - WGS84_OMEGADOTE) * dT - WGS84_OMEGADOTE * QZSSBroadcastEphemeris[iPosition].lToe;
            double Xk = Xk1 * Math.Cos(Lambda_k) - Yk1 * Math.Cos(ik) * Math.Sin(Lambda_k);
            double Yk = Xk1 * Math.Sin(Lambda_k) + Yk1 * Math.Cos(ik) * Math.Cos(Lambda_k);
            double Zk = Yk1 * Math.Sin(ik);

            SatePos.x = Xk;
            SatePos.y = Yk;
            SatePos.z = Zk;

            double dR = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);
            // The QZSS band is 1.0e7 to 6.0e7, wider than the 1.5e7 to 4.0e7 used for the GPS
            // list.
            if (dR > 1.0e7 && dR < 6.0e7)
                return true;
            else
                return false;
        }

        //通过广播星历计算卫星位置
        static bool GetPositionBRDC_Near(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk,
            out double navtoc, out double  navtk, out double  navaf0, out double relativeclk, out int iode, out GPStime satetime,out int svh, out double tgd)
        {
            // Every extra output is zeroed up front, and satetime is null on every failure path,
            // so callers can test it before use.
            navtoc = 0; navaf0 = 0; navtk = 0; relativeclk = 0; iode = 0; tgd = 0; svh = 0;
            SatePos = new Position.SpatialPosition();
            SateClk = 0;

            int iPosition = 0;
            double diffTime = double.MaxValue;
            bool isFinded = false;
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                if ((long)broadcastEphemeris[i].ulPRN == prn && broadcastEphemeris[i].iSatHealth == 0)
                {
                    GPStime temp0 = (GPStime)broadcastEphemeris[i].referenceTime.Clone();
                    double dTime = epochTime - temp0;
                    if (Math.Abs(dTime) < diffTime)
                    {
                        iPosition = i;
                        diffTime = Math.Abs(dTime);
                        isFinded = true;
                    }
                }
            }
            satetime = null;
            if (isFinded == false || diffTime > 4 * 3600)
            {
                satetime = null;
                return false;
            }
            // Reports which record was used: its reference time and IODE.
            satetime = (GPStime)broadcastEphemeris[iPosition].referenceTime.Clone();
            iode = broadcastEphemeris[iPosition].iIODE;
            
            double dTclk = epochTime.Second - broadcastEphemeris[iPosition].lToc;
            if (dTclk > 302400) dTclk = dTclk - 604800;
            else if (dTclk < -302400) dTclk = dTclk + 604800;
            SateClk = broadcastEphemeris[iPosition].dAf0 + broadcastEphemeris[iPosition].dAf1 * dTclk + broadcastEphemeris[iPosition].dAf2 * dTclk * dTclk;

            double dT = epochTime.Second - broadcastEphemeris[iPosition].referenceTime.Second;
            if (dT > 302400) dT = dT - 604800;
            else if (dT < -302400) dT = dT + 604800;
            double dSatPrec = broadcastEphemeris[iPosition].dSatPrec;
            double n0 = Math.Sqrt(Constant.GM) / Math.Pow(broadcastEphemeris[iPosition].dSqr_A, 3);
            double n = n0 + broadcastEphemeris[iPosition].dDlta_N;
            double M = broadcastEphemeris[iPosition].dM0 + n * dT;
            // Newton iteration on Ek − e·sin Ek − M = 0 with a 1e-14 tolerance. Ek starts at 0, so
            // when M is 0 the loop is skipped and Ek1 stays 0, which is the exact root. The break
            // after iteratTimes exceeds iMaxIterNum allows up to iMaxIterNum + 1 steps.
            double Ek1 = M, Ek = 0;
            int iteratTimes = 0;
            while (Math.Abs(Ek - Ek1) > 0.1e-13)
            {
                Ek = Ek1;
                Ek1 = Ek - (Ek - broadcastEphemeris[iPosition].dE * Math.Sin(Ek) - M) /
                        (1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek));
                iteratTimes++;
                if (iteratTimes > iMaxIterNum) break;
            }
            double d0 = 1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek1);
            double sin_v = Math.Sqrt(1 - Math.Pow(broadcastEphemeris[iPosition].dE, 2)) * Math.Sin(Ek1) / d0;
            double cos_v = (Math.Cos(Ek1) - broadcastEphemeris[iPosition].dE) / d0;
            double v = Math.Atan2(sin_v, cos_v);
            double E = v + broadcastEphemeris[iPosition].dW;
            double dUk1 = broadcastEphemeris[iPosition].dCuc * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCus * Math.Sin(2 * E);
            double dRk = broadcastEphemeris[iPosition].dCrc * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCrs * Math.Sin(2 * E);
            double dIk = broadcastEphemeris[iPosition].dCic * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCis * Math.Sin(2 * E);
            double uk = E + dUk1;
            double rk = Math.Pow(broadcastEphemeris[iPosition].dSqr_A, 2) * (1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek1)) + dRk;
            double ik = broadcastEphemeris[iPosition].dI + dIk + broadcastEphemeris[iPosition].dIdot * dT;
            double Xk1 = rk * Math.Cos(uk);
            double Yk1 = rk * Math.Sin(uk);
            double WGS84_OMEGADOTE = Constant.we;
            double Lambda_k = broadcastEphemeris[iPosition].dOmega + (broadcastEphemeris[iPosition].dOmegaDot
                 - WGS84_OMEGADOTE) * dT - WGS84_OMEGADOTE * broadcastEphemeris[iPosition].lToe;
            double Xk = Xk1 * Math.Cos(Lambda_k) - Yk1 * Math.Cos(ik) * Math.Sin(Lambda_k);
            double Yk = Xk1 * Math.Sin(Lambda_k) + Yk1 * Math.Cos(ik) * Math.Cos(Lambda_k);
            double Zk = Yk1 * Math.Sin(ik);

            SatePos.x = Xk;
            SatePos.y = Yk;
            SatePos.z = Zk;

            //put out
            navtk = dT;
            // navtk (set just above) is the wrapped orbit time dT; navaf0 and navtoc are copied
            // raw so callers can rebuild the clock term themselves.
            navaf0 = broadcastEphemeris[iPosition].dAf0;
            navtoc = broadcastEphemeris[iPosition].lToc;
            // Computes 2·sqrt(GM·A)·e·sin Ek / c² from the final eccentric anomaly. It is returned
            // separately and is not added to SateClk.
            relativeclk = 2 * Math.Sqrt(Constant.GM * broadcastEphemeris[iPosition].dSqr_A * broadcastEphemeris[iPosition].dSqr_A) * broadcastEphemeris[iPosition].dE * Math.Sin(Ek1) / (Constant.C * Constant.C);
            tgd = broadcastEphemeris[iPosition].dTGD;
            svh = broadcastEphemeris[iPosition].iSatHealth;

            // Same distance band as the GPS overload. On failure here, every output, including
            // satetime and iode, is already filled.
            double dR = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);
            if (dR > 1.5e7 && dR < 4.0e7)
                return true;
            else
                return false;
        }

        static bool GetPositionBRDC_New(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk,
            out double navtoc, out double navtk, out double navaf0, out double relativeclk, out int iode, out GPStime satetime, out int svh, out double tgd) 
        {
            navtoc = 0; navaf0 = 0; navtk = 0; relativeclk = 0; iode = 0; tgd = 0; svh = 0;
            SatePos = new Position.SpatialPosition();
            SateClk = 0;

            int iPosition = 0;
            // Starting from GPStime(0, 0), only reference times at or after that value can be
            // selected.
            GPStime lastRef = new GPStime(0, 0);
            bool isFinded = false;
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                if ((long)broadcastEphemeris[i].ulPRN == prn && broadcastEphemeris[i].iSatHealth == 0)
                {
                    GPStime temp0 = (GPStime)broadcastEphemeris[i].referenceTime.Clone();
                    // Picks the healthy record with the latest reference time, whatever its
                    // distance from the epoch. Because the test is >=, a later list entry wins a
                    // tie.
                    if (temp0 >= lastRef)
                    {
                        iPosition = i;
                        lastRef = temp0;
                        isFinded = true;
                    }
                }
            }
            satetime = null;
            // Unlike the nearest-record variant, there is no four-hour age limit; it fails only
            // when the PRN has no healthy record.
            if (isFinded == false)
            {
                return false;
            }
            satetime = lastRef;
            iode = broadcastEphemeris[iPosition].iIODE;

            double dTclk = epochTime.Second - broadcastEphemeris[iPosition].lToc;
            if (dTclk > 302400) dTclk = dTclk - 604800;
            else if (dTclk < -302400) dTclk = dTclk + 604800;
            SateClk = broadcastEphemeris[iPosition].dAf0 + broadcastEphemeris[iPosition].dAf1 * dTclk + broadcastEphemeris[iPosition].dAf2 * dTclk * dTclk;

            double dT = epochTime.Second - broadcastEphemeris[iPosition].referenceTime.Second;
            if (dT > 302400) dT = dT - 604800;
            else if (dT < -302400) dT = dT + 604800;
            double dSatPrec = broadcastEphemeris[iPosition].dSatPrec;
            double n0 = Math.Sqrt(Constant.GM) / Math.Pow(broadcastEphemeris[iPosition].dSqr_A, 3);
            double n = n0 + broadcastEphemeris[iPosition].dDlta_N;
            double M = broadcastEphemeris[iPosition].dM0 + n * dT;
            double Ek1 = M, Ek = 0;
            int iteratTimes = 0;
            int cnt = 0;
            while (Math.Abs(Ek - Ek1) > 0.1e-13)  //修改后为原来的1/10，先前只有0.1e-12
            {
                Ek = Ek1;
                Ek1 = Ek - (Ek - broadcastEphemeris[iPosition].dE * Math.Sin(Ek) - M) /
                        (1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek));
                iteratTimes++;
                if (iteratTimes > iMaxIterNum) break;
                cnt++;
            }
            double d0 = 1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek1);
            double sin_v = Math.Sqrt(1 - Math.Pow(broadcastEphemeris[iPosition].dE, 2)) * Math.Sin(Ek1) / d0;
            double cos_v = (Math.Cos(Ek1) - broadcastEphemeris[iPosition].dE) / d0;
            double v = Math.Atan2(sin_v, cos_v);
            double E = v + broadcastEphemeris[iPosition].dW;
            double dUk1 = broadcastEphemeris[iPosition].dCuc * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCus * Math.Sin(2 * E);
            double dRk = broadcastEphemeris[iPosition].dCrc * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCrs * Math.Sin(2 * E);
            double dIk = broadcastEphemeris[iPosition].dCic * Math.Cos(2 * E) + broadcastEphemeris[iPosition].dCis * Math.Sin(2 * E);
            double uk = E + dUk1;
            double rk = Math.Pow(broadcastEphemeris[iPosition].dSqr_A, 2) * (1 - broadcastEphemeris[iPosition].dE * Math.Cos(Ek1)) + dRk;
            double ik = broadcastEphemeris[iPosition].dI + dIk + broadcastEphemeris[iPosition].dIdot * dT;
            double Xk1 = rk * Math.Cos(uk);
            double Yk1 = rk * Math.Sin(uk);
            double WGS84_OMEGADOTE = Constant.we;
            double Lambda_k = broadcastEphemeris[iPosition].dOmega + (broadcastEphemeris[iPosition].dOmegaDot
                 - WGS84_OMEGADOTE) * dT - WGS84_OMEGADOTE * broadcastEphemeris[iPosition].lToe;
            double Xk = Xk1 * Math.Cos(Lambda_k) - Yk1 * Math.Cos(ik) * Math.Sin(Lambda_k);
            double Yk = Xk1 * Math.Sin(Lambda_k) + Yk1 * Math.Cos(ik) * Math.Cos(Lambda_k);
            double Zk = Yk1 * Math.Sin(ik);

            SatePos.x = Xk;
            SatePos.y = Yk;
            SatePos.z = Zk;

            //put out
            navtk = dT;
            navaf0 = broadcastEphemeris[iPosition].dAf0;
            navtoc = broadcastEphemeris[iPosition].lToc;
            relativeclk = 2 * Math.Sqrt(Constant.GM * broadcastEphemeris[iPosition].dSqr_A * broadcastEphemeris[iPosition].dSqr_A) * broadcastEphemeris[iPosition].dE * Math.Sin(Ek1) / (Constant.C * Constant.C);
            tgd = broadcastEphemeris[iPosition].dTGD;
            svh = broadcastEphemeris[iPosition].iSatHealth;

            double dR = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);
            if (dR > 1.5e7 && dR < 4.0e7)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Public entry point. isUserNewEphermeris false uses the nearest healthy record within
        /// 14400 seconds; true uses the healthy record with the latest reference time, at any age.
        /// </summary>
        public static bool GetPositionBRDC(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk, 
            out double navtoc, out double navtk, out double navaf0, out double relativeclk, out int iode, out GPStime satetime, bool isUserNewEphermeris, out int svh, out double tgd) 
        {
            if (!isUserNewEphermeris)
            {
                return GetPositionBRDC_Near(epochTime, prn, out SatePos, out SateClk, out navtoc, out navtk, out  navaf0, out  relativeclk, out  iode, out satetime, out svh, out tgd);
            }
            else
            {
                return GetPositionBRDC_New(epochTime, prn, out SatePos, out SateClk, out navtoc, out navtk, out  navaf0, out  relativeclk, out  iode, out satetime, out svh, out tgd);
            }
         }

        /// <summary>
        /// Clock-only counterpart of GetPositionBRDC_Near, with the same
        /// nearest-within-14400-seconds selection, week wrap and polynomial.
        /// </summary>
        static bool GetClockBRDC_Near(GPStime epochTime, int prn, out double SateClk)
        {
            SateClk = 0;
            int iPosition = 0;
            double diffTime = double.MaxValue;
            bool isFinded = false;
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                if ((long)broadcastEphemeris[i].ulPRN == prn && broadcastEphemeris[i].iSatHealth == 0)
                {
                    GPStime temp0 = (GPStime)broadcastEphemeris[i].referenceTime.Clone();
                    double dT = epochTime - temp0;
                    if (Math.Abs(dT) < diffTime)
                    {
                        iPosition = i;
                        diffTime = Math.Abs(dT);
                        isFinded = true;
                    }
                }
            }
            if (isFinded == false || diffTime > 4 * 3600)
            {
                return false;
            }
            double dTclk = epochTime.Second - broadcastEphemeris[iPosition].lToc;
            if (dTclk > 302400) dTclk = dTclk - 604800;
            else if (dTclk < -302400) dTclk = dTclk + 604800;
            SateClk = broadcastEphemeris[iPosition].dAf0 + broadcastEphemeris[iPosition].dAf1 * dTclk + broadcastEphemeris[iPosition].dAf2 * dTclk * dTclk;

            return true;
        }
        /// <summary>
        /// Clock-only counterpart of GetPositionBRDC_New: latest healthy reference time, no age
        /// limit.
        /// </summary>
        static bool GetClockBRDC_New(GPStime epochTime, int prn, out double SateClk)
        {
            SateClk = 0;
            int iPosition = 0;
            GPStime lastRef = new GPStime(0, 0);
            bool isFinded = false;
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                if ((long)broadcastEphemeris[i].ulPRN == prn && broadcastEphemeris[i].iSatHealth == 0)
                {
                    GPStime temp0 = (GPStime)broadcastEphemeris[i].referenceTime.Clone();
                    if (temp0 >= lastRef)
                    {
                        iPosition = i;
                        lastRef = temp0;
                        isFinded = true;
                    }
                }
            }
            if (isFinded == false)
            {
                return false;
            }
            double dTclk = epochTime.Second - broadcastEphemeris[iPosition].lToc;
            if (dTclk > 302400) dTclk = dTclk - 604800;
            else if (dTclk < -302400) dTclk = dTclk + 604800;
            SateClk = broadcastEphemeris[iPosition].dAf0 + broadcastEphemeris[iPosition].dAf1 * dTclk + broadcastEphemeris[iPosition].dAf2 * dTclk * dTclk;

            return true;
        }

        /// <summary>
        /// Chooses between the nearest-record and latest-record clock lookups, in the same way as
        /// the long GetPositionBRDC overload.
        /// </summary>
        public static bool GetClockBRDC(GPStime epochTime, int prn, out double SateClk, bool isUserNewEphermeris) 
        {
            if (!isUserNewEphermeris)
            {
                return GetClockBRDC_Near(epochTime, prn, out SateClk);
            }
            else
            {
                return GetClockBRDC_New(epochTime, prn, out SateClk);
            }
        }

        /// <summary>
        /// Returns a 35-slot array indexed by PRN − 1, set to 1 for each PRN that has any record,
        /// healthy or not. A PRN outside 1 to 35, or a RefTime array too short for it, raises
        /// IndexOutOfRangeException. Each RefTime entry is only raised, to the latest record
        /// datetime, and never lowered.
        /// </summary>
        public static int[] GetFlag(ref DateTime[] RefTime)
        {
            int[] flag = new int[35];
            for (int i=0;i<broadcastEphemeris.Count;i++)
            {
				flag[broadcastEphemeris[i].ulPRN - 1] = 1;
                if (RefTime[broadcastEphemeris[i].ulPRN - 1] < broadcastEphemeris[i].referenceTime.datetime)
                {
                    RefTime[broadcastEphemeris[i].ulPRN - 1] = broadcastEphemeris[i].referenceTime.datetime;
                }
            }
            return flag;
        }
        /// <summary>
        /// Like GetFlag, but a PRN's flag ends up set by its last record in list order: 1 if that
        /// record is healthy, −1 if not. For example, an unhealthy PRN 5 record followed by a
        /// healthy one leaves flag[4] = 1. RefTime still takes the latest datetime from all
        /// records, healthy or not.
        /// </summary>
        public static int[] GetFlagEx(ref DateTime[] RefTime)
        {
            int[] flag = new int[35];
            for (int i=0;i<broadcastEphemeris.Count;i++)
            {
                flag[broadcastEphemeris[i].ulPRN - 1] = 1;
                if (broadcastEphemeris[i].iSatHealth != 0)
                {
                    flag[broadcastEphemeris[i].ulPRN - 1] = -1;
                }
                if (RefTime[broadcastEphemeris[i].ulPRN - 1] < broadcastEphemeris[i].referenceTime.datetime)
                {
                    RefTime[broadcastEphemeris[i].ulPRN - 1] = broadcastEphemeris[i].referenceTime.datetime;
                }
            }
            return flag;
        }
        /// <summary>
        /// Shared by every caller and every method here. The GPS list is searched by all the lookup
        /// and flag methods; the QZSS list only by PutinQZSSBroadcastEph and GetPositionBRDC_QZSS.
        /// </summary>
        public static List<NavData> broadcastEphemeris = new List<NavData>();
        public static List<NavData> QZSSBroadcastEphemeris = new List<NavData>();


        /// <summary>
        /// Caps the Kepler iteration in every position method. The fixed-point loops stop after
        /// this many passes; the Newton loops allow one more.
        /// </summary>
        public static int iMaxIterNum = 30;
    }
}
