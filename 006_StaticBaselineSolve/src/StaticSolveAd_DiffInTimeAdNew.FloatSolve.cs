/*
 * Estimates a static baseline from double-differenced carrier phase by iterated, robustly weighted
 * least squares, with float ambiguities per arc. iFloatSolve first picks per-system combination
 * coefficients from the solve mode. Each pass then walks every single-difference epoch inside a
 * solve period and differences each satellite against its system's reference satellite for GPS,
 * Glonass, Compass and Galileo. It weights the rows with the previous pass's RMS and sums the
 * normal equations. Arcs with too few rows are dropped and the system is rebuilt; otherwise
 * station B's position, the Glonass bias and the ambiguities are updated until the coordinate step
 * falls below 0.005. FixAmWl needs a FixWl fixed result stored earlier, and the finished result is
 * appended to StaticResultList and written back into PosB.
 */
using System;
using System.Collections.Generic;
using GPSData;

namespace StaticBaselineSolve
{
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// 静态解算浮点算法，残差之后赋权
        /// </summary>
        /// <param name="SolvModeUsed">解算的模式</param>
        /// <returns>解算是否成功</returns>
        public bool iFloatSolve(PostProcess.StaticSloveMode SolvModeUsed)
        {
            /* 初始化解算参数 */
            double A1_LC = 0, A2_LC = 0; //GPS载波组合系数
            // The suffixes do not name the combination: per the comments, the _LC pair serves GPS,
            // _LF Glonass, _MW Compass and _L2 Galileo, and each pair weights L1 and L2 cycles as
            // a1·L1 + a2·L2.
            double A1_LF = 0, A2_LF = 0; //Glonass载波组合系数
            double A1_MW = 0, A2_MW = 0; //Compass载波组合系数
            double A1_L2 = 0, A2_L2 = 0; //Galileo载波组合系数
            /* 初始化浮点解记录结果 */
            PostProcess.StaticSloveFloatResult StaticResult = new PostProcess.StaticSloveFloatResult();
            // The mode travels with the stored result, so the float values can be matched to the
            // combination they were computed with.
            StaticResult.SolveMode = SolvModeUsed;
            /* 将模糊度加入模糊度解算列表中 */
            for (int i = 0; i < AmbiguityList.Count; i++)
            {
                // One float record per arc, in AmbiguityList order, so at this point the two lists
                // share indices; they drift apart once arcs are removed inside the loop, which is
                // why satRank keeps both indices.
                PostProcess.AmresultInfo temp = new PostProcess.AmresultInfo();
                temp.Prn = AmbiguityList[i].Prn;
                temp.StartIndex = AmbiguityList[i].StartIndex;
                temp.EndIndex = AmbiguityList[i].EndIndex;
                // Arc start and end times are read at the arc's index bounds, so StartIndex and
                // EndIndex must be valid SdEpochList indices.
                temp.StartGpsTime = SdEpochList[temp.StartIndex].EpochTime.Clone();
                temp.EndGpsTime = SdEpochList[temp.EndIndex].EpochTime.Clone();
                StaticResult.AmFloatList.Add(temp);
            }
            // Fetched for every mode but read only in FixAmWl, which needs each satellite's fixed
            // widelane ambiguity; a null result there makes the method return false before any
            // solving.
            PostProcess.StaticSloveFixedResult StaticFixedResult = this.Staticline.SolveResultManage.GetFixedResult(PostProcess.StaticSloveMode.FixWl);
            // Freq2 and Freq3 use pure L1 cycles (1, 0) in the first equation set; Freq3 adds a
            // separate pure-L2 set further down.
            if (SolvModeUsed == PostProcess.StaticSloveMode.Freq2 || SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
            {
                A1_LC = 1.0;
                A2_LC = 0;
                A1_LF = 1;
                A2_LF = 0;
                A1_MW = 1;
                A2_MW = 0;
                A1_L2 = 1;
                A2_L2 = 0;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.Freq4)
            {
                // Freq4 uses L2 cycles alone, coefficients (0, 1).
                A1_LC = 0;
                A2_LC = 1.0;
                A1_LF = 0;
                A2_LF = 1;
                A1_MW = 0;
                A2_MW = 1;
                A1_L2 = 0;
                A2_L2 = 1;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.FixWl)
            {//宽巷组合模式
                // Widelane pair (1, −1): L1 minus L2 cycles, for every system.
                A1_LC = 1;
                A2_LC = -1;
                A1_LF = 1;
                A2_LF = -1;
                A1_MW = 1;
                A2_MW = -1;
                A1_L2 = 1;
                A2_L2 = -1;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.FixL1L2)
            {
                // Pair (1, 1): the sum of L1 and L2 cycles.
                A1_LC = 1;
                A2_LC = 1;
                A1_LF = 1;
                A2_LF = 1;
                A1_MW = 1;
                A2_MW = 1;
                A1_L2 = 1;
                A2_L2 = 1;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
            {//消电离层组合，宽巷模糊度已固定；Glonass的系数按频道逐星计算
                // Without stored FixWl integers there is no widelane part to remove, so the solve
                // is abandoned.
                if (StaticFixedResult == null) return false;
                A1_LC = 2.54572778016316;
                A2_LC = -1.983683984542722;
                // Glonass stays at zero here because each Glonass satellite has its own
                // frequencies; its pair is computed per satellite inside the epoch loop.
                A1_LF = 0;
                A2_LF = 0;
                A1_MW = 2.4871683136169254;
                A2_MW = -1.9232363106605321;
                A1_L2 = 2.2606043275188257;
                A2_L2 = -1.688113621199123;
            }
            /* 消电离层组合中窄巷模糊度与宽巷模糊度的系数 */
            double AmCoefN1 = 0.5620437956204379;
            // AmCoefN1 and AmCoefWl split the FixAmWl ambiguity term into an N1 part and a
            // widelane part; every system branch below sets them again, so their value at any
            // moment belongs to the satellite processed last.
            double AmCoefWl = 1.983683984542722;
            /* 各系统组合之后的载波波长 */
            double WaveGps = StaticSloveAd.GetCombinedWavelength(A1_LC, A2_LC, Constant.F1, Constant.F2);
            // WaveCombin and ionCombGlo are recomputed for each Glonass satellite from its
            // channel; GPS, Compass and Galileo have one value each for the whole solve.
            double WaveCombin = 0;
            // Compass combines its own frequencies F1_CMP and F2_CMP, while Galileo pairs
            // Constant.F1 with Constant.F5.
            double WaveCmp = StaticSloveAd.GetCombinedWavelength(A1_MW, A2_MW, Constant.F1_CMP, Constant.F2_CMP);
            double WaveGal = StaticSloveAd.GetCombinedWavelength(A1_L2, A2_L2, Constant.F1, Constant.F5);
            /* 各系统组合的电离层系数 */
            double ionCombGps = StaticSloveAd.GetCombinedIoef(A1_LC, A2_LC, Constant.F1, Constant.F2);
            double ionCombGlo = 0;
            // These ionosphere coefficients are passed as the first argument of GetPhaseModSdf for
            // the matching system in the first equation set.
            double ionCombCmp = StaticSloveAd.GetCombinedIoef(A1_MW, A2_MW, Constant.F1_CMP, Constant.F2_CMP);
            double ionCombGal = StaticSloveAd.GetCombinedIoef(A1_L2, A2_L2, Constant.F1, Constant.F5);

            // CurrentPos is the working estimate of station B: it starts from PosB and receives
            // each pass's coordinate correction, while PosA stays fixed as the other end of the
            // baseline.
            Position.SpatialPosition CurrentPos = PosB.Clone();
            // Phase accuracy scaled by the GPS combination: PhaseStd·WaveGps·2·sqrt(a1²+a2²). For
            // example, FixWl gives sqrt(2) ≈ 1.414, so the value is about 2.83·PhaseStd·WaveGps.
            // It scales the position and Glonass bias priors and normalises the stored FCB.
            double AngluarAccuracy = Staticline.SolveConfig.PhaseStd * WaveGps * 2.0 * Math.Sqrt(A1_LC * A1_LC + A2_LC * A2_LC);
            // Holds the covariance from the last pass that reached the solve; all precision fields
            // after the loop are cut from it.
            Algorithm.Matrix DXX = new Algorithm.Matrix(); //全部待估参数的方差矩阵
            /* 各个系统的单个参考星 */
            int RefSat = -1;
            int RefSatGlo = -1;
            int RefSatCmp = -1;
            int RefSatGal = -1;
            // The first pass divides residuals by 35, so its standardised residuals are small;
            // after each solve this is replaced by that pass's residual RMS.
            double RMS = 35; //定权所用的残差中误差
            // Rms collects unweighted squared residuals and FCB weighted ones; both are reset at
            // the start of every pass and reduced by the fitted part after the solve.
            double Rms = 0;
            double FCB = 0.0;
            int NumOfObs = 0;
            int nFree = 0;
            // NaN marks an ambiguity not yet given a starting value; the first row that reaches it
            // rounds its residual to an integer, and the normal equations then estimate only
            // corrections to that value.
            for (int j = 0; j < StaticResult.AmFloatList.Count; j++)
            {
                StaticResult.AmFloatList[j].NCombinCalued = double.NaN;
                StaticResult.AmFloatList[j].N2Calued = double.NaN;
            }
            // Running Glonass inter-frequency bias estimates for the first and the L2 equation
            // set; they persist across passes and are removed from each Glonass residual before it
            // enters the equations.
            double relatedFd = 0;
            double relatedFd2 = 0;
            // On the final pass (iter == 9) rows given zero weight are still written into the
            // equations instead of being counted as deleted.
            int MaxIter = 10;
            int Parameter_Tran = 0;
            // Each pass rebuilds the whole normal system around CurrentPos and the current
            // ambiguity values. It ends early with continue when arcs or the bias parameter are
            // dropped, with break on convergence, or with return false.
            for (int iter = 0; iter < MaxIter; iter++)
            {
                // Dropping arcs further down can empty the list, and then the solve fails.
                if (StaticResult.AmFloatList.Count < 1)
                {//浮点解中一个模糊度都不剩
                    return false;
                }
                // Per-arc counters and residual sums restart from zero each pass, so they describe
                // only the latest pass.
                for (int k = 0; k < StaticResult.AmFloatList.Count; k++)
                {
                    StaticResult.AmFloatList[k].CombinRms = 0;
                    StaticResult.AmFloatList[k].L2Rms = 0;
                    StaticResult.AmFloatList[k].RelatedCombinObsNum = 0;
                    StaticResult.AmFloatList[k].RelatedL2ObsNum = 0;
                    StaticResult.AmFloatList[k].DeletedCombinObsNum = 0;
                    StaticResult.AmFloatList[k].DeletedL2ObsNum = 0;
                }
                // Count the Glonass rows that carried a bias coefficient in each set; a zero after
                // the epoch loop means no observation constrains that bias, so the parameter is
                // removed and the equations are rebuilt.
                relatedGloFdcom = 0;
                relatedGloFd2 = 0;
                // A new residual list each pass, so after the loop it holds only the last pass's
                // residuals.
                StaticResult.Reslist = new PostProcess.ResidualList();
                NumOfObs = 0;
                Rms = 0;
                FCB = 0.0;
                // Recomputed every pass because GloExFlag can be cleared below, which moves every
                // ambiguity column one place left.
                Parameter_Tran = 3 + GloExFlag; /* 基线向量三个分量及Glonass频间偏差 */
                // Column layout: dX, dY, dZ, then the bias column 3 when GloExFlag is 1, then one
                // column per float arc.
                int ParamNum = Parameter_Tran + StaticResult.AmFloatList.Count;
                if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                {
                    // Freq3 appends an L2 bias column and one L2 ambiguity per arc; for example,
                    // GloExFlag = 1 with 5 arcs gives 3+1+5+1+5 = 15 columns, with first-set
                    // ambiguities at 4–8, the L2 bias at 9 and L2 ambiguities at 10–14.
                    ParamNum = Parameter_Tran + GloExFlag + StaticResult.AmFloatList.Count * 2;
                }
                Algorithm.Matrix TranPart = new Algorithm.Matrix(ParamNum, ParamNum); //法方程系数阵
                Algorithm.Matrix RightPart = new Algorithm.Matrix(ParamNum, 1); //法方程右侧项
                // Accumulates Aᵀ·w without weights, so that QXᵀ·SV can later be subtracted from
                // the unweighted residual sum.
                Algorithm.Matrix QX = new Algorithm.Matrix(ParamNum, 1); //未加权的右侧项，用于Rms计算
                for (int i = 0; i < SdEpochList.Count; i++)
                {
                    int PeriodIndex = -1; /* 历元所在的解算时段 */
                    // An epoch belongs to the first period whose inclusive index range contains
                    // it, and that period supplies the reference satellites.
                    for (int j = 0; j < SolvePeriodList.Count; j++)
                    {
                        if (i < SolvePeriodList[j].StartIndex || i > SolvePeriodList[j].EndIndex)
                            continue;
                        PeriodIndex = j;
                        break;
                    }
                    if (PeriodIndex == -1)
                    {//此历元不在任何解算时段内，放弃
                        continue;
                    }
                    if (SolvePeriodList[PeriodIndex].RefSate == -1 && SolvePeriodList[PeriodIndex].RefSateGlo == -1 && SolvePeriodList[PeriodIndex].RefSateCmp == -1 && SolvePeriodList[PeriodIndex].RefSateGal == -1)
                    {//此时段没有满足解算要求的参考卫星
                        continue;
                    }
                    // A value of -1 means the period has no reference for that system; assuming no
                    // PRN is -1, the Contains tests below then fail and that system is skipped in
                    // this epoch.
                    RefSat = SolvePeriodList[PeriodIndex].RefSate;
                    RefSatGlo = SolvePeriodList[PeriodIndex].RefSateGlo;
                    RefSatCmp = SolvePeriodList[PeriodIndex].RefSateCmp;
                    RefSatGal = SolvePeriodList[PeriodIndex].RefSateGal;
                    /* 参考卫星：单位方向向量及单差观测模型值 */
                    double[] refUnitVector = new double[3];
                    double refsatObsGpsA = 0; /* GPS */
                    double[] refUnitVector2 = new double[3];
                    double refsatObsGlonassG1 = 0; /* Glonass */
                    double[] refUnitVector3 = new double[3];
                    double refsatObsCmpL1 = 0; /* Compass */
                    double[] refUnitVector4 = new double[3];
                    double refsatObsGalL1 = 0; /* Galileo */
                    bool refsatGps_Have = false; /* 检查单历元中是否存在GPS参考星 */
                    bool refsatGlonasss_have = false; /* 检查单历元中是否存在Glonass参考星 */
                    bool refsatCmps_have = false; /* 检查单历元中是否存在Compass参考星 */
                    bool refsatGals_have = false; /* 检查单历元中是否存在Galileo参考星 */
                    double[] satUnitVector = new double[3];
                    double satObs = 0;
                    // Holds each satellite's double-difference observed-minus-computed value,
                    // which is then reduced by the ambiguity and bias terms until it is the
                    // residual entered as the observation.
                    double WaveLC1 = 0; //双差观测残差
                    double RefWaveGlo = 0; //Glonass参考星的组合波长
                    double RefA1Glo = 0; //Glonass参考星的组合系数
                    double RefA2Glo = 0;
                    /* GPS参考卫星 */
                    if (SdEpochList[i].prnForSolve.Contains(RefSat))
                    {
                        // GetPhaseModSdf yields the unit vector and modelled single difference
                        // between PosA and CurrentPos for the given ionosphere coefficient; the
                        // GetSdAntiCorrection term, computed from both stations' elevations, is
                        // then taken off the model.
                        SdEpochList[i].GetPhaseModSdf(ionCombGps, RefSat, PosA, CurrentPos, out refUnitVector, out refsatObsGpsA);
                        double corL1 = GetSdAntiCorrection(A1_LC, A2_LC, Constant.B1, Constant.B2, SdEpochList[i].AEle[RefSat], SdEpochList[i].BEle[RefSat]);
                        refsatObsGpsA -= corL1;
                        refsatGps_Have = true;
                    }
                    /* Glonass参考卫星 */
                    if (SdEpochList[i].prnForSolve.Contains(RefSatGlo))
                    {
                        // Glonass frequencies come from the reference satellite's channel number.
                        double F1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[RefSatGlo]);
                        double F2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[RefSatGlo]);
                        if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                        {
                            // In FixAmWl the pair is built from this satellite's frequencies; it
                            // is also kept in RefA1Glo and RefA2Glo, because A1_LF and A2_LF are
                            // overwritten for every other Glonass satellite.
                            A1_LF = F1 * F1 / (F1 * F1 - F2 * F2);
                            A2_LF = -F1 * F2 / (F1 * F1 - F2 * F2);
                        }
                        ionCombGlo = StaticSloveAd.GetCombinedIoef(A1_LF, A2_LF, F1, F2);
                        SdEpochList[i].GetPhaseModSdf(ionCombGlo, RefSatGlo, PosA, CurrentPos, out refUnitVector2, out refsatObsGlonassG1);
                        // Glonass wavelengths are passed as C/F1 and C/F2 because they depend on
                        // the channel.
                        double corG1 = GetSdAntiCorrection(A1_LF, A2_LF, Constant.C / F1, Constant.C / F2, SdEpochList[i].AEle[RefSatGlo], SdEpochList[i].BEle[RefSatGlo]);
                        refsatObsGlonassG1 -= corG1;
                        // The reference's combined wavelength is kept because the other Glonass
                        // satellites differ from it, and that difference enters both their
                        // residual and their bias coefficient.
                        RefWaveGlo = StaticSloveAd.GetCombinedWavelength(A1_LF, A2_LF, F1, F2);
                        refsatGlonasss_have = true;
                        RefA1Glo = A1_LF;
                        RefA2Glo = A2_LF;
                    }
                    /* Compass参考卫星 */
                    if (SdEpochList[i].prnForSolve.Contains(RefSatCmp))
                    {
                        // Compass reference: same steps as GPS, with the Compass coefficients and
                        // the wavelengths B1_CMP and B2_CMP.
                        SdEpochList[i].GetPhaseModSdf(ionCombCmp, RefSatCmp, PosA, CurrentPos, out refUnitVector3, out refsatObsCmpL1);
                        double corC1 = GetSdAntiCorrection(A1_MW, A2_MW, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[RefSatCmp], SdEpochList[i].BEle[RefSatCmp]);
                        refsatObsCmpL1 -= corC1;
                        refsatCmps_have = true;
                    }
                    /* Galileo参考卫星 */
                    if (SdEpochList[i].prnForSolve.Contains(RefSatGal))
                    {
                        // Galileo reference uses Constant.B1 and a literal second wavelength in
                        // its correction.
                        SdEpochList[i].GetPhaseModSdf(ionCombGal, RefSatGal, PosA, CurrentPos, out refUnitVector4, out refsatObsGalL1);
                        double corE1 = GetSdAntiCorrection(A1_L2, A2_L2, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[RefSatGal], SdEpochList[i].BEle[RefSatGal]);
                        refsatObsGalL1 -= corE1;
                        refsatGals_have = true;
                    }
                    if (refsatGps_Have == false && refsatGlonasss_have == false && refsatCmps_have == false && refsatGals_have == false)
                    {//不存在任何一类参考卫星，那么跳过这个历元，防止下面的双差求不出来
                        continue;
                    }
                    /*****************************************/
                    /* 此历元可用的非参考卫星预分配及可用判定 */
                    /*****************************************/
                    SortedList<int, int[]> SatReindexForSolve = new SortedList<int, int[]>(); //卫星号对应的模糊度索引
                    for (int j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                    {
                        int tempsat = SdEpochList[i].prnForSolve[j];
                        // References get no row, since each double difference subtracts them.
                        if (tempsat == RefSat || tempsat == RefSatGlo || tempsat == RefSatCmp || tempsat == RefSatGal)
                            continue;
                        int k = -1; //浮点模糊度的索引下标
                        int k2 = -1; //已固定宽巷模糊度的索引下标
                        int k3 = -1; //模糊度列表的索引下标
                        // Finds the first float arc for this PRN whose inclusive epoch range
                        // contains epoch i.
                        for (int k1 = 0; k1 < StaticResult.AmFloatList.Count; k1++)
                        {
                            if (StaticResult.AmFloatList[k1].Prn != tempsat || i < StaticResult.AmFloatList[k1].StartIndex || i > StaticResult.AmFloatList[k1].EndIndex)
                            {
                                continue;
                            }
                            k = k1;
                            break;
                        }
                        if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                        {
                            k2 = -1;
                            // Same search in the fixed widelane list; the widelane integer is
                            // required to build an FixAmWl row.
                            for (int j2 = 0; j2 < StaticFixedResult.AmFixedList.Count; j2++)
                            {
                                if (StaticFixedResult.AmFixedList[j2].Prn != tempsat || i < StaticFixedResult.AmFixedList[j2].StartIndex || i > StaticFixedResult.AmFixedList[j2].EndIndex)
                                {
                                    continue;
                                }
                                k2 = j2;
                                break;
                            }
                        }
                        // The AmbiguityList arc is needed only for Glonass, whose residual uses
                        // the reference single-difference ambiguities RefSdAM1 and RefSdAM2 stored
                        // on it.
                        for (int k4 = 0; k4 < AmbiguityList.Count; k4++)
                        {
                            if (AmbiguityList[k4].Prn != tempsat || i < AmbiguityList[k4].StartIndex || i > AmbiguityList[k4].EndIndex)
                            {
                                continue;
                            }
                            k3 = k4;
                            break;
                        }
                        // A satellite gets a row only with a float arc, plus a fixed widelane arc
                        // in FixAmWl, plus an AmbiguityList arc if it is Glonass.
                        if (k == -1)
                        {//单历元中无此卫星的浮点模糊度
                            continue;
                        }
                        if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl && k2 == -1)
                        {//无已固定的宽巷模糊度，无法构建双差观测方程
                            continue;
                        }
                        if (k3 == -1 && Constant.GetSatSys(tempsat) == 1)
                        {//Glonass卫星需要参考单差模糊度
                            continue;
                        }
                        // k2 stays -1 outside FixAmWl and k3 may be -1 for non-Glonass satellites;
                        // those entries are not read in those cases.
                        int[] satRank = new int[] { k, k2, k3 };
                        SatReindexForSolve.Add(tempsat, satRank);
                    }
                    /***************开始构建与可用卫星组成的双差方程**************/
                    int ObsEr = SatReindexForSolve.Keys.Count; /* 历元中可用卫星的总个数 */
                    Algorithm.Matrix tempA = new Algorithm.Matrix(ObsEr, ParamNum);
                    Algorithm.Matrix tempW = new Algorithm.Matrix(ObsEr, 1);
                    // Diagonal weight matrix: rows within an epoch are weighted independently.
                    Algorithm.Matrix tempP = new Algorithm.Matrix(ObsEr, ObsEr);
                    double WaveUsed = 0; //当前卫星所用的组合波长
                    double[] tempUnitVector = new double[3]; //双差单位方向向量
                    for (int j = 0; j < ObsEr; j++)
                    {
                        int tempsatj = SatReindexForSolve.Keys[j];
                        int tempsys = Constant.GetSatSys(tempsatj);
                        int[] satRank = SatReindexForSolve[tempsatj];

                        // A satellite is processed only when its system's reference is present in
                        // this epoch; otherwise the final else skips it.
                        if (tempsys == 0 && refsatGps_Have)
                        {//GPS
                            SdEpochList[i].GetPhaseModSdf(ionCombGps, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                            double corL1 = GetSdAntiCorrection(A1_LC, A2_LC, Constant.B1, Constant.B2, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                            satObs -= corL1;
                            tempUnitVector[0] = satUnitVector[0] - refUnitVector[0];
                            tempUnitVector[1] = satUnitVector[1] - refUnitVector[1];
                            tempUnitVector[2] = satUnitVector[2] - refUnitVector[2];
                            // Double difference in length units: the satellite's combined phase
                            // λ·(a1·L1 + a2·L2) minus its model, minus the same quantity for the
                            // reference.
                            WaveLC1 = WaveGps * (A1_LC * SdEpochList[i].L1[tempsatj] + A2_LC * SdEpochList[i].L2[tempsatj]) - satObs
                                - (WaveGps * (A1_LC * SdEpochList[i].L1[RefSat] + A2_LC * SdEpochList[i].L2[RefSat]) - refsatObsGpsA);
                            // First use of this arc sets its starting integer. Outside FixAmWl,
                            // for example, WaveLC1 = 1.27 with WaveGps = 0.2 gives 6.35, so the
                            // arc starts at 6.
                            if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                                {
                                    AmCoefN1 = 0.5620437956204379;
                                    AmCoefWl = 1.983683984542722;
                                    // The known widelane part AmCoefWl·Nwl·λ is removed first and
                                    // the rest is divided by λ·AmCoefN1. For example, with λ = 1,
                                    // AmCoefWl = 2, Nwl = 1, AmCoefN1 = 0.5 and WaveLC1 = 4.1:
                                    // (4.1 − 2)/0.5 = 4.2, rounded to 4.
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round((WaveLC1 - AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued * WaveGps) / WaveGps / AmCoefN1);
                                }
                                else
                                {
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round(WaveLC1 / WaveGps);
                                }
                            }
                            if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                            {
                                AmCoefN1 = 0.5620437956204379;
                                AmCoefWl = 1.983683984542722;
                                // Removing the current ambiguity term turns WaveLC1 into the
                                // residual; the ambiguity column then estimates a correction to
                                // NCombinCalued.
                                WaveLC1 -= (AmCoefN1 * StaticResult.AmFloatList[satRank[0]].NCombinCalued + AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued) * WaveGps;
                            }
                            else
                            {
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].NCombinCalued * WaveGps;
                            }
                            // WaveUsed becomes the coefficient of the ambiguity column, multiplied
                            // by AmCoefN1 in FixAmWl.
                            WaveUsed = WaveGps;
                        }
                        else if (tempsys == 1 && refsatGlonasss_have)
                        {//Glonass
                            // This satellite's own channel fixes its wavelength, its ionosphere
                            // coefficient and, in FixAmWl, its combination pair, all of which
                            // differ from the reference's.
                            double F1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[tempsatj]);
                            double F2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[tempsatj]);
                            if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                            {
                                A1_LF = F1 * F1 / (F1 * F1 - F2 * F2);
                                A2_LF = -F1 * F2 / (F1 * F1 - F2 * F2);
                            }
                            WaveCombin = StaticSloveAd.GetCombinedWavelength(A1_LF, A2_LF, F1, F2);
                            ionCombGlo = StaticSloveAd.GetCombinedIoef(A1_LF, A2_LF, F1, F2);
                            SdEpochList[i].GetPhaseModSdf(ionCombGlo, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                            double corG1 = GetSdAntiCorrection(A1_LF, A2_LF, Constant.C / F1, Constant.C / F2, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                            satObs -= corG1;
                            tempUnitVector[0] = satUnitVector[0] - refUnitVector2[0];
                            tempUnitVector[1] = satUnitVector[1] - refUnitVector2[1];
                            tempUnitVector[2] = satUnitVector[2] - refUnitVector2[2];
                            // Besides the usual double difference, the reference's
                            // single-difference ambiguity combination RefA1·RefSdAM1 +
                            // RefA2·RefSdAM2, times (WaveCombin − RefWaveGlo), is removed, because
                            // with unequal wavelengths the reference ambiguity does not cancel.
                            WaveLC1 = WaveCombin * (A1_LF * SdEpochList[i].L1[tempsatj] + A2_LF * SdEpochList[i].L2[tempsatj]) - satObs
                                - (RefWaveGlo * (RefA1Glo * SdEpochList[i].L1[RefSatGlo] + RefA2Glo * SdEpochList[i].L2[RefSatGlo]) - refsatObsGlonassG1)
                                - (WaveCombin - RefWaveGlo) * (RefA1Glo * AmbiguityList[satRank[2]].RefSdAM1 + RefA2Glo * AmbiguityList[satRank[2]].RefSdAM2);
                            if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                                {
                                    // Glonass FixAmWl coefficients are derived from this
                                    // satellite: F1/(F1+F2) for N1 and F1·F2/(F1²−F2²) for the
                                    // widelane.
                                    AmCoefN1 = F1 / (F1 + F2);
                                    AmCoefWl = F1 * F2 / (F1 * F1 - F2 * F2);
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round((WaveLC1 - AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued * WaveCombin) / WaveCombin / AmCoefN1);
                                }
                                else
                                {
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round(WaveLC1 / WaveCombin);
                                }
                            }
                            if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                            {
                                AmCoefN1 = F1 / (F1 + F2);
                                AmCoefWl = F1 * F2 / (F1 * F1 - F2 * F2);
                                WaveLC1 -= (AmCoefN1 * StaticResult.AmFloatList[satRank[0]].NCombinCalued + AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued) * WaveCombin;
                            }
                            else
                            {
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].NCombinCalued * WaveCombin;
                            }
                            // Removes the current bias estimate times the combined-frequency
                            // difference in MHz, (C/λsat − C/λref)/1e6; the same factor is the
                            // bias column's coefficient.
                            WaveLC1 -= relatedFd * ((Constant.C / WaveCombin - Constant.C / RefWaveGlo) / 1000000.0);
                            WaveUsed = WaveCombin;
                        }
                        else if (tempsys == 2 && refsatCmps_have)
                        {//Compass
                            // Compass rows follow the GPS pattern with the Compass reference and
                            // wavelength.
                            SdEpochList[i].GetPhaseModSdf(ionCombCmp, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                            double corC1 = GetSdAntiCorrection(A1_MW, A2_MW, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                            satObs -= corC1;
                            tempUnitVector[0] = satUnitVector[0] - refUnitVector3[0];
                            tempUnitVector[1] = satUnitVector[1] - refUnitVector3[1];
                            tempUnitVector[2] = satUnitVector[2] - refUnitVector3[2];
                            WaveLC1 = WaveCmp * (A1_MW * SdEpochList[i].L1[tempsatj] + A2_MW * SdEpochList[i].L2[tempsatj]) - satObs
                                - (WaveCmp * (A1_MW * SdEpochList[i].L1[RefSatCmp] + A2_MW * SdEpochList[i].L2[RefSatCmp]) - refsatObsCmpL1);
                            if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                                {
                                    // Set again for each Compass satellite because a Glonass
                                    // satellite processed earlier may have overwritten AmCoefN1
                                    // and AmCoefWl.
                                    AmCoefN1 = 0.5639320029563932;
                                    AmCoefWl = 1.9232363106605321;
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round((WaveLC1 - AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued * WaveCmp) / WaveCmp / AmCoefN1);
                                }
                                else
                                {
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round(WaveLC1 / WaveCmp);
                                }
                            }
                            if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                            {
                                AmCoefN1 = 0.5639320029563932;
                                AmCoefWl = 1.9232363106605321;
                                WaveLC1 -= (AmCoefN1 * StaticResult.AmFloatList[satRank[0]].NCombinCalued + AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued) * WaveCmp;
                            }
                            else
                            {
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].NCombinCalued * WaveCmp;
                            }
                            WaveUsed = WaveCmp;
                        }
                        else if (tempsys == 3 && refsatGals_have)
                        {//Galileo
                            // Galileo rows follow the same pattern with the Galileo reference,
                            // wavelength and literal coefficients.
                            SdEpochList[i].GetPhaseModSdf(ionCombGal, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                            double corE1 = GetSdAntiCorrection(A1_L2, A2_L2, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                            satObs -= corE1;
                            tempUnitVector[0] = satUnitVector[0] - refUnitVector4[0];
                            tempUnitVector[1] = satUnitVector[1] - refUnitVector4[1];
                            tempUnitVector[2] = satUnitVector[2] - refUnitVector4[2];
                            WaveLC1 = WaveGal * (A1_L2 * SdEpochList[i].L1[tempsatj] + A2_L2 * SdEpochList[i].L2[tempsatj]) - satObs
                                - (WaveGal * (A1_L2 * SdEpochList[i].L1[RefSatGal] + A2_L2 * SdEpochList[i].L2[RefSatGal]) - refsatObsGalL1);
                            if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                                {
                                    // As for Compass, these are reassigned per satellite so a
                                    // previous Glonass value cannot leak into this row.
                                    AmCoefN1 = 0.5724907063197026;
                                    AmCoefWl = 1.688113621199123;
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round((WaveLC1 - AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued * WaveGal) / WaveGal / AmCoefN1);
                                }
                                else
                                {
                                    StaticResult.AmFloatList[satRank[0]].NCombinCalued = Math.Round(WaveLC1 / WaveGal);
                                }
                            }
                            if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                            {
                                AmCoefN1 = 0.5724907063197026;
                                AmCoefWl = 1.688113621199123;
                                WaveLC1 -= (AmCoefN1 * StaticResult.AmFloatList[satRank[0]].NCombinCalued + AmCoefWl * StaticFixedResult.AmFixedList[satRank[1]].NCombinCalued) * WaveGal;
                            }
                            else
                            {
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].NCombinCalued * WaveGal;
                            }
                            WaveUsed = WaveGal;
                        }
                        else
                        {
                            // No reference for this system in this epoch, so the row stays zero.
                            continue;
                        }
                        /* 构建双差方程 */
                        double SigmaRip = 1.0;
                        // Glonass rows get 0.6 times the weight of the other systems.
                        if (tempsys == 1)
                        {
                            SigmaRip = 0.6; //Glonass的载波权与其他系统不一样
                        }
                        // The residual is standardised by the previous pass's RMS (35 on the first
                        // pass); CalPxishu_Yang turns it into a weight factor using 3.0 and the
                        // configured GrossErrorTolerance.
                        double WeigthSd = WaveLC1 / RMS;
                        double KC = Staticline.SolveConfig.GrossErrorTolerance; //抗差系数
                        tempP[j, j] = SigmaRip * Constant.CalPxishu_Yang(WeigthSd, 3.0, KC);
                        // Zero weight counts as a rejection except on the final pass, where the
                        // row is filled anyway; it still adds nothing to TranPart or RightPart but
                        // does add to Rms, QX, NumOfObs and the residual list.
                        if (tempP[j, j] == 0 && iter < MaxIter - 1)
                        {//观测值被抗差剔除
                            StaticResult.AmFloatList[satRank[0]].DeletedCombinObsNum++;
                        }
                        else
                        {
                            // Rms gathers lᵀl and FCB gathers lᵀPl for the later post-fit sums.
                            Rms += WaveLC1 * WaveLC1;
                            FCB += WaveLC1 * tempP[j, j] * WaveLC1;
                            tempA[j, 0] = tempUnitVector[0];
                            tempA[j, 1] = tempUnitVector[1];
                            tempA[j, 2] = tempUnitVector[2];
                            if (GloExFlag == 1 && tempsys == 1)
                            {
                                // Column 3 exists only while GloExFlag is 1; its coefficient is
                                // the MHz difference of combined frequencies between this
                                // satellite and the Glonass reference.
                                tempA[j, 3] = (Constant.C / WaveUsed - Constant.C / RefWaveGlo) / 1000000.0;
                                relatedGloFdcom++;
                            }
                            if (SolvModeUsed == PostProcess.StaticSloveMode.FixAmWl)
                            {
                                // In FixAmWl only the N1 part is estimated, so the coefficient is
                                // λ·AmCoefN1, with the AmCoefN1 set in this satellite's branch.
                                tempA[j, Parameter_Tran + satRank[0]] = WaveUsed * AmCoefN1;
                            }
                            else
                            {
                                tempA[j, Parameter_Tran + satRank[0]] = WaveUsed;
                            }
                            tempW[j, 0] = WaveLC1;
                            NumOfObs++;
                            // These counts feed the MinSloveEpoch check and the per-arc RMS after
                            // the epoch loop.
                            StaticResult.AmFloatList[satRank[0]].RelatedCombinObsNum++;
                            StaticResult.AmFloatList[satRank[0]].CombinRms += WaveLC1 * WaveLC1;
                            // Residual type 0 marks the first equation set; the L2 set uses 1.
                            StaticResult.Reslist.AddResidual(0, tempsatj, SdEpochList[i].EpochTime, WaveLC1);
                        }
                    }
                    /*********累加法方程*********/
                    TranPart = TranPart + tempA.Transpose() * tempP * tempA;
                    RightPart = RightPart + tempA.Transpose() * tempP * tempW;
                    QX = QX + tempA.Transpose() * tempW;
                    // Freq3 adds a pure-L2 set for the same satellites and rows, with its own
                    // ambiguities N2Calued and bias relatedFd2, sharing the baseline columns.
                    if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                    {//L2载波的观测方程
                        double A1_N2 = 0.0;
                        double A2_N2 = 1.0;
                        refsatGps_Have = false;
                        refsatGlonasss_have = false;
                        refsatCmps_have = false;
                        if (SdEpochList[i].prnForSolve.Contains(RefSat))
                        {
                            // For the L2 set, GPS, Compass and Galileo use literal ionosphere
                            // coefficients, while Glonass derives its coefficient from the
                            // channel.
                            double tempLC2 = 1.6469444444444445;
                            SdEpochList[i].GetPhaseModSdf(tempLC2, RefSat, PosA, CurrentPos, out refUnitVector, out refsatObsGpsA);
                            double corL21 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.B1, Constant.B2, SdEpochList[i].AEle[RefSat], SdEpochList[i].BEle[RefSat]);
                            refsatObsGpsA -= corL21;
                            refsatGps_Have = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(RefSatGlo))
                        {
                            double F1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[RefSatGlo]);
                            double F2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[RefSatGlo]);
                            double ionCombGlo2 = StaticSloveAd.GetCombinedIoef(A1_N2, A2_N2, F1, F2);
                            SdEpochList[i].GetPhaseModSdf(ionCombGlo2, RefSatGlo, PosA, CurrentPos, out refUnitVector2, out refsatObsGlonassG1);
                            double corG2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.C / F1, Constant.C / F2, SdEpochList[i].AEle[RefSatGlo], SdEpochList[i].BEle[RefSatGlo]);
                            refsatObsGlonassG1 -= corG2;
                            // RefWaveGlo now holds the reference's L2 wavelength; the first-set
                            // value is no longer needed in this epoch.
                            RefWaveGlo = StaticSloveAd.GetCombinedWavelength(A1_N2, A2_N2, F1, F2);
                            refsatGlonasss_have = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(RefSatCmp))
                        {
                            double tempLC3 = 1.7032461936225223;
                            SdEpochList[i].GetPhaseModSdf(tempLC3, RefSatCmp, PosA, CurrentPos, out refUnitVector3, out refsatObsCmpL1);
                            double corC2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[RefSatCmp], SdEpochList[i].BEle[RefSatCmp]);
                            refsatObsCmpL1 -= corC2;
                            refsatCmps_have = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(RefSatGal))
                        {
                            double tempLC4 = 1.7932703213610586;
                            SdEpochList[i].GetPhaseModSdf(tempLC4, RefSatGal, PosA, CurrentPos, out refUnitVector4, out refsatObsGalL1);
                            double corE2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[RefSatGal], SdEpochList[i].BEle[RefSatGal]);
                            refsatObsGalL1 -= corE2;
                            refsatGals_have = true;
                        }
                        // Only the L2 accumulation is skipped here; this epoch's first set is
                        // already in the totals.
                        if (refsatGps_Have == false && refsatGlonasss_have == false && refsatCmps_have == false && refsatGals_have == false)
                        {//不存在任何一类参考卫星，那么跳过这个历元
                            continue;
                        }
                        // Fresh matrices of the same size; rows keep the PRN order of
                        // SatReindexForSolve.
                        tempA = new Algorithm.Matrix(ObsEr, ParamNum);
                        tempW = new Algorithm.Matrix(ObsEr, 1);
                        tempP = new Algorithm.Matrix(ObsEr, ObsEr);
                        for (int j = 0; j < ObsEr; j++)
                        {
                            int tempsatj = SatReindexForSolve.Keys[j];
                            int tempsys = Constant.GetSatSys(tempsatj);
                            int[] satRank = SatReindexForSolve[tempsatj];
                            if (tempsys == 0 && refsatGps_Have)
                            {//GPS
                                double tempLC2 = 1.6469444444444445;
                                double WaveL2 = Constant.B2;
                                SdEpochList[i].GetPhaseModSdf(tempLC2, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                                double corL2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.B1, Constant.B2, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                                satObs -= corL2;
                                tempUnitVector[0] = satUnitVector[0] - refUnitVector[0];
                                tempUnitVector[1] = satUnitVector[1] - refUnitVector[1];
                                tempUnitVector[2] = satUnitVector[2] - refUnitVector[2];
                                WaveLC1 = WaveL2 * (A1_N2 * SdEpochList[i].L1[tempsatj] + A2_N2 * SdEpochList[i].L2[tempsatj]) - satObs
                                    - (WaveL2 * (A1_N2 * SdEpochList[i].L1[RefSat] + A2_N2 * SdEpochList[i].L2[RefSat]) - refsatObsGpsA);
                                // N2Calued starts like NCombinCalued: on first use, the residual
                                // divided by the L2 wavelength, rounded.
                                if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].N2Calued))
                                {
                                    StaticResult.AmFloatList[satRank[0]].N2Calued = Math.Round(WaveLC1 / WaveL2);
                                }
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].N2Calued * WaveL2;
                                WaveUsed = WaveL2;
                            }
                            else if (tempsys == 1 && refsatGlonasss_have)
                            {//Glonass
                                double F1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[tempsatj]);
                                double F2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[tempsatj]);
                                double ionCombGlo2 = StaticSloveAd.GetCombinedIoef(A1_N2, A2_N2, F1, F2);
                                double WaveL2 = StaticSloveAd.GetCombinedWavelength(A1_N2, A2_N2, F1, F2);
                                SdEpochList[i].GetPhaseModSdf(ionCombGlo2, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                                double corG2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.C / F1, Constant.C / F2, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                                satObs -= corG2;
                                tempUnitVector[0] = satUnitVector[0] - refUnitVector2[0];
                                tempUnitVector[1] = satUnitVector[1] - refUnitVector2[1];
                                tempUnitVector[2] = satUnitVector[2] - refUnitVector2[2];
                                // Same reference-ambiguity term as in the first set, now with the
                                // L2-only pair.
                                WaveLC1 = WaveL2 * (A1_N2 * SdEpochList[i].L1[tempsatj] + A2_N2 * SdEpochList[i].L2[tempsatj]) - satObs
                                    - (RefWaveGlo * (A1_N2 * SdEpochList[i].L1[RefSatGlo] + A2_N2 * SdEpochList[i].L2[RefSatGlo]) - refsatObsGlonassG1)
                                    - (WaveL2 - RefWaveGlo) * (A1_N2 * AmbiguityList[satRank[2]].RefSdAM1 + A2_N2 * AmbiguityList[satRank[2]].RefSdAM2);
                                if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].N2Calued))
                                {
                                    StaticResult.AmFloatList[satRank[0]].N2Calued = Math.Round(WaveLC1 / WaveL2);
                                }
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].N2Calued * WaveL2;
                                // The L2 set uses its own bias estimate, relatedFd2.
                                WaveLC1 -= relatedFd2 * ((Constant.C / WaveL2 - Constant.C / RefWaveGlo) / 1000000.0);
                                WaveUsed = WaveL2;
                            }
                            else if (tempsys == 2 && refsatCmps_have)
                            {//Compass
                                double tempLC3 = 1.7032461936225223;
                                double WaveL2 = Constant.B2_CMP;
                                SdEpochList[i].GetPhaseModSdf(tempLC3, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                                double corC2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                                satObs -= corC2;
                                tempUnitVector[0] = satUnitVector[0] - refUnitVector3[0];
                                tempUnitVector[1] = satUnitVector[1] - refUnitVector3[1];
                                tempUnitVector[2] = satUnitVector[2] - refUnitVector3[2];
                                WaveLC1 = WaveL2 * (A1_N2 * SdEpochList[i].L1[tempsatj] + A2_N2 * SdEpochList[i].L2[tempsatj]) - satObs
                                    - (WaveL2 * (A1_N2 * SdEpochList[i].L1[RefSatCmp] + A2_N2 * SdEpochList[i].L2[RefSatCmp]) - refsatObsCmpL1);
                                if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].N2Calued))
                                {
                                    StaticResult.AmFloatList[satRank[0]].N2Calued = Math.Round(WaveLC1 / WaveL2);
                                }
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].N2Calued * WaveL2;
                                WaveUsed = WaveL2;
                            }
                            else if (tempsys == 3 && refsatGals_have)
                            {//Galileo
                                double tempLC4 = 1.7932703213610586;
                                double WaveL2 = 0.25482804879085386;
                                SdEpochList[i].GetPhaseModSdf(tempLC4, tempsatj, PosA, CurrentPos, out satUnitVector, out satObs);
                                double corE2 = GetSdAntiCorrection(A1_N2, A2_N2, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[tempsatj], SdEpochList[i].BEle[tempsatj]);
                                satObs -= corE2;
                                tempUnitVector[0] = satUnitVector[0] - refUnitVector4[0];
                                tempUnitVector[1] = satUnitVector[1] - refUnitVector4[1];
                                tempUnitVector[2] = satUnitVector[2] - refUnitVector4[2];
                                WaveLC1 = WaveL2 * (A1_N2 * SdEpochList[i].L1[tempsatj] + A2_N2 * SdEpochList[i].L2[tempsatj]) - satObs
                                    - (WaveL2 * (A1_N2 * SdEpochList[i].L1[RefSatGal] + A2_N2 * SdEpochList[i].L2[RefSatGal]) - refsatObsGalL1);
                                if (double.IsNaN(StaticResult.AmFloatList[satRank[0]].N2Calued))
                                {
                                    StaticResult.AmFloatList[satRank[0]].N2Calued = Math.Round(WaveLC1 / WaveL2);
                                }
                                WaveLC1 -= StaticResult.AmFloatList[satRank[0]].N2Calued * WaveL2;
                                WaveUsed = WaveL2;
                            }
                            else
                            {
                                continue;
                            }
                            // Same weighting and rejection rule as the first set; rejections count
                            // in DeletedL2ObsNum.
                            double SigmaRip = 1.0;
                            if (tempsys == 1)
                            {
                                SigmaRip = 0.6;
                            }
                            double WeigthSd = WaveLC1 / RMS;
                            double KC = Staticline.SolveConfig.GrossErrorTolerance; //抗差系数
                            tempP[j, j] = SigmaRip * Constant.CalPxishu_Yang(WeigthSd, 3.0, KC);
                            if (tempP[j, j] == 0 && iter < MaxIter - 1)
                            {
                                StaticResult.AmFloatList[satRank[0]].DeletedL2ObsNum++;
                            }
                            else
                            {
                                Rms += WaveLC1 * WaveLC1;
                                FCB += WaveLC1 * tempP[j, j] * WaveLC1;
                                tempA[j, 0] = tempUnitVector[0];
                                tempA[j, 1] = tempUnitVector[1];
                                tempA[j, 2] = tempUnitVector[2];
                                if (GloExFlag == 1 && tempsys == 1)
                                {
                                    // The L2 bias column sits right after the first-set
                                    // ambiguities, at Parameter_Tran + AmFloatList.Count.
                                    tempA[j, Parameter_Tran + StaticResult.AmFloatList.Count] = (Constant.C / WaveUsed - Constant.C / RefWaveGlo) / 1000000.0;
                                    relatedGloFd2++;
                                }
                                // L2 ambiguity columns follow the L2 bias column, so they shift by
                                // GloExFlag.
                                tempA[j, Parameter_Tran + StaticResult.AmFloatList.Count + GloExFlag + satRank[0]] = WaveUsed;
                                tempW[j, 0] = WaveLC1;
                                NumOfObs++;
                                StaticResult.AmFloatList[satRank[0]].RelatedL2ObsNum++;
                                StaticResult.AmFloatList[satRank[0]].L2Rms += WaveLC1 * WaveLC1;
                                StaticResult.Reslist.AddResidual(1, tempsatj, SdEpochList[i].EpochTime, WaveLC1);
                            }
                        }
                        TranPart = TranPart + tempA.Transpose() * tempP * tempA;
                        RightPart = RightPart + tempA.Transpose() * tempP * tempW;
                        QX = QX + tempA.Transpose() * tempW;
                    }
                }
                // Any removal leaves this false and forces a rebuild, because the column layout
                // and arc indices change.
                bool AmDeleteFlag = true;
                // Walks backwards so RemoveAt does not shift entries still to be visited. An arc
                // survives with at least MinSloveEpoch accepted first-set rows and, in Freq3, that
                // many L2 rows.
                for (int i = StaticResult.AmFloatList.Count - 1; i >= 0; i--)
                {
                    if (StaticResult.AmFloatList[i].RelatedCombinObsNum < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        StaticResult.AmFloatList.RemoveAt(i);
                        AmDeleteFlag = false;
                        continue;
                    }
                    if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                    {
                        if (StaticResult.AmFloatList[i].RelatedL2ObsNum < Staticline.SolveConfig.MinSloveEpoch)
                        {
                            StaticResult.AmFloatList.RemoveAt(i);
                            AmDeleteFlag = false;
                            continue;
                        }
                    }
                }
                for (int i = StaticResult.AmFloatList.Count - 1; i >= 0; i--)
                {
                    // Turns the summed squares into a per-arc RMS over accepted rows.
                    StaticResult.AmFloatList[i].CombinRms = Math.Sqrt(StaticResult.AmFloatList[i].CombinRms / StaticResult.AmFloatList[i].RelatedCombinObsNum);
                    if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                        StaticResult.AmFloatList[i].L2Rms = Math.Sqrt(StaticResult.AmFloatList[i].L2Rms / StaticResult.AmFloatList[i].RelatedL2ObsNum);
                }
                // The per-arc RMS above is computed before the rebuild and reset again at the
                // start of the next pass.
                if (AmDeleteFlag == false)
                {//删除了模糊度，重新组建方程
                    continue;
                }
                // The bias parameter is dropped when no row carried its coefficient; GloExFlag is
                // a member, so clearing it shrinks ParamNum on the next pass and stays in effect
                // after this call.
                if (GloExFlag == 1 && relatedGloFdcom == 0)
                {
                    GloExFlag = 0;
                    continue;
                }
                else if (GloExFlag == 1 && SolvModeUsed == PostProcess.StaticSloveMode.Freq3 && relatedGloFd2 == 0)
                {
                    GloExFlag = 0;
                    continue;
                }
                /* 解算和精度评定 */
                Algorithm.Matrix SV = new Algorithm.Matrix();
                try
                {
                    // Quick mode adds the approximate position of B as a weighted prior on the
                    // three coordinate corrections, with weight IniDPosB⁻¹·AngluarAccuracy and
                    // pseudo-observation ApxPosB − CurrentPos; it applies only when IniDPosB is
                    // 3×3.
                    if (isQuickMode && ApxPosB != null && IniDPosB != null && IniDPosB.Columns == 3 && IniDPosB.Rows == 3)
                    {//快速模式下用近似坐标对基线向量加以约束
                        Algorithm.Matrix Qw = IniDPosB.InvertGaussJordan() * AngluarAccuracy;
                        Algorithm.Matrix tempD = new Algorithm.Matrix(3, 1);
                        tempD[0, 0] = ApxPosB.x - CurrentPos.x;
                        tempD[1, 0] = ApxPosB.y - CurrentPos.y;
                        tempD[2, 0] = ApxPosB.z - CurrentPos.z;
                        Algorithm.Matrix ResPart = Qw * tempD;
                        for (int i = 0; i < 3; i++)
                        {
                            RightPart[i, 0] = RightPart[i, 0] + ResPart[i, 0];
                            QX[i, 0] = QX[i, 0] + tempD[i, 0];
                            for (int j = 0; j < 3; j++)
                            {
                                TranPart[i, j] = TranPart[i, j] + Qw[i, j];
                            }
                        }
                    }
                    if (GloExFlag == 1)
                    {//Glonass频间偏差的先验约束
                        // The bias is pulled towards 1e-6 with weight AngluarAccuracy / inisdfD;
                        // the pseudo-observation is the gap from the current estimate, so the
                        // column still solves for a correction.
                        double GloClockDelta = 1e-6;
                        double GloClockP = AngluarAccuracy / inisdfD;
                        double DiffGloClock = GloClockDelta - relatedFd;
                        double tempObj = GloClockP * DiffGloClock;
                        RightPart[3, 0] += tempObj;
                        QX[3, 0] += DiffGloClock;
                        TranPart[3, 3] += GloClockP;
                        if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                        {
                            DiffGloClock = GloClockDelta - relatedFd2;
                            tempObj = GloClockP * DiffGloClock;
                            RightPart[Parameter_Tran + StaticResult.AmFloatList.Count, 0] += tempObj;
                            QX[Parameter_Tran + StaticResult.AmFloatList.Count, 0] += DiffGloClock;
                            TranPart[Parameter_Tran + StaticResult.AmFloatList.Count, Parameter_Tran + StaticResult.AmFloatList.Count] += GloClockP;
                        }
                    }
                    // XX = N⁻¹ gives the corrections and later the covariance; any exception
                    // raised in this block ends the solve with false.
                    Algorithm.Matrix XX = TranPart.InvertGaussJordan();
                    SV = XX * RightPart;
                    /* 坐标改正数叠加 */
                    CurrentPos.x += SV[0, 0];
                    CurrentPos.y += SV[1, 0];
                    CurrentPos.z += SV[2, 0];
                    // Bias corrections are added only while the bias columns exist.
                    if (GloExFlag == 1)
                    {
                        relatedFd += SV[3, 0];
                        if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                            relatedFd2 += SV[Parameter_Tran + StaticResult.AmFloatList.Count, 0];
                    }
                    /* 模糊度改正数叠加 */
                    for (int i = 0; i < StaticResult.AmFloatList.Count; i++)
                    {
                        // Corrections are added to the rounded starting values, so after the first
                        // solve NCombinCalued holds a float.
                        StaticResult.AmFloatList[i].NCombinCalued += SV[Parameter_Tran + i, 0];
                        if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
                        {
                            StaticResult.AmFloatList[i].N2Calued += SV[Parameter_Tran + GloExFlag + StaticResult.AmFloatList.Count + i, 0];
                        }
                    }

                    // Convergence is judged only on the length of the coordinate correction;
                    // ambiguity and bias changes do not affect it.
                    double SolvV = Math.Sqrt(SV[0, 0] * SV[0, 0] + SV[1, 0] * SV[1, 0] + SV[2, 0] * SV[2, 0]); //坐标改正数大小
                    // vᵀPv = lᵀPl − (AᵀPl)ᵀ·x, with RightPart = AᵀPl.
                    FCB = FCB - (RightPart.Transpose() * SV)[0, 0]; //加权残差平方和
                    // Accepted rows minus unknowns; the prior pseudo-observations are not counted
                    // as rows.
                    nFree = NumOfObs - ParamNum; //自由度
                    // Tiny values from rounding are set to zero before the square root.
                    if (Math.Abs(FCB) < 0.0000001) FCB = 0;
                    FCB = Math.Sqrt(FCB / nFree); //单位权中误差
                    // Covariance = σ0²·N⁻¹.
                    DXX = XX * FCB * FCB; //参数的方差矩阵
                    // Unweighted counterpart, lᵀl − (Aᵀl)ᵀ·x, over the row count; for example,
                    // 0.004 − 0.0015 with 100 rows gives sqrt(0.0025/100) = 0.005.
                    Rms = Rms - (QX.Transpose() * SV)[0, 0];
                    Rms = Math.Sqrt(Rms / NumOfObs);

                    // Becomes the standardising scale for the robust weights on the next pass.
                    RMS = Rms;
                    // Stops once the coordinate step is below 0.005; otherwise the loop runs on,
                    // and after MaxIter passes the last pass's values are kept.
                    if (SolvV < 0.005)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // Baseline components run from the fixed PosA to the final CurrentPos.
            StaticResult.DX = CurrentPos.x - PosA.x;
            StaticResult.DY = CurrentPos.y - PosA.y;
            StaticResult.DZ = CurrentPos.z - PosA.z;
            // Coordinate covariance is the top-left 3×3 block of DXX.
            StaticResult.DXYZ = new Algorithm.Matrix(3, 3);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    StaticResult.DXYZ[i, j] = DXX[i, j];
                }
            }
            Position.GeoPosition tmpPosB = CurrentPos.ConvertToGeoPosition();
            // P maps XYZ differences to the local plane and height components at B's geodetic
            // position; DxyH = P·DXYZ·Pᵀ propagates the covariance.
            Algorithm.Matrix P = Position.PositionTransform.GetXYZToxyHDiffMatrix(tmpPosB);
            StaticResult.DxyH = P * StaticResult.DXYZ * P.Transpose();
            // Square root of the covariance trace, the 3D position standard error.
            StaticResult.StdPos = Math.Sqrt(StaticResult.DXYZ[0, 0] + StaticResult.DXYZ[1, 1] + StaticResult.DXYZ[2, 2]);
            StaticResult.Linelength = Math.Sqrt(StaticResult.DX * StaticResult.DX + StaticResult.DY * StaticResult.DY + StaticResult.DZ * StaticResult.DZ);
            // Relative precision in parts per million: StdPos 0.01 over a length of 5000 gives
            // 0.01/5000·1e6 = 2.
            StaticResult.RalitiveError = StaticResult.StdPos / StaticResult.Linelength * 1000000;
            // Length error from σL² = Σ(Di/L)²·σii, using only the diagonal of DXYZ.
            StaticResult.StdLength = Math.Sqrt(StaticResult.DX * StaticResult.DX / StaticResult.Linelength / StaticResult.Linelength * StaticResult.DXYZ[0, 0] + StaticResult.DY * StaticResult.DY / StaticResult.Linelength / StaticResult.Linelength * StaticResult.DXYZ[1, 1]
                + StaticResult.DZ * StaticResult.DZ / StaticResult.Linelength / StaticResult.Linelength * StaticResult.DXYZ[2, 2]);

            #region 计算平距和高差
            Position.PlanePosition F_GNDPos = new Position.PlanePosition();
            Position.PlanePosition T_GNDPos = new Position.PlanePosition();
            Position.GeoPosition From_GPSPos = PosA.ConvertToGeoPosition();
            // Both ends are converted with the project's myDatumPar and myTempPar; only the
            // converted heights u are used below.
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, From_GPSPos.b, From_GPSPos.l, From_GPSPos.h, ref F_GNDPos.n, ref F_GNDPos.e, ref F_GNDPos.u);
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, tmpPosB.b, tmpPosB.l, tmpPosB.h, ref T_GNDPos.n, ref T_GNDPos.e, ref T_GNDPos.u);
            //根据勾股定理计算平距
            StaticResult.Linelength_Hori = Math.Sqrt(StaticResult.Linelength * StaticResult.Linelength - (T_GNDPos.u - F_GNDPos.u) * (T_GNDPos.u - F_GNDPos.u));
            // Height difference of B minus A; the horizontal distance above treats the slope
            // length and this difference as hypotenuse and leg of a right triangle.
            StaticResult.LineH = T_GNDPos.u - F_GNDPos.u;
            #endregion
            // Ambiguity covariance: the first-set block starts at Parameter_Tran, and in Freq3 the
            // L2 block follows, skipping the L2 bias column when GloExFlag is 1.
            int MsSloveLen = StaticResult.AmFloatList.Count;
            if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
            {
                StaticResult.DAm = new Algorithm.Matrix(MsSloveLen * 2, MsSloveLen * 2);
            }
            else
            {
                StaticResult.DAm = new Algorithm.Matrix(MsSloveLen, MsSloveLen);
            }
            for (int i = 0; i < MsSloveLen; i++)
            {
                for (int j = 0; j < MsSloveLen; j++)
                {
                    StaticResult.DAm[i, j] = DXX[Parameter_Tran + i, Parameter_Tran + j];
                }
            }
            if (SolvModeUsed == PostProcess.StaticSloveMode.Freq3)
            {
                for (int i = 0; i < MsSloveLen; i++)
                {
                    for (int j = 0; j < MsSloveLen; j++)
                    {
                        // The L2 block sits at Parameter_Tran + count + GloExFlag in DXX but
                        // directly after the first block in DAm.
                        StaticResult.DAm[MsSloveLen + i, MsSloveLen + j] = DXX[Parameter_Tran + MsSloveLen + GloExFlag + i, Parameter_Tran + MsSloveLen + GloExFlag + j];
                    }
                }
            }

            StaticResult.nFree = nFree; //自由度
            // Stored FCB is the unit-weight variance relative to the a priori phase accuracy,
            // σ0²/AngluarAccuracy².
            StaticResult.FCB = FCB * FCB / (AngluarAccuracy * AngluarAccuracy);
            StaticResult.Rms = Rms;
            // Successful float results are appended to StaticResultList.
            Staticline.SolveResultManage.StaticResultList.Add(StaticResult);

            // PosB takes the solved position, so a later call of iFloatSolve starts its CurrentPos
            // from it.
            PosB.x = PosA.x + StaticResult.DX;
            PosB.y = PosA.y + StaticResult.DY;
            PosB.z = PosA.z + StaticResult.DZ;

            return true;
        }
    }
}
