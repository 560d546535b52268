/*
 * Detects and repairs whole-cycle jumps in the carrier phase of each non-reference satellite, then
 * records the spans over which each satellite's ambiguity can be treated as constant. For every
 * epoch that falls inside a solve period, it forms a per-satellite observed-minus-modelled phase
 * difference against that system's reference satellite. It takes the change of that value from the
 * satellite's previous accepted epoch and tests it against a threshold. Jumps of a whole number of
 * cycles are rounded, accumulated and subtracted in place from the stored L1/L2 phases. Short or
 * broken arcs are dropped from prnForSolve. The whole scan repeats, up to ten passes, with each
 * satellite's threshold rescaled from the RMS of its residuals in the previous pass, until every
 * threshold stops changing.
 */
using System;
using System.Collections.Generic;
using GPSData;
using PostProcess;

namespace StaticBaselineSolve
{
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// 探测并修复各观测卫星的整周跳变
        /// </summary>
        public void iFixSlips()
        {
            // Single-frequency modes (L1Fixed, L2Fixed) check one carrier; every other mode uses
            // 2, which turns on both the L1 and L2 checks below and doubles each removal count in
            // sum.
            int nLinearCombineCount = 1;
            if (SolvModeSelected == StaticSloveMode.L1Fixed || SolvModeSelected == StaticSloveMode.L2Fixed)
            {
                nLinearCombineCount = 1;
            }
            else
            {
                nLinearCombineCount = 2;
            }
            double dEpochCount = Staticline.SolveConfig.MinSloveEpoch;//连续跟踪的最小历元数
            double dMaxSlipsCount = Staticline.SolveConfig.Cyclelimit;//一周突变门限
            double dCSCoef = Staticline.SolveConfig.GrossErrorTolerance;

            //站坐标
            Position.SpatialPosition np = PosB.Clone();

            // Reference satellites of the current period, one per system; -1 means the period has
            // none for that system.
            int iRefSat = -1, iRefSatGlo = -1, iRefSatCmp = -1, iRefSatGal = -1;
            // Arrays of 171 are indexed directly by satellite number, so every prn seen in
            // prnForSolve must be below 171. sum counts removed observations (two per removal when
            // both frequencies are used); sumy and sumz total the L1 and L2 repairs over all
            // passes.
            int[] sum = new int[171];
            int[] sumy = new int[171];
            int[] sumz = new int[171];
            double[] dQkMax = new double[171];  //各卫星本轮的周跳判断门限
            // RMS of each satellite's repaired residuals; it starts at 1 so the first pass uses a
            // threshold equal to the tolerance factor itself.
            double[] cStd = new double[171];
            for (int i = 0; i < sum.Length; i++) cStd[i] = 1;
            // For each satellite, column 0 holds the epoch index of the last accepted value (-1
            // when there is none in this period) and column 4 holds that epoch's unrepaired
            // residual in cycles; the other columns are not read here.
            double[,] dPhase1Old = new double[171, 5];  //相邻的测量值L1
            double[,] dPhase2Old = new double[171, 5];
            // Satellites whose threshold has converged; later passes skip them, so their ambiguity
            // intervals from earlier passes are kept as they are.
            List<int> prnFixedList = new List<int>();//平差后返回的

            int itmpPeriod = -1;

            // At most ten passes; the method returns early once no satellite's threshold moves by
            // 0.001 or more.
            for (int k = 0; k < 10; k++)
            {
                int[] count1 = new int[171];       //L1周跳修复次数
                int[] count2 = new int[171];       //L2周跳修复次数
                int[] pcount = new int[171];       //计算历元均值变化的历元数
                double[] dfixcountL1 = new double[171];   //本历元L1周跳值
                double[] dfixcountL2 = new double[171];   //本历元L2周跳值
                double[] adDeltaL1 = new double[171];   //累计周跳改正数
                double[] adDeltaL2 = new double[171];   //累计周跳改正数
                // patchok counts consecutive epochs whose jump stayed within the threshold;
                // patchleft counts consecutive epochs that could not be used (no reference, a gap,
                // or a jump).
                int[] patchok = new int[171];
                int[] patchleft = new int[171];
                // fixcountbad and fixcountleft are the first and last epoch of the satellite's
                // current ambiguity interval; -1 means no interval is open.
                int[] fixcountbad = new int[171];     //模糊度区间起点
                int[] fixcountleft = new int[171];    //模糊度区间终点

                // Resetting to -1 forces the period-change branch on the first epoch of each pass,
                // which clears every interval and previous value.
                itmpPeriod = -1;
                for (int i = 0; i < 171; i++)
                {
                    // Next threshold = previous RMS × tolerance factor. For example, with a factor
                    // of 3 and an RMS of 0.05 cycles the threshold becomes 0.15; cStd is then
                    // zeroed to collect this pass's squared residuals.
                    dQkMax[i] = cStd[i] * dCSCoef;
                    cStd[i] = 0;    //为了更好的选择历元，做初始化，参数不重置
                }
                for (int i = 0; i < SdEpochList.Count; i++)
                {
                    int iCurrentPeriod = -1;
                    // The first solve period whose StartIndex..EndIndex contains epoch i is used;
                    // epochs outside every period are not checked at all.
                    for (int j = 0; j < SolvePeriodList.Count; j++)
                    {
                        if (i < SolvePeriodList[j].StartIndex || i > SolvePeriodList[j].EndIndex) continue;
                        iCurrentPeriod = j;
                        break;
                    }
                    if (iCurrentPeriod == -1) continue; //历元不在区间内 

                    // An epoch is skipped when the GPS, GLONASS and BDS reference slots are all
                    // -1.
                    if (SolvePeriodList[iCurrentPeriod].RefSate == -1 && SolvePeriodList[iCurrentPeriod].RefSateGlo == -1 && SolvePeriodList[iCurrentPeriod].RefSateCmp == -1)
                    {
                        continue;
                    }
                    iRefSat = SolvePeriodList[iCurrentPeriod].RefSate;     //参考星卡号
                    iRefSatGlo = SolvePeriodList[iCurrentPeriod].RefSateGlo;
                    iRefSatCmp = SolvePeriodList[iCurrentPeriod].RefSateCmp;
                    iRefSatGal = SolvePeriodList[iCurrentPeriod].RefSateGal;

                    if (iCurrentPeriod != itmpPeriod)
                    {
                        for (int j = 0; j < 171; j++)
                        {
                            // On entering a new period, each open interval is kept only if it
                            // spans at least dEpochCount epochs: start 10, end 19, dEpochCount 10
                            // gives 9 >= 9, so it is added.
                            if (fixcountleft[j] - fixcountbad[j] >= dEpochCount - 1 && (fixcountleft[j] > -1 && fixcountbad[j] > -1))
                            {
                                AmbiguityParm apparm = new AmbiguityParm(j, fixcountbad[j], fixcountleft[j]);
                                AmbiguityList.Add(apparm);
                            }
                            fixcountbad[j] = -1;
                            fixcountleft[j] = -1;
                            // With no previous value, the first epoch of the new period yields a
                            // zero jump for each satellite and simply starts its arc.
                            dPhase1Old[j, 0] = -1;
                            dPhase2Old[j, 0] = -1;

                        }
                    }
                    itmpPeriod = iCurrentPeriod;   //就是iCurrentPeriod

                    //对所有参考卫星对应的观测值做单差
                    double[] PhaseL1FXXGps = new double[3];//单差的L1
                    double PhaseL1FXXGpsMod = 0;//单差的L2历正后的值
                    double[] PhaseL1FXXGpsLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL1FXXGpsLeftMod = 0;

                    double[] PhaseL2FXXGps = new double[3];//单差的L1
                    double PhaseL2FXXGpsMod = 0;//单差的L2历正后的值
                    double[] PhaseL2FXXGpsLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL2FXXGpsLeftMod = 0;

                    double[] PhaseL1FXXGlo = new double[3];//单差的L1
                    double PhaseL1FXXGloMod = 0;//单差的L1历正后的值
                    double[] PhaseL1FXXGloLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL1FXXGloLeftMod = 0;
                    double nGloL1B10 = 0;//第一个观测实体对L1的值

                    double[] PhaseL2FXXGlo = new double[3];//单差的L1
                    double PhaseL2FXXGloMod = 0;//单差的L2历正后的值
                    double[] PhaseL2FXXGloLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL2FXXGloLeftMod = 0;
                    double nGloL1B1E0 = 0;//第二个观测实体对L1的值

                    double[] PhaseL1FXXCmp = new double[3];//单差的L1
                    double PhaseL1FXXCmpMod = 0;//单差的L1历正后的值
                    double[] PhaseL1FXXCmpLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL1FXXCmpLeftMod = 0;

                    double[] PhaseL2FXXCmp = new double[3];//单差的L1
                    double PhaseL2FXXCmpMod = 0;//单差的L2历正后的值
                    double[] PhaseL2FXXCmpLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL2FXXCmpLeftMod = 0;

                    double[] PhaseL1FXXGal = new double[3];//单差的L1
                    double PhaseL1FXXGalMod = 0;//单差的L2历正后的值
                    double[] PhaseL1FXXGalLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL1FXXGalLeftMod = 0;

                    double[] PhaseL2FXXGal = new double[3];//单差的L1
                    double PhaseL2FXXGalMod = 0;//单差的L2历正后的值
                    double[] PhaseL2FXXGalLeft = new double[3];//单差的L1历正后剩余的值
                    double PhaseL2FXXGalLeftMod = 0;
                    bool bGPS = false, bGLO = false, bBDS = false, bGAL = false;
                    // Defaults for the frequency ratio and wavelength passed to GetPhaseModSdf;
                    // each system block below overwrites them before use.
                    double dGPSL1Fre = 1, dGPSL1Wlng = Constant.B1;
                    double dGPSL2Fre = 1.6469444444444445, dGPSL2Wlng = Constant.B2;

                    int n;
                    // Reference-satellite model for GPS: the modelled single-difference range,
                    // less the antenna correction. GetSdAntiCorrection is called with (1,0) for L1
                    // and (0,1) for L2.
                    if (SdEpochList[i].prnForSolve.IndexOf(iRefSat) > -1) //点的位置为参考位置，点的单差码值（L1，L2）有值
                    {
                        dGPSL1Fre = 1;
                        SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, iRefSat, PosA, np, out PhaseL1FXXGps, out PhaseL1FXXGpsMod); // PhaseL1FXXGps是单差相位模型改哼后的值; PhaseL1FXXGpsMod接收单差改正和第一个点改正后的距离值
                        double CorrectionSD1 = GetSdAntiCorrection(1, 0, Constant.B1, Constant.B2, SdEpochList[i].AEle[iRefSat], SdEpochList[i].BEle[iRefSat]);
                        PhaseL1FXXGpsMod -= CorrectionSD1;
                        dGPSL2Fre = 1.6469444444444445;
                        SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, iRefSat, PosA, np, out PhaseL2FXXGps, out PhaseL2FXXGpsMod);
                        double CorrectionSD2 = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[i].AEle[iRefSat], SdEpochList[i].BEle[iRefSat]);
                        PhaseL2FXXGpsMod -= CorrectionSD2;
                        bGPS = true;
                    }
                    else
                    {
                        // Without a GPS reference in this epoch, every GPS satellite counts this
                        // epoch as unusable and loses its run of good epochs.
                        for (n = 0; n < SdEpochList[i].prnForSolve.Count; n++)
                        {
                            int iPrn = SdEpochList[i].prnForSolve[n];//获取卫星卡重
                            if (Constant.GetSatSys(iPrn) != 0) continue;//非GPS卫星
                            patchleft[iPrn]++;
                            patchok[iPrn] = 0;
                        }
                    }

