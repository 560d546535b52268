using System;
using System.Collections.Generic;
using PostProcess;
using Algorithm;
using Position;
using GPSData;


namespace StaticBaselineSolve
{
    public partial class StaticSolveAd_DiffInTimeAdNew
    {

        #region 固定解算法
        /// <summary>
        /// 实现基线固定解算法
        /// </summary>
        /// <param name="SolvModeUsed">解算模式</param>
        /// <param name="sresult">当前模式的解</param>
        /// <returns></returns>
        public bool iFixSolve(StaticSloveMode SolvModeUsed, ref StaticSloveFixedResult sresult)
        {
            // Phase combination coefficients per system: IoefL1/IoefL2 for system 0 with
            // Constant.B1/B2, the Glo pair for system 1 with per-channel frequencies, the Cmp pair
            // for system 2, and IoefL3/IoefL4 for system 3. They start at zero, so a mode matched
            // by none of the branches below leaves every combination at zero.
            double IoefL1, IoefL2, IoefL3, IoefL4;
            IoefL1 = 0; IoefL2 = 0; IoefL3 = 0; IoefL4 = 0;
            double IoefL1Glo, IoefL2Glo, IoefL1Cmp, IoefL2Cmp;
            IoefL1Glo = 0; IoefL2Glo = 0; IoefL1Cmp = 0; IoefL2Cmp = 0;

            // sresult must have been prepared for this very mode, because its AmFixedList
            // ambiguities are subtracted from the combination chosen below.
            if (sresult.SolveMode != SolvModeUsed) return false; //基线解算类型与解算方法模式不一致

            // Looked up for every mode, but only NL mode needs it: the check at the NL branch
            // fails on null, and the NL residuals subtract its ambiguities together with sresult's
            // own.
            StaticSloveFixedResult SolveResultWL = Staticline.SolveResultManage.GetFixedResult(StaticSloveMode.WL_FIXSolution); //宽巷组合解结果


            // GloL1 mode also takes the L1-only coefficients here; its separate L2 rows are added
            // per epoch in the GloL1 block further down.
            if (SolvModeUsed == StaticSloveMode.L1_FIXSolution || SolvModeUsed == StaticSloveMode.GloL1_FIXSolution)
            {
                IoefL1 = 1; IoefL2 = 0; IoefL1Glo = 1; IoefL2Glo = 0; IoefL1Cmp = 1; IoefL2Cmp = 0;
                IoefL3 = 1; IoefL4 = 0;
            }
            else if (SolvModeUsed == StaticSloveMode.L2_FLOATSolution)
            {
                IoefL1 = 0; IoefL2 = 1; IoefL1Glo = 0; IoefL2Glo = 1; IoefL1Cmp = 0; IoefL2Cmp = 1;
                IoefL3 = 0; IoefL4 = 1;
            }
            else if (SolvModeUsed == StaticSloveMode.WL_FIXSolution)
            {
                // A coefficient pair of 1 and -1 forms the difference of the two phases; the same
                // pair is used for every system.
                IoefL1 = 1; IoefL2 = -1; IoefL1Glo = 1; IoefL2Glo = -1; IoefL1Cmp = 1; IoefL2Cmp = -1;
                IoefL3 = 1; IoefL4 = -1;
            }
            else if (SolvModeUsed == StaticSloveMode.Sum_FIXSolution)
            {
                IoefL1 = 1; IoefL2 = 1; IoefL1Glo = 1; IoefL2Glo = 1; IoefL1Cmp = 1; IoefL2Cmp = 1;
                IoefL3 = 1; IoefL4 = 1;
            }
            else if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
            {
                // Without a WL result the NL residual cannot be formed, so the solve fails. The
                // Glo coefficients stay zero here because, in NL mode, they are recomputed per
                // satellite from that satellite's channel frequencies.
                if (SolveResultWL == null)
                    return false;
                IoefL1 = 2.545727780163159869039407114E00; IoefL2 = -1.983683984542722271735973393E00; IoefL1Glo = 0; IoefL2Glo = 0;
                IoefL1Cmp = 2.487168313616925433461296209E00; IoefL2Cmp = -1.923236310660532056393612865E00; IoefL3 = 2.260604327518825700466088366E00; IoefL4 = -1.688113621199123421856461987E00;
            }
            // Weights of this mode's ambiguity and the WL ambiguity in the NL residual. They are
            // overwritten inside each system branch before use, so these initial values only
            // matter as the system 0 values.
            double IoefL1Temp = 0.56204379562043795;
            double IoefL2Temp = 1.983683984542722271735973393e+00;

            // Carrier frequencies in Hz for the systems with fixed frequencies: fL1/fL2 feed
            // system 0, fL3/fL4 system 2, fL5/fL6 system 3. System 1 frequencies come per
            // satellite from its channel.
            double fL1, fL2, fL3, fL4, fL5, fL6, fL7;
            fL1 = 1.575420000000000e+09;
            fL2 = 1.227600000000000e+09;
            fL3 = 1.561098000000000e+09;
            fL4 = 1.207140000000000e+09;
            fL5 = 1.575420000000000e+09;
            fL6 = 1.176450000000000e+09;
            // fL7 is the combined wavelength for system 0; multiplying combined phase cycles by it
            // gives the same unit as the modelled term DpsS and the coordinate corrections.
            fL7 = StaticSloveAd.GetCombinedWavelength(IoefL1, IoefL2, fL1, fL2);

            // fWL1Glo is only a starting value; it is recomputed per system 1 satellite because
            // every channel has its own frequencies.
            double fWL1Glo, fWL1Cmp, fWL1GPS;
            fWL1Glo = 0.0;
            fWL1Cmp = StaticSloveAd.GetCombinedWavelength(IoefL1Cmp, IoefL2Cmp, fL3, fL4);
            fWL1GPS = StaticSloveAd.GetCombinedWavelength(IoefL3, IoefL4, fL5, fL6);

            // Factors passed to GetPhaseModSdf for each system's combination. NLIoefGlo1 is
            // recomputed per system 1 satellite and keeps the last satellite's value.
            double NLIoefGPS1, NLIoefGlo1, NLIoefCmp1, NLIoefGPS3;
            NLIoefGPS1 = StaticSloveAd.GetCombinedIoef(IoefL1, IoefL2, fL1, fL2);
            NLIoefGlo1 = 0.0;
            NLIoefCmp1 = StaticSloveAd.GetCombinedIoef(IoefL1Cmp, IoefL2Cmp, fL3, fL4);
            NLIoefGPS3 = StaticSloveAd.GetCombinedIoef(IoefL3, IoefL4, fL5, fL6);
            // A clone is linearised and updated on every pass, so PosB itself stays untouched
            // until the final write-back at the end.
            Position.SpatialPosition StartRoverPos = PosB.Clone();
            // Scales the configured phase standard deviation to the combination: times fL7, times
            // 2, times the norm of the coefficient pair. For example the pair 1 and -1 gives a
            // norm of about 1.414. Used for the pseudo-observation weight of the extra parameters
            // and for FCB.
            double PhaseStd = Staticline.SolveConfig.PhaseStd * fL7 * 2 * Math.Sqrt(IoefL1 * IoefL1 + IoefL2 * IoefL2);
            Algorithm.Matrix Qxx = new Algorithm.Matrix();
            // On the first pass residuals are normalised by 5.0 before adaptive weighting; each
            // later pass uses the RMS from the previous solve.
            double postSigma0 = 5.0;
            double LLrms = 0.0;
            double lastPostSigma0 = 0.0;
            // Opcount and Opdelcount count accepted and rejected rows of the current pass. fDtX
            // and fDt2 hold the accumulated extra-parameter estimates and, unlike the counters,
            // are not reset between passes.
            int Opcount = 0;
            int Opdelcount = 0;
            double fDtX = 0.0;
            double fDt2 = 0.0;

            int iSearchTime = 0;

            // At most ten passes. A pass that only switches GloExFlag off without solving still
            // counts toward the ten.
            while (iSearchTime < 10) /// 待求的位置参数定义成RoverId地固系的XYZ
            {
                if (sresult.AmFixedList.Count < 1) return false;

                // Per-ambiguity statistics are cleared each pass, so the values left in sresult
                // describe only the last pass.
                for (int m = 0; m < sresult.AmFixedList.Count; m++)
                {
                    sresult.AmFixedList[m].CombinRms = 0.0;
                    sresult.AmFixedList[m].L2Rms = 0.0;
                    sresult.AmFixedList[m].RelatedCombinObsNum = 0;
                    sresult.AmFixedList[m].RelatedL2ObsNum = 0;
                    sresult.AmFixedList[m].DeletedCombinObsNum = 0;
                    sresult.AmFixedList[m].DeletedL2ObsNum = 0;
                }

                // Count the system 1 rows that received a nonzero coefficient in each extra
                // column; a zero count switches GloExFlag off after the pass.
                relatedGloFdcom = 0;
                relatedGloFd2 = 0;

                // Replaced each pass, so the residual list kept in sresult comes from the last
                // pass built.
                sresult.Reslist = new ResidualList();

                Opcount = 0;
                Opdelcount = 0;
                LLrms = 0;
                lastPostSigma0 = 0;

                // Unknowns are X, Y, Z plus one column when GloExFlag is 1. GloL1 mode adds a
                // second such column for the L2 rows, e.g. GloExFlag 1 gives 5 unknowns with the
                // L2 term in column 4, while GloExFlag 0 gives 3.
                int TransMatrixDim = 3 + GloExFlag; //Dim of Transfer Matrix,according to Glonass inter-frequency bias
                int NEQMatDim = TransMatrixDim;
                if (SolvModeUsed == StaticSloveMode.GloL1_FIXSolution)
                {
                    NEQMatDim = TransMatrixDim + GloExFlag; //L2单独的Glonass频间偏差参数
                }
                // NEQMat is the weighted normal matrix and NEQMat_l the weighted right-hand side
                // used for the solution. NEQMat_ll is the unweighted right-hand side, used only to
                // reduce LLrms after the solve.
                Algorithm.Matrix NEQMat = new Matrix(NEQMatDim, NEQMatDim);
                Algorithm.Matrix NEQMat_l = new Matrix(NEQMatDim, 1);
                Algorithm.Matrix NEQMat_ll = new Matrix(NEQMatDim, 1);


                for (int EpochIndex = 0; EpochIndex < SdEpochList.Count; EpochIndex++)
                {
                    // Finds the first solve period whose index range covers this epoch; epochs
                    // outside every period add no rows.
                    int I = -1;
                    for (int ii = 0; ii < SolvePeriodList.Count; ii++)
                    {
                        if (EpochIndex >= SolvePeriodList[ii].StartIndex && EpochIndex <= SolvePeriodList[ii].EndIndex)
                        {
                            I = ii;
                            break;
                        }
                    }
                    if (I == -1) continue;


                    ///******当前跟踪历元的参考星*******///
                    if (SolvePeriodList[I].RefSate == -1 && SolvePeriodList[I].RefSateGlo == -1
                        && SolvePeriodList[I].RefSateCmp == -1) continue;



                    ///*******当前跟踪历元新定义观测值组合*****///
                    int NRef = SolvePeriodList[I].RefSate;
                    // Reference satellites of the period for systems 0 to 3, with -1 meaning none.
                    // The period is skipped only when the first three are all -1.
                    int GRef = SolvePeriodList[I].RefSateGlo;
                    int CRef = SolvePeriodList[I].RefSateCmp;
                    int EpRef = SolvePeriodList[I].RefSateGal;

                    double[] DxyzB;
                    double DpsB;
                    double[] DxyzC;
                    double DpsC;
                    double[] DxyzD;
                    double DpsD;
                    double[] DxyzE;
                    double DpsE;

                    // Mark which systems have their reference satellite in this epoch; a satellite
                    // whose system flag is false falls to the final else and adds no row.
                    bool bflag = false;
                    bool bnewflag = false;
                    bool bcmpflag = false;
                    bool bgalflag = false;

                    // The reference terms stay zero unless the matching reference is present, in
                    // which case GetPhaseModSdf overwrites them.
                    DxyzB = new double[] { 0.0, 0.0, 0.0 };
                    DpsB = 0.0;
                    DxyzC = new double[] { 0.0, 0.0, 0.0 };
                    DpsC = 0.0;
                    DxyzD = new double[] { 0.0, 0.0, 0.0 };
                    DpsD = 0.0;
                    DxyzE = new double[] { 0.0, 0.0, 0.0 };
                    DpsE = 0.0;

                    double[] DxyzS = new double[] { 0.0, 0.0, 0.0 };
                    double DpsS = 0.0;
                    double dPSDSM = 0.0;
                    // Hold the system 1 reference satellite's wavelength and coefficients, which
                    // differ from those of the other system 1 satellites because each channel has
                    // its own frequencies.
                    double fWL1GloTemp = 0.0;
                    double IoefL1Glo_temp = 0.0;
                    double IoefL2Glo_temp = 0.0;

                    /// 当前历元的当前参考星 站基线方程变量定义：XYZ(Xh，Yh，Zh) + ps(C*t)
                    double AntiCorrB = 0.0;
                    // The reference satellite's vector and modelled term are computed once per
                    // epoch and then subtracted from every row of the same system.
                    if (SdEpochList[EpochIndex].prnForSolve.Contains(NRef))
                    {
                        SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefGPS1,
                                                               NRef, PosA,  //组合系数
                                                               StartRoverPos, out DxyzB, out DpsB);

                        /// 考虑到伪卫与真实天线实际位置的偏差，计算导致的固定误差
                        AntiCorrB = GetSdAntiCorrection(IoefL1, IoefL2, Constant.B1, Constant.B2,
                                                        SdEpochList[EpochIndex].AEle[NRef], SdEpochList[EpochIndex].BEle[NRef]);
                        // The antenna correction for the coefficients and elevations is taken off
                        // the modelled term, and the same is done for every satellite, so it
                        // enters the double difference on both sides.
                        DpsB = DpsB - AntiCorrB;
                        bflag = true;
                    }

                    double AntiCorrC = 0.0;
                    // System 1 reference: frequencies come from the satellite's channel. In NL
                    // mode the coefficients are f1²/(f1²−f2²) and −f1·f2/(f1²−f2²) for that
                    // channel; in other modes the values set by the mode branch are kept.
                    if (SdEpochList[EpochIndex].prnForSolve.Contains(GRef))
                    {
                        double FL1Glo = GPSData.Constant.GetGloL1Fre((int)SdEpochList[EpochIndex].channel[GRef]);
                        double FL2Glo = GPSData.Constant.GetGloL2Fre((int)SdEpochList[EpochIndex].channel[GRef]);
                        if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
                        {
                            IoefL1Glo = FL1Glo * FL1Glo / (FL1Glo * FL1Glo - FL2Glo * FL2Glo);
                            IoefL2Glo = -FL1Glo * FL2Glo / (FL1Glo * FL1Glo - FL2Glo * FL2Glo);
                        }
                        NLIoefGlo1 = StaticSloveAd.GetCombinedIoef(IoefL1Glo, IoefL2Glo, FL1Glo, FL2Glo);
                        SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefGlo1,
                                                                GRef, PosA,  //组合系数
                                                                StartRoverPos, out DxyzC, out DpsC);
                        AntiCorrC = GetSdAntiCorrection(IoefL1Glo, IoefL2Glo, Constant.C / FL1Glo, Constant.C / FL2Glo,
                                                                          SdEpochList[EpochIndex].AEle[GRef], SdEpochList[EpochIndex].BEle[GRef]);
                        DpsC = DpsC - AntiCorrC;
                        // Saved so each system 1 row can subtract the reference's own combination
                        // even after IoefL1Glo and IoefL2Glo are overwritten for that row's
                        // satellite.
                        fWL1GloTemp = StaticSloveAd.GetCombinedWavelength(IoefL1Glo, IoefL2Glo, FL1Glo, FL2Glo);
                        bnewflag = true;
                        IoefL1Glo_temp = IoefL1Glo;
                        IoefL2Glo_temp = IoefL2Glo;

                    }
                    double AntiCorrD = 0.0;
                    // System 2 reference, built with the Cmp coefficients and the B1_CMP/B2_CMP
                    // constants.
                    if (SdEpochList[EpochIndex].prnForSolve.Contains(CRef))
                    {
                        SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefCmp1,
                                                               CRef, PosA,  //组合系数
                                                               StartRoverPos, out DxyzD, out DpsD);
                        AntiCorrD = GetSdAntiCorrection(IoefL1Cmp, IoefL2Cmp, Constant.B1_CMP,
                                                                     Constant.B2_CMP, SdEpochList[EpochIndex].AEle[CRef], SdEpochList[EpochIndex].BEle[CRef]);
                        DpsD = DpsD - AntiCorrD;
                        bcmpflag = true;
                    }
                    double AntiCorrE = 0.0;
                    // System 3 reference, built with IoefL3/IoefL4. Its antenna correction uses
                    // Constant.B1 and a literal second value, the same pair as the system 3 rows
                    // below.
                    if (SdEpochList[EpochIndex].prnForSolve.Contains(EpRef))
                    {
                        SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefGPS3,
                                                                EpRef, PosA,  //组合系数
                                                                StartRoverPos, out DxyzE, out DpsE);
                        AntiCorrE = GetSdAntiCorrection(IoefL3, IoefL4, Constant.B1,
                                                                     0.25482804879085386, SdEpochList[EpochIndex].AEle[EpRef], SdEpochList[EpochIndex].BEle[EpRef]);
                        DpsE = DpsE - AntiCorrE;
                        bgalflag = true;
                    }

