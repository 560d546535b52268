/*
 * Loads SP3 precise orbit files into four static per-PRN, time-sorted tables: X, Y and Z in
 * metres, and clock in seconds. Position and clock queries are answered by 11-point Lagrange
 * interpolation around the requested time. SP3List is the table type: a PRN maps to a SortedList
 * keyed by GPStime, and the table can be serialized through ISerializable. LoadSp3File fills the
 * tables line by line, tracking the current epoch from header lines and adding each satellite
 * record to all four tables at once. GetPrecisePositionAndClk then looks up each coordinate and
 * the clock under Sp3Lock, failing if a table lacks the PRN or enough surrounding epochs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace GPSData {
    /// <summary>
    /// SP3文件的数据封装
    /// 每个Prn对应一个时间队列
    /// </summary>
    [Serializable]
    public class SP3List : ISerializable {
        /// <summary>
        /// 卫星号对应的数据
        /// </summary>
        public SortedList<int, SortedList<GPStime, double>> datas = new SortedList<int, SortedList<GPStime, double>>();

        public SP3List() {
        }

        /// <summary>
        /// Deserialization constructor. It reads back the single "datas" entry written by
        /// GetObjectData, so the two names must match.
        /// </summary>
        public SP3List(SerializationInfo info, StreamingContext context) {
            datas = (SortedList<int, SortedList<GPStime, double>>)info.GetValue("datas", typeof(SortedList<int, SortedList<GPStime, double>>));
        }
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="gt"></param>
        /// <param name="value"></param>
        public void AddPrnValue(int prn, GPStime gt, double value) {
            //判断是否包含prn key
            if (!datas.Keys.Contains(prn)) {
                // The first value for a PRN creates that PRN's time list.
                SortedList<GPStime, double> sortedlist = new SortedList<GPStime, double>();
                datas.Add(prn, sortedlist);
            }
            // An existing entry at the same time is removed first, so a later value overwrites an
            // earlier one instead of Add throwing on a duplicate key.
            if (datas[prn].ContainsKey(gt)) {
                datas[prn].Remove(gt);
            }
            // The key is a clone, so each table owns its own GPStime even though LoadSp3File
            // passes one instance to all four.
            datas[prn].Add(gt.Clone(), value);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("datas", datas);
        }
    }
    /// <summary>
    /// 精密星历类
    /// </summary>
    public class PreciseSatellite {
        /// <summary>
        /// X值星历
        /// </summary>
        static public SP3List xlist = new SP3List();
        /// <summary>
        /// Y值星历
        /// </summary>
        static public SP3List ylist = new SP3List();
        /// <summary>
        /// Z值星历
        /// </summary>
        static public SP3List zlist = new SP3List();
        /// <summary>
        /// 钟差改正数
        /// </summary>
        static public SP3List clist = new SP3List();
        /// <summary>
        /// 同步线程
        /// </summary>
        public static object Sp3Lock = new object();
        /// <summary>
        /// 解析SP3精密星历文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static List<int> LoadSp3File(String fileName) {
            List<int> prnl = new List<int>();
            if (File.Exists(fileName)) {
                FileStream fs;
                StreamReader sr;
                try {
                    // cur carries the epoch of the last '*' header line to every following P line.
                    // P lines that come before any header get the default DateTime.
                    DateTime cur = new DateTime();
                    fs = new FileStream(fileName, FileMode.Open,
                        FileAccess.Read, FileShare.ReadWrite, 1024, true);
                    sr = new StreamReader(fs);
                    string strline = "";
                    int prn = 0;
                    while ((strline = sr.ReadLine()) != null) {
                        // An empty line makes Substring(0,1) throw. The catch below turns that
                        // into an error message and stops reading, and entries already added stay
                        // in the tables.
                        if (strline.Substring(0, 1) == "*") {
                            // Column layout read here: year in columns 1–6, month 7–9, day 10–12,
                            // hour 13–15, minute 16–18, and seconds from 19 to the end of the
                            // line.
                            string s = strline.Substring(19,
                                strline.Length - 19).Trim();
                            double second = double.Parse(s);
                            // The fraction of the seconds becomes milliseconds, e.g. 30.5 gives 30
                            // s and 500 ms. Digits past milliseconds are dropped.
                            int mim = (int)((second - (int)second) * 1000);
                            cur = new DateTime(int.Parse(strline.Substring(1, 6).Trim()),
                                int.Parse(strline.Substring(7, 3).Trim()),
                                int.Parse(strline.Substring(10, 3).Trim()),
                                int.Parse(strline.Substring(13, 3).Trim()),
                                int.Parse(strline.Substring(16, 3).Trim()), (int)second, mim);
                        } else if (strline.Substring(0, 1) == "P") {
                            // Satellites from several systems share one table keyed by an offset
                            // PRN: G as is, R plus 35, C plus 67, E plus 131, so E05 becomes 136.
                            // Any other letter gives 0 and the line is skipped.
                            if (strline.Substring(1, 1) == "G") {
                                prn = int.Parse(strline.Substring(2, 2).Trim());
                            } else if (strline.Substring(1, 1) == "R") {
                                prn = int.Parse(strline.Substring(2, 2).Trim()) + 35;
                            } else if (strline.Substring(1, 1) == "C") {
                                prn = int.Parse(strline.Substring(2, 2).Trim()) + 35 + 32;
                            } else if (strline.Substring(1, 1) == "E") {
                                prn = int.Parse(strline.Substring(2, 2).Trim()) + 35 + 32 + 64;
                            } else {
                                prn = 0;
                            }
                            if (prn > 0) {
                                // Fixed 14-character fields start at column 4. Coordinates are
                                // multiplied by 1000 and the clock value is divided by 1,000,000,
                                // turning the SP3 kilometres and microseconds into metres and
                                // seconds.
                                double x = double.Parse(strline.Substring(4, 14).Trim()) * 1000;
                                double y = double.Parse(strline.Substring(18, 14).Trim()) * 1000;
                                double z = double.Parse(strline.Substring(32, 14).Trim()) * 1000;
                                double c = double.Parse(strline.Substring(46, 14).Trim()) / 1000000;
                                // One GPStime is built per record and passed to all four tables,
                                // so a satellite's X, Y, Z and clock share the same keys.
                                GPStime gt = new GPStime(cur);
                                xlist.AddPrnValue(prn, gt, x);
                                ylist.AddPrnValue(prn, gt, y);
                                zlist.AddPrnValue(prn, gt, z);
                                clist.AddPrnValue(prn, gt, c);
                            }
                        }
                    }
                    sr.Close();
                    fs.Close();
                } catch (Exception e) {
                    // Any parse or I/O error lands here. It is only written to standard error, and
                    // the caller still gets a normal return.
                    Console.Error.WriteLine("Failed to Read SP3 File!" + e.Message);
                }
            }
            return prnl;
        }
        /// <summary>
        /// 根据指定GPS时间查找卫星钟差改正数
        /// </summary>
        /// <param name="epochTime"></param>
        /// <param name="prn"></param>
        /// <param name="SatePos"></param>
        /// <param name="SateClk"></param>
        /// <returns></returns>
        public static bool GetPrecisePositionAndClk(GPStime epochTime, int prn, out Position.SpatialPosition SatePos, out double SateClk) {
            // Sp3Lock serialises queries. Position is checked first, so a missing coordinate fails
            // before the clock is looked up and SateClk stays 0.
            lock (Sp3Lock) {
                SatePos = new Position.SpatialPosition();
                SateClk = 0.0;
                {
                    if (!GetPrecisePos(epochTime, prn, ref SatePos)) {
                        return false;
                    }
                    if (!GetPreciseClk(epochTime, prn, ref SateClk)) {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 获取精密钟差
        /// </summary>
        /// <param name="epochTime"></param>
        /// <param name="prn"></param>
        /// <param name="SateClk"></param>
        /// <returns></returns>
        private static bool GetPreciseClk(GPStime epochTime, int prn, ref double SateClk) {
            // A PRN absent from the clock table gives false; otherwise the result is whatever
            // InterPolate reports.
            if (clist.datas.Keys.Contains(prn)) {
                if (!InterPolate(clist.datas[prn], epochTime, ref SateClk)) {
                    return false;
                }
            } else {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取精密坐标
        /// </summary>
        /// <param name="epochTime"></param>
        /// <param name="prn"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        private static bool GetPrecisePos(GPStime epochTime, int prn, ref Position.SpatialPosition pos) {
            // X, Y and Z are interpolated independently. A failure in any of them leaves the
            // earlier coordinates already written into pos.
            if (xlist.datas.Keys.Contains(prn)) {
                if (!InterPolate(xlist.datas[prn], epochTime, ref pos.x)) {
                    return false;
                }
            } else {
                return false;
            }
            if (ylist.datas.Keys.Contains(prn)) {
                if (!InterPolate(ylist.datas[prn], epochTime, ref pos.y)) {
                    return false;
                }
            } else {
                return false;
            }
            if (zlist.datas.Keys.Contains(prn)) {
                if (!InterPolate(zlist.datas[prn], epochTime, ref pos.z)) {
                    return false;
                }
            } else {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 拉格朗日插值法
        /// </summary>
        /// <param name="dat">数据源</param>
        /// <param name="gt">时间</param>
        /// <param name="re">结果</param>
        private static bool InterPolate(SortedList<GPStime, double> dat, GPStime gt, ref double re) {
            // 拉格朗日插值法
            double[] jd = new double[11];
            double[] val = new double[11];
            // Finds the first epoch not earlier than gt, then needs five epochs before it and five
            // after. With 20 epochs, for example, i must be 5 to 14, so times near either end of
            // the table, or after its last epoch, give false.
            for (int i = 0; i < dat.Keys.Count; i++) {
                if (gt <= dat.Keys[i]) {
                    if (i < 5 || i > dat.Keys.Count - 6) {
                        return false;
                    }
                    // jd holds the 11 epochs as day numbers and val the matching values, with the
                    // found epoch at index 5.
                    jd[0] = (GetJD(dat.Keys[i - 5]));
                    jd[1] = (GetJD(dat.Keys[i - 4]));
                    jd[2] = (GetJD(dat.Keys[i - 3]));
                    jd[3] = (GetJD(dat.Keys[i - 2]));
                    jd[4] = (GetJD(dat.Keys[i - 1]));
                    jd[5] = (GetJD(dat.Keys[i]));
                    jd[6] = (GetJD(dat.Keys[i + 1]));
                    jd[7] = (GetJD(dat.Keys[i + 2]));
                    jd[8] = (GetJD(dat.Keys[i + 3]));
                    jd[9] = (GetJD(dat.Keys[i + 4]));
                    jd[10] = (GetJD(dat.Keys[i + 5]));


                    val[0] = dat[dat.Keys[i - 5]];
                    val[1] = dat[dat.Keys[i - 4]];
                    val[2] = dat[dat.Keys[i - 3]];
                    val[3] = dat[dat.Keys[i - 2]];
                    val[4] = dat[dat.Keys[i - 1]];
                    val[5] = dat[dat.Keys[i]];
                    val[6] = dat[dat.Keys[i + 1]];
                    val[7] = dat[dat.Keys[i + 2]];
                    val[8] = dat[dat.Keys[i + 3]];
                    val[9] = dat[dat.Keys[i + 4]];
                    val[10] = dat[dat.Keys[i + 5]];

                    // If any of the 11 values equals this exact constant, the interpolation fails.
                    for (int s = 0; s < val.Length; s++) {
                        if (val[s] == 0.999999999999) {
                            return false;
                        }
                    }
                    // With the found epoch at index 5, GetValueLagrange's own window search lands
                    // on index 5 and uses all 11 points.
                    re = GetValueLagrange(11, jd, val, GetJD(gt));
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 时间转code
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        private static double GetJD(GPStime g) {
            // Continuous day count: week × 7 plus seconds of week over 86400, e.g. week 2, second
            // 43200 gives 14.5. Only differences between these values matter for the
            // interpolation.
            return g.Week * 7 + g.Second / 3600.0 / 24.0;
        }
        /// <summary>
        /// 拉格朗日插值
        /// </summary>
        /// <param name="n"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private static double GetValueLagrange(int n, double[] x, double[] y, double t) {
            int i, k, nl, nu;
            double re = 0.0;
            // Small n takes shortcuts: none gives 0, one point gives y[0], and two points give the
            // straight line through them.
            if (n < 1) {
                return re;
            }
            if (n == 1) {
                re = y[0];
                return re;
            }
            if (n == 2) {
                re = (y[0] * (t - x[1]) - y[1] * (t - x[0])) / (x[0] - x[1]);
                return re;
            }
            i = 0;
            // i ends at the first x not below t. The window is i±5 clipped to 0..n-1, so at most
            // 11 points are used.
            while (x[i] < t && i < n) {
                i++;
            }
            nl = i - 5;
            if (nl < 0) {
                nl = 0;
            }
            nu = i + 5;
            if (nu > n - 1) {
                nu = n - 1;
            }

            // Lagrange sum: each y[i] is weighted by the product of (t - x[k])/(x[i] - x[k]) over
            // the other window points. Two equal x values in the window would divide by zero.
            for (i = nl; i <= nu; i++) {
                double z = 1.0;
                for (k = nl; k <= nu; k++) {
                    if (k != i) {
                        z = z * (t - x[k]) / (x[i] - x[k]);
                    }
                }
                re += z * y[i];
            }
            return re;
        }
    }
}
