/*
 * Builds the per-epoch observation blocks used for fixing the baseline's integer ambiguities, from
 * the epoch data in SdEpochList. iGetFixSolveLL picks carrier-combination coefficients for GPS,
 * GLONASS and BeiDou from the solve mode. It then walks the epochs, finds each epoch's solve
 * period and reference satellites, and forms one row per usable satellite, differenced against its
 * system's reference. Each block produces a design matrix, a misclosure vector, float-ambiguity
 * indexes and per-row wavelengths, appended in step to four output lists so that entry k of each
 * list belongs together. Mode3 adds a second block per epoch, and the two OutPut methods forward
 * messages and steps to the line's document when output is switched on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algorithm;
using GPSData;
using Position;
using PostProcess;


namespace StaticBaselineSolve
{
    /// <summary>
    /// 静态解算线对象
    /// </summary>
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        #region 求解函数
        /// <summary>
        /// 获取固定解的法方程,输出不同双星法方程
        /// </summary>
        /// <param name="SolvModeUsed">解算模式</param>
        /// <param name="AmFloatList">浮点解</param>
        /// <param name="Llist">法方程</param>
        /// <param name="AmIndexlist">模糊度索引(+维度个数)</param>
        /// <param name="WaveLenthlist">波长</param>
        /// <param name="Alist">设计矩阵</param>
        /// <returns></returns>
        public bool iGetFixSolveLL(StaticSloveMode SolvModeUsed,List<AmresultInfo> AmFloatList,
            out List<Matrix> Llist, out List<int[]> AmIndexlist,out List<double[]> WaveLenthlist,out List<Matrix> Alist)
        {
            // Combination coefficients for first and second carrier: DD1/DD2 for GPS, DD3/DD4 for
            // GLONASS, DD5/DD6 for BeiDou. A mode matched by none of the branches below leaves all
            // six at zero.
            double DD1 = 0, DD2 = 0, DD3 = 0, DD4 = 0, DD5 = 0, DD6 = 0;

            // All four output lists are created before any early return, so a false result leaves
            // them empty rather than null.
            Llist = new List<Matrix>();

            AmIndexlist = new List<int[]>();

            WaveLenthlist = new List<double[]>();

            Alist = new List<Matrix>();

            int i, j;
            #region 基线整数模糊度固定
            // The float result for the requested mode must exist; within this method it is only
            // tested for null, and the float ambiguities themselves come from AmFloatList.
            StaticSloveFloatResult TheFloatSolveResult = (StaticSloveFloatResult)Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);

            if (TheFloatSolveResult == null)
            {
                return false;
            }

            // Always fetched for L3Float whatever SolvModeUsed is; it is read only on the L3FixedA
            // paths, which return false earlier if it is null.
            StaticSloveFixedResult FixedResultall = (StaticSloveFixedResult)Staticline.SolveResultManage.GetFixedResult(StaticSloveMode.L3Float);

            //解算线性组合系数
            if (SolvModeUsed == StaticSloveMode.L1Float || SolvModeUsed == StaticSloveMode.Mode3)
            {
                // First carrier alone for all three systems; for Mode3 this is the first of two
                // blocks per epoch.
                DD1 = 1;
                DD2 = 0;
                DD3 = 1;
                DD4 = 0;
                DD5 = 1;
                DD6 = 0;
            }
            else if (SolvModeUsed == StaticSloveMode.L2Float)
            {
                // Second carrier alone for all three systems.
                DD1 = 0;
                DD2 = 1;
                DD3 = 0;
                DD4 = 1;
                DD5 = 0;
                DD6 = 1;
            }
            else if (SolvModeUsed == StaticSloveMode.L3Float)
            {
                // Coefficients 1 and -1 take the first carrier's value minus the second's.
                DD1 = 1;
                DD2 = -1;
                DD3 = 1;
                DD4 = -1;
                DD5 = 1;
                DD6 = -1;
            }
            else if (SolvModeUsed == StaticSloveMode.Sum_FIXSolution)
            {
                // Coefficients 1 and 1 take the sum of the two carriers.
                DD1 = 1;
                DD2 = 1;
                DD3 = 1;
                DD4 = 1;
                DD5 = 1;
                DD6 = 1;
            }
            else if (SolvModeUsed == StaticSloveMode.L3FixedA)
            {
                // L3FixedA subtracts the fixed L3Float ambiguities, so it cannot proceed without
                // them. DD3/DD4 stay zero here because GLONASS coefficients are recomputed per
                // satellite from its channel frequencies.
                if (FixedResultall == null)
                {
                    return false;
                }
                DD1 = 2.54572778016316;
                DD2 = -1.983683984542722;
                DD3 = 0;
                DD4 = 0;
                DD5 = 2.4871683136169254;
                DD6 = -1.9232363106605321;
            }

            // Defaults matching the GPS branch. In L3FixedA every branch sets both factors before
            // using them, so a GLONASS or BeiDou row never leaves its values for a following GPS
            // row.
            double FixWaveFactor = 0.5620437956204379;
            double FixAmbFactor = 1.983683984542722;
            //双星差频链之差之后的波长调参
            double wl = StaticSloveAd.GetCombinedWavelength(DD1, DD2, Constant.F1, Constant.F2);
            double wlGlo = 0;
            double wl2 = StaticSloveAd.GetCombinedWavelength(DD5, DD6, Constant.F1_CMP, Constant.F2_CMP);
            // These coefficients are passed to GetPhaseModSdf for the model value; Ioef4 is
            // recomputed for every GLONASS satellite and reference.
            double Ioef3 = StaticSloveAd.GetCombinedIoef(DD1, DD2, Constant.F1, Constant.F2);
            double Ioef4 = 0;
            double Ioef5 = StaticSloveAd.GetCombinedIoef(DD5, DD6, Constant.F1_CMP, Constant.F2_CMP);
            // TheSP, a clone of PosB, is passed with PosA to every GetPhaseModSdf call below.
            SpatialPosition TheSP = PosB.Clone();
            Matrix L = new Matrix();
            int refgps = -1, refglo = -1, refcmp = -1;
            double TropDelay = 35;
            double GlonassRef = 0;
            double BDSRef = 0;
            int IdxA = 0; int IdxB = 0;
            IdxA = 0;
            IdxB = 0;
            GlonassRef = 0;
            BDSRef = 0;
            // Three columns in each design matrix, one per component of the vector returned by
            // GetPhaseModSdf.
            int nParaA = 3;
            Matrix N = new Matrix(nParaA, nParaA);
            for (i = 0; i < SdEpochList.Count; i++)
            {
                int spIdx = -1;
                // Takes the first solve period whose inclusive StartIndex..EndIndex covers epoch
                // i. For example, with periods 0..99 and 100..199, epoch 100 maps to the second.
                for (j = 0; j < SolvePeriodList.Count; j++)
                {
                    if (i >= SolvePeriodList[j].StartIndex && i <= SolvePeriodList[j].EndIndex)
                    {
                        spIdx = j;
                        break;
                    }
                }

                // An epoch outside every period adds nothing to any output list.
                if (spIdx == -1)
                {
                    continue;
                }

                // A period with no reference for any system gives no differences, so its epochs
                // are skipped.
                if (SolvePeriodList[spIdx].RefSate == -1 && SolvePeriodList[spIdx].RefSateGlo == -1 && SolvePeriodList[spIdx].RefSateCmp == -1)
                {
                    continue;
                }

                refgps = SolvePeriodList[spIdx].RefSate;
                refglo = SolvePeriodList[spIdx].RefSateGlo;
                refcmp = SolvePeriodList[spIdx].RefSateCmp;


                //GPS模型
                double[] posrcopy = new double[3];
                double modrcopy = 0;
                double[] posbcopy = new double[3];
                double modbcopy = 0;
                double[] poscmpcopy = new double[3];
                double modcmpcopy = 0;
                // These flags record which systems have their reference observed in this epoch. A
                // satellite whose system lacks one falls to the final else and leaves its row
                // zero.
                bool haveGpsRef = false;
                bool haveGloRef = false;
                bool haveCmpRef = false;
                double[] AE = new double[3];
                double M = 0;
                double wlRef = 0;

                //统计除参考星外的星,合并法方程
                int j2;
                // The reference's vector and model value are kept for differencing. The antenna
                // correction for the same coefficients is removed from the model, as it is for
                // each satellite row.
                if (SdEpochList[i].prnForSolve.Contains(refgps))
                {
                    SdEpochList[i].GetPhaseModSdf(Ioef3, refgps, PosA, TheSP, out posrcopy, out modrcopy);
                    double SdAngularCorrectionref = GetSdAntiCorrection(DD1, DD2, Constant.B1, Constant.B2, SdEpochList[i].AEle[refgps], SdEpochList[i].BEle[refgps]);
                    modrcopy -= SdAngularCorrectionref;
                    haveGpsRef = true;
                }
                if (SdEpochList[i].prnForSolve.Contains(refglo))
                {
                    // GLONASS frequencies depend on the channel, so the reference's combined
                    // wavelength can differ from other GLONASS satellites'. wlRef keeps the
                    // reference's wavelength for the misclosure below.
                    double f1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[refglo]);
                    double f2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[refglo]);
                    if (SolvModeUsed == StaticSloveMode.L3FixedA)
                    {
                        // In L3FixedA the coefficients are f1²/(f1²−f2²) and −f1·f2/(f1²−f2²) for
                        // the reference's own channel; each GLONASS satellite recomputes them for
                        // its channel.
                        DD3 = f1 * f1 / (f1 * f1 - f2 * f2);
                        DD4 = -f1 * f2 / (f1 * f1 - f2 * f2);
                    }
                    Ioef4 = StaticSloveAd.GetCombinedIoef(DD3, DD4, f1, f2);
                    SdEpochList[i].GetPhaseModSdf(Ioef4, refglo, PosA, TheSP, out posbcopy, out modbcopy);
                    double SdAngularCorrectionref = GetSdAntiCorrection(DD3, DD4,
                        Constant.C / f1, Constant.C / f2, SdEpochList[i].AEle[refglo], SdEpochList[i].BEle[refglo]);
                    modbcopy -= SdAngularCorrectionref;
                    wlRef = StaticSloveAd.GetCombinedWavelength(DD3, DD4, f1, f2);
                    haveGloRef = true;
                }

                if (SdEpochList[i].prnForSolve.Contains(refcmp))
                {
                    SdEpochList[i].GetPhaseModSdf(Ioef5, refcmp, PosA, TheSP, out poscmpcopy, out modcmpcopy);
                    double SdAngularCorrectionref = GetSdAntiCorrection(DD5, DD6, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[refcmp], SdEpochList[i].BEle[refcmp]);
                    modcmpcopy -= SdAngularCorrectionref;
                    haveCmpRef = true;
                }

                // With no reference modelled, no row could be differenced, so the epoch is
                // skipped.
                if (!haveGpsRef && !haveGloRef && !haveCmpRef)
                {
                    continue;
                }


                // Keyed by PRN and kept in ascending order, with values {float index, fixed index,
                // ambiguity index}. Its key order fixes the row order of A, L2, waveMat and the
                // index array. A PRN listed twice in prnForSolve would make Add throw.
                SortedList<int, int[]> prnCommon = new SortedList<int, int[]>();
                for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                {
                    int prn = SdEpochList[i].prnForSolve[j];
                    // Reference satellites are the subtrahend of every row, so they get no row of
                    // their own.
                    if (prn == refgps || prn == refglo || prn == refcmp)
                    {
                        continue;
                    }
                    int idxflt = -1;
                    int idxfix = -1;
                    int idxAmb = -1;

                    // Finds the first float entry for this PRN whose inclusive span covers epoch
                    // i. An arc split into several entries therefore maps each epoch to the entry
                    // of its own span.
                    for (j2 = 0; j2 < AmFloatList.Count; j2++)
                    {
                        if (AmFloatList[j2].Prn == prn && i >= AmFloatList[j2].StartIndex && i <= AmFloatList[j2].EndIndex)
                        {

                            idxflt = j2;
                            break;
                        }

                    }
                    // The fixed index is only searched in L3FixedA; in every other mode it stays
                    // -1 and is never read.
                    if (SolvModeUsed == StaticSloveMode.L3FixedA)
                    {
                        idxfix = -1;
                        for (j2 = 0; j2 < FixedResultall.AmFixedList.Count; j2++)
                        {
                            if (FixedResultall.AmFixedList[j2].Prn == prn && i >= FixedResultall.AmFixedList[j2].StartIndex && i <= FixedResultall.AmFixedList[j2].EndIndex)
                            {
                                idxfix = j2;
                                break;
                            }
                        }
                    }

                    // The AmbiguityList entry is read only by GLONASS rows, for their RefSdAM
                    // terms.
                    for (j2 = 0; j2 < AmbiguityList.Count; j2++)
                    {
                        if (AmbiguityList[j2].Prn == prn && i >= AmbiguityList[j2].StartIndex && i <= AmbiguityList[j2].EndIndex)
                        {
                            idxAmb = j2;
                            break;
                        }
                    }

                    // A satellite is dropped when it has no float entry, when L3FixedA has no
                    // fixed entry for it, or when it is GLONASS (PRN 36–66) with no ambiguity
                    // entry. GPS and BeiDou may keep an ambiguity index of -1.
                    if (idxflt == -1)
                    {
                        continue;
                    }
                    else if (SolvModeUsed == StaticSloveMode.L3FixedA && idxfix == -1)
                    {
                        continue;
                    }
                    else if (idxAmb == -1 && prn > 35 && prn < 67)
                    {
                        continue;
                    }


                    int[] amtmp = new int[3] { idxflt, idxfix, idxAmb };

                    prnCommon.Add(prn, amtmp);

                }

                // Rows are sized for every kept satellite. A satellite that later reaches the else
                // branch keeps an all-zero row with zero weight in P.
                int nRecords = prnCommon.Keys.Count;

                Matrix A = new Matrix(nRecords, nParaA);
                Matrix L2 = new Matrix(nRecords, 1);
                Matrix P = new Matrix(nRecords, nRecords);
                double[] waveMat = new double[nRecords];

                double lskew = 0;
                double[] ccc = new double[3];
                double wl5 = 0;


                for (j = 0; j < nRecords; j++)
                {
                    int prn = prnCommon.Keys[j];
                    wl5 = 0;
                    // PRN ranges select the system: below 35 GPS, 36–66 GLONASS, above 67 BeiDou.
                    // PRN 35 and 67 match no branch.
                    if (prn < 35 && haveGpsRef)
                    {

                        SdEpochList[i].GetPhaseModSdf(Ioef3, prn, PosA, TheSP, out AE, out M);
                        double SdAngularCorrectr = GetSdAntiCorrection(DD1, DD2, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                        M -= SdAngularCorrectr;
                        // The design row is the satellite's vector minus the reference's vector
                        // from GetPhaseModSdf.
                        ccc[0] = AE[0] - posrcopy[0];
                        ccc[1] = AE[1] - posrcopy[1];
                        ccc[2] = AE[2] - posrcopy[2];
                        // Misclosure is the satellite's combined phase scaled by wl minus its
                        // model, less the same for the reference. For example, a satellite term of
                        // 0.30 and a reference term of 0.10 give 0.20.
                        lskew = wl * (DD1 * SdEpochList[i].L1[prn] + DD2 * SdEpochList[i].L2[prn]) - M
                                - (wl * (DD1 * SdEpochList[i].L1[refgps] + DD2 * SdEpochList[i].L2[refgps]) -
                                modrcopy);
                        if (SolvModeUsed == StaticSloveMode.L3FixedA)
                        {
                            FixWaveFactor = 0.5620437956204379;
                            FixAmbFactor = 1.983683984542722;
                            // Removes the fixed combined ambiguity NCombinCalued, scaled by
                            // FixAmbFactor and the wavelength. The fixed index is valid because
                            // the filter above dropped satellites without one.
                            lskew -= FixAmbFactor * FixedResultall.AmFixedList[prnCommon[prn][1]].NCombinCalued * wl;
                        }
                        // wl5 carries the row's wavelength into waveMat.
                        wl5 = wl;

                    }
                    else if (prn > 35 && prn < 67 && haveGloRef)
                    {
                        // Each GLONASS satellite uses the frequencies of its own channel.
                        double f1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[prn]);
                        double f2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[prn]);
                        if (SolvModeUsed == StaticSloveMode.L3FixedA)
                        {
                            DD3 = f1 * f1 / (f1 * f1 - f2 * f2);
                            DD4 = -f1 * f2 / (f1 * f1 - f2 * f2);
                        }
                        wlGlo = StaticSloveAd.GetCombinedWavelength(DD3, DD4, f1, f2);
                        Ioef4 = StaticSloveAd.GetCombinedIoef(DD3, DD4, f1, f2);
                        SdEpochList[i].GetPhaseModSdf(Ioef4, prn, PosA, TheSP, out AE, out M);
                        double SdAngularCorrection2a = GetSdAntiCorrection(DD3, DD4,
                            Constant.C / f1, Constant.C / f2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                        M -= SdAngularCorrection2a;
                        ccc[0] = AE[0] - posbcopy[0];
                        ccc[1] = AE[1] - posbcopy[1];
                        ccc[2] = AE[2] - posbcopy[2];
                        // The satellite term uses its own wlGlo and the reference term uses wlRef.
                        // The last term, (wlGlo − wlRef) times the combination of RefSdAM1 and
                        // RefSdAM2 from this satellite's AmbiguityList entry, is zero when the two
                        // wavelengths are equal.
                        lskew = wlGlo * (DD3 * SdEpochList[i].L1[prn] +
                            DD4 * SdEpochList[i].L2[prn]) - M -
                            (wlRef
                            * (DD3 * SdEpochList[i].L1[refglo] + DD4 * SdEpochList[i].L2[refglo]) -
                            modbcopy) - (wlGlo - wlRef) * (DD3 * AmbiguityList[prnCommon[prn][2]].RefSdAM1 +
                            DD4 * AmbiguityList[prnCommon[prn][2]].RefSdAM2);
                        if (SolvModeUsed == StaticSloveMode.L3FixedA)
                        {
                            // GLONASS factors are computed from this satellite's channel
                            // frequencies; the GPS and BeiDou branches use fixed values.
                            FixWaveFactor = f1 / (f1 + f2);
                            FixAmbFactor = f1 * f2 / (f1 * f1 - f2 * f2);
                            lskew -= FixAmbFactor * FixedResultall.AmFixedList[prnCommon[prn][1]].NCombinCalued * wlGlo;
                        }
                        wl5 = wlGlo;
                    }
                    else if (prn > 67 && haveCmpRef)
                    {

                        // Same shape as the GPS row, using DD5/DD6, wl2 and the BeiDou reference.
                        SdEpochList[i].GetPhaseModSdf(Ioef5, prn, PosA, TheSP, out AE, out M);
                        double SdAngularCorrection2a = GetSdAntiCorrection(DD5, DD6, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                        M -= SdAngularCorrection2a;
                        ccc[0] = AE[0] - poscmpcopy[0];
                        ccc[1] = AE[1] - poscmpcopy[1];
                        ccc[2] = AE[2] - poscmpcopy[2];
                        lskew = wl2 * (DD5 * SdEpochList[i].L1[prn] + DD6 * SdEpochList[i].L2[prn]) - M
                                - (wl2 * (DD5 * SdEpochList[i].L1[refcmp] + DD6 * SdEpochList[i].L2[refcmp]) -
                                modcmpcopy);
                        if (SolvModeUsed == StaticSloveMode.L3FixedA)
                        {
                            FixWaveFactor = 0.5639320029563932;
                            FixAmbFactor = 1.9232363106605321;
                            lskew -= FixAmbFactor * FixedResultall.AmFixedList[prnCommon[prn][1]].NCombinCalued * wl2;
                        }
                        wl5 = wl2;
                    }
                    else
                    {
                        // The row stays zero with zero weight, so it adds nothing to the normal
                        // matrix and carries a zero residual and wavelength.
                        continue;
                    }



                    // Unit weight on the diagonal for each filled row.
                    P[j, j] = 1;
                    A[j, 0] = ccc[0];
                    A[j, 1] = ccc[1];
                    A[j, 2] = ccc[2];
                    L2[j, 0] = lskew;
                    // In L3FixedA the stored wavelength is scaled by the system's FixWaveFactor;
                    // otherwise it is the combined wavelength of the row.
                    if (SolvModeUsed == StaticSloveMode.L3FixedA)
                    {
                        waveMat[j] = FixWaveFactor * wl5;
                    }
                    else
                    {
                        waveMat[j] = wl5;

                    }
                }

                //一般法方程
                N = N + A.Transpose() * P * A;

                //计算正规方程的右端
                Llist.Add(L2);

                //索引
                int[] indexflt = new int[nRecords];
                // indexflt[j] is the AmFloatList index of row j's satellite, in the same PRN order
                // as the rows; j counts alongside j2.
                j = 0;
                for (j2 = 0; j2 < nRecords; j2++)
                {
                    int prn = prnCommon.Keys[j2];
                    indexflt[j] = prnCommon[prn][0];
                    j++;
                }

                // The three Adds here and Llist.Add above run together, keeping the four lists
                // aligned block by block.
                AmIndexlist.Add(indexflt);

                WaveLenthlist.Add(waveMat);

                Alist.Add(A);



                // Mode3 (two sets) adds a second observation block per epoch from the second carrier
                // alone. It reuses the satellite set chosen for the first block.
                if (SolvModeUsed == StaticSloveMode.Mode3)
                {
                    // Flags are reset so the second block uses only references modelled with
                    // second-carrier coefficients.
                    haveGpsRef = false;
                    haveGloRef = false;
                    haveCmpRef = false;
                    if (SdEpochList[i].prnForSolve.Contains(refgps))
                    {
                        // GPS and BeiDou second-carrier model coefficients are fixed values;
                        // GLONASS computes its value from the reference channel.
                        double IoefL2Gps = 1.6469444444444445;
                        SdEpochList[i].GetPhaseModSdf(IoefL2Gps, refgps, PosA, TheSP, out posrcopy, out modrcopy);
                        double SdAngularCorrectiongps = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[i].AEle[refgps], SdEpochList[i].BEle[refgps]);
                        modrcopy -= SdAngularCorrectiongps;
                        haveGpsRef = true;
                    }
                    if (SdEpochList[i].prnForSolve.Contains(refglo))
                    {
                        double f1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[refglo]);
                        double f2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[refglo]);
                        double IoefL2Glo = StaticSloveAd.GetCombinedIoef(0, 1, f1, f2);
                        SdEpochList[i].GetPhaseModSdf(IoefL2Glo, refglo, PosA, TheSP, out posbcopy, out modbcopy);
                        double SdAngularCorrection2a = GetSdAntiCorrection(0, 1,
                            Constant.C / f1, Constant.C / f2, SdEpochList[i].AEle[refglo], SdEpochList[i].BEle[refglo]);
                        modbcopy -= SdAngularCorrection2a;
                        wlRef = StaticSloveAd.GetCombinedWavelength(0, 1, f1, f2);
                        haveGloRef = true;


                    }

                    if (SdEpochList[i].prnForSolve.Contains(refcmp))
                    {
                        double IoefB2 = 1.7032461936225223;
                        SdEpochList[i].GetPhaseModSdf(IoefB2, refcmp, PosA, TheSP, out poscmpcopy, out modcmpcopy);
                        double SdAngularCorrectioncmp = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[refcmp], SdEpochList[i].BEle[refcmp]);
                        modcmpcopy -= SdAngularCorrectioncmp;
                        haveCmpRef = true;
                    }

                    // Without any second-carrier reference the second block is skipped, but the
                    // first block for this epoch is already stored.
                    if (!haveGpsRef && !haveGloRef && !haveCmpRef)
                    {
                        continue;
                    }

                    // Reuses the same prnCommon, so the second block has the same satellites, row
                    // order and float indexes as the first.
                    nRecords = prnCommon.Count;//可能参与平差的卫星数目
                    A = new Matrix(nRecords, nParaA);
                    L2 = new Matrix(nRecords, 1);
                    P = new Matrix(nRecords, nRecords);
                    waveMat = new double[nRecords];
                    for (j = 0; j < nRecords; j++)
                    {
                        int prn = prnCommon.Keys[j];
                        wl5 = 0;
                        if (prn < 35 && haveGpsRef)
                        {
                            double IoefL2Gps = 1.6469444444444445;
                            // Second-carrier GPS rows use Constant.B2 directly as their
                            // wavelength.
                            double WaveL2Gps = Constant.B2;
                            SdEpochList[i].GetPhaseModSdf(IoefL2Gps, prn, PosA, TheSP, out AE, out M);
                            // The antenna correction here passes 0/1, as do the GLONASS and
                            // BeiDou branches.
                            double SdAngularCorrection1 = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                            M -= SdAngularCorrection1;
                            ccc[0] = AE[0] - posrcopy[0];
                            ccc[1] = AE[1] - posrcopy[1];
                            ccc[2] = AE[2] - posrcopy[2];
                            // The zero coefficient on L1 keeps the first-block formula, leaving
                            // only the second carrier's value.
                            lskew = WaveL2Gps * (0 * SdEpochList[i].L1[prn] + 1 * SdEpochList[i].L2[prn]) - M
                                    - (WaveL2Gps * (0 * SdEpochList[i].L1[refgps] + 1 * SdEpochList[i].L2[refgps]) -
                                    modrcopy);
                            wl5 = WaveL2Gps;

                        }
                        else if (prn > 35 && prn < 67 && haveGloRef)
                        {
                            double f1 = Constant.GetGloL1Fre((int)SdEpochList[i].channel[prn]);
                            double f2 = Constant.GetGloL2Fre((int)SdEpochList[i].channel[prn]);
                            double IoefL2Glo = StaticSloveAd.GetCombinedIoef(0, 1, f1, f2);
                            double WaveL2Glo = StaticSloveAd.GetCombinedWavelength(0, 1, f1, f2);
                            SdEpochList[i].GetPhaseModSdf(IoefL2Glo, prn, PosA, TheSP, out AE, out M);
                            double SdAngularCorrection2a = GetSdAntiCorrection(0, 1,
                                Constant.C / f1, Constant.C / f2, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                            M -= SdAngularCorrection2a;
                            ccc[0] = AE[0] - posbcopy[0];
                            ccc[1] = AE[1] - posbcopy[1];
                            ccc[2] = AE[2] - posbcopy[2];
                            // With coefficients 0 and 1 only RefSdAM2 contributes to the
                            // wavelength-difference term.
                            lskew = WaveL2Glo * (0 * SdEpochList[i].L1[prn] +
                                1 * SdEpochList[i].L2[prn]) - M -
                                (wlRef
                                * (0 * SdEpochList[i].L1[refglo] + 1 * SdEpochList[i].L2[refglo]) -
                                modbcopy) - (WaveL2Glo - wlRef) * (0 * AmbiguityList[prnCommon[prn][2]].RefSdAM1 +
                                1 * AmbiguityList[prnCommon[prn][2]].RefSdAM2);
                            wl5 = WaveL2Glo;
                        }
                        else if (prn > 67 && haveCmpRef)
                        {
                            double IoefB2 = 1.7032461936225223;
                            double WaveB2 = Constant.B2_CMP;
                            SdEpochList[i].GetPhaseModSdf(IoefB2, prn, PosA, TheSP, out AE, out M);
                            double SdAngularCorrection2a = GetSdAntiCorrection(0, 1, Constant.B1_CMP,
                                Constant.B2_CMP, SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]);
                            M -= SdAngularCorrection2a;
                            ccc[0] = AE[0] - poscmpcopy[0];
                            ccc[1] = AE[1] - poscmpcopy[1];
                            ccc[2] = AE[2] - poscmpcopy[2];
                            lskew = WaveB2 * (0 * SdEpochList[i].L1[prn] + 1 * SdEpochList[i].L2[prn]) - M
                                    - (WaveB2 * (0 * SdEpochList[i].L1[refcmp] + 1 * SdEpochList[i].L2[refcmp]) -
                                    modcmpcopy);
                            wl5 = WaveB2;
                        }
                        else
                        {
                            continue;
                        }
                        P[j, j] = 1;
                        A[j, 0] = ccc[0];
                        A[j, 1] = ccc[1];
                        A[j, 2] = ccc[2];
                        L2[j, 0] = lskew;
                        // No FixWaveFactor scaling here; Mode3 never takes the L3FixedA path.
                        waveMat[j] = wl5;
                    }
                    N = N + A.Transpose() * P * A;
                    Llist.Add(L2);

                    //索引
                    indexflt = new int[nRecords];
                    j = 0;
                    for (j2 = 0; j2 < nRecords; j2++)
                    {
                        int prn = prnCommon.Keys[j2];
                        // Second-block indexes are offset by AmFloatList.Count so they never
                        // collide with first-block ones. For example, with 10 float entries, index
                        // 3 becomes 13.
                        indexflt[j] = prnCommon[prn][0] + AmFloatList.Count;
                        j++;
                    }
                    AmIndexlist.Add(indexflt);
                    WaveLenthlist.Add(waveMat);
                    Alist.Add(A);
                }
            }
            #endregion


            // Returns true even when no epoch contributed; the lists may then be empty.
            return true;
        }

        #endregion



        /// <summary>
        /// Posts the text as a PostProcess message tagged with the line's name to
        /// Staticline.ProDoc, but only while isOutPutMsgOrStep is set.
        /// </summary>
        public void OutPutMessage(string ProcessStr, ProInfoType InfoType)
        {
            if (isOutPutMsgOrStep)
            {
                ProcessInfoEventArgs perg = new ProcessInfoEventArgs(ProcessStr, InfoType,
                                                                     ProInfoSourceType.PostProcess, Staticline.LineName);
                Staticline.ProDoc.PostProinfoMsg(perg);
            }
        }


        /// <summary>
        /// Posts a step of currentStep out of totalSteps to Staticline.ProDoc, also gated by
        /// isOutPutMsgOrStep.
        /// </summary>
        public void OutPutSolveStep(int currentStep, int totalSteps, string stepMsg)
        {
            if (isOutPutMsgOrStep)
            {
                ProStepEventArgs proStep = new ProStepEventArgs(1, currentStep, totalSteps, stepMsg);
                Staticline.ProDoc.PostStepMsg(proStep);
            }
        }


    }



}
