/*
 * Turns one epoch of raw multi-system observations into per-satellite arrays indexed by a combined
 * PRN, then derives satellite geometry and a single-point receiver position. GetFromRaw copies
 * code, phase and SNR values for GPS, GLONASS, BeiDou and Galileo into one index space and lists
 * the usable satellites in prnAll. UpdateDetailInfo reads those arrays against a known station
 * position, working out emission time, satellite position, velocity, clock, elevation, azimuth and
 * model delays. It then sorts satellites into the cut-angle lists. GetSinglePosition instead
 * estimates the receiver position by iterated, reweighted least squares with one clock per system.
 * Its reported clock can be fed back into the second GetFromRaw overload.
 */
using System;
using System.Collections.Generic;
using Algorithm;
using Position;
using TropAndIon;

namespace GPSData
{
    /// <summary>
    /// 一个历元卫星观测数据
    /// </summary>
    public class UdObsData : BaseObsData
    {
        /// <summary>
        /// Sizes every per-satellite array to 180 slots so one combined PRN can index all systems.
        /// The orbit type, the enabled-system flags and the troposphere model are fixed here and
        /// read by every later call.
        /// </summary>
        public UdObsData(int orbtype, int[] usedsys, TropAndIon.TropType troptype)
        {
            OrbitType = orbtype;
            UsedSystem = usedsys;
            Troptype = troptype;
            // The slot layout comes from GetFromRaw: GPS 0–34, GLONASS 35–66, BeiDou 67–130,
            // Galileo 131–170. The highest index written is 170, which fits within 180.
            S1 = new double[180];
            S2 = new double[180];
            Ele = new double[180];
            Azi = new double[180];
            SateClk = new double[180];
            Vx = new double[180];
            Vy = new double[180];
            Vz = new double[180];
            G = new double[180];
            I = new double[180];
            T = new double[180];

            SatePos = new Position.SpatialPosition[180];
            // Each slot gets its own SpatialPosition object. This lets ConvertToZxdp and Distance
            // run on a slot even before any satellite position has been stored in it.
            for (int i = 0; i < 180; i++)
            {
                SatePos[i] = new SpatialPosition();
            }
        }

        /// <summary>
        /// UpdateDetailInfo and GetSinglePosition test for 0 to select broadcast orbits. Their
        /// GLONASS branches need exactly 1 for precise orbits, while the other systems treat any
        /// non-zero value as precise.
        /// </summary>
        public int OrbitType; // 星历类型 0-广播星历 1-IGS精密星历，普通结果会用到卫星坐标
        public TropAndIon.TropType Troptype; // 对流层类型
        /// <summary>
        /// Only entries 0 to 3 are read, and each is compared with 0 before that system's
        /// satellites are positioned. The constructor replaces this initializer, so the array
        /// passed in needs at least four entries.
        /// </summary>
        public int[] UsedSystem = { 1, 0, 0, 0, 0, 0 }; //使用的卫星系统，依次为GPS、GLONASS、北斗、伽利略，其余为保留位

        public double[] S1, S2; //两个频点载噪比
        public double[] Ele; //卫星高度角
        public double[] Azi; //卫星方位角
        /// <summary>
        /// UpdateDetailInfo stores positions here after the Earth-rotation step. GetSinglePosition
        /// stores them without it and applies the rotation inside its solver loop instead.
        /// </summary>
        public SpatialPosition[] SatePos; //卫星坐标,历元时刻卫星信号发射时刻CGCS2000地球坐标
        public double[] Vx, Vy, Vz; //卫星速度
        /// <summary>
        /// Used as seconds: it is added to signal travel times in UpdateDetailInfo and multiplied
        /// by Constant.C in GetSinglePosition's residual.
        /// </summary>
        public double[] SateClk; //卫星钟差
        /// <summary>
        /// Only UpdateDetailInfo fills these. GetSinglePosition works out its own local troposphere
        /// and ionosphere values at its current receiver estimate.
        /// </summary>
        public double[] G, I, T; //计算出来的卫星几何距离，电离层改正，对流层改正



