/*
 * Fixes integer carrier-phase ambiguities from the float solution that
 * Staticline.SolveResultManage stores for a given solve mode, and returns them as a
 * StaticSloveFixedResult with a ratio value. iLambdaSolveAmbiguity splits the float entries into
 * blocks by solve period and runs LAMBDA once per block. The two "Total" methods search all
 * entries together, then repeatedly drop satellites and search again until the ratio passes
 * Staticline.SolveConfig.MinRatio or the list gets too small. iSolveAmbiguity chooses between the
 * LAMBDA and FaraSearch results. In Mode3 every satellite has two unknowns: the combined value in
 * the first half of the state vector and N2 in the second half, and each method keeps that layout
 * wherever it reads or writes values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PostProcess;
using BaseGPSData;
using Algorithm;

namespace StaticBaselineSolve
{
    /// <summary>
    /// 差分法和非差分法根本性不同之处在于 双差法得到浮点解求解模糊度时，是先求模糊度再求坐标；非差分法求解模糊度，先求得浮点解，再求模糊度固定解；
    /// 非差分计算时，没有很好的处理电离层折射问题，基线长度在1km以上时，使用差分方法
    /// 
    /// </summary>
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        #region 求模糊度的解
       


        /// <summary>
        /// Lambda 方法求模糊度浮点解 只在当前求解时候满足最少卫星数的之前时段内进行循环求解，找到最好的固定解，将滑动到最近的一个时段的卫星循环固定解设置进去
        /// </summary>
        /// <param name="SolvModeUsed"></param>
        /// <returns></returns>
        public bool iLambdaSolveAmbiguity(StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            // The out result is assigned before anything can fail, so callers receive an object on
            // every path. On a false return it may hold only the copied entries, with no fixed
            // values written.
            sresult = new StaticSloveFixedResult();
            sresult.SolveMode = SolvModeUsed;
            int nCur, i;
            //new i获取模糊度浮点解
            var PreResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (PreResult == null)
                return false;
            //填充
            for (nCur = 0; nCur < PreResult.AmFloatList.Count; nCur++)
            {
                // Each float entry gets a counterpart in the fixed list with the same PRN and
                // span, so AmFixedList positions match AmFloatList positions. The block ranges
                // built below rely on that match. The fixed values are filled in later, block by
                // block.
                AmresultInfo fixAmresutNcur = new AmresultInfo();
                fixAmresutNcur.Prn = PreResult.AmFloatList[nCur].Prn;
                fixAmresutNcur.StartIndex = PreResult.AmFloatList[nCur].StartIndex;
                fixAmresutNcur.EndIndex = PreResult.AmFloatList[nCur].EndIndex;
                // Times are cloned so the fixed list does not share GPStime objects with the float
                // result.
                fixAmresutNcur.StartGpsTime = (GPSData.GPStime)PreResult.AmFloatList[nCur].StartGpsTime.Clone();
                fixAmresutNcur.EndGpsTime = (GPSData.GPStime)PreResult.AmFloatList[nCur].EndGpsTime.Clone();
                sresult.AmFixedList.Add(fixAmresutNcur);
            }
            //将浮点解依据合适的时间段分块
            List<int[]> sModeAmIndex = new List<int[]>();
            // indexOfPreSolvePeriod holds the period of the previous entry. index is the first
            // entry of the block now being built.
            int indexOfPreSolvePeriod = -1;
            int index = 0;

            for (nCur = 0; nCur < PreResult.AmFloatList.Count; nCur++)
            {
                int iCurSolvePeriod = -1;
                // Linear search for the first solve period that fully contains the entry's start
                // and end indices. If no period contains it, iCurSolvePeriod stays -1.
                for (i = 0; i < SolvePeriodList.Count; i++)
                {

                    if (PreResult.AmFloatList[nCur].StartIndex >= SolvePeriodList[i].StartIndex && PreResult.AmFloatList[nCur].EndIndex <= SolvePeriodList[i].EndIndex)
                    {
                        iCurSolvePeriod = i;
                        break;
                    }

                }
                // A new block starts only when the period index rises above that of a previous
                // entry that was found in a period. Example: entry periods 0,0,1,1,2 give blocks
                // [0,1],[2,3],[4,4]. An entry outside every period (-1), or a drop in the index,
                // stays in the current block.
                if (indexOfPreSolvePeriod != -1 && iCurSolvePeriod > indexOfPreSolvePeriod)
                {
                    int[] aa = new int[2];
                    aa[0] = index;
                    aa[1] = nCur - 1;
                    sModeAmIndex.Add(aa);
                    index = nCur;
                }
                indexOfPreSolvePeriod = iCurSolvePeriod;

            }
            // The last open block is appended here, closing at the final float entry.
            int[] ab = new int[2];
            ab[0] = index;
            ab[1] = PreResult.AmFloatList.Count - 1;
            sModeAmIndex.Add(ab);
            // nAmrelus is the number of float entries. In Mode3 it is also the offset of the N2
            // rows and columns inside DAm.
            int nAmrelus = PreResult.AmFloatList.Count;
            List<double> Ratio = new List<double>();
            // zTrans and zIndex are passed by ref to every block's Solve call, so whatever one
            // call leaves in them goes to the next.
            double[,] zTrans = null;
            int[,] zIndex = null;
            #region 逐个时段求解固定解
            for (nCur = 0; nCur < sModeAmIndex.Count; nCur++)
            {
                int startindex = sModeAmIndex[nCur][0];
                int endindex = sModeAmIndex[nCur][1];
                int nSatNum = endindex - startindex + 1;
                //卫星数
                if (PreResult.SolveMode == StaticSloveMode.Mode3)
                {
                    // In Mode3 each satellite in the block has two unknowns, so the system is
                    // twice the entry count.
                    nSatNum = nSatNum * 2;
                }
                double[] dN = new double[nSatNum];
                double[,] dAm = new double[nSatNum, nSatNum];

                // Mode3 layout: the first half of dN takes NCombinCalued and the second half takes
                // N2Calued, and N2 rows and columns are read from DAm at offset nAmrelus. Example:
                // 5 entries, block 1..3, nSatNum 6: i=4 reads AmFloatList[2].N2Calued, and DAm row
                // 1+4-3+5 = 7.
                for (i = 0; i < nSatNum; i++)
                {
                    if (PreResult.SolveMode == StaticSloveMode.Mode3)
                    {
                        if (i < nSatNum / 2)
                        {
                            dN[i] = PreResult.AmFloatList[startindex + i].NCombinCalued;
                            for (int j = 0; j < nSatNum; j++)
                            {
                                if (j < nSatNum / 2)
                                {
                                    dAm[i, j] = PreResult.DAm[startindex + i, startindex + j];
                                }
                                else
                                {
                                    dAm[i, j] = PreResult.DAm[startindex + i, startindex + j - nSatNum / 2 + nAmrelus];
                                }
                            }
                        }
                        else
                        {
                            dN[i] = PreResult.AmFloatList[startindex + i - nSatNum / 2].N2Calued;
                            for (int j = 0; j < nSatNum; j++)
                            {
                                if (j < nSatNum / 2)
                                {
                                    dAm[i, j] = PreResult.DAm[startindex + i - nSatNum / 2 + nAmrelus, startindex + j];
                                }
                                else
                                {
                                    dAm[i, j] = PreResult.DAm[startindex + i - nSatNum / 2 + nAmrelus, startindex + j - nSatNum / 2 + nAmrelus];
                                }
                            }

                        }
                    }
                    else
                    {
                        // In other modes the block is the square section of DAm on its diagonal,
                        // starting at startindex.
                        dN[i] = PreResult.AmFloatList[startindex + i].NCombinCalued;
                        for (int j = 0; j < nSatNum; j++)
                        {
                            dAm[i, j] = PreResult.DAm[startindex + i, startindex + j];
                        }
                    }

                }

                double[,] pvv = new double[0, 0];
                double[] result = new double[2];
                // Two candidates are requested so that the second-best residual can be divided by
                // the best one.
                int nCandidate = 2;
                double preratio = 0f;
                bool b_mutl_base_lambda = false;
                try
                {
                    LAMBDA.LAMBDA.Solve(dN, dAm, nCandidate, ref pvv, ref result, ref zTrans, ref zIndex);
                }
                catch (Exception ex)
                {
                    // Any exception from LAMBDA ends the whole method with false, including for
                    // blocks that were already fixed.
                    return false;
                }
                // result[0] is the best candidate's value and result[1] the second best. Example:
                // 0.5 and 2.0 give a ratio of 4, and 0.01 and 5 give 500, which is capped at 99. A
                // zero best value makes the method fail.
                if (result[0] != 0)
                {
                    preratio = result[1] / result[0];
                    if (preratio > 99)
                    {
                        preratio = 99;
                    }
                }
                else
                {
                    preratio = 0f;
                    return false;
                }


                #region 存储固定后模糊度解
                // Ratios are stored in block order, so Ratio[i] always belongs to sModeAmIndex[i].
                Ratio.Add(preratio);
                // Column 0 of pvv, the best candidate, is written back into the fixed entries of
                // this block, split into the combined and N2 halves in Mode3.
                for (i = 0; i < nSatNum; i++)
                {
                    if (sresult.SolveMode == StaticSloveMode.Mode3)
                    {
                        if (i < nSatNum / 2)
                        {
                            sresult.AmFixedList[startindex + i].NCombinCalued = pvv[i, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[startindex + i - nSatNum / 2].N2Calued = pvv[i, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[startindex + i].NCombinCalued = pvv[i, 0];
                    }
                }
                #endregion


            }
            #endregion
            //判断比例因子是否够大（是否满足要求）
            List<int> removeindex = new List<int>();
            // Collects, in ascending order, the blocks whose ratio is below MinRatio.
            for (i = 0; i < Ratio.Count; i++)
            {
                if (Ratio[i] < Staticline.SolveConfig.MinRatio)
                {
                    removeindex.Add(i);
                }
            }
            // Blocks are dropped only if at least one block passes. If every block fails, all
            // entries are kept and the reported ratio is the lowest one.
            if (removeindex.Count < Ratio.Count)
            {
                // Blocks are removed from the last one backwards so that earlier block ranges
                // still point at the right positions in AmFixedList. Inside a block, entries are
                // removed from the end down for the same reason.
                for (i = removeindex.Count - 1; i >= 0; i--)
                {
                    int curStaticIndexIvalid = removeindex[i];
                    int StaticIndex = sModeAmIndex[curStaticIndexIvalid][0];
                    int EndIndex = sModeAmIndex[curStaticIndexIvalid][1];
                    var start = EndIndex;
                    for (; start >= StaticIndex; start--)
                    {
                        sresult.AmFixedList.RemoveAt(start);
                    }
                    Ratio.RemoveAt(curStaticIndexIvalid);
                }
            }
            // The start value of 100 is above the cap of 99, so any stored ratio replaces it.
            // Example: kept ratios 4 and 2.5 give a reported ratio of 2.5.
            double calratio = 100;
            for (i = 0; i < Ratio.Count; i++)
            {
                if (Ratio[i] < calratio)
                {
                    calratio = Ratio[i];
                }
            }
            sresult.Ratio = calratio;
            return true;
        }

        #region 混合求模糊度解
        public bool iSolveAmbiguity(bool isQuickMode, StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            if (isQuickMode)
            {
                // Quick mode tries the LAMBDA search over all entries first.
                bool blamb = iLambdaSolveAmbiguityTotal(SolvModeUsed, out sresult);
                if (!blamb)
                {
                    // If LAMBDA fails, the FaraSearch outcome is returned unchanged, including its
                    // failure.
                    return iFaraAmbiguityTotal(SolvModeUsed, out sresult);
                }
                else
                {
                    // LAMBDA worked but its ratio is below MinRatio, so FaraSearch is tried as
                    // another option.
                    if (sresult.Ratio < Staticline.SolveConfig.MinRatio)
                    {
                        StaticSloveFixedResult sresult1;
                        bool bfara = iFaraAmbiguityTotal(SolvModeUsed, out sresult1);
                        if (!bfara)
                        {
                            // If FaraSearch fails, the LAMBDA result already in sresult is kept
                            // and the call still returns true.
                            return true;
                        }
                        else
                        {
                            // LAMBDA is kept only when FaraSearch's ratio is strictly lower. On a
                            // tie, for example 2.1 against 2.1, the FaraSearch result wins.
                            if (sresult1.Ratio < sresult.Ratio)
                            {
                                return true;
                            }
                            else
                            {
                                sresult = sresult1;
                                return true;
                            }
                        }

                    }
                    else
                        return true;

                }
            }
            else
            {
                // Without quick mode only LAMBDA is used, with no fallback.
                return iLambdaSolveAmbiguityTotal(SolvModeUsed, out sresult);
            }
        }
        #endregion

        /// <summary>
        /// Lambda 方法求模糊度浮点解 采用的数据为所有有效时段，通过反复固定逐步剔除跳动较大卫星，得到满足较大比率因子的模糊度固定解
        /// </summary>
        /// <param name="SolvModeUsed"></param>
        /// <returns></returns>
        public bool iLambdaSolveAmbiguityTotal(StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            // The out result is assigned before any early return.
            sresult = new StaticSloveFixedResult();
            int i;
            //new i获取模糊度浮点解
            var PreResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (PreResult == null)
                return false;
            //填充双差浮点解数据:fama是前一个历元a卫星浮点解数据;
            double[,] pvv = new double[0, 0];
            double[] result = new double[2];
            int nCandidate = 0;
            double preratio = 0;
            // AMList is a new list holding the same entries, so removing satellites from it leaves
            // the float result's list untouched. The entries themselves are never written; the
            // output is built from new objects.
            List<AmresultInfo> AMList = new List<AmresultInfo>(PreResult.AmFloatList);

            // dAm is shrunk in step with AMList, so its size always sets the current system size.
            Matrix dAm = new Matrix(PreResult.DAm);
            // Satellites are removed only while more than this many remain. Example: 20 entries
            // give 10, and 8 entries give 6 because of the floor.
            int nStatePool = Math.Max(PreResult.AmFloatList.Count / 2, 6);

            // OkFlag counts failed passes. While it is 0 the loop condition lets the first pass
            // run whatever the list size.
            int OkFlag = 0;
            double[,] OKpvv = new double[0, 0];
            double OKpreratio = 0f;

            List<AmresultInfo> OKstate = new List<AmresultInfo>();
            while (OkFlag == 0 || AMList.Count > nStatePool)
            {

                #region 获取每个历元上双差浮点解，并进行lambda算法计算求解
                //双差浮点解初始化参数
                int nSatNum = dAm.Rows;
                // dN is rebuilt from the current AMList each pass. In Mode3, dAm has twice
                // AMList.Count rows, with the combined half first and the N2 half second.
                double[] dN = new double[nSatNum];
                double[,] Dam = new double[nSatNum, nSatNum];
                for (i = 0; i < nSatNum; i++)
                {
                    if (SolvModeUsed == StaticSloveMode.Mode3)
                    {
                        if (i < nSatNum / 2)
                        {
                            dN[i] = AMList[i].NCombinCalued;
                        }
                        else
                        {
                            dN[i] = AMList[i - nSatNum / 2].N2Calued;
                        }
                    }
                    else
                    {
                        dN[i] = AMList[i].NCombinCalued;
                    }
                    for (int j = 0; j < nSatNum; j++)
                    {
                        Dam[i, j] = dAm[i, j];
                    }
                }
                nCandidate = 2;


                // Sums the absolute values of the float ambiguities and the covariance. A sum
                // below 0.001 means there is nothing to search.
                double sumValue = 0;
                for (int iValue = 0; iValue < nSatNum; iValue++)
                {
                    sumValue = sumValue + Math.Abs(dN[iValue]);
                }
                for (int iValue = 0; iValue < nSatNum; iValue++)
                {
                    for (int jValue = 0; jValue < nSatNum; jValue++)
                    {
                        sumValue = sumValue + Math.Abs(dAm[iValue, jValue]);
                    }
                }

                if (sumValue < 0.001)
                {
                    // In the zero case the float values are used as the fixed ones, the second
                    // candidate is float+1, and result {0.1, 100} gives a ratio of 1000, capped at
                    // 99.
                    pvv = new double[nSatNum, 2];

                    for (int iValue = 0; iValue < nSatNum; iValue++)
                    {
                        pvv[iValue, 0] = dN[iValue];
                        pvv[iValue, 1] = dN[iValue] + 1;
                    }
                    result = new double[] { 0.1, 100 };
                }
                else
                {
                    try
                    {
                        LAMBDA.LAMBDA.Solve(dN, Dam, nCandidate, ref pvv, ref result);
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }

                // Same ratio rule as the per-block method: second best divided by best, capped at
                // 99, and false if the best value is zero.
                if (result[0] != 0)
                {
                    preratio = result[1] / result[0];
                    if (preratio > 99)
                    {
                        preratio = 99;
                    }
                }
                else
                {
                    preratio = 0f;
                    return false;
                }
                #endregion

                /*固定成功*/
                if (preratio > Staticline.SolveConfig.MinRatio)
                {
                    // Only a ratio strictly greater than MinRatio counts as fixed. A ratio equal
                    // to MinRatio goes on to elimination.
                    break;
                }
                // With AutoProcessMode 0 there is no elimination. OkFlag stays 0, so this single
                // pass is returned even if its ratio is low.
                if (Staticline.SolveConfig.AutoProcessMode == 0)
                {
                    break;
                }
                /*固定失败*/
                if (OkFlag == 0)
                {
                    //保存上一次固定结果
                    OKpvv = (double[,])pvv.Clone();
                    // The snapshot is taken only on the first failed pass, which uses the full
                    // satellite set. Later failed passes never replace it.
                    OKpreratio = preratio;
                    OKstate = new List<AmresultInfo>(AMList);
                }

                #region 多次循环条件下非标准固定解条件下找最优解
                OkFlag++;
                double maxDelta = 0;
                int normalCheckIndex = -1;
                List<int> n1state = new List<int>();
                // Finds the largest gap between a float value and its best fixed value, and where
                // it occurs.
                for (i = 0; i < nSatNum; i++)
                {
                    if (Math.Abs(dN[i] - pvv[i, 0]) > maxDelta)
                    {
                        maxDelta = Math.Abs(dN[i] - pvv[i, 0]);
                        normalCheckIndex = i;
                    }
                }
                // Marks every unknown whose gap is more than 0.35. In Mode3 a second-half index is
                // mapped back to its satellite (nSatNum 8, index 6 → 2), and duplicates are
                // skipped so each satellite is listed once.
                for (i = 0; i < nSatNum; i++)
                {
                    if (Math.Abs(dN[i] - pvv[i, 0]) > 0.35)
                    {
                        normalCheckIndex = i;
                        if (SolvModeUsed == StaticSloveMode.Mode3)
                        {
                            if (normalCheckIndex < nSatNum / 2)
                            {
                            }
                            else
                            {
                                normalCheckIndex -= nSatNum / 2;
                            }
                            if (!n1state.Contains(normalCheckIndex))
                                n1state.Add(normalCheckIndex);
                        }
                        else
                        {
                            if (!n1state.Contains(normalCheckIndex))
                                n1state.Add(normalCheckIndex);
                        }
                    }
                }
                #endregion
                {
                    // A gap above 2.35 adds the held index. Otherwise every unknown whose best and
                    // second-best candidates differ is marked, scanning from the end.
                    if (maxDelta > 2.35)
                    {
                        if (SolvModeUsed == StaticSloveMode.Mode3)
                        {
                            if (normalCheckIndex < nSatNum / 2)
                            {
                            }
                            else
                            {
                                normalCheckIndex -= nSatNum / 2;
                            }
                            if (!n1state.Contains(normalCheckIndex))
                                n1state.Add(normalCheckIndex);
                        }
                        else
                        {
                            if (!n1state.Contains(normalCheckIndex))
                                n1state.Add(normalCheckIndex);
                        }

                    }
                    else
                    {
                        for (i = nSatNum - 1; i >= 0; i--)
                        {
                            if (pvv[i, 0] != pvv[i, 1])
                            {
                                normalCheckIndex = i;
                                if (SolvModeUsed == StaticSloveMode.Mode3)
                                {
                                    if (normalCheckIndex < nSatNum / 2)
                                    {
                                    }
                                    else
                                    {
                                        normalCheckIndex -= nSatNum / 2;
                                    }
                                    if (!n1state.Contains(normalCheckIndex))
                                        n1state.Add(normalCheckIndex);
                                }
                                else
                                {
                                    if (!n1state.Contains(normalCheckIndex))
                                        n1state.Add(normalCheckIndex);
                                }
                            }
                        }
                    }
                }
                // The marked satellites are sorted and removed from the highest index down, so
                // positions still waiting to be removed do not shift.
                n1state.Sort();
                int mm;
                for (mm = n1state.Count - 1; mm >= 0; mm--)
                {
                    normalCheckIndex = n1state[mm];
                    if (SolvModeUsed == StaticSloveMode.Mode3)
                    {
                        // In Mode3 a satellite is one AMList entry but two rows and columns of
                        // dAm. The N2 position is taken first, worked out from the current Rows
                        // (Rows 8, satellite 2 → 6, then 2), so the lower combined position still
                        // points at the same row.
                        AMList.RemoveAt(normalCheckIndex);
                        dAm = dAm.Submatrix(normalCheckIndex + (dAm.Rows / 2), normalCheckIndex + (dAm.Rows / 2));
                        dAm = dAm.Submatrix(normalCheckIndex, normalCheckIndex);
                    }
                    else
                    {
                        AMList.RemoveAt(normalCheckIndex);
                        dAm = dAm.Submatrix(normalCheckIndex, normalCheckIndex);
                    }
                }
                // Nothing was marked, so another pass would give the same answer and the loop
                // stops. The loop also ends once AMList is no larger than nStatePool.
                if (n1state.Count == 0)
                {
                    break;
                }
            }
            //如果当前最后一次求解失败，双差浮点解中包含所有卫星索引sates为空（超出搜索次数或者卫星数经过查找后变为4个或者4以下）
            if (preratio <= Staticline.SolveConfig.MinRatio && OkFlag > 0)
            {
                #region 返回最后一次解后状态
                // The last pass failed after at least one failed pass, so the result of the first
                // failed pass on the full set is returned. Example: MinRatio 3 and passes giving
                // 2.0 then 2.5 return the 2.0 result with all satellites.
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;

                for (i = 0; i < OKstate.Count; i++)
                {
                    AmresultInfo info = new AmresultInfo();
                    info.Prn = OKstate[i].Prn;
                    info.StartIndex = OKstate[i].StartIndex;
                    info.EndIndex = OKstate[i].EndIndex;
                    // Times are cloned, as in the per-block method, so the result shares no
                    // GPStime objects with the float entries.
                    info.StartGpsTime = (GPSData.GPStime)OKstate[i].StartGpsTime.Clone();
                    info.EndGpsTime = (GPSData.GPStime)OKstate[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(info);
                }

                sresult.Ratio = OKpreratio;
                // OKpvv has one row per unknown. In Mode3 its second half is written to N2Calued
                // of the matching satellite.
                int ipreNums = OKpvv.GetLength(0);
                for (int j = 0; j < ipreNums; j++)
                {
                    if (sresult.SolveMode == StaticSloveMode.Mode3)
                    {
                        if (j < ipreNums / 2)
                        {
                            sresult.AmFixedList[j].NCombinCalued = OKpvv[j, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[j - ipreNums / 2].N2Calued = OKpvv[j, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[j].NCombinCalued = OKpvv[j, 0];
                    }
                }
                #endregion
            }
            else
            {
                #region 返回最后一次解状态
                // Reached when the last pass succeeded, or when no failed pass was counted, as
                // with AutoProcessMode 0. The last AMList and pvv are returned as they are.
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;

                for (i = 0; i < AMList.Count; i++)
                {
                    AmresultInfo info = new AmresultInfo();
                    info.Prn = AMList[i].Prn;
                    info.StartIndex = AMList[i].StartIndex;
                    info.EndIndex = AMList[i].EndIndex;
                    info.StartGpsTime = (GPSData.GPStime)AMList[i].StartGpsTime.Clone();
                    info.EndGpsTime = (GPSData.GPStime)AMList[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(info);
                }
                sresult.Ratio = preratio;
                // pvv rows match the last AMList in the same combined/N2 layout, so index j maps
                // straight onto AmFixedList.
                int ipreNums = pvv.GetLength(0);
                for (int j = 0; j < ipreNums; j++)
                {
                    if (sresult.SolveMode == StaticSloveMode.Mode3)
                    {
                        if (j < ipreNums / 2)
                        {
                            sresult.AmFixedList[j].NCombinCalued = pvv[j, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[j - ipreNums / 2].N2Calued = pvv[j, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[j].NCombinCalued = pvv[j, 0];
                    }
                }
                #endregion
            }
            return true;
        }






        /// <summary>
        /// FaraSearch 方法求模糊度固定解，采用所有有效时段，通过反复固定逐步剔除跳动较大卫星
        /// </summary>
        /// <param name="SolvModeUsed"></param>
        /// <returns></returns>
        public bool iFaraAmbiguityTotal(StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            // The out result is assigned before any early return.
            sresult = new StaticSloveFixedResult();
            int i;
            //new i获取模糊度浮点解
            var PreResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (PreResult == null)
                return false;
            //填充双差浮点解数据:fama是前一个历元a卫星浮点解数据;
            double[,] pvv = new double[0, 0];
            double[] result = new double[2];
            int nCandidate = 0;
            double preratio = 0;
            List<AmresultInfo> AMList = new List<AmresultInfo>(PreResult.AmFloatList);

            Matrix dAm = new Matrix(PreResult.DAm);
            // Unlike the LAMBDA version there is no floor here. Example: 12 entries give 6. An
            // empty float list skips the loop and returns true with an empty result and a ratio of
            // 0.
            int nStatePool = PreResult.AmFloatList.Count / 2;

            int OkFlag = 0;
            double[,] OKpvv = new double[0, 0];
            double OKpreratio = 0f;

            List<AmresultInfo> OKstate = new List<AmresultInfo>();
            // The loop runs only while more than nStatePool entries remain. It has no forced first
            // pass, but any non-empty list passes the test at first.
            while (AMList.Count > nStatePool)
            {

                #region 获取每个历元上双差浮点解，并进行lambda算法计算求解
                //双差浮点解初始化参数
                int nSatNum = dAm.Rows;
                double[] dN = new double[nSatNum];
                double[,] Dam = new double[nSatNum, nSatNum];
                for (i = 0; i < nSatNum; i++)
                {
                    if (SolvModeUsed == StaticSloveMode.Mode3)
                    {
                        if (i < nSatNum / 2)
                        {
                            dN[i] = AMList[i].NCombinCalued;
                        }
                        else
                        {
                            dN[i] = AMList[i - nSatNum / 2].N2Calued;
                        }
                    }
                    else
                    {
                        dN[i] = AMList[i].NCombinCalued;
                    }
                    for (int j = 0; j < nSatNum; j++)
                    {
                        Dam[i, j] = dAm[i, j];
                    }
                }
                nCandidate = 2;


                double sumValue = 0;
                for (int iValue = 0; iValue < nSatNum; iValue++)
                {
                    sumValue = sumValue + Math.Abs(dN[iValue]);
                }
                for (int iValue = 0; iValue < nSatNum; iValue++)
                {
                    for (int jValue = 0; jValue < nSatNum; jValue++)
                    {
                        sumValue = sumValue + Math.Abs(dAm[iValue, jValue]);
                    }
                }

                if (sumValue < 0.001)
                {
                    pvv = new double[nSatNum, 2];

                    for (int iValue = 0; iValue < nSatNum; iValue++)
                    {
                        pvv[iValue, 0] = dN[iValue];
                        pvv[iValue, 1] = dN[iValue] + 1;
                    }
                    result = new double[] { 0.1, 100 };
                }
                else
                {
                    List<Matrix> lenorm = null;
                    List<int[]> sgptime = null;
                    List<double[]> sNormTemp = null;
                    List<Matrix> dground = null;
                    // The float solution's nFree value is handed to FaraSearch as it is.
                    int nFreeUsed = PreResult.nFree;
                    try
                    {
                        //将Ad矩阵计算为长基线矩阵 采用投影的办法
                        iGetFixSolveLL(SolvModeUsed, AMList, out lenorm, out sgptime, out sNormTemp, out dground);
                        //计算新的模糊度值，模糊度求解包括两种方法，一种是对原始模糊度进行搜索，另一种通过模糊度LOOP运算得出模糊度值
                        bool b_mutl_base_LambdaStorf = false;
                        // The flag depends on the class's SolvModeSelected, not on the
                        // SolvModeUsed argument that decides the dN layout.
                        if (SolvModeSelected == StaticSloveMode.Mode3)
                        {
                            b_mutl_base_LambdaStorf = true;
                        }
                        // FaraSearch also gets the matrices that iGetFixSolveLL built from the
                        // current AMList. Its pvv and result are read below in the same way as
                        // LAMBDA's.
                        FaraSearch.Solve(dN, Dam, nFreeUsed, lenorm, sgptime, sNormTemp, dground, b_mutl_base_LambdaStorf, ref pvv, ref result);

                    }
                    catch (Exception ex)
                    {
                        // An exception from building the matrices or from the search ends the
                        // method with false.
                        return false;
                    }
                }

                // Ratio of second best to best, capped at 99; a zero best value returns false.
                if (result[0] != 0)
                {
                    preratio = result[1] / result[0];
                    if (preratio > 99)
                    {
                        preratio = 99;
                    }
                }
                else
                {
                    preratio = 0f;
                    return false;
                }
                #endregion

                /*固定成功*/
                if (preratio > Staticline.SolveConfig.MinRatio)
                {
                    // Success needs a ratio strictly above MinRatio.
                    break;
                }
                // AutoProcessMode 0 allows a single pass with no elimination.
                if (Staticline.SolveConfig.AutoProcessMode == 0)
                {
                    break;
                }
                /*固定失败*/
                if (OkFlag == 0)
                {
                    //保存上一次固定结果
                    OKpvv = (double[,])pvv.Clone();
                    // As in the LAMBDA version, only the first failed pass, on the full set, is
                    // saved as the fallback.
                    OKpreratio = preratio;
                    OKstate = new List<AmresultInfo>(AMList);
                }

                #region 多次循环条件下非标准固定解条件下找最优解
                OkFlag++;
                double maxDelta = 0;
                int normalCheckIndex = -1;
                List<int> n1state = new List<int>();
                // Finds the largest gap between a float value and its best fixed value, and its
                // index.
                for (i = 0; i < nSatNum; i++)
                {
                    if (Math.Abs(dN[i] - pvv[i, 0]) > maxDelta)
                    {
                        maxDelta = Math.Abs(dN[i] - pvv[i, 0]);
                        normalCheckIndex = i;
                    }
                }
                // There is no 0.35 rule here. A gap above 2.35 removes only that one satellite;
                // otherwise every unknown whose two candidates differ is marked, mapped back to
                // its satellite in Mode3.
                if (maxDelta > 2.35)
                {
                    if (SolvModeUsed == StaticSloveMode.Mode3)
                    {
                        if (normalCheckIndex < nSatNum / 2)
                        {
                        }
                        else
                        {
                            normalCheckIndex -= nSatNum / 2;
                        }
                        if (!n1state.Contains(normalCheckIndex))
                            n1state.Add(normalCheckIndex);
                    }
                    else
                    {
                        if (!n1state.Contains(normalCheckIndex))
                            n1state.Add(normalCheckIndex);
                    }
                }
                else
                {
                    for (i = nSatNum - 1; i >= 0; i--)
                    {
                        if (pvv[i, 0] != pvv[i, 1])
                        {
                            normalCheckIndex = i;
                            if (SolvModeUsed == StaticSloveMode.Mode3)
                            {
                                if (normalCheckIndex < nSatNum / 2)
                                {
                                }
                                else
                                {
                                    normalCheckIndex -= nSatNum / 2;
                                }
                                if (!n1state.Contains(normalCheckIndex))
                                    n1state.Add(normalCheckIndex);
                            }
                            else
                            {
                                if (!n1state.Contains(normalCheckIndex))
                                    n1state.Add(normalCheckIndex);
                            }
                        }
                    }
                }
                #endregion
                // Removal runs from the highest index down so that remaining positions stay valid.
                n1state.Sort();
                int mm;
                for (mm = n1state.Count - 1; mm >= 0; mm--)
                {
                    normalCheckIndex = n1state[mm];
                    if (SolvModeUsed == StaticSloveMode.Mode3)
                    {
                        // N2 row and column first, then the combined one, so the lower index is
                        // unaffected.
                        AMList.RemoveAt(normalCheckIndex);
                        dAm = dAm.Submatrix(normalCheckIndex + (dAm.Rows / 2), normalCheckIndex + (dAm.Rows / 2));
                        dAm = dAm.Submatrix(normalCheckIndex, normalCheckIndex);
                    }
                    else
                    {
                        AMList.RemoveAt(normalCheckIndex);
                        dAm = dAm.Submatrix(normalCheckIndex, normalCheckIndex);
                    }
                }
                // With nothing marked, the search has settled and the loop ends.
                if (n1state.Count == 0)
                {
                    break;
                }
            }
            //如果当前最后一次求解失败，双差浮点解中包含所有卫星索引sates为空（超出搜索次数或者卫星数经过查找后变为4个或者4以下）
            if (preratio <= Staticline.SolveConfig.MinRatio && OkFlag > 0)
            {
                #region 返回最后一次解后状态
                // Fallback to the first failed pass when the last pass also failed.
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;

                for (i = 0; i < OKstate.Count; i++)
                {
                    AmresultInfo info = new AmresultInfo();
                    info.Prn = OKstate[i].Prn;
                    info.StartIndex = OKstate[i].StartIndex;
                    info.EndIndex = OKstate[i].EndIndex;
                    info.StartGpsTime = (GPSData.GPStime)OKstate[i].StartGpsTime.Clone();
                    info.EndGpsTime = (GPSData.GPStime)OKstate[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(info);
                }

                sresult.Ratio = OKpreratio;
                int ipreNums = OKpvv.GetLength(0);
                for (int j = 0; j < ipreNums; j++)
                {
                    if (sresult.SolveMode == StaticSloveMode.Mode3)
                    {
                        if (j < ipreNums / 2)
                        {
                            sresult.AmFixedList[j].NCombinCalued = OKpvv[j, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[j - ipreNums / 2].N2Calued = OKpvv[j, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[j].NCombinCalued = OKpvv[j, 0];
                    }
                }
                #endregion
            }
            else
            {
                #region 返回最后一次解状态
                // Returns the last pass's satellites and fixed values with its own ratio.
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;

                for (i = 0; i < AMList.Count; i++)
                {
                    AmresultInfo info = new AmresultInfo();
                    info.Prn = AMList[i].Prn;
                    info.StartIndex = AMList[i].StartIndex;
                    info.EndIndex = AMList[i].EndIndex;
                    info.StartGpsTime = (GPSData.GPStime)AMList[i].StartGpsTime.Clone();
                    info.EndGpsTime = (GPSData.GPStime)AMList[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(info);
                }
                sresult.Ratio = preratio;
                int ipreNums = pvv.GetLength(0);
                for (int j = 0; j < ipreNums; j++)
                {
                    if (sresult.SolveMode == StaticSloveMode.Mode3)
                    {
                        if (j < ipreNums / 2)
                        {
                            sresult.AmFixedList[j].NCombinCalued = pvv[j, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[j - ipreNums / 2].N2Calued = pvv[j, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[j].NCombinCalued = pvv[j, 0];
                    }
                }
                #endregion
            }
            return true;
        }

        #endregion





    }
}
