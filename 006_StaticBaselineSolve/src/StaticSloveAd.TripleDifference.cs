/*
 * Estimates station B relative to fixed station A with an iterative weighted least-squares
 * adjustment of carrier-phase triple differences, then reports the baseline and its precision.
 * iTripSolve reads the shared SdEpochList, SolvePeriodList, PosA, PosB, SolvModeSelected and
 * quick-mode fields. For each epoch and each of three PRN groups, it forms double differences of
 * observed minus modelled phase against that group's reference satellite. It then differences each
 * one with the same satellite's value at the preceding epoch index, adding robustly weighted rows
 * to 3x3 normal equations. Up to ten passes relinearise around the updated position, and each
 * pass's unweighted RMS scales the next pass's outlier test. The last pass fills a
 * StaticSloveTriResult, which is appended to Staticline.SolveResultManage.StaticResultList, and
 * PosB is overwritten; an exception inside the adjustment returns false with neither effect.
 */
using System;
using GPSData;
using Position;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        /// <summary>
        /// 三角网平差
        /// </summary>
        public bool iTripSolve()
        {
            int i, j;

            // Per-PRN cache for L1 (preSuperB2 for L2): column 0 holds the epoch index of the last
            // stored value, columns 1-3 the position difference dp and column 4 the double
            // difference superb; -1 in column 0 marks an empty slot. Row count 171 means any PRN
            // in prnForSolve must be below 171.
            double[,] preSuperB1 = new double[171, 5];//存储卫星单差数据
            double[,] preSuperB2 = new double[171, 5];

            // A priori standard deviation of one triple difference: phase std times B1 times 2·√2
            // = √8, matching eight independent one-way phases if they share one std. It weights
            // the quick-mode prior and is the divisor in FCB.
            double s = Staticline.SolveConfig.PhaseStd * Constant.B1 * 2 * Math.Sqrt(2);// L1波长0.19029367279836486   // L2波长0.24421021342456824

            // Working copy that every pass linearises around, so PosB itself changes only after a
            // successful solve.
            SpatialPosition lastPosB = PosB.Clone();//上一次迭代的坐标
            Algorithm.Matrix Dposb = new Algorithm.Matrix();//最新坐标和平差坐标的差值

            int useprn1 = -1;//用来做参考星的卫星编号
            int useprn2 = -1;
            int useprn3 = -1;//用来做参考星的卫星编号
            // Divisor of the outlier statistic t; only the first pass uses 35, and later passes
            // use the previous pass's V2.
            double rms = 35;//初始单差中误差（假设每颗卫星单差中误差为35mm）
            // V2 collects the unweighted squared triple differences and V the weighted ones; each
            // pass turns them into standard deviations after solving.
            double V2 = 0;
            double V = 0;

            // st_N counts accepted rows and sets the degrees of freedom st_N − 3; gross_N counts
            // rows given zero weight.
            int st_N = 0;//参与平差的总方程个数
            int gross_N = 0;//剔除的方程个数

            PostProcess.StaticSloveTriResult result;
            GeoPosition geoposB;
            Algorithm.Matrix xyhdiffmatrix;
            PlanePosition stationA;
            PlanePosition stationB;
            GeoPosition geoposA;

            // Each pass rebuilds the normal equations around lastPosB. The loop ends after 10
            // passes or once the correction norm drops below 0.001; the result is built from the
            // last pass either way.
            for (int step = 0; step < 10; step++)
            {
                st_N = 0;
                gross_N = 0;
                V2 = 0;
                V = 0;
                // N and W are the weighted normal matrix and vector; W1 is the unweighted
                // counterpart of W used only for V2; l is one 1x3 design row, L its observation
                // and Px its 1x1 weight.
                Algorithm.Matrix N = new Algorithm.Matrix(3, 3);
                Algorithm.Matrix W = new Algorithm.Matrix(3, 1);
                Algorithm.Matrix W1 = new Algorithm.Matrix(3, 1);
                Algorithm.Matrix l = new Algorithm.Matrix(1, 3);
                Algorithm.Matrix L = new Algorithm.Matrix(1, 1);
                Algorithm.Matrix Px = new Algorithm.Matrix(1, 1);
                // Starts at -1 each pass, so the first usable epoch always clears both caches and
                // no pairing carries over from the previous pass.
                int ref_e = -1;


                for (i = 0; i < SdEpochList.Count; i++)//循环历元
                {
                    #region 获取该历元时间下的单差解算时段ID
                    // The first period whose inclusive StartIndex..EndIndex range contains epoch i
                    // is used; epochs outside every period are skipped without clearing the
                    // caches.
                    int periodID = -1;
                    for (int j1 = 0; j1 < SolvePeriodList.Count; j1++)
                    {
                        if (i >= SolvePeriodList[j1].StartIndex && i <= SolvePeriodList[j1].EndIndex)
                        {
                            periodID = j1;
                            break;
                        }
                    }
                    if (periodID == -1) //没有找到对应时间段 
                    {
                        continue;
                    }
                    #endregion

                    #region 检查参考星状态-如果选择的没有一颗参考星,则退出
                    // A period needs at least one reference satellite; such a period is skipped
                    // before ref_e is updated.
                    if (SolvePeriodList[periodID].RefSate == -1 && SolvePeriodList[periodID].RefSateGlo == -1 && SolvePeriodList[periodID].RefSateCmp == -1)
                    {
                        continue;
                    }
                    // One reference PRN per group: useprn1 for PRNs below 35, useprn2 for 36–66,
                    // useprn3 for 68 and above.
                    useprn1 = SolvePeriodList[periodID].RefSate;
                    useprn2 = SolvePeriodList[periodID].RefSateGlo;
                    useprn3 = SolvePeriodList[periodID].RefSateCmp;
                    #endregion

                    #region 参考星发生切换,则单差缓存置空
                    // Double differences taken against different references cannot be differenced
                    // with each other, so entering a new period invalidates every cached slot by
                    // setting only its epoch column to -1.
                    if (periodID != ref_e)//参考星发生强制切换
                    {
                        for (int ll = 0; ll < 171; ++ll)
                        {
                            preSuperB1[ll, 0] = -1;//存储卫星单差数据
                            preSuperB2[ll, 0] = -1;
                        }

                    }
                    ref_e = periodID;
                    #endregion
					// L1 is processed in every mode except SOLVE_UF, and L2 in every mode except
					// SOLVE_FIX, so other modes feed both frequencies into the same normal
					// equations.
					if (SolvModeSelected != PostProcess.StaticSloveMode.SOLVE_UF)
                    {
                        #region 参考星相位
                        // u1 is the scale factor handed to GetPhaseModSdf and must be set per
                        // group before each call: 1 for the first group, a ratio for GLONASS, a
                        // fixed value for the third group.
                        double u1 = 1;
                        double lTemp = Constant.B1;
                        double[] Pos1 = new double[3];
                        double phase1 = 0;

                        double[] Pos2 = new double[3];
                        double phase2 = 0;

                        //参考星3
                        double[] Pos3 = new double[3];
                        double phase3 = 0;

                        bool is_ref_phase1 = false;
                        bool is_ref_phase2 = false;
                        bool is_ref_phase3 = false;
                        //查看参考星是否包含在观测卫星里，存储参考星相位坐标信息
                        double channel1 = 0;
                        // A reference that is not in this epoch's prnForSolve leaves its flag
                        // false, so that whole group contributes nothing at this epoch.
                        // GetPhaseModSdf returns the satellite's vector Pos1 and modelled phase,
                        // from which the GetSdAntiCorrection value is removed.
                        if (SdEpochList[i].prnForSolve.Contains(useprn1))
                        {
                            u1 = 1;
                            SdEpochList[i].GetPhaseModSdf(u1, useprn1, PosA, lastPosB, out Pos1, out phase1);
                            double phase_errors = GetSdAntiCorrection(1, 0, Constant.B1, Constant.B2, SdEpochList[i].AEle[useprn1], SdEpochList[i].BEle[useprn1]);
                            phase1 -= phase_errors;
                            is_ref_phase1 = true;
                        }


                        if (SdEpochList[i].prnForSolve.Contains(useprn2))
                        {
                            // GLONASS satellites each have their own frequency, so u1 is F1²
                            // divided by the square of this reference's channel L1 frequency.
                            u1 = 1.0 * Constant.F1 * Constant.F1 / (Constant.GetGloL1Fre(SdEpochList[i].channel[useprn2]) * Constant.GetGloL1Fre(SdEpochList[i].channel[useprn2]));

                            SdEpochList[i].GetPhaseModSdf(u1, useprn2, PosA, lastPosB, out Pos2, out phase2);//计算改正数后的相位值
                            double phase_errors = GetSdAntiCorrection(1, 0, Constant.GetGloL1B1(SdEpochList[i].channel[useprn2]), Constant.GetGloL2B2(SdEpochList[i].channel[useprn2]), SdEpochList[i].AEle[useprn2], SdEpochList[i].BEle[useprn2]);
                            phase2 -= phase_errors;
                            // Keeps the reference's own channel wavelength, because lTemp is later
                            // replaced with the current satellite's value while the reference term
                            // at 202 must still use the reference's.
                            channel1 = Constant.GetGloL1B1(SdEpochList[i].channel[useprn2]);
                            is_ref_phase2 = true;
                        }

                        //参考星3
                        if (SdEpochList[i].prnForSolve.Contains(useprn3))
                        {
                            u1 = 1.0184327918525378;
                            SdEpochList[i].GetPhaseModSdf(u1, useprn3, PosA, lastPosB, out Pos3, out phase3);
                            double phase_errors = GetSdAntiCorrection(1, 0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[useprn3], SdEpochList[i].BEle[useprn3]);
                            phase3 -= phase_errors;
                            is_ref_phase3 = true;
                        }

                        if (is_ref_phase1 == false && is_ref_phase2 == false && is_ref_phase3 == false)
                        {
                            // Skips the rest of epoch i, including the L2 block, when no group has
                            // a usable L1 reference.
                            continue;
                        }
                        #endregion

                        for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)//循环卫星
                        {
                            int prn_c = SdEpochList[i].prnForSolve[j];

                            // References are the subtrahend of every double difference, so they
                            // form no row themselves.
                            if (prn_c == useprn1 || prn_c == useprn2 || prn_c == useprn3)
                            {
                                continue;
                            }


                            double[] curPos = new double[3];
                            double[] dp = new double[3];
                            double curPha = 0;
                            double superb = 0;


                            // PRN ranges choose the group; PRN 35 and 67 match no branch and fall
                            // to the continue below, as does a satellite whose group reference is
                            // missing.
                            if (prn_c < 35 && is_ref_phase1 == true)
                            {
                                u1 = 1;
                                SdEpochList[i].GetPhaseModSdf(u1, prn_c, PosA, lastPosB, out curPos, out curPha);
                                double phase_errors1 = GetSdAntiCorrection(1, 0, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn_c], SdEpochList[i].BEle[prn_c]);

                                curPha -= phase_errors1;

                                // dp is the current satellite's vector minus the reference's.
                                // Differencing dp between consecutive epochs later gives the
                                // design row.
                                dp[0] = curPos[0] - Pos1[0];
                                dp[1] = curPos[1] - Pos1[1];
                                dp[2] = curPos[2] - Pos1[2];


                                lTemp = Constant.B1;
                                // Observed minus modelled single difference in length units for
                                // this satellite, minus the same for the reference. A constant
                                // ambiguity in this double difference cancels once consecutive
                                // epochs are subtracted.
                                superb = lTemp * SdEpochList[i].L1[prn_c] - curPha - (lTemp * SdEpochList[i].L1[useprn1] - phase1);

                            }
                            else if (prn_c > 35 && prn_c < 67 && is_ref_phase2 == true)
                            {
                                // Same GLONASS scaling as for the reference, but using this
                                // satellite's own channel frequency.
                                u1 = 1.0 * Constant.F1 * Constant.F1 / (Constant.GetGloL1Fre(SdEpochList[i].channel[prn_c]) * Constant.GetGloL1Fre(SdEpochList[i].channel[prn_c]));
                                SdEpochList[i].GetPhaseModSdf(u1, prn_c, PosA, lastPosB, out curPos, out curPha);
                                double phase_errors1 = GetSdAntiCorrection(1, 0, Constant.GetGloL1B1(SdEpochList[i].channel[prn_c]), Constant.GetGloL2B2(SdEpochList[i].channel[prn_c]), SdEpochList[i].AEle[prn_c], SdEpochList[i].BEle[prn_c]);

                                curPha -= phase_errors1;


                                dp[0] = curPos[0] - Pos2[0];
                                dp[1] = curPos[1] - Pos2[1];
                                dp[2] = curPos[2] - Pos2[2];


                                lTemp = Constant.GetGloL1B1(SdEpochList[i].channel[prn_c]);
                                // Each side uses its own wavelength: lTemp for this satellite and
                                // channel1 for useprn2.
                                superb = lTemp * SdEpochList[i].L1[prn_c] - curPha - (channel1 * SdEpochList[i].L1[useprn2] - phase2);
                            }
                            else if (prn_c > 67 && is_ref_phase3 == true)
                            {
                                // Third group uses the same fixed factor as its reference.
                                u1 = 1.0184327918525378;
                                SdEpochList[i].GetPhaseModSdf(u1, prn_c, PosA, lastPosB, out curPos, out curPha);
                                double phase_errors1 = GetSdAntiCorrection(1, 0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prn_c], SdEpochList[i].BEle[prn_c]);

                                curPha -= phase_errors1;


                                dp[0] = curPos[0] - Pos3[0];
                                dp[1] = curPos[1] - Pos3[1];
                                dp[2] = curPos[2] - Pos3[2];


                                lTemp = Constant.B1_CMP;
                                superb = lTemp * SdEpochList[i].L1[prn_c] - curPha - (lTemp * SdEpochList[i].L1[useprn3] - phase3);


                            }
                            else
                            {
                                continue;
                            }
                            #region 误差断探测
                            double td = 0.0;
                            // A row is formed only when this PRN was stored at exactly the
                            // preceding epoch index. With cache index 4, epoch 5 pairs but epoch 6
                            // does not, after which slot 4 is overwritten.
                            if (i - preSuperB1[prn_c, 0] == 1 && preSuperB1[prn_c, 0] != -1)
                            {
                                td = superb - preSuperB1[prn_c, 4];
                                // Normalised triple difference: in the first pass, td = 70 gives t
                                // = 70 / 35 = 2. Later passes divide by the previous V2.
                                double t = (superb - preSuperB1[prn_c, 4]) / rms;

                                double st = Staticline.SolveConfig.GrossErrorTolerance;
                                // Weight from Constant.CalPxishu_Yang using t, 2.5 and the
                                // configured tolerance. An exact zero rejects the row.
                                Px[0, 0] = 1.0 * (Constant.CalPxishu_Yang(t, 2.5, st));
                                if (Px[0, 0] == 0)
                                {
                                    gross_N++;
                                }
                                else
                                {
                                    //计算抗差因子及标准方程，组成V1^T*V1  +  V2^T*V2
                                    V2 += td * td;
                                    // V accumulates Px·td² and V2 the unweighted td² for the same
                                    // accepted row, so both sums and st_N cover identical rows.
                                    V += td * Px[0, 0] * td;

                                    // Design row: change of dp between the previous and current
                                    // epoch, matching the triple-difference observation td.
                                    l[0, 0] = dp[0] - preSuperB1[prn_c, 1];
                                    l[0, 1] = dp[1] - preSuperB1[prn_c, 2];
                                    l[0, 2] = dp[2] - preSuperB1[prn_c, 3];

                                    L[0, 0] = td;

                                    // Adds lᵀPl to N and lᵀP·td to W; W1 adds the unweighted lᵀ·td
                                    // needed to reduce V2 after solving.
                                    N += l.Transpose() * Px * l;
                                    W += l.Transpose() * Px * L;
                                    W1 += l.Transpose() * L;


                                    st_N++;
                                }
                            }

                            // Stored for every satellite that reached a branch, including rejected
                            // ones and those with no predecessor, so the next epoch can pair with
                            // this one.
                            preSuperB1[prn_c, 0] = i;
                            preSuperB1[prn_c, 1] = dp[0];
                            preSuperB1[prn_c, 2] = dp[1];
                            preSuperB1[prn_c, 3] = dp[2];
                            preSuperB1[prn_c, 4] = superb;
                            #endregion

                        }
                    }



					if (SolvModeSelected != PostProcess.StaticSloveMode.SOLVE_FIX)
                    {
                        //双频解算相位获取

                        int j2;
                        // L2 repeats the L1 steps with L2 phases, selector (0, 1) for
                        // GetSdAntiCorrection and its own scale factors; the group-one factor here
                        // is Constant.C1_5.
                        double u2 = 1;
                        double lTemp = Constant.B2;
                        double[] Pos1 = new double[3];
                        double phase1 = 0;

                        double[] Pos2 = new double[3];
                        double phase2 = 0;

                        //参考星3
                        double[] Pos3 = new double[3];
                        double phase3 = 0;

                        bool is_ref_phase1 = false;
                        bool is_ref_phase2 = false;
                        bool is_ref_phase3 = false;

                        double channel2 = 0;

                        if (SdEpochList[i].prnForSolve.Contains(useprn1))
                        {
                            u2 = Constant.C1_5;
                            SdEpochList[i].GetPhaseModSdf(u2, useprn1, PosA, lastPosB, out Pos1, out phase1);
                            double phase_errors = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[i].AEle[useprn1], SdEpochList[i].BEle[useprn1]);
                            phase1 -= phase_errors;
                            is_ref_phase1 = true;
                        }


                        if (SdEpochList[i].prnForSolve.Contains(useprn2))
                        {
                            // GLONASS L2 factor is F1² divided by the square of the reference's
                            // channel L2 frequency.
                            u2 = 1.0 * Constant.F1 * Constant.F1 / (Constant.GetGloL2Fre(SdEpochList[i].channel[useprn2]) * Constant.GetGloL2Fre(SdEpochList[i].channel[useprn2]));

                            SdEpochList[i].GetPhaseModSdf(u2, useprn2, PosA, lastPosB, out Pos2, out phase2);
                            double phase_errors = GetSdAntiCorrection(0, 1, Constant.GetGloL1B1(SdEpochList[i].channel[useprn2]), Constant.GetGloL2B2(SdEpochList[i].channel[useprn2]), SdEpochList[i].AEle[useprn2], SdEpochList[i].BEle[useprn2]);
                            phase2 -= phase_errors;
                            // Reference's own channel L2 wavelength, used at 379 for the reference
                            // term.
                            channel2 = Constant.GetGloL2B2(SdEpochList[i].channel[useprn2]);
                            is_ref_phase2 = true;
                        }

                        //参考星3
                        if (SdEpochList[i].prnForSolve.Contains(useprn3))
                        {
                            // Third-group L2 factor used for both the reference and its
                            // satellites.
                            u2 = 1.7032461936225223;
                            SdEpochList[i].GetPhaseModSdf(u2, useprn3, PosA, lastPosB, out Pos3, out phase3);
                            double phase_errors = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[useprn3], SdEpochList[i].BEle[useprn3]);
                            phase3 -= phase_errors;
                            is_ref_phase3 = true;
                        }

                        // Skips only the remainder of this epoch, since the L2 block is its last
                        // step.
                        if (is_ref_phase1 == false && is_ref_phase2 == false && is_ref_phase3 == false)
                        {
                            continue;
                        }

                        for (j2 = 0; j2 < SdEpochList[i].prnForSolve.Count; j2++)
                        {
                            int prn_c = SdEpochList[i].prnForSolve[j2];

                            if (prn_c == useprn1 || prn_c == useprn2 || prn_c == useprn3)
                            {
                                continue;
                            }


                            double[] curPos = new double[3];
                            double[] dp = new double[3];
                            double curPha = 0;
                            double superb = 0;


                            // Same PRN grouping as L1, so PRN 35 and 67 are again skipped.
                            if (prn_c < 35 && is_ref_phase1 == true)
                            {
                                u2 = Constant.C1_5;
                                SdEpochList[i].GetPhaseModSdf(u2, prn_c, PosA, lastPosB, out curPos, out curPha);
                                double phase_errors1 = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn_c], SdEpochList[i].BEle[prn_c]);

                                curPha -= phase_errors1;


                                dp[0] = curPos[0] - Pos1[0];
                                dp[1] = curPos[1] - Pos1[1];
                                dp[2] = curPos[2] - Pos1[2];


                                lTemp = Constant.B2;
                                // L2 double difference with B2 as the wavelength for both sides.
                                superb = lTemp * SdEpochList[i].L2[prn_c] - curPha - (lTemp * SdEpochList[i].L2[useprn1] - phase1);
                            }
                            else if (prn_c > 35 && prn_c < 67 && is_ref_phase2 == true)
                            {
                                u2 = 1.0 * Constant.F1 * Constant.F1 / (Constant.GetGloL2Fre(SdEpochList[i].channel[prn_c]) * Constant.GetGloL2Fre(SdEpochList[i].channel[prn_c]));
                                SdEpochList[i].GetPhaseModSdf(u2, prn_c, PosA, lastPosB, out curPos, out curPha);
                                double phase_errors1 = GetSdAntiCorrection(0, 1, Constant.GetGloL1B1(SdEpochList[i].channel[prn_c]), Constant.GetGloL2B2(SdEpochList[i].channel[prn_c]), SdEpochList[i].AEle[prn_c], SdEpochList[i].BEle[prn_c]);

                                curPha -= phase_errors1;


                                dp[0] = curPos[0] - Pos2[0];
                                dp[1] = curPos[1] - Pos2[1];
                                dp[2] = curPos[2] - Pos2[2];

                                lTemp = Constant.GetGloL2B2(SdEpochList[i].channel[prn_c]);
                                // Current satellite's channel L2 wavelength times its own phase,
                                // minus channel2 times the reference phase.
                                superb = lTemp * SdEpochList[i].L2[prn_c] - curPha - (channel2 * SdEpochList[i].L2[useprn2] - phase2);
                            }
                            else if (prn_c > 67 && is_ref_phase3 == true)
                            {
                                u2 = 1.7032461936225223;
                                SdEpochList[i].GetPhaseModSdf(u2, prn_c, PosA, lastPosB, out curPos, out curPha);
                                double phase_errors1 = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prn_c], SdEpochList[i].BEle[prn_c]);

                                curPha -= phase_errors1;


                                dp[0] = curPos[0] - Pos3[0];
                                dp[1] = curPos[1] - Pos3[1];
                                dp[2] = curPos[2] - Pos3[2];

                                lTemp = Constant.B2_CMP;
                                superb = lTemp * SdEpochList[i].L2[prn_c] - curPha - (lTemp * SdEpochList[i].L2[useprn3] - phase3);

                            }
                            else
                            {
                                continue;
                            }


                            double td = 0.0;
                            // Same consecutive-index pairing as L1, but on the separate L2 cache,
                            // so L1 and L2 rows pair independently.
                            if (i - preSuperB2[prn_c, 0] == 1 && preSuperB2[prn_c, 0] != -1)
                            {
                                td = superb - preSuperB2[prn_c, 4];
                                double t = (superb - preSuperB2[prn_c, 4]) / rms;

                                double st = Staticline.SolveConfig.GrossErrorTolerance;
                                // Same weight function and threshold, scaled by the same rms as
                                // L1.
                                Px[0, 0] = 1.0 * (Constant.CalPxishu_Yang(t, 2.5, st));
                                if (Px[0, 0] == 0)
                                {
                                    gross_N++;
                                }
                                else
                                {
                                    //计算抗差因子及标准方程，组成V1^T*V1  +  V2^T*V2
                                    V2 += td * td;
                                    V += td * Px[0, 0] * td;


                                    // L2 row enters the same N, W and W1 as the L1 rows.
                                    l[0, 0] = dp[0] - preSuperB2[prn_c, 1];
                                    l[0, 1] = dp[1] - preSuperB2[prn_c, 2];
                                    l[0, 2] = dp[2] - preSuperB2[prn_c, 3];

                                    L[0, 0] = td;

                                    N += l.Transpose() * Px * l;
                                    W += l.Transpose() * Px * L;
                                    W1 += l.Transpose() * L;


                                    st_N++;
                                }
                            }




                            // Stored whether or not a row was formed, as for L1.
                            preSuperB2[prn_c, 0] = i;
                            preSuperB2[prn_c, 1] = dp[0];
                            preSuperB2[prn_c, 2] = dp[1];
                            preSuperB2[prn_c, 3] = dp[2];
                            preSuperB2[prn_c, 4] = superb;
                        }





                    }

                }



                Algorithm.Matrix det_m = new Algorithm.Matrix();

                try
                {
                    // In quick mode, with an approximate B and a 3x3 covariance available, adds a
                    // prior observation pulling B toward ApxPosB.
                    if (isQuickMode && ApxPosB != null && IniDPosB != null && IniDPosB.Columns == 3 && IniDPosB.Rows == 3)
                    {
                        // Prior weight is the inverse of IniDPosB scaled by s², so the prior and
                        // the triple differences share s² as unit weight.
                        Algorithm.Matrix pMatrix = IniDPosB.InvertGaussJordan() * s * s;

                        Algorithm.Matrix lmatrix = new Algorithm.Matrix(3, 1);

                        // Misclosure of the prior, taken as ApxPosB minus the current estimate.
                        lmatrix[0, 0] = (ApxPosB.x - lastPosB.x);
                        lmatrix[1, 0] = (ApxPosB.y - lastPosB.y);
                        lmatrix[2, 0] = (ApxPosB.z - lastPosB.z);

                        N += pMatrix;
                        W += pMatrix * lmatrix;
                        // W1 receives the unweighted misclosure, but V and V2 get no matching
                        // prior term.
                        W1 += lmatrix;


                    }

                    // Solves N·x = W for the 3-component correction; the inverse also serves as
                    // the cofactor matrix for Dposb.
                    Algorithm.Matrix final_cofactor = N.InvertGaussJordan();
                    det_m = final_cofactor * W;


                    lastPosB.x = lastPosB.x + det_m[0, 0];
                    lastPosB.y = lastPosB.y + det_m[1, 0];
                    lastPosB.z = lastPosB.z + det_m[2, 0];



                    // Correction length, compared with 0.001 below to end the iteration.
                    double testOfDoc = Math.Sqrt(det_m[0, 0] * det_m[0, 0] + det_m[1, 0] * det_m[1, 0] + det_m[2, 0] * det_m[2, 0]);

                    // Weighted residual sum via vᵀPv = ΣP·td² − Wᵀx. Dividing by st_N − 3 gives
                    // the unit-weight std, which needs more than three accepted rows to be finite.
                    // Dposb then scales the cofactor by V².
                    V -= (W.Transpose() * det_m)[0, 0];
                    V = Math.Sqrt(V / (st_N - 3));
                    //更新协方差阵
                    Dposb = final_cofactor * V * V;


                    // Unweighted counterpart, divided by st_N instead; the result becomes rms for
                    // the next pass's outlier test.
                    V2 -= (W1.Transpose() * det_m)[0, 0];//单差,-1缺陷
                    V2 = Math.Sqrt(V2 / (st_N));
                    rms = V2;

                    if (testOfDoc < 0.001)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    // Any exception in the solve or statistics aborts with no result added and
                    // PosB unchanged.
                    return false;
                }


            }
            //生成解算结果
            result = new PostProcess.StaticSloveTriResult();
            // Modes other than SOLVE_FIX and SOLVE_UF, which used both frequencies, are reported
            // as SOLVE_SEC_FIX.
            result.SolveMode = SolvModeSelected;
            if (SolvModeSelected != PostProcess.StaticSloveMode.SOLVE_FIX && SolvModeSelected != PostProcess.StaticSloveMode.SOLVE_UF)
            {
                result.SolveMode = PostProcess.StaticSloveMode.SOLVE_SEC_FIX;
            }


            // Baseline components from A to the final estimate; DXYZ is a new matrix built from
            // the last Dposb.
            result.DX = lastPosB.x - PosA.x;
            result.DY = lastPosB.y - PosA.y;
            result.DZ = lastPosB.z - PosA.z;
            result.DXYZ = new Algorithm.Matrix(Dposb);

            // Propagates the Cartesian covariance into the local frame as J·DXYZ·Jᵀ, with J
            // evaluated at B's geodetic position.
            geoposB = lastPosB.ConvertToGeoPosition();
            xyhdiffmatrix = PositionTransform.GetXYZToxyHDiffMatrix(geoposB);

            result.DxyH = xyhdiffmatrix * result.DXYZ * xyhdiffmatrix.Transpose();

            // Position std from the trace of DXYZ.
            result.StdPos = Math.Sqrt(result.DXYZ[0, 0] + result.DXYZ[1, 1] + result.DXYZ[2, 2]);

            result.Linelength = Math.Sqrt(result.DX * result.DX + result.DY * result.DY + result.DZ * result.DZ);

            // Relative error in parts per million: StdPos 0.005 over a length of 5000 gives 0.005
            // / 5000 · 1000000 = 1.
            result.RalitiveError = result.StdPos / result.Linelength * 1000000;

            // Length std from direction cosines DX/L, DY/L, DZ/L and only the diagonal of DXYZ.
            result.StdLength = Math.Sqrt(result.DX * result.DX / result.Linelength / result.Linelength * result.DXYZ[0, 0] + result.DY * result.DY / result.Linelength / result.Linelength * result.DXYZ[1, 1] + result.DZ * result.DZ / result.Linelength / result.Linelength * result.DXYZ[2, 2]);

            stationA = new PlanePosition();
            stationB = new PlanePosition();

            geoposA = PosA.ConvertToGeoPosition();

            // Both stations go through BLHtoxyh with the project's datum parameters, filling n, e
            // and u by reference; only u is used below.
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, geoposA.b, geoposA.l, geoposA.h, ref stationA.n, ref stationA.e, ref stationA.u);
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, geoposB.b, geoposB.l, geoposB.h, ref stationB.n, ref stationB.e, ref stationB.u);

            // Horizontal length is the slant length with the u difference removed by Pythagoras;
            // LineH is that difference.
            result.Linelength_Hori = Math.Sqrt(result.Linelength * result.Linelength - (stationB.u - stationA.u) * (stationB.u - stationA.u));
            result.LineH = stationB.u - stationA.u;



            // Degrees of freedom: accepted rows from the last pass minus the three coordinate
            // unknowns.
            result.nFree = st_N - 3;



            // Ratio of the posterior to the a priori unit-weight variance, V² / s².
            result.FCB = V * V / (s * s);

            result.Rms = V2;



            // Result is appended, not replaced, so each call adds one more entry.
            this.Staticline.SolveResultManage.StaticResultList.Add(result);

            // PosB becomes PosA plus the baseline, which equals the final lastPosB.
            PosB.x = PosA.x + result.DX;
            PosB.y = PosA.y + result.DY;
            PosB.z = PosA.z + result.DZ;


            return true;
        }

    }
}
