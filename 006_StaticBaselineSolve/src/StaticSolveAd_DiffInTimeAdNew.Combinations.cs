/*
 * Fixes integer ambiguities by averaging a double-differenced phase-minus-code combination over
 * epochs and testing integer candidates around that average; two static helpers give a
 * combination's wavelength and ionospheric coefficient. NwfixByMwCombin reads AmbiguityList,
 * SdEpochList, SolvePeriodList and the minimum epoch count from the surrounding class. It makes
 * two passes over the epochs: the first finds each ambiguity arc's mean, and the second measures
 * the spread of five integer candidates around it. Only arcs passing a ratio test stay in
 * sresult.AmFixedList, which is kept index-aligned with the local FixedNList.
 */
#region 这里是命名空间的引用
using System;
using System.Collections;
using System.Collections.Generic;
using GPSData;
using PostProcess;
#endregion
/*
 * Ad是atmospheriy do的缩写，区分之前的无电离层函数解算，
 主要是差分时间新添加的
 */
namespace StaticBaselineSolve
{
    #region 静态解算类
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// 采用MW组合观测值线性插值的方法确定所有整周模糊度,目前只能进行短基线的单历元整周模糊度解算
        /// </summary>
        /// <param name="sresult">整周模糊度记录数据</param>
        /// <returns>是否满足解算条件</returns>
        public Boolean NwfixByMwCombin(out StaticSloveFixedResult sresult)
        {
            Boolean ProblemRes = false;
            int i, j;
            // With coefficients +1 and −1 the phase part becomes ΔL1 − ΔL2, and the code part adds
            // the two scaled code differences.
            double p1 = 1;
            double p2 = -1;

            int refSate = -1; //参考星编号
            // Holds one candidate list per arc, where entry i belongs to sresult.AmFixedList[i];
            // every removal before the second pass must drop the same index from both lists.
            List<List<DN>> FixedNList = new List<List<DN>>();//固定MW组合的程序内部使用
            sresult = new StaticSloveFixedResult();
            sresult.SolveMode = StaticSloveMode.Static_Ad_DiffInTime;
            #region  程序初始化
            // Creates one result entry per arc, with times copied from the epochs at the arc's
            // bounds, so those indices must lie inside SdEpochList.
            for (i = 0; i < AmbiguityList.Count; i++)
            {
                AmresultInfo ambinfo = new AmresultInfo();
                ambinfo.Prn = AmbiguityList[i].Prn;
                ambinfo.StartIndex = AmbiguityList[i].StartIndex;
                ambinfo.EndIndex = AmbiguityList[i].EndIndex;
                ambinfo.StartGpsTime = SdEpochList[ambinfo.StartIndex].EpochTime.Clone();
                ambinfo.EndGpsTime = SdEpochList[ambinfo.EndIndex].EpochTime.Clone();
                sresult.AmFixedList.Add(ambinfo);
                FixedNList.Add(new List<DN>());
            }
            #endregion

            #region 计算双差平均值和方差
            // On pass j=0 the loop sums values and counts epochs; on pass j=1 it repeats the same
            // epoch selection to add squared residuals against candidates that exist only after
            // the first pass.
            for (j = 0; j < 2; j++)
            {
                for (i = 0; i < SdEpochList.Count; i++)
                {

                    int k = -1;
                    // The first solve period containing epoch i supplies the reference satellite;
                    // epochs outside every period are skipped.
                    for (int u = 0; u < SolvePeriodList.Count; u++)
                    {
                        if (i >= SolvePeriodList[u].StartIndex && i <= SolvePeriodList[u].EndIndex)
                        {
                            k = u;
                            break;
                        }
                    }
                    if (k == -1)
                    {
                        continue;
                    }

                    #region   是否满足最低解算卫星要求，是否满足参考卫星要求
                    if (SolvePeriodList[k].RefSate == -1)
                    {
                        continue; //对于短基线，整个解算期间这个历元都没有长时间的观测，所以忘记这个历元
                    }
                    refSate = SolvePeriodList[k].RefSate;
                    if (!SdEpochList[i].prnForSolve.Contains(refSate))
                    {
                        // 这里已经理论上是不会出现的了，因为如果缺少参考历元，已经进行参考星切换，强制把这个历元忘记掉了
                        continue;
                    }
                    #endregion

                    #region 寻找历元可以解算的卫星号，存储在ambIndex,并利用ambIndex和DdSateForSolve一一对应，不同时候的DdSateForSolve可能不一样，所以它的编号可能不一样，但是和ambIndex一一对应
                    // 同一个历元下，同一个卫星，不同时段有着不同的整周模糊度，这是电离层模型的过程中知道最准确的。
                    SortedList<int, int> ambIndex = new SortedList<int, int>();//存储接下来计算的双差可以解算的卫星索引

                    for (int ip = 0; ip < SdEpochList[i].prnForSolve.Count; ip++)
                    {
                        int prn = SdEpochList[i].prnForSolve[ip];
                        if (prn == refSate)
                        {
                            continue;
                        }
                        int mindex = -1; //某个卫星在不同的时候所对应的模糊度时段确定，然后方便放到待解算的整周模糊度确定对应编号
                        // Finds the arc of this satellite covering epoch i. In the second pass
                        // this searches the shortened list, so the index still matches FixedNList,
                        // and removed arcs are simply skipped.
                        for (int m = 0; m < sresult.AmFixedList.Count; m++)
                        {
                            if (sresult.AmFixedList[m].Prn == prn && i >= sresult.AmFixedList[m].StartIndex && i <= sresult.AmFixedList[m].EndIndex)//属于对应的那段模糊度时间范围
                            {
                                mindex = m;
                                break;
                            }
                        }
                        if (mindex == -1) //如果没有找到对应的整周模糊, 理论上sresult.AmFixedList包含整个时间段的模糊度，尚未考虑整周跳变的中断情况
                        {
                            continue;
                        }
                        // SortedList.Add throws ArgumentException if prnForSolve lists the same
                        // PRN twice.
                        ambIndex.Add(prn, mindex); //可以解算的卫星部分,数据记录的卫星编号和模糊度序列编号是对应的
                    }
                    #endregion

                    int sateNums = (int)ambIndex.Keys.Count;//可解算卫星的数量
                    for (int i1 = 0; i1 < sateNums; i1++)
                    {
                        int prn = ambIndex.Keys[i1];
                        // Nw subtracts the reference satellite's single differences, giving double
                        // differences; the code differences are divided by Constant.B1 and
                        // Constant.B2 and scaled by this coefficient before being removed from the
                        // phase part.
                        double LwlCombined2 = 0.12408759124087591; //(f1-f2)/(f1+f2) 组合系数

                        //MW组合：宽巷相位(周)减去窄巷伪距(周)
                        double Nw = (p1 * (SdEpochList[i].L1[prn] - SdEpochList[i].L1[refSate])
                                    + p2 * (SdEpochList[i].L2[prn] - SdEpochList[i].L2[refSate])
                                    - LwlCombined2 * (
                                     p1 * (SdEpochList[i].CA[prn] - SdEpochList[i].CA[refSate]) / Constant.B1
                                    - p2 * (SdEpochList[i].CY[prn] - SdEpochList[i].CY[refSate]) / Constant.B2
                                     )
                                  );
                        if (j == 0)
                        {
                            sresult.AmFixedList[ambIndex[prn]].NCombinCalued += Nw;
                            sresult.AmFixedList[ambIndex[prn]].RelatedCombinObsNum += 1;
                        }
                        else
                        {
                            // For each of the five candidates, sNN gathers (N − Nw)² over the same
                            // epochs that were counted in the first pass.
                            for (int l = 0; l < 5; l++)
                            {
                                double sNNij = Math.Pow(FixedNList[ambIndex[prn]][l].N - Nw, 2);
                                FixedNList[ambIndex[prn]][l].sNN += sNNij;
                            }
                        }
                    }
                }
                if (j == 0)//计算平均值计算得到所有卫星在Sar_M个历元中MW组合的平均值
                {
                    for (i = sresult.AmFixedList.Count - 1; i >= 0; i--)
                    {
                        // The loop runs backwards, so removing index i from both lists leaves the
                        // lower indices valid.
                        if (sresult.AmFixedList[i].RelatedCombinObsNum < Staticline.SolveConfig.MinSloveEpoch)
                        {
                            //参与解算的历元个数不足，剔除该模糊度
                            sresult.AmFixedList.RemoveAt(i);
                            FixedNList.RemoveAt(i);//以上两句话只是删除记录MW记录的整Cycle数，对sresult.AmFixedList[i]的值的固定无任何影响
                        }
                        else
                        {
                            sresult.AmFixedList[i].NCombinCalued /= sresult.AmFixedList[i].RelatedCombinObsNum;
                            // Example: a mean of 7.4 rounds to 7, giving candidates 5..9.
                            // Math.Round rounds halves to even, so 6.5 gives 6 and candidates
                            // 4..8.
                            double N0 = Math.Round(sresult.AmFixedList[i].NCombinCalued, 0) - 2;
                            for (int l = 0; l < 5; l++)
                            {
                                DN dnsample = new DN();
                                dnsample.N = N0 + l;
                                FixedNList[i].Add(dnsample);
                            }
                        }
                    }
                }
                else
                {
                    // A rejected arc is removed only from AmFixedList. Because the loop runs
                    // backwards, the lower indices still line up with FixedNList.
                    for (i = sresult.AmFixedList.Count - 1; i >= 0; i--)
                    {
                        for (int l = 0; l < 5; l++)
                        {
                            // sNN becomes the mean squared deviation, which equals the variance of
                            // Nw plus (N − mean)², so the candidate nearest the mean has the
                            // smallest value.
                            FixedNList[i][l].sNN /= sresult.AmFixedList[i].RelatedCombinObsNum;
                        }
                        // This relies on DN ordering by sNN in ascending order, so that [0] and
                        // [1] are the best and second-best candidates.
                        FixedNList[i].Sort();////重点解释从小到大排序,这样N0对应的sNN0是最小的
                        double sNN2 = FixedNList[i][1].sNN;//次小的
                        double sNN1 = FixedNList[i][0].sNN;//最小的
                        // Example with variance 0.01: a mean of 7.2 gives 0.05 for 7 and 0.65 for
                        // 8, a ratio of 13, so the arc is accepted. A mean of 7.45 gives 0.2125
                        // and 0.3125, a ratio of about 1.5, so it is rejected.
                        if (sNN2 / sNN1 > 3)//经验值3
                        {
                            // NCombinCalued held the averaged value until here; it now holds the
                            // fixed integer.
                            sresult.AmFixedList[i].NCombinCalued = FixedNList[i][0].N;//对应N0最小,精度最高                      
                        }
                        else
                        {
                            //固定失败的不行
                            sresult.AmFixedList.RemoveAt(i);
                        }
                    }
                }
            }
            #endregion
            // True when at least one arc passed both the epoch-count check and the ratio test.
            if (sresult.AmFixedList.Count >= 1)
            {
                ProblemRes = true;
            }
            else
            {
                ProblemRes = false;
            }
            return ProblemRes;
        }