                    #region//如果某个点双当前无方程添加，则该历元继续
                    // An epoch with no usable reference in any system adds no equations.
                    if (bflag == false && bnewflag == false && bcmpflag == false && bgalflag == false) continue;//处理下一个历元
                    #endregion

                    #region//一次控制点双差部分

                    // Maps each usable PRN to three indices: its entry in sresult.AmFixedList, its
                    // entry in the WL result (-1 unless NL mode), and its entry in AmbiguityList.
                    // The sorted keys fix the row order for both equation sets. A PRN repeated in
                    // prnForSolve would make Add throw.
                    SortedList<int, int[]> v0_Sat_List = new SortedList<int, int[]>();//当前历元v0待求量对应序列表

                    for (int i = 0; i < SdEpochList[EpochIndex].prnForSolve.Count; i++)
                    {
                        int myPrn = SdEpochList[EpochIndex].prnForSolve[i];

                        // Every system's reference satellite is excluded, since it is the
                        // subtrahend of its system's rows.
                        if (myPrn == NRef || myPrn == GRef || myPrn == CRef || myPrn == EpRef) continue;//滤掉参考参考星

                        int tmInd_B = -1;
                        int tmInd_N = -1;
                        int tmInd_G = -1;

                        /// 寻找该卫星的双差模糊度
                        ///
                        for (int ii = 0; ii < sresult.AmFixedList.Count; ii++)
                        {
                            // The first fixed ambiguity with this PRN whose epoch range covers the
                            // epoch is used; later matches are ignored.
                            if (sresult.AmFixedList[ii].Prn == myPrn &&
                                  EpochIndex >= sresult.AmFixedList[ii].StartIndex && EpochIndex <= sresult.AmFixedList[ii].EndIndex)
                            {
                                tmInd_B = ii;
                                break;
                            }
                        }
                        if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)///如果是无电离层组合求解方式，寻找宽巷解的模糊度
                        {
                            tmInd_N = -1;
                            for (int ii = 0; ii < SolveResultWL.AmFixedList.Count; ii++)
                            {
                                if (SolveResultWL.AmFixedList[ii].Prn == myPrn &&
                                      EpochIndex >= SolveResultWL.AmFixedList[ii].StartIndex && EpochIndex <= SolveResultWL.AmFixedList[ii].EndIndex)
                                {
                                    tmInd_N = ii;
                                    break;
                                }
                            }
                        }
                        // The AmbiguityList entry supplies RefSdAM1 and RefSdAM2, which the system
                        // 1 residual needs for its wavelength-difference term.
                        for (int ii = 0; ii < AmbiguityList.Count; ii++)
                        {
                            if (AmbiguityList[ii].Prn == myPrn &&
                                 EpochIndex >= AmbiguityList[ii].StartIndex && EpochIndex <= AmbiguityList[ii].EndIndex)
                            {
                                tmInd_G = ii;
                                break;
                            }
                        }

