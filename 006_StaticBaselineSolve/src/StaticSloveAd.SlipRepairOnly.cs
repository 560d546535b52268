/*
 * Detects and repairs cycle slips in single-differenced carrier phase, and builds the ambiguity
 * arcs for each solve period that has a reference satellite. For each such period it makes up to
 * ten passes over the period's epochs. Each pass forms, for every other satellite, its
 * observed-minus-modelled phase in cycles minus the reference satellite's, and compares the
 * epoch-to-epoch change with a tolerance. A change beyond tolerance either removes a run of epochs
 * from prnForSolve, subtracts a rounded integer slip from L1/L2, or drops the epoch. Each pass's
 * RMS of the corrected changes sets the next pass's threshold, and satellites whose threshold
 * stops moving are frozen. SdEpochList is edited in place and AmbiguityList is rebuilt.
 */
using System;
using System.Collections.Generic;
using GPSData;
using PostProcess;
using Position;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        public void iFixSlipsPre()
        {
            int i, j;
            // Any mode other than the two single-frequency ones uses two frequencies, which
            // enables both the L1 and L2 checks and counts each epoch as two observations in
            // usedCount and rejectedCount.
            var freqCount = 1;
            if (SolvModeSelected != StaticSloveMode.singelfreeL1 &&
                SolvModeSelected != StaticSloveMode.singelfreeL2)
            {
                freqCount = 2;
            }

            // An arc is kept when arcEnd - arcStart >= MinSloveEpoch - 1, so it must span at least
            // MinSloveEpoch epochs. Cyclelimit caps the tolerance, and GrossErrorTolerance scales
            // the RMS into a threshold.
            var dMinOccSolveEpoch = Staticline.SolveConfig.MinSloveEpoch;
            var dCycleslipTolerance = Staticline.SolveConfig.Cyclelimit;
            var dGrossTolerance = Staticline.SolveConfig.GrossErrorTolerance;

            // Cleared once per call, so the list holds only the arcs found by this run.
            AmbiguityList.Clear();
            for (var periodIndex = 0; periodIndex < SolvePeriodList.Count; periodIndex++)
            {
                // Periods without a reference satellite (-1) cannot be differenced and add no
                // arcs.
                if (SolvePeriodList[periodIndex].RefSate == -1)
                {
                    continue;
                }
                // Each period gets its own copy of the rover position to pass to GetPhaseModSdf.
                var tRover = PosB.Clone();
                var ptPrnt = SolvePeriodList[periodIndex].RefSate;
                // These arrays are indexed directly by PRN, so every PRN must be below 171; they
                // keep their values across all passes of a period.
                var rejectedCount = new int[171];
                var l1SlipTotal = new int[171];
                var l2SlipTotal = new int[171];
                var slipThreshold = new double[171];
                var rmsResidual = new double[171];
                // Starting the RMS at 1 makes the first pass's threshold equal
                // GrossErrorTolerance, e.g. 3 gives 3 cycles before the Cyclelimit cap.
                for (i = 0; i < 171; ++i)
                {
                    rmsResidual[i] = 1d;
                }
                // Column 0 holds the epoch index last accepted (-1 for none) and column 4 the
                // difference value stored at that epoch.
                var l1Last = new double[171, 5];
                var l2Last = new double[171, 5];
                // Satellites whose threshold has converged; later passes skip them, so their
                // already corrected phase is not changed again.
                var settledPrns = new List<int>();
                var periodAmbiguities = new List<AmbiguityParm>();
                // At most ten passes; the loop stops early once every threshold is stable.
                for (var iteration = 0; iteration < 10; iteration++)
                {
                    var usedCount = new int[171];
                    var l1SlipCount = new int[171];
                    var l2SlipCount = new int[171];
                    var l1Slip = new double[171];
                    var l2Slip = new double[171];
                    var l1SlipSum = new double[171];
                    var l2SlipSum = new double[171];
                    var goodRun = new int[171];
                    var badRun = new int[171];
                    var arcStart = new int[171];
                    var arcEnd = new int[171];

                    for (i = 0; i < 171; ++i)
                    {
                        arcStart[i] = -1;
                        arcEnd[i] = -1;
                        l1Last[i, 0] = -1;
                        l2Last[i, 0] = -1;
                        // This pass's threshold comes from the previous pass's RMS, and
                        // rmsResidual is then zeroed to gather this pass's sum of squares.
                        slipThreshold[i] = rmsResidual[i] * dGrossTolerance;
                        rmsResidual[i] = 0.0;
                    }

                    var epoch = SolvePeriodList[periodIndex].StartIndex;
                    while (epoch <= SolvePeriodList[periodIndex].EndIndex)
                    {
                        double[] refPartialsL1;
                        double refModL1;
                        double[] refPartialsL2;
                        double refModL2;
                        double[] partials;
                        double satMod;
                        // Without the reference satellite no difference can be formed, so every
                        // listed satellite has its bad run extended and its good run reset.
                        if (!SdEpochList[epoch].prnForSolve.Contains(ptPrnt))
                        {
                            for (j = 0; j < SdEpochList[epoch].prnForSolve.Count; ++j)
                            {
                                var prn = SdEpochList[epoch].prnForSolve[j];
                                badRun[prn]++;
                                goodRun[prn] = 0;
                            }
                        }
                        else
                        {
                            double refPos = 1;
                            // The reference satellite's modelled phase for each frequency, less
                            // its antenna correction, is computed once per epoch and reused for
                            // every satellite.
                            SdEpochList[epoch].GetPhaseModSdf(refPos, ptPrnt, PosA, tRover, out refPartialsL1, out refModL1);
                            var antiCorrection = GetSdAntiCorrection(1d, 0d, Constant.B1, Constant.B2, SdEpochList[epoch].AEle[ptPrnt], SdEpochList[epoch].BEle[ptPrnt]);
                            refModL1 -= antiCorrection;
                            refPos = 1.6469444444444445;
                            SdEpochList[epoch].GetPhaseModSdf(refPos, ptPrnt, PosA, tRover, out refPartialsL2, out refModL2);
                            var antiCorrection2 = GetSdAntiCorrection(0d, 1d, Constant.B1, Constant.B2, SdEpochList[epoch].AEle[ptPrnt], SdEpochList[epoch].BEle[ptPrnt]);
                            refModL2 -= antiCorrection2;
                            for (j = 0; j < SdEpochList[epoch].prnForSolve.Count; j++)
                            {
                                var prn = SdEpochList[epoch].prnForSolve[j];

                                // The reference satellite is not differenced against itself, and
                                // settled satellites are left as they are.
                                if (prn == ptPrnt)
                                    continue;

                                if (settledPrns.Contains(prn)) continue;
                                var l1Diff = 0.0;
                                var l1Change = 0.0;
                                var l2Change = 0.0;
                                var l2Diff = 0.0;
                                l1Slip[prn] = 0.0;
                                l2Slip[prn] = 0.0;
                                // A gap since the last accepted epoch counts as a bad run of the
                                // missing epochs, e.g. last 10, now 14 gives badRun 3; on first
                                // appearance at epoch 5 it gives 5.
                                if (epoch - l1Last[prn, 0] > 1.0)
                                {
                                    badRun[prn] = (int)((epoch - l1Last[prn, 0]) - 1.0);
                                    goodRun[prn] = 0;
                                }
                                if (freqCount == 2 ||
                                    SolvModeSelected == StaticSloveMode.singelfreeL1)
                                {
                                    var rMod = 1.0;
                                    var wavelengthL1 = Constant.B1;
                                    SdEpochList[epoch].GetPhaseModSdf(rMod, prn, PosA, tRover, out partials, out satMod);
                                    var antiCorrL1 = GetSdAntiCorrection(1d, 0d, Constant.B1, Constant.B2, SdEpochList[epoch].AEle[prn], SdEpochList[epoch].BEle[prn]);
                                    satMod -= antiCorrL1;
                                    // The satellite's observed phase minus its model divided by
                                    // Constant.B1, minus the same quantity for the reference
                                    // satellite.
                                    l1Diff = (SdEpochList[epoch].L1[prn] - satMod / wavelengthL1) - (SdEpochList[epoch].L1[ptPrnt] - refModL1 / wavelengthL1);
                                    // Without a stored previous value the change stays 0, so the
                                    // first epoch of an arc can never be flagged.
                                    if (l1Last[prn, 0] >= 0.0)
                                    {
                                        l1Change = l1Diff - l1Last[prn, 4];
                                    }
                                }
                                if (freqCount == 2 ||
                                    SolvModeSelected == StaticSloveMode.singelfreeL2)
                                {
                                    var l2Factor = 1.6469444444444445;
                                    var wavelengthL2 = Constant.B2;
                                    SdEpochList[epoch].GetPhaseModSdf(l2Factor, prn, PosA, tRover, out partials, out satMod);
                                    var antiCorrL2 = GetSdAntiCorrection(0d, 1d, Constant.B1, Constant.B2, SdEpochList[epoch].AEle[prn], SdEpochList[epoch].BEle[prn]);
                                    satMod -= antiCorrL2;
                                    l2Diff = (SdEpochList[epoch].L2[prn] - satMod / wavelengthL2) - (SdEpochList[epoch].L2[ptPrnt] - refModL2 / wavelengthL2);
                                    if (l2Last[prn, 0] >= 0.0)
                                    {
                                        l2Change = l2Diff - l2Last[prn, 4];
                                    }
                                }
                                // The tolerance is the smaller of the adaptive threshold and
                                // Cyclelimit, e.g. RMS 0.05 times 3 gives 0.15, under a limit of
                                // 0.5.
                                var tolerance = slipThreshold[prn];
                                if (dCycleslipTolerance < tolerance)
                                {
                                    tolerance = dCycleslipTolerance;
                                }
                                if ((Math.Abs(l1Change) > tolerance) || (Math.Abs(l2Change) > tolerance))
                                {
                                    // The run since the last break is shorter than an arc may be,
                                    // so those epochs are removed and a new arc starts here; e.g.
                                    // epoch 50, goodRun 3 and minimum 10 remove epochs 47 to 49
                                    // and close the arc at 46.
                                    if ((goodRun[prn] != 0) && (goodRun[prn] < dMinOccSolveEpoch))
                                    {
                                        for (var back = epoch - goodRun[prn]; back < epoch; back++)
                                        {
                                            if (SdEpochList[back].prnForSolve.Contains(prn))
                                            {
                                                SdEpochList[back].prnForSolve.Remove(prn);
                                                rejectedCount[prn]++;
                                                usedCount[prn]--;
                                                if (freqCount == 2)
                                                {
                                                    rejectedCount[prn]++;
                                                    usedCount[prn]--;
                                                }
                                            }
                                        }
                                        // The closed arc ends just before the removed run.
                                        arcEnd[prn] = epoch - goodRun[prn] - 1;
                                        // The state restarts at this epoch with a zero change, so
                                        // the jump that caused the break is not treated as a slip
                                        // or added to the RMS.
                                        goodRun[prn] = 1;
                                        badRun[prn] = 0;
                                        l1Last[prn, 0] = epoch;
                                        l1Last[prn, 4] = l1Diff;
                                        l2Last[prn, 0] = epoch;
                                        l2Last[prn, 4] = l2Diff;
                                        l1Change = 0d;
                                        l2Change = 0d;
                                        // The arc that has just closed is kept only if it is long
                                        // enough.
                                        if ((arcEnd[prn] - arcStart[prn]) >= (dMinOccSolveEpoch - 1.0))
                                        {
                                            var ambiguity = new AmbiguityParm(prn, arcStart[prn], arcEnd[prn]);
                                            periodAmbiguities.Add(ambiguity);
                                        }
                                        arcStart[prn] = epoch;
                                    }
                                    else if (badRun[prn] >= dMinOccSolveEpoch)
                                    {
                                        // A bad run at least as long as the minimum is removed as
                                        // one block, and a fresh arc starts at this epoch with the
                                        // state reset as above.
                                        for (var back = epoch - badRun[prn]; back < epoch; back++)
                                        {
                                            if (SdEpochList[back].prnForSolve.Contains(prn))
                                            {
                                                SdEpochList[back].prnForSolve.Remove(prn);
                                                rejectedCount[prn]++;
                                                if (freqCount == 2)
                                                {
                                                    rejectedCount[prn]++;
                                                }
                                            }
                                        }
                                        arcEnd[prn] = epoch - badRun[prn] - 1;
                                        goodRun[prn] = 1;
                                        badRun[prn] = 0;
                                        l1Last[prn, 0] = epoch;
                                        l1Last[prn, 4] = l1Diff;
                                        l2Last[prn, 0] = epoch;
                                        l2Last[prn, 4] = l2Diff;
                                        l1Change = 0d;
                                        l2Change = 0d;
                                        if ((arcEnd[prn] - arcStart[prn]) >= (dMinOccSolveEpoch - 1.0))
                                        {
                                            var ambiguity = new AmbiguityParm(prn, arcStart[prn], arcEnd[prn]);
                                            periodAmbiguities.Add(ambiguity);
                                        }
                                        arcStart[prn] = epoch;
                                    }
                                    else
                                    {
                                        // Otherwise a repair is tried: a change above 0.7 cycles
                                        // is rounded to an integer slip, and a smaller one that
                                        // still exceeds tolerance drops only this epoch through
                                        // continue, leaving the last-value state and arc
                                        // unchanged.
                                        badRun[prn]++;
                                        goodRun[prn] = 0;
                                        var l1Fixed = false;
                                        if (Math.Abs(l1Change) > tolerance)
                                        {
                                            if ((Math.Abs(l1Change) > 0.7))
                                            {
                                                l1Fixed = true;
                                                // Math.Round uses the default midpoint-to-even
                                                // rounding; e.g. a change of 2.3 gives a slip of 2.
                                                l1Slip[prn] = Math.Round(l1Change);
                                                l1SlipCount[prn]++;
                                            }
                                            else
                                            {
                                                if (SdEpochList[epoch].prnForSolve.Contains(prn))
                                                {
                                                    SdEpochList[epoch].prnForSolve.Remove(prn);
                                                }
                                                rejectedCount[prn]++;
                                                if (freqCount == 2)
                                                {
                                                    rejectedCount[prn]++;
                                                }
                                                continue;
                                            }
                                        }
                                        if (Math.Abs(l2Change) > tolerance)
                                        {
                                            if ((Math.Abs(l2Change) > 0.7))
                                            {
                                                l2Slip[prn] = Math.Round(l2Change);
                                                l2SlipCount[prn]++;
                                            }
                                            else
                                            {
                                                // When L2 rejects the epoch, the L1 slip just
                                                // recorded is undone, so the two frequencies are
                                                // never repaired by halves.
                                                if (l1Fixed)
                                                {
                                                    l1Slip[prn] = 0.0;
                                                    l1SlipCount[prn]--;
                                                }
                                                if (SdEpochList[epoch].prnForSolve.Contains(prn))
                                                {
                                                    SdEpochList[epoch].prnForSolve.Remove(prn);
                                                }
                                                rejectedCount[prn]++;
                                                if (freqCount == 2)
                                                {
                                                    rejectedCount[prn]++;
                                                }
                                                continue;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A change within tolerance extends the good run and ends any
                                    // bad run.
                                    goodRun[prn]++;
                                    badRun[prn] = 0;
                                }
                                // The arc opens at the first accepted epoch and its end follows
                                // each accepted epoch.
                                if (arcStart[prn] == -1)
                                {
                                    arcStart[prn] = epoch;
                                }
                                arcEnd[prn] = epoch;
                                // Only what is left after removing the integer slip goes into the
                                // RMS; e.g. a change of 2.1 with a slip of 2 adds 0.01.
                                l1Change -= l1Slip[prn];
                                l2Change -= l2Slip[prn];
                                rmsResidual[prn] += (l1Change * l1Change) + (l2Change * l2Change);
                                // The uncorrected difference is stored, so the next change
                                // compares raw values and a slip shows up only at the epoch where
                                // it occurs.
                                l1Last[prn, 0] = epoch;
                                l1Last[prn, 4] = l1Diff;
                                l2Last[prn, 0] = epoch;
                                l2Last[prn, 4] = l2Diff;
                                // The running slip total is subtracted from this epoch and from
                                // each later epoch of the pass, removing the step from the phase
                                // series; e.g. a slip of 2 at epoch 30 lowers every later L1 by 2.
                                // The next pass then works on the repaired phase.
                                l1SlipSum[prn] += l1Slip[prn];
                                l2SlipSum[prn] += l2Slip[prn];
                                SdEpochList[epoch].L1[prn] -= l1SlipSum[prn];
                                SdEpochList[epoch].L2[prn] -= l2SlipSum[prn];
                                // Counts accepted observations for the RMS: two per epoch when
                                // both frequencies are used.
                                usedCount[prn]++;
                                if (freqCount == 2)
                                {
                                    usedCount[prn]++;
                                }
                            }
                        }
                        epoch++;
                    }
                    // After the pass, arcs still open are saved when long enough.
                    for (i = 0; i < arcStart.Length; i++)
                    {
                        if ((arcEnd[i] - arcStart[i]) >= (dMinOccSolveEpoch - 1.0))
                        {
                            var ambiguity = new AmbiguityParm(i, arcStart[i], arcEnd[i]);
                            periodAmbiguities.Add(ambiguity);
                        }
                    }
                    // Arcs are ordered by AmbiguityParm's own comparison.
                    periodAmbiguities.Sort();
                    for (i = 0; i < 171; i++)
                    {
                        // Per-pass slip counts are added up across all passes of the period.
                        l1SlipTotal[i] += l1SlipCount[i];
                        l2SlipTotal[i] += l2SlipCount[i];
                    }
                    var converged = true;
                    for (i = 0; i < rmsResidual.Length; i++)
                    {
                        // Satellites with no accepted observations keep their previous RMS, so
                        // their threshold does not move.
                        if (usedCount[i] != 0)
                        {
                            rmsResidual[i] = Math.Sqrt(rmsResidual[i] / usedCount[i]);
                        }
                        else
                        {
                            rmsResidual[i] = slipThreshold[i] / dGrossTolerance;
                        }
                        // A threshold that moved by 0.001 or more means this satellite is not
                        // stable yet. All of its arcs are discarded and rebuilt in the next pass,
                        // and j-- keeps the index correct after each RemoveAt.
                        if (Math.Abs(slipThreshold[i] - (rmsResidual[i] * dGrossTolerance)) >= 0.001)
                        {
                            converged = false;
                            for (j = 0; j < periodAmbiguities.Count; j++)
                            {
                                if (periodAmbiguities[j].Prn == i)
                                {
                                    periodAmbiguities.RemoveAt(j--);
                                }
                            }
                        }
                        else
                        {
                            // A stable satellite is frozen only if it had observations in this
                            // pass.
                            if (usedCount[i] != 0) settledPrns.Add(i);
                        }
                    }
                    // The loop exits as soon as every threshold is stable; after ten passes,
                    // whatever arcs remain are kept.
                    if (converged)
                    {
                        break;
                    }
                }
                // The period's arcs are appended to the arcs from earlier periods.
                AmbiguityList.AddRange(periodAmbiguities);
            }
        }
    }
}