        /// <summary>
        /// 更新富余观测文件的数据
        /// </summary>
        /// <param name="rawobs"></param>
        public void GetFromRaw(EpochObserv rawobs)
        {
            // Copies each system's observations into the shared arrays at its combined index and
            // adds a satellite to prnAll when at least one frequency has a non-NaN phase and a
            // non-zero, non-NaN code. Entries for satellites missing this epoch are not reset, so
            // prnAll is the only record of which slots are current.
            int prn = 0;

            EpochTime = rawobs.EpochTime.Clone();
            // Emptying the three cut-angle lists leaves them empty until UpdateDetailInfo runs for
            // the new epoch.
            prnAll.Clear();
            prnForL1AboveCutAngle.Clear();
            prnForL2AboveCutAngle.Clear();
            prnForL1L2AboveCutAngle.Clear();
            // GPS PRNs are used directly as the index. Skipping PRN 35 and above keeps them from
            // overwriting the GLONASS slots that start at 35.
            for (int i = 0, iEnd = rawobs.Gps.obsnum; i < iEnd; i++) // gps
            {
                if (rawobs.Gps.GpsObsevN[i].Prn >= 35) continue;
                prn = rawobs.Gps.GpsObsevN[i].Prn;

                CA[prn] = rawobs.Gps.GpsObsevN[i].C1;
                CY[prn] = rawobs.Gps.GpsObsevN[i].P2;
                L1[prn] = rawobs.Gps.GpsObsevN[i].L1;
                L2[prn] = rawobs.Gps.GpsObsevN[i].L2;
                S1[prn] = rawobs.Gps.GpsObsevN[i].S1;
                S2[prn] = rawobs.Gps.GpsObsevN[i].S2;

                // A second-frequency channel that is known and has a non-zero code replaces the
                // P2/L2/S2 values in the CY, L2 and S2 slots.
                if (rawobs.Gps.GpsObsevN[i].Ch2A != Channel.UnKnown && Math.Abs(rawobs.Gps.GpsObsevN[i].C2A) > 0.0) // Y码的替代值
                {
                    CY[prn] = rawobs.Gps.GpsObsevN[i].C2A;
                    L2[prn] = rawobs.Gps.GpsObsevN[i].L2A;
                    S2[prn] = rawobs.Gps.GpsObsevN[i].S2A;
                }

                // One valid frequency pair is enough to list the satellite. The per-frequency
                // split is left to UpdateDetailInfo.
                if ((!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0) || (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0))
                {
                    prnAll.Add(prn);
                }
            }
            for (int i = 0, iEnd = rawobs.Glo.obsnum; i < iEnd; i++) // glonass
            {
                if (rawobs.Glo.GlonassObsevN[i].Prn >= 32) continue;
                // Offset 35 places GLONASS PRN 7 at slot 42. The limit of 32 keeps the highest
                // slot at 66.
                prn = rawobs.Glo.GlonassObsevN[i].Prn + 35;

                CA[prn] = rawobs.Glo.GlonassObsevN[i].C1;
                CY[prn] = rawobs.Glo.GlonassObsevN[i].P2;
                L1[prn] = rawobs.Glo.GlonassObsevN[i].L1;
                L2[prn] = rawobs.Glo.GlonassObsevN[i].L2;
                S1[prn] = rawobs.Glo.GlonassObsevN[i].S1;
                S2[prn] = rawobs.Glo.GlonassObsevN[i].S2;

                if ((!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0) || (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0))
                {
                    prnAll.Add(prn);
                }
            }

            for (int i = 0, iEnd = rawobs.Cmp.obsnum; i < iEnd; i++) // compass系列
            {
                if (rawobs.Cmp.CmpObsevN[i].Prn >= 64) continue;
                // Offset 67 places BeiDou PRN 5 at slot 72. The limit of 64 keeps the highest slot
                // at 130, just below Galileo.
                prn = rawobs.Cmp.CmpObsevN[i].Prn + 35 + 32;

                CA[prn] = rawobs.Cmp.CmpObsevN[i].C1;
                CY[prn] = rawobs.Cmp.CmpObsevN[i].P2;
                L1[prn] = rawobs.Cmp.CmpObsevN[i].L1;
                L2[prn] = rawobs.Cmp.CmpObsevN[i].L2;
                S1[prn] = rawobs.Cmp.CmpObsevN[i].S1;
                S2[prn] = rawobs.Cmp.CmpObsevN[i].S2;

                if ((!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0) || (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0))
                {
                    prnAll.Add(prn);
                }
            }
            for (int i = 0, iEnd = rawobs.Gal.obsnum; i < iEnd; i++) // 伽利略系列
            {
                if (rawobs.Gal.GALObsevN[i].Prn >= 40) continue;
                // Offset 131 places Galileo PRN 11 at slot 142. The limit of 40 keeps the highest
                // slot at 170.
                prn = rawobs.Gal.GALObsevN[i].Prn + 35 + 32 + 64;

                CA[prn] = rawobs.Gal.GALObsevN[i].C1;
                // For Galileo the C5/L5/S5 signals go into the CY/L2/S2 slots. Every later "second
                // frequency" test therefore means that signal for these satellites.
                CY[prn] = rawobs.Gal.GALObsevN[i].C5;
                L1[prn] = rawobs.Gal.GALObsevN[i].L1;
                L2[prn] = rawobs.Gal.GALObsevN[i].L5;
                S1[prn] = rawobs.Gal.GALObsevN[i].S1;
                S2[prn] = rawobs.Gal.GALObsevN[i].S5;

                if ((!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0) || (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0))
                {
                    prnAll.Add(prn);
                }
            }

            // prnAll ends up in ascending order. GetSinglePosition depends on this, because its
            // BinarySearch runs on a list copied from it in the same order.
            prnAll.Sort();
        }
        /// <summary>
        /// 更新富余观测文件的数据
        /// </summary>
        /// <param name="rawobs"></param>
        public void GetFromRaw(EpochObserv rawobs, EpochPosResult OneEpochResult)
        {
            // This overload subtracts the receiver clock from an earlier solution (in metres) from
            // every code observation; a missing code, stored as 0, stays 0. Phase and SNR are
            // unchanged. Galileo is not loaded here.
            var devClk = OneEpochResult.clk;
            int prn = 0;

            EpochTime = rawobs.EpochTime.Clone(); // 更新观测文件的历元
            prnAll.Clear();
            prnForL1AboveCutAngle.Clear();
            prnForL2AboveCutAngle.Clear();
            prnForL1L2AboveCutAngle.Clear();
            for (int i = 0, iEnd = rawobs.Gps.obsnum; i < iEnd; i++) // gps
            {
                if (rawobs.Gps.GpsObsevN[i].Prn >= 35) continue;
                prn = rawobs.Gps.GpsObsevN[i].Prn;

                // A code of 22,000,000.0 m with clk 150.0 becomes 21,999,850.0. A code of 0 stays
                // 0, and a NaN code stays NaN, so the validity test below still rejects both.
                CA[prn] = rawobs.Gps.GpsObsevN[i].C1 - (rawobs.Gps.GpsObsevN[i].C1 != 0 ? devClk : 0);
                CY[prn] = rawobs.Gps.GpsObsevN[i].P2 - (rawobs.Gps.GpsObsevN[i].P2 != 0 ? devClk : 0);
                L1[prn] = rawobs.Gps.GpsObsevN[i].L1;
                L2[prn] = rawobs.Gps.GpsObsevN[i].L2;
                S1[prn] = rawobs.Gps.GpsObsevN[i].S1;
                S2[prn] = rawobs.Gps.GpsObsevN[i].S2;

                if ((!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0) ||
                    (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0))
                {
                    prnAll.Add(prn);
                }
            }
            for (int i = 0, iEnd = rawobs.Glo.obsnum; i < iEnd; i++) // glonass
            {
                if (rawobs.Glo.GlonassObsevN[i].Prn >= 32) continue;
                prn = rawobs.Glo.GlonassObsevN[i].Prn + 35;

                CA[prn] = rawobs.Glo.GlonassObsevN[i].C1 - (rawobs.Glo.GlonassObsevN[i].C1 != 0 ? devClk : 0);
                CY[prn] = rawobs.Glo.GlonassObsevN[i].P2 - (rawobs.Glo.GlonassObsevN[i].P2 != 0 ? devClk : 0);
                L1[prn] = rawobs.Glo.GlonassObsevN[i].L1;
                L2[prn] = rawobs.Glo.GlonassObsevN[i].L2;
                S1[prn] = rawobs.Glo.GlonassObsevN[i].S1;
                S2[prn] = rawobs.Glo.GlonassObsevN[i].S2;

                // This is the same test as the GPS one without the inner parentheses. Since &&
                // binds tighter than ||, it evaluates identically.
                if (!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0 || !Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0)
                {
                    prnAll.Add(prn);
                }
            }

            for (int i = 0, iEnd = rawobs.Cmp.obsnum; i < iEnd; i++) // compass系列
            {
                if (rawobs.Cmp.CmpObsevN[i].Prn >= 64) continue;
                prn = rawobs.Cmp.CmpObsevN[i].Prn + 35 + 32;

                CA[prn] = rawobs.Cmp.CmpObsevN[i].C1 - (rawobs.Cmp.CmpObsevN[i].C1 != 0 ? devClk : 0);
                CY[prn] = rawobs.Cmp.CmpObsevN[i].P2 - (rawobs.Cmp.CmpObsevN[i].P2 != 0 ? devClk : 0);
                L1[prn] = rawobs.Cmp.CmpObsevN[i].L1;
                L2[prn] = rawobs.Cmp.CmpObsevN[i].L2;
                S1[prn] = rawobs.Cmp.CmpObsevN[i].S1;
                S2[prn] = rawobs.Cmp.CmpObsevN[i].S2;

                if (!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0 || !Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0)
                {
                    prnAll.Add(prn);
                }
            }
            // Sorted for the same reason as in the first overload. Galileo slots keep whatever
            // values they already held and are not added to prnAll here.
            prnAll.Sort();
        }

