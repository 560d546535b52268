/*
 * Holds one process-wide list of broadcast ephemeris records in the static broadcastEphemeris
 * field, and turns a record into a satellite clock offset and position for a requested time and
 * PRN. PutinBroadcastEphemeris overwrites an entry that has an equal reference time and the same
 * PRN instead of adding another. Constructing an instance empties the shared list. Each lookup
 * shifts the epoch by 14 and picks one record for the PRN, either the nearest in time or the
 * latest. It then evaluates the clock polynomial and the Keplerian orbit with its harmonic
 * corrections. GetFlag and GetFlagEx report which PRNs are loaded and their newest reference
 * times.
 */
using System;
using System.Collections.Generic;
using TropAndIon;

namespace GPSData
{
    public class CmpSatellite
    {
        /// <summary>
        /// Shared by every method and every instance. Only the constructor removes entries, so the
        /// list keeps growing as new (reference time, PRN) pairs arrive.
        /// </summary>
        public static List<CMPNav> broadcastEphemeris = new List<CMPNav>();
        public CmpSatellite()
        {
            // Replaces the static list, so records stored before this instance was created are no
            // longer seen by any static lookup.
            broadcastEphemeris = new List<CMPNav>();
        }

        /// <summary>
        /// Inserts or overwrites one record. A linear scan looks for the first entry with an equal
        /// referenceTime and the same ulPRN and replaces it in place; if none is found, the record
        /// is appended. Storing the same pair twice through this method therefore leaves one entry,
        /// and the cost grows linearly with the list.
        /// </summary>
        public static void PutinBroadcastEphemeris(CMPNav bd)
        {
            bool bAdd = false;
            for (int i = 0; i < broadcastEphemeris.Count; ++i)
            {
                if (broadcastEphemeris[i].referenceTime.Equals(bd.referenceTime) && broadcastEphemeris[i].ulPRN == bd.ulPRN)

                {
                    broadcastEphemeris[i] = bd;
                    bAdd = true;
                    break;
                }
            }
            if (!bAdd)
            {
                broadcastEphemeris.Add(bd);
            }
        }

