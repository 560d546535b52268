using System;
using System.Collections.Generic;
using System.Linq;
using GPSData;
using Algorithm;
using Position;

namespace StaticBaselineSolve
{
    /// <summary>
    /// 静态解算算法类，维护模糊度扩展LS算法
    /// </summary>
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// 浮点解，GLonass条件下，维护模糊度扩展LS算法
        /// </summary>
        /// <param name="SolvModeUsed">用于计算</param>
        /// <returns>计算是否成功</returns>
        public bool iFloatSolveAD(PostProcess.StaticSloveMode SolvModeUsed)
        {
            // Combination coefficients for each system's phase, combined = A*L1 + B*L2: set 1 for
            // GPS, 2 for GLONASS, 3 for BDS, 4 for the BandType.GAL branch; any mode not matched
            // below leaves all of them zero.
            double A1 = 0, B1 = 0, A2 = 0, B2 = 0, A3 = 0, B3 = 0, A4 = 0, B4 = 0;

            // Despite its name this is the number of solve periods, and every per-period array
            // below is sized by it.
            int epochNum = SolvePeriodList.Count;

            // The result is appended to StaticResultList only when the method reaches its end, so
            // an early false return leaves that list unchanged.
            PostProcess.StaticSloveFloatResult FlsdlResult = new PostProcess.StaticSloveFloatResult();
            FlsdlResult.SolveMode = SolvModeUsed;

            // One float entry per AmbiguityList arc; once entries are removed at the stability
            // check the two lists no longer share indices, which is why each row later looks both
            // lists up separately.
            for (int i = 0; i < AmbiguityList.Count; i++)//赋初值
            {
                PostProcess.AmresultInfo AmFloat = new PostProcess.AmresultInfo();
                AmFloat.Prn = AmbiguityList[i].Prn;
                AmFloat.StartIndex = AmbiguityList[i].StartIndex;
                AmFloat.EndIndex = AmbiguityList[i].EndIndex;
                AmFloat.StartGpsTime = SdEpochList[AmFloat.StartIndex].EpochTime.Clone();
                AmFloat.EndGpsTime = SdEpochList[AmFloat.EndIndex].EpochTime.Clone();
                FlsdlResult.AmFloatList.Add(AmFloat);
            }

            // Only CoupleSolve uses this wide-lane fixed result; it is fetched here so that mode
            // can fail at once when it is absent.
            PostProcess.StaticSloveFixedResult FixedResult = Staticline.SolveResultManage.GetFixedResult(PostProcess.StaticSloveMode.WideLaneSolve);
            if (SolvModeUsed == PostProcess.StaticSloveMode.L1FloatSolve || SolvModeUsed == PostProcess.StaticSloveMode.L2FloatSolve) //L1,L3
            {
                A1 = 1; B1 = 0; A2 = 1; B2 = 0; A3 = 1; B3 = 0; A4 = 1; B4 = 0;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.NL2FloatSolve)//L2,L4
            {
                A1 = 0; B1 = 1; A2 = 0; B2 = 1; A3 = 0; B3 = 1; A4 = 0; B4 = 1;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.WideLaneSolve)////L5
            {
                A1 = 1; B1 = -1; A2 = 1; B2 = -1; A3 = 1; B3 = -1; A4 = 1; B4 = -1;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.WideLaneSolveII)////CMC
            {
                A1 = 1; B1 = 1; A2 = 1; B2 = 1; A3 = 1; B3 = 1; A4 = 1; B4 = 1;
            }
            else if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
            {
                // CoupleSolve removes the stored wide-lane integers from each row, so without them
                // it cannot proceed.
                if (FixedResult == null) { return false; }

                // GLONASS coefficients stay zero here because in this mode they are rebuilt per
                // satellite from its channel frequencies.
                A1 = 2.54572778016316; B1 = -1.983683984542722;
                A2 = 0; B2 = 0;
                A3 = 2.4871683136169254; B3 = -1.9232363106605321;
                A4 = 2.2606043275188257; B4 = -1.688113621199123;
            }

            // Scale factors for the float ambiguity (cita1) and the wide-lane fixed ambiguity
            // (cita2) in CoupleSolve; each system branch overwrites them before use.
            double cita1 = 0.5620437956204379, cita2 = 1.983683984542722;

            // LamNL and Coif2 start at zero because GLONASS values depend on each satellite's
            // channel and are computed inside the epoch loop.
            double LamWL = StaticSloveAd.GetCombinedWavelength(A1, B1, Constant.F1, Constant.F2);
            double LamNL = 0;
            double LamCMB2 = StaticSloveAd.GetCombinedWavelength(A3, B3, Constant.F1_CMP, Constant.F2_CMP);
            double LamCMB = StaticSloveAd.GetCombinedWavelength(A4, B4, Constant.F1, Constant.F5);

            double Coif1 = StaticSloveAd.GetCombinedIoef(A1, B1, Constant.F1, Constant.F2);
            double Coif2 = 0;
            double Coif3 = StaticSloveAd.GetCombinedIoef(A3, B3, Constant.F1_CMP, Constant.F2_CMP);
            double Coif4 = StaticSloveAd.GetCombinedIoef(A4, B4, Constant.F1, Constant.F5);

            // All passes update this working copy; PosB itself is written only after success, so a
            // false return leaves it unchanged.
            SpatialPosition Posb = PosB.Clone();
            // Reference sigma of the GPS combination, e.g. A1=1, B1=-1 gives
            // PhaseStd*LamWL*2*sqrt(2), about 2.83*PhaseStd*LamWL; it scales the quick-mode prior,
            // the GLONASS bias prior and the FCB ratio.
            double RefSigmaL1 = Staticline.SolveConfig.PhaseStd * LamWL * 2 * Math.Sqrt(A1 * A1 + B1 * B1);

            /////初值改正解Start
            Algorithm.Matrix DPosB = new Algorithm.Matrix(); int  prnAIndex = -1, prnGRefIndex = -1, prnEIndex = -1, prnGIndex = -1;
            // BestFactor divides each residual before robust weighting: 35 on the first pass, then
            // the previous pass's unweighted RMS.
            double BestFactor = 35, RmsCommom = 0, RmsL2 = 0;
            int RelatedNumC = 0, RelatedNum2 = 0, nLS = 0;
            /////初值改正解End

            for (int i = 0; i < FlsdlResult.AmFloatList.Count; i++)/////给初值
            {
                // NaN marks an ambiguity with no value yet; its first usable row rounds that row's
                // residual into an integer start value, and later passes add solved corrections.
                FlsdlResult.AmFloatList[i].NCombinCalued = double.NaN;
                FlsdlResult.AmFloatList[i].N2Calued = double.NaN;
            }

            double GloFreqBias = 0;
            int MaxIteration = 10; int numOfPara = 0;
            // Each pass rebuilds the normal equations from scratch around the current Posb,
            // ambiguities and GloFreqBias; passes that end in continue still use up one of the
            // ten.
            for (int itcount = 0; itcount < MaxIteration; itcount++)
            {
                // Counts ambiguities per period; an ambiguity belongs to the first period whose
                // index range fully contains its arc.
                int[] FdSdAmCountInp = new int[epochNum];//模糊度个数

                // Fails once every ambiguity has been removed by the observation-count check.
                if (FlsdlResult.AmFloatList.Count < 1) return false;
                for (int i = 0; i < FlsdlResult.AmFloatList.Count; i++)//获取该历元相关未知数
                {
                    // Per-ambiguity statistics are rebuilt on every pass, so after the loop they
                    // describe the last pass.
                    FlsdlResult.AmFloatList[i].CombinRms = 0;
                    FlsdlResult.AmFloatList[i].L2Rms = 0;
                    FlsdlResult.AmFloatList[i].RelatedCombinObsNum = 0; FlsdlResult.AmFloatList[i].RelatedL2ObsNum = 0;
                    FlsdlResult.AmFloatList[i].DeletedCombinObsNum = 0;
                    FlsdlResult.AmFloatList[i].DeletedL2ObsNum = 0;
                    for (int ij = 0; ij < SolvePeriodList.Count; ij++)
                    {
                        if (FlsdlResult.AmFloatList[i].StartIndex >= SolvePeriodList[ij].StartIndex && FlsdlResult.AmFloatList[i].EndIndex <= SolvePeriodList[ij].EndIndex)
                        {
                            FdSdAmCountInp[ij]++;
                            break;
                        }
                    }
                }

                // relatedGloFdcom counts GLONASS rows that fill the bias column; it decides below
                // whether that parameter is kept.
                relatedGloFdcom = relatedGloFd2 = 0;
                FlsdlResult.Reslist = new PostProcess.ResidualList();
                RelatedNumC = RelatedNum2 = 0;

                RmsL2 = 0;//余差
                RmsCommom = 0;

                //##长基线提高GLONASS解的LSQ方法Start
                numOfPara = 3 + GloExFlag;
                // Total unknowns across all periods, used for the degrees of freedom nLS after the
                // solve.
                int UnknownNum = numOfPara + FlsdlResult.AmFloatList.Count;

                int[] ZHDesignDimPeriod = new int[epochNum];
                int[] EPStart = new int[epochNum];

                Algorithm.Matrix[] NMatrix = new Algorithm.Matrix[epochNum];
                Algorithm.Matrix[] UMatrix = new Algorithm.Matrix[epochNum];
                Algorithm.Matrix[] VMatrix = new Algorithm.Matrix[epochNum];

                //计算每个时段的未知数大小，构建矩阵
                EPStart[0] = 0;
                // Each period's block has the 3 position unknowns, one more when GloExFlag is 1,
                // plus its own ambiguities. EPStart is the AmFloatList index of the period's first
                // ambiguity, so index minus EPStart gives the column within the block; e.g. counts
                // [4,3] give EPStart [0,4], and AmFloatList entry 5 lands in column numOfPara+1 of
                // period 1's block. This mapping needs each period's ambiguities to be contiguous
                // and in period order.
                for (int iPeriod = 0; iPeriod < epochNum; iPeriod++)
                {
                    numOfPara = 3 + GloExFlag;
                    int iDesignDim = numOfPara + FdSdAmCountInp[iPeriod];
                    NMatrix[iPeriod] = new Algorithm.Matrix(iDesignDim, iDesignDim);
                    UMatrix[iPeriod] = new Algorithm.Matrix(iDesignDim, 1);
                    VMatrix[iPeriod] = new Algorithm.Matrix(iDesignDim, 1);
                    ZHDesignDimPeriod[iPeriod] = iDesignDim;
                    if(iPeriod>0) EPStart[iPeriod] = EPStart[iPeriod - 1] + FdSdAmCountInp[iPeriod - 1];
                }

                // Epochs that fall in no period, or whose period has no reference satellite in any
                // system, add no rows.
                for (int i = 0; i < SdEpochList.Count; i++)//双差法
                {
                    int PeriodIndex = -1;
                    for (int ij = 0; ij < SolvePeriodList.Count; ij++)
                    {
                        if (i >= SolvePeriodList[ij].StartIndex && i <= SolvePeriodList[ij].EndIndex)
                        {
                            PeriodIndex = ij;
                            break;
                        }
                    }
                    if (PeriodIndex == -1)
                    {
                        continue;
                    }

                    if (SolvePeriodList[PeriodIndex].RefSate == -1 && SolvePeriodList[PeriodIndex].RefSateGlo == -1 && SolvePeriodList[PeriodIndex].RefSateCmp == -1)
                    {
                        continue;////没有参考卫星
                    }

                    // Each system is differenced against its own reference satellite, which is
                    // fixed for the whole period.
                    prnAIndex = SolvePeriodList[PeriodIndex].RefSate;
                    prnGRefIndex = SolvePeriodList[PeriodIndex].RefSateGlo;
                    prnEIndex = SolvePeriodList[PeriodIndex].RefSateCmp;

                    int DesignDim = ZHDesignDimPeriod[PeriodIndex];
                    int EpochStIndex = EPStart[PeriodIndex];

                    double[] Satpos1 = new double[3], Satpos2 = new double[3], Satpos3 = new double[3], Satpos4 = new double[3];
                    double SdfA = 0, SdfG = 0, SdfE = 0, SdfE2 = 0;
                    bool GPSflag = false, GLOflag = false, BDSflag = false, BDS2flag = false;

                    double[] SatposCur = new double[3];
                    double SdfCur = 0;
                    double LHS = 0;
                    double LamC2 = 0, AGloRef = 0, BGloRef = 0;

                    // For a reference seen in this epoch, GetPhaseModSdf gives its position and
                    // modelled single difference, and GetSdAntiCorrection, taking the AEle and
                    // BEle values at both stations, is subtracted; the flag lets that system's
                    // satellites form rows.
                    if (SdEpochList[i].prnForSolve.Contains(prnAIndex))
                    {
                        SdEpochList[i].GetPhaseModSdf(Coif1, prnAIndex, PosA, Posb, out Satpos1, out SdfA);
                        double anticollect = GetSdAntiCorrection(A1, B1, Constant.B1, Constant.B2, SdEpochList[i].AEle[prnAIndex], SdEpochList[i].BEle[prnAIndex]);
                        SdfA = SdfA - anticollect;
                        GPSflag = true;
                    }

                    if (SdEpochList[i].prnForSolve.Contains(prnGRefIndex))
                    {
                        // GLONASS values come from the reference satellite's channel; AGloRef and
                        // BGloRef keep the reference's coefficients because A2 and B2 are
                        // overwritten again for each GLONASS satellite.
                        double lam1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[prnGRefIndex]);
                        double lam2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[prnGRefIndex]);
                        if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                        {
                            // In CoupleSolve, A2 = f1²/(f1²−f2²) and B2 = −f1*f2/(f1²−f2²); e.g.
                            // f1=9, f2=7 gives 81/32 = 2.53125 and −63/32 = −1.96875.
                            A2 = lam1 * lam1 / (lam1 * lam1 - lam2 * lam2);
                            B2 = -lam1 * lam2 / (lam1 * lam1 - lam2 * lam2);
                        }
                        Coif2 = StaticSloveAd.GetCombinedIoef(A2, B2, lam1, lam2);
                        SdEpochList[i].GetPhaseModSdf(Coif2, prnGRefIndex, PosA, Posb, out Satpos2, out SdfG);

                        double anticollect = GetSdAntiCorrection(A2, B2, Constant.C / lam1, Constant.C / lam2, SdEpochList[i].AEle[prnGRefIndex], SdEpochList[i].BEle[prnGRefIndex]);
                        SdfG = SdfG - anticollect;
                        LamC2 = StaticSloveAd.GetCombinedWavelength(A2, B2, lam1, lam2);
                        GLOflag = true;
                        AGloRef = A2;
                        BGloRef = B2;
                    }

                    if (SdEpochList[i].prnForSolve.Contains(prnEIndex))
                    {
                        SdEpochList[i].GetPhaseModSdf(Coif3, prnEIndex, PosA, Posb, out Satpos3, out SdfE);
                        double anticollect = GetSdAntiCorrection(A3, B3, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prnEIndex], SdEpochList[i].BEle[prnEIndex]);
                        SdfE = SdfE - anticollect;
                        BDSflag = true;
                    }

