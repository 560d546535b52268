/*
 * Fixes integer ambiguities for each ambiguity span in AmbiguityList from a phase-minus-code
 * combination of observations differenced against each solve period's reference satellite.
 * NwfixByMwCombin makes two passes over SdEpochList. The first averages the combination per span
 * and builds five integer candidates around the rounded mean. The second scores each candidate by
 * its mean squared residual and keeps a span only if a ratio test accepts its best candidate. The
 * two static helpers give the wavelength and ionospheric coefficient of a linear combination of
 * two frequencies, using SpeedLight.
 */
namespace StaticBaselineSolve
{
    using PostProcess;
    using System;
    using System.Collections.Generic;
    using GPSData;

    /// <summary>
    /// 静态基线结算
    /// </summary>
    public partial class StaticSloveAd
    {
        private const double SpeedLight = Constant.C;

        private const double LambdaL1 = Constant.B1;

        private const double LambdaL2 = Constant.B2;

        /// <summary>
        /// Wavelength factor applied to the code term of the combination; the L1 and L2
        /// coefficients in NwfixByMwCombin are fixed at 1 and -1.
        /// </summary>
        private const double MwCombinWaveLength = 0.12408759124087591;

        /// <summary>
        /// Number of integer candidates tried per ambiguity span, from the rounded mean minus 2 to
        /// the rounded mean plus 2.
        /// </summary>
        private const int PossibleCounts = 5;

        /// <summary>
        /// Minimum ratio of the second sorted candidate score to the first for a fix to be
        /// accepted.
        /// </summary>
        private const double SValueTrust = 3;


