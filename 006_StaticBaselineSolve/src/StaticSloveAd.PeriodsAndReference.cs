/*
 * Splits the epoch series in SdEpochList into static solving periods, picks reference satellites
 * for each period, and computes an antenna height correction between the two stations for a
 * carrier combination. SplitSolvePeriod must run first. It fills each epoch's prnForSolve from the
 * solve mode's cut-angle list, strips rejected PRNs, and builds SolvePeriodList as non-overlapping
 * index ranges over SdEpochList. SelectRefSateAndPreProcess then reads those ranges and lists,
 * chooses one reference per PRN group in each period, and edits prnForSolve again in place.
 * GetSdAntiCorrection stands apart and reads only the two observation file headers from
 * Staticline.
 */
using System;
using System.Collections.Generic;
using GPSData;
using PostProcess;


namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        #region 求解时段
        /// <summary>
        /// 求解静态时段
        /// </summary>
        public bool SplitSolvePeriod()
        {
            int i = 0, j = 0;
            //初始化求解时段
            SolvePeriodList = new List<StaticSolvePeriod>();
            // SdEpochList must hold at least one epoch. The first epoch's time opens the first
            // period, and indexing [0] throws on an empty list.
            GPStime lastEpochTime = SdEpochList[0].EpochTime.Clone();
            // Counts the epochs taken into the open period, not counting a closing epoch, which
            // the close step adds as +1.
            int solveEpocnCount = 0;//统计单个时段历元个数
            int SolveEpochIndex = 0;//时段起始历元指针
            for (i = 0; i < SdEpochList.Count; i++)
            {
                //选择求解PRN
                if (SolvModeSelected == StaticSloveMode.L1SloveMode)
                {
                    // Each epoch gets a fresh copy of the mode's list, so later removals change
                    // only prnForSolve and never the cut-angle lists. Any mode other than L1 and
                    // L2 falls to the combined list.
                    SdEpochList[i].prnForSolve = new List<int>(SdEpochList[i].prnForL1AboveCutAngle);
                }
                else if (SolvModeSelected == StaticSloveMode.L2SloveMode)
                {
                    SdEpochList[i].prnForSolve = new List<int>(SdEpochList[i].prnForL2AboveCutAngle);
                }
                else
                {
                    SdEpochList[i].prnForSolve = new List<int>(SdEpochList[i].prnForL1L2AboveCutAngle);
                }

                //值为0取消卫星
                for (j = SdEpochList[i].prnForSolve.Count - 1; j >= 0; j--)
                {
                    // The loop runs backwards so that RemoveAt does not shift PRNs still to be
                    // checked. A result of 0 from the baseline track list, the reference file's
                    // list or the moving file's list drops the PRN. They are tried in that order,
                    // and the first hit removes it.
                    int epochPrn = SdEpochList[i].prnForSolve[j];
                    if (Staticline.SatetrackList.isPrnDeleted(epochPrn, SdEpochList[i].EpochTime) == 0)
                    {
                        SdEpochList[i].prnForSolve.RemoveAt(j);
                    }
                    else if (Staticline.RefObsfile.SatetrackList.isPrnDeleted(epochPrn, SdEpochList[i].EpochTime) == 0)
                    {
                        SdEpochList[i].prnForSolve.RemoveAt(j);

                    }
                    else if (Staticline.MovObsfile.SatetrackList.isPrnDeleted(epochPrn, SdEpochList[i].EpochTime) == 0)
                    {
                        SdEpochList[i].prnForSolve.RemoveAt(j);

                    }
                }

                bool isNeedUserDefinedSatDelete = true;
                if (isNeedUserDefinedSatDelete)
                {
                    //用户自定义卫星
                    for (j = SdEpochList[i].prnForSolve.Count - 1; j >= 0; j--)
                    {
                        int epochPrn = SdEpochList[i].prnForSolve[j];
                        // PRNs in solveDeletePrnlist are dropped from every epoch, whatever its
                        // time.
                        if (solveDeletePrnlist.Contains(epochPrn))
                        {
                            SdEpochList[i].prnForSolve.RemoveAt(j);
                        }
                    }
                }

                // A period closes on the first epoch whose time, less the period's start time,
                // reaches PeriodTime. Example: the period starts at epoch 0, epochs are 30 units
                // apart, PeriodTime is 3600 and MinSloveEpoch is 10. At epoch 120 the gap is 3600
                // and the count is 120, so epochs 0 to 120 become one period of 121 epochs.
                if (SdEpochList[i].EpochTime - lastEpochTime >= Staticline.SolveConfig.PeriodTime)
                {
                    // The +1 counts the closing epoch itself. If the period is still too short,
                    // nothing closes: the count grows and the start time stays, so the same period
                    // keeps extending and is retested on every later epoch.
                    if (solveEpocnCount + 1 >= Staticline.SolveConfig.MinSloveEpoch)
                    {
                        StaticSolvePeriod SolPeriod = new StaticSolvePeriod();
                        SolPeriod.StartTime = lastEpochTime.Clone();
                        SolPeriod.StartIndex = SolveEpochIndex;
                        SolPeriod.EndTime = SdEpochList[i].EpochTime.Clone();
                        SolPeriod.EndIndex = i;
                        SolPeriod.EpochNum = solveEpocnCount + 1;
                        SolvePeriodList.Add(SolPeriod);

                        // The next period starts at the epoch after the closing one. When the
                        // closing epoch is the last in the list, there is no next epoch, so the
                        // counter is cleared and the loop ends with no tail left over.
                        if (i != SdEpochList.Count - 1)
                        {
                            lastEpochTime = SdEpochList[i + 1].EpochTime.Clone();
                            SolveEpochIndex = i + 1;
                            solveEpocnCount = 0;
                            // continue skips the count increment, because the closing epoch
                            // belongs to the finished period and the next period starts from zero
                            // at i+1.
                            continue;
                        }
                        solveEpocnCount = 0;
                        break;
                    }
                }
                // Reached for every epoch that does not close a period, so at loop end the count
                // equals the number of epochs from SolveEpochIndex to the last one.
                solveEpocnCount++;
            }
            // The tail left after the last closed period becomes its own period only if it is long
            // enough. With no closed period, MinSloveEpoch epochs suffice. Once a period exists,
            // the tail needs five times that, so with MinSloveEpoch 10 a tail of 40 epochs is
            // dropped and one of 50 is kept.
            double constMinSloveEpoch = Staticline.SolveConfig.MinSloveEpoch;
            if (SolvePeriodList.Count > 0)
            {
                constMinSloveEpoch = Staticline.SolveConfig.MinSloveEpoch * 5;
            }
            if (solveEpocnCount >= constMinSloveEpoch)
            {
                StaticSolvePeriod SolPeriod = new StaticSolvePeriod();
                SolPeriod.StartTime = lastEpochTime.Clone();
                SolPeriod.StartIndex = SolveEpochIndex;
                // The tail always ends at the last epoch. Its count already includes every epoch
                // up to the end, so no +1 is added.
                SolPeriod.EndTime = SdEpochList[SdEpochList.Count - 1].EpochTime.Clone();
                SolPeriod.EndIndex = SdEpochList.Count - 1;
                SolPeriod.EpochNum = solveEpocnCount;
                SolvePeriodList.Add(SolPeriod);
            }
            //返回求解是否异常
            if (SolvePeriodList.Count < 1)
            {
                // False means no period was formed, so there is nothing to solve.
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 选择参考星
        /// </summary>
        /// <returns></returns>
        public bool SelectRefSateAndPreProcess()
        {
            // Needs SolvePeriodList and prnForSolve from SplitSolvePeriod. Each period is handled
            // alone, and because periods cover disjoint epoch ranges, editing one period's epochs
            // never changes another period's tallies.
            int i = 0, j = 0, k = 0;
            //选择基准星
            for (i = 0; i < SolvePeriodList.Count; i++)
            {
                // Three parallel list triples, one per PRN group, hold each satellite's epoch
                // count and its summed elevation. Index k of a triple always refers to the same
                // satellite.
                List<int> SatList = new List<int>();
                List<int> SatCountList = new List<int>();
                List<double> SatEle = new List<double>();
                List<int> SatListGlo = new List<int>();
                List<int> SatCountListGlo = new List<int>();
                List<double> SatEleGlo = new List<double>();
                List<int> SatListCmp = new List<int>();
                List<int> SatCountListCmp = new List<int>();
                List<double> SatEleCmp = new List<double>();


 
                // All tallies are taken before any epoch is edited, so every group's counts
                // reflect prnForSolve as SplitSolvePeriod left it.
                for (j = SolvePeriodList[i].StartIndex; j <= SolvePeriodList[i].EndIndex; j++)
                {
                    for (k = 0; k < SdEpochList[j].prnForSolve.Count; k++)
                    {
                        int prn = SdEpochList[j].prnForSolve[k];
                        // PRNs below 35, from 36 to 66, and above 67 form the three groups. A PRN
                        // equal to 35 or 67 matches none of them, so here it is never tallied,
                        // never a reference and never removed.
                        if (prn < 35)
                        {
                            int index = SatList.IndexOf(prn);
                            if (index == -1)
                            {
                                SatList.Add(prn);
                                SatCountList.Add(1);
                                // The per-epoch elevation is the mean of both stations' values.
                                // AEle and BEle are indexed by PRN, so they must be long enough
                                // for the largest PRN present. Dividing the sum by the count later
                                // gives the period's mean elevation.
                                SatEle.Add((SdEpochList[j].AEle[prn] + SdEpochList[j].BEle[prn]) / 2.0);
                            }
                            else
                            {
                                SatCountList[index]++;
                                SatEle[index] += (SdEpochList[j].AEle[prn] + SdEpochList[j].BEle[prn]) / 2.0; 
                            }
                        }
                        else if (prn > 35 && prn < 67)
                        {
                            int index = SatListGlo.IndexOf(prn);
                            if (index == -1)
                            {
                                SatListGlo.Add(prn);
                                SatCountListGlo.Add(1);
                                SatEleGlo.Add((SdEpochList[j].AEle[prn] + SdEpochList[j].BEle[prn]) / 2.0);
                            }
                            else
                            {
                                SatCountListGlo[index]++;
                                SatEleGlo[index] += (SdEpochList[j].AEle[prn] + SdEpochList[j].BEle[prn]) / 2.0;
                            }
                        }
                        else if (prn > 67)
                        {
                            int index = SatListCmp.IndexOf(prn);
                            if (index == -1)
                            {
                                SatListCmp.Add(prn);
                                SatCountListCmp.Add(1);
                                SatEleCmp.Add((SdEpochList[j].AEle[prn] + SdEpochList[j].BEle[prn]) / 2.0);
                            }
                            else
                            {
                                SatCountListCmp[index]++;
                                SatEleCmp[index] += (SdEpochList[j].AEle[prn] + SdEpochList[j].BEle[prn]) / 2.0;
                            }
                        }
                    }
                }

                //选择GPS
                List<int> removeSatList = new List<int>();//过滤历元的卫星
                // Reference pick for the first group: the satellite seen in the most epochs wins,
                // and ties go to the higher mean elevation. A value of -1 means none qualified.
                int refCount = -1;
                // Because the best count starts at MinSloveEpoch, a satellite needs at least that
                // many epochs to qualify. One with exactly MinSloveEpoch epochs takes the tie
                // branch and wins if its mean elevation beats the current best, which starts at
                // 0.0.
                int refMaxCount = Staticline.SolveConfig.MinSloveEpoch;
                double maxEle = 0.0;
                for (j = 0; j < SatList.Count; j++)
                {
                    // Satellites tracked in fewer than MinSloveEpoch epochs of the period are
                    // listed for removal and can never become the reference.
                    if (SatCountList[j] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        removeSatList.Add(SatList[j]);
                    }
                    // Example with MinSloveEpoch 10: A has 120 epochs and mean elevation 0.7, then
                    // B has 120 and 0.9, then C has 8. A takes the lead on count, B replaces it on
                    // the tie by elevation, and C is only marked for removal.
                    if (SatCountList[j] > refMaxCount)
                    {
                        refCount = SatList[j];
                        refMaxCount = SatCountList[j];
                        maxEle = SatEle[j] / SatCountList[j];
                    }
                    else if (SatCountList[j] == refMaxCount)
                    {
                        if (SatEle[j] / SatCountList[j] > maxEle)
                        {
                            refCount = SatList[j];
                            maxEle = SatEle[j] / SatCountList[j];
                        } 
                    }
                }

                // A configured RefSate of -1 means automatic choice. A configured satellite is
                // used only if it appears in the period and passed the epoch count check;
                // otherwise the automatic pick is used. Only this first group has a configured
                // override.
                if (Staticline.SolveConfig.RefSate == -1)
                {
                    SolvePeriodList[i].RefSate = refCount;
                }
                else
                {
                    if (SatList.Contains(Staticline.SolveConfig.RefSate) && !removeSatList.Contains(Staticline.SolveConfig.RefSate))
                    {
                        SolvePeriodList[i].RefSate = Staticline.SolveConfig.RefSate;
                    }
                    else
                    {
                        SolvePeriodList[i].RefSate = refCount;
                    }
                }
                //是否需要重新选星
                for (j = SolvePeriodList[i].StartIndex; j <= SolvePeriodList[i].EndIndex; j++)
                {
                    // An epoch that lacks the reference cannot be differenced against it, so all
                    // of its PRNs below 35 are dropped. With a reference of -1, any epoch without
                    // a -1 entry loses that whole group.
                    if (!SdEpochList[j].prnForSolve.Contains(SolvePeriodList[i].RefSate))
                    {
                        for (k = SdEpochList[j].prnForSolve.Count - 1; k >= 0; k--)
                        {
                            if (SdEpochList[j].prnForSolve[k] < 35)
                            {
                                SdEpochList[j].prnForSolve.RemoveAt(k);
                            }
                        }
                    }
                    //去掉历元中的异常卫星
                    for (k = 0; k < removeSatList.Count; k++)
                    {
                        // Low-count satellites are stripped from every epoch in the period,
                        // whether or not the epoch holds the reference.
                        int removePrn = removeSatList[k];
                        if (SdEpochList[j].prnForSolve.Contains(removePrn))
                        {
                            SdEpochList[j].prnForSolve.Remove(removePrn);
                        }
                    }
                }

                //选择
                removeSatList = new List<int>();
                // The second group, PRNs 36 to 66, repeats the same count and elevation rules, but
                // has no configured override.
                refCount = -1;
                refMaxCount = Staticline.SolveConfig.MinSloveEpoch;
                maxEle = 0.0;
                for (j = 0; j < SatListGlo.Count; j++)
                {
                    if (SatCountListGlo[j] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        removeSatList.Add(SatListGlo[j]);
                    }
                    if (SatCountListGlo[j] > refMaxCount)
                    {
                        refCount = SatListGlo[j];
                        refMaxCount = SatCountListGlo[j];
                        maxEle = SatEleGlo[j] / SatCountListGlo[j];
                    }
                    else if (SatCountListGlo[j] == refMaxCount)
                    {
                        if (SatEleGlo[j] / SatCountListGlo[j] > maxEle)
                        {
                            refCount = SatListGlo[j];
                            maxEle = SatEleGlo[j] / SatCountListGlo[j];
                        }
                    }
                }
                SolvePeriodList[i].RefSateGlo = refCount;

                for (j = SolvePeriodList[i].StartIndex; j <= SolvePeriodList[i].EndIndex; j++)
                {
                    if (!SdEpochList[j].prnForSolve.Contains(SolvePeriodList[i].RefSateGlo))
                    {
                        for (k = SdEpochList[j].prnForSolve.Count - 1; k >= 0; k--)
                        {
                            // Only this group's PRNs are removed, so the first group's edits above
                            // stay as they are.
                            if (SdEpochList[j].prnForSolve[k] > 35 && SdEpochList[j].prnForSolve[k] < 67)
                            {
                                SdEpochList[j].prnForSolve.RemoveAt(k);
                            }
                        }
                    }
                    //去掉历元中的异常卫星
                    for (k = 0; k < removeSatList.Count; k++)
                    {
                        int removePrn = removeSatList[k];
                        if (SdEpochList[j].prnForSolve.Contains(removePrn))
                        {
                            SdEpochList[j].prnForSolve.Remove(removePrn);
                        }
                    }
                }

                //选择BD
                removeSatList = new List<int>();
                // The third group, PRNs above 67, applies the same rules again and stores its pick
                // in RefSateCmp.
                refCount = -1;
                refMaxCount = Staticline.SolveConfig.MinSloveEpoch;
                maxEle = 0.0;
                for (j = 0; j < SatListCmp.Count; j++)
                {
                    if (SatCountListCmp[j] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        removeSatList.Add(SatListCmp[j]);
                    }
                    if (SatCountListCmp[j] > refMaxCount)
                    {
                        refCount = SatListCmp[j];
                        refMaxCount = SatCountListCmp[j];
                        maxEle = SatEleCmp[j] / SatCountListCmp[j];
                    }
                    else if (SatCountListCmp[j] == refMaxCount)
                    {
                        if (SatEleCmp[j] / SatCountListCmp[j] > maxEle)
                        {
                            refCount = SatListCmp[j];
                            maxEle = SatEleCmp[j] / SatCountListCmp[j];
                        }
                    }
                }
                SolvePeriodList[i].RefSateCmp = refCount;

                for (j = SolvePeriodList[i].StartIndex; j <= SolvePeriodList[i].EndIndex; j++)
                {
                    if (!SdEpochList[j].prnForSolve.Contains(SolvePeriodList[i].RefSateCmp))
                    {
                        for (k = SdEpochList[j].prnForSolve.Count - 1; k >= 0; k--)
                        {
                            if (SdEpochList[j].prnForSolve[k] > 67)
                            {
                                SdEpochList[j].prnForSolve.RemoveAt(k);
                            }
                        }
                    }
                    //去掉历元中的异常卫星
                    for (k = 0; k < removeSatList.Count; k++)
                    {
                        int removePrn = removeSatList[k];
                        if (SdEpochList[j].prnForSolve.Contains(removePrn))
                        {
                            SdEpochList[j].prnForSolve.Remove(removePrn);
                        }
                    }
                }
            }

            //查看时段是否有效
            bool isHaveRefSat = false;
            // Returns true once any period has a reference in any group. Periods without one still
            // remain in SolvePeriodList, with all three reference fields at -1.
            for (i = 0; i < SolvePeriodList.Count; i++)
            {
                if (SolvePeriodList[i].RefSate != -1 || SolvePeriodList[i].RefSateGlo != -1 || SolvePeriodList[i].RefSateCmp != -1)
                {
                    isHaveRefSat = true;
                    break;
                }
            }
            return isHaveRefSat;
        }


      
        /// <summary>
        /// 获取双差天线改正
        /// </summary>
        /// <param name="L1coef">L1线性组合系数</param>
        /// <param name="L2coef">L2线性组合系数</param>
        /// <param name="b1">L1频率</param>
        /// <param name="b2">L2频率</param>
        /// <param name="AEle">A站卫星高度角</param>
        /// <param name="BEle">B站卫星高度角</param>
        /// <returns></returns>
        double GetSdAntiCorrection(double L1coef, double L2coef, double b1, double b2, double AEle, double BEle)
        {
            // Returns the moving-minus-reference antenna height difference projected by elevation,
            // blended for the carrier combination that the two coefficients give.
            double refAntiHeight = 0.0;
            double movAntiHeight = 0.0;
            double refAntiAddConst = 0.0;

            double refL2AntiAddConst = 0.0;

            //单位米
            ObsFileHeader refOfileHeaderInfo = Staticline.RefObsfile.OFileHeader;
            // Offsets from the header's antenna data are added only when that data is present and
            // AntHType is not 4; otherwise the height is trueAntiHeight alone. B_N[0] gives the
            // first frequency's upward bias and B_N[1] the second's; when only one entry exists,
            // it serves both.
            if (refOfileHeaderInfo.ant.isHaveAntaData == true && refOfileHeaderInfo.AntHType != 4)
            {
                refAntiAddConst = refOfileHeaderInfo.ant.B_N[0].biasU;
                if (refOfileHeaderInfo.ant.B_N.Length > 1)
                {
                    refL2AntiAddConst = refOfileHeaderInfo.ant.B_N[1].biasU;
                }
                else
                {
                    refL2AntiAddConst = refAntiAddConst;
                }
            }
            refAntiHeight = refOfileHeaderInfo.trueAntiHeight + refAntiAddConst;
            double refL2AntiHeight = refOfileHeaderInfo.trueAntiHeight + refL2AntiAddConst;
            //解析得到天线信息
            double movAntiCorrect = 0.0, movL2AntiCorrect = 0.0;
            ObsFileHeader movOfileHeaderInfo = Staticline.MovObsfile.OFileHeader;
            // The moving station's header follows the same rules as the reference station's.
            if (movOfileHeaderInfo.ant.isHaveAntaData == true && movOfileHeaderInfo.AntHType != 4)
            {
                movAntiCorrect = movOfileHeaderInfo.ant.B_N[0].biasU;
                if (movOfileHeaderInfo.ant.B_N.Length > 1)
                {
                    movL2AntiCorrect = movOfileHeaderInfo.ant.B_N[1].biasU;
                }
                else
                {
                    movL2AntiCorrect = movAntiCorrect;
                }
            }
            movAntiHeight = movOfileHeaderInfo.trueAntiHeight + movAntiCorrect;
            double movL2AntiHeight = movOfileHeaderInfo.trueAntiHeight + movL2AntiCorrect;
            //计算天线偏差
            double MovAntiHeight = movAntiHeight * Math.Sin(BEle);
            double RefAntiHeight = refAntiHeight * Math.Sin(AEle);

            double MovL2AntiHeight = movL2AntiHeight * Math.Sin(BEle);
            double RefL2AntiHeight = refL2AntiHeight * Math.Sin(AEle);

            // f1fo equals 1/(L1coef/b1 + L2coef/b2), so the result is a weighted mean of the two
            // height differences, with weights L1coef/b1 and L2coef/b2. Example: L1coef 1 and
            // L2coef 0 give f1fo = b1 and a result equal to L1Value, while L1coef 0 and L2coef 1
            // give L2Value. When L1coef*b2 + L2coef*b1 is zero, the division yields infinity or
            // NaN.
            double f1fo = b1 * b2 / (L1coef * b2 + L2coef * b1);
            double L1Value = MovAntiHeight - RefAntiHeight;
            double L2Value = MovL2AntiHeight - RefL2AntiHeight;
            double aniticorrection = (L1coef / b1 * L1Value + L2coef / b2 * L2Value) * f1fo;
            return aniticorrection;
        }


        #endregion



    }
}
