/*
 * Gives station B an approximate position by iterated, robustly weighted least squares on double
 * differences of the single-difference epochs, and passes the other preparation steps through to
 * StaticSloveAd with this instance's fields. SetTrueIonAndTropParms and GetComData hand
 * Staticline, PosA, PosB and the epoch lists to StaticSloveAd. DGPSPos reads SdEpochList and
 * SolvePeriodList, so both must be filled, with reference satellites set, before it is called. On
 * success it rewrites PosB, ApxPosB and IniDPosB. ChooseCmpFreq and GetComDataEx let the engine
 * path feed BDS B3 data in the B2 slots before GetComData runs.
 */
using System;
using System.Collections.Generic;
using Algorithm;
using GPSData;
using Position;
using PostProcess;

namespace StaticBaselineSolve
{
    /// <summary>
    /// The members of the time-differenced solver that its other pieces call: StaticSloveAd's
    /// preparation for this class's fields, the code position with the Galileo reference
    /// satellite, and the frequency choice of the native-engine path.
    /// </summary>
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        public void SetTrueIonAndTropParms()
        {
            // Hands this instance's line to the shared helper, so its settings are the ones
            // applied.
            StaticSloveAd.SetTrueIonAndTropParms(Staticline);
        }

        public bool GetComData(List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            // The helper gets the two station positions and this instance's epoch lists, so
            // whatever it builds lands in this instance's state.
            return StaticSloveAd.GetComData(Staticline, PosA, PosB, SdEpochList, IniL1List, IniL2List, AObsList, BObsList);
        }

