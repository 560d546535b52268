/*
 * Repairs cycle slips in the between-station single-difference phase data of each valid solve
 * period, and collects for each satellite the epoch arcs long enough to carry an ambiguity. For
 * every epoch that contains the period's reference satellite, each other satellite's
 * observed-minus-modelled phase is differenced against the reference. The change in that value
 * since the satellite's previous baseline epoch is then tested against a per-satellite threshold.
 * Jumps above 0.7 cycle are rounded and subtracted from that epoch and all later ones, while
 * smaller outliers, short runs and long-absent satellites are removed from prnForSolve. The pass
 * repeats up to ten times, rebuilding thresholds from each satellite's residual RMS until they
 * settle, and the surviving arcs are appended to AmbiguityList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PostProcess;
using GPSData;
using Position;

namespace StaticBaselineSolve
{
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        private static double inisdfD = 2.5e-3;// m
        private struct SDInTime
        {
            public int prn;
            public double sdIntime;// 单差序列
        }
        /// <summary>
        /// 不更新基线坐标，不固定模糊度，仅修复周跳
        /// </summary>
        public void iFixSlipsPre()
        {
            int i, j;
            // nMode is 1 when only L1 or only L2 is solved and 2 in the combined mode, where it
            // doubles the per-epoch counts in searchKk and iSearch to match the two residuals
            // summed into fWeightStd.
            int nMode = 1;
            if (!(SolvModeSelected == StaticSloveMode.L1 || SolvModeSelected == StaticSloveMode.L2)) // 综合解模式
            {
                nMode = 2;
            }
            // nMinOk is the shortest accepted arc in epochs, iCyclelimit caps each satellite's
            // jump threshold, and fGrossErrorTolerance scales a satellite's residual RMS into that
            // threshold.
            double nMinOk = Staticline.SolveConfig.MinSloveEpoch;
            double iCyclelimit = Staticline.SolveConfig.Cyclelimit;
            double fGrossErrorTolerance = Staticline.SolveConfig.GrossErrorTolerance;
            // The list is rebuilt on every call, and each valid period's arcs are appended at the
            // end of its loop.
            AmbiguityList.Clear();
            for (int kk = 0; kk < SolvePeriodList.Count; ++kk) // 多时段模糊度搜索
            {
                // A period whose reference satellite is -1 contributes no arcs.
                if (SolvePeriodList[kk].RefSate == -1) // 无效时段
                {
                    continue;
                }

                // The B-station position is passed as the second station to every GetPhaseModSdf
                // call in this period, and the method never changes it.
                SpatialPosition curPosA = PosB.Clone();
                int refSate = SolvePeriodList[kk].RefSate;
                // All per-satellite arrays are indexed directly by PRN, so a PRN must be below
                // 171. iSearch counts removals of the satellite from epochs, twice per epoch in
                // combined mode.
                int[] iSearch = new int[171];//搜索次数
                int[] cycleL1Sum = new int[171]; // L1周跳修复次数累计
                int[] cycleL2Sum = new int[171]; // L2周跳修复次数累计

                // deltaStatstics holds each satellite's jump threshold for the current pass.
                // fWeightStd holds the previous pass's RMS and starts at 1.0, so the first
                // threshold equals fGrossErrorTolerance.
                double[] deltaStatstics = new double[171];
                double[] fWeightStd = new double[171];
                for (i = 0; i < 171; i++)
                {
                    fWeightStd[i] = 1.0;
                }
                // Only column 0 (the last baseline epoch, -1 for none) and column 4 (that epoch's
                // residual) are used.
                double[,] satL1Pre = new double[171, 5];
                double[,] satL2Pre = new double[171, 5];
                // Satellites whose threshold has converged; later passes skip them, so their data
                // are not changed again.
                List<int> searchOkList = new List<int>(); // 已搜索出的卫星

                // Shared by all passes of this period: arcs are added as they close, and a
                // satellite's entries are dropped whenever its threshold has not converged.
                List<AmbiguityParm> thisPeriodList = new List<AmbiguityParm>(); // 模糊度列表
                int searchCount = 10; // 最多搜索次数
                // Each pass reads the observations already repaired by earlier passes, because
                // corrections are written back into SdEpochList.
                for (int n = 0; n < searchCount; ++n)
                {
                    int[] searchKk = new int[171];//计算卫星数量
                    int[] cycleL1D = new int[171];//双频差
                    int[] cycleL2D = new int[171];//双频差

                    // L1Pre and L2Pre hold a satellite's running sum of slip corrections in this
                    // pass, and every later epoch of that satellite is shifted by it.
                    double[] L1Pre = new double[171]; // 修正项累积
                    double[] L2Pre = new double[171]; // 修正项累积
                    // conUnsloveEpoch counts epochs spent outside the solution, preEpochIndex
                    // counts consecutive consistent epochs since the last restart (0 after a
                    // break), and preStart and preEnd bound the arc being built.
                    int[] conUnsloveEpoch = new int[171]; // 计数器，记录本卫星连续未参与解算的历元个数
                    int[] preEpochIndex = new int[171];//记录检测到差分残差显著偏大的历元号
                    int[] preStart = new int[171];
                    int[] preEnd = new int[171];
                    for (i = 0; i < 171; ++i)
                    {
                        preStart[i] = -1;
                        preEnd[i] = -1;
                        satL1Pre[i, 0] = -1;
                        satL2Pre[i, 0] = -1;
                        // This pass's threshold is the previous RMS times the tolerance; for
                        // example, RMS 0.02 with tolerance 3 gives 0.06. fWeightStd is then
                        // cleared to collect this pass's squared residuals.
                        deltaStatstics[i] = fWeightStd[i] * fGrossErrorTolerance;
                        fWeightStd[i] = 0.0;
                    }
                    for (i = SolvePeriodList[kk].StartIndex; i <= SolvePeriodList[kk].EndIndex; i++)
                    {
                        // Without the reference satellite no double difference exists, so every
                        // satellite present counts one unsolved epoch and has its consistent run
                        // broken.
                        if (!SdEpochList[i].prnForSolve.Contains(refSate))
                        {
                            for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                            {
                                int k = SdEpochList[i].prnForSolve[j];
                                conUnsloveEpoch[k]++;
                                preEpochIndex[k] = 0; //标记用于判断该颗卫星重新开始观测						
                            }
                            continue;
                        }
                        double[] satPreValL1Dif;
                        double phsPreRefL1;
                        {
                            // wl scales the modelled phase: L1 uses 1.0, and the L2 block below
                            // passes its own factor.
                            double wl = 1.0;
                            SdEpochList[i].GetPhaseModSdf(wl, refSate, PosA, curPosA,
                                out satPreValL1Dif, out phsPreRefL1); // 计算站间差分相位
                            // 计算卫星天线偏差修正
                            double adjantsdf = GetSdAntiCorrection(1.0, 0.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[refSate], SdEpochList[i].BEle[refSate]);
                            // The reference satellite's antenna correction is removed once here,
                            // and the result serves every satellite of the epoch.
                            phsPreRefL1 -= adjantsdf;
                        }
                        double[] satPreValL2Dif;
                        double phsPreRefL2;
                        {
                            // The L2 antenna correction takes weights 0 and 1 where L1 takes 1 and
                            // 0.
                            double wl = 1.6469444444444445;
                            SdEpochList[i].GetPhaseModSdf(wl, refSate, PosA, curPosA,
                            out satPreValL2Dif, out phsPreRefL2); // 计算站间差分_L2相位
                            // 计算卫星天线偏差修正L2
                            double adjantsdf = GetSdAntiCorrection(0.0, 1.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[refSate], SdEpochList[i].BEle[refSate]);
                            phsPreRefL2 -= adjantsdf;
                        }
                        double[] satPreValDif;
                        double phsPreSat;
                        for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                        {
                            int k = SdEpochList[i].prnForSolve[j];
                            if (k == refSate)
                            {
                                continue;
                            }
                            // Converged satellites are neither tested nor corrected again.
                            if (searchOkList.Contains(k)) // 已经搜索出模糊度，不参与以下计算
                            {
                                continue;
                            }
                            double correctionL1 = 0, correctionL2 = 0;
                            double curISPreValL1K = 0.0, curISPreValL2K = 0.0;

                            //总的相位的残差评估
                            double ddifL1 = 0, ddifL2 = 0;

                            // A gap since the last baseline epoch counts as unsolved epochs and
                            // breaks the run. A satellite first seen at epoch i, with column 0
                            // still -1, gets conUnsloveEpoch = i.
                            if (i - satL1Pre[k, 0] > 1)
                            {
                                conUnsloveEpoch[k] = (int)(i - satL1Pre[k, 0] - 1);
                                preEpochIndex[k] = 0;
                            }

                            double bounds;
                            //分频段计算
                            if (nMode == 2 || SolvModeSelected == StaticSloveMode.L1)//综合解计算相位差分周跳改正数L1
                            {
                                double wl = 1.0;
                                double fL1 = Constant.B1;
                                SdEpochList[i].GetPhaseModSdf(wl, k, PosA, curPosA,
                                    out satPreValDif, out phsPreSat);
                                // 计算卫星天线偏差修正
                                double adjantsdf = GetSdAntiCorrection(1.0, 0.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[k], SdEpochList[i].BEle[k]);
                                phsPreSat -= adjantsdf;
                                //双差的残差，非双差积分法
                                curISPreValL1K = (SdEpochList[i].L1[k] - phsPreSat / fL1) - (SdEpochList[i].L1[refSate] - phsPreRefL1 / fL1);
                                if (satL1Pre[k, 0] >= 0)
                                {
                                    ddifL1 = curISPreValL1K - satL1Pre[k, 4];
                                }
                            }
                            if (nMode == 2 || SolvModeSelected == StaticSloveMode.L2)
                            {
                                double wl = 1.6469444444444445;
                                double fL2 = Constant.B2;
                                SdEpochList[i].GetPhaseModSdf(wl, k, PosA, curPosA,
                                    out satPreValDif, out phsPreSat);
                                double adjantsdf = GetSdAntiCorrection(0.0, 1.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[k], SdEpochList[i].BEle[k]);
                                phsPreSat -= adjantsdf;
                                //双差的残差，非双差积分法
                                curISPreValL2K = (SdEpochList[i].L2[k] - phsPreSat / fL2) - (SdEpochList[i].L2[refSate] - phsPreRefL2 / fL2);
                                if (satL2Pre[k, 0] >= 0)
                                {
                                    ddifL2 = curISPreValL2K - satL2Pre[k, 4];
                                }
                            }
                            // The test uses the smaller of the satellite's threshold and the
                            // configured cycle limit.
                            bounds = deltaStatstics[k];
                            if (iCyclelimit < bounds)
                            {
                                bounds = iCyclelimit;
                            }
                            // A break on either frequency leads to one of three cases below;
                            // otherwise the run simply grows.
                            if (Math.Abs(ddifL1) > bounds || Math.Abs(ddifL2) > bounds)//说明这颗卫星与参考星数据不协调了
                            {
                                // Case 1 is a jump after a run shorter than nMinOk: the run's
                                // epochs are removed from prnForSolve and the satellite restarts
                                // at i, with its current residuals as the new baseline. For
                                // example, with nMinOk 5 and a run of 3 at i 20, epochs 17 to 19
                                // are removed and the arc closes at 16.
                                if (preEpochIndex[k] > 0 && preEpochIndex[k] < nMinOk)//【3】如果连续差分相位数据中有小段，则剔除该段，重新搜索，以下做了优化。
                                {//       "离差观测量小于最少历元数，则剔除这一段数据，本历元变成初始且为以后的搜索摆脱以前开始点作准备"
                                    bool bfind = false;
                                    for (int kak = i - preEpochIndex[k]; kak < i; kak++)
                                    {
                                        if (SdEpochList[kak].prnForSolve.Contains(k))
                                        {
                                            SdEpochList[kak].prnForSolve.Remove(k);
                                            iSearch[k]++;
                                            // searchKk is lowered for epochs already counted in
                                            // this pass, so the RMS divisor shrinks, while the
                                            // squared residuals they added to fWeightStd stay.
                                            searchKk[k]--;
                                            if (nMode == 2)
                                            {
                                                iSearch[k]++;
                                                searchKk[k]--;
                                            }
                                            bfind = true;
                                        }
                                    }
                                    // The previous arc closes just before the removed short run.
                                    // The arc is recorded only if it is long enough.
                                    preEnd[k] = i - preEpochIndex[k] - 1;
                                    preEpochIndex[k] = 1;
                                    conUnsloveEpoch[k] = 0;
                                    satL1Pre[k, 0] = i;
                                    satL1Pre[k, 4] = curISPreValL1K;
                                    satL2Pre[k, 0] = i;
                                    satL2Pre[k, 4] = curISPreValL2K;
                                    // With zero jumps the restart epoch adds nothing to
                                    // fWeightStd, but it still counts in searchKk below.
                                    ddifL1 = 0.0; ddifL2 = 0.0;
                                    // end - start >= nMinOk - 1 means the arc spans at least
                                    // nMinOk epochs.
                                    if (preEnd[k] - preStart[k] >= nMinOk - 1)//找到了段长度符合条件
                                    {
                                        thisPeriodList.Add(new AmbiguityParm(k, preStart[k], preEnd[k]));
                                    }
                                    preStart[k] = i;//把下次预分段的起始点设置好
                                }
                                else if (conUnsloveEpoch[k] >= nMinOk)//说明上次保存完，剩下的全段是一整段了。因此上次保存后，这次需要重新开始计算；
                                { 
                                    // Case 2 is a satellite that has been out of the solution for
                                    // at least nMinOk epochs: it is removed from those preceding
                                    // epochs and restarts at i, and searchKk is left unchanged
                                    // here.
                                    bool bfind = false;
                                    for (int kak = i - conUnsloveEpoch[k]; kak < i; kak++)
                                    {
                                        if (SdEpochList[kak].prnForSolve.Contains(k))
                                        {
                                            SdEpochList[kak].prnForSolve.Remove(k);
                                            iSearch[k]++;
                                            if (nMode == 2)
                                            {
                                                iSearch[k]++;
                                            }
                                            bfind = true;
                                        }
                                    }
                                    preEpochIndex[k] = 1; conUnsloveEpoch[k] = 0; 
                                    satL1Pre[k, 0] = i; satL1Pre[k, 4] = curISPreValL1K;
                                    satL2Pre[k, 0] = i; satL2Pre[k, 4] = curISPreValL2K;
                                    ddifL1 = 0.0; ddifL2 = 0.0;
                                    // preEpochIndex has already been reset to 1 at this point, so
                                    // the closed arc ends at i - 2.
                                    preEnd[k] = i - preEpochIndex[k] - 1;
                                    if (preEnd[k] - preStart[k] >= nMinOk - 1)//找到了段长度符合条件
                                    {
                                        thisPeriodList.Add(new AmbiguityParm(k, preStart[k], preEnd[k]));
                                    }
                                    preStart[k] = i;//把下次预分段的起始点设置好
                                }
                                else//历元数较短或者与参考星离的越来越远的卫星舍弃不要！
                                {
                                    // In case 3 the epoch counts as unsolved and the run is reset.
                                    // A jump over 0.7 cycle is taken as a whole-cycle slip and
                                    // rounded: 2.96 gives 3 and leaves -0.04. A smaller jump drops
                                    // only this epoch, and because the baseline is not updated,
                                    // the next epoch is compared with the same older residual.
                                    bool bEdit = false;
                                    conUnsloveEpoch[k]++;
                                    preEpochIndex[k] = 0;
                                    if (Math.Abs(ddifL1) > bounds)
                                    {
                                        //  疤点校正
                                        if (Math.Abs(ddifL1) > 0.7)
                                        {
                                            bEdit = true;
                                            correctionL1 = Math.Round(ddifL1);
                                            cycleL1D[k]++;
                                        }
                                        else//真的出现了周跳
                                        {
                                            if (SdEpochList[i].prnForSolve.Contains(k))
                                            {
                                                SdEpochList[i].prnForSolve.Remove(k);
                                            }
                                            iSearch[k]++;
                                            if (nMode == 2)
                                            {
                                                iSearch[k]++;
                                            }
                                            continue;
                                        }
                                    }
                                    if (Math.Abs(ddifL2) > bounds)
                                    {
                                        if (Math.Abs(ddifL2) > 0.7)
                                        {
                                            correctionL2 = Math.Round(ddifL2);
                                            cycleL2D[k]++;
                                        }
                                        else
                                        {
                                            // If L2 fails after L1 was corrected, the L1
                                            // correction is withdrawn, so the epoch is dropped
                                            // unchanged.
                                            if (bEdit)
                                            {
                                                correctionL1 = 0.0;
                                                cycleL1D[k]--;
                                            }
                                            if (SdEpochList[i].prnForSolve.Contains(k))
                                            {
                                                SdEpochList[i].prnForSolve.Remove(k);
                                            }
                                            iSearch[k]++;
                                            if (nMode == 2)
                                            {
                                                iSearch[k]++;
                                            }
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A consistent epoch lengthens the run and clears the unsolved
                                // count.
                                ++preEpochIndex[k];
                                conUnsloveEpoch[k] = 0;
                            }
                            if (preStart[k] == -1)
                            {
                                preStart[k] = i;
                            }
                            // Every accepted epoch, including restart and corrected ones, extends
                            // the current arc to i.
                            preEnd[k] = i;
                            ddifL1 -= correctionL1;
                            ddifL2 -= correctionL2;
                            // This sums the squared residual changes after correction; they become
                            // this pass's RMS after the epoch loop.
                            fWeightStd[k] += ddifL1 * ddifL1 + ddifL2 * ddifL2;
                            // The uncorrected residual becomes the baseline, so a slip appears as
                            // a jump only at the epoch where it occurs, and later epochs at the
                            // slipped level test as consistent.
                            satL1Pre[k, 0] = i;
                            satL1Pre[k, 4] = curISPreValL1K;
                            satL2Pre[k, 0] = i;
                            satL2Pre[k, 4] = curISPreValL2K;

                            // Corrections accumulate, so a slip found at epoch i is removed from
                            // epoch i and from every later epoch of the satellite in this pass.
                            L1Pre[k] += correctionL1;
                            L2Pre[k] += correctionL2;

                            // The repair is written into the shared observations, which later
                            // passes read.
                            SdEpochList[i].L1[k] -= L1Pre[k];//把连续整周记数修复后的差分单差观测量赋值过去
                            SdEpochList[i].L2[k] -= L2Pre[k];
                            // This counts the residuals contributed: one per epoch, or two in
                            // combined mode, where both L1 and L2 are summed.
                            searchKk[k]++;
                            if (nMode == 2)
                            {
                                searchKk[k]++;
                            }
                        }
                    }
                    // This closes the arc still open for each PRN at the end of the period, under
                    // the same length rule.
                    for (i = 0; i < preStart.Length; i++)
                    {
                        if (preEnd[i] - preStart[i] >= nMinOk - 1)//找到了段长度符合条件
                        {
                            thisPeriodList.Add(new AmbiguityParm(i, preStart[i], preEnd[i]));
                        }
                    }
                    // The order comes from AmbiguityParm's own comparison.
                    thisPeriodList.Sort();
                    // 为修复周跳转化需要
                    for (int tk = 0; tk < 171; tk++)
                    {
                        // Per-pass slip counts are totalled across passes in cycleL1Sum and
                        // cycleL2Sum.
                        cycleL1Sum[tk] += cycleL1D[tk];
                        cycleL2Sum[tk] += cycleL2D[tk];
                    }
                    bool bSure = true;
                    //权阵构造(波段)
                    for (i = 0; i < fWeightStd.Length; i++)
                    {
                        if (searchKk[i] != 0)
                        {
                            // The RMS is taken per contributed residual. A satellite with no
                            // contributions keeps its previous RMS, so its threshold compares
                            // equal and it cannot hold the loop open.
                            fWeightStd[i] = Math.Sqrt(fWeightStd[i] / searchKk[i]);
                        }
                        else
                        {
                            fWeightStd[i] = deltaStatstics[i] / fGrossErrorTolerance;
                        }
                        // A satellite has converged when its new threshold, RMS times tolerance,
                        // is within 1e-3 of the one used in this pass. With tolerance 3, a
                        // first-pass RMS of 0.02 gives 0.06 against 3 (not converged), and a
                        // second RMS of 0.0201 gives 0.0603 against 0.06 (converged).
                        if (Math.Abs((deltaStatstics[i] - fWeightStd[i] * fGrossErrorTolerance)) >= 1e-3)
                        {//！robust2	差分残差方法另外的判断部分，如果相邻两次统计量的标准差相差过大则认为尚未搜索出
                            bSure = false;
                            for (j = 0; j < thisPeriodList.Count; j++)
                            {
                                if (thisPeriodList[j].Prn == i)   //若该卫星统计量不符合判断条件，移除本批次中该卫星的模糊度参数；
                                {
                                    // Removing inside the loop needs --j so that the next entry is
                                    // not skipped.
                                    thisPeriodList.RemoveAt(j);
                                    --j;
                                }
                            }
                        }
                        else
                        {
                            // Only satellites that actually had data in this pass are marked as
                            // converged.
                            if (searchKk[i] != 0)
                                searchOkList.Add(i);  //说明本颗卫星统计量fWeightStd已经是正确的了，已经搜索出模糊度了!
                        }
                    }
                    // If every satellite is stable, the passes end early; otherwise the loop stops
                    // after searchCount passes with whatever arcs remain.
                    if (bSure)
                    {
                        break;
                    }
                }
                // This period's arcs are appended after those of earlier periods.
                AmbiguityList.AddRange(thisPeriodList);
            }
        }
    }
}
