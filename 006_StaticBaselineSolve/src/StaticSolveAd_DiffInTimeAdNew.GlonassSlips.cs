/*
 * Detects and repairs GLONASS carrier-phase cycle slips in single-differenced epochs. It splits
 * each satellite's data into continuous ambiguity arcs and then gives those arcs rounded reference
 * ambiguities taken from the period's reference satellite. iFixGLOSlips walks SdEpochList in order
 * and differences each satellite's phase-minus-model residual against the residual it last stored.
 * VoteCyclySlip clusters those differences: the majority group sets a common shift, and the other
 * members count as slipped. Integer slips are subtracted from L1/L2 in place and carried forward,
 * unresolved stretches are removed from prnForSolve, and closed arcs are appended to
 * AmbiguityList. iFixGLOSdRefAmb works on that list: it estimates the reference arcs' ambiguities
 * from smoothed code and replaces every other GLONASS arc in the period by its overlaps with them,
 * found through GetComArea.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StaticBaselineSolve
{
    //差分超宽巷+差分时间式载波相位模糊度求解
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// Per-satellite state is kept in arrays indexed directly by PRN. dPhDevAndMb1/2 hold the
        /// epoch index and residual last stored for each frequency, and repairedL1Cycles/L2Cycles
        /// the running integer corrections. AmbiStart/AmbiEnd hold the open arc, SoluteMode the run
        /// of consecutive slip-free epochs, and AmFloatEpNum the run of epochs left unrepaired or
        /// bridged by a gap. Only PRNs 35 to 67 are processed epoch by epoch.
        /// </summary>
        public void iFixGLOSlips()
        {
            int i,j,k;
            int nfrelen = 1;
            double glofre1;
            double glofre2;
            double glowl1;
            double glowl2;
            double Cycelim;
            double minEpoch;
            double grotol;
            // nfrelen is 1 in the L1Fix and L2Fix modes and 2 otherwise. Each frequency block
            // below runs when nfrelen is 2 or its own single-frequency mode is selected.
            if (SolvModeSelected != PostProcess.StaticSloveMode.L1Fix && SolvModeSelected != PostProcess.StaticSloveMode.L2Fix)
                nfrelen = 2;
            minEpoch = Staticline.SolveConfig.MinSloveEpoch;
            Cycelim = Staticline.SolveConfig.Cyclelimit;
            grotol = Staticline.SolveConfig.GrossErrorTolerance;

            Position.SpatialPosition BaseStaPos = PosB.Clone();
            // Column 0 is the epoch index at which the residual in column 1 was stored, with -1
            // meaning nothing stored yet. Column 1 already has that epoch's repair removed, so the
            // next time difference starts from repaired phase.
            double[,] dPhDevAndMb1 = new double[171, 2];
            double[,] dPhDevAndMb2 = new double[171, 2];
            List<int> refSatlist = new List<int>();
            // Integer slip, in cycles, found for a PRN at the current epoch. It is reset for every
            // PRN in the epoch's list and applied in the final loop of the epoch.
            double[] Ifcb = new double[171];
            double[] Ifcb1 = new double[171];
            double[] repairedL1Cycles = new double[171];
            double[] repairedL2Cycles = new double[171];

            // AmFloatEpNum, SoluteMode, AmbiStart and AmbiEnd start at zero. The -1 sentinels are
            // only set by the period-change reset below.
            int[] AmFloatEpNum = new int[171];
            int[] AmbiStart = new int[171];
            int[] AmbiEnd = new int[171];
            int[] SoluteMode = new int[171];
            // Starting at -1 makes the first epoch that falls in any period trigger the reset,
            // which initialises the arc state.
            int lastperiod_listindex = -1;
            for (i = 0; i < SdEpochList.Count; i++)
            {
                int period = -1;
                // Linear search for the first period that contains epoch i. Epochs outside every
                // period are skipped without touching any state, so the next epoch's difference
                // spans them as a gap.
                for (j = 0; j < SolvePeriodList.Count; j++)
                {
                    if (i >= SolvePeriodList[j].StartIndex && i <= SolvePeriodList[j].EndIndex)
                    {
                        period = j;
                        break;
                    }
                }
                if (period == -1 )
                    continue;
                // On entering a new period, every open arc for PRNs 35 to 67 is closed before the
                // state is cleared, so arcs never cross a period boundary.
                if (period != lastperiod_listindex)
                {
                    for (j = 0; j < 171; j++)
                    {
                        if (j < 35 || j > 67)
                            continue;
                        // An arc is kept only if it covers at least minEpoch epochs. With minEpoch
                        // 10, start 100 and end 109 give 9 ≥ 9, so 10 epochs are kept, while end
                        // 108 is discarded.
                        if (AmbiEnd[j] - AmbiStart[j] >= minEpoch - 1 && AmbiEnd[j] > -1 && AmbiStart[j] > -1)
                        {
                            PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(j,AmbiStart[j],AmbiEnd[j]);
                            AmbiguityList.Add(ambi);
                        }
                        AmbiStart[j] = -1;
                        AmbiEnd[j] = -1;
                        dPhDevAndMb1[j,0] = -1;
                        dPhDevAndMb2[j,0] = -1;
                        AmFloatEpNum[j] = 0;
                        SoluteMode[j] = 0;
                    }
                }
                lastperiod_listindex = period;

                List<int> iCntPrio;
                List<int[]> GLO_Iinterval_List;
                double avgPseudorange,avgPseudorange1;
                double[] phdevlist, phdevlist1;
                double[] testdeve, testdeve1,cs;

                double wl;
                double sd_correct;
                iCntPrio = new List<int>(); //N+=1的卫星总数
                // Each entry is {prn, epochs since that PRN's residual was last stored} for
                // satellites whose previous epoch is not i-1.
                GLO_Iinterval_List = new List<int[]>();
                glofre1 = 1;
                glowl1 = GPSData.Constant.B1;
                // These are fresh per epoch, so PRNs not computed here keep a zero residual and
                // zero difference.
                phdevlist = new double[171];
                phdevlist1 = new double[171];
                testdeve = new double[171];
                testdeve1 = new double[171];
                for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                {
                    int prn = SdEpochList[i].prnForSolve[j];
                    Ifcb[prn] = 0;
                    Ifcb1[prn] = 0;
                    // repairedL1Cycles and repairedL2Cycles hold the integer corrections applied so far,
                    // so later raw observations get the same total shift and stay continuous with the
                    // repaired ones.
                    SdEpochList[i].L1[prn] = SdEpochList[i].L1[prn] - repairedL1Cycles[prn];
                    // Applying the accumulated corrections first means the differences computed
                    // below compare like with like across epochs.
                    SdEpochList[i].L2[prn] = SdEpochList[i].L2[prn] - repairedL2Cycles[prn];

                    if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L1Fix)
                    {
                        if (prn > 35 && prn < 67)
                        {
                            // The constant is scaled by the inverse square of the channel's L1
                            // frequency. The result is passed to GetPhaseModSdf as its
                            // frequency-dependent argument, and the L2 block repeats this with the
                            // L2 frequency.
                            glofre1 = 2.4819481764e+18 / Math.Pow(GPSData.Constant.GetGloL1Fre(SdEpochList[i].channel[prn]), 2);
                            glowl1 = GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]);
                            SdEpochList[i].GetPhaseModSdf(glofre1, prn, PosA, BaseStaPos, out cs, out testdeve[prn]);

                            sd_correct = GetSdAntiCorrection(1, 0, GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]), GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]),
                            SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]
                            );
                            testdeve[prn] = testdeve[prn] - sd_correct;
                            // Residual in range units: wavelength factor times the repaired phase
                            // in cycles, minus the model value reduced by the antenna correction.
                            testdeve[prn] = glowl1 * SdEpochList[i].L1[prn] - testdeve[prn];

                            if (dPhDevAndMb1[prn, 0] != -1)
                            {
                                // Epoch distance to the last stored residual. If it was stored at
                                // 40 and i is 41, wl is 1 and the PRN joins iCntPrio. If it was
                                // stored at 37, wl is 4: the three skipped epochs are added to
                                // AmFloatEpNum and the slip-free run restarts.
                                wl = i - dPhDevAndMb1[prn, 0];
                                if (wl == 1)
                                {
                                    iCntPrio.Add(prn);
                                }
                                else
                                {
                                    int[] v1 = new int[] { prn, (int)wl };
                                    GLO_Iinterval_List.Add(v1);

                                    AmFloatEpNum[prn] += (int)(i - dPhDevAndMb1[prn, 0] - 1);
                                    SoluteMode[prn] = 0;
                                }
                                // The time difference keeps only what changed since the stored
                                // epoch. A common receiver-clock shift appears equally in every
                                // satellite's value, while a slip shows as an outlier.
                                phdevlist[prn] = testdeve[prn] - dPhDevAndMb1[prn, 1];

                            }
                        }
                        else
                            continue;
                    }

                    // Unlike the L1 block, this one only forms the difference and does not touch
                    // iCntPrio, GLO_Iinterval_List or the counters.
                    if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L2Fix)
                    {
                        if (prn > 35 && prn < 67)
                        {
                            glofre2 = 2.4819481764e+18 / Math.Pow(GPSData.Constant.GetGloL2Fre(SdEpochList[i].channel[prn]), 2);
                            glowl2 = GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]);
                            SdEpochList[i].GetPhaseModSdf(glofre2, prn, PosA, BaseStaPos, out cs, out testdeve1[prn]);
                            double sd_correct1 = GetSdAntiCorrection(0, 1, GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]), GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]),
                            SdEpochList[i].AEle[prn], SdEpochList[i].BEle[prn]
                            );
                            testdeve1[prn] = testdeve1[prn] - sd_correct1;
                            testdeve1[prn] = glowl2 * SdEpochList[i].L2[prn] - testdeve1[prn];
                            if (dPhDevAndMb2[prn, 0] != -1)
                            {
                                phdevlist1[prn] = testdeve1[prn] - dPhDevAndMb2[prn, 1];

                            }
                        }
                        else
                            continue;
                    }
                }


                avgPseudorange = 0;
                // The slip group flags default to 1 so that a frequency that is not voted counts
                // as slip-free in the tests below.
                List<int> PrNwithslip = new List<int>(); avgPseudorange1 = 0;
                List<int> PrN1withslip = new List<int>();
                int L1slipgroup = 1; int L2slipgroup = 1;
                // Both frequencies vote over the same set of satellites, the ones continuous since
                // epoch i-1.
                if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L1Fix)
                    L1slipgroup = VoteCyclySlip(iCntPrio, phdevlist, ref avgPseudorange, ref PrNwithslip, 1);
                if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L2Fix)
                    L2slipgroup = VoteCyclySlip(iCntPrio, phdevlist1, ref avgPseudorange1, ref PrN1withslip, 2);

                // There are three outcomes. If both frequencies are consistent, every continuous
                // satellite extends its slip-free run. If no frequency's vote failed, slipped
                // satellites are handled one by one. Otherwise every continuous satellite has its
                // arc split here.
                if(L1slipgroup== 1 && L2slipgroup == 1)
                {
                    for (j = 0; j < iCntPrio.Count; j++)
                    {
                        int prn = iCntPrio[j];
                        SoluteMode[prn]++;
                        AmFloatEpNum[prn] = 0;
                    }
                }
                else if (L1slipgroup != -1 && L2slipgroup != -1)
                {
                    // Union of the satellites slipped on L1 or on L2, so each is handled once even
                    // when it slipped on both.
                    List<int> PrNslipAll = new List<int>(PrNwithslip);
                    for (j = 0; j < PrN1withslip.Count; j++)
                    {
                        if (PrNslipAll.IndexOf(PrN1withslip[j]) == -1)
                            PrNslipAll.Add(PrN1withslip[j]);
                    }
                    for (j = 0; j < PrNslipAll.Count; j++)
                    {
                        int prn = PrNslipAll[j];
                        int slipa;
                        int SoluteMode_tmp = 0;
                        // The slip-free run since the last break is still shorter than minEpoch,
                        // so it is discarded. With minEpoch 10, SoluteMode 4 and i 50, epochs 46
                        // to 49 lose the PRN, the arc closes at 45 and a new arc starts at 50.
                        if (SoluteMode[prn] > 0 && SoluteMode[prn] < minEpoch)
                        {
                            {
                                slipa = i - SoluteMode[prn];
                                for (k = slipa; k < i; k++)
                                {
                                    if (SdEpochList[k].prnForSolve.Contains(prn))
                                        SdEpochList[k].prnForSolve.Remove(prn);
                                }
                                SoluteMode_tmp = SoluteMode[prn];
                                SoluteMode[prn] = 1;
                                AmFloatEpNum[prn] = 0;
                                AmbiEnd[prn] = i - SoluteMode_tmp - 1;
                                if (AmbiEnd[prn] - AmbiStart[prn] >= minEpoch - 1 && AmbiEnd[prn] > -1  && AmbiStart[prn] > -1)
                                {
                                    PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(prn, AmbiStart[prn], AmbiEnd[prn]);
                                    AmbiguityList.Add(ambi);
                                }
                                AmbiStart[prn] = i;
                            }
                        }
                        else if (AmFloatEpNum[prn] >= minEpoch)
                        {
                            {
                                // The satellite has been unrepaired or gap-bridged for too long.
                                // With AmFloatEpNum 12 and i 80, epochs 68 to 79 lose the PRN and
                                // the arc closes at 67.
                                slipa = i - AmFloatEpNum[prn];
                                for (k = slipa; k < i; k++)
                                {
                                    if (SdEpochList[k].prnForSolve.Contains(prn))
                                        SdEpochList[k].prnForSolve.Remove(prn);
                                }
                                SoluteMode_tmp = AmFloatEpNum[prn];
                                SoluteMode[prn] = 1;
                                AmFloatEpNum[prn] = 0;
                                AmbiEnd[prn] = i - SoluteMode_tmp - 1;
                                if (AmbiEnd[prn] - AmbiStart[prn] >= minEpoch - 1 && AmbiEnd[prn] > -1 && AmbiStart[prn] > -1)
                                {
                                    PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(prn, AmbiStart[prn], AmbiEnd[prn]);
                                    AmbiguityList.Add(ambi);
                                }
                                AmbiStart[prn] = i;
                            }
                        }
                        else
                        {
                            // Otherwise the slip is repaired in whole cycles. The epoch counts as
                            // float, and the next slip-free run restarts from zero.
                            AmFloatEpNum[prn]++;
                            SoluteMode[prn] = 0;
                            double I1Phdev;
                            double I2Phdev;
                            double lambda1 = 0;
                            double lambda2 = 0;
                            bool L1ChannelFlag = false;
                            if (PrNwithslip.Contains(prn))
                            {
                                lambda1 = GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]);
                                // The majority mean is removed before rounding. For example, a
                                // difference of 0.62 with avgPseudorange 0.05 and a wavelength of
                                // 0.19 gives (0.57 / 0.19) rounded = 3 cycles.
                                I1Phdev = Math.Round((phdevlist[prn] - avgPseudorange) / lambda1);
                                // The satellite disagrees with the majority but by less than half
                                // a cycle. It is dropped from this epoch only, and no correction
                                // is stored.
                                if (I1Phdev == 0 && SdEpochList[i].prnForSolve.Contains(prn))
                                {
                                    SdEpochList[i].prnForSolve.Remove(prn);
                                }
                                else
                                {
                                    L1ChannelFlag = true;
                                    Ifcb[prn] = I1Phdev;
                                }
                            }
                            if (PrN1withslip.Contains(prn))
                            {
                                lambda2 = GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]);
                                I2Phdev = Math.Round((phdevlist1[prn] - avgPseudorange1) / lambda2);

                                if (I2Phdev == 0 && SdEpochList[i].prnForSolve.Contains(prn))
                                {
                                    // When the L2 slip rounds to zero, the satellite leaves this
                                    // epoch entirely, and any L1 correction just set is cleared
                                    // with it.
                                    if(L1ChannelFlag)
                                        Ifcb[prn] = 0;
                                    SdEpochList[i].prnForSolve.Remove(prn);
                                    continue;
                                }
                                else
                                {
                                    Ifcb1[prn] = I2Phdev;

                                }
                            }
                            continue;
                        }
                    }


                }
                else
                {
                    // A vote failed on some frequency: fewer than three satellites, a tie for the
                    // largest group, or a largest group of one. Every continuous satellite then
                    // starts a new arc at i. If neither short run applies, SoluteMode_tmp stays 0
                    // and the old arc ends at i-1.
                    for (j = 0; j < iCntPrio.Count; j++)
                    {
                        int prn = iCntPrio[j];
                        int slipa;
                        int SoluteMode_tmp = 0;
                        if (SoluteMode[prn] > 0 && SoluteMode[prn] < minEpoch)
                        {

                            slipa = i - SoluteMode[prn];
                            for (k = slipa; k < i; k++)
                            {
                                if (SdEpochList[k].prnForSolve.Contains(prn))
                                    SdEpochList[k].prnForSolve.Remove(prn);
                            }
                            SoluteMode_tmp = SoluteMode[prn];
                        }
                        else if (AmFloatEpNum[prn] >= minEpoch)
                        {
                            slipa = i - AmFloatEpNum[prn];
                            SoluteMode_tmp = AmFloatEpNum[prn];
                            for (k = slipa; k < i; k++)
                            {
                                if (SdEpochList[k].prnForSolve.Contains(prn))
                                    SdEpochList[k].prnForSolve.Remove(prn);
                            }
                        }
                        SoluteMode[prn] = 1;
                        AmFloatEpNum[prn] = 0;
                        AmbiEnd[prn] = i - SoluteMode_tmp - 1;
                        if (AmbiEnd[prn] - AmbiStart[prn] >= minEpoch - 1 && AmbiEnd[prn] > -1 && AmbiStart[prn] > -1)
                        {
                            PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(prn, AmbiStart[prn], AmbiEnd[prn]);
                            AmbiguityList.Add(ambi);
                        }
                        AmbiStart[prn] = i;
                    }

                }
                // The first-pass differences are saved because the gap loop overwrites other
                // satellites' entries. Each gap satellite restores its own value from these
                // copies.
                double[] phdevbase = (double[])phdevlist.Clone();
                double[] phdevbase1 = (double[])phdevlist1.Clone();
                for (j = 0; j < GLO_Iinterval_List.Count; j++)
                {
                    L1slipgroup =L2slipgroup= 1;
                    int intgerslip = GLO_Iinterval_List[j][0];
                    phdevlist[intgerslip] = phdevbase[intgerslip];
                    phdevlist1[intgerslip] = phdevbase1[intgerslip];
                    int smpperiod = GLO_Iinterval_List[j][1];
                    // The comparison set is the satellites present at both the earlier epoch and
                    // now, within PRNs 35 to 67. It is read after any removals made above. Each
                    // Remove is followed by k-- so the next element is not skipped.
                    List<int> PrNlist = new List<int>(SdEpochList[i - smpperiod].prnForSolve);
                    for (k = 0; k < PrNlist.Count; k++)
                    {
                        if (!SdEpochList[i].prnForSolve.Contains(PrNlist[k]))
                        {
                            PrNlist.Remove(PrNlist[k]);
                            k--;
                        }
                        else if (PrNlist[k] < 35 || PrNlist[k] > 67)
                        {
                            PrNlist.Remove(PrNlist[k]);
                            k--;
                        }
                    }

                    double Itemtest = 0;
                    // Other satellites' residuals are recomputed at the earlier epoch, using that
                    // epoch's channel and already-repaired phase. Their differences then span the
                    // same smpperiod epochs as the gap satellite's own difference against its
                    // stored value.
                    for (k = 0; k < PrNlist.Count; k++)
                    {
                        int prn = PrNlist[k];
                        if (prn == intgerslip)
                            continue;
                        if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L1Fix)
                        {
                            if (prn > 35 && prn < 67)
                            {
                                glofre1 = 2.4819481764e+18 / (Math.Pow(GPSData.Constant.GetGloL1Fre(SdEpochList[i - smpperiod].channel[prn]), 2));
                                glowl1 = GPSData.Constant.GetGloL1B1(SdEpochList[i - smpperiod].channel[prn]);
                                SdEpochList[i - smpperiod].GetPhaseModSdf(glofre1, prn, PosA, BaseStaPos, out cs, out Itemtest);

                                sd_correct = GetSdAntiCorrection(1, 0, GPSData.Constant.GetGloL1B1(SdEpochList[i - smpperiod].channel[prn]), GPSData.Constant.GetGloL2B2(SdEpochList[i - smpperiod].channel[prn]),
        SdEpochList[i - smpperiod].AEle[prn], SdEpochList[i - smpperiod].BEle[prn]);
                                Itemtest -= sd_correct;
                                Itemtest = glowl1 * SdEpochList[i - smpperiod].L1[prn] - Itemtest;
                                phdevlist[prn] = testdeve[prn] - Itemtest;

                            }
                            else
                                continue;
                        }
                        if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L2Fix)
                        {
                            if (prn > 35 && prn < 67)
                            {
                                glofre2 = 2.4819481764e+18 / Math.Pow(GPSData.Constant.GetGloL2Fre(SdEpochList[i - smpperiod].channel[prn]), 2);
                                glowl2 = GPSData.Constant.GetGloL2B2(SdEpochList[i - smpperiod].channel[prn]);
                                SdEpochList[i - smpperiod].GetPhaseModSdf(glofre2, prn, PosA, BaseStaPos, out cs, out Itemtest);
                                double sd_correct1 = GetSdAntiCorrection(0, 1, GPSData.Constant.GetGloL1B1(SdEpochList[i - smpperiod].channel[prn]), GPSData.Constant.GetGloL2B2(SdEpochList[i - smpperiod].channel[prn]),
        SdEpochList[i - smpperiod].AEle[prn], SdEpochList[i - smpperiod].BEle[prn]);
                                Itemtest -= sd_correct1;
                                Itemtest = glowl2 * SdEpochList[i - smpperiod].L2[prn] - Itemtest;
                                phdevlist1[prn] = testdeve1[prn] - Itemtest;

                            }
                            else
                                continue;
                        }
                    }
                    if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L1Fix)
                        L1slipgroup = VoteCyclySlip(PrNlist, phdevlist, ref avgPseudorange, ref PrNwithslip, 1);
                    if (nfrelen == 2 || SolvModeSelected == PostProcess.StaticSloveMode.L2Fix)
                        L2slipgroup = VoteCyclySlip(PrNlist, phdevlist1, ref avgPseudorange1, ref PrN1withslip, 2);
                    // The gap satellite agrees with the others across the gap, so the bridge
                    // counts as slip-free.
                    if (L1slipgroup == 1 && L2slipgroup == 1)
                    {
                        SoluteMode[intgerslip]++;
                        AmFloatEpNum[intgerslip] = 0;
                        continue;
                    }
                    // With no usable majority across the gap, the gap satellite alone starts a new
                    // arc at i. Its arc ends before its float run.
                    if (L1slipgroup == -1 || L2slipgroup == -1)
                    {
                        int SoluteMode_tmp = AmFloatEpNum[intgerslip];
                        SoluteMode[intgerslip] = 1;
                        AmFloatEpNum[intgerslip] = 0;
                        AmbiEnd[intgerslip] = i - SoluteMode_tmp - 1;
                        if (AmbiEnd[intgerslip] - AmbiStart[intgerslip] >= minEpoch - 1 && AmbiEnd[intgerslip] > -1 && AmbiStart[intgerslip] > -1)
                        {
                            PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(intgerslip, AmbiStart[intgerslip], AmbiEnd[intgerslip]);
                            AmbiguityList.Add(ambi);
                        }
                        AmbiStart[intgerslip] = i;
                    }
                    else if (PrNwithslip.Contains(intgerslip) || PrN1withslip.Contains(intgerslip))
                    {
                        // The gap satellite itself is in the minority on at least one frequency.
                        if (AmFloatEpNum[intgerslip] >= minEpoch)
                        {
                            int slipa;
                            int SoluteMode_tmp = AmFloatEpNum[intgerslip];
                            slipa = i - AmFloatEpNum[intgerslip];
                            for (k = slipa; k < i; k++)
                            {
                                if (SdEpochList[k].prnForSolve.Contains(intgerslip))
                                    SdEpochList[k].prnForSolve.Remove(intgerslip);
                            }
                            SoluteMode[intgerslip] = 1;
                            AmFloatEpNum[intgerslip] = 0;
                            AmbiEnd[intgerslip] = i - SoluteMode_tmp - 1;
                            if (AmbiEnd[intgerslip] - AmbiStart[intgerslip] >= minEpoch - 1 && AmbiEnd[intgerslip] > -1 && AmbiStart[intgerslip] > -1)
                            {
                                PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(intgerslip, AmbiStart[intgerslip], AmbiEnd[intgerslip]);
                                AmbiguityList.Add(ambi);
                            }
                            AmbiStart[intgerslip] = i;
                        }
                        else
                        {
                            // The integer repair uses the majority mean from this gap's vote, as
                            // in the continuous case, except that a slip rounding to zero does not
                            // remove the satellite.
                            AmFloatEpNum[intgerslip]++;
                            SoluteMode[intgerslip] = 0;
                            double lambda1;
                            if (PrNwithslip.Contains(intgerslip))
                            {
                                lambda1 = GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[intgerslip]);
                                Ifcb[intgerslip] = Math.Round((phdevlist[intgerslip] - avgPseudorange) / lambda1);
                            }
                            if (PrN1withslip.Contains(intgerslip))
                            {
                                lambda1 = GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[intgerslip]);
                                Ifcb1[intgerslip] = Math.Round((phdevlist1[intgerslip] - avgPseudorange1) / lambda1);
                            }
                        }
                    }
                    else
                    {
                        // Others slipped across the gap but this satellite did not, so it is
                        // treated as consistent.
                        SoluteMode[intgerslip]++;
                        AmFloatEpNum[intgerslip] = 0;
                    }

                }

                // Only satellites still in the epoch's list after all removals get their residual
                // stored and repair applied. Satellites removed here keep the residual stored at
                // their last kept epoch, so their next difference spans a gap.
                for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                {
                    int prn = SdEpochList[i].prnForSolve[j];
                    if (prn < 35 || prn > 67)
                        continue;
                    // At the very first epoch no differences exist, so the counters are seeded
                    // with one epoch each.
                    if (i == 0)
                    {
                        AmFloatEpNum[prn]++;
                        SoluteMode[prn]++;
                    }
                    if (AmbiStart[prn] == -1)
                        AmbiStart[prn] = i;
                    AmbiEnd[prn] = i;

                    double L1cw = GPSData.Constant.GetGloL1B1(SdEpochList[i].channel[prn]);
                    double L2cw = GPSData.Constant.GetGloL2B2(SdEpochList[i].channel[prn]);
                    dPhDevAndMb1[prn, 0] = i;
                    // Removing this epoch's slip (cycles times wavelength) from the stored
                    // residual makes the next difference measure only new changes.
                    dPhDevAndMb1[prn, 1] = testdeve[prn] - Ifcb[prn] * L1cw;
                    dPhDevAndMb2[prn, 0] = i;
                    dPhDevAndMb2[prn, 1] = testdeve1[prn] - Ifcb1[prn] * L2cw;

                    // The repair is applied to this epoch's phase and added to the running totals,
                    // which are subtracted from every later epoch at the top of the loop. For
                    // example, a slip of 3 lowers L1 by 3 cycles here and at each later epoch.
                    SdEpochList[i].L1[prn] -= Ifcb[prn];
                    SdEpochList[i].L2[prn] -= Ifcb1[prn];
                    repairedL1Cycles[prn] += Ifcb[prn];
                    repairedL2Cycles[prn] += Ifcb1[prn];
                }
            }
            // Arcs still open after the last epoch are closed with the same length rule. This loop
            // covers all 171 PRN slots.
            for (i = 0; i < AmbiStart.Length; i++)
            {
                if (AmbiEnd[i] - AmbiStart[i] >= minEpoch - 1 && AmbiEnd[i] > -1 && AmbiStart[i] > -1)
                {
                    PostProcess.AmbiguityParm ambi = new PostProcess.AmbiguityParm(i, AmbiStart[i], AmbiEnd[i]);
                    AmbiguityList.Add(ambi);
                }
            }
            // The order comes from AmbiguityParm's own comparison.
            AmbiguityList.Sort();
            return;
        }

        /// <summary>
        /// Arithmetic mean of sdIntime. An empty group would give NaN, but VoteCyclySlip only
        /// passes groups with at least one member.
        /// </summary>
        private double GetGroupAvg(List<SDInTime> group)
        {
            double Avg = 0;
            int cnt = group.Count;
            for (int i = 0; i < cnt; i++)
            {
                Avg += group[i].sdIntime;
            }
            return Avg / cnt;
        }

        /// <summary>
        /// Returns 1 when the list is empty or all values fall in one group. Returns 0 when one
        /// largest group of at least two exists; clkbias then becomes its mean and prnslip lists
        /// every other member. Returns -1 when fewer than three satellites are given, when two or
        /// more groups tie for largest, or when the largest group has one member.
        /// </summary>
        private int VoteCyclySlip(List<int> prnlist, double[] sd, ref double clkbias, ref List<int> prnslip, int Fre)
        {

            int i;
            // The tolerance is in the units of sd, 0.07 for frequency 1 and 0.08 for frequency 2.
            // Any other Fre leaves it at 0, so every value becomes its own group.
            double groupsize = 0;
            if (Fre == 1)
                groupsize = 0.07;
            else if (Fre == 2)
                groupsize = 0.08;
            int cnts = prnlist.Count;
            // prnslip is emptied on every call, so callers never see results from an earlier vote.
            prnslip.Clear();
            if (cnts <= 0)
                return 1;
            if (cnts < 3)
                return -1;
            List<SDInTime> stilist = new List<SDInTime>();
            List<List<SDInTime>> sigrplist = new List<List<SDInTime>>();
            for (i = 0; i < cnts; i++)
            {
                SDInTime siti = new SDInTime();
                siti.prn = prnlist[i];
                siti.sdIntime = sd[prnlist[i]];
                stilist.Add(siti);
            }

            // Greedy clustering in list order: the first remaining value seeds a group, and each
            // later value joins when it lies within the tolerance of the group's running mean. For
            // L1, values 0.01, 0.03, 0.60, 0.02 give {0.01, 0.03, 0.02} and {0.60}.
            while (stilist.Count > 0)
            {
                List<SDInTime> grouptmp = new List<SDInTime>();
                grouptmp.Add(stilist[0]);
                stilist.RemoveAt(0);
                for (i = 0; i < stilist.Count; i++)
                {
                    double groupsd = GetGroupAvg(grouptmp);
                    if (Math.Abs(groupsd - stilist[i].sdIntime) < groupsize)
                    {
                        //add to the group
                        grouptmp.Add(stilist[i]);
                        stilist.RemoveAt(i);
                        i--;
                    }
                }
                sigrplist.Add(grouptmp);
            }
            if (sigrplist.Count == 1)
                return 1;
            else
            {
                // meancnts counts how many groups share the current largest size. Group 0 matches
                // the starting size, so a unique largest group leaves it at 1.
                int mingr = 0;
                int grcnt = sigrplist[0].Count;
                int meancnts = 0;
                for (i = 0; i < sigrplist.Count; i++)
                {
                    if (sigrplist[i].Count > grcnt)
                    {
                        meancnts = 1;
                        grcnt = sigrplist[i].Count;
                        mingr = i;
                    }
                    else if (sigrplist[i].Count == grcnt)
                    {
                        meancnts++;
                    }
                }
                if (meancnts > 1)
                    return -1;
                if (sigrplist[mingr].Count >= 2)
                {
                    double sdclrbias = 0;
                    cnts = sigrplist[mingr].Count;
                    for (i = 0; i < cnts; i++)
                    {
                        sdclrbias += sigrplist[mingr][i].sdIntime;
                    }
                    // The majority mean is the shift common to all satellites, which callers
                    // subtract before rounding slips. In the example above it is 0.02, and the PRN
                    // with 0.60 is reported as slipped.
                    clkbias = sdclrbias / cnts;
                    for (i = 0; i < sigrplist.Count; i++)
                    {
                        if (i == mingr) //不是周跳组
                            continue;
                        for (int j = 0; j < sigrplist[i].Count; j++)
                        {
                            prnslip.Add(sigrplist[i][j].prn);
                        }
                    }
                    return 0;

                }
                else
                    return -1;
            }
        }

        /// <summary>
        /// Runs period by period. The reference satellite's arcs inside a period get rounded L1 and
        /// L2 ambiguities from carrier-smoothed code. Every other GLONASS arc wholly inside that
        /// period is replaced by one arc per overlap with a reference arc, each carrying those
        /// rounded values.
        /// </summary>
        public void iFixGLOSdRefAmb()
        {
            int i;
            int j;
            int refprn_current = -1;
            List<PostProcess.AmbiguityParm> refSystemAmList = new List<PostProcess.AmbiguityParm>();
            List<PostProcess.AmbiguityParm> rectifyAmblist = new List<PostProcess.AmbiguityParm>();
            for (i = 0; i < SolvePeriodList.Count; i++)
            {
                refSystemAmList.Clear();
                // Periods without a GLONASS reference satellite are left untouched.
                if (SolvePeriodList[i].RefSateGlo == -1)
                    continue;
                else
                    refprn_current = SolvePeriodList[i].RefSateGlo;
                for (j = 0; j < AmbiguityList.Count; j++)
                {
                    if (AmbiguityList[j].Prn == refprn_current)
                    {
                        int L1start = AmbiguityList[j].StartIndex;
                        int L1end = AmbiguityList[j].EndIndex;
                        List<double> AmL1AmbiDev = new List<double>();
                        List<double> L1P1_Diff = new List<double>();
                        // Only reference arcs lying wholly inside the period are used.
                        if (L1start >= SolvePeriodList[i].StartIndex && L1end <= SolvePeriodList[i].EndIndex)
                        {
                            double L1MW = 0;
                            double L2MW = 0;
                            double prL1 = 0;
                            double prL2 = 0;
                            double k1 = 1;
                            double k2 = 1;
                            int k3 = 0;
                            int k4 = 0;
                            double l1 = GPSData.Constant.GetGloL1B1(SdEpochList[L1start].channel[refprn_current]);
                            double l2 = GPSData.Constant.GetGloL2B2(SdEpochList[L1start].channel[refprn_current]);
                            // Recursive carrier smoothing of the code. The phase change since the
                            // previous epoch advances the last smoothed value, which is then
                            // blended with the new code at weight 1/n. The first epoch takes the
                            // code as is (k3 becomes 1), the second uses weight 1/2, the third
                            // 1/3. The count restarts whenever the previous smoothed value or
                            // either phase is zero.
                            for (int j2 = L1start; j2 <= L1end; j2++)
                            {
                                if (prL1 != 0.0 && SdEpochList[j2].L1[refprn_current] != 0.0 && SdEpochList[j2 - 1].L1[refprn_current] != 0.0)
                                {
                                    k1 = 1.0 / (double)((k3 + 1));
                                    ++k3;
                                    double lTmpW1 = prL1 + (SdEpochList[j2].L1[refprn_current] - SdEpochList[j2 - 1].L1[refprn_current]) * (double)l1;
                                    L1MW = k1 * SdEpochList[j2].CA[refprn_current] + (1.0 - k1) * lTmpW1;
                                }
                                else
                                {
                                    L1MW = SdEpochList[j2].CA[refprn_current];
                                    k1 = 1.0;
                                    k3 = 1;
                                }
                                if (prL2 != 0.0 && SdEpochList[j2].L2[refprn_current] != 0.0 && SdEpochList[j2 - 1].L2[refprn_current] != 0.0)
                                {
                                    k2 = 1.0 / (double)((k4 + 1));
                                    ++k4;
                                    double lTmpW2 = prL2 + (SdEpochList[j2].L2[refprn_current] - SdEpochList[j2 - 1].L2[refprn_current]) * (double)l2;
                                    L2MW = k2 * SdEpochList[j2].CY[refprn_current] + (1.0 - k2) * lTmpW2;
                                }
                                else
                                {
                                    L2MW = SdEpochList[j2].CY[refprn_current];
                                    k2 = 1.0;
                                    k4 = 1;
                                }

                                // Per-epoch ambiguity in cycles: phase in range units minus the
                                // smoothed code, divided by the wavelength. The L2 values go into
                                // L1P1_Diff.
                                double L1am = ((SdEpochList[j2].L1[refprn_current] * l1 - L1MW) / l1);
                                double L2am = ((SdEpochList[j2].L2[refprn_current] * l2 - L2MW) / l2);

                                AmL1AmbiDev.Add(L1am);
                                L1P1_Diff.Add(L2am);
                                prL1 = L1MW;
                                prL2 = L2MW;
                            }
                            int cnt = AmbiguityList.Count;
                            // The arc is skipped only when both lists are empty.
                            if (AmL1AmbiDev.Count <= 0 && L1P1_Diff.Count <= 0)
                                continue;
                            double sum;
                            double avg;
                            double rector;
                            double seficlk;
                            // Iterative 3.5-sigma rejection until a pass removes nothing, so avg
                            // is the mean of the surviving values. With twenty values of 5.0 and
                            // one of 9.0, the mean is 5.19 and sigma 0.85, so 3.81 > 2.98 removes
                            // the 9.0. The next pass has sigma 0, so it stops with avg 5.
                            while (true)
                            {
                                sum = 0;
                                for (cnt = 0; cnt < AmL1AmbiDev.Count; cnt++)
                                {
                                    sum += AmL1AmbiDev[cnt];
                                }
                                avg = sum / AmL1AmbiDev.Count;
                                sum = 0;
                                for (cnt = 0; cnt < AmL1AmbiDev.Count; cnt++)
                                {
                                    sum += Math.Pow(AmL1AmbiDev[cnt] - avg, 2);
                                }
                                rector = Math.Sqrt(sum / AmL1AmbiDev.Count);
                                bool seflag = true;
                                for (cnt = AmL1AmbiDev.Count - 1; cnt >= 0; cnt--)
                                {
                                    double tmpe = Math.Abs(AmL1AmbiDev[cnt] - avg);
                                    if (tmpe > 3.5 * rector)
                                    {
                                        seflag = false;
                                        AmL1AmbiDev.RemoveAt(cnt);
                                    }
                                }
                                if (seflag)
                                    break;
                            }

                            // The rounded value is kept only if at least MinSloveEpoch-1 epochs
                            // survive; otherwise RefSdAM1 is left as it was.
                            if (AmL1AmbiDev.Count >= Staticline.SolveConfig.MinSloveEpoch-1)
                                AmbiguityList[j].RefSdAM1 = Math.Round(avg);
                            while (true)
                            {
                                sum = 0;
                                for (cnt = 0; cnt < L1P1_Diff.Count; cnt++)
                                {
                                    sum += L1P1_Diff[cnt];
                                }
                                avg = sum / L1P1_Diff.Count;
                                sum = 0;
                                for (cnt = 0; cnt < L1P1_Diff.Count; cnt++)
                                {
                                    sum += Math.Pow(L1P1_Diff[cnt] - avg, 2);
                                }
                                rector = Math.Sqrt(sum / L1P1_Diff.Count);
                                bool seflag = true;
                                for (cnt = L1P1_Diff.Count - 1; cnt >= 0; cnt--)
                                {
                                    double tmpe = Math.Abs(L1P1_Diff[cnt] - avg);
                                    if (tmpe > 3.5 * rector)
                                    {
                                        seflag = false;
                                        L1P1_Diff.RemoveAt(cnt);
                                    }
                                }
                                if (seflag)
                                    break;
                            }
                            if (L1P1_Diff.Count >= Staticline.SolveConfig.MinSloveEpoch - 1)
                                AmbiguityList[j].RefSdAM2 = Math.Round(avg);
                            // Reference arcs are moved out of AmbiguityList so the next loop does
                            // not split them. They are not added back at the end.
                            refSystemAmList.Add(AmbiguityList[j]);
                            AmbiguityList.RemoveAt(j);
                            j--;
                        }
                    }
                }

                // Arcs outside PRNs 35 to 67, or not wholly inside this period, are kept as they
                // are.
                for (j = 0; j < AmbiguityList.Count; j++)
                {
                    int prn_cur = AmbiguityList[j].Prn;
                    if (prn_cur < 35 || prn_cur > 67)
                        continue;
                    int start1 = AmbiguityList[j].StartIndex;
                    int end1 = AmbiguityList[j].EndIndex;
                    if (start1 >= SolvePeriodList[i].StartIndex && end1 <= SolvePeriodList[i].EndIndex)
                    {
                        int cmstart;
                        int cmend;
                        for (int k = 0; k < refSystemAmList.Count; k++)
                        {
                            cmstart = 0;
                            cmend = 0;
                            int start2 = refSystemAmList[k].StartIndex;
                            int end2 = refSystemAmList[k].EndIndex;
                            // Each long-enough overlap with a reference arc becomes a new arc over
                            // just that span, carrying that reference arc's rounded ambiguities.
                            if (GetComArea(start1, end1, start2, end2, ref cmstart, ref cmend))
                            {
                                PostProcess.AmbiguityParm ex = new PostProcess.AmbiguityParm(AmbiguityList[j].Prn, cmstart, cmend);
                                ex.RefSdAM1 = refSystemAmList[k].RefSdAM1;
                                ex.RefSdAM2 = refSystemAmList[k].RefSdAM2;
                                rectifyAmblist.Add(ex);
                                
                            }
                        }
                        // The original arc is removed even when no overlap qualified, so such an
                        // arc is dropped.
                        AmbiguityList.RemoveAt(j);
                        j--;
                    }
                }

            }
            // The new arcs are added only after all periods, so the loops above never revisit
            // them.
            AmbiguityList.AddRange(rectifyAmblist);
            AmbiguityList.Sort();
        }

        /// <summary>
        /// Reports whether two epoch ranges share a span of at least MinSloveEpoch epochs. start
        /// and end receive the shared span whenever the ranges overlap, even if the result is
        /// false.
        /// </summary>
        public bool GetComArea(int start1, int end1, int start2, int end2, ref int start, ref int end)
        {
            // Ranges that only touch count as disjoint: [10,30] and [30,60] return false.
            if (start2 >= end1 || start1 >= end2)
            {
                return false;
            }
            else
            {
                // The shared span runs from the later start to the earlier end. For [10,50] and
                // [30,80] it is [30,50], and 20 ≥ MinSloveEpoch-1 holds for MinSloveEpoch up to
                // 21.
                start = start1 >= start2 ? start1 : start2;
                end = end1 >= end2 ? end2 : end1 ;
                if (end - start >= Staticline.SolveConfig.MinSloveEpoch - 1)
                    return true;
                else
                    return false;

            }
        }
    }
}