        /// <summary>
        /// 计算组合观测值波长，单位是米
        /// </summary>
        /// <param name="L1Coef"></param>
        /// <param name="L2Coef"></param>
        /// <param name="F1"></param>
        /// <param name="F2"></param>
        /// <returns></returns>
        public static double GetCombinedWavelength(double L1Coef, double L2Coef,
            double F1, double F2)
        {
            // Coefficients 1 and −1 give the frequency F1 − F2. If q is zero, floating division
            // returns infinity rather than throwing.
            double q = L1Coef * F1 + L2Coef * F2;// 组合观测值的频率
            double CombinedWavelength = Constant.C / q;
            return CombinedWavelength;
        }
        /// <summary>
        /// 组合观测值的电离层延迟系数
        /// </summary>
        public static double GetCombinedIoef(double L1Coef, double L2Coef,
            double F1, double F2)
        {
            // The wavelength comes from StaticSloveAd.GetCombinedWavelength, not from this class's
            // method of the same name.
            double wvl = StaticSloveAd.GetCombinedWavelength(L1Coef, L2Coef, F1, F2);
            // Each per-frequency value is the constant divided by the squared frequency, so
            // multiplying it by its frequency leaves the constant over that frequency.
            double L1Wvl = 2.4819481764e+18 / (F1 * F1);
            double L2Wvl = 2.4819481764e+18 / (F2 * F2);
            // Simplifies to constant·(L1Coef/F1 + L2Coef/F2)·wvl/C.
            double CombinedIoef = (L1Coef * L1Wvl * F1 + L2Coef * L2Wvl * F2) / Constant.C * wvl;
            return CombinedIoef;
        }
    }
    #endregion

}
