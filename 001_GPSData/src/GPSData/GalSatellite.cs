/*
 * Keeps one process-wide list of Galileo broadcast ephemeris records and computes satellite clock
 * offset and Earth-fixed position from them. Records enter through AppendEphemeris. The lookups
 * then pick, for a PRN, the record whose reference time is nearest the requested time within three
 * hours and evaluate the clock polynomial. For position they also solve Kepler's equation and
 * rotate the orbit into Earth-fixed axes. GetFlag and GetFlagEx summarise which PRNs have records
 * and their latest reference times. Every method shares the same static list and none takes a
 * lock.
 */
using System;
using System.Collections.Generic;

namespace GPSData {
    /// <summary>
    /// 伽利略卫星类
    /// </summary>
    public class GalSatellite {
        /// <summary>
        /// 广播历书列表
        /// </summary>
        static public List<GALNav> BrdcEphemeris = new List<GALNav>();
        /// <summary>
        /// 新增星历
        /// </summary>
        /// <param name="gal"></param>
        public static void AppendEphemeris(GALNav gal) {
            // A record with the same reference time and PRN replaces the existing one in place;
            // otherwise it is appended. Adds through this method therefore keep one record per
            // pair, and the list is in arrival order, not time order.
            bool isExit = false;
            for (int i = 0; i < BrdcEphemeris.Count; i++) {
                if (BrdcEphemeris[i].referenceTime.Equals(gal.referenceTime) &&
                    BrdcEphemeris[i].ulPRN == gal.ulPRN) {
                    BrdcEphemeris[i] = gal;
                    isExit = true;
                    break;
                }
            }
            if (!isExit) {
                BrdcEphemeris.Add(gal);
            }
        }
        /// <summary>
        /// 查找与指定时间最近的星历
        /// </summary>
        /// <param name="gt"></param>
        /// <param name="prn"></param>
        /// <param name="SatePos"></param>
        /// <param name="SateClk"></param>
        /// <returns></returns>
        public static bool GetPositionBRDC(GPStime gt, int prn, out Position.SpatialPosition SatePos, out double SateClk) {
            GPStime temptime = gt;
            SatePos = new Position.SpatialPosition();

            SateClk = 0.0;

            int index = 0;
            double difmin = double.MaxValue;
            bool isFind = false;
            // Linear scan for the nearest record of this PRN by absolute time difference. This
            // overload does not check health. On ties the earlier record in the list wins, because
            // the comparison is strict.
            for (int i = 0; i < BrdcEphemeris.Count; i++) {
                if ((long)BrdcEphemeris[i].ulPRN == prn) {
                    GPStime cur_gt = BrdcEphemeris[i].referenceTime.Clone();

                    double dif = temptime - cur_gt;
                    if (Math.Abs(dif) < difmin) {
                        index = i;
                        difmin = Math.Abs(dif);

                        isFind = true;
                    }
                }
            }
            // 3*3600 is 10800 s. If no record is found, or the nearest is farther away than that,
            // the method returns false with SatePos at its new default and SateClk at 0.
            if (!isFind || difmin > 3 * 3600) {
                //找不到或误差大于3小时,则直接返回
                return false;
            }

            // 根据当前历书文件，计算卫星位置
            double ratiotoc = temptime.Second - BrdcEphemeris[index].lToc;
            if (ratiotoc > 302400)
                ratiotoc = ratiotoc - 604800;
            else if (ratiotoc < -302400)
                ratiotoc = ratiotoc + 604800;
            // Second-order clock polynomial af0 + af1·dt + af2·dt², in seconds.
            SateClk = BrdcEphemeris[index].dAf0 + BrdcEphemeris[index].dAf1 * ratiotoc
                + BrdcEphemeris[index].dAf2 * ratiotoc * ratiotoc;

            // Time from the reference epoch, reduced by the clock offset just computed, so the
            // clock step has to run first.
            double ratiotime = temptime.Second - BrdcEphemeris[index].referenceTime.Second - SateClk;
            if (ratiotime > 302400)
                ratiotime -= 604800;
            else if (ratiotime < -302400)
                ratiotime += 604800;
            // Ek is the corrected mean motion: the square root of the constant divided by dSqr_A
            // cubed, plus dDlta_N. Mk is then the mean anomaly at ratiotime.
            double mu = Math.Sqrt(398600441800000) / Math.Pow(BrdcEphemeris[index].dSqr_A, 3);
            double Ek = BrdcEphemeris[index].dDlta_N + mu;
            double Mk = BrdcEphemeris[index].dM0 + Ek * ratiotime;
            double MK_Last = Mk;
            double MK_Curr = Mk;
            //迭代求E[k]
            do {
                // Fixed-point iteration E = M + e·sin(E), starting from E = M, until successive
                // values differ by at most 1e-14. There is no iteration cap, so ending relies on
                // dE being well below 1.
                MK_Last = MK_Curr;
                MK_Curr = Mk + BrdcEphemeris[index].dE * Math.Sin(MK_Last);
            } while (Math.Abs(MK_Curr - MK_Last) > 1E-14);

            // GK is 1 - e·cosE. The true anomaly vk is rebuilt from its sine and cosine via Atan2,
            // which keeps its quadrant, and adding dW gives the argument of latitude.
            double GK = 1 - BrdcEphemeris[index].dE * Math.Cos(MK_Curr);
            double sinvk = Math.Sqrt(1 - Math.Pow(BrdcEphemeris[index].dE, 2)) * Math.Sin(MK_Curr) / GK;
            double cosvk = (Math.Cos(MK_Curr) - BrdcEphemeris[index].dE) / GK;
            double vk = Math.Atan2(sinvk, cosvk);
            double pai_k = vk + BrdcEphemeris[index].dW;

            //修正值
            double Rpai = BrdcEphemeris[index].dCuc * Math.Cos(2 * pai_k) + BrdcEphemeris[index].dCus * Math.Sin(2 * pai_k);
            // Second-harmonic corrections at 2·pai_k: Rpai for the argument of latitude, Ri for
            // the radius and Ii for the inclination. Each comes from its cosine and sine
            // coefficient pair.
            double Ri = BrdcEphemeris[index].dCrc * Math.Cos(2 * pai_k) + BrdcEphemeris[index].dCrs * Math.Sin(2 * pai_k);
            double Ii = BrdcEphemeris[index].dCic * Math.Cos(2 * pai_k) + BrdcEphemeris[index].dCis * Math.Sin(2 * pai_k);


            double pai_k1 = pai_k + Rpai;
            // Radius is dSqr_A squared times (1 - e·cosE) plus its correction. Inclination adds
            // its correction and dIdot times ratiotime.
            double Rk = Math.Pow(BrdcEphemeris[index].dSqr_A, 2) * (1 - BrdcEphemeris[index].dE * Math.Cos(MK_Curr)) + Ri;
            double Ik = BrdcEphemeris[index].dI + Ii + BrdcEphemeris[index].dIdot * ratiotime;

            // Position in the orbital plane before rotation.
            double Xk = Rk * Math.Cos(pai_k1);
            double Yk = Rk * Math.Sin(pai_k1);

            // Node longitude corrected for Earth rotation at 7.2921151467e-5 rad/s. It uses
            // ratiotime for the drift and lToe for the reference-epoch term, which puts the result
            // in Earth-fixed axes.
            double OMEk = BrdcEphemeris[index].dOmega + (BrdcEphemeris[index].dOmegaDot - 7.2921151467E-5) * ratiotime - 7.2921151467E-5 * BrdcEphemeris[index].lToe;

            // Rotates by inclination Ik and node OMEk. Z needs only the inclination.
            double X = Xk * Math.Cos(OMEk) - Yk * Math.Cos(Ik) * Math.Sin(OMEk);
            double Y = Xk * Math.Sin(OMEk) + Yk * Math.Cos(Ik) * Math.Cos(OMEk);
            double Z = Yk * Math.Sin(Ik);

            SatePos.x = X;
            SatePos.y = Y;
            SatePos.z = Z;
            return true;
        }