                    if (SdEpochList[i].prnForSolve.IndexOf(iRefSatGlo) > -1)
                    {
                        // The GLONASS ratio depends on the reference satellite's frequency
                        // channel, squared in the denominator. Its L1 and L2 wavelengths are kept
                        // in nGloL1B10 and nGloL1B1E0, because satellites on other channels have
                        // different wavelengths.
                        dGPSL1Fre = 2481948176400000000.0 / (Constant.GetGloL1Fre(SdEpochList[i].channel[iRefSatGlo]) * Constant.GetGloL1Fre(SdEpochList[i].channel[iRefSatGlo]));
                        SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, iRefSatGlo, PosA, np, out PhaseL1FXXGlo, out PhaseL1FXXGloMod);
                        double CorrectionSD1 = GetSdAntiCorrection(1, 0, GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[iRefSatGlo]), GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[iRefSatGlo]), (SdEpochList[i].AEle[iRefSatGlo]), (SdEpochList[i].BEle[iRefSatGlo]));
                        PhaseL1FXXGloMod -= CorrectionSD1;
                        nGloL1B10 = Constant.GetGloL1B1(SdEpochList[i].channel[iRefSatGlo]);
                        dGPSL2Fre = 2481948176400000000.0 / (Constant.GetGloL2Fre(SdEpochList[i].channel[iRefSatGlo]) * Constant.GetGloL2Fre(SdEpochList[i].channel[iRefSatGlo]));
                        SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, iRefSatGlo, PosA, np, out PhaseL2FXXGlo, out PhaseL2FXXGloMod);
                        double CorrectionSD2 = GetSdAntiCorrection(0, 1, GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[iRefSatGlo]), GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[iRefSatGlo]), (SdEpochList[i].AEle[iRefSatGlo]), (SdEpochList[i].BEle[iRefSatGlo]));
                        PhaseL2FXXGloMod -= CorrectionSD2;
                        nGloL1B1E0 = Constant.GetGloL2B2(SdEpochList[i].channel[iRefSatGlo]);
                        bGLO = true;
                    }
                    else
                    {
                        for (n = 0; n < SdEpochList[i].prnForSolve.Count; n++)
                        {
                            int iPrn = SdEpochList[i].prnForSolve[n];
                            if (Constant.GetSatSys(iPrn) != 1) continue;//非GLO卫星
                            patchleft[iPrn]++;
                            patchok[iPrn] = 0;
                        }
                    }
                    // BDS reference model, built the same way with the BDS wavelengths.
                    if (SdEpochList[i].prnForSolve.IndexOf(iRefSatCmp) > -1)
                    {
                        dGPSL1Fre = 1.0184327918525378;
                        SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, iRefSatCmp, PosA, np, out PhaseL1FXXCmp, out PhaseL1FXXCmpMod);
                        double CorrectionSD1 = GetSdAntiCorrection(1, 0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[iRefSatCmp], SdEpochList[i].BEle[iRefSatCmp]);
                        PhaseL1FXXCmpMod -= CorrectionSD1;

                        dGPSL2Fre = 1.7032461936225223;
                        SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, iRefSatCmp, PosA, np, out PhaseL2FXXCmp, out PhaseL2FXXCmpMod);
                        double CorrectionSD2 = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[iRefSatCmp], SdEpochList[i].BEle[iRefSatCmp]);
                        PhaseL2FXXCmpMod -= CorrectionSD2;
                        bBDS = true;
                    }
                    else
                    {
                        for (n = 0; n < SdEpochList[i].prnForSolve.Count; n++)
                        {
                            int iPrn = SdEpochList[i].prnForSolve[n];
                            if (Constant.GetSatSys(iPrn) != 2) continue;//非CMP卫星
                            patchleft[iPrn]++;
                            patchok[iPrn] = 0;
                        }
                    }

                    // Galileo reference model, built the same way; here the second wavelength is
                    // passed as a literal.
                    if (SdEpochList[i].prnForSolve.IndexOf(iRefSatGal) > -1)
                    {
                        dGPSL1Fre = 1;
                        SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, iRefSatGal, PosA, np, out PhaseL1FXXGal, out PhaseL1FXXGalMod);
                        double CorrectionSD1 = GetSdAntiCorrection(1, 0, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[iRefSatGal], SdEpochList[i].BEle[iRefSatGal]);
                        PhaseL1FXXGalMod -= CorrectionSD1;

                        dGPSL2Fre = 1.7932703213610586;
                        SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, iRefSatGal, PosA, np, out PhaseL2FXXGal, out PhaseL2FXXGalMod);
                        double CorrectionSD2 = GetSdAntiCorrection(0, 1, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[iRefSatGal], SdEpochList[i].BEle[iRefSatGal]);
                        PhaseL2FXXGalMod -= CorrectionSD2;
                        bGAL = true;
                    }
                    else
                    {
                        for (n = 0; n < SdEpochList[i].prnForSolve.Count; n++)
                        {
                            int iPrn = SdEpochList[i].prnForSolve[n];
                            if (Constant.GetSatSys(iPrn) != 3) continue;//非GAL卫星
                            patchleft[iPrn]++;
                            patchok[iPrn] = 0;
                        }
                    }

                    // The epoch is skipped only when no system has its reference satellite here.
                    if (!bGPS && !bGLO && !bBDS && !bGAL) continue;

                    for (int j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                    {
                        int prn = SdEpochList[i].prnForSolve[j];//获取卫星卡重
                        // Reference satellites are not checked; their phase is part of every other
                        // satellite's difference.
                        if (prn == iRefSat || prn == iRefSatGlo || prn == iRefSatCmp || prn == iRefSatGal)
                        {
                            continue;
                        }
                        // GLONASS satellites (system 1) get no detection or repair in this loop,
                        // so their phases and ambiguity intervals are left untouched.
                        if (Constant.GetSatSys(prn) == 1)
                        {
                            continue;
                        }
                        if (prnFixedList.Contains(prn)) continue;//平差后返回的                        

                        // Per-epoch repair values start at zero, so a satellite without a jump
                        // adds nothing to its running correction.
                        dfixcountL1[prn] = 0;
                        dfixcountL2[prn] = 0;

                        double dDeltaL1 = 0;//相邻历元差
                        double dDeltaL2 = 0;
                        double dL1mod = 0, dL2mod = 0;//两个历元单差历正后的结果差
                        int PeriodNum = 0;//时段之间的时间间隔

                        //相邻两个观测历元的关系  判断观测历元是否相邻
                        if (i - dPhase1Old[prn, 0] > 1)
                        {
                            // A gap since the satellite's last accepted epoch is added to its
                            // unusable count. For example, a last accepted epoch of 5 at i = 9
                            // gives PeriodNum 3, and the good-epoch run restarts.
                            PeriodNum = (int)(i - dPhase1Old[prn, 0] - 1);
                            patchleft[prn] += PeriodNum;
                            patchok[prn] = 0;
                        }

                        // The L1 check runs in dual-frequency modes and in L1Fixed.
                        if (nLinearCombineCount == 2 || SolvModeSelected == StaticSloveMode.L1Fixed)//GPS
                        {
                            if (Constant.GetSatSys(prn) == 0 && bGPS)
                            {
                                dGPSL1Fre = 1; dGPSL1Wlng = Constant.B1;
                                SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, prn, PosA, np, out PhaseL1FXXGpsLeft, out PhaseL1FXXGpsLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(1, 0, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                                PhaseL1FXXGpsLeftMod -= CorrectionSD1;
                                // Residual in cycles: the satellite's observed-minus-modelled
                                // phase minus the reference satellite's. Both sides share one
                                // wavelength, so the model can be divided by it directly.
                                dDeltaL1 = SdEpochList[i].L1[prn] - PhaseL1FXXGpsLeftMod / dGPSL1Wlng - (SdEpochList[i].L1[iRefSat] - PhaseL1FXXGpsMod / dGPSL1Wlng);//卫星之间的转换
                            }
                            else if (Constant.GetSatSys(prn) == 1 && bGLO)
                            {
                                // GLONASS channels differ, so this satellite's and the reference's
                                // phases are first scaled to metres by their own wavelengths. The
                                // difference is then returned to cycles with this satellite's
                                // wavelength.
                                dGPSL1Fre = 2481948176400000000.0 / (Constant.GetGloL1Fre(SdEpochList[i].channel[prn]) * Constant.GetGloL1Fre(SdEpochList[i].channel[prn]));
                                dGPSL1Wlng = Constant.GetGloL1B1(SdEpochList[i].channel[prn]);
                                SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, prn, PosA, np, out PhaseL1FXXGloLeft, out PhaseL1FXXGloLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(1, 0, GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]), GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]), (SdEpochList[i].AEle[prn]), (SdEpochList[i].BEle[prn]));
                                PhaseL1FXXGloLeftMod -= CorrectionSD1;
                                dDeltaL1 = (dGPSL1Wlng * SdEpochList[i].L1[prn] - PhaseL1FXXGloLeftMod - (nGloL1B10 * SdEpochList[i].L1[iRefSatGlo] - PhaseL1FXXGloMod)) / dGPSL1Wlng;//卫星之间的转换
                            }
                            else if (Constant.GetSatSys(prn) == 2 && bBDS)
                            {
                                dGPSL1Fre = 1.0184327918525378;
                                dGPSL1Wlng = Constant.B1_CMP;
                                SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, prn, PosA, np, out PhaseL1FXXCmpLeft, out PhaseL1FXXCmpLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(1, 0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                                PhaseL1FXXCmpLeftMod -= CorrectionSD1;
                                dDeltaL1 = SdEpochList[i].L1[prn] - PhaseL1FXXCmpLeftMod / dGPSL1Wlng - (SdEpochList[i].L1[iRefSatCmp] - PhaseL1FXXCmpMod / dGPSL1Wlng);//卫星之间的转换
                            }
                            else if (Constant.GetSatSys(prn) == 3 && bGAL)
                            {
                                dGPSL1Fre = 1; dGPSL1Wlng = Constant.B1;
                                SdEpochList[i].GetPhaseModSdf(dGPSL1Fre, prn, PosA, np, out PhaseL1FXXGalLeft, out PhaseL1FXXGalLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(1, 0, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                                PhaseL1FXXGalLeftMod -= CorrectionSD1;
                                dDeltaL1 = SdEpochList[i].L1[prn] - PhaseL1FXXGalLeftMod / dGPSL1Wlng - (SdEpochList[i].L1[iRefSatGal] - PhaseL1FXXGalMod / dGPSL1Wlng);//卫星之间的转换
                            }
                            else
                            {
                                // A satellite whose system has no reference in this epoch is
                                // counted as unusable and not compared.
                                patchleft[prn]++;
                                patchok[prn] = 0;
                                continue;
                            }
                            // The jump is the change in residual since the last accepted epoch of
                            // this period; with none, dL1mod stays 0 and the satellite is taken as
                            // in lock.
                            if (dPhase1Old[prn, 0] >= 0)
                            {
                                dL1mod = dDeltaL1 - dPhase1Old[prn, 4];
                            }
                        }
                        // The L2 check runs in dual-frequency modes and in L2Fixed, with the same
                        // steps on the second carrier.
                        if (nLinearCombineCount == 2 || SolvModeSelected == StaticSloveMode.L2Fixed)
                        {
                            if (Constant.GetSatSys(prn) == 0 && bGPS)
                            {
                                dGPSL2Fre = 1.6469444444444445; dGPSL2Wlng = Constant.B2;
                                SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, prn, PosA, np, out PhaseL2FXXGpsLeft, out PhaseL2FXXGpsLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                                PhaseL2FXXGpsLeftMod -= CorrectionSD1;
                                dDeltaL2 = SdEpochList[i].L2[prn] - PhaseL2FXXGpsLeftMod / dGPSL2Wlng - (SdEpochList[i].L2[iRefSat] - PhaseL2FXXGpsMod / dGPSL2Wlng);//卫星之间的转换
                            }
                            else if (Constant.GetSatSys(prn) == 1 && bGLO)
                            {
                                dGPSL2Fre = 2481948176400000000.0 / (Constant.GetGloL2Fre(SdEpochList[i].channel[prn]) * Constant.GetGloL2Fre(SdEpochList[i].channel[prn]));
                                dGPSL2Wlng = Constant.GetGloL2B2(SdEpochList[i].channel[prn]);
                                SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, prn, PosA, np, out PhaseL2FXXGloLeft, out PhaseL2FXXGloLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(0, 1, GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]), GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]), (SdEpochList[i].AEle[prn]), (SdEpochList[i].BEle[prn]));
                                PhaseL2FXXGloLeftMod -= CorrectionSD1;
                                dDeltaL2 = (dGPSL2Wlng * SdEpochList[i].L2[prn] - PhaseL2FXXGloLeftMod - (nGloL1B1E0 * SdEpochList[i].L2[iRefSatGlo] - PhaseL2FXXGloMod)) / dGPSL2Wlng;//卫星之间的转换
                            }
                            else if (Constant.GetSatSys(prn) == 2 && bBDS)
                            {
                                dGPSL2Fre = 1.7032461936225223;
                                dGPSL2Wlng = Constant.B2_CMP;
                                SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, prn, PosA, np, out PhaseL2FXXCmpLeft, out PhaseL2FXXCmpLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                                PhaseL2FXXCmpLeftMod -= CorrectionSD1;
                                dDeltaL2 = SdEpochList[i].L2[prn] - PhaseL2FXXCmpLeftMod / dGPSL2Wlng - (SdEpochList[i].L2[iRefSatCmp] - PhaseL2FXXCmpMod / dGPSL2Wlng);//卫星之间的转换
                            }
                            else if (Constant.GetSatSys(prn) == 3 && bGAL)
                            {
                                dGPSL2Fre = 1.7932703213610586;
                                dGPSL2Wlng = 0.25482804879085386;
                                SdEpochList[i].GetPhaseModSdf(dGPSL2Fre, prn, PosA, np, out PhaseL2FXXGalLeft, out PhaseL2FXXGalLeftMod);
                                double CorrectionSD1 = GetSdAntiCorrection(0, 1, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                                PhaseL2FXXGalLeftMod -= CorrectionSD1;
                                dDeltaL2 = SdEpochList[i].L2[prn] - PhaseL2FXXGalLeftMod / dGPSL2Wlng - (SdEpochList[i].L2[iRefSatGal] - PhaseL2FXXGalMod / dGPSL2Wlng);//卫星之间的转换
                            }
                            else
                            {
                                patchleft[prn]++;
                                patchok[prn] = 0;
                                continue;
                            }
                            // Same epoch-to-epoch difference as for L1, using the L2 history.
                            if (dPhase2Old[prn, 0] >= 0)
                            {
                                dL2mod = dDeltaL2 - dPhase2Old[prn, 4];
                            }
                        }
                        // The threshold is the smaller of the adaptive limit and the configured
                        // cycle limit, so the cycle limit caps it in every pass.
                        double dLimt = Math.Min(dQkMax[prn], dMaxSlipsCount);
                        if (Math.Abs(dL1mod) > dLimt || Math.Abs(dL2mod) > dLimt) //观测量差超过门限 
                        {
                            // The good run since the last break is shorter than dEpochCount. Those
                            // epochs are dropped from prnForSolve, the previous interval is closed
                            // before them, and a new arc starts at this epoch. Example: patchok 3
                            // at i = 20 removes epochs 17–19, ends the old interval at 16 and
                            // opens a new one at 20.
                            if (patchok[prn] > 0 && patchok[prn] < dEpochCount)
                            {
                                bool bl = false;
                                for (int g = Math.Max(0, i - patchok[prn]); g < i; g++)
                                {
                                    if (SdEpochList[g].prnForSolve.IndexOf(prn) > -1)
                                    {
                                        SdEpochList[g].prnForSolve.Remove(prn);
                                        sum[prn]++;
                                        if (nLinearCombineCount == 2) sum[prn]++;
                                        bl = true;
                                    }
                                }
                                PeriodNum = patchok[prn];
                                patchok[prn] = 1;
                                patchleft[prn] = 0;
                                // Storing this epoch's unrepaired residuals and zeroing the jump
                                // makes this epoch the new baseline, with no repair applied.
                                dPhase1Old[prn, 0] = i;
                                dPhase1Old[prn, 4] = dDeltaL1;
                                dPhase2Old[prn, 0] = i;
                                dPhase2Old[prn, 4] = dDeltaL2;
                                dL1mod = 0;
                                dL2mod = 0;
                                fixcountleft[prn] = i - PeriodNum - 1;
                                if (fixcountleft[prn] - fixcountbad[prn] >= dEpochCount - 1 && fixcountleft[prn] > -1 && fixcountbad[prn] > -1)
                                {
                                    AmbiguityParm apparm = new AmbiguityParm(prn, fixcountbad[prn], fixcountleft[prn]);
                                    AmbiguityList.Add(apparm);
                                }
                                fixcountbad[prn] = i;
                            }
                            else if (patchleft[prn] >= dEpochCount)
                            {
                                bool bl = false;
                                for (int g = Math.Max(i - patchleft[prn], 0); g < i; g++)
                                {
                                    if (SdEpochList[g].prnForSolve.IndexOf(prn) > -1)
                                    {
                                        SdEpochList[g].prnForSolve.Remove(prn);//去除外业数据中的全部与出整周跳变的有关的数据。
                                        sum[prn]++;
                                        if (nLinearCombineCount == 2) sum[prn]++;
                                        bl = true;
                                    }
                                }
                                PeriodNum = patchleft[prn];
                                patchok[prn] = 1;
                                patchleft[prn] = 0;
                                dPhase1Old[prn, 0] = i;
                                dPhase1Old[prn, 4] = dDeltaL1;
                                dPhase2Old[prn, 0] = i;
                                dPhase2Old[prn, 4] = dDeltaL2;
                                dL1mod = 0;
                                dL2mod = 0;
                                fixcountleft[prn] = i - PeriodNum - 1;
                                if (fixcountleft[prn] - fixcountbad[prn] >= dEpochCount - 1 && fixcountleft[prn] > -1 && fixcountbad[prn] > -1)
                                {
                                    AmbiguityParm apparm = new AmbiguityParm(prn, fixcountbad[prn], fixcountleft[prn]);
                                    AmbiguityList.Add(apparm);
                                }
                                fixcountbad[prn] = i;
                            }
                            else
                            {
                                // Otherwise the jump is taken as a cycle slip on a running arc,
                                // and this epoch is tried for repair.
                                patchleft[prn]++;
                                patchok[prn] = 0;
                                bool bl = false;
                                if (Math.Abs(dL1mod) > dLimt)
                                {
                                    // Only jumps above 0.7 cycles are rounded to an integer
                                    // repair, and satellite numbers 35 to 67 are never repaired on
                                    // L1. Math.Round uses banker's rounding, so 2.96 becomes 3,
                                    // leaving a residual of -0.04 that feeds the RMS.
                                    if (Math.Abs(dL1mod) > 0.7 && (prn < 35 || prn > 67))
                                    {
                                        bl = true;
                                        dfixcountL1[prn] = Math.Round(dL1mod);
                                        count1[prn]++;
                                    }
                                    else
                                    {
                                        // An unrepairable jump removes only this epoch's
                                        // observation. The previous value is left in place, so the
                                        // next epoch is compared against the last accepted one.
                                        if (SdEpochList[i].prnForSolve.IndexOf(prn) > -1)
                                        {
                                            SdEpochList[i].prnForSolve.Remove(prn);
                                        }
                                        // Subtracting PeriodNum + 1 takes back this epoch's
                                        // increment and the gap added above. The next epoch will
                                        // count the gap again from the unchanged last-accepted
                                        // index, so without this it would be counted twice.
                                        patchleft[prn] = patchleft[prn] - (PeriodNum + 1);
                                        sum[prn]++;
                                        if (nLinearCombineCount == 2) sum[prn]++;

                                        continue;
                                    }
                                }
                                if (Math.Abs(dL2mod) > dLimt)
                                {
                                    // L2 is repaired for every system but GLONASS, as L1 is. A jump
                                    // that cannot be repaired removes the observation, and any L1
                                    // repair already counted is undone.
                                    if (Math.Abs(dL2mod) > 0.7 && Constant.GetSatSys(prn) != 1)
                                    {
                                        dfixcountL2[prn] = Math.Round(dL2mod);
                                        count2[prn]++;
                                    }
                                    else
                                    {
                                        if (bl)
                                        {
                                            dfixcountL1[prn] = 0;
                                            count1[prn]--;
                                        }
                                        if (SdEpochList[i].prnForSolve.IndexOf(prn) > -1)
                                        {
                                            SdEpochList[i].prnForSolve.Remove(prn);
                                        }
                                        patchleft[prn] = patchleft[prn] - (PeriodNum + 1);
                                        sum[prn]++;
                                        if (nLinearCombineCount == 2) sum[prn]++;
                                        continue;

                                    }
                                }
                            }

                        }
                        else
                        {
                            // Within the threshold: the good run grows and the unusable count
                            // clears.
                            patchok[prn]++;
                            patchleft[prn] = 0;
                        }
                        //当观测量相差不大时的情况
                        if (fixcountbad[prn] == -1) fixcountbad[prn] = i;
                        // Opens an interval at the first accepted epoch and extends it to this
                        // one.
                        fixcountleft[prn] = i;
                        // The remaining residual after the integer repair is what goes into this
                        // pass's RMS.
                        dL1mod -= dfixcountL1[prn];
                        dL2mod -= dfixcountL2[prn];

                        cStd[prn] += dL1mod * dL1mod + dL2mod * dL2mod;
                        // The unrepaired residual is stored because later epochs in this pass are
                        // still unrepaired; each new jump is therefore seen only once.
                        dPhase1Old[prn, 0] = i;
                        dPhase1Old[prn, 4] = dDeltaL1;

                        dPhase2Old[prn, 0] = i;
                        dPhase2Old[prn, 4] = dDeltaL2;
                        // Running totals carry every repair made so far in this period-pass to all
                        // later epochs. A +3 slip at epoch 10 subtracts 3 cycles from epoch 10 and
                        // from every following epoch.
                        adDeltaL1[prn] += dfixcountL1[prn];
                        adDeltaL2[prn] += dfixcountL2[prn];


                        // Phases are changed in place in SdEpochList, so later passes and the
                        // following solution see the repaired data.
                        SdEpochList[i].L1[prn] -= adDeltaL1[prn];
                        SdEpochList[i].L2[prn] -= adDeltaL2[prn];

                        // Only epochs with a nonzero residual count toward the RMS divisor; the L2
                        // residual counts only when L2 is being checked.
                        if (Math.Abs(dL1mod) != 0) pcount[prn]++;
                        if ((nLinearCombineCount == 2 || SolvModeSelected == StaticSloveMode.L2Fixed) && Math.Abs(dL2mod) != 0)
                            pcount[prn]++;
                    }
                }

                // Closes the intervals still open at the end of the data, with the same
                // minimum-length rule.
                for (int j = 0; j < fixcountbad.Length; j++)
                {
                    if (fixcountleft[j] - fixcountbad[j] >= dEpochCount - 1 && (fixcountleft[j] > -1 && fixcountbad[j] > -1))
                    {
                        AmbiguityParm apparm = new AmbiguityParm(j, fixcountbad[j], fixcountleft[j]);
                        AmbiguityList.Add(apparm);
                    }
                }
                // Sorted with AmbiguityParm's own comparison, after each pass's additions.
                AmbiguityList.Sort();
                for (int j = 0; j < 171; j++)
                {
                    sumy[j] += count1[j];
                    sumz[j] += count2[j];
                }
                bool bl2 = true;//是否平差完成
                for (int j = 0; j < cStd.Length; j++)
                {
                    if (pcount[j] != 0)
                    {
                        // RMS over the counted epochs; a satellite with none keeps its old value,
                        // so its threshold counts as converged.
                        cStd[j] = Math.Sqrt(cStd[j] / pcount[j]);
                    }
                    else
                    {
                        cStd[j] = dQkMax[j] / dCSCoef;
                    }
                    // A threshold that moved by 0.001 or more means the satellite is not settled.
                    // Its intervals are removed and rebuilt in the next pass.
                    if (Math.Abs(dQkMax[j] - cStd[j] * dCSCoef) >= 0.001)
                    {
                        bl2 = false;
                        for (int m = 0; m < AmbiguityList.Count; m++)
                        {
                            if (AmbiguityList[m].Prn == j)
                            {
                                AmbiguityList.RemoveAt(m);
                                m--;
                            }
                        }
                    }
                    else
                    {
                        // Settled satellites with residuals are frozen; in later passes they get
                        // pcount 0, so they are never added twice.
                        if (pcount[j] != 0) prnFixedList.Add(j);
                    }
                }
                // Returns once every satellite has settled; otherwise the next pass runs with the
                // new thresholds, and after ten passes the method ends with the state of the last
                // one.
                if (bl2) return;
            }
        }
    }
}