        /// <summary>
        /// 更新每历元比较后的高度角截止等详细信息
        /// </summary>
        /// <param name="StationPos">测站坐标</param>
        public void UpdateDetailInfo(SpatialPosition StationPos, double cutAngleMin)
        {
            // For each satellite in prnAll whose system is enabled, this solves the emission time,
            // then stores position, velocity, clock, elevation, azimuth and G, T, I. Satellites
            // above the cut angle go into the per-frequency lists. GetFromRaw must run first for
            // the epoch, and StationPos must be in the same Earth-fixed frame as the ephemerides.
            prnForL1AboveCutAngle.Clear();
            prnForL2AboveCutAngle.Clear();
            prnForL1L2AboveCutAngle.Clear();
            for (int i = 0; i < prnAll.Count; i++)
            {
                var prn = prnAll[i];

                // This is the first guess of travel time from the pseudorange. For example,
                // 21,000,000 m divided by the speed of light is about 0.07 s.
                double trvl = CA[prn] / Constant.C;//观测伪距初始传播时间, 站址伪距
                double dis = 0;//卫星与测站几何距离
                double devClk = 0;//卫星钟差改正量
                double clkSum = 0;
                SpatialPosition Pos = new SpatialPosition(); // 卫星坐标
                // -99 is only a placeholder for the out argument. The broadcast GLONASS call
                // overwrites it whenever it succeeds.
                Int16 glochannel = -99; // GLO偶尔会得不到信道数 赋值只是为了作参数
                bool isGetPos = false;
                GPStime tm = this.EpochTime - trvl; // 卫星信号发射时间
                GPStime lasttm = new GPStime();
                // Systems are dispatched by Constant.GetSatSys. The offsets passed below (prn-35,
                // prn-67, prn-131) undo the slot offsets added in GetFromRaw.
                if (Constant.GetSatSys(prn) == 0)
                {
                    if (UsedSystem[0] == 0) continue;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        // This loop refines the emission time at most 10 times. Each pass takes
                        // the satellite position and clock at tm, and the next tm comes from them.
                        // isGetPos becomes true only when two successive times agree within 1e-8
                        // s.
                        for (int ti = 0; ti < 10; ti++)
                        {
                            if (Satellite.GetPositionBRDC(tm, prn, out Pos, out devClk))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                // Expanding clkSum gives trvl = CA/C + devClk, which does not
                                // depend on dis. tm therefore settles once the satellite clock
                                // returned for consecutive times stops changing by more than 1e-8
                                // s.
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                // An ephemeris lookup failure ends the search at once. The
                                // satellite is then skipped by the check after the branch.
                                isGetPos = false;
                                break;
                            }
                        }
                    }
                    else // 如果是精密星历 用精密星历
                    {
                        for (int ti = 0; ti < 10; ti++)
                        {
                            if (PreciseSatellite.GetPrecisePositionAndClk(tm, prn, out Pos, out devClk))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                isGetPos = false;
                                break;
                            }
                        }
                    }
                    // A satellite that failed the lookup or used all 10 passes without converging
                    // keeps its previous arrays. It is also left out of every cut-angle list.
                    if (!isGetPos) continue;

                    // 获取卫星速度
                    SpatialPosition Pos1 = new SpatialPosition();
                    // Velocity is a backward difference over 0.01 s. A 30 m change in x between
                    // tm-0.01 and the last lookup gives Vx = 3000 m/s.
                    double tspan = 0.01;
                    if (OrbitType == 0)// 如果是广播星历
                    {
                        isGetPos = Satellite.GetPositionBRDC(tm - tspan, prn, out Pos1, out double devClk1);
                    }
                    else // 如果是精密星历 用精密星历
                    {
                        isGetPos = PreciseSatellite.GetPrecisePositionAndClk(tm - tspan, prn, out Pos1, out double devClk1);
                    }
                    if (!isGetPos) continue;


                    Vx[prn] = (Pos.x - Pos1.x) / tspan;
                    Vy[prn] = (Pos.y - Pos1.y) / tspan;
                    Vz[prn] = (Pos.z - Pos1.z) / tspan;

                    // 进行地球自转改正
                    SpatialPosition PosR = new SpatialPosition();
                    // The position is rotated about the z axis by the angle the Earth turns during
                    // the geometric travel time dis/C. This expresses it in the Earth-fixed frame
                    // at reception. The GPS, BeiDou and Galileo branches write the result into
                    // PosR and read Pos unchanged.
                    double toe = dis / Constant.C;
                    PosR.x = Math.Cos(Constant.we * toe) * Pos.x + Math.Sin(Constant.we * toe) * Pos.y;
                    PosR.y = -1 * Math.Sin(Constant.we * toe) * Pos.x + Math.Cos(Constant.we * toe) * Pos.y;
                    PosR.z = Pos.z;
                    // 地球自转改正
                    SatePos[prn] = PosR.Clone();
                    SateClk[prn] = devClk;
                }
                else if (Constant.GetSatSys(prn) == 1)
                {
                    if (this.UsedSystem[1] == 0)
                        continue;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        for (int ti = 0; ti < 10; ti++)
                        {
                            // GLONASS broadcast positions come from a separate routine that also
                            // returns the frequency channel, which is kept for slot storage below.
                            if (GloSatellite.GetGloSatPosInPZ90(prn - 35, tm, out Pos, out devClk, out glochannel))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                isGetPos = false;
                                break;
                            }
                        }
                        if (!isGetPos) continue;
                        SpatialPosition Pos1 = new SpatialPosition();
                        double tspan = 0.01;
                        if (!GloSatellite.GetGloSatPosInPZ90(prn - 35, tm - tspan, out Pos1, out double devClk1, out glochannel)) continue;
                        Vx[prn] = (Pos.x - Pos1.x) / tspan;
                        Vy[prn] = (Pos.y - Pos1.y) / tspan;
                        Vz[prn] = (Pos.z - Pos1.z) / tspan;
                        // Glonass地球自转改正需要另外网上有表明不用改正...
                        double toe = dis / Constant.C;
                        // The original x is saved because the y formula needs it after Pos.x has
                        // been overwritten in place.
                        double X1Wr = Pos.x;
                        // This is the same rotation formula as the other systems, using a literal
                        // rate instead of Constant.we. Over a 0.067 s travel time it turns about
                        // 4.9e-6 rad.
                        Pos.x = Math.Cos(7.292115e-5 * toe) * Pos.x + Math.Sin(7.292115e-5 * toe) * Pos.y;
                        Pos.y = -1 * Math.Sin(7.292115e-5 * toe) * X1Wr + Math.Cos(7.292115e-5 * toe) * Pos.y;

