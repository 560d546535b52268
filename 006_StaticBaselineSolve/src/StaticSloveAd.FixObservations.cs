/*
 * Builds, epoch by epoch, the blocks of linearised observations used when fixing the ambiguities
 * of a static baseline. For each block it produces a coordinate design matrix, a
 * reduced-observation vector, per-row wavelengths and the indices of the float ambiguities
 * involved. The solve mode picks the combination coefficients. Then, for each epoch, the code
 * finds the solve period that holds it and that period's reference satellites, computes the
 * reference terms, keeps the satellites that have ambiguity entries, and fills one row per
 * satellite. It reads the class's epoch, period and ambiguity lists, the positions PosA and PosB,
 * and the result store in Staticline, which OutPutMessage and OutPutSolveStep also use to post
 * messages and progress.
 */
using System;
using System.Collections.Generic;
using GPSData;
using Algorithm;
using PostProcess;
using Position;


namespace StaticBaselineSolve
{
    /// <summary>
    /// 为静态相对定位基线处理修改的类
    /// </summary>
    public partial class StaticSloveAd
    {
        /// <summary>
        /// Returns false if Staticline has no float result for the mode, or if mode L1andL2Fix has
        /// no fixed result. Otherwise it returns true with four parallel lists in which entry k of
        /// Llist, AmIndexlist, WaveLenthlist and Alist all describe the same block. The out lists
        /// are created before any early return, so a caller gets empty lists, not nulls, on
        /// failure. True is also returned when no epoch qualifies and the lists stay empty.
        /// </summary>
        public bool iGetFixSolveLL(StaticSloveMode SolvModeUsed, List<AmresultInfo> AmFloatList, out List<Matrix> Llist, out List<int[]> AmIndexlist, out List<double[]> WaveLenthlist,out List<Matrix> Alist)
        {
            // The Li_A pair weights the two phases of satellites below PRN 35. The Lo_A pair
            // weights those strictly between 35 and 67, and the Lo_B pair weights those above 67.
            // Any mode not handled below leaves all six at zero.
            double VDcombine_Li_A1=0, VDcombine_Li_A2=0, VDcombine_Lo_A1=0, VDcombine_Lo_A2=0, VDcombine_Lo_B1=0, VDcombine_Lo_B2=0;
            Llist = new List<Matrix>();
            AmIndexlist = new List<int[]>();
            WaveLenthlist = new List<double[]>();
            Alist = new List<Matrix>();
            // Only the existence of the float result is checked here. Its contents are not read
            // further in this method, and the float ambiguities arrive through AmFloatList
            // instead.
            StaticSloveFloatResult FloatResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (FloatResult==null)
            {
                return false;
            }
            // The fixed result is always looked up under L0MWandL1Fix, whatever the mode. It may
            // be null in every mode except L1andL2Fix, because only the L1andL2Fix branches read
            // AmFixedList.
            StaticSloveFixedResult FixedResult=Staticline.SolveResultManage.GetFixedResult(StaticSloveMode.L0MWandL1Fix);
            {
                // Selects the coefficient pair (A1, A2) for each group. Examples: (1,0) keeps only
                // the first phase, (0,1) only the second, (1,-1) their difference and (1,1) their
                // sum.
                if (SolvModeUsed == StaticSloveMode.L1Float | SolvModeUsed == StaticSloveMode.NoIonAm)
                {
                    VDcombine_Li_A1 = 1;
                    VDcombine_Li_A2 = 0;
                    VDcombine_Lo_A1 = 1;
                    VDcombine_Lo_A2 = 0;
                    VDcombine_Lo_B1 = 1;
                    VDcombine_Lo_B2 = 0;
                }
                else if (SolvModeUsed == StaticSloveMode.L2Float)
                {
                    VDcombine_Li_A1 = 0;
                    VDcombine_Li_A2 = 1;
                    VDcombine_Lo_A1 = 0;
                    VDcombine_Lo_A2 = 1;
                    VDcombine_Lo_B1 = 0;
                    VDcombine_Lo_B2 = 1;
                }
                else if (SolvModeUsed == StaticSloveMode.L0MWandL1Fix)
                {
                    VDcombine_Li_A1 = 1;
                    VDcombine_Li_A2 = -1;
                    VDcombine_Lo_A1 = 1;
                    VDcombine_Lo_A2 = -1;
                    VDcombine_Lo_B1 = 1;
                    VDcombine_Lo_B2 = -1;
                }
                else if (SolvModeUsed == StaticSloveMode.L0MWFloat)
                {
                    VDcombine_Li_A1 = 1;
                    VDcombine_Li_A2 = 1;
                    VDcombine_Lo_A1 = 1;
                    VDcombine_Lo_A2 = 1;
                    VDcombine_Lo_B1 = 1;
                    VDcombine_Lo_B2 = 1;
                }
                else if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                {
                    // L1andL2Fix later reads FixedResult.AmFixedList for every satellite, so the
                    // method stops here rather than failing inside the epoch loop.
                    if (FixedResult==null)
                    {
                        return false;
                    }
                    // Fixed coefficient literals are used for the first and third groups. The
                    // second group's pair stays at zero here because it is recomputed per
                    // satellite from that satellite's channel frequencies.
                    VDcombine_Li_A1 = 2.54572778016316;
                    VDcombine_Li_A2 = -1.983683984542722;
                    VDcombine_Lo_A1 = 0;
                    VDcombine_Lo_A2 = 0;
                    VDcombine_Lo_B1 = 2.4871683136169254;
                    VDcombine_Lo_B2 = -1.9232363106605321;

                }

                // These initial values serve only the first group. The third-group branch
                // overwrites both, and the second-group branch derives them from the channel
                // frequencies before Lambda is scaled.
                double Lmda = 0.5620437956204379;
                double mlamda = 1.983683984542722;

                // The first- and third-group combined wavelengths and Ioef values depend only on
                // the mode, so they are computed once for all epochs. The second group's depend on
                // each satellite's channel and are computed inside the loop.
                double wave_l=GetCombinedWavelength(VDcombine_Li_A1, VDcombine_Li_A2, 1575420000.0, 1227600000.0);
                double wave_l_glo=0;
                double wave_l_cmp =GetCombinedWavelength(VDcombine_Lo_B1, VDcombine_Lo_B2, 1561098000.0, 1207140000.0);
                double ioef=GetCombinedIoef(VDcombine_Li_A1, VDcombine_Li_A2, 1575420000.0, 1227600000.0);
                double ioefglo=0;
                double ioef_cmp = GetCombinedIoef(VDcombine_Lo_B1, VDcombine_Lo_B2, 1561098000.0, 1207140000.0);

                // A copy of PosB is passed as the second position to every GetPhaseModSdf call in
                // the loop.
                SpatialPosition Po = PosB.Clone();
                Matrix A = new Matrix();

                int prn = -1,prnG=-1,prnC=-1;

                double ECutAngle = 35.0;
                double l = 0.0, m = 0.0;
                int i1 = 0, i2 = 0;

                i1 = 0;
                i2 = 0;
                l = 0.0;
                m = 0.0;

                // Each design row has three columns, one per coordinate of the difference between
                // a satellite's vector and its reference satellite's vector. Fixobj sums BᵀPB over
                // every block added.
                int dim = 3;
                Matrix Fixobj = new Matrix(dim, dim);
                for (int i = 0; i < this.SdEpochList.Count; ++i)
                {
                    SdObsData sdepoch = SdEpochList[i];

                    // The first solve period whose inclusive StartIndex..EndIndex range contains
                    // epoch i is used. Epochs outside every period are skipped.
                    int solvePeriodIndex = -1;
                    for (int j = 0; j < SolvePeriodList.Count; j++)
                    {
                        if (i >= SolvePeriodList[j].StartIndex && i <= SolvePeriodList[j].EndIndex)
                        {
                            solvePeriodIndex = j;
                            break;
                        }
                    }
                    if (solvePeriodIndex == -1)
                        continue;

                    // A period with no reference satellite in any group cannot give differenced
                    // rows, so the epoch is skipped.
                    if (SolvePeriodList[solvePeriodIndex].RefSate == -1 && SolvePeriodList[solvePeriodIndex].RefSateGlo == -1 && SolvePeriodList[solvePeriodIndex].RefSateCmp==-1)
                        continue;

                    prn = SolvePeriodList[solvePeriodIndex].RefSate;
                    prnG = SolvePeriodList[solvePeriodIndex].RefSateGlo;
                    prnC = SolvePeriodList[solvePeriodIndex].RefSateCmp;

                    double[] RefSatePos;
                    double RefSatePosDiffSdObs = 0;
                    double[] RefSatePosGlo;
                    double RefSatePosDiffSdObsGlo = 0;
                    double[] RefSatePosCmp;
                    double RefSatePosDiffSdObsCmp = 0;
                    double ioefglo_forRef = 0, AmFltvalue1Glo1mGlo2_forRef = 0;
                    bool isHasRefL1 = false, isHasRefL2 = false,isHasRefCmp=false;
                    RefSatePos = new double[] { 0, 0, 0 };
                    RefSatePosGlo = new double[] { 0, 0, 0 };
                    RefSatePosCmp = new double[] { 0, 0, 0 };
                    // The reference terms are built only if the reference satellite is observed in
                    // this epoch. Its model value is reduced by the GetSdAntiCorrection term so
                    // that rover and reference are corrected alike before differencing.
                    if (sdepoch.prnForSolve.Contains(prn))
                    {
                        sdepoch.GetPhaseModSdf(ioef, prn, PosA, Po, out RefSatePos, out RefSatePosDiffSdObs);
                        double AFltvalue1_ForRef = GetSdAntiCorrection(VDcombine_Li_A1, VDcombine_Li_A2, Constant.B1,
                                                    Constant.B2, sdepoch.AEle[prn], sdepoch.BEle[prn]);
                        RefSatePosDiffSdObs = RefSatePosDiffSdObs - AFltvalue1_ForRef;
                        isHasRefL1 = true;
                    }
                    // For the second group, frequencies come from the satellite's channel. In
                    // L1andL2Fix, the coefficients become f1²/(f1²−f2²) and −f1·f2/(f1²−f2²). For
                    // example, with frequencies in the ratio 9:7 that gives 81/32 ≈ 2.53 and
                    // −63/32 ≈ −1.97. These assignments also persist into later satellites and
                    // epochs.
                    if (sdepoch.prnForSolve.Contains(prnG))
                    {
                        double L1fre = Constant.GetGloL1Fre((int)sdepoch.channel[prnG]);
                        double L2fre = Constant.GetGloL2Fre((int)sdepoch.channel[prnG]);
                        if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                        {
                            VDcombine_Lo_A1 = L1fre * L1fre / (L1fre * L1fre - L2fre * L2fre);
                            VDcombine_Lo_A2 = -L1fre * L2fre / (L1fre * L1fre - L2fre * L2fre);
                        }
                        ioefglo_forRef = GetCombinedIoef(VDcombine_Lo_A1, VDcombine_Lo_A2, L1fre, L2fre);
                        sdepoch.GetPhaseModSdf(ioefglo_forRef, prnG, PosA, Po, out RefSatePosGlo, out RefSatePosDiffSdObsGlo);
                        double AFltvalue1Glo1_ForRef = GetSdAntiCorrection(VDcombine_Lo_A1, VDcombine_Lo_A2, Constant.C / L1fre,
                        Constant.C / L2fre, sdepoch.AEle[prnG], sdepoch.BEle[prnG]);
                        RefSatePosDiffSdObsGlo = RefSatePosDiffSdObsGlo - AFltvalue1Glo1_ForRef;
                        // The reference's own combined wavelength is kept because a rover on
                        // another channel has a different wavelength. The mismatch is corrected
                        // later using the reference ambiguity from AmbiguityList.
                        AmFltvalue1Glo1mGlo2_forRef = GetCombinedWavelength(VDcombine_Lo_A1, VDcombine_Lo_A2, L1fre, L2fre);
                        isHasRefL2 = true;
                    }
                    if (sdepoch.prnForSolve.Contains(prnC))
                    {
                        sdepoch.GetPhaseModSdf(ioef_cmp, prnC, PosA, Po, out RefSatePosCmp, out RefSatePosDiffSdObsCmp);
                        double AFltvalue1_For_CMPRef = GetSdAntiCorrection(VDcombine_Lo_B1, VDcombine_Lo_B2, Constant.B1_CMP,
                                                    Constant.B2_CMP, sdepoch.AEle[prnC], sdepoch.BEle[prnC]);
                        RefSatePosDiffSdObsCmp = RefSatePosDiffSdObsCmp - AFltvalue1_For_CMPRef;
                        isHasRefCmp = true;
                    }

                    // If no group's reference satellite is present in this epoch, nothing can be
                    // differenced and the epoch adds no block.
                    if (isHasRefL1 == false && isHasRefL2 == false && isHasRefCmp==false)
                        continue;


                    double Cdis = 0;
                    double FltValue1_Rove=0;
                    // The list is keyed by PRN, so the rows of B, ISDif and Lambda come out in
                    // ascending PRN order. A PRN appearing twice in prnForSolve would make Add
                    // throw.
                    SortedList<int, int[]> prn_AmIndexList = new SortedList<int, int[]>();
                    for (int prnindex = 0; prnindex < sdepoch.prnForSolve.Count; ++prnindex)
                    {
                        int prntmp = sdepoch.prnForSolve[prnindex];
                        // Reference satellites are skipped because each row is a difference
                        // against them.
                        if (prntmp == prn || prntmp == prnG || prntmp == prnC)
                            continue;

                        // Each satellite needs a float ambiguity entry whose inclusive epoch range
                        // covers i. In L1andL2Fix it also needs a fixed entry. The AmbiguityList
                        // entry is required only for the second group, whose rows read RefSdAM1
                        // and RefSdAM2.
                        int AmFloatIndex = -1;
                        int AmFloatIndex_for_L2 = -1;
                        int AmIndex = -1;
                        for (int j = 0; j < AmFloatList.Count; j++)
                        {
                            if (AmFloatList[j].Prn == prntmp && i >= AmFloatList[j].StartIndex && i <= AmFloatList[j].EndIndex)
                            {
                                AmFloatIndex = j;
                                break;
                            }
                        }

                        if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                        {
                            for (int j = 0; j < FixedResult.AmFixedList.Count; j++)
                            {
                                if (FixedResult.AmFixedList[j].Prn == prntmp && i >= FixedResult.AmFixedList[j].StartIndex && i <= FixedResult.AmFixedList[j].EndIndex)
                                {
                                    AmFloatIndex_for_L2 = j;
                                    break;
                                }
                            }
                        }
                        for (int j = 0; j < AmbiguityList.Count; j++)
                        {
                            if (AmbiguityList[j].Prn == prntmp && i >= AmbiguityList[j].StartIndex && i <= AmbiguityList[j].EndIndex)
                            {
                                AmIndex = j;
                                break;
                            }
                        }
                        if (AmFloatIndex == -1)
                            continue;
                        if (SolvModeUsed == StaticSloveMode.L1andL2Fix && AmFloatIndex_for_L2 == -1)
                        {
                            continue;
                        }
                        if (AmIndex==-1 && (prntmp>35 && prntmp<67))
                        {
                            continue;
                        }
                        // The triple stores the AmFloatList index, the AmFixedList index (−1
                        // unless L1andL2Fix) and the AmbiguityList index, in that order. Later
                        // code reads them by position 0, 1 and 2.
                        int[] indexint=new int[]{AmFloatIndex,AmFloatIndex_for_L2,AmIndex};
                        prn_AmIndexList.Add(prntmp, indexint);
                    }

                    int pAmNumber = prn_AmIndexList.Keys.Count;
                    Matrix B = new Matrix(pAmNumber, dim);
                    Matrix ISDif = new Matrix(pAmNumber, 1);
                    // P is the identity over the kept satellites, so every row has weight 1.
                    Matrix P = new Matrix(pAmNumber, pAmNumber);
                    double[] Lambda = new double[pAmNumber];
                    double wavelength = 0;
                    double[] roverpos = new double[3];
                    int ia;
                    for (ia=0;ia<prn_AmIndexList.Keys.Count;ia++)
                    {
                        int proveprn = prn_AmIndexList.Keys[ia];
                        wavelength = 0;

                        // The satellite's group is chosen by PRN range, and that group's reference
                        // must have been found in this epoch. The single & evaluates both
                        // operands, which is harmless here because neither has side effects.
                        if (proveprn<35 & isHasRefL1)
                        {
                            sdepoch.GetPhaseModSdf(ioef, proveprn, PosA, Po, out roverpos, out Cdis);
                            double CAFltvalue1_Rove = GetSdAntiCorrection(VDcombine_Li_A1, VDcombine_Li_A2, Constant.B1,
                                                        Constant.B2, sdepoch.AEle[proveprn], sdepoch.BEle[proveprn]);
                            Cdis -= CAFltvalue1_Rove;
                            B[ia, 0] = (roverpos[0] - RefSatePos[0]);
                            B[ia, 1] = (roverpos[1] - RefSatePos[1]);
                            B[ia, 2] = (roverpos[2] - RefSatePos[2]);

                            // The row value is the rover's combined phase in metres minus its
                            // corrected model, minus the same quantity for the reference
                            // satellite. This removes terms common to both satellites.
                            FltValue1_Rove = wave_l * (VDcombine_Li_A1 * sdepoch.L1[proveprn] +VDcombine_Li_A2 * sdepoch.L2[proveprn]) - Cdis
                                    - (wave_l * (VDcombine_Li_A1 * sdepoch.L1[prn] + VDcombine_Li_A2 * sdepoch.L2[prn]) - RefSatePosDiffSdObs);
                            if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                            {
                                double NCombinCalued = FixedResult.AmFixedList[prn_AmIndexList[proveprn][1]].NCombinCalued;
                                Lmda = 0.5620437956204379;
                                mlamda = 1.983683984542722;
                                // In L1andL2Fix the fixed combination ambiguity is removed as
                                // mlamda·N wavelengths. For example, with N = 3 and mlamda ≈ 1.98,
                                // about 5.95·wave_l is subtracted.
                                FltValue1_Rove = FltValue1_Rove +( 0 - mlamda * NCombinCalued) * wave_l;
                            }
                            else
                            {
                                // In the other modes m is zero, so the row value is left
                                // unchanged.
                                m = 0; 
                                FltValue1_Rove = FltValue1_Rove - m * wave_l;
                            }
                            wavelength = wave_l;
                        }
                        else if ((proveprn > 35 && proveprn < 67) & isHasRefL2)
                        {
                            double L1fre = Constant.GetGloL1Fre((int)sdepoch.channel[proveprn]);
                            double L2fre = Constant.GetGloL2Fre((int)sdepoch.channel[proveprn]);
                            if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                            {
                                VDcombine_Lo_A1 = L1fre * L1fre / (L1fre * L1fre - L2fre * L2fre);
                                VDcombine_Lo_A2 = -L1fre * L2fre / (L1fre * L1fre - L2fre * L2fre);
                            }
                            wave_l_glo = GetCombinedWavelength(VDcombine_Lo_A1, VDcombine_Lo_A2, L1fre, L2fre);
                            ioefglo = GetCombinedIoef(VDcombine_Lo_A1, VDcombine_Lo_A2, L1fre, L2fre);

                            sdepoch.GetPhaseModSdf(ioefglo, proveprn, PosA, Po, out roverpos, out Cdis);
                            double AFltvalue1Glo1 = GetSdAntiCorrection(VDcombine_Lo_A1, VDcombine_Lo_A2, Constant.C / L1fre,
                                Constant.C / L2fre, sdepoch.AEle[proveprn], sdepoch.BEle[proveprn]);
                            Cdis -= AFltvalue1Glo1;
                            B[ia, 0] = (roverpos[0] - RefSatePosGlo[0]);
                            B[ia, 1] = (roverpos[1] - RefSatePosGlo[1]);
                            B[ia, 2] = (roverpos[2] - RefSatePosGlo[2]);

                            // Besides the usual rover-minus-reference difference, the last term
                            // multiplies the wavelength difference between rover and reference
                            // channel by the reference's combined ambiguity. When both channels
                            // share a wavelength this term is zero.
                            FltValue1_Rove = wave_l_glo * (VDcombine_Lo_A1 * sdepoch.L1[proveprn] +VDcombine_Lo_A2 * sdepoch.L2[proveprn]) - Cdis
                                    - (AmFltvalue1Glo1mGlo2_forRef * (VDcombine_Lo_A1 * sdepoch.L1[prnG] + VDcombine_Lo_A2 * sdepoch.L2[prnG]) - RefSatePosDiffSdObsGlo)
                                    - (wave_l_glo - AmFltvalue1Glo1mGlo2_forRef) * (VDcombine_Lo_A1 * AmbiguityList[prn_AmIndexList[proveprn][2]].RefSdAM1 + VDcombine_Lo_A2 * AmbiguityList[prn_AmIndexList[proveprn][2]].RefSdAM2);

                            if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                            {
                                double NCombinCalued = FixedResult.AmFixedList[prn_AmIndexList[proveprn][1]].NCombinCalued;
                                // Both factors follow from the channel frequencies. For a 9:7
                                // ratio, Lmda = 9/16 = 0.5625 and mlamda = 63/32 ≈ 1.97.
                                Lmda = L1fre / (L1fre + L2fre);
                                mlamda = (L1fre * L2fre)/(L1fre*L1fre-L2fre*L2fre);
                                FltValue1_Rove = FltValue1_Rove + (0 - mlamda * NCombinCalued) * wave_l_glo;
                            }
                            else
                            {
                                m = 0;
                                FltValue1_Rove = FltValue1_Rove - m * wave_l_glo;
                            }
                            wavelength = wave_l_glo;
                        }
                        else if (proveprn > 67 & isHasRefCmp)
                        {
                            // The third group mirrors the first group's steps, using the
                            // mode-level Lo_B coefficients, its own combined wavelength and Ioef,
                            // and the Constant.B1_CMP/B2_CMP values.
                            sdepoch.GetPhaseModSdf(ioef_cmp, proveprn, PosA, Po, out roverpos, out Cdis);
                            double AFltvalue1_cmp = GetSdAntiCorrection(VDcombine_Lo_B1, VDcombine_Lo_B2, Constant.B1_CMP,
                                                        Constant.B2_CMP, sdepoch.AEle[proveprn], sdepoch.BEle[proveprn]);
                            Cdis -= AFltvalue1_cmp;
                            B[ia, 0] = (roverpos[0] - RefSatePosCmp[0]);
                            B[ia, 1] = (roverpos[1] - RefSatePosCmp[1]);
                            B[ia, 2] = (roverpos[2] - RefSatePosCmp[2]);

                            FltValue1_Rove = wave_l_cmp * (VDcombine_Lo_B1 * sdepoch.L1[proveprn] + VDcombine_Lo_B2 * sdepoch.L2[proveprn]) - Cdis
                                    - (wave_l_cmp * (VDcombine_Lo_B1 * sdepoch.L1[prnC] + VDcombine_Lo_B2 * sdepoch.L2[prnC]) - RefSatePosDiffSdObsCmp);
                            if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                            {
                                double NCombinCalued = FixedResult.AmFixedList[prn_AmIndexList[proveprn][1]].NCombinCalued;
                                Lmda = 0.5639320029563932;
                                mlamda = 1.9232363106605321;
                                FltValue1_Rove = FltValue1_Rove + (0 - mlamda * NCombinCalued) * wave_l_cmp;
                            }
                            else
                            {
                                m = 0;
                                FltValue1_Rove = FltValue1_Rove - m * wave_l_cmp;
                            }
                            wavelength = wave_l_cmp;
                        }
                        else
                        {
                            continue;
                        }



                        P[ia, ia] = 1;
                        ISDif[ia, 0] = FltValue1_Rove;
                        // In L1andL2Fix the stored wavelength is scaled by Lmda. For example, a
                        // wavelength w in the first group becomes about 0.562·w. Other modes store
                        // the combined wavelength unchanged.
                        if (SolvModeUsed == StaticSloveMode.L1andL2Fix)
                        {
                            Lambda[ia] = Lmda * wavelength;
                        }
                        else
                        {
                            Lambda[ia] = (wavelength);
                        }
                    }

                    Fixobj += B.Transpose() * P * B;
                    Llist.Add(ISDif);

                    // The ambiguity indices are taken from position 0 of each triple, in the same
                    // PRN order as the rows. Each row of ISDif therefore lines up with an entry in
                    // AmFloatList.
                    int[] TmpAmIndex = new int[pAmNumber];
                    for (int k = 0; k < pAmNumber; k++)
                    {
                        int prn_key = prn_AmIndexList.Keys[k];
                        TmpAmIndex[k] = prn_AmIndexList[prn_key][0];
                    }
                    AmIndexlist.Add(TmpAmIndex);
                    WaveLenthlist.Add(Lambda);
                    Alist.Add(B);

                    // In NoIonAm a second block is built for the same satellites using the second
                    // frequency alone (coefficients 0 and 1), so each epoch adds two entries to
                    // every list.
                    if (SolvModeUsed==StaticSloveMode.NoIonAm)
                    {
                        // The flags are cleared so that only references found again with the (0,1)
                        // coefficients enable rows in this second block.
                        isHasRefL1 = isHasRefL2 = isHasRefCmp = false;
                        if (sdepoch.prnForSolve.Contains(prn))
                        {
                            // The Ioef value is a fixed literal here instead of a GetCombinedIoef
                            // result. The second group computes its value from the channel
                            // frequencies.
                            double ioeftmp = 1.6469444444444445;
                            sdepoch.GetPhaseModSdf(ioeftmp, prn, PosA, Po, out RefSatePos, out RefSatePosDiffSdObs);
                            double AFltvalue1_ForRef = GetSdAntiCorrection(0, 1, Constant.B1,
                                                        Constant.B2, sdepoch.AEle[prn], sdepoch.BEle[prn]);
                            RefSatePosDiffSdObs = RefSatePosDiffSdObs - AFltvalue1_ForRef;
                            isHasRefL1 = true;
                        }
                        if (sdepoch.prnForSolve.Contains(prnG))
                        {
                            double L1fre = Constant.GetGloL1Fre((int)sdepoch.channel[prnG]);
                            double L2fre = Constant.GetGloL2Fre((int)sdepoch.channel[prnG]);
                            double ioeftmpGlo = GetCombinedIoef(0, 1, L1fre, L2fre);
                            sdepoch.GetPhaseModSdf(ioeftmpGlo, prnG, PosA, Po, out RefSatePosGlo, out RefSatePosDiffSdObsGlo);
                            double AFltvalue1Glo1_ForRef = GetSdAntiCorrection(0, 1, Constant.C / L1fre,
                            Constant.C / L2fre, sdepoch.AEle[prnG], sdepoch.BEle[prnG]);
                            RefSatePosDiffSdObsGlo = RefSatePosDiffSdObsGlo - AFltvalue1Glo1_ForRef;
                            AmFltvalue1Glo1mGlo2_forRef = GetCombinedWavelength(0, 1, L1fre, L2fre);
                            isHasRefL2 = true;
                        }
                        if (sdepoch.prnForSolve.Contains(prnC))
                        {
                            double ioeftmp = 1.7032461936225223;
                            sdepoch.GetPhaseModSdf(ioeftmp, prnC, PosA, Po, out RefSatePosCmp, out RefSatePosDiffSdObsCmp);
                            double AFltvalue1_For_CMPRef = GetSdAntiCorrection(0, 1, Constant.B1_CMP,
                                                        Constant.B2_CMP, sdepoch.AEle[prnC], sdepoch.BEle[prnC]);
                            RefSatePosDiffSdObsCmp = RefSatePosDiffSdObsCmp - AFltvalue1_For_CMPRef;
                            isHasRefCmp = true;
                        }

                        // This continue skips only the second block. The first block of this epoch
                        // has already been added to all four lists.
                        if (isHasRefL1 == false && isHasRefL2 == false && isHasRefCmp == false)
                            continue;

                        // The new matrices have the same size and PRN order as the first block, so
                        // row k in both blocks refers to the same satellite.
                        B = new Matrix(pAmNumber, dim);
                        ISDif = new Matrix(pAmNumber, 1);
                        P = new Matrix(pAmNumber, pAmNumber);
                        Lambda = new double[pAmNumber];
                        for (ia = 0; ia < prn_AmIndexList.Keys.Count; ia++)
                        {
                            int proveprn = prn_AmIndexList.Keys[ia];
                            wavelength = 0;

                            if (proveprn < 35 & isHasRefL1)
                            {
                                double ioeftmp = 1.6469444444444445;
                                // Constant.B2 is used directly as the wavelength. It is the same
                                // value passed to GetSdAntiCorrection, where the second group
                                // passes C divided by the frequency.
                                double wave_l_tmp = Constant.B2;
                                sdepoch.GetPhaseModSdf(ioeftmp, proveprn, PosA, Po, out roverpos, out Cdis);
                                double AFltvalue1_Rove = GetSdAntiCorrection(0, 1, Constant.B1,
                                                            Constant.B2, sdepoch.AEle[proveprn], sdepoch.BEle[proveprn]);
                                Cdis -= AFltvalue1_Rove;
                                B[ia, 0] = (roverpos[0] - RefSatePos[0]);
                                B[ia, 1] = (roverpos[1] - RefSatePos[1]);
                                B[ia, 2] = (roverpos[2] - RefSatePos[2]);

                                FltValue1_Rove = wave_l_tmp * (0 * sdepoch.L1[proveprn] + 1 * sdepoch.L2[proveprn]) - Cdis
                                        - (wave_l_tmp * (0 * sdepoch.L1[prn] + 1 * sdepoch.L2[prn]) - RefSatePosDiffSdObs);

                                wavelength = wave_l_tmp;
                            }
                            else if ((proveprn > 35 && proveprn < 67) & isHasRefL2)
                            {
                                double L1fre = Constant.GetGloL1Fre((int)sdepoch.channel[proveprn]);
                                double L2fre = Constant.GetGloL2Fre((int)sdepoch.channel[proveprn]);
                                double ioeftmpGlo = GetCombinedIoef(0, 1, L1fre, L2fre);
                                wave_l_glo = GetCombinedWavelength(0, 1, L1fre, L2fre);

                                sdepoch.GetPhaseModSdf(ioeftmpGlo, proveprn, PosA, Po, out roverpos, out Cdis);
                                double AFltvalue1Glo1 = GetSdAntiCorrection(0, 1, Constant.C / L1fre,
                                    Constant.C / L2fre, sdepoch.AEle[proveprn], sdepoch.BEle[proveprn]);
                                Cdis -= AFltvalue1Glo1;

                                B[ia, 0] = (roverpos[0] - RefSatePosGlo[0]);
                                B[ia, 1] = (roverpos[1] - RefSatePosGlo[1]);
                                B[ia, 2] = (roverpos[2] - RefSatePosGlo[2]);


                                // The structure matches the first block's second-group rows, but
                                // uses the (0,1) pair. This leaves only the second phase and
                                // RefSdAM2.
                                FltValue1_Rove = wave_l_glo * (0 * sdepoch.L1[proveprn] + 1 * sdepoch.L2[proveprn]) - Cdis
                                        - (AmFltvalue1Glo1mGlo2_forRef * (0 * sdepoch.L1[prnG] + 1 * sdepoch.L2[prnG]) - RefSatePosDiffSdObsGlo)
                                        - (wave_l_glo - AmFltvalue1Glo1mGlo2_forRef) * (0 * AmbiguityList[prn_AmIndexList[proveprn][2]].RefSdAM1 + 1 * AmbiguityList[prn_AmIndexList[proveprn][2]].RefSdAM2);

                                wavelength = wave_l_glo;

                            }
                            else if (proveprn > 67 & isHasRefCmp)
                            {
                                double ioeftmp = 1.7032461936225223;
                                // Constant.B2_CMP serves as the wavelength here, in the same way
                                // that Constant.B2 does for the first group.
                                double wave_l_tmp = Constant.B2_CMP;
                                sdepoch.GetPhaseModSdf(ioeftmp, proveprn, PosA, Po, out roverpos, out Cdis);
                                double AFltvalue1_cmp = GetSdAntiCorrection(0, 1, Constant.B1_CMP,
                                                            Constant.B2_CMP, sdepoch.AEle[proveprn], sdepoch.BEle[proveprn]);
                                Cdis -= AFltvalue1_cmp;

                                B[ia, 0] = (roverpos[0] - RefSatePosCmp[0]);
                                B[ia, 1] = (roverpos[1] - RefSatePosCmp[1]);
                                B[ia, 2] = (roverpos[2] - RefSatePosCmp[2]);

                                FltValue1_Rove = wave_l_tmp * (0 * sdepoch.L1[proveprn] + 1 * sdepoch.L2[proveprn]) - Cdis
                                        - (wave_l_tmp * (0 * sdepoch.L1[prnC] + 1 * sdepoch.L2[prnC]) - RefSatePosDiffSdObsCmp);
                                wavelength = wave_l_tmp;
                            }
                            else
                            {
                                continue;
                            }
                            

                            P[ia, ia] = 1;
                            ISDif[ia, 0] = FltValue1_Rove;
                            // No Lmda scaling applies here, because this block exists only in
                            // NoIonAm.
                            Lambda[ia] = (wavelength);
                        }

                        Fixobj += B.Transpose() * P * B;
                        Llist.Add(ISDif);

                        TmpAmIndex = new int[pAmNumber];
                        for (int k = 0; k < pAmNumber; k++)
                        {
                            int prn_key = prn_AmIndexList.Keys[k];
                            // Second-block ambiguities are numbered after all first-block ones.
                            // For example, with 20 entries in AmFloatList, a satellite at float
                            // index 4 gets index 24 here.
                            TmpAmIndex[k] = prn_AmIndexList[prn_key][0] + AmFloatList.Count;
                        }
                        AmIndexlist.Add(TmpAmIndex);
                        WaveLenthlist.Add(Lambda);
                        Alist.Add(B);
                    }    
                }
                return true;
            }
        }

        /// <summary>
        /// Messages are posted only while isOutPutMsgOrStep is set. Each one is tagged as coming
        /// from a task and carries Staticline's LineName.
        /// </summary>
        public  void OutPutMessage(string ProcessStr, ProInfoType InfoType)
        {
            if (this.isOutPutMsgOrStep)
            {
                ProcessInfoEventArgs eve = new ProcessInfoEventArgs(ProcessStr, InfoType, ProInfoSourceType.Task,Staticline.LineName);
                Staticline.ProDoc.PostProinfoMsg(eve);
            }
        }

        /// <summary>
        /// Progress is forwarded to the same Staticline.ProDoc under the same flag, passing the
        /// current and total step counts as given.
        /// </summary>
        public  void OutPutSolveStep(int currentStep, int totalSteps, string stepMsg)
        {
            if (this.isOutPutMsgOrStep)
            {
                ProStepEventArgs eve = new ProStepEventArgs(1, currentStep, totalSteps, stepMsg);
                Staticline.ProDoc.PostStepMsg(eve);
            }
        }

    }
}
