/*
 * Detects and repairs epoch-to-epoch jumps in the double-differenced carrier phase held in
 * SdEpochList, then estimates a rounded phase-minus-CA value for intervals of one satellite group.
 * iFixSlips runs repeated passes over every epoch inside a solve period. Each pass forms each
 * satellite's observed-minus-modeled phase against the period's reference satellites. Large jumps
 * are either rounded into integer corrections subtracted from L1 and L2 in place, or the satellite
 * is dropped from prnForSolve for the doubtful epochs. Continuous arcs are recorded as
 * AmbiguityParm entries in AmbiguityList, and passes stop once every satellite's residual RMS
 * settles. iFixGLOSdRefAm then works on the entries iFixSlips leaves in AmbiguityList, setting
 * RefSdAM1 and RefSdAM2 or removing the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GPSData;
using Position;
using PostProcess;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        /// <summary>
        /// 探测并修复双差周跳，记录模糊度区间
        /// </summary>
        public void iFixSlips()
        {
            int i, j;

            // Only the chosen mode sets this: L632 leaves SdSign at 1 and tests only the L2
            // difference, BLQ leaves it at 1 and tests only L1, and any other mode gives 2, which
            // tests both and counts every removal from prnForSolve as two slips.
            int SdSign = 1; //1为双差载波已知，2为未知

            // Every per-satellite array is indexed directly by the satellite number taken from
            // prnForSolve. Numbers below 35 go with RefSate, numbers strictly between 35 and 67
            // with RefSateGlo, and numbers above 67 with RefSateCmp.
            const int SdObsSatNum = 171;
            const double LamL1 = Constant.B1;
            const double LamL2 = Constant.B2;
            const double LamBD1 = Constant.B1_CMP;
            const double LamBD2 = Constant.B2_CMP;
            // These values are passed only as the frequency argument of GetPhaseModSdf for the
            // matching band.
            const double FreqL1 = 1.0;
            const double FreqL2 = 1.6469444444444445;
            const double FreqBD1 = 1.0184327918525378;
            const double FreqBD2 = 1.7032461936225223;
            // Refreshed only from a solve period that has at least one reference set, so they keep
            // the last such period's values otherwise.
            int RefSate = -1;
            int RefSateGlo = -1;
            int RefSateCmp = -1;

            //解算模式
            if (SolvModeSelected == StaticSloveMode.L632 ||
                SolvModeSelected == StaticSloveMode.BLQ)
            {
                SdSign = 1;
            }
            else
            {
                SdSign = 2;
            }

            // An arc is stored only when AmEnd - AmStart >= MinSloveEpoch - 1, that is, when it
            // spans at least MinSloveEpoch epochs. With 5, an arc from epoch 10 to 14 gives 4 >= 4
            // and is kept.
            double MinSloveEpoch = Staticline.SolveConfig.MinSloveEpoch;
            double Cyclelimit = Staticline.SolveConfig.Cyclelimit;
            double GrossErrorTolerance = Staticline.SolveConfig.GrossErrorTolerance;
            // PosVal is the second position handed to every GetPhaseModSdf call below, with PosA
            // as the first.
            SpatialPosition PosVal = PosB.Clone();

            // slip counts per satellite how often it was taken out of prnForSolve. slip_1 and
            // slip_2 add up the integer L1 and L2 repairs of all passes.
            int[] slip = new int[SdObsSatNum];
            int[] slip_1 = new int[SdObsSatNum];
            int[] slip_2 = new int[SdObsSatNum];
            // sigma is the jump threshold used in the current pass, and sigma1 collects squared
            // residuals during a pass and becomes their RMS after it. Starting sigma1 at 1 makes
            // the first pass's threshold equal GrossErrorTolerance.
            double[] sigma = new double[SdObsSatNum];
            double[] sigma1 = new double[SdObsSatNum];

            for (i = 0; i < SdObsSatNum; i++)
            {
                sigma1[i] = 1;
            }

            // Only columns 0 and 4 are used here. Column 0 is the epoch of the last stored
            // residual, with -1 meaning none, and column 4 is that residual in cycles, for L1 and
            // L2 respectively.
            double[,] ChVal1 = new double[SdObsSatNum, 5];
            double[,] ChVal2 = new double[SdObsSatNum, 5];

            // Satellites whose threshold settled in an earlier pass. Later passes skip them, so
            // their corrections and stored arcs stay as that pass left them.
            List<int> ChSite = new List<int>();
            // Index of the solve period seen at the previous processed epoch. A different index at
            // the current epoch means a new period has begun.
            int ChChangeEpoch = -1;

            //记录周跳估计方法3需要的周跳估计信息
            AmbiguityList.Clear();

            // At most 10 passes. Since L1, L2 and prnForSolve are changed in place, each pass
            // works on data already corrected by the passes before it.
            for (j = 0; j < 10; j++)
            {
                // Per-pass state: Tj and Tzj count integer L1 and L2 repairs, NumZj counts
                // residuals for the RMS, DDZ values hold this epoch's integer estimate, ZVal
                // values hold the running sum of those estimates, and NumCont and Numloss count
                // consecutive clean and lost epochs.
                int[] Tj = new int[SdObsSatNum];
                int[] Tzj = new int[SdObsSatNum];
                int[] NumZj = new int[SdObsSatNum];
                double[] ZValL1 = new double[SdObsSatNum];
                double[] ZValL2 = new double[SdObsSatNum];
                double[] DDZValL1 = new double[SdObsSatNum];
                double[] DDZValL2 = new double[SdObsSatNum];
                int[] NumCont = new int[SdObsSatNum];
                int[] Numloss = new int[SdObsSatNum];

                // Start and end epoch of each satellite's open arc, -1 when none is open. They
                // begin at 0 and are set to -1 at the first epoch of the first period.
                int[] AmStart = new int[SdObsSatNum];
                int[] AmEnd = new int[SdObsSatNum];

                ChChangeEpoch = -1;
                for (i = 0; i < SdObsSatNum; i++)
                {
                    // The threshold is last pass's RMS scaled by GrossErrorTolerance. An RMS of
                    // 0.04 cycles with a tolerance of 3 gives 0.12, and the first pass gives 1 * 3
                    // = 3.
                    sigma[i] = sigma1[i] * GrossErrorTolerance;
                    sigma1[i] = 0;
                }

                //修复周跳
                for (int k = 0; k < SdEpochList.Count; k++)
                {
                    int SolvePeriodIndex = -1;

                    //计算当前历元属于哪个时间段
                    for (int kk = 0; kk < SolvePeriodList.Count; kk++)
                    {
                        if (k >= SolvePeriodList[kk].StartIndex &&
                           k <= SolvePeriodList[kk].EndIndex)
                        {
                            SolvePeriodIndex = kk;
                            break;
                        }
                    }

                    if (SolvePeriodIndex == -1)
                        continue;

                    //如果单差已知
                    if (SolvePeriodList[SolvePeriodIndex].RefSate != -1 ||
                        SolvePeriodList[SolvePeriodIndex].RefSateGlo != -1 ||
                        SolvePeriodList[SolvePeriodIndex].RefSateCmp != -1)
                    {
                        RefSate = SolvePeriodList[SolvePeriodIndex].RefSate;
                        RefSateGlo = SolvePeriodList[SolvePeriodIndex].RefSateGlo;
                        RefSateCmp = SolvePeriodList[SolvePeriodIndex].RefSateCmp;

                        //如果新SolvePeriod
                        if (SolvePeriodIndex != ChChangeEpoch)
                        {
                            // Entering a new period closes every open arc, storing it when long
                            // enough. Setting column 0 to -1 leaves no previous residual, so the
                            // first epoch of the period cannot be flagged as a jump.
                            for (i = 0; i < SdObsSatNum; i++)
                            {
                                //说明该星已经记录结束本次周跳
                                if (AmEnd[i] - AmStart[i] >= MinSloveEpoch - 1 && AmEnd[i] > -1 && AmStart[i] > -1)
                                {
                                    AmbiguityParm newItem = new AmbiguityParm(i, AmStart[i], AmEnd[i]);
                                    AmbiguityList.Add(newItem);
                                }
                                AmStart[i] = -1;
                                AmEnd[i] = -1;
                                ChVal1[i, 0] = -1;//开启下一个周跳估计目标星初始化
                                ChVal2[i, 0] = -1;
                            }
                        }
                        ChChangeEpoch = SolvePeriodIndex;

                        //每次求解新历元前初始化
                        double[] temp, temp_ddWL;
                        temp = new double[3];
                        temp_ddWL = new double[3];

                        double dlval = 0;
                        double dlval_ddWL = 0;

                        double[] temp_glo, temp_glo_ddWL;
                        temp_glo = new double[3];
                        temp_glo_ddWL = new double[3];

                        double dlval_glo = 0;
                        double dlval_glo_ddWL = 0;

                        double[] temp_Cmp, temp_Cmp_ddWL;
                        temp_Cmp = new double[3];
                        temp_Cmp_ddWL = new double[3];

                        double dlval_Cmp = 0;
                        double dlval_Cmp_ddWL = 0;

                        double LamGloRefL1 = 0;
                        double LamGloRefL2 = 0;

                        bool isCalRefStarSd = false;
                        bool isCalRefStarSdGlo = false;
                        bool isCalRefStarSdCmp = false;

                        double Freq;
                        // The reference's modeled value and antenna correction for both bands are
                        // computed once here and reused by every satellite of its group at this
                        // epoch.
                        if (SdEpochList[k].prnForSolve.Contains(RefSate))
                        {
                            //求UnDiff
                            Freq = FreqL1;
                            SdEpochList[k].GetPhaseModSdf(Freq, RefSate, PosA, PosVal, out temp, out dlval);
                            double temp_ElAntiCorrL1 = GetSdAntiCorrection(1.0, 0.0,
                                LamL1, LamL2,
                                 SdEpochList[k].AEle[RefSate],
                                 SdEpochList[k].BEle[RefSate]);
                            dlval = dlval - temp_ElAntiCorrL1;

                            Freq = FreqL2;
                            SdEpochList[k].GetPhaseModSdf(Freq, RefSate, PosA, PosVal, out temp_ddWL, out dlval_ddWL);
                            double temp_ElAntiCorrL2 = GetSdAntiCorrection(0.0, 1.0,
                                LamL1, LamL2,
                                 SdEpochList[k].AEle[RefSate],
                                 SdEpochList[k].BEle[RefSate]);
                            dlval_ddWL = dlval_ddWL - temp_ElAntiCorrL2;

                            isCalRefStarSd = true;
                        }
                        else
                        {
                            // Without its reference this epoch, each satellite of the group counts
                            // one more lost epoch and loses its run of clean epochs.
                            for (int kk = 0; kk < SdEpochList[k].prnForSolve.Count; kk++)
                            {
                                int iii = SdEpochList[k].prnForSolve[kk];
                                if (iii < 35)
                                {
                                    Numloss[iii]++;
                                    NumCont[iii] = 0;
                                }
                            }
                        }

                        if (SdEpochList[k].prnForSolve.Contains(RefSateGlo))
                        {
                            //求UnDiff
                            Freq = 2.48194817640000E+018 / (Constant.GetGloL1Fre((int)SdEpochList[k].channel[RefSateGlo]) * Constant.GetGloL1Fre((int)SdEpochList[k].channel[RefSateGlo]));
                            SdEpochList[k].GetPhaseModSdf(Freq, RefSateGlo, PosA, PosVal, out temp_glo, out dlval_glo);

                            double temp_ElAntiCorrL1_glo = GetSdAntiCorrection(1.0, 0.0,
                                Constant.GetGloL1B1((int)SdEpochList[k].channel[RefSateGlo]),
                                Constant.GetGloL2B2((int)SdEpochList[k].channel[RefSateGlo]),
                                 SdEpochList[k].AEle[RefSateGlo],
                                 SdEpochList[k].BEle[RefSateGlo]);

                            dlval_glo = dlval_glo - temp_ElAntiCorrL1_glo;
                            // This group's wavelengths depend on the channel value, so the
                            // reference's own wavelengths are kept for the differences formed
                            // below.
                            LamGloRefL1 = Constant.GetGloL1B1((int)SdEpochList[k].channel[RefSateGlo]);

                            Freq = 2.4819481764000E+18 / (Constant.GetGloL2Fre((int)SdEpochList[k].channel[RefSateGlo]) * Constant.GetGloL2Fre((int)SdEpochList[k].channel[RefSateGlo]));
                            SdEpochList[k].GetPhaseModSdf(Freq, RefSateGlo, PosA, PosVal, out temp_glo_ddWL, out dlval_glo_ddWL);

                            double temp_ElAntiCorrL2_glo = GetSdAntiCorrection(0.0, 1.0,
                                Constant.GetGloL1B1((int)SdEpochList[k].channel[RefSateGlo]),
                                Constant.GetGloL2B2((int)SdEpochList[k].channel[RefSateGlo]),
                                 SdEpochList[k].AEle[RefSateGlo],
                                 SdEpochList[k].BEle[RefSateGlo]);

                            dlval_glo_ddWL = dlval_glo_ddWL - temp_ElAntiCorrL2_glo;
                            LamGloRefL2 = Constant.GetGloL2B2((int)SdEpochList[k].channel[RefSateGlo]);

                            isCalRefStarSdGlo = true;
                        }
                        else
                        {
                            // Same bookkeeping for the group strictly between 35 and 67 when its
                            // reference is absent.
                            for (int kk = 0; kk < SdEpochList[k].prnForSolve.Count; kk++)
                            {
                                int iii = SdEpochList[k].prnForSolve[kk];
                                if (iii > 35 && iii < 67)
                                {
                                    Numloss[iii]++;
                                    NumCont[iii] = 0;
                                }
                            }
                        }

                        if (SdEpochList[k].prnForSolve.Contains(RefSateCmp))
                        {
                            //求UnDiff
                            Freq = FreqBD1;
                            SdEpochList[k].GetPhaseModSdf(Freq, RefSateCmp, PosA, PosVal, out temp_Cmp, out dlval_Cmp);
                            double temp_ElAntiCorrL1 = GetSdAntiCorrection(1.0, 0.0,
                                LamBD1, LamBD2,
                                 SdEpochList[k].AEle[RefSateCmp],
                                 SdEpochList[k].BEle[RefSateCmp]);
                            dlval_Cmp = dlval_Cmp - temp_ElAntiCorrL1;

                            Freq = FreqBD2;
                            SdEpochList[k].GetPhaseModSdf(Freq, RefSateCmp, PosA, PosVal, out temp_Cmp_ddWL, out dlval_Cmp_ddWL);
                            double temp_ElAntiCorrL2 = GetSdAntiCorrection(0.0, 1.0,
                                LamBD1, LamBD2,
                                 SdEpochList[k].AEle[RefSateCmp],
                                 SdEpochList[k].BEle[RefSateCmp]);
                            dlval_Cmp_ddWL = dlval_Cmp_ddWL - temp_ElAntiCorrL2;

                            isCalRefStarSdCmp = true;
                        }
                        else
                        {
                            // Same bookkeeping for the group above 67 when its reference is
                            // absent.
                            for (int kk = 0; kk < SdEpochList[k].prnForSolve.Count; kk++)
                            {
                                int iii = SdEpochList[k].prnForSolve[kk];
                                if (iii > 67)
                                {
                                    Numloss[iii]++;
                                    NumCont[iii] = 0;
                                }
                            }
                        }

                        // With no reference present in this epoch nothing can be differenced, so
                        // the epoch is skipped after the loss counts above.
                        if (!isCalRefStarSd && !isCalRefStarSdGlo && !isCalRefStarSdCmp)
                            continue;

                        for (int kk = 0; kk < SdEpochList[k].prnForSolve.Count; kk++)
                        {
                            int i_prn = SdEpochList[k].prnForSolve[kk];
                            // References form the other half of each difference and are never
                            // tested themselves.
                            if (i_prn == RefSate ||
                                i_prn == RefSateGlo ||
                                i_prn == RefSateCmp)
                                continue;

                            // Satellites settled in an earlier pass are left untouched.
                            if (ChSite.Contains(i_prn))
                                continue;

                            DDZValL1[i_prn] = 0;
                            DDZValL2[i_prn] = 0;

                            double ddMWa = 0;
                            double ddMWb = 0;

                            double dlvaldif = 0;
                            double dl1valdif = 0;

                            double[] temp_sat;
                            double dlval_sat;

                            //更新两历元差
                            if (k - ChVal1[i_prn, 0] > 1)
                            {
                                // A gap since the last stored residual becomes the loss count.
                                // Last stored at 7 and now at 10 gives Numloss 2, and with no
                                // stored residual (-1) it becomes k.
                                Numloss[i_prn] = (int)(k - ChVal1[i_prn, 0] - 1);
                                NumCont[i_prn] = 0;
                            }

                            //双差L1已知
                            if (SdSign == 2 || SolvModeSelected == StaticSloveMode.BLQ)
                            {
                                // The residual is the satellite's observed phase minus its modeled
                                // value over the wavelength, minus the same quantity for the
                                // reference, all in cycles.
                                if (i_prn < 35 && isCalRefStarSd)
                                {
                                    Freq = FreqL1;
                                    double LambdaNow = LamL1;
                                    SdEpochList[k].GetPhaseModSdf(Freq, i_prn, PosA, PosVal, out temp_sat, out dlval_sat);
                                    double temp_ElAntiCorr = GetSdAntiCorrection(1.0, 0.0,
                                        LamL1, LamL2,
                                         SdEpochList[k].AEle[i_prn],
                                         SdEpochList[k].BEle[i_prn]);
                                    dlval_sat = dlval_sat - temp_ElAntiCorr;

                                    dlvaldif = SdEpochList[k].L1[i_prn] - dlval_sat / LambdaNow
                                             - (SdEpochList[k].L1[RefSate] - dlval / LambdaNow);

                                }
                                else if (i_prn > 35 && i_prn < 67 && isCalRefStarSdGlo)
                                {
                                    Freq = 2.4819481764000E+18 / (Constant.GetGloL1Fre((int)SdEpochList[k].channel[i_prn]) * Constant.GetGloL1Fre((int)SdEpochList[k].channel[i_prn]));
                                    double LambdaNow = Constant.GetGloL1B1((int)SdEpochList[k].channel[i_prn]);
                                    SdEpochList[k].GetPhaseModSdf(Freq, i_prn, PosA, PosVal, out temp_sat, out dlval_sat);
                                    double temp_ElAntiCorr = GetSdAntiCorrection(1.0, 0.0,
                                        Constant.GetGloL1B1((int)SdEpochList[k].channel[i_prn]),
                                        Constant.GetGloL2B2((int)SdEpochList[k].channel[i_prn]),
                                         SdEpochList[k].AEle[i_prn],
                                         SdEpochList[k].BEle[i_prn]);
                                    dlval_sat = dlval_sat - temp_ElAntiCorr;

                                    // Here satellite and reference have different wavelengths, so
                                    // the difference is taken in length units and then divided by
                                    // the satellite's wavelength.
                                    dlvaldif = (LambdaNow * SdEpochList[k].L1[i_prn] - dlval_sat
                                             - (LamGloRefL1 * SdEpochList[k].L1[RefSateGlo] - dlval_glo)) / LambdaNow;
                                }
                                else if (i_prn > 67 && isCalRefStarSdCmp)
                                {
                                    Freq = FreqBD1;
                                    double LambdaNow = LamBD1;
                                    SdEpochList[k].GetPhaseModSdf(Freq, i_prn, PosA, PosVal, out temp_sat, out dlval_sat);
                                    double temp_ElAntiCorr = GetSdAntiCorrection(1.0, 0.0,
                                        LamBD1, LamBD2,
                                         SdEpochList[k].AEle[i_prn],
                                         SdEpochList[k].BEle[i_prn]);
                                    dlval_sat = dlval_sat - temp_ElAntiCorr;

                                    dlvaldif = SdEpochList[k].L1[i_prn] - dlval_sat / LambdaNow
                                             - (SdEpochList[k].L1[RefSateCmp] - dlval_Cmp / LambdaNow);
                                }
                                else
                                {
                                    // No branch matched, for example because the group's reference
                                    // is missing or the number is exactly 35 or 67. The epoch then
                                    // counts as lost, and the later tests and updates are skipped.
                                    Numloss[i_prn]++;
                                    NumCont[i_prn] = 0;
                                    continue;
                                }

                                // ddMWa is the change from the last stored residual. It stays 0
                                // when none is stored, which keeps a first epoch from ever
                                // exceeding the threshold.
                                if (ChVal1[i_prn, 0] >= 0)
                                {
                                    ddMWa = dlvaldif - ChVal1[i_prn, 4];
                                }
                            }

                            //双差L2已知
                            if (SdSign == 2 || SolvModeSelected == StaticSloveMode.L632)
                            {
                                // The L2 test mirrors the L1 one, using the reference's L2 modeled
                                // value and wavelength.
                                if (i_prn < 35 && isCalRefStarSd)
                                {
                                    // 波长系数
                                    Freq = FreqL2;
                                    double LambdaNow = LamL2;
                                    SdEpochList[k].GetPhaseModSdf(Freq, i_prn, PosA, PosVal, out temp_sat, out dlval_sat);
                                    double temp_ElAntiCorr = GetSdAntiCorrection(0.0, 1.0,
                                        LamL1, LamL2,
                                         SdEpochList[k].AEle[i_prn],
                                         SdEpochList[k].BEle[i_prn]);
                                    dlval_sat = dlval_sat - temp_ElAntiCorr;

                                    dl1valdif = SdEpochList[k].L2[i_prn] - dlval_sat / LambdaNow
                                               - (SdEpochList[k].L2[RefSate] - dlval_ddWL / LambdaNow);
                                }
                                else if (i_prn > 35 && i_prn < 67 && isCalRefStarSdGlo)
                                {
                                    Freq = 2.4819481764000E+18 / (Constant.GetGloL2Fre((int)SdEpochList[k].channel[i_prn]) * Constant.GetGloL2Fre((int)SdEpochList[k].channel[i_prn]));
                                    double LambdaNow = Constant.GetGloL2B2((int)SdEpochList[k].channel[i_prn]);
                                    SdEpochList[k].GetPhaseModSdf(Freq, i_prn, PosA, PosVal, out temp_sat, out dlval_sat);
                                    double temp_ElAntiCorr = GetSdAntiCorrection(0.0, 1.0,
                                        Constant.GetGloL1B1((int)SdEpochList[k].channel[i_prn]),
                                        Constant.GetGloL2B2((int)SdEpochList[k].channel[i_prn]),
                                         SdEpochList[k].AEle[i_prn],
                                         SdEpochList[k].BEle[i_prn]);
                                    dlval_sat = dlval_sat - temp_ElAntiCorr;

                                    dl1valdif = (LambdaNow * SdEpochList[k].L2[i_prn] - dlval_sat
                                               - (LamGloRefL2 * SdEpochList[k].L2[RefSateGlo] - dlval_glo_ddWL)) / LambdaNow;

                                }
                                else if (i_prn > 67 && isCalRefStarSdCmp)
                                {
                                    Freq = FreqBD2;
                                    double LambdaNow = LamBD2;
                                    SdEpochList[k].GetPhaseModSdf(Freq, i_prn, PosA, PosVal, out temp_sat, out dlval_sat);
                                    double temp_ElAntiCorr = GetSdAntiCorrection(0.0, 1.0,
                                        LamBD1, LamBD2,
                                         SdEpochList[k].AEle[i_prn],
                                         SdEpochList[k].BEle[i_prn]);
                                    dlval_sat = dlval_sat - temp_ElAntiCorr;

                                    dl1valdif = SdEpochList[k].L2[i_prn] - dlval_sat / LambdaNow
                                               - (SdEpochList[k].L2[RefSateCmp] - dlval_Cmp_ddWL / LambdaNow);
                                }
                                else
                                {
                                    Numloss[i_prn]++;
                                    NumCont[i_prn] = 0;
                                    continue;
                                }

                                // As with L1, there is no change to test until a previous L2
                                // residual is stored.
                                if (ChVal2[i_prn, 0] >= 0)
                                {
                                    ddMWb = dl1valdif - ChVal2[i_prn, 4];
                                }
                            }

                            // The threshold is the smaller of the pass threshold and Cyclelimit. A
                            // sigma of 0.12 with a Cyclelimit of 0.5 gives 0.12.
                            double epstmp = sigma[i_prn];
                            if (Cyclelimit < epstmp)
                                epstmp = Cyclelimit;

                            // On a jump there are three outcomes: a short clean run before it is
                            // discarded, a long loss before it restarts the arc, and otherwise the
                            // jump is rounded or this epoch is dropped.
                            if (Math.Abs(ddMWa) > epstmp || Math.Abs(ddMWb) > epstmp)
                            {
                                // 检测到周跳，标记为未知整数
                                if (NumCont[i_prn] > 0 && NumCont[i_prn] < MinSloveEpoch)
                                {
                                    // A run of clean epochs shorter than MinSloveEpoch ended in a
                                    // jump, so the run is taken out of prnForSolve and a new arc
                                    // starts at k.
                                    bool iSResetUnknownNum = false;

                                    // With k = 20 and NumCont = 3, epochs 17 to 19 lose this
                                    // satellite. The old arc is then closed at 20 - 3 - 1 = 16.
                                    for (int kkk = k - NumCont[i_prn]; kkk < k; kkk++)
                                    {
                                        if (SdEpochList[kkk].prnForSolve.Contains(i_prn))
                                        {
                                            SdEpochList[kkk].prnForSolve.Remove(i_prn);
                                            slip[i_prn]++;
                                            if (SdSign == 2)
                                                slip[i_prn]++;
                                            iSResetUnknownNum = true;
                                        }
                                    }

                                    //重置整数
                                    int AmEnd_ii = NumCont[i_prn];
                                    NumCont[i_prn] = 1;
                                    Numloss[i_prn] = 0;

                                    // The current residuals become the new baseline. Zeroing the
                                    // jumps means nothing is added to sigma1 or NumZj for this
                                    // epoch below.
                                    ChVal1[i_prn, 0] = k;
                                    ChVal1[i_prn, 4] = dlvaldif;
                                    ChVal2[i_prn, 0] = k;
                                    ChVal2[i_prn, 4] = dl1valdif;
                                    ddMWa = 0.0;
                                    ddMWb = 0;

                                    //如果该星原来未知数周跳标记已经被移除
                                    AmEnd[i_prn] = k - AmEnd_ii - 1;
                                    if (AmEnd[i_prn] - AmStart[i_prn] >= MinSloveEpoch - 1 && AmEnd[i_prn] > -1 && AmStart[i_prn] > -1)
                                    {
                                        AmbiguityParm newItem = new AmbiguityParm(i_prn, AmStart[i_prn], AmEnd[i_prn]);
                                        AmbiguityList.Add(newItem);
                                    }

                                    //刷新原来未知数周跳标记
                                    AmStart[i_prn] = k;

                                }
                                else if (Numloss[i_prn] >= MinSloveEpoch)
                                {
                                    // The satellite was lost for at least MinSloveEpoch epochs, so
                                    // the epochs counted as lost are taken out of prnForSolve
                                    // where it is still listed and the arc restarts at k.
                                    bool iSResetUnknownNum = false;
                                    for (int kkk = k - Numloss[i_prn]; kkk < k; kkk++)
                                    {
                                        if (SdEpochList[kkk].prnForSolve.Contains(i_prn))
                                        {
                                            SdEpochList[kkk].prnForSolve.Remove(i_prn);
                                            slip[i_prn]++;
                                            if (SdSign == 2)
                                                slip[i_prn]++;
                                            iSResetUnknownNum = true;
                                        }
                                    }

                                    //重置整数
                                    int AmEnd_ii = Numloss[i_prn];
                                    NumCont[i_prn] = 1;
                                    Numloss[i_prn] = 0;

                                    ChVal1[i_prn, 0] = k;
                                    ChVal1[i_prn, 4] = dlvaldif;
                                    ChVal2[i_prn, 0] = k;
                                    ChVal2[i_prn, 4] = dl1valdif;
                                    ddMWa = 0.0;
                                    ddMWb = 0;

                                    //如果该星原来未知数周跳标记已经被移除
                                    AmEnd[i_prn] = k - AmEnd_ii - 1;
                                    if (AmEnd[i_prn] - AmStart[i_prn] >= MinSloveEpoch - 1 && AmEnd[i_prn] > -1 && AmStart[i_prn] > -1)
                                    {
                                        AmbiguityParm newItem = new AmbiguityParm(i_prn, AmStart[i_prn], AmEnd[i_prn]);
                                        AmbiguityList.Add(newItem);
                                    }

                                    //刷新原来未知数周跳标记
                                    AmStart[i_prn] = k;
                                }
                                else
                                {
                                    // A jump after a clean history is treated as a slip to repair.
                                    // This epoch still counts as lost and ends the clean run.
                                    Numloss[i_prn]++;
                                    NumCont[i_prn] = 0;

                                    bool isWLlandM = false;
                                    if (Math.Abs(ddMWa) > epstmp)
                                    {
                                        // Only jumps above 0.7 cycles outside the 35..67 group are
                                        // rounded, so a change of 2.96 becomes 3. A smaller jump,
                                        // or one in that group, removes the satellite from this
                                        // epoch only.
                                        if (Math.Abs(ddMWa) > 0.7 && (i_prn < 35 || i_prn > 67))
                                        {
                                            isWLlandM = true;
                                            DDZValL1[i_prn] = Math.Round(ddMWa);//估计整周跳
                                            Tj[i_prn]++;
                                        }
                                        else
                                        {
                                            if (SdEpochList[k].prnForSolve.Contains(i_prn))
                                                SdEpochList[k].prnForSolve.Remove(i_prn);
                                            slip[i_prn]++;

                                            if (SdSign == 2)
                                            {
                                                slip[i_prn]++;
                                            }
                                            // Skipping the updates keeps the stored residual from
                                            // the last accepted epoch, so the next epoch is
                                            // compared with that one.
                                            continue;
                                        }
                                    }

                                    if (Math.Abs(ddMWb) > epstmp)
                                    {
                                        if (Math.Abs(ddMWb) > 0.7 && (i_prn < 35 || i_prn > 67))
                                        {
                                            DDZValL2[i_prn] = Math.Round(ddMWb);//估计整周跳
                                            Tzj[i_prn]++;
                                        }
                                        else
                                        {
                                            // An L2 jump that cannot be rounded cancels the L1
                                            // estimate made just before, so neither band is
                                            // repaired at this epoch.
                                            if (isWLlandM)
                                            {
                                                DDZValL1[i_prn] = 0;
                                                Tj[i_prn]--;
                                            }

                                            if (SdEpochList[k].prnForSolve.Contains(i_prn))
                                            {
                                                SdEpochList[k].prnForSolve.Remove(i_prn);
                                            }
                                            slip[i_prn]++;

                                            if (SdSign == 2)
                                            {
                                                slip[i_prn]++;
                                            }
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No jump: the clean run grows and the loss run ends.
                                NumCont[i_prn]++;
                                Numloss[i_prn] = 0;
                            }

                            //如果该星是新加入星座,开始周跳记录.
                            if (AmStart[i_prn] == -1)
                                AmStart[i_prn] = k;

                            // Every accepted epoch extends the open arc.
                            AmEnd[i_prn] = k;

                            // Only the part left after the integer repair counts toward the RMS. A
                            // change of 2.96 repaired by 3 adds 0.0016 to sigma1.
                            ddMWa = ddMWa - DDZValL1[i_prn];
                            ddMWb = ddMWb - DDZValL2[i_prn];

                            sigma1[i_prn] = sigma1[i_prn] + ddMWa * ddMWa + ddMWb * ddMWb;
                            // The stored residual is the one before any correction of this epoch.
                            // The next epoch's residual is also formed from uncorrected L1 and L2,
                            // so a slip shows in the change only once.
                            ChVal1[i_prn, 0] = k;
                            ChVal1[i_prn, 4] = dlvaldif;
                            ChVal2[i_prn, 0] = k;
                            ChVal2[i_prn, 4] = dl1valdif;
                            // Every later epoch of the pass needs the sum of all repairs so far. A
                            // repair of 3 at epoch 10 makes epochs 10, 11, 12 and on each lose 3
                            // cycles on L1.
                            ZValL1[i_prn] = ZValL1[i_prn] + DDZValL1[i_prn];
                            ZValL2[i_prn] = ZValL2[i_prn] + DDZValL2[i_prn];

                            SdEpochList[k].L1[i_prn] = SdEpochList[k].L1[i_prn] - ZValL1[i_prn];
                            SdEpochList[k].L2[i_prn] = SdEpochList[k].L2[i_prn] - ZValL2[i_prn];

                            // NumZj counts how many nonzero residuals went into sigma1. It is the
                            // divisor for the RMS taken after the pass. The L2 term counts only
                            // when the L2 double difference is in use.
                            if (Math.Abs(ddMWa) != 0)
                            {
                                NumZj[i_prn]++;
                            }
                            if ((SdSign == 2 || SolvModeSelected == StaticSloveMode.L632) && (Math.Abs(ddMWb) != 0))
                            {
                                NumZj[i_prn]++;
                            }

                        }
                    }
                }

                //最后将所有剩余整周模糊度周跳候选数记录录入列表
                for (int kk = 0; kk < AmStart.Length; kk++)
                {
                    // After the last epoch each arc still open is stored when long enough.
                    if (AmEnd[kk] - AmStart[kk] >= MinSloveEpoch - 1 && AmEnd[kk] > -1 && AmStart[kk] > -1)
                    {
                        AmbiguityParm newItem = new AmbiguityParm(kk, AmStart[kk], AmEnd[kk]);
                        AmbiguityList.Add(newItem);
                    }
                }
                AmbiguityList.Sort();

                for (i = 0; i < SdObsSatNum; i++)
                {
                    slip_1[i] = slip_1[i] + Tj[i];
                    slip_2[i] = slip_2[i] + Tzj[i];
                }

                // istry stays true only if every satellite's threshold is unchanged, which ends
                // the passes early.
                bool istry = true;
                for (i = 0; i < sigma.Length; i++)
                {
                    if (NumZj[i] != 0)
                    {
                        // The RMS of the residuals gathered this pass, used as next pass's base
                        // threshold.
                        sigma1[i] = Math.Sqrt(sigma1[i] / NumZj[i]);
                    }
                    else
                    {
                        // With no residual the previous threshold is kept, so the check below sees
                        // no change.
                        sigma1[i] = sigma[i] / GrossErrorTolerance;
                    }
                    // A threshold that moved by 1e-3 or more means the satellite has not settled.
                    // All of its arcs are removed, including any from earlier passes, so only
                    // settled satellites keep arcs when the passes end.
                    if (Math.Abs(sigma[i] - sigma1[i] * GrossErrorTolerance) >= 1e-3)
                    {
                        istry = false;
                        for (int kk = 0; kk < AmbiguityList.Count; kk++)
                        {
                            if (AmbiguityList[kk].Prn == i)
                            {
                                AmbiguityList.RemoveAt(kk);
                                kk--;
                            }
                        }
                    }
                    else
                    {
                        // A settled satellite that had residuals is frozen for the remaining
                        // passes.
                        if (NumZj[i] != 0) ChSite.Add(i);
                    }
                }

                if (istry) break;
            }
        }

        /// <summary>
        /// For each AmbiguityList entry in the group strictly between 35 and 67, averages the
        /// period reference's L1 and L2 phase-minus-CA values over the entry's epochs after
        /// dropping outliers, rounds them into RefSdAM1 and RefSdAM2, and removes entries with too
        /// few values left.
        /// </summary>
        public void iFixGLOSdRefAm()
        {
            int i, j;

            int RefSateGlo = -1;

            // Walking backward lets RemoveAt(ii) drop the current entry without shifting the
            // entries still to be visited.
            for (int ii = AmbiguityList.Count - 1; ii >= 0; ii--)
            {
                int i_prn = AmbiguityList[ii].Prn;

                //对Glonass进行优化估计其模糊度
                if (i_prn > 35 && i_prn < 67)
                {
                    int iStart = AmbiguityList[ii].StartIndex;
                    int iEnd = AmbiguityList[ii].EndIndex;
                    List<double> tempADR1 = new List<double>();
                    List<double> tempADR2 = new List<double>();
                    // The entry's StartIndex and EndIndex are both included.
                    for (i = iStart; i <= iEnd; i++)
                    {
                        //计算当前历元属于哪个时间段
                        int SolvePeriodIndex = -1;
                        for (j = 0; j < SolvePeriodList.Count; j++)
                        {
                            if (i >= SolvePeriodList[j].StartIndex &&
                               i <= SolvePeriodList[j].EndIndex)
                            {
                                SolvePeriodIndex = j;
                                break;
                            }
                        }

                        if (SolvePeriodIndex == -1)
                            continue;

                        // Only epochs in a period with a RefSateGlo add values, and the values are
                        // read from that reference satellite, not from the entry's own Prn.
                        if (SolvePeriodList[SolvePeriodIndex].RefSateGlo != -1)
                        {
                            RefSateGlo = SolvePeriodList[SolvePeriodIndex].RefSateGlo;

                            double LamGLO_L1 = Constant.GetGloL1B1((int)SdEpochList[i].channel[RefSateGlo]);
                            double LamGLO_L2 = Constant.GetGloL2B2((int)SdEpochList[i].channel[RefSateGlo]);

                            // Phase is turned into a length, CA is subtracted, and the result goes
                            // back to cycles. A wavelength of 0.187, L1 of 1000 and CA of 180 give
                            // (187 - 180) / 0.187, about 37.43.
                            double ADR1 = (LamGLO_L1 * SdEpochList[i].L1[RefSateGlo] -
                                           SdEpochList[i].CA[RefSateGlo]) / LamGLO_L1;
                            double ADR2 = (LamGLO_L2 * SdEpochList[i].L2[RefSateGlo] -
                                           SdEpochList[i].CY[RefSateGlo]) / LamGLO_L2;

                            tempADR1.Add(ADR1);
                            tempADR2.Add(ADR2);
                        }
                    }

                    double tempAve = 0;
                    // Outliers are rejected repeatedly until a round drops nothing. An empty list
                    // gives a NaN mean and deviation, so no comparison succeeds and the loop stops
                    // at once.
                    while (true)
                    {
                        double tempSum = 0;
                        for (i = 0; i < tempADR1.Count; i++)
                            tempSum = tempSum + tempADR1[i];
                        tempAve = tempSum / tempADR1.Count;//平均数

                        double tempDifSum = 0;
                        for (i = 0; i < tempADR1.Count; i++)
                            tempDifSum = tempDifSum + Math.Pow((tempADR1[i] - tempAve), 2);
                        // This is the population standard deviation, dividing by Count rather than
                        // Count - 1.
                        double tempSigr = Math.Sqrt(tempDifSum / tempADR1.Count);//标准差

                        bool retest = true;
                        for (i = tempADR1.Count - 1; i >= 0; i--)
                        {
                            double temp = Math.Abs(tempADR1[i] - tempAve);
                            // Values more than 3.5 deviations from the mean are dropped. If all
                            // values are equal the deviation is 0, nothing is dropped and the loop
                            // ends.
                            if (temp > 3.5 * tempSigr)
                            {
                                retest = false;
                                tempADR1.RemoveAt(i);
                            }
                        }

                        if (retest)
                            break;
                    }

                    // Enough values must survive: with MinSloveEpoch 5, four remaining values
                    // suffice and a mean of 37.43 stores 37.
                    if (tempADR1.Count >= Staticline.SolveConfig.MinSloveEpoch - 1)
                    {
                        AmbiguityList[ii].RefSdAM1 = Math.Round(tempAve);
                    }
                    else
                    {
                        // The entry is dropped and continue skips the L2 estimate, which could not
                        // save it anyway.
                        AmbiguityList.RemoveAt(ii);
                        continue;
                    }


                    // The same rejection and rounding is applied to the L2 values.
                    while (true)
                    {
                        double tempSum = 0;
                        for (i = 0; i < tempADR2.Count; i++)
                            tempSum = tempSum + tempADR2[i];
                        tempAve = tempSum / tempADR2.Count;//平均数

                        double tempDifSum = 0;
                        for (i = 0; i < tempADR2.Count; i++)
                            tempDifSum = tempDifSum + Math.Pow((tempADR2[i] - tempAve), 2);
                        double tempSigr = Math.Sqrt(tempDifSum / tempADR2.Count);//标准差

                        bool retest = true;
                        for (i = tempADR2.Count - 1; i >= 0; i--)
                        {
                            double temp = Math.Abs(tempADR2[i] - tempAve);
                            if (temp > 3.5 * tempSigr)
                            {
                                retest = false;
                                tempADR2.RemoveAt(i);
                            }
                        }

                        if (retest)
                            break;
                    }

                    if (tempADR2.Count >= Staticline.SolveConfig.MinSloveEpoch - 1)
                    {
                        AmbiguityList[ii].RefSdAM2 = Math.Round(tempAve);
                    }
                    else
                    {
                        // Dropped here even though RefSdAM1 was already set above.
                        AmbiguityList.RemoveAt(ii);
                    }

                }
            }
        }
    }

}