        /// <summary>
        /// Simplest lookup. It chooses the record whose reference time is nearest the shifted epoch
        /// and computes clock offset and position from it. It returns false when no record
        /// qualifies or when the nearest one is more than 14400 away.
        /// </summary>
        public static bool GetPositionBRDC(GPStime gt, int prn, out Position.SpatialPosition SatePos, out double SateClk)
        {
            // All later time arithmetic uses this shifted copy, not gt. The shift of 14 goes
            // through GPStime's subtraction operator and applies to the record search and to both
            // the clock and orbit evaluations.
            GPStime ReferenceTime = gt - 14;

            // Outputs are assigned before any early return, so a false result leaves a default
            // position and a zero clock.
            SatePos = new Position.SpatialPosition();
            SateClk = 0;
            #region 在广播星历中寻找最佳时间对应的星历

            int p = 0;
            double delta = double.MaxValue;
            bool bfound = false;
            int n;

            for (n = 0; n < broadcastEphemeris.Count; n++)
            {
                if ((long)broadcastEphemeris[n].ulPRN == prn)
                {
                    // Health filter: PRNs 18 and above are accepted whatever iSatHealth holds,
                    // while lower PRNs need iSatHealth 0. The Near and New variants below require
                    // health 0 for every PRN.
                    if ((prn>= 18) || (broadcastEphemeris[n].iSatHealth == 0))
                    {
                        GPStime ephemeristime = broadcastEphemeris[n].referenceTime.Clone();
                        double dtEP = ReferenceTime - ephemeristime;
                        // Strict less-than keeps the earlier list entry when two records are
                        // equally distant. For example, records 600 before and 600 after the epoch
                        // resolve to whichever was stored first.
                        if (Math.Abs(dtEP) < delta)
                        {
                            p = n;
                            delta = Math.Abs(dtEP);
                            bfound = true;
                        }
                    }
                }
            }
            #endregion
            if (!bfound) return false;                        //品质文件中无该颗卫星
            if (delta > 14400) return false;                  //符合条件的星历超过4小时

            //计算卫星时钟改正数
            double tk, mk, corr, Ek, fk, sk, uk, rk, ik, xk, yk, Omegak, Xk, Yk, Zk, cosEk, sinEk, vk;

            // Clock time: the seconds of the shifted epoch minus the record's lToc.
            tk = ReferenceTime.Second - broadcastEphemeris[p].lToc;
            // Folds tk into roughly ±302400, half of a 604800-second week, so a week rollover
            // between epoch and reference does not produce a huge offset. For example, Second 1000
            // with lToc 604000 gives −603000, which becomes 1800.
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            // Second-order clock polynomial in tk. With dAf0 = 1e-4, dAf1 = 1e-11, dAf2 = 0 and tk
            // = 3600 it yields 1.00036e-4, in whatever units the coefficients carry.
            SateClk = broadcastEphemeris[p].dAf0 + broadcastEphemeris[p].dAf1 * tk + broadcastEphemeris[p].dAf2 * tk * tk;

            //计算卫星位置
            tk = ReferenceTime.Second - broadcastEphemeris[p].referenceTime.Second;
            // Orbit time is measured from the record's referenceTime rather than from lToc, and
            // gets the same week fold.
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            double v, w, n0, n1, e0, su, si, omega;//, sato

            v = broadcastEphemeris[p].dSatPrec;

            // Mean motion comes from Constant.GM_BD and dSqr_A cubed, corrected by dDlta_N; mk is
            // the mean anomaly advanced from dM0 by tk.
            n0 = Math.Sqrt(Constant.GM_BD) / Math.Pow(broadcastEphemeris[p].dSqr_A, 3);
            n1 = n0 + broadcastEphemeris[p].dDlta_N;
            mk = broadcastEphemeris[p].dM0 + n1 * tk;
            e0 = mk;
            // Fixed-point iteration of Kepler's equation E = M + e·sin E. It starts at E = M and
            // stops once two successive values differ by at most 1e-13. It converges for
            // eccentricity below 1, more slowly as eccentricity grows.
            do
            {
                corr = e0;
                e0 = mk + broadcastEphemeris[p].dE * Math.Sin(corr);
            }
            while (Math.Abs(e0 - corr) > 1e-13);
            // vk is 1 − e·cos E. Dividing by it turns E into the sine and cosine of the true
            // anomaly, and Atan2 places fk in the correct quadrant over the full −π..π range.
            vk = 1 - broadcastEphemeris[p].dE * Math.Cos(e0);
            sinEk = Math.Sqrt(1 - Math.Pow(broadcastEphemeris[p].dE, 2)) * Math.Sin(e0) / vk;
            cosEk = (Math.Cos(e0) - broadcastEphemeris[p].dE) / vk;
            fk = Math.Atan2(sinEk, cosEk);
            su = fk + broadcastEphemeris[p].dW;
            // Second-harmonic corrections, evaluated at twice su. si is added to the angle uk, sk
            // to the radius rk, and omega to the inclination ik.
            si = broadcastEphemeris[p].dCuc * Math.Cos(2 * su) + broadcastEphemeris[p].dCus * Math.Sin(2 * su);
            sk = broadcastEphemeris[p].dCrc * Math.Cos(2 * su) + broadcastEphemeris[p].dCrs * Math.Sin(2 * su);
            omega = broadcastEphemeris[p].dCic * Math.Cos(2 * su) + broadcastEphemeris[p].dCis * Math.Sin(2 * su);
            //计算矫正后的变量值
            uk = su + si;
            // The radius is dSqr_A squared times (1 − e·cos E), plus its correction. The
            // inclination also drifts linearly by dIdot·tk.
            rk = Math.Pow(broadcastEphemeris[p].dSqr_A, 2) * (1 - broadcastEphemeris[p].dE * Math.Cos(e0)) + sk;
            ik = broadcastEphemeris[p].dI + omega + broadcastEphemeris[p].dIdot * tk;
            //计算轨道平面坐标
            xk = rk * Math.Cos(uk);
            yk = rk * Math.Sin(uk);

            //地球参考框架
            if (prn >= 6)
            {
                // PRNs 6 and up: the node longitude subtracts Constant.we_BD both times tk and
                // times lToe. The orbital-plane point is then rotated directly into the output
                // frame.
                Omegak = broadcastEphemeris[p].dOmega + (broadcastEphemeris[p].dOmegaDot - Constant.we_BD) * tk - Constant.we_BD * broadcastEphemeris[p].lToe;
                Xk = xk * Math.Cos(Omegak) - yk * Math.Cos(ik) * Math.Sin(Omegak);
                Yk = xk * Math.Sin(Omegak) + yk * Math.Cos(ik) * Math.Cos(Omegak);
                Zk = yk * Math.Sin(ik);
                SatePos.x = Xk;
                SatePos.y = Yk;
                SatePos.z = Zk;
            }
            else
            {
                // PRNs 1 to 5: unlike the branch above, the node longitude leaves out the we_BD·tk
                // term. That rotation is applied afterwards, together with a fixed tilt.
                Omegak = broadcastEphemeris[p].dOmega + broadcastEphemeris[p].dOmegaDot * tk - Constant.we_BD * broadcastEphemeris[p].lToe;
                Xk = xk * Math.Cos(Omegak) - yk * Math.Cos(ik) * Math.Sin(Omegak);
                Yk = xk * Math.Sin(Omegak) + yk * Math.Cos(ik) * Math.Cos(Omegak);
                Zk = yk * Math.Sin(ik);
                double eomega = Constant.we_BD * tk;
                double tta = -5 * Math.PI / 180; //[-5度]*bpi
                // A tilt of tta about the X axis followed by a rotation through eomega about Z,
                // written out as one matrix product. The same PRN split and rotation appear in all
                // three position methods, so a change must be made in each.
                double Xk1 = Xk * Math.Cos(eomega) + Yk * Math.Cos(tta) * Math.Sin(eomega) + Zk * Math.Sin(eomega) * Math.Sin(tta);
                double Yk1 = -Xk * Math.Sin(eomega) + Yk * Math.Cos(tta) * Math.Cos(eomega) + Zk * Math.Cos(eomega) * Math.Sin(tta);
                double Zk1 = -Yk * Math.Sin(tta) + Zk * Math.Cos(tta);
                SatePos.x = Xk1;
                SatePos.y = Yk1;
                SatePos.z = Zk1;
            }


            double r = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);