                    if (SdEpochList[i].prnForSolve.Contains(prnGIndex))
                    {
                        SdEpochList[i].GetPhaseModSdf(Coif4, prnGIndex, PosA, Posb, out Satpos4, out SdfE2);
                        double anticollect = GetSdAntiCorrection(A4, B4, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[prnGIndex], SdEpochList[i].BEle[prnGIndex]);
                        SdfE2 = SdfE2 - anticollect;
                        BDS2flag = true;
                    }

                    // With no reference usable in this epoch, no satellite can be differenced.
                    if (GPSflag == false && GLOflag == false && BDSflag == false && BDS2flag == false) { continue; }

                    // Maps PRN to [AmFloatList index, AmFixedList index (CoupleSolve only,
                    // otherwise −1), AmbiguityList index]; the sorted keys fix the row order of
                    // AA.
                    SortedList<int, int[]> FdSolveEpoch = new SortedList<int, int[]>();
                    for (int s = 0; s < SdEpochList[i].prnForSolve.Count; s++)
                    {
                        int prnSat = SdEpochList[i].prnForSolve[s];
                        // Reference satellites are the differencing base and get no row of their
                        // own.
                        if (prnSat == prnAIndex || prnSat == prnGRefIndex || prnSat == prnEIndex || prnSat == prnGIndex) { continue; }

                        int kAmforSolveNum = -1, k2AmforSolveNum = -1, kAmbinityNum = -1;
                        for (int k = 0; k < FlsdlResult.AmFloatList.Count; k++)
                        {
                            // Takes the first float arc of this satellite that covers epoch i.
                            if (FlsdlResult.AmFloatList[k].Prn == prnSat && i >= FlsdlResult.AmFloatList[k].StartIndex && i <= FlsdlResult.AmFloatList[k].EndIndex)
                            {
                                kAmforSolveNum = k;
                                break;
                            }
                        }

                        if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                        {
                            k2AmforSolveNum = -1;
                            for (int k = 0; k < FixedResult.AmFixedList.Count; k++)
                            {
                                if (FixedResult.AmFixedList[k].Prn == prnSat && i >= FixedResult.AmFixedList[k].StartIndex && i <= FixedResult.AmFixedList[k].EndIndex)
                                {
                                    k2AmforSolveNum = k;
                                    break;
                                }
                            }
                        }

                        kAmbinityNum = -1;
                        for (int k = 0; k < AmbiguityList.Count; k++)
                        {
                            if (AmbiguityList[k].Prn == prnSat && i >= AmbiguityList[k].StartIndex && i <= AmbiguityList[k].EndIndex)
                            {
                                kAmbinityNum = k;
                                break;
                            }
                        }

                        // Without a current float ambiguity there is no column for this satellite,
                        // so it adds no row.
                        if (kAmforSolveNum == -1) continue;

                        if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve && k2AmforSolveNum == -1) continue;

