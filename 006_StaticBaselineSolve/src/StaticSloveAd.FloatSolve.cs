/*
 * Estimates a float baseline from PosA to a working copy of PosB by iterated weighted least
 * squares over double-differenced carrier-phase observations. The unknowns are the three
 * coordinates of B plus one real-valued ambiguity per entry of AmbiguityList, or two per entry in
 * Iono_Free_Fixed mode, which adds a second block of equations. The solve mode sets the
 * phase-combination coefficients. Each epoch takes its reference satellites from SolvePeriodList
 * and contributes one residual row per other satellite, weighted through Constant.CalPxishu_Yang.
 * After at most ten passes, the method appends the coordinate differences, covariances, projected
 * lengths and variance ratio to SolveResultManage.StaticResultList and moves PosB. Wide_lane_Fixed
 * mode needs an L5_Fixed result to exist already.
 */
using System;
using System.Collections.Generic;

using Algorithm;
using Position;
using QUADATIA.CoordLib;
using GPSData;
using PostProcess;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        /// <summary>
        /// Returns false when Wide_lane_Fixed has no L5_Fixed result, when every ambiguity has been
        /// dropped, or when anything in the solve step throws. On those paths nothing is appended
        /// and PosB is left unchanged. On success PosB ends at PosA plus the estimated difference.
        /// </summary>
        public bool iFloatSolve(StaticSloveMode SolvModeUsed)
        {
            // Coefficient pairs (L1, L2) that combine the two phases into one observable. F is
            // used for PRNs below 35, S for the Glo group (PRN 36–66) and B for the Cmp group (PRN
            // above 67). A mode not listed below leaves all six at zero.
            double FL1c=0, FL2c=0, SL1c=0, SL2c=0,BL1c=0,BL2c=0;
            // Float list entries are copied from AmbiguityList, so each one keeps that entry's PRN
            // and epoch span. The entries are later matched again by PRN and epoch range, not by
            // position, so removals stay consistent.
            StaticSloveFloatResult sFloatResult = new StaticSloveFloatResult();
            sFloatResult.SolveMode = SolvModeUsed;
            for (int k = 0; k < this.AmbiguityList.Count; k++)
            {
                AmresultInfo OneInfo = new AmresultInfo();
                OneInfo.Prn = this.AmbiguityList[k].Prn;
                OneInfo.StartIndex = this.AmbiguityList[k].StartIndex;
                OneInfo.EndIndex = this.AmbiguityList[k].EndIndex;
                // StartIndex and EndIndex must be valid indices into SdEpochList. The times are
                // cloned so that the result does not share epoch objects with the epoch list.
                OneInfo.StartGpsTime = this.SdEpochList[OneInfo.StartIndex].EpochTime.Clone();
                OneInfo.EndGpsTime = this.SdEpochList[OneInfo.EndIndex].EpochTime.Clone();
                sFloatResult.AmFloatList.Add(OneInfo);
            }

            // Fetched for every mode but read only in Wide_lane_Fixed. In that mode its integer
            // ambiguities enter each wide-lane equation as known terms.
            StaticSloveFixedResult FixedResult = (StaticSloveFixedResult)this.Staticline.SolveResultManage.GetFixedResult(StaticSloveMode.L5_Fixed);

            if (SolvModeUsed == StaticSloveMode.Iono_Free_Float || SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
            {
                // The pair (1, 0) makes each group use the L1 phase alone.
                FL1c = 1;
                FL2c = 0;
                SL1c = 1;
                SL2c = 0;
                BL1c = 1;
                BL2c = 0;
            }
            else if (SolvModeUsed == StaticSloveMode.L2_Fixed)
            {
                // The pair (0, 1) makes each group use the L2 phase alone.
                FL1c = 0;
                FL2c = 1;
                SL1c = 0;
                SL2c = 1;
                BL1c = 0;
                BL2c = 1;
            }
            else if (SolvModeUsed == StaticSloveMode.L5_Fixed)//宽巷按照L5测相处理
            {
                // Difference of the two phases (L1 − L2) for every group.
                FL1c = 1;
                FL2c = -1;
                SL1c = 1;
                SL2c = -1;
                BL1c = 1;
                BL2c = -1;
            }
            else if (SolvModeUsed == StaticSloveMode.L1L2_Fixed)//窄巷按照L1+L2测相处理
            {
                // Sum of the two phases (L1 + L2) for every group.
                FL1c = 1;
                FL2c = 1;
                SL1c = 1;
                SL2c = 1;
                BL1c = 1;
                BL2c = 1;
            }
            else if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
            {
                if (FixedResult == null)
                {
                    // Without the fixed L5_Fixed ambiguities the wide-lane equations cannot be
                    // formed, so the solve gives up before allocating anything.
                    return false;
                }

                FL1c = 2.5457277801631599;
                FL2c = -1.9836839845427220;

                // The Glo pair starts at zero here. It is computed per channel from f1²/(f1²−f2²)
                // and −f1·f2/(f1²−f2²) once the actual frequencies are known.
                SL1c = 0;
                SL2c = 0;

                BL1c =  2.4871683136169254;
                BL2c = -1.9232363106605322;
            }
            // Split factors for the wide-lane equation: Rn2 scales the unknown ambiguity and Pn2
            // scales the fixed L5_Fixed ambiguity. Each group branch below resets both in
            // wide-lane mode, and the Glo branch derives them from its channel frequencies.
            double Rn2 = 0.56204379562043794;
            double Pn2 = 1.9836839845427220;

            // Combined wavelength and combined ionospheric coefficient of the PRN-below-35 and Cmp
            // groups, from the mode's coefficient pairs. The Glo values depend on the channel and
            // are recomputed per satellite.
            double WLf1c = GetCombinedWavelength(FL1c, FL2c, Constant.F1, Constant.F2);

            double WLs2c = 0;
            double WLy3c = GetCombinedWavelength(BL1c, BL2c, Constant.F1_CMP, Constant.F2_CMP);

            double f1c = GetCombinedIoef(FL1c, FL2c, Constant.F1, Constant.F2);
            double s2c = 0;
            double f3c = GetCombinedIoef(BL1c, BL2c, Constant.F1_CMP, Constant.F2_CMP);
            Position.SpatialPosition mPosB = this.PosB.Clone();
            // Standard deviation of one double-differenced combined observation. It is scaled by
            // the combined wavelength, by 2 for double differencing and by the norm of the
            // coefficient pair. For example, in L1L2_Fixed mode the factor is 2·√2 ≈ 2.83 times
            // PhaseStd times WLf1c. It feeds the quick-mode prior weight and the final variance
            // ratio.
            double StdPhase = Staticline.SolveConfig.PhaseStd * WLf1c * 2 * System.Math.Sqrt(FL1c * FL1c + FL2c * FL2c);

            // Holds N⁻¹·σ0² from the latest solve. The final result copies its coordinate and
            // ambiguity blocks.
            Matrix countDXYZR = new Matrix();//采用常数和整周模糊度的协因数矩阵

            // Reference PRN of each group for the current epoch, or −1 when the period has none.
            int NRPrn = -1;
            int NRPrnGlo = -1;
            int NRPrnCmp = -1;

            // Scale that turns each residual into a normalized value for the weighting function.
            // The first pass uses 35. Every later pass uses the rms of the previous solve, so
            // rejection tightens as the fit improves.
            double doubleMaxError = 35;
            double FL1_rms = 0;
            double SumPVV = 0;

            // AMds1 counts accepted rows, f1 counts rejected rows, and nFree is redundancy
            // (accepted rows minus unknowns).
            int AMds1 = 0;//有效观测值个数
            int f1 = 0;
            int nFree = 0;

            for (int i = 0; i < sFloatResult.AmFloatList.Count; i++)
            {
                // NaN means "not yet initialized". On first use each ambiguity is seeded with a
                // rounded integer from its residual. Later passes find a number there and keep
                // refining it.
                sFloatResult.AmFloatList[i].NCombinCalued = double.NaN;
                sFloatResult.AmFloatList[i].N2Calued = double.NaN;
            }

            // t is the threshold passed to CalPxishu_Yang. r caps the number of passes at 10.
            double t = 3.0;//阈值
            double r = 10;

            #region 最小二乘计算
            for (int iii = 0; iii < r; iii++)
            {
                // Dropping ambiguities can empty the list. With no unknown ambiguities left, the
                // solve stops.
                if (sFloatResult.AmFloatList.Count < 1)
                {
                    return false;
                }
                // Per-ambiguity statistics are rebuilt from scratch on every pass, because
                // weights, rejections and the ambiguity set all change between passes.
                for (int i = 0; i < sFloatResult.AmFloatList.Count; i++)
                {
                    sFloatResult.AmFloatList[i].CombinRms = 0;
                    sFloatResult.AmFloatList[i].L2Rms = 0;
                    sFloatResult.AmFloatList[i].RelatedCombinObsNum = 0;
                    sFloatResult.AmFloatList[i].RelatedL2ObsNum = 0;
                    sFloatResult.AmFloatList[i].DeletedCombinObsNum = 0;
                    sFloatResult.AmFloatList[i].DeletedL2ObsNum = 0;
                }
                sFloatResult.Reslist = new ResidualList();

                AMds1 = 0;
                f1 = 0;

                FL1_rms = 0;
                SumPVV = 0;

                #region 设置方程表达式的大小，分配内存
                // Unknown vector layout: columns 0–2 are the coordinate corrections of B, then one
                // combined ambiguity per float entry. Iono_Free_Fixed adds a second block of L2
                // ambiguities. For example, 8 entries give RN = 11, or 19 in Iono_Free_Fixed.
                int RN = 3 + sFloatResult.AmFloatList.Count;
                if (SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
                {
                    RN = 3 + sFloatResult.AmFloatList.Count * 2;
                }

                // Normal matrix Aᵀ·P·A, right-hand side Aᵀ·P·l, and the unweighted Aᵀ·l used only
                // to reduce the rms after the solve. All three are summed over epochs.
                Matrix m_FDXYZ = new Matrix(RN, RN);
                Matrix m_FL = new Matrix(RN, 1);
                Matrix m_FAm = new Matrix(RN, 1);
                #endregion

                #region 按历元逐次计算
                for (int i = 0; i < this.SdEpochList.Count; i++)
                {
                    int j = -1;
                    // The first period whose index span contains epoch i supplies the reference
                    // satellites. Epochs covered by no period, or whose period has no reference in
                    // any group, add no equations.
                    for (int k = 0; k < this.SolvePeriodList.Count; k++)  //按照参考星划分历元
                    {
                        if (i >= this.SolvePeriodList[k].StartIndex && i <= this.SolvePeriodList[k].EndIndex)
                        {
                            j = k;
                            break;
                        }
                    }

                    if (j == -1)
                    {
                        continue;
                    }
                    if (this.SolvePeriodList[j].RefSate == -1
                        && this.SolvePeriodList[j].RefSateGlo == -1
                        && this.SolvePeriodList[j].RefSateCmp == -1)
                    {
                        continue;
                    }

                    NRPrn = this.SolvePeriodList[j].RefSate;
                    NRPrnGlo = this.SolvePeriodList[j].RefSateGlo;
                    NRPrnCmp = this.SolvePeriodList[j].RefSateCmp;

                    double[] FSdEM = new double[3];
                    double FSdA1 = 0;

                    double[] SSdEM = new double[3];
                    double SSdA1 = 0;

                    double[] BSdEM = new double[3];
                    double BSdA1 = 0;

                    bool SdSatisfied = false;
                    bool SdSatisfiedGlo = false;
                    bool SdSatisfiedCmp = false;

                    double[] CurSdEM = new double[3];
                    double CurSdA1 = 0;
                    double RefWaveGlo = 0;
                    double RefSL1cGlo = 0;
                    double RefSL2cGlo = 0;

                    // Reference-satellite terms for each group. GetPhaseModSdf returns the
                    // single-difference direction partials and the modelled value for that
                    // coefficient, and GetSdAntiCorrection's value is subtracted from the model. A
                    // group whose reference is not observed this epoch keeps its flag false, and
                    // all of its satellites are skipped below.
                    if (this.SdEpochList[i].prnForSolve.Contains(NRPrn))
                    {
                        this.SdEpochList[i].GetPhaseModSdf(f1c, NRPrn, this.PosA, mPosB, out FSdEM, out FSdA1);
                        double sAntiCorrectionF = this.GetSdAntiCorrection(FL1c, FL2c,
                             Constant.B1,
                             Constant.B2,
                             this.SdEpochList[i].AEle[NRPrn],
                             this.SdEpochList[i].BEle[NRPrn]);

                        FSdA1 = FSdA1 - sAntiCorrectionF;

                        SdSatisfied = true;
                    }
                    if (this.SdEpochList[i].prnForSolve.Contains(NRPrnGlo))
                    {
                        double SL1cChanel = Constant.GetGloL1Fre((int)this.SdEpochList[i].channel[NRPrnGlo]);
                        double SL2cChanel = Constant.GetGloL2Fre((int)this.SdEpochList[i].channel[NRPrnGlo]);

                        // In wide-lane mode SL1c and SL2c are recomputed from the reference
                        // satellite's own channel frequencies. RefSL1cGlo and RefSL2cGlo keep this
                        // reference pair, because the per-satellite loop overwrites SL1c and SL2c
                        // with each satellite's channel pair.
                        if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                        {
                            SL1c = SL1cChanel * SL1cChanel / (SL1cChanel * SL1cChanel - SL2cChanel * SL2cChanel);
                            SL2c = -SL1cChanel * SL2cChanel / (SL1cChanel * SL1cChanel - SL2cChanel * SL2cChanel);
                        }

                        s2c = GetCombinedIoef(SL1c, SL2c, SL1cChanel, SL2cChanel);
                        this.SdEpochList[i].GetPhaseModSdf(s2c, NRPrnGlo, this.PosA, mPosB, out SSdEM, out SSdA1);

                        // For the Glo group, C divided by each channel frequency is passed where
                        // the other groups pass Constant.B1 and B2 or B1_CMP and B2_CMP. This
                        // shows those constants are the wavelengths.
                        double sAntiCorrectionS = this.GetSdAntiCorrection(SL1c, SL2c,
                            Constant.C / SL1cChanel,
                            Constant.C / SL2cChanel,
                            this.SdEpochList[i].AEle[NRPrnGlo],
                            this.SdEpochList[i].BEle[NRPrnGlo]);
                        SSdA1 = SSdA1 - sAntiCorrectionS;

                        RefWaveGlo = GetCombinedWavelength(SL1c, SL2c, SL1cChanel, SL2cChanel);

                        SdSatisfiedGlo = true;
                        RefSL1cGlo = SL1c;
                        RefSL2cGlo = SL2c;
                    }
                    if (this.SdEpochList[i].prnForSolve.Contains(NRPrnCmp))
                    {
                        this.SdEpochList[i].GetPhaseModSdf(f3c, NRPrnCmp, this.PosA, mPosB, out BSdEM, out BSdA1);
                        double sAntiCorrectionB = this.GetSdAntiCorrection(BL1c, BL2c,
                             Constant.B1_CMP,
                             Constant.B2_CMP,
                             this.SdEpochList[i].AEle[NRPrnCmp],
                             this.SdEpochList[i].BEle[NRPrnCmp]);
                        BSdA1 = BSdA1 - sAntiCorrectionB;

                        SdSatisfiedCmp = true;
                    }

                    if (!SdSatisfied && !SdSatisfiedGlo && !SdSatisfiedCmp)
                    {
                        continue;
                    }

                    // Maps each usable non-reference PRN to its indices: float-list entry,
                    // L5_Fixed entry (wide-lane only, otherwise −1) and AmbiguityList entry.
                    // SortedList keeps the keys in ascending PRN order, which fixes the row order
                    // of this epoch's equations and of the L2 block that reuses it.
                    System.Collections.Generic.SortedList<int, int[]> PrnToReference = new System.Collections.Generic.SortedList<int, int[]>();

                    for (int k = 0; k < this.SdEpochList[i].prnForSolve.Count; k++)
                    {
                        int prnTemp = this.SdEpochList[i].prnForSolve[k];

                        // Reference satellites are the other end of every double difference, so
                        // they get no row of their own.
                        if (prnTemp == NRPrn || prnTemp == NRPrnGlo)
                        {
                            continue;
                        }
                        if (prnTemp == NRPrnCmp)
                        {
                            continue;
                        }
                        int j1 = -1;
                        int j2 = -1;
                        int j3 = -1;
                        // A satellite is used only if some float ambiguity covers this PRN at
                        // epoch i. An ambiguity removed for too few observations therefore removes
                        // its satellite's rows on the next pass.
                        for (int k1 = 0; k1 < sFloatResult.AmFloatList.Count; k1++)
                        {
                            if (sFloatResult.AmFloatList[k1].Prn == prnTemp && i >= sFloatResult.AmFloatList[k1].StartIndex && i <= sFloatResult.AmFloatList[k1].EndIndex)
                            {
                                j1 = k1;
                                break;
                            }
                        }
                        if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                        {
                            for (int k1 = 0; k1 < FixedResult.AmFixedList.Count; k1++)
                            {
                                if (FixedResult.AmFixedList[k1].Prn == prnTemp && i >= FixedResult.AmFixedList[k1].StartIndex && i <= FixedResult.AmFixedList[k1].EndIndex)
                                {
                                    j2 = k1;
                                    break;
                                }
                            }
                        }
                        for (int k1 = 0; k1 < this.AmbiguityList.Count; k1++)
                        {
                            if (this.AmbiguityList[k1].Prn == prnTemp && i >= this.AmbiguityList[k1].StartIndex && i <= this.AmbiguityList[k1].EndIndex)
                            {
                                j3 = k1;
                                break;
                            }
                        }

                        if (j1 == -1)
                        {
                            continue;
                        }
                        if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                        {
                            if (j2 == -1)
                            {
                                continue;
                            }
                        }
                        // Only the Glo branch reads AmbiguityList's RefSdAM1 and RefSdAM2 through
                        // the third index, so only PRNs 36–66 need it.
                        if (j3 == -1)
                        {
                            if (prnTemp > 35 && prnTemp < 67)
                            {
                                continue;
                            }
                        }
                        int[] Reference = new int[] { j1, j2, j3 };
                        PrnToReference.Add(prnTemp, Reference);
                    }
                    // One row per mapped PRN. A row whose group has no reference, whose PRN is
                    // exactly 35 or 67, or whose observation is rejected stays all zero with zero
                    // weight, so it adds nothing to the normals.
                    int ObsNum = PrnToReference.Keys.Count;

                    Matrix m_BIGdxyz = new Matrix(ObsNum, RN);//误差方程系数，前三列DX,DY,DZ；后n列为模糊度的系数，ObsNum个观测数据
                    Matrix m_BIGdLx = new Matrix(ObsNum, 1); //BIGdL为误差方程的常数项
                    Matrix m_P = new Matrix(ObsNum, ObsNum);//观测值的权
                    double sW = 0;//权
                    double[] sEM1 = new double[3];
                    for (int k = 0; k < ObsNum; k++)
                    {
                        int svPrn = PrnToReference.Keys[k];
                        double CurrentSdA1 = 0;

                        // A PRN below 35 forms its double difference against NRPrn using the F
                        // coefficients. sEM1 is the difference of direction partials between the
                        // satellite and the reference, and it becomes the row's coordinate
                        // coefficients.
                        if ((svPrn) < 35 && SdSatisfied)
                        {
                            this.SdEpochList[i].GetPhaseModSdf(f1c, svPrn, this.PosA, mPosB, out CurSdEM, out CurSdA1);
                            double sAntiCorrectionF = this.GetSdAntiCorrection(FL1c, FL2c,
                                  Constant.B1,
                                  Constant.B2,
                                  this.SdEpochList[i].AEle[svPrn],
                                  this.SdEpochList[i].BEle[svPrn]);
                            CurSdA1 = CurSdA1 - sAntiCorrectionF;

                            sEM1[0] = CurSdEM[0] - FSdEM[0];
                            sEM1[1] = CurSdEM[1] - FSdEM[1];
                            sEM1[2] = CurSdEM[2] - FSdEM[2];

                            // Observed minus modelled combined phase in length units (wavelength
                            // times the combined cycles), satellite minus reference. This gives
                            // the double-differenced residual before the ambiguity is removed.
                            CurrentSdA1 = WLf1c * (FL1c * this.SdEpochList[i].L1[svPrn] + FL2c * this.SdEpochList[i].L2[svPrn]) - CurSdA1
                                        - (WLf1c * (FL1c * this.SdEpochList[i].L1[NRPrn] + FL2c * this.SdEpochList[i].L2[NRPrn]) - FSdA1);

                            // Seeding on first use. In wide-lane mode the known L5_Fixed ambiguity
                            // term Pn2·N5·λ is removed first, and the remainder is divided by
                            // λ·Rn2. Otherwise the seed is simply residual / λ, rounded.
                            if (double.IsNaN(sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                                {
                                    Rn2 = 0.56204379562043794;
                                    Pn2 = 1.9836839845427220;
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued = System.Math.Round((CurrentSdA1 - Pn2 * FixedResult.AmFixedList[PrnToReference[svPrn][1]].NCombinCalued * WLf1c)
                                        / WLf1c / Rn2);
                                }
                                else
                                {
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued = System.Math.Round(CurrentSdA1 / WLf1c);
                                }

                            }
                            //更新值
                            if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                            {
                                // Removes the current ambiguity estimate so that the least squares
                                // solves for a correction to it. In wide-lane mode the model is
                                // (Rn2·N + Pn2·N5)·λ. Otherwise it is N·λ.
                                Rn2 = 0.56204379562043794;
                                Pn2 = 1.9836839845427220;
                                CurrentSdA1 = CurrentSdA1 - (Rn2 * sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued + Pn2 * FixedResult.AmFixedList[PrnToReference[svPrn][1]].NCombinCalued) * WLf1c;
                            }
                            else
                            {
                                CurrentSdA1 = CurrentSdA1 - sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued * WLf1c;
                            }
                            // Wavelength of this row's combination, used as the ambiguity column's
                            // coefficient.
                            sW = WLf1c;

                        }
                        else if ((svPrn) > 35 && (svPrn) < 67 && SdSatisfiedGlo)
                        {
                            // A Glo satellite has its own channel frequencies. Its wavelength
                            // WLs2c and ionospheric coefficient s2c are therefore computed per
                            // satellite rather than taken from the shared values.
                            double FL1cChanel = Constant.GetGloL1Fre((int)this.SdEpochList[i].channel[svPrn]);
                            double FL2cChanel = Constant.GetGloL2Fre((int)this.SdEpochList[i].channel[svPrn]);
                            if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                            {
                                SL1c = FL1cChanel * FL1cChanel / (FL1cChanel * FL1cChanel - FL2cChanel * FL2cChanel);
                                SL2c = -FL1cChanel * FL2cChanel / (FL1cChanel * FL1cChanel - FL2cChanel * FL2cChanel);
                            }

                            WLs2c = GetCombinedWavelength(SL1c, SL2c, FL1cChanel, FL2cChanel);

                            s2c = GetCombinedIoef(SL1c, SL2c, FL1cChanel, FL2cChanel);
                            this.SdEpochList[i].GetPhaseModSdf(s2c, svPrn, this.PosA, mPosB, out CurSdEM, out CurSdA1);

                            double sAntiCorrectionS = this.GetSdAntiCorrection(SL1c, SL2c,
                                  Constant.C / FL1cChanel,
                                  Constant.C / FL2cChanel,
                                  this.SdEpochList[i].AEle[svPrn],
                                  this.SdEpochList[i].BEle[svPrn]);
                            CurSdA1 = CurSdA1 - sAntiCorrectionS;

                            sEM1[0] = CurSdEM[0] - SSdEM[0];
                            sEM1[1] = CurSdEM[1] - SSdEM[1];
                            sEM1[2] = CurSdEM[2] - SSdEM[2];

                            // Because the satellite and the reference wavelengths differ, the
                            // difference (WLs2c − RefWaveGlo) times the reference's stored
                            // single-difference ambiguities RefSdAM1 and RefSdAM2 is subtracted.
                            // What is left then depends on the satellite's own ambiguity through
                            // WLs2c alone.
                            CurrentSdA1 = WLs2c * (SL1c * this.SdEpochList[i].L1[svPrn] + SL2c * this.SdEpochList[i].L2[svPrn]) - CurSdA1
                                        - (RefWaveGlo * (RefSL1cGlo * this.SdEpochList[i].L1[NRPrnGlo] + RefSL2cGlo * this.SdEpochList[i].L2[NRPrnGlo]) - SSdA1)
                                        - (WLs2c - RefWaveGlo) * (RefSL1cGlo * this.AmbiguityList[PrnToReference[svPrn][2]].RefSdAM1 + RefSL2cGlo * this.AmbiguityList[PrnToReference[svPrn][2]].RefSdAM2);

                            if (double.IsNaN(sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                                {
                                    // Wide-lane split factors for this channel pair: Rn2 =
                                    // f1/(f1+f2) and Pn2 = f1·f2/(f1²−f2²). They are recomputed
                                    // from each satellite's frequencies, in the same way as the
                                    // fixed values of the other groups.
                                    Rn2 = FL1cChanel / (FL1cChanel + FL2cChanel);
                                    Pn2 = FL1cChanel * FL2cChanel / (FL1cChanel * FL1cChanel - FL2cChanel * FL2cChanel);
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued = System.Math.Round((CurrentSdA1 - Pn2 * FixedResult.AmFixedList[PrnToReference[svPrn][1]].NCombinCalued * WLs2c)
                                        / WLs2c / Rn2);
                                }
                                else
                                {
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued = System.Math.Round(CurrentSdA1 / WLs2c);
                                }

                            }

                            //更新值
                            if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                            {
                                Rn2 = FL1cChanel / (FL1cChanel + FL2cChanel);
                                Pn2 = FL1cChanel * FL2cChanel / (FL1cChanel * FL1cChanel - FL2cChanel * FL2cChanel);
                                CurrentSdA1 = CurrentSdA1 - (Rn2 * sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued + Pn2 * FixedResult.AmFixedList[PrnToReference[svPrn][1]].NCombinCalued) * WLs2c;
                            }
                            else
                            {
                                CurrentSdA1 = CurrentSdA1 - sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued * WLs2c;
                            }

                            sW = WLs2c;
                        }
                        else if ((svPrn) > 67 && SdSatisfiedCmp)
                        {
                            // A Cmp satellite (PRN above 67) is handled like the PRN-below-35
                            // group, with the B coefficients, WLy3c and the Cmp reference. It has
                            // its own fixed Rn2 and Pn2 for wide-lane mode.
                            this.SdEpochList[i].GetPhaseModSdf(f3c, svPrn, this.PosA, mPosB, out CurSdEM, out CurSdA1);
                            double sAntiCorrectionB = this.GetSdAntiCorrection(BL1c, BL2c,
                                 Constant.B1_CMP,
                                 Constant.B2_CMP,
                                 this.SdEpochList[i].AEle[svPrn],
                                 this.SdEpochList[i].BEle[svPrn]);
                            CurSdA1 = CurSdA1 - sAntiCorrectionB;

                            sEM1[0] = CurSdEM[0] - BSdEM[0];
                            sEM1[1] = CurSdEM[1] - BSdEM[1];
                            sEM1[2] = CurSdEM[2] - BSdEM[2];

                            CurrentSdA1 = WLy3c * (BL1c * this.SdEpochList[i].L1[svPrn] + BL2c * this.SdEpochList[i].L2[svPrn]) - CurSdA1
                                        - (WLy3c * (BL1c * this.SdEpochList[i].L1[NRPrnCmp] + BL2c * this.SdEpochList[i].L2[NRPrnCmp]) - BSdA1);

                            if (double.IsNaN(sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued))
                            {
                                if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                                {
                                    Rn2 = 0.5639320029563932;
                                    Pn2 = 1.9232363106605321;
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued = System.Math.Round((CurrentSdA1 - Pn2 * FixedResult.AmFixedList[PrnToReference[svPrn][1]].NCombinCalued * WLy3c)
                                        / WLy3c / Rn2);
                                }
                                else
                                {
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued = System.Math.Round(CurrentSdA1 / WLy3c);
                                }
                            }

                            //更新值
                            if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                            {
                                Rn2 = 0.5639320029563932;
                                Pn2 = 1.9232363106605321;
                                CurrentSdA1 = CurrentSdA1 - (Rn2 * sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued + Pn2 * FixedResult.AmFixedList[PrnToReference[svPrn][1]].NCombinCalued) * WLy3c;
                            }
                            else
                            {
                                CurrentSdA1 = CurrentSdA1 - sFloatResult.AmFloatList[PrnToReference[svPrn][0]].NCombinCalued * WLy3c;
                            }
                            sW = WLy3c;
                        }
                        else
                        {
                            continue;
                        }

                        // The residual is normalized by the current scale. For example, a 0.5
                        // residual with scale 35 on the first pass gives R ≈ 0.014, while the same
                        // residual with a later rms of 0.01 gives R = 50.
                        double R = CurrentSdA1 / doubleMaxError;//归一新残差
                        double P = Staticline.SolveConfig.GrossErrorTolerance;

                        // The diagonal weight comes from CalPxishu_Yang with threshold t and
                        // GrossErrorTolerance. A zero weight is treated as rejecting the
                        // observation.
                        m_P[k, k] = 1 * Constant.CalPxishu_Yang(R, t, P);

                        // Rejections count only before the last pass. On the final pass (iii = 9)
                        // a zero-weight row is still filled and counted, so it adds to the
                        // unweighted rms, to AMds1 and to the residual list, but not to the
                        // weighted normals.
                        if (m_P[k, k] == 0 && iii < r - 1)
                        {
                            f1++;
                            sFloatResult.AmFloatList[PrnToReference[svPrn][0]].DeletedCombinObsNum++;
                        }
                        else
                        {
                            // FL1_rms sums the unweighted squared residuals and SumPVV sums the
                            // weighted ones, both before this pass's corrections. After the solve,
                            // each is reduced by the part the corrections explain.
                            FL1_rms = FL1_rms + CurrentSdA1 * CurrentSdA1;
                            SumPVV = SumPVV + CurrentSdA1 * m_P[k, k] * CurrentSdA1;

                            m_BIGdxyz[k, 0] = sEM1[0];
                            m_BIGdxyz[k, 1] = sEM1[1];
                            m_BIGdxyz[k, 2] = sEM1[2];

                            if (SolvModeUsed == StaticSloveMode.Wide_lane_Fixed)
                            {
                                // In the wide-lane equation the unknown ambiguity enters scaled by
                                // Rn2, so its column coefficient is λ·Rn2 rather than λ.
                                m_BIGdxyz[k, 3 + PrnToReference[svPrn][0]] = sW * Rn2;
                            }
                            else
                            {
                                m_BIGdxyz[k, 3 + PrnToReference[svPrn][0]] = sW;
                            }
                            m_BIGdLx[k, 0] = CurrentSdA1;

                            AMds1++;
                            sFloatResult.AmFloatList[PrnToReference[svPrn][0]].RelatedCombinObsNum++;
                            sFloatResult.AmFloatList[PrnToReference[svPrn][0]].CombinRms += CurrentSdA1 * CurrentSdA1;

                            // Residual type 0 marks the combined observable, and type 1 marks the
                            // L2 rows of the second block.
                            sFloatResult.Reslist.AddResidual(0, svPrn, this.SdEpochList[i].EpochTime, CurrentSdA1);
                        }
                    }
                    // Adds this epoch's Aᵀ·P·A and Aᵀ·P·l to the running normals. Zero rows
                    // contribute nothing, so skipped or rejected satellites need no special
                    // handling.
                    m_FDXYZ = m_FDXYZ + m_BIGdxyz.Transpose() * m_P * m_BIGdxyz;
                    m_FL = m_FL + m_BIGdxyz.Transpose() * m_P * m_BIGdLx;
                    m_FAm = m_FAm + m_BIGdxyz.Transpose() * m_BIGdLx;


                    #region L2观测方程
                    // Iono_Free_Fixed adds a second set of double differences from the L2 phase
                    // alone, with coefficients (0, 1). Their ambiguities fill the second block of
                    // unknown columns and share the same coordinate unknowns.
                    if (SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
                    {
                        SdSatisfied = false;
                        SdSatisfiedGlo = false;
                        SdSatisfiedCmp = false;

                        if (this.SdEpochList[i].prnForSolve.Contains(NRPrn))
                        {
                            // A fixed ionospheric coefficient is passed to GetPhaseModSdf for L2
                            // here. The Glo branch instead gets its value from GetCombinedIoef(0,
                            // 1, ...) for its channel pair.
                            double SdEM = 1.6469444444444445;
                            this.SdEpochList[i].GetPhaseModSdf(SdEM, NRPrn, this.PosA, mPosB, out FSdEM, out FSdA1);

                            double tro = this.GetSdAntiCorrection(0, 1,
                                 Constant.B1,
                                 Constant.B2,
                                 this.SdEpochList[i].AEle[NRPrn],
                                 this.SdEpochList[i].BEle[NRPrn]);

                            FSdA1 = FSdA1 - tro;

                            SdSatisfied = true;
                        }
                        if (this.SdEpochList[i].prnForSolve.Contains(NRPrnGlo))
                        {
                            double SL1cChanel = Constant.GetGloL1Fre((int)this.SdEpochList[i].channel[NRPrnGlo]);
                            double SL2cChanel = Constant.GetGloL2Fre((int)this.SdEpochList[i].channel[NRPrnGlo]);

                            double WaveGloSca = GetCombinedIoef(0.0, 1.0, SL1cChanel, SL2cChanel);

                            this.SdEpochList[i].GetPhaseModSdf(WaveGloSca, NRPrnGlo, this.PosA, mPosB, out SSdEM, out SSdA1);
                            double tro = this.GetSdAntiCorrection(0, 1,
                                 Constant.C / SL1cChanel,
                                 Constant.C / SL2cChanel,
                                 this.SdEpochList[i].AEle[NRPrnGlo],
                                 this.SdEpochList[i].BEle[NRPrnGlo]);

                            SSdA1 = SSdA1 - tro;

                            RefWaveGlo = GetCombinedWavelength(0.0, 1.0, SL1cChanel, SL2cChanel);

                            SdSatisfiedGlo = true;
                        }
                        if (this.SdEpochList[i].prnForSolve.Contains(NRPrnCmp))
                        {
                            double SdEM = 1.7032461936225223;
                            this.SdEpochList[i].GetPhaseModSdf(SdEM, NRPrnCmp, this.PosA, mPosB, out BSdEM, out BSdA1);

                            double tro = this.GetSdAntiCorrection(0, 1,
                                 Constant.B1_CMP,
                                 Constant.B2_CMP,
                                 this.SdEpochList[i].AEle[NRPrnCmp],
                                 this.SdEpochList[i].BEle[NRPrnCmp]);

                            BSdA1 = BSdA1 - tro;

                            SdSatisfiedCmp = true;
                        }

                        if (!SdSatisfied && !SdSatisfiedGlo && !SdSatisfiedCmp)
                        {
                            // With no reference in any group for L2, only this epoch's L2 block is
                            // skipped. The combined rows have already been added to the normals.
                            continue;
                        }

                        // Fresh matrices with the same rows and PRN order as the combined block.
                        // The L2 rows are therefore built and added to the normals independently
                        // of it.
                        m_BIGdxyz = new Matrix(ObsNum, RN);
                        m_BIGdLx = new Matrix(ObsNum, 1);//BIGdL为误差方程的常数项
                        m_P = new Matrix(ObsNum, ObsNum);

                        for (int k = 0; k < ObsNum; k++)
                        {
                            int svPrn = PrnToReference.Keys[k];
                            double CurrentSdA1 = 0;
                            if ((svPrn) < 35 && SdSatisfied)
                            {
                                double SdEM = 1.6469444444444445;
                                // Constant.B2 serves as the L2 wavelength, matching the wavelength
                                // argument passed to GetSdAntiCorrection.
                                double WL2 = Constant.B2;
                                this.SdEpochList[i].GetPhaseModSdf(SdEM, svPrn, this.PosA, mPosB, out CurSdEM, out CurSdA1);
                                double tro = this.GetSdAntiCorrection(0, 1,
                                     Constant.B1,
                                     Constant.B2,
                                     this.SdEpochList[i].AEle[svPrn],
                                     this.SdEpochList[i].BEle[svPrn]);
                                CurSdA1 = CurSdA1 - tro;

                                sEM1[0] = CurSdEM[0] - FSdEM[0];
                                sEM1[1] = CurSdEM[1] - FSdEM[1];
                                sEM1[2] = CurSdEM[2] - FSdEM[2];

                                CurrentSdA1 = WL2 * (0 * this.SdEpochList[i].L1[svPrn] + 1 * this.SdEpochList[i].L2[svPrn]) - CurSdA1
                                            - (WL2 * (0 * this.SdEpochList[i].L1[NRPrn] + 1 * this.SdEpochList[i].L2[NRPrn]) - FSdA1);

                                // N2Calued is seeded and refined exactly like NCombinCalued, but
                                // in L2 cycles and with no wide-lane split.
                                if (double.IsNaN(sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued))
                                {
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued = System.Math.Round(CurrentSdA1 / WL2);
                                }

                                //更新残差值
                                CurrentSdA1 = CurrentSdA1 - sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued * WL2;
                                sW = WL2;

                            }
                            else if ((svPrn) > 35 && (svPrn) < 67 && SdSatisfiedGlo)
                            {
                                double FL1cChanel = Constant.GetGloL1Fre((int)this.SdEpochList[i].channel[svPrn]);
                                double FL2cChanel = Constant.GetGloL2Fre((int)this.SdEpochList[i].channel[svPrn]);

                                double ChL1m = GetCombinedIoef(0.0, 1.0, FL1cChanel, FL2cChanel);

                                double WL1m = GetCombinedWavelength(0.0, 1.0, FL1cChanel, FL2cChanel);

                                this.SdEpochList[i].GetPhaseModSdf(ChL1m, svPrn, this.PosA, mPosB, out CurSdEM, out CurSdA1);

                                double tro = this.GetSdAntiCorrection(0, 1,
                                     Constant.C / FL1cChanel,
                                     Constant.C / FL2cChanel,
                                     this.SdEpochList[i].AEle[svPrn],
                                     this.SdEpochList[i].BEle[svPrn]);
                                CurSdA1 = CurSdA1 - tro;

                                sEM1[0] = CurSdEM[0] - SSdEM[0];
                                sEM1[1] = CurSdEM[1] - SSdEM[1];
                                sEM1[2] = CurSdEM[2] - SSdEM[2];

                                // Same inter-channel term as in the combined block. The
                                // coefficients (0, 1) keep only RefSdAM2, scaled by the L2
                                // wavelength difference between the satellite and the reference.
                                CurrentSdA1 = WL1m * (0 * this.SdEpochList[i].L1[svPrn] + 1 * this.SdEpochList[i].L2[svPrn]) - CurSdA1
                                            - (RefWaveGlo * (0 * this.SdEpochList[i].L1[NRPrnGlo] + 1 * this.SdEpochList[i].L2[NRPrnGlo]) - SSdA1)
                                            - (WL1m - RefWaveGlo) * (0 * this.AmbiguityList[PrnToReference[svPrn][2]].RefSdAM1 + 1 * this.AmbiguityList[PrnToReference[svPrn][2]].RefSdAM2);


                                if (double.IsNaN(sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued))
                                {
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued = System.Math.Round(CurrentSdA1 / WL1m);
                                }

                                //更新残差值
                                CurrentSdA1 = CurrentSdA1 - sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued * WL1m;

                                sW = WL1m;

                            }
                            else if ((svPrn) > 67 && SdSatisfiedCmp)
                            {
                                double SdEM = 1.7032461936225223;
                                double WL2 = Constant.B2_CMP;

                                this.SdEpochList[i].GetPhaseModSdf(SdEM, svPrn, this.PosA, mPosB, out CurSdEM, out CurSdA1);

                                double tro = this.GetSdAntiCorrection(0, 1,
                                     Constant.B1_CMP,
                                     Constant.B2_CMP,
                                     this.SdEpochList[i].AEle[svPrn],
                                     this.SdEpochList[i].BEle[svPrn]);
                                CurSdA1 = CurSdA1 - tro;

                                sEM1[0] = CurSdEM[0] - BSdEM[0];
                                sEM1[1] = CurSdEM[1] - BSdEM[1];
                                sEM1[2] = CurSdEM[2] - BSdEM[2];
                                CurrentSdA1 = WL2 * (0 * this.SdEpochList[i].L1[svPrn] + 1 * this.SdEpochList[i].L2[svPrn]) - CurSdA1
                                            - (WL2 * (0 * this.SdEpochList[i].L1[NRPrnCmp] + 1 * this.SdEpochList[i].L2[NRPrnCmp]) - BSdA1);


                                if (double.IsNaN(sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued))
                                {
                                    sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued = System.Math.Round(CurrentSdA1 / WL2);
                                }
                                //更新残差值
                                CurrentSdA1 = CurrentSdA1 - sFloatResult.AmFloatList[PrnToReference[svPrn][0]].N2Calued * WL2;
                                sW = WL2;
                            }
                            else
                            {
                                continue;
                            }

                            double R = CurrentSdA1 / doubleMaxError;//归一新残差
                            double P = Staticline.SolveConfig.GrossErrorTolerance;

                            // L2 rows are weighted and rejected under the same rules, but they
                            // count against DeletedL2ObsNum and RelatedL2ObsNum instead of the
                            // combined counters.
                            m_P[k, k] = 1 * Constant.CalPxishu_Yang(R, t, P);

                            if (m_P[k, k] == 0 && iii < r - 1)
                            {
                                f1++;
                                sFloatResult.AmFloatList[PrnToReference[svPrn][0]].DeletedL2ObsNum++;
                            }
                            else
                            {
                                FL1_rms = FL1_rms + CurrentSdA1 * CurrentSdA1;
                                SumPVV = SumPVV + CurrentSdA1 * m_P[k, k] * CurrentSdA1;

                                m_BIGdxyz[k, 0] = sEM1[0];
                                m_BIGdxyz[k, 1] = sEM1[1];
                                m_BIGdxyz[k, 2] = sEM1[2];
                                // L2 ambiguity columns follow all the combined ones. For example,
                                // with 8 float entries and j1 = 2 the column is 3 + 8 + 2 = 13.
                                m_BIGdxyz[k, 3 + sFloatResult.AmFloatList.Count + PrnToReference[svPrn][0]] = sW;
                                m_BIGdLx[k, 0] = CurrentSdA1;

                                AMds1++;
                                sFloatResult.AmFloatList[PrnToReference[svPrn][0]].RelatedL2ObsNum += 1;

                                sFloatResult.AmFloatList[PrnToReference[svPrn][0]].L2Rms += CurrentSdA1 * CurrentSdA1;

                                sFloatResult.Reslist.AddResidual(1, svPrn, this.SdEpochList[i].EpochTime, CurrentSdA1);
                            }
                        }
                        m_FDXYZ = m_FDXYZ + m_BIGdxyz.Transpose() * m_P * m_BIGdxyz;
                        m_FL = m_FL + m_BIGdxyz.Transpose() * m_P * m_BIGdLx;
                        m_FAm = m_FAm + m_BIGdxyz.Transpose() * m_BIGdLx;
                    }
                    #endregion
                }
                #endregion

                #region 重建卫星列表
                // Drops every ambiguity with fewer accepted combined rows than MinSloveEpoch, or
                // in Iono_Free_Fixed fewer L2 rows. The loop walks backward so that RemoveAt does
                // not shift entries still to be checked.
                bool bsatisfied2 = true;
                for (int k = sFloatResult.AmFloatList.Count - 1; k >= 0; k--)
                {
                    if (sFloatResult.AmFloatList[k].RelatedCombinObsNum < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        sFloatResult.AmFloatList.RemoveAt(k);
                        bsatisfied2 = false;
                        continue;
                    }

                    if (SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
                    {

                        if (sFloatResult.AmFloatList[k].RelatedL2ObsNum < Staticline.SolveConfig.MinSloveEpoch)
                        {
                            sFloatResult.AmFloatList.RemoveAt(k);
                            bsatisfied2 = false;
                            continue;
                        }
                    }
                }

                #endregion

                #region 重置数据结构
                for (int k = sFloatResult.AmFloatList.Count - 1; k >= 0; k--)
                {
                    // Turns each summed square into an rms over that ambiguity's accepted rows.
                    // This runs even on a pass that is about to be repeated.
                    sFloatResult.AmFloatList[k].CombinRms = System.Math.Sqrt(sFloatResult.AmFloatList[k].CombinRms / sFloatResult.AmFloatList[k].RelatedCombinObsNum);
                    if (SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
                    {
                        sFloatResult.AmFloatList[k].L2Rms = System.Math.Sqrt(sFloatResult.AmFloatList[k].L2Rms / sFloatResult.AmFloatList[k].RelatedL2ObsNum);
                    }
                }
                // If anything was dropped, the normals have columns for removed ambiguities, so
                // the solve is skipped. The next pass rebuilds everything with a smaller RN. Such
                // a pass still uses up one of the ten iterations.
                if (!bsatisfied2)
                {

                    continue;
                }
                #endregion

                try
                {
                    #region 快速定位
                    // Quick mode adds a prior pseudo-observation that pulls B toward ApxPosB. Its
                    // weight is IniDPosB inverted and scaled by StdPhase². Only the coordinate
                    // block of the normals, of Aᵀ·P·l and of Aᵀ·l is touched, and only when
                    // IniDPosB is 3 by 3.
                    if (isQuickMode==true && this.ApxPosB != null && this.IniDPosB != null && this.IniDPosB.Columns == 3 && this.IniDPosB.Rows == 3)
                    {
                        Matrix P1 = this.IniDPosB.InvertGaussJordan() * StdPhase * StdPhase;
                        Matrix dxyz1 = new Matrix(3, 1);
                        // Prior misclosure: the approximate position minus the current estimate.
                        // It is recomputed each pass, because mPosB moves.
                        dxyz1[0, 0] = this.ApxPosB.x - mPosB.x;
                        dxyz1[1, 0] = this.ApxPosB.y - mPosB.y;
                        dxyz1[2, 0] = this.ApxPosB.z - mPosB.z;
                        Matrix PDxyz1 = P1 * dxyz1;


                        for (int i = 0; i < 3; i++)
                        {
                            m_FL[i, 0] = m_FL[i, 0] + PDxyz1[i, 0];
                            m_FAm[i, 0] = m_FAm[i, 0] + dxyz1[i, 0];
                            for (int j = 0; j < 3; j++)
                            {
                                m_FDXYZ[i, j] = m_FDXYZ[i, j] + P1[i, j];
                            }

                        }
                    }
                    #endregion

                    // The correction vector is N⁻¹·Aᵀ·P·l. If the inversion or any later step
                    // throws, the method reports failure.
                    Matrix m_FDXYZ_I = m_FDXYZ.InvertGaussJordan();
                    Matrix DXYZ = m_FDXYZ_I * m_FL;

                    // The corrections are applied to the working copy only. PosB itself changes
                    // after the loop finishes.
                    mPosB.x = mPosB.x + DXYZ[0, 0];
                    mPosB.y = mPosB.y + DXYZ[1, 0];
                    mPosB.z = mPosB.z + DXYZ[2, 0];

                    // Ambiguity corrections are added to the stored values. The next pass's
                    // residuals therefore start from the refined, no longer integer, estimates.
                    for (int i = 0; i < sFloatResult.AmFloatList.Count; i++)
                    {
                        sFloatResult.AmFloatList[i].NCombinCalued = sFloatResult.AmFloatList[i].NCombinCalued + DXYZ[3 + i, 0];

                        if (SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
                        {
                            sFloatResult.AmFloatList[i].N2Calued = sFloatResult.AmFloatList[i].N2Calued + DXYZ[3 + sFloatResult.AmFloatList.Count + i, 0];
                        }
                    }
                    double L = System.Math.Sqrt(DXYZ[0, 0] * DXYZ[0, 0] + DXYZ[1, 0] * DXYZ[1, 0] + DXYZ[2, 0] * DXYZ[2, 0]);
                    // vᵀ·P·v is obtained without recomputing residuals, as lᵀ·P·l − xᵀ·Aᵀ·P·l.
                    SumPVV = SumPVV - (m_FL.Transpose() * DXYZ)[0, 0];

                    // Redundancy is accepted rows minus unknowns. For example, 400 rows with RN =
                    // 11 give 389. When nFree is zero or negative the double arithmetic yields
                    // infinity or NaN rather than an exception.
                    nFree = AMds1 - RN;

                    SumPVV = System.Math.Sqrt(SumPVV / nFree);
                    // The posterior covariance of all unknowns is N⁻¹ scaled by the a-posteriori
                    // variance factor σ0².
                    countDXYZR = (m_FDXYZ_I) * SumPVV * SumPVV;

                    // Same reduction for the unweighted sum, divided by all accepted rows. The
                    // result becomes the normalization scale for the next pass's weighting.
                    FL1_rms = FL1_rms - (m_FAm.Transpose() * DXYZ)[0, 0];
                    FL1_rms = System.Math.Sqrt(FL1_rms / AMds1);

                    doubleMaxError = FL1_rms;

                    // Converges when the coordinate correction vector is shorter than 0.001.
                    // Otherwise the loop runs until the tenth pass and keeps the last estimate.
                    if (L < 0.001)
                    {

                        break;
                    }
                }
                catch (System.Exception)
                {
                    // Any exception in the solve step fails the whole float solution. Nothing is
                    // appended, and PosB stays as it was.
                    return false;
                }
            }
            #endregion

            // Baseline components run from A to the adjusted B.
            sFloatResult.DX = mPosB.x - PosA.x;
            sFloatResult.DY = mPosB.y - PosA.y;
            sFloatResult.DZ = mPosB.z - PosA.z;

            // The coordinate covariance is the top-left 3 by 3 block of N⁻¹·σ0².
            sFloatResult.DXYZ = new Matrix(3, 3);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    sFloatResult.DXYZ[i, j] = countDXYZR[i, j];
                }
            }

            Position.GeoPosition pGeo = mPosB.ConvertToGeoPosition();
            // Propagates the coordinate covariance into the local frame at B's geodetic position,
            // as EK·DXYZ·EKᵀ.
            Algorithm.Matrix m_EK = Position.PositionTransform.GetXYZToxyHDiffMatrix(pGeo);
            sFloatResult.DxyH = m_EK * sFloatResult.DXYZ * m_EK.Transpose();

            // Position standard deviation is the square root of the trace of the coordinate
            // covariance.
            sFloatResult.StdPos = System.Math.Sqrt(sFloatResult.DXYZ[0, 0] + sFloatResult.DXYZ[1, 1] + sFloatResult.DXYZ[2, 2]);

            sFloatResult.Linelength = System.Math.Sqrt(sFloatResult.DX * sFloatResult.DX + sFloatResult.DY * sFloatResult.DY + sFloatResult.DZ * sFloatResult.DZ);

            // Relative precision in parts per million of line length. For example, StdPos 0.005
            // over a 5000 line gives 0.005 / 5000 · 10⁶ = 1.
            sFloatResult.RalitiveError = sFloatResult.StdPos / sFloatResult.Linelength * 1000000;

            // Length standard deviation propagated through the unit direction vector using only
            // the diagonal variances. Covariances between axes are left out.
            sFloatResult.StdLength = System.Math.Sqrt(sFloatResult.DX * sFloatResult.DX / sFloatResult.Linelength / sFloatResult.Linelength * sFloatResult.DXYZ[0, 0]
                                                         + sFloatResult.DY * sFloatResult.DY / sFloatResult.Linelength / sFloatResult.Linelength * sFloatResult.DXYZ[1, 1]
                                                         + sFloatResult.DZ * sFloatResult.DZ / sFloatResult.Linelength / sFloatResult.Linelength * sFloatResult.DXYZ[2, 2]);

            Position.PlanePosition ADXYZ = new Position.PlanePosition();
            Position.PlanePosition BDXYZ = new Position.PlanePosition();
            Position.GeoPosition pGeoA = this.PosA.ConvertToGeoPosition();

            // Both endpoints are projected with the project's datum parameters. The height
            // difference of the projected u values then gives the vertical and horizontal parts of
            // the line.
            QUADATIA.CoordLib.Coord.BLHtoxyh(this.Staticline.ProDoc.ProInfo.myDatumPar, this.Staticline.ProDoc.ProInfo.myTempPar, pGeoA.b, pGeoA.l, pGeoA.h, ref ADXYZ.n, ref  ADXYZ.e, ref ADXYZ.u);
            QUADATIA.CoordLib.Coord.BLHtoxyh(this.Staticline.ProDoc.ProInfo.myDatumPar, this.Staticline.ProDoc.ProInfo.myTempPar, pGeo.b, pGeo.l, pGeo.h, ref BDXYZ.n, ref  BDXYZ.e, ref  BDXYZ.u);

            // Horizontal length is the spatial length with the projected height difference
            // removed, √(L² − Δu²).
            sFloatResult.Linelength_Hori = System.Math.Sqrt(sFloatResult.Linelength * sFloatResult.Linelength - (BDXYZ.u - ADXYZ.u) * (BDXYZ.u - ADXYZ.u));
            sFloatResult.LineH = BDXYZ.u - ADXYZ.u;

            // Ambiguity covariance is the block of N⁻¹·σ0² after the three coordinate rows and
            // columns. It has twice the size in Iono_Free_Fixed, because L2 ambiguities follow the
            // combined ones.
            int amCount = sFloatResult.AmFloatList.Count;
            if (SolvModeUsed == StaticSloveMode.Iono_Free_Fixed)
            {
                sFloatResult.DAm = new Matrix(amCount * 2, amCount * 2);
            }
            else
            {
                sFloatResult.DAm = new Matrix(amCount, amCount);
            }

            for (int i = 0; i < sFloatResult.DAm.Rows; i++)
            {
                for (int j = 0; j < sFloatResult.DAm.Columns; j++)
                {
                    sFloatResult.DAm[i, j] = countDXYZR[3 + i, 3 + j];
                }
            }

            sFloatResult.nFree = nFree;
            // Ratio of the a-posteriori variance factor to the assumed variance of one
            // double-differenced observation (StdPhase²).
            sFloatResult.FCB = SumPVV * SumPVV / (StdPhase * StdPhase);
            sFloatResult.Rms = FL1_rms;
            // The result is appended, not replaced, so each successful call adds one more float
            // result to the shared list.
            this.Staticline.SolveResultManage.StaticResultList.Add(sFloatResult);

            // PosB is moved to the adjusted position. A later solve on this line then starts from
            // this estimate.
            PosB.x = PosA.x + sFloatResult.DX;
            PosB.y = PosA.y + sFloatResult.DY;
            PosB.z = PosA.z + sFloatResult.DZ;

            return true;
        }
    }
}