        /// <summary>
        /// 伪距定位，解算测站近似坐标
        /// </summary>
        public bool DGPSPos()
        {
            // Cleared first, so a failed solve leaves both null rather than holding an earlier
            // run's values.
            this.ApxPosB = null;
            this.IniDPosB = null;
            //参考卫星相位模型初值
            double gpsRefParm = 0;
            double gloRefParm = 0;
            double cmpRefParm = 0;
            double galRefParm = 0;
            double sigma2 = 0;
            double sigma3 = 0;
            //各系统载波波长及光速
            const double gpsLambda1 = Constant.B1;
            const double gpsLambda2 = Constant.B2;
            const double cmpLambda1 = Constant.B1_CMP;
            const double cmpLambda2 = Constant.B2_CMP;
            const double galLambda1 = Constant.B1_GAL;
            const double galLambda2 = Constant.B5_GAL;
            const double lightVelocity = Constant.C;

            int i, j;
            ////对概略坐标进行赋值
            SpatialPosition pos = PosB.Clone();

            // Holds the covariance from the latest iteration; it hides the field of the same name,
            // which is only set at the end.
            Matrix IniDPosB = new Matrix();
            int refsate = -1;
            int refsateglo = -1;
            int refsatecmp = -1;
            int refsategal = -1;
            //观测值先验中误差
            double mergstd = 35;
            //残差平方和
            double sigmaL1 = 0;
            //加权残差平方和
            double sigmaL2 = 0;
            //有效观测数目
            int lineCount = 0;
            //被除外数目
            int errLog = 0;
            int solvePara = 3;//解算参数个数
            // At most ten passes. If the step never drops below 1 mm, the last pass's position
            // still goes on to the acceptance test.
            for (int j3 = 0; j3 < 10; j3++)
            {
                sigmaL1 = 0;
                sigmaL2 = 0;
                lineCount = 0;
                errLog = 0;
                // The normal equations are rebuilt from scratch each pass, around the position
                // updated by the previous pass.
                Matrix Matrix_temp_L = new Matrix(solvePara, solvePara);
                Matrix Matrix_Temp_X = new Matrix(solvePara, 1);
                Matrix Matrix_temp_X_L = new Matrix(solvePara, 1);
                ////开始解算
                for (i = 0; i < SdEpochList.Count; i++)
                {
                    SdObsData SData = SdEpochList[i];
                    int solveperiod = -1;
                    // Finds the solve period that contains epoch index i. Epochs outside every
                    // period add nothing.
                    for (j = 0; j < SolvePeriodList.Count; j++)
                    {
                        if (i >= SolvePeriodList[j].StartIndex && i <= SolvePeriodList[j].EndIndex)
                        {
                            solveperiod = j;
                            break;
                        }
                    }
                    if (solveperiod == -1)
                    {
                        continue;
                    }
                    if (SolvePeriodList[solveperiod].RefSate == -1 && SolvePeriodList[solveperiod].RefSateGlo == -1
                        && SolvePeriodList[solveperiod].RefSateCmp == -1 && SolvePeriodList[solveperiod].RefSateGal == -1)
                    {
                        continue;
                    }
                    refsate = SolvePeriodList[solveperiod].RefSate;
                    refsateglo = SolvePeriodList[solveperiod].RefSateGlo;
                    refsatecmp = SolvePeriodList[solveperiod].RefSateCmp;
                    refsategal = SolvePeriodList[solveperiod].RefSateGal;
                    // The list is copied so that taking out the reference satellites leaves
                    // SData.prnForSolve untouched.
                    List<int> prnlistforsolve = new List<int>(SData.prnForSolve);
                    prnlistforsolve.Remove(refsate);
                    prnlistforsolve.Remove(refsateglo);
                    prnlistforsolve.Remove(refsatecmp);
                    prnlistforsolve.Remove(refsategal);
                    int prncount = prnlistforsolve.Count;

                    //判断是否有GPS或GLO卫星
                    bool hasGpsPivot = false, hasGloPivot, hasCmpPivot, hasGalPivot;
                    hasGloPivot = hasCmpPivot = hasGalPivot = false;

                    //设置无几何线性化参考点
                    double[] As = new double[3];
                    double A = 0;

                    double[] Bs = new double[3];
                    double B = 0;
                    double[] CmpAs = new double[3];
                    double CmpA = 0;
                    double[] GalAs = new double[3];
                    double GalA = 0;
                    double[] L1X_L1 = new double[3];
                    double L1L1;
                    double[] GloL1X_L1 = new double[3];
                    double GloL1L1;
                    double[] CmpL1X_L1 = new double[3];
                    double CmpL1L1;
                    double[] GalL1X_L1 = new double[3];
                    double GalL1L1;
                    // A reference satellite counts only when it is in this epoch's solve list. If
                    // it is missing, every satellite of its system falls to the final else branch
                    // and is skipped.
                    if (SData.prnForSolve.Contains(refsate))
                    {
                        SData.GetPhaseModSdf(gpsRefParm, refsate, PosA, pos, out As, out A);
                        double AntiCr_ref = this.GetSdAntiCorrection(1, 0, gpsLambda1, gpsLambda2,
                            SData.AEle[refsate], SData.BEle[refsate]);
                        A -= AntiCr_ref;
                        hasGpsPivot = true;
                    }
                    if (SData.prnForSolve.Contains(refsateglo))
                    {
                        gloRefParm = 0;
                        // GLONASS wavelengths depend on the satellite's channel, so they are
                        // derived here as light speed over frequency rather than taken from
                        // constants.
                        double gloF1 = Constant.GetGloL1Fre((int)SData.channel[refsateglo]);
                        double gloF2 = Constant.GetGloL2Fre((int)SData.channel[refsateglo]);
                        SData.GetPhaseModSdf(gloRefParm, refsateglo, PosA, pos, out Bs, out B);
                        double AntiCr_refglo = this.GetSdAntiCorrection(1, 0, lightVelocity / gloF1,
                            lightVelocity / gloF2,
                            SData.AEle[refsateglo], SData.BEle[refsateglo]);

                        B -= AntiCr_refglo;
                        hasGloPivot = true;
                    }
                    if (SData.prnForSolve.Contains(refsatecmp))
                    {
                        SData.GetPhaseModSdf(cmpRefParm, refsatecmp, PosA, pos, out CmpAs, out CmpA);
                        double AntiCr_refcmp = this.GetSdAntiCorrection(1, 0, cmpLambda1, cmpLambda2,
                            SData.AEle[refsatecmp], SData.BEle[refsatecmp]);
                        CmpA -= AntiCr_refcmp;
                        hasCmpPivot = true;
                    }
                    if (SData.prnForSolve.Contains(refsategal))
                    {
                        SData.GetPhaseModSdf(galRefParm, refsategal, PosA, pos, out GalAs, out GalA);
                        GalA -= this.GetSdAntiCorrection(1, 0, galLambda1, galLambda2, SData.AEle[refsategal], SData.BEle[refsategal]);
                        hasGalPivot = true;
                    }
                    // Rows of skipped or zero-weighted satellites stay all zero, so they add
                    // nothing to the normal equations.
                    Matrix Matrix_L = new Matrix(prncount, solvePara);
                    Matrix Matrix_L1 = new Matrix(prncount, 1);
                    Matrix Matrix_L2 = new Matrix(prncount, prncount);

                    for (j = 0; j < prncount; j++)
                    {
                        int otherprn = prnlistforsolve[j];
                        double[] L = new double[3];
                        double a;

                        ////根据测量方程确定测量方程个数
                        if (otherprn < 35 && hasGpsPivot)
                        {
                            SData.GetPhaseModSdf(gpsRefParm, otherprn, PosA, pos, out L1X_L1, out L1L1);
                            double AntiCr_other = this.GetSdAntiCorrection(1, 0, gpsLambda1, gpsLambda2,
                            SData.AEle[otherprn], SData.BEle[otherprn]);
                            L1L1 -= AntiCr_other;
                            L[0] = L1X_L1[0] - As[0];
                            L[1] = L1X_L1[1] - As[1];
                            L[2] = L1X_L1[2] - As[2];
                            // The row is the difference of the other satellite's and the
                            // reference's coefficients. The misclosure is the difference of their
                            // CM minus model values, with the antenna correction already removed
                            // from each model.
                            a = (SData.CM[otherprn] - L1L1) - (SData.CM[refsate] - A);
                        }
                        else if (otherprn > 35 && otherprn < 67 && hasGloPivot)
                        {
                            double gloF1 = Constant.GetGloL1Fre((int)SData.channel[otherprn]);
                            double gloF2 = Constant.GetGloL2Fre((int)SData.channel[otherprn]);

                            SData.GetPhaseModSdf(gloRefParm, otherprn, PosA, pos,
                                out GloL1X_L1, out GloL1L1);
                            double AntiCr_other = this.GetSdAntiCorrection(1, 0, lightVelocity / gloF1,
                            lightVelocity / gloF2,
                            SData.AEle[otherprn], SData.BEle[otherprn]);
                            GloL1L1 -= AntiCr_other;
                            L[0] = GloL1X_L1[0] - Bs[0];
                            L[1] = GloL1X_L1[1] - Bs[1];
                            L[2] = GloL1X_L1[2] - Bs[2];
                            a = (SData.CM[otherprn] - GloL1L1) - (SData.CM[refsateglo] - B);
                        }
                        else if (Constant.GetSatSys(otherprn) == 2 && hasCmpPivot)
                        {
                            SData.GetPhaseModSdf(cmpRefParm, otherprn, PosA, pos,
                                out CmpL1X_L1, out CmpL1L1);
                            double AntiCr_other = this.GetSdAntiCorrection(1, 0, cmpLambda1, cmpLambda2,
                            SData.AEle[otherprn], SData.BEle[otherprn]);
                            CmpL1L1 -= AntiCr_other;
                            L[0] = CmpL1X_L1[0] - CmpAs[0];
                            L[1] = CmpL1X_L1[1] - CmpAs[1];
                            L[2] = CmpL1X_L1[2] - CmpAs[2];
                            a = (SData.CM[otherprn] - CmpL1L1) - (SData.CM[refsatecmp] - CmpA);
                        }
                        else if (Constant.GetSatSys(otherprn) == 3 && hasGalPivot)
                        {
                            SData.GetPhaseModSdf(galRefParm, otherprn, PosA, pos, out GalL1X_L1, out GalL1L1);
                            GalL1L1 -= this.GetSdAntiCorrection(1, 0, galLambda1, galLambda2, SData.AEle[otherprn], SData.BEle[otherprn]);
                            L[0] = GalL1X_L1[0] - GalAs[0];
                            L[1] = GalL1X_L1[1] - GalAs[1];
                            L[2] = GalL1X_L1[2] - GalAs[2];
                            a = (SData.CM[otherprn] - GalL1L1) - (SData.CM[refsategal] - GalA);
                        }
                        else
                        {
                            continue;
                        }                        

                        double minf;
                        // The misclosure is standardized by the prior standard deviation. On the
                        // first pass that is 35 m, so a 70 m misclosure gives sf = 2. Later passes
                        // use the previous pass's RMS.
                        double sf = a / mergstd;
                        double ec = Staticline.SolveConfig.GrossErrorTolerance;
                        // The weight comes from Yang's robust function with the configured
                        // gross-error tolerance. A zero weight drops the observation.
                        Matrix_L2[j, j] = 1 * Constant.CalPxishu_Yang(sf, minf = 3.0, ec);

                        // Rejected observations are counted in errLog and leave lineCount, sigmaL1
                        // and sigmaL2 unchanged.
                        if (Matrix_L2[j, j] == 0)
                        {
                            errLog = errLog + 1;
                            continue;
                        }
                        sigmaL1 += a * a;
                        sigmaL2 += a * Matrix_L2[j, j] * a;
                        Matrix_L[j, 0] = L[0];
                        Matrix_L[j, 1] = L[1];
                        Matrix_L[j, 2] = L[2];
                        Matrix_L1[j, 0] = a;
                        lineCount = lineCount + 1;
                    }
                    // Accumulates the weighted normal matrix and right-hand side over all epochs.
                    // Matrix_temp_X_L is the unweighted right-hand side, used only for the
                    // unweighted RMS.
                    Matrix_temp_L += (Matrix_L.Transpose() * Matrix_L2 * Matrix_L);
                    Matrix_Temp_X += (Matrix_L.Transpose() * Matrix_L2 * Matrix_L1);
                    Matrix_temp_X_L += Matrix_L.Transpose() * Matrix_L1;
                }
                Matrix Q;
                try
                {
                    // When the inversion throws, for example because no usable rows were gathered,
                    // the catch below returns false.
                    Matrix Inv_L = Matrix_temp_L.InvertGaussJordan();
                    Q = Inv_L * Matrix_Temp_X;
                    pos.x += Q[0, 0];
                    pos.y += Q[1, 0];
                    pos.z += Q[2, 0];
                    double orderchange = System.Math.Sqrt(Q[0, 0] * Q[0, 0] + Q[1, 0] * Q[1, 0] + Q[2, 0] * Q[2, 0]);
                    // Gives the weighted residual sum of squares as Σa·p·a − Uᵀ·dx, without
                    // forming residuals. Its square root over lineCount − 3 degrees of freedom is
                    // the unit-weight standard deviation.
                    sigmaL2 -= (Matrix_Temp_X.Transpose() * Q)[0, 0];
                    sigmaL2 = System.Math.Sqrt(sigmaL2 / (lineCount - 3));
                    // The covariance of this pass is the inverse normal matrix times the
                    // unit-weight variance.
                    IniDPosB = Inv_L * sigmaL2 * sigmaL2;
                    // The unweighted RMS over all accepted rows becomes mergstd, which
                    // standardizes the misclosures of the next pass.
                    sigmaL1 -= (Matrix_temp_X_L.Transpose() * Q)[0, 0];
                    sigmaL1 = System.Math.Sqrt(sigmaL1 / lineCount);
                    mergstd = sigmaL1;
                    // Stops once the position step is shorter than 1 mm.
                    if (orderchange < 0.001)
                    {
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    return false;
                }
            }
            // The expected double-difference code standard deviation is twice the configured
            // PsStd.
            sigma2 = Staticline.SolveConfig.PsStd * 2;
            // This is the variance ratio of the achieved to the expected value. With PsStd 0.3,
            // sigma2² is 0.36. A unit-weight deviation of 1.5 m gives 2.25 / 0.36 = 6.25 and
            // passes, while 2 m gives 4 / 0.36 ≈ 11.1.
            sigma3 = sigmaL2 * sigmaL2 / (sigma2 * sigma2);

            // A ratio above 10 rejects the solve, and PosB, ApxPosB and IniDPosB keep the values
            // they had after the clearing above.
            if (sigma3 > 10)
            {
                return false;
            }

            this.ApxPosB = pos.Clone();
            this.IniDPosB = new Matrix(IniDPosB);
            PosB = pos.Clone();

            // Dividing by the ratio leaves the inverse normal matrix times sigma2², so the stored
            // covariance is scaled by the expected variance rather than the achieved one.
            this.IniDPosB *= 1 / sigma3;

            return true;
        }

        /// <summary>
        /// The BDS second frequency for the engine: 2 (B2) or 3 (B3), whichever the two stations'
        /// epochs carry more often; 2 when there are no lists.
        /// </summary>
        public int ChooseCmpFreq(List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            // Counts each BDS observation with a nonzero L2 phase as B2 and each with a nonzero L5
            // phase as B3. One observation can count toward both.
            int b2 = 0, b3 = 0;
            foreach (List<EpochObserv> list in new[] { AObsList, BObsList })
            {
                if (list == null) continue;
                foreach (EpochObserv epoch in list)
                    for (int i = 0; i < epoch.Cmp.obsnum; i++)
                    {
                        if (epoch.Cmp.CmpObsevN[i].L2 != 0) b2++;
                        if (epoch.Cmp.CmpObsevN[i].L5 != 0) b3++;
                    }
            }
            // Ties go to B2. For example, 120 and 120 give 2, while 100 for B2 and 140 for B3 give
            // 3.
            return b3 > b2 ? 3 : 2;
        }

        /// <summary>
        /// GetComData with the chosen BDS second frequency: B3 (P5, L5) for cmpfreq 3 takes the
        /// place of the B2 that UdObsData reads. The Galileo observations pass through unchanged.
        /// </summary>
        public bool GetComDataEx(List<EpochObserv> AObsList, List<EpochObserv> BObsList, int cmpfreq, int galfreq)
        {
            // The swap is made only when both lists are present and B3 was chosen. Otherwise the
            // lists reach GetComData as given.
            if (AObsList != null && BObsList != null && cmpfreq == 3)
            {
                // ConvertAll builds new lists of new epochs, so the caller's lists and epochs are
                // left as they were.
                AObsList = AObsList.ConvertAll(SecondFrequency);
                BObsList = BObsList.ConvertAll(SecondFrequency);
            }
            return GetComData(AObsList, BObsList);
        }

        /// <summary>A copy of the epoch whose BDS second frequency is taken from B3.</summary>
        private static EpochObserv SecondFrequency(EpochObserv epoch)
        {
            // Only the BDS part is rebuilt. GPS, GLONASS, Galileo and QZS are assigned from the
            // source epoch.
            EpochObserv copy = new EpochObserv { EpochTime = epoch.EpochTime, Gps = epoch.Gps, Glo = epoch.Glo, Gal = epoch.Gal, QZS = epoch.QZS };
            copy.Cmp = new CmpOneObserv { Gpstime = epoch.Cmp.Gpstime, obsnum = epoch.Cmp.obsnum, CmpObsevN = new CmpObsev[epoch.Cmp.obsnum] };
            for (int i = 0; i < epoch.Cmp.obsnum; i++)
            {
                CmpObsev o = epoch.Cmp.CmpObsevN[i];
                // B3 code, phase and signal values go into the second-frequency fields. Any
                // CmpObsev field not listed here keeps its default value in the copy.
                copy.Cmp.CmpObsevN[i] = new CmpObsev { Prn = o.Prn, C1 = o.C1, L1 = o.L1, S1 = o.S1, P2 = o.P5, L2 = o.L5, S2 = o.S5 };
            }
            return copy;
        }
    }
}
