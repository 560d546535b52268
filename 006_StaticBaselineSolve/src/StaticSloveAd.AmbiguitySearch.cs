/*
 * Fixes the float carrier-phase ambiguities held by Staticline.SolveResultManage to integers and
 * packs them into a StaticSloveFixedResult whose Ratio is the second-best over best ratio of
 * outratio, capped at 99. iSolveAmbiguity is the entry point: it runs the whole-set LAMBDA search
 * and, in quick mode, falls back to or compares against the FaraSearch variant. The two whole-set
 * searches share one loop: search, and if the ratio is too low, drop suspect ambiguities and
 * search again, keeping the first search as a fallback. iLambdaSolveAmbiguity instead splits the
 * ambiguities into groups by SolvePeriodList and fixes each group on its own. In IonFree mode
 * every vector holds the NCombinCalued values first and the N2Calued values second, so an index i
 * in the second half refers to satellite i - n/2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PostProcess;
using Algorithm;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        /// <summary>
        /// Fixes each solve-period group separately and returns false if there is no float result,
        /// LAMBDA throws, or any group's best candidate has a zero outratio[0]. Groups whose ratio
        /// is below MinRatio are then removed from AmFixedList, unless every group failed. The
        /// overall Ratio is the smallest ratio that remains.
        /// </summary>
        public bool iLambdaSolveAmbiguity(StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            sresult = new StaticSloveFixedResult();
            sresult.SolveMode = SolvModeUsed;

            int i, j;

            StaticSloveFloatResult FloatResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (FloatResult == null) { return false; }

            // Only Prn, the index range and cloned times are copied here. The fixed values are
            // written per group further down, so entries in a group that is never reached keep
            // their default values.
            for (i = 0; i < FloatResult.AmFloatList.Count; i++)
            {
                AmresultInfo amresultInfo = new AmresultInfo();
                amresultInfo.Prn = FloatResult.AmFloatList[i].Prn;
                amresultInfo.StartIndex = FloatResult.AmFloatList[i].StartIndex;
                amresultInfo.EndIndex = FloatResult.AmFloatList[i].EndIndex;
                amresultInfo.StartGpsTime = FloatResult.AmFloatList[i].StartGpsTime.Clone();
                amresultInfo.EndGpsTime = FloatResult.AmFloatList[i].EndGpsTime.Clone();
                sresult.AmFixedList.Add(amresultInfo);
            }


            //解算分段首尾索引
            List<int[]> PeriodIndex = new List<int[]>();
            // Splits AmFloatList into runs of consecutive entries that fall in the same solve
            // period. Each run is stored as an inclusive [first, last] index pair.
            int OldPeriod = -1;
            int PeriodStartIndex = 0;
            for (i = 0; i < FloatResult.AmFloatList.Count; i++)
            {
                int nowPeriod = -1;
                // The first period whose index range fully contains the ambiguity's range wins. If
                // none contains it, nowPeriod stays -1.
                for (j = 0; j < SolvePeriodList.Count; j++)
                {
                    if ((FloatResult.AmFloatList[i].StartIndex >= SolvePeriodList[j].StartIndex)
                        && (FloatResult.AmFloatList[i].EndIndex <= SolvePeriodList[j].EndIndex))
                    {
                        nowPeriod = j;
                        break;
                    }
                }
                // A new run starts only when the period number increases. A -1 (no period), an
                // equal or a lower number keeps the current run, so the list must be in period
                // order for the split to follow the periods.
                if ((OldPeriod != -1) && (nowPeriod > OldPeriod))
                {
                    int[] indexend = new int[2];
                    indexend[0] = PeriodStartIndex;
                    indexend[1] = i - 1;
                    PeriodIndex.Add(indexend);
                    PeriodStartIndex = i;
                }
                OldPeriod = nowPeriod;
            }
            // The last run is closed here, so PeriodIndex always has at least one pair, even when
            // AmFloatList is empty.
            int[] index = new int[2];
            index[0] = PeriodStartIndex;
            index[1] = FloatResult.AmFloatList.Count - 1;
            PeriodIndex.Add(index);
            // In IonFree mode DAm holds all NCombinCalued rows first and all N2Calued rows from
            // offset nsat, so the second block of any group is found by adding nsat.
            int nsat = FloatResult.AmFloatList.Count;
            List<double> Ratio = new List<double>();
            // s and p are passed by ref to every LAMBDA call, so each group's call receives
            // whatever the previous group's call left in them.
            double[,] s = null;
            int[,] p = null;
            //逐段解算
            for (int k = 0; k < PeriodIndex.Count; k++)
            {
                int StA = PeriodIndex[k][0];
                int StB = PeriodIndex[k][1];
                // IonFree doubles the unknowns per group. For example, a group of 3 satellites
                // gives n = 6: three combined values followed by three N2 values.
                int n = StB - StA + 1;
                if (FloatResult.SolveMode == StaticSloveMode.IonFree)
                {
                    n = n * 2;
                }

                double[] inta = new double[n];
                double[,] Qinta = new double[n, n];
                for (i = 0; i < n; i++)
                {
                    if (FloatResult.SolveMode == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            inta[i] = FloatResult.AmFloatList[StA + i].NCombinCalued;
                            for (j = 0; j < n; j++)
                            {
                                if (j < n / 2)
                                {
                                    Qinta[i, j] = FloatResult.DAm[StA + i, StA + j];
                                }
                                else
                                {
                                    // Worked example: nsat = 10, StA = 3, n = 6, j = 4 gives
                                    // column 3 + 4 - 3 + 10 = 14, which is the N2 block entry of
                                    // satellite 4.
                                    Qinta[i, j] = FloatResult.DAm[StA + i, StA + j - n / 2 + nsat];
                                }
                            }
                        }
                        else
                        {
                            // Rows in the second half map back to satellite StA + i - n/2. For i =
                            // 4 with StA = 3 and n = 6, that is satellite 4.
                            inta[i] = FloatResult.AmFloatList[StA + i - n / 2].N2Calued;
                            for (j = 0; j < n; j++)
                            {
                                if (j < n / 2)
                                {
                                    Qinta[i, j] = FloatResult.DAm[StA + i - n / 2 + nsat, StA + j];
                                }
                                else
                                {
                                    Qinta[i, j] = FloatResult.DAm[StA + i - n / 2 + nsat, StA + j - n / 2 + nsat];
                                }
                            }
                        }

                    }
                    else
                    {
                        inta[i] = FloatResult.AmFloatList[StA + i].NCombinCalued;

                        for (j = 0; j < n; j++)
                        {
                            Qinta[i, j] = FloatResult.DAm[StA + i, StA + j];
                        }
                    }
                }

                double[,] outa = new double[0, 0];
                double[] outratio = new double[2];

                int ncand = 2; double fratio = 0.0; bool isex = false;
                try
                {
                    // Two candidates are requested. Column 0 of outa is taken as the fixed
                    // solution, and outratio[1] / outratio[0] serves as the validation ratio.
                    LAMBDA.LAMBDA.Solve(inta, Qinta, ncand, ref outa, ref outratio, ref s, ref p);
                }
                catch (Exception ex)
                {
                    return false;
                }



                // A zero first value makes the ratio undefined, so the whole method fails rather
                // than dividing by zero. Ratios above 99 are clamped to 99, so the minimum search
                // below, which starts at 100, always picks a real ratio.
                if (outratio[0]!=0)
                {
                    fratio = outratio[1] / outratio[0];
                    if (fratio>99)
                    {
                        fratio = 99;
                    }
                }
                else
                {
                    fratio = 0;
                    return false;
                }

                Ratio.Add(fratio);
                // Writes column 0 back into the pre-built entries. In IonFree, outa row i >= n/2
                // goes to the N2Calued of satellite StA + i - n/2.
                for (i = 0; i < n; i++)
                {
                    if (sresult.SolveMode == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            sresult.AmFixedList[StA + i].NCombinCalued = outa[i, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[StA + i - n / 2].N2Calued = outa[i, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[StA + i].NCombinCalued = outa[i, 0];
                    }
                }

            }

            // Collects, in ascending order, the groups whose ratio is below the configured
            // minimum.
            List<int> DelPeriodIndex = new List<int>();
            for (i = 0; i < Ratio.Count; i++)
            {
                if (Ratio[i] < Staticline.SolveConfig.MinRatio)
                {
                    DelPeriodIndex.Add(i);
                }
            }
            // If every group failed, nothing is removed, and all groups stay with the lowest ratio
            // reported.
            if (DelPeriodIndex.Count < Ratio.Count)
            {
                // Groups are removed from the highest index down so that the PeriodIndex ranges of
                // earlier groups still point at the same AmFixedList entries. Within a group,
                // entries are removed from the end backwards for the same reason.
                for (i = DelPeriodIndex.Count - 1; i >= 0; i--)
                {
                    int DelIndex = DelPeriodIndex[i];
                    int StartIndex = PeriodIndex[DelIndex][0];
                    int EndIndex = PeriodIndex[DelIndex][1];
                    for (j = EndIndex; j >= StartIndex; j--)
                    {
                        sresult.AmFixedList.RemoveAt(j);
                    }
                    Ratio.RemoveAt(DelIndex);
                }
            }

            // With ratios capped at 99, the 100 start value survives only when Ratio is empty,
            // which cannot happen after at least one group was solved.
            double minRatio = 100;
            for (i = 0; i < Ratio.Count; i++)
            {
                if (Ratio[i] < minRatio)
                {
                    minRatio = Ratio[i];
                }
            }
            sresult.Ratio = minRatio;
            


            return true;
        }
        /// <summary>
        /// 模糊度的快速模式浮点解
        /// </summary>
        /// <param name="isQuickMode"></param>
        /// <param name="SolvModeUsed"></param>
        /// <param name="sresult"></param>
        /// <returns></returns>
        public bool iSolveAmbiguity(bool isQuickMode, StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            // In quick mode a failed LAMBDA fix falls back to the FaraSearch fix. A LAMBDA fix
            // below MinRatio is compared with the FaraSearch fix, and the higher ratio wins, with
            // ties going to FaraSearch. Outside quick mode only the whole-set LAMBDA fix is used.
            if (isQuickMode)
            {
                bool flagi = iLambdaSolveAmbiguityTotal(SolvModeUsed, out sresult);
                if (flagi == false)
                {
                    //快速模式lamda固定解求不出来。再进行fara搜索
                    return this.iFaraAmbiguityTotal(SolvModeUsed, out sresult);
                }
                else
                {
                    //求出固定解使用模式0，比值小于设置值，再进行fara搜索，比较，
                    //赋值更优搜索结果
                    if (sresult.Ratio < Staticline.SolveConfig.MinRatio)
                    {
                        // The FaraSearch result goes to a separate variable, so a failed
                        // FaraSearch run leaves the LAMBDA result in sresult untouched.
                        StaticSloveFixedResult sresult2;
                        bool flagi2 = iFaraAmbiguityTotal(SolvModeUsed, out sresult2);
                        if (flagi2 == false)
                        {
                            //快速模式fara不解求出固定解使用lambda固定解
                            return true;
                        }
                        else
                        {
                            // Only a strictly lower FaraSearch ratio keeps the LAMBDA result.
                            // Equal ratios replace it with the FaraSearch result.
                            if (sresult2.Ratio < sresult.Ratio)
                            {
                                return true;

                            }
                            else
                            {
                                sresult = sresult2;
                                return true;
                            }
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Outside quick mode the ratio is not checked here. A LAMBDA fix below MinRatio is
                // still returned as success.
                return iLambdaSolveAmbiguityTotal(SolvModeUsed, out sresult);
            }

        }

         /// <summary>
         /// Fixes all ambiguities as one set. When the ratio is not above MinRatio and
         /// AutoProcessMode is not 0, it removes suspect ambiguities and searches again until the
         /// ratio passes, nothing more can be removed, or the count reaches minNumFix. If the last
         /// search still fails, the first search's fix is returned instead.
         /// </summary>
         public bool iLambdaSolveAmbiguityTotal(StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            sresult = new StaticSloveFixedResult();

            int i, j;

            StaticSloveFloatResult FloatResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (FloatResult == null) { return false; }



            double[,] outa = new double[0, 0];
            double[] outratio = new double[2];

            double fratio = 0.0;

            // A new list holding the same AmresultInfo objects. Entries are removed from this list
            // only; the float result's own list keeps all of them.
            List<AmresultInfo> haveSolveAm = new List<AmresultInfo>(FloatResult.AmFloatList);
            Algorithm.Matrix Qinta_o = new Algorithm.Matrix(FloatResult.DAm);

            // At least half the ambiguities must remain, and never fewer than 6. For example, 20
            // gives 10, while 8 gives 6.
            int minNumFix = System.Math.Max(FloatResult.AmFloatList.Count / 2, 6);

            int nsearchtime = 0;
            double[,] outa_yl = new double[0, 0];
            double fratio_yl = 0.0;

            List<AmresultInfo> lastHaveSolveAm = new List<AmresultInfo>();

            double[,] s = null;
            int[,] p = null;

            // The first pass always runs, even when there are already minNumFix or fewer
            // ambiguities. Later passes need more than minNumFix left.
            while ((nsearchtime == 0) || (haveSolveAm.Count > minNumFix))
            {
                // The matrix size drives n, not the list count. In IonFree, Qinta_o is expected to
                // be twice haveSolveAm.Count, and the removals below keep that 2:1 relation.
                int n = Qinta_o.Rows;
                double[] inta = new double[n];
                double[,] Qinta = new double[n, n];
                for (i = 0; i < n; i++)
                {
                    if (SolvModeUsed == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            inta[i] = haveSolveAm[i].NCombinCalued;
                        }
                        else
                        {
                            inta[i] = haveSolveAm[i - n / 2].N2Calued;
                        }
                    }
                    else
                    {
                        inta[i] = haveSolveAm[i].NCombinCalued;
                    }

                    for (j = 0; j < n; j++)
                    {
                        Qinta[i, j] = Qinta_o[i, j];
                    }
                }


                int ncand = 2;
                // Sums the absolute values of all float ambiguities and covariances to detect an
                // all-zero problem before calling LAMBDA.
                double sum = 0;
                for (i = 0; i < n; i++)
                {
                    sum = sum + System.Math.Abs(inta[i]);
                }
                for (i = 0; i < n; i++)
                {
                    for (j = 0; j < n; j++)
                    {
                        sum = sum + System.Math.Abs(Qinta[i, j]);
                    }
                }
                // For a near-zero problem, the float values themselves become the fixed values,
                // with a second candidate one cycle higher. This means every entry counts as
                // having differing candidates if removal runs later.
                if (sum<0.001)
                {
                    outa = new double[n, 2];
                    for (i = 0; i < n; i++)
                    {
                        outa[i, 0] = inta[i];
                        outa[i, 1] = inta[i]+1;
                    }
                    // 100 / 0.1 = 1000, which the cap below turns into a ratio of 99.
                    outratio = new double[]{0.1,100};
                    s = new double[n, n];
                    p = new int[n, n];
                }
                else
                {
                    try
                    {
                        LAMBDA.LAMBDA.Solve(inta, Qinta, ncand, ref outa, ref outratio, ref s, ref p);
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
                

                // A zero first value aborts the whole search with false, even if an earlier pass
                // had stored a fallback.
                if (outratio[0]!=0)
                {
                    fratio = outratio[1] / outratio[0];
                    //比值上限99
                    if (fratio>99)
                    {
                        fratio = 99;
                    }
                }
                else
                {
                    fratio = 0;
                    return false;
                }

                //如果合格了就结束
                if (fratio>Staticline.SolveConfig.MinRatio)
                {
                    // A pass above MinRatio ends the loop before any removal, so haveSolveAm still
                    // matches the outa it produced.
                    break;
                }

                //如果不是自动迭代，就结束
                if (Staticline.SolveConfig.AutoProcessMode == 0)
                { break; }

                //如果这是第一次搜索，记录搜索的结果，作为备用结果
                if (nsearchtime == 0)
                {
                    // Only the first pass is saved. The fallback is therefore the fix of the full
                    // set, not of any reduced set.
                    outa_yl = (double[,])outa.Clone();
                    fratio_yl = fratio;
                    lastHaveSolveAm = new List<AmresultInfo>(haveSolveAm);
                }
                nsearchtime++;
                double dplimt = 0.0;
                int iplmaxf = -1;
                List<int> DelIndex = new List<int>();

                //最大弹出偏差
                for (i = 0; i < n; i++)
                {
                    // Finds the ambiguity whose fixed value moved furthest from its float value.
                    // When several are equally far, the first one wins because the comparison is
                    // strict.
                    if (System.Math.Abs(inta[i] - outa[i, 0]) > dplimt)
                    {
                        dplimt = System.Math.Abs(inta[i] - outa[i, 0]);
                        iplmaxf = i;
                    }
                }
                // If the largest jump exceeds 2.35 cycles, only that ambiguity is dropped in this
                // pass. In IonFree, an index in the N2 half maps back to its satellite, so both of
                // its rows are dropped together.
                if (dplimt > 2.35)
                {
                    if (SolvModeUsed == StaticSloveMode.IonFree)
                    {
                        if (iplmaxf >= n / 2)
                        {
                            iplmaxf = iplmaxf - n / 2;
                        }
                        if (DelIndex.Contains(iplmaxf) == false)
                        {
                            DelIndex.Add(iplmaxf);
                        }
                    }
                    else
                    {
                        if (DelIndex.Contains(iplmaxf) == false)
                        {
                            DelIndex.Add(iplmaxf);
                        }
                    }


                }
                else
                {
                    //没弹出去的
                    for (i = n - 1; i >= 0; i--)
                    {
                        // Otherwise every ambiguity whose two best candidates differ is marked,
                        // which can remove many in one pass. The Contains check keeps a satellite
                        // that appears in both IonFree halves from being listed twice.
                        if (outa[i, 0] != outa[i, 1])
                        {
                            iplmaxf = i;
                            if (SolvModeUsed == StaticSloveMode.IonFree)
                            {
                                if (iplmaxf >= n / 2)
                                {
                                    iplmaxf = iplmaxf - n / 2;
                                }
                                if (DelIndex.Contains(iplmaxf) == false)
                                {
                                    DelIndex.Add(iplmaxf);
                                }
                            }
                            else
                            {
                                if (DelIndex.Contains(iplmaxf) == false)
                                {
                                    DelIndex.Add(iplmaxf);
                                }
                            }
                        }
                    }
                }

                // Removing from the highest index down keeps the remaining indices in DelIndex
                // valid for both haveSolveAm and Qinta_o.
                DelIndex.Sort();
                for (j = DelIndex.Count - 1; j >= 0; j--)
                {
                    iplmaxf = DelIndex[j];
                    if (SolvModeUsed == StaticSloveMode.IonFree)
                    {
                        haveSolveAm.RemoveAt(iplmaxf);

                        // The N2 row and column at iplmaxf + Rows/2 are handled before iplmaxf, so
                        // the lower index still points at the same entry. Rows/2 is read from the
                        // current matrix, for example 12 rows and iplmaxf = 2 give 8 first, then
                        // 2.
                        Qinta_o = Qinta_o.Submatrix(iplmaxf+Qinta_o.Rows/2,iplmaxf+Qinta_o.Rows/2);
                        Qinta_o = Qinta_o.Submatrix(iplmaxf, iplmaxf);
                    }
                    else
                    {
                        haveSolveAm.RemoveAt(iplmaxf);

                        Qinta_o = Qinta_o.Submatrix(iplmaxf, iplmaxf);
                    }
                }

                //如果条件剔除完了就结束
                if (DelIndex.Count==0)
                {
                    // No candidate differed, so another pass would repeat the same search.
                    break;
                }
            }

            // When the loop ended without a passing ratio after at least one removal pass, the
            // saved first-pass fix is returned. A later reduced set is never kept unless it
            // passed.
            if ((fratio <= Staticline.SolveConfig.MinRatio) && (nsearchtime > 0))
            {
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;
                for (i = 0; i < lastHaveSolveAm.Count; i++)
                {
                    AmresultInfo amresultInfo = new AmresultInfo();
                    amresultInfo.Prn = lastHaveSolveAm[i].Prn;
                    amresultInfo.StartIndex = lastHaveSolveAm[i].StartIndex;
                    amresultInfo.EndIndex = lastHaveSolveAm[i].EndIndex;
                    amresultInfo.StartGpsTime = lastHaveSolveAm[i].StartGpsTime.Clone();
                    amresultInfo.EndGpsTime = lastHaveSolveAm[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(amresultInfo);
                }
                sresult.Ratio = fratio_yl;

                // The fallback fix's rows determine how many values are written. In IonFree, rows
                // in the second half go to N2Calued of satellite i - n/2.
                int n = outa_yl.GetLength(0);
                for (i = 0; i < n; i++)
                {
                    if (sresult.SolveMode == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            sresult.AmFixedList[i].NCombinCalued = outa_yl[i, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[i - n / 2].N2Calued = outa_yl[i, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[i].NCombinCalued = outa_yl[i, 0];
                    }
                }
            }
            else
            {
                // Reached on a passing ratio or when no removal pass ran. In both cases the loop
                // left before removing anything, so haveSolveAm and outa describe the same
                // ambiguities.
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;
                for (i = 0; i < haveSolveAm.Count; i++)
                {
                    AmresultInfo amresultInfo = new AmresultInfo();
                    amresultInfo.Prn = haveSolveAm[i].Prn;
                    amresultInfo.StartIndex = haveSolveAm[i].StartIndex;
                    amresultInfo.EndIndex = haveSolveAm[i].EndIndex;
                    amresultInfo.StartGpsTime = haveSolveAm[i].StartGpsTime.Clone();
                    amresultInfo.EndGpsTime = haveSolveAm[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(amresultInfo);
                }
                sresult.Ratio = fratio;

                // Fresh AmresultInfo objects are built here, so the shared float entries in
                // haveSolveAm are not changed by writing the fixed values.
                int n = outa.GetLength(0);
                for (i = 0; i < n; i++)
                {
                    if (sresult.SolveMode == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            sresult.AmFixedList[i].NCombinCalued = outa[i, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[i - n / 2].N2Calued = outa[i, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[i].NCombinCalued = outa[i, 0];
                    }
                }
            }
            
           
            return true;
        }

        /// <summary>
        /// 模糊度的快速模式的及分段固定解
        /// </summary>
        /// <param name="SolvModeUsed"></param>
        /// <param name="sresult"></param>
        /// <returns></returns>
        public bool iFaraAmbiguityTotal(StaticSloveMode SolvModeUsed, out StaticSloveFixedResult sresult)
        {
            // Same search-and-remove loop as the whole-set LAMBDA version, but each search uses
            // PostProcess.FaraSearch with the per-ambiguity data from iGetFixSolveLL. The loop
            // also has no first-pass guarantee and no floor of 6.
            sresult = new StaticSloveFixedResult();

            int i, j;

            StaticSloveFloatResult FloatResult = Staticline.SolveResultManage.GetFloatResult(SolvModeUsed);
            if (FloatResult == null) { return false; }



            double[,] outa = new double[0, 0];
            double[] outratio = new double[2];

            double fratio = 0.0;

            List<AmresultInfo> haveSolveAm = new List<AmresultInfo>(FloatResult.AmFloatList);
            Algorithm.Matrix Qinta_o = new Algorithm.Matrix(FloatResult.DAm);

            // With minNumFix = Count / 2, any non-empty list enters the loop at least once. An
            // empty list skips it and returns true with an empty result and Ratio 0.
            int minNumFix = FloatResult.AmFloatList.Count / 2;
            //用于计算迭代次数
            int nsearchtime = 0;

            double[,] outa_yl = new double[0, 0];
            double fratio_yl = 0.0;
            List<AmresultInfo> lastHaveSolveAm = new List<AmresultInfo>();




            while (haveSolveAm.Count > minNumFix)
            {
                int n = Qinta_o.Rows;
                double[] inta = new double[n];
                double[,] Qinta = new double[n, n];
                for (i = 0; i < n; i++)
                {
                    if (SolvModeUsed == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            inta[i] = haveSolveAm[i].NCombinCalued;
                        }
                        else
                        {
                            inta[i] = haveSolveAm[i - n / 2].N2Calued;
                        }
                    }
                    else
                    {
                        inta[i] = haveSolveAm[i].NCombinCalued;
                    }

                    for (j = 0; j < n; j++)
                    {
                        Qinta[i, j] = Qinta_o[i, j];
                    }
                }


                int ncand = 2;
                double sum = 0;
                for (i = 0; i < n; i++)
                {
                    sum = sum + System.Math.Abs(inta[i]);
                }
                for (i = 0; i < n; i++)
                {
                    for (j = 0; j < n; j++)
                    {
                        sum = sum + System.Math.Abs(Qinta[i, j]);
                    }
                }
                // Near-zero input gets the same float-plus-one candidates and ratio as the LAMBDA
                // variant. The s and p arrays built here are not passed anywhere.
                if (sum < 0.001)
                {
                    outa = new double[n, 2];
                    for (i = 0; i < n; i++)
                    {
                        outa[i, 0] = inta[i];
                        outa[i, 1] = inta[i] + 1;
                    }
                    outratio = new double[] { 0.1, 100 };
                    double[,] s = new double[n, n];
                    int[,] p = new int[n, n];
                }
                else
                {
                    // The search receives FloatResult.nFree, which is taken from the float result
                    // and not recomputed after removals.
                    int inf = FloatResult.nFree;
                    try
                    {
                        List<Algorithm.Matrix> Qlls;
                        List<int[]> adjstats;
                        List<double[]> Stas;
                        List<Algorithm.Matrix> Yllhs;
                        // Called on every pass with the current haveSolveAm, so the supporting
                        // matrices follow the reduced ambiguity set.
                        iGetFixSolveLL(SolvModeUsed, haveSolveAm, out Qlls, out adjstats, out Stas, out Yllhs);
                        bool isIonfree = false;
                        if (SolvModeSelected == StaticSloveMode.IonFree)
                        {
                            isIonfree = true;
                        }
                        // Any exception thrown by iGetFixSolveLL or FaraSearch makes the method
                        // return false, discarding any saved fallback.
                        PostProcess.FaraSearch.Solve(inta,Qinta,  inf, Qlls, adjstats, Stas, Yllhs, isIonfree, ref outa, ref outratio); 
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }


                if (outratio[0] != 0)
                {
                    fratio = outratio[1] / outratio[0];
                    //比值上限99
                    if (fratio > 99)
                    {
                        fratio = 99;
                    }
                }
                else
                {
                    fratio = 0;
                    return false;
                }

                //如果合格了就结束
                if (fratio > Staticline.SolveConfig.MinRatio)
                {
                    break;
                }

                //如果不是自动迭代，就结束
                if (Staticline.SolveConfig.AutoProcessMode == 0)
                { break; }

                //如果这是第一次搜索，记录搜索的结果，作为备用结果
                if (nsearchtime == 0)
                {
                    outa_yl = (double[,])outa.Clone();
                    fratio_yl = fratio;
                    lastHaveSolveAm = new List<AmresultInfo>(haveSolveAm);
                }
                nsearchtime++;
                double dplimt = 0.0;
                int iplmaxf = -1;
                List<int> DelIndex = new List<int>();


                //最大弹出偏差
                for (i = 0; i < n; i++)
                {
                    if (System.Math.Abs(inta[i] - outa[i, 0]) > dplimt)
                    {
                        dplimt = System.Math.Abs(inta[i] - outa[i, 0]);
                        iplmaxf = i;
                    }
                }

                // Same removal rules as the LAMBDA loop: drop the single largest jump above 2.35
                // cycles, or else every ambiguity whose two candidates differ.
                if (dplimt > 2.35)
                {
                    if (SolvModeUsed == StaticSloveMode.IonFree)
                    {
                        if (iplmaxf >= n / 2)
                        {
                            iplmaxf = iplmaxf - n / 2;
                        }
                        if (DelIndex.Contains(iplmaxf) == false)
                        {
                            DelIndex.Add(iplmaxf);
                        }
                    }
                    else
                    {
                        if (DelIndex.Contains(iplmaxf) == false)
                        {
                            DelIndex.Add(iplmaxf);
                        }
                    }
                }
                else
                {
                    //没弹出去的
                    for (i = n - 1; i >= 0; i--)
                    {
                        if (outa[i, 0] != outa[i, 1])
                        {
                            iplmaxf = i;
                            if (SolvModeUsed == StaticSloveMode.IonFree)
                            {
                                if (iplmaxf >= n / 2)
                                {
                                    iplmaxf = iplmaxf - n / 2;
                                }
                                if (DelIndex.Contains(iplmaxf) == false)
                                {
                                    DelIndex.Add(iplmaxf);
                                }
                            }
                            else
                            {
                                if (DelIndex.Contains(iplmaxf) == false)
                                {
                                    DelIndex.Add(iplmaxf);
                                }
                            }
                        }
                    }
                }

                DelIndex.Sort();
                for (j = DelIndex.Count - 1; j >= 0; j--)
                {
                    iplmaxf = DelIndex[j];
                    if (SolvModeUsed == StaticSloveMode.IonFree)
                    {
                        haveSolveAm.RemoveAt(iplmaxf);

                        // As in the LAMBDA loop, the N2 half is handled before the combined half,
                        // using the current Rows/2, so both indices stay valid.
                        Qinta_o = Qinta_o.Submatrix(iplmaxf + Qinta_o.Rows / 2, iplmaxf + Qinta_o.Rows / 2);
                        Qinta_o = Qinta_o.Submatrix(iplmaxf, iplmaxf);
                    }
                    else
                    {
                        haveSolveAm.RemoveAt(iplmaxf);

                        Qinta_o = Qinta_o.Submatrix(iplmaxf, iplmaxf);
                    }
                }

                //如果条件剔除完了就结束
                if (DelIndex.Count == 0)
                {
                    break;
                }
            }

            // If the final pass still fails after at least one removal, the first pass's
            // FaraSearch fix and ratio are returned.
            if ((fratio <= Staticline.SolveConfig.MinRatio) && (nsearchtime > 0))
            {
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;
                for (i = 0; i < lastHaveSolveAm.Count; i++)
                {
                    AmresultInfo amresultInfo = new AmresultInfo();
                    amresultInfo.Prn = lastHaveSolveAm[i].Prn;
                    amresultInfo.StartIndex = lastHaveSolveAm[i].StartIndex;
                    amresultInfo.EndIndex = lastHaveSolveAm[i].EndIndex;
                    amresultInfo.StartGpsTime = lastHaveSolveAm[i].StartGpsTime.Clone();
                    amresultInfo.EndGpsTime = lastHaveSolveAm[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(amresultInfo);
                }
                sresult.Ratio = fratio_yl;

                int n = outa_yl.GetLength(0);
                for (i = 0; i < n; i++)
                {
                    if (sresult.SolveMode == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            sresult.AmFixedList[i].NCombinCalued = outa_yl[i, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[i - n / 2].N2Calued = outa_yl[i, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[i].NCombinCalued = outa_yl[i, 0];
                    }
                }
            }
            else
            {
                // Reached only when the loop exited before any removal, so haveSolveAm and outa
                // refer to the same ambiguities. The one exception is an empty input, where both
                // are empty.
                sresult = new StaticSloveFixedResult();
                sresult.SolveMode = SolvModeUsed;
                for (i = 0; i < haveSolveAm.Count; i++)
                {
                    AmresultInfo amresultInfo = new AmresultInfo();
                    amresultInfo.Prn = haveSolveAm[i].Prn;
                    amresultInfo.StartIndex = haveSolveAm[i].StartIndex;
                    amresultInfo.EndIndex = haveSolveAm[i].EndIndex;
                    amresultInfo.StartGpsTime = haveSolveAm[i].StartGpsTime.Clone();
                    amresultInfo.EndGpsTime = haveSolveAm[i].EndGpsTime.Clone();
                    sresult.AmFixedList.Add(amresultInfo);
                }
                sresult.Ratio = fratio;

                int n = outa.GetLength(0);
                for (i = 0; i < n; i++)
                {
                    if (sresult.SolveMode == StaticSloveMode.IonFree)
                    {
                        if (i < n / 2)
                        {
                            sresult.AmFixedList[i].NCombinCalued = outa[i, 0];
                        }
                        else
                        {
                            sresult.AmFixedList[i - n / 2].N2Calued = outa[i, 0];
                        }
                    }
                    else
                    {
                        sresult.AmFixedList[i].NCombinCalued = outa[i, 0];
                    }
                }
            }

            return true;
        }

       
    }
}