            return true;
        }

        /// <summary>
        /// Nearest-record variant behind the public dispatcher. It uses the same search and window
        /// as the simpler GetPositionBRDC, but every PRN must have iSatHealth 0 and Kepler's
        /// equation is solved by Newton steps. Extra outputs expose the chosen record's lToc, dAf0,
        /// iIODE, referenceTime and health, the orbit tk, and an e·sin E clock term.
        /// </summary>
        private static bool GetPositionBRDC_Near(GPStime gt, int prn,
        out Position.SpatialPosition SatePos, out double SateClk,
        out double navtoc, out double navtk, out double navaf0, out double relativeclk,
        out int iode, out GPStime satetime, out int svh)
        {
            GPStime ReferenceTime = gt - 14;
            navtoc = 0;
            navaf0 = 0;
            navtk = 0;
            relativeclk = 0;
            iode = 0;
            svh = 0;
            SatePos = new Position.SpatialPosition();
            SateClk = 0;
            #region 在广播星历中寻找最佳时间对应的星历
            int p = 0;
            double delta = double.MaxValue;
            bool bfound = false;
            int n;

            for (n = 0; n < broadcastEphemeris.Count; n++)
            {
                if ((long)broadcastEphemeris[n].ulPRN == prn && broadcastEphemeris[n].iSatHealth == 0)
                {

                    GPStime ephemeristime = broadcastEphemeris[n].referenceTime.Clone();
                    double dtEP = ReferenceTime - ephemeristime;
                    if (Math.Abs(dtEP) < delta)
                    {
                        p = n;
                        delta = Math.Abs(dtEP);
                        bfound = true;
                    }
                }
            }
            #endregion
            // satetime is null on every false return, so callers must check the result before
            // using it.
            satetime = null;
            // The same window as the simpler lookup, written as 3600·4 = 14400.
            if (!bfound || delta > 3600.0 * 4) //4小时
            {
                return false;                        //品质文件中无该颗卫星或符合条件的星历超过4小时
            }
            satetime = broadcastEphemeris[p].referenceTime.Clone();
            iode = broadcastEphemeris[p].iIODE;

            //计算卫星时钟改正数
            double tk, mk, corr, Ek, fk, sk, uk, rk, ik, xk, yk, Omegak, Xk, Yk, Zk, cosEk, sinEk, vk;

            tk = ReferenceTime.Second - broadcastEphemeris[p].lToc;
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            SateClk = broadcastEphemeris[p].dAf0 + broadcastEphemeris[p].dAf1 * tk + broadcastEphemeris[p].dAf2 * tk * tk;

            //计算卫星位置
            tk = ReferenceTime.Second - broadcastEphemeris[p].referenceTime.Second;
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            double v, w, n0, n1, e0, su, si, omega;//, sato

            v = broadcastEphemeris[p].dSatPrec;

            n0 = Math.Sqrt(Constant.GM_BD) / Math.Pow(broadcastEphemeris[p].dSqr_A, 3);
            n1 = n0 + broadcastEphemeris[p].dDlta_N;
            mk = broadcastEphemeris[p].dM0 + n1 * tk;
            e0 = mk;
            double last_e0 = 0;
            int loop = 0;
            // Newton iteration on f(E) = E − e·sin E − M. last_e0 starts at 0, so when mk is
            // exactly 0 the loop never runs and E stays 0, which already solves the equation.
            // Otherwise it stops once a step changes E by at most 1e-14.
            while (Math.Abs(last_e0 - e0) > 1e-14)
            {
                last_e0 = e0;
                e0 = e0 - (e0 - broadcastEphemeris[p].dE * Math.Sin(e0) - mk) / (1 - broadcastEphemeris[p].dE * Math.Cos(e0));
                loop++;
            }
            vk = 1 - broadcastEphemeris[p].dE * Math.Cos(e0);
            sinEk = Math.Sqrt(1 - Math.Pow(broadcastEphemeris[p].dE, 2)) * Math.Sin(e0) / vk;
            cosEk = (Math.Cos(e0) - broadcastEphemeris[p].dE) / vk;
            fk = Math.Atan2(sinEk, cosEk);
            su = fk + broadcastEphemeris[p].dW;
            si = broadcastEphemeris[p].dCuc * Math.Cos(2 * su) + broadcastEphemeris[p].dCus * Math.Sin(2 * su);
            sk = broadcastEphemeris[p].dCrc * Math.Cos(2 * su) + broadcastEphemeris[p].dCrs * Math.Sin(2 * su);
            omega = broadcastEphemeris[p].dCic * Math.Cos(2 * su) + broadcastEphemeris[p].dCis * Math.Sin(2 * su);
            //计算矫正后的变量值
            uk = su + si;
            rk = Math.Pow(broadcastEphemeris[p].dSqr_A, 2) * (1 - broadcastEphemeris[p].dE * Math.Cos(e0)) + sk;
            ik = broadcastEphemeris[p].dI + omega + broadcastEphemeris[p].dIdot * tk;
            //计算轨道平面坐标
            xk = rk * Math.Cos(uk);
            yk = rk * Math.Sin(uk);

            //地球参考框架
            if (prn >= 6)
            {
                Omegak = broadcastEphemeris[p].dOmega + (broadcastEphemeris[p].dOmegaDot - Constant.we_BD) * tk - Constant.we_BD * broadcastEphemeris[p].lToe;
                Xk = xk * Math.Cos(Omegak) - yk * Math.Cos(ik) * Math.Sin(Omegak);
                Yk = xk * Math.Sin(Omegak) + yk * Math.Cos(ik) * Math.Cos(Omegak);
                Zk = yk * Math.Sin(ik);
                SatePos.x = Xk;
                SatePos.y = Yk;
                SatePos.z = Zk;
            }
            else
            {
                Omegak = broadcastEphemeris[p].dOmega + broadcastEphemeris[p].dOmegaDot * tk - Constant.we_BD * broadcastEphemeris[p].lToe;
                Xk = xk * Math.Cos(Omegak) - yk * Math.Cos(ik) * Math.Sin(Omegak);
                Yk = xk * Math.Sin(Omegak) + yk * Math.Cos(ik) * Math.Cos(Omegak);
                Zk = yk * Math.Sin(ik);
                double eomega = Constant.we_BD * tk;
                double tta = -5 * Math.PI / 180; //[-5度]*bpi
                double Xk1 = Xk * Math.Cos(eomega) + Yk * Math.Cos(tta) * Math.Sin(eomega) + Zk * Math.Sin(eomega) * Math.Sin(tta);
                double Yk1 = -Xk * Math.Sin(eomega) + Yk * Math.Cos(tta) * Math.Cos(eomega) + Zk * Math.Cos(eomega) * Math.Sin(tta);
                double Zk1 = -Yk * Math.Sin(tta) + Zk * Math.Cos(tta);
                SatePos.x = Xk1;
                SatePos.y = Yk1;
                SatePos.z = Zk1;
            }
            // svh is 0 here in every case, because only records with iSatHealth 0 can be selected.
            svh = broadcastEphemeris[p].iSatHealth;

            // navtk carries the orbit tk measured from referenceTime, not the clock tk measured
            // from lToc.
            navtk = tk;
            navaf0 = broadcastEphemeris[p].dAf0;
            navtoc = broadcastEphemeris[p].lToc;
            // The term is 2·sqrt(GM_BD·A)·e·sin E with A = dSqr_A², divided by the fixed
            // 8.987551787368176e16. It is returned separately and is not added into SateClk.
            relativeclk = 2 * Math.Sqrt(Constant.GM_BD * broadcastEphemeris[p].dSqr_A * broadcastEphemeris[p].dSqr_A) * broadcastEphemeris[p].dE * Math.Sin(e0) / 8.987551787368176e16;

            double r = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);

