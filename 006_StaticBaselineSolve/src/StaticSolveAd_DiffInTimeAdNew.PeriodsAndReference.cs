/*
 * Prepares a static baseline solve in three stages: choosing the frequency mode, cutting the
 * single-difference epochs into solve periods, and choosing per-period reference satellites for
 * each satellite system while pruning each epoch's satellite list. SelectSolveMode must run first
 * because it sets SolvModeSelected. SplitSolvePeriod reads that value to fill prnForSolve in every
 * epoch of SdEpochList and builds SolvePeriodList. SelectRefSateAndPreProcess then reads both,
 * stores the references on each period and removes satellites from prnForSolve in place.
 * GetIniObsDatas writes the saved IniL1List/IniL2List values back into the epochs, and
 * GetSdAntiCorrection turns both stations' antenna heights into one single-difference correction.
 */
using System;
using System.Collections.Generic;
using GPSData;
using PostProcess;

namespace StaticBaselineSolve
{
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// Sets SolvModeSelected from the configured mode and publishes it to SolveResultManage.
        /// AUTO is resolved to a concrete mode here, so later code only sees L1, L2, LC or whatever
        /// mode the configuration names.
        /// </summary>
        public void SelectSolveMode()
        {
            // A configured mode other than L1 is overwritten in the shared SolveConfig with AUTO
            // when entry 5 of either file's GPSObsType is zero. The AUTO branch below then repeats
            // that check, so such data always ends up solved as L1.
            if (Staticline.SolveConfig.SloveMode != StaticSloveMode.L1)
            {
                if (Staticline.RefObsfile.OFileHeader.GPSObsType[5] == 0 ||
                    Staticline.MovObsfile.OFileHeader.GPSObsType[5] == 0)
                {
                    Staticline.SolveConfig.SloveMode = StaticSloveMode.AUTO;
                }
            }
            if (Staticline.SolveConfig.SloveMode == StaticSloveMode.AUTO)
            {
                // Short lines always use L1. For example, with LineLength 8000 and LcModeDistance
                // 10000 the result is L1 whatever the observation types are. Only a line at or
                // beyond the threshold with entry 5 set in both headers gets LC.
                if (Staticline.LineLength < Staticline.SolveConfig.LcModeDistance)
                {
                    SolvModeSelected = StaticSloveMode.L1;
                }
                else
                {
                    if (Staticline.RefObsfile.OFileHeader.GPSObsType[5] == 0 ||
                       Staticline.MovObsfile.OFileHeader.GPSObsType[5] == 0)
                    {
                        SolvModeSelected = StaticSloveMode.L1;
                    }
                    else
                    {
                        SolvModeSelected = StaticSloveMode.LC;
                    }
                }
            }
            else
            {
                SolvModeSelected = Staticline.SolveConfig.SloveMode;
            }
            Staticline.SolveResultManage.SolveMode = SolvModeSelected;
        }
        /// <summary>
        /// Copies the saved per-epoch L1/L2 values back into SdEpochList. It does nothing if the
        /// saved list and the epoch list differ in count. Each IniL2List row and each epoch's L1/L2
        /// arrays must be at least as long as the matching IniL1List row, or indexing throws.
        /// </summary>
        private void GetIniObsDatas()
        {
            if (IniL1List.Count != SdEpochList.Count)
            {
                return;
            }
            for (int index = 0; index < IniL1List.Count; index++)
            {
                for (int si = 0; si < IniL1List[index].Length; si++)
                {
                    SdEpochList[index].L1[si] = IniL1List[index][si];
                    SdEpochList[index].L2[si] = IniL2List[index][si];
                }
            }
        }
        /// <summary>
        /// Fills every epoch's prnForSolve and rebuilds SolvePeriodList from scratch. Returns false
        /// when no period qualifies. SdEpochList must hold at least one epoch, because index 0 is
        /// read before the loop.
        /// </summary>
        public bool SplitSolvePeriod()
        {
            int index = 0;
            int si = 0;
            SolvePeriodList = new List<StaticSolvePeriod>();
            GPStime lastEpochTime = SdEpochList[0].EpochTime.Clone();
            int epochNum = 0;
            int startIndex = 0;

            for (index = 0; index < SdEpochList.Count; index++)
            {
                // The list is copied, so the removals below leave the cut-angle lists unchanged.
                // Any mode other than L1 or L2, LC included, uses the dual-frequency list.
                if (SolvModeSelected == StaticSloveMode.L1)
                {
                    SdEpochList[index].prnForSolve = new List<int>(SdEpochList[index].prnForL1AboveCutAngle);
                }
                else if (SolvModeSelected == StaticSloveMode.L2)
                {
                    SdEpochList[index].prnForSolve = new List<int>(SdEpochList[index].prnForL2AboveCutAngle);
                }
                else
                {
                    SdEpochList[index].prnForSolve = new List<int>(SdEpochList[index].prnForL1L2AboveCutAngle);
                }
                // Walks backwards so that RemoveAt does not shift entries not yet visited. A PRN
                // is dropped when isPrnDeleted returns 0 for this epoch time on the baseline's
                // track list, the reference file's track list or the moving file's track list,
                // checked in that order.
                si = SdEpochList[index].prnForSolve.Count - 1;
                while (si >= 0)
                {
                    int prn = SdEpochList[index].prnForSolve[si];
                    if (Staticline.SatetrackList.isPrnDeleted(prn, SdEpochList[index].EpochTime) == 0)
                    {
                        SdEpochList[index].prnForSolve.RemoveAt(si);
                    }
                    else if (Staticline.RefObsfile.SatetrackList.isPrnDeleted(prn, SdEpochList[index].EpochTime) == 0)
                    {
                        SdEpochList[index].prnForSolve.RemoveAt(si);
                    }
                    else if (Staticline.MovObsfile.SatetrackList.isPrnDeleted(prn, SdEpochList[index].EpochTime) == 0)
                    {
                        SdEpochList[index].prnForSolve.RemoveAt(si);
                    }
                    si--;
                }
                // Second backward pass removes every PRN listed in solveDeletePrnlist, whatever
                // its track state.
                si = SdEpochList[index].prnForSolve.Count - 1;
                while (si >= 0)
                {
                    int prn = SdEpochList[index].prnForSolve[si];
                    if (solveDeletePrnlist.Contains(prn))
                    {
                        SdEpochList[index].prnForSolve.RemoveAt(si);
                    }
                    si--;
                }

                // A period closes once it spans PeriodTime and holds at least MinSloveEpoch
                // epochs, counting this one. The next period then starts at the following epoch.
                // On the last epoch there is no following epoch, so the counter is cleared and
                // the loop ends with no tail left over.
                if (SdEpochList[index].EpochTime - lastEpochTime >= Staticline.SolveConfig.PeriodTime &&
                    epochNum + 1 >= Staticline.SolveConfig.MinSloveEpoch)
                {
                    // Example: PeriodTime 3600, MinSloveEpoch 20, epochs every 30 s starting at
                    // t0. epochNum equals index minus startIndex, so at index 120 the span is 3600
                    // and the count is 121. The period covers indexes 0 to 120, and the next
                    // period starts at index 121.
                    StaticSolvePeriod node = new StaticSolvePeriod();
                    node.StartTime = lastEpochTime.Clone();
                    node.StartIndex = startIndex;
                    node.EndTime = SdEpochList[index].EpochTime.Clone();
                    node.EndIndex = index;
                    // The count includes the closing epoch, so it always equals EndIndex -
                    // StartIndex + 1.
                    node.EpochNum = epochNum + 1;
                    SolvePeriodList.Add(node);
                    if (index != SdEpochList.Count - 1)
                    {
                        lastEpochTime = SdEpochList[index + 1].EpochTime.Clone();
                        startIndex = index + 1;
                        epochNum = 0;
                        continue;
                    }
                    epochNum = 0;
                    break;
                }
                epochNum++;
            }
            // Decides whether the epochs left after the last closed period become a final period.
            // epochNum then counts every epoch from startIndex to the end. With MinSloveEpoch 20,
            // a 60-epoch tail is kept when it is the only candidate, but is dropped after an
            // earlier period because it needs 100. Dropped epochs stay in SdEpochList but belong
            // to no period.
            double checkepoch = Staticline.SolveConfig.MinSloveEpoch;
            if (SolvePeriodList.Count > 0)
            {
                checkepoch = Staticline.SolveConfig.MinSloveEpoch * 5;
            }
            if (epochNum >= checkepoch)
            {
                StaticSolvePeriod node = new StaticSolvePeriod();
                node.StartTime = lastEpochTime.Clone();
                node.StartIndex = startIndex;
                node.EndTime = SdEpochList[SdEpochList.Count - 1].EpochTime.Clone();
                node.EndIndex = SdEpochList.Count - 1;
                node.EpochNum = epochNum;
                SolvePeriodList.Add(node);
            }
            if (SolvePeriodList.Count < 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each period, and separately for systems 0 to 3, counts how many epochs each PRN
        /// appears in and sums its mean elevation over the two stations. It then picks a reference
        /// PRN and prunes prnForSolve in the period's epochs. Returns true when at least one period
        /// has a reference in any system; an empty SolvePeriodList gives false.
        /// </summary>
        public bool SelectRefSateAndPreProcess()
        {
            int index = 0;
            int si = 0;
            int prn = 0;
            int epoch_star,epoch_end;
            for (int ind = 0; ind < SolvePeriodList.Count; ind++)
            {
                List<int> prnObsnumList = new List<int>();
                List<int> prnObsnum = new List<int>();
                List<double> prnElevation = new List<double>();

                List<int> prnObsnumList_Glonass = new List<int>();
                List<int> prnObsnum_Glonass = new List<int>();
                List<double> prnElevation_Glonass = new List<double>();

                List<int> prnObsnumList_Beidou = new List<int>();
                List<int> prnObsnum_Beidou = new List<int>();
                List<double> prnElevation_Beidou = new List<double>();

                List<int> prnObsnumList_Galileo = new List<int>();
                List<int> prnObsnum_Galileo = new List<int>();
                List<double> prnElevation_Galileo = new List<double>();

                for (index = SolvePeriodList[ind].StartIndex; index <= SolvePeriodList[ind].EndIndex; index++)
                {
                    for (si = 0; si < SdEpochList[index].prnForSolve.Count; si++)
                    {
                        prn = SdEpochList[index].prnForSolve[si];
                        // PRNs whose system code is not 0 to 3 are not counted and stay in
                        // prnForSolve untouched by the pruning below.
                        if (Constant.GetSatSys(prn) == 0)
                        {
                            int prnindex = prnObsnumList.IndexOf(prn);
                            if (prnindex == -1)
                            {
                                prnObsnumList.Add(prn);
                                prnObsnum.Add(1);
                                // Each entry stores the running sum of (AEle + BEle) / 2 per
                                // epoch. Dividing by the matching count later gives the PRN's
                                // average elevation over the period.
                                prnElevation.Add((SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2);
                            }
                            else
                            {
                                prnObsnum[prnindex]++;
                                prnElevation[prnindex] += (SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2;
                            }
                        }
                        else if (Constant.GetSatSys(prn) == 1)
                        {
                            int prnindex = prnObsnumList_Glonass.IndexOf(prn);
                            if (prnindex == -1)
                            {
                                prnObsnumList_Glonass.Add(prn);
                                prnObsnum_Glonass.Add(1);
                                prnElevation_Glonass.Add((SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2);
                            }
                            else
                            {
                                prnObsnum_Glonass[prnindex]++;
                                prnElevation_Glonass[prnindex] += (SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2;
                            }
                        }
                        else if (Constant.GetSatSys(prn) == 2)
                        {
                            int prnindex = prnObsnumList_Beidou.IndexOf(prn);
                            if (prnindex == -1)
                            {
                                prnObsnumList_Beidou.Add(prn);
                                prnObsnum_Beidou.Add(1);
                                prnElevation_Beidou.Add((SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2);
                            }
                            else
                            {
                                prnObsnum_Beidou[prnindex]++;
                                prnElevation_Beidou[prnindex] += (SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2;
                            }
                        }
                        else if (Constant.GetSatSys(prn) == 3)
                        {
                            int prnindex = prnObsnumList_Galileo.IndexOf(prn);
                            if (prnindex == -1)
                            {
                                prnObsnumList_Galileo.Add(prn);
                                prnObsnum_Galileo.Add(1);
                                prnElevation_Galileo.Add((SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2);
                            }
                            else
                            {
                                prnObsnum_Galileo[prnindex]++;
                                prnElevation_Galileo[prnindex] += (SdEpochList[index].AEle[prn] + SdEpochList[index].BEle[prn]) / 2;
                            }
                        }
                    }
                }
                //保持prnObsnum多个数值相同的情况下判断高度角大小
                List<int> prnDeleteList = new List<int>();
                prn = -1;
                // Starting the maximum at MinSloveEpoch means only PRNs seen in at least that many
                // epochs can win. An exact count of MinSloveEpoch wins through the tie branch,
                // since elevationMax starts at 0. Example with 20: PRN a (20 epochs, average 0.5)
                // is taken first, then PRN b (20 epochs, average 0.7) replaces it. If no PRN
                // reaches the count, prn stays -1.
                int prnObsnumMax = Staticline.SolveConfig.MinSloveEpoch;
                double elevationMax = 0;
                for (index = 0; index < prnObsnumList.Count; index++)
                {
                    if (prnObsnum[index] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        prnDeleteList.Add(prnObsnumList[index]);
                    }
                    if (prnObsnum[index] > prnObsnumMax)
                    {
                        prn = prnObsnumList[index];
                        prnObsnumMax = prnObsnum[index];
                        elevationMax = prnElevation[index] / prnObsnum[index];
                    }
                    else if (prnObsnum[index] == prnObsnumMax)
                    {
                        if (prnElevation[index] / prnObsnum[index] > elevationMax)
                        {
                            prn = prnObsnumList[index];
                            elevationMax = prnElevation[index] / prnObsnum[index];
                        }
                    }
                }
                // A configured RefSate of -1 asks for the automatic choice. A configured PRN is
                // used only when it was seen in this period and reached MinSloveEpoch epochs;
                // otherwise the automatic choice is stored.
                if (Staticline.SolveConfig.RefSate == -1)
                {
                    SolvePeriodList[ind].RefSate = prn;
                }
                else
                {
                    if (prnObsnumList.Contains(Staticline.SolveConfig.RefSate) && 
                        !prnDeleteList.Contains(Staticline.SolveConfig.RefSate))
                    {
                        SolvePeriodList[ind].RefSate = Staticline.SolveConfig.RefSate;
                    }
                    else
                    {
                        SolvePeriodList[ind].RefSate = prn;
                    }
                    
                }

                // In every epoch that does not hold this system's reference, all system-0 PRNs are
                // removed, so none remain without their reference. When the reference is -1, every
                // epoch without -1 loses them. PRNs below MinSloveEpoch are then removed from
                // every epoch of the period.
                for (index = SolvePeriodList[ind].StartIndex; index <= SolvePeriodList[ind].EndIndex; index++)
                {
                    if (!SdEpochList[index].prnForSolve.Contains(SolvePeriodList[ind].RefSate))
                    {
                        for (si = SdEpochList[index].prnForSolve.Count - 1; si >= 0; si--)
                        {
                            if (Constant.GetSatSys(SdEpochList[index].prnForSolve[si]) == 0)
                            {
                                SdEpochList[index].prnForSolve.RemoveAt(si);
                            }
                        }
                    }
                    for (si = 0; si < prnDeleteList.Count; si++)
                    {
                        prn = prnDeleteList[si];
                        if (SdEpochList[index].prnForSolve.Contains(prn))
                        {
                            SdEpochList[index].prnForSolve.Remove(prn);
                        }
                    }
                }

                // System 1 uses its own rule. A copy of its PRN list is ordered by frequency
                // channel, and the reference is picked from the middle of that order outward,
                // among PRNs seen often enough. The copy leaves prnObsnumList_Glonass in its
                // original order, so IndexOf below maps back to the counts.
                List<int> sortPrnlist = new List<int>(prnObsnumList_Glonass);
                int isortdataPrn = 0;
                GetGLORefSat(sortPrnlist);//根据频率放到一起

                prnDeleteList = new List<int>();
                prn = -1;
                epoch_star = SolvePeriodList[ind].StartIndex;
                epoch_end = SolvePeriodList[ind].EndIndex;
                double deltaTime = SdEpochList[epoch_end].EpochTime - SdEpochList[epoch_star].EpochTime;
                // The count threshold scales with the period's length. For example, 3600 s of
                // period with SloveEpochGap 30 gives 3600 / 45 = 80 epochs.
                prnObsnumMax = (int)(deltaTime / (1.5 * Staticline.SolveConfig.SloveEpochGap));
                for (index = 0; index < prnObsnumList_Glonass.Count; index++)
                {
                    if (prnObsnum_Glonass[index] > isortdataPrn)
                    {
                        isortdataPrn = prnObsnum_Glonass[index];
                    }
                }

                // If even the most-seen PRN falls short, the threshold drops to that PRN's count
                // divided by 1.5 and truncated: 60 gives 40. With no system-1 PRNs it becomes 0.
                if (isortdataPrn < prnObsnumMax)
                {
                    prnObsnumMax = (int)(isortdataPrn / 1.5);
                }
                elevationMax = 0;
                // Even count: the two middle entries are compared first, then pairs moving
                // outward. Four entries give the pairs (2,1) and then (3,0). The first pair
                // holding any PRN at or above the threshold decides. If both qualify, the higher
                // average elevation wins, and a tie goes to the lower position. An empty list
                // skips the loop and leaves -1.
                if (sortPrnlist.Count % 2 == 0)
                {
                    int numOfInterval = (int)(sortPrnlist.Count / 2);
                    int num_1 = 0;
                    int num_2 = 0;
                    for (index = 0; index < (int)(sortPrnlist.Count / 2); index++)
                    {
                        num_1 = prnObsnumList_Glonass.IndexOf(sortPrnlist[numOfInterval + index]);
                        num_2 = prnObsnumList_Glonass.IndexOf(sortPrnlist[numOfInterval - 1 - index]);

                        if (prnObsnum_Glonass[num_1] >= prnObsnumMax && prnObsnum_Glonass[num_2] >= prnObsnumMax)
                        {
                            if ((prnElevation_Glonass[num_1] / prnObsnum_Glonass[num_1]) > (prnElevation_Glonass[num_2] / prnObsnum_Glonass[num_2]))
                            {
                                prn = sortPrnlist[numOfInterval + index];
                            }
                            else
                            {
                                prn = sortPrnlist[numOfInterval - 1 - index];
                            }
                            break;
                        }
                        else if (prnObsnum_Glonass[num_1] >= prnObsnumMax)
                        {
                            prn = sortPrnlist[numOfInterval + index];
                            break;
                        }
                        else if (prnObsnum_Glonass[num_2] >= prnObsnumMax)
                        {
                            prn = sortPrnlist[numOfInterval - 1 - index];
                            break;
                        }
                    }
                }
                else
                {
                    // Odd count: the single middle entry wins if it meets the threshold. Otherwise
                    // the pairs around it are tried outward: five entries give (1,3) and then
                    // (0,4). If both qualify, the higher average elevation wins, and a tie goes to
                    // the higher position.
                    int indextmp = (int)(sortPrnlist.Count / 2);
                    if (prnObsnum_Glonass[prnObsnumList_Glonass.IndexOf(sortPrnlist[indextmp])] >= prnObsnumMax) prn = sortPrnlist[indextmp];
                    else
                    {
                        int num_1 = 0;
                        int num_2 = 0;
                        for (index = 0; index < (int)(sortPrnlist.Count / 2); index++)
                        {
                            num_1 = prnObsnumList_Glonass.IndexOf(sortPrnlist[indextmp - 1 - index]);
                            num_2 = prnObsnumList_Glonass.IndexOf(sortPrnlist[indextmp + 1 + index]);
                            if (prnObsnum_Glonass[num_1] >= prnObsnumMax && prnObsnum_Glonass[num_2] >= prnObsnumMax)
                            {
                                if ((prnElevation_Glonass[num_1] / prnObsnum_Glonass[num_1]) > (prnElevation_Glonass[num_2] / prnObsnum_Glonass[num_2]))
                                {
                                    prn = sortPrnlist[indextmp - 1 - index];
                                }
                                else
                                {
                                    prn = sortPrnlist[indextmp + 1 + index];
                                }
                                break;
                            }
                            else if (prnObsnum_Glonass[num_1] >= prnObsnumMax)
                            {
                                prn = sortPrnlist[indextmp - 1 - index];
                                break;
                            }
                            else if (prnObsnum_Glonass[num_2] >= prnObsnumMax)
                            {
                                prn = sortPrnlist[indextmp + 1 + index];
                                break;
                            }
                        }
                    }
                }
                // The deletion list still uses MinSloveEpoch, not the channel-search threshold
                // computed above.
                for (index = 0; index < prnObsnumList_Glonass.Count; index++)
                {
                    if (prnObsnum_Glonass[index] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        prnDeleteList.Add(prnObsnumList_Glonass[index]);
                    }
                }
                SolvePeriodList[ind].RefSateGlo = prn;

                // Same pruning as for system 0. Epochs without the system-1 reference lose every
                // system-1 PRN, and under-observed system-1 PRNs are removed from all epochs of
                // the period.
                for (index = SolvePeriodList[ind].StartIndex; index <= SolvePeriodList[ind].EndIndex; index++)
                {
                    if (!SdEpochList[index].prnForSolve.Contains(SolvePeriodList[ind].RefSateGlo))
                    {
                        for (si = SdEpochList[index].prnForSolve.Count - 1; si >= 0; si--)
                        {
                            if (Constant.GetSatSys(SdEpochList[index].prnForSolve[si]) == 1)
                            {
                                SdEpochList[index].prnForSolve.RemoveAt(si);
                            }
                        }
                    }

                    for (si = 0; si < prnDeleteList.Count; si++)
                    {
                        prn = prnDeleteList[si];
                        if (SdEpochList[index].prnForSolve.Contains(prn))
                        {
                            SdEpochList[index].prnForSolve.Remove(prn);
                        }
                    }
                }

                // System 2 uses the same most-observed, then highest-elevation rule as system 0,
                // but a configured reference cannot override it.
                prnDeleteList = new List<int>();
                prn = -1;
                prnObsnumMax = Staticline.SolveConfig.MinSloveEpoch;
                elevationMax = 0;
                for (index = 0; index < prnObsnumList_Beidou.Count; index++)
                {
                    if (prnObsnum_Beidou[index] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        prnDeleteList.Add(prnObsnumList_Beidou[index]);
                    }
                    if (prnObsnum_Beidou[index] > prnObsnumMax)
                    {
                        prn = prnObsnumList_Beidou[index];
                        prnObsnumMax = prnObsnum_Beidou[index];
                        elevationMax = prnElevation_Beidou[index] / prnObsnum_Beidou[index];
                    }
                    else if (prnObsnum_Beidou[index] == prnObsnumMax)
                    {
                        if (prnElevation_Beidou[index] / prnObsnum_Beidou[index] > elevationMax)
                        {
                            prn = prnObsnumList_Beidou[index];
                            elevationMax = prnElevation_Beidou[index] / prnObsnum_Beidou[index];
                        }
                    }
                }
                SolvePeriodList[ind].RefSateCmp = prn;

                for (index = SolvePeriodList[ind].StartIndex; index <= SolvePeriodList[ind].EndIndex; index++)
                {
                    if (!SdEpochList[index].prnForSolve.Contains(SolvePeriodList[ind].RefSateCmp))
                    {
                        for (si = SdEpochList[index].prnForSolve.Count - 1; si >= 0; si--)
                        {
                            if (Constant.GetSatSys(SdEpochList[index].prnForSolve[si]) == 2)
                            {
                                SdEpochList[index].prnForSolve.RemoveAt(si);
                            }
                        }
                    }

                    for (si = 0; si < prnDeleteList.Count; si++)
                    {
                        prn = prnDeleteList[si];
                        if (SdEpochList[index].prnForSolve.Contains(prn))
                        {
                            SdEpochList[index].prnForSolve.Remove(prn);
                        }
                    }
                }

                // System 3 repeats the system-2 rule and pruning with its own lists.
                prnDeleteList = new List<int>();
                prn = -1;
                prnObsnumMax = Staticline.SolveConfig.MinSloveEpoch;
                elevationMax = 0;
                for (index = 0; index < prnObsnumList_Galileo.Count; index++)
                {
                    if (prnObsnum_Galileo[index] < Staticline.SolveConfig.MinSloveEpoch)
                    {
                        prnDeleteList.Add(prnObsnumList_Galileo[index]);
                    }
                    if (prnObsnum_Galileo[index] > prnObsnumMax)
                    {
                        prn = prnObsnumList_Galileo[index];
                        prnObsnumMax = prnObsnum_Galileo[index];
                        elevationMax = prnElevation_Galileo[index] / prnObsnum_Galileo[index];
                    }
                    else if (prnObsnum_Galileo[index] == prnObsnumMax)
                    {
                        if (prnElevation_Galileo[index] / prnObsnum_Galileo[index] > elevationMax)
                        {
                            prn = prnObsnumList_Galileo[index];
                            elevationMax = prnElevation_Galileo[index] / prnObsnum_Galileo[index];
                        }
                    }
                }
                SolvePeriodList[ind].RefSateGal = prn;

                for (index = SolvePeriodList[ind].StartIndex; index <= SolvePeriodList[ind].EndIndex; index++)
                {
                    if (!SdEpochList[index].prnForSolve.Contains(SolvePeriodList[ind].RefSateGal))
                    {
                        for (si = SdEpochList[index].prnForSolve.Count - 1; si >= 0; si--)
                        {
                            if (Constant.GetSatSys(SdEpochList[index].prnForSolve[si]) == 3)
                            {
                                SdEpochList[index].prnForSolve.RemoveAt(si);
                            }
                        }
                    }

                    for (si = 0; si < prnDeleteList.Count; si++)
                    {
                        prn = prnDeleteList[si];
                        if (SdEpochList[index].prnForSolve.Contains(prn))
                        {
                            SdEpochList[index].prnForSolve.Remove(prn);
                        }
                    }
                }
            }
            // A period whose four references are all -1 stays in SolvePeriodList. It only fails to
            // make the result true.
            bool isContinue = false;
            for(index=0;index< SolvePeriodList.Count ;index ++)
            {
                if (SolvePeriodList[index].RefSate == -1 && SolvePeriodList[index].RefSateGlo == -1 &&
                    SolvePeriodList[index].RefSateCmp == -1 && SolvePeriodList[index].RefSateGal == -1)
                {

                }
                else
                {
                    isContinue = true;
                    break;
                }                
            }
            return isContinue;
        }
        /// <summary>
        /// Sorts prnlist in place by ascending frequency channel, taken from the first GloSatellite
        /// ephemeris whose prn equals the list PRN minus 35. A PRN with no match keeps channel 0.
        /// The bubble sort swaps only on a strictly larger channel, so PRNs with equal channels
        /// keep their order. Example: channels 3, -2, 0 for PRNs a, b, c give the order b, c, a.
        /// </summary>
        private void GetGLORefSat(List<int> prnlist)
        {
            int glonasssatnum = prnlist.Count;
            short[] FreqsCHNL = new short[glonasssatnum];
            int xx, i, j;
            for (xx = 0; xx < glonasssatnum; xx++)
            {
                for (i = 0; i < GloSatellite.EphemerisLists.Count; i++)
                {
                    if (GloSatellite.EphemerisLists[i].prn == prnlist[xx] - 35)
                    {
                        FreqsCHNL[xx] = (short)GloSatellite.EphemerisLists[i].channel;
                        break;
                    }
                }
            }

            for (xx = 0; xx < (glonasssatnum - 1); xx++)
            {
                for (i = 0; i < (glonasssatnum - 1) - xx; i++)
                {
                    if (FreqsCHNL[i] > FreqsCHNL[i + 1])
                    {
                        short temp5 = FreqsCHNL[i]; FreqsCHNL[i] = FreqsCHNL[i + 1]; FreqsCHNL[i + 1] = temp5;
                        int temp6 = prnlist[i];
                        prnlist[i] = prnlist[i + 1];
                        prnlist[i + 1] = temp6;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a combined antenna-height correction for one single difference. Math.Sin works
        /// in radians, so AEle and BEle must be given in radians. If L1coef*b2 + L2coef*b1 is zero,
        /// the double division gives an infinity or NaN.
        /// </summary>
        private double GetSdAntiCorrection(double L1coef, double L2coef, 
            double b1, double b2, double AEle, double BEle)
        {
            double Ra1, Ra2;
            double Rb1, Rb2;
            double Raani1=0, Raani2=0;
            double Rbani1=0, Rbani2=0;

            ObsFileHeader reffileheader = Staticline.RefObsfile.OFileHeader;
            // The first two B_N entries add an up-offset per frequency only when antenna data
            // exists and AntHType is not 4. A single entry is reused for the second frequency, and
            // without data both offsets are 0.
            if (reffileheader.ant.isHaveAntaData && reffileheader.AntHType != 4)
            {
                Raani1 = reffileheader.ant.B_N[0].biasU;
                if (reffileheader.ant.B_N.Length > 1)
                {
                    Raani2 = reffileheader.ant.B_N[1].biasU;
                }
                else
                {
                    Raani2 = Raani1;
                }
            }
            Ra1 = reffileheader.trueAntiHeight + Raani1;
            Ra2 = reffileheader.trueAntiHeight + Raani2;

            
            ObsFileHeader movfileheader = Staticline.MovObsfile.OFileHeader;
            if (movfileheader.ant.isHaveAntaData && movfileheader.AntHType != 4)
            {
                Rbani1 = movfileheader.ant.B_N[0].biasU;
                if (movfileheader.ant.B_N.Length > 1)
                {
                    Rbani2 = movfileheader.ant.B_N[1].biasU;
                }
                else
                {
                    Rbani2 = Rbani1;
                }
            }
            Rb1 = movfileheader.trueAntiHeight + Rbani1;
            Rb2= movfileheader.trueAntiHeight + Rbani2;

            // Each station's height is projected by the sine of its own elevation, and the
            // reference station's value is subtracted from the moving station's value.
            double dA1 = (Rb1 * Math.Sin(BEle) - Ra1 * Math.Sin(AEle));
            double dA2 = (Rb2 * Math.Sin(BEle) - Ra2 * Math.Sin(AEle));//给双频观测量分别加天线改正

            // Weights the two per-frequency differences into one value. If dA1 equals dA2 equals
            // d, the result is exactly d for any coefficients. With L1coef 1 and L2coef 0, the
            // result reduces to dA1.
            double leftcoef = b1 * b2 / (L1coef * b2 + L2coef * b1);
            double dantic = (L1coef / b1 * dA1 + L2coef / b2 * dA2) * leftcoef;

            return dantic;
        }
    }
}