        /// <summary>
        /// 1、查找与指定时间最近的星历
        /// 2、 返回钟差
        /// </summary>
        /// <param name="gt"></param>
        /// <param name="prn"></param>
        /// <param name="SateClk"></param>
        /// <returns></returns>
        public static bool GetClockBRDC(GPStime gt, int prn, out double SateClk) {
            GPStime temptime = gt;

            SateClk = 0.0;

            int index = 0;
            double difmin = double.MaxValue;
            bool isFind = false;
            // Same nearest-record search and 3-hour limit as GetPositionBRDC, but only records
            // with iSatHealth 0 count. A PRN whose records are all unhealthy gives false.
            for (int i = 0; i < BrdcEphemeris.Count; i++) {
                if ((long)BrdcEphemeris[i].ulPRN == prn && BrdcEphemeris[i].iSatHealth == 0) {
                    GPStime cur_gt = BrdcEphemeris[i].referenceTime.Clone();

                    double dif = temptime - cur_gt;
                    if (Math.Abs(dif) < difmin) {
                        index = i;
                        difmin = Math.Abs(dif);

                        isFind = true;
                    }
                }
            }
            if (!isFind || difmin > 3 * 3600) {
                //找不到或误差大于3小时,则直接返回
                return false;
            }

            // 根据当前历书文件，计算卫星钟差
            double ratiotoc = temptime.Second - BrdcEphemeris[index].lToc;
            // Only the clock polynomial is evaluated here; no orbit is computed.
            if (ratiotoc > 302400)
                ratiotoc = ratiotoc - 604800;
            else if (ratiotoc < -302400)
                ratiotoc = ratiotoc + 604800;
            SateClk = BrdcEphemeris[index].dAf0 + BrdcEphemeris[index].dAf1 * ratiotoc
                + BrdcEphemeris[index].dAf2 * ratiotoc * ratiotoc;
            return true;
        }
        /// <summary>
        /// 查找与指定时间最近的星历
        /// </summary>
        /// <param name="gt"></param>
        /// <param name="prn"></param>
        /// <param name="SatePos"></param>
        /// <param name="SateClk"></param>
        /// <param name="svh"></param>
        /// <returns></returns>
        public static bool GetPositionBRDC(GPStime gt, int prn, out Position.SpatialPosition SatePos, out double SateClk, out int svh) {
            // Overload that also reports health: svh stays 0 on failure and takes the chosen
            // record's iSatHealth on success. Like GetClockBRDC, it only considers records with
            // iSatHealth 0.
            svh = 0;
            GPStime temptime = gt;
            SatePos = new Position.SpatialPosition();

            SateClk = 0.0;

            int index = 0;
            double difmin = double.MaxValue;
            bool isFind = false;
            for (int i = 0; i < BrdcEphemeris.Count; i++) {
                if ((long)BrdcEphemeris[i].ulPRN == prn && BrdcEphemeris[i].iSatHealth == 0) {
                    GPStime cur_gt = BrdcEphemeris[i].referenceTime.Clone();

                    double dif = temptime - cur_gt;
                    if (Math.Abs(dif) < difmin) {
                        index = i;
                        difmin = Math.Abs(dif);

                        isFind = true;
                    }
                }
            }
            if (!isFind || difmin > 3 * 3600) {
                //找不到或误差大于3小时,则直接返回
                return false;
            }

            // 根据当前历书文件，计算卫星位置
            double ratiotoc = temptime.Second - BrdcEphemeris[index].lToc;
            if (ratiotoc > 302400)
                ratiotoc = ratiotoc - 604800;
            else if (ratiotoc < -302400)
                ratiotoc = ratiotoc + 604800;
            SateClk = BrdcEphemeris[index].dAf0 + BrdcEphemeris[index].dAf1 * ratiotoc
                + BrdcEphemeris[index].dAf2 * ratiotoc * ratiotoc;

            // The orbit steps from here on repeat the first GetPositionBRDC overload line for
            // line, so a change to the model must be made in both.
            double ratiotime = temptime.Second - BrdcEphemeris[index].referenceTime.Second - SateClk;
            if (ratiotime > 302400)
                ratiotime -= 604800;
            else if (ratiotime < -302400)
                ratiotime += 604800;
            double mu = Math.Sqrt(398600441800000) / Math.Pow(BrdcEphemeris[index].dSqr_A, 3);
            double Ek = BrdcEphemeris[index].dDlta_N + mu;
            double Mk = BrdcEphemeris[index].dM0 + Ek * ratiotime;
            double MK_Last = Mk;
            double MK_Curr = Mk;
            //迭代求E[k]
            do {
                MK_Last = MK_Curr;
                MK_Curr = Mk + BrdcEphemeris[index].dE * Math.Sin(MK_Last);
            } while (Math.Abs(MK_Curr - MK_Last) > 1E-14);

            double GK = 1 - BrdcEphemeris[index].dE * Math.Cos(MK_Curr);
            double sinvk = Math.Sqrt(1 - Math.Pow(BrdcEphemeris[index].dE, 2)) * Math.Sin(MK_Curr) / GK;
            double cosvk = (Math.Cos(MK_Curr) - BrdcEphemeris[index].dE) / GK;
            double vk = Math.Atan2(sinvk, cosvk);
            double pai_k = vk + BrdcEphemeris[index].dW;

            //修正值
            double Rpai = BrdcEphemeris[index].dCuc * Math.Cos(2 * pai_k) + BrdcEphemeris[index].dCus * Math.Sin(2 * pai_k);
            double Ri = BrdcEphemeris[index].dCrc * Math.Cos(2 * pai_k) + BrdcEphemeris[index].dCrs * Math.Sin(2 * pai_k);
            double Ii = BrdcEphemeris[index].dCic * Math.Cos(2 * pai_k) + BrdcEphemeris[index].dCis * Math.Sin(2 * pai_k);


            double pai_k1 = pai_k + Rpai;
            double Rk = Math.Pow(BrdcEphemeris[index].dSqr_A, 2) * (1 - BrdcEphemeris[index].dE * Math.Cos(MK_Curr)) + Ri;
            double Ik = BrdcEphemeris[index].dI + Ii + BrdcEphemeris[index].dIdot * ratiotime;

            double Xk = Rk * Math.Cos(pai_k1);
            double Yk = Rk * Math.Sin(pai_k1);

            double OMEk = BrdcEphemeris[index].dOmega + (BrdcEphemeris[index].dOmegaDot - 7.2921151467E-5) * ratiotime - 7.2921151467E-5 * BrdcEphemeris[index].lToe;

            double X = Xk * Math.Cos(OMEk) - Yk * Math.Cos(Ik) * Math.Sin(OMEk);
            double Y = Xk * Math.Sin(OMEk) + Yk * Math.Cos(Ik) * Math.Cos(OMEk);
            double Z = Yk * Math.Sin(Ik);

            SatePos.x = X;
            SatePos.y = Y;
            SatePos.z = Z;
            svh = BrdcEphemeris[index].iSatHealth;
            return true;
        }