                        // A satellite without a fixed ambiguity, without a WL ambiguity in NL
                        // mode, or of system 1 without an AmbiguityList entry gets no row. Other
                        // systems accept a missing AmbiguityList entry.
                        if (tmInd_B == -1) continue;
                        if (SolvModeUsed == StaticSloveMode.NL_FIXSolution && tmInd_N == -1) continue;
                        if (tmInd_G == -1 && GPSData.Constant.GetSatSys(myPrn) == 1) continue;

                        int[] tmIndices = new int[3] { tmInd_B, tmInd_N, tmInd_G };

                        v0_Sat_List.Add(myPrn, tmIndices);



                    }

                    // One row per listed satellite. Rows that are later skipped or rejected stay
                    // all-zero in AMat and LMat, so they add nothing to the normal equations.
                    int rows = v0_Sat_List.Keys.Count;
                    // In GloL1 mode the second extra column stays zero for these rows; only the L2
                    // rows fill it.
                    Matrix AMat = new Matrix(rows, NEQMatDim);
                    Matrix LMat = new Matrix(rows, 1);
                    Matrix PMat = new Matrix(rows, rows);
                    double fWLUsed = 0;
                    double[] dXYZ_S = new double[3];
                    for (int i = 0; i < rows; i++) //构建法方程矩阵
                    {
                        int myPrn = v0_Sat_List.Keys[i]; //获取当前行卫星
                        int mySatSys = GPSData.Constant.GetSatSys(myPrn);
                        // The non-short-circuit & gives the same result as && here because both
                        // operands are plain bools.
                        if (mySatSys == 0 & bflag == true)
                        {
                            SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefGPS1,
                                                                myPrn, PosA,  //组合系数
                                                                StartRoverPos, out DxyzS, out DpsS);

                            /// 考虑到伪卫与真实天线实际位置的偏差，计算导致的固定误差
                            double AntiCorrS = GetSdAntiCorrection(IoefL1, IoefL2, Constant.B1, Constant.B2,
                                                            SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                            DpsS = DpsS - AntiCorrS;
                            // The design row is the satellite's vector minus the reference's
                            // vector, matching the between-satellite difference in the residual.
                            dXYZ_S[0] = DxyzS[0] - DxyzB[0];
                            dXYZ_S[1] = DxyzS[1] - DxyzB[1];
                            dXYZ_S[2] = DxyzS[2] - DxyzB[2];
                            // Observed minus modelled: the combined phase scaled by fL7 minus the
                            // modelled term, for the satellite minus the same quantity for the
                            // reference. The fixed ambiguity times the wavelength is then removed.
                            dPSDSM = fL7 * (IoefL1 * SdEpochList[EpochIndex].L1[myPrn] + IoefL2 * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                - (fL7 * (IoefL1 * SdEpochList[EpochIndex].L1[NRef] + IoefL2 * SdEpochList[EpochIndex].L2[NRef]) - DpsB);
                            if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
                            {

                                IoefL1Temp = 0.56204379562043795;
                                IoefL2Temp = 1.983683984542722271735973393E00;
                                // In NL mode the ambiguity term is a weighted sum of this mode's
                                // NCombinCalued and the WL result's NCombinCalued, both scaled by
                                // fL7.
                                dPSDSM = dPSDSM - (IoefL1Temp * sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued
                                    + IoefL2Temp * SolveResultWL.AmFixedList[v0_Sat_List[myPrn][1]].NCombinCalued) * fL7;
                            }
                            else
                            {
                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued * fL7;
                            }
                            // Records the wavelength used by the row; for system 1 it feeds the
                            // extra-column coefficient.
                            fWLUsed = fL7;

                        }
                        else if (mySatSys == 1 & bnewflag == true)
                        {
                            // Each system 1 satellite gets its own frequencies, coefficients,
                            // wavelength and modelled term from its channel.
                            double FL1Glo = GPSData.Constant.GetGloL1Fre((int)SdEpochList[EpochIndex].channel[myPrn]);
                            double FL2Glo = GPSData.Constant.GetGloL2Fre((int)SdEpochList[EpochIndex].channel[myPrn]);
                            if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
                            {
                                IoefL1Glo = FL1Glo * FL1Glo / (FL1Glo * FL1Glo - FL2Glo * FL2Glo);
                                IoefL2Glo = -FL1Glo * FL2Glo / (FL1Glo * FL1Glo - FL2Glo * FL2Glo);
                            }
                            fWL1Glo = StaticSloveAd.GetCombinedWavelength(IoefL1Glo, IoefL2Glo, FL1Glo, FL2Glo);
                            NLIoefGlo1 = StaticSloveAd.GetCombinedIoef(IoefL1Glo, IoefL2Glo, FL1Glo, FL2Glo);
                            SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefGlo1,
                                                                   myPrn, PosA,  //组合系数
                                                                   StartRoverPos, out DxyzS, out DpsS);
                            double AntiCorrS = GetSdAntiCorrection(IoefL1Glo, IoefL2Glo, Constant.C / FL1Glo, Constant.C / FL2Glo,
                                                                              SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                            DpsS = DpsS - AntiCorrS;
                            dXYZ_S[0] = DxyzS[0] - DxyzC[0];
                            dXYZ_S[1] = DxyzS[1] - DxyzC[1];
                            dXYZ_S[2] = DxyzS[2] - DxyzC[2];

                            // Satellite and reference terms each use their own wavelength and
                            // coefficients. The last term multiplies the wavelength difference by
                            // the reference's single-difference ambiguities from AmbiguityList, so
                            // it vanishes when both satellites share a wavelength.
                            dPSDSM = fWL1Glo * (IoefL1Glo * SdEpochList[EpochIndex].L1[myPrn] + IoefL2Glo * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                - (fWL1GloTemp * (IoefL1Glo_temp * SdEpochList[EpochIndex].L1[GRef] + IoefL2Glo_temp * SdEpochList[EpochIndex].L2[GRef]) - DpsC)
                                - (fWL1Glo - fWL1GloTemp) *
                               (IoefL1Glo_temp * AmbiguityList[v0_Sat_List[myPrn][2]].RefSdAM1 + IoefL2Glo_temp * AmbiguityList[v0_Sat_List[myPrn][2]].RefSdAM2);

                            if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
                            {
                                // NL weights for this channel: f1/(f1+f2) for the mode ambiguity
                                // and f1·f2/(f1²−f2²) for the WL ambiguity.
                                IoefL1Temp = FL1Glo / (FL1Glo + FL2Glo);
                                IoefL2Temp = FL1Glo * FL2Glo / (FL1Glo * FL1Glo - FL2Glo * FL2Glo);
                                dPSDSM = dPSDSM - (IoefL1Temp * sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued +
                                    IoefL2Temp * SolveResultWL.AmFixedList[v0_Sat_List[myPrn][1]].NCombinCalued) * fWL1Glo;
                            }
                            else
                            {

                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued * fWL1Glo;
                            }
                            // Removes the current extra-parameter estimate times the same factor
                            // that forms column 3. This way each pass solves only for a
                            // correction, which is then added to fDtX.
                            dPSDSM = dPSDSM - fDtX * ((Constant.C / fWL1Glo - Constant.C / fWL1GloTemp) / 1000000);
                            fWLUsed = fWL1Glo;
                        }
                        else if (mySatSys == 2 & bcmpflag == true)
                        {
                            SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefCmp1,
                                                               myPrn, PosA,  //组合系数
                                                               StartRoverPos, out DxyzS, out DpsS);
                            double AntiCorrS = GetSdAntiCorrection(IoefL1Cmp, IoefL2Cmp, Constant.B1_CMP,
                                                                         Constant.B2_CMP, SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                            DpsS = DpsS - AntiCorrS;
                            dXYZ_S[0] = DxyzS[0] - DxyzD[0];
                            dXYZ_S[1] = DxyzS[1] - DxyzD[1];
                            dXYZ_S[2] = DxyzS[2] - DxyzD[2];

                            dPSDSM = fWL1Cmp * (IoefL1Cmp * SdEpochList[EpochIndex].L1[myPrn] + IoefL2Cmp * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                - (fWL1Cmp * (IoefL1Cmp * SdEpochList[EpochIndex].L1[CRef] + IoefL2Cmp * SdEpochList[EpochIndex].L2[CRef]) - DpsD);
                            if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
                            {
                                // System 2 uses literal NL weights in place of the frequency
                                // formula.
                                IoefL1Temp = 0.5639320029563932;
                                IoefL2Temp = 1.9232363106605321;
                                dPSDSM = dPSDSM - (IoefL1Temp * sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued
                                    + IoefL2Temp * SolveResultWL.AmFixedList[v0_Sat_List[myPrn][1]].NCombinCalued) * fWL1Cmp;
                            }
                            else
                            {
                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued * fWL1Cmp;
                            }

                            fWLUsed = fWL1Cmp;
                        }
                        else if (mySatSys == 3 & bgalflag == true)
                        {
                            // System 3 rows use IoefL3/IoefL4 and fWL1GPS, built from fL5 and fL6.
                            SdEpochList[EpochIndex].GetPhaseModSdf(NLIoefGPS3,
                                                                myPrn, PosA,  //组合系数
                                                                StartRoverPos, out DxyzS, out DpsS);
                            double AntiCorrS = GetSdAntiCorrection(IoefL3, IoefL4, Constant.B1,
                                                                         0.25482804879085386, SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                            DpsS = DpsS - AntiCorrS;
                            dXYZ_S[0] = DxyzS[0] - DxyzE[0];
                            dXYZ_S[1] = DxyzS[1] - DxyzE[1];
                            dXYZ_S[2] = DxyzS[2] - DxyzE[2];

                            dPSDSM = fWL1GPS * (IoefL3 * SdEpochList[EpochIndex].L1[myPrn] + IoefL4 * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                - (fWL1GPS * (IoefL3 * SdEpochList[EpochIndex].L1[EpRef] + IoefL4 * SdEpochList[EpochIndex].L2[EpRef]) - DpsE);
                            if (SolvModeUsed == StaticSloveMode.NL_FIXSolution)
                            {
                                IoefL1Temp = 0.5724907063197026;
                                IoefL2Temp = 1.688113621199123;
                                dPSDSM = dPSDSM - (IoefL1Temp * sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued
                                    + IoefL2Temp * SolveResultWL.AmFixedList[v0_Sat_List[myPrn][1]].NCombinCalued) * fWL1GPS;
                            }
                            else
                            {
                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].NCombinCalued * fWL1GPS;
                            }

                            fWLUsed = fWL1GPS;
                        }
                        else continue;

                        // System 1 rows start from weight 0.6 and all others from 1.0, before the
                        // adaptive factor is applied.
                        double weight;

                        weight = 1.0;
                        if (mySatSys == 1) weight = 0.6;

                        // For example, a residual of 0.02 on the first pass, where postSigma0 is
                        // 5.0, gives ri = 0.004.
                        double ri = dPSDSM / postSigma0;//残差规化
                        double k2 = Staticline.SolveConfig.GrossErrorTolerance;
                        // The diagonal weight is the base weight times the factor CalPxishu_Yang
                        // returns for the normalised residual, the constant 3 and the configured
                        // gross-error tolerance.
                        PMat[i, i] = weight * GPSData.Constant.CalPxishu_Yang(ri, 3, k2); //自适应定权

                        // A zero weight rejects the row: it stays zero in AMat and LMat, is
                        // excluded from Opcount and the RMS sums, and is counted against its
                        // ambiguity.
                        if (PMat[i, i] == 0)//剔除错误值
                        {
                            Opdelcount += 1;
                            sresult.AmFixedList[v0_Sat_List[myPrn][0]].DeletedCombinObsNum += 1;
                            continue;
                        }

                        // Unweighted and weighted residual sums of squares; both are reduced by
                        // the solution term after the solve.
                        LLrms += dPSDSM * dPSDSM;
                        lastPostSigma0 += dPSDSM * PMat[i, i] * dPSDSM;

                        AMat[i, 0] = dXYZ_S[0];
                        AMat[i, 1] = dXYZ_S[1];
                        AMat[i, 2] = dXYZ_S[2];

                        // Only system 1 rows get a coefficient in the extra column, and only when
                        // GloExFlag is 1; the coefficient matches the factor used with fDtX above.
                        if (GloExFlag == 1 && mySatSys == 1)
                        {
                            AMat[i, 3] = (Constant.C / fWLUsed - Constant.C / fWL1GloTemp) / 1000000;
                            relatedGloFdcom += 1;
                        }


                        LMat[i, 0] = dPSDSM;


                        // Per-ambiguity counts and squared residuals feed the RMS step after the
                        // epoch loop; residual type 0 marks the first equation set.
                        Opcount += 1;
                        sresult.AmFixedList[v0_Sat_List[myPrn][0]].RelatedCombinObsNum += 1;
                        sresult.AmFixedList[v0_Sat_List[myPrn][0]].CombinRms += dPSDSM * dPSDSM;
                        sresult.Reslist.AddResidual(0, myPrn, SdEpochList[EpochIndex].EpochTime, dPSDSM);

                    }
                    // PMat is diagonal, so each epoch adds AᵀPA and AᵀPl directly; rows are
                    // independent within and across epochs.
                    NEQMat += AMat.Transpose() * PMat * AMat;
                    NEQMat_l += AMat.Transpose() * PMat * LMat;
                    NEQMat_ll += AMat.Transpose() * LMat;
                    #endregion

                    // GloL1 mode adds a second set of rows from the L2 phase alone, reusing
                    // v0_Sat_List so row i refers to the same satellite, and subtracts N2Calued in
                    // place of NCombinCalued.
                    if (SolvModeUsed == StaticSloveMode.GloL1_FIXSolution)
                    {
                        #region//L2观测值双差部分
                        // The flags are recomputed for L2. If no reference is available, continue
                        // skips to the next epoch, but the first set of rows has already been
                        // accumulated.
                        bflag = false;
                        bnewflag = false;
                        bcmpflag = false;
                        bgalflag = false;
                        if (SdEpochList[EpochIndex].prnForSolve.Contains(NRef))
                        {
                            // Literal factor passed to GetPhaseModSdf for the L2-only reference of
                            // system 0; the same value is used for system 0 rows below.
                            double IoefGPS = 1.6469444444444445;
                            SdEpochList[EpochIndex].GetPhaseModSdf(IoefGPS,
                                                                   NRef, PosA,  //组合系数
                                                                   StartRoverPos, out DxyzB, out DpsB);
                            AntiCorrB = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2,
                                                            SdEpochList[EpochIndex].AEle[NRef], SdEpochList[EpochIndex].BEle[NRef]);
                            DpsB = DpsB - AntiCorrB;
                            bflag = true;

                        }
                        if (SdEpochList[EpochIndex].prnForSolve.Contains(GRef))
                        {
                            double FL1Glo = GPSData.Constant.GetGloL1Fre((int)SdEpochList[EpochIndex].channel[GRef]);
                            double FL2Glo = GPSData.Constant.GetGloL2Fre((int)SdEpochList[EpochIndex].channel[GRef]);

                            double IoefGlo = StaticSloveAd.GetCombinedIoef(0, 1, FL1Glo, FL2Glo);
                            SdEpochList[EpochIndex].GetPhaseModSdf(IoefGlo,
                                                                    GRef, PosA,  //组合系数
                                                                    StartRoverPos, out DxyzC, out DpsC);
                            AntiCorrC = GetSdAntiCorrection(0, 1, Constant.C / FL1Glo, Constant.C / FL2Glo,
                                                                              SdEpochList[EpochIndex].AEle[GRef], SdEpochList[EpochIndex].BEle[GRef]);
                            DpsC = DpsC - AntiCorrC;
                            fWL1GloTemp = StaticSloveAd.GetCombinedWavelength(0, 1, FL1Glo, FL2Glo);
                            bnewflag = true;

                        }
                        if (SdEpochList[EpochIndex].prnForSolve.Contains(CRef))
                        {
                            double IoefCmp = 1.7032461936225223;
                            SdEpochList[EpochIndex].GetPhaseModSdf(IoefCmp,
                                                                   CRef, PosA,  //组合系数
                                                                   StartRoverPos, out DxyzD, out DpsD);
                            AntiCorrD = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP,
                                                                         SdEpochList[EpochIndex].AEle[CRef], SdEpochList[EpochIndex].BEle[CRef]);
                            DpsD = DpsD - AntiCorrD;
                            bcmpflag = true;
                        }
                        if (SdEpochList[EpochIndex].prnForSolve.Contains(EpRef))
                        {
                            double IoefGal = 1.7932703213610586;
                            SdEpochList[EpochIndex].GetPhaseModSdf(IoefGal,
                                                                    EpRef, PosA,  //组合系数
                                                                    StartRoverPos, out DxyzE, out DpsE);
                            AntiCorrE = GetSdAntiCorrection(0, 1, Constant.B1,
                                                                         0.25482804879085386, SdEpochList[EpochIndex].AEle[EpRef], SdEpochList[EpochIndex].BEle[EpRef]);
                            DpsE = DpsE - AntiCorrE;
                            bgalflag = true;
                        }

                        #region//如果某个点双当前无方程添加，则该历元继续
                        if (bflag == false && bnewflag == false && bcmpflag == false && bgalflag == false) continue;//处理下一个历元
                        #endregion



                        // Fresh matrices of the same shape, so the first set's values are not
                        // added a second time.
                        AMat = new Matrix(rows, NEQMatDim);
                        LMat = new Matrix(rows, 1);
                        PMat = new Matrix(rows, rows);

                        for (int i = 0; i < rows; i++) //构建法方程矩阵
                        {
                            int myPrn = v0_Sat_List.Keys[i];
                            int mySatSys = GPSData.Constant.GetSatSys(myPrn);
                            if (mySatSys == 0 & bflag == true)
                            {
                                double IoefGPS = 1.6469444444444445;
                                // For system 0 the L2 wavelength is Constant.B2 directly, with
                                // coefficients 0 and 1.
                                double fWL2GPS = Constant.B2;
                                SdEpochList[EpochIndex].GetPhaseModSdf(IoefGPS,
                                                                    myPrn, PosA,  //组合系数
                                                                    StartRoverPos, out DxyzS, out DpsS);
                                double AntiCorrS = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2,
                                                                SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                                DpsS = DpsS - AntiCorrS;
                                dXYZ_S[0] = DxyzS[0] - DxyzB[0];
                                dXYZ_S[1] = DxyzS[1] - DxyzB[1];
                                dXYZ_S[2] = DxyzS[2] - DxyzB[2];
                                dPSDSM = fWL2GPS * (0 * SdEpochList[EpochIndex].L1[myPrn] + 1 * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                     - (fWL2GPS * (0 * SdEpochList[EpochIndex].L1[NRef] + 1 * SdEpochList[EpochIndex].L2[NRef]) - DpsB);

                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].N2Calued * fWL2GPS;
                                fWLUsed = fWL2GPS;
                            }
                            else if (mySatSys == 1 & bnewflag == true)
                            {
                                double FL1Glo = GPSData.Constant.GetGloL1Fre((int)SdEpochList[EpochIndex].channel[myPrn]);
                                double FL2Glo = GPSData.Constant.GetGloL2Fre((int)SdEpochList[EpochIndex].channel[myPrn]);


                                double IoefGlo = StaticSloveAd.GetCombinedIoef(0, 1, FL1Glo, FL2Glo);

                                double fWL2Glo = StaticSloveAd.GetCombinedWavelength(0, 1, FL1Glo, FL2Glo);
                                SdEpochList[EpochIndex].GetPhaseModSdf(IoefGlo,
                                                                       myPrn, PosA,  //组合系数
                                                                       StartRoverPos, out DxyzS, out DpsS);
                                double AntiCorrS = GetSdAntiCorrection(0, 1, Constant.C / FL1Glo, Constant.C / FL2Glo,
                                                                                  SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                                DpsS = DpsS - AntiCorrS;
                                dXYZ_S[0] = DxyzS[0] - DxyzC[0];
                                dXYZ_S[1] = DxyzS[1] - DxyzC[1];
                                dXYZ_S[2] = DxyzS[2] - DxyzC[2];
                                // Same structure as the first-set system 1 residual, with
                                // coefficients 0 and 1, so only the RefSdAM2 ambiguity enters the
                                // wavelength-difference term.
                                dPSDSM = fWL2Glo * (0 * SdEpochList[EpochIndex].L1[myPrn] + 1 * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                    - (fWL1GloTemp * (0 * SdEpochList[EpochIndex].L1[GRef] + 1 * SdEpochList[EpochIndex].L2[GRef]) - DpsC)
                                    - (fWL2Glo - fWL1GloTemp) *
                                   (0 * AmbiguityList[v0_Sat_List[myPrn][2]].RefSdAM1 + 1 * AmbiguityList[v0_Sat_List[myPrn][2]].RefSdAM2);


                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].N2Calued * fWL2Glo;
                                // The second extra parameter fDt2 plays the role fDtX plays for
                                // the first set; its column is filled below.
                                dPSDSM = dPSDSM - fDt2 * ((Constant.C / fWL2Glo - Constant.C / fWL1GloTemp) / 1000000);
                                fWLUsed = fWL2Glo;
                            }
                            else if (mySatSys == 2 & bcmpflag == true)
                            {
                                double IoefCmp = 1.7032461936225223;
                                double fWL2Cmp = Constant.B2_CMP;

                                SdEpochList[EpochIndex].GetPhaseModSdf(IoefCmp,
                                                                   myPrn, PosA,  //组合系数
                                                                   StartRoverPos, out DxyzS, out DpsS);
                                double AntiCorrS = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP,
                                                                             SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                                DpsS = DpsS - AntiCorrS;
                                dXYZ_S[0] = DxyzS[0] - DxyzD[0];
                                dXYZ_S[1] = DxyzS[1] - DxyzD[1];
                                dXYZ_S[2] = DxyzS[2] - DxyzD[2];

                                dPSDSM = fWL2Cmp * (0 * SdEpochList[EpochIndex].L1[myPrn] + 1 * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                    - (fWL2Cmp * (0 * SdEpochList[EpochIndex].L1[CRef] + 1 * SdEpochList[EpochIndex].L2[CRef]) - DpsD);

                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].N2Calued * fWL2Cmp;


                                fWLUsed = fWL2Cmp;
                            }
                            else if (mySatSys == 3 & bgalflag == true)
                            {
                                double IoefGal = 1.7932703213610586;
                                double fWL2Gal = 0.25482804879085386;
                                SdEpochList[EpochIndex].GetPhaseModSdf(IoefGal, myPrn,
                                                                    PosA, StartRoverPos, out DxyzS, out DpsS);
                                double AntiCorrS = GetSdAntiCorrection(0, 1,
                                                                Constant.B1, 0.25482804879085386,
                                                                SdEpochList[EpochIndex].AEle[myPrn], SdEpochList[EpochIndex].BEle[myPrn]);
                                DpsS = DpsS - AntiCorrS;

                                dXYZ_S[0] = DxyzS[0] - DxyzE[0];
                                dXYZ_S[1] = DxyzS[1] - DxyzE[1];
                                dXYZ_S[2] = DxyzS[2] - DxyzE[2];

                                dPSDSM = fWL2Gal * (0 * SdEpochList[EpochIndex].L1[myPrn] + 1 * SdEpochList[EpochIndex].L2[myPrn]) - DpsS
                                    - (fWL2Gal * (0 * SdEpochList[EpochIndex].L1[EpRef] + 1 * SdEpochList[EpochIndex].L2[EpRef]) - DpsE);

                                dPSDSM = dPSDSM - sresult.AmFixedList[v0_Sat_List[myPrn][0]].N2Calued * fWL2Gal;


                                fWLUsed = fWL2Gal;

                            }
                            else continue;

                            double weight;

                            weight = 1.0;
                            if (mySatSys == 1) weight = 0.6;

                            double ri = dPSDSM / postSigma0;//残差规化
                            double k2 = Staticline.SolveConfig.GrossErrorTolerance;
                            PMat[i, i] = weight * GPSData.Constant.CalPxishu_Yang(ri, 3, k2); //自适应定权


                            // Rejected L2 rows are counted in DeletedL2ObsNum, kept apart from the
                            // first set's counts.
                            if (PMat[i, i] == 0)//剔除错误值
                            {
                                Opdelcount += 1;
                                sresult.AmFixedList[v0_Sat_List[myPrn][0]].DeletedL2ObsNum += 1;
                                continue;
                            }

                            LLrms += dPSDSM * dPSDSM;
                            lastPostSigma0 += dPSDSM * PMat[i, i] * dPSDSM;

                            AMat[i, 0] = dXYZ_S[0];
                            AMat[i, 1] = dXYZ_S[1];
                            AMat[i, 2] = dXYZ_S[2];

                            if (GloExFlag == 1 && mySatSys == 1)
                            {
                                // Column 3 + GloExFlag, i.e. 4, exists only because NEQMatDim adds
                                // it in GloL1 mode.
                                AMat[i, 4] = (Constant.C / fWLUsed - Constant.C / fWL1GloTemp) / 1000000;

                                relatedGloFd2 += 1;
                            }
                            LMat[i, 0] = dPSDSM;

                            Opcount += 1;
                            sresult.AmFixedList[v0_Sat_List[myPrn][0]].RelatedL2ObsNum += 1;
                            sresult.AmFixedList[v0_Sat_List[myPrn][0]].L2Rms += dPSDSM * dPSDSM;
                            // Residual type 1 marks the L2 set in the residual list.
                            sresult.Reslist.AddResidual(1, myPrn, SdEpochList[EpochIndex].EpochTime, dPSDSM);

                        }
                        NEQMat += AMat.Transpose() * PMat * AMat;
                        NEQMat_l += AMat.Transpose() * PMat * LMat;
                        NEQMat_ll += AMat.Transpose() * LMat;


                        #endregion
                    }


                }



                //////////////
                ///计算rms
                ///
                for (int i = sresult.AmFixedList.Count - 1; i >= 0; i--)
                {
                    // Turns each sum of squares into an RMS, e.g. 0.0004 over 4 accepted rows
                    // gives 0.01; -99.99 marks an ambiguity with no accepted row.
                    if (sresult.AmFixedList[i].RelatedCombinObsNum > 0)
                    {
                        sresult.AmFixedList[i].CombinRms = Math.Sqrt(sresult.AmFixedList[i].CombinRms / sresult.AmFixedList[i].RelatedCombinObsNum);
                    }
                    else
                    {
                        sresult.AmFixedList[i].CombinRms = -99.99;
                    }
                    if (SolvModeUsed == StaticSloveMode.GloL1_FIXSolution)
                    {
                        if (sresult.AmFixedList[i].RelatedL2ObsNum > 0)
                        {
                            sresult.AmFixedList[i].L2Rms = Math.Sqrt(sresult.AmFixedList[i].L2Rms / sresult.AmFixedList[i].RelatedL2ObsNum);
                        }
                        else
                        {
                            sresult.AmFixedList[i].L2Rms = -99.99;
                        }
                    }
                }

                // An extra column that no row used cannot be estimated, so GloExFlag, a field that
                // keeps its value after this call, is set to 0. The pass ends without solving and
                // the next pass rebuilds with fewer unknowns.
                if (GloExFlag == 1 && relatedGloFdcom == 0)
                {
                    GloExFlag = 0;
                    //重新计算一遍
                }
                else if (GloExFlag == 1 && SolvModeUsed == StaticSloveMode.GloL1_FIXSolution && relatedGloFd2 == 0)
                {
                    GloExFlag = 0;
                    //重新计算一遍
                }
                else
                {

                    Algorithm.Matrix DposA;
                    DposA = new Matrix();

                    #region//解算过程
                    try
                    {
                        // Adds a pseudo-observation for each extra parameter with weight
                        // PhaseStd/inisdfD and observed value 1e-6 minus the current estimate.
                        // This pulls the accumulated total toward 1e-6 and keeps the column from
                        // being unconstrained.
                        if (GloExFlag == 1)
                        {
                            double fdR = 0.000001;
                            double fdP1 = PhaseStd / inisdfD;
                            double Qii;
                            Qii = fdR - fDtX;
                            double m_Qii = fdP1 * Qii;
                            //法方程矩阵NEQMat
                            NEQMat_l[3, 0] += m_Qii;
                            NEQMat_ll[3, 0] += Qii;
                            NEQMat[3, 3] += fdP1;
                            if (SolvModeUsed == StaticSloveMode.GloL1_FIXSolution)
                            {
                                Qii = fdR - fDt2;
                                m_Qii = fdP1 * Qii;
                                NEQMat_l[3 + GloExFlag, 0] += m_Qii;
                                NEQMat_ll[3 + GloExFlag, 0] += Qii;
                                NEQMat[3 + GloExFlag, 3 + GloExFlag] += fdP1;
                            }

                        }

                        // Any exception from the inversion or the steps after it sends control to
                        // the catch, which returns false.
                        Qxx = NEQMat.InvertGaussJordan();
                        // The correction vector is Qxx times the weighted right-hand side; its
                        // first three entries update the rover XYZ.
                        DposA = Qxx * NEQMat_l;
                        StartRoverPos.x += DposA[0, 0];
                        StartRoverPos.y += DposA[1, 0];
                        StartRoverPos.z += DposA[2, 0];


                        // The extra parameters are accumulated totals, matching the way fDtX and
                        // fDt2 are removed from the residuals on the next pass.
                        if (GloExFlag == 1)
                        {
                            fDtX += DposA[3, 0];
                            if (SolvModeUsed == StaticSloveMode.GloL1_FIXSolution)
                            {
                                fDt2 += DposA[3 + GloExFlag, 0];  //获取参数值
                            }

                        }

                        // The length of the XYZ correction is the convergence measure tested below
                        // against 0.002.
                        double PosRevis = Math.Sqrt(DposA[0, 0] * DposA[0, 0] + DposA[1, 0] * DposA[1, 0] + DposA[2, 0] * DposA[2, 0]);
                        // lᵀPl − lᵀPA·x gives the weighted residual sum of squares, divided by
                        // Opcount − 3. For example 0.003 − 0.001 over 100 redundant rows gives
                        // sqrt(0.00002) ≈ 0.0045.
                        double v_new = (NEQMat_l.Transpose() * DposA)[0, 0];
                        lastPostSigma0 = lastPostSigma0 - v_new;
                        lastPostSigma0 = Math.Sqrt(lastPostSigma0 / (Opcount - 3));

                        // Scaling the cofactor matrix by the posterior variance turns Qxx into the
                        // covariance that is copied into DXYZ.
                        Qxx = Qxx * (lastPostSigma0 * lastPostSigma0);
                        // The same reduction applied to the unweighted sums gives an RMS over the
                        // accepted rows, which becomes the normaliser for the next pass's weights.
                        LLrms = LLrms - (NEQMat_ll.Transpose() * DposA)[0, 0];
                        LLrms = Math.Sqrt(LLrms / Opcount);
                        postSigma0 = LLrms;


                        // Stopping needs iSearchTime > 0, so the first pass never ends the loop
                        // even when its correction is already small.
                        if (PosRevis < 0.002 && iSearchTime > 0)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {

                        // No result is stored and PosB is unchanged, but sresult keeps the
                        // statistics and residuals built on this pass.
                        return false;
                    }
                    #endregion
                }
                iSearchTime++;


            }





            // The baseline runs from PosA to the rover estimate left by the last pass that solved.
            sresult.DX = StartRoverPos.x - PosA.x;
            sresult.DY = StartRoverPos.y - PosA.y;
            sresult.DZ = StartRoverPos.z - PosA.z;

            #region ///计算基线在XYZ系坐标差的方差-协方差矩阵
            // The top-left 3×3 block of Qxx is the covariance of the rover XYZ, and therefore of
            // the baseline components.
            sresult.DXYZ = new Matrix(3, 3);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    sresult.DXYZ[i, j] = Qxx[i, j];
                }
            }
            Position.GeoPosition rbGeoPos = StartRoverPos.ConvertToGeoPosition();
            // Propagates the XYZ covariance into the local frame at the rover through R·D·Rᵀ with
            // the transform matrix for the rover's geodetic position.
            Algorithm.Matrix RDiffMatrix = Position.PositionTransform.GetXYZToxyHDiffMatrix(rbGeoPos);

            sresult.DxyH = RDiffMatrix * sresult.DXYZ * RDiffMatrix.Transpose();
            #endregion


            // StdPos is the square root of the covariance trace, and RalitiveError scales
            // StdPos/Linelength by a million; for example 0.005 over 10000 gives 0.5.
            sresult.StdPos = Math.Sqrt(sresult.DXYZ[0, 0] + sresult.DXYZ[1, 1] + sresult.DXYZ[2, 2]);
            sresult.Linelength = Math.Sqrt(sresult.DX * sresult.DX + sresult.DY * sresult.DY
                + sresult.DZ * sresult.DZ);
            sresult.RalitiveError = sresult.StdPos / sresult.Linelength * 1000000.0;

            // Propagates the diagonal variances into the length, each weighted by the squared
            // direction cosine (DX/L)², (DY/L)² and (DZ/L)²; off-diagonal terms are not used.
            sresult.StdLength = Math.Sqrt(sresult.DX * sresult.DX / sresult.Linelength / sresult.Linelength * sresult.DXYZ[0, 0] + sresult.DY * sresult.DY / sresult.Linelength / sresult.Linelength * sresult.DXYZ[1, 1] + sresult.DZ * sresult.DZ / sresult.Linelength / sresult.Linelength * sresult.DXYZ[2, 2]);
            Position.PlanePosition p1 = new Position.PlanePosition();
            Position.PlanePosition p2 = new Position.PlanePosition();
            Position.GeoPosition GeoPos_PosA = PosA.ConvertToGeoPosition();
            // Both ends are projected with the project's datum parameters. The height difference
            // of the projected points gives LineH and, by Pythagoras on the slant length,
            // Linelength_Hori.
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar,
                                         GeoPos_PosA.b, GeoPos_PosA.l, GeoPos_PosA.h, ref p1.n, ref p1.e, ref p1.u);
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar,
                                        rbGeoPos.b, rbGeoPos.l, rbGeoPos.h, ref p2.n, ref p2.e, ref p2.u);
            sresult.Linelength_Hori = Math.Sqrt(sresult.Linelength * sresult.Linelength - (p2.u - p1.u) * (p2.u - p1.u));
            sresult.LineH = p2.u - p1.u;

            // Degrees of freedom use three coordinate unknowns; FCB compares the posterior
            // variance with PhaseStd squared.
            sresult.nFree = Opcount - 3;
            sresult.FCB = lastPostSigma0 * lastPostSigma0 / (PhaseStd * PhaseStd);
            sresult.Rms = LLrms;

            // The result is recorded only on success; the failure paths above return before
            // reaching this point.
            Staticline.SolveResultManage.StaticResultList.Add(sresult);


            // Writes the solved rover back to PosB, so any later solve that uses PosB starts from
            // this baseline's end point.
            PosB.x = PosA.x + sresult.DX;
            PosB.y = PosA.y + sresult.DY;
            PosB.z = PosA.z + sresult.DZ;

            return true;
        }

        #endregion 固定解
    }

}