            return true;
        }

        /// <summary>
        /// Latest-record variant. Among healthy records for the PRN it takes the one with the
        /// greatest referenceTime. Unlike the nearest variant it applies no age limit, so an old
        /// record is still used when nothing newer exists.
        /// </summary>
        private static bool GetPositionBRDC_New(GPStime gt, int prn,
            out Position.SpatialPosition SatePos, out double SateClk,
            out double navtoc, out double navtk, out double navaf0, out double relativeclk,
            out int iode, out GPStime satetime, out int svh)
        {
            GPStime ReferenceTime = gt - 14;
            navtoc = 0;
            navaf0 = 0;
            navtk = 0;
            relativeclk = 0;
            iode = 0;
            svh = 0;
            SatePos = new Position.SpatialPosition();
            SateClk = 0;
            #region 在广播星历中寻找最佳时间对应的星历
            int p = 0;
            int n;
            bool bfound = false;
            // Starting point for the maximum search; each qualifying record at or after the
            // current candidate replaces it.
            GPStime gLastTime = new GPStime(0, 0);

            for (n = 0; n < broadcastEphemeris.Count; n++)
            {
                if ((long)broadcastEphemeris[n].ulPRN == prn && broadcastEphemeris[n].iSatHealth == 0)
                {

                    GPStime ephemeristime = broadcastEphemeris[n].referenceTime.Clone();

                    // Because of >=, the record later in the list wins among records with equal
                    // referenceTime. This is the opposite tie rule from the nearest search.
                    if (ephemeristime >= gLastTime)
                    {
                        p = n;
                        gLastTime = ephemeristime;
                        bfound = true;
                    }
                }
            }
            #endregion
            if (!bfound)
            {
                satetime = null;
                return false;                        //品质文件中无该颗卫星
            }
            satetime = gLastTime;

            iode = broadcastEphemeris[p].iIODE;

            //计算卫星时钟改正数
            double tk, mk, corr, Ek, fk, sk, uk, rk, ik, xk, yk, Omegak, Xk, Yk, Zk, cosEk, sinEk, vk;

            tk = ReferenceTime.Second - broadcastEphemeris[p].lToc;
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            SateClk = broadcastEphemeris[p].dAf0 + broadcastEphemeris[p].dAf1 * tk + broadcastEphemeris[p].dAf2 * tk * tk;

            //计算卫星位置
            tk = ReferenceTime.Second - broadcastEphemeris[p].referenceTime.Second;
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            double v, w, n0, n1, e0, su, si, omega;//, sato

            v = broadcastEphemeris[p].dSatPrec;

            n0 = Math.Sqrt(Constant.GM_BD) / Math.Pow(broadcastEphemeris[p].dSqr_A, 3);
            n1 = n0 + broadcastEphemeris[p].dDlta_N;
            mk = broadcastEphemeris[p].dM0 + n1 * tk;
            e0 = mk;
            double last_e0 = 0;
            int loop = 0;
            while (Math.Abs(last_e0 - e0) > 1e-14)
            {
                last_e0 = e0;
                e0 = e0 - (e0 - broadcastEphemeris[p].dE * Math.Sin(e0) - mk) / (1 - broadcastEphemeris[p].dE * Math.Cos(e0));
                loop++;
            }
            vk = 1 - broadcastEphemeris[p].dE * Math.Cos(e0);
            sinEk = Math.Sqrt(1 - Math.Pow(broadcastEphemeris[p].dE, 2)) * Math.Sin(e0) / vk;
            cosEk = (Math.Cos(e0) - broadcastEphemeris[p].dE) / vk;
            fk = Math.Atan2(sinEk, cosEk);
            su = fk + broadcastEphemeris[p].dW;
            si = broadcastEphemeris[p].dCuc * Math.Cos(2 * su) + broadcastEphemeris[p].dCus * Math.Sin(2 * su);
            sk = broadcastEphemeris[p].dCrc * Math.Cos(2 * su) + broadcastEphemeris[p].dCrs * Math.Sin(2 * su);
            omega = broadcastEphemeris[p].dCic * Math.Cos(2 * su) + broadcastEphemeris[p].dCis * Math.Sin(2 * su);
            //计算矫正后的变量值
            uk = su + si;
            rk = Math.Pow(broadcastEphemeris[p].dSqr_A, 2) * (1 - broadcastEphemeris[p].dE * Math.Cos(e0)) + sk;
            ik = broadcastEphemeris[p].dI + omega + broadcastEphemeris[p].dIdot * tk;
            //计算轨道平面坐标
            xk = rk * Math.Cos(uk);
            yk = rk * Math.Sin(uk);

            //地球参考框架
            if (prn >= 6)
            {
                Omegak = broadcastEphemeris[p].dOmega + (broadcastEphemeris[p].dOmegaDot - Constant.we_BD) * tk - Constant.we_BD * broadcastEphemeris[p].lToe;
                Xk = xk * Math.Cos(Omegak) - yk * Math.Cos(ik) * Math.Sin(Omegak);
                Yk = xk * Math.Sin(Omegak) + yk * Math.Cos(ik) * Math.Cos(Omegak);
                Zk = yk * Math.Sin(ik);
                SatePos.x = Xk;
                SatePos.y = Yk;
                SatePos.z = Zk;
            }
            else
            {
                Omegak = broadcastEphemeris[p].dOmega + broadcastEphemeris[p].dOmegaDot * tk - Constant.we_BD * broadcastEphemeris[p].lToe;
                Xk = xk * Math.Cos(Omegak) - yk * Math.Cos(ik) * Math.Sin(Omegak);
                Yk = xk * Math.Sin(Omegak) + yk * Math.Cos(ik) * Math.Cos(Omegak);
                Zk = yk * Math.Sin(ik);
                double eomega = Constant.we_BD * tk;
                double tta = -5 * Math.PI / 180; //[-5度]*bpi
                double Xk1 = Xk * Math.Cos(eomega) + Yk * Math.Cos(tta) * Math.Sin(eomega) + Zk * Math.Sin(eomega) * Math.Sin(tta);
                double Yk1 = -Xk * Math.Sin(eomega) + Yk * Math.Cos(tta) * Math.Cos(eomega) + Zk * Math.Cos(eomega) * Math.Sin(tta);
                double Zk1 = -Yk * Math.Sin(tta) + Zk * Math.Cos(tta);
                SatePos.x = Xk1;
                SatePos.y = Yk1;
                SatePos.z = Zk1;
            }
            svh = broadcastEphemeris[p].iSatHealth;

            // These outputs are filled exactly as in GetPositionBRDC_Near, so callers can switch
            // variants with the flag without changing how they read the results.
            navtk = tk;
            navaf0 = broadcastEphemeris[p].dAf0;
            navtoc = broadcastEphemeris[p].lToc;
            relativeclk = 2 * Math.Sqrt(Constant.GM_BD * broadcastEphemeris[p].dSqr_A * broadcastEphemeris[p].dSqr_A) * broadcastEphemeris[p].dE * Math.Sin(e0) / 8.987551787368176e16;

            double r = Math.Sqrt(SatePos.x * SatePos.x + SatePos.y * SatePos.y + SatePos.z * SatePos.z);

            return true;
        }

        /// <summary>
        /// Public entry for the extended outputs. isUserNewEphermeris false selects the record
        /// nearest in time, limited to 14400; true selects the latest healthy record with no limit.
        /// </summary>
        public static bool GetPositionBRDC(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk,
            out double navtoc, out double navtk, out double navaf0, out double relativeclk, out int iode, out GPStime satetime,
            bool isUserNewEphermeris, out int svh)
        {
            if (!isUserNewEphermeris)
            {
                return GetPositionBRDC_Near(epochTime, prn, out SatePos, out SateClk, out navtoc, out navtk, out navaf0, out relativeclk, out iode, out satetime, out svh);
            }
            else
            {
                return GetPositionBRDC_New(epochTime, prn, out SatePos, out SateClk, out navtoc, out navtk, out navaf0, out relativeclk, out iode, out satetime, out svh);
            }
        }

        /// <summary>
        /// Clock-only version of the nearest search. It has the same health filter, tie rule and
        /// 14400 limit as GetPositionBRDC_Near, but stops after the polynomial and computes no
        /// orbit.
        /// </summary>
        private static bool GetClockBRDC_Near(GPStime gt, int prn, out double SateClk)
        {
            GPStime ReferenceTime = gt - 14;

            SateClk = 0;
            #region 在广播星历中寻找最佳时间对应的星历

            int p = 0;
            double delta = double.MaxValue;
            bool bfound = false;
            int n;

            for (n = 0; n < broadcastEphemeris.Count; n++)
            {
                if ((long)broadcastEphemeris[n].ulPRN == prn && broadcastEphemeris[n].iSatHealth == 0)
                {
                    GPStime ephemeristime = broadcastEphemeris[n].referenceTime.Clone();
                    double dtEP = ReferenceTime - ephemeristime;
                    if (Math.Abs(dtEP) < delta)
                    {
                        p = n;
                        delta = Math.Abs(dtEP);
                        bfound = true;
                    }
                }
            }
            #endregion
            if (!bfound) return false;                        //品质文件中无该颗卫星
            if (delta > 14400) return false;                  //符合条件的星历超过4小时

            //计算卫星时钟改正数
            double tk, mk, corr, Ek, fk, uk, rk, ik, xk, yk, Omegak, Xk, Yk, Zk, cosEk, sinEk, vk;

            tk = ReferenceTime.Second - broadcastEphemeris[p].lToc;
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            SateClk = broadcastEphemeris[p].dAf0 + broadcastEphemeris[p].dAf1 * tk + broadcastEphemeris[p].dAf2 * tk * tk;
            return true;
        }

        /// <summary>
        /// Clock-only counterpart of GetPositionBRDC_New: the latest healthy record, with no age
        /// limit.
        /// </summary>
        private static bool GetClockBRDC_New(GPStime gt, int prn, out double SateClk)
        {
            GPStime ReferenceTime = gt - 14;

            SateClk = 0;
            #region 在广播星历中寻找最佳时间对应的星历

            int p = 0;
            int n;
            bool bfound = false;
            GPStime gLastTime = new GPStime(0, 0);

            for (n = 0; n < broadcastEphemeris.Count; n++)
            {
                if ((long)broadcastEphemeris[n].ulPRN == prn && broadcastEphemeris[n].iSatHealth == 0)
                {
                    GPStime ephemeristime = broadcastEphemeris[n].referenceTime.Clone();
                    if (ephemeristime >= gLastTime)
                    {
                        p = n;
                        gLastTime = ephemeristime;
                        bfound = true;
                    }
                }
            }
            #endregion
            if (!bfound) return false;                        //品质文件中无该颗卫星

            double tk, mk, corr, Ek, fk, uk, rk, ik, xk, yk, Omegak, Xk, Yk, Zk, cosEk, sinEk, vk;

            tk = ReferenceTime.Second - broadcastEphemeris[p].lToc;
            if (tk > 302400)
            {
                tk -= 604800;
            }
            else if (tk < -302400)
            {
                tk += 604800;
            }
            SateClk = broadcastEphemeris[p].dAf0 + broadcastEphemeris[p].dAf1 * tk + broadcastEphemeris[p].dAf2 * tk * tk;
            return true;
        }

        /// <summary>
        /// Public clock lookup. For the same flag, time and list it selects the same record as the
        /// position dispatcher, so clock and position come from one ephemeris.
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
        /// Sets index PRN−1 of a 64-slot array to 1 for each PRN present in the list, unhealthy
        /// records included. It also raises RefTime[PRN−1] to the newest referenceTime.datetime
        /// seen for that PRN. PRNs must lie in 1..64 and RefTime needs a slot for each, or the
        /// indexing throws; slots that no record beats keep their value.
        /// </summary>
        public static int[] GetFlag(ref DateTime[] RefTime)
        {
            int[] flags = new int[64];
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                flags[broadcastEphemeris[i].ulPRN - 1] = 1;
                if (RefTime[broadcastEphemeris[i].ulPRN - 1] < broadcastEphemeris[i].referenceTime.datetime)
                {
                    RefTime[broadcastEphemeris[i].ulPRN - 1] = broadcastEphemeris[i].referenceTime.datetime;
                }
            }
            return flags;
        }

        /// <summary>
        /// Like GetFlag, except a record with nonzero iSatHealth writes −1. Each PRN's flag
        /// reflects only its last record in list order, so a healthy record stored after an
        /// unhealthy one sets the flag back to 1.
        /// </summary>
        public static int[] GetFlagEx(ref DateTime[] RefTime)
        {
            int[] flags = new int[64];
            for (int i = 0; i < broadcastEphemeris.Count; i++)
            {
                flags[broadcastEphemeris[i].ulPRN - 1] = 1;
                if (broadcastEphemeris[i].iSatHealth != 0)
                {
                    flags[broadcastEphemeris[i].ulPRN - 1] = -1;
                }
                if (RefTime[broadcastEphemeris[i].ulPRN - 1] < broadcastEphemeris[i].referenceTime.datetime)
                {
                    RefTime[broadcastEphemeris[i].ulPRN - 1] = broadcastEphemeris[i].referenceTime.datetime;
                }
            }
            return flags;
        }
    }

}