        /// <summary>
        /// 非约束进行LC组合固定
        /// </summary>
        public bool NwfixByMwCombin(out PostProcess.StaticSloveFixedResult sresult)
        {
            // Returns true when at least one span survives both passes; sresult then holds only
            // the accepted spans, each with NCombinCalued replaced by its chosen integer.
            int i, j, k, m;

            double L1Coef = 1;
            double L2Coef = -1;
            int CombinedPrn = -1;
            // NTest[k] holds the candidates for sresult.AmFixedList[k]; both lists are trimmed
            // together in the first pass so their indices stay aligned.
            List<List<DN>> NTest = new List<List<DN>>();
            sresult = new PostProcess.StaticSloveFixedResult();
            sresult.SolveMode = PostProcess.StaticSloveMode.StaticNwfixed;
            for (m = 0; m < AmbiguityList.Count; m++)
            {
                PostProcess.AmresultInfo resInfo = new PostProcess.AmresultInfo();
                resInfo.Prn = AmbiguityList[m].Prn;
                resInfo.StartIndex = AmbiguityList[m].StartIndex;
                resInfo.EndIndex = AmbiguityList[m].EndIndex;
                resInfo.StartGpsTime = SdEpochList[resInfo.StartIndex].EpochTime.Clone();
                resInfo.EndGpsTime = SdEpochList[resInfo.EndIndex].EpochTime.Clone();
                sresult.AmFixedList.Add(resInfo);
                NTest.Add(new List<DN>());
            }

            //先只计算一组LC
            for (m = 0; m < 2; m++)
            {
                // Pass m=0 accumulates sums and counts per span; pass m=1 repeats the same epoch
                // selection to score the candidates built between the passes.
                for (i = 0; i < SdEpochList.Count; i++)
                {
                    // Epochs are skipped when they fall outside every solve period, when their
                    // period has no reference satellite, or when that satellite is not observed.
                    int Period = -1;
                    for (int m1 = 0; m1 < SolvePeriodList.Count; m1++)
                    {
                        if (i >= SolvePeriodList[m1].StartIndex &&
                            i <= SolvePeriodList[m1].EndIndex)
                        {
                            Period = m1;
                            break;
                        }
                    }
                    if (Period == -1) continue;
                    //找组合子站
                    if (SolvePeriodList[Period].RefSate == -1) continue;
                    CombinedPrn = SolvePeriodList[Period].RefSate;
                    if (!SdEpochList[i].prnForSolve.Contains(CombinedPrn)) continue;
                    //计算N组合值
                    SortedList<int, int> keysAndIndexSeq = new SortedList<int, int>();
                    for (j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                    {
                        int prn = SdEpochList[i].prnForSolve[j];
                        if (prn == CombinedPrn) continue;
                        int index = -1;
                        // Finds the span of this PRN that covers epoch i; the bounds include both
                        // StartIndex and EndIndex.
                        for (k = 0; k < sresult.AmFixedList.Count; k++)
                        {
                            if (sresult.AmFixedList[k].Prn == prn &&
                                i > sresult.AmFixedList[k].StartIndex - 1 &&
                                i < sresult.AmFixedList[k].EndIndex + 1)
                            {
                                index = k;
                                break;
                            }
                        }
                        if (index == -1) continue;

                        // SortedList.Add throws on a repeated key, so prnForSolve is expected to
                        // list each PRN only once per epoch.
                        keysAndIndexSeq.Add(prn, index);
                    }
                    int numV = keysAndIndexSeq.Keys.Count;


                    for (j = 0; j < numV; j++)
                    {
                        int prnV = keysAndIndexSeq.Keys[j];
                        double WaveLengthCombin = MwCombinWaveLength;
                        // Each term differences a PRN against the reference satellite. With L1Coef
                        // 1 and L2Coef -1, this is L1 minus L2 phase, less MwCombinWaveLength
                        // times (CA/LambdaL1 plus CY/LambdaL2).
                        double NCombined = L1Coef * (
                            SdEpochList[i].L1[prnV] -
                            SdEpochList[i].L1[CombinedPrn])
                            +
                            L2Coef * (
                            SdEpochList[i].L2[prnV] -
                            SdEpochList[i].L2[CombinedPrn])
                            - WaveLengthCombin *
                            (L1Coef * (
                            SdEpochList[i].CA[prnV] -
                            SdEpochList[i].CA[CombinedPrn]) /
                            LambdaL1
                            -
                            L2Coef * (
                            SdEpochList[i].CY[prnV] -
                            SdEpochList[i].CY[CombinedPrn]) /
                            LambdaL2);
                        if (m == 0)
                        {
                            sresult.AmFixedList[keysAndIndexSeq[prnV]].NCombinCalued += NCombined;
                            sresult.AmFixedList[keysAndIndexSeq[prnV]].RelatedCombinObsNum++;
                        }
                        else
                        {
                            for (k = 0; k < PossibleCounts; k++)
                            {
                                // Squared distance of this epoch's combination from each
                                // candidate, summed over the span.
                                double valueC = Math.Pow(NTest[keysAndIndexSeq[prnV]][k].N - NCombined, 2);
                                NTest[keysAndIndexSeq[prnV]][k].sNN += valueC;
                            }
                            continue;
                        }
                    }
                }

                if (m == 0)
                {
                    // Reverse iteration keeps the indices not yet visited valid while spans are
                    // removed.
                    for (i = sresult.AmFixedList.Count - 1; i > -1; i--)
                    {
                        // Spans with too few contributing epochs are dropped from both lists.
                        if (sresult.AmFixedList[i].RelatedCombinObsNum < Staticline.SolveConfig.MinSloveEpoch)
                        {
                            sresult.AmFixedList.RemoveAt(i);
                            NTest.RemoveAt(i);
                            continue;
                        }
                        sresult.AmFixedList[i].NCombinCalued /= sresult.AmFixedList[i].RelatedCombinObsNum;
                        // Example: a mean of 7.4 rounds to 7, giving candidates 5 to 9. Math.Round
                        // rounds halves to even, so 6.5 gives 6 and candidates 4 to 8.
                        double nBase = Math.Round(sresult.AmFixedList[i].NCombinCalued, 0) - 2;
                        for (k = 0; k < PossibleCounts; k++)
                        {
                            DN dn = new DN();
                            dn.N = nBase + k;
                            NTest[i].Add(dn);
                        }
                        continue;
                    }
                }
                else
                {
                    for (i = sresult.AmFixedList.Count - 1; i > -1; i--)
                    {
                        for (k = 0; k < PossibleCounts; k++)
                        {
                            // Divides by the first pass's epoch count, turning the sums into mean
                            // squared residuals.
                            NTest[i][k].sNN /= sresult.AmFixedList[i].RelatedCombinObsNum;
                        }
                        // The order comes from DN's own comparison; entry 0 is then taken as the
                        // best candidate and entry 1 as the runner-up.
                        NTest[i].Sort();
                        double sV1 = NTest[i][1].sNN;
                        double sV2 = NTest[i][0].sNN;
                        // Example: scores of 0.05 and 0.40 give a ratio of 8, which is above 3, so
                        // the fix is kept. A zero best score with a nonzero runner-up gives
                        // infinity and is kept, while 0/0 gives NaN and the span is removed.
                        if (sV1 / sV2 > SValueTrust)
                        {
                            sresult.AmFixedList[i].NCombinCalued = NTest[i][0].N;
                        }
                        else
                        {
                            sresult.AmFixedList.RemoveAt(i);
                            continue;
                        }
                    }
                }
            }
            if (sresult.AmFixedList.Count < 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 组合载波的波长
        /// </summary>
        /// <param name="L1Coef"></param>
        /// <param name="L2Coef"></param>
        /// <param name="F1"></param>
        /// <param name="F2"></param>
        /// <returns></returns>
        public static double GetCombinedWavelength(double L1Coef, double L2Coef, double F1, double F2)
        {
            // The wavelength is SpeedLight divided by the combined frequency; for coefficients 1
            // and -1 that is SpeedLight/(F1-F2). Coefficients that cancel the frequencies give a
            // zero divisor and an infinite result.
            double wCoef = L1Coef * F1 + L2Coef * F2;
            double value = SpeedLight / wCoef;
            return value;
        }

        /// <summary>
        /// 组合载波电离层误差系数
        /// </summary>
        /// <param name="L1Coef"></param>
        /// <param name="L2Coef"></param>
        /// <param name="F1"></param>
        /// <param name="F2"></param>
        /// <returns></returns>
        public static double GetCombinedIoef(double L1Coef, double L2Coef, double F1, double F2)
        {
            double WaveLengthCombin = GetCombinedWavelength(L1Coef, L2Coef, F1, F2);
            // Each per-frequency coefficient is the constant divided by the squared frequency.
            double IonoCoef1 = (2.4819481764e18 / (F1 * F1));
            double IonoCoef2 = (2.4819481764e18 / (F2 * F2));
            // Each frequency's coefficient is weighted by its combination coefficient times its
            // frequency, then divided by SpeedLight and scaled by the combined wavelength. This
            // reduces to the wavelength over SpeedLight times (L1Coef*constant/F1 +
            // L2Coef*constant/F2).
            double IoncoefComb = (L1Coef * IonoCoef1 * F1 + L2Coef * IonoCoef2 * F2) / SpeedLight * WaveLengthCombin;
            return IoncoefComb;
        }
    }
}