                        SpatialPosition PosR = new SpatialPosition();
                        // Fixed offsets are added to the rotated broadcast position before it is
                        // stored.
                        PosR.x = 0 - 0.36 + Pos.x;
                        PosR.y = 0.00 + 0.08 + Pos.y;
                        PosR.z = 0.00 + 0.18 + Pos.z;

                        SatePos[prn] = PosR.Clone();
                        SateClk[prn] = devClk;
                        // The per-satellite channel table is written only by the GLONASS branches.
                        // Other systems leave their slots untouched.
                        channel[prn] = glochannel; //存放历元时刻每颗卫星对应信道数
                    }
                    else if (OrbitType == 1) // 如果是精密星历 用精密星历
                    {
                        // This branch runs only when OrbitType is exactly 1. With any other
                        // non-zero value, the GLONASS satellite reaches the elevation step below
                        // with whatever SatePos already held.
                        for (int ti = 0; ti < 10; ti++)
                        {
                            if (PreciseSatellite.GetPrecisePositionAndClk(tm, prn, out Pos, out devClk))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                isGetPos = false;
                                break;
                            }
                        }
                        if (!isGetPos) continue;
                        SpatialPosition Pos1 = new SpatialPosition();
                        double tspan = 0.01;
                        if (!PreciseSatellite.GetPrecisePositionAndClk(tm - tspan, prn, out Pos1, out double devClk1)) continue;

                        Vx[prn] = (Pos.x - Pos1.x) / tspan;
                        Vy[prn] = (Pos.y - Pos1.y) / tspan;
                        Vz[prn] = (Pos.z - Pos1.z) / tspan;

                        //对SP3格式星历进行地球自转效应改正，当使用IGS星历时，自转效应改正恰好抵消Glonass卫星的偏心改正
                        //故历元时刻计算出的卫星位置不作偏心改正
                        double toe = dis / Constant.C;
                        double X1Wr = Pos.x;
                        Pos.x = Math.Cos(Constant.we * toe) * Pos.x + Math.Sin(Constant.we * toe) * Pos.y;
                        Pos.y = -1 * Math.Sin(Constant.we * toe) * X1Wr + Math.Cos(Constant.we * toe) * Pos.y;
                        // This store is replaced a few lines later by the transformed position.
                        // The rotated SP3 position is therefore not what remains in SatePos.
                        SatePos[prn] = Pos.Clone();
                        SateClk[prn] = devClk;

                        SpatialPosition PosR = new SpatialPosition();
                        // This applies a fixed translation, a scale slightly above 1, and small
                        // cross-terms between the axes to the rotated SP3 position.
                        PosR.x = -0.47 + 1.000000022 * (Pos.x - 0.0000017280 * Pos.y - 0.000000005 * Pos.z);
                        PosR.y = -0.51 + 1.000000022 * (0.0000017280 * Pos.x + Pos.y - 0.000000012 * Pos.z);
                        PosR.z = -2 + 1.000000022 * (0.000000005 * Pos.x + 0.000000012 * Pos.y + Pos.z);
                        SatePos[prn] = PosR.Clone(); //存放卫星坐标
                        SateClk[prn] = devClk; //存放卫星钟改正
                        // For precise orbits the channel comes from Constant.GetGloChannel instead
                        // of an ephemeris record.
                        channel[prn] = (Int16)Constant.GetGloChannel(prn - 35); //存放历元时刻每颗卫星对应信道数

                    }
                }
                else if (Constant.GetSatSys(prn) == 2)
                {
                    if (UsedSystem[2] == 0) continue;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        for (int ti = 0; ti < 10; ti++)
                        {
                            if (CmpSatellite.GetPositionBRDC(tm, prn - 67, out Pos, out devClk))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                isGetPos = false;
                                break;
                            }
                        }
                    }
                    else // 如果是精密星历 用精密星历
                    {
                        for (int ti = 0; ti < 10; ti++)
                        {
                            if (PreciseSatellite.GetPrecisePositionAndClk(tm, prn, out Pos, out devClk))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                isGetPos = false;
                                break;
                            }
                        }
                    }
                    if (!isGetPos)
                    {
                        continue;
                    }
                    SpatialPosition Pos1 = new SpatialPosition();
                    double tspan = 0.01;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        isGetPos = CmpSatellite.GetPositionBRDC(tm - tspan, prn - 67, out Pos1, out double devClk1);
                    }
                    else // 如果是精密星历 用精密星历
                    {
                        // The false assignment is immediately replaced by the result of the
                        // precise lookup.
                        isGetPos = false;
                        isGetPos = PreciseSatellite.GetPrecisePositionAndClk(tm - tspan, prn, out Pos1, out double devClk1);
                    }
                    if (!isGetPos) continue;

                    // 获取卫星速度
                    Vx[prn] = (Pos.x - Pos1.x) / tspan;
                    Vy[prn] = (Pos.y - Pos1.y) / tspan;
                    Vz[prn] = (Pos.z - Pos1.z) / tspan;

                    // 进行地球自转改正
                    SpatialPosition PosR = new SpatialPosition();
                    double toe = dis / Constant.C;
                    PosR.x = Math.Cos(Constant.we * toe) * Pos.x + Math.Sin(Constant.we * toe) * Pos.y;
                    PosR.y = -1 * Math.Sin(Constant.we * toe) * Pos.x + Math.Cos(Constant.we * toe) * Pos.y;
                    PosR.z = Pos.z;

                    SatePos[prn] = PosR.Clone();
                    SateClk[prn] = devClk;
                }
                else if (Constant.GetSatSys(prn) == 3)
                {
                    // Galileo is handled only with broadcast orbits. With any other OrbitType,
                    // isGetPos stays false and the satellite is skipped at the check below.
                    if (UsedSystem[3] == 0) continue;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        for (int ti = 0; ti < 10; ti++)
                        {
                            if (GalSatellite.GetPositionBRDC(tm, prn - 131, out Pos, out devClk))
                            {
                                dis = SpatialPosition.Distance(Pos, StationPos);
                                lasttm = tm.Clone();
                                clkSum = (CA[prn] - dis) / Constant.C + devClk;
                                trvl = dis / Constant.C + clkSum;
                                tm = EpochTime - trvl;
                                if (Math.Abs(tm - lasttm) < 1e-8)
                                {
                                    isGetPos = true;
                                    break;
                                }
                            }
                            else
                            {
                                isGetPos = false;
                                break;
                            }
                        }
                    }
                    if (!isGetPos) continue;
                    SpatialPosition Pos1 = new SpatialPosition();
                    double tspan = 0.01;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        isGetPos = GalSatellite.GetPositionBRDC(tm - tspan, prn - 131, out Pos1, out double devClk1);
                    }
                    if (!isGetPos) continue;

                    // 获取卫星速度
                    Vx[prn] = (Pos.x - Pos1.x) / tspan;
                    Vy[prn] = (Pos.y - Pos1.y) / tspan;
                    Vz[prn] = (Pos.z - Pos1.z) / tspan;

                    // 进行地球自转改正
                    SpatialPosition PosR = new SpatialPosition();
                    double toe = dis / Constant.C;
                    PosR.x = Math.Cos(Constant.we * toe) * Pos.x + Math.Sin(Constant.we * toe) * Pos.y;
                    PosR.y = -1 * Math.Sin(Constant.we * toe) * Pos.x + Math.Cos(Constant.we * toe) * Pos.y;
                    PosR.z = Pos.z;

                    SatePos[prn] = PosR.Clone();
                    SateClk[prn] = devClk;
                }


                // This runs for every prn that was not skipped above. It converts SatePos to local
                // n, e, u components around the station.
                PlanePosition PosZxdp = SatePos[prn].ConvertToZxdp(StationPos);
                // 计算卫星高度角 并且赋值

                if ((PosZxdp.n * PosZxdp.n + PosZxdp.e * PosZxdp.e) == 0)
                    Ele[prn] = Math.PI / 2;
                else
                    Ele[prn] = Math.Atan(PosZxdp.u / Math.Sqrt(PosZxdp.n * PosZxdp.n + PosZxdp.e * PosZxdp.e));
                // 计算卫星方位角并赋值
                Azi[prn] = Constant.GetAziRad(PosZxdp.n, PosZxdp.e);
                // 计算改正数
                G[prn] = SpatialPosition.Distance(SatePos[prn], StationPos);
                // The troposphere and ionosphere delays use the station position and the elevation
                // just computed. The ionosphere call also takes EpochTime.Second and the azimuth.
                T[prn] = TropDelay.GetTropDelay(Troptype, StationPos, Ele[prn]);
                I[prn] = IonDelay.GetIon(StationPos, EpochTime.Second, Ele[prn], Azi[prn]);

                // Ele is in radians from Math.Atan, so cutAngleMin must also be radians. For
                // example, 10° is 0.1745.
                if (Ele[prn] >= cutAngleMin)
                {
                    // prnForL1L2AboveCutAngle is a subset of the L1 list. The L2 list is filled
                    // independently, so a satellite with only a valid second frequency appears in
                    // it alone.
                    if (!Double.IsNaN(CA[prn]) && !Double.IsNaN(L1[prn]) && Math.Abs(CA[prn]) > 0)//单点定位用
                    {
                        prnForL1AboveCutAngle.Add(prn);
                        if (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0)//单点测速用
                        {
                            prnForL1L2AboveCutAngle.Add(prn);

                        }
                    }
                    if (!Double.IsNaN(CY[prn]) && !Double.IsNaN(L2[prn]) && Math.Abs(CY[prn]) > 0)//相对定位用
                    {
                        prnForL2AboveCutAngle.Add(prn);
                    }
                }

            }
            // Sorting keeps the lists in ascending combined-PRN order, even though prnAll order
            // already mostly gives it.
            prnForL1AboveCutAngle.Sort();
            prnForL2AboveCutAngle.Sort();
            prnForL1L2AboveCutAngle.Sort();
        }
        /// <summary>
        /// 单点定位
        /// </summary>
        /// <param name="trueAntiHeight"></param>
        /// <param name="siglePosResult"></param>
        /// <returns></returns>
        public bool GetSinglePosition(double trueAntiHeight, out EpochPosResult siglePosResult)
        {
            // This positions each usable satellite once at EpochTime minus CA/C, without iterating
            // on the emission time. It then runs up to 10 Gauss–Newton passes for X, Y, Z plus one
            // clock per system present. The weights are reweighted with CalPxishu_Yang, and
            // satellites whose factor is zero are dropped. It returns false when there are too few
            // satellites, when the solve throws, or when the variance ratio X exceeds 10.
            int i = 0;
            int numGPS = 0, numGLO = 0, numBDS2 = 0, numBDS3 = 0, numGAL = 0;
            int realGPSNum = 0, realGLONum = 0, realBDS2Num = 0, realBDS3Num = 0, realGALNum = 0;
            List<int> prn2 = new List<int>();
            int prn = 0;
            for (i = 0; i < this.prnAll.Count; i++)
            {
                prn = prnAll[i];
                // Codes below 100 m, which includes the 0 stored for a missing code, are not used
                // for positioning.
                if (Double.IsNaN(CA[prn]) || Double.IsNaN(L1[prn]) || CA[prn] < 100.0) continue;

                if (prn <= 35) //GPS
                {
                    if (this.UsedSystem[0] == 0) continue;
                    double trvl = CA[prn] / Constant.C;
                    double devClk = 0;
                    SpatialPosition Pos = new SpatialPosition();
                    bool isGetPos = false;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        // The emission time here is simply EpochTime - CA/C. No satellite clock or
                        // light-time iteration is applied to it.
                        isGetPos = Satellite.GetPositionBRDC(EpochTime - trvl, prn, out Pos, out devClk);
                    }
                    else // 如果是精密星历 用精密星历
                    {
                        isGetPos = PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl, prn, out Pos, out devClk);
                    }
                    if (!isGetPos) continue;
                    SpatialPosition Pos1 = new SpatialPosition();
                    double tspan = 0.01;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        isGetPos = Satellite.GetPositionBRDC(EpochTime - trvl - tspan, prn, out Pos1, out double devClk1);
                    }
                    else // 如果是精密星历 用精密星历
                    {
                        isGetPos = PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl - tspan, prn, out Pos1, out double devClk1);
                    }
                    if (!isGetPos) continue;
                    // 获取卫星速度
                    Vx[prn] = (Pos.x - Pos1.x) / tspan;
                    Vy[prn] = (Pos.y - Pos1.y) / tspan;
                    Vz[prn] = (Pos.z - Pos1.z) / tspan;

                    // The position is stored without the Earth-rotation step. The solver loop
                    // applies that step against its current receiver estimate.
                    this.SatePos[prn] = Pos.Clone();
                    this.SateClk[prn] = devClk;
                    prn2.Add(prn);
                    realGPSNum++;
                }
                else if (prn > 35 && prn < 67) // 格洛纳斯系统
                {
                    if (this.UsedSystem[1] == 0) continue;
                    double trvl = CA[prn] / Constant.C;

                    if (OrbitType == 0) // 如果是广播星历
                    {
                        // GLONASS broadcast positions get the same fixed offsets as in
                        // UpdateDetailInfo, but with no rotation before them here.
                        if (GloSatellite.GetGloSatPosInPZ90(prn - 35, EpochTime - trvl, out SpatialPosition Pos, out double devClk, out Int16 glochannel))
                        {
                            SpatialPosition Pos1 = new SpatialPosition();
                            double tspan = 0.01;
                            if (!GloSatellite.GetGloSatPosInPZ90(prn - 35, EpochTime - trvl - tspan, out Pos1, out double devClk1, out Int16 glochannel1)) continue;
                            Vx[prn] = (Pos.x - Pos1.x) / tspan;
                            Vy[prn] = (Pos.y - Pos1.y) / tspan;
                            Vz[prn] = (Pos.z - Pos1.z) / tspan;
                            // Glonass地球自转改正需要另外网上有表明不用改正...
                            SpatialPosition PosR = new SpatialPosition();
                            PosR.x = 0 - 0.36 + Pos.x;
                            PosR.y = 0.0 + 0.08 + Pos.y;
                            PosR.z = 0.0 + 0.18 + Pos.z;

                            this.SatePos[prn] = PosR.Clone();
                            this.SateClk[prn] = devClk;

                            prn2.Add(prn);
                            realGLONum++;
                        }
                    }
                    else if (OrbitType == 1) // 如果是精密星历 用精密星历
                    {
                        if (PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl, prn, out SpatialPosition Pos, out double devClk))// 如果使用精密星历 广播星历会不准
                        {
                            SpatialPosition Pos1 = new SpatialPosition();
                            double tspan = 0.01;
                            if (!PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl - tspan, prn, out Pos1, out double devClk1)) continue;
                            Vx[prn] = (Pos.x - Pos1.x) / tspan;
                            Vy[prn] = (Pos.y - Pos1.y) / tspan;
                            Vz[prn] = (Pos.z - Pos1.z) / tspan;
                            // Precise GLONASS positions are stored with no offset or transform.
                            this.SatePos[prn] = Pos;
                            this.SateClk[prn] = devClk;
                            prn2.Add(prn);
                            realGLONum++;
                        }
                    }
                }
                else if (prn > 67 && prn < 131) //北斗系统
                {
                    if (this.UsedSystem[2] == 0) continue;
                    double trvl = CA[prn] / Constant.C;
                    bool isGetPos = false;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        isGetPos = CmpSatellite.GetPositionBRDC(EpochTime - trvl, prn - 67, out SpatialPosition Pos, out double devClk);
                        if (isGetPos == true)
                        {
                            SpatialPosition Pos1 = new SpatialPosition();
                            double tspan = 0.01;
                            isGetPos = CmpSatellite.GetPositionBRDC(EpochTime - trvl - tspan, prn - 67, out Pos1, out double devClk1);
                            if (isGetPos) // 确保两次卫星位置都有 才进行下面操作
                            {
                                Vx[prn] = (Pos.x - Pos1.x) / tspan;
                                Vy[prn] = (Pos.y - Pos1.y) / tspan;
                                Vz[prn] = (Pos.z - Pos1.z) / tspan;
                                this.SatePos[prn] = Pos.Clone();
                                this.SateClk[prn] = devClk;
                                prn2.Add(prn);
                                // Slots 68–77, BeiDou PRN 1–10, get their own clock parameter.
                                // Higher BeiDou slots share the other BeiDou clock.
                                if (prn <= 77) realBDS2Num++;
                                else realBDS3Num++;
                            }

                        }
                    }
                    else if (OrbitType == 1) // 如果是精密星历 用精密星历
                    {
                        if (PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl, prn, out SpatialPosition Pos, out double devClk))
                        {
                            SpatialPosition Pos1 = new SpatialPosition();
                            double tspan = 0.01;
                            if (!PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl - tspan, prn, out Pos1, out double devClk1)) continue;
                            Vx[prn] = (Pos.x - Pos1.x) / tspan;
                            Vy[prn] = (Pos.y - Pos1.y) / tspan;
                            Vz[prn] = (Pos.z - Pos1.z) / tspan;
                            this.SatePos[prn] = Pos;
                            this.SateClk[prn] = devClk;
                            prn2.Add(prn);
                            if (prn <= 77) realBDS2Num++;
                            else realBDS3Num++;
                        }
                    }
                }

                else if (prn > 131)//伽利略系统
                {
                    if (this.UsedSystem[3] == 0) continue;
                    double trvl = CA[prn] / Constant.C;
                    bool isGetPos = false;
                    // This equals prn - 131, the Galileo PRN given to the broadcast routine. The
                    // precise routine takes the combined slot instead.
                    int gsatPrn = prn - 35 - 32 - 64;
                    SpatialPosition Pos;
                    double devClk;
                    if (OrbitType == 0) // 如果是广播星历
                    {
                        isGetPos = GalSatellite.GetPositionBRDC(EpochTime - trvl, gsatPrn, out Pos, out devClk);
                    }
                    else // 如果使用精密星历
                    {
                        isGetPos = PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl, prn, out Pos, out devClk);
                    }
                    if (isGetPos)
                    {
                        SpatialPosition Pos1 = new SpatialPosition();
                        double tspan = 0.01;
                        if (OrbitType == 0) // 如果是广播星历
                        {
                            isGetPos = GalSatellite.GetPositionBRDC(EpochTime - trvl - tspan, gsatPrn, out Pos1, out double devClk1);
                        }
                        else // 如果使用精密星历
                        {
                            isGetPos = PreciseSatellite.GetPrecisePositionAndClk(EpochTime - trvl - tspan, prn, out Pos1, out double devClk1);
                        }
                        if (isGetPos)
                        {
                            Vx[prn] = (Pos.x - Pos1.x) / tspan;
                            Vy[prn] = (Pos.y - Pos1.y) / tspan;
                            Vz[prn] = (Pos.z - Pos1.z) / tspan;
                            SpatialPosition Pos2 = new SpatialPosition(Pos);
                            this.SatePos[prn] = Pos2;
                            this.SateClk[prn] = devClk;
                            prn2.Add(prn);
                            realGALNum++;
                        }
                    }
                }
            }


            // 最小二乘解算坐标
            siglePosResult = new EpochPosResult();
            // Rejected satellites are removed from prn3 while prn2 keeps the full set.
            var prn3 = new List<int>(prn2);
            int n = prn3.Count; //观测值卫星个数

            // 初始值
            SpatialPosition RecPos = new SpatialPosition(100, 100, 100);
            // sigema0 is the reference standard deviation for the ratio X tested after the loop.
            double sigema0 = 10.0;
            double sigema = 10.0;
            Algorithm.Matrix Qxx = new Matrix(3, 3);
            double PDOP = 0.0;
            double X = 1.0;
            // Weights start at 1 for every satellite. They are then scaled or removed by the Yang
            // reweighting in each pass.
            Algorithm.Matrix P = new Matrix(n, n);
            for (i = 0; i < n; i++)
            {
                P[i, i] = 1;   //权矩阵
            }
            Matrix X0 = new Matrix();  //参数解

            // Accumulated receiver clocks in metres, in the order GPS, GLONASS, BeiDou 1–10, other
            // BeiDou, Galileo. They are carried across passes and enter each residual as systmD.
            double[] dtg = new double[5];
            Matrix Qxx1 = new Matrix(4, 4);
            // 迭代
            int sytemPrat = 0; // 记录钟差参数存在的卫星系统 0 1 2 3 4 代表GPS GLO BDS2 BDS3 GAL
            for (int iter = 0; iter < 10; iter++)
            {
                int paraNum = 3;
                int paraGPS = 0;
                int paraGLO = 0;
                int paraBDS2 = 0;
                int paraBDS3 = 0;
                int paraGAL = 0;
                numGPS = 0; numGLO = 0; numBDS2 = 0; numBDS3 = 0; numGAL = 0;
                // Clock columns are numbered from 3 in fixed system order, and only for systems
                // with satellites. With GPS and other-BeiDou present, paraNum is 5, paraGPS is 3
                // and paraBDS3 is 4; an absent system keeps index 0.
                if (realGPSNum > 0)
                {
                    paraNum++;
                    paraGPS = paraNum - 1;
                }
                if (realGLONum > 0)
                {
                    paraNum++;
                    paraGLO = paraNum - 1;
                }
                if (realBDS2Num > 0)
                {
                    paraNum++;
                    paraBDS2 = paraNum - 1;
                }
                if (realBDS3Num > 0)
                {
                    paraNum++;
                    paraBDS3 = paraNum - 1;
                }
                if (realGALNum > 0)
                {
                    paraNum++;
                    paraGAL = paraNum - 1;
                }



                Qxx1 = new Matrix(paraNum, paraNum);
                // 组建矩阵
                if (n < paraNum + 1) return false; //可见卫星数必须大于参数数

                Matrix B = new Matrix(n, paraNum);
                Matrix l = new Matrix(n, 1);

                for (i = 0; i < n; i++)
                {
                    prn = prn3[i];
                    // A copy is rotated so that SatePos itself stays unrotated for the next pass.
                    SpatialPosition Pos3 = new SpatialPosition(SatePos[prn]);
                    // The rotation angle comes from the travel time to the current receiver
                    // estimate, so it changes from pass to pass.
                    double dTtr = SpatialPosition.Distance(RecPos, Pos3) / Constant.C;
                    double X1t = Pos3.x;
                    Pos3.x = Math.Cos(Constant.we * dTtr) * Pos3.x + Math.Sin(Constant.we * dTtr) * Pos3.y;
                    Pos3.y = -1 * Math.Sin(Constant.we * dTtr) * X1t + Math.Cos(Constant.we * dTtr) * Pos3.y;
                    double r0 = SpatialPosition.Distance(RecPos, Pos3);
                    //计算高度角
                    PlanePosition PosZxdp = Pos3.ConvertToZxdp(RecPos);
                    double ele1 = 0.0;
                    if ((PosZxdp.n * PosZxdp.n + PosZxdp.e * PosZxdp.e) == 0)
                        ele1 = Math.PI / 2;
                    else
                        ele1 = Math.Atan(PosZxdp.u / Math.Sqrt(PosZxdp.n * PosZxdp.n + PosZxdp.e * PosZxdp.e));
                    // Negative elevations, which are likely while the estimate is still near
                    // (100,100,100), are clamped to 0 before the delay models are called.
                    ele1 = (ele1 < 0) ? 0 : ele1;
                    // 计算方位角
                    double azi1 = Constant.GetAziRad(PosZxdp.n, PosZxdp.e);

                    // This term is the literal coefficient times the dot product of the satellite
                    // velocity and rotated position. It enters the residual with a plus sign.
                    double relativeDev = 6.6712819039630410e-9 * (Vx[prn] * Pos3.x + Vy[prn] * Pos3.y + Vz[prn] * Pos3.z);
                    double T = TropAndIon.TropDelay.GetTropDelay(Troptype, RecPos, ele1); //高度角带入 求对流层
                    double I = TropAndIon.IonDelay.GetIon(RecPos, this.EpochTime.Second, ele1, azi1); //高度角 方位角带入 求电离层
                    //系数矩阵 
                    B[i, 0] = (Pos3.x - RecPos.x) / r0;
                    B[i, 1] = (Pos3.y - RecPos.y) / r0;
                    B[i, 2] = (Pos3.z - RecPos.z) / r0;

                    double systmD = 0.0;
                    if (prn < 35)//GPS
                    {
                        B[i, paraGPS] = -1;
                        ++numGPS;
                        systmD = dtg[0];
                    }
                    else if (prn > 35 && prn < 35 + 32)//GLONASS
                    {
                        B[i, paraGLO] = -1;
                        ++numGLO;
                        systmD = dtg[1];
                    }
                    else if (prn > 67 && prn <= 67 + 10)//BDS-2 GEO
                    {
                        B[i, paraBDS2] = -1;
                        ++numBDS2;
                        systmD = dtg[2];
                    }
                    else if (prn > 67 + 10 && prn <= 67 + 64)//BDS-3
                    {
                        B[i, paraBDS3] = -1;
                        ++numBDS3;
                        systmD = dtg[3];
                    }
                    else//GAL
                    {
                        B[i, paraGAL] = -1;
                        ++numGAL;
                        systmD = dtg[4];

                    }
                    //常数项矩阵
                    l[i, 0] = r0 - this.CA[prn] - Constant.C * this.SateClk[prn] + T + I + relativeDev - trueAntiHeight * Math.Sin(ele1) + systmD;
                }

                // 解算参数
                try
                {
                    // 改正方案
                    if ((realGPSNum > 0 && numGPS == 0) || (realGLONum > 0 && numGLO == 0) || (realBDS2Num > 0 && numBDS2 == 0) || (realBDS3Num > 0 && numBDS3 == 0) || (realGALNum > 0 && numGAL == 0))
                    {
                        realGPSNum = numGPS;
                        realGLONum = numGLO;
                        realBDS2Num = numBDS2;
                        realBDS3Num = numBDS3;
                        realGALNum = numGAL;
                        continue;
                    }
                    //单点定位常数项矩阵为正的说明求出的位置比真实位置远 钟差改正定位过量
                    Qxx1 = (B.Transpose() * P * B).InvertGaussJordan();

                    X0 = Qxx1 * (B.Transpose() * P * l);

                    Matrix V = l - B * X0;
                    // The a-posteriori standard deviation uses the redundancy n - paraNum. The
                    // earlier size check keeps this at least 1.
                    sigema = Math.Sqrt((V.Transpose() * P * V)[0, 0] / (n - paraNum));
                    // The ratio to sigema0² is tested after the loop. It fails above 10, which
                    // means sigema above about 31.6 m.
                    X = sigema * sigema / (sigema0 * sigema0);  //粗差检验统计量

                    Matrix Qvv = (P.InvertGaussJordan() - B * Qxx1 * B.Transpose()) * sigema * sigema; //残差协因数阵
                    // Yang Yuanxi法选权迭代
                    List<int> prn1 = new List<int>();
                    for (i = 0; i < n; i++)
                    {
                        // Each residual is standardized by its own cofactor. CalPxishu_Yang with
                        // limits 2.5 and 3.0 gives a factor that either scales the weight or, when
                        // zero, marks the satellite for removal.
                        double a = V[i, 0] / Math.Sqrt(Qvv[i, i]);
                        double paixishu = Constant.CalPxishu_Yang(a, 2.5, 3.0);
                        if (paixishu == 0) prn1.Add(prn3[i]);
                        else P[i, i] = P[i, i] * paixishu;
                    }
                    //删除权值为0的卫星 从观测文件和后续计算中删除
                    for (i = 0; i < prn1.Count; i++)
                    {
                        // BinarySearch needs prn3 in ascending order. This holds because prn2 was
                        // filled in prnAll order and removals keep it.
                        var index = prn3.BinarySearch(prn1[i]);
                        if (index >= 0)
                        {
                            prn3.RemoveAt(index);
                            n--;
                            // P is reduced at the same index as prn3 and n, so weights and rows
                            // stay aligned for the next pass.
                            P = P.Submatrix(index, index);
                        }
                    }
                }
                catch (Exception)//求解失败
                {
                    // Any failure during the solve or reweighting makes the whole epoch unsolved.
                    return false;
                }
                // 结果改正
                RecPos.x = RecPos.x + X0[0, 0];
                RecPos.y = RecPos.y + X0[1, 0];
                RecPos.z = RecPos.z + X0[2, 0];

                // This decision tree finds the X0 row of each present clock in the same order the
                // columns were numbered. sytemPrat records the first present system. Example: with
                // only GLONASS and other-BeiDou, it takes the else branch, sets sytemPrat to 1,
                // adds X0[3] to dtg[1] and X0[4] to dtg[3].
                if (paraGPS > 0)
                {
                    dtg[0] = dtg[0] + X0[3, 0];
                    sytemPrat = 0;
                    if (paraGLO > 0)
                    {
                        dtg[1] = dtg[1] + X0[4, 0];
                        if (paraBDS2 > 0)
                        {
                            dtg[2] = dtg[2] + X0[5, 0];
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[6, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[7, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[6, 0];
                            }
                        }
                        else
                        {
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[5, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[6, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[5, 0];
                            }
                        }

                    }
                    else
                    {
                        if (paraBDS2 > 0)
                        {
                            dtg[2] = dtg[2] + X0[4, 0];
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[5, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[6, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[5, 0];
                            }
                        }
                        else
                        {
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[4, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[5, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[4, 0];
                            }
                        }
                    }
                }
                else
                {
                    if (paraGLO > 0)
                    {
                        sytemPrat = 1;
                        dtg[1] = dtg[1] + X0[3, 0];
                        if (paraBDS2 > 0)
                        {
                            dtg[2] = dtg[2] + X0[4, 0];
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[5, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[6, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[5, 0];
                            }
                        }
                        else
                        {
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[4, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[5, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[4, 0];
                            }
                        }
                    }
                    else
                    {
                        if (paraBDS2 > 0)
                        {
                            sytemPrat = 2;
                            dtg[2] = dtg[2] + X0[3, 0];
                            if (paraBDS3 > 0)
                            {
                                dtg[3] = dtg[3] + X0[4, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[5, 0];
                            }
                            else
                            {
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[4, 0];
                            }
                        }
                        else
                        {
                            if (paraBDS3 > 0)
                            {
                                sytemPrat = 3;
                                dtg[3] = dtg[3] + X0[3, 0];
                                if (paraGAL > 0) dtg[4] = dtg[4] + X0[4, 0];
                            }
                            else if (paraGAL > 0)
                            {
                                sytemPrat = 4;
                                dtg[4] = dtg[4] + X0[3, 0];
                            }
                        }
                    }
                }
                // The loop stops early once the coordinate correction is shorter than 0.1 m.
                // Otherwise it ends after the tenth pass with the last correction applied.
                double max = Math.Sqrt(X0[0, 0] * X0[0, 0] + X0[1, 0] * X0[1, 0] + X0[2, 0] * X0[2, 0]);

                if (max < 0.1)//0.1m作为终止条件
                {
                    break;
                }
            }
            // This uses the X from the last pass that reached the solve.
            if (X > 10) // 认为计算有问题返回false
            {
                return false;
            }
            // PDOP comes from the unscaled cofactor matrix, so it reflects geometry only. The
            // covariance below is scaled by sigema².
            PDOP = Math.Sqrt(Qxx1[0, 0] + Qxx1[1, 1] + Qxx1[2, 2]);
            Algorithm.Matrix QxxAll = Qxx1 * (sigema * sigema);

            // 赋值
            for (i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    Qxx[i, j] = QxxAll[i, j];
                }
            }
            // This counts the satellites left after every rejection, not all that were positioned.
            siglePosResult.usedNum = (UInt16)prn3.Count;
            // 需要计算NED方差,将协方差矩阵中的XYZ 转换为NDE再获取方差
            GeoPosition blh = RecPos.ConvertToGeoPosition();
            // The XYZ covariance is rotated into the local frame at the solved latitude and
            // longitude to get horizontal and height standard deviations.
            Matrix CGCSToWoldXYZatPos = PositionTransform.GetXYZToxyHDiffMatrix(blh);// CGCS2000 bl下的 n d e-->WXYZ的转换矩阵

            Algorithm.Matrix QenuAll = CGCSToWoldXYZatPos * Qxx * CGCSToWoldXYZatPos.Transpose();
            siglePosResult.b = (float)blh.b;
            siglePosResult.l = (float)blh.l;
            siglePosResult.h = (float)blh.h;
            siglePosResult.PDOP = (float)PDOP;
            // This reports the clock of the first present system in metres, narrowed to float. The
            // second GetFromRaw overload subtracts it from each non-zero code.
            siglePosResult.clk = (float)dtg[sytemPrat]; //接收机钟差信息
            siglePosResult.Stdx = (float)Math.Sqrt(QenuAll[0, 0]);
            siglePosResult.Stdy = (float)Math.Sqrt(QenuAll[1, 1]);
            siglePosResult.Stdh = (float)Math.Sqrt(QenuAll[2, 2]);
            // Index 3 is the first clock parameter, which belongs to the same system as the
            // reported clk.
            siglePosResult.StdClk = (float)Math.Sqrt(QxxAll[3, 3]);
            siglePosResult.StdX = (float)Math.Sqrt(Qxx[0, 0]);
            siglePosResult.StdY = (float)Math.Sqrt(Qxx[1, 1]);
            siglePosResult.StdZ = (float)Math.Sqrt(Qxx[2, 2]);
            return true;
        }
    }
}