                        // PRNs 36 to 66 need an AmbiguityList entry because the GLONASS branch
                        // reads RefSdAM1 and RefSdAM2 through index [2].
                        if (kAmbinityNum == -1 && prnSat > 35 && prnSat < 67) continue;

                        int[] fd ={ kAmforSolveNum, k2AmforSolveNum, kAmbinityNum };
                        FdSolveEpoch.Add(prnSat, fd);

                    }

                    // Rows of satellites whose system has no usable reference stay all zero in AA
                    // and ll, so they add nothing to the normal sums.
                    int RelatedNum = FdSolveEpoch.Keys.Count;

                    Algorithm.Matrix AA = new Matrix(RelatedNum, DesignDim), ll = new Matrix(RelatedNum, 1), QQ = new Matrix(RelatedNum, RelatedNum);
                    double Lam = 0;
                    double[] spos = new double[3];
                    for (int s = 0; s < RelatedNum; s++)
                    {
                        int prn = FdSolveEpoch.Keys[s];
                        int kBand = Constant.GetSatSys(prn);
                        // spos, the difference of satellite positions, fills the three position
                        // columns; LHS is this satellite's combined phase in metres minus its
                        // model, minus the same quantity for the GPS reference.
                        if (kBand == (int)BandType.GPS && GPSflag)
                        {
                            //##多模扩展模型GPS SdCom
                            SdEpochList[i].GetPhaseModSdf(Coif1, prn, PosA, Posb, out SatposCur, out SdfCur);
                            SdfCur = SdfCur - GetSdAntiCorrection(A1, B1, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);

                            spos[0] = SatposCur[0] - Satpos1[0]; spos[1] = SatposCur[1] - Satpos1[1]; spos[2] = SatposCur[2] - Satpos1[2];

                            LHS = LamWL * (A1 * SdEpochList[i].L1[prn] + B1 * SdEpochList[i].L2[prn]) - SdfCur - (LamWL * (A1 * SdEpochList[i].L1[prnAIndex] + B1 * SdEpochList[i].L2[prnAIndex]) - SdfA);

                            // First use: e.g. CoupleSolve with LHS=10, LamWL=0.2, cita1=0.5,
                            // cita2=2 and fixed N=3 gives round((10−2*3*0.2)/0.2/0.5) = 88; other
                            // modes round LHS/LamWL.
                            if (double.IsNaN(FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                                {
                                    cita1 = 0.5620437956204379;
                                    cita2 = 1.983683984542722;
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round((LHS - cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued * LamWL) / LamWL / cita1);
                                }
                                else
                                {
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round(LHS / LamWL);
                                }

                            }

                            //下面进行二次模糊度调整
                            if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                            {
                                cita1 = 0.5620437956204379;
                                cita2 = 1.983683984542722;
                                // Leaves only the residual; the example above gives 10 − (0.5*88 +
                                // 2*3)*0.2 = 0.
                                LHS = LHS - (cita1 * FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued + cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued) * LamWL;

                            }
                            else
                            {
                                // Outside CoupleSolve the whole combined ambiguity times the
                                // wavelength is removed.
                                LHS = LHS - FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued * LamWL;
                            }
                            Lam = LamWL;
                        }
                        else if (kBand == (int)BandType.GLO && GLOflag)
                        {
                            ////##多模扩展模型GLO SdCom
                            double GloFAm = Constant.GetGloL1Fre((int)SdEpochList[i].channel[prn]);
                            // GLONASS wavelength and coefficients are rebuilt for this satellite's
                            // channel, and in CoupleSolve so are A2 and B2.
                            double GloFAm2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[prn]);
                            if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                            {
                                A2 = GloFAm * GloFAm / (GloFAm * GloFAm - GloFAm2 * GloFAm2);
                                B2 = -GloFAm * GloFAm2 / (GloFAm * GloFAm - GloFAm2 * GloFAm2);
                            }
                            LamNL = StaticSloveAd.GetCombinedWavelength(A2, B2, GloFAm, GloFAm2);
                            Coif2 = StaticSloveAd.GetCombinedIoef(A2, B2, GloFAm, GloFAm2);
                            SdEpochList[i].GetPhaseModSdf(Coif2, prn, PosA, Posb, out SatposCur, out SdfCur);
                            SdfCur = SdfCur - GetSdAntiCorrection(A2, B2, Constant.C / GloFAm, Constant.C / GloFAm2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);

                            spos[0] = SatposCur[0] - Satpos2[0]; spos[1] = SatposCur[1] - Satpos2[1]; spos[2] = SatposCur[2] - Satpos2[2];

                            // Differences against the GLONASS reference, which has its own
                            // wavelength LamC2, then subtracts (LamNL − LamC2) times the reference
                            // coefficients applied to RefSdAM1 and RefSdAM2 of the matching
                            // AmbiguityList entry.
                            LHS = LamNL * (A2 * SdEpochList[i].L1[prn] + B2 * SdEpochList[i].L2[prn]) - SdfCur - (LamC2 * (AGloRef * SdEpochList[i].L1[prnGRefIndex] + BGloRef * SdEpochList[i].L2[prnGRefIndex]) - SdfG) - (LamNL - LamC2) * (AGloRef * AmbiguityList[FdSolveEpoch[prn][2]].RefSdAM1 + BGloRef * AmbiguityList[FdSolveEpoch[prn][2]].RefSdAM2);
                            if (double.IsNaN(FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                                {
                                    // In CoupleSolve the GLONASS scale factors are rebuilt per
                                    // satellite from its frequencies, not taken from fixed values.
                                    cita1 = GloFAm / (GloFAm + GloFAm2);
                                    cita2 = GloFAm * GloFAm2 / (GloFAm * GloFAm - GloFAm2 * GloFAm2);
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round((LHS - cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued * LamNL) / LamNL / cita1);
                                }
                                else
                                {
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round(LHS / LamNL);
                                }

                            }

                            //下面进行二次模糊度调整
                            if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                            {
                                cita1 = GloFAm / (GloFAm + GloFAm2);
                                cita2 = GloFAm * GloFAm2 / (GloFAm * GloFAm - GloFAm2 * GloFAm2);
                                LHS = LHS - (cita1 * FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued + cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued) * LamNL;

                            }
                            else
                            {
                                LHS = LHS - FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued * LamNL;
                            }
                            // Removes the current bias estimate using the same coefficient that
                            // fills bias column 3, so the solved correction and this term stay
                            // consistent.
                            LHS = LHS - GloFreqBias * ((Constant.C / LamNL - Constant.C / LamC2) / 1e6);
                            Lam = LamNL;
                        }
                        else if (kBand == (int)BandType.BDS && BDSflag)
                        {
                            //##多模扩展模型BDS SdCom
                            SdEpochList[i].GetPhaseModSdf(Coif3, prn, PosA, Posb, out SatposCur, out SdfCur);
                            SdfCur = SdfCur - GetSdAntiCorrection(A3, B3, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);

                            spos[0] = SatposCur[0] - Satpos3[0]; spos[1] = SatposCur[1] - Satpos3[1]; spos[2] = SatposCur[2] - Satpos3[2];

                            // Same pattern as GPS, using coefficient set 3, LamCMB2 and the BDS
                            // reference.
                            LHS = LamCMB2 * (A3 * SdEpochList[i].L1[prn] + B3 * SdEpochList[i].L2[prn]) - SdfCur - (LamCMB2 * (A3 * SdEpochList[i].L1[prnEIndex] + B3 * SdEpochList[i].L2[prnEIndex]) - SdfE);
                            if (double.IsNaN(FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                                {
                                    cita1 = 0.5639320029563932;
                                    cita2 = 1.9232363106605321;
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round((LHS - cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued * LamCMB2) / LamCMB2 / cita1);
                                }
                                else
                                {
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round(LHS / LamCMB2);
                                }

                            }
                            //下面进行二次模糊度调整
                            if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                            {
                                cita1 = 0.5639320029563932;
                                cita2 = 1.9232363106605321;
                                LHS = LHS - (cita1 * FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued + cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued) * LamCMB2;

                            }
                            else
                            {
                                LHS = LHS - FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued * LamCMB2;
                            }
                            Lam = LamCMB2;
                        }
                        else if (kBand == (int)BandType.GAL && BDS2flag)
                        {
                            //##多模扩展模型GAL SdCom
                            SdEpochList[i].GetPhaseModSdf(Coif4, prn, PosA, Posb, out SatposCur, out SdfCur);
                            SdfCur = SdfCur - GetSdAntiCorrection(A4, B4, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);

                            spos[0] = SatposCur[0] - Satpos4[0]; spos[1] = SatposCur[1] - Satpos4[1]; spos[2] = SatposCur[2] - Satpos4[2];

                            // Same pattern using coefficient set 4 and its reference satellite.
                            LHS = LamCMB * (A4 * SdEpochList[i].L1[prn] + B4 * SdEpochList[i].L2[prn]) - SdfCur - (LamCMB * (A4 * SdEpochList[i].L1[prnGIndex] + B4 * SdEpochList[i].L2[prnGIndex]) - SdfE2);
                            if (double.IsNaN(FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                                {
                                    cita1 = 0.5724907063197026;
                                    cita2 = 1.688113621199123;
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round((LHS - cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued * LamCMB2) / LamCMB2 / cita1);
                                }
                                else
                                {
                                    FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued = Math.Round(LHS / LamCMB2);
                                }

                            }
                            //下面进行二次模糊度调整
                            if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                            {
                                cita1 = 0.5639320029563932;
                                cita2 = 1.9232363106605321;
                                LHS = LHS - (cita1 * FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued + cita2 * FixedResult.AmFixedList[FdSolveEpoch[prn][1]].NCombinCalued) * LamCMB2;

                            }
                            else
                            {
                                LHS = LHS - FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].NCombinCalued * LamCMB2;
                            }
                            Lam = LamCMB;
                        }
                        else
                        {
                            // A satellite whose system has no usable reference in this epoch keeps
                            // an all-zero row.
                            continue;
                        }

                        // GLONASS rows get 0.6 of the weight. CalPxishu_Yang turns the scaled
                        // residual LHS/BestFactor into a robust factor that can be zero for large
                        // residuals.
                        double weight = 1;
                        if (kBand == (int)BandType.GLO) weight = 0.6;
                        double vtemp = LHS / BestFactor;
                        double diffErroTolerance = Staticline.SolveConfig.GrossErrorTolerance;
                        QQ[s, s] = weight * Constant.CalPxishu_Yang(vtemp, 3, diffErroTolerance);
                        // A zero weight counts as a deletion except on the last pass; there the
                        // row still enters the RMS sums, RelatedNumC and AA, but adds nothing to N
                        // or U.
                        if (QQ[s, s] == 0 && itcount < MaxIteration - 1)
                        {
                            RelatedNum2++;
                            FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].DeletedCombinObsNum++;
                        }
                        else
                        {
                            // RmsL2 gathers the unweighted and RmsCommom the weighted squared
                            // residuals; the solve later subtracts the explained parts from both.
                            RmsL2 = RmsL2 + LHS * LHS;
                            RmsCommom = RmsCommom + LHS * QQ[s, s] * LHS;

                            AA[s, 0] = spos[0];
                            AA[s, 1] = spos[1];
                            AA[s, 2] = spos[2];

                            // The bias column holds the frequency difference to the GLONASS
                            // reference divided by 1e6, only while that parameter is active.
                            if (GloExFlag == 1 && kBand == (int)BandType.GLO)
                            {
                                AA[s, 3] = (Constant.C / Lam - Constant.C / LamC2) / 1e6;
                                relatedGloFdcom++;
                            }

                            if (SolvModeUsed == PostProcess.StaticSloveMode.CoupleSolve)
                            {
                                // Column index is numOfPara plus the ambiguity's offset within its
                                // period block; CoupleSolve scales the coefficient by cita1
                                // because only that share of the term is estimated.
                                AA[s, numOfPara + FdSolveEpoch[prn][0] - EpochStIndex] = Lam * cita1;
                            }
                            else
                            {
                                AA[s, numOfPara + FdSolveEpoch[prn][0] - EpochStIndex] = Lam;
                            }

                            ll[s, 0] = LHS;

                            RelatedNumC++;
                            FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].RelatedCombinObsNum++;
                            FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].CombinRms = FlsdlResult.AmFloatList[FdSolveEpoch[prn][0]].CombinRms + LHS * LHS;
                            // Reslist was reset at the start of the pass, so it ends holding the
                            // last pass's residuals.
                            FlsdlResult.Reslist.AddResidual(FreType.Common, prn, SdEpochList[i].EpochTime, LHS);
                        }
                    }

                    // Adds this epoch's rows to its period: N += AᵀPA, U += AᵀPl, and the
                    // unweighted V += Aᵀl, which feeds RmsL2.
                    NMatrix[PeriodIndex] = NMatrix[PeriodIndex] + AA.Transpose() * QQ * AA;
                    UMatrix[PeriodIndex] = UMatrix[PeriodIndex] + AA.Transpose() * QQ * ll;
                    VMatrix[PeriodIndex] = VMatrix[PeriodIndex] + AA.Transpose() * ll;

                }


                //##长基线提高GLONASS解的LSQ方法End

                bool AmListStable = true;
                // Walks backwards so RemoveAt does not shift entries not yet checked; any removal
                // means the matrices were sized for the old count, so the pass is redone.
                for (int i = FlsdlResult.AmFloatList.Count - 1; i >= 0; i--)
                {
                    if (FlsdlResult.AmFloatList[i].RelatedCombinObsNum < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        FlsdlResult.AmFloatList.RemoveAt(i);
                        AmListStable = false;
                    }
                }

                // Turns each ambiguity's sum of squared residuals into an RMS over its rows; this
                // runs even when the pass is about to restart.
                for (int i = FlsdlResult.AmFloatList.Count - 1; i >= 0; i--)
                {
                    //##长基线提高GLONASS解的LSQ方法Start
                    FlsdlResult.AmFloatList[i].CombinRms = Math.Sqrt(FlsdlResult.AmFloatList[i].CombinRms / FlsdlResult.AmFloatList[i].RelatedCombinObsNum);
                    //##长基线提高GLONASS解的LSQ方法End
                }

                if (!AmListStable)
                {
                    continue;
                }

                // If no row used the GLONASS bias column, the parameter is dropped and the pass
                // redone with numOfPara = 3.
                if (GloExFlag == 1 && relatedGloFdcom == 0)
                {
                    GloExFlag = 0;
                    continue;
                }

                Algorithm.Matrix ResultC = new Algorithm.Matrix();
                Algorithm.Matrix Qxx = new Algorithm.Matrix();

                try
                {
                    // Quick mode adds a prior that pulls Posb toward ApxPosB, only to period 0's
                    // block. Its weight is the inverse of the 3×3 IniDPosB times RefSigmaL1, U
                    // gains that weight times (ApxPosB − Posb), and V gains the raw difference.
                    if (isQuickMode && ApxPosB != null)
                    {
                        if (IniDPosB != null)
                        {
                            if (IniDPosB.Columns == 3 && IniDPosB.Rows == 3)
                            {
                                Algorithm.Matrix CoeffInv = IniDPosB.InvertGaussJordan() * RefSigmaL1;
                                Algorithm.Matrix a1 = new Matrix(3, 1);
                                a1[0, 0] = ApxPosB.x - Posb.x;
                                a1[1, 0] = ApxPosB.y - Posb.y;
                                a1[2, 0] = ApxPosB.z - Posb.z;
                                Algorithm.Matrix a2 = CoeffInv * a1;
                                for (int v = 0; v < 3; v++)
                                {
                                    UMatrix[0][v, 0] = UMatrix[0][v, 0] + a2[v, 0];
                                    VMatrix[0][v, 0] = VMatrix[0][v, 0] + a1[v, 0];
                                    for (int y = 0; y < 3; y++)
                                    {
                                        NMatrix[0][v, y] = NMatrix[0][v, y] + CoeffInv[v, y];
                                    }
                                }
                            }
                        }
                    }

                    //#关键Start
                    if (GloExFlag == 1)
                    {
                        // Adds a prior pseudo-observation on the bias parameter to every period's
                        // block with weight RefSigmaL1/inisdfD; its value DN1 = 1e-6 − GloFreqBias
                        // pulls the total bias toward 1e-6, e.g. DN1 = 1e-6 while the bias is 0.
                        double DN1double = 1e-06;
                        double PriorWeight = RefSigmaL1 / inisdfD;
                        double DN1 = DN1double - GloFreqBias;
                        double a1_Frac = PriorWeight * DN1;
                        for (int i = 0; i < epochNum; i++)
                        {
                            UMatrix[i][3, 0] = UMatrix[i][3, 0] + a1_Frac;
                            VMatrix[i][3, 0] = VMatrix[i][3, 0] + DN1;
                            NMatrix[i][3, 3] = NMatrix[i][3, 3] + PriorWeight;
                        }
                    }
                    //#关键End
                    PostProcess.BLOCKLS BLS = new PostProcess.BLOCKLS();

                    // The first numOfPara entries of ResultC are the shared corrections and the
                    // rest follow AmFloatList order; Qxx receives the cofactor matrix in the same
                    // order.
                    ResultC = BLS.GetSubResult(NMatrix, UMatrix, ZHDesignDimPeriod, numOfPara, true, ref Qxx);

                    // Corrections are added to the working copy only; PosB changes after the loop.
                    Posb.x = Posb.x + ResultC[0, 0];
                    Posb.y = Posb.y + ResultC[1, 0];
                    Posb.z = Posb.z + ResultC[2, 0];

                    if (GloExFlag == 1)
                    {
                        GloFreqBias = GloFreqBias + ResultC[3, 0];
                    }

                    for (int i = 0; i < FlsdlResult.AmFloatList.Count; i++)
                    {
                        // Ambiguities become real-valued here, integer start plus solved
                        // correction.
                        FlsdlResult.AmFloatList[i].NCombinCalued = FlsdlResult.AmFloatList[i].NCombinCalued + ResultC[numOfPara + i, 0];
                        if (SolvModeUsed == PostProcess.StaticSloveMode.L2FloatSolve)
                        {
                            FlsdlResult.AmFloatList[i].N2Calued = FlsdlResult.AmFloatList[i].N2Calued + ResultC[numOfPara + GloExFlag + FlsdlResult.AmFloatList.Count + i, 0];
                        }
                    }

                    // Length of the position correction, compared with 0.005 below to decide
                    // convergence.
                    double a1_Dxi = ResultC[0, 0] * ResultC[0, 0] + ResultC[1, 0] * ResultC[1, 0] + ResultC[2, 0] * ResultC[2, 0];
                    a1_Dxi = Math.Sqrt(a1_Dxi);

                    // Weighted residual sum minus the part explained by the solve, divided by nLS;
                    // e.g. 120 rows and 13 unknowns give nLS = 107. Magnitudes below 1e-7 are set
                    // to zero before the square root.
                    RmsCommom -= BLS.GetRMS(UMatrix);
                    nLS = RelatedNumC - UnknownNum;
                    if (Math.Abs(RmsCommom) < 1e-7) RmsCommom = 0;
                    RmsCommom = Math.Sqrt(RmsCommom / nLS); 
                    // Cofactors scaled by the squared unit-weight error give the covariance; its
                    // position and ambiguity blocks are copied into the result.
                    DPosB = Qxx * RmsCommom * RmsCommom;

                    //#关键Start
                    RmsL2 -= BLS.GetRMS(VMatrix);
                    // Unweighted RMS over all rows kept; it becomes BestFactor, which rescales
                    // residuals for robust weighting on the next pass.
                    RmsL2 = Math.Sqrt(RmsL2 / RelatedNumC);
                    BestFactor = RmsL2;
                    //#关键End

                    if (a1_Dxi < 0.005)
                    {
                        // Converged; without this break the loop stops after ten passes with the
                        // last solved values.
                        break;
                    }

                }
                catch
                {
                    // Any exception during the solve fails the call before PosB or
                    // StaticResultList change.
                    return false;
                }

            }

            // Baseline vector from station A to the solved B position.
            FlsdlResult.DX = Posb.x - PosA.x;
            FlsdlResult.DY = Posb.y - PosA.y;
            FlsdlResult.DZ = Posb.z - PosA.z;

            // Position block of the covariance matrix, in X, Y, Z.
            FlsdlResult.DXYZ = new Matrix(3, 3);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    FlsdlResult.DXYZ[i, j] = DPosB[i, j];
                }
            }

            GeoPosition b2 = Posb.ConvertToGeoPosition();
            Algorithm.Matrix coeff = PositionTransform.GetXYZToxyHDiffMatrix(b2);

            // Propagates the XYZ covariance into the local frame with the matrix from
            // GetXYZToxyHDiffMatrix at B's geodetic position, as C·D·Cᵀ.
            FlsdlResult.DxyH = coeff * FlsdlResult.DXYZ * coeff.Transpose();
            // Square root of the trace, so it combines the three coordinate variances.
            FlsdlResult.StdPos = Math.Sqrt(FlsdlResult.DXYZ[0, 0] + FlsdlResult.DXYZ[1, 1] + FlsdlResult.DXYZ[2, 2]);

            FlsdlResult.Linelength = Math.Sqrt(FlsdlResult.DX * FlsdlResult.DX + FlsdlResult.DY * FlsdlResult.DY + FlsdlResult.DZ * FlsdlResult.DZ);
            // Parts per million, e.g. StdPos 0.01 on a 10000 baseline gives 1.
            FlsdlResult.RalitiveError = FlsdlResult.StdPos / FlsdlResult.Linelength * 1000000;
            // Propagates only the diagonal variances through the squared direction cosines of the
            // baseline.
            FlsdlResult.StdLength = Math.Sqrt((FlsdlResult.DX * FlsdlResult.DX) / FlsdlResult.Linelength / FlsdlResult.Linelength * FlsdlResult.DXYZ[0, 0] + (FlsdlResult.DY * FlsdlResult.DY) / FlsdlResult.Linelength / FlsdlResult.Linelength * FlsdlResult.DXYZ[1, 1] + (FlsdlResult.DZ * FlsdlResult.DZ) / FlsdlResult.Linelength / FlsdlResult.Linelength * FlsdlResult.DXYZ[2, 2]);

            PlanePosition aP1 = new PlanePosition();
            PlanePosition aP2 = new PlanePosition();
            GeoPosition g1 = PosA.ConvertToGeoPosition();
            // Both ends go through BLHtoxyh with the project's datum settings; only the height
            // difference of the results is used below.
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, g1.b, g1.l, g1.h, ref aP1.n, ref aP1.e, ref aP1.u);
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, b2.b, b2.l, b2.h, ref aP2.n, ref aP2.e, ref aP2.u);
            // Horizontal length from total length and height difference, e.g. length 5 and height
            // difference 3 give 4.
            FlsdlResult.Linelength_Hori = Math.Sqrt(FlsdlResult.Linelength * FlsdlResult.Linelength - (aP2.u - aP1.u) * (aP2.u - aP1.u));////线长
            FlsdlResult.LineH = (aP2.u - aP1.u);

            // Ambiguity covariance block, starting after the numOfPara shared parameters and in
            // AmFloatList order.
            int num = FlsdlResult.AmFloatList.Count;
            FlsdlResult.DAm = new Matrix(num, num);
            for (int i = 0; i < num; i++)
            {
                for (int j = 0; j < num; j++)
                {
                    FlsdlResult.DAm[i, j] = DPosB[numOfPara + i, numOfPara + j];
                }
            }
            FlsdlResult.nFree = nLS;
            // Squared ratio of unit-weight error to reference sigma, e.g. 0.02 against 0.01 gives
            // 4.
            FlsdlResult.FCB = RmsCommom * RmsCommom / (RefSigmaL1 * RefSigmaL1);
            FlsdlResult.Rms = RmsL2;
            Staticline.SolveResultManage.StaticResultList.Add(FlsdlResult);
            // Moves PosB to the solved position, so later solves start from it.
            PosB.x = PosA.x + FlsdlResult.DX;
            PosB.y = PosA.y + FlsdlResult.DY;
            PosB.z = PosA.z + FlsdlResult.DZ;

            return true;
        }

    }
}