        /// <summary>
        /// 解算之后获取卫星信息
        /// </summary>
        /// <param name="RefTime"></param>
        /// <returns></returns>
        public static int[] GetFlag(ref DateTime[] RefTime) {
            // One slot per PRN 1..40, indexed PRN-1. A record with PRN 0 or above 40 throws
            // IndexOutOfRangeException, and RefTime needs at least as many slots as the largest
            // PRN.
            int[] Flag = new int[40]; //40颗卫星
            for (int i = 0; i < BrdcEphemeris.Count; i++) {
                Flag[BrdcEphemeris[i].ulPRN - 1] = 1;
                // RefTime is read and updated in place, so each slot ends with the later of its
                // incoming value and every matching record's reference time. A freshly allocated
                // array starts at DateTime.MinValue, so any record time replaces it.
                if (RefTime[BrdcEphemeris[i].ulPRN - 1] < BrdcEphemeris[i].referenceTime.datetime) {
                    RefTime[BrdcEphemeris[i].ulPRN - 1] = BrdcEphemeris[i].referenceTime.datetime;
                }
            }

            return Flag;
        }

        /// <summary>
        /// 解算后卫星信息,包括卫星健康度
        /// </summary>
        /// <param name="RefTime"></param>
        /// <returns></returns>
        public static int[] GetFlagEx(ref DateTime[] RefTime) {
            // Same as GetFlag, but a PRN is marked -1 when a record is unhealthy. Each record sets
            // its slot again, so with several records for one PRN the last one in list order
            // decides between 1 and -1.
            int[] Flag = new int[40]; //40颗卫星
            for (int i = 0; i < BrdcEphemeris.Count; i++) {
                Flag[BrdcEphemeris[i].ulPRN - 1] = 1;
                if (BrdcEphemeris[i].iSatHealth != 0) {
                    Flag[BrdcEphemeris[i].ulPRN - 1] = -1;
                }

                if (RefTime[BrdcEphemeris[i].ulPRN - 1] < BrdcEphemeris[i].referenceTime.datetime) {
                    RefTime[BrdcEphemeris[i].ulPRN - 1] = BrdcEphemeris[i].referenceTime.datetime;
                }
            }

            return Flag;
        }
    }
}
